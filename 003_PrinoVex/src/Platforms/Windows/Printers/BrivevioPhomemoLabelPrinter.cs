/*
 * Windows label printer driver that queues label data and draws each label with System.Drawing.
 * PrintDocument appends to a list under PrintQueueLock, and ConnectPrinter starts Run on the
 * thread pool. While the token is not cancelled and the ready flag is set, Run repeatedly drains
 * the queue in arrival order into PrintQueuedLabels, waiting RetryDelay when nothing is queued.
 * OnPrintPage renders the label held in _labelData, with a layout chosen by the width parsed from
 * the settings' LabelType. DisconnectPrinter cancels the loop, and Dispose clears the ready flag
 * so the loop only idles.
 */
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;
using System.Drawing;
using System.Drawing.Printing;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        /// <summary>
        /// OnPrintPage reads LabelType from these settings as a "WidthxHeight" string.
        /// </summary>
        private readonly PrinterDetails _settings;
        /// <summary>
        /// Set by ConnectPrinter and cleared by Dispose; Run drains the queue only while this is
        /// true.
        /// </summary>
        private bool _printerReady;

        private readonly ILogger<BrivevioPhomemoLabelPrinter> _logger = App.Engine.LogFactory.CreateLogger<BrivevioPhomemoLabelPrinter>();

        /// <summary>
        /// OnPrintPage draws from this field, not from its arguments, so it must hold the current
        /// label whenever a page is rendered.
        /// </summary>
        private PrintLabelData _labelData;
        private bool _isPrinting;
        /// <summary>
        /// Filled by DetectPrinters with the names of the installed printers.
        /// </summary>
        private List<string> LabelElements;

        public event OnDriverErrorHandler OnDriverError;

        /// <summary>
        /// How long the print loop waits while the printer is not ready or nothing is queued.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);
        private bool NewLabelAdded;

        public BrivevioPhomemoLabelPrinter(PrinterDetails settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Finds the printers and starts the print loop.
        /// </summary>
        public override async Task GetStarted()
        {
            // Initialize runs first, then ConnectPrinter sets the ready flag and starts the
            // background loop.
            await Initialize();
            await ConnectPrinter();
        }

        /// <summary>
        /// The label templates come with the installation; this only makes sure their folder exists.
        /// </summary>
        private Task DownloadLabels()
        {
            Directory.CreateDirectory(Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "PrinterTemplates", "Phomemo"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes every queued label off the queue and prints it; with nothing queued it waits
        /// RetryDelay.
        /// </summary>
        private async Task ProcessPrintQueue()
        {
            // Keys are labels.Count at insertion, so three queued labels get keys 0, 1 and 2 in
            // their queue order.
            SortedList<int, PrintLabelData> labels = [];
            // Copying and clearing under the lock PrintDocument also takes means a label added
            // concurrently lands in this batch or the next one, never between the copy and the
            // Clear.
            lock (PrintQueueLock)
            {
                foreach (PrintLabelData label in _PrintQueue) labels.Add(labels.Count, label);
                _PrintQueue.Clear();
            }
            // With an empty queue the delay keeps Run from spinning.
            if (labels.Count == 0)
            {
                await Task.Delay(RetryDelay);
                return;
            }
            await PrintQueuedLabels(labels);
        }

        private async Task LockPrintQueue()
        {
            // Polls the semaphore with a 1 ms wait and yields for 100 ms between attempts, so the
            // caller awaits instead of blocking a thread; ReleasePrintQueue is the matching
            // release.
            while (!_SempaphoreSlim_PrintQueue.Wait(1))
            {
                await Task.Delay(100);
            }
        }

        private bool IsPrinting
        {
            get => _isPrinting;
            set => _isPrinting = value;
        }

        /// <summary>
        /// Only enqueues and returns at once; the label is printed later by the background loop.
        /// </summary>
        public override Task PrintDocument(PrintLabelData labels)
        {
            lock (PrintQueueLock)
            {
                _PrintQueue.Add(labels);
            }
            
            return Task.CompletedTask;
        }

        public override void DisconnectPrinter()
        {
            // Run notices the cancellation at its next loop check, and a batch already being
            // printed is not interrupted by the token.
            _cancellationTokenSource.Cancel();
            _PrintQueue.Clear();

            _logger.LogInformation("Terminated Phomemo labeling services");
        }

        public async Task<List<string>> DetectPrinters()
        {
            List<string> devices = new List<string>();

            // Copies the installed printer names index by index into a new list, which is also
            // kept in LabelElements.
            var printers = System.Drawing.Printing.PrinterSettings.InstalledPrinters;

            for(int i = 0; i < printers.Count; i++)
            {
                devices.Add(printers[i]);
            }

            LabelElements = devices;

            return LabelElements;
        }

        private object PrintQueueLock = new object();
        private List<PrintLabelData> _PrintQueue = new List<PrintLabelData>();
        private Task _ProcessPrintJobs;
        System.Threading.CancellationTokenSource _cancellationTokenSource;

        public override async Task<bool> ConnectPrinter()
        {
            // The flag is set before the loop starts, so its first pass already drains the queue.
            _printerReady = true;

            // Each connect creates a new token source, and DisconnectPrinter cancels the most
            // recent one.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
           

            //Start printer queue task:
            _ProcessPrintJobs = Task.Run(() => Run(_cancellationTokenSource.Token));

            _logger.LogInformation("Phomeo labeling services had started successfully");
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// An initial count of 1 lets one holder at a time pass LockPrintQueue.
        /// </summary>
        private readonly SemaphoreSlim _SempaphoreSlim_PrintQueue = new SemaphoreSlim(1);

        private void ReleasePrintQueue()
        {
            _SempaphoreSlim_PrintQueue.Release();
        }

        private void OnPrintPage(object sender, PrintPageEventArgs ev)
        {
            // Without a Graphics surface nothing can be drawn, so the page is left empty.
            if (ev == null || ev.Graphics == null) { return; }

            PrintLabelData labels = _labelData;

            // For a LabelType such as "40x30", the split gives "40" and "30", so the width is 40.
            // With fewer than two parts the size stays 0x0 and the default layout is used, and a
            // non-numeric part makes int.Parse throw.
            string[] printer = _settings.LabelType.Split('x');
            System.Drawing.Size papersize = new Size();
            if (printer.Length >= 2)
            {
                papersize.Width = int.Parse(printer[0]);
                papersize.Height = int.Parse(printer[1]);
            }

            // Only the width selects the layout: 40, 80, or anything else.
            switch (papersize.Width)
            {
                case 40:
                {
                    // Encodes Uniqueidentifier as a QR code at error-correction level Q, with 3
                    // pixels per module.
                    var barcode = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(labels.Uniqueidentifier, QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(3);

                    int TextLoc = 11;
                    Font titleFont = new Font("Arial", TextLoc + 2, FontStyle.Bold, GraphicsUnit.Pixel);
                    Font bodyFont = new Font("Arial", TextLoc, FontStyle.Regular, GraphicsUnit.Pixel);

                    int yPosition = 0;

                    ev.Graphics.DrawString(labels.ItemName, titleFont, Brushes.Black, new Point(0, yPosition));
                    // Each row moves down a fixed 12 pixels, although the title font is 13 pixels.
                    yPosition += 12;

                    ev.Graphics.DrawString(labels.ItemNumber, bodyFont, Brushes.Black, new Point(0, yPosition));
                    yPosition += 12;

                    ev.Graphics.DrawString(labels.Location, bodyFont, Brushes.Black, new Point(0, yPosition));
                    yPosition += 12;

                    ev.Graphics.DrawImage(barcode, 0, yPosition);
                    break;
                }
                case 80:
                {
                    var barcode = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(labels.Uniqueidentifier, QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(3);

                    // Reads the header image from the app package, blocking on the async call
                    // through Result.
                    var headerAsset = Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("phomeo_ar_15.png").Result;
                    var headerStream = new MemoryStream();
                    // The asset is copied into a MemoryStream and rewound to position 0 so the
                    // Bitmap reads the image from its start.
                    headerAsset.CopyTo(headerStream);
                    headerStream.Position = 0;
                    var headerBitmap = new System.Drawing.Bitmap(headerStream);

                    // 30 * 6.08 = 182.4, which Convert.ToInt32 rounds to 182, the same x at which
                    // the QR code is drawn.
                    int width = Convert.ToInt32(30 * 6.08);

                    // The header fills the top-left area, 182 by 130 pixels, and the item name and
                    // number are drawn below it at y 130 and 154.
                    ev.Graphics.DrawImage(headerBitmap, 0, 0, width, 130);

                    ev.Graphics.DrawImage(barcode, 182, 85);

                    Font titleFont = new Font("Arial", 22, FontStyle.Bold, GraphicsUnit.Pixel);
                    Font bodyFont = new Font("Arial", 18, FontStyle.Bold, GraphicsUnit.Pixel);
                    Font footerFont = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);


                    ev.Graphics.DrawString(labels.ItemName, titleFont, Brushes.Black, new Point(0, 130));

                    ev.Graphics.DrawString(labels.ItemNumber, titleFont, Brushes.Black, new Point(0, 154));

                    ev.Graphics.DrawString(labels.Location, bodyFont, Brushes.Black, new Point(80, 10));

                    ev.Graphics.DrawString("Geblokkeerd voor : (kies)", footerFont, Brushes.Black, new Point(125, 30));

                    ev.Graphics.DrawString("Geblokkeerd voor : (kies)", footerFont, Brushes.Black, new Point(125, 50));
                    break;
                }
                default:
                {
                    // The default layout uses 4 pixels per QR module, which gives a larger code
                    // than the other layouts.
                    var barcode = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(labels.Uniqueidentifier, QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(4);

                    int TextLoc = 11;
                    Font titleFont = new Font("Arial", TextLoc + 2, FontStyle.Bold, GraphicsUnit.Pixel);
                    Font bodyFont = new Font("Arial", TextLoc, FontStyle.Regular, GraphicsUnit.Pixel);

                    int yPosition = 0;
                    

                    ev.Graphics.DrawString(labels.ItemName, titleFont, Brushes.Black, new Point(0,yPosition));
                    // Rows step by the title font size of 13. The name is at y 0, the number at
                    // 13, the location at 26 and the date at 39 (x 80), while the QR code starts
                    // at 26 + 13/2 = 32 using integer division.
                    yPosition += Convert.ToInt32(titleFont.Size);

                    ev.Graphics.DrawString(labels.ItemNumber, titleFont, Brushes.Black, new Point(0, yPosition));
                    yPosition += Convert.ToInt32(titleFont.Size);

                    ev.Graphics.DrawImage(barcode, 0, yPosition + (Convert.ToInt32(titleFont.Size) / 2));

                    ev.Graphics.DrawString(labels.Location, titleFont, Brushes.Black, new Point(0, yPosition));
                    yPosition += Convert.ToInt32(titleFont.Size);

                    // The date is printed as day-month-year, taken from the local clock.
                    ev.Graphics.DrawString(DateTime.Now.ToString("dd-MM-yyyy"), titleFont, Brushes.Black, new Point(80, yPosition));
                    yPosition += Convert.ToInt32(titleFont.Size);
                    break;
                }
            }
        }

        private void LogPrinterResult(int status, object value)
        {
            _logger.LogInformation("Printer status returned: " + status.ToString());
            // A null value logs an empty text because of the null-conditional call.
            _logger.LogInformation("Printer value returned: " + value?.ToString());
        }

        private List<PrintLabelData> GetPrintQueue()
        {
            // Returns the same list instance that PrintDocument appends to, not a copy.
            return _PrintQueue;
        }

        private bool IsPrinterReady() => _printerReady;

        private async Task Run(System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (_printerReady)
                {
                    try
                    {
                        // An exception is logged and the loop continues. The failed batch has
                        // already been removed from the queue, so those labels are not retried.
                        await ProcessPrintQueue();
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError($"{ex.Message}\n{ex.StackTrace}\n[BrivevioPhomemoLabelPrinter]");
                    }
                    
                }
                else
                {
                    // While not ready, the loop waits RetryDelay between checks until it is
                    // cancelled.
                    await Task.Delay(RetryDelay);
                }
            }
        }

        public override void Dispose()
        {
            if (_printerReady)
            {
                try
                {
                    
                    // Dispose only clears the ready flag, so Run keeps idling until the token is
                    // cancelled.
                    _printerReady = false;
                }
                catch(Exception ex) 
                {
                    _logger.LogInformation("Dispose: " + ex.Message);
                }
            }

        }
    }
}
