/*
 * Runs the Phomemo label printer's background print loop. Once a second it takes the first label
 * from the shared _PrintQueue, copies its bytes into the shared _Bytes field and calls
 * PrintPhomemoLabel. Labels that fail are held in a local failed list, not in the queue. They go
 * back into _PrintQueue only after a full minute passes without NewLabelAdded being set. The loop
 * runs until the token is cancelled, and an error in one job is logged without stopping it.
 */
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using PrinoVex.Printers.Partials;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        public BrivevioPhomemoLabelPrinter(ILogger logger, DispatcherQueue uiDispatcherQueue, string name, string dotnetAppPrinterName, string printerDriverVersion, string exceptionMessage) : base(logger, uiDispatcherQueue, name, dotnetAppPrinterName, printerDriverVersion, exceptionMessage)
        {
        }

        /// <summary>
        /// Meant to run for the printer's whole lifetime; it returns only on cancellation or an
        /// unexpected exception.
        /// </summary>
        public override async Task  StartQueueProcessor(CancellationToken token)
        {
            _logger.LogInformation("Phomemo Label emulation printer queue processing starting...");
            // Sleep a second before the first scan
            await Task.Delay(1000, token);
            try
            {
                DateTime _StartTime = DateTime.Now;
                DateTime _NextMinute = DateTime.Now.AddMinutes(1);
                List<PrintLabelData> _FailedLabels = new List<PrintLabelData>();
                while (token.IsCancellationRequested == false)
                {
                    // A fresh single-entry list is made on each pass, with the current label under
                    // key 1, so the success and failure branches only see this pass's job.
                    SortedList<int, PrintLabelData> _UprocessingQueue = new SortedList<int, PrintLabelData>();
                    try
                    {
                        if (_PrintQueue.Count > 0)
                        {
                            PrintLabelData _PrintLabel = _PrintQueue.First();
                            _logger.LogInformation("Starting Phomemo print job... ");
                            _UprocessingQueue.Add(1, _PrintLabel);
                            // The label leaves the queue before printing, so a failed label can
                            // only come back through _FailedLabels.
                            if (_PrintQueue.Count > 0)
                            {
                                // Remove it from the queue
                                _PrintQueue.Remove(_PrintLabel);
                            }
                            byte[] _JobBytes = _UprocessingQueue.Values.First().PrintLabelDataByte;
                            // PrintPhomemoLabel reads _Bytes rather than taking an argument, so
                            // this assignment must come before the call.
                            _Bytes = _JobBytes.ToList();

                            bool _Printed = await PrintPhomemoLabel();
                            // Clearing after every attempt, success or not, keeps text from one
                            // label out of the next.
                            SayableLabelText.Clear();
                            if (_Printed == true)
                            {
                                foreach (PrintLabelData _Label in _UprocessingQueue.Values)
                                {
                                    // When a retried label prints, this drops its earlier failed
                                    // entry; for a first-time success the call does nothing.
                                    _FailedLabels.Remove(_Label);
                                }
                            }
                            else
                            {
                                _logger.LogInformation("Adding label back to the queue...");
                                foreach (PrintLabelData _Label in _UprocessingQueue.Values)
                                {
                                    _FailedLabels.Add(_Label);
                                }
                            }
                        }
                    }
                    catch (Exception _exc)
                    {
                        // Catching here keeps one bad label from ending the loop; the cancellation
                        // check and the retry timer below still run.
                        _logger.LogError("PrinterQueue job {_exc.Message}:{_exc.StackTrace}", _exc.Message, _exc.StackTrace);
                    }
                    if (token.IsCancellationRequested == true)
                    {
                        _logger.LogInformation("Phomemo printer queue processing stopped...");
                        return;
                    }
                    // Sleep a second between each scan
                    await Task.Delay(1000, token);

                    // Each new label pushes the retry window back. For example, if a label fails
                    // at 0 s and another arrives at 40 s, the failed one is not requeued before
                    // about 100 s. A steady stream of new labels can hold failures back
                    // indefinitely.
                    if (NewLabelAdded == true)
                    {
                        _NextMinute = DateTime.Now.AddMinutes(1);
                        NewLabelAdded = false;
                    }

                    // When no new label is added to the queue for a minute or longer, put the failed labels back and reset
                    if (DateTime.Now >= _NextMinute)
                    {
                        if (_FailedLabels.Count > 0)
                        {
                            foreach (PrintLabelData _Label in _FailedLabels)
                            {
                                _PrintQueue.Add(_Label);
                            }
                        }
                        // After the requeue, the failed list starts empty. A label that fails
                        // again is added back when that attempt fails.
                        _FailedLabels.Clear();
                        _NextMinute = DateTime.Now.AddMinutes(1);
                    }
                }
            }
            catch (ThreadAbortException _threadAbortException)
            {
                _logger.LogError("Phomemo printer queue processing cancelled.");
            }
            catch (Exception _exc)
            {
                // Task.Delay throws OperationCanceledException when the token is cancelled, so a
                // stop requested during a delay ends up here.
                _logger.LogError("VCOM Phomemo queue processing interrupted {_exc}.", _exc.Message);
            }
            _logger.LogInformation("PrinterQueue Phomemo job processing stopped.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {

            }
            // The disposing branch does no work; cleanup is left to the base class.
            base.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
