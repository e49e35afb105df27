using PrinoVex.Communication.Interface;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    /// <summary>
    /// DeltaSyncClient synchronizes database changes with the remote Application Programming Interface (API).
    /// It uploads locally modified records and downloads remote updates for the synchronized entities.
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
