/*
 * Adds a three-line cash summary to a gun cage sales PDF page. Each line is its own two-column
 * grid with a right-aligned label and an amount for the given date. The amount is read
 * asynchronously from the database and turned into text by the _c2d converter. The grids are
 * stacked by adding each drawn grid's height to the running y offset, and the method returns the y
 * position below the last grid.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    partial class GunCageSalesReport
    {
        /// <summary>
        /// yOffset is where the first grid's top goes. For example, with yOffset 100 and grids 14,
        /// 14 and 14 tall, they are drawn at 100, 114 and 128, and 142 is returned.
        /// </summary>
        private async Task<float> GetAmmunitionHeader2(PdfPage page, float yOffset, DateTime date)
        {
            var grid = new PdfGrid();
            PdfGridStyle gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = gridStyle;

            // Column 0 holds the label and column 1 holds the amount, which is fixed at 72 points
            // wide.
            grid.Columns.Add(2);
            grid.Columns[1].Width = 72;

            var headerRow = grid.Rows.Add();
            // Both cells use this right-aligned format, so the label's text sits at the right edge
            // of its cell, next to the amount.
            var headerFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Right
            };
            
            headerRow.Cells[0].Value = "START BEDRAG VORIG RAPPORT";
            headerRow.Cells[0].StringFormat = headerFormat;
            
            var salesData = await App.Engine.Database.GetStartAmountPreviousReport(date);               
            // The conversion uses CultureInfo.CurrentCulture, so the amount's text follows the
            // running machine's culture settings.
            headerRow.Cells[1].Value = _c2d.Convert(salesData, typeof(string), null, CultureInfo.CurrentCulture);
            headerRow.Cells[1].StringFormat = headerFormat;

            PdfGridLayoutResult result = grid.Draw(page, new PointF(10, yOffset));
            // Moving the offset down by the drawn height keeps the next grid from overlapping this
            // one.
            yOffset = result.Bounds.Height + yOffset;

            // Each block builds a new grid, style and format with the same settings, so the three
            // lines look alike.
            grid = new PdfGrid();
            gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = gridStyle;

            grid.Columns.Add(2);
            grid.Columns[1].Width = 72;

            headerRow = grid.Rows.Add();
            headerFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Right
            };
            
            headerRow.Cells[0].Value = "KAS CORRECTIE";
            headerRow.Cells[0].StringFormat = headerFormat;
            
            var cashCorrection = await App.Engine.Database.CashCorrection(date);               
            headerRow.Cells[1].Value = _c2d.Convert(cashCorrection, typeof(string), null, CultureInfo.CurrentCulture);
            headerRow.Cells[1].StringFormat = headerFormat;

            result = grid.Draw(page, new PointF(10, yOffset));
            yOffset = result.Bounds.Height + yOffset;

            grid = new PdfGrid();
            gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            grid.Style = gridStyle;

            grid.Columns.Add(2);
            grid.Columns[1].Width = 72;

            headerRow = grid.Rows.Add();
            headerFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Right
            };
            
            headerRow.Cells[0].Value = "IN KAS BIJ AANVANG";
            headerRow.Cells[0].StringFormat = headerFormat;
            
            var startAmount = await App.Engine.Database.GetSalesDataStartAmount(date);               
            headerRow.Cells[1].Value = _c2d.Convert(startAmount, typeof(string), null, CultureInfo.CurrentCulture);
            headerRow.Cells[1].StringFormat = headerFormat;

            result = grid.Draw(page, new PointF(10, yOffset));
            // The last grid's height is added straight into the return value, so callers can
            // continue drawing below it.
            return result.Bounds.Height + yOffset;            
        }
    }
}
