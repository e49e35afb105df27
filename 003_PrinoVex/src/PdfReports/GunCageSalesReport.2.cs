/*
 * Renders a sales report into a given PDF page: it draws a header image and two titles in a
 * 70-point band, reads the first stored job setting for its date, then draws report sections one
 * below another. Each section call takes the current vertical offset and returns the offset
 * beneath what it drew, chaining from the header band down to the closing row.
 */
using System;
using System.IO;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Drawing;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports
{
    partial class GunCageSalesReport
    {
        public async Task<PdfPage> draw(PdfPage page)
        {
            var stream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync($"raw_brivevio_marine_ar15.png");

            // The package stream is copied into memory and rewound to position 0 so the bitmap
            // reads from the start.
            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;

            PdfImage brivevioImage = new PdfBitmap(memoryStream);

            // At least one JobSetting must be stored, because its date selects the data for every
            // section.
            JobSetting js = (await Db.Collection<JobSetting>())[0];

            float GunCageSalesReportImageSectionHeight = 70;

            page.Graphics.DrawImage(brivevioImage, PointF.Empty, new SizeF(150, getApproximateSize("raw_brivevio_marine_ar15.png", 240, 45, 150)));

            // The titles sit at y = 70 - 40 = 30, inside the header band above where the sections
            // begin.
            page.Graphics.DrawString("BRIVEVIO Marine Basis", new PdfStandardFont(PdfFontFamily.Helvetica, 20, PdfFontStyle.Bold), PdfBrushes.Black, new PointF(280, GunCageSalesReportImageSectionHeight - 40));
            page.Graphics.DrawString("Inslaan wijkopzichter", new PdfStandardFont(PdfFontFamily.Helvetica, 15, PdfFontStyle.Bold), PdfBrushes.Black, new PointF(690, GunCageSalesReportImageSectionHeight - 40));

            float yOffset = GunCageSalesReportImageSectionHeight;

            // The final offset is not used after this.
            yOffset = await DrawReportSections(page, yOffset, js.date);

            return page;
        }
        private async Task<float> DrawReportSections(PdfPage page, float yOffset, DateTime date)
        {
            // Each call starts where the previous one ended, so reordering these calls moves
            // sections on the page.
            yOffset = await GetTargetsHeader(page, yOffset);
            yOffset = await GetTargetsSales(page, yOffset, date);
            yOffset = await GetTargetSalesSummary(page, yOffset, date);
            yOffset = await GetAmmunitionSalesSummary(page, yOffset, date);
            yOffset = GetAmmunitionHeader2(page, yOffset);
            yOffset = await GetAmmunitionSales(page, yOffset, date);
            // Blank rows separate the cash sections.
            yOffset = EmptyRow(page, yOffset);
            yOffset = await GetCashSkimmed(page, yOffset, date);
            yOffset = EmptyRow(page, yOffset);
            yOffset = await GetCashWithdrawl(page, yOffset, date);
            yOffset = EmptyRow(page, yOffset);
            yOffset = await GetCashCorrectionEOD(page, yOffset, date);
            yOffset = EmptyRow(page, yOffset);
            yOffset = await GetTotalInCashAtEnd(page, yOffset, date);
            yOffset = EmptyRow(page, yOffset);
            yOffset = await GetSalesSummary(page, yOffset, date);
            // The helper calls update yOffset by ref instead of returning it, and 10 sets the gap
            // before the right-aligned closing text.
            _PdfHelper.EmptyRow(page, ref yOffset, 10);
            _PdfHelper.RightTextRow(page, ref yOffset, "Paraaf Bestuurslid van Dienst");

            return yOffset;
        }
    }
}
