/*
 * Exposes a station's type as bindable flags on a content view, along with a busy-indicator title
 * and running state and three visibility switches for bulk actions. Twelve bindable properties are
 * registered, and each has its own changing, changed, coerce and validate callback. Only the
 * changed callbacks of the seven station flags do any work: they pass the flag's name and new
 * value to OnStationTypeChanged. The other callbacks pass values through, accept every value or do
 * nothing, so a value set by a binding or a wrapper is stored as given.
 */
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{

    #region Fields

    /// <summary>
    /// Readonly, so it can only be assigned while the control is being constructed; the static
    /// callbacks below could reach it only through the bindable argument.
    /// </summary>
    private readonly ILogger<StationTypeControl> _logger;

    #endregion

    #region Constructors

    #endregion

    #region Events

    #endregion

    #region Delegates

    #endregion

    #region Enums

    #endregion

    #region Constants

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets whether the station is an attendance kiosk.
    /// </summary>
    public bool IsAttendanceKiosk
    {
        // The property is registered with a false default, so GetValue returns a boxed bool even
        // before anything is set, and the unboxing cast does not throw.
        get => (bool)GetValue(IsAttendanceKioskProperty);
        // Writes through the bindable property system rather than a field, so a real change runs
        // OnIsAttendanceKioskPropertyChanged, and a two-way binding pushes the value back to its
        // source.
        set => SetValue(IsAttendanceKioskProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the station is a gun cage.
    /// </summary>
    public bool IsGunCage
    {
        // Same unboxing as the other flags; an unset control reads false here.
        get => (bool)GetValue(IsGunCageProperty);
        // A change from false to true reaches OnStationTypeChanged under the name IsGunCage;
        // setting the value it already holds does not.
        set => SetValue(IsGunCageProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the station is a payment processor.
    /// </summary>
    public bool IsPaymentProcessor
    {
        // Reads false until a binding or caller sets it, because of the registered default.
        get => (bool)GetValue(IsPaymentProcessorProperty);
        // Registered two-way, so toggling this from the control also updates a bound source
        // property.
        set => SetValue(IsPaymentProcessorProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the upgrade action is visible.
    /// </summary>
    public bool IsUpgradeVisible
    {
        // Unlike the station flags, this value has an empty changed callback, so reading it has no
        // side effects beyond the stored state.
        get => (bool)GetValue(IsUpgradeVisibleProperty);
        // Setting this only updates stored state and bindings; OnIsUpgradeVisiblePropertyChanged
        // is empty, so nothing is forwarded to OnStationTypeChanged.
        set => SetValue(IsUpgradeVisibleProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the station is a workstation.
    /// </summary>
    public bool IsWorkstation
    {
        // Defaults to false like every other flag except IsStandAlone.
        get => (bool)GetValue(IsWorkstationProperty);
        // Routed through SetValue so that OnIsWorkstationPropertyChanged runs when the value
        // really changes.
        set => SetValue(IsWorkstationProperty, value);
    }

    #endregion

    #region Bindable Properties

    /// <summary>
    /// Gets or sets the isAttendanceKiosk.
    /// </summary>
    public static readonly BindableProperty IsAttendanceKioskProperty = BindableProperty.Create(
        nameof(IsAttendanceKiosk), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsAttendanceKioskPropertyChanging, propertyChanged: OnIsAttendanceKioskPropertyChanged, coerceValue: CoerceIsAttendanceKioskProperty, validateValue: ValidateIsAttendanceKioskProperty);

    /// <summary>
    /// Gets or sets the busyIndicatorTitle.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(
        nameof(BusyIndicatorTitle), typeof(string), typeof(StationTypeControl), default, BindingMode.TwoWay, propertyChanging: OnBusyIndicatorTitlePropertyChanging, propertyChanged: OnBusyIndicatorTitlePropertyChanged, coerceValue: CoerceBusyIndicatorTitleProperty, validateValue: ValidateBusyIndicatorTitleProperty);

    /// <summary>
    /// Gets or sets the busyIndicatorRunning.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorRunningProperty = BindableProperty.Create(
        nameof(BusyIndicatorRunning), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnBusyIndicatorRunningPropertyChanging, propertyChanged: OnBusyIndicatorRunningPropertyChanged, coerceValue: CoerceBusyIndicatorRunningProperty, validateValue: ValidateBusyIndicatorRunningProperty);

    /// <summary>
    /// Gets or sets the isCanteen.
    /// </summary>
    public static readonly BindableProperty IsCanteenProperty = BindableProperty.Create(
        nameof(IsCanteen), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsCanteenPropertyChanging, propertyChanged: OnIsCanteenPropertyChanged, coerceValue: CoerceIsCanteenProperty, validateValue: ValidateIsCanteenProperty);

    /// <summary>
    /// Gets or sets the isDeleteAllVisible.
    /// </summary>
    public static readonly BindableProperty IsDeleteAllVisibleProperty = BindableProperty.Create(
        nameof(IsDeleteAllVisible), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsDeleteAllVisiblePropertyChanging, propertyChanged: OnIsDeleteAllVisiblePropertyChanged, coerceValue: CoerceIsDeleteAllVisibleProperty, validateValue: ValidateIsDeleteAllVisibleProperty);

    /// <summary>
    /// Gets or sets the isGunCage.
    /// </summary>
    public static readonly BindableProperty IsGunCageProperty = BindableProperty.Create(
        nameof(IsGunCage), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsGunCagePropertyChanging, propertyChanged: OnIsGunCagePropertyChanged, coerceValue: CoerceIsGunCageProperty, validateValue: ValidateIsGunCageProperty);

    /// <summary>
    /// Gets or sets the isGunCageDisplay.
    /// </summary>
    public static readonly BindableProperty IsGunCageDisplayProperty = BindableProperty.Create(
        nameof(IsGunCageDisplay), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsGunCageDisplayPropertyChanging, propertyChanged: OnIsGunCageDisplayPropertyChanged, coerceValue: CoerceIsGunCageDisplayProperty, validateValue: ValidateIsGunCageDisplayProperty);

    /// <summary>
    /// Gets or sets the isPaymentProcessor.
    /// </summary>
    public static readonly BindableProperty IsPaymentProcessorProperty = BindableProperty.Create(
        nameof(IsPaymentProcessor), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsPaymentProcessorPropertyChanging, propertyChanged: OnIsPaymentProcessorPropertyChanged, coerceValue: CoerceIsPaymentProcessorProperty, validateValue: ValidateIsPaymentProcessorProperty);

    /// <summary>
    /// Gets or sets the isRebuildAllVisible.
    /// </summary>
    public static readonly BindableProperty IsRebuildAllVisibleProperty = BindableProperty.Create(
        nameof(IsRebuildAllVisible), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsRebuildAllVisiblePropertyChanging, propertyChanged: OnIsRebuildAllVisiblePropertyChanged, coerceValue: CoerceIsRebuildAllVisibleProperty, validateValue: ValidateIsRebuildAllVisibleProperty);

    /// <summary>
    /// Gets or sets the isStandAlone.
    /// </summary>
    public static readonly BindableProperty IsStandAloneProperty = BindableProperty.Create(
        nameof(IsStandAlone), typeof(bool), typeof(StationTypeControl), true, BindingMode.Default, propertyChanging: OnIsStandAlonePropertyChanging, propertyChanged: OnIsStandAlonePropertyChanged, coerceValue: CoerceIsStandAloneProperty, validateValue: ValidateIsStandAloneProperty);

    /// <summary>
    /// Gets or sets the isUpgradeVisible.
    /// </summary>
    public static readonly BindableProperty IsUpgradeVisibleProperty = BindableProperty.Create(
        nameof(IsUpgradeVisible), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsUpgradeVisiblePropertyChanging, propertyChanged: OnIsUpgradeVisiblePropertyChanged, coerceValue: CoerceIsUpgradeVisibleProperty, validateValue: ValidateIsUpgradeVisibleProperty);

    /// <summary>
    /// Gets or sets the isWorkstation.
    /// </summary>
    public static readonly BindableProperty IsWorkstationProperty = BindableProperty.Create(
        nameof(IsWorkstation), typeof(bool), typeof(StationTypeControl), false, BindingMode.TwoWay, propertyChanging: OnIsWorkstationPropertyChanging, propertyChanged: OnIsWorkstationPropertyChanged, coerceValue: CoerceIsWorkstationProperty, validateValue: ValidateIsWorkstationProperty);

    #endregion

    #region Attached BindableProperties

    #endregion

    #region Indexers

    #endregion

    #region Methods

    #region Event Handlers

    // A station flag that the user changes is saved at once, that flag alone (OnStationTypeChanged); the other properties only hold a value.
    private static void OnIsStandAlonePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// Every changing callback is empty, so nothing runs before a new value replaces the old one,
    /// and nothing can inspect or block the switch at that point.
    /// </summary>
    private static void OnIsGunCagePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsAttendanceKioskPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsCanteenPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsPaymentProcessorPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsWorkstationPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsGunCageDisplayPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnBusyIndicatorTitlePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnBusyIndicatorRunningPropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsDeleteAllVisiblePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsRebuildAllVisiblePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    private static void OnIsUpgradeVisiblePropertyChanging(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// IsStandAlone is the only property registered with a true default and BindingMode.Default,
    /// which the bindable property system treats as one-way. A fresh control therefore reads as
    /// stand-alone, and its first change, true to false, is what lands here.
    /// </summary>
    private static void OnIsStandAlonePropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsStandAlone), newValue);
    /// <summary>
    /// Changed callbacks run only when the stored value differs from the new one. For example,
    /// setting IsGunCage to true twice calls OnStationTypeChanged once.
    /// </summary>
    private static void OnIsGunCagePropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsGunCage), newValue);
    /// <summary>
    /// oldValue is dropped; OnStationTypeChanged gets just the flag name and the boxed new bool, so
    /// it cannot learn the previous state from these arguments.
    /// </summary>
    private static void OnIsAttendanceKioskPropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsAttendanceKiosk), newValue);
    /// <summary>
    /// nameof keeps the string in step with the property name, so renaming IsCanteen also renames
    /// what OnStationTypeChanged receives.
    /// </summary>
    private static void OnIsCanteenPropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsCanteen), newValue);
    /// <summary>
    /// Same pattern as the other flags; OnStationTypeChanged tells the flags apart by the name
    /// string alone.
    /// </summary>
    private static void OnIsPaymentProcessorPropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsPaymentProcessor), newValue);
    /// <summary>
    /// Turning this off also reaches OnStationTypeChanged, with false as the new value, so the
    /// handler sees clears as well as sets.
    /// </summary>
    private static void OnIsWorkstationPropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsWorkstation), newValue);
    /// <summary>
    /// IsGunCageDisplay is routed like the station flags but under its own name, so it is reported
    /// separately from IsGunCage.
    /// </summary>
    private static void OnIsGunCageDisplayPropertyChanged(BindableObject bindable, object oldValue, object newValue) => OnStationTypeChanged(bindable, nameof(IsGunCageDisplay), newValue);
    /// <summary>
    /// BusyIndicatorTitle is created with `default` as an object argument, which makes its default
    /// null; changing it triggers nothing here.
    /// </summary>
    private static void OnBusyIndicatorTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// Busy state changes only update bindings; no handler reacts to the indicator starting or
    /// stopping.
    /// </summary>
    private static void OnBusyIndicatorRunningPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// The three visibility switches from here down store a value for bindings and take no further
    /// action when it changes.
    /// </summary>
    private static void OnIsDeleteAllVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// Same as the delete-all switch: bound state only, no side effect.
    /// </summary>
    private static void OnIsRebuildAllVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue) { }
    /// <summary>
    /// Same as the other visibility switches; changes to upgrade visibility are not forwarded
    /// anywhere.
    /// </summary>
    private static void OnIsUpgradeVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

    #endregion

    #region Action shims

    #endregion

    #region Coercers

    /// <summary>
    /// Identity coercion: the value set is the value stored. Nothing in the coercers keeps the
    /// station flags exclusive, so IsGunCage and IsWorkstation can both be true at once as far as
    /// these callbacks go.
    /// </summary>
    private static object CoerceIsStandAloneProperty(BindableObject bindable, object value) => value;
    /// <summary>
    /// Passes the value through; a false value is stored as false, with no dependence on
    /// IsGunCageDisplay.
    /// </summary>
    private static object CoerceIsGunCageProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsAttendanceKioskProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsCanteenProperty(BindableObject bindable, object value) => value;
    /// <summary>
    /// Passes the value through unchanged, like every coercer in this group.
    /// </summary>
    private static object CoerceIsPaymentProcessorProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsWorkstationProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsGunCageDisplayProperty(BindableObject bindable, object value) => value;
    /// <summary>
    /// A null or empty title passes through unchanged and is stored as given.
    /// </summary>
    private static object CoerceBusyIndicatorTitleProperty(BindableObject bindable, object value) => value;
    /// <summary>
    /// No clamping or mapping is applied to the busy flag.
    /// </summary>
    private static object CoerceBusyIndicatorRunningProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsDeleteAllVisibleProperty(BindableObject bindable, object value) => value;
    private static object CoerceIsRebuildAllVisibleProperty(BindableObject bindable, object value) => value;
    /// <summary>
    /// Identity, as for every other property in this group.
    /// </summary>
    private static object CoerceIsUpgradeVisibleProperty(BindableObject bindable, object value) => value;

    #endregion

    #region Validators

    /// <summary>
    /// In the bindable property system a validator returning false makes SetValue throw an
    /// ArgumentException. Every validator here returns true, so no value of the right type is
    /// rejected at this step.
    /// </summary>
    private static bool ValidateIsStandAloneProperty(BindableObject bindable, object value) => true;
    /// <summary>
    /// Accepts both true and false without looking at the other flags.
    /// </summary>
    private static bool ValidateIsGunCageProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsAttendanceKioskProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsCanteenProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsPaymentProcessorProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsWorkstationProperty(BindableObject bindable, object value) => true;
    /// <summary>
    /// Accepts any value, so the workstation flag can be set regardless of the other station flags.
    /// </summary>
    private static bool ValidateIsGunCageDisplayProperty(BindableObject bindable, object value) => true;
    /// <summary>
    /// Accepts null, so clearing the title is allowed.
    /// </summary>
    private static bool ValidateBusyIndicatorTitleProperty(BindableObject bindable, object value) => true;
    /// <summary>
    /// Accepts either state for the busy indicator.
    /// </summary>
    private static bool ValidateBusyIndicatorRunningProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsDeleteAllVisibleProperty(BindableObject bindable, object value) => true;
    private static bool ValidateIsRebuildAllVisibleProperty(BindableObject bindable, object value) => true;
    /// <summary>
    /// Accepts every value, so the upgrade switch can be toggled at any time.
    /// </summary>
    private static bool ValidateIsUpgradeVisibleProperty(BindableObject bindable, object value) => true;

    #endregion

    #endregion
}
