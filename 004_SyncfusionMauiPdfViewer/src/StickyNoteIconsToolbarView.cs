/*
 * Builds a mobile toolbar row of seven sticky-note icon buttons and applies the tapped icon to the
 * selected sticky note annotation, or to the viewer's default sticky note settings when none is
 * selected. The constructor fills a name-to-glyph dictionary. AddItems turns each entry into an
 * SfToolbarItem on the scrollable toolbar and a ToolbarItem in Items. The constructor then wires
 * tap, touch, property and scroll handlers and places two gradient indicator grids in the viewer's
 * toolbar grid. ScrollableToolbar_PropertyChanged and ScrollView_ScrollChanged both toggle those
 * indicators. DisposeItem detaches the same handlers and indicators and releases item views on the
 * scrollable, fixed and overlay toolbars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Core.Platform;
using Syncfusion.Maui.Toolbar;
using static Syncfusion.Maui.Core.Platform.FontAccessorService;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Sticky Note Icons toolbar view used within the PdfViewer, providing icons for sticky note actions (Note, Insert, Comment, Key, Help, Paragraph, NewParagraph) and managing its scrollable toolbar, fixed/overlay toolbars, and scroll indicators.
    /// </summary>
    internal class StickyNoteIconsToolbarView : Toolbar
    {
        #region Private Fields

        /// <summary>
        /// Reference to the owning PDF viewer instance.
        /// </summary>
        private SfPdfViewer pdfViewer;

        #endregion

        #region Internal Property

        /// <summary>
        /// Scrollable indicator displayed at the end (right) of the toolbar to hint more content is available.
        /// </summary>
        internal Grid ScrollableIndicatorEnd;

        /// <summary>
        /// Scrollable indicator displayed at the start (left) of the toolbar to hint more content is available.
        /// </summary>
        internal Grid ScrollableIndicatorStart;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StickyNoteIconsToolbarView"/> class and creates toolbar UI elements.
        /// </summary>
        /// <param name="pdfviewer">The parent <see cref="SfPdfViewer"/> instance.</param>
        public StickyNoteIconsToolbarView(SfPdfViewer pdfviewer)
        {
            // Name is the prefix for every automation id built in AddItems and is also the
            // scrollable toolbar's AutomationId, so it is set before AddItems runs.
            Name = "StickyNoteIconsToolbar";
            this.pdfViewer = pdfviewer;

            // The keys serve three purposes: item names matched in StickyNoteIconsToolbar_Tapped,
            // localization keys for tooltips, and automation id suffixes. Renaming one needs a
            // matching change in the tap handler.
            Dictionary<string, string> stickyNoteIconsToolbarIcons = new Dictionary<string, string>();
            // Items must exist before AddItems, which calls Items?.AddExistingItem; if Items were
            // null, the null-conditional would skip every ToolbarItem wrapper without an error.
            this.Items = new ToolbarItemCollection(this);
           
            // Dictionary.Add throws ArgumentException on a duplicate key, so each name may appear
            // only once here.
            stickyNoteIconsToolbarIcons.Add("Note", ToolbarMaterialFontName.Notes);
            stickyNoteIconsToolbarIcons.Add("Insert", ToolbarMaterialFontName.Insert);
            stickyNoteIconsToolbarIcons.Add("Comment", ToolbarMaterialFontName.Comment);
            stickyNoteIconsToolbarIcons.Add("Key", ToolbarMaterialFontName.Key);
            stickyNoteIconsToolbarIcons.Add("Help", ToolbarMaterialFontName.Help);
            stickyNoteIconsToolbarIcons.Add("Paragraph", ToolbarMaterialFontName.Paragraph);
            stickyNoteIconsToolbarIcons.Add("NewParagraph", ToolbarMaterialFontName.NewParagraph);
           

            // AddItems runs before the ScrollableToolbar null check. If ScrollableToolbar is null,
            // its null-conditional skips the SfToolbarItem, while the ToolbarItem is still added
            // to Items.
            this.AddItems(stickyNoteIconsToolbarIcons);

            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.AutomationId = Name;
                this.ScrollableToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
                // These three subscriptions are mirrored by unsubscriptions in DisposeItem; any
                // handler added here needs a matching removal there.
                this.ScrollableToolbar.Tapped += StickyNoteIconsToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += StickyNoteIconsToolbar_Touch;
                this.ScrollableToolbar.PropertyChanged += ScrollableToolbar_PropertyChanged;
                // ScrollableIndicator reads pdfViewer.ScrollableIndicatorColor and
                // ToolbarGridView, so it must run after pdfViewer is stored above.
                this.ScrollableIndicator();
            }
        }

        #endregion

        #region view

        /// <summary>
        /// Disposes the StickyNoteIconsToolbar by disposing all toolbar items and clearing references.
        /// </summary>
        /// <remarks>This method is essential for preventing memory leaks by properly releasing all the
        /// resources held by toolbar items and the StickyNoteIconsToolbar itself.</remarks>
        internal void DisposeItem()
        {
            // The indicators are removed from the viewer's grid first, while the fields still
            // point at them; once the fields are nulled at the end of this method they can no
            // longer be found.
            if (pdfViewer?.ToolbarGridView != null)
            {
                pdfViewer.ToolbarGridView.Children?.Remove(ScrollableIndicatorStart);
                pdfViewer.ToolbarGridView.Children?.Remove(ScrollableIndicatorEnd);
            }

            // ScrollChanged is unsubscribed even though the constructor only subscribed it when
            // ToolbarGridView existed; removing a handler that was never added is a no-op for a C#
            // event.
            if (ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Tapped -= StickyNoteIconsToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction -= StickyNoteIconsToolbar_Touch;
                this.ScrollableToolbar.PropertyChanged -= ScrollableToolbar_PropertyChanged;
                this.ScrollableToolbar.ScrollChanged -= ScrollView_ScrollChanged;
            }
            // Each SfToolbarItem that still has a view is disposed, disconnected from its platform
            // handler and detached before the collection is cleared. Entries of other types or
            // with no view are left to the Clear calls below.
            if (this.ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }
            // The scrollable toolbar is torn down in order: items, children, the layout itself,
            // then the handler is disconnected and nulled before Dispose and the field reset.
            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Children.Clear();
            this.ScrollableToolbar?.Clear();
            this.ScrollableToolbar?.Handler?.DisconnectHandler();
            if (this.ScrollableToolbar != null)
                this.ScrollableToolbar.Handler = null;
            this.ScrollableToolbar?.Dispose();
            this.ScrollableToolbar = null;

            // The fixed toolbar gets the same per-item release, but it is only disconnected and
            // cleared, not disposed.
            if (this.FixedToolbar?.Items != null)
            {
                for (int i = 0; i < this.FixedToolbar.Items.Count; i++)
                {
                    if (this.FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }
            this.FixedToolbar?.Handler?.DisconnectHandler();
            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();
            this.FixedToolbar = null;

            // The overlay toolbar is released the same way as the fixed toolbar.
            if (this.OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < this.OverlayToolbar.Items.Count; i++)
                {
                    if (this.OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }
            this.OverlayToolbar?.Handler?.DisconnectHandler();
            this.OverlayToolbar?.Items?.Clear();
            this.OverlayToolbar?.Clear();
            this.OverlayToolbar = null;

            // The fields are nulled last. ScrollView_ScrollChanged then returns early and
            // ScrollableToolbar_PropertyChanged skips its updates, because both test these fields
            // for null.
            this.FixedToolbarView = null;
            this.ScrollableIndicatorEnd?.Children.Clear();
            this.ScrollableIndicatorEnd?.Clear();
            this.ScrollableIndicatorEnd = null;
            this.ScrollableIndicatorStart?.Children.Clear();
            this.ScrollableIndicatorStart?.Clear();
            this.ScrollableIndicatorStart = null;
        }

        /// <summary>
        /// Handles property changes on the scrollable toolbar and toggles scroll indicators accordingly (RTL/LTR logic).
        /// </summary>
        private void ScrollableToolbar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Parent" and "IsVisible" changes are handled; both can change whether the
            // toolbar row is on screen, and any other property is ignored.
            switch (e.PropertyName)
            {
                case "Parent":
                case "IsVisible":
                    // In right-to-left layout, only the start-side indicator is shown when the
                    // toolbar is visible; the end indicator is always hidden in this branch.
                    if (pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                    {
                        if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null)
                        {
                            if (ScrollableToolbar != null && ScrollableToolbar.IsVisible)
                            {
                                this.ScrollableIndicatorEnd.IsVisible = false;
                                this.ScrollableIndicatorStart.IsVisible = true;
                            }
                            else
                            {
                                this.ScrollableIndicatorEnd.IsVisible = false;
                                this.ScrollableIndicatorStart.IsVisible = false;
                            }
                        }
                    }
                    else
                    {
                        // The left-to-right branch also requires the viewer's
                        // StickyNoteIconsViewMobile to be visible. If that view is null, neither
                        // indicator is changed.
                        if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null && pdfViewer != null && pdfViewer.StickyNoteIconsViewMobile != null)
                        {
                            if (ScrollableToolbar != null && ScrollableToolbar.IsVisible && pdfViewer.StickyNoteIconsViewMobile.IsVisible)
                            {
                                this.ScrollableIndicatorEnd.IsVisible = true;
                                this.ScrollableIndicatorStart.IsVisible = false;
                            }
                            else
                            {
                                this.ScrollableIndicatorEnd.IsVisible = false;
                                this.ScrollableIndicatorStart.IsVisible = false;
                            }
                        }
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Adds items to the scrollable toolbar from the given dictionary of tooltip-to-icon mappings.
        /// </summary>
        /// <param name="ToolbarIconsItems">Dictionary keyed by item name with a material icon font string as value.</param>
        internal void AddItems(Dictionary<string, string> ToolbarIconsItems)
        {
            // For each entry, a single ToolbarButtonIcon view is shared by two wrappers: the
            // SfToolbarItem shown in the scrollable toolbar and the ToolbarItem kept in Items.
            foreach (KeyValuePair<string, string> toolbarItems in ToolbarIconsItems)
            {
                var view = new ToolbarButtonIcon(Convert.ToString(toolbarItems.Value), null, null);

                // The dictionary key doubles as the localization key; see GetTooltipText for the
                // fallback.
                var toolTip = GetTooltipText(toolbarItems.Key);

                // The key is stored in the obsolete Name property because
                // StickyNoteIconsToolbar_Tapped identifies the tapped item by comparing
                // e.NewToolbarItem.Name with these keys. Every item is left-aligned.
                ScrollableToolbar?.Items?.Add(new SfToolbarItem
                {
                    View = view,
                    Alignment = ToolbarItemAlignment.Left,
#pragma warning disable CS0618 // Type or member is obsolete
                    Name = toolbarItems.Key,
#pragma warning restore CS0618 // Type or member is obsolete
                    ToolTipText = toolTip
                });

                // For example, Name "StickyNoteIconsToolbar" and key "Key" give
                // "StickyNoteIconsToolbarKey". That string is both the automation id and the
                // screen-reader description.
                var automationId = Convert.ToString(Name) + toolbarItems.Key;
                view.AutomationId = automationId;
                SemanticProperties.SetDescription(view, automationId);

                // The wrapper takes the same view instance, so changes made through Items affect
                // the button shown in the scrollable toolbar.
                var toolbarItem = new ToolbarItem(view, toolbarItems.Key);
                Items?.AddExistingItem(toolbarItem);
            }
        }

        /// <summary>
        /// Gets the tooltip text for a given toolbar item key, falling back to the key if not found.
        /// </summary>
        private string GetTooltipText(string name)
        {
            // When the lookup returns null or an empty string, the raw key is returned; for
            // example, "NewParagraph" is shown as-is when no localized text exists.
            var tooltip = SfPdfViewerResources.GetLocalizedString(name);
            if (String.IsNullOrEmpty(tooltip))
            {
                tooltip = name;
            }
            return tooltip;
        }

        /// <summary>
        /// Manages visual press state on toolbar item touch interactions.
        /// </summary>
        private void StickyNoteIconsToolbar_Touch(object sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // Only items whose view is a Border get press feedback; any other view type yields
            // null and the event is ignored.
            var toolbarItem = e?.ToolbarItem?.View is Microsoft.Maui.Controls.Border border ?
                e.ToolbarItem?.View as Microsoft.Maui.Controls.Border : null;
            // A Pressed action paints the viewer's pressed color, and any other pointer action
            // resets the background to transparent. Both branches act only when the view has no
            // Style, so styled items keep their own colors.
            if (toolbarItem != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed)
            {
                if (toolbarItem is View view && view.Style == null)
                {
                    toolbarItem.BackgroundColor = pdfViewer?.MobileToolbarIconIsPressedColor;
                }
            }
            else if (toolbarItem != null)
            {
                if (toolbarItem is View view && view.Style == null)
                {
                    toolbarItem.BackgroundColor = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Handles toolbar item tapped events and applies the corresponding sticky note icon to existing/selected annotation or the viewer defaults.
        /// </summary>
        private void StickyNoteIconsToolbar_Tapped(object sender, ToolbarTappedEventArgs e)
        {
            // An item without a name returns before any accessibility or icon change takes place.
            var itemName = e.NewToolbarItem?.Name;
            if (itemName == null)
            {
                return;
            }

            if (e?.NewToolbarItem?.View != null)
            {
                // The tapped view's accessibility text is set to the item name each time it is
                // tapped.
                e.NewToolbarItem.View.SetAccessibility(itemName, "");
            }

            // Every branch follows the same three steps: pick the icon, apply it to the selected
            // sticky note or else to the default for new sticky notes, then hide the icons row and
            // the more-options layout. A name that matches no branch does nothing.
            if (itemName.Equals("Note"))
            {
                var icon = StickyNoteIcon.Note;
                // The selection is checked on each tap. If the selected annotation is not a sticky
                // note, or nothing is selected, the tap changes the default in AnnotationSettings
                // instead.
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                // The row is hidden through the viewer's StickyNoteIconsViewMobile reference, and
                // only when both that view and its scrollable toolbar exist.
                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("Insert"))
            {
                // Same steps as the Note branch, with the Insert icon.
                var icon = StickyNoteIcon.Insert;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("Comment"))
            {
                // Same steps as the Note branch, with the Comment icon.
                var icon = StickyNoteIcon.Comment;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("Key"))
            {
                // Same steps as the Note branch, with the Key icon.
                var icon = StickyNoteIcon.Key;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("Help"))
            {
                // Same steps as the Note branch, with the Help icon.
                var icon = StickyNoteIcon.Help;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("Paragraph"))
            {
                // Same steps as the Note branch, with the Paragraph icon.
                var icon = StickyNoteIcon.Paragraph;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            else if (itemName.Equals("NewParagraph"))
            {
                // Same steps as the Note branch, with the NewParagraph icon.
                var icon = StickyNoteIcon.NewParagraph;
                if (pdfViewer.SelectedAnnotation is StickyNoteAnnotation existingAnnotation)
                {
                    existingAnnotation.Icon = icon;
                }
                else
                {
                    pdfViewer.AnnotationSettings.StickyNote.Icon = icon;
                }

                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    this.pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                }
                
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
        }

        /// <summary>
        /// Initializes start/end gradient indicator grids and attaches the internal scroll listener.
        /// </summary>
        private void ScrollableIndicator()
        {
            // Both indicators are 80 by 64, bottom-aligned with a 64-unit bottom margin, and use
            // ZIndex 1 so they draw over the toolbar. They start hidden until a scroll or
            // visibility change shows them. The end gradient is solid from x 0.7 to the right edge
            // and fades to transparent at the left edge.
            this.ScrollableIndicatorEnd = new Grid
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
                    EndPoint = new Point(0, 0),
                    GradientStops = new GradientStopCollection
                   {
                        new GradientStop { Color = pdfViewer.ScrollableIndicatorColor, Offset = 0f },
                        new GradientStop { Color = Colors.Transparent, Offset = 1f }
                    }
                }
            };
            // The mirror image of the end indicator: solid from the left edge to x 0.3, fading to
            // transparent at the right edge.
            this.ScrollableIndicatorStart = new Grid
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
                        new GradientStop { Color = pdfViewer.ScrollableIndicatorColor, Offset = 0f },
                        new GradientStop { Color = Colors.Transparent, Offset = 1f }
                    }
                }
            };
            // Both indicators span three rows of the viewer's toolbar grid.
            Grid.SetRowSpan(ScrollableIndicatorEnd, 3);
            Grid.SetRowSpan(ScrollableIndicatorStart, 3);
            // The scroll listener and the grid insertion happen only when both the grid and the
            // scrollable toolbar exist. Otherwise the indicators are created but never placed,
            // although the property handler may still toggle their IsVisible.
            if (pdfViewer.ToolbarGridView != null && this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.ScrollChanged += ScrollView_ScrollChanged;
                pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorStart);
                pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorEnd);
            }
        }

        /// <summary>
        /// Updates the visibility of the start and end scroll indicators based on the scroll position.
        /// </summary>
        private void ScrollView_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Only SfInteractiveScrollView senders are handled, and nothing happens once
            // DisposeItem has nulled the indicators.
            var scrollView = sender as SfInteractiveScrollView;
            if (scrollView == null || this.ScrollableIndicatorEnd == null || this.ScrollableIndicatorStart == null)
            {
                return;
            }
            // The end indicator shows while more than one unit of content remains to the right.
            // For example, with content 600 wide and view 400 wide, the maximum scroll is 200: at
            // ScrollX 150 the test 199 > 150 shows it, and at 199.5 it hides.
            if (scrollView.Content != null && (scrollView.Content.Width - scrollView.Width) - 1 > e.ScrollX)
            {
                this.ScrollableIndicatorEnd.IsVisible = true;
            }
            else
            {
                this.ScrollableIndicatorEnd.IsVisible = false;
            }

            // The start indicator shows once the row is scrolled more than one unit from the
            // origin, so ScrollX 0.5 still hides it. This handler ignores FlowDirection.
            if (e.ScrollX > 1)
            {
                this.ScrollableIndicatorStart.IsVisible = true;
            }
            else
            {
                this.ScrollableIndicatorStart.IsVisible = false;
            }
        }

        /// <summary>
        /// Adds a secondary toolbar view to the viewer's toolbar collection and bottom layout.
        /// </summary>
        /// <param name="secondaryAnnotationToolbarView">The secondary toolbar instance to add.</param>
        internal void AddSecondaryToolbarView(SecondaryAnnotationToolbarView secondaryAnnotationToolbarView)
        {
            // The secondary toolbar is both registered in the viewer's Toolbars list and given a
            // place in the bottom mobile grid by adding its ScrollableToolbar as a child.
            if (secondaryAnnotationToolbarView != null)
            {
                pdfViewer?.Toolbars?.Add(secondaryAnnotationToolbarView);
                pdfViewer?.BottomToolbarGridViewMobile?.Children.Add(secondaryAnnotationToolbarView?.ScrollableToolbar);
            }
        }

        /// <summary>
        /// Changes the visibility of the whole sticky note toolbar group.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            // Hiding also removes the scrollable toolbar from ToolbarGridView. Showing only sets
            // IsVisible and does not add it back to the grid.
            if (this.ScrollableToolbar != null) this.ScrollableToolbar.IsVisible = isVisible;
            if (this.pdfViewer?.ToolbarGridView != null)
            {
                if (!isVisible)
                {
                    this.pdfViewer.ToolbarGridView.Children.Remove(this.ScrollableToolbar);
                }
            }
        }

        /// <summary>
        /// Adds a toolbar item into the scrollable toolbar at the specified index or based on its alignment rules.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // The method does nothing when the scrollable toolbar or its items are missing.
            if (this.ScrollableToolbar?.Items == null) return;
            // The method edits a copied list and then replaces Items with a new
            // ObservableCollection, so observers see a whole-collection replacement rather than a
            // single insertion.
            var toolbarItems = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            // The alignment counts are taken before the new item is inserted.
            int leftItemCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Left);
            int centerItemCount = toolbarItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            SfToolbarItem item = new()
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name
            };

            // The alignment follows from index i. For example, with seven Left items and no Center
            // items, i = 3 inserts a Left item at 3, and i = 7 fails both tests and inserts a
            // Right item at 7. The center test compares i with the center count alone. List.Insert
            // throws ArgumentOutOfRangeException when i exceeds the item count.
            if (i >= 0)
            {
                if (i < leftItemCount)
                {
                    item.Alignment = ToolbarItemAlignment.Left;
                    toolbarItems.Insert(i, item);
                }
                else if (i < centerItemCount)
                {
                    item.Alignment = ToolbarItemAlignment.Center;
                    toolbarItems.Insert(i, item);
                }
                else
                {
                    item.Alignment = ToolbarItemAlignment.Right;
                    toolbarItems.Insert(i, item);
                }
            }
            else
            {
                // A negative index appends the item at the end with Center alignment.
                item.Alignment = ToolbarItemAlignment.Center;
                toolbarItems.Add(item);
            }

            // Assigning a fresh collection swaps out the previous Items instance; code holding the
            // old collection no longer sees updates.
            this.ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(toolbarItems);
        }

        /// <summary>
        /// Placeholder for the liquid glass effect; it currently leaves the toolbar unchanged.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">A value indicating whether the liquid glass effect is requested.</param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
            if (this.ScrollableToolbar != null)
            {
            }
        }

        #endregion
    }
}
