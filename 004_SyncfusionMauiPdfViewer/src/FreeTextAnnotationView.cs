/*
 * Shows a PDF free text annotation on a page, either as its stored appearance view or as a
 * bordered box that holds an editable Editor or a read-only Label. The constructor picks the path:
 * an unedited annotation that has an appearance image and is not rotated 90 or 270 degrees gets
 * the appearance view, and any other gets the edit view. The edit view nests the label or editor
 * in a frame inside a border. When the editor completes, its text is written back to the
 * annotation and the editor is swapped for a label. Font sizes, border widths and margins scale by
 * PageSizeMultiplier and by the zoom factor, which counts as 1 at or below 1.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.PdfViewer.Platform;
using System;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the FreeText Annotation View
    /// </summary>
    internal class FreeTextAnnotationView : FreeTextView, IAnnotationView
    {
        #region Fields
        /// <summary>
        /// PDFFreeTextAnnotation instance will be cached here for UI related calculations
        /// </summary>
        private FreeTextAnnotation? freeText;
        /// <summary>
        /// Label built for the annotation text. It becomes the frame content when the annotation is
        /// shown read-only.
        /// </summary>
        private Label? freeTextLabel;
        /// <summary>
        /// Outer container. It carries the annotation's border stroke and rotation, and its content
        /// is the frame.
        /// </summary>
        private Border? border;
        /// <summary>
        /// Inner container filled with the annotation's fill color. Its content is either the label
        /// or the editor.
        /// </summary>
        private Border? frame;
        private ViewportManager? viewportManager;
        private AnnotationSettings? annotationSettings;
        /// <summary>
        /// Keeps the appearance view that was added as a child, so SetFreeTextEditView can remove
        /// it when switching to the edit view.
        /// </summary>
        private View? existingFreeTextRenderView;
        #endregion
        #region Properties
        /// <summary>
        /// Falls back to AnnotationConstants.ZoomFactor while no viewport manager is set.
        /// </summary>
        private double viewPortZoomFactor => viewportManager != null ? viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
        /// <summary>
        /// Gets or sets the corresponding annotation for the view
        /// </summary>
        public Annotation Annotation { get; set; }

        /// <summary>
        /// Transparent when there are no settings. Otherwise it is the selector color if the
        /// settings allow editing this annotation, and the locked color if not.
        /// </summary>
        internal override Color SelectorColor
        {
            get
            {
                if (annotationSettings == null)
                    return Colors.Transparent;
                else if (annotationSettings.CanEdit(Annotation))
                    return annotationSettings.Selector.Color;
                else
                    return annotationSettings.Selector.LockedColor;
            }
        }
        internal override float Opacity => this.Annotation.Opacity;
        internal override int OriginalZIndex => this.Annotation.ZOrder;

        /// <summary>
        /// Gets the original scale of the annotation
        /// </summary>
        internal override float OriginalScale
        {
            get => (float)viewPortZoomFactor;
        }
        /// <summary>
        /// Set once the editable border, frame and label view has been built instead of the
        /// appearance view.
        /// </summary>
        internal bool IsEditViewAdded = false;


        #region Public properties

        /// <summary>
        /// Get or set size multiplier of the page. 
        /// </summary>
        internal double PageSizeMultiplier { get; set; } = 1;

        #endregion Public properties
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Handle the constructor operation
        /// </summary>
        /// <param name="freeTextAnnotation">Represents the free text annotation object</param>
        /// <param name="annotationSettings">Represents the annotation settings</param>
        /// <param name="manager">Represents the viewport manager</param>
        internal FreeTextAnnotationView(FreeTextAnnotation freeTextAnnotation, AnnotationSettings annotationSettings, ViewportManager manager)
        {
            // Anchoring at the top-left corner makes scale and rotation of this view pivot there
            // rather than at its center.
            this.AnchorX = 0;
            this.AnchorY = 0;
            viewportManager = manager;
            PageSizeMultiplier = viewportManager.PageSizeMultiplier;
            freeText = freeTextAnnotation;
            Annotation = freeTextAnnotation;
            // Runs after Annotation is assigned, because SetAutomationId reads Annotation's type.
            SetAutomationId();
            this.annotationSettings = annotationSettings;

            // Called before the check below, which reads AppearanceImageStream.
            freeTextAnnotation.GetExistingAnnotationImage();

            // The appearance view is only used for an annotation that has never been edited and is
            // not turned sideways. At 90 or 270 degrees, the edit view is built so the border can
            // be rotated and sized by AddRotatedFreeTextAnnotation.
            if (freeTextAnnotation.AppearanceImageStream != null && !freeTextAnnotation.IsEditedFromAppearance && freeTextAnnotation.FreeTextRotation != 90 && freeTextAnnotation.FreeTextRotation != 270)
            {
                CreateExistingFreeTextView();
            }
            else
            {
                //Edited renderer
                SetFreeTextEditView();
                IsEditViewAdded = true;
            }
        }

        private void CreateExistingFreeTextView()
        {
            // RenderedView is read only after SetView has run.
            freeText!.SetView();
            double zoomFactor;
            // Zoom at or below 1 counts as 1, so the margin never shrinks below its unzoomed size.
            // For example, zoom 0.5 gives 1 and zoom 2 gives 2.
            if (OriginalScale > 1)
            {
                zoomFactor = viewPortZoomFactor;
            }
            else
            {
                zoomFactor = 1;
            }
            if (freeText.RenderedView != null) existingFreeTextRenderView = freeText.RenderedView;
            if (existingFreeTextRenderView != null)
            {
                // The double is cast to a Thickness, so the same margin applies on all four sides.
                var Margin = (Thickness)((AnnotationConstants.SelectionBorderMargin - AnnotationConstants.SelectionBorderThickness) *zoomFactor );
                existingFreeTextRenderView.Opacity = Annotation.Opacity;
                existingFreeTextRenderView.Margin = Margin;
                Children.Add(existingFreeTextRenderView);
            }
        }

        /// <summary>
        /// Set the free text edit view.
        /// </summary>
        internal void SetFreeTextEditView()
        {
            // Removes the appearance view first, so it and the edit view are not both children.
            if (existingFreeTextRenderView != null && Children.Contains(existingFreeTextRenderView))
            {
                Children.Remove(existingFreeTextRenderView);
            }

            this.CreateFreeTextAnnotation();
            freeText!.DisposeExistingAnnotationView();
            IsEditViewAdded = true;
            // Marks the annotation so that a later FreeTextAnnotationView built for it takes the
            // edit path in the constructor.
            freeText.IsEditedFromAppearance = true;
        }

        /// <summary>
        /// Create the free text annotation
        /// </summary>
        private void CreateFreeTextAnnotation()
        {
            FreeTextAnnotation freeTextAnnotation = Annotation as FreeTextAnnotation;
            // Nothing is built when the annotation is not a free text annotation.
            if (freeTextAnnotation == null) return;
            // The label is built first, because both the editor path and the rotated path place
            // this label or an editor inside the frame built next.
            this.freeTextLabel = GetLabel(freeTextAnnotation.Text!, freeTextAnnotation.FontSize * PageSizeMultiplier, "Helvetica", Annotation.Color);
            this.InitializeBorder(freeTextAnnotation);

            this.InitializeFrame();
            // A newly added annotation that has not yet been turned into a label opens straight
            // into an editor. Every other annotation is shown as a label.
            if (freeTextAnnotation.IsNewlyAdded && !freeTextAnnotation.IsChangedToLabel)
            {
                this.CreateEditorForEditMode();
            }
            else
            {
                AddRotatedFreeTextAnnotation(freeTextAnnotation);
            }
        }

        /// <summary>
        /// Get the free text label for the view
        /// </summary>
        /// <param name="text">Represents the text which needs to be set in the label</param>
        /// <param name="fontSize">Represents the font size which is used to set the size for the text</param>
        /// <param name="fontFamily">Represents the font family which is used to set type face for the text</param>
        /// <param name="textColor">Represents the color of the text</param>
        /// <returns></returns>
        internal Label GetLabel(string text, double fontSize, string fontFamily, Color textColor)
        {
            double zoomFactor;
            if (OriginalScale > 1)
            {
                zoomFactor = viewPortZoomFactor;
            }
            else
            {
                zoomFactor = 1;
            }
            // When the view's annotation is a free text annotation, the font size comes from that
            // annotation, and the fontSize argument is only used otherwise. For example, FontSize
            // 12 with multiplier 1.5 and zoom 2 gives 36.
            FreeTextAnnotation freeTextAnnotation = null;
            if (this is FreeTextAnnotationView freeTextView && freeTextView.Annotation is FreeTextAnnotation freeText)
            {
                freeTextAnnotation = freeText;
            }
            Label label = new()
            {
                Text = text!,
                TextColor = textColor,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = freeTextAnnotation != null
            ? freeTextAnnotation.FontSize * PageSizeMultiplier * zoomFactor
            : fontSize * zoomFactor,
                FontFamily = fontFamily,
                VerticalTextAlignment = TextAlignment.Start,
            };
            return label;
        }

        /// <summary>
        /// Initializes the border, which is the parent container of the frame,
        /// used to show border for the free text annotation view
        /// </summary>
        /// <param name="freeTextAnnotation">The PDFFreeTextAnnotation object which holds the border properties</param>
        private void InitializeBorder(FreeTextAnnotation freeTextAnnotation)
        {
            double zoomFactor;
            if (OriginalScale > 1)
            {
                zoomFactor = viewPortZoomFactor;
            }
            else
            {
                zoomFactor = 1;
            }
            Thickness margin = (Thickness)((AnnotationConstants.SelectionBorderMargin - AnnotationConstants.SelectionBorderThickness) * zoomFactor);
            // The stroke width scales like the font. For example, BorderWidth 2 with multiplier
            // 1.5 and zoom 2 gives 6. The rotation is copied from the annotation, so 90 and 270
            // degree annotations turn here.
            this.border = new()
            {
                Padding = new Thickness(0),
                Stroke=freeTextAnnotation.BorderColor,
                Opacity = Annotation.Opacity,
                StrokeThickness = freeTextAnnotation.BorderWidth * PageSizeMultiplier * zoomFactor,
                Margin = margin,
                Rotation = freeTextAnnotation.FreeTextRotation
            };
        }

        /// <summary>
        /// Gets the new frame
        /// </summary>
        /// <returns>Returns the new frame for annotation</returns>
        private Border GetNewFrame()
        {
            // Stroke and background share the fill color and the corners are square, so the frame
            // shows no visible edge of its own.
            Border frame = new()
            {
                Stroke = Annotation.FillColor,
                BackgroundColor= Annotation.FillColor,
                HorizontalOptions = LayoutOptions.Fill,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
                {
                    CornerRadius = new CornerRadius(0),
                },
                Padding = new Thickness(0),
            };
            return frame;
        }

        private void InitializeFrame()
        {
            this.frame = this.GetNewFrame();
        }

        /// <summary>
        /// added rotated free text annotation
        /// </summary>
        /// <param name="freeTextAnnotation">free text annotation</param>
        private void AddRotatedFreeTextAnnotation(FreeTextAnnotation freeTextAnnotation)
        {
            // Both containers must already exist, because this method only nests them and adds the
            // border.
            if (border != null && frame != null)
            {
                border.Content = frame;
                frame.Content = freeTextLabel;

                // For a sideways annotation, the border is laid out with width and height swapped
                // and then rotated about its center. The left and top offsets shift it so that its
                // center matches the bounding box center. For example, with a box 100 wide and 40
                // tall, left is 30 and top is -30, so the 40 by 100 border has its center at 50,
                // 20, which is the box center.
                if (freeTextAnnotation.FreeTextRotation == 90 || freeTextAnnotation.FreeTextRotation == 270)
                {
                    double left = 0;
                    double top = 0;
                    double width = 0;
                    double height = 0;
                    if (freeTextAnnotation.BoundingBox.Width > freeTextAnnotation.BoundingBox.Height)
                    {
                        left = (freeTextAnnotation.BoundingBox.Width - freeTextAnnotation.BoundingBox.Height) / 2;
                        top = -(freeTextAnnotation.BoundingBox.Width - freeTextAnnotation.BoundingBox.Height) / 2;
                    }
                    else
                    {
                        left = -(freeTextAnnotation.BoundingBox.Height - freeTextAnnotation.BoundingBox.Width) / 2;
                        top = (freeTextAnnotation.BoundingBox.Height - freeTextAnnotation.BoundingBox.Width) / 2;
                    }
                    if (freeTextAnnotation.FreeTextRotation == 90 || freeTextAnnotation.FreeTextRotation == 270)
                    {
                        var ValueToReplace = -AnnotationConstants.SelectionBorderMargin;
                        // Subtracting the negated margin twice adds one selection margin on each
                        // side of the scaled box.
                        width = freeTextAnnotation.BoundingBox.Width * PageSizeMultiplier - 2 * ValueToReplace;
                        height = freeTextAnnotation.BoundingBox.Height * PageSizeMultiplier - 2 * ValueToReplace;
                        Children.Add(border);
                        // The height and width are passed in swapped order, so the rotation turns
                        // the border back onto the box's shape.
                        AbsoluteLayout.SetLayoutBounds(border, new Rect(left * PageSizeMultiplier, top * PageSizeMultiplier, height, width));
                    }
                }
                else
                {
                    Children.Add(border);
                }

            }
        }
        /// <summary>
        /// Handle the completed event of the editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FreeTextEditor_Completed(object? sender, EventArgs e)
        {
            // Leaves editing mode in the parent container first, and only when it has an active
            // free text.
            AnnotationContainerExt? parentContainer = Parent as AnnotationContainerExt;
            if (parentContainer != null)
            {
                if (parentContainer.ActiveFreeText != null)
                {
                    parentContainer.DisableEditingMode(this);
                    parentContainer.ActiveFreeText = null;
                }
            }
            // The handler only acts while the editor is still inside the frame inside the border.
            if (border != null && freeText != null && border.Content is Border contentBorder && contentBorder.Content is Editor editorOfFreeText)
            {
                freeText.IsChangedToLabel = true;
                freeText.IsAutoResizeRequired = true;
                // The edited text is stored on the annotation, and the annotation is flagged for
                // auto resize before the label replaces the editor.
                freeText.SetText(editorOfFreeText.Text!);
                double zoomFactor;
                if (OriginalScale > 1)
                {
                    zoomFactor = viewPortZoomFactor;
                }
                else
                {
                    zoomFactor = 1;
                }
                // The editor font size already includes zoom, so it is divided by zoom here.
                // GetLabel then recomputes the size from the annotation in any case.
                var label = GetLabel(editorOfFreeText.Text!, editorOfFreeText.FontSize / zoomFactor, editorOfFreeText.FontFamily!, editorOfFreeText.TextColor);
                var frame = CreateFrameForLabel(label, contentBorder);
                border.Padding = new Thickness(0);

                border.Content = frame;
                // Unsubscribes, so a later Completed from the same editor does not convert the
                // view again.
                editorOfFreeText.Completed -= FreeTextEditor_Completed;
            }
        }

        /// <summary>
        /// Sets the bounds of the FreeText Annotation
        /// </summary>
        /// <param name="bounds">Represents the bounds which need to be set for the annotation</param>
        internal void SetBoundsSilently(Rect bounds)
        {
                Annotation.SetBounds((RectF)bounds);
        }

        /// <summary>
        /// Get the constraint bounds for the text view
        /// </summary>
        /// <returns>The constraint bounds for text view</returns>
        internal Rect GetConstraintTextBounds(View textView)
        {
            Rect boundsForAutoResize = this.GetBoundsForAutoResize(textView);
            // Page numbers are 1-based, so page N reads PagesBoundsInfo at index N-1. With no
            // viewport manager or bounds list, an empty rectangle is used.
            Rect constraintRect = viewportManager?.PagesBoundsInfo?[freeText!.PageNumber - 1] ?? new Rect();
            // Page bounds are in view units, so dividing by the multiplier gives PDF units, the
            // same units as the annotation bounds.
            double maximumConstraintWidth = constraintRect.Width / (double)PageSizeMultiplier;
            double maximumConstraintHeight = constraintRect.Height / (double)PageSizeMultiplier;
            Rect textBounds = boundsForAutoResize;
            // Shrinks the rectangle so it ends at the page edge. For example, with a page width of
            // 900 and multiplier 1.5, the limit is 600, and a box at X 500 that is 150 wide loses
            // 50, ending at width 100.
            if (textBounds.Bottom > maximumConstraintHeight)
                textBounds.Height -= textBounds.Bottom - maximumConstraintHeight;
            if (textBounds.Right > maximumConstraintWidth)
                textBounds.Width -= textBounds.Right - maximumConstraintWidth;
            return textBounds;
        }

        /// <summary>
        /// Create the frame for the label
        /// </summary>
        /// <param name="label">Represents the label for which the frame is created</param>
        /// <param name="frame">Represents the outer frame which is need to be set for the label</param>
        /// <returns></returns>
        private Border CreateFrameForLabel(Label label, Border frame)

        {
            // Reuses the frame that held the editor, so its background color is kept. The stroke
            // is then set to that same color.
            frame.Content = label;
            frame.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = new CornerRadius(0),
            };
            frame.Padding = new Thickness(0);
            frame.HorizontalOptions = LayoutOptions.Fill;
            frame.Stroke = frame.BackgroundColor;
            return frame;
        }

        /// <summary>
        /// Perform the auto resize of the free text
        /// </summary>
        /// <param name="pageBounds">The page bounds</param>
        /// <param name="textBounds">The text bounds which needs to resized</param>
        internal void AutoResizeFreeText(Rect pageBounds, Rect textBounds)
        {
            // Same clipping as GetConstraintTextBounds, but the page bounds come from the caller
            // and the result is written to the annotation.
            double maximumConstraintWidth = pageBounds.Width / (double)PageSizeMultiplier;
            double maximumConstraintHeight = pageBounds.Height / (double)PageSizeMultiplier;
            Rect resizedTextBounds = textBounds;
            if (resizedTextBounds.Bottom > maximumConstraintHeight)
                resizedTextBounds.Height -= resizedTextBounds.Bottom - maximumConstraintHeight;
            if (resizedTextBounds.Right > maximumConstraintWidth)
                resizedTextBounds.Width -= resizedTextBounds.Right - maximumConstraintWidth;
            freeText!.Bounds = (RectF)resizedTextBounds;
            // Marks the annotation as shown by a label, so a rebuilt view does not open it in an
            // editor.
            freeText.IsChangedToLabel = true;
        }

        /// <summary>
        /// Handles the measure request and get the auto resize text bounds
        /// </summary>
        /// <param name="editor">Represents the editor or label instance</param>
        /// <returns>Rect instance of auto resize text bounds</returns>
        internal Rect GetBoundsForAutoResize(View editor)
        {
            Rect textBounds = Rect.Zero;
            double scaleFactor;
            // Without a border, no layout has been built and the result is Rect.Zero.
            if (border != null)
            {
                if (OriginalScale > 1)
                {
                    scaleFactor = viewPortZoomFactor;
                }
                else
                {
                    scaleFactor = 1;
                }
                Size measuredSize = new Size();
                double measuredHeight = 0;
                double measuredWidth = 0;
                // Only a Label is measured. Any other view measures as zero height and width, so
                // its height falls to the 28 floor below.
                if (editor is Label labelEditor)
                {
                    if (this is FreeTextAnnotationView freeTextView && freeTextView.Annotation is FreeTextAnnotation freeTextAnnotation)
                    {
                        // Measures at the unscaled annotation font size, constrained to the
                        // annotation width with unlimited height. This keeps the result in PDF
                        // units, and the scaled display size is restored straight after.
                        labelEditor.FontSize = freeTextAnnotation.FontSize;
                        measuredSize = labelEditor.Measure(freeTextAnnotation.Bounds.Width, double.PositiveInfinity);
                        labelEditor.FontSize = labelEditor.FontSize * (PageSizeMultiplier * scaleFactor);
                        measuredHeight = measuredSize.Height;
                        measuredWidth = measuredSize.Width;
                    }
                }

                var fontDifference = measuredHeight;
                var maximumMeasuredWidth = measuredWidth;
                double sizeDifference = 1;
                // If the text is wider than the box, the height is stretched by the same ratio.
                // For example, a measured width of 300 in a 200 wide box gives 1.5.
                if (maximumMeasuredWidth > freeText!.Bounds.Width)
                {
                    sizeDifference = maximumMeasuredWidth / freeText.Bounds.Width;
                }
                var heightDifference = AnnotationConstants.SelectionBorderMargin * scaleFactor;
                textBounds.Width = freeText.Bounds.Width;
                // The height is the measured height plus the scaled selection margin, times the
                // width ratio, and it never goes below 28. For example, 20 plus 10 at ratio 1
                // gives 30, while a total of 20 gives 28. Width, X and Y stay those of the
                // annotation.
                textBounds.Height = ((fontDifference + heightDifference) * sizeDifference > 28) ? (fontDifference + heightDifference) * sizeDifference : 28;
                textBounds.X = freeText.Bounds.X;
                textBounds.Y = freeText.Bounds.Y;
                return textBounds;
            }
            return Rect.Zero;
        }

        /// <summary>
        /// Create the editor for the edit mode
        /// </summary>
        private void CreateEditorForEditMode()
        {
            FreeTextAnnotation freeTextAnnotation = Annotation as FreeTextAnnotation;
            if (freeTextAnnotation != null && border != null && frame != null)
            {
                double zoomFactor;
                if (OriginalScale > 1)
                {
                    zoomFactor = viewPortZoomFactor;
                }
                else
                {
                    zoomFactor = 1;
                }
                CustomizedEditor editor = new();
                // Negative padding pulls the editor out past the frame's edges.
                frame.Padding = new Thickness(-3,-3,-1,-4);
                editor.Text = freeTextAnnotation.Text;
                editor.TextColor = Annotation.Color;
                editor.HorizontalOptions = LayoutOptions.Fill;
                editor.VerticalOptions = LayoutOptions.Fill;
                editor.FontSize = freeTextAnnotation.FontSize * PageSizeMultiplier * zoomFactor;
                editor.FontFamily = "Helvetica";
                // The editor grows with its text instead of keeping a fixed height.
                editor.AutoSize = EditorAutoSizeOption.TextChanges;
                // ParentChanged refocuses the editor after it is moved, and Completed turns it
                // into a label.
                editor.ParentChanged += FreeTextEditor_ParentChanged;
                editor.Completed += FreeTextEditor_Completed;
                frame.Stroke = freeTextAnnotation.FillColor;
                editor.Background = freeTextAnnotation.FillColor;
                frame.Content = editor;
                border.Content = frame;
                Children.Add(border);
                // Gives the new annotation keyboard focus as soon as it is added, so typing can
                // start at once.
                editor.Focus();
            }
        }

        /// <summary>
        /// Handle the parent changed event of the editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void FreeTextEditor_ParentChanged(object? sender, EventArgs e)
        {
            // Waits 30 ms before focusing, and only focuses if the editor still has a parent after
            // the wait. The method is async void, so its callers never wait for it.
            await System.Threading.Tasks.Task.Delay(30);
            if (sender is Editor editor && editor.Parent != null)
            {
                editor.Focus();
            }
        }
        #endregion
        #region IAnnotationView
        /// <summary>
        /// Set the automation id for the free text annotation view
        /// </summary>
        public void SetAutomationId()
        {
            // Only fills an empty AutomationId. It uses the annotation's type name without the
            // namespace prefix, for example "FreeTextAnnotation".
            if (string.IsNullOrEmpty(this.AutomationId))
                this.AutomationId = Annotation!.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty);
        }
        #endregion
    }
}
