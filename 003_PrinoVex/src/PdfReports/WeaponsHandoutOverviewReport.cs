/*
 * Builds one portrait PDF page that lists a day's weapon hand-outs in three sections: club weapons
 * handed out, weapons taken in by members, and maintenance. Report adds the page, sets six column
 * widths from the page's client width, draws a logo and two centred heading lines, then calls each
 * section's heading, column-title and row methods in turn. A vertical offset is passed through
 * these calls so each part starts below the one before. Each section method queries the database
 * for the date on its own, and all of them read the width fields, so Report must set those widths
 * first.
 */
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using PrinoVex.ViewModels;
using PrinoVex.Models;
using PrinoVex.Helpers;
using PrinoVex.Converters;
using WeaponsHistory = PrinoVex.Database.Models.WeaponsHandoutHistory;

namespace PrinoVex.PdfReports;

internal partial class WeaponsHandoutOverviewReport
{
    /// <summary>
    /// Resolved from the running application's services when the object is created. The
    /// null-forgiving operators only silence compiler warnings, so if there is no current
    /// application this line fails with a null reference.
    /// </summary>
    readonly ILogger<WeaponsHandoutOverviewReport> _Log = IPlatformApplication.Current!.Services.GetService<ILogger<WeaponsHandoutOverviewReport>>()!;

    PdfHelper _PdfHelper = new PdfHelper();
    CurrencyToDouble _c2d = new CurrencyToDouble();

    /// <summary>
    /// Widths of the six table columns. Report sets them for each page, and every column-title and
    /// row call of all three sections passes them to the helper by ref.
    /// </summary>
    private float _Lid_Nr_Width = 0;
    private float _Naam_Width = 0;
    private float _WapenOmschrijvingEnType_Width = 0;
    private float _Nummer_Width = 0;
    private float _DatumIn_Width = 0;
    private float _DatumUit_Width = 0;


    /// <summary>
    /// Adds one page to the document and fills it. If any step throws, the error is logged and null
    /// is returned, so callers must check for null before using the page.
    /// </summary>
    /// <summary>The day's hand-out overview on a new page of the document, as the end of day adds it.</summary>
    public Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date) => Report(document, date);

    /// <summary>
    /// Sections are drawn in a fixed order: handed out, taken in, maintenance. The y offset
    /// returned by each call is fed into the next. A section with no records for the date draws no
    /// heading, titles or rows and leaves the offset unchanged.
    /// </summary>
    public async Task<PdfPage> Report(PdfDocument document, DateTime date)
    {
        try
        {
            // Set on the document's page settings before the page is added, so the new page is
            // created in portrait.
            document.PageSettings.Orientation = PdfPageOrientation.Portrait;

            PdfPage page = document.Pages.Add();

            // The first five columns take fixed fractions of the client width, and the last column
            // takes what is left minus a 10-unit margin. For example, with a width of 500 the
            // columns are 50, 100, 150, 75 and 62.5, and the last is 500 − (437.5 + 10) = 52.5.
            _Lid_Nr_Width = page.GetClientSize().Width * .10f;
            _Naam_Width = page.GetClientSize().Width * .20f;
            _WapenOmschrijvingEnType_Width = page.GetClientSize().Width * .30f;
            _Nummer_Width = page.GetClientSize().Width * .15f;
            _DatumIn_Width = page.GetClientSize().Width * .125f;
            _DatumUit_Width = page.GetClientSize().Width - (_Lid_Nr_Width + _Naam_Width + _WapenOmschrijvingEnType_Width + _Nummer_Width + _DatumIn_Width + 10);

            // The logo box is 50 units high at the top of the page and spans the client width of
            // the document's first page.
            RectangleF rect = new RectangleF(0, 0, document.Pages[0].GetClientSize().Width, 50);

            // A failure to load or draw the logo is caught here on its own, so the report is still
            // built, just without the logo.
            try
            {
                using Stream stream = await FileSystem.OpenAppPackageFileAsync("logo.png");
                using MemoryStream memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                PdfImage image = PdfImage.FromStream(memoryStream);
                page.Graphics.DrawImage(image, rect);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Unable to load the image for the PDF report header.");
            }

            float yOffset = 0;

            yOffset = 0;

            // The club name is drawn in upper case, then the title with the date as
            // day-month-year. Each call moves yOffset down through its ref parameter.
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, App.Engine.ClubSettings.Name.ToUpper());
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"Wapenuitgiftelijst DD: {date.ToString("dd-MM-yyyy")}");

            // Leaves a 40-unit gap between the page title and the first section.
            yOffset = yOffset + 40;

            yOffset = await GetWeaponsHistoryHeader1(page, yOffset, date);
            yOffset = await GetWeaponsHistoryHeader2(page, yOffset, date);
            yOffset = await GetWeaponsHistory(page, yOffset, date);
            // This 10-unit spacer is added even when the section above drew nothing.
            _PdfHelper.EmptyRow(page, ref yOffset, 10);

            yOffset = await GetWeaponsHistoryHeader1_CheckedOut(page, yOffset, date);
            yOffset = await GetWeaponsHistoryHeader2_CheckedOut(page, yOffset, date);
            yOffset = await GetWeaponsHistory_CheckedOut(page, yOffset, date);
            _PdfHelper.EmptyRow(page, ref yOffset, 10);

            yOffset = await GetWeaponsHistoryHeader1_Maintenance(page, yOffset, date);
            yOffset = await GetWeaponsHistory_Maintenance(page, yOffset, date);

            return page;
        }
        catch (Exception ex)
        {
            // Any failure while building the page is logged with an empty message, and execution
            // falls through to return null.
            _Log.LogError(ex, "");
        }

        return null!;
    }


    /// <summary>
    /// Runs its own query for the date and draws the section heading only when that query returns
    /// at least one record.
    /// </summary>
    private async Task<float> GetWeaponsHistoryHeader1(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview(date);

        if (summary.Count() > 0)
        {
            // The helper advances yOffset through the ref parameter and also returns a value,
            // which is assigned back to yOffset.
            yOffset = _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"Wapens van de vereniging");
        }

        return yOffset;
    }

    private async Task<float> GetWeaponsHistoryHeader1_Maintenance(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview_Maintenance(date);

        if (summary.Count() > 0)
        {
            yOffset = _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"Onderhoud");
        }

        return yOffset;
    }

    private async Task<float> GetWeaponsHistoryHeader1_CheckedOut(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview_CheckedOut(date);

        if (summary.Count() > 0)
        {
            yOffset = _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"Door leden ingenomen");
        }

        return yOffset;
    }

    /// <summary>
    /// Repeats the query the heading used and draws one bold title for each column. Each call
    /// passes that column's width by ref and the same yOffset.
    /// </summary>
    private async Task<float> GetWeaponsHistoryHeader2(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview(date);

        if (summary.Count() > 0)
        {
            _PdfHelper.BoldTextRow(page, ref yOffset, "Lid nr.", ref _Lid_Nr_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Naam lid", ref _Naam_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Wapen", ref _WapenOmschrijvingEnType_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Nummer", ref _Nummer_Width);
            // The title "Datum uit" goes in the column sized by _DatumIn_Width, and "Tot" in the
            // one sized by _DatumUit_Width. At the matching row calls, DatumUit and DatumIn fill
            // those same columns in that order.
            _PdfHelper.BoldTextRow(page, ref yOffset, "Datum uit", ref _DatumIn_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Tot", ref _DatumUit_Width);
        }

        return yOffset;
    }

    private async Task<float> GetWeaponsHistoryHeader2_CheckedOut(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview_CheckedOut(date);

        if (summary.Count() > 0)
        {
            _PdfHelper.BoldTextRow(page, ref yOffset, "Lid nr.", ref _Lid_Nr_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Naam lid", ref _Naam_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Wapen", ref _WapenOmschrijvingEnType_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Nummer", ref _Nummer_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Datum in", ref _DatumIn_Width);
            _PdfHelper.BoldTextRow(page, ref yOffset, "Tot", ref _DatumUit_Width);
        }

        return yOffset;
    }

    /// <summary>
    /// Writes six cells for each record, in the order the query returns them. The cells use the
    /// same width fields as the column titles, so values line up under their headings.
    /// </summary>
    private async Task<float> GetWeaponsHistory(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview(date);

        foreach (var group in summary)
        {
            _PdfHelper.RegularTextRow(page, ref yOffset, group.LidNr, ref _Lid_Nr_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Naam, ref _Naam_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.WapenOmschrijvingEnType, ref _WapenOmschrijvingEnType_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Nummer, ref _Nummer_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumUit, ref _DatumIn_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumIn, ref _DatumUit_Width);
        }

        return yOffset;
    }

    /// <summary>
    /// Same six-cell layout as the hand-out rows, filled from the taken-in query for the date.
    /// </summary>
    private async Task<float> GetWeaponsHistory_CheckedOut(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview_CheckedOut(date);

        foreach (var group in summary)
        {
            _PdfHelper.RegularTextRow(page, ref yOffset, group.LidNr, ref _Lid_Nr_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Naam, ref _Naam_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.WapenOmschrijvingEnType, ref _WapenOmschrijvingEnType_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Nummer, ref _Nummer_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumUit, ref _DatumIn_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumIn, ref _DatumUit_Width);
        }

        return yOffset;
    }

    /// <summary>
    /// Same six-cell layout again. The maintenance section has a heading but no column-title row,
    /// so these rows follow the heading directly.
    /// </summary>
    private async Task<float> GetWeaponsHistory_Maintenance(PdfPage page, float yOffset, DateTime date)
    {
        var summary = await App.Database.Connection.Table<WeaponsHistory>().GetWeapensHandoutOverview_Maintenance(date);

        foreach (var group in summary)
        {
            _PdfHelper.RegularTextRow(page, ref yOffset, group.LidNr, ref _Lid_Nr_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Naam, ref _Naam_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.WapenOmschrijvingEnType, ref _WapenOmschrijvingEnType_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.Nummer, ref _Nummer_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumUit, ref _DatumIn_Width);
            _PdfHelper.RegularTextRow(page, ref yOffset, group.DatumIn, ref _DatumUit_Width);
        }

        return yOffset;
    }
}
