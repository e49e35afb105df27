/*
 * Sends database changes to a sync server. Connect stores the cancellation token in a shared
 * field, populates the queue and then awaits ConnectToNewServer. CheckForNewMembers sends members
 * with a newer Afgemeld_Tijd in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrinoVex.Engine;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication
{
	// Delta -> Database to server
	internal partial class DeltaSyncClient : SyncClient, IClient
	{
		public async Task Connect(IPAddress ip, int port, CancellationToken token)
		{
			globalSyncCancellationToken = token;

			// Runs before ConnectToNewServer is awaited, so the queue is already populated.
			this.PopulateQueue();
			await this.ConnectToNewServer(ip, port, token);

			App.Engine.SyncClientStatusUpdate("Delta sync completed...");
		}

		private async Task<bool> CheckForNewMembers()
		{
			var clientLastReceivedModifiedDate = await Configuration.GetLastReceivedLedenDate();
			// With a stored date, only members changed after its Waarde are fetched; otherwise
			// every member is fetched, ordered by date.
			var memberChanges = clientLastReceivedModifiedDate != null
			                    ? await Databasehelper.Database.GetAllMembersChangedByDate(clientLastReceivedModifiedDate.Waarde)
			                    : await Databasehelper.Database.GetAllMembersChangedOrderByDate();
			var newMemberChanges = new List<MemberChangedDateResponse>();

			// No data retreived, but no error either
			if (memberChanges.Members == null)
			{
				return false;
			}

			// Check if there are members with "deleted" timestamp
			foreach (var member in memberChanges.Members)
			{
				// No timestamp
				if (member.Afgemeld_Tijd == null)
				{
					continue;
				}

				// Greater then received date
				try
				{
					// Without a stored date, every timestamped member qualifies; otherwise only
					// strictly later timestamps do, so an equal one is skipped.
					if (clientLastReceivedModifiedDate == null || member.Afgemeld_Tijd > clientLastReceivedModifiedDate.Waarde)
					{
						if (this._Log.IsEnabled(LogLevel.Information))
						{
							this._Log.LogInformation("New member found: {member_id}", member.Lid_NR);
						}
						newMemberChanges.Add(member);

						// Max of 10 in payload
						if (newMemberChanges.Count > 10)
						{
							var transferresultOne = await this.SendNewMembers(newMemberChanges.ToList());
							if (!transferresultOne)
							{
								return false;
							}

							newMemberChanges.Clear();
						}
					}
				}
				catch (Exception ex)
				{
					throw;
				}
			}

			// Sends the remainder, which is an empty list if nothing qualified or the last batch
			// was just flushed.
			var transferresultTwo = await this.SendNewMembers(newMemberChanges.ToList());
			if (!transferresultTwo)
			{
				return false;
			}

			return true;
		}
	}
}
