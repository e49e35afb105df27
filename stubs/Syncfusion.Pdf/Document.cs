// Stand-in for the Syncfusion.Pdf document model: documents, sections, pages, page settings and
// page templates. Save builds the file with PDFsharp, replaying each page's graphics.
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Security;
using XDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf;

public enum PdfPageOrientation { Portrait, Landscape }
public enum PdfCompressionLevel { None, BestSpeed, BelowNormal, Normal, AboveNormal, Best }

public partial class PdfCompressionOptions
{
    public bool CompressImages { get; set; }
    public int ImageQuality { get; set; } = 100;
    public bool OptimizeFont { get; set; }
    public bool OptimizePageContents { get; set; }
    public bool RemoveMetadata { get; set; }
}

public static partial class PdfPageSize
{
    public static readonly SizeF A3 = new(842, 1190);
    public static readonly SizeF A4 = new(595, 842);
    public static readonly SizeF A5 = new(421, 595);
    public static readonly SizeF A6 = new(297, 421);
    public static readonly SizeF Letter = new(612, 792);
}

public partial class PdfMargins
{
    public PdfMargins() { All = 40; }
    public float Left { get; set; }
    public float Top { get; set; }
    public float Right { get; set; }
    public float Bottom { get; set; }
    public float All { set { Left = Top = Right = Bottom = value; } }
    internal PdfMargins Clone() => (PdfMargins)MemberwiseClone();
}

public partial class PdfPageSettings
{
    public PdfPageSettings() { }
    public PdfPageSettings(SizeF size) { Size = size; }
    public PdfPageSettings(float margins) { Margins.All = margins; }
    public SizeF Size { get; set; } = PdfPageSize.A4;
    public PdfPageOrientation Orientation { get; set; }
    public PdfMargins Margins { get; set; } = new();
    /// <summary>The page width, turned for landscape.</summary>
    public float Width => Oriented.Width;
    public float Height => Oriented.Height;
    public void SetMargins(float margins) => Margins.All = margins;
    internal SizeF Oriented => Orientation == PdfPageOrientation.Landscape && Size.Height > Size.Width || Orientation == PdfPageOrientation.Portrait && Size.Width > Size.Height
        ? new SizeF(Size.Height, Size.Width) : Size;
    internal PdfPageSettings Clone() => new() { Size = Size, Orientation = Orientation, Margins = Margins.Clone() };
}

public partial class PdfPageTemplateElement
{
    public PdfPageTemplateElement(RectangleF bounds) { Bounds = bounds; Graphics = new PdfGraphics(bounds.Size); }
    public PdfPageTemplateElement(float width, float height) : this(new RectangleF(0, 0, width, height)) { }
    public PdfPageTemplateElement(SizeF size) : this(new RectangleF(new PointF(), size)) { }
    public RectangleF Bounds { get; set; }
    public float Width => Bounds.Width;
    public float Height => Bounds.Height;
    public PdfGraphics Graphics { get; }
}

public partial class PdfDocumentTemplate
{
    public PdfPageTemplateElement? Top { get; set; }
    public PdfPageTemplateElement? Bottom { get; set; }
    public PdfPageTemplateElement? Left { get; set; }
    public PdfPageTemplateElement? Right { get; set; }
}

public abstract partial class PdfPageBase
{
    public abstract PdfGraphics Graphics { get; }
    public abstract SizeF Size { get; }
    public SizeF GetClientSize() => Graphics.ClientSize;
}

public partial class PdfPage : PdfPageBase
{
    private readonly PdfGraphics _graphics;
    internal readonly PdfPageSettings Settings;

    /// <summary>A page of its own, in no document the caller holds.</summary>
    public PdfPage() : this(new PdfDocument().Sections.Add()) { }

    internal PdfPage(PdfSection section)
    {
        Section = section;
        Settings = section.PageSettings.Clone();
        _graphics = new PdfGraphics(ClientArea) { Page = this };
    }

    public PdfSection Section { get; }
    public PdfDocument Document => Section.Document;
    public override PdfGraphics Graphics => _graphics;
    public override SizeF Size => Imported is null ? Settings.Oriented : new((float)Imported.Width.Point, (float)Imported.Height.Point);
    /// <summary>A page taken over from another file by Merge.</summary>
    internal PdfSharp.Pdf.PdfPage? Imported { get; set; }

    private SizeF ClientArea()
    {
        PdfDocumentTemplate t = Document.Template;
        PdfMargins m = Settings.Margins;
        return new SizeF(Size.Width - m.Left - m.Right - (t.Left?.Width ?? 0) - (t.Right?.Width ?? 0),
            Size.Height - m.Top - m.Bottom - (t.Top?.Height ?? 0) - (t.Bottom?.Height ?? 0));
    }

    /// <summary>The page after this one in its section, added when there is none.</summary>
    internal PdfPage NextPage()
    {
        int i = Section.Pages.IndexOf(this);
        return i >= 0 && i + 1 < Section.Pages.Count ? Section.Pages[i + 1] : Section.Pages.Add();
    }

    internal void Render(XGraphics g)
    {
        PdfDocumentTemplate t = Document.Template;
        PdfMargins m = Settings.Margins;
        float left = m.Left + (t.Left?.Width ?? 0), top = m.Top + (t.Top?.Height ?? 0);
        t.Top?.Graphics.Replay(g, m.Left, m.Top);
        t.Bottom?.Graphics.Replay(g, m.Left, Size.Height - m.Bottom - t.Bottom.Height);
        t.Left?.Graphics.Replay(g, m.Left, top);
        t.Right?.Graphics.Replay(g, Size.Width - m.Right - t.Right.Width, top);
        _graphics.Replay(g, left, top);
    }
}

public partial class PdfSection
{
    internal PdfSection(PdfDocument document)
    {
        Document = document;
        PageSettings = document.PageSettings.Clone();
        Pages = new PdfSectionPageCollection(this);
    }
    public PdfDocument Document { get; }
    public PdfPageSettings PageSettings { get; set; }
    public PdfSectionPageCollection Pages { get; }
}

public partial class PdfSectionPageCollection : List<PdfPage>
{
    private readonly PdfSection _section;
    internal PdfSectionPageCollection(PdfSection section) { _section = section; }
    public new PdfPage Add()
    {
        PdfPage page = new(_section);
        base.Add(page);
        return page;
    }
}

public partial class PdfSectionCollection : List<PdfSection>
{
    private readonly PdfDocument _document;
    internal PdfSectionCollection(PdfDocument document) { _document = document; }
    public new PdfSection Add()
    {
        PdfSection section = new(_document);
        base.Add(section);
        return section;
    }
}

/// <summary>All pages of a document, section after section.</summary>
public partial class PdfDocumentPageCollection : IEnumerable<PdfPage>
{
    private readonly PdfDocument _document;
    internal PdfDocumentPageCollection(PdfDocument document) { _document = document; }
    private IEnumerable<PdfPage> All => _document.Sections.SelectMany(s => (IEnumerable<PdfPage>)s.Pages);
    public int Count => All.Count();
    public PdfPage this[int index] => All.ElementAt(index);
    public PdfPage Add()
    {
        if (_document.Sections.Count == 0) _document.Sections.Add();
        return _document.Sections[^1].Pages.Add();
    }
    public void Clear() => _document.Sections.Clear();
    public IEnumerator<PdfPage> GetEnumerator() => All.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract partial class PdfDocumentBase : IDisposable
{
    private PdfSecurity? _security;
    public PdfSecurity Security => _security ??= new PdfSecurity();
    public PdfCompressionLevel Compression { get; set; } = PdfCompressionLevel.Normal;
    public abstract void Save(Stream stream);
    public void Save(string fileName)
    {
        using FileStream stream = File.Create(fileName);
        Save(stream);
    }
    public virtual void Close(bool completely) { }
    public void Close() => Close(false);
    public void Dispose() => Close(true);

    /// <summary>Appends the pages of each source (a stream, a file name, bytes or a loaded document) to the destination.</summary>
    public static PdfDocumentBase Merge(PdfDocumentBase dest, object[] sourceDocuments)
    {
        PdfDocument target = (PdfDocument)dest;
        foreach (object source in sourceDocuments)
        {
            MemoryStream data = new();
            switch (source)
            {
                case Stream s: s.Position = 0; s.CopyTo(data); break;
                case string file: data.Write(File.ReadAllBytes(file)); break;
                case byte[] bytes: data.Write(bytes); break;
                case Parsing.PdfLoadedDocument loaded: loaded.Save(data); break;
            }
            data.Position = 0;
            XDocument imported = PdfSharp.Pdf.IO.PdfReader.Open(data, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            PdfSection section = target.Sections.Add();
            foreach (PdfSharp.Pdf.PdfPage page in imported.Pages) section.Pages.Add().Imported = page;
        }
        return dest;
    }

    internal void Finish(XDocument document, Stream stream)
    {
        document.Options.CompressContentStreams = Compression != PdfCompressionLevel.None;
        _security?.Apply(document);
        document.Save(stream, false);
    }
}

public partial class PdfDocument : PdfDocumentBase
{
    public PdfDocument()
    {
        Sections = new PdfSectionCollection(this);
        Pages = new PdfDocumentPageCollection(this);
    }
    public PdfPageSettings PageSettings { get; set; } = new();
    public PdfSectionCollection Sections { get; }
    public PdfDocumentPageCollection Pages { get; }
    public PdfDocumentTemplate Template { get; set; } = new();

    public override void Save(Stream stream)
    {
        using XDocument document = new();
        foreach (PdfPage page in Pages)
        {
            if (page.Imported is not null)
            {
                PdfSharp.Pdf.PdfPage copy = document.AddPage(page.Imported);
                if (page.Graphics.Ops.Count == 0) continue;
                using XGraphics overlay = XGraphics.FromPdfPage(copy, XGraphicsPdfPageOptions.Append);
                page.Graphics.Replay(overlay, 0, 0);
                continue;
            }
            PdfSharp.Pdf.PdfPage target = document.AddPage();
            target.Width = XUnit.FromPoint(page.Size.Width);
            target.Height = XUnit.FromPoint(page.Size.Height);
            using XGraphics g = XGraphics.FromPdfPage(target);
            page.Render(g);
        }
        Finish(document, stream);
    }
}
