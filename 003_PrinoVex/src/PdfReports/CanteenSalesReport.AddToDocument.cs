/*
 * Appends a canteen sales and cash report for the given date to the last page of a PDF document,
 * drawing sections one after another and passing a vertical offset through each drawing call. Most
 * sections after the sales list are first drawn onto a page of a throwaway document to find where
 * they would end, and a fresh page is started when that end exceeds the current page's client
 * height. After each draw, a change in the document's page count shows that drawing spilled onto
 * new pages, so the code switches to the last page and sets the offset to zero. The report ends
 * with a sign-off line for the board member on duty.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;

namespace PrinoVex.PdfReports
{
    partial class CanteenSalesReport
    {
        /// <summary>
        /// Returns the vertical offset on the last page in use after the signature line, so a
        /// caller can keep drawing below it.
        /// </summary>
        public async Task<float> Add(PdfDocument document, DateTime date)
        {
            float yOffset = 0;
            // Drawing starts on the document's current last page rather than on a new one, at
            // offset zero.
            PdfPage page = document.Pages[document.Pages.Count - 1];
            // Snapshot of the page count; comparing against it later is how the code detects that
            // a section added pages itself.
            int nrOfPages = document.Pages.Count;
            PdfDocument measureDocument;
            float measuredOffset;

            // The opening cash total, header and sales list are drawn without a fit check; each
            // call receives the current offset and returns the offset below what it drew.
            yOffset = await GetTotalInCash(page, yOffset, date);
            yOffset = GetCanteenSalesHeader2(page, yOffset);
            yOffset = await GetCanteenSalesSales(page, yOffset, date);

            // Render each section on a scratch page first to see whether it still fits.
            measureDocument = new PdfDocument();
            // The measurement starts at the real current offset, so the result is where the
            // summary would end on this page; for example, an end of 820 on a page whose client
            // height is 780 forces a new page.
            measuredOffset = await GetCanteenSalesSalesSummary(measureDocument.Pages.Add(), yOffset, date);
            measureDocument.Close();
            if (measuredOffset > page.GetClientSize().Height)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            yOffset = await GetCanteenSalesSalesSummary(page, yOffset, date);
            // If drawing added pages, later content goes to the newest page, starting from its
            // top.
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }

            // Spacer between sections; it too can push content onto a new page, so the same
            // page-count check follows it.
            yOffset = EmptyRow(page, yOffset);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }
            measureDocument = new PdfDocument();
            // The same measure-then-place pattern repeats for the skimmed cash, withdrawal,
            // end-of-day correction and closing cash sections.
            measuredOffset = await GetCashSkimmed(measureDocument.Pages.Add(), yOffset, date);
            measureDocument.Close();
            if (measuredOffset > page.GetClientSize().Height)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            yOffset = await GetCashSkimmed(page, yOffset, date);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }

            yOffset = EmptyRow(page, yOffset);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }
            measureDocument = new PdfDocument();
            measuredOffset = await GetCashWithdrawl(measureDocument.Pages.Add(), yOffset, date);
            measureDocument.Close();
            if (measuredOffset > page.GetClientSize().Height)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            yOffset = await GetCashWithdrawl(page, yOffset, date);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }

            yOffset = EmptyRow(page, yOffset);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }
            measureDocument = new PdfDocument();
            measuredOffset = await GetCashCorrectionEOD(measureDocument.Pages.Add(), yOffset, date);
            measureDocument.Close();
            if (measuredOffset > page.GetClientSize().Height)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            yOffset = await GetCashCorrectionEOD(page, yOffset, date);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }

            yOffset = EmptyRow(page, yOffset);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }
            measureDocument = new PdfDocument();
            measuredOffset = await GetTotalInCashAtEnd(measureDocument.Pages.Add(), yOffset, date);
            measureDocument.Close();
            if (measuredOffset > page.GetClientSize().Height)
            {
                page = document.Pages.Add();
                yOffset = 0;
            }
            yOffset = await GetTotalInCashAtEnd(page, yOffset, date);
            if (nrOfPages != document.Pages.Count)
            {
                page = document.Pages[document.Pages.Count - 1];
                nrOfPages = document.Pages.Count;
                yOffset = 0;
            }

            // Adds a gap of 10 before the signature line, updating the offset through the ref
            // argument.
            _PdfHelper.EmptyRow(page, ref yOffset, 10);
            // If the gap left the page count unchanged, the signature goes on the current page;
            // otherwise a further page is added and the signature is written at its top.
            if (nrOfPages == document.Pages.Count)
            {
                _PdfHelper.RightTextRow(page, ref yOffset, "Paraaf Bestuurslid van Dienst");
            }
            else
            {
                page = document.Pages.Add();
                yOffset = 0;
                _PdfHelper.RightTextRow(page, ref yOffset, "Paraaf Bestuurslid van Dienst");
            }

            return yOffset;
        }
    }
}
