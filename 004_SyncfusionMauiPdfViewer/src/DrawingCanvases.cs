// The canvases laid over a page while ink or a shape is drawn: they draw what the pointer makes
// in the settings' colours and, when a stroke or shape is finished, make the annotation (in page
// points) and raise AnnotationDrawingCompleted for the page's container to add it.
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.PdfViewer
{
    internal class InkCanvasExt : InkCanvas
    {
        private readonly AnnotationSettings settings;
        private InkAnnotation? unconfirmedInk;

        /// <param name="unconfirmedInk">The ink the strokes drawn go into while strokes are aggregated (null: the first stroke makes it).</param>
        internal InkCanvasExt(AnnotationSettings settings, InkAnnotation? unconfirmedInk)
        {
            this.settings = settings;
            this.unconfirmedInk = unconfirmedInk;
        }

        internal event EventHandler<AnnotationEventArgs>? AnnotationDrawingCompleted;

        private double Multiplier => settings.PageSizeMultiplier > 0 ? settings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;

        /// <summary>Forgets the strokes drawn on the canvas (the annotations keep them).</summary>
        internal void Reset()
        {
            Strokes.Clear();
            InvalidateDrawable();
        }

        /// <summary>Ends the aggregation: the next stroke starts a new ink.</summary>
        internal void ClearUnConfirmedInk()
        {
            unconfirmedInk = null;
            Reset();
        }

        protected override void OnStrokeCompleted(PointerEventArgs e, List<float> stroke)
        {
            Strokes.Remove(stroke);
            if (stroke.Count < 4)
            {
                InvalidateDrawable();
                return;
            }
            List<float> pagePoints = stroke.Select(v => (float)(v / Multiplier)).ToList();
            if (settings.Ink.AggregateInkStrokes && unconfirmedInk is not null)
            {
                unconfirmedInk.PointsCollection = unconfirmedInk.PointsCollection.Append(pagePoints).ToList();
            }
            else
            {
                var ink = new InkAnnotation(new List<List<float>> { pagePoints }, 1)
                {
                    Color = settings.Ink.Color,
                    Opacity = settings.Ink.Opacity,
                    BorderWidth = settings.Ink.BorderWidth,
                };
                unconfirmedInk = ink;
                AnnotationDrawingCompleted?.Invoke(this, new AnnotationEventArgs(ink));
            }
            InvalidateDrawable();
        }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.StrokeColor = settings.Ink.Color;
            canvas.Alpha = settings.Ink.Opacity;
            canvas.StrokeSize = (float)(settings.Ink.BorderWidth * Multiplier);
            canvas.StrokeLineCap = LineCap.Round;
            canvas.StrokeLineJoin = LineJoin.Round;
            ViewUtils.DrawStrokes(canvas, Strokes);
        }
    }

    internal class ShapeCanvasExt : ShapeCanvas
    {
        private readonly AnnotationSettings settings;

        internal ShapeCanvasExt(AnnotationSettings settings, ShapeType shapeType)
        {
            this.settings = settings;
            ShapeType = shapeType;
        }

        internal event EventHandler<AnnotationEventArgs>? AnnotationDrawingCompleted;

        private ShapeAnnotationSettings Kind => ShapeType switch
        {
            ShapeType.Circle => settings.Circle,
            ShapeType.Line => settings.Line,
            ShapeType.Arrow => settings.Arrow,
            ShapeType.Polygon => settings.Polygon,
            ShapeType.Polyline => settings.Polyline,
            _ => settings.Square,
        };

        private double Multiplier => settings.PageSizeMultiplier > 0 ? settings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;

        protected override Color StrokeColor => Kind.Color;

        protected override float StrokeThickness => (float)(Kind.BorderWidth * Multiplier);

        protected override float Opacity => Kind.Opacity;

        protected override Color FillColor => Kind.FillColor;

        protected override Syncfusion.Maui.Core.Annotations.BorderStyle BorderStyle => (Syncfusion.Maui.Core.Annotations.BorderStyle)(int)Kind.BorderStyle;

        internal override void OnShapeCompleted(PointerEventArgs e, ShapeDrawableView shapeDrawable, RectF bounds, float[] linePoints, List<PointF> polylinePoints)
        {
            float m = (float)Multiplier;
            RectF pageBounds = new(bounds.X / m, bounds.Y / m, bounds.Width / m, bounds.Height / m);
            List<PointF> pagePoints = polylinePoints.Select(p => new PointF(p.X / m, p.Y / m)).ToList();
            ShapeAnnotation annotation = ShapeType switch
            {
                ShapeType.Circle => new CircleAnnotation(pageBounds, 1),
                ShapeType.Line or ShapeType.Arrow => new LineAnnotation(linePoints.Select(v => v / m).ToArray(), 1, pageBounds, ShapeType == ShapeType.Arrow ? LineEndingStyle.Open : LineEndingStyle.None),
                ShapeType.Polygon => new PolygonAnnotation(pagePoints, 1),
                ShapeType.Polyline => new PolylineAnnotation(pagePoints, 1),
                _ => new SquareAnnotation(pageBounds, 1),
            };
            ShapeAnnotationSettings kind = Kind;
            annotation.Color = kind.Color;
            annotation.FillColor = kind.FillColor;
            annotation.Opacity = kind.Opacity;
            annotation.BorderWidth = kind.BorderWidth;
            AnnotationDrawingCompleted?.Invoke(this, new AnnotationEventArgs(annotation));
        }
    }
}
