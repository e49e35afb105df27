/*
 * Answers a client's delta-sync connect request by sending back each kind of record the server has
 * changed since that client last synced. The request payload is turned into a
 * RequestDeltaSyncClientConnect whose last_synced_date bounds every database query. Each record
 * kind is then queried from _database in a fixed order, serialized with
 * StringHelper.VirtualizeObject, and sent through _Client.SendData under its own "delta_" message
 * name to the connection that asked. Every query has its own try block, so a failing table does
 * not stop the rest. Member change dates are built from the member history result, so they must
 * come after it.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using EASendMail;
using System.Net.Sockets;

namespace PrinoVex.Communication;

partial class DeltaSyncServer
{
    /// <summary>
    /// Because this is async void, callers cannot await it or observe its exceptions; it hands
    /// control back at the first await, and the messages go out one by one as each query finishes.
    /// Request names other than the one checked below match neither branch, so nothing is sent.
    /// </summary>
    private async void Async_ClientHandleData(ClientServerRequest request)
    {
        // A request with no name ends handling at once, and the client gets no reply.
        if (request.Request == null)
        {
            return;
        }
        else if (request.Request == "request_delta_sync_client_connect")
        {
            // This line is outside any try block, so a payload that fails to deserialize ends the
            // handler before any query runs. The same last_synced_date filters every record kind
            // below.
            RequestDeltaSyncClientConnect deltaSyncClientConnect = StringHelper.DevirtualizeByteArray<RequestDeltaSyncClientConnect>(request.Data);

            // The list starts empty so an exception has a known result. If the query throws, the
            // empty catch keeps this empty list, and it is still serialized and sent. The client
            // then gets a "delta_settings" message with no rows rather than no message.
            List<Setting> server_settings = [];
            try
            {
                server_settings = await _database.GetSettingsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            List<UserSettings> server_user_settings = [];
            try
            {
                server_user_settings = await _database.GetUserSettingsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            // This check only matters when the query itself returned null. In that case no
            // "delta_settings" message is sent at all. The difference from a throwing query, which
            // still sends an empty list, holds for every record kind below.
            if (server_settings != null)
            {
                byte[] server_settings_asbytes = StringHelper.VirtualizeObject(server_settings);
                // A null serialization result also skips the send. The same query, check,
                // serialize and send sequence repeats for each record kind that follows.
                if (server_settings_asbytes != null)
                {
                    // The message name tells the client which record kind the bytes hold.
                    // request.ConnectionGuid sends the reply back to the connection that asked.
                    // Every send in this handler passes the same trailing null and "-1" arguments.
                    _Client.SendData("delta_settings", server_settings_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // User settings follow the same pattern and go out right after the settings message.
            if (server_user_settings != null)
            {
                byte[] server_user_settings_asbytes = StringHelper.VirtualizeObject(server_user_settings);
                if (server_user_settings_asbytes != null)
                {
                    _Client.SendData("delta_user_settings", server_user_settings_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // This result is kept in a variable because the change-date list below is built from
            // it, not from a separate query.
            List<ShooterDataModel> member_history = [];
            try
            {
                member_history = await _database.GetMemberHistoryChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }
            // When the history query returned null, the history message is skipped, but the
            // change-date step below still runs.
            if (member_history != null)
            {
                byte[] member_history_asbytes = StringHelper.VirtualizeObject(member_history);
                if (member_history_asbytes != null)
                {
                    _Client.SendData("delta_member_history", member_history_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Worked case: a history of three members, where the shooter lookup returns null for
            // one and throws for another, gives this list one entry. Only the member the lookup
            // found is included.
            List<MemberChangedDateResponse> member_change_dates = [];
            // The ?? covers a null history result. The loop then runs zero times, and an empty
            // change-date list is still serialized and sent.
            foreach (ShooterDataModel member in member_history ?? new List<ShooterDataModel>())
            {
                // Each member has its own try block, so a failing lookup drops only that member
                // and the loop goes on.
                try
                {
                    // There is one awaited GetShooterAsync call per changed member, made one after
                    // another, so this step takes longer as more members change. A member is
                    // included only if a shooter is found by its ClubId.
                    if ((await _database.GetShooterAsync(member.ClubId)) != null)
                    {
                        // Each entry pairs the member's ClubId with the LastChange of its history
                        // row. The client therefore receives the date of each change next to the
                        // full history rows.
                        MemberChangedDateResponse changedmemberdate = new()
                        {
                            ClubId = member.ClubId,
                            ChangeDate = member.LastChange,
                        };
                        member_change_dates.Add(changedmemberdate);
                    }
                }
                catch
                {

                }
            }

            if (member_change_dates != null)
            {
                byte[] member_change_dates_asbytes = StringHelper.VirtualizeObject(member_change_dates);
                if (member_change_dates_asbytes != null)
                {
                    // This message always follows "delta_member_history", because its entries come
                    // from that same result.
                    _Client.SendData("delta_member_dates", member_change_dates_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Attendance rows changed since the sync date go out next, with the same
            // empty-on-exception and skip-on-null handling.
            List<Attendance> attendance_runs = [];
            try
            {
                attendance_runs = await _database.GetAttendanceChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (attendance_runs != null)
            {
                byte[] attendance_runs_asbytes = StringHelper.VirtualizeObject(attendance_runs);
                if (attendance_runs_asbytes != null)
                {
                    _Client.SendData("delta_attendance", attendance_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Calibers are sent before caliber types because of statement order alone. Nothing in
            // this handler makes one send wait for the other beyond the order of the awaits.
            List<Caliber> caliber_list = [];
            try
            {
                caliber_list = await _database.GetCaliberListChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (caliber_list != null)
            {
                byte[] caliber_list_asbytes = StringHelper.VirtualizeObject(caliber_list);
                if (caliber_list_asbytes != null)
                {
                    _Client.SendData("delta_caliber", caliber_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Caliber types use their own query and message name, but the sync date is the same
            // one used for calibers.
            List<CaliberTypes> caliber_types_list = [];
            try
            {
                caliber_types_list = await _database.GetCaliberTypesChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (caliber_types_list != null)
            {
                byte[] caliber_types_list_asbytes = StringHelper.VirtualizeObject(caliber_types_list);
                if (caliber_types_list_asbytes != null)
                {
                    _Client.SendData("delta_caliber_types", caliber_types_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Ammunition categories go out just before the ammunition list, by statement order.
            List<AmmunitionCategories> ammunition_categories = [];
            try
            {
                ammunition_categories = await _database.GetAmmunitionCategoriesChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }
            if (ammunition_categories != null)
            {
                byte[] ammunition_categories_asbytes = StringHelper.VirtualizeObject(ammunition_categories);
                if (ammunition_categories_asbytes != null)
                {
                    _Client.SendData("delta_ammunition_categories", ammunition_categories_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            List<Ammunition> ammunition_list = [];
            try
            {
                ammunition_list = await _database.GetAmmunitionListChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (ammunition_list != null)
            {
                byte[] ammunition_list_asbytes = StringHelper.VirtualizeObject(ammunition_list);
                if (ammunition_list_asbytes != null)
                {
                    _Client.SendData("delta_ammunition_list", ammunition_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }


            // Wallet transaction history since the sync date goes out as "delta_wallethistory".
            List<WalletTransactionHistory> wallethistory_runs = [];
            try
            {
                wallethistory_runs = await _database.GetWalletTransactionHistoryChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (wallethistory_runs != null)
            {
                byte[] wallethistory_runs_asbytes = StringHelper.VirtualizeObject(wallethistory_runs);
                if (wallethistory_runs_asbytes != null)
                {
                    _Client.SendData("delta_wallethistory", wallethistory_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Sales data history is queried through GetSalesDataHistoryAsyncChangedFromDate and
            // sent as "delta_salesdataHistory"; the message name's capital letter is kept as
            // written.
            List<SalesDataHistory> salesdataHistory_runs = [];
            try
            {
                salesdataHistory_runs = await _database.GetSalesDataHistoryAsyncChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (salesdataHistory_runs != null)
            {
                byte[] salesdataHistory_runs_asbytes = StringHelper.VirtualizeObject(salesdataHistory_runs);
                if (salesdataHistory_runs_asbytes != null)
                {
                    _Client.SendData("delta_salesdataHistory", salesdataHistory_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Attendance history and attendance status types come from FromDateAsync queries and
            // are sent as two separate messages.
            List<AttendanceHistory> attendanceHistory_runs = [];
            try
            {
                attendanceHistory_runs = await _database.GetAttendanceHistoryAsyncFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (attendanceHistory_runs != null)
            {
                byte[] attendanceHistory_runs_asbytes = StringHelper.VirtualizeObject(attendanceHistory_runs);
                if (attendanceHistory_runs_asbytes != null)
                {
                    _Client.SendData("delta_attendancehistory", attendanceHistory_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            List<AttendanceStatusType> attendanceStatusType_runs = [];
            try
            {
                attendanceStatusType_runs = await _database.GetAttendanceStatusTypeAsyncFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (attendanceStatusType_runs != null)
            {
                byte[] attendanceStatusType_runs_asbytes = StringHelper.VirtualizeObject(attendanceStatusType_runs);
                if (attendanceStatusType_runs_asbytes != null)
                {
                    _Client.SendData("delta_attendancestatustype", attendanceStatusType_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Member categories changed since the sync date are sent as "delta_membercategories".
            List<MemberCategories> memberCategories_runs = [];
            try
            {
                memberCategories_runs = await _database.GetMemberCategoriesChangedFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (memberCategories_runs != null)
            {
                byte[] memberCategories_runs_asbytes = StringHelper.VirtualizeObject(memberCategories_runs);
                if (memberCategories_runs_asbytes != null)
                {
                    _Client.SendData("delta_membercategories", memberCategories_runs_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Targets, then user roles, then weapon categories follow, each with its own query and
            // message.
            List<Target> targetlist = [];
            try
            {
                targetlist = await _database.GetTargetListChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (targetlist != null)
            {
                byte[] targets_asbytes = StringHelper.VirtualizeObject(targetlist);
                if (targets_asbytes != null)
                {
                    _Client.SendData("delta_targets", targets_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            List<UserRoles> userroles = [];
            try
            {
                userroles = await _database.GetRolesListChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }
            if (userroles != null)
            {
                byte[] userroles_asbytes = StringHelper.VirtualizeObject(userroles);
                if (userroles_asbytes != null)
                {
                    _Client.SendData("delta_userroles", userroles_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            List<WeaponCategory> weaponcategories = [];
            try
            {
                weaponcategories = await _database.GetWeaponCategoriesFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (weaponcategories != null)
            {
                byte[] weaponcategories_asbytes = StringHelper.VirtualizeObject(weaponcategories);
                if (weaponcategories_asbytes != null)
                {
                    _Client.SendData("delta_weaponcategories", weaponcategories_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // SYTAREX results go out here under the "delta_iccresults" name, not under a name
            // containing "sytarex".
            List<SytarexResults> iccresults = [];
            try
            {
                iccresults = await _database.GetSytarexResultsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (iccresults != null)
            {
                byte[] iccresults_asbytes = StringHelper.VirtualizeObject(iccresults);
                if (iccresults_asbytes != null)
                {
                    _Client.SendData("delta_iccresults", iccresults_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Weapon types come from GetWeaponTypeListFromDateAsync and are sent as
            // "delta_weapontypes".
            List<WeaponTypes> weapontypes = [];
            try
            {
                weapontypes = await _database.GetWeaponTypeListFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (weapontypes != null)
            {
                byte[] weapontypes_asbytes = StringHelper.VirtualizeObject(weapontypes);
                if (weapontypes_asbytes != null)
                {
                    _Client.SendData("delta_weapontypes", weapontypes_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // User tag types are sent before user tags, by statement order.
            List<UserTagTypes> usertags_types = [];
            try
            {
                usertags_types = await _database.GetUserTagTypesChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (usertags_types != null)
            {
                byte[] usertags_types_asbytes = StringHelper.VirtualizeObject(usertags_types);
                if (usertags_types_asbytes != null)
                {
                    _Client.SendData("delta_usertags_types", usertags_types_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            List<UserTags> usertags = [];
            try
            {
                usertags = await _database.GetUserTagsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (usertags != null)
            {
                byte[] usertags_asbytes = StringHelper.VirtualizeObject(usertags);
                if (usertags_asbytes != null)
                {
                    _Client.SendData("delta_usertags", usertags_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // The weapon list goes out as "delta_weapons", after weapon categories and weapon
            // types have already been sent earlier in the sequence.
            List<Weapons> weapon_list = [];
            try
            {
                weapon_list = await _database.GetWeaponListChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (weapon_list != null)
            {
                byte[] weapon_list_asbytes = StringHelper.VirtualizeObject(weapon_list);
                if (weapon_list_asbytes != null)
                {
                    _Client.SendData("delta_weapons", weapon_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Canteen items changed since the sync date are sent as "delta_canteen".
            List<CanteenItems> canteenitems_list = [];
            try
            {
                canteenitems_list = await _database.GetCanteenItemsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (canteenitems_list != null)
            {
                byte[] canteenitems_list_asbytes = StringHelper.VirtualizeObject(canteenitems_list);
                if (canteenitems_list_asbytes != null)
                {
                    _Client.SendData("delta_canteen", canteenitems_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Rows come from GetIntroducerChangedFromDateAsync, but the message name used is
            // "delta_introducee".
            List<IntroduceeRegister> introducee_list = [];
            try
            {
                introducee_list = await _database.GetIntroducerChangedFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (introducee_list != null)
            {
                byte[] introducee_list_asbytes = StringHelper.VirtualizeObject(introducee_list);
                if (introducee_list_asbytes != null)
                {
                    _Client.SendData("delta_introducee", introducee_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // Weapon handout history is queried with the same sync date and sent as
            // "delta_wephandout_history".
            List<WeaponsHandoutHistory> wephandout_history = [];
            try
            {
                wephandout_history = await _database.GetWeaponsHandoutHistoryChangedFromDateAsync(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (wephandout_history != null)
            {
                byte[] wephandout_history_asbytes = StringHelper.VirtualizeObject(wephandout_history);
                if (wephandout_history_asbytes != null)
                {
                    _Client.SendData("delta_wephandout_history", wephandout_history_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // SYTAREX types are sent before SYTAREX cards. SYTAREX results were already sent earlier in the
            // sequence, so the three SYTAREX kinds are not sent together.
            List<SytarexTypes> icctypes_list = [];
            try
            {
                icctypes_list = await _database.GetSytarexTypesChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (icctypes_list != null)
            {
                byte[] icctypes_list_asbytes = StringHelper.VirtualizeObject(icctypes_list);
                if (icctypes_list_asbytes != null)
                {
                    _Client.SendData("delta_icctypes", icctypes_list_asbytes, request.ConnectionGuid, null, "-1");
                }
            }

            // SYTAREX cards are the last record kind this handler queries.
            List<SytarexCards> iccards = [];
            try
            {
                iccards = await _database.GetSytarexCardsChangedFromDate(deltaSyncClientConnect.last_synced_date);
            }
            catch
            {

            }

            if (iccards != null)
            {
                byte[] iccards_asbytes = StringHelper.VirtualizeObject(iccards);
                if (iccards_asbytes != null)
                {
                    // This is the final message the handler sends; no separate end-of-sync message
                    // follows it here.
                    _Client.SendData("delta_icccards", iccards_asbytes, request.ConnectionGuid, null, "-1");
                }
            }
        }
    }
}
