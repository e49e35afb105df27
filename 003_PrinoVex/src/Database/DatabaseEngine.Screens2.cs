using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;

namespace PrinoVex.Database;

/// <summary>
/// The counts the training register and the gun-cage menu show (members signed in today, club
/// weapons on loan), and the sales totals of the year-end financial report.
/// </summary>
public partial class DatabaseEngine
{
    /// <summary>
    /// The members signed in today (attendance of today still with the status "Aangemeld").
    /// </summary>
    public async Task<int> GetAttendanceCount()
    {
        AttendanceStatusType signedIn = await GetAttendanceStatusTypeByName("Aangemeld");
        DateTime today = DateTime.Now.Date, tomorrow = today.AddDays(1);
        return await _database.Table<Attendance>()
            .Where(i => !i.IsDeleted && i.StatusTypeRowGuid == signedIn.RowGuid && i.EntryDate >= today && i.EntryDate < tomorrow)
            .CountAsync();
    }

    /// <summary>
    /// The club weapons whose Available flag equals <paramref name="available"/> (false: on loan).
    /// </summary>
    public async Task<int> GetWeaponsCount(bool available) =>
        await _database.Table<Weapons>().Where(i => i.Available == available && !i.IsDeleted).CountAsync();

    /// <summary>The member the sales history's report queries leave out (as its details list does).</summary>
    const string AnonymousMember = "ffffffff-ffff-ffff-ffff-ffffffffffff";

    /// <summary>
    /// The year-end report's totals per sales line (the sales history, as its details list reads
    /// it: all but the anonymous member's rows).
    /// </summary>
    public Task<List<YE_TotalSales>> Get_YE_FinancialSummary() =>
        _database.QueryAsync<YE_TotalSales>(
            "SELECT LineItemName, SUM(TotalPrice) AS TotalPriceSum FROM SalesDataHistory WHERE MemberRowGuid != ? GROUP BY LineItemName", AnonymousMember);

    /// <summary>
    /// The totals per sales line of one category of the report: ammunition, targets or canteen
    /// items (named by the key the report passes), from the sales lines' item type.
    /// </summary>
    public Task<List<YE_TotalSales>> Get_YE_PerCategory(string category)
    {
        ReceiptItem.eItemType itemType = category switch
        {
            "AmmunitionRowGuid" => ReceiptItem.eItemType.ammunition,
            "TargetRowGuid" => ReceiptItem.eItemType.targets,
            "CanteenItemRowGuid" => ReceiptItem.eItemType.canteen_sales,
            _ => ReceiptItem.eItemType.not_selected,
        };
        return _database.QueryAsync<YE_TotalSales>(
            "SELECT LineItemName, SUM(TotalPrice) AS TotalPriceSum FROM SalesDataHistory WHERE MemberRowGuid != ? AND ItemType = ? GROUP BY LineItemName",
            AnonymousMember,
            (int)itemType);
    }

    /// <summary>The RowGuids of all members not deleted (the user-tag assignment lists them all).</summary>
    public async Task<List<Guid>> GetAllMemberRowGuids() =>
        (await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).ToListAsync()).Select(member => member.RowGuid).ToList();
}
