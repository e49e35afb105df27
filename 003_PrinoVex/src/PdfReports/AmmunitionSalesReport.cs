/*
 * Builds the PDF page for one day's ammunition sales. GenerateFromForm adds a page and draws a
 * centred title with CreateHeader, which returns the y position just below it. It then builds a
 * grid with a date column, a name column and one column per caliber, adds a row for each
 * ammunition sale it can match to a caliber, and adds a closing stock row through AddStockRow.
 * Finally it draws the grid and puts a blank footer grid under where the grid ended. The caliber
 * list is loaded once per instance and fixes the column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;
using ReportData = PrinoVex.PdfReports.Models.AmmunitionSalesReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class AmmunitionSalesReport
{
    private readonly ILogger<AmmunitionSalesReport> _Log = App.Engine.LogFactory.CreateLogger<AmmunitionSalesReport>();

    /// <summary>
    /// Loaded when the report object is created and sorted by name. Grid column i + 2 belongs to
    /// _Calibers[i], so the headers, sale rows and stock row all depend on this order.
    /// </summary>
    private readonly List<Caliber> _Calibers = GetCalibers();
    private float _NameWidth;
    private float _DateWidth;

    private PdfHelper _PdfHelper = new PdfHelper();
    private CurrencyToDouble _c2d = new CurrencyToDouble();

    private static List<Caliber> GetCalibers()
    {
        List<Caliber> ret = [];
        // Blocks the calling thread until the async database call finishes, so a field initializer
        // can use its result.
        Task.Run(async () =>
        {
            ret = (await App.Engine.Database.GetCalibers()).OrderBy(c => c.Name).ToList();
        }).Wait();
        return ret;
    }

    /// <summary>
    /// Adds a row with 3-point top and bottom borders. It is stamped with the current time, not the
    /// report date. For each entry, SoldQuantity goes into column ColumnNumber + 2, so ColumnNumber
    /// must be below the caliber count.
    /// </summary>
    private static void AddStockRow(PdfGrid pdfGrid, List<ReportData> sales)
    {
        PdfGridRow row = pdfGrid.Rows.Add();
        foreach (PdfGridCell cell in row.Cells)
        {
            cell.Style.Borders.Top = new PdfPen(Color.Black, 3f);
            cell.Style.Borders.Bottom = new PdfPen(Color.Black, 3f);
        }

        row.Cells[0].Value = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
        row.Cells[1].Value = "Kluisvoorraad";

        for (int l = 0; l < sales.Count(); l++)
        {
            var sale = sales.ElementAt(l);
            row.Cells[sale.ColumnNumber + 2].Value = sale.SoldQuantity.ToString();
        }
    }

    /// <summary>
    /// The day's ammunition sales on a new page: one row per sale (time, member, or "Derving" for
    /// written-off stock) with the number under its caliber's column, then the vault stock per
    /// caliber. Returns the page, as the end of day adds it.
    /// </summary>
    public async Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date)
    {
        PdfPage page = document.Pages.Add();
        _DateWidth = 80;
        _NameWidth = 120;
        float yOffset = await CreateHeader(page, 0, date);

        List<Ammunition> ammunitions = await App.Engine.Database.GetAllAmmunitionsAsync();
        PdfGrid pdfGrid = new PdfGrid();
        pdfGrid.Style = new PdfGridStyle { Font = _PdfHelper.GetFont(7f, PdfFontStyle.Regular), CellPadding = new PdfPaddings(2, 2, 2, 2) };
        pdfGrid.Columns.Add(_Calibers.Count + 2);
        pdfGrid.Columns[0].Width = _DateWidth;
        pdfGrid.Columns[1].Width = _NameWidth;
        PdfGridRow header = pdfGrid.Headers.Add(1)[0];
        header.Cells[0].Value = "Datum";
        header.Cells[1].Value = "Naam";
        for (int i = 0; i < _Calibers.Count; i++) header.Cells[i + 2].Value = _Calibers[i].Name;

        foreach (var sale in (await App.Engine.Database.GetSalesDataByDateAsync(date.Date, false)).Where(s => s.ItemType == PrinoVex.Models.ReceiptItem.eItemType.ammunition))
        {
            // Finds the ammunition whose RowGuid text appears anywhere in the sale's MetaData,
            // ignoring case. The first match in the list wins.
            Ammunition? ammunition = ammunitions.FirstOrDefault(a => sale.MetaData?.Contains(a.RowGuid.ToString(), StringComparison.OrdinalIgnoreCase) == true);
            // A sale with no matched ammunition, or whose caliber is not in _Calibers, gets -1 and
            // is skipped. It then appears nowhere on the report.
            int column = ammunition is null ? -1 : _Calibers.FindIndex(c => c.RowGuid == ammunition.CaliberRowGuid);
            if (column < 0) continue;
            PdfGridRow row = pdfGrid.Rows.Add();
            row.Cells[0].Value = sale.LastChangeDate.ToString("dd-MM-yyyy HH:mm:ss");
            ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberGuid(sale.MemberRowGuid);
            // Written-off stock shows "Derving". Otherwise the member's display name is shown, or
            // an empty cell if the lookup returns null.
            row.Cells[1].Value = sale.PaymentType == PrinoVex.Models.EnumPaymentType.depreciated ? "Derving" : member?.DisplayName ?? "";
            row.Cells[column + 2].Value = sale.Quantity.ToString();
        }

        // Stock per caliber is the sum of Amount over its non-deleted ammunitions, floored at 0
        // before the uint cast. For example, amounts 50 and -70 give -20, which becomes 0.
        AddStockRow(pdfGrid, [.. _Calibers.Select((caliber, i) => new ReportData
        {
            ColumnNumber = i,
            SoldQuantity = (uint)Math.Max(0, ammunitions.Where(a => a.CaliberRowGuid == caliber.RowGuid && !a.IsDeleted).Sum(a => a.Amount)),
        })]);
        // A long grid can flow onto more pages. result.Page is the last page, so the footer and
        // the returned page use that page rather than the first.
        PdfLayoutResult result = pdfGrid.Draw(page, new PointF(10f, yOffset));
        await CreateFooter(result.Page, result.Bounds.Bottom);
        return result.Page;
    }

    /// <summary>
    /// Draws one centred title cell at yOffset and returns yOffset plus the drawn height. For
    /// example, yOffset 0 and a 12-point-high cell give 12, where the sales grid then starts.
    /// </summary>
    private async Task<float> CreateHeader(PdfPage page, float yOffset, DateTime date)
    {

        PdfGrid pdfGrid = new PdfGrid();

        PdfGridStyle style = new PdfGridStyle();
        style.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Regular);
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        pdfGrid.Style = style;

        pdfGrid.Columns.Add(1);
        var header = pdfGrid.Rows.Add();
        var format = new PdfStringFormat();
        format.Alignment = PdfTextAlignment.Center;
        header.Cells[0].Value = $"Verkoop munitie Schietvereniging Voorbeeld -- Datum: {date.ToString("dd-MM-yyyy")}";
        header.Cells[0].StringFormat = format;

        PdfLayoutResult result = pdfGrid.Draw(page, new PointF(10f, yOffset));
        var rectangle = result.Bounds;
        float textHeight = rectangle.Height;

        return textHeight + yOffset;
    }

    /// <summary>
    /// Draws a single blank, centred cell starting at yOffset. It returns the footer's bottom edge,
    /// which the caller does not use.
    /// </summary>
    private async Task<float> CreateFooter(PdfPage page, float yOffset)
    {
        PdfGrid pdfGrid = new PdfGrid();

        PdfGridStyle style = new PdfGridStyle();
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        style.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Regular);
        pdfGrid.Style = style;

        pdfGrid.Columns.Add(1);
        PdfGridRow row = pdfGrid.Rows.Add();
        var format = new PdfStringFormat();
        format.Alignment = PdfTextAlignment.Center;

        row.Cells[0].Value = " ";
        row.Cells[0].StringFormat = format;

        float textHeight = pdfGrid.Draw(page, new PointF(10f, yOffset)).Bounds.Height + yOffset;
        return textHeight;
    }
}
