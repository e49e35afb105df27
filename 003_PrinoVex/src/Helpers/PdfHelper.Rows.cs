using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using PointF = Syncfusion.Drawing.PointF;
using RectangleF = Syncfusion.Drawing.RectangleF;

namespace PrinoVex.Helpers;

/// <summary>The label/amount rows the day reports (canteen sales) write.</summary>
public partial class PdfHelper
{
    /// <summary>A label at the left and its amount (two decimals) at the right margin.</summary>
    public void NormalRow(PdfPageBase page, ref float yOffset, string label, decimal amount)
    {
        PdfFont font = GetFont(10);
        float width = page.Graphics.ClientSize.Width;
        page.Graphics.DrawString(label, font, PdfBrushes.Black, new RectangleF(0, yOffset, width, font.Height));
        page.Graphics.DrawString(amount.ToString("F2"), font, PdfBrushes.Black, new RectangleF(0, yOffset, width, font.Height), new PdfStringFormat(PdfTextAlignment.Right));
        yOffset += font.Height;
    }

    /// <summary>A bold description line at the left.</summary>
    public void DescriptionBoldRow(PdfPageBase page, ref float yOffset, string text) => Row(page, ref yOffset, text, GetFontBold(10), PdfTextAlignment.Left);

    /// <summary>A bold description line at the right margin.</summary>
    public void DescriptionBoldRightRow(PdfPageBase page, ref float yOffset, string text) => Row(page, ref yOffset, text, GetFontBold(10), PdfTextAlignment.Right);

    /// <summary>A plain line at the left.</summary>
    public void LeftAllignedNormalRow(PdfPageBase page, ref float yOffset, string text) => Row(page, ref yOffset, text, GetFont(10), PdfTextAlignment.Left);

    /// <summary>RightTextRow on a page known by its base type.</summary>
    public void RightTextRow(PdfPageBase page, ref float yOffset, string text) => Row(page, ref yOffset, text, GetFont(10), PdfTextAlignment.Right);

    private static void Row(PdfPageBase page, ref float yOffset, string text, PdfFont font, PdfTextAlignment alignment)
    {
        page.Graphics.DrawString(text, font, PdfBrushes.Black, new RectangleF(0, yOffset, page.Graphics.ClientSize.Width, font.Height), new PdfStringFormat(alignment));
        yOffset += font.Height;
    }
}
