/*
 * Pulls table data from a sync host into the local SQLite database. Build reads connection
 * settings, prunes local attendance rows and queues one request per non-empty table, each built
 * with the communications password and the remote and local addresses. Run sends the queue through
 * SendDataToHost and closes the client after the timeout. OnMessageReceived accepts only messages
 * that contain that password and picks a branch by the Request name in the reply. Each branch
 * writes rows with insert-or-replace, may queue follow-up requests such as member or weapon file
 * downloads, and may advance App.Engine.SyncProgress; Build must fill the queue before Run sends
 * it.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoVex.Communication;
/// <summary>
/// This client will only send and receive changed records and not the entire table as this is a lot of data to send and receive and will be slow and not efficient.
/// The client will send the last changed date of each table to the host and the host will then send all the records that have been changed after that date.
/// The client will then update the local database with the changed records and update the last changed date of each table in the local database...
///</summary>

internal class DeltaSyncClient : SyncClient, IClient
{
	/// <summary>
	/// Prepares one sync pass: it loads connection settings, tidies local attendance rows and fills
	/// the send queue with one request per table, ending with SendUpdatesComplete. It sends nothing
	/// itself; Run drains the queue, and OnMessageReceived may append further requests while
	/// responses arrive.
	/// </summary>
	public async Task Build()
	{
        // Windows, Android and every other platform each read connection settings from their own
        // config serializer, and the same four values land in App.Engine.SQLSettings in all three
        // branches.
        if (!OperatingSystem.IsWindows())
        {
            if (!OperatingSystem.IsAndroid())
            {
                AppFileConfigSerializer afsm = new AppFileConfigSerializer();
                App.Engine.SQLSettings.NameHost = afsm._AppFileConfig.NameHost;
                App.Engine.SQLSettings.Username = afsm._AppFileConfig.Username;
                App.Engine.SQLSettings.Password = afsm._AppFileConfig.Password;
                App.Engine.SQLSettings.OnlyAllowLocalhost = afsm._AppFileConfig.OnlyAllowLocalhost;
            } else
            {
                AndroidFileConfigSerializer afsm = new AndroidFileConfigSerializer();
                App.Engine.SQLSettings.NameHost = afsm._AndroidFileConfig.NameHost;
                App.Engine.SQLSettings.Username = afsm._AndroidFileConfig.Username;
                App.Engine.SQLSettings.Password = afsm._AndroidFileConfig.Password;
                App.Engine.SQLSettings.OnlyAllowLocalhost = afsm._AndroidFileConfig.OnlyAllowLocalhost;
            }
        } else
        {
            WindowsFileConfigSerializer afsm = new WindowsFileConfigSerializer();
            App.Engine.SQLSettings.NameHost = afsm._WindowsFileConfigSerializer.NameHost;
            App.Engine.SQLSettings.Username = afsm._WindowsFileConfigSerializer.Username;
            App.Engine.SQLSettings.Password = afsm._WindowsFileConfigSerializer.Password;
            App.Engine.SQLSettings.OnlyAllowLocalhost = afsm._WindowsFileConfigSerializer.OnlyAllowLocalhost;
        }
		// Stored per-table change dates from earlier passes; GetMemberlastChangedDate responses
		// overwrite these rows by key.
		var memberLastChangedDateTable = await App.Sqlite.DatabaseConnection.Table<MemberChangedDateRequest>().ToListAsync();
		List<MemberChangedDateResponse> onlineMemberChangedDateList = new List<MemberChangedDateResponse>();
		List<MemberChangedDateRequest> localChangedMembers = new List<MemberChangedDateRequest>();
		// On a first run with no stored dates, a Members entry with DateTime.MinValue goes into
		// usedLocalList, a list kept outside this method.
		if (memberLastChangedDateTable.Count == 0)
		{
			usedLocalList.Add(new MemberChangedDateRequest()
			{
				TableName="Members",
				LastChangedDate=DateTime.MinValue
			});
		}
		// Queued before the table requests below; its response decides whether members, member
		// tags and member disciplines are fetched.
		AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "GetMemberlastChangedDate", Data = String.Empty, StatusMessage = "Leden overzicht..." }, true);

        // Attendance rows flagged Changed=1 are read into memory here; later steps keep using this
        // snapshot even after the database flags are reset.
        var delta = await App.Sqlite.DatabaseConnection.Table<Attendance>()
    .Where(x => x.Changed == 1)
    .ToListAsync();


        // Changed AttendanceHistory rows, also kept as a snapshot; the same list later supplies
        // the Id sent with GetAttendanceHistoryLastUpdate.
        var deltaHistory = await App.Sqlite.DatabaseConnection.Table<AttendanceHistory>()
    .Where(x => x.Changed == 1)
    .ToListAsync();

		// When the remote address is not this engine's own address, or the client is offline, the
		// Changed flags of the snapshot rows are cleared in the database. The in-memory delta list
		// still holds them, so the pruning loop below keeps those rows.
		if (_RemoteIP != App.Engine.IPAdress || !this.Online)
		{
			foreach (var d in delta)
			{
				await App.Sqlite.DatabaseConnection.QueryAsync<Attendance>("UPDATE Attendance SET Changed=0 WHERE Id=?", d.Id);
			}
		}

		var IsNewerRecords = await App.Sqlite.DatabaseConnection.Table<IsNewerRecordRequest>().ToListAsync();

		string IsNewerCheckTables = string.Empty;
		// Builds a comma-separated list of tables due for a check. Example: HoursBetweenChecks 24
		// and LastChecked 30 hours ago puts LastChecked before the cutoff of 24 hours ago, so the
		// table is listed; LastChecked 10 hours ago is not. With HoursBetweenChecks 0 any earlier
		// LastChecked qualifies.
		foreach (IsNewerRecordRequest inr in IsNewerRecords)
		{
			if (inr.LastChecked < DateTime.Now.AddHours(-inr.HoursBetweenChecks))
			{
				if (IsNewerCheckTables.Length > 0)
					IsNewerCheckTables += ",";

				IsNewerCheckTables += inr.TableName;
				// LastChecked is saved as soon as the table is listed, before any reply, so a
				// request that gets no answer still postpones the next check by a full interval.
				inr.LastChecked = DateTime.Now;
				await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(inr);
			}
		}


		// Skipped when no table is due, so GetIsNewerRecords is only sent with a non-empty list
		// such as "A,B".
		if (IsNewerCheckTables.Length > 0)
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "GetIsNewerRecords", Data = IsNewerCheckTables, StatusMessage = "Controle op database ophalen..." }, true);


		// Every local attendance row that is not in the Changed=1 snapshot is deleted, after
		// clearing the Changed flag on its matching snapshot history rows. Only attendance that
		// was flagged when Build started survives this step.
		var attendance = await App.Sqlite.DatabaseConnection.Table<Attendance>().ToListAsync();

		foreach (var a in attendance)
		{
			if (!delta.Where(x => x.Id == a.Id).Any())
			{
				// Any failure while clearing flags or deleting is swallowed, leaving that row in
				// place and moving on to the next one.
				try
				{
					foreach (var b in deltaHistory.Where(x => x.AttendanceId == a.Id))
					{
						// History flags are cleared before the attendance row itself is deleted,
						// so a failed delete can leave the history already unflagged.
						await App.Sqlite.DatabaseConnection.QueryAsync<AttendanceHistory>("UPDATE AttendanceHistory SET Changed=0 WHERE Id=?", b.Id);
					}
					await App.Sqlite.DatabaseConnection.DeleteAsync(a);
				}
				catch { }
			}
		}

		// Whole tables are read only to learn whether each has rows and the Id of its first row;
		// no ORDER BY is used, so the first row is whatever the query returns first.
		var caliber = await App.Sqlite.DatabaseConnection.Table<Caliber>().ToListAsync();
		var calibertypes = await App.Sqlite.DatabaseConnection.Table<CaliberTypes>().ToListAsync();
		var ammocat = await App.Sqlite.DatabaseConnection.Table<AmmunitionCategories>().ToListAsync();
		var ammunition = await App.Sqlite.DatabaseConnection.Table<Ammunition>().ToListAsync();
		var wallettransactionhistory = await App.Sqlite.DatabaseConnection.Table<WalletTransactionHistory>().ToListAsync();
		var salesdatahistory = await App.Sqlite.DatabaseConnection.Table<SalesDataHistory>().ToListAsync();
		var attenstat = await App.Sqlite.DatabaseConnection.Table<AttendanceStatusType>().ToListAsync();
		var membercats = await App.Sqlite.DatabaseConnection.Table<MemberCategories>().ToListAsync();
		var targets = await App.Sqlite.DatabaseConnection.Table<Target>().ToListAsync();
		var userroles = await App.Sqlite.DatabaseConnection.Table<UserRoles>().ToListAsync();
		var weaponcategory = await App.Sqlite.DatabaseConnection.Table<WeaponCategory>().ToListAsync();
		var weapontypes = await App.Sqlite.DatabaseConnection.Table<WeaponTypes>().ToListAsync();
		var usertagtypes = await App.Sqlite.DatabaseConnection.Table<UserTagTypes>().ToListAsync();
		var usertags = await App.Sqlite.DatabaseConnection.Table<UserTags>().ToListAsync();
		var weapons = await App.Sqlite.DatabaseConnection.Table<Weapons>().ToListAsync();
		var canteenitems = await App.Sqlite.DatabaseConnection.Table<CanteenItems>().ToListAsync();
		var weaponhandouthistory = await App.Sqlite.DatabaseConnection.Table<WeaponsHandoutHistory>().ToListAsync();
		var introduceesregister = await App.Sqlite.DatabaseConnection.Table<IntroduceeRegister>().ToListAsync();
		var icctypes = await App.Sqlite.DatabaseConnection.Table<SytarexTypes>().ToListAsync();
		var icccards = await App.Sqlite.DatabaseConnection.Table<SytarexCards>().ToListAsync();
		var iccresults = await App.Sqlite.DatabaseConnection.Table<SytarexResults>().ToListAsync();
		var settings = await App.Sqlite.DatabaseConnection.Table<Setting>().ToListAsync();
		var usersettings = await App.Sqlite.DatabaseConnection.Table<UserSettings>().ToListAsync();


		// Each table request below follows one pattern: it is queued only when the local table has
		// rows, and Data carries the first row's Id as text. An empty local table sends no
		// request, so its response branch never runs in that pass.
		if (caliber.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetCaliberLastUpdate",
				Data = caliber[0].Id.ToString(),
				StatusMessage = "Kaliber overzicht..."
			}, true);
		}
		if (calibertypes.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetCaliberTypesLastUpdate",
				Data = calibertypes[0].Id.ToString(),
				StatusMessage = "Kaliber type overzicht..."
			}, true);
		}
		if (ammocat.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetAmmunitionCategoriesLastUpdate",
				Data = ammocat[0].Id.ToString(),
				StatusMessage = "Overzicht ammunitie categorieën..."
			}, true);
		}
		if (ammunition.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWeaponAmmunitionLastUpdate",
				Data = ammunition[0].Id.ToString(),
				StatusMessage = "Ammunitie overzicht..."
			}, true);
		}
		if (wallettransactionhistory.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWalletTransactionHistoryLastUpdate",
				Data = wallettransactionhistory[0].Id.ToString(),
				StatusMessage = "Wallet transactieoverzicht..."
			}, true);
		}
		if (salesdatahistory.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetSalesDataHistoryLastUpdate",
				Data = salesdatahistory[0].Id.ToString(),
				StatusMessage = "Verkoop historie overzicht..."
			}, true);
		}
		// Uses the Changed=1 history snapshot rather than the whole AttendanceHistory table, so
		// this request is sent only when some history row was flagged when Build read it.
		if (deltaHistory.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetAttendanceHistoryLastUpdate",
				Data = deltaHistory[0].Id.ToString(),
				StatusMessage = "Afschrijvingshistorie overzicht..."
			}, true);
		}
		if (attenstat.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetAttendanceStatusTypesLastUpdate",
				Data = attenstat[0].Id.ToString(),
				StatusMessage = "Status overzicht van afschrijvingen..."
			}, true);
		}
		if(membercats.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetMemberCategoriesLastUpdate",
				Data = membercats[0].Id.ToString(),
				StatusMessage = "Lid categorieën overzicht..."
			}, true);
		}
		if (targets.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetTargetLastUpdate",
				Data = targets[0].Id.ToString(),
				StatusMessage = "Plaatje overzicht..."
			}, true);
		}
		if(userroles.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetUserRolesLastUpdate",
				Data = userroles[0].Id.ToString(),
				StatusMessage = "Rollen overzicht..."
			}, true);
		}
		if (weaponcategory.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWeaponCategoryLastUpdate",
				Data = weaponcategory[0].Id.ToString(),
				StatusMessage = "Wapen categorie overzicht..."
			}, true);
		}
		if (weapontypes.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWeaponTypesLastUpdate",
				Data = weapontypes[0].Id.ToString(),
				StatusMessage = "Wapen types overzicht..."
			}, true);
		}
		if(usertagtypes.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetUserTagTypesLastUpdate",
				Data = usertagtypes[0].Id.ToString(),
				StatusMessage = "Gebruikers tag type overzicht..."
			}, true);
		}
		if(usertags.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetUserTagsLastUpdate",
				Data = usertags[0].Id.ToString(),
				StatusMessage = "Gebruikers tag overzicht..."
			}, true);
		}
		if(weapons.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWeaponsLastUpdate",
				Data = weapons[0].Id.ToString(),
				StatusMessage = "Wapen list overzicht..."
			}, true);
		}
		if(canteenitems.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetCanteenItemsLastUpdate",
				Data = canteenitems[0].Id.ToString(),
				StatusMessage = "Kantine lijst overzicht..."
			}, true);
		}
		
		if(weaponhandouthistory.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetWeaponHandoutHistoryLastUpdate",
				Data = weaponhandouthistory[0].Id.ToString(),
				StatusMessage = "Geschiedenis van gebruikte wapens overzicht..."
			}, true);
		}
		// Sent under the same condition and with the same Request and Data as the user tag request
		// queued above.
		if(usertags.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetUserTagsLastUpdate",
				Data = usertags[0].Id.ToString(),
				StatusMessage = "Gebruikers tags overzicht..."
			}, true);
		}
		if(introduceesregister.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetIntroduceesregisterLastUpdate",
				Data = introduceesregister[0].Id.ToString(),
				StatusMessage = "Introductie leden lijst overzicht..."
			}, true);
		}
		if(icctypes.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetSytarexTypesLastUpdate",
				Data = icctypes[0].Id.ToString(),
				StatusMessage = "SYTAREX type overzicht..."
			}, true);
		}
		if(icccards.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetSytarexCardsLastUpdate",
				Data = icccards[0].Id.ToString(),
				StatusMessage = "SYTAREX kaart overzicht..."
			}, true);
		}
		if(iccresults.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetSytarexResultsLastUpdate",
				Data = iccresults[0].Id.ToString(),
				StatusMessage = "SYTAREX resultaten overzicht..."
			}, true);
		}
		if(settings.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetSettingsLastUpdate",
				Data = settings[0].Id.ToString(),
				StatusMessage = "Applicatie instellingen overzicht..."
			}, true);
		}
		if(usersettings.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetUserSettingsLastUpdate",
				Data = usersettings[0].Id.ToString(),
				StatusMessage = "Persoonlijke instellingen overzicht..."
			}, true);
		}
		
		// Match results are only requested while DatabaseCheck holds fix error messages.
		if (App.Engine.DatabaseCheck.FixErrorMessages.Count > 0)
		{
			AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
			{
				Request = "GetLastMatchResults",
				StatusMessage = "Nummercontrole overzicht..."
			}, true);
		}

		// Queued after every request this method adds; requests added later by response handlers
		// land after it, and its own response branch takes no action.
		AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
		{
			Request = "SendUpdatesComplete",
			Data = String.Empty,
			StatusMessage = ""
		}, true);
	}

	/// <summary>
	/// Tells whether fileName, appended to baseFolder, still resolves inside baseFolder after
	/// full-path normalisation; any exception during resolution yields false. Example: base
	/// "/res/ServerData/WeaponImages/" with "../x.zip" resolves to "/res/ServerData/x.zip", which
	/// lacks the root prefix, so the result is false.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string fileName)
	{
		try
		{
			string root = Path.GetFullPath(baseFolder);
			// Plain string concatenation with no separator inserted, so baseFolder needs its
			// trailing slash for the name to become a child path. An empty fileName resolves to
			// the root itself and returns true.
			string target = Path.GetFullPath(baseFolder + fileName);
			// Ordinal comparison is case-sensitive, so a target that differs from the root only in
			// letter case returns false.
			return target.StartsWith(root, StringComparison.Ordinal);
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Sends queued requests to the host once per call, then closes the client once the elapsed
	/// timer reaches the configured maximum.
	/// </summary>
	public async Task Run()
	{
		try
		{
			// Send failures are swallowed so the timeout check below still runs on every call.
			await SendDataToHost(this, false);
		}
		catch (Exception ex)
		{
		}
		if (_TimerElapsedTime >= ClientConfiguration.MaxTimeoutBeforeClose)
		{
			CloseClient();
		}
	}

    /// <summary>
    //// Gets triggerd when the message has been send to the connected host.
    /// </summary>
    internal override void OnMessageSent(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Gets triggerd when a message from the connected host is received.
    /// </summary>
    internal async override void OnMessageReceived(object sender, EventArgs e)
    {
        // The debug line strips the communications password out of the message when one is set.
        Debug.WriteLine("Bericht terug van server : " + (string.IsNullOrEmpty(App.Engine.CommunicationsPassword) ? _Message : _Message.Replace(App.Engine.CommunicationsPassword, "")));
        // The password is a marker every accepted message must contain; messages without it only
        // reset IsHandlingNewMessage. With an empty password, Contains returns true for every
        // message.
        if (_Message.Contains(App.Engine.CommunicationsPassword))
        {
            if (!string.IsNullOrEmpty(App.Engine.CommunicationsPassword))
                _Message = _Message.Replace(App.Engine.CommunicationsPassword, "");

			// Raised for the duration of handling; the finally block clears it again even when
			// parsing or a database call throws.
			IsHandlingNewMessage = true;
			try
			{
			// A message that held only the password is empty after stripping and is ignored.
			if (_Message.Length > 0)
			{
				// JObject.Parse throws on text that is not a JSON object; nothing here catches it,
				// and the finally block still runs.
				JObject result = JObject.Parse(_Message);

				// The JSON is read twice: into ResultValue for the Request name that selects a
				// branch, and through JsonValueFinder.GetResult for the payload each branch
				// deserializes.
				ResultValue Connection = JsonConvert.DeserializeObject<ResultValue>(result.ToString());
				string ReceivedMsg = JsonValueFinder.GetResult(result);

				Debug.WriteLine("Ontvangen gegevens : " + Connection.Request);

				// Branches match the exact, case-sensitive Request string the request was queued
				// with in Build or by an earlier response.
				if (Connection.Request == "SendUpdatesComplete")
				{

				}
				else if (Connection.Request == "GetMemberlastChangedDate")
				{
					// The server's list of per-table change dates; each usable entry replaces the
					// local row with the same key before it is compared.
					onlineMemberChangedDateList = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(JsonValueFinder.GetResult(result));
					List<MemberChangedDateResponse> updatedMemberList = new List<MemberChangedDateResponse>();

					foreach (MemberChangedDateResponse mcd in onlineMemberChangedDateList)
					{
						// Entries whose date is missing or DateTime.MinValue are skipped entirely,
						// so they neither overwrite the stored date nor queue a follow-up request.
						if (mcd.LastChanged != null && mcd.LastChanged != DateTime.Parse("0001-01-01T00:00:00") && mcd.LastChanged != DateTime.MinValue)
						{
							MemberChangedDateRequest mcr = new MemberChangedDateRequest() { LastChangedDate = mcd.LastChanged, TableName = mcd.TableName, Id = mcd.Id };
							// The stored date row is read before the new one replaces it, so the
							// comparison below uses the earlier local date.
							List<MemberChangedDateRequest> localCMemberList = await App.Sqlite.DatabaseConnection.QueryAsync<MemberChangedDateRequest>("SELECT * FROM MemberChangedDateRequest WHERE TableName=?", mcd.TableName);
							// Stored before the follow-up request is queued, so the local date
							// advances to the server's even if the GetMembersWhere reply never
							// arrives.
							int i = await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(mcr);

							// Only Members, MemberTags and MemberDisciplines lead to requests;
							// other table names are just stored. Members are fetched only when
							// IsNewer agrees, the other two in full whenever their entry has a
							// usable date.
							if (mcr.TableName.Equals("Members"))
							{
								List<MemberChangedDateRequest> memberList = await App.Sqlite.DatabaseConnection.QueryAsync<MemberChangedDateRequest>("SELECT * FROM MemberChangedDateRequest WHERE TableName=?", mcd.TableName);

								// With no earlier row for Members, a placeholder with
								// LastChangedDate MinValue stands in, so the comparison treats the
								// local copy as never synced.
								if (localCMemberList.Count == 0)
									localCMemberList.Add(new MemberChangedDateRequest() { TableName = mcd.TableName, LastChangedDate = DateTime.MinValue });
								
								var onlineLastChanged = mcd.LastChanged != null ? mcd.LastChanged : DateTime.MinValue;
								// A stored date earlier than InitialLastDate is discarded as
								// MinValue. Example: if InitialLastDate is later than the stored
								// LastChangedDate, the local date compared below becomes MinValue.
								var localLastChanged = localCMemberList[0].LastChangedDate >= localCMemberList[0].InitialLastDate ? localCMemberList[0].LastChangedDate : DateTime.MinValue;
								
								if (IsNewer(onlineLastChanged, localLastChanged))
								{
									// The first filter compares LastChanged with the raw stored
									// date using MoreThanOrTimesOf, not with localLastChanged, so
									// a date discarded above still appears here; MinValue is
									// replaced by the text "0001-01-01T00:00:00". The second
									// compares LastChanged with InitialLastDate using MoreThan.
									FilterDefinition fdLastChanged = new FilterDefinition() { FilterLabelName = "LastChanged", FilterValue = localCMemberList[0].LastChangedDate != DateTime.MinValue ? localCMemberList[0].LastChangedDate : "0001-01-01T00:00:00", FilterCondition = MysqlFilterConditions.MoreThanOrTimesOf };
									List<FilterDefinition> fdLastchangedList = new List<FilterDefinition>() { fdLastChanged };
									FilterDefinition initialLastChanged = new FilterDefinition() { FilterLabelName = "LastChanged", FilterValue = localCMemberList[0].InitialLastDate, FilterCondition = MysqlFilterConditions.MoreThan };
									List<FilterDefinition> initialLastchangedList = new List<FilterDefinition>() { initialLastChanged };

									AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
									{
										Request = "GetMembersWhere",
										DataFilterDefinition = fdLastchangedList,
										DataFilterDefinition2 = initialLastchangedList,
										StatusMessage = "Leden overzicht..."
									}, true);
								}

								// SyncProgress is set to a fixed step (5, 6 or 8) per table name
								// when its entry is processed, not when its data arrives.
								App.Engine.SyncProgress = 5;

							} else if (mcr.TableName.Equals("MemberTags"))
							{
								AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
								{
									Request = "GetAllMemberTags",
									Data = String.Empty,
									StatusMessage = "Leden tag overzicht..."
								}, true);
								App.Engine.SyncProgress = 6;
							}
							else if (mcr.TableName.Equals("MemberDisciplines"))
							{
								AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
								{
									Request = "GetMemberDisciplines",
									Data = String.Empty,
									StatusMessage = "Leden disciplines overzicht..."
								}, true);
								App.Engine.SyncProgress = 8;
							}
						}
					}
				} else if(Connection.Request == "GetMembersWhere")
				{
					List<Members> MemberList = JsonConvert.DeserializeObject<List<Members>>(JsonValueFinder.GetResult(result));
					// Received members are inserted or replaced by key. Local members missing
					// from the response are kept.
					foreach (Members m in MemberList)
					{
						await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(m);
					}

				} else if (Connection.Request == "GetIsNewerRecords")
				{
					// Tables the server reports here are cleared locally, but only if the name
					// also appears in MemberChangedDateRequest; that lookup limits which tables
					// the DELETE can reach.
					isNewerRecordsResponses = JsonConvert.DeserializeObject<List<IsNewerRecordResponse>>(JsonValueFinder.GetResult(result));

					List<MemberChangedDateRequest> mcrList = await App.Sqlite.DatabaseConnection.Table<MemberChangedDateRequest>().ToListAsync();
					List<MemberChangedDateRequest> changedList = new List<MemberChangedDateRequest>();

					foreach (IsNewerRecordResponse inrr in isNewerRecordsResponses)
					{
						MemberChangedDateRequest mcrMatch = mcrList.Where(x=>x.TableName.Equals(inrr.TableName)).FirstOrDefault();

						if(mcrMatch != null)
						{
							// Removes every row of the named table. The name is wrapped in double
							// quotes with inner quotes doubled, the SQLite form for a quoted
							// identifier.
							await App.Sqlite.DatabaseConnection.ExecuteAsync("DELETE FROM \"" + mcrMatch.TableName.Replace("\"", "\"\"") + "\"");
						}
					}
				}
				else if (Connection.Request == "GetAttendanceLastUpdate")
				{
					// Responses to per-table requests follow one pattern: deserialize the payload
					// into a field list and insert or replace each row by primary key. Rows
					// missing from the payload are never deleted here.
					attendanceList = JsonConvert.DeserializeObject<List<Attendance>>(JsonValueFinder.GetResult(result));

					// Attendance and attendance history set SyncProgress to 51 and 52 once their
					// rows are written.
					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(attendanceList);
					App.Engine.SyncProgress = 51;
				}
				else if (Connection.Request == "GetCaliberLastUpdate")
				{
					caliberList = JsonConvert.DeserializeObject<List<Caliber>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(caliberList);
				}
				else if (Connection.Request == "GetCaliberTypesLastUpdate")
				{
					calibertypesList = JsonConvert.DeserializeObject<List<CaliberTypes>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(calibertypesList);
				}
				else if (Connection.Request == "GetAmmunitionCategoriesLastUpdate")
				{
					ammunitioncategoriesList = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(ammunitioncategoriesList);
				}
				else if (Connection.Request == "GetWeaponAmmunitionLastUpdate")
				{
					ammunitionList = JsonConvert.DeserializeObject<List<Ammunition>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(ammunitionList);
				}
				else if (Connection.Request == "GetWalletTransactionHistoryLastUpdate")
				{
					walletTransactionHistoryList = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(walletTransactionHistoryList);
				}
				else if (Connection.Request == "GetSalesDataHistoryLastUpdate")
				{
					salesDataHistoryList = JsonConvert.DeserializeObject<List<SalesDataHistory>>(JsonValueFinder.GetResult(result));


					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(salesDataHistoryList);
				}
				else if (Connection.Request == "GetAttendanceHistoryLastUpdate")
				{
					attendanceHistoryList = JsonConvert.DeserializeObject<List<AttendanceHistory>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(attendanceHistoryList);
					App.Engine.SyncProgress = 52;
				}
				else if (Connection.Request == "GetAttendanceStatusTypesLastUpdate")
				{
					attendanceStatusTypesList = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(attendanceStatusTypesList);
				}
				else if (Connection.Request == "GetMemberCategoriesLastUpdate")
				{
					memberCategoriesList = JsonConvert.DeserializeObject<List<MemberCategories>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(memberCategoriesList);
				}
				else if (Connection.Request == "GetTargetLastUpdate")
				{
					targetsList = JsonConvert.DeserializeObject<List<Target>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(targetsList);
				}
				else if (Connection.Request == "GetUserRolesLastUpdate")
				{
					userRolesList = JsonConvert.DeserializeObject<List<UserRoles>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(userRolesList);
				}
				else if (Connection.Request == "GetWeaponCategoryLastUpdate")
				{
					weaponCategoryList = JsonConvert.DeserializeObject<List<WeaponCategory>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(weaponCategoryList);
				}
				else if (Connection.Request == "GetWeaponTypesLastUpdate")
				{
					weaponTypesList = JsonConvert.DeserializeObject<List<WeaponTypes>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(weaponTypesList);
				}
				else if (Connection.Request == "GetUserTagTypesLastUpdate")
				{
					userTagTypesList = JsonConvert.DeserializeObject<List<UserTagTypes>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(userTagTypesList);
				}
				else if (Connection.Request == "GetUserTagsLastUpdate")
				{
					userTagsList = JsonConvert.DeserializeObject<List<UserTags>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(userTagsList);
				}
				else if (Connection.Request == "GetWeaponsLastUpdate")
				{
					weaponsList = JsonConvert.DeserializeObject<List<Weapons>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(weaponsList);

					// After the weapon rows are saved, each weapon can queue up to two more
					// requests carrying its Id, one for its image and one for its copy paper;
					// GetFile decides for each file.
					foreach (Weapons w in weaponsList)
					{
						if(GetFile(w.Image))
                            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "GetWeaponImage", Data = w.Id.ToString(), StatusMessage = "Wapen afbeeldingen overzicht..." }, true);
						if(GetFile(w.CopyPaper))
                            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "GetWeaponCopyPapers", Data = w.Id.ToString(), StatusMessage = "Wapen documenten overzicht..." }, true);
                    }
                    App.Engine.SyncProgress = 60;
				}
				else if (Connection.Request == "GetWeaponImage")
				{
					// Only the first element of the response is read; an empty list throws here,
					// which leaves this method, and the finally block still clears the flag.
					List<SaveWeaponResponse> swResponse = JsonConvert.DeserializeObject<List<SaveWeaponResponse>>(JsonValueFinder.GetResult(result));
					// Compared in lower case, so "FAILED" and "Failed" also stop the extraction.
					if(swResponse[0].Response.ToLower() != "failed")
					{
						// Extraction depends on the ServerData/InstructionLocations folder
						// existing under ResourcesLocation.
						if (Directory.Exists(App.Engine.ResourcesLocation + "ServerData/InstructionLocations/"))
						{
							StorageMedia unarchive = new StorageMedia();

							// The file name from the response must resolve inside WeaponImages or
							// nothing is written. The archive bytes come from
							// App.Engine._BytesToUnCompress, not from this message.
							if (IsInsideFolder(App.Engine.ResourcesLocation + "ServerData/WeaponImages/", swResponse[0].FileName))
								unarchive.ExtractZipFile(App.Engine._BytesToUnCompress, "/ServerData/WeaponImages/" + swResponse[0].FileName, App.Engine.ResourcesLocation);
						}
					}
				}
				else if (Connection.Request == "GetWeaponCopyPapers")
				{
					// Same steps as the image branch, with the file name checked against and
					// extracted into WeaponCopyPapers.
					List<SaveWeaponResponse> swResponse = JsonConvert.DeserializeObject<List<SaveWeaponResponse>>(JsonValueFinder.GetResult(result));
					if(swResponse[0].Response.ToLower() != "failed")
					{
						if (Directory.Exists(App.Engine.ResourcesLocation + "ServerData/InstructionLocations/"))
						{
							StorageMedia unarchive = new StorageMedia();

							if (IsInsideFolder(App.Engine.ResourcesLocation + "ServerData/WeaponCopyPapers/", swResponse[0].FileName))
								unarchive.ExtractZipFile(App.Engine._BytesToUnCompress, "/ServerData/WeaponCopyPapers/" + swResponse[0].FileName, App.Engine.ResourcesLocation);
						}
					}
				}
				else if (Connection.Request == "GetCanteenItemsLastUpdate")
				{
					canteenitemslist = JsonConvert.DeserializeObject<List<CanteenItems>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(canteenitemslist);
				}
				else if (Connection.Request == "GetWeaponHandoutHistoryLastUpdate")
				{
					weaponshandouthistorylist = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(weaponshandouthistorylist);
				}
				else if (Connection.Request == "GetIntroduceesregisterLastUpdate")
				{
					introduceesregisterlist = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(introduceesregisterlist);
				}
				else if (Connection.Request == "GetSytarexTypesLastUpdate")
				{
					sytarexTypesList = JsonConvert.DeserializeObject<List<SytarexTypes>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(sytarexTypesList);
				}
				else if (Connection.Request == "GetSytarexCardsLastUpdate")
				{
					sytarexCardsList = JsonConvert.DeserializeObject<List<SytarexCards>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(sytarexCardsList);
				}
				else if (Connection.Request == "GetSytarexResultsLastUpdate")
				{
					sytarexResultsList = JsonConvert.DeserializeObject<List<SytarexResults>>(JsonValueFinder.GetResult(result));

					// Sytarex results are written one row per call rather than with
					// InsertOrReplaceAllAsync.
					foreach(SytarexResults icr in sytarexResultsList)
					{
						await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(icr);
					}
				}
				else if (Connection.Request == "GetSettingsLastUpdate")
				{
					settingsList = JsonConvert.DeserializeObject<List<Setting>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(settingsList);
				}
				else if (Connection.Request == "GetUserSettingsLastUpdate")
				{
					userSettingsList = JsonConvert.DeserializeObject<List<UserSettings>>(JsonValueFinder.GetResult(result));

					await App.Sqlite.DatabaseConnection.InsertOrReplaceAllAsync(userSettingsList);
				}
				else if (Connection.Request == "GetLastMatchResults")
				{
					// A null payload skips the loop and leaves SyncProgress unchanged.
					lastMatchResultList = JsonConvert.DeserializeObject<List<LastMatchResult>>(JsonValueFinder.GetResult(result));
					if(lastMatchResultList != null)
					{
						foreach (var l in lastMatchResultList)
						{
							// AttendanceMatched records, by attendance Id, which results have been
							// applied; a result whose attendance already has an entry is ignored,
							// so each attendance keeps the first result received.
							List<AttendanceMatched> attendancematch = await App.Sqlite.DatabaseConnection.Table<AttendanceMatched>().Where(x => x.Id == l.AttendanceId).ToListAsync();

							if (attendancematch.Count <= 0)
							{
								await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(l);
								// The marker row is written after the result, with Checked set to
								// the current local time.
								AttendanceMatched tmp = new AttendanceMatched();
								tmp.Id = l.AttendanceId;
								tmp.Checked = DateTime.Now;
								await App.Sqlite.DatabaseConnection.InsertOrReplaceAsync(tmp);
							}
						}
						// Set to 70 once after the loop, even when no new result was stored.
						App.Engine.SyncProgress = 70;
					}
				}

				// Cleared here and again in finally; either way the flag is false once handling
				// ends.
				IsHandlingNewMessage = false;
			}
			}
			finally
			{
				IsHandlingNewMessage = false;
			}
		}
		else {
			// Messages without the password reach only this line.
			IsHandlingNewMessage = false;
		}
    }
}
