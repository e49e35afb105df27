/*
 * Reads SytarexResults and SytarexTypes rows through the shared _database connection, either every
 * row or the row matching a GUID. Each method catches any exception, logs it and returns an empty
 * list or a new default object instead of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	public async Task<SytarexResults> GetSytarexResultByAsync(
		Guid rowGuid
	)
	{
		try
		{
			List<SytarexResults> results = await _database.Table<SytarexResults>()
				.Where(r => r.RowGuid == rowGuid)
				.ToListAsync();
			// A GUID with no match returns a new default object rather than null.
			return results.FirstOrDefault() ?? new SytarexResults();
		}
		catch(Exception ex)
		{
			_Log.LogError(ex, "");
			return new SytarexResults();
		}
	}

	public async Task<List<SytarexResults>?> GetSytarexResultsListAsync()
	{
		try
		{
			return await _database.Table<SytarexResults>().ToListAsync();
		}
		catch(Exception ex)
		{
			_Log.LogError(ex, "");
			return [];
		}
	}

	public async Task<List<SytarexTypes>?> GetSytarexTypesListAsync()
	{
		try
		{
			// Rows flagged IsDeleted are left out here, unlike the unfiltered results list.
			return await _database.Table<SytarexTypes>()
				.Where(i => !i.IsDeleted)
				.ToListAsync();

		}
		catch(Exception ex)
		{
			_Log.LogError(ex, "");
			return new List<SytarexTypes>();
		}
	}

	public async Task<SytarexTypes> GetSytarexTypeByRowGuid(Guid rowGuid)
	{
		try
		{
			List<SytarexTypes> types = await _database.Table<SytarexTypes>()
				.Where(j => j.RowGuid == rowGuid)
				.ToListAsync();
			// Duplicates are only logged, and the first row is still returned.
			if (types.Count > 1 && _Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Duplicate GUID's detected in SYTAREX_Types database.");
			return types.FirstOrDefault() ?? new SytarexTypes();
		}
		catch(Exception ex)
		{
			_Log.LogError(ex, "");
			return new SytarexTypes();
		}
	}
}
