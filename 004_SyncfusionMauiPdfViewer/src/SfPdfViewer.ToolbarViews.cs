/*
 * Manages the viewer's toolbar popups, its document-load callbacks, its theme colours and its
 * redaction-mark events. Popups such as palettes, list views and dialogs are built once by a
 * Create method, added to Children in a hidden state, and then shown or hidden only by flipping
 * IsVisible. Every Show and Close method null-checks its view, so it does nothing until the
 * matching Create method has run. Load callbacks size the document view, apply any pending
 * overscan request and route password or failure events to dialogs. Redaction handlers share
 * SelectedRedactionMark and modificationMade with the undo/redo button logic.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Syncfusion.Licensing;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Hosting;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Graphics.Internals;
using Syncfusion.Maui.PdfConverter;
using Syncfusion.Maui.Themes;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Net.Mail;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// A powerful control for viewing PDF files in .NET MAUI, which provides a customizable and intuitive interface with smooth scrolling and navigation, zooming controls, page thumbnails and page navigation, as well as various form-related features.
    /// </summary>
    public partial class SfPdfViewer : SfView, ITouchListener, IThemeElement
    {
        /// <summary>
        /// Updates the undo and redo button states in the toolbar.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            // Runs only after a change has been recorded in modificationMade and when the desktop
            // top toolbar has undo and redo views plus a name to look up its toolbar definition.
            // On mobile, or when the toolbar is absent, the buttons are left unchanged.
            if (modificationMade && TopToolbarDesktop?.UndoView?.View != null && TopToolbarDesktop.RedoView?.View != null && TopToolbarDesktop.Name != null)
            {
                // The button updates run on the UI thread through DispatcherUtils, because callers
                // such as OnRedactionMarkAdded reach this from event handlers.
                DispatcherUtils.Dispatch(this, () =>
                {
                    // Looks up the toolbar definition by the desktop toolbar's name and then its
                    // item named "Undo". If either lookup yields null, the undo view is left as it
                    // was.
                    var undoItem = Toolbars.GetByName(TopToolbarDesktop.Name)?.Items?.GetByName("Undo");
                    if (undoItem != null)
                    {
                        // Visibility is only ever switched on, and only when the item itself is
                        // visible, so an item the app has hidden stays hidden. Enabling happens
                        // either way.
                        if (undoItem.IsVisible)
                        {
                            TopToolbarDesktop.UndoView.View.IsVisible = true;
                        }

                        TopToolbarDesktop.UndoView.View.IsEnabled = true;
                    }

                    // The redo view follows the same visibility rule but is set disabled, so after
                    // a new change only undo is offered.
                    var redoItem = Toolbars.GetByName(TopToolbarDesktop.Name)?.Items?.GetByName("Redo");
                    if (redoItem != null)
                    {
                        if (redoItem.IsVisible)
                        {
                            TopToolbarDesktop.RedoView.View.IsVisible = true;
                        }

                        TopToolbarDesktop.RedoView.View.IsEnabled = false;
                    }
                });
            }
        }

        #region PageSizeDropDown

        /// <summary>
        /// Closes the desktop view mode list view.
        /// </summary>
        internal void CloseViewModeListViewDesktop()
        {
            // Hides the desktop view-mode options popup. A null layout means it was never built,
            // so there is nothing to hide.
            if (ViewModeOptionsLayout != null)
                ViewModeOptionsLayout.IsVisible = false;
        }

       

        /// <summary>
        /// Closes the page size toolbar view.
        /// </summary>
        internal void ClosePageSizeToolbarView()
        {
            // Hides the page size popup if its layout exists. It acts on the same layout as
            // ClosePageSizeDrowdown below.
            if (PageSizeListViewLayout != null)
                PageSizeListViewLayout.IsVisible = false;
        }       
        #endregion

        #region Export options
        #region FileOperationListView
        /// <summary>
        /// Creates the file operation list view.
        /// </summary>
        internal void CreateFileOperationListView()
        {
            // The list view receives this viewer as its owner and is added to Children so it lays
            // out over the viewer. It then stays hidden until a caller shows it.
            this.FileOperationListView = new FileOperationListView(this);
            this.Children.Add(this.FileOperationListView);
            this.FileOperationListView.IsVisible = false;
        }

        /// <summary>
        /// Closes the file operation list view.
        /// </summary>
        internal void CloseFileOperationListView()
        {
            // Does nothing when CreateFileOperationListView has not run yet.
            if (this.FileOperationListView != null)
                this.FileOperationListView.IsVisible = false;
        }
        #endregion
        #endregion

        #region StampToolbar
        #region Color Palette View
        /// <summary>
        /// Create the color palette.
        /// </summary>
        internal void CreateColorPalette()
        {
            // Follows the same build pattern as the other palettes: owned by this viewer, added to
            // Children, and hidden until ShowColorPalette is called.
            this.ColorPalette = new ColorPalette(this);
            this.Children.Add(this.ColorPalette);
            this.ColorPalette.IsVisible = false;
        }

        /// <summary>
        /// Closes the font size list view.
        /// </summary>
        internal void CloseFontSizeListView()
        {
            // Hides the font size popup when its layout exists; otherwise nothing happens.
            if (FontSizeListViewLayout != null)
            {
                FontSizeListViewLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Create the opacity palette.
        /// </summary>
        internal void CreateOpacityPalette()
        {
            // Builds the opacity palette hidden. CloseOpacityPalette only hides it and never
            // removes it from Children.
            this.OpacityPalette = new OpacityPalette(this);
            this.Children.Add(this.OpacityPalette);
            this.OpacityPalette.IsVisible = false;
        }

        /// <summary>
        /// Builds the free-text colour palette, adds it to Children and starts it hidden.
        /// CloseFreeTextColorPalette later hides it again.
        /// </summary>
        internal void CreateFreeTextColorPalette()
        {
            this.FreeTextColorPalette = new FreeTextColorPalette(this);
            this.Children.Add(this.FreeTextColorPalette);
            this.FreeTextColorPalette.IsVisible = false;
        }
        /// <summary>
        /// Builds the thickness palette, adds it to Children and starts it hidden.
        /// CloseThicknessPalette only toggles its visibility.
        /// </summary>
        internal void CreateThicknessPalette()
        {
            this.ThicknessPalette = new ThicknessPalette(this);
            this.Children.Add(this.ThicknessPalette);
            this.ThicknessPalette.IsVisible = false;

        }

        /// <summary>
        /// Initializes the custom stamp dialog view for creating custom stamps.
        /// </summary>
        internal void CreateCustomStampDialog()
        {
            // The null check builds the dialog once and subscribes OnCustomStampCreated once, so
            // repeated calls do not stack handlers that would fire several times per stamp. Unlike
            // the palettes, this dialog is not added to Children here.
            if (CustomStampViewDialog == null)
            {
                this.CustomStampViewDialog = new CustomStampDialog(this);
                CustomStampViewDialog.CustomStampCreated += OnCustomStampCreated;
            }
        }
        #endregion
        #endregion

        #region ViewModeToolbar

        /// <summary>
        /// Closes the desktop sticky note icons list view.
        /// </summary>
        internal void CloseStickyNoteIconsListViewDesktop()
        {
            // Hides the desktop sticky-note icon list when its layout exists.
            if (StickyNoteIconListViewLayout != null)
                StickyNoteIconListViewLayout.IsVisible = false;
        }

        #endregion

        #region ColorPalette
        /// <summary>
        /// Shows the color palette.
        /// </summary>
        internal void ShowColorPalette()
        {
            // Has an effect only after CreateColorPalette has assigned ColorPalette.
            if (this.ColorPalette != null)
                this.ColorPalette.IsVisible = true;
        }

        /// <summary>
        /// Closes the color palette.
        /// </summary>
        internal void CloseColorPalette()
        {
            // Hides the colour palette while keeping the instance for the next ShowColorPalette
            // call.
            if (this.ColorPalette != null)
                this.ColorPalette.IsVisible = false;
        }
        #endregion

        /// <summary>
        /// Closes the page size drop down.
        /// </summary>
        internal void ClosePageSizeDrowdown()
        {
            // Hides the same PageSizeListViewLayout that ClosePageSizeToolbarView hides, so either
            // method closes the page size popup.
            if (PageSizeListViewLayout != null)
            {
                PageSizeListViewLayout.IsVisible = false;
            }
        }

        #region OpacityPalette
        /// <summary>
        /// Closes the opacity palette.
        /// </summary>
        internal void CloseOpacityPalette()
        {
            // Does nothing before CreateOpacityPalette has run.
            if (this.OpacityPalette != null)
                this.OpacityPalette.IsVisible = false;
        }

        /// <summary>
        /// Hides the free-text colour palette when it exists.
        /// </summary>
        internal void CloseFreeTextColorPalette()
        {
            if (this.FreeTextColorPalette != null)
                this.FreeTextColorPalette.IsVisible = false;
        }
        /// <summary>
        /// Hides the thickness palette when it exists.
        /// </summary>
        internal void CloseThicknessPalette()
        {
            if (this.ThicknessPalette != null)
                this.ThicknessPalette.IsVisible = false;
        }
        #endregion

        #region DoubleColorPalette
        /// <summary>
        /// Create the stroke and fill color palette.
        /// </summary>
        internal void CreateStrokeAndFillColorPalette()
        {
            // Builds a single palette that holds both stroke and fill colours, adds it to Children
            // and starts it hidden.
            this.StrokeAndFillColorPalette = new StrokeAndFillColorPalette(this);
            this.Children.Add(this.StrokeAndFillColorPalette);
            this.StrokeAndFillColorPalette.IsVisible = false;
        }

        /// <summary>
        /// Shows the stroke and fill color palette.
        /// </summary>
        internal void ShowStrokeAndFillColorPalette()
        {
            // Shows the stroke and fill palette if it has been created.
            if (this.StrokeAndFillColorPalette != null)
                this.StrokeAndFillColorPalette.IsVisible = true;
        }

        /// <summary>
        /// Closes the stroke and fill color palette.
        /// </summary>
        internal void CloseStrokeAndFillColorPalette()
        {
            // Hides the stroke and fill palette without disposing it.
            if (this.StrokeAndFillColorPalette != null)
                this.StrokeAndFillColorPalette.IsVisible = false;
        }
        #endregion

        #region Hide/Show AnnotationsList

        /// <summary>
        /// Hides the markup annotation list popup.
        /// </summary>
        internal void HideTextMarkupAnnotationDialog()
        {
            // Hides the text markup annotation popup when its layout exists.
            if (TextMarkupListViewLayout != null)
                TextMarkupListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// Displays the shape annotation list popup.
        /// </summary>
        internal void ShowShapeAnnotationDialog()
        {
            // Shows the shape list popup when its layout exists.
            if (ShapeAnnotationListViewLayout != null)
                ShapeAnnotationListViewLayout.IsVisible = true;

            // Calls DisappearHighlight on the shape list each time the popup is requested, even
            // when the layout itself is null. This clears any item highlight left from an earlier
            // opening.
            ShapeAnnotationListView?.DisappearHighlight();
        }

        /// <summary>
        /// Hides the shape annotation list popup.
        /// </summary>
        internal void HideShapeAnnotationDialog()
        {
            // Hides the shape list popup when its layout exists.
            if (ShapeAnnotationListViewLayout != null)
                ShapeAnnotationListViewLayout.IsVisible = false;
        }
        #endregion

        #region Search

        /// <summary>
        /// Creates the search dialog.
        /// </summary>
        internal void CreateSearchDialog()
        {
            // Each call builds a new SearchDialog with no owner argument and adds it to Children.
            this.SearchDialog = new SearchDialog();
            this.Children.Add(this.SearchDialog);
            // Forces the search box and match count to left-to-right so they do not mirror under a
            // right-to-left FlowDirection inherited from the viewer. The step is skipped if either
            // part is null.
            if (this.SearchDialog.SearchCount != null && this.SearchDialog.SearchView != null)
            {
                this.SearchDialog.SearchView.FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
                this.SearchDialog.SearchCount.FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
            }
            this.SearchDialog.IsVisible = false;
            // NoMatchesFound is routed back to the dialog through SearchDialog_NoMatchesFound.
            // Setting SearchHelper to this viewer links the dialog to the viewer's search
            // operations.
            this.SearchDialog.NoMatchesFound += SearchDialog_NoMatchesFound;
            this.SearchDialog.SearchHelper = this;
        }

        /// <summary>
        /// Shows the search dialog.
        /// </summary>
        internal void ShowSearchDialog()
        {
            // Shows the dialog only if CreateSearchDialog has assigned it.
            if (this.SearchDialog != null)
                this.SearchDialog.IsVisible = true;
        }

        /// <summary>
        /// Closes the search dialog.
        /// </summary>
        /// <param name="isPdfViewerTapped"> Specify whether the Pdfviewer is double tap or not.</param>
        internal void CloseSearchDialog(bool isPdfViewerTapped = false)
        {
            // When the close comes from a tap on the viewer, the dialog stays open while a search
            // is running (IsSearchStarted), and also when annotationsLoader is null. Any other
            // caller closes it unconditionally.
            if (isPdfViewerTapped)
            {
                if (annotationsLoader != null && !annotationsLoader.IsSearchStarted)
                    this.SearchDialog?.Close();
            }
            else
                this.SearchDialog?.Close();
        }
        #endregion

        #region PageNumber Changed

        /// <summary>
        /// Shows the page count label view.
        /// </summary>
        internal void ShowPageCountLabelView()
        {
            // Shows the page count label if it exists.
            if (this.PageCountLabelView != null)
                this.PageCountLabelView.IsVisible = true;
        }

        /// <summary>
        /// Hides the page count label view.
        /// </summary>
        internal void HidePageCountLabelView()
        {
            // Hides the page count label if it exists.
            if (this.PageCountLabelView != null)
                this.PageCountLabelView.IsVisible = false;

            // Saves the current ZoomFactor in preserveZoom every time the label is hidden, even
            // when the label is null. PreserveZoomwhenPageChangeScrollhead writes this value back,
            // so it restores whatever zoom was current at the most recent hide.
            preserveZoom = ZoomFactor;
        }

        /// <summary>
        /// Preserve Original Zoom for PageChanged
        /// </summary>
        internal void PreserveZoomwhenPageChangeScrollhead()
        {
            // Restores ZoomFactor from preserveZoom. If HidePageCountLabelView has never run, the
            // field's initial value is applied.
            ZoomFactor = preserveZoom;
        }

        /// <summary>
        /// Closes the stamp dialogs.
        /// </summary>
        internal void CloseStampDialogs()
        {
            // Each stamp popup is checked on its own, so any subset of them may be unbuilt; the
            // ones that exist are hidden.
            if (CustomStampViewDialog != null)
                CustomStampViewDialog.IsVisible = false;

            if (StampContextMenu != null)
                StampContextMenu.IsVisible = false;

            if (StandardStampListView != null)
                StandardStampListView.IsVisible = false;

            if (CustomStampListView != null)
                CustomStampListView.IsVisible = false;

            if (StampMoreOptionLayoutViewDesktop != null)
                StampMoreOptionLayoutViewDesktop.IsVisible = false;
        }
        #endregion
        /// <summary>
        /// Invokes on Search Dialog No Matches Found Event.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SearchDialog_NoMatchesFound(object? sender, EventArgs e)
        {
            // Forwards the no-match notification back into the dialog so it can report it in its
            // own UI.
            this.SearchDialog?.NotifyNoMatchesFound();
        }

        /// <summary>
        /// PasswordRequested event handler for loading password protected pdf documents in native pdf document formats.
        /// </summary>
        /// <param name="e">Event args.</param>
        /// <param name="sender">Sender</param>
        private void OnPasswordRequested(object sender, PasswordRequestedEventArgs? e)
        {
            // Unloads the partly opened document and stops the busy indicator before raising
            // PasswordRequested, so app handlers see a cleared viewer.
            Unload();
            LoadingIndicator?.CanShowBusy(false);
            PasswordRequested?.Invoke(this, e);
            // Stores the args in m_passwordRequestedEventArgs even when they are null.
            m_passwordRequestedEventArgs = e;
            if (e != null)
            {
                // Clears IsLoadingInProgress before either branch below, so the dialog flow or the
                // reload can start a new load.
                if (m_documentManager != null)
                    m_documentManager.IsLoadingInProgress = false;

                // If no handler set Handled, the built-in password dialog is shown on the UI
                // thread. If a handler set Handled with a non-empty password, the same source is
                // reloaded with the previous flattenOptions. If Handled is set but the password is
                // null or empty, nothing further happens and the viewer stays unloaded.
                if (!e.Handled)
                {
                    DispatcherUtils.Dispatch(this, ShowPasswordDialog);
                }
                else if (!string.IsNullOrEmpty(e.Password))
                {
                    LoadDocument(e.DocumentSource, e.Password, flattenOptions);
                }
            }
        }

        /// <summary>
        /// Occurs once the document pages are completely loaded.
        /// </summary>
        /// <param name="e">Document loaded event args.</param>
        /// <param name="sender">Sender</param>
        private void OnDocumentLoadingCompleted(object sender, DocumentLoadedEventArgs e)
        {
            // With null args the method returns early, so m_newDocumentLoad is not cleared and no
            // zoom-mode adjustment runs.
            if (e == null)
                return;

            if (m_viewportManager != null && m_documentManager != null)
            {
                // Takes the page count from the parsed pages. PagesBoundsInfo is copied from the
                // document manager only if the viewport does not already have it.
                m_viewportManager.PageCount = e.TotalPagesParsed;

                if (m_viewportManager.PagesBoundsInfo == null)
                    m_viewportManager.PagesBoundsInfo = m_documentManager.PagesBoundsInfo;

                // The UI-thread block sizes the document view and scroll content to the full
                // document, then updates the extent and marks the document loaded. It then runs
                // queued preload requests, loads custom bookmarks, raises DocumentLoaded, fills
                // the outline and drops the backup load inputs. m_isDocumentLoaded is set before
                // ExecutePreloadRequests, and OnDocumentLoaded runs after
                // GetLoadedCustomBookmarks.
                DispatcherUtils.Dispatch(this, () =>
                {
                    DocumentView?.SizeTo(e.DocumentWidth, e.DocumentHeight);
                    ScrollView?.UpdateContentSize(e.DocumentWidth, e.DocumentHeight);
                    // UpdateExtentDimensions reads ScrollView.ExtentSize, so it follows
                    // UpdateContentSize.
                    UpdateExtentDimensions();
                    m_isDocumentLoaded = true;
                    ExecutePreloadRequests();
                    annotationsLoader?.GetLoadedCustomBookmarks();
                    OnDocumentLoaded(e);

                    // The outline gets the document's bookmarks first and the custom bookmarks
                    // second, and only when both the loaded document and OutlineView exist.
                    if (m_documentManager.LoadedDocument != null && this.OutlineView != null)
                    {
                        this.OutlineView.PopulateInitialBookmarks(m_documentManager.LoadedDocument.Bookmarks);
                        this.OutlineView.PopulateCustomBookmarks();
                    }
                    ClearBackupLoadInputs();
                });

                // Applies a pending overscan request only when it is greater than 1. For a request
                // of 3, the page cache manager is initialised and then one of two paths runs. If
                // the change was flagged as internal, the OverscanCount property is set to 3 and
                // the flag is reset. Otherwise DocumentView.OverscanCount is set to 3 and pages
                // are re-requested. A request of null or 1 skips this block and leaves
                // m_overscanCountRequest unchanged.
                if (m_overscanCountRequest.HasValue && m_overscanCountRequest.Value > 1)
                {
                    if (m_documentManager != null)
                        m_documentManager.InitializePdfPageCacheManager();

                    if (pageBufferPerSideModifiedInternal)
                    {
                        OverscanCount = m_overscanCountRequest.Value;
                        pageBufferPerSideModifiedInternal = false;
                    }
                    else if (DocumentView != null && m_viewportManager != null)
                    {
                        DocumentView.OverscanCount = m_overscanCountRequest.Value;
                        m_viewportManager.InvokePagesRequest();
                    }

                    // In Single layout mode the page cache queue processing is cancelled after the
                    // overscan request has been applied.
                    if (this.PageLayoutMode == PageLayoutMode.Single)
                        m_documentManager?.PdfPageCacheManager?.CancelQueueProcess();

                    // Clears the request so it is applied only once per load.
                    m_overscanCountRequest = null;
                }
            }

            // Applies the current ZoomMode and clears m_newDocumentLoad on every non-null
            // completion, whether or not the managers existed.
            AdjustZoomForZoomMode(this.ZoomMode);
            m_newDocumentLoad = false;
        }

        /// <summary>
        /// Moves keyboard focus from the toolbar to the viewer. The page entry is disabled while
        /// this.Focus() runs and then re-enabled. The move is skipped while the entry is focused,
        /// so a page number being typed is not interrupted.
        /// </summary>
        internal void FocusPDFViewer()
        {
            if (TopToolbarDesktop != null && TopToolbarDesktop.PageEntry != null && !TopToolbarDesktop.PageEntry.IsFocused)
            {
                TopToolbarDesktop.PageEntry.IsEnabled = false;
                this.Focus();
                TopToolbarDesktop.PageEntry.IsEnabled = true;
            }
        }

        /// <summary>
        /// Binds each themeable colour property to its resource key with SetDynamicResource, so the
        /// values follow the active theme dictionary. Several properties share a key: the separator
        /// key serves four properties, and the toolbar background and text keys serve both the
        /// desktop and the mobile toolbars.
        /// </summary>
        void IThemeElement.OnControlThemeChanged(string oldTheme, string newTheme)
        {
            SetDynamicResource(ControlBackgroundColorProperty, "SfPdfViewerControlBackgroundColor");
            SetDynamicResource(ToolbarDesktopBackgroundColorProperty, "SfPdfViewerToolbarBackgroundColor");
            SetDynamicResource(ToolbarDesktopTextColorProperty, "SfPdfViewerToolbarTextColor");
            SetDynamicResource(PrimaryToolbarViewDesktopEntryViewBackgroundColorProperty, "SfPdfViewerPageNumberEntryViewBackgroundColor");
            SetDynamicResource(PrimaryToolbarViewDesktopEntryViewTextColorProperty, "SfPdfViewerPageNumberEntryViewTextColor");
            SetDynamicResource(PrimaryToolbarViewDesktopEntryViewFocusedColorProperty, "SfPdfViewerPageNumberEntryViewFocusedStrokeColor");
            SetDynamicResource(PrimaryToolbarViewDesktopEntryViewUnFocusedColorProperty, "SfPdfViewerPageNumberEntryViewUnFocusedStrokeColor");
            SetDynamicResource(PrimaryToolbarViewDesktopSeparatorColorProperty, "SfPdfViewerSeparatorColor");
            SetDynamicResource(StampContextMenuSeparatorColorProperty, "SfPdfViewerSeparatorColor");
            SetDynamicResource(PrimaryToolbarViewEntryViewStrokeColorProperty, "SfPdfViewerPageNumberEntryViewUnFocusedStrokeColor");
            SetDynamicResource(DesktopToolbarStrokeSliderActiveFillColorProperty, "SfPdfViewerSliderTrackStyleActiveFillColor");
            SetDynamicResource(DesktopToolbarStrokeSliderInActiveFillColorProperty, "SfPdfViewerSliderTrackStyleInActiveFillColor");
            SetDynamicResource(DesktopToolbarStrokeSliderThumbStyleColorProperty, "SfPdfViewerSliderThumbStyleColor");
            SetDynamicResource(DesktopToolbarStrokeSliderThumbOverlayStyleColorProperty, "SfPdfViewerSliderThumbOverlayStyleColor");
            SetDynamicResource(DesktopToolbarIconIsPressedColorProperty, "SfPdfViewerToolbarIconIsPressedColor");
            SetDynamicResource(DesktopToolbarIconIsHoveredColorProperty, "SfPdfViewerToolbarIconIsHoveredColor");
            SetDynamicResource(StampContextMenuBackgroundColorProperty, "SfPdfViewerStampContextMenuBackgroundColor");
            SetDynamicResource(StampContextMenuIsPressedColorProperty, "SfPdfViewerStampContextMenuItemIsPressedColor");
            SetDynamicResource(StampContextMenuIsHoveredColorProperty, "SfPdfViewerStampContextMenuItemIsHoveredColor");
            // The mobile toolbar icons use the same pressed and hovered keys as the desktop icons,
            // so both platforms show identical feedback colours.
            SetDynamicResource(MobileToolbarIconIsPressedColorProperty, "SfPdfViewerToolbarIconIsPressedColor");
            SetDynamicResource(MobileToolbarIconIsHoveredColorProperty, "SfPdfViewerToolbarIconIsHoveredColor");
            SetDynamicResource(MobileToolbarBackgroundColorProperty, "SfPdfViewerToolbarBackgroundColor");
            SetDynamicResource(MobileToolbarTextColorProperty, "SfPdfViewerToolbarTextColor");
            SetDynamicResource(MobileToolbarSliderActiveFillColorProperty, "SfPdfViewerSliderTrackStyleActiveFillColor");
            SetDynamicResource(MobileToolbarSliderInActiveFillColorProperty, "SfPdfViewerSliderTrackStyleInActiveFillColor");
            SetDynamicResource(MobileToolbarSliderThumbStyleColorProperty, "SfPdfViewerSliderThumbStyleColor");
            SetDynamicResource(PageLayoutModeSelectionColorProperty, "SfPdfViewerPageLayoutModeSelectionColor");
            SetDynamicResource(MobileSearchBusyIndicatorColorProperty, "SfPdfViewerSearchDialogSearchBusyIndicatorColor");
            SetDynamicResource(MobileSeparatorColorProperty, "SfPdfViewerSeparatorColor");
            SetDynamicResource(ToastBackgroundColorProperty, "SfPdfViewerToastBackgroundColor");
            SetDynamicResource(ToastTextColorProperty, "SfPdfViewerToastTextColor");
            SetDynamicResource(ScrollableIndicatorColorProperty, "SfPdfViewerScrollableIndicatorColor");
            SetDynamicResource(ToolbarBorderColorProperty, "SfPdfViewerSeparatorColor");
            SetDynamicResource(ShapeAnnotationListViewBackgroundColorProperty, "SfPdfViewerShapeListViewBackgroundColor");
            SetDynamicResource(ShapeAnnotationListViewTextColorProperty, "SfPdfViewerShapeListViewTextColor");
            SetDynamicResource(ShapeAnnotationListViewHoverColorProperty, "SfPdfViewerShapeListViewItemMouseHoverColor");
            SetDynamicResource(ShapeAnnotationListViewPressedColorProperty, "SfPdfViewerShapeListViewItemPressedColor");
            SetDynamicResource(TextMarkupAnnotationListViewBackgroundColorProperty, "SfPdfViewerTextMarkupListViewBackgroundColor");
            SetDynamicResource(TextMarkupAnnotationListViewTextColorProperty, "SfPdfViewerTextMarkupListViewTextColor");
            SetDynamicResource(TextMarkupAnnotationListViewHoverColorProperty, "SfPdfViewerTextMarkupListViewItemMouseHoverColor");
            SetDynamicResource(TextMarkupAnnotationListViewPressedColorProperty, "SfPdfViewerTextMarkupListViewItemPressedColor");
            SetDynamicResource(ViewModeOptionBackgroundColorProperty, "SfPdfViewerViewModeOptionsListViewBackgroundColor");
            SetDynamicResource(ViewModeOptionTextColorProperty, "SfPdfViewerViewModeOptionsListViewTextColor");
            SetDynamicResource(ViewModeOptionHoverColorProperty, "SfPdfViewerViewModeOptionsListViewItemMouseHoverColor");
            SetDynamicResource(ViewModeOptionPressedColorProperty, "SfPdfViewerViewModeOptionsListViewItemPressedColor");
            SetDynamicResource(StickyNoteIconListViewBackgroundColorProperty, "SfPdfViewerStickyNoteIconListViewBackgroundColor");
            SetDynamicResource(StickyNoteIconListViewTextColorProperty, "SfPdfViewerStickyNoteIconListViewTextColor");
            SetDynamicResource(StickyNoteIconListViewHoverColorProperty, "SfPdfViewerStickyNoteIconListViewHoverColor");
            SetDynamicResource(StickyNoteIconListViewPressedColorProperty, "SfPdfViewerStickyNoteIconListViewPressedColor");
            // The page size list reuses the shape list view's keys, so both popups take the same
            // theme colours.
            SetDynamicResource(PageSizeListViewBackgroundColorProperty, "SfPdfViewerShapeListViewBackgroundColor");
            SetDynamicResource(PageSizeListViewTextColorProperty, "SfPdfViewerShapeListViewTextColor");
            SetDynamicResource(PageSizeListViewHoverColorProperty, "SfPdfViewerShapeListViewItemMouseHoverColor");
            SetDynamicResource(PageSizeListViewPressedColorProperty, "SfPdfViewerShapeListViewItemPressedColor");
        }

        /// <summary>
        /// Common theme changes need no handling here; only the control-level handler rebinds
        /// resources.
        /// </summary>
        void IThemeElement.OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        #region Redaction

        /// <summary>
        /// Runs only when toolbars are shown and the desktop top toolbar has an item named
        /// "Redaction".
        /// </summary>
        private void UpdateRedactionToolbarIconsOnRemoved()
        {
            if (!ShowToolbars)
                return;

            if (TopToolbarDesktop?.Items?.GetByName("Redaction") == null)
                return;

            // The Apply button is enabled only while at least one redaction mark exists; a null
            // RedactionMarks collection counts as none.
            if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.ApplyButton != null)
            {
                if (this.RedactionMarks != null && this.RedactionMarks.Count > 0)
                    this.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = true;
                else
                    this.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = false;
            }

            // Whenever the redaction toolbar parts exist, AnnotationMode is reset to None, even
            // with zero marks. With one or more marks, the secondary toolbar row and the redaction
            // toolbar are shown.
            if (this.RedactionToolbarViewDesktop != null && SecondaryToolbarGridViewDesktop != null && this.RedactionToolbarViewDesktop.ScrollableToolbar != null)
            {
                this.AnnotationMode = AnnotationMode.None;

                if (this.RedactionMarks != null && this.RedactionMarks.Count > 0)
                {
                    SecondaryToolbarGridViewDesktop.IsVisible = true;
                    this.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
                    // If the toolbar grid's second row has collapsed to 0 height, it is opened to
                    // 56 so the secondary row is visible. This indexing requires the grid to have
                    // at least two row definitions.
                    if (ToolbarGridView?.RowDefinitions[1].Height.Value == 0)
                    {
                        ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                    }

                    // Hides the annotations toolbar so that only the redaction toolbar occupies
                    // the secondary row.
                    if (this.AnnotationsToolbarViewDesktop != null && this.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && this.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible)
                        this.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as UpdateRedactionToolbarIconsOnRemoved, except that
        /// RowDefinitions is also null-checked before the row height is read.
        /// </summary>
        private void UpdateRedactionToolbarIconsOnAdded()
        {
            if (!ShowToolbars)
                return;

            if (TopToolbarDesktop?.Items?.GetByName("Redaction") == null)
                return;

            if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.ApplyButton != null)
            {
                if (this.RedactionMarks != null && this.RedactionMarks.Count > 0)
                    this.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = true;
                else
                    this.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = false;
            }

            if (this.RedactionToolbarViewDesktop != null && SecondaryToolbarGridViewDesktop != null && this.RedactionToolbarViewDesktop.ScrollableToolbar != null)
            {
                this.AnnotationMode = AnnotationMode.None;

                if (this.RedactionMarks != null && this.RedactionMarks.Count > 0)
                {
                    SecondaryToolbarGridViewDesktop.IsVisible = true;
                    this.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
                    if (ToolbarGridView != null && ToolbarGridView.RowDefinitions != null)
                    {
                        if (ToolbarGridView.RowDefinitions[1].Height.Value == 0)
                            ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                    }

                    if (this.AnnotationsToolbarViewDesktop != null && this.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && this.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible)
                        this.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Ignores events without a mark. CheckChangeTrackerReady runs before changeTracker is used
        /// for registration.
        /// </summary>
        private void OnRedactionMarkAdded(object? sender, RedactionEventArgs e)
        {
            if (e.RedactionMark == null)
                return;

            CheckChangeTrackerReady();

            // The command holds the mark together with RemoveRedactionMark and
            // AddRedactionWithoutNotification as its two callbacks for undo and redo. It is
            // registered only if changeTracker is non-null.
            IChangeCommand undoRedoAction =
            new RedactionAddRemoveCommand(e.RedactionMark, RemoveRedactionMark, AddRedactionWithoutNotification);

            changeTracker?.RegisterChange(undoRedoAction);

            // modificationMade must be set before UpdateUndoRedoButtons, because that method does
            // nothing while the flag is false.
            modificationMade = true;
            UpdateUndoRedoButtons();

            UpdateRedactionToolbarIconsOnAdded();
        }

        private void OnRedactionMarkRemoved(object? sender, RedactionEventArgs e)
        {
            // The event is ignored if the mark, the RedactionManager or its marks collection is
            // null. Removal registers no undo command here; it only refreshes the toolbar state.
            if (e.RedactionMark == null || this.RedactionManager == null || this.RedactionManager.RedactionMarks == null)
                return;

            UpdateRedactionToolbarIconsOnRemoved();
        }

        private void OnRedactionMarkSelected(object? sender, RedactionEventArgs e)
        {
            // Reselecting the mark that is already selected does nothing. A different previous
            // selection is deselected first, so at most one mark stays selected.
            if (e.RedactionMark == null || SelectedRedactionMark == e.RedactionMark)
                return;

            if (SelectedRedactionMark != null && SelectedRedactionMark != e.RedactionMark)
                DeselectRedactionMark(SelectedRedactionMark);

            SelectedRedactionMark = e.RedactionMark;
            // Selecting a mark ends redaction drawing mode and turns off single-page panning and
            // double-tap zoom on the main scroll view and on every single-page view while the mark
            // stays selected.
            this.RedactionMode = RedactionMode.None;
            DisableOrEnableSinglePagePanMode(false);
            if (this.ScrollView != null && this.ScrollView.m_panZoomListener != null)
            {
                this.ScrollView.m_panZoomListener.AllowDoubleTapZoom = false;
                // If SinglePageViewContainer is null, the lifted comparison with null is false and
                // the loop body never runs. The loop is also skipped when the main scroll view or
                // its listener is missing.
                for (int it = 0; it < this.SinglePageViewContainer?.Pages.Length; it++)
                {
                    SinglePageScrollView? singlepage = this.SinglePageViewContainer.Pages[it];
                    if (singlepage != null && singlepage.m_panZoomListener != null)
                    {
                        singlepage.m_panZoomListener.AllowDoubleTapZoom = false;
                    }
                }
            }

            // SelectedRedactionMark was just assigned a non-null mark, so this sets Delete
            // enabled.
            if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.DeleteButton != null)
            {
                if (SelectedRedactionMark != null)
                    this.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = true;
                else
                    this.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = false;
            }

            // RedactionMode was set to None above, so this branch normally runs and clears the
            // highlight on both the area-mark and text-mark buttons.
            if (this.RedactionMode == RedactionMode.None)
            {
                if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.AreaMarkButton != null)
                    this.RedactionToolbarViewDesktop.AreaMarkButton.Background = Colors.Transparent;

                if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.TextMarkButton != null)
                    this.RedactionToolbarViewDesktop.TextMarkButton.Background = Colors.Transparent;
            }
        }

        /// <summary>
        /// Deselects through the view that matches the layout: DocumentView in Continuous mode, the
        /// single-page container otherwise. SelectedRedactionMark is cleared only when it is the
        /// mark passed in.
        /// </summary>
        internal void DeselectRedactionMark(RedactionMark redactionMark)
        {
            if (this.PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.DeselectRedactionMark(redactionMark);
            else
                this.SinglePageViewContainer?.DeselectRedactionMark(redactionMark);

            if (redactionMark == SelectedRedactionMark)
                SelectedRedactionMark = null;
        }

        /// <summary>
        /// Ignores events without a mark. Otherwise clears the selection and restores double-tap
        /// zoom and single-page panning that selection had turned off.
        /// </summary>
        private void OnRedactionMarkDeselected(object? sender, RedactionEventArgs e)
        {
            if (e.RedactionMark == null)
                return;

            SelectedRedactionMark = null;

            if (this.ScrollView != null && this.ScrollView.m_panZoomListener != null && !this.ScrollView.m_panZoomListener.AllowDoubleTapZoom)
                this.ScrollView.m_panZoomListener.AllowDoubleTapZoom = true;
            DisableOrEnableSinglePagePanMode(true);
            // SelectedRedactionMark is null at this point, so this sets the Delete button
            // disabled.
            if (this.RedactionToolbarViewDesktop != null && this.RedactionToolbarViewDesktop.DeleteButton != null)
            {
                if (SelectedRedactionMark != null)
                    this.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = true;
                else
                    this.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Update the extent width and height.
        /// </summary>
        private void UpdateExtentDimensions()
        {
            // Floors both extent values, for example a width of 1234.7 becomes 1234. Nothing
            // changes if the scroll view or its extent is null.
            if (this.ScrollView != null && this.ScrollView.ExtentSize != null)
            {
                this.ExtentWidth = System.Math.Floor(this.ScrollView.ExtentSize.Value.Width);
                this.ExtentHeight = System.Math.Floor(this.ScrollView.ExtentSize.Value.Height);
            }
        }

        /// <summary>
        /// Invokes Dispatcher for DocumentLoadFailed event handler.
        /// </summary>
        /// <param name="e"></param>
        private void InvokeDocumentLoadFailed(DocumentLoadFailedEventArgs? e)
        {
            // DocumentLoadFailed is raised first, even with null args. A dialog follows on the UI
            // thread only when the args are non-null and not Handled.
            DocumentLoadFailed?.Invoke(this, e);

            if (e != null && !e.Handled)
            {
                DispatcherUtils.Dispatch(this, () =>
                {
                    // Compares the exact message text. Two known messages map to the localized
                    // generic DocumentLoadFailed text. The XFA and invalid-password messages map
                    // to their own localized strings, and any other message is shown unchanged
                    // under the Error title.
                    if (e.Message == "Invalid cross reference table.")
                        ShowMessageDialog(SfPdfViewerResources.GetLocalizedString("Error"), SfPdfViewerResources.GetLocalizedString("DocumentLoadFailed"));
                    else if (e.Message == "The value of the key 'Parent' is incorrect or missing.")
                        ShowMessageDialog(SfPdfViewerResources.GetLocalizedString("Error"), SfPdfViewerResources.GetLocalizedString("DocumentLoadFailed"));
                    else
                    {
                        var message = e.Message;

                        if (e.Message == "This PDF cannot be loaded because it contains an XFA form.")
                        {
                            message = SfPdfViewerResources.GetLocalizedString("XFAFormNotSupportedMessage");
                            ShowMessageDialog(SfPdfViewerResources.GetLocalizedString("Error"), message);
                        }
                        else if (e.Message == "Can't open an encrypted document. The password is invalid.")
                        {
                            message = SfPdfViewerResources.GetLocalizedString("InvalidPasswordError");
                            ShowMessageDialog(SfPdfViewerResources.GetLocalizedString("Error"), message);
                        }
                        else
                            ShowMessageDialog(SfPdfViewerResources.GetLocalizedString("Error"), message);
                    }
                });
            }
        }

        /// <summary>
        /// Previously loaded document outline items will be stored in new collection.
        /// </summary>
        /// <param name="bookmarkBase"></param>
        internal void PopulateDocumentOutline(PdfBookmarkBase bookmarkBase)
        {
            // Each call replaces documentOutline with a new collection holding one OutlineElement
            // per top-level bookmark, in order. Nested bookmarks are not visited here. Each entry
            // must be castable to PdfBookmark, and a bookmark list with Count 0 leaves an empty
            // collection.
            documentOutline = new ObservableCollection<OutlineElement>();
            for (int i = 0; i < bookmarkBase.Count; i++)
            {
                PdfBookmark bookmark = (PdfBookmark)bookmarkBase[i];
                OutlineElement outlineElement = new OutlineElement(bookmark);
                documentOutline?.Add(outlineElement);
            }

        }
    }
}
