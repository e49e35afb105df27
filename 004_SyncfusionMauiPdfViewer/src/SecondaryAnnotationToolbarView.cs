using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The icon, border-style and settings helpers test the runtime type of this with is checks, so
    /// what a toolbar shows depends on which of the listed toolbar types the instance is.
    /// </summary>
    internal class SecondaryAnnotationToolbarView : Toolbar
    {
        /// <summary>
        /// PdfViewer instance
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// To hold the recent tapped icon view
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Initializes the  annotation toolbar
        /// </summary>
        public SecondaryAnnotationToolbarView(SfPdfViewer pdfviewer, string toolbarName)
        {
            // AddItems, called further down in this constructor, reads the separator color and the
            // color-button view model from the viewer, so the viewer must be stored first.
            this.pdfViewer = pdfviewer;
            // Name prefixes every item's AutomationId and semantic description in AddItems, and
            // the tap handler uses it to pick the toolbar that Back returns to, so it is set
            // before any item is added.
            this.Name = toolbarName;
            // AddItems places a ToolbarItem wrapper for each entry here, alongside the
            // SfToolbarItem it puts into ScrollableToolbar.
            Items = new ToolbarItemCollection(this);
            // Leading entries map an item key to its glyph and an optional color; an entry whose
            // glyph is "Separator" becomes a separator view rather than a button. Dictionary.Add
            // throws on a repeated key, so each key can appear only once.
            Dictionary<string, (string, Color)> ToolbarIconsItems = new Dictionary<string, (string, Color)>();
            ToolbarIconsItems.Add("SecondaryAnnotationBackIcon", (ToolbarMaterialFontName.BackIcon, null!));
            ToolbarIconsItems.Add("BackIconSeparator", ("Separator", null!));

            // The type checks inside these helpers already see the concrete subclass while this
            // constructor runs, and a null result leaves the matching item out entirely; for
            // example only a polygon toolbar gets a BorderStyle item with the cloud glyph.
            var iconFont = this.GetAnnotationIcon();
            var borderStyle = this.GetBorderStyleIcon();
            if (iconFont != null)
                ToolbarIconsItems.Add("AnnotationType", (iconFont, null!));
            // Signature, TextColor, TextSize and the text separator are added for every toolbar
            // but are created hidden in AddItems.
            ToolbarIconsItems.Add("Signature", (ToolbarMaterialFontName.Signature, null!));
            if (borderStyle != null)
                ToolbarIconsItems.Add("BorderStyle", (borderStyle, null!));
            ToolbarIconsItems.Add("TextColor", (ToolbarMaterialFontName.TextColor, null!));
            ToolbarIconsItems.Add("TextSize", (ToolbarMaterialFontName.TextSize, null!));
            ToolbarIconsItems.Add("TextPropertySeparator", ("Separator", null!));

            // True marks these entries as leading items; the trailing set below is added
            // afterwards, so its items come after these in the scrollable toolbar.
            this.AddItems(ToolbarIconsItems, true);

            // Of these trailing entries only Thickness and StokeColor start visible; AddItems
            // hides the rest.
            Dictionary<string, (string, Color)> TrailingToolbarIconItems = new Dictionary<string, (string, Color)>();
            TrailingToolbarIconItems.Add("Edit", (ToolbarMaterialFontName.Edit, null!));
            TrailingToolbarIconItems.Add("TextFillColor", (ToolbarMaterialFontName.TextFillColor, null!));
            TrailingToolbarIconItems.Add("Thickness", (ToolbarMaterialFontName.Thickness, null!));
            // StokeColor and FillColor are the only entries given a color value, and AddItems
            // builds them with the button overload that takes the viewer's
            // SecondaryAnnotationToolbarViewModel; FillColor has no glyph string.
            TrailingToolbarIconItems.Add("StokeColor", (ToolbarMaterialFontName.StokeColor, new Color()));
            TrailingToolbarIconItems.Add("Notes", (ToolbarMaterialFontName.Notes, null!));
            TrailingToolbarIconItems.Add("FillColor", ("", new Color()));
            TrailingToolbarIconItems.Add("Opacity", (ToolbarMaterialFontName.Opacity, null!));
            TrailingToolbarIconItems.Add("DeleteSeparator", ("Separator", null!));
            TrailingToolbarIconItems.Add("Delete", (ToolbarMaterialFontName.Delete, null!));

            AddItems(TrailingToolbarIconItems, false);
            // Both handlers subscribed here are removed again at the start of DisposeItem.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
                ScrollableToolbar.Tapped += SecondaryAnnotationToolbar_Tapped;


                ScrollableToolbar.ItemTouchInteraction += SecondaryAnnotationToolbar_Touch;
                // When the viewer has tooltip settings, this toolbar takes them, with the tooltip
                // position forced to Bottom.
                if (this.pdfViewer.TooltipSettings != null)
                {
                    this.ScrollableToolbar.ToolTipSettings = this.pdfViewer.TooltipSettings;
                    this.ScrollableToolbar.ToolTipSettings.ToolTipPosition = ToolbarRelativePosition.Bottom;
                }
            }
        }

        /// <summary>
        /// To update horizontal toolbar item image according to the mobile device language direction.
        /// </summary>
        internal void UpdateToolbarBackIcon()
        {
            // The back item is found by its key. In right-to-left layout its glyph is turned 180
            // degrees to point the other way, and any other direction resets the rotation to 0, so
            // calling this again after the direction changes restores the glyph.
            if (this.ScrollableToolbar?.Items?.OfType<SfToolbarItem>().FirstOrDefault(i => i.Name == "SecondaryAnnotationBackIcon") is { } toolbarItem && toolbarItem.View != null)
            {
                toolbarItem.View.Rotation = this.pdfViewer.FlowDirection == FlowDirection.RightToLeft ? 180 : 0;
            }
        }

        /// <summary>
        /// To dispose the mobile horizontal toolbar items
        /// </summary>
        internal void DisposeItem()
        {
            // Handlers are detached first so that no tap or touch event reaches this object while
            // its items are being torn down.
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= SecondaryAnnotationToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= SecondaryAnnotationToolbar_Touch;
            }
            if (ScrollableToolbar?.Items != null)
            {
                // Each item is released in three steps: its own DisposeToolBarItem, then
                // disconnecting the platform handler of its view, then dropping the view
                // reference. Items whose View is already null are skipped.
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }
            // Once the items are released, the item collection, the children and the toolbar's own
            // handler are cleared, and the toolbar is disposed and set to null. The fixed and
            // overlay toolbars below get the same per-item treatment.
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar?.Handler?.DisconnectHandler();
            if (ScrollableToolbar != null) ScrollableToolbar.Handler = null;
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;
            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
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
                        item.DisposeToolBarItem();
                        item.View.Handler?.DisconnectHandler();
                        item.View = null;
                    }
                }
            }
            OverlayToolbar?.Handler?.DisconnectHandler();
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar = null;
            FixedToolbarView?.Handler?.DisconnectHandler();
            FixedToolbarView = null;
            // Clearing iconView drops the last touched view, so the touch handler no longer holds
            // a reference to it.
            iconView = null;
        }

        /// <summary>
        ///  To add default item to the annotation toobar
        /// </summary>
        internal void AddItems(Dictionary<string, (string, Color)> ToolbarIconsItems, bool isLeadingItems)
        {
            // Items are added in the order the dictionary yields them, and that order becomes
            // their order in the toolbar.
            foreach (var item in ToolbarIconsItems)
            {
                View itemView;

                // The separator test looks at the glyph, not the key, so any entry whose glyph is
                // "Separator" becomes a SeparatorView in the viewer's separator color, inset 20.5
                // at top and bottom.
                if (item.Value.Item1.Equals("Separator"))
                {
                    itemView = new SeparatorView(true);
                    itemView.Background = pdfViewer.MobileSeparatorColor;
                    itemView.Margin = new Thickness(0, 20.5, 0, 20.5);
                }
                else
                {
                    // Only the two color items get the view-model overload of ToolbarButtonIcon;
                    // every other button gets just its glyph and color, with a margin of 4 at the
                    // sides and 12 at top and bottom.
                    if (item.Key.Equals("FillColor") || item.Key.Equals("StokeColor"))
                    {
                        itemView = new ToolbarButtonIcon(item.Value.Item1, item.Value.Item2, pdfViewer.SecondaryAnnotationToolbarViewModel);
                    }
                    else
                    {
                        itemView = new ToolbarButtonIcon(item.Value.Item1, item.Value.Item2);
                    }
                    itemView.Margin = new Thickness(4, 12, 4, 12);
                }
                // Leading items get Leading alignment and a tooltip, except AnnotationType, which
                // gets none.
                if (isLeadingItems)
                {
                    var mobileToolbarItem = new SfToolbarItem() { View = itemView, Alignment = ToolbarItemAlignment.Leading, Name = item.Key };
                    if (!(item.Key.Equals("AnnotationType")))
                    {
                        var toolbarItem1 = this.GetTooltipText(item.Key);
                        mobileToolbarItem.ToolTipText = toolbarItem1;
                    }
                    this.ScrollableToolbar?.Items?.Add(mobileToolbarItem);
                    // These leading items are created hidden, so at first the leading side shows
                    // only the back icon and its separator.
                    if (item.Key.Equals("TextColor") || item.Key.Equals("TextSize") || item.Key.Equals("TextPropertySeparator") || item.Key.Equals("AnnotationType") || item.Key.Equals("BorderStyle") || item.Key.Equals("Signature"))
                    {
                        itemView.IsVisible = false;
                    }
                }
                else
                {
                    // Every trailing item gets a tooltip and Trailing alignment.
                    var toolbarItem1 = this.GetTooltipText(item.Key);
                    this.ScrollableToolbar?.Items?.Add(new SfToolbarItem() { View = itemView, Alignment = ToolbarItemAlignment.Trailing, Name = item.Key, ToolTipText = toolbarItem1 });
                    // With these hidden, a freshly built toolbar shows only Thickness and
                    // StokeColor on the trailing side.
                    if (item.Key.Equals("FillColor") || item.Key.Equals("Edit") || item.Key.Equals("Notes") || item.Key.Equals("DeleteSeparator") || item.Key.Equals("Delete") || item.Key.Equals("TextFillColor") || item.Key.Equals("Opacity"))
                    {
                        itemView.IsVisible = false;
                    }
                }

                // The id joins the toolbar name and the key; for example
                // "RectangleAnnotationEditToolbar" plus "Delete" gives
                // "RectangleAnnotationEditToolbarDelete". The same id serves as both the
                // AutomationId and the semantic description.
                string id = this.Name + item.Key;
                itemView.AutomationId = id;
                SemanticProperties.SetDescription(itemView, id);
                // The same view is also wrapped in a ToolbarItem under its key and added to Items,
                // so both collections refer to one view per entry.
                var toolbarItem = new ToolbarItem(itemView, item.Key);
                Items?.AddExistingItem(toolbarItem);
            }
        }

        /// <summary>
        ///  To get Tooltip for icon item
        /// </summary>
        /// <param name="name"></param>
        private string GetTooltipText(string name)
        {
            // Some keys differ from their resource names and are renamed first:
            // SecondaryAnnotationBackIcon to Back, Notes to Note, TextSize to FontSize, FillColor
            // to Fill, StokeColor to Stroke. All other keys are looked up as they are.
            if (name == "SecondaryAnnotationBackIcon")
            {
                name = "Back";
            }
            else if (name == "Notes")
            {
                name = "Note";
            }
            else if (name == "TextSize")
            {
                name = "FontSize";
            }
            else if (name == "FillColor")
            {
                name = "Fill";
            }
            else if (name == "StokeColor")
            {
                name = "Stroke";
            }
            string toolbarItemTextResult = SfPdfViewerResources.GetLocalizedString(name);
            // When the localized lookup gives null or an empty string, the renamed key itself
            // becomes the tooltip, for example "Stroke" for StokeColor.
            if (string.IsNullOrEmpty(toolbarItemTextResult))
            {
                toolbarItemTextResult = name;
            }
            return toolbarItemTextResult;
        }

        //To get the annotation border style icon

        private string? GetBorderStyleIcon()
        {
            // Returns the cloud glyph only for the polygon toolbar; every other toolbar gets null,
            // so the constructor adds no BorderStyle item for it.
            string? borderStyle = null;
            if (this is PolygonSecondaryAnnotationToolbarView)
            {
                borderStyle = ToolbarMaterialFontName.Cloud;
            }
            return borderStyle;
        }


        // To get the annotation icon
        private string? GetAnnotationIcon()
        {
            // The first matching type check wins. Toolbar types that have no branch here, such as
            // the free text toolbar, get null, so the constructor adds no AnnotationType item for
            // them.
            string? iconFont = null;
            if (this is RectangleSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Rectangle;
            }
            else if (this is CircleSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Circle;
            }
            else if (this is LineSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Line;
            }
            else if (this is ArrowSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Arrow;
            }
            else if (this is PolylineSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Polyline;
            }
            else if (this is PolygonSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Polygon;
            }
            else if (this is HighlightAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Highlight;
            }
            else if (this is StrikeOutAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.StrikeThrough;
            }

            else if (this is UnderlineAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Underline;
            }

            else if (this is SquigglyAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Squiggly;
            }
            else if (this is InkSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Ink;
            }
            else if (this is StickyNoteSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.StickyNoteIcons;
            }
            else if (this is EraserSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Eraser;
            }
            else if (this is StampSecondaryAnnotationToolbarView)
            {
                iconFont = ToolbarMaterialFontName.Stamp;
            }

            return iconFont;
        }

        /// <summary>
        /// To get the annotation setting instance
        /// </summary>
        private object? AnnotationBindingContext()
        {
            // Unlike GetAnnotationIcon, these checks are separate ifs rather than an else chain,
            // so every matching check assigns and the last match wins. A toolbar type with no
            // check here, such as eraser or stamp, yields null.
            object? bindingContext = null;
            if (this is RectangleSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Square;
            }
            if (this is CircleSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Circle;
            }

            if (this is LineSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Line;
            }
            if (this is ArrowSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Arrow;
            }
            if (this is PolygonSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Polygon;
            }
            if (this is PolylineSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Polyline;
            }
            if (this is HighlightAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Highlight;
            }
            if (this is StrikeOutAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.StrikeOut;
            }
            if (this is UnderlineAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Underline;
            }
            if (this is SquigglyAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Squiggly;
            }
            if (this is InkSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.Ink;
            }
            if (this is FreeTextSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.FreeText;
            }
            if (this is StickyNoteSecondaryAnnotationToolbarView)
            {
                bindingContext = pdfViewer.AnnotationSettings.StickyNote;
            }

            return bindingContext;
        }



        /// <summary>
        /// Gives the icon under the pointer the pressed color while the pointer is over it, and
        /// puts the previously touched icon back to transparent.
        /// </summary>
        private void SecondaryAnnotationToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // The previously touched view is reset to transparent before the new one is taken.
            // Views that have a Style are never recolored here, so their style keeps control of
            // their background.
            if (this.iconView != null && this.iconView.Style == null) this.iconView.BackgroundColor = Colors.Transparent;
            this.iconView = e?.ToolbarItem?.View;
            // Only an Entered action on an enabled view paints the pressed color; any other
            // action, or a disabled view, leaves the view transparent.
            if (this.iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Entered && this.iconView.IsEnabled)
            {
                if (this.iconView.Style == null) this.iconView.BackgroundColor = this.pdfViewer?.MobileToolbarIconIsPressedColor;
            }
            else if (this.iconView != null)
            {
                if (this.iconView.Style == null) this.iconView.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Dispatches a tap by the tapped item's name. At most one branch of the else-if chain
        /// runs, and Opacity is handled by the separate if at the end.
        /// </summary>
        private void SecondaryAnnotationToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var itemName = e.NewToolbarItem?.Name;
            // Taps that carry no item name, including ones with no new item, are ignored.
            if (itemName == null) return;

            if (e?.NewToolbarItem?.View != null)
            {
                // The tapped view's accessibility is set from its item name before any action is
                // taken.
                e.NewToolbarItem.View.SetAccessibility(itemName);
            }
            if (itemName.Equals("SecondaryAnnotationBackIcon") && pdfViewer != null)
            {
                // Back first leaves annotation mode and deselects the selected annotation. It then
                // hides every pop-up panel the viewer owns and clears their visibility flags, so
                // none of them reappears with the next toolbar.
                pdfViewer.AnnotationMode = AnnotationMode.None;
                pdfViewer.DeselectAnnotation(pdfViewer.SelectedAnnotation);
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                }
                if (pdfViewer.ColorToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                }
                // This toolbar, and the undo and redo views of every TopToolbarView in the
                // viewer's list, are hidden only when this toolbar is still visible.
                if (this.ScrollableToolbar != null && this.ScrollableToolbar.IsVisible)
                {
                    this.ScrollableToolbar.IsVisible = false;
                    // The bound re-reads Toolbars?.Count on each pass; when the list is null the
                    // comparison is false and the loop is skipped.
                    for (int i = 0; i < pdfViewer.Toolbars?.Count; i++)
                    {
                        if (pdfViewer.Toolbars[i] is TopToolbarView toolbar)
                        {
                            if (toolbar?.UndoView?.View != null)
                            {
                                toolbar.UndoView.View.IsVisible = false;
                            }
                            if (toolbar?.RedoView?.View != null)
                            {
                                toolbar.RedoView.View.IsVisible = false;
                            }
                        }
                    }
                }

                // The toolbar's Name decides where Back leads. The six shape edit toolbars return
                // to the viewer's shape toolbar, whose scroll indicators are then reset: in
                // right-to-left layout the start indicator shows, otherwise the end indicator
                // shows.
                if (Name != null && (Name.Equals("RectangleAnnotationEditToolbar") || Name.Equals("CircleAnnotationEditToolbar") || Name.Equals("LineAnnotationEditToolbar") || Name.Equals("ArrowAnnotationEditToolbar") || Name.Equals("PolygonAnnotationEditToolbar") || Name.Equals("PolylineAnnotationEditToolbar")))
                {
                    pdfViewer?.RenderToolbarView(pdfViewer.ShapeAnnotationsToolbarViewMobile, true);
                    if (pdfViewer != null && pdfViewer.ShapeAnnotationsToolbarViewMobile != null && pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorEnd != null && pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorStart != null)
                    {
                        if (pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                        {
                            pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorEnd.IsVisible = false;
                            pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorStart.IsVisible = true;
                        }
                        else
                        {
                            pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorEnd.IsVisible = true;
                            pdfViewer.ShapeAnnotationsToolbarViewMobile.ScrollableIndicatorStart.IsVisible = false;
                        }
                    }
                }
                // The four text markup edit toolbars return to the text markup toolbar instead;
                // any other name re-renders nothing here.
                if (Name != null && (Name.Equals("HighlightAnnotationEditToolbar") || Name.Equals("StrikeOutAnnotationEditToolbar") || Name.Equals("UnderlineAnnotationEditToolbar") || Name.Equals("SquigglyAnnotationEditToolbar")))
                {
                    pdfViewer?.RenderToolbarView(pdfViewer.TextMarkupToolbarViewMobile, true);
                }
                if (pdfViewer?.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null) pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (pdfViewer != null && (itemName.Equals("Thickness") || itemName.Equals("TextSize")))
            {
                // Thickness and TextSize share the slider panel, which is created on first use and
                // kept on the viewer for all toolbars.
                if (pdfViewer.SliderToolbarViewMobile == null)
                {
                    pdfViewer.SliderToolbarViewMobile = new SliderToolbarView(this.pdfViewer);
                }
                // The color panel is hidden so that only one bottom panel is shown at a time.
                if (pdfViewer?.ColorToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                }
                if (pdfViewer?.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    // The opacity and free text color flags are cleared first, then exactly one of
                    // the thickness and text size flags is set, depending on the tapped item.
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsStrokeOpacityToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFreeTextFontColorPalatteVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFreetextFillColorChanging = false;

                    if (itemName.Equals("Thickness"))
                    {
                        pdfViewer.SliderToolbarViewMobile.IsTextSizeToolbarVisible = false;
                        pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = true;
                    }
                    else if (itemName.Equals("TextSize"))
                    {
                        // TextSize also clears the color panel's free text font color flag, when
                        // that panel exists.
                        if (pdfViewer.ColorToolbarViewMobile != null)
                        {
                            pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging = false;
                        }
                        pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                        pdfViewer.SliderToolbarViewMobile.IsTextSizeToolbarVisible = true;
                    }
                    // On first use the panel is anchored to the bottom of the viewer's toolbar
                    // grid with height 64 and a three-row span, added to the grid, shown, and
                    // loaded with slider values. IsAddedInView keeps it from being added to the
                    // grid a second time.
                    if (!pdfViewer.SliderToolbarViewMobile.IsAddedInView)
                    {
                        pdfViewer.SliderToolbarViewMobile.IsAddedInView = true;
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.VerticalOptions = LayoutOptions.End;
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.HeightRequest = 64;
                        Grid.SetRowSpan(pdfViewer.SliderToolbarViewMobile.FixedToolbarView, 3);
                        this.pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.SliderToolbarViewMobile.FixedToolbarView);
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = true;
                        pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                    }
                    else
                    {
                        // Later taps toggle the panel and refresh the slider values only when it
                        // becomes visible; for example, tapping Thickness twice shows the panel
                        // and then hides it.
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = !pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible;
                        if (pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible) pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                    }
                    // The color panel's stroke and fill flags are cleared, and the slider panel's
                    // bottom margin is set to 64 on every tap.
                    if (pdfViewer.ColorToolbarViewMobile != null)
                    {
                        pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                        pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                    }
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.Margin = new Thickness(0, 0, 0, 64);
                }
                // Thickness and TextSize taps also hide the sticky note icon bar.
                if (pdfViewer?.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null) pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (pdfViewer != null && (itemName.Equals("StokeColor") || itemName.Equals("FillColor") || itemName.Equals("TextFillColor") || itemName.Equals("TextColor")))
            {
                // All four color items share one color panel, which is also created lazily and
                // kept on the viewer.
                if (pdfViewer.ColorToolbarViewMobile == null)
                {
                    pdfViewer.ColorToolbarViewMobile = new ColorToolbarView(this.pdfViewer);
                }

                if (pdfViewer.ColorToolbarViewMobile.FixedToolbarView != null)
                {
                    // On first use the panel is anchored at the grid bottom with height 64, a
                    // three-row span and a bottom margin of 64, added to the grid, and shown.
                    if (!pdfViewer.ColorToolbarViewMobile.IsAddedInView)
                    {
                        pdfViewer.ColorToolbarViewMobile.IsAddedInView = true;
                        pdfViewer.ColorToolbarViewMobile.FixedToolbarView.VerticalOptions = LayoutOptions.End;
                        pdfViewer.ColorToolbarViewMobile.FixedToolbarView.HeightRequest = 64;
                        Grid.SetRowSpan(pdfViewer.ColorToolbarViewMobile.FixedToolbarView, 3);
                        pdfViewer.ColorToolbarViewMobile.FixedToolbarView.Margin = new Thickness(0, 0, 0, 64);
                        this.pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.ColorToolbarViewMobile.FixedToolbarView);
                        pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = true;
                    }
                    else
                    {
                        // If the slider panel is open, it is hidden and the color panel is forced
                        // hidden, so the single toggle below always leaves the color panel shown.
                        if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null && pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible)
                        {
                            pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                            if (pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible)
                            {
                                pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                            }
                        }
                        else
                        {
                            // Tapping a different color kind from the one whose flag is set
                            // toggles the panel here, and the unconditional toggle below reverses
                            // that, so the panel keeps its state and only switches kind. For
                            // example, with the stroke palette open, tapping FillColor toggles
                            // twice and the panel stays open; tapping FillColor again matches none
                            // of these cases, so the single toggle below closes it.
                            if (((itemName.Equals("StokeColor") && (pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging || pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging)) ||
                                (itemName.Equals("FillColor") && (pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging || pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging)) ||
                                (itemName.Equals("TextColor") && (pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging)) ||
                                (itemName.Equals("TextFillColor") && (pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible || pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging))))
                            {
                                pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = !pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible;
                            }
                        }

                        // This toggle runs on every tap after the first. On its own it opens or
                        // closes the panel; after the toggle above, it restores the panel's
                        // previous state.
                        pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = !pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible;
                    }
                }
                // Each color item toggles its own flag and clears the other three, so at most one
                // color kind is marked at a time. In the example above, the fill flag goes from
                // false to true on the first FillColor tap and back to false on the closing tap.
                if (itemName.Equals("StokeColor"))
                {
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = !pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging = false;
                }
                if (itemName.Equals("FillColor"))
                {
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = !pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging = false;
                }
                if (itemName.Equals("TextColor"))
                {
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging = !pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging = false;
                    // Text color also clears the slider's text size flag, when the slider exists.
                    if (pdfViewer.SliderToolbarViewMobile != null)
                    {
                        pdfViewer.SliderToolbarViewMobile.IsTextSizeToolbarVisible = false;
                    }
                }
                if (itemName.Equals("TextFillColor"))
                {
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging = !pdfViewer.ColorToolbarViewMobile.IsFreetextFillColorChanging;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFreetextFontColorChanging = false;
                }
                // Any color tap also hides the sticky note icon bar.
                if (pdfViewer?.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null) pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
            }
            else if (pdfViewer != null && itemName.Equals("Notes"))
            {
                // Notes creates the sticky note icon toolbar on first use and adds it to the
                // viewer's Toolbars list.
                if (pdfViewer.StickyNoteIconsViewMobile == null)
                {
                    pdfViewer.StickyNoteIconsViewMobile = new StickyNoteIconsToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.StickyNoteIconsViewMobile);
                }
                // The icon bar is shown or toggled only while that toolbar's IsVisible is true.
                // The first time, it is anchored, sized and added to the grid like the other
                // panels; after that, each tap toggles it.
                if (pdfViewer.StickyNoteIconsViewMobile.IsVisible && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                {
                    if (!pdfViewer.StickyNoteIconsViewMobile.IsAddedInView)
                    {
                        pdfViewer.StickyNoteIconsViewMobile.IsAddedInView = true;
                        pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.VerticalOptions = LayoutOptions.End;
                        pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.HeightRequest = 64;
                        Grid.SetRowSpan(pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar, 3);
                        pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.Margin = new Thickness(0, 0, 0, 64);
                        this.pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar);
                        pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = true;
                    }
                    else if (pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null)
                    {
                        pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = !pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible;
                    }
                }
                // Opening notes hides the color and slider panels and clears their flags.
                if (pdfViewer.ColorToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                }
                if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
                }
            }
            else if (itemName.Equals("Delete") && pdfViewer != null && pdfViewer.SelectedAnnotation != null)
            {
                // Delete runs only when an annotation is selected, and every panel is hidden
                // before the annotation is removed.
                if (pdfViewer.ColorToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                }
                if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
                }
                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null) pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                // The annotation is removed first; RenderCurrentAnnotationToolbar then switches to
                // the edit toolbar that matches the viewer's current annotation mode.
                pdfViewer.RemoveAnnotation(pdfViewer.SelectedAnnotation);
                this.RenderCurrentAnnotationToolbar();
            }
            else if (itemName.Equals("Edit") && pdfViewer?.SelectedAnnotation != null)
            {
                // Edit, with an annotation selected, calls the viewer's StickyNoteEditLayout and
                // then hides every pop-up panel.
                pdfViewer.StickyNoteEditLayout();
                if (pdfViewer.StickyNoteIconsViewMobile != null && pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar != null) pdfViewer.StickyNoteIconsViewMobile.ScrollableToolbar.IsVisible = false;
                if (pdfViewer.ColorToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
                    pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                }
                if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = false;
                }
            }
            // Opacity is checked after the chain as a separate if; no branch above matches this
            // name, so only this block runs for it.
            if (pdfViewer != null && itemName.Equals("Opacity"))
            {
                if (pdfViewer.SliderToolbarViewMobile == null)
                {
                    pdfViewer.SliderToolbarViewMobile = new SliderToolbarView(this.pdfViewer);
                }
                if (pdfViewer?.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    // The fill opacity flag is set on every tap, whether the panel then opens or
                    // closes.
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = true;
                    // On first use the slider panel is anchored at the grid bottom (height 64,
                    // three-row span), added to the grid and loaded with slider values. Later taps
                    // toggle its visibility and reload the values only when it becomes visible.
                    if (!pdfViewer.SliderToolbarViewMobile.IsAddedInView)
                    {
                        pdfViewer.SliderToolbarViewMobile.IsAddedInView = true;
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.VerticalOptions = LayoutOptions.End;
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.HeightRequest = 64;
                        Grid.SetRowSpan(pdfViewer.SliderToolbarViewMobile.FixedToolbarView, 3);
                        this.pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.SliderToolbarViewMobile.FixedToolbarView);
                        pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                    }
                    else
                    {
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = !pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible;
                        if (pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible) pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                    }
                    pdfViewer.SliderToolbarViewMobile.FixedToolbarView.Margin = new Thickness(0, 0, 0, 64);
                }
            }
        }
        /// <summary>
        /// Re-renders the edit toolbar for the viewer's current annotation mode. The mode holds one
        /// value, so at most one check matches; modes without an entry here, or whose toolbar is
        /// null, render nothing.
        /// </summary>
        private void RenderCurrentAnnotationToolbar()
        {
            if (this.pdfViewer != null)
            {
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Highlight && this.pdfViewer.HighlightEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.HighlightEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Underline && this.pdfViewer.UnderlineEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.UnderlineEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.StrikeOut && this.pdfViewer.StrikeOutEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.StrikeOutEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Squiggly && this.pdfViewer.SquigglyEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.SquigglyEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Square && this.pdfViewer.RectangleEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.RectangleEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Arrow && this.pdfViewer.ArrowEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.ArrowEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Circle && this.pdfViewer.CircleEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.CircleEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Line && this.pdfViewer.LineEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.LineEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Polygon && this.pdfViewer.PolygonEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.PolygonEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Polyline && this.pdfViewer.PolylineEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.PolylineEditToolbarViewMobile, true);
                if (this.pdfViewer.AnnotationMode == AnnotationMode.Ink && this.pdfViewer.InkEditToolbarViewMobile != null) this.pdfViewer.RenderToolbarView(this.pdfViewer.InkEditToolbarViewMobile, true);
            }
        }
        /// <summary>
        /// To change the visibility of the annotation toolbar
        /// </summary>
        /// <param name="isVisible"></param>
        internal override void ChangeVisibility(bool isVisible)
        {
            // Showing only sets IsVisible. Hiding also removes the scrollable toolbar from the
            // viewer's toolbar grid, and nothing here adds it back when it is shown again.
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
        /// Method to add a toolbar item to the toolbar
        /// </summary>
        /// <param name="toolbarItem"></param>
        /// <param name="i"></param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // Without a scrollable toolbar or an item list there is nothing to insert into, so the
            // call does nothing.
            if (this.ScrollableToolbar?.Items == null) return;

            // The current SfToolbarItem entries are copied to a list, and entries of any other
            // type are left out of the rebuilt collection. The counts of Leading and Center items
            // decide the new item's alignment.
            var existingItems = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            int leadingCount = existingItems.Count(x => x.Alignment == ToolbarItemAlignment.Leading);
            int coreCount = existingItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var mobileToolbarItem = new SfToolbarItem()
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };

            // A negative index appends the item at the end of the list as a Center item.
            if (i < 0)
            {
                mobileToolbarItem.Alignment = ToolbarItemAlignment.Center;
                existingItems.Add(mobileToolbarItem);
            }
            else
            {
                // Otherwise the item is inserted at index i: as Leading when i is below the
                // leading count, as Center when i is below the Center count, and as Trailing
                // otherwise. For example, with 4 leading items and no center items, i = 2 gives
                // Leading and i = 5 gives Trailing. List.Insert throws when i is greater than the
                // list length.
                if (i < leadingCount)
                {
                    mobileToolbarItem.Alignment = ToolbarItemAlignment.Leading;
                    existingItems.Insert(i, mobileToolbarItem);
                }
                else if (i < coreCount)
                {
                    mobileToolbarItem.Alignment = ToolbarItemAlignment.Center;
                    existingItems.Insert(i, mobileToolbarItem);
                }
                else
                {
                    mobileToolbarItem.Alignment = ToolbarItemAlignment.Trailing;
                    existingItems.Insert(i, mobileToolbarItem);
                }
            }

            // The toolbar is given a new ObservableCollection built from the list, so its whole
            // item set is replaced at once rather than changed in place.
            this.ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(existingItems);

        }

        /// <summary>
        /// To set the Liquid Glass effect for the toolbar
        /// </summary>
        /// <param name="enableLiquidGlassEffect"></param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }
    }
}
