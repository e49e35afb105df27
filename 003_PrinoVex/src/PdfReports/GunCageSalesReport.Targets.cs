/*
 * Draws the target (Schijven) section of the gun cage sales PDF as Syncfusion grids placed at a
 * running vertical offset. Each print method builds a grid, draws it at x = 10 and the given
 * yOffset, and returns yOffset plus the drawn height. A caller can therefore stack the header, the
 * per-target rows and the subtotal by passing each result into the next call. Per-target rows come
 * from the database target list, folded into ReportData objects whose public properties become
 * grid columns. The subtotal row asks the database for the date's totals per payment type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;
using ReportData = PrinoVex.PdfReports.Models.GunCageSalesReport.ReportData;

namespace PrinoVex.PdfReports
{
    partial class GunCageSalesReport
    {
        /// <summary>
        /// Builds one bold row: a right-aligned label, then the ideal, credit and cash target sales
        /// totals for the date, each awaited in turn.
        /// </summary>
        public async Task<float> DoPrintAsync(PdfPage page, float yOffset, DateTime date)
        {
            PdfGrid overview = new()
            {
                Style = new PdfGridStyle()
                {
                    Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                    CellPadding = new PdfPaddings(2, 2, 2, 2),
                }
            };
            // Only columns 1 to 3 get a fixed 72-point width; column 0 is left to the grid's own
            // sizing.
            overview.Columns.Add(4);
            overview.Columns[1].Width = 72;
            overview.Columns[2].Width = 72;
            overview.Columns[3].Width = 72;

            PdfGridRow overviewRow = overview.Rows.Add();
            PdfStringFormat format = new() { Alignment = PdfTextAlignment.Right };
            overviewRow.Cells[0].Value = "SUBTOTAAL";
            overviewRow.Cells[0].StringFormat = format;
            // _c2d turns each total into text using the current culture, so separators follow the
            // machine's locale.
            overviewRow.Cells[1].Value = _c2d.Convert(
             await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.ideal),
             typeof(string),
             null,
             System.Globalization.CultureInfo.CurrentCulture
         );
            overviewRow.Cells[1].StringFormat = format;

            overviewRow.Cells[2].Value = _c2d.Convert(
             await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.credit),
             typeof(string),
             null,
             System.Globalization.CultureInfo.CurrentCulture
         );
            overviewRow.Cells[2].StringFormat = format;

            overviewRow.Cells[3].Value = _c2d.Convert(
             await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.cash),
             typeof(string),
             null,
             System.Globalization.CultureInfo.CurrentCulture
         );
            overviewRow.Cells[3].StringFormat = format;

            // Gives the y just below the grid; for example, yOffset 100 and a 14-point row give
            // 114.
            return overview.Draw(page, new PointF(10, yOffset)).Bounds.Height + yOffset;
        }

        /// <summary>
        /// Draws one bold, centered caption cell as the section heading and returns the y below it.
        /// </summary>
        public async Task<float> DoPrintHeaderAsync(PdfPage page, float yOffset)
        {
            PdfGrid header = new()
            {
                Style = new PdfGridStyle()
                {
                    CellPadding = new PdfPaddings(2, 2, 2, 2),
                    Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                }
            };
            header.Columns.Add(1);

            PdfGridRow headerRow = header.Rows.Add();
            PdfStringFormat format = new() { Alignment = PdfTextAlignment.Center };
            headerRow.Cells[0].Value = "Schijven";
            headerRow.Cells[0].StringFormat = format;

            return header.Draw(page, new PointF(10, yOffset)).Bounds.Height + yOffset;
        }

        /// <summary>
        /// Turns every target into a ReportData row, reorders rows by price, and draws them as a
        /// data-bound grid.
        /// </summary>
        public async Task<float> DoPrintPerTargetAsync(PdfPage page, float yOffset, DateTime date)
        {
            List<object> data = new();
            List<ReportData> reports = new();

            List<Target> targets = await App.Engine.Database.GetTargetsAsync();

            foreach (var target in targets)
            {
                var reportData = new ReportData();
                reportData.Soort = target.TargetName;
                // Starts at 1 and goes up once for each earlier row with the same name and price.
                reportData.Eenheid = 1;
                reportData.Prijs = target.Price;

                uint targetsSold = await GetTargetsSold(target.RowGuid, date);

                // For example, three targets with the same name priced 2.50 give rows with Eenheid
                // 1, 2 and 3 and Totaal 2.50, 5.00 and 7.50; earlier rows are not changed.
                foreach (var item in reports)
                {
                    if (item.Soort == reportData.Soort && item.Prijs == reportData.Prijs)
                    {
                        reportData.Eenheid++;
                        reportData.Totaal = reportData.Prijs * reportData.Eenheid;
                    }
                }

                // Set again after the loop so that a row with no earlier match still gets Totaal
                // equal to Prijs.
                reportData.Totaal = reportData.Prijs * reportData.Eenheid;
                reports.Add(reportData);
            }

            // This outer loop only fixes the number of passes, one adjacent-swap pass per target.
            foreach (var t in targets)
            {
                for (int j = 0; j < reports.Count - 1; j++)
                {
                    // A swap needs the left row to be pricier, not flagged Done, and to have
                    // Eenheid above 1; a left row with Eenheid 1 is never moved by this test.
                    if (
                        reports[j].Prijs > reports[j + 1].Prijs
                        && !reports[j].Done
                        && reports[j].Eenheid > 1
                    )
                    {
                        ReportData savedValue = reports[j];
                        reports[j] = reports[j + 1];
                        reports[j + 1] = savedValue;
                        // Both swapped rows end with Done set to false.
                        reports[j].Done = false;
                        reports[j + 1].Done = false;
                    }
                }
            }

            // The grid builds its columns from the public properties of the ReportData objects in
            // this list.
            data.AddRange(reports);

            PdfGrid overview = new()
            {
                DataSource = data,
                Style = new PdfGridStyle()
                {
                    Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
                    CellPadding = new PdfPaddings(2, 2, 2, 2),
                }
            };
            // The first column is left-aligned and the rest are right-aligned, all vertically
            // centered.
            PdfStringFormat format = new() { Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle };
            overview.Columns[0].Format = format;

            format = new() { Alignment = PdfTextAlignment.Right, LineAlignment = PdfVerticalAlignment.Middle };

            overview.Columns[1].Format = format;
            overview.Columns[2].Format = format;
            overview.Columns[3].Format = format;
            overview.Columns[4].Format = format;
            overview.Columns[5].Format = format;
            overview.Columns[6].Format = format;

            return overview.Draw(page, new PointF(10, yOffset)).Bounds.Height + yOffset;
        }
    }
}
