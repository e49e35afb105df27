/*
 * Adds two sections to the canteen sales report. Each builds a one-row PDF grid, fills it with
 * cash totals fetched asynchronously for a date and draws it at x 10 on the given page. Both
 * public methods take the current vertical position and return the position just below their grid,
 * so a caller can stack sections down the page in sequence.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Interactive;
using PrinoVex.Converters;
using PrinoVex.Models;
using PrinoVex.Helpers;
using System.Drawing.Printing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    partial class CanteenSalesReport
    {
        /// <summary>
        /// Item cards are manualy taken care of, not to use model
        /// </summary>
        public int CanteenCards { get; set; }
        public int ProductsWithInventory { get; set; }
        public int ProductsNoInvenctory { get; set; }
        public int ProductsDeleted { get; set; }

        /// <summary>
        /// Puts a right-aligned label in the first cell and the formatted canteen sales total for
        /// the date in the second.
        /// </summary>
        public async Task<float> AddTotalOfCashStart(DateTime date, PdfPage page, float yOffset)
        {
            PdfGrid grid = new PdfGrid();
            PdfGridRow row;PdfStringFormat stringFormat; PdfGridStyle gridStyle;
            gridStyle = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };
            grid.Style = gridStyle;
            grid.Columns.Add(2);
            // Only the value column gets a fixed width of 72, and the label column takes the rest
            // of the grid width.
            grid.Columns[1].Width = 72;            
            row = grid.Rows.Add();
            stringFormat = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };
            row.Cells[0].Value = "IN KAS BIJ EINDE:";
            row.Cells[0].StringFormat = stringFormat;
            var result = await FinanceHelper.GetTotalSalesCanteen(date);
            // The converter formats the total with the current culture, so separators follow the
            // machine's settings.
            row.Cells[1].Value = _c2d.Convert(result, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[1].StringFormat = stringFormat;
            PdfGridLayoutResult layoutResult = grid.Draw(page, new PointF(10, yOffset));
            // This is the y just below the grid: with a yOffset of 100 and a drawn height of 18,
            // the next section starts at 118.
            return layoutResult.Bounds.Height + yOffset;
        }

        /// <summary>
        /// Looks up the sold quantity for the row guid and date, limited to cash payments, with an
        /// empty string as the last argument.
        /// </summary>
        private static async Task<uint> GetTargetSoldQuantity(Guid targetRowGuid, DateTime date)
        {
            return await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(targetRowGuid, date, EnumPaymentType.cash, "");
        }

        public async Task<float> AddTargetGoalResults(DateTime date, PdfPage page, float yOffset)
        {
            PdfGrid grid = new PdfGrid();
            PdfGridRow row;PdfStringFormat stringFormat; PdfGridStyle gridStyle;
            gridStyle = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(11, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };
            grid.Style = gridStyle;
            // Four cells in one row: two labels, then two values; the fixed width of 72 applies to
            // column 1, which holds the "Ontvangen" label.
            grid.Columns.Add(4);
            grid.Columns[1].Width = 72;
            row = grid.Rows.Add();
            stringFormat = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };
            row.Cells[0].Value = "Doel";
            row.Cells[0].StringFormat = stringFormat;
            
            row.Cells[1].Value = "Ontvangen"; 
            row.Cells[1].StringFormat = stringFormat;
            // The cash total sold for the date fills the third cell.
            var result = await FinanceHelper.GetTotalSoldByDateRange(date, EnumPaymentType.cash);
            row.Cells[2].Value = _c2d.Convert(result, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[2].StringFormat = stringFormat;

            // The cash target sales total from the database fills the fourth cell, formatted with
            // the same current-culture conversion.
            var CashResult = await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.cash);
            row.Cells[3].Value = _c2d.Convert(CashResult, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[3].StringFormat = stringFormat;
            PdfGridLayoutResult layoutResult = grid.Draw(page, new PointF(10, yOffset));
            // Chains the same way as the cash-end section: the incoming offset plus the drawn grid
            // height.
            return layoutResult.Bounds.Height + yOffset;
        }
    }
}
