/*
 * Runs the client side of a delta sync with a result server. It connects, sends a start request
 * carrying the session token, and checks the server's reply for authentication, phase and a
 * finished marker. It then fetches a list of per-computer change dates and pulls each data
 * category from the server in a fixed sequence, passing that same list to every step. Between
 * steps it stops early if the list is empty or cancellation was requested. An exception from any
 * category step ends the run and comes back as a response that carries the exception.
 */
using System.Net.Sockets;


using PrinoVex.Communication.Models;

using PrinoVex.Database;

using PrinoVex.Database.Models;

using Newtonsoft.Json;

using Syncfusion.Maui.Core;

namespace PrinoVex.Communication
{
	/// <summary>
	/// Describes the type of delta communication request send by the client.
	/// </summary>
	public enum DeltaSyncTypes
	{
		/// <summary>
		/// These members are in the same order as the category receive calls in
		/// ConnectToResultServerInstance, from attendances through user settings, 25 entries in
		/// each.
		/// </summary>
		Attendances,
		Calibers,
		CaliberTypes,
		AmmunitionCategories,
		Ammunitions,
		WalletTransactionHistories,
		SalesDataHistories,
		AttendanceHistories,
		AttendanceStatusTypes,
		MemberCategories,
		Targets,
		UserRoles,
		WeaponCategories,
		WeaponTypes,
		UserTagTypes,
		UserTags,
		Weapons,
		Canteenitems,
		WeaponHandoutHistories,
		IntroduceeRegister,
		SytarexTypes,
		SytarexCards,
		SytarexResults,
		Settings,
		UserSettings,
	}

	internal partial class DeltaSyncClient : SyncClient, IClient
	{
		/// <summary>
		/// Create a new delta sync client.
		/// </summary>
		/// <param name="ip">IP-Address of the server instance. Usually provided from ResultServerInstance.GetServerIpAddress()</param>
		/// <param name="port">The port the server instance is listening for incomming communication on.</param>
		/// <param name="sessionToken">A session token for communication with the server. Usually provided from ResultServerInstance.GetToken()</param>
		public async Task<SocketConnection> ConnectToResultServerInstance(string ip, int port, string sessionToken, RetrieveFlags retrieveFlags, CommunicationProgressAction? progressAction, CancellationToken? cancellationToken)
		{
			// The connect runs on a thread-pool thread through Task.Run, and a null result means
			// no connection was made.
			SocketConnection? connection = await Task.Run(() => ConnectToServer(ip, port));

			// Nothing has been sent yet at this point, so a failed connect returns right away
			// through the shared failure path with the address and port.
			if (connection is null)
				return RaiseClientConnectFailed(ip, port, "connecting to specified server to run delta sync");

			// The start request pairs the session token with a fixed request ID, and the same ID
			// string goes to Send as its second argument.
			Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(sessionToken)
			{
				RequestID = "Start_delta_sync",
				Data = "Start delta sync",
			}), "Start_delta_sync");

			// The server's answer to the start request is awaited here, and retrieveFlags is
			// passed along to StartDeltaSyncSession.
			ClientServerRequestResponse? response = await StartDeltaSyncSession(connection, sessionToken, retrieveFlags);

			if (response is null)
				return RaiseClientConnectFailed(ip, port, "receiving response from server start delta sync");

			// On a failed authentication the client first sends a wrong-token notice, then reports
			// the failure, so the server hears why the session ends.
			if (!response.AuthenticationSuccessful)
			{
				Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(sessionToken)
				{
					RequestID = "Response_wrong_token",
					Data = "Request rejected; client is sending the wrong communications token.",
				}), "Response_wrong_token");

				return RaiseClientConnectFailed(ip, port, $"server {ip}:{port} has denied you access with the given session token");
			}

			// Only the Positive phase lets the sync go on. Any other phase value fails, and the
			// value is put into the message.
			if (response.CurrentCommunicationPhase != CommunicationPhases.Positive)
			{
				return RaiseClientConnectFailed(ip, port, $"server {ip}:{port} has returned an unknown communication phase {response.CurrentCommunicationPhase}");
			}

			// A reply whose data is exactly "Server_finished" is treated as a failure, not as an
			// empty sync.
			if (response.Data is "Server_finished")
			{
				return RaiseClientConnectFailed(ip, port, $"server {ip}:{port} indicated it presumed it's own delta sync had finished");
			}

			// This list drives every later step. Each category receive gets the same list object.
			List<MemberChangedDateResponse>? computers = await ReceiveMemberChangedDates(connection, sessionToken);

			// A null list uses the same failure text as a missing start response, so the two cases
			// can't be told apart from the message alone.
			if (computers is null)
				return RaiseClientConnectFailed(ip, port, "receiving response from server start delta sync");

			// && binds tighter than ||, so this reads as (a token was given and it is cancelled)
			// or the communicationCancelled field is set. Either one ends the run with the same
			// response used for an empty list.
			if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
				return ConnectToConnectionResponse(connection, true);

			try
			{
				// Progress is reported once, before any category, with the total set to the number
				// of listed computers and zero received.
				if (progressAction is not null)
					progressAction(new() { TotalDataToReceive = computers.Count, CurrentDataReceived = 0, });

				// No emptiness check comes before this call, so with an empty list attendances are
				// still requested, and the run ends only at the check that follows.
				await ReceiveAttendances(connection, sessionToken, computers, retrieveFlags);

				// The same list is passed on each time, so if a receive method removes entries,
				// later steps see the shorter list. Once it reaches zero, the remaining categories
				// are skipped, for example at 0 after calibers nothing from caliber types onward
				// is requested.
				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				// Cancellation is only looked at between categories. A cancel that arrives during
				// a receive takes effect after that category completes.
				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveCalibers(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// The category order here matches the enum. Moving a call changes which data is
				// received before a possible early stop.
				await ReceiveCaliberTypes(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveAmmunitionCategories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveAmmunition(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Each block below repeats the same three steps: receive one category, stop if the
				// list is empty, stop if cancelled.
				await ReceiveWalletTransactionHistories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveSalesDataHistories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveAttendanceHistories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveAttendanceStatussTypes(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveMemberCategories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Targets come after member categories and before user roles, as in the enum.
				await ReceiveTargets(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveUserRoles(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveWeaponCategories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveWeaponTypes(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveUserTagTypes(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveUserTags(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Weapons are received after weapon categories, weapon types, user tag types and
				// user tags, all within the same run.
				await ReceiveWeapons(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveCanteenItems(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveWeaponHandoutHistories(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Introducee registers follow weapon handout histories, in line with the
				// IntroduceeRegister position in the enum.
				await ReceiveIntroduceeRegisters(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveSytarexTypes(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				await ReceiveSytarexCards(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Sytarex results are requested after Sytarex types and cards, matching the enum
				// order for these three.
				await ReceiveSytarexResults(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// Settings and then user settings close the sequence, and both are still subject
				// to the empty and cancellation checks.
				await ReceiveSettings(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);

				if (cancellationToken is not null && cancellationToken.Value.IsCancellationRequested || communicationCancelled)
					return ConnectToConnectionResponse(connection, true);

				// This is the last category. No cancellation check follows it, only the emptiness
				// check.
				await ReceiveUserSettings(connection, sessionToken, computers, retrieveFlags);

				if (computers.Count == 0)
					return ConnectToConnectionResponse(connection, true);
			}
			catch (Exception ex)
			{
				// Any exception from any step lands here, and the categories after it are not
				// requested. The response carries the exception and no connection.
				return ConnectToConnectionResponse(null, raisedException: ex);
			}

			// This line runs only when all 25 categories completed and the list still had entries
			// after the last one. It returns the connection together with the given fatal-error
			// text.
			return ConnectToConnectionResponse(connection, resultFatalError: "Client received a list of computers that are up to date.");
		}
	}
}
