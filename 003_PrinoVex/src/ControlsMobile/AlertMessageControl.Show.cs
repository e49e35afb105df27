namespace PrinoVex.ControlsMobile;

public partial class AlertMessageControl
{
    /// <summary>Shows the message until it is tapped away (ShowAlertAsync), without waiting for it.</summary>
    public void Show(string message) => _ = ShowAlertAsync(message, Colors.Orange, CancellationToken.None, false);
}
