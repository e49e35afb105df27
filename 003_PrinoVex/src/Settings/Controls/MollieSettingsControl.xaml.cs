/*
 * Edits the Mollie settings: two API keys, an activation flag and a web-success value, all stored
 * under fixed keys in App.Engine.Database. The values are read into the controls when the panel
 * loads. Apply saves them and then calls App.Engine.LoadMollieSettings. Okay saves and then raises
 * OnClose, and Cancel raises OnClose without saving.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls.Shapes;
using System;


namespace PrinoVex.Settings.Controls;

public partial class MollieSettingsControl : ContentView {
#pragma warning restore CA1416

    public delegate void OnCloseHandler(MollieSettingsControl source, EventArgs e);

    /// <summary>
    /// Raised by Okay once saving has finished, and by Cancel with nothing saved.
    /// </summary>
    public event OnCloseHandler? OnClose;

    public MollieSettingsControl() {
        InitializeComponent();
        // Loaded as the panel is shown, as the other panels of the settings page load theirs.
        Loaded += async (_, _) => await Load();
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e) {
        if (OnClose != null) {
            OnClose(this, e);
        }
    }

    private async Task SaveSettings() {
        await App.Engine.Database.SaveSetting(new() { Key = "MollieApiKeyTest", Value = entryMollieKeyTest.Text }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "MollieApiKeyProduction", Value = entryMollieKeyProduction.Text }, false);
        // The checkbox is stored as "1" or "0", which Load compares against "1".
        await App.Engine.Database.SaveSetting(new() { Key = "MollieActivated", Value = checkboxMollieActivated.IsChecked ? "1": "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "MollieWebSuccess", Value = entryMollieWebSuccess.Text }, false);
        await App.Engine.LoadMollieSettings();
    }

    /// <summary>
    /// A missing setting leaves its entry null, and the checkbox is ticked only when the stored
    /// value is exactly "1".
    /// </summary>
    async Task Load() {
        var activated = await App.Engine.Database.LoadSetting("MollieActivated");
        var test = await App.Engine.Database.LoadSetting("MollieApiKeyTest");
        var prod = await App.Engine.Database.LoadSetting("MollieApiKeyProduction");
        var webSuccess = await App.Engine.Database.LoadSetting("MollieWebSuccess");
        MainThread.BeginInvokeOnMainThread(() => {
            entryMollieKeyTest.Text = test?.Value;
            entryMollieKeyProduction.Text = prod?.Value;
            entryMollieWebSuccess.Text = webSuccess?.Value;
            checkboxMollieActivated.IsChecked = activated?.Value == "1";
        });
    }

    private async void ButtonOkay_Clicked(object sender, EventArgs e) {
        await SaveSettings();
        OnClose?.Invoke(this, EventArgs.Empty);
    }

    private async void ButtonApply_Clicked(object sender, EventArgs e) => await SaveSettings();
}
