/*
 * Builds the ammunition section of the gun cage sales PDF report for a single date.
 * CreateAmmunitionSalesTable draws a one-row subtotal grid with the ammunition sales totals per
 * payment type, read from the database, and returns the y position below the grid.
 * GetAmmunitionAmountByCategoryId adds up the sold quantity of one ammunition row over the same
 * three payment types, with each quantity turned into whole units first.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace PrinoVex.PdfReports
{
    internal partial class GunCageSalesReport
    {
        public async Task<float> CreateAmmunitionSalesTable(DateTime date, PdfPage page, float yOffset)
        {
            PdfGrid table = new();
            PdfGridStyle newStyle = new PdfGridStyle
            {
                Font = _PdfHelper.GetFont(7.0f, PdfFontStyle.Bold),
                CellPadding = new PdfPaddings(2, 2, 2, 2),
            };
            table.Style = newStyle;

            // Column 0 holds the label and gets no fixed width, while columns 1 to 3 hold the
            // ideal, credit and cash totals in that order.
            table.Columns.Add(4);
            table.Columns[1].Width = 72;
            table.Columns[2].Width = 72;
            table.Columns[3].Width = 72;

            var subtotalRow = table.Rows.Add();
            var stringformatRight = new PdfStringFormat
            {
                Alignment = PdfTextAlignment.Right,
            };

            subtotalRow.Cells[0].Value = "SUBTOTAAL";
            subtotalRow.Cells[0].StringFormat = stringformatRight;

            // Each total is turned into a string by _c2d using the current culture, so the number
            // format follows the machine's locale.
            subtotalRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, PrinoVex.Models.EnumPaymentType.ideal), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

            subtotalRow.Cells[1].StringFormat = stringformatRight;
            subtotalRow.Cells[2].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, PrinoVex.Models.EnumPaymentType.credit), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

            subtotalRow.Cells[2].StringFormat = stringformatRight;
            subtotalRow.Cells[3].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, PrinoVex.Models.EnumPaymentType.cash), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

            subtotalRow.Cells[3].StringFormat = stringformatRight;
            // The grid is drawn at x = 10 and the given yOffset. For example, yOffset 100 and a
            // drawn height of 14 return 114, the y position for the next element.
            Syncfusion.Drawing.RectangleF result = table.Draw(page, new Syncfusion.Drawing.PointF(10, yOffset)).Bounds;
            return result.Height + yOffset;
        }

        public async Task<uint> GetAmmunitionAmountByCategoryId(Guid ammunitionRowGuid, DateTime date, string filter)
        {
            uint cashUnits = await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(ammunitionRowGuid, date, PrinoVex.Models.EnumPaymentType.cash, filter);
            var ammunition = await App.Engine.Database.GetAmmunitionByGuid(ammunitionRowGuid);
            // Integer division drops any remainder separately for each payment type. With 10 per
            // unit, 15 cash and 15 credit count as 1 + 1 = 2 units, not 3. An AmountPerUnit of
            // zero throws DivideByZeroException.
            cashUnits = cashUnits / ammunition.AmountPerUnit;
            uint creditUnits = await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(ammunitionRowGuid, date, PrinoVex.Models.EnumPaymentType.credit, filter);
            ammunition = await App.Engine.Database.GetAmmunitionByGuid(ammunitionRowGuid);
            creditUnits = creditUnits / ammunition.AmountPerUnit;
            uint idealUnits = await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(ammunitionRowGuid, date, PrinoVex.Models.EnumPaymentType.ideal, filter);
            ammunition = await App.Engine.Database.GetAmmunitionByGuid(ammunitionRowGuid);
            idealUnits = idealUnits / ammunition.AmountPerUnit;

            return cashUnits + creditUnits + idealUnits;
        }
    }
}
