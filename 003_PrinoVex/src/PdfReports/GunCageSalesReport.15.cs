/*
 * Builds parts of the gun cage sales PDF report from database queries for one day. The
 * sold-quantity lookup and the per-target rows read figures from the application engine's
 * database. The closing-cash section draws a one-row grid and returns its bottom offset, so the
 * caller can place the next element below it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Controls;
using PrinoVex.Converters;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models.GunCageSalesReport;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using DateTimeConverter = PrinoVex.Converters.DateTimeConverter;
using PdfMargins = Syncfusion.Pdf.Graphics.PdfMargins;
using PdfTextAlignment = Syncfusion.Pdf.Graphics.PdfTextAlignment;
using PdfStringFormat = Syncfusion.Pdf.Graphics.PdfStringFormat;
using PdfFontStyle = Syncfusion.Pdf.Graphics.PdfFontStyle;

namespace PrinoVex.PdfReports;

partial class GunCageSalesReport
{
    /// <summary>
    /// Passes the target and date through unchanged, with the payment type fixed to cash and an
    /// empty final argument.
    /// </summary>
    private async Task<uint> GetSoldQuantityByMetaDataRowGuidAndTargetRowGuid(Guid targetRowGuid,
        DateTime salesDateTime)
    {
        return await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(targetRowGuid, salesDateTime,
            EnumPaymentType.cash, "");
    }

    /// <summary>
    /// Returns the y position just below the drawn grid: with yOffset 100 and a grid 15 points
    /// high, it returns 115.
    /// </summary>
    public async Task<float> AddTotalSalesInvoise(PdfPage page, DateTime date, float yOffset)
    {
        var _pdfGrid = new PdfGrid();

        var pdfGridStyle = new PdfGridStyle()
        {
            Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
            CellPadding = new PdfPaddings(2, 2, 2, 2)
        };

        _pdfGrid.Style = pdfGridStyle;

        _pdfGrid.Columns.Add(2);
        // Only the value column is fixed at 72 points; the label column takes the rest of the
        // grid's width.
        _pdfGrid.Columns[1].Width = 72;
        var pdfGridRow = _pdfGrid.Rows.Add();

        var stringFormat = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Right
        };

        pdfGridRow.Cells[0].Value = "IN KAS BIJ EINDE:";
        pdfGridRow.Cells[0].StringFormat = stringFormat;

        var cell = pdfGridRow.Cells[1];
        var currencyConverter = _c2d;

        var total = await FinanceHelper.GetTotalSalesGunCage(date);

        // The C format takes its currency symbol and decimal places from the current culture.
        cell.Value = $"{total:C}";
        cell.StringFormat = stringFormat;

        _pdfGrid.ApplyBuiltinStyle(PdfGridBuiltinStyle.PlainTable2_Accent1);
        // The grid's left edge is at half the page's client width, so it sits on the right half of
        // the page.
        var result =
            _pdfGrid.Draw(page, new RectangleF(page.Graphics.ClientSize.Width / 2,
                yOffset, 0, 0));

        return yOffset + result.Bounds.Height;
    }

    /// <summary>
    /// Adds one ReportData per target for the date, keeping the database's order. Aantal is stored
    /// as text.
    /// </summary>
    private async Task<List<object>> ReportSpecificSalesFromMetaData(DateTime date)
    {
        var list = new List<ReportData>();

        var targets = await App.Engine.Database.GetTargetsAsync(date);

        foreach (var target in targets)
        {
            var noSales = new ReportData()
            {
                Target = target.Name,
                Aantal = (await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(target.RowGuid, date,
                    EnumPaymentType.cash, "")).ToString(),
                iDeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(target.RowGuid, date,
                    EnumPaymentType.cash),
                Credit = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(target.RowGuid, date,
                    EnumPaymentType.credit)
            };

            list.Add(noSales);
        }

        // If there are no targets for the date, this returns an empty list.
        return list.Cast<object>().ToList();
    }
}
