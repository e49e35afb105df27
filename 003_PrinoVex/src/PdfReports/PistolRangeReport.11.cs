/*
 * Builds a PDF report of range use per caliber on the shared _Document. CreateReport wraps each
 * caliber type in a ReportData. For every requested range type, it collects the selected
 * attendance records whose gun serial numbers appear in that data's serial lists. It then lets
 * each ReportData draw its sections under a caliber subheader, starting new pages as the vertical
 * offset grows. Finally it draws a totals grid and shows the saved bytes in a dialog. Totals,
 * PistolRifle and RangeOccupancy each draw one grid at a given offset and return the offset just
 * below it.
 */
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using System.Diagnostics;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PrinoVex.Services;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PointF = Syncfusion.Drawing.PointF;
using static PrinoVex.Helpers.EnumHelpers;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
        /// <summary>
        /// attendanceIds limits which attendance records reach the check lists, and rangeTypes
        /// picks which sections are drawn and in what order; with an empty rangeTypes only the
        /// caliber subheaders and the totals grid appear.
        /// </summary>
        public async Task CreateReport(List<Guid> attendanceIds, List<EnumRangeType> rangeTypes)
        {


            // Each caliber type returned here gets its own ReportData and subheader, in the order
            // of this list.
            var caliberTypes = await PistolRangeDatabaseService.GetCaliberTypes(true);
            var weaponTypes = await PistolRangeDatabaseService.GetWeaponTypes(true);
            var handgunType = weaponTypes.FirstOrDefault(t => t.TypeCode == WeaponType.Handgun);
            var rifleType = weaponTypes.FirstOrDefault(t => t.TypeCode == WeaponType.RifflePistol);
            var bowType = weaponTypes.FirstOrDefault(t => t.TypeCode == WeaponType.Bow);

            // One bucket per check group; RifleIron and RifleOptics share the fourth bucket, and
            // the same records are later handed to every caliber.
            List<AttendanceHistory> firstChecks = [];
            List<AttendanceHistory> secondChecks = [];
            List<AttendanceHistory> thirdChecks = [];
            List<AttendanceHistory> fourthChecks = [];

            List<ReportData> reportDatas = [];

            foreach (var caliberType in caliberTypes)
            {
                var data = new ReportData(caliberType, _PdfHelper);
                reportDatas.Add(data);
            }

            // An attendee can be reached through several calibers or several range types mapping
            // to one bucket, so the Contains check keeps each record from being added to a bucket
            // twice.
            foreach (var rangeType in rangeTypes)
            {
                foreach (var reportData in reportDatas)
                {
                    switch (rangeType)
                    {
                        case EnumRangeType.FirstCheck:
                            {
                                foreach (var sn in reportData._SerialNumbersFirstCheck)
                                {
                                    // Only the first attendee with a matching serial number is
                                    // considered, and it is dropped unless its Id is among the
                                    // selected attendanceIds.
                                    var attendee = _Attendees.FirstOrDefault(a => a.GunSerialNumber == sn);
                                    if (attendee is not null)
                                    {
                                        if (!firstChecks.Contains(attendee) && attendanceIds.Contains(attendee.Id))
                                            firstChecks.Add(attendee);
                                    }
                                }

                                break;
                            }
                        // Rifle25, Rifle50 and both match types all read _SerialNumbersRifleRange;
                        // they differ only in which bucket receives the attendees.
                        case EnumRangeType.Rifle25:
                            {
                                foreach (var sn in reportData._SerialNumbersRifleRange)
                                {
                                    var attendee = _Attendees.FirstOrDefault(a => a.GunSerialNumber == sn);
                                    if (attendee is not null)
                                    {
                                        if (!secondChecks.Contains(attendee) && attendanceIds.Contains(attendee.Id))
                                            secondChecks.Add(attendee);
                                    }
                                }

                                break;
                            }
                        case EnumRangeType.Rifle50:
                            {
                                foreach (var sn in reportData._SerialNumbersRifleRange)
                                {
                                    var attendee = _Attendees.FirstOrDefault(a => a.GunSerialNumber == sn);
                                    if (attendee is not null)
                                    {
                                       if (!thirdChecks.Contains(attendee) && attendanceIds.Contains(attendee.Id))
                                            thirdChecks.Add(attendee);
                                    }
                                }

                                break;
                            }
                        case EnumRangeType.RifleIron:
                        case EnumRangeType.RifleOptics:
                            {
                                foreach (var sn in reportData._SerialNumbersRifleRange)
                                {
                                    var attendee = _Attendees.FirstOrDefault(a => a.GunSerialNumber == sn);
                                    if (attendee is not null)
                                    {
                                        if (!fourthChecks.Contains(attendee) && attendanceIds.Contains(attendee.Id))
                                            fourthChecks.Add(attendee);
                                    }
                                }

                                break;
                            }
                    }
                }
            }


            // Drawing starts on a fresh page 20 points from the top, and page is replaced whenever
            // a new page is started below.
            var page = _Document.Pages.Add();
            Debug.Print(_Document.Pages.Count.ToString());
            float yOffset = 20;

            foreach (var data in reportDatas)
            {
                // CreateSubheader returns the offset below the subheader, which the checks for
                // this caliber then receive.
                yOffset = CreateSubheader(page, data._CaliberName + StringResources.Get(59), yOffset);

                foreach (var checkType in rangeTypes)
                {
                    switch (checkType)
                    {
                        case EnumRangeType.FirstCheck:
                            {
                                // Ammunition is summed over all attendees with AmmoProvided set
                                // and this caliber's id, not only the selected ones; for example,
                                // quantities 50 and 30 on this caliber plus one unflagged attendee
                                // give 80.
                                var ammoSupplied = _Attendees.Where(a => a.AmmoProvided && a.GunCaliberId == data._CaliberType.Id).Sum(a => a.AmmoProvidedQuantity);
                                data.FirstCheck(firstChecks, yOffset, ammoSupplied);
                                break;
                            }
                        case EnumRangeType.Rifle25:
                            {
                                var ammoSupplied = _Attendees.Where(a => a.AmmoProvided && a.GunCaliberId == data._CaliberType.Id).Sum(a => a.AmmoProvidedQuantity);
                                data.Rifle25Check(secondChecks, yOffset, ammoSupplied);
                                break;
                            }
                        case EnumRangeType.Rifle50:
                            {
                                var ammoSupplied = _Attendees.Where(a => a.AmmoProvided && a.GunCaliberId == data._CaliberType.Id).Sum(a => a.AmmoProvidedQuantity);
                                data.Rifle50Check(thirdChecks, yOffset, ammoSupplied);
                                break;
                            }
                        case EnumRangeType.RifleIron:
                        case EnumRangeType.RifleOptics:
                            {
                                // The range type is passed along so one shared bucket can serve
                                // both the iron-sight and optics variants.
                                data.MatchRound105(fourthChecks, checkType, yOffset);
                                break;
                            }
                    }
                }


                // check to start new page
                if (yOffset is > 500 and < 520)
                    yOffset = 530;
                // Before this, an offset strictly between 500 and 520 is pushed to 530; past 650 a
                // new page starts at 20. For example, 510 becomes 530 and stays on the page, while
                // 700 moves on to a new page.
                if (yOffset > 650)
                {
                    page = _Document.Pages.Add();
                    yOffset = 20;
                }
            }


            // totals everything
            yOffset = await Totals(page, reportDatas, yOffset);

            // The document is saved to memory and its bytes are shown in the PDF dialog;
            // Syncfusion document errors and other errors are only written to debug output, so the
            // method still completes normally.
            try
            {

                using var ms = new MemoryStream();
                _Document.Save(ms);
                var content = ms.ToArray();
                await MaterialDialog.Instance.ShowPdf(content);
            }
            catch (PdfDocumentException pde)
            {
                Debug.WriteLine("Syncfusion PdfDocumentException: " + pde.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws a header row and then one row per caliber name with three summed quantities,
        /// centered on the page, and returns the offset below the grid.
        /// </summary>
        async Task<float> Totals(PdfPage page, List<ReportData> reportDatas, float yOffset)
        {
            var grid = new PdfGrid();
            var style = new PdfGridStyle();
            style.Font = _PdfHelper.GetFont(PdfConstants.SubHeaderText, PdfFontStyle.Regular);
            style.CellPadding = new PdfPaddings(2, 2, 2, 2);
            style.BackgroundBrush = PdfBrushes.LightGray;
            grid.Style = style;


            grid.Columns.Add(4);
            grid.Columns[0].Width = 150;
            grid.Columns[1].Width = 110;
            grid.Columns[2].Width = 110;
            grid.Columns[3].Width = 110;

            PdfGridRow rgRow = grid.Rows.Add();

            // Only stringFormat2 is applied, centering the numeric cells; the header cells keep
            // the grid style.
            var stringFormat1 = new PdfStringFormat() { Alignment = PdfTextAlignment.Right };
            rgRow.Cells[0].Value = "Kaliber/Totaal";

            var stringFormat2 = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            rgRow.Cells[1].Value = "Verstrekt";
            rgRow.Cells[2].Value = StringResources.Get(179);
            rgRow.Cells[3].Value = "50m";



            // Grouping by caliber name merges any ReportData entries that share a name by adding
            // their first-check, rifle-range and 50-meter quantities.
            var aggregatedData = reportDatas
                .GroupBy(x => x._CaliberType.Name)
                .Select(g => new
                {
                    CaliberTypeName = g.Key,
                    FirstCheckAttendees = g.Sum(x => x._FirstCheckQuantity),
                    SecondCheckAttendees = g.Sum(x => x._RifleRangeQuantity),
                    ThirdCheckAttendees = g.Sum(x => x._50meterRangeQuantity)
                })
                .ToList();


            foreach (var group in aggregatedData)
            {
                PdfGridRow row = grid.Rows.Add();

                row.Cells[0].Value = group.CaliberTypeName;
                row.Cells[1].Value = group.FirstCheckAttendees.ToString();
                row.Cells[1].StringFormat = stringFormat2;
                row.Cells[2].Value = group.SecondCheckAttendees.ToString();
                row.Cells[2].StringFormat = stringFormat2;
                row.Cells[3].Value = group.ThirdCheckAttendees.ToString();
                row.Cells[3].StringFormat = stringFormat2;
            }

            // The four columns total 480 points, so on a client width of 540 the grid starts at x
            // = (540 - 480) / 2 = 30.
            RectangleF bounds = grid.Draw(page, new PointF((page.Graphics.ClientSize.Width - grid.Columns.GetWidth()) / 2f, yOffset)).Bounds;

            return bounds.Height + yOffset;
        }

        /// <summary>
        /// Draws a one-row grid at the left edge with a bold right-aligned label and the
        /// _TotalQuantityRifleRange value; it also resets _HeaderCount to 0 and returns the offset
        /// below the grid.
        /// </summary>
        async Task<float> PistolRifle(PdfPage page, float yOffset)
        {
            _HeaderCount = 0;

            var clientSize = page.Graphics.ClientSize;
            // The page width is split into ninths; the label column takes two and the value column
            // one, so a width of 540 gives columns of 120 and 60.
            float columnWidth = clientSize.Width / 9f;
            float startX = 0f;


            var pistolRifleGrid = new PdfGrid();
            var style = new PdfGridStyle();
            style.Font = _PdfHelper.GetFont(10f, PdfFontStyle.Regular);
            style.CellPadding = new PdfPaddings(2, 2, 2, 2);
            pistolRifleGrid.Style = style;

            pistolRifleGrid.Columns.Add(2);
            pistolRifleGrid.Columns[0].Width = columnWidth * 2f;
            pistolRifleGrid.Columns[1].Width = columnWidth;

            PdfGridRow totalRow = pistolRifleGrid.Rows.Add();

            var stringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Right };
            totalRow.Cells[0].Value = "Totaal";
            totalRow.Cells[0].StringFormat = stringFormat;
            totalRow.Cells[0].Style.Font = _PdfHelper.GetFontBold(10f);

            stringFormat = new PdfStringFormat() { Alignment = PdfTextAlignment.Center };
            totalRow.Cells[1].Value = _TotalQuantityRifleRange.ToString();
            totalRow.Cells[1].StringFormat = stringFormat;

            RectangleF pistolRifleGridBounds = pistolRifleGrid.Draw(page, new PointF(startX, yOffset)).Bounds;
            return pistolRifleGridBounds.Height + yOffset;
        }


        /// <summary>
        /// Counts used hours per time slot from each attendee's RangeStartTime through
        /// GetUsedHours, adds a total row, and draws the result as a two-column grid whose first
        /// column is bold.
        /// </summary>
        async Task<float> RangeOccupancy(PdfPage page, float yOffset)
        {
            // Keys are the attendees' positions, so the list keeps _Attendees order and equal
            // start times never collide on a key.
            var startTimes = new SortedList<int, DateTime>();
            var index = 0;
            foreach (var attendee in _Attendees)
            {
                startTimes.Add(index, attendee.RangeStartTime);
                index++;
            }

            var clientSize = page.Graphics.ClientSize;
            float columnWidth = clientSize.Width / 9f;

            List<object> usage = [];

            // Each call passes the slot length and its starting hour; the first result also
            // initializes the running total.
            double total = GetUsedHours(startTimes, TimeSpan.FromHours(2), 8);
            double hours = total;
            usage.Add(new { Tijdvak = "08.00 - 10.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(2), 10);
            total += hours;
            usage.Add(new { Tijdvak = "10.00 - 12.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(1), 12);
            total += hours;
            usage.Add(new { Tijdvak = "12.00 - 13.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(2), 13);
            total += hours;
            usage.Add(new { Tijdvak = "13.00 - 15.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(2), 15);
            total += hours;
            usage.Add(new { Tijdvak = "15.00 - 17.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(1), 18);
            total += hours;
            usage.Add(new { Tijdvak = "18.00 - 19.00", Uren = hours.ToString() });

            hours = GetUsedHours(startTimes, TimeSpan.FromHours(2), 19);
            total += hours;
            usage.Add(new { Tijdvak = "19.00 - 22.00", Uren = hours.ToString() });

            // The last row holds the sum of every slot's hours, formatted like the other rows.
            usage.Add(new { Tijdvak = "Totaal", Uren = total.ToString() });

            var grid = new PdfGrid();
            // The handler is attached before Draw so it can act on each cell as it is laid out.
            grid.BeginCellLayout += PdfGrid_BeginCellLayout;
            // The grid's columns come from the Tijdvak and Uren members of the anonymous rows,
            // which is why the column widths are set only after assigning the data source.
            grid.DataSource = usage;

            var style = new PdfGridStyle();
            style.Font = _PdfHelper.GetFont(10f, PdfFontStyle.Regular);
            style.CellPadding = new PdfPaddings(2, 2, 2, 2);
            grid.Style = style;

            foreach (PdfGridColumn column in grid.Columns)
                column.Width = columnWidth;

            // The first cell of each row, including the total row, is bolded.
            foreach (var row in grid.Rows)
                row.Cells[0].Style.Font = _PdfHelper.GetFontBold(10f);

            RectangleF bounds = grid.Draw(page, new PointF(0, yOffset)).Bounds;
            return bounds.Height + yOffset;
        }

    }
}
