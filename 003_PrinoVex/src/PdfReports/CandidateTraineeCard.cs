/*
 * Produces a trainee membership card as a PDF in one of two ways: by filling a form template
 * shipped in the app package, or by drawing a new A5 landscape page from scratch. GenerateFromForm
 * writes the data model's values into named text fields, locks them, and draws the member photo
 * over a button field's area on the first page. GetAspirantLidPdf places fixed labels and values
 * at set coordinates, with the photo in a box on the left. Both save under Engine.GetPdfPath,
 * using the surname in the file name. Both report through PdfResult: the path, and whether the
 * save succeeded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    class CandidateTraineeCard
    {
        public static async Task<PdfResult> GenerateFromForm(CandidateTraineeCardDataModel data)
        {
            // Opening or parsing the template happens before the try block, so those failures
            // propagate to the caller instead of yielding a result with Success false.
            var result = new PdfResult();
            // Load the PDF template from the app package
            using var stream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("voorhang_aspirant_lid.pdf");

            // Load Syncfusion PDF document
            var loadedDocument = new PdfLoadedDocument(stream);
            try
            {
                // Access the loaded form
                PdfLoadedForm form = loadedDocument.Form;

                // Fill the form fields
                if (form.Fields["Naam"] is PdfLoadedTextBoxField nameField)
                {
                    nameField.Text = data.Surname;
                    // ReadOnly keeps viewers from editing the filled value.
                    nameField.ReadOnly = true;
                }

                if (form.Fields["Roepnaam"] is PdfLoadedTextBoxField firstNameField)
                {
                    firstNameField.Text = data.FirstName;
                    firstNameField.ReadOnly = true;
                }

                if (form.Fields["DOB"] is PdfLoadedTextBoxField dobField)
                {
                    dobField.Text = data.Dob;
                    dobField.ReadOnly = true;
                }

                if (form.Fields["date_of_issue"] is PdfLoadedTextBoxField dateOfIssueField)
                {
                    dateOfIssueField.Text = data.Date_of_membership;
                    dateOfIssueField.ReadOnly = true;
                }

                if (form.Fields["Membership_number"] is PdfLoadedTextBoxField memberCategoryField)
                {
                    memberCategoryField.Text = data.Membership_number;
                    memberCategoryField.ReadOnly = true;
                }

                // The button field supplies only a position and size; the photo is drawn onto the
                // page graphics at those bounds rather than set as the field's appearance.
                if (form.Fields["signature_af_image"] is PdfLoadedButtonField imageField)
                {
                    // The as cast gives null for any other page type, and the photo is then
                    // skipped.
                    PdfLoadedPage loadedPage = loadedDocument.Pages[0] as PdfLoadedPage;
                    if (loadedPage != null)
                    {
                        // AddMemberFoto is async void and not awaited, but its body contains no
                        // await, so it runs to completion before the file is saved.
                        AddMemberFoto(loadedPage, imageField.Bounds, data.Member_foto);
                    }

                }
                // For example, Surname "Jansen" gives voorhang_aspirant_lid_Jansen.pdf, so cards
                // for members sharing a surname overwrite each other.
                result.FileFolderPath = System.IO.Path.Combine(Engine.GetPdfPath, $"voorhang_aspirant_lid_{data.Surname}.pdf");
                // OpenOrCreate does not truncate an existing file, so deleting first stops a
                // shorter new PDF from keeping trailing bytes of the old one.
                if (File.Exists(result.FileFolderPath))
                {
                    File.Delete(result.FileFolderPath);
                }
                using FileStream fileStream = File.Open(result.FileFolderPath, FileMode.OpenOrCreate);
                loadedDocument.Save(fileStream);
                result.Success = true;
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, $"");
                result.Success = false;
            }
            finally
            {
                // Releases the loaded document after either a save or a failure.
                loadedDocument.Close(true);
            }
            return result;

        }
        /// <summary>
        /// Decodes the base64 photo to bytes, wraps them in a stream, builds a bitmap and draws it
        /// into bound. A null or malformed string, an unreadable image or a null page throws inside
        /// the try. The error is only logged, so the card is still saved, without the photo.
        /// </summary>
        static async void AddMemberFoto(PdfPage? page, RectangleF bound, string memberFoto)
        {
            try
            {
                PdfGraphics graphics = page.Graphics;
                PdfBitmap image = null;
                // Convert base64 string to byte array
                byte[] imageBytes = Convert.FromBase64String(memberFoto);
                // Convert byte array to MemoryStream
                using MemoryStream imageStream = new MemoryStream(imageBytes);
                image = new PdfBitmap(imageStream);
                // The rectangle overload scales the image to the bound's width and height.
                graphics.DrawImage(image, bound);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, $"");
            }
        }
        /// <summary>
        /// Same steps as the PdfPage overload; GenerateFromForm selects it because loadedPage is
        /// typed PdfLoadedPage.
        /// </summary>
        static async void AddMemberFoto(PdfLoadedPage? page, RectangleF bound, string memberFoto)
        {
            try
            {
                PdfGraphics graphics = page.Graphics;
                PdfBitmap image = null;
                // Convert base64 string to byte array
                byte[] imageBytes = Convert.FromBase64String(memberFoto);
                // Convert byte array to MemoryStream
                using MemoryStream imageStream = new MemoryStream(imageBytes);
                image = new PdfBitmap(imageStream);
                graphics.DrawImage(image, bound);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, $"");
            }
        }
        /// <summary>
        /// Lays out text in points. Labels sit at x=175 and values at x=350, in rows 30 apart from
        /// y=50 to y=140.
        /// </summary>
        public async Task<PdfResult> GetAspirantLidPdf(CandidateTraineeCardDataModel data)
        {
            PdfResult pdfResult = new PdfResult();

            PdfDocument document = new PdfDocument();
            try
            {
                PdfSection section = document.Sections.Add();
                section.PageSettings.Orientation = PdfPageOrientation.Landscape;
                section.PageSettings.Size = Syncfusion.Pdf.PdfPageSize.A5;
                PdfPage page = section.Pages.Add();
                PdfGraphics graphics = page.Graphics;

                PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                PdfFont boldFont = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold | PdfFontStyle.Underline);
                PdfFont italicFont = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold);
                // Draw the title and date at the top of the page
                graphics.DrawString("Kandidaat / Aspirant lid", boldFont, PdfBrushes.Black, new PointF(10, 10));
                // The date shares the title's line, at the same x as the value column.
                graphics.DrawString(data.Date_of_membership, italicFont, PdfBrushes.Black, new PointF(350, 10));
                // Draw the labels and the member details
                graphics.DrawString("Roepnaam: ", font, PdfBrushes.Black, new PointF(175, 50));
                graphics.DrawString("Naam: ", font, PdfBrushes.Black, new PointF(175, 80));
                graphics.DrawString("Geboortedatum:", font, PdfBrushes.Black, new PointF(175, 110));
                graphics.DrawString("Lidnummer:", font, PdfBrushes.Black, new PointF(175, 140));

                graphics.DrawString(data.FirstName, font, PdfBrushes.Black, new PointF(350, 50));
                graphics.DrawString(data.Surname, font, PdfBrushes.Black, new PointF(350, 80));
                graphics.DrawString(data.Dob, font, PdfBrushes.Black, new PointF(350, 110));
                graphics.DrawString(data.Membership_number, font, PdfBrushes.Black, new PointF(350, 140));
                // The box spans x 10–120 and y 50–190, so it stays left of the labels at x=175.
                RectangleF bound = new Syncfusion.Drawing.RectangleF();
                bound.Width = 110;
                bound.Height = 140;
                bound.X = 10;
                bound.Y = 50;

                // Passing a PdfPage selects the first overload. It finishes before the save, so
                // the photo is included.
                AddMemberFoto(page, bound, data.Member_foto);
                pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, $"TraineeMembershipCard_{data.Surname}.pdf");

                using FileStream fs = File.Open(pdfResult.FileFolderPath, FileMode.Create);
                document.Save(fs);

                pdfResult.Success = true;
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, $"");
                pdfResult.Success = false;
            }
            finally
            {
                document.Close(true);
            }
            return pdfResult;
        }
    }
}
