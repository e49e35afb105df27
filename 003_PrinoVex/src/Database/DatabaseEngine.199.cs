/*
 * Updates a weapon's maintenance and checkout state, and shuts the database down. The weapon
 * update gives the weapon to the manager member and saves it, then records a handout history row
 * for that same member. Shutdown notifies DatabaseShuttingDown subscribers, then locks, closes and
 * unlocks the database.
 */
using System;
using System.IO.Compression;
using System.Net.Mail;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable {

	/* Public */

	public async Task<SaveWeaponResponse> SaveWeaponsHandoutHistoryStatus (Guid rowGuid, bool maintenanceEnabled, bool isCheckedOut) {
		Weapons weapons = await GetWeaponByGuid(rowGuid);
		weapons.MaintenanceEnabled = maintenanceEnabled;
		// Available is always the inverse of maintenanceEnabled: passing true gives Available
		// false and status "In onderhoud".
		weapons.Available = !maintenanceEnabled;
		weapons.IsCheckedOut = isCheckedOut;
		weapons.Status = maintenanceEnabled ? "In onderhoud" : "Beschikbaar";
		Guid goeierRowGuid = await GetWeaponsManager();
		weapons.MemberRowGuid = goeierRowGuid;
		SaveWeaponResponse saveWeaponResponse = await SaveWeapon(weapons, false);

		// Add history entry for the specific status change
		await SaveWeaponsHandoutHistory(new WeaponsHandoutHistory {
			WeaponsRowGuid = weapons.RowGuid,
			MemberRowGuid = goeierRowGuid,
			HandoutLoggedOnUser = App.Engine.LoggedOnUser.RowGuid,
			HandoutDate = DateTime.Now
		}, false);
		return saveWeaponResponse;
	}

	public async Task ShutdownAsync () {
		_Log.LogInformation("Database shutdown initiated.");
		// The local copy keeps a concurrent unsubscribe from nulling the handler between the check
		// and the call.
		DatabaseShutdownHandler shutdownHandler = DatabaseShuttingDown;
		if (shutdownHandler is not null) {
			shutdownHandler(this, EventArgs.Empty);
		}
		await LockDb("Shutdown event");
		await _database.CloseAsync();
		UnlockDb("Release event");
		_Log.LogInformation("Database shutdown completed.");
	}

	/* Private */

}
