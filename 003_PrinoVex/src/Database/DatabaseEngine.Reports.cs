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

    /// <summary>The members of a category (the member page writes its name to S_Lid), deleted ones left out.</summary>
    public Task<List<ShooterDataModel>> GetAllMembers(MemberCategories category) =>
        _database.Table<ShooterDataModel>().Where(i => i.S_Lid == category.Name && !i.IsDeleted).ToListAsync();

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
    public Task<List<AttendanceHistory>> GetAllAttendenceHistory(DateTime date)
    {
        DateTime day = date.Date, next = day.AddDays(1);
        return _database.Table<AttendanceHistory>().Where(i => i.EntryDate >= day && i.EntryDate < next && !i.IsDeleted).OrderBy(i => i.EntryDate).ToListAsync();
    }

    /// <summary>Whether the member has introduced guests today (IntroduceeRegister).</summary>
    public async Task<bool> HasIntroducees(MemberData member)
    {
        DateTime today = DateTime.Now.Date, tomorrow = today.AddDays(1);
        return await _database.Table<IntroduceeRegister>().Where(i => i.MemberRowGuid == member.RowGuid && i.EntryDate >= today && i.EntryDate < tomorrow).CountAsync() > 0;
    }

    /// <summary>The setting a calculated day balance is kept in: the key, its VAT rate's name unless Geen, and the day.</summary>
    private static string BalanceKey(string key, DateTime date, Shared.VatRate rate = Shared.VatRate.Geen) =>
        $"Balance_{key}{(rate == Shared.VatRate.Geen ? "" : rate.ToString())}_{date:yyyyMMdd}";

    /// <summary>Stores today's value of a calculated balance (the canteen sales report's Shared.Extensions keys).</summary>
    public Task SaveCalculatedBalance(string key, decimal amount) =>
        SaveSetting(new Setting { Key = BalanceKey(key, DateTime.Now), Value = amount.ToString(System.Globalization.CultureInfo.InvariantCulture) });

    /// <summary>The balance stored under the key (and VAT rate) for the day; 0 when none was stored.</summary>
    public async Task<double> GetBalance(string key, DateTime date, Shared.VatRate rate)
    {
        Setting setting = await LoadSetting(BalanceKey(key, date, rate));
        return double.TryParse(setting?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : 0;
    }

    /// <summary>The day's sales lines, deleted ones left out.</summary>
    private Task<List<SalesData>> DaySales(DateTime date)
    {
        DateTime day = date.Date, next = day.AddDays(1);
        return _database.Table<SalesData>().Where(i => i.LastChangeDate >= day && i.LastChangeDate < next && !i.IsDeleted).ToListAsync();
    }

    /// <summary>The day's cash corrections (the "Kas correctie" bookings) with what they were booked as.</summary>
    public async Task<List<(SalesData Correction, string Description)>> GetCashCorrectionAsync(DateTime date) =>
        [.. (await DaySales(date)).Where(i => i.LineItemName?.Contains("Kas correctie", StringComparison.OrdinalIgnoreCase) == true).Select(i => (i, i.LineItemName.Trim('!')))];

    /// <summary>The day's sales lines whose meta data names the item, paid the given way (and named so, unless the name is empty).</summary>
    private async Task<List<SalesData>> SoldByMetaData(Guid rowGuid, DateTime date, EnumPaymentType paymentType, string lineItemName) =>
        [.. (await DaySales(date)).Where(i => i.PaymentType == paymentType && i.MetaData?.Contains(rowGuid.ToString(), StringComparison.OrdinalIgnoreCase) == true
            && (string.IsNullOrEmpty(lineItemName) || i.LineItemName == lineItemName))];

    /// <summary>How many sales lines of the day sold the item, paid the given way.</summary>
    public async Task<uint> CountSoldItemsByMetaDataRowGuid(Guid rowGuid, DateTime date, EnumPaymentType paymentType, string lineItemName) =>
        (uint)(await SoldByMetaData(rowGuid, date, paymentType, lineItemName)).Count;

    /// <summary>How many of the item were sold that day, paid the given way.</summary>
    public async Task<uint> GetSoldQuantityByMetaDataRowGuid(Guid rowGuid, DateTime date, EnumPaymentType paymentType, string lineItemName) =>
        (uint)Math.Max(0, (await SoldByMetaData(rowGuid, date, paymentType, lineItemName)).Sum(i => i.Quantity));

    /// <summary>Whether the key names a canteen item.</summary>
    public async Task<bool> IsCanteenItemByItemData(Guid rowGuid) =>
        rowGuid != Guid.Empty && await _database.Table<CanteenItems>().Where(i => i.RowGuid == rowGuid).CountAsync() > 0;

    /// <summary>Every canteen item (GetCanteenItems), under the name the canteen sales report and the delta sync call it.</summary>
    public Task<List<CanteenItems>> GetCanteenItemsAll() => GetCanteenItems();

    /// <summary>The open connection, which the weapons hand-out report queries directly.</summary>
    public SQLite.SQLiteAsyncConnection Connection => _database;

    /// <summary>Every caliber (GetCalibersAsync), under the name the ammunition report calls it.</summary>
    public Task<List<Caliber>> GetCalibers() => GetCalibersAsync();

    /// <summary>Every canteen item, under the name the canteen report's item table calls it.</summary>
    public Task<List<CanteenItems>> GetAllCanteenItemsAsync() => GetCanteenItems();

    /// <summary>The member of the key, under the name the canteen report calls it.</summary>
    public Task<ShooterDataModel> GetShooter(Guid memberRowGuid) => GetMember(memberRowGuid);

    /// <summary>What the day's sales of the item brought in, paid the given way.</summary>
    public async Task<double> GetSoldTotalByMetaDataRowGuid(Guid rowGuid, DateTime date, EnumPaymentType paymentType) =>
        (await SoldByMetaData(rowGuid, date, paymentType, "")).Sum(i => i.TotalPrice);

    /// <summary>The day's wallet top-ups, paid the given way.</summary>
    public Task<double> GetCashTopupTotalByMetaDataRowGuid(DateTime date, EnumPaymentType paymentType) => GetSalesTotal(date, paymentType, ReceiptItem.eItemType.top_up_amount);

    /// <summary>The day's canteen sales, paid the given way.</summary>
    public Task<double> GetCanteenSalesTotal(DateTime date, EnumPaymentType paymentType) => GetCanteenSalesSalesTotal(date, paymentType);

    /// <summary>The day's target sales, paid the given way.</summary>
    public Task<double> GetTargetSalesTotal(DateTime date, EnumPaymentType paymentType) => GetSalesTotal(date, paymentType, ReceiptItem.eItemType.targets);

    /// <summary>The day's cash skimmed off the till (the "!!Kas afgeroomd!!" bookings).</summary>
    private async Task<List<SalesData>> DaySkims(DateTime date) => [.. (await DaySales(date)).Where(i => i.LineItemName == constCashSkimmedLineItemName)];

    /// <summary>The day's last skim, which names who took the cash; an empty booking when there was none.</summary>
    public async Task<SalesData> GetCashSkimmed(DateTime date) => (await DaySkims(date)).OrderBy(i => i.LastChangeDate).LastOrDefault() ?? new SalesData();

    /// <summary>How much cash was skimmed off the till that day, as it was booked (a negative amount).</summary>
    public async Task<double> GetTotalCashSkimmed(DateTime date) => (await DaySkims(date)).Sum(i => i.TotalPrice);

    /// <summary>The day's ammunition sales, paid the given way.</summary>
    public Task<double> GetAmmunitionSalesTotal(DateTime date, EnumPaymentType paymentType) => GetSalesTotal(date, paymentType, ReceiptItem.eItemType.ammunition);

    /// <summary>The member of the key, under the name the gun cage report calls it.</summary>
    public Task<ShooterDataModel> GetMember(Guid memberRowGuid) => GetMemberDataByMemberGuid(memberRowGuid);

    /// <summary>The ammunition of a caliber (GetAmmunition), under the name the ammunition report calls it.</summary>
    public Task<List<Ammunition>> GetAmmunitionForSalesReportByCaliber(Guid caliberRowGuid) => GetAmmunition(caliberRowGuid);

    /// <summary>How many of the item (named in the lines' meta data) were sold that day, whatever the payment.</summary>
    public async Task<uint> GetSoldQuantity(Guid rowGuid, DateTime date) =>
        (uint)Math.Max(0, (await DaySales(date)).Where(i => i.MetaData?.Contains(rowGuid.ToString(), StringComparison.OrdinalIgnoreCase) == true).Sum(i => i.Quantity));

    /// <summary>The ammunition's latest start-of-day count; an empty count when there is none.</summary>
    public async Task<AmmunitionStock_SOD> GetAmmunitionStock_SOD(Guid ammunitionRowGuid) =>
        (await _database.Table<AmmunitionStock_SOD>().Where(i => i.ammunition_id == ammunitionRowGuid && !i.IsDeleted).ToListAsync()).OrderBy(i => i.LastChangeDate).LastOrDefault() ?? new AmmunitionStock_SOD();
}
