namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, Interfaces.IClient
    {
    }
}
