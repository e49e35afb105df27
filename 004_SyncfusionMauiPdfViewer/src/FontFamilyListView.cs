/*
 * Builds a vertical drop-down of four font families for the PDF viewer, each a 40-pixel Border
 * holding a Label, and reports the tapped family through FontFamilySelected. The constructor fills
 * the scrollable toolbar through AddItems, subscribes to tap and touch events, then highlights
 * SelectedFontFamily. Item names are the display name with a "FontFamily" prefix, which
 * UpdateSelectedItem and Toolbar_Tapped turn back into display names. The iconView field is
 * shared: selection code points it at the highlighted item, while touch handling repoints it at
 * the last touched item. DisposeItem unhooks events and tears down every toolbar, leaving no
 * viewer reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    internal class FontFamilyListView : Toolbar
    {
        /// <summary>
        /// Supplies every colour used here; DisposeItem sets it to null, after which
        /// UpdateSelectedItem returns at once and colour getters fall back.
        /// </summary>
        private SfPdfViewer? pdfViewer;
        /// <summary>
        /// The Border currently treated as highlighted or touched; OnItemTouch restyles the
        /// previous one before moving this to the new item.
        /// </summary>
        private View iconView;
        /// <summary>
        /// Rewritten on each AddItems iteration, so after construction it holds only the last
        /// family's wrapper.
        /// </summary>
        private ToolbarItem pdfViewerToolbarItem;

        internal event EventHandler<string> FontFamilySelected;

        /// <summary>
        /// Display name, not item name: "Times New Roman", not "FontFamilyTimes New Roman".
        /// </summary>
        internal string SelectedFontFamily { get; set; } = "Helvetica";

        public FontFamilyListView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "FontFamilyDropDown";
            Items = new ToolbarItemCollection(this);

            if (ScrollableToolbar != null)
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;

            // Keys become item names and automation-id suffixes; values are the label text and the
            // strings matched against SelectedFontFamily.
            var fontFamilies = new Dictionary<string, string>
            {
                { "FontFamilyHelvetica", "Helvetica" },
                { "FontFamilyCourier", "Courier" },
                { "FontFamilyTimes New Roman", "Times New Roman" },
                { "FontFamilySymbol", "Symbol" },
            };

            SelectedFontFamily = "Helvetica";

            AddItems(fontFamilies);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                // The list takes its background from the viewer's page-size list colours, as the
                // pressed and hover colours below do.
                ScrollableToolbar.Background = pdfViewer.PageSizeListViewBackgroundColor;     
                // Subscribed after AddItems, so building the items raises no tap or touch handling
                // here.
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += OnItemTouch;
            }

            // Run last, once items exist, so the default Helvetica entry gets the pressed colour
            // and becomes iconView.
            UpdateSelectedItem();
        }

        internal void UpdateSelectedItem()
        {
            if (pdfViewer == null || ScrollableToolbar?.Items == null) return;

            string selectedFamily = SelectedFontFamily ?? "Helvetica";

            foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                if (item.View == null)
                    continue;

                // 🔹 Convert SfToolbarItem.Name (like "FontFamilySymbol") → "Symbol"
                string normalized = item.Name.Replace("FontFamily", "");
                bool isSelected = normalized == selectedFamily;

                if (isSelected)
                    iconView = item.View;

                // Every item with a view is repainted on each call, so an earlier highlight is
                // cleared as the new one is set.
                item.View.Background = isSelected
                    ? pdfViewer.PageSizeListViewPressedColor
                    : Colors.Transparent;
            }
        }

        private void ApplySelectionColor(View icon)
        {
            icon.Background = pdfViewer?.PageSizeListViewPressedColor;
        }

        private void ApplyUnselectionStyle(View icon)
        {
            icon.Background = Colors.Transparent;
        }

        private void SetIconTextColor(View icon, Color color)
        {
            // Handles a Border wrapping a Label, the shape AddItems builds, or a
            // ToolbarButtonIcon, whose two labels are each recoloured when present.
            if (icon is Border border && border.Content is Label label)
                label.TextColor = color;
            else if (icon is ToolbarButtonIcon tbIcon)
            {
                if (tbIcon.IconLabel != null)
                    tbIcon.IconLabel.TextColor = color;
                if (tbIcon.IconNameLabel != null)
                    tbIcon.IconNameLabel.TextColor = color;
            }
        }

        internal void AddItems(Dictionary<string, string> families)
        {
            foreach (KeyValuePair<string, string> family in families)
            {
                var border = new Border
                {
                    Padding = new Thickness(0),
                    Stroke = Colors.Transparent,
                    HeightRequest = 40,
                };

                // The fixed 180 width and 15-pixel left margin left-align every family name in one
                // column.
                var label = new Label
                {
                    Text = family.Value,
                    FontAutoScalingEnabled = false,
                    Margin = new Thickness(15, 0, 0, 0),
                    FontSize = 16,
                    FontFamily = "MauiMaterialAssets",
                    TextColor = pdfViewer?.PageSizeListViewTextColor ?? Colors.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HeightRequest = 40,
                    WidthRequest = 180
                };
                border.Content = label;

                // Automation id is the toolbar name plus key, e.g. "FontFamilyDropDown" +
                // "FontFamilyCourier"; it doubles as the screen-reader description.
                string automationId = this.Name + family.Key;
                border.AutomationId = automationId;
                SemanticProperties.SetDescription(border,automationId);

                
                // The same Border is placed in the scrollable toolbar and, below, wrapped in a
                // ToolbarItem for the base Items collection, so both hold one view.
                ScrollableToolbar?.Items?.Add(new SfToolbarItem
                {
                    View = border,
                    Alignment = ToolbarItemAlignment.Start,
                    Name = family.Key,
                });

                // The ToolbarItem name matches the SfToolbarItem name so later lookups by name
                // agree.
                pdfViewerToolbarItem = new ToolbarItem(border, family.Key);

                // 🔹 Highlight if it matches current font family
                if (ShouldMarkAsSelected(family.Value))
                {
                    // Sets the initial highlight during construction, unlike UpdateSelectedItem
                    // this test ignores case.
                    iconView = border;
                    border.Background = GetPressedColor() ?? Colors.Gray;
                }
                Items?.AddExistingItem(pdfViewerToolbarItem);
            }
        }
        private bool ShouldMarkAsSelected(string displayName)
        {
            return string.Equals(displayName, SelectedFontFamily, StringComparison.OrdinalIgnoreCase);
        }
        internal void DisappearHighlight()
        {
            // Paints every item transparent and forgets iconView, so the next touch has no
            // previous item to restyle.
            if (ScrollableToolbar?.Items != null)
            {
                foreach (var item in ScrollableToolbar.Items.OfType<SfToolbarItem>())
                    item.View?.SetValue(VisualElement.BackgroundProperty, new SolidColorBrush(Colors.Transparent));
            }
            iconView = null;
        }

        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs? e)
        {
            if (e?.NewToolbarItem == null || pdfViewer == null)
                return;

            // Unknown names fall back to "Helvetica", so SelectedFontFamily always holds one of
            // the four display names.
            string normalized = e.NewToolbarItem.Name switch
            {
                "FontFamilyHelvetica" => "Helvetica",
                "FontFamilyCourier" => "Courier",
                "FontFamilyTimes New Roman" => "Times New Roman",
                "FontFamilySymbol" => "Symbol",
                _ => "Helvetica"
            };

            // 🔹 Update your local property
            SelectedFontFamily = normalized;

            // 🔹 Notify listeners that selection changed
            FontFamilySelected?.Invoke(this, SelectedFontFamily);
        }

        private void OnItemTouch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // Restyles the previous item first: if it is the one touched again and enabled it gets
            // a light translucent tint, otherwise it returns to transparent with square corners.
            if (iconView?.Equals(e?.ToolbarItem?.View) == true && iconView.IsEnabled)
                iconView.Background = Color.FromRgba(73, 69, 79, 20);
            else if (iconView != null)
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                    {
                        CornerRadius = 0,
                    };
                }
            }
            // The touched item becomes iconView whatever the pointer action, so Pressed, hover and
            // Exited styling below all apply to it.
            iconView = e?.ToolbarItem?.View;

            // Pressed wins over hover; only enabled items with a live viewer are restyled.
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null && iconView.IsEnabled) 
            {
                if (iconView is Border border)
                {
                    border.Background = GetPressedColor();
                    border.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && ((e != null && e.PointerActions == ToolbarItemPointerActions.Entered) || (e != null && e.PointerActions == ToolbarItemPointerActions.PointerMoved)) && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border border)
                {
                    border.Background = GetHoverColor();
                    border.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && (e != null ? e.PointerActions == ToolbarItemPointerActions.Exited : false))
            {
                if (iconView is Border border)
                {
                    border.Background = Colors.Transparent;
                    border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                    {
                        CornerRadius = 0,
                    };
                }
            }
        }
        /// <summary>
        /// A new shape each call, so no two borders share one StrokeShape instance.
        /// </summary>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = 0,
            };
        }

        private Brush GetPressedColor() => new SolidColorBrush(pdfViewer?.PageSizeListViewPressedColor);

        /// <summary>
        /// Falls back to transparent when the viewer is gone, so hover then shows no change.
        /// </summary>
        private Color GetHoverColor() => pdfViewer?.PageSizeListViewHoverColor ?? Colors.Transparent;

        /// <summary>
        /// Tears down in order: unsubscribe first so no tap or touch handler runs while views are
        /// removed, then clear each toolbar's item views and null the toolbar.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= OnItemTouch;
            }
            if (ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                        item.View = null;

                }
            }
            ScrollableToolbar?.Items?.Clear();

            // Items, children and content are cleared before the handler is disconnected and the
            // toolbar disposed.
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();

            ScrollableToolbar?.Handler?.DisconnectHandler();
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;

            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.View.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }


            FixedToolbar?.Handler?.DisconnectHandler();
            FixedToolbar?.Items?.Clear();

            FixedToolbar?.Clear();
            FixedToolbar = null;



            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.View.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }

            OverlayToolbar?.Handler?.DisconnectHandler();
            OverlayToolbar?.Items?.Clear();

            OverlayToolbar?.Clear();
            OverlayToolbar = null;

            FixedToolbarView = null;
            iconView = null;

            // Walks backwards so each Remove leaves the indices still to visit unchanged; each
            // view's handlers are disconnected before it is dropped.
            for (int i = (Items?.toolbarItems?.Count ?? 0) - 1; i >= 0; i--)
            {
                var toolbarItem = Items.toolbarItems[i];
                var viwe = toolbarItem.View;
                viwe?.DisconnectHandlers();
                Items?.toolbarItems.Remove(toolbarItem);  
            }
            Items?.toolbarItems.Clear();
            // With Items, Name and pdfViewer null, later calls into this instance return early or
            // find nothing to style.
            Items = null;
            Name = null;
            pdfViewer = null;
        }

        /// <summary>
        /// Visibility requests from the base class leave this list unchanged.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Inserts at position i and picks the alignment from the zone i falls in: with 4 Start and
        /// 0 Center items, i = 2 gives Start at index 2 and i = 4 gives End appended at 4.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items == null)
                return;

            var items = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            int startCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            int centerCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var newItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };

            // A negative index means append, with Center alignment.
            if (i >= 0)
            {
                if (i < startCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Start;
                    items.Insert(i, newItem);
                }
                else if (i < startCount + centerCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Center;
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
                newItem.Alignment = ToolbarItemAlignment.Center; // default
                items.Add(newItem);
            }

            // The toolbar gets a new collection built from the reordered list rather than an
            // in-place insert.
            ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(items);
        }



    }
}
