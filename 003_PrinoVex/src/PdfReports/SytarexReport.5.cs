/*
 * Appends result grids for one year to a PDF section, grouped by type. GenerateReport walks every
 * type, starts a new page for each, and fetches that type's cards for the year. For each card,
 * GenerateReportForSytarexType loads the results, resolves each shooter's member data and caliber,
 * builds a SytarexRow per result and draws the rows as a paginating grid at the running vertical
 * offset. The returned grid bottom becomes the offset for the next card, so cards of one type
 * stack down the page and flow onto added pages.
 */
using PrinoVex.Database.Models;
using PrinoVex.Extensions;
using PrinoVex.PdfReports.Models;
using PrinoVex.PdfReports.Models.SytarexReport;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Pdf.Tables;

namespace PrinoVex.PdfReports
{
    partial class SytarexReport
    {

        public async Task GenerateReport(PdfDocument pdfDoc, PdfSection pdfSection, int sytarexYear)
        {
            var pdfPage = pdfSection.Pages[pdfSection.Pages.Count - 1];

            float yOffSet = 0;
            var allTypes = await App.Engine.Database.GetSytarexTypes();

            foreach (var sytarexType in allTypes)
            {
                pdfPage = pdfSection.Pages.Add();

                // The offset restarts with each new page so the first card of a type draws at the
                // top.
                yOffSet = 0;

                var sytarexCards = await App.Engine.Database.GetSytarexCards(sytarexYear, sytarexType.RowGuid);

                foreach (var sytarexCard in sytarexCards)
                {
                    yOffSet = await GenerateReportForSytarexType(pdfPage, yOffSet, sytarexType, sytarexCard, sytarexYear);
                    // Drawing can add pages to the section, so the last page is read again; the
                    // returned offset belongs to that page.
                    pdfPage = pdfSection.Pages[pdfSection.Pages.Count - 1];
                }
            }
        }

        /// <summary>
        /// Returns the bottom of the drawn grid on the page where it ended. When the card has no
        /// result guids, rows stays empty and Draw is still called.
        /// </summary>
        public async Task<float> GenerateReportForSytarexType(PdfPage page, float yOffset, SytarexTypes sytarexType, SytarexCards sytarexCard, int sytarexYear)
        {
            var rows = new List<SytarexRow>();

            var resultGuids = await App.Engine.Database.GetSytarexResultGuids(sytarexCard.RowGuid);

            // Take(1) runs the body at most once, and only when the card has at least one result
            // guid. The results inside are fetched by the card's guid, not by resultGuid.
            foreach (var resultGuid in resultGuids.Take(1))
            {

                var results = await App.Engine.Database.GetSytarexResults(sytarexCard.RowGuid);

                foreach (var result in results)
                {
                    var memberFunction = new MemberFunctions(Guid.Empty);
                    var member = await memberFunction.GetMemberData(new Guid(result.ShooterGuid)); ;

                    var c = await App.Engine.Database.GetCalibers(member.CurrentBranceGuid, Common.Enums.CategoryTypeEnum.All, (IconTypeEnum)member.ShooterDiscipline);
                    // The result's caliber has to be among the calibers of the member's current
                    // branch and discipline. Otherwise sytarexCal is null and Cal stays empty.
                    var sytarexCal = c.FirstOrDefault(e => e.RowGuid == new Guid(result.CaliberGuid));

                    var i = new SytarexRow()
                    {
                        Title = sytarexType.UnderType.SytarexUnderTypeTranslated,
                        ShooterNumber = member.MemberID,
                        Name = member.DisplayName,
                        DateOfBirth = member.DateOfBirth.Value,

                        Cal = sytarexCal?.Name,
                        Bull = result.ShotScore5,
                        Mark = (int)result.Score,
                        Number = result.HaltIteration,
                    };

                    // MaxHaltTime picks the score column: 21 or 22 fill Score1, 41 or 42 fill
                    // Score2, 61 or 62 fill Score3, and 81 or 82 fill Score4. For example, 42 puts
                    // (int)result.Score into Score2 only. Any other value leaves all four unset,
                    // and Mark holds the score either way.
                    switch (sytarexCard.MaxHaltTime)
                    {
                        case 21:
                        case 22:
                            i.Score1 = (int)result.Score;
                            break;
                        case 41:
                        case 42:
                            i.Score2 = (int)result.Score;
                            break;
                        case 61:
                        case 62:
                            i.Score3 = (int)result.Score;
                            break;
                        case 81:
                        case 82:
                            i.Score4 = (int)result.Score;
                            break;
                    }
                    rows.Add(i);
                }
            }

            {
                var grid = new PdfGrid();
                // The grid's columns come from the public properties of SytarexRow.
                grid.DataSource = rows;

                var gridStyle = new PdfGridStyle();
                gridStyle.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
                gridStyle.CellPadding = new PdfPaddings(2, 1, 2, 1);
                grid.Style = gridStyle;

                PdfStringFormat pdfStringFormat = new PdfStringFormat(
                    PdfTextAlignment.Center,
                    PdfVerticalAlignment.Middle
                );
                PdfLayoutFormat pdfLayoutFormat = new PdfLayoutFormat();
                // Paginate lets the grid continue onto following pages when it runs out of room,
                // which is why the caller re-reads the last page afterwards.
                pdfLayoutFormat.Layout = PdfLayoutType.Paginate;
                pdfLayoutFormat.Break = PdfLayoutBreakType.FitPage;

                // The grid spans the full client width starting at yOffset, and a height of 0
                // leaves the height to the grid.
                var sf = grid.Draw(page, new Syncfusion.Drawing.RectangleF(0, yOffset, page.GetClientSize().Width, 0), pdfLayoutFormat);
                yOffset = sf.Bounds.Bottom;
            }

            return yOffset;
        }

    }
}
