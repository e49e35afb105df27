/*
 * Builds a sales table for one date: for each target it fetches sold totals per payment type,
 * turns each row into an anonymous object and draws the grid on the shared page. It moves the
 * shared _page and _state fields forward and returns the grid's bottom edge, so calls must be
 * ordered with other drawing that uses those fields.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ReportData = PrinoVex.PdfReports.Models.GunCageSalesReport.ReportData;

namespace PrinoVex.PdfReports
{
    internal partial class GunCageSalesReport
    {
        public async Task<float> GenerateHeader ( DateTime date )
        {
            object item;

            List<object> cars = new List<object>();

            // Fetch data rows
            List<ReportData> data = new List<ReportData>();

            // Row order in the grid follows the order of this list.
            List<Target>    targets = await App.Engine.Database.GetTargets();

            foreach (Target t in targets )
            {
                    ReportData r = new ReportData();

                    // The three queries per target run one after another, so 4 targets make 12
                    // database calls.
                    r.Contant   = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(t.RowGuid, date, EnumPaymentType.cash);
                    r.iDeal     = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(t.RowGuid, date, EnumPaymentType.ideal);
                    r.Tegoed    = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(t.RowGuid, date, EnumPaymentType.credit);


                    data.Add(r);
            }

                // Create a PDF grid
                PdfGrid pdfGrid = new PdfGrid();


            foreach (ReportData d in data)
            {
                // The grid takes its column headers from these property names, and the columns
                // follow the order of the properties.
                item = new
                {
                    Soort = d.Soort,
                    Eenheid = d.Eenheid,
                    Prijs = _c2d.Convert(d.Prijs, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                    Aantal = d.Aantal,
                    iDeal = _c2d.Convert(d.iDeal, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                    Tegoed = _c2d.Convert(d.Tegoed, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                    Contant = _c2d.Convert(d.Contant, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),

                };

                cars.Add(item);
            }

            // Set the data source
            pdfGrid.DataSource = cars;


            PdfGridStyle style = new PdfGridStyle();

            pdfGrid.Style = style;

            // The header row exists only once DataSource is set, so this styling must come after
            // that step.
            PdfGridRow header = pdfGrid.Headers[0];

            header.Style.Font = new PdfStandardFont(PdfFontFamily.Courier, 9, PdfFontStyle.Bold);
            header.Style.StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle);

            PdfGridLayoutResult res = pdfGrid.Draw(_page, _layoutRect, _gridLayoutFormat) as PdfGridLayoutResult;

            // If the grid runs over several pages, this is the last page, and later drawing
            // continues there.
            _page = res.Page;
            _state = pdfGrid.Save();

            // The caller can place the next content below this value.
            float result = res.Bounds.Bottom;

            return result;
        }
    }

}
