/*
 * Draws the cash sections of the canteen sales report onto the PDF by stacking three sections down
 * the page, each helper taking the current vertical offset and returning the offset below what it
 * drew. The summary builds three one-row, two-column grids, each pairing a right-aligned Dutch
 * label with an amount read from the database for the report date. Each amount is formatted to
 * text through the shared currency converter using the current culture.
 */
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    partial class CanteenSalesReport
    {
        public async Task<float> WriteReport(PdfDocument document, PdfPage page, float yOffset, DateTime date)
        {
            //Start Amount
            page = document.Pages[document.Pages.Count - 1];
            yOffset = 0;

            // This section is drawn on the last page of document. It starts at offset 0.
            yOffset = await GetCanteenSalesSalesSummary(page, yOffset, date);


            // Re-fetching the last page before each section lets a section land on any page added
            // while the previous one was drawn.
            page = document.Pages[document.Pages.Count - 1];
            // The skimmed section is drawn into the passed-in document. It lands on its current
            // last page at the offset left by the summary.
            yOffset = await GetCashSkimmed(page, yOffset, date);


            //Cash in Closing
            page = document.Pages[document.Pages.Count - 1];
            // The closing cash section continues below the previous section, and its end offset
            // becomes the return value.
            yOffset = await GetTotalInCashAtEnd(page, yOffset, date);
            return yOffset;
        }

        private async Task<float> GetCanteenSalesSalesSummary(PdfPage page, float yOffset, DateTime date)
        {
            // Bold 7-point text with 2-point padding; only the second column gets a fixed 72-point
            // width, and the first column's width is left to the grid's layout.
            PdfGrid pdfGrid = new PdfGrid();
            PdfGridStyle gridStyle = new PdfGridStyle();
            gridStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold);
            gridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            pdfGrid.Style = gridStyle;
            pdfGrid.Columns.Add(2);
            pdfGrid.Columns[1].Width = 72;
            PdfGridRow pdfGridrow = pdfGrid.Rows.Add();

            pdfGridrow.Cells[0].Value = "START BEDRAG VORIG RAPPORT";
            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            // The same right-aligned format goes on both cells, so the label ends against the
            // amount column.
            pdfGridrow.Cells[0].StringFormat = format;

            PdfGridCell cell = pdfGridrow.Cells[1];
            CurrencyToDouble c2d = _c2d;
            double startAmountPrevReport = await App.Engine.Database.GetStartAmountPreviousReport(date);
            // Formatting with CultureInfo.CurrentCulture means separators and currency symbol
            // follow the running machine's regional settings.
            cell.Value = c2d.Convert(startAmountPrevReport, typeof(string), null, CultureInfo.CurrentCulture);
            pdfGridrow.Cells[1].StringFormat = format;

            // Grids are drawn 10 points from the left edge at the running offset.
            PdfGridLayoutResult gridResult = pdfGrid.Draw(page, new PointF(10, yOffset));
            // The grid's drawn height is added to the offset, e.g. starting at 0 with a 12-point
            // row gives 12, where the next grid begins.
            yOffset = gridResult.Bounds.Height + yOffset;

            // Each label is its own grid with a fresh style and format rather than another row, so
            // each is drawn and measured separately.
            pdfGrid = new PdfGrid();
            gridStyle = new PdfGridStyle();
            gridStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold);
            gridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            pdfGrid.Style = gridStyle;
            pdfGrid.Columns.Add(2);
            pdfGrid.Columns[1].Width = 72;
            pdfGridrow = pdfGrid.Rows.Add();

            pdfGridrow.Cells[0].Value = "KAS CORRECTIE";
            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            pdfGridrow.Cells[0].StringFormat = format;

            cell = pdfGridrow.Cells[1];
            c2d = _c2d;
            double cashCorrection = await App.Engine.Database.CashCorrection(date);
            cell.Value = c2d.Convert(cashCorrection, typeof(string), null, CultureInfo.CurrentCulture);
            pdfGridrow.Cells[1].StringFormat = format;

            gridResult = pdfGrid.Draw(page, new PointF(10, yOffset));
            yOffset = gridResult.Bounds.Height + yOffset;

            pdfGrid = new PdfGrid();
            gridStyle = new PdfGridStyle();
            gridStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold);
            gridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            pdfGrid.Style = gridStyle;
            pdfGrid.Columns.Add(2);
            pdfGrid.Columns[1].Width = 72;
            pdfGridrow = pdfGrid.Rows.Add();

            pdfGridrow.Cells[0].Value = "IN KAS BIJ AANVANG";
            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            pdfGridrow.Cells[0].StringFormat = format;

            cell = pdfGridrow.Cells[1];
            c2d = _c2d;
            // This opening cash amount is read for the same date as the previous-report amount and
            // the correction above it.
            double startAmount = await App.Engine.Database.GetSalesDataStartAmount(date);
            cell.Value = c2d.Convert(startAmount, typeof(string), null, CultureInfo.CurrentCulture);

            pdfGridrow.Cells[1].StringFormat = format;

            gridResult = pdfGrid.Draw(page, new PointF(10, yOffset));
            yOffset = gridResult.Bounds.Height + yOffset;

            // The returned offset sits below all three rows and is where the skimmed section
            // starts.
            return yOffset;
        }

    }
}
