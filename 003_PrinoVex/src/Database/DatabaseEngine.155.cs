/*
 * Saves an ammunition category under the shared database lock, stamps local edits with the current
 * time, inserts unsaved records with a fresh RowGuid and then updates them, and announces the
 * change on the message queue after unlocking.
 */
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

        // ---------------- AmmunitionCategory ----------------

        /// <summary>
        /// Opslaan AmmunitionCategory
        /// </summary>
        public async Task<AmmunitionCategories> SaveAmmunitionCategory(AmmunitionCategories ammunitionCategory, bool FromNetMQ = false)
        {
            // Takes the database lock under this method's name, which UnlockDb releases below.
            await LockDb(nameof(SaveAmmunitionCategory));
            // Records arriving via NetMQ keep their incoming LastChangeDate.
            if (!FromNetMQ)
                ammunitionCategory.LastChangeDate = DateTime.Now;

            var result = await IsNewerRecord(ammunitionCategory, FromNetMQ);
            // ID 0 marks an unsaved record, which is inserted and then also updated.
            if (ammunitionCategory.ID == 0)
            {
                // Insert new record
                ammunitionCategory.RowGuid = Guid.NewGuid();
                await _database.InsertAsync(ammunitionCategory);
            }
            await _database.UpdateAsync(ammunitionCategory);
            UnlockDb(nameof(SaveAmmunitionCategory));
            // Runs after the lock is released.
            App.Engine.MessageQueue.AmmunitionCategoryUpdated(ammunitionCategory);
            return ammunitionCategory;
        }
    }
}
