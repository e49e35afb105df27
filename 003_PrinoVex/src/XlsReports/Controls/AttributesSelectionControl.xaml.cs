/*
 * A MAUI view shows a bindable collection of report parameters in a Syncfusion list and flips each
 * item's IsSelected flag when the list reports it as newly selected. Assigning SelectedAttributes,
 * directly or through a binding, reaches the list's ItemsSource only through the property-changed
 * callback.
 */
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using PrinoVex.XlsReports.Models;
using System.Collections.ObjectModel;

namespace PrinoVex.XlsReports.Controls;

public partial class AttributesSelectionControl : ContentView
{
    /// <summary>
    /// Defaults to two-way binding, and every value change runs SelectedAttributesPropertyChanged.
    /// </summary>
    public static readonly BindableProperty SelectedAttributesProperty = BindableProperty.Create(
    nameof(SelectedAttributes),
    typeof(ObservableCollection<ReportParameters>),
    typeof(AttributesSelectionControl),
    defaultValue: null,
    defaultBindingMode: BindingMode.TwoWay,
    propertyChanged: SelectedAttributesPropertyChanged);

    public AttributesSelectionControl()
    {
        InitializeComponent();
    }

    private void LstViewCanteenItems_SelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
        // If AddedItems is null, the lifted comparison is false and the loop does nothing.
        for (int i = 0; i < e.AddedItems?.Count; i++)
        {
            var selectedItem = (ReportParameters)e.AddedItems[i];
            // This toggles rather than sets the flag, so an item reported as added twice ends up
            // unselected again.
            selectedItem.IsSelected = !selectedItem.IsSelected;
        }
    }

    /// <summary>
    /// Shows the new collection in the list at once.
    /// </summary>
    private static void SelectedAttributesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is AttributesSelectionControl control)
            control.LstViewCanteenItems.ItemsSource = (System.Collections.IEnumerable)newValue;
    }

    public ObservableCollection<ReportParameters> SelectedAttributes
    {
        // Returns null until a value is set, because the property's default is null.
        get => (ObservableCollection<ReportParameters>)GetValue(SelectedAttributesProperty);
        set => SetValue(SelectedAttributesProperty, value);
    }
}
