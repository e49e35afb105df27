/*
 * Prints a PDF on Windows by turning its pages into images and feeding them to the WinUI print
 * pipeline. Print maps the quality setting to a render scale and hands off to PrintDocument.
 * PrintDocument creates the page-to-image converter, wires the print-document and
 * PrintTaskRequested handlers through RegisterForPrint, then opens the system print dialog for the
 * window. The pipeline then calls CreatePrintPreviewPages, GetPrintPreviewPage for each previewed
 * page, and AddPrintPages for the job; each page is converted at the stored scale, copied into a
 * WinRT stream and shown through a BitmapImage. PrintTask_Completed, or the catch path if setup
 * throws, releases the converter and handlers, clears isPrintStarted and runs the completion
 * callback.
 */
using Syncfusion.Drawing;
using Syncfusion.Maui.PdfToImageConverter;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Graphics.Printing;
using Windows.Storage.Streams;
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Printing;
using WinRT.Interop;
using Image = Microsoft.UI.Xaml.Controls.Image;
using Window = Microsoft.UI.Xaml.Window;

namespace Syncfusion.Maui.PdfViewer
{

    /// <summary>
    /// Service for printing PDF documents.
    /// </summary>
    internal class PrintService
    {
        #region Variables

        /// <summary>
        /// Total pages reported to the preview and looped over in AddPrintPages; it comes from the
        /// caller's count, not from the document.
        /// </summary>
        private int pageCount;

        /// <summary>
        /// Title given to the print task in PrintTaskRequested.
        /// </summary>
        private string printDocumentName = "document";

        /// <summary>
        /// Render scale passed to every page conversion; set from GetScaleFactor through
        /// PrintDocument.
        /// </summary>
        private float m_scaleFactor = 1;

        /// <summary>
        /// Makes PrintDocument ignore a second call while a job is open; set in RegisterForPrint
        /// and cleared on completion or on setup failure.
        /// </summary>
        private bool isPrintStarted = false;

        PrintDocument? printDocument;

        IPrintDocumentSource? printDocumentSource;

        /// <summary>
        /// Native window handle used both to get the PrintManager and to show the print dialog.
        /// </summary>
        private nint activeWindow;

        private PrintManager? printManager;

        private PrintTask? printTask;

        /// <summary>
        /// Converter built over the input stream; this class disposes it on completion or setup
        /// failure.
        /// </summary>
        private PdfToImageConverter.PdfToImageConverter? m_pageContentProvider = null;

        /// <summary>
        /// Completion callback kept for PrintTask_Completed, which runs after PrintDocument has
        /// returned.
        /// </summary>
        private Action? m_onPrintTaskcompleted = null;

        #endregion

        #region Methods

        internal void Print(Stream documentStream, IElementHandler? handler, int pageCount, PrintQuality printQuality, Action? onPrintTaskCompleted)
        {
            try
            {
                // Only a handler whose PlatformView is a WinUI Window starts printing; otherwise
                // the call returns without invoking onPrintTaskCompleted.
                if (handler?.PlatformView is Microsoft.UI.Xaml.Window window)
                {
                    float scale = GetScaleFactor(printQuality);
                    this.PrintDocument(documentStream, window, pageCount, scale, onPrintTaskCompleted);
                }
            }
            catch
            {
                // A thrown exception is swallowed here and reported only through the completion
                // callback.
                onPrintTaskCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Quality maps to render scale as Low 0.5, Default 1, Medium 2, High 3, Ultra 5, and
        /// anything else 1; for example High passes 3 as the scale to every page conversion.
        /// </summary>
        private float GetScaleFactor(PrintQuality quality)
        {
            return quality switch
            {
                PrintQuality.Low => 0.5f,
                PrintQuality.Default => 1f,
                PrintQuality.Medium => 2f,
                PrintQuality.High => 3f,
                PrintQuality.Ultra => 5f,
                _ => 1f,
            };
        }

        internal async void PrintDocument(Stream inputDocumentStream, Window window, int totalPageCount, float scaleFactor, Action? onPrintTaskCompleted)
        {
            // While a print is in progress the call does nothing, and onPrintTaskCompleted is not
            // invoked.
            if (!isPrintStarted)
            {
                try
                {
                    m_scaleFactor = scaleFactor;
                    m_onPrintTaskcompleted = onPrintTaskCompleted;
                    m_pageContentProvider = new PdfToImageConverter.PdfToImageConverter(inputDocumentStream);
                    // The handle must be set before RegisterForPrint, which passes it to
                    // PrintManagerInterop.GetForWindow.
                    activeWindow = WindowNative.GetWindowHandle(window);
                    pageCount = totalPageCount;
                    RegisterForPrint();
                    // The rest of the job runs in the print event handlers and ends in
                    // PrintTask_Completed.
                    await PrintManagerInterop.ShowPrintUIForWindowAsync(activeWindow);
                }
                catch
                {
                    // Undoes what RegisterForPrint set up and drops the converter so a later call
                    // can start afresh, then reports completion.
                    if (printManager != null)
                    {
                        printManager.PrintTaskRequested -= PrintTaskRequested;
                        printManager = null;
                    }
                    m_pageContentProvider?.Dispose();
                    m_pageContentProvider = null;
                    printDocument = null;
                    printDocumentSource = null;
                    isPrintStarted = false;
                    onPrintTaskCompleted?.Invoke();
                }
            }
        }

        /// <summary>
        /// Converts stream to IRandomAccessStream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>IRandomAccessStream</returns>
        private async Task<IRandomAccessStream> ConvertToRandomAccessStream(Stream stream)
        {
            // Create a temporary variable to hold content as we need to copy the stream content.
            var contentStream = new MemoryStream();
            // Copies from the stream's current position into a MemoryStream, whose bytes are then
            // written into an in-memory WinRT stream that BitmapImage can read.
            stream.CopyTo(contentStream);
            InMemoryRandomAccessStream randomAccessStream = new InMemoryRandomAccessStream();
            using IOutputStream outputStream = randomAccessStream.GetOutputStreamAt(0);
            using DataWriter dataWriter = new(outputStream);
            Task writeTask = new(() => dataWriter.WriteBytes(contentStream.ToArray()));
            writeTask.Start();
            await writeTask;
            // StoreAsync commits the buffered bytes to the stream before it is flushed and
            // returned; callers seek to 0 before reading it.
            await dataWriter.StoreAsync();
            await outputStream.FlushAsync();
            await dataWriter.FlushAsync();
            outputStream.Dispose();
            dataWriter.DetachStream();
            dataWriter.Dispose();
            writeTask = null!;
            contentStream.Dispose();
            return randomAccessStream;
        }

        /// <summary>
        /// Marks the print as started, then wires the three print-document events before
        /// subscribing to PrintTaskRequested, so the document source exists when the task asks for
        /// it.
        /// </summary>
        private void RegisterForPrint()
        {
            isPrintStarted = true;
            printDocument = new PrintDocument();
            // Captured here because PrintTaskRequested hands this source to the print task.
            printDocumentSource = printDocument.DocumentSource;
            // Get the Print and Page-Setup events from the document
            printDocument.Paginate += CreatePrintPreviewPages;
            printDocument.GetPreviewPage += GetPrintPreviewPage;
            printDocument.AddPages += AddPrintPages;

            // Initialize the print manager, and register for needed events
            printManager = PrintManagerInterop.GetForWindow(activeWindow);
            // Register for PrintTaskRequsted event
            printManager.PrintTaskRequested += PrintTaskRequested;
        }

        private void CreatePrintPreviewPages(object sender, PaginateEventArgs e)
        {
            // Print quality on the task options is forced to High whatever the chosen
            // PrintQuality; that setting only changes the render scale.
            e.PrintTaskOptions.PrintQuality = Windows.Graphics.Printing.PrintQuality.High;
            PrintDocument printDoc = (PrintDocument)sender;
            // Reports pageCount as the final preview count, so preview requests stay within pages
            // 1 to pageCount.
            printDoc.SetPreviewPageCount(pageCount, PreviewPageCountType.Final);
        }

        private async void GetPrintPreviewPage(object sender, GetPreviewPageEventArgs e)
        {
            var document = (PrintDocument)sender;
            // Preview page numbers start at 1 while the converter takes a zero-based index, so
            // preview page 1 is converted from index 0.
            Stream? pdfPageStream = m_pageContentProvider?.Convert(e.PageNumber - 1, m_scaleFactor);
            // If the converter is gone or returns null, no preview page is set for this number.
            if (pdfPageStream != null)
            {
                var stream = await ConvertToRandomAccessStream(pdfPageStream);
                var pdfPage = new Image()
                {
                    Name = Guid.NewGuid().ToString()
                };
                var bitmap = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                stream.Seek(0);
                bitmap.SetSource(stream);
                pdfPage.Source = bitmap;
                stream.Dispose();
                document.SetPreviewPage(e.PageNumber, pdfPage);
            }
            pdfPageStream?.Dispose();
        }

        private async void AddPrintPages(object sender, AddPagesEventArgs e)
        {
            // Renders pages from index 0 to pageCount - 1 in order for the actual job; a page
            // whose conversion returns null is skipped, so the job can hold fewer pages than the
            // preview.
            for (var pageNo = 0; pageNo < pageCount; pageNo++)
            {
                Stream? pdfPageStream = m_pageContentProvider?.Convert(pageNo, m_scaleFactor);
                if (pdfPageStream != null)
                {
                    var randomStream = await ConvertToRandomAccessStream(pdfPageStream);
                    var pdfPage = new Image();
                    var bitmap = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                    randomStream.Seek(0);
                    bitmap.SetSource(randomStream);
                    pdfPage.Source = bitmap;
                    randomStream.Dispose();
                    printDocument?.AddPage(pdfPage);
                }
                pdfPageStream?.Dispose();
            }

            // Tells the pipeline all pages are in, after the loop has awaited every conversion.
            printDocument?.AddPagesComplete();

            if (printDocument != null)
            {
                // Unhooks the document events once the pages are added, so this document makes no
                // further calls into this instance.
                printDocument.Paginate -= CreatePrintPreviewPages;
                printDocument.GetPreviewPage -= GetPrintPreviewPage;
                printDocument.AddPages -= AddPrintPages;
            }

        }

        private void PrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs e)
        {
            // Create the PrintTask.
            // Defines the title and delegate for PrintTaskSourceRequested
            printTask = e.Request.CreatePrintTask(printDocumentName, sourceRequested => sourceRequested.SetSource(printDocumentSource));
            printTask.Completed += PrintTask_Completed;
        }

        /// <summary>
        /// This function will be invoked when the Print job is completed.
        /// </summary>
        /// <param name="sender">Instance of the PrintTask</param>
        /// <param name="args">PrintTaskCompletedEventArgs</param>
        private void PrintTask_Completed(PrintTask sender, PrintTaskCompletedEventArgs args)
        {
            // Handlers and isPrintStarted are reset only when both the task and the manager are
            // still set.
            if (printTask != null && printManager != null)
            {
                isPrintStarted = false;
                printTask.Completed -= PrintTask_Completed;
                printManager.PrintTaskRequested -= PrintTaskRequested;
                printTask = null;
                printManager = null;
            }

            if (m_pageContentProvider != null)
            {
                m_pageContentProvider.Dispose();
                m_pageContentProvider = null;
            }

            if (printDocument != null || printDocumentSource != null)
            {
                printDocument = null;
                printDocumentSource = null;
            }

            // Runs after all cleanup, whatever completion status args carries.
            m_onPrintTaskcompleted?.Invoke();
        }
        #endregion
    }

}
