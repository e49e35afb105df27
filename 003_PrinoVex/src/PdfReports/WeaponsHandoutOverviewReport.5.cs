/*
 * Builds a six-column PDF table of weapon handouts for one date and draws it on the current page,
 * followed by a signature block. For each history entry it looks up the member and the weapon,
 * then fills one row with member number, full name, weapon description, club number, handout time
 * and hand-in time. The table is drawn from the top page margin. The signature is written on the
 * page where the table ended.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Drawing;

namespace PrinoVex.PdfReports;

partial class WeaponsHandoutOverviewReport
{
    /// <summary>
    /// Returns the vertical position just below the signature, measured on the page where the table
    /// ended.
    /// </summary>
    internal async Task<float> CreateFilesAsync(DateTime date)
    {
        var NextY = 0F;
        PdfGrid wapenUitgifteTabel = new PdfGrid();

        PdfGridStyle MyTableStyle = new PdfGridStyle();
        MyTableStyle.Font = (PdfFont)_PdfHelper.GetFont(7, PdfFontStyle.Regular);

        MyTableStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
        wapenUitgifteTabel.Style = MyTableStyle;

        // Six columns, matching the cell indexes 0 to 5 filled in the loop below.
        wapenUitgifteTabel.Columns.Add(6);

        PdfStringFormat DefaultFormat = new PdfStringFormat();
        DefaultFormat.Alignment = PdfTextAlignment.Left;
        DefaultFormat.LineAlignment = PdfVerticalAlignment.Middle;

        wapenUitgifteTabel.Columns[0].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[0].Width = _Lid_Nr_Width;

        wapenUitgifteTabel.Columns[1].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[1].Width = _Naam_Width;

        wapenUitgifteTabel.Columns[2].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[2].Width = _WapenOmschrijvingEnType_Width;

        wapenUitgifteTabel.Columns[3].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[3].Width = _Nummer_Width;

        wapenUitgifteTabel.Columns[4].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[4].Width = _DatumIn_Width;

        wapenUitgifteTabel.Columns[5].Format = DefaultFormat;
        wapenUitgifteTabel.Columns[5].Width = _DatumUit_Width;

        var weaponHandoutEntries = await App.Engine.Database.GetWeaponsHistory(date);

        PdfGridRow Header;
        //Adds row in the grid
        foreach (var weaponHandoutEntry in weaponHandoutEntries)
        {
            // Each entry needs three awaited lookups, run one after another, before its row is
            // added.
            var shooterEntry = await App.Engine.Database.GetMemberDataByMemberGuid(weaponHandoutEntry.MemberRowGuid);
            var shooter = await MemberData.Convert(shooterEntry);
            var weaponEntry = await App.Engine.Database.GetWeaponByGuid(weaponHandoutEntry.WeaponsRowGuid);

            Header = wapenUitgifteTabel.Rows.Add();
            Header.Cells[0].Value = shooterEntry.Lid_NR.ToString();
            Header.Cells[1].Value = shooter.FullName;
            // Model, vendor and registration are joined with single spaces into one description
            // cell.
            Header.Cells[2].Value = $"{weaponEntry.WeaponModel} {weaponEntry.WeaponVendor} {weaponEntry.WeaponRegistration}";
            Header.Cells[3].Value = weaponEntry.WeaponClubNumber.ToString();
            // The embedded line break puts the date and the time on separate lines within the
            // cell.
            Header.Cells[4].Value = weaponHandoutEntry.HandoutDate.ToString("dd-MM-yyyy\r\nHH:mm:ss");
            // A hand-in date equal to DateTime.MinValue produces an empty cell instead of a date.
            Header.Cells[5].Value = weaponHandoutEntry.HandinDate == DateTime.MinValue ? "" : weaponHandoutEntry.HandinDate.ToString("dd-MM-yyyy\r\nHH:mm:ss");

            // Dispose only runs after the row's cell values have been set.
            shooter.Dispose();
            shooterEntry = null;
            shooter = null;
            weaponEntry = null;
        }
        NextY = _PdfHelper.PageMargins.Top;

        PdfGridLayoutFormat format = new PdfGridLayoutFormat();

        PdfLayoutResult gridResult = wapenUitgifteTabel.Draw(_PdfHelper.PdfPage, new RectangleF(0, NextY, _PdfHelper.PdfPage.GetClientSize().Width, 0), format);
        NextY = gridResult.Bounds.Bottom;
        // The writer is bound to gridResult.Page rather than the starting page, so the signature
        // follows the table even if the table ran onto later pages.
        PdfTextWriter _writer = new PdfTextWriter(gridResult.Page.Graphics, gridResult.Page);
        NextY = _writer.WriteSignature(NextY);
        return NextY;
    }
}
