using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Gets the member category with the given row guid that is not marked as deleted.
        /// </summary>
        public async Task<MemberCategories> GetActiveMemberCategoryAsync(Guid memberCategoriesRowGuid)
        {
            try
            {
                // Deleted rows are filtered in the query, so a category that exists but is marked
                // deleted yields null, the same as a missing guid.
                return await _database.Table<MemberCategories>()
                    .Where(i => !i.IsDeleted && i.RowGuid == memberCategoriesRowGuid)
                    .FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // Callers must handle null here, unlike GetMemberCategoryAsync, which never
                // returns null.
                return null;
            }
        }

        /// <summary>
        /// Gets the member category with the given row guid, or a new one when none is found.
        /// </summary>
        public async Task<MemberCategories> GetMemberCategoryAsync(Guid rowGuid)
        {
            try
            {
                // The whole match list is loaded rather than taking the first, so duplicate guids
                // can be counted; deleted rows are included.
                var categories = await _database.Table<MemberCategories>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync();

                if (categories.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in MemberCategories database.");

                // With duplicates the first row returned wins; with none, an empty category is
                // returned instead of null.
                return categories.FirstOrDefault() ?? new MemberCategories();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new MemberCategories();
            }
        }
    }
}
