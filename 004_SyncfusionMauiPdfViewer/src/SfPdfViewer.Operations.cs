using System.ComponentModel;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Pdf.Parsing;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = Microsoft.Maui.Graphics.PointF;
using TapEventArgs = Syncfusion.Maui.Core.Internals.TapEventArgs;

namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer
    {
        public SfPdfViewer()
        {
            annotationsLoader = new AnnotationsLoader();
            m_textInfoManager = new TextInfoManager();
            m_textInfoManager.SelectionChanged += (_, _) =>
                TextSelectionChanged?.Invoke(this, new TextSelectionChangedEventArgs(m_textInfoManager.CurrentSelectionPageNumber, m_textInfoManager.SelectedText.ToString()));
            InitializeComponent();
            CheckViewportManagerReady();
            CheckDocumentManagerReady();
            CheckAnnotationsLoaderReady();
            CheckRedactionManagerReady();
            CheckChangeTrackerReady();
            m_textInfoManager.AssignDocumentManager(m_documentManager);
            m_textInfoManager.Settings = TextSelectionSettings;
            CheckViewsAreReady();
        }

        #region Loading

        /// <summary>Opens a PDF document from a stream (once the viewer is laid out).</summary>
        public void LoadDocument(Stream documentStream, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None) =>
            _ = LoadDocumentCore(documentStream, password, flattenOptions, null, false);

        public void LoadDocument(byte[] documentBytes, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None) =>
            LoadDocument(new MemoryStream(documentBytes), password, flattenOptions);

        public Task LoadDocumentAsync(Stream documentStream, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None, CancellationTokenSource? cancellationTokenSource = null) =>
            LoadDocumentCore(documentStream, password, flattenOptions, cancellationTokenSource, true);

        public Task LoadDocumentAsync(byte[] documentBytes, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None, CancellationTokenSource? cancellationTokenSource = null) =>
            LoadDocumentAsync(new MemoryStream(documentBytes), password, flattenOptions, cancellationTokenSource);

        private async Task LoadDocumentCore(Stream stream, string? password, FlattenOptions? flattenOptions, CancellationTokenSource? cancellationTokenSource, bool isAsynchronous)
        {
            // The source is recorded without its change handler starting a second load.
            bool controlLoaded = m_isControlLoaded;
            m_isControlLoaded = false;
            BackupLoadInputs(stream, password, flattenOptions, cancellationTokenSource, isAsynchronous);
            m_isControlLoaded = controlLoaded;
            if (!m_isControlLoaded)
                return;
            Unload();
            m_newDocumentLoad = true;
            CheckViewportManagerReady();
            CheckDocumentManagerReady();
            CheckViewsAreReady();
            LoadingIndicator?.CanShowBusy(true);
            CancellationToken token = cancellationTokenSource?.Token ?? default;
            if (isAsynchronous)
                await m_documentManager!.LoadDocumentAsync(stream, stream, password, flattenOptions, token);
            else
                m_documentManager!.LoadDocument(stream, stream, password, flattenOptions, token);
        }

        /// <summary>Closes the document and clears the view.</summary>
        public void UnloadDocument()
        {
            Unload();
            bool controlLoaded = m_isControlLoaded;
            m_isControlLoaded = false;
            DocumentSource = null;
            m_isControlLoaded = controlLoaded;
            DocumentUnloaded?.Invoke(this, EventArgs.Empty);
        }

        internal void Unload()
        {
            m_isDocumentLoaded = false;
            m_textSearchManager?.Clear();
            DocumentView?.Unload();
            UnloadDocumentResources();
            ScrollView?.Unload();
            documentOutline = null;
            SelectedAnnotation = null;
            SelectedRedactionMark = null;
            changeTracker?.ClearStacks();
            modificationMade = false;
            PageCount = 0;
            LoadingIndicator?.CanShowBusy(false);
        }

        private void UnloadPasswordEventArgs() => m_passwordRequestedEventArgs = null;

        private void NotifyDocumentLoadingFailed(Exception? exception, string message) =>
            DocumentLoadFailed?.Invoke(this, new DocumentLoadFailedEventArgs(message));

        private void SetDensityOnMacOS() => m_density = DeviceDisplay.MainDisplayInfo.Density == 0 ? 1 : DeviceDisplay.MainDisplayInfo.Density;

        #endregion

        #region Saving and printing

        /// <summary>Writes the document with its annotations, form values and redactions.</summary>
        public void SaveDocument(Stream outputStream)
        {
            if (m_isDocumentLoaded)
                annotationsLoader?.Save(outputStream);
        }

        public Task SaveDocumentAsync(Stream outputStream, CancellationToken cancellationToken = default) =>
            Task.Run(() => { if (m_isDocumentLoaded) annotationsLoader?.Save(outputStream, cancellationToken); }, cancellationToken);

        /// <summary>Prints the document, annotations and form fields drawn in, through the print service.</summary>
        public void PrintDocument()
        {
            if (!m_isDocumentLoaded || annotationsLoader is null)
                return;
            MemoryStream stream = new();
            annotationsLoader.SaveDocumentForPrinting(stream);
            stream.Position = 0;
            new PrintService().Print(stream, Handler, PageCount, PrintSettings.PrintQuality, () => { TopToolbarDesktop?.EnablePrintButton(); DispatcherUtils.Dispatch(this, () => MoreOptionToolbarViewMobile?.EnableOrDisablePrintButton(true)); });
        }

        #endregion

        #region Navigation

        public void GoToPage(int pageNumber)
        {
            if (!m_isDocumentLoaded)
            {
                m_goToPageRequest = pageNumber;
                return;
            }
            m_goToPageRequest = null;
            if (pageNumber < 1 || pageNumber > PageCount)
                return;
            if (PageLayoutMode == PageLayoutMode.Single)
            {
                SinglePageViewContainer?.Intialize(pageNumber, true);
                return;
            }
            if (m_viewportManager?.PagesBoundsInfo is { } bounds && bounds.TryGetValue(pageNumber - 1, out Rect page))
                ScrollToOffset(ScrollView?.ScrollX ?? 0, page.Top * ZoomFactor);
        }

        public void GoToNextPage() => GoToPage(PageNumber + 1);

        public void GoToPreviousPage() => GoToPage(PageNumber - 1);

        public void GoToFirstPage() => GoToPage(1);

        public void GoToLastPage() => GoToPage(PageCount);

        /// <summary>Scrolls the document view to the zoomed offsets.</summary>
        public void ScrollToOffset(double horizontalOffset, double verticalOffset)
        {
            if (!m_isDocumentLoaded)
            {
                m_scrollToRequest = new Point(horizontalOffset, verticalOffset);
                return;
            }
            m_scrollToRequest = null;
            ScrollView?.ScrollToAsync(horizontalOffset, verticalOffset, false);
            HorizontalOffset = ScrollView?.ScrollX;
            VerticalOffset = ScrollView?.ScrollY;
        }

        /// <summary>Scrolls so a point of a page (0-based index, page points) is at the top left.</summary>
        internal void ScrollToLocation(int pageIndex, PointF location)
        {
            if (m_viewportManager?.PagesBoundsInfo is not { } bounds || !bounds.TryGetValue(pageIndex, out Rect page) || m_documentManager is null)
                return;
            double multiplier = m_documentManager.PageSizeMultiplier;
            if (PageLayoutMode == PageLayoutMode.Single)
                GoToPage(pageIndex + 1);
            else
                ScrollToOffset((page.X + location.X * multiplier) * ZoomFactor, (page.Y + location.Y * multiplier) * ZoomFactor);
        }

        internal SinglePageScrollView? GetCurrentSinglePageView(int pageNumber) =>
            SinglePageViewContainer?.Pages.FirstOrDefault(p => p?.PageIndex == pageNumber - 1);

        internal Size GetCurrentContentSize() =>
            PageLayoutMode == PageLayoutMode.Single ? GetCurrentSinglePageView(PageNumber)?.ContentSize ?? Size.Zero : ScrollView?.ContentSize ?? Size.Zero;

        /// <summary>The page (0-based) under a point of the zoomed document view, and the point on that page in view units at zoom 1 (page points times the page size multiplier).</summary>
        internal int GetPageIndexFromScrollPoint(Point point, out Point pagePoint)
        {
            pagePoint = Point.Zero;
            if (m_viewportManager is null || m_documentManager is null)
                return -1;
            int pageNumber = ConversionUtil.GetPageNumberFromClientPoint((PointF)point, m_viewportManager, PageLayoutMode);
            PointF inPoints = ConversionUtil.ConvertClientPointToPagePoint((PointF)point, pageNumber, GetCurrentContentSize(), DocumentView?.Height ?? 0, m_viewportManager, m_documentManager.PageSizeMultiplier, PageLayoutMode);
            pagePoint = new Point(inPoints.X * m_documentManager.PageSizeMultiplier, inPoints.Y * m_documentManager.PageSizeMultiplier);
            return pageNumber - 1;
        }

        /// <summary>Sets the zoom that shows the whole page width, or the whole page.</summary>
        internal void AdjustZoomForZoomMode(ZoomMode zoomMode)
        {
            if (zoomMode == ZoomMode.Default || m_documentManager is null || m_documentManager.PageCount == 0 || ScrollView is null)
                return;
            double viewportWidth = PageLayoutMode == PageLayoutMode.Single ? Width : ScrollView.ViewportWidth;
            double viewportHeight = PageLayoutMode == PageLayoutMode.Single ? Height : ScrollView.ViewportHeight;
            if (viewportWidth <= 0 || viewportHeight <= 0)
                return;
            Rect page = m_documentManager.PagesBoundsInfo.TryGetValue(Math.Max(0, PageNumber - 1), out Rect bounds) ? bounds : new Rect(0, 0, m_documentManager.MaxPageWidth, 1);
            double zoom = zoomMode == ZoomMode.FitToWidth ? viewportWidth / m_documentManager.MaxPageWidth : Math.Min(viewportWidth / page.Width, viewportHeight / page.Height);
            IsZoomModeChanging = true;
            ZoomFactor = zoom;
            IsZoomModeChanging = false;
        }

        /// <summary>Shows the current page by itself, in the single-page layout.</summary>
        internal void SwitchToSinglePageViewMode()
        {
            if (SinglePageViewContainer is null)
            {
                SinglePageViewContainer = new SinglePageViewContainer(Width, Height, MinZoomFactor, MaxZoomFactor, this);
                SinglePageViewContainer.AssignDocumentManager(m_documentManager!);
                SinglePageViewContainer.AssignViewportManager(m_viewportManager);
                if (m_textInfoManager is not null)
                    SinglePageViewContainer.AssignTextInfoManager(m_textInfoManager);
                if (m_textSearchManager is not null)
                    SinglePageViewContainer.AssignTextSearchManager(m_textSearchManager);
            }
            if (ScrollViewGridDesktop is not null)
            {
                ScrollViewGridDesktop.Children.Remove(ScrollView);
                if (!ScrollViewGridDesktop.Children.Contains(SinglePageViewContainer))
                    ScrollViewGridDesktop.Children.Add(SinglePageViewContainer);
            }
            IsSinglePageScrollViewInitializing = true;
            SinglePageViewContainer.Intialize(PageNumber < 1 ? 1 : PageNumber, true);
            IsSinglePageScrollViewInitializing = false;
        }

        internal void OnPageLayoutModeChanged(PageLayoutMode mode)
        {
            if (!m_isDocumentLoaded)
            {
                m_pageLayoutModeRequest = mode;
                return;
            }
            if (mode == PageLayoutMode.Single)
                SwitchToSinglePageViewMode();
            else if (ScrollViewGridDesktop is not null && ScrollView is not null)
            {
                if (m_viewportManager is not null)
                    m_viewportManager.IsSinglePageView = false;
                ScrollViewGridDesktop.Children.Remove(SinglePageViewContainer);
                if (!ScrollViewGridDesktop.Children.Contains(ScrollView))
                    ScrollViewGridDesktop.Children.Add(ScrollView);
                int page = PageNumber;
                DocumentView?.OnPageLayoutModeChanged();
                GoToPage(page);
            }
            UpdateToolbarsForLayoutMode();
        }

        private void UpdateToolbarsForLayoutMode() => ViewModeOptionsDesktop?.UpdateSelection();

        internal void OnZoomModeChanged(ZoomMode mode)
        {
            AdjustZoomForZoomMode(mode);
            ZoomModeToolbarMobile?.UpdateSelection();
        }

        internal void OnRedactionModeChanged(RedactionMode mode)
        {
            if (RedactionManager is not null)
                RedactionManager.RedactionMode = mode;
            if (mode != RedactionMode.None)
                AnnotationMode = AnnotationMode.None;
        }

        internal void OnAnnotationModeChanged(AnnotationMode mode)
        {
            if (annotationsLoader is not null)
                annotationsLoader.AnnotationMode = mode;
            if (mode != AnnotationMode.None)
                DeselectAnnotation(SelectedAnnotation);
            eraserPointer ??= mode == AnnotationMode.InkEraser ? new InkEraserView { Thickness = AnnotationSettings.InkEraser.Thickness, IsVisible = false } : null;
            if (eraserPointer is not null)
                eraserPointer.IsVisible = mode == AnnotationMode.InkEraser;
            if (mode != AnnotationMode.None && AnnotationsToolbarViewDesktop is not null)
                RenderCurrentAnnotationToolbar();
        }

        private void RefreshPageCommandCanExecutes()
        {
            foreach (var command in new[] { GoToNextPageCommand, GoToPreviousPageCommand, GoToFirstPageCommand, GoToLastPageCommand })
                (command as Command)?.ChangeCanExecute();
        }

        #endregion

        #region Annotations

        internal void AddAnnotationWithoutNotification(Annotation annotation)
        {
            annotation.Author = string.IsNullOrEmpty(annotation.Author) ? AnnotationSettings.Author : annotation.Author;
            if (PageLayoutMode == PageLayoutMode.Continuous || SinglePageViewContainer is null)
                DocumentView?.AddAnnotation(annotation);
            else
                SinglePageViewContainer.AddAnnotation(annotation);
            annotationsLoader?.AddAnnotationToDocument(annotation);
        }

        internal void RemoveAnnotationWithoutNotification(Annotation annotation)
        {
            if (SelectedAnnotation == annotation)
                DeselectAnnotation(annotation);
            if (PageLayoutMode == PageLayoutMode.Continuous || SinglePageViewContainer is null)
                DocumentView?.RemoveAnnotation(annotation);
            else
                SinglePageViewContainer.RemoveAnnotation(annotation);
        }

        internal void RemoveFormWidgetWithoutNotification(Widget widget) => annotationsLoader?.FormWidgets?.Remove(widget);

        /// <summary>Removes every annotation of the document.</summary>
        public void RemoveAllAnnotations()
        {
            foreach (Annotation annotation in Annotations.ToList())
                RemoveAnnotation(annotation);
        }

        /// <summary>Selects an annotation, as a tap on it does.</summary>
        public void SelectAnnotation(Annotation? annotation)
        {
            if (annotation is null || annotation == SelectedAnnotation)
                return;
            DeselectAnnotation(SelectedAnnotation);
            SelectedAnnotation = annotation;
            if (PageLayoutMode == PageLayoutMode.Continuous || SinglePageViewContainer is null)
                DocumentView?.SelectAnnotation(annotation);
            else
                SinglePageViewContainer.SelectAnnotation(annotation);
        }

        public void DeselectAnnotation(Annotation? annotation)
        {
            if (annotation is null)
                return;
            if (SelectedAnnotation == annotation)
                SelectedAnnotation = null;
            if (PageLayoutMode == PageLayoutMode.Continuous || SinglePageViewContainer is null)
                DocumentView?.DeselectAnnotation(annotation);
            else
                SinglePageViewContainer.DeselectAnnotation(annotation);
        }

        private void AnnotationsLoader_AnnotationSelected(object? sender, AnnotationEventArgs e)
        {
            SelectedAnnotation = e.Annotation;
            RenderCurrentAnnotationToolbar();
            AnnotationSelected?.Invoke(this, e);
        }

        private void AnnotationsLoader_PanModeChangeRequested(object? sender, PanModeChangeRequestedEventArgs e) => ExecutePanChnageRequest(e);

        private void InkSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e) => annotationsLoader?.RefreshAnnotations();

        private void InkEraserSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (eraserPointer is not null)
                eraserPointer.Thickness = AnnotationSettings.InkEraser.Thickness;
            DocumentView?.InkEraserThicknessChanged(PageNumber);
        }

        internal void SetTextInfoManager()
        {
            if (PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.SetTextInfoManager();
            else if (m_textInfoManager is not null)
                SinglePageViewContainer?.AssignTextInfoManager(m_textInfoManager);
        }

        /// <summary>Whether anyone handles hyperlink taps, so the event is worth raising.</summary>
        private bool CanInvokeHyperlinkClickedEvent() => EnableHyperlinkNavigation;

        internal void PositionStickyNoteOnZoom() => M_viewportManager_ScrollChanged(this, EventArgs.Empty);

        #endregion

        #region Redaction marks

        internal void AddRedactionMarks(List<RedactionMark> marks)
        {
            foreach (RedactionMark mark in marks)
                AddRedactionWithoutNotification(mark);
        }

        internal void RemoveRedactionMarks(List<RedactionMark> marks)
        {
            foreach (RedactionMark mark in marks)
                RemoveRedactionWithoutNotification(mark);
        }

        internal void RemoveAllRedactionMarks() => RemoveRedactionMarks(RedactionMarks.ToList());

        #endregion

        #region Views and dialogs

        private void AddScrollView()
        {
            ScrollView = new SfInteractiveScrollViewExt();
            ScrollView.Loaded += OnScrollViewLoaded;
            ScrollView.SizeChanged += OnScrollViewSizeChanged;
            ScrollView.PropertyChanged += OnScrollViewPropertyChanged;
            ScrollView.ZoomChangingCompleted += OnZoomChangingCompleted;
            ScrollView.PresentedContent.Tapped += OnScrollViewTapped;
            ScrollView.m_panZoomListener.OnTouch += M_panZoomListener_OnTouch;
            ScrollView.ScrollChanged += (_, _) =>
            {
                HorizontalOffset = ScrollView.ScrollX;
                VerticalOffset = ScrollView.ScrollY;
            };
        }

        private void AddLoadingIndicator()
        {
            LoadingIndicator = new BusyIndicator();
            Children.Add(LoadingIndicator);
            PageCountLabelView = new PageCountLabelView(this) { IsVisible = false };
            Children.Add(PageCountLabelView);
        }

        /// <summary>The save button of the toolbar was pressed (the application saves the document, with SaveDocument, where it wants).</summary>
        public event EventHandler<SaveClickedEventArgs>? SaveClicked;

        /// <summary>The toolbars have been built and put into the viewer.</summary>
        public event EventHandler<ToolbarLoadedEventArgs>? ToolbarLoaded;

        /// <summary>The bookmarks the user added (kept in the document's names when it is saved).</summary>
        internal IList<Bookmark> CustomBookmarks => annotationsLoader?.CustomBookmarks ?? (IList<Bookmark>)Array.Empty<Bookmark>();

        /// <summary>Asks the application to save, raising SaveClicked.</summary>
        internal void RequestSave() => SaveClicked?.Invoke(this, new SaveClickedEventArgs());

        private void OnScrollViewTapped(object? sender, TapEventArgs e)
        {
            CloseAllDialogs();
            int pageIndex = GetPageIndexFromScrollPoint(e.TapPoint, out Point viewPoint);
            double multiplier = m_documentManager?.PageSizeMultiplier ?? AnnotationConstants.PageSizeMultiplier;
            Point pagePoint = new(viewPoint.X / multiplier, viewPoint.Y / multiplier);
            GestureEventArgs args = new() { Position = e.TapPoint, PageNumber = pageIndex + 1, PagePosition = new Syncfusion.Drawing.PointF((float)pagePoint.X, (float)pagePoint.Y) };
            Tapped?.Invoke(this, args);
            if (pageIndex >= 0 && AnnotationMode is AnnotationMode.StickyNote or AnnotationMode.Stamp or AnnotationMode.FreeText)
                AddAnnotationAtTap(pageIndex + 1, pagePoint);
        }

        private void InitializeCommands()
        {
            GoToPageCommand = new Command<object>(p => GoToPage(Convert.ToInt32(p)));
            GoToPreviousPageCommand = new Command(GoToPreviousPage, () => PageNumber > 1);
            GoToNextPageCommand = new Command(GoToNextPage, () => PageNumber < PageCount);
            GoToFirstPageCommand = new Command(GoToFirstPage, () => PageNumber > 1);
            GoToLastPageCommand = new Command(GoToLastPage, () => PageNumber < PageCount);
            PrintDocumentCommand = new Command(PrintDocument);
            ScrollToOffsetCommand = new Command<Point>(p => ScrollToOffset(p.X, p.Y));
            LoadDocumentCommand = new Command<object>(source => DocumentSource = source);
            SaveDocumentCommand = new Command<Stream>(SaveDocument);
            UndoCommand = new Command(Undo, () => changeTracker?.CanUndo == true);
            RedoCommand = new Command(Redo, () => changeTracker?.CanRedo == true);
            RemoveAllAnnotationsCommand = new Command(RemoveAllAnnotations);
            SearchTextCommand = new Command<string>(async text => await SearchTextAsync(text));
        }

        /// <summary>Builds the desktop annotation and redaction toolbars, shown in the second toolbar row.</summary>
        private void InitializeAnnotationToolbarViewDesktop()
        {
            if (ToolbarGridView is { } toolbars)
                toolbars.Loaded += (_, _) => ToolbarLoaded?.Invoke(this, new ToolbarLoadedEventArgs(toolbars));
            SecondaryToolbarGridViewDesktop = new Grid { IsVisible = false };
            Grid.SetRow(SecondaryToolbarGridViewDesktop, 1);
            ToolbarGridView?.Children.Add(SecondaryToolbarGridViewDesktop);
            AnnotationsToolbarViewDesktop = new AnnotationsToolbarViewDesktop(this, "AnnotationsToolbar");
            RedactionToolbarViewDesktop = new RedactionToolbarViewDesktop(this);
            Toolbars.Add(AnnotationsToolbarViewDesktop);
            Toolbars.Add(RedactionToolbarViewDesktop);
            HighlightAnnotationToolbarViewDesktop = new HighlightAnnotationToolbarViewDesktop(this);
            UnderlineAnnotationToolbarViewDesktop = new UnderlineAnnotationToolbarViewDesktop(this);
            StrikeOutAnnotationToolbarViewDesktop = new StrikeOutAnnotationToolbarViewDesktop(this);
            SquigglyAnnotationToolbarViewDesktop = new SquigglyAnnotationToolbarViewDesktop(this);
            InkSecondaryAnnotationToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "InkAnnotationToolbar");
            EraserSecondaryAnnotationToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "EraserAnnotationToolbar");
            StampAnnotationToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "StampAnnotationToolbar");
            StickyNoteSecondaryAnnotationToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "StickyNoteAnnotationToolbar");
            FreeTextSecondaryAnnotationToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "FreeTextAnnotationToolbar");
            ShapeAnnotationsToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "ShapeAnnotationsToolbar");
            TextMarkupToolbarViewDesktop = new DesktopAnnotationToolbarView(this, "TextMarkupAnnotationToolbar");
            ArrowSecondaryAnnotationToolbarViewDesktop = new ArrowSecondaryAnnotationToolbarViewDesktop(this);
            CircleSecondaryAnnotationToolbarViewDesktop = new CircleSecondaryAnnotationToolbarViewDesktop(this);
            LineSecondaryAnnotationToolbarViewDesktop = new LineSecondaryAnnotationToolbarViewDesktop(this);
            PolygonSecondaryAnnotationToolbarViewDesktop = new PolygonSecondaryAnnotationToolbarViewDesktop(this);
            PolylineSecondaryAnnotationToolbarViewDesktop = new PolylineSecondaryAnnotationToolbarViewDesktop(this);
            RectangleSecondaryAnnotationToolbarViewDesktop = new RectangleSecondaryAnnotationToolbarViewDesktop(this);
            foreach (Toolbar toolbar in new Toolbar[] { HighlightAnnotationToolbarViewDesktop, UnderlineAnnotationToolbarViewDesktop, StrikeOutAnnotationToolbarViewDesktop, SquigglyAnnotationToolbarViewDesktop,
                InkSecondaryAnnotationToolbarViewDesktop, EraserSecondaryAnnotationToolbarViewDesktop, StampAnnotationToolbarViewDesktop, StickyNoteSecondaryAnnotationToolbarViewDesktop,
                FreeTextSecondaryAnnotationToolbarViewDesktop, ShapeAnnotationsToolbarViewDesktop, TextMarkupToolbarViewDesktop, ArrowSecondaryAnnotationToolbarViewDesktop,
                CircleSecondaryAnnotationToolbarViewDesktop, LineSecondaryAnnotationToolbarViewDesktop, PolygonSecondaryAnnotationToolbarViewDesktop,
                PolylineSecondaryAnnotationToolbarViewDesktop, RectangleSecondaryAnnotationToolbarViewDesktop })
                Toolbars.Add(toolbar);
        }

        internal void ShowToolbar()
        {
            if (ToolbarGridView is { RowDefinitions.Count: > 0 } grid)
                grid.RowDefinitions[0].Height = new GridLength(56);
            if (PrimaryToolbarGridViewDesktop is not null)
                PrimaryToolbarGridViewDesktop.IsVisible = true;
        }

        internal void HideToolbar()
        {
            if (ToolbarGridView is { RowDefinitions.Count: > 1 } grid)
            {
                grid.RowDefinitions[0].Height = new GridLength(0);
                grid.RowDefinitions[1].Height = new GridLength(0);
            }
            if (PrimaryToolbarGridViewDesktop is not null)
                PrimaryToolbarGridViewDesktop.IsVisible = false;
            if (SecondaryToolbarGridViewDesktop is not null)
                SecondaryToolbarGridViewDesktop.IsVisible = false;
        }

        /// <summary>Puts a view over the whole viewer (a dialog, say), opening it when it is one.</summary>
        internal void ShowDialog(View? dialog)
        {
            if (dialog is null)
                return;
            if (!Children.Contains(dialog))
                Children.Add(dialog);
            dialog.IsVisible = true;
            (dialog as DialogBase)?.Open();
        }

        internal void CloseDialog(View? dialog, bool isAnimationRequired = true)
        {
            if (dialog is null)
                return;
            if (dialog is DialogBase { IsOpen: true } box)
                box.Close();
            dialog.IsVisible = false;
            Children.Remove(dialog);
        }

        internal void CloseAllDialogs()
        {
            CloseDialog(messageDialog);
            CloseDialog(hyperlinkDialog);
            CloseDialog(StickyNoteDialog, false);
            CloseOverlayToolbar(false);
            CloseComboBoxListView();
        }

        internal void CloseComboBoxListView() => DocumentView?.CloseComboBoxListView();

        /// <summary>Closes the drop-downs and palettes that float over the document.</summary>
        internal void CloseOverlayToolbar(bool isAnnotationSelected)
        {
            foreach (View? overlay in new View?[] { ColorPalette, OpacityPalette, ThicknessPalette, StrokeAndFillColorPalette, FreeTextColorPalette, FileOperationListView,
                ViewModeOptionsLayout, PageSizeListViewLayout, ShapeAnnotationListViewLayout, TextMarkupListViewLayout, StickyNoteIconListViewLayout, FontSizeListViewLayout, StampMoreOptionLayoutViewDesktop })
                if (overlay is not null)
                    overlay.IsVisible = false;
        }

        internal void ShowMessageDialog(string? title, string? message)
        {
            if (messageDialog is null)
            {
                messageDialog = new MessageDialog { MessageDialogSettings = new MessageDialogThemeSettings() };
                messageDialog.ApplyStyleForButtons();
            }
            messageDialog.SetContent(title ?? string.Empty, message ?? string.Empty);
            ShowDialog(messageDialog);
        }

        internal void ShowHyperlinkDialog(string? title, string uri)
        {
            if (hyperlinkDialog is null)
            {
                hyperlinkDialog = new HyperlinkDialog { HyperlinkSettings = new HyperlinkThemeSettings() };
                hyperlinkDialog.ApplyStyleForButtons();
            }
            hyperlinkDialog.SetContent(title ?? string.Empty, uri);
            ShowDialog(hyperlinkDialog);
        }

        internal void ShowPageNagivationErrorDialog(string? title, string? message)
        {
            PageNavigationErrorDialog dialog = new() { MessageDialogSettings = new MessageDialogThemeSettings() };
            dialog.ApplyStyleForButtons();
            dialog.SetContent(title ?? string.Empty, message ?? string.Empty);
            ShowDialog(dialog);
        }

        private void ShowPasswordDialog()
        {
            if (passwordDialog is null)
            {
                passwordDialog = new PasswordDialog();
                passwordDialog.Submitted += PasswordDialog_OnSubmitted;
                passwordDialog.CloseRequested += PasswordDialog_CloseRequested;
            }
            ShowDialog(passwordDialog);
        }

        private void ClosePasswordDialog() => CloseDialog(passwordDialog);

        internal void ShowStickyNoteDialog(Annotation? annotation, bool isEditing, bool isReadOnly)
        {
            if (annotation is not StickyNoteAnnotation stickyNote)
                return;
            StickyNoteDialog ??= new StickyNoteDialog(this);
            StickyNoteDialog.Show(stickyNote, isEditing, isReadOnly);
            focusedStickyNote = stickyNote;
            ShowDialog(StickyNoteDialog);
        }

        /// <summary>Opens the free text dialog; OK puts the text typed into the free text (a new one is added to the page then).</summary>
        private void ShowFreeTextDialog(Annotation? annotation, bool isNew = false)
        {
            if (annotation is not FreeTextAnnotation freeText)
                return;
            FreeTextDialog dialog = new(freeText);
            dialog.OkClicked += (_, text) =>
            {
                CloseDialog(dialog);
                if (string.IsNullOrEmpty(text))
                    return;
                freeText.Text = text;
                if (isNew && !Annotations.Contains(freeText))
                    AddAnnotation(freeText);
            };
            dialog.CancelClicked += (_, _) => CloseDialog(dialog);
            ShowDialog(dialog);
        }

        /// <summary>A tap on a page in the sticky note, stamp or free text mode puts that annotation where the page was tapped.</summary>
        private void AddAnnotationAtTap(int pageNumber, Point pagePoint)
        {
            PointF position = new((float)pagePoint.X, (float)pagePoint.Y);
            switch (AnnotationMode)
            {
                case AnnotationMode.StickyNote:
                    var note = new StickyNoteAnnotation(AnnotationSettings.StickyNote.Icon, string.Empty, pageNumber, position);
                    AddAnnotation(note);
                    ShowStickyNoteDialog(note, isEditing: true, isReadOnly: false);
                    break;
                case AnnotationMode.Stamp:
                    Annotation stamp;
                    if (PendingCustomStamp?.StampImageStream is { } image)
                    {
                        image.Position = 0;
                        MemoryStream copy = new();
                        image.CopyTo(copy);
                        copy.Position = 0;
                        float width = (float)(PendingCustomStamp.BorderWidth ?? 120) / (float)(m_documentManager?.PageSizeMultiplier ?? 1);
                        float height = (float)PendingCustomStamp.BorderHeight / (float)(m_documentManager?.PageSizeMultiplier ?? 1);
                        stamp = new StampAnnotation(copy, pageNumber, new RectF(position.X, position.Y, width, height));
                    }
                    else
                        stamp = new StampAnnotation(PendingStampType ?? StampViewDialogMobile?.StampType ?? StampType.Draft, pageNumber, position);
                    PendingCustomStamp = null;
                    PendingStampType = null;
                    AddAnnotation(stamp);
                    AnnotationMode = AnnotationMode.None;
                    break;
                case AnnotationMode.FreeText:
                    var settings = AnnotationSettings.FreeText;
                    var freeText = new FreeTextAnnotation(string.Empty, pageNumber, new RectF(position.X, position.Y, 120, settings.FontSize * 1.5f));
                    ShowFreeTextDialog(freeText, isNew: true);
                    break;
            }
        }

        internal void ShowSignatureDialog(FormField? field)
        {
            CheckSignatureViewOverlayReady();
            signatureViewOverlay!.AssociatedField = field;
            ShowDialog(signatureViewOverlay);
        }

        internal void CloseSignatureDialog()
        {
            if (signatureViewOverlay is not null)
                CloseDialog(signatureViewOverlay);
        }

        internal void ToggleSignatureViewVisibility()
        {
            if (signatureViewOverlay is not null && Children.Contains(signatureViewOverlay))
                CloseSignatureDialog();
            else
                ShowSignatureDialog(null);
        }

        private void SignatureViewOverlay_CloseRequested(object? sender, EventArgs e) => CloseSignatureDialog();

        private void SignatureViewOverlay_SignatureCreated(object? sender, SignatureCreatedEventArgs e)
        {
            SignatureCreated?.Invoke(this, e);
            CloseSignatureDialog();
            if (e.Cancel)
                return;
            if (signatureViewOverlay?.AssociatedField is SignatureFormField field)
                field.Signature = e.Signature;
            else
                AnnotationMode = AnnotationMode.Signature;
        }

        private void SignatureViewOverlay_SignatureDialogModalViewAppearning(object? sender, FormFieldModalViewAppearingEventArgs e) => OnSignatureModalViewAppearing(e);

        internal void ShowOutlineView()
        {
            if (OutlineView is null)
            {
                OutlineView = new OutlineView(this);
                OutlineView.PopulateInitialBookmarks(m_documentManager?.LoadedDocument?.Bookmarks);
                OutlineView.PopulateCustomBookmarks();
            }
            ShowDialog(OutlineView);
        }

        internal void ShowHideCommentsPanel(bool isVisible)
        {
            if (isVisible)
            {
                if (CommentsPanel is null)
                {
                    // The panel finds the viewer as the parent of its parent's parent, so it sits in two grids.
                    CommentsPanel = new CommentsPanel();
                    commentsPanelHost = new Grid { HorizontalOptions = LayoutOptions.End, WidthRequest = 320, Children = { new Grid { Children = { CommentsPanel } } } };
                }
                annotationsLoader?.SetCommentPanel(CommentsPanel);
                ShowDialog(commentsPanelHost);
            }
            else
                CloseCommentsPanel();
        }

        private Grid? commentsPanelHost;

        internal void CloseCommentsPanel()
        {
            CloseDialog(commentsPanelHost);
            if (IsCommentsPanelVisible)
                SetValue(IsCommentsPanelVisibleProperty, false);
        }

        internal void ShowRedactionDialogMobile()
        {
            if (RedactionDialogMobile is null)
            {
                RedactionDialogMobile = new RedactionDialogMobile(this);
                RedactionDialogMobile.CreateRequested += RedactionDialogMobile_CreateRequested;
                RedactionDialogMobile.CloseRequested += RedactionDialogMobile_CloseRequested;
            }
            ShowDialog(RedactionDialogMobile);
        }

        private void RedactionDialogMobile_CreateRequested(object? sender, EventArgs e)
        {
            CloseDialog(RedactionDialogMobile);
            RedactionMode = RedactionMode.Rect;
        }

        private void RedactionDialogMobile_CloseRequested(object? sender, EventArgs e) => CloseDialog(RedactionDialogMobile);

        private void OnCustomStampCreated(object? sender, CustomStampEventArgs e)
        {
            CustomStampViewDialog?.Close();
            if (CustomStampViewDialogMobile is not null)
                CustomStampViewDialogMobile.IsVisible = false;
            AnnotationMode = AnnotationMode.Stamp;
        }

        #endregion
    }
}
