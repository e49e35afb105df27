/*
 * Draws a one-row, one-cell title grid with centred bold size 10 text at the left edge of the
 * page, starting at the given vertical offset, and returns the offset just below it so later
 * content can be stacked beneath. The two methods differ only in title text, column width and grid
 * font size, and each resets the shared _HeaderCount to zero first.
 */
using PrinoVex.Helpers;
using PrinoVex.Model;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports
{
    partial class PistolRangeReport
    {
        private async Task<float> addHeaderSecondDay(PdfPage page, float yOffset)
        {
            _HeaderCount = 0;

            SizeF page_size = page.Graphics.ClientSize;
            // The client width is split into nine units and the title column takes six of them, so
            // a 540-wide page gives 60 per unit and a 360-wide column.
            float width = page_size.Width / 9;
            float posX = 0;

            PdfGrid grid = new PdfGrid();
            PdfGridStyle grid_style = new PdfGridStyle();

            // The grid font is size 7, but the cell's bold size 10 font set below overrides it for
            // the title text.
            float font_size = 7;
            grid_style.Font = _PdfHelper.GetFont(font_size);
            grid_style.CellPadding = new PdfPaddings(2, 2, 2, 2);

            grid.Style = grid_style;

            grid.Columns.Add(1);
            grid.Columns[0].Width = width * 6;

            PdfGridRow grid_row = grid.Rows.Add();

            var strFormatC = new PdfStringFormat { Alignment = PdfTextAlignment.Center };

            grid_row.Cells[0].Value = "Pistoolbaan";
            grid_row.Cells[0].StringFormat = strFormatC;
            grid_row.Cells[0].Style.Font = _PdfHelper.GetFontBold(10);

            // Adding the drawn bounds height to yOffset gives the next free vertical position; for
            // example, a yOffset of 100 and a height of 18 return 118.
            var bound = grid.Draw(page, new PointF(posX, yOffset)).Bounds;
            yOffset = bound.Height + yOffset;

            return yOffset;
        }
        private async Task<float> addHeaderThirdDay(PdfPage page, float yOffset)
        {
            _HeaderCount = 0;

            SizeF page_size = page.Graphics.ClientSize;
            float width = page_size.Width / 9;
            float posX = 0;

            PdfGrid grid = new PdfGrid();
            PdfGridStyle grid_style = new PdfGridStyle();

            float font_size = 10;
            grid_style.Font = _PdfHelper.GetFont(font_size);
            grid_style.CellPadding = new PdfPaddings(2, 2, 2, 2);

            grid.Style = grid_style;

            grid.Columns.Add(1);
            // Here the column spans three of the nine units, one third of the client width.
            grid.Columns[0].Width = width * 3;

            PdfGridRow grid_row = grid.Rows.Add();

            var strFormatC = new PdfStringFormat { Alignment = PdfTextAlignment.Center };

            grid_row.Cells[0].Value = "Geweerbaan";
            grid_row.Cells[0].StringFormat = strFormatC;
            grid_row.Cells[0].Style.Font = _PdfHelper.GetFontBold(10);

            var bound = grid.Draw(page, new PointF(posX, yOffset)).Bounds;
            yOffset = bound.Height + yOffset;

            return yOffset;
        }
    }
}
