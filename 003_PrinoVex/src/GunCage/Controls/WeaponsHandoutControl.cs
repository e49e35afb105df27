/*
 * Runs the weapon hand-out step of the gun cage: a weapon is chosen by typed number, scanned
 * barcode or a selection list, stored in the shared GunCageShoppingBasket and then marked as lent
 * with a saved hand-out history record. SelectWeapon writes the chosen weapon's RowGuid into the
 * basket, and InitViews and ChangeStatusWeapon later check the reloaded database record against
 * that basket value. Database change events reload the available list on the main thread, and a
 * database shutdown detaches the control's handlers.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

using Microsoft.Maui.Graphics;
using Microsoft.Extensions.Logging;
using PrinoVex.Helpers;
using System.ComponentModel;
using PrinoVex.Database;


using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.Maui.Buttons;


namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
	/// <summary>
	/// Returns false until the control is loaded. It then reloads the weapon named by the basket
	/// and sets SelectedWeapon only if the returned RowGuid equals the basket's. Errors are logged
	/// and give false.
	/// </summary>
	private async Task<bool> InitViews()
	{
		bool result = false;

		if (!this.IsLoaded)
			return false;

		try
		{
			Weapons weapons = await App.Engine.Database.GetWeaponByGuid(this.GunCageShoppingBasket.WeaponRowGuid);

			if (weapons.RowGuid == this.GunCageShoppingBasket.WeaponRowGuid)
			{
				this.SelectedWeapon = await WeaponsModel.Convert(weapons);
				result = true;
			}
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "Functions[CheckIfLicenceOwnerExists]:");
		}

		return result;
	}

	/// <summary>
	/// Saves the history first and updates the weapon only when that save reports new_registration,
	/// so that the weapon can store the new history RowGuid. True is returned only when the weapon
	/// save reports updated.
	/// </summary>
	private async Task<bool> ChangeStatusWeapon()
	{
		bool result = false;

		try
		{
			Weapons weapons = await App.Engine.Database.GetWeaponByGuid(this.SelectedWeapon.RowGuid);

			if (weapons.RowGuid == this.GunCageShoppingBasket.WeaponRowGuid)
			{
				SaveWeaponHandoutHistoryResponse history = await SaveHandoutHistory();

				if (history.Status == SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration)
				{
					weapons.Available = false;
					weapons.MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid;
					weapons.Status = "Uitgeleend";
					weapons.WeaponsHandoutHistoryRowGuid = history.WeaponHandout.RowGuid;

					SaveWeaponResponse response = await App.Engine.Database.SaveWeapon(weapons, false);

					if (response.Status == SaveWeaponResponse.eSaveStatus.updated)
					{
						this.SelectedWeapon = await WeaponsModel.Convert(weapons);
						result = true;
					}
				}
				else
				{
					// If the history save reports any other status, this alert shows that status,
					// the weapon record is not saved and the method returns false.
					await App.Page.DisplayAlertAsync($"Storing...", $"Software storing. Wapen is uitgegeven. De history kan niet worden weggeschreven in de database. Neem contact opmet uw systeembeheerder. (Error: {history.Status.ToString()})", "Okay");
				}
			}

		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "Functions[ChangeStatusWeapon]:");
		}

		return result;
	}

	/// <summary>
	/// Saves the basket, converted to a history record, through the database and returns that
	/// response. Exceptions are logged here rather than passed to the caller.
	/// </summary>
	private async Task<SaveWeaponHandoutHistoryResponse> SaveHandoutHistory()
	{
		SaveWeaponHandoutHistoryResponse result = new SaveWeaponHandoutHistoryResponse(SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration);

		try
		{
			result = await App.Engine.Database.SaveWeaponHandoutHistory(this.GunCageShoppingBasket.Convert(), false);
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "Functions[SaveHandoutHistory]:");
		}

		return result;
	}

	#region Hand-out flow

	/// <summary>
	/// A typed number or a scanned barcode in the search field selects the weapon.
	/// </summary>
	private static void WeaponNumberChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is WeaponsHandoutControl control && !string.IsNullOrWhiteSpace(control.WeaponNumber))
			control.ListWeaponWithNumber(control.WeaponNumber);
	}

	/// <summary>
	/// Input that parses as an int, such as "42", goes to the number search. Other input, such as "
	/// ab12 ", is trimmed and upper-cased to "AB12" and looked up as a barcode.
	/// </summary>
	private async void ListWeaponWithNumber(string weaponNumber)
	{
		if (int.TryParse(weaponNumber, out _))
		{
			SearchWeaponByNumber(weaponNumber);
			return;
		}

		Weapons weapon = await BarcodeHelper.GetWeaponFromBarcode(weaponNumber.Trim().ToUpper());
		if (weapon != null && weapon.RowGuid != Guid.Empty)
		{
			// Only a found weapon with a non-empty RowGuid is selected, and then the trigger
			// clears the search field after a delay of 1.
			await SelectWeapon(weapon.RowGuid);
			_TriggerClearBarcodeField.SetDelay(1);
		}
	}

	private static void GunCageShoppingBasketPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		// Passes each new basket on to WeaponSelection, so both controls work on the same basket
		// instance.
		if (bindable is WeaponsHandoutControl control && newValue is GunCageShoppingBasketModel basket)
			control.WeaponSelection.GunCageShoppingBasket = basket;
	}

	private static void MenuControlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is WeaponsHandoutControl control && control.IsVisible)
			control.FocusBarcode(250);
	}

	/// <summary>
	/// Loads and converts the weapon, then records its RowGuid in the basket. ChangeStatusWeapon
	/// compares against this stored value.
	/// </summary>
	private async Task SelectWeapon(Guid weaponRowGuid)
	{
		this.SelectedWeapon = await WeaponsModel.Convert(await App.Engine.Database.GetWeaponByGuid(weaponRowGuid));
		this.GunCageShoppingBasket.WeaponRowGuid = this.SelectedWeapon.RowGuid;
	}

	private async void WeaponSelection_OnWeaponSelected(WeaponSelectionControl source, WeaponSelectionEventArgs args)
		=> await SelectWeapon(args.WeaponDocumentGuid);

	private void WeaponTypeSelectionCtrl_OnControlPropertyChanged(WeaponTypeSelectionControl source, WeaponTypeSelectionEventArgs args)
	{
		// A new weapon type resets the selection and clears the basket's CaliberRowGuid before the
		// new type is stored.
		Clear();
		this.GunCageShoppingBasket.CaliberRowGuid = Guid.Empty;
		this.GunCageShoppingBasket.WeaponTypesRowGuid = args.WeaponTypesRowGuid;
	}

	private void CaliberTypeSelectionCtrl_CaliberTypeSelectionChanged(CaliberTypeSelectionControl source, CaliberTypeSelectionEventArgs args)
	{
		this.GunCageShoppingBasket.CaliberTypesRowGuid = args.CaliberTypesRowGuid;
		// Setting Refresh to false and then true makes sure a change is raised even when Refresh
		// was already true, because a bindable property raises no change when it is set to the
		// value it already holds.
		this.WeaponSelection.Refresh = false;
		this.WeaponSelection.Refresh = true;
	}

	/// <summary>
	/// Hands the selected weapon to the member: the weapon is marked lent and the history saved.
	/// </summary>
	private async void ButtonHandoutWeapon_Clicked(object sender, EventArgs e)
	{
		// A weapon that is not Available is refused with an alert, and the flow does not move on.
		if (!this.SelectedWeapon.Available)
		{
			await App.Page.DisplayAlertAsync("Wapen uitgeleend", "Dit wapen is al uitgeleend en kan pas weer worden uitgegeven als het is ingeleverd.", "Okay");
			return;
		}

		if (await ChangeStatusWeapon())
			this.OnNext?.Invoke(this, EventArgs.Empty);
	}

	private void ButtonNext_Clicked(object sender, EventArgs e) => this.OnNext?.Invoke(this, EventArgs.Empty);

	private void ButtonNextKaarten_Clicked(object sender, EventArgs e) => this.MenuCtrl?.HandoutTargets();

	private void ButtonSytarexCards_Clicked(object sender, EventArgs e) => this.OnShowSytarexCards?.Invoke(this, EventArgs.Empty);

	/// <summary>
	/// The hand-out is complete when no weapon waits to be handed out.
	/// </summary>
	public bool IsHandoutCompleted() => this.SelectedWeapon.RowGuid == Guid.Empty || !this.SelectedWeapon.Available;

	public void Clear()
	{
		this.WeaponSelectionIsVisible = true;
		this.ButtonHandoutWeaponIsVisible = false;
		this.AvailableWeapons.Clear();
		this.WeaponNumber = string.Empty;
		// An index of -1 leaves no row selected in the list.
		this.SelectedWeaponIndex = -1;
		this.SelectedWeapon = new WeaponsModel();
	}

	public async Task Load()
	{
		this.AvailableWeapons.Clear();
		// Weapons are converted one at a time and added in ascending WeaponClubNumber order.
		foreach (Weapons weapon in (await App.Engine.Database.GetAvailableWeapons()).OrderBy(w => w.WeaponClubNumber))
			this.AvailableWeapons.Add(await WeaponsModel.Convert(weapon));
		this.WeaponSelection.Refresh = false;
		this.WeaponSelection.Refresh = true;
	}

	public string WeaponNumber
	{
		get => (string)GetValue(WeaponNumberProperty);
		set => SetValue(WeaponNumberProperty, value);
	}

	public int SelectedWeaponIndex
	{
		get => (int)GetValue(SelectedWeaponIndexProperty);
		set => SetValue(SelectedWeaponIndexProperty, value);
	}

	private void Database_OnWeaponsChanged(object? sender, Weapons weapon)
		=> MainThread.BeginInvokeOnMainThread(async () => await Load());

	private void Engine_OnDatabaseShutdown(DatabaseEngine source, EventArgs args) => UnregisterEventHandlers(source);

	private void UnregisterEventHandlers(DatabaseEngine database)
	{
		// Detaches both database events and both delay triggers, so the control no longer reacts
		// once the database has shut down.
		database.OnWeaponsChanged -= this.Database_OnWeaponsChanged;
		database.OnDatabaseShutdown -= this.Engine_OnDatabaseShutdown;
		_TriggerFocusBarcode.OnDelayCompleted -= this.TriggerOnDelayCompleted_OnDelayCompleted;
		_TriggerClearBarcodeField.OnDelayCompleted -= this.TriggerClearBarcodeField_OnDelayCompleted;
	}

	private void TriggerOnDelayCompleted_OnDelayCompleted()
		=> MainThread.BeginInvokeOnMainThread(() => this.EntrySearchProduct.Focus());

	private void TriggerClearBarcodeField_OnDelayCompleted()
		=> MainThread.BeginInvokeOnMainThread(() => this.EntrySearchProduct.Text = string.Empty);

	/// <summary>
	/// The barcode field takes the focus back while the control is shown.
	/// </summary>
	private void Widget_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Only the case where the entry has lost focus while the control is visible asks
		// FocusBarcode, with 250, to take the focus back.
		if (e.PropertyName == nameof(IsFocused) && !this.EntrySearchProduct.IsFocused && this.IsVisible)
			FocusBarcode(250);
	}

	#endregion
}
