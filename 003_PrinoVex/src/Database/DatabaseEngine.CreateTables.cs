/*
 * Sets up the SQLite schema on the shared _database connection, one table per model type; the
 * timed-event and queue tables have their own methods that report whether the table was new.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Create Table

        public async Task<bool> CreateTable()
        {
            // Awaited one by one, so an exception stops the sequence and the later tables stay
            // uncreated.
            await _database.CreateTableAsync<UserSettings>(CreateFlags.None);
            await _database.CreateTableAsync<UserRoles>(CreateFlags.None);
            await _database.CreateTableAsync<Attendance>(CreateFlags.None);
            await _database.CreateTableAsync<WeaponCategory>(CreateFlags.None);
            await _database.CreateTableAsync<WeaponTypes>(CreateFlags.None);
            await _database.CreateTableAsync<Ammunition>(CreateFlags.None);
            await _database.CreateTableAsync<Target>(CreateFlags.None);
            await _database.CreateTableAsync<AttendanceStatusType>(CreateFlags.None);
            await _database.CreateTableAsync<WalletTransactionHistory>(CreateFlags.None);
            await _database.CreateTableAsync<MailboxQueue>(CreateFlags.None);
            await _database.CreateTableAsync<AmmunitionStock_SOD>(CreateFlags.None);
            // True only means every call completed, whether each table was new or migrated.
            return true;
        }

        public async Task<bool> CreateTableTimedEvents()
        {
            // False when the table already existed, so callers can spot first-time creation.
            return await _database.CreateTableAsync<TimedEvents>(CreateFlags.None) == CreateTableResult.Created;
        }

        public async Task<bool> CreateTableQueue()
        {
            // An existing Queue table likewise yields false.
            return await _database.CreateTableAsync<Queue>(CreateFlags.None) == CreateTableResult.Created;
        }

        #endregion Create Table
    }
}
