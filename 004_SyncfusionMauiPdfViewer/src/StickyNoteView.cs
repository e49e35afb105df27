/*
 * Draws a sticky note as an interactive graphics view that scales with zoom, adding a rounded
 * selection border while it is selected or focused.
 */
using Syncfusion.Maui.Core.Annotations;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer;
internal class StickyNoteView : InteractiveGraphicsView
{
    internal bool IsFocused { get; set; }

    internal StickyNoteView() : base()
    {
        this.CanScaleViewWithZoom = true;
    }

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
        if (IsSelected || this.IsFocused)
            DrawSelectionBorder(canvas);

        // Runs after the border is drawn and passes twice ZoomFactor, which is the fixed constant
        // unless a subclass overrides it.
        ViewUtils.PreserveQualityOnZoom(this, 2 * ZoomFactor);
    }
    
    protected override void DrawSelectionBorder(ICanvas canvas)
    {
        float scale = 1;
        canvas.Alpha = 1f;
        canvas.StrokeColor = SelectorColor;
        // With scale fixed at 1, the stroke stays at the constant thickness at every zoom.
        float borderThickness = AnnotationConstants.SelectionBorderThickness / scale;
        canvas.StrokeSize = borderThickness;
        var rect = GetSelectionBounds();
        canvas.DrawRoundedRectangle(rect.X, rect.Y, rect.Width, rect.Height, 4);
    }

}
