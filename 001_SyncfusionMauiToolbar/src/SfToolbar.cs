using System.Collections.Specialized;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Graphics.Internals;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>
    /// A toolbar: its items in a leading, a center and a trailing section, with selection, item
    /// events and overlay toolbars (from <see cref="ToolBarBase"/>). Items that do not fit scroll,
    /// scroll with navigation buttons, wrap into rows, go to an extended row, or are clipped, as
    /// <see cref="OverflowMode"/> says. With <see cref="EnableLiquidGlassEffect"/> the items are
    /// grouped between separators.
    /// </summary>
    public class SfToolbar : ToolBarBase, IToolbar
    {
        private const double DefaultToolbarSize = 56, ButtonSize = 40;
        private static readonly Color IconColor = Color.FromArgb("#49454F");
        private static readonly Color DisabledIconColor = Color.FromRgba(0.11, 0.11, 0.12, 0.38);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ToolbarOrientation), typeof(SfToolbar), ToolbarOrientation.Horizontal, propertyChanged: OnLayoutModeChanged);

        public static readonly BindableProperty OverflowModeProperty =
            BindableProperty.Create(nameof(OverflowMode), typeof(ToolbarItemOverflowMode), typeof(SfToolbar), ToolbarItemOverflowMode.Scroll, propertyChanged: OnLayoutModeChanged);

        public static readonly BindableProperty EnableLiquidGlassEffectProperty =
            BindableProperty.Create(nameof(EnableLiquidGlassEffect), typeof(bool), typeof(SfToolbar), false, propertyChanged: OnEnableLiquidGlassEffectChanged);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfToolbar), 0.0, propertyChanged: (b, o, n) => ((SfToolbar)b).InvalidateMeasure());

        private ToolbarIconButton? backwardButton, forwardButton, extendedButton;
        private bool isExtendedRowOpen;
        private INotifyCollectionChanged? observedItems;

        public SfToolbar()
        {
            ToolbarPropertyChanged += OnToolbarPropertyChanged;
            ObserveItems(Items as INotifyCollectionChanged);
        }

        public ToolbarOrientation Orientation { get => (ToolbarOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public ToolbarItemOverflowMode OverflowMode { get => (ToolbarItemOverflowMode)GetValue(OverflowModeProperty); set => SetValue(OverflowModeProperty, value); }

        public bool EnableLiquidGlassEffect { get => (bool)GetValue(EnableLiquidGlassEffectProperty); set => SetValue(EnableLiquidGlassEffectProperty, value); }

        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        /// <summary>The rows of the MultiRow mode, or the extended row of the Extended mode.</summary>
        internal MultiRowLayout? MultiRowLayout { get; private set; }

        /// <summary>The items that did not fit in the Extended mode.</summary>
        internal List<BaseToolbarItem>? MoreItems { get; private set; }

        List<BaseToolbarItem>? IToolbar.MoreItems => MoreItems;

        bool? IToolbar.IsExtendedIconVisible => OverflowMode == ToolbarItemOverflowMode.Extended && ToolbarLayout != null ? MoreItems?.Count > 0 : null;

        private bool IsHorizontal => Orientation == ToolbarOrientation.Horizontal;

        void IToolbar.InitializeToolbarLayout()
        {
            // The base builds the items layout as a child and applies the selection; the overflow
            // mode then decides what holds it.
            InitializeToolbarLayout();
            var layout = ToolbarLayout!;
            switch (OverflowMode)
            {
                case ToolbarItemOverflowMode.Scroll:
                case ToolbarItemOverflowMode.NavigationButtons:
                    Children.Remove(layout);
                    ScrollView = new SfInteractiveScrollView { Orientation = IsHorizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical, Content = layout };
                    ScrollView.ScrollChanged += OnScrollViewScrollChanged;
                    Children.Add(ScrollView);
                    if (OverflowMode == ToolbarItemOverflowMode.NavigationButtons)
                    {
                        backwardButton = CreateButton("BackwardButton", SfIcon.Back, (s, e) => ScrollBy(-1));
                        forwardButton = CreateButton("ForwardButton", SfIcon.Forward, (s, e) => ScrollBy(1));
                    }
                    break;
                case ToolbarItemOverflowMode.MultiRow:
                    Children.Remove(layout);
                    layout.UpdateLayout(true);
                    MultiRowLayout = new MultiRowLayout(this);
                    ToolbarHelper.AddLayoutChildren(Items, this, MultiRowLayout);
                    Children.Add(MultiRowLayout);
                    break;
                case ToolbarItemOverflowMode.Extended:
                    MultiRowLayout = new MultiRowLayout(this) { IsVisible = false };
                    Children.Add(MultiRowLayout);
                    extendedButton = CreateButton("ExtendedButton", SfIcon.More, (s, e) => ToggleExtendedRow());
                    break;
            }
            AddOverlayToolbars();
        }

        void IToolbar.ShowOverlayToolbar(ToolbarTappedEventArgs tappedEventArgs)
        {
            if (tappedEventArgs.NewToolbarItem?.OverlayToolbar is { } overlay)
                ShowOverlayToolbarView(overlay);
        }

        void IToolbar.UpdateMoreItemView(SfToolbarItem? selectedItem, SfToolbarItem? previousItem)
        {
            (previousItem?.DefaultView as DefaultToolbarItemView)?.ClearSelection();
            (selectedItem?.DefaultView as DefaultToolbarItemView)?.UpdateSelection();
        }

        /// <summary>Shows an item's overlay toolbar, with its back icon, in place of the items.</summary>
        internal void ShowOverlayToolbarView(SfOverlayToolbar overlayToolbar)
        {
            if (!Children.Contains(overlayToolbar))
                Add(overlayToolbar);
            overlayToolbar.IsVisible = true;
            if (overlayToolbar.BackIcon != null)
            {
                overlayToolbar.BackIcon.IsVisible = true;
                BackIcon = overlayToolbar.BackIcon;
            }
            SetMainContentVisible(false);
            InvalidateMeasure();
        }

        /// <summary>Shows or hides the toolbar's own content (items, rows and buttons) while an overlay toolbar shows.</summary>
        internal void SetMainContentVisible(bool isVisible)
        {
            foreach (var view in new View?[] { ScrollView, ToolbarLayout, backwardButton, forwardButton, extendedButton })
            {
                if (view != null && Children.Contains(view))
                    view.IsVisible = isVisible;
            }
            if (MultiRowLayout != null)
                MultiRowLayout.IsVisible = isVisible && (OverflowMode == ToolbarItemOverflowMode.MultiRow || isExtendedRowOpen);
            InvalidateMeasure();
        }

        /// <summary>Enables each navigation button while there is more to scroll to on its side.</summary>
        internal void UpdateNavigationButtonsOnScroll(double scrollX, double scrollY)
        {
            if (backwardButton == null || forwardButton == null || ScrollView?.Content == null)
                return;
            double offset = IsHorizontal ? scrollX : scrollY;
            double extent = IsHorizontal ? ScrollView.Content.DesiredSize.Width - ScrollView.Width : ScrollView.Content.DesiredSize.Height - ScrollView.Height;
            backwardButton.IsEnabled = offset > 0;
            forwardButton.IsEnabled = offset < extent - 0.5;
            ToolbarHelper.UpdateBackwardButtonIconColor(backwardButton, IconColor, DisabledIconColor);
            ToolbarHelper.UpdateForwardButtonIconColor(forwardButton, IconColor, DisabledIconColor);
        }

        /// <summary>Lays the items out again after an item's size changed.</summary>
        internal void UpdateOnSizeChanged()
        {
            ToolbarLayout?.InvalidateLayoutMeasure();
            InvalidateMeasure();
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            bool horizontal = IsHorizontal;
            double main = horizontal ? widthConstraint : heightConstraint;
            double request = horizontal ? HeightRequest : WidthRequest;
            double crossConstraint = horizontal ? heightConstraint : widthConstraint;
            double cross = Math.Min(request >= 0 ? request : DefaultToolbarSize, crossConstraint);
            if (!double.IsFinite(main))
                main = MeasureItemsLength(cross);
            var size = Oriented(main, cross);
            if (BackIcon != null && BackIcon.IsVisible)
            {
                double width = size.Width, height = size.Height;
                UpdateBackIconSize(horizontal, ref width, ref height);
                BackIcon.Measure(horizontal ? DefaultToolbarSize : size.Width, horizontal ? size.Height : DefaultToolbarSize);
                foreach (var overlay in Children.OfType<SfOverlayToolbar>().Where(o => o.IsVisible))
                    overlay.Measure(width, height);
                return size;
            }
            ToolbarLayout?.UpdateAvailableSize(size);
            switch (OverflowMode)
            {
                case ToolbarItemOverflowMode.Scroll:
                case ToolbarItemOverflowMode.NavigationButtons:
                    double length = MeasureItemsLength(cross);
                    bool showButtons = OverflowMode == ToolbarItemOverflowMode.NavigationButtons && length > main;
                    SetButtonVisible(backwardButton, showButtons);
                    SetButtonVisible(forwardButton, showButtons);
                    double viewport = showButtons ? main - 2 * ButtonSize : main;
                    ScrollView?.Measure(horizontal ? viewport : cross, horizontal ? cross : viewport);
                    backwardButton?.Measure(ButtonSize, ButtonSize);
                    forwardButton?.Measure(ButtonSize, ButtonSize);
                    return size;
                case ToolbarItemOverflowMode.MultiRow:
                    var rows = MultiRowLayout?.Measure(horizontal ? main : double.PositiveInfinity, horizontal ? double.PositiveInfinity : main) ?? Size.Zero;
                    return Oriented(main, Math.Max(cross, horizontal ? rows.Height : rows.Width));
                case ToolbarItemOverflowMode.Extended:
                    return MeasureExtended(main, cross);
                default:
                    ToolbarLayout?.Measure(size.Width, size.Height);
                    return size;
            }
        }

        protected override Size ArrangeContent(Rect bounds)
        {
            bool horizontal = IsHorizontal;
            if (BackIcon != null && BackIcon.IsVisible)
            {
                ArrangeBackIconAndContent(bounds, horizontal);
                return bounds.Size;
            }
            double main = horizontal ? bounds.Width : bounds.Height;
            switch (OverflowMode)
            {
                case ToolbarItemOverflowMode.Scroll:
                case ToolbarItemOverflowMode.NavigationButtons:
                    bool showButtons = backwardButton?.IsVisible == true;
                    double inset = showButtons ? ButtonSize : 0;
                    ScrollView?.Arrange(Along(bounds, inset, main - 2 * inset));
                    backwardButton?.Arrange(Along(bounds, 0, ButtonSize));
                    forwardButton?.Arrange(Along(bounds, main - ButtonSize, ButtonSize));
                    UpdateNavigationButtonsOnScroll(ScrollView?.ScrollX ?? 0, ScrollView?.ScrollY ?? 0);
                    break;
                case ToolbarItemOverflowMode.MultiRow:
                    MultiRowLayout?.Arrange(bounds);
                    break;
                case ToolbarItemOverflowMode.Extended:
                    double rowDepth = ToolbarLayout?.DesiredSize is { } rowSize ? (horizontal ? rowSize.Height : rowSize.Width) : DefaultToolbarSize;
                    var row = horizontal ? new Rect(bounds.X, bounds.Y, bounds.Width, rowDepth) : new Rect(bounds.X, bounds.Y, rowDepth, bounds.Height);
                    double iconSpace = extendedButton?.IsVisible == true ? ToolbarHelper.GetIconWidth() : 0;
                    ToolbarLayout?.Arrange(Along(row, 0, main - iconSpace));
                    extendedButton?.Arrange(Along(row, main - iconSpace, iconSpace));
                    if (MultiRowLayout != null && MultiRowLayout.IsVisible)
                        MultiRowLayout.Arrange(horizontal ? new Rect(bounds.X, row.Bottom, bounds.Width, bounds.Height - rowDepth) : new Rect(row.Right, bounds.Y, bounds.Width - rowDepth, bounds.Height));
                    break;
                default:
                    ToolbarLayout?.Arrange(bounds);
                    break;
            }
            return bounds.Size;
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == FlowDirectionProperty.PropertyName)
            {
                ToolbarLayout?.UpdateRTL();
                if (MultiRowLayout != null)
                    MultiRowLayout.IsRTL = ((IToolbarView)this).IsRTL;
                InvalidateMeasure();
            }
        }

        private static void OnLayoutModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toolbar = (SfToolbar)bindable;
            if (toolbar.ToolbarLayout == null)
                return;
            // The holders of the items depend on the orientation and the overflow mode: they are built again.
            toolbar.ToolbarLayout.DisposeToolbarLayout();
            if (toolbar.ScrollView != null)
                toolbar.ScrollView.ScrollChanged -= toolbar.OnScrollViewScrollChanged;
            toolbar.Children.Clear();
            toolbar.ToolbarLayout = null;
            toolbar.ScrollView = null;
            toolbar.MultiRowLayout = null;
            toolbar.MoreItems = null;
            toolbar.backwardButton = toolbar.forwardButton = toolbar.extendedButton = null;
            toolbar.BackIcon = null;
            toolbar.isExtendedRowOpen = false;
            ((IToolbar)toolbar).InitializeToolbarLayout();
            toolbar.InvalidateMeasure();
        }

        private static void OnEnableLiquidGlassEffectChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toolbar = (SfToolbar)bindable;
            if (toolbar.OverflowMode != ToolbarItemOverflowMode.MultiRow)
                toolbar.ToolbarLayout?.UpdateLayout();
            toolbar.InvalidateMeasure();
        }

        private void OnToolbarPropertyChanged(object? sender, ToolbarPropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Items):
                    if (observedItems != null)
                        observedItems.CollectionChanged -= OnItemsCollectionChanged;
                    ObserveItems(Items as INotifyCollectionChanged);
                    if (ToolbarLayout != null)
                    {
                        SetToolbarItemParent();
                        ReloadItems();
                    }
                    break;
                case nameof(ItemSpacing):
                    ToolbarLayout?.OnItemSpacingChanged();
                    ToolbarLayout?.InvalidateLayoutMeasure();
                    MultiRowLayout?.InvalidateMeasure();
                    break;
            }
            InvalidateMeasure();
        }

        private void ObserveItems(INotifyCollectionChanged? items)
        {
            observedItems = items;
            if (observedItems != null)
                observedItems.CollectionChanged += OnItemsCollectionChanged;
        }

        private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Before the layout is built there is nothing to update: it reads the items when built.
            if (ToolbarLayout == null)
                return;
            SetToolbarItemParent();
            var added = e.NewItems?.OfType<BaseToolbarItem>().ToList() ?? [];
            var removed = e.OldItems?.OfType<BaseToolbarItem>().ToList() ?? [];
            if (OverflowMode == ToolbarItemOverflowMode.MultiRow || e.Action is not (NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove))
            {
                ReloadItems();
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                (LeadingItems, CenterItems, TrailingItems) = ToolbarHelper.SplitItemsByPlacement(added, LeadingItems, CenterItems, TrailingItems);
                ToolbarLayout.UpdateCollectionChange(e.Action, e.NewItems, null, HasAlignment(added, ToolbarItemAlignment.Start), HasAlignment(added, ToolbarItemAlignment.Center), HasAlignment(added, ToolbarItemAlignment.End));
                AddOverlayToolbars();
            }
            else
            {
                foreach (var item in removed)
                {
                    LeadingItems?.Remove(item);
                    CenterItems?.Remove(item);
                    TrailingItems?.Remove(item);
                    MoreItems?.Remove(item);
                    if (item is SfToolbarItem { OverlayToolbar: { } overlay })
                        Children.Remove(overlay);
                }
                ToolbarLayout.UpdateCollectionChange(e.Action, null, e.OldItems, HasAlignment(removed, ToolbarItemAlignment.Start), HasAlignment(removed, ToolbarItemAlignment.Center), HasAlignment(removed, ToolbarItemAlignment.End));
            }
            InvalidateMeasure();
        }

        private static bool HasAlignment(IEnumerable<BaseToolbarItem> items, ToolbarItemAlignment alignment) => items.Any(item => item.Alignment == alignment);

        // Puts every item view in place again, in the rows of the MultiRow mode or in the items layout.
        private void ReloadItems()
        {
            if (ToolbarLayout == null)
                return;
            if (OverflowMode == ToolbarItemOverflowMode.MultiRow && MultiRowLayout != null)
            {
                MultiRowLayout.Clear();
                ToolbarLayout.UpdateLayout(true);
                ToolbarHelper.AddLayoutChildren(Items, this, MultiRowLayout);
            }
            else
            {
                MultiRowLayout?.Clear();
                MoreItems = null;
                ToolbarLayout.UpdateLayout();
            }
            AddOverlayToolbars();
        }

        // The overlay toolbars of the items are children from the start, hidden until their item is tapped.
        private void AddOverlayToolbars()
        {
            foreach (var item in Items.OfType<SfToolbarItem>())
            {
                if (item.OverlayToolbar is { } overlay && !Children.Contains(overlay))
                {
                    overlay.IsVisible = false;
                    Add(overlay);
                }
            }
        }

        private double MeasureItemsLength(double cross)
        {
            if (ToolbarLayout == null)
                return 0;
            var size = ToolbarLayout.Measure(IsHorizontal ? double.PositiveInfinity : cross, IsHorizontal ? cross : double.PositiveInfinity);
            return IsHorizontal ? size.Width : size.Height;
        }

        // The Extended mode: the items that fit stay in the row, the rest move to the extended row
        // that the extend icon opens below it.
        private Size MeasureExtended(double main, double cross)
        {
            if (ToolbarLayout == null || MultiRowLayout == null)
                return Oriented(main, cross);
            ToolbarLayout.AddRemoveChildren(main, ToolbarHelper.GetIconWidth(), out var moreItems);
            MoreItems = moreItems;
            var notShown = moreItems.Where(item => ToolbarHelper.GetView(item as SfToolbarItem) is not { } view || !MultiRowLayout.Children.Contains(view)).ToList();
            ToolbarHelper.AddLayoutChildren(notShown.Where(item => item is SfToolbarItem), this, MultiRowLayout);
            bool hasMore = moreItems.Count > 0;
            SetButtonVisible(extendedButton, hasMore);
            isExtendedRowOpen &= hasMore;
            MultiRowLayout.IsVisible = isExtendedRowOpen;
            var row = ToolbarLayout.Measure(IsHorizontal ? main - (hasMore ? ToolbarHelper.GetIconWidth() : 0) : cross, IsHorizontal ? cross : main);
            extendedButton?.Measure(ButtonSize, ButtonSize);
            double depth = Math.Max(cross, IsHorizontal ? row.Height : row.Width);
            if (isExtendedRowOpen)
            {
                var rows = MultiRowLayout.Measure(IsHorizontal ? main : double.PositiveInfinity, IsHorizontal ? double.PositiveInfinity : main);
                depth += IsHorizontal ? rows.Height : rows.Width;
            }
            return Oriented(main, depth);
        }

        private void ToggleExtendedRow()
        {
            isExtendedRowOpen = !isExtendedRowOpen;
            InvalidateMeasure();
        }

        private void ScrollBy(int direction)
        {
            if (ScrollView == null)
                return;
            double step = (IsHorizontal ? ScrollView.Width : ScrollView.Height) / 2 * direction;
            ScrollView.ScrollToAsync(IsHorizontal ? ScrollView.ScrollX + step : 0, IsHorizontal ? 0 : ScrollView.ScrollY + step, true);
        }

        private ToolbarIconButton CreateButton(string name, SfIcon icon, EventHandler clicked)
        {
            var iconView = new SfIconView(icon, new TextStyle { TextColor = IconColor, FontSize = 24 }, string.Empty, IconColor, IconColor);
            var button = new ToolbarIconButton(iconView, name, this, isRTL: true, enablePointerEvents: true, true)
            {
                WidthRequest = ButtonSize,
                HeightRequest = ButtonSize,
                IsVisible = false,
            };
            button.Clicked += clicked;
            Children.Add(button);
            return button;
        }

        private static void SetButtonVisible(View? button, bool isVisible)
        {
            if (button != null)
                button.IsVisible = isVisible;
        }

        private Size Oriented(double main, double cross) => IsHorizontal ? new Size(main, cross) : new Size(cross, main);

        // A slice of the bounds along the main axis, from start for length.
        private Rect Along(Rect bounds, double start, double length)
            => IsHorizontal ? new Rect(bounds.X + start, bounds.Y, Math.Max(0, length), bounds.Height) : new Rect(bounds.X, bounds.Y + start, bounds.Width, Math.Max(0, length));
    }
}
