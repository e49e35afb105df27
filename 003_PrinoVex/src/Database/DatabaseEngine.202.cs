/*
 * Builds the SQLite schema by asking the sqlite-net async connection in _database to create one
 * table per model type. Each call is awaited before the next starts, so they run one after another
 * on that shared connection.
 */
using SQLite;
using PrinoVex.Helpers;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {


        /// <summary>
        /// _database must already be open. The null-forgiving operator only silences the compiler,
        /// so a null connection throws on the first call. sqlite-net creates each missing table and
        /// adds missing columns to existing ones.
        /// </summary>
        private async Task<bool> CreateTablesAsync()
        {
            await _database!.CreateTableAsync<AmmunitionCategories>();
            await _database!.CreateTableAsync<Attendance>();
            await _database!.CreateTableAsync<AttendanceHistory>();
            await _database!.CreateTableAsync<AttendanceStatusType>();
            await _database!.CreateTableAsync<CaliberTypes>();
            await _database!.CreateTableAsync<CanteenItems>();
            await _database!.CreateTableAsync<DatabaseVersion>();
            await _database!.CreateTableAsync<BrivevioLog>();
            await _database!.CreateTableAsync<MailboxQueue>();
            await _database!.CreateTableAsync<MemberCategories>();
            await _database!.CreateTableAsync<Queue>();
            await _database!.CreateTableAsync<SalesData>();
            await _database!.CreateTableAsync<Setting>();
            await _database!.CreateTableAsync<SubcategoryMemberships>();
            await _database!.CreateTableAsync<Target>();
            await _database!.CreateTableAsync<TimedEvents>();
            await _database!.CreateTableAsync<UserRoles>();
            await _database!.CreateTableAsync<UserSettings>();
            await _database!.CreateTableAsync<Wallet>();
            await _database!.CreateTableAsync<WalletTransactionHistory>();
            await _database!.CreateTableAsync<WeaponsHandoutHistory>();
            await _database!.CreateTableAsync<WeaponTypes>();
            // The CreateTableResult values are discarded. A failed call surfaces as an exception
            // rather than false, so reaching this line means every table call succeeded.
            return true;
        }



    }
}
