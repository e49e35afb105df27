/*
 * Builds a date-ordered list of ammunition sales across all calibers and writes each one into a
 * PDF grid. For each caliber in _Calibers, it loads that caliber's ammunitions and then each
 * ammunition's sales histories into ReportData entries tagged with the caliber's position. Once
 * every caliber has been gathered, the entries are sorted by date and passed one by one to
 * AddSalesRow.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using ReportData = PrinoVex.PdfReports.Models.AmmunitionSalesReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class AmmunitionSalesReport : PdfReport
{
    public AmmunitionSalesReport()
    {
    }

    public async Task Generate(PdfDocument document, PdfGrid pdfGrid)
    {
        var reportData = new List<ReportData>();
        // Counts calibers rather than rows, and advances even when a caliber has no sales, so each
        // caliber keeps its position in _Calibers.
        var i = 0;
        foreach (var caliber in _Calibers)
        {
            var ammunitions = await App.Engine.Database.GetAmmunitionsByCaliber(caliber.SystemRowGuid);
            foreach (var ammunition in ammunitions)
            {
                foreach (var salesData in await App.Engine.Database.GetSalesHistories(ammunition.SystemRowGuid))
                {
                    // Sales entries add no stock, so this quantity is always zero.
                    const uint addedQuantity = 0;
                    var memberRowGuid = salesData.MemberRowGuid;
                    
                    reportData.Add(new ReportData
                    {
                        Date = salesData.LastChangeDate,
                        MemberRowGuid = memberRowGuid,
                        SoldQuantity = salesData.Quantity,
                        AddedQuantity = addedQuantity,
                        Depreciated = salesData.PaymentType == EnumPaymentType.depreciated,
                        ColumnNumber = i
                    });
                }
            }
            i++;
        }

        // OrderBy is stable, so entries with the same date keep their caliber-then-ammunition
        // gathering order.
        foreach (var data in reportData.OrderBy(x => x.Date).ToList())
        {
            // Each caliber takes two grid columns, so the caliber at index 3 starts at column 6.
            await AddSalesRow(pdfGrid, data, data.ColumnNumber * 2, data.Date);
        }
    }
}
