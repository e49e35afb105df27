// Stand-in for Syncfusion.Maui.Core (not served here): tooltip, icon button, effects view and
// scroll view used by the control parts, on MAUI's own views. Effects and icon glyphs are the
// renderer's part and are not painted.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Core
{
    public enum TooltipPosition
    {
        Auto,
        Left,
        Top,
        Right,
        Bottom,
    }

    public enum SfEffects
    {
        None,
        Ripple,
    }

    public enum RippleStartPosition
    {
        Center,
    }

    /// <summary>Padding and other settings of the tooltip's drawing.</summary>
    public class TooltipHelper
    {
        public Thickness Padding { get; set; }
    }

    /// <summary>A tooltip: shown at a target rectangle, hidden again after <see cref="Duration"/> seconds or on Hide.</summary>
    public class SfTooltip : ContentView
    {
        public TooltipPosition Position { get; set; } = TooltipPosition.Auto;

        public double Duration { get; set; } = 2;

        public TooltipHelper Helper { get; } = new();

        public Rect TargetRect { get; private set; }

        public bool IsShown { get; private set; }

        public void Show(Rect containerRect, Rect targetRect, bool animated)
        {
            TargetRect = targetRect;
            IsShown = true;
            IsVisible = true;
            Dispatcher?.StartTimer(TimeSpan.FromSeconds(Duration), () => { Hide(false); return false; });
        }

        public void Hide(bool animated)
        {
            IsShown = false;
            IsVisible = false;
        }
    }

    /// <summary>Shows ripple and selection effects over its content; the effects themselves are painted by the renderer.</summary>
    public class SfEffectsView : SfContentView
    {
        public SfEffects AppliedEffects { get; private set; }

        public void ApplyEffects(SfEffects effects = SfEffects.Ripple, RippleStartPosition position = RippleStartPosition.Center, Point? touchPoint = null, bool repeat = false)
            => AppliedEffects = effects;

        public void Reset() => AppliedEffects = SfEffects.None;
    }
}

namespace Syncfusion.Maui.Core.Internals
{
    public class ScrollChangedEventArgs : EventArgs
    {
        public ScrollChangedEventArgs(double scrollX, double scrollY)
        {
            ScrollX = scrollX;
            ScrollY = scrollY;
        }

        public double ScrollX { get; }

        public double ScrollY { get; }
    }

    /// <summary>A thin line: vertical (across a row) or horizontal (across a column).</summary>
    public class SeparatorView : SfView
    {
        public SeparatorView(bool isVertical)
        {
            IsVertical = isVertical;
            DrawingOrder = DrawingOrder.BelowContent;
        }

        public bool IsVertical { get; set; }

        public Color Color { get; set; } = Color.FromArgb("#CAC4D0");

        /// <summary>The line's thickness.</summary>
        protected virtual double Thickness => 1;

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
            => IsVertical
                ? new Size(Thickness, double.IsFinite(heightConstraint) ? heightConstraint : 0)
                : new Size(double.IsFinite(widthConstraint) ? widthConstraint : 0, Thickness);

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.FillColor = Color;
            canvas.FillRectangle(dirtyRect);
        }
    }

    /// <summary>Shows its content at its own size, shifted by the scroll offsets.</summary>
    public class SfInteractiveScrollView : SfContentView
    {
        public ScrollOrientation Orientation { get; set; } = ScrollOrientation.Horizontal;

        public double ScrollX { get; protected set; }

        public double ScrollY { get; protected set; }

        public event EventHandler<ScrollChangedEventArgs>? ScrollChanged;

        /// <summary>The size the content takes up; a zooming view takes the zoomed size.</summary>
        protected virtual Size ScrollExtent => Content?.DesiredSize ?? Size.Zero;

        /// <summary>Scrolls to the offsets, kept within the content's extent.</summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            var content = ScrollExtent;
            ScrollX = Math.Clamp(x, 0, Math.Max(0, content.Width - Width));
            ScrollY = Math.Clamp(y, 0, Math.Max(0, content.Height - Height));
            Content?.Arrange(new Rect(-ScrollX, -ScrollY, Content.DesiredSize.Width, Content.DesiredSize.Height));
            ScrollChanged?.Invoke(this, new ScrollChangedEventArgs(ScrollX, ScrollY));
            return Task.CompletedTask;
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            if (Content is null)
                return Size.Zero;
            bool horizontal = Orientation != ScrollOrientation.Vertical;
            bool vertical = Orientation != ScrollOrientation.Horizontal;
            var size = Content.Measure(horizontal ? double.PositiveInfinity : widthConstraint, vertical ? double.PositiveInfinity : heightConstraint);
            return new Size(Math.Min(size.Width, widthConstraint), Math.Min(size.Height, heightConstraint));
        }

        protected override Size ArrangeContent(Rect bounds)
        {
            var size = Content?.DesiredSize ?? Size.Zero;
            Content?.Arrange(new Rect(bounds.X - ScrollX, bounds.Y - ScrollY, Math.Max(size.Width, bounds.Width), Math.Max(size.Height, bounds.Height)));
            return bounds.Size;
        }
    }
}
