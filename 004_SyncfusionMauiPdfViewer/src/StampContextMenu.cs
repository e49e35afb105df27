/*
 * Builds a vertical dropdown menu of stamp options on top of a Toolbar base, for a PDF viewer.
 * Each entry becomes a view that is registered both in ScrollableToolbar, named by its key, and in
 * Items. Taps open or toggle the viewer's standard and custom stamp lists or its custom stamp
 * dialog, adding each to the viewer's children on first use and only toggling visibility
 * afterward. Touch events restyle Border item views for press, hover and exit, tracking the last
 * touched view. DisposeItem unhooks the handlers, empties and drops every toolbar, and clears the
 * viewer reference, after which the menu cannot be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    internal class StampContextMenu : Toolbar
    {
        /// <summary>
        /// Owning viewer; it supplies flow direction, colors, the stamp lists and the dialog.
        /// AddItems adds nothing while it is null, and DisposeItem sets it to null.
        /// </summary>
        SfPdfViewer? pdfViewer;
        /// <summary>
        /// View of the most recently touched item, so StampList_Touch can reset its look before
        /// styling the newly touched one.
        /// </summary>
        View? iconView;

        /// <summary>
        /// Holds the Custom Stamps item view, which AddItems creates disabled.
        /// </summary>
        internal View? CustomStampIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Each label falls back to the English text when the localized lookup returns null.
        /// </summary>
        string standardStampText = SfPdfViewerResources.GetLocalizedString("StandardStamps") ?? "Standard Stamps";
        string customStampText = SfPdfViewerResources.GetLocalizedString("CustomStamps") ?? "Custom Stamps";
        string createStampsText = SfPdfViewerResources.GetLocalizedString("CreateStamps") ?? "Create Stamps";

        public StampContextMenu(SfPdfViewer pdfviewer)
        {
            Name = "StampDropDown";
            // The viewer must be stored before AddItems runs, because AddItems skips every entry
            // while pdfViewer is null.
            pdfViewer = pdfviewer;
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Background = Colors.Transparent;
                ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }
            // Each key maps to an (icon glyph, label) pair; the values of the Separator entry are
            // never shown, because AddItems builds a separator view for that key instead.
            Dictionary<string, (string, string)> Items = new Dictionary<string, (string, string)>();
            Items.Add("StandardStamps", (ToolbarMaterialFontName.RightArrow, standardStampText));
            Items.Add("CustomStamps", (ToolbarMaterialFontName.RightArrow, customStampText));
            Items.Add("Separator", ("StampSeparator", "Separator"));
            Items.Add("CreateStamps", (ToolbarMaterialFontName.Plus, createStampsText));
            AddItems(Items);
        }

        /// <summary>
        /// Unsubscribes the tap and touch handlers first, so neither runs during teardown, then
        /// disposes the item views of the scrollable, fixed and overlay toolbars, disconnects their
        /// handlers and clears them. Afterwards ScrollableToolbar and Items are null, so a later
        /// AddItems call would add and subscribe nothing.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= StampList_Touch;
            }

            if (ScrollableToolbar?.Items != null)
            {
                foreach (var item in ScrollableToolbar.Items)
                {
                    if (item is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }

            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;


            // Dispose Fixed Toolbar
            if (FixedToolbar?.Items != null)
            {
                foreach (var item in FixedToolbar.Items)
                {
                    if (item is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }
            FixedToolbar?.Handler?.DisconnectHandler();
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;

            // Dispose Overlay Toolbar
            if (OverlayToolbar?.Items != null)
            {
                foreach (var item in OverlayToolbar.Items)
                {
                    if (item is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }
            OverlayToolbar?.Handler?.DisconnectHandler();
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar = null;
            FixedToolbarView = null;
            iconView = null;
            if (Items?.toolbarItems != null)
            {
                // Walks backwards so that removing the current entry does not shift the entries
                // still to be visited.
                for (int i = Items.toolbarItems.Count - 1; i >= 0; i--)
                {
                    var item = Items.toolbarItems[i];
                    item.View?.DisconnectHandlers();
                    Items?.toolbarItems.Remove(item);
                }

                Items.toolbarItems.Clear();
            }
            Items = null;
            Name = null;
            pdfViewer = null;
        }

        /// <summary>
        /// Builds one view per entry and registers it twice: as an SfToolbarItem in
        /// ScrollableToolbar, named by its key, and as a ToolbarItem in Items. Handlers are
        /// attached at the end of each call, so calling it again attaches them again.
        /// </summary>
        internal void AddItems(Dictionary<string, (string, string)> ToolbarIconsItems)
        {
            foreach (KeyValuePair<string, (string, string)> item in ToolbarIconsItems)
            {
                if (pdfViewer != null)
                {
                    View itemView;
                    ToolbarItem toolbarItem;
                    if (item.Key.Equals("Separator"))
                    {
                        // The separator row is a 5-high Border with a transparent stroke that
                        // wraps a centered SeparatorView in the viewer's separator color.
                        Border border = new Border { Stroke = Colors.Transparent };
                        // To set height 5 for Separator
                        border.HeightRequest = 5;
                        SeparatorView SeparatorView = new SeparatorView(false);
                        SeparatorView.Color = pdfViewer.StampContextMenuSeparatorColor;
                        SeparatorView.VerticalOptions = LayoutOptions.Center;
                        border.Content = SeparatorView;
                        itemView = border;
                    }
                    else
                    {
                        // To check flow direction and update icon for flyout icon
                        bool isRightToLeft = pdfViewer.FlowDirection == FlowDirection.RightToLeft;
                        string iconName = item.Value.Item1;
                        if (isRightToLeft)
                        {
                            iconName = item.Value.Item1.Equals("\uE706") ? "\uE707" : item.Value.Item1;
                        }
                        itemView = new ToolbarButtonIcon(iconName, item.Value.Item2, false, ToolbarConstants.StampListViewToolbarWidth, ToolbarConstants.StampListViewLabelWidth);
                        if (itemView is ToolbarButtonIcon toolbarButtonIcon && toolbarButtonIcon.IconNameLabel != null)
                        {
                            // Indents the label 16 units from its icon.
                            toolbarButtonIcon.IconNameLabel.Padding = new Thickness(16, 0, 0, 0);
                        }
                        // The id joins the menu name and the key, e.g. "StampDropDown" +
                        // "CustomStamps" gives "StampDropDownCustomStamps", and it also serves as
                        // the accessibility description.
                        string AutomationID = Name + item.Key;
                        itemView.AutomationId = AutomationID;
                        SemanticProperties.SetDescription(itemView, AutomationID);
                        if (item.Key.Equals("CustomStamps"))
                        {
                            CustomStampIcon = itemView;
                            itemView.IsEnabled = false;
                        }
                    }
                    // The item's Name is the key that Toolbar_Tapped switches on; "Separator"
                    // matches no case, so tapping the separator does nothing.
                    ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = itemView, Alignment = ToolbarItemAlignment.Start, Name = item.Key });
                    toolbarItem = new ToolbarItem(itemView, item.Key);
                    Items?.AddExistingItem(toolbarItem);
                }
            }

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += StampList_Touch;
            }
        }

        /// <summary>
        /// On the first tap of a list it is added to the viewer's children once, guarded by
        /// IsAddedInView, and shown without touching the other list. Later taps hide the other list
        /// and toggle this one. The left margin places the list beside the desktop more-options
        /// layout: margin left 100 and width 200 give 300.
        /// </summary>
        void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            switch (e.NewToolbarItem?.Name)
            {
                case "StandardStamps":
                    if (pdfViewer?.StandardStampListView != null)
                    {
                        if (pdfViewer.StampMoreOptionLayoutViewDesktop != null)
                            pdfViewer.StandardStampListView.Margin = new Thickness(pdfViewer.StampMoreOptionLayoutViewDesktop.Margin.Left + pdfViewer.StampMoreOptionLayoutViewDesktop.Width, ToolbarConstants.ListViewToolbarTopMargin + 5, 0, 0);
                        if (!pdfViewer.StandardStampListView.IsAddedInView)
                        {
                            pdfViewer.StandardStampListView.VerticalOptions = LayoutOptions.Start;
                            pdfViewer.StandardStampListView.HorizontalOptions = LayoutOptions.Start;
                            pdfViewer.StandardStampListView.IsAddedInView = true;
                            pdfViewer.Children.Add(pdfViewer.StandardStampListView);
                            pdfViewer.StandardStampListView.IsVisible = true;
                        }
                        else if (pdfViewer.CustomStampListView != null && pdfViewer.StandardStampListView != null)
                        {
                            pdfViewer.CustomStampListView.IsVisible = false;
                            pdfViewer.StandardStampListView.IsVisible = !pdfViewer.StandardStampListView.IsVisible;
                        }

                    }
                    break;
                case "CustomStamps":
                    if (pdfViewer?.CustomStampListView != null)
                    {
                        if (pdfViewer.StampMoreOptionLayoutViewDesktop != null)
                            pdfViewer.CustomStampListView.Margin = new Thickness(pdfViewer.StampMoreOptionLayoutViewDesktop.Margin.Left + pdfViewer.StampMoreOptionLayoutViewDesktop.Width, ToolbarConstants.ListViewToolbarTopMargin + 47, 0, 0);
                        if (!pdfViewer.CustomStampListView.IsAddedInView)
                        {
                            pdfViewer.CustomStampListView.VerticalOptions = LayoutOptions.Start;
                            pdfViewer.CustomStampListView.HorizontalOptions = LayoutOptions.Start;
                            pdfViewer.CustomStampListView.IsAddedInView = true;
                            pdfViewer.Children.Add(pdfViewer.CustomStampListView);
                            pdfViewer.CustomStampListView.IsVisible = true;
                        }
                        else if (pdfViewer.CustomStampListView != null && pdfViewer.StandardStampListView != null)
                        {
                            pdfViewer.StandardStampListView.IsVisible = false;
                            pdfViewer.CustomStampListView.IsVisible = !pdfViewer.CustomStampListView.IsVisible;
                        }
                    }
                    break;
                case "CreateStamps":
                    // Raises the appearing event with fresh arguments, and handlers can set Cancel
                    // to stop the dialog from being added or toggled.
                    if (pdfViewer?.CustomStampViewDialog != null)
                    {
                        AnnotationModalViewAppearingEventArgs args = new AnnotationModalViewAppearingEventArgs(null);
                        pdfViewer.OnCustomStampModalViewAppearing(args);
                        if (!pdfViewer.CustomStampViewDialog.IsAddedInView)
                        {
                            // Set only when the dialog is added. A cancelled first open leaves it
                            // unset, so the next tap adds the dialog.
                            pdfViewer.CustomStampViewDialog.IsAddedInView = !args.Cancel;
                            if (!args.Cancel)
                            {
                                pdfViewer.Children.Add(pdfViewer.CustomStampViewDialog);
                                pdfViewer.CustomStampViewDialog.IsVisible = true;
                            }
                        }
                        else
                        {
                            // Once the dialog has been added, an uncancelled tap toggles it and a
                            // cancelled tap leaves its visibility as it is.
                            if (!args.Cancel)
                                pdfViewer.CustomStampViewDialog.IsVisible = !pdfViewer.CustomStampViewDialog.IsVisible;
                        }
                        // Close all stamp dialogs - Toolbar Items and Custom Stamp dialog
                        if (pdfViewer.CustomStampListView != null && pdfViewer.StandardStampListView != null)
                        {
                            // Both stamp lists are hidden whether or not the dialog was cancelled.
                            pdfViewer.CustomStampListView.IsVisible = false;
                            pdfViewer.StandardStampListView.IsVisible = false;
                        }
                        // When cancelled, CloseStampDialogs runs after the lists are hidden.
                        if (args.Cancel)
                            pdfViewer.CloseStampDialogs();
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the background of every item view in the scrollable toolbar; OfType skips entries
        /// that are not SfToolbarItem.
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
        /// First undoes the previous view's look. If the same enabled view is touched again, it
        /// gets a fixed translucent tint; otherwise a Border gets a transparent background and
        /// square corners. The new view is then styled by pointer action: pressed uses the pressed
        /// brush, moved or entered uses the hover color, and exited goes back to transparent.
        /// Disabled views, such as the Custom Stamps item as created, get no press or hover styling
        /// but are still reset on exit. For an enabled view that is moved over twice, the tint from
        /// the first step is replaced at once by the hover color.
        /// </summary>
        private void StampList_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // To reset background of previous tapped item
            if (iconView != null && iconView.Equals(e?.ToolbarItem?.View) && iconView.IsEnabled)
                iconView.Background = Color.FromRgba(73, 69, 79, 20);
            else if (iconView != null && iconView is Border border)
            {
                border.Background = Colors.Transparent;
                border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
            }
            iconView = e?.ToolbarItem?.View;
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.PointerPressed && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border toolbarItemView)
                {
                    toolbarItemView.Background = GetPressedColor();
                    toolbarItemView.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && e != null && (e.PointerActions == ToolbarItemPointerActions.PointerMoved || e.PointerActions == ToolbarItemPointerActions.PointerEntered) && pdfViewer != null && iconView.IsEnabled)
            {
                if (iconView is Border ToolbarItemView)
                {
                    ToolbarItemView.Background = GetHoverColor();
                    ToolbarItemView.StrokeShape = GetRoundRectangle();
                }
            }
            else if (iconView != null && e?.PointerActions == ToolbarItemPointerActions.PointerExited)
            {
                if (iconView is Border toolbarItemView)
                {
                    toolbarItemView.Background = Colors.Transparent;
                    toolbarItemView.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
                }
            }
        }

        /// <summary>
        /// Returns a new zero-corner shape on each call, so no two item views share one instance.
        /// </summary>
        private Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
        }

        private Brush GetPressedColor()
        {
            return new SolidColorBrush(pdfViewer?.StampContextMenuIsPressedColor);
        }

        private Color GetHoverColor()
        {
            // Falls back to transparent when there is no viewer or it has no hover color.
            return pdfViewer?.StampContextMenuIsHoveredColor ?? Colors.Transparent;
        }

        /// <summary>
        /// Left empty: AddItems places this menu's items into ScrollableToolbar itself, so this
        /// override adds nothing.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
        }

        /// <summary>
        /// Left empty, so calling this leaves the menu's visibility unchanged.
        /// </summary>
        internal override void ChangeVisibility(bool IsVisible)
        {
        }
    }
}
