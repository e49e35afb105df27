// Example of the PDF viewer (part 004) without a screen: a PDF file is made and loaded, the viewer
// goes to page 2, searches a word, adds an annotation, saves the file and prints it through the
// print service stand-in. UiTestPlatform and TreeLayout do the platform's part.
using PrinoVex.Tests;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using PdfDocument = Syncfusion.Pdf.PdfDocument;
using PointF = Syncfusion.Drawing.PointF;

string folder = Path.Combine(Path.GetTempPath(), "PdfViewerExample");
Directory.CreateDirectory(folder);
string input = Path.Combine(folder, "report.pdf");
string output = Path.Combine(folder, "report-annotated.pdf");

// A PDF file of three pages; page 2 names a range.
using (var document = new PdfDocument())
{
    var font = new PdfStandardFont(PdfFontFamily.Helvetica, 14);
    for (int i = 1; i <= 3; i++)
    {
        PdfPage page = document.Pages.Add();
        page.Graphics.DrawString($"Report page {i}", font, PdfBrushes.Black, new PointF(0, 0));
        if (i == 2)
            page.Graphics.DrawString("Range 4: 25 metres, booked by the club", font, PdfBrushes.Black, new PointF(0, 40));
    }
    using FileStream file = File.Create(input);
    document.Save(file);
}
Console.WriteLine($"made {input}");

// The viewer, laid out on the example's platform, loads the file.
UiTestPlatform.UseImmediateDispatcher();
var viewer = new SfPdfViewer();
UiTestPlatform.Attach(viewer);
TreeLayout.AttachTree(viewer);
UiTestPlatform.Layout(viewer, 800, 1000);
var loaded = new TaskCompletionSource();
viewer.DocumentLoaded += (_, _) => loaded.TrySetResult();
viewer.LoadDocument(File.OpenRead(input));
await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
Console.WriteLine($"loaded: {viewer.PageCount} pages, on page {viewer.PageNumber}");

viewer.GoToPage(2);
Console.WriteLine($"went to page {viewer.PageNumber}");

TextSearchResult? result = await viewer.SearchTextAsync("metres");
Console.WriteLine($"search \"metres\": {result?.TotalMatchesCount} match(es), now on page {viewer.PageNumber}");

var note = new SquareAnnotation(new RectF(0, 80, 200, 40), 2) { Color = Colors.Red, BorderWidth = 2 };
viewer.AddAnnotation(note);
Console.WriteLine($"annotations: {viewer.Annotations.Count} ({note.GetType().Name} on page {note.PageNumber})");

using (FileStream file = File.Create(output))
    viewer.SaveDocument(file);
Console.WriteLine($"saved {output}");

viewer.PrintDocument();
PrintJob job = PrintService.Jobs[^1];
Console.WriteLine($"printed {job.Pages.Count} pages at {job.Quality} quality ({job.Pages.Sum(p => p.Length)} bytes of page pictures)");
