namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Event arguments for redaction.
    /// </summary>
    internal class RedactionEventArgs : EventArgs
    {
        /// <summary>
        /// To store redaction mark.
        /// </summary>
        internal RedactionMark RedactionMark { get; }

        /// <summary>
        /// To initialize event arguments.
        /// </summary>
        internal RedactionEventArgs(RedactionMark redactionMark)
        {
            this.RedactionMark = redactionMark;
        }
    }
}
