using System.Net;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Represents a client on the server.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// Address of the remote end of this client's connection.
        /// </summary>
        IPAddress RemoteIP { get; }
    }
}
