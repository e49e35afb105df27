// Members of the list view stand-in that the PDF viewer calls: ItemDisappearing, raised for each
// item taken out of an observable ItemsSource; ItemLongPress, which MAUI offers no gesture for, so
// it is declared for the viewer's handlers and not raised; Clear, which lets go of the items; the
// selection background (kept on the control; MAUI draws selection through visual states);
// CurrentItem (the item last tapped or set); the vertical scroll bar's visibility; and
// GetVisualContainer, the view that lays the items out.
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Syncfusion.Maui.ListView
{
    public class ItemLongPressEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
    }

    public partial class SfListView
    {
        private INotifyCollectionChanged? _observedSource;

        public static readonly BindableProperty SelectionBackgroundProperty = BindableProperty.Create(nameof(SelectionBackground), typeof(Brush), typeof(SfListView));

        public event EventHandler<ItemLongPressEventArgs>? ItemLongPress;

        /// <summary>The background of a selected item.</summary>
        public Brush? SelectionBackground
        {
            get => (Brush?)GetValue(SelectionBackgroundProperty);
            set => SetValue(SelectionBackgroundProperty, value);
        }

        /// <summary>The item in focus: the one last tapped, or set by the application.</summary>
        public object? CurrentItem { get; set; }

        public ScrollBarVisibility ScrollBarVisibility
        {
            get => _view.VerticalScrollBarVisibility;
            set => _view.VerticalScrollBarVisibility = value;
        }

        public event EventHandler<ItemAppearingEventArgs>? ItemDisappearing;

        /// <summary>Lets go of the items (and stops watching the source).</summary>
        public void Clear()
        {
            ItemsSource = null;
        }

        protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(SelectedItem) && SelectedItem is not null)
                CurrentItem = SelectedItem;
            if (propertyName != nameof(ItemsSource))
                return;
            if (_observedSource != null)
                _observedSource.CollectionChanged -= OnSourceCollectionChanged;
            _observedSource = ItemsSource as INotifyCollectionChanged;
            if (_observedSource != null)
                _observedSource.CollectionChanged += OnSourceCollectionChanged;
        }

        private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems == null || e.Action == NotifyCollectionChangedAction.Move)
                return;
            foreach (var item in e.OldItems)
                ItemDisappearing?.Invoke(this, new ItemAppearingEventArgs { DataItem = item });
        }
    }
}

namespace Syncfusion.Maui.ListView.Helpers
{
    public static class ListViewHelper
    {
        /// <summary>The view that lays out the items (its bounds give the items' extent).</summary>
        public static View GetVisualContainer(this SfListView listView) => (View)listView.Content;
    }
}
