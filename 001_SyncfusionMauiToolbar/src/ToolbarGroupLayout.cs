using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using LongPressEventArgs = Syncfusion.Maui.Core.Internals.LongPressEventArgs;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>
    /// One group of the grouped (liquid glass) toolbar layout: the run of items between two
    /// separators within one section, laid out in a row (or column) on a rounded backdrop. It
    /// hands its touches to the toolbar layout, which finds the item among its children.
    /// </summary>
    internal class ToolbarGroupLayout : SfView, ITouchListener, ILongPressGestureListener
    {
        private const double GroupPadding = 4;
        private SfToolbarLayout? owner;
        private IToolbarView? toolbar;

        internal ToolbarGroupLayout(SfToolbarLayout owner, IToolbarView toolbar, IList<BaseToolbarItem> orderedItems, int sequenceIndex, double nextGroupGap)
        {
            this.owner = owner;
            this.toolbar = toolbar;
            OrderedItems = orderedItems;
            SequenceIndex = sequenceIndex;
            NextGroupGap = nextGroupGap;
            DrawingOrder = DrawingOrder.BelowContent;
            RefreshAlignment();
            this.AddTouchListener(this);
            this.AddGestureListener(this);
        }

        /// <summary>The group's items in model order.</summary>
        internal IList<BaseToolbarItem> OrderedItems { get; }

        /// <summary>The group's place among all groups, from the start.</summary>
        internal int SequenceIndex { get; }

        /// <summary>The gap to the next group where a separator ends this group; NaN otherwise.</summary>
        internal double NextGroupGap { get; }

        internal ToolbarItemAlignment GroupAlignment { get; private set; } = ToolbarItemAlignment.Center;

        internal bool HasVisibleChildren => Children.OfType<View>().Any(view => view.IsVisible);

        internal int ChildrenCount => Children.Count;

        /// <summary>A group takes the section of its first item.</summary>
        internal void RefreshAlignment() => GroupAlignment = OrderedItems.FirstOrDefault()?.Alignment ?? ToolbarItemAlignment.Center;

        internal int GetOrderIndex(BaseToolbarItem item) => OrderedItems.IndexOf(item);

        internal bool ContainsChild(View view) => Children.Contains(view);

        internal int IndexOfChild(View view) => Children.IndexOf(view);

        internal void InsertChildAt(int index, View view) => Children.Insert(Math.Clamp(index, 0, Children.Count), view);

        internal void RemoveChild(View view) => Children.Remove(view);

        internal IEnumerable<View> GetGroupChildren() => Children.OfType<View>();

        internal void Dispose()
        {
            this.RemoveTouchListener(this);
            this.RemoveGestureListener(this);
            Children.Clear();
            owner = null;
            toolbar = null;
        }

        void ITouchListener.OnTouch(PointerEventArgs e) => owner?.HandleTouch(e, this);

        void ILongPressGestureListener.OnLongPress(LongPressEventArgs e) => owner?.HandleLongPress(e, this);

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            bool horizontal = toolbar?.Orientation != ToolbarOrientation.Vertical;
            double spacing = Math.Max(0, toolbar?.ItemSpacing ?? 0);
            double along = GroupPadding * 2, across = 0;
            int count = 0;
            foreach (var view in GetGroupChildren().Where(v => v.IsVisible))
            {
                var size = view.Measure(horizontal ? double.PositiveInfinity : widthConstraint, horizontal ? heightConstraint : double.PositiveInfinity);
                along += (horizontal ? size.Width : size.Height) + (count++ > 0 ? spacing : 0);
                across = Math.Max(across, horizontal ? size.Height : size.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeContent(Rect bounds)
        {
            bool horizontal = toolbar?.Orientation != ToolbarOrientation.Vertical;
            bool rtl = horizontal && owner?.IsRTL == true;
            double spacing = Math.Max(0, toolbar?.ItemSpacing ?? 0);
            double cursor = horizontal ? (rtl ? bounds.Right - GroupPadding : bounds.X + GroupPadding) : bounds.Y + GroupPadding;
            foreach (var view in GetGroupChildren().Where(v => v.IsVisible))
            {
                var size = view.DesiredSize;
                if (!horizontal)
                {
                    view.Arrange(new Rect(bounds.X, cursor, bounds.Width, size.Height));
                    cursor += size.Height + spacing;
                }
                else if (rtl)
                {
                    cursor -= size.Width;
                    view.Arrange(new Rect(cursor, bounds.Y, size.Width, bounds.Height));
                    cursor -= spacing;
                }
                else
                {
                    view.Arrange(new Rect(cursor, bounds.Y, size.Width, bounds.Height));
                    cursor += size.Width + spacing;
                }
            }
            return bounds.Size;
        }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.FillColor = Color.FromRgba(1, 1, 1, 0.35);
            canvas.FillRoundedRectangle(dirtyRect, Math.Min(dirtyRect.Width, dirtyRect.Height) / 2);
        }
    }

    /// <summary>
    /// Lays item views out in rows, wrapping to a new row when the next item does not fit
    /// (columns in a vertical toolbar). It serves the MultiRow overflow mode and the extended row.
    /// </summary>
    internal class MultiRowLayout : SfView, ITouchListener
    {
        private const double RowSpacing = 4;
        private readonly IToolbarView toolbar;
        private SfToolbarItem? hoverItem;
        private bool isPressed;

        internal MultiRowLayout(IToolbarView toolbar)
        {
            this.toolbar = toolbar;
            IsRTL = toolbar.IsRTL;
            this.AddTouchListener(this);
        }

        internal bool IsRTL { get; set; }

        public void OnTouch(PointerEventArgs e)
        {
            var item = ToolbarHelper.GetSelectedToolbarItem(e.TouchPoint, toolbar, this, true);
            if (ToolbarHelper.GetView(item) is { IsEnabled: false })
                return;
            if (item != hoverItem)
            {
                toolbar.InvokeTouchEvent(item ?? hoverItem, item != null ? ToolbarItemPointerActions.Entered : ToolbarItemPointerActions.Exited);
                hoverItem = item;
            }
            else if (item != null)
            {
                toolbar.InvokeTouchEvent(item, (ToolbarItemPointerActions)e.Action);
            }
            if (e.PointerDeviceType == PointerDeviceType.Mouse && e.Action == PointerActions.Moved)
                ToolbarHelper.UpdateItemHover(item, this);
            if (e.Action == PointerActions.Pressed)
            {
                isPressed = true;
            }
            else if (e.Action == PointerActions.Released && isPressed && item != null)
            {
                isPressed = false;
                toolbar.InvokeTappedEvent(item, toolbar.PreviousSelectedItem);
                ToolbarHelper.UpdateToolbarSelection(toolbar, item);
            }
            else if (e.Action is PointerActions.Released or PointerActions.Cancelled or PointerActions.Exited)
            {
                isPressed = false;
            }
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
            => Place(new Rect(0, 0, widthConstraint, heightConstraint), arrange: false);

        protected override Size ArrangeContent(Rect bounds)
        {
            Place(bounds, arrange: true);
            return bounds.Size;
        }

        // Walks the visible children along the main axis, starting a new row (or column) when the
        // next child would pass the end; returns the size the rows take.
        private Size Place(Rect bounds, bool arrange)
        {
            bool horizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;
            double spacing = Math.Max(0, toolbar.ItemSpacing);
            double limit = horizontal ? bounds.Width : bounds.Height;
            double along = 0, rowStart = 0, rowDepth = 0, extent = 0;
            foreach (var view in Children.OfType<View>().Where(v => v.IsVisible))
            {
                var size = arrange ? view.DesiredSize : view.Measure(double.PositiveInfinity, double.PositiveInfinity);
                double length = horizontal ? size.Width : size.Height;
                double depth = horizontal ? size.Height : size.Width;
                if (along > 0 && along + length > limit)
                {
                    rowStart += rowDepth + RowSpacing;
                    along = 0;
                    rowDepth = 0;
                }
                if (arrange)
                {
                    double x = horizontal ? (IsRTL ? bounds.Right - along - length : bounds.X + along) : bounds.X + rowStart;
                    double y = horizontal ? bounds.Y + rowStart : bounds.Y + along;
                    view.Arrange(horizontal ? new Rect(x, y, length, depth) : new Rect(x, y, depth, length));
                }
                along += length + spacing;
                rowDepth = Math.Max(rowDepth, depth);
                extent = Math.Max(extent, along - spacing);
            }
            double total = rowStart + rowDepth;
            return horizontal ? new Size(double.IsFinite(limit) ? limit : extent, total) : new Size(total, double.IsFinite(limit) ? limit : extent);
        }
    }
}
