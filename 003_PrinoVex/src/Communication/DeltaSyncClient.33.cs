using PrinoVex.Communication.Models;
using PrinoVex.Config;
using PrinoVex.Database.Implements;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Client-side delta synchronization handler. Extends SyncClient with delta sync capabilities
    /// so that only new or updated records are exchanged during synchronization, significantly reducing
    /// bandwidth usage and processing time compared to full sync.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Starts a delta synchronization with the server, exchanging only new or updated records.
        /// </summary>
        /// <param name="serverName">The server returned by the zeroconf discovery process.</param>
        /// <param name="ips">The ip addresses of the server.</param>
        /// <param name="port">The port number of the server.</param>
        public async Task StartDeltaSyncAsync(string serverName, IPAddress[] ips, int port)
        {
            // Only the first address is used; an empty array throws here, before Syncing is set or
            // the try block is entered.
            IPEndPoint serverIpe = new(ips[0], port);
            Syncing = true;
            HandleStartSync(this);

            using TcpClient client = new();

            try
            {
                await client.ConnectAsync(serverIpe.Address, serverIpe.Port);
                await client.SendStreamToServerAsync(Encoding.Unicode.GetBytes(string.Concat(SyncClasses.ClientCheckVersionIdentifier, "\t", SharedMethods.GetCurrentAppVersion())));
                await client.ReceiveServerResponseAndHandle(this, this);

                // The version check response sets Version; for any value other than 1 no delta is
                // requested and the method falls through to cleanup.
                if(Version == 1)
                {
                    IOManager.FileTransferring += SetStreamSpeed;
                    IOManager.FileTransferred += ClearStreamSpeed;
                    IOManager.ImageDownloaded += SetProgressDownloadedByte;

                    List<MemberChangedDateResponse> memberChangedDates = await DatabaseService.QueryTableClassAsync<MemberChangedDateResponse>().ConfigureAwait(false);
                    // The request is the identifier, the serialized member change dates and the
                    // current UTC time, separated by "|", encoded as UTF-16.
                    await client.SendStreamToServerAsync(Encoding.Unicode.GetBytes(string.Concat(SyncClasses.ClientGetDeltaIdentifier, "|", JsonConvert.SerializeObject(memberChangedDates), "|", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"))));
                    object receivedDelta = await client.ReceiveServerResponseAndHandle(this, this, false, this.SyncOutputStream);

                    // A bool result means the delta was written into SyncOutputStream rather than
                    // handled inline.
                    if (receivedDelta != null && receivedDelta is bool && SyncOutputStream != null)
                    {
                        IsDeltaApplied = true;
                        // Rewind so the reader starts at the beginning of the data just written.
                        SyncOutputStream.Position = 0;

                        using StreamReader reader = new(SyncOutputStream);
                        ReceivedDeltaDataJson = await reader.ReadToEndAsync();
                        // The reader disposes the stream at scope end, so the property is cleared
                        // instead of reused.
                        SyncOutputStream = null;

                        await QueueResponseDataForProcessingAsync(ReceivedDeltaDataJson);
                        // Photos are fetched from StaticVars.IOPort, not the sync port.
                        await IOManager.DownloadAllDatabasePhotosAsync(ips: ips, port: StaticVars.IOPort, esml: false);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleError();
            }

            // Reached after success or a handled error, so the sync state and visuals are always
            // reset.
            Syncing = false;
            HandleStopSync(this);
            ClearDownloadVisuals();
            client.Close();
            client.Dispose();
        }
    }
}
