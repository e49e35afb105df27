/*
 * Member wallet row with a double Balance, linked by MemberId and MemberRowGuid; UpdateMessage
 * starts true, and LastPaymentReminder starts at DateTime.MinValue until a date is written.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(Wallet))]
public partial class Wallet : DatabaseModelBase, IMemberRelation, IWalletRelation
{
    public int MemberId { get; set; }
    public double Balance { get; set; }
    public bool UpdateMessage { get; set; } = true;
    public DateTime LastPaymentReminder { get; set; } = DateTime.MinValue;
    public Guid MemberRowGuid { get; set; }
}
