/*
 * Records annotation additions, removals and edits as commands in a change tracker that is created
 * on first use. It also keeps the undo/redo commands and the desktop undo/redo buttons in step
 * with that tracker. Most handlers register the change, set modificationMade and refresh the
 * undo/redo buttons, and raise the public annotation event only when no undo or redo is being
 * replayed. The same partial class restores toolbar and pan state when an annotation is
 * deselected. It also handles redaction: annotations and form widgets under redaction marks are
 * removed, and once redaction is applied the document is reloaded and the undo/redo history is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Syncfusion;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.PdfToImageConverter;
using Syncfusion.Maui.Sliders;
using Syncfusion.Maui.TabView;
using Syncfusion.Maui.Themes;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Microsoft.Maui.Dispatching;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The <see cref="SfPdfViewer"/> is used to display and interact with the PDF document.This control is helps to view and perform various operations on Pdf documents.
    /// </summary>
    /// <example>
    /// The below example illustrates how to initialize the <see cref="SfPdfViewer"/>.
    /// <code>
    /// <![CDATA[
    /// public class MainPage : ContentPage
    /// {
    ///     public MainPage()
    ///     {
    ///         SfPdfViewer pdfViewer = new SfPdfViewer();
    ///         Content = pdfViewer;
    ///     }
    /// }
    /// ]]>
    /// </code>
    /// </example>
    public partial class SfPdfViewer : SfView, ITouchListener, IThemeElement
    {
        #region Methods

        /// <summary>
        /// Shows the desktop secondary toolbar that matches the current AnnotationMode. Each branch
        /// is tested on its own, but AnnotationMode holds one value, so at most one toolbar is
        /// rendered. Modes with no branch here, such as None, FreeText, StickyNote or InkEraser,
        /// render nothing. The toolbar fields are null-forgiven, so the matching toolbar must
        /// already exist before this runs.
        /// </summary>
        private void RenderCurrentAnnotationToolbar()
        {
            // StrikeOut Annotation toolbar.
            if (AnnotationMode == AnnotationMode.StrikeOut)
                RenderToolbarView(StrikeOutAnnotationToolbarViewDesktop!, true);
            // Highlight Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Highlight)
                RenderToolbarView(HighlightAnnotationToolbarViewDesktop!, true);
            // Underline Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Underline)
                RenderToolbarView(UnderlineAnnotationToolbarViewDesktop!, true);
            // Squiggly Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Squiggly)
                RenderToolbarView(SquigglyAnnotationToolbarViewDesktop!, true);
            // Ink Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Ink)
                RenderToolbarView(InkSecondaryAnnotationToolbarViewDesktop!, true);
            // Circle Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Circle)
                RenderToolbarView(CircleSecondaryAnnotationToolbarViewDesktop!, true);
            // Arrow Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Arrow)
                RenderToolbarView(ArrowSecondaryAnnotationToolbarViewDesktop!, true);
            // Line Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Line)
                RenderToolbarView(LineSecondaryAnnotationToolbarViewDesktop!, true);
            // Rectangle Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Square)
                RenderToolbarView(RectangleSecondaryAnnotationToolbarViewDesktop!, true);
            // Polygon Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Polygon)
                RenderToolbarView(PolygonSecondaryAnnotationToolbarViewDesktop!, true);
            // Polyline Annotation toolbar.
            if (AnnotationMode == AnnotationMode.Polyline)
                RenderToolbarView(PolylineSecondaryAnnotationToolbarViewDesktop!, true);
        }
        /// <summary>
        /// Creates the tracker lazily. Callers run this before RegisterChange or ClearStacks so
        /// that the null-conditional calls after it actually reach a tracker.
        /// </summary>
        internal void CheckChangeTrackerReady()
        {
            // The null check ensures the PropertyChanged handler is attached once per tracker
            // instance, so CanExecute notifications are not doubled.
            if (changeTracker == null)
            {
                changeTracker = new ChangeTracker();
                changeTracker.PropertyChanged += ChangeTracker_PropertyChanged;
            }
        }

        /// <summary>
        /// Sets panning on each page of the single-page layout: enable gives PanMode.Both and
        /// disable gives PanMode.None. Pages without a pan-zoom listener are skipped.
        /// </summary>
        private void DisableOrEnableSinglePagePanMode(bool enable)
        {
            // When SinglePageViewContainer is null, the bound becomes a null int?, the lifted
            // comparison is false, and the loop does not run.
            for (var i = 0; i < this.SinglePageViewContainer?.Pages.Length; i++)
            {
                var singlePageView = this.SinglePageViewContainer.Pages[i];
                if (singlePageView is not null && singlePageView.m_panZoomListener is not null)
                    singlePageView.m_panZoomListener.PanMode = enable ? PanMode.Both : PanMode.None;
            }
        }

        /// <summary>
        /// Locks or unlocks scrolling. In continuous layout it sets only the shared ScrollView. In
        /// any other layout, or when ScrollView is null, it sets each single page's own
        /// Orientation.
        /// </summary>
        private void DisableOrEnableScrollOrientation(bool enable)
        {
            if (PageLayoutMode == PageLayoutMode.Continuous && ScrollView is not null)
                ScrollView.Orientation = enable ? ScrollOrientation.Both : ScrollOrientation.Neither;
            else
            {
                for (var i = 0; i < this.SinglePageViewContainer?.Pages.Length; i++)
                {
                    var singlePageView = this.SinglePageViewContainer.Pages[i];
                    // A page is changed only if it has a pan-zoom listener, even though
                    // Orientation is set on the page itself rather than on the listener.
                    if (singlePageView is not null && singlePageView.m_panZoomListener is not null)
                        singlePageView.Orientation = enable ? ScrollOrientation.Both : ScrollOrientation.Neither;
                }
            }
        }

        /// <summary>
        /// Turns tracker CanUndo and CanRedo changes into ChangeCanExecute calls, so controls bound
        /// to UndoCommand or RedoCommand re-query whether they can run. Only commands that are
        /// Command instances are notified. Other properties pass through without effect.
        /// </summary>
        private void ChangeTracker_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var changeTracker = sender as ChangeTracker;
            // The update goes through DispatcherUtils with this view, so the command notification
            // is raised through the view's dispatcher rather than directly on whatever thread the
            // tracker used.
            DispatcherUtils.Dispatch(this, () =>
            {
                if (e.PropertyName == nameof(ChangeTracker.CanUndo) && UndoCommand as Command is { } undoCommand)
                {
                    undoCommand.ChangeCanExecute();
                }
                else if (e.PropertyName == nameof(ChangeTracker.CanRedo) && RedoCommand as Command is { } redoCommand)
                {
                    redoCommand.ChangeCanExecute();
                }
            });
        }

        /// <summary>
        /// Despite its name, this returns true when an edit should be recorded. It returns false
        /// only for an InkAnnotation whose PointsCollection changes while AnnotationMode is
        /// InkEraser. For example, erasing part of a stroke gives false, while recolouring the same
        /// ink gives true. A null annotation, null args or a non-ink annotation all give true.
        /// </summary>
        private bool isErasedInkAnnotation(Annotation annotation, AnnotationPropertyChangedEventArgs e)
        {
            if (annotation is not null && e is not null && annotation is InkAnnotation inkAnnotation)
            {
                if (AnnotationMode == AnnotationMode.InkEraser && e.PropertyName == "PointsCollection")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Records an edit as an AnnotationEditCommand holding the property name and its old and
        /// new values, so the tracker can restore either side.
        /// </summary>
        private void OnAnnotationEdited(Annotation annotation, AnnotationPropertyChangedEventArgs e)
        {
            // Eraser-driven point changes fail this check. They are neither registered nor raised
            // as AnnotationEdited, but they still reach the modification flag and button refresh
            // below.
            if (annotation is not null && e is not null && isErasedInkAnnotation(annotation, e))
            {
                CheckChangeTrackerReady();
                var annotationEditCommand = new AnnotationEditCommand(annotation, e.PropertyName, e.OldValue, e.NewValue);
                changeTracker?.RegisterChange(annotationEditCommand);
                AnnotationEventArgs args = new AnnotationEventArgs(annotation);
                // While the tracker is replaying an undo or redo, the edit is still registered,
                // but AnnotationEdited is held back so the replay does not look like a new user
                // edit.
                if (changeTracker == null || !changeTracker.UndoRedoOperationInProgress)
                    AnnotationEdited?.Invoke(this, args);
            }
            modificationMade = true;
            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Sets the desktop undo and redo buttons from the stack counts: a button is enabled only
        /// when its stack has at least one entry. With no tracker yet, both buttons are disabled. A
        /// toolbar or view that has not been created is skipped.
        /// </summary>
        private void UpdateUndoRedoToolbarVisibility()
        {
            if (TopToolbarDesktop?.UndoView?.View != null)
            {
                if (changeTracker != null && changeTracker.UndoStack.Count > 0)
                {
                    TopToolbarDesktop.UndoView.View.IsEnabled = true;
                }
                else
                {
                    TopToolbarDesktop.UndoView.View.IsEnabled = false;
                }
            }
            if (TopToolbarDesktop?.RedoView?.View != null)
            {
                if (changeTracker != null && changeTracker.RedoStack.Count > 0)
                {
                    TopToolbarDesktop.RedoView.View.IsEnabled = true;
                }
                else
                {
                    TopToolbarDesktop.RedoView.View.IsEnabled = false;
                }
            }
        }

        // it is meant to be used from the viewer. internal and not to be trimmed
        [RequiresUnreferencedCode("The Undo method is not trim compatible")]
        internal void Undo()
        {
            // Does nothing on the tracker when none exists yet, but still closes dialogs and
            // updates the buttons.
            changeTracker?.Undo();
            CloseAllDialogs();
            if (TopToolbarDesktop?.UndoView?.View != null)
            {
                // The undo button stays enabled only while entries remain. For example, with two
                // undo entries, one Undo leaves one entry and the button stays enabled.
                if (changeTracker != null && changeTracker.UndoStack.Count > 0)
                {
                    TopToolbarDesktop.UndoView.View.IsEnabled = true;
                }
                else
                {
                    TopToolbarDesktop.UndoView.View.IsEnabled = false;
                }
            }
            if (TopToolbarDesktop?.RedoView?.View != null)
            {
                // The redo button is enabled here without checking the redo stack's count.
                TopToolbarDesktop.RedoView.View.IsEnabled = true;
            }
        }

        // it is meant to be used from the viewer. internal and not to be trimmed
        [RequiresUnreferencedCode("The Redo method is not trim compatible")]
        internal void Redo()
        {
            // Mirrors Undo, except that only the redo button is updated. The undo button's enabled
            // state is left as it was.
            changeTracker?.Redo();
            CloseAllDialogs();
            if (TopToolbarDesktop?.RedoView?.View != null)
            {
                if (changeTracker != null && changeTracker.RedoStack.Count > 0)
                {
                    TopToolbarDesktop.RedoView.View.IsEnabled = true;
                }
                else
                {
                    TopToolbarDesktop.RedoView.View.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Reverses the UI changes made for a selection. It turns double-tap zoom and single-page
        /// panning back on, clears SelectedAnnotation, deselects the annotation in a visible
        /// comments panel, closes the sticky note dialog, re-enables the desktop edit toolbars, and
        /// hides the colour separator and delete button.
        /// </summary>
        private void AnnotationsLoader_AnnotationDeselected(object? sender, AnnotationEventArgs e)
        {
            // The flag is written only when it is currently off, so an already enabled listener is
            // left untouched.
            if (ScrollView is not null && ScrollView.m_panZoomListener is not null && !ScrollView.m_panZoomListener.AllowDoubleTapZoom)
                ScrollView.m_panZoomListener.AllowDoubleTapZoom = true;
            DisableOrEnableSinglePagePanMode(true);
            SelectedAnnotation = null;
            if (IsCommentsPanelVisible && CommentsPanel is not null && e.Annotation is not null)
            {
                CommentsPanel.DeselectAnnotation(e.Annotation);
            }
            CloseDialog(StickyNoteDialog, false);
            EnableAnnotationsEditToolbarDesktopItems();
            // The signature button's background is reset only while the button is enabled. A
            // disabled button keeps its current background.
            if (AnnotationsToolbarViewDesktop != null && AnnotationsToolbarViewDesktop.SignatureButton != null && AnnotationsToolbarViewDesktop.SignatureButton.IsEnabled)
            {
                AnnotationsToolbarViewDesktop.SignatureButton.Background = Colors.Transparent;
            }
            if (AnnotationsToolbarViewDesktop != null)
            {
                // The separator is found by its Name among the SfToolbarItem entries. If the
                // toolbar, its items or a matching item is missing, the null-conditional chain
                // yields null and the step is skipped.
                var colorPickerSeparator = AnnotationsToolbarViewDesktop.ScrollableToolbar?.Items?.OfType<SfToolbarItem>().FirstOrDefault(item => item.Name == "ColorPickerSeparator")?.View;
                if (colorPickerSeparator != null)
                {
                    colorPickerSeparator.IsVisible = false;
                    colorPickerSeparator.IsEnabled = true;
                }
                if (AnnotationsToolbarViewDesktop != null)
                {
                    if (AnnotationsToolbarViewDesktop.DeleteButton != null)
                    {
                        AnnotationsToolbarViewDesktop.DeleteButton.IsVisible = false;
                    }
                }
            }
            // As with edits, AnnotationDeselected is not raised while an undo or redo is in
            // progress.
            if (changeTracker == null || !changeTracker.UndoRedoOperationInProgress)
                AnnotationDeselected?.Invoke(this, e);
        }

        /// <summary>
        /// Enables every item in the main desktop annotations toolbar and in each secondary toolbar
        /// listed here. Null toolbars, item collections, items or views are skipped. Toolbars not
        /// listed, such as the text markup ones, keep their current state.
        /// </summary>
        internal void EnableAnnotationsEditToolbarDesktopItems()
        {
            if (AnnotationsToolbarViewDesktop != null && AnnotationsToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < AnnotationsToolbarViewDesktop.Items.Count; i++)
                {
                    var item = AnnotationsToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }

            if (InkSecondaryAnnotationToolbarViewDesktop != null && InkSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < InkSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = InkSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }

            if (FreeTextSecondaryAnnotationToolbarViewDesktop != null && FreeTextSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < FreeTextSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = FreeTextSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }

            if (CircleSecondaryAnnotationToolbarViewDesktop != null && CircleSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < CircleSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = CircleSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (RectangleSecondaryAnnotationToolbarViewDesktop != null && RectangleSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < RectangleSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = RectangleSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (LineSecondaryAnnotationToolbarViewDesktop != null && LineSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < LineSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = LineSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (ArrowSecondaryAnnotationToolbarViewDesktop != null && ArrowSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < ArrowSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = ArrowSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (PolygonSecondaryAnnotationToolbarViewDesktop != null && PolygonSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < PolygonSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = PolygonSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (StickyNoteSecondaryAnnotationToolbarViewDesktop != null && StickyNoteSecondaryAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < StickyNoteSecondaryAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = StickyNoteSecondaryAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
            if (StampAnnotationToolbarViewDesktop != null && StampAnnotationToolbarViewDesktop.Items != null)
            {
                for (int i = 0; i < StampAnnotationToolbarViewDesktop.Items.Count; i++)
                {
                    var item = StampAnnotationToolbarViewDesktop.Items[i];
                    if (item != null && item.View != null)
                        item.View.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Handles an annotation's removal. It unlinks the annotation from any signature field,
        /// records an undoable command, raises AnnotationRemoved outside undo/redo replay, clears
        /// unconfirmed wet ink, and hides the mobile colour, slider and sticky-note icon toolbars.
        /// </summary>
        private void OnAnnotationRemoved(Annotation annotation)
        {
            // Finds the signature field whose current Signature is this annotation and clears it,
            // so the field no longer points at an annotation that has been removed.
            FormField? formField = FormFields.Where(field => field is SignatureFormField && (field as SignatureFormField)?.Signature == annotation).FirstOrDefault();
            if(formField is SignatureFormField signatureFormField)
                signatureFormField.Signature = null;
            CheckChangeTrackerReady();
            // The delegates are passed as (AddAnnotation, RemoveAnnotation), the reverse of the
            // order used in OnAnnotationAdded, so each command pairs a change with its inverse
            // operation.
            IChangeCommand annotationAddRemoveCommand = new AnnotationAddRemoveCommand(annotation, AddAnnotation, RemoveAnnotation);
            changeTracker?.RegisterChange(annotationAddRemoveCommand);
            if (changeTracker == null || !changeTracker.UndoRedoOperationInProgress)
                AnnotationRemoved?.Invoke(this, new AnnotationEventArgs(annotation));
            modificationMade = true;
            UpdateUndoRedoButtons();
            // Wet ink that the loader still holds as unconfirmed is taken out of UnconfirmedInks.
            // The ink canvas is reset on every continuous page view with the same page number, and
            // the single-page container clears its own unconfirmed ink, so neither layout keeps
            // the removed strokes on screen.
            if (annotation is InkAnnotation inkAnnotation && inkAnnotation.State == InkState.Wet &&
                 annotationsLoader != null && annotationsLoader.UnconfirmedInks != null &&
                annotationsLoader.UnconfirmedInks.Contains(inkAnnotation))
            {
                annotationsLoader.UnconfirmedInks.Remove(inkAnnotation);
                // When DocumentView is null, the lifted comparison is false and no page view is
                // visited.
                for (int i = 0; i < DocumentView?.Children.Count; i++)
                {
                    if (DocumentView.Children[i] is PdfPageView pageView && pageView.PageNumber == inkAnnotation.PageNumber)
                    {
                        pageView.ResetInkCanvas();
                    }
                }
                if (this.SinglePageViewContainer != null && this.SinglePageViewContainer.Pages != null)
                {
                    this.SinglePageViewContainer.ClearUnconfirmedInkAnnotation();
                }
            }
            // These mobile toolbars are hidden after every removal, together with their stroke,
            // fill, thickness and opacity sub-toolbar flags, whichever annotation type was
            // removed.
            if (ColorToolbarViewMobile?.FixedToolbarView != null)
            {
                ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
            }
            if (SliderToolbarViewMobile?.FixedToolbarView != null)
            {
                SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
            }
            if (StickyNoteIconsViewMobile?.ScrollableToolbar != null)
            {
                StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
            }
        }

        /// <summary>
        /// Raises FreeTextModalViewAppearing with the given args. When there are no subscribers,
        /// nothing happens. The other modal appearing and disappearing helpers below follow the
        /// same pattern for their own events.
        /// </summary>
        internal void OnFreeTextModalViewAppearing(AnnotationModalViewAppearingEventArgs e)
        {
            FreeTextModalViewAppearing?.Invoke(this, e) ;
        }

        internal void OnStickyNoteModalViewAppearing(AnnotationModalViewAppearingEventArgs e)
        {
            StickyNoteModalViewAppearing?.Invoke(this, e);
        }

        internal void OnSignatureModalViewAppearing(FormFieldModalViewAppearingEventArgs e)
        {
            SignatureModalViewAppearing?.Invoke(this, e);
        }

        internal void OnCustomStampModalViewAppearing(AnnotationModalViewAppearingEventArgs e)
        {
            CustomStampModalViewAppearing?.Invoke(this, e);
        }

        internal void OnFreeTextModalViewDisappearing(EventArgs e)
        {
            FreeTextModalViewDisappearing?.Invoke(this, e);
        }

        internal void OnStickyNoteModalViewDisappearing(EventArgs e)
        {
            StickyNoteModalViewDisappearing?.Invoke(this, e);
        }

        internal void OnSignatureModalViewDisappearing(EventArgs e)
        {
            SignatureModalViewDisappearing?.Invoke(this, e);
        }

        internal void OnCustomStampModalViewDisappearing(EventArgs e)
        {
            CustomStampModalViewDisappearing?.Invoke(this, e);
        }

        /// <summary>
        /// Handles an annotation's addition. Any signature field whose AssociatedSignature is this
        /// annotation gets it as its Signature. The add is registered with (RemoveAnnotation,
        /// AddAnnotation), and AnnotationAdded is raised unless an undo or redo is being replayed.
        /// </summary>
        private void OnAnnotationAdded(Annotation annotation)
        {
            FormField? formField = FormFields.Where(field => field is SignatureFormField && (field as SignatureFormField)?.AssociatedSignature == annotation).FirstOrDefault();
            if (formField is SignatureFormField signatureFormField)
                signatureFormField.Signature = annotation;
            CheckChangeTrackerReady();
            IChangeCommand annotationAddRemoveCommand = new AnnotationAddRemoveCommand(annotation, RemoveAnnotation, AddAnnotation);
            changeTracker?.RegisterChange(annotationAddRemoveCommand);
            if (changeTracker == null || !changeTracker.UndoRedoOperationInProgress)
                AnnotationAdded?.Invoke(this, new AnnotationEventArgs(annotation));
            modificationMade = true;
            UpdateUndoRedoButtons();
            // Placing a sticky note in StickyNote mode, or a free text in FreeText mode, switches
            // AnnotationMode to None. For example, after one sticky note is placed, the mode is
            // None and the check below can hide the previous toolbar.
            if (annotation is StickyNoteAnnotation && AnnotationMode == AnnotationMode.StickyNote)
                AnnotationMode = AnnotationMode.None;
            else if(annotation is FreeTextAnnotation && AnnotationMode == AnnotationMode.FreeText)
            {
                AnnotationMode = AnnotationMode.None;
            }
            // The previous toolbar is hidden only when the mode is None after the step above. An
            // add in any other active mode leaves it visible.
            if (previousToolbar != null && AnnotationMode == AnnotationMode.None)
                previousToolbar.IsVisible = false;
        }

        /// <summary>
        /// Handles additions reported by the annotations loader. The change is registered whenever
        /// the annotation is non-null. Unlike OnAnnotationAdded, this handler does not check
        /// UndoRedoOperationInProgress before raising AnnotationAdded.
        /// </summary>
        private void AnnotationsLoader_AnnotationAdded(object? sender, AnnotationEventArgs e)
        {
            CheckChangeTrackerReady();
            modificationMade = true;
            UpdateUndoRedoButtons();
            if (e.Annotation != null)
            {
                IChangeCommand annotationAddRemoveCommand = new AnnotationAddRemoveCommand(e.Annotation, RemoveAnnotation, AddAnnotation);
                changeTracker?.RegisterChange(annotationAddRemoveCommand);
            }
            // In Ink mode with AggregateInkStrokes on, an ink addition is registered but
            // AnnotationAdded is not raised from here.
            if (e.Annotation is InkAnnotation && AnnotationMode == AnnotationMode.Ink && this.AnnotationSettings.Ink.AggregateInkStrokes)
                return;
            AnnotationAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Runs after redactions are applied, and the whole sequence is dispatched to the view. In
        /// single layout the cached annotation views are cleared first. The redaction manager is
        /// then reset and the document reloaded. Finally the undo and redo stacks are emptied, so
        /// no change made before the redaction can be undone or redone afterwards, and both desktop
        /// buttons end up disabled.
        /// </summary>
        private void OnRedactionApplied(object? sender, RedactionAppliedEventArgs e)
        {
            DispatcherUtils.Dispatch(this, () =>
            {
                if (PageLayoutMode == PageLayoutMode.Single) SinglePageViewContainer?.ClearAnnotationViews();
                ResetRedactionManager();
                ReloadDocument();
                CheckChangeTrackerReady();
                changeTracker?.ClearStacks();
                modificationMade = true;
                UpdateUndoRedoButtons();
                UpdateUndoRedoToolbarVisibility();
            });
        }

        /// <summary>
        /// Returns at once when there is no redaction manager. Otherwise the reset is dispatched,
        /// so the marks, RedactionMode and the button states may change only after this method has
        /// returned.
        /// </summary>
        internal void ResetRedactionManager()
        {
            if (RedactionManager == null) return;
            DispatcherUtils.Dispatch(this, () =>
            {
                RemoveAllRedactionMarks();
                RedactionMode = RedactionMode.None;
                // The marks are first removed from the view by RemoveAllRedactionMarks. Only then
                // is the manager's RedactionMarks collection emptied.
                RedactionManager.RedactionMarks.Clear();
                CheckChangeTrackerReady();
                UpdateUndoRedoToolbarVisibility();
            });
        }

        /// <summary>
        /// Reloads the document in this order: the document manager first, then the page views of
        /// the active layout, then the viewport manager's page request followed by its page
        /// contents request.
        /// </summary>
        internal void ReloadDocument()
        {
            m_documentManager?.ReloadDocument();
            if (PageLayoutMode == PageLayoutMode.Continuous)
                DocumentView?.ReloadPages();
            else
                SinglePageViewContainer?.ReloadPages();
            m_viewportManager?.InvokePagesRequest();
            m_viewportManager?.InvokePageContentsRequest();
        }

        /// <summary>
        /// For each redaction mark, removes the annotations and form widgets on the mark's page
        /// whose bounds intersect the mark. Cancellation is checked before each mark and before
        /// each annotation, but not inside the form field loop.
        /// </summary>
        internal void RemoveAnnotationsWithinRedactionBounds(CancellationToken cancellationToken)
        {
            foreach (var mark in RedactionMarks)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Mark page numbers are 1-based, so a mark on page 1 reads Pages[0].
                var page = m_documentManager?.LoadedDocument?.Pages[mark.PageNumber - 1] as PdfLoadedPage;

                if (annotationsLoader?.Annotations?.Count > 0)
                {
                    // The list is walked from the end, so a removal only shifts entries already
                    // visited. For example, with five annotations, removing index 3 moves old
                    // index 4 down to 3, and the loop then goes on to index 2.
                    for (int i = annotationsLoader.Annotations.Count - 1; i >= 0; i--)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        var annot = annotationsLoader.Annotations[i];
                        if (annot.PageNumber == mark.PageNumber)
                        {
                            if (mark.Bounds.IntersectsWith(annot.BoundingBox))
                            {
                                // The annotation is removed through the no-notification path, and
                                // AnnotationRemoved is then raised directly, so listeners still
                                // learn of each redacted annotation.
                                RemoveAnnotationWithoutNotification(annot);
                                AnnotationRemoved?.Invoke(this, new AnnotationEventArgs(annot));
                            }
                        }
                    }
                }

                if (annotationsLoader?.FormFields?.Count > 0)
                {
                    for (int i = annotationsLoader.FormFields.Count - 1; i >= 0; i--)
                    {
                        var field = annotationsLoader.FormFields[i];
                        if (field.PageNumber == mark.PageNumber)
                        {
                            if (field.Widgets.Count > 0)
                            {

                                // Widgets are also walked backwards for the same index reason.
                                // When a field's last widget is removed, the field itself is
                                // dropped from FormFields. Its widget count is then zero, so the
                                // inner loop ends.
                                for (int j = field.Widgets.Count - 1; j >= 0; j--)
                                {
                                    Widget widget = field.Widgets[j];
                                    if (mark.Bounds.IntersectsWith(widget.Bounds))
                                    {
                                        RemoveFormWidgetWithoutNotification(widget);
                                        field.Widgets.Remove(widget);
                                        if (field.Widgets.Count == 0)
                                        {
                                            annotationsLoader.FormFields.Remove(field);
                                        }                                        
                                   }
                                }                              
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
