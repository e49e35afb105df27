/*
 * Republishes member, wallet and sales changes as engine events. LoggedOnUserChange swaps a
 * logged-on member's list entry for a copy reloaded from the database, then signals listeners. The
 * other methods only raise an event carrying the given data and whether it came over NetMQ.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core;

internal partial class Engine
{
    public async Task LoggedOnUserChange(MemberData value)
    {
        // Drops the existing entry that MatchMemberData picks for the incoming member before its
        // replacement is added.
        lock (this._LoggedOnUserList)
            this._LoggedOnUserList.Remove(MatchMemberData(_LoggedOnUserList, value));

        // The stored entry is rebuilt from the database record found by RowGuid, not from the
        // passed value.
        var shooterDataModel = await App.Engine.Database.GetMemberDataByMemberGuid(value.RowGuid);
        var data = new MemberData(shooterDataModel);

        this._LoggedOnUserList.Add(data);

        // Handlers get no payload and must read the list themselves.
        LoggedOnUserChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task WalletChangeAsync(
        Database.Models.Wallet wallet)
    {
        WalletChanged?.Invoke(this, wallet);
        // Awaiting an already completed task means the method finishes synchronously once the
        // event has been raised.
        await Task.CompletedTask;
    }

    public async Task WalletChangeAsync(
        Database.Models.Wallet wallet, bool fromNetMQ)
    {
        // FromNetMQ lets handlers tell whether the wallet change arrived over NetMQ.
        PP_WalletChanged?.Invoke(this, new CoreEventArgs.WalletEventArgs { MemberWallet = wallet, FromNetMQ = fromNetMQ });
        await Task.CompletedTask;
    }

    public async Task WalletTransactionHistoryChangeAsync(
        bool fromNetMQ, List<Database.Models.WalletTransactionHistory> walletTransactionHistory)
    {
        WalletTransactionHistoryChanged?.Invoke(this, new CoreEventArgs.WalletTransactionHistoryEventArgs { WalletTransactionHistory = walletTransactionHistory, FromNetMQ = fromNetMQ });
        await Task.CompletedTask;
    }


    public async Task NotifySalesDataHistoryChangeAsync(SalesDataHistory salesDataHistory, bool fromNetMQ)
    {
        PP_SalesDataHistoryChanged?.Invoke(this, new CoreEventArgs.SalesDataHistoryEventArgs { SalesDataHistory = salesDataHistory, FromNetMQ = fromNetMQ });
        await Task.CompletedTask;
    }
}
