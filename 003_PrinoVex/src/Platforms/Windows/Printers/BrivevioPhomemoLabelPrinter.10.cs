using System.Drawing.Printing;

namespace PrinoVex.Platforms.Windows.Printers;

/// <summary>
/// Services for printing labels using a Phomemo label printer on Windows platforms.
/// </summary>
public class BrivevioPhomemoLabelPrinter : BrivevioLabelPrinterBase
{
    /// <summary>
    /// Adds nothing to the base; all printing comes from BrivevioLabelPrinterBase with the same
    /// services.
    /// </summary>
    public BrivevioPhomemoLabelPrinter(DbService dbService, LogHandler logger) : base(dbService, logger)
    {
    }
}
