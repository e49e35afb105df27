using PrinoVex.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace PrinoVex.Helpers;

/// <summary>
/// Prints a PDF file by handing it to the device's own viewer, whose print command prints it.
/// </summary>
public class PrintHelper
{
    public async Task Print(Stream? stream, string filePath, object? window)
    {
        await Launcher.Default.OpenAsync(new OpenFileRequest(Path.GetFileName(filePath), new ReadOnlyFile(filePath, "application/pdf")));
    }

    /// <summary>
    /// The receipt of a paid basket: one line per item and the total, written as a PDF in the PDF
    /// folder and printed through the device's viewer (the printer is the viewer's choice).
    /// </summary>
    public static bool PrintReceipt(IEnumerable<ReceiptItem> receiptItems, string printerName)
    {
        string filePath = Path.Combine(Core.Engine.GetPdfPath, $"Kassabon_{DateTime.Now:yyyyMMdd_HHmmssfff}.pdf");
        using (PdfDocument document = new PdfDocument())
        {
            PdfGraphics graphics = document.Pages.Add().Graphics;
            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            float y = 0;
            foreach (ReceiptItem item in receiptItems)
            {
                graphics.DrawString($"{item.Quantity} x {item.LineItemName}  € {item.TotalPrice:F2}", font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, y));
                y += 14;
            }
            graphics.DrawString($"Totaal  € {receiptItems.Sum(i => i.TotalPrice):F2}", font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, y + 6));
            document.Save(filePath);
        }
        _ = new PrintHelper().Print(null, filePath, null);
        return true;
    }
}
