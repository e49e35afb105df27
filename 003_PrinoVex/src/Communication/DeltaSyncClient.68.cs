/*
 * Parses delta CSV text into attendance history records, keeps only those the store reports as
 * newer by their changed stamp, and saves them in one batch for the current user. Failures in the
 * per-record check, the save and the parsing are logged instead of thrown.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using IResponse = PrinoVex.Communication.Models.IResponse;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    private async Task SaveAttendanceHistoryDeltaSync(string data)
    {
        try
        {
            var table = ParseCsv(data);
            // Parsing runs before this check, so a parse error is still logged even without a
            // user; a UserId of zero or below saves nothing.
            if (this.UserId <= 0)
            {
                return;
            }

            var toSave = new List<AttendanceHistory>();
            foreach (var historyItem in table)
            {
                var item = new AttendanceHistory(historyItem);
                // Because Result defaults to false, a record whose newer-check throws is skipped
                // rather than saved.
                var isNewer = new IsNewerRecordResponse() { Result = false };
                try
                {
                    isNewer = await AttendanceHistory.IsNewerRecordFaster(item.Id, item.ChangedStamp);
                }
                catch (Exception ex)
                {
                    TransactionLog.Add(TransactionType.APISync, TransactionSource.API, "AttendanceHistory.IsNewerRecordFaster", ex, item);
                }

                if (isNewer.Result)
                {
                    toSave.Add(item);
                    continue;
                }
                else
                {
                    // A false Result with a non-null ReturnValue is logged as an older record; a
                    // null one is dropped silently.
                    if (isNewer.ReturnValue != null)
                    {
                        TransactionLog.Add(TransactionType.DataSync, TransactionSource.API,
                            "SaveAttendanceHistoryDeltaSync", $"{item.GetType()} {item.Id} is older than the already stored record! Do not save unless you are forced!",
                            item);
                    }
                }
            }

            
            // This save runs even when toSave is empty.
            var result = await AttendanceHistory.SaveFast(this.UserId, toSave, this);
            if (!result.Result)
            {
                TransactionLog.Add(TransactionType.Warning, TransactionSource.API,
                    $"SaveAttendanceHistoryDeltaSync", $"{result.Exception}");
            }
        }
        catch (Exception ex)
        {
            TransactionLog.Add(TransactionType.Warning, TransactionSource.API, $"SaveAttendanceHistoryDeltaSync",
                $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
        }
    }
}
