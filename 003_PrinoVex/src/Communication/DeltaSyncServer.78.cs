/*
 * Handles one sync request from a client device and answers it through Send. The first character
 * of the request string picks the handler. 'C' returns the full starting snapshot of settings,
 * member records and every supporting table, 'D' looks up one member, and 'G' stores incoming
 * settings. Every other letter merges a client list for one table into the local database by id
 * and edit timestamp. Those merge handlers then reply with a no-data status when both lists match,
 * or with the server's list otherwise. Member data comes from _databaseHqService; all other tables
 * come from _databaseLocalService.
 */
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Azure.Core;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using PrinoVex.Helper.Services.Http;
using PrinoVex.Helper.Services.Settings;
using PrinoVex.Helper.Services.Settings.Interfaces;
using PrinoVex.Services;
using PrinoVex.Services.Enums;
using PrinoVex.Views;
using PrinoVex.Services.Interfaces;
using PrinoVex.ViewModels;
using PrinoVex.ViewModels.ViewModels;
using PrinoVex.Views.Helper;
using PrinoVex.Views.Helper.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.AppNotifications;
using Plugin.Maui.Audio;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using PrinoVex.Database;
using PrinoVex.Database.Services.DatabaseOperations.Interfaces;
using PrinoVex.Services.Database;
using PrinoVex.Services.Database.Interfaces;
using PrinoVex.Views.Controls.SytarexCard;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Mollie.Api.Models.Payment;
using Newtonsoft.Json;
using Syncfusion.Maui.Inputs;
using static PrinoVex.Database.Models.Database;
using File = System.IO.File;
using Setting = PrinoVex.Database.Models.Setting;
using Socket = System.Net.Sockets.Socket;
using static PrinoVex.Database.Models.Interfaces.IDeltaSync;
using static PrinoVex.Services.Syncing.ErrorCodes;
using PrinoVex.Services.Syncing;
using PrinoVex.Database.Models.Interfaces;
using Path = System.IO.Path;
using Point = Microsoft.Maui.Graphics.Point;

namespace PrinoVex.Communication
{
	internal partial class DeltaSyncServer
	{
		// -----------------------------------------------------------------
		// Main sync request dispatcher
		// -----------------------------------------------------------------
		/// <summary>
		/// Processes a client sync request and sends a JSON response back
		/// to the client.
		/// </summary>
		private async Task Sync(object obj)
		{
			// The cast throws InvalidCastException when obj is anything other than a
			// ClientServerRequest. The parameter is typed object, so the type is only checked
			// here, at run time.
			var request = (ClientServerRequest)obj;

			// Starts at ERROR_SUCCESS and is serialized only for status replies: the no-data
			// answer of the merge handlers and the failed member lookup. Replies that carry a
			// payload use data instead.
			var response = new ClientServerRequestResponse
			{
				ResponseStatus = (uint)ERROR_SUCCESS
			};

			// Echoes the request string back, so the client can pair the reply with its request.
			// Each handler fills Data with a JSON payload before sending.
			var data = new ClientServerRequestResponseData
			{
				Request = request.Request
			};

			// Only the first character is read, and case matters, so 'A' and 'a' reach different
			// handlers. A letter with no case below sends no reply at all. An empty request string
			// throws before any case runs.
			switch (request.Request[0])
			{
				// ---------------------------------------------------------
				// Connect: returns the metadata every device starts from
				// (settings, supporting tables, last seen timestamps).
				// ---------------------------------------------------------
				case 'C':
					// May deserialize to null. Only its LastEditedByClient value is used, further
					// down, to decide whether the weapon table settings are sent again.
					var requestDeltaSyncClientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);

					// Materialized to a List because this case later adds, removes and looks up
					// entries before sending it as the Settings part of the reply.
					var settings = (await _databaseLocalService.GetSettings()).ToList();
					// The value of the local RegisterName setting selects which member records the
					// HQ service returns. If that setting is absent, Find returns null and reading
					// SettingsValue throws.
					var shooterDataModels = await _databaseHqService.GetShooterDataModels(settings.Find(v => v.SettingsName == SettingsManager.DatabaseSettingKeys.RegisterName).SettingsValue);
					// The most recently edited member record. It is null when the HQ list is
					// empty, which makes both timestamp settings added below carry null values.
					var lastShooterDataModel = shooterDataModels.OrderByDescending(v => v.LastEdited).FirstOrDefault();

					var memberChangedDateResponse = new List<MemberChangedDateResponse>();
					// Makes one awaited HQ call per member, one after another, so this step takes
					// longer as the register grows.
					foreach (var memberShipId in shooterDataModels.Select(v => v.MembershipId))
					{
						var shooterDateChanged = await _databaseHqService.GetMemberLatestChange(memberShipId);

						memberChangedDateResponse.Add(new MemberChangedDateResponse
						{
							MemberShipId = memberShipId,
							LastEdited = shooterDateChanged
						});
					}

					// Timestamps worked out on the server are sent as ordinary settings next to
					// the stored ones, so clients read them the same way as any other setting.
					settings.Add(new Setting
					{
						SettingsName = SettingsManager.DatabaseSettingKeys.LastShootMasterEdit,
						SettingsValue = lastShooterDataModel?.LastEdited.ToString()
					});

					// Uses the same null-propagation as above: with no member records, the
					// category timestamp value is null.
					settings.Add(new Setting
					{
						SettingsName = SettingsManager.DatabaseSettingKeys.LastShootMasterMemberCategoryEdit,
						SettingsValue = lastShooterDataModel?.LastEditedCategory.ToString()
					});

					// Each member gets its own key made from a fixed prefix and the membership id.
					// For example, membership id 42 gives MemberListTimeStamps_42.
					foreach (var mcr in memberChangedDateResponse)
					{
						settings.Add(new Setting
						{
							SettingsName = $"MemberListTimeStamps_{mcr.MemberShipId}",
							SettingsValue = mcr.LastEdited.ToString()
						});
					}
					
					// The server's stored LastEdited setting is compared against the client's own
					// timestamp to decide whether the weapon table settings must be resent.
					var settingsSnapshot = settings.Find(s => s.SettingsName == SettingsManager.DatabaseSettingKeys.LastEdited);
					string clientSnapshotString = requestDeltaSyncClientConnect?.LastEditedByClient;
					
					// The resend happens only when the payload, the server setting and the client
					// timestamp are all present. Otherwise the list goes out as it was read.
					if (requestDeltaSyncClientConnect != null && settingsSnapshot != null && !string.IsNullOrEmpty(clientSnapshotString))
					{
						// Both values are parsed with the current culture and converted to UTC
						// before comparing; a value without a zone is treated as local time. Only
						// a strictly newer server value triggers the resend; equal values do not.
						// An unparsable value makes DateTime.Parse throw FormatException.
						if (DateTime.Parse(settingsSnapshot.SettingsValue).ToUniversalTime() > DateTime.Parse(clientSnapshotString).ToUniversalTime())
						{
							//Resend all comp settings...
							settings.RemoveAll(v => v.SettingsName.StartsWith("WeaponTableConfigKey") || v.SettingsName.StartsWith("WeaponTableSortKey"));
							// The weapon table entries were removed just above, so these re-reads
							// add them back without leaving the earlier copies in the list.
							settings.AddRange(await _databaseLocalService.GetSettings("WeaponTableConfigKey"));
							settings.AddRange(await _databaseLocalService.GetSettings("WeaponTableSortKey"));
							settings.AddRange(await _databaseLocalService.GetSettings("myRegionId"));
						}
					}

					// Add the registered adult members
					var registered = (await _databaseHqService.GetMembers())
						.Where(x => x.DateOfBirth != null && (x.MembershipLevelId == 1 || x.MembershipLevelId == 6) && x.IsMember == true
							   && DateTime.Now.Year - x.DateOfBirth.Value.Year >= 12)
						.Select(x => new Setting { SettingsName = x.MembershipId, SettingsValue = "" })
						.ToList<Setting>();					
					// The member query above keeps members with a known date of birth,
					// MembershipLevelId 1 or 6, and IsMember set. Age is checked by calendar year
					// only, so someone born in December of year Y passes from January of year Y+12
					// while still eleven. Each member becomes a setting named by its MembershipId
					// with an empty value.
					settings.AddRange(registered);

					// Mail and SMTP entries are picked by name prefix from the finished list, so a
					// prefix also matches any longer key that starts with it.
					var mailFTP = settings.Where(v => v.SettingsName.StartsWith("MailSubject") || v.SettingsName.StartsWith("MailBody") || v.SettingsName.StartsWith("SmtpHost") || v.SettingsName.StartsWith("SmtpFrom") || v.SettingsName.StartsWith("SmtpTo") ||
						v.SettingsName.StartsWith("SmtpPort") || v.SettingsName.StartsWith("SmtpUser") || v.SettingsName.StartsWith("SmtpPassword") || v.SettingsName.StartsWith("UseSSL") || v.SettingsName.StartsWith("TestMailAdress")).ToList();
					// The same prefixes are removed from the plain list, so these values leave the
					// server only inside the encrypted entry built next. This condition and the
					// one above must stay identical; otherwise an entry is either lost or sent
					// both ways.
					settings.RemoveAll(v => v.SettingsName.StartsWith("MailSubject") || v.SettingsName.StartsWith("MailBody") || v.SettingsName.StartsWith("SmtpHost") || v.SettingsName.StartsWith("SmtpFrom") || v.SettingsName.StartsWith("SmtpTo") ||
                        v.SettingsName.StartsWith("SmtpPort") || v.SettingsName.StartsWith("SmtpUser") || v.SettingsName.StartsWith("SmtpPassword") || v.SettingsName.StartsWith("UseSSL") || v.SettingsName.StartsWith("TestMailAdress"));
                    // Serialized with Newtonsoft into a JSON array of Setting objects before
                    // encryption.
                    var mailSettings = Newtonsoft.Json.JsonConvert.SerializeObject(mailFTP);
					// Encrypted through EncryptionService with the KEY_CLIENT_SERVER_COMMUNICATION
					// constant. The result is a byte array, which is why it is Base64 encoded
					// before going into a string setting.
					var mailSettingsctypt = EncryptionService.EncryptStringWithAESAsync(mailSettings, SecretKeys.KEY_CLIENT_SERVER_COMMUNICATION);					
					// Clients find the encrypted block under the SendConfigJson key. To read it
					// they must Base64 decode it, decrypt it with the same key, then deserialize
					// the list of settings.
					settings.Add(new Setting
                    {
                        SettingsName = CompanySettingsKeys.SendConfigJson,
                        SettingsValue = Convert.ToBase64String(mailSettingsctypt)
					});

					// Builds the whole connect reply as one object. Each table read is awaited in
					// turn in the listed order, so one failing read throws before anything is
					// sent. Sales history is limited to purchases from midnight six months before
					// today up to midnight at the start of tomorrow, both bounds included. For
					// example, if today is the 15th, the window runs from the 15th six months back
					// at 00:00 to the 16th at 00:00.
					data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(new RequestDeltaSyncClientConnectResponse
					{
						Settings = settings,
						ShooterDataResponse = shooterDataModels,
						CaliberResponse = (await _databaseLocalService.GetCalibers()).ToList(),
						CaliberTypesResponse = (await _databaseLocalService.GetCaliberTypes()).ToList(),
						AmmunitionsCategoryResponse = (await _databaseLocalService.GetAmmunitionCategory()).ToList(),
						AmmunitionsResponse = (await _databaseLocalService.GetAmmunitions()).ToList(),
						WalletTransactionResponse = (await _databaseLocalService.GetWalletTransactionHistory()).ToList(),
						SalesDataHistoryResponse = (await _databaseLocalService.GetSalesDataHistories()).Where(x => x.DateOfPurchase >= DateTime.Now.Date.AddMonths(-6) && x.DateOfPurchase <= DateTime.Now.Date.AddDays(1)).ToList(),
						AttendanceHistoryResponse = (await _databaseLocalService.GetAttendanceHistories()).ToList(),
						AttendanceResponse = await _databaseLocalService.GetAttendance(),
						AttendanceStatusTypeResponse = (await _databaseLocalService.GetAttendanceStatusTypes()).ToList(),
						MemberCategoriesRepsonse = (await _databaseLocalService.GetMemberCategories()).ToList(),
						TargetsResponse = (await _databaseLocalService.GetTargets()).ToList(),
						UserRolesResponse = (await _databaseLocalService.GetUserRoles()).ToList(),
						WeaponCategoryResponse = (await _databaseLocalService.GetWeaponCategories()).ToList(),
						SytarexResultsResponse = (await _databaseLocalService.GetSytarexResults()).ToList(),
						WeaponTypesResponse = (await _databaseLocalService.GetWeaponTypes()).ToList(),
						UserTagTypesResponse = (await _databaseLocalService.GetUserTagTypes()).ToList(),
						UserTagsResponse = (await _databaseLocalService.GetUserTags()).ToList(),
						WeaponsResponse = (await _databaseLocalService.GetWeapons()).ToList(),
						CanteenItemsResponse = (await _databaseLocalService.GetCanteenItems()).ToList(),
						IntroduceeRegisterResponse = (await _databaseLocalService.GetIntroduceeRegisters()).ToList(),
						WeaponsHandoutHistoriesResponse = (await _databaseLocalService.GetWeaponsHandoutHistories()).ToList(),
						SytarexTypesResponse = (await _databaseLocalService.GetSytarexTypes()).ToList(),
						SytarexCardsResponse = (await _databaseLocalService.GetSytarexCard()).ToList(),
						UserSettingsResponse = (await _databaseLocalService.GetUserSettings()).ToList(),
                        MemberChangedDateResponse = memberChangedDateResponse
                    });
					// The data object is serialized a second time, so the payload reaches the
					// client as a JSON string inside JSON. The reply is addressed to "Response_"
					// followed by the full request string.
					Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");

					break;
				// --------------------------------------
				// -- Universal Database Access Events --
				// -------------------------------------
				case 'D':
					// Inside this case the first character is always 'D', so only the "_Error_"
					// test decides the branch. Requests containing "_Error_" fall into the empty
					// branch and get no reply.
					if (request.Request.StartsWith('D') && request.Request.Contains("_Error_"))
					{

					}
					else
					{
						// Splits on underscores and takes the third part as the member id, so
						// "D_Member_123" gives "123". The split and the indexing sit outside the
						// try, so a request with fewer than three parts throws here instead of
						// receiving the failure reply.
						var parameters = request.Request.Split('_');
						var memberid = parameters[2];
						try
						{
							// Any exception from the lookup or the serialization lands in the
							// catch below and becomes status 13.
							var memberinfo = await _databaseLocalService.GetShooterDataModel(memberid);
							// The member is serialized to JSON and then turned into UTF-8 bytes.
							// Newtonsoft writes a byte array as a Base64 string, so the client
							// receives a JSON string holding the Base64 of the member JSON.
							var data2 = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(memberinfo));
							// This reply goes to request.EndPoint, while every other reply in this
							// method goes to "Response_" plus the request string.
							Send(Newtonsoft.Json.JsonConvert.SerializeObject(data2), request.EndPoint);
						}
						catch (Exception)
						{
							// A fixed user-facing failure text, returned as is together with
							// status 13.
							response.Data = "Aanmelding mislukt, ungeldig lidnummer";
							response.ResponseStatus = 13;
							// Sent on the usual response channel, not on the endpoint that a
							// successful lookup uses.
							Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
						}
					}
						break;

				// ---------------------------------------------------------
				// Bulk update requests follow a common pattern: the client
				// sends its current list, the server merges it per id and
				// responds with one of:
				//   • a no data status when both lists are equal
				//   • the server's full list otherwise
				// ---------------------------------------------------------
				//Shooter Data Models
				case 'A':
					// The client's full list of member records. The server rows are then fetched
					// for exactly the membership ids in that list.
					var listShooterDataModels = JsonConvert.DeserializeObject<List<ShooterDataModel>>(request.Data);
					var listMemberShipId = listShooterDataModels.Select(v => v.MembershipId).ToArray();
					var databaseShooterDataModels = await _databaseLocalService.GetShooterDataModel(listMemberShipId);
					var listNotCompared = new List<ShooterDataModel>();

					// Only when the two counts differ does the code look for server rows whose
					// MembershipId is missing from the client list. With equal counts,
					// listNotCompared stays empty.
					if (listShooterDataModels.Count != databaseShooterDataModels.Count)
					{
						// For each server row, All scans the whole client list, so the work grows
						// with the product of the two list sizes.
						listNotCompared = databaseShooterDataModels.Where(p => listShooterDataModels.All(p2 => p2.MembershipId != p.MembershipId)).ToList();      
					}

					foreach (var newShooterDataModel in listShooterDataModels)
					{
						// Matched by MembershipId. A client member with no server row goes to
						// InsertOrUpdate in the else branch.
						var existingModel = databaseShooterDataModels.Find(v =>	v.MembershipId == newShooterDataModel.MembershipId);

						if (existingModel != null)
						{
							// A member is skipped only when both the profile timestamp and the
							// image timestamp match. If either differs, the checks below run.
							if (existingModel.LastEdited == newShooterDataModel.LastEdited && existingModel.LastEditedImage == newShooterDataModel.LastEditedImage)
							{
								continue;
							}

							//Copy latest edit data over the request model
							if (existingModel.LastEdited > newShooterDataModel.LastEdited)
							{
								// Runs only when the server's profile edit is strictly newer. The
								// image is checked on its own below, so one member can take
								// different paths for its data and for its image.
								Debug.WriteLine($"Updating {newShooterDataModel.MembershipId}'s profile data");
								existingModel.UpdateShooterDataModel(newShooterDataModel);
							}

							// Image data follows the same rule: UpdateImageData runs on the server
							// copy only when the server's image timestamp is strictly newer.
							if (existingModel.LastEditedImage > newShooterDataModel.LastEditedImage)
							{
								Debug.WriteLine($"Updating {newShooterDataModel.MembershipId}'s profile image");
								existingModel.UpdateImageData(newShooterDataModel);
							}
						}
						else
						{
							// Members unknown to the server are stored as sent, with no timestamp
							// check.
							await _databaseLocalService.InsertOrUpdate(newShooterDataModel);
						}
					}

					// When the server holds members the client lacks, only those rows are returned
					// and the case ends early, skipping the equality check below.
					if (listNotCompared.Count > 0)
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(listNotCompared);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
						listNotCompared = null;
						break;
					}

					// SequenceEqual compares element by element in order, using the element type's
					// Equals. The same members in a different order therefore count as different,
					// and the server list is sent.
					if (databaseShooterDataModels.Count == listShooterDataModels.Count && databaseShooterDataModels.SequenceEqual(listShooterDataModels))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						// Otherwise the server rows for the requested ids go back, so the client
						// can take them over.
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseShooterDataModels);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;
				//Weapon Categories
				case 'B':
					// Weapon categories matched by Id, with LastEdited compared directly as
					// values. Case 'W' handles the same type through cleaned timestamp strings
					// instead.
					var listWeaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(request.Data);
					var databaseWeaponCategories = await _databaseLocalService.GetWeaponCategories();

					foreach (var newWeaponCategory in listWeaponCategories)
					{
						var existingModel = databaseWeaponCategories.Find(v => v.Id == newWeaponCategory.Id);

						if (existingModel != null)
						{
							// Equal timestamps skip the item. When the server's timestamp is
							// newer, UpdateWeaponCategory runs on the server copy with the client
							// item. A newer client item leads to no write in this case.
							if (existingModel.LastEdited == newWeaponCategory.LastEdited)
							{
								continue;
							}

							//Copy latest edit data over the request model
							if (existingModel.LastEdited > newWeaponCategory.LastEdited)
							{
								existingModel.UpdateWeaponCategory(newWeaponCategory);
							}
						}
						else
						{
							// Ids the server does not have are inserted as sent.
							await _databaseLocalService.InsertOrUpdate(newWeaponCategory);
						}
					}


					// Same reply rule as every merge case: a no-data status when the lists are
					// equal in count and order, otherwise the server's full list.
					if (databaseWeaponCategories.Count == listWeaponCategories.Count && databaseWeaponCategories.SequenceEqual(listWeaponCategories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWeaponCategories);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;
					
				// --------------------------------------
				// -- New Settings Handling --
				// -------------------------------------
				case 'G':
					// Reuses the settings variable declared in case 'C'. All sections of a switch
					// share one scope, so it cannot be declared again here.
					settings = JsonConvert.DeserializeObject<List<Setting>>(request.Data);

					// The stored settings are read once; each incoming setting is then matched by
					// exact SettingsName.
					var databaseSettings = await _databaseLocalService.GetSettings();
					foreach (var setting in settings)
					{
						var existingSetting = databaseSettings.FirstOrDefault(v => v.SettingsName == setting.SettingsName);
						if (existingSetting is not null)
						{
							// Reduces each value to a possible timestamp:
							// RemoveWhiteSpaceAndSpecialChars runs first, then only digits and the
							// characters - : / _ are kept. Settings that are not timestamps mostly
							// fail to parse after this and are then always overwritten.
							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingSetting.SettingsValue.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(setting.SettingsValue.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							// Writes when either value fails to parse, or when the stored time is
							// not later than the incoming one. Equal times still write; only a
							// strictly newer stored time keeps the server setting. A null
							// SettingsValue on either side throws on ToString.
							if (!DateTime.TryParse(existingItemDateTimeString, out var existingItemDate) || !DateTime.TryParse(updatedItemDateTimeString, out var updatedItemDate) || existingItemDate <= updatedItemDate)
							{
								await _databaseLocalService.InsertOrUpdate(setting);
							}
						}
						else
						{
							// Names not yet stored are written as sent.
							await _databaseLocalService.InsertOrUpdate(setting);
						}
					}
					// This case sends no reply at all, so the client gets nothing back for 'G'.
					break;

				// --------------------------------------
				// -- New Caliber Type Handling --
				// -------------------------------------
				case 'H':
					// Caliber types matched by Id. Their LastEdited values are compared as cleaned
					// strings, and spaces survive the cleaning here, unlike in 'G'.
					var caliberTypes = JsonConvert.DeserializeObject<List<CaliberTypes>>(request.Data);
					var databaseCaliberTypes = await _databaseLocalService.GetCaliberTypes();

					foreach (var correspondingItem in caliberTypes)
					{
						var existingModel = databaseCaliberTypes.FirstOrDefault(v => v.Id == correspondingItem.Id);

						// Stays at default (null) when the server has no row. It is only read
						// inside the branch where a row exists, so the null never reaches
						// DateTime.Parse.
						var existingItemDateTimeString = existingModel is not null ? string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' ')) : default;
                        var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' '));

						if (existingModel != null)
						{
							// Identical strings skip before parsing, so equal timestamps never
							// reach DateTime.Parse.
							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							//Copy latest edit data over the request model
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								// Runs only when the server's cleaned timestamp parses to a later
								// time. An older server row gets no write here. DateTime.Parse
								// throws FormatException if cleaning leaves text that cannot be
								// parsed.
								existingModel.UpdateCaliberTypeModel(correspondingItem);
							}
						}
						else
						{
							// New ids are inserted as sent.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					// The server list used for this reply is the one read before the loop.
					if (databaseCaliberTypes.Count == caliberTypes.Count && databaseCaliberTypes.SequenceEqual(caliberTypes))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseCaliberTypes);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Ammo Category Handling --
				// -------------------------------------
				case 'J':
					// Ammunition categories follow the same cleaned-string timestamp steps as
					// caliber types.
					var ammunitionCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(request.Data);
					var databaseAmmoCategories = await _databaseLocalService.GetAmmunitionCategory();

					foreach (var correspondingItem in ammunitionCategories)
					{
						var existingModel = databaseAmmoCategories.FirstOrDefault(v => v.Id == correspondingItem.Id);
						var existingItemDateTimeString = existingModel is not null ? string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' ')) : default;
                        var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' '));
					   
						if (existingModel != null)
						{
							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							// A server row that parses to a later time gets UpdateImageData called
							// with the client item. An equal or older server row gets no write.
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								existingModel.UpdateImageData(correspondingItem);
							}
						}
						else
						{
							// Unknown ids are inserted as sent.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					// Reply chosen by count and ordered equality, as in the other merge cases.
					if (databaseAmmoCategories.Count == ammunitionCategories.Count && databaseAmmoCategories.SequenceEqual(ammunitionCategories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseAmmoCategories);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Calibers Handling --
				// -------------------------------------
				case 'K':
					// Calibers matched by Id, with LastEdited compared as cleaned strings with
					// spaces kept.
					var calibers = JsonConvert.DeserializeObject<List<Caliber>>(request.Data);
					var databaseCalibers = await _databaseLocalService.GetCalibers();

					foreach (var correspondingItem in calibers)
					{
						var existingModel = databaseCalibers.FirstOrDefault(v => v.Id == correspondingItem.Id);
						
						var existingItemDateTimeString = existingModel is not null ? string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' ')) : default;
						var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' '));

						if (existingModel != null)
						{
							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							//Copy latest edit data over the request model
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								// Called only for a server row whose timestamp parses to a later
								// time. Older server rows stay untouched in this case.
								existingModel.UpdateCaliberModel(correspondingItem);
							}
						}
						else
						{
							// Ids missing on the server are inserted.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					if (databaseCalibers.Count == calibers.Count && databaseCalibers.SequenceEqual(calibers))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseCalibers);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Ammunition Handling --
				// -------------------------------------
				case 'M':
					// Ammunition matched by Id, using the same string-then-parse timestamp check.
					var ammunitions = JsonConvert.DeserializeObject<List<Ammunition>>(request.Data);
					var databaseAmmunition = await _databaseLocalService.GetAmmunitions();

					foreach (var correspondingItem in ammunitions)
					{
						var existingModel = databaseAmmunition.FirstOrDefault(v => v.Id == correspondingItem.Id);
						var existingItemDateTimeString = existingModel is not null ? string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' ')) : default;
						var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_' || c == ' '));

						if (existingModel is not null)
						{
							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							//Copy latest edit data over the request model
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								// Runs only when the server's timestamp is later after parsing.
								existingModel.UpdateAmmunitionModel(correspondingItem);
							}

						}
						else
						{
							// New ammunition ids are inserted as sent.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					if (databaseAmmunition.Count == ammunitions.Count && databaseAmmunition.SequenceEqual(ammunitions))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseAmmunition);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Wallet Transaction Handling --
				// -------------------------------------
				case 'O':
					// Wallet transactions are append-only here: only ids absent on the server are
					// inserted, and an existing row is never changed by a client copy.
					var walletTransactionHistories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
					var databaseWalletTransactionHistory = await _databaseLocalService.GetWalletTransactionHistory();

					foreach (var correspondingItem in walletTransactionHistories)
					{
						var existingModel = databaseWalletTransactionHistory.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel is null)
						{
							// The client row is written as is. No timestamp decides anything for
							// this table.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					// Any count or order difference sends the full server history back.
					if (databaseWalletTransactionHistory.Count == walletTransactionHistories.Count && databaseWalletTransactionHistory.SequenceEqual(walletTransactionHistories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWalletTransactionHistory);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Sales Data History Handling --
				// -------------------------------------
				case 'P':
					// Sales history is append-only by Id. The comparison uses the full history
					// from GetSalesDataHistories, not the six-month window used in the connect
					// reply.
					var salesDataHistories = JsonConvert.DeserializeObject<List<SalesDataHistory>>(request.Data);
					var databaseSalesDataHistories = await _databaseLocalService.GetSalesDataHistories();

					foreach (var correspondingItem in salesDataHistories)
					{
						var existingModel = databaseSalesDataHistories.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel is null)
						{
							// Unknown ids are inserted; known ones are left alone.
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					if (databaseSalesDataHistories.Count == salesDataHistories.Count && databaseSalesDataHistories.SequenceEqual(salesDataHistories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseSalesDataHistories);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Attendance History Handling --
				// -------------------------------------
				case 'Q':
					// Attendance history is append-only by Id, like the wallet and sales tables.
					var attendanceHistories = JsonConvert.DeserializeObject<List<AttendanceHistory>>(request.Data);
					var databaseAttendanceHistories = await _databaseLocalService.GetAttendanceHistories();

					foreach (var correspondingItem in attendanceHistories)
					{
						var existingModel = databaseAttendanceHistories.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel is null)
						{
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					// Reply decided from the server list read before the loop.
					if (databaseAttendanceHistories.Count == attendanceHistories.Count && databaseAttendanceHistories.SequenceEqual(attendanceHistories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseAttendanceHistories);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Attendance Handling --
				// -------------------------------------
				case 'R':
					// Attendance rows are matched on more than the Id, see the lookup below.
					var attendance = JsonConvert.DeserializeObject<List<Attendance>>(request.Data);
					var databaseAttendance = await _databaseLocalService.GetAttendance();

					foreach (var correspondingItem in attendance)
					{
						// A row matches only when Id, StatusId and calendar day all agree. A
						// change of status or day therefore counts as a new row, which is written
						// below without any timestamp check.
						var existingModel = databaseAttendance.FirstOrDefault(v => v.Id == correspondingItem.Id && v.StatusId == correspondingItem.StatusId && v.Date.Date == correspondingItem.Date.Date);

						if (existingModel != null)
						{
							// LastUpdated is cleaned without keeping spaces, then compared first
							// as a string and, if different, as a parsed time.
							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastUpdated.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastUpdated.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							// A server row that parses later is kept, and the client row is
							// skipped.
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								continue;
							}
						}

						// Reached for unmatched rows and for matched rows whose client timestamp
						// parses to the same or a later time.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseAttendance.Count == attendance.Count && databaseAttendance.SequenceEqual(attendance))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseAttendance);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Attendance Status Handling --
				// -------------------------------------
				case 'S':
					// Attendance status types are insert-only by Id.
					var attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(request.Data);
					var databaseAttendanceStatusType = await _databaseLocalService.GetAttendanceStatusTypes();

					foreach (var correspondingItem in attendanceStatusTypes)
					{
						var existingModel = databaseAttendanceStatusType.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel is null)
						{
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					if (databaseAttendanceStatusType.Count == attendanceStatusTypes.Count && databaseAttendanceStatusType.SequenceEqual(attendanceStatusTypes))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseAttendanceStatusType);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Member Category Handling --
				// -------------------------------------
				case 'T':
					// Member categories compare LastEditedDate directly: equal values, or a newer
					// server value, skip the item.
					var memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(request.Data);
					var databaseMemberCategories = await _databaseLocalService.GetMemberCategories();

					foreach (var correspondingItem in memberCategories)
					{
						var existingModel = databaseMemberCategories.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel != null)
						{
							if (existingModel.LastEditedDate == correspondingItem.LastEditedDate)
							{
								continue;
							}

							if (existingModel.LastEditedDate > correspondingItem.LastEditedDate)
							{
								continue;
							}
						}

						// Reached for new ids and for rows where the client's LastEditedDate is
						// strictly later.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseMemberCategories.Count == memberCategories.Count && databaseMemberCategories.SequenceEqual(memberCategories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseMemberCategories);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Target Handling --
				// -------------------------------------
				case 'U':

					// Targets are decided by file extensions, CreationDate and ModifyDate, in that
					// order.
					var targets = JsonConvert.DeserializeObject<List<Target>>(request.Data);
					var databaseTargets = await _databaseLocalService.GetTargets();

					foreach (var target in targets)
					{
						var existingModel = databaseTargets.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel != null)
						{
							// Id is already equal from the lookup, so this skip depends on both
							// file extensions and CreationDate matching.
							if (existingModel.Id == target.Id
								&& existingModel.FileExtensionAll == target.FileExtensionAll
								&& existingModel.FileExtensionFB == target.FileExtensionFB
								&& existingModel.CreationDate == target.CreationDate)
							{
								continue;
							}

							// A server target with a later CreationDate is kept as is.
							if (existingModel.CreationDate > target.CreationDate)
							{
								continue;
							}

							// ModifyDate on both sides is cleaned without spaces before parsing.
							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.ModifyDate.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(target.ModifyDate.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							// The client target is written only when its ModifyDate parses to a
							// strictly later time. Equal or older values leave the server row
							// unchanged.
							if (DateTime.Parse(existingItemDateTimeString) < DateTime.Parse(updatedItemDateTimeString))
							{
								await _databaseLocalService.InsertOrUpdate(target);
							}
						}
						else
						{
							// Targets the server lacks are inserted.
							await _databaseLocalService.InsertOrUpdate(target);
						}
					}

					if (databaseTargets.Count == targets.Count && databaseTargets.SequenceEqual(targets))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseTargets);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New User Roles Handling --
				// -------------------------------------
				case 'V':
					// User roles compare LastEdited directly. Equal values, or a newer server
					// value, keep the server row.
					var userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(request.Data);
					var databaseUserRoles = await _databaseLocalService.GetUserRoles();

					foreach (var correspondingItem in userRoles)
					{
						var existingModel = databaseUserRoles.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel != null)
						{
							if (existingModel.LastEdited == correspondingItem.LastEdited)
							{
								continue;
							}

							if (existingModel.LastEdited > correspondingItem.LastEdited)
							{
								continue;
							}
						}

						// Reached for new ids and for client roles with a strictly later
						// LastEdited.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseUserRoles.Count == userRoles.Count && databaseUserRoles.SequenceEqual(userRoles))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseUserRoles);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Weapon Category Handling --
				// -------------------------------------
				case 'W':
					// Weapon categories, handled here through cleaned timestamp strings rather
					// than the direct value comparison of case 'B'.
					var weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(request.Data);
					var databaseWeaponCategory = await _databaseLocalService.GetWeaponCategories();

					foreach (var correspondingItem in weaponCategories)
					{
						var existingModel = databaseWeaponCategory.FirstOrDefault(v => v.Id == correspondingItem.Id);
						
						if (existingModel != null)
						{
							// The string comparison and parsing happen only for ids the server
							// already has.
							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							if (existingItemDateTimeString == updatedItemDateTimeString)
							{
								continue;
							}

							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								continue;
							}
						}
						

						// Reached for new ids and for existing rows whose client timestamp parses
						// to the same or a later time.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseWeaponCategory.Count == weaponCategories.Count && databaseWeaponCategory.SequenceEqual(weaponCategories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWeaponCategory);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New SYTAREX Result Handling --
				// -------------------------------------
				case 'X':
					// SYTAREX results carry no timestamp check. Whether an item is written depends
					// only on the equality test below.
					var sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(request.Data);
					var databaseSytarexResult = await _databaseLocalService.GetSytarexResults();

					foreach (var correspondingItem in sytarexResults)
					{
						var existingModel = databaseSytarexResult.FirstOrDefault(v => v.Id == correspondingItem.Id);
						
						if (existingModel != null)
						{
							// Uses the type's == operator, which is reference equality unless
							// SytarexResults overloads it. The two objects come from different
							// sources, so under reference equality this test is never true and
							// every client result is written.
							if (existingModel == correspondingItem)
							{
								continue;
							}
						}
							
						// Written for every client result that the test above does not skip.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseSytarexResult.Count == sytarexResults.Count && databaseSytarexResult.SequenceEqual(sytarexResults))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseSytarexResult);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New Weapon Type Handling --
				// -------------------------------------
				case 'Y':
					// Weapon types: an equality test first, then a LastEditedDate comparison for
					// rows the server already has.
					var weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(request.Data);
					var databaseWeaponTypes = await _databaseLocalService.GetWeaponTypes();

					foreach (var correspondingItem in weaponTypes)
					{
						var existingModel = databaseWeaponTypes.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel != null)
						{
							// Same == behaviour as in 'X': reference equality unless WeaponTypes
							// overloads the operator.
							if (existingModel == correspondingItem)
							{
								continue;
							}

							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEditedDate.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(correspondingItem.LastEditedDate.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							// When the server's cleaned LastEditedDate parses to a later time,
							// UpdateWeaponTypeModel is called on the server copy with the client
							// item.
							if (DateTime.Parse(existingItemDateTimeString) > DateTime.Parse(updatedItemDateTimeString))
							{
								existingModel.UpdateWeaponTypeModel(correspondingItem);
							}
						}

						// Written for every client item not skipped above, whether or not the
						// server copy was newer.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseWeaponTypes.Count == weaponTypes.Count && databaseWeaponTypes.SequenceEqual(weaponTypes))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWeaponTypes);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}
					break;

				// --------------------------------------
				// -- New User Tag Type Handling --
				// -------------------------------------
				case 'Z':
					// User tag types are insert-only by Id.
					var userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(request.Data);
					var databaseUserTagTypes = await _databaseLocalService.GetUserTagTypes();

					foreach (var correspondingItem in userTagTypes)
					{
						var existingModel = databaseUserTagTypes.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel is null)
						{
							await _databaseLocalService.InsertOrUpdate(correspondingItem);
						}
					}

					if (databaseUserTagTypes.Count == userTagTypes.Count && databaseUserTagTypes.SequenceEqual(userTagTypes))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseUserTagTypes);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New User Tag Handling --
				// -------------------------------------
				case 'a':
					// User tags compare LastEditedDate directly. Equal values, or a newer server
					// value, skip the item.
					var userTags = JsonConvert.DeserializeObject<List<UserTags>>(request.Data);
					var databaseUserTags = await _databaseLocalService.GetUserTags();

					foreach (var correspondingItem in userTags)
					{
						var existingModel = databaseUserTags.FirstOrDefault(v => v.Id == correspondingItem.Id);

						if (existingModel != null)
						{
							if (existingModel.LastEditedDate == correspondingItem.LastEditedDate)
							{
								continue;
							}

							if (existingModel.LastEditedDate > correspondingItem.LastEditedDate)
							{
								continue;
							}
						}

						// Reached for new ids and for tags whose client LastEditedDate is strictly
						// later.
						await _databaseLocalService.InsertOrUpdate(correspondingItem);
					}

					if (databaseUserTags.Count == userTags.Count && databaseUserTags.SequenceEqual(userTags))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseUserTags);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Weapons Handling --
				// -------------------------------------
				case 'b':
					// Weapons matched by Id, with LastEdited first compared as values and then as
					// parsed cleaned strings.
					var weapons = JsonConvert.DeserializeObject<List<Weapons>>(request.Data);
					var databaseWeapons = await _databaseLocalService.GetWeapons();

					foreach (var target in weapons)
					{
						var existingModel = databaseWeapons.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel != null)
						{
							// Id is already equal from the lookup, so an equal LastEdited alone
							// skips the weapon.
							if (existingModel.Id == target.Id
								&& existingModel.LastEdited == target.LastEdited)
							{
								continue;
							}

							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(target.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							// The client weapon is written only when its timestamp parses to a
							// strictly later time.
							if (DateTime.Parse(existingItemDateTimeString) < DateTime.Parse(updatedItemDateTimeString))
							{
								await _databaseLocalService.InsertOrUpdate(target);
							}
						}
						else
						{
							// Weapons unknown to the server are inserted as sent.
							await _databaseLocalService.InsertOrUpdate(target);
						}
					}

					if (databaseWeapons.Count == weapons.Count && databaseWeapons.SequenceEqual(weapons))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWeapons);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Canteen Item  --
				// -------------------------------------
				case 'c':
					// Canteen items: like weapons, but FileExtension must also match before an
					// item is skipped.
					var canteenItems = JsonConvert.DeserializeObject<List<CanteenItems>>(request.Data);
					var databaseCanteenItems = await _databaseLocalService.GetCanteenItems();

					foreach (var target in canteenItems)
					{
						var existingModel = databaseCanteenItems.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel != null)
						{
							
							// A changed FileExtension with an unchanged LastEdited passes this
							// test, but the timestamp check below then leaves the server row as it
							// is.
							if (existingModel.Id == target.Id
								&& existingModel.LastEdited == target.LastEdited
								&& existingModel.FileExtension == target.FileExtension)
							{
								continue;
							}

							var existingItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(existingModel.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));
							var updatedItemDateTimeString = string.Concat(RemoveWhiteSpaceAndSpecialChars(target.LastEdited.ToString()).Where(c => char.IsDigit(c) || c == '-' || c == ':' || c == '/' || c == '_'));

							// Writes only when the client's LastEdited parses to a strictly later
							// time.
							if (DateTime.Parse(existingItemDateTimeString) < DateTime.Parse(updatedItemDateTimeString))
							{
								await _databaseLocalService.InsertOrUpdate(target);
							}
						}
						else
						{
							await _databaseLocalService.InsertOrUpdate(target);
						}
					}

					if (databaseCanteenItems.Count == canteenItems.Count && databaseCanteenItems.SequenceEqual(canteenItems))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseCanteenItems);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Introduce Register  --
				// -------------------------------------
				case 'e':
					// The introducee register is insert-only by Id; existing entries are not
					// changed.
					var introduceeRegisters = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(request.Data);
					var databaseIntroduceeRegister = await _databaseLocalService.GetIntroduceeRegisters();

					foreach (var target in introduceeRegisters)
					{
						var existingModel = databaseIntroduceeRegister.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel is null)
						{
							await _databaseLocalService.InsertOrUpdate(target);
						}
					}

					if (databaseIntroduceeRegister.Count == introduceeRegisters.Count && databaseIntroduceeRegister.SequenceEqual(introduceeRegisters))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseIntroduceeRegister);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Handout Register  --
				// -------------------------------------
				case 'f':
					// The weapons handout history is insert-only by Id.
					var weaponsHandoutHistories = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(request.Data);
					var databaseWeaponsHandoutHistory = await _databaseLocalService.GetWeaponsHandoutHistories();

					foreach (var target in weaponsHandoutHistories)
					{
						var existingModel = databaseWeaponsHandoutHistory.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel is null)
						{
							await _databaseLocalService.InsertOrUpdate(target);
						}
					}

					if (databaseWeaponsHandoutHistory.Count == weaponsHandoutHistories.Count && databaseWeaponsHandoutHistory.SequenceEqual(weaponsHandoutHistories))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseWeaponsHandoutHistory);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New Sytarex Types  Handling --
				// -------------------------------------
				case 'g':
					// SYTAREX types are skipped only when == holds, which is reference equality
					// unless SytarexTypes overloads it.
					var sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(request.Data);
					var databaseSytarexTypes = await _databaseLocalService.GetSytarexTypes();

					foreach (var target in sytarexTypes)
					{
						var existingModel = databaseSytarexTypes.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel != null)
						{
							if (existingModel == target)
							{
								continue;
							}
						}

						// Every item not skipped above is written, whether it is new or existing.
						await _databaseLocalService.InsertOrUpdate(target);
						
					}

					if (databaseSytarexTypes.Count == sytarexTypes.Count && databaseSytarexTypes.SequenceEqual(sytarexTypes))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseSytarexTypes);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New SYTAREX Cards  Handling --
				// -------------------------------------
				case 'h':
					// SYTAREX cards are matched on a whole set of fields, see the lookup below.
					var sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>(request.Data);
					var databaseSytarexCards = await _databaseLocalService.GetSytarexCard();

					foreach (var target in sytarexCards)
					{
						// A server card counts as a match only when Id and every listed result,
						// date and attempt field are equal. Any difference in one of them leaves
						// existingModel null.
						var existingModel = databaseSytarexCards.FirstOrDefault(v => v.Id == target.Id  && 
						v.SytarexResumeId == target.SytarexResumeId &&
						v.SytarexAuthoriseId == target.SytarexAuthoriseId &&
						v.IsImageQuestionSucceded == target.IsImageQuestionSucceded &&
						v.MultipleChoiceSucceed == target.MultipleChoiceSucceed &&
						v.PopQuestionSucceed == target.PopQuestionSucceed &&
						v.WrittenQuestionSucceed == target.WrittenQuestionSucceed &&
						v.RecallExamSucceded == target.RecallExamSucceded &&
						v.RecallExamDate == target.RecallExamDate &&
						v.MaxAttempts == target.MaxAttempts);

						if (existingModel is null)
						{
							// A card that is new, or differs in any matched field, is written
							// through InsertOrUpdate.
							await _databaseLocalService.InsertOrUpdate(target);
						}
						
					}

					// Reply rule as elsewhere: no-data status on equal count and order, otherwise
					// the server's cards.
					if (databaseSytarexCards.Count == sytarexCards.Count && databaseSytarexCards.SequenceEqual(sytarexCards))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseSytarexCards);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;

				// --------------------------------------
				// -- New User Settings Handling --
				// -------------------------------------
				case 'i':
					// User settings: after the equality and LastEditedBy checks, only one known
					// key is actually stored.
					var userSettings = JsonConvert.DeserializeObject<List<UserSettings>>(request.Data);
					var databaseUserSettings = await _databaseLocalService.GetUserSettings();

					foreach (var target in userSettings)
					{
						var existingModel = databaseUserSettings.FirstOrDefault(v => v.Id == target.Id);

						if (existingModel != null)
						{
							// Same == behaviour as in 'X': reference equality unless UserSettings
							// overloads the operator.
							if (existingModel == target)
							{
								continue;
							}

							// A server row whose LastEditedBy compares greater is kept.
							if (existingModel.LastEditedBy > target.LastEditedBy)
							{
								continue;
							}
						}

						// Only the DashboardFinishProfileClosed key is written. Any other key
						// reaches the default branch, whose continue moves on to the next item of
						// the foreach, because continue does not apply to a switch.
						switch (target.SettingKey)
						{
							case "DashboardFinishProfileClosed":
								await _databaseLocalService.InsertOrUpdate(target);
								break;
							
							default:
								continue;
						}
					}

					// The reply compares all user settings, including keys this case never writes,
					// so such differences still send the server list back.
					if (databaseUserSettings.Count == userSettings.Count && databaseUserSettings.SequenceEqual(userSettings))
					{
						response.ResponseStatus = (uint)ERROR_NO_DATA; // Indicate No Data To Handle                  
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), $"Response_{request.Request}");
					}
					else
					{
						data.Data = Newtonsoft.Json.JsonConvert.SerializeObject(databaseUserSettings);
						Send(Newtonsoft.Json.JsonConvert.SerializeObject(data), $"Response_{request.Request}");
					}

					break;
			}

		}
	}
}
