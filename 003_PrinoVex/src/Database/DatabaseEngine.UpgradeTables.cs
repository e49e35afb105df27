/*
 * Brings the SQLite schema up to date by asking sqlite-net to create or migrate one table per
 * model class. Each call is awaited in turn on the caller's connection, and every per-table
 * outcome is folded into one success flag. A table counts as good when its result equals the
 * caller's expected result, or when the table was newly created.
 */
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using PrinoVex.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Returns true only if every table reported an accepted result. Exceptions thrown by
        /// CreateTableAsync are not caught here, so they reach the caller and stop the remaining
        /// tables.
        /// </summary>
        public async Task<bool> UpgradeDatabase(SQLiteAsyncConnection dbToRebuild, CreateTableResult expectedResult)
        {
            bool rebuildSucceeded = true;

            // On bools, &= evaluates its right side even when the flag is already false. A
            // rejected result therefore does not skip the later tables; it only keeps the final
            // answer false.
            rebuildSucceeded &= await CreateDatabase<DatabaseVersion>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<BrivevioLog>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Setting>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Weapons>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<User>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<AmmunitionCategories>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<AmmunitionDivisions>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Target>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Caliber>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<CaliberTypes>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<BrivevioUserActivityLog>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<AttendanceHistory>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<WeaponsHandoutHistory>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<TimedEvents>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Queue>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<WalletTransactionHistory>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<StoreCategorySubcategory>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<CanteenItems>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<TransactionIdData>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<CanteenItemsStock_SOD>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<SalesData>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<IntroduceeRegister>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<Wallet>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserTagTypes>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserRoles>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserRoleActions>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<RolesUserRoleActions>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserTags>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserTagsUserRoles>(dbToRebuild, expectedResult);
            rebuildSucceeded &= await CreateDatabase<UserSkill>(dbToRebuild, expectedResult);

            // One rejected table among the thirty makes this false, even though the other tables
            // may already have been created or migrated.
            return rebuildSucceeded;
        }

        /// <summary>
        /// The new() constraint is needed because sqlite-net's CreateTableAsync&lt;T&gt; places the
        /// same constraint on its type argument.
        /// </summary>
        private async Task<bool> CreateDatabase<typeToCreate>(SQLiteAsyncConnection dbToRebuild, CreateTableResult expectedResult) where typeToCreate : new()
        {
            var result = await dbToRebuild.CreateTableAsync<typeToCreate>();
            // Created is always accepted. With expectedResult Migrated, an existing table
            // (Migrated) passes and so does a missing one (Created). With expectedResult Created,
            // a Migrated result is rejected.
            return result == expectedResult || result == CreateTableResult.Created;
        }
    }
}
