using System.Net;

namespace PrinoVex.Communication.Models;

/// <summary>
/// Request details a client sends to the server, including both its own and the server's address.
/// </summary>
internal class ClientServerRequest
{
    public string UserName { get; set; }

    public string HostName { get; set; }

    public string IpAddress { get; set; }

    public string OsInfo { get; set; }

    public string Argumenten { get; set; }

    public IPAddress ServerIpAddress { get; set; }

    public IPAddress LocalIpAddress { get; set; }
}
