// Default properties the viewer gives annotations it draws (shapes, ink, free text, text markups,
// stamps, sticky notes), the ink eraser's thickness, the selector's colours and the author; the
// toolbars change them and the viewer listens to the ink and eraser settings.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>Base of the per-kind settings: raises PropertyChanged when a value changes.</summary>
    public abstract class AnnotationSettingsBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }

    /// <summary>Settings of annotations that have a colour and an opacity.</summary>
    public class ColorAnnotationSettings : AnnotationSettingsBase
    {
        private Color color;
        private float opacity = 1f;
        private Size minimumSize = new(10, 10);
        private bool isLocked;

        public ColorAnnotationSettings(Color color) => this.color = color;

        public Color Color { get => color; set => Set(ref color, value); }

        public float Opacity { get => opacity; set => Set(ref opacity, Math.Clamp(value, 0f, 1f)); }

        /// <summary>The smallest size the annotation can be resized to.</summary>
        public Size MinimumSize { get => minimumSize; set => Set(ref minimumSize, value); }

        /// <summary>Annotations of this kind can't be selected, moved or changed.</summary>
        public bool IsLocked { get => isLocked; set => Set(ref isLocked, value); }
    }

    public class TextMarkupAnnotationSettings : ColorAnnotationSettings
    {
        public TextMarkupAnnotationSettings(Color color) : base(color) { }
    }

    public class ShapeAnnotationSettings : ColorAnnotationSettings
    {
        private Color fillColor = Colors.Transparent;
        private float borderWidth = 1f;
        private BorderStyle borderStyle = BorderStyle.Solid;

        public ShapeAnnotationSettings(Color color) : base(color) { }

        public Color FillColor { get => fillColor; set => Set(ref fillColor, value); }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public BorderStyle BorderStyle { get => borderStyle; set => Set(ref borderStyle, value); }
    }

    public class InkAnnotationSettings : ColorAnnotationSettings
    {
        private float borderWidth = 2f;
        private bool aggregateInkStrokes = true;
        private TouchScreenInputMode touchScreenInputMode = TouchScreenInputMode.FingerAndStylus;

        public InkAnnotationSettings() : base(Colors.Red) { }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        /// <summary>Strokes drawn one after another go into one ink annotation.</summary>
        public bool AggregateInkStrokes { get => aggregateInkStrokes; set => Set(ref aggregateInkStrokes, value); }

        public TouchScreenInputMode TouchScreenInputMode { get => touchScreenInputMode; set => Set(ref touchScreenInputMode, value); }

        /// <summary>Set while a stylus is drawing, so that fingers scroll instead of drawing.</summary>
        internal bool IsStylusModeWithStylusTouch { get; set; }
    }

    public class InkEraserSettings : AnnotationSettingsBase
    {
        private float thickness = 10f;

        public float Thickness { get => thickness; set => Set(ref thickness, Math.Max(1f, value)); }
    }

    public class FreeTextAnnotationSettings : ColorAnnotationSettings
    {
        private Color fillColor = Colors.Transparent;
        private Color borderColor = Colors.Transparent;
        private float borderWidth = 1f;
        private float fontSize = 12f;

        public FreeTextAnnotationSettings() : base(Colors.Black) { }

        public Color FillColor { get => fillColor; set => Set(ref fillColor, value); }

        public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public float FontSize { get => fontSize; set => Set(ref fontSize, value); }
    }

    public class StampAnnotationSettings : ColorAnnotationSettings
    {
        public StampAnnotationSettings() : base(Colors.Transparent) { }
    }

    public class StickyNoteAnnotationSettings : ColorAnnotationSettings
    {
        private StickyNoteIcon icon = StickyNoteIcon.Comment;

        public StickyNoteAnnotationSettings() : base(Color.FromArgb("#FFD700")) { }

        public StickyNoteIcon Icon { get => icon; set => Set(ref icon, value); }
    }

    /// <summary>Colours of the border drawn round the selected annotation.</summary>
    public class AnnotationSelectorSettings : AnnotationSettingsBase
    {
        private Color color = Color.FromArgb("#0078D4");
        private Color lockedColor = Colors.Gray;

        public Color Color { get => color; set => Set(ref color, value); }

        /// <summary>The border colour of a selected annotation that is locked.</summary>
        public Color LockedColor { get => lockedColor; set => Set(ref lockedColor, value); }
    }

    public class AnnotationSettings : AnnotationSettingsBase
    {
        private string author = "Guest";
        private bool isLocked;

        public string Author { get => author; set => Set(ref author, value ?? string.Empty); }

        /// <summary>No annotation can be selected, moved or changed.</summary>
        public bool IsLocked { get => isLocked; set => Set(ref isLocked, value); }

        public ShapeAnnotationSettings Square { get; } = new(Colors.Red);
        public ShapeAnnotationSettings Circle { get; } = new(Colors.Red);
        public ShapeAnnotationSettings Line { get; } = new(Colors.Red);
        public ShapeAnnotationSettings Arrow { get; } = new(Colors.Red);
        public ShapeAnnotationSettings Polygon { get; } = new(Colors.Red);
        public ShapeAnnotationSettings Polyline { get; } = new(Colors.Red);
        public InkAnnotationSettings Ink { get; } = new();
        public InkEraserSettings InkEraser { get; } = new();
        public FreeTextAnnotationSettings FreeText { get; } = new();
        public TextMarkupAnnotationSettings Highlight { get; } = new(Colors.Yellow);
        public TextMarkupAnnotationSettings Underline { get; } = new(Colors.Green);
        public TextMarkupAnnotationSettings StrikeOut { get; } = new(Colors.Red);
        public TextMarkupAnnotationSettings Squiggly { get; } = new(Colors.Orange);
        public StampAnnotationSettings Stamp { get; } = new();
        public StickyNoteAnnotationSettings StickyNote { get; } = new();
        public AnnotationSelectorSettings Selector { get; } = new();

        /// <summary>Page points to view units at zoom 1; the viewport sets it when pages are laid out.</summary>
        internal double PageSizeMultiplier { get; set; } = AnnotationConstants.PageSizeMultiplier;

        /// <summary>The annotation can be selected and changed: neither it, its kind nor all annotations are locked.</summary>
        internal bool CanEdit(Annotation? annotation)
        {
            if (annotation is null || IsLocked || annotation.IsLocked)
                return false;
            return !(SettingsOf(annotation)?.IsLocked ?? false);
        }

        /// <summary>The settings that annotations drawn in the mode get.</summary>
        internal ColorAnnotationSettings? SettingsOf(AnnotationMode mode) => mode switch
        {
            AnnotationMode.Square => Square,
            AnnotationMode.Circle => Circle,
            AnnotationMode.Line => Line,
            AnnotationMode.Arrow => Arrow,
            AnnotationMode.Polygon => Polygon,
            AnnotationMode.Polyline => Polyline,
            AnnotationMode.Ink => Ink,
            AnnotationMode.FreeText => FreeText,
            AnnotationMode.Highlight => Highlight,
            AnnotationMode.Underline => Underline,
            AnnotationMode.StrikeOut => StrikeOut,
            AnnotationMode.Squiggly => Squiggly,
            AnnotationMode.Stamp => Stamp,
            AnnotationMode.StickyNote => StickyNote,
            _ => null,
        };

        internal ColorAnnotationSettings? SettingsOf(Annotation annotation) => annotation switch
        {
            SquareAnnotation => Square,
            CircleAnnotation => Circle,
            LineAnnotation line => line.LineEndingStyle == LineEndingStyle.None ? Line : Arrow,
            PolygonAnnotation => Polygon,
            PolylineAnnotation => Polyline,
            InkAnnotation => Ink,
            FreeTextAnnotation => FreeText,
            HighlightAnnotation => Highlight,
            UnderlineAnnotation => Underline,
            StrikeOutAnnotation => StrikeOut,
            SquigglyAnnotation => Squiggly,
            StampAnnotation => Stamp,
            StickyNoteAnnotation => StickyNote,
            _ => null,
        };
    }
}
