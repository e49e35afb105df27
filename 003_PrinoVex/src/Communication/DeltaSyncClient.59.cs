using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Delta sync client that only downloads records that are newer on the server.
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        public override async Task<bool> getModules()
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("[ DELTA ] - getModules");

            // Without a connection the method returns false before any server call, so no local
            // table is touched.
            if (!CheckForInternetConnection())
                return false;

            // Step 1 & 2: Check if sync is necessary and get changedDate response
            var changedDates = await GetMemberChangedDates();
            
            // No sync needed if server returned empty (no changes detected)
            if (changedDates == null || changedDates.Count == 0)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("[ DELTA ] - No server changes detected, sync skipped");
                // An empty or null change list counts as success: there is nothing to download.
                return true;
            }

            // Step 3: For each changed date, check if local record is newer and download
            foreach (var serverRecord in changedDates)
            {
                string tableName = serverRecord.recordName;
                DateTime serverChangedDate = serverRecord.changedDate;

                // Validate if the server record is newer than local
                var validationResult = await IsNewerRecordCheck(tableName, serverChangedDate);
                
                // A null validation result is treated like "not newer", so a table whose check
                // fails is skipped silently rather than downloaded.
                if (validationResult == null || !validationResult.isNewer)
                {
                    // Server record is not newer, skip
                    continue;
                }

                // Download the changed records from the server
                var downloaded = await DownloadChangedRecords(tableName);
                if (!downloaded)
                {
                    // A failed table marks the whole run as unsuccessful through _isSuccessfull
                    // but does not stop the loop; the remaining tables are still tried, and the
                    // method still returns true.
                    _isSuccessfull = false;
                    continue;
                }
            }

            // True means the sync ran, not that every table downloaded; callers must check
            // _isSuccessfull for per-table failures.
            return true;
        }

        /// <summary>
        /// Interactive variant of getModules: same per-table rules, but sends
        /// SyncStatusUpdateMessage progress text through WeakReferenceMessenger.Default and totals
        /// the downloaded record counts.
        /// </summary>
        public override async Task<bool> getModulesUserInteractive()
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("[ DELTA ] - getModulesUserInteractive");

            // The user is loaded before the connection check, so it is set even when the method
            // then returns false.
            _User = await _sharedModuleService.LoadUser();

            if (!CheckForInternetConnection())
                return false;

            WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage("Controleren op wijzigingen..."));

            // Step 1 & 2: Check if sync is necessary and get changedDate response
            var changedDates = await GetMemberChangedDates();
            
            // No sync needed if server returned empty (no changes detected)
            if (changedDates == null || changedDates.Count == 0)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("[ DELTA ] - No server changes detected, sync skipped");
                
                WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage("Geen wijzigingen gevonden"));
                return true;
            }

            WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage($"{changedDates.Count} tabellen met wijzigingen gevonden..."));

            int totalTables = changedDates.Count;
            int currentTable = 0;
            int totalRecordsUpdated = 0;

            // Step 3: For each changed date, check if local record is newer and download
            foreach (var serverRecord in changedDates)
            {
                // Incremented before any skip, so the shown position counts every table, including
                // skipped and failed ones; e.g. 3 of 5 tables changed still shows 1/5 to 5/5.
                currentTable++;
                string tableName = serverRecord.recordName;
                DateTime serverChangedDate = serverRecord.changedDate;

                WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage($"Verwerken van {tableName} ({currentTable}/{totalTables})..."));

                // Validate if the server record is newer than local
                var validationResult = await IsNewerRecordCheck(tableName, serverChangedDate);
                
                if (validationResult == null || !validationResult.isNewer)
                {
                    // Server record is not newer, skip
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"[ DELTA ] - Skipping {tableName}: local record is up-to-date");
                    continue;
                }

                // Download the changed records from the server
                var downloaded = await DownloadChangedRecords(tableName);
                if (!downloaded)
                {
                    _isSuccessfull = false;
                    WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage($"Fout bij downloaden van {tableName}"));
                    continue;
                }

                // _lastRecordCount is read right after DownloadChangedRecords, so it must hold the
                // count from that call; reading it after another download would add the wrong
                // table's count.
                totalRecordsUpdated += _lastRecordCount;
                WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage($"{tableName} bijgewerkt ({_lastRecordCount} records)"));
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"[ DELTA ] - getModulesUserInteractive complete, {totalRecordsUpdated} records updated");

            WeakReferenceMessenger.Default.Send<SyncStatusUpdateMessage>(new SyncStatusUpdateMessage($"Synchronisatie voltooid! ({totalRecordsUpdated} records bijgewerkt)"));
            // Gives the final message half a second on screen before the method returns.
            await Task.Delay(500);

            return true;
        }
    }
}
