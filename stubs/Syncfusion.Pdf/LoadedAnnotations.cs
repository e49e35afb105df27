// Stand-in for Syncfusion.Pdf.Interactive (the PDF viewer's side): the annotations of a loaded
// page, one wrapper per /Annots entry, chosen by its /Subtype.
using System.IO.Compression;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Interactive;

public class PdfLoadedAnnotation : PdfAnnotation
{
    private PdfLoadedPopupAnnotationCollection? comments;
    internal PdfLoadedAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public new PdfLoadedPage Page => base.Page!;
    public new PdfLoadedPopupAnnotationCollection Comments => comments ??= new PdfLoadedPopupAnnotationCollection(this);

    internal static PdfLoadedAnnotation Create(X.PdfDictionary dict, PdfLoadedPage page)
    {
        X.PdfDictionary? action = dict.Elements.GetDictionary("/A");
        return dict.Elements.GetName("/Subtype") switch
        {
            "/Square" => new PdfLoadedSquareAnnotation(dict, page),
            "/Circle" => new PdfLoadedCircleAnnotation(dict, page),
            "/Line" => new PdfLoadedLineAnnotation(dict, page),
            "/PolyLine" => new PdfLoadedPolyLineAnnotation(dict, page),
            "/Polygon" => new PdfLoadedPolygonAnnotation(dict, page),
            "/Ink" => new PdfLoadedInkAnnotation(dict, page),
            "/Highlight" or "/Underline" or "/StrikeOut" or "/Squiggly" => new PdfLoadedTextMarkupAnnotation(dict, page),
            "/FreeText" => new PdfLoadedFreeTextAnnotation(dict, page),
            "/Stamp" => new PdfLoadedRubberStampAnnotation(dict, page),
            "/Text" => new PdfLoadedPopupAnnotation(dict, page),
            "/Link" when action?.Elements.GetName("/S") == "/URI" => new PdfLoadedUriAnnotation(dict, page),
            "/Link" when action?.Elements.GetName("/S") == "/Launch" => new PdfLoadedFileLinkAnnotation(dict, page),
            "/Link" => new PdfLoadedDocumentLinkAnnotation(dict, page),
            _ => new PdfLoadedAnnotation(dict, page),
        };
    }
}

/// <summary>A loaded markup annotation, with its border and its bounds.</summary>
public class PdfLoadedStyledAnnotation : PdfLoadedAnnotation
{
    internal PdfLoadedStyledAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public RectangleF ObtainBounds() => Bounds;
}

public class PdfLoadedRectangleAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedRectangleAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public LineBorder LineBorder => Border;
    public PdfBorderEffect BorderEffect { get => GetBorderEffect(); set => SetBorderEffect(value); }
}

public class PdfLoadedSquareAnnotation : PdfLoadedRectangleAnnotation
{
    internal PdfLoadedSquareAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
}

public class PdfLoadedEllipseAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedEllipseAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
}

public class PdfLoadedCircleAnnotation : PdfLoadedEllipseAnnotation
{
    internal PdfLoadedCircleAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
}

public class PdfLoadedLineAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedLineAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public int[] LinePoints { get => GetPoints("/L"); set => SetPoints("/L", value); }
    public PdfLineEndingStyle EndLineStyle { get => LineEnd; set => LineEnd = value; }
    public LineBorder LineBorder => Border;
}

public class PdfLoadedPolyLineAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedPolyLineAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public int[] PolylinePoints { get => GetPoints("/Vertices"); set => SetPoints("/Vertices", value); }
    public LineBorder LineBorder => Border;
}

public class PdfLoadedPolygonAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedPolygonAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public int[] PolygonPoints { get => GetPoints("/Vertices"); set => SetPoints("/Vertices", value); }
    public new LineBorder Border { get => base.Border; set => base.Border.Width = value.Width; }
    public PdfBorderEffect BorderEffect { get => GetBorderEffect(); set => SetBorderEffect(value); }
}

public class PdfLoadedInkAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedInkAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public List<List<float>> InkPointsCollection { get => InkList; set => InkList = value; }
    public float BorderWidth { get => Border.Width; set => Border.Width = value; }
    public float BorderLineWidth { get => Border.Width; set => Border.Width = value; }
}

public class PdfLoadedTextMarkupAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedTextMarkupAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public PdfTextMarkupAnnotationType TextMarkupAnnotationType { get => MarkupType; set => MarkupType = value; }
    public List<RectangleF> BoundsCollection { get => Quads; set => Quads = value; }
}

public class PdfLoadedFreeTextAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedFreeTextAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public PdfFont Font { get => new PdfStandardFont(PdfFontFamily.Helvetica, FontSize); set => WriteDa(value.Size, TextColor); }
    public PdfColor TextMarkupColor { get => TextColor; set => TextColor = value; }
    public PdfColor BorderColor { get => FreeTextBorderColor; set => FreeTextBorderColor = value; }
    public PdfAnnotationRotateAngle Rotate { get => RotateValue; set => RotateValue = value; }
    public int RotateAngle => Dict.Elements.GetInteger("/Rotate");
    public PdfAnnotationIntent AnnotationIntent => Intent;

    /// <summary>The annotation's normal appearance as a template, or null when it has none.</summary>
    public PdfTemplate? CreateTemplate() =>
        Dict.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N") is null ? null : new PdfTemplate(Bounds.Size);
}

public class PdfLoadedRubberStampAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedRubberStampAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public PdfRubberStampAnnotationIcon Icon { get => StampIcon; set => SetIconName(value.ToString()); }
    public PdfAnnotationRotateAngle Rotate { get => RotateValue; set => RotateValue = value; }

    /// <summary>The images the stamp's normal appearance draws: JPEG data as stored, other images as PNG.</summary>
    public Stream[] GetImages()
    {
        X.PdfDictionary? normal = Dict.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
        X.PdfDictionary? xobjects = normal?.Elements.GetDictionary("/Resources")?.Elements.GetDictionary("/XObject");
        if (xobjects is null) return [];
        List<Stream> images = [];
        foreach (string key in xobjects.Elements.Keys)
            if (xobjects.Elements.GetDictionary(key) is { } image && image.Elements.GetName("/Subtype") == "/Image" && PdfImages.ToStream(image) is { } stream)
                images.Add(stream);
        return images.ToArray();
    }
}

public class PdfLoadedPopupAnnotation : PdfLoadedStyledAnnotation
{
    internal PdfLoadedPopupAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public PdfPopupIcon Icon { get => PopupIcon; set => SetIconName(value.ToString()); }
}

public class PdfLoadedUriAnnotation : PdfLoadedAnnotation
{
    internal PdfLoadedUriAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public string Uri => Dict.Elements.GetDictionary("/A")?.Elements.GetString("/URI") ?? string.Empty;
}

public class PdfLoadedWebLinkAnnotation : PdfLoadedAnnotation
{
    internal PdfLoadedWebLinkAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
}

public class PdfLoadedTextWebLinkAnnotation : PdfLoadedWebLinkAnnotation
{
    internal PdfLoadedTextWebLinkAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
    public string Url => Dict.Elements.GetDictionary("/A")?.Elements.GetString("/URI") ?? string.Empty;
}

public class PdfLoadedFileLinkAnnotation : PdfLoadedAnnotation
{
    internal PdfLoadedFileLinkAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }
}

/// <summary>A place in the document: a page and a point on it from the page's top left.</summary>
public partial class PdfDestination
{
    internal PdfDestination(PdfPageBase page, int pageIndex, PointF location) { Page = page; PageIndex = pageIndex; Location = location; }
    public PdfPageBase Page { get; }
    /// <summary>The page's index in the document (0-based).</summary>
    public int PageIndex { get; }
    public PointF Location { get; }

    /// <summary>Reads an explicit destination [page /XYZ left top zoom], a named one, or a GoTo action's.</summary>
    internal static PdfDestination? Read(X.PdfItem? item, X.PdfDocument document)
    {
        for (int depth = 0; depth < 4; depth++)
        {
            if (item is X.Advanced.PdfReference reference) item = reference.Value;
            if (item is X.PdfDictionary named) item = named.Elements.GetValue("/D");
            else if (item is X.PdfString or X.PdfName) item = Named(document, item is X.PdfString s ? s.Value : ((X.PdfName)item).Value.TrimStart('/'));
            else break;
        }
        if (item is not X.PdfArray array || array.Elements.Count == 0) return null;
        X.PdfItem target = array.Elements[0] is X.Advanced.PdfReference r ? r.Value : array.Elements[0];
        X.PdfPage? page = target as X.PdfPage ?? (array.Elements[0] is X.PdfInteger index && index.Value < document.PageCount ? document.Pages[index.Value] : null);
        if (page is null) return null;
        PdfLoadedPage loaded = new(page);
        double height = loaded.Size.Height;
        double top = array.Elements.Count > 3 && array.Elements[3] is X.PdfNumber ? array.Elements.GetReal(3) : height;
        double left = array.Elements.Count > 2 && array.Elements[2] is X.PdfNumber ? array.Elements.GetReal(2) : 0;
        return new PdfDestination(loaded, document.Pages.Cast<X.PdfPage>().ToList().IndexOf(page), new PointF((float)left, (float)(height - top)));
    }
}

public class PdfLoadedDocumentLinkAnnotation : PdfLoadedAnnotation
{
    internal PdfLoadedDocumentLinkAnnotation(X.PdfDictionary dict, PdfLoadedPage page) : base(dict, page) { }

    public PdfDestination? Destination =>
        PdfDestination.Read(Dict.Elements.GetValue("/Dest") ?? Dict.Elements.GetDictionary("/A")?.Elements.GetValue("/D"), Page.Page.Owner);
}

/// <summary>The annotations of a loaded page (its /Annots array), in order.</summary>
public class PdfLoadedAnnotationCollection : IEnumerable<PdfAnnotation>
{
    private readonly PdfLoadedPage page;
    private readonly List<PdfAnnotation> items;

    internal PdfLoadedAnnotationCollection(PdfLoadedPage page)
    {
        this.page = page;
        items = page.Page.Elements.GetArray("/Annots") is { } annots
            ? annots.Elements.Select(e => (e as X.Advanced.PdfReference)?.Value ?? e).OfType<X.PdfDictionary>().Select(d => (PdfAnnotation)PdfLoadedAnnotation.Create(d, page)).ToList()
            : [];
    }

    public int Count => items.Count;
    public PdfAnnotation this[int index] => items[index];
    public int IndexOf(PdfAnnotation annotation) => items.FindIndex(a => ReferenceEquals(a.Dict, annotation.Dict));
    public bool Contains(PdfAnnotation annotation) => IndexOf(annotation) >= 0;
    public void Add(PdfAnnotation annotation) => Insert(items.Count, annotation);

    public void Insert(int index, PdfAnnotation annotation)
    {
        if (annotation.Dict.Reference is null) page.Page.Owner.Internals.AddObject(annotation.Dict);
        annotation.Dict.Elements.SetReference("/P", page.Page);
        items.Insert(Math.Clamp(index, 0, items.Count), annotation);
        annotation.Attach(page);
        Write();
    }

    public void Remove(PdfAnnotation annotation)
    {
        int index = IndexOf(annotation);
        if (index >= 0) RemoveAt(index);
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
        Write();
    }

    public void Clear()
    {
        items.Clear();
        Write();
    }

    private void Write()
    {
        X.PdfArray annots = new(page.Page.Owner);
        foreach (PdfAnnotation a in items) annots.Elements.Add(a.Dict.Reference!);
        page.Page.Elements["/Annots"] = annots;
    }

    public IEnumerator<PdfAnnotation> GetEnumerator() => items.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>The replies of a loaded annotation: /Text annotations on its page whose /IRT is it.</summary>
public class PdfLoadedPopupAnnotationCollection : IEnumerable<PdfLoadedPopupAnnotation>
{
    private readonly PdfLoadedAnnotation owner;
    internal PdfLoadedPopupAnnotationCollection(PdfLoadedAnnotation owner) => this.owner = owner;

    private List<PdfLoadedPopupAnnotation> Items => owner.Page.Annotations
        .Where(a => a.Subtype == "/Text" && a.Dict.Elements.GetReference("/IRT") is { } irt && irt == owner.Dict.Reference)
        .Select(a => a as PdfLoadedPopupAnnotation ?? new PdfLoadedPopupAnnotation(a.Dict, owner.Page)).ToList();

    public int Count => Items.Count;
    public PdfLoadedPopupAnnotation this[int index] => Items[index];
    public void Remove(PdfAnnotation comment) => owner.Page.Annotations.Remove(comment);

    public void Add(PdfPopupAnnotation comment)
    {
        comment.Bounds = owner.Bounds;
        owner.Page.Annotations.Add(comment);
        comment.Dict.Elements.SetReference("/IRT", owner.Dict);
        comment.Dict.Elements.SetName("/RT", "/R");
    }

    public IEnumerator<PdfLoadedPopupAnnotation> GetEnumerator() => Items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

internal static class PdfImages
{
    /// <summary>An image XObject as a file: DCT data as JPEG, 8-bit RGB or grey data as PNG.</summary>
    internal static Stream? ToStream(X.PdfDictionary image)
    {
        byte[] data = image.Stream.Value;
        string filter = image.Elements.GetValue("/Filter") is X.PdfArray filters ? filters.Elements[^1].ToString()! : image.Elements.GetName("/Filter");
        if (filter == "/DCTDecode") return new MemoryStream(data);
        if (filter != "/FlateDecode" && filter.Length > 0) return null;
        if (image.Elements.GetInteger("/BitsPerComponent") != 8) return null;
        if (filter == "/FlateDecode" && !image.Stream.TryUnfilter()) return null;
        byte[] pixels = image.Stream.Value;
        int width = image.Elements.GetInteger("/Width"), height = image.Elements.GetInteger("/Height");
        int channels = image.Elements.GetName("/ColorSpace") == "/DeviceGray" ? 1 : 3;
        if (pixels.Length < width * height * channels) return null;
        return new MemoryStream(Png.Encode(width, height, channels, pixels));
    }
}

/// <summary>Writes 8-bit grey or RGB pixels as a PNG file (one IDAT, no filtering).</summary>
internal static class Png
{
    private static readonly uint[] Crc = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    internal static byte[] Encode(int width, int height, int channels, byte[] pixels)
    {
        MemoryStream png = new();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        byte[] header = new byte[13];
        WriteInt(header, 0, width);
        WriteInt(header, 4, height);
        header[8] = 8;
        header[9] = (byte)(channels == 1 ? 0 : 2);
        Chunk(png, "IHDR", header);
        MemoryStream raw = new();
        using (ZLibStream z = new(raw, CompressionLevel.Optimal, true))
            for (int y = 0; y < height; y++)
            {
                z.WriteByte(0);
                z.Write(pixels, y * width * channels, width * channels);
            }
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] len = new byte[4];
        WriteInt(len, 0, data.Length);
        s.Write(len);
        byte[] body = [.. System.Text.Encoding.ASCII.GetBytes(type), .. data];
        s.Write(body);
        uint c = 0xFFFFFFFF;
        foreach (byte b in body) c = Crc[(c ^ b) & 0xFF] ^ (c >> 8);
        WriteInt(len, 0, (int)(c ^ 0xFFFFFFFF));
        s.Write(len);
    }
}
