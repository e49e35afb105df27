/*
 * Reads SytarexResults rows from the SQLite table behind the shared _database connection,
 * returning one row by recency or RowGuid, or all rows for a card. GetLastResult lets query
 * exceptions reach its caller, while the other two log them through _Log and return an empty
 * object or list instead.
 */
using PrinoVex.Database.Models;
using SQLite;
namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    public async System.Threading.Tasks.Task<SytarexResults> GetLastResult()
    {
        // Takes the most recently inserted non-deleted row (the highest ID);
        // an empty table yields a new SytarexResults rather than null.
        List<SytarexResults>? results = await _database.Table<SytarexResults>().Where((SytarexResults i) => !i.IsDeleted).OrderByDescending(i => i.ID).Take(1).ToListAsync();
        return results.FirstOrDefault() ?? new SytarexResults();
    }

    public async System.Threading.Tasks.Task<List<SytarexResults>> GetResultsBySytarexCard(Guid sytarexCardRowGuid)
    {
        try
        {
            List<SytarexResults> Result = await _database.Table<SytarexResults>().Where(i => !i.IsDeleted && i.SytarexCardRowGuid == sytarexCardRowGuid).ToListAsync();
            // Sorting happens in memory after the filtered load, ascending by elapsed time, so a
            // 1500 ms result comes before a 3200 ms one.
            return Result.OrderBy((SytarexResults i) => i.TimeElapsedMilliseconds).ToList();
        }
        catch (Exception formattingHelper)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(_Log, formattingHelper, "", Array.Empty<object>());
            // A failed query yields the same empty list as a card with no results.
            return new List<SytarexResults>();
        }
    }

    public async System.Threading.Tasks.Task<SytarexResults> GetResult(Guid rowGuid)
    {
        try
        {
            // The match uses RowGuid alone, so rows flagged IsDeleted are returned too; an unknown
            // GUID gives a fresh SytarexResults.
            return (await _database.Table<SytarexResults>().Where((SytarexResults i) => i.RowGuid == rowGuid).ToListAsync()).FirstOrDefault() ?? new SytarexResults();
        }
        catch (Exception formattingHelper)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(_Log, formattingHelper, "", Array.Empty<object>());
            return new SytarexResults();
        }
    }
}
