/*
 * Compacts the database with a VACUUM while checking shooter rows around it. All rows are read
 * first and their IDs checked for a gap-free run from 1. Then VACUUM runs, the rows are reread,
 * and each one is matched by ID against the first snapshot. Progress text goes to the optional pub
 * callback, and any exception is logged rather than thrown.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{

    public partial class DatabaseEngine : IDisposable
    {
        public async Task OptimizeDatabase()
        {
            try
            {
                List<ShooterDataModel> Before = await _database.Table<ShooterDataModel>().ToListAsync();

                // Starting at 0 makes 1 the expected first ID. For IDs 1, 2, 4, one warning is
                // logged at 4 (expected 3), and lastId then resyncs to 4 so later rows aren't
                // flagged again.
                int lastId = 0;
                foreach (ShooterDataModel shooter in Before)
                {
                    if (shooter.ID != lastId + 1)
                        _Log.LogWarning("Sequence of memberdata ID's irregularity. Not incremental... ({sbid} : {id})", shooter.ID, lastId + 1);
                    lastId = shooter.ID;

                    if (_Log.IsEnabled(LogLevel.Debug))
                        _Log.LogDebug("Checking shooter with Lid_NR: {lidNr} and UniqueID: {uniqueId} before database compression.", shooter.Lid_NR, shooter.ID);
                }

                pub?.Invoke(this, "Vacuuming...");
                int count = await _database.ExecuteAsync("VACUUM;");

                List<ShooterDataModel> After = await _database.Table<ShooterDataModel>().ToListAsync();

                pub?.Invoke(this, "Post checks...");
                foreach (ShooterDataModel shooterAfter in After)
                {
                    if (_Log.IsEnabled(LogLevel.Debug))
                        _Log.LogDebug("Checking shooter with Lid_NR: {lidNr} and UniqueID: {uniqueId} after database compression.", shooterAfter.Lid_NR, shooterAfter.ID);

                    // Each reread row scans the whole earlier list, and only the ID is compared;
                    // no other fields are checked.
                    ShooterDataModel? shooterPre = Before.Where(a => a.ID == shooterAfter.ID).FirstOrDefault();
                    if (shooterPre == null)
                    {
                        _Log.LogWarning("Shooter with Lid_NR: {lidNr} is missing after database compression.", shooterAfter.Lid_NR);
                        Debugger.Break();
                    }
                }

                pub?.Invoke(this, "Done compression...");
                Before = null;
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so a caller awaiting this task never sees the
                // failure.
                _Log.LogError(ex, "Error compressing database.");
                Debugger.Break();
            }
        }
    }
}
