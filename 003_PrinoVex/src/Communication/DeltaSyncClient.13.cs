/*
 * Downloads a server snapshot of the sync data and merges it into the local database, one entity
 * list at a time. GetServerSyncData posts the request and turns any failure into an error
 * response, recording the failure in _serverSyncDataFailed. DownloadServerData reads that flag,
 * stops on failure, and otherwise runs the per-entity updaters in a fixed order: members,
 * reference data, dependent reference data, then transactions. Each updater follows one pattern:
 * load the local row by Id, merge the server copy with UpdateInstance, skip rows whose Changed
 * flag did not move and are not deleted, save, then write back with validation ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    #region downloadVariabelenFromServer

    /// <summary>
    /// Set by GetServerSyncData whenever the request fails, because the method still returns a
    /// non-null error response; DownloadServerData checks this flag instead of relying on a null
    /// result.
    /// </summary>
    private bool _serverSyncDataFailed;

    /// <summary>
    /// Returns the deserialized server payload on success, and a BuildErrorResponse object on a
    /// non-success status or an exception. It returns null only when deserialization yields null.
    /// </summary>
    public async Task<ServerDownloadSyncResponse?> GetServerSyncData(ServerDownloadSyncRequest request)
    {
        // Cleared on every call so a failure from an earlier sync cannot block this one.
        _serverSyncDataFailed = false;

        try
        {
            _loggingService.LogDebug($"{typeof(SyncClient)}.{nameof(GetServerSyncData)}",
                JsonConvert.SerializeObject(request), true);

            // The endpoint is the stored server base address with "ServerDownload" appended, so
            // that address has to end with a separator for the URL to be valid.
            var response = await Client.PostAsJsonAsync(StoredValuesService.Comserver + "ServerDownload", request);

            var result = await response.Content.ReadAsStringAsync();

            // Set as soon as a body has been read, before the status is checked, so it is true for
            // error responses as well.
            Got_data = true;

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status still yields a response object; DownloadServerData
                // stops when the request has failed.
                _serverSyncDataFailed = true;
                return BuildErrorResponse(GetErrorDetails(result, response.StatusCode));
            }

            // A null result here (for example a literal JSON null body) makes DownloadServerData
            // return early without touching any local data.
            return JsonConvert.DeserializeObject<ServerDownloadSyncResponse?>(result);
        }
        catch (Exception exception)
        {
            _loggingService.LogError($"{typeof(SyncClient)}.{nameof(GetServerSyncData)}", exception);

            // An exception is treated the same way as a failed status: DownloadServerData sees the
            // flag and applies nothing.
            _serverSyncDataFailed = true;
            return BuildErrorResponse(exception.Message);
        }
    }

    /// <summary>
    /// Applies a server payload to the local store. No updater is wrapped in a try here, so a throw
    /// from any of them ends the download part-way, and rows saved before the throw stay saved.
    /// </summary>
    protected override async Task DownloadServerData(ServerDownloadSyncRequest request)
    {
        // The three update flags are reset before the request so a failed or empty download leaves
        // them all false.
        _referenceDataUpdated = false;
        _coreTransactionsUpdated = false;
        _secondaryTransactionsUpdated = false;

        var response = await GetServerSyncData(request);
        // Both checks are needed, since a failed request still returns a non-null error response.
        if (response is null || _serverSyncDataFailed)
        {
            return;
        }

        // Starts empty and is filled only through UpdateMembers. Every transaction updater below
        // looks up the owning member here, so any record whose member is missing from this list is
        // skipped.
        var memberChangedationDateList = new List<MemberChangedDateResponse>();

        //HIERARCHY UDPATES FIRST:
        await UpdateMembers(response.Members, memberChangedationDateList);
        // The updater call sits on the left of the || so it always runs; if the operands were
        // swapped, short-circuiting would skip every updater once the flag was already true.
        _referenceDataUpdated = await UpdateMemberCategories(response.MemberCategories) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateUserRoles(response.UserRoles) || _referenceDataUpdated;

        // Progress moves from step 1 to step 5 as each group of entities finishes.
        CommunicationProgressService.Report(1, 1);

        //INDEPENDENT REFERENCE DATA
        _referenceDataUpdated = await UpdateWeaponCategories(response.WeaponCategories) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateAmmunitionCategories(response.AmmunitionCategories) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateCanteenItems(response.CanteenItems) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateAttendanceStatusTypes(response.AttendanceStatusTypes) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateUserTagTypes(response.UserTagTypeses) || _referenceDataUpdated;

        CommunicationProgressService.Report(2, 1);

        //API DEPENDENT REFERENCE DATA
        _referenceDataUpdated = await UpdateCaliberTypes(response.CaliberTypes) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateCalibers(response.Calibers) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateSytarexTypes(response.SytarexTypes) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateWeaponTypes(response.WeaponTypes) || _referenceDataUpdated;
        _referenceDataUpdated = await UpdateSettings(response.Settings) || _referenceDataUpdated;

        CommunicationProgressService.Report(3, 1);

        // Ammunition is applied on its own, after calibers and the other categories it may refer
        // to have been stored.
        _referenceDataUpdated = await UpdateAmmunition(response.Ammunation) || _referenceDataUpdated;

        CommunicationProgressService.Report(4, 1);

        //Transaction
        _secondaryTransactionsUpdated = await UpdateTargets(response.Targets, memberChangedationDateList) || _secondaryTransactionsUpdated;
        _coreTransactionsUpdated = await UpdateAttendance(response.Attendances, memberChangedationDateList) || _coreTransactionsUpdated;
        _secondaryTransactionsUpdated = await UpdateAttendanceHistory(response.AttendanceHistory, memberChangedationDateList) || _secondaryTransactionsUpdated;
        _secondaryTransactionsUpdated = await UpdateUserTags(response.UserTags, memberChangedationDateList) || _secondaryTransactionsUpdated;
        _coreTransactionsUpdated = await UpdateWeapons(response.Weapons, memberChangedationDateList) || _coreTransactionsUpdated;
        _coreTransactionsUpdated = await UpdateWeaponsHandoutHistory(response.WeaponsHandoutHistory, memberChangedationDateList) || _coreTransactionsUpdated;

        // The boolean results of these four updaters are discarded, so their changes do not set
        // any of the update flags.
        await UpdateIntroduceeHistory(response.IntroduceeRegisters);
        _secondaryTransactionsUpdated = await UpdateSytarexResults(response.SytarexResultses) || _secondaryTransactionsUpdated;
        await UpdateSytarexCards(response.SytarexCardses);
        await UpdateSalesDataHistory(response.SalesDataHistories);
        await UpdateUserSettings(response.UserSettingses);

        CommunicationProgressService.Report(5, 1);

        // Reached only when every updater completed without throwing. The flag is not cleared at
        // the start of this method.
        _environmentSyncSuccess = true;
    }

    #endregion

    #region UpdateReferenceData

    /// <summary>
    /// Merges server caliber types into the local table and returns true if at least one row was
    /// saved; a null list is a no-op that returns false.
    /// </summary>
    private async Task<bool> UpdateCaliberTypes(List<CaliberTypes>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            // A null result means the row does not exist locally yet.
            var local = await Database!.GetAsync<CaliberTypes?>(source.Id);

            // Records the local Changed flag before the merge, so the skip test below can tell
            // whether the merge moved it. A row that does not exist locally counts as false.
            var localChanged = local is not null && local.Changed;

            // UpdateInstance either creates or updates an instance from the server copy; the rest
            // of the loop works on the value it returns.
            local = source.UpdateInstance(local);

            // Skip when the merge left Changed as it was and the row is not deleted. Example: a
            // local row with Changed false that is still false after the merge and has Active
            // status is skipped. The same row with status Deleted is saved anyway.
            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            // Only this save's result is checked. A null result throws, which aborts the rest of
            // the download.
            var result = await Database!.SaveCaliberTypeAsync(local);

            if (result is not null)
            {
                // After a successful save, Changed is overwritten with the server's value and
                // written again, bypassing validation.
                local.Changed = source.Changed;
                await Database.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
            else
            {
                throw new Exception($"Fout bij het opslaan van een kaliber type: {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern as UpdateCaliberTypes, applied to calibers; runs after caliber types in
    /// DownloadServerData.
    /// </summary>
    private async Task<bool> UpdateCalibers(List<Caliber>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<Caliber?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            // A null save result throws and aborts the rest of the download.
            var response = await Database!.SaveCaliberAsync(local);

            if (response != null)
            {
                local.Changed = source.Changed;
                await Database.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }

            else
            {
                throw new Exception($"Fout bij het opslaan van een kaliber: {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for ammunition categories; a failed save throws.
    /// </summary>
    private async Task<bool> UpdateAmmunitionCategories(List<AmmunitionCategories>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<AmmunitionCategories?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            var response = await Database!.SaveAmmunitionCategoriesAsync(local);

            if (response is not null)
            {
                local.Changed = source.Changed;
                await Database.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }

            else
            {
                throw new Exception($"Fout bij het opslaan van een munitie categorie : {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for ammunition; DownloadServerData calls it after all the category and
    /// caliber updaters.
    /// </summary>
    private async Task<bool> UpdateAmmunition(List<Ammunition>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<Ammunition?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            var response = await Database!.SaveAmmunitionAsync(local);

            if (response != null)
            {
                local.Changed = source.Changed;
                await Database!.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
            else
            {
                throw new Exception($"Fout bij het opslaan van een munitie : {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for member categories. Unlike the others, the loop body logs any
    /// exception before rethrowing it, and the save result is not checked.
    /// </summary>
    private async Task<bool> UpdateMemberCategories(List<MemberCategories>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            try
            {
                var local = await Database!.GetAsync<MemberCategories?>(source.Id);

                var localChanged = local is not null && local.Changed;

                local = source.UpdateInstance(local);

                if (local.Changed == localChanged && local.Status != Status.Deleted)
                {
                    continue;
                }

                // The save result is ignored; only an exception stops the loop.
                await Database!.SaveMemberCategoryAsync(local);

                local.Changed = source.Changed;
                await Database!.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
            catch (Exception exception)
            {
                _loggingService.LogError($"{typeof(DeltaSyncClient)}.{nameof(UpdateMemberCategories)}", exception);
                throw;
            }
        }

        return changed;
    }

    /// <summary>
    /// Applies targets, but only those whose creator appears in the member list with a recent
    /// enough change time.
    /// </summary>
    private async Task<bool> UpdateTargets(List<Target>? sourceList, List<MemberChangedDateResponse> memberChangedList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var member = memberChangedList.FirstOrDefault(m => m.Id == source.CreatorId);

            // Example: with StartSyncTime 14:00 the cut-off is 13:00, so a creator changed at
            // 12:30 causes the target to be skipped and one changed at 13:30 lets it through. A
            // creator missing from the list is skipped too.
            if (member is null || member.MemberChanged < StartSyncTime.AddHours(-1))
            {
                continue;
            }

            var local = await Database!.GetAsync<Target?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            // No result check here; failures surface only as exceptions.
            await Database.SaveTargetAsync(local);
            
            local.Changed = source.Changed;
            await Database.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for user roles, with the save result ignored; this runs in the hierarchy
    /// group before the reference data.
    /// </summary>
    private async Task<bool> UpdateUserRoles(List<UserRoles>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<UserRoles?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveUserRoleAsync(local);

            local.Changed = source.Changed;
            await Database.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Applies weapons owned by members listed as recently changed, using the same one-hour cut-off
    /// as UpdateTargets. A null Weapon in the save response throws.
    /// </summary>
    private async Task<bool> UpdateWeapons(List<Weapons>? sourceList, List<MemberChangedDateResponse> memberChangedList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var member = memberChangedList.FirstOrDefault(m => m.Id == source.MemberId);

            if (member is null || member.MemberChanged < StartSyncTime.AddHours(-1))
            {
                continue;
            }

            var local = await Database!.GetAsync<Weapons?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            var response = await Database!.SaveWeaponAsync(local);

            // The row is written back as UpdateInstance left it; unlike most updaters, Changed is
            // not copied from the server row first.
            if (response.Weapon is not null)
            {
                await Database!.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
            else
            {
                throw new Exception($"Fout bij het opslaan van een wapen : {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for canteen items, with the save result ignored.
    /// </summary>
    private async Task<bool> UpdateCanteenItems(List<CanteenItems>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<CanteenItems>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveCanteenItemsAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Applies weapon handout history, filtered by the issuer's member change time with the same
    /// one-hour cut-off. A null History in the save response throws.
    /// </summary>
    private async Task<bool> UpdateWeaponsHandoutHistory(List<WeaponsHandoutHistory>? sourceList, List<MemberChangedDateResponse> memberChangedList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var member = memberChangedList.FirstOrDefault(m => m.Id == source.IssuerId);

            if (member is null || member.MemberChanged < StartSyncTime.AddHours(-1))
            {
                continue;
            }

            var local = await Database!.GetAsync<WeaponsHandoutHistory?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            var response = await Database!.SaveWeaponHandoutHistoryAsync(local);
            
            // As in UpdateWeapons, Changed is not copied from the server row before the
            // write-back.
            if (response.History is not null)
            {
                await Database.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
            else
            {
                throw new Exception($"Fout bij het opslaan van een wapen overhandiging : {local}");
            }
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for introducee registers. Its return value is ignored by
    /// DownloadServerData.
    /// </summary>
    private async Task<bool> UpdateIntroduceeHistory(List<IntroduceeRegister>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<IntroduceeRegister?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveIntroduceeRegisterAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }
    #endregion

    #region UpdateCalculatedData

    /// <summary>
    /// Same merge pattern for the types used by the calculated-data updaters, with the save result
    /// ignored.
    /// </summary>
    private async Task<bool> UpdateSytarexTypes(List<SytarexTypes>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<SytarexTypes?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveSytarexTypesAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for cards. DownloadServerData ignores the result.
    /// </summary>
    private async Task<bool> UpdateSytarexCards(List<SytarexCards>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<SytarexCards?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveSytarexCardAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for results; a change here sets _secondaryTransactionsUpdated in the
    /// caller.
    /// </summary>
    private async Task<bool> UpdateSytarexResults(List<SytarexResults>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<SytarexResults?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveSytarexResultsAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for settings, which are applied with the API-dependent reference data.
    /// </summary>
    private async Task<bool> UpdateSettings(List<Setting>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<Setting?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveSettingAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Same merge pattern for per-user settings. This is the last updater DownloadServerData runs.
    /// </summary>
    private async Task<bool> UpdateUserSettings(List<UserSettings>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            var local = await Database!.GetAsync<UserSettings?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            await Database!.SaveUserSettingAsync(local);

            local.Changed = source.Changed;
            await Database!.UpdateAsync(local, ignoreValidation: true);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Applies sales history, but first skips any date for which a local row with status Added
    /// exists.
    /// </summary>
    private async Task<bool> UpdateSalesDataHistory(List<SalesDataHistory>? sourceList)
    {
        if (sourceList is null)
        {
            return false;
        }

        var changed = false;

        foreach (var source in sourceList)
        {
            // The match is on Date alone, not on Id, so a single local Added row for a date blocks
            // every server row that carries the same date.
            var sales = await Database!.Table<SalesDataHistory>().Where(w => w.Date == source.Date && w.Status! == Status.Added).FirstOrDefaultAsync();
            
            if (sales != null)
            {
                // Local has newer uploaded data.. Keep it!
                continue;
            }
            
            var local = await Database.GetAsync<SalesDataHistory?>(source.Id);

            var localChanged = local is not null && local.Changed;

            local = source.UpdateInstance(local);

            if (local.Changed == localChanged && local.Status != Status.Deleted)
            {
                continue;
            }

            // A null save result is skipped without throwing, and that row does not count as
            // changed.
            var saveResponse = await Database.SaveSalesDataAsync(local);

            if (saveResponse is not null)
            {
                local.Changed = source.Changed;
                await Database.UpdateAsync(local, ignoreValidation: true);
                changed = true;
            }
        }

        return changed;
    }

    #endregion
}
