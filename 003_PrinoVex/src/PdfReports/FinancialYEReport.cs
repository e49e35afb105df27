/*
 * Builds a year-end financial PDF of three pages (a front page, a summary page and a detailed
 * page) with Syncfusion and saves it to the PDF folder under a file name that carries the year.
 * Generate drives everything: it sets up one A4 portrait section, adds one page per part, and
 * hands each page to a builder method that fills it. Sales rows come from the database, and a
 * vertical offset is passed along and advanced as each text row or table is drawn. Rows whose name
 * contains the marker "!!Kas afgeroomd!!" are not treated as sales: the summary page reports them
 * separately as the cash balance, and both table builders leave them out of their rows and totals.
 */
using PrinoVex.Converters;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Security;

namespace PrinoVex.PdfReports
{
    class FinancialYEReport
    {
        /// <summary>
        /// The logger is created from App.Engine when the field is initialized, so
        /// App.Engine.LogFactory must already exist when this class is constructed.
        /// </summary>
        private readonly ILogger<FinancialYEReport> _log = App.Engine.LogFactory.CreateLogger<FinancialYEReport>();

        /// <summary>
        /// Set once at construction from the local clock and used in both the front-page title and
        /// the output file name, so a report built in January is labelled with the new year.
        /// </summary>
        private Int32 _FinancialYear = DateTime.Now.Year;
        /// <summary>
        /// Instance helper for text rows, fonts and the footer; the header and line drawing used
        /// here are static members of PdfHelper.
        /// </summary>
        private PdfHelper _PdfHelper = new();
        private CurrencyToDouble _c2d;

        //===================================================
        //	Finissäle Samenvatting kaart verkoop
        //===================================================
        public async Task<PdfResult> Generate()
        {
            // The result is returned on both success and failure, with Success telling the caller
            // which one happened.
            PdfResult pdfResult = new PdfResult();
            PdfDocument pdfDocument = new PdfDocument();

            try
            {
                // BestSpeed trades file size for generation time.
                pdfDocument.Compression = PdfCompressionLevel.BestSpeed;

                // The inner try/finally makes sure the document is closed whether saving succeeds
                // or throws; the outer catch then turns any exception into a failed result.
                try
                {
                    //===================================================
                    //	Setting PDF layout 
                    //===================================================
                    pdfDocument.PageSettings.Margins.Top = 0;
                    pdfDocument.PageSettings.Margins.Left = 20;
                    pdfDocument.PageSettings.Margins.Right = 20;
                    pdfDocument.PageSettings.Margins.Bottom = 0;
                    // Every page lives in this one section, so they all share its A4 portrait
                    // settings and the document's left and right margins of 20 points with no top
                    // or bottom margin.
                    PdfSection pdfSection = pdfDocument.Sections.Add();
                    pdfSection.PageSettings.Orientation = PdfPageOrientation.Portrait;
                    pdfSection.PageSettings.Size = PdfPageSize.A4;
                    PdfPage pdfPage = pdfSection.Pages.Add();
                    PdfGraphics graphics = pdfPage.Graphics;

                    //===================================================
                    //	Front page
                    //===================================================
                    float yOffset = 0;
                    // The front page uses the first page added above; each later part gets a fresh
                    // page, so the report has exactly three pages unless a table overflows.
                    await CreateFrontPage(pdfDocument, yOffset, pdfSection, pdfPage);

                    //===================================================
                    //	Finissäle Samenvatting
                    //===================================================
                    yOffset = 0;
                    pdfPage = pdfSection.Pages.Add();
                    // Summary is fetched and drawn before the detailed page, which sets the page
                    // order in the saved file.
                    await CreateFinacialSummaryPage(pdfDocument, pdfSection, pdfPage);

                    //===================================================
                    //	Finissäle Detailed
                    //===================================================
                    yOffset = 0;
                    pdfPage = pdfSection.Pages.Add();
                    await CreateFinacialDetailedPage(pdfDocument, pdfSection, pdfPage);

                    // The name depends only on the year, so a second run in the same year writes
                    // to the same path.
                    pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, $"Eindejaarsrapportage_{_FinancialYear}.pdf");

                    // FileMode.Create overwrites an existing report of the same name; the using
                    // block flushes and closes the stream before the document is closed in
                    // finally.
                    using (FileStream fs = File.Open(pdfResult.FileFolderPath, FileMode.Create))
                    {
                        pdfDocument.Save(fs);
                    }
                }
                finally
                {
                    // Closing with true also disposes the document's resources, so pdfDocument
                    // must not be used after this point.
                    pdfDocument.Close(true);
                }

                pdfResult.Success = true;
                return pdfResult;
            }
            catch (Exception exception)
            {
                // The exception is logged with an empty message; FileFolderPath may already be set
                // even though Success is false.
                _log.LogError(exception, "");
                pdfResult.Success = false;
                return pdfResult;
            }
        }
        /// <summary>
        /// Draws the cover and returns the vertical offset reached after the footer.
        /// </summary>
        public async Task<Single> CreateFrontPage(PdfDocument pdfDocument, Single yOffSet, PdfSection pdfSection, PdfPage pdfPage)
        {
            //===================================================
            //	Header image and title
            //===================================================
            PdfHelper.PrintContributionHeader(pdfDocument, pdfSection, ref yOffSet);
            // Overrides the offset left by the header so the title block starts 20 points above
            // the vertical middle of the first page's client area, whatever the header's height.
            yOffSet = pdfDocument.Pages[0].GetClientSize().Height / 2f - 20f;
            _PdfHelper.CenterTextRow(pdfPage, ref yOffSet, App.Engine.ClubSettings.Name, true, true, 30);
            _PdfHelper.CenterTextRow(pdfPage, ref yOffSet, "Financieel rapport - " + _FinancialYear.ToString(), true, true, 30);
            _PdfHelper.EmptyRow(pdfPage, ref yOffSet);
            PdfHelper.PrintLines(pdfPage, ref yOffSet);
            _PdfHelper.CenterTextRow(pdfPage, ref yOffSet, "Gegenereerd door: PrinoVex", true, false, 10);

            // The footer helper returns the new offset, which becomes this method's result.
            yOffSet = await _PdfHelper.PrintFooter(pdfDocument, yOffSet);
            return yOffSet;
        }
        /// <summary>
        /// Draws the intro text and then the per-transaction table; the offset returned by the
        /// table is not used afterwards.
        /// </summary>
        public async Task CreateFinacialDetailedPage(PdfDocument pdfDocument, PdfSection pdfSection, PdfPage pdfPage)
        {
            //===================================================
            //	Detailed overview of salse
            //===================================================
            float yOffset = 0;
            PdfHelper.DrawHeader(pdfPage, $"Detail overzicht van de telkamer en kantine.", 0, ref yOffset);
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);
            _PdfHelper.NormalTextRow(pdfPage, ref yOffset, "Deze pagina bevat de samengevoegde omzetcijfers uit de kantine en de telkamer. Hier worden de individuele opbrengsten per dag/weken/maand per locatie in een duidelijk overzicht van de totale inkomsten die via deze twee verdienpunten zijn gerealiseerd in het betreffende boekjaar.");
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);

            // Loads one row per recorded sale for the detailed table.
            List<YE_TotalSalesDetails> totalSalesDetails = await App.Engine.Database.Get_YE_FinancialDetailed();
            await InsertSalesDetailsTable(pdfPage, yOffset, totalSalesDetails);
        }
        /// <summary>
        /// Draws the summary page from top to bottom: header, intro, category totals, explanatory
        /// notes including the cash balance, then the full totals table.
        /// </summary>
        public async Task CreateFinacialSummaryPage(PdfDocument pdfDocument, PdfSection pdfSection, PdfPage pdfPage)
        {
            //===================================================
            //	Total overview of salse
            //===================================================
            float yOffset;
            // This list feeds both the cash balance below and the totals table at the end of the
            // page.
            List<YE_TotalSales> totalSales = await App.Engine.Database.Get_YE_FinancialSummary();

            yOffset = 0;
            Double totalSalesBalance = 0;
            // Takes the first summary row whose name contains the marker, with an ordinal,
            // case-sensitive match; when none is found a new default YE_TotalSales is used instead
            // of null.
            YE_TotalSales totalSalesBalanceEntity = totalSales.Find(Line => Line.LineItemName.Contains("!!Kas afgeroomd!!")) ?? new YE_TotalSales();
            // The marker row's sum is negated for display: a stored sum of -350.5 yields 350.5,
            // shown in the text below as "€ 350.50", with the decimal separator taken from the
            // current culture.
            totalSalesBalance = totalSalesBalance - totalSalesBalanceEntity.TotalPriceSum;
            PdfHelper.DrawHeader(pdfPage, $"Totaal overzicht van de telkamer en kantine.", 0, ref yOffset);
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);
            _PdfHelper.NormalTextRow(pdfPage, ref yOffset, "Deze pagina bevat de samengevoegde omzetcijfers uit de kantine en de telkamer. Hier worden de individuele opbrengsten per dag/weken/maand per locatie samengevoegd tot een totaalbedrag, waardoor een duidelijk overzicht ontstaat van de totale inkomsten die via deze twee verdienpunten zijn gerealiseerd in het betreffende boekjaar.");
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);

            // The category table's returned offset is kept so the notes start directly below it.
            yOffset = await InsertSalesPerCategoryTable(pdfPage, yOffset);
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);

            _PdfHelper.NormalTextRow(pdfPage, ref yOffset, "Aangezien de PrinoVex geintroduceerd is dit jaar, zit er een verschil in het overzicht kaarten, kantine en munitieverkoop. Dit is ontstaan doordat het database model nog in onwikkeling was. Hierdoor is een € 20,-- verschil ontstaan in de munitie verkoop en  € 0,70 in de kaartverkoop. Kaartverkoop is inclusief vlaggetjes en munitieboekjes. Voor de kantineverkoop is het € 5,00 verschil.");
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);
            _PdfHelper.NormalTextRow(pdfPage, ref yOffset, "De detail overzicht van kaarten, munitie en kantine verkoop is correct aangezien deze op product gefiltered zijn ipv op locatie. De locatie parameter is pas later toegevoegd aan het database model. Volgend kalenderjaar zal dit verschil niet meer voorkomen. (Extra details kunnen worden opgevraagd bij de ICT beheerder BRIVEVIO).");
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);
            // The formatted cash balance computed above is embedded in this paragraph.
            _PdfHelper.NormalTextRow(pdfPage, ref yOffset, $"Op deze pagina worden tevens de totale kasafsluitingen (totaal afgeroerd van de kas) samengevoegd. Elk afzonderlijk kasdossier – inclusief de openings- en sluitingsbalansen – wordt per dag/wekelijkse en maandelijkse periode opgeteld, waardoor een volledig overzicht ontstaat van het bruto kasbedrag dat gedurende het boekjaar in de kantine en telkamer is verzameld.\r\n\r\nDe totale, afgeronde kasbalans over het gehele boekjaar bedraagt {string.Format("€ {0:F2}",totalSalesBalance)}. Deze som omvat alle dagelijkse, wekelijkse en maandelijkse kasafsluitingen in zowel de kantine als de telkamer, zodat de volledige bruto kaspositie in één overzichtelijk getal wordt weergegeven.");
            _PdfHelper.EmptyRow(pdfPage, ref yOffset);

            // The marker row is in totalSales but is skipped inside InsertSalesTotalsTable, so
            // this table lists only the sales rows and their sum.
            await InsertSalesTotalsTable(pdfPage, yOffset, totalSales);
        }
       
        //===================================================
        //	Elements
        //===================================================
        /// <summary>
        /// Insert sales totals per category
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="yOffset"></param>
        /// <returns></returns>
        private async Task<Single> InsertSalesPerCategoryTable(PdfPage pdfPage, Single yOffset)
        {
            // The grid gets exactly three rows, one each for ammunition, target and canteen sales;
            // this method does not read any marker row.
            List<YE_TotalSales> dataSet = new List<YE_TotalSales>();

            // The string argument selects which category column the query filters on; Sum over an
            // empty result gives 0, so a category with no sales still appears with € 0.00.
            List<YE_TotalSales> ammunitionSales = await App.Engine.Database.Get_YE_PerCategory("AmmunitionRowGuid");
            dataSet.Add(new YE_TotalSales
            {
                LineItemName = "Munitieverkoop",
                TotalPriceSum = ammunitionSales.Sum(setting => setting.TotalPriceSum)
            });

            List<YE_TotalSales> targetSales = await App.Engine.Database.Get_YE_PerCategory("TargetRowGuid");
            dataSet.Add(new YE_TotalSales
            {
                LineItemName = "Kaartenverkoop",
                TotalPriceSum = targetSales.Sum(setting => setting.TotalPriceSum)
            });

            List<YE_TotalSales> canteenSales = await App.Engine.Database.Get_YE_PerCategory("CanteenItemRowGuid");
            dataSet.Add(new YE_TotalSales
            {
                LineItemName = "Kantineverkoop",
                TotalPriceSum = canteenSales.Sum(setting => setting.TotalPriceSum)
            });

            // The list is never empty, so the totals table is always drawn.
            yOffset = await InsertSalesTotalsTable(pdfPage, yOffset, dataSet);
            return yOffset;
        }
        /// <summary>
        /// Insert PdfGrid Items
        /// </summary>
        /// <param name="page"></param>
        /// <param name="yOffset"></param>
        /// <param name="totalSalesList"></param>
        /// <returns></returns>
        private async Task<Single> InsertSalesTotalsTable(PdfPage page, Single yOffset, List<YE_TotalSales> totalSalesList)
        {
            // With an empty list nothing is drawn and the offset comes back unchanged.
            if (totalSalesList.Count == 0)
            {
                return yOffset;
            }

            // Each row is an anonymous object; the grid builds its columns from the properties in
            // declaration order, so lineItem becomes column 0 and items column 1.
            List<Object> data = new List<Object>();
            Double balanceCount = 0;
            foreach (YE_TotalSales lineItem in totalSalesList)
            {
                // Marker rows are matched case-insensitively here and left out of both the rows
                // and the total.
                if (!lineItem.LineItemName.Contains("!!Kas afgeroomd!!", StringComparison.OrdinalIgnoreCase))
                {
                    //Add sales item row
                    var dataItemAdd = new
                    {
                        lineItem = lineItem.LineItemName,
                        items = string.Format("€ {0:F2}", lineItem.TotalPriceSum)
                    };

                    // Only rows that are shown add to the total; for rows of 120.00 and 30.50 the
                    // final row reads "€ 150.50".
                    balanceCount = balanceCount + lineItem.TotalPriceSum;
                    data.Add(dataItemAdd);
                }
            }

            // The total row is always appended last, even if every input row was a marker row, in
            // which case it shows € 0.00.
            data.Add(new
            {
                lineItem = "Totale verkoop:",
                items = string.Format("€ {0:F2}", balanceCount)
            });

            PdfGrid grid = new PdfGrid();
            IEnumerable<object> ienumDataSource = data;
            grid.DataSource = ienumDataSource;

            PdfGridStyle pdfGridStyle = new PdfGridStyle();
            pdfGridStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            pdfGridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            grid.Style = pdfGridStyle;

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            // Column 0 holds names and is left-aligned; column 1 holds amounts and is
            // right-aligned so the decimals line up.
            grid.Columns[0].Format = format;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[1].Format = format;

            //Sum row style
            PdfGridRowStyle pdfGridRowStyleSum = new PdfGridRowStyle();
            pdfGridRowStyleSum.Font = _PdfHelper.GetFont(12, PdfFontStyle.Bold);
            // The last row is the total row appended above, so it gets the bold 12-point font.
            grid.Rows[grid.Rows.Count - 1].Style = pdfGridRowStyleSum;

            //Draw grid
            yOffset = grid.Draw(page, new Syncfusion.Drawing.PointF(10, yOffset)).Bounds.Height + yOffset;

            return yOffset;
        }
        /// <summary>
        /// Insert PdfGrid Items
        /// </summary>
        /// <param name="page"></param>
        /// <param name="yOffset"></param>
        /// <param name="totalSalesDetails"></param>
        /// <returns></returns>
        private async Task<Single> InsertSalesDetailsTable(PdfPage page, Single yOffset, List<YE_TotalSalesDetails> totalSalesDetails)
        {
            // With an empty list nothing is drawn and the offset comes back unchanged.
            if (totalSalesDetails.Count == 0)
            {
                return yOffset;
            }

            List<Object> data = new List<Object>();

            //======================
            //	Insert data to grid
            //======================
            Double balanceCount = 0;
            foreach (YE_TotalSalesDetails lineItem in totalSalesDetails)
            {
                // Marker rows are skipped case-insensitively, matching the rule in
                // InsertSalesTotalsTable.
                if (!lineItem.LineItemName.Contains("!!Kas afgeroomd!!", StringComparison.OrdinalIgnoreCase))
                {
                    //Add sales item row
                    DateTime date = lineItem.LastChangeDate;
                    // Five columns in property order: timestamp, item name, the per-item price
                    // formatted as currency (held in categorie), the quantity (held in
                    // pricePerItem) and the line total.
                    var dataItemAdd = new
                    {
                        date = date.ToString("yyyy-MM-dd HH:mm:ss"),
                        lineItem = lineItem.LineItemName,
                        categorie = string.Format("€ {0:F2}", lineItem.PricePerItem),
                        pricePerItem = lineItem.Quantity,
                        items = string.Format("€ {0:F2}", lineItem.TotalPrice)
                    };

                    // The sum uses each row's TotalPrice, not PricePerItem times Quantity.
                    balanceCount = balanceCount + lineItem.TotalPrice;
                    data.Add(dataItemAdd);
                }
            }

            DateTime now = DateTime.Now;
            // The total row carries the generation time rather than a sale date and leaves the
            // price and quantity columns empty.
            data.Add(new
            {
                date = now.ToString("yyyy-MM-dd HH:mm:ss"),
                lineItem = "Totale verkoop:",
                categorie = "",
                pricePerItem = "",
                items = string.Format("€ {0:F2}", balanceCount)
            });

            PdfGrid grid = new PdfGrid();
            IEnumerable<object> ienumDataSource = data;
            grid.DataSource = ienumDataSource;

            PdfGridStyle pdfGridStyle = new PdfGridStyle();
            pdfGridStyle.Font = _PdfHelper.GetFont(7, PdfFontStyle.Regular);
            pdfGridStyle.CellPadding = new PdfPaddings(2, 2, 2, 2);
            grid.Style = pdfGridStyle;

            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[0].Format = format;
            // The timestamp column is fixed at 120 points and columns 2 to 4 at 80 each, leaving
            // the item name column to take whatever width remains.
            grid.Columns[0].Width = 120f;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Left;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[1].Format = format;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[2].Format = format;
            grid.Columns[2].Width = 80f;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[3].Format = format;
            grid.Columns[3].Width = 80f;

            format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Right;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            grid.Columns[4].Format = format;
            grid.Columns[4].Width = 80f;

            //Sum row style
            PdfGridRowStyle pdfGridRowStyleSum = new PdfGridRowStyle();
            pdfGridRowStyleSum.Font = _PdfHelper.GetFont(12, PdfFontStyle.Bold);
            // Bolds the appended total row, as in InsertSalesTotalsTable.
            grid.Rows[grid.Rows.Count - 1].Style = pdfGridRowStyleSum;

            //Draw grid
            yOffset = grid.Draw(page, new Syncfusion.Drawing.PointF(10, yOffset)).Bounds.Height + yOffset;

            return yOffset;
        }
    }
}
