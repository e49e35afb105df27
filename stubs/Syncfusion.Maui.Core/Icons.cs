// Stand-in for Syncfusion.Maui.Core (not served here): icon view and icon button. The glyph is
// the renderer's part; the view keeps what it shows and sizes itself like a square icon.
using Syncfusion.Maui.Graphics.Internals;

namespace Syncfusion.Maui.Graphics.Internals
{
    /// <summary>Text settings of a drawn caption or glyph.</summary>
    public class TextStyle : ITextElement
    {
        public Color TextColor { get; set; } = Colors.Black;

        public double FontSize { get; set; } = 14;

        public string FontFamily { get; set; } = string.Empty;

        public FontAttributes FontAttributes { get; set; }

        public double CharacterSpacing { get; set; }

        public TextTransform TextTransform { get; set; }

        void ITextElement.OnTextColorPropertyChanged(Color oldValue, Color newValue) => TextColor = newValue;

        void ITextElement.OnCharacterSpacingPropertyChanged(double oldValue, double newValue) => CharacterSpacing = newValue;

        void ITextElement.OnTextTransformChanged(TextTransform oldValue, TextTransform newValue) => TextTransform = newValue;

        string ITextElement.UpdateFormsText(string original, TextTransform transform) => transform switch { TextTransform.Uppercase => original?.ToUpperInvariant(), TextTransform.Lowercase => original?.ToLowerInvariant(), _ => original };
    }

    /// <summary>An accessibility node: its text, and what a click on it does.</summary>
    public class SemanticsNode
    {
        public int Id { get; set; }

        public string Text { get; set; } = string.Empty;

        public bool IsTouchEnabled { get; set; }

        public Action<SemanticsNode>? OnClick { get; set; }
    }
}

namespace Syncfusion.Maui.Core.Internals
{
    public enum SfIcon
    {
        Back,
        Forward,
        Close,
        More,
    }

    /// <summary>Shows one built-in icon with an optional caption.</summary>
    public class SfIconView : SfView
    {
        public SfIconView(SfIcon icon, ITextElement textElement, string text, Color iconColor, Color hoverColor,
            bool isTemplate = false, bool isIconAnimate = false, SemanticsNode? semanticNode = null)
        {
            Icon = icon;
            TextElement = textElement;
            Text = text;
            IconColor = iconColor;
            SemanticNode = semanticNode;
        }

        public SfIcon Icon { get; }

        public ITextElement TextElement { get; }

        public string Text { get; }

        public Color IconColor { get; set; }

        public SemanticsNode? SemanticNode { get; }

        public double SelectionCornerRadius { get; set; }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double side = (TextElement as TextStyle)?.FontSize ?? 14;
            return new Size(side, side);
        }
    }

    /// <summary>A button showing an icon view (or any view) inside an effects view.</summary>
    public class SfIconButton : SfView
    {
        public SfIconButton(View content)
        {
            Content = content;
            EffectsView = new SfEffectsView { Content = content };
            Children.Add(EffectsView);
        }

        public View Content { get; }

        public SfEffectsView EffectsView { get; }

        public bool ShowTouchEffect { get; set; } = true;

        public void UpdateIconColor(Color color)
        {
            if (Content is SfIconView iconView)
            {
                iconView.IconColor = color;
                iconView.InvalidateDrawable();
            }
        }
    }
}
