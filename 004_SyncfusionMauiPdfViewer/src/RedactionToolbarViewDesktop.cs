/*
 * Builds the desktop redaction toolbar and ties its buttons to the PDF viewer's redaction state.
 * The constructor creates six labelled icon buttons aligned to the centre and one icon-only Close
 * button aligned to the end. Each button is added to the SfToolbar held in ScrollableToolbar and
 * also to the base Items collection. Each item is keyed by its label string, and the tap and touch
 * handlers identify the item under the pointer by comparing its Name against those same strings. A
 * tap switches RedactionMode between Text, Rect and None, opens the page or properties dialogs,
 * asks for confirmation before applying marks, deletes the selected mark, or closes the toolbar.
 * Pointer events paint hover and pressed backgrounds, and showing the toolbar re-syncs button
 * highlights and enabled states with the viewer.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Maui.Buttons;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the redaction toolbar view.
    /// </summary>
    internal class RedactionToolbarViewDesktop : Toolbar
    {
        /// <summary>
        /// Viewer that owns the redaction state, marks and toolbar colours; every handler reads and
        /// writes it, and it is set once in the constructor.
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// View of the item that most recently reported a pointer event. Its background is restored
        /// before the next item is painted with a hover or pressed colour.
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Confirmation dialog shown before marks are applied. It is created on the first Apply tap
        /// and reused afterwards, so its event handlers are attached only once.
        /// </summary>
        private RedactionApplyWarningDialog? redactionApplyWarningDialog;

        /// <summary>
        /// Set in AddItems. Painted with the pressed colour while RedactionMode is Text, and
        /// transparent otherwise.
        /// </summary>
        internal View? TextMarkButton { get; set; }

        /// <summary>
        /// Set in AddItems. Painted with the pressed colour while RedactionMode is Rect, and
        /// transparent otherwise.
        /// </summary>
        internal View? AreaMarkButton { get; set; }

        internal View? RedactPagesButton { get; set; }

        internal View? PropertiesButton { get; set; }

        /// <summary>
        /// Enabled on visibility change only when the viewer holds at least one redaction mark.
        /// </summary>
        internal View? ApplyButton { get; set; }

        /// <summary>
        /// Enabled on visibility change only when the viewer has a selected redaction mark.
        /// </summary>
        internal View? DeleteButton { get; set; }

        /// <summary>
        /// Each label serves as dictionary key, item Name, tooltip and the value the handlers match
        /// against. It falls back to English when no localized string is found. The labels must be
        /// distinct, because the collection initializer calls Add, and Add throws on a duplicate
        /// key.
        /// </summary>
        string textRedactionText = SfPdfViewerResources.GetLocalizedString("RedactText") ?? "Redact text";
        string areaRedactionText = SfPdfViewerResources.GetLocalizedString("RedactArea") ?? "Redact area";
        string redactPagesText = SfPdfViewerResources.GetLocalizedString("RedactPages") ?? "Redact pages";
        string propertiesText = SfPdfViewerResources.GetLocalizedString("Properties") ?? "Properties";
        string applyText = SfPdfViewerResources.GetLocalizedString("Apply") ?? "Apply";
        string deleteText = SfPdfViewerResources.GetLocalizedString("Delete") ?? "Delete";
        /// <summary>
        /// Key that AddItems and the tap handler match to select the icon-only close button.
        /// </summary>
        string closeText = "Close";

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionToolbarViewDesktop" /> class for the desktop redaction toolbar.
        /// </summary>
        /// <param name="pdfViewer">The PDF viewer instance.</param>
        internal RedactionToolbarViewDesktop(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            this.Name = "RedactionToolbar";
            // Items must exist before AddItems runs, because AddItems registers every button in
            // it.
            this.Items = new ToolbarItemCollection(this);

            // Each value pairs the icon glyph name (Item1) with the text shown beside it (Item2).
            var toolbarIconsItems = new Dictionary<string, (string, string)>
            {
                { textRedactionText, (ToolbarMaterialFontName.TextRedact, textRedactionText) },
                { areaRedactionText, (ToolbarMaterialFontName.AreaRedact, areaRedactionText) },
                { redactPagesText, (ToolbarMaterialFontName.PageRedact, redactPagesText) },
                { propertiesText, (ToolbarMaterialFontName.EditProperties, propertiesText) },
                { applyText, (ToolbarMaterialFontName.CircleCheck, applyText) },
                { deleteText, (ToolbarMaterialFontName.Delete, deleteText) },
            };

            // Both flags false, so these buttons are added with centre alignment.
            this.AddItems(toolbarIconsItems, false, false);

            var toolbarLeadingItems = new Dictionary<string, (string, string)>
            {
                { closeText, (ToolbarMaterialFontName.Close, closeText) },
            };
            // The trailing flag places Close at the end of the toolbar.
            this.AddItems(toolbarLeadingItems, false, true);

            if (this.ScrollableToolbar == null)
                this.ScrollableToolbar = new Syncfusion.Maui.Toolbar.SfToolbar();
            // The toolbar name also serves as the prefix for every button's AutomationId in
            // AddItems.
            this.ScrollableToolbar.AutomationId = this.Name;
            this.ScrollableToolbar.Background = (Brush)this.pdfViewer.ToolbarDesktopBackgroundColor;
            // DisposeItem detaches the Tapped and ItemTouchInteraction handlers.
            this.ScrollableToolbar.Tapped += this.RedactionToolbar_Tapped;
            this.ScrollableToolbar.ItemTouchInteraction += this.RedactionToolbar_Touch;
            this.ScrollableToolbar.PropertyChanged += this.ScrollableToolbar_PropertyChanged;
            // Tooltip settings are copied from the viewer only when it has them; otherwise the
            // toolbar keeps its own.
            if(pdfViewer.TooltipSettings != null)
                this.ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
        }

        /// <summary>
        /// Event handler for the scrollable toolbar property changed event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ScrollableToolbar_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Reacts only to visibility changes; the string must match the bindable property name
            // exactly.
            if (e.PropertyName == "IsVisible")
            {
                // The top toolbar's redaction icon shows the pressed colour only while both the
                // secondary toolbar row and this redaction toolbar (found through the viewer) are
                // visible. In every other case it is cleared.
                if (pdfViewer != null && pdfViewer.SecondaryToolbarGridViewDesktop != null &&
                    pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible &&
                    this.pdfViewer.RedactionToolbarViewDesktop != null &&
                    this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null &&
                    this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible)
                {
                    if (pdfViewer.TopToolbarDesktop != null &&
                        pdfViewer.TopToolbarDesktop.RedactionIcon != null)
                    {
                        pdfViewer.TopToolbarDesktop.RedactionIcon.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    }
                }
                else
                {
                    if (pdfViewer != null && pdfViewer.TopToolbarDesktop != null &&
                        pdfViewer.TopToolbarDesktop.RedactionIcon != null)
                    {
                        pdfViewer.TopToolbarDesktop.RedactionIcon.Background = (Brush)Colors.Transparent;
                    }
                }

                // When the toolbar becomes visible, the buttons are re-synced with the viewer's
                // state. For example, with mode Rect, two marks and no selection, the area button
                // is pressed, the text button is transparent, Apply is enabled and Delete is
                // disabled.
                if (pdfViewer != null && pdfViewer.RedactionToolbarViewDesktop != null &&
                    pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null &&
                    pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible)
                {
                    if (this.TextMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Text)
                            this.TextMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            this.TextMarkButton.Background = (Brush)Colors.Transparent;
                    }

                    if (this.AreaMarkButton != null)
                    {
                        if (pdfViewer.RedactionMode == RedactionMode.Rect)
                            this.AreaMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            this.AreaMarkButton.Background = (Brush)Colors.Transparent;
                    }

                    if (this.ApplyButton != null)
                    {
                        // A null or empty mark list disables Apply. With zero marks, Apply stays
                        // disabled.
                        if (pdfViewer.RedactionMarks != null && pdfViewer.RedactionMarks.Count > 0)
                            this.ApplyButton.IsEnabled = true;
                        else
                            this.ApplyButton.IsEnabled = false;
                    }

                    if (this.DeleteButton != null)
                    {
                        if (pdfViewer.SelectedRedactionMark != null)
                            this.DeleteButton.IsEnabled = true;
                        else
                            this.DeleteButton.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds items to the toolbar.
        /// </summary>
        /// <param name="toolbarIconsItems">The toolbar icons items.</param>
        /// <param name="isLeadingItems">Whether to add leading items.</param>
        /// <param name="isTrailing">Whether to add trailing items.</param>
        private void AddItems(Dictionary<string, (string, string)> toolbarIconsItems, bool isLeadingItems, bool isTrailing)
        {
            // For each entry, the label key decides which button variant is built and which
            // property stores it.
            foreach (var items in toolbarIconsItems)
            {
                ToolbarButtonIcon? toolbarButtonIcon;
                string iconFontFamily = items.Value.Item1;
                // Close gets only its glyph, with no label and null for the other two arguments.
                if (items.Key == closeText)
                    toolbarButtonIcon = new ToolbarButtonIcon(items.Value.Item1, null, null);
                else if (items.Key == textRedactionText)
                {
                    // The labelled buttons share the same two 8-unit left thicknesses. They differ
                    // only in the number passed after the label (125, 138, 114, 84 or 90) and in
                    // the property that stores them.
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 125, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                    this.TextMarkButton = toolbarButtonIcon;
                }
                else if (items.Key == areaRedactionText)
                {
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 125, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                    this.AreaMarkButton = toolbarButtonIcon;
                }
                else if (items.Key == redactPagesText)
                {
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 138, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                    this.RedactPagesButton = toolbarButtonIcon;

                }
                else if (items.Key == propertiesText)
                {
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 114, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                    this.PropertiesButton = toolbarButtonIcon;
                }
                else if (items.Key == applyText)
                {
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 84, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                    this.ApplyButton = toolbarButtonIcon;
                }
                else
                {
                    // Reached by the Delete label and by any key not matched above; DeleteButton
                    // is assigned separately below for that reason.
                    toolbarButtonIcon = new ToolbarButtonIcon(iconFontFamily, items.Value.Item2, 90, new Thickness(8, 0, 0, 0), new Thickness(8, 0, 0, 0), true);
                }

                if (items.Key == deleteText)
                    this.DeleteButton = toolbarButtonIcon;

                // Alignment is Start when the leading flag is set, End when the trailing flag is
                // set, and Centre otherwise. The leading flag takes precedence if both are true.
                if (isLeadingItems)
                {
                    var item = new SfToolbarItem()
                    {
                        View = toolbarButtonIcon,
                        Alignment = ToolbarItemAlignment.Start,
                        Name = items.Key,
                        ToolTipText = items.Key
                    };
                    // Name and ToolTipText are both the label; the handlers rely on Name to
                    // recognise the item.
                    this.ScrollableToolbar?.Items?.Add(item);
                }
                else if (isTrailing)
                {
                    var item = new SfToolbarItem()
                    {
                        View = toolbarButtonIcon,
                        Alignment = ToolbarItemAlignment.End,
                        Name = items.Key,
                        ToolTipText = items.Key
                    };
                    this.ScrollableToolbar?.Items?.Add(item);
                }
                else
                {
                    var item = new SfToolbarItem()
                    {
                        View = toolbarButtonIcon,
                        Alignment = ToolbarItemAlignment.Center,
                        Name = items.Key,
                        ToolTipText = items.Key
                    };
                    this.ScrollableToolbar?.Items?.Add(item);
                }
                // Sets the same spacing of 8 on every pass.
                if(this.ScrollableToolbar != null)
                this.ScrollableToolbar.ItemSpacing = 8;
                // For example, "RedactionToolbar" plus "Redact text" gives the id
                // "RedactionToolbarRedact text", which is also used as the screen-reader
                // description.
                toolbarButtonIcon.AutomationId = this.Name + items.Key;
                SemanticProperties.SetDescription(toolbarButtonIcon, toolbarButtonIcon.AutomationId);
                // Also registers the button in the base Items collection, wrapped with its label.
                Items?.AddExistingItem(new ToolbarItem(toolbarButtonIcon, items.Key));
            }
        }

        /// <summary>
        /// Handles the touch interaction for the redaction toolbar.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void RedactionToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // Name of the item under the pointer; null when the event carries no item.
            var name = e?.ToolbarItem?.Name;

            // Pointer events on the mode button that is currently active are ignored. This keeps
            // its pressed background from being replaced by the hover colour or cleared. It also
            // leaves iconView unchanged and skips the focus call at the end.
            if (name == areaRedactionText)
            {
                if (this.pdfViewer?.RedactionMode == RedactionMode.Rect)
                    return;
            }
            else if (name == textRedactionText)
            {
                if (this.pdfViewer?.RedactionMode == RedactionMode.Text)
                    return;
            }

            // Restores the previously tracked view before tracking the new one. A mode button
            // returns to the pressed colour if its mode is active; any other view becomes
            // transparent. Views that have a Style are left alone so the style's background stays.
            if (iconView != null)
            {
                if (iconView is View view && view.Style == null)
                {
                    if (iconView == this.AreaMarkButton)
                    {
                        if (this.pdfViewer?.RedactionMode == RedactionMode.Rect)
                            this.iconView.Background = (Brush)pdfViewer!.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = (Brush)Colors.Transparent;
                    }
                    else if (iconView == this.TextMarkButton)
                    {
                        if (this.pdfViewer?.RedactionMode == RedactionMode.Text)
                            this.iconView.Background = (Brush)pdfViewer!.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = (Brush)Colors.Transparent;
                    }
                    else
                        this.iconView.Background = (Brush)Colors.Transparent;
                }
            }

            // The tracked view may become null when the event has no item.
            this.iconView = e?.ToolbarItem?.View;
            // A press on an enabled, unstyled view shows the pressed colour.
            if (this.iconView != null && this.iconView.IsEnabled && e?.PointerActions == ToolbarItemPointerActions.PointerPressed && pdfViewer != null)
            {
                if (this.iconView is View view1 && view1.Style == null)
                {
                    this.iconView.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                }
            }
            else if (this.iconView != null && this.iconView.IsEnabled && (e?.PointerActions == ToolbarItemPointerActions.PointerMoved || e?.PointerActions == ToolbarItemPointerActions.PointerEntered) && pdfViewer != null)
            {
                // A pointer moving onto or over an enabled, unstyled view shows the hover colour.
                if (this.iconView is View view2 && view2.Style == null)
                {
                    this.iconView.Background = (Brush)pdfViewer.DesktopToolbarIconIsHoveredColor;
                }
            }
            else if (this.iconView != null && e?.PointerActions == ToolbarItemPointerActions.PointerExited)
            {
                // On exit, the same restore rule as above applies, keyed by item name. This branch
                // has no IsEnabled check, so disabled views are also restored.
                if (this.iconView is View view3 && view3.Style == null)
                {
                    if (e?.ToolbarItem?.Name == areaRedactionText)
                    {
                        if (this.pdfViewer?.RedactionMode == RedactionMode.Rect)
                            this.iconView.Background = (Brush)pdfViewer!.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = (Brush)Colors.Transparent;
                    }
                    else if (e?.ToolbarItem?.Name == textRedactionText)
                    {
                        if (this.pdfViewer?.RedactionMode == RedactionMode.Text)
                            this.iconView.Background = (Brush)pdfViewer!.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = (Brush)Colors.Transparent;
                    }
                    else
                        this.iconView.Background = (Brush)Colors.Transparent;
                }
            }
            // Returns keyboard focus to the viewer after each pointer event that passes the early
            // return.
            this.pdfViewer?.FocusPDFViewer();
        }

        /// <summary>
        /// Handles the tap event for the redaction toolbar.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void RedactionToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // Taps on items without a name, or taps made before a viewer exists, do nothing.
            var name = e?.NewToolbarItem?.Name;
            if (name == null || pdfViewer == null)
                return;
            e?.NewToolbarItem?.View?.SetAccessibility(name);
            // Toggles text mode: Text becomes None, while None or Rect becomes Text. Both mode
            // buttons are then repainted. For example, switching from Rect to Text clears the area
            // highlight and presses the text button.
            if (name == textRedactionText)
            {
                if (pdfViewer.RedactionMode == RedactionMode.Text)
                {
                    this.pdfViewer.RedactionMode = RedactionMode.None;
                }
                else
                {
                    this.pdfViewer.RedactionMode = RedactionMode.Text;
                }
                // Update button highlight
                if (this.TextMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Text)
                        this.TextMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        this.TextMarkButton.Background = (Brush)Colors.Transparent;
                }
                if (this.AreaMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Rect)
                        this.AreaMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        this.AreaMarkButton.Background = (Brush)Colors.Transparent;
                }
            }
            else if (name == areaRedactionText)
            {
                // Mirror of the text branch: Rect becomes None, while None or Text becomes Rect.
                if (pdfViewer.RedactionMode == RedactionMode.Rect)
                {
                    this.pdfViewer.RedactionMode = RedactionMode.None;
                }
                else
                {
                    this.pdfViewer.RedactionMode = RedactionMode.Rect;
                }
                if (this.AreaMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Rect)
                        this.AreaMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        this.AreaMarkButton.Background = (Brush)Colors.Transparent;
                }

                if (this.TextMarkButton != null)
                {
                    if (pdfViewer.RedactionMode == RedactionMode.Text)
                        this.TextMarkButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    else
                        this.TextMarkButton.Background = (Brush)Colors.Transparent;
                }
            }
            else if (name == redactPagesText)
            {
                // Handle "Redact pages" button click
                bool isRTL = (ScrollableToolbar?.ToolbarLayout?.IsRTL) ?? false;
                // The item's left offset is measured from the leading edge. In right-to-left
                // layout it is mirrored, so for a toolbar width of 800, an item X of 100 and an
                // item width of 138, it becomes 800 − 100 − 138 = 562.
                double posX = (e?.NewToolbarItem?.View != null && ScrollableToolbar != null)
                    ? (isRTL ? ScrollableToolbar.Width - e.NewToolbarItem.View.X - e.NewToolbarItem.View.Width : e.NewToolbarItem.View.X)
                    : 0;
                // After the page dialog opens, the button is cleared so it does not stay painted
                // with the pressed colour from the touch handler.
                pdfViewer.ShowRedactionPageDialog();

                if (this.RedactPagesButton != null)
                    this.RedactPagesButton.Background = (Brush)Colors.Transparent;
            }
            else if (name == propertiesText)
            {
                bool isRTL = (ScrollableToolbar?.ToolbarLayout?.IsRTL) ?? false;
                double posX = 0;

                if (e?.NewToolbarItem?.View != null && ScrollableToolbar != null)
                {
                    posX = isRTL
                        ? ScrollableToolbar.Width - e.NewToolbarItem.View.X - e.NewToolbarItem.View.Width
                        : e.NewToolbarItem.View.X;
                }

                // Opens the redaction properties dialog, then clears the button's pressed colour.
                pdfViewer.ShowRedactionDialog();

                if (this.PropertiesButton != null)
                    this.PropertiesButton.Background = (Brush)Colors.Transparent;
            }
            else if (name == applyText)
            {
                // Create redaction apply warning dialog if it doesn't exist
                if(this.pdfViewer != null && this.redactionApplyWarningDialog == null)
                {
                    // On first use, the dialog is created, its redact and close handlers are
                    // subscribed, its buttons are styled and its content is built, all before it
                    // can be shown.
                    this.redactionApplyWarningDialog = new RedactionApplyWarningDialog();
                    this.redactionApplyWarningDialog.WarningSettings = new RedactionApplyWarningThemeSettings();
                    this.redactionApplyWarningDialog.RedactRequested += this.RedactionApplyWarningDialog_RedactRequested;
                    this.redactionApplyWarningDialog.CloseRequested += this.RedactionApplyWarningDialog_CloseRequested;
                    this.redactionApplyWarningDialog.ApplyStyleForButtons();
                    this.redactionApplyWarningDialog.SetContent();
                }

                // Check if there are redaction marks to apply
                if (pdfViewer?.RedactionMarks != null && pdfViewer?.RedactionMarks.Count > 0)
                    this.pdfViewer?.ShowDialog(this.redactionApplyWarningDialog);

                // Cleared whether or not the dialog was shown; with no marks, the tap only resets
                // the background.
                if (this.ApplyButton != null)
                    this.ApplyButton.Background = (Brush)Colors.Transparent;
            }
            else if (name == deleteText)
            {
                // Delete the selected redaction mark
                if (this.pdfViewer.SelectedRedactionMark != null)
                {
                    // Removes the selected mark; when nothing is selected, the tap has no effect.
                    this.pdfViewer.RemoveRedactionMark(this.pdfViewer.SelectedRedactionMark);
                }
            }
            else if(name == closeText)
            {
                if(this.pdfViewer != null)
                {
                    // Closing leaves annotation mode, closes the overlay toolbar and resets the
                    // redaction manager before the toolbar row is hidden.
                    this.pdfViewer.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.None;
                    this.pdfViewer.CloseOverlayToolbar(false);
                    this.pdfViewer.ResetRedactionManager();
                    // Row 1 of the toolbar grid holds the secondary toolbar; it is collapsed only
                    // when that row exists.
                    if (this.pdfViewer.ToolbarGridView != null && this.pdfViewer.ToolbarGridView.RowDefinitions.Count > 1)
                        this.pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);

                    if (this.pdfViewer.SecondaryToolbarGridViewDesktop != null)
                        this.pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;

                    // Hiding the toolbar raises IsVisible on ScrollableToolbar, so
                    // ScrollableToolbar_PropertyChanged clears the top toolbar's redaction icon.
                    if (this.pdfViewer.RedactionToolbarViewDesktop != null &&
                        this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null)
                        this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = false;


                    // The mark buttons are cleared only when the viewer reports RedactionMode.None
                    // at this point.
                    if (this.pdfViewer.RedactionMode == RedactionMode.None
                         && this.pdfViewer.RedactionToolbarViewDesktop?.AreaMarkButton != null)
                        this.pdfViewer.RedactionToolbarViewDesktop.AreaMarkButton.Background = (Brush)Colors.Transparent;

                    if (this.pdfViewer.RedactionMode == RedactionMode.None
                            && this.pdfViewer.RedactionToolbarViewDesktop?.TextMarkButton != null)
                        this.pdfViewer.RedactionToolbarViewDesktop.TextMarkButton.Background = (Brush)Colors.Transparent;
                }
            }
            // Returns focus to the viewer after every handled tap.
            pdfViewer?.Focus();
        }

        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }
        /// <summary>
        /// Handles the close event of the redaction apply warning dialog.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void RedactionApplyWarningDialog_CloseRequested(object? sender, EventArgs e)
        {
            // Clears the Apply highlight and closes the dialog; the dialog instance is kept for
            // the next Apply tap.
            if (this.ApplyButton != null)
                this.ApplyButton.Background = (Brush)Colors.Transparent;
            this.pdfViewer?.CloseDialog(this.redactionApplyWarningDialog);
        }

        /// <summary>
        /// Handles the redact requested event of the redaction apply warning dialog.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private async void RedactionApplyWarningDialog_RedactRequested(object? sender, EventArgs e)
        {
            // Waits for redaction to finish before touching the buttons. If the viewer's mode is
            // None afterwards, both mark buttons are cleared so neither still looks active.
            if (this.pdfViewer != null)
            {
                // Execute the redaction asynchronously
                await this.pdfViewer.RedactAsync();

                // Reset button highlights after redaction
                if (this.pdfViewer.RedactionMode == RedactionMode.None)
                {
                    if (this.AreaMarkButton != null)
                        this.AreaMarkButton.Background = (Brush)Colors.Transparent;
                    if (this.TextMarkButton != null)
                        this.TextMarkButton.Background = (Brush)Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Disposes the redaction toolbar.
        /// </summary>
        internal void DisposeItem()
        {
            // Teardown runs in this order: unsubscribe the handlers, detach each item's view,
            // clear the items and children, disconnect the platform handler, then dispose and drop
            // the toolbar.
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Tapped -= this.RedactionToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction -= this.RedactionToolbar_Touch;
                if (this.ScrollableToolbar.Items != null)
                {
                    var sfToolbarItems = this.ScrollableToolbar.Items.OfType<SfToolbarItem>();
                    foreach (var item in sfToolbarItems)
                        // Setting null to release bindable object hard reference to the Toolbar Item
                        item.View = null;
                }
                this.ScrollableToolbar.Items?.Clear();
                this.ScrollableToolbar.Children.Clear();
                this.ScrollableToolbar.Clear();
                this.ScrollableToolbar.Handler?.DisconnectHandler();
                this.ScrollableToolbar.Dispose();
                this.ScrollableToolbar = null;
            }
            // Drops the base item list and the tracked view, leaving only the viewer reference.
            this.Items?.toolbarItems?.Clear();
            this.Items = null;
            this.iconView = null;
        }

        /// <summary>
        /// Changes the visibility of the redaction toolbar.
        /// </summary>
        /// <param name="isVisible">The visibility state.</param>
        internal override void ChangeVisibility(bool isVisible)
        {
            // Does nothing while the viewer's toolbars are turned off, so the secondary row stays
            // as it is.
            if (pdfViewer != null && !pdfViewer.ShowToolbars)
                return;
            if(this.ScrollableToolbar != null)
                this.ScrollableToolbar.IsVisible = isVisible;
            // Showing expands row 1 to height 56 only if the secondary grid is hidden, and hiding
            // always collapses it to 0. The viewer then renders this toolbar with the requested
            // visibility.
            if (pdfViewer?.ToolbarGridView != null && pdfViewer.SecondaryToolbarGridViewDesktop != null)
            {
                if (isVisible && !this.pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible)
                {
                    pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                    this.pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = true;
                }
                else if (!isVisible)
                {
                    pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                    this.pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                }
                pdfViewer.RenderToolbarView(this, isVisible);
            }
        }

        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int index = -1)
        {
            // We can't add or remove items in redaction toolbar.
            // This method is overridden to prevent adding or removing items in the toolbar.
        }
    }
}
