/*
 * Draws the canteen sales part of a PDF report for one date as two Syncfusion grids.
 * DrawHeaderAndSale draws a single row with a label and the day's canteen totals for ideal, credit
 * and cash payments. DrawCanteenSale draws a product table with each item's price, the number sold
 * and its ideal revenue, then adds one extra row holding the cash top-up total. Each method draws
 * at x = 10 from the given yOffset and returns the y just below its grid, so a caller can pass
 * that result on as the next yOffset. Amounts are turned into text through _c2d using the current
 * culture.
 */
using PrinoVex.Helpers;
using PrinoVex.Converters;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System.Globalization;

namespace PrinoVex.PdfReports
{
    internal partial class CanteenSalesReport
    {
        private async Task<float> DrawHeaderAndSale(DateTime date, PdfPage page, float yOffset)
        {
            var grid = new PdfGrid();
            var gridStyle = new PdfGridStyle();
            gridStyle.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold);
            gridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            grid.Style = gridStyle;


            // Columns 1 to 3 get a fixed 72-point width for the amounts, and column 0 has no set
            // width.
            grid.Columns.Add(4);
            grid.Columns[1].Width = 72;
            grid.Columns[2].Width = 72;
            grid.Columns[3].Width = 72;

            var headerRow = grid.Rows.Add();

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            // Cell 0 holds the label, and cells 1 to 3 hold the totals for ideal, credit and cash,
            // in that order.
            headerRow.Cells[0].Value = "SUBTOTAAL";
            headerRow.Cells[0].StringFormat = format;

            // Each payment type is a separate awaited query, and the same variable is reused for
            // all three.
            var salesTotal = await App.Engine.Database.GetCanteenSalesTotal(date, PrinoVex.Models.EnumPaymentType.ideal);
            headerRow.Cells[1].Value = _c2d.Convert(salesTotal, typeof(string), null, CultureInfo.CurrentCulture);

            headerRow.Cells[1].StringFormat = format;

            salesTotal = await App.Engine.Database.GetCanteenSalesTotal(date, PrinoVex.Models.EnumPaymentType.credit);
            headerRow.Cells[2].Value = _c2d.Convert(salesTotal, typeof(string), null, CultureInfo.CurrentCulture);
            headerRow.Cells[2].StringFormat = format;

            salesTotal = await App.Engine.Database.GetCanteenSalesTotal(date, PrinoVex.Models.EnumPaymentType.cash);
            headerRow.Cells[3].Value = _c2d.Convert(salesTotal, typeof(string), null, CultureInfo.CurrentCulture);

            headerRow.Cells[3].StringFormat = format;
            Syncfusion.Pdf.Graphics.PdfLayoutResult result = grid.Draw(page, new Syncfusion.Drawing.PointF(10, yOffset));
            // Returns the y below the grid. For example, yOffset 100 with a drawn height of 14
            // gives 114.
            return result.Bounds.Height + yOffset;
            
        }
        
        
        /// <summary>
        /// The font comes from the helper passed in as an argument.
        /// </summary>
        internal async Task<float> DrawCanteenSale(DateTime date, PdfPage page, float yOffset, PdfHelper _PdfHelper)
        {
            var items = await App.Engine.Database.GetCanteenItems();
            var lines = new List<object>();
            // Rows use GunCageSalesReport.ReportData as their model.
            var list = new List<Models.GunCageSalesReport.ReportData>();

            foreach (var item in items)
            {
                // The count sold is looked up per item for this date, one awaited call for each
                // item.
                var amountSell = await GetAmountSold(item.RowGuid, date);

                var reportData = new Models.GunCageSalesReport.ReportData();
                reportData.Soort = item.LineItemName;
                reportData.Eenheid = 1;
                reportData.Prijs = item.PricePerItem;
                reportData.Aantal = amountSell.ToString();

                
                // The Omzet column shows only the item's ideal-paid total, not its cash or credit
                // sales.
                var totalIdeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, PrinoVex.Models.EnumPaymentType.ideal);
                reportData.Tegoed = totalIdeal;
                list.Add(reportData);
            }
            // The final row sets only Tegoed, to the cash top-up total, and leaves the other
            // fields at their defaults.
            var topUpRow = new Models.GunCageSalesReport.ReportData();
            var totalCash = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, PrinoVex.Models.EnumPaymentType.cash);
            topUpRow.Tegoed = totalCash;
            list.Add(topUpRow);

            PdfGridStyle pdfGridStyle = new PdfGridStyle();
            pdfGridStyle.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Regular);
            pdfGridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            var grid = new PdfGrid(); 
            grid.Style = pdfGridStyle;
            // Column 1 is 150 points wide for price and column 2 is 72 points wide for the count.
            grid.Columns.Add(4);
            grid.Columns[1].Width = 150;
            grid.Columns[2].Width = 72;

            // The header is an ordinary first row with the same regular style as the data rows.
            var headerRow = grid.Rows.Add();
            headerRow.Cells[0].Value = "Product";
            headerRow.Cells[1].Value = "Prijs";
            headerRow.Cells[2].Value = "Aantal";
            headerRow.Cells[3].Value = "Omzet";

            foreach (var reportRow in list)
            {
                var dataRow = grid.Rows.Add();
                dataRow.Cells[0].Value = reportRow.Soort;
                // Columns 1 to 3 are right-aligned, and the product name in column 0 keeps the
                // default alignment.
                dataRow.Cells[2].StringFormat = format;
                dataRow.Cells[1].Value = _c2d.Convert(reportRow.Prijs, typeof(string), null, CultureInfo.CurrentCulture);

                dataRow.Cells[2].Value = reportRow.Aantal.ToString();
                dataRow.Cells[3].Value = _c2d.Convert(reportRow.Tegoed, typeof(string), null, CultureInfo.CurrentCulture);

                dataRow.Cells[1].StringFormat = format;
                dataRow.Cells[3].StringFormat = format;
            }

            return grid.Draw(page, new Syncfusion.Drawing.PointF(10, yOffset)).Bounds.Height + yOffset;
        }
    }
}
