/*
 * Saves a SytarexResults record and announces the change to listeners. A record missing its type
 * or card GUID is logged and returned before the database lock is taken. Otherwise the lock is
 * held around a newer-record check and an update or insert, and it is released on every path after
 * that. Only saves that succeed fire SytarexResultsChangedEvent. Locally made changes are also
 * passed to the message queue, and records that came in over NetMQ are not.
 */
using PrinoVex;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<SytarexResults> SaveSytarexResults(SytarexResults sytarexResult, bool FromNetMQ)
    {
        if (Guid.Empty == sytarexResult.SytarexTypeRowGuid || Guid.Empty == sytarexResult.SytarexCardRowGuid)
        {
            _Log.LogWarning("Attempting to save an SYTAREX result with missing required fields. SytarexTypeRowGuid: {sytarexTypeRowGuid}, SytarexCardRowGuid: {sytarexCardRowGuid}, CardNumber: {cardNumber}",
                sytarexResult.SytarexTypeRowGuid, sytarexResult.SytarexCardRowGuid, sytarexResult.CardNumber);
            return sytarexResult;
        }

        await LockDb("SaveSytarexResults");

        // Only local edits are stamped with the current time. Records received over NetMQ keep
        // their incoming LastChangeDate.
        if (!FromNetMQ)
            sytarexResult.LastChangeDate = DateTime.Now;

        IsNewerRecordResponse response;
        try
        {
            response = await IsNewerRecord(sytarexResult, FromNetMQ);
        }
        catch
        {
            UnlockDb("SaveSytarexResults");
            throw;
        }
        // The newer-record result is used only for NetMQ input. Local saves go ahead whatever it
        // says.
        if (FromNetMQ && !response.IsNewerRecord)
        {
            UnlockDb("SaveSytarexResults");
            return sytarexResult;
        }

        try
        {
            // A non-empty RowGuid means the row already exists and is updated. An empty one means
            // it is inserted.
            if (sytarexResult.RowGuid != Guid.Empty)
            {
                int updated = await _Database.UpdateAsync(sytarexResult);
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Updating SYTAREX result: {json}", JsonConvert.SerializeObject(sytarexResult));
                UnlockDb("SaveSytarexResults");

                // If zero rows are updated, the record is returned with no event and no
                // message-queue notice.
                if (1 == updated)
                {
                    if (!FromNetMQ)
                        App.Engine.MessageQueue.SytarexResultUpdated(sytarexResult);
                    SytarexResultsChangedEvent?.Invoke(this, sytarexResult);
                    return sytarexResult;
                }
                return sytarexResult;
            }
            else
            {
                int inserted = await _Database.InsertAsync(sytarexResult);
                UnlockDb("SaveSytarexResults");

                if (1 != inserted)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Unable to SaveSytarexTypes to the database.");
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("{json}", JsonConvert.SerializeObject(sytarexResult));
                    return sytarexResult;
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so callers get the same object back whether or
            // not it was saved.
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "Unable to save SYTAREX result.");
            UnlockDb("SaveSytarexResults");
            return sytarexResult;
        }

        // This is reached only after an insert that wrote exactly one row.
        if (!FromNetMQ)
            App.Engine.MessageQueue.SytarexResultUpdated(sytarexResult);
        SytarexResultsChangedEvent?.Invoke(this, sytarexResult);
        return sytarexResult;
    }
}
