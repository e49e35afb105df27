using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using Syncfusion.Pdf;

namespace PrinoVex.Core;

/// <summary>
/// The report and print calls the screens make on the engine.
/// </summary>
internal partial class Engine
{
    /// <summary>
    /// The end-of-day canteen reports in one file: the checklist with the given answers, then the
    /// day's sales.
    /// </summary>
    public async Task<PdfResult> GenerateCanteenReportsAsync(DateTime reportingDate, List<bool> checks)
    {
        MultiPageReport report = new(PdfPageOrientation.Portrait);
        await new CanteenChecklistReport().GenerateFromForm(report.Document, reportingDate.Date, checks);
        await new CanteenSalesReport().GenerateFromForm(report.Document, reportingDate.Date);
        return await report.SaveDocument("CanteenChecklist", reportingDate);
    }

    /// <summary>
    /// Prints the label of a SYTAREX result.
    /// </summary>
    public Task Print(SytarexResults sytarexResult) => PrintSytarexTag(sytarexResult);
}
