/*
 * A vertical drop-down list of shape annotation tools for the PDF viewer's desktop annotation
 * toolbar. The constructor builds a table of seven entries, each a key with an icon glyph and a
 * label. AddItems turns each entry into a ToolbarButtonIcon and registers it twice: as an
 * SfToolbarItem in ScrollableToolbar.Items, and as a ToolbarItem in Items. A tap is routed through
 * Toolbar_Tapped, which sets the viewer's AnnotationMode, shows the matching secondary toolbar and
 * a toast, then hides the list. Pointer events drive the highlight through the shared iconView
 * field, and DisposeItem unhooks both handlers before tearing the toolbars down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Syncfusion.Maui.Toolbar;
using Microsoft.Maui.Controls.Shapes;
using Border = Microsoft.Maui.Controls.Border;
using View = Microsoft.Maui.Controls.View;

namespace Syncfusion.Maui.PdfViewer
{
    internal class ShapeAnnotationListView : Toolbar
    {
        #region Fields

        /// <summary>
        /// The viewer supplies the list colours and the current AnnotationMode, and receives the
        /// mode a tap selects. DisposeItem sets it back to null, and most methods here check for
        /// null before using it.
        /// </summary>
        private SfPdfViewer? pdfViewer;
        /// <summary>
        /// The view that currently shows a pressed or hover highlight. AddItems seeds it with the
        /// item that matches the viewer's mode, and ShapeAnnotation_Touch replaces it on every
        /// pointer event so the previous item can be reset to transparent.
        /// </summary>
        private View? iconView;
        /// <summary>
        /// AddItems overwrites this once per added entry, so after construction it holds the last
        /// item added.
        /// </summary>
        private ToolbarItem? pdfViewerToolbarItem;
        /// <summary>
        /// The labels are resolved when the instance is created. When the resource lookup returns
        /// null, the English literal is used instead.
        /// </summary>
        private string squareText = SfPdfViewerResources.GetLocalizedString("Square") ?? "Square";
        private string circleText = SfPdfViewerResources.GetLocalizedString("Circle") ?? "Circle";
        private string lineText = SfPdfViewerResources.GetLocalizedString("Line") ?? "Line";
        private string arrowText = SfPdfViewerResources.GetLocalizedString("Arrow") ?? "Arrow";
        private string polylineText = SfPdfViewerResources.GetLocalizedString("Polyline") ?? "Polyline";
        private string polygonText = SfPdfViewerResources.GetLocalizedString("Polygon") ?? "Polygon";
        private string cloudText = SfPdfViewerResources.GetLocalizedString("Cloud") ?? "Cloud";
        #endregion

        #region Constructor

        /// <summary>
        /// The orientation is set before AddItems runs, so the items are laid out in a vertical
        /// list.
        /// </summary>
        public ShapeAnnotationListView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "ShapeAnnotationDropDown";
            Items = new ToolbarItemCollection(this);
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }
            // Each key becomes the item's Name, which Toolbar_Tapped switches on, and it also
            // forms the automation id. Item1 is the icon glyph and Item2 is the label already
            // resolved above.
            Dictionary<string, (string, string)> toolbarIconsItems = new Dictionary<string, (string, string)>();
            toolbarIconsItems.Add("Square", (ToolbarMaterialFontName.Square, squareText));
            toolbarIconsItems.Add("Circle", (ToolbarMaterialFontName.Circle, circleText));
            toolbarIconsItems.Add("Line", (ToolbarMaterialFontName.Line, lineText));
            toolbarIconsItems.Add("Arrow", (ToolbarMaterialFontName.Arrow, arrowText));
            toolbarIconsItems.Add("Polygon", (ToolbarMaterialFontName.Polygon, polygonText));
            toolbarIconsItems.Add("Polyline", (ToolbarMaterialFontName.Polyline, polylineText));
            toolbarIconsItems.Add("Cloud", (ToolbarMaterialFontName.Cloud, cloudText));
            // The entries are added before the event handlers below are attached.
            AddItems(toolbarIconsItems);
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.AutomationId = this.Name;
                ScrollableToolbar.Background = Colors.Transparent;
                // Taps select a shape tool, and touch interactions drive the hover and pressed
                // highlight. DisposeItem detaches both handlers.
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += ShapeAnnotation_Touch;
            }
        }

        #endregion

        #region Internal Method

        /// <summary>
        /// Builds one icon per entry and adds it to both item collections. An entry is skipped
        /// entirely when the icon's labels or pdfViewer are null, and it is left out of both
        /// collections when ScrollableToolbar or its Items are null.
        /// </summary>
        internal void AddItems(Dictionary<string, (string, string)> toolbarIconsItems)
        {
            foreach (var item in toolbarIconsItems)
            {
                // Item2 is already the localized label, so GetDisplayTextForKey normally returns
                // it unchanged through its default branch. Only a label that equals one of the
                // English keys is swapped for the matching field, which holds that same text when
                // the fallback applied.
                var text = GetDisplayTextForKey(item.Value.Item2);
                var icon = new ToolbarButtonIcon(item.Value.Item1, text, true, ToolbarConstants.ListViewWidthDesktop, ToolbarConstants.ShapeAnnotationListViewLabelItemsWidthRequest);

                if (icon is not null && pdfViewer is not null && icon.IconLabel != null && icon.IconNameLabel != null)
                {
                    icon.IconLabel.TextColor = pdfViewer.ShapeAnnotationListViewTextColor;
                    icon.IconNameLabel.TextColor = pdfViewer.ShapeAnnotationListViewTextColor;
                    // For example, the Square entry gets the id "ShapeAnnotationDropDownSquare",
                    // used for both AutomationId and the semantic description.
                    var id = Name + item.Key;
                    icon.AutomationId = id;
                    SemanticProperties.SetDescription(icon, id);

                    // Pre-highlights the tool that is already active. Polygon and Cloud both map
                    // to AnnotationMode.Polygon, so in that mode both entries are highlighted, and
                    // iconView ends up holding whichever of them is added later.
                    if (pdfViewer is not null && pdfViewer.AnnotationMode == this.GetAnnotationModeFromKey(item.Key))
                    {
                        icon.Background = this.GetPressedColor();
                        icon.StrokeShape = this.GetRoundRectangle();
                        this.iconView = icon;
                    }
                    var sfFixedToolbar = this.ScrollableToolbar;
                    // The continue also skips the Items registration below, so the two collections
                    // stay in step.
                    if (sfFixedToolbar == null) continue;
                    var fixedItems = sfFixedToolbar.Items;
                    if (fixedItems == null) continue;
                    var toolbarItem = new SfToolbarItem
                    {
                        View = icon,
                        Alignment = ToolbarItemAlignment.Leading,
                        Name = item.Key
                    };
                    // Alignment is Leading for every entry, which AddItemInToolbar relies on when
                    // it counts Leading items to place later insertions.
                    fixedItems.Add(toolbarItem);
                    this.pdfViewerToolbarItem = new ToolbarItem(icon, item.Key);
                    this.Items?.AddExistingItem(this.pdfViewerToolbarItem);
                }
            }
        }

        /// <summary>
        /// Maps an English key to its localized label. Any other string is returned as it is.
        /// </summary>
        private string GetDisplayTextForKey(string key)
        {
            switch (key)
            {
                case "Square": return this.squareText;
                case "Circle": return this.circleText;
                case "Line": return this.lineText;
                case "Arrow": return this.arrowText;
                case "Polyline": return this.polylineText;
                case "Polygon": return this.polygonText;
                case "Cloud": return this.cloudText;
                default: return key;
            }
        }

        /// <summary>
        /// Cloud has no mode of its own. It draws as a polygon, and Toolbar_Tapped tells the two
        /// apart by setting the polygon BorderStyle. An unknown key yields None, which does not
        /// match an active tool.
        /// </summary>
        private AnnotationMode GetAnnotationModeFromKey(string key)
        {
            switch (key)
            {
                case "Square": return AnnotationMode.Square;
                case "Circle": return AnnotationMode.Circle;
                case "Line": return AnnotationMode.Line;
                case "Arrow": return AnnotationMode.Arrow;
                case "Polyline": return AnnotationMode.Polyline;
                case "Polygon":
                case "Cloud":
                    return AnnotationMode.Polygon;
                default: return AnnotationMode.None;
            }
        }
        /// <summary>
        /// Mirrors this list's visibility onto the desktop toolbar's Shape button. That button
        /// shows the pressed colour while the list is open and is transparent when the list is
        /// closed. Any other property change is ignored.
        /// </summary>
        private void ShapeAnnotationToolbarView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                if (pdfViewer != null && pdfViewer.AnnotationsToolbarViewDesktop != null && pdfViewer.AnnotationsToolbarViewDesktop.ShapeButton != null)
                {
                    if (this.IsVisible)
                    {
                        pdfViewer.AnnotationsToolbarViewDesktop.ShapeButton.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                    }
                    else
                    {
                        pdfViewer.AnnotationsToolbarViewDesktop.ShapeButton.Background = Colors.Transparent;
                    }
                }
            }
        }
        /// <summary>
        /// The Background brush of each item's view is reset here, as the highlight is set through
        /// it. The stroke shape is left as it is.
        /// </summary>
        internal void DisappearHighlight()
        {
            if (this.ScrollableToolbar?.Items != null)
            {
                // OfType skips entries that are not SfToolbarItem, and an item with no View is
                // left alone.
                foreach (var sfToolbarItem in this.ScrollableToolbar.Items.OfType<SfToolbarItem>())
                {
                    if (sfToolbarItem.View != null)
                    {
                        sfToolbarItem.View.Background = Colors.Transparent;
                    }
                }
            }
        }
        /// <summary>
        /// The key is the Name that AddItems gave the SfToolbarItem. A tap with no new item, or
        /// after pdfViewer is cleared, does nothing.
        /// </summary>
        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            if (e?.NewToolbarItem == null || pdfViewer == null) return;

            var key = e.NewToolbarItem.Name;
            switch (key)
            {
                case "Square":
                    // Each secondary toolbar is created on first use, stored on the viewer, and
                    // added to its Toolbars once. Later taps reuse it, and the other cases follow
                    // the same pattern.
                    if (pdfViewer.RectangleSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.RectangleSecondaryAnnotationToolbarViewDesktop = new RectangleSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.RectangleSecondaryAnnotationToolbarViewDesktop);
                    }
                    // The mode is set before RenderToolbarView, so the secondary toolbar is shown
                    // with the new mode already active.
                    pdfViewer.AnnotationMode = AnnotationMode.Square;
                    pdfViewer.RenderToolbarView(pdfViewer.RectangleSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawSquareToastMessage") ?? "Drag to draw a square", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Circle":
                    if (pdfViewer.CircleSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.CircleSecondaryAnnotationToolbarViewDesktop = new CircleSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.CircleSecondaryAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Circle;
                    pdfViewer.RenderToolbarView(pdfViewer.CircleSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawCircleToastMessage") ?? "Drag to draw a circle", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Line":
                    if (pdfViewer.LineSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.LineSecondaryAnnotationToolbarViewDesktop = new LineSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.LineSecondaryAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Line;
                    pdfViewer.RenderToolbarView(pdfViewer.LineSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawLineToastMessage") ?? "Drag to draw a line", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Arrow":
                    if (pdfViewer.ArrowSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.ArrowSecondaryAnnotationToolbarViewDesktop = new ArrowSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.ArrowSecondaryAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Arrow;
                    pdfViewer.RenderToolbarView(pdfViewer.ArrowSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawArrowToastMessage") ?? "Drag to draw an arrow", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Polyline":
                    if (pdfViewer.PolylineSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.PolylineSecondaryAnnotationToolbarViewDesktop = new PolylineSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.PolylineSecondaryAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationMode = AnnotationMode.Polyline;
                    pdfViewer.RenderToolbarView(pdfViewer.PolylineSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawPolylineToastMessage") ?? "Tap to begin drawing a polyline", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Polygon":
                    if (pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop = new PolygonSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop);
                    }
                    // Polygon and Cloud share one mode and one secondary toolbar, so the border
                    // style must be set on every tap. Otherwise a polygon drawn after a cloud
                    // would keep the cloudy border, and the reverse.
                    pdfViewer.AnnotationSettings.Polygon.BorderStyle = BorderStyle.Solid;
                    pdfViewer.AnnotationMode = AnnotationMode.Polygon;
                    pdfViewer.RenderToolbarView(pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawPolygonToastMessage") ?? "Tap to begin drawing a polygon", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
                case "Cloud":
                    // Cloud reuses the polygon secondary toolbar rather than having its own.
                    if (pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop == null)
                    {
                        pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop = new PolygonSecondaryAnnotationToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop);
                    }
                    pdfViewer.AnnotationSettings.Polygon.BorderStyle = BorderStyle.Cloudy;
                    pdfViewer.AnnotationMode = AnnotationMode.Polygon;
                    pdfViewer.RenderToolbarView(pdfViewer.PolygonSecondaryAnnotationToolbarViewDesktop, true);
                    pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("DrawCloudToastMessage") ?? "Tap to begin drawing a cloud", Microsoft.Maui.Controls.LayoutOptions.Center);
                    break;
            }
            // The list closes after any tap that gets this far, including one whose key matches no
            // case.
            if (pdfViewer.ShapeAnnotationListViewLayout != null)
                pdfViewer.ShapeAnnotationListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// Keeps the highlight on at most one item. When the pointer is still on iconView, that
        /// item gets a fixed translucent tint. Otherwise the previous item is reset to transparent.
        /// iconView then moves to the item under the pointer, which is styled by its pointer
        /// action. DraggingActivated shows the pressed colour, Entering or EnteredToItem shows the
        /// hover colour, and Exited clears the highlight. Any other action keeps the result of the
        /// first step.
        /// </summary>
        private void ShapeAnnotation_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (pdfViewer == null) return;

            if (this.iconView != null && iconView.Equals(e?.ToolbarItem?.View) && iconView.IsEnabled)
            {
                if (this.iconView is Border iconBorder)
                {
                    iconBorder.Background = Color.FromRgba(73, 69, 79, 20);
                    iconBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0) };
                }
            }
            else
            {
                if (this.iconView != null)
                {
                    // This reset applies to any View, while the styling below only applies when
                    // the view is a Border.
                    this.iconView.Background = Colors.Transparent;
                }
            }
            // Becomes null when the event carries no item view, so the later branches are skipped.
            this.iconView = e?.ToolbarItem?.View == null ? null : e.ToolbarItem?.View;

            // Disabled items never receive the pressed or hover styling.
            if (this.iconView != null && e != null && e.PointerActions is ToolbarItemPointerActions.DraggingActivated && pdfViewer != null && iconView.IsEnabled)
            {
                if (this.iconView is Border iconBorder)
                {
                    iconBorder.Background = this.GetPressedColor();
                    iconBorder.StrokeShape = this.GetRoundRectangle();
                }
            }
            else if (this.iconView != null && ((e != null && e.PointerActions is ToolbarItemPointerActions.EnteredToItem) || (e != null && e.PointerActions is ToolbarItemPointerActions.Entering)) && pdfViewer != null && iconView.IsEnabled)
            {
                if (this.iconView is Border iconBorder)
                {
                    iconBorder.Background = this.GetHoverColor();
                    iconBorder.StrokeShape = this.GetRoundRectangle();
                }
            }
            else if (this.iconView != null && (e != null && e.PointerActions is ToolbarItemPointerActions.Exited))
            {
                if (this.iconView is Border iconBorder)
                {
                    iconBorder.Background = Colors.Transparent;
                    iconBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0) };
                }
            }
        }
        /// <summary>
        /// A fresh shape with square corners is returned on each call, so no shape instance is
        /// shared between item views.
        /// </summary>
        private RoundRectangle GetRoundRectangle()
        {
            return new RoundRectangle { CornerRadius = new CornerRadius(0) };
        }
        /// <summary>
        /// The pressed colour is read from the viewer on each call, so a change to
        /// ShapeAnnotationListViewPressedColor applies to the next highlight.
        /// </summary>
        private SolidColorBrush GetPressedColor()
        {
            return new SolidColorBrush(pdfViewer?.ShapeAnnotationListViewPressedColor);
        }
        /// <summary>
        /// Falls back to transparent, which shows no hover effect, once pdfViewer has been cleared.
        /// </summary>
        private Color GetHoverColor()
        {
            return pdfViewer?.ShapeAnnotationListViewHoverColor ?? Colors.Transparent;
        }

        /// <summary>
        /// Tears the list down and leaves the instance unusable. The handlers are detached first,
        /// so no tap or touch runs against a toolbar being cleared. The scrollable, fixed and
        /// overlay toolbars are each emptied the same way: every SfToolbarItem with a view is
        /// disposed and its view released, then the collection is cleared and the toolbar reference
        /// is set to null.
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= ShapeAnnotation_Touch;
            }
            if (ScrollableToolbar != null && ScrollableToolbar.Items != null)
            {
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View = null;
                    }
                }
            }
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Children.Clear();
            ScrollableToolbar?.Clear();
            // The platform handler is disconnected before Dispose, so the native view is released
            // together with the toolbar.
            ScrollableToolbar?.Handler?.DisconnectHandler();
            ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;

            if (FixedToolbar != null && FixedToolbar.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
                    {
                        item.DisposeToolBarItem();
                        item.View = null;
                    }
                }
            }
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;

            if (OverlayToolbar != null && OverlayToolbar.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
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
            // Dropping iconView and, below, pdfViewer releases the last references this list holds
            // to item views and to the viewer.
            iconView = null;
            for (var i = 0; i < Items?.toolbarItems.Count; i++)
            {
                var item = Items.toolbarItems[i];
                Items?.toolbarItems.Remove(item);
            }
            Items?.toolbarItems.Clear();
            Items = null;
            Name = null;
            pdfViewer = null;

        }

        /// <summary>
        /// Overridden to do nothing, so a visibility request made through this method leaves the
        /// list unchanged. The list is hidden in Toolbar_Tapped by setting
        /// ShapeAnnotationListViewLayout.IsVisible.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            return;
        }

        /// <summary>
        /// The index picks both the position and the alignment. For example, with the seven Leading
        /// items from AddItems and no Center items: i = 3 inserts a Leading item at 3, i = 7
        /// appends a Trailing item, i = 20 is clamped to the count and also appends a Trailing
        /// item, and i = -1 appends a Center item.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (this.ScrollableToolbar?.Items == null) return;
            // Only SfToolbarItem entries are copied, so any other BaseToolbarItem in Items is left
            // out of the collection rebuilt below.
            var sfScrollableItems = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();
            int leadingCount = sfScrollableItems.Count(x => x.Alignment == ToolbarItemAlignment.Leading);
            int centerCount = sfScrollableItems.Count(x => x.Alignment == ToolbarItemAlignment.Center);
            var toolbarItemToAdd = new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name };
            if (i >= 0)
            {
                // Insert based on alignment ranges
                if (i < leadingCount)
                {
                    // Insert in Leading alignment
                    toolbarItemToAdd.Alignment = ToolbarItemAlignment.Leading;
                    // i is below leadingCount here, so the position is within the list's current
                    // range.
                    sfScrollableItems.Insert(i, toolbarItemToAdd);
                }
                else if (i < leadingCount + centerCount)
                {
                    // Insert in Center alignment
                    toolbarItemToAdd.Alignment = ToolbarItemAlignment.Center;
                    sfScrollableItems.Insert(i, toolbarItemToAdd);
                }
                else
                {
                    // Insert in Trailing alignment
                    toolbarItemToAdd.Alignment = ToolbarItemAlignment.Trailing;
                    sfScrollableItems.Insert(Math.Min(i, sfScrollableItems.Count), toolbarItemToAdd);
                }
            }
            else
            {
                // Default: Center alignment (appended at end)
                toolbarItemToAdd.Alignment = ToolbarItemAlignment.Center;
                sfScrollableItems.Add(toolbarItemToAdd);
            }
            // Items is replaced with a new collection built from the edited list, instead of
            // inserting into the bound collection in place.
            this.ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(sfScrollableItems);
        }

        #endregion
    }
}
