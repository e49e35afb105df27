/*
 * Shows one comment or reply of a PDF annotation inside the comments panel as a grid with the
 * author, the modified date, the text and a hidden more-options button, and lets the user edit or
 * delete it in place. Tapping the item hides other more-options buttons and edit menus through the
 * owning CommentsPanel and the parent AnnotationItem, selects the parent annotation, and then
 * reveals this item's button. The button toggles an Edit/Delete menu that the panel tracks as its
 * active edit menu. Edit swaps the text label in grid row 2 for an editor with Cancel and Save.
 * Delete removes the Comment from the annotation's list and this view from its replies container.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Displays the Comment and keeps the Annotation it belongs to; the constructor needs a
    /// non-null parentAnnotationItem because it reads that item's parentPanel before anything else.
    /// </summary>
    internal class CommentItem : ContentView
    {
        /// <summary>
        /// Built once in the constructor and reused on every open; the panel's active menu is
        /// compared to it by reference to tell whether this item's menu is the one showing.
        /// </summary>
        private CustomBorder editMenu;
        /// <summary>
        /// Button that last opened the menu; together with the panel's active menu it decides
        /// whether the next press closes the menu or reopens it.
        /// </summary>
        private MaterialIconButton _lastClickedMoreOptionsButton = null;
        /// <summary>
        /// List inside editMenu that holds the localized Edit and Delete entries.
        /// </summary>
        private Syncfusion.Maui.ListView.SfListView editListItem;
        private Grid _commentGrid;
        /// <summary>
        /// Container whose CommentItem children are this item's siblings; when null, the sibling
        /// hiding is skipped and Delete removes only the data, not the view.
        /// </summary>
        private StackLayout? _parentRepliesContainer;
        private AnnotationItem _parentAnnotationItem;
        private Label _dateLabelReference;
        private MaterialIconButton moreOptionsButton;
        /// <summary>
        /// Comment text as last saved; Save is enabled only while the editor text differs from it,
        /// and each save updates it.
        /// </summary>
        private string? _originalCommentText;
        /// <summary>
        /// Border that holds the editor and its buttons while editing; null at all other times.
        /// </summary>
        private Border? _editInputContainer;
        /// <summary>
        /// Occupies row 2, column 1 of the grid, and is taken out of the grid while the edit
        /// container fills that cell.
        /// </summary>
        private Label _commentTextLabel;
        /// <summary>
        /// Panel taken from the parent annotation item; it supplies colors and date formatting and
        /// hides the shared edit menus.
        /// </summary>
        private CommentsPanel _commentsPanel;

        public Comment Comment { get; }
        public Annotation annotation { get; set; }

        public CommentItem(Comment comment, Annotation parent, StackLayout? parentRepliesContainer, AnnotationItem? parentAnnotationItem)
        {
            this.Comment = comment;
            // Must run before CreateEditMenu on the next line, which reads _commentsPanel for the
            // menu colors; the null-forgiving access throws here if parentAnnotationItem is null.
            _commentsPanel = parentAnnotationItem!.parentPanel;
            editMenu = CreateEditMenu();
            this.annotation = parent;
            _parentRepliesContainer = parentRepliesContainer;
            _parentAnnotationItem = parentAnnotationItem;
            // Snapshot of the starting text, used later to enable or disable Save.
            _originalCommentText = comment.Text;

            this.Padding = new Thickness(0);
            this.Margin = new Thickness(4, 2, 4, 2);
            this.BackgroundColor =_commentsPanel?.GetCommentsPanelContentBackgroundColor();

            // Three columns: a 24-wide icon slot, a star column for the text and a 42-wide column
            // for the button. Three auto-height rows hold the author, the date and the text.
            _commentGrid = new Grid
            {
                Padding = new Thickness(16, 12),
                RowSpacing = 4,
                ColumnSpacing = 6,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 42 }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = _commentsPanel?.GetCommentsPanelContentBackgroundColor(),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            _commentGrid.SetAccessibility("Comment item", "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(_commentGrid, $"Comment item with author, date, and text.");

            // An invisible 18x18 box that keeps column 0 filled, so the text column starts at the
            // same offset for every item.
            var iconPlaceholder = new BoxView { WidthRequest = 18, HeightRequest = 18, Opacity = 0, IsEnabled = false };
            // Preview removed — annotation-type icons are intentionally not shown in the comments list.
            var authorLabel = new Label
            {
                Text = !string.IsNullOrEmpty(comment.Author) ? comment.Author : SfPdfViewerResources.GetLocalizedString("GuestUser") ?? "Guest User",
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = 14,
                TextColor = _commentsPanel?.CommentsPanelTitleTextColor,
                FontAutoScalingEnabled = false
            };
            // The label text, already resolved to the author or to the localized guest fallback
            // when the author is null or empty, also serves as its accessible name.
            authorLabel.SetAccessibility(authorLabel.Text, "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(authorLabel, $"Author of the comment");
            // Uses the panel's culture-aware format; only when the panel is null does it fall back
            // to an invariant pattern of abbreviated month, two-digit day and 12-hour time with
            // AM/PM.
            _dateLabelReference = new Label
            {
                Text = _commentsPanel?.GetFormattedDateTimeByCulture(comment.ModifiedDate) ?? comment.ModifiedDate.ToString("MMM dd, h:mm tt", CultureInfo.InvariantCulture),
                FontSize = 12,
                TextColor = _commentsPanel?.CommentsPanelBodyTextColor,
                Margin = new Thickness(0, 0, 0, 4),
                FontAutoScalingEnabled = false
            };
            _dateLabelReference.SetAccessibility(_dateLabelReference.Text, "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(_dateLabelReference, $"Last modified on {_dateLabelReference.Text}");
            _commentTextLabel = new Label
            {
                Text = comment.Text,
                FontSize = 12,
                TextColor = _commentsPanel?.CommentsPanelBodyTextColor,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAutoScalingEnabled = false
            };
            _commentTextLabel.SetAccessibility("", "", SemanticHeadingLevel.None);
            // A blank comment gets a generic description, so screen readers never announce an
            // empty string.
            SemanticProperties.SetDescription(_commentTextLabel, string.IsNullOrWhiteSpace(_commentTextLabel.Text) ? "Comment text." : _commentTextLabel.Text);
            // Starts hidden; OnCommentTapped shows it and HideMoreButton hides it again.
            moreOptionsButton = new MaterialIconButton
            {
                Text = ToolbarMaterialFontName.MoreOption,
                FontFamily = "MauiMaterialAssets",
                FontSize = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = _commentsPanel?.CommentsPanelBodyTextColor,
                IsVisible = false,
                FontAutoScalingEnabled = false
            };
            moreOptionsButton.SetAccessibility("More options", "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(moreOptionsButton, "Opens the comment actions menu.");

            // The placeholder and the button each span all three rows, so the author, date and
            // text stack in the middle column between them.
            _commentGrid.Add(iconPlaceholder, 0, 0);
            _commentGrid.SetRowSpan(iconPlaceholder, 3);
            _commentGrid.Add(authorLabel, 1, 0);
            _commentGrid.Add(_dateLabelReference, 1, 1);
            _commentGrid.Add(_commentTextLabel, 1, 2);
            _commentGrid.Add(moreOptionsButton, 2, 0);
            _commentGrid.SetRowSpan(moreOptionsButton, 3);

            var commentItemStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = _commentsPanel?.GetCommentsPanelContentBackgroundColor()
            };
            commentItemStack.Children.Add(_commentGrid);

            // Taps go to MoreOptionsButton_Tapped and clicks go to MoreOptionsButton_Clicked; both
            // toggle the same editMenu.
            var moreOptionsTapGesture = new TapGestureRecognizer();
            moreOptionsTapGesture.Tapped += MoreOptionsButton_Tapped;
            moreOptionsButton.GestureRecognizers.Add(moreOptionsTapGesture);
            moreOptionsButton.Clicked += MoreOptionsButton_Clicked;

            // Tap handling on the whole comment item - toggle more-options visibility
            var tapGesture = new TapGestureRecognizer();
            // A tap anywhere on the grid selects this comment and reveals its more-options button.
            tapGesture.Tapped += OnCommentTapped;
            _commentGrid.GestureRecognizers.Add(tapGesture);

            // Defaults: don't set widths/heights so items stretch to container width
            this.HorizontalOptions = LayoutOptions.Fill;
            this.VerticalOptions = LayoutOptions.Start;
            _commentGrid.HorizontalOptions = LayoutOptions.Fill;
            _commentGrid.VerticalOptions = LayoutOptions.Start;
            _commentGrid.BackgroundColor = _commentsPanel?.GetCommentsPanelContentBackgroundColor();
            _commentGrid.Margin = 0;
            // The grid, not a wrapper, becomes the view's content, so ShowEditReplyInput and
            // RestoreCommentTextLabel change what is displayed directly.
            this.Content = _commentGrid;
            }

        /// <summary>
        /// Clears every more-options button and edit menu first, so the button revealed at the end
        /// is the only one visible.
        /// </summary>
        private void OnCommentTapped(object? sender, TappedEventArgs e)
        {
            // Hide more options on all comments and annotations first
            _commentsPanel?.HideAllCommentItemMoreOptions();
            _parentAnnotationItem?.HideMoreButton();
            _parentAnnotationItem?.parentPanel?.HideAnnotationEditMenus();

            // Tell parent panel about suppress-more state and select this item explicitly
            var panel = GetCommentsPanel();
            if (panel != null && _parentAnnotationItem != null)
            {
                // Set before SelectAnnotationItem, so that call can see which annotation the
                // suppression applies to.
                panel.SuppressMoreForAnnotation = _parentAnnotationItem.Annotation;
                panel.SelectAnnotationItem(_parentAnnotationItem, true, true, true);
            }

            // Show more-options for this comment
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = true;

            // Hide more options on sibling comment items only
            if (_parentRepliesContainer != null)
            {
                // Only CommentItem children are visited; any other views in the container are
                // ignored.
                foreach (var child in _parentRepliesContainer.Children.OfType<CommentItem>())
                {
                    if (child != this)
                        child.HideMoreButton();
                }
            }
        }

        /// <summary>
        /// Walks up the current visual Parent chain and returns the first CommentsPanel found, or
        /// null when the item is not attached under one. Unlike _commentsPanel, the result reflects
        /// where the view currently sits.
        /// </summary>
        private CommentsPanel? GetCommentsPanel()
        {
            var node = this.Parent;
            while (node != null)
            {
                if (node is CommentsPanel panel) return panel;
                node = node.Parent;
            }
            return null;
        }

        /// <summary>
        /// Deselects the parent annotation item and hides its button, hides the siblings' buttons,
        /// then shows this item's button.
        /// </summary>
        private void SelectThisCommentItem()
        {
            _parentAnnotationItem?.HideMoreButton();
            _parentAnnotationItem?.Deselect();
            // Hide more options on sibling comment items
            if (_parentRepliesContainer != null)
            {
                foreach (var child in _parentRepliesContainer.Children.OfType<CommentItem>())
                {
                    if (child != this)
                    {
                        child.HideMoreButton();
                    }
                }
            }
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = true;
        }

        /// <summary>
        /// RemoveMoreMenu closes whatever edit menu the panel is tracking, not only this item's,
        /// and clears the toggle state.
        /// </summary>
        internal void HideMoreButton()
        {
            if (moreOptionsButton != null)
                moreOptionsButton.IsVisible = false;
            RemoveMoreMenu();
        }

        /// <summary>
        /// Works as a toggle. If the panel's active menu is this editMenu and the same button
        /// opened it, the menu closes. Otherwise any open menu closes first and this menu opens
        /// anchored to the button. The pattern variable hides the field of the same name.
        /// </summary>
        private void MoreOptionsButton_Clicked(object? sender, EventArgs e)
        {
            if (editMenu != null && sender is MaterialIconButton moreOptionsButton)
            {
                var panel = _parentAnnotationItem?.parentPanel;
                // Without a panel there is nothing to show the menu in, so the click is ignored.
                if (panel == null) return;
                if (panel._activeEditMenu == editMenu && _lastClickedMoreOptionsButton == moreOptionsButton)
                {
                    panel.HideAnnotationEditMenus();
                    _lastClickedMoreOptionsButton = null;
                }
                else
                {
                    panel.HideAnnotationEditMenus();
                    panel.ShowAnnotationEditMenu(editMenu, moreOptionsButton);
                    _lastClickedMoreOptionsButton = moreOptionsButton;
                }
            }
        }
        /// <summary>
        /// Hides the more-options buttons of all comment items, then applies the same open/close
        /// toggle as MoreOptionsButton_Clicked. Unlike that method, the show branch calls
        /// ShowAnnotationEditMenu directly without closing other menus first.
        /// </summary>
        private void MoreOptionsButton_Tapped(object? sender, EventArgs e)
        {
            // handle taps on the more options button
            if (editMenu != null && sender is MaterialIconButton moreOptionsButton)
            {
                _commentsPanel?.HideAllCommentItemMoreOptions();
                // When _commentsPanel is null this comparison is false, because editMenu is
                // non-null. The else branch then does nothing except record the button, which is
                // why the next line can use the panel without a null check.
                if (_commentsPanel?._activeEditMenu == editMenu && _lastClickedMoreOptionsButton == moreOptionsButton)
                {
                    _commentsPanel.HideAnnotationEditMenus();
                    _lastClickedMoreOptionsButton = null;
                }
                else
                {
                    _commentsPanel?.ShowAnnotationEditMenu(editMenu, moreOptionsButton);
                    _lastClickedMoreOptionsButton = moreOptionsButton;
                }
            }
        }
        /// <summary>
        /// Clearing the last-clicked button means the next press on any button opens the menu
        /// instead of toggling it closed.
        /// </summary>
        private void RemoveMoreMenu()
        {
            // Delegate to the panel to hide any tracked edit menu overlay
            _commentsPanel?.HideAnnotationEditMenus();
            _lastClickedMoreOptionsButton = null;
        }

        /// <summary>
        /// Removes the comment from the annotation's data first, then the view from its replies
        /// container. For a main comment, where the container is null, the data is removed but the
        /// view stays in place.
        /// </summary>
        private void RemoveComment(Comment commentToRemove)
        {
            // Remove from annotation comments list (service-level)
            if (annotation.Comments.Contains(commentToRemove))
            {
                annotation.Comments.Remove(commentToRemove);
            }

            // Remove visual element: if this is a main comment (no parent container) we cannot remove the main leaf
            if (_parentRepliesContainer != null && _parentRepliesContainer.Children.Contains(this))
            {
                _parentRepliesContainer.Children.Remove(this);
            }
        }

        /// <summary>
        /// Compares the tapped entry's string with the same localized texts used to build the menu.
        /// Edit opens the inline editor, Delete removes the comment, and any other value does
        /// nothing. In every case the edit menus are hidden afterwards.
        /// </summary>
        private void EditListItem_ItemTapped(object? sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
        {
            string editText = SfPdfViewerResources.GetLocalizedString("Edit") ?? "Edit";
            string deleteText = SfPdfViewerResources.GetLocalizedString("Delete") ?? "Delete";
            var selectedItem = e.DataItem?.ToString() ?? string.Empty;
            if (selectedItem == editText)
            {
                ShowEditReplyInput();
            }
            else if (selectedItem == deleteText)
            {
                RemoveComment(this.Comment);
            }
            _parentAnnotationItem?.parentPanel?.HideAnnotationEditMenus();
        }

        /// <summary>
        /// Builds a 130x96 rounded, shadowed popup with 8 units of padding at the top and the
        /// bottom, leaving 80 units for the two-entry list.
        /// </summary>
        private CustomBorder CreateEditMenu()
        {
            var editMenu = new CustomBorder
            {
                WidthRequest = 130,
                HeightRequest = 96,
                Stroke = Colors.Transparent,
                BackgroundColor =_commentsPanel?.GetCommentsPanelEditMenuBackgroundColor(),
                Padding = new Thickness(0, 8, 0, 8),
            };
            editMenu.SetAccessibility("Comment edit menu", "Options for editing or deleting the comment.", SemanticHeadingLevel.None);

            string editText = SfPdfViewerResources.GetLocalizedString("Edit") ?? "Edit";
            string deleteText = SfPdfViewerResources.GetLocalizedString("Delete") ?? "Delete";
            List<string> sourceCollection = new List<string>() { editText, deleteText };
            editMenu.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = new CornerRadius(5),
            };
            editMenu.Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Color.FromArgb("#000000")),
                Offset = new Point(1, 3),
                Radius = 5,
                Opacity = 0.3f
            };

            // SelectionBackground matches the content background, so a tapped entry shows no
            // visible highlight.
            editListItem = new Syncfusion.Maui.ListView.SfListView()
            {
                AutoFitMode = Syncfusion.Maui.ListView.AutoFitMode.DynamicHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                SelectionBackground = _commentsPanel?.GetCommentsPanelContentBackgroundColor(),
                ItemsSource = sourceCollection,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                ScrollBarVisibility = ScrollBarVisibility.Never,
            };
            // ItemSize is the base row height; DynamicHeight lets each row grow to fit its label,
            // whose vertical padding alone adds up to 20.
            editListItem.ItemSize = 20;
           editListItem.ItemTemplate = new DataTemplate(() =>
            {
                var lbl = new Label
                {
                    FontSize = 14,
                    FontAutoScalingEnabled = false,
                    Padding = new Thickness(18, 10, 0, 10),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The "." path binds each label to the list item itself, which is the plain Edit
                // or Delete string.
                lbl.SetBinding(Label.TextProperty,
                    Syncfusion.Maui.Core.Internals.BindingHelper.CreateBinding<string, string>(".", (item) => item));
                return lbl;
            });
            editListItem.ItemTapped += EditListItem_ItemTapped;
            // Wrap in a custom container
            editMenu.Content = editListItem;

            return editMenu;
        }

        /// <summary>
        /// Maps each annotation type to a toolbar glyph; any type not listed gets a plain bullet.
        /// </summary>
        private string GetAnnotationTypeIcon(Annotation annotation)
        {
            return annotation switch
            {
                SquareAnnotation => ToolbarMaterialFontName.Rectangle,
                CircleAnnotation => ToolbarMaterialFontName.Circle,
                StampAnnotation => ToolbarMaterialFontName.Stamp,
                FreeTextAnnotation => ToolbarMaterialFontName.FreeText,
                HighlightAnnotation => ToolbarMaterialFontName.Highlight,
                InkAnnotation => ToolbarMaterialFontName.Ink,
                LineAnnotation => ToolbarMaterialFontName.Line,
                PolygonAnnotation => ToolbarMaterialFontName.Polygon,
                PolylineAnnotation => ToolbarMaterialFontName.Polyline,
                SquigglyAnnotation => ToolbarMaterialFontName.Squiggly,
                StickyNoteAnnotation => ToolbarMaterialFontName.StickyNoteIcons,
                StrikeOutAnnotation => ToolbarMaterialFontName.StrikeThrough,
                UnderlineAnnotation => ToolbarMaterialFontName.Underline,
                _ => "●"
            };
        }

        /// <summary>
        /// Removes the edit container and puts the text label back into row 2, column 1 if it is
        /// not already there. When no edit is in progress and the label is still in the grid, the
        /// call changes nothing.
        /// </summary>
        private void RestoreCommentTextLabel()
        {
            if (_editInputContainer != null && _commentGrid != null)
            {
                _commentGrid.Children.Remove(_editInputContainer);
                _editInputContainer = null;
            }

            if (_commentTextLabel != null && _commentGrid != null && !_commentGrid.Children.Contains(_commentTextLabel))
            {
                _commentTextLabel.IsVisible = true;
                _commentGrid.Add(_commentTextLabel, 1, 2);
            }
        }

        /// <summary>
        /// Replaces the text label with an inline editor plus Cancel and Save. Returns early if the
        /// grid or the label is missing.
        /// </summary>
        private void ShowEditReplyInput()
        {
            if (_commentGrid == null || _commentTextLabel == null) return;

            // Removing an existing editor first means choosing Edit twice never stacks two editors
            // in the same cell.
            if (_editInputContainer != null)
            {
                _commentGrid.Children.Remove(_editInputContainer);
                _editInputContainer = null;
            }

            // Hide the comment text label while editing
            if (_commentGrid.Children.Contains(_commentTextLabel))
            {
                // The label leaves the grid rather than being hidden, so that
                // RestoreCommentTextLabel can tell from grid membership whether it needs to be
                // added back.
                _commentGrid.Children.Remove(_commentTextLabel);
            }

            // Inline comment edit box overlay inside the grid
            // Combined editor + action row wrapped in a compact bordered container
            _editInputContainer = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(6) },
                Stroke = _commentsPanel?.CommentsPanelHeaderSeparatorColor,
                StrokeThickness = 0.5,
                BackgroundColor = _commentsPanel?.GetCommentsPanelItemHoverBackgroundColor(),
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(8, 6),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };

            // An auto-height row for the input and a 1-unit row for the underline separator drawn
            // beneath it.
            var editorGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 1 }
                }
            };

            // Prefilled with the comment's current text, so Save stays disabled until the text
            // actually changes.
            var commentEntry = new CustomizedEditor
            {
                Text = this.Comment.Text,
                FontAutoScalingEnabled = false,
                Placeholder = SfPdfViewerResources.GetLocalizedString("EditYourComment") ?? "Edit your comment...",
                PlaceholderColor = _commentsPanel?.CommentsPanelBodyTextColor,
                HeightRequest = 34,
                TextColor = _commentsPanel?.CommentsPanelBodyTextColor,
                BackgroundColor = _commentsPanel?.GetCommentsPanelContentBackgroundColor(),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill
            };

            commentEntry.SetAccessibility("Edit comment text input", "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(commentEntry, "Edit the text content of this comment.");
            // Hint, helper text, stroke and reserved label space are all turned off, so the filled
            // container only adds padding around the editor.
            var inputLayout = new Syncfusion.Maui.Core.SfTextInputLayout
            {
                ContainerType = Syncfusion.Maui.Core.ContainerType.Filled,
                Padding = new Thickness(8, 10, 8, 0),
                Stroke = Colors.Transparent,
                ShowHint = false,
                ShowHelperText = false,
                ReserveSpaceForAssistiveLabels = false,
                Content = commentEntry,
                ContainerBackground = _commentsPanel?.GetCommentsPanelContentBackgroundColor(),
                InputViewPadding = 0,
                FocusedStrokeThickness = 0,
                UnfocusedStrokeThickness = 0
            };
            // Drawn in the body text color to act as the input's underline, because the layout's
            // own strokes are set to zero.
            var inputSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = _commentsPanel?.CommentsPanelBodyTextColor,
                HorizontalOptions = LayoutOptions.Fill
            };
            editorGrid.Add(inputLayout, 0, 0);
            editorGrid.Add(inputSeparator, 0, 1);

            // Action buttons below the entry, right-aligned (Cancel then Save)
            var actionsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 8,
                Margin = new Thickness(0, 6, 0, 0)
            };

            var cancelButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Cancel"),
                FontAutoScalingEnabled = false,
                BackgroundColor = _commentsPanel?.GetCommentsPanelContentBackgroundColor(),
                TextColor = _commentsPanel?.GetCommentsPanelCancelButtonColor(),
                CornerRadius = 18,
                FontSize = 13,
                HeightRequest = 32,
                Padding = new Thickness(10, 4)
            };
            cancelButton.SetAccessibility("Cancel", "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(cancelButton, "Cancels editing the comment.");

            // Uses the same rule as the TextChanged handler. With an original text of "Fix", an
            // editor text of "Fix" leaves Save disabled, "Fix it" enables it, and "   " disables
            // it.
            var saveButton = new Button
            {
                Text = SfPdfViewerResources.GetLocalizedString("Save"),
                FontAutoScalingEnabled = false,
                BackgroundColor = _commentsPanel?.GetCommentsPanelActionButtonBackgroundColor(),
                TextColor = _commentsPanel?.GetCommentsPanelActionButtonTextColor(),
                CornerRadius = 18,
                FontSize = 13,
                HeightRequest = 32,
                Padding = new Thickness(12, 4),
                IsEnabled = !string.IsNullOrWhiteSpace(commentEntry.Text) && commentEntry.Text != _originalCommentText
            };
            saveButton.SetAccessibility("Save", "", SemanticHeadingLevel.None);
            SemanticProperties.SetDescription(saveButton, "Saves the updated comment text.");

            actionsRow.Children.Add(cancelButton);
            actionsRow.Children.Add(saveButton);

            var inputContainerLayout = new StackLayout { Spacing = 6 };
            inputContainerLayout.Children.Add(editorGrid);
            inputContainerLayout.Children.Add(actionsRow);

            _editInputContainer.Content = inputContainerLayout;
            // Placed in the text cell and spanned across two columns, so the editor also covers
            // the 42-wide button column.
            _commentGrid.Add(_editInputContainer, 1, 2);
            Grid.SetColumnSpan(_editInputContainer, 2);

            // focus the entry so user can start typing immediately
            commentEntry.Focus();

            // Re-checks the rule on every keystroke and compares against _originalCommentText,
            // which Save updates.
            commentEntry.TextChanged += (s, e) => saveButton.IsEnabled = !string.IsNullOrWhiteSpace(commentEntry.Text) && commentEntry.Text != _originalCommentText;

            // Cancel discards the editor text; the Comment and both labels keep their previous
            // values.
            cancelButton.Clicked += (s, e) =>
            {
                RestoreCommentTextLabel();
                RemoveMoreMenu();
            };

            // Writes the new text into the Comment, moves the saved-text snapshot and stamps the
            // modified date, then refreshes the text and date labels along with their
            // accessibility descriptions.
            saveButton.Clicked += (s, e) =>
            {
                // Repeats the blank check even though Save is disabled for blank text, so
                // whitespace-only input never overwrites the comment.
                if (!string.IsNullOrWhiteSpace(commentEntry.Text))
                {
                    this.Comment.Text = commentEntry.Text;
                    _originalCommentText = commentEntry.Text;
                    // Uses local time, which the date label then formats through the panel.
                    this.Comment.ModifiedDate = System.DateTime.Now;

                    if (_commentTextLabel != null)
                    {
                        _commentTextLabel.Text = commentEntry.Text;
                        SemanticProperties.SetDescription(_commentTextLabel, _commentTextLabel.Text);
                    }
                    if (_dateLabelReference != null)
                    {
                        _dateLabelReference.Text = _commentsPanel?.GetFormattedDateTimeByCulture(this.Comment.ModifiedDate);
                        _dateLabelReference.SetAccessibility(_dateLabelReference.Text, "", SemanticHeadingLevel.None);
                        SemanticProperties.SetDescription(_dateLabelReference, $"Last modified on {_dateLabelReference.Text}");
                    }
                }

                // Runs whether or not anything was saved, so the editor always closes and the edit
                // menu state is reset.
                RestoreCommentTextLabel();
                RemoveMoreMenu();
            };
        }
    }
}
