namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Stock change record for a canteen item.
    /// </summary>
    public partial class CanteenItemsStock_SOD
    {
        /// <summary>
        /// Defaults to Guid.Empty, which links to no item until it is set.
        /// </summary>
        public Guid CanteenItemsUid { get; set; } = new();
        /// <summary>
        /// Unsigned, so a single record cannot express a negative quantity change.
        /// </summary>
        public uint QuantityChangeStock { get; set; } = 0;
    }
}
