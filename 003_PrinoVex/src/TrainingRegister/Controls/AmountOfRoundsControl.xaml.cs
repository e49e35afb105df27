/*
 * Lets the user pick a round count from fourteen numbered buttons or a custom amount entry, and
 * raises AmountOfRounds with that count. Each button click goes through SetButtonHighlight, which
 * keeps at most one button bordered in green, hides the custom entry while a button is selected,
 * and shows sign-out. Clicking the selected button again clears the selection and raises nothing.
 * ButtonSignOutIsVisible is a two-way bindable property, so a page bound to it follows sign-out
 * visibility. The sign-out button raises SignOut.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using PrinoVex.GunCage.Controls;

namespace PrinoVex.TrainingRegister.Controls;

public partial class AmountOfRoundsControl : Grid
{
    #region Handlers
    /// <summary>
    /// The amount is the parsed integer, or -1 when the button text or custom entry text does not
    /// parse.
    /// </summary>
    public delegate void AmountOfRoundsHandler(AmountOfRoundsControl source, int amount);
    public delegate void SignOutHandler(AmountOfRoundsControl source, EventArgs eventArgs);
    #endregion

    #region Fields

    private readonly ILogger<AmountOfRoundsControl> _Log;
    #endregion

    #region Event handlers

    public event AmountOfRoundsHandler AmountOfRounds;

    public event SignOutHandler SignOut;
    #endregion

    /// <summary>
    /// Registered under the same name as the CLR wrapper below with a default of false. TwoWay
    /// means the visibility the control sets pushes back to any bound source.
    /// </summary>
    public static readonly BindableProperty SignOutIsVisibleProperty = BindableProperty.Create(
        "ButtonSignOutIsVisible",
        typeof(bool),
        typeof(AmountOfRoundsControl), 
        false,
        BindingMode.TwoWay);

    public bool ButtonSignOutIsVisible
    {
        get => (bool)GetValue(SignOutIsVisibleProperty);
        set => SetValue(SignOutIsVisibleProperty, value);
    }

    public AmountOfRoundsControl()
    {
        InitializeComponent();
        // Falls back to NullLogger when there is no current platform application or no registered
        // logger, so later _Log calls need no null checks.
        _Log = IPlatformApplication.Current?.Services.GetService<ILogger<AmountOfRoundsControl>>()
            ?? NullLogger<AmountOfRoundsControl>.Instance;
    }

    /// <summary>
    /// Clears only the button borders; it does not change custom entry visibility or
    /// ButtonSignOutIsVisible.
    /// </summary>
    public void Reset()
    {
        ResetToDefault();
    }

    /// <summary>
    /// A border width of 4 is the selection marker that SetButtonHighlight tests, so setting width
    /// 0 here is what deselects a button.
    /// </summary>
    private void ResetToDefault()
    {
        ButtonAmount1.BorderWidth = 0;
        ButtonAmount1.BorderColor = null;
        ButtonAmount2.BorderWidth = 0;
        ButtonAmount2.BorderColor = null;
        ButtonAmount3.BorderWidth = 0;
        ButtonAmount3.BorderColor = null;
        ButtonAmount4.BorderWidth = 0;
        ButtonAmount4.BorderColor = null;
        ButtonAmount5.BorderWidth = 0;
        ButtonAmount5.BorderColor = null;
        ButtonAmount6.BorderWidth = 0;
        ButtonAmount6.BorderColor = null;
        ButtonAmount7.BorderWidth = 0;
        ButtonAmount7.BorderColor = null;
        ButtonAmount8.BorderWidth = 0;
        ButtonAmount8.BorderColor = null;
        ButtonAmount9.BorderWidth = 0;
        ButtonAmount9.BorderColor = null;
        ButtonAmount10.BorderWidth = 0;
        ButtonAmount10.BorderColor = null;
        ButtonAmount11.BorderWidth = 0;
        ButtonAmount11.BorderColor = null;
        ButtonAmount12.BorderWidth = 0;
        ButtonAmount12.BorderColor = null;
        ButtonAmount13.BorderWidth = 0;
        ButtonAmount13.BorderColor = null;
        ButtonAmount14.BorderWidth = 0;
        ButtonAmount14.BorderColor = null;
    }

    private void SetButtonHighlight(int buttonNumber, Button button)
    {
        // The state must be read before ResetToDefault, which clears every border including this
        // one. In the other order every click would look like a new selection.
        bool isHighlighted = button.BorderWidth == 4;
        ResetToDefault();

        if (isHighlighted)
        {
            button.BorderWidth = 0;
            button.BorderColor = null;
            // Deselecting brings back the custom amount entry and hides sign-out; no amount is
            // reported, since the page takes each report as the chosen count.
            CustomAmmunitionAmountCtrl.IsVisible = true;
            ButtonSignOutIsVisible = false;
            return;
        }
        else
        {
            // The button that was clicked is the only one left highlighted, because ResetToDefault
            // has just cleared the rest.
            button.BorderWidth = 4;
            button.BorderColor = Colors.Green;
            CustomAmmunitionAmountCtrl.IsVisible = false;
            ButtonSignOutIsVisible = true;
        }

        // Text "12" reports 12. Empty or non-numeric text makes int.Parse throw, which is logged,
        // and -1 is reported instead.
        int amount = -1;
        try
        {
            amount = int.Parse(button.Text);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
        }

        // Reached only when a button becomes selected, since deselection returned earlier.
        AmountOfRounds?.Invoke(this, amount);
    }

    private void ButtonAmount1_Clicked(object sender, EventArgs e)
    {
        // If the sender is not a Button, a new detached Button is used. Its text does not parse,
        // so -1 is reported.
        SetButtonHighlight(1, sender as Button ?? new Button());
    }

    private void ButtonAmount2_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(2, sender as Button ?? new Button());
    }

    private void ButtonAmount3_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(3, sender as Button ?? new Button());
    }

    private void ButtonAmount4_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(4, sender as Button ?? new Button());
    }

    private void ButtonAmount5_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(5, sender as Button ?? new Button());
    }

    private void ButtonAmount6_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(6, sender as Button ?? new Button());
    }

    private void ButtonAmount7_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(7, sender as Button ?? new Button());
    }

    private void ButtonAmount8_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(8, sender as Button ?? new Button());
    }

    private void ButtonAmount9_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(9, sender as Button ?? new Button());
    }

    private void ButtonAmount10_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(10, sender as Button ?? new Button());
    }

    private void ButtonAmount11_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(11, sender as Button ?? new Button());
    }

    private void ButtonAmount12_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(12, sender as Button ?? new Button());
    }

    private void ButtonAmount13_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(13, sender as Button ?? new Button());
    }

    private void ButtonAmount14_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight(14, sender as Button ?? new Button());
    }

    /// <summary>
    /// Reads CustomAmmunitionAmountCtrl.Text rather than the event's string argument. It does not
    /// reset button borders, and it reports -1 when the text is not an integer.
    /// </summary>
    private void CustomAmmunitionAmountCtrl_OnAmountChanged(CustomAmmunitionAmountControl source, string eventArgs)
    {
        ButtonSignOutIsVisible = true;

        int amount = -1;
        try
        {
            amount = int.Parse(CustomAmmunitionAmountCtrl.Text);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
        }

        AmountOfRounds?.Invoke(this, amount);
    }

    private void ButtonSignOut_Clicked(object sender, EventArgs e)
    {
        // Raised with null event args, so handlers must not dereference eventArgs.
        SignOut?.Invoke(this, null);
    }
}
