/*
 * Hands in a checked-out weapon together with a magazine. The constructor sets Type from the basis
 * config and loads weapons from the database into two pickers. Clicking the button checks both
 * selections and WeaponRowGuid, then marks the chosen magazine as not available and saves it.
 * HandInWeapon then clears the weapon's checkout state, saves it, and stamps the handout history
 * with the hand-in time and user. Next subscribers are raised only after the history save reports
 * updated and knsaMessage is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace PrinoVex.GunCage.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WeaponHandInControl : ContentView
{
	public WeaponHandInControl()
	{
		InitializeComponent();

		// Set default selected type and load available weapons
		Type = App.Engine.BasisConfigSettings.WeaponsDefaultType;
		// loadWeapons is async void, so the constructor returns before the database call finishes
		// and the pickers start out empty.
		loadWeapons();
	}

	public string Type { get; set; }
	public delegate void NextHandler(object sender, EventArgs e);
	/// <summary>
	/// Next stores its subscribers in this private delegate so that HandInWeapon can invoke them
	/// directly.
	/// </summary>
	private NextHandler nextHandler;

	private async void loadWeapons()
	{
		List<Database.Models.Weapons> weapons = new();
		weapons = await App.Engine.Database.GetWeapons(true);
		await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
		{
			// The weapon picker offers only weapon rows that are not consumables, not checked out
			// and not in maintenance.
			pkrWeapon.ItemsSource = weapons.Where(x => x.Type == Database.Models.Weapons.ReadType.Weapon && x.ConsumablesEnabled == false && x.IsCheckedOut == false && x.MaintenanceEnabled == false).ToList();
			pkrMagazine.ItemsSource = weapons.Where(x => x.Type == Database.Models.Weapons.ReadType.Magazine && x.Available == false).ToList();
		});
	}

	public event NextHandler Next
	{
		add
		{
			nextHandler += value;
		}
		remove
		{
			nextHandler -= value;
		}
	}

	public async void Reset()
	{
	}

	private async void cmdButton_Clicked(object sender, EventArgs e)
	{
		// Both pickers need a selection; otherwise an alert is shown and nothing is saved.
		if (pkrWeapon.SelectedItem == null || pkrMagazine.SelectedItem == null)
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert(PrinoVex.Application.StateManager.G(PrinoVex.Application.StaticSTrings.ControlSelect), this.Window));
			return;
		}
		// The weapon that is handed in is taken from WeaponRowGuid, not from the pkrWeapon
		// selection.
		if (WeaponRowGuid == System.Guid.Empty)
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert(PrinoVex.Application.StateManager.G("Active form must have WeaponRowGuid", Application.StringType.Error), this.Window));
			return;
		}
		Database.Models.SaveWeaponResponse result = await App.Engine.Database.GetWeapon(WeaponRowGuid);
		Database.Models.Weapons weapon = result.ResponsePayload;
		// Guid.Parse throws a FormatException if the magazine picker's SelectedValue text is not a
		// GUID.
		Database.Models.SaveWeaponResponse magazineEnableResult = await App.Engine.Database.GetWeapon(System.Guid.Parse(pkrMagazine.SelectedValue.ToString()));
		Database.Models.Weapons magazine = magazineEnableResult.ResponsePayload;
		magazine.Available = false;
		magazine.Status = "UitDeVoorraad";
		await App.Engine.Database.SaveWeapon(magazine, false);

		// Passing false means that a successful hand-in raises Next.
		await HandInWeapon(weapon, false);
	}

	private async Task HandInWeapon(Database.Models.Weapons weapon, bool knsaMessage)
	{
		weapon.Available = true;
		weapon.IsCheckedOut = false;
		weapon.MaintenanceEnabled = false;
		weapon.Status = "Beschikbaar";
		weapon.MemberRowGuid = Guid.Empty;
		Database.Models.SaveWeaponResponse weaponSavedResult = await App.Engine.Database.SaveWeapon(weapon, false);
		// Any status other than updated stops the method before the handout history is read or
		// changed.
		if (weaponSavedResult.Status != Database.Models.SaveWeaponResponse.eSaveStatus.updated)
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert(PrinoVex.Application.StateManager.G(PrinoVex.Application.StaticSTrings.ControlErrorUpdate), this.Window));
			return;
		}
		// The handout record is found through WeaponRowGuid, the same key used to load the weapon.
		Database.Models.WeaponsHandoutHistory handoutHistory = await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(WeaponRowGuid);
		if (handoutHistory.RowGuid == Guid.Empty)
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert(PrinoVex.Application.StateManager.G("Weapon handoutrecord could not be found", Application.StringType.Error), this.Window));
		}

		handoutHistory.HandinDate = DateTime.Now;
		handoutHistory.HandinLoggedOnUser = App.Engine.LoggedOnUser.RowGuid;
		Database.Models.SaveWeaponHandoutHistoryResponse handoutHistorySavedResult = await App.Engine.Database.SaveWeaponsHandoutHistory(handoutHistory, false);
		if (handoutHistorySavedResult.Status == Database.Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.updated)
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert( PrinoVex.Application.StateManager.G(PrinoVex.Application.StaticSTrings.ControlHandUpSuccess), this.Window));
			// When knsaMessage is true, the success alert still appears, but Next is not raised
			// and SelectedWeaponIndex keeps its value.
			if (!knsaMessage)
			{
				nextHandler?.Invoke(this, EventArgs.Empty);
				SelectedWeaponIndex = -1;
			}
		}
		else
		{
			await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PrinoVex.Web.Messages.ShowAlert(PrinoVex.Application.StateManager.G(PrinoVex.Application.StaticSTrings.ControlErrorUpdate), this.Window));
			return;
		}
	}
}
