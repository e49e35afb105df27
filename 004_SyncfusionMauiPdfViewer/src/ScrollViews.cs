using System.ComponentModel;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>Pans the scroll view with the pointer while panning is allowed, and passes each touch on.</summary>
    internal class PanZoomListener
    {
        internal PanMode PanMode { get; set; } = PanMode.Both;

        internal bool AllowDoubleTapZoom { get; set; } = true;

        internal bool CanPan => PanMode is PanMode.Both or PanMode.Always;

        internal event EventHandler<PointerEventArgs>? OnTouch;

        internal void RaiseTouch(object sender, PointerEventArgs e) => OnTouch?.Invoke(sender, e);
    }

    /// <summary>The surface of a scroll view's content that reports taps.</summary>
    internal class ScrollPresenter
    {
        internal event EventHandler<TapEventArgs>? Tapped;

        internal void RaiseTapped(object sender, TapEventArgs e) => Tapped?.Invoke(sender, e);
    }

    /// <summary>
    /// A scroll view that also zooms its content: the content is laid out at zoom 1 and scaled
    /// from its top left, and the scroll offsets run over the zoomed size. It tells its viewport
    /// manager about every scroll and zoom, and scrolls where the manager asks.
    /// </summary>
    internal class SfInteractiveScrollViewExt : SfInteractiveScrollView, ITouchListener
    {
        private double zoomFactor = 1;
        private double viewportWidth, viewportHeight;
        private Point? pressedAt;
        private Point lastPoint;
        private bool active;

        internal SfInteractiveScrollViewExt()
        {
            Orientation = ScrollOrientation.Both;
            this.AddTouchListener(this);
            SizeChanged += (_, _) => UpdateViewport();
            ScrollChanged += (_, _) => ReportScroll();
        }

        internal PanZoomListener m_panZoomListener { get; } = new();

        internal ScrollPresenter PresentedContent { get; } = new();

        internal ViewportManager? ViewportManager { get; private set; }

        internal double ZoomFactor
        {
            get => zoomFactor;
            private set
            {
                if (zoomFactor == value)
                    return;
                zoomFactor = value;
                OnPropertyChanged();
            }
        }

        internal double MinZoomFactor { get; set; } = 0.25;

        internal double MaxZoomFactor { get; set; } = 4;

        internal double ViewportWidth { get => viewportWidth; private set { if (viewportWidth != value) { viewportWidth = value; OnPropertyChanged(); } } }

        internal double ViewportHeight { get => viewportHeight; private set { if (viewportHeight != value) { viewportHeight = value; OnPropertyChanged(); } } }

        /// <summary>The content's size at zoom 1.</summary>
        internal Size ContentSize { get; private set; }

        /// <summary>The content's size as zoomed, the range the offsets scroll over.</summary>
        internal Size? ExtentSize => ContentSize == Size.Zero ? null : new Size(ContentSize.Width * ZoomFactor, ContentSize.Height * ZoomFactor);

        internal bool IsScrolling { get; set; }

        internal event EventHandler<ZoomEventArgs>? ZoomEnded;

        internal event EventHandler<EventArgs>? ZoomChangingCompleted;

        protected override Size ScrollExtent => ExtentSize ?? Size.Zero;

        internal void AssignViewportManager(ViewportManager? viewportManager)
        {
            if (ViewportManager is not null)
                ViewportManager.ScrollRequested -= OnScrollRequested;
            ViewportManager = viewportManager;
            if (ViewportManager is not null)
                ViewportManager.ScrollRequested += OnScrollRequested;
        }

        private void OnScrollRequested(object? sender, Point offset) => ScrollToAsync(offset.X, offset.Y, false);

        /// <summary>Lets the pointer pan and zoom the view.</summary>
        internal void Activate() => active = true;

        internal void UpdateContentSize(double width, double height)
        {
            ContentSize = new Size(width, height);
            if (Content is not null)
            {
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            InvalidateMeasure();
        }

        internal object GetCoercedZoom(object value) => Math.Clamp((double)value, MinZoomFactor, Math.Max(MinZoomFactor, MaxZoomFactor));

        internal object GetCoercedMinZoom(object value) => Math.Min((double)value, MaxZoomFactor);

        internal object GetCoercedMaxZoom(object value) => Math.Max((double)value, MinZoomFactor);

        /// <summary>Zooms keeping the given point of the zoomed content where it is on the screen.</summary>
        internal void ZoomTo(double zoom, Point origin)
        {
            zoom = (double)GetCoercedZoom(zoom);
            double old = ZoomFactor;
            if (old == zoom)
                return;
            ViewportManager?.OnZoomStarted();
            ZoomFactor = zoom;
            if (Content is not null)
                Content.Scale = zoom;
            if (ViewportManager is not null)
                ViewportManager.ZoomFactor = zoom;
            double ratio = zoom / old;
            ScrollToAsync(origin.X * ratio, origin.Y * ratio, false);
            ZoomEnded?.Invoke(this, new ZoomEventArgs(zoom));
            ViewportManager?.OnZoomEnded();
            ZoomChangingCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateViewport()
        {
            ViewportWidth = Width;
            ViewportHeight = Height;
        }

        protected virtual void ReportScroll() =>
            ViewportManager?.UpdateScrollData(ScrollX, ScrollY, ViewportWidth, ViewportHeight, false, IsScrolling);

        protected override Size ArrangeContent(Rect bounds)
        {
            Content?.Arrange(new Rect(bounds.X - ScrollX, bounds.Y - ScrollY, Math.Max(ContentSize.Width, Content.DesiredSize.Width), Math.Max(ContentSize.Height, Content.DesiredSize.Height)));
            return bounds.Size;
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            Content?.Measure(double.PositiveInfinity, double.PositiveInfinity);
            return new Size(double.IsFinite(widthConstraint) ? widthConstraint : ContentSize.Width, double.IsFinite(heightConstraint) ? heightConstraint : ContentSize.Height);
        }

        /// <summary>A drag pans while panning is allowed; a press and release in one place is a tap on the content.</summary>
        public void OnTouch(PointerEventArgs e)
        {
            m_panZoomListener.RaiseTouch(this, e);
            if (!active)
                return;
            switch (e.Action)
            {
                case PointerActions.Pressed:
                    pressedAt = lastPoint = e.TouchPoint;
                    break;
                case PointerActions.Moved when pressedAt is not null && m_panZoomListener.CanPan && ViewportManager?.IsScrollPaused != true:
                    IsScrolling = true;
                    ScrollToAsync(ScrollX - (e.TouchPoint.X - lastPoint.X), ScrollY - (e.TouchPoint.Y - lastPoint.Y), false);
                    lastPoint = e.TouchPoint;
                    break;
                case PointerActions.Released when pressedAt is { } start:
                    if (!IsScrolling && start.Distance(e.TouchPoint) < 4)
                        PresentedContent.RaiseTapped(this, new TapEventArgs(new Point(e.TouchPoint.X + ScrollX, e.TouchPoint.Y + ScrollY), 1));
                    IsScrolling = false;
                    pressedAt = null;
                    break;
                case PointerActions.Cancelled:
                    IsScrolling = false;
                    pressedAt = null;
                    break;
            }
        }

        internal void Unload()
        {
            ScrollToAsync(0, 0, false);
            ContentSize = Size.Zero;
        }

        internal void Dispose()
        {
            AssignViewportManager(null);
            this.RemoveTouchListener(this);
        }
    }

    /// <summary>One page of the single-page layout, in its own zooming scroll view.</summary>
    internal class SinglePageScrollView : SfInteractiveScrollViewExt
    {
        private ViewportManager? pageViewport;

        internal SinglePageScrollView(double width, double height)
        {
            WidthRequest = width;
            HeightRequest = height;
        }

        internal int PageIndex { get; set; } = -1;

        /// <summary>The page's scrolling goes to the single-page layout's viewport manager as the current page's offsets.</summary>
        internal void AssignSinglePageViewPort(ViewportManager? viewportManager) => pageViewport = viewportManager;

        protected override void ReportScroll()
        {
            if (pageViewport is not null && PageIndex == pageViewport.CurrentPageNumber - 1)
                pageViewport.UpdateScrollData(ScrollX, ScrollY, ViewportWidth, ViewportHeight, false, IsScrolling);
        }
    }

    /// <summary>The grid the document's scroll view sits in, under the toolbars.</summary>
    internal class ScrollableViewContainer : Grid
    {
    }
}
