namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Contains print settings for printing PDF document.
    /// </summary>
    public class PrintSettings
    {
        /// <summary>
        /// Gets or sets the print quality for print operation.
        /// </summary>
        public PrintQuality PrintQuality
        {
            get
            {
                // Defaults to PrintQuality.Default, which maps to a render scale of 1.
                return this.m_printQuality;
            }

            set
            {
                this.m_printQuality = value;
            }
        }
        private PrintQuality m_printQuality = PrintQuality.Default;
    }
}
