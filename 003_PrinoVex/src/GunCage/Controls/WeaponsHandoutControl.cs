using PrinoVex.Database.Models;
using PrinoVex.Models;

using Microsoft.Maui.Graphics;

using static PrinoVex.Common.Enums;
using static PrinoVex.Common.Extensions;

using static PrinoVex.Pages.Sales;
using PrinoVex.Utils;
using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.Maui.Buttons;


namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
	/// <summary>
	/// Loads the basket's weapon into SelectedWeapon. Returns false before the control is loaded,
	/// when the RowGuid does not match, or when the lookup throws.
	/// </summary>
	private async Task<bool> InitViews()
	{
		bool result = false;

		if (!this.IsLoaded)
			return false;

		try
		{
			Weapons weapons = await App.Engine.Database.GetWeaponByRowGuid(this.GunCageShoppingBasket.WeaponRowGuid);

			// Only a record whose RowGuid matches the basket's weapon is shown.
			if (weapons.RowGuid == this.GunCageShoppingBasket.WeaponRowGuid)
			{
				this.SelectedWeapon = await WeaponsModel.Convert(weapons);
				result = true;
			}
		}
		catch (Exception ex)
		{
			App.Log?.Error("Functions[CheckIfLicenceOwnerExists]:", ex);
		}

		return result;
	}

	/// <summary>
	/// Saves the handout history first and then marks the weapon as lent. Returns true only when
	/// the weapon save reports an update.
	/// </summary>
	private async Task<bool> ChangeStatusWeapon()
	{
		bool result = false;

		try
		{
			Weapons weapons = await History.WeaponsModel.Convert(this.SelectedWeapon);

			if (weapons.RowGuid == this.GunCageShoppingBasket.WeaponRowGuid)
			{
				SaveWeaponHandoutHistoryResponse history = await SaveHandoutHistory();

				// The weapon is changed only after the history row is created, because the history
				// RowGuid is stored on the weapon.
				if (history.Status == SaveWeaponHandoutHistoryResponse.eSaveStatus.created)
				{
					weapons.Available = false;
					weapons.MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid;
					weapons.Status = "Uitgeleend";
					weapons.WeaponsHandoutHistoryRowGuid = history.WeaponHandout.RowGuid;

					SaveWeaponResponse response = await App.Engine.Database.SaveWeapon(weapons, false);

					// SelectedWeapon is refreshed only on an update status.
					if (response.Status == SaveWeaponResponse.eSaveStatus.updated)
					{
						this.SelectedWeapon = await WeaponsModel.Convert(weapons);
						result = true;
					}
				}
				else
				{
					// The weapon record is left unchanged here, and staff see the returned status.
					await App.Page.DisplayAlertAsync($"Storing...", $"Software storing. Wapen is uitgegeven. De history kan niet worden weggeschreven in de database. Neem contact opmet uw systeembeheerder. (Error: {history.Status.ToString()})", "Okay");
				}
			}

		}
		catch (Exception ex)
		{
			App.Log?.Error("Functions[ChangeStatusWeapon]:", ex);
		}

		return result;
	}

	private async Task<SaveWeaponHandoutHistoryResponse> SaveHandoutHistory()
	{
		SaveWeaponHandoutHistoryResponse result = new SaveWeaponHandoutHistoryResponse(SaveWeaponHandoutHistoryResponse.eSaveStatus.created);

		try
		{
			result = await App.Engine.Database.SaveWeaponHandoutHistory(this.GunCageShoppingBasket.Convert(), false);
		}
		catch (Exception ex)
		{
			App.Log?.Error("Functions[SaveHandoutHistory]:", ex);
		}

		return result;
	}
}
