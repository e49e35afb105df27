/*
 * Declares a partial DeltaSyncClient that derives from SyncClient, implements IClient, and adds
 * only a parameterless constructor.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using PrinoVex;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Service;
using PrinoVex.Database.Repositories.Interfaces;
using PrinoVex.Database.DatabaseConnection;
using Microsoft.Maui.ApplicationModel.Communication;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Adds no setup of its own, so any initialization comes from SyncClient's parameterless
        /// constructor.
        /// </summary>
        public DeltaSyncClient() : base()
        {

        }
    }
}
