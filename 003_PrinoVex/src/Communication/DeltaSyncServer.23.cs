/*
 * Connects sync clients and merges the records they send back, talking over NetMQ sockets. Connect
 * checks a client's user and version, records its app type, then sends one combined reply with the
 * changed records for each requested entity. Sync applies client-sent records to the local
 * database under per-entity newer-wins rules and answers with one combined acknowledgement. Both
 * hand their work to an unawaited background task and build a dictionary of per-request JSON
 * strings, which goes out as a ClientServerRequestResponse whose RequestID and Data are
 * comma-joined lists. The two start methods listen on a pull socket for control messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Transactions;
using System.Text.Json.Nodes;
using NetMQ;
using System.Net.Sockets;
using NetMQ.Sockets;
using System.Text.Json;
using Syncfusion.Maui.ListView;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;



namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Both start methods read this first and return before creating or binding the pull socket
        /// when it is true, so it only has an effect if set before a start call.
        /// </summary>
        private bool StopThreads;

        /// <summary>
        /// Handles one client connect request. The body runs inside a Task.Run that is not awaited,
        /// so Connect returns as soon as the work is queued. Callers cannot wait for the reply;
        /// every reply, success or error, is sent later from the background task on the response
        /// socket.
        /// </summary>
        public async Task Connect(RequestDeltaSyncClientConnect deltaSyncClientConnect)
        {


            // This catch only sees exceptions thrown while queuing the task; failures inside the
            // lambda are handled by the catch blocks within it.
            try
            {
                Task.Run(async () =>
                {
                    // Runs before the inner try, so a null Entities list faults the background
                    // task here instead of reaching the catch that reports a Connect error.
                    _Log.LogInformation("SyncServer:Connect {V}", deltaSyncClientConnect.Entities.Count);
                    // Stays null until at least one request has been processed; with an empty
                    // Entities list that null is serialized and sent as the reply.
                    ClientServerRequest? responseAll = null;
                    // Only read by the failure log at the end of the task.
                    ClientServerRequest lastRequest = null;

                    try
                    {
                        // The user lookup below matches on username together with loginhash.
                        string? username = deltaSyncClientConnect.Username;
                        string? logindate = deltaSyncClientConnect.Logindate;
                        string? loginhash = deltaSyncClientConnect.Loginhash;
                        string? passwordhash = deltaSyncClientConnect.HardwareID;
                        bool insync = false;

                        // Holds one serialized reply per handled request, keyed by reply
                        // RequestID. Dictionary.Add throws on a repeated key; the per-request
                        // catch logs that, so a second request that produces an existing key adds
                        // nothing.
                        var responseArray = new Dictionary<string, string>();

                        insync = true;

                        int requestCount = 0;

                        // Spaces are stripped before parsing, so a text such as "12 345 678"
                        // becomes 12345678. A null text, a non-digit character or a value above
                        // UInt64.MaxValue throws, and the catch at the end of the task ends the
                        // connect.
                        UInt64 hardwareID = Convert.ToUInt64(deltaSyncClientConnect.HardwareIDText.Replace(" ", ""));



                        // The user must exist with this exact username and login hash. A null
                        // result skips all data reads and takes the else branch, which sends the
                        // wrong-username-or-password error.
                        Register user = await App.Database.GetRegisterUsernameHash(username, loginhash);
                        if (user != null)
                        {


                            // A new module record is made on every connect. It takes its AppType
                            // from the client's AppType text and is stored under the hardware id,
                            // replacing any earlier record for the same device.
                            UserEnabledModules module = new UserEnabledModules();

                            // Each index pairs the reply key (Item1) with the current shared
                            // LastUpdate value for its entity. C# infers the second element's name
                            // from the member, so below it is written as indexX.EntityName. The
                            // matching switch case moves that element forward to the record dates
                            // it sees.
                            var indexWeaponsWithoutHardwareID = ("Connect_Resync_Weapons_WithoutHardwareID", LastUpdate.WeaponsWithoutHardwareID);
                            var indexUserRoles = ("Connect_Resync_Userroles", LastUpdate.UserRoles);
                            var indexMemberCategories = ("Connect_Resync_MemberCategories", LastUpdate.MemberCategories);
                            var indexWeaponTypes = ("Connect_Resync_WeaponTypes", LastUpdate.WeaponTypes);
                            var indexWeaponCategories = ("Connect_Resync_WeaponGroup", LastUpdate.WeaponGroups);
                            var indexRegisterUsers = ("Connect_Resync_RegisterUser", LastUpdate.Users);
                            var indexAmmunitionCategory = ("Connect_Resync_AmmunitionCategories", LastUpdate.AmmunitionCategory);
                            var indexAmmunition = ("Connect_Resync_Ammunition", LastUpdate.Ammunition);
                            var indexAttendanceStatusType = ("Connect_Resync_AttendanceStatusType", LastUpdate.AttendanceStatusType);
                            var indexCanteenItems = ("Connect_Resync_CanteenItems", LastUpdate.CanteenItems);
                            var indexSalesDataHistory = ("Connect_Resync_SalesDataHistory", LastUpdate.SalesDataHistory);
                            var indexSytarexResults = ("Connect_Resync_SytarexResults", LastUpdate.SytarexResults);
                            var indexShooterdiscipline = ("Connect_Resync_Shooterdiscipline", LastUpdate.ShooterDiscipline);
                            var indexWeapons = ("Connect_Resync_Weaponsv2", LastUpdate.Weaponsv2);
                            var indexTargets = ("Connect_Resync_Targets", LastUpdate.Targets);
                            var indexCalibers = ("Connect_Resync_Calibers", LastUpdate.Calibers);
                            var indexCaliberType = ("Connect_Resync_CaliberType", LastUpdate.CaliberType);
                            var indexWeaponsHandoutHistory = ("Connect_Resync_WeaponsHandoutHistory", LastUpdate.WeaponsHandoutHistory);
                            var indexSytarexTypes = ("Connect_Resync_SytarexTypes", LastUpdate.SytarexTypes);
                            var indexSytarexCards = ("Connect_Resync_SytarexCards", LastUpdate.SytarexCards);
                            var indexSettings = ("Connect_Resync_Settings", LastUpdate.Settings);
                            var indexUserSettings = ("Connect_Resync_UserSettings", LastUpdate.UserSettings);
                            var indexAttendanceHistoryWithToday = ("Connect_Resync_AttendanceHistory_WithToday", LastUpdate.AttendanceHistory);
                            var indexAttendanceWithToday = ("Connect_Resync_Attendance_WithToday", LastUpdate.Attendance);




                            try
                            {


                                // Lower-casing makes the match case-insensitive:
                                // "MobileApp_Reader" gives MobileReader. Any other text, including
                                // "admin", falls to Admin. A null AppType throws here; the catch
                                // below logs it and the module keeps its default AppType.
                                switch (deltaSyncClientConnect.AppType.ToLower())
                                {
                                    case "mobileapp": module.AppType = AppTypes.Mobile; break;
                                    case "mobileapp_reader": module.AppType = AppTypes.MobileReader; break;
                                    case "statusdisplay": module.AppType = AppTypes.StatusDisplay; break;
                                    default:
                                        module.AppType = AppTypes.Admin; break;
                                }

                                // Both flags fire only while LastUpdated still holds the fixed
                                // initial date, and at most one can be true, depending on whether
                                // the client reports "admin". Once either branch has run,
                                // LastUpdated no longer equals that date, so later connects leave
                                // the approval dates alone.
                                bool resetLastUpdate = (LastUpdated == new DateOnly(2000, 01, 01) && deltaSyncClientConnect.AppType.ToLower() == "admin") ? true : false;
                                bool resetLastUpdateMobileReader = (LastUpdated == new DateOnly(2000, 01, 01) && deltaSyncClientConnect.AppType.ToLower() != "admin") ? true : false;
                                // The key is the client's HardwareID string converted to Int64. A
                                // non-numeric value throws FormatException, which skips the reset
                                // below; the catch logs it.
                                _EndpointUserModules[Convert.ToInt64(deltaSyncClientConnect.HardwareID)] = module;

                                // Reset update flags. Only Admin exe reset these values. 
                                if (resetLastUpdate)
                                {
                                    // Admin branch: all four approval dates move to today's local
                                    // date.
                                    LastUpdated = DateOnly.FromDateTime(DateTime.Now);
                                    LastTrainerApproval = DateOnly.FromDateTime(DateTime.Now);
                                    LastProcessApproval = DateOnly.FromDateTime(DateTime.Now);
                                    LastMemberApproval = DateOnly.FromDateTime(DateTime.Now);
                                }


                                if (resetLastUpdateMobileReader)
                                {
                                    // Non-admin branch: three dates get a fixed date from the code
                                    // and the member approval date becomes today. It differs from
                                    // the admin branch only in where the first three dates start.
                                    LastUpdated = new DateOnly(2025, 01, 01);
                                    LastTrainerApproval = new DateOnly(2025, 01, 01);
                                    LastProcessApproval = new DateOnly(2025, 01, 01);
                                    LastMemberApproval = DateOnly.FromDateTime(DateTime.Now);

                                }


                                // Writes the same module under the same key again; the dictionary
                                // indexer overwrites an existing key instead of throwing.
                                _EndpointUserModules[Convert.ToInt64(deltaSyncClientConnect.HardwareID)] = module;
                            }
                            catch (Exception ex) { _Log.LogError("Failed ResetLastUpdate " + ex.Message); }

                            // Runs before the version check, so it happens on every authenticated
                            // connect, even one that is then rejected for its version.
                            await App.Database.TryGetTodayApprovals();



                            // Missing or empty version: the client gets a single Response_Error
                            // frame, the parameterless DeltaSyncSendCompleted is called, and the
                            // task ends without reading any entity.
                            if (deltaSyncClientConnect.VersionResponse == null || deltaSyncClientConnect.VersionResponse == "")
                            {

                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed - wrong version: " + deltaSyncClientConnect.VersionResponse }), false);
                                App.Engine.DeltaSyncSendCompleted();
                                return;
                            }
                            else if (System.Version.Parse(deltaSyncClientConnect.VersionResponse) < App.Engine.CurrentVersion())
                            {

                                // Version comparison goes component by component, so a client at
                                // 1.9 is older than a server at 1.10 and is rejected; an equal or
                                // newer client passes. Text that Version.Parse cannot read throws,
                                // and the catch at the end of the task reports a Connect error.
                                _Log.LogInformation("Request has wrong message version:{version}", deltaSyncClientConnect.VersionResponse + " expected: " + App.Engine.CurrentVersion());

                                // Same error reply as for a missing version, but built with the
                                // engine's CommunicationsPassword instead of the server's
                                // _CommunicationsPassword field.
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed - wrong version: " + deltaSyncClientConnect.VersionResponse }), false);

                                App.Engine.DeltaSyncSendCompleted();
                                return;

                            }

                            var responseScax = deltaSyncClientConnect;


                            // Each requested entity is answered on its own. An exception in one
                            // case is logged and the loop moves on, so a partial reply is still
                            // sent.
                            foreach (var request in responseScax.Entities)
                            {

                                var _request = request;

                                try
                                {
                                    // Service response;
                                    _Log.LogInformation(request.RequestID);
                                    // RequestID must match a case label exactly, including letter
                                    // case; anything unmatched takes the default branch.
                                    switch (request.RequestID)
                                    {

                                        #region :::: Connect/DeltaSync :::::


                                        // Reads the whole list with no since-date argument, then
                                        // advances the index date. The reply is keyed by the
                                        // index's Item1 text, not by the case label.
                                        case "Connect_Resync_WeaponsWithoutHardwareID":

                                            var responseWeaponsWithoutHardwareID = await App.Database.GetWeaponsWithoutHardwareID();

                                            // Every record whose Updated is at or after the shared
                                            // LastUpdate value overwrites the tuple's second
                                            // element. After the loop it holds the Updated of the
                                            // last such record in list order; with none, it keeps
                                            // the LastUpdate value. The same loop shape repeats in
                                            // the cases below.
                                            foreach (var d in responseWeaponsWithoutHardwareID)
                                            {
                                                if (d.Updated >= LastUpdate.WeaponsWithoutHardwareID)
                                                    indexWeaponsWithoutHardwareID.WeaponsWithoutHardwareID = d.Updated;

                                            }


                                            // Each entry is a complete ClientServerRequestResponse
                                            // serialized with Newtonsoft.Json and built with the
                                            // communications password. Its Data is the record list
                                            // itself.
                                            responseArray.Add(indexWeaponsWithoutHardwareID.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexWeaponsWithoutHardwareID.Item1, Data = responseWeaponsWithoutHardwareID }));

                                            break;


                                        case "Connect_Resync_MemberCategories":

                                            // Filtered by the shared MemberCategories date, and
                                            // the loop below compares against the same date.
                                            var responseMemberCategories = await App.Database.GetMemberCategories(LastUpdate.MemberCategories);



                                            foreach (var d in responseMemberCategories)
                                            {
                                                if (d.Updated >= LastUpdate.MemberCategories)
                                                    indexMemberCategories.MemberCategories = d.Updated;

                                            }


                                            responseArray.Add(indexMemberCategories.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexMemberCategories.Item1, Data = responseMemberCategories }));
                                            break;

                                        // The case label reads "UserRoles" while the index key is
                                        // "Connect_Resync_Userroles"; the reply goes out under the
                                        // index key.
                                        case "Connect_Resync_UserRoles":

                                            var responseUserRoles = await App.Database.GetUserRoles(LastUpdate.UserRoles);


                                            foreach (var d in responseUserRoles)
                                            {
                                                if (d.Updated >= LastUpdate.UserRoles)
                                                    indexUserRoles.UserRoles = d.Updated;

                                            }

                                            responseArray.Add(indexUserRoles.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexUserRoles.Item1, Data = responseUserRoles }));
                                            break;

                                        case "Connect_Resync_WeaponTypes":

                                            // Called without a since-date, unlike most cases, so
                                            // the shared WeaponTypes date does not limit what is
                                            // read here; it only feeds the loop below.
                                            var responseWeaponTypes = await App.Database.GetWeaponTypesHistory(); // new list


                                            foreach (var d in responseWeaponTypes)
                                            {
                                                if (d.Updated >= LastUpdate.WeaponTypes)
                                                    indexWeaponTypes.WeaponTypes = d.Updated;

                                            }


                                            responseArray.Add(indexWeaponTypes.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexWeaponTypes.Item1, Data = responseWeaponTypes }));
                                            break;

                                        case "Connect_Resync_WeaponGroup":

                                            // The WeaponGroup request is answered from weapon
                                            // categories, filtered by the WeaponGroups date.
                                            var responseWeaponCategory = await App.Database.GetWeaponCategory(LastUpdate.WeaponGroups);


                                            foreach (var d in responseWeaponCategory)
                                            {
                                                if (d.Updated >= LastUpdate.WeaponGroups)
                                                    indexWeaponCategories.WeaponGroups = d.Updated;

                                            }


                                            responseArray.Add(indexWeaponCategories.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexWeaponCategories.Item1, Data = responseWeaponCategory }));
                                            break;

                                        case "Connect_Resync_AmmunitionCategories":

                                            var responseAmmunitionCategory = await App.Database.GetAmmunitionCategories(LastUpdate.AmmunitionCategory);
                                            // Here the reply is added before the date loop, under
                                            // a literal key equal to the index's Item1, so an
                                            // exception in the loop leaves the reply already in
                                            // the dictionary.
                                            responseArray.Add("Connect_Resync_AmmunitionCategories", JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Connect_Resync_AmmunitionCategories", Data = responseAmmunitionCategory }));



                                            foreach (var d in responseAmmunitionCategory)
                                            {
                                                if (d.Updated >= LastUpdate.AmmunitionCategory)
                                                    indexAmmunitionCategory.AmmunitionCategory = d.Updated;

                                            }

                                            break;

                                        case "Connect_Resync_Ammunition":
                                            var responseAmmunition = await App.Database.GetAmmunition(LastUpdate.Ammunition);
                                            // Same order as ammunition categories: reply added
                                            // first, date loop after.
                                            responseArray.Add("Connect_Resync_Ammunition", JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Connect_Resync_Ammunition", Data = responseAmmunition }));

                                            foreach (var d in responseAmmunition)
                                            {
                                                if (d.Updated >= LastUpdate.Ammunition)
                                                    indexAmmunition.Ammunition = d.Updated;

                                            }


                                            break;

                                        case "Connect_Resync_AttendanceStatusType":

                                            var responseAttendanceStatusType = await App.Database.GetAttendanceStatusType(LastUpdate.AttendanceStatusType);



                                            foreach (var d in responseAttendanceStatusType)
                                            {
                                                if (d.Updated >= LastUpdate.AttendanceStatusType)
                                                    indexAttendanceStatusType.AttendanceStatusType = d.Updated;

                                            }

                                            responseArray.Add(indexAttendanceStatusType.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexAttendanceStatusType.Item1, Data = responseAttendanceStatusType }));
                                            break;

                                        case "Connect_Resync_CanteenItems":

                                            // Canteen items changed since the shared CanteenItems
                                            // date, replied under the CanteenItems key.
                                            var responseCanteenItems = await App.Database.GetCanteenItems(LastUpdate.CanteenItems);


                                            foreach (var d in responseCanteenItems)
                                            {
                                                if (d.Updated >= LastUpdate.CanteenItems)
                                                    indexCanteenItems.CanteenItems = d.Updated;

                                            }

                                            responseArray.Add(indexCanteenItems.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexCanteenItems.Item1, Data = responseCanteenItems }));
                                            break;
                                        case "Connect_Resync_SalesDataHistory":

                                            var responseSalesDataHistory = await App.Database.GetSalesDataHistory(LastUpdate.SalesDataHistory);



                                            foreach (var d in responseSalesDataHistory)
                                            {
                                                if (d.Updated >= LastUpdate.SalesDataHistory)
                                                    indexSalesDataHistory.SalesDataHistory = d.Updated;

                                            }


                                            responseArray.Add(indexSalesDataHistory.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexSalesDataHistory.Item1, Data = responseSalesDataHistory }));
                                            break;
                                        case "Connect_Resync_SytarexResults":


                                            // Filtered by the shared SytarexResults date like the
                                            // other since-date cases.
                                            var responseSytarexResults = await App.Database.GetSytarexResults(LastUpdate.SytarexResults);



                                            foreach (var d in responseSytarexResults)
                                            {
                                                if (d.Updated >= LastUpdate.SytarexResults)
                                                    indexSytarexResults.SytarexResults = d.Updated;

                                            }



                                            responseArray.Add(indexSytarexResults.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexSytarexResults.Item1, Data = responseSytarexResults }));
                                            break;
                                        case "Connect_Resync_Shooterdiscipline":

                                            // The Shooterdiscipline request is answered from user
                                            // tag types, filtered by the ShooterDiscipline date
                                            // and replied under the Shooterdiscipline key.
                                            var responseShooterdiscipline = await App.Database.GetUserTagTypes(LastUpdate.ShooterDiscipline);


                                            foreach (var d in responseShooterdiscipline)
                                            {
                                                if (d.Updated >= LastUpdate.ShooterDiscipline)
                                                    indexShooterdiscipline.ShooterDiscipline = d.Updated;


                                            }


                                            responseArray.Add(indexShooterdiscipline.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexShooterdiscipline.Item1, Data = responseShooterdiscipline }));
                                            break;

                                        case "Connect_Resync_Weaponsv2":

                                            // Weaponsv2 reads weapons changed since the shared
                                            // Weaponsv2 date.
                                            var responseWeapons = await App.Database.GetWeapons(LastUpdate.Weaponsv2);



                                            foreach (var d in responseWeapons)
                                            {
                                                if (d.Updated >= LastUpdate.Weaponsv2)
                                                    indexWeapons.Weaponsv2 = d.Updated;

                                            }


                                            responseArray.Add(indexWeapons.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexWeapons.Item1, Data = responseWeapons }));
                                            break;

                                        case "Connect_Resync_Targets":

                                            // Targets, calibers, caliber types, handout history,
                                            // and Sytarex types and cards all follow the same
                                            // pattern: fetch since their own date, advance the
                                            // index, add the reply under Item1.
                                            var responseTargets = await App.Database.GetTargets(LastUpdate.Targets);

                                            foreach (var d in responseTargets)
                                            {
                                                if (d.Updated >= LastUpdate.Targets)
                                                    indexTargets.Targets = d.Updated;

                                            }




                                            responseArray.Add(indexTargets.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexTargets.Item1, Data = responseTargets }));
                                            break;

                                        case "Connect_Resync_Calibers":

                                            var responseCalibers = await App.Database.GetCalibers(LastUpdate.Calibers);

                                            foreach (var d in responseCalibers)
                                            {
                                                if (d.Updated >= LastUpdate.Calibers)
                                                    indexCalibers.Calibers = d.Updated;

                                            }



                                            responseArray.Add(indexCalibers.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexCalibers.Item1, Data = responseCalibers }));
                                            break;


                                        case "Connect_Resync_CaliberType":

                                            var responseCaliberType = await App.Database.GetCaliberTypes(LastUpdate.CaliberType);



                                            foreach (var d in responseCaliberType)
                                            {
                                                if (d.Updated >= LastUpdate.CaliberType)
                                                    indexCaliberType.CaliberType = d.Updated;

                                            }


                                            responseArray.Add(indexCaliberType.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexCaliberType.Item1, Data = responseCaliberType }));
                                            break;

                                        case "Connect_Resync_WeaponsHandoutHistory":

                                            var responseWeaponsHandoutHistory = await App.Database.GetWeaponsHandoutHistory(LastUpdate.WeaponsHandoutHistory);

                                            foreach (var d in responseWeaponsHandoutHistory)
                                            {
                                                if (d.Updated >= LastUpdate.WeaponsHandoutHistory)
                                                    indexWeaponsHandoutHistory.WeaponsHandoutHistory = d.Updated;

                                            }

                                            responseArray.Add(indexWeaponsHandoutHistory.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexWeaponsHandoutHistory.Item1, Data = responseWeaponsHandoutHistory }));
                                            break;

                                        case "Connect_Resync_SytarexTypes":

                                            var responseSytarexTypes = await App.Database.GetSytarexTypes(LastUpdate.SytarexTypes);

                                            foreach (var d in responseSytarexTypes)
                                            {
                                                if (d.Updated >= LastUpdate.SytarexTypes)
                                                    indexSytarexTypes.SytarexTypes = d.Updated;

                                            }



                                            responseArray.Add(indexSytarexTypes.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexSytarexTypes.Item1, Data = responseSytarexTypes }));
                                            break;

                                        case "Connect_Resync_SytarexCards":

                                            var responseSytarexCards = await App.Database.GetSytarexCards(LastUpdate.SytarexCards);

                                            foreach (var d in responseSytarexCards)
                                            {
                                                if (d.Updated >= LastUpdate.SytarexCards)
                                                    indexSytarexCards.SytarexCards = d.Updated;

                                            }


                                            responseArray.Add(indexSytarexCards.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexSytarexCards.Item1, Data = responseSytarexCards }));
                                            break;
                                        case "Connect_Resync_Settings":

                                            // Settings are read with no date argument; the shared
                                            // Settings date is only used by the loop below.
                                            var responseSettings = await App.Database.GetSettings();


                                            foreach (var d in responseSettings)
                                            {
                                                if (d.Updated >= LastUpdate.Settings)
                                                    indexSettings.Settings = d.Updated;

                                            }



                                            responseArray.Add(indexSettings.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexSettings.Item1, Data = responseSettings }));
                                            break;

                                        case "Connect_Resync_RegisterUser":

                                            // Users changed since the shared Users date are sent
                                            // under the RegisterUser key.
                                            var responseUsers = await App.Database.GetUsers(LastUpdate.Users);




                                            foreach (var d in responseUsers)
                                            {
                                                if (d.Updated >= LastUpdate.Users)
                                                    indexRegisterUsers.Users = d.Updated;

                                            }



                                            responseArray.Add(indexRegisterUsers.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexRegisterUsers.Item1, Data = responseUsers }));
                                            break;

                                        case "Connect_Resync_UserSettings":

                                            var responseUserSettings = await App.Database.GetUserSettings(LastUpdate.UserSettings);




                                            foreach (var d in responseUserSettings)
                                            {
                                                if (d.Updated >= LastUpdate.UserSettings)
                                                    indexUserSettings.UserSettings = d.Updated;

                                            }


                                            responseArray.Add(indexUserSettings.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexUserSettings.Item1, Data = responseUserSettings }));
                                            break;

                                        case "Connect_Resync_UserTags":


                                            // User tags have no index tuple and no date handling:
                                            // every tag is read and sent under a literal key on
                                            // each request.
                                            var responseUserTags = await App.Database.GetUserTagsAsync();

                                            responseArray.Add("Connect_Resync_UserTags", JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Connect_Resync_UserTags", Data = responseUserTags }));


                                            break;

                                        case "Connect_Resync_AttendanceHistory_WithToday":



                                            // Attendance history and attendance are each filtered
                                            // by their own shared date; what the WithToday calls
                                            // include for the current day is decided inside them.
                                            var responseAttendanceHistoryWithToday = await App.Database.GetAttendanceHistoryWithToday(LastUpdate.AttendanceHistory);

                                            foreach (var d in responseAttendanceHistoryWithToday)
                                            {
                                                if (d.Updated >= LastUpdate.AttendanceHistory)
                                                    indexAttendanceHistoryWithToday.AttendanceHistory = d.Updated;

                                            }



                                            responseArray.Add(indexAttendanceHistoryWithToday.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexAttendanceHistoryWithToday.Item1, Data = responseAttendanceHistoryWithToday }));
                                            break;

                                        case "Connect_Resync_Attendance_WithToday":

                                            var responseAttendanceWithToday = await App.Database.GetAttendanceWithToday(LastUpdate.Attendance);



                                            foreach (var d in responseAttendanceWithToday)
                                            {
                                                if (d.Updated >= LastUpdate.Attendance)
                                                    indexAttendanceWithToday.Attendance = d.Updated;

                                            }



                                            responseArray.Add(indexAttendanceWithToday.Item1, JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = indexAttendanceWithToday.Item1, Data = responseAttendanceWithToday }));
                                            break;

                                        default:
                                            // Unknown RequestIDs are answered with the
                                            // LastSyncStatic message, serialized with
                                            // JSonServicesCrypt instead of JsonConvert and keyed
                                            // by the lower-cased AppType plus "_wasted". Every
                                            // unknown request shares that key, so only the first
                                            // one per connect is added; later ones throw in Add
                                            // and are logged.
                                            DeltaSyncMessage deltaSyncMessage = LastSyncStatic;
                                            responseArray.Add(deltaSyncClientConnect.AppType.ToLower() + "_wasted", JSonServicesCrypt.Serialize(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "DeltaSyncMessage", Data = deltaSyncMessage }));


                                            break;


                                        #endregion


                                    } // Switch



                                    // Rebuilt after every request, so after the loop it holds all
                                    // keys added so far. Both joins enumerate the same dictionary,
                                    // so the nth name in RequestID belongs to the nth JSON string
                                    // in Data. Example: member categories then user roles give
                                    // "Connect_Resync_MemberCategories,Connect_Resync_Userroles".
                                    responseAll = new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = string.Join(",", responseArray.Select(a => a.Key)), Data = string.Join(",", responseArray.Select(a => a.Value)) };


                                }
                                catch (Exception e)
                                {
                                    // Only the message is logged; this request's reply is simply
                                    // absent from the combined response.
                                    _Log.LogError(e.Message);
                                }

                            }


                            // One frame carrying every collected reply, sent only after all
                            // requests are handled; the false argument marks it as the last frame
                            // of the message.
                            _ResponseSocket.SendFrame(JsonConvert.SerializeObject(responseAll), false);
                            // Unlike the error paths, completion is reported with the
                            // authenticated user.
                            App.Engine.DeltaSyncSendCompleted(user);


                            requestCount++;


                            // The engine state is refreshed when the module has no known engine or
                            // the client is an admin app.
                            if (module.Engine == null || module.Engine == Engines.Unknown || module.AppType == AppTypes.Admin)
                            {
                                App.Engine.UpdateState();
                            }
                        }

                        else
                        {

                            // Wrong credentials still get a reply frame, and completion is then
                            // reported with the null user.
                            _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed wrong username or password" }), false);
                            App.Engine.DeltaSyncSendCompleted(user);


                        }



                    }
                    catch (Exception ex)
                    {
                        // Failures outside the per-request handling end the connect here, for
                        // example an unparseable hardware id or version text. They are logged and
                        // reported as a Connect error, and this path sends no reply frame.
                        _Log.LogError("SyncServer:ConnectEx Failed: {Reason} {request}", ex.Message, lastRequest);
                        App.Engine.DeltaSyncError("Connect");
                    }
                    finally
                    {
                    }



                });

            }
            catch (Exception ex)
            {
                // Reached only if queuing the task itself throws; completion is reported with no
                // user.
                _Log.LogDebug("SyncServer:Internal Error on last connect" + ex.Message + ex.StackTrace);
                App.Engine.DeltaSyncSendCompleted(null);
            }



        }


        /// <summary>
        /// Applies records a client sends back. As in Connect, the work runs in an unawaited
        /// Task.Run, so Sync returns at once. The task merges each response into the local database
        /// and answers with one combined frame.
        /// </summary>
        public async Task Sync(DeltaSyncMessage message)
        {
            try
            {
                var _task = Task.Run(async () => {

                    _Log.LogInformation("SyncServer:Sync {N} AppType{Apptype}", message.DeltaSyncItems.Count, message.AppType);


                    // Holds per-record acknowledgements keyed by the client's RequestID; as in
                    // Connect, Add throws on a repeated key.
                    var responseArray = new Dictionary<string, string>();
                    ClientServerRequest? responseAll = null;

                    try
                    {
                        bool insync = false;

                        var requestArray = new Dictionary<string, string>();

                        // Client Sync Strategy


                        requestArray.Clear();


                        var options = new JsonSerializerOptions()
                        {
                            PropertyNameCaseInsensitive = true,
                            DefaultBufferSize = 64 * 1024,
                        };


                        // Server (Desktop) part:
                        insync = true;

                        int requestCount = 0;



                        // Sync replies through the engine's response socket, while Connect uses
                        // the server's own _ResponseSocket field.
                        var ResponseSocket = App.Engine._ResponseSocket;
                        {

                            // A client whose last request ID is Response_Error, or that sends no
                            // delta items, gets no reply at all; the task just logs and ends
                            // without calling DeltaSyncSendCompleted.
                            if (message.LastRequestID == "Response_Error" || !message.DeltaSyncItems.Any())
                            {

                                _Log.LogInformation("SyncServer:nothingToDoNotSending");
                                return;


                            }



                            Register user = null;

                            if (message.DeltaSyncItems.Count == 0)
                            {
                                _Log.LogError("SyncServer: Failed nothing to SYNC");
                                ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed the request is corrupted" }), false);
                                return;
                            }
                            try
                            {


                                // Stores a persistent preference flag as true on every Sync that
                                // gets past the early exit, before any record is applied.
                                Preferences.Default.Set("PrinoVexAdmin", true);

                                // Records are applied from DeltaSyncResponse, while the early exit
                                // only looks at DeltaSyncItems. An empty DeltaSyncResponse still
                                // produces a reply, with empty RequestID and Data.
                                var deltaSyncResponse = message.DeltaSyncResponse;

                                foreach (var response in deltaSyncResponse)
                                {
                                    // Null entries are skipped without an acknowledgement.
                                    if (response == null)
                                        continue;

                                    // Each entry carries a nested ClientServerRequestResponse as
                                    // JSON text. A parse failure here, or a null Data, happens
                                    // outside the per-record try and reaches the outer catch: it
                                    // sends Response_Error and drops the remaining entries, while
                                    // entries already saved stay saved.
                                    ClientServerRequestResponse serviceResponse =
                                        JsonConvert.DeserializeObject<ClientServerRequestResponse>(response.ClientServerRequestResponse.ToString());

                                    var data = serviceResponse.Data.ToString();


                                    try
                                    {


                                        // RequestID chooses the entity type and its merge rule.
                                        // Only element [0] of each deserialized array is applied;
                                        // other elements are not read.
                                        switch (serviceResponse.RequestID)
                                        {

                                            #region :::: ResponseToServer_[Entity]:::::

                                            case "ResponseToServer_Attendance":

                                                // The server copy wins ties: equal Updated values
                                                // write nothing, so the client must be strictly
                                                // newer. Example: client 10:05 against server 10:00
                                                // updates, 10:00 against 10:00 leaves the row alone.
                                                // A missing server row is added.
                                                var attendance = JsonConvert.DeserializeObject<Attendance[]>(data);


                                                // An empty array writes nothing but still gets a
                                                // "Saved" acknowledgement below. A null array, from
                                                // the JSON text "null", makes Any throw and is
                                                // answered as a failure.
                                                if (attendance.Any())
                                                {

                                                    // Looked up by both AttendanceID and Date, so the
                                                    // same id on another date counts as a new row.
                                                    var server = await App.Database.GetAttendance(attendance[0].AttendanceID, attendance[0].Date);


                                                    if (server != null && attendance[0].Updated <= server.Updated)
                                                    {



                                                    }
                                                    else if (server != null)
                                                    {
                                                        await App.Database.UpdateAttendance((PrinoVex.Database.Models.Attendance)attendance[0]);
                                                    }
                                                    else
                                                    {
                                                        await App.Database.AddAttendance((PrinoVex.Database.Models.Attendance)attendance[0]);


                                                    }



                                                }

                                                break;


                                            case "ResponseToServer_AttendanceHistory":



                                                // History rows use the same tie rule as attendance,
                                                // but they are cast to the Attendance model and
                                                // stored through UpdateAttendance and AddAttendance.
                                                var attendancehistory = JsonConvert.DeserializeObject<AttendanceHistory[]>(data);

                                                if (attendancehistory.Any())
                                                {
                                                    var server = await App.Database.GetAttendanceHistory(attendancehistory[0].AttendanceID, attendancehistory[0].Date);

                                                    if (server != null && attendancehistory[0].Updated <= server.Updated)
                                                    {



                                                    }
                                                    else if (server != null)
                                                    {
                                                        await App.Database.UpdateAttendance((PrinoVex.Database.Models.Attendance)attendancehistory[0]);
                                                    }
                                                    else
                                                    {
                                                        await App.Database.AddAttendance((PrinoVex.Database.Models.Attendance)attendancehistory[0]);
                                                    }

                                                }

                                                break;



                                            case "ResponseToServer_SalesDataHistory":



                                                var sdh = JsonConvert.DeserializeObject<SalesDataHistory[]>(data);
                                                if (sdh.Any())
                                                {
                                                    var server = await App.Database.GetSalesDataHistory(sdh[0].SalesDataHistoryID);

                                                    // Sales data uses a strict older-than test, so on
                                                    // equal Updated values the client copy overwrites
                                                    // the server copy, the opposite tie rule to
                                                    // attendance. Each of the three outcomes is logged.
                                                    if (server != null && sdh[0].Updated < server.Updated)
                                                    {
                                                        _Log.LogInformation("Ignored sdh set server record, client was older sdh:{sdhUpdated} to server sdh:{serverSdh}",
                                                            sdh[0].Updated, server.Updated);

                                                    }
                                                    else if (server != null)
                                                    {
                                                        _Log.LogInformation("Overwrite server record sdh:{sdhUpdated} to server sdh:{serverSdh}",
                                                            sdh[0].Updated, server.Updated);
                                                        await App.Database.UpdateSalesDataHistory((PrinoVex.Database.Models.SalesDataHistory)sdh[0]);
                                                    }
                                                    else
                                                    {
                                                        _Log.LogInformation("Add server record from sdh:{sdhUpdated}", sdh[0].Updated);
                                                        await App.Database.AddSalesDataHistory((PrinoVex.Database.Models.SalesDataHistory)sdh[0]);
                                                    }

                                                }

                                                break;


                                            case "ResponseToServer_SytarexResults":

                                                var iccresults = JsonConvert.DeserializeObject<SytarexResults[]>(data);
                                                if (iccresults.Any())
                                                {
                                                    var updateSytarexResults = await App.Database.GetSytarexResults(iccresults[0].SytarexResultID);
                                                    // Same strict test as sales data, but an older
                                                    // client copy leaves this iteration through
                                                    // continue. That skips the "Saved" acknowledgement,
                                                    // so the client gets no entry for this RequestID.
                                                    if (updateSytarexResults != null && iccresults[0].Updated < updateSytarexResults.Updated)
                                                    {
                                                        _Log.LogInformation("Ignored update server record iccresults:{sytarexUpdated} to server iccresults:{serverSytarexUpdated}",
                                                            iccresults[0].Updated, updateSytarexResults.Updated);
                                                        continue;
                                                    }
                                                    else if (updateSytarexResults == null)
                                                    {

                                                        _Log.LogInformation("Add server record from iccresults:{sytarexUpdated}", iccresults[0].Updated);
                                                        await App.Database.AddSytarexResults((PrinoVex.Database.Models.SytarexResults)iccresults[0]);

                                                    }
                                                    else
                                                    {
                                                        _Log.LogInformation("Overwrite server record iccresults:{sytarexUpdated} to server iccresults:{serverSytarexUpdated}",
                                                            iccresults[0].Updated, updateSytarexResults.Updated);
                                                        await App.Database.UpdateSytarexResults((PrinoVex.Database.Models.SytarexResults)iccresults[0]);

                                                    }


                                                }
                                                break;

                                            case "ResponseToServer_WalletTransactionHistory":

                                                var walletTransactionHistories = JsonConvert.DeserializeObject<WalletTransactionHistory[]>(data);

                                                if (walletTransactionHistories.Any())
                                                {
                                                    var server = await App.Database.GetWalletTransactionHistory(walletTransactionHistories[0].WalletTransactionHistoryID);

                                                    // Wallet transactions follow the SytarexResults
                                                    // pattern: older client copies are logged and
                                                    // skipped without acknowledgement, missing rows are
                                                    // added, and the rest are overwritten. The update
                                                    // call passes the deserialized record without the
                                                    // cast used for the add.
                                                    if (server != null && walletTransactionHistories[0].Updated < server.Updated)
                                                    {
                                                        _Log.LogInformation("Ignored update server record:WalletTransactionHistory to client record:{TransactionDT}:{TransactionID}:{Updated}",
                                                            walletTransactionHistories[0].TransactionDT, walletTransactionHistories[0].WalletTransactionHistoryID,
                                                            walletTransactionHistories[0].Updated);
                                                        continue;
                                                    }
                                                    else if (server == null)
                                                    {
                                                        _Log.LogInformation("Add server record from :WalletTransactionHistory");
                                                        await App.Database.AddWalletTransactionHistory((PrinoVex.Database.Models.WalletTransactionHistory)walletTransactionHistories[0]);
                                                    }
                                                    else
                                                    {
                                                        _Log.LogInformation("Overwrite server record:WalletTransactionHistory client date:{clientUpdated}:{TransactionDT} to server date:{ServerUpdated}:{ServerTransactionDT}",
                                                            walletTransactionHistories[0].Updated, walletTransactionHistories[0].TransactionDT,
                                                            server.Updated, server.TransactionDT);
                                                        await App.Database.UpdateWalletTransactionHistory(walletTransactionHistories[0]);
                                                    }

                                                }

                                                break;
                                            #endregion

                                            default:
                                                // Unknown RequestIDs are logged but still fall
                                                // through to the "Saved" acknowledgement.
                                                _Log.LogInformation("Sync_Skipping_unknown_serviceResponse:{ServiceResponse}", serviceResponse.RequestID);
                                                break;


                                        }                    // switch


                                        // Reached after every case that ends in break, including
                                        // attendance ties and empty arrays, so "Saved" means the
                                        // record was handled, not necessarily written.
                                        responseArray.Add(serviceResponse.RequestID, JSonServicesCrypt.Serialize(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = serviceResponse.RequestID, Data = "Saved" }));


                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.LogError("SyncServer:SyncEx", ex);
                                        // A message containing UNIQUE, as from a unique-constraint
                                        // violation, is answered with the original Data text
                                        // instead of a failure string; other errors send "Failed "
                                        // plus the message. If the exception came from the
                                        // acknowledgement Add because the RequestID repeated, this
                                        // Add throws too, and the outer catch answers
                                        // Response_Error.
                                        if (ex.Message.Contains("UNIQUE"))
                                        {


                                            responseArray.Add(serviceResponse.RequestID, JSonServicesCrypt.Serialize(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = serviceResponse.RequestID, Data = data }));



                                        }
                                        else
                                        {
                                            responseArray.Add(serviceResponse.RequestID, JSonServicesCrypt.Serialize(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = serviceResponse.RequestID, Data = "Failed " + ex.Message }));

                                        }

                                    }


                                }

                            }
                            catch (Exception ex)
                            {
                                // Sends a single error frame and ends. The combined
                                // acknowledgement is not sent and DeltaSyncSendCompleted is not
                                // called on this path.
                                ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed the request is corrupted" }), false);
                                return;
                            }



                            // Same comma-joined layout as the Connect reply. Example: two saved
                            // records give RequestID
                            // "ResponseToServer_Attendance,ResponseToServer_SalesDataHistory", and
                            // Data holds their two serialized acknowledgements joined by a comma.
                            responseAll = new ClientServerRequestResponse(_CommunicationsPassword) { RequestID = string.Join(",", responseArray.Select(a => a.Key)), Data = string.Join(",", responseArray.Select(a => a.Value)) };



                            ResponseSocket.SendFrame(JsonConvert.SerializeObject(responseAll), false);

                            // Completion is reported only after the combined frame is sent; the
                            // early exits above return without reporting it.
                            App.Engine.DeltaSyncSendCompleted();

                            requestCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.LogError("SyncServer:SyncEx", e);
                    }
                    finally
                    {
                        // Logged on every exit from the task, including the early returns.
                        _Log.LogInformation("SyncServer:Sync:Completed");

                    }

                });

            } catch (Exception ex)
            {
                // Only catches failures while queuing the task.
                _Log.LogError("SyncServer:SyncEx Failed: {error}", ex.Message);
            }
        }


        /// <summary>
        /// Starts a background task and returns right away. The task binds a NetMQ PullSocket and
        /// receives one string frame at a time until the cancellation source is triggered, handing
        /// each UpdateServerSyncCheck to the UI dispatcher.
        /// </summary>
        public void StartServer(System.Threading.CancellationTokenSource cancellationTokenSource)
        {


            if (StopThreads)
                return;

            var pullSocketSpecServicesPort = App.Engine._SpecServicesPort;
            var pullSocketSpecServicesEndpoint = $"tcp://*:{pullSocketSpecServicesPort}";


            var _pullSpecServiceSocketTask = Task.Run(() =>
            {

                try
                {
                    NetMQ.Sockets.PullSocket _pullSpecServiceSocket;

                    // The using block disposes the socket when the loop ends or an exception
                    // leaves it.
                    using (_pullSpecServiceSocket = new NetMQ.Sockets.PullSocket())
                    {
                        // OS-level TCP keepalive is off. Peer liveness comes from NetMQ
                        // heartbeats: a ping every 2 seconds, with the connection treated as dead
                        // after 6 seconds without traffic.
                        _pullSpecServiceSocket.Options.TcpKeepalive = false;
                        _pullSpecServiceSocket.Options.TcpKeepaliveInterval = TimeSpan.FromSeconds(4);
                        _pullSpecServiceSocket.Options.HeartbeatInterval = TimeSpan.FromSeconds(2);
                        _pullSpecServiceSocket.Options.HeartbeatTimeout = TimeSpan.FromSeconds(6);

                        // Bind throws if the port is already taken; the outer catch logs it and
                        // the task ends without listening.
                        _pullSpecServiceSocket.Bind(pullSocketSpecServicesEndpoint);

                        // ReceiveFrameString blocks until a frame arrives, so a cancellation is
                        // only noticed after the next message has been received.
                        while (!cancellationTokenSource.IsCancellationRequested)
                        {
                            try
                            {
                                var messageSpec = _pullSpecServiceSocket.ReceiveFrameString();
                                switch (messageSpec)
                                {
                                    case "UpdateServerSyncCheck":
                                        // Dispatched to the app's UI dispatcher and not awaited
                                        // here, so the loop goes straight back to receiving and
                                        // several checks can be queued at once.
                                        App.Current.Dispatcher.Dispatch(async () =>
                                        {
                                            await App.Engine.UpdateServerSyncCheck();

                                        });

                                        break;



                                    default:
                                        // Any other text is logged as unknown and ignored.
                                        _Log.LogError("pullSpecServices unknown message:{message}", messageSpec);
                                        break;




                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while handling one message is logged and the loop
                                // keeps receiving.
                                _Log.LogError("pullSpecServicesex:{exception} {stacktrace}", ex.Message, ex.StackTrace);

                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    _Log.LogError("PullSpecServices Failed by {reason} {trace}", x.Message, x.StackTrace);

                }

                // Logged when the loop ends by cancellation, or after a bind or socket failure.
                _Log.LogInformation("PullSpecServices closing..");
            });


        }



        // Blocking call, use for non-UI based setup
        public void StartServerBlocking(System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            _Log.LogInformation("SyncServer:Starting");

            // The autobackup check starts before the StopThreads test, so it runs even when
            // listening is skipped.
            App.Engine.AutobackupCheckStart();

            if (StopThreads)
                return;



            var pullSocketSpecServicesPort = App.Engine._SpecServicesPort;
            var pullSocketSpecServicesEndpoint = $"tcp://*:{pullSocketSpecServicesPort}";



            // Same socket setup as StartServer, but created and run on the calling thread, which
            // this method then never gives back.
            using (var pullSpecServicesPort = new NetMQ.Sockets.PullSocket())
            {
                pullSpecServicesPort.Options.TcpKeepalive = false;
                pullSpecServicesPort.Options.TcpKeepaliveInterval = TimeSpan.FromSeconds(4);
                pullSpecServicesPort.Options.HeartbeatInterval = TimeSpan.FromSeconds(2);
                pullSpecServicesPort.Options.HeartbeatTimeout = TimeSpan.FromSeconds(6);

                pullSpecServicesPort.Bind(pullSocketSpecServicesEndpoint);

                // There is no cancellation check: the loop only ends when ReceiveFrameString
                // throws, which leaves the method and disposes the socket.
                while (true)
                {
                    var messageSpec = pullSpecServicesPort.ReceiveFrameString();
                    switch (messageSpec)
                    {
                        case "UpdateServerSyncCheck":
                            // Called directly on the receiving thread instead of through the UI
                            // dispatcher. The returned task is discarded, so the loop does not
                            // wait for it and its exceptions are not observed here.
                            var __ = App.Engine.UpdateServerSyncCheck();

                            break;

                        default:
                            // Any other text is logged as unknown and the loop keeps receiving.
                            _Log.LogError("pullSpecServices unknown message:{message}", messageSpec);
                            break;




                    }
                }
            }

        }

    }
}
