/*
 * Edits and stores the mail settings for the "Office365EWS" account (user name, password, sender
 * address and description) and can send a test message with them. Each value lives in a two-way
 * bindable property. An entry's TextChanged handler writes typed text into the property, and the
 * property's change callback writes it back into the entry, so values set from code or bindings
 * appear in the fields. Save serializes the four properties to JSON under one setting key, which
 * LoadValues reads back. Sending a test saves first, sends to the sender address and shows the
 * outcome in a coloured result frame.
 */
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;

namespace PrinoVex.ControlsMobile;

public partial class Office365EWSSettingsControl : ContentView
{
    /// <summary>
    /// Defaults to true. The change callback drives the activity indicator only when the value
    /// actually changes, because a bindable property's default raises no change notification.
    /// </summary>
    public static readonly BindableProperty IsBusyIndicatorProperty = BindableProperty.Create(
        nameof(IsBusyIndicator),
        typeof(bool),
        typeof(Office365EWSSettingsControl),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: IsBusyIndicatorPropertyChanged
    );

    /// <summary>
    /// The two-way default lets a bound view model receive text typed into the entry through the
    /// TextChanged handler.
    /// </summary>
    public static readonly BindableProperty Office365EWSUserNameProperty = BindableProperty.Create(
        nameof(Office365EWSUserName),
        typeof(string),
        typeof(Office365EWSSettingsControl),
        defaultValue: string.Empty,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: Office365EWSUserNamePropertyChanged
    );

    public static readonly BindableProperty Office365EWSPasswordProperty = BindableProperty.Create(
        nameof(Office365EWSPassword),
        typeof(string),
        typeof(Office365EWSSettingsControl),
        defaultValue: string.Empty,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: Office365EWSPasswordPropertyChanged
    );

    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
        nameof(Description),
        typeof(string),
        typeof(Office365EWSSettingsControl),
        defaultValue: string.Empty,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: DescriptionPropertyChanged
    );

    public static readonly BindableProperty FromEmailAddressProperty = BindableProperty.Create(
        nameof(FromEmailAddress),
        typeof(string),
        typeof(Office365EWSSettingsControl),
        defaultValue: string.Empty,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: FromEmailAddressPropertyChanged
    );

    public bool IsBusyIndicator
    {
        get => (bool)GetValue(IsBusyIndicatorProperty);
        set => SetValue(IsBusyIndicatorProperty, value);
    }

    public string Office365EWSUserName
    {
        get => (string)GetValue(Office365EWSUserNameProperty);
        set => SetValue(Office365EWSUserNameProperty, value);
    }

    public string Office365EWSPassword
    {
        get => (string)GetValue(Office365EWSPasswordProperty);
        set => SetValue(Office365EWSPasswordProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public string FromEmailAddress
    {
        get => (string)GetValue(FromEmailAddressProperty);
        set => SetValue(FromEmailAddressProperty, value);
    }

    public Office365EWSSettingsControl()
    {
        InitializeComponent();
    }

    private async Task LoadValues()
    {
        // The key must match the one Save writes. A RowGuid of Guid.Empty is taken to mean nothing
        // is stored, and then every property keeps its current value.
        Setting Office365EWSEmailSettingsresult = await App.Engine.Database.LoadSetting("Office365EWSEmailSettings");
        if (Office365EWSEmailSettingsresult.RowGuid != Guid.Empty)
        {
            // If the stored text deserializes to null, for example the JSON literal null, a fresh
            // model is used so the assignments below still run.
            Models.Office365EWSEmailSettingsModel OutlookNativeSettingsresult = JsonConvert.DeserializeObject<Models.Office365EWSEmailSettingsModel>(Office365EWSEmailSettingsresult.Value) ?? new Models.Office365EWSEmailSettingsModel();

            // Each assignment runs the matching change callback, which fills its entry. The
            // entry's TextChanged handler then clears any earlier test result.
            Office365EWSUserName = OutlookNativeSettingsresult.Username;
            Office365EWSPassword = OutlookNativeSettingsresult.Password;
            FromEmailAddress = OutlookNativeSettingsresult.FromEmailAddress;
            Description = OutlookNativeSettingsresult.Description;
        }
    }

    /// <summary>
    /// Takes a snapshot of the four current property values and overwrites the single JSON setting
    /// that LoadValues reads.
    /// </summary>
    public async Task Save()
    {
        Models.Office365EWSEmailSettingsModel Office365EWSEmailSettingsModel = new Models.Office365EWSEmailSettingsModel
        {
            Username = Office365EWSUserName,
            Password = Office365EWSPassword,
            FromEmailAddress = FromEmailAddress,
            Description = Description,
        };

        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "Office365EWSEmailSettings",
            Value = JsonConvert.SerializeObject(Office365EWSEmailSettingsModel)
        }, false);
    }

    /// <summary>
    /// Runs inside Task.Run from the click handler, so every change to controls is posted to the
    /// main thread. Saving first stores the current field values before anything is sent.
    /// </summary>
    private async Task SendTestEmail()
    {
        await Save();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsBusyIndicator = true;
            frameSendResults.IsVisible = true;
        });

        Send.MailEngine MailEngine = new Send.MailEngine();
        // The recipient is the sender address itself, so a successful test delivers the message
        // back to the configured account.
        bool Successful = await MailEngine.SendMessage(emailMessage: new Send.BrivevioEmailMessage
        {
            Subject = "PrinoVex e-mail test",
            Body = "TESTDSV basis administratie ",
            To = [FromEmailAddress],
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html,
        },
        replyTo: string.Empty,
        eMailType: "Office365EWS");
        string errorMessage = string.Empty;

        // On failure the engine's last error provides the text, with any inner message appended.
        // For example, outer "X" and inner "Y" give "...Message: X( Inner exception: Y )".
        if (Successful != true)
        {
            Exception exception = await MailEngine.getLastError();

            errorMessage = "Something went wrong. E-mail not send. Message: " + exception.Message;
            if (exception.InnerException != null)
            {
                errorMessage += "( Inner exception: " + exception.InnerException.Message + " )";
            }

            // The alert is awaited before the frame is coloured, so the red "Failed" state appears
            // only after the user dismisses the alert.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsBusyIndicator = false;
                await App.Page.DisplayAlertAsync(title: "Error", message: errorMessage, cancel: "Okay");
                frameSendResults.BackgroundColor = Colors.Red;
                labelSendResults.Text = "Failed";
            });
            return;
        }
        if (Successful == true)
        {
            // On success the indicator stops and the frame turns green with "Success". The frame
            // was made visible before the send started.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsBusyIndicator = false;
                frameSendResults.BackgroundColor = Colors.Green;
                labelSendResults.Text = "Success";
            });
            return;
        }
    }

    /// <summary>
    /// Called on every field edit, so a result from earlier settings never stays on screen. The
    /// light green colour is the neutral starting state, not a success mark.
    /// </summary>
    private void ResetTestResults()
    {
        frameSendResults.IsVisible = false;
        frameSendResults.BackgroundColor = Colors.LightGreen;
        labelSendResults.Text = string.Empty;
    }

    /// <summary>
    /// Nothing awaits an async void handler, so this try/catch is where exceptions from saving or
    /// sending are handled. The code after the await resumes on the UI context, which is why it
    /// sets controls directly.
    /// </summary>
    private async void ButtonSendTestEmail_Clicked(object? sender, EventArgs e)
    {
        try
        {
            await Task.Run(() => SendTestEmail());
        }
        catch (Exception exception)
        {
            IsBusyIndicator = false;
            await App.Page.DisplayAlertAsync(title: "Error", message: "Something went wrong. E-mail not send. Message: " + exception.Message, cancel: "Okay");
        }
    }

    private void EntryDescription_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Throws if the sender is not an Entry. These handlers are only meant to be wired to the
        // entry fields.
        Entry entry = sender as Entry ?? throw new ArgumentException("Control is null.");
        Description = entry.Text;
        ResetTestResults();
    }

    private void EntryFromEmailAddress_TextChanged(object? sender, TextChangedEventArgs e)
    {
        Entry entry = sender as Entry ?? throw new ArgumentException("Control is null.");
        FromEmailAddress = entry.Text;
        ResetTestResults();
    }

    private void EntryOffice365EWSUserName_TextChanged(object? sender, TextChangedEventArgs e)
    {
        Entry entry = sender as Entry ?? throw new ArgumentException("Control is null.");
        Office365EWSUserName = entry.Text;
        ResetTestResults();
    }

    private void EntryOffice365EWSPassword_TextChanged(object? sender, TextChangedEventArgs e)
    {
        Entry entry = sender as Entry ?? throw new ArgumentException("Control is null.");
        Office365EWSPassword = entry.Text;
        ResetTestResults();
    }

    private static void IsBusyIndicatorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Puts the new flag straight onto the activity indicator. Other controls of a different
        // type are ignored.
        if (bindable is Office365EWSSettingsControl control) { control.busyindicator.IsRunning = (bool)newValue; }
    }

    private static void Office365EWSUserNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is Office365EWSSettingsControl control)
        {
            // A null value is shown as an empty entry. Setting the same text that the entry
            // already holds raises no new TextChanged, so the two-way round trip stops here.
            control.entryOffice365EWSUserName.Text = newValue as string ?? string.Empty;
        }
    }

    private static void Office365EWSPasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is Office365EWSSettingsControl control)
        {
            control.entryOffice365EWSPassword.Text = newValue as string ?? string.Empty;
        }
    }

    private static void DescriptionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is Office365EWSSettingsControl control)
        {
            control.entryDescription.Text = newValue as string ?? string.Empty;
        }
    }

    private static void FromEmailAddressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is Office365EWSSettingsControl control)
        {
            control.entryFromEmailAddress.Text = newValue as string ?? string.Empty;
        }
    }
}
