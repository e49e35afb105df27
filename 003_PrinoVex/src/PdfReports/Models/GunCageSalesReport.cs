using PrinoVex.Database.Models;

namespace PrinoVex.PdfReports.Models
{
    public partial class GunCageSalesReport
    {
        /// <summary>
        /// One table row; the property order sets the column order in the PDF grid.
        /// </summary>
        public partial class ReportData
        {
            public Ammunition Ammo { get; set; }
            /// <summary>
            /// Unsigned, so a sold count can never be negative.
            /// </summary>
            public uint Sold { get; set; }
            public double iDeal { get; set; }
            public double Contant { get; set; }
            public string Remaining { get; set; }
            /// <summary>The count as the canteen's item table prints it (e.g. "6x").</summary>
            public string Aantal { get; set; }
            /// <summary>The amount paid from wallet balances.</summary>
            public double Tegoed { get; set; }

            /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
            private static void InitializeType() { }
        }
    }
}
