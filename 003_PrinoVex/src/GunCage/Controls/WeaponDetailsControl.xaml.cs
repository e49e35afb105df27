/*
 * Defines a MAUI content view with two one-way bindable properties, a shopping basket and a
 * selected weapon, which a hosting page sets through bindings.
 */
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponDetailsControl : ContentView
{
    #region BindableProperties
    /// <summary>
    /// Defaults to null, so the getter returns null until a binding or setter supplies a basket.
    /// </summary>
    public static readonly BindableProperty GunCageShoppingBasketProperty =
        BindableProperty.Create(nameof(GunCageShoppingBasket), typeof(GunCageShoppingBasketModel), typeof(WeaponDetailsControl), default(GunCageShoppingBasketModel), BindingMode.OneWay);
    public GunCageShoppingBasketModel? GunCageShoppingBasket
    {
        get => (GunCageShoppingBasketModel) GetValue(GunCageShoppingBasketProperty);
        set => SetValue(GunCageShoppingBasketProperty, value);
    }

    public static readonly BindableProperty SelectedWeaponProperty =
    BindableProperty.Create(nameof(SelectedWeapon), typeof(WeaponsModel), typeof(WeaponDetailsControl), new WeaponsModel(), BindingMode.OneWay);

    public WeaponsModel? SelectedWeapon
    {
        get => (WeaponsModel)GetValue(SelectedWeaponProperty);
        set => SetValue(SelectedWeaponProperty, value);
    }
    #endregion

    #region Constructor
    public WeaponDetailsControl()
    {
        // Builds the view's XAML-defined children.
        InitializeComponent();
    }
    #endregion
}
