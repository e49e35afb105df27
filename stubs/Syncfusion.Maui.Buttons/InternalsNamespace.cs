// The PDF viewer's files name the namespace Syncfusion.Maui.Buttons.Internals; they call nothing in it.
namespace Syncfusion.Maui.Buttons.Internals;

internal static class InternalsNamespace
{
}
