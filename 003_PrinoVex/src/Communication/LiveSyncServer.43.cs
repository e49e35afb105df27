/*
 * Handles one raw JSON request from a connected TCP client. It logs the text, reads the outer
 * request envelope, and then parses that envelope's Data payload as an attendance status type.
 */
using System;
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async void ProcessClientRequest(TcpClient client, string jsonRequest)
        {
            string response;
            try
            {
                _logger.Debug("Received request:");
                _logger.Debug(jsonRequest);
                var data = JsonConvert.DeserializeObject<ClientServerRequest>(jsonRequest);
                response = string.Empty;
                // Data holds nested JSON text, so it takes a second deserialization pass once the
                // envelope has been read.
                var statusType = JsonConvert.DeserializeObject<AttendanceStatusType>(data.Data);
            }
            catch (Exception ex)
            {
               
            }
        }
    }
}
