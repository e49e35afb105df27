/*
 * Displays one PDF page and the layers drawn over it, and turns pointer input on that page into
 * text selection, link taps and annotation events. RenderContent or TryAttachCachedContent puts a
 * full-page image above the busy indicator, which sits at child index 0, and RenderViewportRegion
 * adds a sharper image of the visible region on top when the viewport manager asks for it. Once
 * content is rendered, InitializeAnnotationContainer builds the annotation layer and adds any
 * annotations, form widgets and redaction marks that were queued before it existed. The Assign
 * methods must supply the viewport, document, annotation, redaction and text managers before
 * rendering; most operations quietly do nothing while a manager is missing. Unload and
 * UnloadForCurrentPage reverse the event subscriptions and drop those references.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Compat;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using Syncfusion.Maui.Core.Platform;
using Syncfusion.Pdf;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Page view that acts as its own long-press and gesture listener. Children are layered by
    /// index: busy indicator first, then page images at m_numberOfParts, the viewport image one
    /// slot higher, and later the annotation container, link views, highlight rectangles, selection
    /// bubbles and the context menu.
    /// </summary>
    internal class PdfPageView : SfView, ILongPressGestureListener,IGestureListener
    {
        /// <summary>
        /// Count of full-page images rendered so far, also used as the child index of the newest
        /// one. RenderContent increments it and then inserts at that index, so the first image
        /// lands at index 1 above the busy indicator; RemoveContent walks back down to 1 and resets
        /// it to 0.
        /// </summary>
        int m_numberOfParts = 0;

        /// <summary>
        /// Zoom factor of the full-page image now shown, or -1 when none is shown.
        /// RefreshFullPageContent compares against it to skip a re-render at an unchanged zoom.
        /// </summary>
        double m_currentRenderedZoomfactor = -1;

        /// <summary>
        /// Last viewport region passed to RenderViewportRegion. An equal region makes that method
        /// return early, so resetting this to Rect.Zero is how a new region render is forced.
        /// </summary>
        Rect m_currentViewportBounds;

        /// <summary>
        /// Shared by all asynchronous page requests of this view. RestorePageRenderingCancellation
        /// replaces it once it is cancelled, RemoveContent cancels it, and Unload disposes it and
        /// sets it to null.
        /// </summary>
        CancellationTokenSource m_pageRenderingCancellation;

        /// <summary>
        /// Taken from the document manager in AssignDocumentManager; while it is null, every
        /// content request returns null.
        /// </summary>
        PdfPageContentManager m_pageContentManager;

        ViewportManager m_viewportManager;

        PdfDocumentManager m_documentManager;

        TextInfoManager m_textInfoManager;

        /// <summary>
        /// Created lazily by CreateContextMenuButton and then reused; ShowContextMenu adds it as a
        /// child and ClearContextMenu removes it.
        /// </summary>
        TextSelectionContextMenu TextSelectionContextMenu { get; set; }
                
        BusyIndicator BusyIndicator { get; set; }

        /// <summary>
        /// High-resolution image of the visible region, placed one child slot above the full-page
        /// image. Each RenderViewportRegion replaces it, and RefreshFullPageContent and
        /// RemoveContent remove it.
        /// </summary>
        PdfPageContentView CurrentViewportContent { get; set; }       

        AnnotationsLoader annotationsLoader;

        RedactionManager m_redactionManager;

        /// <summary>
        /// Annotation layer, created once per render cycle by InitializeAnnotationContainer. Until
        /// it exists, annotations, widgets and redaction marks go to the pending lists below.
        /// </summary>
        AnnotationContainerExt annotationContainer;

        List<string> contextMenuItems;

        /// <summary>
        /// Annotations added before the annotation container existed. AddPendingAnnotations adds
        /// them to the container and then empties the list.
        /// </summary>
        List<Annotation> pendingAnnotations = new List<Annotation>();

        /// <summary>
        /// Form widgets added before the annotation container existed; AddPendingFormWidgets moves
        /// them into the container.
        /// </summary>
        List<Widget> pendingFieldWidgets = new List<Widget>();

        /// <summary>
        /// One-based page number. Every call into the content, cache and viewport managers passes
        /// PageNumber - 1.
        /// </summary>
        internal int PageNumber {  get; set; }

        internal bool IsContentRendered {  get; private set; } = false;

        /// <summary>
        /// True when the page is shown through a zoomed viewport region rather than only a
        /// full-page image; set by the render paths and cleared by RefreshFullPageContent and
        /// RemoveContent.
        /// </summary>
        internal bool IsViewportRenderingRequired {  get; private set; } = false;
        /// <summary>
        /// Gets or sets Indicates whether the pdf page is being zoomed.
        /// </summary>
        internal bool IsZoomStarted { get; set; } = false;

        internal bool IsSelectionStartBubblePressed { get; set; }

        internal bool IsSelectionEndBubblePressed { get; set; }

        /// <summary>
        /// Position of the pointer press that started a text selection drag. Null means no drag is
        /// active, and HandlePointerMovedAction then ignores moves.
        /// </summary>
        internal Point? PointerPressedPosition { get; set; }

        /// <summary>
        /// While true, pointer moves do not extend the text selection; HandleTextSelection checks
        /// it.
        /// </summary>
        internal bool IsSinglePageSwipeStarted { get; set; }

        /// <summary>
        /// When set in single page layout, OnTouch clears PointerPressedPosition instead of
        /// starting a selection.
        /// </summary>
        internal bool isDoubleTapInProgress = false;

        internal event EventHandler<EventArgs> ContentRendered;

        ObservableCollection<TextSelectionOptions> selectionOptions = new ObservableCollection<TextSelectionOptions>();

        /// <summary>
        /// Context menu area in unscaled page units. OnTouch ignores touches inside it so that
        /// tapping a menu item does not start a new selection; ClearContextMenu resets it to
        /// Rect.Zero.
        /// </summary>
        Rect contextMenuBounds = new Rect();

        /// <summary>
        /// Menu width divided by the zoom factor, i.e. the page-unit space the scaled menu covers.
        /// SetContextMenuSize and ShowContextMenu set it and FindDistanceFromSelection uses it to
        /// test whether the menu fits.
        /// </summary>
        double contextMenuWidth = 0;

        double contextMenuHeight = 0;

        /// <summary>
        /// Bounds of the whole text selection, fetched from the text info manager in
        /// SetContextMenuSize and used to place the context menu.
        /// </summary>
        internal Rect boundingBox = new Rect();

        /// <summary>
        /// Visible part of this page as reported by the viewport manager, refreshed in
        /// FindDistanceFromSelection; the context menu is kept inside it.
        /// </summary>
        internal Rect viewPortRect = new Rect();

        /// <summary>
        /// Highlight rectangles for the current text selection. Null or empty means none is shown,
        /// and AddSelectionHighlights adds new ones only in that state.
        /// </summary>
        internal List<Rectangle> m_selectionRectangles = null;

        /// <summary>
        /// Highlight rectangles for search matches, indexed the same way as the match list passed
        /// to AddSearchHighlights so ChangeMatchColor can recolor one match.
        /// </summary>
        List<Rectangle> m_searchRectangles = null;

        PdfPageCacheManager m_pdfPageCacheManager;

        /// <summary>
        /// Supplies the start and end selection bubbles. It is set by AddSelectionEnds and its
        /// presence decides whether dragging moves a bubble or extends the selection freely.
        /// </summary>
        SelectionEndHelper SelectionEndHelper = null;

        /// <summary>
        /// Minimum gap, in screen units, between the selection bounds and the context menu; it is
        /// divided by the zoom factor when the menu is placed.
        /// </summary>
        double minGapForSelectionContextMenu = 10;

        Point longPressedPoint = Point.Zero;

        /// <summary>
        /// Set by FindDistanceFromSelection; ShowContextMenu removes the menu again when the
        /// selection box lies outside the visible part of the page.
        /// </summary>
        bool isBoundingBoxIntersectsViewport = false;

        /// <summary>
        /// Redaction marks added before the annotation container existed; AddPendingRedactionMarks
        /// adds them to the container.
        /// </summary>
        List<RedactionMark> pendingRedactionMarks = new List<RedactionMark>();

        /// <summary>
        /// Forces RefreshFullPageContent to render again even when the zoom factor has not changed.
        /// </summary>
        internal bool IsRenderingRequiredAfterApplyingRedaction { get; set; } = false;

        /// <summary>
        /// Rotation of the page. IsGreater uses it to decide reading order, and AddSelectionEnds
        /// passes it to the bubble helper.
        /// </summary>
        internal PdfPageRotateAngle PdfPageRotateAngle
        {
            get; set;
        }
        /// <summary>
        /// Sets up the busy indicator, fixes the flow direction to left-to-right so layout
        /// coordinates stay the same under right-to-left cultures, and registers this view for its
        /// own long-press callbacks.
        /// </summary>
        internal PdfPageView()
        {
            InitializeComponent();
            this.FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
            this.AddGestureListener(this);
        }

        /// <summary>
        /// Adds the busy indicator as the first child. The image-insertion indexes elsewhere assume
        /// that index 0 is taken by it.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Colors.White;

            BusyIndicator = new BusyIndicator();
            this.Children.Add(BusyIndicator);
        }

        /// <summary>
        /// Keeps the redaction manager and, in rectangle mode, starts area drawing. If the
        /// annotation container does not exist yet this call does nothing, but
        /// InitializeAnnotationContainer starts the drawing when it creates the container.
        /// </summary>
        internal void AssignRedactionManager(RedactionManager redactionManager)
        {
            m_redactionManager = redactionManager;
            if (m_redactionManager.RedactionMode == RedactionMode.Rect)
                InitializeAreaSelection();
        }

        /// <summary>
        /// Called when the redaction mode changes; rectangle mode starts area drawing on the
        /// container and any other mode ends it. A sender that is not a RedactionManager is
        /// ignored.
        /// </summary>
        internal void OnRedactionModeChanged(object sender)
        {
            var redactionManager = sender as RedactionManager;
            if (redactionManager != null)
            {
                if (redactionManager.RedactionMode == RedactionMode.Rect)
                {
                    InitializeAreaSelection();
                }
                else
                {
                    EndAreaSelection();
                }
            }
        }

        internal void EndAreaSelection()
        {
            annotationContainer?.EndDrawingAnnotation();
        }

        /// <summary>
        /// Gives the indicator a ZIndex equal to the current child count so it is drawn over the
        /// images and overlays added before it.
        /// </summary>
        internal void StartShowBusy()
        {
            if (BusyIndicator != null)
            {
                BusyIndicator.ZIndex = Children.Count;
                BusyIndicator?.CanShowBusy(true);
            }
        }

        /// <summary>
        /// Detaches a page image only when it is still a child of this view; it also disposes its
        /// image source and clears its handler so the native image can be released.
        /// </summary>
        void RemoveImage(PdfPageContentView image)
        {
            if (image != null && Children.Contains(image))
            {
                Children.Remove(image);
                image.DisposeSource();
                image.Handler = null;
                image = null;
            }
        }

        /// <summary>
        /// Synchronous render path: returns null when no stream comes back, otherwise an image view
        /// placed at the given bounds.
        /// </summary>
        PdfPageContentView GetContentView(Rect bounds, double zoomFactor, bool isViewport = false)
        {
            var pageStream = GetContent(bounds, zoomFactor, isViewport);

            if (pageStream == null)
                return null;

            return CreateContentView(pageStream, bounds);
        }

        /// <summary>
        /// Asynchronous full-page counterpart of GetContentView, used by RenderContent outside the
        /// viewport case.
        /// </summary>
        async Task<PdfPageContentView> GetContentViewAsync(Rect bounds, double zoomFactor)
        {
            var pageStream = await GetContentAsync(bounds, zoomFactor);

            if (pageStream == null)
                return null;

            return CreateContentView(pageStream, bounds);
        }

        /// <summary>
        /// Wraps a rendered stream in a fill-stretched image placed at the given layout bounds and
        /// hidden from accessibility. The source is set through the view's dispatcher, so the
        /// caller may be on any thread.
        /// </summary>
        PdfPageContentView CreateContentView(Stream pageStream, Rect bounds)
        {
            PdfPageContentView image = new PdfPageContentView();
            AutomationProperties.SetIsInAccessibleTree(image, false);
            AbsoluteLayout.SetLayoutBounds(image, bounds);
            image.Aspect = Aspect.Fill;
            DispatcherUtils.Dispatch(this, () => image.SetSource(pageStream));
            return image;
        }

        /// <summary>
        /// Asynchronous variant that can request either a viewport region or the whole page,
        /// depending on isViewport.
        /// </summary>
        async Task<PdfPageContentView> GetContentWithRegionAsync(Rect bounds, double zoomFactor, bool isViewport = false)
        {
            var pageStream = await GetContentRegionAsync(bounds, zoomFactor,isViewport);

            if (pageStream == null)
                return null;

            return CreateContentView(pageStream, bounds);
        }

        /// <summary>
        /// Viewport requests convert bounds to page units by dividing by PageSizeMultiplier and
        /// scale the zoom by the same multiplier unless it is exactly 1. For example, multiplier 2,
        /// zoom 3 and bounds (100, 200, 400, 300) ask for region (50, 100, 200, 150) at factor 6.
        /// Regions under 1 unit wide or tall, or a missing document manager, give a null result.
        /// </summary>
        internal Task<Stream> GetContentRegionAsync(Rect bounds, double zoomFactor, bool isViewport = false)
        {
            if (m_pageContentManager == null)
                return Task.FromResult<Stream>(null);

            // Makes sure a live token exists, because an earlier RemoveContent may have cancelled
            // the shared source.
            RestorePageRenderingCancellation();

            if (isViewport)
            {
                Rect enlargedRegion = bounds;

                if (m_documentManager != null)
                {
                    // The region arrives in view pixels; dividing by the multiplier gives the
                    // page-unit coordinates that GetPageRegionAsync expects.
                    enlargedRegion.X /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Y /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Width /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Height /= m_documentManager.PageSizeMultiplier;

                    var enlargementfactor = zoomFactor;
                    if (zoomFactor != 1)
                        enlargementfactor = zoomFactor * m_documentManager.PageSizeMultiplier;

                    if (enlargedRegion.Width >= 1 && enlargedRegion.Height >= 1)
                    {
                        if (m_pageRenderingCancellation != null)
                            return m_pageContentManager.GetPageRegionAsync(PageNumber - 1, enlargedRegion, enlargementfactor, m_pageRenderingCancellation.Token);
                        else
                            return m_pageContentManager.GetPageRegionAsync(PageNumber - 1, enlargedRegion, enlargementfactor);
                    }
                    else
                    {
                        return Task.FromResult<Stream>(null);
                    }
                }
                else
                {
                    return Task.FromResult<Stream>(null);
                }
            }
            else
            {
                // Full-page requests smaller than 1 unit in either dimension are not rendered and
                // give null.
                if (bounds.Width >= 1 && bounds.Height >= 1)
                {
                    if (m_pageRenderingCancellation != null)
                        return m_pageContentManager.GetPageAsync(PageNumber - 1, bounds.Size, zoomFactor, m_pageRenderingCancellation.Token);
                    else
                        return m_pageContentManager.GetPageAsync(PageNumber - 1, bounds.Size, zoomFactor);
                }
                else
                {
                    return Task.FromResult<Stream>(null);
                }
            }
        }

        /// <summary>
        /// Full-page asynchronous request without the minimum-size check of GetContentRegionAsync.
        /// </summary>
        Task<Stream> GetContentAsync(Rect bounds, double zoomFactor)
        {
            if (m_pageContentManager == null)
                return Task.FromResult<Stream>(null);

            RestorePageRenderingCancellation();

            if (m_pageRenderingCancellation != null)
                return m_pageContentManager.GetPageAsync(PageNumber - 1, bounds.Size, zoomFactor, m_pageRenderingCancellation.Token);
            else
                return m_pageContentManager.GetPageAsync(PageNumber - 1, bounds.Size, zoomFactor);


        }

        /// <summary>
        /// Creates a new token source only when none exists or the current one is cancelled, so
        /// pending requests keep the token they were given.
        /// </summary>
        private void RestorePageRenderingCancellation()
        {
            if (m_pageRenderingCancellation == null || m_pageRenderingCancellation.IsCancellationRequested)
            {
                m_pageRenderingCancellation?.Dispose();
                m_pageRenderingCancellation = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Synchronous render used for the zoom-1 backdrop in RenderContent. Unlike the
        /// asynchronous region path it passes the zoom factor unchanged and uses no cancellation
        /// token.
        /// </summary>
        Stream GetContent(Rect bounds, double zoomFactor, bool isViewport = false)
        {
            if (m_pageContentManager == null)
                return null;

            Stream pageStream;

            if (isViewport)
            {
                Rect enlargedRegion = bounds;
                if (m_documentManager != null)
                {
                    enlargedRegion.X /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Y /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Width /= m_documentManager.PageSizeMultiplier;
                    enlargedRegion.Height /= m_documentManager.PageSizeMultiplier;
                }
                pageStream = m_pageContentManager.GetPageRegion(PageNumber - 1, enlargedRegion, zoomFactor);
            }
            else
                pageStream = m_pageContentManager.GetPage(PageNumber - 1, bounds.Size, zoomFactor);
            return pageStream;
        }

        /// <summary>
        /// Tries to show a cached page image instead of rendering. It returns true when an image is
        /// already at the page-image slot or a cached stream was scheduled for display. A cache
        /// miss starts RenderContent and returns false, and so do zero-sized layout bounds.
        /// </summary>
        internal bool TryAttachCachedContent(PdfPageCacheManager cache, double zoomFactor)
        {
            if (cache == null || m_viewportManager == null)
                return false;

            // A page image already sitting at index m_numberOfParts means the page is displayed,
            // so nothing is added.
            if (m_numberOfParts > 0 && Children.Count > m_numberOfParts && Children[m_numberOfParts] is PdfPageContentView)
                return true;

            if (!cache.TryGetCachedPage(PageNumber - 1, out MemoryStream stream) || stream == null)
            {
                RenderContent();
                return false;
            }

            Rect bounds = AbsoluteLayout.GetLayoutBounds(this);
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return false;

            // Read before dispatching so the viewport decision matches the zoom state at the time
            // of the call.
            bool requiresViewport = m_viewportManager.IsViewportRenderingRequired(PageNumber - 1);

            PdfPageContentView image = new PdfPageContentView();
            AutomationProperties.SetIsInAccessibleTree(image, false);
            AbsoluteLayout.SetLayoutBounds(image, new Rect(Point.Zero, bounds.Size));
            image.Aspect = Aspect.Fill;

            DispatcherUtils.Dispatch(this, () =>
            {
                image.SetSource(stream);
                // Zoom factors below 1 are recorded as 1, the same floor that RenderContent uses.
                // The part count is raised to at least 1 so the image goes directly above the busy
                // indicator.
                m_currentRenderedZoomfactor = Math.Max(1, zoomFactor);
                m_numberOfParts = Math.Max(m_numberOfParts, 1);
                // Inserts at the page-image slot when the child list is long enough and appends
                // otherwise, which avoids an out-of-range insert.
                if (Children.Count >= m_numberOfParts)
                    Children.Insert(m_numberOfParts, image);
                else
                    Children.Add(image);
                BusyIndicator?.CanShowBusy(false);
                if (requiresViewport)
                {
                    IsViewportRenderingRequired = true;
                    RenderViewportRegion();
                }
                IsContentRendered = true;
            });
            // These follow-up steps run here only when IsContentRendered is already true at this
            // point, either from an earlier render or because the dispatched work has already run.
            if (IsContentRendered)
            {
                if(annotationsLoader!=null)
                {
                annotationsLoader.RenderLinkAnnotations(this);
                }
                InitializeAnnotationContainer();
                ContentRendered?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        internal void AssignViewportManager(ViewportManager viewportManager)
        {
            m_viewportManager = viewportManager;
        }

        /// <summary>
        /// Adds the widget to the annotation container when one exists, otherwise queues it for
        /// AddPendingFormWidgets.
        /// </summary>
        internal void AddOrQueueFormWidget(Widget fieldWidget)
        {
            if (annotationContainer != null)
                annotationContainer?.AddFormWidget(fieldWidget);
            else
                pendingFieldWidgets?.Add(fieldWidget);

        }

        /// <summary>
        /// When the container exists, the mark is added only if the container has no view for it
        /// yet, so repeated calls do not create duplicate views. Without a container the mark is
        /// queued.
        /// </summary>
        internal void AddRedactionMark(RedactionMark redactionMark)
        {
            if (annotationContainer != null)
            {
                if(annotationContainer.GetRedactionMarkView(redactionMark) == null)
                {
                    annotationContainer.AddRedactionMark(redactionMark);
                }
            }
            else
                pendingRedactionMarks.Add(redactionMark);
        }

        /// <summary>
        /// Adds the queued marks without checking for duplicates; the later loop in
        /// InitializeAnnotationContainer goes through AddRedactionMark, which does check.
        /// </summary>
        void AddPendingRedactionMarks()
        {
            if (pendingRedactionMarks?.Count > 0)
            {
                foreach (var redactionMark in pendingRedactionMarks)
                    annotationContainer?.AddRedactionMark(redactionMark);

                pendingRedactionMarks.Clear();
            }
        }

        /// <summary>
        /// Text markup annotations (highlight, strikeout, underline, squiggly) come from a text
        /// selection, so adding one also clears the selection, its bubbles and scroll lock.
        /// </summary>
        internal void AddOrQueueAnnotation(Annotation annotation)
        {
            if (annotationContainer != null)
                annotationContainer?.AddAnnotation(annotation);
            else
                pendingAnnotations?.Add(annotation);

            if (annotation is HighlightAnnotation || annotation is StrikeOutAnnotation || annotation is UnderlineAnnotation || annotation is SquigglyAnnotation)
                ClearTextSelectionTraces();
        }

        internal void UpdateInkEraserThickness()
        {
            if (annotationContainer != null)
                annotationContainer?.InkEraserThicknessChanged();
        }

        internal void EraseInkPoints(Annotation annotation, Microsoft.Maui.Graphics.PointF touchPoint, float eraserThickness)
        {
            if(annotationContainer != null)
            {
                annotationContainer?.EraseInk(annotation, touchPoint, eraserThickness);
            }
        }
        /// <summary>
        /// Tracks whether the taps of a polyline or polygon stay on one page. The first tap records
        /// the page and counts as the same page; later taps compare against it. For example, start
        /// on page 3, then a tap on page 4 sets TappedOnSamePage to false.
        /// </summary>
        internal void CheckPolylineOrPolygonTappedOnSamePage(int pageNumber)
        {
            if (annotationsLoader != null)
            {
                if (!annotationsLoader.IsPolylineOrPolygonStarted)
                {
                    annotationsLoader.IsPolylineOrPolygonStarted = true;
                    annotationsLoader.PreviouslyTappedPageNumber = pageNumber;
                    annotationsLoader.TappedOnSamePage = true;
                }
                else
                {
                    annotationsLoader.TappedOnSamePage = annotationsLoader.PreviouslyTappedPageNumber == pageNumber;
                }
            }
        }

        /// <summary>
        /// Returns the polyline and polygon tracking to its initial state: not started, no recorded
        /// page (0) and not on the same page.
        /// </summary>
        internal void ResetPolylineAndPolygonStatus()
        {
            if (annotationsLoader != null)
            {
                annotationsLoader.IsPolylineOrPolygonStarted = false;
                annotationsLoader.TappedOnSamePage = false;
                annotationsLoader.PreviouslyTappedPageNumber = 0;
            }
        }

        internal bool GetPolylineOrPolygonTappedStatus()
        {
            if (annotationsLoader != null)
                return annotationsLoader.TappedOnSamePage;

            return false;
        }

        internal void RemoveRedactionMark(RedactionMark redactionMark)
        {
            annotationContainer?.RemoveRedactionMark(redactionMark);
        }

        /// <summary>
        /// Removes the annotation from the container and also from the pending queue, so a page
        /// that has not rendered yet will not add it later.
        /// </summary>
        internal void RemoveAnnotation(Annotation annotation)
        {
            annotationContainer?.RemoveAnnotation(annotation);
            pendingAnnotations?.Remove(annotation);
        }

        internal void RemoveFormWidget(Widget formWidget)
        {
            annotationContainer?.RemoveFormWidget(formWidget);
        }

        /// <summary>
        /// When there is no container, the selection is still reported to the loader so that
        /// listeners receive the selected event.
        /// </summary>
        internal void SelectAnnotation(Annotation annotation)
        {
            annotationContainer?.SelectAnnotation(annotation);

            if (annotationContainer == null)
            {
                var eventArgs = new AnnotationEventArgs(annotation);
                annotationsLoader?.OnAnnotationSelected(eventArgs);
            }

        }

        internal void DeselectAnnotation(Annotation annotation)
        {
            annotationContainer?.DeselectAnnotation(annotation);
        }

        internal void DeselectRedactionMark(RedactionMark redactionMark)
        {
            annotationContainer?.DeselectRedactionMark(redactionMark);
        }

        internal void CloseAllComboBoxListView()
        {
            annotationContainer?.CloseAllComboBoxListView();
        }

        internal void UnfocusFormFields()
        {
            annotationContainer?.UnfocusFormFields();
        }

        /// <summary>
        /// Null is ignored. The PropertyChanged subscription made here is undone in Unload and
        /// UnloadForCurrentPage.
        /// </summary>
        internal void AssignAnnotationsLoader(AnnotationsLoader annotationsLoader)
        {
            if (annotationsLoader != null)
            {
                this.annotationsLoader = annotationsLoader;
                this.annotationsLoader.PropertyChanged += AnnotationsLoader_PropertyChanged;
            }
        }

        /// <summary>
        /// Forwards only AnnotationMode and PageLayoutMode changes, and only while a container
        /// exists; a container created later reads the current mode in
        /// InitializeAnnotationContainer.
        /// </summary>
        private void AnnotationsLoader_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (annotationsLoader!= null && annotationContainer != null)
            {
                if (e.PropertyName == "AnnotationMode")
                {
                    annotationContainer.SetAnnotationMode(annotationsLoader.AnnotationMode);
                }
                else if (e.PropertyName == "PageLayoutMode")
                {
                    annotationContainer.PageLayoutMode = annotationsLoader.PageLayoutMode;
                }
            }
        }

        internal bool IsSearchInProgress()
        {
            if(m_documentManager != null && m_documentManager.annotationsLoader != null)
                return m_documentManager.annotationsLoader.IsSearchStarted;
            return false;
        }

        /// <summary>
        /// Writes the given value directly into the loader's IsSearchStarted flag, which
        /// IsSearchInProgress reads.
        /// </summary>
        internal void RestrictSearchProcess(bool stopSearchProgress)
        {
            if(m_documentManager != null && m_documentManager.annotationsLoader != null)
                m_documentManager.annotationsLoader.IsSearchStarted = stopSearchProgress;
        }

        internal void AssignTextInfoManager(TextInfoManager textInfoManager)
        {
            m_textInfoManager = textInfoManager;
        }

        internal void AssignPdfPageCacheManager(PdfPageCacheManager pdfPageCacheManager)
        {
            if (pdfPageCacheManager != null)
                m_pdfPageCacheManager = pdfPageCacheManager;
        }

        /// <summary>
        /// Null is ignored; otherwise the page content manager is taken from the document manager,
        /// so render requests start working only after this call.
        /// </summary>
        internal void AssignDocumentManager(PdfDocumentManager documentManager)
        {
            if (documentManager != null)
            {
                m_documentManager = documentManager;
                m_pageContentManager = documentManager.PageContentManager;
            }
        }

        /// <summary>
        /// Renders the page and then creates overlays. When the viewport manager wants a region
        /// render, it starts the region render and adds a zoom-1 full-page image synchronously as
        /// the base layer. Otherwise it renders asynchronously at the current zoom, at least 1.
        /// Both paths then mark content rendered, add link views and the annotation container,
        /// raise ContentRendered and load the page text.
        /// </summary>
        internal async void RenderContent()
        {
            if (m_viewportManager == null) return;

            Rect controlBounds = AbsoluteLayout.GetLayoutBounds(this);

            // Zoomed case: the sharp region comes from RenderViewportRegion, so the full page only
            // needs zoom 1 underneath it.
            if (m_viewportManager.IsViewportRenderingRequired(PageNumber - 1))
            {
                IsViewportRenderingRequired = true;
                RenderViewportRegion();
                BusyIndicator?.CanShowBusy(false);
                double requiredZoomFactor;
                requiredZoomFactor = 1;
                var image = GetContentView(new Rect(Point.Zero, controlBounds.Size), requiredZoomFactor);
                if (image != null)
                {
                    m_currentRenderedZoomfactor = requiredZoomFactor;
                    m_numberOfParts++;
                    Children.Insert(m_numberOfParts, image);
                }
            }
            else
            {
                if (m_viewportManager == null) return;
                double requiredZoomFactor = m_viewportManager.ZoomFactor;
                requiredZoomFactor = Math.Max(1, requiredZoomFactor);
                var image = await GetContentViewAsync(new Rect(Point.Zero, controlBounds.Size), requiredZoomFactor);

                if (image != null)
                {
                    m_currentRenderedZoomfactor = requiredZoomFactor;
                    m_numberOfParts++;
                    // After the await the children may have been removed by RemoveContent; when
                    // the slot no longer exists, the image's source is disposed instead of
                    // inserting it out of range.
                    if (Children.Count >= m_numberOfParts)
                        Children.Insert(m_numberOfParts, image);
                    else
                        image.DisposeSource();
                }
                BusyIndicator?.CanShowBusy(false);
            }
            IsContentRendered = true;
            if (annotationsLoader != null)
            {
                annotationsLoader.RenderLinkAnnotations(this);
            }
            InitializeAnnotationContainer();
            ContentRendered?.Invoke(this, EventArgs.Empty);

            SetTextInfoManager();
        }

        /// <summary>
        /// Runs only once per container and needs the annotations loader, its settings and the
        /// redaction manager. It subscribes to zoom and container events and adds the container
        /// after the image children so it draws above them. It sets the annotation mode, adds
        /// queued widgets, annotations and redaction marks, starts rectangle redaction drawing if
        /// active, and finally adds every redaction mark of this page from the manager.
        /// </summary>
        private void InitializeAnnotationContainer()
        {
            if (annotationContainer == null && annotationsLoader != null && annotationsLoader.Settings != null && m_redactionManager != null)
            {
                annotationContainer = new AnnotationContainerExt(PageNumber, annotationsLoader.Settings);
                annotationContainer.RedactionSettings = m_redactionManager.RedactionSettings;
                if (m_viewportManager != null)
                {
                    annotationContainer.AssignViewportManager(m_viewportManager);
                    m_viewportManager.ZoomStarted += OnZoomStarted;
                    m_viewportManager.ZoomEnded += OnZoomEnded;
                    m_viewportManager.ZoomChanged += OnZoomChanged;
                }
                annotationContainer.RedactionMarkAdded += AnnotationContainer_RedactionMarkAdded;
                annotationContainer.RedactionMarkRemoved += AnnotationContainer_RedactionMarkRemoved;
                annotationContainer.AnnotationViewAdded += AnnotationContainer_AnnotationAdded;
                annotationContainer.AnnotationViewSelected += AnnotationContainer_AnnotationSelected;
                annotationContainer.AnnotationViewDeselected += AnnotationContainer_AnnotationDeselected;
                annotationContainer.AnnotationViewEdited += AnnotationContainer_AnnotationEdited;
                annotationContainer.InkErased += AnnotationContainer_InkErased;
                annotationContainer.AnnotationDragBegan += AnnotationContainer_AnnotationDragBegan;
                annotationContainer.AnnotationDragEnded += AnnotationContainer_AnnotationDragEnded;
                annotationContainer.Tapped += AnnotationContainer_Tapped;
                annotationContainer.Touched += AnnotationContainer_Touched;
                annotationContainer.OnTapToAddSignature += AnnotationContainer_OnTapToAddSignature;
                annotationContainer.TextFormFieldTapped += AnnotationContainer_TextFormFieldTapped;
                Children.Add(annotationContainer);

                // In ink mode, the first unconfirmed ink stroke of this page, if any, is given to
                // the container so that drawing can continue on it.
                if (annotationsLoader.AnnotationMode != AnnotationMode.Ink)
                    annotationContainer.SetAnnotationMode(annotationsLoader.AnnotationMode);
                else
                {
                    var unconfirmedInk = annotationsLoader.UnconfirmedInks?.Where(ink => ink.PageNumber == PageNumber)?.FirstOrDefault();
                    annotationContainer.SetAnnotationMode(annotationsLoader.AnnotationMode, unconfirmedInk);
                }
                AddPendingFormWidgets();

                AddPendingAnnotations();

                AddPendingRedactionMarks();

                if(m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.Rect)
                {
                    annotationContainer?.StartDrawingRedaction();
                }

                if(m_redactionManager != null && m_redactionManager.RedactionMarks != null)
                {
                    foreach(var redaction in m_redactionManager.RedactionMarks)
                    {
                        if(redaction.PageNumber == PageNumber)
                        {
                            // Goes through AddRedactionMark, which skips marks the pending queue
                            // has already added.
                            AddRedactionMark(redaction);
                        }
                    }
                }
            }
        }

        private void AnnotationContainer_RedactionMarkRemoved(object sender, RedactionEventArgs e)
        {
            if (e.RedactionMark == null || m_redactionManager == null)
                return;

            m_redactionManager.OnRedactionMarkRemoved(e);
        }

        private void AnnotationContainer_RedactionMarkAdded(object sender, RedactionEventArgs e)
        {
            if (e.RedactionMark == null || m_redactionManager == null)
                return;

            m_redactionManager.OnRedactionMarkAdded(e);
        }

        private void AnnotationContainer_TextFormFieldTapped(object sender, TapEventArgs e)
        {
            annotationsLoader?.OnTextFormFieldTapped(this, e);
        }

        /// <summary>
        /// Adds queued form widgets to the container and empties the queue so they are not added
        /// twice.
        /// </summary>
        private void AddPendingFormWidgets()
        {
            if (pendingFieldWidgets?.Count > 0)
            {
                foreach (var annotation in pendingFieldWidgets)
                {
                    annotationContainer?.AddFormWidget(annotation);
                }
                pendingFieldWidgets.Clear();
            }
        }

        private void AddPendingAnnotations()
        {
            if (pendingAnnotations?.Count > 0)
            {
                foreach (var annotation in pendingAnnotations)
                {
                    annotationContainer?.AddAnnotation(annotation);
                }
                pendingAnnotations.Clear();
            }
        }

        /// <summary>
        /// Converts the tap from view pixels to PDF page units by dividing by zoom times the page
        /// size multiplier. For example, a tap at (300, 450) with zoom 1.5 and multiplier 2 becomes
        /// (100, 150). Default constants are used when the managers are missing.
        /// </summary>
        private void AnnotationContainer_OnTapToAddSignature(object sender, TapEventArgs e)
        {
            var tapPoint = e.TapPoint;
            var pageSizeMultiplier = m_documentManager != null ? m_documentManager.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;
            var zoomFactor = m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
            var scaledX = (float)(tapPoint.X / (zoomFactor * pageSizeMultiplier));
            var scaledY = (float)(tapPoint.Y / (zoomFactor * pageSizeMultiplier));
            var scaledPoint = new Syncfusion.Drawing.PointF(scaledX, scaledY);
            annotationsLoader?.OnTapToAddSignature(PageNumber, scaledPoint, zoomFactor);
        }

        internal void InvokeContentRendered()
        {
            ContentRendered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts text extraction for this page and listens for selection changes, but only when
        /// text selection is enabled.
        /// </summary>
        internal void SetTextInfoManager()
        {
            if (m_textInfoManager?.EnableTextSelection != true)
                return;
            m_textInfoManager.StoreTextAsync(PageNumber);
            m_textInfoManager.SelectionInfoChanged += OnTextSelectionInfoChanged;
        }

        private void AnnotationContainer_Touched(object sender, PointerEventArgs e)
        {
            OnTouch(e);
        }

        private void AnnotationContainer_Tapped(object sender, TapEventArgs e)
        {
            OnTap(e);
        }

        /// <summary>
        /// Reports the tap to the loader, then, only when neither annotation nor redaction mode is
        /// active, looks for link views under the point. The last matching child, which is the
        /// topmost, is treated as tapped; true is returned only when a link was handled.
        /// </summary>
        internal bool OnTapped(TapEventArgs e)
        {
            annotationsLoader?.OnPageTapped(this);

            if (annotationsLoader != null && annotationsLoader.AnnotationMode == AnnotationMode.None && m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.None )
            {
                var scaledPoint = e.TapPoint;

                var linkViews = Children.Where(child => child is LinkView view && view.Bounds.Contains(scaledPoint));
                var views = new List<LinkView>();
                foreach (var link in linkViews)
                {
                    if (link is LinkView linkview)
                        views.Add(linkview);
                }

                if (views != null && views.Count() > 0)
                {
                    var linkView = views.LastOrDefault();
                    if (linkView != null)
                    {
                        annotationsLoader.OnLinkTapped(linkView);
                        return true;
                    }
                }
            }

            return false;
        }

        internal void AreaRedactionCompleted()
        {
            m_viewportManager?.RequestToResumeScroll();
        }

        internal void OnFormFieldTapped(Widget fieldItem)
        {
            annotationsLoader?.OnFormFieldTapped(fieldItem);
        }

        /// <summary>
        /// For an annotation view that is not hidden, clears the selection flag, removes focus from
        /// sticky notes and notifies the loader. A redaction mark view is reported to the redaction
        /// manager instead.
        /// </summary>
        private void AnnotationContainer_AnnotationDeselected(object sender, AnnotationViewEventArgs e)
        {
            if (e != null && e.AnnotationView is IAnnotationView annotationView && !annotationView.Annotation.Hidden)
            {
                annotationView.Annotation.IsSelected = false;
                if (annotationView.Annotation is StickyNoteAnnotation stickyNote)
                    stickyNote.Unfocus();
                var eventArgs = new AnnotationEventArgs(annotationView.Annotation);
                annotationsLoader?.OnAnnotationDeselected(eventArgs);
            }
            else if(e != null && e.AnnotationView is RedactionMarkView redactionMarkView)
            {
                var eventArgs = new RedactionEventArgs(redactionMarkView.RedactionMark);
                m_redactionManager?.OnRedactionMarkDeselected(eventArgs);
            }
        }

        /// <summary>
        /// e.NewValue is read in parallel with ErasedInkViews by position; index advances for every
        /// view, including non-ink ones, so the two lists stay aligned.
        /// </summary>
        private void AnnotationContainer_InkErased(object sender, InkErasedEventArgs e)
        {
            int index = 0;
            foreach (var annotView in e.ErasedInkViews)
            {
                if ((annotView as IAnnotationView)?.Annotation is InkAnnotation inkAnnotation)
                {
                    inkAnnotation.PointsCollection = e.NewValue[index];
                }
                index++;
            }
            annotationsLoader?.OnInkErased(e);
        }

        /// <summary>
        /// Converts edited view bounds to PDF page units. The border margin is added on each side
        /// and everything is divided by the page size multiplier. Except for stamps and sticky
        /// notes, the new size is also divided by the zoom when zoom is at least 1. For example,
        /// margin 0, multiplier 2, zoom 2 and new bounds (40, 60, 200, 100) give (20, 30, 50, 25).
        /// </summary>
        private void AnnotationContainer_AnnotationEdited(object sender, AnnotationViewEditedEventArgs e)
        {
            if (m_documentManager == null)
                return;
            var pageSizeMultiplier = (float)m_documentManager.PageSizeMultiplier;
            var zoomFactor = m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
            if (e.AnnotationView is IAnnotationView annotationView)
            {
                Rect oldBounds = (Rect)e.OldValue;
                Rect newBounds = (Rect)e.NewValue;
                double margin = CalculateTotalMargin(annotationView, pageSizeMultiplier);

                double x1 = (oldBounds.X - margin) / pageSizeMultiplier;
                double y1 = (oldBounds.Y - margin) / pageSizeMultiplier;
                double width1 = (oldBounds.Width + margin * 2) / pageSizeMultiplier;
                double height1 = (oldBounds.Height + margin * 2) / pageSizeMultiplier;
                oldBounds = new Rect(x1, y1, width1, height1);

                double x2 = (newBounds.X - margin) / pageSizeMultiplier;
                double y2 = (newBounds.Y - margin) / pageSizeMultiplier;
                double width2, height2;
                // Positions are not divided by the zoom, only sizes, and only for annotation types
                // other than stamps and sticky notes.
                if ((zoomFactor>=1) && (!(annotationView.Annotation is StampAnnotation) && !(annotationView.Annotation is StickyNoteAnnotation)))
                {
                    width2 = (newBounds.Width / zoomFactor + margin * 2) / pageSizeMultiplier;
                    height2 = (newBounds.Height / zoomFactor + margin * 2) / pageSizeMultiplier;
                }
                else
                {
                    width2 = (newBounds.Width + margin * 2) / pageSizeMultiplier;
                    height2 = (newBounds.Height + margin * 2) / pageSizeMultiplier;
                }
                newBounds = new Rect(x2, y2, width2, height2);

                UpdateAnnotationBounds(annotationView, oldBounds, newBounds, pageSizeMultiplier);
            }
        }

        internal void InitializeAreaSelection()
        {
            annotationContainer?.StartDrawingRedaction();
        }

        /// <summary>
        /// Half the border width scaled by the factor, minus the fixed selection border margin. For
        /// example, border 4 and factor 2 give 4 minus that margin. Annotations other than shapes
        /// and inks count as having border 0.
        /// </summary>
        private double CalculateTotalMargin(IAnnotationView annotationView, float factor)
        {
            int margin = AnnotationConstants.SelectionBorderMargin;
            double borderWidth = 0;

            if (annotationView.Annotation is ShapeAnnotation shapeAnnotation)
                borderWidth = shapeAnnotation.BorderWidth;
            else if (annotationView.Annotation is InkAnnotation inkAnnotation)
                borderWidth = inkAnnotation.BorderWidth;
            return ((borderWidth / 2) * factor) - margin;
        }

        /// <summary>
        /// Lines store end points rather than bounds, so a resized line takes its points from the
        /// view, divided by the factor. Polylines and polygons also take their points from the
        /// view. Anything else, including a line whose size did not change, gets the converted
        /// bounds.
        /// </summary>
        private void UpdateAnnotationBounds(IAnnotationView annotationView, Rect oldBounds, Rect newBounds, float factor)
        {
            if (annotationView.Annotation is LineAnnotation && annotationView is Syncfusion.Maui.Core.Annotations.ShapeDrawableView shapeDrawableView1 &&
                (oldBounds.Width != newBounds.Width || oldBounds.Height != newBounds.Height))
            {
                float[] points = new float[] {
                        shapeDrawableView1.LinePoints[0] / factor, shapeDrawableView1.LinePoints[1] / factor,
                        shapeDrawableView1.LinePoints[2] / factor, shapeDrawableView1.LinePoints[3] / factor
                    };
                (annotationView.Annotation as LineAnnotation).Points = points;
            }
            else if (annotationView is Syncfusion.Maui.Core.Annotations.ShapeDrawableView shapeDrawableView2 && (annotationView.Annotation is PolylineAnnotation || annotationView.Annotation is PolygonAnnotation))
            {
                UpdatePolylineOrPolygonAnnotationBounds(annotationView, shapeDrawableView2, factor);
            }
            else
            {
                UpdateOtherAnnotationBounds(annotationView, newBounds);
            }
        }

        /// <summary>
        /// Divides each view-space vertex by the factor; a null point list on the view gives an
        /// empty list.
        /// </summary>
        private void UpdatePolylineOrPolygonAnnotationBounds(IAnnotationView annotationView, Syncfusion.Maui.Core.Annotations.ShapeDrawableView shapeDrawableView, float factor)
        {
            var points = new List<Microsoft.Maui.Graphics.PointF>();
            if (shapeDrawableView.PolylinePoints != null)
            {
                for (var i = 0; i < shapeDrawableView.PolylinePoints.Count; i++)
                {
                    points.Add(new Microsoft.Maui.Graphics.PointF(shapeDrawableView.PolylinePoints[i].X / factor,
                        shapeDrawableView.PolylinePoints[i].Y / factor));
                }
            }

            if (annotationView.Annotation is PolylineAnnotation polyline)
                polyline.Points = points;
            else if (annotationView.Annotation is PolygonAnnotation polygon)
                polygon.Points = points;
        }

        /// <summary>
        /// Type checks run in this order and the first match wins; annotation types not listed keep
        /// their bounds.
        /// </summary>
        private void UpdateOtherAnnotationBounds(IAnnotationView annotationView, Rect newBounds)
        {
            if (annotationView.Annotation is InkAnnotation inkAnnotation)
                inkAnnotation.Bounds = newBounds;
            else if (annotationView.Annotation is ShapeAnnotation shapeAnnotation)
                shapeAnnotation.Bounds = newBounds;
            else if (annotationView.Annotation is StampAnnotation stampAnnotation)
                stampAnnotation.Bounds = newBounds;
            else if (annotationView.Annotation is StickyNoteAnnotation stickyNoteAnnotation)
                stickyNoteAnnotation.Bounds = newBounds;
            else if (annotationView.Annotation is FreeTextAnnotation freeTextAnnotation)
                freeTextAnnotation.Bounds = newBounds;
        }

        /// <summary>
        /// Sets IsSelected and notifies the loader for visible annotations; redaction mark views go
        /// to the redaction manager.
        /// </summary>
        private void AnnotationContainer_AnnotationSelected(object sender, AnnotationViewEventArgs e)
        {
            if (e.AnnotationView is IAnnotationView annotationView && annotationView.Annotation != null && !annotationView.Annotation.Hidden)
            {
                var eventArgs = new AnnotationEventArgs(annotationView.Annotation);
                annotationView.Annotation.IsSelected = true;
                annotationsLoader?.OnAnnotationSelected(eventArgs);
            }
            else if(e.AnnotationView is RedactionMarkView redactionMarkView && redactionMarkView.RedactionMark != null)
            {
                var eventArgs = new RedactionEventArgs(redactionMarkView.RedactionMark);
                m_redactionManager?.OnRedactionMarkSelected(eventArgs);
            }
        }

        /// <summary>
        /// Re-enables panning for the same pointer device and clears the drawing flag that was set
        /// when the drag began.
        /// </summary>
        private void AnnotationContainer_AnnotationDragEnded(object sender, PointerEventArgs e)
        {
            annotationsLoader?.RequestPanModeChange(true, e.PointerDeviceType);
            if (annotationContainer != null)
            {
                annotationContainer.IsDrawingInProgress = false;
            }
        }

        /// <summary>
        /// A drag in ink mode first ends the ink session of this page. Panning is turned off during
        /// the drag so the gesture moves the annotation and not the page.
        /// </summary>
        private void AnnotationContainer_AnnotationDragBegan(object sender, PointerEventArgs e)
        {
            if (annotationsLoader != null)
            {
                if (annotationsLoader.AnnotationMode == AnnotationMode.Ink)
                    annotationsLoader.EndInkSession(PageNumber);
                annotationsLoader.RequestPanModeChange(false, e.PointerDeviceType);
            }
            if (annotationContainer != null)
            {
                annotationContainer.IsDrawingInProgress = true;
            }
        }

        /// <summary>
        /// Without a container there is no view to update, so the annotation's dirty mark is
        /// cleared directly.
        /// </summary>
        internal void UpdateAnnotationView(Annotation annotation, string propertyToUpdate)
        {
            annotationContainer?.UpdateAnnotationView(annotation, propertyToUpdate);
            if (annotationContainer == null)
            {
                annotation?.SetMarkAnnotationViewDirty(false);
            }
        }

        internal void ResetInkCanvas()
        {
            annotationContainer?.ResetInkCanvas();
        }

        internal void ClearUnConfirmedInk()
        {
            annotationContainer?.ClearUnConfirmedInk();
        }

        /// <summary>
        /// Stamps the page number on newly drawn annotations before the loader receives them.
        /// </summary>
        private void AnnotationContainer_AnnotationAdded(object sender, AnnotationViewEventArgs e)
        {
            if (e.AnnotationView is IAnnotationView annotationView)
            {
                annotationView.Annotation.PageNumber = PageNumber;
                annotationsLoader?.OnAnnotationAdded(annotationView.Annotation);
            }
        }

        /// <summary>
        /// Chooses between a viewport refresh and a full-page refresh, using the viewport manager's
        /// current decision for this page.
        /// </summary>
        internal void RefreshContent()
        {
            if (m_viewportManager == null)
                return;

            if(m_viewportManager.IsViewportRenderingRequired(PageNumber - 1))
            {
                RefreshViewportContent();
            }
            else
            {
                // When the page is not in the zoom context, refresh full page content
                RefreshFullPageContent();
            }
        }
        
        /// <summary>
        /// Clears the cached text of the page and extracts it again, for example after the page
        /// content has changed.
        /// </summary>
        internal void ReloadText(int pageNumber)
        {
            if (m_textInfoManager == null)
                return;

            m_textInfoManager.ClearTextCache(pageNumber);
            m_textInfoManager.StoreTextAsync(pageNumber);
        }

        /// <summary>
        /// Rebuilds the link views by removing the current ones and rendering them again from the
        /// loader.
        /// </summary>
        internal void RefreshLinkViews()
        {
            if (annotationsLoader != null)
            {
                RemoveLinkAnnotations();
                annotationsLoader.RenderLinkAnnotations(this);
            }
        }

        /// <summary>
        /// Does not render by itself. It clears the remembered region so the next
        /// RenderViewportRegion call is not skipped as a repeat, and marks viewport rendering as
        /// required.
        /// </summary>
        private void RefreshViewportContent()
        {
            if (!m_currentViewportBounds.IsEmpty)
                m_currentViewportBounds = Rect.Zero;

            IsViewportRenderingRequired = true;
        }

        /// <summary>
        /// Drops any viewport image and, unless the zoom (floored at 1) equals the rendered one and
        /// no redaction re-render is requested, renders the page synchronously. The new stream is
        /// swapped into the existing image at the page-image slot; without such an image nothing is
        /// shown.
        /// </summary>
        private void RefreshFullPageContent()
        {
            if (m_pageContentManager == null || m_viewportManager == null)
                return;

            IsViewportRenderingRequired = false;

            DispatcherUtils.Dispatch(this, () => RemoveImage(CurrentViewportContent));
            double requiredZoomFactor = Math.Max(1, m_viewportManager.ZoomFactor);

            if (!IsRenderingRequiredAfterApplyingRedaction && requiredZoomFactor == m_currentRenderedZoomfactor)
                return;

            Rect controlBounds = AbsoluteLayout.GetLayoutBounds(this);
            var pageStream = m_pageContentManager.GetPage(PageNumber - 1, controlBounds.Size, requiredZoomFactor);

            if (pageStream != null && Children.Count > m_numberOfParts && Children[m_numberOfParts] is PdfPageContentView image)
            {
                m_currentRenderedZoomfactor = requiredZoomFactor;
                AbsoluteLayout.SetLayoutBounds(image, new Rect(Point.Zero, controlBounds.Size));
                DispatcherUtils.Dispatch(this, () => image.SetSource(pageStream));
            }
        }

        /// <summary>
        /// Renders the visible region of this page, returning early when the viewport manager has
        /// no entry for it or the region has not changed. The new image replaces the previous
        /// viewport image one slot above the page image.
        /// </summary>
        internal async void RenderViewportRegion()
        {
            if (!(m_viewportManager != null && m_viewportManager.CurrentViewportInfo != null) || !m_viewportManager.CurrentViewportInfo.ContainsKey(PageNumber - 1))
                return;
            var viewportRegion = m_viewportManager.CurrentViewportInfo[PageNumber - 1];
            if (m_currentViewportBounds != viewportRegion)
                m_currentViewportBounds = viewportRegion;
            else
                return;

            // Narrower pages are centered within the widest page width, so the region is shifted
            // left by half the difference. For example, max width 800 and page width 600 give 100,
            // moving region X from 250 to 150.
            double xToReduce = 0;
            if (m_documentManager != null && m_viewportManager.PagesBoundsInfo != null && m_viewportManager.PagesBoundsInfo.ContainsKey(PageNumber - 1))
                xToReduce = (m_documentManager.MaxPageWidth - m_viewportManager.PagesBoundsInfo[PageNumber - 1].Width) / 2;

            viewportRegion.X = viewportRegion.X - xToReduce;
            var image = await GetContentWithRegionAsync(viewportRegion, m_viewportManager.ZoomFactor, true);
            var contentView = image;
            DispatcherUtils.Dispatch(this, () =>
            {
                RemoveImage(CurrentViewportContent);
                // Inserts only when the target index fits in the current child list, which can
                // shrink while the render is awaited.
                if (contentView != null && m_numberOfParts + 1 >= 0 && m_numberOfParts + 1 <= Children.Count)
                    Children.Insert(m_numberOfParts + 1, contentView);
                CurrentViewportContent = contentView;
            });
        }

        /// <summary>
        /// Drops the container reference without removing it from the children or unsubscribing its
        /// events.
        /// </summary>
        internal void ClearAnnotationContainerInstance()
        {
            if (annotationContainer != null)
                annotationContainer = null;
        }

        /// <summary>
        /// Empties the container on the dispatcher but keeps the container itself. Stamp views
        /// release their children and text box widgets are disposed before the list is cleared.
        /// </summary>
        internal void ClearAnnotationContainer()
        {
            if (annotationContainer != null && Children.Contains(annotationContainer))
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    if (annotationContainer.Children.Count > 0)
                    {
                        for (int i = 0; i < annotationContainer.Children.Count; i++)
                        {
                            var child = annotationContainer.Children[i];
                            if (child is StampAnnotationView stampAnnotationView)
                            {
                                stampAnnotationView.RemoveChildren();
                            }
                            else if (child is TextBoxWidgetView textBoxWidget)
                            {
                                textBoxWidget.Dispose();
                            }
                        }
                        annotationContainer.Children.Clear();
                    }
                });
            }
        }

        /// <summary>
        /// Removes rendered images, the viewport image, the annotation container, link views and
        /// selection bubbles, and cancels pending renders. The busy indicator at index 0 is kept,
        /// and later renders start again from part count 0 and a cleared viewport region.
        /// </summary>
        internal void RemoveContent()
        {
            IsViewportRenderingRequired = false;
            m_currentViewportBounds = Rect.Zero;
            if (Children.Count > m_numberOfParts)
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    // Walks from the page-image slot down to 1, so index 0, the busy indicator, is
                    // never touched.
                    for (int i = m_numberOfParts; i >= 1; i--)
                    {
                        if (Children[i] is PdfPageContentView image)
                        {
                            RemoveImage(image);
                        }
                    }
                    m_currentRenderedZoomfactor = -1;
                });
                m_numberOfParts = 0;
            }

            // Cancels in-flight renders; RestorePageRenderingCancellation gives later requests a
            // new token.
            m_pageRenderingCancellation?.Cancel();
            DispatcherUtils.Dispatch(this, () =>
            {
                RemoveImage(CurrentViewportContent);
                if (annotationContainer != null && Children.Contains(annotationContainer))
                {
                    ClearAnnotationContainer();
                    Children.Remove(annotationContainer);
                }
            });
            RemoveLinkAnnotations();
            RemoveSelectionEnds();
        }

        /// <summary>
        /// Removes link views on the dispatcher, going backwards so removals do not shift indexes
        /// that are still to be visited, and stops before index 0.
        /// </summary>
        private void RemoveLinkAnnotations()
        {
            if (Children.Count > 0)
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    for (int i = Children.Count - 1; i >= 1; i--)
                    {
                        if (Children[i] is LinkView linkView)
                        {
                            Children.Remove(linkView);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Full teardown. RemoveContent runs first while the managers are still set. Then the busy
        /// indicator, highlights, the context menu and the pending queues are cleared. Viewport
        /// events are unsubscribed before the manager reference is dropped, because the
        /// unsubscription needs that reference.
        /// </summary>
        internal void Unload()
        {
            RemoveContent();
            m_pageRenderingCancellation?.Dispose();
            m_pageRenderingCancellation = null;
            RemoveBusyIndicator();
            ClearAllTraces();
            ClearPendingItems();

            Children.Clear();

            UnsubscribeAnnotationContainerEvents();
            UnsubscribeViewportManagerEvents();
            UnsubscribeTextInfoManagerEvents();

            m_viewportManager = null;
            m_documentManager = null;
            m_pdfPageCacheManager = null;

            UnsubscribeAnnotationsLoaderEvents();
        }

        private void UnsubscribeAnnotationsLoaderEvents()
        {
            if (annotationsLoader != null)
            {
                annotationsLoader.PropertyChanged -= AnnotationsLoader_PropertyChanged;
                annotationsLoader = null;
            }
        }

        private void RemoveBusyIndicator()
        {
            if (BusyIndicator != null)
            {
                Children.Remove(BusyIndicator);
                BusyIndicator.Handler = null;
                BusyIndicator = null;
            }
        }

        private void ClearAllTraces()
        {
            ClearSearchRectangles();
            ClearTextSelectionTraces();
            ClearContextMenu();
            IsContentRendered = false;
        }

        private void ClearPendingItems()
        {
            pendingAnnotations?.Clear();
            pendingFieldWidgets?.Clear();
        }

        private void UnsubscribeTextInfoManagerEvents()
        {
            if (m_textInfoManager != null)
            {
                m_textInfoManager.SelectionInfoChanged -= OnTextSelectionInfoChanged;
                m_textInfoManager = null;
            }
        }

        private void UnsubscribeViewportManagerEvents()
        {
            if (m_viewportManager != null)
            {
                m_viewportManager.ZoomStarted -= OnZoomStarted;
                m_viewportManager.ZoomEnded -= OnZoomEnded;
                m_viewportManager.ZoomChanged -= OnZoomChanged;
            }
        }

        /// <summary>
        /// Disposes the form widget views inside the container, clears it, removes every handler
        /// added in InitializeAnnotationContainer, detaches its platform handler and drops the
        /// reference.
        /// </summary>
        private void UnsubscribeAnnotationContainerEvents()
        {
            if (annotationContainer != null)
            {
                for (int i = 0; i < annotationContainer.Children.Count; i++)
                {
                    if (annotationContainer.Children[i] != null && annotationContainer.Children[i] is TextBoxWidgetView textBoxWidget)
                    {
                        textBoxWidget.Dispose();
                        continue;
                    }
                    else if (annotationContainer.Children[i] is ComboBoxWidgetView comboBox)
                    {
                        comboBox.Dispose();
                        continue;
                    }
                    else if (annotationContainer.Children[i] is CheckboxWidgetView checkBox)
                    {
                        checkBox.Dispose();
                        continue;
                    }
                    else if (annotationContainer.Children[i] is RadioButtonWidgetView radioButtonWidget)
                    {
                        radioButtonWidget.Dispose();
                        continue;
                    }
                    else if (annotationContainer.Children[i] is ButtonItemView buttonItemView)
                    {
                        buttonItemView.Dispose();
                        continue;
                    }
                }
                annotationContainer.Children.Clear();
                annotationContainer.RedactionMarkAdded -= AnnotationContainer_RedactionMarkAdded;
                annotationContainer.RedactionMarkRemoved -= AnnotationContainer_RedactionMarkRemoved;
                annotationContainer.AnnotationViewAdded -= AnnotationContainer_AnnotationAdded;
                annotationContainer.AnnotationViewSelected -= AnnotationContainer_AnnotationSelected;
                annotationContainer.AnnotationViewDeselected -= AnnotationContainer_AnnotationDeselected;
                annotationContainer.AnnotationViewEdited -= AnnotationContainer_AnnotationEdited;
                annotationContainer.InkErased -= AnnotationContainer_InkErased;
                annotationContainer.AnnotationDragBegan -= AnnotationContainer_AnnotationDragBegan;
                annotationContainer.AnnotationDragEnded -= AnnotationContainer_AnnotationDragEnded;
                annotationContainer.Tapped -= AnnotationContainer_Tapped;
                annotationContainer.Touched -= AnnotationContainer_Touched;
                annotationContainer.OnTapToAddSignature -= AnnotationContainer_OnTapToAddSignature;
                annotationContainer.TextFormFieldTapped -= AnnotationContainer_TextFormFieldTapped;
                annotationContainer.Handler = null;
                annotationContainer = null;
            }
        }

        /// <summary>
        /// Lighter unload used for the current page. It removes content and the busy indicator and
        /// drops the viewport, redaction, text and annotations loader references with their
        /// subscriptions, but keeps the document manager, page cache and pending queues.
        /// </summary>
        internal void UnloadForCurrentPage()
        {
            RemoveContent();
            if (BusyIndicator != null)
            {
                Children.Remove(BusyIndicator);
                BusyIndicator.Handler = null;
                BusyIndicator = null;
            }

            if (m_viewportManager != null)
            {
                m_viewportManager.ZoomStarted -= OnZoomStarted;
                m_viewportManager.ZoomEnded -= OnZoomEnded;
                m_viewportManager.ZoomChanged -= OnZoomChanged;
                m_viewportManager = null;
            }

            if(m_redactionManager != null)
                m_redactionManager = null;

            if(m_textInfoManager != null)
            {
                m_textInfoManager.SelectionInfoChanged -= OnTextSelectionInfoChanged;
                m_textInfoManager = null;
            }

            if(annotationsLoader != null)
            {
                annotationsLoader.PropertyChanged -= AnnotationsLoader_PropertyChanged;
                annotationsLoader = null;
            }
        }

        /// <summary>
        /// Adds one filled rectangle per match. It does nothing when highlights are already shown,
        /// so ClearSearchRectangles must run first to replace them. List order keeps match indexes
        /// valid for ChangeMatchColor.
        /// </summary>
        internal void AddSearchHighlights(List<Rect> matches, Color highlightColor)
        {
            if (matches == null || matches.Count == 0)
                return;

            if (m_searchRectangles != null && m_searchRectangles.Count > 0)
                return;

            m_searchRectangles = new List<Rectangle>();

            for (int i = 0; i < matches.Count; i++)
            {
                var match = new Rectangle
                {
                    BackgroundColor = highlightColor
                };

                AbsoluteLayout.SetLayoutBounds(match, matches[i]);
                Children.Add(match);
                m_searchRectangles.Add(match);
            }
        }

        /// <summary>
        /// Removes every search rectangle from the children and resets the list to null so
        /// AddSearchHighlights will accept new matches.
        /// </summary>
        internal void ClearSearchRectangles()
        {
            if (m_searchRectangles == null)
                return;
            for (int i = 0; i < m_searchRectangles.Count; i++)
            {
                Children.Remove(m_searchRectangles[i]);
            }
            m_searchRectangles?.Clear();
            m_searchRectangles = null;
        }


        /// <summary>
        /// Adds one rectangle per selected line, colored from the text selection settings. Nothing
        /// is added while rectangles are already shown, and the loop stops at the first empty
        /// rectangle, keeping those before it.
        /// </summary>
        internal void AddSelectionHighlights(List<Rect> selectionRectangles)
        {
            if (selectionRectangles == null || selectionRectangles.Count == 0)
                return;

            if (m_selectionRectangles != null && m_selectionRectangles.Count > 0)
                return;

            m_selectionRectangles = new List<Rectangle>();

            for (int i = 0; i < selectionRectangles.Count; i++)
            {
                if (selectionRectangles[i].IsEmpty)
                    return;
                var match = new Rectangle
                {
                    BackgroundColor = m_textInfoManager?.Settings?.HighlightColor
                };

                AbsoluteLayout.SetLayoutBounds(match, selectionRectangles[i]);
                Children.Add(match);
                m_selectionRectangles.Add(match);
            }
        }
        /// <summary>
        /// Removes the selection rectangles and sets the list to null, which is the state
        /// AddSelectionHighlights requires.
        /// </summary>
        internal void ClearSelectionRectangles()
        {
            if (m_selectionRectangles == null)
                return;
            foreach (var rectangle in m_selectionRectangles)
            {
                Children.Remove(rectangle);
            }
            m_selectionRectangles.Clear();
            m_selectionRectangles = null;
        }

        /// <summary>
        /// Indexes at or beyond the rectangle count are ignored.
        /// </summary>
        internal void ChangeMatchColor(int matchIndex, Color highlightColor)
        {
            if (m_searchRectangles != null && m_searchRectangles.Count > matchIndex)
            {
                var rect = m_searchRectangles[matchIndex];
                rect.Fill = highlightColor;
            }
        }

        /// <summary>
        /// The annotation check runs before the text selection attempt, so the loader sees the page
        /// tap first.
        /// </summary>
        public void OnLongPress(LongPressEventArgs e)
        {
            HandleAnnotationContainerLongPress(e);
            HandleTextSelectionLongPress(e);
        }

        /// <summary>
        /// Reports a page tap when no annotation is selected or the press lands outside the
        /// selected annotation's bounds.
        /// </summary>
        private void HandleAnnotationContainerLongPress(LongPressEventArgs e)
        {
            if (annotationContainer != null)
            {
                var touchPoint = e.TouchPoint;
                if (annotationsLoader != null && ((annotationContainer.SelectedAnnotationView is IAnnotationView annotationView && (annotationView as VisualElement) != null && !(annotationView as VisualElement)?.Bounds.Contains(touchPoint) == true) || annotationContainer.SelectedAnnotationView == null))
                {
                    annotationsLoader.OnPageTapped(this);
                }
            }
        }

        /// <summary>
        /// With the document and text managers set, a long press is ignored when text selection is
        /// off or any annotation or redaction mode is active. Otherwise any earlier selection is
        /// cleared and the word under the press is selected.
        /// </summary>
        private void HandleTextSelectionLongPress(LongPressEventArgs e)
        {
            if (m_documentManager != null && 
                    m_textInfoManager != null &&
                    (m_textInfoManager.EnableTextSelection == false || 
                    (annotationsLoader != null && annotationsLoader.AnnotationMode != AnnotationMode.None) || 
                    (m_redactionManager != null && m_redactionManager.RedactionMode != RedactionMode.None)))
                return;

            longPressedPoint = e.TouchPoint;
            if (m_textInfoManager == null)
                return;

            ClearTextSelectionTraces();
            InitiateSelectText(longPressedPoint, true);
        }

        /// <summary>
        /// Invokes when the user performs tap touch interaction.
        /// </summary>
        /// <param name="eventArgs">The event arguments that contains the event data.</param>
        public void OnTap(TapEventArgs eventArgs)
        {
            var zoomFactor = m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
            var tapPoint = eventArgs.TapPoint;

            // Only links with a URI or a destination page above 0 count, and, as in OnTapped, the
            // topmost matching link wins.
            var linkViews = Children.Where(child => child is LinkView view && view.Bounds.Contains(tapPoint) && (view.Uri != null || view.DestinationPageNumber > 0));

            if (linkViews != null && linkViews.Count() > 0 && (annotationsLoader != null && annotationsLoader.AnnotationMode == AnnotationMode.None))
            {
                var linkView = linkViews.LastOrDefault();
                if (linkView != null && linkView is LinkView link)
                    annotationsLoader?.OnLinkTapped(link);
            }

            if (ShouldResumeScroll())
                m_viewportManager?.RequestToResumeScroll();

            // A tap inside the context menu, or during a zoom, keeps the selection; any other tap
            // clears the selection, the menu and the highlight rectangles.
            if ((TextSelectionContextMenu?.Content as Grid) is Grid menu && menu.Bounds.Contains(tapPoint) || IsZoomStarted)
                return;

            ClearTextSelectionTraces();
            ClearContextMenu();
            ClearSelectionRectangles();
        }

        /// <summary>
        /// Entry point for pointer events used in text selection. Touches inside the context menu
        /// or during a zoom are ignored. Selection runs only in text-markup mode, with no
        /// annotation mode, or in text redaction mode.
        /// </summary>
        public void OnTouch(PointerEventArgs e)
        {
            var zoomFactor = m_viewportManager != null ? m_viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
            if (m_textInfoManager?.EnableTextSelection == false)
                return;

            // In single page layout, a double tap in progress clears the pending press so the
            // double tap is not read as a selection drag.
            if (annotationContainer != null && annotationContainer.PageLayoutMode == PageLayoutMode.Single && isDoubleTapInProgress)
            {
                PointerPressedPosition = null;
            }
            else
            {
                var touchPoint = e.TouchPoint;
                if (contextMenuBounds.Contains(touchPoint) || IsZoomStarted)
                {
                    return;
                }
                if (m_textInfoManager == null)
                    return;

                if ((annotationsLoader != null && (annotationsLoader.IsTextMarkupAnnotationMode || annotationsLoader.AnnotationMode == AnnotationMode.None)) || (m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.Text))
                {
                    HandleReleasedAction(e);
                    HandlePressAndMoveAction(e, touchPoint);
                }
            }
        }

        /// <summary>
        /// On release, clears the drag state, tells the text manager the selection changed if it
        /// belongs to this page, and lets the viewer scroll again.
        /// </summary>
        private void HandleReleasedAction(PointerEventArgs e)
        {
            if (e.Action == PointerActions.Released)
            {
                PointerPressedPosition = null;
                IsSelectionStartBubblePressed = false;
                IsSelectionEndBubblePressed = false;
                if (m_textInfoManager != null && m_textInfoManager.CurrentSelectionPageNumber == PageNumber)
                    m_textInfoManager.InformSelectionChanged();
                m_viewportManager?.RequestToResumeScroll();
            }
        }

        /// <summary>
        /// Mouse input and text-markup or text-redaction modes drive the selection directly. Plain
        /// touch only changes the selection while one of the selection bubbles is being dragged.
        /// </summary>
        private void HandlePressAndMoveAction(PointerEventArgs e, Point touchPoint)
        {
            if (e.PointerDeviceType == PointerDeviceType.Touch && e.Action == PointerActions.Pressed)
                CheckBubblesPressed(touchPoint);
            if (e.PointerDeviceType == PointerDeviceType.Mouse || (annotationsLoader != null && annotationsLoader.IsTextMarkupAnnotationMode) || (m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.Text))
            {
                HandleTextSelection(e.Action, touchPoint);
            }
            else if (SelectionEndHelper != null && SelectionEndHelper.IsSelectionBubblesAdded && (IsSelectionStartBubblePressed || IsSelectionEndBubblePressed) && e.PointerDeviceType == PointerDeviceType.Touch)
            {
                HandleTextSelection(e.Action, touchPoint);
            }
        }
        /// <summary>
        /// Records which bubble, if either, lies under the point; the second argument chooses start
        /// (false) or end (true).
        /// </summary>
        private void CheckBubblesPressed(Point point)
        {
            if (SelectionEndHelper != null)
            {
                IsSelectionStartBubblePressed = SelectionEndHelper.IsPathSelected(point, false);
                IsSelectionEndBubblePressed = SelectionEndHelper.IsPathSelected(point, true);
            }
        }

        /// <summary>
        /// A press starts a selection. A move extends it unless a single-page swipe is under way.
        /// </summary>
        private void HandleTextSelection(PointerActions action, Point position)
        {
            if (action == PointerActions.Pressed)
            {
                HandlePointerPressedAction(position);
            }

            if (action == PointerActions.Moved && !IsSinglePageSwipeStarted)
            {
                HandlePointerMovedAction(position);
            }
        }

        /// <summary>
        /// A press on a selectable annotation view other than text markup is left to the annotation
        /// layer. Otherwise a press outside the selected annotation reports a page tap. A press on
        /// a bubble pauses scrolling so the drag moves the bubble; any other press clears the old
        /// selection. Column information and the press position are then stored for later moves.
        /// </summary>
        private void HandlePointerPressedAction(Point position)
        {
            if (m_textInfoManager == null)
                return;
            if (annotationContainer != null)
            {
                var annotViews = annotationContainer.Children.Where(view => view is IAnnotationView && !(view is TextMarkupView));
                if (annotViews != null)
                {
                    var annotViewsList = annotViews.Where(annotView => annotView is View view && view.Bounds.Contains(position) && annotationContainer.CanSelectAnnotationOnTap(annotView, position));
                    if (annotViewsList != null && annotViewsList.Count() > 0)
                    {
                        return;
                    }
                }

                if (annotationsLoader != null && ((annotationContainer.SelectedAnnotationView is IAnnotationView annotationView)
                    && (annotationView as VisualElement) != null && !annotationContainer.GetAnnotationBounds(annotationView as InteractiveGraphicsView).Contains(position)
                    || (annotationContainer.SelectedAnnotationView == null)))
                {
                    annotationsLoader.OnPageTapped(this);
                }
            }
            CheckBubblesPressed(position);
            if (IsSelectionStartBubblePressed || IsSelectionEndBubblePressed)
            {
                m_viewportManager?.RequestToPauseScroll();
            }
            else
            {
                ClearTextSelectionTraces();
            }
            m_textInfoManager.AsssignPageColumnsInfo(position, PageNumber);

            PointerPressedPosition = position;
        }

        /// <summary>
        /// In continuous layout a move at the press position is ignored; in single layout the
        /// distance test is always true, so every move proceeds. A known start character extends
        /// the selection, and otherwise a new selection starts at the position.
        /// </summary>
        private void HandlePointerMovedAction(Point position)
        {
            if (PointerPressedPosition != null)
            {
                bool shouldProceed = !(PointerPressedPosition.Value.Distance(position) == 0);

                if (annotationContainer != null && annotationContainer.PageLayoutMode == PageLayoutMode.Single)
                {
                    shouldProceed = PointerPressedPosition.Value.Distance(position) >= 0;
                }
                if (shouldProceed)
                {
                    if (m_textInfoManager != null && m_textInfoManager.StartCharacterBounds != null)
                        PerformTextSelection(position);
                    else
                        InitiateSelectText(position);
                }
            }
        }

        private void PerformTextSelection(Point position)
        {
            if (SelectionEndHelper != null && SelectionEndHelper.IsSelectionBubblesAdded)
            {
                HandleTextSelectionWithBubbles(position);
            }
            else
            {
                HandleTextSelectionWithoutBubbles(position);
            }
        }

        /// <summary>
        /// Shifts the check point by half the bubble size according to rotation, so the text under
        /// the bubble tip is hit. For example, PathSize 20 at rotation 0 moves (100, 200) to (100,
        /// 190). Only the end whose bubble is pressed moves.
        /// </summary>
        private void HandleTextSelectionWithBubbles(Point position)
        {
            if (SelectionEndHelper == null)
                return;

            var checkPoint = position;
            var factor = 0.5;

            if (SelectionEndHelper.Rotation == 0)
                checkPoint.Y -= SelectionEndHelper.PathSize * factor;
            else if (SelectionEndHelper.Rotation == 90)
                checkPoint.X += SelectionEndHelper.PathSize * factor;
            else if (SelectionEndHelper.Rotation == 180)
                checkPoint.Y += SelectionEndHelper.PathSize * factor;
            else if (SelectionEndHelper.Rotation == 270)
                checkPoint.X -= SelectionEndHelper.PathSize * factor;

            if (IsSelectionStartBubblePressed)
            {
                m_textInfoManager?.SelectText(PageNumber, checkPoint, SelectionEnd.Start);
            }
            else if (IsSelectionEndBubblePressed)
            {
                m_textInfoManager?.SelectText(PageNumber, checkPoint, SelectionEnd.End);
            }
        }

        /// <summary>
        /// Decides from the reading order of IsGreater whether the pointer lies after the start
        /// character. After it, the end is moved; otherwise the selection ends are swapped and the
        /// start is moved, so dragging backwards works.
        /// </summary>
        private void HandleTextSelectionWithoutBubbles(Point position)
        {
            if (m_textInfoManager == null || m_textInfoManager.StartCharacterBounds == null)
                return;

            if (IsGreater(position, (Rect)m_textInfoManager.StartCharacterBounds))
            {
                m_textInfoManager?.SwapSelectionInfo(SelectionEnd.End);
                m_textInfoManager?.SelectText(PageNumber, position, SelectionEnd.End);
            }
            else
            {
                m_textInfoManager?.SwapSelectionInfo(SelectionEnd.Start);
                m_textInfoManager?.SelectText(PageNumber, position, SelectionEnd.Start);
            }
        }

        /// <summary>
        /// Only the page holding the selection redraws. Old rectangles are cleared first because
        /// AddSelectionHighlights ignores calls while rectangles exist; the bubbles are also moved
        /// to the new line bounds.
        /// </summary>
        private void OnTextSelectionInfoChanged(object sender, EventArgs e)
        {
            if (m_textInfoManager == null)
                return;
            if (m_textInfoManager.CurrentSelectionPageNumber == PageNumber)
            {
                ClearSelectionRectangles();
                ClearContextMenu();
                SelectionEndHelper?.SetSelectionEndPosition(m_textInfoManager.SelectedTextLineBoundsInPixels);
                List<Rect> selectedBounds = m_textInfoManager.SelectedTextLineBoundsInPixels;

                AddSelectionHighlights(selectedBounds);
            }
        }

        /// <summary>
        /// Needs a non-empty selection and both managers. The start and end bubbles are added only
        /// when not already children, then scaled for rotation and zoom and placed at the selected
        /// line bounds.
        /// </summary>
        internal void AddSelectionEnds(SelectionEndHelper selectionEndHelper)
        {
            if (m_textInfoManager?.SelectedTextLineBoundsInPixels.Count == 0 || m_documentManager == null || m_textInfoManager == null)
                return;

            this.SelectionEndHelper = selectionEndHelper;

            if (!Children.Contains(selectionEndHelper.StartSelectionBubble))
                Children.Add(this.SelectionEndHelper.StartSelectionBubble);
            if (!Children.Contains(selectionEndHelper.EndSelectionBubble))
                Children.Add(this.SelectionEndHelper.EndSelectionBubble);

            SelectionEndHelper.IsSelectionBubblesAdded = true;
            if (m_viewportManager != null)
                SelectionEndHelper?.SetRotateAndScale(PdfPageRotateAngle, m_viewportManager.ZoomFactor);
            SelectionEndHelper?.SetSelectionEndPosition(m_textInfoManager.SelectedTextLineBoundsInPixels);

        }

        /// <summary>
        /// Removes the bubbles only when selection is bubble based; otherwise the helper reference
        /// is kept.
        /// </summary>
        internal void RemoveSelectionEnds()
        {
            if (SelectionEndHelper == null)
                return;
            if (m_textInfoManager != null && m_textInfoManager.IsSelectionBubbleBased)
            {
                Children.Remove(SelectionEndHelper.StartSelectionBubble);
                Children.Remove(SelectionEndHelper.EndSelectionBubble);
                SelectionEndHelper.IsSelectionBubblesAdded = false;
                SelectionEndHelper = null;
            }
        }

        /// <summary>
        /// Ensures the menu exists and is sized, moves it from any other page view into this one,
        /// and measures it. Its page-unit size is its measured size divided by the zoom. It is then
        /// positioned, and removed again when the selection lies outside the visible area.
        /// </summary>
        internal void ShowContextMenu()
        {
            if (m_documentManager == null || m_textInfoManager == null || m_viewportManager == null)
                return;

            CreateContextMenuButton();
            SetContextMenuSize();

            if (TextSelectionContextMenu != null)
            {
                if (TextSelectionContextMenu.Parent is PdfPageView pageView)
                    pageView.Children.Remove(TextSelectionContextMenu);

                Children.Add(TextSelectionContextMenu);
                TextSelectionContextMenu.Measure(double.PositiveInfinity, double.PositiveInfinity);
                var size = TextSelectionContextMenu.DesiredSize;
                contextMenuWidth = size.Width / m_viewportManager.ZoomFactor;
                contextMenuHeight = size.Height / m_viewportManager.ZoomFactor;

                UpdateContextMenuPosition();

                if(!isBoundingBoxIntersectsViewport && Children.Contains(TextSelectionContextMenu))
                    Children.Remove(TextSelectionContextMenu);
            }
        }

        /// <summary>
        /// Builds the menu once with localized Copy, Highlight, Underline, Strikeout and Squiggly
        /// items, right-to-left when the text direction is right-to-left. A zero anchor makes
        /// scaling keep the top-left corner in place.
        /// </summary>
        private void CreateContextMenuButton()
        {
            if (m_viewportManager == null)
                return;
            if (TextSelectionContextMenu == null)
            {
                contextMenuItems = new List<string>() { SfPdfViewerResources.GetLocalizedString("Copy"), SfPdfViewerResources.GetLocalizedString("Highlight"), SfPdfViewerResources.GetLocalizedString("Underline"), SfPdfViewerResources.GetLocalizedString("Strikeout"), SfPdfViewerResources.GetLocalizedString("Squiggly") };
                TextSelectionContextMenu = new TextSelectionContextMenu();
                if (m_textInfoManager?.Direction == Microsoft.Maui.FlowDirection.RightToLeft)
                    TextSelectionContextMenu.FlowDirection = Microsoft.Maui.FlowDirection.RightToLeft;
                TextSelectionContextMenu.BackgroundColor = Colors.Transparent;
                TextSelectionContextMenu.AnchorX = 0;
                TextSelectionContextMenu.AnchorY = 0;
                TextSelectionContextMenu.ItemTapped += TextSelectionContextMenu_ItemTapped;
                TextSelectionContextMenu.AddItems(contextMenuItems);
            }
        }

        /// <summary>
        /// Compares the tapped item with the localized "Copy" text to copy the selection; any other
        /// non-null item text is passed to the text manager as a markup request.
        /// </summary>
        private void TextSelectionContextMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (sender == null) return;
            if (m_textInfoManager == null)
                return;
            var textMarkupBounds = new List<Rect>(m_textInfoManager.SelectedTextLineBoundsInPixels);
            switch (e.Item)
            {
                case (string item) when item == SfPdfViewerResources.GetLocalizedString("Copy"):
                    CopySelectedText();
                    break;
                case null:
                    break;
                default:
                    m_textInfoManager?.RequestTextMarkup((string)e.Item);
                    break;
            }
        }

        /// <summary>
        /// Gives the menu fixed sizes of 130 by 202, or 112 wide for right-to-left, and scales it
        /// by 1/zoom so it keeps the same on-screen size on a zoomed page. At zoom 2 the width
        /// covers 65 page units and the scale is 0.5. The selection bounding box is fetched here.
        /// </summary>
        private void SetContextMenuSize()
        {
            if (m_viewportManager != null && TextSelectionContextMenu != null)
            {
                TextSelectionContextMenu.WidthRequest = 130;
                if(TextSelectionContextMenu.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft)
                {
                    TextSelectionContextMenu.WidthRequest = 112;
                }
                TextSelectionContextMenu.HeightRequest = 202;
                contextMenuWidth = TextSelectionContextMenu.WidthRequest / m_viewportManager.ZoomFactor;
                contextMenuHeight = TextSelectionContextMenu.HeightRequest / m_viewportManager.ZoomFactor;
                TextSelectionContextMenu.Scale = 1 / m_viewportManager.ZoomFactor;
            }

            if (m_documentManager != null && m_textInfoManager != null)
            {
                boundingBox = m_textInfoManager.GetBoundingBox();
            }
        }

        /// <summary>
        /// Places the menu beside the selection on the side chosen by FindDistanceFromSelection. On
        /// sides where bubbles sit for the current rotation, the gap grows by the bubble size. Gaps
        /// are divided by zoom to stay constant on screen. If the result leaves the visible area it
        /// is clamped inside, and contextMenuBounds keeps the unscaled size for hit tests.
        /// </summary>
        private void UpdateContextMenuPosition()
        {
            int distance = FindDistanceFromSelection();
            if (m_documentManager != null && m_viewportManager != null && m_textInfoManager != null)
            {
                double extraGap1 = minGapForSelectionContextMenu;
                double extraGap2 = minGapForSelectionContextMenu;
                double extraGap3 = minGapForSelectionContextMenu;
                double extraGap4 = minGapForSelectionContextMenu;
                if (m_textInfoManager.IsSelectionBubbleBased && SelectionEndHelper != null)
                {
                    var rotation = SelectionEndHelper.Rotation;
                    if (rotation == 0)
                    {
                        extraGap3 += SelectionEndHelper.PathSize;
                        extraGap1 += SelectionEndHelper.PathSize;
                        extraGap2 += SelectionEndHelper.PathSize;
                    }
                    else if (rotation == 90)
                    {
                        extraGap1 += SelectionEndHelper.PathSize;
                        extraGap4 += SelectionEndHelper.PathSize;
                        extraGap3 += SelectionEndHelper.PathSize;
                    }
                    else if (rotation == 180)
                    {
                        extraGap2 += SelectionEndHelper.PathSize;
                        extraGap4 += SelectionEndHelper.PathSize;
                        extraGap1 += SelectionEndHelper.PathSize;
                    }
                    else if (rotation == 270)
                    {
                        extraGap2 += SelectionEndHelper.PathSize;
                        extraGap4 += SelectionEndHelper.PathSize;
                        extraGap3 += SelectionEndHelper.PathSize;
                    }
                }
                switch (distance)
                {
                    case 0:
                        // Left of the selection, vertically centered. For example, box (200, 300,
                        // 100, 40), menu 65 by 101, gap 10 and zoom 2 give X = 200 - 65 - 5 = 130
                        // and Y = 300 + (40 - 101) / 2 = 269.5.
                        contextMenuBounds = new Rect(boundingBox.X - contextMenuWidth - extraGap1 / m_viewportManager.ZoomFactor, boundingBox.Y + (boundingBox.Bottom - boundingBox.Y - contextMenuHeight) / 2, contextMenuWidth, contextMenuHeight);
                        break;
                    case 1:
                        contextMenuBounds = new Rect(boundingBox.Right + extraGap2 / m_viewportManager.ZoomFactor, boundingBox.Y + (boundingBox.Bottom - boundingBox.Y - contextMenuHeight) / 2, contextMenuWidth, contextMenuHeight);
                        break;
                    case 2:
                        contextMenuBounds = new Rect(boundingBox.X + (boundingBox.Right - boundingBox.X - contextMenuWidth) / 2, boundingBox.Y - contextMenuHeight - extraGap4 / m_viewportManager.ZoomFactor, contextMenuWidth, contextMenuHeight);
                        break;
                    case 3:
                        contextMenuBounds = new Rect(boundingBox.X + (boundingBox.Right - boundingBox.X - contextMenuWidth) / 2, boundingBox.Bottom + extraGap3 / m_viewportManager.ZoomFactor, contextMenuWidth, contextMenuHeight);
                        break;
                    case -1:
                        //Occupy the middle portion of the viewport
                        contextMenuBounds = new Rect(viewPortRect.X + (viewPortRect.Width / 2), viewPortRect.Y + (viewPortRect.Height / 2), contextMenuWidth, contextMenuHeight);
                        break;
                }
                if (viewPortRect.Contains(contextMenuBounds))
                {
                    // Layout size is multiplied back by the zoom because the menu's Scale of
                    // 1/zoom shrinks it to the page-unit size on screen.
                    AbsoluteLayout.SetLayoutBounds(TextSelectionContextMenu, new Rect(contextMenuBounds.X, contextMenuBounds.Y, contextMenuWidth * m_viewportManager.ZoomFactor, contextMenuHeight * m_viewportManager.ZoomFactor));
                }
                else
                {
                    // Clamps the top-left corner so the menu's page-unit size fits inside the
                    // visible area, using the left and top edges as the lower limits.
                    var maxX = viewPortRect.Right - contextMenuWidth;
                    var maxY = viewPortRect.Bottom - contextMenuHeight;

                    double x = Math.Max(viewPortRect.Left, Math.Min(contextMenuBounds.X, maxX));
                    double y = Math.Max(viewPortRect.Top, Math.Min(contextMenuBounds.Y, maxY));
                    contextMenuBounds = new Rect(x, y, contextMenuWidth * m_viewportManager.ZoomFactor, contextMenuHeight * m_viewportManager.ZoomFactor);
                    AbsoluteLayout.SetLayoutBounds(TextSelectionContextMenu, contextMenuBounds);
                    contextMenuBounds = new Rect(contextMenuBounds.X, contextMenuBounds.Y, contextMenuWidth, contextMenuHeight);
                }
            }
        }

        private void OnSelectionContextMenuPressed(object sender, EventArgs e)
        {
            CopySelectedText();
        }

        /// <summary>
        /// Copies the text selected in client window to clipboard. 
        /// </summary>
        internal async void CopySelectedText()
        {
            if (m_textInfoManager == null)
                return;
            var selectedText = m_textInfoManager.SelectedText.ToString();

            if (selectedText != null)
            {
                await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(selectedText);
                ClearTextSelectionTraces();
            }
        }

        /// <summary>
        /// Acts only while the menu is a child of a page view; resetting the bounds stops OnTouch
        /// from ignoring touches in that old area.
        /// </summary>
        internal void ClearContextMenu()
        {
            if (TextSelectionContextMenu?.Parent is PdfPageView pageView)
            {
                contextMenuBounds = Rect.Zero;
                TextSelectionContextMenu.Clear();
                pageView.Children.Remove(TextSelectionContextMenu);
            }
        }

        internal AnnotationMode GetAnnotationMode()
        {
            if (annotationsLoader != null)
                return annotationsLoader.AnnotationMode;
            return AnnotationMode.None;
        }

        /// <summary>
        /// Finds the proper place to add the context menu with respect to the viewport position.
        /// </summary>
        /// <returns> 0 - place the context menu to the left of the bounding box
        ///           1 - place the context menu to the right of the bounding box
        ///           2 - place the context menu towards to top of the bounding box
        ///           3 - place the context menu towards to bottom of the bounding box
        ///           -1 - place the context menu in the middle of viewport
        /// </returns>
        internal int FindDistanceFromSelection()
        {
            if (m_viewportManager != null)
            {
                var viewPortInfo = m_viewportManager.GetViewPortInfo();
                if (viewPortInfo.ContainsKey(PageNumber - 1))
                {
                    viewPortRect = viewPortInfo[PageNumber - 1];
                    isBoundingBoxIntersectsViewport = boundingBox.IntersectsWith(viewPortRect);
                }
            }

            double topDistance = boundingBox.Top - viewPortRect.Top;
            double bottomDistance = viewPortRect.Bottom - boundingBox.Bottom;
            double leftDistance = boundingBox.Left - viewPortRect.Left;
            double rightDistance = viewPortRect.Right - boundingBox.Right;

            var maxDistance = Math.Max(Math.Max(topDistance, leftDistance), Math.Max(bottomDistance, rightDistance));
            double extraGap = minGapForSelectionContextMenu;

            if (m_documentManager != null && m_textInfoManager != null && m_textInfoManager.IsSelectionBubbleBased && SelectionEndHelper != null)
                extraGap += SelectionEndHelper.PathSize;

            if (maxDistance == topDistance && (contextMenuHeight + extraGap <= topDistance))
            {
                return 2;
            }
            else if (maxDistance == leftDistance && (contextMenuWidth + extraGap <= leftDistance))
            {
                return 0;
            }
            else if (maxDistance == bottomDistance && (contextMenuHeight + extraGap <= bottomDistance))
            {
                return 3;
            }
            else if (maxDistance == rightDistance && (contextMenuWidth + extraGap <= rightDistance))
            {
                return 1;
            }
            else
            {
                return -1;
            }

        }
        /// <summary>
        /// Tells whether the point lies after the start character in reading order for the page
        /// rotation. A point inside the bounds counts as after. At rotation 0, points below or to
        /// the right are after and points above or to the left are before; the other rotations
        /// apply the same rule to turned axes.
        /// </summary>
        private bool IsGreater(Point point, Rect bounds)
        {
            if (PdfPageRotateAngle == PdfPageRotateAngle.RotateAngle180)
            {
                if (bounds.Contains(point))
                    return true;

                //Handling outside of the rectangle.
                else if (point.Y > bounds.Bottom)
                    return false;
                else if (point.Y < bounds.Top)
                    return true;
                else if (point.X < bounds.Left)
                    return true;
                else if (point.X > bounds.Right)
                    return false;
            }
            else if (PdfPageRotateAngle == PdfPageRotateAngle.RotateAngle270)
            {
                if (bounds.Contains(point))
                    return true;

                else if (point.X < bounds.Left)
                    return false;
                else if (point.X > bounds.Right)
                    return true;
                else if (point.Y > bounds.Bottom)
                    return false;
                else if (point.Y < bounds.Top)
                    return true;
            }
            else if (PdfPageRotateAngle == PdfPageRotateAngle.RotateAngle90)
            {
                if (bounds.Contains(point))
                    return true;

                else if (point.X > bounds.Right)
                    return false;
                else if (point.X < bounds.Left)
                    return true;
                else if (point.Y > bounds.Bottom)
                    return true;
                else if (point.Y < bounds.Top)
                    return false;
            }
            else
            {
                if (bounds.Contains(point))
                    return true;

                else if (point.Y > bounds.Bottom)
                    return true;
                else if (point.Y < bounds.Top)
                    return false;
                else if (point.X < bounds.Left)
                    return false;
                else if (point.X > bounds.Right)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Initiates text selection at the given pointer position.
        /// </summary>
        /// <param name="pointerPosition">The position where the selection starts.</param>
        /// <param name="isLongPressed">Whether a word should be selected for a long press.</param>
        private void InitiateSelectText(Point pointerPosition, bool isLongPressed = false)
        {
            var canSelectText = false;
            if (m_textInfoManager == null)
                return;
            if (m_textInfoManager.CurrentSelectionPageNumber == 0)
                canSelectText = true;

            if (isLongPressed)
                m_textInfoManager.SelectWord(PageNumber, pointerPosition);
            else
                m_textInfoManager.SelectText(PageNumber, pointerPosition, SelectionEnd.Both);

            if (canSelectText && m_textInfoManager.CurrentSelectionPageNumber != 0)
            {
                if (ShouldResumeScroll())
                    m_viewportManager?.RequestToPauseScroll();

                int count = m_textInfoManager.SelectedTextLineBoundsInPixels.Count;
                if (count > 0)
                {
                    m_textInfoManager.StartCharacterBounds = m_textInfoManager.SelectedTextLineBoundsInPixels[count - 1];
                }
            }
        }

        /// <summary>
        /// Clears selection data and bubble state and resumes scrolling unless stylus-only ink
        /// drawing is active.
        /// </summary>
        private void ClearTextSelectionTraces()
        {
            m_textInfoManager?.ClearSelectionInfo();
            SelectionEndHelper?.Reset();
            if (ShouldResumeScroll())
                m_viewportManager?.RequestToResumeScroll();
        }

        /// <summary>
        /// False only in ink mode with stylus input mode and IsStylusModeWithStylusTouch set; in
        /// that state the scroll state is left unchanged.
        /// </summary>
        internal bool ShouldResumeScroll()
        {
            return !(annotationsLoader?.AnnotationMode == AnnotationMode.Ink && annotationContainer?.Settings?.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus && annotationContainer.Settings.Ink.IsStylusModeWithStylusTouch);
        }

        /// <summary>
        /// Asks each text markup view in the container to keep its squiggly drawing sharp at the
        /// new zoom.
        /// </summary>
        private void PreserveSquigglyQualityOnZoom()
        {
            if (annotationContainer == null)
                return;
            if (annotationContainer.Children.Count > 0)
            {
                for (int i = 0; i < annotationContainer.Children.Count; i++)
                {
                    if (annotationContainer.Children[i] is TextMarkupAnnotationView textMarkupView)
                    {
                        textMarkupView.PreserveSquigglyQualityOnZoom();
                    }
                }
            }
        }

        /// <summary>
        /// Invoke when the page is tapped when the annotation mode is Sticky note or Free text
        /// </summary>
        internal void OnAnnotationContainerTapped()
        {
            annotationsLoader?.OnAnnotationContainerTapped();
        }

        /// <summary>
        /// Invokes when the tap point is inside the sticky note.
        /// </summary>
        /// <param name="annotation">The sticky note annotation of which view is double tapped.</param>
        internal void OnStickyNoteDoubleTapped(Annotation annotation)
        {
            if (annotation is StickyNoteAnnotation stickyNote)
            {
                annotationsLoader?.OnStickyNoteDoubleTapped(stickyNote);
            }
        }

        /// <summary>
        /// Invokes when pointer is entered inside the sticky note view bounds.
        /// </summary>
        /// <param name="annotation">The sticky note annotation of which view is entered.</param>
        internal void OnStickyNotePointerEntered(Annotation annotation)
        {
            if (annotation is StickyNoteAnnotation stickyNote)
            {
                annotationsLoader?.OnStickyNotePointerEntered(stickyNote);
            }
        }

        /// <summary>
        /// Invokes when the sticky note is selected.
        /// </summary>
        /// <param name="annotation">The sticky note annotation which is selected.</param>
        internal void OnStickyNoteSelected(Annotation annotation)
        {
            if (annotation is StickyNoteAnnotation stickyNote)
            {
                annotationsLoader?.OnStickyNoteSelected(stickyNote);
            }
        }

        /// <summary>
        /// Invokes when the pointer is exited from the sticky note view bounds.
        /// </summary>
        internal void OnStickyNotePointerExited()
        {
            annotationsLoader?.OnStickyNotePointerExited();
        }

        /// <summary>
        /// Invokes when the tap point is inside the free text.
        /// </summary>
        /// <param name="annotation">The free text annotation of which view is double tapped.</param>
        internal void OnFreeTextDoubleTapped(Annotation annotation)
        {
            if (annotation is FreeTextAnnotation freeText)
            {
                annotationsLoader?.OnFreeTextDoubleTapped(freeText);
            }
        }

        /// <summary>
        /// Hides sticky notes during a zoom. The loader list is copied first, and every sticky note
        /// in it, not only this page's, is looked up in this page's container.
        /// </summary>
        private void OnZoomStarted(object sender, EventArgs e)
        {
            if (annotationsLoader != null && annotationContainer != null && annotationsLoader.Annotations != null)
            {
                var annotations = annotationsLoader.Annotations.ToList();

                foreach (var annotation in annotations)
                {
                    if (annotation is StickyNoteAnnotation stickyNote)
                    {
                        var annotView = annotationContainer.GetAnnotationView(stickyNote);
                        if (annotView is StickyNoteAnnotationView stickyView)
                        {
                            stickyView.IsVisible = false;
                        }
                    }
                }

                annotations.Clear();
            }
        }

        /// <summary>
        /// Shows this page's visible sticky notes again at scale 1/zoom so they keep their
        /// on-screen size; zoom 4 gives 0.25. Redaction marks of this page are then resized to the
        /// new zoom.
        /// </summary>
        private void OnZoomEnded(object sender, EventArgs e)
        {
            if (annotationContainer != null && annotationsLoader != null && m_viewportManager != null && annotationsLoader.Annotations != null)
            {
                var annotations = annotationsLoader.Annotations.ToList();
                double factor = 1 / m_viewportManager.ZoomFactor;

                foreach (var annotation in annotations)
                {
                    if (annotation is StickyNoteAnnotation stickyNote && !stickyNote.Hidden)
                    {
                        if (annotation.PageNumber == PageNumber)
                        {
                            var annotView = annotationContainer.GetAnnotationView(stickyNote);
                            if (annotView is StickyNoteAnnotationView stickyView)
                            {
                                stickyView.IsVisible = true;
                                stickyView.Scale = factor;
                            }
                        }
                    }
                }
                annotations.Clear();
            }

            if(annotationContainer != null && m_redactionManager != null && m_redactionManager.RedactionMarks != null && m_viewportManager != null)
            {
                foreach(var redaction in m_redactionManager.RedactionMarks)
                {
                    if(redaction.PageNumber == PageNumber)
                    {
                        annotationContainer.UpdateRedactionBounds(redaction);
                    }
                }
            }
        }

        /// <summary>
        /// In text-markup mode with continuous layout, zooming clears the current selection. Free
        /// text views of this page are redrawn, and redaction marks are resized to follow the zoom.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            if (annotationContainer != null && annotationsLoader != null && m_viewportManager != null && annotationsLoader.Annotations != null)
            {
                if(annotationsLoader.IsTextMarkupAnnotationMode && annotationsLoader.PageLayoutMode == PageLayoutMode.Continuous)
                {
                    ClearSelectionRectangles();
                    ClearTextSelectionTraces();
                }

                foreach (var annotation in annotationsLoader.Annotations)
                {
                    if (annotation is FreeTextAnnotation freeText)
                    {
                        if (annotation.PageNumber == PageNumber)
                        {
                            if (annotationContainer.GetAnnotationView(freeText) is InteractiveGraphicsView annotView)
                            {
                                annotView.InvalidateDrawable();
                            }
                        }
                    }
                }
            }

            if (annotationContainer != null && m_redactionManager != null && m_redactionManager.RedactionMarks != null && m_viewportManager != null)
            {
                foreach (var redaction in m_redactionManager.RedactionMarks)
                {
                    if (redaction.PageNumber == PageNumber)
                    {
                        annotationContainer.UpdateRedactionBounds(redaction);
                    }
                }
            }
        }

        /// <summary>
        /// True only when a container exists and it has not already handled the hyperlink click.
        /// </summary>
        internal bool CanInvokeHyperlinkEvent()
        {
            return annotationContainer != null && !annotationContainer.IsHyperlinkClickHandled;
        }

        /// <summary>
        /// Unloads only the annotation container; page images, subscriptions and manager references
        /// are left to Unload.
        /// </summary>
        internal void Dispose()
        {
            annotationContainer?.Unload();
        }
    }
}
