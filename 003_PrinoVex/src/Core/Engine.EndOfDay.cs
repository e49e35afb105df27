using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;

namespace PrinoVex.Core;

/// <summary>
/// The reports of the day in one file (Engine.17).
/// </summary>
internal partial class Engine
{
    /// <summary>
    /// A copy of the file with every page turned a quarter (the landscape reports between the
    /// portrait ones), in Pdf/name.pdf; its path.
    /// </summary>
    public string RotatePages(string file, string name)
    {
        using Syncfusion.Pdf.Parsing.PdfLoadedDocument document = new(file);
        foreach (PdfPageBase page in document.Pages)
            page.Rotation = PdfPageRotateAngle.RotateAngle90;
        string outputPath = Path.Combine(GetPdfPath, name + ".pdf");
        document.Save(outputPath);
        return outputPath;
    }

    /// <summary>
    /// The pages of both files, the first file's first, in Pdf/name_yyyyMMdd.pdf; empty when the
    /// merge fails.
    /// </summary>
    public string MergePdfDocuments(string firstFile, string secondFile, string name, DateTime date)
    {
        try
        {
            using PdfDocument document = new();
            using (FileStream firstStream = File.OpenRead(firstFile))
            using (FileStream secondStream = File.OpenRead(secondFile))
                PdfDocumentBase.Merge(document, new object[] { firstStream, secondStream });
            string outputPath = Path.Combine(GetPdfPath, name + "_" + date.ToString("yyyyMMdd") + ".pdf");
            using FileStream outputStream = File.Create(outputPath);
            document.Save(outputStream);
            return outputPath;
        }
        catch (Exception ex)
        {
            _Log?.LogError(ex, "Error merging '{First}' and '{Second}'.", firstFile, secondFile);
            return string.Empty;
        }
    }
}
