/*
 * Plain data holder for one inventory row. It carries item details, an optional chemical link, the
 * owner's ID and names, and an optional linked stock line ID.
 */
using NewRelic.MAUI.Plugin;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.WPF.Models
{
    public class InventoryModel
    {
        public ChemicalLockerType? ChemicalType { get; set; }
        public int? ChemicalId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string Comment { get; set; }
        public string Category { get; set; }
        public int? OwnerID { get; set; }
        public string Owner { get; set; }
        public string Achternaam { get; set; }
        public string Voornaam { get; set; }

        public int? StockRegelId { get; set; } // gekoppelde stock_regel ID (voor anorganischeVerzamelingen)
        /// <summary>
        /// Starts as "Unknown" unless a value is assigned.
        /// </summary>
        public string? InventoryLocation { get; set; } = "Unknown";
    }
}
