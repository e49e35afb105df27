using PrinoVex.Controls;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls.Internals;

namespace PrinoVex.ControlsMobile;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StationTypeControl : ContentView
{
    /// <summary>
    /// All five flags share CheckedChanged, so a change to any one of them saves that one and
    /// applies it to the engine.
    /// </summary>
    public static readonly BindableProperty IsStandAloneProperty = BindableProperty.Create("IsStandAlone", typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => CheckedChanged(bindable, "IsStandAlone", newValue));
    public bool IsStandAlone { get { return (bool)GetValue(IsStandAloneProperty); } set { SetValue(IsStandAloneProperty, value); } }

    public static readonly BindableProperty IsGunCageProperty = BindableProperty.Create("IsGunCage", typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => CheckedChanged(bindable, "IsGunCage", newValue));
    public bool IsGunCage { get { return (bool)GetValue(IsGunCageProperty); } set { SetValue(IsGunCageProperty, value); } }

    /// <summary>
    /// Because this is async void, an exception thrown by Save is not returned to the caller that
    /// set the property.
    /// </summary>
    async static void CheckedChanged(BindableObject bindable, string role, object newValue)
    {


        // The cast fails only if the handler is attached to a type other than StationTypeControl,
        // in which case nothing is saved; a flag set by Load is the stored one and is not saved.
        StationTypeControl control = bindable as StationTypeControl;
        if (control == null || control._loading > 0) return;
        await control.Save(role, (bool)newValue);


    }



    public static readonly BindableProperty IsAttendanceKioskProperty = BindableProperty.Create("IsAttendanceKiosk", typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => CheckedChanged(bindable, "IsAttendanceKiosk", newValue));
    public bool IsAttendanceKiosk { get { return (bool)GetValue(IsAttendanceKioskProperty); } set { SetValue(IsAttendanceKioskProperty, value); } }

    public static readonly BindableProperty IsCanteenProperty = BindableProperty.Create("IsCanteen", typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => CheckedChanged(bindable, "IsCanteen", newValue));
    public bool IsCanteen { get { return (bool)GetValue(IsCanteenProperty); } set { SetValue(IsCanteenProperty, value); } }

    public static readonly BindableProperty IsPaymentProcessorProperty = BindableProperty.Create("IsPaymentProcessor", typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => CheckedChanged(bindable, "IsPaymentProcessor", newValue));
    public bool IsPaymentProcessor { get { return (bool)GetValue(IsPaymentProcessorProperty); } set { SetValue(IsPaymentProcessorProperty, value); } }

    public StationTypeControl()
    {

        InitializeComponent();
        // Load is started without being awaited, so the constructor returns before the saved flags
        // arrive.
        Load();
    }
    // *****************************************************************************
    /// <summary>Above 0 while Load sets the stored flags.</summary>
    private int _loading;

    private async Task<Boolean> Load()
    {
        _loading++;
        // Each flag loaded here fires CheckedChanged when its value changes, which saves
        // nothing while loading.
        Setting? settingStandAlone = await App.Engine.Database.LoadSetting("StandAloneMode");
        // Only the text "1" counts as true. A missing setting leaves the current value unchanged.
        if (settingStandAlone != null) IsStandAlone = (settingStandAlone.Value == "1");

        Setting? settingIsGunCage = await App.Engine.Database.LoadSetting("IsGunCage");
        if (settingIsGunCage != null) IsGunCage = (settingIsGunCage.Value == "1");

        Setting? settingIsAttendanceKisk = await App.Engine.Database.LoadSetting("IsAttendanceKiosk");
        if (settingIsAttendanceKisk != null) IsAttendanceKiosk = (settingIsAttendanceKisk.Value == "1");

        Setting? settingIsCanteen = await App.Engine.Database.LoadSetting("IsCanteen");
        if (settingIsCanteen != null) IsCanteen = (settingIsCanteen.Value == "1");

        Setting? settingIsPaymentProcessor = await App.Engine.Database.LoadSetting("IsPaymentProcessor");
        if (settingIsPaymentProcessor != null) IsPaymentProcessor= (settingIsPaymentProcessor.Value == "1");
        _loading--;

        return true;
    }
    // *****************************************************************************
    private async Task<Boolean> Save(string role, bool value)
    {
        // The key for IsStandAlone is "StandAloneMode", not the property name; Load reads the same key.
        await App.Engine.Database.SaveSetting(new Setting { Key = role == "IsStandAlone" ? "StandAloneMode" : role, Value = value ? "1" : "0" });

        // The engine is updated only after the setting has been written.
        switch (role)
        {
            case "IsAttendanceKiosk": App.Engine.SetAsAttendanceKiosk(value); break;
            case "IsGunCage": App.Engine.SetAsGunCage(value); break;
            case "IsStandAlone": App.Engine.SetStandalone(value); break;
            case "IsCanteen": App.Engine.SetAsCanteen(value); break;
            case "IsPaymentProcessor": App.Engine.SetAsPaymentProcessor(value); break;
        }

        return true;
    }

    private async void ButtonResetWaller_Clicked(object? sender, EventArgs e)
    {
        // This runs on a single click with no confirmation.
        await App.Engine.Database.ResetWallet();
        return;
    }
}
