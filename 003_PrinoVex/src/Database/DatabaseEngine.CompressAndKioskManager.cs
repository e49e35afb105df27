/*
 * Compacts the SQLite database with VACUUM and checks whether any member's ID changed, and makes
 * sure a kiosk-manager member record exists. Shooter rows are read before and after compaction and
 * paired by Lid_NR.
 */
using System.Net.NetworkInformation;
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task CompressDatabase()
        {
            _database.Tracer = TraceSql;
            StatusMessageChanged?.Invoke(this, "Start db compression...");

            // This snapshot must be taken before VACUUM; it holds the only copy of the IDs the
            // rows had before compaction.
            List<ShooterDataModel> shootersBefore = await _database.Table<ShooterDataModel>().ToListAsync();
            await _database.ExecuteAsync("VACUUM;");
            List<ShooterDataModel> shootersAfter = await _database.Table<ShooterDataModel>().ToListAsync();

            foreach (ShooterDataModel shooterAfter in shootersAfter)
            {
                // A member counts as changed when the Lid_NR matches but the ID differs; rows with
                // no earlier match are passed over.
                ShooterDataModel shooterBefore = shootersBefore.Where(w => w.Lid_NR == shooterAfter.Lid_NR && w.ID != shooterAfter.ID).FirstOrDefault();
                if (shooterBefore != null)
                {
                    _Log.LogWarning("Shooter with Lid_NR: {lidNr} has a different UniqueID after database compression. Before: {beforeId}, After: {afterId}", shooterAfter.Lid_NR, shooterAfter.ID, shooterBefore.ID);
                    if (Debugger.IsAttached) Debugger.Break();
                }
            }
        }

        public async Task EnsureKioskManagerExists()
        {
            ShooterDataModel kioskManager = await GetShooterDataByID(987124);
            // Any returned record whose Lid_NR is not 987124 is treated as missing, so a new
            // manager is saved with that number.
            if (kioskManager.Lid_NR != 987124)
            {
                await SaveMember(new ShooterDataModel
                {
                    Naam = "Manager",
                    Voornamen = "Kiosk",
                    E_Mail = "kiosk.manager@shootingclub.example",
                    Roepnaam = "Kiosk",
                    Lid_NR = 987124,
                    KNSA_NR = 987124u,
                    RowGuid = Guid.NewGuid()
                }, false);
            }
        }
    }
}
