/*
 * Builds the PDF sales table for one date and returns the vertical position just below it. It
 * first loads the calibers sold on that date and the ammunition for sale, then keeps ammunition
 * with sales, paired with its iDeal and cash totals. Those rows become the grid's data source, and
 * the grid is drawn on the page starting at the given offset.
 */
using PrinoVex.Database.Controllers;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;
using ReportData = PrinoVex.PdfReports.Models.GunCageSalesReport.ReportData;

namespace PrinoVex.PdfReports;

partial class GunCageSalesReport
{
    public async Task<float> CreateTable(PdfPage page, float yOffset, DateTime date)
    {
        List<object> dataTable = new List<object>();
        List<ReportData> list = new List<ReportData>();
        var calibers = await App.Engine.Database.GetSoldCalibers(date);
        var ammunition = await App.Engine.Database.GetAmmunitionForSale(false);
        foreach (var caliber in calibers)
        {
            // A negative Profit drops the whole caliber, but a Profit of exactly zero is kept.
            if (caliber.Profit < 0)
                continue;
            foreach (var ammo in ammunition)
            {
                // Every ammunition item is checked against every caliber, so only ammunition whose
                // CaliberId matches a kept caliber is queried.
                if (ammo.CaliberId == caliber.Id)
                {
                    var sold = await App.Engine.Database.GetAmmoSold(ammo.Id, date);
                    // Ammunition with no sales is skipped here, before the two payment-total
                    // queries run for it.
                    if (sold == 0)
                        continue;
                    list.Add(new ReportData()
                    {
                        Ammo = ammo,
                        Sold = sold,
                        iDeal = await App.Engine.Database.GetSellTotal(EnumPaymentType.ideal, date, ammo.Id),
                        Contant = await App.Engine.Database.GetSellTotal(EnumPaymentType.cash, date, ammo.Id)
                    });
                }
            }
        }

        foreach (var data in list)
        {
            if (data.Sold == 0)
                continue;
            dataTable.Add(data);
        }

        var grid = new PdfGrid();
        grid.DataSource = dataTable;
        grid.Style = new PdfGridStyle
        {
            Font = _PdfHelper.GetFont(7, PdfFontStyle.Bold),
            CellPadding = new PdfPaddings(2, 2, 2, 2)
        };

        // Alignments
        grid.Columns[0].Format = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle
        };
        // One shared right-aligned format is used for columns 1 through 6, while column 0 stays
        // left-aligned.
        var rightFormat = new PdfStringFormat()
        {
            Alignment = PdfTextAlignment.Right, LineAlignment = PdfVerticalAlignment.Middle
        };
        grid.Columns[1].Format = rightFormat;
        grid.Columns[2].Format = rightFormat;
        grid.Columns[3].Format = rightFormat;
        grid.Columns[4].Format = rightFormat;
        grid.Columns[5].Format = rightFormat;
        grid.Columns[6].Format = rightFormat;

        RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;
        // The next offset is the drawn height added to the start; for example, a start of 100 and
        // a grid height of 40 give 140.
        yOffset = rect.Height + yOffset;
        return yOffset;
    }
}
