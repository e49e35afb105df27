using System;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Maui.Core.Hosting;
using Syncfusion.Maui.Themes;
using Syncfusion.Pdf;
using System.Threading.Tasks;
#if !NETSTANDARD2_0
using System.IO;
#endif

#if PDFiumSf
using Syncfusion.Maui.PdfViewer.Rendering;
using RenderingTask = Syncfusion.Maui.PdfViewer.Rendering.PdfRenderingTask<Microsoft.Maui.Graphics.PdfiumSf.PdfRenderer>;
#else
#if PdfToImageConverter
#else
using RenderingTask = Syncfusion.Maui.PdfViewer.Rendering.PdfRenderingTask<Microsoft.Maui.Graphics.PdfRenderer>;
#endif
#endif
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Sliders;
using System.Collections.Concurrent;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using Point = Microsoft.Maui.Graphics.Point;
using Size = Microsoft.Maui.Graphics.Size;
using Rect = Microsoft.Maui.Graphics.Rect;
using Syncfusion.Maui.Core.Annotations;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Animations;
using Syncfusion.Maui.SignaturePad;
using System.Linq;
using Microsoft.Maui.Graphics.Text;
#if NETSTANDARD2_0
using Path = Syncfusion.Drawing.GraphicsPath;
#endif
#if NETSTANDARD2_0 || NET462
using FontStyle = Syncfusion.Drawing.FontStyle;
#else
using Microsoft.Maui.Graphics.Platform;
#endif
#if ANDROID
using WebKit;
#endif
using Microsoft.Maui.Controls.Internals;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using Button = Microsoft.Maui.Controls.Button;
using Syncfusion.Maui.ListView;
using System.Net.Mail;
using ToastPosition = Syncfusion.Maui.Core.Internals.ToastPosition;
using Microsoft.Maui.Platform;
#if PdfToImageConverter 
using Syncfusion.Pdf.Graphics;
#endif


#if MACCATALYST && !NET9_0
using MacCatScene = Syncfusion.Maui.PdfViewer.Platforms.MacCatalyst.Scene;
#endif

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a control that enables scrolling and zooming of PDF documents.
    /// </summary>
    public partial class SfPdfViewer : SfView, IThemeElement, ITouchListener
    {
        #region ViewportManager
        void UnloadDocumentResources()
        {
            m_viewportManager?.Unload();
            annotationsLoader?.Unload();
            m_documentManager?.UnloadCurrentDocument();
            ResetRedactionManager();
        }

        void CheckViewportManagerReady()
        {
            if (m_viewportManager == null)
            {
                m_viewportManager = new ViewportManager();
                m_viewportManager.PropertyChanged += OnViewportPropertyChanged;
                m_viewportManager.ScrollChanged += M_viewportManager_ScrollChanged;
                ScrollView?.AssignViewportManager(m_viewportManager);
            }
        }

        private void M_viewportManager_ScrollChanged(object sender, EventArgs e)
        {
            bool isStickyNoteDialog = StickyNoteDialog != null && StickyNoteDialog.IsOpen;
            if (isStickyNoteDialog)
            {
                if(focusedStickyNote == null && StickyNoteDialog != null)
                    focusedStickyNote = StickyNoteDialog.StickyAnnotation;
            }
            if (focusedStickyNote != null && isStickyNoteDialog && ScrollView != null && DocumentView != null && m_viewportManager != null && m_documentManager != null)
            {
                Size contentSize = GetCurrentContentSize();
                Point annotationPoint = new Point(focusedStickyNote.Bounds.X, focusedStickyNote.Bounds.Y);
                if (FlowDirection == FlowDirection.RightToLeft && m_viewportManager != null)
                {
                    if (m_viewportManager.PagesBoundsInfo != null &&
                              m_viewportManager.PagesBoundsInfo.ContainsKey(PageNumber - 1) &&
                              m_documentManager != null)
                    {
                        double xPoint = annotationPoint.X;
                        var contentWidth = (float)(m_viewportManager.PagesBoundsInfo[PageNumber - 1].Width / m_documentManager.PageSizeMultiplier);
                        xPoint = contentWidth - xPoint;
                        xPoint = xPoint - focusedStickyNote.Bounds.Width;
                        annotationPoint = new Point(xPoint, annotationPoint.Y);
                    }
                }
                SfInteractiveScrollViewExt scrollView = null;
                if (ScrollView != null)
                    scrollView = ScrollView;
                if (PageLayoutMode == PageLayoutMode.Single && SinglePageViewContainer != null)
                {
                    scrollView = GetCurrentSinglePageView(PageNumber);
                }
                if (scrollView != null && m_viewportManager != null && m_documentManager != null)
                {
                    Point clientPoint = (Point)ConversionUtil.ConvertPagePointToClientPoint((Microsoft.Maui.Graphics.PointF)annotationPoint, focusedStickyNote.PageNumber, scrollView, DocumentView.Height, m_viewportManager,
                        (m_documentManager.PageSizeMultiplier));
                    
                    double dialogWidth = 254;
                    double dialogHeight = 180;
                    double pageSizeMultiplier = m_documentManager.PageSizeMultiplier;
                    double UnscaledX = focusedStickyNote.Bounds.X * pageSizeMultiplier;
                    double UnscaledY = focusedStickyNote.Bounds.Y * pageSizeMultiplier;
                    double UnscaledWidth = focusedStickyNote.Bounds.Width * pageSizeMultiplier;
                    double UnscaledHeight = focusedStickyNote.Bounds.Height * pageSizeMultiplier;
                    Rect unscaledStickyNoteBounds = new Rect(UnscaledX, UnscaledY, UnscaledWidth, UnscaledHeight);
                    double extraWidth = (unscaledStickyNoteBounds.Width * ZoomFactor - unscaledStickyNoteBounds.Width) / 2 - (AnnotationConstants.SelectionBorderMargin/2);
                    double extraHeight = (unscaledStickyNoteBounds.Height * ZoomFactor - unscaledStickyNoteBounds.Height) / 2 + (AnnotationConstants.SelectionBorderThickness);
                    double positionX = clientPoint.X + extraWidth;
                    double positionY = clientPoint.Y + unscaledStickyNoteBounds.Height + extraHeight;

                    if ((positionX < 0 || positionY < 0 || positionX > Width) || positionY > Height)
                    {
                        focusedStickyNote.Unfocus();
                        DeselectAnnotation(focusedStickyNote);
                        CloseDialog(StickyNoteDialog, false);
                    }
                    else
                    {
                        clientPoint = new Point(positionX, positionY);
                        AbsoluteLayout.SetLayoutBounds(StickyNoteDialog, new Rect(clientPoint, new Size(dialogWidth, dialogHeight)));
                    }
                }
            }
            else if (StickyNoteDialog != null && StickyNoteDialog.IsOpen)
            {
                CloseDialog(StickyNoteDialog, true);
            }
        }

        internal void CheckDocumentManagerReady()
        {
            if (m_documentManager == null)
            {
                m_documentManager = new PdfDocumentManager();
                m_documentManager.PropertyChanged += OnDocumentPropertyChanged;
                m_documentManager.DocumentLoadingCompleted += OnDocumentLoadingCompleted;
                m_documentManager.DocumentLoadingFailed += OnDocumentLoadingFailed;
                m_documentManager.PasswordRequested += OnPasswordRequested;
                m_documentManager.AnnotationsLoadingCompleted += OnAnnotationsLoadingCompleted;
                m_documentManager.PdfPageCacheMangerAssigned += M_documentManager_PdfPageCacheMangerAssigned;
            }
        }

        private void M_documentManager_PdfPageCacheMangerAssigned(object sender, string e)
        {
            if (DocumentView != null && m_documentManager != null)
            {
                DocumentView.AssignPdfPageCacheManager(m_documentManager.PdfPageCacheManager);
            }
        }

        internal void CheckRedactionManagerReady()
        {
            if (RedactionManager == null)
            {
                RedactionManager = new RedactionManager();
                RedactionManager.RedactionMarkAdded += OnRedactionMarkAdded;
                RedactionManager.RedactionMarkRemoved += OnRedactionMarkRemoved;
                RedactionManager.RedactionMarkSelected += OnRedactionMarkSelected;
                RedactionManager.RedactionMarkDeselected += OnRedactionMarkDeselected;
                RedactionManager.RedactionApplied += OnRedactionApplied;

                // Set initial settings
                if (RedactionSettings != null)
                    RedactionManager.RedactionSettings = RedactionSettings;
            }

            if (RedactionManager != null && m_documentManager != null)
            {
                RedactionManager.AttachDocumentManager(m_documentManager);
            }
        }

        internal void CheckAnnotationsLoaderReady()
        {
            if (!isAnnotationLoaderInitialized && annotationsLoader != null)
            {
                annotationsLoader.EnableDocumentLinkNavigation = EnableDocumentLinkNavigation;
                annotationsLoader.EnableHyperlinkNavigation = EnableHyperlinkNavigation;
                annotationsLoader.PanModeChangeRequested += AnnotationsLoader_PanModeChangeRequested;
                annotationsLoader.AnnotationSelected += AnnotationsLoader_AnnotationSelected;
                annotationsLoader.AnnotationAdded += AnnotationsLoader_AnnotationAdded;
                annotationsLoader.AnnotationPropertyChanged += AnnotationsLoader_AnnotationPropertyChanged;
                annotationsLoader.FormFieldPropertyChanged += AnnotationsLoader_FormFieldPropertyChanged;
                annotationsLoader.FormWidgetPropertyChanged += AnnotationsLoader_FormFieldPropertyChanged;
                annotationsLoader.InkErased += AnnotationsLoader_InkErased;
                annotationsLoader.AnnotationPropertyChanging += AnnotationsLoader_AnnotationPropertyChanging;
                annotationsLoader.FormFieldFocusChanged += AnnotationsLoader_FormFieldFocusChanged;
                annotationsLoader.TextFormFieldTapped += AnnotationsLoader_TextFormFieldTapped;
                annotationsLoader.AnnotationDeselected += AnnotationsLoader_AnnotationDeselected;
                annotationsLoader.PageTapped += AnnotationsLoader_PageTapped;
                annotationsLoader.PageTappedToAddSignature += AnnotationsLoader_PageTappedToAddSignature;
                annotationsLoader.InkSessionEnded += AnnotationsLoader_InkSessionEnded;
                annotationsLoader.Settings = AnnotationSettings;
                CheckDocumentManagerReady();
                annotationsLoader.SetDocumentManager(m_documentManager);
                annotationsLoader.LinkTapped += AnnotationsLoader_LinkTapped;
                annotationsLoader.FormFieldTapped += AnnotationsLoader_FormFieldTapped;
                annotationsLoader.StickyNoteDoubleTapped += AnnotationsLoader_StickyNoteDoubleTapped;
                annotationsLoader.StickyNoteSelected += AnnotationsLoader_StickyNoteSelected;
                annotationsLoader.StickyNotePointerEntered += AnnotationsLoader_StickyNotePointerEntered;
                annotationsLoader.StickyNotePointerExited += AnnotationsLoader_StickyNotePointerExited;
                annotationsLoader.AnnotationContainerTapped += AnnotationsLoader_AnnotationContainerTapped;
                annotationsLoader.BackupAnnotation = BackupAnnotations;
                isAnnotationLoaderInitialized = true;
            }
        }

        private void AnnotationsLoader_TextFormFieldTapped(object sender, Core.Internals.TapEventArgs e)
        {            
            GestureEventArgs args = new GestureEventArgs();
            var horizontal = HorizontalOffset;
            var vertical = VerticalOffset;
            if (horizontal != null && vertical != null)
            {
                var horiZontalValue = (double)horizontal;
                var verticalValue = (double)vertical;
                Size extent = default;
                if(PageLayoutMode == PageLayoutMode.Single)
                {
                    var scrollView = GetCurrentSinglePageView(PageNumber);
                    if (scrollView != null && scrollView.ExtentSize != null && scrollView.ViewportManager != null && m_documentManager != null)
                    {
                        extent = (Size)scrollView.ExtentSize;
                        horiZontalValue = (double)scrollView.ViewportManager.HorizontalOffset;
                        verticalValue = (double)scrollView.ViewportManager.VerticalOffset;
                    }
                    if (verticalValue > extent.Height) verticalValue = 0;
                }
                Point scrollPoint = new Point(e.TapPoint.X - horiZontalValue, e.TapPoint.Y - verticalValue);
                args.Position = scrollPoint;
            }
            var pageIndex = GetPageIndexFromScrollPoint(e.TapPoint, out Point pagePoint);
            if (pageIndex != -1 && m_documentManager != null)
            {
                var pagePointF = new Syncfusion.Drawing.PointF((float)(pagePoint.X / m_documentManager.PageSizeMultiplier), (float)(pagePoint.Y / m_documentManager.PageSizeMultiplier));
                args.PagePosition = pagePointF;
                args.PageNumber = pageIndex + 1;
            }

            // Invoke the TextFormField's Tapped Event
            if (Tapped != null)
            {
                Tapped(this, args);
            }
        }

        private void AnnotationsLoader_AnnotationContainerTapped(object sender, EventArgs e)
        {
            CloseOverlayToolbar(true);
            CloseSignatureDialog();
            if (AnnotationMode == AnnotationMode.Signature)
            {
                AnnotationMode = AnnotationMode.None;
            }
            if (AnnotationsToolbarViewDesktop != null)
            {
                AnnotationsToolbarViewDesktop.ClearButtonHighlights();
            }
        }

        private void AnnotationsLoader_PageTappedToAddSignature(object sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null)
                AddAnnotation(e.Annotation);
        }

        private void AnnotationsLoader_StickyNoteSelected(object sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null && AnnotationSettings.CanEdit(e.Annotation))
            {
                ShowStickyNoteDialog(e.Annotation, false, true);
            }
        }

        private void AnnotationsLoader_StickyNotePointerExited(object sender, AnnotationEventArgs e)
        {
            if (StickyNoteDialog != null && (StickyNoteDialog.StickyNoteEditor == null || !StickyNoteDialog.StickyNoteEditor.IsEnabled) && (StickyNoteDialog.EditButton == null || !StickyNoteDialog.EditButton.IsVisible))
            {
                CloseDialog(StickyNoteDialog, false);
                if (e.Annotation is StickyNoteAnnotation annotation)
                    annotation.Unfocus();
            }
        }

        private void AnnotationsLoader_StickyNotePointerEntered(object sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null && focusedStickyNote == null)
            {
                if(e.Annotation is StickyNoteAnnotation annotation && !string.IsNullOrEmpty(annotation.Text))
                {
                    ShowStickyNoteDialog(e.Annotation, true, false);
                    annotation.Focus();
                    focusedStickyNote = annotation;
                }
            }
        }

        private void AnnotationsLoader_FreeTextAnnotationDoubleTapped(object sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null)
            {
                AnnotationModalViewAppearingEventArgs args = new AnnotationModalViewAppearingEventArgs(e.Annotation);
                OnFreeTextModalViewAppearing(args);
                if (!args.Cancel && AnnotationSettings != null && AnnotationSettings.CanEdit(e.Annotation))
                    ShowFreeTextDialog(e.Annotation);
            }
        }
        private void AnnotationsLoader_FormFieldFocusChanged(object sender, FormFieldFocusChangedEvenArgs e)
        {
            if (e.FormField is TextFormField)
                CloseComboBoxListView();

            FormFieldFocusChanged?.Invoke(this, e);
        }

        internal void StickyNoteEditLayout()
        {
            if (SelectedAnnotation != null)
            {
                ShowStickyNoteDialog(SelectedAnnotation, false, false);
            }
        }
        private void AnnotationsLoader_StickyNoteDoubleTapped(object sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null && !e.Annotation.Hidden)
            {
                ShowStickyNoteDialog(e.Annotation, false, false);
            }
        }

        void AnnotationsLoader_InkErased(object sender, Core.Annotations.InkErasedEventArgs e)
        {
            InkErased(sender, e);
        }
        void AnnotationsLoader_AnnotationPropertyChanging(object sender, AnnotationPropertyChangingEventArgs e)
        {
            OnAnnotationPropertyChanging(sender, e);
        }
        void AnnotationsLoader_AnnotationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnAnnotationPropertyChanged(sender, e);
        }

        void AnnotationsLoader_FormFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is SignatureFormField signFormField)
            {
                if (e.PropertyName == nameof(SignatureFormField.Signature))
                {
                    if (signFormField.Signature != null)
                    {
                        if (signFormField.Signature is Annotation signAnnotation)
                        {
                            if (!Annotations.Contains(signAnnotation))
                            {
                                AddAnnotation(signAnnotation);
                            }
                        }
                    }
                    else
                    {
                        Annotation signAnnotation;
                        if (signFormField.AssociatedSignature != null &&
                                (signAnnotation = signFormField.AssociatedSignature) != null &&
                                signFormField.Widgets[0].Bounds.IntersectsWith(signAnnotation.BoundingBox))
                        {
                            if (Annotations.Contains(signAnnotation))
                            {
                                RemoveAnnotation(signAnnotation);
                            }
                        }
                    }
                }
                else if (e.PropertyName == nameof(SignatureFormField.IsHidden))
                {
                    if (signFormField.IsHidden)
                        CloseSignatureDialog();
                }
            }

            if (sender is ComboBoxFormField comboBoxField)
            {
                if (e.PropertyName == nameof(ComboBoxFormField.IsHidden))
                {
                    if (comboBoxField.IsHidden)
                        CloseComboBoxListView();
                }
            }

            if (sender is ListBoxFormField listBoxField &&
                e.PropertyName == nameof(ListBoxFormField.IsHidden) &&
                listBoxField.IsHidden)
            {
                CloseAllDialogs();
            }

            // Register Form field property changed
            if (e is FormFieldPropertyChangedEventArgs propertyChangedEventArgs && sender is FormField field)
            {
                var oldValue = propertyChangedEventArgs.OldValue;
                var newValue = propertyChangedEventArgs.NewValue;
                var property = propertyChangedEventArgs.PropertyName;
                // Track the change if not in bulk operation
                if (changeTracker?.IsBulkFormChangeInProgress!=true && propertyChangedEventArgs.PropertyName != nameof(SignatureFormField.Signature))
                {
                    CheckChangeTrackerReady();
                    var changeRecord = new FormFieldChangeRecord(field, oldValue, newValue, property);
                    var cmd = new FormFieldEditCommand(changeRecord);
                    changeTracker?.RegisterChange(cmd);
                }

                // Create and store event args to preserve values
                var eventArgs = new FormFieldValueChangedEventArgs(field, oldValue, newValue);

                // Invoke the event with the stored values
                FormFieldValueChanged?.Invoke(this, eventArgs);
            }

            if (e is FormFieldPropertyChangedEventArgs args && sender is Widget widgetField)
            {
                var oldValue = args.OldValue;
                var newValue = args.NewValue;
                var property = args.PropertyName;
                if (changeTracker == null && args.PropertyName != nameof(SignatureFormField.Signature))
                {
                    CheckChangeTrackerReady();
                    if (!string.IsNullOrEmpty(args.PropertyName))
                    {
                        var changeRecord = new FormWidgetChangeRecord(widgetField, oldValue, newValue, args.PropertyName);
                        var cmd = new FormWidgetEditCommand(changeRecord);
                        changeTracker?.RegisterChange(cmd);
                    }
                }
                else if (changeTracker != null && args.PropertyName != nameof(SignatureFormField.Signature))
                {
                    CheckChangeTrackerReady();
                    if (!string.IsNullOrEmpty(args.PropertyName))
                    {
                        var changeRecord = new FormWidgetChangeRecord(widgetField, oldValue, newValue, args.PropertyName);
                        var cmd = new FormWidgetEditCommand(changeRecord);
                        changeTracker?.RegisterChange(cmd);
                    }
                }
            }
            modificationMade = true;
            UpdateUndoRedoButtons();
        }

        void OnAnnotationPropertyChanging(object sender, AnnotationPropertyChangingEventArgs e)
        {
            if (sender is Annotation annotation)
            {
                if (e.PropertyName == nameof(LineAnnotation.Color) ||
                        e.PropertyName == nameof(LineAnnotation.FillColor) ||
                        e.PropertyName == nameof(LineAnnotation.Opacity) ||
                        e.PropertyName == nameof(LineAnnotation.BorderWidth) ||
                        e.PropertyName == nameof(LineAnnotation.BorderWidth) ||
                        e.PropertyName == nameof(Annotation.Name) ||
                        e.PropertyName == nameof(Annotation.BoundingBox) ||
                        e.PropertyName == nameof(Annotation.IntermediateBounds) ||
                        e.PropertyName == nameof(Annotation.Hidden) ||
                        (annotation is LineAnnotation && e.PropertyName == nameof(LineAnnotation.Points)) ||
                        (annotation is InkAnnotation && e.PropertyName == nameof(InkAnnotation.PointsCollection)) ||
                        annotation is StampAnnotation ||
                        (annotation is StickyNoteAnnotation && e.PropertyName == nameof(StickyNoteAnnotation.Position)) ||
                        (annotation is PolylineAnnotation && e.PropertyName == nameof(PolylineAnnotation.Points)) ||
                        (annotation is PolygonAnnotation && e.PropertyName == nameof(PolygonAnnotation.Points)) ||
                        (annotation is FreeTextAnnotation && e.PropertyName == nameof(FreeTextAnnotation.BorderColor)) ||
                        (annotation is FreeTextAnnotation && e.PropertyName == nameof(FreeTextAnnotation.BorderWidth)) ||
                        (annotation is FreeTextAnnotation && e.PropertyName == nameof(FreeTextAnnotation.FontSize)) ||
                        (annotation is FreeTextAnnotation && e.PropertyName == nameof(FreeTextAnnotation.Text)) ||
                        (annotation is StickyNoteAnnotation && e.PropertyName == nameof(StickyNoteAnnotation.Icon)) ||
                        (annotation is StickyNoteAnnotation && e.PropertyName == nameof(StickyNoteAnnotation.Text)))
                {
                    e.CancelChange = !(AnnotationSettings.CanEdit(annotation));
                }
            }
        }

        void InkErased(object sender, Core.Annotations.InkErasedEventArgs e)
        {

            CheckChangeTrackerReady();
            List<InkAnnotation> inkAnotations = new List<InkAnnotation>();
            foreach (var v in e.ErasedInkViews)
            {
                if (v is IAnnotationView view)
                {
                    if (view.Annotation is InkAnnotation anotation)
                    {
                        inkAnotations.Add(anotation);
                        if (anotation.PointsCollection.Count == 0)
                        {
                            RemoveErasedInkAnnotation(anotation);
                        }
                       else
                        {
                            AnnotationEventArgs args = new AnnotationEventArgs(anotation);
                            AnnotationEdited?.Invoke(this, args);
                        }
                    }
                }
            }

            var annotationEditedEvent = new InkErasedCommand(inkAnotations, e.OldValue, e.NewValue, AddEraseredInkAnnotion, RemoveErasedInkAnnotation);
            changeTracker?.RegisterChange(annotationEditedEvent);

        }

        void OnAnnotationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is Annotation annotation)
            {
                StampAnnotation stampSignature = annotation as StampAnnotation;
                if (stampSignature != null && e.PropertyName == nameof(StampAnnotation.Bounds) && stampSignature.IsFormFieldSignature)
                {
                    FormField associatedFormField = FormFields.Where(field =>
                                field is SignatureFormField signFormField && signFormField.AssociatedSignature == stampSignature)
                                .FirstOrDefault();
                    if (associatedFormField is SignatureFormField signFormField1)
                    {
                        if (signFormField1.Widgets[0].Bounds.IntersectsWith(stampSignature.Bounds))
                            signFormField1.Signature = stampSignature;
                        else
                            signFormField1.Signature = null;
                    }
                }

                InkAnnotation inkSignature = annotation as InkAnnotation;
                if (inkSignature != null && e.PropertyName == nameof(StampAnnotation.Bounds) && inkSignature.IsFormFieldSignature)
                {
                    FormField associatedFormField = FormFields.Where(field =>
                                field is SignatureFormField signFormField && signFormField.AssociatedSignature == inkSignature)
                                .FirstOrDefault();
                    if (associatedFormField is SignatureFormField signFormField)
                    {
                        if (signFormField.Widgets[0].Bounds.IntersectsWith(inkSignature.Bounds))
                            signFormField.Signature = inkSignature;
                        else
                            signFormField.Signature = null;
                    }
                }

                if (e.PropertyName == nameof(InkAnnotation.BorderWidth))
                {
                    if (annotation is InkAnnotation ink)
                    {
                        if (e is AnnotationPropertyChangedEventArgs borderWidth)
                        {
                            float oldValue = 0.0f;
                            float newValue = 0.0f;
                            if (borderWidth.OldValue != null)
                                oldValue = (float)borderWidth.OldValue;
                            if (borderWidth.NewValue != null)
                                newValue = (float)borderWidth.NewValue;
                            ink.UpdateBoundsWithThickness(oldValue, newValue);
                        }
                    }
                }
                if (this.PageLayoutMode == PageLayoutMode.Continuous)
                    DocumentView?.UpdateAnnotationView(annotation, e.PropertyName);
                else
                    this.SinglePageViewContainer?.UpdateAnnotationView(annotation, e.PropertyName);
                if (this.AnnotationMode == AnnotationMode.Ink && annotation is InkAnnotation inkAnnotation && inkAnnotation.State == InkState.Wet)
                {
                    if (e is AnnotationPropertyChangedEventArgs ppropertyChangedEvents && ppropertyChangedEvents.PropertyName == nameof(InkAnnotation.PointsCollection))
                    {
                        CheckChangeTrackerReady();
                        var annotationEditedEvent = new AnnotationEditCommand(annotation, ppropertyChangedEvents.PropertyName, ppropertyChangedEvents.OldValue, ppropertyChangedEvents.NewValue);
                        changeTracker?.RegisterChange(annotationEditedEvent);
                    }
                }
                else
                {
                    bool appearance = e.PropertyName != nameof(Annotation.MarkAnnotationViewDirty) &&
                                        e.PropertyName != nameof(Annotation.BoundingBox) &&
                                        e.PropertyName != nameof(StampAnnotation.SignatureBounds);

                    if (appearance)
                        OnAnnotationEdited(annotation, e as AnnotationPropertyChangedEventArgs);

                    if (e.PropertyName != nameof(Annotation.ModifiedDate) &&
                        e.PropertyName != nameof(Annotation.MarkAnnotationViewDirty))
                        CommentsPanel?.UpdateTime(annotation);
                }
            }
        }

        private void AnnotationsLoader_InkSessionEnded(object sender, InkSessionEndedEventArgs e)
        {
            var completedInks = new List<InkAnnotation>();
            // Transfer confirmed Inks
            foreach (var ink in e.UnconfirmedInks)
            {
                if (e.PageNumberToSkip == -1 || (ink.PageNumber != e.PageNumberToSkip))
                {
                    ink.State = InkState.Dry; // Mark as completed
                    var completedInk = ink;
                    AnnotationAdded?.Invoke(this, new AnnotationEventArgs(completedInk));
                    completedInks.Add(completedInk);
                }
            }
            foreach (var completedInk in completedInks)
            {
                annotationsLoader?.UnconfirmedInks?.Remove(completedInk);
            }
            for (int i = 0; i < DocumentView?.Children.Count; i++)
            {
                if (DocumentView.Children[i] is PdfPageView view && view.PageNumber != e.PageNumberToSkip)
                {
                    view.ResetInkCanvas();
                }
            }
        }

        internal async void ShowToast(string message, LayoutOptions layoutOptions)
        {
            if (toastText != null)
                toastText.Text = message;
            if (toast != null)
            {
                toast.VerticalOptions = layoutOptions;
                toast.Opacity = 1;
            }
            await Task.Delay(4000);
            toast?.FadeTo(0, 500, Easing.CubicInOut);
        }

        private void AnnotationsLoader_PageTapped(object sender, EventArgs e)
        {
            DeselectAnnotation(SelectedAnnotation);
            DeselectRedactionMark(SelectedRedactionMark);
            RenderCurrentAnnotationToolbar();
            // Close signature overlay when clicking..
            if (signatureViewOverlay != null)
            {
                if (Children.Contains(signatureViewOverlay))
                    CloseSignatureDialog();
            }

            if (PageLayoutMode == PageLayoutMode.Continuous)
                ScrollView?.Focus();
            else
                SinglePageViewContainer?.Focus();
        }

        internal void CreateToast()
        {
            toast = new Border
            {
                AutomationId = "toast",
                BackgroundColor = ToastBackgroundColor,
                Padding = 8,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Opacity = 0
            };
            toast.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = 4
            };
            toastText = new Label
            {
                AutomationId = "toastText",
                TextColor = ToastTextColor,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            toast.Content = toastText;
        }
        #endregion
    }

}
