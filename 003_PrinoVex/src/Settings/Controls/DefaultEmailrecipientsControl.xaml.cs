/*
 * Shows, edits and stores a default email address and an on/off flag for each of six roles. When
 * the view loads, Load reads all twelve settings from App.Engine.Database and fills the entries
 * and checkboxes on the main thread. Okay and Apply write every value back through SaveSettings,
 * and only Okay then raises OnClose. Typing in an entry also changes its checkbox, and Cancel
 * reloads the stored values instead of closing the view.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.Settings.Controls;

public partial class DefaultEmailrecipientsControl : ContentView
{
    /// <summary>
    /// Raised only by Okay, after its save has finished; with no subscriber the null-conditional
    /// invoke does nothing.
    /// </summary>
    public event OnCloseHandler OnClose;

    public DefaultEmailrecipientsControl()
    {
        InitializeComponent();

        // Load runs each time Loaded is raised, so the stored values are read again whenever the
        // view is attached.
        Loaded += async (object sender, EventArgs e) =>
        {
            await Load();
        };

    }

    /// <summary>
    /// The control passes itself as source, so one handler can tell which instance asked to close.
    /// </summary>
    public delegate void OnCloseHandler(DefaultEmailrecipientsControl source, EventArgs e);

    private async Task Load()
    {
        // Each read is awaited in turn; a setting that comes back null is handled by the ?. below
        // and shows as empty or unchecked.
        Setting treasurerDefaultEmailEnabled = await App.Engine.Database.LoadSetting("TreasurerDefaultEmailEnabled");
        Setting secretaryDefaultEmailEnabled = await App.Engine.Database.LoadSetting("SecretaryDefaultEmailEnabled");
        Setting chairmanDefaultEmailEnabled = await App.Engine.Database.LoadSetting("ChairmanDefaultEmailEnabled");
        Setting cwandMDefaultEmailEnabled = await App.Engine.Database.LoadSetting("CWandMDefaultEmailEnabled");
        Setting boardDefaultEmailEnabled = await App.Engine.Database.LoadSetting("BoardDefaultEmailEnabled");
        Setting membersAdminDefaultEmailEnabled = await App.Engine.Database.LoadSetting("MembersAdminDefaultEmailEnabled");

        Setting treasurerDefaultEmail = await App.Engine.Database.LoadSetting("TreasurerDefaultEmail");
        Setting secretaryDefaultEmail = await App.Engine.Database.LoadSetting("SecretaryDefaultEmail");
        Setting chairmanDefaultEmail = await App.Engine.Database.LoadSetting("ChairmanDefaultEmail");
        Setting cwandMDefaultEmail = await App.Engine.Database.LoadSetting("CWandMDefaultEmail");
        Setting boardDefaultEmail = await App.Engine.Database.LoadSetting("BoardDefaultEmail");
        Setting membersAdminEmail = await App.Engine.Database.LoadSetting("MembersAdminDefaultEmail");

        // BeginInvokeOnMainThread queues the updates and returns, so Load's task, and Cancel's
        // await of it, can finish before the controls are filled.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Each Text assignment raises TextChanged, which sets the matching checkbox from the
            // text; for example, a saved address with flag "0" is first checked by the handler and
            // then unchecked again below.
            entryTreasurerEmail.Text = treasurerDefaultEmail?.Value;
            entrySecretaryEmail.Text = secretaryDefaultEmail?.Value;
            entryChairmanEmail.Text = chairmanDefaultEmail?.Value;
            entryCWandMEmail.Text = cwandMDefaultEmail?.Value;
            entryBoardEmail.Text = boardDefaultEmail?.Value;
            entryMembersAdminEmail.Text = membersAdminEmail?.Value;

            // Only a value of exactly "1" checks the box; a null setting, "0", "true" or "1 "
            // leave it unchecked.
            checkboxTreasurerActivated.IsChecked = treasurerDefaultEmailEnabled?.Value == "1";
            checkboxSecretaryActivated.IsChecked = secretaryDefaultEmailEnabled?.Value == "1";
            checkboxChairmanActivated.IsChecked = chairmanDefaultEmailEnabled?.Value == "1";
            checkboxCWandMActivated.IsChecked = cwandMDefaultEmailEnabled?.Value == "1";
            checkboxBoardActivated.IsChecked = boardDefaultEmailEnabled?.Value == "1";
            checkboxMembersAdminActivated.IsChecked = membersAdminDefaultEmailEnabled?.Value == "1";
        });
    }

    /// <summary>
    /// If SaveSettings throws, OnClose is not raised, so the view stays open with the unsaved
    /// edits.
    /// </summary>
    private async void ButtonOkay_Clicked(object sender, EventArgs e)
    {
        await SaveSettings();
        OnClose?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Apply keeps the view open; a later Cancel reloads these just-saved values, not the ones from
    /// before the Apply.
    /// </summary>
    private async void ButtonApply_Clicked(object sender, EventArgs e)
    {
        await SaveSettings();
    }

    /// <summary>
    /// Cancel drops the changes: the saved values are shown again.
    /// </summary>
    private async void ButtonCancel_Clicked(object sender, EventArgs e) => await Load();

    // An address entered switches its recipient on, an emptied one off; Load sets the saved
    // switches after the addresses.
    private void entryTreasurerEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxTreasurerActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);
    private void entrySecretaryEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxSecretaryActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);
    private void entryChairmanEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxChairmanActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);
    private void entryCWandMEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxCWandMActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);
    private void entryBoardEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxBoardActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);
    private void entryMembersAdminEmail_TextChanged(object sender, TextChangedEventArgs e) => checkboxMembersAdminActivated.IsChecked = !string.IsNullOrWhiteSpace(e.NewTextValue);

    /// <summary>
    /// Flags are stored as "1" or "0" to match what Load compares against. Each key is saved in its
    /// own call, so a failure partway leaves earlier keys written and later ones unchanged. An
    /// entry never typed in (no text yet) is stored empty.
    /// </summary>
    private async Task SaveSettings()
    {
        // Each flag records the checkbox as it stands now, including any change made by the
        // TextChanged handlers while typing.
        await App.Engine.Database.SaveSetting(new() { Key = "TreasurerDefaultEmailEnabled", Value = checkboxTreasurerActivated.IsChecked ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "SecretaryDefaultEmailEnabled", Value = checkboxSecretaryActivated.IsChecked ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "ChairmanDefaultEmailEnabled", Value = checkboxChairmanActivated.IsChecked ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "CWandMDefaultEmailEnabled", Value = checkboxCWandMActivated.IsChecked ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "BoardDefaultEmailEnabled", Value = checkboxBoardActivated.IsChecked ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "MembersAdminDefaultEmailEnabled", Value = checkboxMembersAdminActivated.IsChecked ? "1" : "0" }, false);

        // Text is stored as typed, without trimming or checking its form; a whitespace-only
        // address such as "  " is saved as is, and its handler will have unchecked the flag unless
        // it was checked again by hand.
        await App.Engine.Database.SaveSetting(new() { Key = "TreasurerDefaultEmail", Value = entryTreasurerEmail.Text ?? string.Empty }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "SecretaryDefaultEmail", Value = entrySecretaryEmail.Text ?? string.Empty }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "ChairmanDefaultEmail", Value = entryChairmanEmail.Text ?? string.Empty }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "CWandMDefaultEmail", Value = entryCWandMEmail.Text ?? string.Empty }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "BoardDefaultEmail", Value = entryBoardEmail.Text ?? string.Empty }, false);
        await App.Engine.Database.SaveSetting(new() { Key = "MembersAdminDefaultEmail", Value = entryMembersAdminEmail.Text ?? string.Empty }, false);
    }
}
