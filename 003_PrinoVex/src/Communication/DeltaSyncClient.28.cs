using PrinoVex.Communication.Models;
using PrinoVex.Core;
using PrinoVex.Core.EventArgs;
using PrinoVex.Core.Events;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Buffers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Receives data from the underlying data handler
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="data">The data that has been received by the handler</param>
        private async void Handler_DataReceived(object? sender, DataReceivedEventArgs data)
        {
            try
            {
                // Check if the data is not empty
                if (data.Data.IsEmpty)
                    return;

                var response = JsonSerializer.Deserialize<JsonResponse>(data.Data);
                if (response is null)
                    return;

            #if DEBUG
                _Log.LogInformation("({ip}): {data}", _RemoteIP, response.Data);
            #endif

                BrivevioDatabase database = new(ClientConnectionParams.DbConnectionString);

                // Check if a response has been sent back
                switch (response.RequestType)
                {
                    case "Response_GetAmmunition":

                        bool update = false && _MemberManager.ShouldUpdate;
                        var dateResponse = JsonSerializer.Deserialize<List<MemberChangedDateResponse>>(response.Data);
                        if (dateResponse is null)
                            return;

                        bool isSynced = await syncDataWithServer(dateResponse, update);
                        if (!isSynced && update)
                            break;

                        //Save new transactions
                        var transactions = await database.GetWalletTransactionHistoryObject(WalletTransactionHistoryModel.GetFromServer, _RemoteIP);
                        if (transactions is not null)
                        {
                            LastSent = DateTime.Now;
                            Write(JsonSerializer.Serialize(transactions));
                        }

                        var attendanceHistory = await database.GetAttendanceHistoryObject(AttendanceModel.GetHistory, _RemoteIP);
                        if (attendanceHistory is not null)
                        {
                            LastSent = DateTime.Now;
                            Write(JsonSerializer.Serialize(attendanceHistory));
                        }

                        _Log.LogInformation($"Fetched {attendanceHistory?.Count} number of new attendances to send.");


                        // End connection
                        Write("Response_DataSent");
                        break;
                    case "Response_SaveAmmunition":
                    case "Response_GameAttendance":
                    case "Response_SalesData":
                    case "Response_SyncMembers":
                    case "Response_SaveWeaponHandoutHistory":
                    case "Response_SaveAttendance":
                    case "Response_SaveWalletTransaction":
                    case "Response_SaveUser":
                    case "Response_SaveMember":
                    case "Response_CreateMember":
                        break;
                    case "Response_StoreCalibers":

                        try
                        {
                            var x3 = JsonSerializer.Deserialize<List<Caliber>>(response.Data);
                            if (x3 is null)
                                return;

                            if (x3.Count > 0)
                            {
                                List<Caliber> savedRecords = [];
                                foreach (var item in x3)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord(DatabaseModels.Calibers, item.Id.ToString()!, item.GetJson(),
                                        _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveCaliber(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreCaliber();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;

                        }
                        catch (Exception caliberEx)
                        {
                            _Log.LogError(caliberEx, "Error occurred when trying to store calibers.");
                            Core.Debugging.DebugHandler.LogError(caliberEx);
                        }

                        break;
                    case "Response_StoreCaliberTypes":

                        try
                        {
                            var x4 = JsonSerializer.Deserialize<List<CaliberTypes>>(response.Data);
                            if (x4 is null)
                                return;

                            if (x4.Count > 0)
                            {
                                List<CaliberTypes> savedRecords = [];
                                foreach (var item in x4)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord(DatabaseModels.CaliberTypes,
                                        item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveCaliberTypes(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreCaliberTypes();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception caliberTypesEx)
                        {
                            _Log.LogError(caliberTypesEx, "Error occurred when trying to store caliber types.");
                            Core.Debugging.DebugHandler.LogError(caliberTypesEx);
                        }

                        break;

                    case "Response_StoreAmmunitionCategories":

                        try
                        {
                            var x5 = JsonSerializer.Deserialize<List<AmmunitionCategories>>(response.Data);
                            if (x5 is null)
                                return;

                            if (x5.Count > 0)
                            {
                                List<AmmunitionCategories> savedRecords = [];
                                foreach (var item in x5)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.AmmunitionCategories, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveAmmunitionCategory(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreAmmunitionCategories();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception ammunitionCategoriesEx)
                        {
                            _Log.LogError(ammunitionCategoriesEx, "Error occurred when trying to store ammunition categories.");
                            Core.Debugging.DebugHandler.LogError(ammunitionCategoriesEx);
                        }

                        break;
                    case "Response_StoreAmmunition":

                        try
                        {
                            var x6 = JsonSerializer.Deserialize<List<Ammunition>>(response.Data);
                            if (x6 is null)
                                return;

                            if (x6.Count > 0)
                            {
                                List<Ammunition> savedRecords = [];
                                foreach (var item in x6)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.Ammunition, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveAmmunition(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreAmmunition();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception ammunitionEx)
                        {
                            _Log.LogError(ammunitionEx, "Error occurred when trying to store ammunition.");
                            Core.Debugging.DebugHandler.LogError(ammunitionEx);
                        }

                        break;
                    case "Response_StoreWalletTransactions":

                        try
                        {
                            var walletTransactions = JsonSerializer.Deserialize<List<WalletTransactionHistory>>(response.Data);
                            if (walletTransactions is null)
                                return;

                            if (walletTransactions.Count > 0)
                            {
                                List<WalletTransactionHistory> savedRecords = [];
                                foreach (var item in walletTransactions)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.WalletTransactionHistory, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveWalletTransaction(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreWalletTransaction();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception walletTransactionsEx)
                        {
                            _Log.LogError(walletTransactionsEx, "Error occurred when trying to store wallet transactions.");
                            Core.Debugging.DebugHandler.LogError(walletTransactionsEx);
                        }

                        break;
                    case "Response_StoreSalesData":

                        try
                        {
                            var salesData = JsonSerializer.Deserialize<List<SalesDataHistory>>(response.Data);
                            if (salesData is null)
                                return;

                            if (salesData.Count > 0)
                            {
                                List<SalesDataHistory> savedRecords = [];
                                foreach (var item in salesData)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.SalesData, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveSalesDataHistory(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreSalesDataHistory();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception salesDataEx)
                        {
                            _Log.LogError(salesDataEx, "Error occurred when trying to store sales data.");
                            Core.Debugging.DebugHandler.LogError(salesDataEx);
                        }

                        break;
                    case "Response_StoreUsers":

                        var userRes = JsonSerializer.Deserialize<Users[]>(response.Data);
                        if (userRes is not null)
                        {
                            var fileName = AppHandler.RestoreFromFileAsJson(userRes, "users");
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                byte[] fileData = await File.ReadAllBytesAsync(fileName);
                                var md5 = await Core.Files.FileManager.FileSizeAsMD5(fileName);
                                Write(Encoding.Default.GetBytes($"Request_SaveUsers:{fileData.Length}:{md5}"));

                                SpinWait.SpinUntil(() => false, 10);
                                var stream = ClientSocket?.GetStream();
                                if(stream is not null)
                                {
                                    await stream.WriteAsync(fileData, CancellationToken);
                                    await stream.FlushAsync(CancellationToken);
                                }
                                File.Delete(fileName);

                                break;
                            }
                        }
                        else
                            Write("Response_UsersStored");

                        break;
                    case "Response_GetMembers":
                        Write(Encoding.Default.GetBytes("Request_GetMembers"));
                        break;
                    case "Response_SaveMembers":

                        try
                        {
                            // Check if we need to wait while other tasks are being executed
                            if (ShouldWait)
                            {
                                SpinWait.SpinUntil(() => false, 1000);
                            }

                            var memberUpdateReq = JsonSerializer.Deserialize<MemberUpdate[]>(response.Data);
                            if (memberUpdateReq is not null)
                            {
                                List<string> unsavedMembers = [];

                                // Save member(s) and send error response if there was a problem with saving them
                                foreach (var member in memberUpdateReq)
                                {
                                    FireOnMemberReceived(member, _RemoteIP);
                                    var memberSaveRes = await database.SaveMember(member.Member, member.IsNew, member.Tags);
                                    if (memberSaveRes is not null)
                                    {
                                        //get key
                                        var key = member.Member.Customer_ID is not null ? member.Member.Customer_ID : member.Member.Member_ID;

                                        //update local date
                                        _MemberManager.UpdateMemberRecord(key ?? "", member.Member.DT_Record_Modified!.Value);
                                        continue;
                                    }

                                    if (member.Member.Member_ID is not null)
                                        unsavedMembers.Add(member.Member.Member_ID);
                                }

                                if (unsavedMembers.Count > 0)
                                {
                                    var content = new { client = ClientId, ids = unsavedMembers.ToArray() };
                                    Write($"Response_SaveMembersFailed:{JsonSerializer.Serialize(content)}");

                                    _Log.LogInformation("{MemberIDs}", unsavedMembers.ToArray());
                                }
                                else
                                {
                                    Write("Response_MembersSaved");

                                    // Save member updates
                                    _MemberManager.Save();

                                    SpinWait.SpinUntil(() => false, 10);
                                    bool allow = _MemberManager.AllowHandoutDeadlineResolvationCheck;
                                    if (allow)
                                    {
                                        // Check if the handout deadline has been resolved in the current response
                                        bool versionExists = memberUpdateReq.Any(x => MemberRegisterVersionAllowed(x.Member.Member_Version));
                                        if (!versionExists)
                                        {
                                            await new BrivevioDatabase(ClientConnectionParams.DbConnectionString).UpdateMemberVersion();
                                            _Log.LogInformation("Version 11 updated");
                                        }

                                        _MemberManager.AllowHandoutDeadlineResolvationCheck = false;
                                    }                                 
                                }                               
                            }
                            else
                                Write("Response_SaveMemberInvalidContent");
                        }
                        catch (Exception saveMemberEx)
                        {
                            _Log.LogError(saveMemberEx, "Error occurred when trying to store member.");
                            Core.Debugging.DebugHandler.LogError(saveMemberEx);
                        }

                        break;
                    case "Response_StoreAttendance":

                        try
                        {
                            var attendances = JsonSerializer.Deserialize<List<Database.Models.Attendance>>(response.Data);
                            if (attendances is not null)
                            {
                                if (attendances.Count > 0)
                                {
                                    List<Database.Models.Attendance> savedRecords = [];
                                    foreach (var item in attendances)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.Attendance, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveAttendance(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    Write(Encoding.Default.GetBytes($"Request_StoredAttendances"));
                                    FireDataForwarded(new DataForwardedAcceptedArgs(savedRecords, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception saveAttendanceEx)
                        {
                            _Log.LogError(saveAttendanceEx, "Error occurred when trying to store attendance.");
                            Core.Debugging.DebugHandler.LogError(saveAttendanceEx);
                        }

                        break;
                    case "Response_StoreAttendanceHistory":

                        try
                        {
                            var attendanceHistories = JsonSerializer.Deserialize<List<AttendanceHistory>>(response.Data);
                            if (attendanceHistories is not null)
                            {
                                if (attendanceHistories.Count > 0)
                                {
                                    List<AttendanceHistory> savedRecords = [];
                                    foreach (var item in attendanceHistories)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.AttendanceHistory, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveAttendanceHistory(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreAttendanceHistory();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception saveAttendanceHistoryEx)
                        {
                            _Log.LogError(saveAttendanceHistoryEx, "Error occurred when trying to store attendance history.");
                            Core.Debugging.DebugHandler.LogError(saveAttendanceHistoryEx);
                        }

                        break;

                    case "Response_StoreAttendanceTypes":

                        try
                        {
                            var x3 = JsonSerializer.Deserialize<List<AttendanceStatusType>>(response.Data);
                            if(x3 is null)
                                return;

                            if (x3.Count > 0)
                            {
                                List<AttendanceStatusType> savedRecords = [];
                                foreach (var item in x3)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.AttendanceTypes, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveAttendanceStatusType(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreAttendanceStatusTypes();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch(Exception attendanceTypesEx)
                        {
                            _Log.LogError(attendanceTypesEx, "Error occurred when trying to store attendance types.");
                            Core.Debugging.DebugHandler.LogError(attendanceTypesEx);
                        }

                        break;
                    case "Response_StoreCategories":

                        try
                        {
                            var x4 = JsonSerializer.Deserialize<List<MemberCategories>>(response.Data);
                            if (x4 is null)
                                return;

                            if (x4.Count > 0)
                            {
                                List<MemberCategories> savedRecords = [];
                                foreach (var item in x4)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.MemberCategories, item.Id!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveMemberCategory(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreMemberCategories();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception storeCategoriesEx)
                        {
                            _Log.LogError(storeCategoriesEx, "Error occurred when trying to store categories.");
                            Core.Debugging.DebugHandler.LogError(storeCategoriesEx);
                        }

                        break;
                    case "Response_StoreTargets":

                        try
                        {
                            var x5 = JsonSerializer.Deserialize<List<Target>>(response.Data);
                            if (x5 is null)
                                return;

                            if (x5.Count > 0)
                            {
                                List<Target> savedRecords = [];
                                foreach (var item in x5)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.Targets, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveTarget(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreTargets();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception storeTargetsEx)
                        {
                            _Log.LogError(storeTargetsEx, "Error occurred when trying to store targets.");
                            Core.Debugging.DebugHandler.LogError(storeTargetsEx);
                        }

                        break;
                    case "Response_StoreUserRoles":

                        try
                        {
                            var x6 = JsonSerializer.Deserialize<List<UserRoles>>(response.Data);
                            if (x6 is null)
                                return;

                            if (x6.Count > 0)
                            {
                                List<UserRoles> savedRecords = [];
                                foreach (var item in x6)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.UserRoles, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveUserRole(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreUserRoles();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception storeCategoriesEx)
                        {
                            _Log.LogError(storeCategoriesEx, "Error occurred when trying to store user roles.");
                            Core.Debugging.DebugHandler.LogError(storeCategoriesEx);
                        }

                        break;
                    case "Response_GetWeaponCategories":

                        try
                        {
                            var x2 = JsonSerializer.Deserialize<List<WeaponCategory>>(response.Data);
                            if (x2 is null)
                                return;

                            if (x2.Count > 0)
                            {
                                List<WeaponCategory> savedRecords = [];
                                foreach (var item in x2)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.WeaponCategories, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveWeaponCategory(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                Write(Encoding.Default.GetBytes($"Request_StoredWeaponCategories"));
                                FireDataForwarded(new DataForwardedAcceptedArgs(savedRecords, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception weaponCategoriesEx)
                        {
                            _Log.LogError(weaponCategoriesEx, "Error occurred when trying to store weapon categories.");
                            Core.Debugging.DebugHandler.LogError(weaponCategoriesEx);
                        }

                        break;
                    case "Response_StoreWeaponTypes":

                        try
                        {
                            var x7 = JsonSerializer.Deserialize<List<WeaponTypes>>(response.Data);
                            if (x7 is null)
                                return;

                            if (x7.Count > 0)
                            {
                                List<WeaponTypes> savedRecords = [];
                                foreach (var item in x7)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.WeaponTypes, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveWeaponType(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreWeaponTypes();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception weaponTypesEx)
                        {
                            _Log.LogError(weaponTypesEx, "Error occurred when trying to store weapon types.");
                            Core.Debugging.DebugHandler.LogError(weaponTypesEx);
                        }

                        break;
                    case "Response_GetUserTags":

                        string s1 = response.Data.Replace("\\\"", "\"");

                        var userTagTypes = JsonSerializer.Deserialize<Dictionary<string, List<UserTagTypes>>>(s1);
                        if (userTagTypes is null)
                        {
                            return;
                        }

                        if (userTagTypes["UserTagTypes"].Count > 0)
                        {
                            List<UserTagTypes> savedRecords = [];
                            foreach (var item in userTagTypes["UserTagTypes"])
                            {
                                var result = await DatabaseHandler.IsNewerRecord
                                (DatabaseModels.UserTagTypes, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                // Check if the record is newer than our current record
                                if (result.IsNewer)
                                {
                                    // Save the record if it's newer
                                    var save = await database.SaveUserTagType(item);
                                    if (save is not null)
                                        savedRecords.Add(save);
                                    continue;
                                }

                                SpinWait.SpinUntil(() => false, 100);
                            }

                            await database.StoreUserTagTypes();
                        }

                        s1 = response.Data.Replace("\\\"", "\"");

                        var userTags = JsonSerializer.Deserialize<Dictionary<string, List<UserTags>>>(s1);
                        if (userTags is null)
                        {
                            return;
                        }

                        if (userTags["UserTags"].Count > 0)
                        {
                            List<UserTags> savedRecords = [];
                            foreach (var item in userTags["UserTags"])
                            {
                                var result = await DatabaseHandler.IsNewerRecord
                                (DatabaseModels.UserTags, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                // Check if the record is newer than our current record
                                if (result.IsNewer)
                                {
                                    // Save the record if it's newer
                                    var save = await database.SaveUserTag(item);
                                    if (save is not null)
                                        savedRecords.Add(save);
                                    continue;
                                }

                                SpinWait.SpinUntil(() => false, 100);
                            }

                            await database.StoreUserTags();
                        }

                        break;
                    case "Response_StoreWeapons":

                        try
                        {
                            var x8 = JsonSerializer.Deserialize<List<Weapons>>(response.Data);
                            if (x8 is null)
                                return;

                            if (x8.Count > 0)
                            {
                                List<Weapons> savedRecords = [];
                                foreach (var item in x8)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.Weapons, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveWeapon(item);
                                        if (save is not null)
                                            savedRecords.Add(item);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreWeapons();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception weaponsEx)
                        {
                            _Log.LogError(weaponsEx, "Error occurred when trying to store weapons.");
                            Core.Debugging.DebugHandler.LogError(weaponsEx);
                        }

                        break;
                    case "Response_StoreCanteenItems":

                        try
                        {
                            var x9 = JsonSerializer.Deserialize<List<CanteenItems>>(response.Data);
                            if (x9 is null)
                                return;

                            if (x9.Count > 0)
                            {
                                List<CanteenItems> savedRecords = [];
                                foreach (var item in x9)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.CanteenItems, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveCanteenItem(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreCanteenItems();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception canteenItemsEx)
                        {
                            _Log.LogError(canteenItemsEx, "Error occurred when trying to store canteen items.");
                            Core.Debugging.DebugHandler.LogError(canteenItemsEx);
                        }

                        break;
                    case "Response_StoreWeaponHandoutHistory":

                        try
                        {
                            var handoutHistory = JsonSerializer.Deserialize<List<WeaponsHandoutHistory>>(response.Data);
                            if (handoutHistory is not null)
                            {
                                if (handoutHistory.Count > 0)
                                {
                                    List<WeaponsHandoutHistory> savedRecords = [];
                                    foreach (var item in handoutHistory)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.WeaponsHandoutHistory, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveWeaponsHandoutHistory(item);
                                            if (save is not null)
                                                savedRecords.Add(item);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreWeaponsHandoutHistory();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception weaponHandoutHistoryEx)
                        {
                            _Log.LogError(weaponHandoutHistoryEx, "Error occurred when trying to store weapon handout history.");
                            Core.Debugging.DebugHandler.LogError(weaponHandoutHistoryEx);
                        }

                        break;
                    case "Response_StoreIntroduceeRegister":

                        try
                        {
                            var introducees = JsonSerializer.Deserialize<List<IntroduceeRegister>>(response.Data);
                            if (introducees is not null)
                            {
                                if (introducees.Count > 0)
                                {
                                    List<IntroduceeRegister> savedRecords = [];
                                    foreach (var item in introducees)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.IntroduceeRegister, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveIntroducee(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreIntroducees();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception introduceesEx)
                        {
                            _Log.LogError(introduceesEx, "Error occurred when trying to store introducees.");
                            Core.Debugging.DebugHandler.LogError(introduceesEx);
                        }

                        break;
                    case "Response_StoreSytarexTypes":

                        try
                        {
                            var sytarexTypes = JsonSerializer.Deserialize<List<SytarexTypes>>(response.Data);
                            if (sytarexTypes is not null)
                            {
                                if (sytarexTypes.Count > 0)
                                {
                                    List<SytarexTypes> savedRecords = [];
                                    foreach (var item in sytarexTypes)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.SytarexTypes, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveSytarexType(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreSytarexTypes();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception sytarexTypesEx)
                        {
                            _Log.LogError(sytarexTypesEx, "Error occurred when trying to store SYTAREX types.");
                            Core.Debugging.DebugHandler.LogError(sytarexTypesEx);
                        }

                        break;
                    case "Response_StoreSytarexCards":

                        try
                        {
                            var sytarexCards = JsonSerializer.Deserialize<List<SytarexCards>>(response.Data);
                            if (sytarexCards is not null)
                            {
                                if (sytarexCards.Count > 0)
                                {
                                    List<SytarexCards> savedRecords = [];
                                    foreach (var item in sytarexCards)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.SytarexCards, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveSytarexCard(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreSytarexCards();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception sytarexCardsEx)
                        {
                            _Log.LogError(sytarexCardsEx, "Error occurred when trying to store SYTAREX cards.");
                            Core.Debugging.DebugHandler.LogError(sytarexCardsEx);
                        }

                        break;
                    case "Response_StoreSytarexResults":

                        try
                        {
                            var sytarexResults = JsonSerializer.Deserialize<List<SytarexResults>>(response.Data);
                            if (sytarexResults is not null)
                            {
                                if (sytarexResults.Count > 0)
                                {
                                    List<SytarexResults> savedRecords = [];
                                    foreach (var item in sytarexResults)
                                    {
                                        var result = await DatabaseHandler.IsNewerRecord
                                        (DatabaseModels.SytarexResults, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                        // Check if the record is newer than our current record
                                        if (result.IsNewer)
                                        {
                                            // Save the record if it's newer
                                            var save = await database.SaveSytarexResult(item);
                                            if (save is not null)
                                                savedRecords.Add(save);
                                            continue;
                                        }

                                        SpinWait.SpinUntil(() => false, 100);
                                    }

                                    var saved = await database.StoreSytarexResults();
                                    FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                                }
                            }

                        }
                        catch (Exception sytarexResultsesEx)
                        {
                            _Log.LogError(sytarexResultsesEx, "Error occurred when trying to store SYTAREX results.");
                            Core.Debugging.DebugHandler.LogError(sytarexResultsesEx);
                        }

                        break;
                    case "Response_StoreSettings":

                        try
                        {
                            var settings = JsonSerializer.Deserialize<List<Setting>>(response.Data);
                            if (settings is null)
                                return;

                            if (settings.Count > 0)
                            {
                                List<Setting> savedRecords = [];
                                foreach (var item in settings)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.Settings, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveSetting(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                var saved = await database.StoreSettings();
                                FireDataForwarded(new DataForwardedAcceptedArgs(saved, _RemoteIP, ClientId));
                            }

                            break;
                        }
                        catch (Exception settingsEx)
                        {
                            _Log.LogError(settingsEx, "Error occurred when trying to store settings.");
                            Core.Debugging.DebugHandler.LogError(settingsEx);
                        }

                        break;
                    case "Response_StoreUserSettings":

                        try
                        {
                            var userTagSettings2 = JsonSerializer.Deserialize<List<UserSettings>>(response.Data);                            
                            if (userTagSettings2 is null)
                                return;

                            if (userTagSettings2.Count > 0)
                            {
                                List<UserSettings> savedRecords = [];
                                foreach (var item in userTagSettings2)
                                {
                                    var result = await DatabaseHandler.IsNewerRecord
                                    (DatabaseModels.UserSettings, item.Id.ToString()!, item.GetJson(), _RemoteIP);

                                    // Check if the record is newer than our current record
                                    if (result.IsNewer)
                                    {
                                        // Save the record if it's newer
                                        var save = await database.SaveUserSetting(item);
                                        if (save is not null)
                                            savedRecords.Add(save);
                                        continue;
                                    }

                                    SpinWait.SpinUntil(() => false, 100);
                                }

                                await database.StoreUserSettings();
                            }

                            break;
                        }
                        catch (Exception userSettingsEx)
                        {
                            Console.WriteLine($"---> Got Response_StoreUserSettings, error getting UserSettings {userSettingsEx}");
                           _Log.LogError(userSettingsEx, "Error occurred when trying to store user settings.");
                            Core.Debugging.DebugHandler.LogError(userSettingsEx);
                        }

                        break;
                    default:
                        break;
                }            
            }
            catch (JsonException jsonParseException)
            {
                _Log.LogError($"There was an error occurred whilst parsing JSON: {jsonParseException}\r\nIs the data null? {data is null}");
                Core.Debugging.DebugHandler.LogError(jsonParseException);
            }
            catch(SocketException socketEx)
            {
                _Log.LogError($"There was an error occurred whilst trying to reach server:" +
                    $"\r\n[{socketEx.ErrorCode}] {socketEx.SocketErrorCode}: {socketEx}\r\n");
                Core.Debugging.DebugHandler.LogError(socketEx);
            }
            catch (Exception ex)
            {
                _Log.LogError($"There was an error recieving data:\r\n{ex}");
                Core.Debugging.DebugHandler.LogError(ex);
            }
        }

        public async Task<bool> syncDataWithServer<T>(IList<T>? dateResponse, bool update = false)
        {
            BrivevioDatabase database = new(ClientConnectionParams.DbConnectionString);

            if (dateResponse?.Count > 0)
            {
                var calibers = await database.GetServerCaliberObject(true);
                if (calibers?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(calibers)));
                    return false;
                }

                var calibertypes = await database.GetServerCaliberTypeObject(true);
                if (calibertypes?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(calibertypes)));
                    return false;
                }

                var ammunitioncategories = await database.GetServerAmmunitionCategoryObject(true);
                if (ammunitioncategories?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(ammunitioncategories)));
                    return false;
                }

                var ammunition = await database.GetServerAmmunitionObject(true);
                if (ammunition?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(ammunition)));
                    return false;
                }

                var canteenItems = await database.GetServerCanteenItemsObject(true);
                if (canteenItems?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(canteenItems)));
                    return false;
                }

                var newerWalletTransactionHistory = await database.GetServerWalletTransactionHistoryObject(true);
                if (newerWalletTransactionHistory?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(newerWalletTransactionHistory)));
                    return false;
                }

                var newerSalesDataHistory = await database.GetServerSalesDataHistoryObject(true);
                if (newerSalesDataHistory?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(newerSalesDataHistory)));
                    return false;
                }

                var newerAttendanceHistory = await database.GetServerAttendanceHistory(true);
                if (newerAttendanceHistory?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(newerAttendanceHistory)));
                    return false;
                }

                var newerAttendanceStatusTypes = await database.GetServerAttendanceStatusTypesObject(true);
                if (newerAttendanceStatusTypes?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(newerAttendanceStatusTypes)));
                    return false;
                }

                var memberCategories = await database.GetServerMemberCategories(true);
                if (memberCategories?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(memberCategories)));
                    return false;
                }

                var targets = await database.GetServerTargets(true);
                if (targets?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(targets)));
                    return false;
                }

                var userRoles = await database.GetServerUserRoles(true);
                if (userRoles?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(userRoles)));
                    return false;
                }

                var weaponCategories = await database.GetServerWeaponCategoryObject(true);
                if (weaponCategories?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(weaponCategories)));
                    return false;
                }

                var weaponTypes = await database.GetServerWeaponTypesObject(true);
                if (weaponTypes?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(weaponTypes)));
                    return false;
                }

                var weaponHistory = await database.GetServerWeaponHandoutHistoryObject(true);
                if (weaponHistory?.Count > 0)
                {
                    await Task.Run(() => Write(JsonSerializer.Serialize(weaponHistory)));
                    return false;
                }

                if (update)
                {

                 #if DEBUG
                    if (ClientConnectionParams.UseDevelopmentEnvironment)
                        await Task.Delay(2000);
                #endif

                    await Task.Run(() => Write($"Request_GetMembers:{JsonSerializer.Serialize(dateResponse)}"));
                    return false;
                }
            }

            return true;
        }

        private async Task<byte> _SyncMembersUntilCompletion()
        {
            Write(Encoding.Default.GetBytes($"Request_SyncMembers:{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString()}"));

            Write(Encoding.Default.GetBytes($"Request_SyncUsersTags:{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString()}"));


            await Task.Delay(1);
            return 1;
        }

        public override async Task SendInitialRequest(int? delay = default(int?))
        {
            if (delay != null)
                await Task.Delay((int)delay);
        }
    }
}
