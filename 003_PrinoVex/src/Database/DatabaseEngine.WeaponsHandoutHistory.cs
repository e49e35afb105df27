/*
 * Saves a weapon handout history record that comes either from a local edit or from the message
 * queue. IsNewerRecord decides whether to update the row, insert it, or report no change. Only
 * local inserts are broadcast back out over the message queue, while both updates and inserts
 * raise OnWeaponsHandoutHistoryChanged. Any exception is logged and turned into a failed response.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static PrinoVex.Database.Models.SaveWeaponHandoutHistoryResponse;
using WeaponsHandoutHistory = PrinoVex.Database.Models.WeaponsHandoutHistory;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
		/// <summary>
		/// FromNetMQ marks a record that arrived over the message queue rather than from a local
		/// save. On update and insert, the response carries the same object that was passed in.
		/// </summary>
		public async Task<Models.SaveWeaponHandoutHistoryResponse> SaveWeaponsHandoutHistory(Models.WeaponsHandoutHistory weaponsHandoutHistory, bool FromNetMQ)
		{
			try
			{
				Models.SaveWeaponHandoutHistoryResponse Out = new Models.SaveWeaponHandoutHistoryResponse()
				{ WeaponHandout = weaponsHandoutHistory, Status = Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.failed };

				// RecordExists true means IsNewerRecord found a matching record, so nothing is
				// written.
				Models.IsNewerRecordResponse NewRecord = await IsNewerRecord(weaponsHandoutHistory);
				if (NewRecord.RecordExists == false)
				{
					// A local record with a nonzero ID that IsNewerRecord did not match is
					// written over the local row with that ID instead of inserted.
					if (weaponsHandoutHistory.ID != 0 && !FromNetMQ)
					{
						await _database.UpdateAsync(weaponsHandoutHistory);

						_Log.LogInformation("{json}", JsonConvert.SerializeObject(weaponsHandoutHistory));

						// Subscribers are notified only after the write and the log entry have
						// completed.
						OnWeaponsHandoutHistoryChanged?.Invoke(this, weaponsHandoutHistory);
						Out = new Models.SaveWeaponHandoutHistoryResponse()
						{ WeaponHandout = weaponsHandoutHistory, Status = Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.updated };
					}
					else
					{
						if (FromNetMQ)
						{
							_Log.LogInformation("SaveWeaponsHandoutHistory(). Reset the ID to 0 for WeaponsHandoutHistoryID: {id}", weaponsHandoutHistory.ID);
							// Clearing the ID stops the insert from carrying the sending side's ID
							// into the local table.
							weaponsHandoutHistory.ID = 0;
						}

						await _database.InsertAsync(weaponsHandoutHistory);

						if (FromNetMQ == false) // filter it out here to prevent duplicating, if all of the above logic failed to identify it as an exact match
							App.Engine.MessageQueue.WeaponsHandoutHistoryUpdated(weaponsHandoutHistory);

						// The event fires for inserts from both sources, unlike the queue
						// broadcast above.
						OnWeaponsHandoutHistoryChanged?.Invoke(this, weaponsHandoutHistory);
						Out = new Models.SaveWeaponHandoutHistoryResponse()
						{ WeaponHandout = weaponsHandoutHistory, Status = Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration };

					}
				}
				else
				{
					UnlockDb(nameof(Models.WeaponsHandoutHistory));
					Out = new Models.SaveWeaponHandoutHistoryResponse()
					{ WeaponHandout = weaponsHandoutHistory, Status = Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.no_changes };
				}

				return Out;
			}
			catch (Exception ex)
			{
				// The exception is not rethrown. Callers get a failed status with a new empty
				// record instead of the one they passed in.
				_Log.LogError(ex, "SaveWeaponsHandoutHistory()");
				UnlockDb(nameof(Models.WeaponsHandoutHistory));

				return new Models.SaveWeaponHandoutHistoryResponse()
				{ WeaponHandout = new Models.WeaponsHandoutHistory(), Status = Models.SaveWeaponHandoutHistoryResponse.eSaveStatus.failed };
			}

		}
	}
}
