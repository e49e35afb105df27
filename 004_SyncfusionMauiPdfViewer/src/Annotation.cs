using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Primitives;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The base of every annotation: where it is (page and bounds in page points), how it looks, who
    /// made it and when, and its replies. A change goes through PropertyChanging (which a handler
    /// may cancel) and PropertyChanged; the Set* methods change a value without notification.
    /// </summary>
    public abstract class Annotation : INotifyPropertyChanged
    {
        private string author = string.Empty;
        private string subject = string.Empty;
        private string text = string.Empty;
        private string name = string.Empty;
        private Color color = Colors.Black;
        private Color fillColor = Colors.Transparent;
        private float opacity = 1;
        private bool hidden;
        private bool isLocked;
        private RectF boundingBox;
        private RectF intermediateBounds;
        private System.DateTime modifiedDate = System.DateTime.Now;
        private bool markAnnotationViewDirty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public event EventHandler<AnnotationPropertyChangingEventArgs>? PropertyChanging;

        /// <summary>The page the annotation is on (1-based).</summary>
        public int PageNumber { get; internal set; }

        public string Author { get => author; set => Set(ref author, value ?? string.Empty); }

        public string Subject { get => subject; set => Set(ref subject, value ?? string.Empty); }

        public string Text { get => text; set => Set(ref text, value ?? string.Empty); }

        public string Name { get => name; set => Set(ref name, value ?? string.Empty); }

        public Color Color { get => color; set => Set(ref color, value); }

        public Color FillColor { get => fillColor; set => Set(ref fillColor, value); }

        public float Opacity { get => opacity; set => Set(ref opacity, value); }

        public bool Hidden { get => hidden; set => Set(ref hidden, value); }

        /// <summary>A locked annotation cannot be selected for editing.</summary>
        public bool IsLocked { get => isLocked; set => Set(ref isLocked, value); }

        /// <summary>Draw the annotation into the page's content when the document is saved.</summary>
        public bool FlattenOnSave { get; set; }

        /// <summary>Any text the application keeps with the annotation; it is saved in the document.</summary>
        public string? CustomData { get; set; }

        public System.DateTime ModifiedDate
        {
            get => modifiedDate;
            set
            {
                isModifiedDateExplicitlySet = true;
                Set(ref modifiedDate, value);
            }
        }

        public ObservableCollection<Comment> Comments { get; } = [];

        /// <summary>The annotation's bounds on its page, in points from the page's top left.</summary>
        public RectF BoundingBox { get => boundingBox; internal set => Set(ref boundingBox, value); }

        /// <summary>The bounds while the annotation is being moved or resized.</summary>
        internal RectF IntermediateBounds { get => intermediateBounds; set => Set(ref intermediateBounds, value); }

        internal bool isModifiedDateExplicitlySet;

        internal bool IsSelected { get; set; }

        internal int ZOrder { get; set; } = -1;

        /// <summary>The text written to the PDF's /Contents.</summary>
        internal string PdfText { get; private set; } = string.Empty;

        /// <summary>For a sticky note, its date as the viewer shows it.</summary>
        internal string DateTime { get; set; } = System.DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

        /// <summary>Set when the annotation's view must be redrawn from the annotation.</summary>
        internal bool MarkAnnotationViewDirty { get => markAnnotationViewDirty; set => Set(ref markAnnotationViewDirty, value); }

        /// <summary>The view that shows the annotation's own content (a stamp's image, text or custom view).</summary>
        internal View? View { get; set; }

        /// <summary>The image data of the annotation's content (a stamp made from an image).</summary>
        internal Stream? Stream { get; set; }

        internal void SetBounds(RectF bounds) => boundingBox = bounds;
        internal void SetColor(Color value) => color = value;
        internal void SetFillColor(Color value) => fillColor = value;
        internal void SetOpacity(float value) => opacity = value;
        internal void SetName(string value) => name = value ?? string.Empty;
        internal void SetIsLocked(bool value) => isLocked = value;
        internal void SetModifiedDate(System.DateTime value) => modifiedDate = value;
        internal void SetMarkAnnotationViewDirty(bool value) => markAnnotationViewDirty = value;

        internal void SetPdfText(string? value)
        {
            PdfText = value ?? string.Empty;
            text = PdfText;
        }

        /// <summary>Asks the handlers whether the property may change; returns true when one cancelled it.</summary>
        internal bool OnPropertyChanging(string propertyName)
        {
            AnnotationPropertyChangingEventArgs args = new(propertyName);
            PropertyChanging?.Invoke(this, args);
            return args.CancelChange;
        }

        internal void OnPropertyChanged(string propertyName, object? oldValue, object? newValue) =>
            PropertyChanged?.Invoke(this, new AnnotationPropertyChangedEventArgs(propertyName, oldValue, newValue));

        /// <summary>Sets a field through PropertyChanging and PropertyChanged; returns whether it changed.</summary>
        internal bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value) || OnPropertyChanging(propertyName))
                return false;
            T oldValue = field;
            field = value;
            OnPropertyChanged(propertyName, oldValue, value);
            return true;
        }
    }

    /// <summary>A shape: rectangle, ellipse, line, polyline or polygon, with its border width.</summary>
    public abstract class ShapeAnnotation : Annotation
    {
        private float borderWidth = 1;

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public RectF Bounds
        {
            get => BoundingBox;
            set
            {
                if (BoundingBox == value || OnPropertyChanging(nameof(Bounds)))
                    return;
                RectF old = BoundingBox;
                MoveTo(old, value);
                SetBounds(value);
                OnPropertyChanged(nameof(Bounds), old, value);
            }
        }

        internal void SetThickness(float value) => borderWidth = value;

        /// <summary>Moves and scales the shape's own points from the old bounds to the new.</summary>
        private protected virtual void MoveTo(RectF from, RectF to)
        {
        }

        private protected static PointF Map(PointF p, RectF from, RectF to) => new(
            to.X + (from.Width == 0 ? 0 : (p.X - from.X) * to.Width / from.Width),
            to.Y + (from.Height == 0 ? 0 : (p.Y - from.Y) * to.Height / from.Height));

        private protected static RectF BoundsOf(IEnumerable<PointF> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return RectF.Zero;
            float x = list.Min(p => p.X), y = list.Min(p => p.Y);
            return new RectF(x, y, list.Max(p => p.X) - x, list.Max(p => p.Y) - y);
        }
    }

    public class SquareAnnotation : ShapeAnnotation
    {
        private BorderStyle borderStyle;

        public SquareAnnotation(RectF bounds, int pageNumber)
        {
            SetBounds(bounds);
            PageNumber = pageNumber;
        }

        public BorderStyle BorderStyle { get => borderStyle; set => Set(ref borderStyle, value); }

        internal void SetBorderStyleWithoutNotification(BorderStyle value) => borderStyle = value;
    }

    public class CircleAnnotation : ShapeAnnotation
    {
        public CircleAnnotation(RectF bounds, int pageNumber)
        {
            SetBounds(bounds);
            PageNumber = pageNumber;
        }
    }

    public class LineAnnotation : ShapeAnnotation
    {
        private float[] points;
        private LineEndingStyle lineEndingStyle;

        /// <summary>A line from (x1, y1) to (x2, y2), given as { x1, y1, x2, y2 } in page points.</summary>
        public LineAnnotation(float[] points, int pageNumber)
        {
            this.points = points;
            PageNumber = pageNumber;
            UpdateBounds();
        }

        internal LineAnnotation(float[] points, int pageNumber, RectF bounds, LineEndingStyle lineEndingStyle)
        {
            this.points = points;
            this.lineEndingStyle = lineEndingStyle;
            PageNumber = pageNumber;
            SetBounds(bounds);
        }

        public float[] Points
        {
            get => points;
            set
            {
                if (Set(ref points, value))
                    UpdateBounds();
            }
        }

        public LineEndingStyle LineEndingStyle { get => lineEndingStyle; set => Set(ref lineEndingStyle, value); }

        /// <summary>The points and bounds when a move or resize began.</summary>
        internal float[] ChangingPoints { get; set; } = new float[4];

        internal RectF? ChangingBounds { get; set; }

        internal void UpdateBounds() => SetBounds(BoundsOf([new PointF(points[0], points[1]), new PointF(points[2], points[3])]));

        private protected override void MoveTo(RectF from, RectF to)
        {
            PointF a = Map(new PointF(points[0], points[1]), from, to), b = Map(new PointF(points[2], points[3]), from, to);
            points = [a.X, a.Y, b.X, b.Y];
        }
    }

    /// <summary>A shape made of vertices (a polyline or a polygon).</summary>
    public abstract class VertexShapeAnnotation : ShapeAnnotation
    {
        private List<PointF> points;

        private protected VertexShapeAnnotation(List<PointF> points, int pageNumber)
        {
            this.points = points;
            PageNumber = pageNumber;
            UpdateBounds();
        }

        /// <summary>The vertices, in page points.</summary>
        public List<PointF> Points
        {
            get => points;
            set
            {
                if (Set(ref points, value))
                    UpdateBounds();
            }
        }

        internal List<PointF> ChangingPoints { get; set; } = [];

        internal RectF? ChangingBounds { get; set; }

        internal void UpdateBounds() => SetBounds(BoundsOf(points));

        private protected override void MoveTo(RectF from, RectF to) => points = points.Select(p => Map(p, from, to)).ToList();
    }

    public class PolylineAnnotation : VertexShapeAnnotation
    {
        public PolylineAnnotation(List<PointF> points, int pageNumber) : base(points, pageNumber)
        {
        }

        internal PolylineAnnotation(List<PointF> points, int pageNumber, float borderWidth) : this(points, pageNumber) => SetThickness(borderWidth);
    }

    public class PolygonAnnotation : VertexShapeAnnotation
    {
        private BorderStyle borderStyle;

        public PolygonAnnotation(List<PointF> points, int pageNumber) : base(points, pageNumber)
        {
        }

        internal PolygonAnnotation(List<PointF> points, int pageNumber, float borderWidth) : this(points, pageNumber) => SetThickness(borderWidth);

        public BorderStyle BorderStyle { get => borderStyle; set => Set(ref borderStyle, value); }

        internal void SetBorderStyleWithoutNotification(BorderStyle value) => borderStyle = value;
    }

    /// <summary>Freehand strokes; each stroke is x y x y ... in page points.</summary>
    public class InkAnnotation : Annotation
    {
        private List<List<float>> pointsCollection;
        private float borderWidth = 2;

        public InkAnnotation(List<List<float>> points, int pageNumber)
        {
            pointsCollection = points;
            PageNumber = pageNumber;
            UpdateBounds();
        }

        /// <summary>An ink read from a PDF: its strokes run from the page's bottom left.</summary>
        internal InkAnnotation(float borderWidth, List<List<float>> pdfPoints, int pageNumber, float pageHeight)
        {
            this.borderWidth = borderWidth;
            pointsCollection = pdfPoints.Select(s => s.Select((v, i) => i % 2 == 1 ? pageHeight - v : v).ToList()).ToList();
            PageNumber = pageNumber;
            State = InkState.Dry;
            UpdateBounds();
        }

        public List<List<float>> PointsCollection
        {
            get => pointsCollection;
            set
            {
                if (Set(ref pointsCollection, value))
                    UpdateBounds();
            }
        }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public RectF Bounds
        {
            get => BoundingBox;
            set
            {
                if (BoundingBox == value || OnPropertyChanging(nameof(Bounds)))
                    return;
                RectF old = BoundingBox;
                Transform(old, value);
                SetBounds(value);
                OnPropertyChanged(nameof(Bounds), old, value);
            }
        }

        internal bool IsSignature { get; set; }

        internal bool IsFormFieldSignature { get; set; }

        internal bool IsOnReadOnlySignatureField { get; set; }

        internal float AspectRatio { get; private set; }

        /// <summary>Wet while an ink session still adds strokes to it, dry once confirmed.</summary>
        internal InkState State { get; set; } = InkState.Dry;

        /// <summary>Whether the next layout of the ink's view may move its points to the view's bounds.</summary>
        internal bool CanTransformPoints { get; set; }

        internal void SetAspectRatio(float aspectRatio) => AspectRatio = aspectRatio;

        internal void SetThickness(float value) => borderWidth = value;

        internal void SetRotatedPointsCollection(List<List<float>> points)
        {
            pointsCollection = points;
            UpdateBounds();
        }

        /// <summary>Moves and scales the strokes into new bounds given by the ink's view.</summary>
        internal void TransformInkPointsOnBoundsChange(RectF bounds, float zoomFactor)
        {
            if (bounds == BoundingBox || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            Transform(BoundingBox, bounds);
            SetBounds(bounds);
        }

        /// <summary>Grows or shrinks the bounds by half the change of the stroke width on each side.</summary>
        internal void UpdateBoundsWithThickness(float oldValue, float newValue)
        {
            float d = (newValue - oldValue) / 2;
            SetBounds(new RectF(BoundingBox.X - d, BoundingBox.Y - d, BoundingBox.Width + 2 * d, BoundingBox.Height + 2 * d));
        }

        private void Transform(RectF from, RectF to)
        {
            float sx = from.Width == 0 ? 1 : to.Width / from.Width, sy = from.Height == 0 ? 1 : to.Height / from.Height;
            pointsCollection = pointsCollection.Select(s => s.Select((v, i) => i % 2 == 0 ? to.X + (v - from.X) * sx : to.Y + (v - from.Y) * sy).ToList()).ToList();
        }

        private void UpdateBounds()
        {
            var xs = pointsCollection.SelectMany(s => s.Where((_, i) => i % 2 == 0)).ToList();
            var ys = pointsCollection.SelectMany(s => s.Where((_, i) => i % 2 == 1)).ToList();
            if (xs.Count == 0 || ys.Count == 0)
                return;
            float half = borderWidth / 2;
            SetBounds(new RectF(xs.Min() - half, ys.Min() - half, xs.Max() - xs.Min() + borderWidth, ys.Max() - ys.Min() + borderWidth));
        }
    }

    /// <summary>Text in a box on the page.</summary>
    public class FreeTextAnnotation : Annotation
    {
        private float fontSize = 12;
        private Color borderColor = Colors.Transparent;
        private float borderWidth;
        private PdfTemplate? appearance;

        public FreeTextAnnotation(string text, int pageNumber, RectF bounds)
        {
            SetPdfText(text);
            PageNumber = pageNumber;
            SetBounds(bounds);
            SetColor(Colors.Black);
        }

        public new string Text
        {
            get => base.Text;
            set
            {
                if (base.Text == value || OnPropertyChanging(nameof(Text)))
                    return;
                string old = base.Text;
                SetPdfText(value);
                IsEditedFromAppearance = true;
                OnPropertyChanged(nameof(Text), old, value);
            }
        }

        public float FontSize { get => fontSize; set => Set(ref fontSize, value); }

        public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public RectF Bounds
        {
            get => BoundingBox;
            set
            {
                if (BoundingBox == value || OnPropertyChanging(nameof(Bounds)))
                    return;
                RectF old = BoundingBox;
                SetBounds(value);
                OnPropertyChanged(nameof(Bounds), old, value);
            }
        }

        /// <summary>The page's rotation (0, 90, 180 or 270) the text is drawn with.</summary>
        internal int FreeTextRotation { get; set; }

        internal bool IsNewlyAdded { get; set; } = true;

        internal bool IsConfirmed { get; set; } = true;

        internal bool IsChangedToLabel { get; set; }

        internal bool IsAutoResizeRequired { get; set; }

        /// <summary>Set once the text has been edited in the viewer, so the saved appearance is no longer the document's own.</summary>
        internal bool IsEditedFromAppearance { get; set; }

        /// <summary>The document's own appearance of the text as an image, when there is a renderer to make one.</summary>
        internal Stream? AppearanceImageStream { get; private set; }

        internal View? RenderedView { get; private set; }

        internal PdfLoadedFreeTextAnnotation? loadedAnnotation;

        internal PdfDictionary? pdfDictionary;

        internal void SetText(string value)
        {
            if (!IsConfirmed)
                SetPdfText(value);
            else
                Text = value;
            IsConfirmed = true;
        }

        internal void SetTextSize(float value) => fontSize = value;
        internal void SetBorderColor(Color value) => borderColor = value;
        internal void SetBorderThickness(float value) => borderWidth = value;
        internal void SetFreeTextRotation(PdfPageRotateAngle rotation) => FreeTextRotation = (int)rotation * 90;
        internal void SetAppearanceObject(PdfTemplate template) => appearance = template;

        /// <summary>Turns the document's own appearance into an image; drawing a PDF appearance is the renderer's part, so without one the text is shown through its edit view.</summary>
        internal void GetExistingAnnotationImage()
        {
            if (appearance is null)
                AppearanceImageStream = null;
        }

        /// <summary>Makes the view that shows the appearance image.</summary>
        internal void SetView()
        {
            if (AppearanceImageStream is { } stream)
            {
                stream.Position = 0;
                RenderedView = new Image { Source = ImageSource.FromStream(() => stream), Aspect = Aspect.Fill };
            }
        }

        internal void DisposeExistingAnnotationView()
        {
            RenderedView = null;
            AppearanceImageStream?.Dispose();
            AppearanceImageStream = null;
        }
    }

    public class HighlightAnnotation : Annotation
    {
        public HighlightAnnotation(int pageNumber, List<RectF> textBoundsCollection)
        {
            PageNumber = pageNumber;
            SetBounds(ConversionUtil.GetBoundingBox(textBoundsCollection));
            TextBoundsCollection = textBoundsCollection;
        }

        internal HighlightAnnotation(int pageNumber, List<RectF> textBoundsCollection, RectF bounds)
        {
            PageNumber = pageNumber;
            TextBoundsCollection = textBoundsCollection;
            SetBounds(bounds);
        }

        internal List<RectF> TextBoundsCollection { get; set; }

        internal PdfPageRotateAngle Rotation { get; set; }
    }
}
