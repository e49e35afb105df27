// Stand-in for the vendor's tab view (Syncfusion.Maui.TabView), written from the callers: a row of
// MAUI Buttons, one per item's header, over the content of the selected item. Tapping a header or
// setting SelectedIndex selects that item and raises SelectionChanged.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.TabView;

public enum TabWidthMode
{
    Default,
    SizeToContent,
}

public enum TabIndicatorPlacement
{
    Top,
    Bottom,
}

public class TabSelectionChangedEventArgs : EventArgs
{
    public double NewIndex { get; init; }
    public double OldIndex { get; init; }
}

public class SfTabItem : ContentView
{
    public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(SfTabItem), string.Empty);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfTabItem));
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(SfTabItem), 14d);

    /// <summary>True while the tab view shows this item.</summary>
    public bool IsSelected { get; internal set; }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public Color? TextColor
    {
        get => (Color?)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }
}

public class SfTabView : ContentView
{
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged((int)o, (int)n));

    private readonly HorizontalStackLayout _headers = new();
    private readonly ContentView _content = new();

    public SfTabView()
    {
        Items.CollectionChanged += (_, _) => Build();
        Content = new VerticalStackLayout { _headers, _content };
    }

    public event EventHandler<TabSelectionChangedEventArgs>? SelectionChanged;

    public ObservableCollection<SfTabItem> Items { get; } = new();
    public IList? ItemsSource { get; set; }
    public bool EnableSwiping { get; set; } = true;
    public TabWidthMode TabWidthMode { get; set; }
    public TabIndicatorPlacement IndicatorPlacement { get; set; }
    public Brush? IndicatorBackground { get; set; }
    public double TabBarSize { get; set; } = 48;

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    private void Build()
    {
        _headers.Clear();
        foreach (var item in Items)
        {
            var header = new Button { Text = item.Header, TextColor = item.TextColor };
            header.Clicked += (_, _) => SelectedIndex = Items.IndexOf(item);
            _headers.Add(header);
        }
        ShowSelected();
    }

    private void ShowSelected()
    {
        for (var i = 0; i < Items.Count; i++)
            Items[i].IsSelected = i == SelectedIndex;
        _content.Content = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
    }

    private void OnSelectedIndexChanged(int oldIndex, int newIndex)
    {
        ShowSelected();
        SelectionChanged?.Invoke(this, new TabSelectionChangedEventArgs { OldIndex = oldIndex, NewIndex = newIndex });
    }
}
