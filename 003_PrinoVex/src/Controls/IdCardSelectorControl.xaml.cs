/*
 * Presents four kinds of identity document as boolean bindable flags and keeps at most one of them
 * true. Setting any flag to true runs its property-changed callback, which clears the other three
 * while a shared guard field is set. IdType turns the flags into an enum value. The okay button
 * raises OnIdSelected, and handlers then read IdType from the control that raised it.
 */
using PrinoVex.Enums;

namespace PrinoVex.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class IdCardSelectorControl : ContentView
{
    /// <summary>
    /// Each of the four flags defaults to false, so a new control reports not_set. TwoWay mode lets
    /// the clearing done by the callbacks flow back to bound sources.
    /// </summary>
    public static readonly BindableProperty IsPasportCheckedProperty =
        BindableProperty.Create(
            nameof(IsPasportChecked),
            typeof(bool),
            typeof(IdCardSelectorControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: IsPasportCheckedPropertyChanged);

    public static readonly BindableProperty IsIdCardCheckedProperty =
        BindableProperty.Create(
            nameof(IsIdCardChecked),
            typeof(bool),
            typeof(IdCardSelectorControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: IsIdCardCheckedPropertyChanged);

    public static readonly BindableProperty IsDodCardCheckedProperty =
        BindableProperty.Create(
            nameof(IsDodCardChecked),
            typeof(bool),
            typeof(IdCardSelectorControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: IsDodCardCheckedPropertyChanged);

    public static readonly BindableProperty IsDriversLicenseCheckedProperty =
        BindableProperty.Create(
            nameof(IsDriversLicenseChecked),
            typeof(bool),
            typeof(IdCardSelectorControl),
            false,
            BindingMode.TwoWay,
            propertyChanged: IsDriversLicenseCheckedPropertyChanged);

    /// <summary>
    /// Set only while a callback clears the sibling flags; any callback that fires during that time
    /// returns without acting.
    /// </summary>
    private bool _IsUpdating;

    /// <summary>
    /// Handlers get the raising control as source, so they can read IdType from it.
    /// </summary>
    public delegate void OnIdSelectedHandler(IdCardSelectorControl source, EventArgs e);

    public IdCardSelectorControl()
    {
        InitializeComponent();
    }

    public event OnIdSelectedHandler? OnIdSelected;

    public bool IsPasportChecked
    {
        get => (bool)GetValue(IsPasportCheckedProperty);
        set => SetValue(IsPasportCheckedProperty, value);
    }

    public bool IsIdCardChecked
    {
        get => (bool)GetValue(IsIdCardCheckedProperty);
        set => SetValue(IsIdCardCheckedProperty, value);
    }

    public bool IsDodCardChecked
    {
        get => (bool)GetValue(IsDodCardCheckedProperty);
        set => SetValue(IsDodCardCheckedProperty, value);
    }

    public bool IsDriversLicenseChecked
    {
        get => (bool)GetValue(IsDriversLicenseCheckedProperty);
        set => SetValue(IsDriversLicenseCheckedProperty, value);
    }

    /// <summary>
    /// Checks the flags in a fixed order: passport, ID card, DoD card, driver's license. The first
    /// true flag wins. If none is true, the result is not_set.
    /// </summary>
    public GlobalDefaults.eIdTypes IdType
    {
        get
        {
            if (IsPasportChecked)
                return GlobalDefaults.eIdTypes.pasport;

            if (IsIdCardChecked)
                return GlobalDefaults.eIdTypes.id_card_front;

            if (IsDodCardChecked)
                return GlobalDefaults.eIdTypes.dod_card_front;

            if (IsDriversLicenseChecked)
                return GlobalDefaults.eIdTypes.drivers_license_front;

            return GlobalDefaults.eIdTypes.not_set;
        }
    }

    private static void IsPasportCheckedPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        // Acts only when a flag becomes true outside a clearing pass. Setting a flag to false
        // leaves the others as they are, so all four can be false. Example: with IdCardChecked
        // true, setting IsPasportChecked true clears the ID card, DoD card and license flags, and
        // IdType becomes pasport.
        if (bindable is IdCardSelectorControl control &&
            !control._IsUpdating &&
            (bool)newValue)
        {
            // The guard is raised before the three setters run and lowered after them, so the
            // sibling callbacks see it set.
            control._IsUpdating = true;
            control.IsIdCardChecked = false;
            control.IsDodCardChecked = false;
            control.IsDriversLicenseChecked = false;
            control._IsUpdating = false;
        }
    }

    private static void IsIdCardCheckedPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        if (bindable is IdCardSelectorControl control &&
            !control._IsUpdating &&
            (bool)newValue)
        {
            control._IsUpdating = true;
            control.IsPasportChecked = false;
            control.IsDodCardChecked = false;
            control.IsDriversLicenseChecked = false;
            control._IsUpdating = false;
        }
    }

    private static void IsDodCardCheckedPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        if (bindable is IdCardSelectorControl control &&
            !control._IsUpdating &&
            (bool)newValue)
        {
            control._IsUpdating = true;
            control.IsPasportChecked = false;
            control.IsIdCardChecked = false;
            control.IsDriversLicenseChecked = false;
            control._IsUpdating = false;
        }
    }

    private static void IsDriversLicenseCheckedPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        if (bindable is IdCardSelectorControl control &&
            !control._IsUpdating &&
            (bool)newValue)
        {
            control._IsUpdating = true;
            control.IsPasportChecked = false;
            control.IsIdCardChecked = false;
            control.IsDodCardChecked = false;
            control._IsUpdating = false;
        }
    }

    /// <summary>
    /// Reports only that okay was pressed; the selection itself comes from IdType.
    /// </summary>
    private void ButtonOkay_Clicked(object sender, EventArgs e)
    {
        // If nothing is subscribed, the null-conditional call makes the click do nothing.
        OnIdSelected?.Invoke(this, EventArgs.Empty);
    }
} // eof IdCardSelectorControl
