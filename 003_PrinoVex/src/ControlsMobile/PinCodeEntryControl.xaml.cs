/*
 * Two-way-bindable PIN text view whose submit handler dismisses the keyboard of EntryPinCode and
 * then raises PinCodeSubmitted with empty arguments, so listeners read PinCode from the source
 * control.
 */
using System;
using System.Threading;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace PrinoVex.ControlsMobile;
public partial class PinCodeEntryControl : ContentView {
    public event PinCodeSubmittedHandler? PinCodeSubmitted;
    public delegate void PinCodeSubmittedHandler(PinCodeEntryControl source, EventArgs args);

    public static readonly BindableProperty PinCodeProperty =
      BindableProperty.Create(nameof(PinCode), typeof(string), typeof(PinCodeEntryControl), string.Empty, BindingMode.TwoWay, null, PinCodePropertyChanged);
    public string PinCode {
      get => (string)GetValue(PinCodeProperty);
      set => SetValue(PinCodeProperty, value);
    }

    public PinCodeEntryControl() {
      InitializeComponent();
    }

    /// <summary>
    /// Writes the new value back through PinCode, replacing a null with an empty string so readers
    /// never see null.
    /// </summary>
    protected static void PinCodePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
      if(bindable is PinCodeEntryControl ctrl) ctrl.PinCode = newValue as string ?? string.Empty;
    }

    private async void ButtonSubmitPinCode_Clicked(object sender, EventArgs e) {
      // The keyboard is hidden and awaited before the event fires, so handlers run after it is
      // dismissed.
      await EntryPinCode.HideKeyboardAsync(CancellationToken.None);
      PinCodeSubmitted?.Invoke(this, EventArgs.Empty);
    }

}
