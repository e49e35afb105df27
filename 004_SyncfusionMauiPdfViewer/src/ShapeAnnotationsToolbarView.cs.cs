/*
 * Builds the mobile overlay toolbar for picking a shape annotation tool in the PDF viewer, along
 * with a back icon that leaves shape mode. The constructor fills the overlay toolbar and the base
 * Items collection from one key-to-icon dictionary. It then wires the tap, touch and
 * property-change handlers and creates two gradient grids that mark the toolbar's scrollable
 * edges. Tapping a shape creates the matching secondary edit toolbar on the viewer the first time,
 * stores it there, sets the viewer's annotation mode and renders that toolbar. DisposeItem
 * reverses this wiring: it takes the indicators out of the viewer's grid before it clears the
 * fields that reference them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Sliders;
using Syncfusion.Maui.TabView;
using Syncfusion.Pdf.Security;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using StackOrientation = Microsoft.Maui.Controls.StackOrientation;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using Thickness = Microsoft.Maui.Thickness;
using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;
using Rect = Microsoft.Maui.Graphics.Rect;
using Point = Microsoft.Maui.Graphics.Point;
using Size = Microsoft.Maui.Graphics.Size;

using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Shape-picker toolbar bound to one viewer. It overrides ChangeVisibility and AddItemInToolbar
    /// so that the base Toolbar operations act on the overlay toolbar and the viewer.
    /// </summary>
    internal class ShapeAnnotationsToolbarView : Toolbar
    {
        /// <summary>
        /// Set once in the constructor. This class reads the viewer's colors, tooltip settings and
        /// toolbar grid through it, and stores the lazily created secondary toolbars on it.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Gradient overlays that are added to the viewer's ToolbarGridView, not to this toolbar,
        /// so DisposeItem must remove them from that grid explicitly.
        /// </summary>
        internal Microsoft.Maui.Controls.Grid ScrollableIndicatorEnd;
        internal Microsoft.Maui.Controls.Grid ScrollableIndicatorStart;

        /// <summary>
        /// Written only by OverlayToolbar_ScrollChanged from the last reported horizontal offset.
        /// </summary>
        private bool isScrollable;
        private double scrollX;

        public ShapeAnnotationsToolbarView(SfPdfViewer pdfviewer)
        {
            // Name is set first because AddItems builds every automation id from it, for example
            // "ShapeAnnotationsToolbar" + "Circle" gives "ShapeAnnotationsToolbarCircle".
            this.Name = "ShapeAnnotationsToolbar";
            this.pdfViewer = pdfviewer;
            // The overlay toolbar must exist before AddItems runs, since AddItems places the back
            // icon and every item on it.
            OverlayToolbar = new Syncfusion.Maui.Toolbar.SfOverlayToolbar();
            this.OverlayToolbar.AutomationId = this.Name;
            // Items must exist before AddItems, which mirrors each shape into it through
            // AddExistingItem.
            Items = new ToolbarItemCollection(this);
            // Each key serves as the item name matched in ShapeAnnotationsToolbar_Tapped and as
            // the tooltip lookup key. The back-icon key becomes the overlay's BackIcon instead of
            // an item.
            Dictionary<string, string> annotationItems = new Dictionary<string, string>()
            {
                {"ShapeToolbarBackIcon", ToolbarMaterialFontName.BackIcon},
                {"Line", ToolbarMaterialFontName.Line},
                {"Arrow", ToolbarMaterialFontName.Arrow},
                {"Rectangle", ToolbarMaterialFontName.Rectangle},
                {"Circle", ToolbarMaterialFontName.Circle},
                {"Polygon", ToolbarMaterialFontName.Polygon},
                {"Polyline", ToolbarMaterialFontName.Polyline},
                {"Cloud", ToolbarMaterialFontName.Cloud}
            };
            AddItems(annotationItems);
            this.OverlayToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
            // Tapped switches the annotation tool and ItemTouchInteraction gives press feedback.
            // DisposeItem detaches both handlers.
            this.OverlayToolbar.Tapped += ShapeAnnotationsToolbar_Tapped;
            this.OverlayToolbar.ItemTouchInteraction += ShapeAnnotationsToolbar_Touch;
            // The tooltip position is changed through OverlayToolbar.ToolTipSettings after the
            // viewer's settings are assigned. With no viewer settings, the overlay keeps its own.
            if (pdfviewer.TooltipSettings != null)
            {
                this.OverlayToolbar.ToolTipSettings = pdfviewer.TooltipSettings;
                this.OverlayToolbar.ToolTipSettings.ToolTipPosition = Syncfusion.Maui.Toolbar.ToolbarRelativePosition.Bottom;
            }

            // Reacts to the overlay being reparented or shown or hidden, so the edge indicators
            // follow its visibility.
            this.OverlayToolbar.PropertyChanged += ScrollableToolbar_PropertyChanged;
            // Called last because it reads OverlayToolbar.IsVisible and the viewer's
            // ToolbarGridView to decide whether to attach the indicators.
            ScrollableIndicator();
        }

        /// <summary>
        /// Stores the offset. isScrollable becomes true for any offset of zero or more, for example
        /// 0 gives true and -3 gives false.
        /// </summary>
        void OverlayToolbar_ScrollChanged(object? sender, Syncfusion.Maui.Core.Internals.ScrollChangedEventArgs e)
        {
            scrollX = e.ScrollX;
            isScrollable = e.ScrollX >= 0;
        }

        /// <summary>
        /// Releases the indicators, event handlers and every toolbar item view, then clears the
        /// fixed, scrollable and overlay toolbar references. Each step is null-guarded, so it can
        /// run when parts were never created.
        /// </summary>
        internal void DisposeItem()
        {
            // Removal from the viewer's grid has to happen while the indicator fields are still
            // set, because they are cleared at the end of this method.
            if (this.pdfViewer?.ToolbarGridView != null)
            {
                // desderef scroll indicator views
                this.pdfViewer.ToolbarGridView.Children?.Remove(this.ScrollableIndicatorStart);
                this.pdfViewer.ToolbarGridView.Children?.Remove(this.ScrollableIndicatorEnd);
            }

            if (this.OverlayToolbar != null)
            {
                // Detaching handlers before the toolbar is dropped stops them from firing into a
                // half-disposed view. Removing a handler that was never added has no effect.
                this.OverlayToolbar.ScrollChanged -= ScrollView_ScrollChanged;
                this.OverlayToolbar.Tapped -= ShapeAnnotationsToolbar_Tapped;
                this.OverlayToolbar.ItemTouchInteraction -= ShapeAnnotationsToolbar_Touch;
                this.OverlayToolbar.PropertyChanged -= ScrollableToolbar_PropertyChanged;
            }

            // clear scrollable toolbar items
            if (this.ScrollableToolbar?.Items != null)
            {
                // For every item that still has a view, the item is disposed, the view's platform
                // handler is disconnected and the view is released. Items without a view are left
                // for the Clear call that follows.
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

            // The collection is emptied, then the toolbar itself, then its handler is
            // disconnected. Setting the field to null makes the remaining steps skip this toolbar.
            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Clear();
            this.ScrollableToolbar?.Handler?.DisconnectHandler();
            this.ScrollableToolbar = null;

            // Clear fixed toolbar items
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

            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();
            this.FixedToolbar?.Handler?.DisconnectHandler();
            this.FixedToolbar = null;

            if (this.OverlayToolbar?.Items != null)
            {
                // Same per-item release as for the other toolbars, applied to the shape items
                // added by AddItems.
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

            this.OverlayToolbar?.Items?.Clear();
            // After Dispose the overlay's children and layout are cleared and its handler is
            // disconnected. The handler is set to null separately, because a null-conditional
            // expression cannot be the target of an assignment.
            this.OverlayToolbar?.Dispose();
            this.OverlayToolbar?.Children.Clear();
            this.OverlayToolbar?.Clear();
            this.OverlayToolbar?.Handler?.DisconnectHandler();
            if (this.OverlayToolbar != null) this.OverlayToolbar.Handler = null;
            this.OverlayToolbar = null;

            // Dropping the fixed view reference lets the viewer rebuild the toolbars without
            // reusing a released view.
            this.FixedToolbarView = null;

            // dref scroll indicator
            this.ScrollableIndicatorEnd?.Children.Clear();
            // Once removed from the viewer's grid, each indicator's children are cleared and the
            // field is set to null.
            this.ScrollableIndicatorEnd?.Clear();
            this.ScrollableIndicatorEnd = null;
            this.ScrollableIndicatorStart?.Children.Clear();
            this.ScrollableIndicatorStart?.Clear();
            this.ScrollableIndicatorStart = null;

        }
        /// <summary>
        /// For each entry this creates a font icon with its automation id and semantic description.
        /// The back key becomes the overlay's BackIcon with its own tap gesture. Every other key
        /// becomes a Trailing overlay item with a localized tooltip and is mirrored into the base
        /// Items.
        /// </summary>
        internal void AddItems(Dictionary<string, string> ToolbarIconsItems)
        {
            foreach (KeyValuePair<string, string> toolbarItem in ToolbarIconsItems)
            {
                var icon = new ToolbarButtonIcon(toolbarItem.Value, null, null);
                var automationID = this.Name + toolbarItem.Key;
                icon.AutomationId = automationID;
                SemanticProperties.SetDescription(icon, automationID);
                // If OverlayToolbar were null, the back key would take the else branch: the
                // overlay add does nothing, while the base Items still receives it.
                if (toolbarItem.Key.Equals("ShapeToolbarBackIcon") && OverlayToolbar != null)
                {
                    OverlayToolbar.BackIcon = icon;
                    // The back icon is not an overlay item, so it gets its own gesture, and
                    // TapGestureRecognizer_Tapped handles leaving shape mode.
                    var backbutton = new TapGestureRecognizer();
                    backbutton.Tapped += TapGestureRecognizer_Tapped;
                    OverlayToolbar.BackIcon.GestureRecognizers.Add(backbutton);
                }
                else
                {
                    // Tablets get 24-unit horizontal padding and other idioms get 16. The vertical
                    // padding is 12 in both cases.
                    icon.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(24, 12, 24, 12) : new Thickness(16, 12, 16, 12);
                    var text = GetTooltipText(toolbarItem.Key);
                    // Every shape item is Trailing, so AddItemInToolbar later finds zero Leading
                    // and zero Middle items unless others are inserted.
                    OverlayToolbar?.Items?.Add(new Syncfusion.Maui.Toolbar.SfToolbarItem { View = icon, Alignment = ToolbarItemAlignment.Trailing, Name = toolbarItem.Key, ToolTipText = text });
                    // The same icon view goes into the base Items, so base Toolbar operations see
                    // the shapes under their key names.
                    var newtoolbaritem = new ToolbarItem(icon, toolbarItem.Key);
                    Items?.AddExistingItem(newtoolbaritem);
                }
            }
        }

        /// <summary>
        /// When Parent or IsVisible changes, this shows one edge indicator based on flow direction:
        /// Start for right-to-left layouts and End otherwise. Both are hidden whenever the overlay
        /// is missing or hidden. ScrollView_ScrollChanged refines this once the user scrolls.
        /// </summary>
        private void ScrollableToolbar_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Parent" || e.PropertyName == "IsVisible")
            {
                if (pdfViewer.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft)
                {
                    // Both indicators must exist. They are null before ScrollableIndicator runs
                    // and after DisposeItem.
                    if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null)
                    {
                        if (OverlayToolbar != null && OverlayToolbar.IsVisible)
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
                    if (ScrollableIndicatorEnd != null && ScrollableIndicatorStart != null)
                    {
                        if (OverlayToolbar != null && OverlayToolbar.IsVisible)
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
            }
        }
        /// <summary>
        /// The back tap clears the annotation mode, hides the more-options layout and asks the
        /// viewer to hide the shape overlay. The hide is guarded on the viewer's own
        /// ShapeAnnotationsToolbarViewMobile reference, not on this instance.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
        {
            pdfViewer.AnnotationMode = AnnotationMode.None;
            if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            if (this.pdfViewer?.ShapeAnnotationsToolbarViewMobile?.OverlayToolbar != null)
            {
                this.pdfViewer.HideShapeOverLayToolbar();
            }
        }

        /// <summary>
        /// Creates two hidden 40x64 grids drawn above the toolbar at ZIndex 1. Each fades from
        /// ScrollableIndicatorColor to transparent. End is anchored at the trailing edge, and Start
        /// sits 53 units in from the leading edge.
        /// </summary>
        private void ScrollableIndicator()
        {
            // The gradient runs from x=0.7 back to x=0, so the solid color sits toward the outer
            // right edge and fades inward.
            this.ScrollableIndicatorEnd = new Microsoft.Maui.Controls.Grid
            {
                WidthRequest = 40,
                HeightRequest = 64,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
                ZIndex = 1,
                IsVisible = false,
                Background = new Microsoft.Maui.Controls.LinearGradientBrush
                {
                    StartPoint = new Point(0.7, 0),
                    EndPoint = new Point(0, 0),
                    GradientStops = new Microsoft.Maui.Controls.GradientStopCollection
                     {
                         new Microsoft.Maui.Controls.GradientStop { Color = this.pdfViewer.ScrollableIndicatorColor, Offset = 0.0f },
                         new Microsoft.Maui.Controls.GradientStop { Color = Colors.Transparent, Offset = 1.0f }
                     }
                }
            };

            // Mirror of the end indicator: solid from x=0.3 and fading to transparent at x=1, so
            // the color sits toward the left edge.
            this.ScrollableIndicatorStart = new Microsoft.Maui.Controls.Grid
            {
                WidthRequest = 40,
                HeightRequest = 64,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                Margin = new Thickness(53, 0, 0, 0),
                ZIndex = 1,
                IsVisible = false,
                Background = new Microsoft.Maui.Controls.LinearGradientBrush
                {
                    StartPoint = new Point(0.3, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = new Microsoft.Maui.Controls.GradientStopCollection
                     {
                         new Microsoft.Maui.Controls.GradientStop { Color = this.pdfViewer.ScrollableIndicatorColor, Offset = 0.0f },
                         new Microsoft.Maui.Controls.GradientStop { Color = Colors.Transparent, Offset = 1.0f }
                     }
                }
            };

            // Spanning three rows lets each indicator cover the full toolbar height inside the
            // viewer's grid.
            Microsoft.Maui.Controls.Grid.SetRowSpan(this.ScrollableIndicatorEnd, 3);
            Microsoft.Maui.Controls.Grid.SetRowSpan(this.ScrollableIndicatorStart, 3);

            // The scroll handler is subscribed and the indicators are attached only when the grid
            // exists and the overlay is already visible at this point. Otherwise they are created
            // but not placed in the grid here.
            if (this.pdfViewer.ToolbarGridView != null && this.OverlayToolbar != null && this.OverlayToolbar.IsVisible)
            {
                this.OverlayToolbar.ScrollChanged += ScrollView_ScrollChanged;

                this.pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorStart);
                this.pdfViewer.ToolbarGridView.Children?.Add(ScrollableIndicatorEnd);
            }
        }

        /// <summary>
        /// Updates the visibility of the scroll indicators when the toolbar is scrolled.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ScrollChangedEventArgs"/> instance containing the event data.</param>
        private void ScrollView_ScrollChanged(object? sender, Syncfusion.Maui.Core.Internals.ScrollChangedEventArgs e)
        {
            // Only scroll events from an SfInteractiveScrollView are handled, and only while both
            // indicators exist.
            var scrollView = sender as Syncfusion.Maui.Core.Internals.SfInteractiveScrollView;

            if (scrollView == null || this.ScrollableIndicatorEnd == null || this.ScrollableIndicatorStart == null)
            {
                return;
            }

            // The end indicator stays visible while content remains to the right. For example,
            // with content width 600 and view width 400 it shows while ScrollX is below 199, and
            // the 1-unit slack hides it at the end despite fractional offsets.
            if (scrollView.Content != null && scrollView.Content.Width - scrollView.Width - 1 > e.ScrollX)

            {
                ScrollableIndicatorEnd.IsVisible = true;
            }
            else
            {
                ScrollableIndicatorEnd.IsVisible = false;
            }

            // The start indicator appears once the view has scrolled more than 1 unit from the
            // left, so small offsets near zero keep it hidden.
            if (e.ScrollX > 1)
            {
                ScrollableIndicatorStart.IsVisible = true;
            }
            else
            {
                ScrollableIndicatorStart.IsVisible = false;
            }
        }
        /// <summary>
        /// "Rectangle" is looked up under the resource key "Square". If the lookup returns null or
        /// empty, the tooltip falls back to the key itself, for example "Cloud".
        /// </summary>
        private string GetTooltipText(string name)
        {
            if (name == "Rectangle")
            {
                name = "Square";
            }
            var text = SfPdfViewerResources.GetLocalizedString(name);
            if (string.IsNullOrEmpty(text))
            {
                text = name;
            }
            return text;
        }

        /// <summary>
        /// The pressed color is applied only on the Pressed action. Any other pointer action on the
        /// item resets the background to transparent, so the highlight lasts only while the item is
        /// held.
        /// </summary>
        private void ShapeAnnotationsToolbar_Touch(object? sender, Syncfusion.Maui.Toolbar.ToolbarItemTouchInteractionEventArgs e)
        {
            var view = e?.ToolbarItem?.View;
            if (view != null && e?.PointerActions == Syncfusion.Maui.Toolbar.ToolbarItemPointerActions.Pressed)
            {
                view.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
            }
            else if (view != null)
            {
                view.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            }
        }

        private void ShapeAnnotationsToolbar_Tapped(object? sender, Syncfusion.Maui.Toolbar.ToolbarTappedEventArgs e)
        {
            // Taps on anything without a name, such as empty space, are ignored.
            var name = e.NewToolbarItem?.Name;
            if (name == null)
            {
                return;
            }
            // Updates the tapped view's accessibility text to the item name.
            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(name, "", Microsoft.Maui.SemanticHeadingLevel.None);
            }

            // Each shape branch follows one pattern. It creates the secondary toolbar the first
            // time and stores it on the viewer and in Toolbars, so later taps reuse it. It then
            // sets the annotation mode, hides the more-options layout and renders that toolbar.
            if (name.Equals("Line"))
            {
                if (pdfViewer.LineEditToolbarViewMobile == null)
                {
                    pdfViewer.LineEditToolbarViewMobile = new LineSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.LineEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Line;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.LineEditToolbarViewMobile, true);
            }
            else if (name.Equals("Arrow"))
            {
                if (pdfViewer.ArrowEditToolbarViewMobile == null)
                {
                    pdfViewer.ArrowEditToolbarViewMobile = new ArrowSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.ArrowEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Arrow;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.ArrowEditToolbarViewMobile, true);
            }
            else if (name.Equals("Rectangle"))
            {
                if (pdfViewer.RectangleEditToolbarViewMobile == null)
                {
                    pdfViewer.RectangleEditToolbarViewMobile = new RectangleSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.RectangleEditToolbarViewMobile);
                }
                // The Rectangle item maps to the Square annotation mode, matching its "Square"
                // tooltip key.
                pdfViewer.AnnotationMode = AnnotationMode.Square;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.RectangleEditToolbarViewMobile, true);
            }
            else if (name.Equals("Circle"))
            {
                if (pdfViewer.CircleEditToolbarViewMobile == null)
                {
                    pdfViewer.CircleEditToolbarViewMobile = new CircleSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.CircleEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Circle;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.CircleEditToolbarViewMobile, true);
            }
            else if (name.Equals("Polygon"))
            {
                if (pdfViewer.PolygonEditToolbarViewMobile == null)
                {
                    pdfViewer.PolygonEditToolbarViewMobile = new PolygonSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.PolygonEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Polygon;
                // Polygon and Cloud share the same polygon settings. Resetting the style to Solid
                // keeps a cloudy border from an earlier Cloud tap from carrying over to plain
                // polygons.
                pdfViewer.AnnotationSettings.Polygon.BorderStyle = BorderStyle.Solid;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.PolygonEditToolbarViewMobile, true);
            }
            else if (name.Equals("Polyline"))
            {
                if (pdfViewer.PolylineEditToolbarViewMobile == null)
                {
                    pdfViewer.PolylineEditToolbarViewMobile = new PolylineSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.PolylineEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Polyline;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.PolylineEditToolbarViewMobile, true);
            }
            else if (name.Equals("Cloud"))
            {
                // Cloud reuses the polygon edit toolbar and Polygon mode. It differs only by
                // setting the Cloudy border style before the mode changes.
                if (pdfViewer.PolygonEditToolbarViewMobile == null)
                {
                    pdfViewer.PolygonEditToolbarViewMobile = new PolygonSecondaryAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.PolygonEditToolbarViewMobile);
                }
                pdfViewer.AnnotationSettings.Polygon.BorderStyle = BorderStyle.Cloudy;
                pdfViewer.AnnotationMode = AnnotationMode.Polygon;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null) pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                pdfViewer.RenderToolbarView(pdfViewer.PolygonEditToolbarViewMobile, true);
            }
        }

        /// <summary>
        /// Visibility is delegated to the viewer, which owns the shape overlay's placement.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            pdfViewer.ChangeVisibilityForShapeOverlayToolbar(isVisible);
        }

        /// <summary>
        /// Rebuilds the overlay item list with a new item at index i, picking its alignment from
        /// the section the index falls in. With 0 Leading, 0 Middle and 7 Trailing items, i=3
        /// inserts a Trailing item at position 3. A negative i appends a Middle item. List.Insert
        /// throws if i exceeds the item count.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (this.OverlayToolbar?.Items == null) return;
            // Only SfToolbarItem entries are counted and carried into the rebuilt collection.
            List<SfToolbarItem> list = this.OverlayToolbar.Items.OfType<SfToolbarItem>().ToList();
            int firstSectionCount = list.Count(x => x.Alignment == ToolbarItemAlignment.Leading);
            int secondSectionCount = list.Count(x => x.Alignment == ToolbarItemAlignment.Middle);

            var newItem = new SfToolbarItem
            {
                View = toolbarItem.View,
                Name = toolbarItem.Name,
            };
            if (i >= 0)
            {
                if (i < firstSectionCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Leading;
                    list.Insert(i, newItem);
                }
                else if (i < firstSectionCount + secondSectionCount)
                {
                    newItem.Alignment = ToolbarItemAlignment.Middle;
                    list.Insert(i, newItem);
                }
                else
                {
                    newItem.Alignment = ToolbarItemAlignment.Trailing;
                    list.Insert(i, newItem);
                }
            }
            else
            {
                newItem.Alignment = ToolbarItemAlignment.Middle;
                list.Add(newItem);
            }

            // Reassigning Items collection.
            this.OverlayToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<BaseToolbarItem>(list);
        }

        #region Liquid Glass Implementation.

        /// <summary>
        /// sets the liquid glass effect.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">eables the liquid glass effect if set to true.</param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
            if (OverlayToolbar != null)
            {
                return;
            }
        }

        #endregion

    }
}
