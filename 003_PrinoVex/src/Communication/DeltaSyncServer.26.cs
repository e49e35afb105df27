/*
 * Answers sync requests from clients. HandleClientServerRequest picks a branch by the request
 * name, reads or writes through App.Engine.Database, and returns a ClientServerRequestResponse
 * built with App.Engine.CommunicationsPassword. Read-only requests copy server tables into the
 * response. Upload requests first store the client's records, matched by Id, and then return
 * server data so the client can catch up. Members are reconciled by MemberChangedDate and user
 * settings by ChangedDate, and any exception becomes an error response instead of propagating.
 */
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Net.Sockets;
using System.Text.Json;

namespace PrinoVex.Communication
{
	partial class DeltaSyncServer
	{
		#region HandleClientServerRequest
		// Handle Client Requests
		public async Task<ClientServerRequestResponse> HandleClientServerRequest(ClientServerRequest vRequest)
		{
			// Every branch runs inside one try, so an exception from any database call or from
			// indexing the request abandons the partly filled response, and the catch below builds
			// a new one.
			try
			{
				// The response is created before any branch runs, and RequestID echoes the request
				// name behind a prefix; for example, "UploadData" becomes "Response_UploadData",
				// so a caller can match an answer to its request.
				ClientServerRequestResponse returnValue = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
				returnValue.RequestID = "Response_" + vRequest.Request;
				// Names are matched as exact, case-sensitive strings. A name with no case here
				// returns a response holding only what the constructor and RequestID set.
				switch (vRequest.Request)
				{
					case "GetAssemblyInformation":
						{
							// Returns the unfiltered weapon categories and types, the member
							// storage definitions and the Sytarex types, each copied into a new
							// list on the response; nothing is written.
							List<WeaponCategory> dbWeaponCategories = await App.Engine.Database.GetWeaponCategoriesUnFiltered(this);
							returnValue.WeaponCategories = new List<WeaponCategory>();
							foreach (WeaponCategory weaponCategoryItem in dbWeaponCategories)
							{
								returnValue.WeaponCategories.Add(weaponCategoryItem);
							}

							List<WeaponTypes> dbWeaponTypes = await App.Engine.Database.GetWeaponTypesUnFiltered(this);
							returnValue.WeaponTypes = new List<WeaponTypes>();
							foreach (WeaponTypes weaponTypes in dbWeaponTypes)
							{
								returnValue.WeaponTypes.Add(weaponTypes);
							}

							List<ShooterDataModel> dbMemberStorage = await App.Engine.Database.GetMemberStorageDefinitions();
							returnValue.Members = new List<ShooterDataModel>();
							foreach (ShooterDataModel member in dbMemberStorage)
							{
								returnValue.Members.Add(member);
							}

							List<SytarexTypes> dbSytarexTypes = await App.Engine.Database.GetSytarexTypes();
							returnValue.SytarexTypes = new List<SytarexTypes>();
							returnValue.SytarexTypes.AddRange(dbSytarexTypes);
						}
						break;

					// Sends the member storage, and for every member held in
					// App.Engine.Service.Members it rereads that member from the database by Id
					// and wraps it as a MemberChangedDateResponse.
					case "RetrieveMemberChangedData":
						{
							returnValue.Message = "Transmitting member storage";
							List<ShooterDataModel> dbMemberStorage = await App.Engine.Database.GetMemberStorageDefinitions();
							returnValue.Members = new List<ShooterDataModel>();
							foreach (ShooterDataModel member in dbMemberStorage)
							{
								returnValue.Members.Add(member);
							}

							foreach (ShooterDataModel shooterItem in App.Engine.Service.Members)
							{
								ShooterDataModel dbShootierItem = await App.Engine.Database.GetMember(shooterItem.Id, this);
								returnValue.MemberDefinitions.Add(new MemberChangedDateResponse(dbShootierItem));
							}
							// Weapon and Sytarex lists are set to empty lists rather than left
							// unset, so this answer carries none of those records.
							returnValue.WeaponCategories = new List<WeaponCategory>();
							returnValue.WeaponTypes = new List<WeaponTypes>();

							returnValue.SytarexCards = new List<SytarexCards>();
							returnValue.SytarexResults = new List<SytarexResults>();
							returnValue.SytarexTypes = new List<SytarexTypes>();

							// Every filter argument is null in these calls, the same argument
							// pattern used for the full reload in UploadData.
							returnValue.Attendances = await App.Engine.Database.GetAttendances(null, null, null, this);
							returnValue.Caliber = await App.Engine.Database.GetCaliber(null, null, null, null, this);
							returnValue.CaliberType = await App.Engine.Database.GetCaliberTypes(null, null, null, this);
							returnValue.AmmunitionCategory = await App.Engine.Database.GetAmmunitionCategories(null, null, null, this);
							returnValue.Ammunition = await App.Engine.Database.GetAmmunition(null, null, null, null, null, null, null, null, this);
							returnValue.AttendanceHistory = await App.Engine.Database.GetAttendanceHistory(null, null, null, null, null, this);
							// ColumnCorrection is awaited last, after every list on the response
							// has been set, so it works on the complete answer.
							await ColumnCorrection(returnValue);
						}
						break;

					case "UploadAssemblyInformation":
						{
							// This branch only stores what the client sent; apart from this
							// message, nothing is read back into the response.
							returnValue.Message = "Received assembly information";

							// Each uploaded list is optional, and a null list is skipped. For a
							// category the server lacks, the loop assigns item.Id a new
							// 15-character random string while a lookup still finds a record with
							// that Id, then stores it; a known category is stored as sent.
							if (vRequest.WeaponCategories != null)
							{
								foreach (WeaponCategory item in vRequest.WeaponCategories)
								{
									WeaponCategory? dbWeaponCategory = await App.Engine.Database.GetWeaponCategory(item.Id, this);
									if (dbWeaponCategory == null)
									{
										// Toevoegen - maar nog even kijken of we niet een nieuw id moeten maken
										while (await App.Engine.Database.GetWeaponCategory(item.Id, this) != null)
											item.Id = Tools.RandomString(15);

										await App.Engine.Database.InsertOrUpdate(item, null, this);
									}
									else
									{
										// Bijwerken
										await App.Engine.Database.InsertOrUpdate(item, null, this);
									}
								}
							}

							if (vRequest.WeaponTypes != null)
							{
								foreach (WeaponTypes item in vRequest.WeaponTypes)
								{
									WeaponTypes? dbWeaponType = await App.Engine.Database.GetWeaponType(item.Id, this);
									if (dbWeaponType == null)
									{
										// Toevoegen - maar nog even kijken of we niet een nieuw id moeten maken
										while (await App.Engine.Database.GetWeaponType(item.Id, this) != null)
											item.Id = Tools.RandomString(15);

										await App.Engine.Database.InsertOrUpdate(item, null, this);
									}
									else
									{
										// Bijwerken
										await App.Engine.Database.InsertOrUpdate(item, null, this);
									}
								}
							}

							// Members are stored directly, with no lookup or Id check first.
							if (vRequest.Members != null)
							{
								foreach (ShooterDataModel member in vRequest.Members)
								{
									await App.Engine.Database.InsertOrUpdate(member, this);
								}
							}

							// Sytarex types use the same lookup, Id loop and store as categories,
							// but call the InsertOrUpdate overload without the null argument.
							if (vRequest.SytarexTypes != null)
							{
								foreach (SytarexTypes item in vRequest.SytarexTypes)
								{
									SytarexTypes? dbSytarexType = await App.Engine.Database.GetSytarexType(item.Id, this);
									if (dbSytarexType == null)
									{
										while (await App.Engine.Database.GetSytarexType(item.Id, this) != null)
											item.Id = Tools.RandomString(15);

										await App.Engine.Database.InsertOrUpdate(item, this);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(item, this);
									}
								}
							}
						}
						break;

					// Reconciles one client member against the server copy and returns the
					// server's reference lists. It also returns member changes when the server
					// copy is older.
					case "UploadMemberChangedData":
						{
							returnValue.Message = "Transmitting member storage";
							if (vRequest.Members != null)
							{
								// Only the first entry of Members serves as the target. An empty
								// list makes this index throw, which the catch reports as a
								// "Response-Error: " message.
								ShooterDataModel targetMember = vRequest.Members[0];
								// Categories, types and member storage are returned in full, as in
								// GetAssemblyInformation. dbWeaponCategories and dbWeaponTypes are
								// also kept for the comparison at the end of this branch.
								List<WeaponCategory> dbWeaponCategories = await App.Engine.Database.GetWeaponCategoriesUnFiltered(this);
								returnValue.WeaponCategories = new List<WeaponCategory>();
								foreach (WeaponCategory weaponCategoryItem in dbWeaponCategories)
								{
									returnValue.WeaponCategories.Add(weaponCategoryItem);
								}

								List<WeaponTypes> dbWeaponTypes = await App.Engine.Database.GetWeaponTypesUnFiltered(this);
								returnValue.WeaponTypes = new List<WeaponTypes>();
								foreach (WeaponTypes weaponTypes in dbWeaponTypes)
								{
									returnValue.WeaponTypes.Add(weaponTypes);
								}

								List<ShooterDataModel> dbMemberStorage = await App.Engine.Database.GetMemberStorageDefinitions();
								returnValue.Members = new List<ShooterDataModel>();
								foreach (ShooterDataModel member in dbMemberStorage)
								{
									returnValue.Members.Add(member);
								}

								ShooterDataModel? shooterItem;
								// With a non-blank Id on ShooterDataModel, the server copy is
								// loaded. If the server has no such member, the client's copy is
								// stamped with DateTime.Now, stored and used as the server copy.
								if (vRequest.ShooterDataModel != null && !string.IsNullOrWhiteSpace(vRequest.ShooterDataModel.Id))
								{
									shooterItem = await App.Engine.Database.GetMember(vRequest.ShooterDataModel.Id, this);
									if (shooterItem == null)
									{
										vRequest.ShooterDataModel.MemberChangedDate = DateTime.Now;
										await App.Engine.Database.InsertOrUpdate(vRequest.ShooterDataModel, this);
										shooterItem = vRequest.ShooterDataModel;
									}
								}
								else
								{
									// Without a usable Id, a placeholder member is created and
									// stored. It gets a random 15-character Id, a fixed LastName,
									// and the client's MemberChangedDate, or the current time when
									// that is absent.
									shooterItem = new ShooterDataModel
									{
										Id = Tools.RandomString(15),
										LastName = "Member created by sync",
										MemberChangedDate = vRequest.ShooterDataModel?.MemberChangedDate ?? DateTime.Now,
										IsSaved = true
									};

									await App.Engine.Database.InsertOrUpdate(shooterItem, this);
								}

								// Changes are returned only when the server copy is strictly older
								// than the target's MemberChangedDate. The date passed is
								// MemberChangedDateTime, or otherwise the same moment one day
								// earlier; for example, a request at 14:00 without a date passes
								// 14:00 of the previous day.
								if (shooterItem != null && shooterItem.MemberChangedDate < targetMember.MemberChangedDate)
								{
									List<MemberChangedDateResponse> memberChanges = await App.Engine.Database.GetMemberChangedDates(vRequest.MemberChangedDateTime ?? DateTime.Now.AddDays(-1), this);
									foreach (MemberChangedDateResponse member in memberChanges)
									{
										returnValue.MemberDefinitions.Add(member);
									}
								}

								// shooterItem is non-null on every path above, because it is
								// either loaded, taken from the request or created, so the !
								// holds. It then takes the target's date and is stored.
								shooterItem!.MemberChangedDate = targetMember.MemberChangedDate;

								await App.Engine.Database.InsertOrUpdate(shooterItem, this);

								// Find missing weapon categories
								foreach (WeaponCategory itemRequest in dbWeaponCategories)
								{
									// A server category whose Id does not appear in the client's
									// list is appended to the response list already filled above.
									// When the client sent no categories, ?.Find gives null for
									// every item, so all of them are appended.
									WeaponCategory? weaponCategory = vRequest.WeaponCategories?.Find(w => w.Id == itemRequest.Id);
									if (weaponCategory == null)
									{
										returnValue.WeaponCategories.Add(itemRequest);
									}
								}

								// Find missing weapon types
								foreach (WeaponTypes itemRequest in dbWeaponTypes)
								{
									// Weapon types follow the same rule, comparing only Id against
									// the client's WeaponTypes.
									WeaponTypes? weaponTypes = vRequest.WeaponTypes?.Find(w => w.Id == itemRequest.Id);
									if (weaponTypes == null)
									{
										returnValue.WeaponTypes.Add(itemRequest);
									}
								}
							}
							else
							{
								// Terugsturen alle members
								List<MemberChangedDateResponse> memberChanges = await App.Engine.Database.GetMemberChangedDates(vRequest.MemberChangedDateTime ?? DateTime.Now.AddDays(-1), this);
								foreach (MemberChangedDateResponse member in memberChanges)
								{
									returnValue.MemberDefinitions.Add(member);
								}
							}
						}
						break;

					case "UploadData":
						{
							returnValue.Message = "Send back members with a date that is not on the client. Upload back the date from the client that is not on the server";
							// Member storage and the definitions of all Service members are read
							// before the client's members are stored. The returned definitions
							// therefore show the server state as it was before this upload.
							if (vRequest.Members != null)
							{
								List<ShooterDataModel> dbMemberStorage = await App.Engine.Database.GetMemberStorageDefinitions();
								returnValue.Members = new List<ShooterDataModel>();
								foreach (ShooterDataModel member in dbMemberStorage)
								{
									returnValue.Members.Add(member);
								}

								// Send back the missing members
								foreach (ShooterDataModel shooterItem in App.Engine.Service.Members)
								{
									ShooterDataModel dbShootierItem = await App.Engine.Database.GetMember(shooterItem.Id, this);
									returnValue.MemberDefinitions.Add(new MemberChangedDateResponse(dbShootierItem));
								}

								// We update the data which we get
								foreach (ShooterDataModel member in vRequest.Members)
								{
									await App.Engine.Database.InsertOrUpdate(member, this);
								}
							}

							if (vRequest.WeaponCategories != null)
							{
								// Weapon categories, types, user roles, tag types and tags are
								// stored as sent, with no lookup first.
								foreach (WeaponCategory itemRequest in vRequest.WeaponCategories!)
								{
									await App.Engine.Database.InsertOrUpdate(itemRequest, null, this);
								}
							}

							if (vRequest.WeaponTypes != null)
							{
								foreach (WeaponTypes itemRequest in vRequest.WeaponTypes!)
								{
									await App.Engine.Database.InsertOrUpdate(itemRequest, null, this);
								}
							}

							if (vRequest.UserRoles != null)
							{
								foreach (UserRoles itemRequest in vRequest.UserRoles!)
								{
									await App.Engine.Database.InsertOrUpdate(itemRequest, this);
								}
							}

							if (vRequest.UserTagTypes != null)
							{
								foreach (UserTagTypes itemRequest in vRequest.UserTagTypes!)
								{
									await App.Engine.Database.InsertOrUpdate(itemRequest, this);
								}
							}

							if (vRequest.UserSettings != null)
							{
								// Settings are matched by Key and UserId. A missing one is
								// inserted, and an existing one is replaced only when the client's
								// ChangedDate is later: server 09:00 against client 10:00 replaces
								// it, while equal times keep the server copy.
								foreach (UserSettings itemRequest in vRequest.UserSettings!)
								{
									UserSettings? dbUserSettings = await App.Engine.Database.GetUserSettings(itemRequest.Key, itemRequest.UserId, this);
									if (dbUserSettings == null)
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest, this);
									}
									else
									{
										if (dbUserSettings.ChangedDate < itemRequest.ChangedDate)
										{
											await App.Engine.Database.InsertOrUpdate(itemRequest, this);
										}
									}
								}
							}

							if (vRequest.UserTags != null)
							{
								foreach (UserTags itemRequest in vRequest.UserTags!)
								{
									await App.Engine.Database.InsertOrUpdate(itemRequest, this);
								}
							}

							if (vRequest.Weapons != null)
							{
								// Weapons, sales data, introducee registers, handout and wallet
								// histories, Sytarex cards and Sytarex results all follow the same
								// pattern of lookup, Id loop and store. The later ones call the
								// database methods without the this argument.
								foreach (Weapons itemRequest in vRequest.Weapons!)
								{
									Weapons? dbWeapons = await App.Engine.Database.GetWeapon(itemRequest.Id, this);
									if (dbWeapons == null)
									{
										while (await App.Engine.Database.GetWeapon(itemRequest.Id, this) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest, this);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest, this);
									}
								}
							}

							if (vRequest.SalesData != null)
							{
								foreach (CanteenItems itemRequest in vRequest.SalesData!)
								{
									CanteenItems? dbSalesData = await App.Engine.Database.GetSalesData(itemRequest.Id, this);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetSalesData(itemRequest.Id, this) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest, this);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest, this);
									}
								}
							}

							if (vRequest.IntroduceeRegisters != null)
							{
								foreach (IntroduceeRegister itemRequest in vRequest.IntroduceeRegisters!)
								{
									IntroduceeRegister dbSalesData = await App.Engine.Database.GetIntroduceeRegister(itemRequest.Id);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetIntroduceeRegister(itemRequest.Id) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
								}
							}

							if (vRequest.WeaponsHandoutHistory != null)
							{
								foreach (WeaponsHandoutHistory itemRequest in vRequest.WeaponsHandoutHistory!)
								{
									WeaponsHandoutHistory dbSalesData = await App.Engine.Database.GetWeaponsHandoutHistory(itemRequest.Id);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetWeaponsHandoutHistory(itemRequest.Id) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
								}
							}

							if (vRequest.WalletTransactionHistory != null)
							{
								foreach (WalletTransactionHistory itemRequest in vRequest.WalletTransactionHistory!)
								{
									WalletTransactionHistory dbSalesData = await App.Engine.Database.GetWalletTransactionHistory(itemRequest.Id);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetWalletTransactionHistory(itemRequest.Id) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
								}
							}

							if (vRequest.SytarexCards != null)
							{
								foreach (SytarexCards itemRequest in vRequest.SytarexCards!)
								{
									SytarexCards dbSalesData = await App.Engine.Database.GetSytarexCard(itemRequest.Id);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetSytarexCard(itemRequest.Id) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
								}
							}

							if (vRequest.SytarexResults != null)
							{
								foreach (SytarexResults itemRequest in vRequest.SytarexResults!)
								{
									SytarexResults dbSalesData = await App.Engine.Database.GetSytarexResult(itemRequest.Id);
									if (dbSalesData == null)
									{
										while (await App.Engine.Database.GetSytarexResult(itemRequest.Id) != null)
											itemRequest.Id = Tools.RandomString(15);
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
									else
									{
										await App.Engine.Database.InsertOrUpdate(itemRequest);
									}
								}
							}

							// The returned categories and types first take the client's lists; the
							// later reload below replaces both.
							returnValue.WeaponCategories = vRequest.WeaponCategories;
							returnValue.WeaponTypes = vRequest.WeaponTypes;

							// After all writes finish, the response is filled from the database,
							// so the tables sent back already include this upload.
							returnValue.UserRoles = await App.Engine.Database.GetUserRoles(null, null, null, null, this);
							returnValue.UserTagTypes = await App.Engine.Database.GetUserTagTypes(null, null, null, this);
							returnValue.UserSettings = await App.Engine.Database.GetUserSettings("*", "*", this);
							returnValue.UserTags = await App.Engine.Database.GetUserTags(this);
							returnValue.Weapons = await App.Engine.Database.GetWeapons(this);
							returnValue.SalesData = await App.Engine.Database.SalesInventary(this);
							returnValue.IntroduceeRegisters = await App.Engine.Database.GetIntroduceeRegister(this);
							returnValue.WeaponsHandoutHistory = await App.Engine.Database.GetWeaponsHandoutHistory(null, null, this);
							returnValue.WalletTransactionHistory = await App.Engine.Database.GetWalletTransactionHistory(null, this);
							returnValue.SalesDataHistory = await App.Engine.Database.GetSalesDataHistory(this);
							returnValue.SytarexCards = await App.Engine.Database.GetSytarexCards(null, null, null, null, null, this);
							returnValue.SytarexResults = await App.Engine.Database.GetSytarexResults(null, null, null, null, null, this);

							returnValue.Caliber = await App.Engine.Database.GetCaliber(null, null, null, null, this);
							returnValue.CaliberType = await App.Engine.Database.GetCaliberTypes(null, null, null, this);
							returnValue.AmmunitionCategory = await App.Engine.Database.GetAmmunitionCategories(null, null, null, this);
							returnValue.Ammunition = await App.Engine.Database.GetAmmunition(null, null, null, null, null, null, null, null, this);
							// WeaponTypes and WeaponCategories are reloaded here with the filtered
							// getters, replacing the values set from the request above.
							returnValue.WeaponTypes = await App.Engine.Database.GetWeaponTypes(null, null, null, null, this);
							returnValue.WeaponCategories = await App.Engine.Database.GetWeaponCategories(null, null, null, null, this);
							returnValue.AttendanceStatusTypes = await App.Engine.Database.GetAttendanceStatusTypes(null, this);
							returnValue.AttendanceHistory = await App.Engine.Database.GetAttendanceHistory(null, null, null, null, null, this);
							returnValue.Attendances = await App.Engine.Database.GetAttendances(null, null, null, this);
							returnValue.SalesDataHistory = await App.Engine.Database.GetSalesDataHistory(this);

							// CorrectRemovedFields runs synchronously and last, on the fully
							// filled response.
							CorrectRemovedFields(returnValue);
						}
						break;

					case "GetDataSyncClient":
						{
							// Only reports whether App.Engine.UpdateURL is set; no data lists are
							// filled in this branch.
							if (string.IsNullOrEmpty(App.Engine.UpdateURL) == true)
							{
								returnValue.Message = "ERROR !! No UpdatePath defined !!";
							}
							else
							{
								returnValue.Message = "Our client from Board Assistant";
							}
						}
						break;
				}

				return returnValue;
			}
			catch (Exception err)
			{
				// The catch builds a new response with the same password and RequestID, puts the
				// exception message after "Response-Error: ", logs the exception and returns the
				// response instead of rethrowing.
				ClientServerRequestResponse returnValue = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
				returnValue.RequestID = "Response_" + vRequest.Request;
				returnValue.Message = "Response-Error: " + err.Message;
				Tools.WriteLogAsync(this, nameof(returnValue), err);
				return returnValue;
			}
		}
		#endregion
	}
}
