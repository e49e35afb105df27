using System.Reflection;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using PdfDocument = Syncfusion.Pdf.PdfDocument;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.Tests;

/// <summary>
/// The PDF viewer (part 004) on a document made for the test: pages, search, annotations saved,
/// redaction. They run with the start: a host started alongside would take over the process-wide
/// dispatcher and display, and the viewer's work would run on its main thread beside the test's.
/// </summary>
[Collection(nameof(StartTests))]
public class PdfViewerTests
{
    /// <summary>Three pages; page n says "Page n" at the top and page 2 also "apricot", page 3 "secret code 1234" below it.</summary>
    internal static byte[] MakeDocument()
    {
        using var document = new PdfDocument();
        var font = new PdfStandardFont(PdfFontFamily.Helvetica, 14);
        for (int i = 1; i <= 3; i++)
        {
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString($"Page {i}", font, PdfBrushes.Black, new PointF(40, 40));
            if (i == 2)
                page.Graphics.DrawString("The apricot tree", font, PdfBrushes.Black, new PointF(40, 100));
            if (i == 3)
                page.Graphics.DrawString("secret code 1234", font, PdfBrushes.Black, new PointF(40, 100));
        }
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }

    /// <summary>A viewer on the test platform, laid out, with the document loaded.</summary>
    internal static SfPdfViewer LoadedViewer(byte[] document)
    {
        UiTestPlatform.UseImmediateDispatcher();
        // No display here (an earlier start's stays process-wide): the viewer then loads on its first size change.
        typeof(DeviceDisplay).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [null]);
        var viewer = new SfPdfViewer();
        UiTestPlatform.Attach(viewer);
        TreeLayout.AttachTree(viewer);
        UiTestPlatform.Layout(viewer, 800, 1000);
        bool loaded = false;
        viewer.DocumentLoaded += (_, _) => loaded = true;
        viewer.LoadDocument(new MemoryStream(document));
        for (int i = 0; i < 100 && !loaded; i++)
            Thread.Sleep(50);
        Assert.True(loaded, "the document did not load");
        return viewer;
    }

    [Fact]
    public void LoadedDocumentReportsItsPages()
    {
        SfPdfViewer viewer = LoadedViewer(MakeDocument());

        Assert.Equal(3, viewer.PageCount);
        Assert.Equal(1, viewer.PageNumber);
    }

    /// <summary>
    /// Paging quickly, again and again, through a long document on the host's main thread, as the
    /// program runs the viewer: the renders of the pages left behind are cancelled, and the viewer
    /// goes on.
    /// </summary>
    [Fact]
    public async Task FastPagingCancelsRendersWithoutFailing()
    {
        using var document = new PdfDocument();
        for (int i = 0; i < 40; i++)
            document.Pages.Add();
        using var stream = new MemoryStream();
        document.Save(stream);
        using var host = new PrinoVex.Host.HostPlatform(Microsoft.Maui.Devices.DevicePlatform.WinUI);
        typeof(DeviceDisplay).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [null]);
        bool loaded = false;
        SfPdfViewer viewer = host.Invoke(() =>
        {
            var viewer = new SfPdfViewer();
            UiTestPlatform.Attach(viewer);
            TreeLayout.AttachTree(viewer);
            UiTestPlatform.Layout(viewer, 800, 1000);
            viewer.DocumentLoaded += (_, _) => loaded = true;
            viewer.LoadDocument(new MemoryStream(stream.ToArray()));
            return viewer;
        });
        for (int i = 0; i < 100 && !loaded; i++)
            await Task.Delay(50);
        Assert.True(loaded, "the document did not load");

        for (int step = 0; step < 200; step++)
        {
            host.Invoke(() => { viewer.GoToPage(step % 40 + 1); return true; });
            await Task.Delay(step % 3);
        }
        await Task.Delay(1000);

        Assert.Equal(40, host.Invoke(() => viewer.PageNumber));
    }

    [Fact]
    public async Task TextSearchFindsTheWordOnItsPage()
    {
        SfPdfViewer viewer = LoadedViewer(MakeDocument());

        TextSearchResult? result = await viewer.SearchTextAsync("apricot");

        Assert.NotNull(result);
        Assert.Equal(1, result.TotalMatchesCount);
        Assert.Equal(1, result.CurrentMatchIndex);
        Assert.Equal(2, viewer.PageNumber);
    }

    [Fact]
    public void AnAnnotationAddedAndSavedIsInTheSavedFile()
    {
        SfPdfViewer viewer = LoadedViewer(MakeDocument());
        var square = new SquareAnnotation(new RectF(50, 200, 120, 80), 2) { Color = Colors.Red, BorderWidth = 2 };

        viewer.AddAnnotation(square);
        using var saved = new MemoryStream();
        viewer.SaveDocument(saved);

        using var read = PdfPigDocument.Open(saved.ToArray());
        var annotations = read.GetPage(2).GetAnnotations();
        Assert.Contains(annotations, a => a.Type == UglyToad.PdfPig.Annotations.AnnotationType.Square);
        Assert.Empty(read.GetPage(1).GetAnnotations());
    }

    /// <summary>A press on a page away from any redaction mark counts as a tap on the page: it ends the signature mode.</summary>
    [Fact]
    public void APressOnAPageEndsTheSignatureMode()
    {
        SfPdfViewer viewer = LoadedViewer(MakeDocument());
        IView? page = null;
        for (int i = 0; i < 100 && page == null; i++, Thread.Sleep(50))
            page = viewer.GetVisualTreeDescendants().OfType<IView>().FirstOrDefault(v => v.GetType().Name == "AnnotationContainerExt");
        viewer.AnnotationMode = AnnotationMode.Signature;

        UiTestPlatform.Tap(page!, new Point(50, 50));

        Assert.Equal(AnnotationMode.None, viewer.AnnotationMode);
    }

    [Fact]
    public async Task ARedactionTakesTheTextAway()
    {
        SfPdfViewer viewer = LoadedViewer(MakeDocument());

        // The page's drawing area starts inside its 40-point margins: the line is at about y 140.
        viewer.AddRedactionMark(new RedactionMark(new RectF(30, 130, 400, 30), 3));
        await viewer.RedactAsync();
        using var saved = new MemoryStream();
        viewer.SaveDocument(saved);

        using var read = PdfPigDocument.Open(saved.ToArray());
        string text = read.GetPage(3).Text;
        Assert.DoesNotContain("secret", text);
        Assert.Contains("Page 3", text);
    }
}
