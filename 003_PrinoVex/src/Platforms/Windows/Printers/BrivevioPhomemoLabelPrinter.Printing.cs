/*
 * Puts labels on a shared print queue, and separately prints a sorted list of labels to the
 * configured Windows printer. Queueing takes the queue lock once per label and sets NewLabelAdded
 * after the whole batch is added. Printing builds a new PrintDocument for each label, with a
 * borderless page sized from the label type, and prints it synchronously. The current label is
 * handed over through the _labelData field.
 */
using Microsoft.Extensions.Logging;
using System.Drawing.Printing;
using PrinoVex.Printers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using System.Drawing;
using Size = System.Drawing.Size;


namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        /// <summary>
        /// Labels are queued in the list's key order. The method always returns true once every
        /// label is queued.
        /// </summary>
        public override async Task<bool> PrintCellLabelAsync(SortedList<int, PrintLabelData> labels)
        {
            foreach (PrintLabelData label in labels.Values)
            {
                try
                {
                    // The lock is released in the finally block even when Add throws, so a failed
                    // add does not leave the queue locked.
                    await LockPrintQueue();
                    _PrintQueue.Add(label);
                }
                finally
                {
                    ReleasePrintQueue();
                }
                _logger.LogInformation("UnLocking the Phomemo printer queue - PrintCellLabel");
            }
            NewLabelAdded = true;
            return true;
        }

        private async Task<bool> PrintQueuedLabels(SortedList<int, PrintLabelData> labels)
        {
            try
            {
                // Readiness is checked once, before any label is printed.
                if (!_printerReady)
                {
                    _logger.LogWarning("Printer not ready. Unable to print.");
                    return false;
                }
                foreach (PrintLabelData label in labels.Values)
                {
                    // While this iteration's Print call runs, the field holds the label being
                    // printed; the next iteration overwrites it.
                    _labelData = label;
                    PrintDocument printDocument = new PrintDocument();
                    printDocument.PrinterSettings.PrinterName = _settings.Name;
                    // Lists the driver's paper sizes in the log only; the result does not use
                    // them.
                    for (int i = 0; i < printDocument.PrinterSettings.PaperSizes.Count; i++)
                    {
                        PaperSize ps = printDocument.PrinterSettings.PaperSizes[i];
                        _logger.LogInformation("Available paper size: " + ps.PaperName);
                    }
                    // The label type must read "<width>x<height>" in whole millimetres; a missing part
                    // or non-number stops the whole batch, and labels already printed stay
                    // printed.
                    string[] split = _settings.LabelType.Split("x");
                    Size size = new();
                    try
                    {
                        size.Width = int.Parse(split[0]);
                        size.Height = int.Parse(split[1]);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Incorrect label type file name used.");
                        return false;
                    }
                    // Millimetres become hundredths of an inch: a height of 50 gives 50 / 0.254 =
                    // 196.85, which rounds to 197. Height is passed as the paper width and width
                    // as the paper height.
                    PaperSize paperSize = new PaperSize("50mm x 80mm", System.Convert.ToInt32(size.Height / 0.254), System.Convert.ToInt32(size.Width / 0.254));
                    printDocument.DefaultPageSettings.PaperSize = paperSize;
                    printDocument.DefaultPageSettings.Landscape = false;
                    printDocument.DefaultPageSettings.Margins.Left = 0;
                    printDocument.DefaultPageSettings.Margins.Top = 0;
                    printDocument.DefaultPageSettings.Margins.Right = 0;
                    printDocument.DefaultPageSettings.Margins.Bottom = 0;
                    // This later setting wins, so the page prints in landscape.
                    printDocument.DefaultPageSettings.Landscape = true;
                    // Send label file to printer
                    printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(OnPrintPage);
                    printDocument.Print();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from Print, ends the batch and returns false.
                _logger.LogError(ex, "Error printing label.");
                return false;
            }
        }
    }
}
