/*
 * Prepares the SQLite database at startup. DbInicialise runs three steps in order: it tries to
 * create each listed table, seeds two payment settings when they are absent, then raises a status
 * message and optimizes stored photos. Only the table step affects its boolean result.
 */
using PrinoVex.Database.Models;
using PrinoVex.Shared;
using SQLite;
using System.Collections.Concurrent;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private readonly SQLiteAsyncConnection _database;

        public async Task<bool> DbInicialise()
        {
            // Only a table call returning something other than Created or Migrated sets this
            // false, and once false it stays false; exceptions leave it unchanged.
            bool allSuccessful = true;

            // 1. Best-effort creation pass for known tables
            var tableCreations = new List<Func<Task<CreateTableResult>>>
            {
                () => _database.CreateTableAsync<Attendance>(),
                () => _database.CreateTableAsync<UserRoles>(),
                () => _database.CreateTableAsync<ShooterDataModel>(),
                () => _database.CreateTableAsync<SerialMessage>(),
                () => _database.CreateTableAsync<Setting>(),
                () => _database.CreateTableAsync<TimedEvents>(),
                () => _database.CreateTableAsync<BrivevioLog>(),
                () => _database.CreateTableAsync<Caliber>(),
                () => _database.CreateTableAsync<Weapons>(),
                () => _database.CreateTableAsync<UserSettings>(),
                () => _database.CreateTableAsync<WeaponTypes>(),
                () => _database.CreateTableAsync<TrainingPortion>(),
                () => _database.CreateTableAsync<WalletTransactionHistory>()
            };

            foreach (var task in tableCreations)
            {
                try
                {
                    var result = await task();
                    allSuccessful = allSuccessful && (result == CreateTableResult.Created || result == CreateTableResult.Migrated);
                }
                catch (Exception ex)
                {
                    // The failure is logged and the loop continues, so one failing table stops
                    // neither the other tables nor the later steps.
                    Debug.WriteLine($"Exception checking table during DbInitialise. This is expected for existing tables when using SQLCipher over SQLite3MC. {ex.Message}");
                }
            }

            // 2. Default setting pass
            var isPaymentProcessor = await LoadSetting(Settings.IsPaymentProcessor);
            // Null means the setting was never stored; an existing value is kept, so rerunning
            // initialisation does not overwrite it.
            if (isPaymentProcessor == null)
            {
                var isPaymentProcessorSettings = new Setting()
                {
                    SettingName = "IsPaymentProcessor",
                    SettingValue = false.ToString()
                };
                await SaveSetting(isPaymentProcessorSettings);
            }

            var generatePaymentFromIndex = await LoadSetting(Settings.GeneratePaymentFromIndex);
            if (generatePaymentFromIndex == null)
            {
                var generatePaymentFromIndexSettings = new Setting()
                {
                    SettingName = "GeneratePaymentFromIndex",
                    SettingValue = false.ToString()
                };
                await SaveSetting(generatePaymentFromIndexSettings);
            }

            // 2. Optimization pass
            if (StatusMessageChanged != null) { StatusMessageChanged.Invoke(this, "Optimizing data..."); }
            // Awaited, so the method returns only after photo optimization finishes.
            await OptimizeStoredPhotos();

            return allSuccessful;
        }


        public Task DbReset()
        {
            // RunContinuationsAsynchronously keeps code awaiting the returned task from running
            // inline inside the SetResult call.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            Debug.WriteLine("Resetting the database by deleting all records from the tables.");

            var tasks = new List<Task<int>>
            {
            };

            // With the list empty, Task.WhenAll completes at once; the continuation calls
            // SetResult whether the tasks succeed or fault, so the returned task never faults.
            Task.WhenAll(tasks).ContinueWith(t => { tcs.SetResult(); });

            return tcs.Task;
        }
    }
}
