/*
 * Fills in and saves a per-member PDF checklist in two ways. GenerateFromForm loads a form
 * template packaged with the app, writes the surname and member ID into named text fields, draws a
 * Base64 photo over an image button field on the first page, and saves under the engine's PDF
 * folder. MaakNieuweLedenChecklist instead builds a blank one-page A4 document with one heading
 * line. Both return a PdfResult holding the output path and a success flag, and they log
 * exceptions rather than throw them.
 */
using PrinoVex.Core;
using PrinoVex.Enums;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

///================ NewMemberChecklist =================///
internal class NewMemberChecklist
{
    private readonly ILogger<NewMemberChecklist> _Log = App.Engine.LogFactory.CreateLogger<NewMemberChecklist>();

    /// <summary>
    /// Fields are looked up by name and type-checked, so a field that is absent or of another type
    /// is skipped without error.
    /// </summary>
    public async Task<PdfResult> GenerateFromForm(NewMemberChecklistDataModel data)
    {
        var pdfResult = new PdfResult();

        using Stream inputStream = await FileSystem.OpenAppPackageFileAsync("checklist_nieuwe_leden_conform_avg.pdf");
        {
            PdfLoadedDocument ldoc = new PdfLoadedDocument(inputStream);
            try
            {
                try
                {
                    PdfLoadedForm form = ldoc.Form;

                    if (form.Fields["Name"] is PdfLoadedTextBoxField tf1)
                    {
                        tf1.Text = data.Surname;
                        // Marking the filled field read-only stops the viewer from editing the
                        // value in the saved file.
                        tf1.ReadOnly = true;
                    }

                    if (form.Fields["MemberID"] is PdfLoadedTextBoxField tf5)
                    {
                        tf5.Text = data.MemberID.ToString();
                        tf5.ReadOnly = true;
                    }

                    // The photo is drawn onto the page graphics at the button's rectangle, so it
                    // becomes page content rather than the field's appearance.
                    if (form.Fields["portred_image"] is PdfLoadedButtonField imgFile && ldoc.Pages[0] is PdfLoadedPage page1)
                    {
                        AddMemberFoto(page1, imgFile.Bounds, data.Member_foto);
                    }

                    // The assignment inside the condition sets the output path, and the old file
                    // is deleted because OpenOrCreate does not truncate, so a shorter save would
                    // leave stale trailing bytes.
                    if (System.IO.File.Exists(pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "checklist_nieuwe_leden_conform_avg_" + data.Surname + ".pdf")))
                    {
                        System.IO.File.Delete(pdfResult.FileFolderPath);
                    }

                    using (FileStream fileStream = System.IO.File.Open(pdfResult.FileFolderPath, FileMode.OpenOrCreate))
                    {
                        ldoc.Save(fileStream);
                    }
                    pdfResult.Success = true;
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "");

                    pdfResult.Success = false;
                }
            }
            finally
            {
                // Closing with true releases the loaded document even when filling or saving
                // failed.
                ldoc.Close(true);
            }

            return pdfResult;
        }
    }

    public async Task<PdfResult> MaakNieuweLedenChecklist(NewMemberChecklistDataModel data)
    {
        var pdfResult = new PdfResult();
        PdfDocument doc = new PdfDocument();

        try
        {
            try
            {
                PdfSection sec1 = doc.Sections.Add();
                sec1.PageSettings.Orientation = PdfPageOrientation.Portrait;
                sec1.PageSettings.Size = PdfPageSize.A4;
                PdfPage page1 = sec1.Pages.Add();
                PdfGraphics g = page1.Graphics;
                PdfFont font1 = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                // The coordinates are in points from the page's top-left corner.
                g.DrawString("Noorderkwartier Schuttersgilde", font1, PdfBrushes.Black, new PointF(272, 20));

                pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "NewMembershipChecklist_" + data.Surname + ".pdf");

                // FileMode.Create truncates an existing file, so no delete is needed here.
                using (FileStream fileStream = System.IO.File.Open(pdfResult.FileFolderPath, FileMode.Create))
                {
                    doc.Save(fileStream);
                }
                pdfResult.Success = true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");

                pdfResult.Success = false;
            }

            // The result is returned inside the try, and the finally block still closes the
            // document afterwards.
            return pdfResult;
        }
        finally
        {
            doc.Close(true);
        }
    }

    private async void AddMemberFoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfBitmap? pdfFoto = null;
            // A string that is not valid Base64 throws here, and the catch logs it so the form is
            // saved without a photo.
            using (var memFile = new MemoryStream(Convert.FromBase64String(memberFoto)))
            {
                pdfFoto = new PdfBitmap(memFile);
            }

            PdfGraphics graphics = page.Graphics;
            graphics.DrawImage(pdfFoto, bound);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
        }
    }
}
