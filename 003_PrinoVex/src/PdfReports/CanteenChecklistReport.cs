/*
 * Builds a one-page canteen cleaning checklist PDF in a Syncfusion document: logo, centred club
 * and form headers, the date and the logged-on seller's short name, nine fixed checklist lines,
 * and a signature block near the bottom. GenerateFromForm drives the whole layout by passing a
 * running vertical offset through each section. CanteenCheckList prints the items through
 * AddChecklistItem, which collects a marker position per item, and then DrawCheckbox draws the
 * markers. Failures are logged rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;
using PrinoVex.Converters;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Syncfusion.Pdf.Parsing;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports;

internal class CanteenChecklistReport
{
    private readonly Microsoft.Extensions.Logging.ILogger<CanteenChecklistReport> _Log = App.Logger.CreateLogger<CanteenChecklistReport>();
    private PdfHelper _PdfHelper = new();
    private CurrencyToDouble _c2d = new CurrencyToDouble();

    float _Lid_Nr_Width;
    float _Naam_Width;
    float _WapenOmschrijvingEnType_Width;
    float _Nummer_Width;
    float _DatumIn_Width;
    float _DatumUit_Width;

    /// <summary>
    /// Prints the nine items in order and returns the offset below the last one. ElementAtOrDefault
    /// means a short or empty checkedItems list counts the missing items as unchecked (false).
    /// </summary>
    async Task<float> CanteenCheckList(PdfPage page, float yOffset, DateTime date, List<bool> checkedItems)
    {

        List<CheckBoxCanteenDetails> checkboxStates = [];
            AddChecklistItem(page, ref yOffset, date, "1. Koffiezetapparaat schoongemaakt", checkboxStates, checkedItems.ElementAtOrDefault(0));
            AddChecklistItem(page, ref yOffset, date, "2. Prullenbak geleegd", checkboxStates, checkedItems.ElementAtOrDefault(1));
            AddChecklistItem(page, ref yOffset, date, "3. WC's schoongemaakt", checkboxStates, checkedItems.ElementAtOrDefault(2));
            AddChecklistItem(page, ref yOffset, date, "4. Handdoekjes gewisseld (WC en Keuken)", checkboxStates, checkedItems.ElementAtOrDefault(3));
            AddChecklistItem(page, ref yOffset, date, "5. Stofzuigen", checkboxStates, checkedItems.ElementAtOrDefault(4));
            AddChecklistItem(page, ref yOffset, date, "6. Keuken schoongemaakt", checkboxStates, checkedItems.ElementAtOrDefault(5));
            AddChecklistItem(page, ref yOffset, date, "7. Vaatwasser aangezet", checkboxStates, checkedItems.ElementAtOrDefault(6));
            AddChecklistItem(page, ref yOffset, date, "8. Tosti-ijzer schoongemaakt", checkboxStates, checkedItems.ElementAtOrDefault(7));
            AddChecklistItem(page, ref yOffset, date, "9. Airfryer schoongemaakt", checkboxStates, checkedItems.ElementAtOrDefault(8));

            DrawCheckbox(page, checkboxStates, 10);

        return yOffset;
    }

    /// <summary>
    /// Prints one item and records where its marker goes. Position is used as a point, not a size:
    /// Width holds the x coordinate and Height holds the y coordinate.
    /// </summary>
    private SizeF AddChecklistItem(PdfPage page, ref float yOffset, DateTime datum, string itemText, List<CheckBoxCanteenDetails> checkboxStates, bool check)
    {
        Syncfusion.Drawing.SizeF checkboxSize = _PdfHelper.PrintData(page, ref yOffset, itemText, 10, bold: true, underline: true);
        yOffset += 10;
        // De breedte is nu bepaalt door de lengte van de naam van de
        // langste categorie.
        checkboxSize.Width += 20;
        // This is the y of the marker: it undoes the 10-point gap and sits 5 points above wherever
        // PrintData left the offset, so 112 becomes 122 and then 107.
        checkboxSize.Height = yOffset - 10 - 5;

        // Every stored entry is kept at the largest x seen so far, so the first entry always holds
        // the current maximum. For widths 120, 150 and 100, the stored x values become 120, then
        // 150 and 150, then 150 for all three.
        if (checkboxStates.Count > 0)
        {
            SizeF firstPosition = checkboxStates.First().Position;
            if (firstPosition.Width >= checkboxSize.Width)
            {
                checkboxSize.Width = firstPosition.Width;
            }
            else
            {
                for (int i = 0; i < checkboxStates.Count; i++)
                {
                    CheckBoxCanteenDetails checkboxState = checkboxStates[i];
                    SizeF position = checkboxState.Position;
                    // SizeF is a value type, so the changed copy has to be assigned back to
                    // Position and to the list slot, or the update is lost.
                    position.Width = checkboxSize.Width;
                    checkboxState.Position = position;
                    checkboxStates[i] = checkboxState;
                }
            }
        }

        checkboxStates.Add(new CheckBoxCanteenDetails { Checked = check, Position = checkboxSize });

        return checkboxSize;
    }

    private void DrawCheckbox(PdfPage page, List<CheckBoxCanteenDetails> checkboxStates, float checkBoxSize)
    {
        PdfPen pen = new PdfPen(Syncfusion.Drawing.Color.Black, 1);
        PointF checkCenter = new PointF(0, 0);
        SizeF checkBounds = new SizeF(0, 0);
        PointF checkTextCenter = new PointF(0, 0);
        foreach (CheckBoxCanteenDetails checkboxState in checkboxStates)
        {
            checkCenter = new PointF(checkboxState.Position.Width, checkboxState.Position.Height);
            checkBounds = checkboxState.Position;
            checkTextCenter = new PointF(checkCenter.X - 14, checkCenter.Y);
            checkBounds.Width = page.GetClientSize().Width - 100;
            if (!checkboxState.Checked)
            {
                page.Graphics.DrawLine(pen, checkCenter, new PointF(checkCenter.X - 14, checkCenter.Y));
            }
        }
    }

    async Task<float> Signature(PdfPage page, float yOffset, DateTime date)
    {
        PdfHelper.DrawHeader(page, "Paraaf Verkoper van Dienst", page.GetClientSize().Width - 250, ref yOffset);
        yOffset += 40;
        PdfHelper.DrawHeader(page, "__________________________", page.GetClientSize().Width - 250, ref yOffset);
        return yOffset;
    }

    public async Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date, List<bool> checkedItems)
    {
        try
        {
            document.PageSettings.Orientation = PdfPageOrientation.Portrait;
            PdfPage page = document.Pages.Add();
            // Column widths are fractions of the client width, and the last column takes the rest
            // minus 10 points. With a width of 500, the first five add up to 437.5, leaving 52.5.
            _Lid_Nr_Width = page.GetClientSize().Width * 0.1f;
            _Naam_Width = page.GetClientSize().Width * 0.2f;
            _WapenOmschrijvingEnType_Width = page.GetClientSize().Width * 0.3f;
            _Nummer_Width = page.GetClientSize().Width * 0.15f;
            _DatumIn_Width = page.GetClientSize().Width * 0.125f;
            _DatumUit_Width = page.GetClientSize().Width - (_Lid_Nr_Width + _Naam_Width + _WapenOmschrijvingEnType_Width + _Nummer_Width + _DatumIn_Width + 10);
            RectangleF bounds = new(0, 0, document.Pages[0].GetClientSize().Width, 50);

            try
            {
                // The logo is optional: any error while loading or drawing it is logged and the
                // page is built without it.
                Stream imageStream = await FileSystem.Current.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");
                MemoryStream memStream = new();
                imageStream.CopyTo(memStream);
                PdfImage image = new PdfBitmap(memStream);
                // Draws the logo at 64×48 points, 80 points in from the right edge of the first
                // page, which leaves a 16-point margin.
                page.Graphics.DrawImage(image, new PointF(bounds.Width - 80, 0), new SizeF(64, 48));
            }
            catch (Exception e)
            {
                _Log.LogError(e, "Canteen checklist creationg fialed");
            }

            float yOffset = 0;
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"{App.Engine.ClubSettings.Name.ToUpper()}");
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, "Kantineformulier");
            yOffset += 40;
            // The month abbreviation in the "yyyy MMM dd" format follows the current culture.
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"Datum: {date.ToString("yyyy MMM dd")}\t " +
                $"Verkooper/ster: {App.Engine.LoggedOnUser.ShortName}");
            yOffset += 20;
            yOffset = await CanteenCheckList(page, yOffset, date, checkedItems);
            // The signature is pinned 100 points above the bottom of the client area, whatever
            // offset the checklist returned.
            yOffset = await Signature(page, page.GetClientSize().Height - 100, date);

            return page;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "");
            }
        }

        // If anything fails, a new page that was never added to the document is returned instead
        // of throwing.
        return new PdfPage();
    }
}
