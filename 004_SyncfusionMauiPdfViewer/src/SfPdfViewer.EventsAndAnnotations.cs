using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui;
using Syncfusion.Licensing;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.PdfViewer.Extensions;
using Syncfusion.Maui.PdfViewer.PDFService;
using Syncfusion.Maui.TabView;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Themes;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Redaction;
using Syncfusion.Maui.Sliders;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.SignaturePad;
using Syncfusion.Maui.PdfToImageConverter;
using Syncfusion.Pdf;
#if WINDOWS
using Windows.Graphics;
#endif
#if __ANDROID__ || __IOS__ || WINDOWS
using ImageSource = Microsoft.Maui.Controls.ImageSource;
#else
using ImageSource = System.Object;
#endif


#if __ANDROID__
using Microsoft.Maui.ApplicationModel;
#endif

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Syncfusion PdfViewer control, a view for displaying and interacting with PDF document.
    /// </summary>
    public partial class SfPdfViewer : SfView, ITouchListener, IThemeElement
    {
        #region Fields

        #region Private Fields

        internal void ChangeVisibilityForShapeOverlayToolbar(bool isVisible)
        {
        }


        internal void ChangeVisibilityFoTextMarkUpOverlayToolbar(bool isVisible)
        {
        }

        private void ExecutePanChnageRequest(PanModeChangeRequestedEventArgs e)
        {
            if (e.PointerType != PressType.TwoFingers)
            {
                DisableOrEnableScrollOrientation(e.EnablePan);
            }
            else if (PageLayoutMode == PageLayoutMode.Continuous && ScrollView?.m_panZoomListener != null)
            {
                ScrollView.m_panZoomListener.PanMode = e.EnablePan ? PanMode.Always : PanMode.Disabled;
            }
            else
            {
                DisableOrEnableSinglePagePanMode(e.EnablePan);
            }
        }
        #endregion

        #endregion

        #region Events

        #region Private Events

        private void OnTextMarkupRequested(object? sender, TextMarkupRequestedEventArgs e)
        {
            if (e.TextMarkupAnnotationType == SfPdfViewerResources.GetLocalizedString("Highlight"))
            {
                AddTextMarkupAnnotation(TextMarkupAnnotationType.Highlight);
            }
            else if (e.TextMarkupAnnotationType == SfPdfViewerResources.GetLocalizedString("Underline"))
            {
                AddTextMarkupAnnotation(TextMarkupAnnotationType.Underline);
            }
            else if (e.TextMarkupAnnotationType == SfPdfViewerResources.GetLocalizedString("Strikeout"))
            {
                AddTextMarkupAnnotation(TextMarkupAnnotationType.StrikeOut);
            }
            else if (e.TextMarkupAnnotationType == SfPdfViewerResources.GetLocalizedString("Squiggly"))
            {
                AddTextMarkupAnnotation(TextMarkupAnnotationType.Squiggly);
            }
        }

        private void OnTextSelectionRedactRequested(object? sender, EventArgs e)
        {
            if (m_textInfoManager == null || RedactionManager == null)
                return;
            if (RedactionManager.RedactionMode != RedactionMode.None && m_textInfoManager != null && m_textInfoManager.SelectionBounds.Count > 0)
            {
                var bounds = m_textInfoManager.SelectionBounds.ToList();
                if (bounds.Count > 0)
                {
                    var redactionMark = new RedactionMark(bounds, m_textInfoManager.CurrentSelectionPageNumber);
                    DocumentView?.RemoveTextSelection();
                    SinglePageViewContainer?.RemoveTextSelection();
                    AddRedactionMark(redactionMark);
                }
            }
        }


        private void AddTextMarkupAnnotation(TextMarkupAnnotationType textMarkupType)
        {
            if (m_textInfoManager == null)
                return;

            switch (textMarkupType)
            {
                case TextMarkupAnnotationType.Highlight:
                    AddTextMarkupAnnotation(m_textInfoManager.SelectedTextLineBoundsInPixels, m_textInfoManager.GetBoundingBox(), m_textInfoManager.CurrentSelectionPageNumber, textMarkupType, AnnotationSettings.Highlight.Color, AnnotationSettings.Highlight.Opacity);
                    break;
                case TextMarkupAnnotationType.Underline:
                    AddTextMarkupAnnotation(m_textInfoManager.SelectedTextLineBoundsInPixels, m_textInfoManager.GetBoundingBox(), m_textInfoManager.CurrentSelectionPageNumber, textMarkupType, AnnotationSettings.Underline.Color, AnnotationSettings.Underline.Opacity);
                    break;
                case TextMarkupAnnotationType.Squiggly:
                    AddTextMarkupAnnotation(m_textInfoManager.SelectedTextLineBoundsInPixels, m_textInfoManager.GetBoundingBox(), m_textInfoManager.CurrentSelectionPageNumber, textMarkupType, AnnotationSettings.Squiggly.Color, AnnotationSettings.Squiggly.Opacity);
                    break;
                case TextMarkupAnnotationType.StrikeOut:
                    AddTextMarkupAnnotation(m_textInfoManager.SelectedTextLineBoundsInPixels, m_textInfoManager.GetBoundingBox(), m_textInfoManager.CurrentSelectionPageNumber, textMarkupType, AnnotationSettings.StrikeOut.Color, AnnotationSettings.StrikeOut.Opacity);
                    break;
            }
        }

        private void CheckViewsAreReady()
        {
            ScrollView?.Activate();

            if (ScrollView != null)
                ScrollView.ZoomEnded += OnZoomEnded;
            CloseDialog(messageDialog);
            CheckDocumentViewIsReady();
        }

        private void OnZoomEnded(object? sender, ZoomEventArgs e)
        {
            UpdateExtentDimensions();
            annotationsLoader?.RefreshAnnotations();
        }

        private void CheckDocumentViewIsReady()
        {
            if (DocumentView == null)
            {
                DocumentView = new PdfDocumentView();
                if (ScrollView != null)
                    ScrollView.Content = DocumentView;
                
                DocumentView.SizeChanged += OnDocumentViewSizeChanged;
                DocumentView.AssignViewportManager(m_viewportManager);
                DocumentView.AssignDocumentManager(m_documentManager);
                DocumentView.AssignRedactionManager(RedactionManager);
                DocumentView?.AssignAnnotationsLoader(annotationsLoader);
                DocumentView?.AssignTextInfoManager(m_textInfoManager);
            }
        }

        private void OnDocumentViewSizeChanged(object? sender, EventArgs e)
        {
            if (!m_isDocumentLoaded)
                return;

            if (ZoomMode == ZoomMode.Default)
                return;

            if (IsZoomModeChanging)
                return;

            AdjustZoomForZoomMode(ZoomMode);
        }

        private void CheckSignatureViewOverlayReady()
        {
            if (signatureViewOverlay == null)
            {
                signatureViewOverlay = new SignatureViewOverlay(ShowToolbars);
                signatureViewOverlay.CloseRequested += SignatureViewOverlay_CloseRequested;
                signatureViewOverlay.SignatureCreated += SignatureViewOverlay_SignatureCreated;
                signatureViewOverlay.IntegratedSignatureViewAppearning += SignatureViewOverlay_SignatureDialogModalViewAppearning;
            }
        }
        #endregion

        #region Internal Events

        private void ExecutePreloadRequests()
        {
            if (m_zoomToRequest != null)
            {
                ZoomTo((double)m_zoomToRequest);
                m_zoomToRequest = null;
            }

            if (m_goToPageRequest != null)
            {
                GoToPage((int)m_goToPageRequest);
            }
            else if (m_scrollToRequest != null)
            {
                ScrollToOffset(m_scrollToRequest.Value.X, m_scrollToRequest.Value.Y);
            }
        }

        /// <summary>
        /// Make backup of the load inputs.
        /// </summary>
        private void BackupLoadInputs(object? documentSource, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None,
            CancellationTokenSource? cancellationTokenSource = null, bool isAsynchronousRequest = false)
        {
            DocumentSource = documentSource;
            m_password = password;
            this.flattenOptions = flattenOptions;
            m_cancellationTokenSource = cancellationTokenSource;
            m_isAsynchronousLoadRequest = isAsynchronousRequest;
        }

        private void BackupAnnotation(Annotation annotation)
        {
            BackupAnnotations.Add(annotation);
        }

        /// <summary>
        /// Clears the backup load inputs.
        /// </summary>
        private void ClearBackupLoadInputs()
        {
            m_password = null;
            m_cancellationTokenSource = null;
            m_isAsynchronousLoadRequest = false;
        }

        /// <summary>
        /// Loads the provided document from different sources such as stream and byte.
        /// </summary>
        /// <param name="documentSource">Specifies the source to be loaded. It can be a stream or byte array. </param>
        private async void LoadDocument(object? documentSource, string? password = null, FlattenOptions? flattenOptions = FlattenOptions.None)
        {
            if (documentSource == null)
            {
                Unload();
                return;
            }
            if (m_isAsynchronousLoadRequest == null || (bool)m_isAsynchronousLoadRequest)
            {
                if (documentSource is Stream documentStream)
                    await LoadDocumentAsync(documentStream, password, flattenOptions);
                else if (documentSource is byte[] documentBytes)
                    await LoadDocumentAsync(documentBytes, password, flattenOptions);
            }
            else
            {
                if (documentSource is Stream documentStream)
                    LoadDocument(documentStream, password, flattenOptions);
                else if (documentSource is byte[] documentBytes)
                    LoadDocument(documentBytes, password, flattenOptions);
            }
        }


        private void OnAnnotationsLoadingCompleted(object? sender, EventArgs e)
        {
            InvokeAnnotationsLoadedEvent();
        }

        private void InvokeAnnotationsLoadedEvent()
        {
            //Execute on the UI thread.
            DispatcherUtils.Dispatch(this, () =>
            {
                if (Annotations.Count > 0)
                    AnnotationsLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Sets the appropriate properties based on the specified zoom factor.
        /// </summary>
        /// <param name="zoomFactor">The zoom multiplier value applied to the view.</param>
        private void ZoomTo(double zoomFactor)
        {
            if (m_isDocumentLoaded)
            {
                if (PageLayoutMode == PageLayoutMode.Continuous)
                {
                    ScrollView?.ZoomTo(zoomFactor, new Point(ScrollView.ScrollX, ScrollView.ScrollY));
                }
                else
                {
#if ANDROID || IOS
                    if(ZoomMode != ZoomMode.Default)
                    {
                        //reset the zoom if zoom mode is set to fit page or fit width.
                        ZoomMode = ZoomMode.Default;
                    }
#endif
                    if (SinglePageViewContainer != null)
                    {
                        SinglePageScrollView? singlePageView = GetCurrentSinglePageView(PageNumber);
                        if (singlePageView != null && (singlePageView.ZoomFactor != zoomFactor || this.ZoomMode != ZoomMode.Default))
                        {
                            DispatcherUtils.Dispatch(this, () =>
                            {
                                singlePageView.ZoomTo(zoomFactor, new Point(singlePageView.ScrollX, singlePageView.ScrollY));
                            });
                        }
                    }
                }
            }
            else
                m_zoomToRequest = zoomFactor;
        }

        /// <summary>
        /// Handles the property changed events of the PdfViewer control and performs the appropriate actions.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnPdfViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlowDirection))
            {
                if (ScrollView != null)
                {
                    ScrollView.FlowDirection = FlowDirection;
                }
                if (OutlineView != null)
                {
                    OutlineView.FlowDirection = FlowDirection;
                }
                if (RedactionPageDialog != null)
                {
                    RedactionPageDialog.FlowDirection = FlowDirection;
                    RedactionPageDialog.UpdateFlowDirection(FlowDirection);
                }
                if (RedactionDialog != null)
                {
                    RedactionDialog.FlowDirection = FlowDirection;
                    RedactionDialog.UpdateFlowDirection(FlowDirection);
                }
                if (CustomStampViewDialogMobile != null && CustomStampViewDialogMobile.backButton != null)
                    CustomStampViewDialogMobile.backButton.Rotation = FlowDirection == FlowDirection.RightToLeft ? 180 : 0;
                if (ShapeAnnotationsToolbarViewMobile != null && ShapeAnnotationsToolbarViewMobile.OverlayToolbar != null && ShapeAnnotationsToolbarViewMobile.OverlayToolbar.BackIcon != null)
                    ShapeAnnotationsToolbarViewMobile.OverlayToolbar.BackIcon.Rotation = FlowDirection == FlowDirection.RightToLeft ? 180 : 0;
                if (TextMarkupToolbarViewMobile != null && TextMarkupToolbarViewMobile.OverlayToolbar != null && TextMarkupToolbarViewMobile.OverlayToolbar.BackIcon != null)
                    TextMarkupToolbarViewMobile.OverlayToolbar.BackIcon.Rotation = FlowDirection == FlowDirection.RightToLeft ? 180 : 0;
                if (FreeTextEditToolbarViewMobile != null)
                    FreeTextEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (InkEditToolbarViewMobile != null)
                    InkEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (EraserEditToolbarViewMobile != null)
                    EraserEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (LineEditToolbarViewMobile != null)
                    LineEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (ArrowEditToolbarViewMobile != null)
                    ArrowEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (RectangleEditToolbarViewMobile != null)
                    RectangleEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (CircleEditToolbarViewMobile != null)
                    CircleEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (PolygonEditToolbarViewMobile != null)
                    PolygonEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (PolylineEditToolbarViewMobile != null)
                    PolylineEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (HighlightEditToolbarViewMobile != null)
                    HighlightEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (StrikeOutEditToolbarViewMobile != null)
                    StrikeOutEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (UnderlineEditToolbarViewMobile != null)
                    UnderlineEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (SquigglyEditToolbarViewMobile != null)
                    SquigglyEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (StickyNoteEditToolbarViewMobile != null)
                    StickyNoteEditToolbarViewMobile.UpdateToolbarBackIcon();
                if (StampEditToolbarViewMobile != null)
                    StampEditToolbarViewMobile.UpdateToolbarBackIcon();
            }
            if (e.PropertyName == nameof(AnnotationMode))
            {
                if (AnnotationMode != AnnotationMode.None)
                {
                    ResetRedactionManager();
                    if (RedactionMode == RedactionMode.None)
                    {
                        if (RedactionToolbarViewDesktop?.AreaMarkButton != null)
                            RedactionToolbarViewDesktop.AreaMarkButton.Background = Colors.Transparent;
                        if (RedactionToolbarViewDesktop?.TextMarkButton != null)
                            RedactionToolbarViewDesktop.TextMarkButton.Background = Colors.Transparent;
                    }
                }
            }

        }
        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (SinglePageViewContainer != null)
            {
                SinglePageViewContainer.PdfViewerSizeAllocated(width, height);
            }
            var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
            var currentOrientation = displayInfo.Orientation;

            if (previousDeviceOrientation != currentOrientation && DocumentView != null)
            {
                DocumentView.RerenderRequiredOnOrientaitonChange = true;
            }
            this.previousDeviceOrientation = currentOrientation;
        }
        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Searches for text in the document.
        /// </summary>
        /// <param name="text">The text to be searched.</param>
        /// <param name="searchOption"> Specify the search option.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <returns></returns>
        public async Task<TextSearchResult?> SearchTextAsync(string text, TextSearchOptions searchOption = TextSearchOptions.None, CancellationTokenSource? cancellationTokenSource = null)
        {
            m_textInfoManager?.ClearSelectionInfo();
            DocumentView?.RemoveTextSelection();
            TextSearchResult? results = null;
            if (m_isDocumentLoaded)
            {
                await Task.Run(() =>
                {
                    if (m_textSearchManager == null)
                    {
                        m_textSearchManager = new TextSearchManager();
                        m_textSearchManager.SearchProgress += OnSearchProgress;
                        m_textSearchManager.AssignDocumentManager(m_documentManager);

                        if (PageLayoutMode == PageLayoutMode.Continuous)
                            DocumentView?.AssignTextSearchManager(m_textSearchManager);
                        else
                            SinglePageViewContainer?.AssignTextSearchManager(m_textSearchManager);
                    }

                    m_textSearchManager.Settings = TextSearchSettings;

                    if (m_viewportManager != null && m_viewportManager.StartingPageNumber > 0)
                        m_textSearchManager.StartingPageIndex = m_viewportManager.StartingPageNumber - 1;

                    if (cancellationTokenSource == null)
                        cancellationTokenSource = new CancellationTokenSource();

                    m_textSearchManager.SearchText(text, cancellationTokenSource, searchOption);

                    if (m_textSearchManager != null)
                        results = m_textSearchManager.SearchResults;
                });
            }

            return results;
        }

        #endregion

        #region Private Methods

        private void OnSearchProgress(object? sender, TextSearchProgressEventArgs e)
        {
            if (PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.OnSearchProgress(e);
            else
                SinglePageViewContainer?.OnSearchProgress(e);
            TextSearchProgress?.Invoke(this, e);
        }
        #endregion

        #region Annotations

        #region Private Methods

        private void AddTextMarkupAnnotation(List<Rect> lineBounds, Rect boundingBox, int pageNumber, TextMarkupAnnotationType annotationType, Color color, float opacity)
        {
            double pageSizeMultiplier = m_documentManager != null ? m_documentManager.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;
            var bounds = new RectF((float)(boundingBox.X / pageSizeMultiplier), (float)(boundingBox.Y / pageSizeMultiplier), (float)(boundingBox.Width / pageSizeMultiplier), (float)(boundingBox.Height / pageSizeMultiplier));

            if (m_documentManager != null && m_documentManager.LoadedDocument != null)
            {
                var page = m_documentManager.LoadedDocument.Pages[pageNumber - 1];
                List<RectF> rectangles = new List<RectF>();
                for (int i = 0; i < lineBounds.Count; i++)
                {
                    RectF line = new RectF((float)(lineBounds[i].X / pageSizeMultiplier), (float)(lineBounds[i].Y / pageSizeMultiplier), (float)(lineBounds[i].Width / pageSizeMultiplier), (float)(lineBounds[i].Height / pageSizeMultiplier));
                    rectangles.Add(line);
                }
                Annotation? annotation = null;
                if (annotationType == TextMarkupAnnotationType.Highlight)
                {
                    var highlightAnnotation = new HighlightAnnotation(pageNumber, rectangles, bounds);
                    highlightAnnotation.Rotation = page.Rotation;
                    annotation = highlightAnnotation;
                }
                else if (annotationType == TextMarkupAnnotationType.Underline)
                {
                    var underlineAnnotation = new UnderlineAnnotation(pageNumber, rectangles, bounds);
                    underlineAnnotation.Rotation = page.Rotation;
                    annotation = underlineAnnotation;
                }
                else if (annotationType == TextMarkupAnnotationType.Squiggly)
                {
                    var squigglyAnnotation = new SquigglyAnnotation(pageNumber, rectangles, bounds);
                    squigglyAnnotation.Rotation = page.Rotation;
                    annotation = squigglyAnnotation;
                }
                else if (annotationType == TextMarkupAnnotationType.StrikeOut)
                {
                    var strikeOutAnnotation = new StrikeOutAnnotation(pageNumber, rectangles, bounds);
                    strikeOutAnnotation.Rotation = page.Rotation;
                    annotation = strikeOutAnnotation;
                }

                if (annotation != null)
                {
                    annotation.SetColor(color);
                    annotation.SetOpacity(opacity);
                    AddAnnotation(annotation);
                }
            }
        }

        /// <summary>
        /// Adds a PDF annotation to the SfPdfViewer instance.
        /// </summary>
        /// <param name="annotation">The PDF annotation to be added to the document.</param>
        public void AddAnnotation(Annotation annotation)
        {
            if (annotation == null)
                return;
            // Set default properties for the annotation
            SetDefaultProperties(annotation);
            if (changeTracker == null || !changeTracker.UndoRedoOperationInProgress)
            {
                annotation.PropertyChanged += OnAnnotationPropertyChanged;
                annotation.PropertyChanging += OnAnnotationPropertyChanging;
            }
            // Add the annotation without triggering notifications
            AddAnnotationWithoutNotification(annotation);

            // Notify that an annotation has been added
            OnAnnotationAdded(annotation);
            if (annotation is StickyNoteAnnotation stickyNote && stickyNote.IsNewlyAdded)
            {
                focusedStickyNote?.Unfocus();
                stickyNote.Focus();
                // Open the input view for empty sticky notes
                if (string.IsNullOrEmpty(stickyNote.Text))
                {
                    ShowStickyNoteDialog(stickyNote, false, false);
                    // Set the sticky note ref to last focus property
                    focusedStickyNote = stickyNote;
                }

                stickyNote.IsNewlyAdded = false;
            }

            // Indicate that modifications have been made
            modificationMade = true;
            UpdateUndoRedoButtons();
        }


        /// <summary>
        /// Creates a bookmark for the specified PDF page number.
        /// </summary>
        /// <param name="pageNumber">The page number for which to create the bookmark.</param>
        /// <param name="name">The name of the bookmark to be created.</param>
        public void Bookmark(int pageNumber, string name)
        {
            if (this.annotationsLoader != null)
                this.annotationsLoader.CustomBookmarks?.Add(new Bookmark(name, pageNumber));
        }

        private void AddEraseredInkAnnotion(Annotation annotation)
        {
            if (annotation == null)
                return;

            // Set default properties for the annotation
            SetDefaultProperties(annotation);
            annotation.PropertyChanged += OnAnnotationPropertyChanged;
            annotation.PropertyChanging += OnAnnotationPropertyChanging;
            // Add the annotation without triggering notifications
            AddAnnotationWithoutNotification(annotation);
            AnnotationAdded?.Invoke(this, new AnnotationEventArgs(annotation));
        }

        private void SetRedactionMarkDefaultProperties(RedactionMark redactionMark)
        {
            if (redactionMark.FillColor == Colors.Transparent)
                redactionMark.FillColor = RedactionSettings.FillColor;
            if (redactionMark.FontColor == Colors.Transparent)
                redactionMark.FontColor = RedactionSettings.FontColor;
            if (redactionMark.MarkerBorderColor == Colors.Transparent)
                redactionMark.MarkerBorderColor = RedactionSettings.MarkerBorderColor;
            if (redactionMark.MarkerFillColor == Colors.Transparent)
                redactionMark.MarkerFillColor = RedactionSettings.MarkerFillColor;
            if (redactionMark.FontSize == -1)
                redactionMark.FontSize = RedactionSettings.FontSize;
            if (redactionMark.MarkerOpacity == -1)
                redactionMark.MarkerOpacity = RedactionSettings.MarkerOpacity;
            if (string.IsNullOrEmpty(redactionMark.FontFamily))
                redactionMark.FontFamily = RedactionSettings.FontFamily;
            if (string.IsNullOrEmpty(redactionMark.OverlayText))
                redactionMark.OverlayText = RedactionSettings.OverlayText;
            if (!redactionMark.IsRepeat && RedactionSettings.IsRepeat)
                redactionMark.IsRepeat = RedactionSettings.IsRepeat;
        }
        // Method to set default properties for annotations
        private void SetDefaultProperties(Annotation annotation)
        {
            // Check if annotation is a SquareAnnotation or CircleAnnotation and set properties accordingly
            if (annotation is SquareAnnotation)
            {
                SquareAnnotation square = annotation as SquareAnnotation;

                // Check if opacity is set to -1 (indicating unset property)
                if (square!.Opacity == -1)
                    square.SetOpacity(AnnotationSettings.Square.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (square!.BorderWidth == -1)
                    square.SetThickness(AnnotationSettings.Square.BorderWidth);

                // Check if border color is set to transparent (indicating unset property)
                if (square!.Color == Colors.Transparent)
                    square.SetColor(AnnotationSettings.Square.Color);

                // Check if fill color is set to transparent (indicating unset property)
                if (square!.FillColor == Colors.Transparent)
                    square.SetFillColor(AnnotationSettings.Square.FillColor);
            }
            else if (annotation is CircleAnnotation)
            {
                CircleAnnotation circle = annotation as CircleAnnotation;

                // Check if opacity is set to -1 (indicating unset property)
                if (circle!.Opacity == -1)
                    circle.SetOpacity(AnnotationSettings.Circle.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (circle.BorderWidth == -1)
                    circle.SetThickness(AnnotationSettings.Circle.BorderWidth);

                // Check if border color is set to transparent (indicating unset property)
                if (circle!.Color == Colors.Transparent)
                    circle.SetColor(AnnotationSettings.Circle.Color);

                // Check if fill color is set to transparent (indicating unset property)
                if (circle.FillColor == Colors.Transparent)
                    circle.SetFillColor(AnnotationSettings.Circle.FillColor);
            }
            // Check if annotation is a LineAnnotation and set properties accordingly
            else if (annotation is LineAnnotation)
            {
                LineAnnotation line = (annotation as LineAnnotation)!;

                // Check if opacity is set to -1 (indicating unset property)
                if (line.Opacity == -1)
                    line.SetOpacity(AnnotationSettings.Line.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (line!.BorderWidth == -1)
                    line.SetThickness(AnnotationSettings.Line.BorderWidth);

                // Check if color is set to transparent (indicating unset property)
                if (line.Color == Colors.Transparent)
                    line.SetColor(AnnotationSettings.Line.Color);
            }

            // Check if annotation is an InkAnnotation and set properties accordingly
            else if (annotation is InkAnnotation)
            {
                InkAnnotation ink = (annotation as InkAnnotation)!;

                // Check if opacity is set to -1 (indicating unset property)
                if (ink.Opacity == -1)
                    ink.SetOpacity(AnnotationSettings.Ink.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (ink!.BorderWidth == -1)
                    ink.SetThickness(AnnotationSettings.Ink.BorderWidth);

                // Check if color is set to transparent (indicating unset property)
                if (ink.Color == Colors.Transparent)
                    ink.SetColor(AnnotationSettings.Ink.Color);
            }
            // Check if annotation is a PolylineAnnotation and set properties accordingly
            else if (annotation is PolylineAnnotation)
            {
                PolylineAnnotation polyLine = (annotation as PolylineAnnotation)!;

                // Check if opacity is set to -1 (indicating unset property)
                if (polyLine.Opacity == -1)
                    polyLine.SetOpacity(AnnotationSettings.Polyline.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (polyLine!.BorderWidth == -1)
                    polyLine.SetThickness(AnnotationSettings.Polyline.BorderWidth);

                // Check if color is set to transparent (indicating unset property)
                if (polyLine.Color == Colors.Transparent)
                    polyLine.SetColor(AnnotationSettings.Polyline.Color);
            }
            // Check if annotation is a PolygonAnnotation and set properties accordingly
            else if (annotation is PolygonAnnotation)
            {
                PolygonAnnotation polygon = (annotation as PolygonAnnotation)!;

                // Check if opacity is set to -1 (indicating unset property)
                if (polygon.Opacity == -1)
                    polygon.SetOpacity(AnnotationSettings.Polygon.Opacity);

                // Check if border width is set to -1 (indicating unset property)
                if (polygon!.BorderWidth == -1)
                    polygon.SetThickness(AnnotationSettings.Polygon.BorderWidth);

                // Check if color is set to transparent (indicating unset property)
                if (polygon.Color == Colors.Transparent)
                    polygon.SetColor(AnnotationSettings.Polygon.Color);

                // Check if fill color is set to transparent (indicating unset property)
                if (polygon.FillColor == Colors.Transparent)
                    polygon.SetFillColor(AnnotationSettings.Polygon.FillColor);
            }
            // Check if annotation is a Stamp and set properties accordinlgy
            else if (annotation is StampAnnotation)
            { 
                StampAnnotation stampAnnotation = annotation as StampAnnotation;
                if (stampAnnotation!.Opacity == -1)
                    stampAnnotation.SetOpacity(AnnotationSettings.Stamp.Opacity);
                
            }
            // Check if annotation is a Highlight and set properties accordinlgy
            else if (annotation is HighlightAnnotation)
            {
                HighlightAnnotation highlight = (annotation as HighlightAnnotation)!;
                if (highlight.Opacity == -1)
                    highlight.SetOpacity(AnnotationSettings.Highlight.Opacity);

                if (highlight.Color == Colors.Transparent)
                    highlight.SetColor(AnnotationSettings.Highlight.Color);
            }

            // Check if annotation is a Underline and set properties accordinlgy
            else if (annotation is UnderlineAnnotation)
            {
                UnderlineAnnotation underline = (annotation as UnderlineAnnotation)!;

                if (underline.Opacity == -1)
                    underline.SetOpacity(AnnotationSettings.Underline.Opacity);

                if (underline.Color == Colors.Transparent)
                    underline.SetColor(AnnotationSettings.Underline.Color);
            }

            // Check if annotation is a Squiggly and set properties accordinlgy
            else if (annotation is SquigglyAnnotation)
            {
                SquigglyAnnotation squiggly = (annotation as SquigglyAnnotation)!;

                if (squiggly.Opacity == -1)
                    squiggly.SetOpacity(AnnotationSettings.Squiggly.Opacity);

                if (squiggly.Color == Colors.Transparent)
                    squiggly.SetColor(AnnotationSettings.Squiggly.Color);
            }

            // Check if annotation is a StrikeOut and set properties accordinlgy
            else if (annotation is StrikeOutAnnotation)
            {
                StrikeOutAnnotation strikeOut = (annotation as StrikeOutAnnotation)!;

                if (strikeOut.Opacity == -1)
                    strikeOut.SetOpacity(AnnotationSettings.StrikeOut.Opacity);

                if (strikeOut.Color == Colors.Transparent)
                    strikeOut.SetColor(AnnotationSettings.StrikeOut.Color);
            }

            // Check if annotation is a sticky note and set the properties accordingly
            else if (annotation is StickyNoteAnnotation)
            {
                StickyNoteAnnotation stickyNote = (annotation as StickyNoteAnnotation)!;
                // Check if opacity is set to -1 (indicating unset property)
                if (stickyNote.Opacity == -1)
                    stickyNote.SetOpacity(AnnotationSettings.StickyNote.Opacity);
                // Check if color is set to transparent (indicating unset property)
                if (stickyNote.Color == Colors.Transparent)
                    stickyNote.SetColor(AnnotationSettings.StickyNote.Color);
                // Check if date time of the sticky note is not been set
                if (stickyNote.DateTime == string.Empty)
                {
                    var presentCulture = CultureInfo.CurrentCulture;
                    var format = presentCulture.DateTimeFormat.ShortDatePattern + " " + presentCulture.DateTimeFormat.ShortTimePattern;
                    stickyNote.DateTime = DateTime.Now.ToString(format, presentCulture);
                }
            }
            // Check if annotation is a free text and set the properties accordingly
            else if (annotation is FreeTextAnnotation)
            {
                FreeTextAnnotation freeText = (annotation as FreeTextAnnotation)!;
                // Check if opacity is set to -1 (indicating unset property)
                if (freeText.Opacity == -1)
                    freeText.SetOpacity(AnnotationSettings.FreeText.Opacity);
                // Check if color is set to transparent (indicating unset property)
                if (freeText.Color == Colors.Transparent)
                    freeText.Color = AnnotationSettings.FreeText.Color;
                // Check if font size is set to 0 (indicating unset property)
                if (freeText.FontSize == 0)
                    freeText.FontSize = AnnotationSettings.FreeText.FontSize;
                // Check if fill color is set to transparent (indicating unset property)
                if (freeText.FillColor == Colors.Transparent)
                    freeText.SetFillColor(AnnotationSettings.FreeText.FillColor);
                // Check if border color is set to transparent (indicating unset property)
                if (freeText.BorderColor == Colors.Transparent)
                    freeText.BorderColor = AnnotationSettings.FreeText.BorderColor;
                // Check if border width is set to -1 (indicating unset property)
                if (freeText.BorderWidth == -1)
                    freeText.BorderWidth = AnnotationSettings.FreeText.BorderWidth;
            }
        }

        /// <summary>
        /// Removes the specified PDF annotation from the SfPdfViewer instance.
        /// </summary>
        /// <param name="annotation">The PDF annotation to be removed from the document.</param>
        public void RemoveAnnotation(Annotation annotation)
        {
            if (annotation != null && AnnotationSettings.CanEdit(annotation))
            {
                // Remove the annotation
                RemoveAnnotationWithoutNotification(annotation);

                // Invoke the annotation removed event
                OnAnnotationRemoved(annotation);

                // Change the remove all annotations command status
                if (RemoveAllAnnotationsCommand is Command command)
                    command.ChangeCanExecute();
            }
        }

        private void RemoveErasedInkAnnotation(Annotation annotation)
        {
            // Remove the annotation
            RemoveAnnotationWithoutNotification(annotation);
            AnnotationRemoved?.Invoke(this, new AnnotationEventArgs(annotation));
        }

        #endregion
        #endregion
    }
}
