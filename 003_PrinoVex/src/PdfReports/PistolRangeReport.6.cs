/*
 * Builds one PDF page that totals bullet counts from attendance history for two calibers, chosen
 * by exact name, across four range types, and adds it to a document the caller supplies.
 * SaveReport loads the caliber and weapon type lookups and runs one database query per range type.
 * It then sums BulletCount per caliber into eight ReportData entries. Those entries give
 * per-category totals, a grand total and per-caliber figures, which go into a single Syncfusion
 * grid drawn under a gray bar at the top of the new page. Several grid rows are addressed by fixed
 * index, so the order in which rows are added matters.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Color = Syncfusion.Drawing.Color;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;
using Syncfusion.Pdf.Tables;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports;

partial class PistolRangeReport
{
    /// <summary>
    /// Adds one page to customerReport and draws the finished grid on it. Nothing in this method
    /// writes the document out.
    /// </summary>
    public async Task<bool> SaveReport(PdfDocument customerReport)
    {
        var caliberTypes = await App.Engine.Database.GetCaliberTypes();
        // Finds the caliber by its exact stored string. When no row matches, a new CaliberTypes is
        // used instead of null, so later CaliberGuid reads do not fail.
        var pistolCal636 = caliberTypes.FirstOrDefault(p => p.Caliber == "6,35mm mini Browning") ?? new CaliberTypes();
        var pistolCal380 = caliberTypes.FirstOrDefault(p => p.Caliber == ".380 ACP(9×17mm)") ?? new CaliberTypes();
        var weaponTypes = await App.Engine.Database.GetWeaponTypes();

        // Weapon descriptions must match the stored text exactly, including case, or the new
        // WeaponTypes fallback is used.
        var Machinepistol = weaponTypes.FirstOrDefault(pt => pt.WeaponTypeDescription == "Machinepistol") ?? new WeaponTypes();
        var standardPistol = weaponTypes.FirstOrDefault(pt => pt.WeaponTypeDescription == "Standaardpistool") ?? new WeaponTypes();
        var rifle = weaponTypes.FirstOrDefault(pt => pt.WeaponTypeDescription == "Geweer") ?? new WeaponTypes();

        // These three weapon type ids limit every attendance query below.
        var typeArr = new List<Guid>
        {
            Machinepistol.WeaponGuid,
            standardPistol.WeaponGuid,
            rifle.WeaponGuid
        };

        // The list order matters, because indexes 0 to 3 pick the range type for each query that
        // follows.
        var shotTypeIds = new List<EnumRangeType>()
        {
            EnumRangeType.Calibration,
            EnumRangeType.Competition,
            EnumRangeType.Training,
            EnumRangeType.Empty
        };

        // Four separate awaited queries run, one per range type, each over the same three weapon
        // types.
        var attHistoryCalibration = await App.Engine.Database.GetAttendanceHistoryForReport(typeArr, shotTypeIds[0]);
        var attHistoryCompetition = await App.Engine.Database.GetAttendanceHistoryForReport(typeArr, shotTypeIds[1]);
        var attHistoryTraining = await App.Engine.Database.GetAttendanceHistoryForReport(typeArr, shotTypeIds[2]);
        var attHistoryEmpty = await App.Engine.Database.GetAttendanceHistoryForReport(typeArr, shotTypeIds[3]);

        // The keys are the same strings used for the lookups above, so each caliber name leads
        // back to its record, and every loop below walks these keys.
        var calibers = new Dictionary<string, CaliberTypes>
        {
            { "6,35mm mini Browning", pistolCal636 },
            { ".380 ACP(9×17mm)", pistolCal380 }
        };
        IEnumerable<string> shootArr = calibers.Keys;

        var customerData = new List<ReportData>();

        // For each caliber, BulletCount is summed over the calibration entries whose CaliberGuid
        // matches, and no match gives 0. For example, entries of 10 and 15 bullets yield a
        // Quantity of 25. The four loops together append eight entries: both calibers for
        // Calibration, then for Competition, Training and Empty.
        foreach (var caliber in shootArr)
        {
            var ammoCount = attHistoryCalibration.Where(a => a.CaliberGuid == calibers[caliber].CaliberGuid).Sum(a => a.BulletCount);

            customerData.Add(new ReportData()
            {
                Caliber = caliber,
                Quantity = ammoCount,
                WeapontType = (int)EnumRangeType.Calibration
            });
        }

        foreach (var caliber in shootArr)
        {
            var ammoCount = attHistoryCompetition.Where(a => a.CaliberGuid == calibers[caliber].CaliberGuid).Sum(a => a.BulletCount);

            customerData.Add(new ReportData()
            {
                Caliber = caliber,
                Quantity = ammoCount,
                WeapontType = (int)EnumRangeType.Competition
            });
        }

        foreach (var caliber in shootArr)
        {
            var ammoCount = attHistoryTraining.Where(a => a.CaliberGuid == calibers[caliber].CaliberGuid).Sum(a => a.BulletCount);

            customerData.Add(new ReportData()
            {
                Caliber = caliber,
                Quantity = ammoCount,
                WeapontType = (int)EnumRangeType.Training
            });
        }

        // The Empty entries are appended last, so they sit at the end of customerData, which
        // decides the values kept in caliberData below.
        foreach (var caliber in shootArr)
        {
            var ammoCount = attHistoryEmpty.Where(a => a.CaliberGuid == calibers[caliber].CaliberGuid).Sum(a => a.BulletCount);

            customerData.Add(new ReportData()
            {
                Caliber = caliber,
                Quantity = ammoCount,
                WeapontType = (int)EnumRangeType.Empty
            });
        }
        PdfGrid grid;
        PdfGridStyle style;

        // The page is added to the caller's document, and its client size gives the drawable width
        // used for the bar.
        var newPage = customerReport.Pages.Add();
        var newSize = new SizeF(0.0f, 0.0f);
        newSize = newPage.GetClientSize();

        // This is a strip 10 units high that spans the full client width at the top-left of the
        // page.
        RectangleF bounds = new RectangleF(0, 0, newSize.Width, 10);

        // Create graphics context for drawing the gray bar
        PdfGraphics graphics = newPage.Graphics;

        PdfBrush backBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 141, 141, 141)));

        RectangleF rect = bounds;
        RectangleF newRect = new RectangleF(0, 0, rect.Width, rect.Height);
        graphics.DrawRectangle(backBrush, newRect);

        // The size 8 font set on the next line is discarded when grid.Style is replaced by the new
        // style, so cells are drawn in Helvetica 9.
        grid = new PdfGrid();
        grid.Style.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Regular);
        style = new PdfGridStyle();
        style.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 9, PdfFontStyle.Regular);
        grid.Style = style;
        grid.Columns.Add(4);
        grid.Columns[0].Width = 250; // Rangemeester Achternaam
        grid.Columns[1].Width = 100;
        grid.Columns[2].Width = 80;
        grid.Columns[3].Width = 80;

        // This loop sets all four columns to 135, overriding the 250, 100, 80 and 80 set just
        // above.
        float columnWidth = 135;

        foreach (PdfGridColumn gridCol in grid.Columns)
        {
            gridCol.Width = columnWidth;
        }

        PdfGridRow row;
        int totalCompetition, total, totalEmpty, totalTraining, totalCalibration;

        // Only entries whose WeapontType is one of the listed range types feed the tables below, so
        // every later total and caliber row comes from this subset.
        var machinePistolData = customerData.Where(d => shotTypeIds.Contains((EnumRangeType)d.WeapontType));

        // Holds one quantity per caliber name for the per-caliber rows.
        var caliberData = new Dictionary<string, int>();

        foreach(var wepAmmo in machinePistolData)
        {
            if(caliberData.ContainsKey(wepAmmo.Caliber))
            {
                // An existing key is overwritten, not added to. machinePistolData keeps the order
                // of customerData, so each caliber ends with the quantity from its Empty entry.
                // For example, Calibration 25 followed later by Empty 3 leaves 3.
                caliberData[wepAmmo.Caliber] = wepAmmo.Quantity;
            }
            else
            {
                caliberData.Add(wepAmmo.Caliber, wepAmmo.Quantity);
            }
        }

        // Each category total sums every matching entry. A category with no entry in the subset
        // yields 0.
        totalEmpty = machinePistolData.Where(m => m.WeapontType == (int)EnumRangeType.Empty).Sum(m => m.Quantity);
        totalCompetition = machinePistolData.Where(m => m.WeapontType == (int)EnumRangeType.Competition).Sum(m => m.Quantity);
        totalTraining = machinePistolData.Where(m => m.WeapontType == (int)EnumRangeType.Training).Sum(m => m.Quantity);
        totalCalibration = machinePistolData.Where(m => m.WeapontType == (int)EnumRangeType.Calibration).Sum(m => m.Quantity);
        // The grand total adds the four category sums, for example 25 + 40 + 10 + 3 = 78.
        total = totalEmpty + totalCompetition + totalTraining + totalCalibration;

        PdfGridRow headerRow;
        // Headers is a collection separate from Rows, so Rows[0] below is the first body row. This
        // header is one empty cell spanning every column, shown as a colored band.
        headerRow = grid.Headers.Add(1)[0];
        headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        headerRow.Cells[0].Value = "";
        headerRow.Cells[0].ColumnSpan = grid.Columns.Count;
        headerRow.Cells[0].StringFormat = new PdfStringFormat(PdfTextAlignment.Center);

        // Header Groot
        row = grid.Rows.Add();
        // Row 0 puts the grand total in the last column and its label in the column before it.
        grid.Rows[0].Cells[grid.Columns.Count - 1].Value = $"{total}";
        grid.Rows[0].Cells[grid.Columns.Count - 2].Value = "TOTALE HOEVEELHEID:";
        grid.Rows[0].Cells[grid.Columns.Count - 1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[0].Cells[grid.Columns.Count - 2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));

        //caliber header
        row = grid.Rows.Add();
        // The row gets its own brush, and cells 0 to 2 each get a cell brush as well. Cell 3 has
        // no brush of its own.
        row.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255,135,156,255)));
        row.Cells[0].Value = "Munitie Type";
        row.Cells[0].StringFormat = new PdfStringFormat(PdfTextAlignment.Center);
        row.Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        row.Cells[1].Value = "HOEVEELHEID";
        row.Cells[1].StringFormat = new PdfStringFormat(PdfTextAlignment.Center);
        row.Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        row.Cells[2].Value = "";
        row.Cells[2].StringFormat = new PdfStringFormat(PdfTextAlignment.Center);
        row.Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));

        // Header Grootte
        row = grid.Rows.Add();
        // Rows 2 to 5 are reached by fixed index. This holds only because exactly two body rows
        // were added before them; adding a row above would shift every one of these writes.
        grid.Rows[2].Cells[0].Value = "Oefenschoten";
        grid.Rows[2].Cells[1].Value = $"{totalCalibration}";
        grid.Rows[2].Cells[2].Value = string.Empty;
        grid.Rows[2].Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[2].Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[2].Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        // Column widths are set between rows, but only the last value given to each column counts
        // at Draw time, so all four columns end at 400.
        grid.Columns[0].Width = 400;

        row = grid.Rows.Add();
        grid.Rows[3].Cells[0].Value = "Wedstrijdschoten";
        grid.Rows[3].Cells[1].Value = $"{totalCompetition}";
        grid.Rows[3].Cells[2].Value = string.Empty;
        grid.Rows[3].Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[3].Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[3].Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Columns[1].Width = 400;

        row = grid.Rows.Add();
        grid.Rows[4].Cells[0].Value = "Trainingschoten";
        grid.Rows[4].Cells[1].Value = $"{totalTraining}";
        grid.Rows[4].Cells[2].Value = string.Empty;
        grid.Rows[4].Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[4].Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[4].Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Columns[2].Width = 400;


        row = grid.Rows.Add();
        grid.Rows[5].Cells[0].Value = "Lege hulzen";
        grid.Rows[5].Cells[1].Value = $"{totalEmpty}";
        grid.Rows[5].Cells[2].Value = string.Empty;
        grid.Rows[5].Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[5].Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Rows[5].Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        grid.Columns[3].Width = 400;

        // GroupBy produces one row per distinct caliber name, two here, in the order each name
        // first appears.
        var caliberGroups = machinePistolData.GroupBy(m => m.Caliber);

        foreach (var caliberGroup in caliberGroups)
        {
            row = grid.Rows.Add();
            row.Cells[0].Value = caliberGroup.Key;
            row.Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
            // TryGetValue would leave cal at 0 if the name were missing. Every grouped name was
            // inserted into caliberData, so a value is found.
            caliberData.TryGetValue(caliberGroup.Key, out var cal);
            row.Cells[1].Value = $"{cal}";
            row.Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
            row.Cells[2].Value = string.Empty;
            row.Cells[2].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        }

        // Header Grootte
        row = grid.Rows.Add();
        row.Cells[0].Value = "Munitie Type";
        row.Cells[1].Value = "Hoeveelheid";
        row.Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
        row.Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));

        // count equals the index the next added row will get, so grid.Rows[count] is the row just
        // added in each pass. count++ keeps the two in step.
        int count = grid.Rows.Count;

        foreach (var caliber in caliberData)
        {
            row = grid.Rows.Add();
            grid.Rows[count].Cells[0].Value = caliber.Key;
            grid.Rows[count].Cells[1].Value = $"{caliber.Value}";
            grid.Rows[count].Cells[0].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));
            grid.Rows[count].Cells[1].Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.FromArgb(255, 177, 192, 210)));

            count++;
        }

        // The grid is drawn at (35, 35), below the 10-unit gray bar.
        grid.Draw(newPage, new PointF(35, 35));

        // Returns true whenever execution reaches this point. Failures in the database calls or in
        // drawing surface as exceptions, not as false.
        return true;
    }
}
