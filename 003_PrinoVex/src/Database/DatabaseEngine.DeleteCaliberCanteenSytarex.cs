/*
 * Calibers and canteen items are soft-deleted by setting IsDeleted and saving them again, while
 * sytarex results are removed from the database outright.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<bool> DeleteCaliber(Guid rowGuid)
        {
            var caliber = await GetCaliberByRowGuid(rowGuid);
            // A lookup result with an empty RowGuid makes the method return false, and nothing is
            // saved.
            if (Guid.Empty == caliber.RowGuid)
                return false;
            caliber.IsDeleted = true;
            await SaveCaliber(caliber, false);
            return true;
        }

        public async Task<bool> DeleteCanteenItem(CanteenItems canteenItem)
        {
            // Any exception from the lookup or the save is logged and turned into false rather
            // than thrown.
            try
            {
                var item = await GetCanteenItemByGuid(canteenItem.RowGuid);
                item.IsDeleted = true;
                await SaveCanteenItem(item, false);
                return true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return false;
            }
        }

        public async Task DeleteSytarex(SytarexResults sytarexResult)
        {
            var record = await GetSytarexResult(sytarexResult.RowGuid);
            // With an empty RowGuid nothing is deleted, and the caller gets no signal either way.
            if (Guid.Empty != record.RowGuid)
                await _database.DeleteAsync(record);
        }
    }
}
