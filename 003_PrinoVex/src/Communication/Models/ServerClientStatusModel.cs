/*
 * Records, for one remote peer, its IP address, the time of the last change and the type of the
 * last message. Until they are set, these start as IPAddress.Any, the local time at construction
 * and eMessageType.not_defined.
 */
using PrinoVex;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;
using System;
using System.Net;

namespace PrinoVex.Communication.Models
{
  internal class ServerClientStatusModel
  {
    private IPAddress _RemoteIP = IPAddress.Any;
    private DateTime _LastChange = DateTime.Now;
    private eMessageType _MessageType = eMessageType.not_defined;

    public IPAddress RemoteIP
    {
      get => _RemoteIP;
      set => _RemoteIP = value;
    }

    public DateTime LastChange
    {
      get => _LastChange;
      set => _LastChange = value;
    }

    public eMessageType MessageType
    {
      get => _MessageType;
      set => _MessageType = value;
    }
  }
}
