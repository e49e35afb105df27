/*
 * Records database schema upgrades by appending DatabaseVersion rows through the shared _database
 * connection. IncrementHotfixVersion builds the next hotfix number from the cached _version, and
 * loads that cache first when it is null. Each UpgradeFrom method instead writes one fixed hotfix
 * number. Every method reports success as at least one inserted row.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Reads _version but does not assign it, so the cached value keeps the old number after the
    /// insert. For example, a cached hotfix 21 produces a new row with 22.
    /// </summary>
    private async Task<bool> IncrementHotfixVersion()
    {
        if (_version is null)
            await TryGetDatabaseVersion();

        var version = new DatabaseVersion()
        {
            HotfixVersion = _version!.HotfixVersion! + 1,
            UpgradeDate = DateTime.Now,
        };

        // sqlite-net's InsertAsync returns the number of rows added, so zero means nothing was
        // stored and the method returns false.
        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_18()
    {
        // The number written is fixed. The row holds 18 whatever version is currently stored, with
        // the upgrade time taken from the local clock.
        var version = new DatabaseVersion
        {
            HotfixVersion = 18,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_21()
    {
        var version = new DatabaseVersion
        {
            HotfixVersion = 21,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_3()
    {
        var version = new DatabaseVersion()
        {
            HotfixVersion = 3,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_4()
    {
        var version = new DatabaseVersion()
        {
            HotfixVersion = 4,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_5()
    {
        var version = new DatabaseVersion()
        {
            HotfixVersion = 5,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }
    
    private async Task<bool> UpgradeFrom0_0_0_8()
    {
        var version = new DatabaseVersion()
        {
            HotfixVersion = 9,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }

    private async Task<bool> UpgradeFrom0_0_0_16()
    {
        var version = new DatabaseVersion()
        {
            HotfixVersion = 16,
            UpgradeDate = DateTime.Now,
        };

        return await _database.InsertAsync(version) > 0;
    }
}
