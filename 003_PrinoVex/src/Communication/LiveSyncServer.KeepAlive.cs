/*
 * Answers a live-sync keepalive by echoing its data back, then hands the request to the engine's
 * message queue; also builds confirmation text for a saved ammunition record.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Common.Logging.Configuration;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Communication
{
	internal partial class LiveSyncServer
	{
		private void HandleKeepAlive(ClientServerRequest request)
		{
			string message = "Receive a keepalive message( message date: " + request.Data + ")";
			// The RequestID and the send tag both reuse the request name with a "Response_"
			// prefix.
			Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
			{
				RequestID = "Response_" + request.Request,
				Data = message
			}), "Response_" + request.Request);
			// Queued only after the reply is sent, tagged as live-sync port traffic.
			App.Engine.MessageQueue.ClientKeepAliveRequest(request, DnsResponderAnnounce.eMessageType.live_sync_port);
		}

		private static string GetAmmunitionSavedMessage(Ammunition ammunition)
		{
			// The change date appears as eight digits: year, month, day.
			return "Succesfully updated / added: " + ammunition.RowGuid.ToString() + " ( change date: " + ammunition.LastChangeDate.ToString("yyyyMMdd") + ")";
		}
	}
}
