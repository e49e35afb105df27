/*
 * Runs the start-of-day steps in sequence and finds ammunition or canteen items by barcode,
 * passing each match, ignoring soft-deleted rows, to a caller-supplied async callback.
 */
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task RunStartOfDayAsync(DateTime reportingDate)
        {
            // Each step is awaited before the next starts, so they never overlap.
            await this.ArchiveAttendance();
            await this.CleanUpSalesData(reportingDate);
            await this.UpdateSODAmmunitionStock(reportingDate);
        }

        public async Task UpdateAmmunitionEntryAsync(string v, Func<Ammunition, Task> value)
        {
            // When no row matches, the callback still runs and receives null.
            var ammunition = await this._database.Table<Ammunition>().Where(i => i.Barcode == v && !i.IsDeleted).FirstOrDefaultAsync();
            await value.Invoke(ammunition);
        }

        public async Task UpdateCanteenItemAsync(string v, Func<CanteenItems, Task> value)
        {
            var item = await this._database.Table<CanteenItems>().Where(i => i.Barcode == v && !i.IsDeleted).FirstOrDefaultAsync();
            await value.Invoke(item);
        }
    }
}
