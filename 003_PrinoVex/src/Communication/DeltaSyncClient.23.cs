/*
 * Runs one delta synchronization round between the local database and the server. It also holds
 * the full first-time migration used when the server has never recorded a sync. deltaSyncGoogle
 * checks the connection and reads the server's last sync time. It pulls mobile data for a window
 * ending now, then picks getInitialMobileData or deltaSyncMembers before calling the per-table
 * delta methods one after another, all with the same reference time. Most per-table methods fetch
 * one changed record, save it only when the service reports it newer than the local row, and turn
 * failures into Debug output; the history tables insert whole row lists instead. The shared state
 * is the SaveNeeded flag, the injected services and _cancellationTokenSource, whose token most
 * server calls here pass on.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Globalization;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Drives a whole sync round in a fixed sequence, with every step awaited before the next
        /// one starts, so nothing runs in parallel. Most per-table methods catch their own
        /// exceptions, so one failing table does not stop the rest. deltaSyncAttendanceHistory's
        /// insert, deltaSyncAttendanceStatusTypes' insert, deltaSyncWpnHandoutHistory and
        /// deltaSyncUserSettings have calls outside any try/catch. An exception from those escapes
        /// this method, which then skips the last-sync stamp and the InformationModel refresh.
        /// </summary>
        private async Task deltaSyncGoogle()
        {
            // Delta sync doesn't care whether the transport is Google or Own server.
            // We just need GetLastSyncTime(), CheckConnection(), and the bulk helpers, all of
            // them from the base SyncClient.
            bool serverDatabaseAccessible = await CheckConnection();

            // Set to true only after every awaited step below has returned without throwing. It is
            // one of the two conditions for writing a new last-sync date.
            bool deltaSyncSucceeded = false;

            // When the server is unreachable, no table is touched and the round only logs,
            // refreshes InformationModel and ends.
            if (serverDatabaseAccessible)
            {
                // The server's own record of the last sync is the reference time handed to every
                // delta method below. DateTime.MinValue marks a server that has never been synced.
                DateTime serverLastSyncDate = await GetLastSyncTime(CancellationToken.None);

                // The stored LastSyncTime is ignored; this forces a new delta-sync for EVERY sync, to pull recent data from the server
                DateTime dt = DateTime.Now;

                // The pull window starts two days before the server's last sync time and ends at
                // the current local time. For example, a server time T gives a window from T minus
                // 48 hours to now, so changes near the previous stamp are fetched again.
                await getMobileData(serverLastSyncDate.AddDays(-2), dt);

                // A server with no recorded sync gets the full bulk migration. Otherwise only
                // members changed since the reference time are fetched.
                if (serverDatabaseAccessible && serverLastSyncDate == DateTime.MinValue)
                {
                    await getInitialMobileData(CancellationToken.None);
                }
                else
                {
                    // Members go through their own list-based path with a checkpoint table. The
                    // other tables do not use that path.
                    await deltaSyncMembers(serverLastSyncDate);
                }

                // These calls run after either branch above, so even a fresh migration is followed
                // by a delta pass over every table with the same MinValue-or-server time.
                await deltaSyncAttendance(serverLastSyncDate);
                await deltaSyncCalibers(serverLastSyncDate);
                await deltaSyncCaliberTypes(serverLastSyncDate);
                await deltaSyncAmmunitionCategories(serverLastSyncDate);
                await deltaSyncAmmunition(serverLastSyncDate);
                // The wallet and sales history steps take no reference time; they only forward to
                // their Google-specific counterparts.
                await deltaSyncWalletTransactionHistory();
                await deltaSyncSalesDataHistory();
                await deltaSyncAttendanceHistory(serverLastSyncDate);
                await deltaSyncAttendanceStatusTypes(serverLastSyncDate);
                await deltaSyncMemberCategories(serverLastSyncDate);
                await deltaSyncTargets(serverLastSyncDate);
                await deltaSyncUserRoles(serverLastSyncDate);
                await deltaSyncWeaponCategories(serverLastSyncDate);
                await deltaSyncWeaponTypes(serverLastSyncDate);
                await deltaSyncUserTagTypes(serverLastSyncDate);
                await deltaSyncUserTags(serverLastSyncDate);
                await deltaSyncWeapons(serverLastSyncDate);
                await deltaSyncCanteenItems(serverLastSyncDate);
                await deltaSyncWpnHandoutHistory(serverLastSyncDate);
                await deltaSyncIntroduceeRegister(serverLastSyncDate);
                await deltaSyncSytarexResultTypes(serverLastSyncDate);
                await deltaSyncSytarexCards(serverLastSyncDate);
                await deltaSyncSytarexResults(serverLastSyncDate);
                await deltaSyncSettingsTable(serverLastSyncDate);
                await deltaSyncUserSettings(serverLastSyncDate);

                deltaSyncSucceeded = true;
            }
            else
            {
                Debug.WriteLine("Server DB not accessible, stoping sync!");
            }

            // The last-sync date is written to the server only when some step flagged SaveNeeded
            // and the whole sequence above completed. Clearing the flag afterwards keeps the next
            // round from stamping again without new changes.
            if (SaveNeeded && deltaSyncSucceeded)
            {
                await SetLastSyncDate(CancellationToken.None);
                SaveNeeded = false;
            }

            // Runs on every path that does not throw, including the unreachable-server path, so
            // the in-memory model is refreshed even when nothing was synced.
            await InformationModel.GetNewMobileData();
        }

        /// <summary>
        /// Fetches the list of members the server reports as changed since the reference time. It
        /// keeps only the rows the local service reports as newer, then writes them in one bulk
        /// operation. A failing or empty fetch ends the method quietly.
        /// </summary>
        private async Task deltaSyncMembers(DateTime lastSyncDate)
        {
            Debug.WriteLine($"deltaSyncMembers Started");

            List<MemberChangedDateResponse> response;
            try
            {
                // Only this fetch sits inside the try, so a network or parse failure here is
                // swallowed and the member step is skipped for this round.
                response = await _memberService.GetMemberDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response || 0 == response.Count)
                {
                    Debug.WriteLine($"No deltaSync for Members");
                    return;
                }
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Members");
                return;
            }

            // Collects the rows that pass the newer-than-local test. Rows that are not newer are
            // dropped, so local member data that is at least as recent is left alone.
            List<MemberChangedDateResponse> allUpdatedRecords = new List<MemberChangedDateResponse>();
            foreach (var row in response)
            {
                // LastChanged arrives as text and is parsed with a fixed pattern: abbreviated day
                // and month names, a day without a leading zero, a four-digit year, 24-hour time
                // and an offset such as +02:00. The invariant format info keeps the English
                // abbreviations parsable whatever the device culture. A string that does not match
                // throws FormatException, and because this loop is outside the try, that exception
                // leaves the method.
                bool isNewer = await _memberService.IsNewerRecordThan(DateTimeOffset.ParseExact(row.LastChanged, "ddd, MMM d yyyy HH:mm:ss zzz", System.Globalization.DateTimeFormatInfo.InvariantInfo), row.MobieDbId, row.MemberId);
                if (isNewer)
                {
                    allUpdatedRecords.Add(row);
                }
            }

            // With nothing newer there is no point creating the checkpoint table or starting a
            // bulk operation.
            if (0 == allUpdatedRecords.Count)
            {
                Debug.WriteLine($"No entries to delta-sync for Members");
                return;
            }
            else
            {
                Debug.WriteLine($"{allUpdatedRecords.Count} entries to delta-sync for Members");
            }

            // The checkpoint table must exist before the bulk operation that names it. The
            // callback then stores the same filtered rows as checkpoint entries.
            await _memberService.EnsureCheckpointTableExists();
            await _memberService.ProcessMemberBulkOperations<MemberChangedDateResponse>(allUpdatedRecords, "MemberCheckpoint", async () =>
            {
                await _memberService.StoreDeltaSyncEntriesCheckpoint(allUpdatedRecords);
            });
        }

        /// <summary>
        /// Fetches at most one attendance record changed since the reference time and saves it
        /// without any newer-than-local check. Fetch failures return silently, without even a Debug
        /// line.
        /// </summary>
        private async Task deltaSyncAttendance(DateTime lastSyncDate)
        {
            Attendance? response;
            try
            {
                response = await _attendanceService.GetAttendanceDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            // SaveRecord is outside the try, so its exceptions reach deltaSyncGoogle. A non-OK
            // result is only logged, together with the record's TimeIn, and the round continues.
            var res = await _attendanceService.SaveRecord(response);
            if (res != SaveAttendanceResponse.OK)
            {
                Debug.WriteLine($"deltaSyncAttendance: SaveRecord returned {res} for record from {response.TimeIn}");
            }
        }

        /// <summary>
        /// Uses the single-record pattern shared by most tables below. It fetches one changed
        /// record since the reference time, asks the service whether it is newer than the local row
        /// with the same MobieDbId and GlobalId, and saves it only then. All exceptions, including
        /// those from saving, are caught and logged.
        /// </summary>
        private async Task deltaSyncCalibers(DateTime lastSyncDate)
        {
            Caliber? response;
            try
            {
                response = await _caliberService.GetCaliberDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for Calibers");
                    return;
                }

                // The comparison uses the incoming LastChanged, so a local caliber changed at the
                // same time or later is not overwritten.
                if (await _caliberService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _caliberService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for Calibers");
                }

                Debug.WriteLine($"No deltaSync for Calibers");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Calibers");
                return;
            }
        }

        /// <summary>
        /// Same single-record flow as deltaSyncCalibers, for caliber types. A null response or any
        /// exception just logs and returns.
        /// </summary>
        private async Task deltaSyncCaliberTypes(DateTime lastSyncDate)
        {
            CaliberTypes? response;
            try
            {
                response = await _caliberTypesService.GetCaliberTypesDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for CaliberTypes");
                    return;
                }

                if (await _caliberTypesService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _caliberTypesService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for CaliberTypes");
                }

                Debug.WriteLine($"No deltaSync for CaliberTypes");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for CaliberTypes");
                return;
            }
        }

        /// <summary>
        /// Same single-record flow for ammunition categories. It also reads the local list record
        /// by GlobalId before deciding, with CancellationToken.None rather than the shared token.
        /// </summary>
        private async Task deltaSyncAmmunitionCategories(DateTime lastSyncDate)
        {
            AmmunitionCategories? response;
            try
            {
                response = await _ammunitionCategoryService.GetAmmunitionCategoriesDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for AmmunitionCategories");
                    return;
                }

                // The newer check runs before the save decision and uses the server record's
                // LastChanged, MobieDbId and GlobalId.
                var isNewer = await _ammunitionCategoryService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId);
                var record = (await _ammunitionCategoryService.GetAmmunitionCategoriesListRecord(response.GlobalId, CancellationToken.None));

                if (isNewer)
                {
                    await _ammunitionCategoryService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for AmmunitionCategories");
                }
                Debug.WriteLine($"No deltaSync for AmmunitionCategories");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for AmmunitionCategories");
                return;
            }
        }

        /// <summary>
        /// Same single-record flow for ammunition: fetch, newer check, save. It also does the extra
        /// local lookup by GlobalId that the ammunition categories step does.
        /// </summary>
        private async Task deltaSyncAmmunition(DateTime lastSyncDate)
        {
            Ammunition? response;
            try
            {
                response = await _ammunitionService.GetAmmunitionDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for Ammunition");
                    return;
                }

                var isNewer = await _ammunitionService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId);
                var record = (await _ammunitionService.GetAmmunitionListRecord(response.GlobalId, CancellationToken.None));

                if (isNewer)
                {
                    await _ammunitionService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for Ammunition");
                }
                Debug.WriteLine($"No deltaSync for Ammunition");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Ammunition");
                return;
            }
        }

        /// <summary>
        /// Forwards to the Google-specific wallet history sync. Any exception from it is not caught
        /// here.
        /// </summary>
        private async Task deltaSyncWalletTransactionHistory()
        {
            await deltaSyncWalletTransactionHistoryGoogle();
        }

        /// <summary>
        /// Forwards to the Google-specific sales history sync, again without a catch of its own.
        /// </summary>
        private async Task deltaSyncSalesDataHistory()
        {
            await deltaSyncSalesDataHistoryGoogle();
        }

        /// <summary>
        /// Pulls every attendance history row newer than the reference time as a list and inserts
        /// all of them, with no per-row newer check. An empty list ends the method.
        /// </summary>
        private async Task deltaSyncAttendanceHistory(DateTime lastSyncDate)
        {
            List<AttendanceHistory>? response;
            try
            {
                // A null result from the service makes ToList throw, and the catch below turns
                // that into the same "No deltaSync" path as an empty list.
                response = (await _attendanceHistoryService.GetAnyNewTableRowsJSon(lastSyncDate, _cancellationTokenSource.Token)).ToList();
                if (0 == response.Count)
                {
                    Debug.WriteLine($"No deltaSync for AttendanceHistory");
                    return;
                }
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for AttendanceHistory");
                return;
            }

            // The insert runs outside the try and uses the shared token, so cancellation or insert
            // errors propagate to deltaSyncGoogle.
            await _attendanceHistoryService.InsertTableRowsJson(response, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Pulls new attendance status types as a list, sorts them by numeric StatusId and inserts
        /// them in that order.
        /// </summary>
        private async Task deltaSyncAttendanceStatusTypes(DateTime lastSyncDate)
        {
            List<AttendanceStatusType>? response;
            try
            {
                // StatusId is text, so it is parsed to sort by number. For example, "1", "10", "2"
                // come out as 1, 2, 10 rather than in string order. A non-numeric id throws inside
                // int.Parse, which the catch turns into skipping the whole table.
                response = (await _statusTypeService.GetAnyNewTableRowsJSon(lastSyncDate, _cancellationTokenSource.Token))
                                                    .OrderBy(x => int.Parse(x.StatusId)).ToList();
                if (0 == response.Count)
                {
                    Debug.WriteLine($"No deltaSync for AttendanceStatusTypes");
                    return;
                }
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for AttendanceStatusTypes");
                return;
            }

            // Insertion follows the sorted order. Like the attendance history insert, it is
            // outside the try.
            await _statusTypeService.InsertTableRowsJson(response, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Single-record flow for member categories: fetch, newer-than-local check, save. Every
        /// exception is caught and logged.
        /// </summary>
        private async Task deltaSyncMemberCategories(DateTime lastSyncDate)
        {
            MemberCategories? response;

            try
            {
                response = await _memberCategoriesService.GetMemberCategoryDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for MemberCategories");
                    return;
                }

                if (await _memberCategoriesService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _memberCategoriesService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for MemberCategories");
                }
                Debug.WriteLine($"No deltaSync for MemberCategories");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for MemberCategories");
            }
        }

        /// <summary>
        /// Single-record flow for targets, using the service's GetTargetsDeltaInformation2 fetch.
        /// </summary>
        private async Task deltaSyncTargets(DateTime lastSyncDate)
        {
            Target? response;
            try
            {
                response = await _targetService.GetTargetsDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for Target");
                    return;
                }

                if (await _targetService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _targetService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for Target");
                }

                Debug.WriteLine($"No deltaSync for Target");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Target");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for user roles: a record is saved only when the service reports it
        /// newer than the local row.
        /// </summary>
        private async Task deltaSyncUserRoles(DateTime lastSyncDate)
        {
            UserRoles? response;
            try
            {
                response = await _userRolesService.GetUserRolesDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for UserRoles");
                    return;
                }

                if (await _userRolesService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _userRolesService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for UserRoles");
                }

                Debug.WriteLine($"No deltaSync for UserRoles");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for UserRoles");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for weapon categories. A null response and any exception both log and
        /// return.
        /// </summary>
        private async Task deltaSyncWeaponCategories(DateTime lastSyncDate)
        {
            WeaponCategory? response;
            try
            {
                response = await _weaponCategoryService.GetWeaponCategoryDeltaInformation(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for WeaponCategories");
                    return;
                }

                if (await _weaponCategoryService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _weaponCategoryService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for WeaponCategories");
                }

                Debug.WriteLine($"No deltaSync for WeaponCategories");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for WeaponCategories");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for weapon types, through GetWeaponTypesDeltaInformation2.
        /// </summary>
        private async Task deltaSyncWeaponTypes(DateTime lastSyncDate)
        {
            WeaponTypes? response;
            try
            {
                response = await _weaponTypesService.GetWeaponTypesDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for WeaponTypes");
                    return;
                }

                if (await _weaponTypesService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _weaponTypesService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for WeaponTypes");
                }

                Debug.WriteLine($"No deltaSync for WeaponTypes");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for WeaponTypes");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for user tag types. In this sequence it runs just before the user
        /// tags step.
        /// </summary>
        private async Task deltaSyncUserTagTypes(DateTime lastSyncDate)
        {
            UserTagTypes? response;
            try
            {
                response = await _userTagTypeService.GetUserTagTypesDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for UserTagTypes");
                    return;
                }

                if (await _userTagTypeService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _userTagTypeService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for UserTagTypes");
                }

                Debug.WriteLine($"No deltaSync for UserTagTypes");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for UserTagTypes");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for user tags: fetch, newer check keyed on MobieDbId and GlobalId,
        /// then save.
        /// </summary>
        private async Task deltaSyncUserTags(DateTime lastSyncDate)
        {
            UserTags? response;
            try
            {
                response = await _userTagService.GetUserTagDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for UserTags");
                    return;
                }

                if (await _userTagService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _userTagService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for UserTags");
                }

                Debug.WriteLine($"No deltaSync for UserTags");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for UserTags");
                return;
            }
        }

        /// <summary>
        /// Fetches at most one changed weapon and saves it directly. There is no IsNewerRecordThan
        /// call here, so a received weapon replaces the local row whatever its LastChanged.
        /// </summary>
        private async Task deltaSyncWeapons(DateTime lastSyncDate)
        {
            Weapons? response;
            try
            {
                response = await _weaponService.GetWeaponDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for Weapons");
                    return;
                }

                await _weaponService.SaveRecord(response);
                Debug.WriteLine($"DeltaSync saved for Weapons");

                Debug.WriteLine($"No deltaSync for Weapons");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Weapons");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for canteen items, with the usual newer-than-local check before
        /// SaveRecord.
        /// </summary>
        private async Task deltaSyncCanteenItems(DateTime lastSyncDate)
        {
            CanteenItems? response;
            try
            {
                response = await _canteenItemService.GetCanteenItemDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for CanteenItems");
                    return;
                }

                if (await _canteenItemService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _canteenItemService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for CanteenItems");
                }

                Debug.WriteLine($"No deltaSync for CanteenItems");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for CanteenItems");
                return;
            }
        }

        /// <summary>
        /// Pushes local weapon handout records first, then pulls server rows since the reference
        /// time and inserts them. Nothing here is wrapped in try/catch, so any exception ends the
        /// whole round.
        /// </summary>
        private async Task deltaSyncWpnHandoutHistory(DateTime lastSyncDate)
        {
            (bool failureOccured, List<WeaponsHandoutHistory> failures, List<WeaponsHandoutHistory> history) = await _wpnHandOutHistoryService.SaveLocalRecords();

            // Records whose local save failed are handed back as a list and stored as failure
            // notices before the server is queried.
            await _wpnHandOutHistoryService.SaveFailureNotices(failures);

            // ToList forces the server result into a list so the empty case can end the method
            // before any insert.
            var response = (await _wpnHandOutHistoryService.GetAnyNewTableRowsJSon(lastSyncDate, _cancellationTokenSource.Token)).ToList();
            if (0 == response.Count)
            {
                Debug.WriteLine($"No deltaSync for WeaponsHandoutHistory");
                return;
            }

            // The insert reports a success flag in Item1 and a message in Item2. A false flag goes
            // both to Debug output and to the application logger, but the round continues.
            var res = await _wpnHandOutHistoryService.InsertTableRowsJson(response, _cancellationTokenSource.Token);
            if (!res.Item1)
            {
                Debug.WriteLine($"InsertTableRowsJson for WeaponsHandoutHistory failed: " + res.Item2);
                _logger.LogError("InsertTableRowsJson for WeaponsHandoutHistory failed: " + res.Item2);
            }
            // There is no conflict strategy for this table, so the rows only need to be inserted once
        }

        /// <summary>
        /// Single-record flow for the introducee register: fetch, newer check, save. Any failure is
        /// logged and the method returns.
        /// </summary>
        private async Task deltaSyncIntroduceeRegister(DateTime lastSyncDate)
        {
            IntroduceeRegister? response;
            try
            {
                response = await _introduceeRegisterService.GetIntroduceeRegisterDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for IntroduceeRegister");
                    return;
                }

                if (await _introduceeRegisterService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _introduceeRegisterService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for IntroduceeRegister");
                }

                Debug.WriteLine($"No deltaSync for IntroduceeRegister");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for IntroduceeRegister");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for the Sytarex result types table, through
        /// GetSytarexTypeDeltaInformation2.
        /// </summary>
        private async Task deltaSyncSytarexResultTypes(DateTime lastSyncDate)
        {
            SytarexTypes? response;
            try
            {
                response = await _sytarexTypesService.GetSytarexTypeDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for SytarexTypes");
                    return;
                }

                if (await _sytarexTypesService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _sytarexTypesService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for SytarexTypes");
                }

                Debug.WriteLine($"No deltaSync for SytarexTypes");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for SytarexTypes");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for Sytarex cards. In this sequence it runs after the Sytarex types
        /// step.
        /// </summary>
        private async Task deltaSyncSytarexCards(DateTime lastSyncDate)
        {
            SytarexCards? response;
            try
            {
                response = await _sytarexCardService.GetSytarexCardDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for SytarexCards");
                    return;
                }

                if (await _sytarexCardService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _sytarexCardService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for SytarexCards");
                }

                Debug.WriteLine($"No deltaSync for SytarexCards");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for SytarexCards");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for Sytarex results. It runs on every round like the other tables.
        /// </summary>
        private async Task deltaSyncSytarexResults(DateTime lastSyncDate)
        {
            // As of now that table is not used at all, this is for the future

            SytarexResults? response;
            try
            {
                response = await _sytarexResultService.GetSytarexResultDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for SytarexResults");
                    return;
                }

                if (await _sytarexResultService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _sytarexResultService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for SytarexResults");
                }

                Debug.WriteLine($"No deltaSync for SytarexResults");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for SytarexResults");
                return;
            }
        }

        /// <summary>
        /// Single-record flow for the settings table: one changed Setting, saved only when newer
        /// than the local row.
        /// </summary>
        private async Task deltaSyncSettingsTable(DateTime lastSyncDate)
        {
            Setting? response;
            try
            {
                response = await _settingsService.GetSettingDeltaInformation2(lastSyncDate, _cancellationTokenSource.Token);
                if (null == response)
                {
                    Debug.WriteLine($"No deltaSync for Settings");
                    return;
                }

                if (await _settingsService.IsNewerRecordThan(response.LastChanged, response.MobieDbId, response.GlobalId))
                {
                    await _settingsService.SaveRecord(response);
                    Debug.WriteLine($"DeltaSync saved for Settings");
                }

                Debug.WriteLine($"No deltaSync for Settings");
            }
            catch
            {
                Debug.WriteLine($"No deltaSync for Settings");
                return;
            }
        }

        /// <summary>
        /// Pushes locally dirty user settings to the server first, then pulls every user setting
        /// changed between the reference time and DateTime.MaxValue. It saves each row that is
        /// newer than the local copy. No try/catch wraps these calls.
        /// </summary>
        private async Task deltaSyncUserSettings(DateTime lastSyncDate)
        {
            // The push goes first, so local edits are sent before server rows that may be newer
            // overwrite them below. Passing null asks the service for dirty records without a
            // narrowing argument.
            await deltaSyncDirtyTableGoogle(() => _userSettingsService.GetDirtyRecords(null), "UserSettings");

            // Unlike the other tables, this fetch returns a list, and its upper bound of
            // DateTime.MaxValue leaves the window open-ended.
            var response = await _userSettingsService.GetUserSettingDeltaInformation(lastSyncDate, DateTime.MaxValue, _cancellationTokenSource.Token);
            if (null == response || 0 == response.Count)
            {
                Debug.WriteLine("No deltaSync for UserSettings");
                return;
            }

            int savedCount = 0;

            foreach (var row in response)
            {
                // Rows missing either identifier are skipped instead of saved, so they cannot
                // create local settings that no member or global record refers to.
                if (string.IsNullOrEmpty(row.GlobalId) || string.IsNullOrEmpty(row.MemberGlobalId)) continue; // Should never happen, but added as a safety

                if (await _userSettingsService.IsNewerRecordThan(row.LastChanged, row.MobieDbId, row.GlobalId))
                {
                    await _userSettingsService.SaveRecord(row);
                    savedCount++;
                }
            }
            // Reports received versus saved rows. For example, 5 rows where one lacks a GlobalId
            // and two pass the newer check log "response: 5, saved 2".
            Debug.WriteLine($"deltaSyncUserSettings>> response: {response.Count}, saved {savedCount}");
        }

        /// <summary>
        /// Performs the full first-time migration table by table, in a fixed order that starts with
        /// member identifiers. Most tables follow the same rule: a successful fetch with no rows
        /// aborts the remaining migration, while a failed fetch is skipped and the next table runs.
        /// Any exception is caught and logged, so the caller always goes on to the per-table delta
        /// methods.
        /// </summary>
        private async Task getInitialMobileData(CancellationToken cancellationToken) // When a fresh sync is done witholmd until now ('Alla Medlemmar')
        {
            Debug.WriteLine($"getInitialMobileData started ({DateTime.Now})");
            try
            {
                // VERY IMPORTANT: In the dev server we don't have GlobalId for the first time data migration, those are added later in the process; therefore we can not call GetBulk etc that
                // use GlobalIds until the data migration is done!
                // For that reason the order of this call is EXTREMLY IMPORTANT! Do not change it/move entries unless you know what you are doing!
                // This is WAY different than olmd sync code, since servers databases now are not exact match of the mobile databases (as is the case between olmd and mobile db)

                #region This first data migration ALWAYS HAVE TO BE FIRST!! Otherwise all other tables will not be migrated, simply because of GlobalId!!
                (bool memberOLMDSuccess, List<MobileLinkResponse> memberOLMDIds) =
                    await _memberService.GetNonTransferredClubMemberGlobalId(_cancellationTokenSource.Token); // <= Hit the server

                // Call member only if stuff is missing
                if (!memberOLMDSuccess || (null == memberOLMDIds || 0 == memberOLMDIds.Count))
                {
                    // Check if member already have globalIds if now, fetch everything and then add globalIds!
                    var haveGlobalIds = await _memberService.MembersHaveGlobalIds();
                    // Only when local members still lack GlobalIds is the full unsynced member
                    // data fetched and bulk-written. Members that already have ids skip this step.
                    if (!haveGlobalIds)
                    {
                        // The ToList runs before the null test, so an empty server answer is what
                        // actually triggers the return below.
                        var members = (await _olmdMemberService.GetUnSyncedClubMemberData(_cancellationTokenSource.Token)).ToList();
                        if (null == members || 0 == members.Count)
                        {
                            Debug.WriteLine($"Problem with first data migration, if it is missing for any other entries do not continue!");
                            return;
                        }

                        // Passes this client into the bulk operation, as every bulk call in this
                        // method does.
                        await _memberService.ProcessBulkOperations(this, members);
                    }
                }
                else
                {
                    // Reached when the id query succeeded and returned at least one id. In that
                    // case the migration stops here and no table below is processed.
                    Debug.WriteLine($"Problem with first data migration!");
                    Debug.WriteLine($"Problem with first data migration, if it is missing for any other entries do not continue!");
                    return;
                }
                #endregion

                #region First add globalIds then fetch all members and push and then: all entries based on member globalId (they are pinned to a user)
                // A null id list becomes empty so the count comparison that follows cannot throw.
                memberOLMDIds ??= new List<MobileLinkResponse>();
                // reassign member globalIds - two arrays must be the same length (This is not a guaranty we actually have ALL members that's why we need this strange code)
                if (memberOLMDIds.Count != (await _memberService.Count()))
                {
                    // GlobalIds are reassigned only when the number of server ids differs from the
                    // local member count. A null id list is treated as an empty one above.
                    if (!(await addSyncGlobalIdsForMembers(memberOLMDIds)))
                    {
                        // A failed id reassignment stops the migration before any member rows are
                        // fetched from the server.
                        Debug.WriteLine($"Problem with member global id setting, please contact Sam!");
                        return;
                    }
                }
                #endregion

                #region Get the members from the server, since not all users are club-members and we only want our own
                // Members have request cancellation strategy
                List<MemberResponse>? allMember = null;
                // GetInitialMembers is given the null list and hands back a success flag together
                // with the list it fills.
                bool memberSuccess;
                (memberSuccess, allMember) =
                        await _memberService.GetInitialMembers(allMember);
                // Member have automatic push of data
                if (memberSuccess)
                {
                    // we don't have process bulk operation since we are using a different strategy of saving data, we can have 4 entries but our primary key is 7-8 fields etc!
                    await _memberService.InsertJsonMembers(allMember, _cancellationTokenSource.Token);
                }
                #endregion

                #region Then get everything else that are based on member global id, this means, users specific attendance data
                // From here each table uses the same shape: declare a null list, fetch it with a
                // success flag, and bulk-write only on success. A successful fetch with zero rows
                // returns from the whole method, so later tables stay unmigrated. A failed fetch
                // skips only that table and moves on.
                List<AttendanceHistory>? allAttendanceHistory = null;
                bool attendanceHisSuccess;
                (attendanceHisSuccess, allAttendanceHistory) =
                    await _attendanceHistoryService.GetAllAttendanceHistoryRecords(allAttendanceHistory);
                // When the history fetch reports failure, nothing is written and the migration
                // continues with ammunition categories.
                if (attendanceHisSuccess)
                {
                    if (null == allAttendanceHistory || 0 == allAttendanceHistory.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for AttendanceHistory, if it is missing for any other entries do not continue!");
                        return;
                    }

                    // Attendance history depends on member GlobalIds, which is why it runs only
                    // after the member stages above.
                    await _attendanceHistoryService.ProcessBulkOperations(this, allAttendanceHistory);
                }
                #endregion

                #region Push remaining data
                // For future reference: In the dev server database there are newly added vital columns, we HAVE to populate it: GlobalId (Done),
                // LastChangedDate & MobileDbType = OwnServer for those columns - which are "hidden" for client.
                // We also need to remove any whitespaces and newlines (\n) in the name columns - for some reason some of those are incorrectly populated (they include spaces and newlines).
                // Order is of utmost importance:

                // Bulk upload data tables:

                // Begin with those that DO have a primary key that's NOT a foreign key to any tables - these tables can be saved in any order amongst themselves:
                // 1: AmmunitionCategories
                // 2: CaliberTypes
                // 3: WeaponCategory
                // 4: WeaponTypes
                // 5: Targets
                // 6: UserRoles
                // 7: CanteenItems
                // 8: UserTagTypes
                #endregion

                #region Bulk upload data tables for tables that DON'T have a primary key that's NOT a foreign key to any tables - these tables can be saved in any order amongst themselves:
                //Tables NOT pinned to a user account

                List<AmmunitionCategories>? allAmmunitionCategories = null;
                // First of the tables not pinned to a user account; ammunition categories are
                // fetched and bulk-written if the fetch succeeds.
                bool ammunitionCategorySuccess;
                (ammunitionCategorySuccess, allAmmunitionCategories) =
                    await _ammunitionCategoryService.GetAllAmmunitionCategoriesRecords(allAmmunitionCategories);
                // A successful but empty result returns here and stops every table after it.
                if (ammunitionCategorySuccess)
                {
                    if (null == allAmmunitionCategories || 0 == allAmmunitionCategories.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Ammunition Categories, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _ammunitionCategoryService.ProcessBulkOperations(this, allAmmunitionCategories);
                }

                // Caliber types use the same fetch, empty-check and bulk-write sequence.
                List<CaliberTypes>? allCaliberTypes = null;
                bool caliberTypesSuccess;
                (caliberTypesSuccess, allCaliberTypes) =
                    await _caliberTypesService.GetAllCaliberTypesRecords(allCaliberTypes);
                if (caliberTypesSuccess)
                {
                    if (null == allCaliberTypes || 0 == allCaliberTypes.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Caliber Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _caliberTypesService.ProcessBulkOperations(this, allCaliberTypes);
                }

                // Weapon categories are migrated next, before weapon types.
                List<WeaponCategory>? allWeaponCategories = null;
                bool weaponCategorySuccess;
                (weaponCategorySuccess, allWeaponCategories) =
                    await _weaponCategoryService.GetAllWeaponCategoryRecords(allWeaponCategories);
                if (weaponCategorySuccess)
                {
                    if (null == allWeaponCategories || 0 == allWeaponCategories.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Weapon Categories, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _weaponCategoryService.ProcessBulkOperations(this, allWeaponCategories);
                }

                // Weapon types follow the weapon categories step in the same pattern.
                List<WeaponTypes>? allWeaponTypes = null;
                bool weaponTypesSuccess;
                (weaponTypesSuccess, allWeaponTypes) =
                    await _weaponTypesService.GetAllWeaponTypesRecords(allWeaponTypes);
                if (weaponTypesSuccess)
                {
                    if (null == allWeaponTypes || 0 == allWeaponTypes.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Weapon Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _weaponTypesService.ProcessBulkOperations(this, allWeaponTypes);
                }

                // Targets are fetched and bulk-written; an empty successful result ends the
                // migration.
                List<Target>? allTargets = null;
                bool targetsSuccess;
                (targetsSuccess, allTargets) =
                    await _targetService.GetAllTargetRecords(allTargets);
                if (targetsSuccess)
                {
                    if (null == allTargets || 0 == allTargets.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Targets, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _targetService.ProcessBulkOperations(this, allTargets);
                }

                // User roles come from the service's UserRoles call, which follows the same tuple
                // contract as the fetchers around it.
                List<UserRoles>? allUserRoles = null;
                bool userRolesSuccess;
                (userRolesSuccess, allUserRoles) =
                    await _userRolesService.UserRoles(allUserRoles);
                if (userRolesSuccess)
                {
                    if (null == allUserRoles || 0 == allUserRoles.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for User Roles, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _userRolesService.ProcessBulkOperations(this, allUserRoles);
                }
                #endregion

                #region These tables require user record id as a primary key
                // Canteen items begin the group of tables keyed by a user record id, so they run
                // after the members are in place.
                List<CanteenItems>? allCanteenItems = null;
                bool allCanteenItemsSuccess;
                (allCanteenItemsSuccess, allCanteenItems) =
                    await _canteenItemService.GetAllCanteenItemRecords(allCanteenItems);
                if (allCanteenItemsSuccess)
                {
                    if (null == allCanteenItems || 0 == allCanteenItems.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Canteen Item Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _canteenItemService.ProcessBulkOperations(this, allCanteenItems);
                }

                // User tag types come from the service's UserTagTypes call and are bulk-written on
                // success.
                List<UserTagTypes>? allUserTagTypes = null;
                bool allUserTagTypesSuccess;
                (allUserTagTypesSuccess, allUserTagTypes) =
                    await _userTagTypeService.UserTagTypes(allUserTagTypes);
                if (allUserTagTypesSuccess)
                {
                    if (null == allUserTagTypes || 0 == allUserTagTypes.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for User Tag Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _userTagTypeService.ProcessBulkOperations(this, allUserTagTypes);
                }
                #endregion

                #region Now we can move on and save all remaining tables

                List<CaliberTypes>? allCaliberCategories = null;
                bool caliberCategorySuccess;
                (caliberCategorySuccess, allCaliberCategories) =
                    await _caliberTypesService.GetAllCaliberTypesRecords(allCaliberCategories);
                if (caliberCategorySuccess)
                {
                    if (null == allCaliberCategories || 0 == allCaliberCategories.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Caliber Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _caliberTypesService.ProcessBulkOperations(this, allCaliberCategories);
                }

                // Ammunition is fetched in full and bulk-written on success; it runs after its
                // categories and caliber types earlier in the sequence.
                List<Ammunition>? allAmmunition = null;
                bool ammunitionSuccess;
                (ammunitionSuccess, allAmmunition) =
                    await _ammunitionService.GetAllAmmunitionRecords(allAmmunition);
                if (ammunitionSuccess)
                {
                    if (null == allAmmunition || 0 == allAmmunition.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Ammunition, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _ammunitionService.ProcessBulkOperations(this, allAmmunition);
                }

                // Calibers are migrated after ammunition, under the same abort-on-empty rule.
                List<Caliber>? allCalibers = null;
                bool calibersSuccess;
                (calibersSuccess, allCalibers) =
                    await _caliberService.GetAllCaliberRecords(allCalibers);
                if (calibersSuccess)
                {
                    if (null == allCalibers || 0 == allCalibers.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Calibers, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _caliberService.ProcessBulkOperations(this, allCalibers);
                }

                // Weapons follow the weapon category and weapon type tables, which are migrated
                // earlier in this method.
                List<Weapons>? allWeapons = null;
                bool weaponsSuccess;
                (weaponsSuccess, allWeapons) =
                    await _weaponService.GetAllWeaponRecords(allWeapons);
                if (weaponsSuccess)
                {
                    if (null == allWeapons || 0 == allWeapons.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Weapons, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _weaponService.ProcessBulkOperations(this, allWeapons);
                }

                // Sales history has no delta method with a reference time in this round, so this
                // bulk load is its only initial fill here.
                List<SalesDataHistory>? allSalesDataHistory = null;
                bool salesDataHistorySuccess;
                (salesDataHistorySuccess, allSalesDataHistory) =
                    await _salesDataHistoryService.GetAllSalesDataHistoryRecords(allSalesDataHistory);
                if (salesDataHistorySuccess)
                {
                    if (null == allSalesDataHistory || 0 == allSalesDataHistory.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Sales Data History, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _salesDataHistoryService.ProcessBulkOperations(this, allSalesDataHistory);
                }

                // The introducee register is bulk-loaded in the same pattern.
                List<IntroduceeRegister>? allIntroduceeRegister = null;
                bool allIntroduceeRegisterSuccess;
                (allIntroduceeRegisterSuccess, allIntroduceeRegister) =
                    await _introduceeRegisterService.GetAllIntroduceeRegisterRecords(allIntroduceeRegister);
                if (allIntroduceeRegisterSuccess)
                {
                    if (null == allIntroduceeRegister || 0 == allIntroduceeRegister.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Introducee Register, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _introduceeRegisterService.ProcessBulkOperations(this, allIntroduceeRegister);
                }

                // Sytarex types are loaded before the Sytarex cards and results that follow.
                List<SytarexTypes>? allSytarexTypes = null;
                bool allSytarexTypesSuccess;
                (allSytarexTypesSuccess, allSytarexTypes) =
                    await _sytarexTypesService.GetAllSytarexTypeRecords(allSytarexTypes);
                if (allSytarexTypesSuccess)
                {
                    if (null == allSytarexTypes || 0 == allSytarexTypes.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for SYTAREX Types, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _sytarexTypesService.ProcessBulkOperations(this, allSytarexTypes);
                }

                // Sytarex cards follow their types; an empty successful fetch still ends the
                // migration.
                List<SytarexCards>? allSytarexCards = null;
                bool allSytarexCardsSuccess;
                (allSytarexCardsSuccess, allSytarexCards) =
                    await _sytarexCardService.GetAllSytarexCardRecords(allSytarexCards);
                if (allSytarexCardsSuccess)
                {
                    if (null == allSytarexCards || 0 == allSytarexCards.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for SytarexCards, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _sytarexCardService.ProcessBulkOperations(this, allSytarexCards);
                }

                // Sytarex results are fetched and bulk-written like the other tables.
                List<SytarexResults>? allSytarexResults = null;
                bool allSytarexResultsSuccess;
                (allSytarexResultsSuccess, allSytarexResults) =
                    await _sytarexResultService.GetAllSytarexResultRecords(allSytarexResults);
                if (allSytarexResultsSuccess)
                {
                    if (null == allSytarexResults || 0 == allSytarexResults.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Sytarex Results, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _sytarexResultService.ProcessBulkOperations(this, allSytarexResults);
                }

                // Settings come near the end of the sequence, before per-user settings.
                List<Setting>? allSettings = null;
                bool allSettingsSuccess;
                (allSettingsSuccess, allSettings) =
                    await _settingsService.GetAllSettingRecords(allSettings);
                if (allSettingsSuccess)
                {
                    if (null == allSettings || 0 == allSettings.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for Settings, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _settingsService.ProcessBulkOperations(this, allSettings);
                }

                // User settings are the last table. An empty successful fetch here only skips the
                // final write, because nothing follows it.
                List<UserSettings>? allUserSettings = null;
                bool allUserSettingsSuccess;
                (allUserSettingsSuccess, allUserSettings) =
                    await _userSettingsService.GetAllUserSettingRecords(allUserSettings);
                if (allUserSettingsSuccess)
                {
                    if (null == allUserSettings || 0 == allUserSettings.Count)
                    {
                        Debug.WriteLine($"Problem with data migration for UserSettings, if it is missing for any other entries do not continue!");
                        return;
                    }

                    await _userSettingsService.ProcessBulkOperations(this, allUserSettings);
                }
                #endregion
            }
            catch (Exception exp)
            {
                // Logs the message and stack trace and then falls through. The caller is not told
                // about the failure, so deltaSyncGoogle continues with the per-table deltas.
                Debug.WriteLine($"getInitialMobileData common error {exp.Message} - {exp.StackTrace}");
            }

            // Printed on every exit that reaches the end of the method: after the last table or
            // after a caught exception. The early returns above skip it.
            Debug.WriteLine($"getInitialMobileData ended ({DateTime.Now})");
        }
    }
}
