using System.Text.Json.Serialization;
using BrivevioAdministratieCommon.LiveUpdate;

namespace PrinoVex.Communication.Models
{
    /// <summary>
    /// Request a connection to the server to recieve live updates
    /// </summary>
    internal class RequestLiveUpdateClientConnect : ClientConnectBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestLiveUpdateClientConnect"/> class.
        /// </summary>
        public RequestLiveUpdateClientConnect()
            : base(Enums.eClientDataRequest.RequestLiveUpdateConnect)
        {
        }
    }
}
