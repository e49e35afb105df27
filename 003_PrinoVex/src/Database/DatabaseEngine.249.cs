/*
 * Prepares the target table for SYTAREX use, optionally after the user confirms. Every existing
 * target is locked and hidden, then one SYTAREX competition card target is added. Failures are
 * logged through the error manager and rethrown.
 */
using PrinoVex.Services;
using SQLite;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> InitializeTables(bool askConfirmation)
    {
        try
        {
            var approved = false;
            if (askConfirmation)
            {
                // The confirmation is awaited on the main thread, so the captured flag holds the
                // answer before it is checked; a decline returns false before any target changes.
                await MainThread.InvokeOnMainThreadAsync(async () => approved = await ConfirmSytarexInitialization());
                if (!approved) return false;
            }

            // Existing targets become protected, read-only and hidden
            var targets = await _database.Table<Target>().ToListAsync();
            // Each target is changed and saved in turn; an empty table skips the loop.
            foreach (var target in targets)
            {
                target.IsProtected = true;
                target.IsReadOnly = true;
                target.IsVisible = false;
                _ = await SaveTarget(target, false);
            }

            // Target for the SYTAREX competition card
            _ = await SaveTarget(new Target
            {
                Amount = 9999999u,
                Barcode = "02230011",
                TargetName = "SYTAREX competitiekaart",
                Description = "Eerste 5 kaarten zijn onderdeel van de SYTAREX en zijn gratis.",
                Price = 0d,
                Photo = string.Empty,
                IsReadOnly = true,
                IsProtected = true,
                IsVisible = false
            }, false);

            // Reached only after every save call returned without throwing; their results are
            // discarded.
            return true;
        }
        catch (Exception exception)
        {
            // Failures are logged with the source and method name, then rethrown, so this method
            // never returns false for an error.
            var esm = ErrorManager.Instance().Source(nameof(DatabaseEngine)).Exception(exception);
            esm.Message("InitializeTables");
            throw;
        }
    }
}
