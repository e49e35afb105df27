using PrinoVex.Communication.Events;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using NetworkStream = System.Net.Sockets.NetworkStream;

namespace PrinoVex.Communication
{
    /// <summary> 
    /// IClient implementatie die tot writers behoort: client naar server communicatie handelend over delta's
    /// </summary>
    internal partial class DeltaSyncClient: SyncClient, IClient
    {
        /// <summary> Bericht naar de server om een synchronisatie van delta te starten </summary>
        public string startDeltaSyncClient = "SYNC_DeltaClient_Start";
        /// <summary> Bericht naar de server om een synchronisatie van delta te stoppen </summary>
        public string stopDeltaSyncClient = "SYNC_DeltaClient_Stop";
        /// <summary> Bericht naar de server om delta's te sturen </summary>
        public string sendDataDeltaSyncClient = "SYNC_DeltaClient_Send";
        /// <summary> Bericht naar de server dat er na geen delta's meer gestuurd worden </summary>
        public string emptyDeltaSyncClient = "SYNC_DeltaClient_Empty";
    }
}
