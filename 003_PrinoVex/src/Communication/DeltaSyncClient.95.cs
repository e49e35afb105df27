/*
 * Pushes each local table to the sync server and passes the server's reply back for local
 * updating, with one private method per table and a boolean flag that gates it. Most methods read
 * the whole table through db.GetList, split it by IsDeleted into live and deleted records, and
 * post both lists to a table-specific "sync/..." path. A few methods instead post the raw list
 * through PostWithValidationAsync, or send a single list with no deleted entries. Every method
 * then awaits its matching Update...Async method with the typed response and reports success as
 * the absence of resp.Error. The methods share only the db field and the posting helpers of the
 * class.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using PrinoVex.Update;
using Mollie.Api.Models.Payment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        // Sync methods (with enabling checks)

        private async Task<bool> SyncAmmunition(bool enable)
        {
            // A false flag returns before any database read or network call, so a disabled table
            // costs nothing. False is also what a failed sync returns, so a caller cannot tell a
            // skipped table from a failed one by the result alone.
            if (!enable) return false;
            // Reads the full table, soft-deleted rows included, because deleted rows are reported
            // to the server as well as live ones.
            var lst = db.GetList<Ammunition>();
            // The two Where filters are exact complements, so each row lands in exactly one list.
            // For example, 5 rows with 2 marked IsDeleted give 3 in items and 2 in items_deleted.
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // The property names of the anonymous payload, items and items_deleted, define the
            // shape of the request, so renaming either one changes what the server receives.
            var resp = await PostAsync<GenericListResponse<Ammunition>>("sync/ammunition", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            // The response is handed to the update step before the error check, so the update runs
            // whether or not resp.Error is set. It is awaited so that the local write finishes
            // before this method reports its result.
            await UpdateAmmunitionAsync(resp);
            // Success means only that the response carries no Error. resp is dereferenced here and
            // in the update call, so a null response would throw rather than return false.
            return resp.Error is null;
        }

        /// <summary>
        /// Uses the same split-and-post pattern as SyncAmmunition, against the calibertypes path.
        /// </summary>
        private async Task<bool> SyncCaliberTypes(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<CaliberTypes>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<CaliberTypes>>("sync/calibertypes", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateCaliberTypesAsync(resp);
            return resp.Error is null;
        }

        /// <summary>
        /// Member categories are the only table whose request shape depends on SyncRequiredData.
        /// </summary>
        private async Task<bool> SyncMemberCategories(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<MemberCategories>();
            GenericListResponse<MemberCategories> resp;
            // When SyncRequiredData is true, the table is split into live and deleted lists like
            // the others. Otherwise the unsplit list, deleted rows included, goes through
            // PostWithValidationAsync.
            if (SyncRequiredData)
            {
                var active = lst.Where(x => !x.IsDeleted).ToList();
                resp = await PostAsync<GenericListResponse<MemberCategories>>("sync/membercategories", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            }
            else
            {
                resp = await PostWithValidationAsync<GenericListResponse<MemberCategories>>("sync/membercategories", lst);
            }
            // Both branches produce the same response type, so one update call serves either path.
            await UpdateMemberCategoriesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncMembers(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Members>();
            // FilterListByUserType narrows the rows before the split, so a record it drops is
            // reported neither as live nor as deleted.
            lst = FilterListByUserType(lst);
            // The split runs on the filtered list, not on the full table, so the counts sent can
            // be smaller than the table itself.
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<Members>>("sync/members", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateMembersAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncQuestionnaireHabits(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<QuestionnaireHabits>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<QuestionnaireHabits>>("sync/questionnairehabits", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateQuestionnaireHabitsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncRedBulletins(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<RedBulletins>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<RedBulletins>>("sync/redbulletins", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateRedBulletinsAsync(resp);
            return resp.Error is null;
        }

        /// <summary>
        /// The local type is Setting, while the path is the plural "sync/settings". Only the path
        /// string decides where the request goes.
        /// </summary>
        private async Task<bool> SyncSetting(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Setting>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<Setting>>("sync/settings", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateSettingAsync(resp);
            return resp.Error is null;
        }

        /// <summary>
        /// Attendance, attendance history and attendance status types each use their own method and
        /// path. They follow the same pattern and are enabled independently through their own
        /// flags.
        /// </summary>
        private async Task<bool> SyncAttendance(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Attendance>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<Attendance>>("sync/attendance", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateAttendanceAsync(resp);
            return resp.Error is null;
        }

        /// <summary>
        /// Posts to the singular caliber path, separate from the calibertypes path used by
        /// SyncCaliberTypes.
        /// </summary>
        private async Task<bool> SyncCaliber(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Caliber>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<Caliber>>("sync/caliber", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateCaliberAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncAmmunitionCategories(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<AmmunitionCategories>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<AmmunitionCategories>>("sync/ammunitioncategories", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateAmmunitionCategoriesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncNews(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<SeltedorAppNews>();
            // News skips the live/deleted split. The whole list, deleted rows included, goes
            // straight to PostWithValidationAsync, the same helper used by the non-required branch
            // of SyncMemberCategories.
            var resp = await PostWithValidationAsync<GenericListResponse<SeltedorAppNews>>("sync/news", lst);
            await UpdateNewsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncOrganisationTypes(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<OrganisationTypes>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<OrganisationTypes>>("sync/organisationtypes", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateOrganisationTypesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncQuestionnaireRideHistory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<QuestionnaireRideHistory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // The path names transport history while the local type is QuestionnaireRideHistory.
            // Only the path string, not the type name, decides where the request goes.
            var resp = await PostAsync<GenericListResponse<QuestionnaireRideHistory>>("sync/questionnairetransporthistory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateQuestionnaireRideHistoryAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncTfnStyle(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<TfnStyle>();
            // Like SyncNews, TfnStyle rows are posted unsplit through PostWithValidationAsync and
            // are not filtered on IsDeleted.
            var resp = await PostWithValidationAsync<GenericListResponse<TfnStyle>>("sync/tfnstyles", lst);
            await UpdateTfnStyleAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncTimetable(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<TimeTable>();
            // Timetables send the full list under items alone, with no items_deleted entry and no
            // IsDeleted filter. Every row read here therefore travels in one list.
            var resp = await PostAsync<GenericListResponse<TimeTable>>("sync/timetables", new { items = lst });
            // The response goes to UpdateTimetablesAsync, whose name differs from the
            // SyncTimetable method only in the plural form.
            await UpdateTimetablesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncUserRoles(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<UserRoles>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // User roles, user settings, user tag types and user tags follow the same
            // split-and-post pattern, each behind its own flag.
            var resp = await PostAsync<GenericListResponse<UserRoles>>("sync/userroles", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateUserRolesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncUserSettings(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<UserSettings>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<UserSettings>>("sync/usersettings", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateUserSettingsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncUserTagTypes(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<UserTagTypes>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<UserTagTypes>>("sync/usertagtypes", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateUserTagTypesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncUserTags(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<UserTags>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<UserTags>>("sync/usertags", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateUserTagsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncIntroduceeRegister(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<IntroduceeRegister>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Introducee register rows are split and posted like the other tables, to the
            // introduceeregister path.
            var resp = await PostAsync<GenericListResponse<IntroduceeRegister>>("sync/introduceeregister", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateIntroduceeRegisterAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncSytarexTypes(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<SytarexTypes>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // The Sytarex tables post to icc-prefixed paths: icctypes, icccards and iccresults.
            // Renaming a type leaves its path untouched, since the route string and the class name
            // are independent.
            var resp = await PostAsync<GenericListResponse<SytarexTypes>>("sync/icctypes", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateSytarexTypesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncSytarexCards(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<SytarexCards>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Cards go to icccards after the same live/deleted split.
            var resp = await PostAsync<GenericListResponse<SytarexCards>>("sync/icccards", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateSytarexCardsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncSytarexResults(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<SytarexResults>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Results go to iccresults. As with the other two Sytarex tables, the path prefix does
            // not follow the type name.
            var resp = await PostAsync<GenericListResponse<SytarexResults>>("sync/iccresults", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateSytarexResultsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncCanteenItems(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<CanteenItems>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Canteen items are split and posted to canteenitems. The response then feeds
            // UpdateCanteenItemsAsync whether or not it carries an Error.
            var resp = await PostAsync<GenericListResponse<CanteenItems>>("sync/canteenitems", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateCanteenItemsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncWalletTransactionHistory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<WalletTransactionHistory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Wallet transaction history keeps the live/deleted split, so rows flagged deleted
            // locally are still sent to the server in items_deleted.
            var resp = await PostAsync<GenericListResponse<WalletTransactionHistory>>("sync/wallettransactionhistory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateWalletTransactionHistoryAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncSalesDataHistory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<SalesDataHistory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Sales data history rows are posted with the same two-list payload to the
            // salesdatahistory path.
            var resp = await PostAsync<GenericListResponse<SalesDataHistory>>("sync/salesdatahistory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateSalesDataHistoryAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncAttendanceHistory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<AttendanceHistory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<AttendanceHistory>>("sync/attendancehistory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateAttendanceHistoryAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncAttendanceStatusType(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<AttendanceStatusType>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Status types post to the singular attendancestatustype path.
            var resp = await PostAsync<GenericListResponse<AttendanceStatusType>>("sync/attendancestatustype", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateAttendanceStatusTypeAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncWeaponCategory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<WeaponCategory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Weapon categories, weapon types, weapons and handout history each run their own
            // request. No method here calls another, so their relative order is set by whatever
            // invokes them.
            var resp = await PostAsync<GenericListResponse<WeaponCategory>>("sync/weaponcategory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateWeaponCategoryAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncWeaponTypes(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<WeaponTypes>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            var resp = await PostAsync<GenericListResponse<WeaponTypes>>("sync/weapontypes", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateWeaponTypesAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncTargetPoints(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Target>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // The local type is Target, but the path and the update method both name target
            // points. The path string alone decides the route.
            var resp = await PostAsync<GenericListResponse<Target>>("sync/targetpoints", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateTargetPointsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncWeapons(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<Weapons>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Weapons follow the standard pattern. An empty table still sends a request, with both
            // lists empty, and still returns the outcome of the server's reply.
            var resp = await PostAsync<GenericListResponse<Weapons>>("sync/weapons", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateWeaponsAsync(resp);
            return resp.Error is null;
        }

        private async Task<bool> SyncWeaponsHandoutHistory(bool enable)
        {
            if (!enable) return false;
            var lst = db.GetList<WeaponsHandoutHistory>();
            var active = lst.Where(x => !x.IsDeleted).ToList();
            // Handout history is split and posted like the other tables, so a row lands in items
            // or items_deleted according to its IsDeleted flag.
            var resp = await PostAsync<GenericListResponse<WeaponsHandoutHistory>>("sync/weaponshandouthistory", new { items = active, items_deleted = lst.Where(x => x.IsDeleted).ToList() });
            await UpdateWeaponsHandoutHistoryAsync(resp);
            // As in every method here, a non-null resp.Error yields false only after the update
            // step has already run with that response.
            return resp.Error is null;
        }
    }
}
