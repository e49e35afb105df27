/*
 * Draws three single-row header grids for a pistol range PDF report, with widths in ninths of the
 * page's client width. Each method builds a grid, styles it with fonts from _PdfHelper and 2-point
 * padding, and draws it at the left edge at yOffset. It returns the y coordinate just below the
 * grid, so a caller can stack grids by passing each result into the next call. Each method sets
 * _HeaderCount to zero before drawing.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
		/// <summary>
		/// Returns yOffset plus the drawn grid height: a yOffset of 100 and a grid 20 high give
		/// 120.
		/// </summary>
		private async Task<float> createWeaponCategoryTable(PdfPage page, float yOffset)
		{
			try
			{
				_HeaderCount = 0;
				var clientSize = page.Graphics.ClientSize;
				var cellWidth = clientSize.Width / 9;

				float Offset = 0;

				PdfGrid PaginationTable = new PdfGrid();
				PdfGridStyle PaginationStyle = new PdfGridStyle()
				{
					Font = _PdfHelper.GetFont(7),
					CellPadding = new PdfPaddings(2, 2, 2, 2)
				};

				PaginationTable.Style = PaginationStyle;
				PaginationTable.Columns.Add(1);
				// With a client width of 540, cellWidth is 60 and this column is 360 wide, the
				// same span as the six 60-wide lane columns.
				PaginationTable.Columns[0].Width = cellWidth * 6;

				PdfGridRow PaginationRow = PaginationTable.Rows.Add();
				PaginationRow.Cells[0].Value = "Verschoten per baan";
				PdfStringFormat cellPaginationFormat = new PdfStringFormat()
				{
					Alignment = PdfTextAlignment.Center
				};

				PaginationRow.Cells[0].StringFormat = cellPaginationFormat;
				// The cell font overrides the grid's 7-point style font, so the title draws in
				// bold 10-point.
				PaginationRow.Cells[0].Style.Font = _PdfHelper.GetFontBold(10);

				// Bounds comes from the layout result of Draw, so its height is the space the grid
				// actually took on the page.
				var bounds = PaginationTable.Draw(page, new PointF(Offset, yOffset)).Bounds;
				Offset = bounds.Height + yOffset;

				return Offset;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		private async Task<float> createWeaponCaliberTable(PdfPage page, float yOffset)
		{
			try
			{
				_HeaderCount = 0;
				var clientSize = page.Graphics.ClientSize;
				var cellWidth = clientSize.Width / 9;

				float Offset = 0;

				PdfGrid PaginationTable = new PdfGrid();
				PdfGridStyle PaginationStyle = new PdfGridStyle()
				{
					Font = _PdfHelper.GetFont(10),
					CellPadding = new PdfPaddings(2, 2, 2, 2)
				};

				PaginationTable.Style = PaginationStyle;
				// Each of the three columns is one ninth wide, so a client width of 540 gives
				// three 60-wide columns, 180 in total.
				PaginationTable.Columns.Add(3);

				foreach (PdfGridColumn column in PaginationTable.Columns)
				{
					column.Width = cellWidth;
				}

				PdfGridRow PaginationRow = PaginationTable.Rows.Add();
				PaginationRow.Cells[0].Value = "Wapentype* 1, 2, 3 of 4";
				PdfStringFormat cellPaginationFormat = new PdfStringFormat()
				{
					Alignment = PdfTextAlignment.Center
				};

				PaginationRow.Cells[0].StringFormat = cellPaginationFormat;
				PaginationRow.Cells[0].Style.Font = _PdfHelper.GetFontBold(10);
				// Only the first cell is bold and red; the other two cells use the grid's regular
				// 10-point font.
				PaginationRow.Cells[0].Style.TextBrush = PdfBrushes.Red;

				PaginationRow.Cells[1].Value = "Kaliber";
				PaginationRow.Cells[1].StringFormat = cellPaginationFormat;
				PaginationRow.Cells[2].Value = "Aantal patronen";
				PaginationRow.Cells[2].StringFormat = cellPaginationFormat;

				var bounds = PaginationTable.Draw(page, new PointF(Offset, yOffset)).Bounds;
				Offset = bounds.Height + yOffset;

				return Offset;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		private async Task<float> createLaneHeaderTable(PdfPage page, float yOffset)
		{
			try
			{
				_HeaderCount = 0;
				var clientSize = page.Graphics.ClientSize;
				var cellWidth = clientSize.Width / 9;

				float Offset = 0;

				PdfGrid PaginationTable = new PdfGrid();
				PdfGridStyle PaginationStyle = new PdfGridStyle()
				{
					Font = _PdfHelper.GetFont(7),
					CellPadding = new PdfPaddings(2, 2, 2, 2)
				};

				PaginationTable.Style = PaginationStyle;
				PaginationTable.Columns.Add(6);

				foreach (PdfGridColumn column in PaginationTable.Columns)
				{
					column.Width = cellWidth;
				}

				PdfGridRow PaginationRow = PaginationTable.Rows.Add();
				PdfStringFormat cellPaginationFormat = new PdfStringFormat()
				{
					Alignment = PdfTextAlignment.Center
				};

				// Labels run from 1 to 6 through i + 1, one per column, and all use bold 10-point
				// over the 7-point grid font.
				for (int i = 0; i < 6; i++)
				{
					PaginationRow.Cells[i].Value = "Baan " + (i + 1).ToString();
					PaginationRow.Cells[i].StringFormat = cellPaginationFormat;
					PaginationRow.Cells[i].Style.Font = _PdfHelper.GetFontBold(10);
				}

				var bounds = PaginationTable.Draw(page, new PointF(Offset, yOffset)).Bounds;
				Offset = bounds.Height + yOffset;

				return Offset;
			}
			catch (Exception ex)
			{
				throw;
			}
		}
	}
}
