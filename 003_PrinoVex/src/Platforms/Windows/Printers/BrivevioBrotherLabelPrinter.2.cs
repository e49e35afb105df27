/*
 * Lists, refreshes and prints Brother label templates (.lbx files) on Windows through the bpac
 * document API, keeping them in PrinterTemplates/Brother under Engine.GetBrivevioPath.
 * InitializeAsync fetches one fixed template into that folder, and GetLabelTemplates re-downloads
 * every template already there before returning their names. Print clears the Updated flag on
 * every stored cargo label row, saves a new flagged row, and hands it to PrintLabel. PrintLabel
 * opens the template, selects the printer, fills its named text objects and prints the requested
 * copies. Failures are logged and shown as toasts instead of being thrown, and both download paths
 * wait by polling HttpHelper.DownloadCompleted every 100 ms.
 */
using Brother.BroPrintSDK;
using Brother.BroPrintSDK.Const;
using Brother.BroPrintSDK.Exceptions;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models.Fields;
using PrinoVex.Database.Models.Fields.DatabaseFields;
using PrinoVex.Dialog;
using PrinoVex.Dialog.Interfaces;
using PrinoVex.Helpers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using PrinoVex.Views.Labeling;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        /// <summary>
        /// Exceptions are logged and not rethrown, so a caller awaiting this method cannot tell
        /// whether the template arrived.
        /// </summary>
        public override async Task InitializeAsync()
        {
            HttpHelper? http = null;

            try
            {
                http = new HttpHelper();
                var downloadList = new Dictionary<string, string>();

                // CreateDirectory does nothing if the folder already exists. Creating it here
                // gives the download a destination and lets the GetFiles calls in
                // GetLabelTemplates and DownloadLabels find the folder.
                Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Brother"));
                var templatePath38ContCore = Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Brother", "38mmCont.lbx");
                // Keys are source URLs and values are local destination paths, the same shape
                // DownloadLabels builds.
                downloadList.Add(
                    "https://www.label-templates.example/documenten/PrinterTemplates/Brother/38mmCont.lbx", templatePath38ContCore);

                // The token asks DownloadFiles to cancel after 20 seconds.
                var _cts = new System.Threading.CancellationTokenSource();
                _cts.CancelAfter(TimeSpan.FromSeconds(20));
                http.DownloadFiles(downloadList, _cts.Token);
                // The wait ends only once HttpHelper reports DownloadCompleted as true.
                while (http.DownloadCompleted == false)
                {
                    await Task.Delay(100);
                }
            }
            catch (Exception error)
            {
                _logger.LogError(error, "Error initializing label printer.");
            }

            http = null;
        }

        /// <summary>
        /// Runs synchronously despite the async signature. If bpac throws partway through, the
        /// error is logged and the printers collected so far are returned, which may be an empty
        /// list.
        /// </summary>
        public override async Task<List<PrinterDetails>> GetPrinters() 
        {
            var printers = new List<PrinterDetails>();

            try
            {
                var doc = new bpac.DocumentClass();
                // The "as object[]" cast yields null for any other result type, which leaves the
                // list empty.
                var availablePrinters = doc.Printer.GetInstalledPrinters() as object[];
                if (availablePrinters != null)
                {
                    int i = 0;
                    while (i < availablePrinters.Length)
                    {
                        // A non-string entry is still added, with an empty name.
                        string printerName = availablePrinters[i] as string ?? string.Empty;

                        _logger.LogInformation("Printer with name:" + printerName + " FOUND");

                        printers.Add(new PrinterDetails
                        {
                            Name = printerName,
                            PrinterType = PrinterDetails.ePrinterType.Brother
                        });
                        _logger.LogInformation("Brother: " + printerName);

                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation("Error reading Brother printers. " + ex.Message);
            }

            return printers;
        }

        public override async Task<List<string>> GetLabelTemplates()
        {
            var lst = new List<string>();

            // Refreshing comes first, so the names returned match the freshly downloaded files.
            await this.DownloadLabels();

            var csvFiles = new DirectoryInfo(Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Brother")).GetFiles("*.lbx");

            for (int i = 0; i < csvFiles.Length; i++)
            {
                var item = csvFiles[i];

                // Drops the four-character ".lbx" extension. For example, "38mmCont.lbx" (12
                // characters) becomes "38mmCont" (8 characters).
                lst.Add(item.Name.Substring(0, item.Name.Length - 4));
            }

            return lst;
        }

        /// <summary>
        /// Of the connection arguments, only ipAddress is read, and only to compare it with "DRE".
        /// </summary>
        internal override void Print(
             string ipAddress, string printer, string port,
             string pressureValue, string temperatureValue, string humidityValue,
              bool printMethod,
              string templateName, Gps? lastKnownLocation, string consignor,
             int amount, string orderNumber, string prefix,
              object cargoTableId,
             DatabaseTableInterface<CargoLabelsTable> cargoLabelsTable)
        {

            // Passed to PrintLabel as def. When it is true, failures show "Sticker not saved."
            // instead of the connection warnings.
            bool useDroneEventArgs = ipAddress == "DRE";
            // Ids are collected first, then each row is read, given Updated = false and passed
            // back to AddRow. After this, the new row added below should be the only one flagged.
            var updated = cargoLabelsTable.GetRows().Select(p => p.Id).ToList();

            foreach (var item in updated)
            {
                var user = cargoLabelsTable.GetRow(item);
                user.Updated = false;
                cargoLabelsTable.AddRow(user);
            }

            var newCargoLabelsId = Guid.NewGuid();

            // The new row gets a fresh GUID as its id. Amount and AmountTotal both start at the
            // requested copy count.
            var cargoLabelRow = DatabaseRowSerializable<CargoLabelsTable>.CreateInstance();
            cargoLabelRow.Id = newCargoLabelsId.ToString();
            cargoLabelRow.CargoTableId = cargoTableId.ToString() ?? string.Empty;
            cargoLabelRow.Amount = amount;
            cargoLabelRow.AmountTotal = amount;
            cargoLabelRow.PressureValue = pressureValue;
            cargoLabelRow.TemperatureValue = temperatureValue;
            cargoLabelRow.HumidityValue = humidityValue;
            cargoLabelRow.LabelSize = templateName;
            cargoLabelRow.BrandPrefix = prefix;
            cargoLabelRow.ConsignmentNumber = orderNumber;

            cargoLabelRow.Updated = true;
            cargoLabelRow.AddedOn = DateTime.Now;

            // The GPS fields are filled only when a location is known, and any null GPS member is
            // stored as an empty string.
            if (lastKnownLocation is not null)
            {
                cargoLabelRow.Speed = ((Gps)lastKnownLocation).Speed ?? string.Empty;
                cargoLabelRow.AccelSpikeValue = ((Gps)lastKnownLocation).AccelSpikeValue ?? string.Empty;
                cargoLabelRow.IsMoving = ((Gps)lastKnownLocation).IsMoving ?? string.Empty;
            }
            cargoLabelRow.LabelOwner = "COLABEL";

            // The row is stored before printing, so it stays in the table even when printing
            // fails.
            cargoLabelsTable.AddRow(cargoLabelRow);
            // The path is built from the same folder and extension that GetLabelTemplates lists,
            // so a name from that list maps back to its file.
            var template = Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates/Brother/", $"{templateName}.lbx");
            PrintLabel(printer, template, amount, useDroneEventArgs, consignor, orderNumber, cargoLabelRow, prefix);
            

        }

        #region Brother
        private void PrintLabel(
            string printer, string template, int amount, bool def,
            string consignor, string? referenceNumber, DatabaseRowSerializable<CargoLabelsTable> data, string brandPrefix)
        {
            try
            {
                // A missing file throws FileNotFoundException, which the catch below treats like
                // any other non-SDK error: a log entry and a toast.
                if(System.IO.Path.Exists(template) == false)
                {
                    throw new FileNotFoundException("Template not found. ",template);
                }

                var doc = new bpac.DocumentClass();

                // When Open returns false, a toast is shown but nothing is logged.
                if (doc.Open(template) != false)
                {
                    #region Tables

                    if (doc.SetPrinter(printer, false) != false)
                    {
                        // The row is published on Engine.CargoLabels before
                        // BrivevioLabelSerializable.SetObjectByName is called with the open
                        // document.
                        Engine.CargoLabels = data;

                        BrivevioLabelSerializable.SetObjectByName(doc, template);

                        // The case-insensitive prefix check avoids doubling the text. "aangeboden
                        // door: X" is kept as given, while "X" becomes "Aangeboden door: X".
                        if (consignor.ToLower().StartsWith("aangeboden".ToLower()))
                        {
                            doc.GetObject("ord_t2").Text = consignor;
                        }
                        else
                        {
                            doc.GetObject("ord_t2").Text = "Aangeboden door: " + consignor;
                        }
                        // The template must contain text objects named "ord_t2", "consignment_num"
                        // and "pref_num" for these assignments.
                        doc.GetObject("consignment_num").Text = referenceNumber;
                        doc.GetObject("pref_num").Text = brandPrefix;
                        // StartPrint, then PrintOut for amount copies, then EndPrint. The document
                        // is closed only on this success path.
                        doc.StartPrint("", PrintOptionConstants.bpoNone);
                        doc.PrintOut(amount, PrintOptionConstants.bpoNone);
                        doc.EndPrint();

                        doc.Close();
                    }
                    else
                    {
                        _logger.LogError("Sticker not printed - No printer found.");
                        if (def == false)
                        {
                            Toast.Make("Sticker not printed! Check connection!").Show();
                        }
                        else
                        {
                            Toast.Make("Sticker not saved.").Show();
                        }
                    }

                    #endregion
                }
                else
                {
                    if (def == false)
                    {
                        Toast.Make("Sticker not printed! Check connection! No template..").Show();
                    }
                    else
                    {
                        Toast.Make("Sticker not saved.").Show();
                    }
                }
            }
            catch (Exception ex)
            {
                // A BroPrintSDKException whose ErrorCode is ERROR_NONE produces no log entry and
                // no toast. Every other exception is logged and toasted.
                if (ex is BroPrintSDKException)
                {
                    BroPrintSDKException bpex = (BroPrintSDKException)ex;
                    if (bpex.ErrorCode != PrintResultConstants.ERROR_NONE)
                    {
                        _logger.LogError("Sticker not printed - No printer found.");
                        if (def == false)
                        {
                            Toast.Make("Sticker not printed! Check connection!").Show();
                        }
                        else
                        {
                            Toast.Make("Sticker not saved.").Show();
                        }
                    }
                }
                else
                {
                    _logger.LogError("Sticker not printed - No printer found.");
                    if (def == false)
                    {
                        Toast.Make("Sticker not printed! Check connection!").Show();
                    }
                    else
                    {
                        Toast.Make("Sticker not saved.").Show();
                    }
                }
            }
        }

        /// <summary>
        /// Only templates already on disk are re-downloaded, so a template is first fetched by
        /// InitializeAsync's fixed download. The shared _http field holds the helper during the
        /// wait and is cleared afterwards.
        /// </summary>
        private async Task DownloadLabels()
        {
            var existingLabelFiles = new List<string>();

            // GetFiles requires the folder to exist. InitializeAsync creates it.
            var csvFiles = new DirectoryInfo(Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates/Brother")).GetFiles("*.lbx");

            for (int i = 0; i < csvFiles.Length; i++)
            {
                var item = csvFiles[i];
                existingLabelFiles.Add(item.Name);
            }

            _http = new HttpHelper();
            var downloadList = new Dictionary<string, string>();

            foreach (var fileName in existingLabelFiles)
            {
                try
                {
                    var file_name =
                        Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates/Brother/", fileName);

                    // Both branches queue the same download. The else branch first creates an
                    // empty file so the destination exists.
                    if (File.Exists(file_name))
                    {
                        downloadList.Add(
                            $"{Engine.Companies.BrivevioWebInitialUrl}/PrinterTemplates/Brother/{fileName}",
                            file_name);
                    }
                    else
                    {
                        File.AppendAllText(file_name, "");
                        downloadList.Add(
                            $"{Engine.Companies.BrivevioWebInitialUrl}/PrinterTemplates/Brother/{fileName}",
                            file_name);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per file, so one failing name is skipped while the others
                    // are still queued.
                    _logger.LogError("DownloadLabels" + " Message: " + ex.Message);
                }
            }

            var _cts = new System.Threading.CancellationTokenSource();
            _cts.CancelAfter(TimeSpan.FromSeconds(20));
            // This uses the same 20-second cancellation and 100 ms polling as InitializeAsync.
            _http.DownloadFiles(downloadList, _cts.Token);

            while (_http.DownloadCompleted == false)
            {
                await Task.Delay(100);
            }

            _http = null;
        }
    }

    #endregion
}
