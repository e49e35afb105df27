using System;

namespace PrinoVex.Communication.Models;

/// <summary>
/// Announcement a client sends; MsgType selects which kind of announcement it is.
/// </summary>
internal class ClientConnectBase
{
    public string Naam { get; set; }

    public DnsResponderAnnounce.eMessageType MsgType { get; set; }

    public int PortNummer { get; set; }

    public string SystemNaam { get; set; }

    public Guid ClientGuid { get; set; }
}
