/*
 * Routes each request that reaches the live sync server by its request name: it turns the JSON in
 * Data into the matching model, reads or saves it through App.Database, and often tells the local
 * UI through App.Engine.MessageQueue. Replies go out through Send as a JSON body plus a channel
 * name. That name is usually "Response_" followed by the request name, but some cases use an empty
 * or fixed name and some send nothing at all. Unknown names fall to SomeListFunctions. Any
 * exception not caught inside a case is handled once at the bottom, where it is logged and
 * answered with a generic error reply.
 */
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Each case ends in break, so a request runs exactly one handler. Most cases pass request.Data
    /// straight to DeserializeObject, so a malformed payload throws and is answered by the outer
    /// catch instead of by the case itself.
    /// </summary>
    private async Task ProcessRequest(ClientServerRequest request)
    {
        // A single try wraps the whole switch, so a failure in any handler stops that handler at
        // once. Work already saved to the database before the failure stays saved.
        try
        {
            switch (request.Request)
            {
                // An empty Data gets a default model: not redirected, ShooterId Guid.Empty,
                // SkipShoot false. The shooter lookup is then skipped but the gun cage update
                // still runs.
                case "UpdateGunCageDisplayMolliePayment":
                    MollieModelMin mollieModel;
                    if (string.IsNullOrEmpty(request.Data))
                        mollieModel = new MollieModelMin
                            { redirectedFromWeb = false, ShooterId = Guid.Empty, SkipShoot = false };
                    else
                        mollieModel = JsonConvert.DeserializeObject<MollieModelMin>(request.Data);

                    // The await finishes loading the static shooter details before UpdateGunCage
                    // is queued, so the display update follows the lookup for web-redirected
                    // requests.
                    if (mollieModel.redirectedFromWeb)
                        await ShooterDetails.PopulateStaticShooterDetailsAsync(mollieModel.ShooterId);

                    App.Engine.MessageQueue.UpdateGunCage(new GunCageCrudResponse
                        { IsCreateEntity = true, IsUpdateEntity = false, DisplayMolliePayment = mollieModel });
                    // Both BalieName and BalieShootingType must be non-empty. With the default
                    // model built for empty Data both are unset, so no open request goes out. This
                    // message goes through App.Engine.SyncServer, not this server's own Send.
                    if (!string.IsNullOrEmpty(mollieModel.BalieName) && !string.IsNullOrEmpty(mollieModel.BalieShootingType))
                    {
                        var openGunCageRequest = new OpenGunCageRequest { Type = mollieModel.BalieShootingType, Name = mollieModel.BalieName };
                        App.Engine.SyncServer.Send(JsonConvert.SerializeObject(openGunCageRequest), "OpenGunCageRequest");
                    }

                    break;


                // The whole received setting is pushed to the message queue, but only
                // logginWithSilentLogin is copied onto the stored backup setting before it is
                // saved. For example, if the received setting has logginWithSilentLogin true, the
                // backup is saved with true and every other backup field keeps its stored value.
                case "SaveSetting":
                    var backupSetting = await App.Database.GetBackupSetting();
                    var receivedSetting = JsonConvert.DeserializeObject<Setting>(request.Data);
                    App.Engine.MessageQueue.SettingsChanged(receivedSetting);
                    backupSetting.logginWithSilentLogin = receivedSetting.logginWithSilentLogin;
                    await App.Database.SaveSetting(backupSetting);
                    // This is fire-and-forget. The reply below goes out without waiting for it,
                    // and an exception inside it does not reach the outer catch.
                    _ = Task.Run(() => SettingsAvailableAfterClientConnected());

                    // The reply echoes the raw JSON payload back to the client inside its message
                    // text.
                    var saveSettingMessage = $"Succesfully forwarded to SaveSetting alert message: {request.Data}";

                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{request.Request}",
                        Data = saveSettingMessage
                    }), $"Response_{request.Request}");
                    break;
                case "RequestLiveSyncClientConnect":
                    // The payload is decoded as a RequestLiveSyncClientConnect model and handed
                    // on. The awaited method decides what reply, if any, is sent.
                    var connectRequest = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);
                    await RequestLiveSyncClientConnect(connectRequest);
                    break;

                case "RequestEditMemberBalie":
                    // Here Data is used as the raw member number string, without JSON decoding.
                    // The wallet is then looked up by the member's wallet reference, and both are
                    // returned together.
                    var memberDetails = await ShooterDetails.GetShooterDataModelAsyncByMemberNumber(request.Data);
                    var memberWallet = await App.Database.GetWallet(memberDetails.wallet);
                    var editMemberResult = new GVForEditMemberBalieResult { shooterDataModel = memberDetails, Wallet = memberWallet };
                    Send(JsonConvert.SerializeObject(editMemberResult), $"Response_{request.Request}");
                    break;
                case "GvGetActiveReservationsRequest":
                    // Attendance rows are filtered by today's weekday from the local clock. Only
                    // entries whose isActive() is true are kept. The list is sent on the fixed
                    // name "ActiveReservationsResponse", not a "Response_" name.
                    var unfinishedAttendance = await App.Database.GetUnfinishedAttendance(DateTime.Now.DayOfWeek);
                    var activeReservations = new List<PrinoVex.Database.Models.Attendance>();
                    foreach (var item in unfinishedAttendance)
                        if (item.isActive())
                            activeReservations.Add(item);
                    Send(JsonConvert.SerializeObject(activeReservations), $"ActiveReservationsResponse");
                    break;
                case "GVSaveEditedMemberBalie":
                    var editedMember = JsonConvert.DeserializeObject<GVForEditMemberBalieResult>(request.Data);
                    // The shooter is saved first and the wallet second. If the wallet save throws,
                    // the shooter changes are already stored.
                    var savedShooter = await ShooterDataModel.SaveShooterDataModel(editedMember.shooterDataModel);
                    // When bookedPreviousBalance is set, the balance is zeroed before saving. For
                    // example, a wallet arriving with balance 25 and the flag true is stored with
                    // balance 0.
                    if (editedMember.Wallet.bookedPreviousBalance)
                        editedMember.Wallet.balance = 0;

                    var savedWallet = await App.Database.SaveWallet(editedMember.Wallet);

                    Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(null) { request = "EditMemberBalieResponse" }),
                        $"Response_{request.Request}");
                    // The member grid is refreshed only after the reply has been sent.
                    App.Engine.MessageQueue.UpdateShooterDataGridView();
                    break;
                case "GVAddEquipmentToShootList":
                    // This saves a WeaponCategory, the same as GVWeaponCategorySave below. The
                    // difference is that this case also returns the saved result, on an empty
                    // channel name. The "!" only silences the nullable warning and adds no check
                    // at runtime.
                    var equipmentCategory = JsonConvert.DeserializeObject<WeaponCategory>(request.Data!);
                    var savedEquipmentCategory = await App.Database.SaveWeaponCategory(equipmentCategory);
                    Send(JsonConvert.SerializeObject(savedEquipmentCategory), $"");
                    break;
                case "GVWeaponCategorySave":
                    // The category is saved with no reply, so the client gets no confirmation or
                    // error from this case except through the outer catch.
                    var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(request.Data!);
                    var savedWeaponCategory = await App.Database.SaveWeaponCategory(weaponCategory);
                    break;
                case "GVGetAttendanceByShooterId":
                    // Data must be a JSON-encoded Guid, meaning a quoted string, because it goes
                    // through DeserializeObject and not Guid.Parse.
                    var shooterId = JsonConvert.DeserializeObject<Guid>(request.Data);
                    var shooterAttendance = await App.Database.GetAttendanceByShooterId(shooterId);
                    Send(JsonConvert.SerializeObject(shooterAttendance), "");
                    break;
                case "GVAttendenceSave":
                    // Deserialization happens outside the inner try, so a bad payload is answered
                    // by the outer catch, not by the "error" reply below.
                    var attendance = JsonConvert.DeserializeObject<PrinoVex.Database.Models.Attendance>(request.Data);
                    try
                    {
                        // New and existing attendance take the same save, history and reply steps.
                        // Only a new one also raises a notification and refreshes the check-in and
                        // reservation views.
                        if (attendance.isNew())
                        {
                            var savedAttendance = await App.Database.SaveAttendance(attendance);
                            // row is set from the save result before toAttendanceHistory is
                            // called, so the history record is built from the attendance after the
                            // save.
                            attendance.row = savedAttendance;
                            await App.Database.SaveAttendanceHistory(attendance.toAttendanceHistory());
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(null)
                                { request = "AttendanceResponse" }), $"Response_{request.Request}");

                            var isNewReservation = true;
                            // The notification takes its shooter from the saved result's
                            // ShooterUuid, not from the incoming payload.
                            App.Engine.MessageQueue.NewNotification("Nieuwe reservering", isNewReservation, savedAttendance.ShooterUuid);
                            App.Engine.MessageQueue.UpdateAttendanceClientCheckInOut();
                            App.Engine.MessageQueue.UpdateReservationServerSideClientTableRedraw();
                        }
                        else
                        {
                            var updatedAttendance = await App.Database.SaveAttendance(attendance);
                            attendance.row = updatedAttendance;
                            await App.Database.SaveAttendanceHistory(attendance.toAttendanceHistory());
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(null)
                                { request = "AttendanceResponse" }), $"Response_{request.Request}");
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner catch answers with request "error" and the full exception
                        // text. The outer catch is not reached, so its generic message is not sent
                        // for save failures.
                        App.Engine.MessageQueue.UpdateVBoxHistoryMessage(e.ToString());
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(null)
                            { request = "error", Data = e.ToString() }), $"Response_{request.Request}");
                    }


                    break;
                case "SaveNfcShootingHistoryResult":
                    // This is a save-only handler with no reply, like GVCaliberSave and the New*
                    // cases below.
                    var nfcShootingHistoryResult = JsonConvert.DeserializeObject<NfcShootingHistoryResult>(request.Data);
                    await App.Database.SaveNfcShootingHistoryResult(nfcShootingHistoryResult);
                    break;
                case "GVCaliberSave":
                    var caliber = JsonConvert.DeserializeObject<Caliber>(request.Data!);
                    await App.Database.SaveCaliber(caliber);
                    break;
                case "GvLoadCaliberType":
                    // The value is typed as Object, but Newtonsoft serializes its runtime type, so
                    // the JSON sent is the full caliber type.
                    Object caliberType = await App.Database.GetCaliberType(JsonConvert.DeserializeObject<Guid>(request.Data));
                    Send(JsonConvert.SerializeObject(caliberType), "");
                    break;
                case "LoadAllUserTags":
                    // These load cases return whole tables with no filtering and send them on an
                    // empty channel name.
                    var userTags = await App.Database.GetAllUserTags();
                    Send(JsonConvert.SerializeObject(userTags), "");
                    break;
                case "LoadAllSytarexCards":
                    var sytarexCards = await App.Database.LoadAllSytarexCards();
                    Send(JsonConvert.SerializeObject(sytarexCards), "");
                    break;
                case "LoadAllSytarexTypes":
                    var sytarexTypes = await App.Database.LoadAllSytarexTypes();
                    Send(JsonConvert.SerializeObject(sytarexTypes), "");
                    break;
                case "LoadSytarexResults":
                    // Only SytarexNumber from the decoded payload is used. The results go out on
                    // the fixed name "LoadSytarexResults".
                    var sytarexResultRequest = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
                    var sytarexResults = await App.Database.LoadSytarexResults(sytarexResultRequest.SytarexNumber);
                    Send(JsonConvert.SerializeObject(sytarexResults), "LoadSytarexResults");
                    break;
                case "NewSytarexType":
                    // The New* cases each insert the decoded model and send no reply, so a failure
                    // is reported only by the outer catch.
                    var newSytarexType = JsonConvert.DeserializeObject<SytarexTypes>(request.Data!);
                    await App.Database.NewSytarexType(newSytarexType);
                    break;
                case "NewSytarexCard":
                    var newSytarexCard = JsonConvert.DeserializeObject<SytarexCards>(request.Data!);
                    await App.Database.NewSytarexCard(newSytarexCard);
                    break;
                case "NewSytarexResult":
                    var newSytarexResult = JsonConvert.DeserializeObject<SytarexResults>(request.Data!);
                    await App.Database.NewSytarexResult(newSytarexResult);
                    break;
                case "NewCaliber":
                    var newCaliber = JsonConvert.DeserializeObject<CaliberTypes>(request.Data!);
                    await App.Database.NewCaliber(newCaliber);
                    break;
                case "GvGetCaliberTypeList":
                    var caliberTypeList = await App.Database.GetCaliberTypeList();
                    Send(JsonConvert.SerializeObject(caliberTypeList), "");
                    break;
                case "GvLoadWeaponType":
                    // The Guid is decoded from JSON in the same way as in GvLoadCaliberType, and
                    // the result is sent on an empty channel name.
                    var weaponType = await App.Database.GetWeaponType(JsonConvert.DeserializeObject<Guid>(request.Data!));
                    Send(JsonConvert.SerializeObject(weaponType), "");
                    break;
                case "GvWeaponTypeSave":
                    var weaponTypeToSave = JsonConvert.DeserializeObject<WeaponTypes>(request.Data!);
                    await App.Database.SaveWeaponType(weaponTypeToSave);
                    break;
                case "GvLoadAttandanceStatus":
                    // The status, category and role loads take no payload and send each list on an
                    // empty channel name.
                    var attendanceStatus = await App.Database.GetAttandanceStatus();
                    Send(JsonConvert.SerializeObject(attendanceStatus), "");
                    break;
                case "GvLoadMemberCategory":
                    var memberCategory = await App.Database.GetMemberCategory();
                    Send(JsonConvert.SerializeObject(memberCategory), "");
                    break;
                case "GvLoadUserRole":
                    var userRole = await App.Database.GetUserRole();
                    Send(JsonConvert.SerializeObject(userRole), "");
                    break;
                case "AddEquipmentAssociationToMember":
                    // The whole shooter model is saved as received. Unlike
                    // GVSaveEditedMemberBalie, there is no reply and no grid refresh.
                    var memberWithEquipment = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                    var savedMemberWithEquipment = await ShooterDataModel.SaveShooterDataModel(memberWithEquipment);
                    break;
                case "AddSlagvelden":
                    // After the Target is saved, the reply only confirms with request
                    // "TargetSaveResponse". The saved value is not sent back.
                    var target = JsonConvert.DeserializeObject<Target>(request.Data!);
                    var savedTarget = await App.Database.SaveTarget(target);

                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(null)
                        { request = "TargetSaveResponse" }), $"Response_{request.Request}");
                    break;
                case "GVSaveWeaponHandoutHistoryResult":
                    // The handout history is saved and nothing is sent back.
                    var weaponHandoutHistory = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResult>(request.Data);
                    var savedWeaponHandoutHistory = await App.Database.SaveWeaponHandoutHistory(weaponHandoutHistory);
                    break;
                case "SaveWeaponHandoutHistory":
                    // The payload is a list of wallet transactions. Each one is saved and then
                    // pushed to UpdateKassaRecords before the next, so the UI sees them in list
                    // order. An empty list does nothing.
                    var walletTransactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
                    foreach (var item in walletTransactions)
                    {
                        await App.Database.SaveWalletTransactionHistory(item);
                        App.Engine.MessageQueue.UpdateKassaRecords(item);
                    }

                    break;
                // This name is accepted and ignored with no reply, which keeps it out of the
                // default error path.
                case "SaveSalesDataHistory":
                    break;
                case "SaveWeapon":
                    var weapon = JsonConvert.DeserializeObject<Weapon>(request.Data);
                    // t1 is stamped with the local time before the save, so the stored weapon and
                    // any lost-sync copy carry the same timestamp.
                    weapon.t1 = DateTime.Now;
                    var saveWeaponResult = await App.Database.SaveWeapon(weapon);
                    if (saveWeaponResult.result)
                    {
                        // Only after a successful save are shooter weapon references re-checked,
                        // and that check is awaited before the UI updates.
                        var referencesUpdated = await ShooterDataModel.CheckUpdateShooterWeaponReferences();
                    }
                    else
                    {
                        // When the save fails, the weapon is kept as a LostSyncWeapon in a
                        // background task. This is not awaited, so the reply can go out before
                        // that record exists.
                        _ = Task.Run(() =>
                            App.Database.SaveLostSyncedWeapon(new LostSyncWeapon
                                { t1 = DateTime.Now, Weapon = weapon }));
                    }

                    // The history message and the grid refresh run on both outcomes.
                    App.Engine.MessageQueue.UpdateVBoxHistoryMessage($"SaveWeapon {saveWeaponResult.result}");
                    App.Engine.MessageQueue.UpdateShooterDataGridView();

                    // The reply is built and sent on a background task, so ProcessRequest can
                    // return before it is sent. The task captures weapon and saveWeaponResult as
                    // they stand at this point.
                    _ = Task.Run(() =>
                    {
                        var saveWeaponResponse = new ClientServerRequestResponseDto
                        {
                            request = $"Response_{request.Request}",
                            result = saveWeaponResult,
                            Data = JsonConvert
                                .SerializeObject(new ClientServerRequestResponseDataType
                                    { Weapon = weapon })
                        };

                        Send(JsonConvert.SerializeObject(saveWeaponResponse), $"Response_{request.Request}");
                    });
                    break;
                case "SaveAmmunitionCategories":
                    var saveAmmunitionCategoriesRequest = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
                    var result = await App.Database.SaveAmmunitionCategories(saveAmmunitionCategoriesRequest);
                    
                    // The request name depends on whether the incoming guid is Guid.Empty. For
                    // example, an empty guid gives "NewOkSaveAmmunitionCategories", and any other
                    // guid gives "UpdateOkSaveAmmunitionCategories". Data carries only
                    // result.result, while the full result goes in result.
                    var returnObject = new ClientServerRequestResponseDto()
                    {
                        request = saveAmmunitionCategoriesRequest.guid == Guid.Empty ? $"NewOk{request.Request}" : $"UpdateOk{request.Request}",
                        result = result,
                        Data = JsonConvert.SerializeObject(result.result)
                    };
                    
                    Send(JsonConvert.SerializeObject(returnObject), $"Response_{request.Request}");
                    break;
                case "GvAddAmmunitionToRequest":

                    var addAmmunitionRequest = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                    var addAmmunitionRequestResult = await App.Database.SaveAmmunition(addAmmunitionRequest);

                    // t1 is stamped only on success, after the save. The ammunition is then
                    // recorded through SaveLoadSyncedWeapon, which is awaited, while the failure
                    // path stores a LostSyncAmmunition in a background task.
                    if (addAmmunitionRequestResult.result)
                    {
                        addAmmunitionRequest.t1 = DateTime.Now;
                        await App.Database.SaveLoadSyncedWeapon(new()
                            { t1 = addAmmunitionRequest.t1, Ammunition = addAmmunitionRequest });
                    }
                    else
                    {
                        _ = Task.Run(() => App.Database.SaveLostSyncedAmmunition(new LostSyncAmmunition
                            { t1 = DateTime.Now, Ammunition = addAmmunitionRequest }));
                    }

                    // The reply carries only the save result with no Data, so the client learns
                    // success or failure but not the stored ammunition.
                    Send(
                        JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                        {
                            request = $"Response_{request.Request}",
                            result = addAmmunitionRequestResult
                        }), $"Response_{request.Request}");
                    break;
                case "SaveIamVeseRequest":
                    var saveIamVeseRequest = JsonConvert.DeserializeObject<IamVeseCommunication>(request.Data);
                    var saveIamVeseResult = await App.Database.SaveIamVeseCommunication(saveIamVeseRequest);

                    // The reply sets only result and leaves the request name empty. The client has
                    // to match it by the channel name.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponseDto()
                            { result = saveIamVeseResult }),
                        $"Response_{request.Request}");
                    break;
                case "GetIamVeseRequestByIdRequest":
                    // The payload is a JSON string holding a Guid. Guid.Parse throws on text that
                    // is not a Guid, and that reaches the outer catch.
                    var getIamVeseRequestByIdRequest = JsonConvert.DeserializeObject<string>(request.Data);
                    var getIamVeseRequestByIdResult = await App.Database.GetIamVeseCommunication(
                        Guid.Parse(getIamVeseRequestByIdRequest));

                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponseDto()
                            { result = getIamVeseRequestByIdResult }),
                        $"Response_{request.Request}");
                    break;
                case "CanteenItemCategoriesSave":
                    var canteenItemCategoriesSaveRequest =
                        JsonConvert.DeserializeObject<CanteenItemCategory>(request.Data);
                    var canteenItemCategoriesSaveResult =
                        await App.Database.SaveCanteenItemCategory(canteenItemCategoriesSaveRequest);

                    // As in the ammunition case, Guid.Empty on the incoming item chooses the "New"
                    // name and any other guid chooses "Update". Data here holds only the inner
                    // result value.
                    var response = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request =
                            canteenItemCategoriesSaveRequest.guid == Guid.Empty
                                ? "NewCanteenItemCategoriesResponse"
                                : "UpdateCanteenItemCategoriesResponse",
                        result = canteenItemCategoriesSaveResult,
                        Data = JsonConvert.SerializeObject(canteenItemCategoriesSaveResult.result),
                    });
                    Send(response, $"Response_{request.Request}");
                    break;
                case "CanteenItemsSave":
                    var canteenItemsSaveRequest =
                        JsonConvert.DeserializeObject<CanteenItems>(request.Data);
                    var canteenItemsSaveResult =
                        await App.Database.SaveCanteenItem(canteenItemsSaveRequest);

                    // Unlike the category case, Data here serializes the whole save result, not
                    // just its result member.
                    var canteenItems = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request =
                            canteenItemsSaveRequest.guid == Guid.Empty
                                ? "NewCanteenItemCategoriesResponse"
                                : "UpdateCanteenItemCategoriesResponse",
                        result = canteenItemsSaveResult,
                        Data = JsonConvert.SerializeObject(canteenItemsSaveResult),
                    });
                    Send(canteenItems, $"Response_{request.Request}");
                    break;
                case "CaliberTypeSave":
                    var caliberTypeSaveRequest = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                    var caliberTypeSaveResult = await App.Database.SaveCaliberType(caliberTypeSaveRequest);

                    // This uses the same New/Update choice by incoming guid, and Data repeats the
                    // full save result that is also in result.
                    var response2 = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = caliberTypeSaveRequest.guid == Guid.Empty
                            ? "NewCaliberTypeResponse"
                            : "UpdateCaliberTypeResponse",
                        result = caliberTypeSaveResult,
                        Data = JsonConvert.SerializeObject(caliberTypeSaveResult),
                    });
                    Send(response2, $"Response_{request.Request}");
                    break;
                case "MemberCategoriesSave":
                    var memberCategoriesSaveRequest = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
                    var memberCategoriesSaveResult =
                        await App.Database.SaveMemberCaterory(memberCategoriesSaveRequest);

                    // This uses the same pattern: Guid.Empty gives "NewMemberCategoriesResponse",
                    // otherwise "UpdateMemberCategoriesResponse".
                    var response3 = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = memberCategoriesSaveRequest.guid == Guid.Empty
                            ? "NewMemberCategoriesResponse"
                            : "UpdateMemberCategoriesResponse",
                        result = memberCategoriesSaveResult,
                        Data = JsonConvert.SerializeObject(memberCategoriesSaveResult),
                    });
                    Send(response3, $"Response_{request.Request}");
                    break;
                case "UserRolesSave":
                    var userRolesSaveRequest = JsonConvert.DeserializeObject<UserRoles>(request.Data);
                    var userRolesSaveResult = await App.Database.SaveUserRole(userRolesSaveRequest);

                    // This again uses the New/Update choice by guid, with the full save result in
                    // both result and Data.
                    var response4 = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = userRolesSaveRequest.guid == Guid.Empty
                            ? "NewUserRolesResponse"
                            : "UpdateUserRolesResponse",
                        result = userRolesSaveResult,
                        Data = JsonConvert.SerializeObject(userRolesSaveResult),
                    });
                    Send(response4, $"Response_{request.Request}");
                    break;
                case "LoadCaliberTypeList":
                    var loadCaliberTypeList = await App.Database.LoadCaliberTypeList();

                    // The list is double-encoded. It is serialized into Data, and the whole DTO is
                    // then serialized again, so the client must parse Data as a second JSON
                    // string.
                    var response5 = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = "LoadCaliberTypeListResponse",
                        Data = JsonConvert.SerializeObject(loadCaliberTypeList),
                    });
                    Send(response5, $"Response_{request.Request}");
                    break;
                case "LatestMigrationsRequest":
                    // The latest database update history is read and returned double-encoded in
                    // Data, like the list above.
                    var latestMigrationsResult = await App.Database.GetLatestDbUpdateHistory();

                    var response6 = JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = "LoadCaliberTypeListResponse",
                        Data = JsonConvert.SerializeObject(latestMigrationsResult),
                    });
                    Send(response6, $"Response_{request.Request}");
                    break;
                default:
                    ClientServerRequestResponseDto alert;
                    // SomeListFunctions decides which branch runs. A null return sends an error
                    // naming the request, and a string is sent as Data with an empty request name.
                    var returnString = await SomeListFunctions(request);

                    if (returnString == null)
                    {
                        alert = new ClientServerRequestResponseDto
                        {
                            request = "Error",
                            Data = $"Geen overeenkomende functie gevonden. Functie: {request.Request}"
                        };
                        Send(JsonConvert.SerializeObject(alert), $"Response_{request.Request}");
                    }
                    else
                    {
                        alert = new ClientServerRequestResponseDto
                        {
                            request = "",
                            Data = returnString
                        };
                        Send(JsonConvert.SerializeObject(alert), $"Response_{request.Request}");
                    }

                    break;
            }
        }
        catch (Exception exception)
        {
            // The exception is logged twice, once as serialized JSON and once as the exception
            // object.
            EasyLoggerAndMessageQueue.Write(JsonConvert.SerializeObject(exception));
            EasyLoggerAndMessageQueue.Write(exception);
            // The reply uses the two-argument constructor with the "Response_" name and the same
            // message as for an unknown name. Whatever failed, the client sees this same text.
            Send(
                JsonConvert.SerializeObject(new ClientServerRequestResponse($"Response_{request.Request}",
                    $"Geen overeenkomende functie gevonden. Functie: {request.Request}")),
                $"Response_{request.Request}");
        }
    }

    /// <summary>
    /// The switch has only a default branch, so every request name follows the same path. It awaits
    /// SettingsAvailableAfterClientConnected, logs the serialized request, sends an "Error" reply,
    /// posts the same text to the UI history, and returns null.
    /// </summary>
    private async Task<string?> SomeListFunctions(ClientServerRequest request)
    {
        switch (request.Request)
        {
            default:
                // The call is awaited here, unlike the fire-and-forget call in SaveSetting, so the
                // settings step finishes before the error is logged and sent.
                await SettingsAvailableAfterClientConnected();
                EasyLoggerAndMessageQueue.Write(
                    $"Error geen overeenkomende functie gevonden. Functie: {JsonConvert.SerializeObject(request)}");
                Send(
                    JsonConvert.SerializeObject(new ClientServerRequestResponseDto
                    {
                        request = "Error",
                        Data = $"Geen overeenkomende functie gevonden. Functie: {JsonConvert.SerializeObject(request)}"
                    }), $"Response_{request.Request}");
                // The UI message holds the whole serialized request, so the operator sees both the
                // unmatched name and its payload.
                App.Engine.MessageQueue.UpdateVBoxHistoryMessage(
                    $"Error geen overeenkomende functie gevonden. Functie: {JsonConvert.SerializeObject(request)}");

                break;
        }

        // Every path reaches this return, so the caller always receives null.
        return null;
    }
}
