/*
 * Draws the sales section of a day report onto a PDF page as three grids stacked top to bottom,
 * and returns the vertical position below the last one. RenderSales binds the first grid to rows
 * built by CreateSalesReportData. It then adds a four-column table of ammunition register totals
 * per payment type, followed by a two-column table of other register totals. Every grid starts at
 * x 40, and each later grid begins 60 points below the bottom of the previous draw result. The
 * three grids share one PdfGridStyle instance whose Font is reassigned between them.
 */
using PrinoVex.Controls.PdfViewer;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using ReportData = PrinoVex.PdfReports.Models.GunCageSalesReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class GunCageSalesReport : BaseDayReport
{
    /// <summary>
    /// Takes the starting y position on the page and returns the y position where the caller can
    /// continue drawing, which is 60 points below the third grid.
    /// </summary>
    public async Task<float> RenderSales(PdfPage page, DateTime date, float yOffset = 0)
    {
        var pdfGrid = new PdfGrid();
        // Binding a List<ReportData> makes the grid build its columns and header row from
        // ReportData's public properties, so Headers[0] below exists.
        pdfGrid.DataSource = await CreateSalesReportData(date);
        PdfGridStyle gridStyle =
            new PdfGridStyle()
            {
                Font = new PdfStandardFont(PdfFontFamily.Helvetica, 8f),
                TextBrush = PdfBrushes.Black,
                BackgroundBrush = PdfBrushes.White,
                BorderOverlapStyle = PdfBorderOverlapStyle.Inside,
            };
        // Header cells are set to left alignment, while the column Format below right-aligns the
        // body cells that hold the numbers.
        PdfGridRow gridRow = pdfGrid.Headers[0];
        foreach (PdfGridCell cell in gridRow.Cells)
        {
            cell.StringFormat = _alignLeft;
        }
        foreach (PdfGridColumn column in pdfGrid.Columns)
        {
            column.Format = _alignRight;
        }
        pdfGrid.Style = gridStyle;

        // Paginate layout lets rows that overflow this rectangle's height (client height minus
        // 240) continue on following pages.
        var gripRect = new RectangleF(40f, yOffset, 170f, page.Graphics.ClientSize.Height - 240f);
        var gridLayoutFormat = new PdfGridLayoutFormat
        {
            Layout = PdfLayoutType.Paginate,
        };
        var result = pdfGrid.Draw(page, gripRect, gridLayoutFormat);
        // The next grid is placed 60 points below where this one ended.
        yOffset = result.Bounds.Bottom + 60f;

// BOB
        gridStyle.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 10f);

        pdfGrid = new PdfGrid();
        pdfGrid.Columns.Add(4);
        foreach (PdfGridColumn column in pdfGrid.Columns)
        {
            column.Width = 120;
        }
        // The labels go in an ordinary first row, not in a grid header, and the first cell of the
        // amounts row stays empty.
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Kassa BOB";
        gridRow.Cells[1].Value = "Pinnen";
        gridRow.Cells[2].Value = "Creditcard";
        gridRow.Cells[3].Value = "Contant";
        gridRow = pdfGrid.Rows.Add();
        // Each total is awaited separately from the database for the same date, filtered by
        // payment type, then formatted as a string by _c2d using the current culture.
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, EnumPaymentType.debit), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        gridRow.Cells[1].StringFormat = _alignRight;
        gridRow.Cells[2].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, EnumPaymentType.credit), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        gridRow.Cells[2].StringFormat = _alignRight;
        gridRow.Cells[3].Value = _c2d.Convert(await App.Engine.Database.GetAmmunitionSalesTotal(date, EnumPaymentType.cash), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        gridRow.Cells[3].StringFormat = _alignRight;

        gridStyle.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 8f);

        // The style is assigned only here, so this grid renders with the 8-point font set just
        // above it.
        pdfGrid.Style = gridStyle;
        gripRect = new RectangleF(40f, yOffset, 170f, 80f);
        gridLayoutFormat = new PdfGridLayoutFormat
        {
            Layout = PdfLayoutType.Paginate,
        };
        result = pdfGrid.Draw(page, gripRect, gridLayoutFormat);
        yOffset = result.Bounds.Bottom + 60f;

// GUNCAGE
        gridStyle.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 10f);

        pdfGrid = new PdfGrid();
        pdfGrid.Columns.Add(2);

        // OVERIG
        pdfGrid.Rows.Add().Cells[0].Value = "Kassa overig";
        // The first argument differs between rows: Guid.Empty for pinnen, Contant and Missed
        // Transaction, and null for the three currency rows.
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "pinnen";
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(Guid.Empty, date, EnumPaymentType.debit),
            typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Contant";
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(Guid.Empty, date, EnumPaymentType.cash),
            typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Contant NL";
        // The rows pair their labels with payment types: NL with ideal, DEM with credit and EURO
        // with eur.
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(null, date, EnumPaymentType.ideal),
            typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Contant DEM";
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(null, date, EnumPaymentType.credit),
            typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Contant EURO";
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(null, date, EnumPaymentType.eur),
            typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;
        
        gridRow = pdfGrid.Rows.Add();
        gridRow.Cells[0].Value = "Missed Transaction";
        gridRow.Cells[1].Value = _c2d.Convert(await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(Guid.Empty, date, EnumPaymentType.missed),
           typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        gridRow.Cells[1].StringFormat = _alignRight;

        // Any column narrower than 300 points is set to 153. For example, a width of 120 becomes
        // 153, and a width of 320 stays 320.
        PdfGridColumn[]? rowt = pdfGrid.Columns.Cast<PdfGridColumn>().ToArray();
        for ( int i = 0; i < rowt.Length; i++ )
        {
            PdfGridColumn column = rowt[i];
            column.Width = column.Width >= 300f ? column.Width : 153f;
        }
        gridStyle.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 10f);
        pdfGrid.Style = gridStyle;
        // This grid uses the 10-point font and a 200-point-high area, paginating if its rows need
        // more space.
        gripRect = new RectangleF(40f, yOffset, 170f, 200f);
        gridLayoutFormat = new PdfGridLayoutFormat
        {
            Layout = PdfLayoutType.Paginate,
        };
        result = pdfGrid.Draw(page, gripRect, gridLayoutFormat);
        yOffset = result.Bounds.Bottom + 60f;

        return yOffset;
    }

    /// <summary>
    /// Builds the rows for the first grid. A first section holds two rows for each ammunition and
    /// filtered caliber. After a default-valued separator row, a second section holds the same
    /// pairs plus one top-up row per ammunition, and a final default row ends the list. With A
    /// ammunitions and C calibers that gives 4AC + A + 2 rows. For example, A = 3 and C = 2 gives
    /// 12 + 1 + 15 + 1 = 29.
    /// </summary>
    private async Task<List<ReportData>> CreateSalesReportData(DateTime date)
    {
        // Only calibers whose BrassLineName is exactly "2206" or "1300" are included.
        List<Caliber> filteredCalibers = (await App.Engine.Database.GetAllCalibers()).Where(x => x.BrassLineName == "2206" || x.BrassLineName == "1300").ToList();
        List<Ammunition> ammunitions = await App.Engine.Database.GetAllAmmunitions();
        var list = new List<ReportData>();
        foreach (Ammunition item in ammunitions)
        {
            foreach (Caliber caliber in filteredCalibers)
            {
                // This row counts sales from AmmunitionSalesReceiptData restricted by the
                // "Ammunition" argument, and it is the only row type that carries SellPrice as
                // Prijs.
                list.Add(new ReportData
                {
                    Soort = item.Name,
                    Eenheid = await App.Engine.AmmunitionSalesReceiptData.SumSalesOf(item.RowGuid, caliber.RowGuid, date, "Ammunition"),
                    Prijs = item.SellPrice,
                });
                // This is the matching row from the second receipt source, left without a price.
                list.Add(new ReportData
                {
                    Soort = item.Name,
                    Eenheid = await CYBERIOMain.Instance.ExternRailingReceiptData.SumSalesOf(item.RowGuid, caliber.RowGuid, date, "Ammunition"),
                });
            }
        }
        // A row with default values separates the two sections in the grid.
        list.Add(new ReportData());
        foreach (Ammunition item2 in ammunitions)
        {
            foreach (Caliber caliber2 in filteredCalibers)
            {
                // The second section calls SumSalesOf without the "Ammunition" argument and puts
                // the caliber name in Aantal.
                list.Add(new ReportData
                {
                    Soort = item2.Name,
                    Aantal = caliber2.CaliberName,
                    Eenheid = await App.Engine.AmmunitionSalesReceiptData.SumSalesOf(item2.RowGuid, caliber2.RowGuid, date),
                });
                list.Add(new ReportData
                {
                    Soort = item2.Name,
                    Aantal = caliber2.CaliberName,
                    Eenheid = await CYBERIOMain.Instance.ExternRailingReceiptData.SumSalesOf(item2.RowGuid, caliber2.RowGuid, date),
                });
            }
            // iDeal and Contant depend only on the date, so every ammunition's top-up row repeats
            // the same two values. Only Tegoed is looked up per ammunition RowGuid.
            list.Add(new ReportData
            {
                Soort = "Opwaarderen te goed",
                Eenheid = 0u,
                Prijs = 0.0,
                Aantal = "0",
                iDeal = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.ideal),
                Tegoed = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(item2.RowGuid, date, EnumPaymentType.credit),
                Contant = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.cash),
            });
        }
        // A trailing default-valued row closes the list.
        list.Add(new ReportData());
        return list;
    }
}
