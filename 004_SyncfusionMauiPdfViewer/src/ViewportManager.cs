using System.ComponentModel;
using System.Diagnostics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Keeps track of what the scroll view shows: the scroll offsets and zoom, which pages are in
    /// view (asking the document view for them), the current page, and each visible page's part in
    /// view. Page bounds are at zoom 1 in the document view; the scroll offsets are zoomed.
    /// </summary>
    internal class ViewportManager : INotifyPropertyChanged
    {
        private double zoomFactor = 1;
        private int currentPageNumber;
        private List<int> visiblePages = [];
        private double lastScrollY;
        private long lastScrollTicks;

        public event PropertyChangedEventHandler? PropertyChanged;
        internal event EventHandler<PagesChangedEventArgs>? PagesRequested;
        internal event EventHandler<EventArgs>? PageContentsRequested;
        internal event EventHandler<EventArgs>? ViewportChanged;
        internal event EventHandler<EventArgs>? ScrollChanged;
        internal event EventHandler<EventArgs>? ZoomStarted;
        internal event EventHandler<EventArgs>? ZoomChanged;
        internal event EventHandler<EventArgs>? ZoomEnded;
        /// <summary>Asks the scroll view to scroll to a zoomed offset.</summary>
        internal event EventHandler<Point>? ScrollRequested;

        internal double ZoomFactor
        {
            get => zoomFactor;
            set
            {
                if (zoomFactor == value)
                    return;
                zoomFactor = value;
                AnnotationConstants.ZoomFactor = value;
                ZoomChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(ZoomFactor));
            }
        }

        internal int PageCount { get; set; }

        internal Dictionary<int, Rect>? PagesBoundsInfo { get; set; }

        internal double PageSizeMultiplier { get; set; } = AnnotationConstants.PageSizeMultiplier;

        internal int CurrentPageNumber
        {
            get => currentPageNumber;
            set
            {
                if (currentPageNumber == value)
                    return;
                currentPageNumber = value;
                OnPropertyChanged(nameof(CurrentPageNumber));
            }
        }

        /// <summary>The first page in view (1-based); a search starts there.</summary>
        internal int StartingPageNumber => visiblePages.Count > 0 ? visiblePages[0] + 1 : CurrentPageNumber;

        internal bool IsSinglePageView { get; set; }

        /// <summary>For each page in view (0-based), the part in view: x across the document, y from the page's top, at zoom 1.</summary>
        internal Dictionary<int, Rect> CurrentViewportInfo { get; } = [];

        internal double ScrollVelocityPixelsPerMs { get; private set; }

        internal double? HorizontalOffset { get; private set; }

        internal double? VerticalOffset { get; private set; }

        internal double ViewportWidth { get; private set; }

        internal double ViewportHeight { get; private set; }

        /// <summary>While paused (an annotation is being dragged, say), scrolling does not move the view.</summary>
        internal bool IsScrollPaused { get; private set; }

        /// <summary>Takes in the scroll view's offsets and size and works out the pages in view.</summary>
        internal void UpdateScrollData(double scrollX, double scrollY, double viewportWidth, double viewportHeight, bool isZooming, bool isScrolling)
        {
            long now = Stopwatch.GetTimestamp();
            double ms = (now - lastScrollTicks) * 1000.0 / Stopwatch.Frequency;
            ScrollVelocityPixelsPerMs = lastScrollTicks == 0 || ms <= 0 ? 0 : Math.Abs(scrollY - lastScrollY) / ms;
            lastScrollTicks = now;
            lastScrollY = scrollY;
            HorizontalOffset = scrollX;
            VerticalOffset = scrollY;
            ViewportWidth = viewportWidth;
            ViewportHeight = viewportHeight;
            UpdateVisiblePages(isZooming);
            ScrollChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateVisiblePages(bool isZooming)
        {
            if (PagesBoundsInfo is null || PagesBoundsInfo.Count == 0 || IsSinglePageView)
                return;
            double zoom = ZoomFactor <= 0 ? 1 : ZoomFactor;
            Rect view = new((HorizontalOffset ?? 0) / zoom, (VerticalOffset ?? 0) / zoom, Math.Max(1, ViewportWidth) / zoom, Math.Max(1, ViewportHeight) / zoom);
            CurrentViewportInfo.Clear();
            List<int> pages = [];
            int mostVisible = -1;
            double mostHeight = 0;
            foreach (var (index, bounds) in PagesBoundsInfo.OrderBy(p => p.Key))
            {
                double top = Math.Max(view.Top, bounds.Top), bottom = Math.Min(view.Bottom, bounds.Bottom);
                if (bottom <= top)
                    continue;
                pages.Add(index);
                CurrentViewportInfo[index] = new Rect(view.X, top - bounds.Top, view.Width, bottom - top);
                if (bottom - top > mostHeight)
                {
                    mostHeight = bottom - top;
                    mostVisible = index;
                }
            }
            if (mostVisible >= 0)
                CurrentPageNumber = mostVisible + 1;
            bool changed = !pages.SequenceEqual(visiblePages);
            visiblePages = pages;
            if (changed && pages.Count > 0)
                PagesRequested?.Invoke(this, new PagesChangedEventArgs(new List<int>(pages)));
            if (!isZooming)
                ViewportChanged?.Invoke(this, EventArgs.Empty);
            if (changed)
                PageContentsRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Sets the current page; in single-page layout the page is then shown (asked for) when rendering is wanted.</summary>
        internal void SetCurrentPageNumber(int pageNumber, bool isRenderRequired)
        {
            if (pageNumber < 1 || (PageCount > 0 && pageNumber > PageCount))
                return;
            CurrentPageNumber = pageNumber;
            if (IsSinglePageView)
            {
                visiblePages = [pageNumber - 1];
                if (isRenderRequired)
                    InvokePageContentsRequest();
            }
        }

        internal void InvokePagesRequest()
        {
            if (visiblePages.Count > 0)
                PagesRequested?.Invoke(this, new PagesChangedEventArgs(new List<int>(visiblePages)));
            else
                UpdateVisiblePages(false);
        }

        internal void InvokePageContentsRequest() => PageContentsRequested?.Invoke(this, EventArgs.Empty);

        internal Dictionary<int, Rect> GetViewPortInfo() => CurrentViewportInfo;

        /// <summary>Pages zoomed past their first rendering get a sharper image of the part in view.</summary>
        internal bool IsViewportRenderingRequired(int pageIndex) => ZoomFactor > 2 && CurrentViewportInfo.ContainsKey(pageIndex);

        /// <summary>Whether a rectangle of a page (in its screen units at zoom 1) lies wholly in view.</summary>
        internal bool IsRectInsideViewport(Rect rect, int pageIndex)
        {
            if (PagesBoundsInfo is null || !PagesBoundsInfo.TryGetValue(pageIndex, out Rect page))
                return false;
            if (IsSinglePageView)
                return pageIndex == CurrentPageNumber - 1;
            double zoom = ZoomFactor <= 0 ? 1 : ZoomFactor;
            Rect view = new((HorizontalOffset ?? 0) / zoom, (VerticalOffset ?? 0) / zoom, ViewportWidth / zoom, ViewportHeight / zoom);
            Rect target = new(page.X + rect.X, page.Y + rect.Y, rect.Width, rect.Height);
            return view.Contains(target.Location) && view.Contains(new Point(target.Right, target.Bottom));
        }

        /// <summary>Scrolls so that a rectangle of a page shows at the top, the middle, or wherever it just comes into view.</summary>
        internal void GoToPageAndBounds(int pageIndex, Rect rect, DisplayPosition position)
        {
            if (PagesBoundsInfo is null || !PagesBoundsInfo.TryGetValue(pageIndex, out Rect page))
                return;
            if (IsSinglePageView)
                SetCurrentPageNumber(pageIndex + 1, true);
            double zoom = ZoomFactor <= 0 ? 1 : ZoomFactor;
            double viewHeight = ViewportHeight / zoom, viewWidth = ViewportWidth / zoom;
            double top = (IsSinglePageView ? 0 : page.Y) + rect.Y, left = page.X + rect.X;
            double y = position switch
            {
                DisplayPosition.Center => top - (viewHeight - rect.Height) / 2,
                DisplayPosition.Start => top - PdfDocumentManager.PageSpacing,
                _ => (VerticalOffset ?? 0) / zoom > top ? top - PdfDocumentManager.PageSpacing : top + rect.Height - viewHeight + PdfDocumentManager.PageSpacing,
            };
            double x = rect.Width < viewWidth ? left - (viewWidth - rect.Width) / 2 : left;
            ScrollRequested?.Invoke(this, new Point(Math.Max(0, x * zoom), Math.Max(0, y * zoom)));
        }

        internal void RequestToPauseScroll() => IsScrollPaused = true;

        internal void RequestToResumeScroll() => IsScrollPaused = false;

        internal void OnZoomStarted() => ZoomStarted?.Invoke(this, EventArgs.Empty);

        internal void OnZoomEnded() => ZoomEnded?.Invoke(this, EventArgs.Empty);

        internal void Unload()
        {
            visiblePages = [];
            CurrentViewportInfo.Clear();
            PagesBoundsInfo = null;
            PageCount = 0;
            HorizontalOffset = VerticalOffset = null;
            CurrentPageNumber = 0;
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
