using PrinoVex.Models;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Syncfusion.Pdf.Graphics;
using System.Diagnostics;
using System.Drawing.Printing;

namespace PrinoVex.Platforms.Windows.Printers;

internal partial class BrivevioBrotherLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
{
    /// <summary>
    /// Runs once per activation: after a one-second wait, copies the queue keyed by LabelSet, then
    /// prints the queued labels every second, removing each once printed, until the one-minute
    /// deadline passes, then replaces the queue with an empty one.
    /// </summary>
    protected override async Task ListenTask(CancellationToken token)
    {
        DateTime stopTask = DateTime.Now.AddMinutes(1);
        NewLabelAdded = false;
        SortedList<int, PrintLabelData> prTmpPrinitLabelData = new SortedList<int, PrintLabelData>();

        if (PrintQueue.Count > 0)
        {
            try
            {
                await Task.Delay(1000, token);
                foreach (PrintLabelData pad in PrintQueue.Values)
                {
                    // Add throws on a duplicate LabelSet; that exception reaches the general
                    // handler and the original queue stays in place.
                    prTmpPrinitLabelData.Add(pad.LabelSet, pad);
                }
                PrintQueue = prTmpPrinitLabelData;
            }
            catch (Exception ex) when (ex is OperationCanceledException or ThreadAbortException)
            {
                Debug.WriteLine("BrivevioBrotherLabelPrinter.ListenTask CANCELED. ");
                // Ignore
            }
            catch (Exception e)
            {
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    await Helper.Helper.ExceptionHandler(e, "BrivevioBrotherLabelPrinter.ListenTask CRASH. ");
                });
            }
        }

        // Only the deadline branch below ends this loop; cancelling the one-second delay instead
        // throws out of the method uncaught here.
        while (PrintQueue != null)
        {
            List<PrintLabelData> labelsToPrint = new List<PrintLabelData>();
            List<int> printedKeys = new List<int>(PrintQueue.Keys);
            foreach (PrintLabelData pad in PrintQueue.Values)
            {
                labelsToPrint.Add(pad);
            }
            foreach (PrintLabelData pad in labelsToPrint)
            {
                await BrivevioPrintLabel(pad);
            }
            foreach (int key in printedKeys)
            {
                PrintQueue.Remove(key);
            }
            if (DateTime.Now < stopTask)
            {
                await Task.Delay(1000, token);
            }
            else
            {
                PrintQueue = new SortedList<int, PrintLabelData>();
                break;
            }
        }
    }
}
