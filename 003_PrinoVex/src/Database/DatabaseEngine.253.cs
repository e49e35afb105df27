/*
 * Sets up the local SQLite store for the partial DatabaseEngine: InitializeAsync creates every
 * table, then seeds defaults in a fixed order (settings, types, results, cards), backfills
 * hand-out dates, and checks targets before marking the engine ready. Each seeder returns early
 * when its table already holds rows, so repeated starts do not duplicate data. Results are built
 * from type rows and cards from the first two result rows, so types must exist before results, and
 * results before cards. ResetSytarexCards empties the four card-related tables and reruns the same
 * seeders. Errors are caught and swallowed throughout.
 */
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{

    /// <summary>
    /// Set only after the whole sequence completes, so a failed run leaves it false and the next
    /// call retries from the start.
    /// </summary>
    public bool IsInitialized { get; private set; } = false;


    public async Task<bool> InitializeAsync()
    {
        // After a successful run, later calls return true at once without touching the database.
        if (IsInitialized)
            return true;

        try
        {
            // 1. Settings Migratie
            var setmaster = await GetMasterSettingsAsync();
            
            
            Setting setting = null;
            Setting setting_old1 = null; 
            

            // 2. Tabellen aanmaken
            await _database.CreateTableAsync<mp_admin>();
            // Tables must exist before the seeders below query them.
            await _database.CreateTableAsync<AdminResults>();
            await _database.CreateTableAsync<SytarexTypes>();
            await _database.CreateTableAsync<SytarexCards>();
            await _database.CreateTableAsync<SytarexResults>();
            await _database.CreateTableAsync<Target>();
            await _database.CreateTableAsync<Models.Config>();
            await _database.CreateTableAsync<Data>();

            // 4. Default data laden
            await CreateDefaultSettingsAsync();

            // Reordering these calls on a fresh database would leave results or cards unseeded,
            // because each seeder reads the table filled by the call before it.
            await CreateDefaultSytarexTypesAsync();
            await CreateDefaultSytarexResultsAsync();
            await CreateDefaultSytarexCardsAsync();

            // Runs on every start and fills each missing hand-out date with its last change date.
            // Stored hand-out dates are kept.
            foreach (var item in await GetSytarexResultsAsync())
            {
                // Unset dates hold default(DateTime), which is DateTime.MinValue, and only those
                // rows are rewritten.
                if (item.CardHandOutDate != default)
                    continue;
                item.CardHandOutDate = item.LastChangeDate;
                await SaveSytarexResult(item, false);
            }

            await CreateDefaultTargetsAsync();
            
            // The seeders catch their own exceptions, so a failed seed does not stop this flag
            // from being set.
            IsInitialized = true;
     
            return true;
        }
        catch (Exception ex)
        {
         
            // The exception is discarded; callers only see false, and IsInitialized stays false.
            return false;
        }
    }
    
    /// <summary>
    /// Hermaakt de SYTAREX kaart configuraties (gebruikt bij het reset-scherm).
    /// </summary>
    public async Task ResetSytarexCards()
    {
        // An exception stops the remaining steps silently, which can leave tables empty until the
        // seeders next run.
        try
        {
            // Deleting first lets each seeder's emptiness check pass so the defaults are written
            // again; mp_admin, AdminResults, Config and Data are left untouched.
            await _database.DeleteAllAsync<SytarexTypes>();
            await _database.DeleteAllAsync<SytarexCards>();
            await _database.DeleteAllAsync<Target>();
            await _database.DeleteAllAsync<SytarexResults>();
            await CreateDefaultSytarexTypesAsync();
            await CreateDefaultTargetsAsync();
            await CreateDefaultSytarexResultsAsync();
            await CreateDefaultSytarexCardsAsync();
        }
        catch (Exception ex)
        {
   
        }
    }

    /// <summary>
    /// Maakt standaard types aan als de tabel leeg is.
    /// </summary>
    private async Task CreateDefaultSytarexTypesAsync()
    {
        try
        {
            var types = await GetSytarexTypesAsync();
            // A single existing row skips seeding, so a partly filled table is not topped up.
            if (types.Count > 0) return;

            // Rows are inserted one by one; if one insert throws, the rows before it stay, and the
            // count check then skips seeding on later runs.
            await _database.InsertAsync(new SytarexTypes { type = "KPA", c1 = "Compacte Persoons", c2 = "Compacte Vervoer", c3 = "Handen met autoriteit", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
            await _database.InsertAsync(new SytarexTypes { type = "KPPB", c1 = "P-beveiliger", c2 = "---", c3 = "---", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
            await _database.InsertAsync(new SytarexTypes { type = "KA", c1 = "Arrestant", c2 = "---", c3 = "---", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
            await _database.InsertAsync(new SytarexTypes { type = "KT", c1 = "Transportstoelen", c2 = "---", c3 = "---", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
            await _database.InsertAsync(new SytarexTypes { type = "KW", c1 = "Wapens", c2 = "---", c3 = "---", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
            await _database.InsertAsync(new SytarexTypes { type = "KV", c1 = "Voorwerpen", c2 = "---", c3 = "---", d1 = "", d2 = "", d3 = "", cIndex = -1}, typeof(SytarexTypes));
        }
        catch (Exception)
        {
            return;
        }
    }

    /// <summary>
    /// Maakt standaard kaarten aan als de tabel leeg is.
    /// </summary>
    private async Task CreateDefaultSytarexCardsAsync()
    {
        try
        {

            var cards = await GetSytarexCardsAsync();
            if (cards.Count > 0) return;

            // The list holds result rows, and each card copies its type and result from one of
            // them. With fewer than two results, no cards are created.
            var types = await GetSytarexResultsAsync();
            if (types.Count >= 2)
            {
                // The first card expires three months after seeding and the second expired three
                // months before it, giving one valid and one expired card.
                await _database.InsertAsync(new SytarexCards { rfid = "0000001", type = types[0].type, expiry_date = DateTime.Now.AddMonths(3), status = "active", sytarexResult = types[0].result}, typeof(SytarexCards));
                await _database.InsertAsync(new SytarexCards { rfid = "0000002", type = types[1].type, expiry_date = DateTime.Now.AddMonths(-3), status = "active", sytarexResult = types[1].result}, typeof(SytarexCards));
            }
        }
        catch (Exception)
        {
            return;
        }
    }

    /// <summary>
    /// Maakt standaard resultaten aan als de tabel leeg is.
    /// </summary>
    private async Task CreateDefaultSytarexResultsAsync()
    {
        try
        {

            var types = await GetSytarexResultsAsync();
            if (types.Count > 0) return;

            // i rises once per type, so six seeded types get LastChangeDate values of now plus 1
            // through 6 days, each copied to CardHandOutDate.
            int i = 1;
            foreach (SytarexTypes item in await GetSytarexTypesAsync())
            {
                var a = new SytarexResults { c1 = true, c2 = true, c3 = true, d1 = true, d2 = true, d3 = true, type = item.type, autorisation = "Nederland", comment = "Opmerkingen kaart", result = false };
                a.LastChangeDate = DateTime.Now.AddDays(i++);
                a.CardHandOutDate = a.LastChangeDate;
                
                // ALLEEN INSERTEN - GEEN UPDATEASYNC!
                await _database.InsertAsync(a, typeof(SytarexResults));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Maakt standaard resultaten aan als de tabel leeg is.
    /// </summary>
    private async Task CreateDefaultTargetsAsync()
    {
        try {
            // Heeft default data? Sla deze stap over.
            var targets = await GetTargetsAsync();
            // Only checks for existing targets; nothing is inserted when the table is empty.
            if (targets.Count > 0) return;
        }
        catch (Exception ex)
        {
        }
    }
}
