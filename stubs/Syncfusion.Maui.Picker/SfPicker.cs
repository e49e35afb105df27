// Stand-in for the vendor's picker (Syncfusion.Maui.Picker.SfPicker), written from the app's
// callers: while IsOpen it shows one MAUI Picker per column and, in its footer, Cancel and OK
// buttons that raise CancelButtonClicked and OkButtonClicked. A column's SelectedIndex follows its
// Picker.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Picker;

public enum PickerMode
{
    Default,
    Dialog,
}

public class PickerColumn
{
    public string? HeaderText { get; set; }
    public IList? ItemsSource { get; set; }
    public int SelectedIndex { get; set; }
    public object? SelectedItem => ItemsSource != null && SelectedIndex >= 0 && SelectedIndex < ItemsSource.Count ? ItemsSource[SelectedIndex] : null;
}

public class PickerFooterView
{
    public bool ShowOkButton { get; set; } = true;
    public double Height { get; set; } = 40;
}

public class SfPicker : ContentView
{
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false,
        propertyChanged: (b, _, _) => ((SfPicker)b).Build());

    public SfPicker()
    {
        Columns.CollectionChanged += (_, _) => Build();
    }

    public event EventHandler? OkButtonClicked;
    public event EventHandler? CancelButtonClicked;

    public ObservableCollection<PickerColumn> Columns { get; } = new();
    public PickerMode Mode { get; set; }
    public PickerFooterView FooterView { get; set; } = new();

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    private void Build()
    {
        if (!IsOpen)
        {
            Content = null;
            return;
        }
        var layout = new VerticalStackLayout();
        foreach (var column in Columns)
        {
            var picker = new Microsoft.Maui.Controls.Picker { Title = column.HeaderText, ItemsSource = column.ItemsSource, SelectedIndex = column.SelectedIndex };
            picker.SelectedIndexChanged += (_, _) => column.SelectedIndex = picker.SelectedIndex;
            layout.Add(picker);
        }
        var footer = new HorizontalStackLayout { HeightRequest = FooterView.Height };
        var cancel = new Button { Text = "Cancel" };
        cancel.Clicked += (_, e) => CancelButtonClicked?.Invoke(this, e);
        footer.Add(cancel);
        if (FooterView.ShowOkButton)
        {
            var ok = new Button { Text = "OK" };
            ok.Clicked += (_, e) => OkButtonClicked?.Invoke(this, e);
            footer.Add(ok);
        }
        layout.Add(footer);
        Content = layout;
    }
}
