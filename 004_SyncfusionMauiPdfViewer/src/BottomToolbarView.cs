/*
 * Builds the mobile bottom annotation toolbar and routes its taps to the owning PDF viewer. The
 * constructor maps nine item names to icon glyphs. AddItems turns each entry into a centered icon
 * in ScrollableToolbar and also registers it in Items. Then the tap and touch handlers are
 * attached and every centered icon is disabled until EnableBottomToolbarIcons runs. Each tap
 * creates the matching secondary toolbar or dialog on first use, sets the viewer's AnnotationMode
 * and hides the other mobile panels. The isRedactionCustomVisibleChanged flag links the Stamps,
 * Signature and Redaction taps. DisposeItem detaches everything and nulls the viewer, so the
 * instance cannot be reused afterwards.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a Bottom View.
    /// </summary>
    internal class BottomToolbarView : Toolbar
    {
        #region Fields

        /// <summary>
        /// Owning viewer whose panels, toolbars and modes every handler reads and changes.
        /// DisposeItem sets it to null, which is why BottomToolbar_Tapped returns early when it is
        /// null.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Represents the currently touched toolbar icon view.
        /// </summary>
        private Microsoft.Maui.Controls.View iconView;

        private bool isScrollable = false;
        private double scrollX = 0;
        /// <summary>
        /// Set by a Stamps or Signature tap when it hides the redaction toolbar because that
        /// toolbar was the viewer's previous one. The next Redaction tap still toggles the bar but
        /// skips RenderToolbarView once, then clears the flag.
        /// </summary>
        private bool isRedactionCustomVisibleChanged = false;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="BottomToolbarView "/> class.
        /// </summary>
        /// <param name="pdfviewer">The used pdf viewer.</param>
        internal BottomToolbarView(SfPdfViewer pdfviewer)
        {
            // AddItems prefixes every automation id with Name, so Name must be assigned before
            // AddItems runs; for example "BottomToolbar" plus "Ink" gives "BottomToolbarInk".
            Name = "BottomToolbar";
            pdfViewer = pdfviewer;
            Items = new ToolbarItemCollection(this);
            // Each key becomes the item Name that BottomToolbar_Tapped compares against, and the
            // resource key GetTooltipText looks up. Renaming a key therefore means changing the
            // matching tag test in the tap handler and the localized resource.
            Dictionary<string, string> ToolbarIconsItems = new Dictionary<string, string>();
            ToolbarIconsItems.Add("TextMarkups", ToolbarMaterialFontName.TextMarkup);
            ToolbarIconsItems.Add("FreeText", ToolbarMaterialFontName.FreeText);
            ToolbarIconsItems.Add("Ink", ToolbarMaterialFontName.Ink);
            ToolbarIconsItems.Add("InkEraser", ToolbarMaterialFontName.Eraser);
            ToolbarIconsItems.Add("Shapes", ToolbarMaterialFontName.Shape);
            ToolbarIconsItems.Add("Stamps", ToolbarMaterialFontName.Stamp);
            ToolbarIconsItems.Add("Redaction", ToolbarMaterialFontName.PageEdit);
            ToolbarIconsItems.Add("Signature", ToolbarMaterialFontName.Signature);
            ToolbarIconsItems.Add("StickyNote", ToolbarMaterialFontName.Notes);
            AddItems(ToolbarIconsItems);
            // The handlers and styling are attached only when the base class has created
            // ScrollableToolbar; without it the icons are still recorded in Items but nothing
            // responds to taps.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
                ScrollableToolbar.Tapped += BottomToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += BottomToolbar_Touch;
                // The tooltip position is forced to Top so tooltips open above the icons, which
                // sit at the bottom edge of the viewer.
                if (pdfViewer.TooltipSettings != null)
                {
                    ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
                    ScrollableToolbar.ToolTipSettings.ToolTipPosition = ToolbarRelativePosition.Top;
                }
            }

            // Every centered icon starts disabled, and nothing in this class enables them except
            // EnableBottomToolbarIcons.
            DisableBottomToolbarIcons();
        }

        #region Events
        /// <summary>
        /// Invokes when the size of the shared view is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ScrollableToolbar_SizeChanged(object? sender, EventArgs e)
        {
            // Spreads the centered icons across the viewer width. The margin for each side of an
            // icon is (viewer width minus the summed icon widths) divided by the icon count, then
            // by 2. For example, nine icons totalling 360 on a 1000-wide viewer give (1000 − 360)
            // / 9 / 2 ≈ 35.6 on the left and right of each icon.
            if (pdfViewer != null && pdfViewer.ToolbarGridView != null && ScrollableToolbar != null)
            {
                double contentWidth = 0;
                if (ScrollableToolbar != null && ScrollableToolbar.ToolbarLayout != null)
                {
                    // This is the measured width of everything in the toolbar layout. It decides
                    // whether the icons already overflow the viewer.
                    contentWidth = ScrollableToolbar.ToolbarLayout.GetContentSize().Width;
                }

                // Adds ToolbarConstants.IconSize once for each centered item, whatever its real
                // view width.
                double end = 0;
                if (ScrollableToolbar?.Items != null)
                {
                    // Calculate width of items that are aligned to Alignment.Center
                    foreach (var item in ScrollableToolbar.Items)
                    {
                        if (item != null && item.Alignment == ToolbarItemAlignment.Center)
                        {
                            end += ToolbarConstants.IconSize;
                        }
                    }
                }

                // Fallback used when there are no centered items, so the division below never runs
                // with a zero count.
                double marginThreshold = 12;

                if (ScrollableToolbar != null && ScrollableToolbar.Items?.Count > 0)
                {
                    var centerItems = ScrollableToolbar
                        ?.Items.OfType<SfToolbarItem>()
                        .Where(item => item.Alignment == ToolbarItemAlignment.Center)
                        .ToList();
                    // Adjust marginThreshold by dividing by the center alignment items after subtracting their icon widths
                    if (centerItems != null && centerItems.Count() > 0)
                    {
                        marginThreshold = (pdfViewer.Width - end) / centerItems.Count() / 2;
                    }

                    if (centerItems != null)
                    {
                        foreach (var item in centerItems)
                        {
                            if (item.View == null)
                            {
                                continue;
                            }

                            // When the content is wider than the viewer, the fixed default margins
                            // from AddItems are restored: 40 horizontal and 12 vertical on
                            // tablets, 12 all round on phones.
                            if (contentWidth > pdfViewer.Width)
                            {
                                // Adjust margin when content width exceeds pdf viewer width
                                item.View.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(40, 12, 40, 12) : new Thickness(12);
                            }
                            else
                            {
                                // Adjust horizontal margin based on marginThreshold for center alignment items
                                item.View.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(marginThreshold, item.View.Margin.Top, marginThreshold, item.View.Margin.Bottom) : new Thickness(40, 12, 40, 12);
                            }
                        }
                    }
                }
            }
        }

        private void ScrollableToolbar_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            scrollX = e.ScrollX;
            isScrollable = e.ScrollX >= 0;
        }

        /// <summary>
        /// Unsubscribing the event.
        /// </summary>
        internal void DisposeItem()
        {
            // Handlers come off first so no tap or touch reaches the handlers while the views are
            // being torn down. Removing a handler that was never attached does nothing.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= BottomToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= BottomToolbar_Touch;
                ScrollableToolbar.ScrollChanged -= ScrollableToolbar_ScrollChanged;
                ScrollableToolbar.SizeChanged -= ScrollableToolbar_SizeChanged;
            }

            // Picks the dialog by device idiom in the same way as the Stamps branch of
            // BottomToolbar_Tapped, which is where OnCustomStampCreated was subscribed.
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                if (pdfViewer?.CustomStampViewDialog != null)
                {
                    pdfViewer.CustomStampViewDialog.CustomStampCreated -= OnCustomStampCreated;
                }
            }
            else
            {
                if (pdfViewer?.CustomStampViewDialogMobile != null)
                {
                    pdfViewer.CustomStampViewDialogMobile.CustomStampCreated -= OnCustomStampCreated;
                }
            }
            // Cleanup ScrollableToolbar items
            if (ScrollableToolbar?.Items != null)
            {

                // Only items that still hold a view are processed. Each is disposed, then the
                // handlers of its overflow, default and current views are disconnected, and the
                // references are dropped.
                for (var i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View?.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            // After the items, the collection and children are cleared. The platform handler is
            // disconnected and detached before Dispose, then the field is nulled.
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            if (ScrollableToolbar != null) ScrollableToolbar.Handler = null;
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;

            ////Cleanup FixedToolbar items
            if (FixedToolbar?.Items != null)
            {
                for (var i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View?.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;

            ////Cleanup OverlayToolbar items
            if (OverlayToolbar?.Items != null)
            {
                for (var i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.MoreItemView?.DisconnectHandlers();
                        item.DefaultView?.DisconnectHandlers();
                        item.View?.DisconnectHandlers();
                        item.MoreItemView = null;
                        item.DefaultView = null;
                        item.View = null;
                    }
                }
            }
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar = null;

            FixedToolbarView = null;
            iconView = null;

            // Handle 'Items' collection disposal:
            var itemsCopy = Items?.toolbarItems?.ToList();
            if (itemsCopy != null)
            {
                foreach (var toolbarItem in itemsCopy)
                {
                    // Remove item from collection if required
                    Items?.Remove(toolbarItem);
                    // Disconnect handlers of the item view
                    toolbarItem?.View?.DisconnectHandlers();
                }
                itemsCopy.Clear();
            }

            // Remove toolbarItems
            Items?.toolbarItems.Clear();
            // From here on Items, Name and pdfViewer are null, so the instance must not be reused.
            // Any event that still arrives is stopped by the null check on pdfViewer in
            // BottomToolbar_Tapped.
            Items = null;

            Name = null;
            pdfViewer = null;
        }

        #endregion
        #region Methods
        /// <summary>
        /// Initializes the items.
        /// </summary>
        internal void AddItems(Dictionary<string, string> ToolbarIconsItems)
        {
            // For each entry, the same icon view is placed in two collections: a centered
            // SfToolbarItem in ScrollableToolbar, and a ToolbarItem wrapper in Items. Its margin
            // depends on idiom: 40 horizontal and 12 vertical on tablets, 12 all round on phones.
            foreach (KeyValuePair<string, string> entry in ToolbarIconsItems)
            {
                ToolbarButtonIcon icon = new ToolbarButtonIcon(entry.Value);
                icon.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(40, 12, 40, 12) : new Thickness(12);
                var tooltipText = GetTooltipText(entry.Key);
                ScrollableToolbar?.Items?.Add(new SfToolbarItem
                {
                    View = icon,
                    Alignment = ToolbarItemAlignment.Center,
                    Name = entry.Key,
                    ToolTipText = tooltipText
                });
                // The automation id doubles as the semantic description, for example
                // "BottomToolbarStamps" for the Stamps icon.
                string automationId = Name + entry.Key;
                icon.AutomationId = automationId;
                SemanticProperties.SetDescription(icon, automationId);
                ToolbarItem toolbarItem = new ToolbarItem(icon, entry.Key);
                // Items is filled even when ScrollableToolbar is null, because only the
                // ScrollableToolbar add is guarded by the null check.
                Items?.AddExistingItem(toolbarItem);
            }
        }

        private string GetTooltipText(string name)
        {
            // If the localized lookup returns null or empty, the raw key is shown instead, so
            // "InkEraser" would appear verbatim when no resource exists.
            var tooltipText = SfPdfViewerResources.GetLocalizedString(name);
            if (string.IsNullOrEmpty(tooltipText))
            {
                tooltipText = name;
            }
            return tooltipText;
        }

        /// <summary>
        /// Disables the bottom toolbar icons.
        /// </summary>
        public void DisableBottomToolbarIcons()
        {
            // Only centered SfToolbarItem views are disabled; Start and End items and items
            // without a view are left as they are.
            if (ScrollableToolbar?.Items != null)
            {
                for (var i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] != null && ScrollableToolbar.Items[i].Alignment == ToolbarItemAlignment.Center)
                    {
                        if (ScrollableToolbar.Items[i] is SfToolbarItem sharedViewToolBarItems && sharedViewToolBarItems.View != null)
                        {
                            sharedViewToolBarItems.View.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the bottom toolbar icons.
        /// </summary>
        public void EnableBottomToolbarIcons()
        {
            // Mirror of DisableBottomToolbarIcons. It re-enables exactly the same set of centered
            // SfToolbarItem views.
            if (ScrollableToolbar?.Items != null)
            {
                for (var i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] != null && ScrollableToolbar.Items[i].Alignment == ToolbarItemAlignment.Center)
                    {
                        if (ScrollableToolbar.Items[i] is SfToolbarItem sharedViewToolBarItems && sharedViewToolBarItems.View != null)
                        {
                            sharedViewToolBarItems.View.IsEnabled = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Gives touch feedback. The previously touched icon is reset to transparent before the new
        /// one is taken, so only one icon is ever highlighted. For example, a pointer entering Ink
        /// paints it with the pressed color; moving to Shapes clears Ink first.
        /// </summary>
        private void BottomToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (iconView != null)
            {
                // Views that carry a Style are never recoloured, so their style-defined background
                // stays in effect.
                if (iconView != null && iconView.Style == null)
                {
                    iconView.BackgroundColor = Colors.Transparent;
                }
            }
            this.iconView = e?.ToolbarItem?.View;
            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Entered)
            {
                if (iconView != null && iconView.Style == null)
                {
                    iconView.BackgroundColor = pdfViewer?.MobileToolbarIconIsPressedColor;
                }
            }
            else if (iconView != null)
            {
                if (iconView != null && iconView.Style == null)
                {
                    iconView.BackgroundColor = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Tapped event in bottom toolbar.
        /// </summary>
        /// <param name="sender">Object that raises the tapped event.</param>
        /// <param name="e">Event arguments for the tapped event.</param>
        private void BottomToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // The item Name set in AddItems selects the branch. A nameless item, or a tap after
            // DisposeItem has nulled the viewer, does nothing.
            string? tag = e.NewToolbarItem?.Name;
            if (tag == null || pdfViewer == null)
            {
                return;
            }
            if (e?.NewToolbarItem?.View != null)
            {
                // The tapped view's accessible name is set to its tag on every tap.
                e.NewToolbarItem.View.SetAccessibility(tag, "", SemanticHeadingLevel.None);
            }
            // The annotation branches share one pattern. The secondary toolbar is created and
            // added to Toolbars only on the first tap, AnnotationMode is set, and the more-options
            // panel is hidden. RenderToolbarView then shows the secondary toolbar, and the page
            // settings, zoom and search panels are hidden.
            if (tag.Equals("TextMarkups"))
            {
                // TextMarkups, Shapes, Stamps and Redaction close the signature dialog first.
                // FreeText, Ink, InkEraser and StickyNote do not.
                pdfViewer.CloseSignatureDialog();
                if (pdfViewer.TextMarkupToolbarViewMobile == null)
                {
                    pdfViewer.TextMarkupToolbarViewMobile = new TextMarkupToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.TextMarkupToolbarViewMobile);
                }
                // Markup and shape taps leave AnnotationMode at None. FreeText, Ink, InkEraser and
                // StickyNote switch straight into their own mode.
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.TextMarkupToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (tag.Equals("FreeText"))
            {
                if (pdfViewer.FreeTextEditToolbarViewMobile == null)
                {
                    pdfViewer.FreeTextEditToolbarViewMobile = new FreeTextSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.FreeTextEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.FreeText;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.FreeTextEditToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (tag.Equals("Ink"))
            {
                if (pdfViewer.InkEditToolbarViewMobile == null)
                {
                    pdfViewer.InkEditToolbarViewMobile = new InkSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.InkEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Ink;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.InkEditToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (tag.Equals("InkEraser"))
            {
                if (pdfViewer.EraserEditToolbarViewMobile == null)
                {
                    pdfViewer.EraserEditToolbarViewMobile = new EraserSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.EraserEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.InkEraser;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.EraserEditToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (tag.Equals("Shapes"))
            {
                pdfViewer.CloseSignatureDialog();
                if (pdfViewer.ShapeAnnotationsToolbarViewMobile == null)
                {
                    pdfViewer.ShapeAnnotationsToolbarViewMobile = new ShapeAnnotationsToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.ShapeAnnotationsToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.ShapeAnnotationsToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (tag.Equals("Stamps"))
            {
                pdfViewer.CloseSignatureDialog();
                if (pdfViewer.StampEditToolbarViewMobile == null)
                {
                    pdfViewer.StampEditToolbarViewMobile = new StampSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.StampEditToolbarViewMobile);
                }
                // The stamp dialog is created once, spans three grid rows, is added to
                // ToolbarGridView hidden, and is marked as added at once.
                if (pdfViewer.StampViewDialogMobile == null)
                {
                    pdfViewer.StampViewDialogMobile = new StampViewDialog(pdfViewer);
                    pdfViewer.StampViewDialogMobile.IsAddedInView = true;
                    Grid.SetRowSpan(pdfViewer.StampViewDialogMobile, 3);
                    pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.StampViewDialogMobile);
                    pdfViewer.StampViewDialogMobile.IsVisible = false;
                }
                // Tablets get CustomStampDialog and phones get CustomStampDialogMobile. Either one
                // is created and subscribed to OnCustomStampCreated only once, and DisposeItem
                // unsubscribes the same one. The phone dialog receives the liquid-glass setting
                // only when it is created.
                if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                {
                    if (pdfViewer.CustomStampViewDialog == null)
                    {
                        pdfViewer.CustomStampViewDialog = new CustomStampDialog(pdfViewer);
                        pdfViewer.CustomStampViewDialog.CustomStampCreated += OnCustomStampCreated;
                    }
                }
                else
                {

                    if (pdfViewer.CustomStampViewDialogMobile == null)
                    {
                        pdfViewer.CustomStampViewDialogMobile = new CustomStampDialogMobile(pdfViewer);
                        pdfViewer.CustomStampViewDialogMobile.CustomStampCreated += OnCustomStampCreated;
                        pdfViewer.CustomStampViewDialogMobile.SetLiquidGalssEffect(pdfViewer.EnableLiquidGlassEffect);
                    }
                }
                // The dialog is marked as added when it is created, so this branch runs only if
                // IsAddedInView has been cleared elsewhere. Otherwise each tap toggles the dialog.
                // The first tap shows it with mode Stamp, and the second hides it with mode None.
                if (!pdfViewer.StampViewDialogMobile.IsAddedInView)
                {
                    pdfViewer.AnnotationMode = AnnotationMode.Stamp;
                    pdfViewer.StampViewDialogMobile.IsAddedInView = true;
                }
                else
                {
                    pdfViewer.StampViewDialogMobile.IsVisible = !pdfViewer.StampViewDialogMobile.IsVisible;
                    pdfViewer.AnnotationMode = (pdfViewer.StampViewDialogMobile.IsVisible) ? AnnotationMode.Stamp : AnnotationMode.None;
                }
                // If the redaction toolbar was the previously shown toolbar, it is hidden and the
                // flag is set, so the next Redaction tap toggles without calling
                // RenderToolbarView.
                if (pdfViewer.RedactionIconsViewMobile != null && pdfViewer.previousToolbar != null && pdfViewer.previousToolbar == pdfViewer.RedactionIconsViewMobile.ScrollableToolbar)
                {
                    pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible = false;
                    isRedactionCustomVisibleChanged = true;

                }
            }
            else if (tag.Equals("Redaction"))
            {
                // The redaction toolbar is created and added to Toolbars once. The mode is always
                // reset to None before its bar is shown or hidden.
                pdfViewer.CloseSignatureDialog();
                if (pdfViewer.RedactionIconsViewMobile == null)
                {
                    pdfViewer.RedactionIconsViewMobile = new RedactionIconsToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.RedactionIconsViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.None;
                // This checks the visibility of the redaction view itself; the visibility of its
                // ScrollableToolbar is what gets toggled below.
                if (pdfViewer.RedactionIconsViewMobile.IsVisible && pdfViewer.RedactionIconsViewMobile.ScrollableToolbar != null)
                {
                    if (!pdfViewer.RedactionIconsViewMobile.IsAddedInView)
                    {
                        pdfViewer.RedactionIconsViewMobile.IsAddedInView = true;
                        // On the first show, the bar is anchored to the bottom at height 64 across
                        // three rows. Its bottom margin of 64 matches the row height
                        // ChangeVisibility gives row 2, so the bar sits just above this bottom
                        // toolbar.
                        pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.VerticalOptions = LayoutOptions.End;
                        pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.HeightRequest = 64;
                        Grid.SetRowSpan(pdfViewer.RedactionIconsViewMobile.ScrollableToolbar, 3);
                        pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.Margin = new Thickness(0, 0, 0, 64);
                        pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.RedactionIconsViewMobile.ScrollableToolbar);
                        pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible = true;
                    }
                    //If already added, toggle visibility.
                    else if (pdfViewer.RedactionIconsViewMobile.ScrollableToolbar != null)
                    {
                        pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible = !pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible;
                    }
                    
                    if (pdfViewer.RedactionIconsViewMobile.ScrollableToolbar != null )
                    {
                        // The flag suppresses rendering for exactly one Redaction tap and is then
                        // cleared, whichever way the bar was toggled.
                        if(!isRedactionCustomVisibleChanged)
                            pdfViewer.RenderToolbarView(pdfViewer.RedactionIconsViewMobile, pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible);
                        isRedactionCustomVisibleChanged = false;
                    }
                }
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                // Whenever the redaction bar ends up hidden, the viewer's redaction state is
                // reset.
                if (pdfViewer.RedactionIconsViewMobile.ScrollableToolbar != null && !pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible)
                {
                    pdfViewer.ResetRedactionManager();
                    pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                // When the bar is showing, its buttons are synced with the viewer. Delete is
                // enabled only with a selected mark, and Apply only when at least one mark exists.
                // Area or Text is highlighted according to RedactionMode, using the desktop
                // pressed color cast to Brush.
                if (pdfViewer.RedactionIconsViewMobile.ScrollableToolbar != null && pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible)
                {
                    if (pdfViewer.RedactionIconsViewMobile.DeleteButton != null)
                    {
                        if (pdfViewer.SelectedRedactionMark != null)
                            pdfViewer.RedactionIconsViewMobile.DeleteButton.IsEnabled = true;
                        else
                            pdfViewer.RedactionIconsViewMobile.DeleteButton.IsEnabled = false;
                    }
                    if (pdfViewer.RedactionIconsViewMobile.ApplyButton != null)
                    {
                        if (pdfViewer.RedactionMarks != null && pdfViewer.RedactionMarks.Count > 0)
                            pdfViewer.RedactionIconsViewMobile.ApplyButton.IsEnabled = true;
                        else
                            pdfViewer.RedactionIconsViewMobile.ApplyButton.IsEnabled = false;
                    }
                    if (pdfViewer.RedactionIconsViewMobile.AreaMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Rect)
                            pdfViewer.RedactionIconsViewMobile.AreaMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            pdfViewer.RedactionIconsViewMobile.AreaMarkButton.Background = Brush.Transparent;
                    }
                    if (pdfViewer.RedactionIconsViewMobile.TextMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Text)
                            pdfViewer.RedactionIconsViewMobile.TextMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            pdfViewer.RedactionIconsViewMobile.TextMarkButton.Background = Brush.Transparent;
                    }
                }
            }
            else if (tag.Equals("StickyNote"))
            {
                // Same pattern as the other annotation branches, plus a localized toast that tells
                // the user how to place a note.
                if (pdfViewer.StickyNoteEditToolbarViewMobile == null)
                {
                    pdfViewer.StickyNoteEditToolbarViewMobile = new StickyNoteSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.StickyNoteEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.StickyNote;
                pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStickyNoteToastMessage"), LayoutOptions.Center);
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.StickyNoteEditToolbarViewMobile, true);
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
            }
            // This is a separate if rather than part of the else-if chain. Tags are distinct, so
            // at most one branch runs per tap.
            if (tag.Equals("Signature"))
            {
                // Signature turns off annotation mode, hides the stamp dialog and toggles the
                // signature view. If the redaction toolbar was the previous toolbar, it also
                // resets redaction and sets the flag, as Stamps does.
                pdfViewer.AnnotationMode = AnnotationMode.None;
                if (pdfViewer.StampViewDialogMobile != null) pdfViewer.StampViewDialogMobile.IsVisible = false;
                pdfViewer.ToggleSignatureViewVisibility();
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.PageSettingsLayoutViewMobile != null) pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;
                if (pdfViewer.ZoomModeViewMobile != null) pdfViewer.ZoomModeViewMobile.IsVisible = false;
                if (pdfViewer.SearchToolbarViewMobile != null && pdfViewer.SearchToolbarViewMobile.ScrollableToolbar != null) pdfViewer.SearchToolbarViewMobile.ScrollableToolbar.IsVisible = false;
                if (pdfViewer.RedactionIconsViewMobile != null && pdfViewer.previousToolbar != null && pdfViewer.previousToolbar == pdfViewer.RedactionIconsViewMobile.ScrollableToolbar)
                {
                    pdfViewer.ResetRedactionManager();
                    pdfViewer.RedactionIconsViewMobile.ScrollableToolbar.IsVisible = false;
                    isRedactionCustomVisibleChanged = true;
                }
            }
        }

        /// <summary>
        /// Runs as an async void event handler when either custom stamp dialog reports a new stamp.
        /// It captures the stamp view as a PNG and turns it into a StandardStamps record. The
        /// record is appended to both stamp lists, the dialog is hidden and stamp placement mode
        /// starts. Nothing happens when there are no event args or no stamp view.
        /// </summary>
        private async void OnCustomStampCreated(object? sender,CustomStampEventArgs e)
        {
            // A missing label falls back to an empty Label, so the text and color reads below
            // never dereference null.
            var labelText = e?.CustomStampLabel ?? new Label();
            var stampStream = new MemoryStream();
            var image = new StampImage();
            var shape = new RoundRectangle { CornerRadius = 0 };
            if (e?.StampView != null)
            {
                // Square corners are applied before the capture, so the captured image has square
                // corners.
                e.StampView.StrokeShape = shape;
            }
            if (e != null && e.StampView != null)
            {
                var result = await e.StampView.CaptureAsync();
                if (result != null)
                {
                   // The capture is written into stampStream as PNG at quality 100 and rewound, so
                   // whoever reads ImageStream starts at byte zero.
                   await result.CopyToAsync(stampStream, ScreenshotFormat.Png, 100);
                    stampStream.Position = 0;
                    image.ImageStream = stampStream;
                    // A second PNG stream is opened from the same capture. That one stream object
                    // backs both the image Source and the stamp record's StampImageStream.
                    var streamFromScreenshot = await result.OpenReadAsync(ScreenshotFormat.Png, 100);
                    image.Source = ImageSource.FromStream(() => streamFromScreenshot);
                    image.HeightRequest = 50;
                    image.Aspect = Aspect.AspectFit;
                    image.HorizontalOptions = LayoutOptions.Start;
                    image.Margin = new Thickness(5);
                    if (pdfViewer != null)
                    {
                        // The border height is fixed at 36, while the border width and background
                        // come from the captured view. The label's text color serves both as the
                        // text color and as the border color.
                        pdfViewer.CreatedCustomStamp = new StandardStamps() { BorderBackground = e?.StampView?.BackgroundColor, LabelText = labelText.Text, LabelTextColor=labelText.TextColor, 
                            BorderHeight = 36, BorderColor=labelText.TextColor, BorderWidth=e?.StampView?.Width, StampImageStream = streamFromScreenshot };
                        // The new stamp is appended to both the mobile stamp dialog's list and the
                        // custom stamp list view, and each is flagged as holding a custom stamp
                        // when it exists.
                        pdfViewer.StampViewDialogMobile?.StampsData?.CustomStampItems?.Add(pdfViewer.CreatedCustomStamp);
                        if (pdfViewer.StampViewDialogMobile != null)
                            pdfViewer.StampViewDialogMobile.CustomStamp = true;
                        pdfViewer.CustomStampListView?.StampsData?.CustomStampItems?.Add(pdfViewer.CreatedCustomStamp);
                        if (pdfViewer.CustomStampListView != null)
                            pdfViewer.CustomStampListView.CustomStamp = true;
                        // The viewer is notified before the sending modal is hidden. A sender that
                        // is not a View is left untouched.
                        var modal = sender as View;
                        if (modal != null)
                        {
                            pdfViewer.OnCustomStampModalViewDisappearing(EventArgs.Empty);
                            modal.IsVisible = false;
                        }
                        pdfViewer.AnnotationMode = AnnotationMode.Stamp;
                        // The English text is used only when the localized lookup returns null.
                        pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStampToastMessage") ?? "Tap to add the stamp", LayoutOptions.Center);
                    }
                }
            }
        }

        /// <summary>
        /// Hiding removes the toolbar from the grid, collapses row 2 to height 0 and hides both
        /// scroll indicators. Showing restores row 2 to 64, and shows the bottom grid only while
        /// the viewer's ShowToolbars is true.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            if (ScrollableToolbar != null) ScrollableToolbar.IsVisible = isVisible;
            if (pdfViewer?.ToolbarGridView != null)
            {
                if (!isVisible)
                {
                    if (pdfViewer.ScrollableIndicatorEnd != null) pdfViewer.ScrollableIndicatorEnd.IsVisible = isVisible;
                    if (pdfViewer.ScrollableIndicatorStart != null && pdfViewer.ScrollableIndicatorStart.IsVisible) pdfViewer.ScrollableIndicatorStart.IsVisible = isVisible;
                    pdfViewer.ToolbarGridView.Children.Remove(ScrollableToolbar);
                    pdfViewer.ToolbarGridView.RowDefinitions[2].Height = new GridLength(0);
                }
                else
                {
                    pdfViewer.ToolbarGridView.RowDefinitions[2].Height = new GridLength(64);
                    if (pdfViewer.BottomToolbarGridViewMobile != null && pdfViewer.ShowToolbars)
                        pdfViewer.BottomToolbarGridViewMobile.IsVisible = isVisible;
                }
            }
        }

        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // Rebuilds the collection instead of inserting in place. The current SfToolbarItem
            // entries are snapshotted, the new item is placed into the snapshot, and a fresh
            // ObservableCollection is assigned. The rebuilt collection holds only SfToolbarItem
            // entries.
            if (ScrollableToolbar?.Items == null) return;

            var existingItems = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            int leadingCount = existingItems.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            int endCount = existingItems.Count(x => x.Alignment == ToolbarItemAlignment.End);

            var newSfItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name
            };

            // A non-negative index must not exceed the number of existing items, or List.Insert
            // throws ArgumentOutOfRangeException. For example, with no Start items and nine
            // centered ones, i = 3 inserts a centered item at position 3.
            if (i >= 0)
            {
                if (i < leadingCount)
                {
                    newSfItem.Alignment = ToolbarItemAlignment.Start;
                    existingItems.Insert(i, newSfItem);
                }
                else if (i < endCount)
                {
                    newSfItem.Alignment = ToolbarItemAlignment.End;
                    existingItems.Insert(i, newSfItem);
                }
                else
                {
                    newSfItem.Alignment = ToolbarItemAlignment.Center;
                    existingItems.Insert(i, newSfItem);
                }
            }
            else
            {
                // Else, append the item
                newSfItem.Alignment = ToolbarItemAlignment.End;
                existingItems.Add(newSfItem);
            }

            // Assign updated collection
            ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(existingItems);
        }

        
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }
        #endregion
    }
}
