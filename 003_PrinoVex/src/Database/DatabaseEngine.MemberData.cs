/*
 * Looks up member rows in the SQLite ShooterDataModel table by member number, KNSA number or row
 * GUID; the KNSA and GUID lookups return an empty model rather than null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	
	/// <summary>
	/// Returns null when no row has this member number; the first match wins if several do.
	/// </summary>
	public async Task<ShooterDataModel?> GetMemberData(int memberId, bool filterDeleted)
	{
	    return await _database.Table<ShooterDataModel>()
	        .Where(i => i.Lid_NR == memberId)
	        .FirstOrDefaultAsync();
	}

	
	public async Task<ShooterDataModel> GetMemberDataByKnsaNumber(int knsaNumber)
	{
	    var result = await _database.Table<ShooterDataModel>()
	        .Where(i => i.KNSA_NR == knsaNumber)
	        .FirstOrDefaultAsync();

	    // Callers get a default-constructed model instead of null when no member has this KNSA
	    // number.
	    if (result == null)
	        result = new ShooterDataModel();

	    return result;
	}

	public async Task<ShooterDataModel> GetMemberDataByMemberGuid(Guid memberRowGuid)
	{
		try
		{
			// The all-F GUID yields an in-memory system account without querying the database.
			if (memberRowGuid == Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"))
			{
				return new ShooterDataModel
				{
					Lid_NR = 999999,
					Naam = "System account",
				};
			}

			// Fetching the full list lets the match count be checked before the first row is
			// taken.
			var result = await _database.Table<ShooterDataModel>()
				.Where(i => i.RowGuid == memberRowGuid)
				.ToListAsync();

			// Logs when zero or several rows share the GUID, such as a count of 2; the first row
			// is still returned.
			if (_Log.IsEnabled(LogLevel.Information) && 1 != result.Count)
			{
				_Log.LogInformation("Not equal to 1 result(s) returned whereas only 1 is expected: GetMemberDataByMemberGuid ({count})", result.Count);
			}

			return result.FirstOrDefault() ?? new ShooterDataModel();
		}
		catch (Exception)
		{
			throw;
		}
	}

}
