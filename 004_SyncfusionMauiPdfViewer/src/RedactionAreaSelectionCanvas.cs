using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a canvas that allows the user to select an area on the document to create a redaction mark.
    /// </summary>
    internal class RedactionAreaSelectionCanvas : ShapeCanvas
    {
        private RedactionSettings redactionSettings;
        private int m_pageNumber;

        #region Properties

        /// <summary>
        /// Gets the default border color of the redaction mark.
        /// </summary>
        protected override Color StrokeColor
        {
            get
            {
                // Reads the settings each time, so a change to the settings shows on the next
                // redraw.
                return redactionSettings.MarkerBorderColor;
            }
        }

        /// <summary>
        /// Gets the default border thickness of the redaction mark.
        /// </summary>
        protected override float StrokeThickness
        {
            get
            {
                // Thickness is scaled into canvas units, the same units in which OnShapeCompleted
                // receives its bounds.
                return redactionSettings.StrokeThickness * (float)AnnotationConstants.PageSizeMultiplier;
            }
        }

        /// <summary>
        /// Gets the default opacity of the border color of the redaction mark.
        /// </summary>
        protected override float Opacity
        {
            get
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Gets a default fill color of the redaction mark.
        /// </summary>
        protected override Color FillColor
        {
            get
            {
                return redactionSettings.MarkerFillColor;
            }
        }

        /// <summary>
        /// Gets a default type of the border.
        /// </summary>
        protected override Syncfusion.Maui.Core.Annotations.BorderStyle BorderStyle
        {
            get
            {
                return Syncfusion.Maui.Core.Annotations.BorderStyle.Solid;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// An event which is raised whenever the redaction area drawing is completed.
        /// </summary>
        internal event EventHandler<RedactionEventArgs>? RedactionDrawingCompleted;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the RedactionAreaSelectionCanvas class.
        /// </summary>
        internal RedactionAreaSelectionCanvas(RedactionSettings settings, int pageNumber)
        {
            // The settings object is held by reference; marks copy its values only when a shape is
            // completed.
            this.redactionSettings = settings;
            this.m_pageNumber = pageNumber;
            this.ShapeType = ShapeType.Square;
        }

        #endregion

        #region Handling Touch

        internal override void OnShapeCompleted(PointerEventArgs e, ShapeDrawableView shapeDrawable, RectF bounds, float[] linePoints, List<PointF> polylinePoints)
        {
            float pageMultiplier = (float)AnnotationConstants.PageSizeMultiplier;

            // Converts canvas bounds back to page units, e.g. with a multiplier of 2 a 200x100
            // canvas rectangle becomes a 100x50 mark.
            RectF redactionBound = new RectF(bounds.Left / pageMultiplier, bounds.Top / pageMultiplier, bounds.Width / pageMultiplier, bounds.Height / pageMultiplier);
            RedactionMark redactionMark = new RedactionMark(redactionBound, this.m_pageNumber);
            // Copies each setting into the mark, so later changes to the settings do not alter
            // marks already drawn.
            redactionMark.MarkerBorderColor = redactionSettings.MarkerBorderColor;
            redactionMark.MarkerFillColor = redactionSettings.MarkerFillColor;
            redactionMark.MarkerOpacity = redactionSettings.MarkerOpacity;
            redactionMark.FillColor = redactionSettings.FillColor;
            redactionMark.FontColor = redactionSettings.FontColor;
            redactionMark.OverlayText = redactionSettings.OverlayText;
            redactionMark.IsRepeat = redactionSettings.IsRepeat;
            redactionMark.FontFamily = redactionSettings.FontFamily;
            redactionMark.IsOverlay = redactionSettings.IsOverlay;
            redactionMark.FontSize = redactionSettings.FontSize;
            redactionMark.StrokeThickness = redactionSettings.StrokeThickness;
            RedactionEventArgs args = new RedactionEventArgs(redactionMark);
            RedactionDrawingCompleted?.Invoke(this, args);
            // Clears the drawn rectangle after handlers have taken the mark from the event.
            this.InvalidateDrawable();
            this.OnDragEnded(e);
        }
        #endregion
    }
}
