/*
 * Prepares label printing for Phomemo-style printers on Windows. Initialize refreshes the label
 * templates first. Then, only if the 80x50 template exists, it looks for installed printers whose
 * names contain m110 or m220 and sets _printerReady from the result. Label names come from the
 * .pho files in the PrinterTemplates/Phomemo folder under the Engine path.
 */
using PrinoVex.Core;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        public override async Task<List<PrinterDetails>> GetAvailabilePrinters()
        {
            List<PrinterDetails> result = [];
            try
            {
                foreach (string printerName in PrinterSettings.InstalledPrinters.Cast<string>().ToList())
                {
                    // Names are lowercased before matching, so "Phomemo M110" is accepted as well
                    // as "m110".
                    if (printerName.ToLower().Contains("m110") || printerName.ToLower().Contains("m220"))
                        result.Add(new() { Name = printerName, PrinterType = PrinterDetails.ePrinterType.Phomemo });
                }
            }
            catch (Exception ex)
            {
                // After a logged failure, the printers collected before the exception are still
                // returned.
                _logger.LogError(ex, "Error");
            }
            return result;
        }

        public override async Task<List<string>> GetAvailableLabels()
        {
            await DownloadLabels();
            List<string> result = [];
            FileInfo[] templateFiles = new DirectoryInfo(Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Phomemo")).GetFiles("*.pho");
            for (int i = 0; i < templateFiles.Length; i++)
            {
                FileInfo file = templateFiles[i];
                // Drops the four-character ".pho" extension, so "80x50.pho" becomes the label name
                // "80x50".
                result.Add(file.Name[0..^4]);
            }
            return result;
        }

        public async Task Initialize()
        {
            await InitializePrinter();
        }

        private async Task InitializePrinter()
        {
            // This call sits outside the try block, so an exception from it propagates to the
            // caller of Initialize.
            await GetAvailableLabels();
            string filename = Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Phomemo", "80x50.pho");
            // Without this template the printer lookup is skipped, and _printerReady keeps its
            // previous value.
            if (!File.Exists(filename))
                return;
            try
            {
                List<PrinterDetails> printers = await GetAvailabilePrinters();
                _printerReady = printers.Count > 0;
                if (!_printerReady)
                {
                    _logger.LogInformation("Phomemo printer not found. Printing is disabled");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error");
            }
        }
    }
}
