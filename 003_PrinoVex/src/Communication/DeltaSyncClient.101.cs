/*
 * Keeps a local database and a server in step in both directions. Pull methods ask serverService
 * for records of a named table that are newer by modifyDate, then save each one locally. Push
 * methods read pending local history rows and send each to a starter API path with a PUT. They
 * then deserialize the server's reply and write that reply, not the sent row, back to the local
 * store. Every call is awaited one at a time, so an exception from any HTTP, deserialize or
 * database step ends the method and leaves the remaining items unprocessed.
 */
using Communication.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using NewRelic;
using NewRelic.MAUI.Plugin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeaponCategory = PrinoVex.Database.Models.WeaponCategory;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Has no fields of its own: storage, transport and logging all go through members it uses from
    /// SyncClient (database, serverService, HttpGetAsync, HttpPutAsync and WriteLog). A few methods
    /// chain others: ammunition sync refreshes transacting members, weapon saves can push carrier
    /// baskets, and the new-target methods handle calendar data before per-member data.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Returns whatever list the GET endpoint sends, deserialized as is, with no filtering and
        /// nothing saved locally.
        /// </summary>
        public async Task<List<MemberChangedDateResponse>> MemberChangedDates() {
            var changes = await HttpGetAsync("api/v1/starter/memberchangeddate");
            List<MemberChangedDateResponse> deserializedList = changes.Deserialize<List<MemberChangedDateResponse>>();
            return deserializedList;
        }

        /// <summary>
        /// Pushes each local attendance history row, but only after the server check below says the
        /// row is newer.
        /// </summary>
        public async Task SaveAttendance() {
            var atttendances = await database.GetAttendanceHistory();

            foreach (Database.Models.AttendanceHistory history in atttendances)
            {
                 WriteLog($"-------------   SAVING NEW ATTENDANCE -------------");
                 WriteLog($"Attendance comment: {history.comment}");
                 WriteLog($"Attendance MemberId: {history.MemberId}");
                 WriteLog($"Attendance AttendanceStatusTypeId: {history.AttendanceStatusTypeId}");
                 WriteLog($"Attendance AttendedAt: {history.AttendedAt}");

                // Compares the local modifyDate against the Attendance record with the same Id.
                // When isNewer is false, the loop continues with no PUT and no local save, so that
                // row stays as it was.
                bool isNewer = await serverService.IsNewerRecord("Attendance", history.Id, history.modifyDate, "modifyDate");
                WriteLog($"Is attendance newer: {isNewer}");
                if(isNewer == false) { continue; }

                var response = await HttpPutAsync("/api/v1/starter/attendace", history);
                Attendance status = response.Deserialize<Attendance>();
                // What is stored is the server's reply, so the local Attendance takes whatever
                // values the server returned for it.
                await database.SaveAttendance(status);
            }


        }

        /// <summary>
        /// Pulls Caliber rows newer by modifyDate and saves each; an empty result makes the loop a
        /// no-op. The other GetNewerRecords-based Sync methods below follow this same shape with
        /// their own table names and save calls.
        /// </summary>
        public async Task SyncCaliber() {
            var calibers = await serverService.GetNewerRecords<Caliber>("Caliber", "modifyDate");

            foreach (Caliber caliber in calibers)
            {
                await database.SaveCaliber(caliber);
            }
        }

        public async Task SyncCaliberTypes() {
            var calibertypes = await serverService.GetNewerRecords< CaliberTypes>("CaliberTypes", "modifyDate");

            foreach (CaliberTypes calibertype in calibertypes)
            {
                await database.SaveCaliberType(calibertype);
            }
        }

        public async Task SyncAmmunitionCategories() {
            var categories = await serverService.GetNewerRecords<AmmunitionCategories>("AmmunitionCategories", "modifyDate");

            foreach (AmmunitionCategories category in categories)
            {
                await database.SaveAmmunitionCategory(category);
            }
        }

        public async Task SyncAmmunition() {
            var ammunitions = await serverService.GetNewerRecords<Ammunition>("Ammunition", "modifyDate");

            foreach (Ammunition ammunition in ammunitions)
            {
                await database.SaveAmmunition(ammunition);
            }

            // Runs only after every ammunition row has been saved; if any save throws, the member
            // refresh is skipped.
            await SyncTransactingMembers();
        }

        /// <summary>
        /// Sends the whole outdated list in a single PUT rather than one request per member.
        /// </summary>
        public async Task SyncTransactingMembers() {
            var members = await database.GetOutdatedTransactingMembers();

            var response = await HttpPutAsync("/api/v1/starter/transactingmembers", members);

            // The reply is a list, and each entry in it is saved, so how many members get written
            // depends on the reply, not on how many were sent.
            List<TransactingMember> memberCards = response.Deserialize<List<TransactingMember>>();

            foreach (TransactingMember member in memberCards)
            {
                await database.SaveTransactingMember(member);
            }
        }

        /// <summary>
        /// Pushes each pending ammunition transaction history row and stores the transaction the
        /// server returns for it.
        /// </summary>
        public async Task SaveAmmunitionTransactions() {
            var transactions = await database.GetAmmunitionTransactionHistory();

            foreach (AmmunitionTransactionHistory history in transactions)
            {
                var response = await HttpPutAsync("/api/v1/starter/ammunitiontransaction", history);
                AmmunitionTransaction transaction = response.Deserialize<AmmunitionTransaction>();
                await database.SaveAmmunitionTransaction(transaction);
            }
        }

        /// <summary>
        /// Pull side of wallet transactions, with log lines before, per row and after the loop,
        /// which trace how far a run got.
        /// </summary>
        public async Task SyncWalletTransactions() {
            WriteLog($"SyncWalletTransactions");
            var transactions = await serverService.GetNewerRecords<WalletTransaction>("WalletTransaction", "modifyDate");
            foreach (WalletTransaction transaction in transactions)
            {
                WriteLog($"Save SyncWalletTransaction: {transaction.id}");
                await database.SaveWalletTransaction(transaction);
            }
            WriteLog($"SyncWalletTransactions. Done.");
        }

        /// <summary>
        /// Push side of wallet transactions. The server reply goes through the same
        /// SaveWalletTransaction call used by the pull, so pulled and pushed rows take the same
        /// local save path.
        /// </summary>
        public async Task SaveWalletTransactions() {
            WriteLog($"SaveWalletTransactions");
            var transactions = await database.GetWalletTransactionHistory();

            foreach (WalletTransactionHistory history in transactions)
            {
                var response = await HttpPutAsync("/api/v1/starter/wallettransaction", history);
                WalletTransaction transaction = response.Deserialize<WalletTransaction>();

                await database.SaveWalletTransaction(transaction);
            }
        }

        /// <summary>
        /// Pushes sales data history rows one at a time.
        /// </summary>
        public async Task SaveSalesData() {
            var salesDatas = await database.GetSalesDataHistory();
            foreach (SalesDataHistory history in salesDatas){
                var response = await HttpPutAsync("/api/v1/starter/salesdata", history);
                SalesData salesData = response.Deserialize<SalesData>();
                // Stores the returned sales data with the status string "Synced".
                await database.SaveSalesData(salesData, status: "Synced");
            }
        }

        /// <summary>
        /// Pushes attendance history rows and stores the returned AttendanceHistory in their place.
        /// </summary>
        public async Task SaveAttendanceHistory() {
            var histories = await database.GetAttendanceHistoryHistory();
            foreach (AttendanceHistory history in histories)
            {
                var response = await HttpPutAsync("/api/v1/starter/attendancehistory", history);
                AttendanceHistory updatedHistory = response.Deserialize<AttendanceHistory>();
                await database.SaveAttendanceHistory(updatedHistory);
            }
        }

        public async Task SyncAttendanceStatusTypes() {
            var statustypes = await serverService.GetNewerRecords<AttendanceStatusType>("AttendanceStatusType", "modifyDate");
            
            foreach (AttendanceStatusType statustype in statustypes)
            {
                await database.SaveAttendanceStatusType(statustype);
            }
        }

        public async Task SyncMemberCategory() {
            var categories = await serverService.GetNewerRecords<MemberCategories>("MemberCategories", "modifyDate");

            foreach (MemberCategories category in categories)
            {
                await database.SaveMemberCategory(category);
            }

        }

        /// <summary>
        /// Handles a single current target rather than a list.
        /// </summary>
        public async Task SaveCurrentMemberTarget() {
            var history = await database.GetCurrentMemberTarget();
            // A null history ends the method after logging, with no PUT and nothing saved.
            if (history == null) { WriteLog($"SaveCurrentMemberTarget. No history"); return; }
            var response = await HttpPutAsync("/api/v1/starter/currentmembertarget", history);
            Target target = response.Deserialize<Target>();
            await database.SaveTarget(target);
        }

        /// <summary>
        /// Sends all target results in one PUT and saves every Target in the returned list.
        /// </summary>
        public async Task SaveTargetResult() {
            var history = await database.GetTargetResult();
            WriteLog($"SaveTargetResult.History: {history.Length}");
            var response = await HttpPutAsync("/api/v1/starter/savetargetresults", history);
            List<Target> targets = response.Deserialize<List<Target>>();
            foreach (Target target in targets)
            {
                await database.SaveTarget(target);
            }            
        }

        /// <summary>
        /// The calendar list is pushed first. If that step throws, the per-member single lists are
        /// not sent.
        /// </summary>
        public async Task SaveNewTargets() {
            await SaveCalendarTargetList();
            await SaveSingleTargetList();
        }

        /// <summary>
        /// One PUT for the calendar target list; the count of returned targets is logged before
        /// they are saved.
        /// </summary>
        private async Task SaveCalendarTargetList() {
            var history = await database.GetCalendarTargetsList();
            var response = await HttpPutAsync("/api/v1/starter/calendarnewtargetlist", history);
            List<Target> targets = response.Deserialize<List<Target>>();

            WriteLog($"SaveNewTargets Return {targets.Count}");

            foreach (Target target in targets)
            {
                await database.SaveTarget(target);
            }
        }

        /// <summary>
        /// Makes one local read and one PUT per club-day member. For example, 4 members give 4
        /// GetSingleTargetsList reads and 4 PUTs, with each reply's targets saved before moving to
        /// the next member.
        /// </summary>
        private async Task SaveSingleTargetList() {
            var clubDayMembers = await serverService.GetClubDayMembers();

            foreach (ClubDayMember member in clubDayMembers)
            {
                WriteLog($"Saving single target: {member.MemberName}");
                var history = await database.GetSingleTargetsList(member.Id);
                WriteLog($"Retrieved single targets");
                var response = await HttpPutAsync("/api/v1/starter/singlenewtargetlist", history);
                WriteLog($"Retrieved single targets from server");
                List<Target> targets = response.Deserialize<List<Target>>();
                foreach (Target target in targets)
                {
                    await database.SaveTarget(target);
                }
            }
        }

        /// <summary>
        /// Club-day members are fetched first. The calendar roll is then exchanged once, followed
        /// by one single-roll exchange per member. With 3 members this makes 4 PUTs in total: 1
        /// calendar and 3 single.
        /// </summary>
        public async Task NewTargetRoll() {

            var clubDayMembers = await serverService.GetClubDayMembers();

            WriteLog($"NewTargetRoll: Clubday members: {clubDayMembers.Count}");

            CalendarNewTargetRollHistory calendarHistory = await database.GetCalendarNewTargetRollHistory();
            var calendarResponse = await HttpPutAsync("/api/v1/starter/newtargetroll-calendar", calendarHistory);
            CalendarNewTargetRollResponse calendarClubDayNewTargets = calendarResponse.Deserialize<CalendarNewTargetRollResponse>();

            WriteLog($"Saving calendar targets");
            // The calendar roll is saved before any single-member roll is requested.
            await database.SaveNewCalendarTargetRoll(calendarClubDayNewTargets);

            foreach (ClubDayMember member in clubDayMembers)
            {
                // Reads each member's own roll history by member Id, so each PUT carries only that
                // member's data.
                SingleNewTargetRollHistory singleHistory = await database.GetSingleNewTargetRollHistory(member.Id);
                var singleResponse = await HttpPutAsync("/api/v1/starter/newtargetroll-single", singleHistory);
                SingleNewTargetRollResponse memberNewTarget = singleResponse.Deserialize<SingleNewTargetRollResponse>();

                WriteLog($"Saving single target for {member.MemberName}");
                await database.SaveNewSingleTargetRoll(memberNewTarget);
            }
            WriteLog($"New target roll done");
        }

        /// <summary>
        /// Pushes introducee register rows and stores each updated register the server returns.
        /// </summary>
        public async Task SaveIntroduction() {
            var introductions = await database.GetIntroduceeHistory();
            foreach (IntroduceeRegister introduction in introductions)
            {
                var response = await HttpPutAsync("/api/v1/starter/introduction", introduction);
                IntroduceeRegister updatedIntroduction = response.Deserialize<IntroduceeRegister>();
                await database.SaveIntroduceeRegister(updatedIntroduction);
            }
        }

        /// <summary>
        /// Pulls SytarexTypes rows newer by modifyDate and saves each one.
        /// </summary>
        public async Task SyncSytarexTypes() {
            var history = await serverService.GetNewerRecords<SytarexTypes>("SytarexTypes", "modifyDate");
            foreach (SytarexTypes type in history)
            {
                await database.SaveSytarexType(type);
            }
        }

        /// <summary>
        /// Pulls SytarexCards rows newer by modifyDate and saves each one.
        /// </summary>
        public async Task SyncSytarexCards() {
            var cards = await serverService.GetNewerRecords< SytarexCards>("SytarexCards", "modifyDate");
            foreach (SytarexCards card in cards)
            {
                await database.SaveSytarexCard(card);
            }
        }

        /// <summary>
        /// Pushes each new local result to the iccresult path and stores the returned result in its
        /// place.
        /// </summary>
        public async Task SaveSytarexResults() {
            var sytarexResults = await database.GetNewSytarexResults();
            foreach (SytarexResults sytarexResult in sytarexResults)
            {
                var response = await HttpPutAsync("/api/v1/starter/iccresult", sytarexResult);
                SytarexResults result = response.Deserialize<SytarexResults>();
                await database.SaveSytarexResult(result);
            }
        }

        /// <summary>
        /// Pulls Setting rows newer by modifyDate and saves each one.
        /// </summary>
        public async Task SyncSettings() {
            var settings = await serverService.GetNewerRecords<Setting>("Setting", "modifyDate");
            foreach (Setting setting in settings)
            {
                await database.SaveSetting(setting);
            }
        }

        /// <summary>
        /// Saves the pulled user settings first.
        /// </summary>
        public async Task SyncUserSettings() {
            var userSettings = await serverService.GetNewerRecords<UserSettings>("UserSettings", "modifyDate");
            foreach (UserSettings userSetting in userSettings) {
                await database.SaveUserSetting(userSetting);
            } 

            // Then performs the same outdated-transacting-member PUT and save as
            // SyncTransactingMembers.
            var members = await database.GetOutdatedTransactingMembers();

            var response = await HttpPutAsync("/api/v1/starter/transactingmembers", members);

            List<TransactingMember> memberCards = response.Deserialize<List<TransactingMember>>();

            foreach (TransactingMember member in memberCards)
            {
                await database.SaveTransactingMember(member);
            }

        }

        /// <summary>
        /// Pulls UserRoles rows newer by modifyDate and saves each one.
        /// </summary>
        public async Task SyncUserRoles() {
            var roles = await serverService.GetNewerRecords<UserRoles>("UserRoles", "modifyDate");
            foreach (UserRoles role in roles)
            {
                await database.SaveUserRole(role);
            }
        }

        /// <summary>
        /// The WeaponCategory name here means the alias from the database models namespace declared
        /// at the top.
        /// </summary>
        public async Task SyncWeaponCategories() {
            var weaponCategories = await serverService.GetNewerRecords< WeaponCategory>("WeaponCategory", "modifyDate");
            foreach (WeaponCategory weaponCategory in weaponCategories)
            {
                await database.SaveWeaponCategory(weaponCategory);
            }
        }

        public async Task SyncWeaponTypes() {
            var weaponTypes = await serverService.GetNewerRecords<WeaponTypes>("WeaponTypes", "modifyDate");
            foreach (WeaponTypes weaponType in weaponTypes)
            {
                await database.SaveWeaponType(weaponType);
            }
        }

        /// <summary>
        /// Pulls user tag types; tags themselves are pulled separately by SyncUserTags.
        /// </summary>
        public async Task SyncUserTagTypes() {
            var userTagTypes = await serverService.GetNewerRecords<UserTagTypes>("UserTagTypes", "modifyDate");
            foreach (UserTagTypes userTagType in userTagTypes)
            {
                await database.SaveUserTagType(userTagType);
            }
        }

        public async Task SyncUserTags() {
            var userTags = await serverService.GetNewerRecords<UserTags>("UserTags", "modifyDate");
            foreach (UserTags userTag in userTags)
            {
                await database.SaveUserTag(userTag);
            }
        }

        /// <summary>
        /// Pushes each pending weapon and applies the server's version locally, marked "Synced".
        /// </summary>
        public async Task SaveWeapon() {
            var weapons = await database.GetWeaponsHistory();
            foreach (Weapons weapon in weapons)
            {
                var response = await HttpPutAsync("/api/v1/starter/weaponsync", weapon);
                SaveWeaponResponse data = response.Deserialize<SaveWeaponResponse>();

                // Passes the server's weaponHasChanged flag along. The bool that comes back from
                // the local update, not the flag itself, decides whether baskets are pushed.
                bool importantInfoChanged = await database.UpdateWeapon(
                   weapon: data.Weapon,
                   status: "Synced",
                   weaponHasChanged: data.weaponHasChanged);

                WriteLog($"Weapon has changed: {data.weaponHasChanged}");

                // Runs the basket push once per weapon whose update returns true. For example, if
                // 2 of 3 weapons report a change, SaveCarrierBasket runs twice within this loop.
                if (importantInfoChanged) {
                    WriteLog($"Weapon has changed UPDATE BASKET");
                    await SaveCarrierBasket();
                }
            }
        }

        /// <summary>
        /// Can be called on its own or from SaveWeapon. Each call reads the current basket history
        /// and pushes every row in it.
        /// </summary>
        public async Task SaveCarrierBasket() {
            var carrierBasketHistoryHistories = await database.GetCarrierBasketHistory();
            foreach (CarrierBasketHistory history in carrierBasketHistoryHistories)
            {
                WriteLog($"SaveCarrierBasket");
                var response = await HttpPutAsync("/api/v1/starter/carrierbaskethistory", history);
                CarrierBasket carrierBasket = response.Deserialize<CarrierBasket>();
                // Stores the returned basket with the status string "Synced".
                await database.SaveCarrierBasket(carrierBasket, status: "Synced");
            }
        }

        /// <summary>
        /// Pulls canteen items newer by modifyDate and saves each one.
        /// </summary>
        public async Task SyncCanteenItems() {
            var items = await serverService.GetNewerRecords<CanteenItems>("GetCanteenItems", "modifyDate");
            foreach (CanteenItems item in items)
            {
                await database.SaveCanteenItem(item);
            }
        }

        public async Task SaveWeaponHandoutHistory() {
            var histories = await database.GetWeaponsHandoutHistoryHistory();
            foreach (WeaponsHandoutHistory history in histories)
            {
                var response = await HttpPutAsync("/api/v1/starter/weaponhandouthistory", history);
                // The whole response object is handed to the local update, rather than a single
                // model pulled out of it.
                SaveWeaponHandoutHistoryResponse handleResult = response.Deserialize<SaveWeaponHandoutHistoryResponse>();
                await database.UpdateWeaponHandoutHistory(handleResult);
            }
        }
    }
}
