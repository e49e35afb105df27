/*
 * Records a database upgrade when the stored version matches a major-version constant.
 * UpdateDatabase checks that the version table holds exactly one row and parses that row's version
 * string to an int. A missing table or an unparsable string leaves the value at 0. Only a value
 * equal to BrivevioConstants.cMajorVersion leads to UpgradeDatabase, which inserts a copy of the
 * given version with a hotfix number picked from the stored version string and stamped with the
 * current time. It then sets _DatabaseUpgraded, and errors there are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using SQLite;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    ///     Update database to a specific version if needed
    /// </summary>
    public async Task UpdateDatabase(DatabaseVersion version)
    {
        int currentVersion = 0;
        bool isDbAvailable = await CheckDatabaseVersionTable();

        if (isDbAvailable)
        {
            DatabaseVersion currentDatabaseVersion = await GetCurrentVersion();
            int.TryParse(currentDatabaseVersion.Version, out currentVersion);
        }

        switch (currentVersion)
        {
            case BrivevioConstants.cMajorVersion:
                await UpgradeDatabase(version);
                break;
        }
    }

    public async Task<bool> CheckDatabaseVersionTable()
    {
        AsyncTableQuery<DatabaseVersion>? databaseVersionTable = _database.Table<DatabaseVersion>();

        try
        {
            // Zero rows or several rows both return false; only exactly one row counts as
            // available.
            return await databaseVersionTable!.CountAsync() == 1;
        }
        catch (SQLiteException ex)
        {
            _logger.LogException("CheckDatabaseVersionTable", ex);
        }

        return false;
    }

    private async Task UpgradeDatabase(DatabaseVersion version)
    {
        // Falls back to a new DatabaseVersion when the clone is not a DatabaseVersion.
        DatabaseVersion tmpVersion = version.Clone() as DatabaseVersion ?? new DatabaseVersion();

        try
        {
            // Check current version
            DatabaseVersion currentVersion = await GetCurrentVersion();

            switch (currentVersion.Version)
            {
                case "0.0.0.7":
                    // <!HOTFIX>
                    tmpVersion.HotfixVersion = 3;
                    tmpVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(tmpVersion);
                    // </HOTFIX>
                    break;
                case "0.0.0.12":
                    // <!HOTFIX>
                    tmpVersion.HotfixVersion = 25;
                    tmpVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(tmpVersion);
                    break;
                // <HOTFIX>
                case "0.0.0.13":
                    goto default;
                // </HOTFIX>
                default:
                    // <!HOTFIX>
                    tmpVersion.HotfixVersion = 11;
                    tmpVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(tmpVersion);
                    // </HOTFIX>
                    break;
            }

            // A failed lookup or insert jumps to the catch, so the flag stays unchanged.
            _DatabaseUpgraded = true;
        }
        catch (Exception ex)
        {
            _logger.LogException("UpgradeDatabase", ex);
        }
    }

    // ReSharper disable once InconsistentNaming
    public bool _DatabaseUpgraded { get; set; }

    #region IDispose

    // ReSharper disable once UnusedMember.Global
    public void Dispose()
    {
    }

    #endregion IDispose
}
