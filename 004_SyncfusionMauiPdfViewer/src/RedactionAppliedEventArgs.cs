using Syncfusion.Pdf.Redaction;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Event arguments for redaction applied.
    /// </summary>
    internal class RedactionAppliedEventArgs : EventArgs
    {
        /// <summary>
        /// To store redaction results.
        /// </summary>
        internal List<PdfRedactionResult> PdfRedactionResults { get; }
        
        /// <summary>
        /// To initialize event arguments.
        /// </summary>
        internal RedactionAppliedEventArgs(List<PdfRedactionResult> pdfRedactionResults)
        {
            // Stores the list given by the caller as is, without copying it.
            PdfRedactionResults = pdfRedactionResults;
        }
    }
}
