/*
 * Builds a six-column PDF table of weapon handouts that matter for one day and draws it on a page
 * starting at a given vertical offset. History records are loaded from the database. Each record
 * is looked up against its shooter, member and weapon and becomes one row. The grid is then
 * padded, given justified text and drawn, and the bottom of its drawn bounds is returned to the
 * caller.
 */
namespace PrinoVex.PdfReports
{
    #region Using directives

    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using PrinoVex.Database.Models;
    using PrinoVex.Service;
    using Microsoft.Extensions.Logging.Abstractions;
    using Syncfusion.Drawing;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Grid;
    using Syncfusion.Pdf.Graphics;
    using ApplicationContext=Data.ApplicationContext;

    #endregion

    partial class WeaponsHandoutOverviewReport
    {
        #region Methods

        /// <summary>
        /// Returns the page y-coordinate where the table ends (the bottom of its bounds on the last page drawn), so
        /// the caller can place the next content below it.
        /// </summary>
        public async Task<float> Draw(PdfPage page, DateTime date, float yOffset)
        {
            PdfGrid gridResult = new PdfGrid();
            gridResult.Columns.Add(6);

            using var db = new Data.ApplicationContext();

            // A record is included if it was handed out on the day, handed out on or before the
            // day and never handed in (HandinDate is DateTime.MinValue), or handed in on the day.
            // For example, for the 5th, a weapon out since the 3rd and not returned is listed, but
            // one out on the 3rd and returned on the 4th is not.
            foreach (var item in await db.WeaponsHandoutHistory.Where(a => (a.HandoutDate.Date == date.Date)
                                                                    || (a.HandoutDate.Date <= date.Date &&
                                                                        a.HandinDate == DateTime.MinValue)
                                                                    || (a.HandinDate.Date == date.Date)).ToListAsync())
            {
                // Three awaited lookups run one after another for each record.
                ShooterDataModel? shooter = await new ShooterService().GetShooterFromShooterId(item.Lid_NR);
                PrinoVex.Models.MemberData? member = await new MemberService().GetMemberFromMemberId(shooter?.MemberId);
                Weapons? weapon = await GetWeapon(item.WeaponId);

                PdfGridRow? rowItem = gridResult.Rows.Add();
                rowItem.Cells[0].Value = shooter?.Lid_NR.ToString();
                rowItem.Cells[1].Value = member?.FullName;
                rowItem.Cells[2].Value = weapon.WeaponModel + " " + weapon.WeaponVendor + " " + weapon.WeaponRegistration;
                rowItem.Cells[3].Value = weapon.WeaponClubNumber.ToString();
                // The format string puts the date and the time on separate lines inside the cell.
                rowItem.Cells[4].Value = item.HandoutDate.ToString("dd-MM-yyyy\r\nHH:mm:ss");
                // DateTime.MinValue means the weapon has not been handed in, so the cell is left
                // empty.
                rowItem.Cells[5].Value = item.HandinDate == DateTime.MinValue ? "" : item.HandinDate.ToString("dd-MM-yyyy\r\nHH:mm:ss");

                // The member is disposed only after its name has been copied into the row.
                member?.Dispose();
            }

            if (gridResult != null)
            {
                gridResult.Style.CellPadding.Left = gridResult.Style.CellPadding.Right = 10;
                gridResult.Style.CellPadding.Top = gridResult.Style.CellPadding.Bottom = 5;

                PdfStringFormat format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Justify;
                // Setting the string format on the default style applies justified alignment to
                // every cell.
                gridResult.Style.DefaultStyle.StringFormat = format;

                // Drawing starts 10 points from the left edge at yOffset; Bounds.Bottom is where
                // the table ends on the last page it was drawn on.
                RectangleF result=gridResult.Draw(page, new PointF(10, yOffset)).Bounds;
                float bounds = result.Bottom;
                return bounds;
            }

            return 0;
        }

        #endregion
    }
}
