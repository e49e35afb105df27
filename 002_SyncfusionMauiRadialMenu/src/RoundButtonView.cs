using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.RadialMenu
{
    /// <summary>
    /// The radial menu's center button. A tap opens or closes the menu, or, inside a sub menu,
    /// goes back a level; with dragging enabled, a press that moves drags the button. It owns the
    /// rear view, the ring of items around it.
    /// </summary>
    internal class RoundButtonView : SfView, ITouchListener
    {
        private const double DragThreshold = 10;
        private readonly SfRadialMenu radialMenu;
        private Point pressPoint, lastPoint;
        private bool isPressed, isDragging;

        internal RoundButtonView(SfRadialMenu radialMenu)
        {
            this.radialMenu = radialMenu;
            textHelper = new TextDrawingHelper();
            DrawingOrder = DrawingOrder.BelowContent;
            InitializeCircularRearView();
            radialMenu.Navigated += (s, e) => { showCenterButton = rearView?.drillDownLevel is null or 0; RemoveAndAddViews(); };
            this.AddTouchListener(this);
        }

        internal RearView? rearView;

        internal TextDrawingHelper textHelper;

        /// <summary>True at the top level, where the button shows the center text or view; false in a sub menu, where it shows the back text or view.</summary>
        internal bool showCenterButton = true;

        /// <summary>Creates the rear view once, closed, as the menu's first child.</summary>
        internal void InitializeCircularRearView()
        {
            rearView ??= new RearView(radialMenu, this) { Scale = 0 };
            if (!radialMenu.Children.Contains(rearView))
                radialMenu.Children.Insert(0, rearView);
        }

        /// <summary>Replaces a center view by another.</summary>
        internal void UpdateCenterView(View? oldView, View? newView)
        {
            if (oldView != null)
                Children.Remove(oldView);
            if (newView != null && !Children.Contains(newView))
                Children.Add(newView);
            RemoveAndAddViews();
        }

        /// <summary>Shows the center view at the top level and the back view in a sub menu.</summary>
        internal void RemoveAndAddViews()
        {
            if (radialMenu.CenterButtonView != null)
                radialMenu.CenterButtonView.IsVisible = showCenterButton;
            if (radialMenu.CenterButtonBackView != null)
                radialMenu.CenterButtonBackView.IsVisible = !showCenterButton;
            Invalidate();
        }

        /// <summary>Back to the top level, as when the menu closes inside a sub menu.</summary>
        internal void ReverseView()
        {
            showCenterButton = true;
            RemoveAndAddViews();
        }

        /// <summary>Whether a point of the rear view, which is centred on this button, is on the button.</summary>
        internal bool IsTouchPointInsideBounds(Point point)
        {
            if (rearView == null)
                return false;
            double dx = point.X - rearView.Width / 2, dy = point.Y - rearView.Height / 2;
            return Math.Sqrt(dx * dx + dy * dy) <= radialMenu.CenterButtonSize / 2;
        }

        internal void Invalidate()
        {
            InvalidateMeasure();
            InvalidateDrawable();
        }

        public void OnTouch(PointerEventArgs e)
        {
            if (!radialMenu.IsEnabled)
                return;
            switch (e.Action)
            {
                case PointerActions.Pressed:
                    isPressed = true;
                    pressPoint = lastPoint = e.TouchPoint;
                    break;
                case PointerActions.Moved when isPressed && radialMenu.IsDragEnabled:
                    if (!isDragging && Distance(pressPoint, e.TouchPoint) > DragThreshold)
                    {
                        radialMenu.OnDragBegin();
                        isDragging = radialMenu.isDragged;
                    }
                    if (isDragging)
                    {
                        // Touch points are relative to the button, which moves with the drag.
                        radialMenu.UpdateDragPosition(new Point(e.TouchPoint.X - lastPoint.X, e.TouchPoint.Y - lastPoint.Y));
                    }
                    break;
                case PointerActions.Released when isPressed:
                    isPressed = false;
                    if (isDragging)
                    {
                        isDragging = false;
                        radialMenu.OnDragEnd();
                    }
                    else if (showCenterButton)
                    {
                        radialMenu.IsOpen = !radialMenu.IsOpen;
                    }
                    else
                    {
                        radialMenu.ReverseScaleView();
                    }
                    break;
                case PointerActions.Cancelled:
                case PointerActions.Exited:
                    isPressed = false;
                    break;
            }
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double size = radialMenu.CenterButtonSize;
            foreach (var child in Children)
                child.Measure(size, size);
            return new Size(size, size);
        }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            float stroke = (float)radialMenu.CenterButtonStrokeThickness;
            var circle = new RectF(dirtyRect.X + stroke / 2, dirtyRect.Y + stroke / 2, dirtyRect.Width - stroke, dirtyRect.Height - stroke);
            canvas.FillColor = radialMenu.CenterButtonBackgroundColor;
            canvas.FillEllipse(circle);
            if (stroke > 0 && radialMenu.CenterButtonStroke is SolidColorBrush brush)
            {
                canvas.StrokeColor = brush.Color;
                canvas.StrokeSize = stroke;
                canvas.DrawEllipse(circle);
            }
            bool atTop = showCenterButton;
            if ((atTop ? radialMenu.CenterButtonView : radialMenu.CenterButtonBackView) != null)
                return;
            string text = atTop ? radialMenu.CenterButtonText : radialMenu.CenterButtonBackText;
            var style = textHelper.ApplyTextAttributes(text, atTop ? radialMenu.CenterButtonFontSize : radialMenu.CenterButtonBackFontSize,
                atTop ? radialMenu.CenterButtonTextColor : radialMenu.CenterButtonBackTextColor,
                atTop ? radialMenu.CenterButtonFontFamily : radialMenu.CenterButtonBackFontFamily,
                atTop ? radialMenu.CenterButtonFontAttributes : radialMenu.CenterButtonBackFontAttributes,
                radialMenu.CenterButtonFontAutoScalingEnabled);
            textHelper.DrawText(canvas, textHelper.TrimToWidth(text, dirtyRect.Width, style), dirtyRect, HorizontalAlignment.Center, VerticalAlignment.Center, style);
        }

        private static double Distance(Point a, Point b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }
}
