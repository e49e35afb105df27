/*
 * Runs a background loop that prints queued labels one at a time until the cancellation token
 * fires. Each cycle polls every 100 ms until `PrintQueue` has entries, then drains the queue in
 * FIFO order. It then pauses for one minute before polling again. The queue lock is shared with
 * whatever code fills `PrintQueue`.
 */
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Platforms.Windows.Printers;

internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
{
    #region -------------------- Async printing machine

    /// <summary>
    /// Processes the print queue until cancellation is requested.
    /// </summary>
    /// <param name="token">Cancellation of the queue processing</param>
    /// <returns></returns>
    private async Task PrintAsync(CancellationToken token)
    {
        try
        {
            _logger.LogInformation("Initializing Brother printer queue processing.", []);

            List<PrintLabelData> tmpPrintQueue = [];

            while (true)
            {
                var startTimestamp = DateTime.Now;
                var endTimestamp = startTimestamp.AddMinutes(1);
                SortedList<int, PrintLabelData> copies = null;

                // Cancellation is checked only between cycles, so a drain already in progress
                // keeps printing until the queue is empty.
                if (token.IsCancellationRequested) break;

                // WaitForLabelPrintToFinish state
                while (true)
                {
                    if (token.IsCancellationRequested) break;
                    // A non-empty queue ends the wait at once; otherwise the loop re-checks every
                    // 100 ms.
                    if (PrintQueue.Count > 0) break;

                    await Task.Delay(100);
                }

                // PrintLabel state
                while (PrintQueue.Count > 0)
                {
                    var label = new PrintLabelData();

                    // The lock is held only while removing the entry, so other code can keep
                    // adding labels while one prints.
                    await LockPrintQueue();

                    try
                    {
                        // Pop/Dequeue label off the top of the stack to print it
                        label = PrintQueue.First();
                        // `First` plus `RemoveAt(0)` takes the oldest entry, giving first-in,
                        // first-out order.
                        PrintQueue.RemoveAt(0);
                    }
                    finally
                    {
                        ReleasePrintQueue();
                    }

                    // Awaiting each print keeps labels strictly sequential, in queue order.
                    await PrintDocument(label);
                }

                if (copies is not null)
                {
                    _logger.LogInformation("Adding label back to the queue...", []);

                    foreach (var item in copies.Values)
                    {
                        _logger.LogInformation("Done ... ", []);
                    }
                }

                // TimeoutPrintLabel state
                startTimestamp = DateTime.Now;
                // A queue drained at time t is not polled again until t + 60 s, unless
                // cancellation ends the wait early.
                endTimestamp = startTimestamp.AddMinutes(1);

                while (true)
                {
                    if (token.IsCancellationRequested) break;
                    if (DateTime.Now >= endTimestamp) break;

                    await Task.Delay(100);
                }

                tmpPrintQueue.Clear();
            }
        }
        catch (ThreadAbortException exc)
        {
            _logger.LogError(exc, "Brother printer processing job is terminated.", []);
            // Only a `ThreadAbortException` raises `OnDriverError`; other exceptions leave the
            // task after the `finally` log.
            OnDriverError?.Invoke();
        }
        finally
        {
            _logger.LogInformation("Brother printer queue processing stopped...", []);
        }
    }

    #endregion
}
