/*
 * Builds a day's canteen sales report as a PDF with Syncfusion, and stores the day's calculated
 * balances while doing so. Build makes an empty document and calls GenerateFromForm. That method
 * first has GetInitialPage draw the daily overview, then draws a two-header table of the sales
 * overview, underlines it, and passes the sales list to SaveSales. Each drawing method takes a
 * float vertical offset and returns the offset below what it drew, so layout is threaded from call
 * to call. GetDailyOverview decides page breaks by drawing each block once on a throwaway document
 * to see where it would end. Figures come from App.Engine.Database and the quick-action item in
 * App.AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using Syncfusion.Maui.Buttons;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Grid;
using System.IO;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports
{
    partial class CanteenSalesReport
    {
        /// <summary>
        /// Draws most text rows. Its methods advance the offset they are handed by ref, and one
        /// instance serves every method here.
        /// </summary>
        private Helpers.PdfHelper _PdfHelper = new();
        /// <summary>
        /// Used only by AmountRow, to turn an amount into the display string for the grid's second
        /// cell.
        /// </summary>
        private Converters.CurrencyToDouble _c2d = new();

        /// <summary>A label with its amount in a one-row grid 10 points in; returns the offset below it.</summary>
        private float AmountRow(PdfPage page, float yOffset, string label, double amount)
        {
            // The amount column is fixed at 72 points and both cells are right-aligned, so the
            // label ends just before the amount.
            PdfGrid grid = new PdfGrid { Style = new PdfGridStyle { Font = _PdfHelper.GetFont(7f, PdfFontStyle.Bold), CellPadding = new PdfPaddings(2, 2, 2, 2) } };
            grid.Columns.Add(2);
            grid.Columns[1].Width = 72;
            PdfGridRow row = grid.Rows.Add();
            PdfStringFormat right = new PdfStringFormat { Alignment = PdfTextAlignment.Right };
            row.Cells[0].Value = label;
            row.Cells[0].StringFormat = right;
            row.Cells[1].Value = _c2d.Convert(amount, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            row.Cells[1].StringFormat = right;
            // Adds the drawn grid's height to the start offset to give the offset below it; for
            // example, a 12-point row drawn at 100 returns 112.
            return grid.Draw(page, new PointF(10, yOffset)).Bounds.Height + yOffset;
        }

        /// <summary>The cash in the till at the start of the day.</summary>
        private async Task<float> GetTotalInCash(PdfPage page, float yOffset, DateTime date) =>
            AmountRow(page, yOffset, "IN KAS BIJ AANVANG", await App.Engine.Database.GetStartingCashAmount());

        /// <summary>The cash in the till at the end of the day: the start amount with the day's cash lines (sales, corrections, skims).</summary>
        private async Task<float> GetTotalInCashAtEnd(PdfPage page, float yOffset, DateTime date) =>
            AmountRow(page, yOffset, "IN KAS BIJ EINDE DAG", await App.Engine.Database.GetStartingCashAmount()
                + (await App.Engine.Database.GetSalesDataByDateAsync(date.Date, false)).Where(s => s.PaymentType == EnumPaymentType.cash).Sum(s => s.TotalPrice));

        /// <summary>The cash skimmed off the till, drawn by DrawCashSkimmed.</summary>
        private Task<float> GetCashSkimmed(PdfPage page, float yOffset, DateTime date) => DrawCashSkimmed(date, page, yOffset);

        /// <summary>How many of the item were sold that day, whatever the payment.</summary>
        private Task<uint> GetAmountSold(Guid rowGuid, DateTime date) => App.Engine.Database.GetSoldQuantity(rowGuid, date);

        /// <summary>A blank line; returns the offset below it.</summary>
        private float EmptyRow(PdfPage page, float yOffset)
        {
            // Wraps the helper's by-ref EmptyRow so it can be chained like the other row methods
            // that return the new offset.
            _PdfHelper.EmptyRow(page, ref yOffset);
            return yOffset;
        }

        /// <summary>
        /// One line of the quick-action item's cash sales: the item (numbered by index) and its
        /// price, in the columns of the second header.
        /// </summary>
        private float GetCanteenSalesRow(PdfPage page, float yOffset, int index, DateTime date)
        {
            PdfStandardFont font = new PdfStandardFont(PdfFontFamily.Courier, Shared.FontHelper.SmallFont, PdfFontStyle.Regular);
            PdfStringFormat format = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Middle);
            // Splits the page width into twentieths. With a 515-point client width that is 25.75,
            // so the name is right-aligned to end at 15.75 and the price to end at 101.5.
            float width = page.Graphics.ClientSize.Width / 20;
            // Every row shows the same quick-action item; only the index changes, and date is not
            // read.
            var item = App.AppSettings.SetQuickActionItem1;
            // The index is zero-based, so the first row reads "1. " followed by the name.
            page.Graphics.DrawString($"{index + 1}. {item.Name}", font, PdfBrushes.Black, width - 10, yOffset, format);
            page.Graphics.DrawString(item.PricePerItem.ToString("C2"), font, PdfBrushes.Black, (2 * width) + 50, yOffset, format);
            // Rows are at least 15 points high, even when 1.5 times the small font's height is
            // less.
            return yOffset + Math.Max(font.Height * 1.5f, 15);
        }

        /// <summary>Closes the drawn table with a line under it, on the page it ended on.</summary>
        private Task AddNextPageStrokesAsync(PdfPageBase page, RectangleF bounds)
        {
            // Draws from the bounds' bottom-left to their bottom-right on the page passed in,
            // which GenerateFromForm takes from the layout result so the line lands where the
            // table ended.
            page.Graphics.DrawLine(PdfPens.Black, new PointF(bounds.Left, bounds.Bottom), new PointF(bounds.Right, bounds.Bottom));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reuses the document's last page, or adds one to an empty document, and draws the
        /// overview from offset 0. The offset GetDailyOverview returns is dropped, and the page
        /// returned is the one the overview started on, even if it flowed to later pages.
        /// </summary>
        public async Task<PdfPage> GetInitialPage(PdfDocument document, DateTime date)
        {
            PdfPage page = document.Pages.Count > 0 ? document.Pages[document.Pages.Count - 1] : document.Pages.Add();
            float yOffset = 0;

            yOffset = await GetDailyOverview(document, page, yOffset, date);
            return page;
        }

        /// <summary>
        /// Draws the overview block by block: headers and sales lines, item summary, cash drawer
        /// figures, cash corrections and a sign-off line. Before each block after the sales lines,
        /// it draws that block at the current offset on a page of a throwaway document to learn
        /// where it would end. If that end lies below the real page's client height, it starts a
        /// new page at offset 0 first. After each real draw and each blank line, it checks whether
        /// the page count changed and, if so, continues at the top of the last page.
        /// </summary>
        private async Task<float> GetDailyOverview(PdfDocument document, PdfPage page, float yOffset, DateTime date)
        {
            // Holds the page count seen last; a difference later means a drawing call added pages.
            int numberOfPages = document.Pages.Count;
            PdfDocument temp;
            PdfPage tempPage;
            SizeF pageSize;
            float pagedHeight;
            float height;

            yOffset = GetCanteenSalesHeader1(page, yOffset);
            yOffset = GetCanteenSalesHeader2(page, yOffset);
            // GetCanteenSalesSales begins with both headers again. This block goes straight onto
            // the page without a trial draw.
            yOffset = await GetCanteenSalesSales(page, yOffset, date);

            // The trial run queries the database and draws onto a page that is discarded; only its
            // end offset is kept. For example, a start of 700 and a 90-point block give 790, which
            // is past a client height of about 760, so the block moves to a new page.
            temp = new PdfDocument();
            tempPage = temp.Pages.Add();
            height = await GetCanteenSalesSalesSummary(tempPage, yOffset, date);
            temp.Close();
            pageSize = page.GetClientSize();
            pagedHeight = pageSize.Height;

            if (height > pagedHeight)
            {
                page = document.Pages.Add();
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = await GetCanteenSalesSalesSummary(page, yOffset, date);

            if (numberOfPages != document.Pages.Count)
            {
                // Continuing at offset 0 treats the newly reached last page as empty.
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = EmptyRow(page, yOffset);
            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }

            // Same measure-then-draw step for the cash drawer figures; each balance is read from
            // the database in both runs.
            temp = new PdfDocument();
            tempPage = temp.Pages.Add();
            height = await GetCashWithdrawl(tempPage, yOffset, date);
            temp.Close();
            pageSize = page.GetClientSize();
            pagedHeight = pageSize.Height;

            if (height > pagedHeight)
            {
                page = document.Pages.Add();
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = await GetCashWithdrawl(page, yOffset, date);

            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = EmptyRow(page, yOffset);
            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }

            // On a day with no corrections, the trial returns the start offset unchanged, so this
            // block never forces a new page.
            temp = new PdfDocument();
            tempPage = temp.Pages.Add();
            height = await GetCashCorrectionEOD(tempPage, yOffset, date);
            temp.Close();
            pageSize = page.GetClientSize();
            pagedHeight = pageSize.Height;

            if (height > pagedHeight)
            {
                page = document.Pages.Add();
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = await GetCashCorrectionEOD(page, yOffset, date);

            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }
            yOffset = EmptyRow(page, yOffset);
            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }

            // A second spacer, with 10 passed to the helper, sits before the sign-off line.
            _PdfHelper.EmptyRow(page, ref yOffset, 10);
            if (numberOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                numberOfPages = document.Pages.Count;
                yOffset = 0;
            }

            temp = new PdfDocument();
            tempPage = temp.Pages.Add();
            // This trial starts from height, which still holds the end offset of the corrections
            // trial, not from yOffset.
            _PdfHelper.RightTextRow(tempPage, ref height, "Paraaf Bestuurslid van Dienst");
            temp.Close();
            pageSize = page.GetClientSize();
            pagedHeight = pageSize.Height;

            // A new page here does not update numberOfPages, which is not read again.
            if (height > pagedHeight)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            _PdfHelper.RightTextRow(page, ref yOffset, "Paraaf Bestuurslid van Dienst");

            return yOffset;
        }

        /// <summary>
        /// Draws four balance rows read by key for the date, each rounded to two decimals. The
        /// drawer and vault amounts are read with rate 0, and the end balance with VatRate.Hoog.
        /// </summary>
        private async Task<float> GetCashWithdrawl(PdfPage page, float yOffset, DateTime date)
        {
            float result = yOffset;
            _PdfHelper.NormalRow(page, ref result, "Kassa geldlade:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InCash", date, 0), 2));
            _PdfHelper.NormalRow(page, ref result, "Eindbalans:", (decimal)Math.Round(await App.Engine.Database.GetBalance("EndBalance", date, Shared.VatRate.Hoog), 2));
            // Bar addition is drawer minus end balance plus vault: 250 − 180 + 50 gives 120. The
            // three balances are queried again for this row.
            _PdfHelper.NormalRow(page, ref result, "Baradditie:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InCash", date, 0) - await App.Engine.Database.GetBalance("EndBalance", date, Shared.VatRate.Hoog) + await App.Engine.Database.GetBalance("InWithdrawn", date, 0), 2));
            _PdfHelper.NormalRow(page, ref result, "Geld in kluis:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InWithdrawn", date, 0), 2));
            return result;
        }

        private async Task<float> GetCashCorrectionEOD(PdfPage page, float yOffset, DateTime date)
        {
            float result = yOffset;
            var rows = await App.Engine.Database.GetCashCorrectionAsync(date);
            // With no corrections, nothing is drawn and the offset comes back unchanged.
            if (rows.Count == 0)
                return result;

            _PdfHelper.DescriptionBoldRow(page, ref result, "Cash Correcties:");
            foreach (var row in rows)
            {
                // Each correction is labelled with its payment type and description, and shows its
                // own amount whatever the payment type.
                _PdfHelper.NormalRow(page, ref result,
                    $"{row.Correction.PaymentType} ({row.Description}):",
                    (decimal)Math.Round(row.Correction.Amount, 2));
            }
            _PdfHelper.DescriptionBoldRightRow(page, ref result, $"Save amount:");
            // Only cash corrections enter the total, negated. For example, cash −20 and +5 with
            // pin −10 print 15.00, with the current culture's decimal separator.
            _PdfHelper.RightTextRow(page, ref result, ((decimal)(rows.Where(x => x.Correction.PaymentType == EnumPaymentType.cash).Sum(x => x.Correction.Amount) * -1)).ToString("F2"));
            return result;
        }

        /// <summary>
        /// Adds the day's canteen sales to the document and returns the page the report ends on.
        /// </summary>
        public async Task<PdfPage> GenerateFromForm(PdfDocument document, DateTime date)
        {
            // Fetched before any drawing; the same list feeds the table and the balances SaveSales
            // stores.
            List<CanteenSalesModel> sales = await App.Engine.GetSoldItems(date);
           
            PdfPage page = await GetInitialPage(document, date);
            int numberOfPages = document.Pages.Count;

            float yOffset = 0;
            PdfPageBase testPage = document.Pages[document.Pages.Count - 1];

            // Read after the overview has been drawn, so the number is the last page so far, e.g.
            // "Pagina 2" when the overview spilled onto a second page.
            string pageNumber = "Pagina " + document.Pages.Count.ToString();
            PdfFont footerFont = new PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.NormalFont);
            float footerHeight = (footerFont.Height * 4);
            // x is 595 minus three inches (216 points), giving 379. The page number is drawn at
            // x/2 − 5 = 184.5, at the top of the last page.
            float x = 595 - (3 * 72), y = 842 - 100;

            PdfFont font = new PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.NormalFont, PdfFontStyle.Italic);
            SizeF textSize = font.MeasureString(pageNumber);

            testPage.Graphics.DrawString(pageNumber, new PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.NormalFont), PdfBrushes.Black, x / 2 - 5, 0);

            // White borders and backgrounds with black text leave body cells looking borderless.
            // Only the two header rows get a 0.5-point black border and a bold font.
            PdfLightTable table = new PdfLightTable();
            table.Style.CellSpacing = 5;
            table.Style.BorderPen = new PdfPen(new PdfColor(Color.White.ToArgb()), 0.1f);
            table.Style.DefaultStyle.BackgroundBrush = new PdfSolidBrush(new PdfColor(Color.White.ToArgb()));
            table.Style.DefaultStyle.BorderPen = new PdfPen(new PdfColor(Color.White.ToArgb()));
            table.Style.DefaultStyle.StringFormat = new PdfStringFormat(PdfTextAlignment.Left, PdfVerticalAlignment.Middle);
            table.Style.DefaultStyle.TextBrush = new PdfSolidBrush(new PdfColor(Color.Black.ToArgb()));
            table.Style.HeaderStyle.BorderPen = new PdfPen(new PdfColor(Color.Black.ToArgb()), 0.5f);
            table.Style.HeaderRowCount = 2;
            table.Style.HeaderStyle.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.NormalFont, PdfFontStyle.Bold);

            table.DataSource = CanteenSales.GetOverview(sales);
            // TableDirect makes the table take its rows and columns directly from the object
            // GetOverview builds from the sales list.
            table.DataSourceType = PdfLightTableDataSourceType.TableDirect;
            table.Columns[0].StringFormat = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Middle);
            // The table starts at yOffset 0 on the page returned by GetInitialPage. layoutResult.Page is the
            // page where the table ended, which may be a later page.
            PdfLayoutResult layoutResult = table.Draw(page, new PointF(0, yOffset));

            // From here on, page is the page the table ended on, which is what the caller gets
            // back.
            page = layoutResult.Page;
            await AddNextPageStrokesAsync(layoutResult.Page, layoutResult.Bounds);
            // Storing the balances is part of generating the report: every call writes the nine
            // calculated values again for this sales list.
            await SaveSales(sales);
            return page;
        }

        /// <summary>
        /// Renders the day's report into a new document and returns its bytes.
        /// </summary>
        public async Task<byte[]> Build(DateTime date)
        {
            PdfDocument document = new PdfDocument();
            await GenerateFromForm(document, date);

            MemoryStream s = new MemoryStream();

            document.Save(s);

            // Save leaves the stream positioned at its end, so it is rewound before reading.
            s.Seek(0, SeekOrigin.Begin);

            var file = new byte[s.Length];
            // For a MemoryStream, one read copies the whole saved document, since it is already in
            // memory.
            await s.ReadAsync(file);
            return file;
        }

        /// <summary>
        /// Writes nine values, each derived from the sales list by a CanteenSales method, under the
        /// matching Shared.Extensions key. The calls are awaited one after another; an exception
        /// from any call stops the rest. Returns true once all nine complete.
        /// </summary>
        public async Task<bool> SaveSales(List<CanteenSalesModel> sales)
        {
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_CASH, (decimal)CanteenSales.CashInlay(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_LOH, (decimal)CanteenSales.FreeVatHigh(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_LOL, (decimal)CanteenSales.FreeVatLow(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_VAH, (decimal)CanteenSales.VaultBalanceHigh(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_VAL, (decimal)CanteenSales.VaultBalanceLow(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_WAH, (decimal)CanteenSales.BarHigh(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_WAL, (decimal)CanteenSales.BarLow(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_WAP, (decimal)CanteenSales.WithdrawalBalance(sales));
            await App.Engine.Database.SaveCalculatedBalance(Shared.Extensions.CALCULATED_RED, (decimal)CanteenSales.CashReturned(sales));

            return true;
        }
        
        /// <summary>
        /// Draws both headers, then one line per cash unit sold of the quick-action item, then a
        /// total line for each of cash, pin and PayPal.
        /// </summary>
        private async Task<float> GetCanteenSalesSales(PdfPage page, float yOffset, DateTime date)
        {
            float result = yOffset;

            result = GetCanteenSalesHeader1(page, result);
            result = GetCanteenSalesHeader2(page, result);

            // One line is drawn per unit sold for cash, so 3 sold prints lines numbered 1 to 3.
            uint rowCount = await App.Engine.Database.CountSoldItemsByMetaDataRowGuid(App.AppSettings.SetQuickActionItem1.Guid, date, EnumPaymentType.cash, "");
            // Dividing by 1 leaves the count unchanged.
            uint n = rowCount / 1;
            for (int i = 0; i < n;i++)
            {
                result = GetCanteenSalesRow(page, result, (i*1), date);
            }

            rowCount = await App.Engine.Database.CountSoldItemsByMetaDataRowGuid(App.AppSettings.SetQuickActionItem1.Guid, date, EnumPaymentType.cash, "");
            // A payment type gets a total line only when its count is above zero; with a count of
            // zero the offset still moves down 12 points.
            result = GetCanteenSalesSummary(page, result, date, rowCount);

            rowCount = await App.Engine.Database.CountSoldItemsByMetaDataRowGuid(App.AppSettings.SetQuickActionItem1.Guid, date, EnumPaymentType.pin, "");
            result = GetCanteenSalesSummary(page, result, date, rowCount);

            rowCount = await App.Engine.Database.CountSoldItemsByMetaDataRowGuid(App.AppSettings.SetQuickActionItem1.Guid, date, EnumPaymentType.PayPal, "");
            result = GetCanteenSalesSummary(page, result, date, rowCount);

            return result;
        }

        /// <summary>
        /// The cash-only quantity of one item on the date; the divider of 1 keeps it unchanged.
        /// </summary>
        private async Task<uint> GetSoldQuantityByMetaDataRowGuid(Guid canteenItemRowGuid, DateTime date)
        {
            uint count = await App.Engine.Database.GetSoldQuantityByMetaDataRowGuid(canteenItemRowGuid, date, EnumPaymentType.cash, "");
            uint divider = 1;
            uint result = count / divider;
            
            return result;
        }

        private async Task<float> GetCanteenSalesSalesSummary(PdfPage page, float yOffset, DateTime date)
        {
            float result = yOffset;
            float height;

            // The first header is drawn only when the quick-action item is itself a canteen item;
            // the second header is always drawn.
            if (await App.Engine.Database.IsCanteenItemByItemData(App.AppSettings.SetQuickActionItem1.Guid)) result = GetCanteenSalesHeader1(page, result);
            result = GetCanteenSalesHeader2(page, result);
            foreach (var item in await App.Engine.Database.GetCanteenItemsAll())
            {
                // Only cash sales count here; a quantity of 0 becomes null, so that item gets no
                // row.
                int amount = (int)Math.Round((double)await this.GetSoldQuantityByMetaDataRowGuid(item.Guid, date), 0);
                result = GetCanteenSalesSummaryRow(page, result, item.Name, amount > 0 ? amount : null);
            }

            return result;
        }

        /// <summary>
        /// Draws a rule across the page at the offset, then the Product, Inkoop and Verkoop
        /// headings on that line.
        /// </summary>
        private float GetCanteenSalesHeader1(PdfPage page, float yOffset)
        {
            float result = yOffset;

            PdfStandardFont font = new PdfStandardFont(PdfFontFamily.Courier, Shared.FontHelper.SmallFont, PdfFontStyle.Regular);
            PdfBrush brush = PdfBrushes.Black;
            PdfStringFormat format = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Middle);
            PdfPen pen = PdfPens.Black;
            float size = font.Height * 1.5f;

            size = size < 15 ? 15 : size;

            page.Graphics.DrawLine(pen, new PointF(0, result), new PointF(page.Graphics.ClientSize.Width, result));

            string product = "Product";
            SizeF stringWidth = page.Graphics.MeasureString(product, font);
            // The column is a twentieth of the width; with 25.75 this puts the right edge of
            // "Product" at 25.75 + 12.125 = 37.875.
            page.Graphics.DrawString(product, font, brush, (page.Graphics.ClientSize.Width / 20) - ((page.Graphics.ClientSize.Width / 20 - 50) / 2), result, format);


            string basePrice = "Inkoop";
            stringWidth = page.Graphics.MeasureString(basePrice, font);
            // Adding half the measured text width shifts each heading's right edge by half its own
            // width.
            page.Graphics.DrawString(basePrice, font, brush, (2 * (page.Graphics.ClientSize.Width / 20)) + 190 + (stringWidth.Width / 2), result, format);

            string totalPrice = "Verkoop";
            stringWidth = page.Graphics.MeasureString(totalPrice, font);
            page.Graphics.DrawString(totalPrice, font, brush, (2 * (page.Graphics.ClientSize.Width / 20)) + 260 + (stringWidth.Width / 2), result, format);

            // The 15-point minimum computed above is replaced by the measured height of "Verkoop",
            // so the header advances by one text line.
            size = stringWidth.Height;

            result = yOffset + size;
            return result;
        }

        /// <summary>
        /// Draws a rule and the Product, Prijs, Basis, Totaal and Winst headings on one line, and
        /// returns the offset below them.
        /// </summary>
        private float GetCanteenSalesHeader2(PdfPage page, float yOffset)
        {
            float result = yOffset;
            PdfStandardFont font = new PdfStandardFont(PdfFontFamily.Courier, Shared.FontHelper.SmallFont, PdfFontStyle.Regular);
            PdfBrush brush = PdfBrushes.Black;
            PdfStringFormat format = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Middle);
            PdfPen pen = PdfPens.Black;
            float size = font.Height * 1.5f;

            size = size < 15 ? 15 : size;

            page.Graphics.DrawLine(pen, new PointF(0, result), new PointF(page.Graphics.ClientSize.Width, result));

            string product = "Product";
            SizeF stringWidth = page.Graphics.MeasureString(product, font);
            page.Graphics.DrawString(product, font, brush, (page.Graphics.ClientSize.Width / 20) - ((page.Graphics.ClientSize.Width / 20 - 50) / 2), result, format);

            string price = "Prijs";
            stringWidth = page.Graphics.MeasureString(price, font);
            page.Graphics.DrawString(price, font, brush, (2 * (page.Graphics.ClientSize.Width / 20)) + 50 + (stringWidth.Width / 2), result, format);

            string basePrice = "Basis";
            stringWidth = page.Graphics.MeasureString(basePrice, font);
            page.Graphics.DrawString(basePrice, font, brush, (3 * (page.Graphics.ClientSize.Width / 20)) + 170 - (stringWidth.Width / 2), result, format);

            string totalPrice = "Totaal";
            stringWidth = page.Graphics.MeasureString(totalPrice, font);
            // Totaal uses the same x position as Inkoop in the first header.
            page.Graphics.DrawString(totalPrice, font, brush, (2 * (page.Graphics.ClientSize.Width / 20)) + 190 + (stringWidth.Width / 2), result, format);

            string margin = "Winst";
            stringWidth = page.Graphics.MeasureString(margin, font);
            page.Graphics.DrawString(margin, font, brush, (3 * (page.Graphics.ClientSize.Width / 20)) + 260 - (stringWidth.Width / 2), result, format);

            size = stringWidth.Height;

            // Advances by the measured height of "Winst", not by the 15-point minimum.
            result = yOffset + size;
            return result;
        }

        /// <summary>
        /// Draws a rule and a "--&gt; Totaal kassa" line with the amount when the amount is above
        /// zero; date is not read.
        /// </summary>
        private float GetCanteenSalesSummary(PdfPage page, float yOffset, DateTime date, uint ammount, PdfTextAlignment textAlignment = PdfTextAlignment.Left)
        {
            float result = yOffset;
            float size;

            PdfBrush brush = PdfBrushes.Black;
            PdfStringFormat format;
            PdfPen pen = PdfPens.Black;

            string data;

            // Integer division gives 12: the step taken when nothing is drawn.
            size = 36 / 3;
           
            if (ammount > 0) {
                PdfFont font = new PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.NormalFont);
                format = new PdfStringFormat(textAlignment, PdfVerticalAlignment.Middle);

                size = font.Height * 1.5f;
                size = size < 15 ? 15 : size;

                page.Graphics.DrawLine(pen, new PointF(0, yOffset), new PointF(page.Graphics.ClientSize.Width, yOffset));
                data = "--> Totaal kassa";

                page.Graphics.DrawString(data, font, brush, (page.Graphics.ClientSize.Width / 20), result, format);

                // The count itself is formatted as currency, so 3 prints as 3.00 with the
                // culture's currency symbol.
                data = ammount.ToString("C2");
                page.Graphics.DrawString(data, font, brush, (3 * (page.Graphics.ClientSize.Width / 20)) + 200, result, format);
            }

            result = yOffset + size;

            return result;
        }

        /// <summary>
        /// Draws one summary line, with a rule above it, for an item that has a quantity.
        /// </summary>
        private float GetCanteenSalesSummaryRow(PdfPage page, float yOffset, string item, int? ammount)
        {
            float result = yOffset;
            PdfStandardFont font = new PdfStandardFont(PdfFontFamily.Courier, Shared.FontHelper.SmallFont, PdfFontStyle.Regular);
            PdfBrush brush = PdfBrushes.Black;
            PdfStringFormat format = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Middle);
            PdfPen pen = PdfPens.Black;
            float size = font.Height * 1.5f;

            // A null amount draws nothing and leaves the offset as it was, so items without sales
            // take no space.
            if (ammount != null)
            {

                size = size < 15 ? 15 : size;

                page.Graphics.DrawLine(pen, new PointF(0, result), new PointF(page.Graphics.ClientSize.Width, result));

                page.Graphics.DrawString(item, font, brush, (page.Graphics.ClientSize.Width / 20) - 10, result, format);

                // The plain C format uses the current culture's currency symbol and its default
                // number of decimals.
                page.Graphics.DrawString(((int)ammount).ToString("C"), font, brush, (3 * (page.Graphics.ClientSize.Width / 20)) + 170 - 10, result, format);

                result = yOffset + size;
            }

            return result;
        }

        /// <summary>
        /// Writes "Continue" right-aligned at the top of the given page through the helper.
        /// </summary>
        public async Task AddContinueOnNextPage(PdfPageBase page)
        {
            float yOffset = 0;
            PdfStandardFont font = new Syncfusion.Pdf.Graphics.PdfStandardFont(PdfFontFamily.TimesRoman, Shared.FontHelper.SmallFont, PdfFontStyle.Italic);
            string pageNumber = "Continue";
            SizeF textSize1 = font.MeasureString(pageNumber);
            float offset = page.Graphics.ClientSize.Width - (2 * textSize1.Width) - 24;

            _PdfHelper.RightTextRow(page, ref yOffset, pageNumber);
        }

        /// <summary>
        /// Starts 10 points below the bottom of the given bounds, then draws a heading and four
        /// balance rows for the date.
        /// </summary>
        public async Task AddCashinfo(PdfPageBase page, RectangleF boundsF, float yOffset, DateTime date)
        {
            float offset;
            offset = boundsF.Bottom + 10;

            _PdfHelper.LeftAllignedNormalRow(page, ref offset, "Kas overzicht:");

            _PdfHelper.NormalRow(page, ref offset, "Kassa geldlade:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InCash", date, 0), 2));
            _PdfHelper.NormalRow(page, ref offset, "Eindbalans:", (decimal)Math.Round(await App.Engine.Database.GetBalance("EndBalance", date, Shared.VatRate.Hoog), 2));
            // Unlike GetCashWithdrawl, this bar addition leaves out the vault amount: 250 − 180
            // gives 70.
            _PdfHelper.NormalRow(page, ref offset, "Baradditie:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InCash", date, 0) - await App.Engine.Database.GetBalance("EndBalance", date, Shared.VatRate.Hoog), 2));
            _PdfHelper.NormalRow(page, ref offset, "Geld in kluis:", (decimal)Math.Round(await App.Engine.Database.GetBalance("InWithdrawn", date, 0), 2));
        }
    }
}
