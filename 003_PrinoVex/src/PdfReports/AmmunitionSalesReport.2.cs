/*
 * Builds a landscape PDF page that holds a grid of ammunition sales for one date.
 * GenerateAmmunitionReport creates the document and its page, GetAmmunition fills a grid through
 * GetAllSalesItems and draws it, and AddSalesRow writes one sale as a grid row.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PointF = Syncfusion.Drawing.PointF;
using RectangleF = Syncfusion.Drawing.RectangleF;
using ReportData = PrinoVex.PdfReports.Models.AmmunitionSalesReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class AmmunitionSalesReport(ILogger _Log)
{
	private async Task AddSalesRow(PdfGrid pdfGrid, ReportData sale, int t)
	{
		PdfGridRow pdfGridRow = pdfGrid.Rows.Add();
		pdfGridRow.Cells[0].Value = sale.Date.ToString("dd-MM-yyyy HH:mm:ss");
		PdfGridCell pdfGridCell = pdfGridRow.Cells[1];

		// The member record is looked up and awaited once for each row.
		ShooterDataModel shooter = await App.Engine.Database.GetMemberDataByMemberGuid(sale.MemberRowGuid);
		MemberData shooterMemberData = await MemberData.Convert(shooter);
		
		pdfGridCell.Value = shooterMemberData.ShortName;
		
		// A depreciated sale replaces the member name already set in column 1.
		if (sale.Depreciated)
		{
			pdfGridRow.Cells[1].Value = "Derving";
		}
		
		// Quantities sit in columns offset by t, so the grid needs at least t+4 columns; for t=1
		// they land in columns 3 and 4.
		pdfGridRow.Cells[t + 2].Value = sale.AddedQuantity.ToString();
		pdfGridRow.Cells[t + 3].Value = sale.SoldQuantity.ToString();
	}
	
	public async Task<float> GetAmmunition(PdfPage page, float yOffset, DateTime date)
	{
		PdfGrid pdfGrid = new();
		
		await GetAllSalesItems(page, pdfGrid, yOffset, date);
		
		PdfLayoutResult pdfLayoutResult = pdfGrid.Draw(page, new PointF(10, yOffset));
		RectangleF rectangleF = pdfLayoutResult.Bounds;
		// Returns the grid's bottom edge, e.g. yOffset 0 and height 120 give 120.
		float result = rectangleF.Height + yOffset;
		
		return result;
	}
	
	public async Task<PdfPage> GenerateAmmunitionReport(
		DateTime date
	) {
		try
		{
			PdfDocument document = new();
			
			document.PageSettings.Orientation = PdfPageOrientation.Landscape;
			
			PdfPage page = document.Pages.Add();
			
			float yOffset = 0;
			
			yOffset = await GetAmmunition(page, yOffset, date);
		
			return page;
		}
		catch (Exception ex)
		{
			// Errors are logged, and callers get a new empty page instead of an exception.
			_Log.LogError(ex, "");
			return new();
		}
	}
}
