/*
 * Saves caliber types and calibers to the local database, either from local edits or from records
 * a peer sends over NetMQ (FromNetMQ true). Each save takes the database lock for its whole run
 * and first asks IsNewerRecordThenUpdateLocalRecord whether the record is newer and whether it
 * already exists locally. It then inserts or updates, and releases the lock in finally. Both
 * methods return the object they were given, with its ID and RowGuid possibly changed.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;
public partial class DatabaseEngine  : IDisposable
{
        /// <summary>
        /// A write that doesn't affect exactly one row is only logged, so the caller gets the
        /// object back either way; only exceptions reach the caller.
        /// </summary>
        public async Task<CaliberTypes> SaveCaliberType(CaliberTypes caliberTypes, bool FromNetMQ = false)
        {
            await LockDb("SaveCaliberType");

            try
            {
                IsNewerRecordResponse isNewerRecordResponse = await IsNewerRecordThenUpdateLocalRecord(DatabaseEntity.CaliberTypes, caliberTypes.ID, caliberTypes.RowGuid, caliberTypes.LastWriteTimeUTC, FromNetMQ);
                // A peer record that isn't newer is returned unchanged with nothing written. Local
                // saves go on whatever the response says.
                if (FromNetMQ && !isNewerRecordResponse.IsNewerRecord)
                {
                    return caliberTypes;
                }

                int RC;
                // A peer's ID comes from the peer's database, so when no matching local record
                // exists the ID is cleared and the record is inserted instead of updated.
                if (caliberTypes.ID != 0 && FromNetMQ && !isNewerRecordResponse.RecordExists)
                {
                    _Log.LogInformation("SaveCaliberType(). Reset the ID to 0 for CaliberTypeID: {caliber_types}", caliberTypes.ID);
                    caliberTypes.ID = 0;
                }

                if (caliberTypes.ID == 0)
                {
                    if (isNewerRecordResponse.RecordExists || FromNetMQ)
                    {
                        _Log.LogInformation("SaveCaliberType(). Received a caliber type with a DB ID whereas expected 0!");
                    }

                    // Local inserts get a fresh RowGuid; a peer record keeps the peer's RowGuid so
                    // its later updates match this row.
                    if (!FromNetMQ || caliberTypes.RowGuid == Guid.Empty)
                        caliberTypes.RowGuid = Guid.NewGuid();
                    RC = await _database.InsertAsync(caliberTypes);
                }
                else
                {
                    RC = await _database.UpdateAsync(caliberTypes);
                }

                // RC is the affected-row count. For example, updating an ID that has no local row
                // gives 0, which is logged rather than thrown.
                if (RC != 1)
                {
                    string err = "Updated record not found: " + JsonConvert.SerializeObject(caliberTypes);
                    _Log.LogError(err);
                    return caliberTypes;
                }

                return caliberTypes;
            }
            catch (Exception ex)
            {
                if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError(ex.Message);
                // The bare throw keeps the original stack trace, and finally still releases the
                // lock.
                throw;
            }
            finally
            {
                // Releasing in finally frees the lock on the early returns and on exceptions,
                // using the same name passed to LockDb.
                UnlockDb("SaveCaliberType");
            }
        }

        /// <summary>
        /// Same steps as SaveCaliberType, applied to DatabaseEntity.Caliber rows.
        /// </summary>
        public async Task<Caliber> SaveCaliber(Caliber caliber, bool FromNetMQ = false)
        {
            await LockDb("SaveCaliber");

            try
            {
                IsNewerRecordResponse isNewerRecordResponse = await IsNewerRecordThenUpdateLocalRecord(DatabaseEntity.Caliber, caliber.ID, caliber.RowGuid, caliber.LastWriteTimeUTC, FromNetMQ);
                if (FromNetMQ && !isNewerRecordResponse.IsNewerRecord)
                {
                    return caliber;
                }

                int RC;
                if (caliber.ID != 0 && FromNetMQ && !isNewerRecordResponse.RecordExists)
                {
                    // Logs the full peer record before its foreign ID is cleared.
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(caliber));

                    caliber.ID = 0;
                }

                if (caliber.ID == 0)
                {
                    if (isNewerRecordResponse.RecordExists || FromNetMQ)
                    {
                        _Log.LogInformation("SaveWeaponCategory(). Received a weapon category with a DB ID whereas expected 0!");
                    }

                    if (!FromNetMQ || caliber.RowGuid == Guid.Empty)
                        caliber.RowGuid = Guid.NewGuid();
                    RC = await _database.InsertAsync(caliber);
                }
                else
                {
                    RC = await _database.UpdateAsync(caliber);
                }

                if (RC != 1)
                {
                    string err = "Updated record not found: " + JsonConvert.SerializeObject(caliber);
                    _Log.LogError(err);
                    return caliber;
                }

                return caliber;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex.Message);
                throw;
            }
            finally
            {
                UnlockDb("SaveCaliber");
            }
        }
}
