/*
 * Matches incoming records to stored ones by RowGuid and sets the incoming object's ID to match.
 * In the first three methods, a lookup result whose RowGuid is Guid.Empty leaves the ID at 0;
 * otherwise the stored row's ID is copied over. The methods change only the ID and save nothing.
 */
using PrinoVex.Database.Models;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable

    {
        #region AttendanceHistory

        public async Task AddAttendanceHistoryAsync(AttendanceHistory attendanceHistory)
        {
            var existingAttendanceHistory = await GetAttendanceHistoryDataByGuid(attendanceHistory.RowGuid);

            // A result with an empty RowGuid counts as no match, so ID is reset to 0 and any ID
            // the caller set is dropped.
            if (Guid.Empty == existingAttendanceHistory.RowGuid)
            {
                attendanceHistory.ID = 0;
            }
            else
            {
                // Copying the stored ID ties this object to the existing row: a stored ID of 42
                // with the same RowGuid gives attendanceHistory.ID = 42.
                attendanceHistory.ID = existingAttendanceHistory.ID;
            }
        }
        #endregion

        #region CaliberTypes

        public async Task AddCaliberTypesAsync(CaliberTypes caliberTypes)
        {
            var existingCaliberTypes = await GetCaliberTypesByGuid(caliberTypes.RowGuid);

            // Uses the same empty-RowGuid test as the attendance history method.
            if (Guid.Empty == existingCaliberTypes.RowGuid)
            {
                caliberTypes.ID = 0;
            }
            else
            {
                caliberTypes.ID = existingCaliberTypes.ID;
            }
        }
        #endregion

        #region MemberCategories

        public async Task AddMemberCategoriesAsync(MemberCategories memberCategory)
        {
            var existingMemberCategory = await GetMemberCategoriesByGuid(memberCategory.RowGuid);

            // Uses the same empty-RowGuid test as the attendance history method.
            if (Guid.Empty == existingMemberCategory.RowGuid)
            {
                memberCategory.ID = 0;
            }
            else
            {
                memberCategory.ID = existingMemberCategory.ID;
            }
        }
        #endregion

        #region UserTagTypes

        public async Task AddUserTagTypesAsync(UserTagTypes userTagType)
        {
            var existingUserTagType = await GetUserTagTypeByGuid(userTagType.RowGuid);

            _ = Guid.Empty == existingUserTagType.RowGuid;
        }
        #endregion

        #region UserTags

        public async Task AddUserTagsAsync(UserTags userTag)
        {
            var existingUserTagType = await GetUserTagTypeByGuid(userTag.RowGuid);

            _ = Guid.Empty == existingUserTagType.RowGuid;
        }
        #endregion
    }
}
