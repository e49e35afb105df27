/*
 * Finds label printers and prints single labels through driver classes chosen by the printer's
 * type. ListPrinters builds a short-lived driver of each kind only to enumerate devices, then
 * disposes it. ListLabelTypes and Print share one cached driver, which is created on first use and
 * started before each call. Print replaces that driver when the cached instance is of the other
 * driver class. DisposePrinterDriver releases the shared driver, so the next call builds a new
 * one.
 */
#nullable enable

using PrinoVex.Platforms.Windows.Printers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Printers;
#nullable disable

public class LabelPrintQueue
{
    private readonly ILogger<LabelPrintQueue> _logger = App.Engine.LogFactory.CreateLogger<LabelPrintQueue>();
    /// <summary>
    /// Driver shared by ListLabelTypes and Print. It is null until the first of those calls and
    /// again after DisposePrinterDriver.
    /// </summary>
    private BrivevioPrinterDriverInterface _BrivevioPrinterDriverInterface;
    /// <summary>
    /// Collects printers from the two enumerators in turn. Each runs in its own try block, so an
    /// exception in the first still lets the second add its printers. The caller receives whatever
    /// was gathered, possibly an empty list.
    /// </summary>
    public async Task<List<PrinterDetails>> ListPrinters()
    {
        var printers = new List<PrinterDetails>();
        // Use Phomemo device enumerator
        BrivevioPhomemoLabelPrinter PhomemoLabelPrinter = new BrivevioPhomemoLabelPrinter(new PrinterDetails());
        try
        {
            Task PhomemoLabelPrinterStarter = PhomemoLabelPrinter.GetStarted();
            await PhomemoLabelPrinterStarter;
            (await PhomemoLabelPrinter.GetAvailabilePrinters()).ForEach(p => printers.Add(p));
            PhomemoLabelPrinter.Dispose();
            PhomemoLabelPrinter = null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing Phomemo printers");
        }
        // Use Brother device enumerator
        BrivevioBrotherLabelPrinter BrotherLabelPrinter = new BrivevioBrotherLabelPrinter(new PrinterDetails());
        try
        {
            Task BrotherLabelPrinterStarter = BrotherLabelPrinter.GetStarted();
            await BrotherLabelPrinterStarter;
            (await BrotherLabelPrinter.GetAvailabilePrinters()).ForEach(p => printers.Add(p));
            BrotherLabelPrinter.Dispose();
            BrotherLabelPrinter = null;
			// The count covers both enumerations, so the warning is logged only when neither
			// returned a printer, for example 0 from the first and 0 from the second.
			if(printers.Count <1)
			{
                _logger.LogWarning("Brother printer drivers are not installed. Please visit:https://support.brother.com/g/b/downloadlist.aspx?c=us&lang=en&prod=lpql820nwbeus&os=10069 to download the corresponding drivers.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing Brother printers");
        }
        return printers;
    }

    /// <summary>
    /// Returns the label names reported by the driver for the printer's type. Unknown types and any
    /// exception both yield an empty list, and the error is logged.
    /// </summary>
    public async Task<List<string>> ListLabelTypes(PrinterDetails printer)
    {
        try
        {
            switch (printer.PrinterType)
            {
                case PrinterDetails.ePrinterType.Phomemo:
                    // An already cached driver is reused as it is, so its class is set by
                    // whichever call created it.
                    if (_BrivevioPrinterDriverInterface == null)
                        _BrivevioPrinterDriverInterface = new BrivevioPhomemoLabelPrinter(printer);
                    await _BrivevioPrinterDriverInterface.GetStarted();
                    return await _BrivevioPrinterDriverInterface.GetAvailableLabels();
                case PrinterDetails.ePrinterType.Brother:
                    if (_BrivevioPrinterDriverInterface == null)
                        _BrivevioPrinterDriverInterface = new BrivevioBrotherLabelPrinter(printer);
                    await _BrivevioPrinterDriverInterface.GetStarted();
                    return await _BrivevioPrinterDriverInterface.GetAvailableLabels();
                default:
                    _logger.LogError("Unsupported printer type: {printerType}", printer.PrinterType);
                    return new List<string>();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing label types for printer {printerName}", printer.PrinterType);
            System.Diagnostics.Debugger.Break();
        }
        return [];
    }

    public Task<bool> PrintLabels(PrinterDetails printer, List<PrintLabelData> printLabelData)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Prints one label on the given printer after making sure the cached driver's class matches
    /// the printer's type. Errors are logged, not rethrown.
    /// </summary>
    public async Task Print(PrintLabelData printLabelData, PrinterDetails printer)
    {
        try
        {
            // This could be different code for different printer models
            switch (printer.PrinterType)
            {
                case PrinterDetails.ePrinterType.Phomemo:
                    if (_BrivevioPrinterDriverInterface == null)
                        _BrivevioPrinterDriverInterface = new BrivevioPhomemoLabelPrinter(printer);
                    // A driver cached for the other type, such as one left by an earlier call for
                    // a different printer, is disposed and replaced, so the label goes through the
                    // matching driver.
                    if (_BrivevioPrinterDriverInterface is not BrivevioPhomemoLabelPrinter)
                    {
                        _logger.LogError("Printer driver interface is not a Phomemo printer for printer {printerName}", printer.PrinterType);
                        _BrivevioPrinterDriverInterface.Dispose();
                        _BrivevioPrinterDriverInterface = new BrivevioPhomemoLabelPrinter(printer);
                    }
                    await _BrivevioPrinterDriverInterface.GetStarted();
                    // The driver takes labels keyed by position in a SortedList. A single label is
                    // sent at key 0.
                    await _BrivevioPrinterDriverInterface.PrintCellLabelAsync(new System.Collections.Generic.SortedList<int, PrinoVex.Printers.Models.PrintLabelData>
                    {
                        { 0, printLabelData } // use Position 0
                    });
                    break;
                case PrinterDetails.ePrinterType.Brother:
                    if (_BrivevioPrinterDriverInterface == null)
                        _BrivevioPrinterDriverInterface = new BrivevioBrotherLabelPrinter(printer);
                    if (_BrivevioPrinterDriverInterface is not BrivevioBrotherLabelPrinter)
                    {
                        _logger.LogError("Printer driver interface is not a Brother printer for printer {printerName}", printer.PrinterType);
                        _BrivevioPrinterDriverInterface.Dispose();
                        _BrivevioPrinterDriverInterface = new BrivevioBrotherLabelPrinter(printer);
                    }
                    await _BrivevioPrinterDriverInterface.GetStarted();
                    await _BrivevioPrinterDriverInterface.PrintCellLabelAsync(new System.Collections.Generic.SortedList<int, PrinoVex.Printers.Models.PrintLabelData>
                    {
                        { 0, printLabelData } // use Position 0
                    });
                    break;
                // Unknown printer types print nothing and only log an error.
                default:
                    _logger.LogError("Unsupported printer type: {printerType}", printer.PrinterType);
                    break;
            }
        }
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error printing label on printer {printerName}", printer.PrinterType);
			System.Diagnostics.Debugger.Break();
		}
    }

    /// <summary>
    /// Does nothing beyond clearing when no driver is cached. Afterwards, the next ListLabelTypes
    /// or Print call creates and starts a new driver.
    /// </summary>
    public async Task DisposePrinterDriver()
    {
        _BrivevioPrinterDriverInterface?.Dispose();
        _BrivevioPrinterDriverInterface = null;
    }

}

#nullable disable
