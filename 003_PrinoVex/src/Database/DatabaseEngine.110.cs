/*
 * Adds write-semaphore acquisition and member existence checks to the database engine. One method
 * waits until it holds exclusive write access, and the others look up shooter records by row GUID
 * or by Lid_NR.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        public async Task UnlockDatabaseAsync(string name)
        {
            App.Engine.DatabaseSendingData();
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"Locking from: {name}");
            // Blocks for at most 10 ms per attempt and then awaits 10 ms, so most of the wait is
            // not spent blocking a thread. It keeps retrying until the semaphore is taken, with no
            // time limit.
            while (!_DbWriteSemaphore.WaitOne(10))
            {
                await Task.Delay(10);
            }
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"Locked from: {name}");
        }
        public async Task<bool> GetRecordByMemberRowGuid(Guid memberRowGuid)
        {
            ShooterDataModel? record = await _database.Table<ShooterDataModel>().Where(x => x.RowGuid == memberRowGuid).FirstOrDefaultAsync();
            // Returns true only when a row with that GUID exists.
            return record != null;
        }
        public async Task<bool> MemberByRowGuidNeedsBroadcast(PrinoVex.Communication.Models.MemberChangedDateResponse shooterDataModel)
        {
            ShooterDataModel existingShooterRecord = await GetRecord<ShooterDataModel>(shooterDataModel.MemberRowGuid);
            // A record with an empty RowGuid counts as no match, so the check falls back to
            // Lid_NR, where a value of 0 also counts as not found.
            if (Guid.Empty != existingShooterRecord.RowGuid) return true;
            existingShooterRecord = await GetRecordByLid_NR<ShooterDataModel>(shooterDataModel.Lid_NR);
            if (existingShooterRecord.Lid_NR != 0) return true;
            return false;
        }
    }
}
