// Views of two annotation kinds: the ellipse (a shape view drawn as a circle) and the sticky
// note, drawn as its icon (a note shape in the note's colour with the icon's sign on it).
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core.Annotations;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace Syncfusion.Maui.PdfViewer
{
    internal class CircleAnnotationView : ShapeAnnotationView
    {
        internal CircleAnnotationView(CircleAnnotation circleAnnotation, AnnotationSettings? annotationSettings) : base(circleAnnotation, ShapeType.Circle, annotationSettings!)
        {
        }
    }

    /// <summary>The icon of a sticky note; its first child is a grid whose first child is the note shape (filled with the note's colour).</summary>
    internal class StickyNoteAnnotationView : InteractiveGraphicsView, IAnnotationView
    {
        private readonly AnnotationSettings? annotationSettings;
        private ViewportManager? viewportManager;

        internal StickyNoteAnnotationView(StickyNoteAnnotation stickyNote, AnnotationSettings? annotationSettings)
        {
            Annotation = stickyNote;
            this.annotationSettings = annotationSettings;
            Children.Add(GetStickyNoteView(stickyNote));
        }

        public Annotation Annotation { get; }

        internal override Color SelectorColor => annotationSettings is null ? Colors.Transparent
            : annotationSettings.CanEdit(Annotation) ? annotationSettings.Selector.Color : annotationSettings.Selector.LockedColor;

        internal override float Opacity => Annotation.Opacity;

        internal override int OriginalZIndex => Annotation.ZOrder;

        internal override float OriginalScale => viewportManager != null ? (float)viewportManager.ZoomFactor : (float)AnnotationConstants.ZoomFactor;

        internal override float PageMultiplier => (float)(annotationSettings?.PageSizeMultiplier ?? AnnotationConstants.PageSizeMultiplier);

        internal void AssignViewportManager(ViewportManager manager) => viewportManager = manager;

        /// <summary>The note's icon: the note shape in its colour with the icon's sign.</summary>
        internal Grid GetStickyNoteView(StickyNoteAnnotation stickyNote)
        {
            var shape = new Path
            {
                Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M0,0 L24,0 L24,18 L10,18 L4,24 L4,18 L0,18 Z")!,
                Fill = stickyNote.Color,
                Stroke = Colors.DimGray,
                StrokeThickness = 0.5,
                Aspect = Stretch.Fill,
            };
            var sign = new Label
            {
                Text = Sign(stickyNote.Icon),
                FontSize = 10,
                TextColor = Colors.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 6),
                InputTransparent = true,
            };
            return new Grid { Opacity = stickyNote.Opacity, Children = { shape, sign } };
        }

        private static string Sign(StickyNoteIcon icon) => icon switch
        {
            StickyNoteIcon.Help => "?",
            StickyNoteIcon.Insert => "^",
            StickyNoteIcon.Key => "\u26BF",
            StickyNoteIcon.NewParagraph => "\u00B6+",
            StickyNoteIcon.Paragraph => "\u00B6",
            StickyNoteIcon.Note => "\u2261",
            _ => "\u2026",
        };
    }
}
