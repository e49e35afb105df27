/*
 * Reads the IsPaymentProcessor setting and deletes every Target row when the setting is missing or
 * not "1". Otherwise, each target whose name compares equal to "SYTAREX competitiekaart" is made
 * protected, read-only, hidden and undeleted, then saved through SaveTarget.
 */
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task EnsureTargetExist()
        {
            var setting = await LoadSetting("IsPaymentProcessor");
            bool isPaymentProcessor = false;

            // An empty RowGuid means no setting is stored, so the flag stays false and targets get
            // deleted.
            if (setting.RowGuid != Guid.Empty)
                isPaymentProcessor = setting.Value == "1";

            if (!isPaymentProcessor)
            {
                await _database.DeleteAllAsync<Target>();
            }
            else
            {
                var targets = await _database.Table<Target>().ToListAsync();

                foreach (var target in targets)
                {
                    if (target.TargetName.CompareTo("SYTAREX competitiekaart") != 0)
                        continue;

                    // Targets already read-only and not deleted are left alone, so no save is
                    // made.
                    if (target.IsReadOnly && !target.IsDeleted)
                        continue;

                    target.IsProtected = true;
                    target.IsReadOnly = true;
                    target.IsVisible = false;
                    target.IsDeleted = false;

                    await SaveTarget(target);
                }
            }
        }
    }
}
