// Part of the Syncfusion.XlsIO stand-in: namespaces that PrinoVex files name in a using directive
// without calling anything in them; one marker type each makes the namespace exist.
namespace Syncfusion.XlsIO.Implementation { internal static class NamespaceMarker { } }
namespace Syncfusion.XlsIO.Implementation.Shapes { internal static class NamespaceMarker { } }
namespace Syncfusion.XlsIO.Implementation.XmlSerialization { internal static class NamespaceMarker { } }
namespace Syncfusion.XlsIO.Parser.Biff_Records { internal static class NamespaceMarker { } }
