/*
 * Draws a PDF page that lists weapon hand-outs and hand-ins. It writes a company address block on
 * the left, a contract title and creation timestamp on the right, and a centred heading. It then
 * fills table grids from the history list, resolving each entry to its shooter and weapon through
 * the database. Only weapons with maintenance enabled get a row. Grids are built in batches, and
 * each finished grid goes to AddGrid, the last one after the loop.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class WeaponsHandoutOverviewReport
    {
        /// <summary>
        /// Returns a y offset derived from the header layout, not from where the grids end. On an
        /// empty list only the headers are drawn.
        /// </summary>
        public static async Task<float> Create(List<WeaponsHandoutHistory> inList, PdfDocument pdfDoc, PdfPage pdfPage, bool forDownload)
        {
            // rows restarts at 0 when a grid is created and the check is rows > maxRow, so one
            // grid spans up to 31 history entries. For example, entry 1 creates grid A, entries 2
            // to 31 raise rows to 30, and entry 32 makes rows 31, which flushes grid A.
            const int maxRow = 30;
            int top = 10;
            PdfFont titleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Bold);
            PdfFont boldFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Bold);
            PdfFont normalFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8);

            // Header fonts
            PdfFont headerBoldFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Bold);
            PdfFont headerNormalFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            // Vertical step between the left-column header lines and the height of the timestamp
            // box.
            float headerLineAdvance = headerNormalFont.Height + 4f;

            // Gridstyle
            PdfGridStyle gridStyle = new PdfGridStyle();
            gridStyle.Font = normalFont;
            gridStyle.BackgroundBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
            gridStyle.TextBrush = new PdfSolidBrush(new PdfColor(0, 0, 0));
            gridStyle.CellPadding = new PdfPaddings(0, 0, 0, 0);
            // For download output, each cell gets a default style with left/top alignment, a black
            // 1-point text pen and the 8-point font.
            if (forDownload == true)
            {
                PdfGridCellStyle cellStyleCustom2 = new PdfGridCellStyle();
                cellStyleCustom2.StringFormat = new PdfStringFormat(PdfTextAlignment.Left, PdfVerticalAlignment.Top);
                cellStyleCustom2.TextPen = new PdfPen(PdfColors.Black, 1);
                cellStyleCustom2.Font = normalFont;
                gridStyle.DefaultStyle = cellStyleCustom2;
            }

            // Grid String Format
            PdfStringFormat stringFormatGrid = new PdfStringFormat(PdfTextAlignment.Left, PdfVerticalAlignment.Top);
            // This replaces the vertical alignment given to the constructor, so header cells using
            // this format sit at the bottom.
            stringFormatGrid.LineAlignment = PdfVerticalAlignment.Bottom;
            stringFormatGrid.LineSpacing = 0.75f;

            // Write header - left column (always occupies lines 1-5)
            float linesUsed = 0;
            // Each header line advances by one header line height plus spacing (headerLineAdvance).
            pdfPage.Graphics.DrawString(Data.Instance.BrivevioGroupData.CompanyName1 + " " + Data.Instance.BrivevioGroupData.CompanyName2, headerBoldFont, new PdfSolidBrush(PdfColors.Black), new PointF(0, linesUsed / 0.75f * headerLineAdvance)); linesUsed += 0.75f;
            pdfPage.Graphics.DrawString(Data.Instance.BrivevioGroupData.AddressLine1, headerNormalFont, new PdfSolidBrush(PdfColors.Black), new PointF(0, linesUsed / 0.75f * headerLineAdvance)); linesUsed += 0.75f;
            pdfPage.Graphics.DrawString(Data.Instance.BrivevioGroupData.AddressLine2 + "  " + Data.Instance.BrivevioGroupData.AddressLine3, headerNormalFont, new PdfSolidBrush(PdfColors.Black), new PointF(0, linesUsed / 0.75f * headerLineAdvance)); linesUsed += 0.75f;
            pdfPage.Graphics.DrawString(Data.Instance.BrivevioGroupData.Pc + " " + Data.Instance.BrivevioGroupData.Town + "  " + Data.Instance.BrivevioGroupData.Country, headerNormalFont, new PdfSolidBrush(PdfColors.Black), new PointF(0, linesUsed / 0.75f * headerLineAdvance)); linesUsed += 0.75f;
            // No increment after the phone line, so linesUsed stays 3 for the heading and the
            // return value.
            pdfPage.Graphics.DrawString("Telnr: " + Data.Instance.BrivevioGroupData.PhoneNr1, headerNormalFont, new PdfSolidBrush(PdfColors.Black), new PointF(0, linesUsed / 0.75f * headerLineAdvance));

            // Write header - right column (lines 1-2, anchored to the right edge, right-aligned)
            string titleText = "Beheer wapencontract " + App.Engine.Brivevio_ContractId;
            string timestampText = "Opgemaakt op " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
            // Used as the width of rectangles that start at x = 0, so right-aligned text ends one
            // point inside the right page margin.
            float rightMargin = pdfPage.GetClientSize().Width - pdfPage.Margins.Right - 1;
            // With top = 10 the title starts at y = 7.5.
            pdfPage.Graphics.DrawString(titleText, titleFont, new PdfSolidBrush(PdfColors.Black), new RectangleF(0, top * 0.75f, rightMargin, titleFont.Height), new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Top));
            // Placed one point below the title's font height so the two right-hand lines do not
            // overlap.
            pdfPage.Graphics.DrawString(timestampText, headerNormalFont, new PdfSolidBrush(PdfColors.Black), new RectangleF(0, top * 0.75f + titleFont.Height + 1f, rightMargin, headerLineAdvance), new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Top));

            // Title in middle - background text on page
            string text1 = "Uitgifte en inname wapens ter verzorging en/of revisie";
            // linesUsed is 3 here, so y = 30, and the text is centred across the width.
            pdfPage.Graphics.DrawString(text1, titleFont, new PdfSolidBrush(PdfColors.Black), new RectangleF(0, top * linesUsed, pdfPage.GetClientSize().Width - pdfPage.Margins.Right - 1, titleFont.Height), new PdfStringFormat(PdfTextAlignment.Center));

            // New grid every 30 rows
            int rows = 0;
            PdfGrid? pdfGrid = null;
            var enumer = inList.GetEnumerator();
            while (enumer.MoveNext())
            {
                // On the first entry pdfGrid is null, so a grid is created before any row is
                // added. Later entries only open a new grid once the counter passes maxRow.
                if (++rows > maxRow || pdfGrid == null)
                {
                    // The full grid is handed off before it is replaced. The shared page, document
                    // and forDownload flag go with it.
                    if (pdfGrid != null)
                        await AddGrid(pdfDoc, pdfPage, forDownload, pdfGrid);
                    pdfGrid = new PdfGrid();
                    rows = 0;

                    // Columns
                    pdfGrid.Columns.Add(1);
                    pdfGrid.Columns.Add(1);
                    pdfGrid.Columns.Add(3);
                    pdfGrid.Columns.Add(1);
                    pdfGrid.Columns.Add(1);
                    pdfGrid.Columns.Add(1);

                    // A single header row. The same gridStyle instance is assigned to every grid.
                    pdfGrid.Headers.Add(1);
                    PdfGridRow pdfGridHeader = pdfGrid.Headers[0];
                    pdfGridHeader.Cells[0].Value = "Nr";
                    pdfGridHeader.Cells[0].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[1].Value = "Lid Nr";
                    pdfGridHeader.Cells[1].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[2].Value = "Naam";
                    pdfGridHeader.Cells[2].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[3].Value = "Omschrijving";
                    pdfGridHeader.Cells[3].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[4].Value = "Wapen Nr";
                    pdfGridHeader.Cells[4].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[5].Value = "Uitgifte";
                    pdfGridHeader.Cells[5].StringFormat = stringFormatGrid;
                    pdfGridHeader.Cells[6].Value = "Inname";
                    pdfGridHeader.Cells[6].StringFormat = stringFormatGrid;
                    pdfGrid.Style = gridStyle;
                }

                // Add row to grid
                WeaponsHandoutHistory data = enumer.Current;
                // The shooter supplies the member number, and its converted MemberData supplies
                // the full name.
                ShooterDataModel shooter = await App.Engine.Database.GetShooterByGuid(data.ShooterRowGuid);
                using MemberData member = await MemberData.Convert(shooter);
                Weapons weapon = await App.Engine.Database.GetWeaponByGuid(data.WeaponsRowGuid);
                // Entries whose weapon has maintenance disabled add no row, but they were already
                // counted in rows, so they still count toward the grid split.
                if (weapon.MaintenanceEnabled)
                {
                    PdfGridRow row = pdfGrid.Rows.Add();

                    row.Cells[1].Value = shooter.Lid_NR.ToString();

                    row.Cells[2].Value = member.FullName;
                    row.Cells[3].Value = weapon.WeaponModel + " " + weapon.WeaponVendor + " " + weapon.WeaponRegistration;
                    row.Cells[4].Value = weapon.WeaponClubNumber.ToString();
                    // The embedded line break puts the date and the time on separate lines in the
                    // cell.
                    row.Cells[5].Value = data.HandoutDate.ToString("dd-MM-yyyy\r\nHH:mm:ss");
                    // DateTime.MinValue marks a weapon not yet handed back, which leaves the
                    // hand-in cell empty.
                    row.Cells[6].Value = data.HandinDate != DateTime.MinValue ? data.HandinDate.ToString("dd-MM-yyyy\r\nHH:mm:ss") : "";
                }
            }

            // Close pending grid
            if (pdfGrid != null)
                await AddGrid(pdfDoc, pdfPage, forDownload, pdfGrid);

            // linesUsed is 3 after the four increments, so this returns 5 × (header font height +
            // 4) + 1, just below the five header lines. The value is derived from the header font
            // height rather than from where the grids ended.
            return (linesUsed / 0.75f + 1) * headerLineAdvance + 1;
        }
    }
}
