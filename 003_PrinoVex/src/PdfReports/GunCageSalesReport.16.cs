/*
 * Draws small notice and totals grids onto a PDF page, each starting at a given vertical offset.
 * Each method builds a grid, draws it at x = 10 and returns the offset just below it, so callers
 * can stack sections down the page by passing each result into the next call.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Globalization;
using System.Threading.Tasks;
using PrinoVex.Data;
using PrinoVex.Converters;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    internal partial class GunCageSalesReport
    {
        /// <summary>
        /// Draws a single-cell, centred notice in red text and returns the new vertical offset.
        /// </summary>
        private async Task<float> GetURPNluwPwdPresistentId(PdfPage page, float yOffset)
        {
            var product = new PdfGrid();

            PdfGridStyle gridHeaderStyle = new PdfGridStyle
            {
                CellPadding = new PdfPaddings(2, 2, 2, 2),
                Font = _PdfHelper.GetUserRedFont(12),
            };

            product.Style = gridHeaderStyle;
            product.Columns.Add(1);

            var rowGeldMetKluis = product.Rows.Add();
            PdfStringFormat format = new PdfStringFormat { Alignment = PdfTextAlignment.Center };
            rowGeldMetKluis.Cells[0].Value = "LET OP!!!!!!!!!!!!!!!!\r\nGeld van de Interne Club Competitie in de aparte geldkist";
            rowGeldMetKluis.Cells[0].StringFormat = format;
            rowGeldMetKluis.Cells[0].Style.TextBrush = PdfBrushes.Red;
            // Drawing at the incoming offset places this block directly under whatever the caller
            // drew before.
            var textLayoutResult = product.Draw(page, new PointF(10, yOffset));
            var titleBounds = textLayoutResult.Bounds;
            // The next offset is the old one plus the drawn height; for example, 100 plus a
            // 40-point grid gives 140.
            yOffset = titleBounds.Height + yOffset;


            return yOffset;

        }

        private async Task<float> GetgotIT(PdfPage page, float yOffset)
        {
            var product = new PdfGrid();

            PdfGridStyle gridHeaderStyle = new PdfGridStyle
            {
                CellPadding = new PdfPaddings(2, 2, 2, 2),
                Font = _PdfHelper.GetUserFont(12),
            };

            product.Style = gridHeaderStyle;
            // The two calls add two columns and then one more; only cells 0 and 1 get values.
            product.Columns.Add(2);
            product.Columns.Add(1);

            PdfStringFormat format = new PdfStringFormat { Alignment = PdfTextAlignment.Right };

            var rowNewTotals = product.Rows.Add();
            rowNewTotals.Cells[0].Value = "Totaal open pos";
            var totalsCurrencyToDoubleConvter = new CurrencyToDouble();
            // The awaited open-positions total is passed to CurrencyToDouble.Convert with a string
            // target type and the current culture, and the result becomes the cell text.
            rowNewTotals.Cells[1].Value = totalsCurrencyToDoubleConvter.Convert(await GetTotalOpenPositions(), typeof(string), null, CultureInfo.CurrentCulture);
            rowNewTotals.Cells[1].StringFormat = format;



            var textLayoutResult = product.Draw(page, new PointF(10, yOffset));
            var titleBounds = textLayoutResult.Bounds;
            yOffset = titleBounds.Height + yOffset;





            return yOffset;

        }

	}
}
