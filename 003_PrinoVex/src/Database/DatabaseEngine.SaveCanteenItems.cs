using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        /// <summary>
        /// This helper function will lock the records for CanteenItems
        /// then save the record locally if it is newer than the existing record
        /// and publish it to the network
        /// </summary>
        public async Task<CanteenItems> SaveCanteenItems(CanteenItems canteenItems, bool FromNetMQ = false)
        {

            // A local save is stamped with the current time before the comparison; a record from
            // the network keeps the time it carried in.
            if (!FromNetMQ)
            {
                canteenItems.LastChangeDate = DateTime.Now;
            }
            IsNewerRecordResponse response = await this.IsNewerRecord(canteenItems, FromNetMQ);
           
            // Check if canteenItems is the latest update
            if (response.IsNewRecord || response.RecordExists == false)
            {
                // Only a network record whose ID matches an existing row gets its unique key
                // rewritten, before the ID is cleared below.
                if (0 != canteenItems.ID && response.RecordExists && FromNetMQ)
                {
                    await RewriteUniqueKey(canteenItems);
                }

                // A network record's ID belongs to the sending device, so it is reset to 0 and
                // takes the insert path to receive a local ID.
                if (0 != canteenItems.ID && FromNetMQ)
                {
                    _Log.LogInformation("SaveMemSaveCanteenItember(). Reset the ID to 0 for ItemID: {canteen_items}", canteenItems.RowGuid);

                    canteenItems.ID = 0;
                }

                // Missing names and prices are only logged; the save still goes ahead.
                if (string.IsNullOrEmpty(canteenItems.LineItemName))
                {
                    _Log.LogWarning("Item name is empty for item: {lineItemName}", canteenItems.LineItemName);
                }

                if (0 >= canteenItems.PricePerItem)
                {
                    _Log.LogWarning("PricePerItem is invalid for item: {lineItemName}", canteenItems.LineItemName);
                }

                // lock record(s) for insert
                await LockDb("CanteenItems");

                if (0 == canteenItems.ID)
                {
                    // Network records keep the RowGuid they arrived with, so every device refers
                    // to the item by the same key; only local inserts get a new one.
                    if (!FromNetMQ)
                    {
                        canteenItems.RowGuid = Guid.NewGuid();
                    }

                    // Insert the canteenItems into the database
                    int result;
                    try
                    {
                        result = await _database.InsertAsync(canteenItems); // Insert canteenItems into the database
                    }
                    finally
                    {
                        // Unlock table records after insert
                        this.UnlockDb("CanteenItems");
                    }

                    if (1 == result)
                    {
                        // Only local inserts are announced, so a record received from the network
                        // is not sent out again.
                        if (!FromNetMQ)
                        {
                            App.Engine.MessageQueue.CanteenItemsUpdated(canteenItems);
                        }

                        this.OnCanteenItemsChanged?.Invoke(this, EventArgs.Empty);

                        return canteenItems; // Return the inserted canteenItems
                    }

                    _Log.LogInformation("Unable to SaveMember to the database.");
                }
                else
                {
                    // Update the canteenItems in the database
                    int result;
                    try
                    {
                        result = await _database.UpdateAsync(canteenItems);
                    }
                    finally
                    {
                        // Unlock table records after update
                        this.UnlockDb("CanteenItems");
                    }

                    if (1 == result)
                    {
                        if (!FromNetMQ)
                        {
                            App.Engine.MessageQueue.CanteenItemsUpdated(canteenItems);
                        }

                        this.OnCanteenItemsChanged?.Invoke(this, EventArgs.Empty);

                        return canteenItems; // Return the updated canteenItems
                    }
                }
            }
            else // Debug information
            {
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(canteenItems));
                }
            }

            // A failed insert or update, or a record that is not newer, still returns the passed
            // object, so callers cannot tell from the result whether anything was saved.
            return canteenItems;
        }

    }
}
