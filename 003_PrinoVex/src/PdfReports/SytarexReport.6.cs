/*
 * Builds a PDF report of member card results and returns how many rows it wrote. For each member
 * GUID, in order, it loads the results and member data from App.Engine.Database. It keeps only
 * cards numbered 1 to 10 and flattens each into a SytarexRow. It then writes a title, an
 * explanatory paragraph, a two-row title grid and a paginated data grid to outputPath. Each grid's
 * drawn position feeds the next element's coordinates, so the drawing steps must run in this
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PrinoVex.PdfReports.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class SytarexReport
    {
        /// <summary>
        /// All database lookups finish before the output file is opened, so a failing lookup throws
        /// before outputPath is created or truncated. sytarexYear only changes the title text and
        /// which odd/even box is ticked. The int row count converts implicitly to the float return
        /// value.
        /// </summary>
        public async Task<float> GenerateAsync(List<Guid> memberGuids, string outputPath, int sytarexYear)
        {
            // Holds SytarexRow instances that later become the grid's DataSource. Row order
            // follows memberGuids first, then the order in which GetSytarexResults returns each
            // member's results.
            var sytarexRows = new List<object>();

            foreach (var memberGuid in memberGuids)
            {
                // Results and member data are loaded one member at a time with sequential awaits,
                // so the database calls never overlap.
                var sytarexResults = await App.Engine.Database.GetSytarexResults(memberGuid);

                var memberData = await App.Engine.Database.GetMemberDataByMemberGuid(memberGuid);
                // The converted member supplies the first, middle and last names used in every row
                // for this member.
                var member = await PrinoVex.Models.MemberData.Convert(memberData);

                foreach (var sytarexResult in sytarexResults)
                {
                    // Only show scores from 1-10
                    if (sytarexResult.CardNumber < 1 || sytarexResult.CardNumber > 10)
                        continue;

                    // A missing caliber is replaced by a default-constructed instance, so
                    // caliber.CaliberType below does not throw on a null lookup result.
                    var caliber = await App.Engine.Database.GetCaliber(sytarexResult.CaliberGuid) ?? new();

                    // Layout
                    var sytarexRow = new Models.SytarexReport.SytarexRow()
                    {
                        CardNumber = sytarexResult.CardNumber.ToString(),
                        Name = string.Concat(member.FirstName, member.MiddleName != string.Empty ? $" {member.MiddleName}" : "", $" {member.LastName}"),
                        CardDate = sytarexResult.CardDate.ToLocalTime().ToString("dd-MM-yyyy"),
                        CaliberType = caliber.CaliberType,
                        Section = sytarexResult.Section,
                        ShotsTotal = sytarexResult.ShotsTotal,
                        ScoreTotal = sytarexResult.ScoreTotal,
                        GrantedBy = sytarexResult.GrantedBy,
                        ClosedAt = sytarexResult.ClosedAt.Year > 2000 ? sytarexResult.ClosedAt.ToLocalTime().ToString("dd-MM-yyyy") : string.Empty
                    };

                    // The row above joins first, optional middle and last name with single spaces,
                    // so "First", "" and "Last" give "First Last". A ClosedAt whose year is 2000
                    // or earlier renders as an empty string instead of a date.
                    sytarexRows.Add(sytarexRow);
                }
            }


            ///
            /// output report
            ///
            using var stream = new FileStream($"{outputPath}", FileMode.Create, FileAccess.Write, FileShare.Read);

            // Logs the full path the FileStream resolved from outputPath.
            Logger.Info(stream.Name);

            PdfDocument pdfDocument = new PdfDocument();

            // Shared format used for the report title. The heading cells clone it before changing
            // Alignment, so those changes never alter the title's centring.
            PdfStringFormat xlCenterFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Center,
                LineAlignment = PdfVerticalAlignment.Middle,
                WordWrap = PdfWordWrapType.Word,
                LineSpacing = 8f,
                ClipPath = true
            };

            // Paginate layout lets both grids continue onto new pages when their rows run past the
            // bottom of the current page.
            PdfLayoutFormat xlLayoutFormat = new PdfLayoutFormat()
            {
                Layout = PdfLayoutType.Paginate,
                SubsequentPageLayout = PdfLayoutType.Paginate
            };

            // Later holds the title grid's draw result, whose Page and Bounds.Bottom position the
            // data grid.
            PdfLayoutResult xlLayoutResult = null;
            RectangleF titleRowCoordinates = new RectangleF();
            RectangleF headingCoordinates = new RectangleF();

            // yPosition is the vertical cursor for the title and intro text, starting 10 points
            // from the top.
            float yPosition = 10;
            // Left margin, also subtracted on both sides when the intro text width is computed.
            float xPosition = 20;

            // One embedded font resource stream backs all three font sizes and is disposed when
            // this block ends, after the document has been saved.
            using (var assemblyStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PrinoVex.Assets.Fonts.arial.ttf"))
            {
                /// -- Add page -- ///
                PdfPage xlTitleListPage = pdfDocument.Pages.Add();
                // FitPage break keeps the intro text inside the PaginateBounds that are set just
                // before it is drawn.
                PdfLayoutFormat xlLayoutFormatTitle = new PdfLayoutFormat() { Layout = PdfLayoutType.Paginate, SubsequentPageLayout = PdfLayoutType.Paginate, Break = PdfLayoutBreakType.FitPage };
                PdfGraphics xlTitleGraphics = xlTitleListPage.Graphics;

                PdfTrueTypeFont xlReportTitleFont = new PdfTrueTypeFont(assemblyStream, 11, PdfFontStyle.Bold);
                PdfTrueTypeFont xlHeaderFont = new PdfTrueTypeFont(assemblyStream, 8, PdfFontStyle.Bold);
                PdfTrueTypeFont xlText = new PdfTrueTypeFont(assemblyStream, 7, PdfFontStyle.Regular);

                xlTitleGraphics.DrawString("Ingeschreven schuttersovereenkomsten (I.C.C.) per 1 januari " + sytarexYear, xlReportTitleFont, PdfPens.Black, new PointF(xPosition, yPosition), xlCenterFormat);

                yPosition += 20;
                // Width is the client width minus both margins, so a client width of 555 gives 555
                // - 40 = 515; the height is the full client height.
                xlLayoutFormatTitle.PaginateBounds = new RectangleF(xPosition, yPosition, xlTitleListPage.GetClientSize().Width - (2 * xPosition), xlTitleListPage.GetClientSize().Height);
                PdfLayoutResult xlLayoutResultTitle = new PdfTextElement("Onderstaande schutters hebben een SYTAREX ingeleverd. Zij vallen onder de toepassing en uitvoering van het advies " +
                    "met betrekking tot wettelijke vergunningen, aankopen en vervanging van wapens.\n\n" +
                    "Specificatie aankoop",
                        xlText, PdfPens.Black).Draw(xlTitleListPage, new PointF(0, yPosition), xlLayoutFormatTitle);

                // Bounds.Bottom is where the wrapped intro text actually ended, so the next
                // element starts 10 points below it however many lines the text took.
                yPosition = xlLayoutResultTitle.Bounds.Bottom + 10;
                // Both grids are placed at x 30, ten points right of the text margin.
                titleRowCoordinates = new RectangleF(30, yPosition, xlTitleListPage.GetClientSize().Width, xlTitleListPage.GetClientSize().Height);
                // The heading grid is placed below the title grid once that grid has been drawn.
                headingCoordinates = new RectangleF(30, yPosition + 11, xlTitleListPage.GetClientSize().Width, xlTitleListPage.GetClientSize().Height);
                yPosition += 11;

                /// -- Draw title row -- ///
                int wordYear = Convert.ToInt32(sytarexYear);
                string yearOdd = "";
                string yearEven = "";
                // Parity decides the tick: 2024 % 2 == 0 takes the else branch and ticks "even
                // jaar".
                if (wordYear % 2 == 1)
                {
                    yearOdd = "[x]";
                    yearEven = "[ ]";
                }
                else
                {
                    yearEven = "[x]";
                    yearOdd = "[ ]";
                }

                // Two-row title grid; the ticked box follows the parity of sytarexYear, e.g. 2025 % 2
                // == 1 marks "oneven jaar".
                Syncfusion.Pdf.Grid.PdfGrid titleRow = new PdfGrid
                {
                    Style = new PdfGridStyle
                    {
                        CellPadding = new PdfPaddings(0, 0, 0, 0),
                        Font = xlText,
                        CellSpacing = 0,
                        BorderOverlapStyle = PdfBorderOverlapStyle.Overlap
                    }
                };

                // The first title row holds the three bold column captions; the second row holds
                // their values.
                PdfGridRow titleRow1 = titleRow.Rows.Add();
                titleRow1.Cells[0].Value = "jaar van aanschaf";
                titleRow1.Cells[0].Style.Font = xlHeaderFont;
                titleRow1.Cells[1].Value = "ongewijzigd kaliber";
                titleRow1.Cells[1].Style.Font = xlHeaderFont;
                titleRow1.Cells[2].Value = "ander kaliber";
                titleRow1.Cells[2].Style.Font = xlHeaderFont;

                PdfGridRow titleRow2 = titleRow.Rows.Add();
                titleRow2.Cells[0].Value = $"{yearOdd} oneven jaar\n{yearEven} even jaar";
                titleRow2.Cells[0].Style.Font = xlText;
                titleRow2.Cells[1].Value = $"Let op!! De kaarten op naam aantoenen met * ontbreken nog!!";
                titleRow2.Cells[1].Style.Font = xlHeaderFont;
                titleRow2.Cells[2].Value = "";
                titleRow2.Cells[2].Style.Font = xlText;

                // The title grid's result gives the page it ended on and its bottom edge, which
                // place the data grid below it.
                xlLayoutResult = titleRow.Draw(xlTitleListPage, titleRowCoordinates, xlLayoutFormat);
                // Replaces the earlier estimate with the title grid's real bottom plus 10 points,
                // so the data grid never overlaps the title grid.
                headingCoordinates = new RectangleF(30, xlLayoutResult.Bounds.Bottom + 10, xlTitleListPage.GetClientSize().Width, xlTitleListPage.GetClientSize().Height);

                /// -- Heading -- ///
                Syncfusion.Pdf.Grid.PdfGrid pdfGrid = new PdfGrid
                {
                    Style = new PdfGridStyle
                    {
                        Font = xlText,
                        CellSpacing = 0f
                    }
                };

                // One header row with nine cells, each bold with a black bottom border.
                PdfGridRow heading = pdfGrid.Headers.Add(1)[0];
                heading.Cells[0].Value = "kaart ";
                heading.Cells[0].Style.Font = xlHeaderFont;
                // Each cell clones the shared format before setting Alignment, so per-column
                // alignments stay independent. The card, shots and points columns are
                // right-aligned; the rest are left-aligned.
                heading.Cells[0].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[0].Style.StringFormat.Alignment = PdfTextAlignment.Right;
                heading.Cells[0].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[1].Value = "Naam BRIVEVIO lid";
                heading.Cells[1].Style.Font = xlHeaderFont;
                heading.Cells[1].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[1].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[1].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[2].Value = "Datum aankoop";
                heading.Cells[2].Style.Font = xlHeaderFont;
                heading.Cells[2].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[2].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[2].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[3].Value = "Kaliber ";
                heading.Cells[3].Style.Font = xlHeaderFont;
                heading.Cells[3].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[3].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[3].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[4].Value = "Sectie ";
                heading.Cells[4].Style.Font = xlHeaderFont;
                heading.Cells[4].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[4].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[4].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[5].Value = "Schoten ";
                heading.Cells[5].Style.Font = xlHeaderFont;
                heading.Cells[5].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[5].Style.StringFormat.Alignment = PdfTextAlignment.Right;
                heading.Cells[5].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[6].Value = "Punten ";
                heading.Cells[6].Style.Font = xlHeaderFont;
                heading.Cells[6].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[6].Style.StringFormat.Alignment = PdfTextAlignment.Right;
                heading.Cells[6].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[7].Value = "Ww-PAS ";
                heading.Cells[7].Style.Font = xlHeaderFont;
                heading.Cells[7].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[7].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[7].Style.Borders.Bottom = PdfPens.Black;

                heading.Cells[8].Value = "Datum ingeleverd";
                heading.Cells[8].Style.Font = xlHeaderFont;
                heading.Cells[8].Style.StringFormat = (PdfStringFormat)xlCenterFormat.Clone();
                heading.Cells[8].Style.StringFormat.Alignment = PdfTextAlignment.Left;
                heading.Cells[8].Style.Borders.Bottom = PdfPens.Black;

                // Fixed widths in column order total 690 points: 30 + 120 + 100 + 90 + 50 + 50 +
                // 50 + 100 + 100.
                pdfGrid.Columns[0].Width = 30;
                pdfGrid.Columns[1].Width = 120;
                pdfGrid.Columns[2].Width = 100;
                pdfGrid.Columns[3].Width = 90;
                pdfGrid.Columns[4].Width = 50;
                pdfGrid.Columns[5].Width = 50;
                pdfGrid.Columns[6].Width = 50;
                pdfGrid.Columns[7].Width = 100;
                pdfGrid.Columns[8].Width = 100;

                // Sets five points of left padding in the grid-wide style, so it applies to every
                // cell that does not override it.
                pdfGrid.Style.CellPadding.Left = 5;

                // The grid's columns come from the SytarexRow properties, so the widths and heading
                // cells above must stay in that property order and count (nine).
                pdfGrid.DataSource = sytarexRows;

                // Drawn on the page where the title grid ended. Paginate layout carries any
                // overflowing rows onto new pages.
                pdfGrid.Draw(xlLayoutResult.Page, headingCoordinates, xlLayoutFormat);

                // save
                pdfDocument.Save(stream);

                // Closing with true releases the document's resources once it has been written to
                // the stream.
                pdfDocument.Close(true);

                stream.Dispose();
                stream.Close();
            }

            // Counts only the kept rows, cards 1 to 10, across all members.
            return sytarexRows.Count;
        }
    }
}
