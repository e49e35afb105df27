// Stand-in for Syncfusion.Maui.Core (not served here): text measuring and drawing for views that
// paint their own captions. There are no platform font metrics here, so a glyph is taken as 0.55 em
// wide (0.6 bold) and a line as 1.2 em high.
namespace Syncfusion.Maui.Core.Internals
{
    public class TextProperties
    {
        public string Text { get; set; } = string.Empty;

        public double FontSize { get; set; } = 14;

        public Color TextColor { get; set; } = Colors.Black;

        public string? FontFamily { get; set; }

        public FontAttributes FontAttributes { get; set; }

        public bool FontAutoScalingEnabled { get; set; }
    }

    public class TextDrawingHelper
    {
        private Size textSize;

        public TextProperties ApplyTextAttributes(string text, double fontSize, Color textColor, string? fontFamily, FontAttributes fontAttributes, bool fontAutoScalingEnabled)
            => new() { Text = text ?? string.Empty, FontSize = fontSize, TextColor = textColor, FontFamily = fontFamily, FontAttributes = fontAttributes, FontAutoScalingEnabled = fontAutoScalingEnabled };

        public Size MeasureText(string text, double fontSize, FontAttributes fontAttributes, string? fontFamily)
        {
            double glyph = fontSize * ((fontAttributes & FontAttributes.Bold) != 0 ? 0.6 : 0.55);
            textSize = string.IsNullOrEmpty(text) ? Size.Zero : new Size(glyph * text.Length, fontSize * 1.2);
            return textSize;
        }

        /// <summary>The rectangle of the last measured text: centred across, and centred or at the bottom (less padding) down.</summary>
        public Rect GetItemTextPosition(RectF bounds, bool isVerticalCenter, double padding)
        {
            double width = Math.Min(textSize.Width, bounds.Width);
            double x = bounds.X + (bounds.Width - width) / 2;
            double y = isVerticalCenter ? bounds.Y + (bounds.Height - textSize.Height) / 2 : bounds.Bottom - textSize.Height - padding;
            return new Rect(x, y, width, textSize.Height);
        }

        /// <summary>Cuts the text and ends it with an ellipsis so that it fits the width.</summary>
        public string TrimToWidth(string text, float width, TextProperties properties)
        {
            if (string.IsNullOrEmpty(text) || MeasureText(text, properties.FontSize, properties.FontAttributes, properties.FontFamily).Width <= width)
                return text;
            for (int length = text.Length - 1; length > 0; length--)
            {
                var trimmed = text[..length] + "...";
                if (MeasureText(trimmed, properties.FontSize, properties.FontAttributes, properties.FontFamily).Width <= width)
                    return trimmed;
            }
            return string.Empty;
        }

        public void DrawText(ICanvas canvas, string text, RectF bounds, HorizontalAlignment horizontal, VerticalAlignment vertical, TextProperties properties)
        {
            canvas.FontColor = properties.TextColor;
            canvas.FontSize = (float)properties.FontSize;
            canvas.DrawString(text, bounds, horizontal, vertical);
        }
    }
}
