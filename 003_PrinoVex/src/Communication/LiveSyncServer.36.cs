/*
 * Handles one decoded client request for the live-sync server and turns it into a single response.
 * The request's Type string picks a branch: connect and disconnect bookkeeping, end-of-day
 * attendance closing, list syncs that send client item lists to Database.Database and return its
 * results, a full parameter snapshot, and chunked parameter restores. Each branch that returns
 * data puts its JSON in result, and every branch that reaches the end is answered as
 * ResponseSuccess, even when result is empty. Rejections and unknown types return ResponseError
 * early. Besides the database, the method reads and overwrites the shared App.AppSettings and the
 * in-memory LiveSyncClientDevices list.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using static PrinoVex.MainPage;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Returns early only for rejections and unknown types; every other path falls through to
        /// the single success return at the end, so a branch that fails to deserialise still
        /// reports success with an empty payload.
        /// </summary>
        async Task<ClientServerResponse> HandleClientRequest(ClientServerRequest request)
        {
			// Starts empty, so branches that only write to the database answer with an empty
			// success payload.
			string result = string.Empty;
			List<ClientServerResponse> responses = new List<ClientServerResponse>();

			// Type is compared case-sensitively against fixed strings, so a client must send the
			// exact spelling, for example "GetUsers" and not "getusers".
			switch (request.Type)
			{
				case "RequestLiveSyncClientConnect":
					// JsonConvert yields null for a JSON literal null, which the else branch below
					// logs and rejects; malformed JSON throws instead and does not reach that
					// branch.
					RequestLiveSyncClientConnect registerClient = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);

					if (registerClient != null)
					{
						// A client is accepted only when all three values match this server's
						// settings exactly; one difference, for example the same BaseUrl but
						// another DatabaseName, is enough to send the mismatch error without
						// touching the database.
						if (registerClient.BaseUrl == App.AppSettings.BaseUrl && registerClient.DatabaseName == App.AppSettings.DatabaseName && registerClient.CompanyName == App.AppSettings.CompanyName)
						{
							await LogEvent(request.Type, $"Client verbonden: {request.DeviceName} ({request.IP})");
							// The client record is stored as authenticated with a UTC timestamp,
							// and the device list refresh runs only after this awaited write has
							// finished.
							await Database.Database.UpdateLiveSyncClient(new LiveSyncClientDbModel
							{
								ClientId = request.ClientId,
								DeviceName = request.DeviceName,
								Model = request.Model,
								AppVersion = request.AppVersion,
								OsVersion = request.OsVersion,
								IP = request.IP,
								Authenticated = true,
								LastConnected = DateTime.UtcNow,
							});
							UpdateLiveSyncClientDevices();

							// The token sent back is the one the client supplied; the server only
							// pairs it with the ClientId it already received.
							result = JsonConvert.SerializeObject(new LiveSyncClientToken
							{
								ClientId = request.ClientId,
								Token = registerClient.Token
							});
						}
						else
						{
							// A settings mismatch is answered without a log entry, unlike the
							// null-payload case below.
							return new ClientServerResponse { Type = "ResponseError", Data = $"Deze server is niet hetzelfde als die verbonden is met de client" };
						}
					}
					else
					{
						await LogEvent(request.Type, $"Verkeerde gegevens: {request.Data}");
						return new ClientServerResponse { Type = "ResponseError", Data = "Deze server is niet hetzelfde als die verbonden is met de client" };
					}
					break;

				case "RequestItemEdit":
					// Only a non-null shooter is written, and the reply is an empty success either
					// way, so the client cannot tell from the response whether an update happened.
					var requestShooterUpdated = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);

					result = string.Empty;
					
					if (requestShooterUpdated != null)
					{
						await Database.Database.UpdateShooter(requestShooterUpdated);
					}
					break;

				case "EndOfDay":
					var requestEndOfDay = JsonConvert.DeserializeObject<ClientEndOfDay>(request.Data);

					result = string.Empty;

					if (requestEndOfDay != null)
					{
						// The closing time comes from the server clock; the client's
						// EndOfDayDateTime is only written to debug output and plays no part in
						// the calculation.
						DateTime searchdate = DateTime.Now;

						System.Diagnostics.Debug.WriteLine($"Server: {searchdate}");
						System.Diagnostics.Debug.WriteLine($"Client: {requestEndOfDay.EndOfDayDateTime}");

						// Searches from midnight 1800 days before today up to now, so only the
						// most recent open attendance within that window is closed.
						Attendance attendance = await Database.Database.GetLastAttendance(searchdate.Date.AddDays(-1800), searchdate);

						if (attendance != null)
						{
							// Minutes are rounded to a whole number before both the stored
							// duration and the cost use them; for example, registration at 09:00
							// and closing at 17:30 gives 510 minutes.
							double totalMinutesAttendance = Math.Round((searchdate - attendance.RegistrationDate).TotalMinutes);
							// The hourly tariff of the attendance's status type drives the cost;
							// with 510 minutes and a TariffPerHour of 12 the stored cost is 510 /
							// 60 * 12 = 102.00, rounded to two decimals.
							AttendanceStatusType tempAttendanceStatus = await Database.Database.GetAttendanceStatusType(attendance.AttendanceStatusTypeId);

							(AttendanceHistory newAttendanceHistory, _) = await Database.Database.UpdateAttendanceHistory(new AttendanceHistory
							{
								AttendanceHistoryId = Guid.NewGuid(),
								ShooterId = attendance.ShooterId,
								RegistrationDate = searchdate,
								AttendanceStatusTypeId = attendance.AttendanceStatusTypeId,
								PaymentTransactionId = Guid.Empty,
								WalletTransactionId = Guid.Empty,
								IsFirstVisit = false,
								UserId = Guid.Empty,
								TotalTimeInMinutes = (int)totalMinutesAttendance,
								TotalMinutesCost = Math.Round((totalMinutesAttendance / 60) * tempAttendanceStatus.TariffPerHour, 2),
							});

							(Attendance newAttendance, _) = await Database.Database.UpdateAttendance(new Attendance
							{
								AttendanceId = Guid.NewGuid(),
								ShooterId = attendance.ShooterId,
								RegistrationDate = searchdate,
								AttendanceStatusTypeId = attendance.AttendanceStatusTypeId,
								IsFirstVisit = false,
							});
						}
					}
					break;

				case "ShutdownClient":
					// The device details are copied from the request; only the device name goes
					// into the log text below.
					string devicename = request.DeviceName;
					string model = request.Model;
					string appversion = request.AppVersion;
					string osversion = request.OsVersion;

					result = string.Empty;

					await LogEvent(request.Type, $"Client verbinding verbroken: {devicename} ({request.IP})");
					// The connected-device entry is matched by ClientId; when no entry matches,
					// nothing is removed and the database update still runs.
					var activeLiveSyncClient = LiveSyncClientDevices.FirstOrDefault(u => u.ClientId == request.ClientId);
					if (activeLiveSyncClient != null)
					{
						LiveSyncClientDevices.Remove(activeLiveSyncClient);
					}
					// The client stays in the database but is flagged as not authenticated, with
					// its disconnect time stored in UTC.
					await Database.Database.UpdateLiveSyncClient(new LiveSyncClientDbModel
					{
						ClientId = request.ClientId,
						DeviceName = request.DeviceName,
						Model = request.Model,
						AppVersion = request.AppVersion,
						OsVersion = request.OsVersion,
						IP = request.IP,
						Authenticated = false,
						LastConnected = DateTime.UtcNow,
					});
					// Runs after the removal and the awaited database write, so any refresh
					// happens after both.
					UpdateLiveSyncClientDevices();
					break;

				case "GetGroups":
					// Each list sync follows the same order: deserialise the client's items, await
					// the ClearType calls one after another, then run the sync and return its
					// results as JSON.
					var listGroups = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					await Database.Database.ClearType("Group");
					List<ResultSync> resultGroups = await Database.Database.SyncGroups(listGroups);

					result = JsonConvert.SerializeObject(resultGroups);
					break;

				case "GetUsers":
					// Returns every shooter without reading request.Data.
					List<ShooterDataModel> shooters = await Database.Database.GetShootersAsync();
					result = JsonConvert.SerializeObject(shooters);
					break;

				case "GetUserChanges":
					var listChangesUsers = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);
					// The client sends its item list and receives back only the shooters that
					// CheckChanges returns for that list.
					List<ShooterDataModel> shootersToUpdate = await Database.Database.CheckChanges(listChangesUsers);

					result = JsonConvert.SerializeObject(shootersToUpdate);
					break;

				case "GetHandouts":
					var listHandouts = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					// Handouts clear two type names, Target and Category, before syncing; Category
					// is also cleared by the weapon and ammunition syncs.
					await Database.Database.ClearType("Target");
					await Database.Database.ClearType("Category");
					List<ResultSync> resultHandouts = await Database.Database.SyncHandouts(listHandouts);

					result = JsonConvert.SerializeObject(resultHandouts);
					break;

				case "GetTags":
					var listTags = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					await Database.Database.ClearType("Tags");
					List<ResultSync> resultTags = await Database.Database.SyncTags(listTags);

					result = JsonConvert.SerializeObject(resultTags);
					break;

				case "GetWeapons":
					var listWeaponResults = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					// Three type names are cleared in this fixed order before the weapon sync
					// starts.
					await Database.Database.ClearType("Category");
					await Database.Database.ClearType("Caliber");
					await Database.Database.ClearType("Weapon");
					List<Database.Models.ResultSync> resultWeapons = await Database.Database.SyncWeapons(listWeaponResults);

					result = JsonConvert.SerializeObject(resultWeapons);
					break;

				case "GetAmmunition":
					var listAmmunitionResults = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					await Database.Database.ClearType("Category");
					await Database.Database.ClearType("Ammunition");
					List<ResultSync> resultAmmunition = await Database.Database.SyncAmmunition(listAmmunitionResults);

					result = JsonConvert.SerializeObject(resultAmmunition);
					break;

				case "GetAttendance":
					// Passes 3650 to GetAttendance, and the whole returned list is serialised as
					// the payload.
					var attendanceList = await Database.Database.GetAttendance(3650);
					result = JsonConvert.SerializeObject(attendanceList);
					break;

				case "GetAttendanceChanges":
					var listChangesAttendance = JsonConvert.DeserializeObject<List<ItemResult>>(request.Data);

					// Works like the user change check: the client's item list goes in and only
					// the attendance rows that CheckAttendanceChanges returns are sent back.
					List<Attendance> attendanceToUpdate = await Database.Database.CheckAttendanceChanges(listChangesAttendance);

					result = JsonConvert.SerializeObject(attendanceToUpdate);
					break;

				case "GetParameters":
				{
					// Each read overwrites test, and the value is never used; the settings sent to
					// the client are read again inside the TransactionParameters initialiser
					// below.
					string test = await Database.Database.GetSetting("BaseUrl");
					test = await Database.Database.GetSetting("DatabaseName");
					test = await Database.Database.GetSetting("CompanyName");

					var tariffCategories = await Database.Database.GetMemberCategoriesAsync();
					var weaponCategories = await Database.Database.GetWeaponCategoriesAsync();
					var caliberCategories = await Database.Database.GetCalibersAsync();
					var ammunitionCategories = await Database.Database.GetAmmunitionCategoriesAsync();
					var monthlyStatement = await Database.Database.GetAttendanceStatusTypesAsync(includeSpecialTypes: false);
					var weaponTypes = await Database.Database.GetWeaponTypesAsync();
					var caliberTypes = await Database.Database.GetCaliberTypesAsync();
					var userRoles = await Database.Database.GetUserRolesAsync();
					var canteenItems = await Database.Database.GetCanteenItemsAsync();
					var wallet = await Database.Database.GetWalletAsync();
					var introduceeRegister = await Database.Database.GetIntroduceeRegisterAsync();
					var weaponHandoutHistory = await Database.Database.GetWeaponHandoutHistoryAsync();
					var sytarexTypes = await Database.Database.GetSytarexTypesAsync();
					var sytarexResults = await Database.Database.GetSytarexResultsAsync();
					var sytarexCards = await Database.Database.GetSytarexCardsAsync();
					var userTagTypes = await Database.Database.GetUserTagTypesAsync();
					var userTags = await Database.Database.GetUserTagsAsync();
					// When no Price_Per_Half_Hour setting exists, the try block below substitutes
					// a setting with TotalMinutesCost 3, which is what reaches DailyPrice.
					var settings = await Database.Database.GetSettingAsync("Price_Per_Half_Hour");
					var setting1 = await Database.Database.GetUserSettingsAsync(Guid.Empty);

					PdfResult dailyPdf = await Database.Database.GetPdfDataAsync("DagStaat");
					long size = 0;

					// Any exception here is only written to debug output, so the snapshot is still
					// built and sent.
					try
					{
							settings = settings ?? new Setting()
							{
								TotalMinutesCost = 3
							};

						if (dailyPdf != null)
						{
							// Reads the length of the stored daily PDF bytes when a record was
							// found.
							size = dailyPdf.FileBytes.History.Length;
						}
						else
						{
							size = 0;
						}
					}
					catch (Exception e)
					{
						System.Diagnostics.Debug.WriteLine(e.ToString());
					}

					// Several fields are filled by fresh awaited calls inside the initialiser,
					// such as Shooters, Wallet and the revenue data; they are read at this point,
					// after the earlier queries.
					TransactionParameters parameters = new TransactionParameters
					{
						BaseUrl = await Database.Database.GetSetting("BaseUrl"),
						DatabaseName = await Database.Database.GetSetting("DatabaseName"),
						CompanyName = await Database.Database.GetSetting("CompanyName"),
						IssuerName = await Database.Database.GetSetting("IssuerName"),
						IssuerIBAN = await Database.Database.GetSetting("IssuerIBAN"),
						BankName = await Database.Database.GetSetting("BankName"),
						TariffHistory = await Database.Database.GetAllMemberCategoryBatchesAsync(),
						DailyAttendanceDate = DateTime.MinValue,
						DailyAttendance = new List<AttendanceHistory>(),
						TariffCategories = tariffCategories,
						AttendanceStatusTypes = await Database.Database.GetAttendanceStatusTypeBatchesAsync(),
						WeaponCategories = weaponCategories,
						CaliberCategories = caliberCategories,
						AmmunitionCategories = ammunitionCategories,
						MonthlyStatement = monthlyStatement,
						Transactions = new List<Transaction>(),
						WeaponTypes = weaponTypes,
						CaliberTypes = caliberTypes,
						Shooters = await Database.Database.GetShootersAsync(),
						UserRoles = userRoles,
						CanteenItems = canteenItems,
						Wallet = await Database.Database.GetWalletAsync(),
						Introductions = introduceeRegister,
						WeaponHandoutHistory = weaponHandoutHistory,
						UserTagTypes = userTagTypes,
						UserTags = userTags,
						SalesData = new Dictionary<Guid, SalesDataHistory>(),
						DailyPrice = settings.TotalMinutesCost,
						RevenueTotals = await Database.Database.GetYearlyRevenueTotals(),
						SalesGraphData = await Database.Database.GetLast30DaysSalesAsync(),
						SalesDetailData = await Database.Database.GetAllSalesAsync(),
					};

					parameters.SytarexTypes = sytarexTypes;
					parameters.SytarexResults = sytarexResults;
					parameters.SytarexCards = sytarexCards;

					// The whole snapshot goes out as one JSON payload; restoring it on the other
					// side uses the chunk types handled by UpdateParameters.
					result = JsonConvert.SerializeObject(parameters);
					break;
				}

				case "UpdateParameters":
					// Each UpdateParameters request carries one chunk; its Type selects the target
					// and its Json holds the data, which is written to the database and, in most
					// branches, also to App.AppSettings.
					var chunk = JsonConvert.DeserializeObject<ParameterChunk>(request.Data);
					switch (chunk.Type)
					{
						case "AttendanceHistory":
							// Chunk keys are dates; every date's list is restored, but
							// App.AppSettings keeps only the latest one. For example, keys for the
							// 3rd and the 5th leave DailyAttendanceDate at the 5th in any
							// enumeration order, because an older key can no longer beat it.
							var attendanceHistory = JsonConvert.DeserializeObject<Dictionary<DateTime, List<AttendanceHistory>>>(chunk.Json);
							foreach (var item in attendanceHistory)
							{
								if (item.Key > App.AppSettings.DailyAttendanceDate)
								{
									App.AppSettings.DailyAttendanceDate = item.Key;
									App.AppSettings.DailyAttendance = item.Value;
								}

								await Database.Database.RestoreAttendanceHistoryWithDateAsync(item.Value, item.Key);
							}

							break;

						case "TariffHistory":
							var tariffHistory = JsonConvert.DeserializeObject<Dictionary<DateTime, List<MemberCategories>>>(chunk.Json);
							// Each dated batch is appended to App.AppSettings.TariffHistory rather
							// than replacing it, so sending the same chunk twice adds the batches
							// twice to that list.
							foreach (var item in tariffHistory)
							{
								var memberCategory = new MemberCategoryWithDate
								{
									Date = item.Key,
									Items = item.Value
								};
								App.AppSettings.TariffHistory.Add(memberCategory);

								await Database.Database.RestoreAllMemberCategoryBatchesAsync(memberCategory);
							}

							break;

						case "TariffCategories":
							var memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(chunk.Json);
							// List chunks from here on replace the whole App.AppSettings list and
							// then pass the same list to the matching restore call.
							App.AppSettings.TariffCategories = memberCategories;

							await Database.Database.RestoreMemberCategoriesAsync(memberCategories);

							break;

						case "AttendanceStatusTypes":
							// As with tariff history, dated status type batches are appended to
							// App.AppSettings.AttendanceStatusTypes, one wrapper for each date
							// key.
							var weaponHandout = JsonConvert.DeserializeObject<Dictionary<DateTime, List<AttendanceStatusType>>>(chunk.Json);
							foreach (var item in weaponHandout)
							{
								var attendanceStatusType = new AttendanceStatusTypeWithDate
								{
									Date = item.Key,
									Items = item.Value
								};
								App.AppSettings.AttendanceStatusTypes.Add(attendanceStatusType);

								await Database.Database.RestoreAttendanceStatusTypeBatchesAsync(attendanceStatusType);
							}

							break;

						case "WeaponCategories":
							var weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(chunk.Json);
							App.AppSettings.WeaponCategories = weaponCategories;

							await Database.Database.RestoreWeaponCategoriesAsync(weaponCategories);

							break;

						case "CaliberCategories":
							var caliberCategories = JsonConvert.DeserializeObject<List<Caliber>>(chunk.Json);
							App.AppSettings.CaliberCategories = caliberCategories;

							await Database.Database.RestoreCalibersAsync(caliberCategories);

							break;

						case "AmmunitionCategories":
							var ammunitionCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(chunk.Json);
							App.AppSettings.AmmunitionCategories = ammunitionCategories;

							await Database.Database.RestoreAmmunitionCategoriesAsync(ammunitionCategories);

							break;

						case "MonthlyStatement":
							var monthlyStatements = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(chunk.Json);
							App.AppSettings.MonthlyStatement = monthlyStatements;

							await Database.Database.RestoreAttendanceStatusTypesAsync(monthlyStatements);

							break;

						case "Transactions":
							// Transaction chunks are accepted and answered with success, but
							// nothing is stored.
							break;

						case "WeaponTypes":
							var weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(chunk.Json);
							App.AppSettings.WeaponTypes = weaponTypes;

							await Database.Database.RestoreWeaponTypesAsync(weaponTypes);

							break;

						case "CaliberTypes":
							var caliberTypes = JsonConvert.DeserializeObject<List<CaliberTypes>>(chunk.Json);
							App.AppSettings.CaliberTypes = caliberTypes;

							await Database.Database.RestoreCaliberTypesAsync(caliberTypes);

							break;

						case "Shooters":
							var members = JsonConvert.DeserializeObject<List<ShooterDataModel>>(chunk.Json);
							App.AppSettings.Shooters = members;

							await Database.Database.RestoreShootersAsync(members);

							break;

						case "UserRoles":
							var userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(chunk.Json);
							App.AppSettings.UserRoles = userRoles;

							await Database.Database.RestoreUserRolesAsync(userRoles);

							break;

						case "CanteenItems":
							var canteenItems = JsonConvert.DeserializeObject<List<CanteenItems>>(chunk.Json);
							App.AppSettings.CanteenItems = canteenItems;

							await Database.Database.RestoreCanteenItemsAsync(canteenItems);

							break;

						case "Wallet":
							var wallet = JsonConvert.DeserializeObject<Wallet>(chunk.Json);
							App.AppSettings.Wallet = wallet;

							await Database.Database.RestoreWalletAsync(wallet);

							break;

						case "IntroduceeRegister":
							var introduceeRegister = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(chunk.Json);
							App.AppSettings.Introductions = introduceeRegister;

							await Database.Database.RestoreIntroduceeRegisterAsync(introduceeRegister);

							break;

						case "WeaponHandoutHistory":
							var weaponHandoutHistory = JsonConvert.DeserializeObject<List<SaveWeaponHandoutHistoryResponse>>(chunk.Json);
							App.AppSettings.WeaponHandoutHistory = weaponHandoutHistory;

							await Database.Database.RestoreWeaponHandoutHistoryAsync(weaponHandoutHistory);

							break;

						case "SytarexTypes":
							var sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(chunk.Json);
							App.AppSettings.SytarexTypes = sytarexTypes;

							await Database.Database.RestoreSytarexTypesAsync(sytarexTypes);

							break;

						case "SytarexResults":
							var sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(chunk.Json);
							App.AppSettings.SytarexResults = sytarexResults;

							await Database.Database.RestoreSytarexResultsAsync(sytarexResults);

							break;

						case "SytarexCards":
							var sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>(chunk.Json);
							App.AppSettings.SytarexCards = sytarexCards;

							await Database.Database.RestoreSytarexCardsAsync(sytarexCards);

							break;

						case "UserTagTypes":
							var userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(chunk.Json);
							App.AppSettings.UserTagTypes = userTagTypes;

							await Database.Database.RestoreUserTagTypesAsync(userTagTypes);

							break;

						case "UserTags":
							var userTags = JsonConvert.DeserializeObject<List<UserTags>>(chunk.Json);
							App.AppSettings.UserTags = userTags;

							await Database.Database.RestoreUserTagsAsync(userTags);

							break;

						case "Price_per_half_hour":
							// The incoming Tariff is stored under the key Price_Per_Half_Hour with
							// the server's local time, and after that is also used as DailyPrice.
							TariffResult setting = JsonConvert.DeserializeObject<TariffResult>(chunk.Json);
							
							await Database.Database.UpdateSetting(new Setting
							{
								Key = "Price_Per_Half_Hour",
								DateTime = DateTime.Now,
								TotalMinutesCost = setting.Tariff,
							});
							App.AppSettings.DailyPrice = setting.Tariff;

							break;

						case "RevenueTotals":
							// Revenue and sales chunks use the Update methods rather than Restore,
							// after the in-memory copy has been replaced.
							var revenueTotalResult = JsonConvert.DeserializeObject<List<MonthlyRevenue>>(chunk.Json);
							App.AppSettings.RevenueTotals = revenueTotalResult;

							await Database.Database.UpdateYearlyRevenueTotals(revenueTotalResult);

							break;

						case "SalesGraphData":
							var salesData = JsonConvert.DeserializeObject<List<DailySales>>(chunk.Json);
							App.AppSettings.SalesGraphData = salesData;

							await Database.Database.UpdateLast30DaysSalesAsync(salesData);

							break;

						case "SalesDetailData":
							var salesDataDetail = JsonConvert.DeserializeObject<Dictionary<Guid, SalesDataHistory>>(chunk.Json);
							App.AppSettings.SalesData = salesDataDetail;

							await Database.Database.UpdateAllSalesAsync(salesDataDetail);

							break;

						default:
							// Any chunk type not listed above writes Price_Per_Half_Hour with a
							// value of 3; note the key case differs from the "Price_per_half_hour"
							// chunk type matched above.
							await Database.Database.UpdateSetting(new Setting
							{
								Key = "Price_Per_Half_Hour",
								DateTime = DateTime.Now,
								TotalMinutesCost = 3,
							});

							break;
					}
			

					// Every chunk, whichever branch handled it, is acknowledged with an empty
					// success payload.
					result = string.Empty;

					break;

				case "DailyPdf":
					// Returns the PDF data that GetLastPdfDataBytesAsync reports as the latest,
					// serialised as JSON.
					var pdf = await Database.Database.GetLastPdfDataBytesAsync();

					result = JsonConvert.SerializeObject(pdf);

					break;

				default:
					// Unknown request types are the only ones rejected here without any database
					// access.
					return new ClientServerResponse { Type = "ResponseError", Data = "Onbekend verzoek" };
			}

            // All branches that do not return early end here with ResponseSuccess and whatever is
            // in result, which may be an empty string.
            return new ClientServerResponse { Type = "ResponseSuccess", Data = result };
        }

    }

}
