namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Stamp image - Contains image and clicked image instance
    /// </summary>
    internal class StampImage : Image
    {
        /// <summary>
        /// To store image stream
        /// </summary>
        public Stream ImageStream { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StampImage"/> class.
        /// </summary>
        internal StampImage()
        {
            // The image is centered horizontally inside whatever container holds it. ImageStream
            // is not assigned here, so it stays null until a caller sets it.
            this.HorizontalOptions = LayoutOptions.Center;
        }
    }
}
