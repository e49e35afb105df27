/*
 * Builds a report page's detail entries: a string-keyed sorted list goes through MakeDescending,
 * then FitToPage with the page's usable height, and its values come back as a list.
 */
using Syncfusion.Pdf;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using PrinoVex.Database.Models;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;

namespace PrinoVex.PdfReports;

internal partial class SytarexReport
{
    public async Task<List<SytarexTypes>> AddSytarexReportDetail(PdfPage pdfPage, List<SytarexTypes> sytarexTypes)
    {
        SortedList<string, SytarexTypes> typesSorted = new();
        // GetClientSize gives the page area inside its margins, so FitToPage works with the
        // drawable height rather than the full page height.
        float height = pdfPage.GetClientSize().Height;

        foreach (SytarexTypes type in sytarexTypes)
        {
        }

        typesSorted = MakeDescending(typesSorted);
        typesSorted = FitToPage(typesSorted, height);
        // SortedList values are read in key order, so the returned list follows the ordering held
        // by the list that FitToPage returned.
        List<SytarexTypes> newTypes = typesSorted.Values.ToList();
        return newTypes;
    }
}
