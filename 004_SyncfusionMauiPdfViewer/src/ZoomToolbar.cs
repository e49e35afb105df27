/*
 * Builds a vertical zoom toolbar with a Fit to Width and a Fit to Page entry and links it to an
 * SfPdfViewer. The constructor fills the items through AddItems and then wires the tap and touch
 * handlers. A tap sets the viewer's ZoomMode and closes the mobile panels. Touch events move a
 * pressed highlight, drawn in the viewer's ZoomModeSelectionColor, from the previously touched
 * view (kept in iconView) to the current one. UpdateSelection recolors every item from the
 * viewer's current ZoomMode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the zoom toolbar for the SfPdfViewer.
    /// </summary>
    internal class ZoomToolbar : Toolbar
    {
        #region Fields

        /// <summary>
        /// Viewer whose ZoomMode and mobile panels the taps change, and whose
        /// ZoomModeSelectionColor supplies every highlight color here.
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// View that last got a highlight; the touch handler clears it before taking the next one.
        /// AddItems first points it at the Fit to Page icon when that icon is a Border.
        /// </summary>
        private View? iconView;

        ToolbarItem? selectedToolbarItem;

        /// <summary>
        /// Wrapper created in each AddItems pass; after the loop it holds the last entry's wrapper.
        /// </summary>
        ToolbarItem? pdfViewerToolbarItem;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomToolbar"/> class.
        /// </summary>
        /// <param name="pdfviewer">PdfViewer object</param>
        internal ZoomToolbar(SfPdfViewer pdfviewer)
            : base()
        {
            this.pdfViewer = pdfviewer;
            Name = "ZoomToolbars";
            
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }
            
            // Key is the item name matched later by the handlers; the tuple holds the icon glyph
            // and the localized label.
            Dictionary<string, (string, string)> ToolbarIconsItems = new();
            
            var fitToWidth = SfPdfViewerResources.GetLocalizedString("FitToWidth");
            var fitToPage = SfPdfViewerResources.GetLocalizedString("FitToPage");

            // Both entries are added only when both localized strings resolve; if either is null
            // the toolbar gets no items.
            if (fitToWidth != null && fitToPage != null)
            {
                ToolbarIconsItems.Add("FitToWidth", (ToolbarMaterialFontName.FitToWidth, fitToWidth));
                ToolbarIconsItems.Add("FitToPage", (ToolbarMaterialFontName.FitToPage, fitToPage));
            }

            AddItems(ToolbarIconsItems);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = Colors.Transparent;
                // Handlers are attached only after the items exist, and only when the scrollable
                // toolbar is present.
                ScrollableToolbar.Tapped += ScrollableToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += ScrollableToolbar_Touch;
            }
        }

        #endregion

        #region Internal Methods  

        /// <summary>
        /// Clears the previous highlight first, then shows a highlight on the new view only for a
        /// Pressed action while a viewer is set. Any other action clears the new view too, so the
        /// highlight lasts only while the item is held down.
        /// </summary>
        private void ScrollableToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (iconView != null)
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new RoundRectangle() { CornerRadius = 0 };
                }
            }

            // With no event args or no item this becomes null, so the next touch has nothing to
            // reset.
            iconView = e?.ToolbarItem?.View;
            
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null)
            {
                if (iconView is Border border)
                {
                    border.Background = GetPressedColor();
                    border.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null)
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new RoundRectangle() { CornerRadius = 0 };
                }
            }
        }
        /// <summary>
        /// Updates the selection of all toolbar items.
        /// </summary>
        internal void UpdateSelection()
        {
            if (pdfViewer == null || ScrollableToolbar?.Items == null) return;
            foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                if (item.View == null)
                {
                    continue;
                }

                bool isSelected = false;
                
                // At most one item matches. Example: with ZoomMode FitToPage, the Fit to Page view
                // gets the selection color and Fit to Width turns transparent. Any other zoom mode
                // leaves both transparent.
                if (item.Name == "FitToWidth" && pdfViewer.ZoomMode == ZoomMode.FitToWidth)
                    isSelected = true;
                else if (item.Name == "FitToPage" && pdfViewer.ZoomMode == ZoomMode.FitToPage)
                    isSelected = true;

                item.View.Background = isSelected 
                    ? pdfViewer.ZoomModeSelectionColor 
                    : Colors.Transparent;
            }
        }

        private void ApplySelectionColor(View icon)
        {
            icon.Background = pdfViewer?.ZoomModeSelectionColor;
        }

        private void ApplyUnselectionStyle(View icon)
        {
            icon.Background = Colors.Transparent;
        }

        /// <summary>
        /// Only ToolbarButtonIcon views have labels to recolor; other views are left as they are.
        /// </summary>
        private void SetIconTextColor(View icon, Color color)
        {
            if (icon is ToolbarButtonIcon toolbarButtonIcon)
            {
                if (toolbarButtonIcon.IconLabel != null)
                    toolbarButtonIcon.IconLabel.TextColor = color;
                if (toolbarButtonIcon.IconNameLabel != null)
                    toolbarButtonIcon.IconNameLabel.TextColor = color;
            }
        }

        /// <summary>
        /// Each entry becomes an SfToolbarItem in the scrollable toolbar and a ToolbarItem wrapper
        /// in the base Items collection. The dictionary key serves as the item Name that the tap
        /// handler and UpdateSelection compare against.
        /// </summary>
        internal void AddItems(Dictionary<string, (string, string)> ToolbarIconsItems)
        {
            var isRTL = pdfViewer != null && pdfViewer.FlowDirection == FlowDirection.RightToLeft;
            
            foreach (var item in ToolbarIconsItems)
            {
                var icon = new ToolbarButtonIcon
                    (item.Value.Item1, item.Value.Item2, true, ToolbarConstants.ListViewWidthMobile, ToolbarConstants.ToolBarButtonIconLabelWidthRequest);
                
                // In right-to-left layout the glyph gets 16 units and the label 12 units of right
                // padding, so the text keeps clear of the right edge.
                if (pdfViewer != null && isRTL)
                {
                    if (icon.IconLabel != null)
                        icon.IconLabel.Padding = new Thickness(0, 0, 16, 0);
                    if (icon.IconNameLabel != null)
                        icon.IconNameLabel.Padding = new Thickness(0, 0, 12, 0);
                }
                
                var scrollable = ScrollableToolbar;
                // Without a scrollable toolbar or its item list the entry is skipped entirely,
                // including its wrapper in the base Items.
                if (scrollable == null) continue;
                var items = scrollable.Items;
                if (items == null) continue;
                var toolbarItem = new SfToolbarItem() { View = icon, Alignment = ToolbarItemAlignment.Start, Name = item.Key };
                items.Add(toolbarItem);
                // Builds ids such as "ZoomToolbarsFitToWidth" from the toolbar Name and the key,
                // and uses them as both the automation id and the screen-reader description.
                var customAutomationId = Name + item.Key;
                icon.AutomationId = customAutomationId;
                SemanticProperties.SetDescription(icon, customAutomationId);
                pdfViewerToolbarItem = new ToolbarItem(icon, item.Key);
                
                // Fit to Page starts as the selected entry and as the view the first touch will
                // reset.
                if (item.Key == "FitToPage")
                {
                    selectedToolbarItem = pdfViewerToolbarItem;
                    iconView = pdfViewerToolbarItem.View is Border ? pdfViewerToolbarItem.View as Border : null;
                }
                
                Items?.AddExistingItem(pdfViewerToolbarItem);
            }
        }


        /// <summary>
        /// Both named branches run the same steps: close the more-options, page-settings and
        /// zoom-mode panels, hide the outline, set ZoomMode, hide the top toolbar's zoom view and
        /// highlight the tapped Border. Any other name only updates accessibility.
        /// </summary>
        private void ScrollableToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var name = e.NewToolbarItem?.Name;
            if (name == null || pdfViewer == null) { return; }
            
            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(name, "");
            }

            if (name.Equals("FitToPage"))
            {
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.PageSettingsLayoutViewMobile != null)
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null)
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                // Open panels are closed before ZoomMode changes, so the new fit is applied with
                // the overlays already hidden.
                pdfViewer.IsOutlineViewVisible = false;
                pdfViewer.ZoomMode = ZoomMode.FitToPage;
                if (pdfViewer.TopToolbarMobile != null && pdfViewer.TopToolbarMobile.ZoomView?.View != null)
                {
                    pdfViewer.TopToolbarMobile.ZoomView.View.IsVisible = false;
                }
                
                if (e != null && e.NewToolbarItem != null && e.NewToolbarItem.View != null)
                {
                    if (e.NewToolbarItem.View is Border border)
                    {
                        border.Background = GetPressedColor();
                        border.StrokeShape = GetRoundRectangle();
                    }
                }
            }
            
            if (name.Equals("FitToWidth"))
            {
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.PageSettingsLayoutViewMobile != null)
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null)
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                pdfViewer.IsOutlineViewVisible = false;
                pdfViewer.ZoomMode = ZoomMode.FitToWidth;
                if (pdfViewer.TopToolbarMobile != null && pdfViewer.TopToolbarMobile.ZoomView?.View != null)
                {
                    pdfViewer.TopToolbarMobile.ZoomView.View.IsVisible = false;
                }
                
                if (e != null && e.NewToolbarItem != null && e.NewToolbarItem.View != null)
                {
                    if (e.NewToolbarItem.View is Border border)
                    {
                        border.Background = GetPressedColor();
                        border.StrokeShape = GetRoundRectangle();
                    }
                }
            }
        }



        /// <summary>
        /// Changes the visibility of the toolbar.
        /// </summary>
        /// <param name="isVisible">Specifies whether the toolbar is visible or not.</param>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Rebuilds the whole item list with the new item placed at index i. Example with two Start
        /// items and one Center item: i = 1 inserts a Start item, i = 2 a Center item, and i = 3 an
        /// End item at the tail. An index larger than the current count makes List.Insert throw.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items == null) return;
            var currentItems = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            // The new item's alignment comes from where index i falls: before startCount it is
            // Start, below startCount plus centerCount Center, otherwise End; a negative index
            // appends it as Center.
            int startCount = currentItems.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            int centerCount = currentItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            // Only the view and the name carry over from the given item; the alignment is assigned
            // below.
            var newItem = new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name };
            if (i >= 0)
            {
                if (i < startCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Start;
                    currentItems.Insert(i, newItem);
                }
                else if (i < startCount + centerCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Center;
                    currentItems.Insert(i, newItem);
                }
                else
                {
                    newItem.Alignment = ToolbarItemAlignment.End;
                    currentItems.Insert(i, newItem);
                }
            }
            else
            {
                newItem.Alignment = ToolbarItemAlignment.Center;
                currentItems.Add(newItem);
            }
            // The list is replaced with a new collection instead of being changed in place, so the
            // toolbar receives a complete new Items set.
            ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(currentItems);
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Gets the round rectangle shape for toolbar items.
        /// </summary>
        /// <returns>A round rectangle shape</returns>
        private RoundRectangle GetRoundRectangle()
        {
            return new RoundRectangle() { CornerRadius = 0 };
        }

        /// <summary>
        /// Gets the pressed color for toolbar items.
        /// </summary>
        /// <returns>The color to apply when an item is pressed.</returns>
        private Brush GetPressedColor()
        {
            // The brush is built on each call from the viewer's current ZoomModeSelectionColor, so
            // a color changed at runtime shows on the next press or tap.
            return new SolidColorBrush(pdfViewer?.ZoomModeSelectionColor);
        }
        #endregion
    }
}
