using Newtonsoft.Json;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Parsing;
using PrinoVex.Database.Models;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PrinoVex.PdfReports
{
    internal partial class SytarexReport
    {
        /// <summary>
        /// The output file name takes the current calendar year, not sytarexYear. Reports for different
        /// sytarexYear values made in the same calendar year therefore share one path.
        /// </summary>
        public async Task<PdfResult> CreateSytarexReportToPdfFile(int sytarexYear)
        {
            PdfResult pdfResult = new PdfResult();
            using PdfDocument pdfDocument = new PdfDocument();

            // Margins
            pdfDocument.PageSettings.Margins.Top = 0;
            // Only the side margins are set. A4 is about 595 points wide, so the content width is
            // 595 - 20 - 20 = 555 points.
            pdfDocument.PageSettings.Margins.Left = 20;
            pdfDocument.PageSettings.Margins.Right = 20;
            pdfDocument.PageSettings.Margins.Bottom = 0;

            // Page Settings
            PdfSection pdfSection = pdfDocument.Sections.Add();
            pdfSection.PageSettings.Orientation = PdfPageOrientation.Portrait;
            pdfSection.PageSettings.Size = PdfPageSize.A4;

            // Create new page
            PdfPage pdfPage = pdfSection.Pages.Add();
            PdfGraphics pdfGraphics = pdfPage.Graphics;
            // The top margin is zero, so an offset of 0 is the very top edge of the page.
            float yOffSet = 0;

            // Create Front Page
            yOffSet = await CreateFrontPage(pdfDocument, yOffSet, pdfSection, pdfPage);

            // Create SytarexResults
            await GenerateSytarexResults(pdfDocument, yOffSet, pdfSection, pdfPage, sytarexYear);

            // Try Create, Open File
            pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "Sytarex_" + DateTime.Now.Date.Year + ".pdf");
            using(FileStream fileStream = File.Open(pdfResult.FileFolderPath, FileMode.Create))
            {
                // Save PDF
                using MemoryStream memoryStream = new MemoryStream();
                pdfDocument.Save(memoryStream);
                memoryStream.Position = 0;
                PdfLoadedDocument loadedDocument = new PdfLoadedDocument(memoryStream);
                PdfCompressionOptions pdfCompressionOptions = new PdfCompressionOptions();
                pdfCompressionOptions.CompressImages = true;
                pdfCompressionOptions.ImageQuality = 20;
                loadedDocument.Save(fileStream);
                loadedDocument.Close(true);
            }

            return pdfResult;
        }

        /// <summary>
        /// Types are processed in the order SortSytarexTypesByTableLength returns. yOffSet is passed by
        /// value; the offset returned by each call is carried over to the next call here.
        /// </summary>
        private async Task GenerateSytarexResults(PdfDocument pdfDocument, float yOffSet, PdfSection pdfSection, PdfPage pdfPage, int sytarexYear)
        {
            List<SytarexTypes> sytarexTypesList = await Database.Queries.Sytarex.GetSytarexTypesAll();            
            List<SytarexTypes> sytarexTypeList = await SortSytarexTypesByTableLength(sytarexTypesList, pdfDocument, yOffSet, pdfSection, pdfPage, sytarexYear);
            foreach(SytarexTypes sytarexType in sytarexTypeList)
            {
                // A type with no cards for sytarexYear yields an empty list, and nothing is generated
                // for that type.
                List<Database.Models.SytarexCards> sytarexCards = await Database.Queries.Sytarex.GetSytarexCardsForType(sytarexType.sytarexType, sytarexYear);
                foreach(Database.Models.SytarexCards sytarexCard in sytarexCards)
                {
                    yOffSet = await GenerateReportForSytarexType(pdfPage, yOffSet, sytarexType, sytarexCard, sytarexYear);
                }
            }                    
        }
    }
}
