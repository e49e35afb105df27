/*
 * Produces member card PDFs in two ways. GenerateFromForm fills the text fields of a packaged PDF
 * form template, makes them read-only and places a photo over a button field.
 * CreateTraineeMemberShipcard draws a card from scratch on a blank landscape A4 page. Both write
 * the result under Engine.GetPdfPath with a name built from the surname, and report the path and
 * outcome in a PdfResult. They share the AddMemberFoto overloads, which decode an image and draw
 * it into a given rectangle, logging rather than throwing on failure.
 */
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Drawing;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;


namespace PrinoVex.PdfReports
{
    /// <summary>
    /// Holds no state beyond its logger, so one instance can serve several card generations.
    /// </summary>
    internal class MembershipCard
    {
        /// <summary>
        /// The logger comes from the application-wide factory on App.Engine, so that factory must
        /// exist before this class is constructed.
        /// </summary>
        private readonly ILogger<MembershipCard> _Log = App.Engine.LogFactory.CreateLogger<MembershipCard>();

        public async Task<PdfResult> GenerateFromForm(MembershipCardData data)
        {
            using Stream inputStream = await FileSystem.OpenAppPackageFileAsync("Lidmaatschapskaart.pdf");

            PdfResult returnModel = new();

            // The template's fields are reached through the form of the loaded document. Every
            // lookup below is by exact field name.
            PdfLoadedDocument loadedDocument = new PdfLoadedDocument(inputStream);
            PdfLoadedForm form = loadedDocument.Form;

            // === Vul text velden ===
            if (form.Fields["Dat Asp Lid"] is PdfLoadedTextBoxField datAspLid)
            {
                datAspLid.Text = data.Date_of_trainee_membership;
                // Setting ReadOnly after the text keeps the saved card from being edited in a PDF
                // viewer.
                datAspLid.ReadOnly = true;
            }

            if (form.Fields["Datum Lid"] is PdfLoadedTextBoxField datumLid)
            {
                datumLid.Text = data.Date_of_membership;
                datumLid.ReadOnly = true;
            }

            if (form.Fields["Bloedgroep"] is PdfLoadedTextBoxField bloedgroep)
            {
                bloedgroep.Text = data.Bloodtype;
                bloedgroep.ReadOnly = true;
            }

            if (form.Fields["Verlof nr"] is PdfLoadedTextBoxField verlofnr)
            {
                verlofnr.Text = data.PermitNumber;
                verlofnr.ReadOnly = true;
            }

            if (form.Fields["Datum van uitgifte"] is PdfLoadedTextBoxField datumVanUitgifte)
            {
                datumVanUitgifte.Text = data.Date_of_issue;
                datumVanUitgifte.ReadOnly = true;
            }

            if (form.Fields["Naam"] is PdfLoadedTextBoxField naam)
            {
                naam.Text = data.Surname;
                naam.ReadOnly = true;
            }

            if (form.Fields["Lid nr"] is PdfLoadedTextBoxField lidnr)
            {
                lidnr.Text = data.Membership_number;
                lidnr.ReadOnly = true;
            }

            if (form.Fields["KNSA nr"] is PdfLoadedTextBoxField kNSAnr)
            {
                kNSAnr.Text = data.KNSA_number;
                kNSAnr.ReadOnly = true;
            }

            if (form.Fields["Geb Dat"] is PdfLoadedTextBoxField gebDat)
            {
                gebDat.Text = data.Dob;
                gebDat.ReadOnly = true;
            }

            // The button field only supplies a position and size. The photo is drawn onto the
            // first page within those bounds, not into the field itself.
            if (form.Fields["signature_af_image"] is PdfLoadedButtonField signatureField)
            {
                if (loadedDocument.Pages[0] is PdfLoadedPage page)
                {
                    // Member_foto must be a Base64 string. A decoding or image error is logged
                    // inside AddMemberFoto and the card is saved without the photo.
                    AddMemberFoto(page, signatureField.Bounds, data.Member_foto);
                }
            }

            // The surname goes straight into the file name, so two members with the same surname
            // write to the same file.
            returnModel.FileFolderPath = Path.Combine(Engine.GetPdfPath, "Lidmaatschapskaart_" + data.Surname + ".pdf");
            // The old file is deleted first because FileMode.OpenOrCreate does not truncate. A
            // shorter new PDF written over a longer old one would otherwise keep the old trailing
            // bytes.
            if (File.Exists(returnModel.FileFolderPath))
            {
                File.Delete(returnModel.FileFolderPath);
            }

            using FileStream fileStreamOutput = File.Open(returnModel.FileFolderPath, FileMode.OpenOrCreate);

            // Only Save is guarded. A failure there is logged and returned as Success = false
            // instead of being thrown.
            try
            {
                loadedDocument.Save(fileStreamOutput);
                returnModel.Success = true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                returnModel.Success = false;
                return returnModel;
            }
            finally
            {
                // The finally block runs on both the success and the catch-return paths, so the
                // loaded document is always closed once Save has been attempted.
                loadedDocument.Close(true);
            }

            return returnModel;
        }

        public string[] GetMemberShipCardReminders()
        {
            // Returns one array entry per line of the cached reminders file. File.ReadAllLines
            // throws if the file does not exist.
            string[] returnlines = File.ReadAllLines(Path.Combine(Engine.GetCachePath, "MemberShipCardReminders.txt"));
            return returnlines;
        }

        public async Task<PdfResult> CreateTraineeMemberShipcard(MembershipCardData data)
        {
            PdfResult returnModel = new();
            PdfDocument pdfDocument = new PdfDocument();

            PdfSection section = pdfDocument.Sections.Add();
            section.PageSettings.Orientation = PdfPageOrientation.Landscape;
            section.PageSettings.Size = PdfPageSize.A4;
            // Zero margins put the page origin at the paper corner, so every coordinate below is
            // measured from the edge of the sheet.
            section.PageSettings.Margins = new PdfMargins { All = 0 };

            PdfPage page = section.Pages.Add();

            PdfGraphics graphics = page.Graphics;
            PdfFont regularFont = new PdfStandardFont(PdfFontFamily.Helvetica, 12);
            PdfFont boldFont = new PdfStandardFont(PdfFontFamily.Helvetica, 24, PdfFontStyle.Bold | PdfFontStyle.Underline);
            PdfFont subheaderFont = new PdfStandardFont(PdfFontFamily.Helvetica, 16, PdfFontStyle.Bold | PdfFontStyle.Underline);
            PdfSolidBrush black = new PdfSolidBrush(Color.Black);

            // Every layout number is multiplied by 3 to get page points. For example, the club
            // line at (34, 8) lands at (102, 24).
            int converter = 3;

            PdfPath rect = new PdfPath();
            // The same x value is used as both the left and top edge. The variable named width is
            // really the right edge's x coordinate.
            float x = 9 * converter;
            float y = 65 * converter;
            float width = 187 * converter;

            // The four lines trace the border through (27,27), (27,195), (561,195) and back to
            // (27,27).
            rect.AddLine(new PointF(x, x), new PointF(x, y));
            rect.AddLine(new PointF(x, y), new PointF(width, y));
            rect.AddLine(new PointF(width, y), new PointF(width, x));
            rect.AddLine(new PointF(width, x), new PointF(x, x));

            page.Graphics.DrawPath(PdfPens.Black, rect);

            graphics.DrawString("S.V. \"Zeewind\" Havenstad", regularFont, PdfBrushes.Black, new PointF(34 * converter, 8 * converter));
            // The club name from ClubSettings is upper-cased and drawn in the larger underlined
            // subheader font.
            graphics.DrawString(App.Engine.ClubSettings.Name.ToUpper(), subheaderFont, PdfBrushes.Black, new PointF(100 * converter, 7 * converter));

            graphics.DrawString("Dat.Asp.Lid: ", regularFont, PdfBrushes.Black, new PointF(96 * converter, 12 * converter));
            graphics.DrawString(data.Date_of_trainee_membership, regularFont, PdfBrushes.Black, new PointF(119 * converter, 12 * converter));
            graphics.DrawString("Datum Lid: ", regularFont, PdfBrushes.Black, new PointF(145 * converter, 12 * converter));
            graphics.DrawString(data.Date_of_membership, regularFont, PdfBrushes.Black, new PointF(164 * converter, 12 * converter));

            graphics.DrawString("Bloedgroep: ", regularFont, PdfBrushes.Black, new PointF(96 * converter, 19 * converter));
            graphics.DrawString(data.Bloodtype, regularFont, PdfBrushes.Black, new PointF(119 * converter, 19 * converter));
            graphics.DrawString("Verlof nr. ", regularFont, PdfBrushes.Black, new PointF(135 * converter, 19 * converter));
            graphics.DrawString(data.PermitNumber, regularFont, PdfBrushes.Black, new PointF(154 * converter, 19 * converter));
            graphics.DrawString("Datum van uitgifte: ", regularFont, PdfBrushes.Black, new PointF(96 * converter, 32 * converter));
            // The issue date is today's date in dd-MM-yyyy form. The Date_of_issue value from the
            // data is not used here.
            graphics.DrawString(DateTime.Now.ToString("dd-MM-yyyy"), regularFont, PdfBrushes.Black, new PointF(130 * converter, 32 * converter));
            graphics.DrawString("Handtekening leden Adm.: ", regularFont, PdfBrushes.Black, new PointF(96 * converter, 34 * converter));

            graphics.DrawString("Naam: ", regularFont, PdfBrushes.Black, new PointF(2 * converter, 33 * converter));
            graphics.DrawString("Lidnummer:", regularFont, PdfBrushes.Black, new PointF(2 * converter, 39 * converter));
            graphics.DrawString("KNSA nummer:", regularFont, PdfBrushes.Black, new PointF(2 * converter, 47 * converter));
            graphics.DrawString("Geboortedatum:", regularFont, PdfBrushes.Black, new PointF(2 * converter, 52 * converter));

            graphics.DrawString(data.Surname, regularFont, PdfBrushes.Black, new PointF(19 * converter, 33 * converter));
            graphics.DrawString(data.Membership_number, regularFont, PdfBrushes.Black, new PointF(19 * converter, 39 * converter));
            graphics.DrawString("TBD", regularFont, PdfBrushes.Black, new PointF(19 * converter, 47 * converter));
            graphics.DrawString(data.Dob, regularFont, PdfBrushes.Black, new PointF(19 * converter, 52 * converter));

            using Stream inputStream = await FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_logo.png");
            using MemoryStream memoryStream = new MemoryStream();
            // The packaged logo is copied into a MemoryStream so it can be passed to the
            // MemoryStream overload of AddMemberFoto.
            inputStream.CopyTo(memoryStream);

            // These width and height values are already in points and are not multiplied by the
            // converter. Only the position is scaled, giving the logo at (12, 12) and the photo at
            // (171, 33).
            AddMemberFoto(page, new RectangleF { Width = 110, Height = 130, X = 4 * converter, Y = 4 * converter }, memoryStream);
            AddMemberFoto(page, new RectangleF { Width = 135, Height = 175, X = 57 * converter, Y = 11 * converter }, data.Member_foto);

            returnModel.FileFolderPath = Path.Combine(Engine.GetPdfPath, "TraineeMembershipCard_" + data.Surname + ".pdf");

            using FileStream fileStreamOutput = File.Open(returnModel.FileFolderPath, FileMode.Create);

            try
            {
                pdfDocument.Save(fileStreamOutput);
                returnModel.Success = true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                returnModel.Success = false;
                return returnModel;
            }
            finally
            {
                pdfDocument.Close(true);
            }
            return returnModel;
        }

        /// <summary>
        /// Although marked async, none of the overloads contains an await. Each body runs to
        /// completion before returning to the caller, so the image is drawn before the document is
        /// saved.
        /// </summary>
        private async void AddMemberFoto(PdfPage page, RectangleF bound, string memberFoto)
        {
            try
            {
                PdfBitmap? inputImage = null;
                using MemoryStream stream = new MemoryStream(Convert.FromBase64String(memberFoto));
                inputImage = new PdfBitmap(stream);

                PdfGraphics? graphics = page.Graphics;
                // DrawImage scales the bitmap to fill the rectangle, so the source aspect ratio is
                // not preserved.
                graphics.DrawImage(inputImage, bound);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }

        /// <summary>
        /// Takes an already loaded stream, as used for the packaged logo. Any error from the stream
        /// or image is logged and swallowed like in the string overload.
        /// </summary>
        private async void AddMemberFoto(PdfPage page, RectangleF bound, MemoryStream memberFoto)
        {
            try
            {
                PdfBitmap? inputImage = null;
                inputImage = new PdfBitmap(memberFoto);

                PdfGraphics? graphics = page.Graphics;
                graphics.DrawImage(inputImage, bound);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }

        /// <summary>
        /// Same as the first overload but for a page of a loaded template. It is the version
        /// GenerateFromForm calls.
        /// </summary>
        private async void AddMemberFoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
        {
            try
            {
                PdfBitmap? inputImage = null;
                using MemoryStream stream = new MemoryStream(Convert.FromBase64String(memberFoto));
                inputImage = new PdfBitmap(stream);

                PdfGraphics graphics = page.Graphics;
                graphics.DrawImage(inputImage, bound);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }
    }
}
