/*
 * Queues label print requests and prints them in batches through bpac Document objects opened from
 * the Label template. PrintLabel appends to LabelQueue and calls NotifyNewLabelAdded, which sets
 * NewLabelAdded and cancels NewLabelAddedCancellationTokenSource to cut short the idle wait in
 * ProcessQueue. ProcessQueue loops until its token is cancelled. Each pass it copies the queue
 * into a position-keyed batch and passes it to ProcessLabelAsync. ProcessLabelAsync fills and
 * prints each label in turn, and clears the queue only when every label in the batch printed. A
 * failed print call clears _printerReady, so the next batch first runs TestConnection again.
 */
using PrinoVex.Printers.Drivers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using PrinoVex.Support;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WinRT;
using WinRT.Interop;
using Windows.Graphics.Printing;
using Windows.Media.Capture;
using Windows.Storage;
using bpac;
using bpac.Interfaces;
using Application = Microsoft.UI.Xaml.Application;
using IDocument = bpac.Interfaces.IDocument;
using Microsoft.Extensions.Logging.Abstractions;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        /// <summary>
        /// Guards the replacement of NewLabelAddedCancellationTokenSource by NotifyNewLabelAdded
        /// and ProcessQueue; with a count of 1 only one of them holds it at a time.
        /// </summary>
        private SemaphoreSlim NotifyNewLabelAddedSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by NotifyNewLabelAdded and cleared by ProcessQueue after a batch; while true,
        /// ProcessQueue skips its idle wait.
        /// </summary>
        private bool NewLabelAdded = false;


        /// <summary>
        /// Replaced by InitializeAndTest, which copies its token into
        /// ProcessLabelQueueCancellationToken.
        /// </summary>
        private CancellationTokenSource TokenSource = new CancellationTokenSource();
        /// <summary>
        /// Cancelling this wakes ProcessQueue out of its Task.Delay; it is replaced after each
        /// cancel so the next wait starts with an uncancelled token.
        /// </summary>
        private CancellationTokenSource NewLabelAddedCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// CancellationToken.None, which never cancels, until InitializeAndTest assigns
        /// TokenSource.Token.
        /// </summary>
        private CancellationToken ProcessLabelQueueCancellationToken = CancellationToken.None;

        /// <summary>
        /// NotifyNewLabelAdded assigns this from a new source that nothing here cancels, so the
        /// semaphore wait it is passed to cannot be cancelled through it.
        /// </summary>
        private CancellationToken TaskCancellationToken = CancellationToken.None;

        protected ILogger _logger;


        public BrivevioBrotherLabelPrinter()
        {
            // NullLogger discards every entry, so the log calls in this class produce no output
            // until _logger is replaced.
            _logger = NullLogger.Instance;
            try
            {
                _logger.LogInformation("Creating new instance of BrivevioPhomemoLabelPrinter", Array.Empty<object>());
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error creating logger for BrivevioPhomemoLabelPrinter");
            }
        }

        /// <summary>
        /// Requires Label to be set; when it is empty the ArgumentException is caught and logged
        /// here, and the method still returns true, as it does on every path.
        /// </summary>
        public override Task<bool> InitializeAndTest(CancellationToken token)
        {
            try
            {
                _logger.LogInformation("Initializing BRIVEVIO Brother PT-750-W driver...", Array.Empty<object>());

                if (string.IsNullOrEmpty(Label)) throw new ArgumentException("Please provide LabelFileMacro before calling InitializeAndTest()");

                // Cancelling the previous source signals anything still observing the old
                // ProcessLabelQueueCancellationToken; the catch absorbs the exception from a
                // source that was already disposed.
                if (TokenSource != null)
                {
                    try
                    {
                        TokenSource.Cancel();
                        TokenSource.Dispose();
                    }
                    catch
                    {
                        // Do nothing. Should have been disposed already...
                    }
                }

                TokenSource = new();
                ProcessLabelQueueCancellationToken = TokenSource.Token;
            }
            catch (Exception ex)
            {
                _logger.LogFatal(ex, "Unable to perform InitializeAndTest");
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Awaiting Task.Delay(0) completes at once, so the whole check runs synchronously on the
        /// caller's thread. It returns true only when the template opens and the test print
        /// sequence throws; the bool results of StartPrint, PrintOut and EndPrint are not checked
        /// here.
        /// </summary>
        public override async Task<bool> TestConnection()
        {
            await Task.Delay(0);

            _logger.LogInformation("Checking printer connectivity...", Array.Empty<object>());

            // Assigns the shared Printer field, unlike ProcessLabelAsync, which prints through its
            // own local Document.
            Printer = new Document();
            if (!Printer.Open(Label))
            {
                _logger.LogInformation("Brother Printer not ready.", Array.Empty<object>());
            }
            else
            {
                try
                {
                    _logger.LogInformation("Printer connected: " + Printer.Printer.Name, Array.Empty<object>());
                    string[] Information = Printer.GetInformation();

                    _logger.LogInformation("BaseName: " + Printer.Printer.BaseName, Array.Empty<object>());

                    //The printer was connected successfully.
                    PrinterName = Printer.Printer.Name;
                    _logger.LogInformation("Printer "+ PrinterName +" connected.", Array.Empty<object>());

                    _logger.LogInformation(Information.ToString() + " " + ((Information is null || Information.Length == 0) ? "No printer information retrieved" : ""), Array.Empty<object>());

                    

                    // Prints one copy of the opened template as the connectivity test, so a
                    // successful check uses a physical label.
                    Printer.StartPrint("DummyDescription", PrintOptionConstants.bpoOverwrite);
                    Printer.PrintOut(1, PrintOptionConstants.bpoDefault);
                    Printer.EndPrint();

                    _logger.LogInformation("Printer tested OK.", Array.Empty<object>());
                    _printerReady = true;

                    return true;
                }
                catch(Exception ex)
                {
                    _logger.LogInformation("Printer error: "+ Printer.ErrorCode, Array.Empty<object>());
                }
            }

            return false;
        }

        /// <summary>
        /// Appending at the end keeps labels in request order. The returned true means only that
        /// the label was queued, not that it printed.
        /// </summary>
        public override async Task<bool> PrintLabel(PrintLabelData LabelData, CancellationToken token)
        {
            _logger.LogInformation("Schedule PrintLabel request to process queue...", Array.Empty<object>());

            LabelQueue.AddLast(LabelData);

            await NotifyNewLabelAdded(); 

            return true;
        }

        private async Task NotifyNewLabelAdded()
        {
            TaskCancellationToken = new CancellationTokenSource().Token;
            await NotifyNewLabelAddedSemaphore.WaitAsync(TaskCancellationToken);

            NewLabelAdded = true;

            // Cancelling makes ProcessQueue's pending Task.Delay throw, which its catch logs as a
            // signal. A fresh source is then created for the next wait.
            if (NewLabelAddedCancellationTokenSource != null)
            {
                try
                {
                    NewLabelAddedCancellationTokenSource.Cancel();
                    NewLabelAddedCancellationTokenSource.Dispose();
                }
                catch
                {

                }
            }
            NewLabelAddedCancellationTokenSource = new CancellationTokenSource();

            NotifyNewLabelAddedSemaphore.Release();
        }

        private async Task ProcessQueue(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // The loop waits only when no signal is pending and the queue is empty;
                    // otherwise it goes straight to printing.
                    if (!NewLabelAdded && LabelQueue.Count <= 0)
                    {
                        try
                        {
                            _logger.LogInformation("Waiting for new Labels to be added (Thread " + Environment.CurrentManagedThreadId + ")...", Array.Empty<object>());

                            // Throws on cancellation by NotifyNewLabelAdded. If the timeout
                            // elapses instead, the next lines cancel and replace the source under
                            // the semaphore, and the pass continues with whatever is queued,
                            // possibly an empty batch.
                            await Task.Delay(Settings.PrinterWaitOnLabelAddedTimeout, NewLabelAddedCancellationTokenSource.Token);
                            NewLabelAddedCancellationTokenSource.Cancel();
                            await NotifyNewLabelAddedSemaphore.WaitAsync();
                            if (NewLabelAddedCancellationTokenSource.IsCancellationRequested) NewLabelAddedCancellationTokenSource = new CancellationTokenSource();
                            NotifyNewLabelAddedSemaphore.Release();
                        }
                        catch
                        {
                            // Ignore interruption exceptions
                            _logger.LogInformation("NotifyNewLabelAdded signaled (Thread " + Environment.CurrentManagedThreadId + ")...", Array.Empty<object>());
                        }
                    }

                    // ToList takes a copy, so the batch does not change while it is being printed.
                    List<PrintLabelData> QueuedLabels = LabelQueue.ToList();
                    SortedList<int, PrintLabelData> NewLabels = new SortedList<int, PrintLabelData>();
                    foreach (var Label in QueuedLabels)
                    {
                        // Keys are snapshot positions, so keys are unique and the batch keeps the
                        // order labels were queued.
                        NewLabels.Add(NewLabels.Count, Label);
                    }

                    _logger.LogInformation("getting new copy of label queue: " + NewLabels.Count + " Labels queued...", Array.Empty<object>());
                    _logger.LogInformation("Processing Label count: " + NewLabels.Count + "...", Array.Empty<object>());

                    // Completes whether or not printing succeeded; a false result leaves
                    // LabelQueue intact for the next pass.
                    await ProcessLabelAsync(NewLabels);

                    _logger.LogInformation("Printer going to sleep, awaiting new labels...", Array.Empty<object>());

                    NewLabelAdded = false;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
            }

            _logger.LogInformation("Brother printer queue processing stopped...", Array.Empty<object>());
        }

        /// <summary>
        /// Runs the batch on a thread-pool thread through Task.Run. It returns false on the first
        /// failure and true when every label printed; an empty batch opens the template and returns
        /// true.
        /// </summary>
        private async Task<bool> ProcessLabelAsync(SortedList<int, PrintLabelData> labelSortedList)
        {
            return await Task.Run(async () =>
            {
                // The retest prints a test label through TestConnection before the batch is
                // attempted.
                if(!_printerReady) await TestConnection();
                // This local Document hides the Printer field, so the batch is printed on a
                // separate instance opened from the same template.
                Document Printer = new Document();
                if(Printer.Open(Label))
                {
                    try
                    {
                        // Iterates in key order, that is by queue position.
                        foreach (var Label in ((IList<PrintLabelData>)labelSortedList.Values))
                        {
                            _logger.LogInformation("Processing Elements in label... ", Array.Empty<object>());

                            // Each name in LabelElements is filled from the current label's data
                            // before printing, and DateTimeLabel is then filled for every label.
                            foreach (string element in LabelElements)
                            {
                                PopulateLabelElement(element, Printer, Label);
                            }
                            PopulateLabelElement("DateTimeLabel", Printer, Label);

                            _logger.LogInformation("Elements populated.", Array.Empty<object>());

                            _logger.LogInformation("Doc startprint... ", Array.Empty<object>());
                            // Each label is a separate StartPrint, PrintOut and EndPrint job of
                            // one copy. If any of these calls returns false, _printerReady is
                            // cleared and the method returns at once, without reaching
                            // LabelQueue.Clear.
                            if (Printer.StartPrint("", PrintOptionConstants.bpoDefault) == false)
                            {
                                _logger.LogInformation("Printer failed at calling StartPrint() B-Pac SDK call. Unable to print. Error: " + BrotherError.ToString(Printer.ErrorCode), Array.Empty<object>());
                                _logger.LogInformation("Error: " + Printer.Printer.ErrorString, Array.Empty<object>());
                                _printerReady = false;
                                return false;
                            }
                            _logger.LogInformation("Doc startprint: Completed. ", Array.Empty<object>());

                            _logger.LogInformation("Doc PrintOut... ", Array.Empty<object>());
                            if (Printer.PrintOut(1, PrintOptionConstants.bpoDefault) == false)
                            {
                                _logger.LogInformation("Printer failed at calling PrintOut() B-Pac SDK call. Unable to print. Error: " + BrotherError.ToString(Printer.ErrorCode), Array.Empty<object>());
                                _logger.LogInformation("Error: " + Printer.Printer.ErrorString, Array.Empty<object>());
                                _printerReady = false;
                                return false;
                            }
                            _logger.LogInformation("Doc printout: Completed. ", Array.Empty<object>());

                            _logger.LogInformation("Doc EndPrint... ", Array.Empty<object>());
                            if (Printer.EndPrint() == false)
                            {
                                _logger.LogInformation("Printer failed at calling EndPrint() B-Pac SDK call. Unable to print. Error: " + BrotherError.ToString(Printer.ErrorCode), Array.Empty<object>());
                                _logger.LogInformation("Error: " + Printer.Printer.ErrorString, Array.Empty<object>());
                                _printerReady = false;
                                return false;
                            }
                            _logger.LogInformation("Doc endprint: Completed. ", Array.Empty<object>());
                        }

                        // Reached only after every label in the batch printed.
                        LabelQueue.Clear();
                        return true;
                    }
                    catch(Exception ex)
                    {
                        // An exception from populating or printing is reported by error code only,
                        // and marks the printer not ready so the next batch retests it.
                        _logger.LogInformation("Printer failed at printing B-Pac SDK call. Unable to print. Error: "+Printer.ErrorCode, Array.Empty<object>());
                        _printerReady = false;
                        return false;
                    }
                }
                else
                {
                    // Open fails when the Label template cannot be loaded. The queue is then left
                    // unchanged and the printer is marked not ready.
                    _logger.LogInformation("Printer failed at opening/downloading B-Pac SDK call. Unable to print. Error: " + BrotherError.ToString(Printer.ErrorCode), Array.Empty<object>());
                    _logger.LogInformation("Error: " + Printer.Printer.ErrorString, Array.Empty<object>());
                    _printerReady = false;
                    return false;
                }
            });
        }
    }
}
