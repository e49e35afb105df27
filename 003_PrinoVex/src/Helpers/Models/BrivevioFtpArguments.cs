namespace PrinoVex.Helpers.Models;

/// <summary>
/// How a shutdown was asked for; the FTP backup hands it on to its Completed handler, which then
/// ends the app (Engine.ShutdownApp).
/// </summary>
public class BrivevioFtpArguments
{
    public bool UserRequested { get; set; }
    public bool RunFromTimer { get; set; }
    public bool OnlyCloseApp { get; set; }
}
