/*
 * Gathers the sales records for a given date for every caliber's ammunition, turns them into
 * report rows tagged with the caliber's column, sorts them by time and passes them to RenderPdf.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helper;
using PrinoVex.Log;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;
using Microsoft.UI.Xaml;

namespace PrinoVex.PdfReports;

partial class AmmunitionSalesReport
{
	public async Task Create(DateTime date)
	{
		var reportData = new List<Models.AmmunitionSalesReport.ReportData>();

		int i = 0;

		foreach (Caliber caliber in _Calibers)
		{
			var ammoArray  = await App.Engine.Database.GetAmmunitionForSalesReportByCaliber(caliber.RowGuid);

			foreach (var ammo in ammoArray)
			{
				var sales = await App.Engine.Database.GetAmmunitionSales(date, ammo.RowGuid);

				foreach (var ammoData in sales)
				{
					// The record's quantity is kept here before the record's Quantity is set to
					// zero.
					uint addedQuantity = ammoData.Quantity;
					ammoData.Quantity = 0;

					var memberRowGuid = ammoData.LoggedOnUserRowGuid;

					reportData.Add(new Models.AmmunitionSalesReport.ReportData
					{
						Date = ammoData.LastChangeDate,
						MemberRowGuid = memberRowGuid,
						SoldQuantity = ammoData.Quantity,
						AddedQuantity = addedQuantity,
						Depreciated = ammoData.PaymentType == EnumPaymentType.depreciated,
						ColumnNumber = i,
					});
				}
			}

			// The column index advances once per caliber, so all rows for the first caliber get
			// column 0, the next caliber column 1, and so on.
			i++;
		}

		// OrderBy is stable, so rows with equal dates keep their caliber order.
		reportData = reportData.OrderBy(o => o.Date).ToList();
		
		RenderPdf(date, reportData);
	}
}
