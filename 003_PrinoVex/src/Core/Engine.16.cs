/*
 * Builds a canteen PDF report for one date. RequestCanteenReport passes the date to
 * GenerateCanteenChecklist, which writes checklist pages and then sales pages into one multi-page
 * document and saves it.
 */
using PrinoVex.Helpers;
using PrinoVex.Helpers.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Diagnostics;

namespace PrinoVex.Core;

internal partial class Engine
{
    #region Settings Manager
    private bool _settingsChanged;

    public async Task<PdfResult> RequestCanteenReport(DateTime reportingDate, List<bool> opt)
    {
        try
        {
            // Get tax report for kitchen & canteen separately...
            var reportResult = await GenerateCanteenChecklist(reportingDate, opt);

            // Only PdfReport is copied from the saved result into a fresh PdfResult.
            return new PdfResult
            {
                PdfReport = reportResult.PdfReport
            };
        }

        catch (Exception ex)
        {
            throw ex;
        }
    }
    #endregion

    public static async Task<PdfResult> GenerateCanteenChecklist(DateTime reportingDate, List<bool> checklistItems)
    {
        using MultiPageReport report = new();

        // The checklist is written before the sales report, so it comes first in the document. The
        // sales report gets only the date part of reportingDate, while the checklist gets the full
        // value.
        await new CanteenChecklistReport().GenerateFromForm(report.Document, reportingDate);
        await new CanteenSalesReport().GenerateFromForm(report.Document, reportingDate.Date);

        PdfResult result = await report.SaveDocument("CanteenChecklist", reportingDate);
        return result;
    }
}
