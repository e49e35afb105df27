using System.Data;
using System.Globalization;
using PrinoVex.Shared;

namespace PrinoVex.Models;

/// <summary>One canteen sales line of a day, as the canteen sales report reads it (Engine.GetSoldItems).</summary>
public class CanteenSalesModel
{
    public string Name { get; set; } = "";
    public int Quantity { get; set; }
    /// <summary>The price of one item, VAT included.</summary>
    public double Price { get; set; }
    /// <summary>The line's amount, VAT included (negative for money paid back).</summary>
    public double Total { get; set; }
    public EnumPaymentType PaymentType { get; set; }
    public VatRate Vat { get; set; } = VatRate.Hoog;
}

/// <summary>
/// The day totals of the canteen sales report: the overview table, the VAT split per rate and the
/// cash, withdrawal and returned amounts it stores as the day's calculated balances.
/// </summary>
public static class CanteenSales
{
    /// <summary>The VAT part of an amount that includes VAT: 121.00 at 21% holds 21.00.</summary>
    public static double VatPart(double amount, VatRate rate) => amount - amount / (1 + (int)rate / 100d);

    private static double Turnover(List<CanteenSalesModel> sales, VatRate rate) => sales.Where(s => s.Vat == rate).Sum(s => s.Total);

    /// <summary>The cash the sales brought into the till.</summary>
    public static double CashInlay(List<CanteenSalesModel> sales) => sales.Where(s => s.PaymentType == EnumPaymentType.cash && s.Total > 0).Sum(s => s.Total);

    /// <summary>The cash paid back out of the till (negative cash lines), as a positive amount.</summary>
    public static double CashReturned(List<CanteenSalesModel> sales) => -sales.Where(s => s.PaymentType == EnumPaymentType.cash && s.Total < 0).Sum(s => s.Total);

    /// <summary>What was paid other than in cash (wallet balance, pin, iDEAL).</summary>
    public static double WithdrawalBalance(List<CanteenSalesModel> sales) => sales.Where(s => s.PaymentType != EnumPaymentType.cash).Sum(s => s.Total);

    /// <summary>The bar's turnover, VAT included, at the high and the low rate.</summary>
    public static double BarHigh(List<CanteenSalesModel> sales) => Turnover(sales, VatRate.Hoog);
    public static double BarLow(List<CanteenSalesModel> sales) => Turnover(sales, VatRate.Laag);

    /// <summary>The turnover without its VAT, at the high and the low rate.</summary>
    public static double FreeVatHigh(List<CanteenSalesModel> sales) => BarHigh(sales) - VaultBalanceHigh(sales);
    public static double FreeVatLow(List<CanteenSalesModel> sales) => BarLow(sales) - VaultBalanceLow(sales);

    /// <summary>The VAT to put aside, at the high and the low rate.</summary>
    public static double VaultBalanceHigh(List<CanteenSalesModel> sales) => VatPart(BarHigh(sales), VatRate.Hoog);
    public static double VaultBalanceLow(List<CanteenSalesModel> sales) => VatPart(BarLow(sales), VatRate.Laag);

    /// <summary>
    /// The report's table: a title row and a column row (the report draws the first two rows as
    /// headers), one row per product and price, then the turnover and VAT per rate.
    /// </summary>
    public static DataTable GetOverview(List<CanteenSalesModel> sales)
    {
        DataTable table = new();
        foreach (string column in new[] { "Product", "Aantal", "Prijs", "Totaal" }) table.Columns.Add(column);
        table.Rows.Add("Verkopen kantine", "", "", "");
        table.Rows.Add("Product", "Aantal", "Prijs", "Totaal");
        foreach (var line in sales.GroupBy(s => (s.Name, s.Price)).OrderBy(g => g.Key.Name))
            table.Rows.Add(line.Key.Name, line.Sum(s => s.Quantity).ToString(), Money(line.Key.Price), Money(line.Sum(s => s.Total)));
        table.Rows.Add("Omzet hoog tarief", "", Money(FreeVatHigh(sales)), Money(BarHigh(sales)));
        table.Rows.Add("BTW hoog tarief", "", "", Money(VaultBalanceHigh(sales)));
        table.Rows.Add("Omzet laag tarief", "", Money(FreeVatLow(sales)), Money(BarLow(sales)));
        table.Rows.Add("BTW laag tarief", "", "", Money(VaultBalanceLow(sales)));
        table.Rows.Add("Contant", "", "", Money(CashInlay(sales)));
        return table;
    }

    private static string Money(double amount) => Math.Round(amount, 2).ToString("F2", CultureInfo.CurrentCulture);
}
