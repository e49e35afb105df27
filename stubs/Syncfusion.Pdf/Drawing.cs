// Stand-in for Syncfusion.Drawing: the point, size, rectangle and colour values the PDF calls take.
namespace Syncfusion.Drawing;

public struct PointF
{
    public PointF(float x, float y) { X = x; Y = y; }
    public float X { get; set; }
    public float Y { get; set; }
    public static PointF Empty => default;
    public bool IsEmpty => X == 0 && Y == 0;
}

public struct SizeF
{
    public SizeF(float width, float height) { Width = width; Height = height; }
    public float Width { get; set; }
    public float Height { get; set; }
    public static SizeF Empty => default;
    public bool IsEmpty => Width == 0 && Height == 0;
}

public partial struct RectangleF
{
    public RectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
    public RectangleF(PointF location, SizeF size) : this(location.X, location.Y, size.Width, size.Height) { }
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
    public float Left => X;
    public float Top => Y;
    public float Right => X + Width;
    public float Bottom => Y + Height;
    public PointF Location { get => new(X, Y); set { X = value.X; Y = value.Y; } }
    public SizeF Size { get => new(Width, Height); set { Width = value.Width; Height = value.Height; } }
    public static RectangleF Empty => default;
    public bool IsEmpty => Width <= 0 || Height <= 0;
}

public struct Color
{
    public byte A { get; }
    public byte R { get; }
    public byte G { get; }
    public byte B { get; }
    private Color(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
    public static Color FromArgb(int a, int r, int g, int b) => new((byte)a, (byte)r, (byte)g, (byte)b);
    public static Color FromArgb(int r, int g, int b) => FromArgb(255, r, g, b);
    public static Color FromArgb(int argb) => FromArgb(argb >> 24 & 255, argb >> 16 & 255, argb >> 8 & 255, argb & 255);
    public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
    public static Color Black => FromArgb(0, 0, 0);
    public static Color White => FromArgb(255, 255, 255);
    public static Color Transparent => FromArgb(0, 255, 255, 255);
}
