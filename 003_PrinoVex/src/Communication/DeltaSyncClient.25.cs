/*
 * Two-way synchronisation between the local database context and a shared store reached over HTTP,
 * run as one fixed sequence of per-table passes. Shooters are reconciled first: local and shared
 * per-member modification dates are compared and the result is handed to ApplyToLocal. Most other
 * tables then get two passes: local rows that IsLocalRecordNewerAsync reports as newer are
 * uploaded, and fetched remote rows that IsSharedRecordNewerAsync reports as newer are written
 * locally, with a save after each row. The history tables upload every row owned by the current
 * user and mostly insert only remote rows whose Id is absent locally. The first exception stops
 * all remaining tables, writes a sync log entry through Commander and returns a failed SyncResult;
 * otherwise StateManager is updated and success is returned.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using System.Text.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Works through _context for the local tables, _http for the per-record newer-checks and _userInfo
/// for the current user's Id. None of these are declared in this class body.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns SyncResult(true) only when every table pass finishes without an exception. Table
    /// order matters where later tables read rows from earlier ones, as the comment on the cards
    /// and results passes notes.
    /// </summary>
    public async Task<SyncResult> PerformDeltaSyncAsync()
    {
        // One try block covers every table. A failure in any pass skips all later passes, but rows
        // already saved stay saved, because SaveChangesAsync runs per row and not once at the end.
        try
        {
            // 1. Query local DB
            var localShootersChangedDates = (await _context.Shooters.ToListAsync())
                .Select(s => new MemberChangedDateResponse
                {
                    MemberNumber = s.MemberNumber,
                    ModifiedDate = s.ModifiedDate ?? DateTime.MinValue
                })
                .OrderBy(x => x.MemberNumber)
                .ToList();

            // 2. Query shared DB
            var responseChangedDates = await GetMutationDatesShooters();
            // A null response becomes an empty list, so the comparison runs against no shared
            // members instead of failing on null. A local shooter with no ModifiedDate has already
            // been given DateTime.MinValue, so it counts as older than any dated shared entry.
            // Both lists are sorted by MemberNumber the same way before being compared.
            var sharedShootersChangedDates = (responseChangedDates ?? [])
                .OrderBy(x => x.MemberNumber)
                .ToList();

            // 3. Perform comparison
            var mergeResult = MergeDeterminator.CompareMemberDates(localShootersChangedDates!, sharedShootersChangedDates!);

            // 4. Fetch the data
            await ApplyToLocal(mergeResult);

            // Table: Attendance
            var localRecords = await _context.Attendance.ToListAsync();

            // Upload pass. It makes one server round trip per local row to decide whether that row
            // is newer, so its cost grows with the size of the table.
            foreach (var localUpload in localRecords)
            {
                // The endpoint name "attendance" is used by both the upload check and the download
                // check below. Both must name the same resource.
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "attendance");
                if (!isNewer) continue;

                // Only rows judged newer locally are sent. A row the server already has with an
                // equal or later date is skipped.
                await UploadAttendanceAsync(localUpload);
            }

            // The remote list is fetched only after the upload loop has finished, so it is
            // requested after this client's newer rows were sent.
            var remoteRecordsAttendance = await GetAttendanceAsync();

            foreach (var remoteDownload in remoteRecordsAttendance)
            {
                // Each remote row is checked against the local copy on its own. Rows the check
                // rejects leave the local row untouched.
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "attendance");
                if (!isNewer) continue;

                // FindAsync looks up by primary key and returns the tracked local entity if there
                // is one, or null for a row that exists only remotely.
                var existing = await _context.Attendance.FindAsync(remoteDownload.Id);

                // When both copies exist, a "not canceled" state wins over a "canceled" state in
                // either direction. Example: local true and remote false gives false with the
                // remote date. Local false and remote true also gives false, with the local date
                // kept.
                if (existing != null)
                {
                    // Pull the extra property directly from the remote payload
                    if (remoteDownload.IsCanceledByShooter == false && existing.IsCanceledByShooter == true)
                    {
                        // The remote values are also copied again by SetValues below. This branch
                        // makes explicit that the remote false and its date win.
                        existing.IsCanceledByShooter = remoteDownload.IsCanceledByShooter;
                        existing.ModifiedDate = remoteDownload.ModifiedDate;
                    }
                    else if (existing.IsCanceledByShooter == false && remoteDownload.IsCanceledByShooter == true)
                    {
                        // The downloaded object is changed before SetValues runs, so the copy at
                        // the end of this block carries the local false flag and local
                        // ModifiedDate, not the remote ones.
                        remoteDownload.IsCanceledByShooter = existing.IsCanceledByShooter;
                        remoteDownload.ModifiedDate = existing.ModifiedDate;
                    }

                    // SetValues copies the property values of the downloaded object onto the
                    // tracked local entity. All other remote fields still overwrite the local
                    // ones.
                    _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                }
                else
                {
                    // A remote row with no local match is inserted with its remote Id, so later
                    // runs find it by the same key.
                    _context.Attendance.Add(remoteDownload);
                }

                // Saving per row means a failure on one row does not roll back the rows already
                // written in this loop.
                await _context.SaveChangesAsync();
            }

            // Table: Caliber
            var localCaliber = await _context.Caliber.ToListAsync();

            // Caliber follows the same upload-then-download pattern as attendance, with no
            // field-level special cases.
            foreach (var localUpload in localCaliber)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "calibers");
                if (!isNewer) continue;

                await UploadCaliberAsync(localUpload);
            }

            // Fetched after the caliber uploads, in the same order as every other table.
            var remoteCaliber = await GetCaliberAsync();

            foreach (var remoteDownload in remoteCaliber)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "calibers");
                if (!isNewer) continue;

                var existing = await _context.Caliber.FindAsync(remoteDownload.Id);
                // An existing row gets the remote values copied onto the tracked entity. A missing
                // row is added as a new entity.
                if (existing != null) _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                else _context.Caliber.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: CaliberType
            var localCaliberType = await _context.CaliberType.ToListAsync();

            // Caliber types use the same two passes, keyed by the endpoint name "calibertypes".
            foreach (var localUpload in localCaliberType)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "calibertypes");
                if (!isNewer) continue;

                await UploadCaliberTypeAsync(localUpload);
            }

            var remoteCaliberType = await GetCaliberType();

            foreach (var remoteDownload in remoteCaliberType)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "calibertypes");
                if (!isNewer) continue;

                var existing = await _context.CaliberType.FindAsync(remoteDownload.Id);
                // Same copy-onto-tracked-entity update as for calibers.
                if (existing != null) _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                else _context.CaliberType.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: AmmunitionCategories
            var localAmmunitionCategories = await _context.AmmunitionCategories.ToListAsync();

            // Ammunition categories are synced before ammunition.
            foreach (var localUpload in localAmmunitionCategories)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "ammunitioncategories");
                if (!isNewer) continue;

                await UploadAmmunitionCategoryAsync(localUpload);
            }

            var remoteAmmunitionCategories = await GetAmmunitionCategoryAsync();

            foreach (var remoteDownload in remoteAmmunitionCategories)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "ammunitioncategories");
                if (!isNewer) continue;

                var existing = await _context.AmmunitionCategories.FindAsync(remoteDownload.Id);
                // Unlike the SetValues branches, Update attaches the downloaded instance itself
                // and marks all of its properties as modified, not the entity returned by
                // FindAsync.
                if (existing != null) _context.AmmunitionCategories.Update(remoteDownload);
                else _context.AmmunitionCategories.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: Ammunition
            var localAmmunition = await _context.Ammunition.ToListAsync();

            // Ammunition upload pass. The newer-check uses the endpoint name "ammunition".
            foreach (var localUpload in localAmmunition)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "ammunition");
                if (!isNewer) continue;

                await UploadAmmunitionAsync(localUpload);
            }

            var remoteAmmunition = await GetAmmunitionAsync();

            foreach (var remoteDownload in remoteAmmunition)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "ammunition");
                if (!isNewer) continue;

                // Looked up with a query on Id, not FindAsync. The result is still either the
                // local row or null.
                var existing = await _context.Ammunition.FirstOrDefaultAsync(x => x.Id == remoteDownload.Id);

                if (existing != null)
                {
                    // Not syncing stock to MariaDB
                    var localStock = existing.Stock;
                    // Stock stays local for existing rows. The downloaded stock is replaced with
                    // the local value before the copy, so a remote change never alters the local
                    // count. Example: local Stock 40 and remote Stock 0 leaves 40.
                    remoteDownload.Stock = localStock;

                    _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                }
                else
                {
                    // A new ammunition row has no local stock to keep, so it is inserted with
                    // whatever stock the remote payload carries.
                    _context.Ammunition.Add(remoteDownload);
                }

                await _context.SaveChangesAsync();
            }

            // Only this user's wallet history rows are selected, matched on RelationId.
            // _userInfo.User must be set, or this line throws and the whole sync fails.
            var localWalletTransactionHistory = await _context.WalletTransactionHistory
                .Where(x => x.RelationId == _userInfo.User.Id)
                .ToListAsync();

            // There is no newer-check here, so every selected row is re-sent on each run, not just
            // changed rows.
            foreach (var localUpload in localWalletTransactionHistory)
            {
                // Upload history always if exist
                await UploadWalletTransactionHistoryAsync(localUpload);
            }

            // Downloads come from a separate "newer" fetch and are not filtered again by
            // IsSharedRecordNewerAsync.
            var remoteWalletTransactionHistory = await GetNewerWalletTransactionHistoryAsync();

            foreach (var remoteDownload in remoteWalletTransactionHistory)
            {
                var existing = await _context.WalletTransactionHistory.FindAsync(remoteDownload.Id);
                // Insert-only: a remote history row whose Id already exists locally is skipped,
                // never merged, so local copies of existing history rows are not changed by
                // downloads.
                if (existing != null) continue;

                // Added and saved one at a time. A duplicate-key failure on one row stops the
                // whole sync after the earlier inserts were kept.
                _context.WalletTransactionHistory.Add(remoteDownload);
                await _context.SaveChangesAsync();
            }

            // Sales history uses the same user filter and upload-always rule as wallet history.
            var localSalesDataHistory = await _context.SalesDataHistory
                .Where(x => x.RelationId == _userInfo.User.Id)
                .ToListAsync();

            foreach (var localUpload in localSalesDataHistory)
            {
                // Upload history always if exist
                await UploadSalesDataHistoryAsync(localUpload);
            }

            var remoteSalesDataHistory = await GetNewerSalesDataHistoryAsync();

            foreach (var remoteDownload in remoteSalesDataHistory)
            {
                // Same insert-only rule: existing Ids are skipped.
                var existing = await _context.SalesDataHistory.FindAsync(remoteDownload.Id);
                if (existing != null) continue;

                _context.SalesDataHistory.Add(remoteDownload);
                await _context.SaveChangesAsync();
            }

            // Attendance history also uploads every row that belongs to the current user.
            var localAttendanceHistory = await _context.AttendanceHistory
                .Where(x => x.RelationId == _userInfo.User.Id)
                .ToListAsync();

            foreach (var localUpload in localAttendanceHistory)
            {
                // Upload history always if exist
                await UploadAttendanceHistoryAsync(localUpload);
            }

            var remoteAttendanceHistory = await GetNewerAttendanceHistoryAsync();

            foreach (var remoteDownload in remoteAttendanceHistory)
            {
                // Unlike the other history tables, remote attendance history goes through the
                // newer-check, and existing rows are overwritten below.
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "attendancehistory");
                if (!isNewer) continue;

                var existing = await _context.AttendanceHistory.FindAsync(remoteDownload.Id);
                // Existing rows receive the remote values by SetValues. New rows are inserted with
                // the remote Id.
                if (existing != null) _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                else _context.AttendanceHistory.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }


            // Attendance status types are synced with the same newer-check pattern, using the
            // endpoint name "attendancestatustypes".
            var localAttendanceStatusTypes = await _context.AttendanceStatusType.ToListAsync();

            foreach (var localUpload in localAttendanceStatusTypes)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "attendancestatustypes");
                if (!isNewer) continue;

                await UploadAttendanceStatusTypeAsync(localUpload);
            }

            var remoteAttendanceStatusTypes = await GetAttendanceStatusTypeAsync();

            foreach (var remoteDownload in remoteAttendanceStatusTypes)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "attendancestatustypes");
                if (!isNewer) continue;

                var existing = await _context.AttendanceStatusType.FindAsync(remoteDownload.Id);
                // Existing rows are replaced by attaching the downloaded instance with Update.
                if (existing != null) _context.AttendanceStatusType.Update(remoteDownload);
                else _context.AttendanceStatusType.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: MemberCategories
            var localMemberCategories = await _context.MemberCategories.ToListAsync();

            // Member categories are uploaded only when the server check reports the local copy as
            // newer.
            foreach (var localUpload in localMemberCategories)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "membercategories");
                if (!isNewer) continue;

                await UploadMemberCategoryAsync(localUpload);
            }

            var remoteMemberCategories = await GetMemberCategories();

            foreach (var remoteDownload in remoteMemberCategories)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "membercategories");
                if (!isNewer) continue;

                var existing = await _context.MemberCategories.FindAsync(remoteDownload.Id);
                // Same Update-or-Add step as the other lookup tables.
                if (existing != null) _context.MemberCategories.Update(remoteDownload);
                else _context.MemberCategories.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: Target
            var localTarget = await _context.Target.ToListAsync();

            // Targets are uploaded only when the local list is not empty, then downloaded as
            // usual.
            if (localTarget.Count() > 0)
            {
                foreach (var localUpload in localTarget)
                {
                    var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "targets");
                    if (!isNewer) continue;

                    await UploadTargetAsync(localUpload);
                }
            }

            var remoteTarget = await GetTargetAsync();

            foreach (var remoteDownload in remoteTarget)
            {
                // The newer-check and the upload use the same endpoint name, "targets".
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "targets");
                if (!isNewer) continue;

                var existing = await _context.Target.FindAsync(remoteDownload.Id);
                if (existing != null) _context.Target.Update(remoteDownload);
                else _context.Target.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            var localUserRoles = await _context.UserRoles.ToListAsync();

            // User roles follow the same guarded upload and then download.
            if (localUserRoles.Count() > 0)
            {
                foreach (var localUpload in localUserRoles)
                {
                    var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "userroles");
                    if (!isNewer) continue;

                    await UploadUserRoleAsync(localUpload);
                }
            }

            var remoteUserRoles = await GetUserRoleAsync();

            foreach (var remoteDownload in remoteUserRoles)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "userroles");
                if (!isNewer) continue;

                var existing = await _context.UserRoles.FindAsync(remoteDownload.Id);
                // Existing roles are replaced by the downloaded instance through Update.
                if (existing != null) _context.UserRoles.Update(remoteDownload);
                else _context.UserRoles.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: WeaponCategories
            var localWeaponCategories = await _context.WeaponCategory.ToListAsync();

            // Weapon categories are synced before weapon types and weapons.
            foreach (var localUpload in localWeaponCategories)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "weaponcategories");
                if (!isNewer) continue;

                await UploadWeaponCategoryAsync(localUpload);
            }

            var remoteWeaponCategories = await GetWeaponCategoriesAsync();

            foreach (var remoteDownload in remoteWeaponCategories)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "weaponcategories");
                if (!isNewer) continue;

                var existing = await _context.WeaponCategory.FindAsync(remoteDownload.Id);
                // Update-or-Add, keyed by the remote Id.
                if (existing != null) _context.WeaponCategory.Update(remoteDownload);
                else _context.WeaponCategory.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Table: WeaponTypes

            var localWeaponTypes = await _context.WeaponType.ToListAsync();

            // Weapon types use the endpoint name "weapontypes" for both checks.
            foreach (var localUpload in localWeaponTypes)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "weapontypes");
                if (!isNewer) continue;

                await UploadWeaponTypeAsync(localUpload);
            }

            var remoteWeaponTypes = await GetWeaponTypesAsync();

            foreach (var remoteDownload in remoteWeaponTypes)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "weapontypes");
                if (!isNewer) continue;

                var existing = await _context.WeaponType.FindAsync(remoteDownload.Id);
                // Same Update-or-Add step as weapon categories.
                if (existing != null) _context.WeaponType.Update(remoteDownload);
                else _context.WeaponType.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // User tag types are synced before user tags.
            var localUserTagTypes = await _context.UserTagType.ToListAsync();

            foreach (var localUpload in localUserTagTypes)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "usertagtypes");
                if (!isNewer) continue;

                await UploadUserTagTypesAsync(localUpload);
            }

            var remoteUserTagTypes = await GetUserTagTypesAsync();

            foreach (var remoteDownload in remoteUserTagTypes)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "usertagtypes");
                if (!isNewer) continue;

                var existing = await _context.UserTagType.FindAsync(remoteDownload.Id);
                if (existing != null) _context.UserTagType.Update(remoteDownload);
                else _context.UserTagType.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // User tags use the endpoint name "usertags" for both checks.
            var localUserTags = await _context.UserTag.ToListAsync();

            foreach (var localUpload in localUserTags)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "usertags");
                if (!isNewer) continue;

                await UploadUserTagsAsync(localUpload);
            }

            var remoteUserTags = await GetUserTagsAsync();

            foreach (var remoteDownload in remoteUserTags)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "usertags");
                if (!isNewer) continue;

                var existing = await _context.UserTag.FindAsync(remoteDownload.Id);
                // Existing tags are replaced through Update. New ones are added with the remote
                // Id.
                if (existing != null) _context.UserTag.Update(remoteDownload);
                else _context.UserTag.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Weapons run after their categories and types have already been downloaded in this
            // run.
            var localWeapon = await _context.Weapon.ToListAsync();

            foreach (var localUpload in localWeapon)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "weapons");
                if (!isNewer) continue;

                await UploadWeaponAsync(localUpload);
            }

            var remoteWeapon = await GetWeaponsAsync();

            foreach (var remoteDownload in remoteWeapon)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "weapons");
                if (!isNewer) continue;

                var existing = await _context.Weapon.FindAsync(remoteDownload.Id);
                // Weapons use the copy-onto-tracked-entity update, like calibers, not Update.
                if (existing != null) _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                else _context.Weapon.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Canteen items follow the plain upload-then-download pattern.
            var localCanteenItems = await _context.CanteenItem.ToListAsync();

            foreach (var localUpload in localCanteenItems)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "canteenitems");
                if (!isNewer) continue;

                await UploadCanteenItemAsync(localUpload);
            }

            var remoteCanteenItem = await GetCanteenItemsAsync();

            foreach (var remoteDownload in remoteCanteenItem)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "canteenitems");
                if (!isNewer) continue;

                var existing = await _context.CanteenItem.FindAsync(remoteDownload.Id);
                // Update-or-Add with the downloaded instance.
                if (existing != null) _context.CanteenItem.Update(remoteDownload);
                else _context.CanteenItem.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Weapon handout history is filtered to the current user and sent in full on each run,
            // like the other user-owned history tables.
            var localWeaponsHandoutHistory = await _context.WeaponsHandoutHistory
                .Where(x => x.RelationId == _userInfo.User.Id)
                .ToListAsync();

            foreach (var localUpload in localWeaponsHandoutHistory)
            {
                // Upload history always if exist
                await UploadWeaponHandoutHistoryAsync(localUpload);
            }

            var remoteWeaponsHandoutHistory = await GetNewerWeaponHandoutHistoryAsync();

            foreach (var remoteDownload in remoteWeaponsHandoutHistory)
            {
                var existing = await _context.WeaponsHandoutHistory.FindAsync(remoteDownload.Id);
                // Insert-only: rows already present locally by Id are left as they are.
                if (existing != null) continue;

                _context.WeaponsHandoutHistory.Add(remoteDownload);
                await _context.SaveChangesAsync();
            }

            // The introducee register is synced with the newer-check pattern, using the endpoint
            // name "introduceeregister".
            var localIntroduceeRegister = await _context.IntroduceeRegister.ToListAsync();

            foreach (var localUpload in localIntroduceeRegister)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "introduceeregister");
                if (!isNewer) continue;

                await UploadIntroduceeRegisterAsync(localUpload);
            }

            var remoteIntroduceeRegister = await GetIntroduceeRegistersAsync();

            foreach (var remoteDownload in remoteIntroduceeRegister)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "introduceeregister");
                if (!isNewer) continue;

                var existing = await _context.IntroduceeRegister.FindAsync(remoteDownload.Id);
                // Update-or-Add keyed by the remote Id.
                if (existing != null) _context.IntroduceeRegister.Update(remoteDownload);
                else _context.IntroduceeRegister.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // The endpoint name passed to both checks is "icctypes". It is not derived from the
            // set name, so both checks must keep using this same string.
            var localSytarexTypes = await _context.SytarexTypes.ToListAsync();

            foreach (var localUpload in localSytarexTypes)
            {
                // Only rows reported newer locally are uploaded.
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "icctypes");
                if (!isNewer) continue;

                await UploadSytarexTypeAsync(localUpload);
            }

            var remoteSytarexTypes = await GetSytarexTypesAsync();

            foreach (var remoteDownload in remoteSytarexTypes)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "icctypes");
                if (!isNewer) continue;

                var existing = await _context.SytarexTypes.FindAsync(remoteDownload.Id);
                // Types are saved here before the card pass that follows.
                if (existing != null) _context.SytarexTypes.Update(remoteDownload);
                else _context.SytarexTypes.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // SYTAREX cards run after SYTAREX types, and SYTAREX results run after the cards, so the rows they
            // are read with are already downloaded.
            var localSytarexCards = await _context.SytarexCards.ToListAsync();

            // Cards use the endpoint name "icccards" for both checks.
            foreach (var localUpload in localSytarexCards)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "icccards");
                if (!isNewer) continue;

                await UploadSytarexCardAsync(localUpload);
            }

            var remoteSytarexCards = await GetSytarexCardsAsync();

            foreach (var remoteDownload in remoteSytarexCards)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "icccards");
                if (!isNewer) continue;

                var existing = await _context.SytarexCards.FindAsync(remoteDownload.Id);
                // Each card is saved before the results pass starts.
                if (existing != null) _context.SytarexCards.Update(remoteDownload);
                else _context.SytarexCards.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            var localSytarexResults = await _context.SytarexResults.ToListAsync();

            // Results use the endpoint name "iccresults".
            foreach (var localUpload in localSytarexResults)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "iccresults");
                if (!isNewer) continue;

                await UploadSytarexResultAsync(localUpload);
            }

            var remoteSytarexResults = await GetSytarexResultsAsync();

            foreach (var remoteDownload in remoteSytarexResults)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "iccresults");
                if (!isNewer) continue;

                var existing = await _context.SytarexResults.FindAsync(remoteDownload.Id);
                // Update-or-Add, one save per row.
                if (existing != null) _context.SytarexResults.Update(remoteDownload);
                else _context.SytarexResults.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Global settings are synced with the newer-check pattern.
            var localSettings = await _context.Setting.ToListAsync();

            foreach (var localUpload in localSettings)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "settings");
                if (!isNewer) continue;

                await UploadSettingsAsync(localUpload);
            }

            var remoteSettings = await GetSettingsAsync();

            foreach (var remoteDownload in remoteSettings)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "settings");
                if (!isNewer) continue;

                var existing = await _context.Setting.FindAsync(remoteDownload.Id);
                // Settings use the copy-onto-tracked-entity update, so only the values are taken
                // from the remote row.
                if (existing != null) _context.Entry(existing).CurrentValues.SetValues(remoteDownload);
                else _context.Setting.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // User settings are the last table synced.
            var localUserSettings = await _context.UserSettings.ToListAsync();

            foreach (var localUpload in localUserSettings)
            {
                var isNewer = await IsLocalRecordNewerAsync(_http, localUpload, "usersettings");
                if (!isNewer) continue;

                await UploadUserSettingsAsync(localUpload);
            }

            var remoteUserSettings = await GetUserSettingsAsync();

            foreach (var remoteDownload in remoteUserSettings)
            {
                var isNewer = await IsSharedRecordNewerAsync(_http, remoteDownload, "usersettings");
                if (!isNewer) continue;

                var existing = await _context.UserSettings.FindAsync(remoteDownload.Id);
                // Existing rows are replaced through Update. New ones are added with the remote
                // Id.
                if (existing != null) _context.UserSettings.Update(remoteDownload);
                else _context.UserSettings.Add(remoteDownload);

                await _context.SaveChangesAsync();
            }

            // Reached only after every table pass has completed, so a partial sync never calls
            // this.
            StateManager.UpdateMyDataModified();
        }
        catch (Exception ex)
        {
            // The message is put straight into a command string. Backslashes are doubled and single
            // quotes are escaped as \' so that the quote closing the first argument stays in place;
            // any other character is passed through as it is.
            await Commander.CommandExpression("AddSyncLog '" + ex.Message.Replace("\\", "\\\\").Replace("'", "\\'") + "', null, 0, 'SHARED'");
            // The exception is logged and not rethrown. Callers see only a false result, and any
            // rows saved before the failure remain.
            return new SyncResult(false);
        }

        // Success is returned only when the try block ran to its end.
        return new SyncResult(true);
    }
}
