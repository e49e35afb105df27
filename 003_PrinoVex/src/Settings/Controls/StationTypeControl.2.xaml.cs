/*
 * Builds this control's layout in code: a grid of checkboxes bound to the control's own
 * station-type properties, an upgrade button whose visibility is bound, and a busy indicator
 * sharing the same grid cell so it overlays them. Clicking upgrade shows the indicator, awaits the
 * upgrade, re-raises the standalone property, then runs the Wi-Fi analysis only while still
 * standalone.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using System;
using System.Diagnostics.CodeAnalysis;


namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{
    private StationTypeControl StationTypeCtrl;
    private SfCheckBox CheckBoxReadOnly;
    private SfCheckBox CheckBoxIsGunCage;
    private SfCheckBox CheckBoxIsAttendanceKiosk;
    private SfCheckBox CheckBoxIsCanteen;
    private SfCheckBox CheckBoxIsPaymentProcessor;
    private SfCheckBox CheckBoxIsWorkstation;
    private SfCheckBox CheckBoxIsGunCageDisplay;
    private SfButton ButtonUpgrade;
    private SfBusyIndicator busyindicator;

    public StationTypeControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Tells the compiler these fields are set here, so the constructor leaves none null.
    /// </summary>
    [MemberNotNull(nameof(StationTypeCtrl), nameof(CheckBoxReadOnly), nameof(CheckBoxIsGunCage),
        nameof(CheckBoxIsAttendanceKiosk), nameof(CheckBoxIsCanteen), nameof(CheckBoxIsPaymentProcessor),
        nameof(CheckBoxIsWorkstation), nameof(CheckBoxIsGunCageDisplay), nameof(ButtonUpgrade), nameof(busyindicator))]
    private void InitializeComponent()
    {
        StationTypeCtrl = this;

        var outerGrid = new Grid { VerticalOptions = LayoutOptions.Start };
        outerGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        outerGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

        var stationGrid = new Grid { VerticalOptions = LayoutOptions.Start };
        for (int index = 0; index < 4; index++)
        {
            stationGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        }
        for (int index = 0; index < 4; index++)
        {
            stationGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        }
        Grid.SetRow(stationGrid, 0);
        Grid.SetColumn(stationGrid, 0);

        SfCheckBox CreateCheckBox(string text, string path, int row, int column)
        {
            var checkBox = new SfCheckBox { Text = text };
            Grid.SetRow(checkBox, row);
            Grid.SetColumn(checkBox, column);
            checkBox.SetBinding(SfCheckBox.IsCheckedProperty, new Binding(path, source: StationTypeCtrl));
            stationGrid.Children.Add(checkBox);
            return checkBox;
        }

        CheckBoxReadOnly = CreateCheckBox("Standalone version", nameof(IsStandAlone), 0, 0);
        CheckBoxIsGunCage = CreateCheckBox("Telkamer", nameof(IsGunCage), 0, 1);
        CheckBoxIsAttendanceKiosk = CreateCheckBox("Aanmeld terminal", nameof(IsAttendanceKiosk), 0, 2);
        CheckBoxIsCanteen = CreateCheckBox("Kantine", nameof(IsCanteen), 1, 0);
        CheckBoxIsPaymentProcessor = CreateCheckBox("Payment Processor", nameof(IsPaymentProcessor), 1, 1);
        CheckBoxIsWorkstation = CreateCheckBox("Bestuurs werkstation", nameof(IsWorkstation), 1, 2);
        CheckBoxIsGunCageDisplay = CreateCheckBox("Telkamer Klantenscherm", nameof(IsGunCageDisplay), 2, 0);

        ButtonUpgrade = new SfButton { Text = "Upgrade" };
        Grid.SetRow(ButtonUpgrade, 3);
        Grid.SetColumn(ButtonUpgrade, 0);
        ButtonUpgrade.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsUpgradeVisible), source: StationTypeCtrl));
        ButtonUpgrade.Clicked += ButtonUpgrade_Clicked;
        stationGrid.Children.Add(ButtonUpgrade);

        outerGrid.Children.Add(stationGrid);

        busyindicator = new SfBusyIndicator();
        Grid.SetRow(busyindicator, 0);
        Grid.SetColumn(busyindicator, 0);
        busyindicator.SetBinding(SfBusyIndicator.TitleProperty, new Binding(nameof(BusyIndicatorTitle), source: StationTypeCtrl));
        busyindicator.SetBinding(SfBusyIndicator.IsRunningProperty, new Binding(nameof(BusyIndicatorRunning), source: StationTypeCtrl));
        busyindicator.AnimationType = AnimationType.Cupertino;
        busyindicator.SizeFactor = 1;
        busyindicator.FontSize = 30;
        busyindicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BusyIndicatorRunning), source: StationTypeCtrl));
        outerGrid.Children.Add(busyindicator);

        Content = outerGrid;
    }

    /// <summary>
    /// Exceptions are caught inside because an async void handler gives callers nothing to observe.
    /// </summary>
    private async void ButtonUpgrade_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // Clears any earlier title so no stale text shows.
            busyindicator.Title = null;
            busyindicator.IsRunning = true;

            await App.AppBasics!.GetFullFromStandAlone();
            // Lets the bound standalone checkbox re-read a value the upgrade may have changed.
            OnPropertyChanged(nameof(IsStandAlone));
      
            if(IsStandAlone)
                await App.ApiManager!.AnalyzeWifiScannResults();

        }
        catch (Exception ex)
        {
            App.AppBasics!.ExceptionLogger(ex, "An error occurred during the upgrade process.", true);
        }
        finally
        {
            // Stops the indicator after both success and failure.
            busyindicator.IsRunning = false;
        }
    }
}
