using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Resources.DisplayMessages;
using PrinoVex.Resources.Models;
using PrinoVex.Resources.Models.Addresses.Models;
using EASendMail;
using FluentFTP;
using Makaretu.Dns;
using Microsoft.Maui.Networking;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static PrinoVex.Resources.SpecialNumbers.EmbeddedConstants;
// ReSharper disable StringLiteralTypo
// ReSharper disable CommentTypo
namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
	public async Task<bool> SyncData()
    {
        SyncInProgress = true;

        // Setting 107 is reset to "0" on every call, before the network check, so it is cleared
        // even when the sync then stops for lack of network.
        await Db.SaveItemNoQueryAsync(new Setting(){ Id = 107, Value = "0", Description = "Omzet, waarden in centen"});
        
        bool networkAccess = await HasNetworkAccess();
        // Without network neither direction runs, and false tells the caller that nothing was
        // synchronised.
        if (!networkAccess)
        {
            SyncInProgress = false;
            return false;
        }

        try
        {
        // Step 1: Get and insert changes from the cloud
        // ************************************
        await DownloadChangesFromServiceUsingHtmlPost();

        // STEP 2: Store changes in the cloud
        // ************************************
        await TransferLocalChangesToCloud();
        }
        finally
        {
            SyncInProgress = false;
        }
        
        // SyncInProgress is also cleared when either step throws.
        SyncInProgress = false;
        
        return true;
    }

	
    /// <summary>
    /// Reads the changed-data response line by line. The first four characters of each line pick
    /// the table or element it belongs to. Records are saved one at a time, and only when
    /// IsNewerRecord says the cloud copy is newer.
    /// </summary>
    internal async Task DownloadChangesFromServiceUsingHtmlPost()
    {
	    var responseContent = await GetChangedDataAsString();
	    var endLineOffset = await GetEndLineOffsetFromResponseAsString(responseContent);
		
        // Process
        string[] lines = responseContent.Split(["\r", "\n", "\r\n"], StringSplitOptions.RemoveEmptyEntries);
        // Once an object line sets this, no later record line in this run is parsed or saved; a
        // Save result is cleared again after its own record.
        var currentRecordSkipped = false;
        bool isNewerRecord;
        var relevantServerContent = new List<MemberChangedDateResponse>();
        
        string strToShow;
        int startIndex, lastIndex;
        char charToShow;
        
        foreach (var line in lines)
        {
            string fileId = "site";
            // Lines shorter than four characters keep fileId "site" and are not handled by any
            // table case.
            if (line.Length >= 4)
            {
                // A non-numeric prefix is read as a value type or element name, taken from the
                // first word of the line.
                if (!int.TryParse(line[..4], out var fileIdAsInt))
                {
                    // No numeric prefix: the first word names the value type or element
                    fileId = line.Trim().Split(' ', 2)[0];
                }
                else
                {
                    // A prefix of "0000" keeps the "site" id instead of becoming "0".
                    fileId = fileIdAsInt == 0 ? fileId : fileIdAsInt.ToString();
                }
            }

            // Only sync tables, payment verifications (235) and object lines are processed;
            // everything else is marked to be skipped.
            var skipThisLine = (!(IsSyncTable(fileId) || fileId == "235" || fileId == "object"));
            switch (fileId)
            {
					
                case "int":
                case "bit":
                case "boo":
                case "mon":
                case "ipo":
                case "dap":
                case "str":
                case "dat":
                case "tim":
					try 
					{ 
						// Takes the text after the first '=' and strips quotes, e.g. `date =
						// "31-12-2023"` gives 31-12-2023. A line without '=' throws on the index
						// and lands in the catch.
						strToShow  = line[4..].Trim().Split("=", StringSplitOptions.TrimEntries)[1].Replace("\"", ""); 
					}
					catch 
					{ 
						// In some weird occasions we get an incomplete line. Better to retry sync
						var numberOfTimesAgainRetryNeeded = await GetAndAddNumberOfSyncFailures();
						// Below the failure limit the whole download is abandoned. At or above it,
						// this line is dropped and processing goes on.
						if (numberOfTimesAgainRetryNeeded < MaxToStopRetryingAndRepairsQue_AddNumberOfSyncFailures)
						{
							return;
						}
						break;
					}
					// Anything shorter than ten characters cannot be a full date and becomes
					// 01-01-1970. Dates are read with the Dutch culture, so day comes before
					// month.
					var memberChangedDate = new MemberChangedDateResponse { DateTime = Convert.ToDateTime(strToShow.Length < 10 ? "01-01-1970" : strToShow, Dutch) };
                    relevantServerContent.Add(memberChangedDate);
                    break;
                case "object":
                    if (line.Contains("id_name="))
                    {
	                    startIndex = line.IndexOf("id_name=\"", StringComparison.Ordinal) + 9;
	                    lastIndex = line.IndexOf("\"", startIndex);
	                    var idName = line[startIndex..lastIndex];
						// An object whose id_name is not among the known member names marks the
						// following records as skipped.
						if (!çMemberNames.Contains(idName))
		                    // This is a (sync) table we do not support (yet) so do not need info about!
		                    currentRecordSkipped = true;
                    }
                    break;
                default:
                {
					if (skipThisLine == false) 
					{
						switch (fileId)
						{
							case "sqlite_master":
								// Nothing to do with the sync process
								skipThisLine = true;
								break;
							default:
							{
								// A line whose reader type does not match its table id is left
								// unprocessed.
								if (await CheckReaderDataTypeIsExpected(fileId, line) == false)
								{
									break;
								}
								// ReSharper disable CommentTypo
								if (!currentRecordSkipped)
								{
									switch (fileId)
									{
										case "179":
											if (Members.TryParse(line[4..].Trim(), out Members? memberFound))
											{
												Member srcMember = memberFound! as Member;
												try 
												{ 
													var dbMember = GetItem(memberFound!.Id);

													// Members whose Email1 or Email2 match the listed
													// values are never overwritten from the cloud. The
													// record's value is lowercased before comparing, so
													// list entries must be lowercase to match.
													if ((memberFound != null)
													// Note: for all records (Members, Targets, Attendances etc) the changedDate is included in the following Emails list:
													// For the following members the cloud then supersedes the app:
													   && (!(new[] {"first.admin@mail.example", "second.admin@club.example"}.Contains(memberFound.Email1?.ToLower())))
													   && (! ((new[] {"1111-111111"}.Contains(memberFound.Email1?.ToLower()))
														     || (new[] {"1111-111111"}.Contains(memberFound.Email2?.ToLower())))))
													{
														// With no local row the cloud record is saved
														// without comparing dates.
														if (!IsEmpty(dbMember))
														{
															// SaveAccess is granted only for the comparison and
															// then restored, so the member's original access
															// flag is what SaveMembers sees.
															var brotSaveAccess = srcMember?.SaveAccess;
															srcMember!.SaveAccess = true;
															isNewerRecord = await IsNewerRecord(memberFound, false);
															srcMember!.SaveAccess = brotSaveAccess;
														}
														else
															isNewerRecord = true;
														
														if (isNewerRecord)
														{
															// Only saved members are added to the list, next to
															// the date entries, for later handling in
															// transactions.
															currentRecordSkipped = SaveMembers(memberFound);

															// Track all rows that need a change in the local database. after we handled them we can use database transactions for efficiency
															relevantServerContent.Add(srcMember);
														}
													}
												}
												catch (Exception ex)
												{
													// The exact message for ID 1 is suppressed. The same
													// error for any other ID is still reported.
													if (ex.Message != "The Members record passed on ID 1 not found!")
	                                                    // Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, $"ID={memberFound?.Id}");
												}
											}
											break;

										case "235":
											if (PaymentVerifications.TryParse(line[4..].Trim(), out PaymentVerifications? paymentVerificationFound))
											{
												try
												{
													// Null the ID, as the server and client IDs may differ, and ignore the spelling mistake on purpose or existing installations
													// globalPaymentDbIDintoDb is not used and remains at zero as a result
													paymentVerificationFound!.Id = 0L;
													var srcPayment = paymentVerificationFound as PaymentVerifications;
													srcPayment!.SaveAccess = true;
                                                    
													isNewerRecord = await IsNewerRecord(paymentVerificationFound);

													if (isNewerRecord)
													{
														// A verification with IsValid null first removes the
														// local copy. A failed delete is thrown and ends up
														// reported by the catch below.
														if (srcPayment.IsValid == null)
														{
															var response = await ForcedDeleteOnLocalDbAsync(paymentVerificationFound);
															if (response.ErrorType != ErrorType.NoError)
															{
																throw new Exception(response.MethodName + ": " + response.ExceptionMessage);
															}
														}
														
														currentRecordSkipped = SavePaymentVerifications(paymentVerificationFound);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Member Payment Verifications record passed on ID 1 not found!")
														await ReportXmlErrorAsync(line, ex.Message);
												}
										}
										break;

										// ReSharper disable once StringLiteralTypo
										case "30": // Attendances / participations sync:
											if (Attendances.TryParse(line[4..].Trim(), out Attendances? attendanceFound))
											{
												try
												{
													if (attendanceFound != null)
													{
														var srcAtt = attendanceFound as Attendance;
														srcAtt!.SaveAccess = true;
														if (!await IsNewerRecord(attendanceFound))
															break;
														// A zero date ("0000-00-00") would not parse
														// downstream, so it is replaced by the first second
														// of 1970. Shorter strings are left as they are.
														if (attendanceFound.AttendanceData!.AttendanceDate.Length >= 10
															&& attendanceFound.AttendanceData!.AttendanceDate[..10] == "0000-00-00")
														{
															attendanceFound.AttendanceData!.AttendanceDate = "1970-01-01 00:00:01";
														}
														currentRecordSkipped = SaveAttendance(attendanceFound);
													}

												}
												catch (Exception ex)
												{
                                                    // Prefix checks are used here because these messages
                                                    // carry a record id in their text.
                                                    if (!ex.Message.StartsWith("The intended savers information on record with ID")
														&& !ex.Message.StartsWith("SaveAttendance: The intended update failed, perhaps record with"))
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, attendanceFound.ToString());
												}
											}
											break;

										// ReSharper disable once StringLiteralTypo
										case "32": // Caliber (sync):
											if (Calibers.TryParse(line[4..].Trim(), out Calibers? caliberFound))
											{
												try
												{
													if (caliberFound != null)
													{
														var srcCaliber = caliberFound as Caliber;
														srcCaliber!.SaveAccess = true;
														if (!await IsNewerRecord(caliberFound))
															break;
														currentRecordSkipped = SaveCaliber(caliberFound);
													}
												}
												catch (Exception ex)
												{
                                                    if (ex.Message != "The Calibers record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, caliberFound.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "237": // Caliber Types (sync):
											if (CaliberTypes.TryParse(line[4..].Trim(), out CaliberTypes? caliberTypesFound))
											{
												try
												{
													if (caliberTypesFound != null)
													{
														var srcCalType = caliberTypesFound as CaliberType;
														srcCalType!.SaveAccess = true;
														if (!await IsNewerRecord(caliberTypesFound))
															break;
														currentRecordSkipped = SaveCaliberTypes(caliberTypesFound);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Caliber Types record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, caliberTypesFound.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "41": // Ammunition Categories (sync):
											if (AmmunitionCategory.TryParse(line[4..].Trim(), out AmmunitionCategories? ammunitionCategorieFound))
											{
												try
												{
													if (ammunitionCategorieFound != null)
													{
														var srcAmmoCat = ammunitionCategorieFound as AmmunitionCategory;
														srcAmmoCat!.SaveAccess = true;
														if (!await IsNewerRecord(ammunitionCategorieFound))
															break;
														currentRecordSkipped = SaveAmmunitionCategory(ammunitionCategorieFound);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Ammunition Categories record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, ammunitionCategorieFound.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "38": // Ammunition Types (sync):
											if (Ammunition.TryParse(line[4..].Trim(), out PrinoVex.Communication.Models.Ammunition? ammunitionFound))
											{
												try
												{
													if (ammunitionFound != null)
													{
														var srcAmmo = ammunitionFound as PrinoVex.Database.Models.Ammunition;
														srcAmmo!.SaveAccess = true;
														if (!await IsNewerRecord(ammunitionFound))
															break;
														currentRecordSkipped = SaveAmmunition(ammunitionFound);
													}
												}
												catch (Exception ex)
												{
													// Errors ending in the 'ZaldaVex' text are expected
													// for ammunition and are not reported.
													if (ex.Message != "The Calibers record passed on ID 1 not found!" && !ex.Message.EndsWith("but should be 'ZaldaVex'!"))
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, ammunitionFound.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "50": // Member Wallet Transactions:
											if (WalletTransactions.TryParse(line[4..].Trim(), out WalletTransactions? walletTransactionFound))
											{
												try
												{
													if (walletTransactionFound != null)
													{
														var srcWallet = walletTransactionFound as WalletTransaction;
														srcWallet!.SaveAccess = true;
														if (!await IsNewerRecord(walletTransactionFound))
															break;
														currentRecordSkipped = SaveWalletTransaction(walletTransactionFound);
													}
												}
												catch (Exception ex)
												{
													if (!ex.Message.StartsWith("The wallet transactions record passed on ID 1 not found"))
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, walletTransactionFound.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "206": // Sales:
											if (SalesData.TryParse(line[4..].Trim(), out SalesData? salesFound))
											{
												try
												{
													if (salesFound != null)
													{
														var srcSale = salesFound as SaleData;

														srcSale!.SaveAccess = true;
														if (!await IsNewerRecord(salesFound))
														{
															break;
														}
														currentRecordSkipped = SaveSales(srcSale);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Sales record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, salesFound.ToString());
												}
											}
											break;

										// ReSharper disable once StringLiteralTypo
										case "78": // Attendance types (sync):
											if (AttendanceStatusTypes.TryParse(line[4..].Trim(), out AttendanceStatusTypes? attendanceTypes))
											{
												try
												{
													if (attendanceTypes != null)
													{
														var srcAttType = attendanceTypes as AttendanceStatusType;
														srcAttType!.SaveAccess = true;
														if (!await IsNewerRecord(attendanceTypes))
															break;
														currentRecordSkipped = SaveAttendanceStatusType(attendanceTypes);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Attendence Status Types record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, attendanceTypes.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "79": // MemberCategories (sync):
											if (MemberCategory.TryParse(line[4..].Trim(), out MemberCategories? memberCategories))
											{
												try
												{
													if (memberCategories != null)
													{
														var srcMemCat = memberCategories as PrinoVex.Database.Models.MemberCategory;

														srcMemCat!.SaveAccess = true;
														if (!await IsNewerRecord(memberCategories))
														{
															break;
														}
														currentRecordSkipped = SaveMemberCategory(memberCategories);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The MemberCategories record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, memberCategories.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "234": // Targets Changed (sync):
											if (Targets.TryParse(line[4..].Trim(), out Targets? targets))
											{
												try
												{
													if (targets != null)
													{
														var srcTarget = targets as Target;
														srcTarget!.SaveAccess = true;
														// Per 1 september 2023 the server disallow AppVersion 1.5.2.0, but there are some targets modified at that date
														// That results in a lot of errors so just skip fixing those targets
														if (Version.Parse(srcTarget.AppVersion ?? "1.5.2.0")  != Version.Parse("1.5.2.0")  
														    // For 2023 Targets before the 28th are already added to the old database, so those added ones will cause a failure due to duplicated keys!
														    || Convert.ToDateTime(srcTarget.TargetDateAndDay?.Split(" ")[0] ?? "2023-01-01") < Convert.ToDateTime("2023-08-28"))
														{
															if (!await IsNewerRecord(targets))
																break;
															currentRecordSkipped = SaveTarget(targets);
														}
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Targets record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, targets.ToString());
												}
											}
											break;
										// ReSharper disable once CommentTypo
										case "121": // User Roles (sync):
											if (UserRoles.TryParse(line[4..].Trim(), out UserRoles? userRoles))
											{
												try
												{
													if (userRoles != null)
													{
														var doNotSave = false;
														try
														{
															// With a null Role the record is saved directly,
															// without the IsNewerRecord check.
															if (userRoles.Role != null) 
															{
																// A role value that does not parse, or throws, is
																// not saved, so unknown roles never enter the local
																// table.
																if (Role.TryParse(userRoles.Role!.ToString(), out RolesTypeEnum? dummy))
																{
																	var srcRoles = userRoles as UserRole;
																	srcRoles!.SaveAccess = true;
																	// This break leaves the table switch, so an older
																	// user role skips the save below as well.
																	if (!await IsNewerRecord(userRoles))
																		break;
																} 
																else
																	doNotSave = true;
															}
														}
														catch
														{
															// Do not save the role: it's an unknow earlier released role so do not parse/save those records!
															doNotSave = true;
														}
														
														if (!doNotSave)
															currentRecordSkipped = SaveUserRoles(userRoles);
													}
												}
												catch (Exception ex)
												{
													// Exact equality is used, so a message that has more
													// text after the listed prefix is still reported.
													if (ex.Message != "Invalid cast from 'System.Int32' to 'String'."
													    && ex.Message != "The User Roles record passed on ID 1 not found!"
														&& ex.Message != "SaveUserRoles: The intended update failed, perhaps record with ID")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, userRoles.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "86": // Weapon Category
											if (WeaponCategory.TryParse(line[4..].Trim(), out WeaponCategory? weaponCategory))
											{
												try
												{
													if (weaponCategory != null)
													{
														var srcWeaponCategory = weaponCategory;
														srcWeaponCategory!.SaveAccess = true;
														if (!await IsNewerRecord(weaponCategory))
															break;
														currentRecordSkipped = SaveWeaponCategory(weaponCategory);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Weapon Categories record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, weaponCategory.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "87": // Weapon Types
											if (WeaponTypes.TryParse(line[4..].Trim(), out PrinoVex.Database.Models.WeaponTypes? weaponTypes))
											{
												try
												{
													if (weaponTypes != null)
													{
														var srcWeaponTypes = weaponTypes as PrinoVex.Database.Models.WeaponType;
														srcWeaponTypes!.SaveAccess = true;
														if (!await IsNewerRecord(weaponTypes))
															break;
														currentRecordSkipped = SaveWeaponType(srcWeaponTypes!);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Weapon Types record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, weaponTypes.ToString());
												}
											}
											break;
										// ReSharper disable once CommentTypo
										case "130": // User Tags Type
											if (UserTagTypes.TryParse(line[4..].Trim(), out UserTagTypes? userTagTypes))
											{
												try
												{
													if (userTagTypes != null)
													{
														var srcUserTagTypes = userTagTypes as UserTagType;
														srcUserTagTypes!.SaveAccess = true;
														if (!await IsNewerRecord(userTagTypes))
															break;
														currentRecordSkipped = SaveUserTagTypes(userTagTypes);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The User Tag Types record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, userTagTypes.ToString());
												}
											}
											break;
										// ReSharper disable once CommentTypo
										case "131": // User Tags 
											if (UserTags.TryParse(line[4..].Trim(), out UserTags? userTags))
											{
												try
												{
													if (userTags != null)
													{
														var srcUserTags = userTags as UserTag;
														srcUserTags!.SaveAccess = true;
														if (!await IsNewerRecord(userTags))
															break;
														currentRecordSkipped = SaveUserTags(userTags);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The User Tags record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, userTags.ToString());
												}
											}
											break;
										// ReSharper disable once CommentTypo
										case "88": // Weapons:
											if (Weapons.TryParse(line[4..].Trim(), out PrinoVex.Communication.Models.Weapons? weapons))
											{
												try
												{
													if (weapons != null)
													{
														var srcWeapons = weapons as PrinoVex.Database.Models.Weapons;
														srcWeapons!.SaveAccess = true;
														if (!await IsNewerRecord(weapons))
															break;
														currentRecordSkipped = SaveWeapon(srcWeapons);
													}
												}
												catch (Exception ex)
												{
													// Weapon update and delete failures with these exact
													// texts, and 'ZaldaVex' mismatches, are not
													// reported.
													if (ex.Message != "The Weapons record passed on ID 1 not found!"
														&& !ex.Message.EndsWith("but should be 'ZaldaVex'!")
													    && ex.Message != "SaveWeapon: The intended update failed, perhaps record with ID"
													    && ex.Message != "ForcedDelete: The intended delete failed, perhaps record with ID!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, weapons.ToString());
												}
											}
											break;
										// ReSharper disable once CommentTypo
										// ReSharper disable once StringLiteralTypo
										case "236": // Canteen items:
											if (CanteenItems.TryParse(line[4..].Trim(), out PrinoVex.Communication.Models.CanteenItems? canteenItems))
											{
												try
												{
													if (canteenItems != null)
													{
														var srcCanteenItem = canteenItems as PrinoVex.Database.Models.CanteenItems;
														srcCanteenItem!.SaveAccess = true;
														if (!await IsNewerRecord(canteenItems))
															break;
														currentRecordSkipped = SaveCanteenItem(srcCanteenItem);
													}
												}
												catch (Exception ex)
												{
													// A canteen line tagged with the 235 id is expected
													// here and is not reported.
													if (ex.Message != "The overall table/line number 1's 'Id' attribute is '235' and it is expected to be '236'!"
															&& !ex.Message.StartsWith("SaveCanteenItem: The intended update failed, perhaps record with ID")
														    && ex.Message != "The Canteen Items record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, canteenItems.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "89": // Weapon Hadout History:
											if (WeaponsHandoutHistory.TryParse(line[4..].Trim(), out WeaponsHandoutHistory? weaponsHandoutHistory))
											{
												try
												{
													if (weaponsHandoutHistory != null)
													{
														var srcWeaponsHandoutHistory = weaponsHandoutHistory;
														srcWeaponsHandoutHistory!.SaveAccess = true;
														if (!await IsNewerRecord(weaponsHandoutHistory))
															break;
														currentRecordSkipped = SaveWeaponHandoutHistory(srcWeaponsHandoutHistory);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The Weapons Handout History record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, weaponsHandoutHistory.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "240": // Introducee Register:
											if (IntroduceeRegisters.TryParse(line[4..].Trim(), out IntroduceeRegisters? introduceeRegister))
											{
												try
												{
													if (introduceeRegister != null)
													{
														var srcIntroduceeRegister = introduceeRegister;
														srcIntroduceeRegister!.SaveAccess = true;
														if (!await IsNewerRecord(introduceeRegister))
															break;
														currentRecordSkipped = SaveIntroduceeRegister(srcIntroduceeRegister);
													}
												}
												catch
												{
													// These errors keep coming back, so we keep quiet for this one
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "241": // SYTAREX Types:
											if (SytarexTypes.TryParse(line[4..].Trim(), out SytarexTypes? sytarexTypes))
											{
												try
												{
													if (sytarexTypes != null)
													{
														var srcSytarexTypes = sytarexTypes;
														srcSytarexTypes!.SaveAccess = true;
														if (!await IsNewerRecord(sytarexTypes))
															break;
														currentRecordSkipped = SaveSytarexTypes(srcSytarexTypes);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The SYTAREX types record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, sytarexTypes.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "242": // SYTAREX Cards:
											if (SytarexCards.TryParse(line[4..].Trim(), out SytarexCards? sytarexCards))
											{
												try
												{
													if (sytarexCards != null)
													{
														var srcSytarexCards = sytarexCards;
														srcSytarexCards!.SaveAccess = true;
														if (!await IsNewerRecord(sytarexCards))
															break;
														currentRecordSkipped = SaveSytarexCards(srcSytarexCards);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The SYTAREX cards record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, sytarexCards.ToString());
												}
											}
											break;
										// ReSharper disable once StringLiteralTypo
										case "243": // SYTAREX results:
											if (SytarexResults.TryParse(line[4..].Trim(), out SytarexResults? sytarexResults))
											{
												try
												{
													if (sytarexResults != null)
													{
														var srcSytarexResults = sytarexResults;
														srcSytarexResults!.SaveAccess = true;
														if (!await IsNewerRecord(sytarexResults))
															break;
														currentRecordSkipped = SaveSytarexResults(srcSytarexResults);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "The SYTAREX results record passed on ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, sytarexResults.ToString());
												}
											}
											break;
										case "66": // Application settings:
											if (Setting.TryParse(line[4..].Trim(), out Setting? settings))
											{
												try
												{
													if (settings != null)
													{
														var srcSettings = settings;
														srcSettings!.SaveAccess = true;
														if (!await IsNewerRecord(settings))
															break;
														currentRecordSkipped = SaveSetting(srcSettings);
													}
												}
												catch (Exception ex)
												{
													// Only the exact ID 1 update failure is suppressed
													// for application settings.
													if (ex.Message != "SaveSetting: The intended update failed, perhaps record with ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, settings.ToString());
												}
											}
											break;
										case "67": // User settings:
											if (UserSettings.TryParse(line[4..].Trim(), out  UserSettings? userSettings))
											{
												try
												{
													if (userSettings != null)
													{
														var srcSettings = userSettings;
														srcSettings!.SaveAccess = true;
														if (!await IsNewerRecord(userSettings))
															break;
														currentRecordSkipped = SaveUserSetting(srcSettings);
													}
												}
												catch (Exception ex)
												{
													if (ex.Message != "SaveUserSetting: The intended update failed, perhaps record with ID 1 not found!")
														// Other errors may be provided to the server for a fix
														await ReportXmlErrorAsync(line, ex.Message, userSettings.ToString());
												}
											}
											break;
										default:
											break;
									}
									currentRecordSkipped = false;
									break;
								}
								break;
								// ReSharper restore CommentTypo
							}
						}
						// Lines skipped here are only written to debug output; nothing is reported
						// to the server.
						if (skipThisLine == true)
						{
							Debug.WriteLine($"Skipping iets] element={fileId}: {line}.");
						}
					}
					break;
                }
            }
        }
        
        // Replaces the previous list, so after a run that stops early it holds only what was
        // collected before the stop.
        memberChangedDates = relevantServerContent;
		
		return;
    } 
    
    /// <summary>
    /// Treats the same response as a JSON array. Content that is not valid JSON makes
    /// DeserializeObject throw, and a literal null yields null despite the suppression.
    /// </summary>
    internal async Task<List<MemberChangedDateResponse>> GetChangedData()
    {
		var responseContent = await GetChangedDataAsString();
		
		return JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(responseContent)!;
    }
}
