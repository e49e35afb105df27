/*
 * Builds one PDF page listing a day's ammunition sales. MakePdf adds a portrait page, draws the
 * logo at the top right, writes two centered header lines with the club name and the date, and
 * then hands a running vertical offset to GetAmmunition. Each drawing helper draws a grid at x =
 * 10 from the offset it is given and returns that offset plus the drawn height. The calls must
 * therefore run in order, each using the previous result, so that nothing overlaps. GetNext closes
 * the section with a blank bold row as spacing.
 */
namespace PrinoVex.PdfReports;

using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

/// <summary>
///     Handles the <see cref="GunCageSalesReport" /> class.
/// </summary>
internal partial class GunCageSalesReport
{
    private readonly ILogger<GunCageSalesReport> _Log = App.Engine.LogFactory.CreateLogger<GunCageSalesReport>();
    private PdfHelper _PdfHelper = new();
    /// <summary>
    /// Turns the summed amounts into display strings using the current culture.
    /// </summary>
    private CurrencyToDouble _c2d = new();

    /// <summary>How many of the target were sold that day, whatever the payment.</summary>
    private Task<uint> GetTargetsSold(Guid targetRowGuid, DateTime date) => App.Engine.Database.GetSoldQuantity(targetRowGuid, date);

    /// <summary>The day's gun cage sales on a new page of the document, as the end of day adds it.</summary>
    public Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date) => MakePdf(document, date);

    /// <summary>
    ///     The day's ammunition sales under the ammunition header: per ammunition sold, the number
    ///     sold, the amounts paid by iDEAL and in cash, and what is left in stock.
    /// </summary>
    private async Task<float> GetAmmunition(PdfPage page, float yOffset, DateTime date)
    {
        yOffset = GetAmmunitionHeader(page, yOffset);
        // Takes the sales for the calendar day (date.Date drops the time) and keeps only the
        // ammunition items.
        var sales = (await App.Engine.Database.GetSalesDataByDateAsync(date.Date, false)).Where(s => s.ItemType == PrinoVex.Models.ReceiptItem.eItemType.ammunition).ToList();
        List<PdfReports.Models.GunCageSalesReport.ReportData> rows = [];
        foreach (var ammo in await App.Engine.Database.GetAllAmmunitionsAsync())
        {
            // A sale belongs to this ammunition when its MetaData contains the ammunition's
            // RowGuid text, ignoring case. A sale with null MetaData never matches.
            var sold = sales.Where(s => s.MetaData?.Contains(ammo.RowGuid.ToString(), StringComparison.OrdinalIgnoreCase) == true).ToList();
            // Ammunition with no sales that day gets no table row.
            if (sold.Count == 0) continue;
            // Math.Max keeps a negative quantity total at 0 before the uint cast. For example,
            // quantities 3 and -5 sum to -2 and are stored as 0. Only ideal and cash sales feed
            // the two amount columns; other payment types count only toward Sold. Remaining is the
            // ammunition's current Amount and is not derived from the day's sales.
            rows.Add(new() { Ammo = ammo, Sold = (uint)Math.Max(0, sold.Sum(s => s.Quantity)), iDeal = sold.Where(s => s.PaymentType == PrinoVex.Models.EnumPaymentType.ideal).Sum(s => s.TotalPrice), Contant = sold.Where(s => s.PaymentType == PrinoVex.Models.EnumPaymentType.cash).Sum(s => s.TotalPrice), Remaining = ammo.Amount.ToString() });
        }
        // With no rows, no table is drawn, and only the spacer row follows the section header.
        if (rows.Count == 0) return GetNext(page, yOffset);

        PdfGrid grid = new PdfGrid { Style = new() { CellPadding = new PdfPaddings(2, 2, 2, 2), Font = _PdfHelper.GetFont(7) } };
        grid.Columns.Add(5);
        // The header row's five cells take the titles in the same order as the data cells filled
        // below.
        var header = grid.Headers.Add(1)[0];
        string[] titles = ["Munitie", "Verkocht", "iDEAL", "Contant", "Voorraad"];
        for (int i = 0; i < titles.Length; i++) header.Cells[i].Value = titles[i];
        foreach (var row in rows)
        {
            var line = grid.Rows.Add();
            line.Cells[0].Value = row.Ammo.Description;
            line.Cells[1].Value = row.Sold.ToString();
            line.Cells[2].Value = _c2d.Convert(row.iDeal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            line.Cells[3].Value = _c2d.Convert(row.Contant, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            line.Cells[4].Value = row.Remaining;
        }
        // Draws the table at x = 10 and passes the offset below it on to the spacer row.
        return GetNext(page, grid.Draw(page, new PointF(10, yOffset)).Bounds.Height + yOffset);
    }

    /// <summary>
    ///     Handles the <see cref="MakePdf" />.
    /// </summary>
    internal async Task<PdfPage> MakePdf(PdfDocument document, DateTime date)
    {
        document.PageSettings.Orientation = PdfPageOrientation.Portrait;

        var page = document.Pages.Add();

        // The size is read from the document's first page, which is the new page only when the
        // document was empty. Its width places the logo 80 points from the right edge.
        var clientSize = document.Pages[0].GetClientSize();
        var pageRect = new RectangleF(0, 0, clientSize.Width, 50);

        try
        {
            // If the logo fails to load or draw, the error is logged and the report continues
            // without it.
            var logoStream = await FileSystem.OpenAppPackageFileAsync("logo.png");
            var memoryStream = new MemoryStream();
            logoStream.CopyTo(memoryStream);
            PdfImage image = new PdfBitmap(memoryStream);
            page.Graphics.DrawImage(image, new PointF(pageRect.Width - 80, 0), new SizeF(64, 48));
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Gun cage sales report generation failed.");
        }

        try
        {
            var yOffset = 0f;

            // HeaderTextRowCentered moves yOffset down through the ref parameter.
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, App.Engine.ClubSettings.Name.ToUpper());
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, "VERKOOPLIJST MUNITIE EN SCHIJVEN DD: " + date.ToString("dd-MM-yyyy"));

            yOffset = yOffset + 20;

            yOffset = await GetAmmunition(page, yOffset, date);

            return page;
        }
        catch (Exception ex)
        {
            // If drawing fails, the returned PdfPage is a new one that is not in the document,
            // while the page already added stays in the document.
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "");
            }

            return new PdfPage();
        }
    }

    /// <summary>
    ///     Handles the <see cref="GetAmmunitionHeader" />.
    /// </summary>
    private float GetAmmunitionHeader(PdfPage page, float yOffset)
    {
        // Draws the bold, right-aligned "Munitie" label as a one-column grid and returns the
        // offset below it.
        PdfGrid grid = new PdfGrid();
        PdfGridStyle style = new()
        {
            CellPadding = new PdfPaddings(2, 2, 2, 2),
            Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
        };

        grid.Style = style;
        grid.Columns.Add(1);

        var row = grid.Rows.Add();

        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Right,
        };

        row.Cells[0].Value = "Munitie";
        row.Cells[0].StringFormat = format;

        var result = grid.Draw(page, new PointF(10, yOffset));
        var bounds = result.Bounds;
        return bounds.Height + yOffset;
    }

    /// <summary>
    ///     Handles the <see cref="GetNext" />.
    /// </summary>
    private float GetNext(PdfPage page, float yOffset)
    {
        PdfGrid grid = new PdfGrid();
        PdfGridStyle style = new()
        {
            CellPadding = new PdfPaddings(2, 2, 2, 2),
            Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
        };

        grid.Style = style;
        grid.Columns.Add(1);

        var row = grid.Rows.Add();

        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Right,
        };

        // A single space gives the row the height of one line of the 7-point bold font, which
        // serves as vertical spacing.
        row.Cells[0].Value = " ";
        row.Cells[0].StringFormat = format;

        var result = grid.Draw(page, new PointF(10, yOffset));
        var bounds = result.Bounds;
        return bounds.Height + yOffset;
    }
}
