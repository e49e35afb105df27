/*
 * Shows a polygon annotation by passing it and the settings to the shared shape view with
 * ShapeType.Polygon fixed.
 */
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.PdfViewer.Platform;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Polygon Annotation View
    /// </summary>
    internal class PolygonAnnotationView : ShapeAnnotationView
    {
        internal PolygonAnnotationView(PolygonAnnotation polygonAnnotation, AnnotationSettings annotationSettings) : base(polygonAnnotation, ShapeType.Polygon, annotationSettings)
        {
        }
    }
}
