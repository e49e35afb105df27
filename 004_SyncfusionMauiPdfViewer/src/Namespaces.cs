// Namespaces that files of the viewer name in a using directive without calling anything in them
// (parts of the renderer package); one marker type each makes the namespace exist.
namespace Syncfusion.PdfToImageConverter { internal static class NamespaceMarker { } }
namespace Syncfusion.PdfViewer.Base { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.PdfViewer.Platform { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.PdfViewer.Resources { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.PdfViewer.Extensions { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.PdfViewer.PDFService { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.PdfConverter { internal static class NamespaceMarker { } }
