/*
 * Static helpers that the toolbar controls call to build item views, place them in a layout, track
 * selection and hover, show tooltips and tear views down again. Each item gets one view: a
 * DefaultToolbarItemView, its own custom View, a CustomToolbarItemView wrapper, or a
 * SeparatorView. The view is added to either a single-row SfToolbarLayout or a MultiRowLayout, and
 * removal mirrors that choice. Tooltips are built in order: InitializeToolTipView makes the label,
 * InitializeTooltip puts it in the tooltip, InitializePopup hosts the tooltip in a popup, and
 * ShowTooltip measures and places that popup beside an item view. UpdateToolbarSelection and
 * UpdateItemSelection keep the toolbar's selection collections and the item views' selected look
 * in step, while GetSelectedToolbarItem maps a touch point back to an item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Popup;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;
using Syncfusion.Maui.Core; 
using TooltipPosition = Syncfusion.Maui.Core.TooltipPosition;

#nullable disable
namespace Syncfusion.Maui.Toolbar
{
    ///<summary>
    /// Helper class for toolbar.
    ///</summary>
	internal static class ToolbarHelper
    {
        /// <summary>
        /// Returns a fixed 48 device-independent units whatever the item or toolbar looks like, so
        /// every caller gets the same icon width.
        /// </summary>
        internal static double GetIconWidth()
        {
            return 48;
        }
        /// <summary>
        /// Gets the child margin.
        /// </summary>
        /// <param name="child">child.</param>
        /// <returns>Thickness.</returns>
        internal static Thickness GetChildMargin(IView child)
        {
            // Returns the margin exactly as set on the view, with no spacing or flow-direction
            // adjustment.
            return child.Margin;
        }

        /// <summary>
        /// Gets the layout options.
        /// </summary>
        /// <param name="itemAlignment">itemAlignment.</param>
        /// <returns>Layout options.</returns>
        internal static LayoutOptions GetLayoutOptions(ToolbarItemAlignment itemAlignment)
        {
            // Start, Center and End map one to one; any other alignment value falls back to
            // Center, so the result is never undefined.
            return itemAlignment switch
            {
                ToolbarItemAlignment.Center => LayoutOptions.Center,
                ToolbarItemAlignment.Start => LayoutOptions.Start,
                ToolbarItemAlignment.End => LayoutOptions.End,
                _ => LayoutOptions.Center
            };
        }

        /// <summary>
        /// Resolves MatchParent by recursing up the parent chain. Example: a view and its parent
        /// both set to MatchParent under a RightToLeft grandparent yield RightToLeft. When the
        /// chain ends at a parent that is not an IView, the result is LeftToRight.
        /// </summary>
        internal static FlowDirection GetEffectiveFlowDirection(IView view)
        {
            // Check the view's own FlowDirection first.
            if (view.FlowDirection != FlowDirection.MatchParent)
                return view.FlowDirection;

            // Otherwise, walk up parents until we find a non-MatchParent value.
            if (view.Parent is IView parentView)
                return GetEffectiveFlowDirection(parentView);

            // Fallback: default 
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Updates the forward button icon color.
        /// </summary>
        /// <param name="forwardIcon">ForwardIcon.</param>
        /// <param name="forwardButtonIconColor">ForwardIconColor.</param>
        /// <param name="forwardButtonIconDisabledColor">ForwardIconDisabledColor.</param>
        internal static void UpdateForwardButtonIconColor(View forwardIcon, Color forwardButtonIconColor, Color forwardButtonIconDisabledColor)
        {
            // Only ToolbarIconButton instances are recoloured; other views are skipped without
            // error. The colour is chosen from the view's current IsEnabled, so this must run
            // again whenever IsEnabled changes.
            if (forwardIcon is ToolbarIconButton button)
            {
                button.UpdateIconColor(forwardIcon.IsEnabled ? forwardButtonIconColor : forwardButtonIconDisabledColor);
            }
        }

        /// <summary>
        /// Updates the backward button icon color.
        /// </summary>
        /// <param name="backwardIcon">BackwardIcon.</param>
        /// <param name="backwardButtonIconColor">BackwardIconColor.</param>
        /// <param name="backwardButtonIconDisabledColor">BackwardIconDisabledColor.</param>
        internal static void UpdateBackwardButtonIconColor(View backwardIcon, Color backwardButtonIconColor, Color backwardButtonIconDisabledColor)
        {
            // Same rule as the forward button: only ToolbarIconButton views change, and the colour
            // follows IsEnabled at the moment of the call.
            if (backwardIcon is ToolbarIconButton button)
            {
                button.UpdateIconColor(backwardIcon.IsEnabled ? backwardButtonIconColor : backwardButtonIconDisabledColor);
            }
        }

        /// <summary>
        /// Gets the view bases on the item.
        /// </summary>
        /// <param name="toolbarItem">ToolbarItem.</param>
        /// <returns>View.</returns>
        internal static View GetView(SfToolbarItem toolbarItem)
        {
            // A null item yields null, which callers such as GetSelectedToolbarItem treat as "no
            // view to test".
            if (toolbarItem != null)
            {
                // When an item has both a custom View and a CustomToolbarItemView, the wrapper is
                // returned. AddLayoutChildren puts the wrapper, not the raw View, into the layout
                // for Label, Image and ProgressBar views, so returning it keeps parent checks and
                // removal pointing at the view that is really in the layout.
                if (toolbarItem.View != null && toolbarItem.DefaultView != null && toolbarItem.DefaultView is CustomToolbarItemView)
                {
                    return toolbarItem.DefaultView;
                }
                else if (toolbarItem.View != null)
                {
                    // With no wrapper, the custom View itself is the one AddLayoutChildren placed
                    // in the layout.
                    return toolbarItem.View;
                }
                else
                {
                    // No custom View: the default view is returned, which is still null if
                    // AddLayoutChildren has not built it yet.
                    return toolbarItem.DefaultView;
                }
            }

            return null;
        }

        /// <summary>
        /// Auto follows the orientation: Bottom on a horizontal toolbar and Right on a vertical
        /// one. Unmatched values fall back to Bottom.
        /// </summary>
        internal static TooltipPosition GetTooltipPosition(IToolbarView toolbar)
        {
            var position = toolbar.ToolTipSettings.ToolTipPosition;

            if (position == ToolbarRelativePosition.Auto)
            {
                return toolbar.Orientation == ToolbarOrientation.Horizontal ? TooltipPosition.Bottom : TooltipPosition.Right;
            }

            return position switch
            {
                ToolbarRelativePosition.Left => TooltipPosition.Left,
                ToolbarRelativePosition.Right => TooltipPosition.Right,
                ToolbarRelativePosition.Top => TooltipPosition.Top,
                ToolbarRelativePosition.Bottom => TooltipPosition.Bottom,
                _ => TooltipPosition.Bottom,
            };
        }

        /// <summary>
        /// Kept parallel to GetTooltipPosition so that the popup placement and the tooltip's target
        /// edge describe the same side. Example: Auto on a vertical toolbar gives AlignToRightOf
        /// here and Right there.
        /// </summary>
        internal static PopupRelativePosition GetPopupRelativePosition(IToolbarView toolbar)
        {
            var position = toolbar.ToolTipSettings.ToolTipPosition;

            if (position == ToolbarRelativePosition.Auto)
            {
                return toolbar.Orientation == ToolbarOrientation.Horizontal ? PopupRelativePosition.AlignBottom : PopupRelativePosition.AlignToRightOf;
            }

            return position switch
            {
                ToolbarRelativePosition.Left => PopupRelativePosition.AlignToLeftOf,
                ToolbarRelativePosition.Right => PopupRelativePosition.AlignToRightOf,
                ToolbarRelativePosition.Top => PopupRelativePosition.AlignTop,
                ToolbarRelativePosition .Bottom => PopupRelativePosition.AlignBottom,
                _ => PopupRelativePosition.AlignBottom
            };
        }

        /// <summary>
        /// Builds a one-unit strip along one edge of the tooltip's measured area, used as the
        /// tooltip's target. Example with size 100×30: Bottom gives (0,0,100,1) on the top edge,
        /// Top gives (0,30,100,1) on the bottom edge, Left gives (100,0,1,30) and Right gives
        /// (0,0,1,30). Any other position keeps the full (0,0,100,30) rectangle.
        /// </summary>
        internal static Rect GetTargetRect(Size containerRect, TooltipPosition position)
        {
            double x = 0, y = 0;
            double width = containerRect.Width, height = containerRect.Height;
           
            switch (position)
            {
                case TooltipPosition.Bottom:
                    height = 1;
                    break;
                case TooltipPosition.Top:
                    height = 1;
                    y = containerRect.Height;
                    break;
                case TooltipPosition.Left:
                    width = 1;
                    x = containerRect.Width;
                    break;
                case TooltipPosition.Right:
                    width = 1;
                    break;
            }

            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Creates the tooltip label.
        /// </summary>
        /// <param name="tooltipView">The tooltip view.</param>
        /// <param name="toolbar">Toolbar.</param>
        /// <returns>Label.</returns>
        internal static Label InitializeToolTipView(Label tooltipView, IToolbarView toolbar)
        {
            // The label takes its text colour from the tooltip text style and has 8 units of
            // padding on every side, which is the only inset because InitializeTooltip zeroes the
            // tooltip's own padding.
            var label = new Label()
            {
                TextColor = toolbar.ToolTipSettings.TextStyle.TextColor,
                Padding = 8
            };
            tooltipView = label;
            // Callers must keep the returned label; it is the freshly created instance that
            // InitializeTooltip later uses as content.
            return label;
        }

        /// <summary>
        /// A null tooltip is returned unchanged and nothing is configured.
        /// </summary>
        internal static SfTooltip InitializeTooltip(SfTooltip tooltip, Label tooltipView, IToolbarView toolbar)
        {
            if (tooltip != null)
            {
                tooltip.Content = tooltipView;
                tooltip.Background = toolbar.ToolTipSettings.Background;
                // Zero helper padding leaves the label's own padding as the sole spacing around
                // the text.
                tooltip.Helper.Padding = new Thickness(0);
                // Duration receives the number 30, the TotalMinutes value of a 30-minute span.
                tooltip.Duration = TimeSpan.FromMinutes(30).TotalMinutes;
            }

            return tooltip;
        }

        /// <summary>
        /// Turns the popup into a bare transparent host for the tooltip: no overlay, header,
        /// footer, animation or rounded corners. The template returns the same tooltip instance
        /// every time it is used. A null popup is returned unchanged.
        /// </summary>
        internal static SfPopup? InitializePopup(SfPopup? popup, SfTooltip tooltip, IToolbarView toolbar)
        {
            if (popup != null)
            {
                popup.ShowOverlayAlways = false;
                popup.ShowHeader = false;
                popup.ShowFooter = false;
                popup.AnimationMode = PopupAnimationMode.None;
                popup.PopupStyle.CornerRadius = 0;
                popup.PopupStyle.PopupBackground = Colors.Transparent;
                popup.PopupStyle.MessageBackground = Colors.Transparent;
                popup.ContentTemplate = new DataTemplate(() => tooltip);
                // Makes the overlay container ignore input so the popup host does not capture
                // pointer input aimed at the toolbar.
                ChangePopupInputTransparent(popup);
            }

            return popup;
        }
        /// <summary>
        /// Positions and opens the tooltip beside an item view. The tooltip is measured at its
        /// natural size, and an offset (x, y) is computed that centres it on the item along the
        /// axis parallel to the item's edge. The popup is sized to the tooltip, opened relative to
        /// the item, and the tooltip is shown inside it with its target strip on the side facing
        /// the item.
        /// </summary>
        internal static void ShowTooltip(string? text, SfTooltip tooltip, SfPopup popup, View tooltipView, IToolbarView toolbar, bool fromMultiRow = false, double itemSpacing = 0)
        {
            // Null or empty text leaves the popup and tooltip untouched, so an item without
            // tooltip text shows nothing.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            double x = 0;
            double y = 0;
            // Puts a 7-unit gap on the side of the content that faces the item. Bottom uses a top
            // margin, Top a bottom margin and Left a right margin; Right and any other position
            // use a left margin.
            if (tooltip.Content != null && tooltip.Content.Parent is ContentView parentContentView)
            {
                if (tooltip.Position == TooltipPosition.Bottom)
                {
                    parentContentView.Margin = new Thickness { Top = 7 };
                }
                else if (tooltip.Position == TooltipPosition.Top)
                {
                    parentContentView.Margin = new Thickness { Bottom = 7 };
                }
                else if (tooltip.Position == TooltipPosition.Left)
                {
                    parentContentView.Margin = new Thickness { Right = 7 };
                }
                else
                {
                    parentContentView.Margin = new Thickness { Left = 7 };
                }
            }

            // If the tooltip was placed in an absolute layout with 1×1 bounds, those bounds are
            // reset to width and height −1, which AbsoluteLayout treats as auto size. Without this
            // the measurement below would stay clamped to one unit.
            if (tooltip.Parent is IAbsoluteLayout parentAbsoluteLayout)
            {
                var rect = parentAbsoluteLayout.GetLayoutBounds(tooltip);
                if (rect.Width == 1 && rect.Height == 1)
                {
                    AbsoluteLayout.SetLayoutBounds(tooltip, new Rect(0, 0, -1, -1));
                }
            }

            // Measuring with infinite constraints gives the tooltip's natural size; a zero width
            // or height skips positioning and showing entirely.
            tooltip.Measure(double.PositiveInfinity, double.PositiveInfinity);
            var tooltipMeasuredSize = tooltip.DesiredSize;
            if (tooltipMeasuredSize.Height > 0 && tooltipMeasuredSize.Width > 0)
            {
                // The item view's desired size is the span along which the tooltip is centred.
                var toolTipWidth = tooltipView.DesiredSize.Width;
                var toolTipHeight = tooltipView.DesiredSize.Height;

                // Example: a desired height of 48 with a vertical margin of 4 + 4 leaves 40 as the
                // item height used for centring.
                if (fromMultiRow)
                {
                    // Accounting row spacing for multirow layout.
                    toolTipHeight -= tooltipView.Margin.VerticalThickness;

                    // Accounting column spacing for multirow layout.
                    toolTipWidth -= tooltipView.Margin.HorizontalThickness;

                    // In right-to-left multi-row layouts the width is negated, so 40 becomes −40.
                    // For side placements (Left, Right, or Auto on a vertical toolbar) x starts at
                    // that negative value, and the branches below then set only y.
                    if (toolbar.IsRTL)
                    {
                        toolTipWidth -= 2 * toolTipWidth;

                        if (toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Left
                            || toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Right
                            || (toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Auto
                                && toolbar.Orientation == ToolbarOrientation.Vertical))
                        {
                            x = toolTipWidth;
                        }
                    }
                }
                // Horizontal toolbar with a side placement: centre vertically. Example: item 40
                // high and tooltip 30 high gives y = (40 − 30) / 2 = 5. A tooltip 50 high gives y
                // = −5. Only the non-negative branch truncates to an integer, so 45 against 30
                // gives 7.
                if (toolbar.Orientation == ToolbarOrientation.Horizontal)
                {
                    if (toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Left
                        || toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Right)
                    {
                        if (toolTipHeight < tooltipMeasuredSize.Height)
                        {
                            var differenceheight = ((tooltipMeasuredSize.Height - toolTipHeight) / 2);
                            y = -differenceheight;
                        }
                        else
                        {
                            var differenceheight = ((toolTipHeight - tooltipMeasuredSize.Height) / 2);
                            y = (int)differenceheight;
                        }
                    }
                    else
                    {
                        // Top, Bottom and Auto on a horizontal toolbar: centre horizontally.
                        // Example: item 48 wide and tooltip 100 wide gives x = −(100 − 48) / 2 =
                        // −26.
                        if (toolTipWidth < tooltipMeasuredSize.Width)
                        {
                            var differenceWidth = (tooltipMeasuredSize.Width - toolTipWidth) / 2;
                            x = -differenceWidth;
                        }
                        else
                        {
                            var differenceWidth = (toolTipWidth - tooltipMeasuredSize.Width) / 2;
                            x = (int)differenceWidth;
                        }
                    }
                }
                else
                {
                    // Vertical toolbar: Top and Bottom centre horizontally. Left, Right and Auto
                    // fall to the vertical centring branch below.
                    if (toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Top
                        || toolbar.ToolTipSettings.ToolTipPosition == ToolbarRelativePosition.Bottom)
                    {
                        if (toolTipWidth < tooltipMeasuredSize.Width)
                        {
                            var differenceWidth = (tooltipMeasuredSize.Width - toolTipWidth) / 2;
                            x = -differenceWidth;
                        }
                        else
                        {
                            var differenceWidth = (toolTipWidth - tooltipMeasuredSize.Width) / 2;
                            x = (int)differenceWidth;
                        }
                    }
                    else
                    {
                        if (tooltipView.DesiredSize.Height < tooltipMeasuredSize.Height)
                        {
                            var differenceheight = ((tooltipMeasuredSize.Height - toolTipHeight) / 2);
                            y = -differenceheight;
                        }
                        else
                        {
                            var differenceheight = ((toolTipHeight - tooltipMeasuredSize.Height) / 2);
                            y = (int)differenceheight;
                        }
                    }
                }

                // Sizing the popup exactly to the measured tooltip keeps the popup's relative
                // alignment and the x, y offsets consistent with the tooltip area.
                popup.HeightRequest = tooltipMeasuredSize.Height;
                popup.WidthRequest = tooltipMeasuredSize.Width;

                // The open state is read before ShowRelativeToView so it reflects how things stood
                // on entry. A popup that was already open is refreshed after being moved.
                var isPopupOpened = popup.IsOpen;
                popup.ShowRelativeToView(tooltipView, GetPopupRelativePosition(toolbar), x, y);
                if (isPopupOpened)
                {
                    popup.Refresh();
                }
                // The tooltip fills the whole popup area, and its target strip lies on the edge
                // chosen by GetTooltipPosition.
                var rectangle = GetTargetRect(tooltipMeasuredSize, GetTooltipPosition(toolbar));
                tooltip.Show(new Rect(0, 0, tooltipMeasuredSize.Width, tooltipMeasuredSize.Height), rectangle, true);
            }
        }

        /// <summary>
        /// Applies one selection step for the tapped item according to the toolbar's SelectionMode.
        /// It edits SelectedItems in Multiple mode, or the SelectedToolbarItem list in the single
        /// modes, and updates the selected look of default views. Null toolbar or item returns at
        /// once.
        /// </summary>
        internal static void UpdateItemSelection(SfToolbarItem toolbarItem, SfToolbarItem previousToolbarItem, IToolbarView toolbar)
        {
            if (toolbar is null || toolbarItem is null)
            {
                return;
            }

            // An item with neither a custom nor a default view has nothing to show as selected, so
            // no collection is changed.
            if (toolbarItem.DefaultView == null && toolbarItem.View == null)
            {
                return;
            }

            // Either of these casts is null for custom views, and the view-level selection calls
            // below then do nothing for them.
            var itemView = toolbarItem.DefaultView as DefaultToolbarItemView;
            var prevView = previousToolbarItem?.DefaultView as DefaultToolbarItemView;
            var selectedToolbarItems = toolbar?.SelectedItems;
            var currentSelectedItem = toolbar?.SelectedToolbarItem;
            // A snapshot taken before any edit, so the event below can report the old selection.
            var previousSelection = currentSelectedItem?.ToList();
            var isAlreadySelected = selectedToolbarItems?.Contains(toolbarItem) ?? false;

            switch (toolbar?.SelectionMode)
            {
                // Multiple mode toggles membership in SelectedItems. Items that own an
                // OverlayToolbar are never toggled here.
                case ToolbarSelectionMode.Multiple:
                    if (toolbarItem.OverlayToolbar == null)
                    {
                        // With a default view, removal needs the item to be in the list and its
                        // view to be showing as selected. Example: listed but with IsSelected
                        // false, the item is added. Custom-view items go by list membership alone.
                        var shouldDeselect = itemView != null ? isAlreadySelected && itemView.IsSelected : isAlreadySelected;

                        if (shouldDeselect)
                        {
                            selectedToolbarItems?.Remove(toolbarItem);
                        }
                        else
                        {
                            selectedToolbarItems?.Add(toolbarItem);
                        }
                    }
                    break;

                // Single mode replaces the previous item with the tapped one in
                // SelectedToolbarItem and moves the visual selection to it.
                case ToolbarSelectionMode.Single:
                    if (previousToolbarItem != null)
                    {
                        currentSelectedItem?.Remove(previousToolbarItem);
                    }

                    currentSelectedItem?.Add(toolbarItem);
                    previousToolbarItem = toolbarItem;
                    UpdateViewSelection(prevView, itemView);
                    break;

                // SingleDeselect first drops the previous item, then decides whether the tapped
                // item becomes selected.
                case ToolbarSelectionMode.SingleDeselect:

                    if (previousToolbarItem != null)
                    {
                        currentSelectedItem?.Remove(previousToolbarItem);
                    }

                    // The tapped item is added only when the list is now empty, unless it is the
                    // same non-overlay item tapped again while its view is not selected.
                    var shouldAddCurrent = currentSelectedItem != null
                                           && currentSelectedItem.Count == 0
                                           && !(toolbarItem.OverlayToolbar == null && previousToolbarItem == toolbarItem && prevView?.IsSelected == false);

                    if (shouldAddCurrent)
                    {
                        currentSelectedItem?.Add(toolbarItem);
                    }

                    // Tapping the already-selected item again clears its look; otherwise the look
                    // moves from the previous view to the new one.
                    if (previousToolbarItem == toolbarItem && prevView?.IsSelected == true)
                    {
                        prevView.ClearSelection();
                    }
                    else
                    {
                        UpdateViewSelection(prevView, itemView);
                    }
                    
                    break;
            }

            // Every mode other than Multiple raises SelectionChanged here, with new copies of the
            // current and previous lists. Multiple mode raises nothing from this method.
            if (toolbar?.SelectionMode != ToolbarSelectionMode.Multiple && toolbar is not null)
            {
                toolbar.InvokeSelectionChangedEvent(currentSelectedItem?.ToList(), previousSelection?.ToList());
            }
        }

        /// <summary>
        /// The template must create a View, or the cast throws. A BindingContext set by the
        /// template is kept; details is applied only when none was set and details is not null.
        /// </summary>
        internal static View CreateTemplateView(DataTemplate template, object details)
        {
            var view = (View)template.CreateContent();
            if (view.BindingContext == null && details is not null)
            {
                view.BindingContext = details;
            }

            return view;
        }

        /// <summary>
        /// Updates the separator view thickness.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="thickness">Thickness.</param>
        internal static void UpdateSeparatorView(View view, double thickness)
        {
            // Views other than SeparatorView are ignored.
            if (view is not SeparatorView separatorView)
            {
                return;
            }

            // Set size updates in layout
            if (separatorView.Toolbar?.Orientation == ToolbarOrientation.Horizontal)
            {
                separatorView.WidthRequest = thickness;
                separatorView.Measure(thickness, separatorView.Height);
            }
            else
            {
                separatorView.HeightRequest = thickness;
                separatorView.Measure(separatorView.Width, thickness);
            }

            // The toolbar layout is invalidated so the neighbouring items reflow around the new
            // separator size.
            separatorView.Toolbar?.ToolbarLayout?.InvalidateLayoutMeasure();

            // With overflow mode None nothing more is needed. MultiRow re-measures its row layout,
            // and every other overflow mode recomputes through UpdateOnSizeChanged.
            if (separatorView.Toolbar is SfToolbar toolbar && toolbar.OverflowMode != ToolbarItemOverflowMode.None)
            {
                //Update the accurate toolbar width in Extended and OnSizeChanged modes.
                if (toolbar.OverflowMode == ToolbarItemOverflowMode.MultiRow)
                {
                    toolbar.MultiRowLayout?.InvalidateMeasure();
                }
                else
                {
                    toolbar.UpdateOnSizeChanged();
                }
            }
        }

        ///<summary>
        /// Call this method to clear the child from MultiRow layout 
        ///</summary>
        internal static void ClearMultiRowChildren(IEnumerable<BaseToolbarItem> items)
        {
            // Only CustomToolbarItemView wrappers that still have a handler are detached and
            // dropped. DefaultToolbarItemView instances stay on their items, separator default
            // views are always dropped, and items whose DefaultView is null match no case. Nothing
            // is removed from any layout here.
            foreach (BaseToolbarItem? toolbarItem in items)
            {
                switch (toolbarItem)
                {
                    // Dispose for toolbaritems
                    case SfToolbarItem { DefaultView: not null } sfToolbarItem:
                        {
                            if (sfToolbarItem.DefaultView is CustomToolbarItemView && 
                                (sfToolbarItem.DefaultView as CustomToolbarItemView)?.Handler is not null)
                            {
                                sfToolbarItem.DefaultView.Handler = null;
                                sfToolbarItem.DefaultView = null;
                            }

                            break;
                        }

                    // Dispose all SeperatorToolbarItems
                    case SeparatorToolbarItem { DefaultView: not null } separatorToolbarItem:
                        separatorToolbarItem.DefaultView = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the Selected toolbar item.
        /// </summary>
        ///<param name= "selectedPoint">selectedPoint.</param>
        ///<param name= "toolbar">toolbar.</param>
        ///<param name= "view">selected view.</param>
        /// <returns>Toolbar item.</returns>
        internal static SfToolbarItem? GetSelectedToolbarItem(Point selectedPoint, IToolbarView? toolbar, View view, bool fromMultiRowLayout = false)
        {
            // When leading or trailing items exist, the search covers the main items, then
            // leading, then trailing, and the first match wins. Center items are not searched.
            if (toolbar != null && HasLeadingOrTrailingItems(toolbar))
            {
                var allItems = toolbar.ToolbarItems?
                    .Concat(toolbar.LeadingItems ?? Enumerable.Empty<BaseToolbarItem>())
                    .Concat(toolbar.TrailingItems ?? Enumerable.Empty<BaseToolbarItem>())
                    .OfType<SfToolbarItem>();

                return allItems?.FirstOrDefault(x =>
                {
                    var itemview = GetView(x);
                    // The parent check keeps the match to the layout that received the touch. View
                    // bounds are in parent coordinates, so selectedPoint must be expressed in that
                    // parent's space.
                    return itemview != null && itemview.Parent == view && IsValidItemView(itemview, selectedPoint, toolbar, fromMultiRowLayout);
                });
            }

            return toolbar?.ToolbarItems?.OfType<SfToolbarItem>()
                .FirstOrDefault(x =>
                {
                    var itemview = GetView(x);
                    return itemview != null && itemview.Parent == view && IsValidItemView(itemview, selectedPoint, toolbar, fromMultiRowLayout);
                });
        }
           
        #region PrivateMethods

        /// <summary>
        /// True when either the leading or the trailing list has at least one item.
        /// </summary>
        internal static bool HasLeadingOrTrailingItems(IToolbarView toolbar)
        {
            return (toolbar.LeadingItems != null && toolbar.LeadingItems.Any())
                || (toolbar.TrailingItems != null && toolbar.TrailingItems.Any());
        }

        /// <summary>
        /// Moves the hover look from the currently hovered default view to the tapped item's view
        /// within one layout. toolbarLayout is used when both layouts are given. If no view was
        /// hovered the method returns without hovering the new one.
        /// </summary>
        internal static void UpdateItemHover(SfToolbarItem toolbarItem, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            if (toolbarLayout is not null)
            {
                var previousHoveredView = toolbarLayout.OfType<DefaultToolbarItemView>().FirstOrDefault(x => x.IsHovered);
                if (previousHoveredView == null)
                {
                    return;
                }

                previousHoveredView.ClearHover();

                var selectedView = toolbarItem?.DefaultView as DefaultToolbarItemView;
                // The new view gets the hover look only if it belongs to this same layout, so an
                // item shown elsewhere is not highlighted.
                var isSelectedViewExist = toolbarLayout.Contains(selectedView);
                if (isSelectedViewExist)
                {
                    selectedView?.UpdateHover();
                }
            }
            else if (multirowLayout is not null)
            {
                var previousHoveredView = multirowLayout.OfType<DefaultToolbarItemView>().FirstOrDefault(x => x.IsHovered);
                if (previousHoveredView == null)
                {
                    return;
                }

                previousHoveredView.ClearHover();

                var selectedView = toolbarItem?.DefaultView as DefaultToolbarItemView;
                var isSelectedViewExist = multirowLayout.Contains(selectedView);
                if (isSelectedViewExist)
                {
                    selectedView?.UpdateHover();
                }
            }
        }

        /// <summary>
        /// Group variant: it clears any hovered view and hovers the item's default view without an
        /// early return or a containment check. A custom-view item ends with no hover.
        /// </summary>
        internal static void UpdateGroupItemHover(SfToolbarItem toolbarItem, ToolbarGroupLayout toolbarLayout)
        {
            var previousHoveredView = toolbarLayout.OfType<DefaultToolbarItemView>().FirstOrDefault(x => x.IsHovered);
            previousHoveredView?.ClearHover();
            var selectedView = toolbarItem?.DefaultView as DefaultToolbarItemView;
            selectedView?.UpdateHover();
        }

        /// <summary>
        /// Appends items to the collections passed in, creating any that are null, and returns all
        /// three. Callers must use the returned tuple to see newly created collections. Existing
        /// contents are kept, order is preserved, and items whose alignment is not Start, Center or
        /// End are left out.
        /// </summary>
        internal static (ObservableCollection<BaseToolbarItem> leadingItems, ObservableCollection<BaseToolbarItem> centerItems,
            ObservableCollection<BaseToolbarItem> trailingItems) SplitItemsByPlacement(
            IEnumerable<BaseToolbarItem> items,
            ObservableCollection<BaseToolbarItem> leadingItems,
            ObservableCollection<BaseToolbarItem> centerItems,
            ObservableCollection<BaseToolbarItem> trailingItems)
        {
            foreach (var item in items)
            {
                if (item is BaseToolbarItem baseItem)
                {
                    if (baseItem.Alignment == ToolbarItemAlignment.Start)
                    {
                        leadingItems ??= new ObservableCollection<BaseToolbarItem>();
                        leadingItems.Add(baseItem);
                    }
                    else if (baseItem.Alignment == ToolbarItemAlignment.Center)
                    {
                        centerItems ??= [];
                        centerItems.Add(baseItem);
                    }
                    else if (baseItem.Alignment == ToolbarItemAlignment.End)
                    {
                        trailingItems ??= [];
                        trailingItems.Add(baseItem);
                    }
                }
            }

            return (leadingItems, centerItems, trailingItems);
        }

        /// <summary>
        /// The old view is cleared before the new one is set, so passing the same view twice leaves
        /// it selected.
        /// </summary>
        private static void UpdateViewSelection(DefaultToolbarItemView? oldView, DefaultToolbarItemView? newView)
        {
            oldView?.ClearSelection();
            newView?.UpdateSelection();
        }

        /// <summary>
        /// Makes sure every item has a view inside the target layout. Whenever multirowLayout is
        /// given it is used, otherwise toolbarLayout. With neither, AddInLayout adds nothing. Views
        /// already present in the layout are not added twice.
        /// </summary>
        internal static void AddLayoutChildren(IEnumerable<BaseToolbarItem> items, IToolbarView toolbar, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            if (toolbar == null)
            {
                return;
            }

            //Adding all the items in corresponding collections in separate seperator and items 
            foreach (var toolBarItem in items)
            {
                //if the item is SfToolbarItem
                if (toolBarItem is SfToolbarItem toolbarItem)
                {
                    // A custom View already in the layout skips the whole branch. Other custom
                    // views go in directly with the layout's flow direction. Label, Image and
                    // ProgressBar are placed through a CustomToolbarItemView wrapper, which
                    // GetView then returns.
                    if (toolbarItem.View != null) // if the item has a custom view
                    {
                        if (!IsContains(toolbarItem.View, multirowLayout, toolbarLayout))
                        {
                            // Check if is not Image, Label or ProgressBar.
                            if (!(toolbarItem.View is Microsoft.Maui.Controls.Label || toolbarItem.View is Microsoft.Maui.Controls.Image || toolbarItem.View is Microsoft.Maui.Controls.ProgressBar))
                            {
                                if (multirowLayout != null)
                                {
                                    toolbarItem.View.FlowDirection = multirowLayout.IsRTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                                    AddInLayout(toolbarItem.View, multirowLayout);
                                }
                                else
                                {
                                    // Flow direction is set only when a toolbar layout is present;
                                    // with no layout the view is left as it is and nothing is
                                    // added.
                                    if (toolbarLayout != null)
                                        toolbarItem.View.FlowDirection = toolbarLayout.IsRTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                                    AddInLayout(toolbarItem.View, null, toolbarLayout);
                                }
                            }
                            else if (toolbarItem.DefaultView != null)
                            {
                                // A wrapper built on an earlier pass is reused. It is checked on
                                // its own because the outer check tested the raw View, not the
                                // wrapper.
                                if (!IsContains(toolbarItem.DefaultView, multirowLayout, toolbarLayout))
                                {
                                    if (multirowLayout != null)
                                    {
                                        AddInLayout(toolbarItem.DefaultView, multirowLayout);
                                    }
                                    else
                                    {
                                        AddInLayout(toolbarItem.DefaultView, null, toolbarLayout);
                                    }
                                }
                            }
                            else
                            {
                                // The wrapper is created once and stored as DefaultView, so later
                                // passes and GetView find it.
                                var customView = new CustomToolbarItemView(toolbarItem, toolbar);
                                toolbarItem.DefaultView = customView;

                                if (multirowLayout != null)
                                {
                                    AddInLayout(toolbarItem.DefaultView, multirowLayout);
                                }
                                else
                                {
                                    AddInLayout(toolbarItem.DefaultView, null, toolbarLayout);
                                }

                            }

                        }
                    }
                    else
                    {
                        //Create a default view within the selected toolbar item
                        var existingView = toolbarItem.DefaultView as DefaultToolbarItemView;
                        // A new default view is built on every call. IsSelected is copied from the
                        // previous one so rebuilding the layout keeps the item's selected look.
                        var itemView = new DefaultToolbarItemView(toolbarItem, toolbar)
                        {
                            IsSelected = existingView?.IsSelected ?? false
                        };
                        toolbarItem.DefaultView = itemView;

                        if (multirowLayout != null)
                        {
                            AddInLayout(toolbarItem.DefaultView, multirowLayout);
                        }
                        else
                        {
                            AddInLayout(toolbarItem.DefaultView, null, toolbarLayout);
                        }
                    }
                }
                else if (toolBarItem is SeparatorToolbarItem separatorToolbarItem) //If the item is SeparatorToolbarItem
                {
                    // An existing separator view is reused and added only if it is missing from
                    // the layout; otherwise a new SeparatorView is created and stored on the item
                    // first.
                    if (separatorToolbarItem.DefaultView != null)
                    {
                        if (!IsContains(separatorToolbarItem.DefaultView, multirowLayout, toolbarLayout))
                        {
                            if (multirowLayout != null)
                            {
                                AddInLayout(separatorToolbarItem.DefaultView, multirowLayout);
                            }
                            else
                            {
                                AddInLayout(separatorToolbarItem.DefaultView, null, toolbarLayout);
                            }

                        }
                    }
                    else
                    {
                        separatorToolbarItem.DefaultView = new SeparatorView(separatorToolbarItem, toolbar, true);
                        if (multirowLayout != null)
                        {
                            AddInLayout(separatorToolbarItem.DefaultView, multirowLayout);
                        }
                        else
                        {
                            AddInLayout(separatorToolbarItem.DefaultView, null, toolbarLayout);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The multi-row layout takes precedence. With no layout the answer is false, which lets
        /// AddLayoutChildren continue to AddInLayout, where nothing happens.
        /// </summary>
        private static bool IsContains(View view, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            if (multirowLayout != null)
            {
                return multirowLayout.Children.Contains(view);
            }
            else if (toolbarLayout != null)
            {
                return toolbarLayout.Children.Contains(view);
            }

            return false;
        }

        /// <summary>
        /// The toolbar layout takes precedence here. Callers pass only one layout, so the order
        /// matters only if both are given. With neither, the view is not added anywhere.
        /// </summary>
        private static void AddInLayout(View view, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            if(toolbarLayout is not null)
            {
                toolbarLayout.Add(view);
            }
            else if (multirowLayout is not null)
            {
                multirowLayout.Add(view);
            }
        }

        /// <summary>
        /// Disposes the toolbar.
        /// </summary>
        /// <param name="toolbar">Toolbar instance.</param>
        internal static void DisposeToolbar(IToolbarView toolbar)
        {
            // Runs RemoveLayoutChildren over every item collection with no layout. IsContains is
            // then always false, so each SfToolbarItem gets DisposeToolBarItem and loses its
            // MoreItemView, and each separator loses its DefaultView. An item listed in several
            // collections is processed once per collection.
            if (toolbar == null)
            {
                return;
            }

            if (toolbar.ToolbarItems != null)
            {
                RemoveLayoutChildren(toolbar.ToolbarItems, null);
            }

            if (toolbar.LeadingItems != null)
            {
                RemoveLayoutChildren(toolbar.LeadingItems, null);
            }

            if (toolbar.CenterItems != null)
            {
                RemoveLayoutChildren(toolbar.CenterItems, null);
            }

            if (toolbar.TrailingItems != null)
            {
                RemoveLayoutChildren(toolbar.TrailingItems,null);
            }

            if (toolbar.ToolbarView?.MoreItems != null)
            {
                RemoveLayoutChildren(toolbar.ToolbarView.MoreItems, null);
            }

            if (toolbar.SelectedItems != null)
            {
                RemoveLayoutChildren(toolbar.SelectedItems, null);
            }
        }

        /// <summary> 
        /// Clears the child views from the Toolbar data template 
        /// </summary>
        private static void RemoveLayoutChildren(IEnumerable<BaseToolbarItem> items, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            // For each item, disposes its views, removes them from the given layout and
            // disconnects their platform handlers. Item views are disposed before removal, and
            // handlers are disconnected only when a platform view exists.
            foreach (BaseToolbarItem? toolbarItem in items)
            {
                switch (toolbarItem)
                {
                    // Clear parent views
                    case SfToolbarItem sfToolbarItem:
                        {
                            sfToolbarItem.DisposeToolBarItem();
                            // A custom View found in the layout has its handler disconnected and
                            // the item's reference cleared.
                            if (sfToolbarItem.View != null && IsContains(sfToolbarItem.View, multirowLayout, toolbarLayout))
                            {
                                if (sfToolbarItem.View.Handler != null && sfToolbarItem.View.Handler.PlatformView != null)
                                {
                                    sfToolbarItem.View.Handler.DisconnectHandler();
                                }

                                sfToolbarItem.View = null;
                            }
                            else
                            {
                                // Otherwise the view from GetView, either a wrapper or a default
                                // view, is disposed, removed and disconnected, but only if it sits
                                // in this layout.
                                var itemView = GetView(sfToolbarItem);
                                if (itemView is not null && IsContains(itemView, multirowLayout, toolbarLayout))
                                {
                                    if (itemView is CustomToolbarItemView custVal)
                                    {
                                        custVal.Dispose();
                                    }
                                    else if (itemView is DefaultToolbarItemView dv)
                                    {
                                        dv.Dispose();
                                    }

                                    RemoveFromLayout(itemView, multirowLayout, toolbarLayout);
                                    if (itemView.Handler != null && itemView.Handler.PlatformView != null)
                                    {
                                        itemView.Handler.DisconnectHandler();
                                    }

                                    if (itemView != null)
                                    {
                                        itemView = null;
                                    }
                                }
                            }

                            // The item's MoreItemView is disposed and removed only if it is in
                            // this layout, and the item's reference to it is cleared in every
                            // case.
                            var moreItemView = sfToolbarItem.MoreItemView;
                            if (moreItemView != null)
                            {
                                if (IsContains(moreItemView, multirowLayout, toolbarLayout))
                                {
                                    if (moreItemView is MoreItemView mv)
                                    {
                                        mv.Dispose();
                                    }
                                    RemoveFromLayout(moreItemView, multirowLayout, toolbarLayout);
                                    if (moreItemView.Handler != null && moreItemView.Handler.PlatformView != null)
                                    {
                                        moreItemView.Handler.DisconnectHandler();
                                    }
                                }

                                if (sfToolbarItem.MoreItemView != null)
                                {
                                    sfToolbarItem.MoreItemView = null;
                                }
                            }

                            break;
                        }
                    // Clear all SeperatorToolbarItems
                    case SeparatorToolbarItem separatorToolbarItem:
                        {
                            // A separator view is disposed and removed only when it is in this
                            // layout, and the item's DefaultView is always cleared afterwards.
                            var separatorView = separatorToolbarItem.DefaultView;
                            if (separatorView != null && IsContains(separatorView, multirowLayout, toolbarLayout))
                            {
                                if (separatorView is SeparatorView sv)
                                {
                                    sv.Dispose();
                                }
                                RemoveFromLayout(separatorView, multirowLayout, toolbarLayout);
                                if (separatorView.Handler != null && separatorView.Handler.PlatformView != null)
                                {
                                    separatorView.Handler.DisconnectHandler();
                                }
                            }

                            if (separatorToolbarItem.DefaultView != null)
                            {
                                separatorToolbarItem.DefaultView = null;
                            }

                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Mirrors AddInLayout: the toolbar layout takes precedence, and with no layout nothing is
        /// removed.
        /// </summary>
        private static void RemoveFromLayout(View view, MultiRowLayout multirowLayout = null, SfToolbarLayout toolbarLayout = null)
        {
            if (toolbarLayout != null)
            {
                toolbarLayout.Remove(view);
            }
            else if (multirowLayout != null)
            {
                multirowLayout.Remove(view);
            }
        }

        /// <summary>
        /// Entry point for a tap on an item. Multiple mode goes straight to UpdateItemSelection
        /// with the toolbar's PreviousSelectedItem. The other modes work through the SelectedItem
        /// property.
        /// </summary>
        internal static void UpdateToolbarSelection(IToolbarView toolbar, SfToolbarItem toolbarItem)
        {
            if (toolbar == null || toolbarItem == null)
            {
                return;
            }

            if (toolbar.SelectionMode == ToolbarSelectionMode.Multiple)
            {
                UpdateItemSelection(toolbarItem, toolbar.PreviousSelectedItem, toolbar);
                return;
            }

            //Enabling Selection change if the item is selected
            switch (toolbar.SelectionMode)
            {
                // Tapping the item that is already selected in Single mode still raises
                // SelectionChanged, with the same list as both the old and the new selection.
                case ToolbarSelectionMode.Single:
                    // If the item is already selected, raise the selection changed event
                    if (toolbar.SelectedItem == toolbarItem)
                    {
                        toolbar.InvokeSelectionChangedEvent(toolbar.SelectedToolbarItem, toolbar.SelectedToolbarItem);
                    }
                    // Otherwise, set it as the selected item
                    else
                    {
                        toolbar.SelectedItem = toolbarItem;
                    }

                    break;
                // In SingleDeselect a second tap on the selected item sets SelectedItem to null,
                // which clears the selection.
                case ToolbarSelectionMode.SingleDeselect:
                    // If the item is already selected, remove the selection
                    if (toolbar.SelectedItem == toolbarItem)
                    {
                        toolbar.SelectedItem = null;
                    }
                    // Otherwise, set it as the selected item
                    else
                    {
                        toolbar.SelectedItem = toolbarItem;
                    }

                    break;
                // Any other mode simply makes the tapped item the selected one.
                default:
                    // Set it as the selected item
                    toolbar.SelectedItem = toolbarItem;
                    break;
            }
        }

        /// <summary>
        /// Hands control back from overlay toolbars to the main toolbar. An overlay closes its
        /// popup, hides itself, resets its back button and then recurses into its parent, so nested
        /// overlays unwind one level per call until an SfToolbar is reached. The recursion stops at
        /// a parent that is neither an overlay nor a toolbar.
        /// </summary>
        internal static void ReturnMainToolbarVisibility(View toolbar)
        {
            if (toolbar is SfOverlayToolbar overlayToolbar)
            {
                overlayToolbar.UpdatePopup(false);
                //handover to main toolbar by removing visible property for overlay toolbar
                overlayToolbar.IsVisible = false;
                // The back icon's touch effect is reset and switched off only when it is a
                // ToolbarIconButton; other back icons keep their visibility.
                if (overlayToolbar.BackIcon is ToolbarIconButton btn)
                {
                    btn.EffectsView.Reset();
                    btn.ShowTouchEffect = false;
                    overlayToolbar.BackIcon.IsVisible = false;
                }

                if (overlayToolbar.Parent is View parentOverLay)
                {
                    ReturnMainToolbarVisibility(parentOverLay);
                }
            }
            else if (toolbar is SfToolbar)
            {
                if (toolbar is SfToolbar mainToolbar)
                {
                    // Hide the overlay toolbars of the items
                    foreach (var selectedItem in mainToolbar.Items?.OfType<SfToolbarItem>() ?? Enumerable.Empty<SfToolbarItem>())
                    {
                        // Only overlays that have a back icon are hidden, together with that icon.
                        if (selectedItem.OverlayToolbar != null && selectedItem.OverlayToolbar.BackIcon != null)
                        {
                            selectedItem.OverlayToolbar.IsVisible = false;
                            selectedItem.OverlayToolbar.BackIcon.IsVisible = false;
                        }
                    }

                    // The main content is shown again and the toolbar re-measured, so the main
                    // items take back the space the overlay used.
                    mainToolbar.SetMainContentVisible(true);
                    mainToolbar.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Passes the host's available size to the overlay's layout before invalidating it, so the
        /// next measure uses the new size. The scroll view is then re-measured to match. A null
        /// overlay is ignored.
        /// </summary>
        internal static void RefreshOverlayLayout(SfOverlayToolbar overlayToolbar, Size hostAvailableSize)
        {
            if (overlayToolbar == null)
            {
                return;
            }

            var toolbarLayout = overlayToolbar.ToolbarLayout;
            if (toolbarLayout != null)
            {
                toolbarLayout.UpdateAvailableSize(hostAvailableSize);
                toolbarLayout.InvalidateLayoutMeasure();
            }

            var scrollView = overlayToolbar.ScrollView;

            scrollView?.InvalidateMeasure();
        }

        /// <summary>
        /// Checking the View is valid to GetSelectedToolbarItem into the child model.
        /// </summary>
        /// <param name="itemView"> View.</param>
        /// <param name="selectedPoint"> selectedPoint.</param>
        /// <param name="toolbar"> Toolbar.</param>
        /// <param name="fromMultiRowLayout"> from Multirowlayout.</param>
        /// <returns>Whether the view is valid.</returns>
        private static bool IsValidItemView(View itemView, Point selectedPoint, IToolbarView toolbar, bool fromMultiRowLayout)
        {
            // Hidden views, and views whose bounds do not contain the point, never match, nor does
            // anything when the toolbar is null.
            if (toolbar == null || !itemView.IsVisible || !itemView.Bounds.Contains(selectedPoint))
            {
                return false;
            }

            // In Extended mode the view's parent must match where the touch came from:
            // MultiRowLayout when fromMultiRowLayout is set, otherwise SfToolbarLayout. Every
            // other mode accepts the view.
            if (toolbar.OverflowMode == ToolbarItemOverflowMode.Extended)
            {
                return fromMultiRowLayout ? itemView.Parent is MultiRowLayout : itemView.Parent is SfToolbarLayout;
            }

            return true;
        }

        #endregion

        #region InternalMethods
        /// <summary>
        /// A null popup, or one without an overlay container, is left as it is.
        /// </summary>
        private static void ChangePopupInputTransparent(SfPopup? popup)
        {
            if (popup?.PopupOverlayContainer != null)
            {
                popup.PopupOverlayContainer.InputTransparent = true;
            }
        }
        #endregion
    }
    // End of ToolbarHelper Class.
}
// End of Syncfusion.Maui.Toolbar.
