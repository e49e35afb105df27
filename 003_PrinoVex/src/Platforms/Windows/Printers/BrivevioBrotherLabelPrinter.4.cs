#region Logging
using PrinoVex.Logger;
using Microsoft.Extensions.Logging;
#endregion

#region PrinterServices
using PrinoVex.Printers.Services;

using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
#endregion

#region Responses
using PrinoVex.Services.Responses;
using static PrinoVex.Models.Responses.BrivevioWebRequest;
#endregion

#region .Net
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing.Printing; // System.Drawing.Common
using System.Threading.Tasks;
#endregion

#region SDK
#if WINDOWS
using bpac;
using Newtonsoft.Json;
#endif
#endregion

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface
    {
        #region Private Methods

        private async Task PrintQueueMonitor()
        {
            await Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(100);
                    if (_SempaphoreSlim_PrintQueue.Wait(1))
                    {
                        try
                        {
                            if (PrintQueue.Count > 0)
                            {
                                var labels = new SortedList<int, PrintLabelData>();

                                lock (PrintQueueLock)
                                {
                                    foreach (var label in PrintQueue)
                                    {
                                        if (!labels.ContainsKey(label.PackLabelNumber))
                                        {
                                            labels.Add(label.PackLabelNumber, label);
                                        }
                                    }
                                    PrintQueue.Clear();
                                }

                                bool printed;
                                _SempaphoreSlim_PrintQueue.Release();
                                try
                                {
                                    printed = await PrintCellLabels(labels).ConfigureAwait(false);
                                }
                                finally
                                {
                                    await _SempaphoreSlim_PrintQueue.WaitAsync().ConfigureAwait(false);
                                }

                                if (!printed)
                                {
                                    lock (PrintQueueLock)
                                    {
                                        foreach (var label in labels.Values)
                                        {
                                            PrintQueue.Add(label);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "Error printing queued labels");
                        }
                        finally
                        {
                            _SempaphoreSlim_PrintQueue.Release();
                        }
                    }
                }
            });
        }

        public async Task<bool> PrintCellLabel(SortedList<int, PrintLabelData> labels)
        {
            foreach (var label in labels.Values)
            {
                _logger.LogInformation("Locking the Brother printer queue - PrintCellLabel ( CID: {CID} - CCID: {CCID}");

                lock (PrintQueueLock)
                {
                    PrintQueue.Add(label);
                }

                _logger.LogInformation("UnLocking the Brother printer queue - PrintCellLabel");
            }

            NewLabelAdded = true;
            return true;
        }

        public async Task<bool> PrintCellLabels(SortedList<int, PrintLabelData> labels)
        {
            if (_BpacDocument is not bpac.Document document)
            {
                // Create print document object  
                _BpacDocument = new bpac.DocumentClass();
                document = _BpacDocument as bpac.Document;
            }

            if (document != null)
            {
                // Open label file  
                var settings = _Settings;
                var availableLabels = await GetAvailableLabels();

                var labelFile = availableLabels.Where(af => af.ToLower().IndexOf(settings.LabelFileName.ToLower()) > -1).FirstOrDefault();

                if (labelFile is not null)
                {
                    string FullLabelFilePath = PrinterHelper.GetMediaDirectory() + labelFile;

                    if (File.Exists(FullLabelFilePath))
                    {
                        document.Open(FullLabelFilePath);

                        string mediaName = document.GetMediaName();
                        string printerMediaName = document.Printer.GetMediaName();

                        _logger.LogInformation("media at LBX: " + mediaName);
                        _logger.LogInformation("media in Printer: " + printerMediaName);
                        using (var enumerator = labels.Values.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                var objects = await GetLabelObjects(document);
                                var pdata = enumerator.Current;

                                if (objects?.Count > 1)
                                {
                                    var result = await ReplaceTextValue(objects, "PackLabelBarcodeValue", pdata.PackLabelBarcodeValue);
                                    if (result)
                                    {
                                        result = await ReplaceTextValue(objects, "PackLabelNumber", pdata.PackLabelNumber.ToString("000"));
                                    }

                                    if (result)
                                    {
                                        result = await ReplaceTextValue(objects, "PackLabelDeliveryDate", pdata.PackLabelDeliveryDate);
                                    }

                                    if (result)
                                    {
                                        result = await ReplaceTextValue(objects, "PackLabelCustomerNumberName", pdata.PackLabelCustomerNumberName);
                                    }

                                    if (result)
                                    {
                                        result = await ReplaceTextValue(objects, "PackLabelCustomerDetailsShort", pdata.PackLabelCustomerDetailsShort);
                                    }

                                    if (result)
                                    {
                                        // Start print  
                                        if (_SempaphoreSlim_PrintQueue.Wait(1))
                                        {
                                            try
                                            {
                                                if (status == PrintStatus.Ready)
                                                {
                                                    var qty = 1;

                                                    var printResult = document.StartPrint("", bpac.PrintOptionConstants.bpoAutoCut);

                                                    var printOutResult = document.PrintOut(qty, bpac.PrintOptionConstants.bpoAutoCut);

                                                    document.EndPrint();

                                                    _logger.LogInformation("Doc PrintOut: Completed. ");
                                                }
                                                else
                                                {
                                                    _logger.LogInformation("Printer not ready. Unable to print.");
                                                    return false;
                                                }
                                            }
                                            finally
                                            {
                                                _SempaphoreSlim_PrintQueue.Release();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
