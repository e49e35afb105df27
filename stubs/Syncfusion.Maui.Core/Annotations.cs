// Stand-in for Syncfusion.Maui.Core.Annotations (not served here): the annotation views and
// canvases the PDF viewer builds on. A container holds annotation views at their AbsoluteLayout
// bounds, selects one on a tap, moves the selected one with a drag, and hands drawing and erasing
// on to its canvases; what is drawn on a screen is the renderer's part.
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.Core.Annotations
{
    public enum ShapeType
    {
        Line,
        Arrow,
        Square,
        Circle,
        Polygon,
        Polyline,
    }

    public enum BorderStyle
    {
        Solid,
        Cloudy,
    }

    public class AnnotationViewEventArgs : EventArgs
    {
        public AnnotationViewEventArgs(IView annotationView) => AnnotationView = annotationView;

        public IView AnnotationView { get; }
    }

    public class AnnotationViewEditedEventArgs : AnnotationViewEventArgs
    {
        public AnnotationViewEditedEventArgs(IView annotationView, object oldValue, object newValue) : base(annotationView)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    /// <summary>The ink views an eraser stroke changed, with their strokes before and after.</summary>
    public class InkErasedEventArgs : EventArgs
    {
        public InkErasedEventArgs(List<InteractiveGraphicsView> erasedInkViews, List<List<List<float>>> oldValue, List<List<List<float>>> newValue)
        {
            ErasedInkViews = erasedInkViews;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public List<InteractiveGraphicsView> ErasedInkViews { get; }

        public List<List<List<float>>> OldValue { get; }

        public List<List<List<float>>> NewValue { get; }
    }

    /// <summary>A view that draws one annotation and can be selected, moved and resized in its container.</summary>
    public class InteractiveGraphicsView : SfView
    {
        private readonly float strokeThickness = 1;
        private readonly float opacity = 1;
        private readonly Color strokeColor = Colors.Black;
        private readonly Color fillColor = Colors.Transparent;

        public InteractiveGraphicsView()
        {
        }

        public InteractiveGraphicsView(float strokeThickness, float opacity, Color strokeColor, Color? fillColor = null)
        {
            this.strokeThickness = strokeThickness;
            this.opacity = opacity;
            this.strokeColor = strokeColor;
            this.fillColor = fillColor ?? Colors.Transparent;
        }

        internal virtual int OriginalZIndex => ZIndex;

        internal virtual Color SelectorColor => Colors.Blue;

        internal new virtual float Opacity => opacity;

        internal virtual float OriginalScale => 1;

        internal virtual float StrokeThickness => strokeThickness;

        internal virtual Color StrokeColor => strokeColor;

        internal virtual Color FillColor => fillColor;

        internal virtual float PageMultiplier => 1;

        public bool IsSelected { get; internal set; }

        /// <summary>Whether the view keeps its size on the page as the zoom changes.</summary>
        public bool CanScaleViewWithZoom { get; set; }

        /// <summary>The selection rectangle, inside the view's own bounds.</summary>
        internal RectF GetSelectionBounds() => new(1, 1, (float)Math.Max(0, Width - 2), (float)Math.Max(0, Height - 2));

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
        }

        protected virtual void DrawSelectionBorder(ICanvas canvas)
        {
            canvas.StrokeColor = SelectorColor;
            canvas.DrawRectangle(GetSelectionBounds());
        }
    }

    /// <summary>A line, arrow, rectangle, ellipse, polygon or polyline.</summary>
    public class ShapeDrawableView : InteractiveGraphicsView
    {
        public ShapeDrawableView(ShapeType shapeType, float strokeThickness, float opacity, Color strokeColor, Color fillColor)
            : base(strokeThickness, opacity, strokeColor, fillColor) => ShapeType = shapeType;

        public ShapeType ShapeType { get; set; }

        public BorderStyle BorderStyle { get; set; }

        /// <summary>Start and end point of a line or arrow (x1 y1 x2 y2), in the container's coordinates.</summary>
        public float[] LinePoints { get; set; } = new float[4];

        public List<PointF> PolylinePoints { get; set; } = [];
    }

    /// <summary>Freehand strokes: each stroke is x y x y ... in the container's coordinates.</summary>
    public class InkDrawableView : InteractiveGraphicsView
    {
        public InkDrawableView(float strokeThickness, float opacity, Color strokeColor) : base(strokeThickness, opacity, strokeColor)
        {
        }

        public bool IsSignature { get; set; }

        /// <summary>The view's bounds in its container when its strokes were last laid out (the container sets it after a change of the strokes).</summary>
        public Rect InitialBounds { get; set; }

        public List<List<float>> PointsCollection { get; private set; } = [];

        public void SetPointsCollection(List<List<float>> points)
        {
            PointsCollection = points;
            InvalidateDrawable();
        }
    }

    /// <summary>A stamp: its content view shown at the stamp's bounds.</summary>
    public class StampView : InteractiveGraphicsView
    {
        public StampView(float opacity) : base(1, opacity, Colors.Transparent)
        {
        }
    }

    /// <summary>The round eraser shown under the pointer while ink is erased.</summary>
    public class InkEraserView : SfView
    {
        public float Thickness { get; set; } = 10;
    }

    /// <summary>A surface on which new annotations are drawn with the pointer.</summary>
    public class AnnotationCanvas : SfView, ITouchListener
    {
        public AnnotationCanvas() => this.AddTouchListener(this);

        public virtual void OnTouch(PointerEventArgs e)
        {
        }
    }

    /// <summary>Draws a shape with press, drag and release (a polygon or polyline takes a point per press; a press near the first point, or on the last point again, ends it).</summary>
    public class ShapeCanvas : AnnotationCanvas
    {
        private ShapeDrawableView? shape;
        private Point start;

        public ShapeType ShapeType { get; set; }

        protected virtual Color StrokeColor => Colors.Black;

        protected virtual float StrokeThickness => 1;

        protected virtual float Opacity => 1;

        protected virtual Color FillColor => Colors.Transparent;

        protected virtual BorderStyle BorderStyle => BorderStyle.Solid;

        /// <summary>Called with the finished shape: its bounds, its line points and its vertices.</summary>
        internal virtual void OnShapeCompleted(PointerEventArgs e, ShapeDrawableView shapeDrawable, RectF bounds, float[] linePoints, List<PointF> polylinePoints)
        {
        }

        /// <summary>Forgets the shape drawn so far.</summary>
        protected void OnDragEnded(PointerEventArgs e)
        {
            if (shape is not null)
                Children.Remove(shape);
            shape = null;
        }

        public override void OnTouch(PointerEventArgs e)
        {
            Point p = e.TouchPoint;
            bool multi = ShapeType is ShapeType.Polygon or ShapeType.Polyline;
            switch (e.Action)
            {
                case PointerActions.Pressed when shape is null:
                    start = p;
                    shape = new ShapeDrawableView(ShapeType, StrokeThickness, Opacity, StrokeColor, FillColor) { BorderStyle = BorderStyle };
                    shape.PolylinePoints.Add(p);
                    if (multi)
                        shape.PolylinePoints.Add(p);
                    Children.Add(shape);
                    break;
                case PointerActions.Pressed when multi && shape is not null:
                    PointF first = shape.PolylinePoints[0], last = shape.PolylinePoints[^2];
                    if (shape.PolylinePoints.Count > 3 && (Near(p, first) || Near(p, last)))
                    {
                        shape.PolylinePoints.RemoveAt(shape.PolylinePoints.Count - 1);
                        Complete(e);
                    }
                    else
                    {
                        shape.PolylinePoints.Add(p);
                    }
                    break;
                case PointerActions.Moved when shape is not null:
                    if (multi)
                        shape.PolylinePoints[^1] = p;
                    else
                        shape.LinePoints = [(float)start.X, (float)start.Y, (float)p.X, (float)p.Y];
                    shape.InvalidateDrawable();
                    break;
                case PointerActions.Released when shape is not null && !multi:
                    shape.LinePoints = [(float)start.X, (float)start.Y, (float)p.X, (float)p.Y];
                    if (Math.Abs(p.X - start.X) > 1 || Math.Abs(p.Y - start.Y) > 1)
                        Complete(e);
                    else
                        OnDragEnded(e);
                    break;
                case PointerActions.Cancelled:
                    OnDragEnded(e);
                    break;
            }
        }

        private static bool Near(Point a, PointF b) => Math.Abs(a.X - b.X) < 8 && Math.Abs(a.Y - b.Y) < 8;

        private void Complete(PointerEventArgs e)
        {
            ShapeDrawableView done = shape!;
            IEnumerable<PointF> points = ShapeType is ShapeType.Polygon or ShapeType.Polyline
                ? done.PolylinePoints
                : [new PointF(done.LinePoints[0], done.LinePoints[1]), new PointF(done.LinePoints[2], done.LinePoints[3])];
            float x = points.Min(q => q.X), y = points.Min(q => q.Y);
            RectF bounds = new(x, y, points.Max(q => q.X) - x, points.Max(q => q.Y) - y);
            OnShapeCompleted(e, done, bounds, done.LinePoints, done.PolylinePoints.ToList());
            if (shape == done)
                OnDragEnded(e);
        }
    }

    /// <summary>Collects freehand strokes: each press, drag and release adds one stroke.</summary>
    public class InkCanvas : AnnotationCanvas
    {
        private List<float>? stroke;

        public List<List<float>> Strokes { get; } = [];

        /// <summary>Called when a stroke has been finished.</summary>
        protected virtual void OnStrokeCompleted(PointerEventArgs e, List<float> stroke)
        {
        }

        public override void OnTouch(PointerEventArgs e)
        {
            switch (e.Action)
            {
                case PointerActions.Pressed:
                    stroke = [(float)e.TouchPoint.X, (float)e.TouchPoint.Y];
                    Strokes.Add(stroke);
                    break;
                case PointerActions.Moved when stroke is not null:
                    stroke.Add((float)e.TouchPoint.X);
                    stroke.Add((float)e.TouchPoint.Y);
                    InvalidateDrawable();
                    break;
                case PointerActions.Released when stroke is not null:
                    List<float> done = stroke;
                    stroke = null;
                    OnStrokeCompleted(e, done);
                    break;
                case PointerActions.Cancelled:
                    if (stroke is not null)
                        Strokes.Remove(stroke);
                    stroke = null;
                    break;
            }
        }
    }

    /// <summary>Holds the annotation views of one page and lets the pointer select and move them.</summary>
    public class AnnotationContainer : SfView, ITouchListener, ILongPressGestureListener, IDoubleTapGestureListener
    {
        private Point dragStart;
        private Rect boundsAtDragStart;
        private bool dragging;

        public AnnotationContainer()
        {
            this.AddTouchListener(this);
            this.AddGestureListener(this);
        }

        public event EventHandler<AnnotationViewEventArgs>? AnnotationViewAdded;

        public event EventHandler<AnnotationViewEventArgs>? AnnotationViewSelected;

        public event EventHandler<AnnotationViewEventArgs>? AnnotationViewDeselected;

        public event EventHandler<AnnotationViewEditedEventArgs>? AnnotationViewEdited;

        public event EventHandler<PointerEventArgs>? AnnotationDragBegan;

        public event EventHandler<PointerEventArgs>? AnnotationDragEnded;

        public event EventHandler<InkErasedEventArgs>? InkErased;

        public IView? SelectedAnnotationView { get; private set; }

        /// <summary>Whether a canvas is drawing a new annotation, so that taps do not select.</summary>
        public bool IsDrawingModeOn { get; set; }

        public InkEraserView? InkEraserView { get; set; }

        internal virtual bool IsZooming => false;

        internal virtual double PageSizeMultiplier => 1;

        internal virtual bool CanMoveSelectedAnnotation => true;

        internal virtual bool CanResizeSelectedAnnotation => true;

        internal virtual float ZoomFactor => 1;

        internal virtual Size AnnotationMaxSize => new(double.PositiveInfinity, double.PositiveInfinity);

        internal virtual Size AnnotationMinimumSize => new(10, 10);

        internal virtual bool IsStylusMode => false;

        internal virtual float SelectedAnnotationAspectRatio => 0;

        internal virtual bool CanSelectAnnotationOnTap(IView annotationView, Point scaledPoint) => true;

        internal virtual bool CanEraseInkView(InteractiveGraphicsView inkView) => true;

        /// <summary>Selects the topmost annotation view under the tap; returns whether one was selected.</summary>
        internal virtual bool OnTapToSelect(TapEventArgs e)
        {
            if (IsDrawingModeOn || IsZooming)
                return false;
            InteractiveGraphicsView? hit = Children.OfType<InteractiveGraphicsView>()
                .Where(v => v.IsVisible && GetAnnotationBounds(v).Contains(e.TapPoint) && CanSelectAnnotationOnTap(v, e.TapPoint))
                .OrderByDescending(v => v.ZIndex).FirstOrDefault();
            if (hit is null)
            {
                Deselect(SelectedAnnotationView);
                return false;
            }
            Select(hit);
            return true;
        }

        /// <summary>Selects the view (deselecting the one selected); AnnotationViewSelected is raised unless told not to.</summary>
        public void Select(IView view, bool raiseSelectionChangedEvent = true)
        {
            if (SelectedAnnotationView == view)
                return;
            Deselect(SelectedAnnotationView);
            SelectedAnnotationView = view;
            if (view is InteractiveGraphicsView graphics)
            {
                graphics.IsSelected = true;
                graphics.InvalidateDrawable();
            }
            if (raiseSelectionChangedEvent)
                AnnotationViewSelected?.Invoke(this, new AnnotationViewEventArgs(view));
        }

        /// <summary>Puts an annotation view at its bounds, at a place in the children (its z-order; out of range: on top).</summary>
        internal void AddAnnotationView(IView view, RectF bounds, int index)
        {
            if (view is not View child)
                return;
            AbsoluteLayout.SetLayoutBounds(child, bounds);
            Children.Insert(GetChildIndex(index), child);
        }

        /// <summary>The child index for a z-order: the z-order itself when it is within the children, else the end.</summary>
        internal int GetChildIndex(int zOrder) => zOrder >= 0 && zOrder <= Children.Count ? zOrder : Children.Count;

        public void Deselect(IView? view)
        {
            if (view is null || view != SelectedAnnotationView)
                return;
            SelectedAnnotationView = null;
            if (view is InteractiveGraphicsView graphics)
            {
                graphics.IsSelected = false;
                graphics.InvalidateDrawable();
            }
            AnnotationViewDeselected?.Invoke(this, new AnnotationViewEventArgs(view));
        }

        public Rect GetAnnotationBounds(InteractiveGraphicsView? view) =>
            view is null ? Rect.Zero : view.IsSet(AbsoluteLayout.LayoutBoundsProperty) ? AbsoluteLayout.GetLayoutBounds(view) : view.Bounds;

        /// <summary>A sticky note keeps its size on the screen: its bounds in page scale.</summary>
        internal Rect GetUnscalableStickyAnnotationBounds(Rect bounds)
        {
            double zoom = ZoomFactor <= 0 ? 1 : ZoomFactor;
            return new Rect(bounds.X, bounds.Y, bounds.Width / zoom, bounds.Height / zoom);
        }

        protected void OnAnnotationViewAdded(InteractiveGraphicsView? view)
        {
            if (view is not null)
                AnnotationViewAdded?.Invoke(this, new AnnotationViewEventArgs(view));
        }

        /// <summary>Takes the points within the eraser's reach out of an ink view's strokes, splitting a stroke where it is cut.</summary>
        internal List<List<float>> EraseInkPoints(PointF eraserPoint, InteractiveGraphicsView inkView, float eraserThickness)
        {
            List<List<float>> result = [];
            if (inkView is not InkDrawableView ink)
                return result;
            double reach = eraserThickness / 2;
            foreach (List<float> stroke in ink.PointsCollection)
            {
                List<float> part = [];
                for (int i = 0; i + 1 < stroke.Count; i += 2)
                {
                    if (Math.Sqrt(Math.Pow(stroke[i] - eraserPoint.X, 2) + Math.Pow(stroke[i + 1] - eraserPoint.Y, 2)) <= reach)
                    {
                        if (part.Count > 2)
                            result.Add(part);
                        part = [];
                    }
                    else
                    {
                        part.Add(stroke[i]);
                        part.Add(stroke[i + 1]);
                    }
                }
                if (part.Count > 2)
                    result.Add(part);
            }
            return result;
        }

        /// <summary>Erases with the eraser at a point over every ink view it may change, and reports the change.</summary>
        protected void EraseAt(PointF point, float eraserThickness)
        {
            List<InteractiveGraphicsView> erased = [];
            List<List<List<float>>> before = [], after = [];
            foreach (InkDrawableView ink in Children.OfType<InkDrawableView>().Where(CanEraseInkView).ToList())
            {
                List<List<float>> updated = EraseInkPoints(point, ink, eraserThickness);
                if (updated.Sum(s => s.Count) == ink.PointsCollection.Sum(s => s.Count))
                    continue;
                erased.Add(ink);
                before.Add(ink.PointsCollection);
                after.Add(updated);
                ink.SetPointsCollection(updated);
            }
            if (erased.Count > 0)
                InkErased?.Invoke(this, new InkErasedEventArgs(erased, before, after));
        }

        /// <summary>Moves the selected view with a drag that starts on it.</summary>
        public virtual void OnTouch(PointerEventArgs e)
        {
            if (InkEraserView is not null && e.Action is PointerActions.Pressed or PointerActions.Moved)
            {
                EraseAt(new PointF((float)e.TouchPoint.X, (float)e.TouchPoint.Y), InkEraserView.Thickness);
                return;
            }
            if (SelectedAnnotationView is not InteractiveGraphicsView selected)
                return;
            switch (e.Action)
            {
                case PointerActions.Pressed when CanMoveSelectedAnnotation && GetAnnotationBounds(selected).Contains(e.TouchPoint):
                    dragging = true;
                    dragStart = e.TouchPoint;
                    boundsAtDragStart = GetAnnotationBounds(selected);
                    AnnotationDragBegan?.Invoke(this, e);
                    break;
                case PointerActions.Moved when dragging:
                    Rect moved = boundsAtDragStart.Offset(e.TouchPoint.X - dragStart.X, e.TouchPoint.Y - dragStart.Y);
                    AbsoluteLayout.SetLayoutBounds(selected, moved);
                    break;
                case PointerActions.Released or PointerActions.Cancelled when dragging:
                    dragging = false;
                    Rect now = GetAnnotationBounds(selected);
                    if (now != boundsAtDragStart)
                        AnnotationViewEdited?.Invoke(this, new AnnotationViewEditedEventArgs(selected, boundsAtDragStart, now));
                    AnnotationDragEnded?.Invoke(this, e);
                    break;
            }
        }

        public virtual void OnLongPress(LongPressEventArgs e)
        {
        }

        public virtual void OnDoubleTap(TapEventArgs e)
        {
        }
    }
}

// Namespaces the PDF viewer names in a using directive without calling anything in them.
namespace Syncfusion.Maui.Core.Carousel { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.Core.Compat { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.Common { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.Content.Internals { internal static class NamespaceMarker { } }

namespace Syncfusion.Maui.Core.Platform
{
    /// <summary>Gives access to the platform's fonts; the viewer imports its members statically and calls none here.</summary>
    public static class FontAccessorService
    {
    }
}
