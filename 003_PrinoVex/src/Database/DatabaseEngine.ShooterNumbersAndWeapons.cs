/*
 * Reads member numbers and weapon rows through the SQLite connection in _database. Member numbers
 * are sorted in memory and then scanned, either for unused numbers between existing ones or to
 * build a string list of the numbers. Weapons are filtered to rows that are ready to hand out. The
 * string and weapon methods log any exception and return an empty list.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using NewRelic.Api.Agent;
using SQLite;
using System.Security.Cryptography;
using Weapons = PrinoVex.Database.Models.Weapons;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /*
     * Shooter BasisData Functies
     */
    [Trace]
    public async Task<IEnumerable<int>> GetAllPhysicalShooters()
    {
        List<int> toReturn = new List<int>();
        string query = "SELECT Lid_NR FROM ShooterDataModel";
        var allShooters =
            await _database.QueryAsync<ShooterDataModel>(query);
        allShooters = allShooters.OrderBy(x => x.Lid_NR).ToList(); // ensure order

        int previousLidNr = 0;
        // With exactly one member there is no gap to report, so the result is empty.
        if (allShooters.Count == 1) return toReturn;

        foreach (ShooterDataModel shooter in allShooters)
        {
            if (previousLidNr == 0)
            {
                previousLidNr = shooter.Lid_NR;
            }
            else if (1 != previousLidNr) // no free numbers are taken after lid_nr 1
            {
                int freeLidNr = previousLidNr;
                // Adds each number strictly between the previous and current member. For example,
                // sorted 3,4,7 yields 5 and 6. A gap directly after member 1 is skipped, and the
                // method returns as soon as 100 numbers are collected.
                while (++freeLidNr < shooter.Lid_NR)
                {
                    toReturn.Add(freeLidNr);
                    if (toReturn.Count >= 100) return toReturn;
                }
            }

            previousLidNr = shooter.Lid_NR;
        }

        return toReturn;
    }

    [Trace]
    public async Task<IEnumerable<string>> GetAllPhysicalShootersAsString()
    {
        try
        {
            List<ShooterDataModel> shooters =
                await _database.QueryAsync<ShooterDataModel>("SELECT Lid_NR FROM ShooterDataModel");
            shooters = shooters.OrderBy(x => x.Lid_NR).ToList(); // ensure order

            int j = 1;
            List<string> result = new List<string>();

            foreach (var shooter in shooters)
            {
                // Stops at the first number below its 1-based position, such as a duplicate or a
                // zero. For example, 1,2,2 gives "1","2".
                if (shooter.Lid_NR < j) break;

                result.Add(shooter.Lid_NR
                    .ToString());
                j++; // increment counter
            }

            return result;
        }
        catch (Exception e)
        {
            _Log.LogError(e, "",
                []); // if something goes wrong return an empty result, do not crash
            return new List<string>();
        }
    }

    [Trace]
    public async Task<List<Weapons>> GetAllWeapons()
    {
        try
        {
            var toReturn = await _database.Table<Weapons>().Where(i => !i.IsDeleted && !i.IsCheckedOut && !i.MaintenanceEnabled && i.Available).ToListAsync();
            // Matching weapons are returned sorted by WeaponActualOrder, and no match gives a new
            // empty list.
            return toReturn.Count(i => !i.IsDeleted && !i.IsCheckedOut && !i.MaintenanceEnabled && i.Available) == 0 ? new List<Weapons>() : toReturn.OrderBy(i => i.WeaponActualOrder).ToList();
        }
        catch (Exception e)
        {
            _Log.LogError(e, "", []);
            return new List<Weapons>();
        }
    }
}
