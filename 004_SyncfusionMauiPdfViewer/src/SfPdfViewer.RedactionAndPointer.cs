/*
 * Manages redaction marks and the ink eraser's pointer input. It builds and shows two dimmed
 * overlays, one for redaction appearance settings and one for picking whole pages to redact. It
 * adds and removes redaction marks with undo/redo commands, and applies them in the background.
 * Marks go to DocumentView in continuous layout and to SinglePageViewContainer otherwise. The
 * eraser keeps shared state in eraserPressed, LastTouchPoint and BackUpAnnotations: on press,
 * OnTouch backs up the page's ink strokes and starts erasing; moves keep erasing while pressed; on
 * release, M_panZoomListener_OnTouch compares strokes with their backups, records one undo change
 * and clears the backups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Themes;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Point = Microsoft.Maui.Graphics.Point;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer : SfView, ITouchListener, IThemeElement
    {
        #region Redaction Annotation

        /// <summary>
        /// Shows the redaction dialog.
        /// </summary>
        internal void ShowRedactionDialog()
        {
            // The dialog is created on first use only, so its CloseRequested and CreateRequested
            // handlers are subscribed once however often the dialog is shown.
            if (RedactionDialog == null)
            {
                RedactionDialog = new RedactionDialog(this);
                RedactionDialog.CloseRequested += HideRedactionDialog;
                RedactionDialog.CreateRequested += HandleRedactionCreate;
            }

            // The overlay and its card are built once and sized to the viewer's Bounds at that
            // moment. Later size changes reach the overlay only through UpdateRedactionOverlay.
            if (RedactionLayout == null || RedactionOverlay == null)
            {
                RedactionOverlay = new Grid
                {
                    BackgroundColor = Colors.Black.WithAlpha(0.2f), // Semi-transparent
                    IsVisible = false,
                    InputTransparent = false,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ZIndex = 1,
                    WidthRequest = Bounds.Width,
                    HeightRequest = Bounds.Height,
                };
                // A tap on the dimmed backdrop sets the overlay visible again rather than hiding
                // it, so the dialog closes only through its own close or create events.
                RedactionOverlay.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => RedactionOverlay.IsVisible = true),
                });

                // The dialog card has a fixed 499 by 560 size and is centred in the full-size
                // overlay.
                RedactionLayout = new MoreOptionToolbarLayout
                {
                    BackgroundColor = PageSizeListViewBackgroundColor,
                    WidthRequest = 499,
                    HeightRequest = 560,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                RedactionLayout.StrokeShape = new RoundRectangle { CornerRadius = 28 };
                RedactionLayout.Content = RedactionDialog;

                if (RedactionOverlay != null)
                {
                    // The card goes inside the overlay, and the overlay joins the viewer's
                    // Children with ZIndex 1, so it sits above the document. Because the whole
                    // block runs only while the overlay is null, the overlay is added once.
                    RedactionOverlay.Children.Add(RedactionLayout);
                    // Add once — never again.
                    Children.Add(RedactionOverlay);
                }
            }
            // Other overlay toolbars are closed first, so the redaction dialog is not shown on top
            // of another open panel.
            CloseOverlayToolbar(false); // Close other overlays if open
            // The dialog is refreshed through SetRedactionSettingsValue before the overlay becomes
            // visible.
            if (RedactionOverlay != null && RedactionDialog != null)
            {
                // Show the dialog
                RedactionDialog.SetRedactionSettingsValue();
                RedactionOverlay.IsVisible = true;
            }
        }
        /// <summary>
        /// Updates the redaction overlay size.
        /// </summary>
        /// <param name="width">The width of the UI.</param>
        /// <param name="height">The height of the UI.</param>
        private void UpdateRedactionOverlay(double width, double height)
        {
            // Does nothing until ShowRedactionDialog has built the overlay, so it can be called on
            // any resize.
            if (RedactionOverlay != null)
            {
                RedactionOverlay.WidthRequest = width;
                RedactionOverlay.HeightRequest = height;
            }
        }
        /// <summary>
        /// Same as UpdateRedactionOverlay, for the page-redaction overlay. It does nothing before
        /// ShowRedactionPageDialog has created it.
        /// </summary>
        private void UpdateRedactionPageDialogOverlay(double width, double height)
        {
            if (RedactionPageDialogOverlay != null)
            {
                RedactionPageDialogOverlay.WidthRequest = width;
                RedactionPageDialogOverlay.HeightRequest = height;
            }
        }
        /// <summary>
        /// Handle Redaction Create.
        /// </summary>
        /// <param name="sender">The redaction dialog.</param>
        /// <param name="e">The event args.</param>
        private void HandleRedactionCreate(object? sender, EventArgs e)
        {
            // With a mark selected, the dialog values restyle only that mark. With none selected,
            // they go into RedactionSettings instead. Font size and opacity are narrowed to float.
            // If the dialog or manager is null, nothing is copied, but the dialog is still hidden.
            if (RedactionDialog != null && RedactionManager != null)
            {
                if (SelectedRedactionMark != null)
                {
                    SelectedRedactionMark.FillColor = RedactionDialog.SelectedFillColor;
                    SelectedRedactionMark.FontColor = RedactionDialog.SelectedFontColor;
                    SelectedRedactionMark.FontFamily = RedactionDialog.SelectedFontFamily;
                    SelectedRedactionMark.FontSize = (float)RedactionDialog.SelectedFontSize;
                    SelectedRedactionMark.IsOverlay = RedactionDialog.IsUseOverlayChecked;
                    SelectedRedactionMark.OverlayText = RedactionDialog.CustomText;
                    SelectedRedactionMark.IsRepeat = RedactionDialog.IsRepeatChecked;
                    SelectedRedactionMark.MarkerOpacity = (float)RedactionDialog.SelectedOpacity;
                    SelectedRedactionMark.MarkerFillColor = RedactionDialog.SelectedAppearanceFillColor;
                    SelectedRedactionMark.MarkerBorderColor = RedactionDialog.SelectedAppearanceLineColor;
                }
                else
                {
                    RedactionSettings.FillColor = RedactionDialog.SelectedFillColor;
                    RedactionSettings.FontColor = RedactionDialog.SelectedFontColor;
                    RedactionSettings.FontFamily = RedactionDialog.SelectedFontFamily;
                    RedactionSettings.FontSize = (float)RedactionDialog.SelectedFontSize;
                    RedactionSettings.IsOverlay = RedactionDialog.IsUseOverlayChecked;
                    RedactionSettings.OverlayText = RedactionDialog.CustomText;
                    RedactionSettings.IsRepeat = RedactionDialog.IsRepeatChecked;
                    RedactionSettings.MarkerOpacity = (float)RedactionDialog.SelectedOpacity;
                    RedactionSettings.MarkerFillColor = RedactionDialog.SelectedAppearanceFillColor;
                    RedactionSettings.MarkerBorderColor = RedactionDialog.SelectedAppearanceLineColor;
                }
            }
            // Hides the dialog on every create, whether or not any values were applied.
            HideRedactionDialog(sender, e);
        }

        /// <summary>
        /// Hides the redaction dialog.
        /// </summary>
        /// <param name="sender">The redaction dialog.</param>
        /// <param name="e">The event args.</param>
        private void HideRedactionDialog(object? sender, EventArgs e)
        {
            // Hide overlay
            if (RedactionOverlay != null)
                RedactionOverlay.IsVisible = false;
            // Clears the highlight on the desktop toolbar's Properties button that opened the
            // dialog.
            if (RedactionToolbarViewDesktop != null && RedactionToolbarViewDesktop.PropertiesButton != null)
                RedactionToolbarViewDesktop.PropertiesButton.Background = Colors.Transparent;

        }
        /// <summary>
        /// Handles the redaction page dialog.
        /// </summary>
        internal void ShowRedactionPageDialog()
        {
            // Created lazily once, so the close and save handlers are not subscribed twice.
            if (RedactionPageDialog == null)
            {
                RedactionPageDialog = new RedactionPageDialog(this);
                RedactionPageDialog.CloseRequested += RedactionPageDialog_CloseRequested;
                RedactionPageDialog.SaveRequested += RedactionPageDialog_SaveRequested;
            }
            if (RedactionPageDialogLayout == null || RedactionPageDialogOverlay == null)
            {
                // Built once, like the settings overlay, at the viewer's current Bounds size.
                // UpdateRedactionPageDialogOverlay resizes it later.
                RedactionPageDialogOverlay = new Grid
                {
                    BackgroundColor = Colors.Black.WithAlpha(0.2f), // Semi-transparent
                    IsVisible = false,
                    InputTransparent = false,
                    ZIndex = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    WidthRequest = Bounds.Width,
                    HeightRequest = Bounds.Height,
                };

                // Tapping the backdrop keeps the overlay shown. Closing happens only through
                // RedactionPageDialog_CloseRequested.
                RedactionPageDialogOverlay.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => RedactionPageDialogOverlay.IsVisible = true)
                });

                RedactionPageDialogLayout = new MoreOptionToolbarLayout
                {
                    BackgroundColor = PageSizeListViewBackgroundColor,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = true,
                };
                RedactionPageDialogLayout.Content = RedactionPageDialog;
                RedactionPageDialogLayout.StrokeShape = new RoundRectangle { CornerRadius = 28 };
                // The page dialog card is a fixed 300 by 415, smaller than the settings dialog.
                RedactionPageDialogLayout.WidthRequest = 300;
                RedactionPageDialogLayout.HeightRequest = 415;
                RedactionPageDialogOverlay.Children.Add(RedactionPageDialogLayout);
                Children.Add(RedactionPageDialogOverlay);
            }
            // Shown on every call. Unlike ShowRedactionDialog, this does not call
            // CloseOverlayToolbar first.
            RedactionPageDialogOverlay.IsVisible = true;
        }
        /// <summary>
        /// Adds a redaction mark to the viewer.
        /// </summary>
        /// <param name="mark">The redaction mark to add.</param>
        public void AddRedactionMark(RedactionMark mark)
        {
            // A null mark is ignored without touching the manager or the undo history.
            if (mark == null) return;

            // The redaction manager is readied before the mark is styled or added.
            CheckRedactionManagerReady();
            // Default appearance is applied before the mark is recorded, so the undo command holds
            // the styled mark.
            SetRedactionMarkDefaultProperties(mark);
            // Record change for undo/redo
            CheckChangeTrackerReady();
            // The command pairs RemoveRedactionMark and AddRedactionWithoutNotification as the
            // opposite actions for this one mark. It is registered before the mark is actually
            // added.
            IChangeCommand change = new RedactionAddRemoveCommand(mark, RemoveRedactionMark, AddRedactionWithoutNotification);
            changeTracker?.RegisterChange(change);
            // The non-notifying add does the work, so no second change is registered for the same
            // mark.
            AddRedactionWithoutNotification(mark);
        }

        /// <summary>
        /// Adds a redaction mark without notifying the change tracker.
        /// </summary>
        /// <param name="mark">The redaction mark to add.</param>
        private void AddRedactionWithoutNotification(RedactionMark mark)
        {
            // Add based on layout
            if (PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.AddRedactionMark(mark);
            else
                SinglePageViewContainer?.AddRedactionMark(mark);

            // Marks the document as changed, then refreshes the undo/redo buttons and the
            // redaction toolbar icons for the new mark.
            modificationMade = true;
            UpdateUndoRedoButtons();
            UpdateRedactionToolbarIconsOnAdded();
        }

        /// <summary>
        /// Removes a redaction mark from the viewer.
        /// </summary>
        /// <param name="mark">The redaction mark to remove.</param>
        public void RemoveRedactionMark(RedactionMark mark)
        {
            // Returns early for a null mark, or when a manager exists and does not hold this mark.
            // If RedactionManager is null, removal still goes ahead.
            if (mark == null || (RedactionManager != null && !RedactionManager.RedactionMarks.Contains(mark)))
                return;
            // Unlike AddRedactionMark, the mark is removed before the undo command is registered.
            // The command lists AddRedactionWithoutNotification and RemoveRedactionMark in the
            // reverse order.
            RemoveRedactionWithoutNotification(mark);
            // Record change for undo/redo
            CheckChangeTrackerReady();
            IChangeCommand change = new RedactionAddRemoveCommand(mark, AddRedactionWithoutNotification, RemoveRedactionMark);
            changeTracker?.RegisterChange(change);

            modificationMade = true;
            UpdateUndoRedoButtons();

        }

        /// <summary>
        /// Removes a redaction mark without notifying the change tracker.
        /// </summary>
        /// <param name="mark">The redaction mark to remove.</param>
        private void RemoveRedactionWithoutNotification(RedactionMark mark)
        {
            // Remove based on layout
            if (PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.RemoveRedactionMark(mark);
            else
                SinglePageViewContainer?.RemoveRedactionMark(mark);

            // Only the toolbar icons are refreshed here. The modification flag and undo/redo
            // buttons are updated by RemoveRedactionMark.
            UpdateRedactionToolbarIconsOnRemoved();
        }

        /// <summary>
        /// Adds redaction marks for whole pages specified by page numbers.
        /// </summary>
        /// <param name="pageNumbers">List of page numbers (1-based) to add page redaction marks.</param>
        public void AddPageRedactionMarks(List<int> pageNumbers)
        {
            // The manager is readied even when the list is empty and no mark gets added.
            CheckRedactionManagerReady();

            if (pageNumbers.Count > 0)
            {
                var pageRedactionMarks = new List<RedactionMark>();
                for (int p = 0; p < pageNumbers.Count; p++)
                {
                    // Page numbers are 1-based. Zero, negative or out-of-range numbers, above
                    // PageCount, are skipped silently, and the loaded page is read at index number
                    // minus one.
                    if (pageNumbers[p] > 0 && pageNumbers[p] <= PageCount)
                    {
                        PdfLoadedPage? page = m_documentManager?.LoadedDocument?.Pages[pageNumbers[p] - 1] as PdfLoadedPage;
                        // A page that is not a PdfLoadedPage, or has zero width or height, gets no
                        // mark.
                        if (page != null && page.Size.Width > 0 && page.Size.Height > 0)
                        {
                            RectF bounds;
                            // For 90 or 270 degree rotation, width and height are swapped so the
                            // mark covers the page as shown. For example, a 612 by 792 page
                            // rotated 90 gets bounds of 0, 0, 792, 612.
                            if (page.Rotation == PdfPageRotateAngle.RotateAngle270 || page.Rotation == PdfPageRotateAngle.RotateAngle90)
                            {
                                bounds = new RectF(0, 0, page.Size.Height, page.Size.Width);
                            }
                            else
                            {
                                bounds = new RectF(0, 0, page.Size.Width, page.Size.Height);
                            }
                            // Each mark starts at the page origin and spans the full page, tagged
                            // with its 1-based page number.
                            RedactionMark mark = new RedactionMark(bounds, pageNumbers[p]);
                            SetRedactionMarkDefaultProperties(mark);
                            pageRedactionMarks.Add(mark);
                        }
                    }
                }
                // Each page mark is added without its own undo entry. The whole batch is then
                // registered as a single change built from the list, with RemoveRedactionMarks and
                // AddRedactionMarks as its opposite actions.
                if (pageRedactionMarks.Count > 0)
                {
                    foreach (RedactionMark pageMark in pageRedactionMarks)
                    {
                        AddRedactionWithoutNotification(pageMark);
                    }
                    // Record change for undo/redo
                    CheckChangeTrackerReady();
                    RedactionAddRemoveCommand change = new RedactionAddRemoveCommand(pageRedactionMarks, RemoveRedactionMarks, AddRedactionMarks);
                    changeTracker?.RegisterChange(change);
                    modificationMade = true;
                    UpdateUndoRedoButtons();
                }
            }
        }

        /// <summary>
        /// Applies all redactions added to the document.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task RedactAsync(CancellationToken cancellationToken = default)
        {
            // The work runs on a background task with the caller's token. Without a manager or any
            // marks, the task completes without doing anything.
            await Task.Run(async () =>
             {
                 if (RedactionManager != null && RedactionMarks != null && RedactionMarks.Count > 0)
                 {
                     // Annotation removal must run on the UI dispatcher. This TaskCompletionSource
                     // lets the background task wait for it, and passes on any exception from the
                     // dispatched work.
                     var removed = new TaskCompletionSource();
                     DispatcherUtils.Dispatch(this, () =>
                     {
                         try
                         {
                             RemoveAnnotationsWithinRedactionBounds(cancellationToken);
                             removed.TrySetResult();
                         }
                         catch (Exception ex)
                         {
                             removed.TrySetException(ex);
                         }
                     });
                     // Waiting here keeps redaction from starting until annotations inside the
                     // redaction bounds have been removed.
                     await removed.Task;
                     RedactionManager.ApplyRedactionAsync(cancellationToken);
                 }
             }, cancellationToken);
        }

        /// <summary>
        /// Save Requested
        /// </summary>
        /// <param name="sender">The redaction page dialog.</param>
        /// <param name="e">The event args.</param>
        private void RedactionPageDialog_SaveRequested(object? sender, EventArgs e)
        {
            // to handle save requested
            if (RedactionPageDialog != null && RedactionPageDialog.PagesList != null && RedactionPageDialog.PagesList.Count > 0)
            {
                // Forwards the chosen pages as one batch. A null or empty list adds nothing, and
                // this handler does not close the dialog.
                AddPageRedactionMarks(RedactionPageDialog.PagesList);
            }
        }

        /// <summary>
        /// Close triggered
        /// </summary>
        /// <param name="sender">The redaction page dialog.</param>
        /// <param name="e">The event args.</param>
        private void RedactionPageDialog_CloseRequested(object? sender, EventArgs e)
        {
            // Hides the page overlay if it is showing, and clears the highlight on the desktop
            // Redact Pages button.
            if (RedactionPageDialogOverlay != null && RedactionPageDialogOverlay.IsVisible)
                RedactionPageDialogOverlay.IsVisible = false;
            if (RedactionToolbarViewDesktop != null && RedactionToolbarViewDesktop.RedactPagesButton != null)
                RedactionToolbarViewDesktop.RedactPagesButton.Background = Colors.Transparent;
        }
        #endregion

        #region Pointer control

        /// <summary>
        /// Handles the touch events of the panzoom in inkerasing mode.
        /// </summary>
        /// <param name="e">The PointerEvent args.</param>
        void ITouchListener.OnTouch(PointerEventArgs e)
        {
            // Cleared when stylus-only mode receives non-stylus input. Then the pointer indicator
            // still tracks moves, but nothing is erased.
            bool TouchEventShouldProcess = true;
            var touchPoint = Point.Zero;
            // Converts the viewer point to content coordinates by subtracting the heights of the
            // first two toolbar grid rows. For example, Y 200 with rows of 56 and 40 becomes 104.
            // Without a toolbar grid, touchPoint stays at zero.
            if (ToolbarGridView != null)
                touchPoint = new Point(e.TouchPoint.X, e.TouchPoint.Y - ToolbarGridView.RowDefinitions[0].Height.Value - ToolbarGridView.RowDefinitions[1].Height.Value);
            // In stylus-only ink mode, finger or mouse input is not allowed to erase. Release
            // still clears eraserPressed, so a later stylus move does not keep erasing.
            if (this.AnnotationSettings.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus && e.PointerDeviceType != PointerDeviceType.Stylus)
            {
                TouchEventShouldProcess = false;
                switch (e.Action)
                {
                    case PointerActions.Released:
                        eraserPressed = false;
                        break;
                    case PointerActions.Moved:
                        if (eraserPointer != null)
                        {
                            // Hides the eraser indicator while the pointer is within a quarter of
                            // the indicator's own height from the top of the content area.
                            if (touchPoint.Y < eraserPointer.Bounds.Height / 4)
                            {
                                eraserPointer.IsVisible = false;
                            }
                            else
                            {
                                eraserPointer.IsVisible = true;
                            }
                            // Centres a square the size of the eraser thickness on the pointer.
                            // Thickness 20 at 100, 150 gives bounds 90, 140, 20, 20.
                            float thickness = AnnotationSettings.InkEraser.Thickness;
                            float left = (float)touchPoint.X - thickness / 2;
                            float top = (float)touchPoint.Y - thickness / 2;
                            float width = thickness;
                            float height = thickness;
                            AbsoluteLayout.SetLayoutBounds(eraserPointer, new RectF(left, top, width, height));
                            // Keeps eraserPressed false during non-stylus moves, so the shared
                            // move-erase path further down cannot run.
                            eraserPressed = false;
                        }

                        break;
                }
            }
            // All eraser handling needs the indicator view. Without it, pointer events are ignored
            // here.
            if (eraserPointer != null && TouchEventShouldProcess)
            {
                switch (e.Action)
                {
                    case PointerActions.Pressed:
                        // Set before any checks, so later moves erase even if the press itself
                        // hits no stroke.
                        eraserPressed = true;
                        if (eraserPointer != null)
                        {
                            // Marked as scrolling while the eraser is down.
                            // M_panZoomListener_OnTouch clears this on release.
                            if (ScrollView != null)
                                ScrollView.IsScrolling = true;
                            if (m_viewportManager != null)
                            {
                                // Recorded so the release handler can tell which page was being
                                // erased.
                                LastTouchPoint = touchPoint;
                                int pageNumber = ConversionUtil.GetPageNumberFromClientPoint((PointF)touchPoint, m_viewportManager, PageLayoutMode);
                                // Backs up every ink annotation on the touched page, in
                                // Annotations order. The release handler matches them to current
                                // strokes by that same position.
                                var inkAnnotations = Annotations.Where(x => x is InkAnnotation && x.PageNumber == pageNumber).ToList();
                                foreach (var inkAnnotation in inkAnnotations)
                                {
                                    InkAnnotation newAnnotation = new(((InkAnnotation)inkAnnotation).PointsCollection, pageNumber);
                                    BackUpAnnotations?.Add(newAnnotation);
                                }
                                // First computed with the continuous-layout scroll content. In
                                // single-page layout it is recomputed against the current page's
                                // own scroll view and PageNumber.
                                PointF pagePoint = PointF.Zero;
                                if (ScrollView != null && DocumentView != null && m_viewportManager != null && m_documentManager != null)
                                    pagePoint = ConversionUtil.ConvertClientPointToPagePoint(
                                         (PointF)touchPoint, pageNumber, ScrollView.ContentSize, DocumentView.Height,
                                         m_viewportManager, m_documentManager.PageSizeMultiplier, PageLayoutMode);
                                if (PageLayoutMode == PageLayoutMode.Single)
                                {
                                    var currentPageNumber = PageNumber;
                                    SinglePageScrollView? view = GetCurrentSinglePageView(PageNumber);
                                    if (view != null && view.Content != null && m_viewportManager != null && m_documentManager != null)
                                        pagePoint = ConversionUtil.ConvertClientPointToPagePoint(
                                            (PointF)touchPoint, currentPageNumber, view.ContentSize, view.Content.Height,
                                            m_viewportManager, m_documentManager.PageSizeMultiplier, PageLayoutMode);
                                }
                                // Only ink strokes on the touched page whose bounds contain the
                                // page point are erased.
                                List<Annotation> annotations = Annotations.Where(x => x is InkAnnotation && x.PageNumber == pageNumber && ((InkAnnotation)x).Bounds.Contains(pagePoint)).ToList();
                                if (annotations.Count > 0)
                                {
                                    foreach (var annotation in annotations)
                                    {
                                        // Signature ink is never erased.
                                        if (annotation is InkAnnotation inkAnnotation && !inkAnnotation.IsSignature)
                                        {
                                            // Erasure goes to the container for the active layout,
                                            // with the indicator's thickness as the eraser size.
                                            if (PageLayoutMode == PageLayoutMode.Continuous)
                                                DocumentView?.EraseInkPoints(annotation, pagePoint, eraserPointer.Thickness);
                                            else
                                                SinglePageViewContainer?.EraseInkPoints(annotation, pagePoint, eraserPointer.Thickness);
                                        }
                                    }

                                }
                            }
                        }
                        break;
                    case PointerActions.Moved:
                        // Same indicator visibility and placement as the stylus-only branch above,
                        // done on every move.
                        if (touchPoint.Y < eraserPointer.Bounds.Height / 4)
                        {
                            eraserPointer.IsVisible = false;
                        }
                        else
                        {
                            eraserPointer.IsVisible = true;
                        }
                        float thickness = AnnotationSettings.InkEraser.Thickness;
                        float left = (float)touchPoint.X - thickness / 2;
                        float top = (float)touchPoint.Y - thickness / 2;
                        float width = thickness;
                        float height = thickness;
                        AbsoluteLayout.SetLayoutBounds(eraserPointer, new RectF(left, top, width, height));
                        // Strokes are erased only between a press and a release.
                        if (eraserPressed)
                        {
                            // All four views and managers must exist, even in single-page layout,
                            // or the move erases nothing.
                            if (DocumentView != null && ScrollView != null && m_viewportManager != null && m_documentManager != null)
                            {
                                var pageNumber = ConversionUtil.GetPageNumberFromClientPoint((PointF)touchPoint, m_viewportManager, PageLayoutMode);
                                var pagePoint = ConversionUtil.ConvertClientPointToPagePoint((PointF)touchPoint, pageNumber, ScrollView.ContentSize, DocumentView.Height, m_viewportManager, m_documentManager.PageSizeMultiplier, PageLayoutMode);
                                if (PageLayoutMode == PageLayoutMode.Single)
                                {
                                    // In single-page layout, the current PageNumber replaces the
                                    // computed page for both the conversion and the stroke filter.
                                    pageNumber = PageNumber;
                                    SinglePageScrollView? view = GetCurrentSinglePageView(PageNumber);
                                    if (view != null && view.Content != null && m_viewportManager != null)
                                        pagePoint = ConversionUtil.ConvertClientPointToPagePoint(
                                            (PointF)touchPoint, pageNumber, view.ContentSize, view.Content.Height,
                                            m_viewportManager, m_documentManager.PageSizeMultiplier, PageLayoutMode);
                                }
                                List<Annotation> annotations = Annotations.Where(x => x is InkAnnotation && x.PageNumber == pageNumber && ((InkAnnotation)x).Bounds.Contains(pagePoint)).ToList();
                                if (annotations.Count > 0)
                                {
                                    foreach (var annotation in annotations)
                                    {
                                        if (annotation is InkAnnotation inkAnnotation && !inkAnnotation.IsSignature)
                                        {
                                            if (PageLayoutMode == PageLayoutMode.Continuous)
                                                DocumentView?.EraseInkPoints(annotation, pagePoint, eraserPointer.Thickness);
                                            else
                                                SinglePageViewContainer?.EraseInkPoints(annotation, pagePoint, eraserPointer.Thickness);
                                            // LastTouchPoint follows only moves that hit an
                                            // erasable stroke, so release looks at the page last
                                            // actually erased.
                                            LastTouchPoint = touchPoint;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case PointerActions.Released:
                        // Ends the erase gesture, so later moves only reposition the indicator.
                        eraserPressed = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Finishes an erase gesture on pointer release. It turns changed ink strokes into edit
        /// events, removals and one undo entry.
        /// </summary>
        private void M_panZoomListener_OnTouch(object? sender, PointerEventArgs e)
        {
            bool shouldEvaluate = true;
            // Non-stylus input in stylus-only mode clears eraserPressed and skips the release
            // handling, so no undo entry is recorded for that event.
            if (this.AnnotationSettings.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus && e.PointerDeviceType != PointerDeviceType.Stylus)
            {
                shouldEvaluate = false;
                eraserPressed = false;
            }

            // Erase ink logic
            if (this.AnnotationMode == AnnotationMode.InkEraser && shouldEvaluate)
            {
                // Erase
                if (e.Action == PointerActions.Released && m_viewportManager != null)
                {
                    eraserPressed = false;
                    // Ends the scrolling state that the press set in OnTouch.
                    if (ScrollView != null)
                        ScrollView.IsScrolling = false;
                    // Uses LastTouchPoint, which the press handler sets and the move handler updates
                    // when points were erased on a stroke, so the page checked here is the page of the last erase,
                    // not necessarily where the pointer was lifted.
                    int pageNumber = ConversionUtil.GetPageNumberFromClientPoint((PointF)LastTouchPoint, m_viewportManager, PageLayoutMode);
                    // Strokes are read in the same Annotations order used when the backups were
                    // taken, so position count lines up each stroke with its backup.
                    var inkAnnotations = Annotations.Where(x => x is InkAnnotation && x.PageNumber == pageNumber).ToList();
                    var count = 0;
                    List<InkAnnotation> erasedInkAnnotations = new List<InkAnnotation>();
                    List<List<List<float>>> backUpPointCollection = new();
                    List<List<List<float>>> currentPointCollection = new();
                    foreach (InkAnnotation inkAnnotation in inkAnnotations)
                    {
                        // A stroke counts as erased when its PointsCollection is no longer the
                        // same object as its backup's. List inequality compares references here.
                        // The count bound stops strokes added after the press from indexing past
                        // the backups.
                        if (BackUpAnnotations != null && BackUpAnnotations.Count > 0 && count < BackUpAnnotations.Count && inkAnnotation.PointsCollection != BackUpAnnotations[count].PointsCollection)
                        {
                            // The three lists stay parallel: the erased stroke, its points before
                            // erasing and its points now.
                            erasedInkAnnotations.Add(inkAnnotation);
                            backUpPointCollection.Add(BackUpAnnotations[count].PointsCollection);
                            currentPointCollection.Add(inkAnnotation.PointsCollection);
                            // A stroke left with no points is removed entirely. A partly erased
                            // stroke raises AnnotationEdited instead.
                            if (inkAnnotation.PointsCollection.Count == 0)
                            {
                                RemoveErasedInkAnnotation(inkAnnotation);
                            }
                            else
                            {
                                AnnotationEventArgs annotationEventArgs = new AnnotationEventArgs(inkAnnotation);
                                AnnotationEdited?.Invoke(this, annotationEventArgs);
                            }
                        }
                        // Advances for every stroke, changed or not, to keep the position match
                        // with BackUpAnnotations.
                        count += 1;
                    }
                    // Record change for undo/redo
                    if (erasedInkAnnotations.Count > 0)
                    {
                        // All strokes changed in one gesture become a single InkErasedCommand,
                        // holding before and after points for undo and redo.
                        CheckChangeTrackerReady();
                        IChangeCommand change = new InkErasedCommand(erasedInkAnnotations, backUpPointCollection, currentPointCollection, AddEraseredInkAnnotion, RemoveErasedInkAnnotation);
                        changeTracker?.RegisterChange(change);
                    }
                    // Backups are cleared after every release, so the next press starts from a
                    // fresh snapshot.
                    BackUpAnnotations?.Clear();
                }
            }
        }

        #endregion
    }
}
