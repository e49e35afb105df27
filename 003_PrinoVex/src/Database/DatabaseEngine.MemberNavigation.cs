/*
 * Steps from one shooter record to its neighbour by Lid_NR, for either deleted or non-deleted
 * records. GetTakenLidNr moves to the next higher number and GetLidNrOnTheRun to the next lower
 * one. Both fall back to LoadFirstMember when no neighbour exists.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<ShooterDataModel?> GetTakenLidNr(int lid_nr, bool showDeletedItems = false)
        {
            ShooterDataModel? item;
            // True matches only deleted rows, not deleted and active rows together.
            if (showDeletedItems)
            {
                // Strict greater-than with ascending order gives the nearest higher number: with
                // rows 3, 5 and 9 and lid_nr 5, this returns 9.
                item = 
                    await _database.Table<ShooterDataModel>()
                    .Where(i => i.Lid_NR > lid_nr && i.IsDeleted)
                    .OrderBy(i => i.Lid_NR).FirstOrDefaultAsync();
            }
            else
            {
                item = 
                    await _database.Table<ShooterDataModel>()
                    .Where(i => i.Lid_NR > lid_nr && !i.IsDeleted)
                    .OrderBy(i => i.Lid_NR).FirstOrDefaultAsync();
            }

            // With lid_nr 9 nothing is higher, so the lookup passes the same deleted filter to
            // LoadFirstMember.
            if (item == null)
                item = await LoadFirstMember(showDeletedItems);

            // Callers never receive null despite the nullable type; an empty model stands in.
            return item ?? new ShooterDataModel();
        }

        public async Task<ShooterDataModel?> GetLidNrOnTheRun(int lid_nr, bool showDeletedItems = false)
        {
            ShooterDataModel? item;
            if (showDeletedItems)
            {
                // Strict less-than with descending order gives the nearest lower number: lid_nr 5
                // returns 3.
                item = 
                    await _database.Table<ShooterDataModel>()
                        .Where(i => i.Lid_NR < lid_nr && i.IsDeleted)
                        .OrderByDescending(i => i.Lid_NR).FirstOrDefaultAsync();
            }
            else
            {
                item = 
                    await _database.Table<ShooterDataModel>()
                        .Where(i => i.Lid_NR < lid_nr && !i.IsDeleted)
                        .OrderByDescending(i => i.Lid_NR).FirstOrDefaultAsync();
            }

            // Stepping down from the lowest number also lands on LoadFirstMember.
            if (item == null)
                item = await LoadFirstMember(showDeletedItems);

            return item ?? new ShooterDataModel();
        }
    }
}
