/*
 * Pulls reference and history data from the server and merges it into the local SQLite database.
 * Each protected Get override fetches one collection through HttpCommunication.Instance, stores
 * the reply in the shared response field and deserializes its Data into a list. run() checks the
 * EnableSync setting and the last sync time, and either hands over to the inherited run() or
 * fetches the lists itself and writes them in seven BEGIN IMMEDIATE transactions, each wrapped in
 * the same retry loop. Each transaction commits on its own, so a later failing one leaves the
 * earlier ones in place. Most records are written only when IsNewerRecord reports them as new or
 * newer, reusing the matching local row's Id, while members and member functions are passed to
 * SyncPrepCommunication.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using PrinoVex.Enums;
using PrinoVex.Models;
using System.Linq.Expressions;
using AttendanceModel = PrinoVex.Database.Models.Attendance;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Every Get override follows one pattern and can be called in any order. Each call overwrites
    /// the response field, so response.Data has to be read before the next fetch is awaited, which
    /// each method does within its own body.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Settings fetch. Like the other overrides, it awaits the HTTP call and then deserializes
        /// response.Data with Newtonsoft.Json into the requested list type.
        /// </summary>
        protected override async Task<List<Setting>> GetSettings()
        {
            response = await HttpCommunication.Instance.GetSettings();

            // A JSON body of null deserializes to a null list, and the ?? turns that into an empty
            // list, so run() can sort and iterate the result without its own null check. For
            // example, Data of "[]" gives an empty list directly, and Data of "null" gives one
            // through the fallback.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Setting>>(response.Data) ?? new List<Setting>();
        }

        /// <summary>
        /// User settings come back as one list across all users. run() later matches each entry
        /// locally on the UserId and SettingId pair, not on a single key.
        /// </summary>
        protected override async Task<List<UserSettings>> GetUserSettings()
        {
            response = await HttpCommunication.Instance.GetUserSettings();

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserSettings>>(response.Data) ?? new List<UserSettings>();
        }

        /// <summary>
        /// The list returned here is written twice during run(), once in the fourth transaction and
        /// again in the sixth, as the same objects.
        /// </summary>
        protected override async Task<List<Ammunition>> GetAmmunition()
        {
            response = await HttpCommunication.Instance.GetAmmunition();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ammunition>>(response.Data) ?? new List<Ammunition>();

            return models;
        }

        /// <summary>
        /// Like ammunition, the categories list fetched here is saved in both the fourth and the
        /// sixth transaction.
        /// </summary>
        protected override async Task<List<AmmunitionCategories>> GetAmmunitionCategories()
        {
            response = await HttpCommunication.Instance.GetAmmunitionCategories();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response.Data) ?? new List<AmmunitionCategories>();

            return models;
        }

        /// <summary>
        /// Attendance history entries are matched locally on three keys at once, so the same
        /// ExternalId under a different user or attendance is a separate row.
        /// </summary>
        protected override async Task<List<AttendanceHistory>> GetAttendanceHistory()
        {
            response = await HttpCommunication.Instance.GetAttendanceHistory();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data) ?? new List<AttendanceHistory>();

            return models;
        }

        /// <summary>
        /// run() does not sort status types; they are written in the order the deserialized list
        /// holds.
        /// </summary>
        protected override async Task<List<AttendanceStatusType>> GetAttendanceStatusType()
        {
            response = await HttpCommunication.Instance.GetAttendanceStatusType();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data) ?? new List<AttendanceStatusType>();

            return models;
        }

        /// <summary>
        /// Calibers are sorted by ExternalId in run() and written in the third transaction.
        /// </summary>
        protected override async Task<List<Caliber>> GetCaliber()
        {
            response = await HttpCommunication.Instance.GetCaliber();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Caliber>>(response.Data) ?? new List<Caliber>();

            return models;
        }

        /// <summary>
        /// Caliber types are sorted by Name, not by ExternalId, before saving.
        /// </summary>
        protected override async Task<List<CaliberTypes>> GetCaliberTypes()
        {
            response = await HttpCommunication.Instance.GetCaliberTypes();

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<CaliberTypes>>(response.Data) ?? new List<CaliberTypes>();
        }

        /// <summary>
        /// Member categories are sorted by Name and matched locally on ExternalId in the second
        /// transaction.
        /// </summary>
        protected override async Task<List<MemberCategories>> GetMemberCategories()
        {
            response = await HttpCommunication.Instance.GetMemberCategories();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data) ?? new List<MemberCategories>();

            return models;
        }

        /// <summary>
        /// Targets are the only collection of the second group that is both sorted and matched on
        /// TargetId instead of an external key.
        /// </summary>
        protected override async Task<List<Target>> GetTargets()
        {
            response = await HttpCommunication.Instance.GetTargets();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Target>>(response.Data) ?? new List<Target>();

            return models;
        }

        /// <summary>
        /// User roles go into the third transaction together with the attendance and caliber lists,
        /// and they are written last in that transaction.
        /// </summary>
        protected override async Task<List<UserRoles>> GetUserRoles()
        {
            response = await HttpCommunication.Instance.GetUserRoles();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserRoles>>(response.Data) ?? new List<UserRoles>();

            return models;
        }

        /// <summary>
        /// Appointments are sorted by Name and matched locally on ExternalId when saved.
        /// </summary>
        protected override async Task<List<Models.AppointmentModel>> GetAppointments()
        {
            response = await HttpCommunication.Instance.GetAppointments();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.AppointmentModel>>(response.Data) ?? new List<Models.AppointmentModel>();

            return models;
        }

        /// <summary>
        /// Weapon categories are saved in the fifth transaction, before weapon types and weapons.
        /// </summary>
        protected override async Task<List<WeaponCategory>> GetWeaponCategory()
        {
            response = await HttpCommunication.Instance.GetWeaponCategory();

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data) ?? new List<WeaponCategory>();
        }

        /// <summary>
        /// Weapon types follow weapon categories in the same transaction, and both are keyed on
        /// ExternalId.
        /// </summary>
        protected override async Task<List<WeaponTypes>> GetWeaponTypes()
        {
            response = await HttpCommunication.Instance.GetWeaponTypes();

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data) ?? new List<WeaponTypes>();
        }

        /// <summary>
        /// User tag types are written before user tags within the fifth transaction, and both are
        /// sorted by ExternalId.
        /// </summary>
        protected override async Task<List<UserTagTypes>> GetUserTagTypes()
        {
            response = await HttpCommunication.Instance.GetUserTagTypes();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data) ?? new List<UserTagTypes>();

            return models;
        }

        protected override async Task<List<UserTags>> GetUserTags()
        {
            response = await HttpCommunication.Instance.GetUserTags();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTags>>(response.Data) ?? new List<UserTags>();

            return models;
        }

        /// <summary>
        /// Weapons are written after their categories and types within one transaction, so all
        /// three are committed or rolled back together.
        /// </summary>
        protected override async Task<List<Weapons>> GetWeapons()
        {
            response = await HttpCommunication.Instance.GetWeapons();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Weapons>>(response.Data) ?? new List<Weapons>();

            return models;
        }

        /// <summary>
        /// Canteen items are the first collection written in the fifth transaction.
        /// </summary>
        protected override async Task<List<CanteenItems>> GetCanteenItems()
        {
            response = await HttpCommunication.Instance.GetCanteenItems();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data) ?? new List<CanteenItems>();

            return models;
        }

        /// <summary>
        /// Handout history is sorted by ExternalWeaponId in run(), but it is matched on ExternalId
        /// when saved.
        /// </summary>
        protected override async Task<List<WeaponsHandoutHistory>> GetWeaponHandoutHistory()
        {
            response = await HttpCommunication.Instance.GetWeaponsHandoutHistory();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data) ?? new List<WeaponsHandoutHistory>();

            return models;
        }

        /// <summary>
        /// Sytarex types, cards and results are written in the last transaction, in that order,
        /// after the introducee registers.
        /// </summary>
        protected override async Task<List<SytarexTypes>> GetSytarexTypes()
        {
            response = await HttpCommunication.Instance.GetSytarexTypes();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data) ?? new List<SytarexTypes>();

            return models;
        }

        /// <summary>
        /// Results are the final collection saved by run().
        /// </summary>
        protected override async Task<List<SytarexResults>> GetSytarexResults()
        {
            response = await HttpCommunication.Instance.GetSytarexResults();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data) ?? new List<SytarexResults>();

            return models;
        }

        protected override async Task<List<SytarexCards>> GetSytarexCards()
        {
            response = await HttpCommunication.Instance.GetSytarexCards();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexCards>>(response.Data) ?? new List<SytarexCards>();

            return models;
        }

        /// <summary>
        /// Introducee registers share the last transaction with the Sytarex lists and use the
        /// longer 5000 ms busy timeout.
        /// </summary>
        protected override async Task<List<IntroduceeRegister>> GetIntroduceeRegister()
        {
            response = await HttpCommunication.Instance.GetIntroduceeRegister();

            var models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data) ?? new List<IntroduceeRegister>();

            return models;
        }

        /// <summary>
        /// Control passes through the setting check, raises doingSync, looks up the last sync with
        /// a fallback to base.run(), then runs four fetch stages and seven write transactions in a
        /// fixed order. A transaction either commits or throws after six failed attempts. A throw
        /// from any stage ends run(), so later transactions are not attempted and lists not yet
        /// fetched are never downloaded.
        /// </summary>
        public override async Task run()
        {
            // The setting is read with "false" as the default, so a missing EnableSync key
            // disables sync.
            var enableSync = Communication.Communication.getSetting("EnableSync", "false");

            // The comparison is exact and case-sensitive: only the string "true" goes on. Values
            // such as "True" or "1" return here without touching doingSync.
            if (enableSync != "true")
            {
                return;
            }

            // This flag is set only after the enable check, so a disabled sync never raises it. It
            // is cleared in the finally block at the end of the method, on every exit path.
            Communication.Communication.doingSync = true;
            try
            {

            // The sync record is read before any fetch, and its LastSynced value decides between
            // the inherited run() and the merge below.
            Models.SyncModel syncData = await GetLastSyncDataForDeltaSync();

            // DateTime.MinValue is the default DateTime value, so a sync record whose LastSynced
            // was never set takes this branch.
            if (syncData.LastSynced == DateTime.MinValue)
            {
                // The inherited run() is awaited while doingSync is already true. Whether it
                // returns or throws, control passes through the outer finally, which clears the
                // flag.
                await base.run();
                return;
            }

            // The local user settings are loaded once, before the transaction starts. This one
            // list is used to find existing rows and duplicates for every incoming user setting,
            // on every retry attempt as well.
            List<UserSettings> existingUserSettings = await Database.Database.getCollection<UserSettings>();

            // Both lists are fetched before the transaction begins, so no network wait happens
            // while the write lock is held.
            List<Setting> settings = await GetSettings();
            List<UserSettings> userSettings = await GetUserSettings();

            // Sorting gives a fixed write order. User settings are ordered by SettingId and then
            // UserId, so entries given as (SettingId, UserId) of (2, 7), (1, 9) and (1, 3) are
            // saved as (1, 3), (1, 9), (2, 7).
            settings = settings.OrderBy(o => o.SettingId).ToList();
            userSettings = userSettings.OrderBy(o => o.SettingId).ThenBy(o => o.UserId).ToList();

            // The try/catch/finally around each transaction logs the error and rethrows it. It
            // always resets busy_timeout, whether the loop committed or gave up.
            try
            {
                // SQLite's busy_timeout makes a statement that meets a locked database wait up to
                // this many milliseconds, here 1000, before it fails.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 1000;");

                // Retry budget: the loop condition is currentSaveRetryCount <=
                // maxTriesDatabaseLock, checked after the counter is raised, so there are up to
                // six attempts. Trace: the sixth failure raises the count to 6, 6 <= 5 is false,
                // and the loop exits with retryDue still true, which leads to the timeout
                // exception below.
                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                // rollbackDue is raised after BEGIN and cleared after COMMIT, but the catch never
                // clears it. After a failed attempt it stays true into the next one. retryDue
                // keeps the loop going and, after the loop, shows that every attempt failed.
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        // BEGIN IMMEDIATE takes SQLite's write lock at the start. Contention with
                        // another writer therefore shows up here, subject to busy_timeout, instead
                        // of partway through the saves.
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        // On the first attempt, a BEGIN that throws leaves this false and the
                        // catch skips ROLLBACK. On later attempts it may still be true from the
                        // previous attempt, in which case ROLLBACK is tried and any error from it
                        // is swallowed.
                        rollbackDue = true;

                        // The list was just produced by ToList(), which never returns null, so
                        // this check always passes. The same holds for every list reassigned
                        // through OrderBy(...).ToList() further down.
                        if (settings != null)
                        {
                            foreach (var item in settings)
                            {
                                // The local match is found by SettingId. Only its Id is used, to
                                // point the save at the existing row.
                                var existingModel = await Database.Database.GetFirstOrDefault<Setting>(x => x.SettingId == item.SettingId);
                                // IsNewerRecord decides whether the incoming record is written at
                                // all. It is called separately from the existingModel lookup
                                // above.
                                var record = await Database.Database.IsNewerRecord<Setting>(item);

                                // Records that are neither new nor newer are skipped, so an
                                // unchanged setting costs two reads and no write.
                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                // Assigning Id changes the fetched object itself. With a local
                                // match, the save gets that row's Id; without one, Id becomes
                                // null.
                                item.Id = existingModel?.Id;
                                // An exception from any save ends the whole attempt. Control jumps
                                // to the catch, the transaction is rolled back, and all settings
                                // and user settings are processed again on the next attempt.
                                await Database.Database.Save(item);
                            }
                        }

                        if (userSettings != null)
                        {
                            foreach (var item in userSettings)
                            {
                                // User settings have no single external key. A local row matches
                                // when both UserId and SettingId are equal.
                                var existingModel = existingUserSettings.Where(x => x.UserId == item.UserId).Where(x => x.SettingId == item.SettingId).FirstOrDefault();
                                if (existingModel != null)
                                {
                                    // More than one local row for the same pair means there are
                                    // duplicates. The predicate is passed to
                                    // Database.Execute<UserSettings> and existingModel is cleared,
                                    // so the incoming item is then saved with a null Id instead of
                                    // into one of the duplicate rows.
                                    if (existingUserSettings.Where(x => x.UserId == item.UserId).Where(x => x.SettingId == item.SettingId).Count() > 1)
                                    {
                                        await Database.Database.Execute<UserSettings>(x => x.UserId == item.UserId && x.SettingId == item.SettingId);
                                        existingModel = null;
                                    }
                                }
                                // This check runs after the Execute call above, inside the same
                                // transaction, so it sees whatever that call changed.
                                var record = await Database.Database.IsNewerRecord<UserSettings>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                // If the duplicate branch ran, existingModel is null here and the
                                // item is saved without an Id. Otherwise the item takes the single
                                // matching row's Id, or null when there is no match.
                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // COMMIT ends the attempt successfully. Clearing both flags stops the loop
                        // and skips the timeout throw.
                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception)
                    {
                        // Any exception in the attempt counts as a failure, not only a lock error.
                        // The exception itself is not kept, so after the last attempt the thrown
                        // exception carries only the lock-timeout message.
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                // A failing ROLLBACK is swallowed, so the catch always goes on to
                                // the delay and the loop condition.
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        // The 100 ms pause follows every failure, including the last one. In the
                        // worst case, where each attempt waits the full busy_timeout at BEGIN, the
                        // total is 6 × (1000 + 100) = 6600 ms before the throw.
                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));

                if (retryDue)
                {
                    // This is reached only when all six attempts failed. It is thrown inside the
                    // outer try, so the catch below logs it before it leaves run().
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                // Errors go to the debug output and are then rethrown, so the caller still sees
                // the failure, and the outer finally of run() clears doingSync.
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                // busy_timeout is reset to 0 on success and failure alike, so the 1000 ms wait
                // applies only while this transaction runs. The next transaction sets its own
                // value again.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            // Second fetch stage. These calls run after the first transaction has committed, so a
            // network error here leaves the settings already saved.
            List<Models.AppointmentModel> appointments = await GetAppointments();
            List<Target> targets = await GetTargets();
            List<MemberCategories> memberCategories = await GetMemberCategories();

            // Appointments and member categories are ordered by Name, and targets by TargetId.
            appointments = appointments.OrderBy(o => o.Name).ToList();
            targets = targets.OrderBy(o => o.TargetId).ToList();
            memberCategories = memberCategories.OrderBy(o => o.Name).ToList();

            // The second transaction uses the same retry pattern and 1000 ms timeout.
            // Appointments, targets and member categories are committed or rolled back together.
            try
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 1000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (appointments != null)
                        {
                            foreach (var item in appointments)
                            {
                                // Appointments are matched locally on ExternalId.
                                var existingModel = await Database.Database.GetFirstOrDefault<Models.AppointmentModel>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<Models.AppointmentModel>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (targets != null)
                        {
                            foreach (var item in targets)
                            {
                                // Targets are matched on TargetId, the same key they were sorted
                                // by.
                                var existingModel = await Database.Database.GetFirstOrDefault<Target>(x => x.TargetId == item.TargetId);
                                var record = await Database.Database.IsNewerRecord<Target>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (memberCategories != null)
                        {
                            foreach (var item in memberCategories)
                            {
                                // Member categories are matched on ExternalId, even though they
                                // were sorted by Name.
                                var existingModel = await Database.Database.GetFirstOrDefault<MemberCategories>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<MemberCategories>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));

                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            // Third fetch stage. Attendance, attendance history and status types keep the order
            // they were deserialized in; only calibers, caliber types and user roles are sorted.
            List<Attendance> attendance = await GetAttendance();
            List<AttendanceHistory> attendanceHistory = await GetAttendanceHistory();
            List<AttendanceStatusType> attendanceStatusType = await GetAttendanceStatusType();

            List<Caliber> calibers = await GetCaliber();
            List<CaliberTypes> caliberTypes = await GetCaliberTypes();

            List<UserRoles> userRoles = await GetUserRoles();

            // Calibers and user roles are sorted by ExternalId, and caliber types by Name.
            calibers = calibers.OrderBy(o => o.ExternalId).ToList();
            caliberTypes = caliberTypes.OrderBy(o => o.Name).ToList();
            userRoles = userRoles.OrderBy(o => o.ExternalId).ToList();

            // The third transaction covers six lists as one unit, so a failure in any of them
            // rolls back the writes of all six for that attempt.
            try
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 1000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (attendance != null)
                        {
                            foreach (var item in attendance)
                            {
                                // Attendance rows are looked up as AttendanceModel, the alias for
                                // PrinoVex.Database.Models.Attendance, and matched on ExternalId.
                                var existingModel = await Database.Database.GetFirstOrDefault<AttendanceModel>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<AttendanceModel>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (attendanceHistory != null)
                        {
                            // This indexed loop works like the foreach loops: each entry's Id is
                            // assigned in place before the save.
                            for (int i=0; i < attendanceHistory.Count; ++i)
                            {

                                var history = attendanceHistory[i];

                                // Three-part key: a row matches only if ExternalId, ExternalUserId
                                // and ExternalAttendanceId are all equal. For example, an entry
                                // (5, 12, 40) does not match a local row (5, 12, 41), so it gets a
                                // null Id if it is saved.
                                var existingModel = await Database.Database.GetFirstOrDefault<AttendanceHistory>(x => x.ExternalId == history.ExternalId && x.ExternalUserId == history.ExternalUserId && x.ExternalAttendanceId == history.ExternalAttendanceId);
                                var record = await Database.Database.IsNewerRecord<AttendanceHistory>(history);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                history.Id = existingModel?.Id;
                                await Database.Database.Save(history);
                            }
                        }

                        if (attendanceStatusType != null)
                        {
                            foreach (var item in attendanceStatusType)
                            {
                                // Status types are matched on ExternalId, so a changed color,
                                // name, sanction flag or visibility updates the existing row.
                                var existingModel = await Database.Database.GetFirstOrDefault<AttendanceStatusType>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<AttendanceStatusType>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (calibers != null)
                        {
                            // Calibers also use an indexed loop, with the same lookup, newness
                            // check and save as the other collections.
                            for (int i = 0; i < calibers.Count; ++i)
                            {
                                var caliber = calibers[i];

                                var existingModel = await Database.Database.GetFirstOrDefault<Caliber>(x => x.ExternalId == caliber.ExternalId);
                                var record = await Database.Database.IsNewerRecord<Caliber>(caliber);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                caliber.Id = existingModel?.Id;
                                await Database.Database.Save(caliber);
                            }
                        }

                        if (caliberTypes != null)
                        {
                            foreach (var item in caliberTypes)
                            {
                                // Caliber types are matched the same way, on ExternalId, so a
                                // renamed or hidden type updates the existing row.
                                var existingModel = await Database.Database.GetFirstOrDefault<CaliberTypes>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<CaliberTypes>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // User roles are written last in the third transaction. A failure here
                        // also rolls back the attendance, status type and caliber writes of the
                        // same attempt.
                        if (userRoles != null)
                        {
                            foreach (var item in userRoles)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<UserRoles>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<UserRoles>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception exeception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        // The retry timing matches the first transaction: at most six attempts,
                        // each failure followed by a 100 ms pause.
                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));
                
                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            // The fourth fetch stage downloads every remaining list up front, for the last four
            // transactions. None of those writes starts until all of these downloads finish, so a
            // failed fetch here stops run() before any of them.
            List<AmmunitionCategories> ammunitionCategories = await GetAmmunitionCategories();
            List<Ammunition> ammunition = await GetAmmunition();
            List<MemberChangedDateResponse> members = await GetMembers();
            List<MemberChangedDateResponse> memberFunctions = await GetMemberFunctions();
            // Wallet transaction history and sales history come from MemberCommunication.Instance
            // rather than from the Get overrides of this class.
            List<WalletTransactionHistory> memberTransactionHistory = await MemberCommunication.Instance.GetWalletTransactionHistory();
            List<SalesDataHistory> memberSalesHistory = await MemberCommunication.Instance.GetSalesDataHistory();

            List<CanteenItems> canteenItems = await GetCanteenItems();
            List<WeaponCategory> weaponCategory = await GetWeaponCategory();
            List<WeaponTypes> weaponTypes = await GetWeaponTypes();
            List<UserTagTypes> userTagTypes = await GetUserTagTypes();
            List<UserTags> userTags = await GetUserTags();
            List<Weapons> weapons = await GetWeapons();
            List<WeaponsHandoutHistory> weaponHandoutHistory = await GetWeaponHandoutHistory();

            List<IntroduceeRegister> introduceeRegisters = await GetIntroduceeRegister();
            List<SytarexTypes> sytarexTypes = await GetSytarexTypes();
            List<SytarexCards> sytarexCards = await GetSytarexCards();
            List<SytarexResults> sytarexResults = await GetSytarexResults();

            // All remaining lists are sorted before any of the last four transactions. Members are
            // sorted by Id and handout history by ExternalWeaponId; every other list is sorted by
            // ExternalId.
            ammunitionCategories = ammunitionCategories.OrderBy(o => o.ExternalId).ToList();
            ammunition = ammunition.OrderBy(o => o.ExternalId).ToList();
            members = members.OrderBy(o => o.Id).ToList();
            memberFunctions = memberFunctions.OrderBy(o => o.ExternalId).ToList();
            memberTransactionHistory = memberTransactionHistory.OrderBy(o => o.ExternalId).ToList();
            memberSalesHistory = memberSalesHistory.OrderBy(o => o.ExternalId).ToList();

            canteenItems = canteenItems.OrderBy(o => o.ExternalId).ToList();
            weaponCategory = weaponCategory.OrderBy(o => o.ExternalId).ToList();
            weaponTypes = weaponTypes.OrderBy(o => o.ExternalId).ToList();
            userTagTypes = userTagTypes.OrderBy(o => o.ExternalId).ToList();
            userTags = userTags.OrderBy(o => o.ExternalId).ToList();
            weapons = weapons.OrderBy(o => o.ExternalId).ToList();
            weaponHandoutHistory = weaponHandoutHistory.OrderBy(o => o.ExternalWeaponId).ToList();

            introduceeRegisters = introduceeRegisters.OrderBy(o => o.ExternalId).ToList();
            sytarexTypes = sytarexTypes.OrderBy(o => o.ExternalId).ToList();
            sytarexCards = sytarexCards.OrderBy(o => o.ExternalId).ToList();
            sytarexResults = sytarexResults.OrderBy(o => o.ExternalId).ToList();

            try
            {
                // The fourth transaction covers ammunition data, members and member functions,
                // with the same 1000 ms timeout and six-attempt budget as the first three.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 1000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (ammunitionCategories != null)
                        {
                            foreach (var item in ammunitionCategories)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<AmmunitionCategories>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<AmmunitionCategories>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (ammunition != null)
                        {
                            foreach (var item in ammunition)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<Ammunition>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<Ammunition>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // Members and member functions are not written through IsNewerRecord and
                        // Save. Each one is passed to a newly created SyncPrepCommunication, and
                        // any exception from those calls fails this attempt and triggers the
                        // rollback and retry.
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                await new SyncPrepCommunication().saveMemberWithChangedDate(member);
                            }
                        }

                        if (memberFunctions != null)
                        {
                            foreach (var memberFunction in memberFunctions)
                            {
                                await new SyncPrepCommunication().saveMemberFunctionWithChangedDate(memberFunction);
                            }
                        }

                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                        // break leaves the loop right after COMMIT. With retryDue already false,
                        // the loop condition would end it as well, so both paths skip the timeout
                        // throw.
                        break;
                    }
                    catch (Exception exception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));

                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            // The fifth transaction holds canteen, weapon, user tag and handout data, again with
            // 1000 ms and six attempts.
            try
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 1000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (canteenItems != null)
                        {
                            foreach (var item in canteenItems)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<CanteenItems>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<CanteenItems>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (weaponCategory != null)
                        {
                            foreach (var item in weaponCategory)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<WeaponCategory>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<WeaponCategory>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (weaponTypes != null)
                        {
                            foreach (var item in weaponTypes)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<WeaponTypes>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<WeaponTypes>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (userTagTypes != null)
                        {
                            foreach (var item in userTagTypes)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<UserTagTypes>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<UserTagTypes>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (userTags != null)
                        {
                            foreach (var item in userTags)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<UserTags>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<UserTags>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (weapons != null)
                        {
                            foreach (var item in weapons)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<Weapons>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<Weapons>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (weaponHandoutHistory != null)
                        {
                            for (int i = 0; i < weaponHandoutHistory.Count; ++i)
                            {
                                var history = weaponHandoutHistory[i];

                                // Handout history is matched on ExternalId alone, while its sort
                                // order came from ExternalWeaponId.
                                var existingModel = await Database.Database.GetFirstOrDefault<WeaponsHandoutHistory>(x => x.ExternalId == history.ExternalId);
                                var record = await Database.Database.IsNewerRecord<WeaponsHandoutHistory>(history);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                history.Id = existingModel?.Id;
                                await Database.Database.Save(history);
                            }
                        }

                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception exception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));
                
                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            try
            {
                // The sixth and seventh transactions use a 5000 ms busy_timeout. With six attempts
                // that each wait the full timeout at BEGIN plus the 100 ms pause, the worst case
                // is 6 × 5100 = 30600 ms before the lock-timeout exception.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 5000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (memberTransactionHistory != null)
                        {
                            foreach (var item in memberTransactionHistory)
                            {
                                // Wallet transactions are matched on both ExternalId and
                                // ExternalMemberId, so the same ExternalId under another member is
                                // a separate row.
                                var existingModel = await Database.Database.GetFirstOrDefault<WalletTransactionHistory>(x => x.ExternalId == item.ExternalId && x.ExternalMemberId == item.ExternalMemberId);
                                var record = await Database.Database.IsNewerRecord<WalletTransactionHistory>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (memberSalesHistory != null)
                        {
                            foreach (var item in memberSalesHistory)
                            {
                                // Sales history uses the same two-part key as wallet transactions,
                                // ExternalId together with ExternalMemberId.
                                var existingModel = await Database.Database.GetFirstOrDefault<SalesDataHistory>(x => x.ExternalId == item.ExternalId && x.ExternalMemberId == item.ExternalMemberId);
                                var record = await Database.Database.IsNewerRecord<SalesDataHistory>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // The ammunition categories, ammunition, members and member functions
                        // lists are written again here, using the same objects the fourth
                        // transaction handled. Items saved there still carry the Id assigned then,
                        // and IsNewerRecord again decides whether each one is written.
                        if (ammunitionCategories != null)
                        {
                            foreach (var item in ammunitionCategories)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<AmmunitionCategories>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<AmmunitionCategories>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (ammunition != null)
                        {
                            foreach (var item in ammunition)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<Ammunition>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<Ammunition>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // Members and member functions are passed to SyncPrepCommunication a
                        // second time, after this transaction's histories and ammunition data.
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                await new SyncPrepCommunication().saveMemberWithChangedDate(member);
                            }
                        }

                        if (memberFunctions != null)
                        {
                            foreach (var memberFunction in memberFunctions)
                            {
                                await new SyncPrepCommunication().saveMemberFunctionWithChangedDate(memberFunction);
                            }
                        }

                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception exception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));
                
                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            try
            {
                // The seventh and last transaction holds the introducee registers and the three
                // Sytarex lists, with the 5000 ms busy_timeout.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 5000;");

                var maxTriesDatabaseLock = 5;
                var currentSaveRetryCount = 0;
                var rollbackDue = false;
                var retryDue = false;

                do
                {
                    try
                    {
                        await Database.Database.ExecuteAsync("BEGIN IMMEDIATE;");
                        rollbackDue = true;

                        if (introduceeRegisters != null)
                        {
                            foreach (var item in introduceeRegisters)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<IntroduceeRegister>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<IntroduceeRegister>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (sytarexTypes != null)
                        {
                            foreach (var item in sytarexTypes)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<SytarexTypes>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<SytarexTypes>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (sytarexCards != null)
                        {
                            foreach (var item in sytarexCards)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<SytarexCards>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<SytarexCards>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        if (sytarexResults != null)
                        {
                            foreach (var item in sytarexResults)
                            {
                                var existingModel = await Database.Database.GetFirstOrDefault<SytarexResults>(x => x.ExternalId == item.ExternalId);
                                var record = await Database.Database.IsNewerRecord<SytarexResults>(item);

                                if (record.IsNew == false && record.IsNewer == false)
                                {
                                    continue;
                                }

                                item.Id = existingModel?.Id;
                                await Database.Database.Save(item);
                            }
                        }

                        // Once this commit and the finally below complete, run() returns normally
                        // through its outer finally.
                        await Database.Database.ExecuteAsync("COMMIT;");
                        rollbackDue = false;
                        retryDue = false;
                    }
                    catch (Exception exception)
                    {
                        currentSaveRetryCount++;
                        retryDue = true;

                        if (rollbackDue)
                        {
                            try
                            {
                                await Database.Database.ExecuteAsync("ROLLBACK;");
                            }
                            catch
                            {
                            }
                        }

                        await Task.Delay(100);
                    }
                } while ((retryDue && (currentSaveRetryCount <= maxTriesDatabaseLock)));
                
                if (retryDue)
                {
                    throw new Exception("Database lock timeout.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                throw;
            }
            finally
            {
                // This is the last reset of busy_timeout; nothing else in run() uses the database
                // after it.
                await Database.Database.ExecuteAsync("PRAGMA busy_timeout = 0;");
            }

            }
            finally
            {
                // This runs on success, on an early return and when an exception is thrown.
                Communication.Communication.doingSync = false;
            }
        }
    }
}
