using Microsoft.Maui.Devices;
using Syncfusion.Maui.Toolbar;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the toolbar for page layout viewing options.
    /// </summary>
    internal class PageLayoutModeToolbar : Toolbar
    {
        /// <summary>
        /// Reference to the parent <see cref="SfPdfViewer"/> instance.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// The icon view for the toolbar.
        /// </summary>
        private Microsoft.Maui.Controls.View? iconView;

        /// <summary>
        /// Localized text for "Continuous Page".
        /// </summary>
        private string continuousPageText = SfPdfViewerResources.GetLocalizedString("ContinuousPage") ?? "Continuous page";

        /// <summary>
        /// Localized text for "Page By Page".
        /// </summary>
        private string pageByPageText = SfPdfViewerResources.GetLocalizedString("PageByPage") ?? "Page by page";

        /// <summary>
        /// The currently selected toolbar item.
        /// </summary>
        private ToolbarItem? selectedToolbarItem;

        /// <summary>
        /// The toolbar item for the PDF viewer.
        /// </summary>
        private ToolbarItem? pdfViewerToolbarItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageLayoutModeToolbar"/> class with the specified PDF viewer.
        /// </summary>
        /// <param name="pdfviewer">The PDF viewer instance.</param>
        internal PageLayoutModeToolbar(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "PageSettingsToolbar";
            //// Make the toolbar vertical
            if (ScrollableToolbar != null)
            {
                // The orientation is set before the items are added, so the layout mode list
                // stacks vertically from the start.
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }

            // Define the toolbar icons and their corresponding labels
            var itemTuple = new Dictionary<string, (string iconName, string localizedText)>
            {
                { "ContinuousPage", (ToolbarMaterialFontName.ContinuousPage, continuousPageText) },
                { "PageByPage", (ToolbarMaterialFontName.SinglePage, pageByPageText) },
            };

            // Items are added before the event handlers are attached, so building the list does
            // not raise tap or touch events.
            this.AddItems(itemTuple);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = Colors.Transparent;

                // Both handlers stay attached for the life of the toolbar; none of the code shown
                // removes them.
                ScrollableToolbar.Tapped += this.ScrollableToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += this.ScrollableToolbar_Touch;
            }
        }

        #region Internal Methods

        /// <summary>
        /// Updates the background color of all toolbar items to reflect the currently selected page layout mode.
        /// </summary>
        internal void UpdateSelection()
        {
            // Nothing is coloured until the toolbar has items, so calling this before the items
            // are added has no effect.
            if (pdfViewer == null || ScrollableToolbar?.Items == null)
                return;

            foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                if (item.View == null)
                    continue;

                bool isSelected = false;

                // Only the two known names can be selected; any other item in the list is always
                // made transparent.
                if (item.Name == "ContinuousPage" && pdfViewer.PageLayoutMode == PageLayoutMode.Continuous)
                    isSelected = true;
                else if (item.Name == "PageByPage" && pdfViewer.PageLayoutMode == PageLayoutMode.Single)
                    isSelected = true;

                // This resets every item, so only the item for the current mode stays highlighted,
                // even if an earlier tap left another one coloured.
                item.View.Background = isSelected
                    ? pdfViewer.PageLayoutModeSelectionColor
                    : Colors.Transparent;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Applies the selection color to the specified icon.
        /// </summary>
        /// <param name="icon">The icon to which the selection color will be applied.</param>
        private void ApplySelectionColor(Microsoft.Maui.Controls.View icon)
        {
            icon.Background = pdfViewer?.PageLayoutModeSelectionColor;
        }

        /// <summary>
        /// Applies the unselection style to the specified icon.
        /// </summary>
        /// <param name="icon">The icon to which the unselection style will be applied.</param>
        private void ApplyUnselectionStyle(Microsoft.Maui.Controls.View icon)
        {
            icon.Background = Colors.Transparent;
        }

        /// <summary>
        /// Sets the text color for the icon labels.
        /// </summary>
        /// <param name="icon">The icon to update.</param>
        /// <param name="color">The color to apply.</param>
        private void SetIconTextColor(Microsoft.Maui.Controls.View icon, Microsoft.Maui.Graphics.Color color)
        {
            if (icon is ToolbarButtonIcon toolbarIcon)
            {
                if (toolbarIcon.IconLabel != null)
                    toolbarIcon.IconLabel.TextColor = color;
                if (toolbarIcon.IconNameLabel != null)
                    toolbarIcon.IconNameLabel.TextColor = color;
            }
        }

        /// <summary>
        /// Handles touch interaction events on the toolbar.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void ScrollableToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // The view from the previous touch goes back to transparent first, so no more than one
            // item shows the pressed look at a time.
            if (this.iconView != null)
            {
                if (this.iconView is Microsoft.Maui.Controls.Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
                }
            }

            this.iconView = e?.ToolbarItem?.View;

            // Only a Press action shows the pressed colour; a release, cancel or any other action,
            // or a missing view, clears it.
            if (this.iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Press)
            {
                if (this.pdfViewer != null)
                {
                    if (this.iconView is Microsoft.Maui.Controls.Border border)
                    {
                        border.Background = GetPressedColor();
                        border.StrokeShape = GetRoundRectangle();
                    }
                }
            }
            else
            {
                if (this.iconView != null)
                {
                    if (this.iconView is Microsoft.Maui.Controls.Border border)
                    {
                        border.Background = Colors.Transparent;
                        border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
                    }
                }
            }
        }

        /// <summary>
        /// Gets a rounded rectangle shape for icon backgrounds.
        /// </summary>
        /// <returns>A rounded rectangle.</returns>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            // Although the shape is rounded, a corner radius of 0 gives square corners, the same
            // as the reset shape.
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
        }

        /// <summary>
        /// Gets the color to be used when an icon is pressed.
        /// </summary>
        /// <returns>A Brush representing the pressed color.</returns>
        private Microsoft.Maui.Controls.Brush GetPressedColor()
        {
            // If the viewer is null, the brush is built from a null colour.
            return new Microsoft.Maui.Controls.SolidColorBrush(this.pdfViewer?.PageLayoutModeSelectionColor);
        }

        /// <summary>
        /// Adds items to the toolbar.
        /// </summary>
        /// <param name="ToolbarIconsItems">Dictionary of toolbar icon items.</param>
        internal void AddItems(Dictionary<string, (string, string)> ToolbarIconsItems)
        {
            // Check if right-to-left flow direction is needed.
            var isRtl = pdfViewer is { FlowDirection: FlowDirection.RightToLeft };

            foreach (var item in ToolbarIconsItems)
            {
                // Create an icon view for the toolbar button.
                var icon = new ToolbarButtonIcon(item.Value.Item1, item.Value.Item2, true, ToolbarConstants.ListViewWidthMobile,
                    ToolbarConstants.ToolBarButtonIconLabelWidthRequest);
                // In right-to-left layouts the padding goes on the right-hand side, so the glyph
                // and the label sit apart on the leading edge.
                if (pdfViewer != null && pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                {
                    if (icon.IconLabel != null) icon.IconLabel.Padding = new Thickness(0, 0, 16, 0);
                    if (icon.IconNameLabel != null) icon.IconNameLabel.Padding = new Thickness(0, 0, 12, 0);
                }

                // Add the toolbar item to the appropriate section based on position.
                if (this.ScrollableToolbar is not null)
                {
                    var toolbarItems = this.ScrollableToolbar.Items;

                    if (toolbarItems is not null)
                    {
                        // Items are centred and keyed by the dictionary key, which UpdateSelection
                        // and the tap handler compare against "ContinuousPage" and "PageByPage".
                        icon.HorizontalOptions = LayoutOptions.Center;
                        icon.VerticalOptions = LayoutOptions.Start;
                        toolbarItems.Add(new SfToolbarItem()
                        {
                            View = icon,
                            Alignment = ToolbarItemAlignment.Center,
                            Name = item.Key,
                        });
                    }
                }

                // Set unique AutomationId and accessibility info for the icon.
                var identifier = Name + item.Key;
                // For example, the key "PageByPage" gives the identifier
                // "PageSettingsToolbarPageByPage", which is also used as the accessibility
                // description.
                icon.AutomationId = identifier;
                Microsoft.Maui.Controls.SemanticProperties.SetDescription(icon, identifier);

                this.pdfViewerToolbarItem = new ToolbarItem(icon, item.Key);

                // If the current mode matches this item, set it as selected.
                if (pdfViewer is not null && ((pdfViewer.PageLayoutMode == PageLayoutMode.Continuous && item.Key == "ContinuousPage")
                    || (pdfViewer.PageLayoutMode == PageLayoutMode.Single && item.Key == "PageByPage")))
                {
                    // If the item's view is not a Border, iconView ends up null, so the first
                    // touch has nothing earlier to reset.
                    this.selectedToolbarItem = this.pdfViewerToolbarItem;
                    this.iconView = this.pdfViewerToolbarItem.View is Microsoft.Maui.Controls.Border ? this.pdfViewerToolbarItem.View as Microsoft.Maui.Controls.Border : null;
                }

                // Add the created toolbar item to the toolbar's internal collection.
                this.Items?.AddExistingItem(this.pdfViewerToolbarItem);
            }
        }

        /// <summary>
        /// Handles toolbar items tap events and sets the page layout mode accordingly.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The toolbar tap event arguments.</param>
        private void ScrollableToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // Retrieve the identifier of the tapped toolbar item.
            var identifier = e.NewToolbarItem?.Name;
            // A tap with no item name, such as a tap between items, is ignored.
            if (identifier == null || pdfViewer == null)
            {
                return;
            }

            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(identifier, Microsoft.Maui.SemanticHeadingLevel.None);
            }

            // When "ContinuousPage" is selected, update layout mode and UI states accordingly.
            if (identifier.Equals("ContinuousPage"))
            {
                // Choosing a mode closes the other mobile pop-ups and the outline before the
                // layout changes, so no stale panel stays open over the new layout.
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;

                if (pdfViewer.PageSettingsLayoutViewMobile != null)
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;

                if (pdfViewer.ZoomModeViewMobile != null)
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;

                pdfViewer.IsOutlineViewVisible = false;
                pdfViewer.PageLayoutMode = PageLayoutMode.Continuous;
                if (e?.NewToolbarItem?.View != null)
                {
                    // Only the tapped item is coloured here; the other item keeps its highlight
                    // until UpdateSelection runs.
                    e.NewToolbarItem.View.BackgroundColor = pdfViewer.PageLayoutModeSelectionColor;
                }
            }

            // When "PageByPage" is selected, update layout mode and UI states accordingly.
            if (identifier.Equals("PageByPage"))
            {
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;

                if (pdfViewer.PageSettingsLayoutViewMobile != null)
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;

                if (pdfViewer.ZoomModeViewMobile != null)
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;

                pdfViewer.IsOutlineViewVisible = false;
                pdfViewer.PageLayoutMode = PageLayoutMode.Single;
                if (e?.NewToolbarItem?.View != null)
                {
                    e.NewToolbarItem.View.BackgroundColor = pdfViewer.PageLayoutModeSelectionColor;
                }
            }
        }

        /// <summary>
        /// This method is called to change the visibility of the toolbar
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <inheritdoc/>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // The new item is placed using the item list as it stands at the time of the call.
            if (this.ScrollableToolbar?.Items == null)
                return;

            // Get all SfToolbarItems
            var toolbarItems = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            // Count items per alignment section
            int leftCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Left);
            // The bounds are running totals: an index from the left count up to below the left
            // and center counts together counts as Center, and anything at or above that counts
            // as Right.
            int centerCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var newItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name
            };

            // A negative index adds the item at the end, in the centre section.
            if (i < 0)
            {
                // Append to the Middle section
                newItem.Alignment = ToolbarItemAlignment.Center;
                toolbarItems.Add(newItem);
            }
            else if (i < leftCount)
            {
                // Insert into Left section at index i
                newItem.Alignment = ToolbarItemAlignment.Left;
                // An index larger than the list length makes Insert throw.
                toolbarItems.Insert(i, newItem);
            }
            else if (i < leftCount + centerCount)
            {
                // Insert into Middle section at index i
                newItem.Alignment = ToolbarItemAlignment.Center;
                toolbarItems.Insert(i, newItem);
            }
            else
            {
                // Insert into Right section at index i
                newItem.Alignment = ToolbarItemAlignment.Right;
                toolbarItems.Insert(i, newItem);
            }

            // The whole collection is replaced instead of changed in place, so the toolbar
            // rebuilds its items in one step.
            this.ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(toolbarItems);
        }

        /// <summary>
        /// Sets the liquid glass effect based on device and OS type.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">Boolean value to enable or disable the liquid glass effect.</param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }

        #endregion Private methods
    }
}
