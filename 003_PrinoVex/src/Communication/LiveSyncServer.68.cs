/*
 * Handles three pieces of the sync server's request processing: storing a caliber record received
 * from a peer, deleting a member record, and replying that a request failed. Each reply is a
 * ClientServerRequestResponse built with the engine's communications password, serialized to JSON
 * and passed to Send with the tag "Response_" plus the request ID.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.WebListener;

using Microsoft.Extensions.Logging;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;

using Expression = System.Linq.Expressions.Expression;

using BarcodeGenerator.Database.Models;

using PrinoVex.Barcodes;
using PrinoVex.Communication.IntroducingIntroducee;
using PrinoVex.Communication.Models.Attendance;
using PrinoVex.Communication.Models.Caliber;
using PrinoVex.Communication.Models.Configuration;
using PrinoVex.Communication.Models.DatabaseBackup;
using PrinoVex.Communication.Models.HubSyncProcess;
using PrinoVex.Communication.Models.SytarexCard;
using PrinoVex.Communication.Models.MemberMutation;
using PrinoVex.Communication.Models.PaymentProcess;
using PrinoVex.Communication.Models.Sales;
using PrinoVex.Communication.Models.Wallet;
using PrinoVex.Communication.Models.Weapon;
using PrinoVex.Communication.Models.WeaponHandout;
using PrinoVex.Database.Models;
using PrinoVex.Implementations;
using PrinoVex.Implementations.MemberManagement;
using PrinoVex.Language;
using PrinoVex.Models.EmailSmtp;
using PrinoVex.Models.ExternalLogin;
using PrinoVex.Models.HubData;
using PrinoVex.PaymentProcessing;
using PrinoVex.Pdf;
using PrinoVex.Popup;
using PrinoVex.ValueDefinitions;
using PrinoVex.ValueDefinitions.AttendanceStatusType;
using PrinoVex.ValueDefinitions.CaliberGroups;
using PrinoVex.ValueDefinitions.WeaponCategories;
using PrinoVex.ValueDefinitions.WeaponTypes;
namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task SyncCalibers(string request, ClientServerRequest messageData, SqliteTcpClient client, char steerChar, string clientIp)
        {
            // The raw Data payload goes straight to UpdateCaliber, which returns the stored
            // caliber used in the log line below.
            Caliber caliber = await App.Engine.Database.UpdateCaliber(messageData.Data);
            DebugLogger.Log(LogType.Info, "Succesfully updated / added: " + caliber.RowGuid + " ( change date: " + caliber.LastChangeDate.ToString("yyyyMMdd") + ")");
            // Only non-hub instances acknowledge with "Saved"; a hub processor stores the caliber
            // without replying.
            if (!App.Engine.IsHubProcessor)
            {
                // The request ID is echoed back, and the tag carries the same ID, so the requester
                // can match this reply to its request.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = request,
                    Data = "Saved"
                }), "Response_" + request);
            }
        }

        /// <summary>
        /// Deletion is keyed only on the member's RowGuid, and DeleteMemberData's boolean result is
        /// returned unchanged.
        /// </summary>
        private async Task<bool> DeleteMember(ShooterDataModel member)
        {
            return await App.Engine.Database.DeleteMemberData(member.RowGuid);
        }

        /// <summary>
        /// Uses the same reply shape as a success, with Data "Failed" and messageData.Request as
        /// both the ID and the tag suffix.
        /// </summary>
        private void SendFailedResponse(ClientServerRequest messageData)
        {
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = messageData.Request,
                Data = "Failed"
            }), "Response_" + messageData.Request);
        }
    }
}
