using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Models;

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
                App.Engine.MessageQueue.UpdateGunCageDisplayWeaponData(Guid.Empty);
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

    private readonly ILogger<WeaponHandInControl> _Log;

    public WeaponHandInControl()
    {
        InitializeComponent();
        _Log = App.Logger.CreateLogger<WeaponHandInControl>();
    }

    /// <summary>
    /// A new member in the basket lists the weapons that member still holds.
    /// </summary>
    private void Value_OnMemberChanged(GunCageShoppingBasketModel source, EventArgs args) => ReloadData();

    public void ReloadData()
    {
        if (GunCageShoppingBasket != null && GunCageShoppingBasket.MemberRowGuid != Guid.Empty)
            LoadMemberWeapons();
    }

    public void FocusBarcode() => ReloadData();

    public Task Clear()
    {
        SelectedWeaponIndex = -1;
        SelectedWeapon = new WeaponsModel();
        lvWeapons.ItemsSource = null;
        return Task.CompletedTask;
    }

    private async void lvWeapons_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is not Weapons weapon)
            return;
        SelectedWeapon = await WeaponsModel.Convert(weapon);
        GunCageShoppingBasket.WeaponRowGuid = weapon.RowGuid;
        App.Engine.MessageQueue.UpdateGunCageDisplayWeaponData(weapon.RowGuid);
    }

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        if (SelectedWeapon.RowGuid == Guid.Empty)
            return;
        if (await HandInWeapon(SelectedWeapon.RowGuid))
        {
            // The hand-in form: the weapon, the weapons manager who takes it in and the member.
            MemberData member = await MemberData.Convert(await App.Engine.Database.GetMemberByRowGuid(GunCageShoppingBasket.MemberRowGuid));
            await new PdfReports.LoanWeaponHandIn().Generate(SelectedWeapon, App.Engine.LoggedOnUser, member);
            await Clear();
            ReloadData();
            OnNext?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The weapon comes back: it is available again and its hand-out history gets the hand-in date.
    /// </summary>
    public async Task<bool> HandInWeapon(Guid weaponRowGuid)
    {
        try
        {
            Weapons weapon = await App.Engine.Database.GetWeaponByGuid(weaponRowGuid);
            if (weapon.RowGuid != weaponRowGuid)
                return false;

            WeaponsHandoutHistory history = await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid);
            if (history.RowGuid != Guid.Empty)
            {
                history.HandinDate = DateTime.Now;
                await App.Engine.Database.SaveWeaponHandoutHistory(history, false);
            }

            weapon.Available = true;
            weapon.MemberRowGuid = Guid.Empty;
            weapon.Status = "Beschikbaar";
            SaveWeaponResponse response = await App.Engine.Database.SaveWeapon(weapon, false);
            App.Engine.MessageQueue.UpdateGunCageDisplayWeaponData(Guid.Empty);
            return response.Status == SaveWeaponResponse.eSaveStatus.updated;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "HandInWeapon");
            return false;
        }
    }
}
