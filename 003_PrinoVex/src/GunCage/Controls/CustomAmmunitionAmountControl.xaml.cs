/*
 * A MAUI content view for typing an amount: the entry's text-change handler forwards each new
 * string through the AmountChanged event, while a keyboard button toggles a numeric control and
 * focusing the entry shows it. Text is a two-way bindable property whose change callback does
 * nothing.
 */
using System;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage.Controls;

public partial class CustomAmmunitionAmountControl : ContentView 
{
	public delegate void OnAmountChangedHandler(CustomAmmunitionAmountControl source, string e); 

    /// <summary>
    /// Backing delegate for AmountChanged; it stays null until a handler is added, hence the
    /// null-conditional invoke.
    /// </summary>
    OnAmountChangedHandler? AmountChangedTv;

    public event OnAmountChangedHandler AmountChanged
    {
        add => AmountChangedTv += value; 
        remove => AmountChangedTv -= value;
    }

    /// <summary>
    /// Bindable textproperty
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomAmmunitionAmountControl),
       defaultValue: "", defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: TextPropertyChanged);
    // get or set text ptoperty value
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public CustomAmmunitionAmountControl()
	{
		InitializeComponent();
	}

    private void EntryAmount_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Passes only the new text, not the old one; with no subscribers nothing happens.
        AmountChangedTv?.Invoke(this, e.NewTextValue);
    }
    
    /// <summary>
    /// Toggles, so a second click hides the numeric control again, whereas focusing the entry only
    /// ever shows it.
    /// </summary>
    private void ButtonKeyboard_Clicked(object? sender, EventArgs e)
    {
        // show hide number control
        NumericCtrl.IsVisible = !NumericCtrl.IsVisible;
    }

    private void EntryAmount_Focused(object? sender, FocusEventArgs e)
    {
        // show number control
        NumericCtrl.IsVisible = true;
    }

    private static void TextPropertyChanged(BindableObject op, object old, object newValue)
    {
    }
}
