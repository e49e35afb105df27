/*
 * Counts and looks up timed events, attendance, queue items and sales totals through the shared
 * SQLite connection held in _database.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Linq.Expressions;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task<TimedEvents?> GetTodaysActiveTimedEventAsync()
    {
        // The half-open range from local midnight to the next midnight covers the whole day, e.g.
        // a call at 14:30 matches dates from 00:00 today up to but not including 00:00 tomorrow.
        var today = DateTime.Now.Date;
        var tomorrow = today.AddDays(1);
        // Returns null when no active event falls today.
        return await _database.Table<TimedEvents>().Where(e => e.Date >= today && e.Date < tomorrow && e.Active == true).FirstOrDefaultAsync();
    }

    private async Task<List<TimedEvents>?> GetAllTimedEventsAsync()
    {
        return await _database.Table<TimedEvents>().ToListAsync();
    }

    public async Task<int> CountTodaysAttendanceAsync()
    {
        try
        {
            // Counts every entry at or after local midnight, so later-dated entries are counted
            // too.
            return await _database.Table<Attendance>().Where(j => j.EntryDate >= DateTime.Now.Date).CountAsync();
        }
        catch (global::System.Exception ex)
        {
            _Log.LogError(ex, "Method: {method} failed");
            // -1 lets callers tell a failed query from a genuine count of zero.
            return -1;
        }
    }

    public async Task<int> CountQueueItemsAsync(string queueName)
    {
        return await _database.Table<Queue>().Where(i => i.Type == queueName).CountAsync();
    }

    private async Task<double> GetSalesTotalAsync(System.DateTime date)
    {
        // An empty or fully filtered sale list sums to 0.
        return (await GetSalesData(date, true)).Where(IsIncludedSale).ToList().Sum(GetSaleAmount);
    }
}
