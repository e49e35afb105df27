/*
 * Reads attendance status types and shooter records from the SQLite connection held in _database,
 * which the rest of DatabaseEngine provides. Status types can be fetched in full or by exact
 * description. The number method loads every shooter, sorts them by Lid_NR, and collects unused
 * numbers from the gaps plus a short run after the last one.
 */
using SQLite;
using Newtonsoft.Json;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        // Resource ::GetAttendanceStatusTypeBySearch(search)
        /// <returns cref="Task<AttendanceStatusType>" />
        /// <summary>
        /// Get AttendanceStatusType by searchterm
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        async public Task<AttendanceStatusType> GetAttendanceStatusTypeBySearch( string search )
        {
// The match on Description is exact, and when nothing matches a new empty AttendanceStatusType is
// returned, so callers never get null.
List<AttendanceStatusType> results = await _database.Table<AttendanceStatusType>().Where(i => i.Description == search).ToListAsync();
                                    return results.FirstOrDefault() ?? new AttendanceStatusType();
        }

        // Resource ::GetAttendanceStatusTypes()
        /// <returns cref="Task<List<AttendanceStatusType>>" />
        /// <summary>
        /// Get AttendanceStatusTypes
        /// </summary>
        /// <returns></returns>
        async public Task<List<AttendanceStatusType>> GetAttendanceStatusTypes()
        {
            return await _database.Table<AttendanceStatusType>().ToListAsync();
        }

        // Resource ::GetCurrentShooterCompetitionNumbers_(date)
        /// <returns cref="Task<IEnumerable<int>>" />
        /// <summary>
        /// Get new CompetitonNumbers
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        async public Task<IEnumerable<int>> GetCurrentShooterCompetitionNumbers_(string date)
        {
            List<int> newIds = new();

            var result = await _database.Table<ShooterDataModel>().ToListAsync();
            // Sorting ascending lets each gap be found by comparing only the current shooter with
            // the previous number.
            var Shooters = result.OrderBy(i => i.Lid_NR).ToList();

            int current_Lid_NR = 0;

            // With exactly one shooter the gap walk is skipped and the tail below starts after
            // zero.
            if (Shooters.Count == 1)
            {
                current_Lid_NR = 0;
            }
            else
            {
                // Starting at 1 means number 1 is never offered as a gap.
                current_Lid_NR = 1;

                foreach (var shooter in Shooters)
                {
                    // The cap of 100 applies only to gap numbers, since the tail below can still
                    // add nine more.
                    if (newIds.Count >= 100) break;

                    for (int nr = current_Lid_NR + 1; nr < shooter.Lid_NR; nr++)
                    {
                        newIds.Add(nr);
                        if (newIds.Count >= 100) break;
                    }

                    current_Lid_NR = shooter.Lid_NR;
                }
            }

            // Example: Lid_NR values 1, 2 and 5 yield the gaps 3 and 4, then this loop adds 6
            // through 14.
            for (int nr = current_Lid_NR + 1; nr < current_Lid_NR + 10; nr++)
            {
                newIds.Add(nr);
            }
return newIds;
        }
    }
}
