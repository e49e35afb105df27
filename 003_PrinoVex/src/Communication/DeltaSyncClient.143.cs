/*
 * Pulls records from `_delta` into the local `_database` in a fixed sequence of tables, one table
 * after another. Member history is first reduced to the latest entry per Id and passed to
 * `AcceptMemberChangesAsync`. Most tables then follow one rule: an incoming record is saved when
 * no local copy exists or when a newer-check reports `IsNewer`, with a second check through
 * `_database` only when `_isMainConnection` is set. Wallet, sales and handout history are saved
 * without any check, weapons run the other way from local rows to `_delta`, settings are matched
 * by `Name`, and local user settings without a matching `UserId` in `_delta` are deleted. Any
 * exception is logged, shown in an alert and rethrown.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Runs every step in sequence inside one try block, so a failure in any step stops all later
    /// steps, and the records saved before it stay saved as far as this method goes.
    /// </summary>
    private async Task AcceptDeltaChangesAsync()
    {
        try
        {
            // Materializes the history from `_delta` as a list of responses, so the grouping below
            // works on an in-memory list.
            List<MemberChangedDateResponse> responses = (from x in await _delta.GetHistoryBetweenUuidsAsync()
                                                         select x.ToResponse()).ToList();
            // Keeps one response per Id, the one with the greatest `CreatedDate`. Example: Id 7 at
            // T1 and T3 plus Id 9 at T2 gives two entries, Id 7 at T3 and Id 9 at T2. Each group
            // has at least one element, so `First` cannot throw; on equal dates the one met first
            // in `responses` wins, because `OrderByDescending` is stable.
            List<MemberChangedDateResponse> currentVersions = responses
                .GroupBy(x => x.Id)
                .Select(x => x.OrderByDescending(y => y.CreatedDate).First())
                .ToList();
            // Member changes are applied before any of the table loops below, so an exception here
            // means no table is touched.
            await AcceptMemberChangesAsync(currentVersions);

            // This loop sets the pattern most later loops repeat for their own type: look up the
            // local record by the incoming record's Id, decide whether to replace it, then save
            // the incoming record.
            foreach (Attendance record in await _delta.GetAllModelsNotEnumerable<Attendance>())
            {
                // `_isMainConnection` is also passed into the lookup, so which local copy is found
                // can depend on the connection mode.
                Attendance existingRecord = await _database.GetModelByIdAsync<Attendance>(record.GetId(), _isMainConnection);
                // The `||` short-circuits, so when there is no local copy `IsNewerRecordAsync` is
                // never called and never gets a null record; the record is saved at once.
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                // Only on the main connection does a negative answer from `_delta` get a second
                // check against `_database`. Elsewhere, a local copy that `_delta` does not report
                // as newer is kept as is.
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    // The incoming record from `_delta` is saved, not `existingRecord`, so the
                    // local copy is overwritten with the delta version.
                    await _database.SaveModelAsync(record);
                }
            }

            // Same lookup, two-stage newer-check and save as the Attendance loop, applied to
            // `Caliber`.
            foreach (Caliber record in await _delta.GetAllModelsNotEnumerable<Caliber>())
            {
                Caliber existingRecord = await _database.GetModelByIdAsync<Caliber>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (CaliberTypes record in await _delta.GetAllModelsNotEnumerable<CaliberTypes>())
            {
                CaliberTypes existingRecord = await _database.GetModelByIdAsync<CaliberTypes>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // Same replace-if-missing-or-newer rule, for ammunition categories; `Ammunition`
            // follows in the next loop.
            foreach (AmmunitionCategories record in await _delta.GetAllModelsNotEnumerable<AmmunitionCategories>())
            {
                AmmunitionCategories existingRecord = await _database.GetModelByIdAsync<AmmunitionCategories>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (Ammunition record in await _delta.GetAllModelsNotEnumerable<Ammunition>())
            {
                Ammunition existingRecord = await _database.GetModelByIdAsync<Ammunition>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // History rows are saved in bulk with no lookup and no newer-check. What happens to
            // rows whose Id already exists locally is left to `SaveModelsAsync`.
            List<WalletTransactionHistory> walletTransactions = await _delta.GetAllModelsNotEnumerable<WalletTransactionHistory>();
            await _database.SaveModelsAsync(walletTransactions);

            List<SalesDataHistory> salesData = await _delta.GetAllModelsNotEnumerable<SalesDataHistory>();
            await _database.SaveModelsAsync(salesData);

            // Back to the per-record rule for attendance history and the lookup tables that
            // follow.
            foreach (AttendanceHistory record in await _delta.GetAllModelsNotEnumerable<AttendanceHistory>())
            {
                AttendanceHistory existingRecord = await _database.GetModelByIdAsync<AttendanceHistory>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (AttendanceStatusType record in await _delta.GetAllModelsNotEnumerable<AttendanceStatusType>())
            {
                AttendanceStatusType existingRecord = await _database.GetModelByIdAsync<AttendanceStatusType>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // Same per-record rule, for member categories; the target, role, weapon category,
            // weapon type and tag loops below repeat it for their own types.
            foreach (MemberCategories record in await _delta.GetAllModelsNotEnumerable<MemberCategories>())
            {
                MemberCategories existingRecord = await _database.GetModelByIdAsync<MemberCategories>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (Target record in await _delta.GetAllModelsNotEnumerable<Target>())
            {
                Target existingRecord = await _database.GetModelByIdAsync<Target>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (UserRoles record in await _delta.GetAllModelsNotEnumerable<UserRoles>())
            {
                UserRoles existingRecord = await _database.GetModelByIdAsync<UserRoles>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (WeaponCategory record in await _delta.GetAllModelsNotEnumerable<WeaponCategory>())
            {
                WeaponCategory existingRecord = await _database.GetModelByIdAsync<WeaponCategory>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (WeaponTypes record in await _delta.GetAllModelsNotEnumerable<WeaponTypes>())
            {
                WeaponTypes existingRecord = await _database.GetModelByIdAsync<WeaponTypes>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (UserTagTypes record in await _delta.GetAllModelsNotEnumerable<UserTagTypes>())
            {
                UserTagTypes existingRecord = await _database.GetModelByIdAsync<UserTagTypes>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (UserTags record in await _delta.GetAllModelsNotEnumerable<UserTags>())
            {
                UserTags existingRecord = await _database.GetModelByIdAsync<UserTags>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // This step runs in the reverse direction: it reads `Weapons` from the local
            // `_database`, not from `_delta`, and sends each one to `_delta`.
            List<Weapons> weapons = await _database.GetAllModelsNotEnumerable<Weapons>();
            foreach (Weapons weapon in weapons)
            {
                // The `?.` test skips a weapon when the response is null or carries no `NewRow`,
                // so nothing is written locally for it.
                SaveWeaponResponse row = await _delta.GetModelResponseAsync(weapon, weapon.GetId());
                if (row?.NewRow != null)
                {
                    // Copies the Id from `NewRow` onto `OriginalRow` before saving, so the local
                    // row takes the Id the response gives. Example: a response whose `OriginalRow`
                    // has Id 5 and whose `NewRow` has Id 12 is saved locally with Id 12.
                    row.OriginalRow.Id = row.NewRow.Id;
                    await _database.SaveModelAsync(row.OriginalRow);
                }
            }

            // Canteen items go back to the per-record replace rule.
            foreach (CanteenItems record in await _delta.GetAllModelsNotEnumerable<CanteenItems>())
            {
                CanteenItems existingRecord = await _database.GetModelByIdAsync<CanteenItems>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // Every incoming handout is passed to `SaveWeaponHandoutHistoryAsync` with no lookup
            // or newer-check here; any matching or merging is left to that method.
            foreach (WeaponsHandoutHistory handout in await _delta.GetAllModelsNotEnumerable<WeaponsHandoutHistory>())
            {
                await _database.SaveWeaponHandoutHistoryAsync(handout);
            }
            DeltaLogger.Log("Uitgegeven wapens van leden zijn geacceptieerd");

            // The introducee register and the three `Sytarex` tables below follow the same
            // per-record replace rule.
            foreach (IntroduceeRegister record in await _delta.GetAllModelsNotEnumerable<IntroduceeRegister>())
            {
                IntroduceeRegister existingRecord = await _database.GetModelByIdAsync<IntroduceeRegister>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (SytarexTypes record in await _delta.GetAllModelsNotEnumerable<SytarexTypes>())
            {
                SytarexTypes existingRecord = await _database.GetModelByIdAsync<SytarexTypes>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (SytarexCards record in await _delta.GetAllModelsNotEnumerable<SytarexCards>())
            {
                SytarexCards existingRecord = await _database.GetModelByIdAsync<SytarexCards>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            foreach (SytarexResults record in await _delta.GetAllModelsNotEnumerable<SytarexResults>())
            {
                SytarexResults existingRecord = await _database.GetModelByIdAsync<SytarexResults>(record.GetId(), _isMainConnection);
                bool replaceRecord = existingRecord == null || (await _delta.IsNewerRecordAsync(existingRecord)).IsNewer;
                if (!replaceRecord && _isMainConnection)
                {
                    replaceRecord = (await _database.IsNewerRecordAsync(existingRecord)).IsNewer;
                }
                if (replaceRecord)
                {
                    await _database.SaveModelAsync(record);
                }
            }

            // Local settings are loaded once before the loop, so settings saved inside the loop do
            // not change what later lookups see.
            List<Setting> localSettings = await _database.GetAllModelsNotEnumerable<Setting>();
            foreach (Setting record in await _delta.GetAllModelsNotEnumerable<Setting>())
            {
                // Settings are matched on `Name`, not on Id. If two local settings share a name,
                // the first one in the loaded list is used.
                Setting existingRecord = localSettings.FirstOrDefault((Setting x) => x.Name == record.Name);
                if (existingRecord != null)
                {
                    // Adopting the local Id makes the save overwrite the existing row for that
                    // name. Example: incoming `Name` X with Id 40 and local X with Id 3 is saved
                    // as Id 3. Without a name match, the incoming Id is kept.
                    record.Id = existingRecord.Id;
                }
                // Every incoming setting is saved, with no newer-check, so for settings the
                // `_delta` value always wins over a local value with the same name.
                await _database.SaveModelAsync(record);
            }

            // The full list of `UserSettings` from `_delta` is loaded once and used as the set of
            // `UserId` values to keep.
            List<UserSettings> others = await _delta.GetAllModelsNotEnumerable<UserSettings>();
            // Selects the local user settings whose `UserId` appears in none of the `_delta`
            // entries. `All` is true on an empty list, so if `_delta` returns no user settings,
            // every local one is deleted. The check compares each local row with every `_delta`
            // row, so its cost grows with the product of both counts.
            foreach (UserSettings userSetting in (await _database.GetAllModelsNotEnumerable<UserSettings>()).Where((UserSettings x) => others.All((UserSettings y) => y.UserId != x.UserId)).ToList())
            {
                // Deletion happens one row at a time. An exception partway leaves the earlier
                // deletions in place and goes to the catch below.
                await _database.DeleteModelAsync(userSetting);
            }
        }
        catch (Exception e)
        {
            Exception ex = e;
            // The error is logged both as a message at error level and, on the next line, with the
            // exception itself.
            DeltaLogger.Log("Er is een fout opgetreden tijdens het accepteren van de wapennieuws", LogLevel.Error);
            DeltaLogger.LogException(ex);
            // The alert is awaited before rethrowing, so the caller only sees the exception after
            // the alert call has completed.
            await AlertHelpers.Alert("Er is een fout opgetreden tijdens het accepteren van de wapennieuws", ex.Message, "OK");
            // Runs before the rethrow, so it is reached on every failure path in this method.
            UpdateService.BreakOnReleasedVersion();
            // Bare `throw` rethrows the original exception with its stack trace intact, so the
            // caller can still handle or report the failure after the logging and alert.
            throw;
        }
    }
}
