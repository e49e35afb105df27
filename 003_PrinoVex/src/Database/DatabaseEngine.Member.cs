using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// Member fetching logic in database engine
    /// </summary>
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Upgrades database on start up for database structure table update
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpgradeDatabaseLayout()
        {
            _Log.LogInformation("Processing upgrade database layout");

            // recreate the member categories table
            _ = await _database.DropTableAsync<MemberCategories>();
            // Dropping first means the table is always rebuilt empty, so any stored member
            // categories are lost on every upgrade.
            var result = await _database.CreateTableAsync<MemberCategories>();
            var ready = result == CreateTableResult.Created || result == CreateTableResult.Migrated;
            if (!ready)
                _Log.LogError("Failed to create MemberCategories table during upgrade from 0.0.19");

            // create new table
            result = await _database.CreateTableAsync<WeaponsHandoutHistory>();
            // Uses a non-short-circuit AND so the hand-out table is created even when the
            // categories table failed.
            ready = (result == CreateTableResult.Created || result == CreateTableResult.Migrated) & ready;

            // The flag reset runs only when both tables were created or migrated.
            if (ready)
            {
                foreach (WeaponsHandoutHistory item in await _database.Table<WeaponsHandoutHistory>().ToListAsync())
                {
                    // Rows from before this column existed get an explicit false, so every
                    // hand-out row starts unflagged.
                    item.WasExtendedEditingTnor = false; // nog niet bestonden
                    _ = await _database.UpdateAsync(item);
                }
            }

            //ok return result
            return ready;
        }


        /// <summary>
        /// Gives every member a new row guid and saves it
        /// </summary>
        /// <returns></returns>
        public async Task<bool> AssignMemberRowGuids()
        {
            // Makes sure the member table exists before it is read; the create result is ignored.
            _ = await _database.CreateTableAsync<ShooterDataModel>();

            foreach (ShooterDataModel member in await _database.Table<ShooterDataModel>().ToListAsync())
            {
                // Every member gets a new guid on each call, so earlier guids are replaced, not
                // kept.
                member.RowGuid = Guid.NewGuid();
                _ = await SaveMember(member, true);
            }

            return true;
        }


        /// <summary>
        /// List data. If listDeleted is true the list will come from the outbox
        /// </summary>
        /// <param name="listDeleted"></param>
        /// <returns></returns>
        public async Task<List<ShooterDataModel>> ReadAllMemberData(bool listDeleted)
        {
            var items = await _database.Table<ShooterDataModel>().ToListAsync();
            // Rows with this TNoR value are always left out, whichever list is asked for.
            return [.. items.Where(e => e.IsDeleted == listDeleted && e.TNoR != "D9999999")];
        }
    }
}
