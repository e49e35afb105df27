/*
 * Saves a user role under a shared database lock, choosing update or insert from what
 * IsNewerRecord reports, and passes locally made changes on to the message queue. Waiting callers
 * poll the lock every 100 ms, but only message-queue callers give up after a bounded number of
 * tries.
 */
using System.Collections.Concurrent;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	#region Constants


    #endregion
	#region Global & Local Variables
	
	public SQLiteAsyncConnection _database { get; set; }
	public string DatabasePath { get; set; } = "";
	
	#endregion
    #region Public/Private Subroutines And Functions
	
    public async Task<UserRoles> SaveUserRole(UserRoles userRole, bool FromNetMQ)
	{
		_Log.LogInformation("SaveUserRole");
		int nrRecords = 0;
		while (!await LockDb("SaveUserRole"))
		{
			await Task.Delay(100);
			if (FromNetMQ)
			{
				// With a receive timeout of 1000 the limit is 9, so the wait stops when the
				// counter reaches 10, the eleventh pass.
				if (_TryCount++ > (RequestSocket.DefaultReceiveTimeout / 100) - 1)
				{
					_TryCount = 0;
					UnlockDb("SaveUserRole");
					_Log.Log(LogLevel.Critical, "Database is locked");
					return new UserRoles();
				}
			}
		}

		// _TryCount is shared, so it is reset here for the next caller.
		_TryCount = 0;

		try
		{
			if (!FromNetMQ) userRole.LastChangeDate = DateTime.Now;
			IsNewerRecordResponse isnewerrecordresponse = await IsNewerRecord(userRole, FromNetMQ);
			// Incoming records that are not newer are returned unchanged; finally releases the
			// lock because nrRecords is still 0.
			if (FromNetMQ && !isnewerrecordresponse.IsNewerRecord) return userRole;
			if (userRole.ID != 0 && isnewerrecordresponse.RecordExists)
			{
				if (FromNetMQ) await RewriteUniqueKey(userRole);
				nrRecords = await _database.UpdateAsync(userRole);
				UnlockDb("SaveUserRole");
			}
			else
			{
				// Remote records keep their ID on insert.
				if (!FromNetMQ) userRole.ID = 0;
				nrRecords = await _database.InsertAsync(userRole);
				UnlockDb("SaveUserRole");
			}

			if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(userRole));
		}
		catch (Exception ex)
		{
			if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError(ex, "");
			return new UserRoles();
		}
		finally
		{
			// Releases the lock when nothing was written, covering the early return and failures
			// before a write.
			if (0 == nrRecords) UnlockDb("SaveUserRole");
		}

		// Only records saved locally are handed on to the message queue.
		if (!FromNetMQ) App.Engine.MessageQueue.UserRoleUpdate(userRole);
		return userRole;
	}

	#endregion
}
