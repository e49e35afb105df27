/*
 * Specializes SyncClient for the mobile announce exchange. SendAsync queues a "MobileAnnounce"
 * request with the JSON-serialized command, but only when the engine runs standalone, and wraps
 * that in engine send notifications. ClientAsync asks for a "Request_MAC_Connect" before starting
 * the base connection unless the engine is the hub processor. ProcessResponse decodes each reply,
 * checks its token against the communications password, logs known response IDs and alerts on
 * unknown ones, then marks the client ready.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class MobileAnnounceClient : SyncClient, IClient
{
	private readonly ILogger<MobileAnnounceClient> _Log = App.Engine.LogFactory.CreateLogger<MobileAnnounceClient>();

	/// <summary>
	/// Declared with new, so it hides the base SendAsync instead of overriding it; the work runs
	/// synchronously despite the name.
	/// </summary>
	public new void SendAsync(string command)
	{
		SendStarted();

		App.Engine.MobileAnnounceSendingData();

		// When not standalone nothing is queued, yet both start and completion notifications still
		// fire.
		if (App.Engine.IsStandAlone)
		{
			if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("({ip}) Adding to queue: MobileAnnounce", _RemoteIP);

			// The string is serialized again, so Data holds a quoted JSON literal: ping becomes
			// "ping" with the quotes.
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "MobileAnnounce", Data = JsonConvert.SerializeObject(command) }, false);               // true ends with GetPost
		}

		SendCompleted();

		App.Engine.MobileAnnounceSendCompleted();
	}

	public Task StartClientAsync(System.Net.IPAddress ip, int port, CancellationToken token)
	{
		return ClientAsync(ip, port, token);
	}

	protected override async Task ClientAsync(System.Net.IPAddress ip, int port, CancellationToken token)
	{
		if (App.Engine.IsHubProcessor)
		{
			await base.ClientAsync(ip, port, token);
		}
		else
		{
			RequestClientToConnect("Request_MAC_Connect");

			if (Debugger.IsAttached) Debugger.Break();

			await base.ClientAsync(ip, port, token);
		}
	}

	protected override async Task ProcessResponse((string, bool) result)
	{
		App.Engine.MobileAnnounceReceivingData();

		try
		{
			var response = Receive(result.Item1);

			if (response == null)
			{
				App.Engine.MobileAnnounceReceiveCompleted();

				return;
			}

			// A reply whose token differs from the password is dropped; a null token also counts
			// as different, since CompareTo(null) returns 1.
			if (App.Engine.CommunicationsPassword.CompareTo(response.AuthenticationToken) != 0)
			{
				if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"({_RemoteIP}) Authentication token mismatch.");

				return;
			}

			if (_Log.IsEnabled(LogLevel.Debug)) _Log.LogDebug($"({_RemoteIP}) Received response: {response.RequestID}");

			switch (response.RequestID)
			{
				case "Response_KeepAlive":
					{
						if (_Log.IsEnabled(LogLevel.Debug)) _Log.LogDebug($"Keep alive received from server({_RemoteIP}): {response.Data}");

						break;
					}

				case "Response_Request_MAC_Connect":
					{
						if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("({remoteIP}) MAC Connect: ", _RemoteIP, response.Data);

						break;
					}

				case "Response_ConnectionOpen":
					{
						if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("({remoteIP}) Connection opened: ", _RemoteIP, response.Data);

						break;
					}

				case "Response_CCDTAS":
					{
						// This response cancels the keep-alive timer.
						_KeepAliveTimer.Cancel();

						if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("({ip}): {data}", _RemoteIP, response.Data);

						break;
					}

				case "Response_MobileAnnounce":
				case "Response_Application_Shutdown":
					{
						if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("({ip}): {data}", _RemoteIP, response.Data);

						break;
					}

				default:
					{
						// Alerts must run on the UI thread, so the raw message is shown from
						// there.
						MainThread.BeginInvokeOnMainThread(async () => await App.Page.DisplayAlertAsync("Server request unknown: \r\n\r\n", result.Item1, "Okay"));

						break;
					}
			}
		}
		catch (Exception ex)
		{
			// The exception is logged and swallowed so the completion notification and readiness
			// flag below still run.
			_Log.LogError(ex, "");
		}

		App.Engine.MobileAnnounceReceiveCompleted();

		if (_Log.IsEnabled(LogLevel.Debug)) _Log.LogDebug($"({_RemoteIP}) Finished processing message...");

		_ReadyForNextcommand = true;
	}
}
