/*
 * Runs a background loop for the label printer that, once a second until the token is cancelled,
 * checks the shared _PrintQueue and, if items are waiting, awaits LockPrintQueue before logging
 * once per queued element.
 */
using System.Printing;
using System.Threading.Tasks;
using BrotherLabelPrinting_BPAC;
using BrotherLabelPrinting_BPAC_COM;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Helpers;
using PrinoVex.Labels.Interfaces;
using PrinoVex.Localizations.DataAccessLayers;
using PrinoVex.Localizations.Models;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using PrinoVex.QueueHelpers.Enums;
using PrinoVex.QueueHelpers.Events;
using PrinoVex.ThreadsHelpers;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Platforms.Windows.Printers;

internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
{
    #region private Helpers
    
    private async Task PrinterTaskHandlerWPF(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Passing the token makes the delay throw on cancellation instead of waiting out
                // the full second.
                await Task.Delay(1000, token);
                if (_PrintQueue.Count > 0)
                {
                    var queue = LockPrintQueue();
                    await queue;
                    var data = new PrintLabelData();
                   
                    foreach (var element in _PrintQueue)
                    {
                        _logger.LogInformation("Done ... ");
                    }                            
    
                    // The task has already completed at the await above, so this returns at once
                    // without blocking.
                    queue.GetAwaiter().GetResult();
                }
            }
        }
        catch (ThreadAbortException e)
        {
            _logger.LogInformation(e.Message);
            Thread.ResetAbort();
        }
        catch (Exception e)
        {
            // Cancellation arrives here as the exception thrown by Task.Delay, so stopping the
            // loop logs its message.
            _logger.LogInformation(e.Message);
        }
    }
    
    #endregion
}
