// Stand-in for Syncfusion.Pdf.Graphics' templates (the PDF viewer's side): a drawing of a given
// size, written as a form XObject, such as an annotation's appearance.
using System.Reflection;
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Graphics;

public class PdfTemplate
{
    public PdfTemplate(SizeF size) { Size = size; Graphics = new PdfGraphics(size); }
    public PdfTemplate(float width, float height) : this(new SizeF(width, height)) { }
    public SizeF Size { get; }
    public float Width => Size.Width;
    public float Height => Size.Height;
    public PdfGraphics Graphics { get; }

    // PDFsharp keeps the form XObject of an XForm to itself; its PdfForm property hands it out.
    private static readonly PropertyInfo FormObject = typeof(XForm).GetProperty("PdfForm", BindingFlags.NonPublic | BindingFlags.Instance)!;

    /// <summary>An appearance dictionary (/N normal appearance) holding what draw paints on a width by height form.</summary>
    internal static X.PdfDictionary Appearance(X.PdfDocument document, double width, double height, Action<XGraphics> draw)
    {
        XForm form = new(document, XUnit.FromPoint(width), XUnit.FromPoint(height));
        using (XGraphics g = XGraphics.FromForm(form)) draw(g);
        form.DrawingFinished();
        X.Advanced.PdfFormXObject xobject = (X.Advanced.PdfFormXObject)FormObject.GetValue(form)!;
        if (xobject.Reference is null) document.Internals.AddObject(xobject);
        X.PdfDictionary appearance = new(document);
        appearance.Elements.SetReference("/N", xobject);
        return appearance;
    }
}
