/*
 * Flags the database as a workstation, then empties a series of tables and refills some from their
 * populate methods.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	private async Task SetAsWorkStation()
	{
		// Fixed to true, so Value is always "1".
		bool isWorkstation = true;
		await SaveSetting(new Setting
		{
			Key = "IsWorkstation",
			Value = isWorkstation ? "1" : "0"
		}, false);

		// Clearing first makes each populate call start from an empty table.
		await _database.DeleteAllAsync<WeaponTypes>();
		await PopulateWeaponTypes();

		await _database.DeleteAllAsync<CaliberTypes>();

		await _database.DeleteAllAsync<CanteenItems>();
		await PopulateCanteenItems();

		await _database.DeleteAllAsync<Canteen>();
		await PopulateCanteen();

		await _database.DeleteAllAsync<Target>();

		// Attendance rows are removed before their status types.
		await _database.DeleteAllAsync<Attendance>();
		await _database.DeleteAllAsync<AttendanceStatusType>();
		await PopulateAttendanceStatusTypes();

		await _database.DeleteAllAsync<SytarexResults>();
		await _database.DeleteAllAsync<SytarexTypes>();
		await PopulateSytarexTypes();

		await _database.DeleteAllAsync<Ammunition>();
		await PopulateAmmunition();
	}
}
