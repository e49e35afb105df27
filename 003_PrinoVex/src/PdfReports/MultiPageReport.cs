using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PrinoVex.PdfReports
{
  internal class MultiPageReport : IDisposable
  {
    private readonly ILogger<MultiPageReport> _Log = App.Engine.LogFactory.CreateLogger<MultiPageReport>();
    private PdfResult _Result;
    private PdfDocument _Document;

    public PdfDocument Document => _Document;

    /// <summary>
    /// An empty document whose pages take the given orientation.
    /// </summary>
    public MultiPageReport(PdfPageOrientation orientation = PdfPageOrientation.Portrait)
    {
      _Result = new PdfResult();
      _Document = new PdfDocument();
      _Document.PageSettings.Orientation = orientation;
    }

    /// <summary>Waits for a report that adds its pages to Document (the page it returns is already in it).</summary>
    public async Task AddPage(Task<PdfPage> page) => await page;

    /// <summary>Closes the document (SaveDocument has already closed it after saving).</summary>
    public void Dispose() => _Document.Close(true);

    public async Task<PdfResult> SaveDocument(string fileName, DateTime date)
    {
      try
      {
        // The date adds eight digits, so "Sales" becomes "Sales_" plus yyyyMMdd plus ".pdf".
        _Result.FileFolderPath = Path.Combine(Engine.GetPdfPath, fileName + "_" + date.ToString("yyyyMMdd") + ".pdf");
        // FileMode.Create overwrites an existing report with the same name and date.
        using (FileStream stream = File.Open(_Result.FileFolderPath, FileMode.Create))
        {
          _Document.Save(stream);
        }
        _Result.Success = true;
      }
      catch (Exception ex)
      {
        if (_Log.IsEnabled(LogLevel.Error))
        {
          _Log.LogError(ex, "");
        }
        _Result.Success = false;
      }
      finally
      {
        // Runs even when saving fails, so the document is closed after every call and cannot be
        // saved again.
        _Document.Close(true);
      }
      return _Result;
    }
  }
}
