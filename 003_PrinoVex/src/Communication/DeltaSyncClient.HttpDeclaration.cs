using System.Net.Http;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using Microsoft.Maui.Devices;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Declares no members of its own; all behaviour comes from SyncClient.
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
