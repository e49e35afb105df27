/*
 * Dispatches one incoming ClientServerRequest by its Request name. Most cases read the JSON in
 * Data into a database model and hand it to App.Engine.MessageQueue. The Get cases read records
 * from App.Engine.StorageEngine and queue each one in turn, and a few cases act on the engine
 * directly: shooter rebuild, certificate generation and printing, and card writing. Nearly every
 * case then answers through Send with a ClientServerRequestResponse built from
 * App.Engine.CommunicationsPassword, whose RequestID is "Response_" plus the request name and
 * whose Data is usually "OK". ProcessRequest keeps no state of its own and only reads and changes
 * App and App.Engine. Any exception ends in a "Failed" reply from the catch block.
 */
using System.Net.Sockets;
using PrinoVex.Classes;
using PrinoVex.Communication.Models;
using PrinoVex.Settings;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Holds the request dispatcher. Each reply goes through Send, which gets the serialized
    /// response envelope and, as a second argument, the same RequestID string that is set inside
    /// it.
    /// </summary>
    internal class LiveSyncServer
    {
        /// <summary>
        /// Handles one request and returns once its work and its reply, where there is one, are
        /// done. The switch on request.Request compares strings exactly and case-sensitively and
        /// has no default branch. A name not listed here, such as "getcalibers" in lower case,
        /// therefore does nothing and gets no reply. request.Data is the payload: JSON for most
        /// cases, and a bare GUID or tag string for a few.
        /// </summary>
        private async Task ProcessRequest(ClientServerRequest request)
        {
            // Every case runs inside this try. Invalid JSON, a dereferenced null result or a
            // failing engine call skips that case's normal reply and lands in the catch at the
            // end.
            try
            {

                string cmt = string.Empty;
                switch (request.Request)
                {
                    case "SetUserReaderConfiguration":
                        {
                            // DeserializeObject throws ArgumentNullException when Data is null, so
                            // a null payload here goes to the catch. On success the setting goes
                            // straight to the database call, and this case sends no reply.
                            var c = JsonConvert.DeserializeObject<Database.Models.UserSetting>(request.Data);
                            await App.Engine.Database.SetUserReaderConfiguration(c);
                            break;
                        }

                    case "AllSyncCompleted":
                        {
                            // The notify cases share one pattern: pass the event or parsed model
                            // to MessageQueue, then reply. The reply is sent only after the queue
                            // call returns, so an exception from the queue turns the answer into
                            // "Failed" instead of "OK".
                            App.Engine.MessageQueue.AllSyncCompleted();
                            // The envelope is serialized before sending, and its RequestID here is
                            // "Response_AllSyncCompleted". The same string is passed to Send as
                            // its second argument, and every other reply in the switch builds its
                            // ID the same way.
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "CanteenItemUpdated":
                        {
                            // Data must be one JSON CanteenItems object. The result goes to the
                            // queue without a null check, so a JSON literal null is passed through
                            // as null.
                            App.Engine.MessageQueue.CanteenItemUpdated(JsonConvert.DeserializeObject<Database.Models.CanteenItems>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "ShooterDataUpdated":
                        {
                            // The same queue method is also fed record by record by GetShooterData
                            // below. A pushed change and a bulk fetch therefore reach the queue
                            // through one path.
                            App.Engine.MessageQueue.ShooterDataUpdated(JsonConvert.DeserializeObject<Database.Models.ShooterDataModel>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "ReloadShootersAndStatistics":
                        {
                            // Rebuild returns before the awaited attendance precompile starts, and
                            // the OK reply waits for both. If either one throws, the reply comes
                            // from the catch instead.
                            App.Engine.ShooterData.Rebuild();
                            await App.Engine.PrecompileAttendanceAsync();
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "DatabaseFileUpdated":
                        {
                            // Data is not read for this request. Only the queue notification and
                            // the reply happen.
                            App.Engine.MessageQueue.DatabaseFileUpdated();
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "UserWaweDataUpdated":
                        {
                            // Data holds one WaweMemberData. The grouped form, with lists of
                            // WaweData and member data, arrives under WaweDataUpdated below.
                            App.Engine.MessageQueue.UserWaweDataUpdated(JsonConvert.DeserializeObject<Database.Models.WaweMemberData>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "WaweDataUpdated":
                        {
                            // Data must be the JSON form of a Tuple, which Newtonsoft writes as an
                            // object with Item1 and Item2 properties, for example
                            // {"Item1":[...],"Item2":[...]}. If Data is the literal null, x is
                            // null and reading Item1 throws, which leads to the Failed reply.
                            var x = JsonConvert.DeserializeObject<Tuple<List<Database.Models.WaweData>, List<Database.Models.WaweMemberData>>>(request.Data);
                            App.Engine.MessageQueue.WaweDataUpdated(x.Item1, x.Item2);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "AttendanceUpdated":
                        {
                            // One Attendance record per request. Bulk removal uses the GUID-based
                            // case below rather than this one.
                            App.Engine.MessageQueue.AttendanceUpdated(JsonConvert.DeserializeObject<Database.Models.Attendance>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "AttendanceBulkDelete":
                        {
                            // Data here is a bare GUID string, not JSON, so it is parsed with
                            // Guid.TryParse instead of the JSON reader. A string in any standard
                            // GUID format passes, and its value goes to the queue. A string such
                            // as "abc" makes TryParse return false, so the queue call is skipped.
                            // In both cases the reply below is still OK.
                            var x = Guid.Empty;
                            var e = Guid.TryParse(request.Data, out x);
                            if (e)
                                App.Engine.MessageQueue.AttendanceBulkDelete(x);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "WeaponCategoriesUpdated":
                        {
                            // Each single-item notify case from here to TargetsUpdated reads Data
                            // as exactly one model object. A JSON array sent instead fails to
                            // deserialize and ends in the Failed reply.
                            App.Engine.MessageQueue.WeaponCategoriesUpdated(JsonConvert.DeserializeObject<Database.Models.WeaponCategory>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "CalibersUpdated":
                        {
                            App.Engine.MessageQueue.CalibersUpdated(JsonConvert.DeserializeObject<Database.Models.Caliber>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "SaveBackupFile":
                        {
                            // The payload is a SaveWeaponResponse. GetWeapons below sends stored
                            // items of the same type through this same SaveBackupFile queue
                            // method.
                            var x = JsonConvert.DeserializeObject<Database.Models.SaveWeaponResponse>(request.Data);
                            App.Engine.MessageQueue.SaveBackupFile(x);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "AmmunitionCategoriesUpdated":
                        {
                            App.Engine.MessageQueue.AmmunitionCategoriesUpdated(JsonConvert.DeserializeObject<Database.Models.AmmunitionCategories>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "AmmunitionUpdated":
                        {
                            // Ammunition items and their categories travel through separate queue
                            // methods, each with its own request name.
                            App.Engine.MessageQueue.AmmunitionUpdated(JsonConvert.DeserializeObject<Database.Models.Ammunition>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "TargetsUpdated":
                        {
                            // Targets use the same single-object pattern. GetTargets further down
                            // feeds the same queue method in bulk.
                            App.Engine.MessageQueue.TargetsUpdated(JsonConvert.DeserializeObject<Database.Models.Target>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWalletTransactionHistory":
                        {
                            // Unlike the other fetches, the starting point here comes from the
                            // Timestamp property of a SalesDataHistory object, not from a bare
                            // DateTime in Data. A JSON null gives a null x, and reading Timestamp
                            // then throws into the catch.
                            var x = JsonConvert.DeserializeObject<Database.Models.SalesDataHistory>(request.Data);
                            var walletHistory = App.Engine.StorageEngine.GetWalletTransactionHistory(x.Timestamp);

                            // Each stored transaction is queued one by one. An empty result queues
                            // nothing and still replies OK.
                            foreach (var i in walletHistory)
                                App.Engine.MessageQueue.WalletTransactionHistoryUpdated(i);

                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "WalletTransactionHistoryUpdated":
                        {
                            // This is the single-item counterpart of the fetch above and uses the
                            // same WalletTransactionHistoryUpdated queue method.
                            App.Engine.MessageQueue.WalletTransactionHistoryUpdated(JsonConvert.DeserializeObject<Database.Models.WalletTransactionHistory>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetAttendanceHistory":
                        {
                            // Data is a JSON-encoded DateTime, that is, a quoted date string. It
                            // is passed unchanged to StorageEngine as the query argument.
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetAttendanceHistory(x);
                            // Results are queued one at a time before the single OK reply. For
                            // five records, the queue gets five AttendanceHistoryUpdated calls and
                            // the client gets one reply.
                            foreach (var i in ret)
                                App.Engine.MessageQueue.AttendanceHistoryUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetShooterData":
                        {
                            // Data is a Tuple<int, DateTime>, serialized as
                            // {"Item1":...,"Item2":...}. Item1 and Item2 are passed to GetShooters
                            // in that order.
                            var x = JsonConvert.DeserializeObject<Tuple<int, DateTime>>(request.Data);
                            var ret = App.Engine.StorageEngine.GetShooters(x.Item1, x.Item2);

                            foreach (var i in ret)
                                App.Engine.MessageQueue.ShooterDataUpdated(i);

                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    // From here through GetUserTags every case follows the same steps. It parses
                    // Data as a DateTime, asks StorageEngine for records with it, pushes each
                    // record through one MessageQueue method, and then replies OK once. The OK
                    // only means the loop finished, not that any records were found.
                    case "GetCalibers":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetCalibers(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.CalibersUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWeapons":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            // Stored weapons come back as SaveWeaponResponse items. They are
                            // queued through SaveBackupFile, the same method the SaveBackupFile
                            // case uses for a single item.
                            var ret = App.Engine.StorageEngine.GetSaveWeaponResponse(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.SaveBackupFile(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWeaponCategories":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetWeaponCategories(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.WeaponCategoriesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetCanteenItems":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetCanteenItems(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.CanteenItemUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetCaliberTypes":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetCaliberTypes(x);
                            // Caliber types, and below them weapon types, attendance status types,
                            // member categories and user roles, have no single-item case in this
                            // switch. Here they reach the queue only through these fetches.
                            foreach (var i in ret)
                                App.Engine.MessageQueue.CaliberTypeUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWeaponTypes":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetWeaponTypes(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.WeaponTypeUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetAttendanceStatusTypes":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetAttendanceStatusTypes(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.AttendanceStatusTypesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetMemberCategories":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetMemberCategories(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.MemberCategoriesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetUserRoles":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetUserRoles(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.UserRolesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetAmmunition":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetAmmunition(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.AmmunitionUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetTargets":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetTargets(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.TargetsUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetMemberIntroductions":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetMemberIntroductions(x);
                            // Member introductions are queued through IntroduceeRegisterUpdated, a
                            // queue method whose name differs from the fetch that supplies it.
                            foreach (var i in ret)
                                App.Engine.MessageQueue.IntroduceeRegisterUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetAmmunitionCategories":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetAmmunitionCategories(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.AmmunitionCategoriesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWalletHistory":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetWalletHistory(x);
                            // WalletHistoryUpdated is a separate queue method from
                            // WalletTransactionHistoryUpdated, which serves the two wallet
                            // transaction cases above.
                            foreach (var i in ret)
                                App.Engine.MessageQueue.WalletHistoryUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetUserTagTypes":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetUserTagTypes(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.UserTagTypesUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetUserTags":
                        {
                            var x = JsonConvert.DeserializeObject<DateTime>(request.Data);
                            var ret = App.Engine.StorageEngine.GetUserTags(x);
                            foreach (var i in ret)
                                App.Engine.MessageQueue.UserTagsUpdated(i);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    // The three settings fetches take no payload, and Data is ignored. A null
                    // result skips the queue, but the reply is still OK. So OK does not show
                    // whether any settings were stored.
                    case "GetWalletSettings":
                        {
                            var ret = App.Engine.StorageEngine.GetWalletSettings();
                            if (ret != null)
                                App.Engine.MessageQueue.WalletSettingsUpdated(ret);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetProgramSettings":
                        {
                            // Same pattern as the wallet settings above: one optional object,
                            // queued only when StorageEngine returns one.
                            var ret = App.Engine.StorageEngine.GetProgramSettings();
                            if (ret != null)
                                App.Engine.MessageQueue.ProgramSettingsUpdated(ret);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetUserSettings":
                        {
                            // User settings follow the same single-object, null-checked pattern.
                            var ret = App.Engine.StorageEngine.GetUserSettings();
                            if (ret != null)
                                App.Engine.MessageQueue.UserSettingsUpdated(ret);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetWeaponHandoutHistory":
                    case "SaveWeaponHandoutHistory":
                        {
                            // Both request names share one payload type. The Get path reads only
                            // FromTimestamp and ToTimestamp, while the Save path passes the whole
                            // object to StorageEngine.
                            var x = JsonConvert.DeserializeObject<Database.Models.SaveWeaponHandoutHistoryResponse>(request.Data);
                            // The conditional expression needs both StorageEngine methods to
                            // return types it can join into one. That result, not "OK", becomes
                            // the reply.
                            var ret = request.Request == "GetWeaponHandoutHistory" ? App.Engine.StorageEngine.GetWeaponHandoutHistory(x.FromTimestamp, x.ToTimestamp) : App.Engine.StorageEngine.SaveWeaponHandoutHistory(x);
                            // The result is serialized into Data, which is then serialized again
                            // inside the envelope. Data therefore carries JSON as a string, and
                            // the client must decode it twice.
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = JsonConvert.SerializeObject(ret) }), "Response_" + request.Request);
                            break;
                        }

                    case "CleanupSytarexUtilization":
                        {
                            // Runs the engine cleanup and takes no payload. The reply is sent
                            // after the call returns.
                            App.Engine.CleanupSytarexUtilization();
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "SytarexTypesUpdated":
                        {
                            // Data is one SytarexTypes object, passed to the queue without a null
                            // check.
                            App.Engine.MessageQueue.SytarexTypesUpdated(JsonConvert.DeserializeObject<Database.Models.SytarexTypes>(request.Data));
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "SytarexResultsUpdated":
                        {
                            string ret = string.Empty;
                            // A JSON literal null in Data gives a null item, and the queue call is
                            // skipped. This case sends no reply.
                            var item = JsonConvert.DeserializeObject<Database.Models.SytarexResults>(request.Data);
                            if (item != null)
                                App.Engine.MessageQueue.SytarexResultsUpdated(item);
                            break;
                        }

                    case "SaveSytarexCard":
                        {
                            // A card is created only for non-null input. This case sends no reply,
                            // unlike UpdateSytarexBalance below, which uses the same payload type.
                            var x = JsonConvert.DeserializeObject<Database.Models.SytarexCards>(request.Data);
                            if (x != null)
                                App.Engine.SytarexCardWriter.CreateAndPushSytarexCard(x);
                            break;
                        }

                    case "UpdateSytarexBalance":
                        {
                            var x = JsonConvert.DeserializeObject<Database.Models.SytarexCards>(request.Data);
                            // The second argument true distinguishes a balance update from the
                            // plain card creation under SaveSytarexCard. The card write is awaited, so
                            // "OK" follows its completion.
                            if (x != null)
                                await App.Engine.SytarexCardWriter.CreateAndPushSytarexCard(x, true);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "TransferSytarexBalance":
                        {
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "WeaponDeviceConnected":
                        {
                            // WeaponDeviceWithWeapon comes from outside Database.Models. Null
                            // input skips the queue, but the reply is still OK.
                            var x = JsonConvert.DeserializeObject<WeaponDeviceWithWeapon>(request.Data);
                            if (x != null)
                                App.Engine.MessageQueue.WeaponDeviceConnected(x);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "WeaponDeviceDisconnected":
                        {
                            // Data is passed on as the raw string, without JSON parsing, and this
                            // case sends no reply.
                            App.Engine.MessageQueue.WeaponDeviceDisconnected(request.Data);
                            break;
                        }

                    case "ProgramStartupStatus":
                        {
                            // The parsed status goes to ScoreboardProgramStartupStatus only when
                            // it is not null, and the OK reply is sent either way.
                            var status = JsonConvert.DeserializeObject<ProgramStartupStatus>(request.Data);
                            if (status != null)
                                App.Engine.MessageQueue.ScoreboardProgramStartupStatus(status);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "ReloadDisciplineList":
                        {
                            // Reloads through the static App rather than App.Engine. Data is
                            // ignored.
                            App.ReloadDisciplineList();
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetTAFCheckStatus":
                        {
                            // Data is the tag string itself, not JSON, and is used directly for
                            // the lookup.
                            var finishedShooter = App.Engine.ShooterData.GetShooterByTag(request.Data);
                            if (finishedShooter != null)
                            {
                                // A found shooter yields status OnTopDuty, which carries that
                                // shooter's TAF. The status object is serialized into Data, so
                                // this reply's Data is nested JSON, like the handout history
                                // reply.
                                var x = new ShooterStatus(ShooterStatus.StatusCodes.OnTopDuty) { TAF = finishedShooter.TAF };
                                await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = JsonConvert.SerializeObject(x) }), "Response_" + request.Request);
                            }
                            else
                                await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = JsonConvert.SerializeObject(new ShooterStatus(ShooterStatus.StatusCodes.NotFound)) }), "Response_" + request.Request);
                            break;
                        }

                    case "PrintTAFCertificate":
                        {
                            // A tag with no matching shooter is skipped but still answered OK, so
                            // OK here does not confirm a printout. For a found shooter, the
                            // certificate is generated and then printed with true as the second
                            // argument. The upload case below passes false.
                            var finishedShooter = App.Engine.ShooterData.GetShooterByTag(request.Data);
                            if (finishedShooter != null)
                                App.Engine.PrintTAFCertificate(App.Engine.GenerateTAFCertificate(finishedShooter), true);
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                            break;
                        }

                    case "UploadAndPrintTAFCertificate":
                        {
                            // The ! after Data has no effect at run time. A null Data still throws
                            // inside DeserializeObject and ends in the Failed reply.
                            var tcm = JsonConvert.DeserializeObject<UploadTAFCertificateToRemote>(request.Data!);
                            // The shooter is looked up by the TAF field inside the parsed payload,
                            // not by a tag in Data as in the two cases above.
                            Database.Models.ShooterDataModel? finishedShooter = App.Engine.ShooterData.GetShooterByTag(tcm.TAF);
                            if (finishedShooter != null)
                            {
                                // The certificate is generated once and the same PdfResult is
                                // reused for the file save, the upload and the print. The value
                                // returned by SavePdfResultToFile is discarded and not checked.
                                PrinoVex.Models.PdfResult api = App.Engine.GenerateTAFCertificate(finishedShooter);
                                _ = App.Engine.SavePdfResultToFile(api, tcm.Date);
                                if (tcm.UploadRemote)
                                {
                                    // Shooter and DocumentData are set on the payload object
                                    // itself before the upload. The bridge therefore receives the
                                    // request fields together with the shooter's DbData and the
                                    // generated document.
                                    tcm.Shooter = finishedShooter.DbData;
                                    tcm.DocumentData = api;
                                    var upload = await App.Engine.DataBridge.UploadTAFCertificate(tcm);
                                    // On the upload path, Data reflects tcm.Received: "OK" when
                                    // set, "Failed" otherwise. Without upload the reply is "OK".
                                    await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = tcm.Received ? "OK" : "Failed" }), "Response_" + request.Request);
                                }
                                else
                                    await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "OK" }), "Response_" + request.Request);
                                // Printing follows the reply, so the answer does not wait for it.
                                // Printing also depends only on tcm.Print, not on whether an
                                // upload happened.
                                if (tcm.Print)
                                    App.Engine.PrintTAFCertificate(api, false);
                            }
                            else
                                await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "Failed" }), "Response_" + request.Request);
                            break;
                        }

                    case "GetBasicDataWebToken":
                        {
                            // A null token is sent as an empty string, so Data in this reply is
                            // never null.
                            await this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = App.Engine.GetBasicDataWebToken() ?? string.Empty }), "Response_" + request.Request);
                            break;
                        }
                }
            }
            catch (Exception xex)
            {
                // The failure reply uses the bare request name as RequestID, without the Response_
                // prefix that normal replies carry, and sets Data to "Failed". The caught
                // exception is not included in the reply.
                this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), request.Request);
            }
        }
    }
}
