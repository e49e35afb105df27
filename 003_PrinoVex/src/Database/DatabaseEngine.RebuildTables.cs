/*
 * Rebuilds the schema of a given SQLite connection by running CreateDatabase<T> for 23 model types
 * and reporting whether every one of them succeeded. Each call is awaited before the next begins,
 * so the types are handled strictly in the listed order on the one connection. The same expected
 * CreateTableResult is passed to every call. The combined bool is the only outcome, so a caller
 * cannot tell which type failed.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using SQLite;
using System.IO.Compression;
using System.Linq.Expressions;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task<bool> RebuildDatabaseAsync(SQLiteAsyncConnection dbToRebuild, CreateTableResult expectedResult)
    {
        // Starts true so that a run where every step succeeds returns true; one false anywhere
        // keeps it false.
        bool success = true;

        // Compound &= on bool does not short-circuit, so each later CreateDatabase call still runs
        // after a failure; e.g. false for Ammunition and then true for the other 22 still returns
        // false.
        success &= await CreateDatabase<Ammunition>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<UserSettings>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Target>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Caliber>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<CaliberTypes>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<SytarexTypes>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<SytarexCards>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Weapons>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<SytarexResults>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<CanteenItemsStock_SOD>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Wallet>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<CanteenItems>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<SalesDataHistory>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<MemberCategories>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<WeaponCategory>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<WeaponsHandoutHistory>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<ShooterDataModel>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<DatabaseVersion>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Attendance>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<AttendanceStatusType>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<Queue>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<TimedEvents>(dbToRebuild, expectedResult);
        success &= await CreateDatabase<BrivevioLog>(dbToRebuild, expectedResult);

        return success;
    }
}
