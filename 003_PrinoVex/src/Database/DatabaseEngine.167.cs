using SQLite;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Saves a new or updated SytarexCard to the database.
    /// </summary>
    /// <param name="sytarexCard">An SytarexCard</param>
    /// <param name="FromNetMQ">True if the record is received from the network (MQ), or false if it originates from this device</param>
    /// <returns>The SytarexCard that was saved, or null if the operation failed.</returns>
    public async Task<SytarexCards> SaveSytarexCards(SytarexCards sytarexCard, bool FromNetMQ)
    {
        // Only local changes are stamped before the newer check; records received from the
        // network keep their own stamp for the comparison.
        bool dbLocked = false;
        try
        {
            // Update the last change date and time.
            if (!FromNetMQ) sytarexCard.LastChangeDate = DateTime.Now;

            // Check if the new record has a more recent last change date and time than the existing record, if any.
            // If not, don't save, since this means an earlier change is received, after the more recent change.
            // This is possible due to the distributed (network) nature of our app.
            IsNewerRecordResponse CheckNewRecord = await IsNewerRecord(sytarexCard, FromNetMQ);

            // When the stored copy is not older, nothing is written, no other device is told, and
            // null is returned.
            if (CheckNewRecord.IsNewer)
            {
                // The lock is taken only after the newer check and released before other devices
                // are told, so the notification runs outside it.
                await LockDb("SaveSytarexCards");
                dbLocked = true;

                // A missing magazine number or a canteen id of zero or less is only logged; the
                // save still goes ahead.
                if (StringExt.IsNullOrEmpty(sytarexCard.MagazineNumber))
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(sytarexCard));

                if (sytarexCard.CanteenId <= 0)
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(sytarexCard));

                // Insert or Update the existing record in the database.  
                int result;

                // Id is that of the stored copy found by IsNewerRecord; zero or less means nothing
                // is stored yet, so the record is inserted rather than updated.
                if (0 >= CheckNewRecord.Id)
                {
                    _Log.LogInformation("Inserting new SYTAREX card: {json}", JsonConvert.SerializeObject(sytarexCard));
                    result = await _database.InsertAsync(sytarexCard);
                }
                else
                {
                    _Log.LogInformation("Updating existing SYTAREX card (ID: {id}): {json}", CheckNewRecord.Id, JsonConvert.SerializeObject(sytarexCard));
                    result = await _database.UpdateAsync(sytarexCard);
                }

                // The lock is released before the result is checked, so it is freed on both the
                // success and the failure path.
                UnlockDb("SaveSytarexCards");
                dbLocked = false;

                // 1 result returned by Insert or Update
                if (1 == result)
                {
                    // Other devices are told only after exactly one row was written, so a failed
                    // write never reaches the network.
                    App.Engine.MessageQueue.SytarexCardUpdated(sytarexCard);
                    return sytarexCard;
                }
                else
                {
                    _Log.LogInformation("Unable to save SytarexCards to the database.");
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends in null, the same as a failed save.
            if (dbLocked) UnlockDb("SaveSytarexCards");
            _Log.LogError(ex, string.Empty);
        }

        return null;
    }


    /// <summary>
    /// Saves a CanteenItem to the database if we receive a change from the network (that is MQ).
    /// </summary>
    /// <param name="canteenItems">CanteenItem</param>
    /// <param name="FromNetMQ">True if this change comes from the network (does not originate from local)</param>
    /// <returns>The CanteenItem that was saved/updated or null</returns>
    public async Task<CanteenItems> SaveCanteenItem(CanteenItems canteenItems, bool FromNetMQ)
    {
        int result;
        bool dbLocked = false;

        try
        {
            // First check if we insert or update:
            // id <= 0 = insert, id > 0 = update
            // Note: this might not be the V1 id of the record, it's the id if of the record at this device.

            // Update the last change date and time.
            if (!FromNetMQ) canteenItems.LastChangeDate = DateTime.Now;

            // Check if the new record has a more recent last change date and time than the existing record, if any.
            // If not, don't save, since this means an earlier change is received, after the more recent change.
            // This is possible due to the distributed (network) nature of our app.
            IsNewerRecordResponse CheckNewRecord = await IsNewerRecord(canteenItems, FromNetMQ);

            // Price is corrected only for records that will be written; for example, -2 becomes
            // 0.10, and the stored copy and the notified copy carry the same value.
            if (CheckNewRecord.IsNewer)
            {
                // Ensure safe price value.
                if (0 >= canteenItems.PricePerItem) canteenItems.PricePerItem = 0.10;

                await LockDb("SaveCanteenItem");
                dbLocked = true;

                // Id is that of the stored copy; zero or less means no stored copy, so the item is
                // inserted.
                if (0 >= CheckNewRecord.Id)
                {
                    _Log.LogInformation("Inserting new canteen item: {json}", JsonConvert.SerializeObject(canteenItems));
                    result = await _database.InsertAsync(canteenItems);
                }
                else
                {
                    _Log.LogInformation("Updating existing canteen item (ID: {id}): {json}", CheckNewRecord.Id, JsonConvert.SerializeObject(canteenItems));
                    result = await _database.UpdateAsync(canteenItems);
                }

                UnlockDb("SaveCanteenItem");
                dbLocked = false;

                // 1 result returned by Insert or Update
                if (1 == result)
                {
                    // To update the Canteenitems listview on every screen.
                    App.Engine.MessageQueue.CanteenItemUpdated(canteenItems);

                    return canteenItems;
                }
                else
                {
                    _Log.LogInformation("Unable to save CanteenItems to the database.");
                }
            }
        }
        catch (Exception ex)
        {
            if (dbLocked) UnlockDb("SaveCanteenItem");
            _Log.LogError(ex, string.Empty);
        }

        return null;
    }
}
