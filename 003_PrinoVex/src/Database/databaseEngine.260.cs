using PrinoVex.Database.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

using System.Security.Cryptography;

namespace PrinoVex.Database;

// This class handles all database interaction and abstracts it from the rest of the application. 
// It hides the underlying data provider.
public partial class DatabaseEngine : IDisposable
{
    // This field holds the SQLiteAsyncConnection, uses the connection string read in InitializeAsync.
    private SQLiteAsyncConnection _database;

    #region Constructor and Destructors
    public async Task<bool> InitializeAsync()
    {
        // Set the database connection string and Create a connection for our primary database.
        string connectionString = Preferences.Get("DB", "sibas.db"); // Reads the connection string saved on the device
        _database = new SQLiteAsyncConnection(connectionString);

        // Only the Caliber table decides the outcome: any result other than Created, including
        // Migrated for a changed model, counts as an existing database and skips creating the
        // other tables.
        switch ( await _database.CreateTableAsync<Caliber>() )
        {
            case CreateTableResult.Created:

                // On first use the remaining tables are created one after another; if one of these
                // calls throws, the Caliber table already exists, so later runs return true
                // without creating the rest.
                await _database.CreateTableAsync<CaliberTypes>();       
                await _database.CreateTableAsync<AttendanceHistory>();  
                await _database.CreateTableAsync<Attendance>();         
                await _database.CreateTableAsync<Weapons>();            
                // Caliber already exists at this point, so this call finds the table in place.
                await _database.CreateTableAsync<Caliber>();            
                await _database.CreateTableAsync<WeaponCategory>();     
                await _database.CreateTableAsync<WeaponTypes>();        
                await _database.CreateTableAsync<AmmunitionCategories>();    
                await _database.CreateTableAsync<Wallet>();             
                await _database.CreateTableAsync<Target>();             
                await _database.CreateTableAsync<SalesData>();          
                await _database.CreateTableAsync<AttendanceStatusType>();
                await _database.CreateTableAsync<WalletTransactionHistory>();
                await _database.CreateTableAsync<MailboxQueue>();        
                // False means the tables were just created, not that initialization failed.
                return false;

            default: return true; // De tabellen bestaan al
        }
    }

    // The Dispose Method takes care of cleaning up any resources that we own in the class.
    // We don't own any unmanaged resources, so we don't need to clean up.
    // We also don't own any managed resources, so we don't need to dispose of them.
    protected virtual void Dispose( bool disposing ) { }

    #endregion
}
