/*
 * Pulls records changed on the server since a given time and merges them into the local database,
 * one model type after another in a fixed order. Each step asks the server for a list of changed
 * records, deserializes it with Newtonsoft.Json, and for every record looks up the local row with
 * the same uuid. It then asks the server through isNewerRecord whether to drop the local Id before
 * upserting. Weapons and weapon handouts are posted back to the server instead of being upserted
 * directly, and their replies feed other tables. An optional device-limit check runs at the end,
 * and any exception stops the remaining steps and is handled in one catch block.
 */
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;
using Plugin.Maui.Biometric;
using PrinoVex.Database;

namespace PrinoVex.Communication
{
	/// <summary>
	/// Adds a single-pass delta pull on top of SyncClient; all network calls go through DeltaSync
	/// and all local writes through dbContext.
	/// </summary>
	internal class DeltaSyncClient : SyncClient, IClient
	{
		/// <summary>
		/// Returns true only when every step finishes without an exception and the device-limit
		/// check (when isUserSync is true) passes. Timeouts, other exceptions and an exceeded
		/// device limit all return false.
		/// </summary>
		public async Task<bool> PerformDeltaSync(DateTime updatedDate, bool isUserSync = true) 
		{
			try 
			{
				// Headers are set once, before the first request, and are reused by every
				// DeltaSync call below; an exception here goes straight to the catch block.
				await SetHeaders();

				// The same cutoff string is sent to every get* endpoint. The format has no offset
				// and ignores DateTime.Kind, so the server receives the wall-clock value exactly
				// as the caller passed it, truncated to whole seconds.
				string changedDate = updatedDate.ToString("yyyy-MM-dd HH:mm:ss");

				// Members are the only model handled as a whole list: the entries go to
				// UpdateMemberPlaceholders with no per-record isNewerRecord check.
				List<MemberChangedDateResponse>? changedMemberSinceDate = 
					JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(
						(await this.DeltaSync("getMembersChangedSinceDate", 
						new { date = changedDate })).response.Data);

				if (changedMemberSinceDate != null) 
				{
					dbContext.Members.UpdateMemberPlaceholders(changedMemberSinceDate);
				}

				// From here each model follows one pattern: one request for the changed list, then
				// for every record a local uuid lookup, one isNewerRecord request and one awaited
				// Upsert. A list of n records therefore costs n + 1 requests, made strictly one
				// after another.
				List<Attendance>? attendances = JsonConvert.DeserializeObject<List<Attendance>>
					((await this.DeltaSync("getAttendances", new { date = changedDate })).response.Data);

				if (attendances != null) 
				{
					foreach (Attendance attendance in attendances)
					{
						// The local lookup happens before the server check so its Id is ready for
						// the else branch; FirstOrDefault means that if several local rows share a
						// uuid, the first one's Id is reused.
						Attendance? placeholder = dbContext	.Attendances.FirstOrDefault(
							attendanceModel => attendanceModel.uuid == attendance.uuid);

						// The model name is built with nameof, so renaming a model class changes
						// the string the server receives in this request.
						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = attendance.updated_at,
							uuid = attendance.uuid,
							model = nameof(Attendance)
						})).response.Status == ClientConstants.SUCCESS)
						{
							// On a SUCCESS answer the record reaches Upsert with no local Id,
							// whether or not a local row with this uuid exists.
							attendance.Id = null;
						}
						else
						{
							// On any other status the record takes the Id of the local row with
							// the same uuid, or null when there is none, so the upsert is keyed to
							// that existing row.
							attendance.Id = placeholder != null ? placeholder.Id : null;
						}

						// An exception from Upsert ends the whole sync in the catch block; rows
						// written by earlier steps are not undone here.
						await dbContext.Attendances.Upsert(attendance);
					}
				}

				// Caliber rows use the same uuid lookup, isNewerRecord check and Upsert as
				// attendances.
				List<Caliber>? caliber = JsonConvert.DeserializeObject<List<Caliber>>((await this.DeltaSync	("getCaliber", new { date = changedDate })).response.Data);

				if (caliber != null) 
				{
					foreach (Caliber caliberModel in caliber) 
					{
						Caliber? placeholder = dbContext.Caliber
							.FirstOrDefault(caliberModelNew => caliberModelNew.uuid == caliberModel.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = caliberModel.updated_at,
							uuid = caliberModel.uuid,
							model = nameof(Caliber)
						})).response.Status == ClientConstants.SUCCESS)
						{
							caliberModel.Id = null;
						}
						else 
						{
							caliberModel.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.Caliber.Upsert(caliberModel);
					}
				}

				// Caliber types go through the same reconcile-and-upsert steps, after the
				// calibers.
				List<CaliberTypes>? caliberTypes = JsonConvert.DeserializeObject<List<CaliberTypes>>((await this.DeltaSync	("getCaliberTypes", new { date = changedDate })).response.Data);

				if (caliberTypes != null)
				{
					foreach (CaliberTypes caliberType in caliberTypes)
					{
						CaliberTypes? placeholder = dbContext.CaliberTypes.FirstOrDefault(caliberTypeNew => caliberTypeNew.uuid == caliberType.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = caliberType.updated_at,
							uuid = caliberType.uuid,
							model = nameof(CaliberTypes)
						})).response.Status == ClientConstants.SUCCESS)
						{
							caliberType.Id = null;
						}
						else
						{
							caliberType.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.CaliberTypes.Upsert(caliberType);
					}
				}

				// Ammunition categories are stored before the ammunition records that follow.
				List<AmmunitionCategories>? ammunitionCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>((await this.DeltaSync("getAmmunitionCategories", new { date = changedDate })).response.Data);

				if (ammunitionCategories != null)
				{
					foreach (AmmunitionCategories ammunitionCategory in ammunitionCategories)
					{
						AmmunitionCategories? placeholder = dbContext.AmmunitionCategories.FirstOrDefault(ammunitionCategoryNew => ammunitionCategoryNew.uuid == ammunitionCategory.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = ammunitionCategory.updated_at,
							uuid = ammunitionCategory.uuid,
							model = nameof(AmmunitionCategories)
						})).response.Status == ClientConstants.SUCCESS)
						{
							ammunitionCategory.Id = null;
						}
						else
						{
							ammunitionCategory.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.AmmunitionCategories.Upsert(ammunitionCategory);
					}
				}

				// Ammunition records go through the same per-record check against the Ammunition
				// table.
				List<Ammunition>? ammunition = JsonConvert.DeserializeObject<List<Ammunition>>((await this.DeltaSync("getAmmunition", new { date = changedDate })).response.Data);

				if (ammunition != null)
				{
					foreach (Ammunition ammo in ammunition)
					{
						Ammunition? placeholder = dbContext.Ammunition.FirstOrDefault(ammoNew => ammoNew.uuid == ammo.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = ammo.updated_at,
							uuid = ammo.uuid,
							model = nameof(Ammunition)
						})).response.Status == ClientConstants.SUCCESS)
						{
							ammo.Id = null;
						}
						else
						{
							ammo.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.Ammunition.Upsert(ammo);
					}
				}

				// The endpoint name differs from the table: getMoneyLoadedAudit fills
				// WalletTransactionHistory.
				List<WalletTransactionHistory>? walletTransactionHistory = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>((await this.DeltaSync("getMoneyLoadedAudit", new { date = changedDate })).response.Data);

				if (walletTransactionHistory != null)
				{
					foreach (WalletTransactionHistory audit in walletTransactionHistory)
					{
						WalletTransactionHistory? placeholder = dbContext.WalletTransactionHistory.FirstOrDefault(auditNew => auditNew.uuid == audit.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = audit.updated_at,
							uuid = audit.uuid,
							model = nameof(WalletTransactionHistory)
						})).response.Status == ClientConstants.SUCCESS)
						{
							audit.Id = null;
						}
						else
						{
							audit.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.WalletTransactionHistory.Upsert(audit);
					}
				}

				// Likewise getSalesDataAudit fills the SalesDataHistory table.
				List<SalesDataHistory>? salesData = JsonConvert.DeserializeObject<List<SalesDataHistory>>((await this.DeltaSync("getSalesDataAudit", new { date = changedDate })).response.Data);

				if (salesData != null)
				{
					foreach (SalesDataHistory audit in salesData)
					{
						SalesDataHistory? placeholder = dbContext.SalesDataHistory.FirstOrDefault(auditNew => auditNew.uuid == audit.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = audit.updated_at,
							uuid = audit.uuid,
							model = nameof(SalesDataHistory)
						})).response.Status == ClientConstants.SUCCESS)
						{
							audit.Id = null;
						}
						else
						{
							audit.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.SalesDataHistory.Upsert(audit);
					}
				}

				// getMemberChangesHistory fills the AttendanceHistory table, not a member table.
				List<AttendanceHistory>? attendanceHistory = JsonConvert.DeserializeObject<List<AttendanceHistory>>((await this.DeltaSync("getMemberChangesHistory", new { date = changedDate })).response.Data);

				if (attendanceHistory != null)
				{
					foreach (AttendanceHistory audit in attendanceHistory)
					{
						AttendanceHistory? placeholder = dbContext.AttendanceHistory.FirstOrDefault(auditNew => auditNew.uuid == audit.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = audit.updated_at,
							uuid = audit.uuid,
							model = nameof(AttendanceHistory)
						})).response.Status == ClientConstants.SUCCESS)
						{
							audit.Id = null;
						}
						else
						{
							audit.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.AttendanceHistory.Upsert(audit);
					}
				}

				// Attendance status types are matched by uuid and checked with isNewerRecord like
				// the other models.
				List<AttendanceStatusType>? attendanceTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>((await this.DeltaSync("getAttendanceTypes", new { date = changedDate })).response.Data);

				if (attendanceTypes != null)
				{
					foreach (AttendanceStatusType attendanceType in attendanceTypes)
					{
						AttendanceStatusType? placeholder = dbContext.AttendanceStatusType.FirstOrDefault(
							attendanceTypeNew => attendanceTypeNew.uuid == attendanceType.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = attendanceType.updated_at,
							uuid = attendanceType.uuid,
							model = nameof(AttendanceStatusType)
						})).response.Status == ClientConstants.SUCCESS)
						{
							attendanceType.Id = null;

							await dbContext.AttendanceStatusType.Upsert(attendanceType);
						}
						else
						{
							attendanceType.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.AttendanceStatusType.Upsert(attendanceType);
					}
				}

				// Member categories use the same uuid lookup and Id decision.
				List<MemberCategories>? memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>((await this.DeltaSync("getMemberCategories", new { date = changedDate })).response.Data);

				if (memberCategories != null)
				{
					foreach (MemberCategories memberCategory in memberCategories)
					{
						MemberCategories? placeholder = dbContext.MemberCategories.FirstOrDefault(
							memberCategoryNew => memberCategoryNew.uuid == memberCategory.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = memberCategory.updated_at,
							uuid = memberCategory.uuid,
							model = nameof(MemberCategories)
						})).response.Status == ClientConstants.SUCCESS)
						{
							memberCategory.Id = null;
						}
						else
						{
							memberCategory.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.MemberCategories.Upsert(memberCategory);
					}
				}

				// Targets go through the same reconcile-and-upsert steps.
				List<Target>? targets = JsonConvert.DeserializeObject<List<Target>>((await this.DeltaSync("getTargets", new { date = changedDate })).response.Data);

				if (targets != null)
				{
					foreach (Target target in targets)
					{
						Target? placeholder = dbContext.Target.FirstOrDefault(targetNew => targetNew.uuid == target.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = target.updated_at,
							uuid = target.uuid,
							model = nameof(Target)
						})).response.Status == ClientConstants.SUCCESS)
						{
							target.Id = null;
						}
						else
						{
							target.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.Target.Upsert(target);
					}
				}

				// User roles use the same per-record server check before the Upsert.
				List<UserRoles>? userRoles = JsonConvert.DeserializeObject<List<UserRoles>>((await this.DeltaSync("getUserRoles", new { date = changedDate })).response.Data);

				if (userRoles != null)
				{
					foreach (UserRoles userRole in userRoles)
					{
						UserRoles? placeholder = dbContext.UserRoles.FirstOrDefault(userRoleNew => userRoleNew.uuid == userRole.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = userRole.updated_at,
							uuid = userRole.uuid,
							model = nameof(UserRoles)
						})).response.Status == ClientConstants.SUCCESS)
						{
							userRole.Id = null;
						}
						else
						{
							userRole.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.UserRoles.Upsert(userRole);
					}
				}

				// Weapon categories are stored before the weapon types and weapons further down.
				List<WeaponCategory>? weaponCategory = JsonConvert.DeserializeObject<List<WeaponCategory>>((await this.DeltaSync("getWeaponCategories", new { date = changedDate })).response.Data);

				if (weaponCategory != null)
				{
					foreach (WeaponCategory category in weaponCategory)
					{
						WeaponCategory? placeholder = dbContext.WeaponCategory.FirstOrDefault(categoryNew => categoryNew.uuid == category.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = category.updated_at,
							uuid = category.uuid,
							model = nameof(WeaponCategory)
						})).response.Status == ClientConstants.SUCCESS)
						{
							category.Id = null;
						}
						else
						{
							category.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.WeaponCategory.Upsert(category);
					}
				}

				// Weapon types follow the same pattern against the WeaponTypes table.
				List<WeaponTypes>? weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>
					((await this.DeltaSync("getWeaponTypes", new { date = changedDate })).response.Data);

				if (weaponTypes != null)
				{
					foreach (WeaponTypes weaponType in weaponTypes)
					{
						WeaponTypes? placeholder = dbContext.WeaponTypes.FirstOrDefault(weaponTypeNew => weaponTypeNew.uuid == weaponType.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = weaponType.updated_at,
							uuid = weaponType.uuid,
							model = nameof(WeaponTypes)
						})).response.Status == ClientConstants.SUCCESS)
						{
							weaponType.Id = null;
						}
						else
						{
							weaponType.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.WeaponTypes.Upsert(weaponType);
					}
				}

				// Tag types are stored before the user tags that follow.
				List<UserTagTypes>? userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>((await this.DeltaSync("getUserTagTypes", new { date = changedDate })).response.Data);

				if (userTagTypes != null)
				{
					foreach (UserTagTypes userTagType in userTagTypes)
					{
						UserTagTypes? placeholder = dbContext.UserTagTypes.FirstOrDefault(
							userTagTypeNew => userTagTypeNew.uuid == userTagType.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = userTagType.updated_at,
							uuid = userTagType.uuid,
							model = nameof(UserTagTypes)
						})).response.Status == ClientConstants.SUCCESS)
						{
							userTagType.Id = null;
						}
						else
						{
							userTagType.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.UserTagTypes.Upsert(userTagType);
					}
				}

				// User tags are matched by uuid against the UserTags table.
				List<UserTags>? userTags = JsonConvert.DeserializeObject<List<UserTags>>((await this.DeltaSync("getUserTags", new { date = changedDate })).response.Data);

				if (userTags != null)
				{
					foreach (UserTags userTag in userTags)
					{
						UserTags? placeholder = dbContext.UserTags.FirstOrDefault(userTagNew => userTagNew.uuid == userTag.uuid);
						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = userTag.updated_at,
							uuid = userTag.uuid,
							model = nameof(UserTags)
						})).response.Status == ClientConstants.SUCCESS)
						{
							userTag.Id = null;
						}
						else
						{
							userTag.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.UserTags.Upsert(userTag);
					}
				}

				// Weapons take a different path: after the same Id decision, each weapon is posted
				// back with saveWeapon and is not upserted locally in this step.
				List<Weapons>? weapons = JsonConvert.DeserializeObject<List<Weapons>>((await this.DeltaSync("getWeapons", new { date = changedDate })).response.Data);

				if (weapons != null) 
				{
					foreach (Weapons weapon in weapons) 
					{
						Weapons? placeholder = dbContext.Weapons.FirstOrDefault(weaponNew => weaponNew.uuid == weapon.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = weapon.updated_at,
							uuid = weapon.uuid,
							model = nameof(Weapons)
						})).response.Status == ClientConstants.SUCCESS)
						{
							weapon.Id = null;
						}
						else
						{
							weapon.Id = placeholder != null ? placeholder.Id : null;
						}

						// The payload wraps the weapon, with the Id chosen above, and an empty
						// uploadedFiles list; a non-SUCCESS status is ignored and the loop moves
						// on to the next weapon.
						var response = (await this.DeltaSync("saveWeapon", new { weapon = new { model = weapon, uploadedFiles = new List<object> {} } })).response;

						if(response.Status == ClientConstants.SUCCESS)
						{
							// Only the CanteenItems from the reply are used.
							SaveWeaponResponse? weaponDecoded = JsonConvert.DeserializeObject<SaveWeaponResponse>(response.Data);

							if (weaponDecoded != null)
							{
								// Canteen items are upserted exactly as the server returns them,
								// with no uuid lookup, isNewerRecord check or Id change.
								foreach (CanteenItems item in weaponDecoded.CanteenItems)
								{
									await dbContext.CanteenItems.Upsert(item);
								}
							}
						}
					}
				}

				// Each handout record gets the usual Id decision, is then posted with
				// saveWeaponHandoutHistory, and is not upserted locally in this step.
				List<WeaponsHandoutHistory>? weaponHandouts = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>((await this.DeltaSync("getWeaponHandoutHistory", new { date = changedDate })).response.Data);

				if (weaponHandouts != null)
				{
					foreach (WeaponsHandoutHistory weaponHandout in weaponHandouts)
					{
						WeaponsHandoutHistory? placeholder = dbContext.WeaponsHandoutHistory.FirstOrDefault(weaponHandoutNew => weaponHandoutNew.uuid == weaponHandout.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = weaponHandout.updated_at,
							uuid = weaponHandout.uuid,
							model = nameof(WeaponsHandoutHistory)
						})).response.Status == ClientConstants.SUCCESS)
						{
							weaponHandout.Id = null;
						}
						else
						{
							weaponHandout.Id = placeholder != null ? placeholder.Id : null;
						}

						// The handout, with the Id chosen above, is sent as handoutHistory; a
						// non-SUCCESS status skips this handout's reply.
						var response = (await this.DeltaSync("saveWeaponHandoutHistory", 
							new { handoutHistory = weaponHandout })).response;

						if (response.Status == ClientConstants.SUCCESS)
						{
							SaveWeaponHandoutHistoryResponse? weaponDecoded = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(response.Data);

							if (weaponDecoded != null)
							{
								// Weapons in the reply are reconciled against the local Weapons
								// table with their own uuid lookup and isNewerRecord request.
								foreach (Weapons item in weaponDecoded.Weapons)
								{
									Weapons? placeholderWeapon = dbContext.Weapons.FirstOrDefault(weaponNew => weaponNew.uuid == item.uuid);

									if ((await DeltaSync("isNewerRecord", new
									{
										updated_at = item.updated_at,
										uuid = item.uuid,
										model = nameof(Weapons)
									})).response.Status == ClientConstants.SUCCESS)
									{
										item.Id = null;
									}
									else
									{
										item.Id = placeholderWeapon != null ? placeholderWeapon.Id : null;
									}

									// This is the local Weapons write for this method, since the
									// weapons step above only posts weapons to the server.
									await dbContext.Weapons.Upsert(item);
								}
							}
						}
					}
				}

				// Introducee register entries go through the standard per-record steps.
				List<IntroduceeRegister>? introduceeRegisters = JsonConvert.DeserializeObject<List<IntroduceeRegister>>((await this.DeltaSync("getIntroduceeRegister", new { date = changedDate })).response.Data);

				if (introduceeRegisters != null)
				{
					foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
					{
						IntroduceeRegister? placeholder = dbContext.IntroduceeRegister.FirstOrDefault(
							introduceeRegisterNew => introduceeRegisterNew.uuid == introduceeRegister.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = introduceeRegister.updated_at,
							uuid = introduceeRegister.uuid,
							model = nameof(IntroduceeRegister)
						})).response.Status == ClientConstants.SUCCESS)
						{
							introduceeRegister.Id = null;
						}
						else
						{
							introduceeRegister.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.IntroduceeRegister.Upsert(introduceeRegister);
					}
				}

				// SYTAREX types use the same uuid lookup and Upsert.
				List<SytarexTypes>? sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>((await this.DeltaSync("getSytarexTypes", new { date = changedDate })).response.Data);

				if (sytarexTypes != null)
				{
					foreach (SytarexTypes sytarexType in sytarexTypes)
					{
						SytarexTypes? placeholder = dbContext.SytarexTypes.FirstOrDefault(sytarexTypeNew => sytarexTypeNew.uuid == sytarexType.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = sytarexType.updated_at,
							uuid = sytarexType.uuid,
							model = nameof(SytarexTypes)
						})).response.Status == ClientConstants.SUCCESS)
						{
							sytarexType.Id = null;
						}
						else
						{
							sytarexType.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.SytarexTypes.Upsert(sytarexType);
					}
				}

				// SYTAREX cards are matched by uuid against the SytarexCards table.
				List<SytarexCards>? sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>((await this.DeltaSync("getSytarexCards", new { date = changedDate })).response.Data);

				if (sytarexCards != null)
				{
					foreach (SytarexCards sytarexCard in sytarexCards)
					{
						SytarexCards? placeholder = dbContext.SytarexCards.FirstOrDefault(sytarexCardNew => sytarexCardNew.uuid == sytarexCard.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = sytarexCard.updated_at,
							uuid = sytarexCard.uuid,
							model = nameof(SytarexCards)
						})).response.Status == ClientConstants.SUCCESS)
						{
							sytarexCard.Id = null;
						}
						else
						{
							sytarexCard.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.SytarexCards.Upsert(sytarexCard);
					}
				}

				// The SYTAREX models are fetched in order: types, then cards, then results.
				List<SytarexResults>? sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>((await DeltaSync("getSytarexResults", new { date = changedDate })).response.Data);

				// Results follow the same per-record pattern as types and cards.
				if (sytarexResults != null)
				{
					foreach (SytarexResults sytarexResult in sytarexResults)
					{
						SytarexResults? placeholder = dbContext.SytarexResults.FirstOrDefault(sytarexResultNew => sytarexResultNew.uuid == sytarexResult.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = sytarexResult.updated_at,
							uuid = sytarexResult.uuid,
							model = nameof(SytarexResults)
						})).response.Status == ClientConstants.SUCCESS)
						{
							sytarexResult.Id = null;
						}
						else
						{
							sytarexResult.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.SytarexResults.Upsert(sytarexResult);
					}
				}

				// Settings are reconciled by uuid like the other models.
				List<Setting>? settings = JsonConvert.DeserializeObject<List<Setting>>((await DeltaSync("getSettings", new { date = changedDate })).response.Data);

				if (settings != null)
				{
					foreach (Setting setting in settings)
					{
						Setting? placeholder = dbContext.Setting.FirstOrDefault(settingNew => settingNew.uuid == setting.uuid);

						if((await DeltaSync("isNewerRecord", new
						{
							updated_at = setting.updated_at,
							uuid = setting.uuid,
							model = nameof(Setting)
						})).response.Status == ClientConstants.SUCCESS) 
						{
							setting.Id = null;
						}
						else
						{
							setting.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.Setting.Upsert(setting);
					}
				}

				// User settings are the last model pulled before the device-limit check.
				List<UserSettings>? userSettings = JsonConvert.DeserializeObject<List<UserSettings>>((await DeltaSync("getUserSettings", new { date = changedDate })).response.Data);

				if (userSettings != null) 
				{
					foreach (UserSettings user in userSettings)
					{
						UserSettings? placeholder = dbContext.UserSettings.FirstOrDefault(settingNew => settingNew.uuid == user.uuid);

						if ((await DeltaSync("isNewerRecord", new
						{
							updated_at = user.updated_at,
							uuid = user.uuid,
							model = nameof(UserSettings)
						})).response.Status == ClientConstants.SUCCESS)
						{
							user.Id = null;
						}
						else
						{
							user.Id = placeholder != null ? placeholder.Id : null;
						}

						await dbContext.UserSettings.Upsert(user);
					}
				}

				// Runs only after every table has been written, so returning false here leaves the
				// pulled data in place.
				if(isUserSync) 
				{
					int lastUserId = dbContext.UserActions.GetUserId();
					// With the default of 0, the check below cannot trigger unless GetUserId
					// returns a negative value.
					int maxUserId = Preferences.Default.Get(Constants.MAX_USER_ID, 0);

					// Example: with a stored maximum of 5 and a local user id of 3, 5 > 3, so the
					// alert is shown and the method returns false; with values 3 and 5 it returns
					// true.
					if(maxUserId > lastUserId) 
					{
						// The translated text carries a {maxDevicesAllowed} token that is replaced
						// with the stored maximum.
						string message = Translator.Instance
							.Translate("MaximumOfDevicesInUseForDeveloper")
							.Replace("{maxDevicesAllowed}", $"{maxUserId}");

						#pragma warning disable CA1416
						// The CA1416 platform-compatibility warning is suppressed only around this
						// UI call.
						await Shell.Current.DisplayAlert(Translator.Instance.Translate("MaximumOfDevicesInUse"), 
							message, Translator.Instance.Translate("Ok"));
						#pragma warning restore CA1416

						return false;
					}
				}

				return true;
			}
			catch(Exception exc) 
			{
				// HandleApiException runs on a thread-pool task; its result carries a
				// TimeoutException flag plus a Title and Message for the alert.
				var timeout = await Task.Run(() => HandleApiException(exc));

				// A timeout shows its alert and returns at once, without writing to the error log.
				if(timeout.TimeoutException) 
				{
					await Shell.Current.DisplayAlert(timeout.Title, timeout.Message, 
						Translator.Instance.Translate("Ok"));

					return false;
				}

				// Every other exception is written to the local log under the label passed here
				// before anything else happens.
				await dbContext.SaveErrorInLog(exc, exc.Message, "Error: PerformDeltaSync");

				// Waits one second before the optional development alert.
				await Task.Delay(1000);
	
				#pragma warning disable CA1416
				// Only development builds show the alert; it prints the inner exception's text,
				// which is empty when there is none.
				if (Constants.IsDevelopment(Application.Current)) 
				{
					await Shell.Current.DisplayAlert(Translator.Instance.Translate("Error"), 
						$"Error: PerformDeltaSync: {exc.InnerException?.ToString()}", 
						Translator.Instance.Translate("Ok"));
				}
				#pragma warning restore CA1416
			}

			// Reached only after a non-timeout exception has been logged; every successful path
			// returns earlier.
			return false;
		}
	}
}
