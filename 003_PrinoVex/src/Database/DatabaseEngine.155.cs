using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        // ---------------- Ammunition ----------------

        public async Task<Ammunition> SaveAmmunition(Ammunition ammunitionStock, bool FromNetMQ = false)
        {
            // The lock covers stamping, the newer-record check, the key rewrite and the insert, so
            // these steps run as one unit against the database.
            await LockDb(nameof(SaveAmmunition));
            if (!FromNetMQ)
                ammunitionStock.LastChangeDate = DateTime.Now;
            var isNewer = await IsNewerRecord(ammunitionStock, FromNetMQ);
            if (FromNetMQ)
                await RewriteUniqueKey(ammunitionStock);
            var result = await _database.InsertAsync(ammunitionStock);
            UnlockDb(nameof(SaveAmmunition));
            // An insert that reports one row means the record was new; any other result falls
            // through to an update.
            if (1 == result)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Inserted new ammunition: {@Ammunition}", ammunitionStock);
            }
            else
            {
                // The lock was released after the insert, so it is taken again for the update.
                await LockDb(nameof(SaveAmmunition));
                await _database.UpdateAsync(ammunitionStock);
                UnlockDb(nameof(SaveAmmunition));
                 if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Updated ammunition: {@Ammunition}", ammunitionStock);
            }
            // Only local changes are passed to other devices, so a received record is not sent
            // back out.
            if (!FromNetMQ)
                App.Engine.MessageQueue.AmmunitionUpdated(ammunitionStock);
            // Listeners are told about both local and received changes.
            OnAmmunitionChanged?.Invoke(this, ammunitionStock);
            return ammunitionStock;
        }

        // ---------------- AmmunitionCategory ----------------

        /// <summary>
        /// Opslaan AmmunitionCategory
        /// </summary>
        public async Task<AmmunitionCategories> SaveAmmunitionCategory(AmmunitionCategories ammunitionCategory, bool FromNetMQ = false)
        {
            await LockDb(nameof(SaveAmmunitionCategory));
            if (!FromNetMQ)
                ammunitionCategory.LastChangeDate = DateTime.Now;

            var result = await IsNewerRecord(ammunitionCategory, FromNetMQ);
            // An ID of zero marks a record not yet stored; it gets a fresh RowGuid before the
            // insert.
            if (ammunitionCategory.ID == 0)
            {
                // Insert new record
                ammunitionCategory.RowGuid = Guid.NewGuid();
                await _database.InsertAsync(ammunitionCategory);
            }
            await _database.UpdateAsync(ammunitionCategory);
            UnlockDb(nameof(SaveAmmunitionCategory));
            App.Engine.MessageQueue.AmmunitionCategoryUpdated(ammunitionCategory);
            return ammunitionCategory;
        }
    }
}
