/*
 * Saves a Caliber record and skips the save when the "SaveCaliber" lock flag is already set. It
 * picks insert or update from the record's ID and from whether the record came from the message
 * queue. After a successful local save, it publishes the record to the message queue. Records that
 * arrive from the queue are stored but not published again.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;


namespace PrinoVex.Database;


public partial class DatabaseEngine
{
    /// <summary>
    /// Saves a Caliber to the database. A Caliber without ID, or one received from the message queue that does not exist yet, is inserted; otherwise it is updated.
    /// </summary>
    /// <returns>The saved Caliber; null when a save is already running.</returns>
    public async Task<Caliber> SaveWeaponCategory(Caliber caliber, bool FromNetMQ = false)
    {
        // A concurrent call does not wait: it returns null despite the non-nullable return type,
        // so callers must handle null.
        if (_DataBaseIsLocked.ContainsKey("SaveCaliber") && _DataBaseIsLocked["SaveCaliber"] == true)
            return null!;
        LockDb("SaveCaliber");
        if (_Log.IsEnabled(LogLevel.Information))
            _Log.LogInformation($"SaveWeaponCategory()");
        try
        {
            var updateEntry = false;
            // A record with ID 0 skips the existence check and is always inserted.
            if (caliber.ID != 0)
            {
                if (!FromNetMQ)
                    caliber.LastChangeDate = DateTime.Now;
                var response = await IsNewerRecord(caliber, FromNetMQ);
                // Local edits with a nonzero ID always update. Queue records update only if they
                // already exist locally. For example, a queue record with ID 7 that IsNewerRecord
                // reports missing is inserted instead.
                updateEntry = !FromNetMQ || response.RecordExists;
            }

            if (!updateEntry)
            {
                if (caliber.ID != 0 && FromNetMQ)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("SaveWeaponCategory(). Reset the ID to 0 for WeaponCategoryID: {caliber}", caliber.ID);
                    // A queue record that is missing locally drops its incoming ID before the
                    // insert.
                    caliber.ID = 0;
                }
                // Only local inserts get a fresh RowGuid; queue records keep the RowGuid they
                // arrived with.
                if (!FromNetMQ)
                    caliber.RowGuid = Guid.NewGuid();
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("SaveCaliber(). Create entry for CaliberID: {caliber}", caliber.ID);

                var result = await _database.InsertAsync(caliber);
                // The lock is released right after the write. The shared release below covers
                // failed writes and exceptions as well.
                UnlockDb("SaveCaliber");
                switch (result)
                {
                    case 1:
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("Weapon Category saved to database.");
                        if (!FromNetMQ)
                            _ = App.Engine.MessageQueue.CaliberUpdated(caliber);
                        return caliber;

                    default:
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("Unable to SaveWeaponCategory to the database.");
                        break;
                }

            }
            else
            {
                if (!FromNetMQ)
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("SaveCaliber(). Update entry for CaliberID: {caliber}", caliber.ID);
                await RewriteUniqueKey(caliber);
                var result = await _database.UpdateAsync(caliber);
                UnlockDb("SaveCaliber");
                switch (result)
                {
                    case 1:
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("Weapon Category saved to database.");
                        if (!FromNetMQ)
                            _ = App.Engine.MessageQueue.CaliberUpdated(caliber);
                        return caliber;

                    default:
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("Unable to SaveWeaponCategory to the database.");
                        break;
                }
            }
        }
        catch (JsonException json)
        {
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError("SaveWeaponCategory() Json Exception: {jsonException}", json);
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError("SaveWeaponCategory() Exception: {exception}", ex);
        }
        // This release runs only when the write affected no single row or threw. Queue callers
        // then get their input back, and local callers get a new empty Caliber.
        UnlockDb("SaveCaliber");
        if (FromNetMQ)
            return caliber;
        return new Caliber();
    }
}
