// Stand-in for the viewer's print service on platforms without one in this build (the Windows
// service, PrintService.WinUI.cs, stays with the Windows platform): it draws every page at the
// print quality's scale, as the Windows service hands pages to the print manager, and keeps the
// finished job (its pages as PNG pictures) where an application or a test can take it.
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>A finished print job: when it was printed, at what quality, and its pages as PNG pictures.</summary>
    public sealed class PrintJob
    {
        internal PrintJob(PrintQuality quality, IReadOnlyList<byte[]> pages)
        {
            Quality = quality;
            Pages = pages;
        }

        public DateTime PrintedAt { get; } = DateTime.Now;

        public PrintQuality Quality { get; }

        public IReadOnlyList<byte[]> Pages { get; }
    }

    public class PrintService
    {
        private static readonly List<PrintJob> jobs = new();

        /// <summary>A job has been printed.</summary>
        public static event EventHandler<PrintJob>? JobPrinted;

        /// <summary>The jobs printed so far, oldest first.</summary>
        public static IReadOnlyList<PrintJob> Jobs
        {
            get
            {
                lock (jobs)
                    return jobs.ToList();
            }
        }

        /// <summary>Draws the pages of the document (annotations and form fields already drawn in) and keeps the job; the callback runs when it is done or has failed.</summary>
        internal void Print(Stream documentStream, IElementHandler? handler, int pageCount, PrintQuality printQuality, Action? onPrintTaskCompleted)
        {
            try
            {
                float scale = GetScaleFactor(printQuality);
                using var converter = new PdfToImageConverter.PdfToImageConverter(documentStream);
                int count = Math.Min(pageCount, converter.PageCount);
                var pages = new List<byte[]>(count);
                for (int i = 0; i < count; i++)
                {
                    using Stream? image = converter.Convert(i, scale);
                    if (image is null)
                        continue;
                    using var copy = new MemoryStream();
                    image.CopyTo(copy);
                    pages.Add(copy.ToArray());
                }
                var job = new PrintJob(printQuality, pages);
                lock (jobs)
                    jobs.Add(job);
                JobPrinted?.Invoke(this, job);
            }
            finally
            {
                onPrintTaskCompleted?.Invoke();
            }
        }

        /// <summary>The scale pages are drawn at (1: 72 dots per inch), as the Windows service uses.</summary>
        private static float GetScaleFactor(PrintQuality quality) => quality switch
        {
            PrintQuality.Low => 0.5f,
            PrintQuality.Medium => 2f,
            PrintQuality.High => 3f,
            PrintQuality.Ultra => 5f,
            _ => 1f,
        };
    }
}
