/*
 * Saves a caliber type record that was either made locally or received over NetMQ. A zero ID
 * inserts a new row, and any other ID updates the existing row. Local saves stamp the change date
 * and broadcast the saved record through the message queue. Received records are inserted only
 * when IsNewerRecord reports them newer. Every failure path returns a new empty CaliberTypes
 * instead of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Metadata;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// On success the same instance passed in is returned, so callers can tell failure apart by
        /// getting back a different, empty object.
        /// </summary>
        public async Task<CaliberTypes> SaveCaliberType(CaliberTypes caliberTypes, bool FromNetMQ)
        {
            try
            {
                if (0 == caliberTypes.ID)
                {
                    if (!FromNetMQ)
                    {
                        // Only local creations get the current time; a received record keeps the
                        // date it arrived with.
                        caliberTypes.LastChangeDate = DateTime.Now;
                    }
                    IsNewerRecordResponse isNewerRecordResponse = await this.IsNewerRecord(caliberTypes, FromNetMQ);
                    // A local insert goes ahead whatever the check says; a received one goes ahead
                    // only when it is newer.
                    if (!FromNetMQ || isNewerRecordResponse.IsNewerRecord)
                    {
                        // This runs before logging and inserting, so both see the rewritten key.
                        await this.RewriteUniqueKey(caliberTypes);
                        if (_Log.IsEnabled(LogLevel.Information))
                        {
                            _Log.LogInformation("{json}", JsonConvert.SerializeObject(caliberTypes));
                        }
                        int Inserted = await this._database.InsertAsync(caliberTypes);
                        if (1 == Inserted)
                        {
                            // Other devices are notified only of a local change after exactly one
                            // row changed, so a failed or received write is never broadcast.
                            if (!FromNetMQ) App.Engine.MessageQueue.CaliberTypesUpdated(caliberTypes);
                            return caliberTypes;
                        }
                        // A write that changes any row count other than one calls UnlockDb before
                        // returning the empty result.
                        UnlockDb(nameof(SaveCaliberType));
                        return new CaliberTypes();
                    }
                    _Log.LogInformation("Something went wrong trying to create a new record with ID 0.");
                    return new CaliberTypes();
                }
                else
                {
                    // Updates skip the date stamping and newer-record check done for inserts, for
                    // both local and received records.
                    int Saved = await this._database.UpdateAsync(caliberTypes);
                    if (1 == Saved)
                    {
                        if (!FromNetMQ) App.Engine.MessageQueue.CaliberTypesUpdated(caliberTypes);
                        return caliberTypes;
                    }
                    UnlockDb(nameof(SaveCaliberType));
                    _Log.LogInformation("Unable to SaveMember to the database.");
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("{json}", JsonConvert.SerializeObject(caliberTypes));
                    }
                    return new CaliberTypes();
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new CaliberTypes();
            }
        }
    }
}
