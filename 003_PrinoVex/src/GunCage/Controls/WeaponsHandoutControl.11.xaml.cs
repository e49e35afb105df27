/*
 * Lets the user pick a weapon to issue from the gun cage by typing or scanning its GUID.
 * SelectWeapon loads the weapon from the database and rejects it if it is already checked out or
 * if MaintenanceEnabled is false. Otherwise it writes the weapon and caliber GUIDs into the shared
 * static GunCageShoppingBasket. Checkout validates the input container, copies those GUIDs again,
 * hides the selection and raises ControlClosed. The return-to-stock path clears the weapon's
 * checkout fields and saves them before closing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Camera.MAUI;
using PrinoVex.Database.Models;
using PrinoVex.Interface;
using PrinoVex.Models;
using PrinoVex.Utility;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView, INotifyPropertyChanged
{
    private ListViewAdv? LocalListViewControl;

    /// <summary>
    /// Invoked without a null check by cancel, return-to-stock and checkout, so a subscriber must
    /// be attached before any of those buttons is pressed.
    /// </summary>
    public event EventHandler ControlClosed;

    public event PropertyChangedEventHandler? PropertyChanged;
    public bool IsGunCageFullScreen { get; set; }

    public WeaponsHandoutControl()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, EventArgs e)
    {
        // The returned task is discarded; the subscription itself runs synchronously inside it.
        _ = SubscribeToBasketEvents();
    }

    private async Task SubscribeToBasketEvents()
    {
        GunCageShoppingBasket.OnMemberChanged += GunCageShoppingBasket_OnMemberChanged;
    }

    private async Task RefreshOnMainThread()
    {
        await MainThread.InvokeOnMainThreadAsync(RefreshWeaponSelectionAsync);
    }

    private void GunCageShoppingBasket_OnMemberChanged(object sender, MemberInterface member,
        PropertyChangedEventArgs e)
    {
    }

    public Task initialize()
    {
        return GunCageShoppingBasket.initialize();
    }

    private void btnCancel_Clicked(object sender, EventArgs e)
    {
        // The basket reset is not awaited, so the control closes without waiting for it to finish.
        GunCageShoppingBasket.initialize();

        WeaponSelectionIsVisible = false;

        ControlClosed(this, new EventArgs());
    }

    private async void btnSoldCancel_Clicked(object sender, EventArgs e)
    {
        if (await App.Page.DisplayAlert("Bevestigen", "Wapen retour zetten naar voorraad?", "Ja", "Nee"))
        {
            // Clears the checkout state and every selection reference, returning the weapon to
            // stock as unsold before Save persists it.
            SelectedWeapon.IsCheckedOut = false;
            SelectedWeapon.IsSold = false;
            SelectedWeapon.DateTimeCheckedOut = null;
            SelectedWeapon.SelectedBondBreakerCustomer = null;
            SelectedWeapon.SelectedCaliber = null;
            SelectedWeapon.SelectedMember = null;
            SelectedWeapon.SelectedProduct = null;
            SelectedWeapon.Productgroup = null;
            SelectedWeapon.SelectedProductGroupGroup = null;
            SelectedWeapon.SelectedStore = null;
            SelectedWeapon.SelectedStoreSpot = null;
            SelectedWeapon.SelectedWeaponsType = null;
            SelectedWeapon.SelectedWeapomManufacturer = null;

            await SelectedWeapon.Save();

            (sender as Button).IsEnabled = false;
            View = new ContentView();
            WeaponSelectionIsVisible = false;
            ControlClosed(this, new EventArgs());
        }
    }


    public WeaponsModel SelectedWeapon
    {
        get => (WeaponsModel)GetValue(SelectWeaponProperty);
        set => SetValue(SelectWeaponProperty, value);
    }

    private async void CheckoutWeapon_OnClicked(object? sender, EventArgs e)
    {
        // Runs only when validation of mContainer succeeds; otherwise nothing changes and the
        // control stays open.
        if (InputValidator.PreformValidation(ref mContainer))
        {
            // Re-copies the GUIDs from the current SelectedWeapon in case it changed after
            // SelectWeapon set them.
            GunCageShoppingBasket.WeaponRowGuid = SelectedWeapon.RowGuid;
            GunCageShoppingBasket.CaliberRowGuid = SelectedWeapon.CaliberRowGuid;

            WeaponSelectionIsVisible = false;
            View = new ContentView();
            ControlClosed(sender, new EventArgs());
        }
    }

    private async void BtnSearchProduct_OnClicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(EntrySearchProduct.Text))
        {
            try
            {
                // Guid.Parse throws on text that is not a GUID, and the catch reports that the
                // same way as a failed lookup.
                await SelectWeapon(Guid.Parse(EntrySearchProduct.Text));
            }
            catch (Exception exception)
            {
                await App.Page.DisplayAlert("Mislukt", "Wapen bestaat niet.", "Okay");
            }
        }
        else
        {
            // With an empty search box, the camera popup is used to scan instead.
            await CameraPopup.Show();
        }
    }

    public async Task SelectWeapon(Guid weaponRowGuid)
    {
        SelectedWeapon = await WeaponsModel.Convert(await App.Engine.Database.GetWeaponByGuid(weaponRowGuid));

        if (SelectedWeapon.IsCheckedOut)
        {
            await App.Page.DisplayAlertAsync("Waarschuwing",
                "Dit wapen becomes out of stock and can not be re-issued. The comp is camp on watch. It is required to invade around a distance.",
                "Okay");

            // Replacing the model with an empty one clears the rejected weapon from the form.
            SelectedWeapon = new WeaponsModel();
            return;
        }


        // Only weapons with MaintenanceEnabled set can be issued.
        if (!SelectedWeapon.MaintenanceEnabled)
        {
            await App.Page.DisplayAlertAsync(
                "Waarschuwing",
                "Dit wapen heeft onderhoud nodig, of is bij de wapenhandel voor reperatie. Deze kan niet uitgegeven worden tot deze is ingeboekt.",
                "Okay");

            SelectedWeapon = new WeaponsModel();
            return;
        }

        GunCageShoppingBasket.WeaponRowGuid = SelectedWeapon.RowGuid;
        GunCageShoppingBasket.CaliberRowGuid = SelectedWeapon.CaliberRowGuid;

        WeaponSelectionIsVisible = false;
    }

    private async void Entry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Counts text changes to find the end of a scan: an empty box resets the counter to 5 and
        // each non-empty change lowers it by one. For example, five changes take it from 5 to 0,
        // and the sixth queues ProcessScannedBarcode and resets the counter to 5.
        if (string.IsNullOrWhiteSpace(EntrySearchProduct.Text))
        {
            _BarcodeTimeOutCounter = 5;
        }
        else if (_BarcodeTimeOutCounter != 0)
        {
            _BarcodeTimeOutCounter--;
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(ProcessScannedBarcode);

            _BarcodeTimeOutCounter = 5;
        }

        if (EntrySearchProduct.IsFocused)
        {
            // Refocusing the entry keeps it receiving further scanner input.
            await MainThread.InvokeOnMainThreadAsync(FocusSearchEntry);
        }
    }

    private async void btnScanBarcode_Clicked(object sender, EventArgs e)
    {
        await CameraPopup.Show();
        // Focus is set only after the popup's Show call completes.
        EntrySearchProduct.Focus();
    }
}
