/*
 * Draws the sections of a weapons handout PDF report as Syncfusion grids. Draw loads the handout
 * history for a date and, for each record, looks up shooter, member and weapon data before adding
 * a six-column row. DrawFree and DrawCompetition each draw a single bold heading cell that carries
 * the date. Each method draws at x 10 and the given yOffset, and returns the y just below its
 * grid, so a caller can pass that value as the next yOffset to stack sections.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;

using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

internal partial class WeaponsHandoutOverviewReport
{
    /// <summary>
    /// Returns yOffset plus the drawn grid's height. For example, a yOffset of 120 and a grid 45
    /// high give 165.
    /// </summary>
    public async Task<float> Draw(DateTime date, PdfPage page, float yOffset)
    {
        PdfGrid pdfGrid = new();

        PdfGridStyle style = new();
        style.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        pdfGrid.Style = style;

        // The cell indices below follow this column order: user name, name, description, weapon
        // number, return column, and the last column.
        pdfGrid.Columns.Add(6);

        PdfStringFormat stringFormatCenter = new();
        stringFormatCenter.Alignment = PdfTextAlignment.Left;
        stringFormatCenter.LineAlignment = PdfVerticalAlignment.Middle;

        pdfGrid.Columns[0].Format = stringFormatCenter;
        pdfGrid.Columns[0].Width = _Lid_Nr_Width;

        pdfGrid.Columns[1].Format = stringFormatCenter;
        pdfGrid.Columns[1].Width = _Naam_Width;

        pdfGrid.Columns[2].Format = stringFormatCenter;
        pdfGrid.Columns[2].Width = _WapenOmschrijvingEnType_Width;

        pdfGrid.Columns[3].Format = stringFormatCenter;
        pdfGrid.Columns[3].Width = _Nummer_Width;

        pdfGrid.Columns[4].Format = stringFormatCenter;
        pdfGrid.Columns[4].Width = _DatumIn_Width;

        pdfGrid.Columns[5].Format = stringFormatCenter;
        pdfGrid.Columns[5].Width = _DatumUit_Width;
        
        // Each record costs three more awaited queries, run one after another.
        List<WeaponsHandoutHistory> weaponsHandoutHistoryList = await App.Engine.Database.GetWeaponsHistory(date);
        foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistoryList)
        {
            ShooterDataModel? shooterDataModel = await App.Engine.Database.GetShooterDataModel(weaponsHandoutHistory.UserName, false);
            // A record with no shooter, member or weapon found is dropped from the report. The row
            // is only added after all three checks pass, so a dropped record leaves no empty row.
            if (shooterDataModel == null)
                continue;

            MemberData? memberData = await App.Engine.Database.GetMemberData(weaponsHandoutHistory.UserName);
            if (memberData == null)
                continue;

            Weapons? weapons = await App.Engine.Database.GetWeapons(weaponsHandoutHistory.WeaponUniqueID);
            if (weapons == null)
                continue;

            PdfGridRow gridRow = pdfGrid.Rows.Add();
            gridRow.Cells[0].Value = weaponsHandoutHistory.UserName;

            gridRow.Cells[1].Value = memberData.Initials_LastName;
            // The Schutter flag picks the name cell's background. When it is false, the cell gets
            // the same light red as the UITGELEEND cell.
            gridRow.Cells[1].Style.BackgroundBrush = new PdfSolidBrush(shooterDataModel.Schutter ? Color.FromArgb(255, 255, 251, 232) : Color.FromArgb(255, 255, 205, 205));
            
            gridRow.Cells[2].Value = weapons.Description;

            gridRow.Cells[3].Value = weapons.WeaponNumber;

            // This reads the history record's return time, not the weapon's current flag. A loan
            // not yet returned shows UITGELEEND in the return column and its checkout time in the last
            // column. A returned one shows its return time and leaves the last column empty.
            if (!weaponsHandoutHistory.ReturnDateTime.HasValue)
            {
                gridRow.Cells[4].Value = "UITGELEEND";
                gridRow.Cells[4].Style.BackgroundBrush = new PdfSolidBrush(Color.FromArgb(255, 255, 205, 205));

                // Formats as day-month-year with a 24-hour time, for example "03-07-2023 09:15".
                gridRow.Cells[5].Value = weaponsHandoutHistory.CheckedOutDateTime.Value.ToString("dd-MM-yyyy HH:mm");
            }
            else
            {
                if (!weaponsHandoutHistory.ReturnDateTime.HasValue)
                {
                    Console.WriteLine("Strange, there is no Handout and the ReturnDateTime = null");
                    continue;
                }

                // Returned loans fill only the return column and leave the last column blank.
                gridRow.Cells[4].Value = weaponsHandoutHistory.ReturnDateTime.Value.ToString("dd-MM-yyyy HH:mm");
            }
        }

        // The grid is placed at x 10, matching the heading grids.
        RectangleF bounds = pdfGrid.Draw(page, new PointF(10, yOffset)).Bounds;
        float returnY = bounds.Height + yOffset;
        return returnY;
    }

    /// <summary>
    /// Draws one bold heading cell for standard loans during shooting exercises. The layout is
    /// built and drawn synchronously inside the async signature.
    /// </summary>
    public async Task<float> DrawFree(DateTime date, PdfPage page, float yOffset)
    {
        PdfGrid pdfGrid = new();

        PdfGridStyle style = new();
        style.Font = _PdfHelper.GetFontBold(7);
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        pdfGrid.Style = style;

        pdfGrid.Columns.Add(1);

        PdfGridRow gridRow = pdfGrid.Rows.Add();

        PdfStringFormat stringFormatLeft = new();
        stringFormatLeft.Alignment = PdfTextAlignment.Left;

        // The date is formatted the same way as the dates in the history rows.
        gridRow.Cells[0].Value = $"(Standaard uitleen tijdens schietoefeningen) Datum: {date:dd-MM-yyyy}";
        gridRow.Cells[0].StringFormat = stringFormatLeft;
        // A border of width 2 on every side sets the heading apart from the thinner rows that
        // follow.
        gridRow.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
        RectangleF bounds = pdfGrid.Draw(page, new PointF(10, yOffset)).Bounds;
        float returnY = bounds.Height + yOffset;
        return returnY;
    }

    /// <summary>
    /// Has the same layout and return value as DrawFree and differs only in the heading text, which
    /// marks competition loans.
    /// </summary>
    public async Task<float> DrawCompetition(DateTime date, PdfPage page, float yOffset)
    {
        PdfGrid pdfGrid = new();

        PdfGridStyle style = new();
        style.Font = _PdfHelper.GetFontBold(7);
        style.CellPadding = new PdfPaddings(2, 2, 2, 2);
        pdfGrid.Style = style;

        pdfGrid.Columns.Add(1);

        PdfGridRow gridRow = pdfGrid.Rows.Add();

        PdfStringFormat stringFormatLeft = new();
        stringFormatLeft.Alignment = PdfTextAlignment.Left;

        gridRow.Cells[0].Value = $"(Uitgeleend voor wedstrijden) Datum: {date:dd-MM-yyyy}";
        gridRow.Cells[0].StringFormat = stringFormatLeft;
        gridRow.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
        // The returned y lets the next section start directly below this heading.
        RectangleF bounds = pdfGrid.Draw(page, new PointF(10, yOffset)).Bounds;
        float returnY = bounds.Height + yOffset;
        return returnY;
    }
}
