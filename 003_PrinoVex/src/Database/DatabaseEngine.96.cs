/*
 * Two private async helpers for the database engine. One reports whether any Weapons rows belong
 * to a member GUID. The other reads the current version record, raises its hotfix number by one
 * and inserts it.
 */
namespace PrinoVex.Database
{
    using PrinoVex.Database.Models;
    using System;
    using System.Threading.Tasks;

    public partial class DatabaseEngine : IDisposable
    {
        private async Task<bool> MemberHasWeapons(Guid memberRowGuid)
        {
            return 0 < await _database
                .Table<Weapons>()
                .Where(x => x.MemberRowGuid == memberRowGuid)
                .CountAsync();
        }

        private async Task<bool> IncrementHotfixVersion()
        {
            var versionTask = await GetCurrentVersion();
            versionTask.HotfixVersion++;
            // True only when the insert reports exactly one row written.
            return 1 == await _database.InsertAsync(versionTask);
        }
    }
}
