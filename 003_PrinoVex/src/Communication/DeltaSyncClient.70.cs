/*
 * Runs one full synchronisation pass: members are synced only when the local data is behind,
 * wallet data is uploaded only when this instance is a payment processor, and then a fixed
 * sequence of table sync and backup calls runs. Each call is awaited before the next begins, so
 * the steps run one at a time in the listed order.
 */
using PrinoVex.Communication.Models;
using System.Text.Json;
using PrinoVex.Database.Models;


namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {

        /// <summary>
        /// With no try/catch here, an exception from any awaited call ends the pass at that point
        /// and skips every later step.
        /// </summary>
        private async Task PerformSync()
        {
            if (await IsBehindOnSync() == true)
            {
                var membersChangedResult = await SyncMembers();
            }

            if (App.Engine.IsPaymentProcessor)
            {

                // Check if the main server is behind. If yes, catch up.
                var hasPendingWalletCheckSumUploads = await App.Db.HasPendingWalletChecksum();
                // When checksums are pending, every wallet record is uploaded before the single
                // transaction upload below, which passes shouldSkipSync as true.
                if (hasPendingWalletCheckSumUploads)
                {
                    // Upload all of our transactions.
                    await UploadAllWalletRecordsAsync();
                }

                // Always do this when we're a payment processor
                var membersResult = await UploadWalletTransaction(shouldSkipSync: true);
            }

            // Always run these methods
            await SyncAttendanceHistory();
            await SyncRegisteredSales();
            await DoDownloadBackup();
            await SyncCalibers();
            await SyncCaliberTypes();
            await SyncAmmunitionCategories();
            await SyncAmmunition();
            await SyncWalletTransactions();
            await DoSalesBackup();
            await SyncAttendanceHistory();
            await SyncAttendanceStatusTypes();
            await SyncMemberCategories();
            await SyncTargets();
            await SyncUserRoles();
            await SyncWeaponCategories();
            await SyncWeaponTypes();
            await SyncUserTagTypes();
            await SyncUserTags();
            await SyncWeapons();
            await SyncCanteenItems();
            await SyncWeaponHandoutHistory();
            await SyncIntroducees();
            await SyncSytarexTypes();
            await SyncSytarexCards();
            await SyncSytarexResults();
            await SyncSettings();
            await SyncUserSettings();
            
        }
    }
}
