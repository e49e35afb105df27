// Stand-in for Syncfusion.Pdf.Interactive (the PDF viewer's side): annotations written into the
// page's /Annots array of a PDFsharp document. Bounds are in points from the page's top left, as
// the viewer gives them; the PDF's own rectangles run from the bottom left.
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Primitives;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Interactive;

[Flags]
public enum PdfAnnotationFlags { Default = 0, Invisible = 1, Hidden = 2, Print = 4, NoZoom = 8, NoRotate = 16, NoView = 32, ReadOnly = 64, Locked = 128, ToggleNoView = 256 }
public enum PdfLineEndingStyle { None, Square, Circle, Diamond, OpenArrow, ClosedArrow, Butt, ROpenArrow, RClosedArrow, Slash }
public enum PdfPopupIcon { Comment, Help, Insert, Key, NewParagraph, Note, Paragraph }
public enum PdfRubberStampAnnotationIcon { Approved, AsIs, Completed, Confidential, Departmental, Draft, Expired, Final, ForComment, ForPublicRelease, InformationOnly, NotApproved, NotForPublicRelease, PreliminaryResults, Void }
public enum PdfAnnotationRotateAngle { RotateAngle0, RotateAngle90, RotateAngle180, RotateAngle270 }
public enum PdfTextMarkupAnnotationType { Highlight, Underline, StrikeOut, Squiggly }
public enum PdfAnnotationIntent { None, FreeTextCallout, FreeTextTypeWriter }
public enum PdfBorderEffectStyle { Solid, Cloudy }

/// <summary>The border of an annotation: its width, written to /BS and /Border.</summary>
public class LineBorder
{
    private readonly PdfAnnotation owner;
    internal LineBorder(PdfAnnotation owner) => this.owner = owner;
    public float Width
    {
        get => owner.Dict.Elements.GetDictionary("/BS") is { } bs && bs.Elements.ContainsKey("/W") ? (float)bs.Elements.GetReal("/W") : 1f;
        set
        {
            X.PdfDictionary bs = owner.Dict.Elements.GetDictionary("/BS") ?? new X.PdfDictionary();
            bs.Elements.SetName("/Type", "/Border");
            bs.Elements.SetReal("/W", value);
            owner.Dict.Elements["/BS"] = bs;
            owner.Dict.Elements["/Border"] = new X.PdfArray(null!, new X.PdfInteger(0), new X.PdfInteger(0), new X.PdfReal(value));
        }
    }
    public float BorderWidth { get => Width; set => Width = value; }
    public float BorderLineWidth { get => Width; set => Width = value; }
}

/// <summary>The /BE border effect: solid or cloudy, with its intensity.</summary>
public class PdfBorderEffect
{
    public PdfBorderEffectStyle Style { get; set; }
    public float Intensity { get; set; }
}

public class PdfAppearance
{
    internal PdfAppearance(SizeF size) => Normal = new PdfTemplate(size);
    public PdfTemplate Normal { get; }
}

public abstract class PdfAnnotation
{
    internal readonly X.PdfDictionary Dict;
    private PdfDictionary? wrapper;
    private RectangleF bounds;
    private PdfPopupAnnotationCollection? comments;

    protected PdfAnnotation(string subtype, RectangleF bounds)
    {
        Dict = new X.PdfDictionary();
        Dict.Elements.SetName("/Type", "/Annot");
        Dict.Elements.SetName("/Subtype", subtype);
        this.bounds = bounds;
    }

    internal PdfAnnotation(X.PdfDictionary dict, PdfLoadedPage page)
    {
        Dict = dict;
        Page = page;
    }

    /// <summary>The page the annotation is on, once it has been added to one.</summary>
    internal PdfLoadedPage? Page { get; set; }
    internal double PageHeight => Page?.Size.Height ?? 0;

    public PdfDictionary Dictionary => wrapper ??= new PdfDictionary(Dict);

    public RectangleF Bounds
    {
        get
        {
            if (Page is null || !Dict.Elements.ContainsKey("/Rect")) return bounds;
            X.PdfRectangle r = Dict.Elements.GetRectangle("/Rect");
            return new RectangleF((float)r.X1, (float)(PageHeight - r.Y2), (float)r.Width, (float)r.Height);
        }
        set
        {
            bounds = value;
            if (Page is not null) WriteRect(value);
        }
    }

    internal void WriteRect(RectangleF r) =>
        Dict.Elements.SetRectangle("/Rect", new X.PdfRectangle(new XPoint(r.X, PageHeight - r.Bottom), new XPoint(r.Right, PageHeight - r.Y)));

    public string Author { get => Dict.Elements.GetString("/T"); set => Dict.Elements.SetString("/T", value ?? string.Empty); }
    public string Text { get => Dict.Elements.GetString("/Contents"); set => Dict.Elements.SetString("/Contents", value ?? string.Empty); }
    public string Subject { get => Dict.Elements.GetString("/Subj"); set => Dict.Elements.SetString("/Subj", value ?? string.Empty); }
    public string Name { get => Dict.Elements.GetString("/NM"); set => Dict.Elements.SetString("/NM", value ?? string.Empty); }

    public DateTime ModifiedDate
    {
        get => Dict.Elements.ContainsKey("/M") ? PdfDates.Parse(Dict.Elements.GetString("/M")) : DateTime.MinValue;
        set => Dict.Elements.SetString("/M", PdfDates.Format(value));
    }

    public PdfColor Color { get => GetColor("/C"); set => SetColor("/C", value); }
    public PdfColor InnerColor { get => GetColor("/IC"); set => SetColor("/IC", value); }

    public float Opacity
    {
        get => Dict.Elements.ContainsKey("/CA") ? (float)Dict.Elements.GetReal("/CA") : 1f;
        set => Dict.Elements.SetReal("/CA", value);
    }

    public PdfAnnotationFlags AnnotationFlags
    {
        get => (PdfAnnotationFlags)Dict.Elements.GetInteger("/F");
        set => Dict.Elements.SetInteger("/F", (int)value);
    }

    /// <summary>When set, saving draws the annotation into the page's content and drops the annotation.</summary>
    public bool Flatten { get; set; }

    public LineBorder Border => new(this);

    public PdfPopupAnnotationCollection Comments => comments ??= new PdfPopupAnnotationCollection(this);

    public void SetValues(string key, string? value)
    {
        if (value is null) Dict.Elements.Remove("/" + key);
        else Dict.Elements.SetString("/" + key, value);
    }

    public List<string> GetValues(string key) =>
        Dict.Elements.GetValue("/" + key) switch
        {
            X.PdfString s => [s.Value],
            X.PdfName n => [n.Value.TrimStart('/')],
            X.PdfArray a => a.Elements.Select(e => e is X.PdfString s ? s.Value : e.ToString() ?? string.Empty).ToList(),
            null => [],
            var other => [other.ToString() ?? string.Empty],
        };

    private bool wantsAppearance;

    /// <summary>Gives the annotation an appearance stream (/AP) drawn from its properties, now or when it is put on a page.</summary>
    public void SetAppearance(bool appearance)
    {
        wantsAppearance = appearance;
        if (appearance && Page is not null) WriteAppearance();
    }

    private void WriteAppearance()
    {
        RectangleF r = Bounds;
        if (r.Width <= 0 || r.Height <= 0) return;
        Dict.Elements["/AP"] = PdfTemplate.Appearance(Page!.Page.Owner, r.Width, r.Height, g => { g.TranslateTransform(-r.X, -r.Y); Draw(g); });
    }

    internal PdfColor GetColor(string key)
    {
        X.PdfArray? array = Dict.Elements.GetArray(key);
        if (array is null || array.Elements.Count < 3) return new PdfColor(0, 0, 0, 0);
        byte C(int i) => (byte)Math.Round(array.Elements.GetReal(i) * 255);
        return new PdfColor(255, C(0), C(1), C(2));
    }

    internal void SetColor(string key, PdfColor color)
    {
        if (color.A == 0) { Dict.Elements[key] = new X.PdfArray(); return; }
        Dict.Elements[key] = new X.PdfArray(null!, new X.PdfReal(color.R / 255.0), new X.PdfReal(color.G / 255.0), new X.PdfReal(color.B / 255.0));
    }

    internal static int[] GetInts(X.PdfArray? array) =>
        array is null ? [] : Enumerable.Range(0, array.Elements.Count).Select(i => (int)Math.Round(array.Elements.GetReal(i))).ToArray();

    internal static X.PdfArray Reals(IEnumerable<double> values) => new(null!, values.Select(v => (X.PdfItem)new X.PdfReal(v)).ToArray());

    internal void SetBorderEffect(PdfBorderEffect effect)
    {
        X.PdfDictionary be = new();
        be.Elements.SetName("/S", effect.Style == PdfBorderEffectStyle.Cloudy ? "/C" : "/S");
        be.Elements.SetReal("/I", effect.Intensity);
        Dict.Elements["/BE"] = be;
    }

    internal PdfBorderEffect GetBorderEffect() => Dict.Elements.GetDictionary("/BE") is { } be
        ? new PdfBorderEffect { Style = be.Elements.GetName("/S") == "/C" ? PdfBorderEffectStyle.Cloudy : PdfBorderEffectStyle.Solid, Intensity = (float)be.Elements.GetReal("/I") }
        : new PdfBorderEffect();

    internal string Subtype => Dict.Elements.GetName("/Subtype");

    // Members of the annotation kinds; the loaded and the new classes of one kind share them.
    internal int[] GetPoints(string key) => GetInts(Dict.Elements.GetArray(key));
    internal void SetPoints(string key, int[] value) => Dict.Elements[key] = Reals(value.Select(v => (double)v));

    internal List<List<float>> InkList
    {
        get => Dict.Elements.GetArray("/InkList") is { } list
            ? list.Elements.OfType<X.PdfArray>().Select(a => Enumerable.Range(0, a.Elements.Count).Select(i => (float)a.Elements.GetReal(i)).ToList()).ToList()
            : [];
        set => Dict.Elements["/InkList"] = new X.PdfArray(null!, value.Select(s => (X.PdfItem)Reals(s.Select(v => (double)v))).ToArray());
    }

    private List<RectangleF> pendingQuads = [];
    internal List<RectangleF> Quads
    {
        get
        {
            if (Page is null) return pendingQuads;
            int[] q = GetInts(Dict.Elements.GetArray("/QuadPoints"));
            List<RectangleF> rects = [];
            for (int i = 0; i + 7 < q.Length; i += 8)
            {
                float[] xs = [q[i], q[i + 2], q[i + 4], q[i + 6]], ys = [q[i + 1], q[i + 3], q[i + 5], q[i + 7]];
                rects.Add(new RectangleF(xs.Min(), (float)PageHeight - ys.Max(), xs.Max() - xs.Min(), ys.Max() - ys.Min()));
            }
            return rects;
        }
        set
        {
            pendingQuads = value;
            if (Page is not null) WriteQuads();
        }
    }

    private void WriteQuads()
    {
        double h = PageHeight;
        Dict.Elements["/QuadPoints"] = Reals(pendingQuads.SelectMany(r => new double[] { r.X, h - r.Y, r.Right, h - r.Y, r.X, h - r.Bottom, r.Right, h - r.Bottom }));
        if (pendingQuads.Count > 0)
        {
            float x = pendingQuads.Min(r => r.X), y = pendingQuads.Min(r => r.Y);
            WriteRect(new RectangleF(x, y, pendingQuads.Max(r => r.Right) - x, pendingQuads.Max(r => r.Bottom) - y));
        }
    }

    internal PdfTextMarkupAnnotationType MarkupType
    {
        get => Enum.TryParse(Subtype.TrimStart('/'), out PdfTextMarkupAnnotationType type) ? type : PdfTextMarkupAnnotationType.Highlight;
        set => Dict.Elements.SetName("/Subtype", "/" + value);
    }

    internal PdfLineEndingStyle LineEnd
    {
        get => Dict.Elements.GetArray("/LE") is { Elements.Count: 2 } le && Enum.TryParse(le.Elements[1].ToString()!.TrimStart('/'), out PdfLineEndingStyle style) ? style : PdfLineEndingStyle.None;
        set => Dict.Elements["/LE"] = new X.PdfArray(null!, new X.PdfName("/None"), new X.PdfName("/" + value));
    }

    internal PdfAnnotationRotateAngle RotateValue
    {
        get => (PdfAnnotationRotateAngle)(Dict.Elements.GetInteger("/Rotate") / 90 % 4);
        set => Dict.Elements.SetInteger("/Rotate", (int)value * 90);
    }

    internal string IconName => Dict.Elements.GetName("/Name").TrimStart('/');
    internal void SetIconName(string name) => Dict.Elements.SetName("/Name", "/" + name);

    internal PdfRubberStampAnnotationIcon StampIcon =>
        Enum.TryParse(IconName.Replace("SB", "").Replace("#23", ""), true, out PdfRubberStampAnnotationIcon icon) ? icon : PdfRubberStampAnnotationIcon.Draft;

    internal PdfPopupIcon PopupIcon => Enum.TryParse(IconName, out PdfPopupIcon icon) ? icon : PdfPopupIcon.Note;

    // Free text: the /DA string holds the font size and the text colour.
    private string[] Da => Dict.Elements.GetString("/DA").Split(' ', StringSplitOptions.RemoveEmptyEntries);
    internal float FontSize => Array.IndexOf(Da, "Tf") is int i and > 0 && float.TryParse(Da[i - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) && v > 0 ? v : 10;

    internal PdfColor TextColor
    {
        get
        {
            string[] da = Da;
            int rg = Array.IndexOf(da, "rg");
            byte C(int i) => (byte)Math.Round(float.Parse(da[i], System.Globalization.CultureInfo.InvariantCulture) * 255);
            return rg >= 3 ? new PdfColor(255, C(rg - 3), C(rg - 2), C(rg - 1)) : Subtype == "/FreeText" ? new PdfColor(0, 0, 0) : Color;
        }
        set
        {
            if (Subtype == "/FreeText") WriteDa(FontSize, value);
            else Color = value;
        }
    }

    internal void WriteDa(float size, PdfColor color) =>
        Dict.Elements.SetString("/DA", FormattableString.Invariant($"/Helv {size} Tf {color.R / 255.0:0.###} {color.G / 255.0:0.###} {color.B / 255.0:0.###} rg"));

    internal PdfColor FreeTextBorderColor { get => GetColor("/BorderColor"); set => SetColor("/BorderColor", value); }

    internal PdfAnnotationIntent Intent =>
        Dict.Elements.GetName("/IT") switch { "/FreeTextCallout" => PdfAnnotationIntent.FreeTextCallout, "/FreeTextTypeWriter" => PdfAnnotationIntent.FreeTextTypeWriter, _ => PdfAnnotationIntent.None };

    private PdfAppearance? appearance;
    internal PdfAppearance AppearanceOf => appearance ??= new PdfAppearance(Bounds.Size);

    /// <summary>Called when the annotation is put on a page: writes what needs the page's height.</summary>
    internal void Attach(PdfLoadedPage page)
    {
        Page = page;
        switch (Subtype)
        {
            case "/PolyLine" or "/Polygon":
                WriteRect(PdfGeometry.BoundsOf(PdfDraw.Points(GetPoints("/Vertices"), PageHeight), Border.Width));
                break;
            case "/Highlight" or "/Underline" or "/StrikeOut" or "/Squiggly":
                WriteQuads();
                break;
            default:
                WriteRect(bounds);
                break;
        }
        if (wantsAppearance || appearance is { Normal.Graphics.Ops.Count: > 0 }) WriteAppearance();
        comments?.Attach();
    }

    /// <summary>Draws the annotation into the page's content (flattening), in top-left page coordinates.</summary>
    internal void Draw(XGraphics g)
    {
        RectangleF r = Bounds;
        XPen? pen = Color.A == 0 ? null : new XPen(PdfDraw.Color(Color, Opacity), Border.Width) { LineCap = XLineCap.Round, LineJoin = XLineJoin.Round };
        XBrush? brush = InnerColor.A == 0 ? null : new XSolidBrush(PdfDraw.Color(InnerColor, Opacity));
        if (appearance is { Normal.Graphics.Ops.Count: > 0 })
        {
            XGraphicsState state = g.Save();
            g.TranslateTransform(r.X, r.Y);
            foreach (Action<XGraphics> op in appearance.Normal.Graphics.Ops) op(g);
            g.Restore(state);
            return;
        }
        switch (Subtype)
        {
            case "/Square" when pen is not null || brush is not null:
                g.DrawRectangle(pen, brush, r.X, r.Y, r.Width, r.Height);
                break;
            case "/Circle" when pen is not null || brush is not null:
                g.DrawEllipse(pen, brush, r.X, r.Y, r.Width, r.Height);
                break;
            case "/Line" when pen is not null:
                XPoint[] line = PdfDraw.Points(GetPoints("/L"), PageHeight);
                if (line.Length == 2) g.DrawLine(pen, line[0], line[1]);
                break;
            case "/PolyLine" when pen is not null:
                XPoint[] polyline = PdfDraw.Points(GetPoints("/Vertices"), PageHeight);
                if (polyline.Length > 1) g.DrawLines(pen, polyline);
                break;
            case "/Polygon" when pen is not null || brush is not null:
                XPoint[] polygon = PdfDraw.Points(GetPoints("/Vertices"), PageHeight);
                if (polygon.Length > 2) g.DrawPolygon(pen, brush, polygon, XFillMode.Winding);
                break;
            case "/Ink" when pen is not null:
                foreach (List<float> stroke in InkList)
                {
                    XPoint[] p = Enumerable.Range(0, stroke.Count / 2).Select(i => new XPoint(stroke[2 * i], PageHeight - stroke[2 * i + 1])).ToArray();
                    if (p.Length > 1) g.DrawLines(pen, p);
                }
                break;
            case "/Highlight" or "/Underline" or "/StrikeOut" or "/Squiggly":
                XColor markup = PdfDraw.Color(Color, MarkupType == PdfTextMarkupAnnotationType.Highlight ? Opacity * 0.5f : Opacity);
                foreach (RectangleF q in Quads)
                {
                    switch (MarkupType)
                    {
                        case PdfTextMarkupAnnotationType.Highlight: g.DrawRectangle(new XSolidBrush(markup), q.X, q.Y, q.Width, q.Height); break;
                        case PdfTextMarkupAnnotationType.Underline: g.DrawLine(new XPen(markup, 1), q.X, q.Bottom - 1, q.Right, q.Bottom - 1); break;
                        case PdfTextMarkupAnnotationType.StrikeOut: g.DrawLine(new XPen(markup, 1), q.X, q.Y + q.Height / 2, q.Right, q.Y + q.Height / 2); break;
                        default:
                            XPoint[] wave = Enumerable.Range(0, (int)(q.Width / 2) + 1).Select(i => new XPoint(q.X + i * 2, q.Bottom - (i % 2 == 0 ? 0 : 2))).ToArray();
                            if (wave.Length > 1) g.DrawLines(new XPen(markup, 1), wave);
                            break;
                    }
                }
                break;
            case "/FreeText":
                if (Color.A != 0) g.DrawRectangle(new XSolidBrush(PdfDraw.Color(Color, Opacity)), r.X, r.Y, r.Width, r.Height);
                if (FreeTextBorderColor.A != 0 && Border.Width > 0) g.DrawRectangle(new XPen(PdfDraw.Color(FreeTextBorderColor, Opacity), Border.Width), r.X, r.Y, r.Width, r.Height);
                new PdfSharp.Drawing.Layout.XTextFormatter(g).DrawString(Text, new XFont("DejaVu Sans", FontSize), new XSolidBrush(PdfDraw.Color(TextColor, Opacity)),
                    new XRect(r.X + 2, r.Y + 2, Math.Max(1, r.Width - 4), Math.Max(1, r.Height - 4)));
                break;
            case "/Stamp":
                XColor stamp = XColor.FromArgb(200, 30, 60, 150);
                g.DrawRectangle(new XPen(stamp, 2), r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
                g.DrawString(StampIcon.ToString().ToUpperInvariant(), new XFont("DejaVu Sans", Math.Max(6, r.Height / 2), XFontStyleEx.Bold), new XSolidBrush(stamp), new XRect(r.X, r.Y, r.Width, r.Height), XStringFormats.Center);
                break;
            case "/Text":
                g.DrawRectangle(new XPen(XColors.Black, 0.5), new XSolidBrush(Color.A == 0 ? XColor.FromArgb(255, 255, 220, 0) : PdfDraw.Color(Color, Opacity)), r.X, r.Y, Math.Max(r.Width, 12), Math.Max(r.Height, 12));
                break;
        }
    }
}

internal static class PdfDraw
{
    internal static XColor Color(PdfColor c, float opacity) => XColor.FromArgb((int)(Math.Clamp(opacity, 0, 1) * 255), c.R, c.G, c.B);

    internal static XPoint[] Points(int[] flat, double pageHeight) =>
        Enumerable.Range(0, flat.Length / 2).Select(i => new XPoint(flat[2 * i], pageHeight - flat[2 * i + 1])).ToArray();
}

internal static class PdfDates
{
    internal static string Format(DateTime date) => "D:" + date.ToString("yyyyMMddHHmmss");

    internal static DateTime Parse(string value)
    {
        string digits = new(value.TrimStart('D', ':').TakeWhile(char.IsDigit).ToArray());
        return DateTime.TryParseExact(digits.PadRight(14, '0')[..14], "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out DateTime date) ? date : DateTime.MinValue;
    }
}

/// <summary>The replies of an annotation: /Text annotations on its page that point at it through /IRT.</summary>
public class PdfPopupAnnotationCollection : IEnumerable<PdfPopupAnnotation>
{
    private readonly PdfAnnotation owner;
    private readonly List<PdfPopupAnnotation> pending = [];
    internal PdfPopupAnnotationCollection(PdfAnnotation owner) => this.owner = owner;

    private IEnumerable<PdfPopupAnnotation> Items => owner.Page is null
        ? pending
        : owner.Page.Annotations.OfType<PdfPopupAnnotation>().Where(p => p.Dict.Elements.GetReference("/IRT") is { } irt && owner.Dict.Reference == irt);

    public int Count => Items.Count();
    public PdfPopupAnnotation this[int index] => Items.ElementAt(index);

    public void Add(PdfPopupAnnotation comment)
    {
        if (owner.Page is null) { pending.Add(comment); return; }
        comment.Bounds = owner.Bounds;
        owner.Page.Annotations.Add(comment);
        comment.Dict.Elements.SetReference("/IRT", owner.Dict);
        comment.Dict.Elements.SetName("/RT", "/R");
    }

    public void Remove(PdfPopupAnnotation comment)
    {
        if (owner.Page is null) pending.Remove(comment);
        else owner.Page.Annotations.Remove(comment);
    }

    /// <summary>Puts the comments given before the annotation had a page onto the page.</summary>
    internal void Attach()
    {
        foreach (PdfPopupAnnotation comment in pending.ToList()) { pending.Remove(comment); Add(comment); }
    }

    public IEnumerator<PdfPopupAnnotation> GetEnumerator() => Items.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class PdfSquareAnnotation : PdfAnnotation
{
    public PdfSquareAnnotation(RectangleF bounds) : base("/Square", bounds) { }
    public PdfBorderEffect BorderEffect { get => GetBorderEffect(); set => SetBorderEffect(value); }
}

public class PdfCircleAnnotation : PdfAnnotation
{
    public PdfCircleAnnotation(RectangleF bounds) : base("/Circle", bounds) { }
}

public class PdfLineAnnotation : PdfAnnotation
{
    public PdfLineAnnotation(RectangleF bounds) : base("/Line", bounds) { }
    /// <summary>Start and end point (x1 y1 x2 y2) in PDF coordinates.</summary>
    public int[] LinePoints { get => GetPoints("/L"); set => SetPoints("/L", value); }
    public PdfLineEndingStyle EndLineStyle { get => LineEnd; set => LineEnd = value; }
    public LineBorder lineBorder => Border;
}

public class PdfPolyLineAnnotation : PdfAnnotation
{
    public PdfPolyLineAnnotation(int[] points, string text) : base("/PolyLine", default) { PolylinePoints = points; Text = text; }
    /// <summary>The vertices (x y x y ...) in PDF coordinates.</summary>
    public int[] PolylinePoints { get => GetPoints("/Vertices"); set => SetPoints("/Vertices", value); }
}

public class PdfPolygonAnnotation : PdfAnnotation
{
    public PdfPolygonAnnotation(int[] points, string text) : base("/Polygon", default) { PolygonPoints = points; Text = text; }
    public int[] PolygonPoints { get => GetPoints("/Vertices"); set => SetPoints("/Vertices", value); }
    public PdfBorderEffect BorderEffect { get => GetBorderEffect(); set => SetBorderEffect(value); }
}

public class PdfInkAnnotation : PdfAnnotation
{
    public PdfInkAnnotation() : base("/Ink", default) { }
    /// <summary>The strokes, each x y x y ... in PDF coordinates.</summary>
    public List<List<float>> InkPointsCollection { get => InkList; set => InkList = value; }
    public float BorderWidth { get => Border.Width; set => Border.Width = value; }
    public float BorderLineWidth { get => Border.Width; set => Border.Width = value; }
}

public class PdfTextMarkupAnnotation : PdfAnnotation
{
    public PdfTextMarkupAnnotation() : base("/Highlight", default) { }
    public PdfTextMarkupAnnotationType TextMarkupAnnotationType { get => MarkupType; set => MarkupType = value; }
    public PdfColor TextMarkupColor { get => Color; set => Color = value; }
    /// <summary>The marked text's rectangles from the page's top left (written as /QuadPoints).</summary>
    public List<RectangleF> BoundsCollection { get => Quads; set => Quads = value; }
}

public class PdfFreeTextAnnotation : PdfAnnotation
{
    public PdfFreeTextAnnotation(RectangleF bounds) : base("/FreeText", bounds) { }
    public string MarkupText { get => Text; set => Text = value; }
    public PdfFont Font { get => new PdfStandardFont(PdfFontFamily.Helvetica, FontSize); set => WriteDa(value.Size, TextColor); }
    public PdfColor TextMarkupColor { get => TextColor; set => TextColor = value; }
    public PdfColor BorderColor { get => FreeTextBorderColor; set => FreeTextBorderColor = value; }
    public PdfAnnotationRotateAngle Rotate { get => RotateValue; set => RotateValue = value; }
}

public class PdfRubberStampAnnotation : PdfAnnotation
{
    public PdfRubberStampAnnotation(RectangleF bounds) : base("/Stamp", bounds) { }
    public PdfRubberStampAnnotationIcon Icon { get => StampIcon; set => SetIconName(value.ToString()); }
    public PdfAnnotationRotateAngle Rotate { get => RotateValue; set => RotateValue = value; }
    /// <summary>The stamp's own drawing, written as its /AP normal appearance when it is put on a page.</summary>
    public PdfAppearance Appearance => AppearanceOf;
}

/// <summary>A sticky note (/Text annotation); with /IRT set it is a reply to another annotation.</summary>
public class PdfPopupAnnotation : PdfAnnotation
{
    public PdfPopupAnnotation() : base("/Text", default) { }
    public PdfPopupAnnotation(RectangleF bounds) : base("/Text", bounds) { }
    public PdfPopupIcon Icon { get => PopupIcon; set => SetIconName(value.ToString()); }
}

public class PdfUriAnnotation : PdfAnnotation
{
    public PdfUriAnnotation(RectangleF bounds, string uri) : base("/Link", bounds)
    {
        X.PdfDictionary action = new();
        action.Elements.SetName("/S", "/URI");
        action.Elements.SetString("/URI", uri);
        Dict.Elements["/A"] = action;
    }

    public string Uri => Dict.Elements.GetDictionary("/A")?.Elements.GetString("/URI") ?? string.Empty;
}
internal static class PdfGeometry
{
    internal static RectangleF BoundsOf(XPoint[] points, double margin)
    {
        if (points.Length == 0) return default;
        double x = points.Min(p => p.X) - margin, y = points.Min(p => p.Y) - margin;
        return new RectangleF((float)x, (float)y, (float)(points.Max(p => p.X) + margin - x), (float)(points.Max(p => p.Y) + margin - y));
    }
}
