/*
 * Saves a wallet from either a local edit or a received message-queue copy; a received copy is
 * saved only when IsNewerRecord reports it newer. A nonzero ID means update and zero means insert,
 * and only local saves are broadcast through PP_WalletUpdated.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	public async Task<Wallet> SaveWallet(Wallet? wallet, bool FromNetMQ)
	{
		if (wallet == null)
		{
			return new Wallet();
		}
		try
		{
			// Only a local save is stamped; a received wallet keeps its own time for the comparison.
			if (!FromNetMQ) wallet.LastChangeDate = DateTime.Now;
			var IsNewer = await IsNewerRecord(wallet, FromNetMQ);
			if (!FromNetMQ || IsNewer.IsNewerRecord)
			{
				// Add the newer record.
				if (wallet.ID != 0)
				{
					if (FromNetMQ)
					{
						await RewriteUniqueKey(wallet);
					}
					await _database.UpdateAsync(wallet);
					UnlockDb("SaveWallet");
					if (!FromNetMQ)
					{
						App.Engine.MessageQueue.PP_WalletUpdated(wallet);
					}
					App.Engine.UpdateWallet(wallet);
					return wallet;
				}
				else
				{
					wallet.ID = 0;
					if (!FromNetMQ)
					{
						// A received wallet keeps the sender's RowGuid, so both sides refer to the
						// same row.
						wallet.RowGuid = Guid.NewGuid();
					}
					var Result = await _database.InsertAsync(wallet);
					UnlockDb("SaveWallet");
					// A failed insert is only logged; the wallet is still broadcast and returned.
					if (1 != Result)
					{
						if (_Log.IsEnabled(LogLevel.Information))
						{
							_Log.LogInformation("Unable to SaveMember to the database.");
						}
					}
					if (!FromNetMQ)
					{
						App.Engine.MessageQueue.PP_WalletUpdated(wallet);
					}
					App.Engine.UpdateWallet(wallet);
					return wallet;
				}
			}
			else
			{
				// For a stale copy, the stored wallet is returned only if it has a real RowGuid.
				if ((null != IsNewer.Wallet) && (null != IsNewer.Wallet.RowGuid) && (IsNewer.Wallet.RowGuid != Guid.Empty))
				{
					return IsNewer.Wallet;
				}
				else
				{
					return new Wallet();
				}
			}
		}
		catch (Exception ex)
		{
			if (_Log.IsEnabled(LogLevel.Error))
			{
				_Log.LogError(ex, "");
			}
			// Errors give an empty Wallet, the same as null input.
			return new Wallet();
		}
	}
}
