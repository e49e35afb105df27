/*
 * Builds a vertical drop-down list of zoom choices for the PDF viewer: two fit modes, a separator
 * and five fixed zoom percentages. The constructor fills a name-keyed dictionary and passes it to
 * AddItems. AddItems creates one view per entry and registers it with both the scrollable toolbar
 * and the Items collection. The constructor then wires the tap and touch handlers and calls
 * UpdateSelection. A tap sets the viewer's ZoomMode or ZoomFactor, hides the list and recomputes
 * the highlight, while touch events repaint Border-based entries. The item name strings are the
 * shared key between AddItems, UpdateSelection and the tap switch, so they must change together.
 */
using System.Collections.ObjectModel;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Uses the inherited scrollable toolbar as the visible list; the fixed and overlay toolbars
    /// appear in this class only when DisposeItem tears them down.
    /// </summary>
    internal class PageSizeListView : Toolbar
    {
        /// <summary>
        /// Represents the <see cref="SfPdfViewer"/>.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Represents the icon view.
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Represent the selected ToolbarItem in Zoom list
        /// </summary>
        private ToolbarItem? selectedToolbarItem;

        /// <summary>
        /// Represents the toolbar item most recently added to the list.
        /// </summary>
        private ToolbarItem? pdfViewerToolbarItem;
        
        // Define the texts for different zoom options        
        private string fitToWidthText = SfPdfViewerResources.GetLocalizedString("FitToWidth") ?? "Fit to Width";
        /// <summary>
        /// The localized label falls back to English text when no resource is found, but the item
        /// key stays "Fit to Page", so selection and tap matching do not depend on the language.
        /// </summary>
        private string fitToPageText = SfPdfViewerResources.GetLocalizedString("FitToPage") ?? "Fit to Page";
        /// <summary>
        /// These percentage strings become the visible Label text of the zoom entries; the names
        /// Zoom25 to Zoom150 are what the code matches on.
        /// </summary>
        private string zoom25Text = "25%";
        private string zoom50Text = "50%";
        private string zoom100Text = "100%";
        private string zoom125Text = "125%";
        private string zoom150Text = "150%";

        /// <summary>
        /// Item creation must come before the handlers are wired and before UpdateSelection,
        /// because UpdateSelection walks the items that AddItems has already placed in the
        /// scrollable toolbar.
        /// </summary>
        public PageSizeListView(SfPdfViewer pdfviewer)
        {
            this.pdfViewer = pdfviewer;

            // Name also prefixes every entry's AutomationId in AddItems, and DisposeItem sets it
            // to null.
            Name = "PageSizeDropDown";
            // AddItems fills this collection through AddExistingItem, and DisposeItem empties it
            // from the end.
            this.Items = new ToolbarItemCollection(this);
            if (ScrollableToolbar != null)
            {
                // Vertical orientation stacks the entries as rows of a list rather than as a
                // horizontal strip.
                this.ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }
            // Each key becomes an item's Name. For fit entries the tuple holds an icon glyph and a
            // label, and for zoom entries its first part is the label text.
            Dictionary<string, (string, string)> toolbarItems = [];

            if (fitToWidthText != null && fitToPageText != null)
            {
                toolbarItems.Add("Fit to Width", (ToolbarMaterialFontName.FitToWidth, fitToWidthText));                
                toolbarItems.Add("Fit to Page", (ToolbarMaterialFontName.FitToPage, fitToPageText));
            }
            // The separator's tuple is never read; AddItems recognises this entry only by its key.
            toolbarItems.Add("PageSizeSeparator", ("Separator", "Separator"));

            toolbarItems.Add("Zoom25", (zoom25Text, "Zoom25"));
            toolbarItems.Add("Zoom50", (zoom50Text, "Zoom50"));
            toolbarItems.Add("Zoom100", (zoom100Text, "Zoom100"));
            toolbarItems.Add("Zoom125", (zoom125Text, "Zoom125"));
            toolbarItems.Add("Zoom150", (zoom150Text, "Zoom150"));

            AddItems(toolbarItems, pdfviewer.ZoomMode == ZoomMode.FitToWidth);

            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.AutomationId = Name;
                this.ScrollableToolbar.Background = Colors.Transparent;
                // DisposeItem removes these same two subscriptions before it clears the items.
                this.ScrollableToolbar.Tapped += this.PageSizeToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += this.PageSizeToolbar_Touch;
            }

            // AddItems highlights only fit entries, so this call is what marks a matching zoom
            // percentage when the list is first shown.
            this.UpdateSelection();
        }

        /// <summary>
        /// Updates the visual selection state of Page Size menu items
        /// </summary>
        internal void UpdateSelection()
        {
            // After DisposeItem both pdfViewer and ScrollableToolbar are null, so the method
            // returns early.
            if (pdfViewer == null || ScrollableToolbar?.Items == null) return;

            foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                // Entries without a view have nothing to paint and are skipped rather than reset.
                if (item.View == null) continue;

                // Each entry is judged on its own, so two entries can light up together. For
                // example, ZoomMode FitToPage with ZoomFactor 1.0 highlights both "Fit to Page"
                // and "Zoom100".
                bool isSelected = false;

                // Check  for fit to width/page
                if (item.Name == "Fit to Width" && pdfViewer.ZoomMode == ZoomMode.FitToWidth)
                    isSelected = true;
                else if (item.Name == "Fit to Page" && pdfViewer.ZoomMode == ZoomMode.FitToPage)
                    isSelected = true;
                
                // Check for zoom factors
                else if (item.Name == "Zoom25" && pdfViewer.ZoomFactor == 0.25)
                    isSelected = true;
                else if (item.Name == "Zoom50" && pdfViewer.ZoomFactor == 0.5)
                    isSelected = true;
                else if (item.Name == "Zoom100" && pdfViewer.ZoomFactor == 1.0)
                    isSelected = true;
                else if (item.Name == "Zoom125" && pdfViewer.ZoomFactor == 1.25)
                    isSelected = true;
                else if (item.Name == "Zoom150" && pdfViewer.ZoomFactor == 1.5)
                    isSelected = true;
                // The zoom checks use exact double equality, so a factor such as 1.2 leaves every
                // percentage entry transparent. The separator falls through to transparent as
                // well.
                item.View.Background = isSelected ? pdfViewer.PageSizeListViewPressedColor : Colors.Transparent;
            }
        }

        /// <summary>
        /// This method called for apply background color for selected items.
        /// </summary>
        /// <param name="icon">View for selection</param>
        private void ApplySelectionColor(View icon)
        {
            // After DisposeItem nulls pdfViewer, the null-conditional gives a null background
            // here.
            icon.Background = pdfViewer?.PageSizeListViewPressedColor;
        }

        /// <summary>
        /// This method called for remove the selected background color.
        /// </summary>
        /// <param name="icon">View for selection</param>
        private void ApplyUnselectionStyle(View icon)
        {
            icon.Background = Colors.Transparent;
        }

        /// <summary>
        /// This method is used to set the icon text color when an tool item is selected.
        /// </summary>
        private void SetIconTextColor(View icon, Color color)
        {
            // Covers the two view shapes AddItems creates: a Border wrapping a Label for zoom
            // entries, and a ToolbarButtonIcon for fit entries.
            if (icon is Border border && border.Content is Label label)
            {
                label.TextColor = color;
            }
            else if (icon is ToolbarButtonIcon toolbarButtonIcon)
            {
                if (toolbarButtonIcon.IconLabel != null)
                    toolbarButtonIcon.IconLabel.TextColor = color;
                if (toolbarButtonIcon.IconNameLabel != null)
                {
                    toolbarButtonIcon.IconNameLabel.TextColor = color;
                }
            }
        }

        /// <summary>
        /// This method used to add the items to toolbar.
        /// </summary>
        /// <param name="toolbarItems">The key value pairs of item names and icons</param>
        /// <param name="isFitMode">Whether the zoom mode is fit to width.</param>
        internal void AddItems(Dictionary<string, (string, string)> toolbarItems, bool isFitMode)
        {
            // Views are created in the dictionary's enumeration order, and that order becomes the
            // list order in the scrollable toolbar.
            foreach (var value in toolbarItems)
            {
                View? pageSizeIconView = null;
                var isSelectedTool = false;
                // With no viewer, no views are created and the list stays empty.
                if (pdfViewer != null)
                {
                    ToolbarButtonIcon? toolbarButton;
                    if (value.Key.Equals("PageSizeSeparator"))
                    {
                        // The separator is a 20-unit-high stroke-less Border holding a
                        // SeparatorView. It gets no AutomationId and is never marked selected.
                        Border separator = new Border { Stroke = Colors.Transparent };
                        separator.HeightRequest = 20;
                        SeparatorView separatorView = new SeparatorView(false) { Color = pdfViewer.StampContextMenuSeparatorColor, VerticalOptions = LayoutOptions.Center };
                        separator.Content = separatorView;
                        pageSizeIconView = separator;
                        // Every entry is registered twice with the same view: as an SfToolbarItem
                        // for display and tap events, and as a ToolbarItem in Items.
                        ScrollableToolbar?.Items?.Add(new SfToolbarItem() { View = pageSizeIconView, Alignment = ToolbarItemAlignment.Start, Name = value.Key });
                        pdfViewerToolbarItem = new ToolbarItem(pageSizeIconView, value.Key);
                        Items?.AddExistingItem(pdfViewerToolbarItem);
                    }
                    else
                    {
                        if (value.Key == "Fit to Width" || value.Key == "Fit to Page")
                        {
                            // Fit entries use a ToolbarButtonIcon built from the glyph in Item1
                            // and the localized label in Item2.
                            toolbarButton = new ToolbarButtonIcon(value.Value.Item1, value.Value.Item2, true, ToolbarConstants.ListViewWidthDesktop, ToolbarConstants.PageListViewLabelItemsWidthRequest);
                            // If either label is missing, text colouring and the initial highlight
                            // are skipped, but the button is still added below.
                            if (toolbarButton != null && toolbarButton.IconNameLabel != null && toolbarButton.IconLabel != null)
                            {
                                toolbarButton.IconLabel.TextColor = pdfViewer.PageSizeListViewTextColor;
                                toolbarButton.IconNameLabel.TextColor = pdfViewer.PageSizeListViewTextColor;
                                if (value.Key == "Fit to Width" && pdfViewer.ZoomMode == ZoomMode.FitToWidth)
                                    isSelectedTool = true;
                                else if (value.Key == "Fit to Page" && pdfViewer.ZoomMode == ZoomMode.FitToPage)
                                    isSelectedTool = true;
                                if (isSelectedTool)
                                {
                                    // Only fit entries get an initial pressed background here;
                                    // zoom entries rely on UpdateSelection.
                                    toolbarButton.Background = GetPressedColor();
                                }
                            }

                            pageSizeIconView = toolbarButton;
                        }
                        else
                        {
                            //zoom text items
                            var mainBorder = new Border { Padding = new Thickness(0), Stroke = Colors.Transparent };
                            mainBorder.HeightRequest = 40;
                            var outerBorder = mainBorder;
                            var innerLabel = new Label
                            {
                                Text = value.Value.Item1,
                                FontAutoScalingEnabled = false,
                                Margin = new Thickness(0),
                                FontSize = 18,
                                FontFamily = "MauiMaterialAssets",
                                TextColor = pdfViewer?.PageSizeListViewTextColor ?? Colors.Black,
                                VerticalOptions = LayoutOptions.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                HeightRequest = 40,
                                Padding = new Thickness(16, 0, 16, 0)
                            };
                            outerBorder.Content = innerLabel;
                            pageSizeIconView = outerBorder;
                        }

                        if (pageSizeIconView != null)
                        {
                            // For example, Name "PageSizeDropDown" and key "Zoom125" give
                            // "PageSizeDropDownZoom125", which is used as both the AutomationId
                            // and the semantic description.
                            string id = Name + value.Key;
                            pageSizeIconView.AutomationId = id;
                            SemanticProperties.SetDescription(pageSizeIconView, id);
                            ScrollableToolbar?.Items?.Add(new SfToolbarItem() { View = pageSizeIconView, Alignment = ToolbarItemAlignment.Start, Name = value.Key });
                            pdfViewerToolbarItem = new ToolbarItem(pageSizeIconView, value.Key);
                            // Storing the selected fit view as iconView gives the touch handler a
                            // previous view to reset when another entry is touched.
                            if (isSelectedTool)
                            {
                                selectedToolbarItem = pdfViewerToolbarItem;
                                this.iconView = pageSizeIconView;
                            }
                            Items?.AddExistingItem(pdfViewerToolbarItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the SelectedView whenever item tapped in PageSize Toolbar.
        /// </summary>
        /// <param name="sender">The Page Size toolbar.</param>
        /// <param name="e">ToolbarTappedEventArgs</param>
        private void PageSizeToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // A tap with no target item does nothing, not even hiding the list.
            if (pdfViewer == null || e.NewToolbarItem == null) return;

            var itemName = e.NewToolbarItem.Name;
            // The matching uses item names, so keys not listed here, such as PageSizeSeparator,
            // change no zoom value and leave the list open. Such a tap still hides the view mode
            // options and refreshes the highlight.
            switch (itemName)
            {
                case "Fit to Width":
                    // Each case also hides PageSizeListViewLayout, so choosing any zoom entry
                    // closes the list.
                    pdfViewer.ZoomMode = ZoomMode.FitToWidth;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;
                case "Fit to Page":
                    pdfViewer.ZoomMode = ZoomMode.FitToPage;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;                
                // Handle zoom level selection
                case "Zoom25":
                    pdfViewer.ZoomFactor = 0.25;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;

                case "Zoom50":
                    pdfViewer.ZoomFactor = 0.5;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;

                case "Zoom100":
                    pdfViewer.ZoomFactor = 1.0;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;

                case "Zoom125":
                    pdfViewer.ZoomFactor = 1.25;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;

                case "Zoom150":
                    pdfViewer.ZoomFactor = 1.5;
                    if (pdfViewer.PageSizeListViewLayout != null)
                        pdfViewer.PageSizeListViewLayout.IsVisible = false;
                    break;
            }
            if (pdfViewer.ViewModeOptionsLayout != null) pdfViewer.ViewModeOptionsLayout.IsVisible = false;
            // The highlight is recomputed from the viewer's new ZoomMode and ZoomFactor rather
            // than from the tapped item, so the list shows what the viewer actually holds.
            UpdateSelection();
        }

        /// <summary>
        /// This method act as highlighter for the clicked toolbar item.
        /// </summary>
        /// <param name="sender">PageSize toolbar.</param>
        /// <param name="e">ToolbarItemTouchInteractionEventArgs</param>
        private void PageSizeToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // If the event is for the view already tracked and that view is enabled, it gets a
            // fixed tint first. Any other tracked Border is reset to transparent with square
            // corners before tracking moves on.
            if (this.iconView != null && this.iconView.Equals(e?.ToolbarItem?.View) && this.iconView.IsEnabled)
            {
                this.iconView.Background = Color.FromRgba(73, 69, 79, 20);
            }
            else if (iconView != null)
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(0) };
                }

            }
            // From here iconView tracks the view under the pointer, or null when the event carries
            // none.
            this.iconView = e?.ToolbarItem?.View != null ? e.ToolbarItem?.View : null;
            // A press overrides the tint applied above, for example when the same zoom entry is
            // pressed twice. Disabled views and non-Border views keep their current look.
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border border)
                {
                    border.Background = GetPressedColor();
                    border.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && ((e != null && e.PointerActions == ToolbarItemPointerActions.PointerEntered) || (e != null && e.PointerActions == ToolbarItemPointerActions.PointerMoved)) && pdfViewer != null && iconView.IsEnabled)
            {
                // Entering or moving over an enabled Border gives it the hover colour; other
                // pointer actions fall through to the exit branch below.
                if (iconView is Border border)
                {
                    border.Background = GetHoverColor();
                    border.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Exited) 
            {
                // On exit the Border returns to the same transparent, square-cornered state used
                // when tracking moves away from a view.
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(0) };
                }
            }

        }
        /// <summary>
        /// This method is used to get the rounded corner for item selection color.
        /// </summary>
        /// <returns></returns>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            // The corner radius is zero, the same as the reset shape, so entries keep square
            // corners in every state.
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(0) };
        }

        /// <summary>
        /// This method is used to get the pressed color.
        /// </summary>
        /// <returns></returns>
        private Brush GetPressedColor()
        {
            // A new brush is built on each call from the viewer's pressed colour.
            return new SolidColorBrush(pdfViewer?.PageSizeListViewPressedColor);
        }

        /// <summary>
        /// This method is used to get the item hover color in desktop.
        /// </summary>
        /// <returns></returns>
        private Color GetHoverColor()
        {
            // Falls back to transparent when the viewer is null, so hover then leaves no visible
            // change.
            return pdfViewer?.PageSizeListViewHoverColor??Colors.Transparent;
        }


        /// <summary>
        /// Unsubscribing comes first so no tap or touch event reaches the handlers while the items
        /// are being torn down. Each toolbar's views are then released, the toolbar is cleared and
        /// set to null, and finally the Items collection is emptied.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Tapped -= this.PageSizeToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction -= this.PageSizeToolbar_Touch;
            }

            if (this.ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            // Each view is released, its handler disconnected and its reference
                            // cleared, so the platform view no longer keeps the item alive.
                            item.DisposeToolBarItem();
                            ((item.View as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }

            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Children.Clear();
            this.ScrollableToolbar?.Clear();
            ((ScrollableToolbar as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
            // Setting ScrollableToolbar to null afterwards makes the later null checks in
            // UpdateSelection and AddItemInToolbar stop early.
            this.ScrollableToolbar?.Dispose();
            this.ScrollableToolbar = null;
            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < this.FixedToolbar.Items.Count; i++)
                {
                    if (this.FixedToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.DisposeToolBarItem();
                            ((item.View as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }
            ((FixedToolbar as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();
            this.FixedToolbar = null;
            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < this.OverlayToolbar.Items.Count; i++)
                {
                    if (this.OverlayToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.DisposeToolBarItem();
                            ((item.View as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }
            ((OverlayToolbar as VisualElement)?.Handler as IElementHandler)?.DisconnectHandler();
            this.OverlayToolbar?.Items?.Clear();
            this.OverlayToolbar?.Clear();
            this.OverlayToolbar = null;
            this.FixedToolbarView = null;
            this.iconView = null;
            // The loop walks backwards so each Remove does not shift the indexes that are still to
            // be visited.
            for (int i = (Items?.toolbarItems?.Count ?? 0) - 1; i >= 0; i--)
            {
                ToolbarItem toolbarItem = Items.toolbarItems[i];
                (toolbarItem.View as VisualElement)?.Handler?.DisconnectHandler();
                Items?.toolbarItems.Remove(toolbarItem);
            }
            Items?.toolbarItems.Clear();
            this.Items = null;
            Name = null;
            // With the viewer reference cleared, any later UpdateSelection call returns
            // immediately.
            this.pdfViewer = null;
        }

        /// <summary>
        /// The body is empty, so calls through this override leave the list unchanged.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items != null)
            {
                // Works on a copy of the current items, which replaces the collection at the end.
                List<SfToolbarItem>? itemlist = [.. this.ScrollableToolbar?.Items.OfType<SfToolbarItem>()];
                // The alignment bands come from the counts of existing Start and Center items. An
                // index below startCount joins Start, and any index not below startCount plus
                // centerCount becomes End.
                int startCount = itemlist?.Count(x => x.Alignment == ToolbarItemAlignment.Start) ?? 0;
                int centerCount = itemlist?.Count(x => x.Alignment == ToolbarItemAlignment.Center) ?? 0;
                // The new SfToolbarItem shares the given ToolbarItem's view and name. Its
                // alignment is chosen from the bands below.
                SfToolbarItem item = new SfToolbarItem() { View = toolbarItem.View, Name = toolbarItem.Name };
                // For example, after construction all eight entries are Start, giving startCount 8
                // and centerCount 0. Index 3 is inserted as Start and index 8 is appended as End.
                // Index 10 is above the list count, so List.Insert throws.
                if (i >= 0)
                {
                    if (i < startCount)
                    {
                        item.Alignment = ToolbarItemAlignment.Start;
                        itemlist?.Insert(i, item);
                    }
                    else if (i < startCount + centerCount)
                    {
                        item.Alignment = ToolbarItemAlignment.Center;
                        itemlist?.Insert(i, item);
                    }
                    else
                    {
                        item.Alignment = ToolbarItemAlignment.End;
                        itemlist?.Insert(i, item);
                    }
                }
                else
                {
                    // A negative index always appends the item at the end as Center, whatever
                    // bands exist.
                    item.Alignment = ToolbarItemAlignment.Center;
                    itemlist?.Add(item);
                }

                // A new ObservableCollection replaces the old one, so the whole item set changes
                // at once.
                ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(itemlist!);
            }
        }
    }
}
