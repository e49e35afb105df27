/*
 * Writes a weapon handout report to a PDF file. It fetches the handout history for a date range,
 * then for each record awaits the member and weapon lookups and fills one row of a nine-column
 * grid with alternating styles. The grid is drawn once, after all rows exist, below the title on
 * the first page. The document is then saved, closed and the fetched list is returned to the
 * caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.Layouts;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Text;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class WeaponsHandoutOverviewReport
    {
        /// <summary>
        /// Builds a one-page-start A4 report of weapon handouts from the last ten days, saves it in
        /// the PDF folder as Uitlenen_yyyyMMdd.pdf and returns the handouts it lists.
        /// </summary>
        public async System.Threading.Tasks.Task<List<WeaponsHandoutHistory>> AttendanceOverviewPDF()
        {
            string dokumentTitle = "Uitlenen PDF";
            // Applied to the section below; it matches the portrait orientation already set on the
            // document.
            PdfPageOrientation eReportMode = PdfPageOrientation.Portrait;
            PdfDocument eReportDoc = new PdfDocument();
            eReportDoc.PageSettings.Orientation = PdfPageOrientation.Portrait;
            eReportDoc.PageSettings.Margins.All = 24f;
            eReportDoc.PageSettings.Size = PdfPageSize.A4;

            // The single page added here is the one that gets both the title and the grid.
            PdfSection section = eReportDoc.Sections.Add();
            section.PageSettings.Orientation = eReportMode;
            PdfPage page = section.Pages.Add();
            PdfGraphics graphics;
            graphics = page.Graphics;

            // Initialisieren der Schriftarten mit vordefinierten Fonts anstelle von LokaleDefinition
            PdfStandardFont title = new PdfStandardFont(PdfFontFamily.Helvetica, 15, PdfFontStyle.Regular);
            PdfFont titleFont = title;

            PdfStandardFont fontRegular12 = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Regular);
            PdfFont standardFont = fontRegular12;

            // Erstellen des Grid Styles
            PdfGridStyle gridStyle = new PdfGridStyle();
            gridStyle.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            gridStyle.CellPadding = new PdfPaddings(2, 4, 2, 2);

            // Header-Titel hinzufuegen
            page.Graphics.DrawString(dokumentTitle, title, PdfBrushes.Black, new PointF(0, 0));
            PdfLayoutResult resultLeftTop;

            // Erstellen des Grids
            PdfGrid grid = new PdfGrid();
            // When the grid flows past the first page, the header row is drawn again at the top of
            // each further page.
            grid.RepeatHeader = true;
            // Nine columns, indexes 0 to 8, each filled by the header and by every data row.
            grid.Columns.Add(9);
            grid.Style = gridStyle;

            PdfGridCellStyle headerStyle = new PdfGridCellStyle();
            headerStyle.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Bold);
            headerStyle.TextBrush = PdfBrushes.Black;
            headerStyle.BackgroundBrush = new PdfSolidBrush(new PdfColor(202, 255, 247));
            // The header border uses the header's own fill colour, so it does not show as a
            // separate line.
            headerStyle.Borders.All = new PdfPen(new PdfColor(202, 255, 247));

            PdfGridCellStyle rowStyle0 = new PdfGridCellStyle();
            rowStyle0.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Regular);
            rowStyle0.TextBrush = PdfBrushes.Black;
            // Light grey goes to even-numbered rows; rowStyle1 below gives odd-numbered rows a
            // white fill.
            rowStyle0.BackgroundBrush = new PdfSolidBrush(new PdfColor(227, 227, 227));
            rowStyle0.Borders.All = PdfPens.Transparent;

            PdfGridCellStyle rowStyle1 = new PdfGridCellStyle();
            rowStyle1.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Regular);
            rowStyle1.TextBrush = PdfBrushes.Black;
            rowStyle1.BackgroundBrush = PdfBrushes.White;
            rowStyle1.Borders.All = PdfPens.Transparent;

            PdfGridCellStyle borderNone0 = new PdfGridCellStyle();
            // The border pen has the grey row fill colour, so cell borders blend into even rows;
            // borderNone1 does the same in white for odd rows.
            borderNone0.Borders.All = graphics.ColorSpace == PdfColorSpace.Rgb ? new PdfPen(new PdfColor(227, 227, 227)) : new PdfPen(new PdfColor(227, 227, 227));

            PdfGridCellStyle borderNone1 = new PdfGridCellStyle();
            borderNone1.Borders.All = graphics.ColorSpace == PdfColorSpace.Rgb ? new PdfPen(new PdfColor(255, 255, 255)) : new PdfPen(new PdfColor(255, 255, 255));

            grid.Headers.Add(1);
            PdfGridRow header = grid.Headers[0];

            // Header zentrieren und fett formatieren
            PdfStringFormat centerHeaderFormat = new PdfStringFormat(PdfTextAlignment.Center) { LineAlignment = PdfVerticalAlignment.Bottom };
            header.Style = headerStyle;
            header.Height = 18;
            header.Cells[0].Value = "#";
            // Column 0 gets its own format instance, with the same centre and bottom alignment as
            // the other header cells.
            header.Cells[0].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Bottom };
            header.Cells[1].Value = "Naam";
            header.Cells[1].StringFormat = centerHeaderFormat;
            header.Cells[2].Value = "Datum/Tijd";
            header.Cells[2].StringFormat = centerHeaderFormat;
            header.Cells[3].Value = "Wapen";
            header.Cells[3].StringFormat = centerHeaderFormat;
            header.Cells[4].Value = "Serienummer";
            header.Cells[4].StringFormat = centerHeaderFormat;
            header.Cells[5].Value = "Uitgifte";
            header.Cells[5].StringFormat = centerHeaderFormat;
            header.Cells[6].Value = "Retour";
            header.Cells[6].StringFormat = centerHeaderFormat;
            header.Cells[7].Value = "Onderhoud";
            header.Cells[7].StringFormat = centerHeaderFormat;
            header.Cells[8].Value = "Bijzonderheden";
            header.Cells[8].StringFormat = centerHeaderFormat;

            // Despite its name, this format centres text horizontally and aligns it to the bottom;
            // data columns 2 to 8 use it.
            PdfStringFormat centerRightFormat = new PdfStringFormat(PdfTextAlignment.Center) { LineAlignment = PdfVerticalAlignment.Bottom };

            // Daten aus der Datenbank holen und in das PDF-Dokument einfuegen
            var allAttendances = (await App.Engine.Database.GetWeaponHistory("", DateTime.Now.AddDays(-10).Date, DateTime.Now.Date)); // WeaponsHandoutHistory

            // Numbers the rows from 1 and picks their style: row 1 is odd and white, row 2 even
            // and grey, and so on.
            int iLogIndex = 1;
            // When TryParse fails it sets this to DateTime.MinValue, so an unreadable HandoutTime
            // shows as day 1 of the first month of year 1.
            DateTime tryParseDateTime = DateTime.Now;
            foreach (WeaponsHandoutHistory attendance in allAttendances)
            {
                // Three lookups are awaited one after another for each record, so building the
                // report takes longer as the number of handouts grows.
                ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberGuid(attendance.MemberRowGuid); // ShooterDataModel
                MemberData eMember = await MemberData.Convert(member);
                Weapons weaponData = await App.Engine.Database.GetWeaponByGuid(attendance.WeaponsRowGuid);

                // Daten in das Grid einfuegen
                PdfGridRow row = grid.Rows.Add();
                row.Height = 25;
                // Even indexes take the grey fill and grey borders; odd indexes take white.
                if (iLogIndex % 2 == 0)
                {
                    // EvenRowStyle
                    row.ApplyStyle(rowStyle0);
                    row.Cells[0].Style = borderNone0;
                    row.Cells[1].Style = borderNone0;
                    row.Cells[2].Style = borderNone0;
                    row.Cells[3].Style = borderNone0;
                    row.Cells[4].Style = borderNone0;
                    row.Cells[5].Style = borderNone0;
                    row.Cells[6].Style = borderNone0;
                    row.Cells[7].Style = borderNone0;
                    row.Cells[8].Style = borderNone0;
                }
                else
                {
                    // OddRowStyle
                    row.ApplyStyle(rowStyle1);
                    row.Cells[0].Style = borderNone1;
                    row.Cells[1].Style = borderNone1;
                    row.Cells[2].Style = borderNone1;
                    row.Cells[3].Style = borderNone1;
                    row.Cells[4].Style = borderNone1;
                    row.Cells[5].Style = borderNone1;
                    row.Cells[6].Style = borderNone1;
                    row.Cells[7].Style = borderNone1;
                    row.Cells[8].Style = borderNone1;
                }

                
                row.Cells[0].Value = $"{iLogIndex}";
                row.Cells[0].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Middle };
                row.Cells[1].Value = $"{eMember.MergedNameWithPrefix}";
                row.Cells[1].StringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle };
                row.Cells[1].Style.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Bold);
                DateTime.TryParse(attendance.HandoutTime, out tryParseDateTime);
                // The date is shown as day number, full month name and year; MMMM uses the current
                // culture, so the month name follows the device language.
                row.Cells[2].Value = $"{tryParseDateTime.Day} {tryParseDateTime.ToString("MMMM")} {tryParseDateTime.Year}";
                row.Cells[2].StringFormat = centerRightFormat;
                // A missing weapon gives an empty cell here and "-" in the maintenance column
                // below.
                row.Cells[3].Value = $"{weaponData?.DisplayInfoWithType}";
                row.Cells[3].StringFormat = centerRightFormat;
                row.Cells[4].Value = $"{weaponData?.SerialNumber}";
                row.Cells[4].StringFormat = centerRightFormat;
                // GiveBackTime fills the "Uitgifte" column and BringBackTime fills "Retour", both
                // as plain text with no date formatting.
                row.Cells[5].Value = $"{attendance.GiveBackTime}";
                row.Cells[5].StringFormat = centerRightFormat;
                row.Cells[6].Value = $"{attendance.BringBackTime}";
                row.Cells[6].StringFormat = centerRightFormat;
                // The maintenance column shows the string form of CheckIsDueServicing only when a
                // weapon was found and has maintenance enabled.
                if (weaponData != null && weaponData.MaintenanceEnabled)
                    row.Cells[7].Value = $"{App.Engine.WeaponManager.CheckIsDueServicing(weaponData)}";
                else
                    row.Cells[7].Value = $"-";
                row.Cells[7].StringFormat = centerRightFormat;
                // The remarks column is always "-" here.
                row.Cells[8].Value = $"-";
                row.Cells[8].StringFormat = centerRightFormat;

                // Incremented only after the row is filled, so the next row gets the next number
                // and the other style.
                iLogIndex += 1;
            }

            // Grid auf die Seite zeichnen
            resultLeftTop = grid.Draw(page, new RectangleF(0, 50, graphics.ClientSize.Width, graphics.ClientSize.Height - 100))!;

            // FileMode.Create replaces an existing file of the same name, so a second run on the
            // same day overwrites that day's report.
            using (FileStream fileStream = File.Open(Path.Combine(PrinoVex.Core.Engine.GetPdfPath, "Uitlenen_" + DateTime.Now.ToString("yyyyMMdd") + ".pdf"), FileMode.Create))
            {
                eReportDoc.Save(fileStream);
            }
            // Close(true) releases the document, so it has to come after Save.
            eReportDoc.Close(true);
            // Returns the same list that filled the grid, one element per row, in row order.
            return allAttendances;
        }
    }
}
