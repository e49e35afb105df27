/*
 * Draws a text markup annotation through the base graphics view, and outlines it with a plain
 * rectangle while selected, thickening that stroke with zoom.
 */
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;

namespace Syncfusion.Maui.PdfViewer
{
    internal class TextMarkupView : InteractiveGraphicsView
    {
        internal virtual double ZoomFactor
        {
            get
            {
                return AnnotationConstants.ZoomFactor;
            }
        }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {   
            base.OnDraw(canvas, dirtyRect);
            if (IsSelected)
                DrawSelectionBorder(canvas);
        }

        protected override void DrawSelectionBorder(ICanvas canvas)
        {
            // Zoom below 1 is raised to 1, so the border is never thinner than the constant. For
            // example, a ZoomFactor of 2.5 gives 2.5 times the thickness, and 0.5 gives 1 times.
            double zoom = 1;

            if (this.ZoomFactor >= 1)
            {
                zoom = this.ZoomFactor;
            }

            canvas.Alpha = 1f;
            canvas.StrokeColor = SelectorColor;
            float borderThickness = (float)(AnnotationConstants.SelectionBorderThickness * zoom); 
            canvas.StrokeSize = borderThickness;
            var rect = GetSelectionBounds();
            canvas.DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
