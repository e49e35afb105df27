/*
 * Pulls incremental changes from the sync server into the local database, one entity type after
 * another in a fixed order inside SendRequestAsync. Members come first: server-side removals are
 * applied unless the server reports a newer local deletion, changed members are refetched one at a
 * time, or the whole member list is pulled when no change list was fetched, and then the member
 * sync timestamp setting is written. Each later section fetches a JSON list, throws if it
 * deserializes to null, and then either hands the list to a bulk save or checks each record with a
 * history service's SaveIsNewerAsync before deleting or saving it. Weapons also get their images
 * mirrored into a cache directory, with serial numbers screened by IsPlainFileName. An exception
 * stops the run, so earlier sections stay stored and later ones are never fetched.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Context;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Async;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Runs every delta section in a fixed order within one call. GetFromJsonAsync throws on a
    /// non-success HTTP status and each section throws on a null body, so a failure in any section
    /// ends the whole method and leaves all later sections unfetched.
    /// </summary>
    protected override async Task SendRequestAsync()
    {
        // Stays null unless the fetch below runs. Null, not empty, is what sends control to the
        // full member pull; an empty server list leaves this non-null and empty, so no member is
        // deleted or requested.
        List<MemberChangedDateResponse>? _changedMembers = null;

        // Every section in this method sends its request only when CanRequestServer() returns
        // false. Otherwise its list keeps its initial value and the apply step does nothing,
        // except for members, where the null value triggers the full pull.
        if (!CanRequestServer())
        {
            var changedDateTimes = await _client.GetFromJsonAsync<List<MemberChangedDateResponse>>(AppInformation.GetFullUri(Resource.DELTA_MEMBERS));

            if (changedDateTimes == null)
            {
                throw new Exception("Changed datetimes of members are null.");
            }

            // Copies the response into a new list, which the removal, deletion and refetch steps
            // below filter in turn.
            _changedMembers = [.. changedDateTimes];
        }

        if (_changedMembers != null)
        {
            // Remove member because it is removed on the server side.
            if (_changedMembers.Where(x => x.IsRemoved == 1).Any())
            {
                // A null body and a Response of false both count as not newer, so removals go
                // ahead; only an explicit true cancels.
                bool isNewer = await _client.GetFromJsonAsync<IsNewerRecordResponse>(AppInformation.GetFullUri(Resource.DELTA_MEMBERS_NEWER)).ConfigureAwait(false) is { Response: true };
                if (isNewer)
                {
                    // Cancel operation because deletion timestamp inside the client service is newer
                    _Log.Information("Removed record is newer than the server item. Sync is cancelled.");
                    // Throwing here ends SendRequestAsync before any member is deleted or
                    // refetched, before the member timestamp is written, and before any other
                    // entity type is fetched.
                    throw new InvalidOperationException("Record is newer on the client side.");
                }
                else
                {
                    // Removals are matched locally by Uuid; a Uuid with no local member is passed
                    // over without a log entry.
                    foreach (var removed in _changedMembers.Where(x => x.IsRemoved == 1))
                    {
                        // Each removed entry costs one local lookup, followed by a delete only
                        // when a member was found.
                        var m = await MainDatabase._memberService.GetMemberByUuidAsync(removed.Uuid);

                        if (m != null)
                        {
                            await MainDatabase.DeleteAsync(m);
                        }
                    }
                }
            }

            // Removed and kept entries are split on IsRemoved being exactly 1 or exactly 0, so an
            // entry with any other value is neither deleted nor refetched.
            if (_changedMembers.Where(x => x.IsRemoved == 0).Any())
            {
                // Passing true together with the filtered entries makes
                // RequestExistingMembersAsync fetch each changed member on its own instead of the
                // full list.
                await RequestExistingMembersAsync(true, _changedMembers.Where(x => x.IsRemoved == 0)).ConfigureAwait(false);
            }
        }
        else
        {
            // Reached only when the change list was never fetched; every member on the server is
            // pulled and filtered through IsNewerAsync.
            await RequestExistingMembersAsync().ConfigureAwait(false);
        }

        // Update touch date time
        await SettingExtensions.SetSettingAsync(Setting.LastChangedDatetimeMembersServerSync, _DATETIME_NOW_MICRO, MainDatabase);

        // From here on each section starts from an empty list, so a skipped fetch or an empty
        // response makes its apply step do nothing.
        List<Attendance> _attendances = [];

        if (!CanRequestServer())
        {
            var attendances = await _client.GetFromJsonAsync<List<Attendance>>(_BASE_URI + Resource.DELTA_ATTENDANCE).ConfigureAwait(false);
            if (attendances == null)
            {
                throw new Exception("Attendances response model is null.");
            }

            _attendances = [.. attendances];
        }

        if (_attendances.Count != 0)
        {
            // Records whose Actor equals this device's GUID string are dropped, so only attendance
            // written by other actors is saved. For example, with 3 fetched records of which 1
            // carries this device's GUID, 2 are saved.
            _ = await MainDatabase.SaveAttendanceListAsync([.. _attendances.Where(x => x.Actor != AppInformation.DeviceGuid.ToString())]).ConfigureAwait(false);
        }

        // Caliber

        List<Caliber> _calibers = [];

        if (!CanRequestServer())
        {
            var calibers = await _client.GetFromJsonAsync<List<Caliber>>(_BASE_URI + Resource.DELTA_CALIBERS).ConfigureAwait(false);
            if (calibers == null)
            {
                throw new Exception("Calibers response model is null.");
            }

            _calibers = [.. calibers];
        }

        if (_calibers.Count != 0)
        {
            // Calibers go through a per-record timestamp check instead of a bulk save, so each
            // record can be kept, deleted or skipped on its own.
            foreach (var item in _calibers)
            {
                // SaveIsNewerAsync decides for each record: true means the server copy is applied,
                // and false leaves the local row as it is and only writes a log entry.
                if (await MainDatabase._settingService._caliberService._historyService.SaveIsNewerAsync(item).ConfigureAwait(false))
                {
                    // An IsRemoved of 1 becomes a local delete; any other value is saved through
                    // SaveCaliberAsync.
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveCaliberAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    // The same skip message is logged by every per-record section, so the entity
                    // type cannot be read from the log line alone.
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // CaliberType

        List<PrinoVex.Database.Models.CaliberTypes> _caliberTypes = [];

        if (!CanRequestServer())
        {
            var caliberTypes = await _client.GetFromJsonAsync<List<PrinoVex.Database.Models.CaliberTypes>>(_BASE_URI + Resource.DELTA_CALIBER_TYPES).ConfigureAwait(false);
            if (caliberTypes == null)
            {
                throw new Exception("CaliberTypes response model is null.");
            }

            _caliberTypes = [.. caliberTypes];
        }

        if (_caliberTypes.Count != 0)
        {
            // Lookup lists such as caliber types are bulk-saved without the per-record timestamp
            // check, so the server list is passed on as a fresh copy.
            _ = await MainDatabase.SaveCaliberTypeListAsync([.. _caliberTypes]).ConfigureAwait(false);
        }

        // AmmunitionCategory

        List<AmmunitionCategories> _ammunitionCategories = [];

        if (!CanRequestServer())
        {
            var ammunitionCategories = await _client.GetFromJsonAsync<List<AmmunitionCategories>>(_BASE_URI + Resource.DELTA_AMMUNITION_CATEGORIES).ConfigureAwait(false);
            if (ammunitionCategories == null)
            {
                throw new Exception("Ammunition categories response model is null.");
            }

            _ammunitionCategories = [.. ammunitionCategories];
        }

        if (_ammunitionCategories.Count != 0)
        {
            _ = await MainDatabase.SaveAmmunitionCategoriesListAsync([.. _ammunitionCategories]).ConfigureAwait(false);
        }

        // Ammunitions

        List<Ammunition> _ammunitions = [];

        if (!CanRequestServer())
        {
            var ammunitions = await _client.GetFromJsonAsync<List<Ammunition>>(_BASE_URI + Resource.DELTA_AMMUNITION).ConfigureAwait(false);
            if (ammunitions == null)
            {
                throw new Exception("Ammunitions response model is null.");
            }

            _ammunitions = [.. ammunitions];
        }

        if (_ammunitions.Count != 0)
        {
            foreach (var a in _ammunitions)
            {
                if (await MainDatabase._settingService._ammunitionService._historyService.SaveIsNewerAsync(a))
                {
                    if (a.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(a);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveAmmunitionAsync(a).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // Wallet TransactionHistory and Sales

        List<WalletTransactionHistory> _walletTransactionHistory = [];
        // Wallet transactions and sales share one guarded block, so either both are fetched or
        // neither is.
        List<SalesDataHistory> _salesHistory = [];

        if (!CanRequestServer())
        {
            var walletTransactionHistory = await _client.GetFromJsonAsync<List<WalletTransactionHistory>>(_BASE_URI + Resource.DELTA_WALLET_TRANSACTION_HISTORY).ConfigureAwait(false);
            if (walletTransactionHistory == null)
            {
                throw new Exception("WalletTransactionHistory response model is null.");
            }

            _walletTransactionHistory = [.. walletTransactionHistory];

            // A null sales response throws after the wallet list was fetched but before either
            // list is saved, so neither is stored.
            var salesHistory = await _client.GetFromJsonAsync<List<SalesDataHistory>>(_BASE_URI + Resource.DELTA_SALES).ConfigureAwait(false);
            if (salesHistory == null)
            {
                throw new Exception("Sales response model is null.");
            }

            _salesHistory = [.. salesHistory];
        }

        // Wallet history and sales are saved through the member service's nested services, each
        // only when its own list is non-empty.
        if (_walletTransactionHistory.Count != 0)
        {
            _ = await MainDatabase._memberService._walletService._transactionService.SaveWalletTransationHistoryListAsync(_walletTransactionHistory).ConfigureAwait(false);
        }

        if (_salesHistory.Count != 0)
        {
            _ = await MainDatabase._memberService._salesService.SaveSalesHistoryListAsync(_salesHistory).ConfigureAwait(false);
        }

        // AttendanceHistory

        List<AttendanceHistory> _attendanceHistory = [];

        if (!CanRequestServer())
        {
            var attendanceHistory = await _client.GetFromJsonAsync<List<AttendanceHistory>>(_BASE_URI + Resource.DELTA_ATTENDANCE_HISTORY).ConfigureAwait(false);
            if (attendanceHistory == null)
            {
                throw new Exception("AttendanceHistory response model is null.");
            }

            _attendanceHistory = [.. attendanceHistory];
        }

        // Attendance history follows the per-record pattern used for calibers, with its history
        // service deciding which records win.
        if (_attendanceHistory.Count != 0)
        {
            foreach (var a in _attendanceHistory)
            {
                if (await MainDatabase._settingService._attendanceService._historyService.SaveIsNewerAsync(a))
                {
                    if (a.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(a);
                    }
                    else
                    {
                        // The single record is wrapped in a one-element list because this save
                        // method takes a list.
                        _ = await MainDatabase.SaveAttendanceHistoryListAsync([a]).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // AttendanceStatusType

        List<AttendanceStatusType> _attendanceStatusTypes = [];

        if (!CanRequestServer())
        {
            var attendanceStatusTypes = await _client.GetFromJsonAsync<List<AttendanceStatusType>>(_BASE_URI + Resource.DELTA_ATTENDANCE_STATUS_TYPES).ConfigureAwait(false);
            if (attendanceStatusTypes == null)
            {
                throw new Exception("AttendanceStatusTypes response model is null.");
            }

            _attendanceStatusTypes = [.. attendanceStatusTypes];
        }

        if (_attendanceStatusTypes.Count != 0)
        {
            // Attendance status types are bulk-saved with no timestamp check, like the other
            // lookup lists.
            _ = await MainDatabase.SaveAttendaceStatusTypeListAsync([.. _attendanceStatusTypes]).ConfigureAwait(false);
        }

        // MemberCategory

        List<MemberCategories> _memberCategories = [];

        if (!CanRequestServer())
        {
            var memberCategories = await _client.GetFromJsonAsync<List<MemberCategories>>(_BASE_URI + Resource.DELTA_MEMBER_CATEGORIES).ConfigureAwait(false);
            if (memberCategories == null)
            {
                throw new Exception("MemberCategories response model is null.");
            }

            _memberCategories = [.. memberCategories];
        }

        if (_memberCategories.Count != 0)
        {
            _ = await MainDatabase.SaveMemberCategoriesListAsync([.. _memberCategories]).ConfigureAwait(false);
        }

        // Target

        List<Target> _targets = [];

        if (!CanRequestServer())
        {
            var targets = await _client.GetFromJsonAsync<List<Target>>(_BASE_URI + Resource.DELTA_TARGETS).ConfigureAwait(false);
            if (targets == null)
            {
                throw new Exception("Targets response model is null.");
            }

            _targets = [.. targets];
        }

        if (_targets.Count != 0)
        {
            foreach (var item in _targets)
            {
                // Targets use the setting service's target history check; a true result applies
                // the delete or the save below.
                if (await MainDatabase._settingService._targetService._historyService.SaveIsNewerAsync(item).ConfigureAwait(false))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveTargetAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // UserRoles

        List<UserRoles> _userRoles = [];

        if (!CanRequestServer())
        {
            var userRoles = await _client.GetFromJsonAsync<List<UserRoles>>(_BASE_URI + Resource.DELTA_USER_ROLES).ConfigureAwait(false);
            if (userRoles == null)
            {
                throw new Exception("UserRoles response model is null.");
            }

            _userRoles = [.. userRoles];
        }

        // User roles, weapon categories, weapon types, user tag types and user tags that follow
        // are all bulk-saved whenever their list is non-empty.
        if (_userRoles.Count != 0)
        {
            _ = await MainDatabase.SaveUserRoleListAsync([.. _userRoles]).ConfigureAwait(false);
        }

        // WeaponCategory

        List<WeaponCategory> _weaponCategories = [];

        if (!CanRequestServer())
        {
            var weaponCategories = await _client.GetFromJsonAsync<List<WeaponCategory>>(_BASE_URI + Resource.DELTA_WEAPON_CATEGORIES).ConfigureAwait(false);
            if (weaponCategories == null)
            {
                throw new Exception("WeaponCategories response model is null.");
            }

            _weaponCategories = [.. weaponCategories];
        }

        if (_weaponCategories.Count != 0)
        {
            _ = await MainDatabase.SaveWeaponCategoryListAsync([.. _weaponCategories]).ConfigureAwait(false);
        }

        // WeaponType

        List<WeaponTypes> _weaponTypes = [];

        if (!CanRequestServer())
        {
            var weaponTypes = await _client.GetFromJsonAsync<List<WeaponTypes>>(_BASE_URI + Resource.DELTA_WEAPON_TYPES).ConfigureAwait(false);
            if (weaponTypes == null)
            {
                throw new Exception("WeaponTypes response model is null.");
            }

            _weaponTypes = [.. weaponTypes];
        }

        if (_weaponTypes.Count != 0)
        {
            _ = await MainDatabase.SaveWeaponTypeListAsync([.. _weaponTypes]).ConfigureAwait(false);
        }

        // UserTagTypes

        List<UserTagTypes> _userTagTypes = [];

        if (!CanRequestServer())
        {
            var userTagTypes = await _client.GetFromJsonAsync<List<UserTagTypes>>(_BASE_URI + Resource.DELTA_USER_TAG_TYPES).ConfigureAwait(false);
            if (userTagTypes == null)
            {
                throw new Exception("UserTagTypes response model is null.");
            }

            _userTagTypes = [.. userTagTypes];
        }

        if (_userTagTypes.Count != 0)
        {
            _ = await MainDatabase.SaveUserTagTypesListAsync([.. _userTagTypes]).ConfigureAwait(false);
        }

        // UserTags

        List<UserTags> _userTags = [];

        if (!CanRequestServer())
        {
            var userTags = await _client.GetFromJsonAsync<List<UserTags>>(_BASE_URI + Resource.DELTA_USER_TAGS).ConfigureAwait(false);
            if (userTags == null)
            {
                throw new Exception("UserTags response model is null.");
            }

            _userTags = [.. userTags];
        }

        if (_userTags.Count != 0)
        {
            _ = await MainDatabase.SaveUserTagListAsync([.. _userTags]).ConfigureAwait(false);
        }

        // Weapons

        List<Weapons> _weapons = [];

        if (!CanRequestServer())
        {
            var weapons = await _client.GetFromJsonAsync<List<Weapons>>(_BASE_URI + Resource.DELTA_WEAPONS).ConfigureAwait(false);
            if (weapons == null)
            {
                throw new Exception("Weapons response model is null.");
            }

            _weapons = [.. weapons];
        }

        // Weapons go through two passes: images are synced first, then records are applied. Image
        // failures never block the record pass.
        if (_weapons.Count != 0)
        {
            foreach (var weapon in _weapons)
            {
                // An unusable serial number skips only the image; the weapon record is still
                // processed in the second pass. A null or empty serial passes this check.
                if (!IsPlainFileName(weapon.SerialNumber))
                {
                    _Log.Warning($"Weapon image is skipped because the serial number is not a valid file name. {weapon.SerialNumber}");
                    continue;
                }

                // Compares the remote image with the cached copy; either equal result means the
                // cached file already matches, so no download is made.
                var result = await FileSyncer.CompareAsync(_BASE_URI + Resource.WEAPON_IMAGE + weapon.SerialNumber, AppInformation._weaponImageCacheDirectory, ".png").ConfigureAwait(false);

                if (result == FileSyncCompareResult.EqualContent || result == FileSyncCompareResult.EqualVersions)
                {
                    continue;
                }

                string url = _BASE_URI + Resource.WEAPON_IMAGE + weapon.SerialNumber;
                // Builds the target path by plain concatenation, for example serial "A123" gives
                // the image directory for the cache followed by "A123.png".
                string filename = Helper.GetImageDirectory(AppInformation._weaponImageCacheDirectory) + weapon.SerialNumber + $".png";

                try
                {
                    // A successful download moves on to the next weapon right away.
                    await FileSyncer.DownloadAsync(url, filename).ConfigureAwait(false);
                    _Log.Information($"Downloaded weapon image. {url} -> {filename}");
                    continue;
                }
                catch (Exception ex) when (ex is TaskCanceledException or AuthorizationException)
                {
                    string msg = ex is TaskCanceledException ? "Task was cancelled." : "Authorization was denied.";
                    _Log.Warning($"Cannot download file, because {msg}. {url} -> {filename}");
                    // Breaking ends image downloads for all remaining weapons in this run, while
                    // the record pass below still runs.
                    break;
                }
                catch (IOException)
                {
                    // When file is locked
                    string argFilename = Helper.GetImageDirectory(AppInformation._weaponImageCacheDirectory) + weapon.SerialNumber;

                    string localHash = ComputeSHA256OfFile(filename);
                    string tempHash = ComputeSHA256OfFile(argFilename + ".png");

                    if (localHash == tempHash)
                    {
                        // No change required
                        continue;
                    }

                    string fnNoExt = Path.GetFileNameWithoutExtension(argFilename);
                    // Writes the new image beside the locked file under a random suffix, using
                    // GetImageDirectory() with no argument. Random.Next(1000, 9999) yields 1000 to
                    // 9998, so serial "A123" might become "A123_v4821.png".
                    await FileSyncer.DownloadAsync(url, Path.Combine(Helper.GetImageDirectory(), fnNoExt + $"_v{Random.Shared.Next(1000, 9999)}" + ".png")).ConfigureAwait(false);
                    _Log.Information($"Downloaded weapon image. {url} -> {filename}");
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and the loop moves on to the next weapon.
                    _Log.Error($"Unknown exception while downloading file. {url} -> {filename}", ex);
                }
            }

            foreach (var w in _weapons)
            {
                // Weapon records are checked through the database's history service rather than
                // the setting service used for calibers and targets.
                if (await MainDatabase._historyService._weaponService.SaveIsNewerAsync(w))
                {
                    if (w.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(w);
                    }
                    else
                    {
                        // Weapons that are not removed are saved with SaveWeaponDeltaAsync, no
                        // matter how their image step ended.
                        _ = await MainDatabase.SaveWeaponDeltaAsync(w).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // CanteenItems

        List<CanteenItems> _canteenItems = [];

        if (!CanRequestServer())
        {
            var canteenItems = await _client.GetFromJsonAsync<List<CanteenItems>>(_BASE_URI + Resource.DELTA_CANTEEN_ITEMS).ConfigureAwait(false);
            if (canteenItems == null)
            {
                throw new Exception("CanteenItems response model is null.");
            }

            _canteenItems = [.. canteenItems];
        }

        if (_canteenItems.Count != 0)
        {
            // Canteen items are handed over as the list itself rather than a fresh copy.
            _ = await MainDatabase.SaveCanteeItemsListAsync(_canteenItems).ConfigureAwait(false);
        }

        // WeaponsHandoutHistory

        List<WeaponsHandoutHistory> _weaponsHandoutHistories = [];

        if (!CanRequestServer())
        {
            var weaponsHandoutHistories = await _client.GetFromJsonAsync<List<WeaponsHandoutHistory>>(_BASE_URI + Resource.DELTA_WEAPONS_HANDOUT_HISTORY).ConfigureAwait(false);
            if (weaponsHandoutHistories == null)
            {
                throw new Exception("WeaponsHandoutHistories response model is null.");
            }

            _weaponsHandoutHistories = [.. weaponsHandoutHistories];
        }

        if (_weaponsHandoutHistories.Count != 0)
        {
            foreach (var item in _weaponsHandoutHistories)
            {
                // Handout history follows the per-record pattern, with the database's history
                // service deciding each record.
                if (await MainDatabase._historyService._weaponHandoutHistoryService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveWeaponHandoutHistoryAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // IntroduceeRegisters

        List<IntroduceeRegister> _introduceeRegisters = [];

        if (!CanRequestServer())
        {
            // The introducee endpoint is built with GetFullUri, like the member endpoints, instead
            // of concatenating onto _BASE_URI.
            var introduceeRegisters = await _client.GetFromJsonAsync<List<IntroduceeRegister>>(AppInformation.GetFullUri(Resource.DELTA_INTRODUCEE)).ConfigureAwait(false);
            if (introduceeRegisters == null)
            {
                throw new Exception("Introducee response model is null.");
            }

            _introduceeRegisters = [.. introduceeRegisters];
        }

        if (_introduceeRegisters.Count != 0)
        {
            foreach (var item in _introduceeRegisters)
            {
                if (await MainDatabase._historyService._introduceeRegisterService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveIntroduceeRegisterAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // SYTAREX

        List<SytarexTypes> _sytarexTypes = [];

        if (!CanRequestServer())
        {
            var sytarexTypes = await _client.GetFromJsonAsync<List<SytarexTypes>>(_BASE_URI + Resource.DELTA_SYTAREX_TYPES).ConfigureAwait(false);
            if (sytarexTypes == null)
            {
                throw new Exception("SYTAREXTypes response model is null.");
            }

            _sytarexTypes = [.. sytarexTypes];
        }

        if (_sytarexTypes.Count != 0)
        {
            // Sytarex types are bulk-saved, while the cards and results below each go through
            // their own per-record history checks.
            _ = await MainDatabase._sytarexService._sytarexTypeService.SaveSytarexTypeListAsync([.. _sytarexTypes]).ConfigureAwait(false);
        }

        List<SytarexCards> _sytarexCards = [];

        if (!CanRequestServer())
        {
            var sytarexCards = await _client.GetFromJsonAsync<List<SytarexCards>>(_BASE_URI + Resource.DELTA_SYTAREX_CARDS).ConfigureAwait(false);
            if (sytarexCards == null)
            {
                throw new Exception("SytarexCards response model is null.");
            }

            _sytarexCards = [.. sytarexCards];
        }

        if (_sytarexCards.Count != 0)
        {
            foreach (var item in _sytarexCards)
            {
                if (await MainDatabase._sytarexService._sytarexCardService._historyService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        // SYTAREX cards are the only records here whose delete call passes true as the
                        // extra argument.
                        _ = await MainDatabase.DeleteAsync(item, true);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveSytarexCardAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // Sytarex results follow the same fetch, null check and per-record pattern as the cards
        // above.
        List<SytarexResults> _sytarexResults = [];

        if (!CanRequestServer())
        {
            var tempResults = await _client.GetFromJsonAsync<List<SytarexResults>>(_BASE_URI + Resource.DELTA_SYTAREX_RESULTS).ConfigureAwait(false);
            if (tempResults == null)
            {
                throw new Exception("SytarexResults response model is null.");
            }

            _sytarexResults = [.. tempResults];
        }

        if (_sytarexResults.Count != 0)
        {
            foreach (var item in _sytarexResults)
            {
                // The result service's history check decides whether the server copy replaces the
                // local one.
                if (await MainDatabase._sytarexService._sytarexResultService._historyService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        // Results are saved through the result service itself rather than through
                        // a MainDatabase method.
                        _ = await MainDatabase._sytarexService._sytarexResultService.SaveSytarexResultAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        // System settings, user settings

        List<Setting> _settings = [];

        // System settings are fetched last together with user settings, after every data section
        // has been applied.
        if (!CanRequestServer())
        {
            var settings = await _client.GetFromJsonAsync<List<Setting>>(_BASE_URI + Resource.DELTA_SETTINGS).ConfigureAwait(false);
            if (settings == null)
            {
                throw new Exception("Settings response model is null.");
            }

            _settings = [.. settings];
        }

        if (_settings.Count != 0)
        {
            foreach (var item in _settings)
            {
                // Settings are checked by the system settings service; only records it accepts are
                // deleted or saved.
                if (await MainDatabase._settingService._systemService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase.SaveSettingAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }

        List<UserSettings> _userSettings = [];

        if (!CanRequestServer())
        {
            var userSettings = await _client.GetFromJsonAsync<List<UserSettings>>(_BASE_URI + Resource.DELTA_USER_SETTINGS).ConfigureAwait(false);
            if (userSettings == null)
            {
                throw new Exception("UserSettings response model is null.");
            }

            _userSettings = [.. userSettings];
        }

        if (_userSettings.Count != 0)
        {
            foreach (var item in _userSettings)
            {
                // User settings use the user settings service both for the timestamp check and for
                // the save below.
                if (await MainDatabase._settingService._userService.SaveIsNewerAsync(item))
                {
                    if (item.IsRemoved == 1)
                    {
                        _ = await MainDatabase.DeleteAsync(item);
                    }
                    else
                    {
                        _ = await MainDatabase._settingService._userService.SaveUserSettingAsync(item).ConfigureAwait(false);
                    }
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }
    }

    /// <summary>
    /// Fetches members from the server and saves those that IsNewerAsync accepts. With deltaRequest
    /// true and a non-null change set it requests each member by Uuid; otherwise it pulls the whole
    /// member list in one request.
    /// </summary>
    private async Task RequestExistingMembersAsync(bool deltaRequest = false, IEnumerable<MemberChangedDateResponse>? changedMembers = null)
    {
        // Read before SendRequestAsync writes the new member sync time, so it holds the value from
        // the previous run.
        var datetime = SettingExtensions.GetSetting(Setting.LastChangedDatetimeMembersServerSync, MainDatabase, strict: true)?.Value;

        if (deltaRequest && changedMembers != null)
        {
            foreach (var item in changedMembers)
            {
                // One request per changed member, with the Uuid appended straight onto the member
                // resource; five changed members mean five requests.
                var user = await _client.GetFromJsonAsync<Member>(AppInformation.GetFullUri(Resource.DELTA_MEMBERS_JSON + item.Uuid));

                // A null body falls through to the same skip log as a record whose local copy is
                // newer.
                if (user != null && await MainDatabase._memberService.IsNewerAsync(user))
                {
                    // The delta path calls SaveMemberAsync without the second argument, while the
                    // full pull below passes true.
                    _ = await MainDatabase.SaveMemberAsync(user).ConfigureAwait(false);
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }
        else
        {
            var response = await _client.GetFromJsonAsync<List<Member>>(AppInformation.GetFullUri(Resource.DELTA_MEMBERS_JSON));

            if (response == null)
            {
                // A null member list returns quietly here, unlike the sections in
                // SendRequestAsync, which throw on a null response.
                return;
            }

            foreach (var _member in response)
            {
                if (await MainDatabase._memberService.IsNewerAsync(_member))
                {
                    // Each member of the full list is saved only when IsNewerAsync accepts it,
                    // with true as the second argument.
                    _ = await MainDatabase.SaveMemberAsync(_member, true).ConfigureAwait(false);
                }
                else
                {
                    _Log.Information("Record is skipped because the local timestamp is newer.");
                }
            }
        }
    }

    /// <summary>
    /// Decides whether a serial number can be used as a single file name inside the image cache
    /// directory.
    /// </summary>
    private static bool IsPlainFileName(string? name)
    {
        if (string.IsNullOrEmpty(name))
        {
            // Null and empty count as plain, so they pass the check.
            return true;
        }

        // Rejects "." and "..", the platform's invalid file name characters, and both directory
        // separators, so "A123" passes while "../A123" and "A/123" fail.
        return name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name.IndexOf(Path.DirectorySeparatorChar) < 0 && name.IndexOf(Path.AltDirectorySeparatorChar) < 0;
    }

    /// <summary>
    /// Fetches one member by Uuid and saves it without an IsNewerAsync check, unlike
    /// RequestExistingMembersAsync.
    /// </summary>
    private async Task RequestNewMemberAsync(string? uuid)
    {
        // A null or empty Uuid returns before any request is sent.
        if (string.IsNullOrEmpty(uuid))
        {
            return;
        }

        // Puts a '/' between the resource and the Uuid, unlike the delta member URL, which appends
        // the Uuid directly.
        var member = await _client.GetFromJsonAsync<Member>(_BASE_URI + Resource.NEW_MEMBER_JSON + '/' + uuid).ConfigureAwait(false);
        if (member != null)
        {
            // A null body is ignored without logging; otherwise the member is saved with true as
            // the second argument.
            _ = await MainDatabase.SaveMemberAsync(member, true).ConfigureAwait(false);
        }
    }
}
