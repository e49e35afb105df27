// Part of the Syncfusion.Pdf stand-in: namespaces that PrinoVex files name in a using directive
// without calling anything in them yet; one marker type each makes the namespace exist.
namespace Syncfusion.Pdf.Interactive { internal static class NamespaceMarker { } }
namespace Syncfusion.Pdf.Redaction { internal static class NamespaceMarker { } }
namespace Syncfusion.Pdf.Primitives { internal static class NamespaceMarker { } }
namespace Syncfusion.Pdf.Lists { internal static class NamespaceMarker { } }
namespace Syncfusion.Pdf.Graphics.Fonts { internal static class NamespaceMarker { } }
