/*
 * Saves a wallet transaction history record, updating a stored copy only when this one is newer or
 * inserting it when none exists, then may refresh the member's wallet.
 */
using PrinoVex;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<WalletTransactionHistory?> UpdateWalletTransactionHistory(WalletTransactionHistory walletTransactionHistory, bool fromNetMQ)
    {
        int result = 0;

        // Only write the CRR if it is newer or there is no existing CRR
        IsNewerRecordResponse response = await this.IsNewerRecord(walletTransactionHistory, true);
        if (response.RecordExists)
        {
            if (response.IsNewerRecord)
            {
                result = await _database.UpdateAsync(walletTransactionHistory);

                UnlockDb("UpdateWalletTransactionHistory");

                // After an update, the wallet is refreshed only when this engine is the payment
                // processor; the insert branch has no such check.
                if (App.Engine.IsPaymentProcessor)
                {
                    await UpdateWallet(walletTransactionHistory.MemberRowGuid, fromNetMQ);
                }
            }
            else
            {
                // A stored record that is not older is left unchanged, and the incoming one is
                // only logged.
                _Log.LogInformation("{json}", JsonConvert.SerializeObject(walletTransactionHistory));
            }
        }
        else
        {
            _Log.LogInformation("Unable to UpdateWalletTransactionHistory to the database.");

            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Received new Sales historory record using MQ: {json}", JsonConvert.SerializeObject(walletTransactionHistory));
            }

            result = await _database.InsertAsync(walletTransactionHistory);

            UnlockDb("UpdateWalletTransactionHistory");

            // A result of 1 means one row was inserted; otherwise no wallet refresh happens.
            if (1 == result)
            {
                await UpdateWallet(walletTransactionHistory.MemberRowGuid, fromNetMQ);
            }
        }

        // Returns the object passed in on every branch, even when nothing was written.
        return walletTransactionHistory;
    }
}
