/*
 * Assigns the first value from GetAvailableMemberIDs to each record from TargetsGetAlNoot whose
 * Lid_NR is 0.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task EnsureMemberShipIDExists()
        {
            var shooters = await TargetsGetAlNoot();

            foreach (var shooter in shooters)
            {
                if (shooter.Lid_NR != 0)
                    continue;

                // The IDs are queried again for each record, after the previous record's update
                // has been written.
                shooter.Lid_NR = (await GetAvailableMemberIDs()).First();
                await _database.UpdateAsync(shooter);
            }
        }
    }
}
