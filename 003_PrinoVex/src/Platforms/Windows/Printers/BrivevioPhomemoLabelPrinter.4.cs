/*
 * Looks for available label printers and stores in _printerReady whether printing can go ahead,
 * logging each printer found and a final status line; lookup errors are logged, not thrown.
 */
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        public async Task InitializePrinter()
        {
            try
            {
                _logger.LogInformation("Open template: ");
                var _printers = await GetAvailabilePrinters();
                // Readiness needs only a non-empty list: a count of 0 disables printing, while 1
                // or more enables it.
                _printerReady = _printers.Count > 0;
                if (_printerReady)
                {
                    foreach (var printer in _printers)
                    {
                        _logger.LogInformation("Phomemo printer found: " + printer.Name);
                    }
                }
                else
                {
                    _logger.LogInformation("Phomemo printer unable to find template. Printing is disabled");
                    _printerReady = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a caller awaiting this method sees no failure,
                // only a false flag.
                _logger.LogInformation("Phomemo printer:" + ex.Message);
                _logger.LogInformation("Phomemo printer queue failed to initialize. Printing is disabled");
                _printerReady = false;
            }

            // This runs after both the try and catch paths, so the status line matches whichever
            // outcome set the flag.
            if (_printerReady)
                _logger.LogInformation("Phomemo labeling services running.");
            else
                _logger.LogInformation("Phomemo labeling services unavailable.");
        }
    }
}
