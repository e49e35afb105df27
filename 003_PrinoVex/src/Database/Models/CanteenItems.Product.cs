namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Canteen item for display in the app.
    /// Contains information about products sold in the canteen with their prices and stock levels.
    /// </summary>
    public partial class CanteenItems
    {
        public string ProductName { get; set; } = "";          // Name of the product (e.g., "GROTE BROOD HEEL", "SPUITBUSJES KLEIN 50 CENT")
        /// <summary>
        /// Stored as double, so prices such as 0.1 are not exact and sums can drift by small
        /// fractions.
        /// </summary>
        public double UnitPrice { get; set; }           // Unit price of the product in euros
        public bool ItemIsActive { get; set; }          // Whether the product is currently active/available for sale
        /// <summary>
        /// Unsigned, so stock cannot go below zero; subtracting past zero wraps around instead of
        /// going negative.
        /// </summary>
        public uint StockQuantity { get; set; }         // Current stock quantity of the product
        /// <summary>
        /// When true, a sale may exceed StockQuantity, e.g. selling 10 with 5 in stock.
        /// </summary>
        public bool ExceedStock { get; set; }             // Whether to allow selling when in stock ie if there is only 5 items in stock but the person wants 10 then 10 can be sold
        public string ImageFile { get; set; } = "";            // Path to the product image file
        public string Category { get; set; } = "";             // Product category (e.g., "BEVERAGES", "SNACKS", "PASTRIES")
        public string HelperData { get; set; } = "";           // User ininshals who made this
        public uint Section { get; set; }
    }
}
