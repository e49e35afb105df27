// The viewer's side of the drawing values and fonts: rectangles compare by value (a free text's
// or stamp's bounds against RectangleF.Empty), and a font tells its name.
namespace Syncfusion.Drawing
{
    public partial struct RectangleF : IEquatable<RectangleF>
    {
        public bool Equals(RectangleF other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

        public override bool Equals(object? obj) => obj is RectangleF other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public static bool operator ==(RectangleF left, RectangleF right) => left.Equals(right);

        public static bool operator !=(RectangleF left, RectangleF right) => !left.Equals(right);
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public abstract partial class PdfFont
    {
        /// <summary>The font's name: a standard font's family as PDF names it ("Helvetica", "Courier", "TimesNewRoman" …), else its family.</summary>
        public string Name => this is PdfStandardFont standard
            ? standard.FontFamily == PdfFontFamily.TimesRoman ? "TimesNewRoman" : standard.FontFamily.ToString()
            : FamilyKey;
    }
}
