/*
 * Loads database tables into the engine's in-memory fields. Targets are read and their hour text
 * is parsed into hour/approval pairs, and settings are loaded only after every hour parses.
 * Settings go into a key/value dictionary from which the school name is taken. The results table
 * is created or migrated before it is read.
 */
using PrinoVex.Database.Models;
using PrinoVex.Services;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.ApplicationModel;
using SQLite;
using PrinoVex.Database;
using Microsoft.Extensions.Logging;


namespace PrinoVex.Database
{
    /// <summary>
    /// Summary description for DatabaseEngine
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        private async Task LoadTargetsAsync()
        {
            // A new list replaces earlier mappings, so calling this again does not add duplicates.
            timeToMarkMappings = new List<(TimeSpan hour, bool approved)>();

            _targets = await _database.Table<Target>().ToListAsync();

            // Records whether any target is approved; each mapped hour uses its own row's
            // approval.
            bool approved = false;

            foreach (Target tg in _targets)
            {
                if (tg.Approved) approved = true;
            }

            foreach (Target tg in _targets)
            {
                var hourAsString = tg.Hour;
                // An hour such as "08:30" becomes 8h30m; the first bad value throws, leaving the
                // mappings partly filled and settings unloaded.
                if (!TimeSpan.TryParse(hourAsString, out var ts))
                {
                    throw new InvalidOperationException($"'{hourAsString}' is not a valid TimeSpan hour. Failed to load lesson data.");
                }

                timeToMarkMappings.Add((hour: ts, approved: tg.Approved));
            }
            await LoadSettingsAsync();
        }

        private async Task<int> LoadSettingsAsync()
        {
            foreach (Setting setting in await _database.Table<Setting>().ToListAsync())
            {
                // Rows overwrite matching keys; a later row with the same key wins, and keys
                // absent from the table are kept.
                _settings[setting.KeyCol] = setting.ValueCol;
            }

            // Yields null when no school name setting exists.
            SchoolName = _settings.GetValueOrDefault<string, string>(Constants.KEY_SCHOOLNAME);

            // The result is always 0.
            return 0;
        }

        private async Task LoadSytarexTypesAsync()
        {
            _sytarexTypes = await _database.Table<SytarexTypes>().ToListAsync();
        }

        private async Task LoadSytarexCardsAsync()
        {
            _sytarexKaarten = await _database.Table<SytarexCards>().ToListAsync();
        }

        private async Task LoadSytarexResultsAsync()
        {
            CreateTableResult createResult = await _database.CreateTableAsync<SytarexResults>();
            // True only when the call created or migrated the table; an unchanged existing table
            // gives false and skips the log.
            bool tableReady = createResult == CreateTableResult.Created || createResult == CreateTableResult.Migrated;

            _sytarexResults = await _database.Table<SytarexResults>().ToListAsync();

            if (tableReady)
            {
                _logger.LogInformation($"Loaded {_sytarexResults.Count} earlier imported SYTAREX results");
            }
        }
    }
}
