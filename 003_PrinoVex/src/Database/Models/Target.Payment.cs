/*
 * Holds the payment side of a Target: payee name, account number, address, amount and payment
 * method, plus flags marking it as income, expense or internal movement.
 */
namespace PrinoVex.Database.Models;

[Serializable]
public partial class Target
{
    public Guid TargetGuid { get; set; }
    public uint ModelBaseCRC { get; set; }
    public string Name { get; set; } = string.Empty;
    public string AccountNumber { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public double Amount { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    /// <summary>
    /// The three flags are independent booleans, and nothing here stops more than one from being
    /// set.
    /// </summary>
    public bool IsIncome { get; set; }
    public bool IsExpense { get; set; }
    public bool IsInternalMovement { get; set; }
}
