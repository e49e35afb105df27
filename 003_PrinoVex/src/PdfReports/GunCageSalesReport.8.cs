/*
 * Builds the gun-cage sales table for one date. Each ammunition item whose caliber has a gun-cage
 * letter adds a row with its amount sold and its tegoed and cash totals. A cash top-up row is
 * added last, and DrawReportTable's float result is returned.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Pdf.Graphics;
using ReportData = PrinoVex.PdfReports.Models.GunCageSalesReport.ReportData;

namespace PrinoVex.PdfReports;

partial class GunCageSalesReport : IPDFDocumentTable
{
    public override async Task<float> WriteSpecificDataToExistingDocument(DateTime date)
    {
        var dataReport = new List<ReportData>();
        var calibers = await App.Engine.Database.GetAllCalibers();

        foreach (var item in await App.Engine.Database.GetAllAmmunition())
        {
            var caliber = await App.Engine.Database.GetCaliberByRowGuid(item.CaliberRowGuid);
            // Ammunition whose caliber is missing from the list, or whose letter is null or empty,
            // is skipped, because a null Length makes the comparison false.
            if (calibers.Where(c => c.RowGuid == item.CaliberRowGuid && c.GunCageLetter?.Length > 0).Count() == 0) continue;

            var amountSold = await GetAmountSold(item.RowGuid, date, "");

            dataReport.Add(new ReportData
            {
                Name = item.Description,
                Orders = "" + amountSold,
                Tegoed = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.tegoed),
                Contant = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.cash),
            });
        }

        // This row has no Orders value and is added even when no ammunition row qualified.
        dataReport.Add(new ReportData
        {
            Name = "Bijvullen contant",
            Tegoed = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.tegoed),
            Contant = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.cash),
        });

        var scale = DrawReportTable(dataReport);
        return scale;
    }
}
