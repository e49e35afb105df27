/*
 * Renders one RedactionMark as a view and repaints it whenever the mark's properties change. The
 * constructor subscribes to the mark's PropertyChanged event and measures the overlay text once.
 * Changes to text or font measure it again, and the repeated-text tiling uses that measured size.
 * OnDraw picks one of two paths. A text redaction draws one rectangle per stored line, made
 * relative to the mark's widened bounding box. An area redaction draws one rectangle inset from
 * the view's edges. Each pass rebuilds ChildPlacedPageBounds. Zoom comes from the assigned
 * ViewportManager, or from a fallback constant when none is assigned.
 */
namespace Syncfusion.Maui.PdfViewer
{
    using Microsoft.Maui.Graphics.Platform;
    using Syncfusion.Maui.Core.Annotations;
    using Microsoft.Maui.Graphics;
    using System.ComponentModel;
    using Syncfusion.Maui.Core.Internals;
    using System;

    /// <summary>
    /// Represents a view for a redaction mark annotation.
    /// </summary>
    internal class RedactionMarkView : InteractiveGraphicsView
    {
        #region Fields

        /// <summary>
        /// A private field to store the redaction mark.
        /// </summary>
        private RedactionMark m_redactionMark;

        /// <summary>
        /// A private field to store the annotation settings.
        /// </summary>
        private AnnotationSettings m_annotationSettings;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the rendered RedactionMark in the current RedactionMarkView object.
        /// </summary>
        internal RedactionMark RedactionMark
        {
            get
            {

                return m_redactionMark;
            }
        }

        /// <summary>
        /// Marks built from a single rectangle keep the empty line list, so they take the area path
        /// in OnDraw. Marks built from line rectangles take the per-line path.
        /// </summary>
        private bool IsTextRedaction => m_redactionMark.TextBoundsCollection != null && m_redactionMark.TextBoundsCollection.Count > 0;
        #endregion Properties

        /// <summary>
        /// Gets the stroke thickness of the redaction mark.
        /// </summary>
        internal override float StrokeThickness
        {
            get
            {
                // The mark's stroke is kept in page units and multiplied into view units here.
                // With the mark's default 1.5, the result is 1.5 times PageSizeMultiplier.
                return m_redactionMark.StrokeThickness * (float)AnnotationConstants.PageSizeMultiplier;
            }
        }

        ViewportManager viewportManager;
        /// <summary>
        /// Until AssignViewportManager is called, the scale falls back to
        /// AnnotationConstants.ZoomFactor, so all zoom-dependent margins and font sizes use that
        /// constant.
        /// </summary>
        internal override float OriginalScale => (float)(viewportManager != null ? viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor);
        internal override Color SelectorColor
        {
            get
            {
                // Without annotation settings the selector is transparent, so DrawSelectionBorder
                // still runs but leaves no visible border.
                if (m_annotationSettings != null)
                {
                    return m_annotationSettings.Selector.Color;
                }
                else
                    return Colors.Transparent;
            }

        }

        internal override int OriginalZIndex
        {
            get
            {
                // The z-order is read from the mark, whose default is -1 until something assigns
                // it.
                return RedactionMark.ZOrder;
            }
        }

        /// <summary>
        /// Assigns the viewport manager.
        /// </summary>
        internal void AssignViewportManager(ViewportManager manager)
        {
            // This manager also feeds DrawRepeatedOverlayText, which uses the live ZoomFactor to
            // size and space the text tiles.
            viewportManager = manager;
        }

        /// <summary>
        /// Gets the list of bounds for the child placed pages in device units.
        /// </summary>
        internal List<Rect> ChildPlacedPageBounds { get; private set; } = new List<Rect>();

        /// <summary>
        /// Hover switches OnDraw and DrawTextRedaction between the opaque redacted look with
        /// overlay text and the outlined marker look.
        /// </summary>
        internal bool IsMouseHover { get; set; } = false;

        /// <summary>
        /// A private field to store the size of the redaction Overlay.
        /// </summary>
        Syncfusion.Drawing.SizeF fontSize = new Syncfusion.Drawing.SizeF();

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionMarkView"/> class.
        /// </summary>
        /// <param name="redactionMark">The redaction mark.</param>
        /// <param name="annotationSettings">The annotation settings.</param>
        internal RedactionMarkView(RedactionMark redactionMark, AnnotationSettings annotationSettings) : base(redactionMark.StrokeThickness, 1f, redactionMark.MarkerBorderColor, redactionMark.MarkerFillColor)
        {
            m_redactionMark = redactionMark;
            // Subscribing here lets style changes on the mark repaint this view without any call
            // from outside.
            m_redactionMark.PropertyChanged += OnRedactionMarkPropertyChanged;
            m_annotationSettings = annotationSettings;
            // The text is measured with the PDF standard font that matches the mark's family,
            // where unknown names map to Helvetica. The size is unscaled, and
            // DrawRepeatedOverlayText later multiplies it by PageSizeMultiplier and zoom.
            var font = new Pdf.Graphics.PdfStandardFont(m_redactionMark.PdfFontFamily, (float)m_redactionMark.FontSize);
            fontSize = font.MeasureString(m_redactionMark.OverlayText);
            // Anchoring at the top-left keeps any scaling or rotation of the view pinned to its
            // origin.
            AnchorX = 0;
            AnchorY = 0;
        }

        #endregion

        #region Override

        /// <summary>
        /// Handles changes to the redaction mark object.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnRedactionMarkPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // These properties only change colours, opacity or tiling, so a repaint is enough and
            // no new measurement is needed.
            if (e.PropertyName == nameof(m_redactionMark.MarkerFillColor) ||
                e.PropertyName == nameof(m_redactionMark.MarkerBorderColor) ||
                e.PropertyName == nameof(m_redactionMark.FillColor) ||
                e.PropertyName == nameof(m_redactionMark.MarkerOpacity) ||
                e.PropertyName == nameof(m_redactionMark.IsRepeat) ||
                e.PropertyName == nameof(m_redactionMark.FontColor)
            )
            {
                InvalidateDrawable();
            }
            
            // These properties change the text or its font, so the cached size is measured again
            // before the repaint; otherwise repeated tiles would step by a stale width and height.
            if (e.PropertyName == nameof(m_redactionMark.OverlayText) ||
                e.PropertyName == nameof(m_redactionMark.IsOverlay) ||
                e.PropertyName == nameof(m_redactionMark.FontSize) ||
                e.PropertyName == nameof(m_redactionMark.FontFamily))
            {
                var font = new Pdf.Graphics.PdfStandardFont(m_redactionMark.PdfFontFamily, (float)m_redactionMark.FontSize);
                fontSize = font.MeasureString(m_redactionMark.OverlayText);
                InvalidateDrawable();
            }
        }

        /// <summary>
        /// Draws the redaction mark.
        /// </summary>
        /// <param name="canvas">The canvas on which the redaction mark is drawn.</param>
        /// <param name="dirtyRect">The dirty rectangle that needs updating.</param>
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            base.OnDraw(canvas, dirtyRect);

            // Cleared every pass because both drawing paths append to it, and stale rectangles
            // from an earlier zoom would otherwise pile up.
            ChildPlacedPageBounds.Clear();

            int margin = AnnotationConstants.SelectionBorderMargin;
            int thickness = AnnotationConstants.SelectionBorderThickness;

            // Below the reference zoom the factor stays at 1, so margins never shrink below their
            // unscaled size. At a scale of 2, provided the reference zoom is at most 2, every
            // margin doubles.
            float scalePrevZoom = OriginalScale >= AnnotationConstants.ZoomFactor ? OriginalScale : 1.0f;
            float boundX = margin * scalePrevZoom;
            float boundY = margin * scalePrevZoom;
            // The inset applies to both sides. A view 100 wide with a scaled margin of 8 gives a
            // rectangle at x 8 that is 84 wide.
            float boundWidth = (float)(Bounds.Width - (2 * boundX));
            float boundHeight = (float)(Bounds.Height - (2 * boundY));

            RectF bounds = new RectF(boundX, boundY, boundWidth, boundHeight);

            if (IsTextRedaction)
            {
                DrawTextRedaction(canvas, m_redactionMark);
            }
            else
            {

                // For an area redaction, the single placed rectangle is the margin-inset area,
                // before any stroke adjustment.
                ChildPlacedPageBounds.Add(bounds);

                // Moving in by a further half stroke centres the marker border on a line that
                // stays within the margin rectangle. The hover branch fills the outer rectangle
                // but places overlay text inside this inner one.
                boundX = (boundX + (StrokeThickness / 2) * scalePrevZoom);
                boundY = (boundY + (StrokeThickness / 2) * scalePrevZoom);
                boundWidth = (float)(Bounds.Width - (2 * boundX));
                boundHeight = (float)(Bounds.Height - (2 * boundY));

                if (IsMouseHover)
                {
                    canvas.Alpha = 1;
                    canvas.FillColor = m_redactionMark.FillColor;
                    canvas.FillRectangle(bounds);
                   
                    // Both checks are needed because IsOverlay can be set on its own, apart from
                    // the OverlayText setter that normally keeps it in step.
                    if (m_redactionMark.IsOverlay && !string.IsNullOrEmpty(m_redactionMark.OverlayText))
                    {
                        // The font size goes through the same page multiplier and clamped zoom as
                        // the geometry, so the text grows with the rectangle it sits in.
                        float redactionMarkFontSize = (float)(m_redactionMark.FontSize * AnnotationConstants.PageSizeMultiplier * scalePrevZoom);
                        canvas.FontSize = redactionMarkFontSize;
                        canvas.FontColor = m_redactionMark.FontColor;

                        if (m_redactionMark.IsRepeat)
                            DrawRepeatedOverlayText(canvas, bounds, redactionMarkFontSize);
                        else
                        {
                            // Saving and restoring state keeps the clip and font from leaking into
                            // later drawing, such as the selection border.
                            canvas.SaveState();
                            canvas.Font = new Microsoft.Maui.Graphics.Font(m_redactionMark.FontFamily);
                            canvas.ClipRectangle(bounds);

                            float boundHeightTextSize = boundHeight;
                            
                            canvas.DrawString(m_redactionMark.OverlayText, boundX, boundY, boundWidth, boundHeightTextSize,
                                                Microsoft.Maui.Graphics.HorizontalAlignment.Left, Microsoft.Maui.Graphics.VerticalAlignment.Top, TextFlow.ClipBounds, 0);
                            canvas.RestoreState();

                        }
                    }
                }
                else
                {
                    // The border is stroked on the half-stroke-inset rectangle so its full width
                    // stays within the margin area.
                    canvas.StrokeSize = StrokeThickness * scalePrevZoom;
                    canvas.StrokeColor = m_redactionMark.MarkerBorderColor;
                    canvas.DrawRectangle(boundX, boundY, boundWidth, boundHeight);

                    // A second half-stroke inset places the translucent fill just inside the
                    // stroke, so the two do not overlap. With a margin inset of 8 and a scaled
                    // stroke of 2, the fill starts at 10.
                    boundX = (boundX + (StrokeThickness / 2) * scalePrevZoom);
                    boundY = (boundY + (StrokeThickness / 2) * scalePrevZoom);
                    boundWidth = (float)(Bounds.Width - (2 * boundX));
                    boundHeight = (float)(Bounds.Height - (2 * boundY));

                    // The alpha is left at the marker opacity. DrawSelectionBorder resets it to 1
                    // before it draws.
                    canvas.Alpha = m_redactionMark.MarkerOpacity;
                    canvas.FillColor = m_redactionMark.MarkerFillColor;
                    canvas.FillRectangle(boundX, boundY, boundWidth, boundHeight);

                }
            }

            // The selection border is drawn last, so it sits above the mark's fill and text.
            if (IsSelected)
                DrawSelectionBorder(canvas);
        }

        /// <summary>
        /// Draws the text redaction.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="redactionMark">The redaction mark.</param>
        internal void DrawTextRedaction(ICanvas canvas, RedactionMark redactionMark)
        {
            double margin = AnnotationConstants.SelectionBorderMargin;
            // The zoom is clamped the same way as in OnDraw, so both paths scale margins alike.
            float zoom = OriginalScale >= AnnotationConstants.ZoomFactor ? OriginalScale : 1.0f;
            // This is the distance between the selection margin and half the scaled stroke. With a
            // margin of 4 and a stroke of 3, it is 2.5.
            double adjustment = Math.Abs(-margin + StrokeThickness / 2);

            var mainRect = (Rect)redactionMark.Bounds;

            // The mark's bounding box is scaled into view units and widened by the adjustment on
            // each side. It then serves as the origin that every line rectangle is made relative
            // to.
            var newAnnotationBounds = new Rect(
                (mainRect.X * AnnotationConstants.PageSizeMultiplier - adjustment) * zoom,
                (mainRect.Y * AnnotationConstants.PageSizeMultiplier - adjustment) * zoom,
                (mainRect.Width * AnnotationConstants.PageSizeMultiplier + 2 * adjustment) * zoom,
                (mainRect.Height * AnnotationConstants.PageSizeMultiplier + 2 * adjustment) * zoom
            );

            var lineBoundsList = redactionMark.TextBoundsCollection;

            for (int i = 0; i < lineBoundsList.Count; i++)
            {
                var bound = lineBoundsList[i];

                // Each line is scaled like the bounding box but not widened, so it keeps its exact
                // text extent.
                bound = new Rect(
                    bound.X * AnnotationConstants.PageSizeMultiplier * zoom,
                    bound.Y * AnnotationConstants.PageSizeMultiplier * zoom,
                    bound.Width * AnnotationConstants.PageSizeMultiplier * zoom,
                    bound.Height * AnnotationConstants.PageSizeMultiplier * zoom
                );

                // If a line starts at the same page x as the mark, it lands at adjustment times
                // zoom from the left edge, which is 2.5z in the example above.
                RectF transformedBound = GetTransformedBounds(bound, newAnnotationBounds);

                // Each line's view-relative rectangle is recorded, giving one entry per stored
                // line.
                ChildPlacedPageBounds.Add(transformedBound);

                if (IsMouseHover)
                {

                    // Hover resets alpha because the previous line's marker branch may have left
                    // it at MarkerOpacity.
                    canvas.Alpha = 1f;

                    canvas.FillColor = redactionMark.FillColor;
                    canvas.FillRectangle(transformedBound);

                    if (redactionMark.IsOverlay && !string.IsNullOrEmpty(redactionMark.OverlayText))
                    {
                        float redactionMarkFontSize = (float)(redactionMark.FontSize * AnnotationConstants.PageSizeMultiplier * zoom);
                        canvas.FontSize = redactionMarkFontSize;
                        canvas.FontColor = redactionMark.FontColor;
                        if (redactionMark.IsRepeat)
                        {
                            DrawRepeatedOverlayText(canvas, transformedBound, redactionMarkFontSize);
                        }
                        else
                        {
                            canvas.SaveState();
                            canvas.ClipRectangle(transformedBound);

                            float boundHeight = transformedBound.Height;
                            canvas.Font = new Microsoft.Maui.Graphics.Font(redactionMark.FontFamily);

                            canvas.DrawString(
                                redactionMark.OverlayText,
                                transformedBound.X,
                                transformedBound.Y,
                                transformedBound.Width,
                                boundHeight,
                                Microsoft.Maui.Graphics.HorizontalAlignment.Left,
                                Microsoft.Maui.Graphics.VerticalAlignment.Top,
                                TextFlow.ClipBounds, 0);

                            canvas.RestoreState();
                        }
                    }
                }
                else
                {
                    // The border is drawn fully opaque. The fill below it uses the marker opacity.
                    canvas.Alpha = 1f;

                    canvas.StrokeSize = StrokeThickness * zoom;
                    canvas.StrokeColor = redactionMark.MarkerBorderColor;
                    canvas.DrawRectangle(transformedBound);

                    // The half-stroke inset is scaled only at or above the reference zoom, which
                    // matches the clamp used for the stroke size.
                    float boundX = StrokeThickness / 2;

                    if (OriginalScale >= AnnotationConstants.ZoomFactor)
                    {
                        boundX *= OriginalScale;
                    }

                    float inflateBoundX = (float)(transformedBound.X + boundX);
                    float inflateBoundY = (float)(transformedBound.Y + boundX);
                    float inflateBoundWeidth = (float)(transformedBound.Width - (2 * boundX));
                    float inflateBoundHeight = (float)(transformedBound.Height - (2 * boundX));

                    canvas.Alpha = redactionMark.MarkerOpacity;

                    canvas.FillColor = redactionMark.MarkerFillColor;
                    canvas.FillRectangle(inflateBoundX, inflateBoundY, inflateBoundWeidth, inflateBoundHeight);

                }
            }
        }

        /// <summary>
        /// Draws the selection border on the canvas.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        protected override void DrawSelectionBorder(ICanvas canvas)
        {
            // The scale is fixed at 1, so the division below leaves the thickness unchanged.
            var scale = 1f;

            canvas.Alpha = 1;
            canvas.StrokeColor = SelectorColor;
            // The border thickness grows with zoom only at or above the reference zoom, following
            // the same rule used for margins.
            float selectionBorderThickness = AnnotationConstants.SelectionBorderThickness / scale;
            if (OriginalScale >= AnnotationConstants.ZoomFactor)
                canvas.StrokeSize = selectionBorderThickness * OriginalScale;
            else
                canvas.StrokeSize = selectionBorderThickness;

            float selectionBorderMargin = AnnotationConstants.SelectionBorderMargin;

            float boundX, boundY;
            if (OriginalScale >= AnnotationConstants.ZoomFactor)
            {
                // The border sits just outside the margin rectangle, by one border thickness, so
                // it does not cover the marker stroke drawn at the margin.
                boundX = (selectionBorderMargin - selectionBorderThickness) * OriginalScale;
                boundY = (selectionBorderMargin - selectionBorderThickness) * OriginalScale;
            }
            else
            {
                boundX = selectionBorderMargin - selectionBorderThickness;
                boundY = selectionBorderMargin - selectionBorderThickness;
            }

            float boundWidth = (float)(Width - (2 * boundX));
            float boundHeight = (float)(Height - (2 * boundY));

            RectF bounds = new RectF(boundX, boundY, boundWidth, boundHeight);



            // The border alternates 2-unit dashes and gaps. Clearing the pattern afterwards keeps
            // later strokes on this canvas solid.
            canvas.StrokeDashPattern = new float[]
            {
                2f,
                2f
            };
            canvas.DrawRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            canvas.StrokeDashPattern = null;

        }

        /// <summary>
        /// Draws the repeated overlay text on the canvas.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="bounds">The bounds of the area where the text should be drawn.</param>
        /// <param name="redactionMarkFontSize">The font size for the text.</param>
        private void DrawRepeatedOverlayText(ICanvas canvas, Rect bounds, float redactionMarkFontSize)
        {
            if (string.IsNullOrEmpty(m_redactionMark.OverlayText)) return;
            // Only zoom above 1 enlarges the tiles. A null manager makes the comparison false, so
            // the zoom stays 1.0.
            var zoom = viewportManager?.ZoomFactor > 1 ? viewportManager.ZoomFactor : 1.0;
            canvas.SaveState();
            canvas.ClipRectangle(bounds);

            string text = m_redactionMark.OverlayText;
            // The cached PDF measurement becomes the on-screen tile size, using the same
            // multiplier and zoom as the geometry.
            SizeF textSize = (SizeF)new Size(fontSize.Width * AnnotationConstants.PageSizeMultiplier * zoom, fontSize.Height * AnnotationConstants.PageSizeMultiplier * zoom);

            float textWidth = (float)textSize.Width;
            float textHeight = (float)textSize.Height;

            // A gap of 6, scaled by zoom, separates tiles horizontally. Rows have no gap.
            float horizontalGap = 6f;

            float startX = (float)bounds.X;
            float startY = (float)bounds.Y;
            float endX = (float)(startX + bounds.Width);
            float endY = (float)(startY + bounds.Height);

            // Tiles fill the area row by row and column by column. For a width of 100, a text
            // width of 30 and zoom 1, columns start at 0, 36 and 72, and the clip cuts off the
            // third.
            for (float y = startY; y < endY; y += textHeight)
            {
                for (float x = startX; x < endX; x += textWidth + (horizontalGap * (float)zoom))
                {
                    // Each tile gets the whole area as its layout box. Text running past the area
                    // is hidden by the clip set above.
                    canvas.DrawString(text, x, y, (float)bounds.Width, (float)bounds.Height,
                    Microsoft.Maui.Graphics.HorizontalAlignment.Left, Microsoft.Maui.Graphics.VerticalAlignment.Top, TextFlow.ClipBounds, 0);
                }
            }

            canvas.RestoreState();
        }

        /// <summary>
        /// Gets the transformed bounds of a line relative to the annotation bounds.
        /// </summary>
        /// <param name="lineBounds">The bounds of the line.</param>
        /// <param name="annotationBounds">The bounds of the annotation.</param>
        /// <returns>The transformed bounds.</returns>
        private Rect GetTransformedBounds(Rect lineBounds, Rect annotationBounds)
        {
            // Only the origin shifts. Width and height carry over unchanged, because both
            // rectangles are already in the same scaled units.
            var transformedBounds = new Rect(
                lineBounds.X - annotationBounds.X,
                lineBounds.Y - annotationBounds.Y,
                lineBounds.Width,
                lineBounds.Height
            );
            return transformedBounds;
        }
        #endregion
    }
}
