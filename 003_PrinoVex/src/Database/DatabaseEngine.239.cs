namespace PrinoVex.Database;

using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Provides database management services including initialization and 
/// table creation.
/// </summary>
/// <remarks>
/// Implements <see cref="IDisposable"/> to ensure proper resource cleanup 
/// for the underlying database connection.
/// </remarks>
public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Initializes the database and ensures that all required tables exist.
    /// </summary>
    /// <remarks>
    /// Existing shooters are saved again after their table has been created or migrated.
    /// When the ammunition table gets its display order column, every ammunition entry gets a display order.
    /// </remarks>
    /// <returns>
    /// Returns <see langword="true"/> if the database is successfully ready for use; 
    /// otherwise, <see langword="false"/>.
    /// </returns>
    public async Task<bool> InitializeDatabase()
    {
        CreateTableResult shootersTable = await _database.CreateTableAsync<ShooterDataModel>();

        if (shootersTable == CreateTableResult.Migrated || shootersTable == CreateTableResult.Created)
        {
            List<ShooterDataModel> allShooters = await _database.Table<ShooterDataModel>().ToListAsync();

            foreach (ShooterDataModel shooter in allShooters)
            {
                // Each row is written back through the current model mapping after the table is
                // created or migrated.
                await _database.UpdateAsync(shooter);
            }
        }

        bool hadDisplayOrder = (await _database.GetTableInfoAsync(nameof(Ammunition))).Exists(c => c.Name == nameof(Ammunition.DisplayOrder));
        CreateTableResult ammo = await _database.CreateTableAsync<Ammunition>();

        // Entries are numbered only when the display order column is new, so stored display
        // orders are kept on later starts.
        if (!hadDisplayOrder)
        {
            List<Ammunition> allAmmo = await GetAllAmmunition();
            // Two independent sequences, both starting at 1: one for entries without a category,
            // one shared by all entries with a category.
            uint categoryCount = 1;
            uint count = 1;

            foreach (Ammunition ammunition in allAmmo)
            {
                AmmunitionCategories category = await GetAmmunitionCategory(ammunition);

                // Which sequence an entry draws from depends only on whether it has a category.
                // Entries are numbered in the order returned by GetAllAmmunition.
                if (category is null)
                {
                    ammunition.DisplayOrder = categoryCount;
                    categoryCount++;
                }
                else
                {
                    ammunition.DisplayOrder = count;
                    count++;
                }

                await _database.UpdateAsync(ammunition);
            }
        }

        // Every path reaching this point returns true.
        return true;
    }
}
