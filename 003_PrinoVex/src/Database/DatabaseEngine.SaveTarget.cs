/*
 * Saves a Target under a database lock, either inserting it or updating an existing row depending
 * on what IsNewerRecord reports. Records arriving with FromNetMQ set are written only when they
 * are flagged as newer, and after a one-row write they are passed on to
 * App.Engine.MessageQueue.TargetUpdated. Each one-row write raises OnTargetsChanged. Exceptions
 * are logged and the target is returned instead of thrown.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<Target> SaveTarget(Target target, bool FromNetMQ = false)
        {
            // Belangrijke notities betrffende syncen vanaf MAIN DB
            // - primary key is de RowGuid en NIET het AUDO ID. Bij het syncen is het je hierop baserend te doen. 
            
            try
            {
                await LockDb("SaveTarget"); 

                // Only local saves are stamped, and this happens before the check below. Incoming
                // records keep the LastChangeDate they arrived with.
                if (!FromNetMQ) target.LastChangeDate = DateTime.Now;
                var RecordState = await IsNewerRecord(target, FromNetMQ); 

                // An incoming record that is not newer is dropped without a write, so the lock is
                // released here before the early return.
                if (FromNetMQ && !RecordState.IsNewerRecord)
                {
                    UnlockDb("SaveTarget");
                    return target;
                }

                if (RecordState.RecordExists)
                {
                    // bij PRIMARY key probleemsituatie MAIN: deel 2
                    if (FromNetMQ) await RewriteUniqueKey(target); 

                    int i = await _database.UpdateAsync(target);
                    UnlockDb("SaveTarget");

                    // Notifications run only when exactly one row was affected. A count of zero
                    // still returns the target, but with no event.
                    if (i == 1)
                    {
                        if (FromNetMQ)
                        {
                            App.Engine.MessageQueue.TargetUpdated(target); // zend naar alle tablets
                        }

                        OnTargetsChanged?.Invoke(this, EventArgs.Empty);
                    }
                    return target;

                }
                else
                {
                    // A record that arrives from outside and is not yet stored is inserted with ID
                    // reset to 0, so the sender's database ID is not reused.
                    if (target.ID != 0 && FromNetMQ)
                    {
                        _Log.LogInformation("SaveTarget(). Received a target with a DB ID whereas expected 0!");
                        if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("{json}", JsonConvert.SerializeObject(target));
                        target.ID = 0;
                    }

                    // Local inserts get a fresh RowGuid, while incoming inserts keep the sender's
                    // RowGuid, which the note above names as the sync key.
                    if (!FromNetMQ) target.RowGuid = Guid.NewGuid();  // NIEUWE RECORD!
                    int i = await _database.InsertAsync(target);
                    UnlockDb("SaveTarget");

                    if (i == 1)
                    {
                        if (FromNetMQ)
                        {
                            App.Engine.MessageQueue.TargetUpdated(target); // zend naar alle tablets
                        }

                        OnTargetsChanged?.Invoke(this, EventArgs.Empty);
                    }

                    return target;
                }

            }
            catch (Exception ex)
            {
                if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError(ex.ToString());
                if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("{json}", JsonConvert.SerializeObject(target));
                UnlockDb("SaveTarget");
                return target;
            }
            finally
            {
                UnlockDb("SaveTarget"); // to be sure!
            }
               
        }

    }
}
