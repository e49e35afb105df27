/*
 * Builds a PDF ranking table of SYTAREX results and returns the vertical position just below it.
 * Cards are read from the database, and competition cards are skipped. Each remaining result is
 * joined to its shooter, member and caliber, and GetExtraInfo then replaces Score9 with a
 * calculated score. Rows are sorted by Check and then by Score9, numbered, and drawn under a title
 * and subtitle in a grid that paginates. When no cards exist, SetPageHeaderText builds a message
 * page and the caller gets its yOffset back unchanged.
 */
using PrinoVex.Database;
using PrinoVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PrinoVex.PdfReports.Models;
using PrinoVex.Database.Models;
using Syncfusion.Pdf.Tables;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;
using SytarexRow = PrinoVex.PdfReports.Models.SytarexReport.SytarexRow;

namespace PrinoVex.PdfReports
{
    internal partial class SytarexReport
    {
        /// <summary>
        /// yOffset is the y position where the title is drawn on the first page.
        /// reportTitleMemberIndex limits how many cards are read: 0 means five cards and 1 means
        /// ten, and any other value reads every card. It also picks the "top 5" or "top 10" wording
        /// in the subtitle.
        /// </summary>
        public async Task<float> CreateSytarexReport(int selectedCardIndex, int reportTitleMemberIndex, float yOffset, int numberOfMaxRow = 40)
        {
            DatabaseService databaseService = new();
            List<SytarexCards> cardsList = await databaseService ?.GetSytarexCardsAsync();
            // A null or empty card list stops the method before any PDF objects are created.
            if (cardsList == null || cardsList.Count == 0)
            {
                SetPageHeaderText("Geen SYTAREX kaarten gevonden.");
                return yOffset;
            }

            List<SytarexRow> results = new();

            // i counts only the cards that pass the competition check, so skipped cards do not use
            // up the 5 or 10 card limit.
            int i = 1;
            foreach (var card in cardsList)
            {
                if (card.IsShootingCompetition == 1)
                {
                    continue;
                }

                // Results on these excluded targets are left out of the ranking.
                List<Guid> excludeTargetIds= await databaseService.GetExcludedTargetIdsAsync(card.TargetsIds);

                List<SytarexResults>  resultsList = await databaseService.GetAllSytarexResultsByCardId(card.Id);

                if (resultsList.Count > 0)
                {
                    foreach (var res in resultsList)
                    {
                        if (excludeTargetIds.Contains(res.TargetId))
                        { 
                            continue;
                        }

                        // A result with no shooter record, or whose shooter has no member data, is
                        // dropped silently and gets no row.
                        ShooterDataModel? shooter = await databaseService.GetShooterDataAsync(res.ShooterId);

                        if (shooter == null)
                        {
                            continue;
                        }

                        MemberData? member = await SaveLoadService.GetMemberData(shooter.GeneratedID);

                        if (member == null)
                        {
                            continue;
                        }

                        // The caliber is written into the row as text, so a null lookup gives an
                        // empty string.
                        Caliber? caliber = await databaseService.GetCaliberWithValueAsync(res.CaliberUsed);

                        // PlaceNumber is only a temporary value here, because places are assigned
                        // again after sorting. Score10 and Score9 both start from res.Score cast
                        // to int, and GetExtraInfo overwrites Score9 below.
                        SytarexRow row = new()
                        {
                            PlaceNumber = i,
                            ShooterId = res.ShooterId,
                            CardId = card.Id,
                            TempShooterId = shooter.TempShooterId,
                            MemberNumber = member.MemberNumber,
                            Caliber = $"{caliber}",

                            Score10 = (int)res.Score,

                            Score9 = (int)res.Score,

                            ShooterName = $"{member.FirstName} {member.LastName}"

                        };
                        
                        // When the member record has no first name, the name stored on the shooter
                        // record is used instead.
                        if (member.FirstName == null)
                        {
                            row.ShooterName = $"{shooter.FirstName} {shooter.LastName}";
                        }

                        row = GetExtraInfo(row);

                        results.Add(row);
                    }
                }

                // The limit is checked after a card's results are added. For example, with index 0
                // the loop stops once the fifth non-competition card has been processed.
                if (reportTitleMemberIndex == 0 && i >= 5)
                {
                    break;
                }
                else if (reportTitleMemberIndex == 1 && i >= 10)
                {
                    break;
                }

                i++;
            }

            // The primary key is 0 or 1 from Check, so every row with Score10 of 100 or more comes
            // first. Within each group, rows are ordered by the calculated Score9, highest first.
            // OrderBy is stable, so rows with equal keys keep their card and result order.
            results = results
                .OrderByDescending(r => Check(r))
                .ThenByDescending(r => r.Score9)
                .ToList();

            // Places are numbered 1, 2, 3 in sorted order, and tied rows still get different
            // places.
            int rankPlace = 1;
            foreach (var row in results)
            {
                row.PlaceNumber = rankPlace;
                rankPlace++;
            }

            PdfDocument pdfDocument = new PdfDocument();
            PdfPage page = pdfDocument.Pages.Add();
            PdfGraphics graphics = page.Graphics;
            PdfFont titleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 16, PdfFontStyle.Bold);
            PdfFont subTitleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Italic);

            PdfFont text = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            PdfSolidBrush brush = new PdfSolidBrush(Syncfusion.Drawing.Color.Black);

            string titleText = "SYTAREX-Ranking";

            DateTime today = DateTime.Now;
            DateTime firstDayOfMonth = new(today.Year, today.Month, 1);

            // AddDays(7) gives midnight on the 8th, so the "Draairapport" wording is used from the
            // 1st through the 7th. On every other day the subtitle says "Weekrapport".
            string reportText = today >= firstDayOfMonth && today <= firstDayOfMonth.AddDays(7) ?
            $"Draairapport over {(reportTitleMemberIndex == 0 ? "top 5" : "top 10")}" :
            $"Weekrapport over {(reportTitleMemberIndex == 0 ? "top 5" : "top 10")}";

            string subTitle = $"{reportText} met berekening per {DateTime.Now:dd-MM-yyyy}";

            PdfStringFormat stringFormat = new PdfStringFormat();
            stringFormat.Alignment = PdfTextAlignment.Center;
            // The x value is half the page width and the text is center aligned, so the title is
            // centered on the page. The 40 and 20 point steps that follow leave room for the title
            // and subtitle before the grid starts.
            graphics.DrawString(titleText, titleFont, brush, new PointF(page.GetClientSize().Width / 2, yOffset), stringFormat);
            yOffset += 40;
            graphics.DrawString(subTitle, subTitleFont, brush, new PointF(page.GetClientSize().Width / 2, yOffset), stringFormat);
            yOffset += 20;

            // Create a PdfGrid.
            PdfGrid grid = new PdfGrid();

            grid.Columns.Add(8);

            // The first two columns each take one sixteenth of the client width, and columns 2 to
            // 6 each take one twentieth.
            grid.Columns[0].Width = page.GetClientSize().Width / 16;
            grid.Columns[1].Width = page.GetClientSize().Width / 16;
            grid.Columns[2].Width = page.GetClientSize().Width / 20;
            grid.Columns[3].Width = page.GetClientSize().Width / 20;
            grid.Columns[4].Width = page.GetClientSize().Width / 20;
            grid.Columns[5].Width = page.GetClientSize().Width / 20;
            grid.Columns[6].Width = page.GetClientSize().Width / 20;
            // The last column takes the rest of the width, which is 62.5 percent. For example, a
            // width of 515 gives 32.1875, 32.1875, five columns of 25.75, and 321.875 for the name
            // column.
            grid.Columns[7].Width = page.GetClientSize().Width - page.GetClientSize().Width / 16 - page.GetClientSize().Width / 16 - page.GetClientSize().Width / 20 - page.GetClientSize().Width / 20 - page.GetClientSize().Width / 20 - page.GetClientSize().Width / 20 - page.GetClientSize().Width / 20;

            PdfGridRow headerRow = grid.Headers.Add(1)[0];

            headerRow.Cells[0].Value = "Plaats";
            headerRow.Cells[1].Value = "SchietNr";
            headerRow.Cells[2].Value = "LidNr";
            headerRow.Cells[3].Value = "Kaliber";
            headerRow.Cells[4].Value = "10's";
            headerRow.Cells[5].Value = "9's";
            headerRow.Cells[6].Value = "N-TEL";
            headerRow.Cells[7].Value = "Schutter";

            headerRow.Cells[0].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[1].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[2].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[3].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[4].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[5].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[6].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[7].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

            PdfGridStyle style = new PdfGridStyle
            {
                Font = text,
            };

            // Each ranked row becomes one grid row with the 10-point font. Every cell is centered,
            // the same as the header.
            foreach (var p in results)
            {
                PdfGridRow row = grid.Rows.Add();
                row.Style = style;

                row.Cells[0].Value = p.PlaceNumber.ToString();
                row.Cells[0].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[1].Value = $"{p.TempShooterId}";
                row.Cells[1].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[2].Value = $"{p.MemberNumber}";
                row.Cells[2].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[3].Value = $"{p.Caliber}";
                row.Cells[3].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[4].Value = $"{p.Score10}";
                row.Cells[4].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[5].Value = $"{p.Score9}";
                row.Cells[5].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                // The N-TEL column shows Nsc, which this method never assigns on the row.
                row.Cells[6].Value = $"{p.Nsc}";
                row.Cells[6].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };

                row.Cells[7].Value = $"{p.ShooterName}";
                row.Cells[7].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            }

            // Paginate layout continues the grid onto new pages when it does not fit between
            // yOffset and the bottom of the page.
            PdfLayoutResult gridResult = grid.Draw(
                page,
                new RectangleF(new PointF(0, yOffset), new SizeF(page.GetClientSize().Width, 
                page.GetClientSize().Height - yOffset)), new PdfLayoutFormat() { Layout = PdfLayoutType.Paginate });

            // The returned value is the bottom of the grid on the last page it reaches, plus a 20
            // point gap for whatever the caller draws next.
            return gridResult.Bounds.Bottom + 20;
        }

        /// <summary>
        /// Returns the primary sort key, which is 1 when Score10 is 100 or more and 0 otherwise.
        /// For example, 120 gives 1 and 99 gives 0, so 120 sorts first.
        /// </summary>
        int Check(SytarexRow a)
        {
            int nextValue = CompareAnyTheTime(a.Score10);

            return nextValue;

            int CompareAnyTheTime(int anyValue)
            {
                if (anyValue >= 100)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Changes the row it receives and returns that same row. Score9 is set to the Score from
        /// DataCalculator for this shooter and card, which replaces the raw result score set
        /// earlier.
        /// </summary>
        private static SytarexRow GetExtraInfo(SytarexRow extraResult)
        {
            var results = DataCalculator.CalculateResults(extraResult.ShooterId,
                extraResult.CardId);

            var averageResult = results.Result;

            extraResult.Score9 = averageResult.Score;

            return extraResult;
        }

        /// <summary>
        /// Builds a ContentPage that shows the message in a centered label inside a StackLayout.
        /// </summary>
        void SetPageHeaderText(string message)
        {
            var label = new Microsoft.Maui.Controls.Label
            {
                Text = message,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center
            };

            var stack = new Microsoft.Maui.Controls.StackLayout
            {
                Children = { label }
            };

            var contentPage = new Microsoft.Maui.Controls.ContentPage
            {
                Content = stack
            };
        }
    }
}
