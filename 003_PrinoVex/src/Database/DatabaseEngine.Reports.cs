using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;

namespace PrinoVex.Database;

/// <summary>
/// What the attendance overview (XlsReports/OverviewAttendance), the year-end financial report
/// (PdfReports/FinancialYEReport) and the day's range reports (PdfReports/ShotRegister,
/// PistolRangeReport) ask of the database.
/// </summary>
public partial class DatabaseEngine
{
    public Task<MemberCategories> GetMemberCategory(Guid rowGuid) => GetMemberCategoryAsync(rowGuid);

    /// <summary>The members of a category (ShooterDataModel.MemberCategorie holds its key), deleted ones left out.</summary>
    public Task<List<ShooterDataModel>> GetAllMembers(MemberCategories category) =>
        _database.Table<ShooterDataModel>().Where(i => i.MemberCategorie == category.ID && !i.IsDeleted).ToListAsync();

    /// <summary>The member's attendances from the given day on.</summary>
    public Task<int> GetAttendanceHistoryCount(Guid memberRowGuid, DateTime from) => AttendanceSameDayEntryCount(memberRowGuid, from);

    /// <summary>This year's sales lines (the sales history), in date order.</summary>
    private async Task<List<SalesDataHistory>> YearSales() =>
        (await _database.Table<SalesDataHistory>().Where(i => !i.IsDeleted).ToListAsync()).Where(i => i.SalesDate.Year == DateTime.Now.Year).OrderBy(i => i.SalesDate).ToList();

    /// <summary>Every sales line of the year.</summary>
    public async Task<List<YE_TotalSalesDetails>> Get_YE_FinancialDetailed() =>
        [.. (await YearSales()).Select(i => new YE_TotalSalesDetails { InviteDate = i.SalesDate, LineItemName = i.LineItemName, Price = i.PricePerItem, TotalPrice = i.TotalPrice, Count = (uint)Math.Max(0, i.Quantity) })];

    /// <summary>The year's total per line item.</summary>
    public async Task<List<YE_TotalSales>> Get_YE_FinancialSummary() =>
        [.. (await YearSales()).GroupBy(i => i.LineItemName).Select(g => new YE_TotalSales { LineItemName = g.Key, TotalPriceSum = g.Sum(i => i.TotalPrice) })];

    /// <summary>
    /// The year's total per line item of one kind of sale, named by the key its lines point to:
    /// AmmunitionRowGuid (ammunition), TargetRowGuid (targets) or CanteenItemRowGuid (canteen).
    /// </summary>
    public async Task<List<YE_TotalSales>> Get_YE_PerCategory(string categoryKey)
    {
        ReceiptItem.eItemType type = categoryKey switch
        {
            "AmmunitionRowGuid" => ReceiptItem.eItemType.ammunition,
            "TargetRowGuid" => ReceiptItem.eItemType.targets,
            "CanteenItemRowGuid" => ReceiptItem.eItemType.canteen_sales,
            _ => ReceiptItem.eItemType.not_selected,
        };
        return [.. (await YearSales()).Where(i => i.ItemType == type).GroupBy(i => i.LineItemName).Select(g => new YE_TotalSales { LineItemName = g.Key, TotalPriceSum = g.Sum(i => i.TotalPrice) })];
    }

    /// <summary>The attendances of the day.</summary>
    public Task<List<AttendanceHistory>> GetAllAttendenceHistory(DateTime date) =>
        _database.Table<AttendanceHistory>().Where(i => i.EntryDate >= date.Date && i.EntryDate < date.Date.AddDays(1) && !i.IsDeleted).OrderBy(i => i.EntryDate).ToListAsync();

    /// <summary>Whether the member has introduced guests today (IntroduceeRegister).</summary>
    public async Task<bool> HasIntroducees(MemberData member)
    {
        DateTime today = DateTime.Now.Date, tomorrow = today.AddDays(1);
        return await _database.Table<IntroduceeRegister>().Where(i => i.MemberRowGuid == member.RowGuid && i.EntryDate >= today && i.EntryDate < tomorrow).CountAsync() > 0;
    }
}
