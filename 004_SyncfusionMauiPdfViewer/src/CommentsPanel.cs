using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a UI panel for displaying and managing comments and replies.
    /// </summary>
    /// <remarks>The CommentsPanel class provides a user interface for viewing, adding, editing, and
    /// organizing comments and replies. It is typically used in document viewing or collaborative editing
    /// applications to enable user feedback and discussion. The panel supports integration with application
    /// resources and UI frameworks, allowing for customization of behavior and appearance.</remarks>
    internal class CommentsPanel: ContentView, IThemeElement
    {
        internal CustomGrid mainLayout;
        private Label? titleLabel;
        private ToolbarButtonIcon? closeIcon;
        private StackLayout contentLayout;
        private Label emptyMessage;
        internal ScrollView scrollView;
        private double panelWidth = ToolbarConstants.CommentsPanelWidth;
        private bool isResizing = false;
        private BoxView topSeparator;
        private BoxView resizeHandler;
        private Point resizeStartPoint;
        private SortedDictionary<int, List<Annotation>>? pageAnnotations;
        private AnnotationItem? selectedAnnotationItem;
        internal Annotation? SuppressMoreForAnnotation = null;
        internal Border? _activeEditMenu;
        internal MaterialIconButton? _activeEditMenuAnchorButton;
        private AbsoluteLayout _rootAbsoluteLayout;
        private List<CommentPageSection> preparedPageSections = new List<CommentPageSection>();
        private readonly SemaphoreSlim updateAnnotationsLock = new SemaphoreSlim(1, 1);
        private bool hasAnnotations = false;
        internal string? Author;
        internal string dateTimeFormat;
        internal System.Globalization.CultureInfo cultureInfo;

        /// <summary>
        /// Identifies the <see cref="CommentsPanelBackgroundColor"/> bindable property, which defines the background color
        /// of the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelBackgroundColorProperty =
            BindableProperty.Create(nameof(CommentsPanelBackgroundColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#F7F2FB"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelHeaderSeparatorColor"/> bindable property, which defines the color of the header separator
        /// in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelHeaderSeparatorColorProperty =
            BindableProperty.Create(nameof(CommentsPanelHeaderSeparatorColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#CAC4D0"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelTitleTextColor"/> bindable property, which defines the color of the title text displayed
        /// in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelTitleTextColorProperty =
            BindableProperty.Create(nameof(CommentsPanelTitleTextColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#1C1B1F"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelBodyTextColor"/> bindable property, which defines the color of the body text
        /// in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelBodyTextColorProperty =
            BindableProperty.Create(nameof(CommentsPanelBodyTextColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#49454F"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelItemHoverBackgroundColor"/> bindable property, which defines the background color
        /// displayed when a user hovers over an item in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelItemHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(CommentsPanelItemHoverBackgroundColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#EDE6F3"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelActionButtonBackgroundColor"/> bindable property, which defines the background color
        /// for action buttons in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelActionButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(CommentsPanelActionButtonBackgroundColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#6750A4"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelActionButtonTextColor"/> bindable property, which defines the text color
        /// for action buttons in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelActionButtonTextColorProperty =
            BindableProperty.Create(nameof(CommentsPanelActionButtonTextColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Colors.White, BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelEditMenuBackgroundColor"/> bindable property, which defines the background color
        /// for edit menus in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelEditMenuBackgroundColorProperty =
            BindableProperty.Create(nameof(CommentsPanelEditMenuBackgroundColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#EEE8F4"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelCancelButtonColor"/> bindable property, which defines the background color
        /// for cancel buttons in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelCancelButtonColorProperty =
            BindableProperty.Create(nameof(CommentsPanelCancelButtonColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Color.FromArgb("#1D192B"), BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelContentBackgroundColor"/> bindable property, which defines the background color
        /// for the content area in the comments panel.
        /// </summary>
        private static readonly BindableProperty CommentsPanelContentBackgroundColorProperty =
            BindableProperty.Create(nameof(CommentsPanelContentBackgroundColor), typeof(Color), typeof(CommentsPanel),
            defaultValue: Microsoft.Maui.Graphics.Colors.Transparent, BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CommentsPanelCountString"/> bindable property, which represents the string displayed
        /// for the comments count.
        /// </summary>
        private static readonly BindableProperty CommentsPanelCountStringProperty =
            BindableProperty.Create(nameof(CommentsPanelCountString), typeof(string), typeof(CommentsPanel), string.Empty, BindingMode.OneWay, propertyChanged: OnAnnotationsCountChanged);

        /// <summary>
        /// Gets or sets the comments panel's background color.
        /// </summary>
        internal Color CommentsPanelBackgroundColor
        {
            get => (Color)GetValue(CommentsPanelBackgroundColorProperty);
            set => SetValue(CommentsPanelBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the header separator in the comments panel.
        /// </summary>
        internal Color CommentsPanelHeaderSeparatorColor
        {
            get => (Color)GetValue(CommentsPanelHeaderSeparatorColorProperty);
            set => SetValue(CommentsPanelHeaderSeparatorColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the title text in the comments panel.
        /// </summary>
        internal Color CommentsPanelTitleTextColor
        {
            get => (Color)GetValue(CommentsPanelTitleTextColorProperty);
            set => SetValue(CommentsPanelTitleTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the body text in the comments panel.
        /// </summary>
        internal Color CommentsPanelBodyTextColor
        {
            get => (Color)GetValue(CommentsPanelBodyTextColorProperty);
            set => SetValue(CommentsPanelBodyTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the item hover background in the comments panel.
        /// </summary>
        internal Color CommentsPanelItemHoverBackgroundColor
        {
            get => (Color)GetValue(CommentsPanelItemHoverBackgroundColorProperty);
            set => SetValue(CommentsPanelItemHoverBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the comments panel action button.
        /// </summary>
        internal Color CommentsPanelActionButtonBackgroundColor
        {
            get => (Color)GetValue(CommentsPanelActionButtonBackgroundColorProperty);
            set => SetValue(CommentsPanelActionButtonBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the comments panel action button text.
        /// </summary>
        internal Color CommentsPanelActionButtonTextColor
        {
            get => (Color)GetValue(CommentsPanelActionButtonTextColorProperty);
            set => SetValue(CommentsPanelActionButtonTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the comments panel edit menu background.
        /// </summary>
        internal Color CommentsPanelEditMenuBackgroundColor
        {
            get => (Color)GetValue(CommentsPanelEditMenuBackgroundColorProperty);
            set => SetValue(CommentsPanelEditMenuBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the comments panel cancel button.
        /// </summary>
        internal Color CommentsPanelCancelButtonColor
        {
            get => (Color)GetValue(CommentsPanelCancelButtonColorProperty);
            set => SetValue(CommentsPanelCancelButtonColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the content background color of the comments panel.
        /// </summary>
        internal Color CommentsPanelContentBackgroundColor
        {
            get => (Color)GetValue(CommentsPanelContentBackgroundColorProperty);
            set => SetValue(CommentsPanelContentBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets a value that represents the displayed string for the comments count.
        /// </summary>
        internal string CommentsPanelCountString
        {
            get => (string)GetValue(CommentsPanelCountStringProperty);
            set => SetValue(CommentsPanelCountStringProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentsPanel"/> class.
        /// </summary>
        internal CommentsPanel()
        {
            // Theme resources are set up before the layout is built, so the colors read into the
            // labels and separators below already carry the theme values.
            ApplyDynamicStyles();
            cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            dateTimeFormat = cultureInfo.DateTimeFormat.ShortDatePattern + " " + cultureInfo.DateTimeFormat.ShortTimePattern;
            // Culture and the date pattern are captured once here; later culture changes do not
            // reach GetFormattedDateTimeByCulture. The pattern joins the short date and short time
            // with one space.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the UI components and layout for the comments panel.
        /// </summary>
        /// <remarks>This method sets up the panel's grid layout, including the title bar, close button,
        /// comment sections, and visual separators. It also attaches event handlers for user interactions such as
        /// closing the panel and resizing it. The method configures platform-specific layout and resizing behavior,
        /// and applies the initial panel style. This private method is intended to be called during panel
        /// construction.</remarks>
        private void InitializeComponent()
        {
            _rootAbsoluteLayout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutFlags(_rootAbsoluteLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_rootAbsoluteLayout, new Rect(0, 0, 1, 1));

            mainLayout = new CustomGrid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                     new RowDefinition { Height = 56 },
                     new RowDefinition { Height = GridLength.Star }
                }
            };

            mainLayout.SetAccessibility("Comments Panel");
            SemanticProperties.SetDescription(mainLayout, "Panel displaying comments and replies for the PDF document.");

            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rect(0, 0, 1, 1));

            // Header with title and close button
            var headerLayout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
             {
                 new ColumnDefinition { Width = GridLength.Star },
                 new ColumnDefinition { Width = 56 }
             },
                Padding = new Thickness(16, 0, 20, 0)
            };

            titleLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("Comments") + CommentsPanelCountString,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                TextColor = CommentsPanelTitleTextColor,
                FontAutoScalingEnabled = false
            };
            titleLabel.SetAccessibility("Comments");
            SemanticProperties.SetHeadingLevel(titleLabel, SemanticHeadingLevel.Level1);

            closeIcon = new ToolbarButtonIcon(ToolbarMaterialFontName.Close)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, -20, 0)
            };

            closeIcon.SetAccessibility("Close comments panel");
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += CloseIcon_Tapped;
            closeIcon.GestureRecognizers.Add(tapGestureRecognizer);
            headerLayout.Children.Add(closeIcon);
            Grid.SetColumn(closeIcon, 1);
            headerLayout.Children.Add(titleLabel);
            Grid.SetColumn(titleLabel, 0);

            // Bottom separators
            var bottomSeparator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Color = CommentsPanelHeaderSeparatorColor
            };

            topSeparator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Color = CommentsPanelHeaderSeparatorColor
            };

            // Layout the header with both separators
            var headerContainer = new Grid
            {
                Children = { topSeparator, headerLayout, bottomSeparator }
            };
            mainLayout.Children.Add(headerContainer);
            Grid.SetRow(headerContainer, 0);

            contentLayout = new StackLayout
            {
                Spacing = 0,
            };

            emptyMessage = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("NoComments") ?? "No Comments available",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20),
                TextColor = CommentsPanelBodyTextColor,
                IsVisible = true,
                FontAutoScalingEnabled=false
            };

            emptyMessage.SetAccessibility("");
            SemanticProperties.SetDescription(emptyMessage, "No comments are currently available.");

            scrollView = new ScrollView
            {
                Content = contentLayout,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };

            scrollView.SetAccessibility("Comments list");
            SemanticProperties.SetDescription(scrollView, "Scroll to view all comments and replies.");

            // Add scroll event handler to hide edit menus when scrolling
            scrollView.Scrolled += OnScrollViewScrolled;

            // Container for either the scroll view or empty message
            var contentContainer = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
            };

            contentContainer.Children.Add(scrollView);
            contentContainer.Children.Add(emptyMessage);
            mainLayout.Children.Add(contentContainer);
            Grid.SetRow(contentContainer, 1);

            var isPhone = Microsoft.Maui.Devices.DeviceInfo.Current.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;
            var isMobilePlatform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android ||
                                   Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS;

            if (isPhone && isMobilePlatform)
            {
                WidthRequest = -1;
                HorizontalOptions = LayoutOptions.Fill;
                VerticalOptions = LayoutOptions.Fill;
                Margin = new Thickness(0, 64, 0, 0);
                _rootAbsoluteLayout.Children.Add(mainLayout);
                Content = _rootAbsoluteLayout;
            }
            else
            {
                WidthRequest = panelWidth;
                HorizontalOptions = LayoutOptions.End;

                resizeHandler = new BoxView
                {
                    WidthRequest = 1,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Fill,
                    Color = CommentsPanelHeaderSeparatorColor
                };

                var panGestureRecognizer = new PanGestureRecognizer();
                panGestureRecognizer.PanUpdated += ResizeHandler_PanUpdated;
                resizeHandler.GestureRecognizers.Add(panGestureRecognizer);

                var rootLayout = new Grid
                {
                    Children = { mainLayout, resizeHandler }
                };
                AbsoluteLayout.SetLayoutFlags(rootLayout, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(rootLayout, new Rect(0, 0, 1, 1));
                
                _rootAbsoluteLayout.Children.Add(rootLayout);
                Content = _rootAbsoluteLayout;
            }

            ApplyPanelStyle();
        }

        /// <summary>
        /// Handles the tap event for the close icon and closes the comments panel.
        /// </summary>
        /// <param name="sender">The event source, typically the control that was tapped.</param>
        /// <param name="e">The event data containing information about the tap.</param>
        private void CloseIcon_Tapped(object? sender, TappedEventArgs e)
        {
            // The panel reaches the viewer through exactly three parent levels; if it is hosted at
            // any other depth, tapping close does nothing.
            if (this.Parent?.Parent?.Parent is SfPdfViewer pdfViewer)
            {
                // Closing goes through the viewer's visibility property instead of removing the
                // panel directly, so the viewer does the actual hiding.
                pdfViewer.SetValue(SfPdfViewer.IsCommentsPanelVisibleProperty, false);
            }
        }

        /// <summary>
        /// Handles the pan update events for the resize handle, enabling interactive resizing of the associated panel.
        /// </summary>
        /// <remarks>This method should be attached to the PanUpdated event of a resize handle to enable
        /// resizing functionality. It ensures that the panel's width does not fall below a specified minimum and updates
        /// the UI in real time as the user drags the handle. Resizing is finalized when the gesture ends or is
        /// canceled.</remarks>
        /// <param name="sender">The source of the pan gesture event, typically the resize handle control.</param>
        /// <param name="e">The event data containing information about the pan gesture, including the type of gesture and total movement
        /// along the X and Y axes.</param>
        private void ResizeHandler_PanUpdated(object? sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // resizeStartPoint is recorded but the running case only uses TotalX, which is
                    // already relative to the start.
                    isResizing = true;
                    resizeStartPoint = new Point(e.TotalX, e.TotalY);
                    break;
                case GestureStatus.Running:
                    if (isResizing)
                    {
                        // TotalX is measured from where the drag started, so the new width comes
                        // from the width saved when the last drag ended, not from the width in the
                        // previous frame. The handle sits on the left edge, so dragging left
                        // (negative TotalX) widens the panel: with a saved width of 300 and TotalX
                        // of -40 the request becomes 340.
                        double newWidth = panelWidth - e.TotalX;

                        // Only a lower bound is applied; nothing here caps the width against the
                        // viewer's size.
                        if (newWidth < ToolbarConstants.CommentsPanelMinWidth)
                            newWidth = ToolbarConstants.CommentsPanelMinWidth;

                        this.WidthRequest = newWidth;
                    }
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    if (isResizing)
                    {
                        // The committed width becomes the base for the next drag. Without this,
                        // every new drag would start again from the first width.
                        panelWidth = this.WidthRequest;
                        isResizing = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the effective flow direction, resolved from the specified element and its ancestors.
        /// </summary>
        /// <param name="element">The element from which to start resolving the flow direction. Cannot be null.</param>
        /// <returns>The first non-default FlowDirection found by traversing the specified element and its parent elements. If no
        /// explicit flow direction is set, returns LeftToRight.</returns>
        internal FlowDirection GetEffectiveFlowDirection(Element element)
        {
            // Walks up from the element and returns the first explicit direction. MatchParent is
            // passed over, and if nothing is set the walk falls back to left-to-right.
            var current = element;
            while (current != null)
            {
                if (current is VisualElement visual && visual.FlowDirection != FlowDirection.MatchParent)
                {
                    return visual.FlowDirection;
                }
                current = current.Parent;
            }
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Inserts a new annotation item into the existing page container inside contentLayout.
        /// If page not found — inserts a new page container in sorted order.
        /// Reuses existing page containers to avoid UI duplication.
        /// </summary>
        internal void InsertAnnotation(Annotation annotation)
        {
            if (annotation == null || contentLayout == null)
                return;

            // Page sections are matched only by page number, so each page has at most one section
            // in contentLayout.
            int annotationPageNumber = annotation.PageNumber;


            // Search if a page container already exists
            CommentPageSection? existingContainer = null;
            bool containerFound = false;
            AnnotationItem? insertedItem = null;

            foreach (var child in contentLayout.Children)
            {
                if (child is CommentPageSection container && container.PageNumber == annotationPageNumber)
                {
                    containerFound = true;
                    existingContainer = container;
                    break;
                }
            }

            // Page already exists — add annotation inside that container
            if (containerFound && existingContainer != null)
            {
                insertedItem = existingContainer.AddAnnotation(annotation);

                if (emptyMessage != null)
                    emptyMessage.IsVisible = false;
            }
            // Page not found — create a new container and insert in sorted position
            else
            {
                var newContainer = new CommentPageSection(annotationPageNumber,this);
                insertedItem = newContainer.AddAnnotation(annotation);

                // Find correct insertion index based on page number
                int insertIndex = 0;
                bool inserted = false;

                // The new section goes in front of the first section with a higher page number, so
                // the sections stay in ascending page order. For example, with pages 2 and 7
                // shown, page 5 is inserted at index 1.
                for (int i = 0; i < contentLayout.Children.Count; i++)
                {
                    if (contentLayout.Children[i] is CommentPageSection container)
                    {
                        if (annotationPageNumber < container.PageNumber)
                        {
                            insertIndex = i;
                            inserted = true;
                            break;
                        }
                    }
                }

                // If no container has higher page number, add at the end
                if (!inserted)
                    insertIndex = contentLayout.Children.Count;

                contentLayout.Children.Insert(insertIndex, newContainer);

                if (emptyMessage != null)
                    emptyMessage.IsVisible = false;
            }

            // Only an item that was actually created updates the count and is selected. Selection
            // here does not notify the viewer and does not allow reply input on an empty item.
            if (insertedItem != null)
            {
                UpdateCommentsPanelCountString();
                SelectAnnotationItem(insertedItem, true, false);
            }
        }

        /// <summary>
        /// Updates or refreshes time information associated with the specified annotation.
        /// </summary>
        /// <remarks>If the specified annotation implements <see cref="FreeTextAnnotation"/>, its text
        /// content will also be refreshed to reflect any changes in the underlying data.</remarks>
        /// <param name="annotation">The annotation whose time information should be updated. Cannot be null.</param>
        internal void UpdateTime(Annotation annotation)
        {
            if (annotation != null)
            {
                //setting updated timeticks
                annotation.ModifiedDate = DateTime.Now;
                if (contentLayout != null)
                {
                    var container = contentLayout.Children
                        .OfType<CommentPageSection>()
                        .FirstOrDefault(c => c.PageNumber == annotation.PageNumber);

                    if (container != null)
                    {
                        // container is found. Similarly check if the annotation is found and update time there.
                        var itemToUpdate = container.annotationsContainer.Children
                            .OfType<AnnotationItem>()
                            .FirstOrDefault(item => ReferenceEquals(item.Annotation, annotation));

                        if (itemToUpdate != null)
                        {
                            // The time label is found by its position in the item's header grid,
                            // row 1 and column 1. If the item's layout changes so the header grid
                            // is no longer the first child of the border's stack, or the label
                            // moves to another cell, the update silently does nothing.
                            var contentStack = itemToUpdate.MainBorder.Content as StackLayout;
                            var headerContainerGrid = contentStack?.Children.FirstOrDefault() as Grid;
                            var timeTextLabel = headerContainerGrid?.Children
                                .OfType<Label>()
                                .FirstOrDefault(l => Microsoft.Maui.Controls.Grid.GetRow(l) == 1 && Microsoft.Maui.Controls.Grid.GetColumn(l) == 1);

                            var updatedModifiedDate = GetFormattedDateTimeByCulture(DateTime.Now);
                            if (timeTextLabel != null) timeTextLabel.Text = updatedModifiedDate;

                            // Free-text annotations also show their text in row 2, column 1 of the
                            // same grid, so that label is refreshed together with the time.
                            if (annotation is FreeTextAnnotation ftAnnotation)
                            {
                                var commentTextLabel = headerContainerGrid?.Children
                                    .OfType<Label>()
                                    .FirstOrDefault(l => Microsoft.Maui.Controls.Grid.GetRow(l) == 2 && Microsoft.Maui.Controls.Grid.GetColumn(l) == 1);
                                if (commentTextLabel != null) commentTextLabel.Text = annotation.Text;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats the specified date and time value as a localized date-time string based on the panel's culture settings.
        /// </summary>
        /// <remarks>For English language cultures, the returned value uses an abbreviated month, day, and 12-hour time
        /// format. For all other cultures, the format is determined by the current date and time format patterns.</remarks>
        /// <param name="timestamp">The <see cref="DateTime"/> value to format.</param>
        /// <returns>A string that represents the specified date and time, formatted according to the current culture's settings.</returns>
        public string GetFormattedDateTimeByCulture(DateTime timestamp)
        {
            // Any English-language culture gets the fixed short form, for example "Mar 05, 3:07
            // PM". Other cultures use the short date and time patterns captured in the
            // constructor.
            if (cultureInfo.TwoLetterISOLanguageName == "en")
            {
                return timestamp.ToString("MMM dd, h:mm tt", cultureInfo);
            }

            return timestamp.ToString(dateTimeFormat, cultureInfo);
        }

        /// <summary>
        /// Updates the comments panel count string to reflect the current number of annotations.
        /// </summary>
        /// <remarks>If the annotation count has changed since the last update, the panel is refreshed.</remarks>
        internal void UpdateCommentsPanelCountString()
        {

            if (this.Parent?.Parent?.Parent is SfPdfViewer pdfViewer)
            {
                // The count comes from the viewer's whole annotation collection, not from the
                // items shown in this panel. It is left unchanged when the viewer cannot be found
                // at the expected parent depth.
                CommentsPanelCountString = pdfViewer.Annotations.Count.ToString();
            }
        }

        /// <summary>
        /// Called when the scroll position of the associated ScrollView changes.
        /// </summary>
        /// <remarks>If the edit menu is visible and its anchor button is set, the method ensures that the
        /// edit menu is hidden when scrolling occurs.</remarks>
        /// <param name="sender">The source of the scroll event, typically the ScrollView whose scroll position has changed.</param>
        /// <param name="e">An object that contains data about the scroll event, including the new scroll position.</param>
        private void OnScrollViewScrolled(object? sender, ScrolledEventArgs e)
        {
            // The menu is absolutely positioned from the offset at the moment it opened, so any
            // scroll would leave it detached from its button. It is therefore closed instead of
            // being moved.
            if (_activeEditMenu != null && _activeEditMenuAnchorButton != null &&
                _rootAbsoluteLayout != null && _rootAbsoluteLayout.Children.Contains(_activeEditMenu))
            {
                HideAnnotationEditMenus();
            }
        }

        /// <summary>
        /// Shows the specified edit menu anchored to the given button within the panel.
        /// </summary>
        /// <remarks>The edit menu is positioned relative to the anchor button, taking scroll position into
        /// account and ensuring that the menu fits within the panel's bounds. If the specified anchor button is not a
        /// descendant of the panel, the method has no visible effect.</remarks>
        /// <param name="editMenu">The edit menu to display. Cannot be null.</param>
        /// <param name="anchorButton">The MaterialIconButton used as the anchor point for positioning the edit menu. Cannot be null.</param>
        internal void ShowAnnotationEditMenu(Border editMenu, MaterialIconButton anchorButton)
        {
            if (_rootAbsoluteLayout == null || editMenu == null || anchorButton == null) return;

            // Only one edit menu exists at a time. Any earlier menu is removed before the new
            // anchor is recorded.
            HideAnnotationEditMenus();

            _activeEditMenu = editMenu;
            _activeEditMenuAnchorButton = anchorButton;

            Point btnPos = new Point(anchorButton.X, anchorButton.Y);
            VisualElement? parent = anchorButton.Parent as VisualElement;
            AnnotationItem? annotationItem = null;
            double totalX = btnPos.X;
            double totalY = btnPos.Y;

            // Adds up the offsets of each ancestor up to this panel, which gives the button's
            // position in panel coordinates. The walk also records the enclosing AnnotationItem,
            // and an anchor outside any item is refused further below.
            while (parent != null && parent != this)
            {
                totalX += parent.X;
                totalY += parent.Y;
                if (parent is AnnotationItem item)
                {
                    annotationItem = item;
                }
                parent = parent.Parent as VisualElement;
            }

            if (annotationItem == null)
            {
                _activeEditMenu = null;
                _activeEditMenuAnchorButton = null;
                return;
            }

            double scrollOffsetY = scrollView?.ScrollY ?? 0;
            double absX = totalX;
            // The ancestor offsets include the content's position inside the scroll view, so the
            // current scroll offset is subtracted to get the on-screen position.
            double absY = totalY - scrollOffsetY;

            // When the menu has not requested a size, a fallback size of 130 by 165 is used for
            // placement.
            double menuWidth = _activeEditMenu.WidthRequest > 0 ? _activeEditMenu.WidthRequest : 130;
            double menuHeight = _activeEditMenu.HeightRequest > 0 ? _activeEditMenu.HeightRequest : 165;

            // The menu's right edge lines up 5 units inside the button's right edge, and its top
            // sits 5 units below the button. For example, a 24-wide button at x = 300 with a
            // 130-wide menu gives menuX = 300 + 24 - 130 - 5 = 189.
            double menuX = absX + anchorButton.Width - menuWidth - 5;
            double menuY = absY + anchorButton.Height + 5;

            // The menu is clamped to the panel's bounds. The lower clamps run last, so when the
            // panel is smaller than the menu, the top-left margin of 5 wins.
            if (menuX + menuWidth > this.Width)
            {
                menuX = this.Width - menuWidth - 5;
            }
            if (menuX < 0) 
            { 
                menuX = 5; 
            }

            if (menuY + menuHeight > this.Height)
            {
                menuY = this.Height - menuHeight - 5;
            }
            if (menuY < 0) 
            { 
                menuY = 5; 
            }

            AbsoluteLayout.SetLayoutBounds(_activeEditMenu, new Microsoft.Maui.Graphics.Rect(menuX, menuY, menuWidth, menuHeight));
            // The flags are cleared so the bounds are read as absolute units, not as proportions
            // like the root children use.
            AbsoluteLayout.SetLayoutFlags(_activeEditMenu, AbsoluteLayoutFlags.None);

            if (!_rootAbsoluteLayout.Children.Contains(_activeEditMenu))
            {
                _rootAbsoluteLayout.Children.Add(_activeEditMenu);
            }
        }

        /// <summary>
        /// Hides the currently active annotation edit menu, if one is visible, and clears its state.
        /// </summary>
        internal void HideAnnotationEditMenus()
        {
            // The state is cleared only if the menu is still attached. A menu that was removed
            // elsewhere keeps its references until the next show.
            if (_activeEditMenu != null && _rootAbsoluteLayout != null && _rootAbsoluteLayout.Children.Contains(_activeEditMenu))
            {
                _rootAbsoluteLayout.Children.Remove(_activeEditMenu);
                _activeEditMenu = null;
                _activeEditMenuAnchorButton = null;
            }
        }

        /// <summary>
        /// Closes all currently open comment item edit menus and hides their corresponding field UI components.
        /// </summary>
        internal void CloseAllEditMenus()
        {
            HideAllCommentItemMoreOptions();
            CloseActiveReplyInputs();
        }

        /// <summary>
        /// Closes all currently active reply input controls, removing them from the comments panel display.
        /// </summary>
        /// <remarks>This method should be called to ensure that all reply input controls are properly
        /// state-cleaned and removed from the user interface. Invoking this method when no reply controls are active
        /// has no effect.</remarks>
        internal void CloseActiveReplyInputs()
        {
            if (contentLayout == null) return;

            foreach (var pageSection in contentLayout.Children.OfType<CommentPageSection>())
            {
                foreach (var item in pageSection.annotationsContainer.Children.OfType<AnnotationItem>())
                {
                    item.CloseReplyInput();
                }
            }
        }


        /// <summary>
        /// Removes the specified annotation from the comments panel, updating the UI to reflect the removal.
        /// </summary>
        /// <remarks>If the annotation is not present in any page section, no action is taken. Removing an
        /// annotation may remove its parent page section if it contains no remaining annotations. If all page sections
        /// are removed, the method will display a message indicating that no comments are available. This method should
        /// be called on the main thread if used in a UI context.</remarks>
        /// <param name="annotation">The annotation to remove from the comments panel. If the annotation is null or not found, the method
        /// performs no action.</param>
        internal void RemoveAnnotation(Annotation annotation)
        {
            if (annotation == null || contentLayout == null)
                return;

            int annotationPageNumber = annotation.PageNumber;

            CommentPageSection? existingContainer = null;

            foreach (var child in contentLayout.Children)
            {
                if (child is CommentPageSection container && container.PageNumber == annotationPageNumber)
                {
                    existingContainer = container;
                    break;
                }
            }

            if (existingContainer == null)
                return;

            bool removed = existingContainer.RemoveAnnotation(annotation);

            if (removed && existingContainer.AnnotationCount == 0)
            {
                // A page section is removed only after its last annotation is gone. The empty
                // message is then shown if no section with annotations is left.
                contentLayout.Children.Remove(existingContainer);

                bool hasAnyAnnotations = false;
                foreach (var child in contentLayout.Children)
                {
                    if (child is CommentPageSection container &&
                        container.AnnotationCount > 0)
                    {
                        hasAnyAnnotations = true;
                        break;
                    }
                }

                if (!hasAnyAnnotations && emptyMessage != null)
                {
                    emptyMessage.IsVisible = true;
                }
            }

            //Clear selection
            if (selectedAnnotationItem?.Annotation == annotation)
            {
                selectedAnnotationItem = null;
            }

            //Updating the panel count.
            UpdateCommentsPanelCountString();
        }

        /// <summary>
        /// Asynchronously updates the displayed annotations for all pages using the provided annotation data.
        /// </summary>
        /// <remarks>The method prepares annotation data in a background thread before updating the user
        /// interface, ensuring that the UI remains responsive. If the provided annotation collection is null or empty,
        /// a message indicating the absence of comments is displayed instead of any annotations. This method also
        /// updates the comments panel count string.</remarks>
        /// <param name="annotations">A sorted dictionary mapping page numbers to lists of annotations to display. Each key represents a page
        /// number, and each value contains the annotations for that page. If null or empty, no annotations are
        /// displayed.</param>
        /// <returns>A task that represents the asynchronous update operation.</returns>
        internal async Task UpdateAnnotationsAsync(SortedDictionary<int, List<Annotation>> annotations)
        {
            await updateAnnotationsLock.WaitAsync();
            try
            {
            // The dictionary reference is stored as given, so Unload clears the caller's
            // dictionary too.
            pageAnnotations = annotations;

            await Task.Run(() =>
            {
                // Only the empty page sections are created on the background thread. Annotation
                // items are added later during the batched UI pass.
                PrepareAnnotationData(annotations);
            });

            // The UI pass begins by clearing contentLayout, so any items added with
            // InsertAnnotation before this point are dropped.
            await ApplyAnnotationChangesToUI(annotations);
            
            //Sets the count for the number of annotation items in the comments panel.
            UpdateCommentsPanelCountString();
            }
            finally
            {
                updateAnnotationsLock.Release();
            }
        }

        /// <summary>
        /// Prepares the internal annotation data for display based on the provided page annotations.
        /// </summary>
        /// <remarks>This method updates the internal state to reflect the presence of annotations and
        /// creates sections for each page with annotations. Call this method before displaying annotations to ensure
        /// the data is ready for the UI.</remarks>
        /// <param name="annotations">A sorted dictionary mapping page numbers to lists of annotations to be prepared for display. Each key
        /// represents a page number, and each value contains the annotations for that page. Cannot be null.</param>
        private void PrepareAnnotationData(SortedDictionary<int, List<Annotation>> annotations)
        {
            // The prepared list and flag are reset at the start of every call. Updates run one
            // at a time, and each call gets a new list so an earlier result is left intact.
            preparedPageSections = new List<CommentPageSection>();
            hasAnnotations = false;

            if (annotations == null || annotations.Count == 0)
                return;

            // The dictionary is copied so it is not enumerated while it may be changing. The inner
            // lists are still shared.
            var pageAnnotationsSnapshot = new SortedDictionary<int, List<Annotation>>(annotations);

            foreach (var kvp in pageAnnotationsSnapshot)
            {
                var pageNumber = kvp.Key;
                var annotationList = kvp.Value;

                // Pages whose list is null or empty get no section, and they do not count toward
                // hasAnnotations.
                if (annotationList != null && annotationList.Count > 0)
                {
                    hasAnnotations = true;

                    // Only create the page section here; its annotation items are
                    // added later when the sections are applied to the UI.
                    var section = new CommentPageSection(pageNumber, this);
                    preparedPageSections.Add(section);
                }
            }
        }

        /// <summary>
        /// Applies changes to the user interface to reflect the current set of annotations and their associated sections.
        /// </summary>
        /// <remarks>If there are annotations to display, they are added to the UI in batches to maintain
        /// responsiveness. If no annotations are present, a message indicating the absence of comments is shown instead.</remarks>
        /// <param name="annotations">A dictionary containing annotations to be applied to the UI, organized by their associated page number. Each
        /// key represents the page number, and each value is the list of annotations for that page. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation of updating the UI with the provided annotations.</returns>
        private async Task ApplyAnnotationChangesToUI(SortedDictionary<int, List<Annotation>> annotations)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The old sections are cleared and the empty message is set in one main-thread
                // step, so the message never sits over stale content.
                contentLayout?.Children.Clear();

                if (emptyMessage != null)
                {
                    emptyMessage.IsVisible = !hasAnnotations;
                }
            });

            if (!hasAnnotations)
                return;

            // Sections are added three at a time, with a pause between batches, so a large
            // document fills the panel gradually instead of blocking the UI thread in one long
            // layout pass.
            for (int i = 0; i < preparedPageSections.Count; i += 3)
            {
                int currentBatchSize = Math.Min(3, preparedPageSections.Count - i);

                var batchSections = new List<CommentPageSection>();

                for (int j = 0; j < currentBatchSize; j++)
                {
                    int index = i + j;
                    if (index < preparedPageSections.Count)
                    {
                        var pageSection = preparedPageSections[index];
                        int pageNumber = pageSection.PageNumber;

                        // Items are added to a section before that section is attached, and this
                        // runs on whatever thread resumed after the await.
                        if (annotations.TryGetValue(pageNumber, out var annotationsInPage))
                        {
                            // Snapshot the list so it is not enumerated while it may be changing.
                            var itemsSnapshot = annotationsInPage != null
                                ? new List<Annotation>(annotationsInPage)
                                : null;
                            if (itemsSnapshot != null)
                            {
                                foreach (var annotation in itemsSnapshot)
                                    pageSection.AddAnnotation(annotation);
                            }
                        }

                        batchSections.Add(pageSection);
                    }
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var section in batchSections)
                    {
                        contentLayout?.Children.Add(section);
                    }
                });

                // The short delay lets the dispatcher render each batch before the next one is
                // added.
                await Task.Delay(20); // Delay between batches for smooth UI updates
            }
        }

        /// <summary>
        /// Updates the set of annotations displayed for each page and returns the updated page sections.
        /// </summary>
        /// <param name="annotations">A dictionary that maps page numbers to lists of annotations to display. Keys represent page numbers in
        /// ascending order; values contain the annotations for each page. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of updated page sections,
        /// each corresponding to a page with its associated annotations.</returns>
        internal async Task<List<CommentPageSection>> UpdateAnnotations(SortedDictionary<int, List<Annotation>> annotations)
        {

            // The update is awaited, so the returned list holds the prepared sections once they
            // have been applied.
            await UpdateAnnotationsAsync(annotations);

            //Sets the count for the number of annotation items in the comments panel.
            UpdateCommentsPanelCountString();

            return preparedPageSections;
        }

        /// <summary>
        /// Selects the specified annotation item, allowing the reply input on empty items and keeping the "More" button.
        /// </summary>
        /// <param name="item">The annotation item to select. Cannot be null.</param>
        /// <param name="notifyViewer">true to notify the parent SfPdfViewer to navigate to and select the annotation; otherwise, false.</param>
        internal void SelectAnnotationItem(AnnotationItem item, bool notifyViewer = true)
        {
            SelectAnnotationItem(item, notifyViewer, true, false);
        }

        /// <summary>
        /// Selects the specified annotation item and keeps its "More" button.
        /// </summary>
        /// <param name="item">The annotation item to select. Cannot be null.</param>
        /// <param name="notifyViewer">true to notify the parent SfPdfViewer to navigate to and select the annotation; otherwise, false.</param>
        /// <param name="allowReplyInputOnEmpty">true to allow the reply input when the item has no replies; otherwise, false.</param>
        internal void SelectAnnotationItem(AnnotationItem item, bool notifyViewer, bool allowReplyInputOnEmpty)
        {
            SelectAnnotationItem(item, notifyViewer, allowReplyInputOnEmpty, false);
        }

        /// <summary>
        /// Selects the specified annotation item and optionally notifies the associated PDF viewer to navigate to and
        /// select the corresponding annotation.
        /// </summary>
        /// <remarks>If a different annotation item is already selected, it will be deselected before
        /// selecting the new item. Use the notifyViewer parameter to control whether the parent PDF viewer is updated to
        /// reflect the selection (for example, scrolling to the associated page).</remarks>
        /// <param name="item">The annotation item to select. Cannot be null.</param>
        /// <param name="notifyViewer">true to notify the parent SfPdfViewer to navigate to and select the annotation; otherwise, false.</param>
        /// <param name="allowReplyInputOnEmpty">true to allow the reply input when the item has no replies; otherwise, false.</param>
        /// <param name="hideAnnotationMore">true to hide the item's "More" button; otherwise, false.</param>
        internal void SelectAnnotationItem(AnnotationItem item, bool notifyViewer, bool allowReplyInputOnEmpty, bool hideAnnotationMore)
        {
            // Only a different, already selected item is deselected; selecting the current item
            // again just selects it again.
            if (selectedAnnotationItem != null && selectedAnnotationItem != item)
            {
                selectedAnnotationItem.Deselect();
            }

            selectedAnnotationItem = item;
            // The third argument given to Select is always false here.
            item.Select(allowReplyInputOnEmpty, !hideAnnotationMore, false);
            if (hideAnnotationMore)
                item.HideMoreButton();

            // Notifying the viewer navigates to the annotation's page first and then selects it
            // there. Callers that come from the viewer pass false so the selection does not loop
            // back.
            if (notifyViewer && this.Parent?.Parent?.Parent is SfPdfViewer pdfViewer)
            {
                pdfViewer.GoToPage(item.Annotation.PageNumber);
                pdfViewer.SelectAnnotation(item.Annotation);
            }
        }

        /// <summary>
        /// Selects and highlights the specified annotation in the comments panel, scrolling it into view if necessary.
        /// </summary>
        /// <remarks>If the specified annotation is not present in the comments panel, no selection is
        /// made. The method also expands the containing section if it is collapsed and deselects any previously
        /// selected annotation item. This ensures the selected annotation is visible to the user.</remarks>
        /// <param name="annotation">The annotation to select and display. This parameter cannot be null.</param>
        internal void SelectAnnotation(Annotation annotation)
        {
            if (annotation == null || contentLayout == null)
                return;

            // Open menus and reply inputs are closed even when the annotation is already selected
            // and the method returns early.
            HideAllCommentItemMoreOptions();
            CloseActiveReplyInputs();

            if (selectedAnnotationItem?.Annotation == annotation)
                return;

            bool found = false;

            foreach (var child in contentLayout.Children)
            {
                if (child is CommentPageSection container)
                {
                    foreach (var item in container.annotationsContainer.Children)
                    {
                        if (item is AnnotationItem annotationItem && annotationItem.Annotation == annotation)
                        {
                            // Expand the parent section if collapsed
                            if (!container.annotationsContainer.IsVisible)
                            {
                                container.ExpandSection();
                            }

                            // Deselect previous selection
                            if (selectedAnnotationItem != null && selectedAnnotationItem != annotationItem)
                            {
                                selectedAnnotationItem.Deselect();
                            }

                            // Hide the "More" button only when it is suppressed for this annotation.
                            bool suppressMore = ReferenceEquals(SuppressMoreForAnnotation, annotation);
                            SelectAnnotationItem(annotationItem, notifyViewer: false, allowReplyInputOnEmpty: true, hideAnnotationMore: suppressMore);
                            SuppressMoreForAnnotation = null;
                            if (scrollView != null)
                            {
                                // The item's offset inside its section plus the section's offset
                                // give the scroll target, which brings the item to the top of the
                                // list. The scroll is started but not awaited.
                                double yOffset = annotationItem.Y + container.Y;
                                scrollView.ScrollToAsync(0, yOffset, true);
                            }
                            found = true;
                            break;
                        }
                    }
                    if (found)
                        break;
                }
            }
        }
        /// <summary>
        /// Closes open menus and reply inputs first, even when no item is found afterwards. The
        /// viewer is never notified from here, because this path handles a deselection that the
        /// viewer started.
        /// </summary>
        internal void DeselectAnnotation(Annotation annotation)
        {
            HideAllCommentItemMoreOptions();
            CloseActiveReplyInputs();

            if (annotation == null || contentLayout == null)
                return;

            // If the annotation is not currently selected and not the tracked selected item, nothing to do
            if (!annotation.IsSelected && selectedAnnotationItem == null)
                return;

            foreach (var child in contentLayout.Children)
            {
                if (child is CommentPageSection container)
                {
                    foreach (var item in container.annotationsContainer.Children)
                    {
                        if (item is AnnotationItem annotationItem && annotationItem.Annotation == annotation)
                        {
                            annotationItem.Deselect();
                            // DeSelectAnnotationItem clears the tracked selection whatever it
                            // pointed at, so the check below it always finds it already null.
                            DeSelectAnnotationItem(annotationItem, notifyViewer: false);

                            if (selectedAnnotationItem == annotationItem)
                            {
                                selectedAnnotationItem = null;
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deselects the specified annotation item and optionally notifies the associated PDF viewer of the deselection
        /// event.
        /// </summary>
        /// <remarks>Use this method to programmatically deselect an annotation item, such as when clearing a
        /// selection in a UI or workflow context. If the notifyViewer parameter is set to true, the method will
        /// attempt to locate the parent PDF viewer and trigger its deselection event handler for the associated
        /// annotation.</remarks>
        /// <param name="item">The annotation item to deselect. Cannot be null.</param>
        /// <param name="notifyViewer">true to notify the parent PDF viewer that the annotation has been deselected; otherwise, false to avoid
        /// notification.</param>
        internal void DeSelectAnnotationItem(AnnotationItem item, bool notifyViewer = true)
        {
            // The tracked selection is cleared even when the given item was not the selected one.
            selectedAnnotationItem = null;
            if (notifyViewer && this.Parent?.Parent?.Parent is SfPdfViewer pdfViewer)
                pdfViewer.DeselectAnnotation(item.Annotation);
        }

        /// <summary>
        /// Applies dynamic styles to the control based on the current application theme or configuration.
        /// </summary>
        /// <remarks>This method updates the control's appearance by applying styles that adapt to changes
        /// in the application's theme. It is typically called when the theme changes to ensure the control remains
        /// visually consistent with the rest of the user interface.</remarks>
        public void ApplyDynamicStyles()
        {
            // The key matches the theme resource names used in OnControlThemeChanged.
            this.InitializeThemeResources("SfPdfViewerTheme");
        }

        /// <summary>
        /// Occurs when the common theme of the control changes.
        /// </summary>
        /// <param name="oldTheme">The name of the previous theme that was applied to the control.</param>
        /// <param name="newTheme">The name of the new theme that is being applied to the control.</param>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
            
        }

        /// <summary>
        /// Handles changes to the control theme and updates dynamic resources for various color properties.
        /// </summary>
        /// <remarks>This method is called when the control's theme is changed. It refreshes dynamic
        /// resource bindings for properties such as background color, title text color, body text color, action button
        /// colors, and more, using theme-specific values. Call this method to ensure the control's appearance is
        /// updated to match the new theme.</remarks>
        /// <param name="oldTheme">The name of the previous control theme. Used to determine which theme is being replaced.</param>
        /// <param name="newTheme">The name of the new control theme to apply. Determines which color resources are loaded for the control.</param>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Each color property is bound to its theme key, so later theme changes flow in
            // without setting the values again. Controls that copied a color when they were
            // created do not follow these changes.
            SetDynamicResource(CommentsPanelBackgroundColorProperty, "SfPdfViewerCommentsPanelBackgroundColor");
            SetDynamicResource(CommentsPanelHeaderSeparatorColorProperty, "SfPdfViewerCommentsPanelHeaderSeparatorColor");
            SetDynamicResource(CommentsPanelTitleTextColorProperty, "SfPdfViewerCommentsPanelTitleTextColor");
            SetDynamicResource(CommentsPanelBodyTextColorProperty, "SfPdfViewerCommentsPanelBodyTextColor");
            SetDynamicResource(CommentsPanelItemHoverBackgroundColorProperty, "SfPdfViewerCommentsPanelItemHoverBackgroundColor");
            SetDynamicResource(CommentsPanelActionButtonBackgroundColorProperty, "SfPdfViewerCommentsPanelActionButtonBackgroundColor");
            SetDynamicResource(CommentsPanelActionButtonTextColorProperty, "SfPdfViewerCommentsPanelActionButtonTextColor");
            SetDynamicResource(CommentsPanelEditMenuBackgroundColorProperty, "SfPdfViewerCommentsPanelEditMenuBackgroundColor");
            SetDynamicResource(CommentsPanelCancelButtonColorProperty, "SfPdfViewerCommentsPanelCancelButtonColor");
            SetDynamicResource(CommentsPanelContentBackgroundColorProperty, "SfPdfViewerCommentsPanelContentBackgroundColorColor");
        }

        /// <summary>
        /// Handles changes to the annotations count and updates the associated UI element to reflect the new value.
        /// </summary>
        /// <remarks>This method updates the title label on the UI thread to display the current number of
        /// annotations. If called with values that are not of the expected types or if no associated UI element exists,
        /// no action is taken.</remarks>
        /// <param name="bindable">The object representing the bindable property. Must be an instance of CommentsPanel in this context.</param>
        /// <param name="oldValue">The previous value of the annotations count. This parameter is not used in the update logic.</param>
        /// <param name="newValue">The new value representing the current annotations count. If this value is not null, it is displayed in the
        /// title.</param>
        private static void OnAnnotationsCountChanged(BindableObject bindable, object? oldValue, object? newValue)
        {
            // The count text can change from a background continuation, so the title is updated
            // through the dispatcher.
            if (bindable is CommentsPanel panel && panel.titleLabel != null)
            {
                DispatcherUtils.Dispatch(panel, () =>
                    {
                        // A space is placed between the localized title and the number, for
                        // example "Comments 4". The title built at creation has no such space.
                        panel.titleLabel.Text = SfPdfViewerResources.GetLocalizedString("Comments") + " " + newValue?.ToString();
                    });
            }
        }

        /// <summary>
        /// Resets the comments panel and releases associated resources during unloading.
        /// </summary>
        /// <remarks>Call this method to clear all page annotations and detach event handlers before the
        /// comments panel is disposed or removed from the UI. This ensures that no outdated data or memory-leaking event
        /// handlers remain attached after unloading.</remarks>
        internal void Unload()
        {
            // This clears the dictionary that was handed to UpdateAnnotationsAsync, not a copy of
            // it.
            pageAnnotations?.Clear();

            if (scrollView != null)
            {
                scrollView.Scrolled -= OnScrollViewScrolled;
            }

            // Close runs after the scroll handler has been detached, so a scroll caused by
            // collapsing the sections does not reach OnScrollViewScrolled.
            Close();
        }


        /// <summary>
        /// Performs cleanup and removes the comments panel from its parent container.
        /// </summary>
        /// <remarks>This method deselects any currently selected annotation and collapses all expanded
        /// comment sections before closing. It also detaches the panel from its parent if applicable. Call this method
        /// when the comments panel is no longer needed to ensure proper resource cleanup and UI consistency.</remarks>
        internal void Close()
        {
            // Deselect selected annotation if any
            if (selectedAnnotationItem != null)
            {
                // The deselection stays inside the panel; the viewer is not told about it.
                DeselectAnnotation(selectedAnnotationItem.Annotation);
                selectedAnnotationItem = null;
            }

            // Remove from parent if possible
            if (this.Parent?.Parent?.Parent is SfPdfViewer pdfViewer)
            {
                // Removal only happens when the viewer is found three parent levels up; otherwise
                // the panel stays attached and only its state is reset.
                pdfViewer.ScrollViewGridDesktop?.Remove(this);
            }

            // Collapse all expanded sections to reset embedded state
            if (contentLayout != null)
            {
                foreach (var child in contentLayout.Children)
                {
                    if (child is CommentPageSection section)
                    {
                        section.CollapseSection();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the "More" options for all comment items in the comments panel that are currently displayed.
        /// </summary>
        /// <remarks>Call this method to ensure that all "More" option menus are closed, such as when
        /// updating the panel contents or handling user interactions that require a clean state.</remarks>
        internal void HideAllCommentItemMoreOptions()
        {
            if (contentLayout == null)
                return;

            // Cycle through each page section in the content layout
            foreach (var pageSection in contentLayout.Children.OfType<CommentPageSection>())
            {
                // If the "More" option grid is visible for the comment item or the reply item
                // associated with it, then hide it.
                foreach (var item in pageSection.annotationsContainer.Children.OfType<AnnotationItem>())
                {
                    // Both the item's own "More" button and its replies' buttons are hidden, so no
                    // row keeps a visible options button.
                    item.HideMoreButton();
                    item.HideAllReplyMoreButtons();
                }
            }
            
            // Hide the edit menu if visible
            HideAnnotationEditMenus();
        }

        /// <summary>
        /// Enables or disables the liquid glass visual effect for the panel.
        /// </summary>
        /// <param name="effectEnable">true to enable the liquid glass effect; otherwise, false.</param>
        internal void SetLiquidGlassEffect(bool effectEnable)
        {
        }

        /// <summary>
        /// Applies the solid panel border, border shadow, and separator styles to the comments panel.
        /// </summary>
        internal void ApplyPanelStyle()
        {
            // The background color is copied once, so a later theme change does not update it
            // unless this method runs again.
            BackgroundColor = CommentsPanelBackgroundColor;

            if (mainLayout != null)
                mainLayout.Margin = new Thickness(0);

            if (topSeparator != null)
                topSeparator.WidthRequest = 1;

            if (resizeHandler != null)
                resizeHandler.WidthRequest = 1;
        }

        /// <summary>
        /// Applies the liquid glass styling to the comments panel by setting a transparent background and removing solid separators.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            BackgroundColor = Colors.Transparent;

            if (mainLayout != null)
                mainLayout.Margin = new Thickness(0, 12, 12, 12);

            if (topSeparator != null)
                topSeparator.WidthRequest = 0;

            if (resizeHandler != null)
                resizeHandler.WidthRequest = 0;
        }


        /// <summary>
        /// Determines whether the current device supports the liquid glass UI style for the comments panel.
        /// </summary>
        /// <returns>true if the current device supports the liquid glass style; otherwise, false.</returns>
        private bool IsLiquidGlassSupportedForCurrentDevice()
        {
            return false;
        }

        /// <summary>
        /// Gets the background color used for the comments panel.
        /// </summary>
        /// <returns>The color that represents the background area of the comments panel. The returned value reflects the current styling of the panel.</returns>
        internal Color GetCommentsPanelBackgroundColor()
        {
            return CommentsPanelBackgroundColor;
        }

        /// <summary>
        /// Gets the background color used for comment content in the comments panel.
        /// </summary>
        /// <returns>The color that represents the comment content background.</returns>
        internal Color GetCommentsPanelContentBackgroundColor()
        {
            return CommentsPanelContentBackgroundColor;
        }

        /// <summary>
        /// Gets the background color used when an item in the comments panel is highlighted by hovering.
        /// </summary>
        /// <returns>The color that is applied to an item's background when the user hovers over it.</returns>
        internal Color GetCommentsPanelItemHoverBackgroundColor()
        {
            return CommentsPanelItemHoverBackgroundColor;
        }

        /// <summary>
        /// Gets the background color used for action buttons in the comments panel.
        /// </summary>
        /// <returns>The background color assigned to comments panel action buttons.</returns>
        internal Color GetCommentsPanelActionButtonBackgroundColor()
        {
            return CommentsPanelActionButtonBackgroundColor;
        }

        /// <summary>
        /// Gets the text color used for action buttons in the comments panel.
        /// </summary>
        /// <returns>A Color value representing the text color applied to comments panel action buttons.</returns>
        internal Color GetCommentsPanelActionButtonTextColor()
        {
            return CommentsPanelActionButtonTextColor;
        }

        /// <summary>
        /// Gets the color used as the background for the cancel button in the comments panel.
        /// </summary>
        /// <returns>A Color value that specifies the cancel button background color within the comments panel.</returns>
        internal Color GetCommentsPanelCancelButtonColor()
        {
            return CommentsPanelCancelButtonColor;
        }

        /// <summary>
        /// Gets the background color used for the comments panel edit menu.
        /// </summary>
        /// <returns>A Color value representing the background color of the edit menu in the comments panel.</returns>
        internal Color GetCommentsPanelEditMenuBackgroundColor()
        {
            return CommentsPanelEditMenuBackgroundColor;
        }
    }
}
