/*
 * Fills the shared _deltaSyncRequest.Changes with local records for one delta sync, one collection
 * per method. Most collectors return at once when their collection already holds rows. Otherwise
 * they ask the server through _httpClient for the latest changed date and member of their record
 * kind, then choose which local rows _databaseService loads by that member's timestamp flags,
 * falling back to a since-last-sync or full load. After loading, many collectors replace at most
 * one row lacking a RowGuid: they fetch the server copy, give it a new Guid, save it locally and
 * swap it into the list. SendWeaponAsync and SendWeaponsHandoutHistoryAsync add members or a
 * weapon named in a server response, while SendMemberAsync replaces the member list, so the
 * caller's order decides which members remain; failures inside each try go to _telemetryService
 * and the debug output and are not rethrown.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Diagnostics;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Collects settings into Settings, filtering every load by a date, as SetUserSettingsAsync
        /// and SetAttendanceAsync also do; the later collectors load without a date apart from the
        /// member-id filter. The caller gets no result, and success or failure shows only in what
        /// Settings holds afterwards.
        /// </summary>
        private async Task SetSettingsAsync()
        {
            // A filled Settings list ends the call, so a repeated call in one sync neither queries
            // the server again nor reloads. This check sits outside the try, so a null list would
            // throw to the caller instead of being logged.
            if (_deltaSyncRequest.Changes.Settings.Count != 0)
                return;

            try
            {
                // GetFromJsonAsync throws on a non-success status, which the catch below handles,
                // and yields null for a JSON null body; the pattern on the next line sends both
                // null and an empty list to the fallback load.
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/Setting");
                if (dateResponse is { Count: > 0 })
                {
                    // Only the first entry counts; any further entries in the server list are
                    // ignored.
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    // A member known locally goes through the timestamp check; an unknown one
                    // skips it, and the load is narrowed to that member id as well as the date.
                    if (member != null)
                    {
                        // Returns two flags for this member under the Settings record type:
                        // IsNewerRecordTimestampDate and MemberFound.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // Settings are loaded when the date is reported newer or the member has no
                        // timestamp entry; with neither flag set, Settings stays empty and no
                        // settings go out in this request.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.Settings = await _databaseService.GetSettingsByDateAsync(changedDate);
                    }
                    else
                        _deltaSyncRequest.Changes.Settings = await _databaseService.GetSettingsByDateAsync(changedDate, changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.Settings = await _databaseService.GetSettingsByDateAsync(_lastSyncActivityCompletionDate);
            }
            catch (Exception ex)
            {
                // Any HTTP, JSON or database failure ends here and is not rethrown; Settings keeps
                // whatever was assigned before the throw, which can be nothing.
                await _telemetryService.TrackExceptionAsync(ex);
                // Logs the inner exception's message when there is one, else the outer message,
                // tagged with the runtime type and method name.
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SetSettingsAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
        /// <summary>
        /// Collects user settings through the same date-filtered flow as SetSettingsAsync, reading
        /// the UserSettings changed-date endpoint and filling UserSettings.
        /// </summary>
        private async Task SetUserSettingsAsync()
        {
            // A filled UserSettings list skips the server call entirely.
            if (_deltaSyncRequest.Changes.UserSettings.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/UserSettings");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes ChangedRecordType.Settings, the same record type SetSettingsAsync
                        // passes.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, UserSettings stays empty for this request.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.UserSettings = await _databaseService.GetUserSettingsByDateAsync(changedDate);
                    }
                    else
                        _deltaSyncRequest.Changes.UserSettings = await _databaseService.GetUserSettingsByDateAsync(changedDate, changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.UserSettings = await _databaseService.GetUserSettingsByDateAsync(_lastSyncActivityCompletionDate);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller cannot tell a failed load from
                // an empty one.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SetUserSettingsAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
        /// <summary>
        /// Fills Members from the local database with no server call and no filled-list guard, so
        /// each call reloads. Only members whose RowGuid is not Guid.Empty are kept. Example: five
        /// local members, two with Guid.Empty, yield a list of three.
        /// </summary>
        private async Task SendMemberAsync()
        {
            // There is no try here, so a database failure propagates to the caller instead of
            // going to telemetry.
            var members = (await _databaseService.GetMembersAsync()).Where(m => m.RowGuid != Guid.Empty).ToList();
            // When no member holds a Guid, the current Members list is left as it was.
            if (members.Count == 0)
                return;
            // A non-empty result replaces the list outright, so members that SendWeaponAsync or
            // SendWeaponsHandoutHistoryAsync added before this call are dropped, and only the
            // reloaded instances remain.
            _deltaSyncRequest.Changes.Members = members;
        }
        /// <summary>
        /// Collects attendances through the date-filtered flow of SetSettingsAsync and reports
        /// whether it did any work. It is the only collector here that returns a value, and the
        /// only one that checks the server copy's own Guid before replacing a row.
        /// </summary>
        private async Task<bool> SetAttendanceAsync()
        {
            // False means Attendances was already filled and nothing was done.
            if (_deltaSyncRequest.Changes.Attendances.Count != 0)
                return false;

            try
            {
                // Queries the Attendance changed-date endpoint; the branch choice below follows
                // the same rules as in SetSettingsAsync.
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/Attendance");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes the Attendance record type here, where most other collectors pass
                        // Settings.
                        var isNewerResponse = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Attendance);
                        if (isNewerResponse.IsNewerRecordTimestampDate || isNewerResponse.MemberFound == false)
                            _deltaSyncRequest.Changes.Attendances = await _databaseService.GetAttendancesByDateAsync(changedDate);
                    }
                    else
                        _deltaSyncRequest.Changes.Attendances = await _databaseService.GetAttendancesByDateAsync(changedDate, changedMemberId);
                }
                else
                    _deltaSyncRequest.Changes.Attendances = await _databaseService.GetAttendancesByDateAsync(_lastSyncActivityCompletionDate);

                // When any row lacks a Guid, one lookup is made, by the id of the last row in the
                // list, whichever row is missing the Guid. Example: with rows A, B and C where
                // only B has Guid.Empty, the request is for C's id.
                if (_deltaSyncRequest.Changes.Attendances.Any(x => x.RowGuid == Guid.Empty))
                {
                    // Last() cannot throw here, since Any has just found at least one row.
                    var attendance = await _httpClient.GetFromJsonAsync<Attendance>($"DoNotDelete/Guid/Attendance/{_deltaSyncRequest.Changes.Attendances.Last().Id}");
                    // The server copy is used only if it also lacks a Guid; a null body, or a copy
                    // that already has one, leaves the list unchanged.
                    if (attendance != null && attendance.RowGuid == Guid.Empty)
                    {
                        // The new Guid is made here on the device, and the copy goes through
                        // SaveAttendanceAsync before it enters the request.
                        attendance.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveAttendanceAsync(attendance);
                        // Removing the last row and appending the server copy keeps the list
                        // length the same and puts the replacement at the end.
                        _deltaSyncRequest.Changes.Attendances.Remove(_deltaSyncRequest.Changes.Attendances.Last());
                        _deltaSyncRequest.Changes.Attendances.Add(attendance);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure after Attendances was assigned keeps the loaded rows, so a failed Guid
                // lookup still lets those rows go out with the request.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SetAttendanceAsync : {ex.InnerException?.Message ?? ex.Message}");
            }

            // True is returned after a caught exception too, so it signals that the collector ran,
            // not that it succeeded.
            return true;
        }
        /// <summary>
        /// Collects calibers with loads that take no date: a newer date or a member with no
        /// timestamp entry loads every local caliber, an unknown member loads calibers for that
        /// member id, and an empty server answer also loads them all.
        /// </summary>
        private async Task SendCaliberAsync()
        {
            // A filled Calibers list ends the call before any server request.
            if (_deltaSyncRequest.Changes.Calibers.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/Caliber");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Uses the Caliber record type for the check, one of the few collectors
                        // here that does not pass Settings.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Caliber);
                        // With neither flag set, Calibers stays empty and the Guid step does
                        // nothing, since Any over an empty list is false.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.Calibers = await _databaseService.GetCalibersAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.Calibers = await _databaseService.GetCalibersAsync(changedMemberId);
                }
                else
                    _deltaSyncRequest.Changes.Calibers = await _databaseService.GetCalibersAsync();

                // Only the first caliber without a Guid is given one. This one skips the server's
                // own Guid check, so any non-null server copy gets a fresh Guid.
                if (_deltaSyncRequest.Changes.Calibers.Any(x => x.RowGuid == Guid.Empty))
                {
                    // First with the same predicate as Any cannot throw here. It selects the
                    // missing row, and that row's own id is sent, where other collectors send the
                    // last row's id.
                    var missing = _deltaSyncRequest.Changes.Calibers.First(x => x.RowGuid == Guid.Empty);
                    var caliber = await _httpClient.GetFromJsonAsync<Caliber>($"DoNotDelete/Guid/Caliber/{missing.Id}");
                    if (caliber != null)
                    {
                        // The new Guid is set on the server copy, not on the selected local row.
                        caliber.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveCaliberAsync(caliber);
                        // List<T>.Remove drops the first entry equal to the selected one. For
                        // reference types that is the same instance unless it appears twice.
                        _deltaSyncRequest.Changes.Calibers.Remove(missing);
                        // The copy is appended at the end, so order shifts. Example: [A, B, C]
                        // with B lacking a Guid becomes [A, C, B'], where B' is the server copy.
                        _deltaSyncRequest.Changes.Calibers.Add(caliber);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures end here; rows loaded before the failure stay in Calibers.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendCaliberAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects caliber types. Loads and the Guid step follow SendCaliberAsync, selecting the
        /// first row lacking a Guid and looking it up by its own id.
        /// </summary>
        private async Task SendCaliberTypesAsync()
        {
            // Skips all work when CaliberTypes already holds rows.
            if (_deltaSyncRequest.Changes.CaliberTypes.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/CaliberType");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes ChangedRecordType.Settings for the timestamp check.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.CaliberTypes = await _databaseService.GetCaliberTypesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.CaliberTypes = await _databaseService.GetCaliberTypesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.CaliberTypes = await _databaseService.GetCaliberTypesAsync();

                // Only the first caliber type without a Guid is processed. Any others are sent
                // with Guid.Empty until a later sync reaches them.
                if (_deltaSyncRequest.Changes.CaliberTypes.Any(x => x.RowGuid == Guid.Empty))
                {
                    var missing = _deltaSyncRequest.Changes.CaliberTypes.First(x => x.RowGuid == Guid.Empty);
                    // Any non-null server copy is accepted whatever its own Guid, then saved
                    // through SaveCaliberTypeAsync.
                    var caliber = await _httpClient.GetFromJsonAsync<CaliberTypes>($"DoNotDelete/Guid/CaliberType/{missing.Id}");
                    if (caliber != null)
                    {
                        caliber.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveCaliberTypeAsync(caliber);
                        // The selected row is removed and the copy appended, moving that entry to
                        // the end of the list.
                        _deltaSyncRequest.Changes.CaliberTypes.Remove(missing);
                        _deltaSyncRequest.Changes.CaliberTypes.Add(caliber);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows already loaded stay in CaliberTypes after a failure here.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendCaliberTypesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects ammunition categories with loads that take no date and the Settings record type
        /// in the check. The Guid step goes through the last row of the list.
        /// </summary>
        private async Task SendAmmunitionCategoriesAsync()
        {
            if (_deltaSyncRequest.Changes.AmmunitionCategories.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/AmmunitionCategory");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, AmmunitionCategories stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.AmmunitionCategories = await _databaseService.GetAmmunitionCategoriesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.AmmunitionCategories = await _databaseService.GetAmmunitionCategoriesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.AmmunitionCategories = await _databaseService.GetAmmunitionCategoriesAsync();

                // One lookup per call, by the last row's id, whichever row has Guid.Empty.
                if (_deltaSyncRequest.Changes.AmmunitionCategories.Any(x => x.RowGuid == Guid.Empty))
                {
                    var category = await _httpClient.GetFromJsonAsync<AmmunitionCategories>($"DoNotDelete/Guid/AmmunitionCategories/{_deltaSyncRequest.Changes.AmmunitionCategories.Last().Id}");
                    // Any non-null server copy is accepted, with no check of its own Guid.
                    if (category != null)
                    {
                        category.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveAmmunitionCategoriesAsync(category);
                        // Replacing the last row keeps the length and puts the copy in that row's
                        // place at the end.
                        _deltaSyncRequest.Changes.AmmunitionCategories.Remove(_deltaSyncRequest.Changes.AmmunitionCategories.Last());
                        _deltaSyncRequest.Changes.AmmunitionCategories.Add(category);
                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendAmmunitionCategoriesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects ammunition. The timestamp check passes the Ammunition record type, loads take
        /// no date, and the Guid step selects the first row lacking a Guid, as SendCaliberAsync
        /// does.
        /// </summary>
        private async Task SendAmmunitionAsync()
        {
            if (_deltaSyncRequest.Changes.Ammunitions.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/Ammunition");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Ammunition);
                        // With neither flag set, Ammunitions stays empty and the Guid step does
                        // nothing.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.Ammunitions = await _databaseService.GetAmmunitionsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.Ammunitions = await _databaseService.GetAmmunitionsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.Ammunitions = await _databaseService.GetAmmunitionsAsync();

                // One ammunition record at most is given a Guid per call: the first one in the
                // list that lacks a Guid.
                if (_deltaSyncRequest.Changes.Ammunitions.Any(x => x.RowGuid == Guid.Empty))
                {
                    var missing = _deltaSyncRequest.Changes.Ammunitions.First(x => x.RowGuid == Guid.Empty);
                    // The lookup path carries the selected row's own id.
                    var ammunition = await _httpClient.GetFromJsonAsync<Ammunition>($"DoNotDelete/Guid/Ammunition/{missing.Id}");
                    if (ammunition != null)
                    {
                        ammunition.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveAmmunitionAsync(ammunition);
                        // The selected row is removed wherever it sat and the server copy
                        // appended, so the list keeps its length but that entry moves to the end.
                        _deltaSyncRequest.Changes.Ammunitions.Remove(missing);
                        _deltaSyncRequest.Changes.Ammunitions.Add(ammunition);
                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendAmmunitionAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Uses no changed-date endpoint. With no transactions yet, it loads wallet transaction
        /// histories from the last eight hours; with transactions already present, it loads sales
        /// data histories for the first transaction's id instead. Two calls in a row therefore fill
        /// WalletTransactions first and then SalesDataHistories.
        /// </summary>
        private async Task SendWalletTransactionAsync()
        {
            // This branch sits outside the try, so a database failure while loading sales data
            // histories propagates to the caller. Only WalletTransactions[0] is used; later
            // transactions add nothing to the query.
            if (_deltaSyncRequest.Changes.WalletTransactions.Count != 0)
                _deltaSyncRequest.Changes.SalesDataHistories = await _databaseService.GetSalesDataHistoriesAsync(_deltaSyncRequest.Changes.WalletTransactions[0].Id);
            else
            {
                try
                {
                    // The cutoff is the current UTC time minus eight hours, passed as a string in
                    // day-month-year order with a 24-hour clock and six fractional-second digits.
                    // Example: at 14:30 UTC the cutoff is 06:30 the same day; at 03:00 UTC it is
                    // 19:00 the previous day.
                    var wallet = await _databaseService.GetWalletTransactionHistoriesInLastHoursAsync(DateTime.UtcNow.AddHours(-8).ToString("dd-MM-yyyy HH:mm:ss.ffffff"));
                    // A null result leaves WalletTransactions as it was.
                    if (wallet != null)
                        _deltaSyncRequest.Changes.WalletTransactions = wallet;
                }
                catch (Exception ex)
                {
                    await _telemetryService.TrackExceptionAsync(ex);
                    // Unlike the other collectors, this one logs only the outer exception message.
                    Debug.WriteLine($"Error on function in class: {this.GetType()}.SendWalletTransactionAsync : {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Collects attendance histories using the AttendanceHistory record type in the check.
        /// Loads take no date, and the Guid step looks up the last row's id and accepts any
        /// non-null server copy.
        /// </summary>
        private async Task SendAttendanceHistoryAsync()
        {
            // A filled AttendanceHistories list skips every server call.
            if (_deltaSyncRequest.Changes.AttendanceHistories.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/AttendanceHistory");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.AttendanceHistory);
                        // With neither flag set, AttendanceHistories stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.AttendanceHistories = await _databaseService.GetAttendanceHistoryAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.AttendanceHistories = await _databaseService.GetAttendanceHistoryAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.AttendanceHistories = await _databaseService.GetAttendanceHistoryAsync();

                if (_deltaSyncRequest.Changes.AttendanceHistories.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id is used whichever row lacks the Guid; Last() cannot throw,
                    // since Any has just found a row.
                    var attendanceHistory = await _httpClient.GetFromJsonAsync<AttendanceHistory>($"DoNotDelete/Guid/AttendanceHistory/{_deltaSyncRequest.Changes.AttendanceHistories.Last().Id}");
                    // No check of the server copy's own Guid is made here.
                    if (attendanceHistory != null)
                    {
                        attendanceHistory.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveAttendanceHistoryAsync(attendanceHistory);
                        // The last row gives way to the server copy, keeping the list length.
                        _deltaSyncRequest.Changes.AttendanceHistories.Remove(_deltaSyncRequest.Changes.AttendanceHistories.Last());
                        _deltaSyncRequest.Changes.AttendanceHistories.Add(attendanceHistory);
                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendAttendanceHistoryAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects attendance status types with loads that take no date and the Settings record
        /// type in the check. The Guid step uses the last row's id and accepts any non-null server
        /// copy.
        /// </summary>
        private async Task SendAttendanceStatusTypeAsync()
        {
            if (_deltaSyncRequest.Changes.AttendanceStatusTypes.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/AttendanceStatusType");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, AttendanceStatusTypes stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.AttendanceStatusTypes = await _databaseService.GetAttendanceStatusTypesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.AttendanceStatusTypes = await _databaseService.GetAttendanceStatusTypesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.AttendanceStatusTypes = await _databaseService.GetAttendanceStatusTypesAsync();

                if (_deltaSyncRequest.Changes.AttendanceStatusTypes.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The response is read as a single AttendanceStatusType for the last row's id.
                    var attendanceStatusTypes = await _httpClient.GetFromJsonAsync<AttendanceStatusType>($"DoNotDelete/Guid/AttendanceStatusType/{_deltaSyncRequest.Changes.AttendanceStatusTypes.Last().Id}");
                    if (attendanceStatusTypes != null)
                    {
                        attendanceStatusTypes.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveAttendanceStatusTypeAsync(attendanceStatusTypes);
                        // Removing Last() before the Add keeps the list length unchanged.
                        _deltaSyncRequest.Changes.AttendanceStatusTypes.Remove(_deltaSyncRequest.Changes.AttendanceStatusTypes.Last());
                        _deltaSyncRequest.Changes.AttendanceStatusTypes.Add(attendanceStatusTypes);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendAttendanceStatusTypeAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects member categories by the same flow as SendAmmunitionCategoriesAsync: Settings
        /// record type, loads that take no date, and a Guid step by the last row's id.
        /// </summary>
        private async Task SendMemberCategoriesAsync()
        {
            if (_deltaSyncRequest.Changes.MemberCategories.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/MemberCategory");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, MemberCategories stays empty for this request.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.MemberCategories = await _databaseService.GetMemberCategoriesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.MemberCategories = await _databaseService.GetMemberCategoriesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.MemberCategories = await _databaseService.GetMemberCategoriesAsync();

                if (_deltaSyncRequest.Changes.MemberCategories.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The path segment here is MemberCategories, and the lookup is by the last
                    // row's id.
                    var category = await _httpClient.GetFromJsonAsync<MemberCategories>($"DoNotDelete/Guid/MemberCategories/{_deltaSyncRequest.Changes.MemberCategories.Last().Id}");
                    if (category != null)
                    {
                        category.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveMemberCategoriesAsync(category);
                        // The server copy takes the last row's place, so the list length stays the
                        // same.
                        _deltaSyncRequest.Changes.MemberCategories.Remove(_deltaSyncRequest.Changes.MemberCategories.Last());
                        _deltaSyncRequest.Changes.MemberCategories.Add(category);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendMemberCategoriesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects targets with the Target record type in the check and loads that take no date.
        /// The Guid step selects the first row lacking a Guid, as SendCaliberAsync and
        /// SendAmmunitionAsync do.
        /// </summary>
        private async Task SendTargetAsync()
        {
            if (_deltaSyncRequest.Changes.Targets.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/Target");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Target);
                        // With neither flag set, Targets stays empty and the Guid step does
                        // nothing.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.Targets = await _databaseService.GetTargetsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.Targets = await _databaseService.GetTargetsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.Targets = await _databaseService.GetTargetsAsync();

                // Only the first target without a Guid is given one and swapped into the request.
                if (_deltaSyncRequest.Changes.Targets.Any(x => x.RowGuid == Guid.Empty))
                {
                    var missing = _deltaSyncRequest.Changes.Targets.First(x => x.RowGuid == Guid.Empty);
                    // Any non-null server copy is accepted, whatever its own Guid.
                    var target = await _httpClient.GetFromJsonAsync<Target>($"DoNotDelete/Guid/Target/{missing.Id}");
                    if (target != null)
                    {
                        target.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveTargetAsync(target);
                        _deltaSyncRequest.Changes.Targets.Remove(missing);
                        // The selected row is removed and the copy appended, so that target moves
                        // to the end of the list.
                        _deltaSyncRequest.Changes.Targets.Add(target);
                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendTargetAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects user roles with the Settings record type in the check, loads that take no date,
        /// and a Guid step by the last row's id.
        /// </summary>
        private async Task SendUserRolesAsync()
        {
            if (_deltaSyncRequest.Changes.UserRoles.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/UserRole");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, UserRoles stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.UserRoles = await _databaseService.GetUserRolesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.UserRoles = await _databaseService.GetUserRolesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.UserRoles = await _databaseService.GetUserRolesAsync();

                if (_deltaSyncRequest.Changes.UserRoles.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id is looked up whichever row lacks the Guid.
                    var roles = await _httpClient.GetFromJsonAsync<UserRoles>($"DoNotDelete/Guid/UserRoles/{_deltaSyncRequest.Changes.UserRoles.Last().Id}");
                    if (roles != null)
                    {
                        roles.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveUserRolesAsync(roles);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.UserRoles.Remove(_deltaSyncRequest.Changes.UserRoles.Last());
                        _deltaSyncRequest.Changes.UserRoles.Add(roles);
                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendUserRolesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects weapon categories by the shared flow: Settings record type, loads that take no
        /// date, and a Guid step by the last row's id.
        /// </summary>
        private async Task SendWeaponCategoriesAsync()
        {
            if (_deltaSyncRequest.Changes.WeaponCategories.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/WeaponCategory");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, WeaponCategories stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.WeaponCategories = await _databaseService.GetWeaponCategoriesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.WeaponCategories = await _databaseService.GetWeaponCategoriesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.WeaponCategories = await _databaseService.GetWeaponCategoriesAsync();

                if (_deltaSyncRequest.Changes.WeaponCategories.Any(x => x.RowGuid == Guid.Empty))
                {
                    // Any non-null server copy for the last row's id is accepted.
                    var category = await _httpClient.GetFromJsonAsync<WeaponCategory>($"DoNotDelete/Guid/WeaponCategory/{_deltaSyncRequest.Changes.WeaponCategories.Last().Id}");
                    if (category != null)
                    {
                        category.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveWeaponCategoryAsync(category);
                        _deltaSyncRequest.Changes.WeaponCategories.Remove(_deltaSyncRequest.Changes.WeaponCategories.Last());
                        _deltaSyncRequest.Changes.WeaponCategories.Add(category);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendWeaponCategoriesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
        /// <summary>
        /// Collects weapon types by the shared flow, with the Settings record type in the check and
        /// a Guid step by the last row's id.
        /// </summary>
        private async Task SendWeaponTypesAsync()
        {
            if (_deltaSyncRequest.Changes.WeaponTypes.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/WeaponType");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.WeaponTypes = await _databaseService.GetWeaponTypesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.WeaponTypes = await _databaseService.GetWeaponTypesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.WeaponTypes = await _databaseService.GetWeaponTypesAsync();

                if (_deltaSyncRequest.Changes.WeaponTypes.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The path segment is WeaponTypes; the last row's id is used.
                    var types = await _httpClient.GetFromJsonAsync<WeaponTypes>($"DoNotDelete/Guid/WeaponTypes/{_deltaSyncRequest.Changes.WeaponTypes.Last().Id}");
                    if (types != null)
                    {
                        types.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveWeaponTypesAsync(types);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.WeaponTypes.Remove(_deltaSyncRequest.Changes.WeaponTypes.Last());
                        _deltaSyncRequest.Changes.WeaponTypes.Add(types);

                    }
                }

            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendWeaponTypesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
        /// <summary>
        /// Collects user tag types by the shared flow, with the Settings record type in the check
        /// and a Guid step by the last row's id.
        /// </summary>
        private async Task SendUserTagTypesAsync()
        {
            if (_deltaSyncRequest.Changes.UserTagTypes.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/UserTagType");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.UserTagTypes = await _databaseService.GetUserTagTypesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.UserTagTypes = await _databaseService.GetUserTagTypesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.UserTagTypes = await _databaseService.GetUserTagTypesAsync();

                if (_deltaSyncRequest.Changes.UserTagTypes.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The path segment here is UserTagType; any non-null copy is accepted.
                    var types = await _httpClient.GetFromJsonAsync<UserTagTypes>($"DoNotDelete/Guid/UserTagType/{_deltaSyncRequest.Changes.UserTagTypes.Last().Id}");
                    if (types != null)
                    {
                        types.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveUserTagTypeAsync(types);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.UserTagTypes.Remove(_deltaSyncRequest.Changes.UserTagTypes.Last());
                        _deltaSyncRequest.Changes.UserTagTypes.Add(types);

                    }
                }

            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendUserTagTypesAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects user tags by the shared flow, with the Settings record type in the check and a
        /// Guid step by the last row's id.
        /// </summary>
        private async Task SendUserTagsAsync()
        {
            if (_deltaSyncRequest.Changes.UserTags.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/UserTag");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.UserTags = await _databaseService.GetUserTagsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.UserTags = await _databaseService.GetUserTagsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.UserTags = await _databaseService.GetUserTagsAsync();

                if (_deltaSyncRequest.Changes.UserTags.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id goes into the UserTag path; the response is read as
                    // UserTags.
                    var types = await _httpClient.GetFromJsonAsync<UserTags>($"DoNotDelete/Guid/UserTag/{_deltaSyncRequest.Changes.UserTags.Last().Id}");
                    if (types != null)
                    {
                        types.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveUserTagAsync(types);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.UserTags.Remove(_deltaSyncRequest.Changes.UserTags.Last());
                        _deltaSyncRequest.Changes.UserTags.Add(types);

                    }
                }

            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendUserTagsAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }


        /// <summary>
        /// Takes a server response for a saved weapon and adds the owner and the member at RetGuid
        /// to Members, each only if found locally and not already listed. The weapon itself is not
        /// added here.
        /// </summary>
        private async Task SendWeaponAsync(SaveWeaponResponse response)
        {
            // A WeaponId of zero or below returns before any database call.
            if (response.WeaponId <= 0)
                return;

            try
            {
                // Both lookups run before any Add, and either can return null; a null member is
                // skipped.
                var owner = await _databaseService.GetMemberAsync(response.OwnerGuid);
                var ret = await _databaseService.GetMemberAsync(response.RetGuid);

                // Duplicates are checked by Id, not by RowGuid or reference. Example: Members
                // holding ids 4 and 9 and an owner with id 9 leaves the list unchanged.
                if (owner != null && _deltaSyncRequest.Changes.Members.All(x => x.Id != owner.Id))
                    _deltaSyncRequest.Changes.Members.Add(owner);

                // If owner and RetGuid name the same member, the first Add makes this check fail,
                // so that member is listed once.
                if (ret != null && _deltaSyncRequest.Changes.Members.All(x => x.Id != ret.Id))
                    _deltaSyncRequest.Changes.Members.Add(ret);
            }
            catch (Exception ex)
            {
                // A failure after the owner was added keeps the owner in Members.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendWeaponAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
        /// <summary>
        /// Collects canteen items by the shared flow, with the Settings record type in the check
        /// and a Guid step by the last row's id.
        /// </summary>
        private async Task SendCanteenItemAsync()
        {
            if (_deltaSyncRequest.Changes.CanteenItems.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/CanteenItem");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, CanteenItems stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.CanteenItems = await _databaseService.GetCanteenItemsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.CanteenItems = await _databaseService.GetCanteenItemsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.CanteenItems = await _databaseService.GetCanteenItemsAsync();

                if (_deltaSyncRequest.Changes.CanteenItems.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id goes into the CanteenItem path; any non-null copy is
                    // accepted.
                    var items = await _httpClient.GetFromJsonAsync<CanteenItems>($"DoNotDelete/Guid/CanteenItem/{_deltaSyncRequest.Changes.CanteenItems.Last().Id}");
                    if (items != null)
                    {
                        items.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveCanteenItemAsync(items);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.CanteenItems.Remove(_deltaSyncRequest.Changes.CanteenItems.Last());
                        _deltaSyncRequest.Changes.CanteenItems.Add(items);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendCanteenItemAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Works like SendWeaponAsync for a weapon handout. It adds the owner and the member at
        /// RcvGuid to Members, and the weapon at WeaponGuid to Weapons, each if found locally and
        /// not already listed by Id.
        /// </summary>
        private async Task SendWeaponsHandoutHistoryAsync(SaveWeaponHandoutHistoryResponse response)
        {
            // A WeaponsHandoutHistoryId of zero or below returns before any lookup.
            if (response.WeaponsHandoutHistoryId <= 0)
                return;

            try
            {
                var owner = await _databaseService.GetMemberAsync(response.OwnerGuid);
                var receiver = await _databaseService.GetMemberAsync(response.RcvGuid);
                // The weapon is looked up by its Guid; null means it is not stored locally and is
                // skipped.
                var weapon = await _databaseService.GetWeaponAsync(response.WeaponGuid);

                if (owner != null && _deltaSyncRequest.Changes.Members.All(x => x.Id != owner.Id))
                    _deltaSyncRequest.Changes.Members.Add(owner);

                // The same Id check stops a receiver who is also the owner from being added twice.
                if (receiver != null && _deltaSyncRequest.Changes.Members.All(x => x.Id != receiver.Id))
                    _deltaSyncRequest.Changes.Members.Add(receiver);

                // Weapons is appended to, not replaced, so weapons from earlier handout responses
                // in the same request stay listed.
                if (weapon != null && _deltaSyncRequest.Changes.Weapons.All(x => x.Id != weapon.Id))
                    _deltaSyncRequest.Changes.Weapons.Add(weapon);
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendWeaponsHandoutHistoryAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects introducee registers by the shared flow, with the Settings record type in the
        /// check and a Guid step by the last row's id.
        /// </summary>
        private async Task SendIntroduceeRegistersAsync()
        {
            if (_deltaSyncRequest.Changes.IntroduceeRegisters.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/IntroduceeRegister");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        // With neither flag set, IntroduceeRegisters stays empty.
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.IntroduceeRegisters = await _databaseService.GetIntroduceeRegistersAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.IntroduceeRegisters = await _databaseService.GetIntroduceeRegistersAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.IntroduceeRegisters = await _databaseService.GetIntroduceeRegistersAsync();

                if (_deltaSyncRequest.Changes.IntroduceeRegisters.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id goes into the IntroduceeRegister path; any non-null copy
                    // is accepted.
                    var registers = await _httpClient.GetFromJsonAsync<IntroduceeRegister>($"DoNotDelete/Guid/IntroduceeRegister/{_deltaSyncRequest.Changes.IntroduceeRegisters.Last().Id}");
                    if (registers != null)
                    {
                        registers.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveIntroduceeRegisterAsync(registers);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.IntroduceeRegisters.Remove(_deltaSyncRequest.Changes.IntroduceeRegisters.Last());
                        _deltaSyncRequest.Changes.IntroduceeRegisters.Add(registers);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendIntroduceeRegistersAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects SYTAREX types with the shared flow.
        /// </summary>
        private async Task SendSytarexTypeAsync()
        {
            // A filled SytarexTypes list skips every server call.
            if (_deltaSyncRequest.Changes.SytarexTypes.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/SytarexType");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes the Settings record type; with neither flag set, SytarexTypes
                        // stays empty.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.SytarexTypes = await _databaseService.GetSytarexTypesAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.SytarexTypes = await _databaseService.GetSytarexTypesAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.SytarexTypes = await _databaseService.GetSytarexTypesAsync();

                // Only the last SYTAREX type is given a Guid per call.
                if (_deltaSyncRequest.Changes.SytarexTypes.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The lookup uses the last row's id whichever row has Guid.Empty, and any
                    // non-null server copy is accepted.
                    var sytarex = await _httpClient.GetFromJsonAsync<SytarexTypes>($"DoNotDelete/Guid/SytarexType/{_deltaSyncRequest.Changes.SytarexTypes.Last().Id}");
                    if (sytarex != null)
                    {
                        sytarex.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveSytarexTypeAsync(sytarex);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.SytarexTypes.Remove(_deltaSyncRequest.Changes.SytarexTypes.Last());
                        _deltaSyncRequest.Changes.SytarexTypes.Add(sytarex);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendSytarexTypeAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects SYTAREX cards with the shared flow.
        /// </summary>
        private async Task SendSytarexCardAsync()
        {
            // A filled SytarexCards list skips every server call.
            if (_deltaSyncRequest.Changes.SytarexCards.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/SytarexCard");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes the Settings record type; with neither flag set, SytarexCards
                        // stays empty.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.SytarexCards = await _databaseService.GetSytarexCardsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.SytarexCards = await _databaseService.GetSytarexCardsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.SytarexCards = await _databaseService.GetSytarexCardsAsync();

                // Only the last SYTAREX card is given a Guid per call.
                if (_deltaSyncRequest.Changes.SytarexCards.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id is used whichever row lacks the Guid; no check of the
                    // copy's own Guid is made.
                    var sytarex = await _httpClient.GetFromJsonAsync<SytarexCards>($"DoNotDelete/Guid/SytarexCard/{_deltaSyncRequest.Changes.SytarexCards.Last().Id}");
                    if (sytarex != null)
                    {
                        sytarex.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveSytarexCardAsync(sytarex);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.SytarexCards.Remove(_deltaSyncRequest.Changes.SytarexCards.Last());
                        _deltaSyncRequest.Changes.SytarexCards.Add(sytarex);

                    }
                }
            }
            catch (Exception ex)
            {
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendSytarexCardAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Collects SYTAREX results with the shared flow.
        /// </summary>
        private async Task SendSytarexResultAsync()
        {
            // A filled SytarexResults list skips every server call.
            if (_deltaSyncRequest.Changes.SytarexResults.Count != 0)
                return;

            try
            {
                var dateResponse = await _httpClient.GetFromJsonAsync<List<MemberChangedDateResponse>>("ChangedDate/SytarexResult");
                if (dateResponse is { Count: > 0 })
                {
                    var changedDate = dateResponse[0].ChangedDate;
                    var changedMemberId = dateResponse[0].MemberId;
                    var member = await _databaseService.GetMemberAsync(changedMemberId);
                    if (member != null)
                    {
                        // Passes the Settings record type; with neither flag set, SytarexResults
                        // stays empty.
                        var isNewer = await _databaseService.IsNewerRecordTimestampDateAsync(member.Id, changedDate, ChangedRecordType.Settings);
                        if (isNewer.IsNewerRecordTimestampDate || isNewer.MemberFound == false)
                            _deltaSyncRequest.Changes.SytarexResults = await _databaseService.GetSytarexResultsAsync();
                    }
                    else
                        _deltaSyncRequest.Changes.SytarexResults = await _databaseService.GetSytarexResultsAsync(changedMemberId);
                }
                else // Fallback sync
                    _deltaSyncRequest.Changes.SytarexResults = await _databaseService.GetSytarexResultsAsync();

                // Only the last SYTAREX result is given a Guid per call.
                if (_deltaSyncRequest.Changes.SytarexResults.Any(x => x.RowGuid == Guid.Empty))
                {
                    // The last row's id is used whichever row lacks the Guid; Last() cannot throw,
                    // since Any found a row.
                    var sytarex = await _httpClient.GetFromJsonAsync<SytarexResults>($"DoNotDelete/Guid/SytarexResult/{_deltaSyncRequest.Changes.SytarexResults.Last().Id}");
                    if (sytarex != null)
                    {
                        sytarex.RowGuid = Guid.NewGuid();
                        await _databaseService.SaveSytarexResultAsync(sytarex);
                        // The copy replaces the last row, keeping the list length.
                        _deltaSyncRequest.Changes.SytarexResults.Remove(_deltaSyncRequest.Changes.SytarexResults.Last());
                        _deltaSyncRequest.Changes.SytarexResults.Add(sytarex);

                    }
                }
            }
            catch (Exception ex)
            {
                // Rows loaded before a failure stay in SytarexResults and go out with the request.
                await _telemetryService.TrackExceptionAsync(ex);
                Debug.WriteLine($"Error on function in class: {this.GetType()}.SendSytarexResultAsync : {ex.InnerException?.Message ?? ex.Message}");
            }
        }
    }
}
