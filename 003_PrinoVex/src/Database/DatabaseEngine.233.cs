using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// Main Database class using SQLite-net-pcl - https://www.sqlite.org/doc_encryption.html
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        private const string DbFilename = "PrinoVex_DATABASE_";

        private SQLiteAsyncConnection _database;

        public const SQLiteOpenFlags openFlags =
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.FullMutex;



        /// <summary>
        /// Create the tables in the database. IF they do not exist!
        /// </summary>
        private async Task<bool> Initialize()
        {
            // Once a connection exists, later calls skip both opening and table creation.
            if (_database is not null) 
                return true;

            // Up to three attempts are made; the first one that succeeds ends the loop.
            for (int i = 0; i < 3; ++i)
            {
                try
                {
                    // The file name includes the value from GetGuid, so each distinct value opens
                    // a separate database file. Building the connection can throw, which is why it
                    // sits inside the retry loop.
                    _database = new SQLiteAsyncConnection($"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) /* IMPORTANT use MyDocuments so Visual studio IDE cannot delete it! */}/BrivevioAdministratie_Storage/{DbFilename}{VariableComponents.GetGuid()}.db", openFlags);
                    break;
                }
                catch
                {
                    // Clearing the field on failure lets the null check below tell whether every
                    // attempt failed.
                    _database?.Dispose();
                    _database = null;
                }
            }

            // After three failures, callers get null or false instead of an exception.
            if (_database is null)
                return false;

            // Creates the table only if it is missing; the returned result is not used.
            var creatShooterData = await _database.CreateTableAsync<ShooterDataModel>(CreateFlags.None);

            var createSalesHistory = await _database.CreateTableAsync<SalesDataHistory>(CreateFlags.None);

            return true;
        }

        /// <summary>
        /// Get all the shooter data from the database.
        /// </summary>
        /// <returns>All shooters</returns>
        public async Task<IEnumerable<ShooterDataModel>> GetleShootersAsync()
        {
            // Initialize the database.
            if (!await Initialize())
                return null;

            return await _database.Table<ShooterDataModel>().ToListAsync();
        }

        /// <summary>
        /// Get all the sales data history from the database.
        /// </summary>
        /// <returns>All sales data history</returns>
        public async Task<IEnumerable<SalesDataHistory>> GetSalesHistoriesAsync()
        {
            // Initialize the database.
            if (!await Initialize())
                return null;

            return await _database.Table<SalesDataHistory>().ToListAsync();
        }

        public async Task<bool> UpdateSalesDataHistory()
        {
            // Initialize the database.
            if (!await Initialize())
                return false;

            // This calls Initialize again, which returns at once because the connection already
            // exists.
            var salesHistories = await GetSalesHistoriesAsync();
            if (salesHistories is not null)
            {
                foreach (SalesDataHistory salesHistory in salesHistories)
                {
                    // Every row is reset and written with its own update, so a failure partway
                    // leaves the earlier rows already changed.
                    salesHistory.PaymentType = EnumPaymentType.not_set;
                    await _database.UpdateAsync(salesHistory);
                }
            }
            else
                return false;
            return true;
        }

        #region IDisposable

        protected bool _isDisposed = false;

        /// <summary>
        /// Dispose the current database.
        /// </summary>
        /// <param name="disposing">true if disposing unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, including the finalizer, do nothing after the
            // first.
            if (!_isDisposed)
            {
                _database?.InvokeDispose();
                _database?.CloseAsync();
                _database = null;
            }
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose the manager.
        /// </summary>
        public void DisposeCollectionNumber()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A destructor that is called by the garbage collector on finalize.
        /// </summary>
        ~DatabaseEngine() => Dispose(false);

        /// <summary>
        /// Dispose and DisposeCollectionNumber do the same thing.
        /// </summary>
        public void Dispose() => DisposeCollectionNumber();

        #endregion IDisposable
    }
}
