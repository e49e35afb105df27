/*
 * Handles one client request on the delta sync server and writes any reply as UTF-8 bytes to a
 * stored socket and endpoint. ProcessRequestAsync first refuses every request once the shutdown
 * flag is set, then dispatches on the request name. For the connect request it deserializes the
 * client's parameters, reads the user settings to find the last member sync time, and collects
 * member records plus many table lists, either those changed since that time or in full. On the
 * changed-data path it packs these into one JSON object and passes it to Send. The returned bool
 * tells the caller whether to keep reading requests: it is false after shutdown, or after the
 * client reports it is done and CloseConnection has dropped the endpoint and socket. Send and
 * CloseConnection share _ResponseSocket and _ResponseEndPoint, so Send can deliver only while both
 * are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Data;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Common.Logging;
using System.Net;
using System.Net.Sockets;
using PrinoVex.Database.Models;
using PrinoVex.Database.Classes;
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Delta Sync Server
    /// Waits for a connection from a client and then starts to communicate. The client server logic is shared.
    /// This class manages the network communication with a client, and handles the delta sync between the server and the client.
    /// A sync is started from the client, after which the database is checked for changes and the data is sent to the client.
    /// </summary>
    internal partial class DeltaSyncServer
    {
        #region Firm Variables
        public bool IsKiosk { get; private set; }
        /// <summary>
        /// Every method in this class writes to this logger without a null check, so it has to be
        /// assigned before any request is processed or any reply is sent.
        /// </summary>
        public ILogger _Log { get; set; }
        /// <summary>
        /// Read only at the top of ProcessRequestAsync, where it takes priority over every request.
        /// While it is true, each request receives the shutdown reply and the method returns false
        /// so the caller stops looping. The private setter means only this class can change it.
        /// </summary>
        private bool _ApplicationShutdownRequested { get; set; }
        /// <summary>
        /// The socket every reply is written to through SendTo. CloseConnection closes and disposes
        /// it but leaves the reference in place, so a later Send fails inside its own catch and is
        /// logged rather than thrown.
        /// </summary>
        private Socket? _ResponseSocket { get; set; }
        /// <summary>
        /// The destination passed to SendTo for every reply. CloseConnection sets it to null, after
        /// which no reply can reach the client.
        /// </summary>
        private EndPoint? _ResponseEndPoint { get; set; }
        private bool _TransactionInProgress { get; set; }
        #endregion

        /// <summary>
        /// This method will be called when a request is received from the client.
        /// It will handle the request and send the response back to the client.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<(string, bool)> ProcessRequestAsync(ClientServerRequest request)
        {
            // Logged before the shutdown check, so requests that are refused because of a shutdown
            // still show up in the debug log.
            _Log.LogDebug("Processing request: {request}", request.Request);

            // Checked before the dispatch switch so that no request is acted on once shutdown is
            // flagged. The client receives one explanatory reply, and the false return ends the
            // caller's loop.
            if (_ApplicationShutdownRequested)
            {
                //Send a response to the client that the application is shutting down and that no further requests will be processed.
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Application_Shutdown", Data = "The application is shutting down, no further requests will be processed." }),
                    "Response_Application_Shutdown");

                return (string.Empty, false);   //Do not loop, so it ends.
            }


            // Dispatches on the request name, compared against the GlobalVars.ClientRequests
            // constants. Any case that only breaks, and any name that matches no case, drops to
            // the final return of (empty, true). The client then receives no reply, but the caller
            // keeps reading further requests.
            switch (request.Request)
            {
                // No work and no reply here; control drops to the final return, so the connection
                // stays open.
                case GlobalVars.ClientRequests.Request_Force_Wallet_Reset:
                    

                    break;

                // Like the wallet reset case, this sends nothing and leaves the loop running
                // through the final return.
                case GlobalVars.ClientRequests.Request_Cancel_Sync_Transaction:



                    break;

                // The search query is taken from request.Data only when that value, cast to
                // string, is neither null nor empty. The cast throws if Data holds a non-string
                // object, and nothing in this case catches that exception.
                case GlobalVars.ClientRequests.Request_Sync_Base_Table:

                    // Stays empty when the client sends no query text.
                    string searchQuery = string.Empty;
                    //The request is to sync a base table, the data is the search query for the table.
                    if (!String.IsNullOrEmpty((string)request.Data))
                        searchQuery = (string)request.Data;

                    break;

                // The connect request that starts a delta sync. The outer try turns any failure in
                // parsing or in the ETag checks into a refusal reply to the client. The inner try
                // instead logs failures during data collection and sending without replying.
                // Either way the method ends at the final return with true.
                case GlobalVars.ClientRequests.Request_Initialize_Delta_Sync_Client_Connect_With_Server:

                    // Declared before the try so that both the outer and inner blocks can read the
                    // parsed request.
                    RequestDeltaSyncClientConnect requestDeltaSyncClientConnect = null;
                    string serverVersion = string.Empty;
                    string serverLocalPath = string.Empty;
                    string databaseETag = string.Empty;
                    string attachmentsSyncFolderETag = string.Empty;
                    // Starts empty and is filled by reference in GetUserSettings. It is later read
                    // to find the last member sync time, and it is also sent to the client as the
                    // reference data section of the payload.
                    List<UserSettings>? listUserSettings = new List<UserSettings>();
                    // Newtonsoft returns null for a JSON "null" body. The property read that
                    // follows would then throw, landing in the outer catch, which sends the
                    // refusal reply with the exception message. A malformed JSON body reaches the
                    // same catch directly from DeserializeObject.
                    try
                    {
                        //Client has send the initial sync request, parse it to a RequestDeltaSyncClientConnect object.
                        requestDeltaSyncClientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>((string)request.Data);

                        // With SyncAttachments set, the version and path are taken from the
                        // client's own values and both the database ETag and the files hash are
                        // compared. Otherwise they come from the server's application settings and
                        // only the ETag is compared. In both branches a mismatch is only logged as
                        // critical; processing continues into data collection.
                        if (requestDeltaSyncClientConnect.SyncAttachments)
                        {
                            // Copies the client-reported version and path instead of looking them
                            // up on the server.
                            serverVersion = requestDeltaSyncClientConnect.ClientVersion;
                            
                            serverLocalPath = requestDeltaSyncClientConnect.ClientPath;

                            //Check the file ETag, it must match with the initial from the client, otherwise the data is corrupted and the sync will fail.
                            if (databaseETag != requestDeltaSyncClientConnect.ClientETag)
                            {
                                // The log records both values side by side. No reply is sent and
                                // no exception is raised, so the sync proceeds regardless of the
                                // mismatch.
                                _Log.LogCritical("Client ETag does not match with server ETag, client ETag: {clientETag}, server ETag: {serverETag}", requestDeltaSyncClientConnect.ClientETag, databaseETag);
                            }

                            // The files hash is checked only on the attachments branch, because
                            // the non-attachment branch compares the ETag alone.
                            if (attachmentsSyncFolderETag != requestDeltaSyncClientConnect.ClientFilesHash)
                            {
                                _Log.LogCritical("Client Files Hash does not match with server Files Hash, client Files Hash: {clientFilesHash}, server Files Hash: {serverFilesHash}", requestDeltaSyncClientConnect.ClientFilesHash, attachmentsSyncFolderETag);
                            }
                        }
                        else
                        {
                            //Get the versions, should be the same, even if the ping function was used.
                            serverVersion = GlobalVars.AppSettings.ApplicationDatabaseVersion;

                            //Get the path where we have saved the database on the server.
                            string basePath = GlobalVars.AppSettings.ApplicationDatabaseForceSharePath;
                            // The server's configured share path stands in as the local path when
                            // attachments are not part of the sync.
                            serverLocalPath = basePath;

                            //Check the file ETag, it must match with the initial from the client, otherwise the data is corrupted and the sync will fail.
                            if (databaseETag != requestDeltaSyncClientConnect.ClientETag)
                            {
                                _Log.LogCritical("Client ETag does not match with server ETag, client ETag: {clientETag}, server ETag: {serverETag}", requestDeltaSyncClientConnect.ClientETag, databaseETag);
                            }
                        }

                        //Get the settings for the client.
                        Settings.GetUserSettings(App.LocalMemberDatabase.VelmenixIdentificationString, ref listUserSettings);

                        // Failures in this block are reported through GlobalVars.MessageLog,
                        // tagged with the local database identification string. The client
                        // receives no reply for them, unlike failures in the outer block, which
                        // send a refusal.
                        try
                        {
                            // Collects converted shooter records first. The Members call in each
                            // branch then appends the register entries into the same list by
                            // reference.
                            List<DataModel> listMembers = new List<DataModel>();

                            // These lists start as null and are assigned through out parameters,
                            // but only in the transaction branches that fetch tables. Under any
                            // other path they are still null when the payload switch runs.
                            List<Database.Models.Attendance> listAttendance = null;

                            List<Database.Models.Caliber> caliber = null;
                            List<Database.Models.CaliberTypes> caliberTypes = null;
                            List<Database.Models.AmmunitionCategories> ammunitionCategories = null;
                            List<Database.Models.Ammunition> ammunition = null;
                            List<Database.Models.WalletTransactionHistory> walletTransactionHistory = null;
                            List<Database.Models.SalesDataHistory> salesData = null;
                            List<Database.Models.AttendanceHistory> attendanceHistory = null;
                            List<Database.Models.Attendance> attendance = null;
                            // Receives the second out value of GetAttendanceDataForClient, which
                            // is filled alongside the attendance list.
                            int imageAttendanceID = 0;
                            List<Database.Models.AttendanceStatusType> attendanceStatus = null;
                            List<Database.Models.MemberCategories> memberCategories = null;
                            List<Database.Models.Target> target = null;
                            List<Database.Models.UserRoles> userRoles = null;
                            List<Database.Models.WeaponCategory> weaponCategory = null;
                            List<Database.Models.SytarexResults> sytarexResults = null;
                            List<Database.Models.WeaponTypes> weaponTypes = null;
                            List<Database.Models.UserTagTypes> userTagTypes = null;
                            List<Database.Models.UserTags> userTags = null;
                            List<Database.Models.Weapons> weapons = null;
                            List<Database.Models.CanteenItems> canteenItems = null;
                            List<Database.Models.IntroduceeRegister> introduceeRegister = null;
                            List<Database.Models.WeaponsHandoutHistory> weaponsHandoutHistory = null;
                            List<Database.Models.SytarexTypes> sytarexTypes = null;
                            List<Database.Models.SytarexCards> sytarexCards = null;
                            List<Database.Models.Setting> setting = null;

                            //Get the data from the client based on the request made and what it is.
                            switch (requestDeltaSyncClientConnect.ConnectionType)
                            {
                                // Only connection type 0 collects data. Types 1 and 2 break
                                // straight away, leaving the member list empty and the tables null
                                // before the payload switch runs.
                                case 0: //Member
                                    // Kept as text because the stored value is turned into a
                                    // string and then parsed back with an exact pattern before
                                    // use.
                                    string lastMemberSyncTimeString = string.Empty;
                                    // Remains DateTime.MinValue when no SYNC_LAST_MEMBER_SYNC_TIME
                                    // setting exists, so every "changed since" query in the
                                    // branches below receives the earliest possible time.
                                    DateTime lastMemberSyncTime = DateTime.MinValue;
                                    // A linear search over the user settings; only the first entry
                                    // with the matching code is used, so any later duplicates are
                                    // ignored.
                                    for (int i = 0; i < listUserSettings.Count; i++)
                                    {
                                        if (listUserSettings[i].SettingCode == "SYNC_LAST_MEMBER_SYNC_TIME")
                                        {
                                            // ParseExact requires exactly 17 digits in the layout
                                            // four-digit year, then two digits each for month,
                                            // day, hour, minute and second, then three for
                                            // milliseconds. Text in any other form throws
                                            // FormatException, which the inner catch logs, and
                                            // nothing is then sent.
                                            lastMemberSyncTimeString = listUserSettings[i].SettingDateTime.ToString();
                                            if (lastMemberSyncTimeString != string.Empty)
                                                lastMemberSyncTime = DateTime.ParseExact(lastMemberSyncTimeString, "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
                                            else
                                                lastMemberSyncTime = DateTime.ParseExact("20160101000000001", "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);

                                            // Stops the search at the first match so that the
                                            // parsed time is not overwritten.
                                            break;
                                        }
                                    }

                                    // The transaction type decides the scope of the work.
                                    // ChangedDataOnly collects members and tables changed since
                                    // the last sync, CompleteDataSync collects everything, NoData
                                    // collects nothing, and MemberData collects only changed
                                    // members.
                                    if (requestDeltaSyncClientConnect.SyncTransaction == GlobalVars.TransactionType.ChangedDataOnly)
                                    {
                                        //This sync type is intended for users that have the database saved on a network drive.

                                        List<Database.Models.ShooterDataModel> shooters = await ShooterDataModel.GetShootersCurrentAndFormerAsync(lastMemberSyncTime);

                                        // Each shooter changed since the last sync is checked for
                                        // change responses over a window reaching ten years back
                                        // from the current UTC time. Only shooters with at least
                                        // one response are re-read by PartitionKey, matched,
                                        // converted and added. Each one costs several awaited
                                        // calls in sequence.
                                        foreach (var shooter in shooters)
                                        {
                                            List<Communication.Models.MemberChangedDateResponse> memberchanges = await Communication.Models.MemberChangedDateResponse.GetAllChangedDateResponsesAsync(shooter.PartitionKey, shooter.RowKey, shooter.TaalCode, DateTime.UtcNow.AddYears(-10));

                                            if (memberchanges.Count > 0)
                                            {
                                                // Re-reads the full shooter record by PartitionKey
                                                // instead of using the list entry directly, so the
                                                // converted data comes from this second read.
                                                Database.Models.ShooterDataModel currentshooter = await Database.Models.ShooterDataModel.GetShooterBySEHMembershipNoAsync(shooter.PartitionKey);

                                                // Runs before ConvertData, so any change it makes to
                                                // the shooter object is part of what gets converted
                                                // and sent.
                                                await GenerateSearchMatch(currentshooter);

                                                // Appended before the Members register call, so
                                                // shooter records come first in the list and
                                                // register entries follow them.
                                                listMembers.Add(DataModel.ConvertData(currentshooter));
                                            }
                                        }

                                        //Members_Register
                                        Members.GetMembersChangesFromTimeForDeltaSync(App.LocalMemberDatabase.VelmenixIdentificationString, lastMemberSyncTime, ref listMembers);

                                        //All Tables with a LastModified field will be included in the sync.

                                        //Attendance
                                        Database.Models.Attendance.GetAttendanceForClient(lastMemberSyncTime, out listAttendance);
                                        
                                        //Calibers
                                        Database.Models.Caliber.GetCaliberForClient(lastMemberSyncTime, out caliber);
                                        
                                        //Caliber Types
                                        Database.Models.CaliberTypes.GetCaliberTypesForClient(lastMemberSyncTime, out caliberTypes);
                                        
                                        //Ammunition Categories
                                        Database.Models.AmmunitionCategories.GetAmmunitionCategoriesForClient(lastMemberSyncTime, out ammunitionCategories);
                                        
                                        //Ammunition
                                        Database.Models.Ammunition.GetAmmunitionForClient(lastMemberSyncTime, out ammunition);
                                        
                                        //Wallet
                                        Database.Models.WalletTransactionHistory.GetWalletTransactionHistoryForClient(lastMemberSyncTime, "Members_Wallet", out walletTransactionHistory);
                                        
                                        //Sales
                                        Database.Models.SalesDataHistory.GetSalesDataHistoryForClient(lastMemberSyncTime, out salesData);
                                        
                                        //Attendance History
                                        Database.Models.AttendanceHistory.GetAttendanceHistoryForClient(lastMemberSyncTime, out attendanceHistory);

                                        //Attendance
                                        Database.Models.Attendance.GetAttendanceDataForClient(App.LocalMemberDatabase.VelmenixIdentificationString, lastMemberSyncTime, 0, out attendance, out imageAttendanceID);

                                        //Attendance Status
                                        Database.Models.AttendanceStatusType.GetAttendanceStatusForClient(lastMemberSyncTime, out attendanceStatus);
                                        
                                        //Member Categories
                                        Database.Models.MemberCategories.GetMembersCategoriesForClient(lastMemberSyncTime, out memberCategories);
                                        
                                        //Target
                                        Database.Models.Target.GetTargetForClient(lastMemberSyncTime, out target);
                                        
                                        //User Roles
                                        Database.Models.UserRoles.GetUserRolesForClient(lastMemberSyncTime, out userRoles);
                                        
                                        //Weapon Category
                                        Database.Models.WeaponCategory.GetWeaponCategoryForClient(lastMemberSyncTime, out weaponCategory);
                                        
                                        //SYTAREX Results
                                        Database.Models.SytarexResults.GetSytarexResultsForClient(lastMemberSyncTime, out sytarexResults);
                                        
                                        //Weapon Types
                                        Database.Models.WeaponTypes.GetWeaponTypesForClient(lastMemberSyncTime, out weaponTypes);
                                        
                                        //User Tag Types
                                        Database.Models.UserTagTypes.GetUserTagTypesForClient(lastMemberSyncTime, out userTagTypes);
                                        
                                        //User Tags
                                        Database.Models.UserTags.GetUserTagsForClient(lastMemberSyncTime, out userTags);
                                        
                                        //Weapons
                                        Database.Models.Weapons.GetWeaponsForClient(lastMemberSyncTime, out weapons);
                                        
                                        //Canteen Items
                                        Database.Models.CanteenItems.GetCanteenItemsForClient(lastMemberSyncTime, out canteenItems);
                                        
                                        //Introducee Register
                                        Database.Models.IntroduceeRegister.GetIntroduceeRegisterForClient(lastMemberSyncTime, out introduceeRegister);

                                        //Settings
                                        Database.Models.Setting.GetSettingsForClient(lastMemberSyncTime, out setting);

                                        //Weapons Handout History
                                        Database.Models.WeaponsHandoutHistory.GetWeaponsHandoutHistoryForClient(lastMemberSyncTime, out weaponsHandoutHistory);

                                        //Sytarex Types
                                        Database.Models.SytarexTypes.GetSytarexTypesForClient(lastMemberSyncTime, out sytarexTypes);

                                        //Sytarex Cards
                                        Database.Models.SytarexCards.GetSytarexCardsForClient(lastMemberSyncTime, out sytarexCards);
                                    }
                                    else if (requestDeltaSyncClientConnect.SyncTransaction == GlobalVars.TransactionType.CompleteDataSync)
                                    {
                                        //This sync type is intended for users that have the database saved locally, this will transfer the complete database to the client.

                                        List<Database.Models.ShooterDataModel> shooters = await ShooterDataModel.GetShootersCurrentAndFormerAsync();

                                        // The full sync takes every current and former shooter
                                        // with no change check, then passes the earliest time to
                                        // each table fetch. Because new DateTime() equals
                                        // DateTime.MinValue, every row qualifies as changed since
                                        // that time.
                                        foreach (var shooter in shooters)
                                        {
                                            // One awaited read per shooter, so the time this loop
                                            // takes grows with the number of shooters.
                                            Database.Models.ShooterDataModel currentshooter = await Database.Models.ShooterDataModel.GetShooterBySEHMembershipNoAsync(shooter.PartitionKey);

                                            await GenerateSearchMatch(currentshooter);

                                            // Attendance data is the only fetch in this branch
                                            // that receives null instead of the earliest time.
                                            listMembers.Add(DataModel.ConvertData(currentshooter));
                                        }

                                        //Members_Register
                                        Members.GetFullMemberRegister(App.LocalMemberDatabase.VelmenixIdentificationString, ref listMembers);

                                        //All Tables with a LastModified field will be included in the sync.

                                        //Attendance
                                        Database.Models.Attendance.GetAttendanceForClient(new DateTime(), out listAttendance);
                                        
                                        //Calibers
                                        Database.Models.Caliber.GetCaliberForClient(new DateTime(), out caliber);
                                        
                                        //Caliber Types
                                        Database.Models.CaliberTypes.GetCaliberTypesForClient(new DateTime(), out caliberTypes);
                                        
                                        //Ammunition Categories
                                        Database.Models.AmmunitionCategories.GetAmmunitionCategoriesForClient(new DateTime(), out ammunitionCategories);
                                        
                                        //Ammunition
                                        Database.Models.Ammunition.GetAmmunitionForClient(new DateTime(), out ammunition);
                                        
                                        //Wallet
                                        Database.Models.WalletTransactionHistory.GetWalletTransactionHistoryForClient(new DateTime(), "Members_Wallet", out walletTransactionHistory);
                                        
                                        //Sales
                                        Database.Models.SalesDataHistory.GetSalesDataHistoryForClient(new DateTime(), out salesData);
                                        
                                        //Attendance History
                                        Database.Models.AttendanceHistory.GetAttendanceHistoryForClient(new DateTime(), out attendanceHistory);

                                        //Attendance
                                        Database.Models.Attendance.GetAttendanceDataForClient(App.LocalMemberDatabase.VelmenixIdentificationString, null, 0, out attendance, out imageAttendanceID);

                                        //Attendance Status
                                        Database.Models.AttendanceStatusType.GetAttendanceStatusForClient(new DateTime(), out attendanceStatus);
                                        
                                        //Member Categories
                                        Database.Models.MemberCategories.GetMembersCategoriesForClient(new DateTime(), out memberCategories);
                                        
                                        //Target
                                        Database.Models.Target.GetTargetForClient(new DateTime(), out target);
                                        
                                        //User Roles
                                        Database.Models.UserRoles.GetUserRolesForClient(new DateTime(), out userRoles);
                                        
                                        //Weapon Category
                                        Database.Models.WeaponCategory.GetWeaponCategoryForClient(new DateTime(), out weaponCategory);
                                        
                                        //SYTAREX Results
                                        Database.Models.SytarexResults.GetSytarexResultsForClient(new DateTime(), out sytarexResults);
                                        
                                        //Weapon Types
                                        Database.Models.WeaponTypes.GetWeaponTypesForClient(new DateTime(), out weaponTypes);
                                        
                                        //User Tag Types
                                        Database.Models.UserTagTypes.GetUserTagTypesForClient(new DateTime(), out userTagTypes);
                                        
                                        //User Tags
                                        Database.Models.UserTags.GetUserTagsForClient(new DateTime(), out userTags);
                                        
                                        //Weapons
                                        Database.Models.Weapons.GetWeaponsForClient(new DateTime(), out weapons);
                                        
                                        //Canteen Items
                                        Database.Models.CanteenItems.GetCanteenItemsForClient(new DateTime(), out canteenItems);
                                        
                                        //Introducee Register
                                        Database.Models.IntroduceeRegister.GetIntroduceeRegisterForClient(new DateTime(), out introduceeRegister);

                                        //Settings
                                        Database.Models.Setting.GetSettingsForClient(new DateTime(), out setting);

                                        //Weapons Handout History
                                        Database.Models.WeaponsHandoutHistory.GetWeaponsHandoutHistoryForClient(new DateTime(), out weaponsHandoutHistory);

                                        //Sytarex Types
                                        Database.Models.SytarexTypes.GetSytarexTypesForClient(new DateTime(), out sytarexTypes);

                                        //Sytarex Cards
                                        Database.Models.SytarexCards.GetSytarexCardsForClient(new DateTime(), out sytarexCards);
                                    }
                                    else if (requestDeltaSyncClientConnect.SyncTransaction == GlobalVars.TransactionType.NoData)
                                    {
                                        
                                    }
                                    else if (requestDeltaSyncClientConnect.SyncTransaction == GlobalVars.TransactionType.MemberData)
                                    {
                                        //This sync type is for sending only member data.

                                        List<Database.Models.ShooterDataModel> shooters = await ShooterDataModel.GetShootersCurrentAndFormerAsync(lastMemberSyncTime);

                                        // Same change filter as the changed-data branch, but no
                                        // table lists are fetched here. Those lists therefore stay
                                        // null for this transaction type.
                                        foreach (var shooter in shooters)
                                        {
                                            List<Communication.Models.MemberChangedDateResponse> memberchanges = await Communication.Models.MemberChangedDateResponse.GetAllChangedDateResponsesAsync(shooter.PartitionKey, shooter.RowKey, shooter.TaalCode, DateTime.UtcNow.AddYears(-10));

                                            if (memberchanges.Count > 0)
                                            {
                                                Database.Models.ShooterDataModel currentshooter = await Database.Models.ShooterDataModel.GetShooterBySEHMembershipNoAsync(shooter.PartitionKey);

                                                await GenerateSearchMatch(currentshooter);

                                                // Shooter records are added first, as in the other
                                                // branches, before the register entries are
                                                // appended.
                                                listMembers.Add(DataModel.ConvertData(currentshooter));
                                            }
                                        }

                                        //Members_Register
                                        Members.GetMembersChangesFromTimeForDeltaSync(string.Empty, lastMemberSyncTime, ref listMembers);
                                    }
                                    // Leaves the connection type switch; the payload switch below
                                    // runs for every connection type.
                                    break;
                                // Breaks without collecting anything. The payload switch still
                                // runs with the empty member list and the null tables.
                                case 1: //Introducee
                                    break;
                                // Same as the introducee case: nothing is collected before the
                                // payload switch.
                                case 2: //Visitor
                                    break;
                            }

                            // Filled only on the changed-data, non-socket path. On every other
                            // path it is created but never sent.
                            JsonObject jsonObject = new JsonObject();

                            // Switches on the same transaction type as the collection above. Only
                            // ChangedDataOnly produces a reply, so data collected for
                            // CompleteDataSync or MemberData is not sent from this method.
                            switch (requestDeltaSyncClientConnect.SyncTransaction)
                            {
                                case GlobalVars.TransactionType.ChangedDataOnly:
                                    //No Server Connection.
                                    GlobalVars.TransferType transferType = (GlobalVars.TransferType)GlobalVars.AppSettings.ApplicationTransferType;
                                    // When the configured transfer type is the file transfer
                                    // socket, nothing is added or sent, even though the data has
                                    // already been collected.
                                    if (transferType == GlobalVars.TransferType.FileTransferSocket)
                                    {
                                    }
                                    else //There is a network connection using a cable, WiFi or the internet.
                                    {
                                        // Start time in ticks, used for the debug timing written
                                        // after the send.
                                        long dateTimeBackupStart = DateTime.Now.Ticks;

                                        //Add the internal transfer data and metadata structure and array
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebBasisAdministratieData.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(listMembers));
                                        // The user settings list read earlier is sent under the
                                        // reference data key, alongside the member data.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebBasispReferenceData.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(listUserSettings));
                                        // Holds the list from GetAttendanceForClient. The list
                                        // from GetAttendanceDataForClient goes under the separate
                                        // attendance data key further down.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAttendance.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(listAttendance));
                                        
                                        // Each table list goes under its own content key. A null
                                        // list becomes a JSON null value instead of an empty
                                        // array.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebCaliber.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(caliber));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebCaliberTypes.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(caliberTypes));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAmmunitionCategories.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(ammunitionCategories));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAmmunition.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(ammunition));
                                        // The wallet history was fetched with its own table name
                                        // argument, and it is sent under the members wallet key.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebMembersWallet.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(walletTransactionHistory));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebSalesData.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(salesData));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAttendanceHistory.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(attendanceHistory));
                                        // Second attendance section, built from the data fetched
                                        // with the local database identification string.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAttendanceData.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(attendance));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebAttendanceStatus.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(attendanceStatus));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebMemberCategories.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(memberCategories));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebTarget.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(target));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebUserRoles.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(userRoles));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebWeaponCategory.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(weaponCategory));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebSytarexResults.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(sytarexResults));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebWeaponTypes.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(weaponTypes));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebUserTagTypes.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(userTagTypes));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebUserTags.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(userTags));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebWeapons.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(weapons));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebIntroduceeRegister.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(introduceeRegister));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebWeaponsHandoutHistory.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(weaponsHandoutHistory));
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebSytarexTypes.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(sytarexTypes));
                                        // This is the last section added; the object is then
                                        // serialized in one piece.
                                        jsonObject.Add(GlobalVars.InternalTransferContent.WebSytarexCards.ToString(), System.Text.Json.JsonSerializer.SerializeToNode(sytarexCards));

                                        // The whole payload is serialized to a single string and
                                        // handed to Send in one call. Send only logs on failure,
                                        // so a lost payload does not change the flow here.
                                        Send(jsonObject.ToJsonString(), GlobalVars.ServerResponses.Response_Client_Connection_Established_For_Delta_Sync);
                                        
                                        // Integer division truncates to whole seconds. For
                                        // example, 25,000,000 elapsed ticks divided by 10,000,000
                                        // ticks per second prints 2.
                                        Debug.WriteLine("SYNC " + (DateTime.Now.Ticks - dateTimeBackupStart) / TimeSpan.TicksPerSecond);
                                    }
                                    break;
                                // No reply is produced for a complete sync from this switch.
                                case GlobalVars.TransactionType.CompleteDataSync:

                                    break;
                                // NoData collects nothing above and sends nothing here, so the
                                // client receives no reply to its connect request.
                                case GlobalVars.TransactionType.NoData:

                                    break;
                                // The member list gathered above is not sent from this case.
                                case GlobalVars.TransactionType.MemberData:

                                    break;
                                // Transaction types not listed here also send nothing.
                                default:
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // Only the message text is logged, not the stack trace. The client is
                            // not told about the failure.
                            GlobalVars.MessageLog(DebugLogging.LogType.Error, e.Message, App.LocalMemberDatabase.VelmenixIdentificationString);
                        }
                    }
                    catch (Exception e)
                    {
                        //Non standard #1 sync request received from client, send response that no connection will be made.
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Client_Refused_Force_To_Re_Sync", Data = e.Message }),
                            GlobalVars.ServerResponses.Response_Client_Refused_Force_To_Re_Sync);
                    }
                    // Reached on both success and failure of the connect request, so the method
                    // still returns true and the caller keeps the connection open.
                    break;

                //Handle all other requests received from the client and provide a response after processing.
                case GlobalVars.ClientRequests.Request_Client_Wants_To_Synchronize:



                    // Sends nothing and keeps the loop going through the final return.
                    break;

                // The only request, besides shutdown, that ends the loop. The completion reply is
                // sent before the connection is closed, so the order of Send, then the pause, then
                // CloseConnection must be kept.
                case GlobalVars.ClientRequests.Request_Client_Done_With_Synchronizing:
                    //The client has finished the synchronization process, respond that the connection will be terminated.
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Client_Done_With_Synchronizing", Data = "Sync complete, connection will be closed." }),
                                                GlobalVars.ServerResponses.ServerIndicationSyncComplete);

                    //Wait some time
                    Thread.Sleep(50);
                    //Close the network connection
                    CloseConnection();
                    //End the loop
                    return (string.Empty, false);

                // This case and the cases down to the end of the switch only break. Each one
                // leaves the client without a reply and returns true.
                case GlobalVars.ClientRequests.Request_Login_Credentials:


                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Delta_Sync_Server_Update_Files_Password:



                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Force_Single_VelmeNixID_Values:

                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Read_Member_Record_By_VelmenixID:



                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Read_Reference_Data_Based_On_Category_And_SubCategory:
                    





                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Write_Member_Data_To_Member_Register:
                    
                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Write_Version_Information_Data_To_Version_Information:



                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Write_Reference_Data_Based_On_Category_And_SubCategory:



                    break;

                // Sends nothing; control drops to the final return.
                case GlobalVars.ClientRequests.Request_Force_Delta_Sync_On_LatestLastModfif:



                    break;





                // The last listed request. Like the cases above it, it answers nothing and keeps
                // the connection in the loop.
                case GlobalVars.ClientRequests.Request_Read_Membership_Information_For_WEB:

                    


                    break;



            }
            // Default outcome for every request that neither hits the shutdown check nor the done
            // request. The true value tells the caller to keep reading.
            return (string.Empty, true);
        }

        /// <summary>
        /// Encodes the message as UTF-8 and writes it to the stored endpoint in one SendTo call.
        /// Any exception, including those raised once CloseConnection has cleared the endpoint or
        /// closed the socket, is caught and logged as critical and never rethrown. Callers
        /// therefore cannot tell whether a reply arrived.
        /// </summary>
        public void Send(string message, string responseType)
        {
            try
            {
                // The byte count can exceed the character count, because non-ASCII characters take
                // two to four bytes each in UTF-8.
                byte[] buffer = Encoding.UTF8.GetBytes(message);
                // Sends to the stored endpoint. After CloseConnection has cleared it, this call
                // fails and the failure is handled by the catch below.
                _ResponseSocket.SendTo(buffer, _ResponseEndPoint);
            }
            catch(Exception e)
            {
                _Log.LogCritical("Failed to send message: {e}", e.ToString());
            }
        }

        /// <summary>
        /// Clears the endpoint first, then closes and disposes the socket. Because the endpoint is
        /// cleared before Close runs, it stays cleared even if closing throws. Failures are logged,
        /// not rethrown, so ProcessRequestAsync still returns false after calling this.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                _Log.LogInformation("Connection closed");
                
                // After this, every later Send ends in its catch block, because SendTo has no
                // destination.
                _ResponseEndPoint = null;

                // Close followed by Dispose. The field keeps pointing at the closed socket, so any
                // later use of it fails.
                _ResponseSocket.Close();
                _ResponseSocket.Dispose();
            }
            catch(Exception e)
            {
                // The full exception text goes to the critical log. The caller continues as if the
                // connection had closed normally.
                _Log.LogCritical("Failed to close connection: {e}", e.ToString());
            }

        }
    }
}
