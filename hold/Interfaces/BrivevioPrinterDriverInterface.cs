using PrinoVex.Printers.Models;

namespace PrinoVex.Printers.Interfaces;

/// <summary>
/// What LabelPrintQueue asks of a label printer driver: start it, list its printers and label
/// types, print labels and release it.
/// </summary>
public abstract class BrivevioPrinterDriverInterface : IDisposable
{
    public delegate void OnDriverErrorHandler();

    public abstract Task GetStarted();

    public abstract Task<List<PrinterDetails>> GetAvailabilePrinters();

    public abstract Task<List<string>> GetAvailableLabels();

    /// <summary>
    /// Prints the labels in the order of their keys; false when the printer is not ready.
    /// </summary>
    public abstract Task<bool> PrintCellLabelAsync(SortedList<int, PrintLabelData> labels);

    public virtual Task PrintDocument(PrintLabelData labels) => PrintCellLabelAsync(new SortedList<int, PrintLabelData> { { 0, labels } });

    public virtual Task<bool> ConnectPrinter() => Task.FromResult(true);

    public virtual void DisconnectPrinter() { }

    public abstract void Dispose();
}
