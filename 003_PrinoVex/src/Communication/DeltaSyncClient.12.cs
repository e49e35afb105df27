/*
 * Synchronises 25 local tables with a server, one after another, choosing for each table between a
 * full download and a request for rows changed since a stored time. SyncWithTokenAsync sets the
 * authorization header, then DeltaSync fetches settings and walks the tables in a fixed order.
 * Each table block builds an optional Since query, sends it through either
 * SendGetWithNewerDataAsync or the base SendGetAsync, and keeps the answer in a class field; a few
 * tables are also written to the local database in a transaction. SendGetWithNewerDataAsync adds a
 * version header and a ChangedTime parameter read from the local database, then calls the base
 * class's generic SendGetAsync through reflection. A failure inside one table block falls back to
 * a full download of that table, while a failed fallback or any other error ends the sync with
 * false.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Context;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using PrinoVex.Shared.Functions;
using PrinoVex.Shared.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Linq;

namespace PrinoVex.Communication
{
    /// <summary>
    /// SyncClient with delta-update logic.
    ///
    /// FULL sync  → downloads the complete server snapshot for each table.
    /// DELTA sync → queries each table for rows changed since the last sync.
    ///              If the response body is empty the table is already up to date and is
    ///              skipped entirely.  If rows are returned they replace the local copy.
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Performs a full or delta sync, fetching a new token when none is given.
        /// </summary>
        protected virtual async Task<bool> SyncWithTokenAsync(string token, SyncProfile profile, bool full)
        {
            // A null or empty token means the caller has none, so a new one is obtained through
            // AuthSyncAndGetToken before any request is sent.
            if (string.IsNullOrEmpty(token))
            {
                token = await AuthSyncAndGetToken();
            }

            // The header is set before DeltaSync runs, so every settings and table request it
            // makes carries this token. A token passed in by the caller is used as it is and is
            // not refreshed.
            UpdateHeader(_authorization, token);
            // The result is DeltaSync's own: true only when every table block finished, and false
            // as soon as settings or a fallback download returned nothing or an unexpected
            // exception was caught.
            return await DeltaSync(profile, full);
        }

        /// <summary>
        /// Delta-aware sync logic. Each table call is wrapped in a try/catch so a
        /// failure on one table falls back to a full download of that table.
        /// </summary>
        private async Task<bool> DeltaSync(SyncProfile profile, bool full)
        {
            // This outer try catches anything the per-table catch blocks let through. That
            // includes exceptions thrown by the fallback downloads, which run inside those catch
            // blocks and so are not caught there.
            try
            {
                // Settings come first, and the full flag is passed on to them as well. If
                // SendGetSettings reports failure, no table is touched and the whole sync returns
                // false.
                if (!await SendGetSettings(profile, full)) { return false; }

                // --------------------------------------------------------
                // Member categories
                // --------------------------------------------------------
                try
                {
                    // Each table has its own timestamp on the profile, and a null value forces a
                    // full download of that table. This method only reads these timestamps and
                    // never writes them back.
                    DateTime? since      = profile.LastMemberCategoriesSync;
                    // Delta mode needs three things at once: rows already held in the field, a
                    // stored timestamp, and a caller that did not ask for a full sync. Example:
                    // with 12 member categories in memory, a stored time and full false, isDelta
                    // is true. With an empty field the same call downloads the whole table.
                    bool      isDelta    = _memberCategories.Any() && since is not null && !full;
                    // The timestamp is formatted with the round-trip "O" specifier, which keeps
                    // fractional seconds and the time kind. In full mode the endpoint stays empty
                    // and no Since parameter is sent.
                    string    endpoint   = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    // Delta requests go through SendGetWithNewerDataAsync, which adds the version
                    // header and ChangedTime. That helper returns null when building its headers
                    // fails, and null leaves the current list in place instead of reaching the
                    // catch below. Errors raised by the request itself still reach the catch.
                    List<MemberCategories>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<MemberCategories>, MemberCategories>(endpoint)
                        : await SendGetAsync<List<MemberCategories>>(endpoint);

                    // A null or empty body leaves the field untouched, which is how an up-to-date
                    // table is skipped. Any rows returned replace the whole in-memory list, so
                    // after a delta call the field holds only the returned rows.
                    if (response is not null && response.Count > 0)
                    {
                        // The field takes the response list reference itself; rows are not merged
                        // by Id with what was held before.
                        _memberCategories = response;
                    }
                }
                catch
                {
                    // Fallback: a plain GET for the whole table with no endpoint and no extra
                    // headers. A null result aborts the sync with false. An exception thrown here
                    // is handled by the outer catch, not locally.
                    if (await SendGetAsync<List<MemberCategories>>() is not { } r) { return false; }
                    // Unlike the try path, an empty list from the fallback is stored, which clears
                    // the field.
                    _memberCategories = r;
                }

                // --------------------------------------------------------
                // Targets
                // --------------------------------------------------------
                try
                {
                    // Targets use LastTargetsSync and the rows in _targets for the delta test; the
                    // steps match the member-category block above.
                    DateTime? since    = profile.LastTargetsSync;
                    bool      isDelta  = _targets.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    // The type argument pair tells SendGetWithNewerDataAsync which local table to
                    // read version and time from; Target selects the Target case in its switch.
                    List<Target>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Target>, Target>(endpoint)
                        : await SendGetAsync<List<Target>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _targets = response;
                    }
                }
                catch
                {
                    // A null full download of targets stops the sync here, so no later table is
                    // synchronised in that run.
                    if (await SendGetAsync<List<Target>>() is not { } r) { return false; }
                    _targets = r;
                }

                // --------------------------------------------------------
                // User roles
                // --------------------------------------------------------
                try
                {
                    // User roles are decided by LastUserRolesSync together with whether _userRoles
                    // already has rows.
                    DateTime? since    = profile.LastUserRolesSync;
                    bool      isDelta  = _userRoles.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<UserRoles>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<UserRoles>, UserRoles>(endpoint)
                        : await SendGetAsync<List<UserRoles>>(endpoint);

                    // As above, an empty delta answer keeps the roles already in memory.
                    if (response is not null && response.Count > 0)
                    {
                        _userRoles = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<UserRoles>>() is not { } r) { return false; }
                    _userRoles = r;
                }

                // --------------------------------------------------------
                // Weapon categories
                // --------------------------------------------------------
                try
                {
                    // The profile field is LastWeaponCategoriesSync, and the non-empty check is on
                    // _weaponCategory.
                    DateTime? since    = profile.LastWeaponCategoriesSync;
                    bool      isDelta  = _weaponCategory.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<WeaponCategory>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<WeaponCategory>, WeaponCategory>(endpoint)
                        : await SendGetAsync<List<WeaponCategory>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _weaponCategory = response;
                    }
                }
                catch
                {
                    // The fallback reads the full weapon-category list; null ends the sync with
                    // false.
                    if (await SendGetAsync<List<WeaponCategory>>() is not { } r) { return false; }
                    _weaponCategory = r;
                }

                // --------------------------------------------------------
                // Weapon types
                // --------------------------------------------------------
                try
                {
                    // Weapon types follow the same three-way test, with LastWeaponTypesSync and
                    // _weaponTypes.
                    DateTime? since    = profile.LastWeaponTypesSync;
                    bool      isDelta  = _weaponTypes.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<WeaponTypes>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<WeaponTypes>, WeaponTypes>(endpoint)
                        : await SendGetAsync<List<WeaponTypes>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _weaponTypes = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<WeaponTypes>>() is not { } r) { return false; }
                    _weaponTypes = r;
                }

                // --------------------------------------------------------
                // User tag types
                // --------------------------------------------------------
                try
                {
                    // User tag types are synchronised before user tags, which come in the next
                    // block.
                    DateTime? since    = profile.LastUserTagTypesSync;
                    bool      isDelta  = _userTagTypes.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<UserTagTypes>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<UserTagTypes>, UserTagTypes>(endpoint)
                        : await SendGetAsync<List<UserTagTypes>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _userTagTypes = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<UserTagTypes>>() is not { } r) { return false; }
                    _userTagTypes = r;
                }

                // --------------------------------------------------------
                // User tags
                // --------------------------------------------------------
                try
                {
                    // User tags use LastUserTagsSync; a missing timestamp or an empty _userTags
                    // list forces a full download.
                    DateTime? since    = profile.LastUserTagsSync;
                    bool      isDelta  = _userTags.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<UserTags>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<UserTags>, UserTags>(endpoint)
                        : await SendGetAsync<List<UserTags>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _userTags = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<UserTags>>() is not { } r) { return false; }
                    _userTags = r;
                }

                // --------------------------------------------------------
                // Weapons
                // --------------------------------------------------------
                try
                {
                    // Weapons use the same delta test, but both the try path and the fallback then
                    // pass photos to ApiService and save every weapon to the database.
                    DateTime? since    = profile.LastWeaponsSync;
                    bool      isDelta  = _weapons.Any()  && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<Weapons>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Weapons>, Weapons>(endpoint)
                        : await SendGetAsync<List<Weapons>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        // The returned rows become _weapons before the photo pass, so the loop
                        // below walks exactly what the server sent. In delta mode only those rows
                        // are processed and saved.
                        _weapons = response;

                        // Collects each weapon, either as received or as returned by the photo
                        // save, in the same order as _weapons.
                        List<Weapons>? updatedWeapons = [];

                        foreach (var weapon in _weapons)
                        {
                            Weapons? updatedWeapon = weapon;
                            // A photo is handled only when the weapon names one and
                            // WeaponPhotoStorage has a file name for its Id. The && order matters:
                            // photoFileName is only assigned when TryGetPhotoFileName is reached
                            // and succeeds, and it is used below.
                            if (!string.IsNullOrWhiteSpace(weapon.Photo) && WeaponPhotoStorage.TryGetPhotoFileName(weapon.Id, out string photoFileName))
                            {
                                // A null stream means no photo data could be opened, and the
                                // weapon is kept as received.
                                FileStream? photoStream = await WeaponPhotoStorage.OpenPhotoDataAsync(weapon.Id);
                                if (photoStream is not null)
                                {
                                    // The weapon object returned by ApiService.SaveWeaponPhoto
                                    // takes the place of the original in the list, so whatever it
                                    // carries is what gets saved to the database below.
                                    updatedWeapon = await ApiService.SaveWeaponPhoto(weapon, photoStream, photoFileName);
                                }
                            }

                            updatedWeapons.Add(updatedWeapon);
                        }
                        // The field is replaced only after the loop above has finished walking it.
                        _weapons = new(updatedWeapons);

                        // All weapon rows are saved inside one database transaction. An exception
                        // before Commit leaves this block and sends control to the catch below,
                        // which downloads, processes and saves the full table.
                        using var transaction = _database.BeginTransaction();
                        foreach (Weapons rec in _weapons)
                        {
                            // Rows are saved one at a time through SaveWeapons. In this method
                            // only weapons, handout history, wallet transaction history, sales
                            // data history and attendance history are written to _database; the
                            // other tables are kept only in their fields.
                            _database.SaveWeapons(rec);
                        }
                        transaction.Commit();  
                    }
                }
                catch
                {
                    // A failure anywhere in the weapons try block, including the photo pass or the
                    // database save, lands here and downloads every weapon.
                    if (await SendGetAsync<List<Weapons>>() is not { } r) { return false; }
                    _weapons = r;

                    // The weapons fallback also treats an empty full download as a failure and
                    // ends the sync with false. For the other tables an empty list is simply
                    // stored.
                    if (_weapons.Count == 0)
                    {
                        return false;
                    }

                    // The same photo pass as the try path, now run over the full table. An
                    // exception here goes to the outer handler, which ends the sync.
                    List<Weapons>? updatedWeapons = [];

                    foreach (var weapon in _weapons)
                    {
                        Weapons? updatedWeapon = weapon;
                        if (!string.IsNullOrWhiteSpace(weapon.Photo) && WeaponPhotoStorage.TryGetPhotoFileName(weapon.Id, out string photoFileName))
                        {
                            FileStream? photoStream = await WeaponPhotoStorage.OpenPhotoDataAsync(weapon.Id);
                            if (photoStream is not null)
                            {
                                updatedWeapon = await ApiService.SaveWeaponPhoto(weapon, photoStream, photoFileName);
                            }
                        }

                        updatedWeapons.Add(updatedWeapon);
                    }
                    // Replaced after the loop, as in the try path.
                    _weapons = new(updatedWeapons);
                    
                    // The full table is saved in one transaction; an exception before Commit
                    // reaches the outer catch.
                    using var transaction = _database.BeginTransaction();
                    foreach (Weapons rec in _weapons)
                    {
                        _database.SaveWeapons(rec);
                    }
                    transaction.Commit();
                }

                // --------------------------------------------------------
                // Canteen items 
                // --------------------------------------------------------
                try
                {
                    // Canteen items use LastCanteenItemsSync and _canteenItems; they are kept only
                    // in memory here.
                    DateTime? since    = profile.LastCanteenItemsSync;
                    bool      isDelta  = _canteenItems.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<CanteenItems>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<CanteenItems>, CanteenItems>(endpoint)
                        : await SendGetAsync<List<CanteenItems>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _canteenItems = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<CanteenItems>>() is not { } r) { return false; }
                    _canteenItems = r;
                }

                // --------------------------------------------------------
                // Weapons-handout history
                // --------------------------------------------------------
                try
                {
                    // Handout history uses LastWeaponsHandoutHistorySync and the rows already in
                    // _weaponsHandOutHistory.
                    DateTime? since    = profile.LastWeaponsHandoutHistorySync;
                    bool      isDelta  = _weaponsHandOutHistory.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<WeaponsHandoutHistory>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<WeaponsHandoutHistory>, WeaponsHandoutHistory>(endpoint)
                        : await SendGetAsync<List<WeaponsHandoutHistory>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _weaponsHandOutHistory = response;
                        // Only the rows just received are saved. In delta mode that means only the
                        // changed rows are passed to SaveWeaponsHandoutHistory, inside one
                        // transaction.
                        using var transaction = _database.BeginTransaction();
                        foreach (WeaponsHandoutHistory rec in _weaponsHandOutHistory)
                        {
                            _database.SaveWeaponsHandoutHistory(rec);
                        }
                        transaction.Commit();
                    }
                }
                catch
                {
                    // The fallback downloads the complete handout history and, unlike the try
                    // path, saves it even when the list is empty.
                    if (await SendGetAsync<List<WeaponsHandoutHistory>>() is not { } r) { return false; }
                    _weaponsHandOutHistory = r;
                    // Saving runs inside the catch, so an exception here skips the local handlers
                    // and ends the sync through the outer catch.
                    using var transaction = _database.BeginTransaction();
                    foreach (WeaponsHandoutHistory rec in _weaponsHandOutHistory)
                    {
                        _database.SaveWeaponsHandoutHistory(rec);
                    }
                    transaction.Commit();
                }

                // --------------------------------------------------------
                // Introducees
                // --------------------------------------------------------
                try
                {
                    // Introducees are kept in memory only; the delta test uses LastIntroduceesSync
                    // and _introducees.
                    DateTime? since    = profile.LastIntroduceesSync;
                    bool      isDelta  = _introducees.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<IntroduceeRegister>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<IntroduceeRegister>, IntroduceeRegister>(endpoint)
                        : await SendGetAsync<List<IntroduceeRegister>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _introducees = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<IntroduceeRegister>>() is not { } r) { return false; }
                    _introducees = r;
                }

                // --------------------------------------------------------
                // SYTAREX types
                // --------------------------------------------------------
                try
                {
                    // The three SYTAREX tables that follow each have their own profile timestamp
                    // and field, and each is decided for delta on its own.
                    DateTime? since    = profile.LastSytarexTypesSync;
                    bool      isDelta  = _sytarexType.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<SytarexTypes>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<SytarexTypes>, SytarexTypes>(endpoint)
                        : await SendGetAsync<List<SytarexTypes>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _sytarexType = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<SytarexTypes>>() is not { } r) { return false; }
                    _sytarexType = r;
                }

                // --------------------------------------------------------
                // SYTAREX cards
                // --------------------------------------------------------
                try
                {
                    // Cards are decided by LastSytarexCardsSync and _sytarexCard, independently of
                    // the types block above.
                    DateTime? since    = profile.LastSytarexCardsSync;
                    bool      isDelta  = _sytarexCard.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<SytarexCards>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<SytarexCards>, SytarexCards>(endpoint)
                        : await SendGetAsync<List<SytarexCards>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _sytarexCard = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<SytarexCards>>() is not { } r) { return false; }
                    _sytarexCard = r;
                }

                // --------------------------------------------------------
                // SYTAREX results
                // --------------------------------------------------------
                try
                {
                    // Results use LastSytarexResultsSync and _sytarexResult.
                    DateTime? since    = profile.LastSytarexResultsSync;
                    bool      isDelta  = _sytarexResult.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<SytarexResults>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<SytarexResults>, SytarexResults>(endpoint)
                        : await SendGetAsync<List<SytarexResults>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _sytarexResult = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<SytarexResults>>() is not { } r) { return false; }
                    _sytarexResult = r;
                }

                // --------------------------------------------------------
                // Settings
                // --------------------------------------------------------
                try
                {
                    // This Setting table is separate from the SendGetSettings call at the start;
                    // it has its own timestamp, LastSettingsSync, and its own field.
                    DateTime? since    = profile.LastSettingsSync;
                    bool      isDelta  = _setting.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<Setting>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Setting>, Setting>(endpoint)
                        : await SendGetAsync<List<Setting>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _setting = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<Setting>>() is not { } r) { return false; }
                    _setting = r;
                }

                // --------------------------------------------------------
                // User settings
                // --------------------------------------------------------
                try
                {
                    // User settings use LastUserSettingsSync and _userSetting.
                    DateTime? since    = profile.LastUserSettingsSync;
                    bool      isDelta  = _userSetting.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<UserSettings>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<UserSettings>, UserSettings>(endpoint)
                        : await SendGetAsync<List<UserSettings>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _userSetting = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<UserSettings>>() is not { } r) { return false; }
                    _userSetting = r;
                }

                // --------------------------------------------------------
                // Calibers
                // --------------------------------------------------------
                try
                {
                    // Calibers use LastCalibersSync and _calibers; caliber types follow in the
                    // next block.
                    DateTime? since    = profile.LastCalibersSync;
                    bool      isDelta  = _calibers.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<Caliber>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Caliber>, Caliber>(endpoint)
                        : await SendGetAsync<List<Caliber>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _calibers = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<Caliber>>() is not { } r) { return false; }
                    _calibers = r;
                }

                // --------------------------------------------------------
                // Caliber types
                // --------------------------------------------------------
                try
                {
                    // Caliber types use LastCaliberTypesSync and _caliberTypes.
                    DateTime? since    = profile.LastCaliberTypesSync;
                    bool      isDelta  = _caliberTypes.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<CaliberTypes>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<CaliberTypes>, CaliberTypes>(endpoint)
                        : await SendGetAsync<List<CaliberTypes>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _caliberTypes = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<CaliberTypes>>() is not { } r) { return false; }
                    _caliberTypes = r;
                }

                // --------------------------------------------------------
                // Ammunition categories
                // --------------------------------------------------------
                try
                {
                    // Ammunition categories are synchronised before ammunition, using
                    // LastAmmunitionCategoriesSync.
                    DateTime? since    = profile.LastAmmunitionCategoriesSync;
                    bool      isDelta  = _ammunitionCategories.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<AmmunitionCategories>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<AmmunitionCategories>, AmmunitionCategories>(endpoint)
                        : await SendGetAsync<List<AmmunitionCategories>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _ammunitionCategories = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<AmmunitionCategories>>() is not { } r) { return false; }
                    _ammunitionCategories = r;
                }

                // --------------------------------------------------------
                // Ammunition
                // --------------------------------------------------------
                try
                {
                    // Ammunition uses LastAmmunitionSync and _ammunition and is kept in memory
                    // only.
                    DateTime? since    = profile.LastAmmunitionSync;
                    bool      isDelta  = _ammunition.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<Ammunition>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Ammunition>, Ammunition>(endpoint)
                        : await SendGetAsync<List<Ammunition>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _ammunition = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<Ammunition>>() is not { } r) { return false; }
                    _ammunition = r;
                }

                // --------------------------------------------------------
                // Wallet transaction history
                // --------------------------------------------------------
                try
                {
                    // Wallet transaction history uses LastWalletTransactionHistorySync and is one
                    // of the tables also written to the database.
                    DateTime? since    = profile.LastWalletTransactionHistorySync;
                    bool      isDelta  = _walletTransactionHistory.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<WalletTransactionHistory>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<WalletTransactionHistory>, WalletTransactionHistory>(endpoint)
                        : await SendGetAsync<List<WalletTransactionHistory>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _walletTransactionHistory = response;
                        // The received rows are saved through SaveWalletTransactionHistory inside
                        // one transaction. An exception before Commit sends control to the catch
                        // below, which saves the full table.
                        using var transaction = _database.BeginTransaction();
                        foreach (WalletTransactionHistory rec in _walletTransactionHistory)
                        {
                            _database.SaveWalletTransactionHistory(rec);
                        }
                        transaction.Commit(); 
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<WalletTransactionHistory>>() is not { } r) { return false; }
                    _walletTransactionHistory = r;
                    // The full history is saved even when it is empty; an exception here ends the
                    // sync through the outer catch.
                    using var transaction = _database.BeginTransaction();
                    foreach (WalletTransactionHistory rec in _walletTransactionHistory)
                    {
                        _database.SaveWalletTransactionHistory(rec);
                    }
                    transaction.Commit();
                }

                // --------------------------------------------------------
                // Sales data history
                // --------------------------------------------------------
                try
                {
                    // Sales data history uses LastSalesDataHistorySync and _salesDataHistory.
                    DateTime? since    = profile.LastSalesDataHistorySync;
                    bool      isDelta  = _salesDataHistory.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<SalesDataHistory>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<SalesDataHistory>, SalesDataHistory>(endpoint)
                        : await SendGetAsync<List<SalesDataHistory>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _salesDataHistory = response;

                        // The rows just received are saved through SaveSalesDataHistory in a
                        // single transaction.
                        using var transaction = _database.BeginTransaction();

                        foreach (SalesDataHistory rec in _salesDataHistory)
                        {
                            _database.SaveSalesDataHistory(rec);
                        }

                        transaction.Commit();
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<SalesDataHistory>>() is not { } r) { return false; }
                    _salesDataHistory = r;

                    // The fallback saves the complete downloaded history in its own transaction.
                    using var transaction = _database.BeginTransaction();

                    foreach (SalesDataHistory rec in _salesDataHistory)
                    {
                        _database.SaveSalesDataHistory(rec);
                    }

                    transaction.Commit();
                }

                // --------------------------------------------------------
                // Attendance history
                // --------------------------------------------------------
                try
                {
                    // Attendance history uses LastAttendanceHistorySync and _attendanceHistory.
                    DateTime? since    = profile.LastAttendanceHistorySync;
                    bool      isDelta  = _attendanceHistory.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<AttendanceHistory>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<AttendanceHistory>, AttendanceHistory>(endpoint)
                        : await SendGetAsync<List<AttendanceHistory>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _attendanceHistory = response;

                        // The received attendance history rows are saved in a single transaction,
                        // the same way as the tables above.
                        using var transaction = _database.BeginTransaction();

                        foreach (AttendanceHistory rec in _attendanceHistory)
                        {
                            _database.SaveAttendanceHistory(rec);
                        }

                        transaction.Commit();
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<AttendanceHistory>>() is not { } r) { return false; }
                    _attendanceHistory = r;

                    // The full attendance history is saved here; an exception goes to the outer
                    // handler.
                    using var transaction = _database.BeginTransaction();

                    foreach (AttendanceHistory rec in _attendanceHistory)
                    {
                        _database.SaveAttendanceHistory(rec);
                    }

                    transaction.Commit();
                }

                // --------------------------------------------------------
                // Attendance status types
                // --------------------------------------------------------
                try
                {
                    // Attendance status types use LastAttendanceStatusTypeSync and are kept in
                    // memory only.
                    DateTime? since    = profile.LastAttendanceStatusTypeSync;
                    bool      isDelta  = _attendanceStatusType.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<AttendanceStatusType>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<AttendanceStatusType>, AttendanceStatusType>(endpoint)
                        : await SendGetAsync<List<AttendanceStatusType>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _attendanceStatusType = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<AttendanceStatusType>>() is not { } r) { return false; }
                    _attendanceStatusType = r;
                }

                // --------------------------------------------------------
                // Attendances
                // --------------------------------------------------------
                try
                {
                    // Attendances are the last table and use LastAttendancesSync and _attendance.
                    DateTime? since    = profile.LastAttendancesSync;
                    bool      isDelta  = _attendance.Any() && since is not null && !full;
                    string    endpoint = isDelta ? $"{SharedFunctions.QueryString(0, "Since", $"{since:O}")}" : "";

                    List<Attendance>? response = isDelta
                        ? await SendGetWithNewerDataAsync<List<Attendance>, Attendance>(endpoint)
                        : await SendGetAsync<List<Attendance>>(endpoint);

                    if (response is not null && response.Count > 0)
                    {
                        _attendance = response;
                    }
                }
                catch
                {
                    if (await SendGetAsync<List<Attendance>>() is not { } r) { return false; }
                    _attendance = r;
                }

                // Reached only when no block returned false. Tables that were already up to date
                // and tables that fell back to a full download count the same.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception that escaped the per-table handlers is logged through the logger
                // from ApiService and written to a text file.
                var logger = ApiService.GetLogger<DeltaSyncClient>();
                logger.LogError(ex,
                    "DeltaSyncClient.DeltaSync unexpected failure.");
                // The time in the file name uses underscores rather than colons, because file
                // names on Windows cannot contain colons.
                SharedFunctions.SaveExportToTxtFile(
                       path: Constants.SyncErrorFilePath + $"DeltaSync\\", fileName: $"DeltaSync\\SyncError-{DateTime.Now:yyyy-MM-dd HH_mm_ss}.txt",
                       text: $"DeltaSyncClient.DeltaSync unexpected failure.",
                       ex: ex);
                // A logged failure ends the sync with false. Fields already updated by earlier
                // blocks keep their new values.
                return false;
            }
        }

        /// <summary>
        /// Sends a GET including the entity version header and the last
        /// change time of the local table.
        /// </summary>
        private async Task<T?> SendGetWithNewerDataAsync<T, TE>(string endpoint)
        {
            // Shared request headers are prepared first. The table-specific header is collected
            // below and handed to SendGetAsync separately.
            await SetHttpHeader();

            // Both values stay empty when TE matches no case below, and they are then sent empty.
            string eTagDataVersion = "";
            string timeStamp = "";
            // Extra headers for this single request only, passed to the base SendGetAsync along
            // with the endpoint.
            List<(string header, string value)> headers = [];

            try
            {
                // TE picks the local table by its simple type name, and T is the response type; in
                // every call in this class T is List<TE>. The ChangedTime sent comes from the
                // database's GetLastSync, which is a different value from the profile timestamp
                // used for Since.
                switch (typeof(TE).Name)
                {
                    case nameof(Target):
                        // Each case reads the stored version for its table, sent below as the
                        // entity version header.
                        eTagDataVersion = _database.GetVersion<Target>();
                        // GetLastSync is formatted with "O", the same round-trip format used for
                        // the Since value.
                        timeStamp = _database.GetLastSync<Target>().ToString("O");
                        break;
                    case nameof(MemberCategories):
                        eTagDataVersion = _database.GetVersion<MemberCategories>();
                        timeStamp = _database.GetLastSync<MemberCategories>().ToString("O");
                        break;

                    case nameof(UserRoles):
                        eTagDataVersion = _database.GetVersion<UserRoles>();
                        timeStamp = _database.GetLastSync<UserRoles>().ToString("O");
                        break;
                    case nameof(WeaponCategory):
                        eTagDataVersion = _database.GetVersion<WeaponCategory>();
                        timeStamp = _database.GetLastSync<WeaponCategory>().ToString("O");
                        break;
                    case nameof(WeaponTypes):
                        eTagDataVersion = _database.GetVersion<WeaponTypes>();
                        timeStamp = _database.GetLastSync<WeaponTypes>().ToString("O");
                        break;
                    case nameof(UserTagTypes):
                        eTagDataVersion = _database.GetVersion<UserTagTypes>();
                        timeStamp = _database.GetLastSync<UserTagTypes>().ToString("O");
                        break;
                    case nameof(UserTags):
                        eTagDataVersion = _database.GetVersion<UserTags>();
                        timeStamp = _database.GetLastSync<UserTags>().ToString("O");
                        break;
                    case nameof(Weapons):
                        eTagDataVersion = _database.GetVersion<Weapons>();
                        timeStamp = _database.GetLastSync<Weapons>().ToString("O");
                        break;
                    case nameof(CanteenItems):
                        eTagDataVersion = _database.GetVersion<CanteenItems>();
                        timeStamp = _database.GetLastSync<CanteenItems>().ToString("O");
                        break;
                    case nameof(WeaponsHandoutHistory):
                        eTagDataVersion = _database.GetVersion<WeaponsHandoutHistory>();
                        timeStamp = _database.GetLastSync<WeaponsHandoutHistory>().ToString("O");
                        break;
                    case nameof(IntroduceeRegister):
                        eTagDataVersion = _database.GetVersion<IntroduceeRegister>();
                        timeStamp = _database.GetLastSync<IntroduceeRegister>().ToString("O");
                        break;
                    case nameof(SytarexTypes):
                        eTagDataVersion = _database.GetVersion<SytarexTypes>();
                        timeStamp = _database.GetLastSync<SytarexTypes>().ToString("O");
                        break;
                    case nameof(SytarexCards):
                        eTagDataVersion = _database.GetVersion<SytarexCards>();
                        timeStamp = _database.GetLastSync<SytarexCards>().ToString("O");
                        break;
                    case nameof(SytarexResults):
                        eTagDataVersion = _database.GetVersion<SytarexResults>();
                        timeStamp = _database.GetLastSync<SytarexResults>().ToString("O");
                        break;
                    case nameof(Setting):
                        eTagDataVersion = _database.GetVersion<Setting>();
                        timeStamp = _database.GetLastSync<Setting>().ToString("O");
                        break;
                    case nameof(UserSettings):
                        eTagDataVersion = _database.GetVersion<UserSettings>();
                        timeStamp = _database.GetLastSync<UserSettings>().ToString("O");
                        break;
                    case nameof(Caliber):
                        eTagDataVersion = _database.GetVersion<Caliber>();
                        timeStamp = _database.GetLastSync<Caliber>().ToString("O");
                        break;
                    case nameof(CaliberTypes):
                        eTagDataVersion = _database.GetVersion<CaliberTypes>();
                        timeStamp = _database.GetLastSync<CaliberTypes>().ToString("O");
                        break;
                    case nameof(AmmunitionCategories):
                        eTagDataVersion = _database.GetVersion<AmmunitionCategories>();
                        timeStamp = _database.GetLastSync<AmmunitionCategories>().ToString("O");
                        break;
                    case nameof(Ammunition):
                        eTagDataVersion = _database.GetVersion<Ammunition>();
                        timeStamp = _database.GetLastSync<Ammunition>().ToString("O");
                        break;
                    case nameof(WalletTransactionHistory):
                        eTagDataVersion = _database.GetVersion<WalletTransactionHistory>();
                        timeStamp = _database.GetLastSync<WalletTransactionHistory>().ToString("O");
                        break;
                    case nameof(SalesDataHistory):
                        eTagDataVersion = _database.GetVersion<SalesDataHistory>();
                        timeStamp = _database.GetLastSync<SalesDataHistory>().ToString("O");
                        break;
                    case nameof(AttendanceHistory):
                        eTagDataVersion = _database.GetVersion<AttendanceHistory>();
                        timeStamp = _database.GetLastSync<AttendanceHistory>().ToString("O");
                        break;
                    case nameof(AttendanceStatusType):
                        eTagDataVersion = _database.GetVersion<AttendanceStatusType>();
                        timeStamp = _database.GetLastSync<AttendanceStatusType>().ToString("O");
                        break;
                    case nameof(Attendance):
                        eTagDataVersion = _database.GetVersion<Attendance>();
                        timeStamp = _database.GetLastSync<Attendance>().ToString("O");
                        break;
                    // Any other TE falls through with empty values, and the request is still sent.
                    default:
                        break;
                }
                (string header, string value) header = (_syncEntityVersionHeader, eTagDataVersion);
                // The version header is added even when its value is empty, so every delta request
                // carries exactly one extra header.
                headers.Add(header);

                // In this class a non-blank endpoint comes from QueryString with the Since value,
                // and ChangedTime is appended to it with '&'. A blank endpoint gets ChangedTime
                // through QueryString instead, with the same first argument 0.
                if (!string.IsNullOrWhiteSpace(endpoint))
                {
                    endpoint += $"&ChangedTime={timeStamp}";
                }
                    
                else
                {
                    endpoint += $"{SharedFunctions.QueryString(0, "ChangedTime", timeStamp)}";
                }
            }
            catch (Exception ex)
            {
                // Only errors from reading the database or building the endpoint land here. The
                // method returns default, null for these list types, which DeltaSync treats like
                // an empty answer, so it keeps its current list.
                var logger = ApiService.GetLogger<DeltaSyncClient>();
                logger.LogError(ex,
                    "DeltaSyncClient.SendGetWithNewerDataAsync unexpected failure.");
                // Both the path and the file name include typeof(T), so failures for different
                // response types are written apart from one another.
                SharedFunctions.SaveExportToTxtFile(
                       path: Constants.SyncErrorFilePath + $"SendGetWithNewerDataAsync\\{typeof(T)}", fileName: $"SendGetWithNewerDataAsync\\{typeof(T)}\\SyncError-{DateTime.Now:yyyy-MM-dd HH_mm_ss}.txt",
                       text: $"DeltaSyncClient.SendGetWithNewerDataAsync unexpected failure.",
                       ex: ex);

                // No request is sent after such an error.
                return default;
            }


            {
                // The base SendGetAsync that accepts a header list is reached through reflection
                // rather than called directly.
                Type tSendGet = typeof(SyncClient);
                // The flags ask for static methods, public and non-public, without Instance, so
                // only a static SendGetAsync can be matched.
                var methods = tSendGet.GetMethods(
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.Static |
                    System.Reflection.BindingFlags.NonPublic);
                // The first generic method named SendGetAsync wins, so the order GetMethods
                // returns decides between several matches. If none is found, the null-forgiving
                // access below throws.
                var method = methods.FirstOrDefault(method => method.Name == "SendGetAsync" && method.IsGenericMethod);
                // The method is closed over T, the whole response type such as List<Target>.
                var methodTyped = method!.MakeGenericMethod(typeof(T));
                // The method is invoked with the header list and the endpoint as its two
                // arguments, and the awaited task yields the parsed response. Exceptions here are
                // not caught in this method; they reach the per-table catch in DeltaSync, which
                // then downloads the full table.
                return await (Task<T?>)methodTyped.Invoke(this, new object[] { headers, endpoint })!;
            }
        }
    }
}
