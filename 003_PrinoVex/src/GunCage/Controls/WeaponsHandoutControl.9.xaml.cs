/*
 * Records the handout of the weapon in the shopping basket to the basket's member, once the
 * operator confirms it. The weapon is looked up again by its row GUID, a handout history entry is
 * saved, and then the weapon record is marked as lent out and linked to that entry. Only when
 * every step succeeds is a telemetry event logged, pending alerts cancelled and DishedOut raised;
 * every failure shows an alert and returns false.
 */
using PrinoVex.Database.Helpers;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Query.Generic;
using PrinoVex.GunCage.Models;
using PrinoVex.Helpers;
using PrinoVex.Interface;
using PrinoVex.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Picker;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
	private async Task<bool> HandOutWeaponAsync()
	{
		// The confirmation wait uses the shared alert token, so cancelling that token elsewhere
		// also ends this wait.
		if (await AlertMessageCtrl.WaitForResponse("Heeft u het wapen meegegeven?", Colors.Orange, _cts_alert_messages.Token, true))
		{
			App.Engine.ChangePedingActionUIState(Engine.ePedingState.WaitingForDatabaseUpdate);
			Database.Models.Weapons weapons = await App.Engine.Database.WeaponsGetByRowGuid(this.GunCageShoppingBasket.WeaponRowGuid);
			// Any returned record whose RowGuid differs from the basket's is treated as not found,
			// and nothing is saved.
			if (weapons.RowGuid != this.GunCageShoppingBasket.WeaponRowGuid)
			{
				Page page = App.Page;
				string title = "Storing...";
				string message = "Software storing. Wapen wat uitgegeven dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder.";
				await page.DisplayAlertAsync(title, message, "Okay");
			}
			else
			{
				// The history entry is saved first because its RowGuid is stored on the weapon
				// below.
				SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = await App.Engine.Database.SaveWeaponsHandoutHistory(new WeaponsHandoutHistory
				{
					WeaponsRowGuid = weapons.RowGuid,
					MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
					HandoutLoggedOnUser = App.Engine.LoggedOnUser.RowGuid,
					HandoutDate = DateTime.Now
				}, false);
				// Any status other than new_registration stops here, leaving the weapon record
				// unchanged.
				if (saveWeaponHandoutHistoryResponse.Status != SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration)
				{
					Page page2 = App.Page;
					if (page2 != null)
					{
						string title2 = "Storing...";
						string message2 = $"Warning. Wapen wat uitgegeven dient te worden kan niet meer worden gewijzigd. (Error: {saveWeaponHandoutHistoryResponse.Status})";
						await page2.DisplayAlertAsync(title2, message2, "Okay");
					}
				}
				else
				{
					weapons.Available = false;
					weapons.MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid;
					weapons.Status = "Uitgeleend";
					weapons.WeaponsHandoutHistoryRowGuid = saveWeaponHandoutHistoryResponse.WeaponHandout.RowGuid;
					SaveWeaponResponse saveWeaponResponse = await App.Engine.Database.SaveWeapon(weapons, false);
					if (saveWeaponResponse.Status != SaveWeaponResponse.eSaveStatus.updated)
					{
						Page page3 = App.Page;
						string title3 = "Storing...";
						string message3 = $"Software storing. Wapen wat uitgegeven dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder. (Error: {saveWeaponResponse.Status})";
						await page3.DisplayAlertAsync(title3, message3, "Okay");
					}
					else
					{
						Telemetry.TrackEvent("WEAPON_HANDOUT", new Dictionary<string, string>
						{
							{ "MemberRowGuid", this.GunCageShoppingBasket.MemberRowGuid.ToString() },
							{
								"MemberFullName",
								this.GunCageShoppingBasket.Member.FullName
							},
							{ "PerformedBy", App.Engine.LoggedOnUser.RowGuid.ToString() },
							{
								"LoggedOnUserFullName",
								App.Engine.MyProfile.FullName
							},
							{ "WeaponId", this.GunCageShoppingBasket.WeaponId },
							{ "WeaponModel", this.GunCageShoppingBasket.Model }
						});
						// Cancelling the shared token ends any other alert still waiting on it
						// before subscribers are notified.
						_cts_alert_messages.Cancel();
						DishedOut?.Invoke(this, EventArgs.Empty);
						return true;
					}
				}
			}
			// Reached when a lookup or save fails.
			return false;
		}
		// Reached when the operator declines the confirmation.
		return false;
	}
}
