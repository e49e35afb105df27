/*
 * Reads sales rows for a date through GetSalesData and narrows them by payment type, to return
 * either one row or the summed amount paid. It also lists shooter card numbers from the
 * ShooterDataModel table.
 */
using System.Linq.Expressions;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database;

/// <summary>
/// Represents a data access layer for interacting with the application's database, providing methods for managing
/// members, shooters, financial transactions, and administrative records.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    #region SalesData

    public async Task<SalesData> GetSalesDataByMonthAndPaymentType(DateTime date, EnumPaymentType type)
    {
        // Rows must pass MatchesSalesData and have the given payment type.
        var salesData = (await GetSalesData(date)).Where(MatchesSalesData).Where(s => s.PaymentType == type).ToList();
        _ = salesData.Count;
        // If no row matches, a new, empty SalesData is returned instead of null.
        return salesData.FirstOrDefault() ?? new SalesData();
    }

    public async Task<double> GetSalesDataByMonthAndPaymentTypeSum(DateTime date, EnumPaymentType type)
    {
        // Unlike the single-row lookup, this applies no MatchesSalesData filter, and an empty list
        // sums to 0.
        var salesData = (await GetSalesData(date)).Where(s => s.PaymentType == type).ToList();
        return salesData.Sum(s => (double)s.TotalAmountPaid);
    }

    #endregion

    #region ShooterDataModel

    /// <summary>
    /// Loads every ShooterDataModel row and keeps only card numbers that are neither null nor
    /// empty.
    /// </summary>
    public async Task<
        IEnumerable<string>
    > GetDistinctShooterDataModelCardNosAsync() =>
        (
            await _database.Table<ShooterDataModel>().ToListAsync()
        )
            .Select(s => s.CardNo)
            .Where(d => d != null && d != "");

    #endregion
}
