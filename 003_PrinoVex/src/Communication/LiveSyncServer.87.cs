/*
 * Dispatches incoming live-sync TCP requests by name, acting on whether this instance is the hub.
 * On the hub, a client connect request gets a Connected reply and then one JSON snapshot of many
 * database tables. On a client, the same request name carries that snapshot, which is saved table
 * by table while a text log is built and sent back. Other names test the connection, confirm
 * queued transmissions under a file lock, refresh the visible screen, or apply one changed setting
 * to USettings and its file. The hub forwards unknown names to the other clients, and any
 * exception becomes a UI alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Workers;
using System.Net.Sockets;
using PrinoVex.Models;
using PrinoVex.Shooters.Pages;
using LiveSync = PrinoVex.Database.Models.LiveSync;

namespace PrinoVex.Communication
{
	/// <summary>
	/// In the code shown the class keeps no fields. Everything the handler reads or changes lives
	/// in App.Engine, USettings, the Database helper and the LiveTcpSyncProcessor and
	/// LiveTcpSyncClientProcessor singletons.
	/// </summary>
	internal class LiveSyncServer
	{
	#pragma warning disable 1998
		/// <summary>
		/// Takes one decoded request and picks a branch by comparing request.Request with fixed
		/// names. Every reply goes back over the same connection with a RequestID of Response_ plus
		/// the request name, except the queue confirmation, which is keyed on TransmitId instead.
		/// Being async void, the method returns to its caller at the first await that does not
		/// finish at once, and nothing it throws can reach that caller, which is why the whole body
		/// sits inside one try.
		/// </summary>
		private async void OnReadData(Tcp.Connection connection, ClientServerRequest request)
		{
			// A failure in any branch jumps straight to the catch at the bottom, so replies that
			// branch has not yet sent are never sent. This includes a null list inside a received
			// snapshot.
			try
			{
				// This name is matched here so that it never falls through to the final else,
				// where the hub would forward it to the other clients; the branch itself does
				// nothing.
				if (request.Request == "RequestLinkDevice")
				{
				}
				else if (request.Request == "RequestLiveSyncClientConnect")
				{
					// The same request name carries different payloads by role. Sent to the hub,
					// it holds a RequestLiveSyncClientConnect with the client's user, device name
					// and last sync date. Sent to a client, it holds the LiveSync snapshot the hub
					// builds just below.
					if (App.Engine.IsHubProcessor)
					{
						// When Newtonsoft returns null for the payload, for example for a JSON
						// null, the branch ends without sending any reply.
						RequestLiveSyncClientConnect? data = JsonConvert.DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(request.Data);
						if (data != null)
						{
							// A folder named from UserGuid is made under the app data User folder
							// for each connecting user. CreateDirectory also makes the User parent
							// when it is missing.
							if (!Directory.Exists($"{USettings.AppDataPath}/User/User_{data.UserGuid}"))
							{
								Directory.CreateDirectory($"{USettings.AppDataPath}/User/User_{data.UserGuid}");
							}
							// An early reply with the text Connected goes out before the database
							// queries run, so the client hears back at once. It carries the same
							// RequestID as the snapshot sent later, so the receiver gets two
							// messages under one ID: first the plain text, then the JSON.
							connection.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
							{
								RequestID = $"Response_{request.Request}",
								Data = $"Connected",
							}), $"Response_{request.Request}");

							// Queries run one after another, each awaited before the next. Tables
							// read with DateTime.MinValue are sent whole on every connect.
							// Shooters, attendance, weapons, removed weapons and weapon handouts
							// use the client's LastSyncDate, so they only carry changes. For
							// example, a client whose last sync was an hour ago gets the shooters
							// changed in that hour, but every setting, caliber and wallet.
							List<Setting> settings = await Database.Database.GetSettingsAsync(DateTime.MinValue);
							List<ShooterDataModel> shooters = await Database.Database.SelectShootersFromDateTimeAsync(data.LastSyncDate);
							List<Database.Models.Attendance> attendance = await Database.Database.SelectAttendanceFromDateTimeAsync(data.LastSyncDate);
							List<WeaponCategory> weaponCategories = await Database.Database.SelectWeaponCategoriesAsync(DateTime.MinValue);
							List<Caliber> calibers = await Database.Database.SelectCalibersAsync(DateTime.MinValue);
							List<SaveWeaponResponse> weapons = await Database.Database.SelectWeaponIDsAsync(data.LastSyncDate);
							// The same weapon query with its second argument true gives the
							// removed weapons. They travel in their own list and are logged on the
							// client as archive changes.
							List<SaveWeaponResponse> removedWeapons = await Database.Database.SelectWeaponIDsAsync(data.LastSyncDate, true);
							List<AmmunitionCategories> ammunitionCategories = await Database.Database.SelectAmmunitionCategoriesAsync(DateTime.MinValue);
							List<Ammunition> ammunitions = await Database.Database.SelectAmmunitionAsync(DateTime.MinValue);
							List<Target> targets = await Database.Database.SelectTargetFromDateTimeAsync(DateTime.MinValue);
							List<WalletTransactionHistory> walletTransactions = await Database.Database.SelectWalletTransactionHistoryAsync(DateTime.MinValue);
							List<SalesDataHistory> salesData = await Database.Database.SelectSalesDataHistoryFromDateTimeAsync(DateTime.MinValue);
							List<AttendanceHistory> attendanceHistories = await Database.Database.SelectAttendanceHistoryAsync(DateTime.MinValue);
							List<CaliberTypes> caliberTypes = await Database.Database.SelectCaliberTypesAsync(DateTime.MinValue);
							List<WeaponTypes> weaponTypes = await Database.Database.SelectWeaponTypesAsync(DateTime.MinValue);
							List<AttendanceStatusType> attendanceStatusTypes = new List<AttendanceStatusType>();
							List<MemberCategories> memberCategories = await Database.Database.SelectMemberCategoriesFromDateTimeAsync(DateTime.MinValue);
							List<UserRoles> userRoles = await Database.Database.SelectUserRolesFromDateTimeAsync(DateTime.MinValue);
							List<CanteenItems> canteenItems = await Database.Database.SelectCanteenItemsAsync(DateTime.MinValue);
							List<Wallet> wallets = await Database.Database.SelectWalletAsync(DateTime.MinValue);
							List<IntroduceeRegister> introduceeRegisters = await Database.Database.SelectIntroduceeRegisterAsync(DateTime.MinValue);
							// Weapon handouts are also read from the client's LastSyncDate, so
							// only records changed since that moment are sent.
							List<SaveWeaponHandoutHistoryResponse> removedWeaponHandoutHistories = await Database.Database.SelectWeaponHandoutAsync(data.LastSyncDate);
							List<SytarexTypes> sytarexTypes = await Database.Database.SelectSytarexTypesAsync(DateTime.MinValue);
							List<SytarexResults> sytarexResults = await Database.Database.SelectSytarexResultsAsync(DateTime.MinValue);
							List<SytarexCards> sytarexCards = await Database.Database.SelectSytarexCardsAsync(DateTime.MinValue);
							List<UserTagTypes> userTagTypes = await Database.Database.SelectUserTagTypesAsync(DateTime.MinValue);
							List<UserTags> userTags = await Database.Database.SelectUserTagsAsync(DateTime.MinValue);
							// A single setting is read by ID. When it is absent, the snapshot
							// carries an empty string instead of null, and the client then stores
							// that empty value under the same setting ID.
							Setting? subsRelationCode = await Database.Database.GetSettingByID(ESetting.SubscriptionRelationCode);
							// User settings are read without any date filter, so every row goes to
							// the client on each connect.
							List<UserSettings> userSettings = await Database.Database.GetUserSettings();
							// The privacy PDF is rendered anew for each connect rather than read
							// from a file. Only its bytes go into the snapshot, and the client
							// writes them to privacydocument.pdf.
							PdfResult privacyDocPdfResult = PDF.CreatePdfDocument(PDFType.PrivacyDocument, ESubscriptionType.None, ECardType.NotApplicable);

							// The snapshot is serialized twice: the LiveSync object becomes the
							// Data string, and that string sits inside the serialized response
							// envelope. The receiver must therefore deserialize the envelope first
							// and then Data as LiveSync, as the client branch below does.
							connection.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
							{
								RequestID = $"Response_{request.Request}",
								Data = JsonConvert.SerializeObject(new LiveSync()
								{
									Setting = settings,
									Shooter = shooters,
									Attendance = attendance,
									WeaponCategories = weaponCategories,
									Calibers = calibers,
									Weapons = weapons,
									RemovedWeapons = removedWeapons,
									AmmunitionCategories = ammunitionCategories,
									Ammunition = ammunitions,
									Target = targets,
									WalletTransactions = walletTransactions,
									SalesData = salesData,
									AttendanceHistory = attendanceHistories,
									CaliberTypes = caliberTypes,
									WeaponTypes = weaponTypes,
									AttendanceStatusType = attendanceStatusTypes,
									MemberCategories = memberCategories,
									UserRoles = userRoles,
									CanteenItems = canteenItems,
									Wallets = wallets,
									IntroduceeRegister = introduceeRegisters,
									RemovedWeaponHandouts = removedWeaponHandoutHistories,
									SytarexTypes = sytarexTypes,
									SytarexResults = sytarexResults,
									SytarexCards = sytarexCards,
									UserTagTypes = userTagTypes,
									UserTags = userTags,
									SubscriptionRelationCode = subsRelationCode == null ? string.Empty : subsRelationCode.Value,
									UserSettings = userSettings,
									PrivacyDocument = privacyDocPdfResult.PdfBytes
								})
							}), $"Response_{request.Request}");
							// The device name reaches the message queue only after the snapshot
							// has been handed to Send. A failure in any query above therefore
							// leaves the new device unreported.
							App.Engine.MessageQueue.NewDevicesConnected(data.DeviceName);
						}
					}
					else
					{
						// On a client, the User folder under AppDataPath is made before the
						// snapshot is read; unlike on the hub, no per-user folder is created here.
						if (!Directory.Exists($"{USettings.AppDataPath}/User"))
							Directory.CreateDirectory($"{USettings.AppDataPath}/User");

						// The hub's snapshot is read back into a LiveSync. A null result skips the
						// whole import and sends no result text.
						LiveSync? liveSync = JsonConvert.DeserializeObject<LiveSync>(request.Data);
						if (liveSync != null)
						{
							// Device info is read once and used only to put this device's name
							// into the removed weapons heading.
							DeviceInfo info = DeviceInfo.GetDeviceInfo();

							// Each table gets its own log string that starts with a count line and
							// gains one line per record; all of them are joined into the reply at
							// the end. Records are saved one at a time, each awaited before the
							// next. A null list in the snapshot would throw on Count and end the
							// import through the outer catch.
							string settings = "";
							settings = $"Number of Setting to process: {liveSync.Setting.Count}\r\n";
							foreach (var item in liveSync.Setting)
							{
								// Every loop reads the returned code the same way: 0 failed, 1
								// updated, 2 added, 3 already equal. Any other value adds no line,
								// so the count line can be larger than the number of result lines.
								// Settings are logged by their value, except failures, which show
								// the SettingID.
								int result = await Database.Database.UpdateSetting(item);
								switch (result)
								{
									case 0: settings += $"Failed to import setting {item.SettingID}, not updated or added!\r\n"; break;
									case 1: settings += $"Succesfully updated setting {item.Value}, updated: true, added: false\r\n"; break;
									case 2: settings += $"Succesfully added setting {item.Value}, updated: false, added: true\r\n"; break;
									case 3: settings += $"No updates needed for setting {item.Value}, updated: false, added: false\r\n"; break;
								}
							}

							string shooter = "";
							shooter = $"Number of Shooters to process: {liveSync.Shooter.Count}\r\n";
							foreach (var item in liveSync.Shooter)
							{
								// Shooters are logged by ShooterGuid rather than RowGuid. A result
								// of 2 means the shooter was not yet present on this device and
								// was added.
								int result = await Database.Database.UpdateShooter(item);
								switch (result)
								{
									case 0: shooter += $"Failed to import Shooter {item.ShooterGuid}, not updated or added!\r\n"; break;
									case 1: shooter += $"Succesfully updated Shooter {item.ShooterGuid}, updated: true, added: false\r\n"; break;
									case 2: shooter += $"Succesfully added Shooter {item.ShooterGuid}, updated: false, added: true\r\n"; break;
									case 3: shooter += $"No updates needed for Shooter {item.ShooterGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string attendance = "";
							attendance = $"Number of Attendance to process: {liveSync.Attendance.Count}\r\n";
							foreach (var item in liveSync.Attendance)
							{
								// SaveAttendanceData returns an object rather than a plain int,
								// and its Updated member carries the same 0 to 3 meaning as the
								// other loops.
								var result = await Database.Database.SaveAttendanceData(item);
								switch (result.Updated)
								{
									case 0: attendance += $"Failed to import Attendance {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: attendance += $"Succesfully updated Attendance {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: attendance += $"Succesfully added Attendance {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: attendance += $"No updates needed for Attendance {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string weaponCategory = "";
							weaponCategory = $"Number of Weapon Categories to process: {liveSync.WeaponCategories.Count}\r\n";
							foreach (var item in liveSync.WeaponCategories)
							{
								// UpdateWeaponCategory returns the plain int code. With an empty
								// list, only the count line, showing 0, reaches the reply for this
								// section.
								int result = await Database.Database.UpdateWeaponCategory(item);
								switch (result)
								{
									case 0: weaponCategory += $"Failed to import Weapon Categorys {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: weaponCategory += $"Succesfully updated Weapon Categorys {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: weaponCategory += $"Succesfully added Weapon Categorys {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: weaponCategory += $"No updates needed for Weapon Categorys {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string caliber = "";
							caliber = $"Number of Calibers to process: {liveSync.Calibers.Count}\r\n";
							foreach (var item in liveSync.Calibers)
							{
								// The hub sends its full caliber table on each connect, so every
								// caliber it holds is passed through UpdateCaliber here, changed
								// or not.
								int result = await Database.Database.UpdateCaliber(item);
								switch (result)
								{
									case 0: caliber += $"Failed to import Calibers {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: caliber += $"Succesfully updated Calibers {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: caliber += $"Succesfully added Calibers {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: caliber += $"No updates needed for Calibers {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string weapon = "";
							weapon = $"Number of Weapons to process: {liveSync.Weapons.Count}\r\n";
							foreach (var item in liveSync.Weapons)
							{
								// Weapons use SaveWeaponDataForLiveSync, whose SaveWeaponResponse
								// carries the 0 to 3 code in ResultType. The hub filled this list
								// from its LastSyncDate query, so it holds only changed weapons.
								SaveWeaponResponse result = await Database.Database.SaveWeaponDataForLiveSync(item);

								switch (result.ResultType)
								{
									case 0: weapon += $"Failed to import Weapon {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: weapon += $"Succesfully updated Weapon {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: weapon += $"Succesfully added Weapon {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: weapon += $"No updates needed for Weapon {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string removedWeapons = "";
							removedWeapons = $"Number of Removed Weapons (wapenfonds van {info.Name}) to process: {liveSync.RemovedWeapons.Count}\r\n";
							foreach (var item in liveSync.RemovedWeapons)
							{
								// Removed weapons go through the same save as live weapons, so
								// whatever marks them as removed travels inside each record. Only
								// the wording of the log lines differs, treating codes 1 to 3 as
								// archive flag changes.
								SaveWeaponResponse result = await Database.Database.SaveWeaponDataForLiveSync(item);

								switch (result.ResultType)
								{
									case 0: removedWeapons += $"Failed to remove Weapon from Archive {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: removedWeapons += $"Succesfully updated Weapon Archive flag {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: removedWeapons += $"Succesfully flagged as archived Weapon {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: removedWeapons += $"No updates needed for Weapon Archive flag {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string ammunitionCategory = "";
							ammunitionCategory = $"Number of Ammunition Categories to process: {liveSync.AmmunitionCategories.Count}\r\n";
							foreach (var item in liveSync.AmmunitionCategories)
							{
								// Ammunition categories are saved before ammunition in this
								// sequence, and both use plain int codes from their Update
								// methods.
								int result = await Database.Database.UpdateAmmunitionCategory(item);
								switch (result)
								{
									case 0: ammunitionCategory += $"Failed to import Ammunition Categories {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: ammunitionCategory += $"Succesfully updated Ammunition Categories {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: ammunitionCategory += $"Succesfully added Ammunition Categories {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: ammunitionCategory += $"No updates needed for Ammunition Categories {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string ammunition = "";
							ammunition = $"Number of Ammunitions to process: {liveSync.Ammunition.Count}\r\n";
							foreach (var item in liveSync.Ammunition)
							{
								// UpdateAmmunition is called for every ammunition row the hub
								// holds, since the hub reads them without a date filter.
								int result = await Database.Database.UpdateAmmunition(item);
								switch (result)
								{
									case 0: ammunition += $"Failed to import Ammunitions {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: ammunition += $"Succesfully updated Ammunitions {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: ammunition += $"Succesfully added Ammunitions {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: ammunition += $"No updates needed for Ammunitions {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}



							string target = "";
							target = $"Number of Targets to process: {liveSync.Target.Count}\r\n";
							foreach (var item in liveSync.Target)
							{
								// Targets are likewise the hub's full table and are logged by
								// RowGuid.
								int result = await Database.Database.UpdateTarget(item);
								switch (result)
								{
									case 0: target += $"Failed to import Targets {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: target += $"Succesfully updated Targets {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: target += $"Succesfully added Targets {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: target += $"No updates needed for Targets {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string walletTransaction = "";
							walletTransaction = $"Number of Wallet transaction to process: {liveSync.WalletTransactions.Count}\r\n";
							foreach (var item in liveSync.WalletTransactions)
							{
								// Records whose RowGuid passes IsWalletTransactionExceptionGuid
								// are skipped before saving and leave no log line, yet they are
								// still included in the count line. For example, five transactions
								// with one such guid give a count of 5 and four result lines.
								if (item.RowGuid.IsWalletTransactionExceptionGuid())
									continue;

								int result = await Database.Database.UpdateWalletTransactionHistory(item);
								switch (result)
								{
									case 0: walletTransaction += $"Failed to import Wallet transaction {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: walletTransaction += $"Succesfully updated Wallet transaction {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: walletTransaction += $"Succesfully added Wallet transaction {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: walletTransaction += $"No updates needed for Wallet transaction {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string salesData = "";
							salesData = $"Number of Sales Data to process: {liveSync.SalesData.Count}\r\n";
							foreach (var item in liveSync.SalesData)
							{
								// Sales history rows are saved by UpdateSalesDataHistory with the
								// usual int code; the hub sends all of them each time.
								int result = await Database.Database.UpdateSalesDataHistory(item);
								switch (result)
								{
									case 0: salesData += $"Failed to import Sales Data {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: salesData += $"Succesfully updated Sales Data {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: salesData += $"Succesfully added Sales Data {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: salesData += $"No updates needed for Sales Data {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string attendanceHistory = "";
							attendanceHistory = $"Number of Attendance history to process: {liveSync.AttendanceHistory.Count}\r\n";
							foreach (var item in liveSync.AttendanceHistory)
							{
								// Attendance history is a separate table from the attendance
								// records above. It is sent whole rather than filtered by
								// LastSyncDate.
								int result = await Database.Database.UpdateAttendanceHistory(item);
								switch (result)
								{
									case 0: attendanceHistory += $"Failed to import Attendance history {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: attendanceHistory += $"Succesfully updated Attendance history {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: attendanceHistory += $"Succesfully added Attendance history {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: attendanceHistory += $"No updates needed for Attendance history {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string caliberType = "";
							caliberType = $"Number of Caliber Types to process: {liveSync.CaliberTypes.Count}\r\n";
							foreach (var item in liveSync.CaliberTypes)
							{
								// Caliber types use UpdateCaliberType and the same code mapping as
								// calibers.
								int result = await Database.Database.UpdateCaliberType(item);
								switch (result)
								{
									case 0: caliberType += $"Failed to import Caliber Type {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: caliberType += $"Succesfully updated Caliber Type {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: caliberType += $"Succesfully added Caliber Type {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: caliberType += $"No updates needed for Caliber Type {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string weaponType = "";
							weaponType = $"Number of Weapon Types to process: {liveSync.WeaponTypes.Count}\r\n";
							foreach (var item in liveSync.WeaponTypes)
							{
								int result = await Database.Database.UpdateWeaponType(item);
								switch (result)
								{
									case 0: weaponType += $"Failed to import Weapon Type {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: weaponType += $"Succesfully updated Weapon Type {item.RowGuid}, updated: true, added: false\r\n"; break;
									// Only an added weapon type, code 2, is announced to the
									// message queue through WeaponTypesUpdated. An updated or
									// unchanged type is logged but not announced.
									case 2:
										{
											weaponType += $"Succesfully added Weapon Type {item.RowGuid}, updated: false, added: true\r\n";
											App.Engine.MessageQueue.WeaponTypesUpdated(item);
										}
										break;
									case 3: weaponType += $"No updates needed for Weapon Type {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string attendanceStatusType = "";
							attendanceStatusType = $"Number of Attendance Status Types to process: {liveSync.AttendanceStatusType.Count}\r\n";
							foreach (var item in liveSync.AttendanceStatusType)
							{
								// SaveAttendanceStatusTypeAsync returns the plain int code, like
								// the Update methods.
								int result = await Database.Database.SaveAttendanceStatusTypeAsync(item);
								switch (result)
								{
									case 0: attendanceStatusType += $"Failed to import Attendance Status Type {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: attendanceStatusType += $"Succesfully updated Attendance Status Type {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: attendanceStatusType += $"Succesfully added Attendance Status Type {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: attendanceStatusType += $"No updates needed for Attendance Status Type {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string memberCategory = "";
							memberCategory = $"Number of Member Categories to process: {liveSync.MemberCategories.Count}\r\n";
							foreach (var item in liveSync.MemberCategories)
							{
								// Member categories and user roles are saved through Save methods
								// rather than Update ones, but both still return the 0 to 3 code.
								int result = await Database.Database.SaveMemberCategory(item);
								switch (result)
								{
									case 0: memberCategory += $"Failed to import Member Category {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: memberCategory += $"Succesfully updated Member Category {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: memberCategory += $"Succesfully added Member Category {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: memberCategory += $"No updates needed for Member Category {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string userRole = "";
							userRole = $"Number of User Roles to process: {liveSync.UserRoles.Count}\r\n";
							foreach (var item in liveSync.UserRoles)
							{
								int result = await Database.Database.SaveUserRole(item);
								switch (result)
								{
									case 0: userRole += $"Failed to import User Role {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: userRole += $"Succesfully updated User Role {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: userRole += $"Succesfully added User Role {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: userRole += $"No updates needed for User Role {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string canteenItem = "";
							canteenItem = $"Number of Canteen Items to process: {liveSync.CanteenItems.Count}\r\n";
							foreach (var item in liveSync.CanteenItems)
							{
								// Canteen items use SaveCanteenItemLiveSyncAsync, which returns an
								// object whose Updated member holds the code, as with attendance.
								var result = await Database.Database.SaveCanteenItemLiveSyncAsync(item);
								switch (result.Updated)
								{
									case 0: canteenItem += $"Failed to import Canteen Item {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: canteenItem += $"Succesfully updated Canteen Item {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: canteenItem += $"Succesfully added Canteen Item {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: canteenItem += $"No updates needed for Canteen Item {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string wallet = "";
							wallet = $"Number of Wallets to process: {liveSync.Wallets.Count}\r\n";
							foreach (var item in liveSync.Wallets)
							{
								// Wallets are saved after their transactions in this sequence, and
								// UpdateWallet returns the usual int code.
								int result = await Database.Database.UpdateWallet(item);
								switch (result)
								{
									case 0: wallet += $"Failed to import Wallet {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: wallet += $"Succesfully updated Wallet {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: wallet += $"Succesfully added Wallet {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: wallet += $"No updates needed for Wallet {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string introduceeRegister = "";
							introduceeRegister = $"Number of Introducee Registers to process: {liveSync.IntroduceeRegister.Count}\r\n";
							foreach (var item in liveSync.IntroduceeRegister)
							{
								// Introducee register rows whose RowGuid passes
								// IsIntroduceeRegisterExceptionGuid are skipped without a log line
								// but still counted, in the same way as the wallet transaction
								// exceptions.
								if (item.RowGuid.IsIntroduceeRegisterExceptionGuid())
									continue;

								int result = await Database.Database.UpdateIntroduceeRegister(item);
								switch (result)
								{
									case 0: introduceeRegister += $"Failed to import Introducee Register {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: introduceeRegister += $"Succesfully updated Introducee Register {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: introduceeRegister += $"Succesfully added Introducee Register {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: introduceeRegister += $"No updates needed for Introducee Register {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string removedWeaponHandoutHistoryies = "";
							removedWeaponHandoutHistoryies = $"Number of Removed Weapon Handouts to process: {liveSync.RemovedWeaponHandouts.Count}\r\n";
							foreach (var item in liveSync.RemovedWeaponHandouts)
							{
								// Weapon handouts use SaveWeaponHandoutLiveSyncAsync, whose
								// SaveWeaponHandoutHistoryResponse carries the code in ResultType.
								// The log wording treats the codes as archive flag changes.
								SaveWeaponHandoutHistoryResponse result = await Database.Database.SaveWeaponHandoutLiveSyncAsync(item);

								switch (result.ResultType)
								{
									case 0: removedWeaponHandoutHistoryies += $"Failed to remove Weapon Handout from Archive {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: removedWeaponHandoutHistoryies += $"Succesfully updated Weapon Handout Archive flag {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: removedWeaponHandoutHistoryies += $"Succesfully flagged as archived Weapon Handout {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: removedWeaponHandoutHistoryies += $"No updates needed for Weapon Handout Archive flag {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string sytarexTypes = "";
							sytarexTypes = $"Number of SYTAREX Types to process: {liveSync.SytarexTypes.Count}\r\n";
							foreach (var item in liveSync.SytarexTypes)
							{
								// The three SYTAREX lists are saved in a fixed order: types, then
								// results, then cards. Each goes through its own LiveSync save
								// method returning the int code.
								int result = await Database.Database.SaveSytarexTypeLiveSyncAsync(item);
								switch (result)
								{
									case 0: sytarexTypes += $"Failed to import SYTAREX Types {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: sytarexTypes += $"Succesfully updated SYTAREX Types {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: sytarexTypes += $"Succesfully added SYTAREX Types {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: sytarexTypes += $"No updates needed for SYTAREX Types {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string sytarexResults = "";
							sytarexResults = $"Number of SYTAREX Results to process: {liveSync.SytarexResults.Count}\r\n";
							foreach (var item in liveSync.SytarexResults)
							{
								int result = await Database.Database.SaveSytarexResultLiveSyncAsync(item);
								switch (result)
								{
									case 0: sytarexResults += $"Failed to import SYTAREX Results {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: sytarexResults += $"Succesfully updated SYTAREX Results {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: sytarexResults += $"Succesfully added SYTAREX Results {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: sytarexResults += $"No updates needed for SYTAREX Results {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string sytarexCards = "";
							sytarexCards = $"Number of SYTAREX Cards to process: {liveSync.SytarexCards.Count}\r\n";
							foreach (var item in liveSync.SytarexCards)
							{
								int result = await Database.Database.SaveSytarexCardsLiveSyncAsync(item);
								switch (result)
								{
									case 0: sytarexCards += $"Failed to import SYTAREX Cards {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: sytarexCards += $"Succesfully updated SYTAREX Cards {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: sytarexCards += $"Succesfully added SYTAREX Cards {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: sytarexCards += $"No updates needed for SYTAREX Cards {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string userTagTypes = "";
							userTagTypes = $"Number of User Tag Types to process: {liveSync.UserTagTypes.Count}\r\n";
							foreach (var item in liveSync.UserTagTypes)
							{
								// User tag types are saved before user tags, each with its own
								// LiveSync save method.
								int result = await Database.Database.SaveUserTagTypeLiveSyncAsync(item);
								switch (result)
								{
									case 0: userTagTypes += $"Failed to import User Tag Types {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: userTagTypes += $"Succesfully updated User Tag Types {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: userTagTypes += $"Succesfully added User Tag Types {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: userTagTypes += $"No updates needed for User Tag Types {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string userTags = "";
							userTags = $"Number of User Tags to process: {liveSync.UserTags.Count}\r\n";
							foreach (var item in liveSync.UserTags)
							{
								int result = await Database.Database.SaveUserTagLiveSyncAsync(item);
								switch (result)
								{
									case 0: userTags += $"Failed to import User Tags {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: userTags += $"Succesfully updated User Tags {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: userTags += $"Succesfully added User Tags {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: userTags += $"No updates needed for User Tags {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							string subscriptionRelationCode = "";
							subscriptionRelationCode = $"Processing Subscription Relation Code...\r\n";
							var checkRelationCode = await Database.Database.GetSettingByID(ESetting.SubscriptionRelationCode);
							// The relation code arrives as a plain string, so it is wrapped in a
							// new Setting with the SubscriptionRelationCode ID and saved through
							// UpdateSetting like any other setting. A code absent on the hub
							// arrives as an empty string and is saved as such.
							Setting settingObj = new Setting() { SettingID = ESetting.SubscriptionRelationCode, Value = liveSync.SubscriptionRelationCode };
							var resultRelationCode = await Database.Database.UpdateSetting(settingObj);
							switch (resultRelationCode)
							{
								case 0: subscriptionRelationCode += $"Failed to import Subscription Relation Code {settingObj.Value}, not updated or added!\r\n"; break;
								case 1: subscriptionRelationCode += $"Succesfully updated Subscription Relation Code {settingObj.Value}, updated: true, added: false\r\n"; break;
								case 2: subscriptionRelationCode += $"Succesfully added Subscription Relation Code {settingObj.Value}, updated: false, added: true\r\n"; break;
								case 3: subscriptionRelationCode += $"No updates needed for Subscription Relation Code {settingObj.Value}, updated: false, added: false\r\n"; break;
							}

							string userSettings = "";
							userSettings = $"Number of User Settings to process: {liveSync.UserSettings.Count}\r\n";
							foreach (var item in liveSync.UserSettings)
							{
								// Rows with an empty RowGuid are saved through SaveUserSetting
								// from their separate fields and add no log line. Rows with a
								// RowGuid go through UpdateUserSetting and are logged. For
								// example, three rows, one without a guid, give a count of 3, two
								// Updating lines and two result lines.
								if (item.RowGuid == Guid.Empty)
								{
									await Database.Database.SaveUserSetting(item.UserID, item.UserName, item.EmailAddress, item.EmailPassword, item.Active);
									continue;
								}

								// The Updating line is added before the save, so a row whose save
								// returns 0 still shows its UserName in the log.
								userSettings += $"Updating user setting {item.UserName}...\r\n";
								int result = await Database.Database.UpdateUserSetting(item);
								switch (result)
								{
									case 0: userSettings += $"Failed to import User Settings {item.RowGuid}, not updated or added!\r\n"; break;
									case 1: userSettings += $"Succesfully updated User Settings {item.RowGuid}, updated: true, added: false\r\n"; break;
									case 2: userSettings += $"Succesfully added User Settings {item.RowGuid}, updated: false, added: true\r\n"; break;
									case 3: userSettings += $"No updates needed for User Settings {item.RowGuid}, updated: false, added: false\r\n"; break;
								}
							}

							// The PDF is written only when bytes came with the snapshot.
							// WriteAllBytes replaces any earlier privacydocument.pdf in
							// FileSystem.AppDataDirectory. Any exception from the write is caught
							// here, so the result text below is still sent.
							if (liveSync.PrivacyDocument != null)
							{
								try
								{
									string path = Path.Combine(FileSystem.AppDataDirectory, "privacydocument.pdf");
									File.WriteAllBytes(path, liveSync.PrivacyDocument);
								}
								catch (Exception exFile) { }
							}

							// The reply joins the section logs in a fixed order, separated by
							// blank lines, under a Sync Results heading. It is sent with the
							// RequestID Response_RequestLiveSyncClientConnect, built from the
							// request name.
							connection.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
							{
								RequestID = $"Response_{request.Request}",
								Data = $"..::Sync Results::..\r\n{settings}\r\n{shooter}\r\n{attendance}\r\n{weaponCategory}\r\n{caliber}\r\n{weapon}\r\n{removedWeapons}\r\n{ammunitionCategory}\r\n{ammunition}\r\n{target}\r\n{walletTransaction}\r\n{salesData}\r\n{attendanceHistory}\r\n{caliberType}\r\n{weaponType}\r\n{memberCategory}\r\n{userRole}\r\n{canteenItem}\r\n{wallet}\r\n{introduceeRegister}\r\n{removedWeaponHandoutHistoryies}\r\n{sytarexTypes}\r\n{sytarexResults}\r\n{sytarexCards}\r\n{userTagTypes}\r\n{userTags}\r\n{subscriptionRelationCode}\r\n{userSettings}"
							}), $"Response_{request.Request}");
						}
					}
				}
				else if (request.Request == "TestDeviceConnection")
				{
					// The hub answers a connection test at once with its ClientName. When
					// LiveTcpSyncProcessor.Instance is null, the interpolation leaves the name
					// empty rather than throwing.
					if (App.Engine.IsHubProcessor)
						connection.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
						{
							RequestID = $"Response_{request.Request}",
							Data = $"Succesfully connected to {LiveTcpSyncProcessor.Instance?.ClientName}",
						}), $"Response_{request.Request}");
					else
					{
						// A client shows an alert on the UI thread through the dispatcher and
						// awaits it, so its reply is sent only after the user presses OK; until
						// then the tester receives nothing.
						await Application.Current.Dispatcher.DispatchAsync(async () =>
						{
							await Application.Current.MainPage.DisplayAlertAsync("Server Handshake", "Server asking if connection is present, press OK to confirm", "OK");
						});
						connection.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
						{
							RequestID = $"Response_{request.Request}",
							Data = $"Wagwan",
						}), $"Response_{request.Request}");
					}
				}
				else if (request.Request == "ReceivedFromServer")
				{
					// Two message queue file streams exist. The in-memory lock makes three steps
					// one unit: reading MessageQueueStreamIndex, taking that stream's current
					// length, and locking its bytes. This keeps the chosen stream and the locked
					// range together.
					int usingStreamPointer = 0;
					int streamPos = 0;
					lock (LiveTcpSyncClientProcessor.Instance!.MessageQueueStreamIndex)
					{
						// A true index selects stream 1 and false selects stream 0.
						usingStreamPointer = LiveTcpSyncClientProcessor.Instance.MessageQueueStreamIndex ? 1 : 0;
						// The length is taken once and reused for Unlock. For example, a 4096-byte
						// stream locks bytes 0 to 4095, and bytes appended later stay outside the
						// locked range.
						streamPos = (int)LiveTcpSyncClientProcessor.Instance.ClientMessageQueueFileStream[usingStreamPointer].Length;
						// FileStream.Lock keeps other processes from reading or writing that range
						// until Unlock is called with the same position and length.
						LiveTcpSyncClientProcessor.Instance.ClientMessageQueueFileStream[usingStreamPointer].Lock(0, streamPos);
					}
					try
					{
						var locks = MessageHandler.GetFirstAndLastNonZeroBytePositions(LiveTcpSyncClientProcessor.Instance.ClientMessageQueueFileStream[usingStreamPointer]);
						// The confirmation echoes the incoming TransmitId as a single-part
						// message, SequenceId 0 of TotalParts 1, with CONFIRMED as its command.
						ClientServerRequest req = new() { Command = "CONFIRMED", TransmitId = request.TransmitId, SequenceId = 0, TotalParts = 1, Request = request.Request };
						// Unlike the other replies, this one is keyed by Response_ plus
						// TransmitId, so the sender can match it to the specific transmission
						// rather than to the request name.
						connection.Send(JsonConvert.SerializeObject(req), $"Response_{request.TransmitId}");
					}
					finally
					{
						// Unlock runs in finally with the same stream and range as the Lock, so a
						// failed scan or send still releases the region.
						LiveTcpSyncClientProcessor.Instance.ClientMessageQueueFileStream[usingStreamPointer].Unlock(0, streamPos);
					}
				}
				else if (request.Request == "ShootersAddOrUpdated")
				{
					// When the current main page's view model is the shooters view model, the
					// shooter list reloads here. Otherwise a hub passes the message on to every
					// other client, and a client does nothing.
					if (Application.Current.MainPage is Page.BasePage bp && bp.BaseViewmodel is Shooters.BaseViewModel vm)
						vm.RefreshShooters();
					else
					{
						if (App.Engine.IsHubProcessor)
							LiveTcpSyncProcessor.Instance?.ForwardMessageToAllClientsExceptSender(request);
					}
				}
				else if (request.Request == "AdditionsUpdated")
				{
					// Additions follow the same pattern: the Additions view model refreshes when
					// it is on screen, or the hub forwards the message otherwise.
					if (Application.Current.MainPage is Page.BasePage bp && bp.BaseViewmodel is Additions.BaseViewModel vm)
						vm.RefreshLists();
					else
					{
						if (App.Engine.IsHubProcessor)
							LiveTcpSyncProcessor.Instance?.ForwardMessageToAllClientsExceptSender(request);
					}
				}
				else if (request.Request == "SettingsChanged")
				{
					// A single changed setting arrives with its name and its new and old values as
					// strings; a null message is ignored.
					SettingsChangedMessage? data = JsonConvert.DeserializeObject<SettingsChangedMessage>(request.Data);
					if (data != null)
					{
						// The message queue is told about every change before the switch,
						// including names the switch does not know.
						App.Engine.MessageQueue.SettingsUpdated(data.SettingName, data.NewValue, data.OldValue);
						// The settings file is rewritten only for a known name whose new value is
						// not blank and differs from the old one. For example, OldValue false and
						// NewValue true causes a rewrite, while a blank NewValue is still applied
						// in memory below but not saved.
						bool rewriteUserSettings = data.NewValue.IsNullOrWhiteSpace() == false && data.NewValue != data.OldValue;
						// Cases use nameof on the USettings properties, so the sender must send
						// the property name exactly. Strings become numbers through ToInt and
						// flags through IsTrue, as marked on each case.
						switch (data.SettingName)
						{
							case nameof(USettings.ApplicationName):
								USettings.ApplicationName = data.NewValue; break;
							case nameof(USettings.FirstNumber): //int
								USettings.FirstNumber = data.NewValue.ToInt(); break;
							case nameof(USettings.IsMember): //bool
								USettings.IsMember = data.NewValue.IsTrue(); break;
							case nameof(USettings.ServerIpOverride):
								USettings.ServerIpOverride = data.NewValue; break;
							case nameof(USettings.SetShooterLanguageManually): //bool
								USettings.SetShooterLanguageManually = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShooterLanguageRequired): //bool
								USettings.ShooterLanguageRequired = data.NewValue.IsTrue(); break;
							case nameof(USettings.CanteenAutoSuggest): //bool
								USettings.CanteenAutoSuggest = data.NewValue.IsTrue(); break;
							case nameof(USettings.CanteenTickDefaultShown): //bool
								USettings.CanteenTickDefaultShown = data.NewValue.IsTrue(); break;
							case nameof(USettings.CanShootersTakeoutOwnStock): //bool
								USettings.CanShootersTakeoutOwnStock = data.NewValue.IsTrue(); break;
							case nameof(USettings.ForceOwnStockNotChecked): //bool
								USettings.ForceOwnStockNotChecked = data.NewValue.IsTrue(); break;
							case nameof(USettings.EnableIntroduceTransactionCalculation): //bool
								USettings.EnableIntroduceTransactionCalculation = data.NewValue.IsTrue(); break;
							case nameof(USettings.TopicWasLive): //bool
								USettings.TopicWasLive = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowAttendanceCheckInOutDateTime): //bool
								USettings.ShowAttendanceCheckInOutDateTime = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowAttendanceKioskAvailability): //bool
								USettings.ShowAttendanceKioskAvailability = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShooterTimerInSeconds): //int
								USettings.ShooterTimerInSeconds = data.NewValue.ToInt(); break;
							case nameof(USettings.QRCodeSubscriptionScanEnabled): //bool
								USettings.QRCodeSubscriptionScanEnabled = data.NewValue.IsTrue(); break;
							case nameof(USettings.QRCodeShooterScanEnabled): //bool
								USettings.QRCodeShooterScanEnabled = data.NewValue.IsTrue(); break;
							case nameof(USettings.ClubLogoPath):
								USettings.ClubLogoPath = data.NewValue; break;
							case nameof(USettings.ShooterSignUpPath):
								USettings.ShooterSignUpPath = data.NewValue; break;
							case nameof(USettings.ShooterLibraryPath):
								USettings.ShooterLibraryPath = data.NewValue; break;
							case nameof(USettings.ShooterStatsPath):
								USettings.ShooterStatsPath = data.NewValue; break;
							case nameof(USettings.LiteUserSignInPath):
								USettings.LiteUserSignInPath = data.NewValue; break;
							case nameof(USettings.LiteUserSignUpPath):
								USettings.LiteUserSignUpPath = data.NewValue; break;
							case nameof(USettings.AttendanceRegistrationPath):
								USettings.AttendanceRegistrationPath = data.NewValue; break;
							case nameof(USettings.ImportantInformationOnboardingHeadline):
								USettings.ImportantInformationOnboardingHeadline = data.NewValue; break;
							case nameof(USettings.ImportantInformationOnboarding):
								USettings.ImportantInformationOnboarding = data.NewValue; break;
							case nameof(USettings.SupportUrl):
								USettings.SupportUrl = data.NewValue; break;
							case nameof(USettings.SecondMenuName):
								USettings.SecondMenuName = data.NewValue; break;
							case nameof(USettings.SecondMenuButtonName):
								USettings.SecondMenuButtonName = data.NewValue; break;
							case nameof(USettings.SecondMenuButtonImagePath):
								USettings.SecondMenuButtonImagePath = data.NewValue; break;
							case nameof(USettings.SecondMenuButtonLinkUrl):
								USettings.SecondMenuButtonLinkUrl = data.NewValue; break;
							case nameof(USettings.SecondMenuButtonLinkEnabled): //bool
								USettings.SecondMenuButtonLinkEnabled = data.NewValue.IsTrue(); break;
							case nameof(USettings.SecondMenuButtonLinkOpenInternal): //bool
								USettings.SecondMenuButtonLinkOpenInternal = data.NewValue.IsTrue(); break;
							case nameof(USettings.SettingsPassword):
								USettings.SettingsPassword = data.NewValue; break;
							case nameof(USettings.UseGreenCircleInsteadOfCrosshairs): //bool
								USettings.UseGreenCircleInsteadOfCrosshairs = data.NewValue.IsTrue(); break;
							case nameof(USettings.UseWhiteCircleInsteadOfCrosshairs): //bool
								USettings.UseWhiteCircleInsteadOfCrosshairs = data.NewValue.IsTrue(); break;
							case nameof(USettings.EnableLiveView): //bool
								USettings.EnableLiveView = data.NewValue.IsTrue(); break;
							case nameof(USettings.LiveViewState): //int
								USettings.LiveViewState = data.NewValue.ToInt(); break;
							case nameof(USettings.LiveViewKey):
								USettings.LiveViewKey = data.NewValue; break;
							case nameof(USettings.TargetSetInsert):
								USettings.TargetSetInsert = data.NewValue; break;
							case nameof(USettings.AutoAssignNextSaturday): //bool
								USettings.AutoAssignNextSaturday = data.NewValue.IsTrue(); break;
							case nameof(USettings.AutoAssignNextMonday): //bool
								USettings.AutoAssignNextMonday = data.NewValue.IsTrue(); break;
							case nameof(USettings.KioskInactiveReturnToMainMenu): //bool
								{
									// The attendance overview view model is told only when the
									// kiosk flag actually changes and that page is on screen; the
									// flag is then stored either way.
									if (USettings.KioskInactiveReturnToMainMenu != data.NewValue.IsTrue())
									{
										if (Application.Current.MainPage is Page.BasePage bp && bp.BaseViewmodel is Attendance.AttendanceOverviewViewModel vm)
											vm.LiveSettingsUpdated();
									}
									USettings.KioskInactiveReturnToMainMenu = data.NewValue.IsTrue();
								}
								break;
							case nameof(USettings.KioskInactiveGoBackInSeconds): //int
								USettings.KioskInactiveGoBackInSeconds = data.NewValue.ToInt(); break;
							case nameof(USettings.TargetMoneyAmount): //int
								USettings.TargetMoneyAmount = data.NewValue.ToInt(); break;
							case nameof(USettings.CanteenPaymentProvider):
								USettings.CanteenPaymentProvider = data.NewValue; break;
							case nameof(USettings.CanteenPaymentProviderDevicePairingCode):
								USettings.CanteenPaymentProviderDevicePairingCode = data.NewValue; break;
							case nameof(USettings.CanteenPaymentProviderPosAuthenticationId):
								USettings.CanteenPaymentProviderPosAuthenticationId = data.NewValue; break;
							case nameof(USettings.UseSytarexCards): //bool
								USettings.UseSytarexCards = data.NewValue.IsTrue(); break;
							case nameof(USettings.UseSytarexAsCustomerCards): //bool
								USettings.UseSytarexAsCustomerCards = data.NewValue.IsTrue(); break;
							case nameof(USettings.EmailReceiverMemberCard):
								USettings.EmailReceiverMemberCard = data.NewValue; break;
							case nameof(USettings.EmailSubjectMemberCard):
								USettings.EmailSubjectMemberCard = data.NewValue; break;
							case nameof(USettings.ShowSubscriptionFields): //bool
								USettings.ShowSubscriptionFields = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowSubscriptionProcessedField): //bool
								USettings.ShowSubscriptionProcessedField = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowSubscriptionRemarksField): //bool
								USettings.ShowSubscriptionRemarksField = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowSubscriptionMembershipIdField): //bool
								USettings.ShowSubscriptionMembershipIdField = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowSubscriptionDiplomaNumberField): //bool
								USettings.ShowSubscriptionDiplomaNumberField = data.NewValue.IsTrue(); break;
							case nameof(USettings.BVVPracticalDiplomaTypes):
								USettings.BVVPracticalDiplomaTypes = data.NewValue; break;
							case nameof(USettings.BVVTheoryDiplomaTypes):
								USettings.BVVTheoryDiplomaTypes = data.NewValue; break;
							case nameof(USettings.LiteCategoryMembershipTypes):
								USettings.LiteCategoryMembershipTypes = data.NewValue; break;
							case nameof(USettings.ShowProbabilityScoresInAdditions): //bool
								USettings.ShowProbabilityScoresInAdditions = data.NewValue.IsTrue(); break;
							case nameof(USettings.EnableMPortAutomatedComputerTargets): //bool
								USettings.EnableMPortAutomatedComputerTargets = data.NewValue.IsTrue(); break;
							case nameof(USettings.PromptTargetsRetrieved): //bool
								USettings.PromptTargetsRetrieved = data.NewValue.IsTrue(); break;
							case nameof(USettings.SelectTargetsAfterRetrieve): //bool
								USettings.SelectTargetsAfterRetrieve = data.NewValue.IsTrue(); break;
							case nameof(USettings.PlayTargetsRetrievedSound): //bool
								USettings.PlayTargetsRetrievedSound = data.NewValue.IsTrue(); break;
							case nameof(USettings.TargetSoundIP):
								USettings.TargetSoundIP = data.NewValue; break;
							case nameof(USettings.RetrieveTargetsOnlyForShootersWithSubscription): //bool
								USettings.RetrieveTargetsOnlyForShootersWithSubscription = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowDartShooterFeatures): //bool
								USettings.ShowDartShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowArcheryShooterFeatures): //bool
								USettings.ShowArcheryShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowLongBowShooterFeatures): //bool
								USettings.ShowLongBowShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowTraditionalArcheryShooterFeatures): //bool
								USettings.ShowTraditionalArcheryShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowFlitsBoogSchietenShooterFeatures): //bool
								USettings.ShowFlitsBoogSchietenShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowPistolShooterFeatures): //bool
								USettings.ShowPistolShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowPistolOlympicShooterFeatures): //bool
								USettings.ShowPistolOlympicShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowPistolClassicShooterFeatures): //bool
								USettings.ShowPistolClassicShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowRifleShooterFeatures): //bool
								USettings.ShowRifleShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.ShowShotgunShooterFeatures): //bool
								USettings.ShowShotgunShooterFeatures = data.NewValue.IsTrue(); break;
							case nameof(USettings.CheckoutOnCheckin): //bool
								USettings.CheckoutOnCheckin = data.NewValue.IsTrue(); break;
							case nameof(USettings.MaxProgramsPerAttendance): //int
								USettings.MaxProgramsPerAttendance = data.NewValue.ToInt(); break;
							case nameof(USettings.CheckoutExpression):
								USettings.CheckoutExpression = data.NewValue; break;
							case nameof(USettings.LockAttendanceCheckout): //bool
								USettings.LockAttendanceCheckout = data.NewValue.IsTrue(); break;
							case nameof(USettings.TimerResetBySpacebar): //bool
								USettings.TimerResetBySpacebar = data.NewValue.IsTrue(); break;
							case nameof(USettings.HasSwivelStandForTVControl): //bool
								USettings.HasSwivelStandForTVControl = data.NewValue.IsTrue(); break;
							case nameof(USettings.CameraDevice):
								USettings.CameraDevice = data.NewValue; break;
							case nameof(USettings.ComputerTargetDevice):
								USettings.ComputerTargetDevice = data.NewValue; break;
							case nameof(USettings.PrinterName):
								USettings.PrinterName = data.NewValue; break;
							case nameof(USettings.PrintLabels): //bool
								{
									// Turning label printing on also asks the message queue to
									// update the label printers; turning it off only stores the
									// flag.
									USettings.PrintLabels = data.NewValue.IsTrue();
									if (USettings.PrintLabels)
									{
										App.Engine.MessageQueue.UpdateLabelPrinters();
									}
								}
								break;
							case nameof(USettings.PrintLabelsCommand):
								USettings.PrintLabelsCommand = data.NewValue; break;
							case nameof(USettings.ScannerAlternativeIP):
								USettings.ScannerAlternativeIP = data.NewValue; break;
							case nameof(USettings.PrintLabelSettingsName):
								USettings.PrintLabelSettingsName = data.NewValue; break;
							case nameof(USettings.NewRelicEnabled): //bool
								USettings.NewRelicEnabled = data.NewValue.IsTrue(); break;
							// An unknown name changes nothing in USettings and cancels the file
							// rewrite, though the message queue has already been told about it.
							default:
								rewriteUserSettings = false;
								break;
						}
						// The file named UserSettings under AppDataPath is overwritten with the
						// JSON of a new USettings instance; File.WriteAllText replaces its whole
						// content.
						if (rewriteUserSettings)
						{
							//Write updated usersettings
							File.WriteAllText($"{USettings.AppDataPath}/UserSettings", JsonConvert.SerializeObject(new USettings()));
						}
					}
				}
				else
				{
					// The hub forwards any other request name to every client except the one it
					// came from; a client does nothing with it.
					if (App.Engine.IsHubProcessor)
						LiveTcpSyncProcessor.Instance?.ForwardMessageToAllClientsExceptSender(request);
				}
			}
			catch (Exception ex)
			{
				// Errors from any branch are shown as an alert with the exception message,
				// dispatched to the UI thread. No further reply is sent for the failed request,
				// though replies already sent, such as the early Connected text, stand.
				await Application.Current.Dispatcher.DispatchAsync(async () =>
				{
					await Application.Current.MainPage.DisplayAlertAsync("Error", ex.Message, "OK");
				});
			}
		}
	#pragma warning restore 1998
	}
}
