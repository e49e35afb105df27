/*
 * Zeroes the cash value of each member's wallet, then empties the sales data, wallet transaction
 * history and sales data history tables.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task CreateCashCompensationTransactions()
    {
        var members = await GetAllMembers();
        foreach (var item in members)
        {
            var wallet = await GetWalletByMemberRowGuid(item.RowGuid);
            wallet.CashValue = 0;
            await SaveWallet(wallet, checkIfWalletExists: false);
        }
        // The tables are cleared only after every wallet is saved, so an exception during the loop
        // leaves all three tables intact.
        await _database.DeleteAllAsync<SalesData>();
        await _database.DeleteAllAsync<WalletTransactionHistory>();
        await _database.DeleteAllAsync<SalesDataHistory>();
    }
}
