using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Pdf;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Draws one text markup annotation as a set of child shapes, one per text bounds rectangle,
    /// placed with absolute layout bounds relative to the annotation's bounding box.
    /// </summary>
    internal class TextMarkupAnnotationView : TextMarkupView, IAnnotationView
    {
        #region Private Members
        private AnnotationSettings annotationSettings;

        private ViewportManager viewportManager;

        #endregion

        #region Public Properties

        public Annotation Annotation { get; set; }

        /// <summary>
        /// Falls back to the base zoom factor when no viewport manager was given.
        /// </summary>
        internal override double ZoomFactor => viewportManager != null ? viewportManager.ZoomFactor : base.ZoomFactor;

        /// <summary>
        /// Gets the value that indicates the annotation selector color.
        /// </summary>
        internal override Color SelectorColor
        {
            get
            {
                // Without annotation settings no selector is shown, so the color is transparent.
                if (annotationSettings != null)
                {
                    if (annotationSettings.CanEdit(this.Annotation))
                        return annotationSettings.Selector.Color;
                    else
                        return annotationSettings.Selector.LockedColor;
                }
                else
                    return Colors.Transparent;
            }
        }

        internal override int OriginalZIndex
        {
            get
            {
                return this.Annotation.ZOrder;
            }
        }

        internal override float Opacity
        {
            get
            {
                return this.Annotation.Opacity;
            }
        }
        
        internal List<Rect> ChildPlacedPageBounds { get; set; } = new List<Rect>();

        #endregion

        #region Constructors
        /// <summary>
        /// The viewport manager is stored before drawing because DrawMarkupAnnotations reads
        /// ZoomFactor, and the settings are stored first because the page size multiplier comes
        /// from them.
        /// </summary>
        internal TextMarkupAnnotationView(Annotation textMarkupAnnotation, AnnotationSettings annotationSettings, ViewportManager manager)
        {
            viewportManager = manager;
            // Anchors at the top-left corner so scaling and rotation start from the layout origin
            // rather than the center.
            AnchorX = 0;
            AnchorY = 0;
            this.Annotation = textMarkupAnnotation;
            SetAutomationId();
            this.annotationSettings = annotationSettings;
            DrawMarkupAnnotations(textMarkupAnnotation);
        }
        #endregion

        #region Public Methods

        public void SetAutomationId()
        {
            // An automation id that is already set is kept; otherwise it is the annotation type
            // name without its namespace, for example "HighlightAnnotation".
            if (string.IsNullOrEmpty(AutomationId))
                AutomationId = this.Annotation.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty);
        }

        /// <summary>
        /// Only squiggly paths get quality adjustment, and only at zoom 2 or above; lower zoom
        /// levels leave the children as they are.
        /// </summary>
        internal void PreserveSquigglyQualityOnZoom()
        {
            if (ZoomFactor < 2)
                return;

            if (this.Annotation is SquigglyAnnotation)
            {
                foreach (IView child in Children)
                {
                    if (child is Microsoft.Maui.Controls.Shapes.Path)
                    {
                        ViewUtils.PreserveQualityOnZoom((View)child, ZoomFactor);
                    }
                }
            }
        }
        #endregion
        
        #region Internal Methods

        /// <summary>
        /// Adds child shapes to Children and appends to ChildPlacedPageBounds without clearing
        /// either, so calling this again on the same view adds a second set.
        /// </summary>
        internal void DrawMarkupAnnotations(Annotation textMarkupAnnotation)
        {
            // When the zoom factor is applied, the annotation size will not increase or decrease proportionately. To prevent this, multiply the zoom factor for the annotation size to maintain proper scaling.            
            double zoomFactor = 1;
            // Zoom below 1 is treated as 1, so zooming out never shrinks the markup below its
            // unzoomed size.
            if (ZoomFactor > 1)
            {
                zoomFactor = ZoomFactor;
            }

            Rect boundingRect = (Rect)textMarkupAnnotation.BoundingBox;
            double multiplier = this.annotationSettings != null ? this.annotationSettings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;
            // The selection margin is divided by zoom before the whole value is multiplied by
            // zoom, so the left and top offset stays a fixed margin in screen units. For example,
            // X=100, multiplier 1, margin 5 and zoom 2 give (100 - 2.5) * 2 = 195, which is 200 -
            // 5.
            Rect parentAnnotationRect = new Rect((boundingRect.X * multiplier - AnnotationConstants.SelectionBorderMargin / zoomFactor ) * zoomFactor, (boundingRect.Y * multiplier - AnnotationConstants.SelectionBorderMargin / zoomFactor) * zoomFactor, (boundingRect.Width * multiplier + (2 * AnnotationConstants.SelectionBorderMargin)) * zoomFactor, (boundingRect.Height * multiplier + (2 * AnnotationConstants.SelectionBorderMargin)) * zoomFactor);

            Color color = textMarkupAnnotation.Color;
            double opacity = textMarkupAnnotation.Opacity;
            TextMarkupAnnotationType type = TextMarkupAnnotationType.Highlight;
            // Stays empty for any other annotation type, so nothing is drawn and no page bounds
            // are recorded.
            List<RectF> rectCollection = [];
            PdfPageRotateAngle rotation = PdfPageRotateAngle.RotateAngle0;
            if (textMarkupAnnotation is HighlightAnnotation textHighlight)
            {
                rectCollection = textHighlight.TextBoundsCollection;
                rotation = textHighlight.Rotation;
                type = TextMarkupAnnotationType.Highlight;
            }
            else if (textMarkupAnnotation is UnderlineAnnotation textUnderline)
            {
                rectCollection = textUnderline.TextBoundsCollection;
                rotation = textUnderline.Rotation;
                type = TextMarkupAnnotationType.Underline;
            }
            else if (textMarkupAnnotation is StrikeOutAnnotation textStrikeout)
            {
                rectCollection = (textMarkupAnnotation as StrikeOutAnnotation).TextBoundsCollection;
                rotation = (textMarkupAnnotation as StrikeOutAnnotation).Rotation;
                type = TextMarkupAnnotationType.StrikeOut;
            }
            else if (textMarkupAnnotation is SquigglyAnnotation textSquiggly)
            {
                rectCollection = textSquiggly.TextBoundsCollection;
                rotation = textSquiggly.Rotation;
                type = TextMarkupAnnotationType.Squiggly;
            }

            for (int i = 0; i < rectCollection.Count; i++)
            {
                double annotationStrokeThickness = 0;
                RectF childRect = rectCollection[i];
                // Scales each text rectangle from page units to view units, with the multiplier
                // applied first and then the zoom.
                childRect = (RectF)new Rect(childRect.X * multiplier * zoomFactor, childRect.Y * multiplier * zoomFactor, childRect.Width * multiplier * zoomFactor, childRect.Height * multiplier * zoomFactor);
                // The thickness is 5% of the line's height when the page is upright, or of its
                // width when rotated 90 or 270 degrees, because that side is the text height. The
                // multiplier is applied a second time here. For example, height 20 and multiplier
                // 1 give 1.
                if (rotation == PdfPageRotateAngle.RotateAngle0 || rotation == PdfPageRotateAngle.RotateAngle180)
                    annotationStrokeThickness = childRect.Height * multiplier * 0.05;
                else
                    annotationStrokeThickness = childRect.Width * multiplier * 0.05;

                Rect effectiveAnnotationBounds = GetTransformedBounds((Rect)childRect, parentAnnotationRect, type, rotation, annotationStrokeThickness);

                if (type == TextMarkupAnnotationType.Highlight)
                {
                    Path path = CreateHighlightPath(color, opacity);
                    SetLayoutBounds(path, effectiveAnnotationBounds);
                    this.Children.Add(path);
                }
                else if (type == TextMarkupAnnotationType.Underline)
                {
                    if (rotation == PdfPageRotateAngle.RotateAngle90 || rotation == PdfPageRotateAngle.RotateAngle270)
                    {
                        // Extends the line along its length by half the stroke thickness, on the
                        // height for vertical text and on the width otherwise.
                        effectiveAnnotationBounds.Height = effectiveAnnotationBounds.Height + (annotationStrokeThickness / 2);
                    }
                    else
                    {
                        effectiveAnnotationBounds.Width = effectiveAnnotationBounds.Width + (annotationStrokeThickness / 2);
                    }

                    Microsoft.Maui.Controls.Shapes.Line underline = CreateUnderline(color, opacity, annotationStrokeThickness, effectiveAnnotationBounds, rotation);
                    SetLayoutBounds(underline, effectiveAnnotationBounds);
                    this.Children.Add(underline);
                }
                else if (type == TextMarkupAnnotationType.StrikeOut)
                {
                    if (rotation == PdfPageRotateAngle.RotateAngle90 || rotation == PdfPageRotateAngle.RotateAngle270)
                    {
                        effectiveAnnotationBounds.Height = effectiveAnnotationBounds.Height + (annotationStrokeThickness / 2);
                    }
                    else
                    {
                        effectiveAnnotationBounds.Width = effectiveAnnotationBounds.Width + (annotationStrokeThickness / 2);
                    }

                    Microsoft.Maui.Controls.Shapes.Line strikeOut = CreateStrikeoutLine(color, opacity, annotationStrokeThickness, effectiveAnnotationBounds, rotation);
                    SetLayoutBounds(strikeOut, effectiveAnnotationBounds);
                    this.Children.Add(strikeOut);
                }
                else if (type == TextMarkupAnnotationType.Squiggly)
                {
                    Path squigglyPath = CreateSquigglyPath(color, opacity, effectiveAnnotationBounds, rotation);
                    SetLayoutBounds(squigglyPath, effectiveAnnotationBounds);
                    Children.Add(squigglyPath);
                }
                // Only the zoom is removed here, so the stored bounds still include the page size
                // multiplier.
                childRect = (RectF)new Rect(childRect.X / zoomFactor, childRect.Y / zoomFactor, childRect.Width / zoomFactor, childRect.Height / zoomFactor);
                ChildPlacedPageBounds.Add((Rect)childRect);
            }
        }

        /// <summary>
        /// Gets the original page bounds of the child annotation after rotating it.
        /// </summary>
        /// <param name="lineBounds">The line annotation bounds.</param>
        /// <param name="annotationBounds">The child annotation bounds.</param>
        /// <param name="type">The text markup annotation type.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <param name="annotationStrokeThickness">The stroke thickness of the text markup annotation.</param>
        /// <returns>Returns the child annotation bounds after the rotating it with its original page bounds.</returns>
        private Rect GetTransformedBounds(Rect lineBounds, Rect annotationBounds, TextMarkupAnnotationType type, PdfPageRotateAngle rotation, double annotationStrokeThickness)
        {
            // Converts the text rectangle to coordinates relative to the parent annotation
            // rectangle, because children are laid out inside this view.
            Rect childBound = new Rect(lineBounds.X - annotationBounds.X, lineBounds.Y - annotationBounds.Y, lineBounds.Width, lineBounds.Height);
            if (type == TextMarkupAnnotationType.Squiggly)
            {
                childBound = GetZeroDegreeSquigglyPosition(childBound, rotation);
            }

            return GetRotatedTextMarkUpPosition(childBound, type, rotation, annotationStrokeThickness);
        }

        /// <summary>
        /// Creates highlight annotation path view.
        /// </summary>
        /// <param name="color">The color of the annotation.</param>
        /// <param name="opacity">The opacity of the annotation.</param>
        /// <returns>Returns the created path.</returns>
        private Path CreateHighlightPath(Color color, double opacity)
        {
            var path = new Path();
            // A highlight is drawn at 30% of the annotation opacity so the text underneath stays
            // readable.
            Color backgroundColor = color.MultiplyAlpha((float)opacity * 0.3f);
            path.Fill = backgroundColor;
            path.BackgroundColor = backgroundColor;
            return path;

        }

        /// <summary>
        /// Creates underline annotation view.
        /// </summary>
        /// <param name="color">The color of the annotation.</param>
        /// <param name="opacity">The opacity of the annotation.</param>
        /// <param name="strokeThickness">The stroke thickness of the underline annotation.</param>
        /// <param name="bounds">The bounds of the underline annotation.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <returns>Returns the created underline.</returns>
        private Microsoft.Maui.Controls.Shapes.Line CreateUnderline(Color color, double opacity, double strokeThickness, Rect bounds, PdfPageRotateAngle rotation)
        {
            var underline = new Microsoft.Maui.Controls.Shapes.Line();
            // The underline sits on the edge below the text for each rotation: the bottom at 0
            // degrees, the top at 180, the left at 90 and the right at 270.
            if (rotation == PdfPageRotateAngle.RotateAngle0)
            {
                underline.VerticalOptions = LayoutOptions.End;
            }
            else if (rotation == PdfPageRotateAngle.RotateAngle180)
            {
                underline.VerticalOptions = LayoutOptions.Start;
            }
            else if (rotation == PdfPageRotateAngle.RotateAngle90)
            {
                underline.HorizontalOptions = LayoutOptions.Start;
            }
            else
            {
                underline.HorizontalOptions = LayoutOptions.End;
            }

            underline.BackgroundColor = color.MultiplyAlpha((float)opacity);
            underline.Fill = color.MultiplyAlpha((float)opacity);
            underline.Stroke = color.MultiplyAlpha((float)opacity);
            // A stroke of at least 0.5 keeps very small text from getting an invisible line.
            underline.StrokeThickness = System.Math.Max(0.5, strokeThickness);
            return underline;

        }

        /// <summary>
        /// Creates strike out line annotation view.
        /// </summary>
        /// <param name="color">The color of the annotation.</param>
        /// <param name="opacity">The opacity of the annotation.</param>
        /// <param name="strokeThickness">The stroke thickness of the strikeout line annotation.</param>
        /// <param name="bounds">The bounds of the strikeout line annotation.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <returns>Returns the created strike out line.</returns>
        private Microsoft.Maui.Controls.Shapes.Line CreateStrikeoutLine(Color color, double opacity, double strokeThickness, Rect bounds, PdfPageRotateAngle rotation)
        {
            var strikeOut = new Microsoft.Maui.Controls.Shapes.Line();
            if (rotation == PdfPageRotateAngle.RotateAngle0 || rotation == PdfPageRotateAngle.RotateAngle180)
            {
                strikeOut.VerticalOptions = LayoutOptions.Center;
            }
            else
            {
                strikeOut.HorizontalOptions = LayoutOptions.Center;
            }

            strikeOut.BackgroundColor = color.MultiplyAlpha((float)opacity);
            strikeOut.Fill = color.MultiplyAlpha((float)opacity);
            strikeOut.Stroke = color.MultiplyAlpha((float)opacity);
            strikeOut.StrokeThickness = System.Math.Max(0.5, strokeThickness);
            return strikeOut;
        }

        /// <summary>
        /// Creates squiggly annotation view.
        /// </summary>
        /// <param name="color">The color of the annotation.</param>
        /// <param name="opacity">The opacity of the annotation.</param>
        /// <param name="bounds">The bounds of the squiggly annotation.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <returns>Returns the created squiggly line.</returns>
        internal Path CreateSquigglyPath(Color color, double opacity, Rect bounds, PdfPageRotateAngle rotation)
        {
            double zoomFactor = 1;
            // Unlike DrawMarkupAnnotations, a zoom of exactly 1 is also used here; below 1 it is
            // clamped to 1.
            if (ZoomFactor >= 1)
            {
                zoomFactor = ZoomFactor;
            }
            else
            {
                zoomFactor = 1;
            }

            // The wave is inset by 13% of the height on both axes, which matches the squiggly
            // offsets in GetRotatedTextMarkUpPosition and the wave step in GetSquigglyGeometry.
            Path path = GetSquigglyGeometry(new Point(bounds.Height * 0.13, bounds.Height * 0.13), new Point(bounds.Height * 0.13 + bounds.Width, bounds.Height * 0.13), bounds.Height);
            path.Stroke = color.MultiplyAlpha((float)opacity);
            path.StrokeThickness = path.StrokeThickness * zoomFactor;

            if (rotation == PdfPageRotateAngle.RotateAngle90 || rotation == PdfPageRotateAngle.RotateAngle270)
            {
                // Rotates around the path's top-left corner; GetRotatedTextMarkUpPosition moves
                // the layout origin to match.
                path.AnchorX = 0;
                path.AnchorY = 0;
                path.Rotation = ConversionUtil.ConvertPdfRotateAngleToDouble(rotation);
            }
            return path;
        }

        /// <summary>
        /// Sets the layout bounds to view.
        /// </summary>
        /// <param name="view">The view to be placed.</param>
        /// <param name="bounds">The layout bounds to set.</param>
        private void SetLayoutBounds(View view, Rect bounds)
        {
            AbsoluteLayout.SetLayoutBounds(view, bounds);
        }

        /// <summary>
        /// Maps the squiggly parent annotation bounds in 0-degree.
        /// </summary>
        /// <param name="squigglyRect">The squiggly parent annotation's bounds.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <returns>Returns the 0-degree squiggly parent annotation bounds.</returns>
        private Rect GetZeroDegreeSquigglyPosition(Rect squigglyRect, PdfPageRotateAngle rotation)
        {
            Rect rotatedBounds = squigglyRect;
            if (rotation == PdfPageRotateAngle.RotateAngle90 || rotation == PdfPageRotateAngle.RotateAngle270)
            {
                // Swaps the axes so a vertical run is drawn as a horizontal wave and then rotated
                // back by the path's rotation.
                rotatedBounds.X = squigglyRect.Y;
                rotatedBounds.Y = squigglyRect.X;
                rotatedBounds.Width = squigglyRect.Height;
                rotatedBounds.Height = squigglyRect.Width;
            }

            return rotatedBounds;
        }

        /// <summary>
        /// Rotates the text markup annotation.
        /// </summary>
        /// <param name="annotationPosition">The annotation bounds.</param>
        /// <param name="annotationType">The text markup annotation type.</param>
        /// <param name="rotation">The rotation angle of the text markup annotation.</param>
        /// <param name="annotationStrokeThickness">The stroke thickness of the markup annotation.</param>
        private Rect GetRotatedTextMarkUpPosition(Rect annotationPosition, TextMarkupAnnotationType annotationType, PdfPageRotateAngle rotation, double annotationStrokeThickness)
        {
            // Only squiggly positions are corrected; the other markup types return their bounds
            // unchanged.
            if (annotationType == TextMarkupAnnotationType.Squiggly)
            {
                if (rotation == PdfPageRotateAngle.RotateAngle0)
                {
                    annotationPosition.X = annotationPosition.X - annotationPosition.Height * 0.13;
                    // Places the wave at the bottom of the text rectangle, moved up by the 13%
                    // inset.
                    annotationPosition.Y = annotationPosition.Bottom - (annotationPosition.Height * 0.13);
                }
                else if (rotation == PdfPageRotateAngle.RotateAngle180)
                {
                    annotationPosition.X = annotationPosition.X - annotationPosition.Height * 0.13;
                }
                else if (rotation == PdfPageRotateAngle.RotateAngle90)
                {
                    double rotatedBoundsX = annotationPosition.X;
                    annotationPosition.X = annotationPosition.Y + (annotationPosition.Height * 0.13);
                    annotationPosition.Y = rotatedBoundsX - (annotationPosition.Height * 0.13);
                }
                else if (rotation == PdfPageRotateAngle.RotateAngle270)
                {
                    double rotatedBoundsX = annotationPosition.X;
                    // At 270 degrees the path turns about its top-left corner, so the origin moves
                    // to the far ends of both axes.
                    annotationPosition.X = (annotationPosition.Y + annotationPosition.Height) - (annotationPosition.Height * 0.13);
                    annotationPosition.Y = rotatedBoundsX + annotationPosition.Width + (annotationPosition.Height * 0.13);
                }
                return annotationPosition;
            }
            else
                return annotationPosition;
        }

        /// <summary>
        /// Creates the squiggly geometry.
        /// </summary>
        /// <param name="startPoint">The point from which the squiggly line starts.</param>
        /// <param name="endPoint">The point to which the squiggly line should reach at.</param>
        /// <param name="height">The height of the squiggly line.</param>
        /// <returns>Returns the created squiggly path.</returns>
        private Path GetSquigglyGeometry(Point startPoint, Point endPoint, double height)
        {
            double x = startPoint.X - endPoint.X;
            double y = startPoint.Y - endPoint.Y;
            double distance = System.Math.Sqrt(x * x + y * y);
            double px = startPoint.X;
            double py = startPoint.Y;
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = startPoint;
            pathFigure.IsClosed = false;
            LineSegment segment;
            bool reverse = false;
            // Each wave step is 13% of the height, and the line alternates between raising it by
            // one step and returning it to the baseline.
            double squigglyLength = height * 0.13;
            Path path = new Path();
            List<Point> points = [];
            // Only whole steps are added, so up to one step at the end may be left undrawn. A
            // distance shorter than one step gives a figure with no segments.
            for (double i = 0; i + squigglyLength < distance; i += squigglyLength)
            {
                if (reverse)
                {
                    segment = new LineSegment();
                    segment.Point = new Point(px + i + squigglyLength, py);
                }
                else
                {
                    segment = new LineSegment();
                    segment.Point = new Point(px + i + squigglyLength, py - squigglyLength);
                }
                points.Add(new Point(segment.Point.X, segment.Point.Y));
                reverse = !reverse;
                pathFigure.Segments.Add(segment);
            }
            pathGeometry.Figures.Add(pathFigure);
            path.Data = pathGeometry;
            return path;
        }
        #endregion
    }
}
