/*
 * Builds SytarexCards rows from the existing SytarexTypes and SytarexResults through the shared
 * _database connection. Each type is paired with each result row. A caliber is chosen by how many
 * result rows that row's member has, stored on the type as its default, and a card for that type,
 * caliber and member is inserted unless one already exists.
 */
using System.Linq.Expressions;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Runs only while the SytarexCards table is empty, so it returns false without changes once any
    /// card exists and true after a pass.
    /// </summary>
    private async Task<bool> UpdateOldSytarexCards()
    {
        if (await _database.Table<SytarexCards>().CountAsync() > 0) return false;
        var sytarexTypes = await _database.Table<SytarexTypes>().ToListAsync();
        var sytarexResults = await _database.Table<SytarexResults>().ToListAsync();

        foreach (var sytarexType in sytarexTypes)
        {
            foreach (var member in sytarexResults)
            {
                Guid caliberRowGuid;
                // A member with two or more result rows gets ".308 Win" and marks the type as
                // allowing multiple calibers; a member with one row gets ".30 M1".
                if (sytarexResults.Count(r => r.MemberRowGuid == member.MemberRowGuid) > 1)
                {
                    sytarexType.MultipleCalibersAllowed = true;
                    var caliber = await _database.Table<Caliber>()
                        .Where(i => i.Name == ".308 Win").ToListAsync();
                    // When no caliber has that name, a new Caliber's RowGuid is used.
                    caliberRowGuid = (caliber.FirstOrDefault() ?? new Caliber()).RowGuid;
                }
                else
                {
                    var caliber = await _database.Table<Caliber>()
                        .Where(i => i.Name == ".30 M1").ToListAsync();
                    caliberRowGuid = (caliber.FirstOrDefault() ?? new Caliber()).RowGuid;
                }

                sytarexType.DefaultSytarexCaliber = caliberRowGuid;
                // Saved on every inner pass, so the stored default ends as the caliber chosen for
                // the last result row.
                await _database.UpdateAsync(sytarexType);

                var sytarexCard = new SytarexCards();
                // A member with several result rows yields the same combination repeatedly, so
                // this lookup keeps one card per combination.
                var existingCard =
                    await _database.Table<SytarexCards>()
                        .Where(i => i.CaliberRowGuid == caliberRowGuid &&
                                    i.SytarexTypeRowGuid == sytarexType.RowGuid &&
                                    i.MemberRowGuid == member.MemberRowGuid)
                        .FirstOrDefaultAsync();
                if (existingCard == null)
                {
                    sytarexCard.CaliberRowGuid = caliberRowGuid;
                    sytarexCard.SytarexTypeRowGuid = sytarexType.RowGuid;
                    sytarexCard.MemberRowGuid = member.MemberRowGuid;
                    await _database.InsertAsync(sytarexCard);
                }
            }
        }

        return true;
    }
}
