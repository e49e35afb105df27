using Syncfusion.Pdf;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The SquigglyAnnotation class encapsulates the properties and operations that are applicable for squiggly
    /// annotation.
    /// </summary>
    public class SquigglyAnnotation: Annotation
    {
        /// <summary>
        /// Rectangles of the marked text runs; the annotation bounds enclose all of them.
        /// </summary>
        internal List<RectF> TextBoundsCollection { get; set; }
        
        internal PdfPageRotateAngle Rotation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SquigglyAnnotation"/> class.
        /// </summary>
        /// <param name="pageNumber">Specifies the page number of the PDF document where squiggly annotation has been added.</param>
        /// <param name="textBoundsCollection">Specifies the collection of text bounds.</param>
        public SquigglyAnnotation(int pageNumber, List<RectF> textBoundsCollection)
        {
            this.PageNumber = pageNumber;
            // Bounds come from the union of the text rectangles, so this constructor expects a
            // collection with at least one rectangle.
            this.SetBounds(ConversionUtil.GetBoundingBox(textBoundsCollection));
            this.TextBoundsCollection = textBoundsCollection;            
        }
        internal SquigglyAnnotation(int pageNumber, List<RectF> textBoundsCollection, RectF bounds)
        {
            // Bounds are supplied by the caller here and are not recomputed from the text
            // rectangles, so the two can differ.
            this.PageNumber= pageNumber;
            this.TextBoundsCollection = textBoundsCollection;
            this.SetBounds(bounds);
        }
    }
}
