using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.PdfViewer
{
    internal class CommentPageSection : VerticalStackLayout
    {
        // Header with page title and expand/collapse indicator
        private readonly Grid headerGrid;
        private readonly Label pageTitleLabel;
        private readonly Label expandIcon;

        // Container for all annotations on this page
        internal StackLayout annotationsContainer;
        private readonly CommentsPanel parentPanel;
        private readonly BoxView headerSeparator;
        private readonly BoxView contentSeparator;

        /// <summary>
        /// Gets the page number this section represents.
        /// </summary>
        public int PageNumber { get; }

        /// <summary>
        /// Gets the number of annotations in this section.
        /// </summary>
        public int AnnotationCount => annotationsContainer?.Children.Count ?? 0;

        /// <summary>
        /// Resolved once per instance, so the header text keeps the language current when the
        /// section was created; later updates reuse this value. Falls back to "Page" when no
        /// localized string is found.
        /// </summary>
        string page = SfPdfViewerResources.GetLocalizedString("Page") ?? "Page";

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentPageSection"/> class.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="parent">The parent comments panel.</param>
        public CommentPageSection(int pageNumber, CommentsPanel parent)
        {
            PageNumber = pageNumber;
            parentPanel = parent;
            // Zero spacing keeps the header, separators and list flush, so the 1-unit BoxView
            // lines are the only visual gaps.
            Spacing = 0; // Separator provides visual separation

            // Create header with page title and expand indicator
            headerGrid = new Grid
            {
                HeightRequest = 56,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Padding = new Thickness(16, 0)
            };

            // Configure header accessibility
            headerGrid.SetAccessibility($"Toggle Page {pageNumber}", "");
            // Read by screen readers instead of the visible "Page N (count)" text, so it stays
            // fixed as the count changes.
            SemanticProperties.SetDescription(headerGrid, $"Expand or collapse comments for page {pageNumber}");

            // Page title label
            pageTitleLabel = new Label
            {
                Text = $"{page} {pageNumber} (0)",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = parentPanel?.CommentsPanelTitleTextColor,
#pragma warning disable CS0618
FontAutoScalingEnabled = false,
#pragma warning restore CS0618
            };

            // Configure page title accessibility
            pageTitleLabel.SetAccessibility("", "");
            SemanticProperties.SetDescription(pageTitleLabel, $"Comments for page {pageNumber}");

            // Expand indicator icon
            expandIcon = new Label
            {
                Text = ToolbarMaterialFontName.NextPage,
                FontFamily = "MauiMaterialAssets",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = parentPanel?.CommentsPanelBodyTextColor,
                WidthRequest=16,
                HeightRequest=16,
#pragma warning disable CS0618
FontAutoScalingEnabled = false,
#pragma warning restore CS0618
            };

            headerGrid.Add(pageTitleLabel, 0, 0);
            headerGrid.Add(expandIcon, 1, 0);

            // Container for annotation items (collapsible)
            annotationsContainer = new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                BackgroundColor = parentPanel?.GetCommentsPanelContentBackgroundColor()
            };

            annotationsContainer.SetAccessibility($"Page {PageNumber} comments", "");
            SemanticProperties.SetDescription(annotationsContainer, $"List of annotations and comments on page {PageNumber}.");

            // Header separator line
            headerSeparator = new BoxView
            {
                HeightRequest = 1,
                Color = parentPanel?.CommentsPanelHeaderSeparatorColor
            };

            // Content separator line (after expanded content)
            contentSeparator = new BoxView
            {
                HeightRequest = 1,
                Color = parentPanel?.CommentsPanelHeaderSeparatorColor,
                IsVisible = false // Hidden until content is expanded
            };

            // Make header clickable to expand/collapse
            var tap = new TapGestureRecognizer();
            tap.Tapped += HeaderGrid_Tapped;
            headerGrid.GestureRecognizers.Add(tap);

            // Assemble the section
            Children.Add(headerGrid);
            // Child order sets the layout: header, separator, annotation list, then the closing
            // separator. The collapse logic hides only the last two.
            Children.Add(headerSeparator);
            Children.Add(annotationsContainer);
            Children.Add(contentSeparator);
        }

        /// <summary>
        /// Handles the Tapped event of the header grid to toggle expand/collapse state.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The tap event arguments.</param>
        private void HeaderGrid_Tapped(object sender, TappedEventArgs e)
        {
            // The separator below the content follows the container's visibility, so the section
            // shows a closing line only while expanded.
            annotationsContainer.IsVisible = !annotationsContainer.IsVisible;
            contentSeparator.IsVisible = annotationsContainer.IsVisible;
            // Any open edit menu belongs to an item that may be hidden by this toggle, so menus
            // are closed on both expand and collapse.
            parentPanel?.HideAnnotationEditMenus();
            // Update icon to indicate expanded/collapsed state
            expandIcon.Text = annotationsContainer.IsVisible ? ToolbarMaterialFontName.PreviousPage : ToolbarMaterialFontName.NextPage;
        }

        /// <summary>
        /// Adds an annotation to this page section.
        /// </summary>
        /// <param name="annotation">The annotation to add.</param>
        /// <returns>The AnnotationItem view created for this annotation.</returns>
        public AnnotationItem AddAnnotation(Annotation annotation)
        {
            // A null annotation adds nothing, leaves the header count unchanged, and returns null,
            // so callers must check the result.
            if (annotation == null)
                return null;

            // The item gets the parent panel so it can reach panel-level behavior such as the
            // shared colors and edit menus; parentPanel may be null here.
            var annotationItem = new AnnotationItem(annotation, parentPanel);
            annotationsContainer.Children.Add(annotationItem);

            UpdateAnnotationCount();

            return annotationItem;
        }

        /// <summary>
        /// Updates the annotation count display in the header.
        /// </summary>
        private void UpdateAnnotationCount()
        {
            // The count is the container's child count, so it stays correct only while every child
            // is an AnnotationItem added or removed through this class. Example: two adds and one
            // remove on page 3 gives "Page 3 (1)".
            int count = annotationsContainer.Children.Count;
            pageTitleLabel.Text = $"{page} {PageNumber} ({count})";
        }

        /// <summary>
        /// Expands the section to show all annotations.
        /// </summary>
        public void ExpandSection()
        {
            // Sets the same state as an expanding tap but does not close edit menus, unlike the
            // header tap handler.
            annotationsContainer.IsVisible = true;
            contentSeparator.IsVisible = true;
            expandIcon.Text = ToolbarMaterialFontName.PreviousPage;
        }

        /// <summary>
        /// Collapses the section to hide all annotations.
        /// </summary>
        public void CollapseSection()
        {
            // Unlike the tap handler, collapsing here leaves any open edit menus alone.
            annotationsContainer.IsVisible = false;
            contentSeparator.IsVisible = false;
            expandIcon.Text = ToolbarMaterialFontName.NextPage;
        }

        /// <summary>
        /// Removes an annotation from this page section.
        /// </summary>
        /// <param name="annotation">The annotation to remove.</param>
        /// <returns>True if the annotation was found and removed; otherwise, false.</returns>
        public bool RemoveAnnotation(Annotation annotation)
        {
            // The container is created in the constructor, so the null check only guards against
            // its internal field being cleared from outside.
            if (annotation == null || annotationsContainer == null)
                return false;

            // Find the AnnotationItem view that contains this annotation
            AnnotationItem itemToRemove = null;
            foreach (var child in annotationsContainer.Children)
            {
                // Matches by reference equality on the annotation, so only the exact instance
                // added through AddAnnotation is found; an equal but distinct object returns
                // false. Only the first match is removed if the same annotation was added twice.
                if (child is AnnotationItem annotationItem && annotationItem.Annotation == annotation)
                {
                    itemToRemove = annotationItem;
                    break;
                }
            }

            // The removal happens after the loop ends, because removing a child while enumerating
            // Children would invalidate the enumeration.
            if (itemToRemove != null)
            {
                // Remove the annotation item from the container
                annotationsContainer.Children.Remove(itemToRemove);

                // Update the count display
                UpdateAnnotationCount();

                return true;
            }

            return false;
        }
    }
}
