/*
 * Builds the SQLite schema by awaiting table creation for each model type in turn on the shared
 * _database connection, so each call finishes before the next starts.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
	{
		/// <summary>
		/// Relies on _database already being opened elsewhere in DatabaseEngine. A failing call
		/// throws out of the method, so true is returned only when every table call has completed.
		/// </summary>
		private async Task<bool> CreateTables() {
			// sqlite-net creates the table from the model's mapping when it is absent and
			// otherwise adds missing columns; the returned result is discarded.
			await _database.CreateTableAsync<Ammunition>();
			await _database.CreateTableAsync<AmmunitionCategories>();
			await _database.CreateTableAsync<AmmunitionStock_SOD>();
			await _database.CreateTableAsync<Attendance>();
			await _database.CreateTableAsync<AttendanceHistory>();
			await _database.CreateTableAsync<AttendanceStatusType>();
			await _database.CreateTableAsync<Caliber>();
			await _database.CreateTableAsync<DatabaseVersion>();
			await _database.CreateTableAsync<BrivevioLog>();
			await _database.CreateTableAsync<MailboxQueue>();
			await _database.CreateTableAsync<MemberCategories>();
			await _database.CreateTableAsync<Queue>();
			await _database.CreateTableAsync<SalesData>();
			await _database.CreateTableAsync<SalesDataHistory>();
			await _database.CreateTableAsync<ShooterDataModel>();
			await _database.CreateTableAsync<TimedEvents>();
			await _database.CreateTableAsync<UserRoles>();
			await _database.CreateTableAsync<UserSettings>();
			await _database.CreateTableAsync<WalletCats>();
			await _database.CreateTableAsync<WalletTransactionHistory>();
			await _database.CreateTableAsync<WeaponCheckHistory>();
			await _database.CreateTableAsync<WeaponsHandoutHistory>();
			await _database.CreateTableAsync<WeaponTypes>();
			return true;
			}	
	}
}
