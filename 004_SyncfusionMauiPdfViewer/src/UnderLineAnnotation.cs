using Syncfusion.Pdf;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The Underline Annotation class encapsulates the properties and operations that are applicable for underline
    /// annotation.
    /// </summary>
    public class UnderlineAnnotation : Annotation
    {
        /// <summary>
        /// Rectangles of the underlined text runs; the annotation bounds enclose all of them.
        /// </summary>
        internal List<RectF> TextBoundsCollection { get; set; }
        
        internal PdfPageRotateAngle Rotation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnderlineAnnotation" /> class.
        /// </summary>
        /// <param name="pageNumber">Specifies the page number of the PDF document where underline annotation has been added.</param>
        /// <param name="textBoundsCollection">Specifies the collection of text bounds.</param>
        public UnderlineAnnotation(int pageNumber, List<RectF> textBoundsCollection)
        {
            this.PageNumber = pageNumber;
            // Bounds come from the union of the text rectangles, so this constructor expects a
            // collection with at least one rectangle.
            this.SetBounds(ConversionUtil.GetBoundingBox(textBoundsCollection));
            this.TextBoundsCollection = textBoundsCollection;
        }

        internal UnderlineAnnotation(int pageNumber, List<RectF> textBoundsCollection, RectF bounds)
        {
            this.PageNumber = pageNumber;
            // Bounds are supplied by the caller here and are not recomputed from the text
            // rectangles, so the two can differ.
            this.TextBoundsCollection = textBoundsCollection;
            this.SetBounds(bounds);
        }
    }
}
