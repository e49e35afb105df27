using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Toolbar;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// This class represents an internal toolbar for the view mode pop-up within the SfPdfViewer control.
    /// </summary>
    internal class ViewModeOptions : Toolbar
    {
        /// <summary>
        /// Represents an instance of the <see cref="SfPdfViewer"/> control.
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// The current Icon view which is displayed.
        /// </summary>
        private Microsoft.Maui.Controls.View? iconView;
        /// <summary>
        /// Indicates whether the view of the <see cref="ToolbarButtonIcon"/> is selected.
        /// </summary>
        private bool isIconViewSelected;
        /// <summary>
        /// Represents the selected <see cref="ToolbarItem"/>.
        /// </summary>
        private ToolbarItem? selectedToolbarItem;
        /// <summary>
        /// The selected Icon view which was previously displayed.
        /// </summary>
        private Microsoft.Maui.Controls.View? selectedIconView;
        /// <summary>
        /// The toolbar item.
        /// </summary>
        private ToolbarItem? pdfViewerToolbarItem;
        
        /// <summary>
        /// Represents the text for continuous page mode.
        /// </summary>
        private string continuousPageText = SfPdfViewerResources.GetLocalizedString("ContinuousPage") ?? "Continuous page";

        /// <summary>
        /// Represents the text for page-by-page mode.
        /// </summary>
        private string pageByPageText = SfPdfViewerResources.GetLocalizedString("PageByPage") ?? "Page by page";

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModeOptions"/> class.
        /// </summary>
        /// <param name="pdfviewer"> Represents the value of the SfPdfViewer. </param>
        public ViewModeOptions(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "ViewModeDropDown";
            Items = new ToolbarItemCollection(this);

            // Configure scrollable toolbar
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }

            // create and Add toolbar items
            var toolbarIcons = new Dictionary<string, (string, string)>();
            // Keys are fixed English names that are stored as each item's Name and matched again
            // in UpdateSelection, ScrollableToolbar_Touch and ScrollableToolbar_Tapped. Only the
            // second tuple value is localized and shown as the label, so renaming a key means
            // changing every one of those comparisons.
            toolbarIcons.Add("Continuous page", (ToolbarMaterialFontName.ContinuousPage, continuousPageText));
            toolbarIcons.Add("Page by page", (ToolbarMaterialFontName.SinglePage, pageByPageText));

            AddItems(toolbarIcons);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = Colors.Transparent;

                // Both handlers are detached in DisposeItem. Keep the two lists in step so the
                // viewer does not keep this panel alive through its events.
                ScrollableToolbar.Tapped += ScrollableToolbar_Tapped;

                ScrollableToolbar.ItemTouchInteraction += ScrollableToolbar_Touch;
            }

            // Runs after the items exist so the current PageLayoutMode is reflected as soon as the
            // panel is built.
            UpdateSelection();
        }

        /// <summary>
        /// Updates the selection state of items based on the current
        /// <see cref="SfPdfViewer.PageLayoutMode"/>.
        /// </summary>
        internal void UpdateSelection()
        {
            if (pdfViewer == null || ScrollableToolbar?.Items == null)
                return;

            foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                // Items without a view cannot be styled, so they are skipped.
                if (item.View == null)
                    continue;
                bool isSelected = false;
                // Matching uses the fixed item names. The active mode's item gets the pressed
                // color and every other item gets a transparent background.
                if (item.Name == "Continuous page" && pdfViewer.PageLayoutMode == PageLayoutMode.Continuous)
                    isSelected = true;
                else if (item.Name == "Page by page" && pdfViewer.PageLayoutMode == PageLayoutMode.Single)
                    isSelected = true;
                item.View.Background = isSelected ? pdfViewer.ViewModeOptionPressedColor : Colors.Transparent;
            }
        }

        /// <summary>
        /// To apply the selected icon styles.
        /// </summary>
        /// <param name="icon">Represents the icon value.</param>
        private void ApplySelectionColor(Microsoft.Maui.Controls.View icon)
        {
            icon.Background = pdfViewer?.ViewModeOptionPressedColor;
        }

        /// <summary>
        /// To apply the unselected icon styles.
        /// </summary>
        /// <param name="icon">Represents the icon value.</param>
        private void ApplyUnselectionStyle(Microsoft.Maui.Controls.View icon)
        {
            icon.Background = Colors.Transparent;
        }

        /// <summary>
        /// To apply the hover color.
        /// </summary>
        /// <param name="icon">Represents the icon value.</param>
        /// <param name="color">Represents the color value.</param>
        private void SetIconTextColor(Microsoft.Maui.Controls.View icon, Color color)
        {
            if (icon is ToolbarButtonIcon buttonIcon)
            {
                if (buttonIcon.IconLabel != null)
                    buttonIcon.IconLabel.TextColor = color;
                if (buttonIcon.IconNameLabel != null)
                    buttonIcon.IconNameLabel.TextColor = color;
            }
        }

        /// <summary>
        /// Add items in the <see cref="ViewModeOptions"/> item view.
        /// </summary>
        /// <param name="ToolbarIconsItems">Represents the value of the toolbar icons to be added. </param>
        internal void AddItems(Dictionary<string, (string, string)> ToolbarIconsItems)
        {
            if (ScrollableToolbar?.Items != null)
            {
                // Existing items are cleared first, so calling AddItems again rebuilds the list
                // instead of appending duplicates.
                ScrollableToolbar.Items.Clear();
            }

            bool isRTL = pdfViewer != null && pdfViewer.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft;

            foreach (var e in ToolbarIconsItems)
            {
                ToolbarButtonIcon toolbarButtonIcon = new ToolbarButtonIcon(e.Value.Item1, e.Value.Item2, true, ToolbarConstants.ViewModeOptionsListViewWidth, ToolbarConstants.ViewModeOptionsLabelItemsWidthRequest);
                if (pdfViewer != null)
                {
                    if (toolbarButtonIcon != null && toolbarButtonIcon.IconLabel != null && toolbarButtonIcon.IconNameLabel != null)
                    {
                        toolbarButtonIcon.IconLabel.TextColor = pdfViewer.ViewModeOptionTextColor;
                        toolbarButtonIcon.IconNameLabel.TextColor = pdfViewer.ViewModeOptionTextColor;
                    }
                }

                bool isCurrentSelected = false;

                if(pdfViewer != null && toolbarButtonIcon != null)
                {
                    if (pdfViewer.PageLayoutMode == PageLayoutMode.Continuous && e.Key == continuousPageText
                        || pdfViewer.PageLayoutMode == PageLayoutMode.Single && e.Key == pageByPageText)
                    {
                        isCurrentSelected = true;

                        // The initially selected button starts as both the touched view and the
                        // committed view, so the first hover elsewhere does not clear it.
                        iconView = toolbarButtonIcon;
                        selectedIconView = toolbarButtonIcon;

                        // Track current state
                        isIconViewSelected = true;

                        // Apply pressed color
                        toolbarButtonIcon.Background = GetPressedColor();

                        // Square background shape for the border
                        toolbarButtonIcon.StrokeShape = GetRoundRectangle();
                    }
                    
                }

                // The scrollable toolbar item and the ToolbarItem added to Items share the same
                // button view.
                ScrollableToolbar?.Items?.Add(new SfToolbarItem()
                {
                    View = toolbarButtonIcon,
                    Alignment = ToolbarItemAlignment.Leading,
                    Name = e.Key
                });
                if (toolbarButtonIcon != null)
                {
                    // The automation id joins the toolbar name with the key; for example,
                    // "ViewModeDropDown" + "Page by page" gives "ViewModeDropDownPage by page".
                    // The same text is also used as the screen-reader description.
                    string automationId = Name + e.Key;
                    toolbarButtonIcon.AutomationId = automationId;
                    SemanticProperties.SetDescription(toolbarButtonIcon, automationId);
                    pdfViewerToolbarItem = new ToolbarItem(toolbarButtonIcon, e.Key);
                    if (isCurrentSelected)
                    {
                        // Only the item for the current mode is remembered as selected.
                        // pdfViewerToolbarItem ends up holding whichever item was added last.
                        selectedToolbarItem = pdfViewerToolbarItem;
                    }
                    Items?.AddExistingItem(pdfViewerToolbarItem);
                }
            }
        }

        /// <summary>
        /// Triggers when the item in the scrollable toolbar is touched.
        /// </summary>
        /// <param name="sender"> The source object. </param>
        /// <param name="e"> The event parameters. </param>
        private void ScrollableToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // The selected item is worked out from the viewer's current PageLayoutMode rather than
            // from a stored field, so it follows mode changes made elsewhere. Any mode other than
            // Continuous counts as "Page by page".
            var selectedName = pdfViewer?.PageLayoutMode == PageLayoutMode.Continuous ? "Continuous page" : "Page by page";
            // A null ToolbarItem gives a null name, which never equals either key, so the item is
            // treated as unselected.
            bool isSelectedIcon = e.ToolbarItem?.Name == selectedName;
            var newIconView = e?.ToolbarItem?.View;

            // Reset previous view
            if (iconView != null && !iconView.Equals(newIconView) && !iconView.Equals(selectedIconView))
            {
                iconView.Background = Colors.Transparent;
            }

            // The touched view becomes the tracked view before styling, so the next touch event
            // knows which view to reset.
            iconView = newIconView;
            isIconViewSelected = isSelectedIcon;

            // Apply hover / press
            if (iconView != null && pdfViewer != null)
            {
                if (isSelectedIcon)
                {
                    // A press is styled only when the view is enabled. Any other pointer action on
                    // the selected item shows the hover color.
                    if (e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && iconView.IsEnabled)
                    {
                        if (iconView is Border border)
                        {
                            border.Background = GetPressedColor();
                            border.StrokeShape = GetRoundRectangle();
                        }
                    }
                    else 
                    {
                        bool isHoveringSelected = true;
                        isHoveringSelected = true;
                        if (iconView is Border border && isHoveringSelected)
                        {
                            border.Background = GetHoverColor();
                            border.StrokeShape = GetRoundRectangle();
                        }
                    }
                }
                else
                {
                    if (e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && iconView.IsEnabled)
                    {
                        if (iconView is Border border)
                        {
                            border.Background = GetPressedColor();
                            border.StrokeShape = GetRoundRectangle();
                        }
                    }
                    else if ((e != null && e.PointerActions == ToolbarItemPointerActions.Entered || e != null && e.PointerActions == ToolbarItemPointerActions.Hovered) && iconView.IsEnabled)
                    {
                        if (iconView is Border border)
                        {
                            border.Background = GetHoverColor();
                            border.StrokeShape = GetRoundRectangle();
                        }
                    }
                    else if (e != null? e.PointerActions == ToolbarItemPointerActions.Exited: false)
                    {
                        if (iconView is Border border)
                        {
                            border.Background = Colors.Transparent;
                            border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0.0 };
                        }
                    }
                }

            }
        }
        
        /// <summary>
        /// Sets square corners for the roundedRectangle.
        /// </summary>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            // CornerRadius 0 gives square corners for hover, press and selection highlights.
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0.0 };
        }

        /// <summary>
        /// gets the pressed color.
        /// </summary>
        private Brush GetPressedColor()
        {
            // A new brush is built on every call from the viewer's current pressed color, so color
            // changes on the viewer take effect on the next press.
            return new SolidColorBrush(pdfViewer?.ViewModeOptionPressedColor);
        }


        /// <summary>
        /// gets the hovered color.
        /// </summary>
        private Color GetHoverColor()
        {
            // Falls back to transparent once the viewer reference has been released.
            return pdfViewer?.ViewModeOptionHoverColor ?? Colors.Transparent;
        }

        /// <summary>
        /// This method is invoked, when the scrollable toolbar is tapped.
        /// </summary>
        /// <param name="sender"> Represents the event sender.</param>
        /// <param name="e"> Represents the event value.</param>
        private void ScrollableToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var toolbarItemName = e.NewToolbarItem?.Name;
            if (toolbarItemName == null || pdfViewer == null)
                return;

            // Apply semantic accessibility
            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(toolbarItemName, "", SemanticHeadingLevel.None);
            }

            // Remove highlight from previously selected view
            if (selectedIconView != null && !selectedIconView.Equals(e?.NewToolbarItem?.View))
            {
                selectedIconView.Background = Colors.Transparent;
            }

            // Either choice hides the drop-down layout first and then sets PageLayoutMode, so the
            // panel closes whenever a mode is picked.
            if (toolbarItemName.Equals("Continuous page"))
            {
                if (pdfViewer.ViewModeOptionsLayout != null)
                    pdfViewer.ViewModeOptionsLayout.IsVisible = false;

                pdfViewer.PageLayoutMode = PageLayoutMode.Continuous;

                if (e?.NewToolbarItem?.View != null)
                {
                    var view = e.NewToolbarItem.View;
                    // The tapped view becomes the committed selection that ScrollableToolbar_Touch
                    // and later taps compare against.
                    view.Background = pdfViewer.ViewModeOptionPressedColor;
                    selectedIconView = view;

                    // Keep iconView tracking consistent
                    if (iconView != null && iconView.Equals(view))
                    {
                        isIconViewSelected = true;
                    }
                }
            }
            else if (toolbarItemName.Equals("Page by page"))
            {
                if (pdfViewer.ViewModeOptionsLayout != null)
                    pdfViewer.ViewModeOptionsLayout.IsVisible = false;

                pdfViewer.PageLayoutMode = PageLayoutMode.Single;

                if (e?.NewToolbarItem?.View != null)
                {
                    var view = e.NewToolbarItem.View;
                    view.Background = pdfViewer.ViewModeOptionPressedColor;
                    selectedIconView = view;

                    // Keep iconView tracking consistent
                    if (iconView != null && iconView.Equals(view))
                    {
                        isIconViewSelected = true;
                    }
                }
            }
        }


        /// <summary>
        /// Method to release all resources of the <see cref="ViewModeOptions"/>.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                // Handlers are removed before the items are torn down so no tap or touch event
                // reaches a half-disposed view.
                ScrollableToolbar.Tapped -= ScrollableToolbar_Tapped;

                ScrollableToolbar.ItemTouchInteraction -= ScrollableToolbar_Touch;
            }

            if (ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    // Each view's handler is disconnected and the view reference dropped while the
                    // item objects stay in the collection. The collection itself is emptied
                    // afterwards.
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }

#pragma warning disable CA1416, CS0618
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            ScrollableToolbar?.Dispose();
#pragma warning restore CA1416, CS0618

            // Setting the toolbars to null makes later null-conditional calls in this class do
            // nothing once the panel is disposed.
            ScrollableToolbar = null;

            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }

#pragma warning disable CA1416, CS0618
            FixedToolbar?.Handler?.DisconnectHandler();
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
#pragma warning restore CA1416, CS0618
            FixedToolbar = null;

            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }

#pragma warning disable CA1416, CS0618
            OverlayToolbar?.Handler?.DisconnectHandler();
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
#pragma warning restore CA1416, CS0618
            OverlayToolbar = null;

            FixedToolbarView = null;
            iconView = null;

            // Dispose individual toolbar items
            for (int i = (Items?.toolbarItems?.Count ?? 0) - 1; i >= 0; i--)
            {
                var item = Items.toolbarItems[i];
                item.View?.DisconnectHandlers();
                Items?.toolbarItems.Remove(item);
            }
            Items?.toolbarItems.Clear();
            Items = null;
            Name = null;
            // The viewer reference is dropped last because the loops above still read the toolbars
            // and Items.
            pdfViewer = null;
        }

        /// <summary>
        /// Changes the visibility of the toolbar item.
        /// </summary>
        /// <param name="isVisible"> Boolean value to change the visibility of the toolbar item in the toolbar. </param>
        internal override void ChangeVisibility(bool isVisible)
        {
            // Added to avoid the warning.
        }

        /// <summary>
        /// To Add ToolbarItem In Toolbar.
        /// </summary>
        /// <param name="toolbarItem">ToolbarItem to be Added.</param>
        /// <param name="i">Index of the ToolbarItem.</param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items == null)
                return;

            // Collect current toolbar items (as objects) into a list for reordering
            var itemsList = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            // Compute alignment counts
            int leadingCount = itemsList.Count(x => x.Alignment == ToolbarItemAlignment.Leading);
            int centerCount = itemsList.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            // Create a new SfToolbarItem from the incoming ToolbarItem
            var newItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };

            // Insert based on given index
            if (i >= 0)
            {
                // An index below the number of leading items places the new item among them with
                // Leading alignment.
                if (i < leadingCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Leading;
                    itemsList.Insert(i, newItem);
                }
                else if (i < leadingCount + centerCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Center;
                    itemsList.Insert(i, newItem);
                }
                else
                {
                    newItem.Alignment = ToolbarItemAlignment.Trailing;
                    itemsList.Insert(i, newItem);
                }
            }
            else
            {
                newItem.Alignment = ToolbarItemAlignment.Center;
                itemsList.Add(newItem);
            }

            // Assign back to the toolbar
            ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(itemsList);
        }


    }
}
