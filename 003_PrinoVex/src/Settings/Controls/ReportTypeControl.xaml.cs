/*
 * Keeps a two-way bindable flag, ReportRangeUsage, in step with the engine and the stored
 * "ReportRangeUsage" database setting. Construction takes the engine's value first, then the
 * database's stored value if one exists, and then starts listening for settings changes. Each real
 * change of the flag runs Save, which updates the engine and then the database, whether the change
 * comes from a binding or from those loads. A settings event for that key reloads the flag from
 * the engine, and Dispose drops that subscription.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Settings.Controls;

/// <summary>
/// Control for reporting the type to be used
/// </summary>
public partial class ReportTypeControl : ContentView, IDisposable
{
    #region Propeties

    private readonly ILogger<ReportTypeControl> _logger;

    #region AttentionMessage

    public string BusyIndicatorTitle
    {
        get { return (string)GetValue(BusyIndicatorTitleProperty); }
        set { SetValue(BusyIndicatorTitleProperty, value); }
    }

    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(nameof(BusyIndicatorTitle), typeof(string),
        typeof(ReportTypeControl), null, BindingMode.TwoWay, propertyChanged: BusyIndicatorTitleChanged);

    #endregion AttentionMessage

    #region BusyIndicatorRunning

    public bool BusyIndicatorRunning
    {
        get { return (bool)GetValue(BusyIndicatorRunningProperty); }
        set { SetValue(BusyIndicatorRunningProperty, value); }
    }

    public static readonly BindableProperty BusyIndicatorRunningProperty = BindableProperty.Create(nameof(BusyIndicatorRunning), typeof(bool),
        typeof(ReportTypeControl), false, BindingMode.TwoWay, propertyChanged: BusyIndicatorRunningChanged);

    #endregion BusyIndicatorRunning

    #region ReportRangeUsage

    public bool ReportRangeUsage
    {
        get { return (bool)GetValue(ReportRangeUsageProperty); }
        set { SetValue(ReportRangeUsageProperty, value); }
    }

    // Using a BindableProperty as the backing store for ReportRangeUsage.  This enables animation, styling, binding, etc...
    public static readonly BindableProperty ReportRangeUsageProperty = BindableProperty.Create(nameof(ReportRangeUsage), typeof(bool),
        typeof(ReportTypeControl), false, BindingMode.TwoWay, null, ReportRangeUsageChanged);

    #endregion ReportRangeUsage

    #endregion Propeties

    /// <summary>
    /// Control for reporting the type to be used
    /// </summary>
    public ReportTypeControl()
	{
		InitializeComponent();

        _logger = App.Logger.CreateLogger<ReportTypeControl>();

        // Order matters here: the engine value is applied first, and the stored setting may then
        // override it. Any change made by either step already runs Save. The settings task is not
        // awaited, so the constructor returns before the stored value is applied.
        Load();
        OnSettingsChanged();
        RegisterEventHandlers();
    }

    #region Register and unregister events

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnSettingsChanged += Database_OnSettingsChanged;
    }

    private void UnRegisterEventHandlers()
    {
        App.Engine.Database.OnSettingsChanged -= Database_OnSettingsChanged;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Without this, the database event keeps a reference to the control and goes on calling
        // Load on it.
        UnRegisterEventHandlers();
    }

    #endregion Register and unregister events

    #region Methods

    private void Load()
    {
        ReportRangeUsage = App.Engine.ReportRangeUsage;
    }

    private async Task Save()
    {
        // The value is stored as "1" or "0", matching the check in OnSettingsChanged. The engine is
        // updated first: the saved setting's change event reloads this control from the engine.
        App.Engine.SetReportRangeUsage(ReportRangeUsage);
        await App.Engine.Database.SaveSetting(new Setting { Key = "ReportRangeUsage", Value = ReportRangeUsage ? "1" : "0" }, false);
    }

    private async Task OnSettingsChanged()
    {
        var s = await App.Engine.Database.LoadSetting("ReportRangeUsage");
        // With no stored row, the flag keeps the engine value set by Load. A stored value other
        // than "1" counts as false.
        if (s.RowGuid != Guid.Empty) // we have a setting in de database
        {
            ReportRangeUsage = (s.Value == "1");
        }
    }

    private static void BusyIndicatorTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void BusyIndicatorRunningChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    /// <summary>
    /// MAUI calls this only when the new value differs from the old one. So a reload that yields
    /// the value just saved does not trigger a second save.
    /// </summary>
    private static async void ReportRangeUsageChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is ReportTypeControl uc)
        {
            await uc.Save();
        }
    }

    #endregion Methods

    #region EventHandlers and Changes

    private void Database_OnSettingsChanged(object? sender, Setting setting)
    {
        // Other keys are ignored. The flag is reloaded from the engine, not from the event's
        // setting value.
        if (setting.Key == "ReportRangeUsage")
        {
            Load();
        }
    }

    #endregion
}
