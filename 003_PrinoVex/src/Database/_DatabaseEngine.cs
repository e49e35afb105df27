using Newtonsoft.Json;
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{

    /// <summary>
    /// Reads every SytarexCards row with no filter, so deleted or inactive cards are included despite
    /// the method name.
    /// </summary>
    public async Task<List<SytarexCards>> GetActiveSytarexCardsAsync()
    {
        return await _database.Table<SytarexCards>().ToListAsync();
    }

    public async Task<List<Guid>> GetPusherResultRowGuidsAsync(SytarexTypes sytarexType)
    {
        try
        {
            var query = "SELECT DISTINCT MemberRowGuid FROM SytarexResults where SytarexTypeRowGuid = ?";
            // The guid is bound as its string form, so this only matches rows whose SytarexTypeRowGuid
            // is stored as text.
            var results = await _database.QueryAsync<SytarexResults>(query, sytarexType.RowGuid.ToString());

            var memberRowGuids = new List<Guid>();
            foreach (var result in results)
            {
                memberRowGuids.Add(result.MemberRowGuid);
            }

            return memberRowGuids;
        }
        catch (Exception e)
        {
            // Any query failure is logged and returns an empty list, so callers cannot tell an
            // error from a type without results.
            _Log.LogError(e, "");
            return [];
        }
    }

    public async Task<SytarexResults> GetSytarexResultsCurrentAsync(Guid sytarexCardRowGuid, uint targetNumber)
    {
        var results = await _database.Table<SytarexResults>().Where(i => i.SytarexCardRowGuid == sytarexCardRowGuid && i.CardNumber == targetNumber && !i.IsDeleted).ToListAsync();
        // When no live row exists, a blank result is returned with only CardNumber set; it has no
        // card guid or id yet.
        if (results.FirstOrDefault() == null)
        {
            return new SytarexResults()
            {
                CardNumber = targetNumber,
            };
        }

        return results[0];
    }
}
