using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

/// <summary>
/// Generieke motor voor Sqlite database.
/// </summary>
#if !__WIN__
public partial class DatabaseEngine
#else
public partial class DatabaseEngine : IDisposable
#endif
{

    async Task<Wallet> GetWalletFromDatabaseAsync(Guid memberRowGuid)
	{
		try
		{
			// Haal het wallet record op basis van de memberRowGuid
			return (await _database.Table<Wallet>().Where(i => i.MemberRowGuid == memberRowGuid).ToListAsync()).FirstOrDefault()
				?? new Wallet();
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "", []);
			return new ();
		}
	}

	async Task<WalletTransactionHistory> GetWalletTransactionHistoryByGuidFromDatabaseAsync(Guid rowGuid)
	{
		try
		{
			// Haal een specifiek item op basis van RowGuid
			var results = (await _database.Table<WalletTransactionHistory>().Where(j => j.RowGuid == rowGuid).ToListAsync());

			if (results.Count > 1 && _Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
				_Log.LogInformation("Duplicate GUID's detected in GetWalletTransactionHistoryByGuid database.");

            return results.FirstOrDefault() ?? new ();
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "", []);
			return new ();
		}
	}

	async Task<List<WalletTransactionHistory>> GetWalletTransactionHistoryListFromDatabaseAsync(Guid memberRowGuid)
	{
		try
		{
			// Haal alle items op die bij deze member horen
			List<WalletTransactionHistory> results = (await _database.Table<WalletTransactionHistory>().Where(j => j.MemberRowGuid == memberRowGuid).ToListAsync());

			if (results.Count > 1 && _Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
				_Log.LogInformation("Duplicate GUID's detected in GetWalletTransactionHistoryByGuid database.");

            return results;
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "", []);
			return [];
		}
	}
}
