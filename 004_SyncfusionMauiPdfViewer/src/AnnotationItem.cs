using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.ListView;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Dispatching;
using System.Linq;

namespace Syncfusion.Maui.PdfViewer
{
    internal class AnnotationItem : ContentView
    {
        private readonly Grid contentGrid;
        private readonly StackLayout repliesContainer;
        private readonly BoxView separator;
        private readonly Button addReplyButton;
        private Border replyInputBorder;
        private readonly Label commentLabel;
        private readonly Button moreOptionsButton;
        private Border _editInputContainer;
        private readonly Label _dateLabelReference;
        internal CommentsPanel parentPanel;
        public Border MainBorder;
        private readonly CustomBorder editMenu;
        private SfListView editListItem;
        private string _freeTextSnapshot;
        private string _stickyTextSnapshot;

        public Annotation Annotation { get; }

        private bool isSelected = false;
        private MaterialIconButton _lastClickedMoreOptionsButton = null;

        /// <summary>
        /// Initializes a new instance of the AnnotationItem class.
        /// </summary>
        /// <param name="annotation">The annotation to display.</param>
        /// <param name="panel">The parent comments panel.</param>
        public AnnotationItem(Annotation annotation, CommentsPanel panel)
        {
            this.Annotation = annotation;
            parentPanel = panel;
            editMenu = CreateEditMenu();

            MainBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new Microsoft.Maui.CornerRadius(4) },
                Stroke = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                StrokeThickness = 1,
                BackgroundColor = parentPanel?.GetCommentsPanelBackgroundColor(),
                Margin = new Thickness(4, 2, 4, 2)
            };
            editMenu?.SetAccessibility("Annotation Edit Menu", string.Empty);
            SemanticProperties.SetDescription(editMenu, "Menu containing options to edit or delete the annotation.");

            contentGrid = new Grid
            {
                Padding = new Thickness(16, 12),
                RowSpacing = 4,
                ColumnSpacing = 6,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 42 }
                },
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor()
            };
            contentGrid.SetAccessibility("Annotation item", string.Empty);

            var typeIcon = new Label
            {
                WidthRequest = 18,
                HeightRequest = 18,
                FontSize = 18,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2, 0, 0),
                FontFamily = "MauiMaterialAssets",
                Text = GetAnnotationTypeIcon(annotation),
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                FontAutoScalingEnabled = false
            };

            // The panel's Author comes first, then the annotation's own author, then the localized
            // guest name, so a panel author overrides every annotation's stored author in this
            // header.
            string author;
            if (!string.IsNullOrEmpty(parentPanel?.Author))
                author = parentPanel.Author;
            else if (!string.IsNullOrEmpty(annotation.Author))
                author = annotation.Author;
            else
                author = SfPdfViewerResources.GetLocalizedString("GuestUser") ?? "Guest User";

            var nameLabel = new Label
            {
                Text = author,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 14,
                TextColor = parentPanel?.CommentsPanelTitleTextColor,
                FontAutoScalingEnabled = false
            };
            nameLabel.SetAccessibility(author, string.Empty);

            string dateTime = parentPanel?.GetFormattedDateTimeByCulture(DateTime.Now) ?? DateTime.Now.ToString("MMM dd, h:mm tt");
            DateTime modifiedTimestamp = annotation.ModifiedDate;
            // When the panel is missing, the date is formatted with the invariant culture, for
            // example "Mar 05, 3:07 PM".
            dateTime = parentPanel?.GetFormattedDateTimeByCulture(modifiedTimestamp) ?? modifiedTimestamp.ToString("MMM dd, h:mm tt", System.Globalization.CultureInfo.InvariantCulture);

            var dateLabel = new Label
            {
                Text = dateTime,
                FontSize = 12,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                FontAutoScalingEnabled = false
            };
            dateLabel.SetAccessibility(dateTime, string.Empty);
            SemanticProperties.SetDescription(dateLabel, $"Last modified on {dateTime}.");

            // Store date label reference for updates
            _dateLabelReference = dateLabel;

            commentLabel = new Label
            {
                FontSize = 12,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                FontAutoScalingEnabled = false,
            };
            commentLabel.SetAccessibility(string.Empty, string.Empty);
            // The description is set while the label is still empty, so it always holds the
            // generic text and is not updated when the label text is filled in below.
            SemanticProperties.SetDescription(commentLabel, string.IsNullOrWhiteSpace(commentLabel.Text) ? "Annotation text content." : commentLabel.Text);

            if (!string.IsNullOrEmpty(annotation.Text))
                commentLabel.Text = annotation.Text;
            else
            {
                // The type name comes from the runtime class name with the namespace and the word
                // Annotation removed, for example SquigglyAnnotation becomes "Squiggly", which is
                // then used as the resource key.
                var typeName = annotation.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty).Replace("Annotation", string.Empty);

                // Check for specific Annotation Subtype.
                if (annotation is LineAnnotation line && line.LineEndingStyle.Equals(LineEndingStyle.Open))
                {
                    commentLabel.Text = SfPdfViewerResources.GetLocalizedString("Arrow") ?? "Arrow";
                }
                else if (annotation is PolygonAnnotation polygon && polygon.BorderStyle.Equals(BorderStyle.Cloudy))
                {
                    commentLabel.Text = SfPdfViewerResources.GetLocalizedString("Cloud") ?? "Cloud";
                }
                else if (annotation is StampAnnotation stamp && stamp.IsSignature ||
                    annotation is InkAnnotation ink && ink.IsSignature)
                {
                    commentLabel.Text = SfPdfViewerResources.GetLocalizedString("Signature") ?? "Signature";
                }
                else
                {
                    // StrikeOut and Stamp are renamed because the resource keys are "Strikeout"
                    // and "Stamps"; the raw name is still the fallback when no resource is found.
                    if (typeName == "StrikeOut")
                        typeName = "Strikeout";
                    else if (typeName == "Stamp")
                        typeName = "Stamps";
                    commentLabel.Text = SfPdfViewerResources.GetLocalizedString(typeName) ?? typeName;
                }
            }

            // Add property change handler for the annotation to update comment when text changes.
            if (annotation is FreeTextAnnotation freeText)
            {
                freeText.PropertyChanged += FreeText_PropertyChanged;
                _freeTextSnapshot = freeText.Text;

                // Polling timer to catch direct text edits that don't fire PropertyChanged.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    // The timer is the only thing that stops this polling; once the item loses its
                    // parent or window, returning false ends it, and until then it keeps running
                    // every 200 ms.
                    if (Parent == null || Window == null)
                        return false;

                    string current = freeText.Text;
                    // Ordinal comparison catches any character change, including case, and avoids
                    // culture rules for text typed straight into the page.
                    if (!string.Equals(current, _freeTextSnapshot, StringComparison.Ordinal))
                    {
                        UpdateCommentFromFreeText(freeText);
                        // The snapshot moves only after the label update, so each distinct text
                        // value refreshes the label once rather than on every tick.
                        _freeTextSnapshot = current;
                    }

                    return true; // keep polling until detached
                });
            }

            // Add property change handler for StickyNoteAnnotation to update comment when text changes.
            if (annotation is StickyNoteAnnotation sticky)
            {
                sticky.PropertyChanged += Sticky_PropertyChanged;
                _stickyTextSnapshot = sticky.Text ?? string.Empty;

                // Polling timer to catch direct text edits that don't fire PropertyChanged.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(150), () =>
                {
                    // The same detach test ends the sticky note timer, which checks every 150 ms.
                    if (Parent == null || Window == null)
                        return false;

                    // A null text is treated as empty here and in the snapshot, so going from null
                    // to empty or back never counts as a change.
                    string current = sticky.Text ?? string.Empty;
                    if (!string.Equals(current, _stickyTextSnapshot, StringComparison.Ordinal))
                    {
                        // The label update is queued to the main thread, but the snapshot is set
                        // right away, so later ticks that see the same text do not queue it again.
                        MainThread.BeginInvokeOnMainThread(() => UpdateCommentFromSticky(sticky));
                        _stickyTextSnapshot = current;
                    }

                    return true; // keep polling until detached
                });
            }

            var repliesLabel = SfPdfViewerResources.GetLocalizedString("Replies") ?? "Replies";
            moreOptionsButton = new MaterialIconButton
            {
                Text = ToolbarMaterialFontName.MoreOption,
                FontFamily = "MauiMaterialAssets",
                FontSize = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                IsVisible = false,
                FontAutoScalingEnabled = false
            };
            moreOptionsButton.SetAccessibility("More options", string.Empty);
            moreOptionsButton.Clicked += MoreOptionsButton_Clicked;

            contentGrid.Add(typeIcon, column: 0, row: 0);
            // The icon spans all four rows so it stays in the left column beside the name, date
            // and text.
            Grid.SetRowSpan(typeIcon, 4);
            contentGrid.Add(nameLabel, column: 1, row: 0);
            contentGrid.Add(dateLabel, column: 1, row: 1);
            contentGrid.Add(commentLabel, column: 1, row: 2);
            contentGrid.Add(moreOptionsButton, column: 2, row: 0);
            // The more-options button also spans all rows, keeping the right column reserved for
            // it.
            Grid.SetRowSpan(moreOptionsButton, 4);

            repliesContainer = new StackLayout
            {
                IsVisible = false,
                Spacing = 10,
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor(),
            };

            separator = new BoxView
            {
                HeightRequest = 1,
                IsVisible = false,
                Color = parentPanel?.CommentsPanelHeaderSeparatorColor,
            };

            addReplyButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("AddReply") ?? "Add Reply",
                BackgroundColor = parentPanel?.GetCommentsPanelActionButtonBackgroundColor(),
                TextColor = parentPanel?.GetCommentsPanelActionButtonTextColor(),
                CornerRadius = 20,
                HeightRequest = 40,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 8, 16, 8),
                IsVisible = false,
                FontAutoScalingEnabled = false
            };
            addReplyButton.SetAccessibility("Add Reply", string.Empty);
            SemanticProperties.SetDescription(addReplyButton, "Adds a new reply to this annotation.");

            // To show comments and replies and separators always
            repliesContainer.IsVisible = true;
            separator.IsVisible = true;

            // Add tap gesture to the content grid
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnAnnotationTapped;
            contentGrid.GestureRecognizers.Add(tapGesture);

            // Wire reply button click
            addReplyButton.Clicked += AddReply_Tapped;

            var mainStack = new StackLayout { Spacing = 0 };
            mainStack.Children.Add(contentGrid);
            mainStack.Children.Add(repliesContainer);
            mainStack.Children.Add(separator);
            mainStack.Children.Add(addReplyButton);

            MainBorder.Content = mainStack;
            Content = MainBorder;

            // A null or empty Comments list just adds no reply items.
            if (annotation.Comments != null && annotation.Comments.Count > 0)
            {
                foreach (var comment in annotation.Comments)
                {
                    var commentItem = new CommentItem(comment, annotation, repliesContainer, this);
                    // Each reply item gets the annotation as its binding context, not its own
                    // comment.
                    commentItem.BindingContext = annotation;
                    repliesContainer.Children.Add(commentItem);
                }
            }
        }

        private void FreeText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Besides Text, the MarkAnnotationViewDirty notice also refreshes the label, which
            // covers redraws that change the text without a Text notice.
            if (sender is FreeTextAnnotation freeText &&
                (e.PropertyName == "Text" || e.PropertyName == "MarkAnnotationViewDirty"))
            {
                // The change event can be raised off the UI thread, so the label is updated
                // through the main thread.
                MainThread.BeginInvokeOnMainThread(() => UpdateCommentFromFreeText(freeText));
            }
        }

        /// <summary>
        /// Updates the comment label from a FreeText annotation and refreshes the date label.
        /// </summary>
        /// <param name="freeText">The FreeText annotation that was modified.</param>
        private void UpdateCommentFromFreeText(FreeTextAnnotation freeText)
        {
            // Whitespace-only or empty text leaves the previous label and date unchanged, so
            // clearing a free text box never blanks its entry in the panel.
            if (!string.IsNullOrWhiteSpace(freeText.Text))
            {
                commentLabel.Text = freeText.Text;
                if (_dateLabelReference != null)
                    _dateLabelReference.Text = parentPanel?.GetFormattedDateTimeByCulture(Annotation.ModifiedDate);
            }
        }

        private void Sticky_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is StickyNoteAnnotation sticky &&
                (e.PropertyName == "Text" || e.PropertyName == "MarkAnnotationViewDirty"))
            {
                MainThread.BeginInvokeOnMainThread(() => UpdateCommentFromSticky(sticky));
            }
        }

        /// <summary>
        /// Updates the comment label from a StickyNote annotation and refreshes the date label.
        /// </summary>
        /// <param name="sticky">The StickyNote annotation that was modified.</param>
        private void UpdateCommentFromSticky(StickyNoteAnnotation sticky)
        {
            // As with free text, empty or whitespace-only sticky note text keeps the old label and
            // date.
            if (!string.IsNullOrWhiteSpace(sticky.Text))
            {
                commentLabel.Text = sticky.Text;
                if (_dateLabelReference != null)
                    _dateLabelReference.Text = parentPanel?.GetFormattedDateTimeByCulture(Annotation.ModifiedDate);
            }
        }

        private void OnAnnotationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is FreeTextAnnotation ft)
            {
                if (e.PropertyName == nameof(FreeTextAnnotation.Text) || e.PropertyName == nameof(FreeTextAnnotation.Text) || e.PropertyName == "MarkAnnotationViewDirty")
                {
                    UpdateCommentFromFreeText(ft);
                }
            }
        }

        /// <summary>
        /// Creates a custom border menu UI for selecting the annotation.
        /// </summary>
        /// <returns>A CustomBorder containing annotation menu items and appearance settings.</returns>
        private CustomBorder CreateEditMenu()
        {
            CustomBorder editMenu;
            editMenu = new CustomBorder
            {
                WidthRequest = 130,
                HeightRequest = 96,
                Stroke = Colors.Transparent,
                BackgroundColor = parentPanel?.GetCommentsPanelEditMenuBackgroundColor(),
                Padding = new Thickness(0, 8, 0, 8),
            };
            string edit = SfPdfViewerResources.GetLocalizedString("Edit") ?? "Edit";
            string delete = SfPdfViewerResources.GetLocalizedString("Delete") ?? "Delete";
            var menu = new List<string>()
            {
               edit,
               delete
            };
            editMenu.StrokeShape = new RoundRectangle
            {
                CornerRadius = 5,
            };
            editMenu.Shadow = new Shadow()
            {
                Brush = new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb("#000000")),
                Offset = new Microsoft.Maui.Graphics.Point(1, 3),
                Radius = 5,
                Opacity = 0.3f,
            };
            editListItem = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                SelectionBackground = parentPanel?.CommentsPanelContentBackgroundColor,
                ItemsSource = menu,
                ScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = new DataTemplate(() =>
                {
                    var labelTemplate = new Label
                    {
                        FontSize = 14,
                        FontAutoScalingEnabled = false,
                        Padding = new Thickness(18, 10, 0, 10),
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                    };
                    // Each menu item is a plain string, so the label binds to the item itself.
                    labelTemplate.SetBinding(Label.TextProperty, BindingHelper.CreateBinding<string, string>(".", (string item) => item));
                    return labelTemplate;
                }),
            };
            // ItemSize is set, but AutoFitMode DynamicHeight sizes each row to its label.
            editListItem.ItemSize = 20;
            editListItem.ItemTapped += EditListItem_ItemTapped;
            editMenu.Content = editListItem;
            return editMenu;
        }

        private void EditListItem_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
        {
            // The tapped item is matched against the same localized strings used to build the
            // menu, so both must come from the same resource keys.
            string editText = SfPdfViewerResources.GetLocalizedString("Edit") ?? "Edit";
            string deleteText = SfPdfViewerResources.GetLocalizedString("Delete") ?? "Delete";
            var item = e.DataItem?.ToString() ?? string.Empty;
            if (item == editText)
            {
                ShowInlineEditInput();
            }
            else if (item == deleteText)
            {
                RemoveAnnotation(Annotation);
            }
            // The menu is hidden after any tap, including taps that match neither option.
            parentPanel?.HideAnnotationEditMenus();
        }

        /// <summary>
        /// Removes the specified annotation from the parent PDF viewer.
        /// </summary>
        /// <param name="annotation">The annotation to remove.</param>
        private void RemoveAnnotation(Annotation annotation)
        {
            if (annotation == null) return;
            // The viewer is found by climbing three parents above the panel; if that chain
            // differs, the removal quietly does nothing.
            var pdfViewer = parentPanel?.Parent?.Parent?.Parent as SfPdfViewer;
            if (pdfViewer != null)
            {
                pdfViewer.RemoveAnnotation(annotation);
            }
        }

        internal void CloseReplyInput()
        {
            if (replyInputBorder != null)
            {
                // Removing the reply input brings back the separator and shows Add Reply only if
                // the item is still selected.
                repliesContainer.Children.Remove(replyInputBorder);
                replyInputBorder = null;
                
                // To show separator always
                separator.IsVisible = true;
                
                // To show addReplyButton when item is selected
                addReplyButton.IsVisible = isSelected;
            }
        }

        internal void ShowMoreButton()
        {
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = true;
        }

        /// <summary>
        /// Hides More options for every reply in this item's reply container.
        /// </summary>
        internal void HideAllReplyMoreButtons()
        {
            foreach (var commentItem in repliesContainer.Children.OfType<CommentItem>())
                commentItem.HideMoreButton();
        }

        internal void HideMoreButton()
        {
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = false;
            RemoveMoreMenu();
        }

        private void RemoveMoreMenu()
        {
            parentPanel?.HideAnnotationEditMenus();
        }

        private void MoreOptionsButton_Clicked(object sender, EventArgs e)
        {
            if (editMenu != null && sender is MaterialIconButton moreBtn)
            {
                // A second click on the same button while this item's menu is open closes the
                // menu; any other click opens it anchored to that button.
                if (parentPanel?._activeEditMenu == editMenu && _lastClickedMoreOptionsButton == moreBtn)
                {
                    parentPanel?.HideAnnotationEditMenus();
                    _lastClickedMoreOptionsButton = null;
                }
                else
                {
                    parentPanel?.ShowAnnotationEditMenu(editMenu, moreBtn);
                    _lastClickedMoreOptionsButton = moreBtn;
                }
            }
        }

        public void ApplyHoverState(bool isHovered)
        {
            // A selected item keeps its selected background, so hover only changes items that are
            // not selected.
            if (!isSelected)
            {
                if (isHovered)
                {
                    MainBorder.BackgroundColor = parentPanel?.GetCommentsPanelItemHoverBackgroundColor();
                    this.BackgroundColor = parentPanel?.GetCommentsPanelBackgroundColor();
                }
                else
                {
                    MainBorder.BackgroundColor = parentPanel?.GetCommentsPanelBackgroundColor();
                }
            }
        }

        /// <summary>
        /// Hooks pointer enter and exit on the native view to apply the hover state.
        /// </summary>
        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            if (this.Handler?.PlatformView != null)
            {
                // The pointer events are wired only when the native view is a WinUI
                // FrameworkElement; on other platforms there is no hover.
#if WINDOWS
                var platformView = this.Handler.PlatformView as Microsoft.UI.Xaml.FrameworkElement;
                if (platformView != null)
                {
                    // These handlers are added each time a new handler is set and are never
                    // removed.
                    platformView.PointerEntered += (s, e) => ApplyHoverState(true);
                    platformView.PointerExited += (s, e) => ApplyHoverState(false);
                }
#endif
            }
        }

        /// <summary>
        /// The first flag allows the reply input on an item with no replies, the second shows more
        /// options, and the third tells whether the call came from the panel itself.
        /// </summary>
        public void Select(bool allowReplyInputOnEmpty, bool showMore, bool triggeredFromCommentsPanel = false)
        {
            if (parentPanel != null)
            {
                // Menus open on other items are closed before this item is marked selected, so
                // only one menu is visible.
                parentPanel.HideAnnotationEditMenus();
                parentPanel.HideAllCommentItemMoreOptions();
            }
            isSelected = true;
            MainBorder.BackgroundColor = parentPanel?.GetCommentsPanelItemHoverBackgroundColor();
            MainBorder.StrokeThickness = 1;
            repliesContainer.IsVisible = true;
            separator.IsVisible = true;
            addReplyButton.IsVisible = true;
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = showMore;

            // Only show the reply input when triggered from the comments panel and there are no replies and no input open yet.
            if (triggeredFromCommentsPanel && allowReplyInputOnEmpty && (Annotation.Comments == null || Annotation.Comments.Count == 0) && replyInputBorder == null)
            {
                // Item has no comments/replies yet - auto-show the reply inline input.
                separator.IsVisible = false;
                ShowAddReplyInput(Annotation);
            }
        }

        public void Deselect()
        {
            isSelected = false;
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = false;
            parentPanel?.HideAnnotationEditMenus();
            MainBorder.BackgroundColor = parentPanel?.GetCommentsPanelBackgroundColor();
            MainBorder.StrokeThickness = 1;
            // Any open reply input is closed when the item is deselected, and the Add Reply button
            // is hidden after that.
            CloseReplyInput();
            addReplyButton.IsVisible = false;
        }

        private void OnAnnotationTapped(object sender, TappedEventArgs e)
        {
            parentPanel?.HideAllCommentItemMoreOptions();
            // Selecting before telling the panel lets the panel see this item as selected when it
            // updates the others.
            Select(true, true, true);
            parentPanel?.SelectAnnotationItem(this, true);
            ShowMoreButton();
        }

        private string GetAnnotationTypeIcon(Annotation annotation)
        {
            // Checks with a when clause must come before the plain case of the same type, or the
            // plain case would match first and the signature, arrow and cloud icons would never
            // show.
            return annotation switch
            {
                SquareAnnotation => ToolbarMaterialFontName.Rectangle,
                CircleAnnotation => ToolbarMaterialFontName.Circle,
                StampAnnotation stamp when stamp.IsSignature => ToolbarMaterialFontName.Signature,
                StampAnnotation => ToolbarMaterialFontName.Stamp,
                FreeTextAnnotation => ToolbarMaterialFontName.FreeText,
                HighlightAnnotation => ToolbarMaterialFontName.Highlight,
                InkAnnotation ink when ink.IsSignature => ToolbarMaterialFontName.Signature,
                InkAnnotation => ToolbarMaterialFontName.Ink,
                LineAnnotation line when line.LineEndingStyle == LineEndingStyle.Open => ToolbarMaterialFontName.Arrow,
                LineAnnotation => ToolbarMaterialFontName.Line,
                PolygonAnnotation polygon when polygon.BorderStyle == BorderStyle.Cloudy => ToolbarMaterialFontName.Cloud,
                PolygonAnnotation => ToolbarMaterialFontName.Polygon,
                PolylineAnnotation => ToolbarMaterialFontName.Polyline,
                SquigglyAnnotation => ToolbarMaterialFontName.Squiggly,
                StickyNoteAnnotation => ToolbarMaterialFontName.StickyNoteIcons,
                StrikeOutAnnotation => ToolbarMaterialFontName.StrikeThrough,
                UnderlineAnnotation => ToolbarMaterialFontName.Underline,
                _ => "●"
            };
        }

        private void AddReply_Tapped(object sender, EventArgs e)
        {
            separator.IsVisible = false;
            parentPanel?.HideAnnotationEditMenus();
            ShowAddReplyInput(Annotation);
        }

        private void RestoreAnnotationTextLabel()
        {
            // The edit box and the text label take the same grid cell, so the box is removed
            // before the label is put back.
            if (_editInputContainer != null && contentGrid != null)
            {
                contentGrid.Children.Remove(_editInputContainer);
                _editInputContainer = null;
            }
            if (commentLabel != null && contentGrid != null && !contentGrid.Children.Contains(commentLabel))
            {
                commentLabel.IsVisible = true;
                contentGrid.Add(commentLabel, column: 1, row: 2);
            }
        }

        private void ShowInlineEditInput()
        {
            if (contentGrid == null || commentLabel == null) return;

            // Any earlier edit box is removed first, so at most one is open at a time.
            if (_editInputContainer != null)
            {
                contentGrid.Children.Remove(_editInputContainer);
                _editInputContainer = null;
            }

            // The label is taken out while editing and restored by RestoreAnnotationTextLabel.
            if (contentGrid.Children.Contains(commentLabel))
            {
                contentGrid.Children.Remove(commentLabel);
            }

            _editInputContainer = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new Microsoft.Maui.CornerRadius(6) },
                Stroke = parentPanel?.CommentsPanelHeaderSeparatorColor,
                StrokeThickness = 0.5,
                BackgroundColor = parentPanel?.GetCommentsPanelItemHoverBackgroundColor(),
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(8, 6),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };

            var editContainer = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                }
            };

            var commentEntry = new CustomizedEditor
            {
                Text = Annotation.Text,
                FontAutoScalingEnabled = false,
                PlaceholderColor = parentPanel?.CommentsPanelBodyTextColor,
                Placeholder = SfPdfViewerResources.GetLocalizedString("EditYourComment") ?? "Edit your comment...",
                HeightRequest = 34,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill
            };
            commentEntry.SetAccessibility("Edit annotation text input", string.Empty);
            SemanticProperties.SetDescription(commentEntry, "Edit the text content of this annotation.");
            var textInputLayout = new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled,
                Stroke = Colors.Transparent,
                Content = commentEntry,
                ContainerBackground = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                InputViewPadding = 0,
                FocusedStrokeThickness = 0,
                UnfocusedStrokeThickness = 0,
                ShowHint = false,
                ShowHelperText = false,
                ReserveSpaceForAssistiveLabels = false
            };

            var underline = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = parentPanel?.CommentsPanelBodyTextColor,
                HorizontalOptions = LayoutOptions.Fill
            };

            editContainer.Add(textInputLayout, column: 0, row: 0);
            editContainer.Add(underline, column: 0, row: 1);

            var buttonContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 8,
                Margin = new Thickness(0, 6, 0, 0)
            };

            var cancelButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Cancel"),
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                TextColor = parentPanel?.GetCommentsPanelCancelButtonColor(),
                CornerRadius = 18,
                FontSize = 13,
                HeightRequest = 32,
                Padding = new Thickness(10, 4),
                FontAutoScalingEnabled = false
            };
            cancelButton.SetAccessibility("Cancel", string.Empty);
            SemanticProperties.SetDescription(cancelButton, "Cancels the current action.");
            var saveButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Save"),
                FontAutoScalingEnabled = false,
                BackgroundColor = parentPanel?.GetCommentsPanelActionButtonBackgroundColor(),
                TextColor = parentPanel?.GetCommentsPanelActionButtonTextColor(),
                CornerRadius = 18,
                FontSize = 13,
                HeightRequest = 32,
                Padding = new Thickness(12, 4),
                IsEnabled = !string.IsNullOrWhiteSpace(commentEntry.Text) && commentEntry.Text != (Annotation.Text ?? string.Empty)
            };
            saveButton.SetAccessibility("Save", string.Empty);
            SemanticProperties.SetDescription(saveButton, "Saves the changes made to the annotation.");

            buttonContainer.Children.Add(cancelButton);
            buttonContainer.Children.Add(saveButton);

            var mainStackLayout = new StackLayout { Spacing = 6 };
            mainStackLayout.Children.Add(editContainer);
            mainStackLayout.Children.Add(buttonContainer);

            _editInputContainer.Content = mainStackLayout;
            contentGrid.Add(_editInputContainer, column: 1, row: 2);
            // The edit box spans the more-options column too, so it gets the full width of the
            // item.
            Grid.SetColumnSpan(_editInputContainer, 2);

            commentEntry.Focus();

            commentEntry.TextChanged += (s, e) =>
            {
                saveButton.IsEnabled = !string.IsNullOrWhiteSpace(commentEntry.Text) && commentEntry.Text != (Annotation.Text ?? string.Empty);
            };

            cancelButton.Clicked += (s, e) => RestoreAnnotationTextLabel();

            saveButton.Clicked += (s, e) =>
            {
                // The text is trimmed before saving, so leading and trailing spaces never reach
                // the annotation.
                string newText = commentEntry.Text?.Trim();
                if (!string.IsNullOrEmpty(newText))
                {
                    // Free text and sticky notes are also marked confirmed when their text is set
                    // this way; other types only get the text.
                    if (Annotation is FreeTextAnnotation ft)
                    {
                        ft.Text = newText;
                        ft.IsConfirmed = true;
                    }
                    else if (Annotation is StickyNoteAnnotation sn)
                    {
                        sn.Text = newText;
                        sn.IsConfirmed = true;
                    }
                    else
                    {
                        Annotation.Text = newText;
                    }
                    commentLabel.Text = newText;
                    // The new modified time is set here, after the text change, and is shown in
                    // the date label right away.
                    Annotation.ModifiedDate = DateTime.Now;
                    if (_dateLabelReference != null)
                        _dateLabelReference.Text = parentPanel?.GetFormattedDateTimeByCulture(Annotation.ModifiedDate);
                }
                // The label is restored whether or not the text was saved, so Save on trimmed
                // empty text acts like Cancel.
                RestoreAnnotationTextLabel();
            };
        }

        internal void ShowAddReplyInput(Annotation annotation)
        {
            // Only one reply input is kept; opening a new one drops the old one and anything typed
            // in it.
            if (replyInputBorder != null)
            {
                repliesContainer.Children.Remove(replyInputBorder);
                replyInputBorder = null;
            }

            // Wrap content inside a Border
            replyInputBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new Microsoft.Maui.CornerRadius(8) },
                Stroke = parentPanel?.CommentsPanelHeaderSeparatorColor,
                StrokeThickness = 0.5,
                BackgroundColor = parentPanel?.GetCommentsPanelItemHoverBackgroundColor(),
                Margin = new Thickness(8, 8, 8, 8),
                Padding = new Thickness(2)
            };

            var inputRow = new Grid
            {
                Padding = new Thickness(12),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var typeIcon = new Label
            {
                WidthRequest = 18,
                HeightRequest = 18,
                FontSize = 18,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2, 5, 0),
                FontFamily = "MauiMaterialAssets",
                Text = GetAnnotationTypeIcon(Annotation),
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                FontAutoScalingEnabled = false
            };
            
            string authorName;
            // Unlike the header, a new reply never uses the annotation's author, only the panel
            // author or the guest name.
            if (!string.IsNullOrEmpty(parentPanel?.Author))
                authorName = parentPanel.Author;
            else
                authorName = SfPdfViewerResources.GetLocalizedString("GuestUser") ?? "Guest User";

            var authorLabel = new Label
            {
                Text = authorName,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 14,
                TextColor = parentPanel?.CommentsPanelTitleTextColor,
                FontAutoScalingEnabled = false,
            };

            var dateLabel = new Label
            {
                Text = parentPanel?.GetFormattedDateTimeByCulture(DateTime.Now),
                FontSize = 12,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                FontAutoScalingEnabled = false
            };

            var editContainer = new Grid
            {
                Margin = new Thickness(0, 8, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                }
            };

            string editPlaceholder = SfPdfViewerResources.GetLocalizedString("AddYourComment") ?? "Add a comment...";
            var commentEntry = new CustomizedEditor
            {
                Placeholder = editPlaceholder,
                PlaceholderColor = parentPanel?.CommentsPanelBodyTextColor,
                HeightRequest = 46,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Fill,
                FontAutoScalingEnabled = false
            };
            commentEntry.SetAccessibility("Edit annotation text input", string.Empty);
            var textInputLayout = new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled,
                Stroke = Colors.Transparent,
                Content = commentEntry,
                ContainerBackground = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                InputViewPadding = 0,
                FocusedStrokeThickness = 0,
                UnfocusedStrokeThickness = 0,
                ShowHint = false,
                ShowHelperText = false,
                ReserveSpaceForAssistiveLabels = false,
            };

            var underline = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = parentPanel?.CommentsPanelBodyTextColor,
                HorizontalOptions = LayoutOptions.Fill
            };

            editContainer.Add(textInputLayout, column: 0, row: 0);

            editContainer.Add(underline, column: 0, row: 1);

            var buttonContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 8,
                Padding = new Thickness(0, 12, 0, 0)
            };

            var cancelbutton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Cancel") ?? "Cancel",
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor(),
                TextColor = parentPanel?.GetCommentsPanelCancelButtonColor(),
                BorderColor = parentPanel?.CommentsPanelContentBackgroundColor,
                CornerRadius = 20,
                FontSize = 14,
                FontAutoScalingEnabled = false,
            };
            cancelbutton.SetAccessibility("Cancel reply button", string.Empty);
            var replyButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Reply") ?? "Reply",
                BackgroundColor = parentPanel?.GetCommentsPanelActionButtonBackgroundColor(),
                TextColor = parentPanel?.GetCommentsPanelActionButtonTextColor(),
                CornerRadius = 20,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                IsEnabled = false,
                FontAutoScalingEnabled = false,
            };
            replyButton.SetAccessibility("Reply", string.Empty);
            SemanticProperties.SetDescription(replyButton, "Submits the reply for this annotation.");

            buttonContainer.Children.Add(cancelbutton);
            buttonContainer.Children.Add(replyButton);

            inputRow.Add(authorLabel, column: 0, row: 0);
            inputRow.Add(dateLabel, column: 0, row: 1);
            Grid.SetColumnSpan(authorLabel, 2);
            Grid.SetColumnSpan(dateLabel, 2);

            inputRow.Add(editContainer, column: 0, row: 2);
            Grid.SetColumnSpan(editContainer, 2);

            inputRow.Add(buttonContainer, column: 0, row: 3);
            Grid.SetColumnSpan(buttonContainer, 2);
            replyInputBorder.Content = inputRow;
            repliesContainer.Children.Add(replyInputBorder);

            commentEntry.Focus();

            commentEntry.TextChanged += (s, e) =>
            {
                replyButton.IsEnabled = !string.IsNullOrWhiteSpace(commentEntry.Text);
            };

            cancelbutton.Clicked += (s, e) =>
            {
                repliesContainer.Children.Remove(replyInputBorder);
                separator.IsVisible = true;
                RemoveMoreMenu();
            };

            replyButton.Clicked += (s, e) =>
            {
                // The text is added untrimmed, but whitespace-only text is refused both here and
                // in AddNewReply.
                if (!string.IsNullOrWhiteSpace(commentEntry.Text))
                {
                    AddNewReply(commentEntry.Text, authorName);
                    repliesContainer.Children.Remove(replyInputBorder);
                    RemoveMoreMenu();
                    separator.IsVisible = true;
                }
            };
        }

        private void AddNewReply(string replyText, string author)
        {
            // A blank reply adds nothing to the annotation or the list.
            if (string.IsNullOrWhiteSpace(replyText)) return;

            var newComment = new Comment
            {
                Text = replyText,
                Author = author,
                ModifiedDate = DateTime.Now
            };

            // The reply is added to the annotation's Comments first, so the model holds it before
            // its item appears in the list.
            Annotation.Comments.Add(newComment);

            var commentItem = new CommentItem(newComment, Annotation, repliesContainer, this);
            repliesContainer.Children.Add(commentItem);
        }
    }
}
