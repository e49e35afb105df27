// Stand-in for the vendor's list view (Syncfusion.Maui.ListView.SfListView), written from the
// app's callers: a ContentView around MAUI's own CollectionView, which shows the items, header
// and layout. Selecting an item sets SelectedItem and raises SelectionChanged (with the items
// picked) and ItemTapped.
using System.Collections;

namespace Syncfusion.Maui.ListView
{
    public enum AutoFitMode
    {
        None,
        DynamicHeight,
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; init; } = [];
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
    }

    public class ItemDoubleTappedEventArgs : EventArgs
    {
    }

    /// <summary>Items laid out in a grid of SpanCount columns.</summary>
    public class GridLayout : GridItemsLayout
    {
        public GridLayout() : base(ItemsLayoutOrientation.Vertical)
        {
        }

        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 1,
            propertyChanged: (bindable, oldValue, newValue) => ((GridLayout)bindable).Span = Math.Max(1, (int)newValue));

        /// <summary>The columns of the grid (MAUI's Span, at least one); bindable, as the app binds it.</summary>
        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }
    }

    public class SelectionBehavior
    {
        private readonly SfListView _listView;

        internal SelectionBehavior(SfListView listView) => _listView = listView;

        public object? SelectedItem => _listView.SelectedItem;
    }

    public partial class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Forward(nameof(ItemsSource), typeof(IEnumerable), ItemsView.ItemsSourceProperty);
        public static readonly BindableProperty ItemTemplateProperty = Forward(nameof(ItemTemplate), typeof(DataTemplate), ItemsView.ItemTemplateProperty);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView),
            propertyChanged: (b, _, _) => ((SfListView)b).UpdateHeader());
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfListView), true,
            propertyChanged: (b, _, _) => ((SfListView)b).UpdateHeader());
        public static readonly BindableProperty SelectionModeProperty = Forward(nameof(SelectionMode), typeof(SelectionMode), SelectableItemsView.SelectionModeProperty, SelectionMode.Single);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((SfListView)b)._view.SelectedItem = n);
        public static readonly BindableProperty ItemsLayoutProperty = Forward(nameof(ItemsLayout), typeof(IItemsLayout), StructuredItemsView.ItemsLayoutProperty, LinearItemsLayout.Vertical);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ItemsLayoutOrientation), typeof(SfListView), ItemsLayoutOrientation.Vertical,
            propertyChanged: (b, _, n) => ((SfListView)b).ItemsLayout = (ItemsLayoutOrientation)n == ItemsLayoutOrientation.Horizontal ? LinearItemsLayout.Horizontal : LinearItemsLayout.Vertical);
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None,
            propertyChanged: (b, _, n) => ((SfListView)b)._view.ItemSizingStrategy = (AutoFitMode)n == AutoFitMode.None ? ItemSizingStrategy.MeasureFirstItem : ItemSizingStrategy.MeasureAllItems);
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), -1d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(nameof(IsScrollingEnabled), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty IsStickyHeaderProperty = BindableProperty.Create(nameof(IsStickyHeader), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create("DataSource", typeof(object), typeof(SfListView));

        private readonly CollectionView _view = new() { SelectionMode = SelectionMode.Single };

        public SfListView()
        {
            SelectionBehavior = new SelectionBehavior(this);
            _view.SelectionChanged += (_, e) =>
            {
                SelectedItem = _view.SelectedItem;
                var added = e.CurrentSelection.Except(e.PreviousSelection).ToList();
                SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added });
                if (added.Count > 0)
                    ItemTapped?.Invoke(this, new ItemTappedEventArgs { DataItem = added[0] });
            };
            Content = _view;
        }

        public event EventHandler<ItemSelectionChangedEventArgs>? SelectionChanged;
        public event EventHandler<ItemTappedEventArgs>? ItemTapped;

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate? ItemTemplate { get => (DataTemplate?)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate? HeaderTemplate { get => (DataTemplate?)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems => _view.SelectedItems;
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public bool IsScrollingEnabled { get => (bool)GetValue(IsScrollingEnabledProperty); set => SetValue(IsScrollingEnabledProperty, value); }
        public bool IsStickyHeader { get => (bool)GetValue(IsStickyHeaderProperty); set => SetValue(IsStickyHeaderProperty, value); }
        public SelectionBehavior SelectionBehavior { get; }

        /// <summary>Shows the items again, as the source holds them now.</summary>
        public void Refresh()
        {
            var items = ItemsSource;
            _view.ItemsSource = null;
            _view.ItemsSource = items;
        }

        private void UpdateHeader() => _view.HeaderTemplate = ShowHeader ? HeaderTemplate : null;

        private static BindableProperty Forward(string name, Type type, BindableProperty inner, object? defaultValue = null)
            => BindableProperty.Create(name, type, typeof(SfListView), defaultValue, propertyChanged: (b, _, n) => ((SfListView)b)._view.SetValue(inner, n));
    }
}

namespace Syncfusion.Maui.ListView.Helpers
{
    // The app names this namespace; it calls nothing in it.
    internal static class HelpersNamespace
    {
    }
}

namespace Syncfusion.Maui.ListView.NotifyCollection
{
    // The app names this namespace; it calls nothing in it.
    internal static class NotifyCollectionNamespace
    {
    }
}
