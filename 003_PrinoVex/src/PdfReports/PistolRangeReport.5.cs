/*
 * Builds the rifle range section of the report as a stack of Syncfusion grids drawn top to bottom
 * on one PDF page. GenerateRiffleRangeReport runs four steps in a fixed order, and each step
 * receives the vertical position returned by the previous one. The steps share the class's Table
 * object. The first three each replace Table.PdfGrid with a new grid, and the totals step derives
 * its column widths from the grid left there by the data step. Attendee data comes from
 * Table.Attendees, _Attendees and Attendees, filtered on MovedToHistory and on attendance type
 * labels.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System.Data;
using System.Data.Common;
using PrinoVex.Database;
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using PrinoVex.WpfPages.Models;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class PistolRangeReport
{
    /// <summary>
    /// Each call returns a y coordinate below its own output, so every table starts where the
    /// previous one ended. The totals step must also follow the data step, because it reads the
    /// grid that step leaves in Table.PdfGrid.
    /// </summary>
    internal async Task<float> GenerateRiffleRangeReport(PdfPage page, float yOffset, DateTime date)
    {
        yOffset = await HeaderTableRiffleRange(page, yOffset, date);
        yOffset = await Header2TableRiffleRange(page, yOffset, date);
        yOffset = await GenerateTableRiffleRangeData(page, yOffset, date);
        yOffset = await GenerateTableRiffleRangeTotals(page, yOffset, date);

        return yOffset;
    }

    private async Task<float> HeaderTableRiffleRange(PdfPage page, float yOffset, DateTime date)
    {
        PdfGridRow row;
        int i;
        RectangleF bounds;
        
        // Assigning to Table.PdfGrid as well as to the local makes this grid the shared one until
        // the next step replaces it.
        var table = Table.PdfGrid = new PdfGrid();

        // 1. Define columns
        int columnCount = 6;
        table.Columns.Add(columnCount);

        #region Headers
        // Header Row 1
        row = table.Rows.Add();
        
        // The single row holds no values. With white borders it draws as blank space one row high,
        // which pushes later tables down.
        for (i = 0; i < row.Cells.Count; i++)
        {
            row.Cells[i].Style.Borders.All = PdfPens.White;
        }
        #endregion
        
        // 3. Draw the grid
        bounds = ((PdfLayoutResult)table.Draw(
            page,
            new PointF(_PdfHelper.LeftPadding, yOffset))
        ).Bounds;

        // Adds the drawn height to the start position to give the y coordinate just below the
        // grid.
        return bounds.Height + yOffset;
    }

    private async Task<float> Header2TableRiffleRange(PdfPage page, float yOffset, DateTime date)
    {
        PdfGridRow row;
        PdfStringFormat format;
        List<AttendanceHistory> attendees;
        List<CaliberTypes> caliberTypes;
        List<WeaponTypes> weaponTypes;
        WeaponTypes? RWS;
        WeaponTypes? KWS;
        WeaponTypes? AWS;
        List<Guid> manualAttendance;
        List<EnumRangeType> attendanceTypes;
        List<AttendanceHistory> DGL;
        List<AttendanceHistory> Special_DGL;
        List<AttendanceHistory> Ind_Sch;
        List<AttendanceHistory> AWS_machine;
        RectangleF bounds = default;
        var reports = new List<ReportData>();        
        var labels = new List<string>()
        {
            "Aanwezigen DGL",
            "Aanwezigen Special DGL",
            "Aanwezigen VIP",
            "Aanwezigen Individuele Schutters",
            "Aanwezigen DIP", // Individuele Pioniers
            "Aanwezigen AWS",
            "Aanwezigen totaal",
            "",
        };

        // The first label is not blank, so the body runs on the first pass and returns from inside
        // the loop. The return after the loop is reached only if every label were blank.
        foreach (var label in labels)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                reports.Add(new ReportData());
                continue;
            }

            weaponTypes = await _BasisService.GetWeaponTypesAsync();
            
            // Each list keeps attendees with at least one attendance type whose label equals one
            // of the listed strings exactly, so the matching is case sensitive.
            DGL = [.. Table.Attendees.Where(x => x.AttendanceTypes.Any(y => y.Label is "DGL"))];
            Special_DGL = [.. Table.Attendees.Where(x => x.AttendanceTypes.Any(y => y.Label is "Special" or "Verlenging"))];
            Ind_Sch = [.. Table.Attendees.Where(x => x.AttendanceTypes.Any(y => y.Label is "Individueel" or "Bezorgd"))];
            AWS_machine = [.. Table.Attendees.Where(x => x.AttendanceTypes.Any(y => y.Label is "Machine Hand" or "Machine Met Relatie"))];


            // Lowercases and trims NameShort, then looks for the substring anywhere in it, so a
            // short name such as "RWS-LM" matches "rws". FirstOrDefault yields null when nothing
            // matches.
            RWS = weaponTypes.FirstOrDefault(x => x.NameShort.ToLower().Trim().Contains("rws"));
            
            KWS = weaponTypes.FirstOrDefault(x => x.NameShort.ToLower().Trim().Contains("kws"));
            
            AWS = weaponTypes.FirstOrDefault(x => x.NameShort.ToLower().Trim().Contains("aws"));
            
            // 1. Define columns
            var table = Table.PdfGrid = new PdfGrid();
            int columnCount = 8;
            table.Columns.Add(columnCount);

            #region Headers
            // Header Row 1
            row = table.Rows.Add();
            format = new PdfStringFormat
            { Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Middle };

            // Only attendees with MovedToHistory set are counted in the header text.
            attendees = Table.Attendees.Where(x => x.MovedToHistory).ToList();
            string header2_R1_C3 = $"Schermer {date.ToDateString()}";
            string header2_R1_C4 = $"2025-11-07 - 08:00 tot 09:19";
            string header2_R1_C7 = $"Aanwezigen: {attendees.Count}";
            
            row.Cells[3].Value = header2_R1_C3;
            row.Cells[3].Style.Font = _PdfHelper.GetFont(10f);
            row.Cells[4].Value = header2_R1_C4;
            row.Cells[4].Style.Font = _PdfHelper.GetFont(10f);
            #endregion

            row = table.Rows.Add();
            row.Cells[5].Value = $"{header2_R1_C7}";
            row.Cells[5].StringFormat = format;
            row.Cells[5].Style.Font = _PdfHelper.GetFont(10f);
            
            // Here row refers to the second row, so only that row gets white borders.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                row.Cells[i].Style.Borders.All = PdfPens.White;
            }

            // This table is drawn at the incoming yOffset, directly below the tables drawn above
            // it.
            float yOffset2 = yOffset;
            
            row = table.Rows.Add();
            var attFormat = new PdfStringFormat { Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle };
            attendees = [.. Table.Attendees.Where(x => x.MovedToHistory)];
            // Reads the first attendee in the filtered list. If no attendee has MovedToHistory
            // set, the row stays empty.
            if (attendees.Count > 0)
            {
            // Joins the name parts with a space and the member number and STN with "@".
            // string.Join writes a null part as an empty string.
            row.Cells[0].Value = string.Join(" ", attendees[0].First_name, attendees[0].Last_Name);
            row.Cells[0].StringFormat = attFormat;
            row.Cells[1].Value = string.Join("@", attendees[0].MemberNumber, attendees[0].STN);
            foreach (var type in attendees[0].AttendanceTypes)
                row.Cells[2].Value += type.Label.PadRight(2, ' ');
            row.Cells[2].StringFormat = attFormat;
            // The short name is written twice, separated by a space. A null CaliberTypes or
            // WeaponTypes throws here despite the null-forgiving operator.
            row.Cells[3].Value = $"{attendees[0].CaliberTypes!.NameShort} {attendees[0].CaliberTypes!.NameShort}";
            row.Cells[3].StringFormat = attFormat;
            row.Cells[4].Value = $"{attendees[0].WeaponTypes!.NameShort} {attendees[0].WeaponTypes!.NameShort}";
            row.Cells[5].Value = attendees[0].Department;
            row.Cells[6].Value = attendees[0].CreatedAt.ToString();
            row.Cells[6].StringFormat = attFormat;
            row.Cells[7].Value = $"{attendees[0].MilitaryGroupTypes.NameShort}";
            row.Cells[7].StringFormat = attFormat;
            }
            for (int i = 0; i < row.Cells.Count; i++)
            {
                row.Cells[i].Style.Font = _PdfHelper.GetFont(7f);
                row.Cells[i].Style.Borders.All = PdfPens.White;
            }
            
            // 3. Draw the grid
            bounds = ((PdfLayoutResult)table.Draw(
                page,
                new PointF(_PdfHelper.LeftPadding, yOffset2))
            ).Bounds;
            // Clearing the rows keeps the eight column definitions, so the same grid is refilled
            // with the fixed rows and the nested table for a second draw.
            table.Rows.Clear();

            row = table.Rows.Add();
            row.Cells[0].Value = "2.4 LM 25X50A";
            row.Cells[1].Value = "";

            row = table.Rows.Add();
            row.Cells[0].Value = "GP 35";
            row.Cells[1].Value = "24 COMMANDANT";

            row = table.Rows.Add();
            row.Cells[0].Value = "58 GP 35 CFS/25X50A SV BP RWS LM-R";
            row.Cells[1].Value = "24 COMMANDANT";

            // 4. Create the SubCategory Grids
            PdfGrid subTable1 = new PdfGrid();
            subTable1.Columns.Add(8);
            
            #region Cell Data
            // Unlike the header rows, this loop takes every attendee in Table.Attendees, whatever
            // its MovedToHistory value.
            foreach (var item in Table.Attendees)
            {
                row = subTable1.Rows.Add();
                row.Cells[0].Value = item.MemberNumber; // Nummer
                row.Cells[1].Value = string.Join(" ", item.First_name, item.Last_Name); // Volledige naam
                foreach (var type in item.AttendanceTypes)
                    row.Cells[2].Value += type.Label.PadRight(2, ' ');
                row.Cells[3].Value = $"{item.CaliberTypes!.NameShort} {item.CaliberTypes!.NameShort}"; // Calibers
                row.Cells[4].Value = $"{item.WeaponTypes!.NameShort} {item.WeaponTypes!.NameShort}"; // Wapens
                row.Cells[5].Value = item.Department; // Regiment
                row.Cells[6].Value = "";
                // Iterates over the characters of NameShort, so "ABC" becomes "A B C ".
                foreach(var type in item.MilitaryGroupTypes!.NameShort)
                    row.Cells[7].Value += type.ToString().PadRight(2, ' ');
                row.Cells[7].StringFormat = format;

                // Runs after cell 7 gets the centered format and replaces it, so every cell of the
                // nested row ends up left aligned.
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    row.Cells[i].StringFormat = new PdfStringFormat(PdfTextAlignment.Left);
                }
            }
            #endregion

            // ADD the SUBGRIDS IN THE CELLS
            int subGridRowIndex = 1;
            // The row used from here on is a new row of the main table.
            row = table.Rows.Add();
            var cell2 = row.Cells[7];
            var style2 = new PdfGridCellStyle
            {
                Borders = new PdfBorders()
                    { Top = PdfPens.Transparent, Left = PdfPens.Transparent, Right = PdfPens.Transparent, Bottom = PdfPens.Transparent }
            };
            // 5. Add Grid 1 in column index 1
            row.Cells[subGridRowIndex].StringFormat = format;
            row.Cells[subGridRowIndex].Style = style2;
            // Setting a PdfGrid as a cell value nests the attendee table inside column 1 of the
            // main grid.
            row.Cells[subGridRowIndex].Value = subTable1;
            
            cell2 = row.Cells[++subGridRowIndex];
            
            // Column 2 gets the same transparent borders as the nested cell.
            cell2.Style = style2;
            
            // 3. Draw the grid
            var gridResult = table.Draw(
                page,
                new PointF(_PdfHelper.LeftPadding, bounds.Bottom + 2)
            );
            // The second draw starts two points below the bottom of the first. Its bounds.Bottom
            // is returned as an absolute position, rather than as height plus offset.
            bounds = gridResult.Bounds;

            return bounds.Bottom;
        }

        return bounds.Height;
    }

    private async Task<float> GenerateTableRiffleRangeTotals(PdfPage page, float yOffset, DateTime date)
    {
        var sizes = new List<int>() { 6, 14, 26, };
        var font = _PdfHelper.GetFont(7f);
        PdfGrid tableBottom;
        PdfGridRow row;
        PdfStringFormat format;
        List<AttendanceHistory> attendees;
        float columnAverage1;
        float columnAverage2;
        RectangleF bounds;
        SizeF textSize;
        
        (var requiredRowWidth, tableBottom) = Table.PdfGrid.SetColumnWidthsBasedOnData(sizes);
        // The grid and its widths come from SetColumnWidthsBasedOnData, called with 6, 14 and 26
        // on the grid the data step stored in Table.PdfGrid.
        tableBottom.Style.Font = _PdfHelper.GetFont(7f);
        tableBottom.Style.Borders = new PdfBorders { All = PdfPens.Black };

        row = tableBottom.Rows.Add();
        // The x position is half the mean width, since 1/2 is applied left to right as (average *
        // 1) / 2. Widths summing to 300 over three sizes give 100, then 50.
        columnAverage1 = requiredRowWidth.Sum() / sizes.Count;
        columnAverage2 = columnAverage1 * 1/2;
        textSize = font.MeasureString("a");
        
        // Footer
        row.Cells[0].Value = "Afgemeld";
        row.Cells[0].ColumnSpan = 2;
        // Overwrites the "Afgemeld" text set just before. The cell spans columns 0 and 1.
        row.Cells[0].Value = $"Aanwezigen: {_Attendees.Count(x => x.MovedToHistory)}";

        row.Cells[1].Value = $"Afgemeld";
        // Writes the character count of cell 0's text, so "Aanwezigen: 12" gives "14".
        row.Cells[2].Value = $"{row.Cells[0].Value.ToString().Length}";
        row.Cells[5].Value = $"";

        // Totals per column
        row = tableBottom.Rows.Add();
        format = new PdfStringFormat { Alignment = PdfTextAlignment.Center };
        attendees = _Attendees.Where(x => x.MovedToHistory).ToList();
        // Cells up to index 5 are written, so the returned grid must have at least six columns.
        for (var i = 0; i < 6; i++)
        {
            // For column i, counts the attendees that have more than i types. For example,
            // attendees with 1 and 3 types give column 0 = 2, column 1 = 1, and column 3 = 0.
            row.Cells[i].Value = attendees
                .Count(x => x.AttendanceTypes.Count() > i)
                .ToString();
            row.Cells[i].StringFormat = format;
            row.Cells[i].Style.Font = _PdfHelper.GetFontBold(10f);
        }

        // Drawn at the half-average x rather than at the left padding used by the other tables.
        bounds = ((PdfLayoutResult)tableBottom.Draw(
            page,
            new PointF(columnAverage2, yOffset))
        ).Bounds;

        return bounds.Height + yOffset;
    }

    private async Task<float> GenerateTableRiffleRangeData(PdfPage page, float yOffset, DateTime date)
    {
        var reports = new List<ReportData>();
        var labels = new List<string>()
        {
            "Aanwezigen DGL",
            "Aanwezigen Special DGL",
            "Pistool 9 mm",
            "Pistool .45 ACP (GP 35)",
            "Pistool 10 mm Auto (DIP)",
            "Aanwezigen Individuele Schutters",
            "Aanwezigen Individuele Pioniers",
            "Aanwezigen AWS",
            "Aanwezigen totaal",
        };

        foreach (var label in labels)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                reports.Add(new ReportData());
                continue;
            }
            
            // Checks, ignoring case, whether the caliber's label contains the report label, and
            // the first match wins. A caliber labelled "Pistool 9 mm Para" would match "Pistool 9
            // mm".
            var caliberType = CaliberTypes.FirstOrDefault(x => x.Label.ToLower().Contains(label.ToLower()));
        
            // When no caliber matches, the entry gets a new Guid, and its total compares CaliberId
            // with null instead of with that Guid.
            reports.Add(new ReportData()
            {
                CaliberType = new CaliberTypes()
                {
                    Id = caliberType?.Id ?? Guid.NewGuid(),
                    Label = label
                },
                Total = Attendees.Count(x => x.CaliberId == caliberType?.Id)
            });
        }
        
        // 1. Define columns
        var table = Table.PdfGrid = new PdfGrid();
        // The grid stored in Table.PdfGrid here ends up with eight columns and two empty rows. It
        // is not drawn, but GenerateTableRiffleRangeTotals reads it next.
        int columnCount = 8;
        table.Columns.Add(columnCount);

        #region Headers
        // Header Row 1
        var row = table.Rows.Add();
        #endregion

        row = table.Rows.Add();

        // Returns the incoming position unchanged, because nothing is drawn in this step.
        return yOffset;
    }
}
