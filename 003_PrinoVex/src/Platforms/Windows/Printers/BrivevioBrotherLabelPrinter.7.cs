/*
 * Prints the caller's label plus every label waiting in the shared PrintQueue as one Brother job.
 * After a one-second cancellable delay it locks the queue, copies the given label with
 * PrintLabelData.CreateCopyExcludingBitmap, and moves all queued labels into a local ordered list,
 * emptying PrintQueue. Each label then goes to PrintingTaskDriverInterface in turn. Labels that
 * fail or are skipped after cancellation are appended back to PrintQueue, and the finally block
 * calls UnlockPrintQueue.
 */
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Platforms.Windows.Printers;

/// <summary>
/// Driver for Brother label printers on Windows.
/// </summary>
internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
{
    public async Task PrintLabelAsync(
        StoreSettings storeSettings,
        PrintLabelData labelData,
        IEnumerable<IImageCompositor>? compositors = null,
        bool autoCutPerLabel = false,
        CancellationToken token = default)
    {
        // Keyed by print position, so Values yields labels in ascending key order.
        SortedList<int, PrintLabelData> printLabelDataQueue = new SortedList<int, PrintLabelData>();
        try {
            await Task.Delay(1000, token).ConfigureAwait(false);

            await LockPrintQueue(token).ConfigureAwait(false);

            PrintLabelData firstLabelData = PrintLabelData.CreateCopyExcludingBitmap(labelData);
            _logger.LogInformation("Starting Brother print job... ");
            printLabelDataQueue.Add(1, firstLabelData);
            while (PrintQueue.Count > 0) {
                PrintLabelData wrappedPrintLabelData = PrintQueue[0];
                PrintQueue.RemoveAt(0);
                // Each drained label takes the current maximum key plus one. With two labels
                // waiting, the keys become 1, 2 and 3, so the caller's label prints first and the
                // queue keeps its original order.
                printLabelDataQueue.Add(printLabelDataQueue.Keys.Max() + 1, wrappedPrintLabelData);
            } // while (PrintQueue.Count > 0)

            // Labels that could not be printed go back into the queue afterwards.
            List<PrintLabelData> requeuedLabelData = new List<PrintLabelData>();

            foreach (PrintLabelData printLabelData in printLabelDataQueue.Values)
            {
                // Once cancellation is requested, every remaining label is kept for requeueing
                // instead of being printed.
                if (token.IsCancellationRequested) {
                    requeuedLabelData.Add(printLabelData);
                    continue;
                }

                try {
                    await PrintingTaskDriverInterface(storeSettings, printLabelData, compositors, autoCutPerLabel)
                        .ConfigureAwait(false);
                }
                catch (System.Threading.ThreadAbortException tae) {
                    _logger.LogWarning($"PrintTask: Print was aborted. {tae.Message}. Ignore and continue.");
                    // Leaving the loop here means later labels are neither printed nor added to
                    // the requeue list.
                    break;
                }
                catch (Exception ex) {
                    string message = "PrintTask: Print failed. " + ex.Message;
                    // The error dialog is shown through LockedGuiAction, and its button callback
                    // opens the settings menu.
                    await LockedGuiAction(() => {
                        BrivevioDependencyService.Resolve<BrivevioOrderFlowService>()
                            .ShowGuiMessage(MessageTitle.ERROR_CANON_ABORTED, message,
                                "Toon Printeip", () => {
                                    BrivevioDependencyService.GetRequiredService<BrivevioMenuService>().SettingsMenu();
                                });
                    }, token).ConfigureAwait(false);

                    ToConsole(message);
                    _logger.LogError(ex, ex.Message);
                    // The failed label is kept for requeueing, and the loop moves on to the next
                    // label.
                    requeuedLabelData.Add(printLabelData);
                }
            }

            if (requeuedLabelData.Count > 0) {
                foreach (PrintLabelData requeued in requeuedLabelData)
                    PrintQueue.Add(requeued);
            }
        }
        catch (TaskCanceledException) {
            _logger.LogInformation("PrinterQueue Brother job processing stopped.");
        }
        catch (Exception ex) {
            _logger.LogInformation(ex.Message);
        }
        finally {
            // This runs on every exit path, including cancellation during the initial delay.
            await UnlockPrintQueue();
        }
    } // PrintLabelAsync(
}
