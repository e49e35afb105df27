/*
 * Shows a square annotation by passing it and the settings to the shared shape view with
 * ShapeType.Square fixed, which also converts its border style.
 */
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Carousel;
using Syncfusion.Maui.PdfViewer.Platform;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the Square Annotation View
    /// </summary>
    internal class SquareAnnotationView : ShapeAnnotationView
    {
        internal SquareAnnotationView(SquareAnnotation squareAnnotation, AnnotationSettings annotationSettings) : base(squareAnnotation, ShapeType.Square, annotationSettings)
        {
        }
    }
}
