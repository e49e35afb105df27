/*
 * Draws a line, polyline, polygon or square PDF annotation through the shared shape drawable. The
 * constructor copies the annotation's geometry into view units by multiplying it by the settings'
 * page size multiplier, or by AnnotationConstants.PageSizeMultiplier when there are no settings.
 * It also converts the border style for polygons and squares. Colors, opacity and stroke width are
 * read from the annotation each time they are asked for. The viewport manager is not passed to the
 * constructor; it is attached afterwards through AssignViewportManager, and until then the zoom
 * falls back to a constant.
 */
using Syncfusion.Maui.Core.Annotations;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Shape Annotation View
    /// </summary>
    internal class ShapeAnnotationView : ShapeDrawableView, IAnnotationView
    {
        #region Fields
        private AnnotationSettings? annotationSettings;
        private ViewportManager? m_viewportManager;
        #endregion
        #region Properties
        private double viewPortZoomFactor => m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;

        /// <summary>
        /// Falls back to AnnotationConstants.PageSizeMultiplier when there are no settings.
        /// </summary>
        internal override float PageMultiplier=> (float)(annotationSettings != null ? annotationSettings.PageSizeMultiplier:AnnotationConstants.PageSizeMultiplier);

     
        /// <summary>
        /// Transparent without settings. Otherwise it is the selector color if the settings allow
        /// editing this annotation, and the locked color if not.
        /// </summary>
        internal override Color SelectorColor
        {
            get
            {
                if (annotationSettings != null)
                {
                    if (annotationSettings.CanEdit(Annotation))
                        return annotationSettings.Selector.Color;
                    else
                        return annotationSettings.Selector.LockedColor;
                }
                else
                    return Colors.Transparent;
            }
        }
        internal override int OriginalZIndex => this.Annotation.ZOrder;
        internal override Color StrokeColor => this.Annotation.Color;
        internal override float Opacity => this.Annotation.Opacity;
        internal override Color FillColor => this.Annotation.FillColor;

        internal override float StrokeThickness
        {
            get
            {
                // The border width is scaled to view units. For example, width 2 with multiplier
                // 1.5 gives 3. A non-shape annotation gives 0.
                if (Annotation is ShapeAnnotation shapeAnnotation)
                    return (float)(shapeAnnotation.BorderWidth * (annotationSettings != null ? annotationSettings.PageSizeMultiplier :AnnotationConstants.PageSizeMultiplier));
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gets the original scale of the annotation
        /// </summary>
        internal override float OriginalScale
        {
            get => (float)viewPortZoomFactor;
        }
        /// <summary>
        /// Gets or sets the corresponding annotation for the view
        /// </summary>
        public Annotation? Annotation { get; set; }

        #endregion
        #region Constructors
        /// <summary>
        /// Handle the constructor operation
        /// </summary>
        /// <param name="shapeAnnotation">The annotation object</param>
        /// <param name="shapeType">Gets the type of the shape</param>
        /// <param name="annotationSettings">The Annotation Settings object</param>
        internal ShapeAnnotationView(ShapeAnnotation shapeAnnotation, ShapeType shapeType, AnnotationSettings annotationSettings) : base(shapeType, shapeAnnotation.BorderWidth, shapeAnnotation.Opacity, shapeAnnotation.Color, shapeAnnotation.FillColor)
        {
            this.Annotation = shapeAnnotation;
            this.AnchorX = 0;
            this.AnchorY = 0;
            this.SetAutomationId();
            this.annotationSettings = annotationSettings;
            double pageMultiplier = annotationSettings != null ? annotationSettings.PageSizeMultiplier :AnnotationConstants.PageSizeMultiplier;
            if (shapeAnnotation is LineAnnotation lineAnnotation)
            {
                // Only the first four values of the line's Points are used, each multiplied into
                // view units.
                LinePoints = new[]
                {
                    (float)(lineAnnotation.Points[0]* pageMultiplier),
                    (float)(lineAnnotation.Points[1]* pageMultiplier),
                    (float)(lineAnnotation.Points[2]* pageMultiplier),
                    (float)(lineAnnotation.Points[3]* pageMultiplier)
                };
            }
            else if (shapeAnnotation is PolylineAnnotation polylineAnnotation)
            {
                // Each vertex is scaled on both axes. For example, (10, 20) with multiplier 2
                // becomes (20, 40).
                var linePoints = new List<PointF>();
                for (var i = 0; i < polylineAnnotation?.Points.Count; i++)
                    linePoints.Add(new PointF((float)(polylineAnnotation.Points[i].X*pageMultiplier), (float)(polylineAnnotation.Points[i].Y * pageMultiplier)));
                PolylinePoints = linePoints;
            }
            else if (shapeAnnotation is PolygonAnnotation polygonAnnotation)
            {
                // A polygon also carries a border style, converted before its vertices are scaled
                // the same way as a polyline's.
                BorderStyle = ConvertBorderStyle(polygonAnnotation.BorderStyle);
                if (polygonAnnotation != null)
                {
                    var linePoints=new List<PointF>();
                    for (var i = 0; i < polygonAnnotation?.Points.Count; i++)
                        linePoints.Add(new PointF((float)(polygonAnnotation.Points[i].X * (annotationSettings != null ? annotationSettings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier)), (float)(polygonAnnotation.Points[i].Y * (annotationSettings != null ? annotationSettings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier))));
                    PolylinePoints = linePoints;
                }
            }
            else if (shapeAnnotation is SquareAnnotation squareAnnotation)
            {
                BorderStyle = ConvertBorderStyle(squareAnnotation.BorderStyle);
            }

        }

        /// <summary>
        /// Assign the viewport manager
        /// </summary>
        /// <param name="viewportManager">The ViewPort Manager</param>
        internal void AssignViewportManager(ViewportManager viewportManager)
        {
            // Attaching this changes OriginalScale from the constant fallback to the manager's
            // live zoom.
            m_viewportManager = viewportManager;
        }

        /// <summary>
        /// Convert the border style of shape annotation
        /// </summary>
        /// <param name="borderStyle">Represents the border style of shape annotation</param>
        /// <returns>Returns converted border style</returns>
        internal Core.Annotations.BorderStyle ConvertBorderStyle(PdfViewer.BorderStyle borderStyle)
        {
            // Maps Solid and Cloudy to the matching drawing styles. Any other value returns the
            // enum's default, zero value.
            Core.Annotations.BorderStyle convertedBorderStyle = new Core.Annotations.BorderStyle();
            switch(borderStyle)
            {
                case PdfViewer.BorderStyle.Solid:
                    convertedBorderStyle = Core.Annotations.BorderStyle.Solid;
                    break;
                case PdfViewer.BorderStyle.Cloudy:
                    convertedBorderStyle = Core.Annotations.BorderStyle.Cloudy;
                    break;
            }
            return convertedBorderStyle;
        }
        #endregion

        #region IAnnotationView
        /// <summary>
        /// Set the automation id for the shape annotation view
        /// </summary>
        public void SetAutomationId()
        {
            // Only fills an empty AutomationId. It uses the annotation's type name without the
            // namespace prefix, for example "SquareAnnotation".
            if (string.IsNullOrEmpty(this.AutomationId))
                this.AutomationId = Annotation!.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty);
        }
        #endregion
    }
}
