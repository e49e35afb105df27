/*
 * Lays out toolbar item views along one axis and turns pointer input on them into item events. In
 * plain mode the item views are direct children, arranged either in ToolbarItems order or as
 * leading, center and trailing sections. In grouped mode, entered from EnableLiquidGlassEffect,
 * the views move into ToolbarGroupLayout children that are split at separators. Measure sums child
 * extents, spacing and padding, and arrange reads the sizes it recorded together with IsRTL.
 * AddRemoveChildren moves views that do not fit into a more-items list. groupLayouts,
 * itemGroupMapping and the toolbar's placement lists are cleared and refilled together on every
 * rebuild.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using LongPressEventArgs = Syncfusion.Maui.Core.Internals.LongPressEventArgs;
using PointerDeviceType = Syncfusion.Maui.Core.Internals.PointerDeviceType;
using ILayout = Microsoft.Maui.ILayout;

namespace Syncfusion.Maui.Toolbar
{
/// <summary>
/// Methods check toolbar for null, because DisposeToolbarLayout sets it to null, and then return
/// early or skip the work.
/// </summary>
internal class SfToolbarLayout : SfView, ITouchListener, ILongPressGestureListener
{
/// <summary>
/// Indicates whether the RTL mode is enabled.
/// </summary>
internal bool IsRTL;
/// <summary>
/// Created against the toolbar. ClearLayoutChildren disposes it, and a switch back to plain mode
/// creates a fresh one.
/// </summary>
private ToolbarTooltip? toolbarTooltip;
/// <summary>
/// Groups in creation order, which is also their SequenceIndex order. In grouped mode each entry is
/// also a child of this layout, and itemGroupMapping points each grouped item at the entry that
/// holds its view.
/// </summary>
private readonly List<ToolbarGroupLayout> groupLayouts = [];
private readonly Dictionary<BaseToolbarItem, ToolbarGroupLayout> itemGroupMapping = [];
private IToolbarView? toolbar;
/// <summary>
/// Last size passed to UpdateAvailableSize. Measure falls back to it for infinite constraints,
/// plain arrange compares contentSize against it, and it stays zero until that call.
/// </summary>
private Size availableSize;
/// <summary>
/// contentSize is the extent of the items themselves, read by ArrangeToolbarItems.
/// toolbarLayoutSize is what GetContentSize reports; with leading or trailing items it is at least
/// the measure constraint.
/// </summary>
private Size contentSize;
private Size toolbarLayoutSize;
/// <summary>
/// Set on a press and cleared only when a release turns it into a click.
/// </summary>
private bool isPressed = false;
/// <summary>
/// hoverToolbarItem is the item the pointer was last over. It decides whether a touch is reported
/// as Entered, Exited or as the pointer's own action.
/// </summary>
private SfToolbarItem? previousToolbarItem, hoverToolbarItem;
private double defaultPadding;
/// <summary>
/// Extra main-axis length that separator gaps add over the normal spacing between groups.
/// AddGroupLayouts accumulates it, MeasureContent adds it, and RemoveChildren resets it in grouped
/// mode.
/// </summary>
private double groupedSeparatorWidth;

internal SfToolbarLayout(IToolbarView toolbar)
{
this.toolbar = toolbar;
defaultPadding = toolbar.DefaultPadding;
// Listeners are registered before grouping is decided. If grouping turns on below,
// ClearLayoutChildren removes them again.
this.AddTouchListener(this);
this.AddGestureListener(this);
// The layout itself stays left-to-right; RTL placement is computed by the arrange methods from
// IsRTL.
FlowDirection = FlowDirection.LeftToRight;
IsRTL = toolbar.IsRTL;
AddChildren();
toolbarTooltip = new ToolbarTooltip(this.toolbar);
DrawingOrder = DrawingOrder.BelowContent;
// IsGroupingEnabled starts false, so when EnableLiquidGlassEffect is set this call tears down the
// plain children just added and rebuilds them inside groups. With the effect off it returns at
// once.
UpdateGroupingState(toolbar.EnableLiquidGlassEffect);
}

/// <summary>
/// Gets a value indicating whether leading, center, and trailing placement sections are rendered.
/// </summary>
internal bool IsGroupingEnabled { get; private set; }

/// <summary>
/// Direct input reaches items only in plain mode, and in grouped mode these callbacks do nothing.
/// HandleTouch and HandleLongPress are internal and take the view to hit-test against, so a group
/// layout can pass itself as that view.
/// </summary>
void ITouchListener.OnTouch(PointerEventArgs e)
{
if (!IsGroupingEnabled)
{
HandleTouch(e, this);
}
}

void ILongPressGestureListener.OnLongPress(LongPressEventArgs e)
{
if (!IsGroupingEnabled)
{
HandleLongPress(e, this);
}
}

/// <summary>
/// Hit-tests the point against view, raises item pointer events, drives ripple, hover and tooltip,
/// and turns a press followed by a release into a click. State carries between calls through
/// hoverToolbarItem: a touch on an item with none recorded is reported as Entered, leaving all
/// items as Exited, and anything else as a mapped action on the recorded item.
/// </summary>
internal void HandleTouch(PointerEventArgs e, View view)
{
if (toolbar == null)
return;

SfToolbarItem? toolbarItem = ToolbarHelper.GetSelectedToolbarItem(e.TouchPoint, toolbar, view, false);
// The raw pointer action, cast across, is what the disabled-item branch reports; the branches
// below replace it with Entered, Exited or a mapped action.
ToolbarItemPointerActions action = (ToolbarItemPointerActions)e.Action;
View? currentItemView = ToolbarHelper.GetView(toolbarItem);

// A disabled item under the pointer clears tooltip and hover, forgets the hovered item and reports
// the action with a null item. It returns before any ripple, press or click can happen.
if (currentItemView != null && !currentItemView.IsEnabled)
{
toolbarTooltip.UpdatePopup(null, false);
if (this.IsGroupingEnabled && view is ToolbarGroupLayout groupLayout)
{
ToolbarHelper.UpdateGroupItemHover(null, groupLayout);
}
else
{
ToolbarHelper.UpdateItemHover(null, null, this);
}

hoverToolbarItem = null;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
return;
}

if (hoverToolbarItem == null && toolbarItem != null)
{
hoverToolbarItem = toolbarItem;
action = ToolbarItemPointerActions.Entered;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
}
else if (hoverToolbarItem != null && toolbarItem == null)
{
// Exited is raised with the item that was left, then the field is cleared for the next Entered.
action = ToolbarItemPointerActions.Exited;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
hoverToolbarItem = null;
}
else if (toolbarItem != null && hoverToolbarItem != null)
{
// With both set, the event names the recorded item even if the pointer is now over a different
// one. For a mouse, the Moved branch further down then records the new item. Actions other than
// these four are not reported here.
if (e.Action == PointerActions.Released || e.Action == PointerActions.Cancelled)
{
action = ToolbarItemPointerActions.Released;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
}
else if (e.Action == PointerActions.Pressed)
{
action = ToolbarItemPointerActions.Pressed;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
}
else if (e.Action == PointerActions.Moved)
{
action = ToolbarItemPointerActions.Moved;
toolbar?.InvokeTouchEvent(hoverToolbarItem, action);
}
}

if (e.Action == PointerActions.Pressed)
{
// Ripple is applied only to default item views, starting from their center, but custom views still
// set isPressed.
DefaultToolbarItemView? itemView = currentItemView as DefaultToolbarItemView;
if (itemView != null)
{
itemView.EffectsView?.ApplyEffects(SfEffects.Ripple, RippleStartPosition.Center, null, false);
}

isPressed = true;
}

// Hover highlight and tooltip follow only a mouse here. For other pointers, the tooltip in this
// code appears only through HandleLongPress.
if (e.PointerDeviceType == PointerDeviceType.Mouse)
{
if (e.Action == PointerActions.Moved)
{
// Grouped mode updates hover within the group that received the input; plain mode updates it
// across this layout.
if (this.IsGroupingEnabled && view is ToolbarGroupLayout layout)
{
ToolbarHelper.UpdateGroupItemHover(toolbarItem, layout);
}
else
{
ToolbarHelper.UpdateItemHover(toolbarItem, null, this);
}

toolbarTooltip.UpdatePopup(toolbarItem, false);
hoverToolbarItem = toolbarItem;
}
else if (e.Action == PointerActions.Exited)
{
toolbarTooltip.UpdatePopup(null, false);
if (this.IsGroupingEnabled && view is ToolbarGroupLayout layout)
{
ToolbarHelper.UpdateGroupItemHover(null, layout);
}
else
{
ToolbarHelper.UpdateItemHover(null, null, this);
}

hoverToolbarItem = null;
}
}

// End of a gesture. A release after a press clicks the item now under the pointer, which may
// differ from the pressed one or be null; OnToolbarItemClicked ignores null and disabled items.
// All hover state is then cleared, so the next touch on an item starts with Entered.
if (e.Action == PointerActions.Exited || e.Action == PointerActions.Cancelled || e.Action == PointerActions.Released)
{
if (e.Action == PointerActions.Released && isPressed)
{
OnToolbarItemClicked(toolbarItem);
isPressed = false;
}

toolbarTooltip.UpdatePopup(null, false);
if (this.IsGroupingEnabled && view is ToolbarGroupLayout layout)
{
ToolbarHelper.UpdateGroupItemHover(null, layout);
}
else
{
ToolbarHelper.UpdateItemHover(null, null, this);
}

hoverToolbarItem = null;
}
}

/// <summary>
/// Reports a long press for an enabled item that has a custom or default view, then shows its
/// tooltip; disabled items get neither. Unlike HandleTouch it changes no hover or press state.
/// </summary>
internal void HandleLongPress(LongPressEventArgs e, View view)
{
if (toolbar == null)
{
return;
}

SfToolbarItem? toolbarItem = ToolbarHelper.GetSelectedToolbarItem(e.TouchPoint, toolbar, view, false);
View? currentItemView = ToolbarHelper.GetView(toolbarItem);

if (currentItemView != null && !currentItemView.IsEnabled)
{
return;
}

if (toolbarItem?.View != null || toolbarItem?.DefaultView != null)
{
toolbar?.InvokeLongPressEvent(toolbarItem);
}

if (toolbarItem != null)
{
toolbarTooltip.UpdatePopup(toolbarItem, false);
}
}

/// <summary>
/// Rebuilds the visual structure so the toolbar can adopt or release segmented layout behavior.
/// </summary>
/// <param name="enableGrouping">When <see langword="true" />, the toolbar should render using grouped sections; when <see langword="false" />, the toolbar should render as a continuous row.</param>
internal void UpdateGroupingState(bool enableGrouping)
{
// A repeat request is a no-op, so UpdateLayout can pass the current flag on every pass.
if (enableGrouping == IsGroupingEnabled || toolbar == null)
{
return;
}

// IsGroupingEnabled is left as it was, so grouping cannot be switched while overflow mode is
// Extended.
if (toolbar.OverflowMode == ToolbarItemOverflowMode.Extended)
{
return;
}

// The flag is set before ClearLayoutChildren runs, so its RemoveChildren already sees the new
// mode. Turning grouping on runs the group branch over an empty group list. Turning it off skips
// that branch, and the old groups go through Children.Clear and the dispose loop in
// ClearLayoutChildren.
IsGroupingEnabled = enableGrouping;

// Refresh the visual structure so we immediately reflect liquid glass mode changes.
ClearLayoutChildren();
foreach (ToolbarGroupLayout group in groupLayouts)
{
group.Dispose();
}

groupLayouts.Clear();
itemGroupMapping.Clear();

if (!enableGrouping)
{
// Restore plain-layout touch and gesture wiring because segmented mode delegates these to child groups.
this.AddTouchListener(this);
this.AddGestureListener(this);
// A new tooltip is needed because ClearLayoutChildren disposed the previous one.
toolbarTooltip = new ToolbarTooltip(toolbar);
}

AddChildren();
}

/// <summary>
/// Updates grouped item spacing so group layouts reserve the correct internal space.
/// </summary>
internal void OnItemSpacingChanged()
{
if (IsGroupingEnabled)
{
UpdateLayout(false);
}
}

/// <summary>
/// Rebuilds layout state and schedules a measure pass after structural toolbar changes.
/// </summary>
/// <param name="isMultiRow">When <see langword="true" />, caller already manages child insertion and this method only refreshes wrappers.</param>
internal void UpdateLayout(bool isMultiRow = false)
{
// Empties the placement lists, Children, groups and mapping; AddChildren or the grouping change
// below refills them from ToolbarItems.
RemoveChildren();

// Ensure grouping state is evaluated before recomputing child placement.
if (toolbar != null)
{
UpdateGroupingState(toolbar.EnableLiquidGlassEffect);
}

// In multi-row mode the caller inserts the children itself; adding them here would insert them
// twice. A change of grouping state has added them already.
if (!isMultiRow && Children.Count == 0)
{
AddChildren();
}

InvalidateMeasure();
}

/// <summary>
/// Sets the parent for the scroll view when there is no parent.
/// </summary>
internal void SetParentToScrollView()
{
View? child = this;
// The parent is attached only when this layout has a parent view that itself has no parent, and
// the toolbar exposes a scroll view. In every other case nothing changes.
if (child != null
    && child.Parent is Microsoft.Maui.Controls.View parent
    && parent != null
    && parent.Parent == null
    && toolbar?.ScrollView != null)
{
parent.Parent = toolbar.ScrollView;
}
}

/// <summary>
/// Invalidates the measure of the layout.
/// </summary>
internal void InvalidateLayoutMeasure()
{
InvalidateMeasure();
}

/// <summary>
/// The available size of the toolbar layout to measure the layout.
/// </summary>
/// <param name="availableSize">The available size to measure the toolbar</param>
internal void UpdateAvailableSize(Size availableSize)
{
// Stored for the next measure. It stands in for infinite constraints, and on arrange it decides
// whether the leading, center and trailing split still fits.
this.availableSize = availableSize;
}

/// <summary>
/// Gets the measured content size of the toolbar layout.
/// </summary>
/// <returns>Returns the size of the content.</returns>
internal Size GetContentSize()
{
// Returns the measured layout size rather than contentSize; with leading or trailing items this is
// at least the measure constraint.
return toolbarLayoutSize;
}

/// <summary>
/// Clears the selection of the selected toolbar item.
/// </summary>
internal void ClearSelection()
{
// Only the first selected default view is cleared. SelectedItem is reset only when a previous
// selection is recorded.
DefaultToolbarItemView? previousItemView = GetToolbarItemViews().OfType<DefaultToolbarItemView>().FirstOrDefault(x => x.IsSelected);
previousItemView?.ClearSelection();
if (toolbar != null && toolbar.PreviousSelectedItem != null)
{
toolbar.SelectedItem = null;
}
}

/// <summary>
/// Adds or removes the toolbar layout children in the more items layout based on available space.
/// </summary>
/// <param name="availableSize">Available size for adding and removing children.</param>
/// <param name="moreIconSize">More icon size.</param>
/// <param name="moreItems">Returns popup layout items.</param>
/// <returns>Returns true if items were added or removed; otherwise, false.</returns>
internal bool AddRemoveChildren(double availableSize, double moreIconSize, out List<BaseToolbarItem> moreItems)
{
bool reload = false;
double paddingValue = 20;
double itemWidth = 0;
itemWidth += paddingValue;
bool seperatorRemovalComplete = false;
moreItems = new List<BaseToolbarItem>();

if (toolbar == null)
return reload;

double itemSpacing = Math.Max(0, toolbar.ItemSpacing);
bool isHorizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;
var toolbarItems = toolbar.ToolbarItems?.Where(x =>
{
if (x is SfToolbarItem sfToolbarItem)
return sfToolbarItem.View?.IsVisible == true || sfToolbarItem.DefaultView?.IsVisible == true;
if (x is SeparatorToolbarItem separatorToolbarItem)
return separatorToolbarItem.DefaultView?.IsVisible == true;
return false;
})?.ToList();

if (toolbarItems == null)
return false;

int itemCount = toolbarItems.Count();
for (int i = 0; i < itemCount; i++)
{
var toolbarItem = toolbarItems.ElementAt(i);
var itemView = toolbarItem is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) :
    toolbarItem is SeparatorToolbarItem separatorItem && separatorItem.DefaultView is not null ? separatorItem.DefaultView : null;

if (itemView == null)
    continue;

// Past the overflow point nothing more is summed. An item with no measured size yet is measured
// unconstrained, so its size counts on first use.
if (!seperatorRemovalComplete && itemView.IsVisible)
{
    // This ensures that the view's DesiredSize is populated even if the item hasn't been added to the UI or measured by the platform yet.
    if (itemView.DesiredSize.IsZero)
    {
        itemView.Measure(double.PositiveInfinity, double.PositiveInfinity);
    }

    itemWidth += isHorizontal ? itemView.DesiredSize.Width : itemView.DesiredSize.Height;
}
// Room for the more icon is needed only while more items follow. Example with available 200, icon
// 40, no spacing and 60-wide items: totals run 80, 140, 200. With three items the third is last
// and 200 is not over 200, so all stay. With four items, 200 + 40 > 200 sends the third and fourth
// to moreItems.
if (seperatorRemovalComplete || itemWidth > availableSize || (itemWidth + moreIconSize > availableSize && i < itemCount - 1))
{
    seperatorRemovalComplete = true;

    // Move the item view out of the toolbar layout so it can be shown among the more items.
    if (ContainsToolbarView(itemView))
    {
        reload = true;
        RemoveToolbarView(toolbarItem, itemView);
    }

    moreItems.Add(toolbarItem);
    continue;
}

// Add the item view to the toolbar layout if it is not already there.
if (!ContainsToolbarView(itemView))
{
    // Putting a view back first detaches it from its current parent. A group drops it directly and
    // another layout removes it, except that a separator view without a handler is left where it
    // is in liquid-glass mode.
    if (itemView.Parent is ToolbarGroupLayout group)
    {
        group.RemoveChild(itemView);
    }
    else if (itemView.Parent is ILayout layout)
    {
        View? viewToRemove = itemView;
        if (viewToRemove is SeparatorView separatorView && separatorView.Handler == null && toolbar.EnableLiquidGlassEffect)
        {
            viewToRemove = null;
        }

        if (viewToRemove != null)
        {
            layout.Remove(viewToRemove);
            // A view leaving a MultiRowLayout has its Margin reset to default before it comes back
            // here.
            if (layout is MultiRowLayout && (viewToRemove is SeparatorView or CustomToolbarItemView || viewToRemove is DefaultToolbarItemView))
            {
                viewToRemove.Margin = default;
            }
        }
    }

    reload = true;
    AddToolbarView(toolbarItem, itemView);
}

// Spacing is added after every item that stays, so it is already in the total when the next item's
// size is compared.
itemWidth += itemSpacing;
}

return reload;
}

/// <summary>
/// Disposes the platform layout instance.
/// </summary>
internal void DisposeToolbarLayout()
{
if (toolbar != null)
{
ToolbarHelper.DisposeToolbar(toolbar);
// After this, toolbar-dependent methods return early. RemoveChildren inside ClearLayoutChildren
// then leaves the placement lists alone and clears only this layout's own collections.
toolbar = null;
}

foreach (ToolbarGroupLayout group in groupLayouts)
{
    group.Dispose();
}

groupLayouts.Clear();
itemGroupMapping.Clear();

ClearLayoutChildren();
}

/// <summary>
/// Clears the layout children and their properties.
/// </summary>
internal void ClearLayoutChildren()
{
// Input listeners go first. In this code only the constructor and UpdateGroupingState switching
// back to plain mode add them.
this.RemoveTouchListener(this);
this.RemoveGestureListener(this);

if (toolbarTooltip != null)
{
toolbarTooltip.DisposeTooltip();
}

if (previousToolbarItem != null)
{
previousToolbarItem = null;
}

if (hoverToolbarItem != null)
{
hoverToolbarItem = null;
}

RemoveChildren();
foreach (ToolbarGroupLayout group in groupLayouts)
{
    group.Dispose();
}

groupLayouts.Clear();
itemGroupMapping.Clear();
}

/// <summary>
/// Updates the children to be added to the layout when the items are added or removed.
/// </summary>
/// <param name="action">Collection Changed action</param>
/// <param name="newItems">New items added to the collection</param>
/// <param name="oldItems">Old items removed from the collection</param>
/// <param name="leadingItem">Whether the items added or removed are leading items</param>
/// <param name="centerItem">Whether the items added or removed are center items</param>
/// <param name="trailingItem">Whether the items added or removed are trailing items</param>
internal void UpdateCollectionChange(NotifyCollectionChangedAction action, IList? newItems, IList? oldItems, bool leadingItem, bool centerItem, bool trailingItem)
{
if (action == NotifyCollectionChangedAction.Add)
{
List<BaseToolbarItem>? newToolBarLayoutItems = newItems?.OfType<BaseToolbarItem>().ToList();
if (newToolBarLayoutItems == null)
return;

// When the toolbar has leading or trailing items, or the added items are trailing, the views that
// must stay after the new ones are removed first. The new views are then added and the removed
// ones added back, so the new views come before them in Children. For leading additions that set
// is every ToolbarItems entry plus the trailing items; otherwise it is the trailing items alone.
if ((toolbar != null && ToolbarHelper.HasLeadingOrTrailingItems(toolbar)) || trailingItem)
{
IEnumerable<BaseToolbarItem>? itemsToClear;

if (leadingItem)
{
    itemsToClear = toolbar?.ToolbarItems?.OfType<BaseToolbarItem>()
                        .Concat(toolbar.TrailingItems ?? Enumerable.Empty<BaseToolbarItem>());
}
else
{
    itemsToClear = toolbar?.TrailingItems;
}

if (itemsToClear != null)
{
    ClearLayout(itemsToClear);
    ToolbarHelper.AddLayoutChildren(newToolBarLayoutItems, toolbar, null, this);
    ToolbarHelper.AddLayoutChildren(itemsToClear, toolbar, null, this);
}
else
{
    ToolbarHelper.AddLayoutChildren(newToolBarLayoutItems, toolbar, null, this);
}
}
else
{
ToolbarHelper.AddLayoutChildren(newToolBarLayoutItems, toolbar, null, this);
}
}
else if (action == NotifyCollectionChangedAction.Remove)
{
// Removal only detaches the views of the removed items. Replace, Move and Reset change no children
// here.
List<BaseToolbarItem>? toolbarItems = oldItems?.OfType<BaseToolbarItem>().ToList();

if (toolbarItems == null)
    return;

ClearLayout(toolbarItems);
}

// Refresh grouped layouts after collection updates so spacing and separators stay synchronized.
if (IsGroupingEnabled)
{
// UpdateLayout rebuilds every group from ToolbarItems, so in grouped mode the per-item work above
// is replaced by a full rebuild.
UpdateLayout();
}
}

internal SfToolbarItem? GetPreviousSelectedItem()
{
return toolbar?.PreviousSelectedItem;
}

internal void UpdatePreviousSelectedItem(SfToolbarItem? previousSelectedItem)
{
if (toolbar == null)
return;

toolbar.PreviousSelectedItem = previousSelectedItem;
}

/// <summary>
/// Updates the toolbar layout item views RTL.
/// </summary>
internal void UpdateRTL()
{
if (toolbar != null)
IsRTL = toolbar.IsRTL;

// Default item views rearrange their own text and icon, and other views get the matching
// FlowDirection. Item positions are not changed here; the arrange methods read IsRTL on their next
// pass.
var itemViews = GetToolbarItemViews();
foreach (var view in itemViews)
{
if (view is DefaultToolbarItemView defaultView)
{
defaultView.UpdateTextAndIconPosition();
}
else
{
view.FlowDirection = IsRTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
}
}
}

/// <summary>
/// Invaldiates the layout measure to update or redraw the toolbar layout.
/// </summary>
internal void InvalidateLayout()
{
InvalidateMeasure();
}

internal void MeasureToolbarLayout()
{
// Runs measure and arrange at once with the current Width and Height, without waiting for an
// invalidation.
MeasureContent(Width, Height);
ArrangeContent(new Rect(0, 0, Width, Height));
}

/// <summary>
/// To trigger the invalidate drawable.
/// </summary>
internal void TriggerInvalidateDrawable()
{
var dummy = groupLayouts;
}

/// <summary>
/// Measures the content size of the <see cref="SfToolbarLayout"/>.
/// </summary>
/// <param name="widthConstraint">A width that the parent element recommends the <see cref="SfToolbarLayout"/> to be.This may be Infinity in cases where the parent control's SizingStrategy supports sizing to contents.</param>
/// <param name="heightConstraint">A height that the parent element recommends the <see cref="SfToolbarLayout"/> to be.This may be Infinity in cases where the parent control's SizingStrategy supports sizing to contents.</param>
/// <returns>The measured content size.</returns>
protected override Size MeasureContent(double widthConstraint, double heightConstraint)
{
// With no children, or after dispose, the measured size is zero.
if (Children.Count == 0 || toolbar == null)
return new Size();

bool isHorizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;
// An infinite constraint falls back to availableSize, which is zero until UpdateAvailableSize is
// called.
double width = double.IsFinite(widthConstraint) ? widthConstraint : availableSize.Width;
double height = double.IsFinite(heightConstraint) ? heightConstraint : availableSize.Height;
double actualWidth = 0, actualHeight = 0;
// defaultPadding is counted once, on the main axis only; the plain arrange methods inset half of
// it from each edge.
double paddingValue = defaultPadding;
actualWidth = isHorizontal ? actualWidth + paddingValue : actualWidth;
actualHeight = !isHorizontal ? actualHeight + paddingValue : actualHeight;

double itemSpacing = toolbar.ItemSpacing >= 0 ? toolbar.ItemSpacing : 0;

// Outside Extended mode the cross axis starts at the full constraint, so children can only make it
// larger.
if (toolbar.OverflowMode != ToolbarItemOverflowMode.Extended)
{
if (isHorizontal)
{
actualHeight = height;
}
else
{
actualWidth = width;
}
}

IEnumerable<IView> visibleChildren;
if (!IsGroupingEnabled)
{
visibleChildren = Children;
}
else
{
// In grouped mode only groups with visible children are measured; the item views inside them are
// not visited here.
visibleChildren = groupLayouts.Where(g => g.HasVisibleChildren).Cast<IView>();
}

foreach (IView child in visibleChildren)
{
    if (child is not View view || !view.IsVisible)
        continue;
        
    if (isHorizontal)
    {
        // A child's WidthRequest, when set, becomes its width constraint; otherwise the child may
        // use the whole width.
        double childWidthConstraint = view.WidthRequest >= 0 ? (double)view.WidthRequest : width;
        var childSize = child.Measure(childWidthConstraint, height);
        if (actualHeight < childSize.Height)
            actualHeight = childSize.Height;
        // Spacing follows every child, including the last. It is taken back below when there are
        // no leading or trailing items.
        actualWidth += childSize.Width + itemSpacing;
    }
    else
    {
        double childHeightConstraint = view.HeightRequest >= 0 ? (double)view.HeightRequest : height;
        var childSize = child.Measure(width, childHeightConstraint);

        if (actualWidth < childSize.Width)
            actualWidth = childSize.Width;

        actualHeight += childSize.Height + itemSpacing;
    }
}
if (IsGroupingEnabled)
{
    if (isHorizontal)
    {
        // Separator gaps are wider than ItemSpacing, so the excess recorded in
        // groupedSeparatorWidth goes on top of the per-group spacing.
        actualWidth += groupedSeparatorWidth;
    }
    else
    {
        actualHeight += groupedSeparatorWidth;
    }
}

if (toolbar.OverflowMode == ToolbarItemOverflowMode.Extended)
{
    if (isHorizontal)
    {
        // Extended mode gives the cross axis a floor of 56.
        actualHeight = Math.Max(actualHeight, 56);
    }
    else
    {
        actualWidth = Math.Max(actualWidth, 56);
    }
}

// With leading or trailing items, the layout fills at least the constraint so the sections can sit
// at opposite edges; the trailing spacing stays in contentSize.
if (ToolbarHelper.HasLeadingOrTrailingItems(toolbar))
{
    contentSize = new Size(actualWidth, actualHeight);
    toolbarLayoutSize = new Size(Math.Max(width, actualWidth), Math.Max(height, actualHeight));
    return toolbarLayoutSize;
}

// Example: defaultPadding 8, three 40-wide children and spacing 4 give 8 + 3 × 44 = 140, and
// removing the last spacing leaves 136.
if (isHorizontal)
{
    actualWidth = actualWidth - itemSpacing;
}
else
{
    actualHeight = actualHeight - itemSpacing;
}

// A negative ItemSpacing means equal distribution, so the content claims the whole constraint.
contentSize = toolbar.ItemSpacing >= 0
             ? new Size(actualWidth, actualHeight)
             : new Size(width, height);

// With the extended icon visible, the main axis also takes the whole constraint.
if (toolbar.OverflowMode == ToolbarItemOverflowMode.Extended
    && toolbar.ItemSpacing >= 0
    && toolbar.ToolbarView != null
    && toolbar.ToolbarView.IsExtendedIconVisible.HasValue
    && toolbar.ToolbarView.IsExtendedIconVisible.Value)
{
    contentSize = isHorizontal
                 ? new Size(width, actualHeight)
                 : new Size(actualWidth, height);
}

toolbarLayoutSize = contentSize;
return contentSize;
}

/// <summary>
/// Arranges the content size of the <see cref="SfToolbarLayout"/>.
/// </summary>
/// <param name="bounds">The bounding rectangle for the <see cref="SfToolbarLayout"/> content size.</param>
/// <returns>The content size.</returns>
protected override Size ArrangeContent(Rect bounds)
{
// Both modes place children from the DesiredSize values that MeasureContent produced.
if (IsGroupingEnabled)
{
ArrangeGroupedItems(bounds);
}
else
{
ArrangeToolbarItems(bounds);
}
// Clipping is applied only while CornerRadius is positive.
if (toolbar?.CornerRadius > 0)
{
ClipToolbar(new RectF(0, 0, (float)bounds.Width, (float)bounds.Height));
}
return bounds.Size;
}

private static bool IsSeparatorItem(IList<BaseToolbarItem>? items)
{
return items?.Any(item => item is SeparatorToolbarItem) ?? false;
}

/// <summary>
/// Example: groups with SequenceIndex 2 and 3 use group 2's NextGroupGap if it has one. Groups 2
/// and 4, meeting because group 3 is hidden or removed, get defaultSpacing. The last group of an
/// alignment section never carries a gap, so neighbours across sections also get defaultSpacing.
/// </summary>
private static double CalculateInterGroupSpacing(ToolbarGroupLayout first, ToolbarGroupLayout second, double defaultSpacing)
{
// Apply explicit gap only between directly adjacent groups and restrict override lookup to boundaries.
int orderDistance = Math.Abs(first.SequenceIndex - second.SequenceIndex);
if (orderDistance == 1)
{
ToolbarGroupLayout boundary = first.SequenceIndex < second.SequenceIndex ? first : second;
if (!double.IsNaN(boundary.NextGroupGap))
{
return boundary.NextGroupGap;
}
}

return defaultSpacing;
}

/// <summary>
/// Places groups one after another along the main axis from cursor, which is updated by reference.
/// Going forward, each group is placed and the cursor moves past it. Going backward, the list is
/// walked in reverse, and the cursor steps back before each group is placed, so the last group
/// lands nearest the anchor and visual order is unchanged. Example: end groups A (30) and B (20),
/// spacing 4, cursor 200: B takes 180–200, A takes 146–176, and the cursor ends at 146.
/// </summary>
private static void ArrangeGroups(
IList<ToolbarGroupLayout> groups,
double defaultSpacing,
ref double cursor,
Rect bounds,
bool isHorizontal,
bool advancingForward)
{
if (groups.Count == 0)
{
return;
}

IEnumerable<ToolbarGroupLayout> orderedGroups = advancingForward ? groups : groups.AsEnumerable().Reverse();
ToolbarGroupLayout? previousGroup = null;
foreach (ToolbarGroupLayout group in orderedGroups)
{
if (previousGroup != null)
{
double gap = CalculateInterGroupSpacing(previousGroup, group, defaultSpacing);
cursor += advancingForward ? gap : -gap;
}

double span = isHorizontal ? group.DesiredSize.Width : group.DesiredSize.Height;
if (advancingForward)
{
if (isHorizontal)
{
group.Arrange(new Rect(cursor, bounds.Y, span, bounds.Height));
}
else
{
group.Arrange(new Rect(bounds.X, cursor, bounds.Width, span));
}

cursor += span;
}
else
{
cursor -= span;
if (isHorizontal)
{
group.Arrange(new Rect(cursor, bounds.Y, span, bounds.Height));
}
else
{
group.Arrange(new Rect(bounds.X, cursor, bounds.Width, span));
}
}

previousGroup = group;
}
}

/// <summary>
/// Total main-axis length of the groups as they would be placed: their sizes plus the gap between
/// each neighbouring pair. Example: sizes 30 and 20 with no explicit gap and spacing 4 give 54.
/// </summary>
private static double CalculateSpan(IList<ToolbarGroupLayout> groups, double defaultSpacing, bool isHorizontal)
{
if (groups.Count == 0)
{
return 0;
}

double span = 0;
foreach (ToolbarGroupLayout group in groups)
{
span += isHorizontal ? group.DesiredSize.Width : group.DesiredSize.Height;
}

for (int index = 1; index < groups.Count; index++)
{
span += CalculateInterGroupSpacing(groups[index - 1], groups[index], defaultSpacing);
}

return span;
}

/// <summary>
/// Splits items at separators into runs, pairing each run with the separator that ended it; the
/// final run gets none. A separator with no items before it starts nothing, so leading or doubled
/// separators produce no empty group. Example: [a, s1, b, c, s2, s3, d] yields ([a], s1), ([b, c],
/// s2), ([d], null). Each run is copied because the working list is reused.
/// </summary>
private static IEnumerable<(IList<BaseToolbarItem> Items, SeparatorToolbarItem? Separator)> BuildGroups(IList<BaseToolbarItem> items)
{
var current = new List<BaseToolbarItem>();
foreach (BaseToolbarItem item in items)
{
if (item is SeparatorToolbarItem separator)
{
if (current.Count > 0)
{
yield return (current.ToList(), separator);
current.Clear();
}
}
else
{
current.Add(item);
}
}

if (current.Count > 0)
{
yield return (current.ToList(), null);
}
}

/// <summary>
/// Places center groups inside the pocket left between start and end groups. The edges are
/// normalised because RTL passes them in reverse, and an empty pocket leaves the groups unarranged
/// in this pass. Spare room is split evenly on both sides unless the toolbar scrolls, in which case
/// groups pack at the pocket start. Example: pocket 100–300 and groups needing 120 give cursor 140,
/// so the groups fill 140–260.
/// </summary>
private static void ArrangeCenterGroups(
IList<ToolbarGroupLayout> groups,
double defaultSpacing,
double areaStart,
double areaEnd,
Rect bounds,
bool isHorizontal,
bool rtlHorizontal,
bool isScrollable)
{
if (groups.Count == 0)
{
return;
}

double lowerBound = Math.Min(areaStart, areaEnd);
double upperBound = Math.Max(areaStart, areaEnd);
if (upperBound <= lowerBound)
{
return;
}

double requiredSpan = CalculateSpan(groups, defaultSpacing, isHorizontal);
double availableSpan = upperBound - lowerBound;
double cursor = lowerBound;
if (availableSpan > requiredSpan && !isScrollable)
{
cursor += (availableSpan - requiredSpan) * 0.5;
}

if (rtlHorizontal)
{
// Anchor from the far edge and walk leftwards so physical placement remains deterministic in RTL.
double rtlCursor = cursor + requiredSpan;
// The list is reversed here and ArrangeGroups reverses it again when walking backward. As a result
// the first group is placed at the right end of the span, and the rest follow leftwards.
var reversedGroups = groups.AsEnumerable().Reverse().ToList();
ArrangeGroups(reversedGroups, defaultSpacing, ref rtlCursor, bounds, isHorizontal, advancingForward: false);
}
else
{
double ltrCursor = cursor;
ArrangeGroups(groups, defaultSpacing, ref ltrCursor, bounds, isHorizontal, advancingForward: true);
}
}

/// <summary>
/// Stable partition into Start, then Center, then End items, keeping model order within each; any
/// other alignment value is ordered with the Center items. AddGroupLayouts then groups by
/// alignment, and because GroupBy keeps first-seen key order, the sections come out in this same
/// order.
/// </summary>
private static IList<BaseToolbarItem> OrderItemsByAlignment(IEnumerable<BaseToolbarItem> sourceItems)
{
    var start = new List<BaseToolbarItem>();
    var center = new List<BaseToolbarItem>();
    var end = new List<BaseToolbarItem>();

    foreach (var item in sourceItems)
    {
        switch (GetItemAlignment(item))
        {
            case ToolbarItemAlignment.Start:
                start.Add(item);
                break;

            case ToolbarItemAlignment.End:
                end.Add(item);
                break;

            default:
                center.Add(item);
                break;
        }
    }

    start.AddRange(center);
    start.AddRange(end);

    return start;
}

/// <summary>
/// Items that are neither toolbar items nor separators are treated as Center.
/// </summary>
private static ToolbarItemAlignment GetItemAlignment(BaseToolbarItem item)
{
    return item switch
    {
        SfToolbarItem sfItem => sfItem.Alignment,
        SeparatorToolbarItem separator => separator.Alignment,
        _ => ToolbarItemAlignment.Center,
    };
}

/// <summary>
/// Finds the child index that keeps group children in model order: the position of the first later
/// item whose view is already in the group, or the end. Example: OrderedItems [a, b, c] with the
/// views of a and c present; inserting b returns c's index, 1, so b lands between them.
/// </summary>
private static int GetGroupInsertIndex(ToolbarGroupLayout group, BaseToolbarItem item)
{
    var orderedItems = group.OrderedItems;
    int orderIndex = group.GetOrderIndex(item);

    if (orderIndex == -1)
    {
        // Keep the child aligned with the model order even when tracking data is incomplete.
        return group.ChildrenCount;
    }

    for (int index = orderIndex + 1; index < orderedItems.Count; index++)
    {
        var nextItem = orderedItems[index];
        var nextItemView = GetItemView(nextItem);

        if (nextItemView is not null && group.ContainsChild(nextItemView))
        {
            // Use the visual index of the next item in the group so the inserted child is not placed after it.
            return group.IndexOfChild(nextItemView);
        }
    }

    return group.ChildrenCount;
}

/// <summary>
/// Resolves the view that stands for an item in layout, or null for other item kinds.
/// </summary>
private static View? GetItemView(BaseToolbarItem item)
{
    return item switch
    {
        SfToolbarItem sfItem => ToolbarHelper.GetView(sfItem),
        SeparatorToolbarItem separator => separator.DefaultView,
        _ => null
    };
}

/// <summary>
/// Groups are split by their own alignment into start, center and end sets, with half of
/// defaultPadding kept free at each end. In LTR, start groups run forward from the leading edge,
/// end groups run backward from the trailing edge, and the center set is centred in what lies
/// between. In RTL horizontal, the start set is anchored at the right and the end set at the left.
/// Example: width 400, padding 16, start span 100 and end span 60 give a usable 8–392 and a center
/// pocket of 108–332.
/// </summary>
private void ArrangeGroupedItems(Rect bounds)
{
if (toolbar == null)
{
return;
}

var activeGroups = groupLayouts.Where(g => g.HasVisibleChildren).ToList();
if (activeGroups.Count == 0)
{
return;
}

foreach (ToolbarGroupLayout group in activeGroups)
{
// Alignment is refreshed before it is read to split the groups.
group.RefreshAlignment();
}

double itemSpacing = Math.Max(0, toolbar.ItemSpacing);
bool isHorizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;

double region = defaultPadding * 0.5;
double startBound = isHorizontal ? bounds.X + region : bounds.Y + region;
double endBound = isHorizontal ? bounds.Right - region : bounds.Bottom - region;

var startGroups = activeGroups.Where(g => g.GroupAlignment == ToolbarItemAlignment.Start).ToList();
var centerGroups = activeGroups.Where(g => g.GroupAlignment == ToolbarItemAlignment.Center).ToList();
var endGroups = activeGroups.Where(g => g.GroupAlignment == ToolbarItemAlignment.End).ToList();

double startSpan = CalculateSpan(startGroups, itemSpacing, isHorizontal);
double endSpan = CalculateSpan(endGroups, itemSpacing, isHorizontal);

// Inside a scroll view, center groups are packed at the start of the pocket instead of being
// centred.
bool isScrollable = toolbar.ScrollView != null;
bool rtlHorizontal = IsRTL && isHorizontal;
if (rtlHorizontal)
{
// In RTL horizontal mode anchor all groups from the right edge so the arrangement remains stable across rows.
double rtlCursor = endBound;
ArrangeGroups(startGroups, itemSpacing, ref rtlCursor, bounds, isHorizontal, advancingForward: false);
double endCursor = startBound;
ArrangeGroups(endGroups, itemSpacing, ref endCursor, bounds, isHorizontal, advancingForward: true);

// The pocket edges are passed high to low here; ArrangeCenterGroups sorts them.
double centerPocketStart = endBound - startSpan;
double centerPocketEnd = startBound + endSpan;
ArrangeCenterGroups(centerGroups, itemSpacing, centerPocketStart, centerPocketEnd, bounds, isHorizontal, rtlHorizontal, isScrollable);
}
else
{
// Default LTR flow starts at the leading edge and then lets the center pocket absorb spare space.
double startCursor = startBound;
ArrangeGroups(startGroups, itemSpacing, ref startCursor, bounds, isHorizontal, advancingForward: true);
double endCursor = endBound;
ArrangeGroups(endGroups, itemSpacing, ref endCursor, bounds, isHorizontal, advancingForward: false);

double centerPocketStart = startBound + startSpan;
double centerPocketEnd = endBound - endSpan;
ArrangeCenterGroups(centerGroups, itemSpacing, centerPocketStart, centerPocketEnd, bounds, isHorizontal, rtlHorizontal, isScrollable);
}
}

private void ClipToolbar(RectF dirtyRect)
{
if (toolbar == null)
{
return;
}

RoundRectangleGeometry geometry;
var rect = new RectF(0, 0, dirtyRect.Width, dirtyRect.Height);

geometry = new RoundRectangleGeometry(toolbar.CornerRadius, rect);

RoundRectangleGeometry? state = null;
if (Clip != null && Clip is RoundRectangleGeometry)
{
state = (RoundRectangleGeometry)Clip;
}

// Comparing radius and rect keeps an equal geometry in place instead of assigning a new Clip on
// every arrange.
if (state == null || state.CornerRadius != geometry.CornerRadius || state.Rect != geometry.Rect)
{
// Replace the previous clipping geometry so the layout always matches the current toolbar bounds.
Clip = geometry;
}
}

/// <summary>
/// Splits ToolbarItems into the toolbar's leading, center and trailing lists, then adds their views
/// in that section order. Plain Children therefore follow placement rather than ToolbarItems order.
/// In grouped mode the groups are then built and the views moved into them.
/// </summary>
private void AddChildren()
{
if (toolbar == null)
return;

if (toolbar.ToolbarItems != null)
{
(toolbar.LeadingItems, toolbar.CenterItems, toolbar.TrailingItems) = ToolbarHelper.SplitItemsByPlacement(toolbar.ToolbarItems, toolbar.LeadingItems, toolbar.CenterItems, toolbar.TrailingItems);
}

if (toolbar.LeadingItems != null)
{
ToolbarHelper.AddLayoutChildren(toolbar.LeadingItems, toolbar, null, this);
}

if (toolbar.CenterItems != null)
{
ToolbarHelper.AddLayoutChildren(toolbar.CenterItems, toolbar, null, this);
}

if (toolbar.TrailingItems != null)
{
ToolbarHelper.AddLayoutChildren(toolbar.TrailingItems, toolbar, null, this);
}

if (IsGroupingEnabled)
{
AddGroupLayouts();
}
}

/// <summary>
/// Grouped mode: each section's items are split at their separators into groups, each item view
/// moves into its group, and the separators themselves give way to a wider gap between groups.
/// </summary>
private void AddGroupLayouts()
{
if (toolbar?.ToolbarItems == null)
{
return;
}
double itemSpacing = Math.Max(0, toolbar.ItemSpacing);
// SequenceIndex runs across all sections, so CalculateInterGroupSpacing treats the last group of
// one section and the first group of the next as neighbours.
int sequenceIndex = 0;
foreach (var section in OrderItemsByAlignment(toolbar.ToolbarItems).GroupBy(GetItemAlignment))
{
    var groups = BuildGroups(section.ToList()).ToList();
    for (int index = 0; index < groups.Count; index++)
    {
        var (items, separator) = groups[index];
        // A separator between two groups keeps the room it takes in the plain layout: its
        // thickness with the spacing on both sides.
        double gap = separator != null && index < groups.Count - 1 ? 2 * itemSpacing + separator.StrokeThickness : double.NaN;
        var group = new ToolbarGroupLayout(this, toolbar, items, sequenceIndex++, gap);
        groupLayouts.Add(group);
        base.Children.Add(group);
        if (!double.IsNaN(gap))
        {
            // MeasureContent already counts one ItemSpacing after each group, so only the excess
            // is recorded. Example: spacing 4 and stroke 1 give a gap of 9, which adds 5 per
            // separated pair.
            groupedSeparatorWidth += gap - itemSpacing;
        }
        foreach (var item in items)
        {
            itemGroupMapping[item] = group;
            // Each item's view is moved from its current parent into its group, at the position
            // its model order calls for.
            AddToolbarView(item, GetItemView(item));
        }
    }
    // Every separator view in the section leaves this layout, including those BuildGroups dropped;
    // separators take no room of their own in grouped mode.
    foreach (var separator in section.OfType<SeparatorToolbarItem>())
    {
        if (separator.DefaultView != null)
        {
            base.Children.Remove(separator.DefaultView);
        }
    }
}
}

/// <summary>
/// Resets everything AddChildren builds: the toolbar's placement lists, groupedSeparatorWidth,
/// Children, groupLayouts and itemGroupMapping. In grouped mode each group is also taken out of
/// Children and disposed. The placement lists are cleared only while toolbar is set.
/// </summary>
private void RemoveChildren()
{
if (toolbar != null)
{
if (toolbar.LeadingItems != null)
{
toolbar.LeadingItems.Clear();
}

if (toolbar.CenterItems != null)
{
toolbar.CenterItems.Clear();
}

if (toolbar.TrailingItems != null)
{
toolbar.TrailingItems.Clear();
}
}

if (IsGroupingEnabled)
{
foreach (ToolbarGroupLayout group in groupLayouts)
{
    if (Children.Contains(group))
    {
        Children.Remove(group);
    }

    group.Dispose();
}

groupedSeparatorWidth = 0;
}

Children.Clear();
groupLayouts.Clear();
itemGroupMapping.Clear();
}

/// <summary>
/// Detaches the views of the given items from this layout or from their groups. In grouped mode,
/// RemoveToolbarView also removes a group that is left empty or fully hidden.
/// </summary>
private void ClearLayout(IEnumerable<BaseToolbarItem> items)
{
foreach (BaseToolbarItem? item in items)
{
if (item is SfToolbarItem toolbarItem)
{
var itemView = ToolbarHelper.GetView(toolbarItem);
RemoveToolbarView(item, itemView);
if (IsGroupingEnabled)
{
itemGroupMapping.Remove(item);
}
}
else if(item is SeparatorToolbarItem separator)
{
if (separator.DefaultView != null)
{
RemoveToolbarView(item, separator.DefaultView);
}
}
}
}

/// <summary>
/// Arranges the toolbar layout leading, center, and trailing items in the layout.
/// </summary>
/// <param name="bounds">The toolbar layout size bounds</param>
private void ArrangeToolbarItems(Rect bounds)
{
if (toolbar == null)
return;

double spacing = Math.Max(0, toolbar.ItemSpacing);
bool isHorizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;
// RTL horizontal placement starts at the right edge and moves left.
double adjustedXPosition = IsRTL && isHorizontal ? bounds.Width : bounds.X;
double yPosition = bounds.Y;
// The split into leading, center and trailing applies only when such items exist and the measured
// content fits the available size; otherwise items flow in ToolbarItems order. Example: available
// width 300 with content 320 uses the sequential flow.
if (!ToolbarHelper.HasLeadingOrTrailingItems(toolbar)
|| (isHorizontal && contentSize.Width >= availableSize.Width) || (!isHorizontal && contentSize.Height >= availableSize.Height))
{
ArrangeDefaultLayoutItems(bounds, adjustedXPosition, yPosition, spacing, isHorizontal);
return;
}

double leadingItemsSize = 0;
double trailingItemsSize = 0;

if (toolbar.LeadingItems != null)
{
// Leading and trailing items are arranged first because the center items are placed in the room
// between their returned sizes.
leadingItemsSize = ArrangeLeadingItems(bounds, spacing, isHorizontal);
}

if (toolbar.TrailingItems != null)
{
trailingItemsSize = ArrangeTrailingItems(bounds, spacing, isHorizontal);
}

ArrangeCenterItems(bounds, adjustedXPosition, yPosition, spacing, isHorizontal, leadingItemsSize, trailingItemsSize);
}

/// <summary>
/// Places items one after another from the given start. Items whose views are hidden or not
/// children of this layout, such as views moved to the more items, are skipped. Each item takes the
/// full cross extent of bounds. In RTL horizontal the position moves left before each placement,
/// and a toolbar item at index 0 gets no spacing before it. With isEqualSpace, every item and
/// separator gets itemSize on the main axis.
/// </summary>
private void ArrangeToolBarLayoutItems(ObservableCollection<BaseToolbarItem> items, Rect bounds, double xPosition, double yPosition, double spacing, bool isHorizontal, bool isEqualSpace, double itemSize)
{
    foreach (var item in items)
    {
        if (item is SfToolbarItem sfToolbarItem)
        {
            var itemView = ToolbarHelper.GetView(sfToolbarItem);
            var layoutChild = Children.FirstOrDefault(c => c == itemView);

            if (layoutChild == null || itemView == null || !itemView.IsVisible)
            {
                continue;
            }

            if (isHorizontal)
            {
                double elementWidth = isEqualSpace ? itemSize : itemView.DesiredSize.Width;
                double elementHeight = itemView.DesiredSize.Height;

                if (IsRTL)
                {
                    xPosition -= elementWidth + (item == items[0] ? 0 : spacing);
                    layoutChild.Arrange(new Rect(xPosition, yPosition, elementWidth, bounds.Height));
                }
                else
                {
                    layoutChild.Arrange(new Rect(xPosition, yPosition, elementWidth, bounds.Height));
                    xPosition += elementWidth + spacing;
                }
            }
            else
            {
                double elementHeight = isEqualSpace ? itemSize : itemView.DesiredSize.Height;
                layoutChild.Arrange(new Rect(xPosition, yPosition, bounds.Width, elementHeight));
                yPosition += elementHeight + spacing;
            }
        }
        else if (item is SeparatorToolbarItem separatorToolbarItem)
        {
            var layoutChild = Children.FirstOrDefault(c => c == separatorToolbarItem.DefaultView);

            if (layoutChild == null || separatorToolbarItem.DefaultView == null || !separatorToolbarItem.DefaultView.IsVisible)
            {
                continue;
            }

            if (isHorizontal)
            {
                double elementWidth = isEqualSpace ? itemSize : separatorToolbarItem.DefaultView.DesiredSize.Width;
                double elementHeight = separatorToolbarItem.DefaultView.DesiredSize.Height;

                if (IsRTL)
                {
                    xPosition -= elementWidth + spacing;
                    layoutChild.Arrange(new Rect(xPosition, yPosition, elementWidth, bounds.Height));
                }
                else
                {
                    layoutChild.Arrange(new Rect(xPosition, yPosition, elementWidth, bounds.Height));
                    xPosition += elementWidth + spacing;
                }
            }

            else
            {
                double elementHeight = isEqualSpace ? itemSize : separatorToolbarItem.DefaultView.DesiredSize.Height;
                layoutChild.Arrange(new Rect(xPosition, yPosition, bounds.Width, elementHeight));
                yPosition += elementHeight + spacing;
            }
        }
    }
}

private void ArrangeDefaultLayoutItems(Rect bounds, double xPosition, double yPosition, double spacing, bool isHorizontal)
    {
        bool isEqualSpace = toolbar?.ItemSpacing < 0;
        double itemSize = 0;
        double paddingValue = defaultPadding;

        // Starts half of defaultPadding in from the leading edge, or from the right edge in RTL
        // horizontal, then lays out ToolbarItems in order from a copied collection.
        xPosition = IsRTL & isHorizontal ?
          bounds.Width >= 0 & isHorizontal ? xPosition - paddingValue / 2 : xPosition :
          bounds.X >= 0 & isHorizontal ? xPosition + paddingValue / 2 : xPosition;

        yPosition = bounds.Y >= 0 & !isHorizontal ? yPosition + paddingValue / 2 : yPosition;

        // Negative ItemSpacing splits the main extent equally: 10 per visible separator is taken
        // off, and the rest is divided by the count of visible toolbar items. The spacing argument
        // arrives clamped to zero here. Example: width 400, two separators and four items give
        // (400 − 20) / 4 = 95 each.
        if (isEqualSpace)
        {
            int itemCount = toolbar?.ToolbarItems?.OfType<SfToolbarItem>().Count(x => (x.View != null && x.View.IsVisible) || (x.DefaultView != null && x.DefaultView.IsVisible)) ?? 0;
            int separatorCount = toolbar?.ToolbarItems?.OfType<SeparatorToolbarItem>().Count(y => y.DefaultView != null && y.DefaultView.IsVisible) ?? 0;

            if (isHorizontal)
            {
                double totalAvailableWidth = bounds.Width - (separatorCount * 10);
                itemSize = totalAvailableWidth / itemCount;
            }
            else
            {
                double totalAvailableHeight = bounds.Height - (separatorCount * 10);
                itemSize = totalAvailableHeight / itemCount;
            }
        }

        if (toolbar?.ToolbarItems != null)
        {
            ArrangeToolBarLayoutItems(new ObservableCollection<BaseToolbarItem>(toolbar.ToolbarItems), bounds, xPosition, yPosition, spacing, isHorizontal, isEqualSpace, itemSize);
        }
    }

/// <summary>
/// Arranges the leading items of the toolbar layout.
/// </summary>
/// <param name="bounds">The toolbar layout size bounds</param>
/// <param name="spacing">Space between the items</param>
/// <param name="isHorizontal">Whether it has horizontal orientation</param>
/// <returns>The total size of the leading items</returns>
private double ArrangeLeadingItems(Rect bounds, double spacing, bool isHorizontal)
{
    if (toolbar?.LeadingItems == null || !toolbar.LeadingItems.Any())
        return 0;

    double totalSize = 0;
    double paddingValue = defaultPadding;
    double xPosition = 0;
    double currentPosition = bounds.Y;

    // In LTR the method returns the end position of the last item, which includes the half
    // padding. In RTL it walks leftwards from the right edge and returns the items' extent without
    // the padding. Example LTR: padding 16, widths 40 and 30, spacing 4 place the items at 8–48
    // and 52–82, with a result of 82.
    if (isHorizontal)
    {
        if (IsRTL)
        {
            xPosition = bounds.Width - paddingValue / 2;
            totalSize = 0;
        }
        else
        {
            xPosition = bounds.X + paddingValue / 2;
            totalSize = paddingValue / 2;
        }
    }
    else
    {
        xPosition = bounds.X;
        totalSize = paddingValue / 2;
    }

    foreach (var item in toolbar.LeadingItems)
    {
        var itemView = item is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) :
                       item is SeparatorToolbarItem separator ? separator.DefaultView : null;

        if (itemView is null || !itemView.IsVisible)
            continue;

        var matchingChild = Children.FirstOrDefault(c => c == itemView);
        if (matchingChild == null)
            continue;

        if (isHorizontal)
        {
            double itemWidth = itemView.DesiredSize.Width;

            if (IsRTL)
            {
                xPosition -= itemWidth;
                matchingChild.Arrange(new Rect(xPosition, currentPosition, itemWidth, bounds.Height));

                // Spacing is skipped after the last entry of LeadingItems.
                if (item != toolbar.LeadingItems.Last())
                {
                    xPosition -= spacing;
                }

                totalSize += itemWidth + (item != toolbar.LeadingItems.Last() ? spacing : 0);
            }
            else
            {
                matchingChild.Arrange(new Rect(xPosition, currentPosition, itemWidth, bounds.Height));
                xPosition += itemWidth;

                if (item != toolbar.LeadingItems.Last())
                {
                    xPosition += spacing;
                }

                totalSize = xPosition;
            }
        }
        else
        {
            // Vertically, totalSize doubles as the y position, starting half the padding from zero
            // rather than from bounds.Y.
            double itemHeight = itemView.DesiredSize.Height;
            matchingChild.Arrange(new Rect(xPosition, totalSize, bounds.Width, itemHeight));
            totalSize += itemHeight;
            if (item != toolbar.LeadingItems.Last())
            {
                totalSize += spacing;
            }
        }
    }

    return totalSize;
}

/// <summary>
/// Arranges the trailing items of the toolbar.
/// </summary>
/// <param name="bounds">The toolbar layout size bounds</param>
/// <param name="spacing">Space between the items</param>
/// <param name="isHorizontal">Whether it has horizontal orientation</param>
/// <returns>The total size of the trailing items</returns>
private double ArrangeTrailingItems(Rect bounds, double spacing, bool isHorizontal)
{
    if (toolbar?.TrailingItems == null || !toolbar.TrailingItems.Any())
        return 0;

    double totalSize = 0;
    double paddingValue = defaultPadding;
    double xPosition;
    double currentPosition;

    if (isHorizontal)
    {
        if (IsRTL)
        {
            xPosition = bounds.X + paddingValue / 2;
        }
        else
        {
            xPosition = bounds.Width - paddingValue / 2;
        }

        currentPosition = bounds.Y;
    }
    else
    {
        xPosition = bounds.X;
        currentPosition = bounds.Height - paddingValue / 2;
    }
    
    // Trailing items are walked from last to first, so the last one sits at the trailing edge:
    // half the padding in from the right in LTR, from the left in RTL (walking rightwards), and
    // from the bottom when vertical. The returned size excludes padding and adds no spacing after
    // index 0.
    for (int i = toolbar.TrailingItems.Count - 1; i >= 0; i--)
    {
        var item = toolbar.TrailingItems[i];
        var itemView = item is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) :
                       item is SeparatorToolbarItem separator ? separator.DefaultView : null;

        if (itemView is null || !itemView.IsVisible)
            continue;

        var matchingChild = Children.FirstOrDefault(c => c == itemView);
        if (matchingChild == null)
            continue;

        if (isHorizontal)
        {
            double itemWidth = itemView.DesiredSize.Width;

            if (IsRTL)
            {
                matchingChild.Arrange(new Rect(xPosition, currentPosition, itemWidth, bounds.Height));
                xPosition += itemWidth;

                if (i > 0)
                {
                    xPosition += spacing;
                }

                totalSize += itemWidth + (i > 0 ? spacing : 0);
            }
            else
            {
                xPosition -= itemWidth;
                matchingChild.Arrange(new Rect(xPosition, currentPosition, itemWidth, bounds.Height));

                if (i > 0)
                {
                    xPosition -= spacing;
                }

                totalSize += itemWidth + (i > 0 ? spacing : 0);
            }
        }
        else
        {
            double itemHeight = itemView.DesiredSize.Height;

            currentPosition -= itemHeight;
            matchingChild.Arrange(new Rect(xPosition, currentPosition, bounds.Width, itemHeight));
            
            if (i > 0)
            {
                currentPosition -= spacing;
            }

            totalSize += itemHeight + (i > 0 ? spacing : 0);
        }
    }

    return totalSize;
}

/// <summary>
/// Arranges the center items of the toolbar layout.
/// </summary>
/// <param name="bounds">The toolbar layout size bounds</param>
/// <param name="xPosition">The horizontal position for the items</param>
/// <param name="yPosition">The vertical position for the items</param>
/// <param name="spacing">Space between the items</param>
/// <param name="isHorizontal">Whether it has horizontal orientation</param>
/// <param name="leadingItemsSize">The total size of the leading items</param>
/// <param name="trailingItemsSize">The total size of the trailing items</param>
private void ArrangeCenterItems(Rect bounds, double xPosition, double yPosition, double spacing, bool isHorizontal, double leadingItemsSize, double trailingItemsSize)
{
if (toolbar?.CenterItems == null || !toolbar.CenterItems.Any())
return;

// The run length counts visible center items plus spacing between them, with no spacing after the
// list's last entry.
double totalCenterSize = 0;
foreach (var item in toolbar.CenterItems)
{
var itemView = item is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) :
                   item is SeparatorToolbarItem separator ? separator.DefaultView : null;

if (itemView != null && itemView.IsVisible)
{
    if (isHorizontal)
    {
        totalCenterSize += itemView.DesiredSize.Width;

        if (item != toolbar.CenterItems.Last())
        {
            totalCenterSize += spacing;
        }
    }
    else
    {
        totalCenterSize += itemView.DesiredSize.Height;
        if (item != toolbar.CenterItems.Last())
        {
            totalCenterSize += spacing;
        }
    }
}
}

// The run is centred in the room between the leading and trailing sizes, with trailing on the left
// in RTL. It is then clamped so it starts after that side's section, and the second clamp, applied
// last, keeps its end before the other section. Example: width 400, leading 82, trailing 60 and
// run 100 give room 258 and a start of 82 + 79 = 161, which lies within 82 and 240.
if (isHorizontal)
{
var centerRegionWidth = bounds.Width - leadingItemsSize - trailingItemsSize;
double newX;

if (IsRTL)
{
    newX = trailingItemsSize + (centerRegionWidth - totalCenterSize) / 2;
}
else
{
    newX = leadingItemsSize + (centerRegionWidth - totalCenterSize) / 2;
}

if (IsRTL)
{
    newX = Math.Max(newX, trailingItemsSize);
    newX = Math.Min(newX, bounds.Width - leadingItemsSize - totalCenterSize);
}
else
{
    newX = Math.Max(newX, leadingItemsSize);
    newX = Math.Min(newX, bounds.Width - trailingItemsSize - totalCenterSize);
}

xPosition = newX;
}
else
{
var centerRegionHeight = bounds.Height - leadingItemsSize - trailingItemsSize;
var newY = leadingItemsSize + (centerRegionHeight - totalCenterSize) / 2;
newY = Math.Max(newY, leadingItemsSize);
newY = Math.Min(newY, bounds.Height - trailingItemsSize - totalCenterSize);
yPosition = newY;
}

    // In RTL the run is walked from its right end leftwards, so the first center item is
    // rightmost.
    if (isHorizontal && IsRTL)
    {
        double currentX = xPosition + totalCenterSize;
        foreach (var item in toolbar.CenterItems)
        {
            View? itemView = item is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) :
                          item is SeparatorToolbarItem separator ? separator.DefaultView : null;

            if (itemView == null || !itemView.IsVisible)
                continue;
                
            var layoutChild = Children.FirstOrDefault(c => c == itemView);
            if (layoutChild == null)
                continue;
                
            double itemWidth = itemView.DesiredSize.Width;
            currentX -= itemWidth;
            
            layoutChild.Arrange(new Rect(currentX, bounds.Y, itemWidth, bounds.Height));
            
            if (item != toolbar.CenterItems.Last())
            {
                currentX -= spacing;
            }
        }
    }
    else
    {
foreach (var item in toolbar.CenterItems)
{
var itemView = item is SfToolbarItem sfItem ? ToolbarHelper.GetView(sfItem) : item is SeparatorToolbarItem separator ? separator.DefaultView : null;

if (itemView == null || !itemView.IsVisible)
    continue;

var matchingChild = Children.FirstOrDefault(c => c == itemView);
if (matchingChild == null)
    continue;

if (isHorizontal)
{
    double itemWidth = itemView.DesiredSize.Width;
    matchingChild.Arrange(new Rect(xPosition, bounds.Y, itemWidth, bounds.Height));
    xPosition += itemWidth;

    if (item != toolbar.CenterItems.Last())
    {
        xPosition += spacing;
    }
}

else
{
    double itemHeight = itemView.DesiredSize.Height;

    matchingChild.Arrange(new Rect(bounds.X, yPosition, bounds.Width, itemHeight));
    yPosition += itemHeight;
    if (item != toolbar.CenterItems.Last())
    {
        yPosition += spacing;
    }
}
}
}
}

/// <summary>
/// To perform when the toolbar item is clicked.
/// </summary>
/// <param name="toolbarItem">Clicked toolbar item.</param>
private void OnToolbarItemClicked(SfToolbarItem? toolbarItem)
{
View? toolbarItemView = ToolbarHelper.GetView(toolbarItem);

if (toolbarItem != null && toolbarItemView != null && toolbarItemView.IsEnabled && toolbar != null)
{
// Tapped is raised with the previously selected item before the selection is updated, so handlers
// see the old value.
toolbar.InvokeTappedEvent(toolbarItem, toolbar.PreviousSelectedItem);
ToolbarHelper.UpdateToolbarSelection(toolbar, toolbarItem);
// If toolbar.PreviousSelectedItem, read after the selection update, is listed among the more
// items, its entry there is refreshed.
if (toolbar.ToolbarView?.MoreItems != null && toolbar.PreviousSelectedItem != null)
{
if (toolbar.ToolbarView.MoreItems.Contains(toolbar.PreviousSelectedItem))
{
toolbar.ToolbarView?.UpdateMoreItemView(null, toolbar.PreviousSelectedItem);
}
}

toolbarTooltip.UpdatePopup(null, false);
// An item with an overlay toolbar switches the toolbar into that overlay. Every overlay and back
// icon is hidden first, then this item's are shown. When the toolbar is an SfToolbar, the item's
// back icon becomes the toolbar's and the main content is hidden.
if (toolbarItem.OverlayToolbar != null)
{
if (toolbar.ToolbarItems != null)
{
foreach (var toolbarLayoutItem in toolbar.ToolbarItems.OfType<SfToolbarItem>())
{
if (toolbarLayoutItem.OverlayToolbar != null)
{
toolbarLayoutItem.OverlayToolbar.IsVisible = false;
if (toolbarLayoutItem.OverlayToolbar.BackIcon != null)
{
toolbarLayoutItem.OverlayToolbar.BackIcon.IsVisible = false;
}
}
}
}

toolbarItem.OverlayToolbar.IsVisible = true;
if (toolbarItem.OverlayToolbar.BackIcon != null)
{
toolbarItem.OverlayToolbar.BackIcon.IsVisible = true;
}

if (toolbar is SfToolbar sfToolbar && toolbarItem.OverlayToolbar.BackIcon != null)
{
sfToolbar.BackIcon = toolbarItem.OverlayToolbar.BackIcon;
}

if (toolbar is SfToolbar sfMainToolbar)
{
sfMainToolbar.SetMainContentVisible(false);
}
}
}
}

/// <summary>
/// Lazily yields item views: the direct children in plain mode, or each group's children in group
/// order when grouped. Callers see group contents, not the group views.
/// </summary>
private IEnumerable<View> GetToolbarItemViews()
{
if (!IsGroupingEnabled)
{
foreach (var child in this.Children)
{
if (child is View view)
{
yield return view;
}
}
}
else
{
foreach (var group in groupLayouts)
{
foreach (var view in group.GetGroupChildren())
{
yield return view;
}
}
}
}

/// <summary>
/// Grouped mode looks inside the groups, since item views are not direct children there.
/// </summary>
private bool ContainsToolbarView(View view)
{
if (!IsGroupingEnabled)
{
return this.Children.Contains(view);
}

return groupLayouts.Any(group => group.ContainsChild(view));
}

/// <summary>
/// In grouped mode the item's group comes from itemGroupMapping, and an item without an entry is
/// left untouched. A group left with no children, or none visible, is taken out of Children and
/// groupLayouts and disposed. That leaves a hole in SequenceIndex, which CalculateInterGroupSpacing
/// bridges with default spacing.
/// </summary>
private void RemoveToolbarView(BaseToolbarItem item, View? view)
{
if (view == null)
{
return;
}

if (!IsGroupingEnabled)
{
if (this.Children.Contains(view))
{
this.Remove(view);
}

return;
}

if (itemGroupMapping.TryGetValue(item, out ToolbarGroupLayout? group))
{
    group.RemoveChild(view);
    itemGroupMapping.Remove(item);

    if (group.ChildrenCount == 0 || !group.HasVisibleChildren)
    {
        if (base.Children.Contains(group))
        {
            base.Children.Remove(group);
        }

        groupLayouts.Remove(group);
        group.Dispose();
    }
}
}

/// <summary>
/// Plain mode detaches the view from any other layout and appends it. Grouped mode finds the group
/// through the mapping or, failing that, the group whose OrderedItems lists the item, and restores
/// the mapping; if no group lists the item, the view is not added. The view is then moved from its
/// old parent and inserted at its model-order position.
/// </summary>
private void AddToolbarView(BaseToolbarItem item, View? view)
{
if (view == null)
{
return;
}

if (!IsGroupingEnabled)
{
if (!this.Children.Contains(view))
{
if (view.Parent is ILayout parent)
{
parent.Remove(view);
}

this.Add(view);
}

return;
}

if (!itemGroupMapping.TryGetValue(item, out ToolbarGroupLayout? group))
{
group = groupLayouts.FirstOrDefault(layout => layout.OrderedItems.Contains(item));
if (group == null)
{
return;
}

itemGroupMapping[item] = group;
}

if (group.ContainsChild(view))
{
return;
}

if (view.Parent is ILayout layout)
{
layout.Remove(view);
}
else if (view.Parent is ToolbarGroupLayout oldGroup)
{
oldGroup.RemoveChild(view);
}

int insertIndex = GetGroupInsertIndex(group, item);
group.InsertChildAt(insertIndex, view);
}
}
}
