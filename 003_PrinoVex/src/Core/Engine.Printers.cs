/*
 * Prepares the label print queue by caching the first listed printer and its first label type,
 * then marks that cached printer enabled. Errors are logged rather than thrown, and the busy
 * indicator is stopped once the try block ends, whether or not it failed.
 */
using System.Diagnostics;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task InitializeLabelPrinter()
        {
            // The print queue the engine prints its labels through (SYTAREX tags).
            this._LabelPrinter ??= new Printers.LabelPrintQueue();
            if (this._LabelPrinter is null)
            {
                if (Debugger.IsAttached) Debugger.Break();
                this._Log?.LogError("Print failed; LabelPrinter is not initialized.");
                return;
            }
            try
            {
                var result = await this._LabelPrinter.ListPrinters();
                // With no printers listed, a blank PrinterDetails is cached and still passed to
                // the label-type query below.
                this._CachedPrinterDetails = result.FirstOrDefault() ?? new PrinterDetails();

                var listResult = await this._LabelPrinter.ListLabelTypes(this._CachedPrinterDetails);
                this._CachedPrinterDetails.LabelType = listResult.FirstOrDefault() ?? String.Empty;
                _CachedPrinterDetails.printerEnabled = true;
            }
            catch (Exception error)
            {
                this._Log?.LogError(error, "Error initializing label printer.");
            }
            finally
            {
                // Runs after success or a logged error, so listeners stop the busy indicator
                // either way.
                this.OnStopBusyIndicator?.Invoke(this, string.Empty);
            }
        }
    }
}
