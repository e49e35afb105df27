/*
 * Edits the app's SMTP mail settings, stores them as one JSON setting and sends a test message
 * with them. Each bindable property holds one setting, and its property-changed callback copies
 * the value into the matching entry, switch or combo box. The controls' change handlers copy user
 * edits back into the properties and hide any earlier test result. The constructor loads the
 * stored setting into the properties. Save builds an SMTPEmailSettingsModel from the properties
 * and writes it under the same key, and the test send calls Save before handing a message to
 * MailEngine and showing the outcome in a result frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using PrinoVex.CustomControls;
using PrinoVex.Helpers;
using PrinoVex.Send;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.ControlsMobile;

public partial class SmtpSettingsControl : ContentView
{
    public SmtpSettingsControl()
    {
        // InitializeComponent creates the named controls that the property callbacks write to, so
        // it must run before any property is set.
        InitializeComponent();
        // Loading is started on the UI thread, so the property setters it triggers write to the
        // entries on the UI thread. The constructor does not wait for it, so the fields can be
        // edited or a test sent before the stored values arrive.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await GetSettings();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Loading SMTP settings failed: " + ex);
            }
        });
    }

    #region Bindabale properties
    /// <summary>
    /// Every setting is a two-way bindable property with a default of an empty string, except
    /// UseSSL, which defaults to false. A callback runs only when the stored value really changes,
    /// which ends the round trip between a property and its control: a handler sets the property,
    /// the callback writes the same text back, and the control sees no change.
    /// </summary>
    public static readonly BindableProperty ToEmailAddressProperty = BindableProperty.Create(nameof(ToEmailAddress), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: ToEmailAddressPropertyChanged);
    public static readonly BindableProperty SmtpUserNameProperty = BindableProperty.Create(nameof(SmtpUserName), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: SmtpUserNamePropertyChanged);
    public static readonly BindableProperty SmtpPasswordProperty = BindableProperty.Create(nameof(SmtpPassword), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: SmtpPasswordPropertyChanged);
    public static readonly BindableProperty SmtpPortProperty = BindableProperty.Create(nameof(SmtpPort), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: SmtpPortPropertyChanged);
    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: DescriptionPropertyChanged);
    public static readonly BindableProperty ServerNameProperty = BindableProperty.Create(nameof(ServerName), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: ServerNamePropertyChanged);
    public static readonly BindableProperty FromEmailAddressProperty = BindableProperty.Create(nameof(FromEmailAddress), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: FromEmailAddressPropertyChanged);   
    public static readonly BindableProperty UseSSLProperty = BindableProperty.Create(nameof(UseSSL), typeof(bool), typeof(SmtpSettingsControl), false, BindingMode.TwoWay, propertyChanged: UseSSLPropertyChanged);
    public static readonly BindableProperty ConnectionSecurityProperty = BindableProperty.Create(nameof(ConnectionSecurity), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: ConnectionSecurityPropertyChanged);
    public static readonly BindableProperty AuthenticationMethodProperty = BindableProperty.Create(nameof(AuthenticationMethod), typeof(string), typeof(SmtpSettingsControl), string.Empty, BindingMode.TwoWay, propertyChanged: AuthenticationMethodPropertyChanged);
    #endregion

    #region Property changed events
    private static void ToEmailAddressPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            // A null new value is shown as an empty entry rather than passed on as null.
            control.entryToEmailAddress.Text = newValue as string ?? string.Empty;
        }
    }
    private static void SmtpUserNamePropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entrySmtpUserName.Text = newValue as string ?? string.Empty;
        }
    }
    private static void SmtpPasswordPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entrySmtpPassword.Text = newValue as string ?? string.Empty;
        }
    }
    private static void SmtpPortPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entrySmtpPort.Text = newValue as string ?? string.Empty;
        }
    }

    private static void DescriptionPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entryDescription.Text = newValue as string ?? string.Empty;
        }
    }
    private static void ServerNamePropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entryServerName.Text = newValue as string ?? string.Empty;
        }
    }
    private static void FromEmailAddressPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.entryFromEmailAddress.Text = newValue as string ?? string.Empty;
        }
    }
    private static void UseSSLPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            // The cast holds because UseSSL is declared as bool with a default of false, so
            // newValue is never null here.
            control.switchUseSSL.IsOn = (bool)newValue!;
        }
    }
    private static void ConnectionSecurityPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.comboboxConnectionSecurity.Text = newValue as string ?? string.Empty;
        }
    }
    private static void AuthenticationMethodPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is SmtpSettingsControl control)
        {
            control.comboboxAuthenticationMethod.Text = newValue as string ?? string.Empty;
        }
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Getters read straight from the bindable store, so they return whatever the last callback or
    /// handler set, including text typed but not yet saved.
    /// </summary>
    public string ToEmailAddress
    {
        get => (string)GetValue(ToEmailAddressProperty);
        set => SetValue(ToEmailAddressProperty, value);
    }
    public string SmtpUserName
    {
        get => (string)GetValue(SmtpUserNameProperty);
        set => SetValue(SmtpUserNameProperty, value);
    }

    public string SmtpPassword
    {
        get => (string)GetValue(SmtpPasswordProperty);
        set => SetValue(SmtpPasswordProperty, value);
    }

    public string SmtpPort
    {
        get => (string)GetValue(SmtpPortProperty);
        set => SetValue(SmtpPortProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value); 
    }

    public string ServerName
    {
        get => (string)GetValue(ServerNameProperty);
        set => SetValue(ServerNameProperty, value);
    }

    public string FromEmailAddress
    {
        get => (string)GetValue(FromEmailAddressProperty);
        set => SetValue(FromEmailAddressProperty, value);
    }
    public bool UseSSL
    {
        get => (bool)GetValue(UseSSLProperty);
        set => SetValue(UseSSLProperty, value);
    }

    public string ConnectionSecurity
    {
        get => (string)GetValue(ConnectionSecurityProperty);
        set => SetValue(ConnectionSecurityProperty, value);
    }

    public string AuthenticationMethod
    {
        get => (string)GetValue(AuthenticationMethodProperty);
        set => SetValue(AuthenticationMethodProperty, value);
    }
    #endregion

    /// <summary>
    /// Reads the setting stored under "SMTPEmailSettings" and, when one exists, pushes each field
    /// through its property so the callbacks fill in the controls.
    /// </summary>
    async Task GetSettings()
    {
        var databaseSmtpSettings = await App.Engine.Database.LoadSetting("SMTPEmailSettings");
        // A RowGuid of Guid.Empty is treated as no stored row. The properties then keep their
        // defaults of empty strings and UseSSL false, and the port stays blank.
        if(Guid.Empty != databaseSmtpSettings.RowGuid)
        {
            // A JSON body that deserializes to null falls back to a fresh model instead of failing
            // on the assignments below.
            var smtpSettings = JsonConvert.DeserializeObject<SMTPEmailSettingsModel>(databaseSmtpSettings.Value) ?? new SMTPEmailSettingsModel();
            SmtpUserName = smtpSettings.Username;
            SmtpPassword = smtpSettings.Password;
            AuthenticationMethod = smtpSettings.AuthenticationMethod;
            ConnectionSecurity = smtpSettings.ConnectionSecurity;
            // UseSSL is assigned before SmtpPort. If changing the toggle runs its state handler
            // and resets the port to 587 or 25, the stored port assigned a few lines later
            // replaces it.
            UseSSL = smtpSettings.UseSSL;
            FromEmailAddress = smtpSettings.FromEmailAddress;
            ServerName = smtpSettings.ServerName;
            Description = smtpSettings.Description;
            SmtpPort = smtpSettings.SmtpPort;
            ToEmailAddress = smtpSettings.ToEmailAddress;

            // A missing port is filled in from the SSL flag: with UseSSL true the port becomes
            // "587", and with false it becomes "25". These are the same values the switch handler
            // uses.
            if (string.IsNullOrWhiteSpace(SmtpPort))
            {
                SmtpPort = UseSSL == true ? "587" : "25";
            }
        }
    }

    /// <summary>
    /// Saves what the properties hold now, not what was loaded. Because every handler writes to its
    /// property on each change, this matches the controls.
    /// </summary>
    public async Task Save()
    {
        var smtpSettings = new SMTPEmailSettingsModel
        {
            Username = SmtpUserName,
            Password = SmtpPassword,
            AuthenticationMethod = AuthenticationMethod,
            ConnectionSecurity = ConnectionSecurity,
            UseSSL = UseSSL,
            FromEmailAddress = FromEmailAddress,
            ServerName = ServerName,
            Description = Description,
            SmtpPort = SmtpPort,
            ToEmailAddress = ToEmailAddress
        };

        // The whole model is serialized into one string under the key that GetSettings reads, so
        // both methods must keep the same key and model type.
        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "SMTPEmailSettings",
            Value = JsonConvert.SerializeObject(smtpSettings)
        }, false);
    }

    /// <summary>
    /// Returns the result frame to its neutral state: hidden, light green and without text. The
    /// edit handlers call it so that a shown Success or Failed never refers to settings that have
    /// since changed.
    /// </summary>
    public void ResetTestResults()
    {
        frameSendResults.IsVisible = false;
        frameSendResults.BackgroundColor = Colors.LightGreen;
        labelSendResults.Text = string.Empty;
    }

    async Task SendTestEmail()
    {
        // Saving first makes the stored setting match the form at the moment of the test.
        await Save();

        // The frame is shown before sending, still in the colour left by the last reset, and the
        // outcome is filled in later.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            frameSendResults.IsVisible = true;
        });

        var engine = new MailEngine();

        var errorMessage = string.Empty;

        // The message goes only to ToEmailAddress, with a fixed subject and the HTML body format.
        var testMailResult = await engine.SendMessage(new BrivevioEmailMessage()
        {
            Subject = "PrinoVex e-mail test",
            Body = "TESTDSV basis administratie ",
            To = new List<string>() { ToEmailAddress },
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        }, string.Empty, "SMTP");

        // SendMessage reports failure as false rather than by throwing, so the details come from
        // getLastError.
        if(false == testMailResult)
        {
            var error = await engine.getLastError();

            // Example: an error "Auth failed" with inner "Bad credentials" gives "Something went
            // wrong. E-mail not send. Message: Auth failed( Inner exception: Bad credentials )".
            errorMessage = "Something went wrong. E-mail not send. Message: " + error.Message;

            if (null != error.InnerException)
            {
                errorMessage += "( Inner exception: " + error.InnerException.Message + " )";
            }

            // The alert is awaited first, so the frame turns red and reads Failed only after the
            // user closes the alert.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await App.Page.DisplayAlertAsync("Error", errorMessage, "Okay");
                frameSendResults.BackgroundColor = Colors.Red;
                labelSendResults.Text = "Failed";
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                frameSendResults.BackgroundColor = Colors.Green;
                labelSendResults.Text = "Success";
            });
        }
    }

    private void EntryDescription_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // A sender that is not an Entry throws from inside the event handler. Each handler below
        // uses the same guard for its own control type.
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        // Writing the property triggers its callback, which sets the entry to the same text. The
        // entry sees no change, so no second TextChanged fires.
        Description = control.Text;
        ResetTestResults();
    }

    private void EntryServerName_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        ServerName = control.Text;
        ResetTestResults();
    }


    private void EntrySmtpPort_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        SmtpPort = control.Text;
        ResetTestResults();
    }

    /// <summary>
    /// Turning SSL on or off also overwrites the port with 587 or 25, replacing a port the user
    /// typed.
    /// </summary>
    private void SwitchUseSSL_StateChanged(object? sender, Syncfusion.Maui.Buttons.SwitchStateChangedEventArgs e)
    {
        if (sender is not SfSwitch control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }

        var isOn = control.IsOn;
        // IsOn is nullable, and a null state leaves the SSL flag, the port and the shown result as
        // they were.
        if (isOn.HasValue)
        {
            UseSSL = isOn.Value;
            if (UseSSL)
            {
                SmtpPort = "587";
            }
            else
            {
                SmtpPort = "25";
            }
            ResetTestResults();
        }
    }

    private void ComboboxConnectionSecurity_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (sender is not SfComboBox control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        // The combo box's Text is taken as the value, so what gets stored is the displayed text
        // rather than a selected item object.
        ConnectionSecurity = control.Text;
        ResetTestResults();
    }

    private void ComboboxAuthenticationMethod_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (sender is not SfComboBox control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        AuthenticationMethod = control.Text;
        ResetTestResults();
    }

    private void EntryFromEmailAddress_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        // This handler updates only the property and leaves any shown test result in place.
        FromEmailAddress = control.Text;
    }

    private void EntrySmtpUserName_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Same guard as the other handlers, written as a null-coalescing throw: a sender of
        // another type makes the cast yield null, which throws.
        var control = sender as Entry ?? throw new ArgumentException("Control is null.");
        SmtpUserName = control.Text;
        ResetTestResults();
    }

    private void EntrySmtpPassword_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        SmtpPassword = control.Text;
        ResetTestResults();
    }

    private void entryToEmailAddress_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not Entry control)
        {
            throw new ArgumentException("Null value detected in: " + MethodBase.GetCurrentMethod()?.Name);
        }
        ToEmailAddress = control.Text;
        ResetTestResults();
    }

    /// <summary>
    /// Event handlers must return void, so the save-and-send sequence is awaited inside an async
    /// void method.
    /// </summary>
    private async void ButtonSendTestEmail_Clicked(object? sender, EventArgs e)
    {
        await SendTestEmail();
    }
}
