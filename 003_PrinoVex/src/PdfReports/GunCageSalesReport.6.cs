/*
 * Builds one day's ammunition sales table and draws it into the PDF report. For each caliber
 * offered for sale, each ammunition item gets a row with its sold count and its totals per payment
 * type, read from the database and appended to the _reportItems list. The rows are then turned
 * into string-formatted objects for ReportData and drawn, and a header is drawn below them. The
 * method returns that header's result plus 30.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.PdfReports;

using Syncfusion.Drawing;
using PrinoVex.Models;
using PrinoVex.Database.Models;

internal partial class GunCageSalesReport
{
    public async Task<float> GenerateReportAsync(DateTime date)
    {
        List<object> reportItems = new List<object>();
        // backup refers to the same list object as _reportItems, so rows added below also land in
        // that field's list.
        List<Models.GunCageSalesReport.ReportData> backup = _reportItems;
        
        List<Caliber> calibers = await App.Engine.Database.GetCaliberForSaleAsync(false);

        foreach (Caliber caliber in calibers)
        {
            List<Ammunition> ammunition = await App.Engine.Database.GetAmmunitionForSaleByCaliber(caliber.RowGuid, true);
            foreach (Ammunition item in ammunition)
            {
                uint count = await App.Engine.Database.GetSoldCountByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.ideal, EnumPaymentType.tegoed, EnumPaymentType.cash);

                uint tc = await App.Engine.Database.GetSoldCountByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.tegoed, EnumPaymentType.cash);
                // count covers ideal, tegoed and cash sales, while tc covers only tegoed and cash,
                // so the difference is the ideal count.
                uint irdeal = count - tc;
                string display = irdeal.ToString();
                // With count 10 and tc 3, the cell reads "10 (7V+3T)". With tc 0, it shows only
                // the plain count.
                if (tc != 0)
                    display = count.ToString() + " (" + irdeal.ToString() + "V+" + tc.ToString() + "T)";

                backup.Add(new Models.GunCageSalesReport.ReportData
                {
                    Soort = caliber.Name,
                    Eenheid = item.AmountPerUnit,
                    Prijs = item.Price,
                    Aantal = display,
                    iDeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.ideal),
                    Contant = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.cash),
                    Tegoed = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item.RowGuid, date, EnumPaymentType.tegoed)
                });
            }
        }

        foreach (Models.GunCageSalesReport.ReportData data in backup)
        {
            // Price and payment totals become strings in the current culture, while the caliber,
            // unit and count text pass through unchanged.
            reportItems.Add(new
            {
                Soort = data.Soort,
                Eenheid = data.Eenheid,
                Prijs = _c2d.Convert(data.Prijs, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                Aantal = data.Aantal,
                iDeal = _c2d.Convert(data.iDeal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                Tegoed = _c2d.Convert(data.Tegoed, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                Contant = _c2d.Convert(data.Contant, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
            });
        }

        ReportData = reportItems;
        _reportItems = backup;
        int verCount = backup.Count;
        // Drawing starts at YPos and is given the row count, and the Y position it returns is
        // where the header begins.
        float newCurrentYPos = Draw(GetHeaderRows(0, YPos), verCount);

        float height = GenerateHeader(0, newCurrentYPos, 51);

        return height + 30;
    }
}
