namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Event data for a created custom stamp
    /// </summary>
    internal class CustomStampEventArgs : EventArgs
    {
        /// <summary>
        /// Stamp view for the stamp
        /// </summary>
        internal Border? StampView { get; set; }

        /// <summary>
        /// Label of the custom stamp
        /// </summary>
        internal Label? CustomStampLabel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStampEventArgs"/> class.
        /// </summary>
        /// <param name="stampView">The custom stamp view</param>
        /// <param name="customStampLabel">The custom stamp label</param>
        internal CustomStampEventArgs(Border stampView, Label customStampLabel)
        {
            // Both views are stored by reference, so the receiver gets the same border and label
            // instances that the dialog shows.
            this.StampView = stampView;
            this.CustomStampLabel = customStampLabel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStampEventArgs"/> class.
        /// </summary>
        /// <param name="stampView">stamp view for he stamp</param>
        internal CustomStampEventArgs(Border stampView)
        {
            // When this overload is used, CustomStampLabel is left null, so handlers must check it
            // before they use it.
            this.StampView = stampView;
        }
    }
}
