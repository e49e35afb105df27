/*
 * Declares the contract for a client that connects to a base URL on a port, plus a DeltaSyncClient
 * that adds nothing itself and takes every IClient member from SyncClient.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Shared;

namespace PrinoVex.Communication
{
    public interface IClient
    {
        public WebRequestInterceptor WebRequestInterceptor { get; set; }
        public string BaseUrl { get; set; }
        public bool HasNetwork { get; set; }
        public int Port { get; set; }

        double BaudRate { get; set; }

        void Reset();

        Task Connect();

        /// <summary>
        /// Callers that pass only a port get restart as true by default.
        /// </summary>
        void SetPort(int port, bool restart = true);
    }

    /// <summary>
    /// DeltaSync client
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
    }
}
