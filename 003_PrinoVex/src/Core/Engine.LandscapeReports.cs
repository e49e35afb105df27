/*
 * Builds the daily canteen and gun cage PDF reports by having report classes write pages into a
 * shared MultiPageReport document, then saving it. The gun cage path saves a portrait document,
 * builds a separate landscape document whose pages are rotated, merges the two files, then appends
 * each non-empty CanteenReports file one merge at a time. Steps hand on only file paths.
 */
using Syncfusion.Pdf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Models;
using PrinoVex.PdfReports;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task<PdfResult> GenerateCanteenChecklistReportAsync(DateTime reportingDate, List<bool> criticalDumpCanteenChecked)
        {
            var report = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Portrait);

            // The order of these calls sets the page order, so checklist pages come before sales
            // pages.
            await new CanteenChecklistReport()
                .GenerateFromForm(report.Document, reportingDate.Date, criticalDumpCanteenChecked);

            await new CanteenSalesReport()
                .GenerateFromForm(report.Document, reportingDate.Date);

            return await report.SaveDocument("CanteenChecklist", reportingDate);
        }

        public async Task<string> GenerateLandscapeCanteenReportsAsync( DateTime reportingDate)
        {
            try
            {

                // --- 1. Rapporten toevoegen aan report ---
                var report = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Portrait);

                PdfPage lastPage;

                lastPage = await new GunCageSalesReport()
                    .GenerateFromForm( report.Document, reportingDate.Date);

                lastPage = await new WeaponsHandoutOverviewReport()
                    .GenerateFromForm(report.Document, reportingDate.Date);

                lastPage = await new ShotRegister()
                    .Initialize(report.Document, reportingDate.Date);

                var pdfResult = await report.SaveDocument("GunCagePortait", reportingDate);

                // The landscape file must exist before merging, since only its path is passed on.
                string gunCageFile = await GenerateLandscapeGunCageReportsAsync(reportingDate);

                // --- 2. Samengevoegde PDF samenstellen ---
                string fileName = MergePdfDocuments( pdfResult.FileFolderPath, gunCageFile, "GunCageSalesReport", reportingDate);
               
                int c = 1;

                foreach (var file in CanteenReports)
                    if(!string.IsNullOrEmpty(file))
                    {
                        // Each merge writes a new file with a counter suffix: with entries "a",
                        // "", "b" the names become _c1 and _c2, because empty entries skip the
                        // increment. fileName advances only on a non-empty result, so a failed
                        // merge keeps the previous file.
                        string merged = MergePdfDocuments(fileName, file, $"GunCageSalesReport_c{c++}", reportingDate);
                        if (!string.IsNullOrEmpty(merged))
                            fileName = merged;
                    }

                return fileName;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        public async Task<string> GenerateLandscapeGunCageReportsAsync(DateTime date)
        {
            var doc = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Landscape);
            await new AmmunitionSalesReport().GenerateFromForm(doc.Document, date.Date);
            await new PistolRangeReport(DateTime.Now.Date).GenerateFromForm(doc.Document, date.Date);
            // When this flag is set, a second range report pass is written into the same document.
            if (App.Engine.ReportRangeUsage)
            {
                await new PistolRangeReport(DateTime.Now.Date).GenerateFromForm(doc.Document, date.Date);
            }
            var ammo = await doc.SaveDocument("GunCageSalesReportLandscape", date);
            // The saved landscape file is rotated into a new file, and that file's path is
            // returned for merging.
            return this.RotatePages(ammo.FileFolderPath, "GunCageSalesReportRotated");

        }
    }
}
