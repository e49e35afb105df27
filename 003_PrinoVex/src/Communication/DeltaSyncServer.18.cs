/*
 * Sends one synchronisation round for a single passport ID and card, in three stages. First, each
 * visible stored setting is sent, except the "DeviceIdentifier" entry, which is handled locally.
 * Next, either one member's profile is requested, or the list of changed members is fetched and
 * each of them is requested. Then 24 local tables are sent. They are sent in full with a default
 * date when no visible setting was found; otherwise each table goes with its own stored mark, and
 * that mark is saved again when the send returns true. Finally the caller's sendTime is saved as
 * the "SyncShootersAt" setting, and any exception is logged and swallowed.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Holds no state besides the logger and the database service, so all per-call data (passport
    /// ID, card, flags, times) arrives as method arguments and nothing carries over between calls
    /// except what is written through the database service.
    /// </summary>
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Logger handed to every request object this class builds, so request-level messages land
        /// in the same log as the "[Synchronize ...]" lines written here.
        /// </summary>
        private ILogger _Log;
        /// <summary>
        /// Shared database service; it supplies the settings list, the stored per-table marks
        /// through its Setting indexer, every table's local rows, and the SimulatedDataStream value
        /// passed unchanged to every request sent here.
        /// </summary>
        private LocalDatabaseService _DBcontext;
        /// <summary>
        /// Stores both dependencies without checks; a null logger fails at the first log call,
        /// which sits outside the try block, so that exception reaches the caller.
        /// </summary>
        public DeltaSyncServer(LocalDatabaseService DBcontext, ILogger logger)
        {
            _Log = logger;
            _DBcontext = DBcontext;

        }
        /// <summary>
        /// Of the parameters, identifyToDate and AlsoCheckAgeRange are used only when ShooterId is
        /// zero or negative. sendTime is used only for the final "SyncShootersAt" setting, and
        /// passportID and sytarexCard go on every request sent. ShooterId defaults to 0, so calls
        /// that omit it take the changed-members path.
        /// </summary>
        public async Task SendGetUpdateShooterData(string passportID, SytarexCards sytarexCard, bool identifyToDate, bool AlsoCheckAgeRange, DateTime sendTime, int ShooterId = 0)
        {
            // This log call and the construction of DataRequest run before the try block, so an
            // exception thrown here is not caught below and propagates to the caller.
            _Log.LogInformation("[Synchronize Member] > Request Master file for shooter {passportID}, into app with assigned Member ID = {ShooterId}", passportID, ShooterId);
            // DataRequest is never sent by this method; of its fields only DefineDate is read
            // later, as the date for each changed-member request.
            RequestDeltaSyncClientConnect DataRequest = new RequestDeltaSyncClientConnect();
            DataRequest.DeviceIdentifier = "All";
            // DefineDate is left at default(DateTime), so every per-member request in the
            // changed-members loop goes out with that default date rather than a stored mark.
            DataRequest.DefineDate = default;
            DataRequest.DevicePassportID = passportID;
            // From here on, any exception ends the whole round: the remaining table blocks and the
            // final "SyncShootersAt" save are skipped, and the catch block below logs it.
            try
            {

                // Becomes true as soon as one visible setting exists, and that alone decides,
                // further down, between the full resend of every table and the incremental,
                // mark-based branch.
                bool TablesConnectsSendOnce = false;
                // Settings are read once per call; entries with IsVisible false are neither sent
                // nor counted toward the flag, so an empty list and an all-hidden list behave the
                // same way.
                List<Setting> listSettings = await _DBcontext.GetSettingAsync();
                foreach (var setting in listSettings.Where(p => p.IsVisible))
                {
                    // Set before the switch, so a visible "DeviceIdentifier" entry counts too.
                    // Example: visible settings "DeviceIdentifier" and one other give the flag
                    // true, one HTTP request, then the incremental branch. Only hidden settings
                    // give no requests and the full branch.
                    TablesConnectsSendOnce = true;
                    var req = new SettingsRequest();
                    // Settings always go with the fixed date 2000-01-01 rather than a stored mark,
                    // so each visible setting is sent in the same way on every call.
                    req.DateTime = new DateTime(2000, 01, 01);
                    req.PassportID = passportID;
                    req.SytarexCard = sytarexCard;
                    var dat = new SettingsResponse() { Setting = setting };
                    // Only the exact ClientGUID "DeviceIdentifier" is handled locally; every other
                    // key, including unknown ones, falls to the default case and is sent.
                    switch (setting.ClientGUID)
                    {
                        case "DeviceIdentifier":
                            // For this entry the description is copied into the response model's
                            // MenuShipTitle and no HTTP request is made.
                            dat.MenuShipTitle = setting.Description;
                            break;
                        default:
                            // -9999 is passed where the member requests below pass a shooter ID.
                            // The returned value is not checked, so a setting whose send fails
                            // neither stops the loop nor changes the branch chosen later.
                            await req.SendHttpRequest(-9999, setting, dat, _DBcontext.SimulatedDataStream, _Log);
                            break;
                    }
                }

                // A positive ShooterId asks for that one member only. Zero or a negative value
                // asks the other side for the list of changed members instead. Example: ShooterId
                // 42 sends a single profile request for 42; ShooterId 0 runs the change query.
                if (ShooterId > 0)
                {
                    var ShooterProfile = new ShooterDataRequest();
                    ShooterProfile.PassportID = passportID;
                    ShooterProfile.SytarexCard = sytarexCard;
                    ShooterProfile.DateTime = new DateTime(2000, 01, 01);
                    // RequestCurrent is true only on this single-member path; the per-member
                    // requests built from the change list set it to false.
                    ShooterProfile.RequestCurrent = true;
                    var dat = new ShooterDataModel() { ShooterID = ShooterId };
                    // The shooter ID is passed both as the first argument and inside the model.
                    // The result is not checked, so the "Done Update" line is logged whatever the
                    // request returned.
                    await ShooterProfile.SendHttpRequest(ShooterId, dat, _DBcontext.SimulatedDataStream, _Log);
                    _Log.LogInformation("[Synchronize Member] > Done Update Member ID = {ShooterId}", ShooterId);
                }
                else
                {
                    // Query for changed members; its two flags come straight from the caller, and
                    // its date is the default value, not a stored mark.
                    ShooterChange shooterChangesRequest = new ShooterChange();
                    shooterChangesRequest.SytarexCard = sytarexCard;
                    shooterChangesRequest.PassportID = passportID;
                    shooterChangesRequest.AlsoCheckAgeRange = AlsoCheckAgeRange;
                    shooterChangesRequest.DateTime = default;
                    shooterChangesRequest.IdentifyToDate = identifyToDate;
                    // Starts empty; SendRequest adds the changed members to this list, and the
                    // loop below walks it.
                    var AllShooterChanges = new List<MemberChangedDateResponse>();
                    // When SendRequest returns false, no per-member requests are made and nothing
                    // is logged. The method still goes on to the tables and still saves
                    // "SyncShootersAt" at the end.
                    if (await shooterChangesRequest.SendRequest(AllShooterChanges, _Log, _DBcontext.SimulatedDataStream))
                    {
                        _Log.LogInformation("[Synchronize Member] > Create/Update {AllShooterChanges.Count} Members", AllShooterChanges.Count);
                        // Example: a change list with IDs 5, 9 and 12 logs "Create/Update 3
                        // Members" and then sends three requests one after another, each awaited
                        // before the next begins. An empty list logs a count of 0 and sends none.
                        foreach (var ShooterChange in AllShooterChanges)
                        {
                            var req = new ShooterDataRequest();
                            req.PassportID = passportID;
                            req.SytarexCard = sytarexCard;
                            // This is DataRequest.DefineDate, left at default above; changing that
                            // assignment changes the date of every per-member request in this
                            // loop.
                            req.DateTime = DataRequest.DefineDate;
                            req.RequestCurrent = false;
                            var dat = new ShooterDataModel() { ShooterID = ShooterChange.ID };
                            // The return value is ignored, so one member failing does not stop the
                            // rest, and the "Done Master tables" line below is logged regardless.
                            await req.SendHttpRequest(ShooterChange.ID, dat, _DBcontext.SimulatedDataStream, _Log);
                        }
                        _Log.LogInformation("[Synchronize Member] > Done Master tables update for Member {passportID}", passportID);
                    }
                }
                // The flag reflects settings only, not whether any per-table marks exist. A round
                // with no visible settings resends every table with a default date, and any other
                // round uses the stored marks. Both branches handle the same 24 tables in the same
                // order, so a table added to one branch needs a matching block in the other.
                if (TablesConnectsSendOnce == false)
                {
                    {
                        // Each table gets its own brace block so that req and addThese can be
                        // reused as names; the blocks run strictly one after another.
                        _Log.LogInformation("[Synchronize Tables Anew] Request Attendance Status Type");
                        var req = new TablesConnectRequest<AttendanceStatusType>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The default date is passed, and the boolean result is discarded in this
                        // branch. Nothing here writes the per-table "Sync…" marks, so the
                        // incremental branch never reads a mark written by this branch.
                        req.DateTime = default;
                        // The table's local rows are loaded first and then handed to the request,
                        // so the request object holds the whole table for the duration of the
                        // send.
                        var addThese = await _DBcontext.GetAttendanceStatusTypeAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request Caliber");
                        var req = new TablesConnectRequest<Caliber>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // Caliber and CaliberTypes are separate tables, each with its own getter
                        // and block, sent one after the other.
                        var addThese = await _DBcontext.GetCaliberAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                   {
                        _Log.LogInformation("[Synchronize Tables Anew] Request CaliberTypes");
                        var req = new TablesConnectRequest<CaliberTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetCaliberTypesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request AmmunitionCategories");
                        var req = new TablesConnectRequest<AmmunitionCategories>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetAmmunitionCategoriesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }

                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request Ammunition");
                        var req = new TablesConnectRequest<Ammunition>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // Ammunition follows AmmunitionCategories in this branch, matching the
                        // order used in the incremental branch below.
                        var addThese = await _DBcontext.GetAmmunitionAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request WalletTransactionHistory");
                        var req = new TablesConnectRequest<WalletTransactionHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // History tables such as this one are sent in full here, with every local
                        // row loaded into memory by the getter.
                        var addThese = await _DBcontext.GetWalletTransactionHistoryAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request SalesDataHistory");
                        var req = new TablesConnectRequest<SalesDataHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetSalesDataHistoryAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request AttendanceHistory");
                        var req = new TablesConnectRequest<AttendanceHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetAttendanceHistoryAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request Attendance");
                        var req = new TablesConnectRequest<Attendance>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // Attendance is sent after AttendanceHistory, as a separate table with its
                        // own getter.
                        var addThese = await _DBcontext.GetAttendanceAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                   }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request MemberCategories");
                        var req = new TablesConnectRequest<MemberCategories>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetMemberCategoriesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request Target");
                        var req = new TablesConnectRequest<Target>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetTargetAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request UserRoles");
                        var req = new TablesConnectRequest<UserRoles>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // The getter's name does not follow the type name here: UserRoles rows
                        // come from GetRolesAsync.
                        var addThese = await _DBcontext.GetRolesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                   {
                        _Log.LogInformation("[Synchronize Tables Anew] Request WeaponCategory");
                        var req = new TablesConnectRequest<WeaponCategory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetWeaponCategoryAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request SytarexResults");
                        var req = new TablesConnectRequest<SytarexResults>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // Each block logs its table name before loading, so after an exception the
                        // last "Request …" line in the log shows which table the round stopped on.
                        var addThese = await _DBcontext.GetSytarexResultsAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request WeaponTypes");
                        var req = new TablesConnectRequest<WeaponTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetWeaponTypesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request UserTagTypes");
                        var req = new TablesConnectRequest<UserTagTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetUserTagTypesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request UserTags");
                        var req = new TablesConnectRequest<UserTags>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetUserTagsAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request Weapons");
                        var req = new TablesConnectRequest<Weapons>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // Weapons is sent after both WeaponCategory and WeaponTypes in this
                        // branch.
                        var addThese = await _DBcontext.GetWeaponsAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request CanteenItems");
                        var req = new TablesConnectRequest<CanteenItems>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetCanteenItemsAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request IntroduceeRegister");
                        var req = new TablesConnectRequest<IntroduceeRegister>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetIntroduceeRegisterAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request WeaponsHandoutHistory");
                        var req = new TablesConnectRequest<WeaponsHandoutHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetWeaponsHandoutHistoryAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request SytarexTypes");
                        var req = new TablesConnectRequest<SytarexTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetSytarexTypesAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                       _Log.LogInformation("[Synchronize Tables Anew] Request SytarexCards");
                        var req = new TablesConnectRequest<SytarexCards>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        // The full card table is loaded and sent here, with the card passed in by
                        // the caller also set on the request.
                        var addThese = await _DBcontext.GetSytarexCardsAsync();
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    {
                        _Log.LogInformation("[Synchronize Tables Anew] Request UserSettings");
                        var req = new TablesConnectRequest<UserSettings>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = default;
                        var addThese = await _DBcontext.GetUserSettingsAsync();
                        // UserSettings is the last of the 24 tables in this branch.
                        await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log);
                    }
                    // Logged once the last block has returned, even if some sends returned false,
                    // because this branch does not check the results.
                    _Log.LogInformation("[Synchronize Tables Anew] Update All Tables Done");
                }
                else
                {
                    // This header is the only log line in the incremental branch; unlike the full
                    // branch, no per-table lines are written, so the log does not show which table
                    // is in progress.
                    _Log.LogInformation("[Synchronize Tables Update]");
                    {
                        var req = new TablesConnectRequest<AttendanceStatusType>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The stored mark is read under the key "Sync" plus the table type name,
                        // and the same key is used when saving below. The two strings must stay
                        // identical, or the table reads one mark and writes another.
                        req.DateTime = _DBcontext.Setting["SyncAttendanceStatusType"];
                        var addThese = await _DBcontext.GetAttendanceStatusTypeAsync();
                        // Only a true result saves a new mark. On false nothing is written, so the
                        // next round sends the same stored mark again.
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            // Each mark is stored as a Setting keyed by ClientGUID, with the mark
                            // in Description and Value fixed at "true"; the "SyncShootersAt" entry
                            // at the end uses the same shape.
                            var SyncAttendanceStatusType = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncAttendanceStatusType"
                            };
                            // Example: if "SyncAttendanceStatusType" holds mark M, the request
                            // goes with M. When it returns true, a Setting with that key is saved,
                            // holding req.DateTime as it stands after the call. On false, M stays
                            // in place.
                            await _DBcontext.SaveSettingAsync(SyncAttendanceStatusType);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<Caliber>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Same read, send and save-on-true sequence, for the Caliber table under
                        // the key "SyncCaliber".
                        req.DateTime = _DBcontext.Setting["SyncCaliber"];
                        var addThese = await _DBcontext.GetCaliberAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncCaliber = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncCaliber"
                            };
                            await _DBcontext.SaveSettingAsync(SyncCaliber);
                        }
                    }

                   {
                        var req = new TablesConnectRequest<CaliberTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // CaliberTypes keeps a mark separate from Caliber, so one of them can move
                        // ahead while the other stays put after a false result.
                        req.DateTime = _DBcontext.Setting["SyncCaliberTypes"];
                        var addThese = await _DBcontext.GetCaliberTypesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncCaliberTypes = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncCaliberTypes"
                            };
                            await _DBcontext.SaveSettingAsync(SyncCaliberTypes);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<AmmunitionCategories>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // "SyncAmmunitionCategories" and "SyncAmmunition" below are distinct keys,
                        // so the two tables advance independently.
                        req.DateTime = _DBcontext.Setting["SyncAmmunitionCategories"];
                        var addThese = await _DBcontext.GetAmmunitionCategoriesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncAmmunitionCategories = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncAmmunitionCategories"
                            };
                            await _DBcontext.SaveSettingAsync(SyncAmmunitionCategories);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<Ammunition>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // A false result here leaves only the Ammunition mark unchanged; the
                        // following blocks still run and may save their own marks.
                        req.DateTime = _DBcontext.Setting["SyncAmmunition"];
                        var addThese = await _DBcontext.GetAmmunitionAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncAmmunition = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncAmmunition"
                            };
                            await _DBcontext.SaveSettingAsync(SyncAmmunition);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<WalletTransactionHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Wallet transactions follow the same per-table mark rule: the mark is
                        // read, the table is sent with it, and it is saved again only on a true
                        // result.
                        req.DateTime = _DBcontext.Setting["SyncWalletTransactionHistory"];
                        var addThese = await _DBcontext.GetWalletTransactionHistoryAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncWalletTransactionHistory = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncWalletTransactionHistory"
                            };
                            await _DBcontext.SaveSettingAsync(SyncWalletTransactionHistory);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<SalesDataHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Sales history uses the key "SyncSalesDataHistory" for both the read and
                        // the save.
                        req.DateTime = _DBcontext.Setting["SyncSalesDataHistory"];
                        var addThese = await _DBcontext.GetSalesDataHistoryAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncSalesDataHistory = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncSalesDataHistory"
                            };
                            await _DBcontext.SaveSettingAsync(SyncSalesDataHistory);
                        }
                    }
                    {
                        // Same pattern for "SyncAttendanceHistory". This mark is taken from
                        // req.DateTime, like the Attendance block just below.
                        var req = new TablesConnectRequest<AttendanceHistory>();
                        // The card and passport ID are the same values used by every other request
                        // in this method.
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        req.DateTime = _DBcontext.Setting["SyncAttendanceHistory"];
                        var addThese = await _DBcontext.GetAttendanceHistoryAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncAttendanceHistory = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncAttendanceHistory"
                            };
                            await _DBcontext.SaveSettingAsync(SyncAttendanceHistory);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<Attendance>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The mark read here is under "SyncAttendance", separate from the
                        // "SyncAttendanceHistory" key used in the block above.
                        req.DateTime = _DBcontext.Setting["SyncAttendance"];
                       var addThese = await _DBcontext.GetAttendanceAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            // Like every other table, the Attendance mark is taken from
                            // req.DateTime after the request returned.
                            var attendanceSyncAt = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncAttendance"
                            };
                            await _DBcontext.SaveSettingAsync(attendanceSyncAt);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<MemberCategories>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // MemberCategories is synchronised here as a table, independent of the
                        // member requests made earlier in this call.
                        req.DateTime = _DBcontext.Setting["SyncMemberCategories"];
                        var addThese = await _DBcontext.GetMemberCategoriesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncMemberCategories = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncMemberCategories"
                            };
                            await _DBcontext.SaveSettingAsync(SyncMemberCategories);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<Target>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Target rows are loaded from the local database before the request is
                        // sent, as in every other block.
                        req.DateTime = _DBcontext.Setting["SyncTarget"];
                        var addThese = await _DBcontext.GetTargetAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncTarget = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncTarget"
                            };
                            await _DBcontext.SaveSettingAsync(SyncTarget);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<UserRoles>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // As in the full branch, UserRoles rows come from GetRolesAsync, while the
                        // key still follows the type name, "SyncUserRoles".
                        req.DateTime = _DBcontext.Setting["SyncUserRoles"];
                        var addThese = await _DBcontext.GetRolesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncUserRoles = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncUserRoles"
                            };
                            await _DBcontext.SaveSettingAsync(SyncUserRoles);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<WeaponCategory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // WeaponCategory, WeaponTypes and Weapons each keep their own mark key, so
                        // each can advance on its own.
                        req.DateTime = _DBcontext.Setting["SyncWeaponCategory"];
                        var addThese = await _DBcontext.GetWeaponCategoryAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncWeaponCategory = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncWeaponCategory"
                            };
                            await _DBcontext.SaveSettingAsync(SyncWeaponCategory);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<SytarexResults>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // SytarexResults keeps its own mark under "SyncSytarexResults".
                        req.DateTime = _DBcontext.Setting["SyncSytarexResults"];
                        var addThese = await _DBcontext.GetSytarexResultsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncSytarexResults = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncSytarexResults"
                            };
                            await _DBcontext.SaveSettingAsync(SyncSytarexResults);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<WeaponTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Same per-table pattern, for WeaponTypes under "SyncWeaponTypes".
                        req.DateTime = _DBcontext.Setting["SyncWeaponTypes"];
                        var addThese = await _DBcontext.GetWeaponTypesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncWeaponTypes = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncWeaponTypes"
                            };
                            await _DBcontext.SaveSettingAsync(SyncWeaponTypes);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<UserTagTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // UserTagTypes and UserTags below are separate tables with separate mark
                        // keys, sent in that order in both branches.
                        req.DateTime = _DBcontext.Setting["SyncUserTagTypes"];
                        var addThese = await _DBcontext.GetUserTagTypesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncUserTagTypes = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncUserTagTypes"
                            };
                            await _DBcontext.SaveSettingAsync(SyncUserTagTypes);
                        }
                    }
                     {
                        var req = new TablesConnectRequest<UserTags>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The "SyncUserTags" mark is rewritten only when this request returns
                        // true.
                        req.DateTime = _DBcontext.Setting["SyncUserTags"];
                        var addThese = await _DBcontext.GetUserTagsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncUserTags = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncUserTags"
                            };
                            await _DBcontext.SaveSettingAsync(SyncUserTags);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<Weapons>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // Weapons is sent after WeaponCategory and WeaponTypes here as well,
                        // keeping both branches in the same order.
                        req.DateTime = _DBcontext.Setting["SyncWeapons"];
                        var addThese = await _DBcontext.GetWeaponsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncWeapons = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncWeapons"
                            };
                            await _DBcontext.SaveSettingAsync(SyncWeapons);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<CanteenItems>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // CanteenItems uses the key "SyncCanteenItems" for both the read and the
                        // save.
                        req.DateTime = _DBcontext.Setting["SyncCanteenItems"];
                        var addThese = await _DBcontext.GetCanteenItemsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncCanteenItems = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncCanteenItems"
                            };
                            await _DBcontext.SaveSettingAsync(SyncCanteenItems);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<IntroduceeRegister>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // IntroduceeRegister follows the same mark rule as the other tables.
                        req.DateTime = _DBcontext.Setting["SyncIntroduceeRegister"];
                        var addThese = await _DBcontext.GetIntroduceeRegisterAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncIntroduceeRegister = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncIntroduceeRegister"
                            };
                            await _DBcontext.SaveSettingAsync(SyncIntroduceeRegister);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<WeaponsHandoutHistory>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The handout history mark is stored under "SyncWeaponsHandoutHistory".
                        req.DateTime = _DBcontext.Setting["SyncWeaponsHandoutHistory"];
                        var addThese = await _DBcontext.GetWeaponsHandoutHistoryAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncWeaponsHandoutHistory = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncWeaponsHandoutHistory"
                            };
                            await _DBcontext.SaveSettingAsync(SyncWeaponsHandoutHistory);
                        }
                    }

                    {
                        var req = new TablesConnectRequest<SytarexTypes>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // SytarexTypes is sent before SytarexCards in both branches.
                        req.DateTime = _DBcontext.Setting["SyncSytarexTypes"];
                        var addThese = await _DBcontext.GetSytarexTypesAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncSytarexTypes = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncSytarexTypes"
                            };
                            await _DBcontext.SaveSettingAsync(SyncSytarexTypes);
                        }
                    }
                   {
                        // SytarexCards is synchronised as a table here, in addition to the single
                        // sytarexCard instance passed with every request.
                        var req = new TablesConnectRequest<SytarexCards>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // The stored card-table mark is read under "SyncSytarexCards" and is
                        // written back only on a true result.
                        req.DateTime = _DBcontext.Setting["SyncSytarexCards"];
                        var addThese = await _DBcontext.GetSytarexCardsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncSytarexCards = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncSytarexCards"
                            };
                            await _DBcontext.SaveSettingAsync(SyncSytarexCards);
                        }
                    }
                    {
                        var req = new TablesConnectRequest<UserSettings>();
                        req.SytarexCard = sytarexCard;
                        req.PassportID = passportID;
                        // UserSettings is the last table block in this branch as well; after it,
                        // control falls through to the shared "SyncShootersAt" save.
                        req.DateTime = _DBcontext.Setting["SyncUserSettings"];
                        var addThese = await _DBcontext.GetUserSettingsAsync();
                        if (await req.SendHttpRequest(addThese, _DBcontext.SimulatedDataStream, _Log))
                        {
                            var SyncUserSettings = new Setting()
                            {
                                Description = req.DateTime,
                                Value = "true",
                                ClientGUID = "SyncUserSettings"
                            };
                            await _DBcontext.SaveSettingAsync(SyncUserSettings);
                        }
                    }
                }
                // Runs after either branch, whatever the member and table requests returned; only
                // an exception skips it. The time saved is the caller's sendTime, converted with
                // ToDatabaseString, not the time this method finishes.
                var SyncMemberAt = new Setting()
                {
                    Description = sendTime.ToDatabaseString(),
                    Value = "true",
                    ClientGUID = "SyncShootersAt"
                };
                // This save happens last, so the "SyncShootersAt" entry is written only after
                // every table block has completed without throwing.
                await _DBcontext.SaveSettingAsync(SyncMemberAt);
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message and then swallowed. The returned
                // Task completes normally, so a caller cannot tell a failed round from a finished
                // one without checking the log.
                _Log.LogError(ex, "");
                // Signals a breakpoint to the debugger from inside the catch, after the error has
                // been logged; the method then returns without rethrowing.
                Debugger.Break();
            }
        }
    }
}
