/*
 * Shows a line annotation, passing the annotation, the shape type chosen by the caller, and the
 * settings to the shared shape view.
 */
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.PdfViewer.Platform;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Line Annotation View
    /// </summary>
    internal class LineAnnotationView : ShapeAnnotationView
    {
        internal LineAnnotationView(LineAnnotation lineAnnotation, ShapeType shapeType, AnnotationSettings annotationSettings) : base(lineAnnotation, shapeType,annotationSettings)
        {
        }
    }
}
