/*
 * Adds one two-column row to a gun cage sales report page: one method for the cash taken from the
 * till on a day, the other for the end-of-day cash correction. Each method builds its own grid
 * with a bold 7-point font and centred text, puts a label in the first cell and an amount
 * formatted through _c2d with the current culture in the second, and draws the grid at x 10 and
 * the given yOffset. Each returns the y position just below the drawn row, so the caller can pass
 * it as the next row's offset.
 */
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System.Globalization;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

internal partial class GunCageSalesReport
{
    /// <summary>
    /// Draws a row with the total cash taken from the till on the given day, with the name of the member who took it when known.
    /// </summary>
    /// <param name="date">The day for which the cash taken from the till is reported.</param>
    async Task<float> GunCageTillAddSkimmedAmount(DateTime date, PdfPage page, float yOffset)
    {
        PdfGrid? grid = new PdfGrid();
        PdfGridStyle gridStyle = new PdfGridStyle
        {
            Font = _PdfHelper.GetFont(fontSize: 7, fontStyle: Syncfusion.Pdf.Graphics.PdfFontStyle.Bold),
            CellPadding = new Syncfusion.Pdf.PdfPaddings(2, 2, 2, 2)
        };
        grid.Style = gridStyle;
        grid!.Columns.Add(2);
        // The amount column is fixed at 72 points, and the label column takes the rest of the
        // width.
        grid.Columns[1].Width = 72;
        PdfGridRow gridRow = grid!.Rows.Add();
        PdfStringFormat gridStringFormat = new PdfStringFormat
        {
            Alignment = Syncfusion.Pdf.Graphics.PdfTextAlignment.Center
        };

        SalesData salesData = await App.Engine.Database.GetCashSkimmed(date);

        // Only the member id is used from this record, because the amount shown comes from the
        // separate GetTotalCashSkimmed query.
        Guid memberGuid = salesData!.MemberRowGuid;

        // Guid.Empty means no member is recorded; the default instance gives the label step an
        // object to read in that case.
        MemberData member = new MemberData();
        if (memberGuid == Guid.Empty)
        {
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("GunCageSalesReport; No member skimmed the till :-)");
            }
        }
        else
        {
            member = await MemberData.Convert(await App.Engine.Database.GetMember(memberGuid));
        }


        gridRow.Cells[0].StringFormat = gridStringFormat;
        // A null or empty name drops the parentheses, giving "Kas opgenomen:" instead of "Kas
        // opgenomen (name):".
        gridRow.Cells[0].Value = string.IsNullOrEmpty(member.FullName) ? $"Kas opgenomen:" : $"Kas opgenomen ({member.FullName}):";

        double cashAmount = await App.Engine.Database.GetTotalCashSkimmed(date);
        gridRow.Cells[1].Value = _c2d.Convert(cashAmount, typeof(string), null, CultureInfo.CurrentCulture);


        gridRow.Cells[1].StringFormat = gridStringFormat;
        RectangleF result = grid.Draw(page, new PointF(10, yOffset)).Bounds;
        // Adding the drawn height to the start gives the next free y; for example, yOffset 100 and
        // a 14-point row return 114.
        return result.Height + yOffset;
    }



    /// <summary>
    /// Draws a row with the end-of-day cash correction for the given day.
    /// </summary>
    /// <param name="date">The day for which the end-of-day correction is reported.</param>
    async Task<float> GunCageTillAddEODCorrection(DateTime date, PdfPage page, float yOffset)
    {
        PdfGrid? grid = new PdfGrid();
        PdfGridStyle gridStyle = new PdfGridStyle
        {
            Font = _PdfHelper.GetFont(fontSize: 7, fontStyle: Syncfusion.Pdf.Graphics.PdfFontStyle.Bold),
            CellPadding = new Syncfusion.Pdf.PdfPaddings(2, 2, 2, 2)
        };
        grid.Style = gridStyle;
        grid!.Columns.Add(2);
        grid.Columns[1].Width = 72;
        PdfGridRow gridRow = grid!.Rows.Add();
        PdfStringFormat gridStringFormat = new PdfStringFormat
        {
            Alignment = Syncfusion.Pdf.Graphics.PdfTextAlignment.Center
        };

        gridRow.Cells[0].StringFormat = gridStringFormat;
        // Unlike the skimmed row, this label never names a member.
        gridRow.Cells[0].Value = $"EINDE DAG CORRECTIE:";

        double cashAmount = await App.Engine.Database.CashCorrectionEOD(date);
        gridRow.Cells[1].Value = _c2d.Convert(cashAmount, typeof(string), null, CultureInfo.CurrentCulture);


        gridRow.Cells[1].StringFormat = gridStringFormat;
        RectangleF result = grid.Draw(page, new PointF(10, yOffset)).Bounds;
        // This follows the same offset rule as the skimmed row, so both methods can be chained in
        // either order.
        return result.Height + yOffset;
    }
}
