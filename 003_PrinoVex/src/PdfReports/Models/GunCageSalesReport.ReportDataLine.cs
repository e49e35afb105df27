/*
 * Holds one row of the per-target grid: target name, unit count, price, total, and a flag read
 * while reordering rows.
 */
namespace PrinoVex.PdfReports.Models
{
    public partial class GunCageSalesReport
    {
        public partial class ReportData
        {
            public string Soort { get; set; }

            public uint Eenheid { get; set; }

            public double Prijs { get; set; }

            public double Totaal { get; set; }

            public bool Done { get; set; } = false;
        }
    }
}
