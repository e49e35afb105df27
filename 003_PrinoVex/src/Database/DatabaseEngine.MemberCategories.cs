/*
 * Reads member activity entries and member categories from the database tables, filtering by
 * member, entry date or category row guid.
 */
using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;
public partial class DatabaseEngine
{
    /// <summary>
    /// The date bound is inclusive and compares full date-time values, so passing midnight includes
    /// that whole day onward.
    /// </summary>
    internal async Task<List<IntroduceeRegister>> GetActivitiesByDate(PrinoVex.Models.MemberData memberData, DateTime date)
     => await _database!.Table<IntroduceeRegister>()
                                      .Where(p => p.MemberRowGuid == memberData.RowGuid && p.EntryDate >= date).ToListAsync();
    internal async Task<List<MemberCategories>> GetMemberCategories()
    {
        try
        {
            return await _database!.Table<MemberCategories>().ToListAsync();
        }
        catch (Exception ex)
        {
            // Any failure is logged and yields an empty list, so callers cannot tell an error from
            // having no categories.
            _Log.LogError(ex, "");
            return new List<MemberCategories>();
        }
    }
    /// <summary>
    /// Returns the type's default instead of throwing when no row has that guid.
    /// </summary>
    internal async Task<MemberCategories> GetMemberCategories(Guid memberCategoriesRowGuid) =>
        await _database!.Table<MemberCategories>().Where(w => w.RowGuid == memberCategoriesRowGuid).FirstOrDefaultAsync();
}
