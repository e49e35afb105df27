/*
 * Produces a trainee membership proof as a PDF from a TraineeMembershipCardDataModel, in one of
 * two ways. CreateTraineeMemberBookOldAsync draws fixed labels onto a blank landscape A5 page.
 * GenerateFromForm instead loads a bundled form template, fills its text fields, makes them
 * read-only and draws the member photo into the area of one button field through AddMemberFoto.
 * Both write to a file named after the surname under Engine.GetPdfPath and report through
 * PdfResult: Success plus the file path. Errors are logged, not thrown, and the logger is the only
 * state the methods share.
 */
using System.Diagnostics;
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

/// <summary>
/// Deze class maakt het bewijs van aspirant lidmaatschap.
/// De Pdf wordt apart geprint en in de Admin GCloud geupload.
/// </summary>
class TraineeMembershipCard
{
    /// <summary>
    /// Created once per instance from App.Engine.LogFactory; every catch below checks it for null
    /// and for Error being enabled before logging.
    /// </summary>
    private readonly ILogger<TraineeMembershipCard> _Log = App.Engine.LogFactory.CreateLogger<TraineeMembershipCard>();
    /// <summary>
    /// Draws the card from scratch and saves it as TraineeMembershipCard_&lt;Surname&gt;.pdf. It
    /// contains no await, so it runs to completion synchronously before the returned task is handed
    /// back.
    /// </summary>
    public async Task<PdfResult> CreateTraineeMemberBookOldAsync(TraineeMembershipCardDataModel data)
    {
        PdfResult result = new PdfResult();
        PdfDocument document = new PdfDocument();
        PdfSection section = document.Sections.Add();
        // Landscape A5 is about 595 points wide and 420 high; the fixed drawing coordinates below
        // are placed within that area.
        section.PageSettings.Orientation = PdfPageOrientation.Landscape;
        section.PageSettings.Size = PdfPageSize.A5;
        PdfPage page = section.Pages.Add();
        PdfGraphics graphic = page.Graphics;
        PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
        graphic.DrawString("Voorbeeld Schutterij", font, PdfBrushes.Black, new PointF(272, 20));
        graphic.DrawString("\"Anker\" Zeestad", font, PdfBrushes.Black, new PointF(340, 40));
        graphic.DrawString("BEWIJS VAN ASPIRANT LIDMAATSCHAP BRIVEVIO", font, PdfBrushes.Black, new PointF(0, 80));
        graphic.DrawString("Datum aspirant lid", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Naam", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Voornaam", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Geb. Datum en Geb. plaats", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Adres", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Postcode en Woonplaats", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Lidmaatschap nummer", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("KNSA Licentie Nr.", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Handtekening houder", font, PdfBrushes.Black, new PointF(0, 0));
        graphic.DrawString("Handtekening ledenadministratie", font, PdfBrushes.Black, new PointF(0, 0));

        // The surname goes straight into the file name, so "Jansen" gives
        // TraineeMembershipCard_Jansen.pdf and a null surname gives TraineeMembershipCard_.pdf.
        result.FileFolderPath = Path.Combine(Engine.GetPdfPath, "TraineeMembershipCard_" + data.Surname + ".pdf");
        using (FileStream fileStream = File.Open(result.FileFolderPath, FileMode.OpenOrCreate))
        {
            try
            {
                // Saving sits inside the try so a write failure yields Success = false instead of
                // an exception reaching the caller.
                document.Save(fileStream);
                result.Success = true;
            }
            catch (Exception ex)
            {
                if (_Log != null && _Log.IsEnabled(LogLevel.Error))
                    _Log.LogError(ex, "");
                result.Success = false;
            }
            finally
            {
                // Runs whether or not saving succeeded; passing true makes Close release the
                // document's resources completely.
                document.Close(true);
            }
        }
        return result;
    }

    /// <summary>
    /// Fills the bundled template BrivevioAspirantLidmaatschap.pdf with the trainee's data and photo
    /// and saves it under the PDF folder. Any failure returns Success = false instead of throwing.
    /// </summary>
    public async Task<PdfResult> GenerateFromForm(TraineeMembershipCardDataModel data)
    {
        PdfResult result = new PdfResult();
        PdfLoadedDocument? loadedDocument = null;

        try
        {
            using Stream inputStream = await FileSystem.OpenAppPackageFileAsync("BrivevioAspirantLidmaatschap.pdf");
            // The loaded document reads from inputStream, which stays open until the method ends
            // because of the using declaration above.
            loadedDocument = new PdfLoadedDocument(inputStream);
            PdfLoadedForm form = loadedDocument.Form;
            // Each field is looked up by name and cast with as; a field of a different type gives
            // null and is skipped. Every text field that is found gets its value and is then set
            // read-only, so the saved form shows the data but cannot be edited in a viewer.
            PdfLoadedTextBoxField? _datum_aspirant_lid = form.Fields["datum_aspirant_lid"] as PdfLoadedTextBoxField;
            if (_datum_aspirant_lid != null)
            {
                _datum_aspirant_lid.Text = data.Date_of_membership;
                _datum_aspirant_lid.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _naam = form.Fields["naam"] as PdfLoadedTextBoxField;
            if (_naam != null)
            {
                _naam.Text = data.Surname;
                _naam.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _voornaam = form.Fields["voornaam"] as PdfLoadedTextBoxField;
            if (_voornaam != null)
            {
                _voornaam.Text = data.Firstname;
                _voornaam.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _geb_datum_geb_plaats = form.Fields["geb_datum_geb_plaats"] as PdfLoadedTextBoxField;
            if (_geb_datum_geb_plaats != null)
            {
                _geb_datum_geb_plaats.Text = data.DobAndPlace;
                _geb_datum_geb_plaats.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _adres = form.Fields["adres"] as PdfLoadedTextBoxField;
            if (_adres != null)
            {
                _adres.Text = data.Adres;
                _adres.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _postcode_plaats = form.Fields["postcode_plaats"] as PdfLoadedTextBoxField;
            if (_postcode_plaats != null)
            {
                _postcode_plaats.Text = data.Zipcode_City;
                _postcode_plaats.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _lidmaatschap_nummer = form.Fields["lidmaatschap_nummer"] as PdfLoadedTextBoxField;
            if (_lidmaatschap_nummer != null)
            {
                _lidmaatschap_nummer.Text = data.Membership_number;
                _lidmaatschap_nummer.ReadOnly = true;
            }
            PdfLoadedTextBoxField? _knsa_licentie_nr = form.Fields["knsa_licentie_nr"] as PdfLoadedTextBoxField;
            if (_knsa_licentie_nr != null)
            {
                _knsa_licentie_nr.Text = data.KNSA_number;
                _knsa_licentie_nr.ReadOnly = true;
            }
            // This button field only supplies a rectangle: the photo is drawn on the first page
            // inside its Bounds, and Member_foto is assumed to be non-null.
            PdfLoadedButtonField? _signature_af_image = form.Fields["signature_af_image"] as PdfLoadedButtonField;
            if (_signature_af_image != null)
            {
                var page = loadedDocument.Pages[0] as PdfLoadedPage;
                if (page != null)
                {
                    AddMemberFoto(page, _signature_af_image!.Bounds, data.Member_foto!);
                }
            }

            // Uses a different file name pattern from the old method:
            // BrivevioAspirantLidmaatschap_<Surname>.pdf.
            result.FileFolderPath = Path.Combine(Engine.GetPdfPath, "BrivevioAspirantLidmaatschap_" + data.Surname + ".pdf");
            // FileMode.OpenOrCreate does not truncate an existing file. Deleting it first ensures
            // a shorter new PDF cannot leave trailing bytes of the old one behind.
            if (File.Exists(result.FileFolderPath))
            {
                File.Delete(result.FileFolderPath);
            }
            using (FileStream fileStream = File.Open(result.FileFolderPath, FileMode.OpenOrCreate))
            {
                loadedDocument.Save(fileStream);
                result.Success = true;
            }
        }
        catch (Exception ex)
        {
            Debugger.Break();
            if (_Log != null && _Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "");
            // Any failure, including a missing template or an unwritable path, reaches this point,
            // and the caller only sees Success = false.
            result.Success = false;
        }
        finally
        {
            // The null-conditional is needed because the template load can fail before
            // loadedDocument is assigned.
            loadedDocument?.Close(true);
        }

        return result;
    }

    /// <summary>
    /// Decodes the base64 photo into bytes, wraps them in a PdfBitmap and draws it scaled into
    /// bound. A bad base64 string or an unreadable image is logged here and swallowed, so the
    /// caller still saves the form, with that area left empty, and reports Success = true.
    /// </summary>
    private async void AddMemberFoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
    {
        var graphics = page.Graphics;
        PdfBitmap? bitmap = null;
        try
        {
            using MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(memberFoto));
            bitmap = new PdfBitmap(memoryStream);
            graphics.DrawImage(bitmap, bound);
        }
        catch (Exception ex)
        {
            if (_Log != null && _Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "");
        }
    }
}
