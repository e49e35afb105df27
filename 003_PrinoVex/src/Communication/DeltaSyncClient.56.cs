/*
 * Pushes locally changed records from the device's database to the remote side in one pass. UpSync
 * walks a fixed list of sections in order, most of which pull pending entries from the sync table,
 * skip those whose retry budget is used up or whose retry delay has not passed, reload the full
 * record, log it, and post the whole batch in one request. Signed attendance history and
 * attendance statuses are gathered differently, and deleted user tags get a separate remove call.
 * Any exception stops the remaining sections and makes the method return false; otherwise it
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.dsvutils;



namespace PrinoVex.Communication;


/// <summary>
/// DeltaSyncClient class afgeleid van SyncClient class
/// Deze class is verantwoordelijk voor het uitwisselen van gegevens met het Laravel systeem tussen het Brivevio apparaat en de Cloud
/// </summary>
class DeltaSyncClient : SyncClient, IClient
{
    #region public methods

    /// <summary>
    /// Upsync is een asynchrone methode voor het ophalen van gegevens van het Brivevio apparaat en het weggeven naar de gedefinieerde bestemming
    /// Deze methode kijkt onder andere in de Sync tabel om te kijken welke gegevens er van Brivevio apparaat moeten worden verzonden naar de bestemming (Brivevio op afstand)
    /// Waar nodig is data serialisatie en compressie nodig zodat deze via de router verzonden kunnen worden
    /// </summary>
    public async Task<bool> UpSync()
    {
        // Every section shares this one try block, so an exception in any lookup or send skips all
        // the sections after it. Sections that already posted their batch have still been sent.
        try
        {
            // These two sends run before any section and get only the send method, no record data.
            // Their results are not inspected.
            await new SendMemberChangedDate(SendMethods.POST).send();
            await new SendMemberChangedDateV2(SendMethods.POST).send();
            
            #region Sync Attendance
            
            // Each attendance goes out wrapped in a MemberChangedDateResponse that also carries
            // its sync-table row and the linked paid-in-advance entries, instead of as plain form
            // data like the other sections.
            var tempAttendanceList = new List<MemberChangedDateResponse>();
            // The syncrecid of each sync-table row is the id of the record to send, and it is cast
            // to long for every repository lookup below.
            foreach (var record in await syncTblRepository.FindAllUnsyncedAttendances())
            {
                // This lookup runs before the retry check, so it also happens for rows that are
                // skipped. Its result is used only for the id in the log text.
                var localAttendance = await attendanceRepository.GetByIdAsync((long)record.syncrecid);
                // Retry gate, repeated in most sections: a row is skipped once synccount reaches
                // the length of RETRY_INTERVALS, or while the interval at index synccount has not
                // yet passed since lastsyncdate. For example, with three intervals, synccount 3 is
                // skipped on every run. With synccount 1, lastsyncdate 10:00 and an interval of
                // five minutes at index 1, the row waits until 10:05. The length check comes
                // first, so the index is always in range. A null lastsyncdate falls back to the
                // current time, so with a positive interval the row is still skipped.
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                // When IsNewerRecord returns null, an empty IsNewerRecordResponse takes its place,
                // so reading info below does not fail. Here info is used only in the log line, not
                // to decide whether to send.
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // This second fetch, with the extra true argument, gives the object that is
                // actually sent. The earlier fetch only feeds the log.
                var attendance = await brivevio.attendanceRepository.GetByIdAsync((long)record.syncrecid, true);
                // The three linked objects are set to null on the instance being sent, so they are
                // not carried along in the payload.
                attendance.member = null;
                attendance.hostAttendance = null;
                attendance.associatedAttendance = null;
                // The same text goes to both openLog and sendToLog, a pattern every section
                // repeats for each record it queues.
                var log = "Stuur bijgewerkte aanwezigheids " + localAttendance.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);

                var memberChangedDate = new MemberChangedDateResponse();
                memberChangedDate.attendance = attendance;
                memberChangedDate.syncTbl = record;
                // Paid-in-advance entries are looked up by the attendance id, so they travel with
                // the attendance they belong to.
                memberChangedDate.membersPaidInAdvances = await membersPaidInAdvanceRepository.GetByAttendanceIdAsync(attendance.id);
                tempAttendanceList.Add(memberChangedDate);
            }
            // The batch is posted only when at least one row passed the gate, so an empty section
            // makes no request. The extra string and LoadPbObservation are handed to the sender as
            // they are.
            if (tempAttendanceList.Count > 0)
                await new SendMemberChangedDate(SendMethods.POST, tempAttendanceList.ToArray(), "testmemberData",
                    LoadPbObservation).send();

            #endregion

            #region Sync Caliber
            
            // Calibers follow the common pattern: gate, compare, reload, log, collect, then post
            // once as form data.
            var tempCaliberList = new List<Caliber>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedCalibers())
            {
                // Lookup by the row's syncrecid, done before the gate, used only for the id in the
                // log.
                var localCaliber = await caliberRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The instance reloaded with the true argument is the one that goes into the
                // batch.
                var caliber = await brivevio.caliberRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Kaliber " + localCaliber.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempCaliberList.Add(caliber);
            }
            // Caliber.CreatedFormData turns the whole list into one form payload, so all pending
            // calibers go in a single POST.
            if (tempCaliberList.Count > 0)
                await new SendCaliber(SendMethods.POST, formdata: Caliber.CreatedFormData(tempCaliberList)).send();

            #endregion

            #region Sync Caliber-types
            
            // Caliber types use the same gate and batching. Their rows come from their own
            // unsynced query.
            var tempCaliberTypeList = new List<CaliberTypes>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedCaliberTypes())
            {
                var localCaliberTypes = await caliberTypesRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // This reloaded instance, not the earlier lookup, is what gets sent.
                var caliberTypes = await brivevio.caliberTypesRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Kaliber-type " + localCaliberTypes.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempCaliberTypeList.Add(caliberTypes);
            }
            // One form-data POST covers all caliber types that passed the gate in this run.
            if (tempCaliberTypeList.Count > 0)
                await new SendCaliberTypes(SendMethods.POST, formdata: CaliberTypes.CreatedFormData(tempCaliberTypeList)).send();

            #endregion

            #region Sync Ammunition-categories
            
            // Ammunition categories are gathered the same way, into their own list.
            var tempAmmoCategoryList = new List<AmmunitionCategories>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedAmmunitionCategories())
            {
                var localAmmoCategories = await ammunitionCategoryRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The record is reloaded with the true argument before it joins the batch.
                var ammoCategories = await brivevio.ammunitionCategoryRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Munitie-categorie " + localAmmoCategories.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempAmmoCategoryList.Add(ammoCategories);
            }
            // Posted only when the list is not empty.
            if (tempAmmoCategoryList.Count > 0)
                await new SendAmmunitionCategory(SendMethods.POST, formdata: AmmunitionCategories.CreatedFormData(tempAmmoCategoryList)).send();

            #endregion

            #region Sync Ammunition
            
            // Ammunition rows use the same retry gate and one batch per run.
            var tempAmmoList = new List<Ammunition>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedAmmunition())
            {
                var localAmmunition = await ammunitionRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The instance added to the batch comes from this call.
                var ammunition = await brivevio.ammunitionRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Munitie " + localAmmunition.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempAmmoList.Add(ammunition);
            }
            // All queued ammunition records go out in a single form-data request.
            if (tempAmmoList.Count > 0)
                await new SendAmmunition(SendMethods.POST, formdata: Ammunition.CreatedFormData(tempAmmoList)).send();

            #endregion

            #region Sync Wallet
            
            // Wallet transactions are collected in a list that is only posted if it ends up
            // non-empty.
            var tempWalletList = new List<WalletTransactionHistory>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedWallets())
            {
                // Unlike the other sections, wallets check only the retry count, not the delay. A
                // row with synccount below the length of RETRY_INTERVALS is resent on every run,
                // however recently it was last tried.
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length)
                        continue;
                            
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv)
                                   ??
                                   new IsNewerRecordResponse();
                // There is no separate earlier lookup here, so the id in the log comes from this
                // fetched record itself.
                var wallet = await walletTransactionHistoryRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte wallet " + wallet.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempWalletList.Add(wallet);
            }
            // One form-data POST for every wallet row that was not skipped.
            if (tempWalletList.Count > 0)
                await new SendWallets(SendMethods.POST, formdata: WalletTransactionHistory.CreatedFormData(tempWalletList)).send();

            #endregion

            #region Sync Totals
            
            // Sales totals skip the early lookup too. The gate runs first and the record is
            // fetched only for rows that pass.
            var tempTotalCashList = new List<SalesDataHistory>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedTotalCash())
            {
                // Same count-and-delay gate as in most sections, so the example on the attendance
                // gate holds here as well.
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv)??
                                   new IsNewerRecordResponse();
                // The fetched record supplies both the logged id and the item that gets sent.
                var totalCash = await brivevio.salesDataHistoryRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte TotalCash " + totalCash.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempTotalCashList.Add(totalCash);
            }
            // Totals are posted as one form-data batch.
            if (tempTotalCashList.Count > 0)
                await new SendTotalCash(SendMethods.POST, formdata: SalesDataHistory.CreatedFormData(tempTotalCashList)).send();

            #endregion

            // Signed attendance history does not go through the sync table or the retry gate.
            // Every stored row is read on each run.
            var attendanceRecords = await attendanceRecordRepository.FindAllAsync();
            if (attendanceRecords.Count > 0) {
                var addToSend = new List<AttendanceHistory>();
                foreach(var ar in attendanceRecords){
                    // Keeps only the first row for each attendanceId and type pair. For example,
                    // rows (5, in), (5, in), (5, out) become (5, in), (5, out). The check scans
                    // the kept list for each row, so the work grows with the square of the row
                    // count.
                    if((from sar in addToSend where sar.attendanceId == ar.attendanceId && sar.type == ar.type select sar).Any())
                        continue;

                    addToSend.Add(ar);
                }

                // The deduplicated rows are sent as one array whenever any rows exist.
                await new SendSignedAttendance(SendMethods.POST, addToSend.ToArray()).send();
            }

            #region Sync Statuses
            
            // Statuses go the other way round: every status type is read, and each one is sent
            // only if a sync-table row for it passes the gate.
            foreach (var status in await attendanceStatusTypeRepository.FindAllAsync())
            {
                // The unsynced status rows are fetched again for each status inside this query.
                // The where clauses are the gate turned around: count below the interval count,
                // and the interval since lastsyncdate already passed.
                if ((from record in await syncTblRepository.FindAllUnsyncedStatuses()
                        where record.syncrecid == status.id
                        where record.synccount < brivevio.RETRY_INTERVALS.Length
                        where DateTime.Now >= (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount]
                        select record).Any())
                {
                    // Each qualifying status is sent on its own with a separate call, not batched
                    // with the others.
                    await new SendAttendanceStatus().Send(status);
                }
            }

            #endregion

            #region Sync Member-categories
            
            // Member categories use the common pattern with one form-data batch.
            var tempCategoryList = new List<MemberCategories>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedCategories())
            {
                // Lookup used only for the id in the log. It runs before the gate.
                var localcategory = await memberCategoriesRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The instance reloaded with the true argument is the one collected for sending.
                var category = await brivevio.memberCategoriesRepository.GetByIdAsync((long)record.syncrecid, true);
                var log = "Stuur bijgewerkte category " + localcategory.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempCategoryList.Add(category);
            }
            // All pending categories are posted together.
            if (tempCategoryList.Count > 0)
                await new SendCategory(SendMethods.POST, formdata: MemberCategories.CreatedFormData(tempCategoryList)).send();

            #endregion

            #region Sync Targets
            
            // Targets are collected into one batch after the usual gate.
            var tempTargetsList = new List<Target>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedTargets())
            {
                var localTarget = await targetRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The record fetched with the true argument is the one that is queued.
                var target = await brivevio.targetRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte target " + localTarget.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempTargetsList.Add(target);
            }
            // Posted only when at least one target passed the gate.
            if (tempTargetsList.Count > 0)
                await new SendTarget(SendMethods.POST, formdata: Target.CreatedFormData(tempTargetsList)).send();

            #endregion

            #region Sync User-roles
            
            // User roles follow the same flow as the sections above.
            var tempUserRoleList = new List<UserRoles>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedUserRoles())
            {
                var localUserRoles = await userRoleRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // Reloaded instance, added to the batch after logging.
                var userRoles = await brivevio.userRoleRepository.GetByIdAsync((long)record.syncrecid, true);
                var log = "Stuur bijgewerkte user roles " + localUserRoles.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempUserRoleList.Add(userRoles);
            }
            // One form-data POST holds every queued user role.
            if (tempUserRoleList.Count > 0)
                await new SendUserRoles(SendMethods.POST, formdata: UserRoles.CreatedFormData(tempUserRoleList)).send();

            #endregion

            #region Sync Weapon-categories
            
            // Weapon categories, gated and batched like the others.
            var tempWeaponCategoryList = new List<WeaponCategory>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedWeaponCategories())
            {
                var localWeaponCategory = await weaponCategoryRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // This fetch gives the instance that is sent.
                var weaponCategory = await brivevio.weaponCategoryRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Wapencategorie " + localWeaponCategory.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempWeaponCategoryList.Add(weaponCategory);
            }
            // Sent in one request when the list is not empty.
            if (tempWeaponCategoryList.Count > 0)
                await new SendWeaponCategory(SendMethods.POST, formdata: WeaponCategory.CreatedFormData(tempWeaponCategoryList)).send();

            #endregion

            #region Sync Weapon-types
            
            // Weapon types: same gate, same single batch.
            var tempWeaponTypesList = new List<WeaponTypes>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedWeaponTypes())
            {
                var localWeaponType = await weaponTypesRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The record from this call is what gets collected.
                var weaponType = await brivevio.weaponTypesRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Wapentype " + localWeaponType.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempWeaponTypesList.Add(weaponType);
            }
            // Posted as form data only if something was queued.
            if (tempWeaponTypesList.Count > 0)
                await new SendWeaponTypes(SendMethods.POST, formdata: WeaponTypes.CreatedFormData(tempWeaponTypesList)).send();

            #endregion

            #region Sync User-tag-types
            
            // User tag types use the common flow with their own unsynced query and list.
            var tempUserTagTypeList = new List<UserTagTypes>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedUserTagTypes())
            {
                var localUserTagType = await userTagTypesRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The reloaded instance is what joins the batch.
                var userTagType = await brivevio.userTagTypesRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Wapentype " + localUserTagType.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempUserTagTypeList.Add(userTagType);
            }
            // One form-data POST for all queued user tag types.
            if (tempUserTagTypeList.Count > 0)
                await new SendUserTagTypes(SendMethods.POST, formdata: UserTagTypes.CreatedFormData(tempUserTagTypeList)).send();

            #endregion

            #region Sync User-tags
            
            // User tags are split two ways. Tags that are not deleted are batched as usual, while
            // deleted ones each trigger their own remove call.
            var tempUserTagList = new List<UserTags>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedUserTags())
            {
                // Unlike most sections, the result of this early lookup decides the path below
                // through its deleted flag.
                var localUserTag = await userTagsRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The true-argument fetch gives the instance that is batched for tags that are not
                // deleted.
                var userTag = await brivevio.userTagsRepository.GetByIdAsync((long)record.syncrecid, true);
                
                // A missing local tag is handled like one that is not deleted. It is logged, and
                // then added only if the second fetch found it.
                if (localUserTag is null || !localUserTag.deleted)
                {
                    // The log uses the row's syncrecid instead of the tag's id, so it still works
                    // when the local lookup returned null.
                    var log = "Stuur bijgewerkte user-tags " + record.syncrecid + " - " + isLocalNewer.info;
                    brivevio.openLog(log);
                    brivevio.sendToLog(log);
                    // A null result from the second fetch is not added, so the batch never holds
                    // null entries.
                    if (userTag != null)
                        tempUserTagList.Add(userTag);
                    // Without this continue, tags that are not deleted would fall into the removal
                    // path below.
                    continue;
                }

                // Deleted tags are not posted with the batch. A separate remove request is sent
                // for each one.
                var removeMemberResponse =
                    await new RemoveUserFromMember(SendMethods.POST).Send(localUserTag);
                // A successful removal is only logged. The sync-table row is not removed in this
                // branch.
                if (removeMemberResponse != null && removeMemberResponse.success)
                {
                    var log = "Update user-tags record met info verwijderen";
                    brivevio.openLog(log);
                    brivevio.sendToLog(log);
                }
                // Als response niet success is dan verwijderen bestaat mogelijk niet
                else
                {
                    var log = "Sync user-tags verwijderen response niet success";
                    brivevio.openLog(log);
                    brivevio.sendToLog(log);
                    // With no response there is no result code to inspect, so the row stays
                    // pending for a later run.
                    if (removeMemberResponse == null)
                        continue;

                    // The result code decides whether the row can be dropped when the removal
                    // failed.
                    HandleErrorCodes handleErrorCode = removeMemberResponse.resultCode;
                    switch (handleErrorCode)
                    {
                        // When the club, member or tag type no longer exists on the remote side,
                        // the sync-table row for this tag is removed so it stops being retried.
                        // Any other code leaves the row in place.
                        case HandleErrorCodes.clubDoestNotExist:
                        case HandleErrorCodes.memberDoestNotExist:
                        case HandleErrorCodes.userTagTypeDoestNotExist:
                            // Ga verder de user-tag weghalen uit sync lijst
                            removeSynctblrecord((long) record.syncrecid);
                            break;
                    }
                }
            }
            // Tags that are not deleted go out together as one form-data batch.
            if (tempUserTagList.Count > 0)
                await new SendUserTags(SendMethods.POST, formdata: UserTags.CreatedFormData(tempUserTagList)).send();

            #endregion

            //Weapons
            #region Sync Weapons
            
            var tempWeaponList = new List<Weapons>();
            // Weapons follow the common gate-and-batch flow.
            foreach (var record in await syncTblRepository.FindAllUnsyncedWeapons())
            {
                // Lookup only for the id in the log text. It runs before the gate.
                var localWeapon = await weaponsRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // This instance is the one that is sent.
                var weapon = await brivevio.weaponsRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte Wapen " + localWeapon.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempWeaponList.Add(weapon);
            }
            // All queued weapons are posted in one request.
            if (tempWeaponList.Count > 0)
                await new SendWeapon(SendMethods.POST, formdata: Weapons.CreatedFormData(tempWeaponList)).send();

            #endregion

            #region Sync canteenitems
            
            // Canteen items, same flow. The form data is passed by position instead of by the
            // named formdata argument.
            var tempCanteenItemsList = new List<CanteenItems>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedCanteenItems())
            {
                var localCanteenItem = await canteenItemsRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The reloaded item is what is collected.
                var canteenItem = await brivevio.canteenItemsRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte canteenArticle " + localCanteenItem.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempCanteenItemsList.Add(canteenItem);
            }
            // One POST for all pending canteen items.
            if (tempCanteenItemsList.Count > 0)
                await new SendCanteenItem(SendMethods.POST, CanteenItems.CreatedFormData(tempCanteenItemsList)).send();

            #endregion

            #region Sync weapon handout history

            // Weapon handout history rows are gathered the same way into their own list.
            var tempWeaponHandoutHistoryList = new List<WeaponsHandoutHistory>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedWeaponHandoutHistories())
            {
                var localCanteenItem =  await weaponsHandoutHistoryRepository.GetByIdAsync((long)record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long) record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                    new IsNewerRecordResponse();
                // The instance fetched with the true argument is added to the batch.
                var weaponsHandoutHistory = await brivevio.weaponsHandoutHistoryRepository.GetByIdAsync((long) record.syncrecid, true);

                var log = "Stuur bijgewerkte weaponhandouthistory " + localCanteenItem.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempWeaponHandoutHistoryList.Add(weaponsHandoutHistory);
            }
            // Sent as one form-data payload when the list is not empty.
            if (tempWeaponHandoutHistoryList.Count > 0)
                await new SendWeaponHandoutHistory(SendMethods.POST, WeaponsHandoutHistory.CreatedFormData(tempWeaponHandoutHistoryList)).send();

            #endregion

            #region SyncIntroduceeRegister

            // Introducee register entries use the same gate and batch.
            var tempIntroduceeList = new List<IntroduceeRegister>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedIntroduceeRegisters())
            {
                var localIntroduceeRegister = await introduceeRegisterRepository.GetByIdAsync((long) record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long) record.syncrecid, record.localmodified, record.lastModifiedSrv) ?? 
                    new IsNewerRecordResponse();
                // This fetch supplies the entry that gets sent.
                var introduceeRegister = await brivevio.introduceeRegisterRepository.GetByIdAsync((long) record.syncrecid, true);

                var log = "Stuur bijgewerkte weaponhandouthistory " + localIntroduceeRegister.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempIntroduceeList.Add(introduceeRegister);  
            }
            // Posted together in one request.
            if (tempIntroduceeList.Count > 0)
                await new SendIntroduceeRegister(SendMethods.POST, IntroduceeRegister.CreatedFormData(tempIntroduceeList)).send();

            #endregion

            #region Sync Sytarex

            #region SytarexTypes

            // Sytarex types open the nested Sytarex sections, which run in the order types, cards,
            // results.
            var tempSytarexTypeList = new List<SytarexTypes>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedSytarexTypes())
            {
                var localSytarexType = await sytarexTypesRepository.GetByIdAsync((long) record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long) record.syncrecid, record.localmodified, record.lastModifiedSrv) ?? new IsNewerRecordResponse();

                // Reloaded instance collected for sending.
                var sytarexTypes = await brivevio.sytarexTypesRepository.GetByIdAsync((long) record.syncrecid, true);

                var log = "Stuur bijgewerkte ICCtype " + localSytarexType.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempSytarexTypeList.Add(sytarexTypes);
            }
            // Form-data batch for the types.
            if (tempSytarexTypeList.Count > 0)
                await new SendSytarexTypes(SendMethods.POST, SytarexTypes.CreatedFormData(tempSytarexTypeList)).send();

            #endregion

            #region Cards

            // Cards are gated like the rest, but are sent in a different shape.
            var tempSytarexCardList = new List<SytarexCards>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedSytarexCards())
            {
                var localSytarexCard = await sytarexCardsRepository.GetByIdAsync((long) record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long) record.syncrecid, record.localmodified, record.lastModifiedSrv) ?? new IsNewerRecordResponse();

                // This instance goes into the card list.
                var sytarexCards = await brivevio.sytarexCardsRepository.GetByIdAsync((long) record.syncrecid, true);

                var log = "Stuur bijgewerkte SYTAREXCard " + localSytarexCard.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempSytarexCardList.Add(sytarexCards);
            }
            // Cards go out as a plain array instead of through CreatedFormData.
            if (tempSytarexCardList.Count > 0)
                await new SendSytarexCards(SendMethods.POST, tempSytarexCardList.ToArray()).send();

            #endregion

            #region Results

            // Results follow the types and cards and use the same gate.
            var tempSytarexResultList = new List<SytarexResults>();
            foreach (var record in await syncTblRepository.FindAllUnsyncedSytarexResults())
            {
                var localSytarexResult = await sytarexResultsRepository.GetByIdAsync((long) record.syncrecid);
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;
                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long) record.syncrecid, record.localmodified, record.lastModifiedSrv) ?? new IsNewerRecordResponse();

                // The reloaded result is what is queued.
                var sytarexResults = await brivevio.sytarexResultsRepository.GetByIdAsync((long) record.syncrecid, true);

                var log = "Stuur bijgewerkte SYTAREXResult " + localSytarexResult.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempSytarexResultList.Add(sytarexResults);
            }
            // One form-data POST for all pending results.
            if (tempSytarexResultList.Count > 0)
                await new SendSytarexResult(SendMethods.POST, SytarexResults.CreatedFormData(tempSytarexResultList)).send();

            #endregion

            #endregion

            #region Sync Settings
            
            // Sync settings
            var tempSettingsList = new List<Setting>();
            // Settings gate first and fetch afterwards, so skipped rows cost no lookup.
            foreach (var record in await syncTblRepository.FindAllUnsyncedSettings())
            {
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;

                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // The fetched setting supplies both the logged id and the item that is sent.
                var settings = await brivevio.settingRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte setting " + settings.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempSettingsList.Add(settings);
            }

            // All queued settings are posted together.
            if (tempSettingsList.Count > 0)
                await new SendSettings(SendMethods.POST, formdata: Setting.CreatedFormData(tempSettingsList)).send();

            #endregion

            #region Sync UserSettings
            
            // Sync usersettings
            var tempUserSettingsList = new List<UserSettings>();
            // User settings are the last section and are handled like settings.
            foreach (var record in await syncTblRepository.FindAllUnsyncedUserSettings())
            {
                if (record.synccount >= brivevio.RETRY_INTERVALS.Length || DateTime.Now < (record.lastsyncdate ?? DateTime.Now) + brivevio.RETRY_INTERVALS[record.synccount])
                    continue;

                var isLocalNewer = await brivevio.syncTblRepository.IsNewerRecord((long)record.syncrecid, record.localmodified, record.lastModifiedSrv) ??
                                   new IsNewerRecordResponse();
                // One fetch per row that passes the gate serves both the log and the batch.
                var userSettings =  await brivevio.userSettingRepository.GetByIdAsync((long)record.syncrecid, true);

                var log = "Stuur bijgewerkte user setting " + userSettings.id + " - " + isLocalNewer.info;
                brivevio.openLog(log);
                brivevio.sendToLog(log);
                tempUserSettingsList.Add(userSettings);
            }

            // Form data is passed by position. The POST happens only if the list is not empty.
            if (tempUserSettingsList.Count > 0)
                await new SendUserSettings(SendMethods.POST, UserSettings.CreatedFormData(tempUserSettingsList)).send();

            #endregion


            // True only means every section ran without an exception. The results of the
            // individual sends are not checked here.
            return true;
        }
        catch (Exception ex)
        {
            // The exception is logged only when it has a stack trace. Otherwise it is swallowed
            // silently and the method still returns false.
            if (!string.IsNullOrWhiteSpace(ex.StackTrace))
            {
                brivevio.openLog(Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.Message);
                // Debug.Print is compiled only into DEBUG builds, so in release builds the only
                // record is the openLog entry above.
                System.Diagnostics.Debug.Print(ex.StackTrace);
                System.Diagnostics.Debug.Print(ex.Message);
            }
        }
        // Reached only through the catch, so false always means some section threw.
        return false;
    }

    #endregion
}
