/*
 * Keeps the local database and a remote HTTP service in step, one table per method, using the
 * shared `_client` and the singleton `Database.Database.Instance`. Members and attendances go up
 * as one batch, and the server's reply list is merged back. Reference tables, such as calibers and
 * roles, are checked record by record against a timestamp; flagged records are posted, the reply
 * is written back, and then the server's full list is pulled and merged. History-style tables for
 * `_ourlocation` are only posted, and SYTAREX data and settings are only pulled. Every method
 * catches its own exceptions and returns false instead of throwing, so callers only ever see a
 * bool.
 */
using PrinoVex.Communication.Models;

using PrinoVex.Database.Models;

using PrinoVex.Database.MSSQL;

using PrinoVex.Models;

using System.Collections.Generic;

using System.Net.Http.Json;

using System.Threading;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Sends the whole minimal member list in one POST rather than one request per member, then
    /// merges whatever member list the server returns.
    /// </summary>
    private async Task<bool> SyncMembers(CancellationToken token)
    {
        try
        {
            // Each entry is a `MemberChangedDateResponse`, a reduced record, so the request body
            // stays smaller than sending full members.
            List<MemberChangedDateResponse> members = Database.Database.Instance.GetAllMinimalRecords();

            HttpResponseMessage memberLocalDate = await _client.PostAsJsonAsync($"members/changed", members, token);

            // A non-success status throws `HttpRequestException` here, which skips the merge and
            // makes the method return false.
            memberLocalDate.EnsureSuccessStatusCode();
            Logger.LogInformation("Members request: " + nameof(SyncMembers));
            // A body of JSON null gives null and skips the merge, yet the method still returns
            // true. An empty list merges nothing and also returns true.
            List<Member>? ret = await memberLocalDate.Content.ReadFromJsonAsync<List<Member>>(token);

            if (ret is not null)
            {
                Database.Database.Instance.MergeMembers(ret);
            }

            return true;
        }
        catch (Exception exc)
        {
            // Any exception ends here, including network and JSON errors and an
            // `OperationCanceledException` raised by the token. The caller gets false and no
            // exception.
            return false;
        }
    }



    /// <summary>
    /// Batch sync like `SyncMembers`, but only this location's attendances are sent and full
    /// `Attendance` records travel both ways.
    /// </summary>
    private async Task<bool> SyncAttendances(CancellationToken token)
    {
        try
        {
            // The `_ourlocation` filter means attendances recorded elsewhere are never posted from
            // here, though the server's reply may still contain them and they are merged.
            List<Attendance> localData = Database.Database.Instance.GetAttendancesFromOurLocation(_ourlocation);

            HttpResponseMessage sent = await _client.PostAsJsonAsync($"attendances/changed", localData, token);

            sent.EnsureSuccessStatusCode();
            Logger.LogInformation("Attendances request: " + nameof(SyncAttendances));
            List<Attendance>? ret = await sent.Content.ReadFromJsonAsync<List<Attendance>>(token);

            if (ret is not null)
            {
                // All returned attendances are merged in one call, not one record at a time.
                Database.Database.Instance.MergeAttendances(ret);
            }

            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }


    /// <summary>
    /// Reference-table pattern shared by most methods below, which has two phases inside one `try`.
    /// The push phase asks the server about each local caliber and posts the flagged ones. The pull
    /// phase then fetches the full list and merges each record. Because both phases share the
    /// `try`, an exception in the push loop also skips the pull.
    /// </summary>
    private async Task<bool> SyncCalibers(CancellationToken token)
    {
        try
        {
            List<Caliber> calibers = Database.Database.Instance.GetCalibers();

            foreach (Caliber cal in calibers)
            {
                // The record's id and its `Last_Update` value, converted to an unsigned 64-bit
                // integer, form the query. For example, Id 7 with `Last_Update` 1700 requests
                // "calibers/7?last_update=1700". A value `Convert.ToUInt64` rejects, such as a
                // negative number, throws and ends the whole method with false. A non-success
                // status also throws, because `GetFromJsonAsync` checks it.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"calibers/{cal.Id}?last_update={Convert.ToUInt64(cal.Last_Update)}", token);

                // A JSON null reply skips only this caliber; the loop goes on with the next one.
                if (newer_public is null)
                {
                    continue;
                }

                // Only records whose reply sets `IsNewerRecord` are posted. With no flagged
                // records the push phase sends nothing beyond the per-id checks.
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"calibers/changed", cal, token);

                    json.EnsureSuccessStatusCode();
                    // The server answers with a full `Caliber`, which replaces the local row
                    // through `UpdateById`. A null reply leaves the local row as it was.
                    Caliber? dto = await json.Content.ReadFromJsonAsync<Caliber>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Calibers request: " + nameof(SyncCalibers));
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }

            // The pull runs only after every local caliber has been checked, so the posts of this
            // run happen before the full list is read.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"calibers/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<Caliber>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<Caliber>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (Caliber caliber in HSHTTPMResponse)
                {
                    // Records are merged one at a time, so a throw partway through keeps the ones
                    // already merged and returns false.
                    Database.Database.Instance.MergeCalibers(caliber);
                }
            }
            // True means no exception occurred. It does not mean every record was posted, because
            // null replies are skipped silently.
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Same two-phase pattern as `SyncCalibers`, using the singular "calibertype" path prefix for
    /// the check, the post and the pull.
    /// </summary>
    private async Task<bool> SyncCaliberTypes(CancellationToken token)
    {
        try
        {
            List<CaliberTypes> calibertypes = Database.Database.Instance.GetCaliberTypes();

            foreach (CaliberTypes caltype in calibertypes)
            {
                // Uses the same id and `last_update` query as the caliber check. A failed
                // conversion or a non-success status ends both phases with false.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"calibertype/{caltype.Id}?last_update={Convert.ToUInt64(caltype.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }

                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"calibertype/changed", caltype, token);

                    json.EnsureSuccessStatusCode();
                    CaliberTypes? dto = await json.Content.ReadFromJsonAsync<CaliberTypes>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Calibertypes request: " + nameof(SyncCaliberTypes));
                        // The reply replaces the local caliber type by id only when it is
                        // non-null.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"calibertype/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<CaliberTypes>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<CaliberTypes>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (CaliberTypes caliber in HSHTTPMResponse)
                {
                    // Each server caliber type is merged separately, whether or not it exists
                    // locally.
                    Database.Database.Instance.MergeCaliberTypes(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Same two-phase pattern for ammunition categories under the "ammo_categories" prefix. The
    /// local list reuses the variable names from the caliber type method.
    /// </summary>
    private async Task<bool> SyncAmmoCategories(CancellationToken token)
    {
        try
        {
            List<AmmunitionCategories> calibertypes = Database.Database.Instance.GetAmmunitionCategories();

            foreach (AmmunitionCategories caltype in calibertypes)
            {
                // A JSON null reply skips the category; a flagged one is posted below.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"ammo_categories/{caltype.Id}?last_update={Convert.ToUInt64(caltype.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }

                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"ammo_categories/changed", caltype, token);

                    json.EnsureSuccessStatusCode();
                    AmmunitionCategories? dto = await json.Content.ReadFromJsonAsync<AmmunitionCategories>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Ammo categories request: " + nameof(SyncAmmoCategories));
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            // The full category list is pulled even when no record was flagged.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"ammo_categories/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<AmmunitionCategories>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<AmmunitionCategories>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (AmmunitionCategories caliber in HSHTTPMResponse)
                {
                    Database.Database.Instance.MergeAmmunitionCategories(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Same two-phase pattern, but the push reads only this location's ammunition through
    /// `GetAmmunition(_ourlocation)`. The pull URL carries no location, so whatever the server
    /// returns is merged.
    /// </summary>
    private async Task<bool> SyncAmmunition(CancellationToken token)
    {
        try
        {
            List<Ammunition> ammunition = Database.Database.Instance.GetAmmunition(_ourlocation);

            foreach (Ammunition ammo in ammunition)
            {
                // Ammunition of other locations is never checked or posted from here.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"ammunition/{ammo.Id}?last_update={Convert.ToUInt64(ammo.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {

                    HttpResponseMessage json = await _client.PostAsJsonAsync($"ammunition/changed", ammo, token);

                    json.EnsureSuccessStatusCode();
                    Ammunition? dto = await json.Content.ReadFromJsonAsync<Ammunition>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Ammunition request: " + nameof(SyncAmmunition));
                        // The server's reply replaces the local ammunition row by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"ammunition/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<Ammunition>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<Ammunition>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (Ammunition ammunition1 in HSHTTPMResponse)
                {
                    // Records from the unfiltered pull are merged one at a time. A throw partway
                    // through keeps the earlier merges.
                    Database.Database.Instance.MergeAmmunition(ammunition1);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Push-only: each local wallet transaction for `_ourlocation` is posted with no timestamp
    /// check, and nothing is pulled afterwards.
    /// </summary>
    private async Task<bool> SyncWalletTransactions(CancellationToken token)
    {
        try
        {
            List<WalletTransactionHistory> TransHst = Database.Database.Instance.GetWalletHistory(_ourlocation);

            foreach (WalletTransactionHistory WalletHistory in TransHst)
            {
                // One POST per record, in list order. A failure on one record stops the loop, and
                // the records after it are not sent in this run.
                HttpResponseMessage localv = await _client.PostAsJsonAsync($"wallet/changed", WalletHistory, token);

                localv.EnsureSuccessStatusCode();
                WalletTransactionHistory? dto = await localv.Content.ReadFromJsonAsync<WalletTransactionHistory>(token);

                if (dto is not null)
                {
                    Logger.LogInformation("Wallet transaction request: " + nameof(SyncWalletTransactions));
                    // The server's reply is stored with `InsertOrReplaceRecord`, so a reply that
                    // matches an existing row replaces it rather than adding a duplicate.
                    Database.Database.Instance.InsertOrReplaceRecord(dto);
                }
            }

            return true;
        }
        catch (Exception exc)
        {
            // Replies already stored before a failure stay in the database, even though the method
            // reports false.
            return false;
        }
    }



    /// <summary>
    /// Push-only like `SyncWalletTransactions`, for this location's sales history.
    /// </summary>
    private async Task<bool> SyncSalesData(CancellationToken token)
    {
        try
        {
            List<SalesDataHistory> loaddata = Database.Database.Instance.GetSalesHistory(_ourlocation);

            foreach (SalesDataHistory data in loaddata)
            {
                // Every record is sent on every run; the code does no newer-record check.
                HttpResponseMessage localv = await _client.PostAsJsonAsync($"sales/changed", data, token);

                localv.EnsureSuccessStatusCode();
                SalesDataHistory? dto = await localv.Content.ReadFromJsonAsync<SalesDataHistory>(token);

                if (dto is not null)
                {
                    Logger.LogInformation("Saleshistory request: " + nameof(SyncSalesData));
                    // The stored record is the server's reply, not the local original.
                    Database.Database.Instance.InsertOrReplaceRecord(dto);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Push-only like `SyncWalletTransactions`, for attendance history filtered to `_ourlocation`.
    /// </summary>
    private async Task<bool> SyncAttendanceHistory(CancellationToken token)
    {
        try
        {
            List<AttendanceHistory> loaddata = Database.Database.Instance.GetAttendanceHistoryFromOurLocation(_ourlocation);

            foreach (AttendanceHistory data in loaddata)
            {
                // With an empty local list no request is made, and the method returns true.
                HttpResponseMessage localv = await _client.PostAsJsonAsync($"attendancehistory/changed", data, token);

                localv.EnsureSuccessStatusCode();
                AttendanceHistory? dto = await localv.Content.ReadFromJsonAsync<AttendanceHistory>(token);

                if (dto is not null)
                {
                    Logger.LogInformation("Attendancehistories request: " + nameof(SyncAttendanceHistory));
                    // Replies are inserted or replaced one by one as each POST completes.
                    Database.Database.Instance.InsertOrReplaceRecord(dto);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }


    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for attendance status types across all locations.
    /// </summary>
    private async Task<bool> SyncAttendanceStatus(CancellationToken token)
    {
        try
        {
            List<AttendanceStatusType> attendancestatus = Database.Database.Instance.GetAttendanceStatus();

            foreach (AttendanceStatusType status in attendancestatus)
            {
                // The check sends this status's id and its converted `Last_Update`. A non-success
                // status throws and skips the pull as well.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"attendance_status/{status.Id}?last_update={Convert.ToUInt64(status.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"attendance_status/changed", status, token);

                    json.EnsureSuccessStatusCode();
                    AttendanceStatusType? dto = await json.Content.ReadFromJsonAsync<AttendanceStatusType>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Attendance status request: " + nameof(SyncAttendanceStatus));
                        // A non-null reply replaces the local status by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"attendance_status/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<AttendanceStatusType>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<AttendanceStatusType>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (AttendanceStatusType caliber in HSHTTPMResponse)
                {
                    // Each pulled status is merged individually; earlier merges survive a later
                    // failure.
                    Database.Database.Instance.MergeAttendanceStatus(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, under the "membercategory" prefix.
    /// </summary>
    private async Task<bool> SyncMemberCategoryTypes(CancellationToken token)
    {
        try
        {
            List<MemberCategories> membercategories = Database.Database.Instance.GetMemberCategories();

            foreach (MemberCategories cat in membercategories)
            {
                // A conversion failure on any category's `Last_Update` ends the method before the
                // pull.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"membercategory/{cat.Id}?last_update={Convert.ToUInt64(cat.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }

                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"membercategory/changed", cat, token);

                    json.EnsureSuccessStatusCode();
                    MemberCategories? dto = await json.Content.ReadFromJsonAsync<MemberCategories>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Member category request: " + nameof(SyncMemberCategoryTypes));
                        // The server's reply replaces the local category by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"membercategory/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<MemberCategories>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<MemberCategories>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (MemberCategories caliber in HSHTTPMResponse)
                {
                    // The pull merges every category the server returns.
                    Database.Database.Instance.MergeMemberCategories(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for targets.
    /// </summary>
    private async Task<bool> SyncTargets(CancellationToken token)
    {
        try
        {
            List<Target> targets = Database.Database.Instance.GetTargets();

            foreach (Target target in targets)
            {
                // The check is made against the "targets/{id}" path with the record's converted
                // `Last_Update`.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"targets/{target.Id}?last_update={Convert.ToUInt64(target.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    // Flagged targets are posted to the "target/changed" path.
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"target/changed", target, token);

                    json.EnsureSuccessStatusCode();
                    Target? dto = await json.Content.ReadFromJsonAsync<Target>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Targets request: " + nameof(SyncTargets));
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"targets/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<Target>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<Target>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (Target caliber in HSHTTPMResponse)
                {
                    // Each returned target is merged one at a time.
                    Database.Database.Instance.MergeTargets(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for user roles.
    /// </summary>
    private async Task<bool> SyncUserRoles(CancellationToken token)
    {
        try
        {
            List<UserRoles> userroles = Database.Database.Instance.GetRoles();

            foreach (UserRoles role in userroles)
            {
                // The check uses the "roles/{id}" path. A JSON null reply skips the role without
                // failing.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"roles/{role.Id}?last_update={Convert.ToUInt64(role.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"roles/changed", role, token);

                    json.EnsureSuccessStatusCode();
                    UserRoles? dto = await json.Content.ReadFromJsonAsync<UserRoles>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Roles request: " + nameof(SyncUserRoles));
                        // A non-null reply replaces the local role by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"roles/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<UserRoles>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<UserRoles>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (UserRoles caliber in HSHTTPMResponse)
                {
                    // The server's full role list is merged after the push loop.
                    Database.Database.Instance.MergeUserRoles(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for weapon categories.
    /// </summary>
    private async Task<bool> SyncWeaponCategories(CancellationToken token)
    {
        try
        {
            List<WeaponCategory> weaponcategories = Database.Database.Instance.GetWeaponCategories();

            foreach (WeaponCategory cat in weaponcategories)
            {
                // The check uses the "weapon_categories/{id}" path with the converted
                // `Last_Update`.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"weapon_categories/{cat.Id}?last_update={Convert.ToUInt64(cat.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"weapon_categories/changed", cat, token);

                    json.EnsureSuccessStatusCode();
                    WeaponCategory? dto = await json.Content.ReadFromJsonAsync<WeaponCategory>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Weapon categories request: " + nameof(SyncWeaponCategories));
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            // The pull for this table uses a path ending in "read_all".
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"weapon_categories/read_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<WeaponCategory>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<WeaponCategory>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (WeaponCategory caliber in HSHTTPMResponse)
                {
                    // Each category is merged separately.
                    Database.Database.Instance.MergeWeaponCategories(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, under the "weapon_type" prefix.
    /// </summary>
    private async Task<bool> SyncWeaponTypes(CancellationToken token)
    {
        try
        {
            List<WeaponTypes> weapontypes = Database.Database.Instance.GetWeaponTypes();

            foreach (WeaponTypes cat in weapontypes)
            {
                // A non-success status here throws and skips both the rest of the loop and the
                // pull.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"weapon_type/{cat.Id}?last_update={Convert.ToUInt64(cat.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"weapon_type/changed", cat, token);

                    json.EnsureSuccessStatusCode();
                    WeaponTypes? dto = await json.Content.ReadFromJsonAsync<WeaponTypes>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("Weapon types request: " + nameof(SyncWeaponTypes));
                        // A non-null reply replaces the local weapon type by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"weapon_type/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<WeaponTypes>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<WeaponTypes>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (WeaponTypes caliber in HSHTTPMResponse)
                {
                    // Each pulled weapon type is merged individually.
                    Database.Database.Instance.MergeWeaponTypes(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for user tag types.
    /// </summary>
    private async Task<bool> SyncUserTagTypes(CancellationToken token)
    {
        try
        {
            List<UserTagTypes> usertagtypes = Database.Database.Instance.GetUserTagTypes();

            foreach (UserTagTypes cat in usertagtypes)
            {
                // Each tag type is checked with its id and its converted `Last_Update`.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"user_tag_types/{cat.Id}?last_update={Convert.ToUInt64(cat.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }

                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"user_tag_types/changed", cat, token);

                    json.EnsureSuccessStatusCode();
                    UserTagTypes? dto = await json.Content.ReadFromJsonAsync<UserTagTypes>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("User tag types request: " + nameof(SyncUserTagTypes));
                        // The reply replaces the local tag type by id when it is not null.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"user_tag_types/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<UserTagTypes>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<UserTagTypes>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (UserTagTypes caliber in HSHTTPMResponse)
                {
                    // Every tag type from the server is merged, one call per record.
                    Database.Database.Instance.MergeUserTagTypes(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Two-phase pattern as in `SyncCalibers`, for user tags read through `GetUsertags`.
    /// </summary>
    private async Task<bool> SyncUserTags(CancellationToken token)
    {
        try
        {
            List<UserTags> usertags = Database.Database.Instance.GetUsertags();

            foreach (UserTags tag in usertags)
            {
                // The check uses the "user_tags/{id}" path. A failed conversion ends the method
                // with false.
                IsNewerRecordResponse? newer_public = await _client.GetFromJsonAsync<IsNewerRecordResponse>($"user_tags/{tag.Id}?last_update={Convert.ToUInt64(tag.Last_Update)}", token);

                if (newer_public is null)
                {
                    continue;
                }
                if (newer_public.IsNewerRecord)
                {
                    HttpResponseMessage json = await _client.PostAsJsonAsync($"user_tags/changed", tag, token);

                    json.EnsureSuccessStatusCode();
                    UserTags? dto = await json.Content.ReadFromJsonAsync<UserTags>(token);

                    if (dto is not null)
                    {
                        Logger.LogInformation("User tags request: " + nameof(SyncUserTags));
                        // The server's reply replaces the local tag by id.
                        Database.Database.Instance.UpdateById(dto);
                    }
                }
            }
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"user_tags/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<UserTags>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<UserTags>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (UserTags caliber in HSHTTPMResponse)
                {
                    // Each pulled tag is merged separately.
                    Database.Database.Instance.MergeUserTags(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Unlike the other two-phase methods, the push and the pull are in separate `try` blocks. An
    /// exception in the push loop is discarded, and the pull still runs. The bool result therefore
    /// reflects only the pull.
    /// </summary>
    private async Task<bool> SyncWeapons(CancellationToken token)
    {
        try
        {
            List<Weapons> weapons = Database.Database.Instance.GetWeapons();

            foreach (Weapons weapon in weapons)
            {
                // This fetch only serves as an existence check. A not-found status means the weapon
                // is new and it is posted. Any other non-success status throws, which ends the push
                // loop but not the pull. A null body skips this weapon.
                HttpResponseMessage existing = await _client.GetAsync($"weapons/{weapon.Id}", token);

                if (existing.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    existing.EnsureSuccessStatusCode();
                    // The fetched weapon is only tested for null; its fields are not compared with
                    // the local record.
                    Weapons? HSHTTPM = await existing.Content.ReadFromJsonAsync<Weapons>(token);

                    if (HSHTTPM is null)
                    {
                        continue;
                    }
                }



                // Every weapon the server returned, or does not have yet, is posted with no
                // timestamp comparison.
                HttpResponseMessage json = await _client.PostAsJsonAsync($"weapons", weapon, token);

                json.EnsureSuccessStatusCode();

                // The reply is a `SaveWeaponResponse` status, not a weapon, so nothing is written
                // back on success. For example, `Success` false with `ShouldDelete` true deletes
                // the local weapon. `Success` false with `ShouldDelete` false, or `Success` true,
                // leaves the local weapon unchanged.
                SaveWeaponResponse? dto = await json.Content.ReadFromJsonAsync<SaveWeaponResponse>(token);

                if (dto is not null)
                {
                    if (!dto.Success && dto.ShouldDelete)
                    {
                        // The record deleted is the local weapon that was posted, not anything
                        // taken from the reply.
                        Database.Database.Instance.DeleteRecord(weapon);
                    }
                }
            }
        }
        catch 
        {

        }

        // This block runs whether the push loop finished or threw. A token that is already
        // cancelled still makes `GetAsync` throw here, which returns false.
        try
        {
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"weapons/read_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<Weapons>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<Weapons>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (Weapons caliber in HSHTTPMResponse)
                {
                    // Each server weapon is merged one at a time; earlier merges survive a later
                    // failure.
                    Database.Database.Instance.MergeWeapons(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Push-only like `SyncWalletTransactions`: each canteen item for `_ourlocation` is posted, and
    /// the reply replaces or inserts the local row.
    /// </summary>
    private async Task<bool> SyncCanteenItemsTypes(CancellationToken token)
    {
        try
        {
            List<CanteenItems> canteenitems = Database.Database.Instance.GetCanteenItems(_ourlocation);

            foreach (CanteenItems item in canteenitems)
            {
                // Every item is posted on every run, whether or not it changed.
                HttpResponseMessage json = await _client.PostAsJsonAsync($"canteen/changed", item, token);

                json.EnsureSuccessStatusCode();
                CanteenItems? dto = await json.Content.ReadFromJsonAsync<CanteenItems>(token);

                if (dto is not null)
                {
                    Logger.LogInformation("Canteen items request: " + nameof(SyncCanteenItemsTypes));
                    // The server's version of the item is what ends up stored locally.
                    Database.Database.Instance.InsertOrReplaceRecord(dto);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Push-only. Each handout record for `_ourlocation` is posted, and the server's answer is a
    /// status rather than a record. Nothing from the reply is ever stored; the only local effect is
    /// a deletion.
    /// </summary>
    private async Task<bool> SyncWeaponHandoutHistory(CancellationToken token)
    {
        try
        {
            List<WeaponsHandoutHistory> fromdatabase = Database.Database.Instance.GetWeaponHandoutHistory(_ourlocation);

            foreach (WeaponsHandoutHistory item in fromdatabase)
            {
                HttpResponseMessage json = await _client.PostAsJsonAsync($"weaponhandout/changed", item, token);

                json.EnsureSuccessStatusCode();
                // A null reply, or one with `Success` true, leaves the local record untouched.
                SaveWeaponHandoutHistoryResponse? dto = await json.Content.ReadFromJsonAsync<SaveWeaponHandoutHistoryResponse>(token);

                if (dto is not null)
                {
                    // The local record is deleted only when the server reports failure and asks
                    // for deletion. For example, `Success` false with `ShouldDelete` true deletes
                    // the record, and `Success` false with `ShouldDelete` false keeps it for the
                    // next run.
                    if (!dto.Success && dto.ShouldDelete)
                    {
                        Logger.LogInformation("Weapon handout request: " + nameof(SyncWeaponHandoutHistory));
                        Database.Database.Instance.DeleteRecord(item);
                    }
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Push-only like `SyncWalletTransactions`, for this location's introducee register entries.
    /// </summary>
    private async Task<bool> SyncIntroduceeData(CancellationToken token)
    {
        try
        {
            List<IntroduceeRegister> fromdatabase = Database.Database.Instance.GetIntroduceeRegister(_ourlocation);

            foreach (IntroduceeRegister item in fromdatabase)
            {
                // One POST per entry; a failure stops the loop and leaves the remaining entries
                // unsent.
                HttpResponseMessage json = await _client.PostAsJsonAsync($"introduceeregister/changed", item, token);

                json.EnsureSuccessStatusCode();
                IntroduceeRegister? dto = await json.Content.ReadFromJsonAsync<IntroduceeRegister>(token);

                if (dto is not null)
                {
                    Logger.LogInformation("Introducee request: " + nameof(SyncIntroduceeData));
                    // The reply replaces or inserts the local entry.
                    Database.Database.Instance.InsertOrReplaceRecord(dto);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// This method only pulls. Local SYTAREX types are never sent up here.
    /// </summary>
    private async Task<bool> SyncIcctypes(CancellationToken token)
    {
        try
        {
            // A non-success status throws before anything is merged, so the local types stay as
            // they were.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"icctypes/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<SytarexTypes>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<SytarexTypes>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (SytarexTypes caliber in HSHTTPMResponse)
                {
                    // Types are merged one at a time, so a throw partway through keeps those
                    // already merged.
                    Database.Database.Instance.MergeSytarexTypes(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// This method only pulls. The server's SYTAREX cards are merged one by one into the local
    /// database.
    /// </summary>
    private async Task<bool> SyncSytarexCards(CancellationToken token)
    {
        try
        {
            // A non-success status throws here and returns false with no local change.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"icccards/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            // A JSON null body merges nothing and still returns true.
            List<SytarexCards>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<SytarexCards>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (SytarexCards caliber in HSHTTPMResponse)
                {
                    Database.Database.Instance.MergeSytarexCards(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }


    /// <summary>
    /// This method only pulls SYTAREX results. A failure midway keeps the results already merged.
    /// </summary>
    private async Task<bool> SyncIccresults(CancellationToken token)
    {
        try
        {
            // A non-success status throws before any result is merged.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"iccresults/get_all", token);

            HSHTTPM.EnsureSuccessStatusCode();

            // An empty list leaves the local results unchanged and returns true.
            List<SytarexResults>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<SytarexResults>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (SytarexResults caliber in HSHTTPMResponse)
                {
                    Database.Database.Instance.MergeSytarexResults(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }


    /// <summary>
    /// Pull-only: it reads settings for the account in `Globals.LocalEntraAzureAccountId` and
    /// merges each one into the local system settings. Nothing local is sent.
    /// </summary>
    private async Task<bool> SyncLocalSettings(CancellationToken token)
    {
        try
        {
            // The account id is placed in the query string exactly as `Globals` holds it.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"settings/get_all_local?entrazure_userId={Globals.LocalEntraAzureAccountId}", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<Setting>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<Setting>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (Setting caliber in HSHTTPMResponse)
                {
                    // Settings are merged individually. A failure partway through keeps the ones
                    // already merged and returns false.
                    Database.Database.Instance.MergeSystemSettings(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }



    /// <summary>
    /// Pull-only like `SyncLocalSettings`, using the "user_settings" path and `MergeUserSettings`.
    /// </summary>
    private async Task<bool> SyncUserSettings(CancellationToken token)
    {
        try
        {
            // This request uses the same account id as `SyncLocalSettings`.
            HttpResponseMessage HSHTTPM = await _client.GetAsync($"user_settings/get_all_local?entrazure_userId={Globals.LocalEntraAzureAccountId}", token);

            HSHTTPM.EnsureSuccessStatusCode();

            List<UserSettings>? HSHTTPMResponse = await HSHTTPM.Content.ReadFromJsonAsync<List<UserSettings>>(token);
            if (HSHTTPMResponse is not null)
            {
                foreach (UserSettings caliber in HSHTTPMResponse)
                {
                    // Each user setting is merged one at a time; a null body merges nothing and
                    // still returns true.
                    Database.Database.Instance.MergeUserSettings(caliber);
                }
            }
            return true;
        }
        catch (Exception exc)
        {
            return false;
        }
    }
}
