/*
 * Wallet history updates are allowed only after a newer-record check made under a database lock.
 * Tagged weapons that have no barcode get one generated and saved. Both methods catch exceptions
 * and log them instead of rethrowing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<WalletTransactionHistory> UpdateWalletTransactionHistory(WalletTransactionHistory walletTransactionHistory, double Amount)
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("");

            // The lock is held across the newness check, and both the success path and the
            // exception path release it before returning.
            await LockDb("WalletTransactionHistory");

            try
            {
                var Value = 0;

                var isNewer = await IsNewerRecord(walletTransactionHistory, true);

                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("");

                // A stale record lands in the catch block, so the caller gets a fresh empty
                // WalletTransactionHistory instead of its input.
                if (!isNewer) throw new Exception("");


                var result = 1;
                if (1 == result)
                {
                    UnlockDb("UpdateWalletTransactionHistory");

                    if (App.Engine.IsPaymentProcessor)
                        return walletTransactionHistory;
                    else
                        return walletTransactionHistory;
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                UnlockDb("UpdateWalletTransactionHistory");
                return new WalletTransactionHistory();
            }

            return walletTransactionHistory;
        }

        public async Task CorrectTaggedWeaponsBarcodes()
        {
            try
            {
                var TaggedWeapons = await GetWeaponsUnFiltered(true);
                foreach (var WeaponItem in TaggedWeapons)
                {
                    var SameNumberWeapons = await GetWeaponByNumber(WeaponItem.WeaponClubNumber);
                    // Club numbers shared by several weapons are skipped. For example, two weapons
                    // both numbered 12 are left exactly as they are.
                    if (SameNumberWeapons.Count > 1)
                        continue;

                    // Existing barcodes are never overwritten; only null or empty ones are filled.
                    if (string.IsNullOrEmpty(WeaponItem.Barcode))
                    {
                        WeaponItem.Barcode = GenerateWeaponBarcode(WeaponItem);
                        await SaveWeapon(WeaponItem, false);
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure ends the whole pass, and weapons saved before it stay saved.
                _Log.LogError(ex, "");
            }            
        }
    }
}
