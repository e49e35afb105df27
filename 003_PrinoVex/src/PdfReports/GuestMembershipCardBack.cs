/*
 * Produces the back of a guest membership card as PDF files in the engine's PDF folder. One public
 * method builds a new landscape A4 page carrying placeholder text. The other copies a PDF shipped
 * in the app package. Both return a PdfResult holding the output path, with Success set by whether
 * the save threw; save errors are logged instead of propagated. A private helper draws a
 * base64-encoded photo into a given rectangle of a loaded page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Graphics.Fonts;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

internal class GuestMembershipCardBack
{
    /// <summary>
    /// Decodes memberFoto from base64 into a bitmap and draws it stretched into bound; bad base64
    /// or image data is logged and swallowed, so the caller gets no error.
    /// </summary>
    private static async void CreateGuestMembershipCardBackAsync(PdfLoadedPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfGraphics graphics = page.Graphics;

            PdfBitmap imageBitmap;
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(memberFoto)))
            {
                imageBitmap = new PdfBitmap(stream);
            }

            // Draw image on the location of the rectangle
            graphics.DrawImage(imageBitmap, bound);
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "");
        }
    }

    /// <summary>
    /// Creates one landscape A4 page with the placeholder drawn at (272, 20) in 20-point Helvetica,
    /// then saves it.
    /// </summary>
    public static async Task<PdfResult> CreateGuestMembershipCardBackAsync()
    {
        PdfResult pdfResult = new PdfResult();

        PdfDocument document = new PdfDocument();

        PdfSection gerepectteerdSection = document.Sections.Add();
        gerepectteerdSection.PageSettings.Orientation = PdfPageOrientation.Landscape;
        gerepectteerdSection.PageSettings.Size = PdfPageSize.A4;
        PdfGraphics graphics = gerepectteerdSection.Pages.Add().Graphics;

        PdfFont normalFont = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
        graphics.DrawString("NOT DEFINED", normalFont, PdfBrushes.Black, new PointF(272, 20));

        // The four-digit current year in the name gives one file per year; calls within the same
        // year reuse the same path.
        pdfResult.FileFolderPath = Path.Combine(Core.Engine.GetPdfPath, "TraineeMembershipCardBack_" + DateTime.Now.ToString("yyyy") + ".pdf");
        using (FileStream stream = File.Open(pdfResult.FileFolderPath, FileMode.OpenOrCreate))
        {
            try
            {
                document.Save(stream);
                pdfResult.Success = true;
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, "");
                pdfResult.Success = false;
            }
        }

        // Runs whether or not Save threw, because the exception is caught inside the using block.
        document.Close(true);

        return pdfResult;
    }

    /// <summary>
    /// Loads the packaged PDF and saves an unchanged copy under a year-stamped name.
    /// </summary>
    public static async Task<PdfResult> GenerateFromForm()
    {
        PdfResult pdfResult = new PdfResult();

        using (Stream guestStream = await FileSystem.OpenAppPackageFileAsync("BrivevioGastLidmaatschapAchterkant.pdf"))
        {
            PdfLoadedDocument guestCardBackDocument = new PdfLoadedDocument(guestStream);

            _ = guestCardBackDocument.Form;

            pdfResult.FileFolderPath = Path.Combine(Core.Engine.GetPdfPath, "BrivevioGastLidmaatschapBack_" + DateTime.Now.ToString("yyyy") + ".pdf");

            // Deleting first makes OpenOrCreate start from an empty file, so no bytes of a longer
            // earlier copy remain after the new save.
            if (File.Exists(pdfResult.FileFolderPath))
            {
                File.Delete(pdfResult.FileFolderPath);
            }

            using (FileStream stream = File.Open(pdfResult.FileFolderPath, FileMode.OpenOrCreate))
            {
                try
                {
                    guestCardBackDocument.Save(stream);
                    pdfResult.Success = true;
                }
                catch (Exception ex)
                {
                    App.Engine.Logger.LogError(ex, "");
                    pdfResult.Success = false;
                }
            }

            // Closed while the package stream is still open, before the using block disposes it.
            guestCardBackDocument.Close(true);
        }

        return pdfResult;
    }
}
