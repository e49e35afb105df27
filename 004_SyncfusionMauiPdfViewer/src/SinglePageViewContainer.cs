/*
 * Shows a PDF one page at a time by keeping three SinglePageScrollView slots side by side in a
 * horizontal stack and sliding the whole stack with TranslationX so that one slot is visible.
 * Intialize picks up to three zero-based page indexes around the requested page and records them
 * in m_currentPagesInLayout. Each index's position in that list is used as its child index, and
 * each slot is filled with a new PdfPageView on the dispatcher. GoToNextPage and GoToPreviousPage
 * move the stack by one child width and, away from the document ends, recycle the slot on the far
 * side so it is reloaded with the page beyond the new current one. The viewport, document, text,
 * search, redaction and annotation managers are assigned before pages are requested. Their events
 * then drive rendering, search highlighting, selection and annotation updates, mostly on the
 * PdfPageView found by page number among the three slots.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Internals;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using System;
using System.ComponentModel;

namespace Syncfusion.Maui.PdfViewer
{   
    /// <summary>
    /// Represents a container for rendering a single PDF page view.
    /// </summary>
    internal class SinglePageViewContainer : HorizontalStackLayout
    {
        #region Fields

        /// <summary>
        /// Width of the first child, recorded after each size change; it stays -1 until the first
        /// SizeChanged event.
        /// </summary>
        double m_previousWidth = -1;

        /// <summary>
        /// Set for the duration of a page turn in GoToNextPage or GoToPreviousPage, so a second
        /// turn requested while the animation is awaited is ignored instead of shifting the stack
        /// twice.
        /// </summary>
        bool m_isAsyncOperationRunning = false;

        PdfDocumentManager? m_documentManager;

        RedactionManager? m_redactionManager;

        AnnotationsLoader? m_annotationLoader;

        /// <summary>
        /// Zero-based indexes of the loaded pages, in slot order; GetChildIndex treats an entry's
        /// position as its child index. For current page 5 in the middle of a document it holds 3,
        /// 4, 5, which are pages 4, 5 and 6. It is null until the first RequestPage call.
        /// </summary>
        List<int>? m_currentPagesInLayout;

        /// <summary>
        /// Last selection-changed arguments passed to ShowContextMenu, kept so
        /// HighlightSelectedText can decide again whether to show the context menu when a page is
        /// re-rendered.
        /// </summary>
        TextSelectionChangedEventArgs? m_selectionChangedEventArgs;

        /// <summary>
        /// Created on the first word selection and reused for every later bubble-based selection.
        /// </summary>
        SelectionEndHelper? m_selectionEndHelper;

        TextInfoManager? m_textInfoManager;

        TextSearchManager? m_textSearchManager;

        /// <summary>
        /// Owning viewer; read for zoom mode, zoom factor, layout mode and annotation and redaction
        /// modes, and written when a slot's zoom factor changes.
        /// </summary>
        SfPdfViewer pdfViewer;

        #endregion                

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SinglePageViewContainer"/> class with specified width, height and minimum and maximum zoom factor.
        /// </summary>
        /// <param name="width">The width of the single page view.</param>
        /// <param name="height">The height of the single page view.</param>
        /// <param name="minZoomFactor"> The minimum zoom factor allowed for rendering the single page view.</param>
        /// <param name="maxZoomFactor"> The maximum zoom factor allowed for rendering the single page view.</param>
        /// <param name="pdfviewer">The <see cref="SfPdfViewer"/> instance associated with this single page view container.</param>
        internal SinglePageViewContainer(double width, double height, double minZoomFactor, double maxZoomFactor, SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            // Exactly three scroll views are created here. Page turns reuse them by moving them
            // between the ends of Children and reloading their content, so the array order and the
            // child order can differ until ResetChildrenPosition restores it.
            Pages = new SinglePageScrollView[3];
            for (int i = 0; i < Pages.Length; i++)
            {
                // Each slot starts with the given size and zoom limits and the viewer's flow
                // direction.
                Pages[i] = new(width, height);
                Pages[i].MinZoomFactor = minZoomFactor;
                Pages[i].MaxZoomFactor = maxZoomFactor;
                // Each slot reports zoom and viewport size changes to the viewer, and finished
                // zooms to the viewport manager, through the handlers below.
                Pages[i].PropertyChanged += SinglePage_PropertyChanged;
                Pages[i].ZoomEnded += SinglePageViewContainer_ZoomEnded;
                Pages[i].FlowDirection = pdfviewer.FlowDirection;
                Children.Add(Pages[i]);
            }

            // Resizing the container re-applies the child widths and the translation that shows
            // the current page.
            SizeChanged += OnSizeChanged;
        }

        #endregion

        #region Redaction

        /// <summary>
        /// Forwards a redaction mode change to the page view in each of the three slots; slots
        /// without a PdfPageView are skipped.
        /// </summary>
        private void OnRedactionModeChanged(object? sender, EventArgs e)
        {
            if (Children.Count > 0)
            {
                for (int i = 0; i < Pages.Length; i++)
                {
                    if (Pages[i] is SinglePageScrollView singlePage)
                    {
                        var pdfPage = singlePage.Content as PdfPageView;
                        pdfPage?.OnRedactionModeChanged(sender);
                    }
                }
            }
        }
        #endregion

        #region Zoom Handling

        /// <summary>
        /// Once a zoom gesture finishes, the viewport manager takes the slot's final zoom factor,
        /// and annotations are refreshed so they are redrawn at the new scale.
        /// </summary>
        private void SinglePageViewContainer_ZoomEnded(object? sender, Core.Internals.ZoomEventArgs e)
        {
            if (m_viewportManager != null)
                m_viewportManager.ZoomFactor = e.ZoomFactor;

            m_annotationLoader?.RefreshAnnotations();
        }

        /// <summary>
        /// Keeps the viewer in step with the slots. A ZoomFactor change is copied to the viewer,
        /// and a change of viewport width or height re-applies the viewer's current zoom mode so
        /// fit modes follow the new size. Other properties are ignored.
        /// </summary>
        private void SinglePage_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            SinglePageScrollView? singlePageScrollView = sender as SinglePageScrollView;

            if (singlePageScrollView != null)
            {
                if (e.PropertyName == "ZoomFactor")
                {
                    pdfViewer.ZoomFactor = singlePageScrollView.ZoomFactor;
                }
                else if (e.PropertyName == "ViewportWidth" || e.PropertyName == "ViewportHeight")
                    pdfViewer.AdjustZoomForZoomMode(pdfViewer.ZoomMode);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when the size of the view is changed. Resizes and positions the children accordingly.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSizeChanged(object? sender, EventArgs e)
        {
            // Widths must be updated before PositionChildren, which offsets the stack by the
            // container Width to show the current slot.
            ResizeChildren();
            PositionChildren();
            m_previousWidth = Children[0].Width;
        }

        /// <summary>
        /// Set width and height on size allocated.
        /// </summary>
        /// <param name="width"> The width of the single page view.</param>
        /// <param name="height">The height of the single page view.</param>
        internal void PdfViewerSizeAllocated(double width, double height)
        {
            // Every slot gets the same requested size, so each page turn moves the stack by the
            // same distance.
            foreach (SinglePageScrollView item in Pages)
            {
                item.WidthRequest = width;
                item.HeightRequest = height;
            }

            // Only the container's height is requested here; its width is not set.
            HeightRequest = height;
        }
#region Selection
        /// <summary>
        /// To activate a container.
        /// </summary>
        internal void Activate()
        {
            foreach (SinglePageScrollView item in Pages)
            {
                item.Activate();
            }
        }

        /// <summary>
        /// Stored for AddChild, which passes it to each new PdfPageView, and for the selection
        /// handlers; its events are subscribed only by WireSelectionEvents.
        /// </summary>
        internal void AssignTextInfoManager(TextInfoManager textInfoManager)
        {
            m_textInfoManager = textInfoManager;
        }

        /// <summary>
        /// Handles a word selection. It creates the selection-end helper on first use, attaches the
        /// selection ends to the current page, and marks the selection as bubble based so
        /// HighlightSelectedText re-adds the ends after the page renders. Nothing happens if the
        /// sender isn't a TextInfoManager or the current page isn't loaded.
        /// </summary>
        private void OnWordSelected(object? sender, EventArgs e)
        {
            TextInfoManager? textInfoManager = sender as TextInfoManager;
            if (textInfoManager == null)
                return;
            if (m_selectionEndHelper == null)
            {
                m_selectionEndHelper = new SelectionEndHelper();

                if (m_textInfoManager != null)
                    m_selectionEndHelper.AssignTextInfoManager(m_textInfoManager);
            }

            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
            {
                pdfPage?.AddSelectionEnds(m_selectionEndHelper);
                textInfoManager.IsSelectionBubbleBased = true;
            }
        }

        /// <summary>
        /// Reverses OnWordSelected on the current page: it removes the highlight rectangles,
        /// context menu and selection ends and clears the bubble-based flag. The flag stays set if
        /// the current page isn't loaded.
        /// </summary>
        private void OnSelectionClearRequested(object? sender, EventArgs e)
        {
            TextInfoManager? textInfoManager = sender as TextInfoManager;
            if (textInfoManager == null)
                return;

            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
            {
                pdfPage.ClearSelectionRectangles();
                pdfPage.ClearContextMenu();
                pdfPage.RemoveSelectionEnds();
                textInfoManager.IsSelectionBubbleBased = false;
            }
        }

        /// <summary>
        /// Same clearing as OnSelectionClearRequested, but without touching the text info manager's
        /// bubble-based flag.
        /// </summary>
        internal void RemoveTextSelection()
        {
            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
            {
                pdfPage.ClearSelectionRectangles();
                pdfPage.ClearContextMenu();
                pdfPage.RemoveSelectionEnds();
            }
        }

        /// <summary>
        /// The arguments are stored before the null check so a later re-render can reuse them; the
        /// menu is shown only when no handler has marked the event Handled.
        /// </summary>
        internal void ShowContextMenu(TextSelectionChangedEventArgs e)
        {
            m_selectionChangedEventArgs = e;
            if (m_textInfoManager == null)
                return;

            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null && !e.Handled)
            {
                pdfPage.ShowContextMenu();
            }
        }

        /// <summary>
        /// Unsubscribes the selection and search handlers, including CurrentMatchChanged, which
        /// OnSearchStarted and InvokeMatchingTextChanged add.
        /// </summary>
        internal void UnwireSelectionAndTextSearchEvents()
        {
            if (m_textInfoManager != null)
            {
                m_textInfoManager.SelectionClearRequested -= OnSelectionClearRequested;
                m_textInfoManager.WordSelected -= OnWordSelected;
            }
            if (m_textSearchManager != null)
            {
                m_textSearchManager.SearchEnded -= OnSearchEnded;
                m_textSearchManager.CurrentMatchChanged -= OnCurrentMatchChanged;
                m_textSearchManager.SearchStarted -= OnSearchStarted;
            }
        }

        /// <summary>
        /// Depends on AssignTextInfoManager having been called first; with no manager assigned it
        /// does nothing.
        /// </summary>
        internal void WireSelectionEvents()
        {
            if (m_textInfoManager != null)
            {
                m_textInfoManager.SelectionClearRequested += OnSelectionClearRequested;
                m_textInfoManager.WordSelected += OnWordSelected;
            }
        }

        /// <summary>
        /// Finds the loaded page view with the given one-based page number by checking the three
        /// slots. It returns null when that page isn't currently loaded, and callers use that to
        /// skip work or fall back.
        /// </summary>
        private PdfPageView? GetPage(int pageNumber)
        {
            foreach (SinglePageScrollView item in Pages)
            {
                if (item.Content is PdfPageView pdfPage && pdfPage.PageNumber == pageNumber)
                    return pdfPage;
            }

            return null;
        }
#endregion
        /// <summary>
        /// Gets or sets the viewport manager responsible for managing viewport-related operations.
        /// </summary>
        internal ViewportManager? m_viewportManager { get; set; }

        /// <summary>
        /// Resizes the children according to the width and height of the single page view.
        /// </summary>
        private void ResizeChildren()
        {
            // Each child's requested width is set to the first child's current width, so all slots
            // share one width after the container is resized.
            if (Children.Count > 0)
            {
                for (int i = 0, childrenCount = Children.Count; i < childrenCount; i++)
                {
                    if (Children[i] is View pdfPage)
                        pdfPage.WidthRequest = Children[0].Width;
                }
            }
        }

        /// <summary>
        /// Positions the children according to the width and height of the single page view.
        /// </summary>
        private void PositionChildren()
        {
            // Picks the slot to show: translation 0 shows the first slot for page 1, and -Width
            // shows the middle slot for any page between the first and last. The last page of a
            // multi-page document gets -(Children.Count - 1) × Width, the last slot. For example,
            // with Width 400 and three children, a middle page gives -400 and the last page -800.
            TranslationX = 0;
            TranslationX = CurrentPageNumber != 1 && CurrentPageNumber != m_viewportManager?.PageCount ? -Width : TranslationX;
            // The last-page rule runs after the middle rule and overrides it; with a single page
            // the 0 from the first step is kept.
            TranslationX = CurrentPageNumber == m_viewportManager?.PageCount && PageCount > 1 ? -((this.Children.Count - 1) * (this.Width)) : this.TranslationX;
        }

        /// <summary>
        /// Assigns a viewport manager to the single page view container.
        /// </summary>
        /// <param name="viewportManager">The viewport manager to be assigned..</param>
        internal void AssignViewportManager(ViewportManager? viewportManager)
        {
            m_viewportManager = viewportManager;

            if (m_viewportManager != null)
            {
                // Marks the viewport manager as driving single-page layout before each slot
                // receives it.
                m_viewportManager.IsSinglePageView = true;

                foreach (SinglePageScrollView item in Pages)
                {
                    item.AssignViewportManager(m_viewportManager);
                    item.AssignSinglePageViewPort(m_viewportManager);
                }

                if (m_viewportManager != null)
                {
                    // PageContentsRequested triggers rendering of the laid-out pages, and
                    // ViewportChanged triggers viewport-region rendering for the current page.
                    m_viewportManager.PageContentsRequested += OnPageContentsRequested;
                    m_viewportManager.ViewportChanged += OnViewportChanged;
                }
            }
        }
        /// <summary>
        /// On each viewport change only the current page is asked to render its visible region, and
        /// only when it reports that viewport rendering is required; the neighbouring slots are
        /// left as they are.
        /// </summary>
        private void OnViewportChanged(object? sender, EventArgs e)
        {
            if (m_currentPagesInLayout == null)
                return;
            for (int i = 0; i < m_currentPagesInLayout.Count; i++)
            {
                var index = GetChildIndex(m_currentPagesInLayout[i]);
                // A slot is used only when the list position lies within Children and the slot
                // holds a page view.
                if (index != -1 && Children.Count > index && Children[index] is SinglePageScrollView item && item.Content is PdfPageView pdfPage)
                {
                    if (pdfPage != null && pdfPage != null && CurrentPageNumber == pdfPage.PageNumber)
                    {
                        if (pdfPage.IsViewportRenderingRequired)
                        {
                            if (pdfPage != null)
                                pdfPage.RenderViewportRegion();
                        }
                    }
                }
            }

        }

        #region Cache clear and unload
        /// <summary>
        /// Unloads the single page view container and clears associated cache.
        /// </summary>
        internal void Unload()
        {
            // Clear the cache
            m_currentPagesInLayout?.Clear();
            // Clearing the list first makes later lookups by page index return -1 until pages are
            // requested again; the slots themselves are unloaded through the dispatcher.
            DispatcherUtils.Dispatch(this, UnloadChildren);
        }

        /// <summary>
        /// Unloads each slot's page view, from the last child to the first, and collapses its
        /// requested size to zero; the scroll views stay in Children for reuse.
        /// </summary>
        private void UnloadChildren()
        {
            int childrenCount = this.Children.Count;

            for (int i = childrenCount - 1; i >= 0; i--)
            {
                if (this.Children[i] is SinglePageScrollView item)
                {
                    if (item.Content is PdfPageView pdfPage)
                    {
                        // Unload the PDF page view
                        pdfPage.Unload();
                        item.Content.HeightRequest = 0;
                        item.Content.WidthRequest = 0;
                    }
                }
            }
        }


        /// <summary>
        /// Only the current page's annotation container is cleared.
        /// </summary>
        internal void ClearAnnotationViews()
        {
            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
                pdfPage.ClearAnnotationContainer();
        }

        #endregion


        /// <summary>
        /// Subscribes to redaction mode changes; Dispose removes this handler.
        /// </summary>
        internal void AssignRedactionManager(RedactionManager redactionManager)
        {
            m_redactionManager = redactionManager;
            if (m_redactionManager != null)
            {
                m_redactionManager.RedactionModeChanged += OnRedactionModeChanged;
            }
        }

        /// <summary>
        /// Assigns the document manager
        /// </summary>
        /// <param name="documentManager"></param>
        internal void AssignDocumentManager(PdfDocumentManager documentManager)
        {
            // The annotations loader is taken from the document manager, so it stays null when the
            // manager is null.
            this.m_documentManager = documentManager;
            m_annotationLoader = m_documentManager?.annotationsLoader;
        }

        /// <summary>
        /// Only SearchStarted and SearchEnded are subscribed here; CurrentMatchChanged is added
        /// when a search starts and removed when it ends.
        /// </summary>
        internal void AssignTextSearchManager(TextSearchManager searchManager)
        {
            m_textSearchManager = searchManager;

            if (m_textSearchManager != null)
            {
                m_textSearchManager.SearchStarted += OnSearchStarted;
                m_textSearchManager.SearchEnded += OnSearchEnded;
            }
        }

        /// <summary>
        /// Navigates to the next page of the PDF in the single page view container.
        /// </summary>
        /// <param name="previousX">The previous X-coordinate of the page.</param>
        /// <returns>The task.</returns>
        internal async Task GoToNextPage(float previousX)
        {
            // Moves forward only when a next page exists, a viewport manager is assigned and no
            // other page turn is running; otherwise the call returns without effect.
            if (CurrentPageNumber < m_documentManager?.PageCount && m_viewportManager != null && !m_isAsyncOperationRunning)
            {
                // The target translation is one child width further left than previousX; for
                // example, previousX -400 with a 400-wide child gives -800.
                var width = previousX - (float)Children[0].Width;
                m_isAsyncOperationRunning = true;

                // When the page was reached by the scroll head, or zoom persists across pages, the
                // stack jumps to the target without animation; otherwise it slides there over 100
                // ms. The y argument evaluates to 0 in both cases.
                if (IsMovedByScrollHead || pdfViewer.PersistZoomOnPageChange)
                {
                    TranslationX = width;
                }
                else
                {
                    await this.TranslateToAsync(width, (this.Y != 0) ? 0 : this.Y, 100, Easing.Default);
                }

                // Away from the ends, the leftmost slot is recycled to the right and reloaded,
                // then the translation moves back one child width so the same page stays on
                // screen. Continuing the example, -800 becomes -400, the middle slot again. With
                // 10 pages, turning from 2 to 3 drops page 1 and loads page 4, while turns from 1
                // to 2 and from 9 to 10 only slide.
                if (this.CurrentPageNumber > 1 && this.CurrentPageNumber < this.m_documentManager.PageCount - 1)
                {
                    ArrangeChildren(true);
                    double roundedX = Math.Round(TranslationX) + Math.Round(Children[0].Width);
                    TranslationX = roundedX;
                }

                // The guard is released before the page number advances, so the state updates
                // below run after any animation has finished.
                m_isAsyncOperationRunning = false;
                CurrentPageNumber++;
                // The layout list is rewritten only for pages strictly between 2 and the page
                // count.
                ChangeCurrentPagesInLayout(CurrentPageNumber);

                m_viewportManager.SetCurrentPageNumber(CurrentPageNumber, true);
                // With the default zoom mode and no zoom persistence, the page just left is zoomed
                // back to factor 1.
                if (pdfViewer.ZoomMode == ZoomMode.Default && !pdfViewer.PersistZoomOnPageChange)
                    ResetZoomState(CurrentPageNumber - 1);
                ResetScrollData();
            }
        }

        /// <summary>
        /// Navigates to the previous page of the single page view container.
        /// </summary>
        /// <param name="previousX">The X-coordinate of the previous page position.</param>
        /// <returns>The task.</returns>
        internal async Task GoToPreviousPage(float previousX)
        {
            // Mirror of GoToNextPage: it needs a page before the current one, a viewport manager
            // and no page turn in progress.
            if (CurrentPageNumber > 1 && m_viewportManager != null && !m_isAsyncOperationRunning)
            {
                // The target translation is one child width further right; for example, previousX
                // -400 with a 400-wide child gives 0.
                var width = previousX + (float)Children[0].Width;
                m_isAsyncOperationRunning = true;
                if (IsMovedByScrollHead || pdfViewer.PersistZoomOnPageChange)
                {
                    TranslationX = width;
                }
                else
                {
                    await this.TranslateToAsync(width, (this.Y != 0) ? 0 : this.Y, 100, Easing.Default);
                }

                // The rightmost slot is recycled to the front and loaded with the page two before
                // the current one, then the translation moves one width left to keep the view
                // steady. With 10 pages, turning from 9 to 8 loads page 7 and turning from 3 to 2
                // loads page 1. Turns from 10 to 9 or from 2 to 1 only slide.
                if (CurrentPageNumber > 2 && CurrentPageNumber < m_documentManager?.PageCount)
                {
                    ArrangeChildren(false);
                    double roudedX = Math.Round(TranslationX) - Math.Round(Children[0].Width);
                    TranslationX = roudedX;
                }

                m_isAsyncOperationRunning = false;
                CurrentPageNumber--;
                m_viewportManager.SetCurrentPageNumber(CurrentPageNumber, true);

                ChangeCurrentPagesInLayout(CurrentPageNumber);
                // With the default zoom mode and no zoom persistence, the page just left, now the
                // next page, is reset to zoom factor 1.
                if (pdfViewer.ZoomMode == ZoomMode.Default && !pdfViewer.PersistZoomOnPageChange)
                    ResetZoomState(CurrentPageNumber + 1);

                ResetScrollData();
            }
        }

        /// <summary>
        /// Scrolls every slot whose vertical offset is above zero back to the origin without
        /// animation, so a newly shown page starts at its top; the returned tasks are not awaited.
        /// </summary>
        private void ResetScrollData()
        {
            foreach (SinglePageScrollView item in Pages)
            {
                if (item.ScrollY > 0)
                    item.ScrollToAsync(0, 0, false);
            }
        }

        /// <summary>
        /// Rewrites the laid-out indexes to the zero-based previous, current and next pages, so
        /// page 5 gives 3, 4, 5. For pages 1 and 2 and for the last page the list is left
        /// unchanged.
        /// </summary>
        private void ChangeCurrentPagesInLayout(int pageNumber)
        {
            if (m_currentPagesInLayout != null && pageNumber > 2 && pageNumber < (m_viewportManager?.PageCount))
            {
                m_currentPagesInLayout.Clear();
                m_currentPagesInLayout.Add(pageNumber - 2);
                m_currentPagesInLayout.Add(pageNumber - 1);
                m_currentPagesInLayout.Add(pageNumber);
            }
        }

        /// <summary>
        /// Zooms the slot showing the given one-based page back to factor 1, anchored at its
        /// current scroll position, if that slot is zoomed. Every non-null slot is then given focus
        /// in turn.
        /// </summary>
        internal void ResetZoomState(int pageNumber)
        {
            SinglePageScrollView? item;
            foreach (SinglePageScrollView singlePage in Pages)
            {
                if (singlePage != null)
                {
                    item = singlePage;
                    if (item.Content is PdfPageView pdfPage)
                    {
                        if (pdfPage.PageNumber == pageNumber && item.ZoomFactor != 1)
                            item.ZoomTo(1, new Point(item.ScrollX, item.ScrollY));
                    }
                    item.Focus();
                }
            }
        }
        /// <summary>
        /// true moves the first child to the end for a forward turn, and false moves the last child
        /// to the front for a backward turn. GetUpdateContent removes and reloads the slot before
        /// it is reinserted. Nothing happens with no children or no viewport manager.
        /// </summary>
        private void ArrangeChildren(bool isLeft)
        {
            if (Children.Count > 0 && (m_viewportManager != null))
            {
                if (isLeft)
                {
                    var scrollView = GetUpdateContent(0);
                    Children.Add(scrollView);
                }
                else
                {
                    var scrollView = GetUpdateContent(Children.Count - 1);
                    Children.Insert(0, scrollView);
                }
            }
        }

        /// <summary>
        /// Applies single-page layout to the annotation containers already inside the page view;
        /// Page_ChildAdded handles containers added later.
        /// </summary>
        void SetAnnotationContainerPageLayoutMode(PdfPageView pdfPage)
        {
            //Set the layout mode for the Children in AnnotationContainer
            ////This is done for to arrange the Children  as a single page view at the center of the viewport.
            for (int i = 0; i < pdfPage.Children.Count; i++)
            {
                if (pdfPage.Children[i] is AnnotationContainerExt container)
                    container.PageLayoutMode = PageLayoutMode.Single;
            }
        }

        /// <summary>
        /// Sets the flow direction.
        /// </summary>
        /// <param name="flowDirection"></param>
        internal void SetFlowDirection(FlowDirection flowDirection)
        {
            m_textInfoManager?.UpdateDirection(flowDirection);
        }

        /// <summary>
        /// Method to update the content of given scroll view container
        /// </summary>
        /// <param name="childIndex">Indicate scroll view container index</param>
        ///<returns>Content updated scroll view for the document data</returns>
        internal SinglePageScrollView? GetUpdateContent(int childIndex)
        {
            // The slot is detached from Children here, and the caller reinserts it at the opposite
            // end.
            SinglePageScrollView? scrollView = this.Children[childIndex] as SinglePageScrollView;
            this.Children.Remove(scrollView);

            PdfPageView? pdfPage = scrollView?.Content as PdfPageView;

            // The page's rendered content, annotation container, selection rectangles, context
            // menu and selection ends are cleared, and a busy indicator is started, before the
            // view is reused for another page.
            pdfPage?.RemoveContent();
            pdfPage?.StartShowBusy();
            pdfPage?.ClearAnnotationContainerInstance();
            pdfPage?.ClearSelectionRectangles();
            pdfPage?.ClearContextMenu();
            pdfPage?.RemoveSelectionEnds();

            // The new page number comes from the viewport manager's current page, which callers
            // have not yet advanced: the first slot gets the page two ahead and the last slot the
            // page two behind. A last slot keeps its old number when the current page is 2 or
            // lower.
            if ((pdfPage != null) && (m_viewportManager != null))
            {
                //Update pageNumber based on the ScrollView to be re-used
                //For ScrollView at initial position
                if (childIndex == 0)
                    pdfPage.PageNumber = m_viewportManager.CurrentPageNumber + 2;
                //For ScrollView at last position
                else if (childIndex != 0 && m_viewportManager.CurrentPageNumber > 2)
                    pdfPage.PageNumber = m_viewportManager.CurrentPageNumber - 2;

                // PageIndex is zero-based, one less than PageNumber; for example, page 7 gets
                // index 6.
                if (scrollView != null)
                    scrollView.PageIndex = pdfPage.PageNumber - 1;

                // The slot is resized to the new page's bounds before rendering, then that page's
                // form fields and annotations are loaded into it.
                UpdateContentSize(pdfPage, scrollView);
                pdfPage.RenderContent();

                if (m_annotationLoader != null)
                {
                    m_annotationLoader.RenderFormFields(pdfPage);
                    m_annotationLoader.RenderAnnotations(pdfPage);
                }

                SetAnnotationContainerPageLayoutMode(pdfPage);
            }
            return scrollView;
        }

        /// <summary>
        /// This method updates the size of the content based on the specified scroll view and PDF page.
        /// </summary>
        /// <param name="pdfPage">The PDF page to update.</param>
        /// <param name="updatableChild">The scroll view to update.</param>
        private void UpdateContentSize(PdfPageView pdfPage, SinglePageScrollView? updatableChild)
        {
            // The page view's own bounds are used only when the viewport manager has no per-page
            // bounds list; otherwise the entry at the zero-based index PageNumber - 1 is taken.
            Rect pageBounds = pdfPage.Bounds;

            if (m_viewportManager != null && m_viewportManager.PagesBoundsInfo != null)
                pageBounds = m_viewportManager.PagesBoundsInfo[pdfPage.PageNumber - 1];

            updatableChild?.UpdateContentSize(pageBounds.Width, pageBounds.Height);
            LayoutView(pdfPage, pageBounds);
        }

        /// <summary>
        /// Layouts the pages for the given page number and defines the children based on it.
        /// </summary>
        /// <param name="pageNumber">The page number to layout the pages.</param>
        internal void Intialize(int pageNumber, bool isRenderRequired = false)
        {
            // Collects up to three zero-based indexes around the requested one-based page. Pages 1
            // or 0 give 0, 1, 2; the last page n gives n-3, n-2, n-1; any other page p gives p-2,
            // p-1, p. In a 10-page document, page 5 gives 3, 4, 5 and page 10 gives 7, 8, 9.
            // Entries past a short document are not added, and with exactly two pages the
            // last-page case yields -1, which AddChild skips.
            List<int> pageIndexes = [];
            if (pageNumber == 1 || pageNumber == 0)
            {
                pageIndexes.Add(0);
                if (m_viewportManager?.PageCount > 1)
                    pageIndexes.Add(1);
                if (m_viewportManager?.PageCount > 2)
                    pageIndexes.Add(2);
            }
            else if (pageNumber == m_viewportManager?.PageCount)
            {
                pageIndexes.Add(pageNumber - 3);
                if (m_viewportManager?.PageCount > 1)
                {
                    pageIndexes.Add(pageNumber - 2);
                    pageIndexes.Add(pageNumber - 1);
                }
            }
            else
            {
                pageIndexes.Add(pageNumber - 2);
                if (m_viewportManager?.PageCount > 1)
                    pageIndexes.Add(pageNumber - 1);
                if (m_viewportManager?.PageCount > 2)
                    pageIndexes.Add(pageNumber);
            }

            // From here on, zero is treated as page 1.
            if (pageNumber == 0)
                pageNumber++;

            CurrentPageNumber = pageNumber;
            if (m_viewportManager != null)
            {
                // The container and the viewport manager take the page count and current page
                // before the slots are positioned, because PositionChildren compares against both.
                PageCount = (int)m_viewportManager.PageCount;
                m_viewportManager.IsSinglePageView = true;
                m_viewportManager.CurrentPageNumber = pageNumber;
            }

            // The loaded slots' rendered content is dropped before they are refilled; with two or
            // fewer pages it is kept.
            if (m_viewportManager != null && m_viewportManager?.PageCount > 2)
                RemoveContent();

            // On the dispatcher, the children are put back in Pages array order, because
            // RequestPages and AddChild fill slots by array index. The stack is then translated to
            // show the current page.
            DispatcherUtils.Dispatch(this, () =>
            {
                ResetChildrenPosition();
                PositionChildren();
            });


            // The list is rebuilt by RequestPage, so its positions follow the new slot
            // assignments.
            if (m_currentPagesInLayout != null)
                m_currentPagesInLayout.Clear();
            RequestPages(pageIndexes);
            // The render flag is passed through; UpdatePageForScrollHeadMove passes true and the
            // search handlers pass false.
            m_viewportManager?.SetCurrentPageNumber(CurrentPageNumber, isRenderRequired);
        }

        /// <summary>
        /// Re-applies the viewer's zoom mode. Unless the mode is Default, it then zooms the slot
        /// whose page number matches to the viewer's resulting zoom factor at its current scroll
        /// position.
        /// </summary>
        private void AdjustZoomModeInSinglePage(int pageNumber)
        {
            pdfViewer.AdjustZoomForZoomMode(pdfViewer.ZoomMode);
            foreach (SinglePageScrollView item in Pages)
            {
                if (item.Content is PdfPageView pdfPage && pdfPage.PageNumber == pageNumber)
                {
                    if (pdfViewer.ZoomMode != ZoomMode.Default)
                        item.ZoomTo(pdfViewer.ZoomFactor, new Point(item.ScrollX, item.ScrollY));
                }
            }
        }

        /// <summary>
        /// Applies the viewer's current zoom factor to the slot showing the given page, so the zoom
        /// level carries over when PersistZoomOnPageChange is set.
        /// </summary>
        private void PersistOnZoomChange(int pageNumber)
        {
            foreach (SinglePageScrollView item in Pages)
            {
                if (item.Content is PdfPageView pdfPage && pdfPage.PageNumber == pageNumber)
                {
                    item.ZoomTo(pdfViewer.ZoomFactor, new Point(item.ScrollX, item.ScrollY));
                }
            }
        }

        /// <summary>
        /// The i-th index goes to the i-th slot in Pages; Intialize supplies at most three. The
        /// caller's list is cleared afterwards, while m_currentPagesInLayout keeps its own copy of
        /// the indexes.
        /// </summary>
        private void RequestPages(List<int> pageIndexes)
        {
            for (int i = 0; i < pageIndexes.Count; i++)
            {
                Pages[i].PageIndex = pageIndexes[i];
                var pageIndex = pageIndexes[i];
                RequestPage(pageIndex);
            }

            pageIndexes.Clear();
        }

        /// <summary>
        /// The index is recorded at once, so its position in m_currentPagesInLayout matches its
        /// slot; the view itself is built later on the dispatcher.
        /// </summary>
        private void RequestPage(int pageIndex)
        {
            if (m_currentPagesInLayout == null)
                m_currentPagesInLayout = new List<int>();
            m_currentPagesInLayout?.Add(pageIndex);
            DispatcherUtils.Dispatch(this, () => AddChild(pageIndex));
        }

        /// <summary>
        /// Returns without effect when the viewport manager or its page bounds are missing, or the
        /// index lies outside the bounds list, which covers the -1 that Intialize can produce.
        /// </summary>
        internal void AddChild(int pageIndex)
        {
            if (!(m_viewportManager != null && m_viewportManager.PagesBoundsInfo != null && pageIndex >= 0) || !(pageIndex < m_viewportManager.PagesBoundsInfo.Count))
                return;
            
            Rect pageBounds = m_viewportManager.PagesBoundsInfo[pageIndex];
            // The viewer's initializing flag is raised only while the page view is built and
            // attached, and is cleared at the end of the method.
            pdfViewer.IsSinglePageScrollViewInitializing = true;
            // Page numbers are one-based, so index 0 becomes page 1.
            var pdfPage = new PdfPageView() { PageNumber = pageIndex + 1 };
            pdfPage.StartShowBusy();
            pdfPage.AssignViewportManager(m_viewportManager);
            pdfPage.AssignDocumentManager(m_documentManager);
            pdfPage.AssignTextInfoManager(m_textInfoManager);

            pdfPage.AssignAnnotationsLoader(m_annotationLoader);
            
            if(m_redactionManager  != null)
            {
                pdfPage.AssignRedactionManager(m_redactionManager);
            }
            if (m_currentPagesInLayout != null)
            {
                // The slot is found by the index's position in the layout list, which RequestPage
                // filled in the same order as the Pages array.
                int i = m_currentPagesInLayout.IndexOf(pageIndex);
                Pages[i].Content = pdfPage;
                Pages[i]?.UpdateContentSize(pageBounds.Width, pageBounds.Height);
                if (pdfPage != null && Pages[i] != null)
                {
                    LayoutView(pdfPage, pageBounds);
                    // ChildAdded lets annotation containers and page content added later receive
                    // single-page layout and the right zoom.
                    pdfPage.ChildAdded += Page_ChildAdded;
                }
            }

            // The rotation of the loaded document page is copied to the view.
            if (m_documentManager != null && m_documentManager.LoadedDocument != null && pdfPage != null)
            {
                PdfPageBase pdfPageBase = m_documentManager.LoadedDocument.Pages[pageIndex];
                pdfPage.PdfPageRotateAngle = pdfPageBase.Rotation;
            }

            pdfViewer.IsSinglePageScrollViewInitializing = false;
        }

        /// <summary>
        /// For page content added to a page view, a non-default zoom mode is re-applied first;
        /// otherwise a persisted zoom factor is applied. Annotation containers only get single-page
        /// layout.
        /// </summary>
        private void Page_ChildAdded(object? sender, ElementEventArgs e)
        {
            //Set the layout mode for the Children in AnnotationContainer
            ////This is done for to arrange the Children  as a single page view at the center of the viewport.
            PdfPageView? pdfPage = sender as PdfPageView;

            if (pdfPage != null)
            {
                if (e.Element is AnnotationContainerExt container)
                {
                    container.PageLayoutMode = PageLayoutMode.Single;
                }
                else if (e.Element is PdfPageContentView && pdfViewer.ZoomMode != ZoomMode.Default)
                    AdjustZoomModeInSinglePage(pdfPage.PageNumber);
                else if (e.Element is PdfPageContentView && pdfViewer.PersistZoomOnPageChange)
                    PersistOnZoomChange(pdfPage.PageNumber);
            }
        }

        /// <summary>
        /// LayoutView method to arrange the view based on pageBounds
        /// </summary>
        /// <param name="view">View to be arranged</param>
        /// <param name="pageBounds">pageBounds of the PdfPageView</param>
        internal void LayoutView(View view, Rect pageBounds)
        {
            // Uses 0.5 for x and y and the page's pixel width and height; these attached
            // AbsoluteLayout bounds take effect only when the view's parent is an AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(view, new Rect(0.5, 0.5, pageBounds.Width, pageBounds.Height));
        }

        /// <summary>
        /// Updates the view port's zoom factor to the single page scroll view content.
        /// </summary>
        private void UpdateViewPortZoomFactor()
        {
            // The slot whose zero-based PageIndex plus one equals the current page supplies the
            // zoom factor; if none matches, the viewport manager is unchanged.
            foreach (SinglePageScrollView item in Pages)
            {
                if (item != null && item.PageIndex + 1 == CurrentPageNumber)
                {
                    if (m_viewportManager != null)
                        m_viewportManager.ZoomFactor = item.ZoomFactor;
                }
            }
        }

        /// <summary>
        /// Updates the page while scrolling using the ScrollHead functionality.
        /// </summary>
        /// <param name="pageNumber">The page number to update.</param>
        internal void UpdatePageForScrollHeadMove(int pageNumber)
        {
            // The flag makes later page turns jump to their target without animation, and the
            // container is rebuilt around the chosen page with rendering requested.
            IsMovedByScrollHead = true;
            Intialize(pageNumber, true);
        }

        /// <summary>
        /// This method is invoked when the ScrollHead is released after dragging with mouse or finger.
        /// </summary>
        internal void OnScrollHeadReleased()
        {
            var zoomFactor = pdfViewer.ZoomFactor;
            // The current page is sent to the viewport manager without a render request, then
            // fit-type zoom modes are re-applied, and the viewer restores its zoom if zoom
            // persistence is on.
            m_viewportManager?.SetCurrentPageNumber(CurrentPageNumber, false);
            //Need to adjust the zoom factor while scrolling through scroll head on the single page mode for zoom mode is fitpage or fitwidth
            if (pdfViewer.ZoomMode != ZoomMode.Default)
                pdfViewer.AdjustZoomForZoomMode(pdfViewer.ZoomMode);
            if (pdfViewer.PersistZoomOnPageChange)
                pdfViewer.PreserveZoomwhenPageChangeScrollhead();
        }

        #region Erasing annotations
        /// <summary>
        /// This method is invoked when the annotation is ink annotation and invoked the BeginErase method. It updates the Erasing Ink Annotation.
        /// </summary>
        /// <param name="annotation">Represents the ink annotation which stores the point collection.</param>
        /// <param name="touchPoint">Represents the current touch position.</param>
        internal void EraseInkPoints(Annotation annotation, PointF touchPoint, float eraserThickness)
        {
            // Erasing affects only the current page; nothing happens if it isn't loaded.
            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
            {
                pdfPage.EraseInkPoints(annotation, touchPoint, eraserThickness);
            }
        }

        /// <summary>
        /// This method is invoked when the ink annotation eraser thickness change.
        /// </summary>
        /// <param name="pageNumber"> Represents the current page on which eraser thickness is changed.</param>
        internal void InkEraserThicknessChanged(int pageNumber)
        {
            // Acts on the current page's view.
            var pdfPage = GetPage(CurrentPageNumber);
            if (pdfPage != null)
                pdfPage.UpdateInkEraserThickness();
        }
        #endregion
        #region Search
        /// <summary>
        /// Clears unconfirmed ink from all three slots, not only the current page.
        /// </summary>
        internal void ClearUnconfirmedInkAnnotation()
        {
            foreach (SinglePageScrollView item in Pages)
            {
                if (item.Content is PdfPageView pdfPage)
                    pdfPage.ClearUnConfirmedInk();
            }
        }
        /// <summary>
        /// Marks the annotation loader as searching and subscribes to match changes. When the first
        /// match lies on another page, it rebuilds the layout around that page and syncs the
        /// viewport's zoom, then scrolls the match into view with start positioning.
        /// CurrentInstancePageIndex is zero-based, hence the +1.
        /// </summary>
        private void OnSearchStarted(object? sender, EventArgs e)
        {
            if (m_annotationLoader != null)
                m_annotationLoader.IsSearchStarted = true;

            TextSearchManager? textSearchManager = sender as TextSearchManager;
            if (textSearchManager != null)
            {
                textSearchManager.CurrentMatchChanged += OnCurrentMatchChanged;
                int matchPageIndex = textSearchManager.CurrentInstancePageIndex;
                //On search start, the current instance may not be in view port                
                if ((CurrentPageNumber - 1) != textSearchManager.CurrentInstancePageIndex)
                {
                    Intialize(matchPageIndex + 1, false);
                    m_viewportManager?.SetCurrentPageNumber(CurrentPageNumber, false);
                    UpdateViewPortZoomFactor();
                }
                ShowCurrentInstance(matchPageIndex, DisplayPosition.Start);
            }
        }
        /// <summary>
        /// Adds the match-change handler to the assigned search manager; OnSearchEnded and
        /// UnwireSelectionAndTextSearchEvents remove it.
        /// </summary>
        internal void InvokeMatchingTextChanged()
        {
            if (m_textSearchManager != null)
                m_textSearchManager.CurrentMatchChanged += OnCurrentMatchChanged;
        }
        /// <summary>
        /// Clears the searching flag, then on the dispatcher removes the search rectangles and
        /// resets text info on each laid-out page; the list holds zero-based indexes, hence the +1.
        /// Finally it stops listening to match changes.
        /// </summary>
        private void OnSearchEnded(object? sender, EventArgs e)
        {
            if (m_annotationLoader != null)
                m_annotationLoader.IsSearchStarted = false;
            
            TextSearchManager? manager = sender as TextSearchManager;
            if (manager != null)
            {
                if (m_currentPagesInLayout != null && m_currentPagesInLayout.Count > 0)
                {
                    DispatcherUtils.Dispatch(this, () =>
                    {
                        for (int i = 0; i < m_currentPagesInLayout.Count; i++)
                        {
                            var pdfPage = GetPage(m_currentPagesInLayout[i] + 1);
                            pdfPage?.ClearSearchRectangles();
                            pdfPage?.SetTextInfoManager();
                        }
                    });
                }
                manager.CurrentMatchChanged -= OnCurrentMatchChanged;
            }
        }

        /// <summary>
        /// Looks up the current match's rectangle among the page's matches and asks the viewport
        /// manager to go there only when it isn't already inside the viewport; displayLocation
        /// decides where the match lands.
        /// </summary>
        private void ShowCurrentInstance(int matchPageIndex, DisplayPosition displayLocation)
        {
            if (m_textSearchManager != null && m_textSearchManager.MatchCollection != null && m_textSearchManager.MatchCollection.ContainsKey(matchPageIndex))
            {
                var bounds = m_textSearchManager.MatchCollection[matchPageIndex];
                if (bounds != null)
                {
                    var viewPortBounds = bounds[m_textSearchManager.CurrentInstanceItemIndex];
                    if (m_viewportManager?.IsRectInsideViewport(viewPortBounds, matchPageIndex) == false)
                    {
                        m_viewportManager?.GoToPageAndBounds(matchPageIndex, viewPortBounds, displayLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Called as pages are parsed. Once at least one match exists, the page just parsed is
        /// highlighted if it is laid out, has matches and has already rendered; unrendered pages
        /// get their highlights from OnContentRendered.
        /// </summary>
        internal void OnSearchProgress(TextSearchProgressEventArgs e)
        {
            if (m_textSearchManager != null)
            {
                if (m_textSearchManager.SearchResults == null || m_textSearchManager.SearchResults.TotalMatchesCount == 0)
                    return;

                int pageIndex = m_textSearchManager.SearchResults.CurrentParsedPageIndex;
                DispatcherUtils.Dispatch(this, () =>
                {
                    //if container contains the parsed page then highlight Matches and emphasize current instance
                    if (m_currentPagesInLayout != null && m_currentPagesInLayout.Contains(pageIndex)
                        && m_textSearchManager.MatchCollection.TryGetValue(pageIndex, out var pageMatches) && pageMatches != null)
                    {
                        var page = GetPage(pageIndex + 1);
                        if (page != null && page.IsContentRendered)
                        {
                            HighlightMatches(page);
                            EmphasizeCurrentInstance(page);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Paints every match on the page in the other-matches colour; EmphasizeCurrentInstance
        /// recolours the current match afterwards.
        /// </summary>
        private void HighlightMatches(PdfPageView page)
        {
            if (m_textSearchManager != null && m_textSearchManager.MatchCollection.TryGetValue(page.PageNumber - 1, out var matches))
            {
                if (matches != null)
                {
                    var searchSettings = m_textSearchManager.Settings;
                    if (searchSettings != null)
                        page.AddSearchHighlights(matches, searchSettings.OtherMatchesHighlightColor);
                }
            }
        }

        /// <summary>
        /// When the current match moves to a page that isn't shown, the layout is rebuilt around it
        /// before navigating. While the search is still running the match is positioned
        /// automatically, and once it has finished it is centred. The new match then gets the
        /// current colour and the previous one reverts to the other-matches colour, each only if
        /// its page is loaded.
        /// </summary>
        private void OnCurrentMatchChanged(object? sender, EventArgs e)
        {
            TextSearchManager? manager = sender as TextSearchManager;
            if (manager != null)
            {
                var matchPageIndex = manager.CurrentInstancePageIndex;
                if (CurrentPageNumber != manager.CurrentInstancePageIndex + 1)
                {
                    Intialize(matchPageIndex + 1, false);
                    m_viewportManager?.SetCurrentPageNumber(matchPageIndex + 1, false);
                    UpdateViewPortZoomFactor();
                    if (pdfViewer.ZoomMode != ZoomMode.Default)
                        AdjustZoomModeInSinglePage(matchPageIndex);
                }

                if (manager.IsSearchProgressing)
                {
                    ShowCurrentInstance(matchPageIndex, DisplayPosition.Auto);
                }
                else
                    ShowCurrentInstance(matchPageIndex, DisplayPosition.Center);

                var pdfPage = GetPage(matchPageIndex + 1);
                if (pdfPage != null)
                    EmphasizeCurrentInstance(pdfPage);

                var previous = GetPage(manager.PreviousInstancePageIndex + 1);
                if (previous != null)
                    DeEmphasizePreviousInstance(previous);
            }
        }
        /// <summary>
        /// Recolours only when the page holds the current match, using the current match's item
        /// index.
        /// </summary>
        private void EmphasizeCurrentInstance(PdfPageView page)
        {
            if (m_textSearchManager == null || m_textSearchManager.Settings == null)
                return;

            //Emphasize Current instance              
            var currentPageIndex = m_textSearchManager.CurrentInstancePageIndex;
            if ( currentPageIndex== page.PageNumber - 1)
            {
                page.ChangeMatchColor(m_textSearchManager.CurrentInstanceItemIndex, m_textSearchManager.Settings.CurrentMatchHighlightColor);
            }
        }
        /// <summary>
        /// Restores the other-matches colour for the previous match, only on the page that held it.
        /// </summary>
        private void DeEmphasizePreviousInstance(PdfPageView page)
        {
            if (m_textSearchManager == null || m_textSearchManager.Settings == null)
                return;
            var previousPageIndex = m_textSearchManager.PreviousInstancePageIndex;
            if (previousPageIndex == page.PageNumber - 1)
            {
                page.ChangeMatchColor(m_textSearchManager.PreviousInstanceItemIndex, m_textSearchManager.Settings.OtherMatchesHighlightColor);
            }
        }

        #endregion
        /// <summary>
        /// Pages are rendered on request only while the viewer is in single-page layout and some
        /// pages are laid out.
        /// </summary>
        private void OnPageContentsRequested(object? sender, EventArgs e)
        {
            if (pdfViewer.PageLayoutMode == PageLayoutMode.Single)
            {
                if (m_currentPagesInLayout != null && m_currentPagesInLayout.Count > 0)
                {
                    RenderPagesContent(m_currentPagesInLayout);
                }
            }
        }

        /// <summary>
        /// Each page goes through RenderPage, and the rerender flag is cleared once every page has
        /// been passed on.
        /// </summary>
        private void RenderPagesContent(List<int> pages)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                RenderPage(pages[i]);
            }

            IsRerenderingRequired = false;
        }

        /// <summary>
        /// Subscribes to ContentRendered before rendering so highlights can be reapplied
        /// afterwards. Form fields and annotations are loaded only when IsRerenderingRequired is
        /// not set.
        /// </summary>
        private void RenderPage(int pageIndex)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                // The child is found by the index's position in the layout list; indexes not in
                // the list are skipped.
                int index = GetChildIndex(pageIndex);
                if (index != -1 && Children[index] is SinglePageScrollView item && item.Content is PdfPageView pdfPage)
                {
                    pdfPage.ContentRendered += OnContentRendered;
                    pdfPage.RenderContent();

                    if (!IsRerenderingRequired && pdfPage != null)
                    {
                        m_annotationLoader?.RenderFormFields(pdfPage);
                        m_annotationLoader?.RenderAnnotations(pdfPage);
                        SetAnnotationContainerPageLayoutMode(pdfPage);
                    }
                }
            });
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself, then reapplies search highlights when the
        /// search has matches, and the text selection when it lies on this page.
        /// </summary>
        private void OnContentRendered(object? sender, EventArgs e)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                if (sender is PdfPageView pdfPage)
                {
                    pdfPage.ContentRendered -= OnContentRendered;

                    if (m_textSearchManager != null && m_textSearchManager.MatchCollection.Count > 0)
                    {
                        HighlightMatches(pdfPage);
                        EmphasizeCurrentInstance(pdfPage);
                    }

                    if (m_textInfoManager != null && m_textInfoManager.CurrentSelectionPageNumber == pdfPage.PageNumber)
                        HighlightSelectedText(pdfPage);
                }
            });
        }
#region Selection

        /// <summary>
        /// Redraws the stored selection on a page: the line rectangles, the selection ends when the
        /// selection is bubble based, and the context menu when the last selection event wasn't
        /// handled.
        /// </summary>
        internal void HighlightSelectedText(PdfPageView page)
        {
            if (m_textInfoManager != null)
            {
                List<Rect> selectionBounds = m_textInfoManager.SelectedTextLineBoundsInPixels;
                page?.AddSelectionHighlights(selectionBounds);
                if (m_textInfoManager.IsSelectionBubbleBased && m_selectionEndHelper != null)
                {
                    page?.AddSelectionEnds(m_selectionEndHelper);
                }

                if (m_selectionChangedEventArgs != null)
                {
                    if (!m_selectionChangedEventArgs.Handled)
                    {
                        page?.ShowContextMenu();
                    }
                }
            }
        }
#endregion
        /// <summary>
        /// Removes content from the single page scroll view.
        /// </summary>
        internal void RemoveContent()
        {
            // Rendered content is removed from each slot's page view, but the views stay in place
            // for reuse.
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is SinglePageScrollView singlePage)
                {
                    if (singlePage.Content is PdfPageView pdfPage)
                    {
                        pdfPage.RemoveContent();
                    }
                }
            }
        }

        private void ResetChildrenPosition()
        {
            // To remove all SinglePageScrollViews from the Children collection.
            foreach (SinglePageScrollView item in Pages)
                Children.Remove(item);

            // To add all SinglePageScrollViews to the Children collection in the appropriate order so SfPdfViewer will layout properly.
            foreach (SinglePageScrollView item in Pages)
                Children.Add(item);
        }

        /// <summary>
        /// Returns the position of a zero-based page index in the layout list, used as a child
        /// index; it returns -1 when the index is absent or no pages have been requested yet.
        /// </summary>
        private int GetChildIndex(int pageIndex)
        {
            if (m_currentPagesInLayout != null)
                return m_currentPagesInLayout.IndexOf(pageIndex);
            else
                return -1;
        }

        /// <summary>
        /// Reloads pages in the layout.
        /// </summary>
        internal void ReloadPages()
        {
            if (this.m_currentPagesInLayout == null)
                return;
            // For each laid-out page, rendering is refreshed, its text is reloaded and its link
            // views are rebuilt; the child count is checked before indexing.
            for (int i = 0; i < this.m_currentPagesInLayout.Count; i++)
            {
                var index = GetChildIndex(m_currentPagesInLayout[i]);
                if (index != -1 && this.Children.Count >= (index + 1) && this.Children[index] is SinglePageScrollView singlePageScrollView)
                {
                    if (singlePageScrollView.Content is PdfPageView pdfPage)
                    {
                        pdfPage.RefreshContent();
                        pdfPage.ReloadText(pdfPage.PageNumber);
                        pdfPage.RefreshLinkViews();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes pages in the layout.
        /// </summary>
        internal void RefreshPages()
        {
            if (this.m_currentPagesInLayout == null)
                return;
            for (int i = 0; i < this.m_currentPagesInLayout.Count; i++)
            {
                RefreshContent(m_currentPagesInLayout[i]);
            }
        }

        /// <summary>
        /// Refreshes one page only if it is laid out, locating its child by the index's position in
        /// the list.
        /// </summary>
        private void RefreshContent(int pageIndex)
        {
            if (m_currentPagesInLayout == null)
                return;

            if (m_currentPagesInLayout.Contains(pageIndex))
            {
                var index = GetChildIndex(pageIndex);
                if (index != -1 && this.Children.Count >= (index + 1) && this.Children[index] is SinglePageScrollView singlePageScrollView)
                {
                    if (singlePageScrollView.Content is PdfPageView pdfPage)
                    {
                        pdfPage.RefreshContent();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the content of every slot's page view, whether or not it is the current page.
        /// </summary>
        internal void UnfocusFormFields()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is SinglePageScrollView singlePage)
                {
                    if (singlePage.Content is PdfPageView pdfPage)
                    {
                        pdfPage.RefreshContent();
                    }
                }
            }
        }

        #region Redaction
        /// <summary>
        /// The mark is stored in the manager first and drawn only if its page is loaded; a manager
        /// with a marks collection is required.
        /// </summary>
        internal void AddRedactionMark(RedactionMark redactionMark)
        {
            if (m_redactionManager != null && m_redactionManager.RedactionMarks != null)
            {
                m_redactionManager.RedactionMarks.Add(redactionMark);
                var page = GetPage(redactionMark.PageNumber);
                page?.AddRedactionMark(redactionMark);
            }
        }
#endregion
#region Annotation
        /// <summary>
        /// Method used to add the new annotations.
        /// </summary>
        /// <param name="annotation">Reference of the annotation that added.</param>
        internal void AddAnnotation(Annotation annotation)
        {
            if (m_annotationLoader != null && m_annotationLoader.Annotations != null)
            {
                var annotations = from x in m_annotationLoader.Annotations where x.PageNumber == annotation.PageNumber select x;

                // A ZOrder of -1 places the annotation above the others on its page: existing
                // orders 0 and 2 give 3, and a page with none gives 0. The value is computed
                // before the annotation is added, so it doesn't count itself.
                if (annotation.ZOrder == -1)
                    annotation.ZOrder = annotations.Count() > 0 ? annotations.Max(x => x.ZOrder) + 1 : 0;
                // Collection updates, comments panel insertion and page drawing run on the
                // dispatcher; UpdateRemovedAnnotationCollection gets false here and true in
                // RemoveAnnotation.
                DispatcherUtils.Dispatch(this, () =>
                {
                    m_annotationLoader?.Annotations?.Add(annotation);
                    m_annotationLoader?.AddToAnnotationsList(annotation);
                    m_annotationLoader?.UpdateCommentsPanelAnnotationsCollection(annotation, true);
                    m_annotationLoader?.CommentsPanel?.InsertAnnotation(annotation);
                    var page = GetPage(annotation.PageNumber);
                    page?.AddOrQueueAnnotation(annotation);
                    m_annotationLoader?.UpdateRemovedAnnotationCollection(annotation, false);
                });
            }
        }
#endregion

        #region Redaction
        /// <summary>
        /// Removes the mark from the manager's collection and from its page if that page is loaded.
        /// </summary>
        internal void RemoveRedactionMark(RedactionMark redactionMark)
        {
            if (m_redactionManager != null)
            {
                m_redactionManager?.RedactionMarks.Remove(redactionMark);
                var page = GetPage(redactionMark.PageNumber);
                page?.RemoveRedactionMark(redactionMark);

            }
        }
#endregion
#region Annotation
        /// <summary>
        /// Method used to remove the annotation.
        /// </summary>
        /// <param name="annotation">Reference of the annotation that removed.</param>
        internal void RemoveAnnotation(Annotation? annotation)
        {
            // Removes the annotation from the loader's collections and the comments panel, and
            // from its page view only if that page is loaded; unlike AddAnnotation this runs
            // directly, not through the dispatcher.
            if (annotation != null)
            {
                m_annotationLoader?.Annotations?.Remove(annotation);
                m_annotationLoader?.RemoveFromAnnotationsList(annotation);
                m_annotationLoader?.UpdateCommentsPanelAnnotationsCollection(annotation, false);
                var page = GetPage(annotation.PageNumber);
                page?.RemoveAnnotation(annotation);
                m_annotationLoader?.UpdateRemovedAnnotationCollection(annotation, true);
            }
        }

        /// <summary>
        /// Method used to remove the form widget.
        /// </summary>
        /// <param name="formWidget">Reference of the form widget that removed.</param>
        internal void RemoveFormWidget(Widget? formWidget)
        {
            if (formWidget != null)
            {
                // The widget's PageIndex is zero-based, hence the +1.
                var page = GetPage(formWidget.PageIndex + 1);
                page?.RemoveFormWidget(formWidget);
                m_annotationLoader?.FormWidgets?.Remove(formWidget);
            }
        }

        /// <summary>
        /// Method used to select the annotation.
        /// </summary>
        /// <param name="annotation">Reference of the annotation that selected.</param>
        internal void SelectAnnotation(Annotation? annotation)
        {
            // The selection flag is set first; the page draws the selection only if it is loaded.
            annotation.IsSelected = true;
            var pdfPage = GetPage(annotation.PageNumber);
            pdfPage?.SelectAnnotation(annotation);
        }

        /// <summary>
        /// Method used to deselect the annotation.
        /// </summary>
        /// <param name="annotation">Reference of the annotation that deselected.</param>
        internal void DeselectAnnotation(Annotation? annotation)
        {
            // When the page isn't loaded, the deselection event is raised through the annotation
            // loader instead.
            if (annotation != null)
            {
                annotation.IsSelected = false;

                var pdfPage = GetPage(annotation!.PageNumber);
                if (pdfPage != null)
                    pdfPage?.DeselectAnnotation(annotation);
                else
                {
                    m_annotationLoader?.OnAnnotationDeselected(new AnnotationEventArgs(annotation));
                }
            }
        }
       
        internal void DeselectRedactionMark(RedactionMark? redactionMark)
        {
            if (redactionMark != null)
            {
                // Uses the same fallback for redaction marks, raising the event through the
                // redaction manager.
                var pdfPage = GetPage(redactionMark.PageNumber);
                if (pdfPage != null)
                    pdfPage?.DeselectRedactionMark(redactionMark);
                else
                    m_redactionManager?.OnRedactionMarkDeselected(new RedactionEventArgs(redactionMark));
            }
        }
        
        /// <summary>
        /// Update the necessary changes of the annotation in page X.
        /// </summary>
        /// <param name="annotation">Reference of the annotation that added.</param>
        /// <param name="propertyToUpdate">Indicate the updated property in annotation.</param>
        internal void UpdateAnnotationView(Annotation? annotation, string propertyToUpdate)
        {
            // The view is updated only when a document manager exists and the page is loaded;
            // otherwise the annotation's dirty mark is set to false.
            PdfPageView? pdfPage = null;

            if (m_documentManager != null && annotation != null)
                pdfPage = GetPage(annotation.PageNumber);

            if (pdfPage != null)
            {
                pdfPage.UpdateAnnotationView(annotation, propertyToUpdate);
            }
            else
            {
                annotation?.SetMarkAnnotationViewDirty(false);
            }
        }
#endregion
        #region Touch-Features
        /// <summary>
        /// Panning is allowed when neither annotation nor redaction mode is active, or in ink mode
        /// only when ink input is set to stylus; other combinations return false.
        /// </summary>
        internal bool ShouldAllowPanGesture()
        {
            if (pdfViewer == null)
                return false;
            if (pdfViewer.AnnotationMode == AnnotationMode.None && pdfViewer.RedactionMode == RedactionMode.None)
            {
                return true;
            }
            else if (pdfViewer.AnnotationMode == AnnotationMode.Ink)
            {
                var inkSettings = pdfViewer.AnnotationSettings.Ink;
                return inkSettings != null && inkSettings.TouchScreenInputMode == TouchScreenInputMode.Stylus;
            }
            return false;
        }
        #endregion
        #region Vairable

        /// <summary>
        /// Gets the number of pages in the single page view container.
        /// </summary>
        internal int PageCount { get; set; }

        /// <summary>
        /// Gets the current page number.
        /// </summary>
        internal int CurrentPageNumber { get; set; } = 1;

        /// <summary>
        /// Gets a collection of <see cref="SinglePageScrollView"/> pages in the single page view container.
        /// </summary>
        internal SinglePageScrollView[] Pages { get; private set; }

        /// <summary>
        /// Gets a flag indicating whether the single page view container needs to be re-render.
        /// </summary>
        internal bool IsRerenderingRequired { get; set; }
     

        /// <summary>
        /// Indicates whether the content moved using scrollhead or others.
        /// </summary>
        internal bool IsMovedByScrollHead { get; set; }

#endregion

        #endregion

        /// <summary>
        /// Represents a method to disposes the collection and object associated with the Single Page View Container.
        /// </summary>
        internal void Dispose()
        {
            // Walks from the last child to the first, unloading and disposing each page view and
            // collapsing its size. Afterwards the manager references are dropped and the redaction
            // mode handler is removed.
            int childrenCount = this.Children.Count;
            for (int i = childrenCount - 1; i >= 0; i--)
            {
                if (this.Children[i] is SinglePageScrollView item)
                {
                    if (item.Content is PdfPageView pdfPage)
                    {
                        // Unload the PDF page view
                        pdfPage.Unload();
                        pdfPage.Dispose();
                        item.Content.HeightRequest = 0;
                        item.Content.WidthRequest = 0;
                    }
                }
            }

            //unsubscribe required eventhandlers
            if (m_viewportManager != null)
                m_viewportManager = null;
            if (m_documentManager != null)
                m_documentManager = null;
            if (m_annotationLoader != null)
            {
                m_annotationLoader = null;
            }

            if(m_redactionManager  != null)
            {
                m_redactionManager.RedactionModeChanged -= OnRedactionModeChanged;
                m_redactionManager = null;
            }
            
        }
    }
}
