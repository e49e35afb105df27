using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
		public async Task<CaliberTypes> SaveCaliberType(CaliberTypes caliberTypes, bool FromNetMQ)
		{
			IsNewerRecordResponse IsNewerResponse = await IsNewerRecord(caliberTypes, FromNetMQ);

			// CASE NETMQ ITEM IS ALREADY PRESENT OR OLDER VERSION
			if(IsNewerResponse.IsNewerRecord == false && FromNetMQ == true)
			{
				// An empty object tells the caller the network record was skipped, rather than
				// returning null.
				return new CaliberTypes();
			}

			// CASE WE RECEIVED WHILE WE ARE ON DIFFERENT VERSIONS, THEN TELL TO RELOAD DB FROM CLOUD
			if((IsNewerResponse.DifferentVersion == true) && (FromNetMQ != true))
			{
				UpdateVersions(IsNewerResponse);
			}

			if (_Log.IsEnabled(LogLevel.Information))
			{
				_Log.LogInformation("SaveCaliberType() {Info} Not From NETMQ and not outdated record received.", SystemLocale.PID, caliberTypes.GetType());
			}

			await LockDb("SaveCaliberType");
			
			int result = 0;
			if (caliberTypes.ID != 0)
			{
				try
				{
					result = await _database.UpdateAsync(caliberTypes);
				}
				finally
				{
					// Unlocks before notifying so event handlers run outside the lock.
					UnlockDb("SaveCaliberType");
				}
				if (result == 1)
				{
					// Still notify network on update in case other devices need to know
					App.Engine.MessageQueue.CaliberTypesUpdated(caliberTypes);
					// Trigger local UI updates
					if (CaliberTypesChanged != null)
						CaliberTypesChanged(this, EventArgs.Empty);
				}
				return caliberTypes;
			}

            // Reached when ID is 0. It inserts the record as a new row.
            try
            {
                result = await _database.InsertAsync(caliberTypes);
            }
            finally
            {
                UnlockDb("SaveCaliberType");
            }
            if (result == 1)
            {
                App.Engine.MessageQueue.CaliberTypesUpdated(caliberTypes);
                if (CaliberTypesChanged != null)
                    CaliberTypesChanged(this, EventArgs.Empty);
            }
            return caliberTypes;
		}

        public async Task<CanteenItems> SaveCanteenItem(CanteenItems canteenItems, bool FromNetMQ)
        {
			try
			{
				IsNewerRecordResponse IsNewerResponse = await IsNewerRecord(canteenItems, FromNetMQ);

				// CASE NETMQ ITEM IS ALREADY PRESENT OR OLDER VERSION
				if (IsNewerResponse.IsNewerRecord == false && FromNetMQ == true)
				{
					return new CanteenItems();
				}

				// CASE WE RECEIVED WHILE WE ARE ON DIFFERENT VERSIONS, THEN TELL TO RELOAD DB FROM CLOUD
				if((IsNewerResponse.DifferentVersion == true) && (FromNetMQ != true))
				{
					UpdateVersions(IsNewerResponse);
				}
				
				// Taken after the version check, so the newer-record lookup and version update run
				// without holding the database lock.
				await LockDb("CanteenItems");

				if (canteenItems.ID != 0 && FromNetMQ == true && _Log.IsEnabled(LogLevel.Information))
				{
					_Log.LogInformation("SaveCanteenItem(). Received a item with a DB ID whereas expected 0!");
				}

				// An item with ID 0 is inserted as a new row, any other is updated. The write returns the
				// number of rows changed; only a result of 1 counts as saved and triggers the network notice
				// and the UI event.
				int result;
				try
				{
					result = canteenItems.ID == 0 ? await _database.InsertAsync(canteenItems) : await _database.UpdateAsync(canteenItems);
				}
				finally
				{
					UnlockDb("CanteenItems");
				}
				if (result == 1)
				{
					App.Engine.MessageQueue.CanteenItemsUpdated(canteenItems);
					CanteenItemsChanged?.Invoke(this, EventArgs.Empty);
				}

				return canteenItems;
			}
			catch (Exception ex)
			{
				if (_Log.IsEnabled(LogLevel.Error))
				{
					_Log.LogError(ex, "");
				}
				// Any exception, including one from UpdateAsync, is logged and returns an empty
				// item. The database lock has already been released by then.
				return new CanteenItems();
			}
        }
	}
}
