/*
 * Adds end-of-day and sales-processing entry points to the database engine, each awaiting its
 * steps in turn so none overlaps.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using PrinoVex.Database.Models;
using SQLite;
using System.IO.Hashing;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Change Methods

        #endregion

        #region Misc Methods

        public async Task EndOfDay(DateTime reportingDate, bool isGunCage, bool isCanteen)
        {
            if (isGunCage)
                await EndOfDayGunCage(reportingDate);

            if (isCanteen)
                await EndOfDayCanteen(reportingDate);

            // Runs even when both flags are false, after any selected end-of-day steps finish.
            await ClearAttendance();
        }

        public async Task ProcessSalesData(DateTime reportingDate)
        {
            // Finishes before the stock update starts, and both steps get the same reporting date.
            await CleanUpSalesData(reportingDate);
            await UpdateSODCanteenStock(reportingDate);
        }
        #endregion
    }
}
