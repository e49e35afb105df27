/*
 * Builds and draws a small PDF table of hours per time slot, with a total row, for the pistol
 * range report. CreateOverviewTableFirst passes each slot's length and starting hour to
 * GetUsedHours and adds up the results. It then binds the rows to a Syncfusion PdfGrid, draws it
 * at a fixed horizontal offset and returns the vertical position below the table, so the caller
 * can place the next element.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.AppFiles;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.PdfReports.Models;
using PrinoVex.Services;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
        public async Task<float> CreateOverviewTableFirst(PdfPage page, float yOffset)
        {
			// Resets the class-level header counter before this grid is laid out, so a count from
			// an earlier table does not carry over.
			_HeaderCount = 0;

			//set width of all columns
			var pageSize = page.Graphics.ClientSize;
			// If the width is 540 points, each ninth is 60, so the grid drawn at four ninths
			// starts at x = 240.
			float spaceBetweenColumns = pageSize.Width / 9;

			//Create data source
			List<object> data = new List<object>();
			List<GunCageSalesReport.ReportData> saleList = new List<GunCageSalesReport.ReportData>();

			var availableCalibers = await App.Engine.Database.GetCalibers();

			SortedList<int, DateTime> dt = new SortedList<int, DateTime>();

			double totalHours = 0;
			// Each slot passes the same SortedList, its length and its starting hour. The value is
			// shown in the slot's row and added to totalHours for the Totaal row.
			double pistolRange = GetUsedHours(dt, TimeSpan.FromHours(2), 8);
			totalHours = pistolRange;
			data.Add(new { TimeSlot = "08.00 - 10.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(2), 10);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "10.00 - 12.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(1), 12);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "12.00 - 13.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(2), 13);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "13.00 - 15.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(2), 15);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "15.00 - 17.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(1), 18);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "18.00 - 19.00", Hours = pistolRange.ToString() });
			pistolRange = GetUsedHours(dt, TimeSpan.FromHours(3), 19);
			totalHours += pistolRange;
			data.Add(new { TimeSlot = "19.00 - 22.00", Hours = pistolRange.ToString() });
			data.Add(new { TimeSlot = "Totaal", Hours = totalHours.ToString() });

			PdfGrid saleReport = new PdfGrid();

			// The handler is attached before Draw so it runs while the cells are laid out.
			saleReport.BeginCellLayout += PdfGrid_BeginCellLayout;

			IEnumerable<object> list = data;
			// The grid takes its column names from the anonymous type's properties, TimeSlot and
			// Hours.
			saleReport.DataSource = list;

			// Create style for rows.
			PdfGridStyle rowStyle = new PdfGridStyle() 
			{ 
				Font = _PdfHelper.GetFont(10),
				CellPadding = new PdfPaddings(2, 2, 2, 2)
			};
			saleReport.Style = rowStyle;

			foreach (var column in saleReport.Columns)
			{
			}

			PdfLayoutResult result = saleReport.Draw(page, new PointF(spaceBetweenColumns * 4, yOffset));
			var resultBounds = result.Bounds;
			// Returns the table's bottom edge: for example, starting at 100 with a grid 180 points
			// high gives 280.
			float newYOffset = resultBounds.Height + yOffset;
			return newYOffset;
		}
	}
}
