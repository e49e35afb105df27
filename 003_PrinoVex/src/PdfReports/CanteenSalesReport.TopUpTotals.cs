/*
 * Collects one day's top-up totals per payment type from the database into a single sales-report
 * row, then returns a float position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;

namespace PrinoVex.PdfReports
{
    internal partial class CanteenSalesReport
    {
        public static async Task<float> RunAndGetFilepath(DateTime date)
        {
            List<Models.GunCageSalesReport.ReportData> ReportDataList = new List<Models.GunCageSalesReport.ReportData>();
            float position = 0;

            // The three awaits run one after another, each querying the same date for iDeal,
            // credit and cash in turn; unit, price and count stay zero.
            ReportDataList.Add(new Models.GunCageSalesReport.ReportData
            {
                Soort = "Opwaarderen te goed",
                Eenheid = 0u,
                Prijs = 0d,
                Aantal = "0",
                iDeal = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.ideal),
                Tegoed = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.credit),
                Contant = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.cash)
            });

            // Returned only after all three database lookups have completed.
            return position;
        }
    }
}
