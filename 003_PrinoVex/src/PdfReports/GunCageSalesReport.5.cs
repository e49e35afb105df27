/*
 * Builds the gun-cage sales rows for one date by loading the calibers and the ammunition for sale,
 * pairing each ammunition item with its caliber, and appending a row for each item sold at least
 * once. Rows go into the shared _data list, and the loaded calibers and ammunition are kept in
 * fields.
 */
using PrinoVex.Database.Models;
using PrinoVex.Debugging;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using PrinoVex.Services;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace PrinoVex.PdfReports;

partial class GunCageSalesReport
{
        public async Task<float> GenerateReport(DateTime date)
        {
            // list refers to _data itself, so rows appended here stay in the field and add to any
            // rows already there.
            List<Models.GunCageSalesReport.ReportData> list = this._data;
            List<Database.Models.Caliber> number = await App.Engine.Database.GetCalibers();
            this._calibers = number;
            this._ammunitionList = await App.Engine.Database.GetAmmunitionForSale(false);
            List<Database.Models.Ammunition> ammunitionList = this._ammunitionList;
            // With no ammunition list, no rows are added and the method still returns 0.
            if (ammunitionList != null)
            {
                // Calibers form the outer loop, so rows come out grouped by caliber in caliber
                // order, and ammunition matching no caliber never appears.
                using (List<Database.Models.Caliber>.Enumerator enumerator = this._calibers.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Database.Models.Caliber caliber = enumerator.Current;
                        using (List<Database.Models.Ammunition>.Enumerator enumerator2 = ammunitionList.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                Database.Models.Ammunition current2 = enumerator2.Current;
                                // The ammunition list is scanned again for each caliber, e.g. 3
                                // calibers and 10 items make 30 checks.
                                if (current2.CaliberDataRowGuid != caliber.DataRowGuid)
                                {
                                    continue;
                                }
                                uint number2 = await this.GetAmountSold(current2.RowGuid, date, "TrainingAmmunition");
                                // The count is unsigned, so this skips only items with zero sales.
                                if (number2 < 1)
                                {
                                    continue;
                                }
                                // Aantal is stored as text; the iDEAL and credit-card totals are
                                // per ammunition row.
                                list.Add(new Models.GunCageSalesReport.ReportData
                                {
                                    Soort = caliber.Name,
                                    Eenheid = current2.AmountPerUnit,
                                    Prijs = current2.Price,
                                    Aantal = $"{number2}",
                                    iDeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(current2.RowGuid, date, EnumPaymentType.ideal),
                                    creditCard = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(current2.RowGuid, date, EnumPaymentType.credit)
                                });
                            }
                        }
                    }
                }
            }
            // The result is always 0; the report data is left in _data.
            return 0f;
        }
}
