/*
 * Two async helpers each draw a one-row grid on a PDF page at the given vertical offset: a
 * right-aligned label beside a right-aligned amount, which `_c2d` turns into text using the
 * current culture. Both helpers fetch their figures for the given date from `App.Engine.Database`.
 * Each returns the offset plus the drawn height, so the caller can place the next block below.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System;
using System.Globalization;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
	internal partial class CanteenSalesReport
	{
		private async Task<float> DrawEndOfDayCorrection(DateTime date, PdfPage page, float yOffset)
		{
			PdfGrid grid = new PdfGrid();
			PdfGridStyle gridStyle = new PdfGridStyle();
			gridStyle.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold);
			gridStyle.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
			grid.Style = gridStyle;
			grid.Columns.Add(2);
			// Only the amount column gets a fixed width of 72; the label column has no width set.
			grid.Columns[1].Width = 72f;
			PdfGridRow row = grid.Rows.Add();
			PdfStringFormat rightAligned = new PdfStringFormat();
			rightAligned.Alignment = PdfTextAlignment.Right;
			row.Cells[0].Value = "EINDE DAG CORRECTIE:";
			row.Cells[0].StringFormat = rightAligned;
			// The end-of-day correction amount comes from `CashCorrectionEOD` for this date.
			row.Cells[1].Value = _c2d.Convert(await App.Engine.Database.CashCorrectionEOD(date), typeof(string), null, CultureInfo.CurrentCulture);
			row.Cells[1].StringFormat = rightAligned;
			RectangleF bounds = grid.Draw(page, new PointF(10f, yOffset)).Bounds;
			return bounds.Height + yOffset;
		}

		private async Task<float> DrawCashSkimmed(DateTime date, PdfPage page, float yOffset)
		{
			PdfGrid grid = new PdfGrid();
			PdfGridStyle gridStyle = new PdfGridStyle();
			gridStyle.Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold);
			gridStyle.CellPadding = new PdfPaddings(2f, 2f, 2f, 2f);
			grid.Style = gridStyle;
			grid.Columns.Add(2);
			grid.Columns[1].Width = 72f;
			PdfGridRow row = grid.Rows.Add();
			PdfStringFormat rightAligned = new PdfStringFormat();
			rightAligned.Alignment = PdfTextAlignment.Right;

			Guid memberRowGuid = (await App.Engine.Database.GetCashSkimmed(date)).MemberRowGuid;
			PrinoVex.Models.MemberData member = new PrinoVex.Models.MemberData();
			// An empty member GUID skips the lookup, so the label is built from the new, unfilled
			// `MemberData`.
			if (memberRowGuid != Guid.Empty)
			{
				member = await PrinoVex.Models.MemberData.Convert(await App.Engine.Database.GetShooter(memberRowGuid));
			}

			// The date appears as day-month-year with dashes, whatever the current culture.
			row.Cells[0].Value = "AFDRACHT AAN " + member.FullName + " DD: " + date.ToString("dd-MM-yyyy");
			row.Cells[0].StringFormat = rightAligned;
			row.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetTotalCashSkimmed(date), typeof(string), null, CultureInfo.CurrentCulture);
			row.Cells[1].StringFormat = rightAligned;
			PdfGridLayoutResult layoutResult = grid.Draw(page, new PointF(10f, yOffset));
			// The member is disposed on both paths, whether it was fetched or newly created.
			member.Dispose();
			RectangleF bounds = layoutResult.Bounds;
			return bounds.Height + yOffset;
		}
	}
}
