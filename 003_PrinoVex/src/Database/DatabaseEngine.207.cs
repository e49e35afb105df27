using SQLite;
using PrinoVex.Database.Models;
using System.Collections.Concurrent;

#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
#endif

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	public async Task<SalesDataHistory> UpdateSalesDataHistory(SalesDataHistory salesDataHistory)
	{
		await LockDb("SalesDataHistory");

		int CountChange = await _database.UpdateAsync(salesDataHistory);

		UnlockDb("UpdateSalesDataHistory");

		if (App.Engine.IsPaymentProcessor)
		{
			_syncService.QueueOutboundRecord(DataElementType.SalesDataHistory, salesDataHistory.Guid);
		}

		return salesDataHistory;
	}

	public async Task UpdateWalletCashValue(Guid memberRowGuid)
	{
		double totalSpend = 0;
		List<WalletTransactionHistory> walletTransactionHistories = await GetWalletTransactionHistoryByMemberRowGuid(memberRowGuid);
		foreach (var wth in walletTransactionHistories)
		{
			totalSpend += wth.TotalPrice;
		}

		if (App.Engine.IsPaymentProcessor)
		{
			Wallet wallet = await GetWalletByMemberRowGuid(memberRowGuid);
			wallet.CashValue = totalSpend;
			await SaveWallet(wallet, false);
		}
	}
}
