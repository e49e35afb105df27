/*
 * A reusable view for entering a PIN: the PinCode bindable property keeps the typed text in sync
 * two-way, and the submit button hides the keyboard and then raises OnPinCodeSubmitted.
 */
using CommunityToolkit.Maui.Core.Platform;
using PrinoVex.CustomControls;

namespace PrinoVex.ControlsMobile;

public partial class PinCodeEntry : ContentView
{
    public delegate void PinCodeSubmittedHandler(PinCodeEntry source, EventArgs args);
    /// <summary>
    /// The event arguments carry nothing, so handlers read the entered value from the PinCode
    /// property of the source argument.
    /// </summary>
    public event PinCodeSubmittedHandler? OnPinCodeSubmitted;

    // the bindable property
    public static readonly BindableProperty PinCodeProperty = BindableProperty.Create(nameof(PinCode), typeof(string), typeof(PinCodeEntry), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: PinCodePropertyChanged);

    private static void PinCodePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not PinCodeEntry pinCodeEntry)
            return;

        // get the new value
        var pinCode = newValue as string;
        // The new value is converted with "as string", so a null or non-string value is written
        // back as an empty string and PinCode never hands null to readers.
        pinCodeEntry.PinCode = pinCode ?? string.Empty;
    }

    // this mimics the property value in the pure maui sense
    public string PinCode
    {
        get => (string)GetValue(PinCodeProperty);
        set => SetValue(PinCodeProperty, value);
    }

    public PinCodeEntry()
    {
        InitializeComponent();
    }

    private async void ButtonSubmitPinCode_Clicked(object sender, EventArgs e)
    {
        // Awaited before the event is raised, so subscribers run only after the keyboard hide has
        // finished.
        await KeyboardExtensions.HideKeyboardAsync(EntryPinCode, CancellationToken.None);
        OnPinCodeSubmitted?.Invoke(this, EventArgs.Empty);
    }
}
