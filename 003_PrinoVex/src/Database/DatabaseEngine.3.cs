/*
 * Database engine helpers: an error for a missing password, a name test for cash-skimmed sales
 * lines, and two launchers of background work.
 */
using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private void ThrowDatabasePasswordNotSet()
    {
        throw new ApplicationException(
            "Database password is not set. Please set the password in the App.Engine.DatabasePassword property.");
    }

    private bool IsCashSkimmedLineItem(SalesData salesData)
    {
        // Ordinal, case-sensitive substring match, so any name containing the marker counts.
        return salesData.LineItemName.Contains(CashSkimmedLineItemName);
    }

    private void OnWalletChanged(WalletEventArgs args)
    {
        // The discarded task lets the caller return at once, and exceptions from the work are not
        // observed here.
        _ = Task.Run(() => ProcessWalletChangedAsync(args));
    }

    private void StartUserDataUpdate()
    {
        _ = Task.Run(UpdateUserDataInBackgroundAsync);
    }
}
