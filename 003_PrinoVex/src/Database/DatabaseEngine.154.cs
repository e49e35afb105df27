using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /// <summary>
    /// Saves one ammunition stock record. Local saves are stamped, inserted or updated and announced to other
    /// clients; records from the queue are written only when newer. Returns the record, or a blank
    /// Ammunition if saving threw.
    /// </summary>
    public async Task<Ammunition> SaveAmmunition(Ammunition ammunitionStock, bool FromNetMQ)
    {
        if(!FromNetMQ)
            ammunitionStock.LastChangeDate = DateTime.Now;

        var IsNewer = await IsNewerRecord(ammunitionStock, FromNetMQ);

        if(FromNetMQ && !IsNewer.IsNewerRecord)
            return ammunitionStock;

        if(_database == null)
            return ammunitionStock;

        if(ammunitionStock.SubscriptionSource == "GetNewestRecord")
            _Log.LogInformation("{json}", JsonConvert.SerializeObject(ammunitionStock));

        try
        {
            await _databaseLock.WaitAsync();
            
            // A local save of a record that already has an ID updates that row in place.
            if(!FromNetMQ && ammunitionStock.ID != 0)
            {
                int localUpdateAck = await _database.UpdateAsync(ammunitionStock);
                if(1 != localUpdateAck)
                {
                    _Log.LogError("Unable to UPDATE SaveAmmunition to the database.");
                }
            }
            // New records take this branch and insert a new row with a fresh RowGuid.
            else if(ammunitionStock.ID == 0 || !FromNetMQ)
            {
                ammunitionStock.RowGuid = Guid.NewGuid();

                int InsertAck = await _database.InsertAsync(ammunitionStock);
                if(1 != InsertAck)
                {
                    _Log.LogInformation("Unable to SaveAmmunition to the database.");
                }
            }
            else
            {
                // The only way into this branch is a queue record with a nonzero ID, so the ID is
                // always reset to 0 before UpdateAsync.
                if(ammunitionStock.ID != 0)
                {
                    _Log.LogInformation("SaveammunitionStock(). Reset the ID to 0 for AmmunitionStockID: {ammunition_stock}", ammunitionStock.ID);
                    ammunitionStock.ID = 0;
                }
                else
                {
                    _Log.LogInformation("SaveammunitionStock(). Received a Ammunition stock with a DB ID whereas expected 0!");
                }
                
                int updateAck = await _database.UpdateAsync(ammunitionStock);
                if(1 != updateAck)
                {
                    _Log.LogError("Unable to UPDATE SaveAmmunition to the database. Error 3");
                }
            }

            //Broadcast over the message queue that we have an updated Ammunition
            if(!FromNetMQ)
            {
                App.Engine.MessageQueue.AmmunitionUpdated(ammunitionStock);
            }

            if(AmmunitionUpdated != null)
            {
                AmmunitionUpdated(this, ammunitionStock);
            }
        }
        catch(Exception exp)
        {
            _Log.LogError(exp, "");
            ammunitionStock = new Ammunition();
        }
        finally
        {
            // Runs on every path, including when WaitAsync threw before the lock was taken.
            UnlockDb("SaveAmmunition");
        }

        return ammunitionStock;
    }
}
