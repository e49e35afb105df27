/*
 * Unpacks sales-history and wallet-transaction event arguments, passes each payload and its
 * FromNetMQ flag to the matching save routine, and logs exceptions instead of rethrowing them.
 */
using SQLite;
using PrinoVex.Converters;
using PrinoVex.Core;
using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{

    #region SalesDataHistory

        public async Task SaveSalesDataHistoryAsync(SalesDataHistoryEventArgs args)
        {
            try
            {
                await SaveSalesDataHistory(args.SalesDataHistory, args.FromNetMQ);
            }
            catch(Exception ex)
            {
                // A failed save is logged but not rethrown, so the awaiting caller cannot detect
                // it.
                App.Logger.ExceptionError(ex);
            }
        }

    #endregion

    #region WalletTransactionHistory

        public async Task SaveWalletTransactionHistoryListAsync(WalletTransactionHistoryEventArgs args)
        {
            try
            {
                await SaveWalletTransactionHistoryList(args.WalletTransactionHistory, args.FromNetMQ);
            }
            catch(Exception ex)
            {
                // Same as the sales handler: errors surface only in the log.
                App.Logger.ExceptionError(ex);
            }
        }

    #endregion

}
