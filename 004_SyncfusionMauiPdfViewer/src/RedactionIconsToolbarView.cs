/*
 * Builds the mobile redaction toolbar and turns its taps into redaction actions on the owning PDF
 * viewer. The constructor maps six item keys to icon glyphs, creates a button for each, adds it to
 * the scrollable toolbar and to the base Items collection, and wires the tap, touch,
 * property-change and scroll handlers. A tap is routed by the item's key: the text and area keys
 * toggle the viewer's RedactionMode and repaint both mark buttons, the page and properties keys
 * open viewer dialogs, Apply shows a reusable warning dialog whose Redact event runs RedactAsync,
 * and Delete removes the selected mark. Two gradient grids placed in the viewer's ToolbarGridView
 * act as scroll hints and are shown or hidden from scroll offsets and visibility changes.
 * DisposeItem unhooks the handlers, detaches and drops every view, and clears the viewer
 * reference, after which the handlers that check pdfViewer do nothing.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Linq;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Maui.Sliders;
using System.ComponentModel;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.Core.Internals;
using System.Collections.Generic;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// A Toolbar subclass whose handlers all read and change state on the single pdfViewer
    /// reference given to the constructor. The four button properties are filled by AddItems and
    /// read by the tap, touch and property-change handlers to repaint or enable buttons.
    /// </summary>
    internal class RedactionIconsToolbarView : Toolbar
    {
        #region Private Fields

        /// <summary>
        /// The parent instance of the PDF viewer.
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// Indicates whether the mobile toolbar is now scrollable or not.
        /// </summary>
        private bool isScrollable;

        /// <summary>
        /// The horizontal scroll offset.
        /// </summary>
        private double scrollX;

        /// <summary>
        /// The scroll indicator which indicates the right part of the toolbar can be scrolled.
        /// </summary>
        internal Grid? ScrollableIndicatorEnd;

        /// <summary>
        /// The scroll indicator which indicates the left part of the toolbar can be scrolled.
        /// </summary>
        internal Grid? ScrollableIndicatorStart;

        /// <summary>
        /// The redaction apply warning dialog.
        /// </summary>
        private RedactionApplyWarningDialog? redactionApplyWarningDialog;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the text mark button.
        /// </summary>
        internal View? TextMarkButton { get; set; }


        /// <summary>
        /// Gets or sets the area mark button.
        /// </summary>
        internal View? AreaMarkButton { get; set; }

        /// <summary>
        /// Gets or sets the Delete Redaction button.
        /// </summary>
        internal View? DeleteButton { get; set; }

        /// <summary>
        /// Gets or sets the Apply Redaction button.
        /// </summary>
        internal View? ApplyButton { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionIconsToolbarView"/> class.
        /// </summary>
        /// <param name="pdfviewer">The parent instance of the PDF Viewer.</param>
        public RedactionIconsToolbarView(SfPdfViewer pdfviewer)
        {
            // Name is also the prefix of every item's automation id in AddItems, e.g.
            // "RedactionToolbar" + "Apply" gives "RedactionToolbarApply", and it becomes the
            // scrollable toolbar's AutomationId below.
            Name = "RedactionToolbar";
            pdfViewer = pdfviewer;
            // The keys are the item names that the tap and touch handlers compare against, so they
            // must match those string literals exactly; Dictionary.Add throws on a duplicate key.
            Dictionary<string, string> ToolbarIconsItems = new Dictionary<string, string>();
            // Items has to exist before AddItems runs, because AddItems registers each button with
            // Items?.AddExistingItem and the null-conditional call would skip that registration
            // without an error.
            Items = new ToolbarItemCollection(this);
            ToolbarIconsItems.Add("RedactText", ToolbarMaterialFontName.TextRedact);
            ToolbarIconsItems.Add("RedactArea", ToolbarMaterialFontName.AreaRedact);
            ToolbarIconsItems.Add("RedactPages", ToolbarMaterialFontName.PageRedact);
            ToolbarIconsItems.Add("Properties", ToolbarMaterialFontName.EditProperties);
            ToolbarIconsItems.Add("Apply", ToolbarMaterialFontName.CircleCheck);
            ToolbarIconsItems.Add("Delete", ToolbarMaterialFontName.Delete);
            // Besides adding the items, this call fills TextMarkButton, AreaMarkButton,
            // DeleteButton and ApplyButton, which the handlers wired below depend on.
            AddItems(ToolbarIconsItems);
            // ScrollableToolbar comes from the base Toolbar; when it is null the constructor
            // attaches no handlers and creates no scroll indicators, so taps on this toolbar have
            // no effect.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
                ScrollableToolbar.Tapped += RedactionIconsToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += RedactionIconsToolbar_Touch;
                ScrollableToolbar.PropertyChanged += ScrollableToolbar_PropertyChanged;
                // Must run after pdfViewer is assigned, since it reads the viewer's indicator
                // colour and grid, and while ScrollableToolbar exists, since it subscribes
                // ScrollChanged on it.
                ScrollableIndicator();
                if(pdfViewer.TooltipSettings != null )
                {
                    // The viewer's tooltip settings are used only when present; the position is
                    // then set so tooltips open to the left of the tapped item.
                    ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
                    ScrollableToolbar.ToolTipSettings.ToolTipPosition = ToolbarRelativePosition.Left;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the SizeChanged event of the scrollable mobile toolbar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The other arguments.</param>
        private void ScrollableToolbar_SizeChanged(object? sender, EventArgs e)
        {
            // Lays out the right-aligned items. AddItems adds every item as left-aligned, so only
            // items that AddItemInToolbar places on the right are adjusted here; with none, the
            // method changes nothing.
            if (pdfViewer != null && pdfViewer.ToolbarGridView != null && ScrollableToolbar != null)
            {
                double scrollToolbarWidth = 0;
                if (ScrollableToolbar != null && ScrollableToolbar.ToolbarLayout != null)
                {
                    // The width of all laid-out content, compared with the viewer width below to
                    // decide whether the row overflows and has to scroll.
                    scrollToolbarWidth = ScrollableToolbar.ToolbarLayout.GetContentSize().Width;
                }
                double fixedWidth = 0;
                if (ScrollableToolbar?.Items != null)
                {
                    foreach (var item in ScrollableToolbar.Items)
                    {
                        if (item != null && item.Alignment == ToolbarItemAlignment.Right)
                        {
                            // Each right-aligned item is counted as exactly one icon width,
                            // whatever its real size, so fixedWidth is the number of such items
                            // times IconSize.
                            fixedWidth += ToolbarConstants.IconSize;
                        }
                    }
                }
                // Default margin that is kept when there are no right-aligned items to divide the
                // free width between.
                var fixedToolbarMargin = 12.0d;
                if (ScrollableToolbar != null && ScrollableToolbar.Items.Count > 0)
                {
                    var fixedItems = ScrollableToolbar
                                         ?.Items
                                         .OfType<SfToolbarItem>()
                                         .Where(item => item.Alignment == ToolbarItemAlignment.Right)
                                         .ToList();
                    if (fixedItems != null && fixedItems.Count() > 0)
                    {
                        // Splits the width left over by the icons evenly between the right-aligned
                        // items, half on each side of each item; with a 400-wide viewer, two such
                        // items and fixedWidth 80, each side gets (400 - 80) / 2 / 2 = 80.
                        fixedToolbarMargin = (pdfViewer.Width - fixedWidth) / fixedItems.Count() / 2;
                    }
                    if (fixedItems != null)
                    {
                        foreach (var item in fixedItems)
                        {
                            if (item.View == null)
                                continue;
                            // When the content is wider than the viewer the row scrolls, so fixed
                            // margins are used instead of the even split: 40 horizontal and 12
                            // vertical on tablets, 12 on every side elsewhere.
                            if (scrollToolbarWidth > pdfViewer.Width)
                            {
                                item.View.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(40, 12, 40, 12) : new Thickness(12);
                            }
                            else
                            {
                                // Only tablets use the computed even margin, and they keep the
                                // item's existing top and bottom margins; phones always get 40
                                // horizontal and 12 vertical.
                                item.View.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(fixedToolbarMargin, item.View.Margin.Top, fixedToolbarMargin, item.View.Margin.Bottom) : new Thickness(40, 12, 40, 12);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the ScrollChanged event of the scrollable mobile toolbar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The other arguments.</param>
        private void ScrollableToolbar_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Keeps the latest horizontal offset reported by the scrollable toolbar.
            scrollX = e.ScrollX;
            isScrollable = e.ScrollX >= 0;
        }

        /// <summary>
        /// Gets the tooltip text.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The tooltip text.</returns>
        private string GetTooltipText(string name)
        {
            // Looks up the localized text for an item key and falls back to the key itself when
            // the lookup returns null or empty, so an unlocalized "Apply" still shows the tooltip
            // "Apply".
            string TooltipText = SfPdfViewerResources.GetLocalizedString(name);
            if (string.IsNullOrEmpty(TooltipText)) 
            {
                TooltipText = name;
            }
            return TooltipText;
        }

        /// <summary>
        /// Disposes the item.
        /// </summary>
        internal void DisposeItem()
        {
            // The warning dialog's handlers are removed before the reference is dropped, so a
            // dialog event raised later no longer reaches this instance.
            if (redactionApplyWarningDialog != null)
            {
                redactionApplyWarningDialog.RedactRequested -= RedactionApplyWarningDialog_RedactRequested;
                redactionApplyWarningDialog.CloseRequested -= RedactionApplyWarningDialog_CloseRequested;
                if (redactionApplyWarningDialog.WarningSettings != null) redactionApplyWarningDialog.WarningSettings = null;
                redactionApplyWarningDialog = null;
            }
            if (pdfViewer?.ToolbarGridView != null)
            {
                // The indicator grids were added to the viewer's grid in ScrollableIndicator; they
                // are removed here while the fields still hold them, because the fields are set to
                // null further down.
                pdfViewer.ToolbarGridView.Children?.Remove(ScrollableIndicatorStart!);
                pdfViewer.ToolbarGridView.Children?.Remove(ScrollableIndicatorEnd!);
            }
            if (ScrollableToolbar != null)
            {
                // Detaches every handler this class may have attached to the scrollable toolbar;
                // in C#, removing a handler that was never added has no effect.
                ScrollableToolbar.Tapped -= RedactionIconsToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= RedactionIconsToolbar_Touch;
                ScrollableToolbar.PropertyChanged -= ScrollableToolbar_PropertyChanged;
                ScrollableToolbar.ScrollChanged -= ScrollView_ScrollChanged;
                ScrollableToolbar.ScrollChanged -= ScrollableToolbar_ScrollChanged;
                ScrollableToolbar.SizeChanged -= ScrollableToolbar_SizeChanged;
                ScrollableToolbar.Padding = new Thickness(60, 0, 0, 0);
            }
            if (ScrollableToolbar?.Items != null)
            {
                // Each item view's platform handler is disconnected and the view dropped before
                // the item collection is cleared, so the native views are released along with the
                // items.
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.View.Handler?.DisconnectHandler();
                        item.View = null!;
                    }
                }
            }
            // Items and children are cleared first, then the platform handler is disconnected and
            // cleared, and only then is the toolbar disposed and its field set to null.
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            if (ScrollableToolbar != null) ScrollableToolbar.Handler = null;
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;

            // The fixed toolbar goes through the same steps: disconnect each item view, then
            // disconnect the toolbar, clear it and drop it.
            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.View.Handler?.DisconnectHandler();
                        item.View = null!;
                    }
                }
            }
            FixedToolbar?.Handler?.DisconnectHandler();
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;

            // The overlay toolbar is torn down in the same order as the fixed toolbar.
            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.View.Handler?.DisconnectHandler();
                        item.View = null!;
                    }
                }
            }
            OverlayToolbar?.Handler?.DisconnectHandler();
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar = null;
            FixedToolbarView = null;
            // The indicator grids are emptied and dropped only after they were taken out of the
            // viewer's grid above.
            ScrollableIndicatorEnd?.Children.Clear();
            ScrollableIndicatorEnd?.Clear();
            ScrollableIndicatorEnd = null;
            ScrollableIndicatorStart?.Children.Clear();
            ScrollableIndicatorStart?.Clear();
            ScrollableIndicatorStart = null;
            // From here on pdfViewer is null, so every handler that checks pdfViewer before acting
            // returns without doing anything.
            pdfViewer = null!;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the mobile toolbar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ScrollableToolbar_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the "Parent" and "IsVisible" property names; every other property
            // change on the scrollable toolbar passes through the switch and the checks below
            // untouched.
            switch (e.PropertyName)
            {
                case nameof(Parent):
                case nameof(IsVisible):
                    // In right-to-left layout only the start indicator is shown while the toolbar
                    // is visible; when it is hidden, both indicators are hidden.
                    if (pdfViewer != null && pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                    {
                        if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null)
                        {
                            if (ScrollableToolbar != null && ScrollableToolbar.IsVisible)
                            {
                                ScrollableIndicatorEnd.IsVisible = false;
                                ScrollableIndicatorStart.IsVisible = true;
                            }
                            else
                            {
                                ScrollableIndicatorEnd.IsVisible = false;
                                ScrollableIndicatorStart.IsVisible = false;
                            }
                        }
                    }
                    else
                    {
                        // In left-to-right layout the end indicator is shown only when this
                        // toolbar and the viewer's RedactionIconsViewMobile are both visible; in
                        // every other case both indicators are hidden.
                        if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null && pdfViewer != null && pdfViewer.RedactionIconsViewMobile != null)
                        {
                            if (ScrollableToolbar != null && ScrollableToolbar.IsVisible && pdfViewer.RedactionIconsViewMobile.IsVisible)
                            {
                                ScrollableIndicatorEnd.IsVisible = true;
                                ScrollableIndicatorStart.IsVisible = false;
                            }
                            else
                            {
                                ScrollableIndicatorEnd.IsVisible = false;
                                ScrollableIndicatorStart.IsVisible = false;
                            }
                        }
                    }
                    break;
            }

            // Whenever the toolbar's visibility changes, the two mark buttons are repainted from
            // the viewer's current RedactionMode, so a mode set while the toolbar was hidden is
            // shown with the pressed colour once it reappears.
            if(e.PropertyName == nameof(IsVisible) && ScrollableToolbar != null)
            {
                if (pdfViewer != null && TextMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Text)
                        TextMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        TextMarkButton.Background = Colors.Transparent;
                }
                if (pdfViewer != null && AreaMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Rect)
                        AreaMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        AreaMarkButton.Background = Colors.Transparent;
                }
            }
            // Delete is enabled only while a redaction mark is selected, and Apply only while the
            // viewer holds at least one mark; with zero marks or a null list Apply is disabled.
            if(e.PropertyName == nameof(IsVisible) && ScrollableToolbar != null)
            {
                if(DeleteButton != null)
                {
                    if (pdfViewer != null && pdfViewer.SelectedRedactionMark != null)
                    {
                        DeleteButton.IsEnabled = true;
                    }
                    else
                    {
                        DeleteButton.IsEnabled = false;
                    }
                }
                if (ApplyButton != null)
                {
                    if (pdfViewer != null && pdfViewer.RedactionMarks != null && pdfViewer.RedactionMarks.Count > 0)
                    {
                        ApplyButton.IsEnabled = true;
                    }
                    else
                    {
                        ApplyButton.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the items to the Toolbar.
        /// </summary>
        /// <param name="ToolbarIconsItems">The Icons which needs to be added to the Container</param>
        internal void AddItems(Dictionary<string, string> ToolbarIconsItems)
        {
            // For every key-to-glyph pair, creates a button, keeps the four buttons the handlers
            // need, and registers it with both the scrollable toolbar and the base Items.
            foreach (var toolbarItem in ToolbarIconsItems)
            {
                // The dictionary value is the icon glyph the button displays.
                ToolbarButtonIcon viewItem = new ToolbarButtonIcon(toolbarItem.Value);
                // Only four keys are kept in properties; the RedactPages and Properties buttons
                // are reachable only through the toolbar item collections.
                if (toolbarItem.Key.Equals("RedactText"))
                {
                    TextMarkButton = viewItem;
                }
                if (toolbarItem.Key.Equals("RedactArea"))
                {
                    AreaMarkButton = viewItem;
                }
                if (toolbarItem.Key.Equals("Delete"))
                {
                    DeleteButton = viewItem;
                }
                if (toolbarItem.Key.Equals("Apply"))
                {
                    ApplyButton = viewItem;
                }
                // Every button starts with a margin of 12; ScrollableToolbar_SizeChanged may later
                // replace it on right-aligned items.
                viewItem.Margin = new Thickness(12);
                var name = GetTooltipText(toolbarItem.Key);
                // The property pattern continues only when ScrollableToolbar and its Items are
                // both non-null, and captures the collection as items.
                if (ScrollableToolbar is { Items: { } items })
                {
                    // Items added here are always left-aligned, and Name is set to the dictionary
                    // key, which is the string RedactionIconsToolbar_Tapped switches on.
                    items.Add(new SfToolbarItem
                    {
                        View = viewItem,
                        Alignment = ToolbarItemAlignment.Left,
                        Name = toolbarItem.Key,
                        ToolTipText = name
                    });
                }
                // The same id, e.g. "RedactionToolbarDelete", is used both as the automation id
                // and as the semantic description read to accessibility services.
                var id = Name + toolbarItem.Key;
                viewItem.AutomationId = id;
                SemanticProperties.SetDescription(viewItem, id);
                // The same button view is also wrapped in a base ToolbarItem under its key and
                // added to Items, so both collections refer to one view.
                ToolbarItem customToolbarItem = new ToolbarItem(viewItem, toolbarItem.Key);
                Items?.AddExistingItem(customToolbarItem);
            }
        }

        /// <summary>
        /// Method to handle text mark button touch event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void RedactionIconsToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // The text and area buttons are skipped because their background shows the active
            // redaction mode and is set by the tap and property handlers; the other buttons only
            // get press feedback here.
            if ((e?.ToolbarItem?.Name != "RedactText") && (e?.ToolbarItem?.Name != "RedactArea"))
            {
                if (e?.ToolbarItem?.View is Border border)
                {
                    if (e != null && e.PointerActions == ToolbarItemPointerActions.Pressed)
                    {
                        // Only unstyled views are recoloured, so a background set through a Style
                        // is never overwritten on press.
                        if (border is View view && view.Style == null)
                        {
                            border.BackgroundColor = pdfViewer?.MobileToolbarIconIsPressedColor;
                        }
                    }
                    else if (border is View view && view.Style == null)
                    {
                        // Any pointer action other than Pressed, such as a release, resets the
                        // background to transparent.
                        border.BackgroundColor = Colors.Transparent;
                    }
                }              
            }
        }

        /// <summary>
        /// Event to show the corresponding tooltip on mouse and tap interaction
        /// </summary>
        /// <param name="sender">The object that throws the event</param>
        /// <param name="e">The arguments of the input interaction events</param>
        private void RedactionIconsToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            if (pdfViewer != null)
            {
                // An item without a name cannot be routed and is ignored.
                var name = e.NewToolbarItem?.Name;
                if (name == null) { return; }
                if (e?.NewToolbarItem?.View != null)
                {
                    // The item's key is applied to its view as accessibility text on every tap.
                    e.NewToolbarItem.View.SetAccessibility(name);
                }
                // Tapping area redaction toggles the mode: from Rect it returns to None, and from
                // None or Text it switches to Rect, so text mode is turned off implicitly.
                if (name.Equals("RedactArea"))
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Rect)
                    {
                        pdfViewer.RedactionMode = RedactionMode.None;
                    }
                    else
                    {
                        pdfViewer.RedactionMode = RedactionMode.Rect;
                    }
                    // Both mark buttons are repainted after the change so at most one of them
                    // shows the pressed colour; for example, going from Text to Rect clears the
                    // text button and highlights the area button.
                    if (TextMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Text)
                            TextMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            TextMarkButton.Background = Colors.Transparent;
                    }
                    if (AreaMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Rect)
                            AreaMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            AreaMarkButton.Background = Colors.Transparent;
                    }
                    // Annotation mode is cleared whenever a redaction mark mode is toggled from
                    // this toolbar.
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                }
                else if (name.Equals("RedactText"))
                {
                    // Same toggle for text: from Text back to None, otherwise to Text, followed by
                    // the same repaint of both buttons.
                    if (pdfViewer.RedactionMode == RedactionMode.Text)
                    {
                        pdfViewer.RedactionMode = RedactionMode.None;
                    }
                    else
                    {
                        pdfViewer.RedactionMode = RedactionMode.Text;
                    }
                    if (TextMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Text)
                            TextMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            TextMarkButton.Background = Colors.Transparent;
                    }
                    if (AreaMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Rect)
                            AreaMarkButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            AreaMarkButton.Background = Colors.Transparent;
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                }
                else if (name.Equals("RedactPages"))
                {
                    var isRightToLeft = ScrollableToolbar?.ToolbarLayout?.IsRTL ?? false;
                    double add = 0;
                    if (e?.NewToolbarItem?.View != null && ScrollableToolbar != null)
                    {
                        var addZView = e.NewToolbarItem.View;
                        add = isRightToLeft ? ScrollableToolbar.Width - addZView.X - addZView.Width : addZView.X;
                    }
                    // Page redaction is done through a viewer dialog; this branch changes neither
                    // the redaction mode nor the buttons.
                    pdfViewer.ShowRedactionPageDialog();
                }
                else if (name.Equals("Properties"))
                {
                    var isRightToLeft = ScrollableToolbar?.ToolbarLayout?.IsRTL ?? false;
                    double formItemWidth = 0;
                    if (e?.NewToolbarItem?.View != null && ScrollableToolbar != null)
                    {
                        var formItem = e.NewToolbarItem.View;
                        formItemWidth = isRightToLeft ? ScrollableToolbar.Width - formItem.X - formItem.Width : formItem.X;
                    }
                    // Opens the viewer's mobile redaction properties dialog.
                    pdfViewer.ShowRedactionDialogMobile();
                }
                else if (name.Equals("Apply"))
                {
                    // The warning dialog is built and its handlers attached only on the first
                    // Apply tap; later taps reuse the same instance until DisposeItem drops it.
                    if (pdfViewer != null && redactionApplyWarningDialog == null)
                    {
                        redactionApplyWarningDialog = new RedactionApplyWarningDialog();
                        redactionApplyWarningDialog.WarningSettings = new RedactionApplyWarningThemeSettings();
                        redactionApplyWarningDialog.RedactRequested += RedactionApplyWarningDialog_RedactRequested;
                        redactionApplyWarningDialog.CloseRequested += RedactionApplyWarningDialog_CloseRequested;
                        redactionApplyWarningDialog.ApplyStyleForButtons();
                        redactionApplyWarningDialog.SetContent();
                    }
                    // The dialog is shown only when the viewer holds at least one redaction mark;
                    // with none, the tap does nothing.
                    if (pdfViewer?.RedactionMarks is not null && pdfViewer?.RedactionMarks.Count > 0 && redactionApplyWarningDialog != null)
                    {
                        redactionApplyWarningDialog.BackgroundContent.VerticalOptions = LayoutOptions.Center;
                        redactionApplyWarningDialog.BackgroundContent.HorizontalOptions = LayoutOptions.Center;
                        // The dialog content is centred with a requested width of 312 before the
                        // viewer shows it.
                        redactionApplyWarningDialog.BackgroundContent.WidthRequest = 312;
                        pdfViewer?.ShowDialog(redactionApplyWarningDialog);
                    }
                }
                else if (name.Equals("Delete"))
                {
                    // Removes the selected mark, if any, then re-renders the viewer's redaction
                    // toolbar view, passing true, in both cases.
                    if (pdfViewer.SelectedRedactionMark != null)
                    {
                        pdfViewer.RemoveRedactionMark(pdfViewer.SelectedRedactionMark);
                    }
                    if(pdfViewer.RedactionIconsViewMobile != null)
                        pdfViewer.RenderToolbarView(pdfViewer.RedactionIconsViewMobile, true);
                }
            }
        }
        
        /// <summary>
        /// Closes the shared warning dialog through the viewer when the dialog asks to close.
        /// </summary>
        private void RedactionApplyWarningDialog_CloseRequested(object? sender, EventArgs e)
        {
            pdfViewer?.CloseDialog(redactionApplyWarningDialog);
        }

        /// <summary>
        /// Declared async void because it is an event handler; awaiting RedactAsync makes the mode
        /// check below run only after redaction finishes.
        /// </summary>
        private async void RedactionApplyWarningDialog_RedactRequested(object? sender, EventArgs e)
        {
            if (pdfViewer != null)
            {
                await pdfViewer.RedactAsync();
                // When redaction leaves no redaction mode active, both mark buttons lose their
                // pressed colour so they match that mode.
                if (pdfViewer.RedactionMode == RedactionMode.None)
                {
                    if (AreaMarkButton != null) AreaMarkButton.Background = Colors.Transparent;
                    if (TextMarkButton != null) TextMarkButton.Background = Colors.Transparent;
                }
            }
        }
        /// <summary>
        /// Initialize scrollable indigator
        /// </summary>
        private void ScrollableIndicator()
        {
            // Creates the two 80 by 64 hint grids; nothing is created when pdfViewer is null, and
            // both stay null in that case.
            if (pdfViewer != null)
            {
                // Initialize end scroll indicator
                ScrollableIndicatorEnd = new Grid
                {
                    WidthRequest = 80,
                    HeightRequest = 64,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 64),
                    ZIndex = 1,
                    IsVisible = false,
                    Background = new LinearGradientBrush
                    {
                        StartPoint = new Point(0.7, 0),
                        EndPoint = new Point(0.0, 0),
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop { Color = pdfViewer.ScrollableIndicatorColor, Offset = 0.0f },
                            new GradientStop { Color = Colors.Transparent, Offset = 1.0f }
                        }
                    }
                };

                // Initialize start scroll indicator
                ScrollableIndicatorStart = new Grid
                {
                    WidthRequest = 80,
                    HeightRequest = 64,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 64),
                    ZIndex = 1,
                    IsVisible = false,
                    Background = new LinearGradientBrush
                    {
                        StartPoint = new Point(0.3, 0),
                        EndPoint = new Point(1, 0),
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop { Color = pdfViewer.ScrollableIndicatorColor, Offset = 0.0f },
                            new GradientStop { Color = Colors.Transparent, Offset = 1.0f }
                        }
                    }
                };

                // Each indicator spans three rows of the viewer's toolbar grid.
                Grid.SetRowSpan(ScrollableIndicatorEnd, 3);
                Grid.SetRowSpan(ScrollableIndicatorStart, 3);

                // The scroll handler is subscribed and the indicators are placed in the viewer's
                // grid only when both the grid and the scrollable toolbar exist; otherwise the
                // indicators are created but never shown.
                if (pdfViewer.ToolbarGridView != null && ScrollableToolbar != null)
                {
                    //Subscribing events
                    ScrollableToolbar.ScrollChanged += ScrollView_ScrollChanged;

                    // adding indigator to grid
                    pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorStart);
                    pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorEnd);
                }
            }
        }

        /// <summary>
        /// Called when ScrollList is scrolled.
        /// </summary>        
        private void ScrollView_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Only events from an SfInteractiveScrollView are handled, and only while both
            // indicators still exist, which is no longer the case after DisposeItem.
            var scrollView = sender as SfInteractiveScrollView;
            if (scrollView == null || ScrollableIndicatorEnd == null || ScrollableIndicatorStart == null)
            {
                return;
            }
            // Indicator for drag the slider to right  
            if (scrollView.Content != null && scrollView.Content.Width - scrollView.Width - 1 > e.ScrollX)
            {
                // The end indicator stays visible while more than one unit of content remains to
                // the right; with content 600 wide and a viewport 400 wide, 600 - 400 - 1 = 199,
                // so it shows at ScrollX 150 and hides from ScrollX 199 onward.
                ScrollableIndicatorEnd!.IsVisible = true;
            }
            else
            {
                ScrollableIndicatorEnd!.IsVisible = false;
            }

            // Drag the slider to show left icon
            if (e.ScrollX > 1)
            {
                // The start indicator shows once the row has moved more than one unit from its
                // left edge, so offsets of 0 or 1 hide it.
                ScrollableIndicatorStart!.IsVisible = true;
            }
            else
            {
                ScrollableIndicatorStart!.IsVisible = false;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Set the liquid glass effect.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">The boolean</param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }

        /// <summary>
        /// Changes visibility of the toolbar as needed.
        /// </summary>
        /// <param name="isVisible">The boolean <see cref="bool"/></param>
        internal override void ChangeVisibility(bool isVisible)
        {
            // The caller's value is overridden to true while a redaction mode is active or a mark
            // is selected; for example, a request to hide during Text mode still leaves the
            // toolbar visible.
            if (pdfViewer != null && (pdfViewer.RedactionMode != RedactionMode.None || pdfViewer.SelectedRedactionMark != null)) 
                isVisible = true;
            if (ScrollableToolbar != null) ScrollableToolbar.IsVisible = isVisible;
        }

        /// <summary>
        /// Adds the primary toolbar item to the toolbar.
        /// </summary>
        /// <param name="toolbarItem">The ToolbarIcon <see cref="ToolbarItem"/></param>
        /// <param name="i">The index <see cref="int"/></param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // Returns without doing anything when the scrollable toolbar or its item collection is
            // missing.
            if (ScrollableToolbar?.Items is not { } items) return;

            // Works on a copy of the current items so the new item can be inserted at an index
            // before the collection is replaced.
            var toolbarItems = items
                .OfType<SfToolbarItem>()
                .ToList();

            // These counts decide the new item's alignment from the requested index.
            var leftItemCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Left);
            var centerItemCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var sfToolbarItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };

            // An index below the left-item count gives a left item; otherwise an index below the
            // centre-item count gives a centre item; any other non-negative index gives a right
            // item. With six left items and no centre items, index 2 inserts a left item at
            // position 2 and index 6 appends a right item.
            if (i >= 0)
            {
                if (i < leftItemCount)
                {
                    sfToolbarItem.Alignment = ToolbarItemAlignment.Left;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
                else if (i < centerItemCount)
                {
                    sfToolbarItem.Alignment = ToolbarItemAlignment.Center;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
                else
                {
                    sfToolbarItem.Alignment = ToolbarItemAlignment.Right;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
            }
            else
            {
                // A negative index appends the item at the end as a centre item.
                sfToolbarItem.Alignment = ToolbarItemAlignment.Center;
                toolbarItems.Add(sfToolbarItem);
            }

            // The whole collection is replaced with a new ObservableCollection built from the
            // updated list rather than changing the existing one.
            ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(toolbarItems);
        }

        #endregion
    }
}
