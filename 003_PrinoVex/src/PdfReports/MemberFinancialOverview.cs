using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports;

internal class MemberFinancialOverview
{
    readonly ILogger<MemberFinancialOverview> _Log = App.Engine.LogFactory.CreateLogger<MemberFinancialOverview>();

    /// <summary>
    /// Generates a member financial overview PDF and returns a <see cref="PdfResult"/> containing the output path.
    /// </summary>
    /// <returns>
    /// A task that produces a <see cref="PdfResult"/> where <c>Success</c> indicates whether generation succeeded and <c>FileFolderPath</c> contains the saved PDF path.
    /// </returns>
    public async Task<PdfResult> GenerateFromForm()
    {
        var spreadsheetMembersList = await App.Engine.Database.GetAllMembers();
        List<ShooterDataModel> databaseMembersList = spreadsheetMembersList;
        PdfResult results = new PdfResult();
        PdfDocument doc = new PdfDocument();
        try
        {
            PdfSection section = doc.Sections.Add();
            section.PageSettings.Orientation = PdfPageOrientation.Landscape;
            section.PageSettings.Size = PdfPageSize.A4;
            // Add a page to the document.
            PdfPage page = section.Pages.Add();
            // PdfPageTemplateElement are to be placed across all pages and see in all pages
            // example if you need to add logo, brand information, Header document name, etc.
            RectangleF bounds = new RectangleF(0, 0, doc.Pages[0].GetClientSize().Width, 50);
            PdfPageTemplateElement headerTemplate = new PdfPageTemplateElement(bounds);
            #region Document Header
            float y = 0;
            PdfHelper hlp = new PdfHelper();
            hlp.HeaderTextRowCentered(page, ref y, "Rapportage Schietvereniging Voorbeeld");
            hlp.EmptyRow(page, ref y, 10);
            // The second empty row leaves vertical room for the logo drawn in the page header.
            hlp.EmptyRow(page, ref y, 10); // just to make sure the seal has room to fit.
            SizeF sizeDT = hlp.NormalTextRow(page, ref y, "DATUM:______________");
            float sizeY = y - 2;
            // The date is written on a copy of y, two points higher, so it sits on the underline
            // of "DATUM" without moving the main row position.
            hlp.PrintData(page, ref sizeY, DateTime.Now.ToString("dd-MM-yyyy"), (float)(sizeDT.Width - 67));
            // Continues on the same row as the date label, starting after its width; the returned
            // width is added to sizeDT but never read.
            sizeDT.Width += (hlp.PrintData(page, ref y, "Contributie overzicht leden", sizeDT.Width)).Width;
            // The header template is assigned before the logo is drawn into it; drawing into it
            // later still shows on the page because the document is only saved afterwards.
            doc.Template.Top = headerTemplate;

            #endregion
            #region Table - Shapes
            PdfGrid pdfGrid = new PdfGrid();
            List<object> data = new List<object>();
            foreach (var leden in databaseMembersList)
            {
                // Each record is converted only to build the full name and is disposed once its
                // row is copied into the anonymous object.
                var member = await PrinoVex.Models.MemberData.Convert(leden);
                int ledenNummer = leden.Lid_NR;
                object row1 = new
                {
                    Lid_ID = ledenNummer.ToString(),
                    Volledige_Naam = member.FullName,
                    Bank_Nummer = leden.Bank_NR,
                    Bedrag = leden.Contributie,
                    Telefoon_Prive = leden.Tel_Prive,
                    Mobiele_Telefoon_Prive = leden.Mobiel,
                };
                data.Add(row1);
                member.Dispose();
            }
            PdfGridStyle style = new PdfGridStyle();
            style.AllowHorizontalOverflow = true;
            pdfGrid.Style = style;
            //Assign data source.
            pdfGrid.DataSource = data;
            //Draw the data grid
            PointF gridPoint = new PointF(10, y + 30);
            pdfGrid.Draw(page, gridPoint);
            // The file name carries only the date, so a second report on the same day overwrites
            // the first through FileMode.Create.
            results.FileFolderPath = Path.Combine(Engine.GetPdfPath, "FeesFinancialReport_" + DateTime.Now.ToString("yyyyMMdd") + ".pdf");
            // Logo loading has its own try so a missing or unreadable package image is only logged
            // and the report is still saved without it.
            try
            {
                var st = Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");
                MemoryStream ms = new MemoryStream();
                (await st).CopyTo(ms);
                Syncfusion.Pdf.Graphics.PdfImage image1 = (PdfImage)new PdfBitmap(ms);
                headerTemplate.Graphics.DrawImage(image1, new PointF(bounds.Width - 80, 0), new SizeF(64, 48));
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Member financial overview report generation failed.");
            }
            using (FileStream docStream = File.Open(results.FileFolderPath, FileMode.Create))
            {
                //Save the document into stream.
                doc.Save(docStream);
            }
            #endregion
            // Success is set only after the file is written; any earlier exception leaves it
            // false.
            results.Success = true;
            page = null;
            headerTemplate = null;
            pdfGrid = null;
            data = null;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "");
            results.Success = false;
        }
        finally
        {
            // Closes the document in every case, including after a failed save.
            doc.Close(true);
        }
        return results;
    }
}
