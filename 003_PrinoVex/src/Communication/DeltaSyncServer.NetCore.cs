using PrinoVex.Communication.Models;
using PrinoVex.Database.Database;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Handle a client request.
        /// </summary>
        /// <param name="request">The request</param>
        private async Task NetCoreHandleRequest(ClientServerRequest request)
        {
            try
            {
                Console.WriteLine($"Received: {request.Request}");

                ClientServerRequestResponse

                    response = new()
                    {
                        Request = request.Request
                    },
                    result = new()
                    {
                        Request = $"Response_{request.Request}"
                    };

                switch (request.Request)
                {

                    case "checkServerOnline":
                        break;

                    case "UploadSoftwareUpdate":
                        try
                        {
                            if (request.StreamData != null)
                            {
                                string logFile = "";
                                if (VariableStorage.Instance != null && VariableStorage.Instance.SoftwareServerPath != null)
                                {
                                    logFile = VariableStorage.Instance.SoftwareServerPath;
                                }
                                else
                                {
                                    logFile = Preferences.Get("SoftwareServerPath", defaultValue: null);
                                }
                                if (logFile is null)
                                {
                                    result.Data = $"{logFile}\n\rServer is niet goed ingesteld! Kijk in de instellingen.";
                                    break;
                                }
                                Console.WriteLine(logFile);

                                logFile = Path.Combine(logFile, Path.GetFileName(request.Data));


                                try
                                {
                                    if (!Directory.Exists(logFile))
                                    {
#if ANDROID

                                        var file = new Java.IO.File(logFile);
                                        if (!file.Exists())
                                            file.ParentFile.Mkdir();
                                        file.Dispose();
#else
                                        DirectoryInfo logDirectory = new(Path.GetDirectoryName(logFile));

                                        if (logDirectory != null && !logDirectory.Exists)
                                            logDirectory.Create();

#endif
                                    }

                                    logFile = Path.Combine(Path.GetDirectoryName(logFile), $"{Path.GetFileName(request.Data)}");

                                    if (!File.Exists(logFile))
                                    {
                                        using Stream outputStream = File.Create(logFile);
                                        request.StreamData.Seek(0, SeekOrigin.Begin);
                                        await request.StreamData.CopyToAsync(outputStream);
                                    }

                                    result.Data = $"{logFile}\n\rZou geslaagd zijn.";
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    result.Data = $"{ex.Message}\n\r{logFile}\n\rZou niet gelukt zijn om dit bestand op de server te bewaren";
                                    break;
                                }

                            }
                            else
                            {
                                result.Data = "Geen Data 1";
                                break;
                            }

                        }
                        catch (Exception ex)
                        {
                            result.Data = $"{ex.Message}";
                            break;
                        }

                    case "GetSoftwareUpdate":
                        try
                        {

                            string logFile = "";
                            if (VariableStorage.Instance != null && VariableStorage.Instance.SoftwareServerPath != null)
                            {
                                logFile = VariableStorage.Instance.SoftwareServerPath;
                            }
                            else
                            {
                                logFile = Preferences.Get("SoftwareServerPath", defaultValue: null);
                            }
                            if (logFile is null)
                            {
                                result.Data = $"{logFile}\n\rServer is niet goed ingesteld! Kijk in de instellingen.";
                                break;
                            }
                            Console.WriteLine(logFile);



                            logFile = Path.Combine(logFile, Path.GetFileName(request.Data));
                            if (File.Exists(logFile))
                            {
                                byte[] fileBytes = File.ReadAllBytes(logFile);

                                result.StreamData = new MemoryStream(fileBytes);

                                result.StreamData.Seek(0, SeekOrigin.Begin);
                                result.StreamData.Position = 0;

                                result.Data = "";
                                break;


                            }
                            else
                            {
                                result.Data = $"{logFile}\n\rZou niet gelukt zijn om dit bestand te lezen";
                                break;
                            }

                        }
                        catch (Exception ex)
                        {
                            result.Data = $"{ex.Message}";
                            break;
                        }

                    case "GetSetting":
                        {

                            string variableToGet = request.Data;
                            string output = MauiDbContext.GetSetting(variableToGet);

                            result.Data = output == null ? "" : output;
                        }
                        break;

                    case "setSetting":
                        System.Collections.Generic.IReadOnlyList<string> setDataString = JsonConvert.DeserializeObject<System.Collections.Generic.IReadOnlyList<string>>(request.Data);
                        MauiDbContext.SetSetting(setDataString[0], setDataString[1]);
                        break;

                    case "GetFirearmData":
                        break;

                    case "RequestDeltaSyncClientConnect":
                    {

                        RequestDeltaSyncClientConnect RequestDeltaSyncClientConnectData =  JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);
                        
                        MauiDeltaSyncTableVersion.CheckDevice(RequestDeltaSyncClientConnectData.UniqueKey);
                    }
                    break;

                    case "DownloadMemberDataUpdate":
                    if (VariableStorage.Instance.ClubId > 0)
                    {
                        List<ShooterDataModel> getMembersData = await MauiDbContext.GetFirearmOwnersDataM2(VariableStorage.Instance.ClubId, CancellationToken.None);

                        try
                        {
                            foreach (ShooterDataModel memberData in getMembersData)
                            {
                                if (memberData.Image != null)
                                {
                                    memberData.Image = "";
                                }
                            }

                            result.Data = JsonConvert.SerializeObject(getMembersData);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                        }
                    }
                    else
                    {
                        result.Data = "";
                    }
                    break;

                    case "DownloadMemberDataUpdatePhotos":
                    if (VariableStorage.Instance.ClubId > 0)
                    {
                        List<ShooterDataModel> getMembersData = await MauiDbContext.GetFirearmOwnersDataM2(VariableStorage.Instance.ClubId, CancellationToken.None);

                        try
                        {
                            foreach (ShooterDataModel memberData in getMembersData)
                            {
                                if (memberData.Image != null)
                                {
                                    memberData.Image = memberData.Image;
                                }
                            }

                            string serialized = JsonConvert.SerializeObject(getMembersData);
                            result.Data = serialized;
                        }
                        catch (Exception e)
                        {
                            result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                        }
                    }
                    else
                    {
                        result.Data = "";
                    }
                    break;

                    case "GetDateTime":
                    result.Data = JsonConvert.SerializeObject(DateTime.Now);
                    break;

                    case "GetDeltaSyncMembers":
                        var memberDateModels =  JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(request.Data);
                        try
                        {
                            string responseData = "";
                            List<MemberChangedDateResponse> memberChangedDateResponses = new List<MemberChangedDateResponse>();
                            bool didError = false;
                            foreach (MemberChangedDateResponse memberDateModel in memberDateModels)
                            {
                                if (memberDateModel.Id == 0)
                                {
                                    ShooterDataModel memData = await MauiDbContext.GetFirearmOwnerData(memberDateModel.Id, VariableStorage.Instance.ClubId, CancellationToken.None);
                                    if (memData != null)
                                    {
                                        memberChangedDateResponses.Add(new MemberChangedDateResponse() { Id = memberDateModel.Id, DateChanged = memberDateModel.DateChanged, SkipRecord = false, Data = memData, SendAll = false });
                                        continue;
                                    }
                                }


                                DateTime dateData = DateTime.Parse(memberDateModel.DateChanged);

                                (DateTime dateData1, uint time1) = PrinoVex.Diagnostics.EepromInMemoryDatabase.TicksToDateTime(memberDateModel.TicksChanged);

                                ShooterDataModel data = await MauiDbContext.GetFirearmOwnerData(memberDateModel.Id, VariableStorage.Instance.ClubId, CancellationToken.None);

                                (DateTime dateData2, uint time2) = PrinoVex.Diagnostics.EepromInMemoryDatabase.TicksToDateTime(data.DateChange);


                                double ticksData1 = (dateData1 - new DateTime(2008+18, 1, 1)).TotalSeconds + time1;
                                double ticksData2 = (dateData2 - new DateTime(2008+18, 1, 1)).TotalSeconds + time2;

                                if (data != null && data.ChangedDeviceDate == null)
                                {
                                    data.ChangedDeviceDate = ticksData2.ToString();
                                }

                                if (data != null && data.ChangedDeviceDate != null && (!(request.Data.Length >= 5 && request.Data.Substring(request.Data.Length - 5).Contains("true"))) && Double.Parse(data.ChangedDeviceDate) <= ticksData1 && !memberDateModel.SkipRecord)
                                {
                                    memberChangedDateResponses.Add(new MemberChangedDateResponse() { Id = memberDateModel.Id, DateChanged = memberDateModel.DateChanged, SkipRecord = memberDateModel.SkipRecord, SendAll = false });

                                    continue;
                                }
                                else
                                {
                                    if (data != null && data.ChangedDeviceDate == null)
                                    {
                                        data.ChangedDeviceDate = ticksData1.ToString();
                                        memberChangedDateResponses.Add(new MemberChangedDateResponse() { Id = memberDateModel.Id, DateChanged = memberDateModel.DateChanged, Data = data, SkipRecord = memberDateModel.SkipRecord, SendAll = false });
                                    }
                                    else
                                    {
                                        if (data != null && data.ChangedDeviceDate != null)
                                        {
                                            if (data != null && memberDateModel.SkipRecord)
                                            {
                                                data.ChangedDeviceDate = ticksData2.ToString();
                                            }
                                            else
                                            {
                                                data.ChangedDeviceDate = ticksData1.ToString();
                                            }

                                            if (data != null && ( (request.Data.Length >= 5 && request.Data.Substring(request.Data.Length - 5).Contains("true")) || Double.Parse(data.ChangedDeviceDate) > ticksData1))
                                            {


                                                memberChangedDateResponses.Add(new MemberChangedDateResponse() { Id = memberDateModel.Id, DateChanged = memberDateModel.DateChanged, Data = data, SkipRecord = memberDateModel.SkipRecord, SendAll = false });
                                            }
                                            else
                                            {
                                                memberChangedDateResponses.Add(new MemberChangedDateResponse() { Id = memberDateModel.Id, DateChanged = memberDateModel.DateChanged, Data = data, SkipRecord = memberDateModel.SkipRecord, SendAll = false });
                                            }
                                        }
                                    }
                                }
                            }

                            responseData = JsonConvert.SerializeObject(memberChangedDateResponses);
                            result.Data = responseData;

                            break;
                        }
                        catch (Exception e)
                        {
                            result.Data = $"DownloadMemberDataUpdateNew {e.Message}";
                        }
                        break;



                    case "GetAttendace":
                        try
                        {
                            List<Attendance> attendances = await MauiDbContext.GetAttendance(VariableStorage.Instance.ClubId, CancellationToken.None);

                            try
                            {
                                result.Data = JsonConvert.SerializeObject(attendances);
                            }
                            catch (Exception e)
                            {
                                result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                            }
                        }
                        catch (Exception e)
                        {

                            result.Data = $"DownloadMemberDataUpdateNew {e.Message}";
                        }
                        break;

                    case "GetDeltaSyncAttendace":
                        {
                            List<Attendance> memberChangedDateResponses = JsonConvert.DeserializeObject<List<Attendance>>(request.Data);
                            List<Attendance> attendances = new List<Attendance>();
                            foreach (Attendance id in memberChangedDateResponses)
                            {
                                attendances.Add(await MauiDbContext.GetAttendance(id.AttendanceID));
                            }

                            try
                            {
                                result.Data = JsonConvert.SerializeObject(attendances);
                            }
                            catch (Exception e)
                            {
                                result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                            }
                        }
                        break;

                    case "GetAttendanceStatusTypes":

                        try
                        {
                            List<AttendanceStatusType> attendance_status_types = await MauiDbContext.GetAttendanceStatusTypes(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(attendance_status_types);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetAttendanceStatusTypes {e.Message}";
                        }
                        break;

                    case "GetCaliber":
                        try
                        {
                            List<Caliber> caliber = await MauiDbContext.GetCaliber(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(caliber);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetCaliber {e.Message}";
                        }
                        break;

                    case "GetCaliberType":
                        try
                        {
                            List<CaliberTypes> caliberType = await MauiDbContext.GetCaliberType(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(caliberType);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GettCaliberType {e.Message}";
                        }
                        break;

                    case "GetAmmunitionCategories":
                        try
                        {
                            List<PrinoVex.Database.Models.AmmunitionCategories> categories = await MauiDbContext.GetAmmunitionCategories(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(categories);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetAmmunitionCategories {e.Message}";
                        }
                        break;

                    case "GetAmmunition":
                        try
                        {
                            List<Ammunition> ammunition = await MauiDbContext.GetAmmunition(VariableStorage.Instance.ClubId.ToString(), CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(ammunition);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetAmmunition {e.Message}";
                        }
                        break;

                    case "GetDeltaSyncWalletTransactionHistory":
                        {
                            List<WalletTransactionHistory> walletTransactionHistories = await MauiDbContext.GetWalletTransactionHistory(VariableStorage.Instance.ClubId, CancellationToken.None);
                            List<long> WalletTransactionHistoriestodownload = JsonConvert.DeserializeObject<List<long>>(request.Data);
                            walletTransactionHistories.RemoveAll(x => !WalletTransactionHistoriestodownload.Contains(x.WalletTransactionID));

                            try
                            {
                                result.Data = JsonConvert.SerializeObject(walletTransactionHistories);
                            }
                            catch (Exception e)
                            {
                                result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                            }
                        }
                        break;

                    case "GetDeltaSyncSalesDataHistory":
                        {
                            List<SalesDataHistory> salesDataHistories = await MauiDbContext.GetSalesDataHistory(VariableStorage.Instance.ClubId, CancellationToken.None);
                            List<long> SalesDataHistoriestodownload = JsonConvert.DeserializeObject<List<long>>(request.Data);
                            salesDataHistories.RemoveAll(x => !SalesDataHistoriestodownload.Contains(x.SalesID));


                            try
                            {
                                result.Data = JsonConvert.SerializeObject(salesDataHistories);
                            }
                            catch (Exception e)
                            {
                                result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                            }
                        }
                        break;

                    case "GetDeltaAttendanceHistory":
                        {
                            List<AttendanceHistory> salesDataHistories = await MauiDbContext.GetDeltaAttendanceHistory(VariableStorage.Instance.ClubId, CancellationToken.None);
                            List<long> SalesDataHistoriestodownload = JsonConvert.DeserializeObject<List<long>>(request.Data);
                            salesDataHistories.RemoveAll(x => !SalesDataHistoriestodownload.Contains(x.AttendanceID));


                            try
                            {
                                result.Data = JsonConvert.SerializeObject(salesDataHistories);
                            }
                            catch (Exception e)
                            {
                                result.Data = $"List<ShooterDataModel> getMembersData {e.Message}";
                            }
                        }
                        break;

                    case "GetMemberCategories":
                        try
                        {
                            List<MemberCategories> getMemberCategories = await MauiDbContext.GetMemberCategories(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getMemberCategories);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetMemberCategories {e.Message}";
                        }
                        break;

                    case "GetTarget":
                        try
                        {
                            List<Target> getTargets = await MauiDbContext.GetTarget(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getTargets);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetTarget {e.Message}";
                        }
                        break;

                    case "GetUserRoles":
                        try
                        {
                            List<UserRoles> getUserRoles = await MauiDbContext.GetUserRoles(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getUserRoles);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetUserRoles {e.Message}";
                        }
                        break;

                    case "GetWeaponCategory":
                        try
                        {
                            List<WeaponCategory> getWeaponCategory = await MauiDbContext.GetWeaponCategories(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getWeaponCategory);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetWeaponCategory {e.Message}";
                        }
                        break;

                    case "GetSytarexResults":
                        try
                        {
                            List<SytarexResults> getSytarexResults = await MauiDbContext.GetSytarexResults(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getSytarexResults);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetSytarexResults {e.Message}";
                        }
                        break;

                    case "GetWeaponType":
                        try
                        {
                            List<WeaponTypes> getWeaponTypes = await MauiDbContext.GetWeaponType(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getWeaponTypes);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetWeaponType {e.Message}";
                        }
                        break;

                    case "GetUserTagTypes":
                        try
                        {
                            List<UserTagTypes> getUserTagTypes = await MauiDbContext.GetUserTagTypes(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getUserTagTypes);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetUserTagTypes {e.Message}";
                        }
                        break;

                    case "GetUserTags":
                        try
                        {
                            List<UserTags> getUserTags = await MauiDbContext.GetUserTags(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getUserTags);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetUserTags {e.Message}";
                        }
                        break;

                    case "GetWeapons":
                        try
                        {
                            List<Weapons> GetWeapons = await MauiDbContext.GetWeapons(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(GetWeapons);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetWeapons {e.Message}";
                        }

                        break;

                    case "GetCanteenItems":
                        try
                        {
                            List<CanteenItems> getCanteenItems = await MauiDbContext.GetCanteenItems(VariableStorage.Instance.ClubId.ToString(), CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getCanteenItems);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetCanteenItems {e.Message}";
                        }
                        break;

                    case "GetIntroduceeRegister":
                        try
                        {
                            List<IntroduceeRegister> GetIntroduceeRegister = await MauiDbContext.GetIntroduceeRegister(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(GetIntroduceeRegister);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetIntroduceeRegister {e.Message}";
                        }
                        break;

                    case "GetWeaponsHandoutHistory":
                        try
                        {
                            List<WeaponsHandoutHistory> GetWeaponsHandoutHistory = await MauiDbContext.GetWeaponsHandoutHistory(VariableStorage.Instance.ClubId.ToString(), CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(GetWeaponsHandoutHistory);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetWeaponsHandoutHistory {e.Message}";
                        }
                        break;

                    case "GetSytarexTypes":
                        try
                        {
                            List<SytarexTypes> getSytarexTypes = await MauiDbContext.GetSytarexTypes(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getSytarexTypes);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetSytarexTypes {e.Message}";
                        }
                        break;

                    case "GetSytarexCards":
                        try
                        {
                            List<SytarexCards> getSytarexCards = await MauiDbContext.GetSytarexCards(CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getSytarexCards);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetSytarexCards {e.Message}";
                        }
                        break;

                    case "GetClubSetting":
                        try
                        {
                            List<Setting> getSetting = await MauiDbContext.GetClubSetting(VariableStorage.Instance.ClubId, CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getSetting);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetClubSetting {e.Message}";
                        }
                        break;

                    case "GetUserSettings":
                        try
                        {
                            List<UserSettings> getSetting = await MauiDbContext.GetUserSettings(VariableStorage.Instance.ClubId, CancellationToken.None);

                            result.Data = JsonConvert.SerializeObject(getSetting);
                        }
                        catch (Exception e)
                        {
                            result.Data = $"GetUserSettings {e.Message}";
                        }
                        break;

                    default:
                        await FrmPopup.DisplayPopup($"TCP/IP connection of {VariableStorage.Instance.DeviceId}", $"{SaveAndLoadSettings.ConvertToGregorianDateWithTime(DateTime.Now)}, received: {request.Request}", "ok");
                        break;



                }

                // Send back a response.
                SendClientResponseToServer(response.Request, result.Data);
            }
            finally
            {

            }
        }

        private void SendClientResponseToServer(string requestString, string resultData)
        {
            // Create a new response for the client with the id the client expects.
            var response = new ClientServerRequestResponse()
            {
                Request = $"{Constants.ResponsePrefix}_{requestString}",
                Data = resultData
            };

            // Convert it to JSON.
            string responseAsString = JsonConvert.SerializeObject(response);

            // Send back a response.
            Send(responseAsString, $"{Constants.ResponsePrefix}_{requestString}");
        }

    }

}
