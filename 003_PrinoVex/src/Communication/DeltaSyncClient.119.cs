/*
 * Keeps the app's local database in step with the web API, one record type at a time, in both
 * directions. Download methods ask syncDBRepos for the sync record and fetch from apiRepository
 * the records changed since its LastSendUploadTime. They convert them with the Make... helpers and
 * save them through the matching local service. Most also stamp each record back on the server
 * with an AndroidTime call, and when updateTime is set they store the newest server Modified as
 * the next lower bound. The per-item upload methods post given items one at a time and mark
 * accepted ones synced, while members go up as one batch that is resent in rounds while any
 * remain. Most methods catch exceptions, return false and show the error only when debug is set,
 * and they treat a null sync record as nothing to do.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Fucntionality.Helpers;
using PrinoVex.Pages.Loading.Models;
using EASendMail;
using FluentFTP;
using Syncfusion.UI.Maui.Popup;
using System.Numerics;
using System.Security.Cryptography;
using static PrinoVex.Communication.CommunicationBasics;
using static PrinoVex.Database.Dataclasses;
using static PrinoVex.Fucntionality.Helpers.DevelopmentHelper;
using static Mollie.Api.Models.Payment.SequenceType;

namespace PrinoVex.Communication;

/// <summary>
/// Every public method answers with a Task&lt;bool&gt;. The upload loops that have no try block let
/// API exceptions reach the caller instead of turning them into false.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Sends locally changed members in rounds. Each round collects the pending members, posts them
    /// as one JSON payload to syncMembersDataFrom, and lets HandleSyncResponsePayload turn the
    /// reply into the result.
    /// </summary>
    public async Task<bool> UploadMemberChanges(bool checkOnly = false)
    {
        // ReturnMembersToSend is called afresh in every recursive round, so the rounds stop only
        // when it comes back empty or a round's post does not succeed.
        var recordsToSend = ReturnMembersToSend();

        // With checkOnly set, a non-empty pending set answers true at once without posting. With
        // nothing pending, the method carries on to the post even when checkOnly is set.
        if (checkOnly && recordsToSend.Any()) { return true; }

        bool result = false;
        try
        {
            // The same payload is posted and also handed to HandleSyncResponsePayload together
            // with the response, so the reply can be checked against what was sent.
            var changedRecordsJson = GetChangesToSends<MemberChangedDateResponse>(recordsToSend);

            var postResult = await clientAPIHttps.PostAsync($"syncMembersDataFrom", changedRecordsJson);

            result = await HandleSyncResponsePayload(postResult, changedRecordsJson);

            //Als er een succesvolle upcall is geweest en er wat te syncen was dan wordt het volgende meteen gedaan daarna
            //Er zou nog meer records kunnen zijn
            if (result && recordsToSend.Any()) { await UploadMemberChanges(); }

        }
        catch (HttpRequestException hrex)
        {
            // Transport failures from the post end up here. They are shown only when debug is set,
            // and result stays false.
            if (debug) { await HttpRequestExceptionDisplay(hrex); }
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        // Only the first round's outcome is returned. The results of the recursive rounds are not
        // folded into it.
        return result;
    }

    /// <summary>
    /// Pulls members changed on the server since the stored sync time, attaches their additional
    /// info and saves each member locally. There is no comparison against local Modified values, so
    /// the server copy always overwrites.
    /// </summary>
    public async Task<bool> DownloadMemberChanges(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            // HasRecordsWithChanges is called twice. The first call returns the sync record that
            // supplies LastSendUploadTime and Index; the overload with the extra true argument
            // returns the ids passed to the member query. A null record means there is nothing to
            // pull and counts as success.
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            List<int> recordIds = syncDBRepos.HasRecordsWithChanges(updateTime, true);

            List<MemberChangedDateResponse> members = await apiRepository.DownloadMemberChangedList(record.LastSendUploadTime, recordIds);
            // An empty server answer counts as success and leaves the sync time where it was.
            if (!members.Any()) { return true; }

            // The additional-info list is fetched whole, not filtered by time. A member whose
            // AdditionalInfoId has no match gets null.
            List<MemberAdditionalInfo> memberAdditionalInfos = await apiRepository.DownloadMemberAdditionalInfoList();

            List<Member> memberList = members.Select(member =>
            {
                int additionalInfoId = member.AdditionalInfoId;
                MemberAdditionalInfo memberAdditionalInfo = memberAdditionalInfos.FirstOrDefault(p => p.Id == additionalInfoId);

                var memberObj = MakeMember(member);
                memberObj.MemberAdditionalInfo = memberAdditionalInfo;

                return memberObj;
            }).ToList();

            // The new sync time is the newest Modified among the downloaded members. For example,
            // members stamped 10:00 and 10:05 move it to 10:05, so the next call asks only for
            // later changes. members is non-empty here, so Max has a value.
            newLastUploadTime = memberList.Max(m => m.Modified);
            foreach (var newMember in memberList)
            {
                // Every downloaded member is saved, replacing any local copy regardless of which
                // side changed last.
                syncDBRepos.MemberSave(newMember);
            }

            // With updateTime false the members are still saved but the stored time stays put, so
            // the same changes come back on the next call.
            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            //Als er een succesvolle upcall is geweest en er wat te syncen was dan wordt het volgende meteen gedaan daarna
            //Er zou nog meer records kunnen zijn
            if (result && members.Any()) { await DownloadMemberChanges(updateTime); }

            result = true;
        }
        catch (Exception ex)
        {
            // Unlike most methods here, the exception is shown whether or not debug is set.
            await ExceptionHelper.DisplayException("", ex);
        }

        return result;
    }


    /// <summary>
    /// Posts each given attendance entry one by one. An accepted entry is marked synced with the
    /// current time and updated locally; a rejected one is left as it was.
    /// </summary>
    public async Task<bool> AddAttendance(List<AttendanceHistory> attendances)
    {
        List<AttendanceHistory> addedAttendances = new();

        var attendance = await _attendanceService.GetNonSyncedAttendance();

        foreach (var attendanceDate in attendances)
        {
            bool phone = await apiRepository.AddAttendance(attendanceDate);
            // busyLoading grows by 10 per entry whether or not the API accepted it, so it counts
            // attempts: five entries add 50.
            busyLoading += 10;
            if (phone)
            {
                attendanceDate.Synced = true;
                attendanceDate.SyncTime = DateTime.Now;
                _attendanceService.UpdateSyncAttendanceHistory(attendanceDate);
                addedAttendances.Add(attendanceDate);
            }
        }
        // Returns true even when every post was rejected. There is no try block, so an exception
        // from the API call reaches the caller and stops the loop midway, with earlier entries
        // already marked.
        return true;
    }

    /// <summary>
    /// Pulls calibers changed since the stored sync time and merges them locally. The other Get...2
    /// methods repeat this pattern: read the sync record, fetch changes since its
    /// LastSendUploadTime, convert them, save each one unless the local copy has a strictly newer
    /// Modified, report each id back with an AndroidTime call, then store the newest server
    /// Modified.
    /// </summary>
    public async Task<bool> GetCalibers2(bool updateTime = true)
    {
        bool result = false;
        // DateTime.Now is only a starting value. It is replaced by the newest server Modified
        // before anything is stored.
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            // The record gives LastSendUploadTime, the lower bound for the server queries, and
            // Index, the slot written back at the end. Null means nothing to sync and returns
            // true.
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetCaliberSyncChangedRecords(record.LastSendUploadTime);

            // Only caliber types changed since the same time are fetched. A caliber whose type did
            // not change therefore gets a null lookup result passed to MakeCaliberType.
            var caliberTypes = await apiRepository.GetCaliberTypeSyncChangedRecords(record.LastSendUploadTime);

            List<Caliber> calibers = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeCaliber(getSyncItem);
                saveObj.CaliberType = MakeCaliberType(caliberTypes.FirstOrDefault(p => p.Id == getSyncItem.CaliberTypeId));
                return saveObj;
            }).ToList();

            // This check comes before Max because Enumerable.Max throws on an empty sequence. An
            // empty answer returns true and keeps the old sync time.
            if (!getSyncItems.Any()) { return true; }
            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newCaliber in calibers)
            {
                Caliber? localItem = _caliberService.GetItem(newCaliber.Id);
                if (localItem != null)
                {
                    // Ties go to the server: with equal Modified values the incoming record is
                    // saved again. Only a strictly newer local copy is kept.
                    if (newCaliber.Modified >= localItem.Modified)
                    {
                        _caliberService.CaliberSave(newCaliber);
                    }
                }
                else
                {
                    _caliberService.CaliberSave(newCaliber);
                }
                // The AndroidTime call runs for every downloaded caliber, including those skipped
                // because the local copy was newer, and its result is not checked.
                await apiRepository.UpdateCaliberAndroidTime(newCaliber.Id, DateTime.Now);
            }

            // With updateTime false the merge still happens but the sync time is kept, so the same
            // records are fetched again next time.
            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            // Any failure, such as an AndroidTime call throwing midway, leaves earlier records
            // saved, skips the sync-time update and returns false.
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed ammunition together with its caliber, caliber type and category. The local
    /// Quantity is kept in place of the server value.
    /// </summary>
    public async Task<bool> GetAmmunitions2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            // All four lookups are limited to records changed since the same time. Related
            // calibers, caliber types or categories that did not change are missing from these
            // lists, and their FirstOrDefault lookups yield null.
            var caliebers = await apiRepository.GetCaliberSyncChangedRecords(record.LastSendUploadTime);

            var caliberTypesApi = await apiRepository.GetCaliberTypeSyncChangedRecords(record.LastSendUploadTime);

            var ammunitionCategories = await apiRepository.GetAmmunitionCategorySyncChangedRecords(record.LastSendUploadTime);
            var ammunitions = await apiRepository.GetAmmunitionSyncChangedRecords(record.LastSendUploadTime);

            List<Ammunition> ammunitionList = ammunitions.Select(ammunition =>
            {
                var saveObj = MakeAmmunition(ammunition);
                // MakeCaliber receives the lookup result, which may be null. The caliber and its
                // type are attached only when MakeCaliber returns a non-null value.
                Caliber caliber = MakeCaliber(caliebers.FirstOrDefault(p => p.Id == ammunition.CaliberId));
                if (caliber != null)
                {
                    caliber.CaliberType = MakeCaliberType(caliberTypesApi.FirstOrDefault(p => p.Id == caliber.CaliberTypeId));
                    saveObj.Caliber = caliber;
                }

                // The category is attached through MakeAmmunitionCategory whether or not a match
                // was found.
                saveObj.AmmunitionCategory = MakeAmmunitionCategory(ammunitionCategories.FirstOrDefault(p => p.Id == ammunition.AmmunitionCategoryId));
                return saveObj;
            }).ToList();

            // There is no emptiness check before this line. An empty ammunition list makes Max
            // throw, so the catch returns false and the sync time does not move.
            newLastUploadTime = ammunitions.Max(m => m.Modified);
            foreach (var newAmmunition in ammunitionList)
            {
                Ammunition? localItem = _ammunitionService.GetItem(newAmmunition.Id);

                // Local stock wins over the server: with local Quantity 40 and server 100, 40 is
                // kept, and only an item new to this device takes the server Quantity. This runs
                // before the Modified check, so it applies to whichever copy gets saved.
                newAmmunition.Quantity = localItem?.Quantity ?? newAmmunition.Quantity;

                if (localItem != null)
                {
                    if (newAmmunition.Modified >= localItem.Modified)
                    {
                        _ammunitionService.AmmunitionSave(newAmmunition);
                    }
                }
                else
                {
                    _ammunitionService.AmmunitionSave(newAmmunition);
                }
                // As with calibers, every downloaded item is reported back, whether it was saved
                // or not.
                await apiRepository.UpdateAmmunitionAndroidTime(newAmmunition.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Uses the same per-item loop as AddAttendance, here for wallet transactions. Accepted ones
    /// are marked synced and saved locally, rejected ones stay untouched, and busyLoading rises by
    /// 10 each.
    /// </summary>
    public async Task<bool> AddWalletTransactions(List<WalletTransactionHistory> transactions)
    {
        List<WalletTransactionHistory> addedWalletTransactions = new();

        foreach (var transaction in transactions)
        {
            bool phone = await apiRepository.AddWalletTransactionHistory(transaction);
            busyLoading += 10;
            if (phone)
            {
                transaction.Synced = true;
                transaction.SyncTime = DateTime.Now;
                _walletService.WalletTransactionHistorySave(transaction);
                addedWalletTransactions.Add(transaction);
            }
        }

        // Always true when the loop finishes. Without a try block, an exception from the API call
        // reaches the caller.
        return true;
    }

    /// <summary>
    /// Uses the same per-item loop again, for sales records. It adds 10 to busyLoading per record
    /// and marks and saves only the accepted ones.
    /// </summary>
    public async Task<bool> AddSalesDataHistory(List<SalesDataHistory> sales)
    {
        foreach (var sale in sales)
        {
            bool phone = await apiRepository.AddSalesDataHistory(sale);
            busyLoading += 10;
            if (phone)
            {
                sale.Synced = true;
                sale.SyncTime = DateTime.Now;
                _salesDataHistoryService.SalesDataHistorySave(sale);
            }
        }
        return true;
    }

    /// <summary>
    /// Fetches the attendance history for one date only when nothing is stored locally for that
    /// date. Once a local entry exists the server is not asked again, so later server changes for
    /// that date are not picked up here.
    /// </summary>
    public async Task<bool> GetAttendanceHistory(DateTime date )
    {
        var existingHistory = await _attendanceService.GetItemByDate(date);
        if (existingHistory != null) { return true; } // already stored locally

        var attendanceHistory = await apiRepository.DownloadAttendanceHistory(date);
        // The downloaded result is saved as given. There is no try block, so API or save failures
        // reach the caller.
        await _attendanceService.AttendanceHistorySave(attendanceHistory);

        return true;
        
    }


    public async Task<bool> GetAttendaceChanges(DateTime until, bool updateTime = true)
    {
        return true;
    }

    /// <summary>
    /// Downloads today's attendance schedule, optionally narrowed to the given attendance ids. It
    /// rebuilds each entry against local members and status types, stores its table histories, and
    /// saves the set as a schedule.
    /// </summary>
    public async Task<bool> GetAttendaceSchedule(List<int>? ids = null, bool updateTime = true)
    {
        bool result = false;

        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            // Date is today's date with the time part cut off. A null ids list is passed through
            // as it is.
            AttendanceScheduleRequest attendanceScheduleRequest = new()
            {
                Date = DateTime.Now.Date,
                AttendanceIds = ids,
            };

            List<AttendanceHistory> getAttendanceList = await apiRepository.DownloadAttendanceHistory(attendanceScheduleRequest);

            // Status types are downloaded in full and members are read from the local database.
            // Both are used to resolve the ids on each server entry.
            var attendanceStatusTypes = await apiRepository.DownloadAttendaceStatusTypes();
            var members = _memberService.GetAll();

            // Table histories are saved before the mapping, so the entries it returns can be
            // attached to attendance rows by AttendanceId below.
            var tableSave = await _tableService.TableHistorySave(getAttendanceList);

            getAttendanceList = getAttendanceList.Select(a =>
            {
                var targetAttandanceStatusType = attendanceStatusTypes
                    .FirstOrDefault(p => p.Id == a.AttendanceStatusTypeId);

                var member = members.FirstOrDefault(p => p.Id == a.MemberId);
                // The local row found by the server attendance id supplies the rebuilt entry's Id;
                // when no local row has that attendance id, the Id is 0.
                var attHist = _attendanceService.GetItemByAttendanceId(a.Id);

                // When a status type or member lookup fails, the object is null but the id falls
                // back to the server's value, so the row keeps its reference. Every rebuilt entry
                // is marked synced as of now.
                return new AttendanceHistory
                {
                    Id = attHist?.Id ?? 0,
                    AttendanceStatusType = targetAttandanceStatusType,
                    AttendanceStatusTypeId = targetAttandanceStatusType?.Id ?? a.AttendanceStatusTypeId,
                    Member = member,
                    Date = a.Date,
                    MemberId = member?.Id ?? a.MemberId, 
                    Synced = true,
                    SyncTime = DateTime.Now,
                    TableHistory = tableSave.FirstOrDefault(t => t.AttendanceId == a.Id),
                };
            }).ToList();

            // The date passed along is that of the last entry, or today when the list is empty.
            await _attendanceService.AttendanceHistoryScheduleSave(getAttendanceList.LastOrDefault()?.Date ?? DateTime.Now.Date, getAttendanceList);

            // The stored time is the DateTime.Now taken at the start of the method, since nothing
            // here replaces it with a server Modified value.
            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Compares today's server schedule with an existing list and creates local histories only for
    /// server entries the list does not yet reference. It then saves the whole server schedule as
    /// synced.
    /// </summary>
    public async Task<bool> GetAttendaceSchedule(List<AttendanceHistory> existingList, bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; }

            AttendanceScheduleRequest attendanceScheduleRequest = new()
            {
                Date = DateTime.Now.Date
            };

            List<AttendanceHistory> getAttendanceList = await apiRepository.DownloadAttendanceHistory(attendanceScheduleRequest);
            var attendanceStatusTypes = await apiRepository.DownloadAttendaceStatusTypes();
            var members = _memberService.GetAll();

            // A server entry counts as missing when no item in existingList has an Attendance with
            // the same Id. Every item in existingList must carry an Attendance, because its Id is
            // read here.
            List<Attendance> missingAttendances = getAttendanceList
                .Where(serverAttendance => !existingList.Any(existingAttendance => existingAttendance.Attendance.Id == serverAttendance.Id))
                .ToList();
            // Table histories for the missing entries are created first. Their ids are attached
            // below by matching TableId to the entry's id, giving 0 when nothing matches.
            var tableSave = await _tableService.AddMissingTableHistories(missingAttendances);

            if (missingAttendances.Any())
            {
                // Null entries are dropped only for the mapping; AddMissingTableHistories has
                // already received the unfiltered list.
                var notNullMissingSave = missingAttendances.Where(missingSave => missingSave != null).ToList();
                List<AttendanceHistory> missingHistory = notNullMissingSave.Select(a =>
                {
                    // Find the attendance status type that matches the AttendanceStatusTypeId
                    var targetAttandanceStatusType = attendanceStatusTypes
                        .FirstOrDefault(p => p.Id == a.AttendanceStatusTypeId);

                    var member = members.FirstOrDefault(p => p.Id == a.MemberId);

                    // There is no null fallback here. A status type or member that is not found
                    // makes the Id read throw, and the catch returns false before these histories
                    // are saved; the table histories created above remain. Synced copies the
                    // server entry's flag.
                    return new AttendanceHistory
                    {
                        AttendanceStatusType = targetAttandanceStatusType,
                        AttendanceStatusTypeId = targetAttandanceStatusType.Id,
                        Member = member,
                        Date = a.Date,
                        MemberId = member.Id,
                        Synced = a.Synced,
                        SyncTime = DateTime.Now,
                        TableHistoryId = tableSave.Where(t => t.TableId == a.Id).Select(t => t.Id).FirstOrDefault(),
                    };
                }).ToList();


                await _attendanceService.AttendanceHistorySave(missingHistory);
            }

            // All server entries, missing or not, are then flagged synced and saved as the
            // schedule for the last entry's date, or for today when there are none.
            getAttendanceList.ForEach(a => a.Synced = true);

            await _attendanceService.AttendanceHistoryScheduleSave(getAttendanceList.LastOrDefault()?.Date ?? DateTime.Now.Date, getAttendanceList);

            // As in the other overload, the stored time is the moment the method began.
            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed member categories with their category types and merges them with the
    /// tie-goes-to-server rule. Unlike most downloads, it sends no AndroidTime report per record.
    /// </summary>
    public async Task<bool> GetMemberCategory2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            // Category types are fetched only as far as they changed since the sync time. A
            // category whose type did not change gets a null MemberCategoryType.
            var categoryTypes = await apiRepository.DownloadMemberCategoryTypeChangedList(record.LastSendUploadTime);

            var categoryList = await apiRepository.DownloadMemberCategoryChangedList(record.LastSendUploadTime);

            List<MemberCategories> categories = categoryList.Select(category =>
            {
                int categoryTypeId = category.MemberCategoryTypeId;
                MemberCategoryTypes memberCategoryType = categoryTypes.FirstOrDefault(p => p.Id == categoryTypeId);

                var categoryObj = MakeMemberCategory(category);
                categoryObj.MemberCategoryType = memberCategoryType;
                return categoryObj;
            }).ToList();

            // An empty category list makes Max throw, so the method ends in the catch with false
            // and an unchanged sync time.
            newLastUploadTime = categories.Max(m => m.Modified);
            foreach (var newCategory in categories)
            {
                MemberCategories? MemberCategory = _memberCategoryService.GetItem(newCategory.Id);
                if (MemberCategory != null)
                {
                    if (newCategory.Modified >= MemberCategory.Modified)
                    {
                        _memberCategoryService.CategorySave(newCategory);
                    }
                }
                else
                {
                    _memberCategoryService.CategorySave(newCategory);
                }
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed weapon categories and merges them with the shared pattern. A category is saved
    /// when there is no local copy or the server Modified is not older, every id is reported back,
    /// and the newest Modified is stored.
    /// </summary>
    public async Task<bool> GetWeaponCategories2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetWeaponCategoriesSyncChangedRecords(record.LastSendUploadTime);

            List<WeaponCategory> categories = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeWeaponCategory(getSyncItem);
                return saveObj;
            }).ToList();

            // At least one category must have been downloaded, since Max throws on an empty list
            // and the method then returns false.
            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newCategory in categories)
            {
                WeaponCategory? localItem = _weaponService.GetWeaponCategoryItem(newCategory.Id);
                if (localItem != null)
                {
                    if (newCategory.Modified >= localItem.Modified)
                    {
                        _weaponService.WeaponCategorySave(newCategory);
                    }
                }
                else
                {
                    _weaponService.WeaponCategorySave(newCategory);
                }
                await apiRepository.UpdateWeaponCategoriesAndroidTime(newCategory.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed weapon types and attaches to each the weapon category found among the
    /// categories changed in the same window. MakeWeaponCategory gets null when that category did
    /// not change.
    /// </summary>
    public async Task<bool> GetWeaponTypes2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getWeaponCategories = await apiRepository.GetWeaponCategoriesSyncChangedRecords(record.LastSendUploadTime);

            var getSyncItems = await apiRepository.GetWeaponTypesSyncChangedRecords(record.LastSendUploadTime);

            List<WeaponTypes> weaponTypes = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeWeaponType(getSyncItem);
                // The category object is stored in the weapon type's WeaponType property.
                saveObj.WeaponType = MakeWeaponCategory(getWeaponCategories.FirstOrDefault(p => p.Id == getSyncItem.WeaponCategoryId));
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newWeaponTypes in weaponTypes)
            {
                WeaponTypes? localItem = _weaponService.GetItem(newWeaponTypes.Id);
                if (localItem != null)
                {
                    if (newWeaponTypes.Modified >= localItem.Modified)
                    {
                        _weaponService.WeaponTypesSave(newWeaponTypes);
                    }
                }
                else
                {
                    _weaponService.WeaponTypesSave(newWeaponTypes);
                }
                await apiRepository.UpdateWeaponTypesAndroidTime(newWeaponTypes.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed user tag types and merges them by Modified, reporting every downloaded id
    /// back. An empty download throws in Max and leaves the sync time unchanged.
    /// </summary>
    public async Task<bool> GetUserTagTypes2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetUserTagTypesSyncChangedRecords(record.LastSendUploadTime);

            List<UserTagTypes> userTagTypes = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeUserTagType(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newUserTagType in userTagTypes)
            {
                UserTagTypes? localItem = _userTagTypeService.GetItem(newUserTagType.Id);
                if (localItem != null)
                {
                    if (newUserTagType.Modified >= localItem.Modified)
                    {
                        _userTagTypeService.UserTagTypeSave(newUserTagType);
                    }
                }
                else
                {
                    _userTagTypeService.UserTagTypeSave(newUserTagType);
                }
                await apiRepository.UpdateUserTagTypesAndroidTime(newUserTagType.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed targets and merges them the same way: save when there is no local copy or on a
    /// tie or newer server copy, then stamp the id on the server.
    /// </summary>
    public async Task<bool> GetTargetTypes2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetTargetSyncChangedRecords(record.LastSendUploadTime);

            List<Target> targets = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeTargets(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newTraget in targets)
            {
                Target? localItem = _targetService.GetItem(newTraget.Id);
                if (localItem != null)
                {
                    if (newTraget.Modified >= localItem.Modified)
                    {
                        _targetService.TargetSave(newTraget);
                    }
                }
                else
                {
                    _targetService.TargetSave(newTraget);
                }
                await apiRepository.UpdateTargetAndroidTime(newTraget.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed user roles and merges them by Modified, reporting each id back. An empty
    /// download returns false through the catch.
    /// </summary>
    public async Task<bool> GetUserRoles2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetUserRoleSyncChangedRecords(record.LastSendUploadTime);

            List<UserRoles> userRoles = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeUserRole(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newUserRoles in userRoles)
            {
                UserRoles? localItem = _userRolesService.GetItem(newUserRoles.Id);
                if (localItem != null)
                {
                    if (newUserRoles.Modified >= localItem.Modified)
                    {
                        _userRolesService.UserRolesSave(newUserRoles);
                    }
                }
                else
                {
                    _userRolesService.UserRolesSave(newUserRoles);
                }
                await apiRepository.UpdateUserRolesAndroidTime(newUserRoles.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
    /// <summary>
    /// Pulls changed user tags and merges them by Modified. Each downloaded id gets its AndroidTime
    /// stamped, whether or not the local copy was replaced.
    /// </summary>
    public async Task<bool> GetUserTags2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetUserTagSyncChangedRecords(record.LastSendUploadTime);

            List<UserTags> userTags = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeUserTag(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newUserTag in userTags)
            {
                UserTags? localItem = _userTagService.GetItem(newUserTag.Id);
                if (localItem != null)
                {
                    if (newUserTag.Modified >= localItem.Modified)
                    {
                        _userTagService.UserTagSave(newUserTag);
                    }
                }
                else
                {
                    _userTagService.UserTagSave(newUserTag);
                }
                await apiRepository.UpdateUserTagAndroidTime(newUserTag.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed weapons together with their type, category and both calibers. Unlike the other
    /// downloads, a weapon is saved only when there is no local copy or the server copy is strictly
    /// newer, and locally removed weapons count as local copies.
    /// </summary>
    public async Task<bool> GetWeapons2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;
        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            // Each task is awaited right after it is started, so the four lookups run one after
            // another, not in parallel.
            var getWeaponCategories = apiRepository.GetWeaponCategoriesSyncChangedRecords(record.LastSendUploadTime);
            var weaponCategories = await getWeaponCategories;

            var getWeaponTypes = apiRepository.GetWeaponTypesSyncChangedRecords(record.LastSendUploadTime);
            var weaponTypes = await getWeaponTypes;

            var getCalibers = apiRepository.GetCaliberSyncChangedRecords(record.LastSendUploadTime);
            var calibers = await getCalibers;

            var getCaliberTypes = apiRepository.GetCaliberTypeSyncChangedRecords(record.LastSendUploadTime);
            var caliberTypes = await getCaliberTypes;

            var getSyncItems = await apiRepository.GetWeaponsSyncChangedRecords(record.LastSendUploadTime);

            // Active and removed local weapons are each loaded once and then searched in memory
            // for every downloaded record.
            var originalWeaponlist = _weaponService.WeaponsGetAll();
            var removedWeaponList = _weaponService.WeaponsRemovedGetAll();

            List<Weapons> weapons = getSyncItems.Select(getSyncItem =>
            {
                var localItem = originalWeaponlist.FirstOrDefault(p => p.Id == getSyncItem.Id);

                // A weapon removed locally is still compared by Modified, so an equal or older
                // server copy of it is skipped.
                if (localItem == null) { localItem = removedWeaponList.FirstOrDefault(p => p.Id == getSyncItem.Id); }

                // The comparison is strict: equal Modified values skip the record. For example,
                // with local 10:00, a server copy at 10:00 is skipped and one at 10:01 is rebuilt.
                if (localItem == null || getSyncItem.Modified > localItem.Modified)
                {
                    var wt = weaponTypes.FirstOrDefault(p => p.Id == getSyncItem.WeaponTypeId);
                    var wc = weaponCategories.FirstOrDefault(p => p.Id == wt?.WeaponCategoryId);
                    // Related objects are linked only when found. A type, category or caliber that
                    // did not change since the sync time is absent from these lists, so it stays
                    // null and is passed to MakeWeapon as such.
                    if (wt != null) { wt.WeaponType = wc; }
                    var c1 = calibers.FirstOrDefault(p => p.Id == getSyncItem.Caliber1MatrixId);
                    var c1ct = caliberTypes.FirstOrDefault(p => p.Id == c1?.CaliberTypeId);
                    if (c1 != null) { c1.CaliberType = c1ct; }
                    var c2 = calibers.FirstOrDefault(p => p.Id == getSyncItem.Caliber2MatrixId);
                    var c2ct = caliberTypes.FirstOrDefault(p => p.Id == c2?.CaliberTypeId);
                    if (c2 != null) { c2.CaliberType = c2ct; }

                    return MakeWeapon(getSyncItem, wt, c1, c2);

                }
                else { return new Weapons(); }

            }).ToList();
            // Skipped records were mapped to a new Weapons. Keeping only entries with a non-zero
            // Id drops them, which relies on a real weapon never having Id 0.
            weapons = weapons.Where(p => p.Id != 0).ToList();

            // The time is taken from all downloaded records, skipped ones included, so skipped
            // records are not fetched again. An empty download throws in Max and returns false.
            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newWeapons in weapons)
            {
                _weaponService.WeaponSaveComplicatedSyncItem(newWeapons);
                // Only weapons that were actually saved are reported back here, whereas the other
                // downloads report every record.
                await apiRepository.UpdateWeaponsAndroidTime(newWeapons.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Takes a list of weapons and merges those that are missing from, or strictly newer than, the
    /// local active and removed lists. Every given weapon is then reported to the API with an
    /// AndroidTime call, merged or not.
    /// </summary>
    public async Task<bool> AddWeapons(List<Weapons> weapons)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            // Reference data is fetched in full here, not limited by a sync time.
            var getWeaponCategories = await apiRepository.GetWeaponCategories2();

            var getWeaponTypes = await apiRepository.GetWeaponTypes();

            var getCalibers = await apiRepository.GetCalibers2();

            var getCaliberTypes = await apiRepository.GetCaliberTypes();

            var originalWeaponlist = _weaponService.WeaponsGetAll();
            var removedWeaponList = _weaponService.WeaponsRemovedGetAll();

            List<Weapons> weaponsApi = weapons.Select(getSyncItem =>
            {
                var localItem = originalWeaponlist.FirstOrDefault(p => p.Id == getSyncItem.Id);

                if (localItem == null) { localItem = removedWeaponList.FirstOrDefault(p => p.Id == getSyncItem.Id); }

                // This uses the same strictly-newer rule as GetWeapons2.
                if (localItem == null || getSyncItem.Modified > localItem.Modified)
                {
                    // No null checks follow. A weapon whose type or either caliber is not found
                    // throws; the catch then returns false, and weapons already handled stay saved
                    // and reported.
                    var wt = getWeaponTypes.FirstOrDefault(p => p.Id == getSyncItem.WeaponTypeId);
                    var wc = getWeaponCategories.FirstOrDefault(p => p.Id == wt.WeaponCategoryId);
                    wt.WeaponType = wc;
                    var c1 = getCalibers.FirstOrDefault(p => p.Id == getSyncItem.Caliber1MatrixId);
                    var c1ct = getCaliberTypes.FirstOrDefault(p => p.Id == c1.CaliberTypeId);
                    c1.CaliberType = c1ct;
                    var c2 = getCalibers.FirstOrDefault(p => p.Id == getSyncItem.Caliber2MatrixId);
                    var c2ct = getCaliberTypes.FirstOrDefault(p => p.Id == c2.CaliberTypeId);
                    c2.CaliberType = c2ct;

                    return MakeWeapon(getSyncItem, wt, c1, c2);

                }
                else { return new Weapons(); }

            }).ToList();
            weaponsApi = weaponsApi.Where(p => p.Id != 0).ToList();

            // savedIds records which weapons were saved, so the second loop reports only the rest
            // and no weapon is reported twice.
            List<int> savedIds = new List<int>(); 

            // Any guards Max against the case where every given weapon was skipped.
            if (weaponsApi.Any()) { newLastUploadTime = weaponsApi.Max(m => m.Modified); }
            foreach (var newWeapons in weaponsApi)
            {
                _weaponService.WeaponSaveComplicatedSyncItem(newWeapons);
                await apiRepository.UpdateWeaponsAndroidTime(newWeapons.Id, DateTime.Now);
                savedIds.Add(newWeapons.Id);
            }

            // update all weapons whose server record was not updated by the android sync
            foreach (var weapon in weapons)
            {
                // Weapons left unsaved because the local copy was as new or newer still get their
                // server AndroidTime stamped. The call's result is not checked.
                if (!savedIds.Contains(weapon.Id))
                {
                    var ret = await apiRepository.UpdateWeaponsAndroidTime(weapon.Id, DateTime.Now);
                }
            }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Posts each tag. A tag is marked synced with the current time and saved locally only when the
    /// response is non-null and reports Success. An exception stops the loop and returns false,
    /// with earlier tags already saved.
    /// </summary>
    public async Task<bool> AddUserTags(List<UserTags> userTags)
    {
        bool result = false;
        try
        {
            List<UserTags> addedUserTags = new();
            foreach (var userTag in userTags)
            {
                // A null response counts as a failure rather than throwing.
                SaveUserTagResponse phone = await apiRepository.AddUserTag(userTag);
                busyLoading += 10;
                if (phone != null && phone.Success)
                {
                    userTag.Synced = true;
                    userTag.SyncTime = DateTime.Now;
                    _userTagService.UserTagSave(userTag);
                    addedUserTags.Add(userTag);
                }
            }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Sends one tag update and returns the server's Success flag. The local save runs whatever
    /// that flag says, so the local copy is updated even when the server refuses; it is skipped
    /// only when the call throws, including when the response is null.
    /// </summary>
    public async Task<bool> UpdateUserTag(UserTags userTag)
    {
        bool result = false;
        try
        {
            var ret = await apiRepository.UpdateUserTag(userTag);
            result = ret.Success;
            _userTagService.UserTagSave(userTag);
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    public async Task<bool> GetCanteenItems2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetCanteenItemsSyncChangedRecords(record.LastSendUploadTime);

            List<CanteenItems> canteenItems = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeCanteenItem(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in canteenItems)
            {
                CanteenItems? localItem = _canteenItemService.GetItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _canteenItemService.CanteenItemSave(newItem);
                    }
                }
                else
                {
                    _canteenItemService.CanteenItemSave(newItem);
                }
                await apiRepository.UpdateCanteenItemsAndroidTime(newItem.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Posts each handout and stores the server's Success as the local Synced flag, saving every
    /// handout whatever the outcome. SyncTime is not set and busyLoading does not move. With no try
    /// block, an exception reaches the caller, and a null response throws at ret.Success.
    /// </summary>
    public async Task<bool> AddWeaponsHandoutHistory(List<WeaponsHandoutHistory> weaponHandouts)
    {
        List<WeaponsHandoutHistory> handouts = new List<WeaponsHandoutHistory>();

        foreach (var deliverWeapon in weaponHandouts)
        {
            var ret = await apiRepository.AddWeaponsHandoutHistory(deliverWeapon);
            deliverWeapon.Synced = ret.Success;

            _weaponService.WeaponsHandoutHistorySave(deliverWeapon);
            handouts.Add(deliverWeapon);
        }

        return true;
    }

    /// <summary>
    /// Pulls changed introducee register entries and merges them by Modified with ties going to the
    /// server. Each downloaded id is reported back.
    /// </summary>
    public async Task<bool> GetIntroduceeRegisters2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetIntroduceeRegisterSyncChangedRecords(record.LastSendUploadTime);

            List<IntroduceeRegister> letIntroduceeRegister = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeIntroduceeRegister(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in letIntroduceeRegister)
            {
                IntroduceeRegister? localItem = _introduceeService.GetIntroduceeRegister(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _introduceeService.SaveIntroduceeRegister(newItem);
                    }
                }
                else
                {
                    _introduceeService.SaveIntroduceeRegister(newItem);
                }
                await apiRepository.UpdateIntroduceeRegisterAndroidTime(newItem.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed Sytarex types and merges them the same way, stamping each id on the server. An
    /// empty download makes Max throw and returns false.
    /// </summary>
    public async Task<bool> GetSytarexTypes2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetSytarexTypeSyncChangedRecords(record.LastSendUploadTime);

            List<SytarexTypes> sytarexTypes = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeSytarexType(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in sytarexTypes)
            {
                SytarexTypes? localItem = _sytarexService.GetSytarexTypesItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _sytarexService.SytarexTypeSave(newItem);
                    }
                }
                else
                {
                    _sytarexService.SytarexTypeSave(newItem);
                }
                await apiRepository.UpdateSytarexTypesAndroidTime(newItem.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed Sytarex cards and merges them by Modified, reporting each id back. The newest
    /// server Modified becomes the next lower bound.
    /// </summary>
    public async Task<bool> GetSytarexCard2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetSytarexCardSyncChangedRecords(record.LastSendUploadTime);

            List<SytarexCards> sytarexCards = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeSytarexCard(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in sytarexCards)
            {
                SytarexCards? localItem = _sytarexService.GetSytarexCardItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _sytarexService.SytarexSave(newItem);
                    }
                }
                else
                {
                    _sytarexService.SytarexSave(newItem);
                }
                await apiRepository.UpdateSytarexCardsAndroidTime(newItem.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed Sytarex results and merges them like the other downloads. Its catch shows
    /// errors whether or not debug is set.
    /// </summary>
    public async Task<bool> GetSytarexResults2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetSytarexResultSyncChangedRecords(record.LastSendUploadTime);

            List<SytarexResults> sytarexResults = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeSytarexResult(getSyncItem);
                return saveObj;
            }).ToList();

            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in sytarexResults)
            {
                SytarexResults? localItem = _sytarexService.GetSytarexResultsItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _sytarexService.SytarexResultsSave(newItem);
                    }
                }
                else
                {
                    _sytarexService.SytarexResultsSave(newItem);
                }
                await apiRepository.UpdateSytarexResultAndroidTime(newItem.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            await ExceptionHelper.DisplayException("", ex);
        }

        return result;
    }


    public async Task<bool> UploadCanceledSytarexCardsWithoutSign(List<SytarexCardResults> canceledSytarexCards)
    {
        return true;
    }

    public async Task<bool> IsSytarexCardSavedOnWebserver(string token)
    {
        return true; 
    }

    /// <summary>
    /// Merges changed app settings, then changed user settings, both since the same sync time and
    /// with the same tie-goes-to-server rule, and finally calls SetTags.
    /// </summary>
    public async Task<bool> GetSettings2(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; } // Er zijn hier geen nieuwe records

            var getSyncItems = await apiRepository.GetSettingsSyncChangedRecords(record.LastSendUploadTime);

            List<Setting> settings = getSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeAppSetting(getSyncItem);
                return saveObj;
            }).ToList();

            // The sync time follows the app settings only; user setting Modified values are not
            // used. An empty app settings list throws in Max, so the user settings are not reached
            // in that case.
            newLastUploadTime = getSyncItems.Max(m => m.Modified);
            foreach (var newItem in settings)
            {
                Setting? localItem = _settingService.GetSettingItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _settingService.SaveSetting(newItem);
                    }
                }
                else
                {
                    _settingService.SaveSetting(newItem);
                }
                await apiRepository.UpdateSettingAndroidTime(newItem.Id, DateTime.Now);
            }

            // The user settings use the same LastSendUploadTime, read before any update, so both
            // passes cover the same window.
            var getUserSyncItems = await apiRepository.GetUserSettingsSyncChangedRecords(record.LastSendUploadTime);

            var userSettings = getUserSyncItems.Select(getSyncItem =>
            {
                var saveObj = MakeAppUserSetting(getSyncItem);
                return saveObj;
            }).ToList();

            foreach (var newItem in userSettings)
            {
                UserSettings? localItem = _settingService.GetUserSettingItem(newItem.Id);
                if (localItem != null)
                {
                    if (newItem.Modified >= localItem.Modified)
                    {
                        _settingService.SaveUserSetting(newItem);
                    }
                }
                else
                {
                    _settingService.SaveUserSetting(newItem);
                }
                await apiRepository.UpdateUserSettingAndroidTime(newItem.Id, DateTime.Now);
            }

            // SetTags runs after both passes and before the sync time is stored. A failure there
            // also leaves the time unchanged.
            await _settingService.SetTags();

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }

    /// <summary>
    /// Pulls changed member contributions and contribution types. Contributions are saved without a
    /// Modified comparison or AndroidTime report, while each type is saved and reported back with
    /// DownloadMemberContributionTypesAndroidTime.
    /// </summary>
    public async Task<bool> GetContributions(bool updateTime = true)
    {
        bool result = false;
        DateTime newLastUploadTime = DateTime.Now;

        try
        {
            var record = syncDBRepos.HasRecordsWithChanges(updateTime);
            if (record == null) { return true; }

            var contributions = await apiRepository.GetContributionsSyncChangedRecords(record.LastSendUploadTime);

            var contributionTypes = await apiRepository.GetContributionTypesSyncChangedRecords(record.LastSendUploadTime);

            List<MemberContributions> memberContributions = contributions.Select(getSyncItem =>
            {
                var saveObj = MakeMemberContributions(getSyncItem);
                return saveObj;
            }).ToList();

            // Both lists must be non-empty, since each Max throws on an empty one and the catch
            // then returns false.
            newLastUploadTime = memberContributions.Max(m => m.Modified);
            foreach (var newContribution in memberContributions)
            {
                _financialsService.MemberContributionsSaveModifiedDate(newContribution);
            }

            List<MemberContributionTypes> memberContributionTypes = contributionTypes.Select(getSyncItem =>
            {
                var saveObj = MakeMemberContributionTypes(getSyncItem);
                return saveObj;
            }).ToList();

            // This replaces the contribution maximum, so the stored time is the newest type
            // Modified. For example, contributions up to 12:00 and types up to 09:00 store 09:00,
            // and the next call fetches contributions after 09:00 again.
            newLastUploadTime = memberContributionTypes.Max(m => m.Modified);
            foreach (var newType in memberContributionTypes)
            {
                _financialsService.MemberContributionTypesSaveModifiedDate(newType);
                await apiRepository.DownloadMemberContributionTypesAndroidTime(newType.Id, DateTime.Now);
            }

            if (updateTime) { syncDBRepos.UpdateSyncUploadTime(record.Index, newLastUploadTime); }

            result = true;
        }
        catch (Exception ex)
        {
            if (debug) { await ExceptionHelper.DisplayException("", ex); }
        }

        return result;
    }
}
