// Stand-in for Syncfusion.Pdf.Parsing: an existing PDF opened through PDFsharp, its form fields
// filled and its pages drawn on, then saved.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using XDocument = PdfSharp.Pdf.PdfDocument;
using XPage = PdfSharp.Pdf.PdfPage;

namespace Syncfusion.Pdf.Parsing;

public partial class PdfLoadedDocument : PdfDocumentBase
{
    internal readonly XDocument Document;

    /// <summary>A loaded form's fields resolve their fonts as soon as they are read: the font resolver is set first.</summary>
    static PdfLoadedDocument() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FontResolver).TypeHandle);

    public PdfLoadedDocument(Stream file)
    {
        MemoryStream copy = new();
        file.CopyTo(copy);
        copy.Position = 0;
        Document = PdfReader.Open(copy, PdfDocumentOpenMode.Modify);
        Pages = new PdfLoadedPageCollection(this);
    }
    public PdfLoadedDocument(byte[] file) : this(new MemoryStream(file)) { }
    public PdfLoadedDocument(string file) : this(File.ReadAllBytes(file)) { _file = file; }
    private readonly string? _file;

    /// <summary>Compresses the content streams when saved; images stay as they are.</summary>
    public void Compress(PdfCompressionOptions options) => Compression = PdfCompressionLevel.Best;

    /// <summary>Saves back to the file the document was opened from.</summary>
    public void Save()
    {
        MemoryStream data = new();
        Save(data);
        File.WriteAllBytes(_file ?? throw new InvalidOperationException("The document was not opened from a file"), data.ToArray());
    }

    public PdfLoadedPageCollection Pages { get; }
    private PdfLoadedForm? _form;
    public PdfLoadedForm? Form => _form ??= Document.Internals.Catalog.Elements.ContainsKey("/AcroForm") ? new PdfLoadedForm(this) : null;

    public override void Save(Stream stream)
    {
        OnSaving();
        foreach (PdfLoadedPage page in Pages.Loaded)
        {
            if (page.Graphics.Ops.Count == 0) continue;
            using XGraphics g = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append);
            page.Graphics.Replay(g, 0, 0);
            page.Graphics.Ops.Clear();
        }
        Finish(Document, stream);
        OnSaved();
    }

    public override void Close(bool completely) { if (completely) Document.Dispose(); }
}

public partial class PdfLoadedPage : PdfPageBase
{
    private readonly PdfGraphics _graphics;
    internal PdfLoadedPage(XPage page)
    {
        Page = page;
        _graphics = new PdfGraphics(() => Size);
    }
    internal XPage Page { get; }
    public override PdfGraphics Graphics => _graphics;
    public override SizeF Size => new((float)Page.Width.Point, (float)Page.Height.Point);
}

public partial class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
{
    private readonly PdfLoadedDocument _document;
    internal readonly List<PdfLoadedPage> Loaded;
    internal PdfLoadedPageCollection(PdfLoadedDocument document)
    {
        _document = document;
        Loaded = document.Document.Pages.Cast<XPage>().Select(p => new PdfLoadedPage(p)).ToList();
    }
    public int Count => Loaded.Count;
    public PdfPageBase this[int index] => Loaded[index];
    public IEnumerator<PdfPageBase> GetEnumerator() => Loaded.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public partial class PdfLoadedForm
{
    private readonly PdfLoadedDocument _document;
    internal PdfLoadedForm(PdfLoadedDocument document)
    {
        _document = document;
        // Viewers draw the filled values themselves.
        document.Document.AcroForm!.Elements.SetBoolean("/NeedAppearances", true);
        Fields = new PdfLoadedFormFieldCollection(document);
    }
    public PdfLoadedFormFieldCollection Fields { get; }
    public bool ReadOnly { get; set; }
}

public partial class PdfLoadedFormFieldCollection
{
    private readonly PdfLoadedDocument _document;
    internal PdfLoadedFormFieldCollection(PdfLoadedDocument document) { _document = document; }
    public int Count => _document.Document.AcroForm!.Fields.Count;
    public PdfLoadedField? this[string name] => Wrap(_document.Document.AcroForm!.Fields[name]);
    public PdfLoadedField? this[int index] => Wrap(_document.Document.AcroForm!.Fields[index]);
    private PdfLoadedField? Wrap(PdfAcroField? field) => field switch
    {
        null => null,
        PdfTextField text => new PdfLoadedTextBoxField(_document, text),
        PdfPushButtonField => new PdfLoadedButtonField(_document, field),
        _ => new PdfLoadedField(_document, field),
    };
}

public partial class PdfLoadedField
{
    internal readonly PdfAcroField Field;
    private readonly PdfLoadedDocument _document;
    internal PdfLoadedField(PdfLoadedDocument document, PdfAcroField field) { _document = document; Field = field; }
    public string Name => Field.Name;
    public bool ReadOnly { get => Field.ReadOnly; set => Field.ReadOnly = value; }

    /// <summary>Where the field's widget sits, from the top left of its page.</summary>
    public RectangleF Bounds
    {
        get
        {
            PdfDictionary widget = Field.Elements.ContainsKey("/Rect") || Field.Fields.Elements.Count == 0 ? Field : Field.Fields[0];
            PdfRectangle r = widget.Elements.GetRectangle("/Rect");
            XPage page = widget.Elements.GetReference("/P")?.Value is PdfDictionary p ? _document.Document.Pages.Cast<XPage>().FirstOrDefault(x => x.Reference == p.Reference) ?? _document.Document.Pages[0] : _document.Document.Pages[0];
            return new RectangleF((float)r.X1, (float)(page.Height.Point - r.Y2), (float)r.Width, (float)r.Height);
        }
    }
}

public partial class PdfLoadedTextBoxField : PdfLoadedField
{
    internal PdfLoadedTextBoxField(PdfLoadedDocument document, PdfTextField field) : base(document, field) { }
    public string Text
    {
        get => ((PdfTextField)Field).Text;
        set
        {
            try { ((PdfTextField)Field).Text = value; }
            catch (Exception) { Field.Elements.SetString("/V", value); }
        }
    }
}

public partial class PdfLoadedButtonField : PdfLoadedField
{
    internal PdfLoadedButtonField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }
}
