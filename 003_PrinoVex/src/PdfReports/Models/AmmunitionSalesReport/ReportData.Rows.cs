namespace PrinoVex.PdfReports.Models.AmmunitionSalesReport
{
    /// <summary>The row values the ammunition sales report writes: who, when, and how many of the caliber in its column.</summary>
    internal partial class ReportData
    {
        /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
        private static void InitializeStatics() { }

        public DateTime Date { get; set; }
        public Guid MemberRowGuid { get; set; }
        public uint SoldQuantity { get; set; }
        public uint AddedQuantity { get; set; }
        public bool Depreciated { get; set; }
        /// <summary>The caliber's index in the report's caliber columns.</summary>
        public int ColumnNumber { get; set; }
    }
}
