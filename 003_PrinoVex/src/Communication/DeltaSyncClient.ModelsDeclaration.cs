using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Declares no members, so all behaviour is inherited from SyncClient.
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
