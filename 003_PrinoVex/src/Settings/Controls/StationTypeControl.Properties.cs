/*
 * Exposes the control's settings as typed properties backed by bindable properties, so XAML
 * bindings, styles and code all read and write one shared value in the control's property store.
 */
using Syncfusion.Maui.Buttons;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

using Microsoft.Maui.Controls.Xaml;
using Microsoft.VisualBasic;
using static SQLite.SQLite3;
using Color = Microsoft.Maui.Graphics.Color;
using Command = Microsoft.Maui.Controls.Command;
using ContentView = Microsoft.Maui.Controls.ContentView;

namespace PrinoVex.Settings.Controls;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StationTypeControl : ContentView
{
    public string BusyIndicatorTitle
    {
        // GetValue returns object, so the cast expects the stored value to be a string or null.
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }

    public bool BusyIndicatorRunning
    {
        // Unboxing to bool requires a non-null stored value; a null here would throw.
        get => (bool)GetValue(BusyIndicatorRunningProperty);
        set => SetValue(BusyIndicatorRunningProperty, value);
    }

    public bool IsStandAlone
    {
        get => (bool)GetValue(IsStandAloneProperty);
        // SetValue goes through the bindable property system, so bound targets are told of the
        // change.
        set => SetValue(IsStandAloneProperty, value);
    }



    public bool IsCanteen
    {
        get => (bool)GetValue(IsCanteenProperty);
        set => SetValue(IsCanteenProperty, value);
    }



    public bool IsGunCageDisplay
    {
        get => (bool)GetValue(IsGunCageDisplayProperty);
        set => SetValue(IsGunCageDisplayProperty, value);
    }


    public bool IsDeleteAllVisible
    {
        get => (bool)GetValue(IsDeleteAllVisibleProperty);
        set => SetValue(IsDeleteAllVisibleProperty, value);
    }

    public bool IsRebuildAllVisible
    {
        get => (bool)GetValue(IsRebuildAllVisibleProperty);
        set => SetValue(IsRebuildAllVisibleProperty, value);
    }

}
