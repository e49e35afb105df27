using SQLite;

namespace PrinoVex.Database.Models;

/// <summary>
/// Keeps track of all transaction data of the supply store
/// </summary>
public partial class Wallet
{
    /// <summary>
    /// The price payed
    /// </summary>
    public double Price { get; set; } = 0;

    /// <summary>
    /// Guid.Empty means no wallet type is linked.
    /// </summary>
    public Guid WalletTypesGuid { get; set; } = Guid.Empty;
}
