/*
 * Lays out the ammunition part of a sales PDF page and builds a header grid for per-caliber sales.
 * Each drawing step takes the current vertical offset and returns the next one, so the steps stack
 * in order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace PrinoVex.PdfReports;

internal partial class AmmunitionSalesReport
{
	private async Task<float> DrawAmmunitionSection(PdfPage page, float yOffset, DateTime date)
	{
		yOffset = GetAmmunitionHeader1(page, yOffset, date);
		yOffset = await GetCaliberRow(page, yOffset, date);
		// The offset is not updated here, so the totals step starts at the same offset this grid
		// was given; the grid is passed to the sales step below.
		PdfGrid grid = await GetCaliberRow2(page, yOffset, date);
		yOffset = await GetStactStockTotals(page, yOffset, date);
		yOffset = await GatAmmunitionSales(page, grid, yOffset, date);
		yOffset = await GetEndStockTotals(page, yOffset, date);
		return yOffset;
	}

	private async Task<PdfGrid> GetSalesGridHeader()
	{
		PdfGrid pdfGrid = new PdfGrid();
		PdfGridStyle pdfGridStyle = new PdfGridStyle();
		pdfGridStyle.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Regular);
		pdfGridStyle.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
		pdfGrid.Style = pdfGridStyle;
		// Each caliber gets two columns, and date and name add two more, so three calibers give
		// eight columns.
		int caliberColumnCount = _Calibers.Count() * 2;
		pdfGrid.Columns.Add(caliberColumnCount + 2);
		PdfGridRow headerRow = pdfGrid.Rows.Add();
		PdfStringFormat format = new PdfStringFormat();
		format.Alignment = PdfTextAlignment.Left;
		format.LineAlignment = PdfVerticalAlignment.Middle;
		pdfGrid.Columns[0].Format = format;
		pdfGrid.Columns[0].Width = _DateWidth;
		headerRow.Cells[0].Value = "Datum";
		pdfGrid.Columns[1].Format = format;
		pdfGrid.Columns[1].Width = _NameWidth;
		headerRow.Cells[1].Value = "Naam";
		// A fresh format object is used so the date and name columns keep their left alignment.
		format = new PdfStringFormat();
		format.Alignment = PdfTextAlignment.Center;
		format.LineAlignment = PdfVerticalAlignment.Middle;
		// With three calibers, "In" lands in columns 2, 4 and 6, and "Uit" in columns 3, 5 and 7.
		for (int index = 0; index < caliberColumnCount; index += 2)
		{
			pdfGrid.Columns[index + 2].Format = format;
			headerRow.Cells[index + 2].Value = "In";
			pdfGrid.Columns[index + 3].Format = format;
			headerRow.Cells[index + 3].Value = "Uit";
		}
		return pdfGrid;
	}
}
