/*
 * Hosts one PdfPageView child for each page near the viewport. Views are created and removed as
 * the viewport manager reports visible pages. Selection, search, annotation, form and redaction
 * requests go to the child whose one-based PageNumber equals a zero-based page index plus one. Two
 * flows share the bookkeeping lists. When OverscanCount is 1, the visible pages plus up to one
 * neighbour on each side get views and are rendered on PageContentsRequested. Otherwise a window
 * of OverscanCount pages around the visible range is kept, the page cache is warmed, and cached
 * content is attached by a dispatcher pump fed from PageCached events. The Assign methods must run
 * before pages are requested, because AddChild hands their managers to each new view, and
 * ChildRemoved keeps the index lists in step with Children.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syncfusion.Maui.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// A page's view exists only while its index is inside the requested window, so a lookup by
    /// page returns null for pages away from the viewport, and callers fall back or do nothing in
    /// that case.
    /// </summary>
    internal class PdfDocumentView : SfView
    {
        private ViewportManager? m_viewportManager;

        private PdfDocumentManager? m_documentManager;

        private RedactionManager? m_redactionManager;

        private AnnotationsLoader? annotationsLoader;

        private TextInfoManager? _textInfoManager;

        /// <summary>
        /// Zero-based indexes of pages whose view has been requested, kept in request order. An
        /// index is added before its view is built on the dispatcher, and it is dropped again when
        /// that child is removed.
        /// </summary>
        private List<int>? m_blankPageViewIndexes;

        /// <summary>
        /// Zero-based indexes of pages whose content rendering or cache attach has started. It
        /// guards against rendering the same page twice unless an orientation rerender is
        /// requested.
        /// </summary>
        private List<int>? m_renderedPages;

        private TextSearchManager? m_textSearchManager;

        private SelectionEndHelper? _selectionEndHelper;

        private TextSelectionChangedEventArgs? _selectionChangedEventArgs;

        private PdfPageCacheManager? m_pageCacheManager;

        /// <summary>
        /// When true, pages already listed as rendered are rendered again instead of skipped. Form
        /// fields and annotations are not re-added during such a pass.
        /// </summary>
        internal bool RerenderRequiredOnOrientaitonChange { get; set; }

        /// <summary>
        /// Page indexes waiting to have cached content attached. It is filled by OnPageCached and
        /// OnPageLayoutModeChanged and drained by AttachPump on the dispatcher.
        /// </summary>
        private readonly ConcurrentQueue<int> _pendingAttach = new ConcurrentQueue<int>();

        /// <summary>
        /// Inclusive window of page indexes accepted by the attach path. It starts as 0..-1, which
        /// is empty, so every cached page is ignored until BufferRender_UpdateFromViewport
        /// publishes the first window.
        /// </summary>
        private int _activeMinIndex = 0;

        private int _activeMaxIndex = -1;

        /// <summary>
        /// 1 while an AttachPump call is posted and not yet finished, 0 otherwise. It is swapped
        /// with Interlocked, so concurrent posts collapse into a single pump.
        /// </summary>
        private int _attachPosted = 0;

        private List<int> m_currentVisiblePages = new List<int>();

        /// <summary>
        /// A value of 1 selects the single-page flow with one neighbour on each side. Any other
        /// value, including 0, selects the buffered flow, which keeps this many pages above and
        /// below the visible range.
        /// </summary>
        internal int OverscanCount { get; set; } = 1;

        internal PdfDocumentView()
        {
            this.HorizontalOptions = LayoutOptions.Center;
            this.VerticalOptions = LayoutOptions.Center;
            // Every path that removes a page view raises ChildRemoved. That keeps the index lists
            // consistent without each remover editing them itself.
            this.ChildRemoved += PdfDocumentView_ChildRemoved;
        }

        /// <summary>
        /// Stores the cache manager and hands it to the views that already exist. Views created
        /// later receive it from AddChild.
        /// </summary>
        internal void AssignPdfPageCacheManager(PdfPageCacheManager pdfPageCacheManager)
        {
            m_pageCacheManager = pdfPageCacheManager;
            if (m_pageCacheManager != null)
            {
                // Removing the handler before adding it keeps a single PageCached subscription
                // when this method is called more than once.
                m_pageCacheManager.PageCached -= OnPageCached;
                m_pageCacheManager.PageCached += OnPageCached;
            }

            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView view)
                {
                    view.AssignPdfPageCacheManager(m_pageCacheManager!);
                }
            }
        }

        /// <summary>
        /// Subscribes to word selection and selection clearing. UnwireSelectionAndTextSearchEvents
        /// and WireSelectionEvents remove and restore these same two handlers.
        /// </summary>
        internal void AssignTextInfoManager(TextInfoManager textInfoManager)
        {
            _textInfoManager = textInfoManager;
            if (_textInfoManager != null)
            {
                _textInfoManager.SelectionClearRequested += OnSelectionClearRequested;
                _textInfoManager.WordSelected += OnWordSelected;
            }
        }

        internal void AssignTextSearchManager(TextSearchManager searchManager)
        {
            m_textSearchManager = searchManager;
            if (m_textSearchManager != null)
            {
                m_textSearchManager.SearchStarted += OnSearchStarted;
                m_textSearchManager.SearchEnded += OnSearchEnded;
            }
        }

        internal void AssignDocumentManager(PdfDocumentManager documentManager)
        {
            m_documentManager = documentManager;
        }

        internal void AssignRedactionManager(RedactionManager redactionManager)
        {
            m_redactionManager = redactionManager;
            if (m_redactionManager != null)
            {
                m_redactionManager.RedactionModeChanged += OnRedactionModeChanged;
            }
        }

        /// <summary>
        /// Takes effect only when the document manager has already been assigned. Otherwise the
        /// loader is ignored, so AssignDocumentManager has to be called first.
        /// </summary>
        internal void AssignAnnotationsLoader(AnnotationsLoader? annotationsLoader)
        {
            if (annotationsLoader != null && m_documentManager != null)
            {
                m_documentManager.annotationsLoader = annotationsLoader;
                this.annotationsLoader = annotationsLoader;
                if (this.annotationsLoader.FormWidgets != null)
                    this.annotationsLoader.FormWidgets.CollectionChanged += FormWidgets_CollectionChanged;
            }
        }

        /// <summary>
        /// Only Add actions are handled. Widget.PageIndex is already zero-based, unlike the
        /// one-based PageNumber of annotations, so it is passed to GetPage without subtracting one.
        /// A widget whose page has no view yet is left untouched here.
        /// </summary>
        private void FormWidgets_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (Widget widget in e.NewItems)
                {
                    int absoluteAddedIndex = widget.PageIndex;
                    var pageView = GetPage(absoluteAddedIndex);
                    pageView?.AddOrQueueFormWidget(widget);
                }
            }
        }

        internal void AssignViewportManager(ViewportManager viewportManager)
        {
            m_viewportManager = viewportManager;
            if (m_viewportManager != null)
            {
                m_viewportManager.PagesRequested += OnPagesRequested;
                m_viewportManager.PageContentsRequested += OnPageContentsRequested;
                m_viewportManager.ViewportChanged += OnViewportChanged;
                m_viewportManager.ZoomStarted += OnZoomStarted;
                m_viewportManager.ZoomEnded += OnZoomEnded;
                m_viewportManager.ScrollChanged += OnScrollChanged;
            }
        }

        /// <summary>
        /// Re-renders the content of every page listed as rendered. RefreshContent(int) resolves
        /// each index to its child view.
        /// </summary>
        internal void RefreshPages()
        {
            if (m_renderedPages == null)
                return;

            for (int i = 0; i < m_renderedPages.Count; i++)
            {
                RefreshContent(m_renderedPages[i]);
            }
        }

        /// <summary>
        /// For each rendered page, the redaction flag on the view is set only for the duration of
        /// its RefreshContent call. After that the page's text and link views are reloaded from the
        /// page number.
        /// </summary>
        internal void ReloadPages()
        {
            if (m_renderedPages == null)
                return;

            for (int i = 0; i < m_renderedPages.Count; i++)
            {
                int index = GetChildIndex(m_renderedPages[i]);
                if (index != -1)
                {
                    if (this.Children[index] is PdfPageView view)
                    {
                        view.IsRenderingRequiredAfterApplyingRedaction = true;
                        view.RefreshContent();
                        view.IsRenderingRequiredAfterApplyingRedaction = false;
                        view.ReloadText(view.PageNumber);
                        view.RefreshLinkViews();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the bookkeeping and drains the attach queue straight away, so a pump that is
        /// already posted finds nothing left to attach. The child views themselves are removed
        /// later on the dispatcher.
        /// </summary>
        internal void Unload()
        {
            m_blankPageViewIndexes?.Clear();
            m_renderedPages?.Clear();
            SizeTo(0, 0);
            m_currentVisiblePages.Clear();
            int tempPageIndex;
            while (_pendingAttach.TryDequeue(out tempPageIndex)) { }

            m_currentVisiblePages.Clear();
            DispatcherUtils.Dispatch(this, () => UnloadChildren());
        }

        internal void SizeTo(double width, double height)
        {
            this.WidthRequest = width;
            this.HeightRequest = height;
        }

        /// <summary>
        /// Works on every page view child, not only the page holding the current selection.
        /// </summary>
        internal void RemoveTextSelection()
        {
            // Clear all selection highlights and hide context menus on all rendered pages
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView page)
                {
                    page.ClearContextMenu();
                    page.ClearSelectionRectangles();
                }
            }
        }

        /// <summary>
        /// MatchCollection is keyed by zero-based page index, hence PageNumber - 1. Every match on
        /// the page is painted in the other-matches colour, and EmphasizeCurrentInstance recolours
        /// the current match afterwards.
        /// </summary>
        private void HighlightMatches(PdfPageView page)
        {
            if (m_textSearchManager != null && m_textSearchManager.MatchCollection.TryGetValue(page.PageNumber - 1, out var rectangles) && rectangles != null)
            {
                TextSearchSettings settings = m_textSearchManager.Settings;
                if (settings != null)
                    page.AddSearchHighlights(rectangles, settings.OtherMatchesHighlightColor);
            }
        }

        /// <summary>
        /// Reapplies the stored selection to a page whose content has just rendered. This covers
        /// the line highlights, the bubble ends when the selection is bubble based, and the context
        /// menu, which is only shown under the conditions of the last selection-changed arguments.
        /// </summary>
        internal void HighlightSelectedText(PdfPageView page)
        {
            if (this._textInfoManager != null)
            {
                List<Rect> selectedTextLine = this._textInfoManager.SelectedTextLineBoundsInPixels;
                page?.AddSelectionHighlights(selectedTextLine);

                if (_textInfoManager.IsSelectionBubbleBased && _selectionEndHelper != null)
                {
                    page?.AddSelectionEnds(_selectionEndHelper);
                }

                if (_selectionChangedEventArgs != null)
                {
                    // Show the context menu only if the event is not handled by the application
                    // and no redaction mode is active.
                    if (!_selectionChangedEventArgs.Handled && m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.None)
                    {
                        page?.ShowContextMenu();
                    }
                }
            }
        }

        /// <summary>
        /// The SelectionEndHelper is created lazily on the first selected word and reused
        /// afterwards. IsSelectionBubbleBased is set only when the selection's page currently has a
        /// view.
        /// </summary>
        private void OnWordSelected(object? sender, EventArgs args)
        {
            var textInfoManager = sender as TextInfoManager;
            if (textInfoManager == null) return;
            if (_selectionEndHelper == null)
            {
                _selectionEndHelper = new SelectionEndHelper();
                if (_textInfoManager != null)
                    _selectionEndHelper.AssignTextInfoManager(_textInfoManager);
            }

            var page = GetPage(textInfoManager.CurrentSelectionPageNumber - 1);
            if (page != null)
            {
                page?.AddSelectionEnds(_selectionEndHelper);
                textInfoManager.IsSelectionBubbleBased = true;
            }
        }

        internal void SetFlowDirection(FlowDirection flowDirection)
        {
            _textInfoManager?.UpdateDirection(flowDirection);
        }

        /// <summary>
        /// The arguments are stored even when no text manager is present. HighlightSelectedText,
        /// OnZoomEnded and OnScrollChanged read their Handled flag later to decide whether to show
        /// the menu.
        /// </summary>
        internal void ShowContextMenu(TextSelectionChangedEventArgs e)
        {
            _selectionChangedEventArgs = e;
            if (this._textInfoManager == null)
                return;

            var page = GetPage(_textInfoManager.CurrentSelectionPageNumber - 1);
            if (page != null && !e.Handled && m_documentManager != null && m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.None)
            {
                page?.ShowContextMenu();
            }
        }

        internal void CopySelectedText()
        {
            if (this._textInfoManager == null)
                return;

            var page = GetPage(_textInfoManager.CurrentSelectionPageNumber - 1);
            if (page != null)
                page.CopySelectedText();
        }

        /// <summary>
        /// Removes highlights, the menu and the bubble ends from the selection's page. The
        /// bubble-based flag is reset only if that page has a view.
        /// </summary>
        private void OnSelectionClearRequested(object? sender, EventArgs args)
        {
            var textInfoManager = sender as TextInfoManager;
            if (textInfoManager == null) return;
            var page = GetPage(textInfoManager.CurrentSelectionPageNumber - 1);
            if (page != null)
            {
                page.ClearSelectionRectangles();
                page.ClearContextMenu();
                page.RemoveSelectionEnds();
                textInfoManager.IsSelectionBubbleBased = false;
            }
        }

        /// <summary>
        /// Linear search over Children for the first view whose one-based PageNumber equals
        /// pageIndex + 1. For example, pageIndex 4 matches the view with PageNumber 5. It returns
        /// null when the page is outside the loaded window.
        /// </summary>
        private PdfPageView? GetPage(int pageIndex)
        {
            int targetPageNumber = pageIndex + 1;
            foreach (var child in this.Children)
            {
                if (child is PdfPageView view && view.PageNumber == targetPageNumber)
                    return view;
            }
            return null;
        }

        /// <summary>
        /// Scrolls to the current match only when its rectangle lies outside the viewport.
        /// CurrentInstanceItemIndex selects the match within the list for that page.
        /// </summary>
        private void ShowCurrentInstance(int matchPageIndex, DisplayPosition displayLocation)
        {
            if (m_textSearchManager == null || m_textSearchManager.MatchCollection == null || !m_textSearchManager.MatchCollection.ContainsKey(matchPageIndex))
                return;

            var rectangles = m_textSearchManager.MatchCollection[matchPageIndex];
            if (rectangles != null)
            {
                var rectangle = rectangles[m_textSearchManager.CurrentInstanceItemIndex];
                if (m_viewportManager?.IsRectInsideViewport(rectangle, matchPageIndex) == false)
                {
                    m_viewportManager?.GoToPageAndBounds(matchPageIndex, rectangle, displayLocation);
                }
            }
        }

        /// <summary>
        /// Recolours just the current match, and only if this page holds it.
        /// </summary>
        private void EmphasizeCurrentInstance(PdfPageView page)
        {
            if (m_textSearchManager == null || m_textSearchManager.Settings == null)
                return;

            int matchPageIndex = m_textSearchManager.CurrentInstancePageIndex;
            if (matchPageIndex == page.PageNumber - 1)
            {
                page.ChangeMatchColor(m_textSearchManager.CurrentInstanceItemIndex, m_textSearchManager.Settings.CurrentMatchHighlightColor);
            }
        }

        /// <summary>
        /// Restores the normal match colour on the previous current match, so that only one match
        /// is emphasised at a time.
        /// </summary>
        private void DeEmphasizePreviousInstance(PdfPageView page)
        {
            if (m_textSearchManager == null || m_textSearchManager.Settings == null)
                return;

            int prevPageIndex = m_textSearchManager.PreviousInstancePageIndex;
            if (prevPageIndex == page.PageNumber - 1)
            {
                page.ChangeMatchColor(m_textSearchManager.PreviousInstanceItemIndex, m_textSearchManager.Settings.OtherMatchesHighlightColor);
            }
        }

        /// <summary>
        /// The position of a page index in m_blankPageViewIndexes is used as a position in
        /// Children. Callers therefore rely on both lists staying in the same order, and each
        /// caller checks the bound and the child type before using the result. It returns -1 when
        /// the index is not requested or the list is null.
        /// </summary>
        private int GetChildIndex(int pageIndex)
        {
            return m_blankPageViewIndexes?.IndexOf(pageIndex) ?? -1;
        }

        /// <summary>
        /// Only pages already listed as rendered are refreshed. Pages that are only requested are
        /// skipped.
        /// </summary>
        private void RefreshContent(int pageIndex)
        {
            if (m_renderedPages == null)
                return;

            if (m_renderedPages.Contains(pageIndex))
            {
                int index = GetChildIndex(pageIndex);
                if (index != -1)
                {
                    if (this.Children[index] is PdfPageView view)
                        view.RefreshContent();
                }
            }
        }

        /// <summary>
        /// Also removes the CurrentMatchChanged handler, which is added when a search starts or
        /// through InvokeMatchingTextChanged.
        /// </summary>
        internal void UnwireSelectionAndTextSearchEvents()
        {
            if (this._textInfoManager != null)
            {
                _textInfoManager.SelectionClearRequested -= OnSelectionClearRequested;
                _textInfoManager.WordSelected -= OnWordSelected;
            }

            if (m_textSearchManager != null)
            {
                m_textSearchManager.SearchStarted -= OnSearchStarted;
                m_textSearchManager.SearchEnded -= OnSearchEnded;
                m_textSearchManager.CurrentMatchChanged -= OnCurrentMatchChanged;
            }
        }

        internal void WireSelectionEvents()
        {
            if (this._textInfoManager != null)
            {
                _textInfoManager.SelectionClearRequested += OnSelectionClearRequested;
                _textInfoManager.WordSelected += OnWordSelected;
            }
        }

        /// <summary>
        /// The orientation flag is cleared after every page has been queued. From then on the
        /// already-rendered check in RenderPage skips repeats again.
        /// </summary>
        private void RenderPagesContent(List<int> pages)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                RenderPage(pages[i]);
            }

            RerenderRequiredOnOrientaitonChange = false;
        }

        /// <summary>
        /// When the annotation's page has no view, the annotation's dirty mark is cleared instead
        /// of updating a view.
        /// </summary>
        internal void UpdateAnnotationView(Annotation? annotation, string? propertyToUpdate)
        {
            if (annotation != null)
            {
                var page = GetPage(annotation.PageNumber - 1);
                if (page != null)
                {
                    page.UpdateAnnotationView(annotation, propertyToUpdate);
                }
                else
                {
                    annotation.SetMarkAnnotationViewDirty(false);
                }
            }
        }

        /// <summary>
        /// The page is recorded as rendered before the dispatched work runs. A second call made in
        /// the meantime therefore returns early unless an orientation rerender is requested.
        /// </summary>
        private void RenderPage(int pageIndex)
        {
            if (m_renderedPages == null)
                m_renderedPages = new List<int>();
            else if (m_renderedPages.Contains(pageIndex))
            {
                if (!RerenderRequiredOnOrientaitonChange)
                    return;
            }

            if (!m_renderedPages.Contains(pageIndex))
                m_renderedPages?.Add(pageIndex);

            // The child is resolved on the dispatcher through GetChildIndex. If the view has not
            // been added yet, or the index is out of range, nothing is rendered in this pass.
            DispatcherUtils.Dispatch(this, () =>
            {
                int index = GetChildIndex(pageIndex);
                if (index != -1 && this.Children.Count > index && this.Children[index] is PdfPageView view)
                {
                    // Removing the handler before adding it keeps one ContentRendered subscription
                    // per view. OnContentRendered removes it again after it fires once.
                    view.ContentRendered -= OnContentRendered;
                    view.ContentRendered += OnContentRendered;
                    view?.RenderContent();

                    // Form fields and annotations are added only on a normal render, so an
                    // orientation rerender does not add them a second time.
                    if (!RerenderRequiredOnOrientaitonChange)
                    {
                        if (annotationsLoader != null && view != null)
                        {
                            var forms = annotationsLoader.FormFields;
                            if (forms != null && forms.Any())
                                annotationsLoader.RenderFormFields(view);
                            annotationsLoader.RenderAnnotations(view);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// A mark counts as already present when it is the same object, or when it has the same
        /// page number and bounds. This happens when undo or redo replays an add. The collection is
        /// updated on the dispatcher, before the page view, if there is one, draws the mark.
        /// </summary>
        internal void AddRedactionMark(RedactionMark redactionMark)
        {
            if (m_redactionManager != null && m_redactionManager.RedactionMarks != null)
            {
                // If the item is already exist(while undo/redo of redaction mark), return
                foreach (var mark in m_redactionManager.RedactionMarks)
                {
                    if ((mark.PageNumber == redactionMark.PageNumber && mark.Bounds == redactionMark.Bounds) || (mark == redactionMark))
                        return;
                }

                DispatcherUtils.Dispatch(this, () =>
                {
                    m_redactionManager.RedactionMarks.Add(redactionMark);
                    var page = GetPage(redactionMark.PageNumber - 1);
                    if (page != null)
                        page?.AddRedactionMark(redactionMark);
                });
            }
        }

        /// <summary>
        /// Unlike AddRedactionMark, the removal runs immediately rather than through the
        /// dispatcher.
        /// </summary>
        internal void RemoveRedactionMark(RedactionMark redactionMark)
        {
            if (redactionMark != null)
            {
                m_redactionManager?.RedactionMarks.Remove(redactionMark);
                var page = GetPage(redactionMark.PageNumber - 1);
                page?.RemoveRedactionMark(redactionMark);
            }
        }

        /// <summary>
        /// Uses the widget's zero-based PageIndex. The widget is taken off its page view, if one
        /// exists, and then removed from the loader's widget collection.
        /// </summary>
        internal void RemoveFormWidget(Widget formWidget)
        {
            if (formWidget != null)
            {
                var page = GetPage(formWidget.PageIndex);
                page?.RemoveFormWidget(formWidget);
                annotationsLoader?.FormWidgets?.Remove(formWidget);
            }
        }

        /// <summary>
        /// When the mark's page has no view, the deselection event is raised through the redaction
        /// manager directly, so listeners are still notified.
        /// </summary>
        internal void DeselectRedactionMark(RedactionMark redactionMark)
        {
            if (redactionMark != null)
            {
                var page = GetPage(redactionMark.PageNumber - 1);
                if (page != null)
                    page?.DeselectRedactionMark(redactionMark);
                else
                    m_redactionManager?.OnRedactionMarkDeselected(new RedactionEventArgs(redactionMark));
            }
        }

        /// <summary>
        /// A ZOrder of -1 is replaced with one more than the highest ZOrder among annotations
        /// already on the same page, or 0 when there are none. For example, existing values 0 and 3
        /// give 4. The new annotation is not in the collection yet when this is computed.
        /// </summary>
        internal void AddAnnotation(Annotation? annotation)
        {
            if (annotationsLoader != null && annotationsLoader.Annotations != null)
            {
                var pageAnnotation = annotationsLoader.Annotations.Where(x => x.PageNumber == annotation.PageNumber);
                if (annotation.ZOrder == -1)
                    annotation.ZOrder = pageAnnotation.Count() > 0 ? pageAnnotation.Max(x => x.ZOrder) + 1 : 0;

                DispatcherUtils.Dispatch(this, () =>
                {
                    // A non-empty author from the loader settings overrides the annotation's own
                    // author.
                    if (annotationsLoader?.Settings != null && !string.IsNullOrEmpty(annotationsLoader!.Settings.Author))
                        annotation!.Author = annotationsLoader.Settings.Author;

                    annotationsLoader?.Annotations?.Add(annotation);
                    annotationsLoader?.AddToAnnotationsList(annotation);
                    annotationsLoader?.UpdateCommentsPanelAnnotationsCollection(annotation!, true);
                    annotationsLoader?.CommentsPanel?.InsertAnnotation(annotation);
                    var page = GetPage(annotation!.PageNumber - 1);
                    // The page view is given the annotation only if that page currently has a
                    // view.
                    page?.AddOrQueueAnnotation(annotation);
                    annotationsLoader?.UpdateRemovedAnnotationCollection(annotation, false);
                });
            }
        }

        /// <summary>
        /// Gives rendered page views their text manager again on the dispatcher. In the buffered
        /// flow, only pages that are keys of the viewport's CurrentViewportInfo are updated, and
        /// none at all while that information is missing or empty.
        /// </summary>
        internal void SetTextInfoManager()
        {
            if (m_renderedPages != null)
            {
                foreach (var page in m_renderedPages)
                {
                    var renderPage = page;
                    if (OverscanCount > 1)
                    {
                        if (m_viewportManager == null || m_viewportManager.CurrentViewportInfo == null ||
                        m_viewportManager.CurrentViewportInfo.Count == 0)
                        {
                            continue;
                        }
                        else if (!m_viewportManager.CurrentViewportInfo.ContainsKey(renderPage))
                        {
                            continue;
                        }
                    }
                    else
                        renderPage = page;
                    DispatcherUtils.Dispatch(this, () =>
                    {
                        // renderPage is a zero-based index, which GetPage converts to the
                        // one-based page number.
                        var pageView = GetPage(renderPage);
                        if (pageView != null)
                            pageView.SetTextInfoManager();
                    });
                }
            }
        }

        internal void CloseComboBoxListView()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView page)
                {
                    page.CloseAllComboBoxListView();
                }
            }
        }

        internal void UnfocusFormFields()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView page)
                {
                    page.UnfocusFormFields();
                }
            }
        }

        /// <summary>
        /// Forwards the erase to the annotation's page view. The annotation's one-based PageNumber
        /// gives the page.
        /// </summary>
        internal void EraseInkPoints(Annotation annotation, PointF touchPoint, float eraserThickness)
        {
            PdfPageView? pdfPage = GetPage(annotation.PageNumber - 1);
            pdfPage?.EraseInkPoints(annotation, touchPoint, eraserThickness);
        }

        internal void InkEraserThicknessChanged(int pageNumber)
        {
            var page = GetPage(pageNumber - 1);
            page?.UpdateInkEraserThickness();
        }

        /// <summary>
        /// Removes the annotation from the loader's collections and from the comments panel, then
        /// from the page view if that page is loaded, and finally records it as removed.
        /// </summary>
        internal void RemoveAnnotation(Annotation? annotation)
        {
            if (annotation != null)
            {
                annotationsLoader?.Annotations?.Remove(annotation);
                annotationsLoader?.RemoveFromAnnotationsList(annotation);
                annotationsLoader?.UpdateCommentsPanelAnnotationsCollection(annotation, false);
                annotationsLoader?.CommentsPanel?.RemoveAnnotation(annotation);
                PdfPageView? pdfPage = GetPage(annotation!.PageNumber - 1);
                pdfPage?.RemoveAnnotation(annotation);
                annotationsLoader?.UpdateRemovedAnnotationCollection(annotation, true);
            }
        }

        /// <summary>
        /// IsSelected is set even when the page has no view. Any view created later therefore sees
        /// the annotation as selected.
        /// </summary>
        internal void SelectAnnotation(Annotation? annotation)
        {
            annotation!.IsSelected = true;
            var page = GetPage(annotation.PageNumber - 1);
            page?.SelectAnnotation(annotation);
        }

        /// <summary>
        /// When the annotation's page has no view, the deselection event is raised through the
        /// loader directly.
        /// </summary>
        internal void DeselectAnnotation(Annotation? annotation)
        {
            if (annotation != null)
            {
                annotation.IsSelected = false;
                var page = GetPage(annotation.PageNumber - 1);
                if (page != null)
                    page?.DeselectAnnotation(annotation);
                else
                {
                    annotationsLoader?.OnAnnotationDeselected(new AnnotationEventArgs(annotation));
                }
            }
        }

        /// <summary>
        /// The list passed in, produced by CompareLists, is consumed and then cleared.
        /// </summary>
        private void RequestPages(List<int> pageIndexes)
        {
            for (int i = 0; i < pageIndexes.Count; i++)
            {
                int pageIndex = pageIndexes[i];
                RequestPage(pageIndex);
            }
            pageIndexes.Clear();
        }

        /// <summary>
        /// A page index that is already requested is ignored. Otherwise it is recorded at once, and
        /// the view is built later by AddChild on the dispatcher.
        /// </summary>
        private void RequestPage(int pageIndex)
        {
            if (m_blankPageViewIndexes == null)
                m_blankPageViewIndexes = new List<int>();

            if (m_blankPageViewIndexes.Contains(pageIndex)) return;
            m_blankPageViewIndexes?.Add(pageIndex);
            DispatcherUtils.Dispatch(this, () => AddChild(pageIndex));
        }

        /// <summary>
        /// Returns without adding anything when a manager, the page bounds or the document is
        /// missing. It also returns when the index falls outside either the document's page count
        /// or the bounds list, or when a view for that page already exists.
        /// </summary>
        private void AddChild(int pageIndex)
        {
            if (m_viewportManager == null || m_documentManager == null)
                return;

            var pagesBoundsInfo = m_viewportManager.PagesBoundsInfo;
            var loadedDocument = m_documentManager.LoadedDocument;
            if (pagesBoundsInfo == null || loadedDocument == null)
                return;

            int docPageCount = loadedDocument.Pages.Count;
            int viewportPageCount = pagesBoundsInfo.Count;

            if (pageIndex < 0 || pageIndex >= docPageCount || pageIndex >= viewportPageCount)
                return;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView existing && existing.PageNumber == pageIndex + 1)
                    return;
            }

            var pageBounds = pagesBoundsInfo[pageIndex];
            var pageView = new PdfPageView() { PageNumber = pageIndex + 1 };
            // The busy indicator is started before any content is attached.
            pageView.StartShowBusy();

            var pdfPage = loadedDocument.Pages[pageIndex];
            // The page view receives the PDF page's own rotation.
            pageView.PdfPageRotateAngle = pdfPage.Rotation;

            pageView.AssignViewportManager(m_viewportManager!);
            pageView.AssignDocumentManager(m_documentManager!);
            pageView.AssignTextInfoManager(_textInfoManager!);
            pageView.AssignAnnotationsLoader(annotationsLoader!);
            if (m_redactionManager != null)
            {
                pageView.AssignRedactionManager(m_redactionManager);
            }
            // The view is wired to every manager before it is added to Children, so it does not
            // run without them.
            pageView.AssignPdfPageCacheManager(m_pageCacheManager!);
            LayoutView(pageView, pageBounds);
            this.Children.Add(pageView);
        }

        private void LayoutView(View view, Rect pageBounds)
        {
            // With a proportional X, an X of 0.5 centres the page horizontally in the host.
            // The width, height and Y come from the page bounds.
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.XProportional);
            // Rect is a struct, so this sets X only on the local copy and leaves the entry in
            // PagesBoundsInfo unchanged.
            pageBounds.X = 0.5;
            AbsoluteLayout.SetLayoutBounds(view, pageBounds);
        }

        /// <summary>
        /// Iterates from the end because each removal shifts the later indexes. Each removal also
        /// raises ChildRemoved, which prunes the index lists, and any text extraction still running
        /// for that page is cancelled.
        /// </summary>
        private void UnloadChildren()
        {
            int last = this.Children.Count;

            for (int i = last - 1; i >= 0; i--)
            {
                if (this.Children[i] is PdfPageView view)
                {
                    this.Children.Remove(view);
                    _textInfoManager?.CancelExtractTextProcess(view.PageNumber);
                    view.Unload();
                    // Setting Handler to null detaches the platform view from the page view.
                    view.Handler = null;
                }
            }
        }

        /// <summary>
        /// Like RequestPages, this consumes the list it is given and then clears it.
        /// </summary>
        private void RemovePages(List<int> pageIndexes)
        {
            for (int i = 0; i < pageIndexes.Count; i++)
            {
                int pageIndex = pageIndexes[i];
                RemovePage(pageIndex);
            }
            pageIndexes.Clear();
        }

        /// <summary>
        /// Removes the first view with the matching page number on the dispatcher. Removing a page
        /// that has no view does nothing, so repeated removals are harmless.
        /// </summary>
        private void RemovePage(int pageIndex)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                for (int i = 0; i < this.Children.Count; i++)
                {
                    if (this.Children[i] is PdfPageView view && view.PageNumber == pageIndex + 1)
                    {
                        this.Children.Remove(view);
                        _textInfoManager?.CancelExtractTextProcess(view.PageNumber);
                        view.UnloadForCurrentPage();
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Interlocked.Exchange returns the previous flag value. If it was already 1, a pump is
        /// pending and will handle the new item, so nothing more is posted.
        /// </summary>
        private void PostAttachPump()
        {
            if (Interlocked.Exchange(ref _attachPosted, 1) == 1)
                return;
            DispatcherUtils.Dispatch(this, AttachPump);
        }

        /// <summary>
        /// Attaches at most two pages per dispatcher turn. Indexes outside the active window, and
        /// pages already rendered with no orientation rerender requested, are dropped without
        /// counting toward that limit. After the loop the flag is cleared before the queue is
        /// checked, so an item enqueued meanwhile is picked up either by this repost or by its own
        /// post.
        /// </summary>
        private void AttachPump()
        {
            if (m_pageCacheManager == null || m_viewportManager == null)
                return;

            int dequeued = 0;
            int pageIndex;
            while (dequeued < 2 && _pendingAttach.TryDequeue(out pageIndex))
            {
                // The window can shrink after an index was queued, so stale indexes are discarded
                // here.
                if (pageIndex < _activeMinIndex || pageIndex > _activeMaxIndex)
                {
                    continue;
                }

                if (m_blankPageViewIndexes != null && !m_blankPageViewIndexes.Contains(pageIndex))
                {
                    RequestPage(pageIndex);
                }

                // Track rendered pages BEFORE we attach cached content.
                if (m_renderedPages == null)
                    m_renderedPages = new List<int>();
                else if (m_renderedPages.Contains(pageIndex))
                {
                    if (!RerenderRequiredOnOrientaitonChange)
                    {
                        // Already rendered and no orientation change requested.
                        continue;
                    }
                }

                if (!m_renderedPages.Contains(pageIndex))
                    m_renderedPages.Add(pageIndex);

                var pageView = GetPage(pageIndex);
                if (pageView != null)
                {
                    pageView.ContentRendered -= OnContentRendered;
                    pageView.ContentRendered += OnContentRendered;
                    // Uses the viewport zoom factor, or 1.0 when there is no viewport manager.
                    pageView.TryAttachCachedContent(m_pageCacheManager, m_viewportManager?.ZoomFactor ?? 1.0);
                }

                // Forms and annotations are added even when no view existed for the page at the
                // time of the lookup.
                if (annotationsLoader != null && pageView != null)
                {
                    var forms = annotationsLoader.FormFields;
                    if (forms != null && forms.Any())
                        annotationsLoader.RenderFormFields(pageView);
                    annotationsLoader.RenderAnnotations(pageView);
                }

                dequeued++;
            }

            Interlocked.Exchange(ref _attachPosted, 0);
            if (!_pendingAttach.IsEmpty)
                PostAttachPump();
        }

        /// <summary>
        /// Computes the inclusive window of visible pages widened by the overscan and clamped to
        /// the document. For example, visible [4, 5] with an overscan of 2 and a page count of 10
        /// gives 2..7, while visible [0] gives 0..2. A negative OverscanCount is treated as 0.
        /// </summary>
        internal void BufferRender_UpdateFromViewport(IReadOnlyList<int> currentPages)
        {
            if (currentPages == null || currentPages.Count == 0 || m_viewportManager == null)
                return;

            int firstVisible = currentPages[0];
            int lastVisible = currentPages[currentPages.Count - 1];

            int overscan = Math.Max(0, OverscanCount);
            int minIndex = overscan > 0 ? Math.Max(0, firstVisible - overscan) : firstVisible;
            int maxIndex = overscan > 0 ? Math.Min((int)m_viewportManager.PageCount - 1, lastVisible + overscan) : lastVisible;
            // Publish the range to the attach pump BEFORE pruning — that way
            // any queued-stale indexes get dropped on AttachPump rather than
            // resurrected by late cache hits.
            _activeMinIndex = minIndex;
            _activeMaxIndex = maxIndex;

            BufferRender_PruneCollectionsOutside(minIndex, maxIndex, currentPages);
        }

        /// <summary>
        /// Drops placeholders and rendered pages that fall outside the overscan
        /// window.
        /// </summary>
        private void BufferRender_PruneCollectionsOutside(int minIndex, int maxIndex, IReadOnlyList<int> currentPages)
        {
            // The visible list is copied so that later changes by the caller do not affect it.
            m_currentVisiblePages = new List<int>(currentPages);

            // Prune placeholders
            if (m_blankPageViewIndexes != null && m_blankPageViewIndexes.Count > 0)
            {
                var toRemove = new List<int>();
                foreach (int pending in m_blankPageViewIndexes)
                {
                    if (pending < minIndex || pending > maxIndex)
                        toRemove.Add(pending);
                }
                if (toRemove.Count > 0)
                {
                    RemovePages(toRemove);
                }
            }

            // Prune rendered pages
            var toRemoveRender = new List<int>();
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is PdfPageView view)
                {
                    int idx = view.PageNumber - 1;
                    if (idx < minIndex || idx > maxIndex)
                        toRemoveRender.Add(idx);
                }
            }
            foreach (int idx in toRemoveRender)
                RemovePage(idx);
        }

        /// <summary>
        /// Re-enqueues every requested page so that cached content is attached again under the new
        /// layout. The repeated PostAttachPump calls collapse into a single pump.
        /// </summary>
        internal void OnPageLayoutModeChanged()
        {
            if (m_blankPageViewIndexes != null && m_blankPageViewIndexes.Count > 0)
            {
                for (int i = 0; i < m_blankPageViewIndexes.Count; i++)
                {
                    _pendingAttach.Enqueue(m_blankPageViewIndexes[i]);
                    PostAttachPump();
                }
            }
        }

        /// <summary>
        /// Forwards the redaction mode change to each child page view.
        /// </summary>
        private void OnRedactionModeChanged(object? sender, EventArgs e)
        {
            if (this.Children.Count > 0)
            {
                foreach (PdfPageView pageView in this.Children)
                {
                    if (pageView != null)
                        pageView.OnRedactionModeChanged(sender);
                }
            }
        }

        /// <summary>
        /// Pages outside the active window are ignored. A placeholder is requested for a cached
        /// page that has none, and then the page is queued for the attach pump.
        /// </summary>
        private void OnPageCached(object? sender, int pageIndex)
        {
            if (pageIndex < _activeMinIndex || pageIndex > _activeMaxIndex)
                return;
            if (m_blankPageViewIndexes != null && !m_blankPageViewIndexes.Contains(pageIndex))
            {
                RequestPage(pageIndex);
            }
            _pendingAttach.Enqueue(pageIndex);
            PostAttachPump();
        }

        /// <summary>
        /// The removed page's index is dropped from the requested, rendered and visible lists, so a
        /// later request recreates its view from scratch.
        /// </summary>
        private void PdfDocumentView_ChildRemoved(object? sender, ElementEventArgs e)
        {
            if (e.Element is PdfPageView pageView)
            {
                int currentPageIndex = pageView.PageNumber - 1;
                m_renderedPages?.RemoveAll(x => x == currentPageIndex);
                m_blankPageViewIndexes?.RemoveAll(x => x == currentPageIndex);
                m_currentVisiblePages.RemoveAll(x => x == currentPageIndex);
            }
        }

        /// <summary>
        /// Acts as a one-shot handler. It unsubscribes itself and then reapplies search highlights
        /// and the current text selection to the newly rendered page. RenderPage and AttachPump
        /// subscribe it again for each render.
        /// </summary>
        private void OnContentRendered(object? sender, EventArgs e)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                if (sender is PdfPageView page)
                {
                    page.ContentRendered -= OnContentRendered;
                    if (m_textSearchManager != null && m_textSearchManager.MatchCollection.Count > 0)
                    {
                        HighlightMatches(page);
                        EmphasizeCurrentInstance(page);
                    }
                    if (_textInfoManager != null && _textInfoManager.CurrentSelectionPageNumber == page.PageNumber)
                        HighlightSelectedText(page);
                }
            });
        }

        /// <summary>
        /// The page index is read before dispatching. Highlights are drawn only if that page is
        /// rendered, its content is ready and it has matches. A page that renders later gets them
        /// through OnContentRendered.
        /// </summary>
        internal void OnSearchProgress(TextSearchProgressEventArgs e)
        {
            // Work on a local copy of the reference for safety
            var textSearchManager = m_textSearchManager;
            if (textSearchManager != null)
            {
                if (textSearchManager.SearchResults == null || textSearchManager.SearchResults.TotalMatchesCount == 0)
                    return;

                int pageIndex = textSearchManager.SearchResults.CurrentParsedPageIndex;

                DispatcherUtils.Dispatch(this, () =>
                {
                    if (m_renderedPages != null && m_renderedPages.Contains(pageIndex) && textSearchManager.MatchCollection.TryGetValue(pageIndex, out var pageMatches) && pageMatches != null)
                    {
                        var page = GetPage(pageIndex);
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
        /// Clears the search rectangles on every rendered page and restores each page's text
        /// manager. It also stops listening for match changes until the next search starts.
        /// </summary>
        private void OnSearchEnded(object? sender, EventArgs e)
        {
            if (annotationsLoader != null)
                annotationsLoader.IsSearchStarted = false;
            if (sender is TextSearchManager manager)
            {
                if (m_renderedPages != null && m_renderedPages.Count > 0)
                {
                    DispatcherUtils.Dispatch(this, () =>
                    {
                        for (int i = 0; i < m_renderedPages.Count; i++)
                        {
                            var pageView = GetPage(m_renderedPages[i]);
                            pageView?.ClearSearchRectangles();
                            pageView?.SetTextInfoManager();
                        }
                    });
                }
                manager.CurrentMatchChanged -= OnCurrentMatchChanged;
            }
        }

        /// <summary>
        /// Starts listening for match changes and brings the first match into view, aligned to the
        /// start.
        /// </summary>
        private void OnSearchStarted(object? sender, EventArgs e)
        {
            if (annotationsLoader != null)
                annotationsLoader.IsSearchStarted = true;
            if (sender is TextSearchManager manager)
            {
                manager.CurrentMatchChanged += OnCurrentMatchChanged;
                int matchPageIndex = manager.CurrentInstancePageIndex;
                ShowCurrentInstance(matchPageIndex, DisplayPosition.Start);
            }
        }

        internal void InvokeMatchingTextChanged()
        {
            if (m_textSearchManager != null)
                m_textSearchManager.CurrentMatchChanged += OnCurrentMatchChanged;
        }

        /// <summary>
        /// While the search is still running, the match is shown at the Auto position, and at
        /// Center otherwise. The new current match is then emphasised and the previous one reset,
        /// provided their pages have views.
        /// </summary>
        private void OnCurrentMatchChanged(object? sender, EventArgs e)
        {
            if (sender is TextSearchManager manager)
            {
                int matchPageIndex = manager.CurrentInstancePageIndex;
                if (manager.IsSearchProgressing)
                {
                    ShowCurrentInstance(matchPageIndex, DisplayPosition.Auto);
                }
                else
                    ShowCurrentInstance(matchPageIndex, DisplayPosition.Center);

                var page = GetPage(matchPageIndex);
                if (page != null)
                    EmphasizeCurrentInstance(page);

                var prevPage = GetPage(manager.PreviousInstancePageIndex);
                if (prevPage != null)
                    DeEmphasizePreviousInstance(prevPage);
            }
        }

        /// <summary>
        /// Re-renders the viewport region only on rendered views that report they need it, for
        /// example after a pan or zoom changes the visible part of a page.
        /// </summary>
        private void OnViewportChanged(object? sender, EventArgs e)
        {
            if (m_renderedPages == null)
                return;

            for (int i = 0; i < m_renderedPages.Count; i++)
            {
                int index = GetChildIndex(m_renderedPages[i]);
                if (index != -1)
                {
                    PdfPageView? view;
                    if (this.Children.Count > index && this.Children[index] is PdfPageView)
                    {
                        view = this.Children[index] as PdfPageView;
                        if (view!.IsViewportRenderingRequired)
                        {
                            view?.RenderViewportRegion();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the requested views with the pages the viewport wants, then marks the event
        /// as handled.
        /// </summary>
        private void OnPagesRequested(object? sender, PagesChangedEventArgs e)
        {
            if (e == null)
                return;

            if (e.CurrentPages != null && e.CurrentPages.Count > 0)
            {
                // Example: current pages [3, 2] are sorted to [2, 3], widened to [1, 2, 3, 4] when
                // page 4 exists, and then compared with a copy of the requested list. The copy is
                // used because RequestPages and RemovePages change the real list.
                if (OverscanCount == 1)
                {
                    // Original single page flow
                    var currentPages = new List<int>(e.CurrentPages);
                    currentPages.Sort();

                    if (currentPages.Count > 0 && currentPages[0] > 0)
                        currentPages.Insert(0, currentPages[0] - 1);

                    if (m_viewportManager != null && currentPages.Count > 0 && currentPages[currentPages.Count - 1] < m_viewportManager.PageCount - 1)
                        currentPages.Add(currentPages[currentPages.Count - 1] + 1);

                    List<int>? RequestPageIndexes = null, RemovePageIndexes = null;
                    var blankIndexes = m_blankPageViewIndexes != null ?
                        new List<int>(m_blankPageViewIndexes) : new List<int>();
                    CollectionUtils.CompareLists(blankIndexes, currentPages, out RequestPageIndexes, out RemovePageIndexes);

                    if (RemovePageIndexes != null && RemovePageIndexes.Count > 0)
                        RemovePages(RemovePageIndexes);

                    if (RequestPageIndexes != null && RequestPageIndexes.Count > 0)
                        RequestPages(RequestPageIndexes);
                }
                else
                {
                    // Buffered mode: [current - N, visible..., current + N]
                    var visible = new List<int>(e.CurrentPages);
                    visible.Sort();
                    int firstVisible = visible.FirstOrDefault();
                    int lastVisible = visible.LastOrDefault();

                    var extras = new List<int>();
                    // Up to OverscanCount pages above
                    for (int i = 1; i <= OverscanCount; i++)
                    {
                        if (firstVisible - i >= 0)
                            extras.Add(firstVisible - i);
                    }
                    // Up to OverscanCount pages below
                    for (int i = 1; i <= OverscanCount; i++)
                    {
                        if (m_viewportManager != null && lastVisible + i < m_viewportManager.PageCount)
                            extras.Add(lastVisible + i);
                    }

                    var desiredIndexes = new List<int>();
                    desiredIndexes.AddRange(visible);
                    desiredIndexes.AddRange(extras);

                    List<int>? RequestPageIndexes = null, RemovePageIndexes = null;

                    CollectionUtils.CompareLists(m_blankPageViewIndexes, desiredIndexes, out RequestPageIndexes, out RemovePageIndexes);

                    if (RemovePageIndexes != null && RemovePageIndexes.Count > 0)
                        RemovePages(RemovePageIndexes);

                    if (RequestPageIndexes != null && RequestPageIndexes.Count > 0)
                        RequestPages(RequestPageIndexes);

                    m_currentVisiblePages = visible;

                    // Drive cache warmup + orphan trim from the same window the
                    // overscan logic computes, so cache coverage tracks RequestPageIndexes.
                    if (m_pageCacheManager != null && m_viewportManager != null
                        && m_viewportManager.PagesBoundsInfo != null)
                    {
                        // The warmup and trim range matches the window used by
                        // BufferRender_UpdateFromViewport. The zoom passed to the cache is at
                        // least 1.0.
                        int warmFirst = Math.Max(0, firstVisible - OverscanCount);
                        int warmLast = Math.Min((int)m_viewportManager.PageCount - 1, lastVisible + OverscanCount);
                        double currentZoom = Math.Max(1.0, m_viewportManager.ZoomFactor);
                        m_pageCacheManager.ScheduleWarmupDeferred(
                            visible,
                            warmFirst,
                            warmLast,
                            p => m_viewportManager.PagesBoundsInfo[p].Size,
                            currentZoom,
                            2,
                            idx =>
                                m_viewportManager?.IsViewportRenderingRequired(idx) ?? false,
                            m_viewportManager.ScrollVelocityPixelsPerMs,
                            2.0);
                        m_pageCacheManager.TrimOutsideRange(warmFirst, warmLast);
                    }
                    BufferRender_UpdateFromViewport(visible);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// In the single-page flow, content is rendered here for every requested page. In the
        /// buffered flow, content arrives through the cache attach pump, so only the text managers
        /// are refreshed.
        /// </summary>
        private void OnPageContentsRequested(object? sender, EventArgs e)
        {
            if (OverscanCount == 1
                && m_blankPageViewIndexes != null
                && m_blankPageViewIndexes.Count > 0)
            {
                RenderPagesContent(m_blankPageViewIndexes);
            }

            if (OverscanCount != 1)
                SetTextInfoManager();
        }

        /// <summary>
        /// Only the view of the current page is affected. Its selection bubbles and menu are hidden
        /// and the pointer-pressed position is reset while the zoom runs.
        /// </summary>
        private void OnZoomStarted(object? sender, EventArgs e)
        {
            if (m_viewportManager == null) return;
            int index = GetChildIndex(m_viewportManager.CurrentPageNumber - 1);
            if (index != -1 && this.Children.Count > index && this.Children[index] is PdfPageView view)
            {
                view.IsZoomStarted = true;
                view.RemoveSelectionEnds();
                view.ClearContextMenu();
                view.PointerPressedPosition = null;
            }
        }

        /// <summary>
        /// The zoom flag on the current page is cleared before the Handled check, so it resets even
        /// when the application handled the selection. The selection ends and the menu come back
        /// only on the page holding the selection.
        /// </summary>
        private void OnZoomEnded(object? sender, EventArgs e)
        {
            int index;
            PdfPageView? selectionPageView;
            selectionPageView = null;
            if (m_viewportManager != null)
            {
                index = GetChildIndex(m_viewportManager.CurrentPageNumber - 1);
                if (index != -1 && this.Children.Count > index && this.Children[index] is PdfPageView view)
                {
                    selectionPageView = view;
                    view.IsZoomStarted = false;
                }
            }
            if (_selectionChangedEventArgs != null && _selectionChangedEventArgs.Handled)
                return;

            if (m_viewportManager == null)
                return;

            if (this._textInfoManager != null)
            {
                // Adding selection end marks
                if (_selectionEndHelper != null && _textInfoManager.IsSelectionBubbleBased && _textInfoManager.CurrentSelectionPageNumber == selectionPageView?.PageNumber)
                {
                    selectionPageView?.AddSelectionEnds(_selectionEndHelper);
                }

                if (_textInfoManager.CurrentSelectionPageNumber == selectionPageView?.PageNumber && _textInfoManager.SelectedTextLineBoundsInPixels.Count > 0 && m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.None)
                {
                    selectionPageView?.ShowContextMenu();
                }
            }
        }

        /// <summary>
        /// Acts only when the current page holds a selection with rectangles. The menu is cleared
        /// and, when no redaction mode is active, shown again so that it follows the scrolled
        /// selection.
        /// </summary>
        private void OnScrollChanged(object? sender, EventArgs e)
        {
            PdfPageView? selectionPageView;
            if (_selectionChangedEventArgs != null && _selectionChangedEventArgs.Handled)
                return;

            if (m_viewportManager == null || this._textInfoManager == null)
                return;

            int index = GetChildIndex(m_viewportManager.CurrentPageNumber - 1);
            if (index != -1 && this.Children.Count > index && this.Children[index] is PdfPageView view)
            {
                if (this._textInfoManager.CurrentSelectionPageNumber != view.PageNumber)
                    return;

                if (view == null || view.m_selectionRectangles == null || view.m_selectionRectangles.Count == 0)
                    return;

                selectionPageView = view;

                if (selectionPageView != null)
                {
                    // Clear context menu till scrolling end
                    selectionPageView?.ClearContextMenu();

                    if (m_documentManager != null)
                    {
                        if (m_redactionManager != null && m_redactionManager.RedactionMode == RedactionMode.None)
                        {
                            selectionPageView?.ShowContextMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes children from the end, unloading and disposing each one. It then detaches the
        /// redaction and page-cache handlers and drops every manager reference.
        /// </summary>
        internal void Dispose()
        {
            int last = this.Children.Count;
            for (int i = last - 1; i >= 0; i--)
            {
                if (this.Children[i] is PdfPageView view)
                {
                    this.Children.Remove(view);
                    view.Unload();
                    view.Dispose();
                }
            }

            if (m_redactionManager != null)
            {
                m_redactionManager.RedactionModeChanged -= OnRedactionModeChanged;
                m_redactionManager = null;
            }

            if (m_pageCacheManager != null)
            {
                m_pageCacheManager.PageCached -= OnPageCached;
                m_pageCacheManager = null;
            }

            if (this._textInfoManager != null)
                this._textInfoManager = null;

            if (this._selectionChangedEventArgs != null)
                this._selectionChangedEventArgs = null;

            if (this.annotationsLoader != null)
                this.annotationsLoader = null;

            if (this.m_viewportManager != null)
                this.m_viewportManager = null;

            if (this.m_documentManager != null)
                this.m_documentManager = null;
        }
    }
}
