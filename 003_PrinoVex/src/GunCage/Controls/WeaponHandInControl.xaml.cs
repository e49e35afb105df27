/*
 * Lets the user pick a weapon to hand in from a combo box and shows that weapon's details. The
 * constructor builds the view in code, sets default values and then asks DataHelper for all
 * weapons, passing a callback. Bindable properties push the weapon list and the selected index
 * into the combo box. The combo box's selection handler copies the chosen weapon's row and caliber
 * GUIDs into the GunCageShoppingBasket and sets SelectedWeapon, which the details control is bound
 * to.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Controls.Operations;
using PrinoVex.ControlsMobile;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    private readonly Microsoft.Extensions.Logging.ILogger<WeaponHandInControl> _Log;

    private Syncfusion.Maui.Inputs.SfComboBox comboBoxWeapon;
    private Button ButtonNext;
    private AlertMessageControl AlertMessageCtrl;

    public static readonly BindableProperty AvailableWeaponsProperty =
        BindableProperty.Create(
            nameof(AvailableWeapons),
            typeof(ObservableCollection<WeaponsModel>),
            typeof(WeaponHandInControl), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is WeaponHandInControl control)
                {
                    // The list is assigned to the combo box directly as well as through the
                    // binding. This callback uses comboBoxWeapon, which InitializeComponent
                    // creates in the constructor.
                    control.comboBoxWeapon.ItemsSource = (ObservableCollection<WeaponsModel>)newValue;
                }
            });

    public static readonly BindableProperty SelectedWeaponIndexProperty =
        BindableProperty.Create(nameof(SelectedWeaponIndex), typeof(int), typeof(WeaponHandInControl), 0,
        propertyChanged: (b, o, n) =>
        {
            if (b is WeaponHandInControl control)
            {
                control.comboBoxWeapon.SelectedIndex = (int)n;
            }
        });

    public static readonly BindableProperty GunCageShoppingBasketProperty =
    BindableProperty.Create(nameof(GunCageShoppingBasket), typeof(GunCageShoppingBasket), typeof(WeaponHandInControl), null,
        propertyChanged: (b, o, n) =>
        {
            ((WeaponHandInControl)b).GunCageShoppingBasket = (GunCageShoppingBasket)n;
        });

    public static readonly BindableProperty SelectedWeaponProperty =
 BindableProperty.Create(nameof(SelectedWeapon), typeof(WeaponsModel), typeof(WeaponHandInControl), null,
     propertyChanged: (b, o, n) =>
     {
         ((WeaponHandInControl)b).SelectedWeapon = (WeaponsModel)n;
     });

    private NextHandler? _nextHandler;

    public ObservableCollection<WeaponsModel> AvailableWeapons
    {
        get => (ObservableCollection<WeaponsModel>)GetValue(AvailableWeaponsProperty);
        set => SetValue(AvailableWeaponsProperty, value);
    }

    public WeaponHandInControl()
	{
		InitializeComponent();

        // Gives the selection handler and the details binding real objects before any weapon is
        // picked.
        SelectedWeapon = new WeaponsModel(); 
        SelectedWeaponIndex = 0;
        GunCageShoppingBasket = new GunCageShoppingBasket();

        _Log = App.Engine.NewLogger<WeaponHandInControl>();

                DataHelper.GetAllWeapons(AfterGetAllWeapons, FilterTypes.None);
    }

    /// <summary>
    /// The attribute tells nullable analysis that the three fields are assigned here. The alert
    /// control shares the content's grid cell, so it covers the form when made visible.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(comboBoxWeapon), nameof(ButtonNext), nameof(AlertMessageCtrl))]
    private void InitializeComponent()
    {
        var titleLabel = new Label
        {
            Text = "Wapen inname",
            FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
        };

        comboBoxWeapon = new Syncfusion.Maui.Inputs.SfComboBox
        {
            DisplayMemberPath = "FullWeaponDetail",
            TextMemberPath = "FullWeaponDetail",
            WidthRequest = 400,
        };
        comboBoxWeapon.SetBinding(Syncfusion.Maui.Inputs.SfComboBox.ItemsSourceProperty, new Binding(nameof(AvailableWeapons), source: this));
        comboBoxWeapon.SetBinding(Syncfusion.Maui.Inputs.SfComboBox.SelectedIndexProperty, new Binding(nameof(SelectedWeaponIndex), source: this));
        comboBoxWeapon.SelectionChanged += ComboBoxWeapon_SelectionChanged;

        var weaponDetails = new WeaponDetailsControl();
        weaponDetails.SetBinding(WeaponDetailsControl.SelectedWeaponProperty, new Binding(nameof(SelectedWeapon), source: this));

        ButtonNext = new Button
        {
            Text = "Wapen innemen",
        };
        ButtonNext.Clicked += ButtonNext_Clicked;

        var contentGrid = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
            },
        };
        contentGrid.Add(titleLabel, 0, 0);
        contentGrid.Add(comboBoxWeapon, 0, 1);
        contentGrid.Add(weaponDetails, 0, 2);
        contentGrid.Add(ButtonNext, 0, 3);

        AlertMessageCtrl = new AlertMessageControl
        {
            IsVisible = false,
        };

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
            },
        };
        rootGrid.Add(contentGrid, 0, 0);
        rootGrid.Add(AlertMessageCtrl, 0, 0);

        Content = rootGrid;
    }

    private void ComboBoxWeapon_SelectionChanged(object? sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // When nothing is selected, SelectedItem is not a WeaponsModel, so a new model's GUIDs
        // overwrite whatever the basket held before.
        GunCageShoppingBasket.WeaponRowGuid = (comboBoxWeapon.SelectedItem as WeaponsModel ?? new WeaponsModel()).RowGuid;
        GunCageShoppingBasket.CaliberRowGuid = (comboBoxWeapon.SelectedItem as WeaponsModel ?? new WeaponsModel()).CaliberRowGuid;

        SelectedWeapon = comboBoxWeapon.SelectedItem as WeaponsModel ?? new WeaponsModel();
    }

    private async Task CheckWeaponAsync(Weapons weapon, bool knsaMessage)
    {
        // Indien nog niet gecontroleerd door KNSA 
        if (weapon.KnsaCheck != KnsaCheck.Ready)
        {
            return;
        }

        // Controle geldigheid wapenpasje 
        if (CalculationHelper.GetDateControle(weapon.CheckDate) < DateOnly.FromDateTime(DateTime.Now))
        {
            // Null sender and args are fine here because the handler ignores both and re-reads the
            // combo box's current selection.
            ComboBoxWeapon_SelectionChanged(null, null);
        }

        // Verborgen in cafetaria
        if (weapon.HideInCafetaria)
        {
            var inventory = (await DataHelper.GetInventoryHistoryByRowGuid(weapon.RowGuid));

            // A null history result falls through. Only a check-in time later than now ends the
            // check here.
            if (inventory != null && inventory.CheckInDateTimeStamp > DateTime.Now)
            {
                return;
            }
        }

        await Task.CompletedTask;
    }

    private void DisplayWeaponData(int selectedWeapon)
    {
        // This only guards against an empty list, so selectedWeapon must still be below Count.
        if (AvailableWeapons.Count < 1) return;
        App.Engine.MessageQueue.UpdateGunCageDisplayWeaponData(AvailableWeapons[selectedWeapon].RowGuid);
    }
}
