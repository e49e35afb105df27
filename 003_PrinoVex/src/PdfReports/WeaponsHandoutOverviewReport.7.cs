/*
 * Builds and draws a six-column PDF table of the weapons history for one date. Each history record
 * becomes a row, filled from a member lookup and a weapon lookup. The table is drawn from the
 * current _yPos, and its bottom edge is returned.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PrinoVex.Database.Models;
using Microsoft.UI.Dispatching;
using static App;
using Syncfusion.Drawing;
using PrinoVex.Models;

namespace PrinoVex.PdfReports
{
    partial class WeaponsHandoutOverviewReport
    {
        /// <summary>
        /// The returned float is the bottom y-coordinate of the drawn table, so the caller can
        /// place later content below it.
        /// </summary>
        public async Task<float> DrawOnDate(DateTime date)
        {
            PdfGrid grid = new PdfGrid();

            var gridStyle = new PdfGridStyle();
            gridStyle.Font = _PdfHelper.GetFont(7);
            gridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            grid.Style = gridStyle;

            grid.Columns.Add(6);

            // One shared format object gives every column left-aligned, vertically centred text;
            // only the widths differ.
            var format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[0].Format = format;
            grid.Columns[0].Width = _Lid_Nr_Width;
            grid.Columns[1].Format = format;
            grid.Columns[1].Width = _Naam_Width;
            grid.Columns[2].Format = format;
            grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
            grid.Columns[3].Format = format;
            grid.Columns[3].Width = _Nummer_Width;
            grid.Columns[4].Format = format;
            grid.Columns[4].Width = _DatumIn_Width;
            grid.Columns[5].Format = format;
            grid.Columns[5].Width = _DatumUit_Width;

            var history = await App.Engine.Database.GetWeaponsHistory(date);

            foreach (var wep in history)
            {
                // Each record awaits three lookups in turn, so the number of database calls grows
                // threefold with the history size.
                ShooterDataModel member = await App.Engine.Database.GetShooterRow(wep.ShooterRowGuid);
                MemberData memberData = await MemberData.Convert(member);
                Weapons weapon = await App.Engine.Database.GetWeaponByGuid(wep.WeaponsRowGuid);

                PdfGridRow row = grid.Rows.Add();
                row.Cells[0].Value = memberData.LidNr;
                row.Cells[1].Value = memberData.Naam_Voorletters_Tussenvoegsel;
                row.Cells[2].Value = weapon.Omschrijving + " " + weapon.Type;
                row.Cells[3].Value = weapon.SerienrsAsText;
                row.Cells[4].Value = wep.DateOut.ToShortDateString();
                // A record with no DateIn gets an empty cell instead of a date.
                row.Cells[5].Value = wep.DateIn?.ToShortDateString() ?? "";
            }

            // The table starts at _yPos and spans _PageWidth; the height passed is zero.
            RectangleF bounds = new RectangleF(0, _yPos, _PageWidth, 0);
            PdfLayoutResult pdfLayoutResult = _PdfHelper.DrawFlexibleGrid(grid, bounds);
            return pdfLayoutResult.Bounds.Bottom;
        }
    }
}
