/*
 * History row for one weapon handout, with member and weapon ids and Guids, handout and hand-in
 * dates with the logged-on users, price, amount, status, email addresses, and one bool per step
 * such as quality control, shipping, WAZ transfer and PIN checks.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(WeaponsHandoutHistory))]
public partial class WeaponsHandoutHistory : DatabaseModelBase,
    IMemberRelation
{
    public int MemberId { get; set; }
    public int WeaponId { get; set; }
    public DateTime HandoutDate { get; set; }
    public decimal Price { get; set; }
    public bool SoldByMe { get; set; }
    public int Amount { get; set; }
    /// <summary>
    /// New rows start at the int value of ExecutionStatus.Hidden; because the column is an int,
    /// code comparing it to ExecutionStatus must cast.
    /// </summary>
    public int Status { get; set; } = (int)ExecutionStatus.Hidden;
    public string InvoiceFromEmail { get; set; }
    public string BuyerEmail { get; set; }
    public string SellerEmail { get; set; }
    public bool QualityControlNeeded { get; set; }
    public bool QualityControlDone { get; set; }
    public bool WeaponSent { get; set; }
    public bool WeaponReceived { get; set; }
    public bool WazTransferDone { get; set; }
    public bool PinHandoverDone { get; set; }
    public int PinVerificationCode { get; set; }
    public bool PinVerified { get; set; }
    public bool IsOutsideBrivevioTransfer { get; set; }
    public bool MemberCardCheck { get; set; }
    public Guid WeaponsRowGuid { get; set; }
    public Guid MemberRowGuid { get; set; }
    public Guid HandoutLoggedOnUser { get; set; }
    /// <summary>
    /// HandinDate has no initializer, so it stays DateTime.MinValue until a hand-in is recorded.
    /// </summary>
    public DateTime HandinDate { get; set; }
    public bool IsCleaned { get; set; }
    public Guid HandinLoggedOnUser { get; set; }
}
