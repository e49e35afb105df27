/*
 * Keeps the local SQLite store in step with the cloud by pulling only what changed since a stored
 * cursor. Cursor and flag values live as rows in the Setting table, read and written through small
 * get-or-upsert helpers. IsDeltaSyncNeeded drives one pass. It derives a reference time from the
 * cursor and local members, asks the cloud which members changed, refreshes attendances under
 * their own cursor, then pulls each other entity type in a fixed sequence. The main cursor
 * advances only when the whole pass finishes; an exception ends the pass with false and leaves the
 * cursor where it was.
 */
using System.Diagnostics;
using System.Text.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Settings;
using SQLite;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Holds no state of its own: HTTP calls go through the HttpClient and SyncEntity inherited
    /// from SyncClient, and all progress is kept in database rows.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Looks up the DeltaSyncCursor row and returns null when none has been written yet.
        /// Callers read its Timestamp, not its Value, as the sync reference time.
        /// </summary>
        public async Task<Setting?> GetSyncCursor()
        {
            var setting = await App.Engine.Database.SqliteAsyncConnection
                .Table<Database.Models.Setting>()
                .Where(s => s.Key == "DeltaSyncCursor")
                .FirstOrDefaultAsync();
            return setting;
        }

        /// <summary>
        /// Upserts the cursor row. The passed string lands in Value, but Timestamp is set to the
        /// current UTC time, and Timestamp is what IsDeltaSyncNeeded later reads, so the effective
        /// cursor is the moment this write happens.
        /// </summary>
        public async Task UpdateSyncCursor(string lastSyncedAt)
        {
            var setting = await this.GetSyncCursor();
            if (setting == null)
            {
                setting = new Database.Models.Setting
                {
                    Key = "DeltaSyncCursor",
                    Value = lastSyncedAt,
                    Timestamp = DateTime.UtcNow
                };
                await App.Engine.Database.SqliteAsyncConnection.InsertAsync(setting);
            }
            else
            {
                setting.Value = lastSyncedAt;
                setting.Timestamp = DateTime.UtcNow;
                await App.Engine.Database.SqliteAsyncConnection.UpdateAsync(setting);
            }
        }

        /// <summary>
        /// Returns the FullSyncNeeded row, or null if it has never been stored.
        /// </summary>
        public async Task<Setting?> GetFullSyncNeeded()
        {
            var setting = await App.Engine.Database.SqliteAsyncConnection
                .Table<Database.Models.Setting>()
                .Where(s => s.Key == "FullSyncNeeded")
                .FirstOrDefaultAsync();
            return setting;
        }

        /// <summary>
        /// Writes "False" to FullSyncNeeded, inserting the row on first use and updating it
        /// afterwards.
        /// </summary>
        public async Task SetFullSyncNeeded()
        {
            var setting = await this.GetFullSyncNeeded();
            if (setting == null)
            {
                setting = new Database.Models.Setting
                {
                    Key = "FullSyncNeeded",
                    Value = "False",
                    Timestamp = DateTime.UtcNow
                };
                await App.Engine.Database.SqliteAsyncConnection.InsertAsync(setting);
            } else
            {
                setting.Value = "False";
                setting.Timestamp = DateTime.UtcNow;
                await App.Engine.Database.SqliteAsyncConnection.UpdateAsync(setting);
            }
        }

        /// <summary>
        /// Same upsert as SetFullSyncNeeded but writes "True"; the two methods differ only in that
        /// value.
        /// </summary>
        public async Task SetNextFullSync()
        {
            var setting = await this.GetFullSyncNeeded();
            if (setting == null)
            {
                setting = new Database.Models.Setting
                {
                    Key = "FullSyncNeeded",
                    Value = "True",
                    Timestamp = DateTime.UtcNow
                };
                await App.Engine.Database.SqliteAsyncConnection.InsertAsync(setting);
            }
            else
            {
                setting.Value = "True";
                setting.Timestamp = DateTime.UtcNow;
                await App.Engine.Database.SqliteAsyncConnection.UpdateAsync(setting);
            }
        }
        
        /// <summary>
        /// Returns true only when the pass reaches its end. A failed member query, a missing cursor
        /// row or any thrown exception yields false. A failed attendance fetch is tolerated and the
        /// pass goes on.
        /// </summary>
        public async Task<bool> IsDeltaSyncNeeded()
        {
            try
            {
                // With no cursor row this is null, and the Timestamp access below throws, which
                // the catch turns into false.
                var lastUpdated = await GetSyncCursor();

                // The ?? [] fallback gives Aggregate an empty sequence instead of null.
                var members = await App.Engine.Database.SqliteAsyncConnection
                    .Table<Member>()
                    .ToListAsync() ?? [];

                // Seed for the fold: the cursor time in UTC with member number 0, meaning no
                // member has been picked yet.
                var initialLast = new MemberChangedDateResponse
                {
                    MemberNumber = 0,
                    ChangedAt = lastUpdated.Timestamp.ToUniversalTime()
                };

                // Keeps whichever member has the latest CloudChangedAt strictly after the running
                // maximum; null dates and ties keep the current pick. Example: cursor 10:00 and
                // members at 09:00, 11:00 and null give the second member at 11:00. If all are
                // older, the cursor time itself is used.
                var last = members.Aggregate(initialLast, (maxSoFar, m) =>
                        m.CloudChangedAt == null || (maxSoFar.ChangedAt != null && m.CloudChangedAt <= maxSoFar.ChangedAt)
                            ? maxSoFar
                            : new MemberChangedDateResponse { MemberNumber = m.MemberNumber, ChangedAt = m.CloudChangedAt }
                );

                // Without a reference time there is nothing to ask the cloud for.
                if (last.ChangedAt == null) { return false; }

                // Fetch changed members from the cloud and enqueue them for tracking
                HttpRequestMessage request = new(HttpMethod.Get, Constants.FETCHMEMBERCHANGEDDATE + "?changedAt=" + last.ChangedAt.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
                HttpResponseMessage response = await HttpClient.SendAsync(request);

                // The reference time went out as an ISO 8601 round-trip string. A non-success
                // status ends the pass with false before attendances or other entities are
                // touched.
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // The null-forgiving operator does not stop a JSON null body; the ?? in the
                    // loop covers it by iterating an empty list.
                    List<MemberChangedDateResponse> membersUpdateDates = JsonSerializer.Deserialize<List<MemberChangedDateResponse>>(result)!;

                    foreach (var memberUpdateDate in membersUpdateDates ?? new List<MemberChangedDateResponse>())
                    {
                        // Only members already stored locally are queued; unknown member numbers
                        // from the cloud are skipped.
                        bool isNumberInDb = await App.Engine.Database.MemberExists(memberUpdateDate);
                        if (isNumberInDb)
                        {
                            Debug.WriteLine("We found a member " + JsonSerializer.Serialize(memberUpdateDate));
                            App.Engine.Database.EnqueueChangedMember(memberUpdateDate);

                            // If the member matches our current member, we also want to reload the cache
                            if (App.Engine.MemberCore.CurrentSelectedMemberId == memberUpdateDate.MemberNumber) { 
                                await App.Engine.MemberCore.ReloadCache();
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }

                // Fetch the attendances
                Setting? attendanceLastUpdate = await App.Engine.Database.GetSetting(new("FullSyncLastRanAttendances"));
                // Attendances use their own cursor, stored as an ISO string, and parsing assumes
                // UTC when no offset is present. With no row yet the start is now, so the first
                // run fetches nothing older than this moment.
                DateTime attendanceLastUpdateValue = attendanceLastUpdate != null ? DateTime.Parse(attendanceLastUpdate.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal) : DateTime.UtcNow;
                // Captured before the request, so anything changed while it runs falls after the
                // stored point and is fetched again next time rather than missed.
                DateTime attendanceFetchStartedAt = DateTime.UtcNow;

                HttpRequestMessage fetchAttendances = new(HttpMethod.Get, Constants.FETCHATTENDANCESSINCE + "?changedAt=" + attendanceLastUpdateValue.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
                HttpResponseMessage fetchAttendancesResponse = await HttpClient.SendAsync(fetchAttendances);

                if (fetchAttendancesResponse.IsSuccessStatusCode)
                {
                    string attendanceJson = await fetchAttendancesResponse.Content.ReadAsStringAsync();
                    // A JSON null body becomes an empty list, which still advances the attendance
                    // cursor.
                    List<Attendance> attendances = JsonSerializer.Deserialize<List<Attendance>>(attendanceJson) ?? [];

                    var hasCurrentSelectedMember = false;
                    foreach (var attendance in attendances)
                    {
                        // Records with member number 0 are ignored and never stored.
                        if (attendance.MemberNumber == 0) { continue; }

                        var exists = await App.Engine.Database.SqliteAsyncConnection
                        .Table<Attendance>()
                        .Where(m => m.Guid == attendance.Guid)
                        .FirstOrDefaultAsync();

                        // Unknown Guids are inserted. Known ones are replaced only when
                        // IsNewerRecord reports the incoming copy as newer, and then the Record it
                        // returns is what gets written.
                        if (exists == null)
                        {
                            attendance.ClearChangedFlags();
                            await App.Engine.Database.SqliteAsyncConnection.InsertAsync(attendance);
                        } else
                        {
                            var newerResponse = await App.Engine.Database.IsNewerRecord(attendance);

                            if (newerResponse != null && newerResponse.IsNewer)
                            {
                                newerResponse.Record.ClearChangedFlags();
                                await App.Engine.Database.SqliteAsyncConnection.UpdateAsync(newerResponse.Record);
                            }
                        }

                        // The reload is deferred until after the loop, so the cache is rebuilt
                        // once however many of that member's attendances arrived.
                        if (App.Engine.MemberCore.CurrentSelectedMemberId == attendance.MemberNumber) { hasCurrentSelectedMember = true; }
                    }

                    if (hasCurrentSelectedMember)
                    {
                        await App.Engine.MemberCore.ReloadCache();
                    }

                    // The attendance cursor is advanced to the time this fetch started,
                    // so the next run asks for attendances from that point on.
                    attendanceLastUpdate ??= await App.Engine.Database.SaveSetting(new Database.Models.Setting { Key = "FullSyncLastRanAttendances", Value = attendanceFetchStartedAt.ToString("o", System.Globalization.CultureInfo.InvariantCulture) });
                    // On a first run the ??= above saves a new row. Either way the value is set
                    // and saved here, so the stored cursor ends as the fetch start time.
                    attendanceLastUpdate.Value = attendanceFetchStartedAt.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                    await App.Engine.Database.SaveSetting(attendanceLastUpdate);
                }

                // Fetch changed records from the cloud
                await SyncEntity<Caliber>($"{Constants.FETCHCALIBERADD}{lastUpdated.Timestamp:o}", c => c.ChangedAt, async (c) => await App.Engine.SettingsCore.SaveCaliber(c));
                // Each call passes a URL ending in the main cursor timestamp, formatted as stored
                // rather than converted to UTC as in the member query. It also passes a selector
                // for the change date and the callback that saves a record. The calls run one
                // after another, and an exception in any of them stops the rest and skips the
                // cursor update.
                await SyncEntity<CaliberTypes>($"{Constants.FETCHCALIBERTYPEADD}{lastUpdated.Timestamp:o}", ct => ct.ChangedAt, async (ct) => await App.Engine.SettingsCore.SaveCaliberType(ct));
                await SyncEntity<AmmunitionCategories>($"{Constants.FETCHAMMUNITIONCATEGORIESADD}{lastUpdated.Timestamp:o}", ac => ac.ChangedAt, async (ac) => await App.Engine.SettingsCore.SaveAmmunitionCategory(ac));
                await SyncEntity<Ammunition>($"{Constants.FETCHAMMUNITIONADD}{lastUpdated.Timestamp:o}", a => a.ChangedAt, async (a) => await App.Engine.SettingsCore.SaveAmmunition(a));
                await SyncEntity<WalletTransactionHistory>($"{Constants.FETCHWALLETTRANSACTIONHISTORY}{lastUpdated.Timestamp:o}", wt => wt.ChangedAt, async (wt) => await App.Engine.Database.SaveWalletTransactionHistory(wt));
                await SyncEntity<SalesDataHistory>($"{Constants.FETCHSALESHISTORYADD}{lastUpdated.Timestamp:o}", s => s.ChangedAt, async (s) => await App.Engine.Database.SaveSalesEntry(s));
                await SyncEntity<AttendanceHistory>($"{Constants.FETCHATTENDANCEHISTORYADD}{lastUpdated.Timestamp:o}", a => a.ChangedAt, async (a) => await App.Engine.Database.SaveAttendanceHistory(a));
                await SyncEntity<AttendanceStatusType>($"{Constants.FETCHATTENDANCESTATUSTYPESADD}{lastUpdated.Timestamp:o}", ast => ast.ChangedAt, async (ast) => await App.Engine.SettingsCore.SaveAttendanceStatusType(ast));
                await SyncEntity<MemberCategories>($"{Constants.FETCHMEMBERCATEGORIESADD}{lastUpdated.Timestamp:o}", mc => mc.ChangedAt, async (mc) => await App.Engine.SettingsCore.SaveMemberCategory(mc));
                await SyncEntity<Target>($"{Constants.FETCHTARGETTYPESADD}{lastUpdated.Timestamp:o}", t => t.ChangedAt, async (t) => await App.Engine.SettingsCore.SaveShootingtarget(t));
                await SyncEntity<UserRoles>($"{Constants.FETCHUSERROLESADD}{lastUpdated.Timestamp:o}", ur => ur.ChangedAt, async (ur) => await App.Engine.BackOfficeCore.SaveRole(ur));
                await SyncEntity<WeaponCategory>($"{Constants.FETCHWEAPONCATEGORIESADD}{lastUpdated.Timestamp:o}", wc => wc.ChangedAt, async (wc) => await App.Engine.SettingsCore.SaveWeaponCategory(wc));
                await SyncEntity<WeaponTypes>($"{Constants.FETCHWEAPONTYPESADD}{lastUpdated.Timestamp:o}", wt => wt.ChangedAt, async (wt) => await App.Engine.SettingsCore.SaveWeaponType(wt));
                await SyncEntity<UserTagTypes>($"{Constants.FETCHUSERTAGTYPESADD}{lastUpdated.Timestamp:o}", ut => ut.ChangedAt, async (ut) => await App.Engine.SettingsCore.SaveUserTagType(ut));
                await SyncEntity<UserTags>($"{Constants.FETCHUSERTAGSADD}{lastUpdated.Timestamp:o}", ut => ut.ChangedAt, async (ut) => await App.Engine.Database.SaveMemberTag(ut));
                await SyncEntity<Weapons>($"{Constants.FETCHWEAPONSADD}{lastUpdated.Timestamp:o}", w => w.ChangedAt, async (w) => await App.Engine.SettingsCore.SaveWeapon(w));
                await SyncEntity<CanteenItems>($"{Constants.FETCHCANTEENITEMSADD}{lastUpdated.Timestamp:o}", ci => ci.ChangedAt, async (ci) => await App.Engine.SettingsCore.SaveCanteenItem(ci));
                await SyncEntity<WeaponsHandoutHistory>($"{Constants.FETCHWEAPONSHANDOUTHISTORYADD}{lastUpdated.Timestamp:o}", wh => wh.ChangedAt, async (wh) => await App.Engine.Database.SaveWeaponHandoutHistory(wh));
                await SyncEntity<IntroduceeRegister>($"{Constants.FETCHINTRODUCEESADD}{lastUpdated.Timestamp:o}", wh => wh.ChangedAt, async (wh) => await App.Engine.Database.SaveIntroduceeToRegister(wh));
                await SyncEntity<SytarexTypes>($"{Constants.FETCHICCTYPESADD}{lastUpdated.Timestamp:o}", wh => wh.ChangedAt, async (wh) => await App.Engine.Database.SaveSytarexType(wh));
                await SyncEntity<SytarexCards>($"{Constants.FETCHICCCARDSADD}{lastUpdated.Timestamp:o}", wh => wh.ChangedAt, async (wh) => await App.Engine.Database.SaveIccitem(wh));
                await SyncEntity<SytarexResults>($"{Constants.FETCHICCRESULTSADD}{lastUpdated.Timestamp:o}", wh => wh.ChangedAt, async (wh) => await App.Engine.Database.SaveSytarexScore(wh));
                // Settings and user settings use Timestamp rather than ChangedAt as their change
                // date.
                await SyncEntity<Setting>($"{Constants.FETCHSYSTEMSETTINGSADD}{lastUpdated.Timestamp:o}", wh => wh.Timestamp, async (wh) => await App.Engine.Database.SaveSetting(wh));
                await SyncEntity<UserSettings>($"{Constants.FETCHSYSTEMUSERSETTINGSADD}{lastUpdated.Timestamp:o}", wh => wh.Timestamp, async (wh) => await App.Engine.Database.SaveUserSetting(wh));

                // update last sync timestamp
                await UpdateSyncCursor(DateTime.UtcNow.ToString("o"));

                // Reached only after every step above. The cursor has just moved to now, so the
                // next pass starts from here.
                return true;

            }
            catch (Exception exception)
            {
                // Logs the error and falls through to false. The cursor is not advanced for the
                // failed pass, though rows saved before the failure stay saved.
                Debug.WriteLine("Failed to delta sync: " + exception.Message);
            }
            return false;
        }
    }
}
