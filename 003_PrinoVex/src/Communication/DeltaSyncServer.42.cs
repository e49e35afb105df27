/*
 * Sends locally changed records back to a peer that asked for a delta sync. Once the shared
 * message queue accepts the connect-back request, it opens a TCP connection to the address and
 * port in the request, sends an encrypted handshake, and then writes one encrypted JSON list per
 * table in a fixed order. Most tables are filtered by the last-sync timestamp carried in the
 * request, so only rows changed since then are sent, while weapons are always sent in full.
 * Members and attendance history rows get extra data added before they are sent, and user settings
 * go last, only when the request's key matches a hash built from two stored settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.CommunicationModels;
using PrinoVex.Communication;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.Features.Attendances;
using PrinoVex.Communication.Models;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Messaging;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Holds no state of its own; each call to exec works only through the shared App.Engine and
    /// App.OfflineContext objects.
    /// </summary>
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Runs one complete delta sync for a single request, writing every list in turn to the
        /// same stream. Exceptions from connecting, querying or writing are not caught here and
        /// leave through the returned task, and the using blocks still dispose of the client and
        /// stream on the way out.
        /// </summary>
        public async Task exec(RequestDeltaSyncClientConnect request)
        {
			// The message queue decides whether this request is served; a false result ends the
			// method without any network activity.
			if (App.Engine.MessageQueue.ConnectBackRequest(request))
			{

				// Disposing of the client at the end of the block closes the connection after the
				// last write, and disposal also runs if any step throws.
				using (var client = new TcpClient())
				{
					// Adres en poort van de server
					client.Connect(request.ipaddress, request.port);
					// Connect above is the blocking call, so the calling thread waits until the
					// connection is made or fails; every write below goes through this one stream.
					NetworkStream stream = client.GetStream();

					// The handshake is always the first message on the stream, encrypted with the
					// same key string used for every list that follows.
					await (App.Engine.Encrypt.EncryptMessage("handshake", "BRIVEVIOProServer1_5_8")).WriteAsync(stream);

					using (var ms = new MemoryStream())
					{
						// Each section below serializes its list into this string and writes it to
						// the stream before the next section overwrites it.
						string listToJsonString = null;

						#region case "shooters sync_client"
						// Members
						CancellationTokenSource memberCancellationToken = new CancellationTokenSource();

						// Members changed since LastSyncMembers; the token source is created here,
						// but nothing in this method calls Cancel on it.
						var resultMembers = App.OfflineContext.ShooterDataModel.GetListModifedAsync(request.LastSyncMembers, memberCancellationToken.Token);
						List<ShooterDataModel> listMembers = await resultMembers;

						// Each member's picture is loaded with its own awaited query, one after
						// another, so a list of 40 members costs 40 extra lookups before the first
						// list is written.
						foreach (ShooterDataModel m in listMembers)
						{
							var resultPic = App.OfflineContext.ShooterDataModel.GetShooterImage(m.MemberId);
							var bytePic = await resultPic;
							if(bytePic != null)
							{
								m.MemberPicture = bytePic;
							} else
							{
								// A member with no stored image gets a one-byte array holding zero
								// instead of null, so every serialized member carries a picture
								// value.
								m.MemberPicture = [0];
							}
						}

						// Cast to the list's own element type changes nothing, and ToList makes a
						// new list. System.Text.Json writes byte arrays such as MemberPicture as
						// base64 strings.
						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listMembers.Cast<ShooterDataModel>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// MEMBERS sync_client

						#region case "shooters changed sync_client"
						// Members changed
						var resultMembersHistory = App.OfflineContext.MemberChangedDataModel.GetListModifiedAsync(request.LastSyncMembersHistory);
						// Member change records since LastSyncMembersHistory form the second list
						// after the handshake.
						List<MemberChangedDateResponse> listMembersHistory = await resultMembersHistory;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listMembersHistory.Cast<MemberChangedDateResponse>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// MEMBERS sync_client

						#region case "attendances sync_client"
						// Attendances
						var result = App.OfflineContext.Attendance.GetListModifiedAsync(request.LastSyncAttendances);
						// Attendances changed since LastSyncAttendances. The history section
						// further down looks rows up in this same table by id, so its result does
						// not depend on this filter.
						List<Attendance> list = await result;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(list.Cast<Attendance>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ATTENDANCES sync_client

						#region case "calibers sync_client"
						// Calibers
						var resultCalibers = App.OfflineContext.Caliber.GetListModifiedAsync(request.LastSyncCalibers);
						// Calibers and then caliber types each use their own timestamp from the
						// request.
						List<Caliber> listCalibers = await resultCalibers;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listCalibers.Cast<Caliber>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// CALIBERS sync_client

						#region case "calibertypes sync_client"
						// Calibertypes
						var resultCalibertype = App.OfflineContext.CaliberTypes.GetListModifiedAsync(request.LastSyncCaliberTypes);
						List<CaliberTypes> listCalibertypes = await resultCalibertype;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listCalibertypes.Cast<CaliberTypes>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// CALIBERTYPES sync_client

						#region case "ammunitioncategories sync_client"
						// AmmunitionCategories
						var resultAmmunitionCategories = App.OfflineContext.AmmunitionCategories.GetListModifiedAsync(request.LastSyncAmmoCategories);
						// Ammunition categories are written one message before the ammunition rows
						// themselves.
						List<AmmunitionCategories> listAmmunitionCategories = await resultAmmunitionCategories;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listAmmunitionCategories.Cast<AmmunitionCategories>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// AMMUNITIONCATEGORIES sync_client

						#region case "ammunition sync_client"
						// Ammunition
						var resultAmmunition = App.OfflineContext.Ammunition.GetListModifiedAsync(request.LastSyncAmmo);
						List<Ammunition> listAmmunition = await resultAmmunition;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listAmmunition.Cast<Ammunition>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// AMMUNITION sync_client

						#region case "WalletTransactionHistory sync_client"
						// WalletTransactionHistory
						var resultWalletTransactionHistory = App.OfflineContext.WalletTransactionHistory.GetListModifiedAsync(request.LastSyncAmmo);
						List<WalletTransactionHistory> listWalletTransactionHistory = await resultWalletTransactionHistory;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listWalletTransactionHistory.Cast<WalletTransactionHistory>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// Wallettransactionhistory sync_client

						#region case "Salesdatahistory sync_client"
						// Salesdatahistory
						var resultSalesdataHistory = App.OfflineContext.SalesDataHistory.GetListModifiedAsync(request.LastSyncAmmo);
						List<SalesDataHistory> listSalesdataHistory = await resultSalesdataHistory;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listSalesdataHistory.Cast<SalesDataHistory>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// Salesdatahistory sync_client

						#region case "attendances history sync_client"
						// Attendances history
						var resultAttendanceHistory = App.OfflineContext.AttendanceHistory.GetListModifiedAsync(request.LastSyncAttendancesHistory);
						// History rows come from LastSyncAttendancesHistory and are changed in
						// place before serializing, so the added flag travels with each row.
						List<AttendanceHistory> listAttendanceHistory = await resultAttendanceHistory;

						foreach (AttendanceHistory item in listAttendanceHistory)
						{
							// One awaited lookup per history row fetches its attendance by
							// AttendanceId, and First takes the first match. If that lookup
							// returns no rows, First throws InvalidOperationException, and the
							// remaining lists are never written.
							var result1 = await	App.OfflineContext.Attendance.GetAttendanceById(item.AttendanceId);
							// The comparison with true means that, if IsMemberPresent is a
							// nullable bool, a null value falls into the else branch and is sent
							// as false; only an explicit true gives true.
							if (result1.First().IsMemberPresent == true)
							{
								item.MemberAttendance = true;
							}
							else
							{
								item.MemberAttendance = false;
							}
						}

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listAttendanceHistory.Cast<AttendanceHistory>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ATTENDANCES HISTORY sync_client

						#region case "attendancestatustype sync_client"
						// AttendanceStatusType
						var resultAttendancestatus = App.OfflineContext.AttendanceStatusType.GetListModifiedAsync(request.LastSyncAttendancesStatus);
						// Attendance status types use LastSyncAttendancesStatus, a timestamp
						// separate from the one for attendances.
						List<AttendanceStatusType> listAttendancestatus = await resultAttendancestatus;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listAttendancestatus.Cast<AttendanceStatusType>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ATTENDANCESTATUSTYPE sync_client

						#region case "membercategories sync_client"
						// MemberCategories
						var resultMemberCategories = App.OfflineContext.MemberCategories.GetListModifiedAsync(request.LastSyncMemberCategories);
						List<MemberCategories> listMemberCategories = await resultMemberCategories;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listMemberCategories.Cast<MemberCategories>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// MEMBERCATEGORIES sync_client

						#region case "targets sync_client"
						// Targets
						var resultTarget = App.OfflineContext.Target.GetListModifiedAsync(request.LastSyncTargets);
						// Targets, user roles and weapon categories each follow the same pattern
						// with their own request timestamp.
						List<Target> listTarget = await resultTarget;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listTarget.Cast<Target>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// TARGETS sync_client

						#region case "userroles sync_client"
						// UserRoles
						var resultUserRoles = App.OfflineContext.UserRoles.GetListModifiedAsync(request.LastSyncUserRoles);
						List<UserRoles> listUserRoles = await resultUserRoles;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listUserRoles.Cast<UserRoles>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// USERROLES sync_client

						#region case "weaponcategoies sync_client"
						// WeaponCategories
						var resultWeaponCategory = App.OfflineContext.WeaponCategory.GetListModifiedAsync(request.LastSyncWeaponCategories);
						List<WeaponCategory> listWeaponCategory = await resultWeaponCategory;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listWeaponCategory.Cast<WeaponCategory>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// WEAPONCATEGORIES sync_client

						#region case "iccresults sync_client"
						// Iccresults
						var resultIccresult = App.OfflineContext.SytarexResults.GetListModifiedAsync(request.LastSyncSytarexResult);
						// The SytarexResults table supplies this list, filtered by
						// LastSyncSytarexResult.
						List<SytarexResults> listIccresult = await resultIccresult;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listIccresult.Cast<SytarexResults>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ICCRESULTS sync_client

						#region case "weapontypes sync_client"
						// WeaponTypes
						var resultWeaponTypes = App.OfflineContext.WeaponTypes.GetListModifiedAsync(request.LastSyncWeaponTypes);
						List<WeaponTypes> listWeaponTypes = await resultWeaponTypes;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listWeaponTypes.Cast<WeaponTypes>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// WEAPONTYPES sync_client

						#region case "usertagtypes sync_client"
						// UserTagTypes
						var resultUserTagTypes = App.OfflineContext.UserTagTypes.GetListModifiedAsync(request.LastSyncUserTagTypes);
						// User tag types are written one message before the user tags that follow.
						List<UserTagTypes> listUserTagTypes = await resultUserTagTypes;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listUserTagTypes.Cast<UserTagTypes>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// USERTAGTYPES sync_client

						#region case "usertags sync_client"
						// UserTags
						var resultUserTags = App.OfflineContext.UserTags.GetListModifiedAsync(request.LastSyncUserTags);
						List<UserTags> listUserTags = await resultUserTags;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listUserTags.Cast<UserTags>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// USERTAGS sync_client

						#region case "weapons sync_client"
						// Weapons
						var resultWeapons = App.OfflineContext.Weapons.GetListAsync();
						// GetListAsync takes no timestamp, so every weapon row is sent on every
						// sync, whatever the request's last-sync values are.
						List<Weapons> listWeapons = await resultWeapons;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listWeapons.Cast<Weapons>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// WEAPONS sync_client

						#region case "canteenitems sync_client"
						// CanteenItems
						var resultCanteenItems = App.OfflineContext.CanteenItems.GetListModifiedAsync(request.LastSyncCanteenItems);
						List<CanteenItems> listCanteenItems = await resultCanteenItems;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listCanteenItems.Cast<CanteenItems>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// CANTEENITEMS sync_client

						#region case "introduceeregister sync_client"
						// IntroduceeRegister
						var resultIntroduceeRegister = App.OfflineContext.IntroduceeRegister.GetListModifiedAsync(request.LastSyncIntroduceeRegister);
						// Introducee register rows since LastSyncIntroduceeRegister, followed by
						// handout history since LastSyncWeaponsHandoutHistory.
						List<IntroduceeRegister> listIntroduceeRegister = await resultIntroduceeRegister;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listIntroduceeRegister.Cast<IntroduceeRegister>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// INTRODUCEEREGISTER sync_client

						#region case "weaponshandouthistory sync_client"
						// WeaponsHandoutHistory
						var resultWeaponsHandoutHistory = App.OfflineContext.WeaponsHandoutHistory.GetListModifiedAsync(request.LastSyncWeaponsHandoutHistory);
						List<WeaponsHandoutHistory> listWeaponsHandoutHistory = await resultWeaponsHandoutHistory;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listWeaponsHandoutHistory.Cast<WeaponsHandoutHistory>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// WEAPONSHANDOUTHISTORY sync_client

						#region case "icctypes sync_client"
						// SytarexTypes
						var resultSytarexTypes = App.OfflineContext.SytarexTypes.GetListModifiedAsync(request.LastSyncSytarexTypes);
						// SytarexTypes are written one message before SytarexCards, each with its
						// own timestamp.
						List<SytarexTypes> listSytarexTypes = await resultSytarexTypes;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listSytarexTypes.Cast<SytarexTypes>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ICCTYPES sync_client

						#region case "icccards sync_client"
						// SytarexCards
						var resultSytarexCards = App.OfflineContext.SytarexCards.GetListModifiedAsync(request.LastSyncSytarexCards);
						List<SytarexCards> listSytarexCards = await resultSytarexCards;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listSytarexCards.Cast<SytarexCards>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// ICCCARDS sync_client

						#region case "settings sync_client"
						// Settings
						var resultSettings = App.OfflineContext.Setting.GetActualListModifiedAsync(request.LastSyncSettings);
						// Settings come from GetActualListModifiedAsync rather than the
						// GetListModifiedAsync used by the other tables, though it is still
						// filtered by LastSyncSettings.
						List<Setting> listSettings = await resultSettings;

						listToJsonString = System.Text.Json.JsonSerializer.Serialize(listSettings.Cast<Setting>().ToList());
						await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
						#endregion /// SETTINGS sync_client

						#region case "validate sync_client"
						// UserSettings
						// ValidateKeyCode
						string lcl_keycode = request.key;
						// Both settings lookups start before either is awaited, so the two queries
						// can be in progress at the same time.
						var resultLicence = App.OfflineContext.Setting.SpecificListAsync(Database.Models.enuSettings.Licence.ToString());
						var resultCompare = App.OfflineContext.Setting.SpecificListAsync(Database.Models.enuSettings.SaveDataFileLocation.ToString());
						List<Setting> listValidateLicence = await resultLicence;
						List<Setting> listValidateCompare = await resultCompare;
						// If either setting is missing, the key check and the user settings list
						// are both skipped, and the connection closes right after the settings
						// list.
						if (listValidateLicence.Count != 0 && listValidateCompare.Count != 0)
						{
							// The expected key is the hash of the licence value, an underscore,
							// the save-location value, another underscore and a fixed suffix. For
							// example, stored values A and B give the hash of A_B_ followed by
							// that suffix. Only the first row of each lookup is used, and == needs
							// an exact, case-sensitive string match with request.key.
							if (App.Engine.Hash(listValidateLicence.First().SpecificValue.ToString() + "_" + listValidateCompare.First().SpecificValue.ToString() + "_prinovex") == request.key)
							{
								// Delta sync toegelaten op basis van keycode
								var resultUsers = App.OfflineContext.UserSettings.GetListModifiedAsync(request.LastSyncUserSettings);
								// On a match, user settings changed since LastSyncUserSettings are
								// the final list. On a mismatch, nothing is written in their
								// place, so the peer receives one list fewer before the connection
								// closes.
								List<UserSettings> listUsers = await resultUsers;

								listToJsonString = System.Text.Json.JsonSerializer.Serialize(listUsers.Cast<UserSettings>().ToList());
								await (App.Engine.Encrypt.EncryptMessage(listToJsonString, "BRIVEVIOProServer1_5_8")).WriteAsync(stream);
							}
						}

						#endregion /// VALIDATE sync_client


					}
				}
			}
		}
	}
}
