using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.PdfReports;

/// <summary>One line of the weapons hand-out overview: the member, the weapon and when it went out and came back.</summary>
public class WeaponsHandoutOverviewRow
{
    public string LidNr { get; set; } = "";
    public string Naam { get; set; } = "";
    public string WapenOmschrijvingEnType { get; set; } = "";
    public string Nummer { get; set; } = "";
    public string DatumUit { get; set; } = "";
    public string DatumIn { get; set; } = "";
}

/// <summary>The day's selections of the hand-out history the weapons hand-out overview report draws.</summary>
public static class WeaponsHandoutOverviewQueries
{
    /// <summary>The club weapons handed out that day.</summary>
    public static Task<List<WeaponsHandoutOverviewRow>> GetWeapensHandoutOverview(this AsyncTableQuery<WeaponsHandoutHistory> history, DateTime date) =>
        Rows(history, i => !i.IsDeleted && i.HandoutDate >= date.Date && i.HandoutDate < date.Date.AddDays(1));

    /// <summary>The weapons members handed back in that day.</summary>
    public static Task<List<WeaponsHandoutOverviewRow>> GetWeapensHandoutOverview_CheckedOut(this AsyncTableQuery<WeaponsHandoutHistory> history, DateTime date) =>
        Rows(history, i => !i.IsDeleted && i.HandinDate >= date.Date && i.HandinDate < date.Date.AddDays(1));

    /// <summary>The weapons handed back in that day that still wait to be cleaned.</summary>
    public static Task<List<WeaponsHandoutOverviewRow>> GetWeapensHandoutOverview_Maintenance(this AsyncTableQuery<WeaponsHandoutHistory> history, DateTime date) =>
        Rows(history, i => !i.IsDeleted && !i.IsCleaned && i.HandinDate >= date.Date && i.HandinDate < date.Date.AddDays(1));

    private static async Task<List<WeaponsHandoutOverviewRow>> Rows(AsyncTableQuery<WeaponsHandoutHistory> history, Func<WeaponsHandoutHistory, bool> selected)
    {
        List<WeaponsHandoutOverviewRow> rows = [];
        foreach (WeaponsHandoutHistory handout in (await history.ToListAsync()).Where(selected).OrderBy(i => i.HandoutDate))
        {
            ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberGuid(handout.MemberRowGuid);
            Weapons weapon = await App.Engine.Database.GetWeaponByGuid(handout.WeaponsRowGuid);
            rows.Add(new WeaponsHandoutOverviewRow
            {
                LidNr = member?.Lid_NR.ToString() ?? "",
                Naam = member?.DisplayName ?? "",
                WapenOmschrijvingEnType = string.Join(" ", new[] { weapon?.Name, weapon?.WeaponModel }.Where(i => !string.IsNullOrWhiteSpace(i))),
                Nummer = weapon?.SerialNumber ?? "",
                DatumUit = handout.HandoutDate.ToString("dd-MM-yyyy HH:mm"),
                DatumIn = handout.HandinDate == default ? "" : handout.HandinDate.ToString("dd-MM-yyyy HH:mm"),
            });
        }
        return rows;
    }
}
