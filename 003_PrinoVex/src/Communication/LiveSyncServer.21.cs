using Customer_registration_card.Database;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.Engine;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using EASendMail;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Reflection;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async void ProcessServerRequest(ClientServerRequest request, string client)
        {
            try
            {
                if (App.Engine.SuppressLiveSyncUpdates && !request.IsForcedPush) return;

                string output = string.Empty;

                if (App.Engine.IsCanteen)
                {
                }

                switch (request.Request)
                {
                    case "ShooterUpdate":
                        var shooter = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        bool shooterStatus = await App.Engine.PP_StoreShooter(shooter, request.ChangedByMapper, request.StorageId);
                        if (shooterStatus && request.Sync) _ = App.Engine.PP_SynchronizeSytarexFiles(shooter.MemberNumber);
                        if (shooterStatus && request.StorageId && shooter.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case RequestCode.Attendance.Tag:
                        var attendance = JsonConvert.DeserializeObject<Attendance>(request.Data);
                        Guid result = await App.Engine.PP_StoreAttendance(attendance, request.ChangedByMapper);
                        break;

                    case "WeaponCategoryAddOrUpdate":
                        var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);
                        string weaponCategoryStatus = await App.Engine.PP_SaveWeaponCategory(weaponCategory);
                        if (weaponCategoryStatus == "OK" && request.Sync) _ = App.Engine.SynchronizeWeapons();
                        if (weaponCategoryStatus == "OK" && request.StorageId && weaponCategory.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "WeaponCaliberAddOrUpdate":
                        var caliber = JsonConvert.DeserializeObject<Caliber>(request.Data);
                        string weaponCaliberStatus = await App.Engine.PP_SaveCaliber(caliber);
                        if (weaponCaliberStatus == "OK" && request.Sync) _ = App.Engine.SynchronizeWeapons();
                        if (weaponCaliberStatus == "OK" && request.StorageId && caliber.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "WeaponAddOrUpdate": // Het wapen
                        var weapon = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data);
                        SaveWeaponResponse weaponStatus = await App.Engine.PP_SaveWeapon(weapon);
                        if (weaponStatus.Status == "OK" && request.Sync) _ = App.Engine.SynchronizeWeapons();
                        if (weaponStatus.Status == "OK" && request.StorageId && weaponStatus.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "AmmunitionCategoryAddOrUpdate":
                        var ammunitionCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
                        string ammunitionCategoryStatus = await App.Engine.PP_SaveAmmunitionCategory(ammunitionCategory);
                        if (ammunitionCategoryStatus == "OK" && request.Sync) _ = App.Engine.PP_SynchronizeLanes();
                        if (ammunitionCategoryStatus == "OK" && request.StorageId && ammunitionCategory.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "AmmunitionAddOrUpdate":
                        var ammunition = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                        string ammunitionStatus = await App.Engine.PP_SaveAmmunition(ammunition);
                        if (ammunitionStatus == "OK" && request.Sync) _ = App.Engine.PP_SynchronizeLanes();
                        if (ammunitionStatus == "OK" && request.StorageId && ammunition.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "TargetAddOrUpdate":
                        var target = JsonConvert.DeserializeObject<Target>(request.Data);
                        string targetStatus = await App.Engine.PP_SaveTarget(target);
                        if (targetStatus == "OK" && request.Sync) _ = App.Engine.PP_SynchronizeLanes();
                        if (targetStatus == "OK" && request.StorageId && target.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "TransactionHistoryUpdated":
                        var transactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
                        _ = App.Engine.PP_UpdateWalletTransactionHistory(transactions, true);
                        if (request.StorageId)
                        {
                            foreach (var trans in transactions)
                            {
                                if (trans.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                            }
                        }
                        break;

                    case "SalesDataUpdated":
                        var saleshistory = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                        App.Engine.PP_UpdateSalesDataHistory(saleshistory);
                        if (request.StorageId && saleshistory.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "AttendanceStatusHistoryUpdate":
                        var attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                        App.Engine.PP_SaveAttendanceHistory(attendanceHistory);
                        if (request.StorageId && attendanceHistory.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "CaliberTypeAddOrUpdate":
                        var calibertype = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                        App.Engine.PP_SaveCaliberTypes(calibertype);
                        if (request.StorageId && calibertype.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "WeaponTypeAddOrUpdate":
                        var weapontype = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);

                        App.Engine.PP_SaveWeaponTypes(weapontype);
                        if (request.StorageId && weapontype.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "AttendanceStatusTypeAddOrUpdate":
                        var attendancestatustype = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);

                        App.Engine.PP_SaveAttendanceStatusType(attendancestatustype);
                        if (request.StorageId && attendancestatustype.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "MemberCategoryUpdate":
                        var membercategory = JsonConvert.DeserializeObject<MemberCategories>(request.Data);

                        App.Engine.PP_SaveMemberCategories(membercategory);
                        if (request.StorageId && membercategory.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "UserRoleUpdate":
                        var userrole = JsonConvert.DeserializeObject<UserRoles>(request.Data);

                        App.Engine.PP_SaveUserRole(userrole);
                        if (request.StorageId && userrole.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "CanteenItemUpdate":
                        var canteenitem = JsonConvert.DeserializeObject<CanteenItems>(request.Data);

                        App.Engine.PP_SaveCanteenItems(canteenitem);
                        if (request.StorageId && canteenitem.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "WalletUpdate":
                        var wallet = JsonConvert.DeserializeObject<Wallet>(request.Data);
                        await App.Engine.PP_SaveWallet(wallet, false, request.IsExactAmount, request.ChangedByMapper, null, request.IsCreditSettlement);
                        if (request.StorageId && wallet.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "IntroduceeAdd":
                        var introducee = JsonConvert.DeserializeObject<IntroduceeRegister>(request.Data);
                        Guid resultIntroducee = await App.Engine.PP_SaveIntroduceeRegister(introducee);
                        if (request.StorageId) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "WeaponHandoutHistoryAdd":
                        var handout = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data);
                        SaveWeaponHandoutHistoryResponse weaponhandoutstatus = await App.Engine.PP_SaveWeaponHandoutHistory(handout);
                        if (request.StorageId && weaponhandoutstatus.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "AttendanceStatusTypeUpdate":
                        var attendancestatustypeupdate = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
                        App.Engine.MessageQueue.AttendanceStatusTypeUpdate(attendancestatustypeupdate);
                        if (request.StorageId && attendancestatustypeupdate.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    #region SYTAREX Files Updates
                    case "SytarexTypeAddOrUpdate":
                        SytarexTypes sytarexType = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);
                        output = await App.Engine.PP_SaveSytarexType(sytarexType);
                        if (request.StorageId && sytarexType.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    case "SytarexResultAddOrUpdate":
                        SytarexResults sytarexResult = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
                        output = await App.Engine.PP_SaveSytarexResults(sytarexResult);
                        if (request.StorageId && sytarexResult.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    case "SytarexCardAddOrUpdate":
                        SytarexCards sytarexCard = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
                        output = await App.Engine.PP_SaveSytarexCard(sytarexCard);
                        if (request.StorageId && sytarexCard.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    case "UserTagTypeAddOrUpdate":
                        UserTagTypes userTagType = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);
                        output = await App.Engine.PP_SaveUserTagType(userTagType);
                        if (request.StorageId && userTagType.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    case "UserTagAddOrUpdate":
                        UserTags userTag = JsonConvert.DeserializeObject<UserTags>(request.Data);
                        output = await App.Engine.PP_SaveUserTag(userTag);
                        if (request.StorageId && userTag.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    #region settings
                    case "SettingUpdate": // Algemene setting
                        Setting setting = JsonConvert.DeserializeObject<Setting>(request.Data);
                        output = await App.Engine.PP_SaveSetting(setting);
                        if (request.StorageId && setting.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;

                    case "UserSettingUpdate": // instelling van de ingelogde gebruiker
                        UserSettings userSetting = JsonConvert.DeserializeObject<UserSettings>(request.Data);
                        output = await App.Engine.PP_StoreUserSetting(userSetting);
                        if (request.StorageId && userSetting.IsMutation) App.Engine.SensitiveDataRead = DateTime.Now;
                        break;
                    #endregion

                    #region Actions
                    case "CreateRegistrationCard":
                        PdfResult status = await FileActionService.CreateShooterFileAsync(request.Data);
                        output = JsonConvert.SerializeObject((status.Path == null ? null : status.Path), Formatting.Indented);
                        WriteLiveSyncLogItem(client, "Afhandeling van: CreateRegistrationCard");
                        break;
                    #endregion

                    #endregion
                }

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = "Response_" + request.Request,
                    Data = output
                }), "Response_" + request.Request);
            }
            catch (Exception ex)
            {
                WriteLiveSyncLogItem(client, "Afhandeling van: " + request.Request);
#if DEBUG
                ExceptionHandling.LogExceptions(ex, "LiveSyncServer.cs", MethodBase.GetCurrentMethod().Name);
#endif
            }
        }
    }
}
