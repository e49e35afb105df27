/*
 * Draws cash rows of a PDF sales report, each as a one-row, two-column grid with a right-aligned
 * bold 7-point label and a fixed 72-point amount column. Each method draws its grid at x 10 and
 * the given yOffset, then returns yOffset plus the drawn height, so a caller can chain rows down
 * the page by feeding each result into the next call. The collected row looks up who received the
 * skimmed cash for a date, the paid-out row always shows zero, and the subtotal row sums cash
 * target and ammunition sales for the date.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class GunCageSalesReport
    {
        /// <summary>
        /// The returned value is the top of the next row: a yOffset of 100 and a drawn height of 14
        /// gives 114.
        /// </summary>
        private async Task<float> WriteCashCollectedRow(PdfPage page, float yOffset, DateTime date)
        {
            var grid = new PdfGrid();
            var style = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = style;
            grid.Columns.Add(2);
            // Column 0 gets whatever page width is left beside this fixed amount column.
            grid.Columns[1].Width = 72f;

            var row = grid.Rows.Add();
            var formatString = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };
            // A Guid.Empty recipient in the day's sales data means no handover was recorded, so
            // the label reads "GEEN AFDRACHT" instead of naming a member.
            var memberGuid = (await SalesData.Get(App.Engine.Database, date)).MemberRowGuid;
            // A default instance is created so the Dispose call after drawing has an object in
            // both branches.
            var member = new PrinoVex.Models.MemberData();
            if (Guid.Empty == memberGuid)
            {
                row.Cells[0].Value = "GEEN AFDRACHT - DD: " + date.ToString("dd-MM-yyyy");
            }
            else
            {
                member = await PrinoVex.Models.MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(memberGuid));
                row.Cells[0].Value = "AFDRACHT AAN " + member.FullName + " DD: " + date.ToString("dd-MM-yyyy");
            }
            row.Cells[0].StringFormat = formatString;

            var totalCashSkimmed = await App.Engine.Database.GetTotalCashSkimmed(date);
            // The amount is turned into text through _c2d using the current culture, the same way
            // as the other rows.
            row.Cells[1].Value = _c2d.Convert(totalCashSkimmed, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[1].StringFormat = formatString;
            var result = grid.Draw(page, new PointF(10, yOffset));
            // Disposal comes after drawing, once the member's name has already been copied into
            // the cell text.
            member.Dispose();
            var bounds = result.Bounds;
            return bounds.Height + yOffset;
        }
        private async Task<float> WriteCashPayedOutRow(PdfPage page, float yOffset)
        {
            var grid = new PdfGrid();
            var style = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = style;
            grid.Columns.Add(2);
            grid.Columns[1].Width = 72f;

            var row = grid.Rows.Add();
            var formatString = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };
            row.Cells[0].Value = "UIT KAS VOOR:";
            row.Cells[0].StringFormat = formatString;
            // The amount is always zero here, and no database lookup is made.
            row.Cells[1].Value = _c2d.Convert(0d, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[1].StringFormat = formatString;
            var result = grid.Draw(page, new PointF(10, yOffset));
            var bounds = result.Bounds;
            return bounds.Height + yOffset;
        }

        private async Task<float> WriteAdminCashRow(PdfPage page, float yOffset, DateTime date)
        {
            var grid = new PdfGrid();
            var style = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = style;
            grid.Columns.Add(2);
            grid.Columns[1].Width = 72f;

            var row = grid.Rows.Add();
            var formatString = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };
            row.Cells[0].Value = "SUBTOTAAL";
            row.Cells[0].StringFormat = formatString;

            var totalTargetSalesCash = await App.Engine.Database.GetTargetSalesTotal(date, PrinoVex.Models.EnumPaymentType.cash);
            var totalAmmoCash = await App.Engine.Database.GetAmmunitionSalesTotal(date, PrinoVex.Models.EnumPaymentType.cash);
            // The subtotal adds the two cash totals before formatting: 40 in target sales and 25.5
            // in ammunition gives 65.5.
            row.Cells[1].Value = _c2d.Convert(totalTargetSalesCash + totalAmmoCash, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[1].StringFormat = formatString;
            var result = grid.Draw(page, new PointF(10, yOffset));
            var bounds = result.Bounds;
            return bounds.Height + yOffset;
        }
    }
}
