namespace PrinoVex.ControlsMobile;

/// <summary>
/// The canteen checkout's form of the status update: a colour, the icon of the state and the message.
/// </summary>
public partial class PaymentStatusControl
{
    public const string ImageShared = "shared.png";
    public const string ShippingCompleteIcon = "shipping_complete.png";

    public string StatusImage { get; private set; }

    public void FillPaymentStatusControl(Color bgColor, string image, string message, int delay = 0)
    {
        StatusImage = image;
        UpdateStatusOfCtrl(message, bgColor);
    }
}
