/*
 * Upgrades the database in one pass: it reads several tables, makes sure SytarexResults exists,
 * resets the flags on every Target, indexes Setting names and stores the new version, then marks
 * the engine initialized and reloads the settings.
 */
using PrinoVex.Database.Models;
using SQLite;
using System.Diagnostics;
using System.Globalization;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Methods

        public async Task<bool> UpgradeDatabaseAsync()
        {
            // Only CultureNotFoundException is caught and turned into false; any other exception
            // reaches the caller.
            try
            {
                #region  exams

                // exams
                if (StatusMessageChanged != null)
                    StatusMessageChanged(this,"Upgrading database...");
                var upgradedSettings = await _database.Table<Setting>().ToListAsync();

                var upgradedTypes = await _database.Table<SytarexTypes>().ToListAsync();

                var upgradedCards = await _database.Table<SytarexCards>().ToListAsync();

                // CreateTableAsync creates the SytarexResults table if it is absent; its return value
                // is not read here.
                var results = await _database.CreateTableAsync<SytarexResults>();

                var targets = await _database.Table<Target>().ToListAsync();
                // Each Target becomes unprotected, writable and visible, and UpdateAllAsync then
                // saves the whole list in one call.
                foreach (var target in targets)
                {
                    target.IsProtected = false;
                    target.IsReadOnly = false;
                    target.IsVisible = true;
                }
                await _database.UpdateAllAsync(targets);

                #endregion  exams

                #region  database version
                // Version(5, 2).ToString() yields "5.2", so DatabaseVersion is stored as that
                // text; the unique index requires each Setting Name to be distinct.
                Task<(string retVal, string rtNum)> curConfiguration = ExecNonQuery( string.Format("CREATE UNIQUE INDEX [Setting_Name_Index] ON [Setting]([Name]); UPDATE [Setting] SET [Value] = '{0}' WHERE [Name] = 'DatabaseVersion'", (new Version(5, 2)).ToString()));
                await curConfiguration;
                #endregion database version
                // This is reached only after the version statement completes, and ReadAllSettings
                // then reloads settings from the upgraded table.
                _isInitialized = true;
                await ReadAllSettings();

                Debug.WriteLine("Database upgraded sucessfull");

                return true;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }

        #endregion Methods
    }
}
