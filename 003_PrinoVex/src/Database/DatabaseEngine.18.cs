/*
 * Sums the system member's end-of-day correction sales lines, and keeps a table of database
 * version rows. A new version row is added only when the stored version is exactly 1.0.0 and older
 * than the running application version.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {           

        public async Task<double> TodaysSales()
        {
            // Only sales lines for the system member whose line item name exactly matches this
            // literal are counted; all other lines are ignored.
            var t = await _database.Table<SalesData>().Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "!!Kas correctie (einde dag)!!").ToListAsync();
            var sum = 0.0;
            // An empty result returns 0.0.
            foreach (var i in t) sum += i.TotalPrice;
            return sum;
        }        

        async Task CheckDatabaseVersion()
        {
            // Only a newly created table gets the 2.0.0 seed row, so existing tables keep their
            // rows.
            if (await _database.CreateTableAsync<DatabaseVersion>() == SQLite.CreateTableResult.Created){
                var t = new DatabaseVersion(){
                    Version = new Version(2, 0, 0),
                    DatabasePath = _databasePath
                };
                await _database.InsertAsync(t);
            }

            var currentDbVersion = await GetSingleFromQuery<DatabaseVersion>($"SELECT MAX(Version) FROM DatabaseVersion LIMIT 1", true);
            // A database seeded at 2.0.0 never matches here. For example, a stored 1.0.0 with
            // application version 2.1.0 appends a 2.1.0 row.
            if (IsOldDbVersion(currentDbVersion) && AppVersion > currentDbVersion.Version)
            {
               _logger.LogWarning($"Upgrading database from Version {currentDbVersion.Version} to New Version {AppVersion}");
               IsInUpgrade = true;

                var dbVersion = new DatabaseVersion(){
                    Version = AppVersion,
                };
                // Unlike the seed row, this row sets no DatabasePath.
                await _database.InsertAsync(dbVersion);
                IsInUpgrade = false;
            }                         
        }

        bool IsOldDbVersion(DatabaseVersion dbVersion)
        {
            return dbVersion.Version == new Version(1, 0, 0) ? true : false;
        }
    }
}
