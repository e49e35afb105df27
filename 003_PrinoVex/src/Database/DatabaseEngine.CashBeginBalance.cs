/*
 * Carries the cash total forward into a new period by adding the previous begin balance, all cash
 * sales and the end-of-day correction. It then deletes every sales row, saves the total as one
 * begin-balance row and raises OnSalesDataChanged.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    #region [-- reporting CASH CORRECTION --]

    public async Task SaveCashBeginBalance(DateTime reportingDate)
    {
        // Get the ALL begin balance.
        var salesData = await _database.Table<SalesData>().ToListAsync();
        // The begin-balance rows use the marker transaction id, and the end-of-day correction line
        // is left out of this sum.
        var beginBalance = salesData
            .Where(x => x.PaymentType == EnumPaymentType.cash && x.TransactionId == "999999999" && x.LineItemName != "!!Kas correctie (einde dag)!!")
            .Sum(x => x.TotalPrice);
        var totalSales = salesData
            .Where(x => x.PaymentType == EnumPaymentType.cash && x.TransactionId != "999999999")
            .Sum(x => x.TotalPrice);
        var correction = await App.Engine.Database.CashCorrectionEOD(reportingDate.Date);

        // For example, a begin balance of 100, sales of 50 and a correction of -5 give 145.
        double totalCash = beginBalance + totalSales + correction;

        // The totals must be computed before this wipe, because it removes every row that they
        // read.
        await _database.DeleteAllAsync<SalesData>();
        await SaveSalesData(new SalesData
        {
            MemberRowGuid = _SystemRowGuid,
            LineItemName = $"Start - contant in kas",
            TotalPrice = totalCash,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
            PricePerItem = totalCash,
            Quantity = 1,
            PaymentType = EnumPaymentType.cash,
            LastChangeDate = DateTime.Now,
            TransactionId = "999999999"
        }, false);

        OnSalesDataChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
