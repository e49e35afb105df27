using PrinoVex.Converters;
using PrinoVex.Database.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using Syncfusion.Drawing;

namespace PrinoVex.PdfReports
{
    partial class SytarexReport
    {
        async Task PrintSytarexYear(float yOffSet, PdfPage pdfPage, int sytarexYear)
        {
            var sytarexSpecialities = await App.Engine.Database.Db.Table<SytarexTypes>().ToListAsync();
            foreach (var speciality in sytarexSpecialities)
            {
                var cards = await App.Engine.Database.GetCalibersForSytarexType(speciality.RowGuid, sytarexYear);
                foreach (var item in cards)
                {
                    PdfDocument doc = new PdfDocument();
                    var pg = doc.Pages.Add();
                    // The trial uses the same offset as the real draw so both end at the same
                    // position.
                    var reportEnd = await GenerateReportForSytarexType(pg, yOffSet, speciality, item, sytarexYear);
                    doc.Close();
                    var clientSize = pdfPage.GetClientSize();
                    var pageHeight = clientSize.Height;
                    // The trial render on a throwaway document measures where the report would end
                    // if drawn at the current offset; if that passes the client height, drawing
                    // restarts near the top at 25 on a new page.
                    if(reportEnd > pageHeight)
                    {
                        pdfPage = pdfPage.Section.Pages.Add();
                        yOffSet = 25;
                    }
                    yOffSet = await GenerateReportForSytarexType(pdfPage, yOffSet, speciality, item, sytarexYear);
                    // Adds a 10-point gap before the next report.
                    _PdfHelper.EmptyRow(pdfPage, ref yOffSet, 10);
                }                
            }            
        }
    }
}
