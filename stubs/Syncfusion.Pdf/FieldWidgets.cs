// The viewer's side of form fields: where each widget of a field sits (page and bounds, and the
// export value of a check box or radio button widget), and where a push button's GoTo action leads.
using Syncfusion.Pdf.Interactive;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Parsing;

/// <summary>One widget of a form field: the page it is on (0-based), its bounds from the page's top left, and its on-state name.</summary>
public sealed record PdfLoadedFieldWidget(int PageIndex, Syncfusion.Drawing.RectangleF Bounds, string ExportValue);

public partial class PdfLoadedField
{
    /// <summary>The field's widgets in order, with their pages and bounds.</summary>
    public IReadOnlyList<PdfLoadedFieldWidget> WidgetPlacements
    {
        get
        {
            var pages = _document.Document.Pages.Cast<X.PdfPage>().ToList();
            return Widgets.Select(w => new PdfLoadedFieldWidget(pages.IndexOf(PageOf(w)), BoundsOf(w), PdfLoadedCheckBoxField.OnName(w))).ToList();
        }
    }
}

public partial class PdfLoadedButtonField
{
    /// <summary>The destination of the button's GoTo action (/A /D) or its /Dest; null when it has none.</summary>
    public PdfDestination? Destination
    {
        get
        {
            X.PdfDictionary widget = Widgets.First();
            X.PdfItem? target = widget.Elements.GetDictionary("/A") is { } action && action.Elements.GetName("/S") == "/GoTo"
                ? action.Elements.GetValue("/D")
                : widget.Elements.GetValue("/Dest");
            return target is null ? null : PdfDestination.Read(target, Field.Owner);
        }
    }
}
