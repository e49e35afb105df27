// Stand-in for the vendor's barcode generator (Syncfusion.Maui.Barcode), written from the app's
// callers: a GraphicsView that draws the QR code of its Value, with the module matrix QRCoder makes,
// and the value under it when ShowText is set.
using QRCoder;

namespace Syncfusion.Maui.Barcode;

/// <summary>The QR code symbology; Module is the size of one module in device units.</summary>
public class QRCode
{
    public int Module { get; set; } = 1;
}

public class SfBarcodeGenerator : GraphicsView, IDrawable
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(SfBarcodeGenerator), string.Empty,
        propertyChanged: (b, _, _) => ((GraphicsView)b).Invalidate());
    public static readonly BindableProperty ShowTextProperty = BindableProperty.Create(nameof(ShowText), typeof(bool), typeof(SfBarcodeGenerator), true,
        propertyChanged: (b, _, _) => ((GraphicsView)b).Invalidate());
    public static readonly BindableProperty SymbologyProperty = BindableProperty.Create(nameof(Symbology), typeof(QRCode), typeof(SfBarcodeGenerator),
        propertyChanged: (b, _, _) => ((GraphicsView)b).Invalidate());

    public SfBarcodeGenerator()
    {
        Drawable = this;
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public bool ShowText
    {
        get => (bool)GetValue(ShowTextProperty);
        set => SetValue(ShowTextProperty, value);
    }

    public QRCode? Symbology
    {
        get => (QRCode?)GetValue(SymbologyProperty);
        set => SetValue(SymbologyProperty, value);
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        if (string.IsNullOrEmpty(Value))
            return;
        using var data = new QRCodeGenerator().CreateQrCode(Value, QRCodeGenerator.ECCLevel.M);
        var matrix = data.ModuleMatrix;
        var textHeight = ShowText ? 16f : 0f;
        var side = Math.Min(dirtyRect.Width, dirtyRect.Height - textHeight);
        var module = Math.Max(Symbology?.Module ?? 1, side / matrix.Count);
        canvas.FillColor = Colors.Black;
        for (var y = 0; y < matrix.Count; y++)
            for (var x = 0; x < matrix[y].Length; x++)
                if (matrix[y][x])
                    canvas.FillRectangle(dirtyRect.X + x * module, dirtyRect.Y + y * module, module, module);
        if (ShowText)
            canvas.DrawString(Value, dirtyRect.X, dirtyRect.Y + matrix.Count * module, dirtyRect.Width, textHeight, HorizontalAlignment.Center, VerticalAlignment.Top);
    }
}
