using Syncfusion.Pdf;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The StrikeOutAnnotation class encapsulates the properties and operations that are applicable for strike out
    /// annotation.
    /// </summary>
    public class StrikeOutAnnotation: Annotation
    {
        /// <summary>
        /// Rectangles of the struck text runs; the annotation bounds enclose all of them.
        /// </summary>
        internal List<RectF> TextBoundsCollection { get; set; }
       
        internal PdfPageRotateAngle Rotation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StrikeOutAnnotation"/> class.
        /// </summary>
        /// <param name="pageNumber">Specifies the page number of the PDF document where strike out annotation has been added.</param>
        /// <param name="textBoundsCollection">Specifies the collection of text bounds.</param>
        public StrikeOutAnnotation(int pageNumber, List<RectF> textBoundsCollection)
        {
            this.PageNumber = pageNumber;
            // Bounds come from the union of the text rectangles, so this constructor expects a
            // collection with at least one rectangle.
            this.SetBounds(ConversionUtil.GetBoundingBox(textBoundsCollection));
            this.TextBoundsCollection = textBoundsCollection;            
        }

        internal StrikeOutAnnotation(int pageNumber, List<RectF> textBoundsCollection, RectF bounds)
        {
            this.PageNumber = pageNumber;
            // Bounds are supplied by the caller here and are not recomputed from the text
            // rectangles, so the two can differ.
            this.TextBoundsCollection = textBoundsCollection;
            this.SetBounds(bounds);
        }
    }
}
