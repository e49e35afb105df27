/*
 * Fetches the layout-type style files whose production-process usage matches the given printer's.
 */
using System.IO.Compression;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        private async Task<List<StyleFile>> OnGetPrintDiagramLayouts(Printers printer)
        {
            List<StyleFile> rslt = new();

            rslt = await _database.Table<StyleFile>().Where(i =>
            i.LayoutHandeling == StyleFile.EnumDataHandeling.Layout && i.UsageProductionProcess == printer.UsageProductionProcess).ToListAsync();

            // Returns an empty list rather than null when the query yields none.
            return rslt ?? new();
        }
    }
}
