using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using CoreUtils = global::PrinoVex.Database.Models.CoreUtils;

namespace PrinoVex.Database
{
    /// 
    /// The main Database class
    /// This class serves as the base of the database and a wrapper around the sqlite driver.
    /// It wraps around the SQLite API for common database operations.
    /// 
    /// This class is the primary data storage and retrieval service. It implements IDisposable
    /// for proper connection cleanup when the database engine is no longer needed.
    /// 
    public partial class DatabaseEngine : IDisposable
    {

        #region [Public Methods]

        /// 
        /// Upgrades the weapons table for database version 0.0.30.
        /// Resets the checkout and maintenance state and regenerates the barcodes.
        /// 
        /// True if the upgrade was successful, false otherwise
        public async Task<bool> UpgradeWeaponsTableToNullableFields()
        {
            try
            {
                // show status message
                StatusMessageChanged?.Invoke(this, "Upgrading database...");

                // create weapons table if it does not exist
                CreateTableResult result = await _database.CreateTableAsync<Weapons>(CreateFlags.None);

                if (result != CreateTableResult.Created && result != CreateTableResult.Migrated) 
                {
                    _Log.LogError("Failed to create Weapons table during upgrade from 0.0.30");

                    return false;
                }

                // get all weapons
                List<Weapons> weapons = await _database.Table<Weapons>().ToListAsync();

                // Set the barcode
                int barcode = 999;
                string barcodePrefix = "Example Shooting Club - weapon - ";
                                
                // Update all weapons with potential null values
                foreach (var weapon in weapons)
                {
                    // Each weapon gets its own try block, so one failed update is logged and the
                    // loop moves on to the remaining weapons.
                    try
                    {
                        // Set checkout status and maintenance enabled to false
                        weapon.IsCheckedOut = false;
                        weapon.MaintenanceEnabled = false;
                        // The flags are set before the barcode call, so they are already false if
                        // barcode generation throws and the fallback runs.
                        weapon.Barcode = GenerateWeaponBarcode(weapon);

                        await _database.UpdateAsync(weapon);
                    }
                    catch (Exception ex)
                    {
                        // Log the failure
                        _Log.LogError(ex, "Failed to update weapon with RowGuid {rowGuid} during upgrade from 0.0.30.", weapon.RowGuid);

                        // The fallback sets the same flags again and only swaps in a numbered
                        // barcode, so a weapon leaves this path in the same state as a normal one.
                        try
                        {
                            // Update the barcode field of the weapon
                            weapon.IsCheckedOut = false;
                            weapon.MaintenanceEnabled = false;
                            // Fallback numbers count down from 999 in three digits: the first
                            // failing weapon gets the prefix plus "999", the second "998".
                            weapon.Barcode = barcodePrefix + barcode.ToString("D3");
                            // The counter moves only after a fallback is assigned, so fallback
                            // barcodes differ even when their update also fails.
                            barcode--;

                            await _database.UpdateAsync(weapon);
                        }
                        catch (Exception fallbackEx)
                        {
                            Debugger.Break();

                            _Log.LogError(fallbackEx, "Failed to update weapon with RowGuid {rowGuid} with fallback barcode during upgrade from 0.0.30.", weapon.RowGuid);
                        }
                    }
                    
                }

                // Individual weapon failures are only logged, so the method returns true whenever
                // the table step and the loop itself finish.
                return true;
            }
            catch (Exception ex) 
            {
                _Log.LogError(ex, "Failed to upgrade Engine");
                Debugger.Break();

                return false;
            }
        }

        /// 
        /// Upgrades the user settings table for database version 0.0.31.
        /// Adds PrinterInkColor and PrinterPaperColor columns.
        /// 
        /// True if the upgrade was successful, false otherwise
        public async Task<bool> UpgradeUserSettingsTableToColorEnum()
        {
            bool upgradeNeeded = true;

            try
            {
                // Show status message
                StatusMessageChanged?.Invoke(this, "Upgrading database...");

                // Get all user settings
                var items = await _database.Table<UserSettings>().ToListAsync();

                CreateTableResult result = await _database.CreateTableAsync<UserSettings>(CreateFlags.None);

                // The AND with the previous value keeps a false result from being turned back to
                // true.
                upgradeNeeded = (result == CreateTableResult.Created || result == CreateTableResult.Migrated) & upgradeNeeded;

                foreach (var item in items)
                {
                    try
                    {
                        // Only missing colours are filled, so a colour a user already chose is
                        // kept.
                        if (item.PrinterInkColor == null)
                        {
                            item.PrinterInkColor = (int)Colors.Black;
                        }

                        if (item.PrinterPaperColor == null)
                        {
                            item.PrinterPaperColor = (int)Colors.White;
                        }

                        // Every row is written back, including rows whose colours were already
                        // set.
                        await _database.UpdateAsync(item);
                        _Log.LogInformation($"Updated settings for user: {item.Username}");
                    }
                    catch (Exception ex)
                    {
                        Debugger.Break();
                        _Log.LogError(ex, $"Failed to update user {item.Username}");
                        // A failure for one user makes the method return false, but the loop still
                        // processes the other users.
                        upgradeNeeded = false;
                    }
                }

                if (!upgradeNeeded)
                {
                    _Log.LogError("Failed to create Weapons table during upgrade from 0.0.31");

                    return upgradeNeeded;
                }
            }
            catch (Exception ex)
            {
                Debugger.Break();
                _Log.LogError(ex, "An error occurred during database upgrade: {error}", ex.Message);
                // Any exception outside the per-user loop also makes the method report failure.
                upgradeNeeded = false;
            }

            return upgradeNeeded;
        }

        #endregion

    }

}
