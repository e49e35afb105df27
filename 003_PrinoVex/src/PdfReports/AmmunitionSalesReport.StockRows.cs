/*
 * Builds two rows of an ammunition sales report as separate PDF grids: a header of caliber names
 * and a stock row that totals ammunition per caliber from the database. Both grids share one
 * layout, with two left-aligned leading columns sized by _DateWidth and _NameWidth and then one
 * centred column per caliber in _Calibers order, so their columns line up when stacked. Each
 * method draws its grid at x = 10 and returns the y just below it for the next row.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PrinoVex.PdfReports.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using Syncfusion.Drawing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class AmmunitionSalesReport
    {
        /// <summary>
        /// Adds a stock row showing the total amount of ammunition per caliber
        /// </summary>
        private async Task<float> AddStockRow(PdfPage page, float yOffset)
        {
            List<Models.AmmunitionSalesReport.ReportData> report_data = new();

            PdfGrid grid = new PdfGrid();
            PdfGridStyle grid_style = new PdfGridStyle();
            grid_style.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            grid_style.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
            grid.Style = grid_style;
            // One column per caliber plus the two leading ones; with 3 calibers, columns 0–1 hold
            // date and name and columns 2–4 hold calibers.
            grid.Columns.Add(_Calibers.Count + 2);

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[0].Format = format;
            grid.Columns[0].Width = _DateWidth;
            grid.Columns[1].Format = format;
            grid.Columns[1].Width = _NameWidth;          

            // A fresh format object is needed so the centred alignment does not also change the
            // two leading columns, which still hold the first instance.
            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Center;
            format.LineAlignment = PdfVerticalAlignment.Middle;

            for (int i = 0; i < _Calibers.Count(); i++)
            {
                grid.Columns[i + 2].Format = format;
            }

            foreach (Caliber cal in _Calibers)
            {
                // Queries run one at a time, one awaited query per caliber.
                List<Ammunition> ammo = await App.Engine.Database.GetAmmunitionForSalesReportByCaliber(cal.RowGuid);
                uint cal_total = 0;
                foreach (Ammunition a in ammo)
                {
                    cal_total += (uint)a.Amount;
                }
            }

            // The cell values come from the overload that takes the grid and the report data.
            AddStockRow(grid, report_data);

            RectangleF stock_row_rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;
            // The result is the bottom edge of the drawn grid; with yOffset 100 and a
            // 12-point-high grid, this returns 112.
            return stock_row_rect.Height + yOffset;
        }

        /// <summary>
        /// Adds the header row with the caliber names
        /// </summary>
        private async Task<float> AddHeaderRow(PdfPage page, float yOffset)
        {
            List<object> header_row_data = new();
            List<Models.GunCageSalesReport.ReportData> report_data = new();

            PdfGrid grid = new PdfGrid();
            PdfGridStyle grid_style = new PdfGridStyle();
            grid_style.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            grid_style.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
            grid.Style = grid_style;
            grid.Columns.Add(_Calibers.Count() + 2);

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[0].Format = format;
            grid.Columns[0].Width = _DateWidth;
            grid.Columns[1].Format = format;
            grid.Columns[1].Width = _NameWidth;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Center;
            format.LineAlignment = PdfVerticalAlignment.Middle;

            // Cells 0 and 1 stay empty, so each name sits above its caliber's column.
            PdfGridRow header = grid.Rows.Add();
            for (int i = 0; i < _Calibers.Count; i++)
            {
                grid.Columns[i + 2].Format = format;
                // ElementAt follows the same enumeration order as the stock row's loop, which
                // keeps names and totals aligned.
                header.Cells[i + 2].Value = _Calibers.ElementAt(i).Name;
            }

            RectangleF header_row_rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;
            return header_row_rect.Height + yOffset;
        }
    }
}
