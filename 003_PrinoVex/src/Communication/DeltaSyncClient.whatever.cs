using PrinoVex.Communication.Models;
using PrinoVex.Database.Communication;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
}
