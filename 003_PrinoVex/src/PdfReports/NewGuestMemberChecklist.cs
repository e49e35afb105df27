/*
 * Fills a packaged PDF form template with a member's surname and member ID, locks those fields,
 * draws the member's base64-encoded photo over an image button field's area on the first page, and
 * saves the result under the app's PDF folder. A second method builds a new A4 document holding
 * only a heading and saves it. Both report the output path and outcome through a PdfResult. They
 * log exceptions and return Success = false instead of throwing.
 */
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using PrinoVex.Core;
using PrinoVex.Models;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal class NewGuestMemberChecklist(ILogger<NewGuestMemberChecklist> logger)
    {
        private readonly ILogger<NewGuestMemberChecklist> _Log = logger;

        public async Task<PdfResult> GenerateFromForm(NewGuestMemberChecklistDataModel data)
        {
            var dataResult = new PdfResult();
            try
            {
                using Stream inputStream = await FileSystem.OpenAppPackageFileAsync("checklist_gastleden.pdf");

                PdfLoadedDocument ldoc = new(inputStream);

                // Only the first page is checked; if it is not a loaded page, nothing is filled or
                // saved, Success is false and FileFolderPath stays unset.
                if (ldoc.Pages[0] is PdfLoadedPage lpage)
                {
                    PdfLoadedForm form = ldoc.Form;

                    // Each field is filled only if it exists under this exact name with the
                    // expected field type; otherwise it is skipped silently.
                    if (form.Fields["Name"] is PdfLoadedTextBoxField Name)
                    {
                        Name.Text = data.Surname;
                        Name.ReadOnly = true;
                    }

                    if (form.Fields["MemberID"] is PdfLoadedTextBoxField MemberID)
                    {
                        var memberId = data.MemberID;
                        MemberID.Text = memberId.ToString();
                        MemberID.ReadOnly = true;
                    }

                    // The photo is drawn onto the page graphics at the button's bounds rather than
                    // set as the button's appearance, so it covers the field's rectangle.
                    if (form.Fields["portred_image"] is PdfLoadedButtonField portred_image)
                    {
                        AddMemberFoto(lpage, portred_image.Bounds, data.Member_foto);
                    }

                    // The surname is the only varying part of the name, so members sharing a
                    // surname write to the same file.
                    dataResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, $"checklist_nieuwe_gastleden_conform_avg_{data.Surname}.pdf");
                    // The delete is needed because OpenOrCreate does not truncate, so a shorter
                    // save would otherwise keep trailing bytes from the old file.
                    if (File.Exists(dataResult.FileFolderPath))
                        File.Delete(dataResult.FileFolderPath);

                    using FileStream WriteStream = File.Open(dataResult.FileFolderPath, FileMode.OpenOrCreate);

                    ldoc.Save(WriteStream);

                    ldoc.Close(true);

                    dataResult.Success = true;
                }
                else { dataResult.Success = false; }

                return dataResult;
            }catch(Exception ex)
            {
                // FileFolderPath may already hold a path here if the failure came after it was
                // set.
                _Log.LogError(ex, "");
                dataResult.Success = false;
                return dataResult;
            }
        }

        async Task<PdfResult> LoadDocument(NewGuestMemberChecklistDataModel data)
        {
            var dataResult = new PdfResult();
            PdfDocument doc = new PdfDocument();
            try
            {
                PdfSection section = doc.Sections.Add();

                section.PageSettings.Orientation = PdfPageOrientation.Portrait;
                section.PageSettings.Size = PdfPageSize.A4;

                var page1 = section.Pages.Add();

                PdfGraphics graphics = page1.Graphics;
                PdfFont headingFont = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                graphics.DrawString("Voorbeeld Sportvereniging", headingFont, PdfBrushes.Black, new PointF(272, 20));

                dataResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "NewGuestMembershipChecklist_" + data.Surname + ".pdf");

                // FileMode.Create truncates an existing file, so no separate delete is needed
                // here.
                using (FileStream WriteStream = File.Open(dataResult.FileFolderPath, FileMode.Create))
                {
                    doc.Save(WriteStream);
                }

                doc.Close(true);
                dataResult.Success = true;
            }catch(Exception ex)
            {
                _Log.LogError(ex, "");
                dataResult.Success = false;
            }

            return dataResult;
        }

        /// <summary>
        /// A null or non-base64 photo string throws inside the try; it is logged and the form is
        /// still saved without a photo.
        /// </summary>
        private async void AddMemberFoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
        {
            try
            {
                PdfGraphics graphics = page.Graphics;

                PdfBitmap? img = null;
                using (MemoryStream ms = new(Convert.FromBase64String(memberFoto)))
                {
                    img = new PdfBitmap(ms);
                }

                graphics.DrawImage(img, bound);
            }catch(Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }
    }
}
