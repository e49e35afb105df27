/*
 * Produces the back side of a trainee membership card as a PDF in the app's PDF folder and returns
 * a PdfResult holding the output path and a success flag. One path builds a new landscape A4
 * document with a single placeholder text line. The other loads a PDF template packaged with the
 * app and saves it unchanged. Both name the output by the current four-digit year, so runs within
 * the same year write to the same file. Save errors are logged and reported through Success, and
 * the document is closed either way.
 */
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.IO;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    class TraineeMembershipCardBack
    {
        private readonly ILogger<TraineeMembershipCardBack> _Log = App.Engine.LogFactory.CreateLogger<TraineeMembershipCardBack>();
        /// <summary>
        /// Decodes a base64 photo into bytes, builds a PdfBitmap from them and draws it scaled into
        /// bound on the given page. Any failure is logged, and nothing is drawn.
        /// </summary>
        private async void SincronizeAndPaginate(
            PdfLoadedPage page,
            RectangleF bound,
            string memberFoto
            )
        {
            PdfGraphics graphics = page.Graphics;
            PdfBitmap image = null;
            try
            {
                // Convert.FromBase64String throws on null or malformed input, and the catch below
                // handles it.
                using (MemoryStream ms = new(Convert.FromBase64String(memberFoto)))
                {
                    image = new PdfBitmap(ms);
                }
                graphics.DrawImage(image, bound);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, string.Empty);
            }
        }
        /// <summary>
        /// Text is placed 272 points from the left and 20 points down on the landscape page.
        /// </summary>
        internal async Task<PdfResult> TraineeMembershipCardBackAsync()
        {
            PdfResult pdfResult = new();
            var document = new PdfDocument();
            var section = document.Sections.Add();
            section.PageSettings.Orientation = PdfPageOrientation.Landscape;
            section.PageSettings.Size = PdfPageSize.A4;
            var page = section.Pages.Add();
            PdfGraphics graphics = page.Graphics;
            // Declare the font
            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
            // Draw the text to the graphics
            graphics.DrawString("NOT DEFINED", font, PdfBrushes.Black, new PointF(272, 20));
            // The year comes from DateTime.Now formatted with "yyyy".
            pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "TraineeMembershipCardBack_" + DateTime.Now.ToString("yyyy") + ".pdf");

            using FileStream fileStream = File.Open(pdfResult.FileFolderPath, FileMode.OpenOrCreate);
            try
            {
                document.Save(fileStream);
                pdfResult.Success = true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, string.Empty);
                pdfResult.Success = false;
            }
            finally
            {
                // Close(true) frees the document's resources after the save attempt, whether or
                // not it succeeded.
                document.Close(true);
            }
            return pdfResult;
        }
        public async Task<PdfResult> GenerateFromForm()
        {
            PdfResult pdfResult = new();
            using System.IO.Stream inputStream = await FileSystem.OpenAppPackageFileAsync("BrivevioAspirantLidmaatschapAchterkant.pdf");

            Syncfusion.Pdf.Parsing.PdfLoadedDocument loadedDocument = new(inputStream);
            PdfLoadedForm formField = loadedDocument.Form;
            pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "BrivevioAspirantLidmaatschapBack_" + DateTime.Now.ToString("yyyy") + ".pdf");
            // Deleting first means the stream opened next starts empty, so no bytes from an older,
            // longer file remain after the new content.
            if (File.Exists(pdfResult.FileFolderPath)) { File.Delete(pdfResult.FileFolderPath); }
            using var fileStreamOutput = File.Open(pdfResult.FileFolderPath, FileMode.OpenOrCreate);
            try
            {
                loadedDocument.Save(fileStreamOutput);
                pdfResult.Success = true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, string.Empty);
                pdfResult.Success = false;
            }
            finally
            {
                loadedDocument.Close(true);
            }
            return pdfResult;
        }
    }
}
