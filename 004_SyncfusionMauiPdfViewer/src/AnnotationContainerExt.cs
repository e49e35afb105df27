/*
 * Builds and maintains the per-page annotation layer of the PDF viewer. Annotation, redaction mark
 * and form field models become child views of an absolute layout, with PDF-point bounds multiplied
 * by PageSizeMultiplier and, for most view types, laid out at zoomed size and shrunk back with
 * Scale. Drawing modes keep a single annotationCanvas child (ink, shape or redaction-area canvas),
 * and the canvas's completion events feed new models back into AddAnnotation or AddRedactionMark.
 * UpdateAnnotationView takes a property name string from a model change and either edits the
 * existing view in place or recomputes its layout through UpdateAnnotationBounds. Tap, double tap,
 * long press and pointer input arrive through overrides and listener methods, which consult the
 * parent PdfPageView and manage free text editing, form widget taps, sticky note hover and
 * redaction hover state.
 */
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Maui.Controls.Shapes;
using System.Windows.Input;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Graphics.Internals;
using Microsoft.Maui.Graphics;
using Grid = Microsoft.Maui.Controls.Grid;
using Image = Microsoft.Maui.Controls.Image;
using Border = Microsoft.Maui.Controls.Border;
using FontAttributes = Microsoft.Maui.Controls.FontAttributes;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using System.Runtime.CompilerServices;
using Syncfusion.Pdf.Parsing;
using Microsoft.Maui.Controls.Xaml;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Per-page annotation container. Its zoom, size and selection rules override the shared
    /// AnnotationContainer base, and it implements the long-press and double-tap listener
    /// interfaces so OnLongPress and OnDoubleTap receive those gestures.
    /// </summary>
    internal class AnnotationContainerExt : AnnotationContainer, ILongPressGestureListener, IDoubleTapGestureListener
    {
        #region Internal Properties
        /// <summary>
        /// Page this container belongs to. Annotations coming back from the ink and shape canvases
        /// are stamped with it, and it is passed to the redaction area canvas when that canvas is
        /// created.
        /// </summary>
        internal int PageNumber { get; set; }

        /// <summary>
        /// Set only by the constructor and cleared by Unload. Many rules below fall back to a
        /// default when it is null; for example, CanMoveSelectedAnnotation then returns true and
        /// IsStylusMode returns false.
        /// </summary>
        internal AnnotationSettings? Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the settings for the areas redacted.
        /// </summary>
        internal RedactionSettings? RedactionSettings { get; set; }
        #endregion

        #region Private Fields

        /// <summary>
        /// Last mode accepted by SetAnnotationMode. It is compared there so that repeated calls
        /// with the same mode do nothing, and it is read by OnTapToSelect, OnTouch, ResetInkCanvas
        /// and ClearUnConfirmedInk.
        /// </summary>
        private AnnotationMode annotationMode;
        private PageLayoutMode pageLayoutMode;
        /// <summary>
        /// True while the pointer is over a sticky note view, so that the page's pointer-entered
        /// and pointer-exited notifications fire once per transition instead of on every move.
        /// </summary>
        private bool stickyNoteHovered;
        /// <summary>
        /// Set when a press starts and cleared only on Cancelled or Exited pointer actions; while
        /// it is true, moving onto a sticky note does not raise the pointer-entered notification.
        /// </summary>
        private bool isPressed;
        /// <summary>
        /// Redaction view currently shown with IsMouseHover set; OnTouch switches the flag off on
        /// the old view before turning it on for a new one.
        /// </summary>
        private RedactionMarkView? currentHoveredRedaction;
        /// <summary>
        /// The only drawing canvas child, or null when no drawing mode is active. Newly added
        /// annotation and redaction views are inserted at its child index, so they sit beneath the
        /// canvas in child order.
        /// </summary>
        private AnnotationCanvas? annotationCanvas;
        /// <summary>
        /// Source of zoom and page size multiplier values. It is assigned after construction; until
        /// then, ink, text markup and free text annotations get no view at all, and other views are
        /// created without a manager.
        /// </summary>
        private ViewportManager? viewportManager;

        #endregion

        #region Event Handlers

        /// <summary>
        /// The event will be triggered when the text form field is tapped.
        /// </summary>
        internal event EventHandler<TapEventArgs>? TextFormFieldTapped;

        /// <summary>
        /// Gets or sets a value indicating whether the annotation drawing is in progress.
        /// </summary>
        internal bool IsDrawingInProgress { get; set; }

        /// <summary>
        /// The event will be triggered when the annotation container is tapped.
        /// </summary>
        internal event EventHandler<TapEventArgs>? Tapped;

        /// <summary>
        ///  The event will be triggered when the signature or image added from signature/image mode.
        /// </summary>
        internal event EventHandler<TapEventArgs>? OnTapToAddSignature;

        /// <summary>
        ///  The event will be triggered when the pointer is hover or touch on this view.
        /// </summary>
        internal event EventHandler<PointerEventArgs>? Touched;

        /// <summary>
        /// Raised by OnRedactionDrawingCompleted after a mark drawn on the redaction canvas has
        /// been added as a view.
        /// </summary>
        internal event EventHandler<RedactionEventArgs>? RedactionMarkAdded;

        /// <summary>
        /// Raised by RemoveRedactionMark, after the mark's view has been taken out of Children.
        /// </summary>
        internal event EventHandler<RedactionEventArgs>? RedactionMarkRemoved;

        #endregion

        #region AnnotationContainer overridden properties

        /// <summary>
        /// Mirrors the parent page's zoom gesture state. It reports false when the container is not
        /// attached to a PdfPageView.
        /// </summary>
        internal override bool IsZooming
        {
            get
            {
                if (this.Parent is PdfPageView pageView)
                {
                    return pageView.IsZoomStarted;
                }

                return false;
            }
        }

        /// <summary>
        /// Factor that converts PDF-point coordinates into layout units. Every bounds calculation
        /// in this class multiplies by it; without a viewport manager the shared constant is used.
        /// </summary>
        internal override double PageSizeMultiplier
        {
            get => this.viewportManager is not null ? viewportManager.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier;
        }

        /// <summary>
        /// Decides whether the base container lets the current selection be dragged. Redaction
        /// marks and text markup never move; form-field signatures move only when editable and not
        /// on a read-only field; anything else follows Settings.CanEdit.
        /// </summary>
        internal override bool CanMoveSelectedAnnotation
        {
            get
            {
                if (this.SelectedAnnotationView is RedactionMarkView)
                {
                    return false;
                }

                // With no selected annotation view, a view with no model, or no Settings, moving
                // is allowed.
                if (this.SelectedAnnotationView is IAnnotationView annotView &&
                    annotView.Annotation is not null && Settings != null)
                {
                    Annotation annot = annotView.Annotation;

                    // Highlight, strikeout, underline and squiggly annotations always report false
                    // here, whatever the edit settings say.
                    if ((annot is HighlightAnnotation ||
                        annot is StrikeOutAnnotation ||
                        annot is UnderlineAnnotation ||
                        annot is SquigglyAnnotation))
                    {
                        return false;
                    }
                    else
                    {
                        if (Settings.CanEdit(annot))
                        {
                            // Ink or stamp signatures placed in a signature form field are blocked
                            // when that field is read-only, even though the annotation itself
                            // passed CanEdit.
                            if (annot is InkAnnotation signature && signature.IsSignature && signature.IsFormFieldSignature)
                            {
                                return !signature.IsOnReadOnlySignatureField;
                            }
                            else if (annot is StampAnnotation stamp && stamp.IsSignature && stamp.IsFormFieldSignature)
                            {
                                return !stamp.IsOnReadOnlySignatureField;
                            }
                            else
                            {
                                return Settings.CanEdit(annot);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Resizing is refused for redaction marks and sticky notes and allowed for every other
        /// selection, including when nothing is selected. Settings are not consulted.
        /// </summary>
        internal override bool CanResizeSelectedAnnotation
        {
            get
            {
                if (this.SelectedAnnotationView is RedactionMarkView)
                {
                    return false;
                }

                if (this.SelectedAnnotationView is IAnnotationView annotView &&
                    annotView.Annotation is not null)
                {
                    Annotation annot = annotView.Annotation;

                    // To confirm whether the resizing of sticky note annotation is denied or not.
                    if (annot is StickyNoteAnnotation)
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
        }

        /// <summary>
        /// Prefers the viewport manager's zoom and falls back to the base value when no manager has
        /// been assigned; the double is narrowed to float.
        /// </summary>
        internal override float ZoomFactor
        {
            get
            {
                return this.viewportManager is not null ? (float)this.viewportManager.ZoomFactor : (float)base.ZoomFactor;
            }
        }

        internal override Size AnnotationMaxSize
        {
            get
            {
                return AnnotationConstants.DefaultMaximumSize;
            }
        }

        /// <summary>
        /// Minimum size enforced while resizing the selection, taken from the matching Settings
        /// entry. A line annotation with LineEndingStyle.None uses the Line settings and any other
        /// ending uses Arrow, the same split AddAnnotation uses to choose ShapeType.
        /// </summary>
        internal override Size AnnotationMinimumSize
        {
            get
            {
                if (this.SelectedAnnotationView is IAnnotationView &&
                    ((IAnnotationView)this.SelectedAnnotationView).Annotation is Annotation annotation &&
                    Settings != null)
                {
                    if (annotation is SquareAnnotation)
                    {
                        return Settings.Square.MinimumSize;
                    }
                    else if (annotation is LineAnnotation lineAnnotation)
                    {
                        if (lineAnnotation.LineEndingStyle == LineEndingStyle.None)
                        {
                            return Settings.Line.MinimumSize;
                        }
                        else
                        {
                            return Settings.Arrow.MinimumSize;
                        }
                    }
                    else if (annotation is CircleAnnotation)
                    {
                        return Settings.Circle.MinimumSize;
                    }
                    else if (annotation is InkAnnotation)
                    {
                        return Settings.Ink.MinimumSize;
                    }
                    else if (annotation is StampAnnotation)
                    {
                        return Settings.Stamp.MinimumSize;
                    }
                }

                // Reached for types with no entry above (for example polygons, free text or sticky
                // notes), when nothing is selected, or when Settings is null.
                return AnnotationConstants.DefaultMinimumSize;
            }
        }

        /// <summary>
        /// Comparing a null-propagated enum with Stylus gives false, so a container without
        /// Settings never reports stylus mode.
        /// </summary>
        internal override bool IsStylusMode
        {
            get
            {
                return this.Settings?.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus;
            }
        }

        /// <summary>
        /// Aspect ratio the base container keeps while resizing the selection. Stamps always supply
        /// theirs and ink only when it is a signature; the ratio itself is set in AddAnnotation as
        /// width divided by height, so 200 by 100 gives 2.
        /// </summary>
        internal override float SelectedAnnotationAspectRatio
        {
            get
            {
                if (this.SelectedAnnotationView is IAnnotationView &&
                    ((IAnnotationView)this.SelectedAnnotationView).Annotation is Annotation annotation &&
                    Settings != null)
                {
                    if (annotation is StampAnnotation stamp)
                    {
                        return stamp.AspectRatio;
                    }
                    else if (annotation is InkAnnotation signature && signature.IsSignature)
                    {
                        return signature.AspectRatio;
                    }
                }

                // A ratio of 1 is returned for every other selection, for no selection, and when
                // Settings is null.
                return 1f;
            }
        }

        #endregion

        #region Internal Properties

        internal PageLayoutMode PageLayoutMode
        {
            get
            {
                return this.pageLayoutMode;
            }
            set
            {
                if (this.pageLayoutMode != value)
                {
                    this.pageLayoutMode = value;
                }
            }
        }

        /// <summary>
        /// Checks whether the hyperlink click has been handled.
        /// </summary>
        internal bool IsHyperlinkClickHandled { get; private set; } = false;

        /// <summary>
        /// The active freetext annotation view.
        /// </summary>
        internal InteractiveGraphicsView? ActiveFreeText = null;

        #endregion

        #region Private Fields        

        /// <summary>
        /// The long pressed point.
        /// </summary>
        private Point longPressedPoint = Point.Zero;

        #endregion

        #region Constructor

        /// <summary>
        /// The viewport manager is not part of construction; call AssignViewportManager before
        /// adding annotations, or the types that need it are silently skipped.
        /// </summary>
        internal AnnotationContainerExt(int pageNumber, AnnotationSettings? settings)
        {
            this.PageNumber = pageNumber;
            this.Settings = settings;
        }

        #endregion

        /// <summary>
        /// Stores the manager that later view creation passes to each new view and that
        /// PageSizeMultiplier and ZoomFactor read.
        /// </summary>
        internal void AssignViewportManager(ViewportManager manager)
        {
            this.viewportManager = manager;
        }

        /// <summary>
        /// Maps a widget to the view for its field type: text, combo box, radio button, checkbox,
        /// list box, signature or button. A radio field is only wrapped when the widget really is a
        /// RadioButtonWidget; any unmatched case returns null, and AddFormWidget then adds nothing.
        /// </summary>
        FormWidgetView? GetFormWidgetView(Widget fieldItem)
        {
            FormWidgetView? formWidgetView = null;
            if (fieldItem.Field is TextFormField)
            {
                formWidgetView = new TextBoxWidgetView(fieldItem);
            }
            else if (fieldItem.Field is ComboBoxFormField)
            {
                formWidgetView = new ComboBoxWidgetView(fieldItem);
            }
            else if (fieldItem.Field is RadioButtonFormField)
            {
                if (fieldItem is RadioButtonWidget radioButtonItem)
                    formWidgetView = new RadioButtonWidgetView(radioButtonItem);
            }
            else if (fieldItem.Field is CheckboxFormField)
            {
                formWidgetView = new CheckboxWidgetView(fieldItem);
            }
            else if (fieldItem.Field is ListBoxFormField)
            {
                formWidgetView = new ListBoxWidgetView(fieldItem);
            }
            else if (fieldItem.Field is SignatureFormField)
            {
                formWidgetView = new SignatureWidgetView(fieldItem);
            }
            else if (fieldItem.Field is ButtonFormField)
            {
                formWidgetView = new ButtonItemView(fieldItem);
            }

            // The viewport manager is handed on only when one exists, so widgets created before
            // AssignViewportManager run without it.
            if (formWidgetView is not null && viewportManager is not null)
                formWidgetView.AssignViewportManager(viewportManager);

            return formWidgetView;
        }

        /// <summary>
        /// Creates the drop-down list that belongs to a combo box widget and positions it from the
        /// widget's layout bounds. The caller adds it as a sibling child, not inside the widget.
        /// </summary>
        private ComboBoxListView AddComboBoxListView(ComboBoxWidgetView comboBoxWidgetView, Rect uiBounds)
        {
            ComboBoxListView listView = new ComboBoxListView(comboBoxWidgetView);

            Rect listViewBounds = GetComboBoxListViewBounds(comboBoxWidgetView.Widget.Field, uiBounds);
            AbsoluteLayout.SetLayoutBounds(listView, listViewBounds);

            return listView;
        }

        /// <summary>
        /// Gives each item 25 layout units and caps the total. For example, 4 items give 100; 40
        /// items would give 1000 and are clamped to FormConstants.MaxComboBoxListViewHeight. An
        /// empty item list gives a height of 0.
        /// </summary>
        private float GetComboBoxListViewHeight(ComboBoxFormField comboBoxField)
        {
            float listViewHeight = comboBoxField.Items.Count() * 25;
            if (listViewHeight > FormConstants.MaxComboBoxListViewHeight)
            {
                listViewHeight = FormConstants.MaxComboBoxListViewHeight;
            }

            return listViewHeight;
        }

        /// <summary>
        /// Places the list directly under the widget with the widget's width. If the parent page
        /// has less than MiniComboBoxListViewHeight left below the widget and the list is at least
        /// that tall, the list opens above the widget instead. Any non-combo field gets Rect.Zero.
        /// </summary>
        private Rect GetComboBoxListViewBounds(FormField field, Rect uiBounds)
        {
            Rect listviewBounds = Rect.Zero;
            if (field is ComboBoxFormField comboBoxField)
            {
                float listViewHeight = GetComboBoxListViewHeight(comboBoxField);

                listviewBounds = new Rect(uiBounds.X, uiBounds.Y + uiBounds.Height, uiBounds.Width, listViewHeight);
                if (this.Parent is PdfPageView pageView)
                {
                    // Example: on a page 800 high, a widget ending at 780 leaves 20 below. If 20
                    // is under the minimum and the list is 100 high, the list is placed at widget
                    // Y minus 100.
                    if (pageView.Height - (uiBounds.Y + uiBounds.Height) < FormConstants.MiniComboBoxListViewHeight && listViewHeight >= FormConstants.MiniComboBoxListViewHeight)
                    {
                        listviewBounds = new Rect(uiBounds.X, uiBounds.Y - listViewHeight, uiBounds.Width, listViewHeight);
                    }
                }
            }

            return listviewBounds;
        }

        /// <summary>
        /// Raises the <see cref="TextFormFieldTapped"/> event.
        /// </summary>
        internal void OnTextFormFieldTapped(TapEventArgs e)
        {
            TextFormFieldTapped?.Invoke(this, e);
        }

        /// <summary>
        /// Adds a form widget based on the specified widget
        /// </summary>
        /// <param name="fieldWidget">Specifies the widget representing the form field</param>
        internal void AddFormWidget(Widget fieldWidget)
        {
            // Builds a view for the widget first; fields with no matching view type stop here.
            FormWidgetView? formItemView = GetFormWidgetView(fieldWidget);

            if (formItemView != null)
            {
                // Compares widget references, so a second call for a widget that is already shown
                // discards the freshly built view and adds nothing.
                if (Children.OfType<FormWidgetView>().Any(child => child.Widget == formItemView.Widget))
                    return;

                // Converts PDF-point bounds to layout units. For example, bounds (100, 200, 50,
                // 20) with a factor of 1.5 become (150, 300, 75, 30); zoom is not applied to form
                // widgets.
                double factor = PageSizeMultiplier;
                double newX = (fieldWidget.Bounds.X) * factor;
                double newY = (fieldWidget.Bounds.Y) * factor;
                double newWidth = (fieldWidget.Bounds.Width) * factor;
                double newHeight = (fieldWidget.Bounds.Height) * factor;

                Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);

                if (formItemView != null)
                {
                    // Adding the child and setting its layout bounds are both done inside the
                    // callback given to DispatcherUtils.Dispatch.
                    DispatcherUtils.Dispatch(this, () =>
                    {
                        this.Children.Add(formItemView);
                        AbsoluteLayout.SetLayoutBounds(formItemView, uiBounds);

                        // Combo boxes get their drop-down list view added right after the widget,
                        // positioned from the same layout bounds.
                        if (formItemView is ComboBoxWidgetView comboBoxWidgetView)
                        {
                            ComboBoxListView listView = AddComboBoxListView(comboBoxWidgetView, uiBounds);
                            Children.Add(listView);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The event will be triggered when the area redaction is started adding new mark.
        /// </summary>
        /// <param name="mark">The redacted mark.</param>
        private void OnRedactionMarkAdded(RedactionMark mark)
        {
            this.RedactionMarkAdded?.Invoke(this, new RedactionEventArgs(mark));
        }

        /// <summary>
        /// The event will be triggered when the mark is removed.
        /// </summary>
        /// <param name="mark">The removed mark.</param>
        private void OnRedactionMarkRemoved(RedactionMark mark)
        {
            this.RedactionMarkRemoved?.Invoke(this, new RedactionEventArgs(mark));
        }

        /// <summary>
        /// Add redaction mark to PDF document,
        /// </summary>
        /// <param name="redactionMark"> Specifies the value of redaction mark</param>
        internal void AddRedactionMark(RedactionMark redactionMark)
        {
            // Both the mark and RedactionSettings are required; without redaction settings no mark
            // view is ever created.
            if (redactionMark == null || this.RedactionSettings == null)
                return;

            // The view takes the annotation Settings, not RedactionSettings, and receives the
            // viewport manager only when one has been assigned.
            var redactionMarkView = new RedactionMarkView(redactionMark, Settings);
            if (viewportManager != null)
                redactionMarkView.AssignViewportManager(viewportManager);

            Microsoft.Maui.Graphics.RectF bounds = redactionMark.Bounds;
            double factor = PageSizeMultiplier;
            // Clamped to at least 1, so zooming out below 100% never shrinks the layout size here;
            // at 0.5 zoom the value used is 1.
            double invertedZoomFactor = ZoomFactor > 1f ? ZoomFactor : 1d;
            int selectionMargin = AnnotationConstants.SelectionBorderMargin;
            // Half the stroke, scaled to layout units, minus the selection margin. For example,
            // with a stroke of 2, a factor of 1 and a margin of 6, the result is 1 - 6 = -5: the
            // view starts 5 units up and left of the mark and is 10 units wider and taller.
            double strokeMargin = (redactionMark.StrokeThickness / 2f) * factor - selectionMargin;
            double newX = bounds.X * factor + strokeMargin;
            double newY = bounds.Y * factor + strokeMargin;
            double newWidth = bounds.Width * factor - 2 * strokeMargin;
            double newHeight = bounds.Height * factor - 2 * strokeMargin;

            // The layout size is multiplied by the zoom and the view is scaled back by its
            // inverse, so the on-screen size stays the same while the view's content is laid out
            // at zoomed size. At zoom 2, a 100-wide mark is laid out 200 wide with Scale 0.5.
            if (invertedZoomFactor >= 1d)
            {
                redactionMarkView.Scale = 1d / invertedZoomFactor;
                newWidth *= invertedZoomFactor;
                newHeight *= invertedZoomFactor;
            }
            else
            {
                redactionMarkView.Scale = 1d;
            }

            Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);

            // Computes the insertion index only when the callback runs, because Children can
            // change in between.
            DispatcherUtils.Dispatch(this, () =>
            {
                // While a drawing canvas is present, the mark takes the canvas's index, which
                // pushes the canvas one place up so the canvas stays above the mark. The mark's
                // ZOrder is overwritten with that index.
                if (annotationCanvas != null && this.Children.Contains(annotationCanvas))
                {
                    int canvasIndex = this.Children.IndexOf(annotationCanvas);
                    redactionMark.ZOrder = canvasIndex;
                }
                else if (redactionMark.ZOrder == -1)
                {
                    // A ZOrder of -1 means "not yet placed" and appends the view at the end. Any
                    // other stored ZOrder is used directly as an insertion index, so it must not
                    // exceed the current child count.
                    redactionMark.ZOrder = Children.Count;
                }

                Children.Insert(redactionMark.ZOrder, redactionMarkView);

                AbsoluteLayout.SetLayoutBounds(redactionMarkView, uiBounds);
                ViewUtils.PreserveQualityOnZoom(redactionMarkView, ZoomFactor);
            });
        }

        /// <summary>
        /// Adds the annotation to this annotation container.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        internal void AddAnnotation(Annotation annotation)
        {
            // Builds the view that matches the annotation's runtime type. Types with no branch,
            // and branches whose prerequisites are missing, leave this null and nothing is added.
            InteractiveGraphicsView? annotationView = null;
            if (annotation is SquareAnnotation square)
            {
                SquareAnnotationView squareAnnotationView = new SquareAnnotationView(square, this.Settings);
                if(viewportManager != null)
                    squareAnnotationView.AssignViewportManager(viewportManager);

                annotationView = squareAnnotationView;
            }
            else if (annotation is CircleAnnotation circle)
            {

                CircleAnnotationView circleAnnotationView = new CircleAnnotationView(circle, this.Settings);
                  
                if (viewportManager != null) 
                    circleAnnotationView.AssignViewportManager(viewportManager);

                annotationView = circleAnnotationView;
            }
            else if (annotation is LineAnnotation line)
            {

                // A line with no ending style is drawn as a plain line; any ending style makes it
                // an arrow.
                ShapeType shapeType = line.LineEndingStyle == LineEndingStyle.None ? ShapeType.Line : ShapeType.Arrow;

                LineAnnotationView lineAnnotationView = new LineAnnotationView(line, shapeType, this.Settings);
                if (viewportManager != null) lineAnnotationView.AssignViewportManager(viewportManager);

                annotationView = lineAnnotationView;

            }
            else if (annotation is PolylineAnnotation polyline)
            {
                PolylineAnnotationView polylineAnnotationView = new PolylineAnnotationView(polyline, this.Settings);

                if(viewportManager != null)
                    polylineAnnotationView.AssignViewportManager(viewportManager);


                annotationView = polylineAnnotationView;
            }
            else if (annotation is PolygonAnnotation polygon)
            {
                PolygonAnnotationView polygonAnnotationView = new PolygonAnnotationView(polygon, this.Settings);

                if (viewportManager != null)
                    polygonAnnotationView.AssignViewportManager(viewportManager);

                annotationView = polygonAnnotationView;
            }
            else if (annotation is InkAnnotation ink)
            {
                // Ink views take the viewport manager in their constructor, so ink annotations are
                // skipped entirely until a manager is assigned.
                if (viewportManager != null)
                    annotationView = new InkAnnotationView(ink, this.Settings,viewportManager);
            }
            else if (annotation is StampAnnotation stamp)
            {
                StampAnnotationView stampAnnotationView = new StampAnnotationView(stamp, this.Settings);

                if(viewportManager != null)
                    stampAnnotationView.AssignViewportManager(viewportManager);
                annotationView = stampAnnotationView;
            }
            else if (annotation is HighlightAnnotation ||
                annotation is StrikeOutAnnotation ||
                annotation is UnderlineAnnotation ||
                annotation is SquigglyAnnotation)
            {
                if (viewportManager != null)
                {
                    // All four text markup kinds share one view type, which also requires the
                    // viewport manager.
                    annotationView = new TextMarkupAnnotationView(annotation, this.Settings, viewportManager!);
                }
            }
            else if (annotation is StickyNoteAnnotation)
            {
                // Sticky notes get the viewport manager on both the view and the model.
                StickyNoteAnnotation stickyNote = (StickyNoteAnnotation)annotation;
                StickyNoteAnnotationView stickyNoteAnnotationView = new StickyNoteAnnotationView(stickyNote, this.Settings);
                
                if(viewportManager != null)
                {
                    stickyNoteAnnotationView.AssignViewportManager(viewportManager);
                    stickyNote.AssignViewportManager(viewportManager);
                }
                annotationView = stickyNoteAnnotationView;
                // Scale is set directly to 1/zoom. The bounds code below does not multiply sticky
                // note sizes by zoom, so the note appears smaller than its layout box when zoomed
                // in.
                annotationView.Scale = 1f / ZoomFactor;

            }
            else if (annotation is FreeTextAnnotation)
            {
                // A new free text ends any editing that is in progress on the previous active free
                // text before the new view is created.
                FreeTextAnnotation freeText = (FreeTextAnnotation)annotation;
                FreeTextView? currentActiveText = ActiveFreeText as FreeTextView;

                // Dismiss the editing view, if another freetext view is being edited.
                if (currentActiveText is not null)
                    DisableEditingMode(currentActiveText);


                // Free text needs both the viewport manager and Settings.
                if (viewportManager != null && Settings != null)
                    annotationView = new FreeTextAnnotationView(freeText, Settings, viewportManager);

                // Becomes the active free text even when no view was created, in which case
                // ActiveFreeText is cleared to null.
                this.ActiveFreeText = annotationView;
            }

            if (annotationView != null)
            {
                double factor = PageSizeMultiplier;
                int selectionMargin = AnnotationConstants.SelectionBorderMargin;
                if (annotation != null)
                {
                    // Layout starts from the model's PDF-point bounding box. An empty box is
                    // handled only for signature stamps, in the else branch further down.
                    Rect bounds = (Rect)annotation.BoundingBox;

                    if (!bounds.IsEmpty)
                    {
                        double newX, newY, newWidth, newHeight;
                        // Text markup expands by the selection margin on each side, with the
                        // margin divided by the zoom so that it keeps the same on-screen size once
                        // the view is scaled by 1/zoom.
                        if (annotation is HighlightAnnotation ||
                        annotation is StrikeOutAnnotation ||
                        annotation is UnderlineAnnotation ||
                        annotation is SquigglyAnnotation)
                        {
                            double invertedZoomFactor = 1;
                            if (ZoomFactor > 1f)
                            {
                                invertedZoomFactor = ZoomFactor;
                            }
                            // Integer division truncates. For example, a margin of 6 at zoom 2
                            // gives 3, but a margin of 5 gives 2.
                            selectionMargin = (int)(selectionMargin / invertedZoomFactor);
                            newX = bounds.X * factor - selectionMargin;
                            newY = bounds.Y * factor - selectionMargin;

                            // At zoom 2 with a factor of 1, a word box 80 wide and a margin of 3
                            // give a layout width of (80 + 6) × 2 = 172 with Scale 0.5, so the
                            // on-screen width is 86.
                            if (invertedZoomFactor >= 1d && (
                                annotation is SquigglyAnnotation ||
                                annotation is HighlightAnnotation ||
                                annotation is UnderlineAnnotation ||
                                annotation is StrikeOutAnnotation
                                ))
                            {
                                annotationView.Scale = 1d / invertedZoomFactor;
                                newWidth = (bounds.Width * factor + (2 * selectionMargin)) * invertedZoomFactor;
                                newHeight = (bounds.Height * factor + (2 * selectionMargin)) * invertedZoomFactor;
                            }
                            else
                            {
                                newWidth = bounds.Width * factor + (2 * selectionMargin);
                                newHeight = bounds.Height * factor + (2 * selectionMargin);
                            }
                        }
                        else
                        {
                            double invertedZoomFactor = 1;
                            if (ZoomFactor > 1f)
                            {
                                invertedZoomFactor = ZoomFactor;
                            }

                            // Types without a border width, such as stamps and sticky notes, keep
                            // -selectionMargin, which grows the view by the margin on every side:
                            // x becomes bounds.X·factor − margin and width becomes
                            // bounds.Width·factor + 2·margin.
                            double strokeMargin = -selectionMargin;

                            // Adjust the view to fit the stroke and the selection margin.
                            if (annotation is InkAnnotation ink)
                                strokeMargin = (ink.BorderWidth / 2f) * factor - selectionMargin;
                            else if (annotation is ShapeAnnotation shape)
                                strokeMargin = (shape.BorderWidth / 2f) * factor - selectionMargin;
                            else if (annotation is FreeTextAnnotation freeText)
                                strokeMargin = (freeText.BorderWidth / 2f) * factor - selectionMargin;

                            newX = bounds.X * factor + strokeMargin;
                            newY = bounds.Y * factor + strokeMargin;
    
                            // Ink, shape and free text views are laid out at zoom times their size
                            // and scaled by 1/zoom. The zoom was clamped to at least 1 above, so
                            // this always applies to these types.
                            if (invertedZoomFactor >= 1d && (annotation is InkAnnotation || annotation is ShapeAnnotation || annotation is FreeTextAnnotation))
                            {
                                annotationView.Scale = 1d / invertedZoomFactor;
                                newWidth = (bounds.Width * factor - 2 * strokeMargin) * invertedZoomFactor;
                                newHeight = (bounds.Height * factor - 2 * strokeMargin) * invertedZoomFactor;

                                // Signature ink records its width-to-height ratio from the PDF
                                // bounds, for SelectedAnnotationAspectRatio to keep while
                                // resizing; 150 by 50 gives 3.
                                if (annotation is InkAnnotation inkSignature && inkSignature.IsSignature)
                                {
                                    inkSignature.SetAspectRatio((float)(bounds.Width / bounds.Height));
                                }
                            }
                            else
                            {
                                // Stamps and sticky notes land here, so stamps are never
                                // zoom-scaled by this method, and a stamp's aspect ratio is
                                // refreshed every time it is added.
                                newWidth = bounds.Width * factor - 2 * strokeMargin;
                                newHeight = bounds.Height * factor - 2 * strokeMargin;
                                if (annotation is StampAnnotation stamp)
                                {
                                    stamp.SetAspectRatio((float)(bounds.Width / bounds.Height));
                                }
                            }
                        }
                        Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);
                        // Insertion and selection happen inside the callback given to
                        // DispatcherUtils.Dispatch; the canvas index is looked up inside the
                        // callback because Children may change before it runs.
                        DispatcherUtils.Dispatch(this, () =>
                        {
                            if (annotationCanvas != null && this.Children.Contains(annotationCanvas))
                            {
                                int canvasIndex = this.Children.IndexOf(annotationCanvas);
                                annotation.ZOrder = canvasIndex;
                                // While a drawing canvas exists, the view is inserted at the
                                // canvas's index and the model's ZOrder is updated to match,
                                // keeping the canvas on top.
                                AddAnnotationView(annotationView, (RectF)uiBounds, canvasIndex);

                                // While adding annotation view, if the dialog opens, the blur applies for the freeTextAnnotationView.
                                // So simulate the scale reset to apply the fix.
                                ViewUtils.PreserveQualityOnZoom(annotationView, ZoomFactor);
                            }
                            else
                            {
                                // Without a canvas, the model's stored ZOrder decides the
                                // insertion position, which the base AddAnnotationView handles.
                                AddAnnotationView(annotationView, (RectF)uiBounds, annotation.ZOrder);
                            }

                            // Models that arrive already selected are selected in the UI with the
                            // selection-changed event raised.
                            if (annotation.IsSelected)
                                this.Select(annotationView, true);
                        });
                    }

                    // To resolve null bounds issue for stamp annotation.
                    else
                    {
                        // Signature stamps created without bounds are measured and placed around
                        // their Position, and the resulting bounds are written back into the model
                        // in PDF units.
                        StampAnnotation? stamp = annotation as StampAnnotation;

                        if (stamp != null && stamp.IsSignature)
                        {
                            DispatcherUtils.Dispatch(this, () =>
                            {
                                int index = GetChildIndex(annotation.ZOrder);
                                Children.Insert(index, annotationView);
                                // Measuring with unbounded width and height gives the view's
                                // natural size, which becomes the layout size.
                                Size? desiredSize = annotationView.Measure(double.PositiveInfinity, double.PositiveInfinity);
                                double newX = stamp.Position.X * factor;
                                double newY = stamp.Position.Y * factor;
                                double newWidth = desiredSize.Value.Width;
                                double newHeight = desiredSize.Value.Height;
                                // Centers the view on the position. For example, Position (100,
                                // 100) with a factor of 1.5 maps to (150, 150); a desired size of
                                // 80 by 40 gives the rect (110, 130, 80, 40).
                                AbsoluteLayout.SetLayoutBounds(annotationView, new Rect(newX - newWidth / 2, newY - newHeight / 2, newWidth, newHeight));

                                // Converts back to PDF units after removing the selection margin.
                                // With a margin of 6 and a factor of 1.5, a desired width of 80
                                // gives (80 - 12) / 1.5 ≈ 45.3.
                                newWidth = (desiredSize.Value.Width - 2 * selectionMargin) / factor;
                                newHeight = (desiredSize.Value.Height - 2 * selectionMargin) / factor;

                                // Free-standing signatures get their origin by centering on
                                // Position; form-field signatures store an origin of 0, 0.
                                if (!stamp.IsFormFieldSignature)
                                {
                                    newX = stamp.Position.X - newWidth / 2;
                                    newY = stamp.Position.Y - newHeight / 2;
                                }
                                else
                                    newX = newY = 0;

                                stamp.SetBounds(new RectF((float)newX, (float)newY, (float)newWidth, (float)newHeight));
                                // The ratio is derived from the back-converted size, so it
                                // excludes the selection margin.
                                stamp.SetAspectRatio((float)(newWidth / newHeight));

                                if (annotation.IsSelected)
                                    this.Select(annotationView, true);
                            });
                        }
                    }

                    // Hidden models keep their view in the container, but with IsVisible off.
                    if (annotation.Hidden)
                        annotationView.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Selects the annotation view while adding an annotation.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        internal void SelectAnnotation(Annotation? annotation)
        {
            // Selection here deliberately passes raiseSelectionChangedEvent: false; views that are
            // not interactive graphics views are ignored.
            IAnnotationView? annotationView = GetAnnotationView(annotation);
            if(annotationView is InteractiveGraphicsView interactableView)
            {
                this.Select(interactableView, raiseSelectionChangedEvent: false);
            }
        }

        /// <summary>
        /// Deselect the annotation view.
        /// </summary>
        /// <param name="annotation"></param>
        internal void DeselectAnnotation(Annotation? annotation)
        {
            // Deselects only when a matching interactive view exists; a null or unknown annotation
            // does nothing.
            IAnnotationView? annotationView = GetAnnotationView(annotation);
            if (annotationView is InteractiveGraphicsView interactableView)
            {
                this.Deselect(interactableView);
            }
        }

        /// <summary>
        /// Deselect the redaction mark view.
        /// </summary>
        /// <param name="redactionMark"> Specifies the redaction mark value</param>
        internal void DeselectRedactionMark(RedactionMark? redactionMark)
        {
            // Looks the view up by mark reference and deselects it if it is interactive.
            View? redactionView = GetRedactionMarkView(redactionMark);
            if (redactionView is InteractiveGraphicsView interactableView)
            {
                this.Deselect(interactableView);
            }
        }

        /// <summary>
        /// Removes the view while clearing an specific redaction.
        /// </summary>
        /// <param name="redactionMark">The redaction value.</param>
        internal void RemoveRedactionMark(RedactionMark? redactionMark)
        {
            // Deselects before removal so the base selection never points at a view that is no
            // longer a child, then raises RedactionMarkRemoved and requests a new measure.
            View? redactionView = GetRedactionMarkView(redactionMark);
            if (redactionView != null)
            {
                if (SelectedAnnotationView == redactionView)
                {
                    Deselect(SelectedAnnotationView);
                }

                Children.Remove(redactionView);
                OnRedactionMarkRemoved(redactionMark!);
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Removes a form widget based on the specified widget
        /// </summary>
        /// <param name="formWidget">The widget representing the form field to remove</param>
        internal void RemoveFormWidget(Widget formWidget)
        {
            // Removes only a view built for this exact widget reference; unknown widgets are
            // ignored.
            FormWidgetView? formWidgetView = GetFormFieldWidgetView(formWidget);
            if (formWidgetView != null)
            {
                Children.Remove(formWidgetView);
            }
        }


        /// <summary>
        /// Removes the view while clearing an specific annotation.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        public void RemoveAnnotation(Annotation annotation)
        {
            // Removes the view whose model matches; when nothing matches, nothing changes.
            View? annotationView = this.GetAnnotationView(annotation) as View;

            if (annotationView != null)
            {
                Children.Remove(annotationView);
            }
        }

        /// <summary>
        /// Gets a form widget view for a specified widget
        /// </summary>
        /// <param name="formWidget">Specifies the widget representing the form field</param>

        internal FormWidgetView? GetFormFieldWidgetView(Widget formWidget)
        {
            // Linear scan of Children, returning the first form view whose Widget is the given
            // reference.
            IView? view = Children.Where(x => x is FormWidgetView && ((FormWidgetView)x).Widget == formWidget).FirstOrDefault();
            if (view != null && view is FormWidgetView result)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the redaction mark view for the redaction.
        /// </summary>
        /// <param name="redactionMark">The redaction value.</param>
        internal RedactionMarkView? GetRedactionMarkView(RedactionMark? redactionMark)
        {
            // Linear scan returning the first redaction view holding this mark, or null.
            IView? view = Children.Where(x => x is RedactionMarkView && ((RedactionMarkView)x).RedactionMark == redactionMark).FirstOrDefault();
            if (view != null && view is RedactionMarkView result)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the annotation view for the annotation.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        internal IAnnotationView? GetAnnotationView(Annotation? annotation)
        {
            // Linear scan returning the first child implementing IAnnotationView whose Annotation
            // equals the argument under ==. Many update paths in this class depend on this lookup.
            IView? view = Children.Where(x => x is IAnnotationView && ((IAnnotationView)x).Annotation == annotation).FirstOrDefault();
            if (view != null && view is IAnnotationView result)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Invokes when ink eraser thickness is changed.
        /// </summary>
        internal void InkEraserThicknessChanged()
        {
            // Resizes the eraser preview to a square of the new thickness while keeping its
            // top-left corner, then updates its drawn thickness. It does nothing when the eraser
            // view or Settings is missing.
            if (this.InkEraserView != null && Settings != null)
            {
                float x = (float)this.InkEraserView.Bounds.X;
                float y = (float)this.InkEraserView.Bounds.Y;
                float uiWidth = Settings.InkEraser.Thickness;
                float uiHeight = Settings.InkEraser.Thickness;
                AbsoluteLayout.SetLayoutBounds(this.InkEraserView, new Rect(x, y, uiWidth, uiHeight));

                // While changing the thickness, if the dialog opens, the blur applies for the inkEraserView.
                // So simulate the scale reset to apply the fix.
                ViewUtils.PreserveQualityOnZoom(this.InkEraserView, ZoomFactor);

                this.InkEraserView.Thickness = Settings.InkEraser.Thickness;
                this.InkEraserView.InvalidateDrawable();
            }
        }

        /// <summary>
        /// Sets annotations drawing mode and draw annotation
        /// </summary>
        internal void SetAnnotationMode(AnnotationMode annotationMode, InkAnnotation? unconfirmedInk = null)
        {
            // Ignores calls that repeat the current mode. On a real change it first closes any
            // combo box still in edit mode, then either ends drawing or starts a new drawing
            // canvas.
            if (this.annotationMode != annotationMode)
            {
                // Despite the variable names, this finds a combo box widget in edit mode, not a
                // text box.
                var textbox = Children.Where(child => child is ComboBoxWidgetView comboBoxView && comboBoxView.IsInEditMode).FirstOrDefault();
                if (textbox is ComboBoxWidgetView textBoxWidgetView)
                    textBoxWidgetView.IsInEditMode = false;

                this.annotationMode = annotationMode;

                switch (annotationMode)
                {
                    case AnnotationMode.None:
                    case AnnotationMode.Highlight:
                    case AnnotationMode.Underline:
                    case AnnotationMode.StrikeOut:
                    case AnnotationMode.Squiggly:
                    case AnnotationMode.InkEraser:
                    case AnnotationMode.FreeText:
                    case AnnotationMode.Stamp:
                    case AnnotationMode.StickyNote:
                    case AnnotationMode.Signature:
                        // Modes that are not drawn on a canvas (text markup, eraser, free text,
                        // stamp, sticky note, signature and None) remove any active canvas.
                        IsDrawingModeOn = false;
                        this.EndDrawingAnnotation();
                        break;
                    default:
                        // All remaining modes (ink and the shape modes) put a canvas on top to
                        // draw on.
                        IsDrawingModeOn = true;
                        this.StartDrawingAnnotation(annotationMode, unconfirmedInk);
                        break;
                }
            }
        }

        /// <summary>
        /// Start drawing redaction.
        /// </summary>
        internal void StartDrawingRedaction()
        {
            // Creates a redaction area canvas only when RedactionSettings exists and the current
            // canvas is not already one, so repeated calls add a single canvas.
            if (this.RedactionSettings != null && this.annotationCanvas is not RedactionAreaSelectionCanvas)
            {
                this.annotationCanvas = new RedactionAreaSelectionCanvas(this.RedactionSettings, this.PageNumber);
                (this.annotationCanvas as RedactionAreaSelectionCanvas)!.RedactionDrawingCompleted += OnRedactionDrawingCompleted;
                this.Children.Add(this.annotationCanvas);
            }
        }

        /// <summary>
        /// Start drawing annotation.
        /// </summary>
        internal void StartDrawingAnnotation(AnnotationMode annotationMode, InkAnnotation? unconfirmedInk = null)
        {
            // Removes the previous canvas first, so the container never holds two drawing
            // canvases.
            if (annotationCanvas != null && this.Children.Contains(this.annotationCanvas))
                this.Children.Remove(annotationCanvas);

            if (annotationMode == AnnotationMode.Ink)
            {
                if (Settings != null)
                {
                    // The ink canvas receives the unconfirmed ink, if any, so that drawing
                    // continues from it; completion comes back through
                    // InkCanvas_AnnotationDrawingCompleted.
                    InkCanvasExt inkCanvas = new InkCanvasExt(Settings, unconfirmedInk);
                    inkCanvas.AnnotationDrawingCompleted += this.InkCanvas_AnnotationDrawingCompleted;
                    this.annotationCanvas = inkCanvas;
                    this.Children.Add(this.annotationCanvas);
                }
            }
            else
            {
                // Square is the default for any mode not listed in the switch.
                ShapeType shapeType = ShapeType.Square;
                switch (annotationMode)
                {
                    case AnnotationMode.Square:
                        shapeType = ShapeType.Square;
                        break;
                    case AnnotationMode.Circle:
                        shapeType = ShapeType.Circle;
                        break;
                    case AnnotationMode.Line:
                        shapeType = ShapeType.Line;
                        break;
                    case AnnotationMode.Arrow:
                        shapeType = ShapeType.Arrow;
                        break;
                    case AnnotationMode.Polyline:
                        shapeType = ShapeType.Polyline;
                        break;
                    case AnnotationMode.Polygon:
                        shapeType = ShapeType.Polygon;
                        break;
                }

                if (Settings != null)
                {
                    // Completed shapes come back through ShapeCanvas_AnnotationDrawingCompleted.
                    ShapeCanvasExt shapeCanvas = new ShapeCanvasExt(Settings, shapeType);
                    shapeCanvas.AnnotationDrawingCompleted += this.ShapeCanvas_AnnotationDrawingCompleted;
                    this.annotationCanvas = shapeCanvas;
                    this.Children.Add(this.annotationCanvas);
                }
            }
        }

        /// <summary>
        /// Stamps the page number on the new model, builds and inserts its view through
        /// AddAnnotation, then reports the created view to the base through OnAnnotationViewAdded.
        /// </summary>
        private void InkCanvas_AnnotationDrawingCompleted(object? sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null)
                e.Annotation.PageNumber = PageNumber;
            AddAnnotation(e.Annotation!);
            OnAnnotationViewAdded(GetAnnotationView(e.Annotation) as InteractiveGraphicsView);
        }

        /// <summary>
        /// Reset InkCanvas's pointsCollection to have new added annotation with previous annotation without flickering
        /// </summary>
        internal void ResetInkCanvas()
        {
            // Acts only while in ink mode with an ink canvas present; other modes and canvases
            // ignore the call.
            if (annotationCanvas != null && annotationCanvas is InkCanvasExt inkCanvas && annotationMode == AnnotationMode.Ink)
            {
                inkCanvas.Reset();
            }
        }

        /// <summary>
        /// Clears InkCanvas's unconfirmed pointsCollection 
        /// </summary>
        internal void ClearUnConfirmedInk()
        {
            // Same guard as ResetInkCanvas: only an ink canvas in ink mode discards its
            // unconfirmed points.
            if (annotationCanvas != null && annotationCanvas is InkCanvasExt inkCanvas && annotationMode == AnnotationMode.Ink)
                inkCanvas.ClearUnConfirmedInk();
        }
        /// <summary>
        /// Rebuilds the view from scratch by removing it and adding it again, so every layout and
        /// z-order rule of AddAnnotation is applied anew.
        /// </summary>
        internal void ChangeHighlightProperty(Annotation annotation)
        {
            this.RemoveAnnotation(annotation);
            this.AddAnnotation(annotation);
        }

        /// <summary>
        /// Applies a model change to its view, chosen by the exact property name string; names that
        /// no branch matches may still reach the final catch-all branch, which redraws.
        /// </summary>
        internal void UpdateAnnotationView(Annotation annotation, string propertyToUpdate)
        {
            InteractiveGraphicsView? view = GetAnnotationView(annotation) as InteractiveGraphicsView;
            float factor = (float)this.PageSizeMultiplier;
            // Hiding a selected annotation deselects it first, so the hidden view does not keep
            // the selection.
            if (propertyToUpdate == "Hidden")
            {
                if (view != null && annotation != null)
                {
                    if (annotation.IsSelected)
                    {
                        this.DeselectAnnotation(annotation);
                    }

                    view.IsVisible = !annotation.Hidden;
                }
            }

            // Signature stamps relayout when their signature bounds change.
            if (annotation is StampAnnotation stamp && stamp.IsSignature && propertyToUpdate == "SignatureBounds")
                UpdateAnnotationBounds(annotation);

            // Bounding box changes relayout the view, then move line, polyline and polygon points
            // by the offset between the new box and the ChangingBounds snapshot.
            if (propertyToUpdate == "BoundingBox")
            {
                if (annotation != null)
                    UpdateAnnotationBounds(annotation);

                if (view is ShapeDrawableView shapeView)
                {
                    if (annotation is LineAnnotation line)
                    {
                        if (line.ChangingBounds.HasValue)
                        {
                            // Offsets are measured from the snapshot, not from the previous
                            // update. For example, ChangingBounds X 10 and a new BoundingBox X 25
                            // give dx 15, so a snapshot point X of 10 becomes 25 however many
                            // intermediate moves happened.
                            float dx = (float)(line.BoundingBox.X - line.ChangingBounds.Value.X);
                            float dy = (float)(line.BoundingBox.Y - line.ChangingBounds.Value.Y);
                            // Copies the snapshot points into a new array and keeps that copy as
                            // ChangingPoints, so later moves still start from the same snapshot.
                            float[] points = new float[4];
                            points[0] = line.ChangingPoints[0];
                            points[1] = line.ChangingPoints[1];
                            points[2] = line.ChangingPoints[2];
                            points[3] = line.ChangingPoints[3];
                            line.Points[0] = (float)(line.ChangingPoints[0] + dx);
                            line.Points[1] = (float)(line.ChangingPoints[1] + dy);
                            line.Points[2] = (float)(line.ChangingPoints[2] + dx);
                            line.Points[3] = (float)(line.ChangingPoints[3] + dy);
                            line.ChangingPoints = points;

                            // The view gets the moved points converted to layout units, for
                            // example a point at 25 with a factor of 1.5 becomes 37.5.
                            shapeView.LinePoints = new float[]{
                                (float)(line.Points[0] * factor),
                                (float)(line.Points[1] * factor),
                                (float)(line.Points[2] * factor),
                                (float)(line.Points[3] * factor)};
                        }
                    }
                    else if (annotation is PolylineAnnotation polyLine)
                    {
                        if (polyLine.ChangingBounds.HasValue)
                        {
                            // Same snapshot offset as for lines, applied to every polyline vertex;
                            // Points must have at least as many entries as the snapshot.
                            float dx = (float)(polyLine.BoundingBox.X - polyLine.ChangingBounds.Value.X);
                            float dy = (float)(polyLine.BoundingBox.Y - polyLine.ChangingBounds.Value.Y);
                            List<PointF> pts = new List<PointF>();
                            pts.AddRange(polyLine.ChangingPoints);

                            for (int i = 0; i < pts.Count; i++)
                            {
                                polyLine.Points[i] = new PointF((float)(pts[i].X + dx), (float)(pts[i].Y + dy));
                            }
                            // The new list keeps the snapshot as ChangingPoints for the next
                            // bounds move.
                            polyLine.ChangingPoints = pts;
                            List<PointF> points = new List<PointF>();
                            for (int i = 0; i < pts.Count; i++)
                            {
                                points.Add(new PointF((float)(polyLine.Points[i].X * factor), (float)(polyLine.Points[i].Y * factor)));
                            }

                            // Vertices are passed to the view already multiplied by the page size
                            // factor.
                            shapeView.PolylinePoints = points;
                        }
                    }
                    else if (annotation is PolygonAnnotation polygon)
                    {
                        if (polygon.ChangingBounds.HasValue)
                        {
                            // Polygons follow the same snapshot-offset scheme as polylines.
                            float dx = (float)(polygon.BoundingBox.X - polygon.ChangingBounds.Value.X);
                            float dy = (float)(polygon.BoundingBox.Y - polygon.ChangingBounds.Value.Y);
                            List<PointF> pts = new List<PointF>();
                            pts.AddRange(polygon.ChangingPoints);

                            for (int i = 0; i < pts.Count; i++)
                            {
                                polygon.Points[i] = new PointF((float)(pts[i].X + dx), (float)(pts[i].Y + dy));
                            }
                            polygon.ChangingPoints = pts;
                            List<PointF> points = new List<PointF>();
                            for (int i = 0; i < pts.Count; i++)
                            {
                                points.Add(new PointF((float)(polygon.Points[i].X * factor), (float)(polygon.Points[i].Y * factor)));
                            }

                            shapeView.PolylinePoints = points;
                        }
                    }
                }
            }
            else if (view != null)
            {
                // For all other property names, a view must exist; each annotation type handles
                // its own subset of names.
                if (annotation is InkAnnotation ink && propertyToUpdate == "PointsCollection")
                {
                    // Converts every stored ink value to layout units. For example, 10 with a
                    // factor of 1.5 becomes 15; stroke lists and their order are kept.
                    List<List<float>> updatedPoints = new List<List<float>>();

                    foreach (var points in ink.PointsCollection)
                    {
                        List<float> newPoints = new List<float>();
                        for (int i = 0; i < points.Count; i++)
                            newPoints.Add((float)(points[i] * this.PageSizeMultiplier));
                        updatedPoints.Add(newPoints);
                    }
                    (view as InkDrawableView)?.SetPointsCollection(updatedPoints);
                    view.InvalidateDrawable();

                    // Recomputes the layout rect only to store it as the ink view's InitialBounds;
                    // the view's layout bounds are not changed here.
                    int selectionMargin = AnnotationConstants.SelectionBorderMargin;
                    Rect bounds = (Rect)annotation.BoundingBox;
                    double strokeMargin = (ink.BorderWidth / 2f) * factor - selectionMargin;
                    double newX = bounds.X * factor + strokeMargin;
                    double newY = bounds.Y * factor + strokeMargin;

                    double newWidth, newHeight;

                    if (ZoomFactor >= 1f)
                    {
                        // Dividing by the view's current Scale undoes the 1/zoom shrink. With
                        // Scale 0.5, a width of 100 becomes 200, matching the zoomed layout size.
                        newWidth = (bounds.Width * factor - 2 * strokeMargin) / view.Scale;
                        newHeight = (bounds.Height * factor - 2 * strokeMargin) / view.Scale;
                    }
                    else
                    {
                        newWidth = bounds.Width * factor - 2 * strokeMargin;
                        newHeight = bounds.Height * factor - 2 * strokeMargin;
                    }

                    Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);
                    if (view is InkAnnotationView ann)
                        ann.InitialBounds = uiBounds;
                }
                else if (annotation is LineAnnotation l && (propertyToUpdate == "Points"))
                {
                    // New points recompute the bounds, relayout, and refresh the
                    // ChangingPoints/ChangingBounds snapshot that later bounding-box moves are
                    // measured from.
                    l.UpdateBounds();
                    UpdateAnnotationBounds(annotation);
                    l.ChangingPoints = l.Points;
                    l.ChangingBounds = l.BoundingBox;
                    if (view is ShapeDrawableView shape)
                        shape.LinePoints = new float[]{
                                (float)(l.Points[0] * factor),
                                (float)(l.Points[1] * factor),
                                (float)(l.Points[2] * factor),
                                (float)(l.Points[3] * factor)};
                }
                else if (annotation is PolylineAnnotation polyline && (propertyToUpdate == "Points"))
                {
                    polyline.UpdateBounds();
                    UpdateAnnotationBounds(annotation);
                    polyline.ChangingBounds = polyline.BoundingBox;
                    polyline.ChangingPoints = polyline.Points;
                    List<PointF> polypt = new List<PointF>();
                    // Copies only as many points as the view already draws, each converted to
                    // layout units.
                    if (view is ShapeDrawableView shape && shape.PolylinePoints is not null)
                    {
                        for (int i = 0; i < shape.PolylinePoints.Count; i++)
                            polypt.Add(new PointF((polyline.Points[i].X * factor), (polyline.Points[i].Y * factor)));

                        shape.PolylinePoints = polypt;
                    }

                    view.InvalidateDrawable();
                }
                else if (annotation is PolygonAnnotation polygon && (propertyToUpdate != "MarkAnnotationViewDirty"))
                {
                    if (propertyToUpdate == "Points")
                    {
                        polygon.UpdateBounds();
                        UpdateAnnotationBounds(annotation);
                        polygon.ChangingBounds = polygon.BoundingBox;
                        polygon.ChangingPoints = polygon.Points;
                        List<PointF> polypt = new List<PointF>();
                        if (view is ShapeDrawableView shape && shape.PolylinePoints is not null)
                        {
                            for (int i = 0; i < shape.PolylinePoints.Count; i++)
                                polypt.Add(new PointF((polygon.Points[i].X * factor), (polygon.Points[i].Y * factor)));

                            shape.PolylinePoints = polypt;
                        }

                        view.InvalidateDrawable();
                    }
                    else if (propertyToUpdate == "BorderStyle")
                    {
                        if (view is ShapeDrawableView shape)
                        {
                            // Converts the annotation's border style to the drawing view's own
                            // BorderStyle enum.
                            shape.BorderStyle = (Syncfusion.Maui.Core.Annotations.BorderStyle)polygon.BorderStyle;
                        }

                        view.InvalidateDrawable();
                    }
                    else if (propertyToUpdate == "BorderWidth")
                    {
                        // A new border width changes the stroke margin, so the bounds are
                        // recomputed and the view relaid out.
                        polygon.UpdateBounds();
                        UpdateAnnotationBounds(annotation);
                    }
                    else
                    {
                        view.InvalidateDrawable();
                    }
                }
                else if (annotation is LineAnnotation line && propertyToUpdate == "BorderWidth")
                {
                    // Line border width follows the same rule; other line properties fall to the
                    // catch-all branch.
                    line.UpdateBounds();
                    UpdateAnnotationBounds(annotation);
                }
                else if (annotation is PolylineAnnotation polylineAnnotation && propertyToUpdate == "BorderWidth")
                {
                    polylineAnnotation.UpdateBounds();
                    UpdateAnnotationBounds(annotation);
                }
                else if (annotation is SquareAnnotation square && propertyToUpdate == "BorderStyle")
                {
                    if (view is ShapeDrawableView shapeView)
                    {
                        shapeView.BorderStyle = (Syncfusion.Maui.Core.Annotations.BorderStyle)square.BorderStyle;
                    }

                    view.InvalidateDrawable();
                }
                else if (annotation is HighlightAnnotation highlight)
                {
                    TextMarkupAnnotationView? textMarkupAnnotationView = view as TextMarkupAnnotationView;
                    // Highlight fills use the color's alpha times Opacity times 0.3. For example,
                    // a fully opaque color at opacity 0.5 gives alpha 0.15.
                    if (propertyToUpdate == "Opacity" || propertyToUpdate == "Color")
                    {
                        // When the view is not a text markup view, comparing with a null count is
                        // false, so the loop is skipped.
                        for (int markupIndex = 0; markupIndex < textMarkupAnnotationView?.Children.Count; markupIndex++)
                        {
                            if (textMarkupAnnotationView.Children[markupIndex] is Path path)
                            {
                                path.BackgroundColor = annotation.Color.MultiplyAlpha(annotation.Opacity * 0.3f);
                            }
                        }
                    }
                    else if (propertyToUpdate == "IsLocked")
                    {
                        view.InvalidateDrawable();
                    }
                    else if (propertyToUpdate == "MarkAnnotationViewDirty" && annotation.MarkAnnotationViewDirty)
                    {
                        if (textMarkupAnnotationView is not null)
                        {
                            // Removes from the end so deleting a child does not shift the indices
                            // still to be visited.
                            for (int markupIndex = textMarkupAnnotationView.Children.Count - 1; markupIndex >= 0; markupIndex--)
                            {
                                if (textMarkupAnnotationView.Children[markupIndex] is Path)
                                    textMarkupAnnotationView.Children.RemoveAt(markupIndex);
                            }

                            // While changing annotation bounds, need to regenerate the markup annotations view.
                            textMarkupAnnotationView.DrawMarkupAnnotations(annotation);
                        }
                        // UpdateAnnotationBounds sets Scale for text markup in both cases: 1/zoom
                        // at or above 100%, and 1 below it.
                        if (this.ZoomFactor >= 1f)
                            UpdateAnnotationBounds(annotation);
                        else
                        {
                            view.Scale = 1d;
                            UpdateAnnotationBounds(annotation);
                        }

                        view.InvalidateDrawable();
                        ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                        annotation.SetMarkAnnotationViewDirty(false);
                    }
                }
                else if (annotation is UnderlineAnnotation || annotation is StrikeOutAnnotation)
                {
                    TextMarkupAnnotationView? textUnderlineView = view as TextMarkupAnnotationView;
                    // Underline and strikeout draw Line shapes whose fill and stroke use the full
                    // Opacity, without the highlight's 0.3 factor.
                    if (propertyToUpdate == "Opacity" || propertyToUpdate == "Color")
                    {
                        for (int markupIndex = 0; markupIndex < textUnderlineView?.Children.Count; markupIndex++)
                        {
                            if (textUnderlineView.Children[markupIndex] is Microsoft.Maui.Controls.Shapes.Line markupLine)
                            {
                                markupLine.BackgroundColor = annotation.Color.MultiplyAlpha(annotation.Opacity);
                                markupLine.Stroke = annotation.Color.MultiplyAlpha(annotation.Opacity);
                            }
                        }
                    }
                    else if (propertyToUpdate == "IsLocked")
                    {
                        view.InvalidateDrawable();
                    }
                    else if (propertyToUpdate == "MarkAnnotationViewDirty" && annotation.MarkAnnotationViewDirty)
                    {
                        if (textUnderlineView is not null)
                        {

                            // Only Line children are removed before redrawing; other children
                            // stay.
                            for (int markupIndex = textUnderlineView.Children.Count - 1; markupIndex >= 0; markupIndex--)
                            {
                                if (textUnderlineView.Children[markupIndex] is Microsoft.Maui.Controls.Shapes.Line)
                                    textUnderlineView.Children.RemoveAt(markupIndex);
                            }

                            // While changing annotation bounds, need to regenerate the markup annotations view.
                            textUnderlineView.DrawMarkupAnnotations(annotation);
                        }
                        if (this.ZoomFactor >= 1f)
                            UpdateAnnotationBounds(annotation);
                        else
                        {
                            view.Scale = 1d;
                            UpdateAnnotationBounds(annotation);
                        }

                        view.InvalidateDrawable();
                        ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                        annotation.SetMarkAnnotationViewDirty(false);
                    }
                }
                else if (annotation is SquigglyAnnotation squiggly)
                {
                    TextMarkupAnnotationView? textSquigglyAnnotationView = view as TextMarkupAnnotationView;
                    // Squiggly marks are Path strokes colored with the full Opacity.
                    if (propertyToUpdate == "Opacity" || propertyToUpdate == "Color")
                    {
                        for (int markupIndex = 0; markupIndex < textSquigglyAnnotationView?.Children.Count; markupIndex++)
                        {
                            if (textSquigglyAnnotationView.Children[markupIndex] is Path path)
                            {
                                path.Stroke = annotation.Color.MultiplyAlpha(annotation.Opacity);
                            }
                        }
                    }
                    else if (propertyToUpdate == "IsLocked")
                    {
                        view.InvalidateDrawable();
                    }
                    else if (propertyToUpdate == "MarkAnnotationViewDirty" && annotation.MarkAnnotationViewDirty)
                    {
                        if (textSquigglyAnnotationView is not null)
                        {
                            for (int markupIndex = textSquigglyAnnotationView.Children.Count - 1; markupIndex >= 0; markupIndex--)
                            {
                                if (textSquigglyAnnotationView.Children[markupIndex] is Path)
                                    textSquigglyAnnotationView.Children.RemoveAt(markupIndex);
                            }

                            // While changing annotation bounds, need to regenerate the markup annotations view.
                            textSquigglyAnnotationView.DrawMarkupAnnotations(annotation);
                        }
                        if (this.ZoomFactor >= 1f)
                            UpdateAnnotationBounds(annotation);
                        else
                        {
                            view.Scale = 1d;
                            UpdateAnnotationBounds(annotation);
                        }

                        view.InvalidateDrawable();
                        ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                        annotation.SetMarkAnnotationViewDirty(false);
                    }
                }
                else if (annotation is StickyNoteAnnotation stickyNote)
                {
                    StickyNoteAnnotationView? stickyNoteView = view as StickyNoteAnnotationView;

                    // The note's visual is the Grid at child 0; opacity is applied to that Grid,
                    // not to the whole view.
                    if (propertyToUpdate == "Opacity")
                    {
                        if (stickyNoteView?.Children.Count > 0)
                        {
                            Grid? stickyNoteItemView = stickyNoteView.Children[0] as Grid;
                            if (stickyNoteItemView != null)
                            {
                                stickyNoteItemView.Opacity = annotation.Opacity;
                            }
                        }
                    }
                    else if (propertyToUpdate == "Color")
                    {
                        if (stickyNoteView?.Children.Count > 0)
                        {
                            Grid? stickyNoteItemView = stickyNoteView.Children[0] as Grid;
                            if (stickyNoteItemView != null)
                            {
                                // The note's color fills the first child of that Grid when it is a
                                // Path.
                                Path? path = stickyNoteItemView.Children[0] as Path;
                                if (path != null)
                                {
                                    path.Fill = annotation.Color;
                                }
                            }
                        }
                    }
                    else if (propertyToUpdate == "Icon")
                    {
                        if (stickyNoteView?.Children.Count > 0)
                        {
                            Grid? stickyNoteItemView = stickyNoteView.Children[0] as Grid;
                            if (stickyNoteItemView != null)
                            {
                                // Changing the icon replaces the Grid, resets the model bounds to
                                // the default note size, and builds a new visual for it.
                                stickyNoteView.Children.Remove(stickyNoteItemView);
                                stickyNote.Bounds = stickyNote.GetDefualtStickyNoteSize();
                                stickyNoteView.Children.Add(stickyNoteView.GetStickyNoteView(stickyNote));
                            }
                        }
                    }
                    else if (propertyToUpdate == "Position")
                    {
                        // A moved note relayouts only if its view has content.
                        if (stickyNoteView?.Children.Count > 0)
                        {
                            UpdateAnnotationBounds(stickyNote);
                        }
                    }
                    else if (propertyToUpdate == "IsLocked")
                    {
                        view.InvalidateDrawable();
                    }
                }
                else if (annotation is FreeTextAnnotation freetext)
                {
                    FreeTextAnnotationView? freeTextView = view as FreeTextAnnotationView;
                    // Makes sure the edit view exists before applying any property other than the
                    // dirty flag or lock state.
                    if (freeTextView != null && !freeTextView.IsEditViewAdded && propertyToUpdate != "MarkAnnotationViewDirty" && propertyToUpdate != "IsLocked")
                    {
                        freeTextView.SetFreeTextEditView();
                    }

                    if (freeTextView?.Children.Count > 0)
                    {
                        // Expected layout: the outer Border at child 0 wraps an inner Border
                        // frame, which holds either a Label or, while editing, a CustomizedEditor.
                        Border? freeTextItem = freeTextView.Children[0] as Border;
                        if (freeTextItem != null)
                        {
                            Border? frameView = freeTextItem.Content as Border;
                            if (frameView != null)
                            {
                                if (propertyToUpdate == "Color")
                                {
                                    Label? label = frameView.Content as Label;
                                    if (label != null)
                                    {
                                        label.TextColor = freetext.Color;
                                    }
                                    else
                                    {
                                        CustomizedEditor? editor = frameView.Content as CustomizedEditor;
                                        if (editor != null)
                                        {
                                            editor.TextColor = freetext.Color;
                                        }
                                    }
                                }
                                else if (propertyToUpdate == "Text")
                                {
                                    Label? label = frameView.Content as Label;

                                    // Need updating the bounds when text is updated.
                                    if (label != null)
                                    {
                                        // New text is measured through GetConstraintTextBounds,
                                        // stored silently as the view's bounds, and then laid out.
                                        label.Text = freetext.Text;
                                        freeTextView.SetBoundsSilently(freeTextView.GetConstraintTextBounds(label));

                                        UpdateAnnotationBounds(annotation);
                                    }
                                    else
                                    {
                                        CustomizedEditor? editor = frameView.Content as CustomizedEditor;

                                        if (editor != null)
                                        {
                                            editor.Text = freetext.Text;
                                            freeTextView.SetBoundsSilently(freeTextView.GetConstraintTextBounds(editor));

                                            UpdateAnnotationBounds(annotation);
                                        }
                                    }
                                }
                                else if (propertyToUpdate == "FontSize")
                                {
                                    // Font size includes the zoom only when zoomed in. For
                                    // example, size 12 with a multiplier of 1.5 gives 36 at zoom
                                    // 2, and 18 at zoom 0.8.
                                    double fontFactor = (ZoomFactor > 1f) ? PageSizeMultiplier * ZoomFactor : PageSizeMultiplier;
                                    Label? label = frameView.Content as Label;
                                    if (label != null)
                                    {
                                        label.FontSize = freetext.FontSize * fontFactor;
                                    }
                                    else
                                    {
                                        CustomizedEditor? editor = frameView.Content as CustomizedEditor;
                                        if (editor != null)
                                        {
                                            editor.FontSize = freetext.FontSize * fontFactor;
                                        }
                                    }

                                    UpdateAnnotationBounds(annotation);
                                }
                                else if (propertyToUpdate == "BorderWidth")
                                {
                                    // Remove the child then set required property and then add it back so UI will be updated properly.
                                    // If we directly update the UI then it will render like the next element before changing this.
                                    freeTextView.Children.Remove(freeTextItem);
                                    // Thickness here is border width times PageSizeMultiplier
                                    // only, for example 2 × 1.5 = 3.
                                    double thickness = freetext.BorderWidth * PageSizeMultiplier;
                                    freeTextItem.StrokeThickness = thickness;
                                    freeTextView.Children.Add(freeTextItem);
                                    view.InvalidateDrawable();

                                    // While changing border width, if the dialog opens, the blur applies for the freeTextAnnotationView.
                                    // So simulate the scale reset to apply the fix.
                                    ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                                }
                                else if (propertyToUpdate == "BorderColor")
                                {
                                    freeTextItem.Stroke = freetext.BorderColor;
                                }
                                else if (propertyToUpdate == "FillColor")
                                {
                                    // The inner frame's stroke takes the fill color too, so the
                                    // frame's outline matches its fill.
                                    frameView.BackgroundColor = freetext.FillColor;
                                    frameView.Stroke = freetext.FillColor;
                                }
                                else if (propertyToUpdate == "Opacity")
                                {
                                    freeTextItem.Opacity = freetext.Opacity;
                                }
                                else if (propertyToUpdate == "IsLocked")
                                {
                                    view.InvalidateDrawable();
                                }
                                else if (propertyToUpdate == "MarkAnnotationViewDirty" && annotation.MarkAnnotationViewDirty)
                                {
                                    freeTextView.Children.Remove(freeTextItem);
                                    // Dirty updates include the zoom in the stroke. For example,
                                    // border 2, multiplier 1.5 and zoom 2 give 6, to match the
                                    // view being shrunk by 1/zoom.
                                    double thickness = freetext.BorderWidth * PageSizeMultiplier * ZoomFactor;
                                    freeTextItem.StrokeThickness = thickness;
                                    freeTextView.Children.Add(freeTextItem);

                                    if (this.ZoomFactor >= 1f)
                                    {
                                        // The inset equals margin minus border thickness, scaled
                                        // like the content. The hit tests in OnTapToSelect and
                                        // OnDoubleTap shrink the view rect by this same unscaled
                                        // difference.
                                        freeTextItem.Margin = (AnnotationConstants.SelectionBorderMargin - AnnotationConstants.SelectionBorderThickness) * PageSizeMultiplier * ZoomFactor;

                                        Label? label = frameView.Content as Label;
                                        if (label != null)
                                        {
                                            label.Text = freetext.Text;
                                            label.FontSize = freetext.FontSize * PageSizeMultiplier * ZoomFactor;

                                            UpdateAnnotationBounds(annotation);
                                        }
                                        else
                                        {
                                            CustomizedEditor? editor = frameView.Content as CustomizedEditor;
                                            if (editor != null)
                                            {
                                                editor.Text = freetext.Text;
                                                editor.FontSize = freetext.FontSize * PageSizeMultiplier * ZoomFactor;

                                                UpdateAnnotationBounds(annotation);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Below 100% zoom the inset is the plain margin, fonts
                                        // drop the zoom, and the view is reset to Scale 1 before a
                                        // final relayout.
                                        freeTextItem.Margin = AnnotationConstants.SelectionBorderMargin;

                                        Label? label = frameView.Content as Label;
                                        if (label != null)
                                        {
                                            label.Text = freetext.Text;
                                            label.FontSize = freetext.FontSize * PageSizeMultiplier;
                                            UpdateAnnotationBounds(annotation);
                                        }
                                        else
                                        {
                                            CustomizedEditor? editor = frameView.Content as CustomizedEditor;
                                            if (editor != null)
                                            {
                                                editor.Text = freetext.Text;
                                                editor.FontSize = freetext.FontSize * PageSizeMultiplier;
                                                UpdateAnnotationBounds(annotation);
                                            }
                                        }

                                        view.Scale = 1d;
                                        UpdateAnnotationBounds(annotation);
                                    }

                                    view.InvalidateDrawable();
                                    ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                                    annotation.SetMarkAnnotationViewDirty(false);
                                }
                            }
                        }
                        else
                        {
                            // A free text view without a Border child still relayouts and clears
                            // its dirty flag.
                            if (propertyToUpdate == "MarkAnnotationViewDirty" && annotation.MarkAnnotationViewDirty)
                            {
                                if (annotation != null)
                                {
                                    UpdateAnnotationBounds(freetext);
                                }
                                view.InvalidateDrawable();
                                ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                                annotation.SetMarkAnnotationViewDirty(false);
                            }
                        }

                    }
                }
                else
                {
                    // Stamps always resync the opacity of their custom view first, whatever
                    // property changed.
                    if (annotation is StampAnnotation stampAnnot && stampAnnot.View != null)
                        stampAnnot.View.Opacity = stampAnnot.Opacity;

                    // Replacing a custom stamp's view relayouts it, then calls CaptureImages
                    // before redrawing.
                    if (annotation is StampAnnotation stampAnnotation && stampAnnotation.IsCustomStamp &&
                        (propertyToUpdate == "CustomStampView" || propertyToUpdate == "View"))
                    {
                        StampAnnotationView? customStampView = view as StampAnnotationView;
                        if (customStampView != null && stampAnnotation.View != null)
                        {
                            customStampView.UpdateCustomView(stampAnnotation.View);

                            if (this.ZoomFactor >= 1f)
                                UpdateAnnotationBounds(annotation);
                            else
                            {
                                view.Scale = 1d;
                                UpdateAnnotationBounds(annotation);
                            }

                            customStampView.CaptureImages();
                            view.InvalidateDrawable();
                            ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                        }
                    }

                    //Once the zoom factor reached, that should be adjusted from the 100% because of zoom factor will be applied in 
                    // stroke thickness also once zoom factor more than 100%.
                    if ((annotation is ShapeAnnotation && view is ShapeAnnotationView) || (annotation is InkAnnotation && view is InkAnnotationView))
                    {
                        // At or above 100%, UpdateAnnotationBounds sets the 1/zoom Scale for
                        // shapes and for ink marked dirty; below 100% the scale is reset to 1
                        // first.
                        if (this.ZoomFactor >= 1f)
                            UpdateAnnotationBounds(annotation);
                        else
                        {
                            view.Scale = 1d;
                            UpdateAnnotationBounds(annotation);
                        }

                        ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
                    }

                    view.InvalidateDrawable();

                    // The catch-all branch still clears the dirty flag.
                    if (propertyToUpdate == "MarkAnnotationViewDirty")
                    {
                        if (annotation != null && annotation.MarkAnnotationViewDirty)
                            annotation.SetMarkAnnotationViewDirty(false);
                    }
                }
            }
            else if (view == null)
            {
                // With no view the dirty flag is cleared anyway, so it does not stay set for an
                // annotation that is not shown.
                if (propertyToUpdate == "MarkAnnotationViewDirty")
                {
                    if (annotation != null && annotation.MarkAnnotationViewDirty)
                        annotation.SetMarkAnnotationViewDirty(false);
                }
            }
        }

        /// <summary>
        /// Simulate the Scale to the normal, to resolve UI disturbance occurs while adding freetext.
        /// </summary>
        /// <param name="freetextView"></param>
        internal IAnnotationView ResetScaling(FreeTextAnnotationView? freetextView)
        {
            // Only for free text that was just added: the Border child is removed and re-added
            // with a zoomed stroke thickness, and at or above 100% its inset margin is also scaled
            // by zoom. The same view is returned.
            FreeTextAnnotationView? freeTextView = freetextView;
            if (freeTextView is not null && freeTextView.Annotation is FreeTextAnnotation annotation)
            {
                if (annotation.IsNewlyAdded)
                {
                    if (((FreeTextAnnotationView)freeTextView)?.Children.Count > 0)
                    {
                        Border? freeTextItem = ((FreeTextAnnotationView)freeTextView).Children[0] as Border;
                        if (freeTextItem != null)
                        {
                            Border? frameView = freeTextItem.Content as Border;
                            if (frameView != null)
                            {
                                ((FreeTextAnnotationView)freeTextView).Children.Remove(freeTextItem);
                                double thickness = (annotation).BorderWidth * PageSizeMultiplier * ZoomFactor;
                                freeTextItem.StrokeThickness = thickness;
                                ((FreeTextAnnotationView)freeTextView).Children.Add(freeTextItem);

                                if (this.ZoomFactor >= 1f)
                                {
                                    freeTextItem.Margin = (AnnotationConstants.SelectionBorderMargin - AnnotationConstants.SelectionBorderThickness) * PageSizeMultiplier * ZoomFactor;
                                }
                            }
                        }
                    }
                }
            }

            return freeTextView!;
        }

        /// <summary>
        /// Recomputes one annotation view's layout rect from its model bounds. It sets Scale where
        /// needed and applies the same stroke margin rules as AddAnnotation; unlike AddAnnotation,
        /// the zoom is not clamped to 1.
        /// </summary>
        internal void UpdateAnnotationBounds(Annotation? annotation)
        {
            IAnnotationView? view = GetAnnotationView(annotation);
            if (view is View annotView)
            {
                double factor = PageSizeMultiplier;
                int selectionMargin = AnnotationConstants.SelectionBorderMargin;
                Rect bounds = (Rect)annotation!.BoundingBox;
                double invertedZoomFactor = this.ZoomFactor;
                double strokeMargin = -selectionMargin;
                if (annotation is InkAnnotation ink)
                {
                    // Ink changes its Scale only when the model is marked dirty; otherwise the
                    // current Scale is kept and only the margin is computed.
                    if (view is InkAnnotationView inkView && annotation.MarkAnnotationViewDirty)
                    {
                        if (this.ZoomFactor >= 1f)
                        {
                            strokeMargin = (ink.BorderWidth / 2f) * factor - selectionMargin;
                            inkView.Scale = 1d / invertedZoomFactor;
                        }
                        else
                        {
                            strokeMargin = (ink.BorderWidth / 2f) * factor - selectionMargin;
                            inkView.Scale = 1d;
                        }
                    }
                    else
                    {
                        strokeMargin = (ink.BorderWidth / 2f) * factor - selectionMargin;
                    }
                }
                else if (annotation is FreeTextAnnotation freeText && (annotation.MarkAnnotationViewDirty || freeText.IsNewlyAdded))
                {
                    // Newly added free text first gets its border reset for zoom through
                    // ResetScaling.
                    if (freeText.IsNewlyAdded && view is FreeTextAnnotationView freetext)
                    {
                        view = ResetScaling(freetext);
                    }

                    if (view is FreeTextAnnotationView freeTextView)
                    {
                        strokeMargin = freeText.BorderWidth / 2f * factor - selectionMargin;
                        if (this.ZoomFactor >= 1f)
                        {
                            freeTextView.Scale = 1d / invertedZoomFactor;
                        }
                        else
                        {
                            freeTextView.Scale = 1d;
                        }
                    }
                }
                else if (annotation is HighlightAnnotation ||
                    annotation is StrikeOutAnnotation ||
                    annotation is UnderlineAnnotation ||
                    annotation is SquigglyAnnotation)
                {
                    if (view is TextMarkupAnnotationView textMarkupAnnotationView)
                    {
                        if (this.ZoomFactor >= 1f)
                        {
                            // The negative margin is divided by zoom without integer truncation.
                            // For example, a margin of 6 at zoom 2 gives -3.
                            strokeMargin = strokeMargin / invertedZoomFactor;
                            textMarkupAnnotationView.Scale = 1d / invertedZoomFactor;
                        }
                        else
                        {
                            strokeMargin = -selectionMargin;
                            textMarkupAnnotationView.Scale = 1d;
                        }
                    }
                }
                else if (annotation is ShapeAnnotation shape)
                {
                    // Shapes always use the border-based margin and are shrunk by 1/zoom at or
                    // above 100%.
                    strokeMargin = (shape.BorderWidth / 2f) * factor - selectionMargin;
                    ShapeAnnotationView? shapeAnnotationView = view as ShapeAnnotationView;

                    if (shapeAnnotationView is not null)
                    {
                        if (this.ZoomFactor >= 1f)
                        {
                            shapeAnnotationView.Scale = 1d / invertedZoomFactor;
                        }
                        else
                        {
                            shapeAnnotationView.Scale = 1d;
                        }
                    }
                }

                // Origin = PDF position × factor + stroke margin, for example 100 × 1.5 + (-4) =
                // 146.
                double newX = bounds.X * factor + strokeMargin;
                double newY = bounds.Y * factor + strokeMargin;
                double newWidth, newHeight;
                if ((annotation is ShapeAnnotation || annotation is InkAnnotation ||
                    annotation is FreeTextAnnotation || annotation is SquigglyAnnotation ||
                    annotation is HighlightAnnotation || annotation is UnderlineAnnotation ||
                    annotation is StrikeOutAnnotation))
                {
                    // The listed types are laid out at zoomed size. For example, width 100, factor
                    // 1, margin -4 and zoom 2 give (100 + 8) × 2 = 216 with Scale 0.5.
                    if (invertedZoomFactor >= 1d)
                    {
                        newWidth = (bounds.Width * factor - 2 * strokeMargin) * invertedZoomFactor;
                        newHeight = (bounds.Height * factor - 2 * strokeMargin) * invertedZoomFactor;
                    }
                    else
                    {
                        newWidth = bounds.Width * factor - 2 * strokeMargin;
                        newHeight = bounds.Height * factor - 2 * strokeMargin;
                    }
                }
                else
                {
                    // Stamps, sticky notes and other types use the unzoomed size.
                    newWidth = bounds.Width * factor - 2 * strokeMargin;
                    newHeight = bounds.Height * factor - 2 * strokeMargin;
                }

                Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);
                AbsoluteLayout.SetLayoutBounds(annotView, uiBounds);
            }
        }

        /// <summary>
        /// Same geometry as AddRedactionMark, except the zoom is not clamped, so below 100% the
        /// view keeps Scale 1 and its unzoomed size.
        /// </summary>
        internal void UpdateRedactionBounds(RedactionMark? redactionMark)
        {
            RedactionMarkView? view = GetRedactionMarkView(redactionMark);
            if (view != null)
            {
                double factor = PageSizeMultiplier;
                int selectionMargin = AnnotationConstants.SelectionBorderMargin;
                RectF bounds = redactionMark!.Bounds;
                double invertedZoomFactor = ZoomFactor;
                double strokeMargin = (redactionMark.StrokeThickness / 2f) * factor - selectionMargin;
                double newX = bounds.X * factor + strokeMargin;
                double newY = bounds.Y * factor + strokeMargin;
                double newWidth = bounds.Width * factor - 2 * strokeMargin;
                double newHeight = bounds.Height * factor - 2 * strokeMargin;

                if (invertedZoomFactor >= 1d)
                {
                    view.Scale = 1d / invertedZoomFactor;
                    newWidth *= invertedZoomFactor;
                    newHeight *= invertedZoomFactor;
                }
                else
                {
                    view.Scale = 1d;
                }

                Rect uiBounds = new Rect(newX, newY, newWidth, newHeight);

                AbsoluteLayout.SetLayoutBounds(view, uiBounds);
                view.InvalidateDrawable();
                ViewUtils.PreserveQualityOnZoom(view, ZoomFactor);
            }
        }

        /// <summary>
        /// Ignores a completion without a mark. Otherwise it adds the view, tells the parent page
        /// that area redaction finished, and then raises RedactionMarkAdded.
        /// </summary>
        private void OnRedactionDrawingCompleted(object? sender, RedactionEventArgs e)
        {
            if (e.RedactionMark == null)
                return;

            AddRedactionMark(e.RedactionMark);
            if (this.Parent is PdfPageView pageView)
            {
                pageView.AreaRedactionCompleted();
            }

            OnRedactionMarkAdded(e.RedactionMark);
        }

        /// <summary>
        /// Shape completion follows the same path as ink: page number, view insertion, then the
        /// OnAnnotationViewAdded notification.
        /// </summary>
        private void ShapeCanvas_AnnotationDrawingCompleted(object? sender, AnnotationEventArgs e)
        {
            if (e.Annotation != null)
                e.Annotation.PageNumber = PageNumber;
            AddAnnotation(e.Annotation!);
            OnAnnotationViewAdded(GetAnnotationView(e.Annotation) as InteractiveGraphicsView);
        }

        /// <summary>
        /// Removes and forgets the canvas; with no canvas it only resets the field to null.
        /// </summary>
        internal void EndDrawingAnnotation()
        {
            if (annotationCanvas != null)
                Children.Remove(annotationCanvas);

            annotationCanvas = null;
        }

        /// <summary>
        /// Tap handler used by the base for selection. Every path returns false; the work is done
        /// through side effects on free text, the parent page, form widgets and selection.
        /// </summary>
        internal override bool OnTapToSelect(TapEventArgs e)
        {
            
            // Copies the current zoom into the shared static AnnotationConstants.ZoomFactor, which
            // every container reads, before anything else.
            if (viewportManager != null)
                AnnotationConstants.ZoomFactor = viewportManager.ZoomFactor;

            // Taps are ignored while any dialog is open, and also in free text mode.
            if (DialogBase.IsAnyDialogOpen)
                return false;

            if (this.annotationMode == AnnotationMode.FreeText)
            {
                return false;
            }

            // Tapped is raised for every tap that passes the two early checks, before any editing
            // or selection logic.
            this.Tapped?.Invoke(this, e);

            Point effectiveTapPoint = e.TapPoint;
            // Need to end editing the free text if click to end.
            // Mentioning condition to check if the change has been initiated as we don't want to end the editing mode before the font size change.
            if (ActiveFreeText is FreeTextView freetextView)
            {
                // Shrinks the free text's bounds by margin minus border thickness on each side.
                // For example, with an inset of 4, (100, 100, 200, 50) becomes (104, 104, 192,
                // 42).
                Rect uiBounds = freetextView.Bounds;

                float borderThickness = AnnotationConstants.SelectionBorderThickness;
                float selectionMargin = AnnotationConstants.SelectionBorderMargin;
                float xPos = (float)uiBounds.X + (selectionMargin - borderThickness);
                float yPos = (float)uiBounds.Y + (selectionMargin - borderThickness);
                float width = (float)(uiBounds.Width - 2 * (selectionMargin - borderThickness));
                float height = (float)(uiBounds.Height - 2 * (selectionMargin - borderThickness));

                RectF bounds = new RectF(xPos, yPos, width, height);

                if (((FreeTextView)ActiveFreeText).Children[0] is Border freetextItem)
                {
                    if (freetextItem.Content is Border frameView)
                    {
                        if (frameView.Content is CustomizedEditor freetextEditor)
                        {
                            // A tap outside the text area commits the edit and clears
                            // ActiveFreeText; a tap inside keeps editing, moves a focused cursor
                            // to the end of the text, and stops.
                            if (!bounds.Contains((PointF)effectiveTapPoint))
                            {
                                this.DisableEditingMode(freetextView);
                                this.ActiveFreeText = null;
                            }
                            else
                            {
                                if (freetextEditor.IsFocused)
                                {
                                    freetextEditor.CursorPosition = freetextEditor.Text.Length;
                                }
                                return false;
                            }
                        }
                    }
                }
            }

            // The parent page gets the tap first; IsHyperlinkClickHandled is true only while
            // pageView.OnTapped runs.
            if (Parent is PdfPageView pageView)
            {
                //Form field tap handling
                IsHyperlinkClickHandled = true;
                bool isTapped = pageView.OnTapped(e);
                IsHyperlinkClickHandled = false;
                if (!isTapped)
                {
                    // A tap inside an open combo box list is forwarded to that list in its own
                    // coordinates, and nothing else handles the tap.
                    var inEditComboBox = Children.Where(child => child is ComboBoxListView comboBoxView && comboBoxView.Bounds.Contains(effectiveTapPoint) && comboBoxView.IsInEditMode);
                    if (inEditComboBox == null || inEditComboBox.Any())
                    {
                        if (inEditComboBox != null && inEditComboBox.First() is ComboBoxListView comboBoxListView)
                        {
                            // Example: list bounds at (50, 300) and a tap at (70, 320) give the
                            // local point (20, 20).
                            Point scaledTapPoint = new Point(effectiveTapPoint.X - comboBoxListView.Bounds.X, effectiveTapPoint.Y - comboBoxListView.Bounds.Y);
                            comboBoxListView.OnTap(scaledTapPoint);
                        }

                        return false;
                    }

                    // The base selection result decides whether a pending signature is placed:
                    // with nothing selected and a current signature item, OnTapToAddSignature is
                    // raised.
                    bool isTappedSignatureAnnotation = base.OnTapToSelect(e);
                    if (!isTappedSignatureAnnotation && SignatureHelper.CurrentSignatureItem != null)
                    {
                        this.OnTapToAddSignature?.Invoke(this, e);
                    }

                    // Hidden annotations are deselected right away, and the tap counts as not
                    // having selected anything.
                    if (isTappedSignatureAnnotation && this.SelectedAnnotationView is IAnnotationView selectedAnnotView && selectedAnnotView.Annotation.Hidden)
                    {
                        // Does not allow to select the hidden annotation.
                        Deselect(SelectedAnnotationView);
                        isTappedSignatureAnnotation = false;
                    }

                    // Selecting an editable free text that has no edit view yet creates the edit
                    // view and relayouts the annotation.
                    if (this.SelectedAnnotationView is FreeTextAnnotationView freeTextView && !freeTextView.IsEditViewAdded && 
                       (Settings != null && Settings.CanEdit(freeTextView.Annotation)))
                    {
                        freeTextView.SetFreeTextEditView();
                        UpdateAnnotationBounds(freeTextView.Annotation);
                    }

                    // Form widgets receive taps only in AnnotationMode.None and only when no
                    // annotation took the tap.
                    if (!isTappedSignatureAnnotation && this.annotationMode == AnnotationMode.None)
                    {
                        IView? tappedView = null;
                        var widgetsContainsPoint = Children.Where(child => child is FormWidgetView childView && childView.Bounds.Contains(effectiveTapPoint));

                        if (widgetsContainsPoint != null && widgetsContainsPoint.Count() > 0)
                        {
                            // Exactly one widget must contain the point; taps where widgets
                            // overlap are passed to none of them.
                            if (widgetsContainsPoint.Count() == 1)
                                tappedView = widgetsContainsPoint.FirstOrDefault();

                            if (tappedView is not null && tappedView is FormWidgetView tappedWidgetView)
                            {
                                // Read-only and hidden fields consume the tap without any action.
                                if (tappedWidgetView.Widget.Field.ReadOnly)
                                    return false;

                                if (tappedWidgetView.Widget.Field.IsHidden)
                                    return false;

                                if (this.Parent is PdfPageView view)
                                    view.OnFormFieldTapped(tappedWidgetView.Widget);

                                // The widget receives the tap in its own coordinates, then gets
                                // focus; its combo list is brought forward and other list or combo
                                // boxes leave edit mode.
                                Point scaledTapPoint = new Point(effectiveTapPoint.X - tappedWidgetView.Bounds.X, effectiveTapPoint.Y - tappedWidgetView.Bounds.Y);
                                ((FormWidgetView)tappedWidgetView).OnTap(scaledTapPoint);
                                ((FormWidgetView)tappedWidgetView).Focus();
                                SetComboBoxListViewZIndex(tappedWidgetView);
                                ResetListBoxFormFieldState(effectiveTapPoint);
                                ResetComboBoxFormFieldState(effectiveTapPoint);
                                return false;
                            }
                        }
                    }
                }

                // Reached when the page handled the tap or no widget path returned; list and combo
                // boxes that are away from the tap leave edit mode.
                this.ResetListBoxFormFieldState(effectiveTapPoint);
                this.ResetComboBoxFormFieldState(effectiveTapPoint);
            }

            return false;
        }

        /// <summary>
        /// Switches off edit mode on every list box widget whose bounds do not contain the point.
        /// </summary>
        private void ResetListBoxFormFieldState(Point scaledPoint)
        {
            var listBoxControls = Children.Where(child => child is FormWidgetView && child is ListBoxWidgetView listBoxView && !listBoxView.Bounds.Contains(scaledPoint));
            
            if (listBoxControls != null && listBoxControls.Count() > 0)
            {
                foreach (ListBoxWidgetView listBoxWidget in listBoxControls)
                {
                    listBoxWidget.IsInEditMode = false;
                }
            }
        }

        /// <summary>
        /// Combo boxes outside the point stay in edit mode when the tap lands inside their
        /// drop-down rect, so choosing from an open list does not close it first.
        /// </summary>
        private void ResetComboBoxFormFieldState(Point scaledPoint)
        {
            var comboBoxControls = Children.Where(child => child is FormWidgetView && child is ComboBoxWidgetView combBoxView && !combBoxView.Bounds.Contains(scaledPoint));

            if (comboBoxControls != null && comboBoxControls.Count() > 0)
            {
                foreach (ComboBoxWidgetView comboBoxWidget in comboBoxControls)
                {
                    var field = comboBoxWidget.Widget.Field as ComboBoxFormField;
                    if (field != null)
                    {
                        Rect dropdownRect = GetComboBoxListViewBounds(field, comboBoxWidget.Bounds);
                        if (comboBoxWidget.IsInEditMode && !dropdownRect.Contains(scaledPoint))
                        {
                            comboBoxWidget.IsInEditMode = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set comboBox list view's position to Z-order 0
        /// </summary>
        private void SetComboBoxListViewZIndex(FormWidgetView tappedView)
        {
            // Captured before removal, so inserting at this index after removing one child puts
            // the list last. For example, with 5 children the index is 4; after removal 4 remain
            // and the insert at 4 appends.
            int lastIndex = Children.Count - 1;

            if(tappedView.Widget.Field is ComboBoxFormField comboField)
            {
                var cblistviewBounds = GetComboBoxListViewBounds(comboField, tappedView.Bounds);

                // The list view is found by exact bounds equality with the rect computed for the
                // tapped widget; if several match, the last one wins.
                var result = Children.Where(child => child is ComboBoxListView listView && listView.Bounds == cblistviewBounds);
                ComboBoxListView? cblListView = null;
                foreach (ComboBoxListView combolist in result)
                {
                    cblListView = combolist;
                }

                if (cblListView != null)
                {
                    Children.Remove(cblListView);
                    Children.Insert(lastIndex, cblListView);
                }
            }
        }

        /// <summary>
        /// To close the comboBoxListView when clicking outer area
        /// </summary>
        internal void CloseAllComboBoxListView()
        {
            // Inside a DispatcherUtils.Dispatch callback, switches every combo box widget still in
            // edit mode out of it.
            DispatcherUtils.Dispatch(this, () =>
            {
                var comboBoxControl = Children.Where(child => child is FormWidgetView && child is ComboBoxWidgetView);
                if (comboBoxControl != null && comboBoxControl.Count() > 0)
                {
                    foreach (ComboBoxWidgetView comboBoxView in comboBoxControl)
                    {
                        if (comboBoxView.IsInEditMode)
                            comboBoxView.IsInEditMode = false;
                    }
                }
            });
        }

        /// <summary>
        /// Drops the manager, the settings and the three event handlers, then removes all children
        /// and calls the base Clear. The redaction and text-field events keep their subscribers.
        /// </summary>
        internal void Unload()
        {
            if (viewportManager != null)
                viewportManager = null;
            if (Settings != null)
                Settings = null;
            this.Tapped = null;
            this.OnTapToAddSignature = null;
            this.Touched = null;
            this.Children.Clear();
            this.Clear();
        }

        internal void UnfocusFormFields()
        {
            // Text boxes lose focus and list or combo boxes leave edit mode; other widget kinds
            // are left unchanged.
            var controls = Children.Where(child => child is FormWidgetView);

            foreach (var children in controls)
            {
                if (children is TextBoxWidgetView textBoxWidgetView)
                    textBoxWidgetView.RemoveFocus();
                else if (children is ListBoxWidgetView listBoxWidget)
                    listBoxWidget.IsInEditMode = false;
                else if (children is ComboBoxWidgetView comboBoxWidget)
                    comboBoxWidget.IsInEditMode = false;
            }
        }

        /// <summary>
        /// Invoked when double tap performed.
        /// </summary>
        /// <param name="e">TapEventArgs.</param>
        public void OnDoubleTap(TapEventArgs e)
        {
            // Children are checked in order, and the first sticky note or selected editable free
            // text containing the point handles the double tap.
            double currentZoomFactor = this.ZoomFactor;
            Point tapPoint = e.TapPoint;
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is StickyNoteAnnotationView annotationView)
                {
                    // Sticky note insets are divided by zoom, because the note is drawn at 1/zoom
                    // scale. At zoom 2, an inset of 4 becomes 2.
                    var bounds = GetUnscalableStickyAnnotationBounds(annotationView.Bounds);
                    float borderThickness = (float)(AnnotationConstants.SelectionBorderThickness / currentZoomFactor);
                    float selectionMargin = (float)(AnnotationConstants.SelectionBorderMargin / currentZoomFactor);
                    float xPos = (float)bounds.X + (selectionMargin - borderThickness);
                    float yPos = (float)bounds.Y + (selectionMargin - borderThickness);
                    float width = (float)(bounds.Width - 2 * (selectionMargin - borderThickness));
                    float height = (float)(bounds.Height - 2 * (selectionMargin - borderThickness));

                    Rect newBounds = new Rect(xPos, yPos, width, height);
                    if (newBounds.Contains(tapPoint))
                    {
                        if (Parent is PdfPageView pdfPageView)
                        {
                            pdfPageView.OnStickyNoteDoubleTapped(annotationView.Annotation);
                        }

                        return;
                    }
                }
                else if (Children[i] is FreeTextAnnotationView freeTextView)
                {
                    // Free text uses unscaled insets and must already be selected and editable
                    // before double tap switches it into the editor.
                    float borderThickness = AnnotationConstants.SelectionBorderThickness;
                    float selectionMargin = AnnotationConstants.SelectionBorderMargin;
                    float xPos = (float)freeTextView.Bounds.X + (selectionMargin - borderThickness);
                    float yPos = (float)freeTextView.Bounds.Y + (selectionMargin - borderThickness);
                    float width = (float)(freeTextView.Bounds.Width - 2 * (selectionMargin - borderThickness));
                    float height = (float)(freeTextView.Bounds.Height - 2 * (selectionMargin - borderThickness));

                    Rect newBounds = new Rect(xPos, yPos, width, height);
                    if (newBounds.Contains(tapPoint) && freeTextView.Annotation.IsSelected)
                    {
                        if(freeTextView.Annotation is FreeTextAnnotation editableAnnotation && (Settings != null && Settings.CanEdit(editableAnnotation)))
                        {
                            ActiveFreeText = freeTextView;
                            this.EnableEditingMode(freeTextView);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the editing mode to add/edit the free text.
        /// </summary>
        /// <param name="freeTextView"></param>
        private void EnableEditingMode(FreeTextAnnotationView freeTextView)
        {
            // Only a free text showing a Label is converted; if it already holds an editor,
            // nothing happens. The Label's text and styling are copied into a new editor that
            // replaces the frame.
            if (((FreeTextAnnotationView)freeTextView)?.Children[0] is Border freeTextItem &&
             freeTextItem.Content is Border frameView && frameView.Content is Label label)
            {
                CustomizedEditor editor = CreateCustomizedEditor(label);

                // Add event for when focus is lost.
                editor.Unfocused += this.Editor_Unfocused;
                // These three handlers are removed again in CreateLabelFrame when editing ends.
                editor.ParentChanged += this.Editor_ParentChanged;
                editor.Completed += this.OnTextEntered;

                // SelectAllOnFocus is turned off before the editor is inserted; selection is
                // handled by Editor_ParentChanged instead.
                editor.SelectAllOnFocus = false;
                Border editorFrame = (CreateEditorFrame(frameView, editor));

                // Padding is zeroed so the editor frame fills the outer Border.
                freeTextItem.Padding = 0;
                freeTextItem.Content = editorFrame;

            }
        }

        /// <summary>
        /// Runs only once the editor is attached to a parent.
        /// </summary>
        private async void Editor_ParentChanged(object? sender, EventArgs e)
        {
            if (sender is Editor editor && editor.Parent != null)
            {
                // The delay then and adjusting the cursor position to end of the text;
                // are actually used to set the focus to the editor and place the cursor after.
                await Task.Delay(10);
                editor.SelectionLength = editor.Text.Length;
                editor.Focus();
            }
        }

        /// <summary>
        /// Copies text, font, alignment and color from the label, so switching to editing keeps the
        /// same look. AutoSize lets the editor grow as text is typed.
        /// </summary>
        private CustomizedEditor CreateCustomizedEditor(Label label)
        {
            CustomizedEditor editor = new CustomizedEditor();
            editor.Background = Colors.Transparent;
            editor.Text = label.Text;
            editor.FontFamily = label.FontFamily;
            editor.FontSize = label.FontSize;
            editor.AutoSize = EditorAutoSizeOption.TextChanges;
            editor.VerticalTextAlignment = label.VerticalTextAlignment;
            editor.TextColor = label.TextColor;
            return editor;
        }

        /// <summary>
        /// Negative padding pulls the editor slightly outward, and the stroke reuses the background
        /// color so no separate outline shows.
        /// </summary>
        private Border CreateEditorFrame(Border frame, CustomizedEditor editor)
        {
            Border editorFrame = new Border
            {
                Padding = new Microsoft.Maui.Thickness(bottom: -4, left: -2, top: -2, right: -2)

            };
            editorFrame.BackgroundColor = frame.BackgroundColor;
            editorFrame.Stroke = frame.BackgroundColor;
            editorFrame.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = 0
            };

            editorFrame.Content = editor;
            return editorFrame;
        }

        /// <summary>
        /// The event will be triggered when the return key is pressed on desktop.
        /// </summary>
        /// <param name="sender">The editor.</param>
        /// <param name="e">The event args.</param>
        private void OnTextEntered(object? sender, EventArgs e)
        {
            // Pressing return commits the active free text and clears ActiveFreeText, the same way
            // a tap outside it does.
            if (this.ActiveFreeText is IAnnotationView activeFreeText && activeFreeText.Annotation is FreeTextAnnotation annotation)
            {
                CustomizedEditor? editor = sender as CustomizedEditor;
                if (editor != null)
                {
                    FreeTextView? currentActiveText = this.ActiveFreeText as FreeTextView;
                    if (currentActiveText != null)
                    {
                        this.DisableEditingMode(currentActiveText!);
                        this.ActiveFreeText = null;
                    }
                }
            }
        }

        /// <summary>
        /// Disables the editing mode for the specified free text view.
        /// </summary>
        /// <param name="view">The FreeTextView whose editing mode is to be disabled.</param>
        internal void DisableEditingMode(FreeTextView view)
        {
            // Swaps the editor back to a label frame and marks the annotation as no longer newly
            // added. Unconfirmed annotations also go through UpdateAnnotationView with "Text" so
            // their bounds follow the new text; confirmed ones only take the text.
            if (((FreeTextView)view)?.Children[0] is Border freeTextItem)
            {
                if (freeTextItem.Content is Border frameView)
                {
                    if (frameView.Content is Editor editor)
                    {
                        freeTextItem.Padding = 0;
                        if (view is FreeTextAnnotationView freeText)
                        {
                            freeTextItem.Content = CreateLabelFrame(freeText, editor, frameView);
                            if (freeText.Annotation is FreeTextAnnotation annotation)
                            {
                                annotation.IsNewlyAdded = false;
                                if (!annotation.IsConfirmed)
                                {
                                    // SetText is called only when the text actually changed.
                                    if (annotation.Text != editor.Text)
                                        annotation.SetText(editor.Text);
                                    UpdateAnnotationView(annotation, "Text");
                                }
                                else
                                {
                                    if (annotation.Text != editor.Text)
                                        annotation.SetText(editor.Text);
                                }
                            }
                        }
                    }
                }
            }
        }

        private Border CreateLabelFrame(FreeTextAnnotationView view, Editor editor, Border frame)
        {
            // Detaching the handlers before Unfocus keeps Editor_Unfocused from pulling focus back
            // to an editor that is being replaced.
            editor.Unfocused -= this.Editor_Unfocused;
            editor.ParentChanged -= this.Editor_ParentChanged;
            editor.Completed -= this.OnTextEntered;
            editor.Unfocus();

            // The label keeps the editor's final text, size, font and color.
            Label editorText = view.GetLabel(editor.Text, editor.FontSize, editor.FontFamily, editor.TextColor);

            Border editorFrame = new Border();
            editorFrame.Content = editorText;
            editorFrame.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = 0
            };
            editorFrame.Padding = 0;
            editorFrame.HorizontalOptions = LayoutOptions.Fill;
            editorFrame.BackgroundColor = frame.BackgroundColor;
            editorFrame.Stroke = frame.BackgroundColor;
            return editorFrame;
        }

        private async void Editor_Unfocused(object? sender, FocusEventArgs e)
        {

            // While subscribed, losing focus puts focus back after 10 ms, so the editor keeps
            // focus until DisableEditingMode detaches this handler.
            if (sender is CustomizedEditor editor)
            {
                await Task.Delay(10);
                editor.Focus();
            }
        }

        public void OnLongPress(LongPressEventArgs e)
        {
            // Records where the long press happened.
            longPressedPoint = e.TouchPoint;
        }

        /// <summary>
        /// Per-type hit test used by base selection: nothing is selectable in eraser mode;
        /// redaction and text markup need a hit on one of their placed child rects; free text and
        /// sticky notes use their full bounds; everything else uses the base rule.
        /// </summary>
        internal override bool CanSelectAnnotationOnTap(IView annotationView, Point scaledPoint)
        {
            // Do not select any annotations if the ink eraser mode is active.
            if (this.Parent is PdfPageView pageView &&
               pageView.GetAnnotationMode() == AnnotationMode.InkEraser)
            {
                return false;
            }

            // Checks whether any specific area (or) text is present in the particular spot where the tap is done.
            if (annotationView is RedactionMarkView)
            {
                // Redaction child rects are in the view's own coordinates, so the tap is converted
                // with GetLocalPoint before testing each rect.
                foreach (var child in ((RedactionMarkView)annotationView).ChildPlacedPageBounds)
                {
                    Point localPoint = GetLocalPoint((RedactionMarkView)annotationView, scaledPoint);
                    if (child.Contains(localPoint))
                    {
                        return true;
                    }
                }
                return false;

            }
            // Selection has been provided for textmarkup annotations when tapping the text rect.
            else if (annotationView is TextMarkupAnnotationView markupView)
            {
                if (markupView.Children != null && markupView.Children.Count > 0)
                {
                    // Markup child rects are compared with the container point directly, without
                    // conversion to view coordinates.
                    for (int i = 0; i < markupView.ChildPlacedPageBounds.Count; i++)
                    {
                        if (markupView.ChildPlacedPageBounds[i].Contains(scaledPoint))
                            return true;
                    }
                }
                return false;

            }
            else if(annotationView is FreeTextAnnotationView)
            {
                if (((FreeTextAnnotationView)annotationView).Bounds.Contains(scaledPoint))
                {
                    return true;
                }
                return false;
            }
            else if (annotationView is StickyNoteView)
            {
                if (((StickyNoteView)annotationView).Bounds.Contains(scaledPoint))
                {
                    return true;
                }
                return false;
            }

            return base.CanSelectAnnotationOnTap(annotationView, scaledPoint);
        }

        private Point GetLocalPoint(View view, Point point)
        {

            // Subtracts the view origin and divides by the view's Scale. For example, bounds X
            // 100, point X 150 and Scale 0.5 give a local X of 100.
            double localX = point.X - view.Bounds.X;

            double localY = point.Y - view.Bounds.Y;


            // A zero scale would divide by zero, so the offset is then returned unscaled.
            if (view.Scale != 0)
            {
                localX /= view.Scale;
                localY /= view.Scale;
            }

            return new Point(localX, localY);

        }
        public override void OnTouch(PointerEventArgs e)
        {
            // In eraser mode the stylus flag is updated before base.OnTouch processes the event.
            if (this.annotationMode == AnnotationMode.InkEraser)
                UpdateStylusTouchStatus(e);

            base.OnTouch(e);

            // Touched is raised after base processing, for every pointer action.
            this.Touched?.Invoke(this, e);

            // Search done while viewer clicked.
            if (e.Action == PointerActions.Released || e.Action == PointerActions.Pressed)
            {
                // Pressing or releasing while a search is in progress briefly lifts the search
                // restriction to call SetTextInfoManager, then restores it.
                if (this.Parent != null && this.Parent is PdfPageView pageView)
                {
                    if (pageView.IsSearchInProgress())
                    {
                        pageView.RestrictSearchProcess(false);
                        pageView.SetTextInfoManager(); // only set and clear the search text
                        pageView.RestrictSearchProcess(true);
                    }
                }
            }

            Point scaledPoint = e.TouchPoint;
            // A press turns on the hover visual for the redaction already under the pointer.
            if (e.Action == PointerActions.Pressed)
            {
                // Update visual state if touched on the redaction view.
                RedactionMarkView? currentHovered = currentHoveredRedaction;
                if (currentHovered is not null)
                {
                    currentHovered.IsMouseHover = true;
                    currentHovered.InvalidateDrawable();
                }
            }
            else if (e.Action == PointerActions.Entered || e.Action == PointerActions.Exited)
            {
                // Reset the touch state.
                if (currentHoveredRedaction == null)
                    return;

                RedactionMarkView? currentHovered = currentHoveredRedaction;
                if (currentHovered is not null)
                {
                    currentHovered.IsMouseHover = false;
                    currentHovered.InvalidateDrawable();
                }

                currentHoveredRedaction = null;
            }
            //Hover effect the redaction view when the pointer moved.
            if (!IsDrawingInProgress && e.Action == PointerActions.Moved)
            {
                    RedactionMarkView? touchedRedaction = null;

                    // Walks Children from last to first, so when marks overlap the one later in
                    // child order is hovered.
                    for (int i = Children.Count - 1; i >= 0; i--)
                    {
                        if (Children[i] is RedactionMarkView redaction)
                        {
                            Point touchPoint = e.TouchPoint;
                            Point localPoint = GetLocalPoint(redaction, touchPoint);
                            if (redaction.ChildPlacedPageBounds is not null && redaction.ChildPlacedPageBounds.Count > 0)
                            {
                                foreach (var rect in redaction.ChildPlacedPageBounds)
                                {
                                    RectF rectF = (RectF)rect;
                                    // Empty child rects are skipped, and the pointer is tested in
                                    // the redaction's local coordinates.
                                    if (!rectF.IsEmpty && rectF.Contains((PointF)localPoint))
                                    {
                                        touchedRedaction = redaction;
                                        break;
                                    }
                                }
                            }
                        }

                        if (touchedRedaction != null)
                            break;
                    }


                    // The hover visuals are redrawn only when the hovered redaction changes.
                    if (touchedRedaction != currentHoveredRedaction)
                    {
                        if (currentHoveredRedaction != null)
                        {
                            currentHoveredRedaction.IsMouseHover = false;
                            currentHoveredRedaction.InvalidateDrawable();
                        }

                        currentHoveredRedaction = touchedRedaction;

                        if (currentHoveredRedaction != null)
                        {
                            currentHoveredRedaction.IsMouseHover = true;
                            currentHoveredRedaction.InvalidateDrawable();
                        }
                    }
            }

            if (e.Action == PointerActions.Pressed)
            {
                // A press raises OnAnnotationContainerTapped on the parent page and blocks the
                // sticky note pointer-entered notification until the press state is cleared.
                isPressed = true;
                if (Parent is PdfPageView pdfPageView)
                    pdfPageView.OnAnnotationContainerTapped();
            }

            if (e.Action == PointerActions.Moved)
            {
                double factor = ZoomFactor;
                for (int i = 0; i < Children.Count; i++)
                {
                    if (Children[i] is StickyNoteAnnotationView stickyNote)
                    {
                        // For each sticky note child, the first sticky note whose annotation
                        // bounds contain the pointer decides the hover state.
                        var items = Children.Where((v) => v is StickyNoteAnnotationView && GetAnnotationBounds((InteractiveGraphicsView)v).Contains(e.TouchPoint));
                        if (items != null)
                        {
                            var hoverChild = items.FirstOrDefault();

                            if (hoverChild is StickyNoteAnnotationView stickyNoteAnnotationView)
                            {
                                // The entered notification fires once when hovering starts and
                                // only while no press is active; moving off all notes fires the
                                // exited notification once.
                                if (!stickyNoteHovered && !isPressed)
                                {
                                    stickyNoteHovered = true;
                                    if (Parent is PdfPageView pdfPageView)
                                        pdfPageView.OnStickyNotePointerEntered(stickyNoteAnnotationView.Annotation);
                                }
                            }
                            else
                            {
                                if (stickyNoteHovered)
                                {
                                    stickyNoteHovered = false;
                                    if (Parent is PdfPageView pdfPageView)
                                        pdfPageView.OnStickyNotePointerExited();
                                }
                            }
                        }
                        else
                        {
                            if (stickyNoteHovered)
                            {
                                stickyNoteHovered = false;
                                if (Parent is PdfPageView pdfPageView)
                                    pdfPageView.OnStickyNotePointerExited();
                            }
                        }
                    }
                }
            }

            if (e.Action == PointerActions.Cancelled || e.Action == PointerActions.Exited)
            {
                isPressed = false;
            }
        }

        private void UpdateStylusTouchStatus(PointerEventArgs e)
        {
            if (Settings != null)
            {
                // The flag is true only for pen input while Ink is in stylus mode; all other
                // input, including fingers, clears it.
                if ((e.PointerDeviceType == PointerDeviceType.Pen) && Settings.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus)
                    Settings.Ink.IsStylusModeWithStylusTouch = true;
                else
                    Settings.Ink.IsStylusModeWithStylusTouch = false;
            }
        }

        internal override bool CanEraseInkView(InteractiveGraphicsView inkView)
        {
            // Ink views with a model can be erased only when Settings allows editing that model;
            // views without a model, or a container without Settings, allow erasing.
            return (inkView is IAnnotationView annotationView && annotationView.Annotation != null && this.Settings != null) ? this.Settings.CanEdit(annotationView.Annotation) : true;
        }

        /// <summary>
        /// Finds erasable ink views whose model has the same BoundingBox and the same
        /// PointsCollection reference as the given annotation, then replaces that collection with
        /// the result of EraseInkPoints.
        /// </summary>
        internal void EraseInk(Annotation annotation, PointF touchPoint, float eraserThickness)
        {
            foreach (var view in Children)
            {
                if (view is InkDrawableView inkView && inkView is IAnnotationView annotationView && CanEraseInkView(inkView))
                {
                    if (annotationView.Annotation.BoundingBox == annotation.BoundingBox)
                    {
                        // The eraser point is converted from PDF points to layout units, for
                        // example (40, 60) with a factor of 1.5 becomes (60, 90).
                        float eraserXPoint = (float)(touchPoint.X * PageSizeMultiplier);
                        float eraserYPoint = (float)(touchPoint.Y * PageSizeMultiplier);
                        PointF eraserPoint = new PointF(eraserXPoint, eraserYPoint);

                        if (annotation is InkAnnotation ink && annotationView.Annotation is InkAnnotation existingAnnotation)
                        {
                            if (ink.PointsCollection == existingAnnotation.PointsCollection)
                            {
                                List<List<float>> updatedPoints = EraseInkPoints(eraserPoint, inkView, eraserThickness);
                                ink.PointsCollection = updatedPoints;
                            }
                        }
                    }
                }
            }
        }
    }
}
