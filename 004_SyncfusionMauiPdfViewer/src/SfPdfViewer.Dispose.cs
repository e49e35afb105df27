/*
 * Tears down the PDF viewer's UI by detaching event handlers, disposing toolbar, list, palette,
 * overlay and dialog views, emptying container grids and dropping field references. Throughout, a
 * view is disposed while its field still points to it, and only then is the field set to null.
 * CleanupToolbars keeps that order by disposing mobile and desktop toolbars first, then emptying
 * the grids, then nulling the mobile fields. The desktop fields are nulled separately in
 * CleanupDesktopComponents, and the remaining grids and the viewer's own children in
 * CleanupChildrenAndVariables. Most steps use null checks or ?., so a view that was never created
 * is skipped.
 */
using System;
using Syncfusion.Maui.Buttons.Internals;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer
    {
        #region Private Methods

        /// <summary>
        /// Disposes of resources used by the SfPdfViewer control.
        /// </summary>
        private void CleanupScrollView()
        {
            if (ScrollView != null)
            {
                // Removing a delegate that was never added does nothing in C#, so these lines do
                // not need to know which handlers were actually subscribed.
                ScrollView.Loaded -= OnScrollViewLoaded;
                ScrollView.SizeChanged -= OnScrollViewSizeChanged;
                // The Tapped handler is on the presented content rather than on the scroll view
                // itself, so it needs its own null check when there is no content.
                if (ScrollView.PresentedContent != null)
                {
                    ScrollView.PresentedContent.Tapped -= OnScrollViewTapped;
                }
                ScrollView.ZoomChangingCompleted -= OnZoomChangingCompleted;
                ScrollView.PropertyChanged -= OnScrollViewPropertyChanged;
                // The pan/zoom listener is a field of the scroll view and may be null; its OnTouch
                // subscription is removed only when the listener exists.
                if (ScrollView.m_panZoomListener != null)
                    ScrollView.m_panZoomListener.OnTouch -= M_panZoomListener_OnTouch;
                // Handlers are detached before Unload and Dispose, so the scroll view no longer
                // calls back into the viewer while it is being torn down.
                ScrollView?.Unload();
                ScrollView?.Dispose();
            }
        }

        /// <summary>
        /// Cleans up mobile-specific components.
        /// </summary>
        private void CleanupMobileSpecificComponents()
        {
        }

        /// <summary>
        /// Cleans up toolbar components.
        /// </summary>
        private void CleanupToolbars()
        {
            // The views must be disposed while their fields still hold them;
            // ResetMobileToolbarVariables nulls those fields afterwards, and running it first
            // would turn every DisposeItem call into a skipped ?. call.
            DisposeMobileToolbars();
            DisposeDesktopToolbars();
            // The grid containers are emptied only after the toolbars inside them have been
            // disposed.
            CleanupToolbarGrids();
            ResetMobileToolbarVariables();
            // Each entry gets its scrollable toolbar's handlers disconnected and is then replaced
            // by null, so the list keeps its Count: for example, three toolbars become a list of
            // three null entries.
            if (this.Toolbars != null)
            {
                for (int i = 0; i < this.Toolbars.Count; i++)
                {
                    Toolbar toolbar = this.Toolbars[i];
                    if (toolbar != null)
                    {
                        SfToolbar sfToolbar = toolbar.ScrollableToolbar;
                        if (sfToolbar != null)
                            sfToolbar.DisconnectHandlers();
                    }
                    // The slot is nulled even when the entry was already null or had no scrollable
                    // toolbar.
                    this.Toolbars[i] = null;
                }
            }
        }

        /// <summary>
        /// Helper to dispose of mobile-specific toolbars.
        /// </summary>
        private void DisposeMobileToolbars()
        {
            // Each view is disposed only if it exists, so a missing view (for example, one that
            // belongs only to the other platform's layout) is a no-op. The references stay set
            // until ResetMobileToolbarVariables.
            TopToolbarMobile?.DisposeItem();
            BottomToolbarViewMobile?.DisposeItem();
            HighlightEditToolbarViewMobile?.DisposeItem();
            UnderlineEditToolbarViewMobile?.DisposeItem();
            StrikeOutEditToolbarViewMobile?.DisposeItem();
            SquigglyEditToolbarViewMobile?.DisposeItem();
            ShapeAnnotationsToolbarViewMobile?.DisposeItem();
            StickyNoteIconsViewMobile?.DisposeItem();
            RedactionIconsViewMobile?.DisposeItem();
            TextMarkupToolbarViewMobile?.DisposeItem();
            LineEditToolbarViewMobile?.DisposeItem();
            ArrowEditToolbarViewMobile?.DisposeItem();
            RectangleEditToolbarViewMobile?.DisposeItem();
            CircleEditToolbarViewMobile?.DisposeItem();
            PolygonEditToolbarViewMobile?.DisposeItem();
            PolylineEditToolbarViewMobile?.DisposeItem();
            FreeTextEditToolbarViewMobile?.DisposeItem();
            InkEditToolbarViewMobile?.DisposeItem();
            EraserEditToolbarViewMobile?.DisposeItem();
            StickyNoteEditToolbarViewMobile?.DisposeItem();
            StampViewDialogMobile?.DisposeItem();
            StampEditToolbarViewMobile?.DisposeItem();

            // This helper also detaches, disposes and nulls RedactionDialogMobile.
            DisposeRedactionMobileLayout();
            RedactionDialogMobile?.Dispose();
        }

        /// <summary>
        /// Helper to dispose of desktop-specific toolbars.
        /// </summary>
        private void DisposeDesktopToolbars()
        {
            // Same null-tolerant pattern as on mobile. These fields are cleared later by
            // CleanupDesktopComponents, not here.
            TopToolbarDesktop?.DisposeItem();
            AnnotationsToolbarViewDesktop?.DisposeItem();
            RedactionToolbarViewDesktop?.DisposeItem();
            ShapeAnnotationsToolbarViewDesktop?.DisposeItem();
            FreeTextSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            InkSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            EraserSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            LineSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            ArrowSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            RectangleSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            CircleSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            PolygonSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            PolylineSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            HighlightAnnotationToolbarViewDesktop?.DisposeItem();
            StrikeOutAnnotationToolbarViewDesktop?.DisposeItem();
            UnderlineAnnotationToolbarViewDesktop?.DisposeItem();
            SquigglyAnnotationToolbarViewDesktop?.DisposeItem();
            StickyNoteSecondaryAnnotationToolbarViewDesktop?.DisposeItem();
            StampAnnotationToolbarViewDesktop?.DisposeItem();
            TextMarkupToolbarViewDesktop?.DisposeItem();
        }

        /// <summary>
        /// Helper to dispose of redaction mobile layout.
        /// </summary>
        private void DisposeRedactionMobileLayout()
        {
            // The layout is removed from whichever Layout parent holds it, and then from
            // ToolbarGridView if it is still listed there, so it ends up detached from either
            // container.
            if (RedactionDialogMobileLayout != null)
            {
                if (RedactionDialogMobileLayout.Parent is Microsoft.Maui.Controls.Layout parentLayout)
                {
                    parentLayout.Children.Remove(RedactionDialogMobileLayout);
                }

                if (ToolbarGridView != null && ToolbarGridView.Children.Contains(RedactionDialogMobileLayout))
                {
                    ToolbarGridView.Children.Remove(RedactionDialogMobileLayout);
                }

                // Clearing Content lets go of the dialog view hosted in the layout. The layout
                // field itself is nulled later in ResetMobileToolbarVariables.
                RedactionDialogMobileLayout.Content = null;
            }

            if (RedactionDialogMobile != null)
            {
                // Events are detached before Dispose so no close or create request reaches the
                // viewer during disposal. Nulling the field afterwards makes a repeated call skip
                // this block.
                RedactionDialogMobile.CloseRequested -= RedactionDialogMobile_CloseRequested;
                RedactionDialogMobile.CreateRequested -= RedactionDialogMobile_CreateRequested;
                RedactionDialogMobile.Dispose();
                RedactionDialogMobile = null;
            }
        }

        /// <summary>
        /// Helper to cleanup toolbar grids.
        /// </summary>
        private void CleanupToolbarGrids()
        {
            // The top grid is removed and its handlers are disconnected only when ToolbarGridView
            // actually contains it; the emptying below runs for any existing grid either way.
            if (TopToolbarGridViewMobile != null && ToolbarGridView != null && ToolbarGridView.Contains(TopToolbarGridViewMobile))
            {
                ToolbarGridView.Remove(TopToolbarGridViewMobile);
                TopToolbarGridViewMobile.DisconnectHandlers();
            }

            // The inner grids are emptied so the views they held no longer have them as parent.
            TopToolbarGridViewMobile?.Children.Clear();
            TopToolbarGridViewMobile?.Clear();
            ScrollViewGridMobile?.Children?.Clear();
            ScrollViewGridMobile?.Clear();

            // Same conditional removal as for the top grid, applied to the bottom grid.
            if (BottomToolbarGridViewMobile != null && ToolbarGridView != null && ToolbarGridView.Contains(BottomToolbarGridViewMobile))
            {
                ToolbarGridView.Remove(BottomToolbarGridViewMobile);
                BottomToolbarGridViewMobile.DisconnectHandlers();
            }

            BottomToolbarGridViewMobile?.Children.Clear();
            BottomToolbarGridViewMobile?.Clear();
            ScrollableIndicatorEnd?.Children.Clear();
            ScrollableIndicatorEnd?.Clear();
            ScrollableIndicatorStart?.Children.Clear();
            ScrollableIndicatorStart?.Clear();
            if (ToolbarGridView != null)
            {
                // Children are removed from the last index down, so each RemoveAt leaves the lower
                // indices valid. With three children, indices 2, 1 and 0 are removed in that
                // order.
                for (int i = ToolbarGridView.Children.Count - 1; i >= 0; i--)
                {
                    ToolbarGridView.Children.RemoveAt(i);
                }
                ToolbarGridView.Children.Clear();
                ToolbarGridView.Clear();
            }
        }

        /// <summary>
        /// Resets variables for mobile toolbar views.
        /// </summary> 
        private void ResetMobileToolbarVariables()
        {
            // Only references are dropped here, because disposal already ran in
            // DisposeMobileToolbars. TopToolbarMobile and BottomToolbarViewMobile are nulled
            // later, in CleanupChildrenAndVariables.
            HighlightEditToolbarViewMobile = null;
            UnderlineEditToolbarViewMobile = null;
            StrikeOutEditToolbarViewMobile = null;
            SquigglyEditToolbarViewMobile = null;
            ShapeAnnotationsToolbarViewMobile = null;
            StickyNoteIconsViewMobile = null;
            RedactionIconsViewMobile = null;
            RedactionDialogMobile = null;
            TextMarkupToolbarViewMobile = null;
            LineEditToolbarViewMobile = null;
            ArrowEditToolbarViewMobile = null;
            RectangleEditToolbarViewMobile = null;
            CircleEditToolbarViewMobile = null;
            PolygonEditToolbarViewMobile = null;
            PolylineEditToolbarViewMobile = null;
            FreeTextEditToolbarViewMobile = null;
            InkEditToolbarViewMobile = null;
            EraserEditToolbarViewMobile = null;
            StickyNoteEditToolbarViewMobile = null;
            StampEditToolbarViewMobile = null;
            StampViewDialogMobile = null;
            RedactionDialogMobileLayout = null;
            RedactionDialogMobile = null;
            RedactionIconsViewMobile = null;
        }

        /// <summary>
        /// Cleans up ListView components.
        /// </summary>
        private void CleanupListViews()
        {
            // Each list view and palette is disposed and its field nulled in the same step, so a
            // second call finds nulls and skips DisposeItem.
            DisposeAndNullifyColorPalettes();
            ShapeAnnotationListView?.DisposeItem();
            ShapeAnnotationListView = null;
            FontSizeListView?.DisposeItem();
            FontSizeListView = null;
            PageSizeListView?.DisposeItem();
            PageSizeListView = null;
            TextMarkupAnnotationListView?.DisposeItem();
            TextMarkupAnnotationListView = null;
            ViewModeOptionsDesktop?.DisposeItem();
            ViewModeOptionsDesktop = null;
            StickyNoteIconListView?.DisposeItem();
            StickyNoteIconListView = null;
        }

        /// <summary>
        /// Helper to dispose of color palettes.
        /// </summary>
        private void DisposeAndNullifyColorPalettes()
        {
            // Same dispose-then-null pattern for the palettes.
            ColorPalette?.DisposeItem();
            ColorPalette = null;
            StrokeAndFillColorPalette?.DisposeItem();
            StrokeAndFillColorPalette = null;
            ThicknessPalette?.DisposeItem();
            ThicknessPalette = null;
            OpacityPalette?.DisposeItem();
            OpacityPalette = null;
            FreeTextColorPalette?.DisposeItem();
            FreeTextColorPalette = null;
        }

        /// <summary>
        /// Clean up signature overlay components.
        /// </summary>
        private void CleanupSignatureOverlay()
        {
            // Teardown order is: detach events, clear the handler, dispose, remove from the
            // viewer's Children, null the field. The null check therefore lets the block run only
            // once per overlay.
            if (signatureViewOverlay != null)
            {
                // Detach events before disposing
                signatureViewOverlay.CloseRequested -= SignatureViewOverlay_CloseRequested;
                signatureViewOverlay.SignatureCreated -= SignatureViewOverlay_SignatureCreated;
                signatureViewOverlay.IntegratedSignatureViewAppearning -= SignatureViewOverlay_SignatureDialogModalViewAppearning;

                // Clear handler to break MAUI visual tree reference
                signatureViewOverlay.Handler = null;
                // Disposal happens after the handler is cleared, so the overlay is already cut off
                // from its platform view when it is disposed.
                signatureViewOverlay.DisposeItem();

                // Remove from PdfViewer children
                this.Children.Remove(signatureViewOverlay);

                signatureViewOverlay = null;
            }
        }

        /// <summary>
        /// Clean up stamp and outline components.
        /// </summary>
        private void CleanupStampAndOutlineComponents()
        {
            // Same dispose-then-null pattern for the stamp lists, context menu and outline view.
            StandardStampListView?.DisposeItem();
            StandardStampListView = null;
            CustomStampListView?.DisposeItem();
            CustomStampListView = null;
            StampContextMenu?.DisposeItem();
            StampContextMenu = null;
            OutlineView?.DisposeItem();
            OutlineView = null;
        }

        /// <summary>
        /// Clean up desktop-specific components.
        /// </summary>
        private void CleanupDesktopComponents()
        {
            // Only references are cleared here. DisposeDesktopToolbars must run before this, or
            // its ?. calls would find nulls and dispose nothing.
            PrimaryToolbarGridViewDesktop = null;
            TopToolbarDesktop = null;
            SecondaryToolbarGridViewDesktop = null;
            AnnotationsToolbarViewDesktop = null;
            RedactionToolbarViewDesktop = null;
            RedactionDialog = null;
            ScrollViewGridDesktop = null;
            MoreOptionToolbarLayoutViewDesktop = null;
            ShapeAnnotationsToolbarViewDesktop = null;
            FreeTextSecondaryAnnotationToolbarViewDesktop = null;
            InkSecondaryAnnotationToolbarViewDesktop = null;
            EraserSecondaryAnnotationToolbarViewDesktop = null;
            LineSecondaryAnnotationToolbarViewDesktop = null;
            ArrowSecondaryAnnotationToolbarViewDesktop = null;
            RectangleSecondaryAnnotationToolbarViewDesktop = null;
            CircleSecondaryAnnotationToolbarViewDesktop = null;
            PolygonSecondaryAnnotationToolbarViewDesktop = null;
            PolylineSecondaryAnnotationToolbarViewDesktop = null;
            HighlightAnnotationToolbarViewDesktop = null;
            StrikeOutAnnotationToolbarViewDesktop = null;
            UnderlineAnnotationToolbarViewDesktop = null;
            SquigglyAnnotationToolbarViewDesktop = null;
            StickyNoteSecondaryAnnotationToolbarViewDesktop = null;
            StampAnnotationToolbarViewDesktop = null;
            TextMarkupToolbarViewDesktop = null;
        }

        /// <summary>
        /// Clean up children collection and reset variables.
        /// </summary>
        private void CleanupChildrenAndVariables()
        {
            // These grids and mobile toolbars were emptied or disposed in CleanupToolbarGrids and
            // DisposeMobileToolbars; this step only drops the references.
            ScrollViewGridMobile = null;
            BottomToolbarGridViewMobile = null;
            TopToolbarGridViewMobile = null;
            ScrollableIndicatorEnd = null;
            ScrollableIndicatorStart = null;
            TopToolbarMobile = null;
            BottomToolbarViewMobile = null;
            ToolbarGridView = null;
            m_documentManager = null;
            // As with ToolbarGridView, the viewer's own children are removed from the highest
            // index down so each index stays valid before the final Clear calls.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                this.Children.RemoveAt(i);
            }
            this.Children.Clear();
            this.Clear();
        }
        #endregion
    }
}
