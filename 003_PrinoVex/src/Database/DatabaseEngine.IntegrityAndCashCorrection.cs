using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Totals the TotalPrice of every cash-correction row booked against the system account, and
    /// returns 0 when there are none. For example, rows of 25.00 and -7.50 give 17.50.
    /// </summary>
    public async Task<double> Selectkas_correctie()
    {
        double kas_correctie = 0;
        // Both conditions are translated into the SQLite query, so only matching rows are loaded.
        // The line-item name must match this exact text, so a row under any other spelling is left
        // out of the total.
        foreach (var i in await _database.Table<SalesData>().Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "!!Kas correctie!!").ToListAsync())
        {
            kas_correctie += i.TotalPrice;
        }
        return kas_correctie;
    }
    /// <summary>
    /// Creates the tables one at a time, in this order, on the given connection. Each call is
    /// awaited before the next begins. expectedResult is passed unchanged to every table's
    /// creation.
    /// </summary>
    async Task<bool> EnsureDatabaseIntegrity(SQLiteAsyncConnection dbToRebuild, CreateTableResult expectedResult)
    {
        bool modified = false;

        // Creating the AmmunitionStock_SOD table
        modified = await CreateDatabase<AmmunitionStock_SOD>(dbToRebuild, expectedResult) | modified;

        // Creating the Attendance table
        modified = await CreateDatabase<Attendance>(dbToRebuild, expectedResult) | modified;

        // Creating the AttendanceHistory table
        modified = await CreateDatabase<AttendanceHistory>(dbToRebuild, expectedResult) | modified;

        // Creating the SytarexResults table
        modified = await CreateDatabase<SytarexResults>(dbToRebuild, expectedResult) | modified;

        // Creating the SytarexTypes table
        modified = await CreateDatabase<SytarexTypes>(dbToRebuild, expectedResult) | modified;

        // Creating the IntroduceeRegister table
        modified = await CreateDatabase<IntroduceeRegister>(dbToRebuild, expectedResult) | modified;

        // Creating the MailboxQueue table
        modified = await CreateDatabase<MailboxQueue>(dbToRebuild, expectedResult) | modified;

        // Creating the SalesDataHistory table
        modified = await CreateDatabase<SalesDataHistory>(dbToRebuild, expectedResult) | modified;

        // Creating the Setting table
        modified = await CreateDatabase<Setting>(dbToRebuild, expectedResult) | modified;

        // Creating the ShooterDataModel table
        modified = await CreateDatabase<ShooterDataModel>(dbToRebuild, expectedResult) | modified;

        // Creating the TransactionIdData table
        modified = await CreateDatabase<TransactionIdData>(dbToRebuild, expectedResult) | modified;

        // Creating the UserSettings table
        modified = await CreateDatabase<UserSettings>(dbToRebuild, expectedResult) | modified;

        // Creating the UserTags table
        modified = await CreateDatabase<UserTags>(dbToRebuild, expectedResult) | modified;

        // Creating the UserTagTypes table
        modified = await CreateDatabase<UserTagTypes>(dbToRebuild, expectedResult) | modified;

        // Creating the WeaponCategory table
        modified = await CreateDatabase<WeaponCategory>(dbToRebuild, expectedResult) | modified;

        // Creating the WeaponTypes table
        modified = await CreateDatabase<WeaponTypes>(dbToRebuild, expectedResult) | modified;

        return modified;
    }
}
