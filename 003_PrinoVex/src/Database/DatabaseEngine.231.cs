/*
 * Two upgrade steps of the partial DatabaseEngine, both working through the shared _database
 * connection. One ensures the shooter table exists and resets the guest flag and last match date
 * on every stored shooter. The other drops and recreates one table, creates a second, and marks
 * every weapon handout as not cleaned. Upgrade010SchemaAsync returns false when a table creation
 * neither creates nor migrates; otherwise both return true.
 */
namespace PrinoVex.Database
{
    using SQLite;

    using Microsoft.Extensions.Logging;

    using PrinoVex.Database.Models;

    public partial class DatabaseEngine : IDisposable
    {
        private async Task<bool> Upgrade008DatabaseAsync()
        {
            // Creating or migrating the table first makes sure the reset columns exist before rows
            // are read and written back.
            await this._database.CreateTableAsync<ShooterDataModel>();

            List<ShooterDataModel> lstFullShooterList = await this._database.Table<ShooterDataModel>().ToListAsync();

            foreach (var shooter in lstFullShooterList)
            {
                shooter.IsGuestMatchShooter = false;
                shooter.LastMatchDate = DateTime.MinValue;
                await this._database.UpdateAsync(shooter);
            }

            return (true);
        }

        #region - V00 - 010

        private async Task<bool> Upgrade010SchemaAsync()
        {
            this.StatusMessageChanged?.Invoke(this, $"Upgrading database...");
            // Dropping first discards all existing category rows.
            await this._database.DropTableAsync<PrinoVex.Database.Models.MemberCategories>();

            SQLite.CreateTableResult result;

            // Each result is assigned inside the condition and checked on its own; the ||
            // short-circuits, so ShooterOnTarget is never created if MemberCategories fails.
            if (((result = await this._database.CreateTableAsync<MemberCategories>()) != CreateTableResult.Migrated &&
                 result != CreateTableResult.Created) ||
                ((result = await this._database.CreateTableAsync<ShooterOnTarget>()) != CreateTableResult.Migrated &&
                 result != CreateTableResult.Created))
            {
                this._Log.LogError("Failed to change schema WeaponsHandoutHistory table during upgrade from 0.0.19");

                return (false);
            }

            List<WeaponsHandoutHistory> lstweaponHandouts = await this._database.Table<WeaponsHandoutHistory>().ToListAsync();

            foreach (var singleWeaponHandout in lstweaponHandouts)
            {
                // Rows are updated one at a time, so a failure partway leaves the earlier rows
                // already changed.
                singleWeaponHandout.IsCleaned = false;

                await this._database.UpdateAsync(singleWeaponHandout);
            }

            return (true);
        }
        #endregion
    }
}
