/*
 * Draws the pistol-range section of a monthly PDF report onto one page. GenerateReportPistolRange
 * passes a vertical offset through a spacer and four blocks in a fixed order. Each block draws at
 * that offset and returns the position below what it drew, so the call order sets the layout. The
 * details block reads the activeUsers and activeFirearmUsers counts, and the grid block resets
 * _HeaderCount and lists the month's attendance records.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Managers;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace PrinoVex.PdfReports;

internal partial class PistolRangeReport
{
	public async Task<float> GenerateReportPistolRange(PdfPage page, float yOffset, DateTime date)
	{
		// The spacer moves the offset by reference, while each block hands back its new offset as
		// a return value.
		_PdfHelper.EmptyRow(page, ref yOffset, 10);
		yOffset = await HeaderTablePistolRange(page, yOffset, date);
		yOffset = await Header2TablePistolRange(page, yOffset, date);
		yOffset = await Header3TablePistolRange(page, yOffset, date);
		yOffset = await GenerateTablePistolRangeData(page, yOffset, date);

		return yOffset;
	}

	public async Task<float> Header2TablePistolRange(PdfPage page, float yOffset, DateTime date)
	{
		_PdfHelper.HeaderTextRowCentered(page, ref yOffset, "Bijzonderhedenlijst betalende gebruikers Schermenschietbaan");
		_PdfHelper.EmptyRow(page, ref yOffset, 10);

		// Create table and columns for your left side data.
		var pageSizeF = page.Graphics.ClientSize;
		// The page width is split into nine slots: labels start at slot 0 or 5, and values at slot
		// 2 or 7. For example, a width of 540 gives 60 per slot, so x positions are 0, 120, 300
		// and 420.
		float columnWidth = pageSizeF.Width / 9;
		const float posX = 0.0f;
		var sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, posX, "DATUM:", false, true);
		// The printed date comes from the clock at generation time, while the month heading uses
		// the date argument.
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 2, DateTime.Now.ToString("dd-MM-yyyy"), true);

		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, posX, "Eenheid:", false, true);
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 2, "Schietvereniging \"Kompas\" Westhaven");
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 5, "Aantal schutters pistoolbaan:", false, true);
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 7, activeUsers.ToString(), true);

		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, posX, "Baan:", false, true);
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 2, "Geweer / pistool");
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 5, "Aantal schutters geweerbaan:", false, true);
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 7, activeFirearmUsers.ToString(), true);

		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, 0, "Bestuurslid van Dienst:", false, true);

		// The logged-on user's member record is loaded and converted, so their full name fills the
		// board-member-on-duty field.
		var shooter = await App.Engine.Database.GetMemberDataByMemberGuid(App.Engine.LoggedOnUser.RowGuid);
		var _schutter = await MemberData.Convert(shooter);
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 2, _schutter.FullName, true);

		return yOffset;
	}

	private async Task<float> Header3TablePistolRange(PdfPage page, float yOffset, DateTime date)
	{
		_PdfHelper.HeaderTextRowCentered(page, ref yOffset, "Overzicht gebruik schieten pistoolbaan");
		_PdfHelper.EmptyRow(page, ref yOffset, 10);

		// Create table and columns for your left side data.
		var pageSizeF = page.Graphics.ClientSize;
		float columnWidth = pageSizeF.Width / 9;
		const float posX = 0.0f;
		var sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, posX, "MAAND:", false, true);
		// The "MMMM" pattern writes the full month name in the current culture.
		sizeF = _PdfHelper.NormalTextRow(page, ref yOffset, columnWidth * 2, date.ToString("MMMM yyyy"), true);

		return yOffset;
	}

    private async Task<float> GenerateTablePistolRangeData(PdfPage page, float yOffset, DateTime date)
    {
        // This is reset before the grid is built.
        _HeaderCount = 0;

        // Recalculate column width based on current page
        var pageSizeF = page.Graphics.ClientSize;
        // Six columns at a ninth of the width each cover two thirds of the page, for example 360
        // of 540 points.
        var columnWidth = pageSizeF.Width / 9;

        // Create the grid and add columns
        var grid = new PdfGrid();
        var gridStyle = new PdfGridStyle
        {
            Font = _PdfHelper.GetFont(7),
            CellPadding = new PdfPaddings(2, 2, 2, 2)
        };
        grid.Style = gridStyle;
        grid.Columns.Add(6);

        // Distribute column widths dynamically
        foreach (PdfGridColumn column in grid.Columns)
        {
            column.Width = columnWidth;
        }

        // Add header
        var headerRow = grid.Headers.Add(1);
        headerRow.Cells[0].Value = "Datum";
        // Only the first header cell gets a 9-point bold font; the rest keep the grid's 7-point
        // font.
        headerRow.Cells[0].Style.Font = _PdfHelper.GetFont(9, PdfFontStyle.Bold);
        headerRow.Cells[1].Value = "Aanwezig";
        headerRow.Cells[2].Value = "Schutter";
        headerRow.Cells[3].Value = "Gast-schutter";
        headerRow.Cells[4].Value = "Wedstrijd schutter";
        headerRow.Cells[5].Value = "Aantal schoten";

        var stringFormat = new PdfStringFormat
        {
            LineAlignment = PdfVerticalAlignment.Middle,
            Alignment = PdfTextAlignment.Center
        };

        // Fetch attendance history
        var daysInMonth = 30;
        // This works out the last day of the month. April, June, September and November get 30
        // days, and all other months except February get 31. February gets 29 when the year
        // divides by 4, as in 2024, and 28 otherwise.
        if (date.Month == 4 || date.Month == 6 || date.Month == 9 || date.Month == 11) daysInMonth = 30;
        else if (date.Month == 2)
        {
            if (date.Year % 4 == 0)
                daysInMonth = 29;
            else
                daysInMonth = 28;
        }
        else
            daysInMonth = 31;

        // Ending at 23:59:59 on the last day makes the range include the whole final day.
        var endDate = new DateTime(date.Year, date.Month, daysInMonth, 23, 59, 59);
        var startDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
        var attendanceHistories = await AttendanceHistoryManager.GetAttendanceByMemberGuidBetweenDates(Guid.Empty, startDate, endDate);

        foreach (var attendance in attendanceHistories)
        {
            // Add a row
            var row = grid.Rows.Add();
            // "H:m" does not zero-pad, so 9:05 prints as "9:5".
            row.Cells[0].Value = attendance.EntryDateTime.ToString("dd-MM-yyyy : H:m");
            row.Cells[1].Value = attendance.Attended ? "X" : "";
            row.Cells[2].Value = attendance.IsMemberShooter ? "X" : "";
            row.Cells[3].Value = attendance.IsGuestShooter ? "X" : "";
            row.Cells[4].Value = attendance.IsMatchShooter ? "X" : "";
            row.Cells[5].Value = attendance.Shots.ToString();

            // Apply alignment to all cells except the first
            for (int i = 1; i < row.Cells.Count; i++)
            {
                row.Cells[i].StringFormat = stringFormat;
            }
        }

        // Draw the grid
        var result = grid.Draw(page, new PointF(0.0f, yOffset));

        // Update the yOffset below the grid
        yOffset = result.Bounds.Bottom + 5; // Add padding

        // The offset handed back is the grid's bottom edge plus 5 points, which also covers any
        // pages the grid ran onto.
        return yOffset;
    }
}
