/*
 * Answers per-day sales queries for one ammunition row. Two methods total the rounds of a given
 * payment type on a date, and one collects the calibers of ammunition that has transferred sales
 * on a reporting date. Each query loads that day's sales through GetSalesData, using only the date
 * part, and then filters them in memory.
 */
using System.Threading.Tasks;
using SQLite;
using System.Linq;
using System.Collections.Generic;
using PrinoVex.Database.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using PrinoVex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<uint> GetAmmunitionStockOnDate(Guid rowGuid, EnumPaymentType type, DateTime salesDateTime, string Filter1 = "")
    {
        var folder = await GetSalesData(salesDateTime.Date);
        var items = folder;
        var results = items.Where(x => x.Type == type && x.Ammunition != null && x.Ammunition.RowGuid == rowGuid).ToList();
        // An empty or null Filter1 adds no filter; otherwise a record's Filter1 must match it
        // exactly.
        if (!string.IsNullOrEmpty(Filter1))
        {
            results = results.Where(x => x.Filter1 == Filter1).ToList();
        }
        // With no matching records the result is 0; a negative sum makes Convert.ToUInt32 throw an
        // OverflowException.
        return Convert.ToUInt32(results.Sum(x => x.NumberOfRounds));
    }

    public async Task<double> GetAmmunitionReturnedFromRSOOnDate(Guid rowGuid, EnumPaymentType type, DateTime salesDateTime)
    {
        var folder = await GetSalesData(salesDateTime.Date);
        var items = folder;
        var results = (from item in items where item.Type == type && item.Ammunition != null && item.Ammunition.RowGuid == rowGuid select item).ToList();
        // Unlike the stock query, this returns the sum as a double with no uint conversion and has
        // no Filter1 option.
        return results.Sum(x => x.NumberOfRounds);
    }

    public async Task<List<Caliber>> GetCalibersForPayment(DateTime reportingDate) 
    {
        var ammunition_list = await GetAmmunitionForPayment(reportingDate);
        var caliber_list = new List<Caliber>();
        foreach (var ammunition in ammunition_list) 
        {
            var sales_data_result = await GetSalesData(reportingDate.Date, true);
            // A sales record without ammunition is skipped.
            var sales_item = (from sales in sales_data_result where sales.Ammunition != null && sales.Ammunition.RowGuid == ammunition.RowGuid && sales.Type == EnumPaymentType.Overgedragen select sales).ToList();
            // Calibers are not deduplicated, so two ammunition rows that share a caliber add it
            // twice.
            if (sales_item.Count > 0) 
            {
                var item = await GetCaliberByRowGuid(ammunition.Caliber!.RowGuid);
                caliber_list.Add(item);
            }
        }
        return caliber_list;
    }
}
