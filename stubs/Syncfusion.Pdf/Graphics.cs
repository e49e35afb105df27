// Stand-in for Syncfusion.Pdf.Graphics: fonts, brushes, pens, images, text layout and a graphics
// surface that records what is drawn and replays it through PDFsharp when the document is saved.
using PdfSharp.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics;

public enum PdfFontFamily { Helvetica, Courier, TimesRoman, Symbol, ZapfDingbats }

[Flags]
public enum PdfFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

public enum PdfTextAlignment { Left, Center, Right, Justify }
public enum PdfVerticalAlignment { Top, Middle, Bottom }
public enum PdfWordWrapType { None, Word, WordOnly, Character }
public enum PdfLayoutType { Paginate, OnePage }
public enum PdfLayoutBreakType { FitPage, FitElement, FitColumnsToPage }

public partial struct PdfColor
{
    public PdfColor(Color color) { A = color.A; R = color.R; G = color.G; B = color.B; }
    public PdfColor(byte r, byte g, byte b) { A = 255; R = r; G = g; B = b; }
    public PdfColor(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
    public PdfColor(int argb) : this(Color.FromArgb(argb)) { }
    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
    public static implicit operator PdfColor(Color color) => new(color);
    internal XColor X => XColor.FromArgb(A, R, G, B);
}

public abstract partial class PdfBrush
{
    internal abstract XBrush X { get; }
}

public partial class PdfSolidBrush : PdfBrush
{
    public PdfSolidBrush(PdfColor color) { Color = color; }
    public PdfColor Color { get; set; }
    internal override XBrush X => new XSolidBrush(Color.X);
}

public static partial class PdfBrushes
{
    public static PdfBrush Black => new PdfSolidBrush(new PdfColor(0, 0, 0));
    public static PdfBrush White => new PdfSolidBrush(new PdfColor(255, 255, 255));
    public static PdfBrush Red => new PdfSolidBrush(new PdfColor(255, 0, 0));
    public static PdfBrush Yellow => new PdfSolidBrush(new PdfColor(255, 255, 0));
    public static PdfBrush Navy => new PdfSolidBrush(new PdfColor(0, 0, 128));
    public static PdfBrush LightGray => new PdfSolidBrush(new PdfColor(211, 211, 211));
}

public partial class PdfPen
{
    public PdfPen(PdfColor color) : this(color, 1) { }
    public PdfPen(PdfColor color, float width) { Color = color; Width = width; }
    public PdfPen(PdfBrush brush) : this(brush, 1) { }
    public PdfPen(PdfBrush brush, float width) : this(brush is PdfSolidBrush s ? s.Color : new PdfColor(0, 0, 0), width) { }
    public PdfColor Color { get; set; }
    public float Width { get; set; }
    internal XPen? X => Color.A == 0 || Width <= 0 ? null : new XPen(Color.X, Width);
}

public static partial class PdfPens
{
    public static PdfPen Black => new(new PdfColor(0, 0, 0));
    public static PdfPen White => new(new PdfColor(255, 255, 255));
    public static PdfPen Transparent => new(new PdfColor(0, 255, 255, 255));
}

public abstract partial class PdfFont
{
    private XFont? _x;
    protected PdfFont(float size, PdfFontStyle style) { Size = size; Style = style; }
    public float Size { get; }
    public PdfFontStyle Style { get; }
    public bool Bold => Style.HasFlag(PdfFontStyle.Bold);
    public bool Italic => Style.HasFlag(PdfFontStyle.Italic);
    public bool Underline => Style.HasFlag(PdfFontStyle.Underline);
    /// <summary>The height of one line of text.</summary>
    public float Height => (float)X.GetHeight();
    internal abstract string FamilyKey { get; }
    internal XFont X => _x ??= FontResolver.Font(FamilyKey, Size, (XFontStyleEx)(int)Style);

    public SizeF MeasureString(string text) => TextLayout.Measure(text, this, 0);
    public SizeF MeasureString(string text, float width) => TextLayout.Measure(text, this, width);
    public SizeF MeasureString(string text, PdfStringFormat format) => TextLayout.Measure(text, this, 0);
    internal float Width(string text) => text.Length == 0 ? 0 : (float)TextLayout.Measurer.MeasureString(text, X).Width;
}

public partial class PdfStandardFont : PdfFont
{
    public PdfStandardFont(PdfFontFamily family, float size) : this(family, size, PdfFontStyle.Regular) { }
    public PdfStandardFont(PdfFontFamily family, float size, PdfFontStyle style) : base(size, style) { FontFamily = family; }
    public PdfStandardFont(PdfStandardFont prototype, float size) : this(prototype.FontFamily, size, prototype.Style) { }
    public PdfStandardFont(PdfStandardFont prototype, float size, PdfFontStyle style) : this(prototype.FontFamily, size, style) { }
    public PdfFontFamily FontFamily { get; }
    internal override string FamilyKey => FontResolver.Standard(FontFamily);
}

public partial class PdfTrueTypeFont : PdfFont
{
    private readonly string _key;
    public PdfTrueTypeFont(Stream fontStream, float size) : this(fontStream, size, PdfFontStyle.Regular) { }
    public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style) : base(size, style)
    {
        using MemoryStream ms = new();
        fontStream.CopyTo(ms);
        _key = FontResolver.Register(ms.ToArray());
    }
    public PdfTrueTypeFont(Stream fontStream, bool embed, PdfFontStyle style, float size) : this(fontStream, size, style) { }
    public PdfTrueTypeFont(PdfTrueTypeFont prototype, float size) : base(size, prototype.Style) { _key = prototype._key; }
    internal override string FamilyKey => _key;
}

public partial class PdfStringFormat
{
    public PdfStringFormat() { }
    public PdfStringFormat(PdfTextAlignment alignment) { Alignment = alignment; }
    public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment) { Alignment = alignment; LineAlignment = lineAlignment; }
    public PdfTextAlignment Alignment { get; set; }
    public PdfVerticalAlignment LineAlignment { get; set; }
    public PdfWordWrapType WordWrap { get; set; } = PdfWordWrapType.Word;
    public float LineSpacing { get; set; }
}

public abstract partial class PdfImage
{
    internal byte[] Data { get; init; } = [];
    public float Width { get; init; }
    public float Height { get; init; }
    public SizeF PhysicalDimension => new(Width, Height);
    internal XImage X() => XImage.FromStream(new MemoryStream(Data));
    public static PdfImage FromStream(Stream stream) => new PdfBitmap(stream);
}

public partial class PdfBitmap : PdfImage
{
    /// <summary>The whole stream is the image, wherever its position stands.</summary>
    public PdfBitmap(Stream stream)
    {
        if (stream.CanSeek) stream.Position = 0;
        using MemoryStream ms = new();
        stream.CopyTo(ms);
        Data = ms.ToArray();
        using XImage image = X();
        Width = (float)image.PointWidth;
        Height = (float)image.PointHeight;
    }
}

public partial class PdfLayoutFormat
{
    public PdfLayoutFormat() { }
    public PdfLayoutFormat(PdfLayoutFormat baseFormat) { Layout = baseFormat.Layout; Break = baseFormat.Break; PaginateBounds = baseFormat.PaginateBounds; }
    public PdfLayoutType Layout { get; set; }
    public PdfLayoutBreakType Break { get; set; }
    public RectangleF PaginateBounds { get; set; }
}

public partial class PdfLayoutResult
{
    public PdfLayoutResult(PdfPage page, RectangleF bounds) { Page = page; Bounds = bounds; }
    public PdfPage Page { get; }
    public RectangleF Bounds { get; }
}

public partial class PdfTextLayoutResult : PdfLayoutResult
{
    public PdfTextLayoutResult(PdfPage page, RectangleF bounds, string remainder) : base(page, bounds) { Remainder = remainder; }
    public string Remainder { get; }
}

/// <summary>A drawing surface: what is drawn is kept and replayed onto the PDF page on save.</summary>
public partial class PdfGraphics
{
    internal readonly List<Action<XGraphics>> Ops = [];
    private readonly Func<SizeF> _clientSize;
    internal PdfGraphics(Func<SizeF> clientSize) { _clientSize = clientSize; }
    internal PdfGraphics(SizeF size) : this(() => size) { }
    internal PdfPage? Page { get; init; }

    public SizeF ClientSize => _clientSize();
    public SizeF Size => _clientSize();

    internal void Replay(XGraphics g, double x, double y)
    {
        XGraphicsState state = g.Save();
        g.TranslateTransform(x, y);
        foreach (Action<XGraphics> op in Ops) op(g);
        g.Restore(state);
    }

    public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) => DrawString(s, font, null, brush, point, null);
    public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point, PdfStringFormat? format) => DrawString(s, font, null, brush, point, format);
    public void DrawString(string s, PdfFont font, PdfBrush brush, float x, float y) => DrawString(s, font, null, brush, new PointF(x, y), null);
    public void DrawString(string s, PdfFont font, PdfBrush brush, float x, float y, PdfStringFormat? format) => DrawString(s, font, null, brush, new PointF(x, y), format);
    public void DrawString(string s, PdfFont font, PdfPen? pen, PdfBrush? brush, PointF point, PdfStringFormat? format)
    {
        // A point places the text by its alignment: left from x, centred on x, or ending at x.
        float width = TextLayout.Measure(s, font, 0).Width;
        float shift = format?.Alignment switch { PdfTextAlignment.Center => width / 2, PdfTextAlignment.Right => width, _ => 0 };
        DrawString(s, font, pen, brush, new RectangleF(point.X - shift, point.Y, width, 0), format, false);
    }
    public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle) => DrawString(s, font, null, brush, layoutRectangle, null, true);
    public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle, PdfStringFormat? format) => DrawString(s, font, null, brush, layoutRectangle, format, true);
    public void DrawString(string s, PdfFont font, PdfPen? pen, PdfBrush? brush, RectangleF layoutRectangle, PdfStringFormat? format) => DrawString(s, font, pen, brush, layoutRectangle, format, true);

    private void DrawString(string s, PdfFont font, PdfPen? pen, PdfBrush? brush, RectangleF rect, PdfStringFormat? format, bool wrap)
    {
        List<TextLayout.Line> lines = TextLayout.Lines(s ?? "", font, wrap ? rect.Width : 0, format);
        float y = rect.Y;
        float total = lines.Count * font.Height;
        if (rect.Height > 0)
            y += format?.LineAlignment switch { PdfVerticalAlignment.Middle => (rect.Height - total) / 2, PdfVerticalAlignment.Bottom => rect.Height - total, _ => 0 };
        foreach (TextLayout.Line line in lines)
        {
            DrawLine(line, font, pen, brush, rect, y, format);
            y += font.Height;
        }
    }

    internal void DrawLine(TextLayout.Line line, PdfFont font, PdfPen? pen, PdfBrush? brush, RectangleF rect, float y, PdfStringFormat? format)
    {
        float x = rect.X;
        if (rect.Width > 0)
            x += format?.Alignment switch { PdfTextAlignment.Center => (rect.Width - line.Width) / 2, PdfTextAlignment.Right => rect.Width - line.Width, _ => 0 };
        string text = line.Text;
        XBrush xBrush = (brush ?? (pen is null ? PdfBrushes.Black : new PdfSolidBrush(pen.Color))).X;
        if (text.Length > 0)
            Ops.Add(g => g.DrawString(text, font.X, xBrush, x, y, XStringFormats.TopLeft));
    }

    public void DrawPath(PdfPen pen, PdfPath path)
    {
        XPen? xPen = pen.X;
        List<(PointF, PointF)> lines = [.. path.Lines];
        if (xPen is not null) Ops.Add(g => { foreach ((PointF a, PointF b) in lines) g.DrawLine(xPen, a.X, a.Y, b.X, b.Y); });
    }

    public SizeF MeasureString(string text, PdfFont font) => TextLayout.Measure(text, font, 0);
    public SizeF MeasureString(string text, PdfFont font, float width) => TextLayout.Measure(text, font, width);
    public SizeF MeasureString(string text, PdfFont font, SizeF layoutArea) => TextLayout.Measure(text, font, layoutArea.Width);
    public SizeF MeasureString(string text, PdfFont font, PdfStringFormat format) => TextLayout.Measure(text, font, 0);

    public void DrawLine(PdfPen pen, PointF point1, PointF point2) => DrawLine(pen, point1.X, point1.Y, point2.X, point2.Y);
    public void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2)
    {
        XPen? xPen = pen.X;
        if (xPen is not null) Ops.Add(g => g.DrawLine(xPen, x1, y1, x2, y2));
    }

    public void DrawRectangle(PdfPen? pen, RectangleF rect) => DrawRectangle(pen, null, rect.X, rect.Y, rect.Width, rect.Height);
    public void DrawRectangle(PdfBrush? brush, RectangleF rect) => DrawRectangle(null, brush, rect.X, rect.Y, rect.Width, rect.Height);
    public void DrawRectangle(PdfPen? pen, PdfBrush? brush, RectangleF rect) => DrawRectangle(pen, brush, rect.X, rect.Y, rect.Width, rect.Height);
    public void DrawRectangle(PdfPen? pen, float x, float y, float width, float height) => DrawRectangle(pen, null, x, y, width, height);
    public void DrawRectangle(PdfBrush? brush, float x, float y, float width, float height) => DrawRectangle(null, brush, x, y, width, height);
    public void DrawRectangle(PdfPen? pen, PdfBrush? brush, float x, float y, float width, float height)
    {
        XPen? xPen = pen?.X;
        XBrush? xBrush = brush?.X;
        if (xPen is null && xBrush is null) return;
        Ops.Add(g =>
        {
            if (xBrush is not null) g.DrawRectangle(xBrush, x, y, width, height);
            if (xPen is not null) g.DrawRectangle(xPen, x, y, width, height);
        });
    }

    public void DrawImage(PdfImage image, PointF point) => DrawImage(image, point.X, point.Y, image.Width, image.Height);
    public void DrawImage(PdfImage image, PointF point, SizeF size) => DrawImage(image, point.X, point.Y, size.Width, size.Height);
    public void DrawImage(PdfImage image, RectangleF rect) => DrawImage(image, rect.X, rect.Y, rect.Width, rect.Height);
    public void DrawImage(PdfImage image, float x, float y) => DrawImage(image, x, y, image.Width, image.Height);
    public void DrawImage(PdfImage image, float x, float y, float width, float height)
    {
        Ops.Add(g =>
        {
            using XImage xImage = image.X();
            g.DrawImage(xImage, x, y, width, height);
        });
    }

    public void Save() => Ops.Add(g => StateOf(g).Push(g.Save()));
    public void Restore() => Ops.Add(g => { if (StateOf(g).TryPop(out XGraphicsState? s)) g.Restore(s); });
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<XGraphics, Stack<XGraphicsState>> States = new();
    private static Stack<XGraphicsState> StateOf(XGraphics g) => States.GetOrCreateValue(g);
    public void TranslateTransform(float offsetX, float offsetY) => Ops.Add(g => g.TranslateTransform(offsetX, offsetY));
    public void RotateTransform(float angle) => Ops.Add(g => g.RotateTransform(angle));
}

public partial class PdfTextElement
{
    public PdfTextElement() { }
    public PdfTextElement(string text) { Text = text; }
    public PdfTextElement(string text, PdfFont font) { Text = text; Font = font; }
    public PdfTextElement(string text, PdfFont font, PdfBrush brush) { Text = text; Font = font; Brush = brush; }
    public PdfTextElement(string text, PdfFont font, PdfPen pen, PdfBrush brush, PdfStringFormat format) { Text = text; Font = font; Pen = pen; Brush = brush; StringFormat = format; }
    public string Text { get; set; } = "";
    public PdfFont Font { get; set; } = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
    public PdfBrush? Brush { get; set; }
    public PdfPen? Pen { get; set; }
    public PdfStringFormat? StringFormat { get; set; }

    public PdfTextLayoutResult Draw(PdfPage page, PointF location) => Draw(page, new RectangleF(location, new SizeF(page.Graphics.ClientSize.Width - location.X, 0)), new PdfLayoutFormat());
    public PdfTextLayoutResult Draw(PdfPage page, PointF location, PdfLayoutFormat format) => Draw(page, new RectangleF(location, new SizeF(page.Graphics.ClientSize.Width - location.X, 0)), format);
    public PdfTextLayoutResult Draw(PdfPage page, RectangleF layoutRectangle) => Draw(page, layoutRectangle, new PdfLayoutFormat());
    public PdfTextLayoutResult Draw(PdfPage page, float x, float y) => Draw(page, new PointF(x, y));

    /// <summary>Lays the text out line by line; with Paginate the lines that do not fit go on to the next page.</summary>
    public PdfTextLayoutResult Draw(PdfPage page, RectangleF layoutRectangle, PdfLayoutFormat format)
    {
        List<TextLayout.Line> lines = TextLayout.Lines(Text ?? "", Font, layoutRectangle.Width, StringFormat);
        float y = layoutRectangle.Y, top = y, height = Font.Height, widest = 0;
        bool fresh = false;
        for (int i = 0; i < lines.Count; i++)
        {
            if (!fresh && y > 0 && y + height > page.Graphics.ClientSize.Height)
            {
                if (format.Layout == PdfLayoutType.OnePage)
                    return new PdfTextLayoutResult(page, new RectangleF(layoutRectangle.X, top, widest, y - top), string.Join(" ", lines.Skip(i).Select(l => l.Text)));
                page = page.NextPage();
                y = top = format.PaginateBounds.Y;
                fresh = true;
            }
            else fresh = false;
            page.Graphics.DrawLine(lines[i], Font, Pen, Brush, layoutRectangle, y, StringFormat);
            widest = Math.Max(widest, lines[i].Width);
            y += height;
        }
        return new PdfTextLayoutResult(page, new RectangleF(layoutRectangle.X, top, widest, y - top), "");
    }

    public void Draw(PdfGraphics graphics, PointF location) => graphics.DrawString(Text, Font, Pen, Brush, location, StringFormat);
    public void Draw(PdfGraphics graphics, RectangleF rect) => graphics.DrawString(Text, Font, Pen, Brush, rect, StringFormat);
}

public partial class PdfLine
{
    public PdfLine(PointF point1, PointF point2) : this(PdfPens.Black, point1, point2) { }
    public PdfLine(PdfPen pen, PointF point1, PointF point2) { Pen = pen; Point1 = point1; Point2 = point2; }
    public PdfPen Pen { get; set; }
    public PointF Point1 { get; set; }
    public PointF Point2 { get; set; }
    public PdfLayoutResult Draw(PdfPage page, PointF location)
    {
        page.Graphics.DrawLine(Pen, Point1.X + location.X, Point1.Y + location.Y, Point2.X + location.X, Point2.Y + location.Y);
        return new PdfLayoutResult(page, new RectangleF(Math.Min(Point1.X, Point2.X) + location.X, Math.Min(Point1.Y, Point2.Y) + location.Y,
            Math.Abs(Point2.X - Point1.X), Math.Abs(Point2.Y - Point1.Y)));
    }
    public void Draw(PdfGraphics graphics, PointF location) => graphics.DrawLine(Pen, Point1.X + location.X, Point1.Y + location.Y, Point2.X + location.X, Point2.Y + location.Y);
}

public partial class PdfPath
{
    internal readonly List<(PointF, PointF)> Lines = [];
    public void AddLine(PointF point1, PointF point2) => Lines.Add((point1, point2));
    public void AddLine(float x1, float y1, float x2, float y2) => Lines.Add((new PointF(x1, y1), new PointF(x2, y2)));
}

/// <summary>Breaks text into lines that fit a width, at spaces and at line breaks.</summary>
internal static class TextLayout
{
    internal record struct Line(string Text, float Width);

    [ThreadStatic] private static XGraphics? _measurer;
    internal static XGraphics Measurer => _measurer ??= XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

    internal static SizeF Measure(string text, PdfFont font, float width)
    {
        List<Line> lines = Lines(text ?? "", font, width, null);
        return new SizeF(lines.Count == 0 ? 0 : lines.Max(l => l.Width), Math.Max(1, lines.Count) * font.Height);
    }

    internal static List<Line> Lines(string text, PdfFont font, float width, PdfStringFormat? format)
    {
        List<Line> lines = [];
        bool wrap = width > 0 && format?.WordWrap != PdfWordWrapType.None;
        foreach (string raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            string paragraph = raw.Replace("\t", "    ");
            if (!wrap || font.Width(paragraph) <= width)
            {
                lines.Add(new Line(paragraph, font.Width(paragraph)));
                continue;
            }
            string current = "";
            foreach (string word in paragraph.Split(' '))
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                if (font.Width(candidate) <= width) { current = candidate; continue; }
                if (current.Length > 0) lines.Add(new Line(current, font.Width(current)));
                current = word;
                // A word wider than the whole width is broken between characters.
                while (current.Length > 1 && font.Width(current) > width)
                {
                    int n = current.Length - 1;
                    while (n > 1 && font.Width(current[..n]) > width) n--;
                    lines.Add(new Line(current[..n], font.Width(current[..n])));
                    current = current[n..];
                }
            }
            lines.Add(new Line(current, font.Width(current)));
        }
        return lines;
    }
}
