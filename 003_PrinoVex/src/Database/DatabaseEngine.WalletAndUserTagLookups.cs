/*
 * Looks up wallets and user tags through the shared _database connection: a member's wallet, a
 * wallet by its own row guid, and a member's tags narrowed by filter options. Each method builds a
 * query and runs it with ToListAsync. On any exception it logs the error and returns an empty
 * Wallet or an empty tag collection instead of throwing.
 */
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Get the wallet with the guid for this member.
    /// </summary>
    ///
    /// <param name="memberRowGuid"> The guid of the member. </param>
    ///
    /// <returns> A task. </returns>
    public async Task<Wallet> GetMemberWalletByGuidAsync(Guid memberRowGuid)
    {
        try
        {
            var query = _database.Table<Wallet>().Where(i => i.MemberRowGuid == memberRowGuid);

            var list = await query.ToListAsync();

            // If no row matches, a fresh Wallet is returned instead of null.
            var wallet = list.FirstOrDefault() ?? new Wallet();

            // When no row matched, the new wallet is given the requested member guid; rows found
            // by the query already carry it.
            if (Guid.Empty == wallet.MemberRowGuid)
            {
                wallet.MemberRowGuid = memberRowGuid;
            }

            return wallet;
        }
        catch (Exception Ex)
        {
            _Log.LogError(Ex, "");
            return new Wallet();
        }
    }

    public async Task<Wallet> GetWalletByGuidAsync(Guid rowGuid)
    {
        try
        {
            var query = _database.Table<Wallet>().Where(j => j.RowGuid == rowGuid);
            var result = await query.ToListAsync();

            // Extra matches are only logged, and the first row is still returned.
            if (result.Count > 1)
            {
                if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation("Duplicate GUID's detected in GetWalletByGuid database."); }
            }

            return result.FirstOrDefault() ?? new Wallet();
        }
        catch (Exception Ex)
        {
            _Log.LogError(Ex, "");
            return new Wallet();
        }
    }

    public async Task<IEnumerable<UserTags>> GetUserTagsByGuidAsync(Guid memberRowGuid, UserTagsFilterOptions userTagsFilterOptions)
    {
        try
        {
            var query = _database.Table<UserTags>().Where(i => i.MemberRowGuid == memberRowGuid);

            // Passed by ref so the options can replace the query with a narrower one before it
            // runs.
            userTagsFilterOptions.ApplyFilter(ref query);

            return await query.ToListAsync();
        }
        catch (Exception Ex)
        {
            _Log.LogError(Ex, "");
            return Array.Empty<UserTags>();
        }
    }
}
