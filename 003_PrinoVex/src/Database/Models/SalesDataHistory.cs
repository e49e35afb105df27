using PrinoVex.Database.Models.Abstraction;
using PrinoVex.Model;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// One sale or wallet operation, linked to a member, a wallet and a canteen item.
/// </summary>
[Table(nameof(SalesDataHistory))]
public class SalesDataHistory : DatabaseModelBase, IMemberRelation, IWalletRelation
{
    public int MemberId { get; set; }
    public int WalletId { get; set; }
    public int CanteenItemId { get; set; }
    public SalesDataHistoryOperations Operation { get; set; }
    public DateTime SalesDate { get; set; }
    public int Quantity { get; set; }
    /// <summary>
    /// TariffAmount is a double, matching Wallet.Balance.
    /// </summary>
    public double TariffAmount { get; set; }
    public bool InvoiceMade { get; set; }
}
