/*
 * Brings the wallet and sales tables up to their model shapes with sqlite-net's CreateTableAsync,
 * which creates a missing table or adds missing columns to an existing one. Both methods raise
 * StatusMessageChanged first and return true only if every table call ends as Created or Migrated.
 */
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// This class is responsible for creating the database and all the tables within the database.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> UpdateDatabaseAsync()
    {
        // Keep alle current data as they are, only update the missing fields
        StatusMessageChanged?.Invoke(this, "Upgrading database...");

        CreateTableResult result = await _database.CreateTableAsync<WalletTransactionHistory>();
        var success = result == CreateTableResult.Created || result == CreateTableResult.Migrated;

        // Each call is awaited on its own line before the &&, so later tables are still created
        // after an earlier failure and only the flag records it.
        result = await _database.CreateTableAsync<SalesData>();
        success = success && (result == CreateTableResult.Created || result == CreateTableResult.Migrated);

        result = await _database.CreateTableAsync<SalesDataHistory>();
        success = success && (result == CreateTableResult.Created || result == CreateTableResult.Migrated);

        result = await _database.CreateTableAsync<TransactionIdData>();
        success = success && (result == CreateTableResult.Created || result == CreateTableResult.Migrated);

        return success;
    }

    /// <summary>
    /// Covers only the two sales tables, with the same success rule.
    /// </summary>
    public async Task<bool> UpdateSalesDataTablesAsync()
    {
        StatusMessageChanged?.Invoke(this, "Upgrading database...");

        CreateTableResult result = await _database.CreateTableAsync<SalesData>();
        var success = result == CreateTableResult.Created || result == CreateTableResult.Migrated;

        result = await _database.CreateTableAsync<SalesDataHistory>();
        success = success && (result == CreateTableResult.Created || result == CreateTableResult.Migrated);

        return success;
    }
}
