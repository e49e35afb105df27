/*
 * Saves a result row under the shared database lock. A positive card number is checked with
 * IsNewerRecord, and the row is updated when a local copy exists or inserted otherwise. Unlike the
 * card save, the check here only chooses update or insert and never skips the write.
 */
using PrinoVex.Helpers;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<SytarexResults> SaveSytarexResults(SytarexResults sytarexResult, bool FromNetMQ)
        {
            bool dbLocked = false;
            try
            {
                await LockDb("SaveSytarexResults");
                dbLocked = true;

                // A zero or negative card number writes nothing and returns null, not an empty
                // instance, so callers must handle both outcomes.
                if (0 < sytarexResult.CardNumber)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation(sytarexResult.CardNumber.ToString());
                    }

                    IsNewerRecordResponse isNewerRecordResponse = await IsNewerRecord(sytarexResult);

                    int returnedCount;
                    if (isNewerRecordResponse.RecordExists)
                    {
                        // A result built from a score (SYTAREX/Models) carries no key: the local row's is taken.
                        sytarexResult.ID = isNewerRecordResponse.LocalID;
                        returnedCount = await _database.UpdateAsync(sytarexResult);
                    }
                    else
                    {
                        returnedCount = await _database.InsertAsync(sytarexResult);
                    }

                    // Cleared before unlocking, so an exception thrown by UnlockDb does not make
                    // the catch block unlock a second time.
                    dbLocked = false;
                    UnlockDb("SaveSytarexResults");

                    // Any affected count other than one yields a new empty instance, the same
                    // result as the exception path.
                    return 1 == returnedCount ? sytarexResult : new SytarexResults();
                }
                else
                {
                    dbLocked = false;
                    UnlockDb("SaveSytarexResults");

                    return null;
                }
            }
            catch (Exception ex)
            {
                if (dbLocked)
                {
                    UnlockDb("SaveSytarexResults");
                }
                _Log.LogError(ex, "");
                return new SytarexResults();
            }
        }
    }
}
