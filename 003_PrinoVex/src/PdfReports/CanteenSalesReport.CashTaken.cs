/*
 * Three helpers each draw one summary line of the canteen sales report as a single-row grid with a
 * bold 7-point font and 2-point padding. Each draws at x 10 from the caller's yOffset and returns
 * the y below its grid, so the caller must pass that value into the next call. PrintCashierTaken
 * awaits the date's iDEAL, credit and cash sales totals from the database. The amounts are turned
 * into text by the class's shared _c2d converter.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

internal partial class CanteenSalesReport
{
    /// <summary>
    /// Print the 'UIT KAS VOOR' line of the CanteenSales report
    /// </summary>
    private async Task<float> PrintTakenFromCash(PdfPage page, float yOffset)
    {
        var grid = new PdfGrid();
        var style = new PdfGridStyle()
        {
            Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
            CellPadding = new PdfPaddings(2f, 2f, 2f, 2f)
        };

        grid.Style = style;

        grid.Columns.Add(2);
        // Only the amount column gets a fixed 72-point width, the same width the amount columns
        // use in PrintCashierTaken.
        grid.Columns[1].Width = 72f;
        var row = grid.Rows.Add();
        // One right-aligned format object is shared by the label and the amount cell.
        var pdfStringFormatRightAligned = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Right
        };

        row.Cells[0].Value = "UIT KAS VOOR:";
        row.Cells[0].StringFormat = pdfStringFormatRightAligned;
        // A fixed zero goes through the same converter as the real totals, so it is formatted like
        // the other amounts.
        row.Cells[1].Value = _c2d.Convert(0d, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        row.Cells[1].StringFormat = pdfStringFormatRightAligned;

        // Drawing at x 10 with the caller's yOffset stacks this grid directly under the previous
        // section.
        PdfLayoutResult result = grid.Draw(page, new PointF(10, yOffset));

        // The result is the bottom of this grid, for example yOffset 100 plus a drawn height of 15
        // gives 115, where the next section starts.
        return result.Bounds.Height + yOffset;
    }

    /// <summary>
    /// Print an empty 'SUBTOTAAL' line of the CanteenSales report
    /// </summary>
    private async Task<float> PrintSubtotal(PdfPage page, float yOffset)
    {
        var grid = new PdfGrid();
        var style = new PdfGridStyle()
        {
            Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
            CellPadding = new PdfPaddings(2f, 2f, 2f, 2f)
        };

        grid.Style = style;

        grid.Columns.Add(2);
        grid.Columns[1].Width = 72f;
        var row = grid.Rows.Add();
        var pdfStringFormatRightAligned = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Right
        };

        row.Cells[0].Value = "SUBTOTAAL";
        row.Cells[0].StringFormat = pdfStringFormatRightAligned;
        // The amount cell is formatted but gets no value, so the subtotal line prints with a blank
        // amount.
        row.Cells[1].StringFormat = pdfStringFormatRightAligned;

        PdfLayoutResult result = grid.Draw(page, new PointF(10, yOffset));

        return result.Bounds.Height + yOffset;
    }

    /// <summary>
    /// Print the subtotal of the iDEAL, credit and cash sales of the CanteenSales report
    /// </summary>
    private async Task<float> PrintCashierTaken(DateTime date, PdfPage page, float yOffset)
    {
        var grid = new PdfGrid();
        var style = new PdfGridStyle()
        {
            Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
            CellPadding = new PdfPaddings(2f, 2f, 2f, 2f)
        };

        grid.Style = style;

        // There is a label column plus one column each for iDEAL, credit and cash, in that order.
        grid.Columns.Add(4);
        grid.Columns[1].Width = 72f;
        grid.Columns[2].Width = 72f;
        grid.Columns[3].Width = 72f;
        var row = grid.Rows.Add();
        var pdfStringFormatRightAligned = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Right
        };

        row.Cells[0].Value = "SUBTOTAAL";
        row.Cells[0].StringFormat = pdfStringFormatRightAligned;

        // The three totals are queried one after another for the same date; the order of these
        // steps sets the left-to-right order of the columns.
        var idealTotal = await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.ideal);
        row.Cells[1].Value = _c2d.Convert(idealTotal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        row.Cells[1].StringFormat = pdfStringFormatRightAligned;

        var creditTotal = await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.credit);
        row.Cells[2].Value = _c2d.Convert(creditTotal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        row.Cells[2].StringFormat = pdfStringFormatRightAligned;

        var cashTotal = await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.cash);
        row.Cells[3].Value = _c2d.Convert(cashTotal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        row.Cells[3].StringFormat = pdfStringFormatRightAligned;

        PdfLayoutResult result = grid.Draw(page, new PointF(10, yOffset));

        return result.Bounds.Height + yOffset;
    }
}
