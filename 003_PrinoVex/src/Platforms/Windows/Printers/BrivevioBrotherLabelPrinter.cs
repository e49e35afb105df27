/*
 * Drives Brother label printers on Windows through the b-PAC COM library, and declares the
 * abstract driver base it derives from. GetStarted has to run before printing, because it sets the
 * readiness flag that PrintCellLabelAsync checks. It first fills in a missing label type from the
 * template folder. It then marks the printer ready only when that type's .lbx template exists and
 * the configured printer name is among the printers b-PAC reports. Printing sends each label, in
 * key order, with the template path to a shared engine instance. Stop cancels the token source and
 * empties the queue list.
 */
using System.Runtime.InteropServices;
using bpac;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using BRIVEVIOParent = PrinoVex.Printers.Interfaces.BrivevioPrinterDriverInterface;
using Microsoft.Extensions.Logging;


namespace PrinoVex.Platforms.Windows.Printers
{

    internal partial class BrivevioBrotherLabelPrinter : BRIVEVIOParent, IDisposable
    {

        private readonly ILogger<BrivevioBrotherLabelPrinter> _logger;
        public event BrivevioPrinterDriverInterface.OnDriverErrorHandler? DriverError;
        private List<string> LabelElements;

        private Task _ProcessPrintJobs;
        private object PrintQueueLock;
        private List<PrintLabelData> PrintQueue;

        private readonly PrinterDetails _Settings;

        private bool _printerReady = false;
        private bool _isBusy;
        private PrintLabelData _labelData;
        private CancellationTokenSource _cancellationTokenSource;
        private object _BpacDocument = null;
        private readonly SemaphoreSlim _SempaphoreSlim_PrintQueue;

        /// <summary>
        /// Releases the held b-PAC document, if any, and nulls the field, so a second call does
        /// nothing.
        /// </summary>
        public override void Dispose()
        {
            if (_BpacDocument is not null)
            {
                Marshal.ReleaseComObject((Document)_BpacDocument);
                _BpacDocument = null;
            }
        }

        /// <summary>
        /// The settings constructor chains here, so the lock, queue, semaphore and cancellation
        /// source exist before _Settings is stored.
        /// </summary>
        public BrivevioBrotherLabelPrinter(ILogger<BrivevioBrotherLabelPrinter> Logger) : base()
        {
            _logger = Logger;
            _cancellationTokenSource = new CancellationTokenSource();
            PrintQueueLock = new Object();
            PrintQueue = [];
            LabelElements = [];
            // An initial and maximum count of one lets a single holder in at a time;
            // ReleasePrintQueue gives the slot back.
            _SempaphoreSlim_PrintQueue = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Takes its logger from the application engine's log factory instead of from a caller.
        /// </summary>
        public BrivevioBrotherLabelPrinter(PrinterDetails settings) : this(App.Engine.LogFactory.CreateLogger<BrivevioBrotherLabelPrinter>())
        {
            _Settings = settings;
        }

        private static string TemplateFolder => Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "PrinterTemplates", "Brother");

        /// <summary>
        /// The printer is ready when its label template is there and b-PAC reports it installed;
        /// without a label type the first template is taken.
        /// </summary>
        public override async Task GetStarted()
        {
            // The first name GetAvailableLabels returns is used; with no templates the type
            // becomes empty and the path checked below is just ".lbx" in the folder.
            if (string.IsNullOrEmpty(_Settings.LabelType))
                _Settings.LabelType = (await GetAvailableLabels()).FirstOrDefault() ?? string.Empty;
            // The printer name must equal an installed name exactly, because string == is ordinal
            // and case-sensitive.
            _printerReady = File.Exists(Path.Combine(TemplateFolder, _Settings.LabelType + ".lbx"))
                && (await GetAvailabilePrinters()).Any(p => p.Name == _Settings.Name);
        }

        public override Task<List<PrinterDetails>> GetAvailabilePrinters()
        {
            // Falls back to an empty array when the call does not return an object array; an entry
            // that is not a string becomes an empty name.
            object[] installed = new Document().Printer.GetInstalledPrinters() as object[] ?? [];
            return Task.FromResult(installed.Select(p => new PrinterDetails { Name = p as string ?? string.Empty, PrinterType = PrinterDetails.ePrinterType.Brother }).ToList());
        }

        /// <summary>
        /// The names of the .lbx templates in the Brother template folder.
        /// </summary>
        public override Task<List<string>> GetAvailableLabels()
        {
            // Creating the folder first keeps GetFiles from throwing when it is missing; if it
            // already exists, this does nothing.
            Directory.CreateDirectory(TemplateFolder);
            return Task.FromResult(new DirectoryInfo(TemplateFolder).GetFiles("*.lbx").Select(f => Path.GetFileNameWithoutExtension(f.Name)).ToList());
        }

        /// <summary>
        /// Prints each label on the template of the label type, with the label's code in its
        /// "code" object; false when the printer is not ready.
        /// </summary>
        public override async Task<bool> PrintCellLabelAsync(SortedList<int, PrintLabelData> labels)
        {
            // Stays false until GetStarted has found both the template and the printer.
            if (!_printerReady) return false;
            // Values come in ascending key order and each call is awaited, so with keys 3, 1, 2
            // the labels go out as 1, 2, 3, one after another.
            foreach (PrintLabelData label in labels.Values)
                await BrivevioPhomemoLabelPrinterEngine.Instance.PrinterLabel(Path.Combine(TemplateFolder, _Settings.LabelType + ".lbx"), label.Uniqueidentifier);
            return true;
        }

        public bool PrinterReady => _printerReady;

        public bool IsBusy
        {
            get => _isBusy;
            set => _isBusy = value;
        }

        private List<PrintLabelData> GetPrintQueue()
        {
            return PrintQueue;
        }

        private void ReleasePrintQueue()
        {
            _SempaphoreSlim_PrintQueue.Release();
        }

        private void HandlePrinted(int nStatus, object objectValue)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(_logger, "Printer status returned: " + nStatus.ToString(), Array.Empty<object>());
            // With a null value the ?. yields null, and the message ends after the colon.
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(_logger, "Printer value returned: " + objectValue?.ToString(), Array.Empty<object>());
        }

        private void Stop()
        {
            // Cancelling comes before the queue is cleared.
            _cancellationTokenSource.Cancel();
            PrintQueue.Clear();
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(_logger, "Terminated Brother labeling services", Array.Empty<object>());
        }

        public void Shutdown()
        {
            Stop();
        }
    }
}

namespace PrinoVex.Printers.Interfaces
{
    /// <summary>
    /// What LabelPrintQueue asks of a label printer driver: start it, list its printers and label
    /// types, print labels and release it.
    /// </summary>
    public abstract class BrivevioPrinterDriverInterface : IDisposable
    {
        /// <summary>
        /// Handlers take no arguments, so a subscriber learns only that an error happened.
        /// </summary>
        public delegate void OnDriverErrorHandler();

        public abstract Task GetStarted();

        public abstract Task<List<PrinterDetails>> GetAvailabilePrinters();

        public abstract Task<List<string>> GetAvailableLabels();

        /// <summary>
        /// Prints the labels in the order of their keys; false when the printer is not ready.
        /// </summary>
        public abstract Task<bool> PrintCellLabelAsync(SortedList<int, PrintLabelData> labels);

        /// <summary>
        /// Wraps one label under key 0; the bool result is exposed only as a Task, so callers of
        /// this method cannot see it.
        /// </summary>
        public virtual Task PrintDocument(PrintLabelData labels) => PrintCellLabelAsync(new SortedList<int, PrintLabelData> { { 0, labels } });

        /// <summary>
        /// By default connecting reports success and disconnecting does nothing; drivers override
        /// these when they hold a connection.
        /// </summary>
        public virtual Task<bool> ConnectPrinter() => Task.FromResult(true);

        public virtual void DisconnectPrinter() { }

        public abstract void Dispose();
    }
}
