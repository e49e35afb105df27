// Stand-in for the vendor's PDF page converter (Syncfusion.Maui.PdfToImageConverter), written from
// the PDF viewer's callers: it keeps the document and renders a page, a page at a size, or a
// region of a page, with PDFtoImage (PDFium), handing back the picture as a PNG stream.
using PDFtoImage;
using SkiaSharp;

namespace Syncfusion.Maui.PdfToImageConverter;

public partial class PdfToImageConverter : IDisposable
{
    private byte[]? _document;
    private readonly string? _password;

    public PdfToImageConverter(Stream document, string? password = null)
    {
        using var copy = new MemoryStream();
        document.CopyTo(copy);
        _document = copy.ToArray();
        _password = password;
    }

    public int PageCount => Conversion.GetPageCount(Document, _password);

    /// <summary>The whole page at the scale (1: 72 dots per inch).</summary>
    public Stream? Convert(int pageIndex, float scale)
        => Render(pageIndex, new RenderOptions(Dpi: Dpi(scale)));

    /// <summary>The page drawn into the size times the scale, in pixels.</summary>
    public Stream? Convert(int pageIndex, Size size, float scale)
        => Render(pageIndex, new RenderOptions(Width: (int)(size.Width * scale), Height: (int)(size.Height * scale)));

    /// <summary>The region of the page (in page points) at the scale.</summary>
    public Stream? Convert(int pageIndex, Rect region, float scale)
        => Render(pageIndex, new RenderOptions(Dpi: Dpi(scale), Bounds: new System.Drawing.RectangleF((float)region.X, (float)region.Y, (float)region.Width, (float)region.Height)));

    /// <summary>
    /// As Convert, off the caller's thread; a render cancelled before it starts answers no picture
    /// (the viewer checks the cancellation itself and drops a picture rendered after it).
    /// </summary>
    public Task<Stream?> ConvertAsync(int pageIndex, Size size, float scale, CancellationToken cancellationToken = default)
        => Task.Run(() => cancellationToken.IsCancellationRequested ? null : Convert(pageIndex, size, scale));

    public Task<Stream?> ConvertAsync(int pageIndex, Rect region, float scale, CancellationToken cancellationToken = default)
        => Task.Run(() => cancellationToken.IsCancellationRequested ? null : Convert(pageIndex, region, scale));

    public void Dispose() => _document = null;

    private byte[] Document => _document ?? throw new ObjectDisposedException(nameof(PdfToImageConverter));

    private static int Dpi(float scale) => Math.Max(1, (int)Math.Round(72 * scale));

    private Stream? Render(int pageIndex, RenderOptions options)
    {
        if (pageIndex < 0 || pageIndex >= PageCount)
            return null;
        using var page = Conversion.ToImage(Document, pageIndex, _password, options);
        using var png = page.Encode(SKEncodedImageFormat.Png, 100);
        return new MemoryStream(png.ToArray());
    }
}
