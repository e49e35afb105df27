/*
 * Draws a PDF ink annotation as a set of strokes. Point coordinates are multiplied by the page
 * size multiplier when the view is built and again after transforms. On each arrange of a laid-out
 * view, the view bounds are converted back into PDF-unit bounds. For a dry ink annotation, those
 * bounds are used to move its stored points, which are then rescaled and redrawn. Colors, opacity,
 * stroke width and selector color are read from the annotation and the settings.
 */
using Syncfusion.Maui.Core.Annotations;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the ink annotation view
    /// </summary>
    internal class InkAnnotationView : InkDrawableView, IAnnotationView
    {
        #region Fields
        private AnnotationSettings? annotationSettings;
        /// <summary>
        /// Zoom source. Without it, the zoom falls back to AnnotationConstants.ZoomFactor.
        /// </summary>
        private ViewportManager? m_viewportManager;
        #endregion
        #region Properties
        private double viewPortZoomFactor => m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
        internal override int OriginalZIndex => this.Annotation.ZOrder;

        /// <summary>
        /// Transparent without settings. Otherwise it is the selector color if the settings allow
        /// editing this annotation, and the locked color if not.
        /// </summary>
        internal override Color SelectorColor
        {
            get
            {
                if (annotationSettings != null )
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

        internal override Color StrokeColor => this.Annotation.Color;
        internal override float Opacity => this.Annotation.Opacity;

        /// <summary>
        /// Gets the original scale of the annotation
        /// </summary>
        internal override float OriginalScale
        {
            get => (float)viewPortZoomFactor;
        }

        /// <summary>
        /// Gets the stroke thickness
        /// </summary>
        internal override float StrokeThickness
        {
            get
            {
                // The border width is scaled to view units. For example, width 2 with multiplier
                // 1.5 gives 3. A non-ink annotation gives 0.
                if (Annotation is InkAnnotation inkAnnotation)
                    return (float)(inkAnnotation.BorderWidth * (annotationSettings != null ? annotationSettings.PageSizeMultiplier:AnnotationConstants.PageSizeMultiplier));
                else
                    return 0;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Initialize a new instance of the <see cref="InkAnnotationView" /> class.
        /// </summary>
        /// <param name="inkAnnotation">The Ink Annotation object</param>
        /// <param name="annotationSettings">The Annotation Settings object</param>
        /// <param name="viewportManager">The ViewPort manager</param>
        internal InkAnnotationView(InkAnnotation inkAnnotation, AnnotationSettings annotationSettings, ViewportManager viewportManager) : base(inkAnnotation.BorderWidth, inkAnnotation.Opacity, inkAnnotation.Color)
        {
            m_viewportManager=viewportManager;
            IsSignature = inkAnnotation.IsSignature;
            Annotation = inkAnnotation;
            this.AnchorX = 0;
            this.AnchorY = 0;
            this.SetAutomationId();
            this.annotationSettings = annotationSettings;
            // Copies every stroke so the annotation's own point lists stay in PDF units. Each
            // value is multiplied, so 100 with multiplier 1.5 becomes 150.
            List<List<float>> points = new List<List<float>>();
            foreach (List<float> coOrdinates in inkAnnotation.PointsCollection)
            {
                List<float> collection = new List<float>();
                for (int i = 0; i < coOrdinates.Count; i++)
                    collection.Add((float)(coOrdinates[i] *(annotationSettings != null ? annotationSettings.PageSizeMultiplier:AnnotationConstants.PageSizeMultiplier)));
                points.Add(collection);
            }
            this.SetPointsCollection(points);
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Set the automation id for the ink annotation view
        /// </summary>
        public void SetAutomationId()
        {
            if (string.IsNullOrEmpty(this.AutomationId))
                this.AutomationId = Annotation!.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty);
        }

        /// <summary>
        /// Invalidate measure of the ink annotation view.
        /// </summary>
        internal void OnInvalidateMeasure()
        {
            // Gives other classes a way to request a new measure pass for this view.
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Arranges the ink annotation view.
        /// </summary>
        /// <param name="bound">Defines the bounds of ink annotation view</param>
        /// <returns>Returns defined Size</returns>
        protected override Size ArrangeContent(Rect bound)
        {
            // Skips the bounds update until the view has a positive size, but the base arrange
            // still runs.
            if (this.Width > 0 && Height > 0)
            {
                int addedBorder = AnnotationConstants.SelectionBorderMargin;
                double pageMultiplier = annotationSettings != null ? annotationSettings.PageSizeMultiplier:AnnotationConstants.PageSizeMultiplier;
                var strokeThickness = 0d;
                float zoomFactor = (float)viewPortZoomFactor;

                // Zoom below 1 counts as 1 when growing the width and height.
                if (zoomFactor < 1)
                    zoomFactor = 1;

                if (Annotation is InkAnnotation)
                    strokeThickness = (Annotation as InkAnnotation).BorderWidth;

                // Half the scaled stroke minus the selection margin. Taking this offset off X and
                // Y, and adding it twice to the size, turns the view bounds into PDF-unit bounds
                // after dividing by the multiplier.
                var boundOffset = ((strokeThickness / 2) * pageMultiplier) - addedBorder;
                float x = (float)((this.Bounds.X - boundOffset) / pageMultiplier);
                float y = (float)((this.Bounds.Y - boundOffset) / pageMultiplier);
                float width = (float)((this.Bounds.Width + (boundOffset * 2 * zoomFactor)) / pageMultiplier);
                float height = (float)((this.Bounds.Height + (boundOffset * 2 * zoomFactor)) / pageMultiplier);
                RectF bounds = new RectF(x, y, width, height);
                if (Annotation is InkAnnotation inkAnnotation)
                {
                    if (inkAnnotation.State == InkState.Dry)
                    {
                        // The points are moved only once CanTransformPoints is true. The flag is
                        // set true at the end, so a dry annotation that arrives with it false
                        // skips one transform and gets transformed on later arranges.
                        if (inkAnnotation.CanTransformPoints)
                        {
                            inkAnnotation.TransformInkPointsOnBoundsChange(bounds, zoomFactor);
                            // The moved PDF points are rescaled into view units, the same way the
                            // constructor does.
                            List<List<float>> points = new List<List<float>>();
                            foreach (List<float> coOrdinates in inkAnnotation.PointsCollection)
                            {
                                List<float> collection = new List<float>();
                                for (int i = 0; i < coOrdinates.Count; i++)
                                    collection.Add((float)(coOrdinates[i] * (annotationSettings != null ? annotationSettings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier)));
                                points.Add(collection);
                            }
                            SetPointsCollection(points);
                            // Forces a redraw with the new points.
                            InvalidateDrawable();
                        }
                        inkAnnotation.CanTransformPoints = true;
                    }
                }
            }
            return base.ArrangeContent(bound);
        }
        #endregion
        #region IAnnotationView
        /// <summary>
        /// Gets or sets the corresponding annotation for the view
        /// </summary>
        public Annotation? Annotation { get; set; }
        #endregion
    }
}
