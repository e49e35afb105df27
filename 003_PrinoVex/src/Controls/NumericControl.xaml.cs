/*
 * A numeric keypad: each digit button stores its digit in the two-way bindable KeyPadNumber, whose
 * change callback raises OnKeyPressed, and appends the digit to the BrivevioEntry held in
 * App.Engine.HadFocus, then refocuses it. Backspace raises OnBackSpace and trims that entry.
 */
using PrinoVex.CustomControls;

namespace PrinoVex.Controls;

public partial class NumericControl : ContentView
{
    public delegate void OnKeyPressedHandler(NumericControl source,int number);
    public delegate void OnBackSpaceHandler(NumericControl source, EventArgs eventArgs);

    public event OnKeyPressedHandler? OnKeyPressed;
    public event OnBackSpaceHandler? OnBackSpace;
    /// <summary>
    /// Default is 0; the change callback runs only when the value differs, so pressing the same
    /// digit twice raises OnKeyPressed once.
    /// </summary>
    public static readonly BindableProperty KeyPadNumberProperty = BindableProperty.Create(nameof(KeyPadNumber), typeof(int), typeof(NumericControl),0, BindingMode.TwoWay,null, KeyPadNumberPropertyChanged);

    public int KeyPadNumber
    {
        get => (int)GetValue(KeyPadNumberProperty);
        set => SetValue(KeyPadNumberProperty, value);
    }

    public NumericControl()
    {
        InitializeComponent();
    }

    private void Button_Clicked(object? sender, EventArgs e)
    {
        // The button caption must parse as an integer, or int.Parse throws before any entry is
        // changed.
        KeyPadNumber = int.Parse(((Button)sender).Text);
        BrivevioEntry? ent = App.Engine.HadFocus as BrivevioEntry;
        if (ent != null)
        {
            ent.Text += ((Button)sender).Text;
            if (App.Engine.HadFocus is BrivevioEntry entry)
                entry.Focus();
        }
    }

    private static void KeyPadNumberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((NumericControl)bindable).KeyPressedProc((int)newValue);
    }

    void KeyPressedProc(int num)
    {
        SetValue(KeyPadNumberProperty, num);
        if (OnKeyPressed != null)
        {
            OnKeyPressed (this, num);
        }
    }

    void ButtonBackSpace_Clicked(object? sender, EventArgs e)
    {
        if (OnBackSpace != null)
        {
            // Raised first, even when no entry had focus.
            OnBackSpace (this, EventArgs.Empty);
        }
        BrivevioEntry? ent = App.Engine.HadFocus as BrivevioEntry;
        if (ent != null)
        {
            // Drops the final character, so "123" becomes "12"; an empty entry stays empty.
            ent.Text = ent.Text.Length > 0 ? ent.Text[..^1] : string.Empty;
            if (App.Engine.HadFocus is BrivevioEntry entry)
                entry.Focus();
        }
    }
}
