/*
 * Holds two schema migration steps that share the engine's _database connection. One rebuilds the
 * UserSettings table while keeping its rows: it reads them into memory, drops and recreates the
 * table, then writes each row back. The other reports progress through StatusMessageChanged and
 * creates the UserTagTypes and UserTags tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Converters;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;
using PrinoVex.Printers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Path = System.IO.Path;
using Microsoft.Maui.Storage;
using PrinoVex.Platforms.Windows;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Data.Common;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region User Tags

        /// <summary>
        /// Recreates the UserSettings table and saves all existing user settings again.
        /// </summary>
        private async Task<bool> MigrateTo0_0_50()
        {
            bool result = true;

            // The rows must be read before the drop below, because dropping the table deletes
            // them. Ordering by Id saves them back in their earlier order.
            var userSettings = await _database.Table<Database.Models.UserSettings>().OrderBy(us => us.Id).ToListAsync();

            await _database.DropTableAsync<UserSettings>();
            var createResult = await _database.CreateTableAsync<UserSettings>();
            // The non-short-circuit & keeps any earlier false, and any create result other than
            // Created or Migrated marks the migration as failed.
            result = (createResult == CreateTableResult.Migrated || createResult == CreateTableResult.Created) & result;

            foreach (var userSetting in userSettings)
            {
                await SaveUserSettings(userSetting, false);
            }

            return result;
        }

        /// <summary>
        /// Creates the UserTagTypes and UserTags tables
        /// </summary>
        private async Task<bool> MigrateFrom0_0_26()
        {
            bool success = true;

            // Notify status - start
            StatusMessageChanged?.Invoke(this, "Upgrading database...");

            // Create new tables if they don't exist
            await _database.CreateTableAsync<UserTagTypes>();
            // As with the call above, sqlite-net creates the table if it is missing, or adds new
            // columns to a table that already exists.
            await _database.CreateTableAsync<UserTags>();

            if (!success)
            {
                _Log.LogError("Failed to create UserTagTypes table during upgrade from 0.0.32");
            }

            return success;
        }
        #endregion
    }
}
