/*
 * Wraps the server's sync and data endpoints for the app. Most public methods build a relative
 * route and hand it, with any body, to the inherited SendGetAsync or SendPostAsync, then return
 * their ClientResult unchanged. Reads fall into two groups: date-based polling of what changed,
 * and batch fetches by Guid or DateSet criteria under the dataallocationhistory routes. Saves for
 * attendance, weapons, handouts and member photos first rewrite the outgoing object from the local
 * Database, clearing some ids and filling others from stored records found by key, so the caller's
 * instance is mutated before it is sent.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.ListView.NotifyCollection;
using System.Net.Http.Json;
using Windows.Media.MediaProperties;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Combines SyncClient's request helpers with the IClient contract; all local lookups below go
    /// through Database.
    /// </summary>
    internal class DeltaSyncClient(LocalDatabase database) : SyncClient, IClient
    {
        /// <summary>
        /// The "O" round-trip format contains colons, a fractional second and possibly a '+'
        /// offset. Escaping keeps these intact in the query string, where an unescaped '+' would
        /// usually be read back as a space.
        /// </summary>
        public async Task<ClientResult<List<SyncRecord>?>> GetSyncRecordsAsync(DateTime fromDate)
        {
            return await base.SendGetAsync<List<SyncRecord>>($"sync?fromDate={Uri.EscapeDataString(fromDate.ToString("O"))}");
        }

        /// <summary>
        /// Polls for changes since fromDate, and the server answers with a string-to-DateTime
        /// dictionary. The "O" format is applied through the interpolation specifier, and the text
        /// is inserted as is.
        /// </summary>
        public async Task<ClientResult<Dictionary<string, DateTime>?>> GetPollSyncRecordsAsync(DateTime fromDate)
        {
            return await SendGetAsync<Dictionary<string, DateTime>>($"pollsync?fromDate={fromDate:O}");
        }

        /// <summary>
        /// Sends one attendance entry after replacing its upload, activity and member ids with
        /// those of the locally stored attendance that has the same Key.
        /// </summary>
        public async Task<ClientResult<Attendance?>> SaveAttendanceEntry(Attendance? attendance)
        {
            // A null entry is answered locally with an error result, and no request is made.
            if (attendance is null)
            {
                return ClientResult<Attendance?>.Error("Deze aanwezigheid is niet opgeslagen want hij is null");
            }

            // These are cleared first so that ids set by the caller never reach the server. If no
            // stored record is found below, the entry goes out with all three ids empty.
            attendance.UploadId = Guid.Empty;
            attendance.ActivityId = Guid.Empty;
            attendance.MemberId = Guid.Empty;

            // When a stored record with this Key exists, its ids replace the cleared ones.
            var response = await Database.GetAttendanceItem(attendance.Key);
            if (response != null)
            {
                attendance.UploadId = response.UploadId;
                attendance.ActivityId = response.ActivityId;
                attendance.MemberId = response.MemberId;
            }

            return await SendPostAsync<Attendance>("synchronization/save-attendance-entry", attendance);
        }

        public async Task<ClientResult<SaveDataResponse>> SaveConformationRead(NoticeViewedHistory item)
        {
            return await SendPostAsync<SaveDataResponse>("notice/save/notice-is-confirmed-read", item);
        }

        public async Task<ClientResult<bool>> CreateExportTriggeringsignal()
        {
            
           // The request body is just the literal value true.
           return await SendPostAsync<bool>("connection/create-exportsignal", true);
        }

        public async Task<ClientResult<MemberChangedDateResponse>> GetMemberChangedDateResponse(List<MemberChangedDate>? searchCriteria)
        {
            return await SendPostAsync<MemberChangedDateResponse?>($"synchronization/date-is-changed", searchCriteria);
        }
        /// <summary>
        /// The DateSet list is handed to SendPostAsync unchanged, even when it is null.
        /// </summary>
        public async Task<ClientResult<IsNewerRecordResponse>> GetIsNewerRecordAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<IsNewerRecordResponse>($"synchronization/data-is-newer", searchCriteria);
        }

        /// <summary>
        /// Fills the reference ids on the weapon from local data, then posts it and reports upload
        /// progress through progress.
        /// </summary>
        public async Task<ClientResult<SaveWeaponResponse>> SaveWeaponAsync(Weapons? weapon, IProgress<double?> progress)
        {
            await RefreshWeaponIds(weapon);
            // Photos are left out of the body, so the save carries only weapon data. The caller's
            // object keeps this null afterwards, because it is the same instance.
            weapon.Photos = null;
            return await SendPostAsync<SaveWeaponResponse>("weapon/save", weapon, ContentType.Json, progress);
        }

        /// <summary>
        /// Saves a handout record. When the record carries at least one photo and the server
        /// returns the saved entity, a second post follows for the first photo only.
        /// </summary>
        public async Task<ClientResult<SaveWeaponHandoutHistoryResponse>> SaveWeaponTransaction(WeaponsHandoutHistory? weaponHandoutHistory, IProgress<double?> progress)
        {
            await RefreshWeaponHandoutHistory(weaponHandoutHistory);

            var result = await SendPostAsync<SaveWeaponHandoutHistoryResponse>("weaponhandouthistory/save", weaponHandoutHistory, ContentType.Json, progress);
            // The photo post uses result.Entity rather than the argument, which ties it to the
            // record as the server returned it. Its outcome is not checked, and the method always
            // returns the save result.
            if (weaponHandoutHistory != null && weaponHandoutHistory.Photos is { Count: > 0 } && result?.Entity != null)
            {
                await SendWeaponHandoutHistoryKnowledgeCardPhoto(result.Entity, weaponHandoutHistory.Photos[0]);
            }

            return result;
        }

        /// <summary>
        /// Compacts one photo and posts it as a one-element array. The bool that comes back is
        /// discarded by the caller above.
        /// </summary>
        private async Task SendWeaponHandoutHistoryKnowledgeCardPhoto(WeaponsHandoutHistory weaponHandoutHistory,
            Photos photo)
        {
            var photoCompact = PhotosCompacted.Create(photo);

            await SendPostAsync<bool>("weaponhandouthistory/save/picture", new[] {photoCompact}, ContentType.Json);
        }

        /// <summary>
        /// Only builds a URL and makes no request. BaseUrl must end with a slash, because "api/" is
        /// appended directly to it.
        /// </summary>
        public string GetProfilePictureDownloadUrl(Guid memberId)
        {
            return $"{BaseUrl}api/member/profilepicture/{memberId}/download";
        }

        /// <summary>
        /// Looks up the category, caliber, caliber type and weapon type by their local keys and
        /// copies each stored record's Id onto the weapon. A lookup that finds nothing leaves that
        /// Id null, and a null weapon is left untouched.
        /// </summary>
        private async Task RefreshWeaponIds(Weapons? weapon)
        {
            if (weapon == null)
            {
                return;
            }
            var weaponCategory = await Database.GetWeaponCategoryAsync(weapon.WeaponCategoryKey);
            var caliber = await Database.GetCaliberAsync(weapon.CaliberKey);
            var caliberType = await Database.GetCaliberTypeAsync(weapon.CaliberTypeKey);
            var weaponType = await Database.GetWeaponTypeAsync(weapon.WeaponTypeKey);

            // UploadId is cleared on every save.
            weapon.UploadId = Guid.Empty;
            weapon.WeaponCategoryId = weaponCategory?.Id;
            weapon.CaliberId = caliber?.Id;
            weapon.CaliberTypeId = caliberType?.Id;
            weapon.WeaponTypeId = weaponType?.Id;
        }
        /// <summary>
        /// Resolves ids the same way as RefreshWeaponIds, except that the keys come from the stored
        /// weapon found by WeaponUniqueId rather than from the handout itself. That weapon's Id
        /// also becomes WeaponId.
        /// </summary>
        private async Task RefreshWeaponHandoutHistory(WeaponsHandoutHistory? weaponHandoutHistory)
        {
            if (weaponHandoutHistory == null)
            {
                return;
            }
            var weapon = await Database.GetWeaponOnUniqueIdAsync(weaponHandoutHistory.WeaponUniqueId);
            var weaponCategory = await Database.GetWeaponCategoryAsync(weapon.WeaponCategoryKey);
            var caliber = await Database.GetCaliberAsync(weapon.CaliberKey);
            var caliberType = await Database.GetCaliberTypeAsync(weapon.CaliberTypeKey);
            var weaponType = await Database.GetWeaponTypeAsync(weapon.WeaponTypeKey);

            // WeaponUploadId is cleared on every save, like UploadId on a weapon.
            weaponHandoutHistory.WeaponUploadId = Guid.Empty;
            weaponHandoutHistory.WeaponId = weapon.Id;
            weaponHandoutHistory.WeaponCategoryId = weaponCategory?.Id;
            weaponHandoutHistory.CaliberId = caliber?.Id;
            weaponHandoutHistory.CaliberTypeId = caliberType?.Id;
            weaponHandoutHistory.WeaponTypeId = weaponType?.Id;
        }

        /// <summary>
        /// Saves a member photo. The compacted photo's ForeignKey serves as the local lookup key
        /// for the member and is then replaced.
        /// </summary>
        public async Task<ClientResult<SaveDataResponse>> SaveWeaponKnowledgeCard(Photos photo)
        {
            var photoCompact = PhotosCompacted.Create(photo);
            var members = await Database.GetMemberAsync(photoCompact.ForeignKey);

            // ForeignKey is cleared and the member's Id goes into MemberId, so the body identifies
            // the member only through MemberId.
            photoCompact.ForeignKey = Guid.Empty;
            photoCompact.MemberId = members.Id;

            return await SendPostAsync<SaveDataResponse>("member/save/member-photo", photoCompact);
        }

        /// <summary>
        /// From here on, each fetch posts its criteria to a dataallocationhistory route and returns
        /// the deserialized result. Date-driven sets such as attendances, transactions and
        /// histories take DateSet lists, while reference data such as calibers, tags and types take
        /// Guid lists.
        /// </summary>
        public async Task<ClientResult<List<Attendance>?>> GetAttendanceAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<List<Attendance>>($"dataallocationhistory/get-attendances", searchCriteria);
        }

        public async Task<ClientResult<List<Caliber>?>> GetCalibersAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<Caliber>>($"dataallocationhistory/get-weaponinformation/calibers", searchCriteria);
        }

        public async Task<ClientResult<List<CaliberTypes>?>> GetCaliberTypesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<CaliberTypes>>($"dataallocationhistory/get-weaponinformation/calibertypes", searchCriteria);
        }

        public async Task<ClientResult<List<AmmunitionCategories>?>> GetAmmunitionCategoriesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<AmmunitionCategories>>($"dataallocationhistory/get-weaponinformation/ammunition-categories", searchCriteria);
        }

        public async Task<ClientResult<List<Ammunition>?>> GetAmmunitionAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<Ammunition>>($"dataallocationhistory/get-weaponinformation/ammunition", searchCriteria);
        }

        public async Task<ClientResult<List<WalletTransactionHistory>?>> GetWalletTransactionHistoryAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<List<WalletTransactionHistory>>($"dataallocationhistory/get-transaction-history", searchCriteria);
        }

        public async Task<ClientResult<List<SalesDataHistory>?>> GetSalesDataHistoryAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<List<SalesDataHistory>>($"dataallocationhistory/get-sales-history", searchCriteria);
        }

        public async Task<ClientResult<List<AttendanceHistory>?>> GetAttendanceHistoryAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<List<AttendanceHistory>>($"dataallocationhistory/get-attendance-history", searchCriteria);
        }

        public async Task<ClientResult<List<AttendanceStatusType>?>> GetAttendanceStatusTypesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<AttendanceStatusType>>($"dataallocationhistory/get-attendance-status-types", searchCriteria);
        }

        public async Task<ClientResult<List<MemberCategories>?>> GetMemberCategoriesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<MemberCategories>>($"dataallocationhistory/get-member-categories", searchCriteria);
        }
        /// <summary>
        /// Two overloads share this name. With DateSet criteria this one posts and returns a
        /// targets report, while the parameterless one below issues a GET for the plain target
        /// list.
        /// </summary>
        public async Task<ClientResult<GetTargetsReport?>> GetTargetsAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<GetTargetsReport?>($"dataallocationhistory/get-targets-report", searchCriteria);
        }

        public async Task<ClientResult<List<Target>?>> GetTargetsAsync()
        {
            return await SendGetAsync<List<Target>>($"dataallocationhistory/get-targets");
        }

        public async Task<ClientResult<List<UserRoles>?>> GetUserRolesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<UserRoles>>($"dataallocationhistory/get-user-roles", searchCriteria);
        }

        public async Task<ClientResult<List<WeaponCategory>?>> GetWeaponCategoriesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<WeaponCategory>>($"dataallocationhistory/get-weaponinformation/weapon-categories", searchCriteria);
        }

        public async Task<ClientResult<List<WeaponTypes>?>> GetWeaponTypesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<WeaponTypes>>($"dataallocationhistory/get-weaponinformation/weapon-types", searchCriteria);
        }

        public async Task<ClientResult<List<UserTagTypes>?>> GetUserTagTypesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<UserTagTypes>>($"dataallocationhistory/get-user-tag-types", searchCriteria);
        }

        public async Task<ClientResult<List<UserTags>?>> GetUserTagsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<UserTags>>($"dataallocationhistory/get-user-tags", searchCriteria);
        }

        public async Task<ClientResult<List<Weapons>?>> GetWeaponsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<Weapons>>($"dataallocationhistory/get-weapons", searchCriteria);
        }

        public async Task<ClientResult<List<CanteenItems>?>> GetCanteenItemsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<CanteenItems>>($"dataallocationhistory/get-canteen-items", searchCriteria);
        }

        public async Task<ClientResult<List<WeaponsHandoutHistory>?>> GetWeaponsHandoutHistoryAsync(List<DateSet>? searchCriteria)
        {
            return await SendPostAsync<List<WeaponsHandoutHistory>>($"dataallocationhistory/get-weapons-handout-history", searchCriteria);
        }

        public async Task<ClientResult<List<IntroduceeRegister>?>> GetIntroduceeRegistersAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<IntroduceeRegister>>($"dataallocationhistory/get-introducee-registers", searchCriteria);
        }

        public async Task<ClientResult<List<SytarexTypes>?>> GetSytarexTypesAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<SytarexTypes>>($"dataallocationhistory/get-sytarex-types", searchCriteria);
        }

        public async Task<ClientResult<List<SytarexCards>?>> GetSytarexCardsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<SytarexCards>>($"dataallocationhistory/get-sytarex-card-introduction-history", searchCriteria);
        }

        public async Task<ClientResult<List<SytarexResults>?>> GetSytarexResultsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<SytarexResults>>($"dataallocationhistory/get-sytarex-results", searchCriteria);
        }

        /// <summary>
        /// Takes no criteria, so settings are fetched with a GET, like the parameterless
        /// GetTargetsAsync.
        /// </summary>
        public async Task<ClientResult<List<Setting>?>> GetAppSettingsAsync()
        {
            return await SendGetAsync<List<Setting>>($"dataallocationhistory/get-app-settings");
        }

        /// <summary>
        /// Unlike the other list fetches, the list itself is declared non-nullable while its
        /// elements may be null.
        /// </summary>
        public async Task<ClientResult<List<UserSettings?>>> GetUserSettingsAsync(List<Guid>? searchCriteria)
        {
            return await SendPostAsync<List<UserSettings?>>($"dataallocationhistory/get-user-settings", searchCriteria);
        }

    }
}
