/*
 * Seeds the database with default rows: one member category and a fixed list of targets with
 * barcodes, prices and stock amounts. Both methods write only through SaveCategory and SaveTarget
 * and need the shared `_database` connection to be open before they are called. AddCategories only
 * seeds when the categories table is empty and reports failure through its result. AddTargets
 * writes its rows on every call, with no guard or exception handling of its own.
 */
namespace PrinoVex.Database;

using Microsoft.Maui.Storage;
using PrinoVex.Database.Models;

public partial class DatabaseEngine : IDisposable {
/// <summary>
/// Returns true either when categories already exist or when the default one was saved; returns
/// false only after an exception has been logged.
/// </summary>
public async Task<bool> AddCategories() {
        try {
            // Any existing row, including one a user created, counts as already seeded, so the
            // default category is then not added and the method returns true without writing
            // anything.
            if (await _database.Table<MemberCategories>().CountAsync() >= 1) return true;

            // RowGuid is generated fresh here, so each seeding run gives this category a new
            // identifier.
            await SaveCategory(new MemberCategories {
                CategoryName = "Police",
                Description = "Member of the police",
                IsProtected = false,
                IsReadOnly = false,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
        }
        catch (Exception e) {
            // The exception is logged rather than rethrown, so the caller sees only the false
            // result.
            Logging.WriteLog("DatabaseEngine.AddCategories()", LogType.Error, e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike AddCategories, this checks neither the row count nor existing barcodes, and it has no
    /// try/catch. A failing SaveTarget therefore stops the sequence, and the exception reaches the
    /// caller with the targets before it already saved.
    /// </summary>
    public async Task<bool> AddTargets() {
        // The first nine entries share one pattern: stock of 1000, editable, not protected and
        // visible, differing only in name, barcode and price.
        await SaveTarget(new Target {
            TargetName = "10 MTR   KKP/KKG",
            Description = "100-m-schijf Woerden",
            Amount = 1000,
            Barcode = "02230001",
            Price = 0.1,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "25 MTR   PISTOOL",
            Description = "25-m-schijf",
            Amount = 1000,
            Barcode = "02230002",
            Price = 0.2,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "50 MTR   KKG",
            Description = "50-m-schijf",
            Amount = 1000,
            Barcode = "02230004",
            Price = 0.2,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "100 MTR   GKG",
            Description = "100-m-schijf",
            Amount = 1000,
            Barcode = "02230005",
            Price = 0.35,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "100 MTR Optisch",
            Description = "100-m-schijf",
            Amount = 1000,
            Barcode = "02230006",
            Price = 0.5,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "Klein kaliber DSP",
            Description = "100-m-schijf",
            Amount = 1000,
            Barcode = "02230007",
            Price = 0.45,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "Kaarten Speldje",
            Description = "100-m-schijf",
            Amount = 1000,
            Barcode = "02230008",
            Price = 0.25,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "Schietboekje",
            Description = "Schietboekje",
            Amount = 1000,
            Barcode = "02230009",
            Price = 2.5,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        await SaveTarget(new Target {
            TargetName = "Vlaggetje",
            Description = "Veiligheidsvlag voor in het wapen",
            Amount = 1000,
            Barcode = "02230009",
            Price = 4.5,
            IsProtected = false,
            IsReadOnly = false,
            IsVisible = true,
            RowGuid = Guid.NewGuid()
        }, true);

        // This entry is the first one flagged protected and read-only and hidden from view, unlike
        // the targets above.
        await SaveTarget(new Target {
            TargetName = "Extra competitiekaart",
            Description = "Extra competitiekaart voor het verbeteren van de score.",
            Amount = 1000,
            Barcode = "02230010",
            Price = 0.5,
            IsProtected = true,
            IsReadOnly = true,
            IsVisible = false,
            RowGuid = Guid.NewGuid()
        }, true);

        // A price of 0 and a stock of 9999999 give this card no cost and a large stock. Its
        // description says the first five cards are free. It is protected, read-only and hidden
        // like the entry before it.
        await SaveTarget(new Target {
            Amount = 9999999,
            Barcode = "02230011",
            TargetName = "SYTAREX competitiekaart",
            Description = "Eerste 5 kaarten zijn onderdeel van de SYTAREX en zijn gratis.",
            Price = 0,
            Photo = string.Empty,
            IsReadOnly = true,
            IsProtected = true,
            IsVisible = false,
            RowGuid = Guid.NewGuid()
        },true);
        
            // This entry is protected and read-only like the two before it, but it is visible and
            // has a price.
            await SaveTarget(new Target {
                Amount = 9999999,
                Barcode = "02230013",
                TargetName = "Competitie starten",
                Description = "Competitie starten.",
                Price = 6.50,
                Photo = string.Empty,
                IsReadOnly = true,
                IsProtected = true,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            },true);

        // The method reaches this line only when every save completed, so it never returns false.
        return true;
    }

}
