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
    private CurrencyToDouble _c2d = new();

    /// <summary>
    ///     Handles the <see cref="MakePdf" />.
    /// </summary>
    internal async Task<PdfPage> MakePdf(PdfDocument document, DateTime date)
    {
        document.PageSettings.Orientation = PdfPageOrientation.Portrait;

        var page = document.Pages.Add();

        // Measures the first page, not the new one, so this assumes the document is empty on
        // entry; both then share the portrait settings set above.
        var clientSize = document.Pages[0].GetClientSize();
        var pageRect = new RectangleF(0, 0, clientSize.Width, 50);

        // A missing or unreadable logo is only logged, so the report is still built without it.
        try
        {
            var logoStream = await FileSystem.OpenAppPackageFileAsync("logo.png");
            var memoryStream = new MemoryStream();
            logoStream.CopyTo(memoryStream);
            PdfImage image = new PdfBitmap(memoryStream);
            // With client width 500, the logo is drawn at x = 420 and 64 wide, leaving 16 points
            // free at the right edge.
            page.Graphics.DrawImage(image, new PointF(pageRect.Width - 80, 0), new SizeF(64, 48));
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Gun cage sales report generation failed.");
        }

        try
        {
            var yOffset = 0f;

            // Each header row moves yOffset down by the height it used, so later content starts
            // below it.
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, App.Engine.ClubSettings.Name.ToUpper());
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, "VERKOOPLIJST MUNITIE EN SCHIJVEN DD: " + date.ToString("dd-MM-yyyy"));

            // Leaves a 20 point gap between the titles and the ammunition section.
            yOffset = yOffset + 20;

            yOffset = await GetAmmunition(page, yOffset, date);

            return page;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "");
            }

            // On failure the caller gets a fresh page that belongs to no document instead of an
            // exception.
            return new PdfPage();
        }
    }

    /// <summary>
    ///     Handles the <see cref="GetAmmunitionHeader" />.
    /// </summary>
    private float GetAmmunitionHeader(PdfPage page, float yOffset)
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

        row.Cells[0].Value = "Munitie";
        row.Cells[0].StringFormat = format;

        var result = grid.Draw(page, new PointF(10, yOffset));
        var bounds = result.Bounds;
        // Returns the new y position: the grid's drawn height added to where it started.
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

        // A single space gives the row text height, so it draws as a blank spacer row of the same
        // height as a header row.
        row.Cells[0].Value = " ";
        row.Cells[0].StringFormat = format;

        var result = grid.Draw(page, new PointF(10, yOffset));
        var bounds = result.Bounds;
        return bounds.Height + yOffset;
    }
}
