/*
 * Gets a Brother label printer ready through the bpac SDK. It picks a label type, then opens the
 * matching .lbx template and selects the installed printer whose name equals _Settings.Name. On
 * success it sets _printerReady and adds the template's object names to LabelElements. Any
 * exception clears _printerReady and cancels _cancellationTokenSource.
 */
using bpac;

namespace PrinoVex.Platforms.Windows.Printers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using PrinoVex.Helpers;
    using PrinoVex.Printers.Interfaces;
    using PrinoVex.Printers.Models;
    using global::Common.Logging;
    using Microsoft.Extensions.Logging;

    internal partial class BrivevioBrotherLabelPrinter : PrinoVex.Printers.Interfaces.BrivevioPrinterDriverInterface,IDisposable
    {
        public async Task WaitForPrinter()
        {
            // An empty label type is filled with the first ID that FetchPrinterIdList returns, or
            // an empty string when that list is empty. The value is written back to _Settings, so
            // a later call skips the fetch.
            if (string.IsNullOrEmpty(_Settings.LabelType))
            {
                var labelPrinterSettings = await PrinoVex.Core.Engine.Administration.FetchPrinterIdList();

                _Settings.LabelType = labelPrinterSettings.FirstOrDefault()??string.Empty;
            }

            // A LabelType of "62mm" gives PrinterTemplates\Brother\62mm.lbx under the Brivevio
            // path.
            string templatePath = System.IO.Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "PrinterTemplates", "Brother", _Settings.LabelType + ".lbx");

            // If the template file is missing, printing is disabled without any bpac call.
            if (System.IO.File.Exists(templatePath))
            {
                try
                {
                    bpac.Document document = new bpac.Document();

                    /* Printer ready */
                    document.Open(templatePath);

                    _logger.LogInformation("Open template completed.");

                    /* Verify installed printers */
                    object[] printers = document.Printer.GetInstalledPrinters() as object[];

                    // The result of GetInstalledPrinters is cast with "as", so a result that is
                    // not an object[] becomes null and printer selection is skipped.
                    if (printers != null)
                    {
                        _logger.LogInformation("GetInstalledPrinters... ");

                        bool printerSelected = false;

                        foreach (object printer in printers)
                        {
                            string localPrinter = printer as string ?? string.Empty;

                            // string.Equals(string) is ordinal and case-sensitive. An entry that
                            // is not a string becomes empty, so it can only match an empty
                            // configured name.
                            if (localPrinter.Equals(_Settings.Name))
                            {
                                /* Select printer */
                                ((IDocument)document).SetPrinter(printer.ToString(), true);
                                _logger.LogInformation("SetPrinter... ");

                                printerSelected = true;

                                break;
                            }
                        }

                        // LabelElements gets only Add calls, never a clear, so calling this again
                        // appends the same names a second time.
                        if (printerSelected)
                        {
                            _logger.LogInformation("Found the printer:" + _Settings.Name);

                            _printerReady = true;

                            _logger.LogInformation("Printer is ready....");

                            foreach (var labelPrinterObject in document.Objects)
                            {
                                IObject labelPrinterItem = (IObject)labelPrinterObject;
                                _logger.LogInformation("Object names in printer file: " + labelPrinterItem.Name);

                                this.LabelElements.Add(labelPrinterItem.Name);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    _logger.LogInformation("Brother printer:" + exc.Message);

                    _logger.LogInformation("Brother printer queue failed to initialize. Printing is disabled");

                    // Cancelling the shared token source signals any work that observes its token.
                    // This happens for failures in opening, listing or selecting.
                    _printerReady = false;

                    this._cancellationTokenSource.Cancel();
                }

                // The summary message depends only on the current value of _printerReady.
                if (_printerReady)
                {
                    _logger.LogInformation("Brother labeling services running.");
                }
                else
                {
                    _logger.LogInformation("Brother labeling services unavailable.");
                }
            }
            else
            {
                _logger.LogInformation("Brother printer unable to find template. Printing is disabled");
                _printerReady = false;
            }
        }
    }
}
