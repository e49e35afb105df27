/*
 * Builds the mobile top toolbar of the PDF viewer and routes its taps. Undo and redo go at the
 * leading edge; zoom mode, page settings, search, comments and more options go at the trailing
 * edge. Each icon is a glyph view wrapped in an SfToolbarItem on the scrollable toolbar, plus a
 * ToolbarItem registered in Items. TopToolbar_Tapped dispatches on the item name: it lazily
 * creates pop-up panels on the viewer, anchors them under the tapped icon and hides the other
 * panels. Icon_PropertyChanged keeps those panels anchored when icons move. Icons start disabled
 * until EnableTopToolbarIcons runs, and DisposeItem detaches handlers and clears every reference.
 */
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Holds no panel state of its own: the pop-up panels, search toolbar and comment panel all
    /// live on the viewer, so this class only reads and toggles them there.
    /// </summary>
    internal class TopToolbarView : Toolbar
    {
        /// <summary>
        /// Owning viewer. It supplies colours and tooltip styling and holds every pop-up panel this
        /// toolbar toggles. DisposeItem sets it to null, which is why the handlers check it before
        /// use.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Icon touched most recently, kept so its pressed highlight can be cleared when the next
        /// touch event arrives.
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Set in AddItems to the SfToolbarItem just added for the "Undo" key; its view starts
        /// hidden.
        /// </summary>
        internal SfToolbarItem UndoView { get; set; }

        /// <summary>
        /// Set in AddItems to the SfToolbarItem just added for the "Redo" key; its view starts
        /// hidden.
        /// </summary>
        internal SfToolbarItem RedoView { get; set; }

        internal SfToolbarItem SelectView { get; set; }

        internal SfToolbarItem EraserView { get; set; }

        /// <summary>
        /// Unlike the SfToolbarItem properties, this holds the ToolbarItem wrapper registered in
        /// Items for the "ZoomMode" key.
        /// </summary>
        internal ToolbarItem ZoomView { get; set; }

        /// <summary>
        /// Built by InitializeTooltip from the viewer's tooltip colour, text colour and size, with
        /// tooltips placed below the icons. The constructor builds it only when it is still null.
        /// </summary>
        internal ToolbarToolTipSettings TooltipSettings;

        /// <summary>
        /// Items must exist before AddItems runs, because each icon is registered through
        /// Items.AddExistingItem. AddItems adds nothing when ScrollableToolbar is null.
        /// </summary>
        internal TopToolbarView(SfPdfViewer pdfviewer) 
        {
            this.pdfViewer = pdfviewer;
            this.Name = "TopToolbar";
            this.Items = new ToolbarItemCollection(this);
            // Keys are the item names that TopToolbar_Tapped, Icon_PropertyChanged and
            // GetTooltipText match on; values are the glyphs drawn by the icon views.
            Dictionary<string, string> ToolbarLeadingItems = new Dictionary<string, string>()
            {
                {"Undo", ToolbarMaterialFontName.Undo },
                {"Redo", ToolbarMaterialFontName.Redo }
            };
            // true gives these items Leading alignment and hides the Undo and Redo views on
            // creation.
            this.AddItems(ToolbarLeadingItems, true);
            // These items get Trailing alignment. "MoreItem", "PageSettings" and "ZoomMode" are
            // the names Icon_PropertyChanged looks up to anchor their pop-ups.
            Dictionary<string, string> ToolbarTrailingItems = new Dictionary<string, string>()
            {
                {"ZoomMode", ToolbarMaterialFontName.ZoomMode },
                { "PageSettings", ToolbarMaterialFontName.PageSettings },
                {"Search", ToolbarMaterialFontName.Search },
                {"Comments", ToolbarMaterialFontName.Comment },
                {"MoreItem", ToolbarMaterialFontName.MoreOption }
            };
            this.AddItems(ToolbarTrailingItems, false);
            if (this.ScrollableToolbar != null)
            {
                // With Name set above, automation tools see the scrollable toolbar as
                // "TopToolbar", the same prefix AddItems uses for each icon's id.
                this.ScrollableToolbar.AutomationId = this.Name;
                this.ScrollableToolbar.Background = (Brush)pdfViewer.MobileToolbarBackgroundColor;
                // Both subscriptions are removed at the start of DisposeItem, so no tap or touch
                // handler runs against a half-cleared toolbar.
                this.ScrollableToolbar.Tapped += this.TopToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += this.TopToolbar_Touch;
                if (TooltipSettings == null)
                    InitializeTooltip();
                else
                    this.ScrollableToolbar.ToolTipSettings = this.TooltipSettings;
            }
            // Every icon starts disabled; they respond to taps and pressed highlighting only after
            // EnableTopToolbarIcons is called.
            this.DisableTopToolbarIcons();
        }

        /// <summary>
        /// Tears the toolbar down in a fixed order. Event handlers come off first. Then the Items
        /// wrappers are released, then the scrollable, fixed and overlay toolbars, then the cached
        /// item views, and finally the viewer reference. After this, ScrollableToolbar and Items
        /// are null, so the methods that guard on them do nothing.
        /// </summary>
        internal void DisposeItem()
        {
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Tapped -= this.TopToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction -= this.TopToolbar_Touch;
            }
           
            if (Items?.toolbarItems != null && Items.toolbarItems.Count > 0)
            {
                // Iterates a snapshot, so removing entries from Items inside the loop does not
                // alter the list being enumerated.
                var toolbarItems = Items?.toolbarItems?.ToList();
                if (toolbarItems != null)
                {
                    foreach (var item in toolbarItems)
                    {
                        if (item.View != null)
                        {
                            // Icon buttons carry an inner content view whose platform handler is
                            // released separately before the button itself.
                            if (item.View is ToolbarButtonIcon toolbarIcon)
                            {
                                toolbarIcon.Content?.DisconnectHandlers();
                                toolbarIcon.Content = null;
                            }
                            // Removes the subscription that AddItems attached to every view it
                            // built.
                            item.View.PropertyChanged -= Icon_PropertyChanged;
                            item.View.DisconnectHandlers();
                            item.View = null;
                        }
                        Items?.Remove(item);
                    }
                    toolbarItems.Clear();
                }
            }

            if (this.ScrollableToolbar?.Items != null)
            {
                // For each SfToolbarItem that still has a view, releases its main, default and
                // more-item views and their handlers. Entries of other types are skipped.
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    var item = this.ScrollableToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            // Items are cleared before the toolbar is disposed and its handler detached. The
            // handler is then set to null so the platform view can be released.
            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Dispose();
            this.ScrollableToolbar?.Children.Clear();
            this.ScrollableToolbar?.Clear();
            this.ScrollableToolbar?.Handler?.DisconnectHandler();
            if (this.ScrollableToolbar != null)
                this.ScrollableToolbar.Handler = null;
            this.ScrollableToolbar = null;

            // The fixed toolbar gets the same per-item release as the scrollable one, followed by
            // clearing and dropping the reference.
            if (this.FixedToolbar?.Items != null)
            {
                for (int i = 0; i < this.FixedToolbar.Items.Count; i++)
                {
                    var item = this.FixedToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();
            this.FixedToolbar = null;

            // Same release for the overlay toolbar; the fixed toolbar's view handler is detached
            // alongside it.
            if (this.OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < this.OverlayToolbar.Items.Count; i++)
                {
                    var item = this.OverlayToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            this.OverlayToolbar?.DisconnectHandlers();
            this.FixedToolbarView?.DisconnectHandlers();
            this.OverlayToolbar?.Items?.Clear();
            this.OverlayToolbar?.Clear();
            this.OverlayToolbar = null;
            this.FixedToolbarView?.Handler?.DisconnectHandler();
            this.FixedToolbarView = null;

            // Drops the cached item references so none of them keeps the released views alive.
            this.iconView = null;
            if(this.UndoView != null)
            {
                this.UndoView.Handler?.DisconnectHandler();
                this.UndoView = null;
            }
            this.RedoView?.Handler?.DisconnectHandler();
            this.RedoView = null;
            this.SelectView?.Handler?.DisconnectHandler();
            this.SelectView = null;
            this.EraserView?.Handler?.DisconnectHandler();
            this.EraserView = null;
            this.ZoomView = null;

            for (int i = 0; i < Items?.toolbarItems?.Count; i++)
            {
                ToolbarItem item = Items.toolbarItems[i];
                Items?.toolbarItems.Remove(item);
            }
            // Clears the wrapper list and drops Items, so later Items?. calls in AddItems do
            // nothing.
            Items?.toolbarItems.Clear();
            Items = null;

            Name = null;
            // Handlers still queued after disposal see a null viewer and skip their work.
            pdfViewer = null;
        }

        /// <summary>
        /// For each name/glyph pair, builds a view and subscribes Icon_PropertyChanged to it. It
        /// then adds an SfToolbarItem to the scrollable toolbar, aligned leading or trailing by
        /// isLeadingItems, and registers a ToolbarItem wrapper in Items. When ScrollableToolbar is
        /// null, views are still built and subscribed but nothing is added.
        /// </summary>
        internal void AddItems(Dictionary<string, string> ToolbarIconsItems, bool isLeadingItems)
        {
            foreach (var item in ToolbarIconsItems)
            {
                View view;
                var tooltipText = GetTooltipText(item.Key);

                // Matches on the value, not the key: a "Separator" value becomes a thin, hidden
                // divider instead of an icon.
                if (item.Value.Equals("Separator"))
                {
                    view = new SeparatorView(true);
                    view.Background = Color.FromArgb("#CAC4D0");
                    view.Margin = new Thickness(4, 20.5, 4, 20.5);
                    view.IsVisible = false;
                }
                else if (item.Key.Equals("ZoomMode"))
                {
                    // The zoom icon takes a second glyph string and starts hidden.
                    view = new ToolbarButtonIcon(item.Value, "\ue701");
                    view.IsVisible = false;
                }
                else
                {
                    // Ordinary icons get a 12-unit top and bottom margin and stay visible.
                    view = new ToolbarButtonIcon(item.Value, null, null);
                    view.Margin = new Thickness(4, 12, 4, 12);
                }
                view.PropertyChanged += Icon_PropertyChanged;
                if (this.ScrollableToolbar != null)
                {
                    if (isLeadingItems)
                    {
                        this.ScrollableToolbar?.Items?.Add(new SfToolbarItem()
                        {
                            View = view,
                            Alignment = ToolbarItemAlignment.Leading,
                            Name = item.Key,
                            ToolTipText = tooltipText
                        });
                        // The item was just appended, so it sits at the last index. With "Undo"
                        // added first, Count is 1 and UndoView takes index 0; "Redo" then takes
                        // index 1.
                        if (item.Key.Equals("Undo"))
                        {
                            view.IsVisible = false;
                            UndoView = this.ScrollableToolbar?.Items != null ? (SfToolbarItem)this.ScrollableToolbar.Items[this.ScrollableToolbar.Items.Count - 1] : null;
                        }
                        if (item.Key.Equals("Redo"))
                        {
                            view.IsVisible = false;
                            RedoView = this.ScrollableToolbar?.Items != null ? (SfToolbarItem)this.ScrollableToolbar.Items[this.ScrollableToolbar.Items.Count - 1] : null;
                        }
                    }                       
                    else
                    {
                        this.ScrollableToolbar?.Items?.Add(new SfToolbarItem()
                        {
                            View = view,
                            Alignment = ToolbarItemAlignment.Trailing,
                            Name = item.Key,
                            ToolTipText = tooltipText
                        });
                        // Neither "Select" nor "Eraser" appears in the constructor's lists; these
                        // branches hide them only when a caller passes those keys.
                        if (item.Key.Equals("Select"))
                        {
                            view.IsVisible = false;
                        }
                        if (item.Key.Equals("Eraser"))
                        {
                            view.IsVisible = false;
                        }
                    }
                    // Example: Name "TopToolbar" and key "Search" give "TopToolbarSearch". That
                    // string serves as both the automation id and the screen-reader description.
                    string accesibilityKey = this.Name + item.Key;
                    view.AutomationId = accesibilityKey;
                    SemanticProperties.SetDescription(view, accesibilityKey);
                    var toolItem = new ToolbarItem(view as View, item.Key);
                    // Keeps the zoom wrapper so other code can reach the zoom icon through
                    // ZoomView.
                    if (item.Key.Equals("ZoomMode"))
                        ZoomView = toolItem;
                    Items?.AddExistingItem(toolItem);
                }              
            }
        }

        /// <summary>
        /// Maps two toolbar names to their resource names, "PageSettings" to "PageLayoutMode" and
        /// "MoreItem" to "MoreItems", then looks up the localized text. When the lookup is empty,
        /// the mapped name itself is used, so a missing "MoreItems" resource shows "MoreItems" as
        /// the tooltip.
        /// </summary>
        private string GetTooltipText(string name)
        {
            if (name == "PageSettings")
            {
                name = "PageLayoutMode";
            }
            else if (name == "MoreItem")
            {
                name = "MoreItems";
            }
            string tooltip = SfPdfViewerResources.GetLocalizedString(name);
            if(string.IsNullOrEmpty(tooltip))
            {
                tooltip = name;
            }
            return tooltip;
        }

        /// <summary>
        /// Returns without building anything when the viewer is gone. This can only happen after
        /// DisposeItem, because the constructor always sets the viewer.
        /// </summary>
        internal void InitializeTooltip()
        {
            if (this.pdfViewer == null) return;
            TooltipSettings = new ToolbarToolTipSettings()
            {
                Background = this.pdfViewer.TooltipBackground,
                TextStyle = new ToolbarTextStyle() { TextColor = this.pdfViewer.TooltipTextColor, FontSize = this.pdfViewer.TooltipTextSize },
                ToolTipPosition = ToolbarRelativePosition.Bottom
            };
        }
        /// <summary>
        /// Runs on any property change of any icon, including the X and Width updates that follow
        /// layout. Each time, it re-anchors the more-options, page-settings and zoom pop-ups under
        /// their icons. Icons not yet laid out, with X or Width of zero, are skipped.
        /// </summary>
        private void Icon_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // In right-to-left layouts, positions are measured from the toolbar's right edge
            // instead of its left.
            bool isLeadingItemsAligned = this.ScrollableToolbar != null
                && this.ScrollableToolbar.ToolbarLayout != null
                && this.ScrollableToolbar.ToolbarLayout.IsRTL;

            // The more-options pop-up is re-anchored only when its layout exists and the
            // more-options toolbar has items.
            if (pdfViewer != null && pdfViewer.MoreOptionToolbarLayoutViewMobile != null 
                && pdfViewer?.MoreOptionToolbarViewMobile?.ScrollableToolbar?.Items != null)
            {           
                var moreIcon = this.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                .FirstOrDefault(i => i.Name == "MoreItem")?.View;
                if (moreIcon != null)
                {
                    // Example: toolbar width 400, icon X 300, icon width 40. Left-to-right gives
                    // xcord 300; right-to-left gives 400 - 300 - 40 = 60. The left margin is xcord
                    // + 20 - MoreOptionToolbarWidth, so a pop-up of that width ends at the icon's
                    // centre.
                    if (moreIcon.X > 0 && moreIcon.Width > 0 && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingItemsAligned
                            ? this.ScrollableToolbar.Width - moreIcon.X - moreIcon.Width
                            : moreIcon.X;

                        pdfViewer.MoreOptionToolbarLayoutViewMobile.Margin = new(xcord + moreIcon.Width / 2 
                            - ToolbarConstants.MoreOptionToolbarWidth, ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                }
            }
            // Same anchoring for the page-settings pop-up, with an extra 100 units taken off the
            // left margin.
            if (pdfViewer != null && pdfViewer.PageSettingsLayoutViewMobile != null)
            {
                var pageIcon = this.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                .FirstOrDefault(i => i.Name == "PageSettings")?.View;
                if (pageIcon != null)
                {
                    if (pageIcon.X > 0 && pageIcon.Width > 0 && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingItemsAligned
                            ? this.ScrollableToolbar.Width - pageIcon.X - pageIcon.Width
                            : pageIcon.X;

                        pdfViewer.PageSettingsLayoutViewMobile.Margin = new(xcord + pageIcon.Width / 2
                            - ToolbarConstants.MoreOptionToolbarWidth - 100, ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                }
            }
            // Same anchoring for the zoom-mode pop-up, with an extra 125 units taken off the left
            // margin.
            if (pdfViewer != null && pdfViewer.ZoomModeViewMobile != null)
            {
                var zoomIcon = this.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                .FirstOrDefault(i => i.Name == "ZoomMode")?.View;
                if (zoomIcon != null)
                {
                    if (zoomIcon.X > 0 && zoomIcon.Width > 0 && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingItemsAligned
                            ? this.ScrollableToolbar.Width - zoomIcon.X - zoomIcon.Width
                            : zoomIcon.X;

                        pdfViewer.ZoomModeViewMobile.Margin = new(xcord + zoomIcon.Width / 2
                                                     - ToolbarConstants.MoreOptionToolbarWidth - 125, ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Disables the view of each SfToolbarItem on the scrollable toolbar. This blocks taps on
        /// them and, in TopToolbar_Touch, the pressed highlight. Entries that are not
        /// SfToolbarItem, or have no view, are left untouched.
        /// </summary>
        public void DisableTopToolbarIcons()
        {
            if (this.ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    var item = this.ScrollableToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.View.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DisableTopToolbarIcons; it must run before the icons react to input after
        /// construction.
        /// </summary>
        public void EnableTopToolbarIcons()
        {
            if (this.ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    var item = this.ScrollableToolbar.Items[i] as SfToolbarItem;
                    if (item != null && item.View != null)
                    {
                        item.View.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Drives the pressed highlight. The previous icon is reset first, then the touched icon
        /// becomes the new iconView. It gets the viewer's pressed colour only on a Pressed action
        /// while enabled, and is transparent otherwise. Views that have a Style are never
        /// recoloured, so styled colours are kept.
        /// </summary>
        private void TopToolbar_Touch(object sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (iconView != null)
            {
                if (iconView is View view && view.Style == null)
                {
                    iconView.BackgroundColor = Colors.Transparent;
                }
            }
            // A null event or an item without a view leaves iconView null, so the next touch has
            // nothing to reset.
            iconView = e == null || e.ToolbarItem?.View == null ? null : e.ToolbarItem?.View;
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && iconView.IsEnabled)
            {
                if (iconView is View view && view.Style == null)
                {
                    iconView.BackgroundColor = pdfViewer?.MobileToolbarIconIsPressedColor;
                }
            }
            else if (iconView != null)
            {
                if (iconView is View view && view.Style == null)
                {
                    iconView.BackgroundColor = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Dispatches on the tapped item's name. Each panel branch sets annotation mode to None and
        /// hides the other pop-ups. Helpers are created lazily and kept on the viewer: the first
        /// tap builds and shows a panel, and later taps toggle its visibility.
        /// </summary>
        private void TopToolbar_Tapped(object sender, ToolbarTappedEventArgs e)
        {
            bool isLeadingAligned = this.ScrollableToolbar != null
                                 && this.ScrollableToolbar.ToolbarLayout != null
                                 && this.ScrollableToolbar.ToolbarLayout.IsRTL;
            var toolbarItemName = e.NewToolbarItem?.Name;
            // Taps on items without a name are ignored.
            if (toolbarItemName == null || e.NewToolbarItem == null) return;
            if (e.NewToolbarItem.View != null)
            {
                // Refreshes the tapped view's screen-reader name to the item name.
                SfPdfViewerExtensions.SetAccessibility(e.NewToolbarItem.View, toolbarItemName, "", SemanticHeadingLevel.None);
            }
            if (pdfViewer != null && toolbarItemName.Equals("MoreItem"))
            {
                // Opening more options closes the comments panel and leaves any annotation mode
                // first.
                pdfViewer.CloseCommentsPanel();
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.MoreOptionToolbarViewMobile == null)
                {
                    // Created once per viewer and registered in the viewer's Toolbars.
                    pdfViewer.MoreOptionToolbarViewMobile = new MoreOptionToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.MoreOptionToolbarViewMobile);
                }
                // A new layout is built when none exists yet, or when the more-options toolbar is
                // not showing. Otherwise the existing layout's visibility is toggled, so a
                // second tap closes it.
                if (pdfViewer?.MoreOptionToolbarLayoutViewMobile == null || (pdfViewer?.MoreOptionToolbarViewMobile?.ScrollableToolbar?.Items != null && !pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar.IsVisible))
                {
                    // A fresh container is built here. It is anchored under the tapped icon with
                    // the same arithmetic as Icon_PropertyChanged, and its width matches the
                    // MoreOptionToolbarWidth subtracted in that margin.
                    pdfViewer.MoreOptionToolbarLayoutViewMobile = new MoreOptionToolbarLayout();
                    if (e != null && e.NewToolbarItem != null
                                  && e.NewToolbarItem.View != null && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingAligned
                                     ? this.ScrollableToolbar.Width - e.NewToolbarItem.View.X - e.NewToolbarItem.View.Width
                                     : e.NewToolbarItem.View.X;

                        pdfViewer.MoreOptionToolbarLayoutViewMobile.Margin = new(xcord + e.NewToolbarItem.View.Width / 2 - ToolbarConstants.MoreOptionToolbarWidth,
                                                                           ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.WidthRequest = ToolbarConstants.MoreOptionToolbarWidth;
                    // The container's height grows by each leading item's HeightRequest plus one
                    // padding. For example, three leading items of 40 units each add 120 +
                    // ToolbarPaddingHeight. With no leading items the height is left as built.
                    var itemsList = pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar.Items.OfType<SfToolbarItem>()
                                                                  .Where(item => item.Alignment == ToolbarItemAlignment.Leading).ToList();
                    if (pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar.Items != null && itemsList != null && itemsList.Count > 0)
                    {
                        for (int i = 0; i < itemsList.Count(); i++)
                        {
                            var item = itemsList[i].View;
                            if (item != null)
                            {
                                var mainView = pdfViewer.MoreOptionToolbarLayoutViewMobile;
                                mainView.HeightRequest += item.HeightRequest;
                            }
                        }
                        var mainView1 = pdfViewer.MoreOptionToolbarLayoutViewMobile;
                        mainView1.HeightRequest += ToolbarConstants.ToolbarPaddingHeight;
                    }
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.VerticalOptions = LayoutOptions.Start;
                    // The more-options scrollable toolbar becomes the container's content, and the
                    // container is added to the viewer's toolbar grid.
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.Content = pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar;
                    pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.MoreOptionToolbarLayoutViewMobile);
                }
                else if (pdfViewer?.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = !pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible;
                }
                // Makes sure the more-options toolbar and its scrollable toolbar are shown, in
                // case they were hidden.
                if (pdfViewer?.MoreOptionToolbarViewMobile != null && !pdfViewer.MoreOptionToolbarViewMobile.IsVisible)
                {
                    if (pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar != null)
                        pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar.IsVisible = true;
                    pdfViewer.MoreOptionToolbarViewMobile.IsVisible = true;
                }
                // Only one pop-up stays open: search, page settings and zoom are hidden.
                if (pdfViewer?.SearchToolbarViewMobile?.ScrollableToolbar != null)
                {
                    pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.PageSettingsLayoutViewMobile != null)
                {
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.ZoomModeViewMobile != null)
                {
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                }
            }
            else if(toolbarItemName.Equals("Undo"))
            {
                // Delegates to the viewer's undo command; nothing happens when the command is not
                // set.
                pdfViewer?.UndoCommand?.Execute(true);
            }
            else if (toolbarItemName.Equals("Redo"))
            {
                pdfViewer?.RedoCommand?.Execute(true);
            }
            else if (pdfViewer != null && toolbarItemName.Equals("Comments"))
            {
                // Toggles the comments panel and hides every pop-up this toolbar manages.
                pdfViewer.AnnotationMode = AnnotationMode.None;
                pdfViewer.IsCommentsPanelVisible = !pdfViewer.IsCommentsPanelVisible;
                if (pdfViewer?.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
                if (pdfViewer?.SearchToolbarViewMobile?.ScrollableToolbar != null)
                {
                    pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.PageSettingsLayoutViewMobile != null)
                {
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.ZoomModeViewMobile != null)
                {
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                }
            }

            else if (pdfViewer != null && toolbarItemName.Equals("Search"))
            {
                // The search toolbar is created once and registered in Toolbars; its scrollable
                // toolbar goes into the top grid only on the first tap.
                pdfViewer.CloseCommentsPanel();
                if (pdfViewer.SearchToolbarViewMobile == null)
                {
                    pdfViewer.SearchToolbarViewMobile = new SearchToolbar(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.SearchToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.None;
                // IsAddedInView keeps the search bar from being added to the top grid twice. The
                // first tap adds it, shows it and focuses its entry.
                if (!pdfViewer.SearchToolbarViewMobile.IsAddedInView)
                {
                    pdfViewer.SearchToolbarViewMobile.IsAddedInView = true;
                    pdfViewer.TopToolbarGridViewMobile?.Children.Add(pdfViewer.SearchToolbarViewMobile.ScrollableToolbar);
                    if (pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null)
                    {
                        pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = true;
                    }
                    pdfViewer.SearchToolbarViewMobile?.FocusEntry();
                }
                else
                {
                    // Later taps toggle the search bar. It is focused when shown and unfocused
                    // when hidden, so the entry's focus follows the bar's visibility.
                    if (pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null)
                        pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = !pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible;

                    if (pdfViewer.SearchToolbarViewMobile != null)
                    {
                        if (pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible)
                        {
                            pdfViewer.SearchToolbarViewMobile.FocusEntry();
                        }
                        else
                        {
                            pdfViewer.SearchToolbarViewMobile.UnfocusEntry();
                        }
                    }
                }
                if (pdfViewer?.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.PageSettingsLayoutViewMobile != null)
                {
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                }
                if (pdfViewer != null && pdfViewer.ZoomModeViewMobile != null)
                {
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                }
            }
            else if (pdfViewer != null && toolbarItemName.Equals("ZoomMode"))
            {
                // The zoom toolbar is created once per viewer. Unlike the search and more-options
                // toolbars, it is not added to Toolbars here.
                if (pdfViewer.ZoomModeToolbarMobile == null)
                {
                    pdfViewer.ZoomModeToolbarMobile = new ZoomToolbar(pdfViewer);
                }
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.PageSettingsLayoutViewMobile != null)
                    pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                // The zoom container is built on the first tap only. It is anchored with an extra
                // 125-unit offset, and its width is ListViewWidthMobile rather than the
                // more-options width.
                if (pdfViewer.ZoomModeViewMobile == null)
                {
                    pdfViewer.ZoomModeViewMobile = new ZoomModeView();
                    if (e.NewToolbarItem.View != null && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingAligned
                                     ? this.ScrollableToolbar.Width - e.NewToolbarItem.View.X - e.NewToolbarItem.View.Width
                                     : e.NewToolbarItem.View.X;

                        pdfViewer.ZoomModeViewMobile.Margin = new(xcord + e.NewToolbarItem.View.Width / 2 - ToolbarConstants.MoreOptionToolbarWidth -125,
                                                                       ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                    pdfViewer.ZoomModeViewMobile.WidthRequest = ToolbarConstants.ListViewWidthMobile;
                    var itemsList = pdfViewer?.ZoomModeToolbarMobile?.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                                                  .Where(item => item.Alignment == ToolbarItemAlignment.Leading)?.ToList();
                    // This block and the next are mutually exclusive. This one needs a
                    // more-options toolbar with items; the next needs no more-options toolbar at
                    // all. So the leading-item heights are summed at most once. They are not
                    // summed when a more-options toolbar exists but has no items.
                    if (pdfViewer != null && itemsList != null && itemsList.Count > 0
                        && pdfViewer.ZoomModeToolbarMobile != null
                        && pdfViewer.ZoomModeToolbarMobile.ScrollableToolbar != null
                        && pdfViewer.ZoomModeToolbarMobile.ScrollableToolbar.Items != null
                        && pdfViewer.MoreOptionToolbarViewMobile != null && pdfViewer.MoreOptionToolbarViewMobile.ScrollableToolbar?.Items?.Count > 0)
                    {
                        for (int i = 0; i < itemsList.Count(); i++)
                        {
                            var item = itemsList?[i].View;
                            if (item != null)
                            {
                                var mainView = pdfViewer.ZoomModeViewMobile;
                                mainView.HeightRequest += item.HeightRequest;
                            }
                        }
                        var mainView1 = pdfViewer.ZoomModeViewMobile;
                        mainView1.HeightRequest += ToolbarConstants.ToolbarPaddingHeight;
                    }
                    if (pdfViewer != null && pdfViewer.ZoomModeToolbarMobile != null
                        && pdfViewer.ZoomModeToolbarMobile.ScrollableToolbar != null
                        && pdfViewer.ZoomModeToolbarMobile.ScrollableToolbar.Items != null
                        && pdfViewer.MoreOptionToolbarViewMobile == null
                        && itemsList?.Count > 0)
                    {
                        for (int i = 0; i < itemsList?.Count(); i++)
                        {
                            var item = itemsList?[i].View;
                            if (item != null)
                            {
                                var mainView = pdfViewer.ZoomModeViewMobile;
                                mainView.HeightRequest += item.HeightRequest;
                            }
                        }
                        var mainView1 = pdfViewer.ZoomModeViewMobile;
                        mainView1.HeightRequest += ToolbarConstants.ToolbarPaddingHeight;
                    }
                    if (pdfViewer != null && pdfViewer.ZoomModeToolbarMobile != null)
                    {
                        pdfViewer.ZoomModeViewMobile.VerticalOptions = LayoutOptions.Start;
                        pdfViewer.ZoomModeViewMobile.Content = pdfViewer.ZoomModeToolbarMobile.ScrollableToolbar;
                        pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.ZoomModeViewMobile);
                        // Updates the zoom toolbar's selection each time the panel is built or
                        // toggled.
                        pdfViewer.ZoomModeToolbarMobile.UpdateSelection();
                    }
                }
                else
                {
                    // After the first tap, the zoom container only toggles visibility and the
                    // selection is updated again.
                    if (pdfViewer != null && pdfViewer.ZoomModeViewMobile != null)
                    {
                        pdfViewer.ZoomModeViewMobile.IsVisible = !pdfViewer.ZoomModeViewMobile.IsVisible;
                        pdfViewer.ZoomModeToolbarMobile.UpdateSelection();
                    }
                }
                if (pdfViewer?.SearchToolbarViewMobile?.ScrollableToolbar != null)
                {
                    pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                }
            }
            else if (pdfViewer != null && toolbarItemName.Equals("PageSettings"))
            {
                pdfViewer.CloseCommentsPanel();
                // The page-layout toolbar is created once. The more-options toolbar is also
                // ensured here, because the height block below needs it.
                if (pdfViewer.PageSettingsLayoutMobile == null)
                {
                    pdfViewer.PageSettingsLayoutMobile = new PageLayoutModeToolbar(pdfViewer);
                }
                if (pdfViewer.MoreOptionToolbarViewMobile == null)
                {
                    pdfViewer.MoreOptionToolbarViewMobile = new MoreOptionToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.MoreOptionToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                // Built on the first tap only, anchored with an extra 100-unit offset and sized to
                // ListViewWidthMobile.
                if (pdfViewer.PageSettingsLayoutViewMobile == null)
                {
                    pdfViewer.PageSettingsLayoutViewMobile = new PageSettingsLayoutView();
                    if (e?.NewToolbarItem?.View != null && this.ScrollableToolbar != null)
                    {
                        double xcord = isLeadingAligned
                                     ? this.ScrollableToolbar.Width - e.NewToolbarItem.View.X - e.NewToolbarItem.View.Width
                                     : e.NewToolbarItem.View.X;

                        pdfViewer.PageSettingsLayoutViewMobile.Margin = new(xcord + e.NewToolbarItem.View.Width / 2 - ToolbarConstants.MoreOptionToolbarWidth - 100,
                                                                           ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);
                    }
                    pdfViewer.PageSettingsLayoutViewMobile.WidthRequest = ToolbarConstants.ListViewWidthMobile;
                    var itemsList = pdfViewer?.PageSettingsLayoutMobile?.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                                                .Where(item => item.Alignment == ToolbarItemAlignment.Leading)?.ToList();
                    var moreItemList = pdfViewer?.MoreOptionToolbarViewMobile?.ScrollableToolbar?.Items?.OfType<SfToolbarItem>()
                                                                    .Where(item => item.Alignment == ToolbarItemAlignment.Leading)?.ToList();
                    // The page-layout item heights are summed only when the more-options toolbar
                    // has leading items. Otherwise the container keeps its initial HeightRequest.
                    if (pdfViewer?.PageSettingsLayoutMobile != null && itemsList != null
                        && pdfViewer.PageSettingsLayoutMobile.ScrollableToolbar != null
                        && pdfViewer.PageSettingsLayoutMobile.ScrollableToolbar.Items != null
                        && pdfViewer.MoreOptionToolbarViewMobile != null
                        && moreItemList?.Count > 0)
                    {
                        for (int i = 0; i < itemsList.Count(); i++)
                        {
                            var item = itemsList?[i].View;
                            if (item != null)
                            {
                                var mainView = pdfViewer.PageSettingsLayoutViewMobile;
                                mainView.HeightRequest += item.HeightRequest;
                            }
                        }
                        var mainView1 = pdfViewer.PageSettingsLayoutViewMobile;
                        mainView1.HeightRequest += ToolbarConstants.ToolbarPaddingHeight;
                    }
                    // The page-layout toolbar becomes the container's content; the container is
                    // added to the toolbar grid and the current layout mode is selected.
                    if (pdfViewer != null && pdfViewer.PageSettingsLayoutMobile != null)
                    {
                        pdfViewer.PageSettingsLayoutViewMobile.VerticalOptions = LayoutOptions.Start;
                        pdfViewer.PageSettingsLayoutViewMobile.Content = pdfViewer.PageSettingsLayoutMobile.ScrollableToolbar;
                        pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.PageSettingsLayoutViewMobile);
                        pdfViewer.PageSettingsLayoutMobile.UpdateSelection();
                    }
                }
                else
                {
                    // Later taps toggle the page-settings container and update its selection.
                    if (pdfViewer != null && pdfViewer.PageSettingsLayoutViewMobile != null)
                    {
                        pdfViewer.PageSettingsLayoutViewMobile.IsVisible = !pdfViewer.PageSettingsLayoutViewMobile.IsVisible;
                        pdfViewer.PageSettingsLayoutMobile.UpdateSelection();
                    }
                }
                // Search and zoom pop-ups are closed whenever page settings is tapped.
                if (pdfViewer?.SearchToolbarViewMobile?.ScrollableToolbar != null)
                {
                    pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                }
                if (pdfViewer?.ZoomModeViewMobile != null)
                {
                    pdfViewer.ZoomModeViewMobile.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Enabled: the more-options container gets a transparent background and 12-unit side
        /// padding. Disabled: only the side padding returns to zero; the background is left as it
        /// is. Nothing happens while that container does not exist.
        /// </summary>
        private void OnMoreOptionToolbarLiquidGlassEffectChanged(object sender, bool enabled)
        {
            if(enabled)
            {
                if(pdfViewer != null && pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.Background = Colors.Transparent;
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.Padding = new Thickness(12, 8, 12, 8);
                }
            }
            else 
            {
                if(pdfViewer != null && pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.Padding = new Thickness(0, 8, 0, 8);
                }
            }
        }

        /// <summary>
        /// Shows or hides the top toolbar grid, and collapses row 0 of the viewer's toolbar grid to
        /// height 0 or restores it to 64. Nothing changes unless both grids exist. ToolbarGridView
        /// must have at least one row definition.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            if (pdfViewer?.ToolbarGridView != null && pdfViewer.TopToolbarGridViewMobile != null)
            {
                pdfViewer.TopToolbarGridViewMobile.IsVisible = isVisible;
                if (!isVisible)
                {
                    pdfViewer.ToolbarGridView.RowDefinitions[0].Height = new GridLength(0);
                }
                else
                {
                    pdfViewer.ToolbarGridView.RowDefinitions[0].Height = new GridLength(64);
                }
            }
        }
        /// <summary>
        /// Rebuilds the scrollable toolbar's items with a new item at index i. The index bands
        /// assume items are ordered leading, then centre, then trailing. Only SfToolbarItem entries
        /// are copied, and the result replaces Items with a new collection instead of changing it
        /// in place.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (this.ScrollableToolbar?.Items == null) return;
            var allItems = this.ScrollableToolbar?.Items?.OfType<SfToolbarItem>().ToList() ?? new List<SfToolbarItem>();
            int leadingCount = allItems.Count(x => x.Alignment == ToolbarItemAlignment.Leading);
            int centerCount = allItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);
            var newItem = new SfToolbarItem()
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name
            };
            // Example with 2 leading, 0 centre and 5 trailing items. i = 1 inserts a Leading item
            // at 1. i = 2 inserts a Trailing item at 2. A negative i appends a Centre item at the
            // end. An i beyond the item count makes List.Insert throw ArgumentOutOfRangeException.
            if (i < 0)
            {
                newItem.Alignment = ToolbarItemAlignment.Center;
                allItems.Add(newItem);
            }
            else if (i < leadingCount)
            {
                newItem.Alignment = ToolbarItemAlignment.Leading;
                allItems.Insert(i, newItem);
            }
            else if (i < leadingCount + centerCount)
            {
                newItem.Alignment = ToolbarItemAlignment.Center;
                allItems.Insert(i, newItem);
            }
            else
            {
                newItem.Alignment = ToolbarItemAlignment.Trailing;
                allItems.Insert(i, newItem);
            }
            this.ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(allItems);
        }
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {    

        }
    }    
}
