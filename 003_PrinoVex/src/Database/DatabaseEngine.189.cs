/*
 * Persists wallets and user tag types to the SQLite store. Each save first awaits LockDb, then
 * asks IsNewerRecord whether the row already exists. Wallet saves that arrive from the message bus
 * are dropped on a payment processor. Saved user tag types are published to the message queue and
 * raised through UserTagTypeChanged with their RowGuid.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

// ReSharper disable LocalizableElement
// ReSharper disable RedundantBoolCompare
namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Subscribers receive the saved tag type's RowGuid as newData, not the object itself.
        /// </summary>
        public delegate void UserTagTypeChangedHandler(object sender, string newData);
        public event UserTagTypeChangedHandler? UserTagTypeChanged;

        public async Task<Wallet> SaveWallet(Wallet wallet, bool FromNetMQ = false)
        {
            await LockDb("SaveWallet");

            // On a payment processor, a bus-sourced wallet is returned unchanged and nothing is
            // written; local saves still proceed.
            if (FromNetMQ)
            {
                if (App.Engine.IsPaymentProcessor)
                {
                    _Log.LogInformation("Payment processor should neer receive wallet updates over the message bus!");
                    return wallet;
                }
            }
            // This only logs; a nonzero ID from the bus is still resolved by the existence check
            // below.
            if (wallet.ID != 0 & FromNetMQ)
            {
                _Log.LogInformation("SaveWallet(). Received a wallet with a DB ID whereas expected 0!");
            }

            var RecordExists = await IsNewerRecord(wallet);

            // With no matching record the incoming ID is discarded, e.g. a wallet with ID 7
            // unknown locally is stored with ID 0.
            if (!RecordExists.RecordExists)
            {
                _Log.LogInformation("SaveWallet(). Reset the ID to 0 for WalletID: {wallet}", wallet.ID);
                wallet.ID = 0;
            }
            // Passing true makes the save recursive, so related child objects are written along
            // with the wallet.
            _ = await _database.InsertOrReplaceWithChildrenAsync(wallet, true);
            _Log.LogInformation("{json}", JsonConvert.SerializeObject(wallet));
            return wallet;
        }

        public async Task<UserTagTypes> SaveUserTagType(UserTagTypes userTagType)
        {
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("SaveUserTagType: {userTagType}", userTagType.TagName);

            try
            {
                await LockDb("SaveUserTagType");

                var RecordExists = await IsNewerRecord(userTagType);

                if (RecordExists.RecordExists)
                {
                    // Only existing rows have their unique key rewritten before updating; new rows
                    // go straight to InsertAsync.
                    await RewriteUniqueKey(userTagType);
                    _ = await _database.UpdateAsync(userTagType);

                    App.Engine.MessageQueue.UserTagTypeUpdated(userTagType);
                    UserTagTypeChanged?.Invoke(this, userTagType.RowGuid);
                    return userTagType;
                }
                else
                {
                    _ = await _database.InsertAsync(userTagType);

                    App.Engine.MessageQueue.UserTagTypeUpdated(userTagType);
                    UserTagTypeChanged?.Invoke(this, userTagType.RowGuid);
                    return userTagType;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller gets its own object back
                // whether or not the save succeeded.
                if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError(ex, "SaveUserTagType: {message}", ex.Message);
            }
            return userTagType;
        }
    }
}
