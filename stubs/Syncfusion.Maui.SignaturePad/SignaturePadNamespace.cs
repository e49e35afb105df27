// Stand-in for the vendor package Syncfusion.Maui.SignaturePad: the PDF viewer's files name its
// namespace and call nothing in it.
namespace Syncfusion.Maui.SignaturePad;

internal static class SignaturePadNamespace
{
}
