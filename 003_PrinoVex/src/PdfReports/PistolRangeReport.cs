/*
 * Builds one PDF page for a given day that counts, for each caliber type, the attendance records
 * on each of three range types. The constructor loads the day's attendance records once.
 * GenerateFromForm then filters that cached list for every caliber and range pair, drops calibers
 * with no shooters, and draws the grid below two centered heading lines. The grid's bottom edge is
 * kept in a field afterwards.
 */
using Syncfusion.Pdf;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf.Grid;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.PdfReports
{
    partial class PistolRangeReport
    {
        readonly ILogger<PistolRangeReport> _Log = App.Engine.LogFactory.CreateLogger<PistolRangeReport>();
        Helpers.PdfHelper _PdfHelper = new();
        CurrencyToDouble _c2d;
        int _HeaderCount = 0;
        float _TableRiffleRange_YOffset = 0;
        float _TablePistolRange_YOffset = 0;
        int _TotalQuantityRifleRange = 0;

        readonly List<AttendanceHistory> _Attendees;

        /// <summary>A report on the attendances of the given day.</summary>
        public PistolRangeReport(DateTime date)
        {
            // Every later count filters this list, so the report reflects the attendance records
            // as they stood when the object was built.
            _Attendees = GetAttendees(date);
            _c2d = new();
        }

        /// <summary>
        /// The day's range use on a new page of the document, as the end of day adds it: per
        /// caliber type the number of shooters on each range (of the weapon types the club keeps).
        /// </summary>
        public async Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date)
        {
            PdfPage page = document.Pages.Add();
            float yOffset = 0;
            // yOffset is passed by ref, so each heading row moves it down and the grid starts
            // below both rows.
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, App.Engine.ClubSettings.Name.ToUpper());
            _PdfHelper.HeaderTextRowCentered(page, ref yOffset, $"BAANGEBRUIK DD: {date:dd-MM-yyyy}");

            EnumRangeType[] ranges = [EnumRangeType.Handgun, EnumRangeType.Rifle, EnumRangeType.Rifle25Mtr];
            List<Guid> weaponTypes = [.. (await App.Engine.Database.SelectAllFromWeaponTypesAsync()).Select(w => w.RowGuid)];
            PdfGrid grid = new();
            grid.Style.Font = _PdfHelper.GetFont(8);
            grid.Style.CellPadding = new PdfPaddings(2, 2, 2, 2);
            // Column 0 holds the caliber name, and column i+1 holds range i.
            grid.Columns.Add(ranges.Length + 1);
            PdfGridRow header = grid.Headers.Add(1)[0];
            header.Cells[0].Value = "Kaliber";
            for (int i = 0; i < ranges.Length; i++) header.Cells[i + 1].Value = ranges[i].ToString();
            foreach (CaliberTypes caliberType in await App.Engine.Database.GetCaliberTypesListAsync())
            {
                // Each range is filtered on its own through a one-element list. For example, 3
                // handgun, 0 rifle and 1 rifle-25m record gives [3,0,1]. Only records whose weapon
                // type appears among all weapon types in the database count.
                int[] shooters = [.. ranges.Select(r => GetAttendeesByFilter(caliberType.RowGuid, weaponTypes, [r], this).Count)];
                // A caliber with all zeros gets no row, so the grid may hold only its header.
                if (shooters.Sum() == 0) continue;
                PdfGridRow row = grid.Rows.Add();
                row.Cells[0].Value = caliberType.Name;
                for (int i = 0; i < shooters.Length; i++) row.Cells[i + 1].Value = shooters[i].ToString();
            }
            // The grid can flow onto later pages, so the returned page is the one where drawing
            // ended.
            PdfGridLayoutResult result = grid.Draw(page, new Syncfusion.Drawing.PointF(0, yOffset));
            _TablePistolRange_YOffset = result.Bounds.Bottom;
            return result.Page;
        }

        static List<AttendanceHistory> GetAttendees(DateTime date)
        {
            List<AttendanceHistory> attendees = new List<AttendanceHistory>();
            // The query runs on a pool thread and Wait blocks until it finishes; a failing query
            // surfaces from Wait as an AggregateException.
            var t = Task.Run(async () =>
            {
                attendees = await App.Engine.Database.GetAllAttendenceHistory(date.Date);
            });
            t.Wait();
            return attendees;
        }

        static List<AttendanceHistory> GetAttendeesByFilter(Guid caliberTypeRowGuid, List<Guid> weaponTypesFilter, List<EnumRangeType> rangeTypeFilter, PistolRangeReport circularRangeReport)
        {
            var attendandees = circularRangeReport._Attendees.Where(s => weaponTypesFilter.Contains(s.WeaponTypeRowGuid) && s.CaliberTypeRowGuid == caliberTypeRowGuid
                                                                    && rangeTypeFilter.Contains(s.RangeType) && true).ToList();
            return attendandees;
        }

        static double GetHoursInTimeBlock(int startHour, ref TimeSpan duration, SortedList<int, DateTime> timeSlots)
        {
            // Keys encode hour*100. For example, start 9 with a 2h duration covers keys 900–1099,
            // and four keys give 2.0. Minutes and days of the duration are ignored.
            int start = startHour * 100;
            int end = start + duration.Hours * 100;
            return timeSlots.Keys.Where(k => k >= start && k < end).Count() * 0.5;
        }

        void SkipHeaderCells(object sender, PdfGridBeginCellLayoutEventArgs e)
        {
            // The counter is never reset here, so only the first Headers×Columns cell layouts of
            // this instance are skipped.
            _HeaderCount++;
            PdfGrid _grid = sender as PdfGrid ?? new PdfGrid();
            if (_HeaderCount <= _grid.Headers.Count * _grid.Columns.Count)
                e.Skip = true;
        }
    }
}
