/*
 * Hands out the engine's single shared DatabaseEngine, creating and starting it on the first
 * request while the LockDb/UnlockDb guard is held. If a backup lockout or shutdown is flagged and
 * no instance exists yet, it starts a fresh temporary database file instead of the real one. Both
 * paths block until the engine raises its start-completed event. An obsolete-database event swaps
 * the shared instance for a new engine at the path the event supplies, and errors are logged and
 * turned into a null result.
 */
using PrinoVex.Database;
using Microsoft.Extensions.Logging;
using System;
using SQLite;
using System.IO;
using System.Threading.Tasks;
using static PrinoVex.Database.DatabaseEngine;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Returns the cached _Database once it is set, so only the first caller waits for
        /// start-up; null comes back only when an exception reaches the outer catch.
        /// </summary>
        private async Task<DatabaseEngine?> GetDatabase()
        {
            try
            {
                // The lock is taken before _Database is checked, so two callers cannot both build
                // an engine; the finally releases it on every exit.
                await LockDb();

                // ----------- Use a temp database while the real one is locked
                if (LockoutDbForBackup || _ShutdownInitiated)
                {
                    if (_Log != null)
                        _Log.LogInformation("Someone is accssing the database while being restored... Feeding stuff to temp database.");

                    // A temp engine is built only when nothing is cached; an existing instance is
                    // returned unchanged.
                    if (_Database == null)
                    {
                        string tempDatabseFileFolderPath = Path.Combine(GetBrivevioPath, "BrivevioAdmin_temp.db3");

                        try
                        {
                            // Removing the previous temp file makes each temp instance start from
                            // an empty file; a failed delete is only logged and start-up
                            // continues.
                            if (File.Exists(tempDatabseFileFolderPath))
                                File.Delete(tempDatabseFileFolderPath);
                        }
                        catch (Exception ex)
                        {
                            if (_Log != null)
                                _Log.LogError(ex, "Error checking for database file", Array.Empty<object>());
                        }

                        if (_Log != null)
                            _Log.LogInformation("Starting new instance of the temp database.");

                        _Database = new DatabaseEngine(tempDatabseFileFolderPath);

                        bool startCompleted = false;
                        // The handler is subscribed before StartDatabase so the completion is not
                        // missed; the loop below polls this flag.
                        _Database.OnStartCompleted += (m) =>
                        {
                            startCompleted = true;
                        };
                        _Database.OnDbIsObsolete += (m, newdbabse) =>
                        {
                            // The handler replaces the shared field, so later callers get the new
                            // engine; the replacement is started but not waited for.
                            _Database.Close();

                            _Database = null;
                            _Database = new DatabaseEngine(newdbabse);
                            _Database.StartDatabase();
                        };
                        _Database.StartDatabase();

                        // -------- Wait until temp db has been started
                        while (startCompleted == false)
                        {
                            // Waits synchronously in 1 ms steps while the database lock is still
                            // held.
                            Task.Delay(1).Wait();
                        }
                    }

                    return _Database;
                }

                if (_Database != null)
                    return _Database;

                try
                {
                    string dbPath = Path.Combine(GetBrivevioPath, "BrivevioAdmin.db3");
                    if (_Database == null)
                        _Database = new DatabaseEngine(dbPath);

                    bool startCompleted = false;
                    _Database.OnStartCompleted += (m) =>
                    {
                        startCompleted = true;
                        _Database.OnSyncMessage += _Database_OnSyncMessage;
                    };
                    _Database.OnDbIsObsolete += (m, newdbabse) =>
                    {
                        // Close database..
                        _Database.Close();

                        _Database = null;
                        _Database = new DatabaseEngine(newdbabse);
                        _Database.OnStartCompleted += (m) =>
                        {
                            _Database.OnSyncMessage += _Database_OnSyncMessage;
                        };
                        _Database.StartDatabase();
                    };
                    _Database.OnStatusMessageChanged += _Database_OnStatusMessageChanged;
                    _Database.OnSettingsChanged += _Database_OnSettingsChanged;
                    _Database.StartDatabase();

                    // Wait until db is done init.
                    while (startCompleted == false)
                    {
                        Task.Delay(1).Wait();
                    }
                }
                catch (Exception ex)
                {
                    // After a start failure the partly built engine stays cached and is still
                    // returned, marked unhealthy with the error text appended.
                    if (_Log != null)
                        _Log.LogError(ex, "", Array.Empty<object>());

                    if (_Database != null)
                        _Database.ErrorList += ex.Message;
                    if (_Database != null)
                        _Database.Healthy = false;
                }

                if (_Database == null)
                    throw new ApplicationException("Database being returned is null.");

                return _Database;
            }
            catch (Exception ex)
            {
                if (_Log != null)
                    _Log.LogError(ex, "Error retrieving database.", Array.Empty<object>());
            }
            finally
            {
                UnlockDb();
            }

            // Reached only after the outer catch has logged an error.
            return null;
        }
    }
}
