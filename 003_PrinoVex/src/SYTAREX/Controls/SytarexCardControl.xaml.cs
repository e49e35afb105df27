/*
 * Declares the state of a .NET MAUI card view: bindable properties for member data, a shopping
 * basket, several row identifiers, a sale mode flag and a visibility flag, plus a load lock, a
 * button list and a completion flag. Every property binds two-way by default and sends its changes
 * to a static callback, and SytarexCardRowGuid and CaliberRowGuid share one callback.
 */
using PrinoVex.CustomControls;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Popup;
using Label = Microsoft.Maui.Controls.Label;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    private bool _CardCompleted = false;
    private readonly List<BrivevioButton> _SytarexButtons;
    /// <summary>
    /// An initial and maximum count of one lets only one caller hold it at a time, and a release
    /// without a matching wait throws SemaphoreFullException.
    /// </summary>
    private readonly SemaphoreSlim _SempaphoreSlim_Load = new(1,1);

    #region Bindable Properties

    /// <summary>
    /// The default MemberData is created once, when the property is registered, so every control
    /// without its own value shares that one instance. GunCageShoppingBasketProperty's default
    /// basket works the same way.
    /// </summary>
    public static readonly BindableProperty MemberDataProperty =
        BindableProperty.Create(nameof(MemberData), typeof(MemberData), typeof(SytarexCardControl),
            propertyChanged: MemberDataPropertyChanged, defaultValue: new MemberData(),
            defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create(
        nameof(GunCageShoppingBasket), typeof(GunCageShoppingBasketModel), typeof(SytarexCardControl),
        propertyChanged: OnShoppingBasketChanged, defaultValue: new GunCageShoppingBasketModel(),
        defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Identifier properties start at Guid.Empty and keep it until a binding or caller assigns
    /// another value.
    /// </summary>
    public static readonly BindableProperty MemberDataRowGuidProperty =
        BindableProperty.Create(nameof(MemberDataRowGuid), typeof(Guid), typeof(SytarexCardControl),
            propertyChanged: OnMemberDataRowGuidChanged, defaultValue: Guid.Empty,
            defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty SytarexCardRowGuidProperty = BindableProperty.Create(nameof(SytarexCardRowGuid),
        typeof(Guid), typeof(SytarexCardControl), propertyChanged: OnBindablePropertyChanged, defaultValue: Guid.Empty,
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty SytarexTypeRowGuidProperty = BindableProperty.Create(nameof(SytarexTypeRowGuid),
        typeof(Guid), typeof(SytarexCardControl), propertyChanged: SytarexTypeRowGuidPropertyChanged, defaultValue: Guid.Empty,
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty CaliberRowGuidProperty = BindableProperty.Create(nameof(CaliberRowGuid),
        typeof(Guid), typeof(SytarexCardControl), propertyChanged: OnBindablePropertyChanged, defaultValue: Guid.Empty,
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty SaleModeProperty = BindableProperty.Create(nameof(SaleMode), typeof(bool),
        typeof(SytarexCardControl), propertyChanged: OnCardPropertyChanged, defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty ShowProperty = BindableProperty.Create(nameof(Show), typeof(bool),
        typeof(SytarexCardControl), propertyChanged: ShowPropertyChanged, defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

    #endregion

    #region Events

    /// <summary>
    /// Handlers take no arguments, so subscribers learn only that something changed, not what.
    /// </summary>
    public delegate void OnItemsChangedHandler();

    /// <summary>
    /// The event is null until a handler subscribes, so raising it needs a null check.
    /// </summary>
    public event OnItemsChangedHandler NotifyCollectionsChanged;

    #endregion

    private MemberData _DataAvailable; // MemberData
    private MemberData DataAvailable => _DataAvailable;
}
