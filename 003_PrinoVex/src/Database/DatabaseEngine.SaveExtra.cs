/*
 * Saves wallets and batches of wallet transaction history, branching on whether the call came over
 * NetMQ and whether this engine is the payment processor.
 */
#nullable disable
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
	public async Task<Models.Wallet> SaveWallet(Models.Wallet wallet, bool FromNetMQ)
	{
		IsNewerRecordResponse newerRecord = await IsNewerRecord(wallet, FromNetMQ);
		// Only a NetMQ call on the payment processor unlocks the database and returns the given
		// wallet; every other call gets a new, empty Wallet.
		if (App.Engine.IsPaymentProcessor & FromNetMQ)
		{
			UnlockDb("SaveWallet");
			return wallet;
		}
		return new Models.Wallet();
	}

	public virtual async Task<List<WalletTransactionHistory>> InsertWalletTransactionHistorys(List<WalletTransactionHistory> walletTransactionHistoryList, bool fromNetMQ = false)
	{
		WalletTransactionHistory walletTransactionHistory;
		List<WalletTransactionHistory> list = new List<WalletTransactionHistory>();
		if (!fromNetMQ && !App.Engine.IsPaymentProcessor)
		{
			App.Engine.MessageQueue.PP_SaveWalletTransactionHistory(walletTransactionHistoryList);
		}
		using List<WalletTransactionHistory>.Enumerator enumerator = walletTransactionHistoryList.GetEnumerator();
		while (enumerator.MoveNext())
		{
			walletTransactionHistory = enumerator.Current;
			// NetMQ entries take the update path, local ones the insert path; results keep input
			// order.
			if (fromNetMQ)
			{
				list.Add(await UpdateWalletTransactionHistory(walletTransactionHistory, fromNetMQ));
			}
			else
			{
				list.Add(await InsertWalletTransactionHistory(walletTransactionHistory, false));
			}
		}
		return list;
	}
}
