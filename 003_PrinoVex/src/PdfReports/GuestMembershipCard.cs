/*
 * Produces a guest membership card PDF for one member in one of two ways, and reports the saved
 * path and the outcome in a PdfResult. BuildAsync draws the card from scratch on an A5 landscape
 * page, laying out label and value rows through DrawRow, which moves a shared y offset down.
 * GenerateFromForm instead loads a packaged PDF form, fills its text fields by name, locks them
 * and draws the member photo over a button field's area through AddMemberFoto. Both save to a file
 * under Engine.GetPdfPath named after the surname, log any exception and return Success false
 * instead of throwing.
 */
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Tables;

namespace PrinoVex.PdfReports;

internal class GuestMembershipCard
{
    public async Task<PdfResult> BuildAsync(GuestMembershipCardDataModel data)
    {
        var result = new PdfResult();
        // The document is created before the try so the finally block can close it whether or not
        // building and saving succeed.
        var document = new PdfDocument();

        try
        {
            // === Pagina A5 liggend ===
            var page = document.Sections.Add();
            page.PageSettings.Orientation = PdfPageOrientation.Landscape;
            page.PageSettings.Size = PdfPageSize.A5;

            var g = page.Pages.Add().Graphics;

            var baseFont = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
            g.DrawString("Voorbeeld Sportclub", baseFont, PdfBrushes.Black,
                new Syncfusion.Drawing.PointF(272, 20));
            g.DrawString("\"Noord\" Voorbeeldstad", baseFont, PdfBrushes.Black,
                new Syncfusion.Drawing.PointF(340, 40));
            g.DrawString("BEWIJS VAN ASPIRANT LIDMAATSCHAP BRIVEVIO", baseFont, PdfBrushes.Black,
                new Syncfusion.Drawing.PointF(0, 80));

            // Each label is drawn on its own line below the header, with the member's value
            // to the right of the widest label.
            float y = 80 + baseFont.Height;
            // The label is measured with a trailing space, so every value starts one space-width
            // past the end of that label.
            float valueX = baseFont.MeasureString("Handtekening ledenadministratie ").Width;
            // Rows with a null value draw only their label and leave blank space on the card.
            DrawRow(g, baseFont, "Datum aspirant lid", null, valueX, ref y);
            DrawRow(g, baseFont, "Naam", data.Surname, valueX, ref y);
            DrawRow(g, baseFont, "Voornaam", data.Firstname, valueX, ref y);
            DrawRow(g, baseFont, "Geb. Datum en Geb. plaats", data.DobAndPlace, valueX, ref y);
            DrawRow(g, baseFont, "Adres", data.Adres, valueX, ref y);
            DrawRow(g, baseFont, "Postcode en Woonplaats", data.Zipcode_City, valueX, ref y);
            DrawRow(g, baseFont, "Lidmaatschap nummer", data.Membership_number, valueX, ref y);
            DrawRow(g, baseFont, "KNSA Licentie Nr.", data.KNSA_number, valueX, ref y);
            DrawRow(g, baseFont, "Handtekening houder", null, valueX, ref y);
            DrawRow(g, baseFont, "Handtekening ledenadministratie", null, valueX, ref y);

            result.FileFolderPath = Path.Combine(Engine.GetPdfPath, $"GuestMembershipCard_{data.Surname}.pdf");
            // FileMode.Create truncates any earlier card saved for the same surname.
            using (FileStream outputStream = File.Open(result.FileFolderPath, FileMode.Create))
            {
                document.Save(outputStream);
            }
            result.Success = true;
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "");
            result.Success = false;
        }
        finally
        {
            // Runs on both success and failure, so the document is always closed after the save
            // attempt.
            document.Close(true);
        }
        return result;
    }

    public async Task<PdfResult> GenerateFromForm(GuestMembershipCardDataModel data)
    {
        var result = new PdfResult();

        try
        {
            using Stream docFile = await FileSystem.OpenAppPackageFileAsync("BrivevioGastLidmaatschap.pdf");
            var doc = new PdfLoadedDocument(docFile);
            try
            {
                var form = doc.Form;
                // A field that is not a text box becomes null through the cast and is skipped.
                // Fields that are filled are made read-only so the saved copy can't be edited.
                var surname = form.Fields["naam"] as PdfLoadedTextBoxField;
                if (surname is not null)
                {
                    surname.Text = data.Surname;
                    surname.ReadOnly = true;
                }
                var firstname = form.Fields["voornaam"] as PdfLoadedTextBoxField;
                if (firstname is not null)
                {
                    firstname.Text = data.Firstname;
                    firstname.ReadOnly = true;
                }
                var dob = form.Fields["geb_datum_geb_plaats"] as PdfLoadedTextBoxField;
                if (dob is not null)
                {
                    dob.Text = data.DobAndPlace;
                    dob.ReadOnly = true;
                }
                var adres = form.Fields["adres"] as PdfLoadedTextBoxField;
                if (adres is not null)
                {
                    adres.Text = data.Adres;
                    adres.ReadOnly = true;
                }
                var PC_PL = form.Fields["postcode_plaats"] as PdfLoadedTextBoxField;
                if (PC_PL is not null)
                {
                    PC_PL.Text = data.Zipcode_City;
                    PC_PL.ReadOnly = true;
                }
                var MC = form.Fields["lidmaatschap_nummer"] as PdfLoadedTextBoxField;
                if (MC is not null)
                {
                    MC.Text = data.Membership_number;
                    MC.ReadOnly = true;
                }
                var KNSA = form.Fields["knsa_licentie_nr"] as PdfLoadedTextBoxField;
                if (KNSA is not null)
                {
                    KNSA.Text = data.KNSA_number;
                    KNSA.ReadOnly = true;
                }
                // The button field supplies only a rectangle. The photo is drawn on the first page
                // at that position.
                var signature = form.Fields["signature_af_image"] as PdfLoadedButtonField;

                if (signature is not null)
                {
                    PdfLoadedPage? page = doc.Pages[0] as PdfLoadedPage;
                    if (page is not null)
                        AddMemberFoto(page, signature.Bounds, data.Member_foto);
                }

                result.FileFolderPath = Path.Combine(Engine.GetPdfPath, "BrivevioGastLidmaatschap_" + data.Surname + ".pdf");
                // The old file is deleted because OpenOrCreate does not truncate. A shorter new
                // PDF would otherwise leave trailing bytes from the previous one.
                if (File.Exists(result.FileFolderPath))
                    File.Delete(result.FileFolderPath);
                using (FileStream outputStream = File.Open(result.FileFolderPath, FileMode.OpenOrCreate))
                {
                    doc.Save(outputStream);
                }
                result.Success = true;
            }
            finally
            {
                // Closes the loaded document even when saving throws. The exception then reaches
                // the outer catch.
                doc.Close(true);
            }
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "");
            result.Success = false;
        }
        return result;
    }

    /// <summary>
    /// Draws the label at x 0 and the value at valueX on the same baseline. It then advances y by
    /// one font height whether or not a value was drawn, so with font height h the rows fall at
    /// 80+h, 80+2h and so on.
    /// </summary>
    private static void DrawRow(PdfGraphics g, PdfFont font, string label, string? value, float valueX, ref float y)
    {
        g.DrawString(label, font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, y));
        if (!string.IsNullOrEmpty(value))
            g.DrawString(value, font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(valueX, y));
        y += font.Height;
    }

    /// <summary>
    /// Decodes the base64 photo into a bitmap and stretches it over the given rectangle. A null or
    /// malformed string is only logged, and the page is saved without a photo.
    /// </summary>
    private async void AddMemberFoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfGraphics g = page.Graphics;
            PdfBitmap? pdfImage = null;
            using (var ms = new MemoryStream(Convert.FromBase64String(memberFoto)))
            {
                pdfImage = new PdfBitmap(ms);
            }

            g.DrawImage(pdfImage, bound);
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "");
        }
    }

}
