/*
 * Builds a horizontal strip of seven tappable labels, 10 through 16, for choosing the font size of
 * a free text annotation in the PDF viewer. The constructor fills the strip through AddItems and
 * sets SelectedFontSize from the selected free text annotation, the free text settings or a
 * default of 12. It then highlights the matching entry with UpdateSelectedItem. Taps go to
 * Toolbar_Tapped, which parses the size from the item name, applies it, updates the desktop font
 * size button, raises FontSizeSelected and closes the overlay. Pointer events go to
 * FontSize_Touch, which tracks the last touched item in iconView to paint pressed and hover
 * states, and DisposeItem unhooks both handlers and tears everything down.
 */
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Toolbar;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System.Linq;
using Microsoft.Maui.Handlers;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the font size list view used for selecting the free text font size.
    /// </summary>
    internal class FontSizeListView : Toolbar 
    {
        /// <summary>
        /// Supplies colors, the selected annotation and the free text settings; DisposeItem clears
        /// it, after which UpdateSelectedItem and Toolbar_Tapped return without doing anything.
        /// </summary>
        private  SfPdfViewer? pdfViewer;
        /// <summary>
        /// FontSize_Touch reads it to reset the previously touched item before styling the new one;
        /// UpdateSelectedItem sets it to the selected entry, and DisappearHighlight and DisposeItem
        /// clear it.
        /// </summary>
        private View? iconView; // To get the view of the toolbar items.
        /// <summary>
        /// Set in AddItems to the wrapper whose text equals SelectedFontSize formatted as text.
        /// </summary>
        private  ToolbarItem? selectedToolbarItem;
        /// <summary>
        /// Holds the wrapper most recently created in AddItems; each wrapper is also registered in
        /// Items.
        /// </summary>
        private  ToolbarItem? pdfViewerToolbarItem;

        /// <summary>
        /// Gets or sets the selected font size in pixels.
        /// </summary>
        internal double? SelectedFontSize;

        /// <summary>
        /// Occurs when a font size is selected.
        /// </summary>
        internal event EventHandler<double>? FontSizeSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontSizeListView"/> class.
        /// </summary>
        /// <param name="pdfviewer">The PDF viewer instance.</param>
        public FontSizeListView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name ="FontSizeDropDown";
            // Items must exist before AddItems runs, because AddItems registers every wrapper in
            // it through AddExistingItem.
            Items = new ToolbarItemCollection(this);
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Orientation = ToolbarOrientation.Horizontal;
            }

            // Keys become item names and automation id suffixes, and the digits after "FontSize"
            // are parsed back as the size on tap; values are the visible text. For example
            // "FontSize14" shows "14" and yields 14.
            Dictionary<string, string> fontSizes = new Dictionary<string, string>();

            fontSizes.Add("FontSize10", "10");
            fontSizes.Add("FontSize11", "11");
            fontSizes.Add("FontSize12", "12");
            fontSizes.Add("FontSize13", "13");
            fontSizes.Add("FontSize14", "14");
            fontSizes.Add("FontSize15", "15");
            fontSizes.Add("FontSize16", "16");

            // SelectedFontSize has not been assigned yet at this point, so the highlight check
            // inside AddItems finds no value; the highlight shown after construction comes from
            // UpdateSelectedItem below.
            AddItems(fontSizes);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = Colors.Transparent;
                // Tapped applies a choice and ItemTouchInteraction drives the pressed and hover
                // visuals; DisposeItem unhooks both.
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += FontSize_Touch;
            }
            // Initialize SelectedFontSize from annotation settings for FreeText
            if ((pdfViewer!.SelectedAnnotation as FreeTextAnnotation) is FreeTextAnnotation freeTextAnnotation)
            {
                // A selected free text annotation takes precedence, so the list opens showing that
                // annotation's current size.
                SelectedFontSize = freeTextAnnotation.FontSize;
            }
            else if (pdfViewer!.AnnotationMode == AnnotationMode.FreeText)
            {
                // In free text mode with nothing selected, the list shows the size held in the
                // free text annotation settings.
                SelectedFontSize = pdfViewer!.AnnotationSettings.FreeText.FontSize;
            }
            else
            {
                // Same fallback of 12 that UpdateSelectedItem and Toolbar_Tapped use.
                SelectedFontSize = 12;
            }
            UpdateSelectedItem(); // Highlight the current selection based on SelectedFontSize.
        }
        /// <summary>
        /// Updates the selected item in the toolbar based on the current font size.
        /// </summary>
        internal void UpdateSelectedItem()
        {
            if (pdfViewer == null || ScrollableToolbar?.Items == null) return;

            // Matching is done on text, so a fractional size such as 12.5 becomes "12.5", matches
            // no entry, and leaves every item unselected.
            string selectedSize = SelectedFontSize?.ToString() ?? "12";

            foreach (SfToolbarItem item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                if (item.View is null)
                    continue;

                // Strips the prefix from the item name, e.g. "FontSize13" becomes "13".
                string itemSize = item.Name.Replace("FontSize", "");

                if (itemSize == selectedSize)
                {
                    ApplySelectionStyle(item.View);
                    // Remembering the selected view lets the next touch on a different item reset
                    // this one's background.
                    iconView = item.View;
                }
                else
                    ApplyUnselectionStyle(item.View);
            }
        }
        private void ApplySelectionStyle(View icon)
        {
            icon.Background = pdfViewer?.StickyNoteIconListViewPressedColor;
        }

        /// <summary>
        /// Applies the unselection style to the given icon element.
        /// </summary>
        /// <param name="icon">The <see cref="View"/> element to which the unselection style  will be applied. This is typically a UI element representing an icon.</param>
        private void ApplyUnselectionStyle(View icon)
        {
            // Every entry other than the match is reset, so at most the entries matching the
            // current size stay highlighted.
            icon.Background = Colors.Transparent;          
        }
        /// <summary>
        /// Affects only views built as a Border holding a Label, which is how AddItems builds each
        /// entry; any other view is left as is.
        /// </summary>
        private void SetIconTextColor(View icon, Color color)
        { 
                if (icon is Border border && border.Content is Label sizeLabel) 
                   sizeLabel.TextColor = color;
        }

        /// <summary>
        /// Adds font size items to the font size list view.
        /// </summary>
        /// <param name="fontSizes">The font sizes data to display.</param>
        internal void AddItems(Dictionary<string, string> fontSizes)
        {

            // Each entry yields one bordered label shared by two objects: an SfToolbarItem in the
            // scrollable toolbar and a ToolbarItem wrapper in Items.
            foreach (var item in fontSizes)
            {               
                Border border = new Border
                {
                    Padding = new Thickness(0),
                    Stroke = Colors.Transparent,
                    HeightRequest = 40,
                };

                // Auto scaling is off, so the label stays at 16 regardless of system text scaling,
                // and the fixed 88 by 40 size gives every entry an equal cell.
                Label pageSizeLabel = new Label
                {
                    Text = item.Value,
                    FontAutoScalingEnabled=false,
                    Margin = new Thickness(0),
                    FontSize = 16,
                    FontFamily = "MauiMaterialAssets",
                    TextColor = pdfViewer?.PageSizeListViewTextColor ?? Colors.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 40,
                    WidthRequest = 88,
                };               
                
                border.Content = pageSizeLabel;
                // For example "FontSizeDropDown" plus "FontSize12" gives
                // "FontSizeDropDownFontSize12", used both as the automation id and as the screen
                // reader description.
                var automationId = Name + item.Key;
                border.AutomationId = automationId;
                SemanticProperties.SetDescription(border, automationId); 
                
                ScrollableToolbar?.Items?.Add(new SfToolbarItem
                {
                    View = border,
                    Alignment = ToolbarItemAlignment.Start,
                    Name = item.Key,
                });

                pdfViewerToolbarItem = new ToolbarItem(border, item.Key);
    
                // Compares the entry text with SelectedFontSize formatted as text, so only whole
                // sizes written like the entries can match.
                if (SelectedFontSize.HasValue && item.Value == SelectedFontSize.ToString())
                {
                    selectedToolbarItem = pdfViewerToolbarItem;
                    iconView = border;
                    // Uses the viewer's page size list pressed color, or gray when no viewer is
                    // set.
                    border.BackgroundColor = pdfViewer?.PageSizeListViewPressedColor ?? Colors.Gray;
                    
                }
                this.Items?.AddExistingItem(pdfViewerToolbarItem);
            }         
        }
        

        /// <summary>
        /// Clears the background of every item and forgets iconView, so the next touch does not try
        /// to reset a previously highlighted item.
        /// </summary>
        internal void DisappearHighlight()
        {             
            if (ScrollableToolbar?.Items != null)
            {
                foreach (var toolbarItem in ScrollableToolbar.Items.OfType<SfToolbarItem>())
                {
                    if (toolbarItem.View != null)
                    {
                        toolbarItem.View.BackgroundColor = Colors.Transparent;                        
                    }
                }
            }

            iconView = null;
        }

        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            if (e?.NewToolbarItem == null || pdfViewer == null) return;
            // E.g. "FontSize15" gives 15; a name whose remainder is not an integer falls back to
            // 12.
            string fontSizeStr = e.NewToolbarItem.Name.Replace("FontSize", "");
            if (!int.TryParse(fontSizeStr, out int fontSize))
                fontSize = 12;
         
            // A selected annotation is changed in place; otherwise, in free text mode, the
            // settings are changed; in any other mode no annotation or setting changes, but the
            // event below still fires.
            if (pdfViewer!.SelectedAnnotation is FreeTextAnnotation selectedFreeText)
            {
                selectedFreeText.FontSize = fontSize;
                SelectedFontSize = fontSize;
            }
            else if (pdfViewer!.AnnotationMode == AnnotationMode.FreeText)
            {
                pdfViewer!.AnnotationSettings.FreeText.FontSize = fontSize;
                SelectedFontSize = fontSize;
            }

            // The button label is built from SelectedFontSize with a "px" suffix, e.g. 14 shows
            // "14px", so it reflects whatever the branches above stored.
            if (pdfViewer!.FreeTextSecondaryAnnotationToolbarViewDesktop?.FreeTextFontSizeButton as ToolbarIconWithDropdownforZoomPercentage is ToolbarIconWithDropdownforZoomPercentage freeTextFontSizeButton)
            { 
                    freeTextFontSizeButton.TextLabel!.Text = SelectedFontSize.ToString() + "px";               
            }
            // Assigned in every case, so the list remembers the tapped size even when neither
            // branch above applied.
            SelectedFontSize = fontSize;

            // Subscribers receive the parsed integer size as a double.
            FontSizeSelected?.Invoke(this,fontSize);

            // Closes the overlay once a size has been chosen.
            pdfViewer!.CloseOverlayToolbar(false);
        }

        /// <summary>
        /// First restores or tints the previously tracked item, then makes the touched item the
        /// tracked one and styles it by pointer action.
        /// </summary>
        private void FontSize_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {   
            // When the touch lands on the same enabled view as before, it first gets a faint gray
            // with alpha 20 out of 255; a branch below may then replace it.
            if(iconView != null && iconView.Equals(e?.ToolbarItem?.View) && iconView!.IsEnabled )
            {                
                iconView!.BackgroundColor = Color.FromRgba(73, 69, 79, 20);
            }
            else if (iconView != null )
            {
                // A different previous item is reset to transparent with square corners.
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new RoundRectangle
                    {
                        CornerRadius = 0
                    };
                }
            }
           
            // The touched view becomes the tracked one for the next event; a null view leaves
            // nothing tracked.
            iconView = e?.ToolbarItem?.View;

            // Down shows the pressed brush, Enter or Over shows the hover color, and Exit clears;
            // other actions keep whatever the reset above left.
            if (iconView != null && e?.PointerActions == ToolbarItemPointerActions.Down && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border border)
                {
                    border.Background = GetPressedColor();
                    border.StrokeShape = GetRoundRectangle();
                 }
            }
            else if (iconView != null && (e?.PointerActions == ToolbarItemPointerActions.Enter || e?.PointerActions == ToolbarItemPointerActions.Over) && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border border)
                { 
                        border.Background = GetHoverColor();
                        border.StrokeShape = GetRoundRectangle();

                }
            }
            else if (iconView != null && (e?.PointerActions == ToolbarItemPointerActions.Exit))
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new RoundRectangle
                    {
                        CornerRadius = 0
                    };
                }
            }
        }



        /// <summary>
        /// Gets the appropriate Shapes.RoundRectangle.
        /// </summary>
        /// <returns>Associated Shapes.RoundRectangle.</returns>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle() 
        {
            // Corner radius 0 gives the pressed and hover states square corners.
            Microsoft.Maui.Controls.Shapes.RoundRectangle roundRectangle = new Microsoft.Maui.Controls.Shapes.RoundRectangle();
                roundRectangle.CornerRadius = 0;

            return roundRectangle;
        }

        /// <summary>
        /// Gets the appropriate brush for the pressed state of the font size list view.
        /// </summary>
        /// <returns>The appropriate brush.</returns>
        private Brush GetPressedColor()
        {
            
            // Wraps the viewer's page size list pressed color in a solid brush.
            return new SolidColorBrush(pdfViewer?.PageSizeListViewPressedColor);
        }

        /// <summary>
        /// Gets the appropriate hover color for the current appearance mode.
        /// </summary>
        /// <returns>The appropriate hover color.</returns>
        private Color GetHoverColor()
        {
            // Falls back to transparent when the viewer reference has been cleared.
            return pdfViewer?.PageSizeListViewHoverColor ?? Colors.Transparent;
        }

        /// <summary>
        /// Releases the toolbars, items and references held by the font size list view.
        /// </summary>
        internal void DisposeItem()
        {
            // Captured into locals because the matching properties are set to null partway through
            // teardown.
            var scrollableToolbar = ScrollableToolbar;
            var fixedToolbar = FixedToolbar;
            var overlayToolbar = OverlayToolbar;

            if (scrollableToolbar != null)
            {
                // Handlers are removed first so no tap or touch reaches them after the viewer
                // reference is cleared at the end.
                scrollableToolbar.Tapped -= Toolbar_Tapped;
                scrollableToolbar.ItemTouchInteraction -= FontSize_Touch;
            }

            if (scrollableToolbar?.Items != null)
            {
                // Each item that still has a view is disposed and its view detached before the
                // collection is emptied.
                for (int i = 0; i < scrollableToolbar.Items.Count; i++)
                {
                    if (scrollableToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View = null;
                    }
                }
            }
            scrollableToolbar?.Items?.Clear();
            scrollableToolbar?.Children.Clear();
            scrollableToolbar?.Clear();
            scrollableToolbar?.Handler?.DisconnectHandler();
            scrollableToolbar?.Dispose();
            // Nulling the property stops later calls such as UpdateSelectedItem and
            // AddItemInToolbar from touching the disposed toolbar.
            ScrollableToolbar = null;
            
            // The fixed and overlay toolbars get the same teardown, and their item views also have
            // their handlers disconnected.
            if (fixedToolbar?.Items != null)
            {
                for (int i = 0; i < fixedToolbar.Items.Count; i++)
                {
                    if (fixedToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }

            fixedToolbar?.Handler?.DisconnectHandler();
            fixedToolbar?.Items?.Clear();
            fixedToolbar?.Clear();

            FixedToolbar = null;
            
            if (overlayToolbar?.Items != null)
            {
                for (int i = 0; i < overlayToolbar.Items.Count; i++)
                {
                    if (overlayToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }

            overlayToolbar?.Handler?.DisconnectHandler();
            overlayToolbar?.Items?.Clear();
            overlayToolbar?.Clear();

            OverlayToolbar = null;

            FixedToolbarView = null;
            iconView = null;

            // Walks backwards so removing an entry does not shift the indices still to be visited.
            for (int i = (Items?.toolbarItems?.Count ?? 0) - 1; i >= 0; i--)
            {
                ToolbarItem ToolbarItem = Items!.toolbarItems[i];

                ToolbarItem.View?.DisconnectHandlers();

                Items?.toolbarItems.Remove(ToolbarItem);
            }

            Items?.toolbarItems.Clear();
            Items = null;
            Name = null;
            // With the viewer cleared, UpdateSelectedItem and Toolbar_Tapped return early from
            // here on.
            pdfViewer = null;
        }

        /// <summary>
        /// Overridden with an empty body, so visibility requests have no effect on this list.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Copies the scrollable items to a list, inserts a new SfToolbarItem sharing the given
        /// view at index i, and replaces the whole collection. Alignment is chosen from counts:
        /// with seven Start items and no Center items, i of 3 becomes Start at position 3 and i of
        /// 7 becomes End, appended.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem,int i)
        {
            if (ScrollableToolbar?.Items == null) return;

            // Convert to list for manipulation
            List<SfToolbarItem> toolbarItems = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            // Calculate alignment positions
            int startItemsCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            int centerItemsCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            // Create new toolbar item
            SfToolbarItem newItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };

            // Insert new item based on index and alignment
            if (i >= 0)
            {
                // Insert accepts only 0 through the list count, so i must stay within that range.
                if (i < startItemsCount)
                {
                    // Insert in Start section
                    newItem.Alignment = ToolbarItemAlignment.Start;
                    toolbarItems.Insert(i, newItem);
                }
                else if (i < centerItemsCount)
                {
                    // Insert in Center section
                    newItem.Alignment = ToolbarItemAlignment.Center;
                    toolbarItems.Insert(i, newItem);
                }
                else
                {
                    // Insert in End section
                    newItem.Alignment = ToolbarItemAlignment.End;
                    toolbarItems.Insert(i, newItem);
                }
            }
            else
            {
                // Add to center when no specific position is provided
                newItem.Alignment = ToolbarItemAlignment.Center;
                // A negative index appends the item with Center alignment.
                toolbarItems.Add(newItem);
            }

            // Update the toolbar items
            ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(toolbarItems);
        }
    }
}
