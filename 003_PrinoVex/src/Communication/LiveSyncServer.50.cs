/*
 * Handles one incoming sync request by its name: the JSON in its Data is read into a request type,
 * the local database or the Sync object is read or updated, and a reply goes out under the prefix
 * "Response_" plus the request name. Most cases catch their own errors and only log them to the
 * GUI debug output, so the client gets no reply on failure. Errors that are not caught inside a
 * case reach the outer handler, which sends a "Failed" envelope. The loop around the switch runs
 * at most once. If shutdown was already requested, the request is dropped without a reply.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Enums;
using PrinoVex.Memory;
using PrinoVex.Memory.Enums;
using PrinoVex.Models;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Attendance = PrinoVex.Database.Models.Attendance;
using AttendanceHistory = PrinoVex.Database.Models.AttendanceHistory;
using AttendanceStatusType = PrinoVex.Database.Models.AttendanceStatusType;
using AmmunitionCategories = PrinoVex.Database.Models.AmmunitionCategories;
using CanteenItems = PrinoVex.Database.Models.CanteenItems;
using Caliber = PrinoVex.Database.Models.Caliber;
using CaliberTypes = PrinoVex.Database.Models.CaliberTypes;
using SytarexCards = PrinoVex.Database.Models.SytarexCards;
using SytarexResults = PrinoVex.Database.Models.SytarexResults;
using SytarexTypes = PrinoVex.Database.Models.SytarexTypes;
using IntroduceeRegister = PrinoVex.Database.Models.IntroduceeRegister;
using MemberCategories = PrinoVex.Database.Models.MemberCategories;
using SaveWeaponHandoutHistoryResponse = PrinoVex.Database.Models.SaveWeaponHandoutHistoryResponse;
using SaveWeaponResponse = PrinoVex.Database.Models.SaveWeaponResponse;
using ShooterDataModel = PrinoVex.Database.Models.ShooterDataModel;
using ShooterLicenseRequest = PrinoVex.Database.Models.ShooterLicenseRequest;
using SalesDataHistory = PrinoVex.Database.Models.SalesDataHistory;
using Setting = PrinoVex.Database.Models.Setting;
using Target = PrinoVex.Database.Models.Target;
using UserRoles = PrinoVex.Database.Models.UserRoles;
using UserSettings = PrinoVex.Database.Models.UserSettings;
using UserTags = PrinoVex.Database.Models.UserTags;
using UserTagTypes = PrinoVex.Database.Models.UserTagTypes;
using WalletTransactionHistory = PrinoVex.Database.Models.WalletTransactionHistory;
using WeaponCategory = PrinoVex.Database.Models.WeaponCategory;
using WeaponTypes = PrinoVex.Database.Models.WeaponTypes;

namespace PrinoVex.Communication
{
	/// <summary>
	/// Processes all requests from the application servers
	/// </summary>
	internal partial class LiveSyncServer
	{
		/// <summary>
		/// Every path through the loop body ends in a break, so the switch runs at most once per
		/// call.
		/// </summary>
		async Task ProcessRequest(ClientServerRequest WcpRequest)
		{
			_Log.LogDebug("Processing request: {request}", WcpRequest.Request);
			while (!_ApplicationShutdownRequested)
			{
				try
				{
					// Names are matched exactly and are case-sensitive; anything unmatched falls
					// to the default case.
					switch (WcpRequest.Request)
					{
						// An empty request name does nothing and sends no reply.
						case "":
							{
								break;
							}
						case "UpdateUserSettings":
							{
								// AccessID is stored as the member code and SessionID as the pin
								// code. An existing settings row is updated in place, and a new
								// one is created only when none matches.
								var Request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(WcpRequest.Data);
								var UserSetting = await App.Engine.GetLocalDb().ReadSingle<UserSettings>(x => x.MemberCode == Request.AccessID);
								if (UserSetting == null)
								{
									UserSetting = new UserSettings();
								}
								UserSetting.MemberCode = Request.AccessID;
								UserSetting.PinCode = Request.SessionID;
								UserSetting.LastSync = DateTime.Now;
								await App.Engine.GetLocalDb().SaveData(UserSetting);

								// Database errors above skip this acknowledgement and go to the
								// outer catch, which replies "Failed".
								SendOk(WcpRequest);
								break;
							}
						case "SysteemInformatie":
							{
								var Data1 = new PrinoVex.Models.Responses.SyncServerResponse
								{
									ProductName = "BRIVEVIO Basisadministratie",
									SerialNumber = "1",
								};

								// Zero free space is reported as "n/a" rather than "0 GB"; any
								// other value is written with a GB suffix, for example 12 becomes
								// "12 GB".
								var FreeSpace = Drive.GetAvailableFreeSpace();

								if (FreeSpace == 0)
								{
									Data1.MemorySize = "n/a";
								}
								else
								{
									Data1.MemorySize = $"{FreeSpace} GB";
								}
								Data1.OperationingSystem = "Android";
								Data1.ComputerName = Settings.ComputerName;

								// The reply is an envelope built with the communications password.
								// RequestID echoes the request name, and Data holds the response
								// serialized a second time as a JSON string.
								Send(
										Data: JsonConvert.SerializeObject(
												new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
												{
													RequestID = WcpRequest.Request,
													Data = JsonConvert.SerializeObject(Data1)
												}),
										Prefix: "Response_" + WcpRequest.Request);

								break;
							}
						// This request is accepted but does no work and sends no reply.
						case "ToonMemberContact":
							{
								break;
							}

						case "LedenLijstOphalenGefaald":
							{
								try
								{
									var Request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(WcpRequest.Data);

									// int.MinValue in AccessID marks a request whose SessionID
									// must be filled in from the default user. The changed request
									// is serialized back into Data so the echoed request carries
									// the new value.
									if (Request.AccessID == int.MinValue)
									{
										var ShooterNameID = Settings.GetUser(Settings.Modus.Default);
										if (ShooterNameID == null)
										{
											// With no default user this break leaves the switch,
											// so no reply is sent.
											break;
										}
										Request.SessionID = ShooterNameID.GetPossibleShooterID();
										WcpRequest.Data = JsonConvert.SerializeObject(Request);
									}

									// The whole incoming request, including any rewritten Data, is
									// sent back as the reply.
									Server.Send(Data: JsonConvert.SerializeObject(WcpRequest),
											Prefix: "Response_" + WcpRequest.Request);
								}
								catch (Exception ex)
								{
									Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Debug.GUI_WriteLine("LedenLijstOphalenGefaald: " + WcpRequest.Data, Log.Types.Error);
								}

								break;
							}
						case "RefreshMember":
							{
								try
								{
									// The member contact from the request is handed to Sync, and
									// the request is then echoed back as an acknowledgement. A
									// deserialization or Sync failure is only logged.
									var Request = JsonConvert.DeserializeObject<ToonMemberTerminal>(WcpRequest.Data);

									this.Sync.RefreshMember(Request.MemberContact);

									Server.Send(Data: JsonConvert.SerializeObject(WcpRequest),
											Prefix: "Response_" + WcpRequest.Request);
								}
								catch (Exception ex)
								{
									Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Debug.GUI_WriteLine("RefreshMember: " + WcpRequest.Data, Log.Types.Error);
								}

								break;
							}
						case "RefreshNomination":
							{
								try
								{
									// Same pattern as RefreshMember, but the member contact is
									// passed to the nomination refresh.
									var Request = JsonConvert.DeserializeObject<ToonMemberTerminal>(WcpRequest.Data);

									this.Sync.RefreshNomination(Request.MemberContact);

									Server.Send(Data: JsonConvert.SerializeObject(WcpRequest),
											Prefix: "Response_" + WcpRequest.Request);
								}
								catch (Exception ex)
								{
									Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Debug.GUI_WriteLine("RefreshMember: " + WcpRequest.Data, Log.Types.Error);
								}

								break;
							}
						case "RefreshStats":
							{
								try
								{
									// Same pattern again, passing the member contact to the
									// statistics refresh.
									var Request = JsonConvert.DeserializeObject<ToonMemberTerminal>(WcpRequest.Data);

									this.Sync.RefreshStats(Request.MemberContact);

									Server.Send(Data: JsonConvert.SerializeObject(WcpRequest),
											Prefix: "Response_" + WcpRequest.Request);
								}
								catch (Exception ex)
								{
									Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Debug.GUI_WriteLine("RefreshStats: " + WcpRequest.Data, Log.Types.Error);
								}

								break;
							}

						case "ValideerMemberContact":
							{
								try
								{
									var Request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(WcpRequest.Data);
									// The member is looked up by pin code using the request's
									// SessionID. The record is sent as plain JSON, not wrapped in
									// an envelope, and a missing member serializes as "null". The
									// prefix is fixed rather than built from the request name.
									var MemberResult = await App.Engine.GetLocalDb().ReadSingle<ShooterDataModel>(x => x.PinCodeNumber == Request.SessionID);
									Server.Send(Data: JsonConvert.SerializeObject(MemberResult),
												Prefix: "Response_ValideerMemberContact");
								}
								catch (Exception ex)
								{
									Memory.Debug.GUI_WriteLine("Camera Exception: " + ex.Message, Log.Types.Error);
									Memory.Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
								}
								break;
							}
						case "OverActievitei":
							{
								try
								{
									// The object initializer runs after the constructor, so the
									// reply always carries HitsAmount 0 whatever the request sent.
									// MatchNumber is copied through from the request.
									var Request = JsonConvert.DeserializeObject<HitsRequest>(WcpRequest.Data);
									Server.Send(Data: JsonConvert.SerializeObject(
												new HitsResponse(Request.MatchNumber, Request.HitsAmount)
												{
													HitsAmount = 0
												}),
												Prefix: "Response_" + WcpRequest.Request);
								}
								catch (Exception ex)
								{
									Memory.Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Memory.Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Memory.Debug.GUI_WriteLine("OverActievitei: " + WcpRequest.Data, Log.Types.Error);
								}

								break;
							}
						default:
							{
								try
								{
									// AccessID 0 means no reply is sent. Any other value looks up
									// user settings by member code and replies with the user's
									// language and the computer name.
									var Request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(WcpRequest.Data);

									int index = Request.AccessID;
									if (index != 0)
									{
										// If no settings row matches, reading Language throws, the
										// catch below logs it, and no reply is sent.
										UserSettings DbUsers = await
											App.Engine.GetLocalDb().ReadSingle<UserSettings>(x => x.MemberCode == index);
										var OutputData = new PrinoVex.Models.Responses.SyncServerResponse
										{
											UserLanguage = DbUsers.Language.ToString(),
											ComputerName = Settings.ComputerName,
											ProductName = "BRIVEVIO Basisadministratie",
										};
										Server.Send(Data: JsonConvert.SerializeObject(
												new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
												{
													RequestID = WcpRequest.Request,
													Data = JsonConvert.SerializeObject(OutputData)
												}),
												Prefix: "Response_" + WcpRequest.Request);
									}
								}
								catch (Exception ex)
								{
									Memory.Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
									Memory.Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
									Memory.Debug.GUI_WriteLine("Default: " + WcpRequest.Data, Log.Types.Error);
								}
								break;
							}
					}
					// Either branch leaves the loop; the switch is never repeated.
					if (_ApplicationShutdownRequested)
					{
						break;
					}
					break;
				}
				catch (Exception ex)
				{
					// Reached only by errors a case did not catch itself. The client still gets an
					// envelope for its request name, with Data set to "Failed", before the error
					// is logged.
					Server.Send(Data: JsonConvert.SerializeObject(
							new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
							{
								RequestID = WcpRequest.Request,
								Data = "Failed"
							}),
							Prefix: "Response_" + WcpRequest.Request);
					Memory.Debug.GUI_WriteLine("Error: " + ex.Message, Log.Types.Error);
					Memory.Debug.GUI_WriteLine("StackTrace: " + ex.StackTrace, Log.Types.Error);
					// The inner exception is appended as text, so a null inner exception logs just
					// the label.
					Memory.Debug.GUI_WriteLine("Inner: " + ex.InnerException, Log.Types.Error);
					break;
				}
			}
		}
	}
}
