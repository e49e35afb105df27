using System;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PrinoVex.Database;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Views;
using static PrinoVex.App;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    #region NextHandler
    
    //Volgende knop
    public event NextHandler OnNext;
    
    public static readonly BindableProperty AvailableWeaponsProperty = BindableProperty.Create(nameof(AvailableWeapons),typeof(ObservableCollection<WeaponsModel>),
        typeof(WeaponHandInControl), defaultValue: new ObservableCollection<WeaponsModel>(), defaultBindingMode: BindingMode.TwoWay);
    
    public ObservableCollection<WeaponsModel> AvailableWeapons
    {
        get => (ObservableCollection<WeaponsModel>)GetValue(AvailableWeaponsProperty);
        set => SetValue(AvailableWeaponsProperty, value);
    }

    public static readonly BindableProperty SelectedWeaponIndexProperty = BindableProperty.Create(nameof(SelectedWeaponIndex),typeof(int),
        typeof(WeaponHandInControl), defaultValue: -1, defaultBindingMode: BindingMode.TwoWay);
    
    public int SelectedWeaponIndex
    {
        get => (int)GetValue(SelectedWeaponIndexProperty);
        set
        {
            SetValue(SelectedWeaponIndexProperty, value);

            // An index of -1 means no selection, so the weapon display is cleared with an empty
            // guid.
            if (value == -1)
                App.Engine.MessageQueue.GunCageDisplayWeaponDataUpdated(Guid.Empty);
        }
    }
    
    public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create(nameof(GunCageShoppingBasket),typeof(GunCageShoppingBasketModel),
        typeof(WeaponHandInControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        set
        {
            // Unsubscribing first means setting the same basket twice leaves only one handler
            // attached.
            if (value != null)
                value.OnMemberChanged -= Value_OnMemberChanged;

            SetValue(GunCageShoppingBasketProperty, value);

            if (value != null)
                value.OnMemberChanged += Value_OnMemberChanged;
        }
    }
    
    public static readonly BindableProperty SelectedWeaponProperty = BindableProperty.Create(nameof(SelectedWeapon),typeof(WeaponsModel),
        typeof(WeaponHandInControl), defaultValue: new WeaponsModel(), defaultBindingMode: BindingMode.TwoWay);
    
    public WeaponsModel SelectedWeapon
    {
        get
        {
            var previousView = (WeaponsModel)GetValue(SelectedWeaponProperty);
            return previousView;
        }
        set => SetValue(SelectedWeaponProperty, value);
    }
    
    #endregion
    
    public WeaponHandInControl()
    {
        InitializeComponent();
    }
    
    private async void onChanged(object sender, TextChangedEventArgs args)
    {
        var weapon = (comboBoxWeapon.SelectedItem as WeaponsModel);

        if(weapon == null)
        {
            Models.UserPreferencesModel preferences;
            preferences = new Models.UserPreferencesModel();
            LocalisationService localisationService;
            localisationService = new LocalisationService(preferences.CultureInfo);

            // Shown when the picked item is not a WeaponsModel, including when the dropdown has no
            // selection; the current name is inserted, trimmed.
            var ctx = localisationService.GetStringFormatted("WeaponHandInControl_AlertMessage_NoWeaponFoundValue", GunCageShoppingBasket.WeaponName.Trim());

            AlertMessageCtrl.ErrorMessage = ctx;
            
            return;
        }
        else
            AlertMessageCtrl.ErrorMessage = null;

        // Keeps the selected weapon in step with the dropdown before the basket gets its row guid.
        SelectedWeapon = weapon;

        // Setting the row guid is expected to raise OnMemberChanged("WeaponRowGuid"), which shows
        // or hides the next button.
        GunCageShoppingBasket.WeaponRowGuid = weapon.WeaponRowGuid;

        if (weapon != null && weapon.WeaponRowGuid != Guid.Empty)
        {
            // Loads the documents for the chosen weapon; the page is disposed as soon as loading
            // ends.
            using var page = new EoDViewerPage(weapon);
            await page.GetDataSource();
        }
    }

    private void Value_OnMemberChanged(string memberName)
    {
        if (memberName == "onHandInWeaponName")
        {
            AlertMessageCtrl.ErrorMessage = null;
            ButtonNext.IsVisible = false;
            
            // Searches run only from three characters on; shorter names just clear the selection.
            if (GunCageShoppingBasket.WeaponName.Length >= 3)
            {
                Preferences.Set("onHandInWeaponName", GunCageShoppingBasket.WeaponName.Trim());
                
                using var weapons = new Weapons();
                
                var weaponSet = weapons.ListOnWeaponName(GunCageShoppingBasket.WeaponName.Trim());
                
                // The list is rebuilt on the main thread because it is bound to the dropdown and
                // each conversion is awaited.
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // The selection is cleared before the items are removed, so the index never
                    // points past the list.
                    SelectedWeaponIndex = -1;
                    AvailableWeapons.Clear();

                    foreach (var weapon in weaponSet)
                    {
                        AvailableWeapons.Add(await WeaponsModel.Convert(weapon));
                    }

                    // With exactly one match it is picked at once, so staff need not open the
                    // dropdown.
                    if (AvailableWeapons.Count == 1)
                    {
                        SelectedWeaponIndex = 0;
                    }
                });
                
                weapons.Dispose();
            }
            else
            {
                SelectedWeaponIndex = -1;
            }

            // The list refill above runs asynchronously, so this count can still reflect the
            // previous search.
            if (AvailableWeapons.Count == 0)
            {
                Models.UserPreferencesModel preferences;
                preferences = new Models.UserPreferencesModel();
                LocalisationService localisationService;
                localisationService = new LocalisationService(preferences.CultureInfo);

                var ctx = localisationService.GetStringFormatted("WeaponHandInControl_AlertMessage_NoWeaponFoundValue", GunCageShoppingBasket.WeaponName.Trim());


                AlertMessageCtrl.ErrorMessage = ctx;
            }
        }
        
        if (memberName == "WeaponRowGuid")
        {
            // The next button is visible only while the basket holds a weapon guid.
            ButtonNext.IsVisible = !(GunCageShoppingBasket.WeaponRowGuid.Equals(Guid.Empty));
        }
    }

    private void ButtonNext_OnClicked(object sender, EventArgs e)
    {
        // The pick is taken from the dropdown again when continuing; it can be null if nothing is
        // selected.
        var mWeaponsModel = (comboBoxWeapon.SelectedItem as WeaponsModel);

        SelectedWeapon = mWeaponsModel;
    }
}
