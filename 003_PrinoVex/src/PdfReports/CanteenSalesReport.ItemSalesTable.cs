/*
 * Builds a PDF table of canteen item sales for one date and draws it onto a given page at a
 * vertical offset. Every canteen item is loaded, then sold totals are queried per item and payment
 * type. The money values are turned into strings through _c2d using the current culture, and the
 * rows are bound to a PdfGrid. The method returns the y position just below the drawn grid, so the
 * caller can place the content that follows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class CanteenSalesReport
    {
        public async Task<float> RenderGunCageSalesReport(DateTime date, PdfPage page, float yOffset)
        {
            List<object> dataSource = new List<object>();
            List<CanteenItems> items = await App.Engine.Database.GetAllCanteenItemsAsync();
            List<Models.GunCageSalesReport.ReportData> reportData = new List<Models.GunCageSalesReport.ReportData>();
            // Each item costs three awaited database calls made one after another, so run time
            // grows with the number of items.
            foreach (CanteenItems item in items)
            {
                // Eenheid is fixed at 0 for every row, and Aantal shows the denomination with an
                // "x" suffix, so a denomination of 6 becomes "6x".
                Models.GunCageSalesReport.ReportData barTotals = new Models.GunCageSalesReport.ReportData
                {
                    Soort = item.Name,
                    Aantal = $"{item.Denomination}x",
                    Eenheid = 0u,
                    Prijs = item.SoldPrice,
                    iDeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.credit),
                    Tegoed = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.credit),
                    Contant = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.cash)
                };
                reportData.Add(barTotals);
            }
            foreach (Models.GunCageSalesReport.ReportData row in reportData)
            {
                // The grid builds its columns from these properties in declaration order, giving
                // seven columns indexed 0 to 6. Reordering them changes which column gets the left
                // alignment below.
                object anonymousObj = new
                {
                    row.Soort,
                    row.Eenheid,
                    Prijs = _c2d.Convert(row.Prijs, typeof(string), null, CultureInfo.CurrentCulture),
                    row.Aantal,
                    iDeal = _c2d.Convert(row.iDeal, typeof(string), null, CultureInfo.CurrentCulture),
                    Tegoed = _c2d.Convert(row.Tegoed, typeof(string), null, CultureInfo.CurrentCulture),
                    Contant = _c2d.Convert(row.Contant, typeof(string), null, CultureInfo.CurrentCulture)
                };
                dataSource.Add(anonymousObj);
            }
            PdfGrid grid = new PdfGrid();
            grid.DataSource = dataSource;
            PdfGridStyle style = new PdfGridStyle();
            style.Font = (PdfFont)_PdfHelper.GetFont(7f, PdfFontStyle.Bold);
            style.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
            grid.Style = style;
            PdfStringFormat centerFormat = new PdfStringFormat();
            centerFormat.Alignment = PdfTextAlignment.Left;
            centerFormat.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[0].Format = centerFormat;
            // A new instance is needed so that column 0 keeps its left alignment. Columns 1 to 6
            // all share this one right-aligned format.
            centerFormat = new PdfStringFormat();
            centerFormat.Alignment = PdfTextAlignment.Right;
            centerFormat.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[1].Format = centerFormat;
            grid.Columns[2].Format = centerFormat;
            grid.Columns[3].Format = centerFormat;
            grid.Columns[4].Format = centerFormat;
            grid.Columns[5].Format = centerFormat;
            grid.Columns[6].Format = centerFormat;
            RectangleF gridBounds = grid.Draw(page, new PointF(10f, yOffset)).Bounds;
            // Adding the offset gives the bottom edge, so a yOffset of 120 and a grid 80 high
            // returns 200.
            return gridBounds.Height + yOffset;
        }
    }
}
