/*
 * Exposes the card's inputs as ordinary C# properties backed by the MAUI bindable property system:
 * each getter reads through GetValue and each setter writes through SetValue on its matching
 * property field, so values set in XAML, by binding or in code share one store and its change
 * notifications.
 */
using PrinoVex.Models;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    #region BindableProperty
    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        // GetValue returns object, so the getter casts to the model type; a stored value of
        // another type makes this cast throw.
        get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        set => SetValue(GunCageShoppingBasketProperty, value);
    }

    public bool SaleMode
    {
        // Unboxes the stored object; this succeeds only for a boxed bool.
        get => (bool)GetValue(SaleModeProperty);
        set => SetValue(SaleModeProperty, value);
    }

    public System.Guid SytarexCardRowGuid
    {
        get => (System.Guid)GetValue(SytarexCardRowGuidProperty);
        set => SetValue(SytarexCardRowGuidProperty, value);
    }

    public MemberData MemberData
    {
        get => (MemberData)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    public System.Guid MemberDataRowGuid
    {
        get => (System.Guid)GetValue(MemberDataRowGuidProperty);
        set => SetValue(MemberDataRowGuidProperty, value);
    }

    public System.Guid SytarexTypeRowGuid
    {
        get => (System.Guid)GetValue(SytarexTypeRowGuidProperty);
        set => SetValue(SytarexTypeRowGuidProperty, value);
    }

    public System.Guid CaliberRowGuid
    {
        get => (System.Guid)GetValue(CaliberRowGuidProperty);
        set => SetValue(CaliberRowGuidProperty, value);
    }

    public bool Show
    {
        get => (bool)GetValue(ShowProperty);
        set => SetValue(ShowProperty, value);
    }

    #endregion
}
