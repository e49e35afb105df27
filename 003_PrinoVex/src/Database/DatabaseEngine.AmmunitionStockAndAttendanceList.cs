/*
 * Reads ammunition stock and attendance rows through the shared SQLite connection `_database`,
 * each method running its own async query and returning a list or a new instance rather than null.
 */
using PrinoVex.Database.Models;

using Newtonsoft.Json;

using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<AmmunitionStock_SOD> GetLatestAmmunitionStockSODByCaliber(Guid rowGuid)
    {
        // Loads the whole table and filters by RowGuid in memory rather than in SQL.
        var result = (await _database.Table<AmmunitionStock_SOD>().ToListAsync()).Where(i => i.RowGuid == rowGuid).ToList();
        var count = result.Count;
        // With no match, a freshly constructed default row is returned.
        return result.FirstOrDefault() ?? new AmmunitionStock_SOD();
    }
    public async Task<List<Ammunition>> GetAmmunitionGroupedByCaliber(Guid caliberRowGuid)
    {
        // Only rows of this caliber with a positive Amount are fetched; zero or negative amounts
        // are excluded in the query.
        var result = await _database.Table<Ammunition>().Where(i => i.CaliberRowGuid == caliberRowGuid && i.Amount > 0).ToListAsync();
        var list = new List<Ammunition>();

        foreach (var row in result)
        {
        }

        return list;
    }
    public async Task<List<Models.Attendance>> GetAttendanceListByStatus(Guid status)
    {
        try
        {
            // new DateTime() equals DateTime.MinValue, so the query keeps rows whose ExitDate
            // still holds that default.
            DateTime beginningOfTime = new();
            // Keeps entries from midnight today onward.
            return await _database.Table<Models.Attendance>().Where(i => i.EntryDate >= DateTime.Now.Date).Where(i => i.ExitDate == beginningOfTime).Where(i => i.StatusTypeRowGuid == status).ToListAsync();
        }
        catch (Exception)
        {
            // Any query exception yields an empty list.
            return new List<Models.Attendance>();
        }
    }
}
