using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Business.Weeklyreport;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task UpdateAttendanceHistory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var updateAttendanceHistory = App.Engine.LogAttendanceHistory();

            if (updateAttendanceHistory is null)
                await App.Communication.ForwardLogAttendanceHistory(request.Data);
            else
            {
                await this.Send(request.Request, updateAttendanceHistory);
                await Task.Delay(1000);

                await this.SendResponse(request, true);
            }
        }

        private async Task AddUserCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var memberCategories = JsonConvert.DeserializeObject<MemberCategories>((string)request.Data);

            if (memberCategories is null)
            {
                App.Communication.ForwardAddUserCategory(request.Data);
                return;
            }

            timestamps.Add(memberCategories.Id, $"AddUserCategory {memberCategories.Id}");
            App.Engine.LogAddUserCategory(memberCategories);
        }

        private async Task RemoveUserCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var memberCategories = JsonConvert.DeserializeObject<MemberCategories>((string)request.Data);

            if (memberCategories is null)
            {
                App.Communication.ForwardRemoveUserCategory(request.Data);
                return;
            }

            timestamps.Add(memberCategories.Id, $"RemoveUserCategory {memberCategories.Id}");
            App.Engine.LogRemoveUserCategory(memberCategories);
        }

        private async Task AddMember(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardAddMember(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"AddMember {shooterDataModel.Id}");
            App.Engine.LogAddMember(shooterDataModel);
        }

        private async Task UpdateMemberScale(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardUpdateMemberScale(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"UpdateMemberScale {shooterDataModel.Id}");
            App.Engine.LogUpdateMemberScale(shooterDataModel);
        }

        private async Task UpdateMemberCogNumber(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardUpdateMemberCognumber(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"UpdateMemberCognumber {shooterDataModel.Id}");
            App.Engine.LogUpdateMemberCognumber(shooterDataModel);
        }

        private async Task UpdateMemberArchiveMinSubDate(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var tuple = JsonConvert.DeserializeObject<Tuple<long, string, string, string, string>>((string)request.Data);

            if (tuple is null)
            {
                App.Communication.ForwardUpdateMemberArchiveMinSubDate(request.Data);
                return;
            }

            timestamps.Add(tuple.Item1, $"UpdateMemberArchiveMinSubDate {tuple.Item1}");
            App.Engine.LogUpdateMemberArchiveMinSubDate(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        private async Task UpdateMemberArchiveSubDate(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var tuple = JsonConvert.DeserializeObject<Tuple<long, string, string, string, string>>((string)request.Data);

            if (tuple is null)
            {
                App.Communication.ForwardUpdateMemberArchiveSubDate(request.Data);
                return;
            }

            timestamps.Add(tuple.Item1, $"UpdateMemberArchiveSubDate {tuple.Item1}");
            App.Engine.LogUpdateMemberArchiveSubDate(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        private async Task UpdateMemberDummy(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardUpdateMemberDummy(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"UpdateMemberDummy {shooterDataModel.Id}");
            App.Engine.LogUpdateMemberDummy(shooterDataModel);
        }

        private async Task AddStartDate(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardAddStartDate(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"AddStartDate {shooterDataModel.Id}");
            App.Engine.LogAddStartDate(shooterDataModel);
        }

        private async Task RemoveStartDate(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var shooterDataModel = JsonConvert.DeserializeObject<Database.Models.ShooterDataModel>((string)request.Data);

            if (shooterDataModel is null)
            {
                App.Communication.ForwardRemoveStartDate(request.Data);
                return;
            }

            timestamps.Add(shooterDataModel.Id, $"RemoveStartDate {shooterDataModel.Id}");
            App.Engine.LogRemoveStartDate(shooterDataModel);
        }

        private async Task UpdateCalibers(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var caliber = JsonConvert.DeserializeObject<Caliber>((string)request.Data);

            if (caliber is null)
            {
                App.Communication.ForwardUpdateCaliber(request.Data);
                return;
            }

            timestamps.Add(caliber.Id, $"UpdateCaliber {caliber.Id}");
            App.Engine.LogUpdateCaliber(caliber);
        }

        private async Task AddCaliber(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var caliber = JsonConvert.DeserializeObject<Caliber>((string)request.Data);

            if (caliber is null)
            {
                App.Communication.ForwardAddCaliber(request.Data);
                return;
            }

            timestamps.Add(caliber.Id, $"AddCaliber {caliber.Id}");
            App.Engine.LogAddCaliber(caliber);
        }

        private async Task DeleteCaliber(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var caliber = JsonConvert.DeserializeObject<Caliber>((string)request.Data);

            if (caliber is null)
            {
                App.Communication.ForwardRemoveCaliber(request.Data);
                return;
            }

            timestamps.Add(caliber.Id, $"DeleteCaliber {caliber.Id}");
            App.Engine.LogRemoveCaliber(caliber);
        }

        private async Task UpdateWeaponCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>((string)request.Data);

            if (weaponCategory is null)
            {
                App.Communication.ForwardUpdateWeaponCategory(request.Data);
                return;
            }

            timestamps.Add(weaponCategory.Id, $"UpdateWeaponCategory {weaponCategory.Id}");
            App.Engine.LogUpdateWeaponCategory(weaponCategory);
        }

        private async Task AddWeaponCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>((string)request.Data);

            if (weaponCategory is null)
            {
                App.Communication.ForwardAddWeaponCategory(request.Data);
                return;
            }

            timestamps.Add(weaponCategory.Id, $"AddWeaponCategory {weaponCategory.Id}");
            App.Engine.LogAddWeaponCategory(weaponCategory);
        }

        private async Task DeleteWeaponCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>((string)request.Data);

            if (weaponCategory is null)
            {
                App.Communication.ForwardRemoveWeaponCategory(request.Data);
                return;
            }

            timestamps.Add(weaponCategory.Id, $"DeleteWeaponCategory {weaponCategory.Id}");
            App.Engine.LogRemoveWeaponCategory(weaponCategory);
        }

        private async Task UpdateWeapon(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var saveWeaponResponse = JsonConvert.DeserializeObject<SaveWeaponResponse>((string)request.Data);

            if (saveWeaponResponse is null)
            {
                App.Communication.ForwardUpdateWeapon(request.Data);
                return;
            }

            timestamps.Add(saveWeaponResponse.Id, $"UpdateWeapon {saveWeaponResponse.Id}");
            await App.Engine.LogUpdateWeapon(saveWeaponResponse);
        }

        private async Task UpdateAttendance(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var attendance = JsonConvert.DeserializeObject<Database.Models.Attendance>((string)request.Data);

            if (attendance is null)
            {
                App.Communication.ForwardUpdateAttendance(request.Data);
                return;
            }

            timestamps.Add(attendance.Id, $"UpdateAttendance {attendance.Id}");
            App.Engine.LogUpdateAttendance(attendance);
        }

        private async Task AddAmmunitionCategory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var ammunitionCategories = JsonConvert.DeserializeObject<AmmunitionCategories>((string)request.Data);

            if (ammunitionCategories is null)
            {
                App.Communication.ForwardAddAmmunitionCategory(request.Data);
                return;
            }

            timestamps.Add(ammunitionCategories.Id, $"AddAmmunitionCategory {ammunitionCategories.Id}");
            App.Engine.LogAddAmmunitionCategory(ammunitionCategories);
        }

        private async Task AddAmmunitionType(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            try
            {
                var ammunition = JsonConvert.DeserializeObject<Database.Models.Ammunition>((string)request.Data);

                if (ammunition is null)
                    App.Communication.ForwardAddAmmunitionType(request.Data);
                else
                {
                    timestamps.Add(ammunition.Id, $"AddAmmunitionType {ammunition.Id}");
                    App.Engine.LogAddAmmunitionType(ammunition);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error occurred: {ex.Message}");
            }
        }

        private async Task DeleteAmmunitionType(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            try
            {
                var ammunitionType = JsonConvert.DeserializeObject<Database.Models.Ammunition>((string)request.Data);

                if (ammunitionType is null)
                    App.Communication.ForwardRemoveAmmunitionType(request.Data);
                else
                {
                    timestamps.Add(ammunitionType.Id, $"DeleteAmmunitionType {ammunitionType.Id}");
                    App.Engine.LogRemoveAmmunitionType(ammunitionType);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error occurred: {ex.Message}");
            }
        }

        private async Task UpdateTarget(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var target = JsonConvert.DeserializeObject<Database.Models.Target>((string)request.Data);

            if (target is null)
            {
                App.Communication.ForwardUpdateTarget(request.Data);
                return;
            }

            timestamps.Add(target.Id, $"UpdateTarget {target.Id}");
            App.Engine.LogUpdateTarget(target);
        }

        private async Task AddTransaction(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var walletTransactionHistories = JsonConvert.DeserializeObject<List<Database.Models.WalletTransactionHistory>>((string)request.Data);

            if (walletTransactionHistories is null)
            {
                App.Communication.ForwardAddTransaction(request.Data);
                return;
            }

            foreach (var walletTransactionHistory in walletTransactionHistories)
                timestamps.Add(walletTransactionHistory.Id, $"AddTransaction {walletTransactionHistory.Id}");

            App.Engine.LogAddTransaction(walletTransactionHistories);
        }

        private async Task AddSalesDataHistory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var salesDataHistory = JsonConvert.DeserializeObject<SalesDataHistory>((string)request.Data);

            if (salesDataHistory is null)
            {
                App.Communication.ForwardAddSalesDataHistory(request.Data);
                return;
            }

            timestamps.Add(salesDataHistory.Id, $"AddSalesDataHistory {salesDataHistory.Id}");
            App.Engine.LogAddSalesDataHistory(salesDataHistory);
        }

        private async Task ApplyAttendanceHistory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>((string)request.Data);

            if (attendanceHistory is null)
            {
                App.Communication.ForwardLogAttendanceHistory(request.Data);
                return;
            }

            timestamps.Add(attendanceHistory.Id, $"ApplyAttendanceHistory {attendanceHistory.Id}");
            App.Engine.LogAttendanceHistory(attendanceHistory);
        }

        private async Task UpdateCaliberTypes(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var caliberTypes = JsonConvert.DeserializeObject<Database.Models.CaliberTypes>((string)request.Data);

            if (caliberTypes is null)
            {
                App.Communication.ForwardUpdateCaliberTypes(request.Data);
                return;
            }

            timestamps.Add(caliberTypes.Id, $"UpdateCaliberTypes {caliberTypes.Id}");
            App.Engine.LogUpdateCaliberTypes(caliberTypes);
        }

        private async Task UpdateWeaponTypes(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var weaponTypes = JsonConvert.DeserializeObject<Database.Models.WeaponTypes>((string)request.Data);

            if (weaponTypes is null)
            {
                App.Communication.ForwardUpdateWeaponTypes(request.Data);
                return;
            }

            timestamps.Add(weaponTypes.Id, $"UpdateWeaponTypes {weaponTypes.Id}");
            App.Engine.LogUpdateWeaponTypes(weaponTypes);
        }

        private async Task UpdateAttendanceStatusTypes(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var attendanceStatusType = JsonConvert.DeserializeObject<AttendanceStatusType>((string)request.Data);

            if (attendanceStatusType is null)
            {
                App.Communication.ForwardUpdateAttendanceStatusType(request.Data);
                return;
            }

            timestamps.Add(attendanceStatusType.Id, $"UpdateAttendanceStatusTypes {attendanceStatusType.Id}");
            App.Engine.LogUpdateAttendanceStatusType(attendanceStatusType);
        }

        private async Task UpdateMemberCategories(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var memberCategories = JsonConvert.DeserializeObject<MemberCategories>((string)request.Data);

            if (memberCategories is null)
            {
                App.Communication.ForwardUpdateMemberCategories(request.Data);
                return;
            }

            timestamps.Add(memberCategories.Id, $"UpdateMemberCategories {memberCategories.Id}");
            App.Engine.LogUpdateMemberCategories(memberCategories);
        }

        private async Task UpdateUserRoles(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var userRoles = JsonConvert.DeserializeObject<UserRoles>((string)request.Data);

            if (userRoles is null)
            {
                App.Communication.ForwardUpdateUserRoles(request.Data);
                return;
            }

            timestamps.Add(userRoles.Id, $"UpdateUserRoles {userRoles.Id}");
            App.Engine.LogUpdateUserRoles(userRoles);
        }

        private async Task UpdateCanteenItems(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var canteenItems = JsonConvert.DeserializeObject<CanteenItems>((string)request.Data);

            if (canteenItems is null)
            {
                App.Communication.ForwardUpdateCanteenItems(request.Data);
                return;
            }

            timestamps.Add(canteenItems.Id, $"UpdateCanteenItems {canteenItems.Id}");
            App.Engine.LogUpdateCanteenItems(canteenItems);
        }

        private async Task UpdateWeaponHandoutHistory(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var saveWeaponHandoutHistoryResponse = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>((string)request.Data);

            if (saveWeaponHandoutHistoryResponse is null)
            {
                App.Communication.ForwardWeaponHandout(request.Data);
                return;
            }

            timestamps.Add(saveWeaponHandoutHistoryResponse.Id, $"UpdateWeaponHandoutHistory {saveWeaponHandoutHistoryResponse.Id}");
            App.Engine.LogUpdateWeaponHandoutHistory(saveWeaponHandoutHistoryResponse);
        }

        private async Task OnUpdateWallet(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var wallet = JsonConvert.DeserializeObject<Database.Models.Wallet>((string)request.Data);

            if (wallet is null)
            {
                App.Communication.ForwardUpdateWallet(request.Data);
                return;
            }

            timestamps.Add(wallet.Id, $"UpdateWallet {wallet.Id}");
            App.Engine.LogUpdateWallet(wallet);
        }

        private async Task OnUpdateBrivevioIntroduceeRegister(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var introduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>((string)request.Data);

            if (introduceeRegister is null)
            {
                App.Communication.ForwardUpdateBrivevioIntroduceeRegister(request.Data);
                return;
            }

            timestamps.Add(introduceeRegister.Id, $"UpdateBrivevioIntroduceeRegister {introduceeRegister.Id}");
            App.Engine.LogUpdateBrivevioIntroduceeRegister(introduceeRegister);
        }

        private async Task OnUpdateSytarexTypes(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var sytarexTypes = JsonConvert.DeserializeObject<SytarexTypes>((string)request.Data);

            if (sytarexTypes is null)
                await App.Communication.ForwardUpdateSytarexTypes(request.Data);
            else
            {
                timestamps.Add(sytarexTypes.Id, $"OnUpdateSytarexTypes {sytarexTypes.Id}");
                await App.Engine.OnUpdateSytarexTypes(sytarexTypes);

                var message = $"Succesfully forwarded to OnUpdateSytarexTypes alert message: {request.Data}";
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = $"Response_{request.Request}",
                    Data = message
                }), $"Response_{request.Request}");
            }
        }

        private async Task OnUpdateSytarexResults(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var sytarexResults = JsonConvert.DeserializeObject<SytarexResults>((string)request.Data);

            if (sytarexResults is null)
            {
                App.Communication.ForwardUpdateSytarexResults(request.Data);
                return;
            }

            timestamps.Add(sytarexResults.Id, $"OnUpdateSytarexResults {sytarexResults.Id}");
            App.Engine.OnUpdateSytarexResults(sytarexResults);
        }

        private async Task OnUpdateSytarexCards(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var sytarexCards = JsonConvert.DeserializeObject<SytarexCards>((string)request.Data);

            if (sytarexCards is null)
            {
                App.Communication.ForwardUpdateSytarexCards(request.Data);
                return;
            }

            timestamps.Add(sytarexCards.Id, $"OnUpdateSytarexCards {sytarexCards.Id}");
            App.Engine.OnUpdateSytarexCards(sytarexCards);
        }

        private async Task OnUpdateUserTagTypes(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var userTagTypes = JsonConvert.DeserializeObject<UserTagTypes>((string)request.Data);

            if (userTagTypes is null)
            {
                App.Communication.ForwardUpdateUserTagTypes(request.Data);
                return;
            }

            timestamps.Add(userTagTypes.Id, $"OnUpdateUserTagTypes {userTagTypes.Id}");
            App.Engine.OnUpdateUserTagTypes(userTagTypes);
        }

        private async Task OnUpdateUserTags(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var userTags = JsonConvert.DeserializeObject<UserTags>((string)request.Data);

            if (userTags is null)
            {
                App.Communication.ForwardUpdateUserTags(request.Data);
                return;
            }

            timestamps.Add(userTags.Id, $"OnUpdateUserTags {userTags.Id}");
            App.Engine.OnUpdateUserTags(userTags);
        }

        private async Task OnSetSetting(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var setting = JsonConvert.DeserializeObject<Setting>((string)request.Data);

            if (setting is null)
            {
                App.Communication.ForwardSetSetting(request.Data);
                return;
            }

            timestamps.Add(setting.Id, $"OnSetSetting {setting.Id}");
            App.Engine.OnSetSetting(setting);
        }

        private async Task OnUpdateUserSetting(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var userSettings = JsonConvert.DeserializeObject<UserSettings>((string)request.Data);

            if (userSettings is null)
                await App.Communication.ForwardUpdateUserSettings(request.Data);
            else
            {
                timestamps.Add(userSettings.Id, $"OnUpdateUserSetting {userSettings.Id}");
                await App.Engine.OnUpdateUserSettings(userSettings);
            }

            await Send(Request.RefleshUserSettings, App.Engine.GetUserSettings(), false);
            App.Instance.UpdateUserSettings();
        }

        private async Task OnGenerateWeeklyReport(ClientServerRequest request, Dictionary<long, string> timestamps)
        {
            var pdfResult = JsonConvert.DeserializeObject<PrinoVex.Models.PdfResult>((string)request.Data);

            if (pdfResult is null)
            {
                await App.Communication.ForwardLogGenerateWeeklyReport(request.Data);
                return;
            }

            timestamps.Add(pdfResult.Id, $"OnGenerateWeeklyReport {pdfResult.Id}");
#if WINDOWS
            await WinWeeklyReport.CreatePdfWeeklyReport(pdfResult.PdfResultData, pdfResult.CurrentMemberSubScriptionYear, pdfResult.LogoData);
#endif
            await SendResponse(request, true);
        }
    }
}
