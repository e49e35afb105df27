/*
 * Builds a vertical list of sticky-note icon buttons for the PDF viewer and keeps the highlighted
 * button in step with the viewer's sticky-note icon. The constructor turns a table of seven icon
 * keys into buttons through AddItems, hooks the tap and pointer handlers, then calls
 * UpdateSelection to highlight the current icon. A tap writes the chosen icon onto the selected
 * sticky-note annotation, or onto the default sticky-note settings when none is selected, moves
 * the highlight and hides the list's layout. The tap and pointer handlers share the iconView field
 * to track which button carries a highlight. DisposeItem unhooks the handlers and releases all
 * items, after which the pdfViewer field is null.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    internal class StickyNoteIconListView : Toolbar
    {
        /// <summary>
        /// Set by the constructor and cleared by DisposeItem; members that use it check it for null
        /// first.
        /// </summary>
        SfPdfViewer? pdfViewer;
        /// <summary>
        /// The button view that currently shows a highlight; Toolbar_Tapped, StickyNoteIcon_Touch
        /// and AddItems all replace it.
        /// </summary>
        View? iconView;
        ToolbarItem? selectedToolbarItem;

        /// <summary>
        /// Holds the wrapper made for the most recent button during AddItems.
        /// </summary>
        ToolbarItem? pdfViewerToolbarItem;

        /// <summary>
        /// Each label falls back to its English text when the localized lookup returns null.
        /// </summary>
        string noteText = SfPdfViewerResources.GetLocalizedString("Note")??"Note";
        string insertText = SfPdfViewerResources.GetLocalizedString("Insert")??"Insert";
        string commentText = SfPdfViewerResources.GetLocalizedString("Comment")??"Comment";
        string keyText = SfPdfViewerResources.GetLocalizedString("Key")??"Key";
        string helpText = SfPdfViewerResources.GetLocalizedString("Help")??"Help";
        string paragraphText = SfPdfViewerResources.GetLocalizedString("Paragraph")??"Paragraph";
        string newParagraphText = SfPdfViewerResources.GetLocalizedString("NewParagraph")??"New Paragraph";

        /// <summary>
        /// Initializes a new instance of the <see cref="StickyNoteIconListView" /> class.
        /// </summary>
        /// <param name="pdfviewer">The SfPdfViewer instance.</param>
        public StickyNoteIconListView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "StickyNoteIconDropDown";
            Items = new ToolbarItemCollection(this);

            // Orientation is set before AddItems runs, so the buttons are laid out in a vertical
            // list.
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }

            // The keys double as item names and must match StickyNoteIcon member names, since
            // selection compares them to Icon.ToString() and taps map them back through a switch.
            var ToolbarIconsItems = new Dictionary<string, (string toolbarIconText, string toolbarNameText)>();
            ToolbarIconsItems.Add("Note", (ToolbarMaterialFontName.Notes, noteText));
            ToolbarIconsItems.Add("Insert", (ToolbarMaterialFontName.Insert, insertText));
            ToolbarIconsItems.Add("Comment", (ToolbarMaterialFontName.Comment, commentText));
            ToolbarIconsItems.Add("Key", (ToolbarMaterialFontName.Key, keyText));
            ToolbarIconsItems.Add("Help", (ToolbarMaterialFontName.Help, helpText));
            ToolbarIconsItems.Add("Paragraph", (ToolbarMaterialFontName.Paragraph, paragraphText));
            ToolbarIconsItems.Add("NewParagraph", (ToolbarMaterialFontName.NewParagraph, newParagraphText));

            this.AddItems(ToolbarIconsItems);

            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.AutomationId = Name;
                this.ScrollableToolbar.Background = Colors.Transparent;
                // Handlers are hooked only after the items exist; DisposeItem unhooks these same
                // two handlers.
                this.ScrollableToolbar.Tapped += Toolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += StickyNoteIcon_Touch;
            }
            
            // Highlights the button for the current icon so the list opens matching the viewer's
            // state.
            UpdateSelection();
        }

        /// <summary>
        /// Recolours every button so only the one named after the active icon keeps the pressed
        /// colour; does nothing once DisposeItem has run, because ScrollableToolbar is then null.
        /// </summary>
        internal void UpdateSelection()
        {
            if (pdfViewer == null || ScrollableToolbar?.Items == null)
                return;

            // Both branches below overwrite this value, so the source is always the selected
            // annotation or the default settings. For example, a selected note whose Icon is
            // StickyNoteIcon.Key yields "Key", and only the "Key" button is highlighted.
            string selectedName = "Note";
            if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation sticky)
            {
                selectedName = sticky.Icon.ToString();
            }
            else
            {
                selectedName = pdfViewer.AnnotationSettings.StickyNote.Icon.ToString();
            }

            foreach (var toolbarItem in ScrollableToolbar.Items.OfType<SfToolbarItem>())
            {
                if (toolbarItem.View is ToolbarButtonIcon icon)
                {
                    if (toolbarItem.Name == selectedName)
                        ApplySelectionStyle(icon);
                    else
                        ApplyUnselectionStyle(icon);
                }
                else if (toolbarItem.View != null)
                {
                    toolbarItem.View.BackgroundColor = Colors.Transparent;
                }
            }
        }

        void ApplySelectionStyle(ToolbarButtonIcon icon)
        {
            // When the viewer has been released the background becomes null rather than the
            // pressed colour.
            icon.Background = pdfViewer?.StickyNoteIconListViewPressedColor;
        }

        void ApplyUnselectionStyle(ToolbarButtonIcon icon)
        {
            icon.Background = Colors.Transparent;
        }

        void SetIconTextColor(ToolbarButtonIcon icon, Color color)
        {
            if (icon.IconLabel != null)
                icon.IconLabel.TextColor = color;

            if (icon.IconNameLabel != null)
                icon.IconNameLabel.TextColor = color;
        }

        /// <param name="ToolbarIconsItems">The items you want to add in the toolbar icon.</param>
        internal void AddItems(Dictionary<string, (string toolbarIconText, string toolbarNameText)> ToolbarIconsItems)
        {
            foreach (var ToolbarIcon in ToolbarIconsItems)
            {
                var toolbarIconContentView = new ToolbarButtonIcon(ToolbarIcon.Value.toolbarIconText, ToolbarIcon.Value.toolbarNameText, true, ToolbarConstants.StickyNoteIconListView, ToolbarConstants.StickyNoteIconListViewLabelItemsWidthRequest);

                if (toolbarIconContentView != null && pdfViewer != null && toolbarIconContentView.IconLabel != null && toolbarIconContentView.IconNameLabel != null)
                {
                    if (pdfViewer != null && toolbarIconContentView.IconLabel != null && toolbarIconContentView.IconNameLabel != null)
                    {
                        toolbarIconContentView.IconLabel.TextColor = pdfViewer.StickyNoteIconListViewTextColor;
                        toolbarIconContentView.IconNameLabel.TextColor = pdfViewer.StickyNoteIconListViewTextColor;
                    }
                    // For example, the "Key" entry gets the id "StickyNoteIconDropDownKey", which
                    // also serves as its screen-reader description.
                    var automationId = $"{Name}{ToolbarIcon.Key}";
                    toolbarIconContentView.AutomationId = automationId;
                    SemanticProperties.SetDescription(toolbarIconContentView, automationId);
                    this.ScrollableToolbar?.Items?.Add(
                        new SfToolbarItem
                        {
                            View = toolbarIconContentView,
                            Alignment = ToolbarItemAlignment.Start,
                            Name = ToolbarIcon.Key
                        } as BaseToolbarItem);
                    pdfViewerToolbarItem = new(toolbarIconContentView, ToolbarIcon.Key);
                    // A selected sticky note takes precedence; otherwise the default icon counts
                    // only while the viewer is in sticky-note mode, so outside that mode with
                    // nothing selected no entry sets the fields.
                    if (pdfViewer != null && pdfViewer.SelectedAnnotation is StickyNoteAnnotation sticky && sticky.Icon.ToString() == ToolbarIcon.Key)
                    {
                        selectedToolbarItem = pdfViewerToolbarItem;
                        this.iconView = toolbarIconContentView;
                    }
                    else if (pdfViewer != null && pdfViewer.AnnotationMode == AnnotationMode.StickyNote && pdfViewer.AnnotationSettings.StickyNote.Icon.ToString() == ToolbarIcon.Key)
                    {
                        selectedToolbarItem = pdfViewerToolbarItem;
                        this.iconView = toolbarIconContentView;
                    }
                    this.Items?.AddExistingItem(pdfViewerToolbarItem);
                }
            }
        }

        /// <summary>
        /// Item tapped event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var name = e.NewToolbarItem?.Name;

            if (name == null || pdfViewer == null)
                return;

            // Sets the tapped view's accessibility text to the item name.
            if (e?.NewToolbarItem?.View != null)
            {
                e!.NewToolbarItem.View.SetAccessibility(name);
            }

            // With a sticky note selected, only that annotation changes; the default settings keep
            // their icon for future notes.
            if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation selectedAnnotation)
            {
                switch (name)
                {
                    case "Note":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Note;
                            break;
                        }
                    case "Insert":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Insert;
                            break;
                        }
                    case "Comment":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Comment;
                            break;
                        }
                    case "Key":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Key;
                            break;
                        }
                    case "Help":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Help;
                            break;
                        }
                    case "Paragraph":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.Paragraph;
                            break;
                        }
                    case "NewParagraph":
                        {
                            selectedAnnotation.Icon = StickyNoteIcon.NewParagraph;
                            break;
                        }
                }

                // Clears the previously highlighted view before taking the tapped one, so at most
                // one button tracked here shows the pressed colour.
                if (e?.NewToolbarItem?.View != null)
                {
                    if (iconView != null)
                        iconView.Background = Colors.Transparent;
                    iconView = e?.NewToolbarItem?.View;
                    iconView.Background = GetPressedColor();
                }
            }
            else
            {
                // With no sticky note selected, the choice becomes the default icon in
                // AnnotationSettings.
                switch (name)
                {
                    case "Note":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Note;
                        break;
                    case "Insert":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Insert;
                        break;
                    case "Comment":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Comment;
                        break;
                    case "Key":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Key;
                        break;
                    case "Help":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Help;
                        break;
                    case "Paragraph":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Paragraph;
                        break;
                    case "NewParagraph":
                        pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.NewParagraph;
                        break;

                }

                if (e?.NewToolbarItem?.View != null)
                {
                    if (iconView != null)
                        iconView.BackgroundColor = Colors.Transparent;
                    iconView = e?.NewToolbarItem?.View;
                    iconView.Background = GetPressedColor();
                }
            }
            // Hides the list after every handled tap, whether or not the name matched a case.
            if (pdfViewer.StickyNoteIconListViewLayout != null)
                pdfViewer.StickyNoteIconListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// StickyNote icon tapped event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void StickyNoteIcon_Touch(object? sender, ToolbarItemTouchInteractionEventArgs? e)
        {
            if (pdfViewer == null) return;

            if (this.iconView != null && this.iconView.Equals(e?.ToolbarItem?.View) && this.iconView.IsEnabled)
            {
                // The fixed tint here is overwritten below when the same view reports Pressed,
                // Clicked or Entered, and reset on Exited.
                this.iconView.Background = Color.FromRgba(73, 69, 79, 20);
            }
            else if (this.iconView != null)
            {
                var previousBorder = this.iconView as Border;
                if (previousBorder != null)
                {
                    previousBorder.Background = Colors.Transparent;
                    previousBorder.StrokeShape = new RoundRectangle { CornerRadius = 0 };
                }
            }

            // Tracking may become null when the event carries no view; later checks then skip
            // styling.
            this.iconView = e?.ToolbarItem?.View;

            // Pressed gets the pressed brush, Clicked and Entered the hover colour, and Exited
            // clears to transparent; only Border views are restyled, and Exited applies even to
            // disabled views.
            if (this.iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null && this.iconView.IsEnabled && this.iconView is Border border)
            {
                border.Background = GetPressedColor();
                border.StrokeShape = GetRoundRectangle();
            }
            else if (this.iconView != null && (e != null && (e.PointerActions == ToolbarItemPointerActions.Clicked || e.PointerActions == ToolbarItemPointerActions.Entered)) && pdfViewer != null && this.iconView.IsEnabled && this.iconView is Border border1)
            {
                border1.Background = GetHoverColor();
                border1.StrokeShape = GetRoundRectangle();
            }
            else if (this.iconView != null && (e != null && e.PointerActions == ToolbarItemPointerActions.Exited) && this.iconView is Border border2)
            {
                border2.Background = Colors.Transparent;
                border2.StrokeShape = new RoundRectangle { CornerRadius = 0 };
            }
        }

        Microsoft.Maui.Controls.Shapes.RoundRectangle GetRoundRectangle()
        {
            return new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 0 };
        }

        /// <summary>
        /// Wraps the viewer's pressed colour in a brush; once the viewer is released the brush's
        /// colour is null.
        /// </summary>
        Microsoft.Maui.Controls.Brush GetPressedColor()
        {
            return new Microsoft.Maui.Controls.SolidColorBrush(pdfViewer?.StickyNoteIconListViewPressedColor);
        }
        
        Microsoft.Maui.Graphics.Color GetHoverColor()
        {
            // Falls back to transparent when the viewer has been released.
            return pdfViewer?.StickyNoteIconListViewHoverColor ?? Colors.Transparent;
        }

        /// <summary>
        /// Disposes the Toolbar View.
        /// </summary>
        internal void DisposeItem()
        {
            // Handlers are unhooked first so no tap or pointer event reaches items while they are
            // being torn down.
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Tapped -= Toolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction -= StickyNoteIcon_Touch;
            }

            if (this.ScrollableToolbar?.Items != null)
            {
                // Each item with a view is disposed and its view's handlers disconnected before
                // the view reference is dropped, and only then is the collection cleared.
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }
            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Children.Clear();
            this.ScrollableToolbar?.Clear();
            this.ScrollableToolbar?.Handler?.DisconnectHandler();
            this.ScrollableToolbar?.Dispose();
            this.ScrollableToolbar = null;

            if (this.FixedToolbar?.Items != null)
            {
                for (int i = 0; i < this.FixedToolbar.Items.Count; i++)
                {
                    if (this.FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }
            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();
            this.FixedToolbar = null;

            if (this.OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < this.OverlayToolbar.Items.Count; i++)
                {
                    if (this.OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View?.DisconnectHandlers();
                        item.View = null;
                    }
                }
            }
            this.OverlayToolbar?.Handler?.DisconnectHandler();
            this.OverlayToolbar?.Items?.Clear();
            this.OverlayToolbar?.Clear();
            this.OverlayToolbar = null;

            this.FixedToolbarView = null;
            this.iconView = null;

            // Walks backwards so removing an item does not shift the indices still to be visited;
            // a null Items or list gives a count of zero and skips the loop.
            for (int i = (Items?.toolbarItems?.Count ?? 0) - 1; i >= 0; i--)
            {
                ToolbarItem item = Items.toolbarItems[i];
                item.View?.DisconnectHandlers();
                Items?.toolbarItems.Remove(item);
            }
            Items?.toolbarItems.Clear();
            Items = null;
            Name = null;
            pdfViewer = null;
        }

        /// <summary>
        /// Overrides the base with an empty body, so visibility requests leave this list unchanged.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Rebuilds ScrollableToolbar.Items with toolbarItem inserted at position i. Below
        /// startCount the item is aligned to Start; below startCount plus centerCount, to Center;
        /// otherwise, to End. A negative i appends the item centered. For example, with seven
        /// Start items and no Center items, i = 3 gives Start, and i = 7 gives End.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // Does nothing once DisposeItem has nulled ScrollableToolbar.
            if (this.ScrollableToolbar?.Items == null)
                return;

            // Only SfToolbarItem entries are copied into the working list, so other
            // BaseToolbarItem kinds are not carried into the rebuilt collection.
            var items = this.ScrollableToolbar.Items
                .OfType<SfToolbarItem>()
                .ToList();

            // Counts are taken before insertion, so the new item's alignment depends only on the
            // existing items.
            var startCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Start);
            var centerCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var newItem = new SfToolbarItem
            {
                View = toolbarItem.View!,
                Name = toolbarItem.Name!
            };

            // List.Insert requires i to be at most the item count; with seven items, i = 8 throws
            // ArgumentOutOfRangeException.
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
                newItem.Alignment = ToolbarItemAlignment.Center;
                items.Add(newItem);
            }

            // Assigns a new collection built from the working list instead of inserting into the
            // existing one.
            this.ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(items);
        }
    }
}
