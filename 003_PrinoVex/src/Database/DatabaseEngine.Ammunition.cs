/*
 * Reads and saves Ammunition rows on the shared _database connection, and most reads log any
 * exception and return an empty list or a new Ammunition instead. Saving wraps each write in a
 * LockDb/UnlockDb pair, stamps local edits, inserts rows whose ID is 0 and updates the rest. It
 * then publishes local edits to the message queue and raises OnAmmunitionChanged. GetAmmunition
 * keeps only non-deleted rows whose category is marked for sale, looking up each row's category
 * one at a time.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<List<Ammunition>> IsAmmunitionCalibersByCaliberGuid(Guid caliberRowGuid)
        {
            try
            {
                // Matches on caliber only, so rows flagged IsDeleted are returned as well.
                return await _database.Table<Ammunition>().Where(i => i.CaliberRowGuid == caliberRowGuid).ToListAsync();
            }
            catch (Exception x)
            {
                _Log.LogError(x, "");
                return new List<Ammunition>();
            }
        }
        public async Task<Ammunition> GetAmmunitionByGuid(Guid rowGuid)
        {
            try
            {
				List<Ammunition> ammunitions = await _database.Table<Ammunition>().Where(j => j.RowGuid == rowGuid).ToListAsync();
				// Several rows sharing one RowGuid are only logged, and the first row returned is
				// used.
				if(ammunitions.Count > 1 && _Log.IsEnabled(LogLevel.Information))
					_Log.LogInformation("Duplicate GUID's detected in GetAmmunitionByGuid database.");
				// A missing row yields a new Ammunition rather than null, so callers always get an
				// object back.
				return ammunitions.FirstOrDefault() ?? new Ammunition();
            }
            catch (Exception x)
            {
                _Log.LogError(x, "");
                return new Ammunition();
            }
        }

        public async Task<Ammunition> SaveAmmunition(Ammunition ammunitionStock, bool FromNetMQ = false)
        {
            await LockDb(nameof(SaveAmmunition));
            // A new ammunition (one the settings form made) gets its RowGuid here, as SaveRecord gives one.
            if (ammunitionStock.RowGuid == Guid.Empty)
                ammunitionStock.RowGuid = Guid.NewGuid();
            // Rows that arrive over NetMQ keep the sender's LastChangeDate instead of taking the
            // local clock.
            if (!FromNetMQ)
                ammunitionStock.LastChangeDate = DateTime.Now;
            var isNewer = await IsNewerRecord(ammunitionStock, FromNetMQ);
            if (FromNetMQ)
                await RewriteUniqueKey(ammunitionStock);
            // A stored row (ID set) is not inserted again: it falls through to the update.
            var result = ammunitionStock.ID == 0 ? await _database.InsertAsync(ammunitionStock) : 0;
            UnlockDb(nameof(SaveAmmunition));
            // InsertAsync returns the number of rows added, so any other value takes the update
            // path, including the 0 set for stored rows.
            if (1 == result)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Inserted new ammunition: {@Ammunition}", ammunitionStock);
            }
            else
            {
                // The lock was released after the insert attempt, so it is taken again for the
                // update alone.
                await LockDb(nameof(SaveAmmunition));
                await _database.UpdateAsync(ammunitionStock);
                UnlockDb(nameof(SaveAmmunition));
                 if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Updated ammunition: {@Ammunition}", ammunitionStock);
            }
            // Only local saves are published to the queue, so a record received from NetMQ is not
            // sent back out.
            if (!FromNetMQ)
                App.Engine.MessageQueue.AmmunitionUpdated(ammunitionStock);
            // Listeners are notified for both local and NetMQ saves.
            OnAmmunitionChanged?.Invoke(this, ammunitionStock);
            return ammunitionStock;
        }

        /// <summary>
        /// Gets the first ammunition that belongs to the given category.
        /// </summary>
        /// <param name="ammunitionCategory">The ammunition category.</param>
        /// <returns>
        /// An asynchronous result that yields the Ammunition, or a new Ammunition when none is found.
        /// </returns>
        public async Task<Ammunition> GetAmunitionByCategoryGuid(AmmunitionCategories ammunitionCategory)
        {
            // Only non-deleted rows in the category are read, and the first in query order is
            // returned.
            List<Ammunition> response = await _database.Table<Ammunition>()
                        .Where(i => i.AmmunitionCategoryRowGuid == ammunitionCategory.RowGuid &&
                                    !i.IsDeleted).ToListAsync();

            if (response.Count > 0)
            {
                return response.FirstOrDefault()  ?? new Ammunition();
            }
            else
            {
                return new Ammunition();
            }
        }

        /// <summary>
        /// Gets the ammunition.
        /// </summary>
        /// <param name="caliberRowGuid">The caliber RowGuid.</param>
        /// <returns>
        /// An asynchronous result that yields a List of Ammunition.
        /// </returns>
        public async Task<List<Ammunition>> GetAmmunition(Guid caliberRowGuid)
        {
            try
            {
                List<Ammunition> response = await _database.Table<Ammunition>()
                    .Where(i => !i.IsDeleted).ToListAsync();

                List<Ammunition> result = new List<Ammunition>();

                foreach (Ammunition amu in response)
                {
                    AmmunitionCategories ongCat =  await GetAmmunitionCategoryByGuid(amu.AmmunitionCategoryRowGuid);

                    // Only rows whose category has IsForSale set to true are kept. For example,
                    // three rows with one in a category not for sale give a list of two.
                    if (ongCat.IsForSale == false) continue;

                    result.Add(amu);
                }

                return result;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<Ammunition>();
            }
        }
    }
}
