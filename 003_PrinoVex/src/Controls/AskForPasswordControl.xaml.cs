/*
 * Prompts for a system administrator password and notifies subscribers only when it is long
 * enough. The Password bindable property can be written from outside or by the control itself.
 * When it changes to or from an empty value, the new value is passed to the child
 * SysAdminPasswordCtrl. OnSubmit rejects a Password shorter than 10 characters by setting
 * ErrorMessage, opening the error popup and clearing Password; otherwise it raises OnPassword.
 */
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Popup;

namespace PrinoVex.Controls;

/// <summary>
/// Provides a control for prompting and validating a system administrator password, including error display and
/// password-submitted notifications.
/// </summary>
public partial class AskForPasswordControl : ContentView
{
    private readonly ILogger<AskForPasswordControl> _Logger;
    public delegate void OnPasswordHandler(AskForPasswordControl source, EventArgs e);

    /// <summary>
    /// Backing delegate for the OnPassword event: its accessors combine and remove handlers here,
    /// and OnSubmit invokes it.
    /// </summary>
    OnPasswordHandler? PasswordHandler;
    /// <summary>
    /// Defaults to OneWayToSource, so a binding carries values from this control to the bound
    /// source rather than the reverse.
    /// </summary>
    public static readonly BindableProperty PasswordProperty = BindableProperty.Create(nameof(Password), typeof(string), typeof(AskForPasswordControl),
        defaultValue: null,
        propertyChanged: PasswordPropertyChanged,
        defaultBindingMode: BindingMode.OneWayToSource);

    public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(AskForPasswordControl),
        defaultValue: null,
        propertyChanged: ErrorMessagePropertyChanged,
        defaultBindingMode: BindingMode.OneWayToSource);

    #region properties corresponding to Bindable Properties

    public string Password
    {
        get => (string)GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }
    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    #endregion

    #region event management
    public event OnPasswordHandler? OnPassword
    {
        add => PasswordHandler = (OnPasswordHandler?)Delegate.Combine(PasswordHandler, value);
        remove => PasswordHandler = (OnPasswordHandler?)Delegate.Remove(PasswordHandler, value);
    }
    #endregion

    public AskForPasswordControl()
	{
		InitializeComponent();
    }
    public AskForPasswordControl(ILogger<AskForPasswordControl> Logger)
    {
        _Logger = Logger;
        InitializeComponent();
    }
    public AskForPasswordControl(ILoggerFactory loggerFactory)
    {
        _Logger = loggerFactory.CreateLogger<AskForPasswordControl>();
        InitializeComponent();
    }

    static void PasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = bindable as AskForPasswordControl;
        if (control == null)
            return;
        // Forwards only when the value crosses the empty boundary. Going from "abc" to "" clears
        // the child, as the reset in OnSubmit does, while going from "abc" to "abcd" is not
        // forwarded.
        if (string.IsNullOrEmpty(oldValue as string) || string.IsNullOrEmpty(newValue as string))
            control.SysAdminPasswordCtrl.PrePopulatePassword((string)newValue);
    }
    static void ErrorMessagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    void OnSubmit(object? sender, EventArgs e)
    {
        // Null, empty and lengths up to 9 fail; a 10-character password is the shortest accepted.
        if (string.IsNullOrEmpty(Password) || Password.Length < 10)
        {
            ErrorMessage = "Het systeembeheerder's wachtwoord is niet complex / lang genoeg. Probeer opnieuw.";
            SfPopupErrorMessage.IsOpen = true;
            // Clearing fires PasswordPropertyChanged, which passes the empty string to
            // SysAdminPasswordCtrl.
            Password = string.Empty;
        }
        else
        {
            PasswordHandler?.Invoke(this, EventArgs.Empty); // tell the world what we're up to
        }
    }
}
