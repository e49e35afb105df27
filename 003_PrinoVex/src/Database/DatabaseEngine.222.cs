/*
 * Creates the wallet transaction history table and rebuilds indexes through the shared SQLite
 * connection.
 */
using SQLite;
using PrinoVex.Database.Models;
namespace PrinoVex.Database;

public partial class DatabaseEngine:  IDisposable
{
    public async Task<bool> CreateWalletTransactionHistoryTable()
    {
        var sqlResul = await _database.CreateTableAsync<WalletTransactionHistory>();
        // True only for a newly created table; an existing or migrated table returns false.
        var created = sqlResul == CreateTableResult.Created;

        return created;
    }

    public async Task<bool> RebuildIndexes()
    {
        return await UpdateIndexes();
    }

}
