/*
 * Builds the shot register PDF for one day's range attendance. Initialize is the entry point: it
 * draws the logo and header, then calls GetAttendance, which draws one grid of members without
 * introduced guests and collects members with guests into _membersWithGuests. Initialize then
 * calls GetGuests for each collected member, drawing that member's row with an indented guest
 * table beneath it. GetGuests first runs on a scratch page to measure height, so that a block that
 * would overflow the current page starts on a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports
{
    internal partial class ShotRegister
    {
        private PrinoVex.Helpers.PdfHelper _PdfHelper = new();
        private PrinoVex.Converters.CurrencyToDouble _c2d;
        private Microsoft.Extensions.Logging.ILogger<ShotRegister> _Log = App.Engine.LogFactory.CreateLogger<ShotRegister>();
        /// <summary>
        /// Filled only by GetAttendance and read by Initialize's guest loop, so GetAttendance has
        /// to run before that loop.
        /// </summary>
        private readonly System.Collections.Generic.List<PrinoVex.PdfReports.Models.MemberGuestDataModel> _membersWithGuests = new();

        /// <summary>
        /// Returns the last page drawn on, which becomes a later page when a guest block forced a
        /// page break. If anything outside the logo block throws, the error is logged and a new
        /// PdfPage that was never added to document is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<Syncfusion.Pdf.PdfPage> Initialize(Syncfusion.Pdf.PdfDocument document, System.DateTime date)
        {
            try
            {
                document.PageSettings.Orientation = PdfPageOrientation.Portrait;
                PdfPage page = document.Pages.Add();
                // Only the width of this rectangle is used, to place the logo 80 units in from the
                // right edge of the first page's client area.
                RectangleF headerBounds = new RectangleF(0, 0, document.Pages[0].GetClientSize().Width, 50);

                // Logo loading has its own try so that a missing or unreadable package file is
                // only logged and the register is still drawn without a logo.
                try
                {
                    Stream logoStream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");
                    MemoryStream memoryStream = new MemoryStream();
                    // The package stream is copied into a MemoryStream and the bitmap is built
                    // from that copy.
                    logoStream.CopyTo(memoryStream);
                    PdfImage logo = new PdfBitmap(memoryStream);
                    page.Graphics.DrawImage(logo, new PointF(headerBounds.Width - 80, 0), new SizeF(64, 48));
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "Failed to generate form for Shot register");
                }

                float yOffset = 0;
                _PdfHelper.HeaderTextRowCentered(page, ref yOffset, "SCHIETREGISTER SCHIETVERENIGING \"VOORBEELD\" VOORBEELDSTAD");
                _PdfHelper.EmptyRow(page, ref yOffset, 10);
                _PdfHelper.EmptyRow(page, ref yOffset, 10);

                // size.Width works as a running x position along the header line: each label's
                // measured width is added so the next label starts after it.
                SizeF size = _PdfHelper.PrintData(page, ref yOffset, "DATUM:___________", 10, 7, null, false, false);
                size.Width += 10;
                // The filled-in values are drawn 2 units above the labels' line so they sit on the
                // underscores. They use their own offset copy so the label row's yOffset is not
                // moved by them.
                float valueOffset = yOffset - 2;
                // The value is placed relative to the label end. For example, a DATUM label 60
                // wide makes size.Width 70, so the date starts at x = 30, over the underscores.
                _PdfHelper.PrintData(page, ref valueOffset, DateTime.Now.ToString("dd-MM-yyyy"), size.Width - 40, 7, null, false, false);
                size.Width += _PdfHelper.PrintData(page, ref yOffset, "BESTUURSLID / LID:___________________________________________", size.Width, 7, null, false, false).Width;
                _PdfHelper.PrintData(page, ref valueOffset, App.Engine.LoggedOnUser.FullName, size.Width - 150, 7, null, false, false);
                // This is the only header call passing true, and it ends the header line before
                // the 20 units of spacing below.
                size.Width += _PdfHelper.PrintData(page, ref yOffset, "PARAAF:______________", size.Width, 7, null, true, false).Width;
                yOffset += 20;

                yOffset = await GetAttendance(page, yOffset, date);
                _PdfHelper.EmptyRow(page, ref yOffset, 10);

                // Each member's block is measured before it is drawn. It is first laid out on a
                // throwaway document from the current yOffset, and the returned bottom position is
                // compared to the page height.
                foreach (MemberGuestDataModel memberGuestData in _membersWithGuests)
                {
                    PdfDocument measureDocument = new PdfDocument();
                    PdfPage measurePage = measureDocument.Pages.Add();
                    float requiredHeight = await GetGuests(measurePage, yOffset, date, memberGuestData);
                    measureDocument.Close();

                    // If the block would end below the page, it moves to a fresh page at the top.
                    // A block taller than a whole page still gets drawn from y = 0.
                    if (requiredHeight > page.GetClientSize().Height)
                    {
                        page = document.Pages.Add();
                        yOffset = 0;
                    }

                    // Drawing again repeats the introducee database query made during the
                    // measuring pass.
                    yOffset = await GetGuests(page, yOffset, date, memberGuestData);
                    _PdfHelper.EmptyRow(page, ref yOffset, 10);
                }

                return page;
            }
            catch (Exception ex)
            {
                if (_Log.IsEnabled(LogLevel.Error))
                {
                    _Log.LogError(ex, "");
                }
                return new PdfPage();
            }
        }

        /// <summary>
        /// Draws one attending member's row at x = 10, then that member's introducees at x = 40,
        /// and returns the y just below the guest grid. It is called twice per member, once to
        /// measure and once to draw, so it should stay free of side effects other than drawing.
        /// </summary>
        private async System.Threading.Tasks.Task<float> GetGuests(Syncfusion.Pdf.PdfPage page, float yOffset, System.DateTime date, PrinoVex.PdfReports.Models.MemberGuestDataModel memberGuestData)
        {
            List<object> memberRows = new List<object>();
            // The grid takes its header row and columns from these property names in declaration
            // order. Column indexes 0 to 7 below depend on this order, which matches the row shape
            // in GetAttendance.
            memberRows.Add(new
            {
                Lidnr = memberGuestData.MemberData.Lid_nr,
                Naam = memberGuestData.MemberData.FullName,
                Binnen = memberGuestData.AttendanceHistory.EntryDate.ToString("HH:mm:ss"),
                Discipline = memberGuestData.AttendanceHistory.Discipline,
                Kaliber = memberGuestData.AttendanceHistory.Caliber,
                Aantal = memberGuestData.AttendanceHistory.Amount,
                Baan = RangeTypeToString(memberGuestData.AttendanceHistory.RangeType),
                Buiten = memberGuestData.AttendanceHistory.ExitDate.ToString("HH:mm:ss")
            });

            // Both member grids use the same column widths, which add up to
            // 30+160+35+80+80+30+30+35 = 480. Drawn at x = 10, their right edge is at 490.
            PdfGrid memberGrid = new PdfGrid();
            memberGrid.DataSource = memberRows;
            PdfGridStyle memberStyle = new PdfGridStyle();
            memberStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            memberStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            memberGrid.Style = memberStyle;

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            memberGrid.Columns[0].Format = format;
            memberGrid.Columns[0].Width = 30;
            memberGrid.Columns[1].Format = format;
            memberGrid.Columns[1].Width = 160;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            memberGrid.Columns[2].Format = format;
            memberGrid.Columns[2].Width = 35;
            memberGrid.Columns[3].Format = format;
            memberGrid.Columns[3].Width = 80;
            memberGrid.Columns[4].Format = format;
            memberGrid.Columns[4].Width = 80;
            memberGrid.Columns[5].Format = format;
            memberGrid.Columns[5].Width = 30;
            memberGrid.Columns[6].Format = format;
            memberGrid.Columns[6].Width = 30;
            memberGrid.Columns[7].Format = format;
            memberGrid.Columns[7].Width = 35;

            PdfGridLayoutResult memberResult = memberGrid.Draw(page, new PointF(10, yOffset));
            yOffset = memberResult.Bounds.Height + yOffset;

            List<IntroduceeRegister> introducees = await App.Engine.Database.GetIntroduceeRegister(memberGuestData.MemberData, date);
            List<object> guestRows = new List<object>();

            // Only members for whom HasIntroducees was true get here, so an empty list is logged
            // rather than treated as an error.
            if (introducees.Count == 0 && _Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("GUEST REGISTER PDF REPORT: Should no be here as there should be guests registerd.");
            }

            for (int index = 0; index < introducees.Count; index++)
            {
                IntroduceeRegister introducee = introducees.ElementAt(index);
                guestRows.Add(new
                {
                    Nr = index + 1,
                    Achternaam = introducee.SurName,
                    Voorletters = introducee.Initials,
                    Legitimatie = introducee.IdType,
                    Nummer = introducee.IdNumber
                });
            }

            PdfGrid guestGrid = new PdfGrid();
            guestGrid.DataSource = guestRows;
            PdfGridStyle guestStyle = new PdfGridStyle();
            guestStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            guestStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            guestGrid.Style = guestStyle;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            guestGrid.Columns[0].Format = format;
            guestGrid.Columns[0].Width = 30;
            guestGrid.Columns[1].Format = format;
            guestGrid.Columns[1].Width = 160;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            guestGrid.Columns[2].Format = format;
            guestGrid.Columns[2].Width = 35;
            guestGrid.Columns[3].Format = format;
            guestGrid.Columns[3].Width = 80;
            guestGrid.Columns[4].Format = format;
            // The guest widths add up to 30+160+35+80+145 = 450. Drawn at the indent of x = 40,
            // this grid also ends at x = 490, aligned with the member grid above.
            guestGrid.Columns[4].Width = 145;

            PdfGridLayoutResult guestResult = guestGrid.Draw(page, new PointF(40, yOffset));
            return guestResult.Bounds.Height + yOffset;
        }

        /// <summary>
        /// Sorts the day's attendance into drawn rows and deferred guest blocks. It returns the y
        /// below the drawn grid, or yOffset unchanged when every attendee brought guests or nobody
        /// attended.
        /// </summary>
        private async System.Threading.Tasks.Task<float> GetAttendance(Syncfusion.Pdf.PdfPage page, float yOffset, System.DateTime date)
        {
            List<AttendanceHistory> attendance = await App.Engine.Database.GetAllAttendenceHistory(date);
            List<object> rows = new List<object>();

            foreach (AttendanceHistory history in attendance)
            {
                // Each attendance record triggers its own member lookup and introducee check, so
                // the database is hit twice per attendee.
                MemberData member = await MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(history.MemberRowGuid));

                if (await App.Engine.Database.HasIntroducees(member))
                {
                    // Members with guests are left out of this grid entirely. Initialize draws
                    // them later, each with its own guest table.
                    _membersWithGuests.Add(new MemberGuestDataModel { MemberData = member, AttendanceHistory = history });
                }
                else
                {
                    // Times are formatted as 24-hour HH:mm:ss, so only the time of day is shown.
                    // For example, 14:05 prints as 14:05:00.
                    rows.Add(new
                    {
                        Lidnr = member.Lid_nr,
                        Naam = member.FullName,
                        Binnen = history.EntryDate.ToString("HH:mm:ss"),
                        Discipline = history.Discipline,
                        Kaliber = history.Caliber,
                        Aantal = history.Amount,
                        Baan = RangeTypeToString(history.RangeType),
                        Buiten = history.ExitDate.ToString("HH:mm:ss")
                    });
                }
            }

            // No grid is built when there are no rows, because the column setup below indexes
            // columns that a grid with no data would not have.
            if (rows.Count > 0)
            {
                PdfGrid grid = new PdfGrid();
                grid.DataSource = rows;
                PdfGridStyle style = new PdfGridStyle();
                style.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
                style.CellPadding = new PdfPaddings(2, 2, 2, 2);
                grid.Style = style;

                PdfStringFormat format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Left;
                format.LineAlignment = PdfVerticalAlignment.Middle;
                grid.Columns[0].Format = format;
                grid.Columns[0].Width = 30;
                grid.Columns[1].Format = format;
                grid.Columns[1].Width = 160;

                format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Right;
                format.LineAlignment = PdfVerticalAlignment.Middle;
                grid.Columns[2].Format = format;
                grid.Columns[2].Width = 35;
                grid.Columns[3].Format = format;
                grid.Columns[3].Width = 80;
                grid.Columns[4].Format = format;
                grid.Columns[4].Width = 80;
                grid.Columns[5].Format = format;
                grid.Columns[5].Width = 30;
                grid.Columns[6].Format = format;
                grid.Columns[6].Width = 30;
                grid.Columns[7].Format = format;
                grid.Columns[7].Width = 35;

                RectangleF bounds = grid.Draw(page, new PointF(10, yOffset)).Bounds;
                return bounds.Height + yOffset;
            }

            return yOffset;
        }
    }
}
