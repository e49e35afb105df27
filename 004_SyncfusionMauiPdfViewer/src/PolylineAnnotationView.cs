/*
 * Shows a polyline annotation by passing it and the settings to the shared shape view with
 * ShapeType.Polyline fixed.
 */
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.PdfViewer.Platform;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the PolylineAnnotation View
    /// </summary>
    internal class PolylineAnnotationView : ShapeAnnotationView
    {
        internal PolylineAnnotationView(PolylineAnnotation polyLineAnnotation,AnnotationSettings annotationSettings) : base(polyLineAnnotation, ShapeType.Polyline, annotationSettings)
        {

        }
    }
}
