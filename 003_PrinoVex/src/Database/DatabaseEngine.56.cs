/*
 * Ensures the DatabaseVersion table exists and returns the version to use. That is the last stored
 * row, the expected version after seeding defaults on an empty table, or a blank one if reading
 * throws. Also lists chairman values of non-deleted shooters.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	private SQLiteAsyncConnection _database;
	internal readonly ILogger<DatabaseEngine> _Log;
	public async Task<DatabaseVersion> CreateDatabase()
	{
		CreateTableResult created = await _database.CreateTableAsync<DatabaseVersion>();

		if (created == CreateTableResult.Created)
		{
			// We're here if the database + DatabaseVersion were just created.
			if (_Log.IsEnabled(LogLevel.Information))
			{
				_Log.LogInformation("first time start");
			}
		}

		DatabaseVersion dvToUse;
		try
		{
			List<DatabaseVersion> dbVersions = await _database.Table<DatabaseVersion>().ToListAsync();
			if (dbVersions.Count == 0)
			{
				await CreateDatabaseVersionDefaults();
				// After seeding, the expected version is returned directly rather than read back
				// from the table.
				dvToUse = GetExpectedDbVersion();
			}
			else
			{
				// Rows are read without ordering, so whichever row comes back last is taken as
				// current.
				dvToUse = dbVersions[^1];
			}
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "Should only occur after a new fresh install.");
			dvToUse = new DatabaseVersion();
		}

		return dvToUse;
	}

	public async Task<IEnumerable<string>> GetChairmen()
	{
		List<ShooterDataModel> chairmen = await _database.Table<ShooterDataModel>().Where(i => i.Chairman && !i.IsDeleted).ToListAsync();
		// Projection and filtering are deferred, so they rerun each time the caller enumerates the
		// result.
		return chairmen.Select(SelectChairmanValue).Where(IsUsableChairmanValue);
	}
}
