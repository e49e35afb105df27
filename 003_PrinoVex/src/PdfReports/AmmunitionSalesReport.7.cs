/*
 * Builds a header grid for the ammunition sales report and collects one stock total per caliber
 * into _ReportData. Columns are laid out before any database work, and the summing loop records
 * each caliber's position in _Calibers order.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PrinoVex.Database.Helpers;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;

namespace PrinoVex.PdfReports;

internal partial class AmmunitionSalesReport
{
    private async Task< float > AddReportHeader()
    {
        //Create and initialize a new PDF grid instance.
        var grid = new PdfGrid();
        PdfGridStyle style = new()
        {
            Font = _PdfHelper.GetFont(7),
            CellPadding = new PdfPaddings(2, 2, 2, 2)
        };
        grid.Style = style;

        // Kalibers as columns
        grid.Columns.Add(_Calibers.Count() + 2);
        PdfStringFormat textLeft = new();

        textLeft.Alignment = PdfTextAlignment.Left;
        textLeft.LineAlignment = PdfVerticalAlignment.Middle;

        grid.Columns[ 0 ].Format = textLeft;
        grid.Columns[ 0 ].Width = _DateWidth;

        grid.Columns[ 1 ].Format = textLeft;
        grid.Columns[ 1 ].Width = _NameWidth;
        PdfStringFormat textRight = new();
        textRight.Alignment = PdfTextAlignment.Center;
        textRight.LineAlignment = PdfVerticalAlignment.Middle;

        for ( int columnIndex = 0; columnIndex < _Calibers.Count(); columnIndex++ )
        {
            // Offset by two to skip the date and name columns.
            grid.Columns[ columnIndex + 2 ].Format = textRight;
        }

        // Zero-based caliber position, stored as ColumnNumber; the matching grid column is i + 2.
        int i = 0;

        foreach ( var caliber in _Calibers )
        {
            var ammunitionStock = await App.Engine.Database.GetAmmunitionForSalesReportByCaliber( caliber.RowGuid );
            uint currentCount = 0;
            // Sums the quantity over every ammunition entry of this caliber; entries of 10 and 5
            // give 15.
            foreach ( var ammunition in ammunitionStock )
            {
                var stock_SOD = await App.Engine.Database.GetDiscretionaryAclCurrentCount( ammunition.AmmunitionId, 0 );
                currentCount += stock_SOD.Quantity;
            }
            // A caliber with no ammunition gets the default date, so calibers in _Calibers
            // may have no stock entries.
            _ReportData.Add( new Models.AmmunitionSalesReport.ReportData {
                Date = ammunitionStock.Select( a => a.LastChangeDate ).FirstOrDefault(),
                MemberRowGuid = App.Engine.Database.SystemRowGuid,
                SoldQuantity = currentCount,
                ColumnNumber = i
            } );
            ammunitionStock = null;
            i++;
        }

		// The returned value is a fixed 30 whatever the grid holds.
		return 30;
    }
}
