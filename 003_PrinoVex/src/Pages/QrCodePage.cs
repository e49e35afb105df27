using QRCoder;

namespace PrinoVex.Pages;

/// <summary>
/// Shows as a QR code what the share sheet offers (the club's name in the app), built in code.
/// </summary>
public class QrCodePage : ContentPage
{
    public QrCodePage()
    {
        Title = "QR-code";
        using QRCodeGenerator generator = new();
        byte[] png = new PngByteQRCode(generator.CreateQrCode(App.Engine.ClubSettings.Name ?? "PrinoVex", QRCodeGenerator.ECCLevel.Q)).GetGraphic(10);
        Content = new Image { Source = ImageSource.FromStream(() => new MemoryStream(png)), Aspect = Aspect.AspectFit };
    }
}
