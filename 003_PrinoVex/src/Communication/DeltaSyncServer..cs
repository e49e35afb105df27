/*
 * Routes each raw JSON message from a connected client by first trying to read it as a
 * ClientServerRequest and, only if that throws, as a RequestDataPackage. Data packages go into the
 * shared results list, capped at 50 entries. A LastData package replaces LastData on the main
 * thread, and an ARV_D_ acknowledgement carrying its hashed RequestID is then sent back. Requests
 * pass two identical name checks; any name outside the list gets a failure reply plus a server
 * stop and restart on the main thread. Accepted names reach the final switch, where each case
 * reads or writes through has_database_service and replies through Server_Send on the topic
 * Response_ plus the request name.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Text;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
	/// <summary>
	/// Running count of data packages handled: it rises by one per package and is shown through the
	/// space text.
	/// </summary>
	int total = 0;
	bool error = false;


	/// <summary>
	/// result.Item1 holds the raw JSON text. Nearly every failure inside a case is caught and
	/// dropped, so the client gets no reply when parsing, the database call or the send throws.
	/// </summary>
	private async Task ProcessRequest((string, bool) result)
	{

		// Set only when the text cannot be read as a ClientServerRequest, and it sends the message
		// down the data-package branch instead of the request switches.
		bool svdley = false;

		

		// Stays null when parsing throws, which is why the error reply in the data-package branch
		// reads it through null-conditional access.
		Models.ClientServerRequest msg = null;

		try
		{
			// Only a thrown exception diverts the message; a parse that succeeds, even with empty
			// fields, continues to the request switches below.
			msg = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest>(result.Item1);
			
		}
		catch (Exception ex)
		{

			// The exception itself is discarded; only the flag carries the outcome forward.
			svdley =true;
		}


        if (svdley)
        {
            try
            {
            	// Second attempt on the same text. If this parse or any later step in the block
            	// throws, the catch below echoes the raw text back instead.
            	RequestDataPackage msgData = JsonConvert.DeserializeObject<RequestDataPackage>(result.Item1);

				// results keeps packages in arrival order. Adding before trimming means the list
				// briefly holds 51 entries, so the 51st package evicts the one at index 0.
				results.Add(msgData);
				msgData.SendTime = DateTime.Now;

				// Caps the history at 50 by dropping the oldest entry once the count goes over.
				if(results.Count > 50)
				{
					results.RemoveAt(0);
				}



				// Only a LastData request changes state here; a package with any other request
				// name is still counted, announced and acknowledged below.
				switch (msgData.Request)
				{
					case "LastData":
						// LastData and lastDataChecked are changed on the main thread. Awaiting
						// the call makes the acknowledgement below read the RequestID set here.
						await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
						{

							LastData = msgData;
							lastDataChecked = false;
							// RequestID comes from a hash of the package's Data text made
							// non-negative, so two packages with the same Data get the same ID.
							LastData.RequestID = Math.Abs(cryptHelper.HashString(msgData.Data.ToString()));


						});
						

						break;
				}

				total++;
				// The text always shows the running package count from total.
				space = $"{total} chars in the package";
				ushScreenUpdates++;

				// Called with null, which under the INotifyPropertyChanged convention signals that
				// every property changed, so bound views refresh all values.
				OnPropertyChange(null);

				// The first package marks the client as connected; nothing in this method sets the
				// flag back to false.
				if (isConnectedToClient == false)
				{
					isConnectedToClient = true;
				}


				// Always uses the LastData topic and LastData's current ID, even when this package
				// asked for something else. If LastData is still null, this throws and the catch
				// sends the echo reply instead.
				await Server_Send($"ARV_D_{LastData.RequestID}", $"LastData");
				return;
			}
			catch (Exception ex)
			{
				// Neither parse produced msg here, so RequestID is null and the topic is just
				// Response_. The unparsed text goes back wrapped in a one-element JSON array, e.g.
				// ["..."].
				await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg?.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(new List<object>(){ result.Item1}) }), $"Response_{msg?.Request}");

				
				return;
			}
        }

		// First name check: a request outside these cases gets a failure reply and a server
		// restart, and the method returns before any database work.
		try
		{

			switch (msg.Request)
			{
				case "GetUserRoles":
				case "GetCategories":
				case "GetCalibers":
				case "GetCaliberTypes":
				case "GetAmmo":
				case "GetWeapons":
				case "GetWeaponHandoutHistory":
				case "GetWeaponCategories":
				case "GetWeaponsTypes":
				case "GetTargets":
				case "GetAttendances":
				case "GetAttendancesHistory":
				case "GetSalesHistory":
				case "GetWalletHistory":
				case "GetAmmunitionCategories":

				case "GetCanteenList":

				case "GetIntroduceeRegister":

				case "GetSytarexTypes":

				case "GetSytarexResults":

				case "GetSytarexCards":
				case "GetUserTags":
				case "GetUserSettings":
				case "GetUserTagTypes":
				case "GetSettings":


				case "GetAttendancesStatusType":
					// The raw text is logged only when Debug is enabled, so the interpolated
					// string is not built otherwise.
					if (_Log.IsEnabled(LogLevel.Debug))
						_Log.LogDebug($"Processing command: {result.Item1}");
					break;
				default:

					// Uses Send rather than Server_Send, and the failure RequestID carries the
					// whole raw request text.
					Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Failed - unknown command: {result.Item1}", Data = string.Empty }), $"Response_{msg.Request}");

					// StopServer then StartServer run in that order on the main thread, so the
					// server is restarted after an unrecognised request.
					await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
					{

						StopServer();
						StartServer();
					});
					msg = null;
					return;
			}
		}
		catch (Exception ex)
		{


		}
		// Second pass over the same list; here the failure RequestID names only the request, not
		// the full text.
		try
		{

			switch (msg.Request)
			{
				case "GetUserRoles":
				case "GetCategories":
				case "GetCalibers":
				case "GetCaliberTypes":
				case "GetAmmo":
				case "GetWeapons":
				case "GetWeaponHandoutHistory":
				case "GetWeaponCategories":
				case "GetWeaponsTypes":
				case "GetTargets":
				case "GetAttendances":
				case "GetAttendancesHistory":
				case "GetSalesHistory":
				case "GetWalletHistory":
				case "GetAmmunitionCategories":

				case "GetCanteenList":

				case "GetIntroduceeRegister":

				case "GetSytarexTypes":

				case "GetSytarexResults":

				case "GetSytarexCards":
				case "GetUserTags":
				case "GetUserSettings":
				case "GetUserTagTypes":
				case "GetSettings":
				case "GetAttendancesStatusType":
					break;
				default:
					Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Failed - unknown command: {msg.Request}", Data = string.Empty }), $"Response_{msg.Request}");

					await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
					{
						StopServer();
						StartServer();
					});
					msg = null;
					return;
			}
		}
		catch (Exception ex)
		{

		}


		// Read cases fetch a whole table and return it as a JSON string inside Data, echoing the
		// client's RequestID so the reply can be matched. Write cases parse msg.Data, normalise
		// times with ParseTimesOnImport, then save.
		switch (msg.Request)
        {

			
			case "GetWalletHistory":
				try
				{

					// Data is JSON nested inside the JSON envelope, so the client decodes twice;
					// an empty table serialises to "[]".
					List<WalletTransactionHistory> data = await has_database_service.GetAllWalletTransactionHistoriesAsync();


					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data)}), $"Response_{msg.Request}");
				
				}
				catch (Exception ex)
				{
				// Silent fail
				}
				break;

			case "GetSalesHistory":
				try
				{

					List<SalesDataHistory> data = await has_database_service.GetAllSalesHistoriesAsync();

					Console.WriteLine($"GetSalesHistory");
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail

				}
				break;
			case "GetAttendancesHistory":
				try
				{

					List<AttendanceHistory> data = await has_database_service.GetAllAttendanceHistoriesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetAttendances":
				try
				{

					List<Attendance> data = await has_database_service.GetAllAttendancesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "ServerRemoveAttendance":
				try
				{
					// One payload bundles the attendance, changed member data, sales, wallet
					// change and pay-in/out so a single request updates them together.
					ClientServerRequest.AttendanceRemovalRequest data = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest.AttendanceRemovalRequest>(msg.Data.ToString());
					data.Attendance.ParseTimesOnImport();

					// Deletion runs before SaveAttendanceChange. The delete result ds goes into
					// Data and the save result sds into RequestID, so this reply does not echo the
					// client's RequestID.
					int ds = await has_database_service.DeleteAttendanceEntriesAsync(data.Attendance);

					data.ChangedShootereData.ParseTimesOnImport();

					// The attendance is passed again as the last argument only when AddFail is
					// set; otherwise that argument is null.
					var sds = await has_database_service.SaveAttendanceChange(data.ChangedShootereData, data.Attendance, data.SalesData,
						data.WalletTransactionHistoryChange, data.PayInOut, (data.AddFail ? data.Attendance : null));
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"{sds}", Data = Newtonsoft.Json.JsonConvert.SerializeObject(ds) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "AddParticipation":
				try
				{
					// Reuses the removal payload type but skips the delete step and only saves the
					// change.
					ClientServerRequest.AttendanceRemovalRequest data = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest.AttendanceRemovalRequest>(msg.Data.ToString());
					data.Attendance.ParseTimesOnImport();

					data.ChangedShootereData.ParseTimesOnImport();

					int ds = await has_database_service.SaveAttendanceChange(data.ChangedShootereData, data.Attendance, data.SalesData,
						data.WalletTransactionHistoryChange, data.PayInOut, (data.AddFail ? data.Attendance : null));
					// RequestID is empty here, so only the topic and the returned count identify
					// what this reply answers.
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"", Data = Newtonsoft.Json.JsonConvert.SerializeObject(ds) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetWeaponsTypes":
				try
				{

					List<WeaponTypes> data = await has_database_service.GetAllWeaponTypesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex) 
				{
					// Silent fail
				}
				break;
			case "SaveWeapon":
				try
				{
					// Handles one Weapons object: its times are parsed and it is saved, and the
					// integer result is returned as Data.
					Weapons weapon = Newtonsoft.Json.JsonConvert.DeserializeObject<Weapons>(msg.Data.ToString());

					weapon.ParseTimesOnImport();
					int data = await has_database_service.SaveWeaponsAsync(weapon);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveAttendance":
				try
				{
					// Replies with empty Data without touching the database; the client only gets
					// its RequestID back.
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = "" }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveIntroduceeRegisterItem":
				try
				{
					IntroduceeRegister data = Newtonsoft.Json.JsonConvert.DeserializeObject<IntroduceeRegister>(msg.Data.ToString());
					data.ParseTimesOnImport();
					// Both selection collections are emptied first, so the save receives no tags
					// or categories whatever the client sent.
					data.SelectedUserTags.Clear();
					data.SelectedMemberCategories.Clear();

					int ds = await has_database_service.SaveIntroduceeRegisterFullAsync(data);
					// The save result goes into RequestID and Data stays empty.
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"{ds}", Data = "" }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveIntroduceeRegister":
				try
				{

					// Same clearing as the single-item case, applied to every entry before one
					// bulk save; an empty list still calls the save.
					List<IntroduceeRegister> data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntroduceeRegister>>(msg.Data.ToString());
					foreach (IntroduceeRegister item in data)
					{
						item.ParseTimesOnImport();
						item.SelectedUserTags.Clear();
						item.SelectedMemberCategories.Clear();
					}
					int ds = await has_database_service.SaveIntroduceeRegisterAsync(data);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"{ds}", Data = "" }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "DeleteWeaponsEntry":
				try
				{
					// Shares DeleteWeaponEntryAsync with DeleteWeapon and returns its integer
					// result the same way.
					Weapons weapon = Newtonsoft.Json.JsonConvert.DeserializeObject<Weapons>(msg.Data.ToString());

					weapon.ParseTimesOnImport();
					int data = await has_database_service.DeleteWeaponEntryAsync(weapon);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "DeleteAttendance":
				try
				{
					// Like SaveAttendance, this case only echoes the RequestID with empty Data.
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = "" }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveWalletHistory":
				try
				{
					// Saved without any reply, so the client gets no response for this request.
					List<WalletTransactionHistory> data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(msg.Data.ToString());
					foreach (WalletTransactionHistory sdata in data)
					{
						sdata.ParseTimesOnImport();
					}
					int ds = await has_database_service.SaveWalletTransactionHistoryAsync(data);

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveCanteenSaleRegister":
				try
				{
					// As with wallet history, the sales rows are saved and no response is sent.
					List<SalesDataHistory> data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SalesDataHistory>>(msg.Data.ToString());
					foreach (SalesDataHistory sdata in data)
					{
						sdata.ParseTimesOnImport();
					}
					int ds = await has_database_service.SaveSalesDataHistoriesAsync(data);

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveMember":
				try
				{
					// The payload may arrive encrypted. Decryption is tried only when a public key
					// is loaded, and the original text is kept if decryption fails or yields blank
					// text, so plain JSON still parses.
					string payload = msg.Data.ToString();
					if (App.Engine?.PublicKey != null &&
						App.Engine.TryDecryptStringForTransport(payload, out string decryptedPayload) &&
						!string.IsNullOrWhiteSpace(decryptedPayload))
					{
						payload = decryptedPayload;
					}

					ShooterDataModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<ShooterDataModel>(payload);

					data.ParseTimesOnImport();


					// The model returned by the save, not the one received, is serialised back to
					// the client.
					ShooterDataModel ret = await has_database_service.SaveShooterDataModelAsync(data);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(ret) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "DeleteWeapon":
				try
				{
					Weapons data = Newtonsoft.Json.JsonConvert.DeserializeObject<Weapons>(msg.Data.ToString());
					data.ParseTimesOnImport();
					int ds = await has_database_service.DeleteWeaponEntryAsync(data);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(ds) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveWeapons":
				try
				{
					Weapons weapon = Newtonsoft.Json.JsonConvert.DeserializeObject<Weapons>(msg.Data.ToString());

					weapon.ParseTimesOnImport();
					int data = await has_database_service.SaveWeaponsAsync(weapon);
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			// Passes the name check but sends nothing back.
			case "GetCategories":

				break;

			case "GetPassword":
				// Replies only when CurrentUser.Current is true; otherwise the client gets no
				// response.
				if (has_login_service.CurrentUser.Current)
				{
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = has_login_service.CurrentUser.User.Password }), $"Response_{msg.Request}");
				}

				break;


			case "GetWeaponCategories":
				try
				{
					List<WeaponCategory> data = await has_database_service.GetAllWeaponsCategoriesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetCalibers":
				try
				{
					List<Caliber> data = await has_database_service.GetAllCalibersAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetCaliberTypes":
				try
				{
					List<CaliberTypes> data = await has_database_service.GetAllCaliberTypesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetAmmunitionCategories":
				try
				{
					List<AmmunitionCategories> data = await has_database_service.GetAllAmmunitionCategoriesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetAmmo":
				try
				{
					List<Ammunition> data = await has_database_service.GetAllAmmoAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetCanteenList":
				try
				{
					List<CanteenItems> data = await has_database_service.GetAllCanteenItemsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetIntroduceeRegister":
				try
				{
					List<IntroduceeRegister> data = await has_database_service.GetAllIntroduceeRegisterItemsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetSytarexTypes":
				try
				{
					List<SytarexTypes> data = await has_database_service.GetAllSytarexTypesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetSytarexResults":
				try
				{
					List<SytarexResults> data = await has_database_service.GetAllSytarexResultsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetSytarexCards":
				try
				{
					List<SytarexCards> data = await has_database_service.GetAllSytarexCardsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");

				}
				catch (Exception ex)
				{
					// Silent fail

				}
				break;
			case "GetWeapons":
				try
				{

					List<Weapons> data = await has_database_service.GetAllWeaponsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetWeaponHandoutHistory":
				try
				{

					List<WeaponsHandoutHistory> data = await has_database_service.GetArmoryHistoryAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "SaveWeaponHandoutHistory":
				try
				{
					// Each entry is issued and answered on its own with the same RequestID, so a
					// list of three entries yields three replies; a failure partway through stops
					// the remaining entries.
					List<WeaponsHandoutHistory> data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(msg.Data.ToString());
					foreach (WeaponsHandoutHistory hdata in data)
					{
						hdata.ParseTimesOnImport();

						WeaponsHandoutHistory whh = await has_database_service.IssueWeaponAsync(hdata);
						// Data carries the timed reservation start as text when issuing started
						// one, else an empty string.
						if (whh.TimedReservationStarted is not null)
						{
							await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = whh.TimedReservationStarted.ToString() }), $"Response_{msg.Request}");
						}
						else
						{
							await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = "" }), $"Response_{msg.Request}");
						}

					}

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetShooters":
				try
				{
					List<ShooterDataModel> data = await has_database_service.GetAllShootersAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
					ushScreenUpdates++;

				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "RequestLastChange":
				break;
			case "UnlockMember":

				// Always answers OK without reading or changing any data.
				await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = "OK"}), $"Response_{msg.Request}");

				break;
			case "GetUsersFromMemberChangedDate":
				try
				{
					// Builds a slim list holding each member's number, date of birth and last
					// detail change, so the client can compare dates without the full records.
					List<ShooterDataModel> data = await has_database_service.GetAllShootersAsync();
					List<MemberChangedDateResponse> ret = new List<MemberChangedDateResponse>();
					foreach (ShooterDataModel dat in data)
					{
						ret.Add(new MemberChangedDateResponse()
						{
							DateChanged = dat.LastChangeMemberDetails,
							DateOfBirth = dat.DateOfBirth,
							MemberNumber = dat.MemberNumber
						});
					}
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(ret) }), $"Response_{msg.Request}");
					ushScreenUpdates++;


				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetUserTagTypes":
				try
				{
					List<UserTagTypes> data = await has_database_service.GetAllUserTagTypesAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetUserTags":
				try
				{
					List<UserTags> data = await has_database_service.GetAllUserTagsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "AddUserTags":
				try
				{

					List<UserTags> data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTags>>(msg.Data.ToString());

					// Count - 1 selects the last tag. An empty list throws here before Clear runs,
					// so UUIDUserTags keeps its previous contents.
					UserTags structure = data[data.Count - 1];
					// The shared UUIDUserTags list is replaced wholesale by the received tags
					// rather than merged with them.
					UUIDUserTags.Clear();
					UUIDUserTags.AddRange(data);


					// Instead of a direct reply, a UUIDS command carrying the UserTagsChanged
					// status is queued on ClientCommands.
					ClientCommands.Enqueue(new ClientCommandRequest()
					{
						Command = "UUIDS",
						Data = $"{BrideWithoutModel.StatusType.UserTagsChanged}"
					});


				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetUserSettings":
				try
				{
					List<UserSettings> data = await has_database_service.GetAllUserSettingsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			case "GetSettings":
				try
				{
					List<Setting> data = await has_database_service.GetAllSettingsAsync();
					await Server_Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = msg.RequestID, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) }), $"Response_{msg.Request}");
				}
				catch (Exception ex)
				{
					// Silent fail
				}
				break;
			// Accepted by the name check but answered with nothing.
			case "GetUserRoles":

				break;
		}



	}


}
