/*
 * Numeric keypad control. Each digit button stores its digit in a two-way bindable property and
 * appends it to the entry held in App.Engine.HadFocus. The backspace button trims that entry's
 * last character. Both buttons then return focus to that entry and notify private subscribers.
 */
using Microsoft.Maui.Controls;
using PrinoVex.CustomControls;

namespace PrinoVex.Controls;

public partial class NumericHorizontalControl
{
    public delegate void OnKeyPressedHandler(NumericHorizontalControl source, int number);
    private event OnKeyPressedHandler OnKeyPressed;

    public delegate void OnBackSpaceHandler(NumericHorizontalControl source, EventArgs eventArgs);
    private event OnBackSpaceHandler OnBackSpace;

    public static readonly BindableProperty KeyPadNumberProperty =
        BindableProperty.Create("KeyPadNumber", typeof(int), typeof(NumericHorizontalControl),
            propertyChanged: KeyPadNumberPropertyChanged, defaultValue: 0, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Tells the subscribers which number key was pressed.
    /// </summary>
    private static void KeyPadNumberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (NumericHorizontalControl)bindable;
        control.OnKeyPressed?.Invoke(control, (int)newValue);
    }

    public NumericHorizontalControl()
    {
        InitializeComponent();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // Each button's Text must be a digit string, because int.Parse throws otherwise.
        KeyPadNumber = int.Parse(((Button)sender).Text);

        if (App.Engine.HadFocus is BrivevioEntry text)
            text.Text += ((Button)sender).Text;

        // Refocuses the entry, since tapping the button may have taken focus from it.
        if (App.Engine.HadFocus is BrivevioEntry entry)
            entry!.Focus();
    }

    private void ButtonBackSpace_Clicked(object sender, EventArgs e)
    {
        if (App.Engine.HadFocus is BrivevioEntry text)
            text.Text = text.Text.Length > 0 ? text.Text[..^1] : string.Empty;

        OnBackSpace?.Invoke(this, EventArgs.Empty);
        
        if (App.Engine.HadFocus is BrivevioEntry entry)
            entry!.Focus();

    }

    private int KeyPadNumber
    {
        get => (int)GetValue(KeyPadNumberProperty);
        set
        {
            SetValue(KeyPadNumberProperty, value);
            // The setter raises the event itself, so pressing the same digit twice still notifies
            // subscribers, even though the bindable property's change callback is skipped when the
            // value is unchanged.
            OnKeyPressed?.Invoke(this, value);
        }
    }
}
