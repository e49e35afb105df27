// Stand-in for Syncfusion.Pdf (the PDF viewer's side): what the viewer reads from and changes in a
// loaded document: page rotation and annotations, text with positions (through PdfPig), the
// catalog's names, bookmarks, and saving more than once.
using System.Reflection;
using System.Runtime.CompilerServices;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Primitives;
using UglyToad.PdfPig.Content;
using X = PdfSharp.Pdf;
using XDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf
{
    public enum PdfPageRotateAngle { RotateAngle0, RotateAngle90, RotateAngle180, RotateAngle270 }

    public abstract partial class PdfPageBase
    {
        public virtual PdfPageRotateAngle Rotation { get => PdfPageRotateAngle.RotateAngle0; set { } }

        public virtual PdfLoadedAnnotationCollection Annotations => throw new NotSupportedException("Only a loaded page holds annotations here");

        /// <summary>The page's text, and its lines with their words and glyphs (positions from the page's top left).</summary>
        public virtual string ExtractText(ref TextLineCollection textLines) => throw new NotSupportedException("Only a loaded page has text to read here");
    }

    public class TextLineCollection
    {
        public List<TextLine> TextLine { get; } = [];
    }

    public class TextLine
    {
        public RectangleF Bounds { get; set; }
        public string Text { get; set; } = string.Empty;
        public List<TextWord> WordCollection { get; } = [];
    }

    public class TextWord
    {
        public RectangleF Bounds { get; set; }
        public string Text { get; set; } = string.Empty;
        public List<TextGlyph> Glyphs { get; } = [];
    }

    public class TextGlyph
    {
        public RectangleF Bounds { get; set; }
        public char Text { get; set; }
    }

    /// <summary>The document catalog; its /Names dictionary holds named entries such as saved custom bookmarks.</summary>
    public class PdfCatalog
    {
        private readonly XDocument document;
        internal PdfCatalog(XDocument document) => this.document = document;

        public PdfCatalogNames? Names => document.Internals.Catalog.Elements.GetDictionary("/Names") is { } names ? new PdfCatalogNames(new PdfDictionary(names)) : null;

        public void CreateNamesIfNone()
        {
            if (document.Internals.Catalog.Elements.GetDictionary("/Names") is null)
                document.Internals.Catalog.Elements["/Names"] = new X.PdfDictionary(document);
        }
    }

    public class PdfCatalogNames
    {
        internal PdfCatalogNames(PdfDictionary dictionary) => m_dictionary = dictionary;
        public readonly PdfDictionary m_dictionary;
    }

    /// <summary>Saves a PDFsharp document to bytes and leaves it open for further changes and saves.</summary>
    internal static class PdfSaving
    {
        private static readonly FieldInfo? State = typeof(XDocument).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly ConditionalWeakTable<XDocument, string> Passwords = new();
        private static readonly ConditionalWeakTable<XDocument, UglyToad.PdfPig.PdfDocument> Snapshots = new();

        /// <summary>PDFsharp marks a saved document as finished; the viewer saves the same document again after changing it.</summary>
        internal static void Reopen(XDocument document)
        {
            if (State?.GetValue(document) is Enum state)
                State.SetValue(document, Enum.ToObject(State.FieldType, Convert.ToInt32(state) & ~Convert.ToInt32(Enum.Parse(State.FieldType, "Saved"))));
        }

        internal static void SetPassword(XDocument document, string password) => Passwords.AddOrUpdate(document, password);

        /// <summary>The document as PdfPig reads it, made once and again after its text changed.</summary>
        internal static UglyToad.PdfPig.PdfDocument Text(XDocument document)
        {
            if (Snapshots.TryGetValue(document, out var snapshot)) return snapshot;
            MemoryStream data = new();
            document.Save(data, false);
            Reopen(document);
            Passwords.TryGetValue(document, out string? password);
            snapshot = UglyToad.PdfPig.PdfDocument.Open(data.ToArray(), new UglyToad.PdfPig.ParsingOptions { Password = password ?? string.Empty });
            Snapshots.AddOrUpdate(document, snapshot);
            return snapshot;
        }

        internal static void TextChanged(XDocument document) => Snapshots.Remove(document);
    }

    /// <summary>An outline entry; the root holds the top-level entries.</summary>
    public class PdfBookmarkBase
    {
        private readonly List<PdfBookmark> children = [];
        internal PdfBookmarkBase(X.PdfDictionary? outline, XDocument document)
        {
            for (X.PdfDictionary? item = Deref(outline?.Elements.GetValue("/First")); item is not null; item = Deref(item.Elements.GetValue("/Next")))
            {
                children.Add(new PdfBookmark(item, document));
                if (children.Count > 10000) break;
            }
        }

        private static X.PdfDictionary? Deref(X.PdfItem? item) => (item as X.Advanced.PdfReference)?.Value as X.PdfDictionary ?? item as X.PdfDictionary;

        public int Count => children.Count;
        public PdfBookmarkBase this[int index] => children[index];
    }

    public class PdfBookmark : PdfBookmarkBase
    {
        private readonly X.PdfDictionary item;
        private readonly XDocument document;

        internal PdfBookmark(X.PdfDictionary item, XDocument document) : base(item, document)
        {
            this.item = item;
            this.document = document;
        }

        public string Title => item.Elements.GetString("/Title");

        public PdfDestination? Destination =>
            PdfDestination.Read(item.Elements.GetValue("/Dest") ?? item.Elements.GetDictionary("/A")?.Elements.GetValue("/D"), document);
    }
}

namespace Syncfusion.Pdf.Parsing
{
    using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;

    public enum AnnotationDataFormat { XFdf, Json }
    public enum DataFormat { Xml, XFdf, Json }

    [Flags]
    public enum TextSearchOptions { None = 0, WholeWords = 1, CaseSensitive = 2 }

    public class ImportFormSettings
    {
        public DataFormat DataFormat { get; set; }
        public bool IgnoreErrors { get; set; }
    }

    public partial class PdfLoadedDocument
    {
        public PdfLoadedDocument(Stream file, string password)
        {
            MemoryStream copy = new();
            file.CopyTo(copy);
            copy.Position = 0;
            Document = PdfSharp.Pdf.IO.PdfReader.Open(copy, password, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify);
            PdfSaving.SetPassword(Document, password);
            Pages = new PdfLoadedPageCollection(this);
        }

        public PdfCatalog Catalog => new(Document);

        public PdfBookmarkBase Bookmarks => new(Document.Internals.Catalog.Elements.GetDictionary("/Outlines"), Document);

        partial void OnSaving();
        partial void OnSaved();
        partial void OnSaved() => PdfSaving.Reopen(Document);

        /// <summary>Before a save: draws the annotations marked to be flattened into their pages and drops them.</summary>
        partial void OnSaving()
        {
            foreach (PdfLoadedPage page in Pages.Loaded)
            {
                List<PdfAnnotation> flat = page.LoadedAnnotations?.Where(a => a.Flatten).ToList() ?? [];
                if (flat.Count == 0) continue;
                using (PdfSharp.Drawing.XGraphics g = PdfSharp.Drawing.XGraphics.FromPdfPage(page.Page, PdfSharp.Drawing.XGraphicsPdfPageOptions.Append))
                    foreach (PdfAnnotation annotation in flat)
                        if (!annotation.AnnotationFlags.HasFlag(PdfAnnotationFlags.Hidden)) annotation.Draw(g);
                foreach (PdfAnnotation annotation in flat) page.Annotations.Remove(annotation);
            }
            Form?.FlattenMarked(this);
        }
    }

    public partial class PdfLoadedPage
    {
        private PdfLoadedAnnotationCollection? annotations;

        /// <summary>The page's /Rotate (a turn of 90 degrees a step; Engine.RotatePages sets it).</summary>
        public override PdfPageRotateAngle Rotation
        {
            get => (PdfPageRotateAngle)(((Page.Elements.GetInteger("/Rotate") % 360 + 360) % 360) / 90);
            set => Page.Elements.SetInteger("/Rotate", (int)value * 90);
        }

        public override PdfLoadedAnnotationCollection Annotations => annotations ??= new PdfLoadedAnnotationCollection(this);
        internal PdfLoadedAnnotationCollection? LoadedAnnotations => annotations;

        public override string ExtractText(ref TextLineCollection textLines)
        {
            textLines ??= new TextLineCollection();
            textLines.TextLine.Clear();
            X.PdfDocument owner = Page.Owner;
            int number = owner.Pages.Cast<X.PdfPage>().ToList().IndexOf(Page) + 1;
            Page pig = PdfSaving.Text(owner).GetPage(number);
            float height = Size.Height;
            RectangleF Box(UglyToad.PdfPig.Core.PdfRectangle r) => new((float)r.Left, height - (float)r.Top, (float)r.Width, (float)r.Height);
            var words = pig.GetWords(NearestNeighbourWordExtractor.Instance).Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
            // Words whose baselines lie within half a line of each other form one line, read left to right.
            foreach (var line in words.OrderByDescending(w => w.BoundingBox.Bottom).GroupBy(w => words.First(o => Math.Abs(o.BoundingBox.Bottom - w.BoundingBox.Bottom) <= Math.Max(1, w.BoundingBox.Height / 2)).BoundingBox.Bottom))
            {
                TextLine textLine = new();
                foreach (Word word in line.OrderBy(w => w.BoundingBox.Left))
                {
                    TextWord textWord = new() { Bounds = Box(word.BoundingBox), Text = word.Text };
                    foreach (Letter letter in word.Letters)
                        textWord.Glyphs.Add(new TextGlyph { Bounds = Box(letter.GlyphRectangle), Text = letter.Value.Length > 0 ? letter.Value[0] : ' ' });
                    textLine.WordCollection.Add(textWord);
                }
                textLine.Text = string.Join(" ", textLine.WordCollection.Select(w => w.Text));
                float left = textLine.WordCollection.Min(w => w.Bounds.X), top = textLine.WordCollection.Min(w => w.Bounds.Y);
                textLine.Bounds = new RectangleF(left, top, textLine.WordCollection.Max(w => w.Bounds.Right) - left, textLine.WordCollection.Max(w => w.Bounds.Bottom) - top);
                textLines.TextLine.Add(textLine);
            }
            return string.Join(Environment.NewLine, textLines.TextLine.Select(l => l.Text));
        }
    }

    public partial class PdfLoadedPageCollection
    {
        public int IndexOf(PdfPageBase page) => page is PdfLoadedPage loaded ? Loaded.FindIndex(p => ReferenceEquals(p.Page, loaded.Page)) : -1;
    }
}

namespace Syncfusion.Pdf.Interactive
{
    public partial class PdfDestination
    {
        /// <summary>The destination array a /Dests entry or a /Names /Dests name tree gives for a name.</summary>
        internal static X.PdfItem? Named(XDocument document, string name)
        {
            X.PdfDictionary catalog = document.Internals.Catalog;
            if (catalog.Elements.GetDictionary("/Dests") is { } dests && dests.Elements.ContainsKey("/" + name))
                return dests.Elements.GetValue("/" + name);
            return Search(catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/Dests"), name, 0);
        }

        private static X.PdfItem? Search(X.PdfDictionary? node, string name, int depth)
        {
            if (node is null || depth > 32) return null;
            if (node.Elements.GetArray("/Names") is { } names)
                for (int i = 0; i + 1 < names.Elements.Count; i += 2)
                    if (names.Elements[i] is X.PdfString key && key.Value == name) return names.Elements[i + 1];
            if (node.Elements.GetArray("/Kids") is { } kids)
                foreach (X.PdfItem kid in kids.Elements)
                    if (Search((kid as X.Advanced.PdfReference)?.Value as X.PdfDictionary, name, depth + 1) is { } found) return found;
            return null;
        }
    }
}

// A namespace the viewer names in a using directive without calling anything in it.
namespace Syncfusion.Pdf.Annotations { internal static class NamespaceMarker { } }
