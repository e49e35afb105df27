/*
 * Builds a one-page A4 PDF recording the return of a loaned weapon and saves it to disk. A shared
 * header and footer are drawn first. Then come three headed blocks, in order: the person who took
 * the weapon in, the weapon, and the member. Each block is drawn by a PdfHelper method that
 * receives the current vertical offset and returns the next free one, so the blocks stack down the
 * page. The file is saved, reopened to compress its images, and saved again in place; only then is
 * the result marked successful.
 */
using PrinoVex.Common;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System.IO;

namespace PrinoVex.PdfReports
{
    internal class LoanWeaponHandIn
    {

        /// <summary>
        /// The logger comes from the application engine's log factory when the instance is created.
        /// </summary>
        private readonly ILogger<LoanWeaponHandIn> _Log = App.Engine.LogFactory.CreateLogger<LoanWeaponHandIn>();


        private PdfHelper _PdfHelper = new();

        /// <summary>
        /// Draws the header through the static helper, which advances yOffSet by reference. It then
        /// draws the footer and returns the offset where body content may begin.
        /// </summary>
        private async Task<float> CreateFrontPage(PdfDocument pdfDocument, float yOffSet, PdfSection pdfSection)
        {
            PdfFont fontTitlebold = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Underline);
            PdfFont fontTitle = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Regular);
            PdfFont fontSubtitle = new PdfStandardFont(PdfFontFamily.Helvetica, 20);

            PdfHelper.PrintContributionHeader(pdfDocument, pdfSection, ref yOffSet);
            yOffSet = await _PdfHelper.PrintFooter(pdfDocument, yOffSet);

            return yOffSet;
        }

        /// <summary>
        /// weaponsManager is printed under the "taken in by" heading, and memberdata under the
        /// member heading; both go through the same SignatureMemberDetails helper.
        /// </summary>
        public async Task<PdfResult> Generate(WeaponsModel weapon, MemberData weaponsManager, MemberData memberdata)
        {
            var PdfResult = new PdfResult();
            using (PdfDocument pdfDocument = new PdfDocument())
            {
                // Fast compression is used while building; images are compressed later, in the
                // reload pass.
                pdfDocument.Compression = PdfCompressionLevel.BestSpeed;
                try
                {
                    PdfSection pdfSection;
                    PdfPage pdfPage;
                    PdfGraphics pdfGraphics;
                    PdfFont fontNormalbold;

                    // The top margin is zero, so y offsets count from the top edge of the
                    // printable area; the page starts at yOffSet 0.
                    pdfDocument.PageSettings.Margins.Top = 0f;
                    pdfDocument.PageSettings.Margins.Left = (float)20f;
                    pdfDocument.PageSettings.Margins.Right = (float)20f;
                    pdfDocument.PageSettings.Margins.Bottom = 0f;
                    pdfSection = pdfDocument.Sections.Add();
                    pdfSection.PageSettings.Orientation = PdfPageOrientation.Portrait;
                    pdfSection.PageSettings.Size = PdfPageSize.A4;

                    // Only this one page is created, and every block below is drawn on its
                    // graphics.
                    pdfPage = pdfSection.Pages.Add();
                    pdfGraphics = pdfPage.Graphics;
                    float yOffSet = 0f;

                    yOffSet = await CreateFrontPage(pdfDocument, yOffSet, pdfSection);

                    PdfFont fontNormal = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                    fontNormalbold = new PdfStandardFont(PdfFontFamily.Helvetica, 20, PdfFontStyle.Bold | PdfFontStyle.Underline);
                    pdfGraphics.DrawString("Wapen retour. Ingenomen door:", fontNormalbold, PdfBrushes.Black, new Syncfusion.Drawing.PointF(10, yOffSet));
                    // Each 20-point heading is followed by a 30-point step, so a heading drawn at
                    // y=100 puts its block at y=130.
                    yOffSet += 30;
                    yOffSet = await _PdfHelper.SignatureMemberDetails(pdfDocument, yOffSet, pdfSection, pdfPage, weaponsManager);

                    // Add Weapon Details
                    pdfGraphics.DrawString("Wapendetails:", fontNormalbold, PdfBrushes.Black, new Syncfusion.Drawing.PointF(10, yOffSet));
                    yOffSet += 30;
                    yOffSet = await _PdfHelper.WeaponDetails(pdfDocument, yOffSet, pdfSection, pdfPage, weapon);

                    // Add member details
                    pdfGraphics.DrawString("Lid details:", fontNormalbold, PdfBrushes.Black, new Syncfusion.Drawing.PointF(10, yOffSet));
                    yOffSet += 30;
                    yOffSet = await _PdfHelper.SignatureMemberDetails(pdfDocument, yOffSet, pdfSection, pdfPage, memberdata);

                    //save the document.
                    PdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "WeaponsLoanHandIn_" + weapon.WeaponClubNumber.ToString() + "_" + DateTime.Now.ToString("yyMMddHHmmss") + ".pdf");
                    // The write stream is disposed before the reload below opens the same path.
                    using (FileStream pdfStreamDocumentInvoice = File.Open(PdfResult.FileFolderPath, FileMode.OpenOrCreate))
                    {
                        pdfDocument.Save(pdfStreamDocumentInvoice);
                    }

                    // Recompress
                    using (PdfLoadedDocument loadedDocument = new PdfLoadedDocument(PdfResult.FileFolderPath))
                    {
                        PdfCompressionOptions compressionOptions = new PdfCompressionOptions();
                        compressionOptions.CompressImages = true;
                        loadedDocument.Compress(compressionOptions);
                        loadedDocument.Save();
                        loadedDocument.Close();
                    }

                    PdfResult.Success = true;

                    pdfSection = null;
                    pdfPage = null;
                    pdfGraphics = null;
                    fontNormalbold = null;
                }
                catch (Exception ex)
                {
                    // Any failure in drawing, saving or compressing ends up here, so the result is
                    // returned without Success set to true.
                    _Log.LogError(ex, "Error generating SYTAREX report PDF");
                }
            }

            return PdfResult;
        }
    }
}
