/*
 * Builds a one-page A4 portrait PDF from three Syncfusion grids stacked vertically, then writes
 * two caption labels on the first page. The first grid lists each ReportData entry's weapon type,
 * caliber and quantity, padded with blank rows to a fixed height. The second grid is a six-cell
 * header strip. The third is a fixed 59-row member grid showing each member's most frequent
 * check-out weekdays and an X under their access type. Each grid is placed at the page and bottom
 * edge reported by the previous grid's layout result, and every quantity is added to the instance
 * field _TotalQuantityRifleRange, which this method never resets.
 */
using Newtonsoft.Json;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Database.Tables;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Pdf.Graphics;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;
using PdfColor = Syncfusion.Pdf.Graphics.PdfColor;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
        /// <summary>
        /// Reads only reportDatas, selectedMembers, enumRanges and allInstructorAtts to fill the
        /// grids, and returns true whenever it runs to the end.
        /// </summary>
        public async Task<bool> CreateReport(
            List<CaliberTypes> calibers,
            List<WeaponTypes> weaponTypes,
            WeaponTypes weaponTypesPistol,
            WeaponTypes weaponTypesRevolver,
            WeaponTypes weaponTypesRifle, 
            List<Guid> selectedMembers,
            List<EnumRangeType> enumRanges,
            List<AttendanceHistory> instructorAttDaysPistol,
            List<AttendanceHistory> instructorAttDaysRevolver,
            List<AttendanceHistory> instructorAttDaysRifle,
            List<AttendanceHistory> allInstructorAtts,
            List<ReportData> reportDatas)
        {
            SizeF _pdfPageSize = PageSizes.A4;
            const float Margin = 40f;
            // Although named currentY, this value is passed as the X coordinate to every grid
            // below, so all three grids start 40 points from the left.
            const float currentY = Margin;
            PdfDocument _Pdf;

            _Pdf = new PdfDocument
            {
                DocumentInformation =
                {
                    Title = Title
                },
                PageSettings =
                {
                    Orientation = PdfPageOrientation.Portrait,
                    Margins = new PdfMargins {Left = Margin, Top = Margin, Right = Margin, Bottom = Margin},
                    Size = new SizeF(_pdfPageSize.Width, _pdfPageSize.Height)
                }
            };

            // Only this page is added explicitly, and the labels at the end draw on its graphics,
            // so they stay on page 1 even when the grids flow onto later pages.
            var pdfPage = _Pdf.Pages.Add();
            PdfGraphics graphics = pdfPage.Graphics;

            // Create fonts
            var normalFont = new PdfStandardFont(PdfFontFamily.TimesRoman, DetailsFont, PdfFontStyle.Bold);


            // ------------- M E M B E R   D A T A ---------
            if (true)
            {
                // Thirteen headers: the header strip prints only the first six, and the count
                // minus one sets the member grid's column count.
                List<string> dataHeaders = new List<string> { "Persoons Id", "Naam", "dagen aanwezig to tot date", "pist", "rev", "mp5", "ak", "accu", "repet", "r50", "r100", "r200 ", "Hoe vaak aanwezig?" };
                int columnCount = dataHeaders.Count;
                PdfGrid grid = new PdfGrid();
                grid.Style = new PdfGridStyle
                {
                    CellPadding = new PdfPaddings(1, 1, 1, 1)
                };

                // The three summary columns add up to 690 points: 45 + 200 + 445.
                grid.Columns.Add(3);

                grid.Columns[0].Width = 45;
                grid.Columns[1].Width = 200;
                grid.Columns[2].Width = 445;

                PdfGridRow header = grid.Headers.Add(1)[0];


                header.Cells[0].Value = "Leeftijds Categorie";
                header.Cells[1].Value = "Koper Caliber";
                header.Cells[2].Value = "Quantity";

                foreach (ReportData reportData in reportDatas)
                {
                    PdfGridRow reportRow = grid.Rows.Add();
                    reportRow.Cells[0].Value = reportData.WeapontType.ToString();
                    reportRow.Cells[1].Value = reportData.Caliber;
                    reportRow.Cells[2].Value = reportData.Quantity.ToString();
                    // The sum keeps growing across calls because the field lives on the instance.
                    _TotalQuantityRifleRange += reportData.Quantity;
                }

                // lege regels tot een vaste tabelhoogte
                for (int emptyRow = 0; emptyRow < 19 - reportDatas.Count; emptyRow++)
                {
                    // The loop adds 19 minus the entry count blank rows, so 5 entries get 14
                    // fillers for 19 rows in all. With 19 or more entries the loop adds none and
                    // the table grows instead.
                    PdfGridRow fillerRow = grid.Rows.Add();
                    fillerRow.Cells[0].Value = "";
                    fillerRow.Cells[1].Value = "";
                    fillerRow.Cells[2].Value = "";
                }

                // The table starts 247 points above the bottom of the client area. If it runs past
                // the page, Syncfusion continues it on a new page, and firstTableResult carries
                // that page and bottom edge.
                PdfGridLayoutResult firstTableResult = grid.Draw(pdfPage, new PointF(currentY, _Pdf.Pages[0].GetClientSize().Height - 247));

                // DATA HEADERS
                grid = new PdfGrid();
                grid.Style = new PdfGridStyle
                {
                    CellPadding = new PdfPaddings(1, 1, 1, 1)
                };

                grid.Columns.Add(6);

                grid.Columns[0].Width = 70;
                grid.Columns[1].Width = 300;
                grid.Columns[2].Width = 50;
                grid.Columns[3].Width = 110;
                grid.Columns[4].Width = 80;
                grid.Columns[5].Width = 60;

                header = grid.Headers.Add(1)[0];

                // Copies dataHeaders[0] through dataHeaders[5] into the six header cells.
                for (int a = 0; a <= 5; a++)
                {
                    header.Cells[a].Value = dataHeaders[a];
                }
                // Drawn directly below the bottom of the first table, so the two grids do not
                // overlap.
                PdfGridLayoutResult headerResult = grid.Draw(firstTableResult.Page, new PointF(currentY, firstTableResult.Bounds.Bottom));


                // Create PdfGrid with dynamically determined column count
                grid = new PdfGrid();
                grid.Style = new PdfGridStyle
                {
                    CellPadding = new PdfPaddings(0, 0, 0, 10)
                };

                // This gives 12 columns. Only columns 0 to 9 get an explicit width; columns 10 and
                // 11 keep the grid's default.
                grid.Columns.Add(columnCount - 1); // Set column count dynamically

                grid.Columns[0].Width = 45;
                grid.Columns[1].Width = 200;
                grid.Columns[2].Width = 35;
                grid.Columns[3].Width = 35;
                grid.Columns[4].Width = 35;
                grid.Columns[5].Width = 35;
                grid.Columns[6].Width = 35;
                grid.Columns[7].Width = 45;
                grid.Columns[8].Width = 45;
                grid.Columns[9].Width = 45;

                // this puts the datarows in the table

                for (int i = 0; i < 59; i++)
                {
                    // Both values are reset on every iteration, so each row starts with no access
                    // mark.
                    int _currentRange = 0;
                    int andPreviousRange = 60;

                    PdfGridRow dataRow = grid.Rows.Add(); // Add a single row

                    // The grid always has exactly 59 rows. With fewer members the remaining rows
                    // stay blank, and members beyond index 58 are not printed.
                    if (selectedMembers.Count > i)
                    {
                        // we have a member

                        if (enumRanges.Count > i)
                        {
                            // An entry is taken from enumRanges when it holds one for this row;
                            // otherwise the range stays 0 and no access column is marked.
                            _currentRange = (int)enumRanges[i];
                            andPreviousRange = i;
                        }
                        else if (andPreviousRange < 60)
                        {
                            _currentRange = (int)enumRanges[andPreviousRange];
                        }
                        else
                        {
                            _currentRange = 0;
                        }

                        var datafortable = selectedMembers[i]; // persoons id 

                        Guid personsId = datafortable;
                        string _Naam = "";
                        // Narrows the full attendance list to this member's records before
                        // computing weekdays.
                        List<AttendanceHistory> _instructorAttendances = allInstructorAtts.Where(x => x.PersonId == personsId).ToList();

                        if (personsId != Guid.Empty)
                        {
                            // Keeps records that have a check-out time and whose check-in falls
                            // from one month before today up to, but not including, one month
                            // after today.
                            var dayPresent = _instructorAttendances.Where(x =>
                                x.CheckOutTime > DateTime.MinValue && x.CheckInTime >= DateTime.Today.AddMonths(-1) &&
                                x.CheckInTime < DateTime.Today.AddMonths(1)).ToList();

                            // Picks the check-out weekday with the most visits. On a tie, the
                            // weekday seen first in the list wins, because GroupBy keeps
                            // first-occurrence order and OrderByDescending is stable.
                            DayOfWeek? day1 = dayPresent.Count() > 0
                                ? dayPresent
                                    .GroupBy(x => x.CheckOutTime.DayOfWeek)
                                    .OrderByDescending(g => g.Count())
                                    .FirstOrDefault()?.Key
                                : (DayOfWeek?)null;
                            // Repeats the count with day1's visits excluded. The result is null
                            // when every visit fell on the same weekday.
                            DayOfWeek? day2 = dayPresent.Count() > 0
                                ? dayPresent.Where(x => x.CheckOutTime.DayOfWeek != day1)
                                    .GroupBy(x => x.CheckOutTime.DayOfWeek)
                                    .OrderByDescending(g => g.Count())
                                    .FirstOrDefault()?.Key
                                : null;
                            
                            
                             // For example, three Tuesday visits and one Friday visit give
                             // "Tuesday/Friday". Only Tuesday visits give "Tuesday", because the
                             // null day2 adds nothing. A Guid.Empty id leaves this cell unset.
                             dataRow.Cells[2].Value = dayPresent.Count > 0
                                        ? day1 + (day2 != null ? "/" : "") + day2
                                        : "Nog nooit aangeweest";
                    }


                    // Each matching access value puts an X in one of columns 7 to 10. A range of
                    // 0, or any other value, marks nothing.
                    if (_currentRange == (int)CurrentAccessTypes.Pistol)
                    {
                        dataRow.Cells[7].Value = "X";
                    }
                    if (_currentRange == (int)CurrentAccessTypes.Revolver)
                    {
                        dataRow.Cells[8].Value = "X";
                    }
                    if (_currentRange == (int)CurrentAccessTypes.MP5)
                    {
                        dataRow.Cells[9].Value = "X";
                    }
                    if (_currentRange == (int)CurrentAccessTypes.AK)
                    {
                        dataRow.Cells[10].Value = "X";
                    }



                    dataRow.Cells[5].Value = "";
                    dataRow.Cells[6].Value = "";


                    // _Naam is still empty at this point, so the cell shows a leading space
                    // followed by the GUID.
                    dataRow.Cells[0].Value = _Naam + " " + personsId;
                    dataRow.Cells[1].Value = "";

                    dataRow.Cells[3].Value = "";
                    dataRow.Cells[4].Value = "";

                    }
                    else
                    {
                        // lege regel 

                        dataRow.Cells[0].Value = "";
                        dataRow.Cells[1].Value = "";
                        dataRow.Cells[2].Value = "";
                    }
                }

                // Drawn from the header strip's bottom edge on that strip's page, so the 59 rows
                // can spill onto later pages.
                grid.Draw(headerResult.Page, new PointF(currentY, headerResult.Bounds.Bottom));
            }

            // -------- E  N  D    O  F   M  E   M  B  E  R   D  A  T  A 

                if (_Pdf.Pages.Count > 0)
                {
                    // The labels sit 250 points above the client-area bottom, 3 points above the
                    // first grid's top at 247.
                    int currentY2 = 250;
                    var fieldNameText = "Naam ontvanger";
                    var fieldNameText2 = "Datum";

                    // The X offsets work out to Margin - 25 = 15 for the name label and 15 + 187 =
                    // 202 for the date label. Casting the height to int drops any fractional part.
                    graphics.DrawString($"{fieldNameText}", normalFont, PdfBrushes.Black, new PointF(Margin - 25,
                        (int)(_Pdf.Pages[0].GetClientSize().Height) - currentY2));
                    graphics.DrawString($"{fieldNameText2}", normalFont, PdfBrushes.Black,
                        new PointF(Margin - 25 + 187, (int)(_Pdf.Pages[0].GetClientSize().Height) - currentY2));
                }

                // Only the success value is returned; the PdfDocument built above is not returned
                // from this method.
                return true;
            
        }
    }
}
