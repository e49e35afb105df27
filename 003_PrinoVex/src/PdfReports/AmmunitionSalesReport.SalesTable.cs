/*
 * Builds and draws a PDF grid of ammunition stock per caliber. The grid has a date column, a name
 * column and one column per caliber. For each caliber it sums the stock quantities of that
 * caliber's ammunition from the database and records the sum as a row entry. The entries go into a
 * single row added by AddStockRow. The grid is then drawn on the page, and the method returns
 * where the grid ends.
 */
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Lists;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Tables;
using Syncfusion.Drawing;
using PointF = Syncfusion.Drawing.PointF;
using ReportData = PrinoVex.PdfReports.Models.AmmunitionSalesReport.ReportData;

namespace PrinoVex.PdfReports;

/// <summary>
/// Class in charge to create the ammunition sales report.
/// </summary>
partial class AmmunitionSalesReport
{
    /// <summary>
    /// Creates the ammunition sales report.
    /// </summary>
    /// <param name="document">Pdf document.</param>
    public async Task<float> CreateAmmunitionSalesReportAsync(PdfDocument document, PdfPage page, float yOffset)
    {
        // One entry per caliber, in the order of _Calibers; ColumnNumber gives each entry its
        // zero-based caliber position.
        List<ReportData> reportData = new List<ReportData>();
        int columnNumber = 0;

        PdfGrid pdfGrid = new PdfGrid();
        PdfGridStyle style = new();
        // Grid-wide style: a 7-point regular font and 2-point padding on every side of each cell.
        style.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        pdfGrid.Style = style;
        // Two fixed columns plus one per caliber, so three calibers give five columns.
        pdfGrid.Columns.Add(_Calibers.Count() + 2);
        PdfStringFormat format = new PdfStringFormat();
        format.Alignment = PdfTextAlignment.Left;
        format.LineAlignment = PdfVerticalAlignment.Middle;
        pdfGrid.Columns[0].Format = format;
        pdfGrid.Columns[0].Width = _DateWidth;
        pdfGrid.Columns[1].Format = format;
        pdfGrid.Columns[1].Width = _NameWidth;

        format = new PdfStringFormat();
        format.Alignment = PdfTextAlignment.Center;
        format.LineAlignment = PdfVerticalAlignment.Middle;

        // Calculates the stock amount sum for every caliber.
        for (int i = 0; i < _Calibers.Count(); i++)
        {
            var caliber = _Calibers[i];
            // Calibers are queried one after another, with one stock lookup per ammunition, so the
            // number of awaited queries grows with the ammunition count.
            var amounts = await App.Engine.Database.GetAmmunition(caliber.RowGuid);
            uint totalAmountPerCaliber = 0;

            foreach (var amount in amounts)
            {
                AmmunitionStock_SOD ammoStockAmount = await App.Engine.Database.GetAmmunitionStock_SOD(amount.RowGuid);
                totalAmountPerCaliber = totalAmountPerCaliber + ammoStockAmount.Quantity;
            }

            // The date is taken from the first ammunition of the caliber, or left at its default
            // when the caliber has none.
            reportData.Add(new ReportData()
            {
                Date = amounts.Any() ? amounts.ElementAt(0).LastChangeDate : default,
                MemberRowGuid = App.Engine.Database.SystemRowGuid,
                SoldQuantity = totalAmountPerCaliber,
                ColumnNumber = columnNumber++
            });

        }

        // The grid needs its columns configured before the stock row is added from the collected
        // entries.
        AddStockRow(pdfGrid, reportData);

        // Draw pdf grid.
        RectangleF bounds = (pdfGrid.Draw(page, new PointF(10, yOffset))).Bounds;

        // The bottom y coordinate of the drawn grid, so the caller can place the next content
        // below it; yOffset 50 and a height of 120 give 170.
        return (bounds.Height + yOffset);
    }
}
