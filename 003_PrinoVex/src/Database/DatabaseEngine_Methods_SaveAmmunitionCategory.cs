using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    partial class DatabaseEngine
    {
        /// <summary>
        /// Saves a Ammunition Category. Handles all logging.
        /// <br /><br />Can add or update.
        /// </summary>
        /// <param name="ammunitionCategory"></param>
        /// <param name="FromNetMQ">When true, this is called from the MQ Subscriber.</param>
        /// <returns>The saved Ammunition Category, or an empty one when saving failed.</returns>
        public async Task<AmmunitionCategories> SaveAmmunitionCategory(AmmunitionCategories ammunitionCategory, bool FromNetMQ = false)
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{nameof(SaveAmmunitionCategory)}(). {nameof(ammunitionCategory.AmmunitionCategoryID)}: {{ammunition_category}}, {nameof(FromNetMQ)}: {{from_net_mq}}"
                    , ammunitionCategory.ID
                    , FromNetMQ
                );

            try
            {
                int RowsAffected;

                // We can't trust what we get from the UI, we must check if there is a new version of the record to be had first:
                IsNewerRecordResponse IsNewerRecord = await IsNewerAmmunitionCategory(ammunitionCategory);

                // A save from this app is swapped for the stored version only when that one is
                // newer; otherwise (and for a new category) it is stored as typed. Records arriving
                // from other devices are written as received.
                if (!FromNetMQ && IsNewerRecord.IsNewerRecord && IsNewerRecord.RecordExists)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Fetching Ammunition Category record from database with {IsEqualArgument} = {IsEqualArgument_value}, since App tried to update a older version of a Ammunition Category!"
                            , nameof(ammunitionCategory.AmmunitionCategoryID), ammunitionCategory.AmmunitionCategoryID);

                    // The UI's changes are discarded, and the stored copy with this ID is saved
                    // and announced instead.
                    ammunitionCategory = await GetAmmunitionCategory(ammunitionCategory.ID);
                }

                // Whether to update or insert is decided by the existence check made before any
                // replacement above.
                if (IsNewerRecord.RecordExists)
                {
                    // The write is done under the database lock, with the method name as owner.
                    await LockDb(nameof(SaveAmmunitionCategory));
                    try
                    {
                        RowsAffected = await _database.UpdateAsync(ammunitionCategory);
                    }
                    finally
                    {
                        UnlockDb(nameof(SaveAmmunitionCategory));
                    }
                }
                else
                {
                    // A record synced from another device carries that device's row number, which
                    // means nothing here. Resetting it to 0 lets the insert assign a local number.
                    if (ammunitionCategory.ID != 0 & FromNetMQ)
                    {
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("SaveammunitionCategory(). Received a ammunition category with a DB ID whereas expected 0!");
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("SaveammunitionCategory(). Reset the ID to 0 for AmmunitionCategoryID: {ammunition_category}", ammunitionCategory.ID);
                        ammunitionCategory.ID = 0;
                    }

                    // A new category gets its RowGuid here, by which it is found again.
                    if (ammunitionCategory.RowGuid == Guid.Empty) ammunitionCategory.RowGuid = Guid.NewGuid();
                    await LockDb(nameof(SaveAmmunitionCategory));
                    RowsAffected = await _database.InsertAsync(ammunitionCategory);
                    UnlockDb(nameof(SaveAmmunitionCategory));
                }

                // Anything other than exactly one affected row counts as failure. The caller then
                // gets an empty record instead of the input.
                if (1 != RowsAffected)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"Unable to SaveAmmunitionCategory to the database.");
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(ammunitionCategory));

                    return new AmmunitionCategories();
                }

                // Only local changes are announced. Records received from other devices are not
                // sent back out, so they don't loop between devices.
                if (!FromNetMQ)
                {
                    App.Engine.MessageQueue.AmmunitionCategoryUpdated(ammunitionCategory);
                }

                return ammunitionCategory;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // Exceptions also yield an empty record, so callers see one failure shape.
                return new AmmunitionCategories();
            }
        }
    }
}
