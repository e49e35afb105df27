using System;

namespace PrinoVex.Communication.Models;

/// <summary>
/// Announcement a client sends; MessageType selects which kind of announcement it is.
/// </summary>
internal class ClientConnectBase
{
    public string Naam { get; set; }

    public DnsResponderAnnounce.eMessageType MessageType { get; set; }

    public int Port { get; set; }

    public string SystemNaam { get; set; }

    public Guid FingerPrint { get; set; }

    /// <summary>
    /// The address the requesting station serves on, as text.
    /// </summary>
    public string IP { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;
}
