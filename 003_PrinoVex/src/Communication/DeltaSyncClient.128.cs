/*
 * Pulls changed records from the server into the local store through one long override, readLen.
 * It first fetches each member the server reports as newer or missing locally, unless all of that
 * member's pay flags are off. It then downloads the sync lists once and runs a pass that checks
 * each table against the local store and refetches per-member records changed inside each table's
 * reset window. The pass also reconciles canteen items and transactions with pending offline
 * removals and applies server wallet changes to local member balances. The pass repeats when a
 * member fetch fails with an error not seen before; the lists fetched before the pass are reused,
 * while the changed-member list and table checks are reloaded. Every call is awaited in turn, so
 * the order of statements is the order of network and database work.
 */
using Camera.MAUI;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Sync client that reads changes from the server and writes them locally through the data
    /// layer, building on SyncClient for the getSync* fetch helpers used below.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// The passed-in lists are only used to tell known members apart from new ones. Everything
        /// else comes from the server or the local data layer. Returns null when any change check
        /// fails or a member fetch fails the same way twice, otherwise a success response after
        /// the repeat loop ends.
        /// </summary>
        protected override async Task<Response_ReadLen?> readLen(List<Member> members, List<Import> imports, List<Prospective> prospective, List<Settings> settings,
            List<Location> locations, List<Lane> lanes, List<Red_Training> trainings, List<Function> functions, List<FunctionType> functionTypes, List<TrainingType> trainingtypes, List<User> users, List<UserRoles> userRoles)
        {
            // The server's members with their change dates. This list drives the first fetch loop
            // and the tag collection below, and it is fetched again at the start of each pass.
            var onlineMembers = await GetOnlineMembersChangedDate();
            foreach (var item in onlineMembers)
            {
                // Timing feeds the debug log only. A member skipped as unpaid leaves through
                // continue before the log line, so it gets no timing entry.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The caller's members list only picks which local table the date check reads:
                // Member when the id is already known, ImportMember otherwise.
                // GetIndexOfListItemById gives a negative index on a miss.
                bool exists = Common.GetIndexOfListItemById(members, (xx) => { return xx.Id == item.Id; }) >= 0;
                IsNewerRecordResponse checkdate = await data.CheckIfNewerRecord(item.changedOn, item.Id, exists ? data.TableEnum.Member : data.TableEnum.ImportMember);

                // A member is fetched when the server copy is newer or no local copy exists; an
                // up-to-date local copy is left untouched.
                if (checkdate.IsNewerAvailable || checkdate.IsLocalAvailable == false)
                {
                    // With all six pay flags false the member is not fetched, even when it is
                    // newer or missing locally.
                    if (item.payLanes == false && item.PayTarget == false && item.payLocation == false && item.payAmmunition == false && item.payTraining == false && item.payWeapons == false)
                    {
                        System.Diagnostics.Debug.WriteLine("Not paid");
                        continue;
                    }
                    // The second argument is 0 here; in the wallet section below it is the number
                    // of times the member's id appears in the server's updated-member list.
                    await getMemberData(item, 0);
                }
                sw.Stop();

                System.Diagnostics.Debug.WriteLine("Sync.Member[" + item.Id + "]: " + sw.ElapsedMilliseconds + "ms");
            }

            // Tags are gathered for every server member, including those skipped above; the
            // attendance matching inside the pass reads each member's nfc value from this list.
            List<UserTags> UserTagsList = new List<UserTags>();
            foreach (var item in onlineMembers)
            {
                var onlineTags = (await GetSyncMemberUsertags(item.Id));
                UserTagsList.AddRange(onlineTags);
            }

            // Each list is fetched once, before the repeat loop, and reused on every pass. Its
            // MaxChangedOn feeds the table checks, and its rows are scanned per member for changes
            // inside the reset window.
            var attendanceList = await getSyncAttendance();
            var CaliberList = await getSyncCalibers(); //caliber
            var CaliberTypeList = await getSyncCaliberType(); //caliber
            var ammunitionCatsList = await getSyncAmmunitionCategories(); //Ammunition Category
            var ammunitionList = await getSyncAmmunition(); //Ammunition
            var walletHistoryList = await getSyncWalletHistories();
            var salesHistoryList = await getSyncSalesHistories(); //SalesHistory Category
            var attendanceHistoryList = await getSyncAttendanceHistories();
            var attendanceStatusTypeList = await getSyncAttendanceStatusType(); //attendanceType
            var memberCategoriesList = await getSyncMemberCategory();  //membercategory
            var TargetList = await getSyncTarget();                     //target
            var UserRolesList = await getSyncUserroles();               //userroles
            var WeaponCategoryList = await getSyncWeaponCategory();     //weaponcategory
            var WeaponTypesList = await getSyncWeaponType();            //Weapon types
            var userTagTypesList = await getSyncUserTagTypes();         //userTagTypes
            var userTagsList = await getSyncUserTags();                 //userTags
            var weaponList = await getSyncWeapons();
            var canteenItmList = await getSyncCanteenItems();
            var weaponmutationList = await getSyncWeaponHandoutHistory();
            var introductionList = await getSyncIntroductions();

            bool do_more_work;
            // Member fetches that failed in an earlier pass, with their error. The same failure
            // again ends the sync instead of repeating the pass.
            HashSet<string> failedMemberFetches = new HashSet<string>();
            // This pass repeats while do_more_work is set. It is set when a member fetch fails
            // (once per member and error), or when a changed member was found locally but the
            // server did not list it yet.
            do
            {
            // Cleared at the top of each pass, so only a failure or check_again in this pass can
            // start another.
            do_more_work = false;

            // Filled in the try block below; each check's LastResetDate becomes the lower bound of
            // the change window for its list.
            List<MemberChangedDateResponse>? OnlineMembersChanged = null;
            IsNewerRecordResponse? AttendanceSettings = null;
            IsNewerRecordResponse? AttendanceHistorySettings = null;
            IsNewerRecordResponse? AttendanceStatusTypeSettings = null;
            IsNewerRecordResponse? CaliberSettings = null;
            IsNewerRecordResponse? CaliberTypeSettings = null;
            IsNewerRecordResponse? MemberCategorySettings = null;
            IsNewerRecordResponse? TargetSettings = null;
            IsNewerRecordResponse? UserRolesSettings = null;
            IsNewerRecordResponse? WeaponCategorySettings = null;
            IsNewerRecordResponse? WeaponTypesSettings = null;
            IsNewerRecordResponse? userTagTypesSettings = null;
            IsNewerRecordResponse? UserTagsSettings = null;
            IsNewerRecordResponse? WeaponSettings = null;
            IsNewerRecordResponse? AmmunitionSettings = null;
            IsNewerRecordResponse? AmmoCatSettings = null;
            IsNewerRecordResponse? WeaponmutationSettings = null;
            IsNewerRecordResponse? WalletHistorySettings = null;
            IsNewerRecordResponse? SalesHistorySettings = null;
            IsNewerRecordResponse? CanteenItemsSettings = null;
            IsNewerRecordResponse? IntroductieSettings = null;
            IsNewerRecordResponse? SytarexTypeSettings = null;
            IsNewerRecordResponse? SytarexCardSettings = null;
            IsNewerRecordResponse? SytarexResultSettings = null;
            IsNewerRecordResponse? SettingSettings = null;
            IsNewerRecordResponse? UISettingSettings = null;
            

            // Any exception in these calls ends the sync with null and skips the rest of the pass,
            // wallet updates included. The loops after the catch have no handler of their own, so
            // their exceptions leave readLen.
            try
            {
                // Reloaded on every pass, so a repeat works from the server's current list of
                // changed members.
                OnlineMembersChanged = (await GetOnlineMembersChangedDate());
                // The two attendance checks go through AttendanceAndReset and
                // AttendanceHistoryAndReset with the whole list. The other checks pass the list's
                // MaxChangedOn and "0" in place of a record id.
                AttendanceSettings = await AttendanceAndReset(attendanceList);
                AttendanceHistorySettings = await AttendanceHistoryAndReset(attendanceHistoryList);
                AttendanceStatusTypeSettings = await data.CheckIfNewerRecord(attendanceStatusTypeList.MaxChangedOn, "0", data.TableEnum.AttendanceStatusType);
                CaliberSettings = await data.CheckIfNewerRecord(CaliberList.MaxChangedOn, "0", data.TableEnum.Caliber);
                CaliberTypeSettings = await data.CheckIfNewerRecord(CaliberTypeList.MaxChangedOn, "0", data.TableEnum.CaliberType);
                MemberCategorySettings = await data.CheckIfNewerRecord(memberCategoriesList.MaxChangedOn, "0", data.TableEnum.MemberCategory);
                TargetSettings = await data.CheckIfNewerRecord(TargetList.MaxChangedOn, "0", data.TableEnum.Target);
                UserRolesSettings = await data.CheckIfNewerRecord(UserRolesList.MaxChangedOn, "0", data.TableEnum.User_Roles);
                WeaponCategorySettings = await data.CheckIfNewerRecord(WeaponCategoryList.MaxChangedOn, "0", data.TableEnum.Weapon_Category);
                WeaponTypesSettings = await data.CheckIfNewerRecord(WeaponTypesList.MaxChangedOn, "0", data.TableEnum.Weapon_Types);
                userTagTypesSettings = await data.CheckIfNewerRecord(userTagTypesList.MaxChangedOn, "0", data.TableEnum.UserTagTypes);
                UserTagsSettings = await data.CheckIfNewerRecord(userTagsList.MaxChangedOn, "0", data.TableEnum.UserTags);
                WeaponSettings = await data.CheckIfNewerRecord(weaponList.MaxChangedOn, "0", data.TableEnum.Weapon);
                AmmunitionSettings = await data.CheckIfNewerRecord(ammunitionList.MaxChangedOn, "0", data.TableEnum.Ammunition);
                AmmoCatSettings = await data.CheckIfNewerRecord(ammunitionCatsList.MaxChangedOn, "0", data.TableEnum.AmmunitionCategory);
                WeaponmutationSettings = await data.CheckIfNewerRecord(weaponmutationList.MaxChangedOn, "0", data.TableEnum.Weapon_Handout);
                WalletHistorySettings = await data.CheckIfNewerRecord(walletHistoryList.MaxChangedOn, "0", data.TableEnum.WalletHistory);
                SalesHistorySettings = await data.CheckIfNewerRecord(salesHistoryList.MaxChangedOn, "0", data.TableEnum.SalesHistory);
                CanteenItemsSettings = await data.CheckIfNewerRecord(canteenItmList.MaxChangedOn, "0", data.TableEnum.CanteenItems);
                IntroductieSettings = await data.CheckIfNewerRecord(introductionList.MaxChangedOn, "0", data.TableEnum.Introducee);
                // The SytarexType, Setting and UserSetting checks take their date from the
                // introductions list.
                SytarexTypeSettings = await data.CheckIfNewerRecord(introductionList.MaxChangedOn, "0", data.TableEnum.SytarexType);
                SettingSettings = await data.CheckIfNewerRecord(introductionList.MaxChangedOn, "0", data.TableEnum.Setting);
                UISettingSettings = await data.CheckIfNewerRecord(introductionList.MaxChangedOn, "0", data.TableEnum.UserSetting);
            }
            catch (Exception nx)
            {
                // The message and stack trace go to the debug output only; the caller sees just
                // the null result.
                System.Diagnostics.Debug.WriteLine(nx.Message);
                System.Diagnostics.Debug.WriteLine(nx.StackTrace);
                return null;
            }

            // For each changed member, every list is scanned for rows changed after that table's
            // LastResetDate and strictly before the member's changedOn. Example: reset at 10:00
            // and member changedOn 10:30; a row changed at 10:05 triggers a fetch, a row at 10:30
            // does not.
            foreach (var item in OnlineMembersChanged)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // An attendance row counts for this member when it is the member's own, or when
                // its member has the same first nfc tag value. A member with no tag in
                // UserTagsList, or whose first tag value is 0 or below, never matches.
                foreach (var item2 in attendanceList)
                {
                    // a2 depends only on the outer member; a4 is the tag of the row's member.
                    // FirstOrDefault gives 0 when no tag is found.
                    var a2 = UserTagsList.Where((x) => { return x.memberid == item.Id; }).Select((v) => { return v.nfc; }).FirstOrDefault();
                    var a4 = UserTagsList.Where((x) => { return x.memberid == item2.memberId; }).Select((v) => { return v.nfc; }).FirstOrDefault();
                    if (a2 > 0 && (a2 == a4 || item2.memberId == item.Id))
                    {
                        if (AttendanceSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        {
                            // The fetch runs once per matching row, so a member with three
                            // matching rows causes three identical calls.
                            await getSyncAttendance(item.Id, item.changedOn, true);
                        }
                    }
                }

                // From here on each list is matched on its own member id field only, with the same
                // window test; again the fetch repeats for each matching row.
                foreach (var item2 in attendanceHistoryList)
                    if (AttendanceHistorySettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)

                        if (item2.MemberID == item.Id)
                        {
                            await getSyncAttendanceHistory(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in weaponmutationList)
                    if (WeaponmutationSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncWeaponHandoutHistory(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in CaliberList)
                    if (CaliberSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncCalibers(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in CaliberTypeList)
                    if (CaliberTypeSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncCaliberType(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in ammunitionCatsList)
                    if (AmmoCatSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            // The ammunition category, ammunition, wallet, sales, weapon and
                            // canteen fetches are called with two arguments, the others with a
                            // third argument true.
                            await getSyncAmmunitionCategories(item.Id, item.changedOn);
                        continue;
                        }

                foreach (var item2 in ammunitionList)
                    if (AmmunitionSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncAmmunition(item.Id, item.changedOn);
                        continue;
                        }

                foreach (var item2 in walletHistoryList)
                    if (WalletHistorySettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncWalletHistories(item.Id, item.changedOn);
                        continue;
                        }

                foreach (var item2 in salesHistoryList)
                    if (SalesHistorySettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncSalesHistories(item.Id, item.changedOn);
                        continue;
                        }

                foreach (var item2 in memberCategoriesList)
                    if (MemberCategorySettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncMemberCategory(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in TargetList)
                    if (TargetSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncTarget(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in WeaponCategoryList)
                    if (WeaponCategorySettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncWeaponCategory(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in WeaponTypesList)
                    if (WeaponTypesSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncWeaponType(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in userTagTypesList)
                    if (userTagTypesSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncUserTagTypes(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in userTagsList)
                    if (UserTagsSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncUserTags(item.Id, item.changedOn, true);
                        continue;
                        }

                foreach (var item2 in weaponList)
                    if (WeaponSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncWeapons(item.Id, item.changedOn);
                        continue;
                        }

                foreach (var item2 in canteenItmList)
                    if (CanteenItemsSettings.LastResetDate < item2.ChangedOn && item2.ChangedOn < item.changedOn)
                        if (item2.memberid == item.Id)
                        {
                            await getSyncCanteenItems(item.Id, item.changedOn);
                        continue;
                        }

                // These two checks sit inside the member loop, so they run once per changed member
                // and never when OnlineMembersChanged is empty. sytarexTypeList and settingsList
                // are not set in this method.
                if (SytarexTypeSettings.LastResetDate < sytarexTypeList.MaxChangedOn)
                    await getSyncSytarexTypes();

                if (SettingSettings.LastResetDate < settingsList.MaxChangedOn)
                    await getSyncSettings();

                sw.Stop();

                // One log line per changed member, covering all list scans for that member.
                System.Diagnostics.Debug.WriteLine("Sync.Member[" + item.Id + "]: " + sw.ElapsedMilliseconds + "ms");
            }

            // Server canteen items that no entry in transactList refers to by
            // CanteenItemTransactionId are checked against the local CanteenList and the pending
            // offline saves.
            foreach (var item in canteenItmList)
            {
                var rx = transactList.Where((xx) => { return xx.CanteenItemTransactionId == item.Id; }).ToList();
                if (rx.Count == 0)
                {
                    CanteenItems? exi = CanteenList.Where((xxx) => { return xxx.Id == item.Id; }).FirstOrDefault();
                    data.OfflineSave? obj = offlineSaves.Where((xx) => { return xx.SaveType == data.OfflineSaveType.CanteenItems && xx.SaveId == item.Id; }).FirstOrDefault();
                    // A pending offline removal is applied first: the local item is removed, its
                    // offline-save record is dropped so it is not replayed, and the item is then
                    // fetched from the server again.
                    if (obj != null && obj.Action == data.OfflineSaveAction.Remove)
                    {
                        data.SaveResponse? resp = await data.RemoveCanteenItem(item.Id);
                        await data.RemoveOfflineSaveData(obj);
                        await getSyncCanteenItems(item.Id, null);
                    }
                    else if (exi == null)
                    {
                        // Without a pending removal, an item missing from CanteenList is fetched;
                        // an item already present is left as it is.
                        await getSyncCanteenItems(item.Id, null);
                    }
                }
            }

            // Each transaction is looked up locally by its CanteenItemTransactionId; only when
            // that finds nothing is a pending CanteenTransaction removal for item.Id applied.
            foreach (var item in transactList)
            {
                data.CanteenItemTransaction? obj = await data.GetCanteenItemTransaction(item.CanteenItemTransactionId);
                if (obj == null)
                {
                    data.OfflineSave? osave = offlineSaves.Where((xx) => { return xx.SaveType == data.OfflineSaveType.CanteenTransaction && xx.SaveId == item.Id; }).FirstOrDefault();
                    if (osave != null && osave.Action == data.OfflineSaveAction.Remove)
                    {
                        // The removal, the offline-save cleanup and the refetch are keyed by
                        // item.Id, while the local lookup above used CanteenItemTransactionId.
                        data.SaveResponse? resp = await data.RemoveCanteenItemTransaction(item.Id);
                        await data.RemoveOfflineSaveData(osave);
                        await getSyncCanteenItems(item.Id, null);
                    }
                }
            }

            // The server's record of members and wallet changes updated between syncs. When it is
            // null or lists no members, everything below is skipped and the pass ends.
            var job = (await GetOnlineUpdates());

            System.Diagnostics.Debug.WriteLine("checking if members have changed between syncs");
            if (job != null && job.UpdatedMembers.Count > 0)
            {
                System.Diagnostics.Debug.WriteLine("members have changed between syncs");

                if (OnlineMembersChanged != null)
                {
                    // Two loops follow over the same changed-member list. The first fetches
                    // members that are in job.UpdatedMembers but have no local row. The second
                    // applies job.WalletChanges to local members. localMembers and
                    // localTransactions are loaded once, before either loop.
                    List<MemberChangedDateResponse>? list = OnlineMembersChanged;

                    //unwrapped local data
                    List<Member>? localMembers = await data.GetMembers();

                    //unwrapped local data
                    List<WalletTransactionHistory>? localTransactions = await data.GetWalletTransaction();

                    //online member has more recent changedon then the local member

                    bool check_again = false;

                    //iterate over new changed_on
                    foreach (var item in list!)
                    {
                        //check if the member is within the updated members.
                        var find_member = job.UpdatedMembers.Find((x) => { return x == item.Id; });

                        //if member is not found, ignore.
                        if (find_member is 0) continue;

                        //member is found, iterate over local members find local member
                        var find_local_member = localMembers.Find((model) => { return model.Id == item.Id; });

                        //if the local member is found
                        if (find_local_member is not null)
                        {
                            // For a member that already has a local row, the number of times its
                            // id appears in UpdatedMembers is counted, and the loop moves on in
                            // either case without fetching it.
                            find_member = 0;
                            foreach (var item2 in job.UpdatedMembers)
                            {
                                find_member += item2 == item.Id ? 1 : 0;
                            }

                            //if the amount of matches is 0, then we must've changed the member locally, and we should wait for the server to catch up.
                            if (find_member < 1)
                            {
                                System.Diagnostics.Debug.WriteLine("did not match the member, did we change it recently?");
                                //number of matches was 0, so we changed this locally. Try again sync by sync.
                                check_again = true;
                                continue;
                            }

                            System.Diagnostics.Debug.WriteLine("matched members, we changed them so ignore now.");
                            continue;
                        }

                        // A listed member with no local row is fetched, passing how many times its
                        // id occurs in UpdatedMembers; an id listed twice passes 2.
                        System.Diagnostics.Debug.WriteLine($"VALUE COMPARISON REFRESH MEMBERS {item.Id}");
                        find_member = 0;
                        foreach (var item2 in job.UpdatedMembers)
                        {
                            find_member += item2 == item.Id ? 1 : 0;
                        }
                        try
                        {
                            System.Diagnostics.Debug.WriteLine("getting member data." + item.changedOn);
                            // Only this fetch is guarded; a failure here feeds the repeat logic
                            // instead of ending the sync at once.
                            await getMemberData(item, find_member);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            System.Diagnostics.Debug.WriteLine(ex.StackTrace);
                            // A member that failed the same way in an earlier pass ends the sync
                            // with a null result, as a failed change check does.
                            if (!failedMemberFetches.Add(item.Id + ": " + ex.Message))
                                return null;
                            // break stops the member loop at the first failure, so members after
                            // it in the list wait for the next pass.
                            do_more_work = true;
                            break;
                        }
                    }

                    // In a do-while, continue jumps to the condition, which is true here. The
                    // wallet section is skipped for this pass and the whole pass starts again from
                    // the table checks.
                    if (do_more_work)
                        continue;

                    // Wallet changes are applied only to members that have entries in
                    // job.WalletChanges, at least one local wallet transaction and a row in
                    // localMembers; if any of these is missing the member is skipped.
                    foreach (var item in list!)
                    {

                        //check if the member is within the updated members.
                        var find_member = job.WalletChanges.Where((x) => { return x.member_id == item.Id; }).ToList();

                        if (find_member.Count == 0) continue;

                        var find_transaction = localTransactions.Where((xx) => { return xx.member_id == item.Id; }).ToList();
                        if (find_transaction.Count == 0) continue;

                        var find_index = localMembers.FindIndex((ss) => { return ss.Id == item.Id; });
                        if (find_index < 0) continue;

                        Member mem = localMembers[find_index];

                        // Changes with no method, or with pay_to_campaign or pay_with_facturation
                        // in any letter case, are left out of this list. The list only picks the
                        // branch: the loop below still walks every change for the member.
                        List<WalletChanges>? pricelist = find_member.Where((x) => { return x.method is not null && x.method.ToLower() != "pay_to_campaign" && x.method.ToLower() != "pay_with_facturation"; }).ToList();

                        if (pricelist.Count > 0)
                        {

                            // mball carries the running result across changes, so each write
                            // builds on the ones before it.
                            Member? mball = null;
                            // The first change clones from mem, the row loaded before this loop,
                            // and later ones from the previous mball. Each UpdateMember writes mem
                            // plus all changes so far.
                            foreach (var temp in find_member)
                            {
                                // buy_chips adds its price to balance whatever its sign.
                                if (temp.feature == "buy_chips")
                                {
                                    mball = (mball ?? mem).Clone();
                                    mball.balance += temp.price;
                                    await data.UpdateMember(mball);
                                }
                                else if (temp.price < 0)
                                {
                                    // A negative price is a charge. Unless the feature starts with
                                    // pay_to_, it lowers balance, and the named pay_for_ features
                                    // subtract the price from their own balance, which raises it.
                                    // Example: price -10 on pay_for_lane with balance 50 and
                                    // lanesBalance 2 gives balance 40 and lanesBalance 12.
                                    mball = (mball ?? mem).Clone();
                                    if (!temp.feature.StartsWith("pay_to_"))
                                    {
                                        mball.balance += temp.price;
                                    }
                                    if (temp.feature == "pay_for_weapon")
                                    {
                                        mball.weaponBalance -= temp.price;
                                    }
                                    else if (temp.feature == "pay_for_lane")
                                    {
                                        mball.lanesBalance -= temp.price;
                                    }
                                    else if (temp.feature == "pay_for_training")
                                    {
                                        mball.lessonBalance -= temp.price;
                                    }
                                    else if (temp.feature == "pay_for_location")
                                    {
                                        // pay_for_location sets a fresh 365-day paid period
                                        // starting now instead of changing a balance.
                                        mball.lastPaidDateTime = DateTimeOffset.Now;
                                        mball.lastPaidDays = 365;
                                    }
                                    else if (temp.feature == "pay_for_target")
                                    {
                                        mball.targetBalance -= temp.price;
                                    }
                                    else if (temp.feature == "pay_for_ammunition")
                                    {
                                        mball.ammunationBalance -= temp.price;
                                    }
                                    // Each charge is written at once, so a member with three
                                    // charges gets three writes, the last holding all of them.
                                    // Changes with a zero or positive price other than buy_chips
                                    // reach neither branch and are not applied.
                                    await data.UpdateMember(mball);
                                }
                            }
                        }
                        else if (find_member.Count > 0)
                        {

                            // Reached when no change passed the method filter above. Only the
                            // listed features are applied, and each one sets balance to the
                            // server's balance value instead of adding to it.
                            System.Diagnostics.Debug.WriteLine("member had a mutation, updating local values");
                            Member? mball = null;

                            //no_price
                            foreach (var temp in find_member)
                            {
                                if (temp.feature == "free_chips" || temp.feature == "chip_set_value" || temp.feature == "check_in" || temp.feature == "check_out" || temp.feature == "credit_memo")
                                {
                                    // Each clone starts again from mem, not from the previous
                                    // write, so when several listed changes arrive the balance
                                    // from the last one is what stays stored.
                                    mball = mem.Clone();
                                    mball.balance = temp.balance;
                                    await data.UpdateMember(mball);
                                }
                            }
                        }
                    }

                    // Debug output of the chip and lesson balances in localMembers; it changes
                    // nothing.
                    foreach (var membi in localMembers)
                    {
                        System.Diagnostics.Debug.WriteLine($"{membi.Id}, {membi.memberNr} : chips: {membi.balance}, lesson_credit_count: {membi.lessonBalance}");
                    }


                    // Setting do_more_work here starts another full pass after this one.
                    if (check_again == true)
                        do_more_work = true;
                }
            }
            else
            {
                // Also reached when job itself is null.
                System.Diagnostics.Debug.WriteLine("No updated member available");
            }
            } while (do_more_work);

            // Reached only when a pass ends with do_more_work false; the response carries no count
            // of what was synced.
            return new Response_ReadLen() { Success = true, msg = "a.o.k" };
        }
    }
}
