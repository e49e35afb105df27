/*
 * A MAUI view that tracks a bound shopping basket and exposes a bindable flag for showing a
 * go-to-checkout button. Assigning a non-null basket subscribes the view to the basket's
 * OnMemberChanged event. Each change then sets ButtonGoToCheckoutIsVisible from the basket's
 * MemberRowGuid. The click handler hands checkout off to the menu control bound through MenuCtrl.
 */
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using Microsoft.Maui.Controls;
using System;

namespace PrinoVex.GunCage.Controls;

public partial class QuickLinkCheckoutControl : ContentView
{
    public static readonly BindableProperty GunCageShoppingBasketProperty =
        BindableProperty.Create("GunCageShoppingBasket", typeof(GunCageShoppingBasketModel), typeof(QuickLinkCheckoutControl), null, BindingMode.OneWay,
            null, GunCageShoppingBasketPropertyChanged, null, null, null);

    private static void GunCageShoppingBasketPropertyChanged(BindableObject bindable, object oldValue, object? newValue)
    {
        // Only a non-null basket gets the handler attached; assigning null changes no wiring. The
        // handler reads the property rather than newValue, which works because the new value is
        // already stored when this callback runs.
        if(bindable is QuickLinkCheckoutControl quickLinkCheckoutControl && newValue is GunCageShoppingBasketModel)
        {
            quickLinkCheckoutControl.GunCageShoppingBasket.OnMemberChanged += quickLinkCheckoutControl.GunCageShoppingBasket_OnMemberChanged; 
        }      
    }

    public QuickLinkCheckoutControl()
	{
        InitializeComponent();
	}

    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get { return (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty); }
        set { SetValue(GunCageShoppingBasketProperty, value); }
    }
    /// <summary>
    /// Registered under the name "MenuCtrl", and its change callback does nothing.
    /// </summary>
    public static readonly BindableProperty MenuControlProperty =
        BindableProperty.Create("MenuCtrl", typeof(PrinoVex.TrainingRegister.Controls.MenuControl), typeof(QuickLinkCheckoutControl), null, BindingMode.OneWay,
            null, MenuControlPropertyChanged, null, null, null);

    private static void MenuControlPropertyChanged(BindableObject bindable, object oldValue, object? newValue)
    {
    }

    public PrinoVex.TrainingRegister.Controls.MenuControl MenuCtrl
    {
        get { return (PrinoVex.TrainingRegister.Controls.MenuControl)GetValue(MenuControlProperty); }
        set { SetValue(MenuControlProperty, value); }
    }

    /// <summary>
    /// Defaults to false, and assigning a basket does not recompute it, so it keeps its current
    /// value until the first OnMemberChanged event arrives.
    /// </summary>
    public static readonly BindableProperty ButtonGoToCheckoutIsVisibleProperty =
        BindableProperty.Create("ButtonGoToCheckoutIsVisible", typeof(bool), typeof(QuickLinkCheckoutControl), false, BindingMode.OneWay);

    public bool ButtonGoToCheckoutIsVisible
    {
        get { return (bool)GetValue(ButtonGoToCheckoutIsVisibleProperty); }
        set { SetValue(ButtonGoToCheckoutIsVisibleProperty, value); }
    }

    /// <summary>
    /// Visibility is recomputed from the basket's current member guid, and Guid.Empty hides the
    /// button.
    /// </summary>
    private void GunCageShoppingBasket_OnMemberChanged(GunCageShoppingBasketModel source, EventArgs args)
    {
        ButtonGoToCheckoutIsVisible = GunCageShoppingBasket.MemberRowGuid != Guid.Empty;
    }

    private void ButtonGoToCheckout_Clicked(object sender, EventArgs e)
    {
        // Checkout is handed to the bound menu control, so MenuCtrl must be set before the button
        // is clicked.
        MenuCtrl.Submit();
    }
}
