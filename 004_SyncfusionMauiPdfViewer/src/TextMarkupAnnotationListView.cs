/*
 * Builds a vertical drop-down list of four text-markup kinds (highlight, underline, strikeout,
 * squiggly) for the desktop PDF viewer. The constructor feeds a name-to-(glyph, label) map into
 * AddItems, which puts each entry into the inner ScrollableToolbar and registers a matching
 * ToolbarItem in Items. A tap on an entry creates the matching desktop annotation toolbar on the
 * viewer if it does not exist yet, switches the viewer's AnnotationMode, shows that toolbar and a
 * toast, then hides the list. Pointer events restyle the touched item and remember it in iconView,
 * so the next event can reset its background. DisposeItem unhooks both handlers and tears down
 * every inner toolbar, so the instance cannot be used afterwards.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Toolbar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
namespace Syncfusion.Maui.PdfViewer
{
    internal class TextMarkupAnnotationListView : Toolbar
    {
        #region Field
        /// <summary>
        /// Owning viewer, which supplies colors and the toolbars to open. DisposeItem sets it to
        /// null, and then the tap and touch handlers return at once.
        /// </summary>
        SfPdfViewer? pdfViewer;
        /// <summary>
        /// View hit by the previous pointer event; the next event resets its background before
        /// tracking the new view.
        /// </summary>
        View? iconView;
        /// <summary>
        /// Each label is the localized text, or the English literal when the lookup returns null.
        /// Field initializers run before the constructor body, so AddItems already sees these
        /// values.
        /// </summary>
        string? highlightText = SfPdfViewerResources.GetLocalizedString("Highlight") ?? "Highlight";
        string? underlineText = SfPdfViewerResources.GetLocalizedString("Underline") ?? "Underline";
        string? strikeoutText = SfPdfViewerResources.GetLocalizedString("Strikeout") ?? "Strikeout";
        string? squigglyText = SfPdfViewerResources.GetLocalizedString("Squiggly") ?? "Squiggly";
        #endregion

        #region Constructor
        /// <summary>
        /// Orientation is set before items are added, and the event handlers are attached only
        /// after all four items exist.
        /// </summary>
        public TextMarkupAnnotationListView(SfPdfViewer pdfviewer)
        {
            this.pdfViewer = pdfviewer;
            this.Name = "TextMarkupAnnotationDropDown";
            this.Items = new ToolbarItemCollection(this);
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }
            // The key becomes the item Name matched by the switch in Toolbar_Tapped and the
            // automation-id suffix. The value is (icon font glyph, display label).
            Dictionary<string, (string, string)> addItemsItems = new Dictionary<string, (string, string)>();
            addItemsItems.Add("Highlight", (ToolbarMaterialFontName.Highlight, highlightText));
            addItemsItems.Add("Underline", (ToolbarMaterialFontName.Underline, underlineText));
            addItemsItems.Add("Strikeout", (ToolbarMaterialFontName.StrikeThrough, strikeoutText));
            addItemsItems.Add("Squiggly", (ToolbarMaterialFontName.Squiggly, squigglyText));
            AddItems(addItemsItems);
            // If the base toolbar created no ScrollableToolbar, no tap or touch handler is
            // attached and the list does not react.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = Colors.Transparent;
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += TextMarkupAnnotation_Touch;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Mirrors this list's visibility onto the desktop TextMarkupButton: it gets the viewer's
        /// pressed color while the list is visible and turns transparent once it is hidden. Only
        /// changes to "IsVisible" are acted on.
        /// </summary>
        void TextMarkupAnnotationToolbarView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                if (pdfViewer != null && pdfViewer.AnnotationsToolbarViewDesktop != null && pdfViewer.AnnotationsToolbarViewDesktop.TextMarkupButton != null)
                {
                    if (this.IsVisible)
                    {
                        pdfViewer.AnnotationsToolbarViewDesktop.TextMarkupButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                    }
                    else
                    {
                        pdfViewer.AnnotationsToolbarViewDesktop.TextMarkupButton.Background = Colors.Transparent;
                    }
                }
            }
        }
        #endregion
        #region Method
        /// <summary>
        /// Builds a ToolbarButtonIcon per entry, colors its glyph and name labels with the viewer's
        /// list text color, and adds it twice: wrapped in a Start-aligned SfToolbarItem on
        /// ScrollableToolbar, and wrapped in a ToolbarItem in Items. Both wrappers share the same
        /// view instance. Nothing is added while pdfViewer is null.
        /// </summary>
        internal void AddItems(Dictionary<string, (string, string)> ToolbarIconsItems)
        {
            foreach (KeyValuePair<string, (string, string)> item in ToolbarIconsItems)
            {
                if (pdfViewer != null)
                {
                    ToolbarButtonIcon icon;
                    string material = item.Value.Item1;
                    icon = new ToolbarButtonIcon(material, item.Value.Item2, true, ToolbarConstants.ListViewWidthDesktop, ToolbarConstants.TextMarkupAnnotationListViewLabelItemsWidthRequest);

                    if (icon != null && icon.IconLabel != null && icon.IconNameLabel != null)
                    {
                        icon.IconLabel.TextColor = pdfViewer.TextMarkupAnnotationListViewTextColor;
                        icon.IconNameLabel.TextColor = pdfViewer.TextMarkupAnnotationListViewTextColor;
                        // For the key "Highlight" this yields
                        // "TextMarkupAnnotationDropDownHighlight", used as both the automation id
                        // and the screen-reader description.
                        string semanticProperties = Name + item.Key;
                        icon.AutomationId = semanticProperties;
                        SemanticProperties.SetDescription(icon, semanticProperties);
                        SfToolbar? sftoolBar = ScrollableToolbar;
                        // These continue statements skip the Items registration as well, so an
                        // entry lands in both collections or in neither.
                        if (sftoolBar == null) continue;
                        IList<BaseToolbarItem>? toolbarItems = sftoolBar.Items;
                        if (toolbarItems == null) continue;
                        SfToolbarItem item1 = new SfToolbarItem()
                        {
                            View = icon,
                        };
                        item1.Alignment = ToolbarItemAlignment.Start;
                        // Toolbar_Tapped switches on this name, so each key must equal one of its
                        // case labels exactly.
                        item1.Name = item.Key;
                        toolbarItems.Add(item1);
                        ToolbarItem toolbarItem = new ToolbarItem(icon, item.Key);
                        Items?.AddExistingItem(toolbarItem);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the hover or pressed tint that the touch handler leaves on item views, for every
        /// SfToolbarItem in the list.
        /// </summary>
        internal void DisappearHighlight()
        {
            if (ScrollableToolbar?.Items != null)
            {
                foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
                {
                    if (item.View != null)
                    {
                        item.View.Background = Colors.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// Each case creates its desktop toolbar only when the viewer's property is still null. It
        /// adds the toolbar to the viewer's Toolbars only at that point, so repeated taps reuse it
        /// and add no duplicates. It then sets the annotation mode, renders the toolbar and shows a
        /// centered hint toast.
        /// </summary>
        void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            if (e?.NewToolbarItem == null || pdfViewer == null) return;
            string itemName = e.NewToolbarItem.Name;
            switch (itemName)
            {
                case "Highlight":
                    if (pdfViewer.HighlightAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.HighlightAnnotationToolbarViewDesktop = new(pdfViewer);
                        var toolbars = pdfViewer.Toolbars;
                        if (toolbars != null)
                            toolbars.Add(pdfViewer.HighlightAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Highlight;
                    pdfViewer.RenderToolbarView(pdfViewer.HighlightAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddHighlightToastMessage") ?? "Drag over a text to highlight it", LayoutOptions.Center);
                    break;

                case "Underline":
                    if (pdfViewer.UnderlineAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.UnderlineAnnotationToolbarViewDesktop = new(pdfViewer);
                        var toolbars = pdfViewer.Toolbars;
                        if (toolbars != null)
                            toolbars.Add(pdfViewer.UnderlineAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Underline;
                    pdfViewer.RenderToolbarView(pdfViewer.UnderlineAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddUnderlineToastMessage") ?? "Drag over a text to underline it", LayoutOptions.Center);
                    break;

                case "Strikeout":
                    if (pdfViewer.StrikeOutAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.StrikeOutAnnotationToolbarViewDesktop = new(pdfViewer);
                        var toolbars = pdfViewer.Toolbars;
                        if (toolbars != null)
                            toolbars.Add(pdfViewer.StrikeOutAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.StrikeOut;
                    pdfViewer.RenderToolbarView(pdfViewer.StrikeOutAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStrikeoutToastMessage") ?? "Drag over a text to strike it through", LayoutOptions.Center);
                    break;

                case "Squiggly":
                    if (pdfViewer.SquigglyAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.SquigglyAnnotationToolbarViewDesktop = new(pdfViewer);
                        var toolbars = pdfViewer.Toolbars;
                        if (toolbars != null)
                            toolbars.Add(pdfViewer.SquigglyAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Squiggly;
                    pdfViewer.RenderToolbarView(pdfViewer.SquigglyAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddSquigglyToastMessage") ?? "Drag over a text to add a squiggly underline", LayoutOptions.Center);
                    break;
            }

            // This runs after any tap, including a name that matches no case, so the drop-down
            // always closes.
            if (pdfViewer.TextMarkupListViewLayout != null) pdfViewer.TextMarkupListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// First settles the previously tracked view. It gets a faint translucent tint if this
        /// event targets that same view and it is enabled, and becomes transparent otherwise. Then
        /// it tracks the new view and styles it by pointer action: Pressed uses the pressed brush,
        /// Entered or Hover uses the hover color, Leave clears it. Only Border views are restyled.
        /// </summary>
        private void TextMarkupAnnotation_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (pdfViewer == null) return;
            if (iconView != null && iconView.Equals(e?.ToolbarItem?.View) && iconView.IsEnabled)
            {
                iconView.Background = Color.FromRgba(73, 69, 79, 20);
            }
            else if (iconView != null)
            {
                iconView.Background = Colors.Transparent;
            }

            // A null event or an item without a view clears tracking, so the next event has
            // nothing to reset.
            iconView = e == null || e.ToolbarItem?.View == null
                ? null
                : e.ToolbarItem?.View;

            // Disabled views get no pressed or hover color, but a Leave still clears them below,
            // because that branch does not check IsEnabled.
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border icon)
                {
                    icon.Background = GetPressedColor();
                    icon.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && (e != null && e.PointerActions == ToolbarItemPointerActions.Entered || (e != null && e.PointerActions == ToolbarItemPointerActions.Hover)) && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border icon)
                {
                    icon.Background = GetHoverColor();
                    icon.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && (e != null ? e.PointerActions == ToolbarItemPointerActions.Leave : false))
            {
                if (iconView is Border icon)
                {
                    icon.Background = Colors.Transparent;
                    icon.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
                    {
                        CornerRadius = 0
                    };
                }
            }
        }

        /// <summary>
        /// Square corners, with a new shape instance on each call so no two items share one.
        /// </summary>
        Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = 0,
            };
        }

        private Brush GetPressedColor()
        {
            // Wraps the viewer's pressed color in a new brush on each call.
            return new SolidColorBrush(pdfViewer?.TextMarkupAnnotationListViewPressedColor);
        }

        private Color GetHoverColor()
        {
            // Falls back to transparent when there is no viewer.
            return pdfViewer?.TextMarkupAnnotationListViewHoverColor ?? Colors.Transparent;
        }

        /// <summary>
        /// Unhooks the tap and touch handlers first, so no event reaches this object during
        /// teardown. Then, for the scrollable, fixed and overlay toolbars, it disposes each
        /// SfToolbarItem that still has a view and detaches that view. It then clears the toolbar
        /// and drops its reference. The scrollable toolbar also has its platform handler
        /// disconnected and is disposed.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= TextMarkupAnnotation_Touch;
            }
            if (ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    SfToolbarItem? item = ScrollableToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View = null;
                    }
                }
            }
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;
            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    SfToolbarItem? item = FixedToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View = null;
                    }
                }
            }
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;
            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    SfToolbarItem? item = OverlayToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View = null;
                    }
                }
            }
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar = null;
            FixedToolbarView = null;
            iconView = null;
            for (int i = 0; i < Items?.toolbarItems?.Count; i++)
            {
                ToolbarItem toolbarItem = Items.toolbarItems[i];
                Items?.toolbarItems.Remove(toolbarItem);
            }
            Items?.toolbarItems.Clear();
            // With Items null, later Items?. calls such as the one in AddItems do nothing.
            Items = null;
            Name = null;
            // Dropping the viewer makes any handler still running return early.
            pdfViewer = null;
        }

        /// <summary>
        /// Left empty, so visibility requests from the base class do not change this list.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Re-inserts an item at index i and picks its alignment from the current Start and Middle
        /// counts. With the four Start items from the constructor, startCount is 4 and middleCount
        /// is 0: i = 2 inserts a Start item at 2, i = 4 inserts an End item at 4, and i = -1
        /// appends a Middle item. An i above the item count makes List.Insert throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items == null)
                return;

            // A working copy is taken so insertion can happen by index before the toolbar
            // collection is replaced.
            var items = ScrollableToolbar.Items
                .OfType<SfToolbarItem>()
                .ToList();

            int startCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            int middleCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Middle);

            SfToolbarItem newItem = new SfToolbarItem()
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name
            };

            if (i >= 0)
            {
                if (i < startCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Start;
                    items.Insert(i, newItem);
                }
                else if (i < middleCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Middle;
                    items.Insert(i, newItem);
                }
                else
                {
                    newItem.Alignment = ToolbarItemAlignment.End;
                    items.Insert(i, newItem);
                }
            }
            else
            {
                newItem.Alignment = ToolbarItemAlignment.Middle;
                items.Add(newItem);
            }

            // Assigning a new collection replaces the old one entirely, so only SfToolbarItem
            // entries (the ones OfType kept) remain.
            ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(items);
        }
        #endregion
    }
}
