using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Themes;
using Colors = Microsoft.Maui.Graphics.Colors;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = Microsoft.Maui.Graphics.PointF;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The SfPdfViewer is a form of web part used for viewing portable document format (pdf) files.
    /// </summary>
    public partial class SfPdfViewer : SfView, ITouchListener, IThemeElement
    {
        /// <summary>
        /// Gets a list of outline elements in the loaded document's outline view, representing bookmarks.
        /// </summary>
        public IReadOnlyList<OutlineElement> DocumentOutline
        {
            get
            {
                // The outline is built lazily on first access and rebuilt while it is still empty,
                // so a document without bookmarks repopulates on every read. A new list is
                // returned rather than null when nothing is loaded.
                if (m_documentManager != null && m_documentManager.LoadedDocument != null && (documentOutline == null || documentOutline.Count == 0))
            {
                PopulateDocumentOutline(m_documentManager.LoadedDocument.Bookmarks);
            }
                return documentOutline ?? (IReadOnlyList<OutlineElement>)new List<OutlineElement>();
            }
        }

        /// <summary>
        /// Gets or sets whether the current zoom level should be retained when navigating to a different page in the PDF document.  
        /// The default value is false.
        /// </summary>
        public bool PersistZoomOnPageChange
        {
            get { return (bool)GetValue(PersistZoomOnPageChangeProperty); }
            set { SetValue(PersistZoomOnPageChangeProperty, value); }
        }

        /// <summary>
        /// Gets the GoToPage command.
        /// </summary>
        public ICommand GoToPageCommand { get; private set; }

        /// <summary>
        /// Gets the GoToPreviousPage command.
        /// </summary>
        public ICommand GoToPreviousPageCommand { get; private set; }

        /// <summary>
        /// Gets the GoToNextPage command.
        /// </summary>
        public ICommand GoToNextPageCommand { get; private set; }

        /// <summary>
        /// Gets the GoToFirstPage command.
        /// </summary>
        public ICommand GoToFirstPageCommand { get; private set; }

        /// <summary>
        /// Gets the GoToLastPage command.
        /// </summary>
        public ICommand GoToLastPageCommand { get; private set; }

        /// <summary>
        /// Gets the PrintDocument command.
        /// </summary>
        public ICommand PrintDocumentCommand { get; private set; }

        /// <summary>
        /// Gets the ScrollToOffset command.
        /// </summary>
        public ICommand ScrollToOffsetCommand { get; private set; }

        /// <summary>
        /// Gets the LoadDocument command.
        /// </summary>
        public ICommand LoadDocumentCommand { get; private set; }

        /// <summary>
        /// Gets the SaveDocument command.
        /// </summary>
        public ICommand SaveDocumentCommand { get; private set; }

        /// <summary>
        /// Gets the Undo command.
        /// </summary>
        public ICommand UndoCommand { get; private set; }

        /// <summary>
        /// Gets the Redo command.
        /// </summary>
        public ICommand RedoCommand { get; private set; }

        /// <summary>
        /// Gets the RemoveAllAnnotations command.
        /// </summary>
        public ICommand RemoveAllAnnotationsCommand { get; private set; }

        /// <summary>
        /// Gets the SearchText command.
        /// </summary>
        public ICommand SearchTextCommand { get; private set; }

        Point LastTouchPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the liquid glass effect is enabled in SfPdfViewer.
        /// </summary>
        /// <value>A <see cref="bool"/> indicating whether the liquid glass effect is enabled.</value>
        public bool EnableLiquidGlassEffect
        {
            get { return (bool)GetValue(EnableLiquidGlassEffectProperty); }
            set { SetValue(EnableLiquidGlassEffectProperty, value); }
        }

        /// <summary>
        /// Invoked when the document is unloaded.
        /// </summary>
        public event EventHandler<System.EventArgs> DocumentUnloaded;

        /// <summary>
        /// Occurs when an annotation is selected.
        /// </summary>
        public event EventHandler<AnnotationEventArgs> AnnotationSelected;

        /// <summary>
        /// Occurs when an annotation selection is cleared.
        /// </summary>
        public event EventHandler<AnnotationEventArgs> AnnotationDeselected;

        /// <summary>
        /// Occurs when an annotation is edited.
        /// </summary>
        public event EventHandler<AnnotationEventArgs> AnnotationEdited;

        /// <summary>
        /// Occurs when an annotation is added.
        /// </summary>
        public event EventHandler<AnnotationEventArgs> AnnotationAdded;

        /// <summary>
        /// Occurs when an annotation is deleted.
        /// </summary>
        public event EventHandler<AnnotationEventArgs> AnnotationRemoved;

        /// <summary>
        /// Invoked when the document is loaded.
        /// </summary>
        public event EventHandler<System.EventArgs> DocumentLoaded;

        /// <summary>
        /// Invoked when the document loading failed.
        /// </summary>
        public event EventHandler<DocumentLoadFailedEventArgs> DocumentLoadFailed;

        /// <summary>
        /// Invoked when the password is requested.
        /// </summary>
        public event EventHandler<PasswordRequestedEventArgs> PasswordRequested;

        /// <summary>
        /// Occurs when a hyperlink is clicked within the PDF document.
        /// </summary>
        public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;

        /// <summary>
        /// Occurs during a text search within the currently opened PDF document, reporting the progress of the search operation.
        /// </summary>
        public event EventHandler<TextSearchProgressEventArgs> TextSearchProgress;


        /// <summary>
        /// Occurs when there is a modification in the text selection within the PDF document.
        /// </summary>
        public event EventHandler<TextSelectionChangedEventArgs> TextSelectionChanged;

        /// <summary>
        /// Indicates that the SfPdfViewer has been tapped by the user.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tapped;

        /// <summary>
        /// Invoked when the form filed value is changed.
        /// </summary>
        public event EventHandler<FormFieldValueChangedEventArgs> FormFieldValueChanged;

        /// <summary>
        /// Invoked when the form filed focus is changed.
        /// </summary>
        public event EventHandler<FormFieldFocusChangedEvenArgs> FormFieldFocusChanged;

        /// <summary>
        /// Invoked when the signature field change to the created state.
        /// </summary>
        public event EventHandler<SignatureCreatedEventArgs> SignatureCreated;

        /// <summary>
        /// Occurs when the free text modal view appearing.
        /// </summary>
        public event EventHandler<AnnotationModalViewAppearingEventArgs> FreeTextModalViewAppearing;

        /// <summary>
        /// Occurs when the free text modal view disappeared.
        /// </summary>
        public event EventHandler<EventArgs> FreeTextModalViewDisappearing;

        /// <summary>
        /// Occurs when the sticky note modal view appearing.
        /// </summary>
        public event EventHandler<AnnotationModalViewAppearingEventArgs> StickyNoteModalViewAppearing;

        /// <summary>
        /// Occurs when the sticky note modal view disappeared.
        /// </summary>
        public event EventHandler<EventArgs> StickyNoteModalViewDisappearing;

        /// <summary>
        /// Occurs when the custom stamp modal view appearing.
        /// </summary>
        public event EventHandler<AnnotationModalViewAppearingEventArgs> CustomStampModalViewAppearing;

        /// <summary>
        /// Occurs when the custom stamp modal view disappeared.
        /// </summary>
        public event EventHandler<EventArgs> CustomStampModalViewDisappearing;

        /// <summary>
        /// Occurs when the signature modal view appearing.
        /// </summary>
        public event EventHandler<FormFieldModalViewAppearingEventArgs> SignatureModalViewAppearing;

        /// <summary>
        /// Occurs when the signature modal view disappeared.
        /// </summary>
        public event EventHandler<EventArgs> SignatureModalViewDisappearing;

        /// <summary>
        /// Occurs when annotations are successfully loaded.
        /// </summary>
        /// <remarks>
        /// This event provides notification that all existing annotations within the PDF document have been successfully loaded and are now available for interaction.
        /// </remarks>
        public event EventHandler<EventArgs> AnnotationsLoaded;

        /// <summary>
        /// Invoked when the value for <see cref="MinZoomFactor"/> property is changed.
        /// </summary>
        private static object CoerceMinZoom(BindableObject bindable, object value)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                // When the scroll view does not exist yet, the null-conditional call turns the
                // value into null instead of leaving it unchanged.
                value = pdfViewer.ScrollView?.GetCoercedMinZoom(value);
            }

            return value;
        }

        /// <summary>
        /// Invoked when the value for <see cref="ZoomFactor"/> property is changed.
        /// </summary>
        private static object CoerceZoom(BindableObject bindable, object value)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                // When the scroll view does not exist yet, the null-conditional call turns the
                // value into null instead of leaving it unchanged.
                value = pdfViewer.ScrollView?.GetCoercedZoom(value);
            }

            return value;
        }

        /// <summary>
        /// Invoked when the value for <see cref="MaxZoomFactor"/> property is changed.
        /// </summary>
        private static object CoerceMaxZoom(BindableObject bindable, object value)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                // When the scroll view does not exist yet, the null-conditional call turns the
                // value into null instead of leaving it unchanged.
                value = pdfViewer.ScrollView?.GetCoercedMaxZoom(value);
            }

            return value;
        }

        /// <summary>
        /// Invoked when the value for <see cref="OverscanCount"/> property is changed.
        /// </summary>
        private static void OnOverscanCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The overscan count is applied only in continuous layout. The two values are compared
            // by reference after boxing, so this check does not filter out an unchanged count.
            if (oldValue != newValue && bindable is SfPdfViewer pdfViewer && pdfViewer.PageLayoutMode == PageLayoutMode.Continuous)
            {
                if (pdfViewer.DocumentView != null && pdfViewer.m_viewportManager != null)
                {
                    // The page cache manager is created on demand, because the overscan pages
                    // requested next depend on it.
                    if (pdfViewer.m_documentManager != null && pdfViewer.m_documentManager.PdfPageCacheManager == null)
                        pdfViewer.m_documentManager.InitializePdfPageCacheManager();
                    pdfViewer.DocumentView.OverscanCount = (int)newValue;
                    pdfViewer.m_viewportManager.InvokePagesRequest();
                }
                else
                {
                    // Before the document view and viewport manager exist, the value is kept as a
                    // pending request.
                    pdfViewer.m_overscanCountRequest = (int)newValue;
                }
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="MinZoomFactor"/> property is changed.
        /// </summary>        
        private static void OnMinZoomChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                if (pdfViewer.ScrollView != null)
                    pdfViewer.ScrollView.MinZoomFactor = (double)newValue;
                else if (pdfViewer.SinglePageViewContainer != null)
                {
                    // In single-page layout every page has its own scroll view, so the limit is
                    // pushed to each one that has been created; empty slots are skipped.
                    for (int i = 0; i < pdfViewer.SinglePageViewContainer.Pages.Length; i++)
                    {
                        SinglePageScrollView? scrollView = pdfViewer.SinglePageViewContainer.Pages[i];
                        if (scrollView != null)
                            scrollView.MinZoomFactor = (double)newValue;
                    }
                }
            }
        }

        /// <summary>
        /// Handles changes to the property in PdfViewer.
        /// Shows or hides outline view based on the new value.
        /// </summary>        
        private static void OnIsOutlineViewVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && newValue is bool isVisible)
            {
                if (isVisible)
                {
                    pdfViewer.ShowOutlineView();
                }
                else
                {
                    pdfViewer.OutlineView?.Close();                  
                }
            }
        }

        /// <summary>
        /// Open redaction toolbar
        /// </summary>
        internal void OpenRedactionToolbar()
        {
            if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.ScrollableToolbar != null && !this.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible && SecondaryToolbarGridViewDesktop is not null)
            {
                this.SecondaryToolbarGridViewDesktop.IsVisible = true;
                this.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
                // The second toolbar row is given a height of 56 only when it is collapsed to
                // zero, so a height set elsewhere is kept.
                if (ToolbarGridView?.RowDefinitions[1] != null && ToolbarGridView.RowDefinitions[1].Height.Value == 0)
                {
                    ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                }
            }
        }

        /// <summary>
        /// Callback method for comment panel visible changes.
        /// </summary>
        /// <param name="bindable">The bindable object.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnIsCommentsPanelVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && newValue is bool isVisible)
            {
                pdfViewer.ShowHideCommentsPanel((bool)newValue);
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="ShowToolbars"/> property is changed.
        /// </summary>        
        private static void ShowToolbarsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && newValue is bool isVisible)
            {
                if (isVisible)
                {
                    pdfViewer.ShowToolbar();
                }
                else
                {
                    pdfViewer.HideToolbar();
                }

                // The save-signature option follows toolbar visibility.
                SignatureViewModel? context = pdfViewer.signatureViewOverlay?.BindingContext as SignatureViewModel;
                if (context != null)
                {
                    context.ShowSaveSignature = isVisible;
                }
            }
        }


        /// <summary>
        /// Invoked when the value for <see cref="MaxZoomFactor"/> property is changed.
        /// </summary>
        private static void OnMaxZoomChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                if (pdfViewer.ScrollView != null)
                    pdfViewer.ScrollView.MaxZoomFactor = (double)newValue;
                else if (pdfViewer.SinglePageViewContainer != null)
                {
                    // In single-page layout every page has its own scroll view, so the limit is
                    // pushed to each one that has been created; empty slots are skipped.
                    for (int i = 0; i < pdfViewer.SinglePageViewContainer.Pages.Length; i++)
                    {
                        SinglePageScrollView? scrollView = pdfViewer.SinglePageViewContainer.Pages[i];
                        if (scrollView != null)
                            scrollView.MaxZoomFactor = (double)newValue;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="AnnotationMode"/> property is changed.
        /// </summary>        
        private static void OnAnnotationModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                pdfViewer.OnAnnotationModeChanged((AnnotationMode)newValue);

                // Any overlay toolbar or sticky note dialog from the previous mode is closed so it
                // does not stay open under the new mode.
                pdfViewer.CloseOverlayToolbar(false);
                pdfViewer.CloseDialog(pdfViewer.StickyNoteDialog, false);
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="RedactionMode"/> property is changed.
        /// </summary>        
        private static void OnRedactionModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                pdfViewer.OnRedactionModeChanged((RedactionMode)newValue);

            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="PersistZoomOnPageChange"/> property is changed.
        /// </summary>        
        private static void OnPersistZoomOnPageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                // Keeping the zoom across pages works only with a plain zoom level, so fit modes
                // are turned off.
                if (newValue is bool value && value)
                    pdfViewer.ZoomMode = ZoomMode.Default;
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="DocumentSource"/> property is changed.
        /// Here we need to load PDF document based on the following conditions:
        /// 1. If the newValue is null then perform <see cref="Unload"/> method.
        /// 2. If <see cref="m_isControlLoaded"/> is true then invoke <see cref="LoadDocument(object)"/> method.
        /// </summary>        
        private static void OnDocumentSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                if (newValue != null)
                {
                    // Before the control is loaded the source is only stored; the scroll view's
                    // Loaded or SizeChanged handler loads it later.
                    if (pdfViewer.m_isControlLoaded)
                    {
                        pdfViewer.m_isAsynchronousLoadRequest = true;
                        pdfViewer.LoadDocument(newValue, pdfViewer.m_password, pdfViewer.flattenOptions);
                    }
                }
                else
                {
                    pdfViewer.Unload();
                }
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="ShowScrollHead"/> property is changed.
        /// </summary>        
        private static void OnShowScrollHeadPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Invoked when the value for <see cref="EnableDocumentLinkAnnotation"/> property is changed.
        /// </summary>        
        private static void OnEnableDocumentLinkAnnotationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && pdfViewer.annotationsLoader != null)
            {
                pdfViewer.annotationsLoader.EnableDocumentLinkNavigation = (bool)newValue;
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="EnableHyperlinkNavigation"/> property is changed.
        /// </summary>        
        private static void OnEnableHyperlinkNavigationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && pdfViewer.annotationsLoader != null)
            {
                pdfViewer.annotationsLoader.EnableHyperlinkNavigation = (bool)newValue;
            }
        }

        /// <summary>
        /// Property change callback for <see cref="EnableTextSelection"/>
        /// </summary>
        private static void OnEnableTextSelectionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer && pdfViewer.m_textInfoManager != null)
            {
                pdfViewer.m_textInfoManager.EnableTextSelection = (bool)newValue;
                pdfViewer.SetTextInfoManager();
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="PageNumber"/> property is changed.
        /// </summary>        
        static void OnPageNumberChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != newValue && bindable is SfPdfViewer pdfViewer)
            {
                if (pdfViewer.TopToolbarDesktop is not null)
                {
                    pdfViewer.TopToolbarDesktop.UpdatePageEntry();
                }
                // In single-page layout every page has its own scroll view, so the zoom is applied
                // again to the new page when a fit mode or persisted zoom is active.
                if (pdfViewer.SinglePageViewContainer != null && pdfViewer.PageLayoutMode == PageLayoutMode.Single && (pdfViewer.ZoomMode != ZoomMode.Default || pdfViewer.PersistZoomOnPageChange))
                    pdfViewer.ZoomTo(pdfViewer.ZoomFactor);
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="ZoomFactor"/> property is changed.
        /// </summary>        
        static void OnZoomChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                double zoomFactor = (double)newValue;
                if (pdfViewer.PageLayoutMode == PageLayoutMode.Continuous)
                {
                    if (pdfViewer.ScrollView != null)
                    {
                        // ZoomTo is skipped when the view already has this zoom. This stops an
                        // endless loop, because the scroll view's own zoom change writes back into
                        // ZoomFactor.
                        if (pdfViewer.ScrollView.ZoomFactor != zoomFactor)
                            pdfViewer.ZoomTo(zoomFactor);
                    }
                    else
                        pdfViewer.ZoomTo(zoomFactor);
                }
                else
                {
                    if (pdfViewer.SinglePageViewContainer != null)
                    {
                        var scrollView = pdfViewer.GetCurrentSinglePageView(pdfViewer.PageNumber);
                        if (scrollView != null)
                        {
                            if (scrollView.ZoomFactor != zoomFactor)
                                pdfViewer.ZoomTo(zoomFactor);
                        }
                    }
                    else
                        pdfViewer.ZoomTo(zoomFactor);
                }

                // A shared static value, so the last viewer to change zoom sets it for every
                // annotation reader.
                AnnotationConstants.ZoomFactor = zoomFactor;
                pdfViewer?.annotationsLoader?.RefreshAnnotations();
                pdfViewer?.PositionStickyNoteOnZoom();

                if (pdfViewer is not null)
                {
                    // A zoom set by the user drops out of any fit mode; zoom changes made by
                    // switching modes, starting the single-page view or loading a new document
                    // keep the mode.
                    if (!pdfViewer.IsZoomModeChanging && !pdfViewer.IsSinglePageScrollViewInitializing && !pdfViewer.m_newDocumentLoad)
                        pdfViewer.ZoomMode = ZoomMode.Default;

                    // The mobile zoom view is shown only in Default mode, when its own view is
                    // visible; any other mode hides it.
                    if (pdfViewer.TopToolbarMobile != null && pdfViewer.TopToolbarMobile.ZoomView?.View != null && pdfViewer.TopToolbarMobile.ZoomView.IsVisible && pdfViewer.ZoomMode == ZoomMode.Default)
                    {
                        pdfViewer.TopToolbarMobile.ZoomView.View.IsVisible = true;
                    }

                    if (pdfViewer.TopToolbarMobile != null && pdfViewer.TopToolbarMobile.ZoomView?.View != null && pdfViewer.ZoomMode != ZoomMode.Default)
                    {
                        pdfViewer.TopToolbarMobile.ZoomView.View.IsVisible = false;
                    }
                }
            }
        }

        private void OnScrollViewPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ScrollView.ViewportHeight):
                    // Viewport height changes before a document loads are ignored, since there are
                    // no pages to lay out.
                    if (!m_isDocumentLoaded)
                        return;
                    if (this.ScrollView is not null)
                        this.m_viewportManager?.UpdateScrollData(this.ScrollView.ScrollX, this.ScrollView.ScrollY, this.ScrollView.ViewportWidth, this.ScrollView.ViewportHeight, false, false);
                    AdjustZoomForZoomMode(this.ZoomMode);
                    break;
                case nameof(ScrollView.ZoomFactor):
                    if (this.ScrollView is not null) ZoomFactor = this.ScrollView.ZoomFactor;
                    break;
            }

            // The desktop navigation buttons are updated through the dispatcher so the changes run
            // on the UI thread. First page: Previous off, Next on only if there are several pages.
            // Last page: the reverse. A single page disables both; that check comes last so it
            // overrides the earlier ones.
            if (TopToolbarDesktop != null && TopToolbarDesktop.PreviousPage is not null && PageNumber == 1)
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    TopToolbarDesktop.PreviousPage.IsEnabled = false;

                    if (TopToolbarDesktop.NextPage is not null && PageCount > 1)
                    {
                        TopToolbarDesktop.NextPage.IsEnabled = true;
                    }
                });
            }

            if (TopToolbarDesktop != null)
            {
                if (TopToolbarDesktop.NextPage is not null && PageNumber == PageCount)
                {
                    DispatcherUtils.Dispatch(this, () =>
                    {
                        TopToolbarDesktop.NextPage.IsEnabled = false;

                        if (TopToolbarDesktop.PreviousPage is not null && PageCount > 1)
                        {
                            TopToolbarDesktop.PreviousPage.IsEnabled = true;
                        }
                    });
                }
            }

            if (TopToolbarDesktop != null && TopToolbarDesktop.PreviousPage is not null && TopToolbarDesktop.NextPage is not null && PageCount == 1)
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    TopToolbarDesktop.PreviousPage.IsEnabled = false;
                    TopToolbarDesktop.NextPage.IsEnabled = false;
                });
            }
        }

        private void OnViewportPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewportManager.CurrentPageNumber))
            {
                if (m_viewportManager != null)
                    PageNumber = m_viewportManager.CurrentPageNumber;
                // The page number is set before the outline and command states refresh, because
                // both read it.
                this.OutlineView?.UpdateOutlineViewPageNumber(this.PageNumber);
                RefreshPageCommandCanExecutes();
                if (TopToolbarDesktop != null && TopToolbarDesktop.PreviousPage != null && TopToolbarDesktop.NextPage != null) 
                {
                    // For example, page 3 of 5 enables both buttons, page 1 disables Previous, and
                    // page 5 disables Next.
                    if (PageNumber == 1)
                    {
                        DispatcherUtils.Dispatch(this, () =>
                        {
                            TopToolbarDesktop.PreviousPage.IsEnabled = false;

                            if (TopToolbarDesktop.NextPage is not null && PageCount > 1)
                            {
                                TopToolbarDesktop.NextPage.IsEnabled = true;
                            }
                        });
                    }
                    else if (PageNumber == PageCount)
                    {
                        DispatcherUtils.Dispatch(this, () =>
                        {
                            TopToolbarDesktop.NextPage.IsEnabled = false;

                            if (TopToolbarDesktop.PreviousPage is not null && PageCount > 1)
                            {
                                TopToolbarDesktop.PreviousPage.IsEnabled = true;
                            }
                        });
                    }
                    else if (PageNumber > 1 && PageNumber < PageCount)
                    {
                        DispatcherUtils.Dispatch(this, () =>
                        {
                            TopToolbarDesktop.PreviousPage.IsEnabled = true;
                            TopToolbarDesktop.NextPage.IsEnabled = true;
                        });
                    }
                }
            }
        }

        private void OnDocumentPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCount")
            {
                if (m_documentManager != null)
                    PageCount = m_documentManager.PageCount;
            }
            else if (e.PropertyName == "PageSizeMultiplier")
            {
                if (m_documentManager != null && m_viewportManager != null)
                {
                    // The page size multiplier is applied to both the viewport and the annotation
                    // settings so that page and annotation geometry stay at the same scale.
                    m_viewportManager.PageSizeMultiplier = m_documentManager.PageSizeMultiplier;
                    this.AnnotationSettings.PageSizeMultiplier = m_documentManager.PageSizeMultiplier;
                }
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="PageLayoutMode"/> property is changed.
        /// </summary>        
        private static void OnPageLayoutModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
            {
                pdfViewer.OnPageLayoutModeChanged((PageLayoutMode)newValue);
            }
        }

        /// <summary>
        /// Invoked when the value for <see cref="ZoomMode"/> property is changed.
        /// </summary>        
        private static void OnZoomModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfPdfViewer pdfViewer)
                pdfViewer.OnZoomModeChanged((ZoomMode)newValue);
        }

        void AnnotationsLoader_FormFieldTapped(object? sender, FormFieldEventArgs e)
        {
            // A button with a destination scrolls to it; a signature field with no signature yet
            // gets focus and opens the signing dialog.
            if (e.FormField is ButtonFormField button && button.Destination is not null)
            {
                int pageIndex = button.Destination.PageIndex;
                PointF location = new PointF(button.Destination.Location.X, button.Destination.Location.Y);
                ScrollToLocation(pageIndex, location);
            }

            if (e.FormField is SignatureFormField field && field.Signature == null)
            {
                field.OnFocusChanged(true);
                ShowSignatureDialog(field);
            }
        }

        private async void AnnotationsLoader_LinkTapped(object? sender, LinkTappedEventArgs e)
        {
            // Links are ignored while the sticky note dialog is attached, so a tap meant for the
            // dialog does not navigate.
            var isStickyNoteDialogVisible = this.StickyNoteDialog != null && this.StickyNoteDialog.Parent != null;

            if (e.LinkView != null && !isStickyNoteDialogVisible)
            {
                var linkView = e.LinkView;

                if (string.IsNullOrEmpty(linkView.Uri) && this.EnableDocumentLinkNavigation)
                {
                    if (linkView.Destination.HasValue && m_documentManager != null && m_documentManager.PagesBoundsInfo != null)
                    {
                        // The link is highlighted for 50 ms as tap feedback, then cleared once
                        // navigation is done.
                        linkView.BackgroundColor = Color.FromArgb("#D0BCFF");
                        await Task.Delay(50);

                        // Center point need to be adjusted if the PageSizeMultiplier property is set
                        double zoomFactor = ZoomFactor * m_documentManager.PageSizeMultiplier;
                        Rect pageBounds = Rect.Zero;
                        // When the destination page index is not in the bounds table, the page
                        // origin is taken as zero.
                        if (m_documentManager.PagesBoundsInfo.ContainsKey(linkView.DestinationPageNumber - 1))
                        {
                            pageBounds = m_documentManager.PagesBoundsInfo[linkView.DestinationPageNumber - 1];
                        }
                        double pageTop = pageBounds.Top * this.ZoomFactor;
                        double pageLeft = pageBounds.Left * this.ZoomFactor;
                        double x = linkView.Destination.Value.X * zoomFactor;
                        double y = linkView.Destination.Value.Y * zoomFactor;
                        // Negative coordinates are clamped to zero so the scroll offset stays at
                        // or after the page origin.
                        x = x < 0 ? 0 : x;
                        y = y < 0 ? 0 : y;
                        if (this.PageLayoutMode == PageLayoutMode.Continuous)
                            ScrollToOffset(x + pageLeft, y + pageTop);
                        else
                        {
                            if (this.SinglePageViewContainer != null)
                                GoToPage(linkView.DestinationPageNumber);
                        }
                        linkView.BackgroundColor = Colors.Transparent;
                    }
                }
                else
                {
                    if (this.EnableHyperlinkNavigation && !string.IsNullOrEmpty(linkView.Uri))
                    {
                        // The HyperlinkClicked event can cancel the default dialog; the dialog
                        // opens with eventArgs.Uri, so a handler may change the address.
                        if (this.CanInvokeHyperlinkClickedEvent())
                        {
                            HyperlinkClickedEventArgs eventArgs = new HyperlinkClickedEventArgs(linkView.Uri);
                            this.HyperlinkClicked?.Invoke(this, eventArgs);
                            if (!eventArgs.Handled)
                            {
                                this.ShowHyperlinkDialog(SfPdfViewerResources.GetLocalizedString("OpenWebPage"), eventArgs.Uri);
                            }
                        }
                    }
                }
            }
        }
        void OnScrollViewSizeChanged(object? sender, EventArgs e)
        {
            // A density of zero means display information is not available yet. In that case
            // loading starts on the first size change rather than waiting for Loaded, and the
            // control is marked as loaded so this runs only once.
            if (DeviceDisplay.MainDisplayInfo.Density == 0 && !m_isControlLoaded)
            {

               DispatcherUtils.Dispatch(this, SetDensityOnMacOS);
               m_isControlLoaded = true;
               if (this.DocumentSource != null)
                    this.LoadDocument(this.DocumentSource, this.m_password, flattenOptions);
            }

        }
        void OnScrollViewLoaded(object? sender, EventArgs e)
        {
            DispatcherUtils.Dispatch(this, () => m_density = DeviceDisplay.MainDisplayInfo.Density);
            // The handler detaches after running so a document loads only once from this path.
            m_isControlLoaded = true;
            if (this.DocumentSource != null)
                this.LoadDocument(this.DocumentSource, this.m_password, flattenOptions);
            if (this.ScrollView != null)
                this.ScrollView.Loaded -= OnScrollViewLoaded;
        }

        private static void OnIsLiquidGlassEffectEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bool isEnable = (bool)newValue;
            if (bindable is SfPdfViewer pdfViewer) 
            {
            }
        }

        void SetLiquidGlassEffectForToolbar(bool isEnableEffect)
        {
        }

        internal void SetLiquidGlassEffectForShapeOverlayToolbar(bool enableLiquidGlassEffect)
        {
        }

        internal void SetLiquidGlassEffectForTextMarkUpOverlayToolbar(bool enableLiquidGlassEffect)
        {
        }

        void SetLiquidGlassEffectForColorPalette(bool isEnableEffect)
        {
            this.ColorPalette?.SetLiquidGlassEffect(isEnableEffect);
            this.StrokeAndFillColorPalette?.SetLiquidGlassEffect(isEnableEffect);
            this.FreeTextColorPalette?.SetLiquidGlassEffect(isEnableEffect);
            this.ThicknessPalette?.SetLiquidGlassEffect(isEnableEffect);
            this.OpacityPalette?.SetLiquidGlassEffect(isEnableEffect);
        }

        void SetLiquidGlassEffectForDropDown(bool isEnableEffect)
        {
        }

        void SetLiquidGlassEffectForDialogs(bool isEnableEffect)
        {
            this.SearchDialog?.SetLiquidGlassEffect(isEnableEffect);
            passwordDialog?.SetLiquidGlassEffect(isEnableEffect);
            this.OutlineView?.SetLiquidGlassEffect(isEnableEffect);
            signatureViewOverlay?.SetLiquidGlassEffect(isEnableEffect);
            CustomStampViewDialog?.SetLiquidGlassEffect(isEnableEffect);
            StampViewDialogMobile?.SetLiquidGlassEffect(isEnableEffect);
            messageDialog?.SetLiquidGlassEffect(isEnableEffect);
            hyperlinkDialog?.SetLiquidGlassEffect(isEnableEffect);
            this.RedactionDialog?.SetLiquidGlassEffect(isEnableEffect);
            this.RedactionPageDialog?.ApplyLiquidGlassEffect(isEnableEffect);
        }

        private void OnZoomChangingCompleted(object? sender, EventArgs e)
        {
            this.DocumentView?.RefreshPages();
        }

        private void OnDocumentLoadingFailed(object? sender, DocumentLoadFailedEventArgs? e)
        {
            // The partially loaded document is unloaded and the busy indicator hidden before any
            // reporting, so handlers of the failure never see a half-loaded viewer.
            Unload();
            LoadingIndicator?.CanShowBusy(false);
            // The password dialog is told of the bad password only when this exact message arrives
            // while the dialog is open, so the user can retry with the same source; any other
            // failure clears the pending password request and backup inputs before reporting.
            // Changing the message text elsewhere would route a wrong password to the general
            // failure path.
            if (e is not null && e.Message == "Can't open an encrypted document. The password is invalid." && this.passwordDialog != null && this.passwordDialog.IsOpen)
            {
                this.passwordDialog.NotifyInvalidPassword();
            }
            else
            {
                UnloadPasswordEventArgs();
                ClearBackupLoadInputs();
                // A cancellation is reported through NotifyDocumentLoadingFailed with no
                // exception, while every other failure goes through InvokeDocumentLoadFailed with
                // the original event arguments.
                if (e != null && e.Message == "Document loading has been cancelled")
                    NotifyDocumentLoadingFailed(null, e.Message);
                else
                    this.InvokeDocumentLoadFailed(e);
            }
        }

        private void OnPasswordVerified(object? sender, EventArgs e)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                this.passwordDialog?.Reset();
                this.ClosePasswordDialog();
            });
        }

        void PasswordDialog_CloseRequested(object? sender, EventArgs e)
        {
            this.ClosePasswordDialog();
            // Closing the password dialog cancels the load and reports it as cancelled.
            this.NotifyDocumentLoadingFailed(null, "Document loading has been cancelled");
        }

        void PasswordDialog_OnSubmitted(object? sender, EventArgs e)
        {
            // A retry reloads the source that asked for the password, using the password typed
            // into the dialog.
            if (m_passwordRequestedEventArgs != null && this.passwordDialog != null)
                this.LoadDocument(m_passwordRequestedEventArgs.DocumentSource, this.passwordDialog.Password, flattenOptions);
        }

        internal void UpdatePageNumberLabel()
        {
            this.PageCountLabelView?.SetPageNumberLabelText(PageNumber);
        }

        internal void OnDocumentLoaded(DocumentLoadedEventArgs e)
        {
            // The password request is cleared first because a successful load ends any pending
            // password prompt.
            UnloadPasswordEventArgs();
            if (TopToolbarDesktop is not null)
                TopToolbarDesktop.EnablePrimaryToolbarIcons();
            TopToolbarMobile?.EnableTopToolbarIcons();
            // Undo and redo are hidden because a freshly loaded document has no edit history.
            if (TopToolbarDesktop?.UndoView?.View != null)
                TopToolbarDesktop.UndoView.View.IsVisible = false;
            if (TopToolbarDesktop?.RedoView?.View != null)
                TopToolbarDesktop.RedoView.View.IsVisible = false;
            if (m_viewportManager != null && ScrollView != null)
            {
                if (this.PageLayoutMode == PageLayoutMode.Single)
                {
                    // A single-page layout requested before the load switches the view now and
                    // then resets the request to Continuous, so the switch happens only once;
                    // otherwise the existing single-page container is initialized at the current
                    // page.
                    if (m_pageLayoutModeRequest == PageLayoutMode.Single)
                    {
                        SwitchToSinglePageViewMode();
                        m_pageLayoutModeRequest = PageLayoutMode.Continuous;
                    }
                    else
                        this.SinglePageViewContainer?.Intialize(m_viewportManager.CurrentPageNumber, false);
                }

                // A pending GoToPage or ScrollTo request already placed the viewport, so resetting
                // the scroll data to the top-left would overwrite that position; the requests are
                // only cleared in that case.
                if (!m_goToPageRequest.HasValue && !m_scrollToRequest.HasValue)
                {
                    m_viewportManager.UpdateScrollData(0, 0, ScrollView.ViewportWidth, ScrollView.ViewportHeight, false, false);
                }
                else
                {
                    m_goToPageRequest = null;
                    m_scrollToRequest = null;
                }
            }

            LoadingIndicator?.CanShowBusy(false);
            // The DocumentLoaded event is raised only if loading was not cancelled in the
            // meantime; a cancellation that arrives after the load finished still unloads the
            // document and reports it as cancelled, so subscribers never get both a loaded and a
            // cancelled notice.
            if (m_cancellationTokenSource is null || !m_cancellationTokenSource.IsCancellationRequested)
            {
                DocumentLoaded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Unload();
                NotifyDocumentLoadingFailed(null, "Document loading has been cancelled");
            }
            // Runs after either branch so the zoom matches the current zoom mode once the viewport
            // has its final size.
            AdjustZoomForZoomMode(this.ZoomMode);
        }
    }
}
