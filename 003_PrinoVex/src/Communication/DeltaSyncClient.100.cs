/*
 * Pulls table data from a server over HTTP and merges it into the local server database, one table
 * at a time. DeltaSyncOnceAsync first fetches the member's last-changed record to confirm that the
 * logged-in member id is unchanged and to refresh its category. It then reads the local database
 * timestamp once and walks a fixed sequence of tables, each gated by IsNewer against that
 * timestamp. Every table uses the same merge rule: a fetched record is written when no local copy
 * exists or when its timestamp is strictly later. Some endpoints return a bare JSON array and
 * others a ResponseMessage envelope whose Data holds the array as a string; GetIfNewerAsync wraps
 * the gate, the fetch and both formats in one generic call.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>Connects to a running server to periodically sync database tables</summary>
internal class DeltaSyncClient : SyncClient, IClient
{/// <summary>Sync all tables using delta sync method once</summary>
 /// <param name="reporter">Can report results back to standard output and errors</param>
 /// <returns><c>true</c> if successful, <c>false</c> if not</returns>
	private async Task<bool> DeltaSyncOnceAsync(TextWriter reporter)
	{
		// Any exception from a request, a deserialization or one of the envelope checks below
		// lands in the outer catch, which writes the message and returns false. Tables already
		// written earlier in the pass stay written, and every later table is skipped for this
		// pass.
		try
		{ DateTime providedTimestamp = DateTime.MinValue, databaseTimestamp;

			// This identity check runs before any table is touched, so a member change found here
			// stops the whole pass.
			var result = await http.GetAsync($"DeltaSync/MemberLastChangedDate");

			// A 401 writes a short notice and returns true without syncing anything and without
			// resetting communicationFailCount. Any other non-success status falls through to body
			// parsing, where a body that does not parse fails inside the inner try.
			if (result.StatusCode == System.Net.HttpStatusCode.Unauthorized)
			{ await reporter.WriteLineAsync("[sync] unauthorized");
				return true;
			}

			var ack = await result.Content.ReadAsStringAsync();
			// The shared failure counter is reset only after a response body has been read, so an
			// exception from the request itself leaves it unchanged.
			communicationFailCount = 0;

			// Failures in this inner block, including the member-change exception raised below,
			// are reported and end the pass with false. They do not reach the outer catch.
			try
			{ List<MemberChangedDateResponse>? memberChangedDateResponses = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(ack);
				// A null list (for example a body of "null") and an empty list are treated the
				// same, and both abort the pass. Only the first entry of a non-empty list is used.
				if (memberChangedDateResponses == null || memberChangedDateResponses.Count <= 0)
				{ throw new Exception("Member changed date response is empty");
				}
				else
				{ if (ulong.TryParse(memberChangedDateResponses[0].memberId, out ulong memberId))
					{ if (memberId != LoginCredentials.Credentials.loginCredentialsMemberInformation.id)
						{ LoginCredentials.LoginFailedMemberIdChanged = true;
							// The failure flag and the saved reason are recorded before the throw,
							// so they persist even though the exception is caught a few lines
							// below.
							await SaveFailedLoginReason(IServer.FailedLoginReasons.sessionOrMemberIdChanged);
							throw new Exception($"MemberId change on the server detected! Went from {LoginCredentials.Credentials.loginCredentialsMemberInformation.id} to {memberId}.");
						}

						// When the id matches, the member category is refreshed from the server on
						// every pass. If memberId does not parse as a ulong, both the id check and
						// this update are skipped, but the timestamp is still taken.
						LoginCredentials.Credentials.loginCredentialsMemberInformation.categoryId = memberChangedDateResponses[0].memberCategoryId;
					}

					providedTimestamp = memberChangedDateResponses[0].lastChangedDate;
				}
			}
			catch (Exception ex)
			{ await reporter.WriteLineAsync(ex.Message); // Could not get a date
				return false;
			}

			// Read once and passed to every IsNewer call below, so all tables in this pass are
			// judged against the same moment, even as records are written along the way.
			databaseTimestamp = await serverDatabase.GetTimestampAsync();

			// Members is fetched on every pass with no IsNewer gate and no status check, and its
			// body is read as a bare JSON array.
			result = await http.GetAsync("DeltaSync/Members");
			ack = await result.Content.ReadAsStringAsync();

			List<Member>? members = JsonConvert.DeserializeObject<List<Member>>(ack);

			// A body that deserializes to null skips this table silently instead of failing the
			// pass.
			if (members != null)
			{ foreach (Member member in members)
				{	Member? entry = await serverDatabase.GetMemberAsync(member.id);

					// Merge rule shared by all tables: insert when there is no local copy, replace
					// only when the incoming lastchanged is strictly later. For example, incoming
					// 10:05 against local 10:00 is written, while equal timestamps keep the local
					// copy.
					if (entry == null || member.lastchanged > entry.lastchanged)
				    { await serverDatabase.AddOrUpdateRecordAsync(member);
				    }
				}
			}

			// From here on each table is fetched only when IsNewer returns false for its name
			// against databaseTimestamp.
			if (!await IsNewer(reporter, "Attendances", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/Attendances");
				ack = await result.Content.ReadAsStringAsync();

				// Attendances come wrapped in a ResponseMessage. Its Data is itself a JSON string,
				// which is deserialized a second time below.
				ResponseMessage? response = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				// Each of these three checks throws to the outer catch, so a bad envelope here
				// also skips every table after Attendances.
				if (response == null)
				{ throw new Exception("Response is empty");
				}

				if (response?.MessageType == ResponseMessage.ResponseType.error)
				{ throw new Exception(response.Message);
				}

				if (response?.Data == null)
				{ throw new Exception("Response .Data is empty");
				}

				List<Attendance>? attendances = JsonConvert.DeserializeObject<List<Attendance>>(response.Data);

				if (attendances != null)
				{ foreach (Attendance attendance in attendances)
					{ Attendance original = await serverDatabase.GetAttendanceAsync(attendance.id);

						// Everything inside this branch, the status-type insert and the omitted
						// flag included, runs only for records that pass the merge rule.
						if (original == null || attendance.lastchanged > original.lastchanged)
						{ if (attendance.attendanceStatusTypeId == 4)
							{	AttendanceStatusType attendanceStatusType = await serverDatabase.GetAttendanceStatusTypeAsync("ReminderSent");

								// The placeholder is inserted with lastchanged at
								// DateTime.MinValue, the earliest possible value, so under the
								// strictly-later rule any dated copy compared against it replaces
								// it.
								if (attendanceStatusType == null)
								{ await serverDatabase.AddOrUpdateRecordAsync(new AttendanceStatusType()
										{ type = "ReminderSent",
											lastchanged = DateTime.MinValue
										});
								}
							}

							// The conditional operator binds last, so a null original gives false
							// and otherwise the whole OR chain decides. Traces: original 4 and
							// incoming 2 give true; original 6 and incoming 7 give true; incoming
							// 6 gives true; original 3 and incoming 5 give false.
							bool hasBeenOmitted = (original == null) ? false : (original.attendanceStatusTypeId == 4 && attendance.attendanceStatusTypeId < 4) ||
																																 (attendance.attendanceStatusTypeId == 6) ||
																																 (original.attendanceStatusTypeId == 6 && attendance.attendanceStatusTypeId < 8);

							// The computed flag overwrites whatever value arrived in the server
							// payload before the record is stored.
							attendance.hasBeenOmitted = hasBeenOmitted;

						// Update or add the record
							await serverDatabase.AddOrUpdateRecordAsync(attendance);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "ReminderTypes", databaseTimestamp))
			{ // Skip because application database supplies this
			}

			if (!await IsNewer(reporter, "ReminderCategories", databaseTimestamp))
			{ // Skip because application database supplies this
			}

			if (!await IsNewer(reporter, "ReminderEventTypes", databaseTimestamp))
			{ // Skip because application database supplies this
			}

			if (!await IsNewer(reporter, "Reminders", databaseTimestamp))
			{ // Skip because level 1 server does not have functional requirement about running reminders
			}

			if (!await IsNewer(reporter, "ReminderGroupEntries", databaseTimestamp))
			{ // Skip because level 1 server does not have functional requirement about running reminders
			}

			// Calibers, CaliberTypes and AmmunitionCategories come as bare arrays and follow the
			// same fetch, lookup by id and merge pattern as Members.
			if (!await IsNewer(reporter, "Calibers", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/Calibers");
				ack = await result.Content.ReadAsStringAsync();

				List<Caliber>? calibers = JsonConvert.DeserializeObject<List<Caliber>>(ack);

				if (calibers != null)
				{ foreach (Caliber caliber in calibers)
					{ Caliber? entry = await serverDatabase.GetRecordByIdAsync<Caliber>(caliber.id);

						if (entry == null || caliber.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(caliber);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "CaliberTypes", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/CaliberTypes");
				ack = await result.Content.ReadAsStringAsync();

				List<CaliberTypes>? calibers = JsonConvert.DeserializeObject<List<CaliberTypes>>(ack);

				if (calibers != null)
				{ foreach (CaliberTypes caliber in calibers)
					{ CaliberTypes? entry = await serverDatabase.GetCaliberTypesAsync(caliber.id);

						if (entry == null || caliber.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(caliber);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "AmmunitionCategories", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/AmmunitionCategories");
				ack = await result.Content.ReadAsStringAsync();

				List<AmmunitionCategories>? ammunitionCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(ack);

				if (ammunitionCategories != null)
				{ foreach (AmmunitionCategories ammunitionCategory in ammunitionCategories)
					{ AmmunitionCategories? entry = await serverDatabase.GetAmmunitionCategoriesAsync(ammunitionCategory.id);

						if (entry == null || ammunitionCategory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(ammunitionCategory);
						}
					}
				}
			}

			// Ammunition uses the envelope format, so its checks can abort the rest of the pass
			// just as the Attendances checks can.
			if (!await IsNewer(reporter, "Ammunition", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/Ammunition");
				ack = await result.Content.ReadAsStringAsync();

				ResponseMessage? response = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				// A one-line throw with the same effect as the block forms used elsewhere.
				if (response == null) throw new Exception("Response is empty");

				if (response?.MessageType == ResponseMessage.ResponseType.error)
				{ throw new Exception(response.Message);
				}

				if (response?.Data == null)
				{ throw new Exception("Response .Data is empty");
				}

				List<Ammunition>? ammunition = JsonConvert.DeserializeObject<List<Ammunition>>(response.Data);

				if (ammunition != null)
				{ foreach (Ammunition ammunitionRound in ammunition)
					{ Ammunition? entry = await serverDatabase.GetAmmunitionAsync(ammunitionRound.id);

						if (entry == null || ammunitionRound.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(ammunitionRound);
						}
					}
				}
			}

			// WalletTransactionHistory and SalesDataHistory are bare arrays, each merged by id.
			if (!await IsNewer(reporter, "WalletTransactionHistory", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/WalletTransactionHistory");
				ack = await result.Content.ReadAsStringAsync();

				List<WalletTransactionHistory>? walletTransactionHistories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(ack);

				if (walletTransactionHistories != null)
				{ foreach (WalletTransactionHistory walletTransactionHistory in walletTransactionHistories)
					{ WalletTransactionHistory? entry = await serverDatabase.GetWalletTransactionHistoryAsync(walletTransactionHistory.id);

						if (entry == null || walletTransactionHistory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(walletTransactionHistory);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "SalesDataHistory", databaseTimestamp))
			{
				result = await http.GetAsync("DeltaSync/SalesDataHistory");
				ack = await result.Content.ReadAsStringAsync();

				List<SalesDataHistory>? salesDataHistories = JsonConvert.DeserializeObject<List<SalesDataHistory>>(ack);

				if (salesDataHistories != null)
				{ foreach (SalesDataHistory salesDataHistory in salesDataHistories)
					{ SalesDataHistory? entry = await serverDatabase.GetSalesDataHistoryAsync(salesDataHistory.id);

						if (entry == null || salesDataHistory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(salesDataHistory);
						}
					}
				}
			}

			// The name given to IsNewer and the URL path are separate strings here,
			// "AttendanceHistory" and "AttendancesHistory".
			if (!await IsNewer(reporter, "AttendanceHistory", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/AttendancesHistory");
				ack = await result.Content.ReadAsStringAsync();

				List<AttendanceHistory>? attendanceHistories = JsonConvert.DeserializeObject<List<AttendanceHistory>>(ack);

				if (attendanceHistories != null)
				{ foreach (AttendanceHistory attendanceHistory in attendanceHistories)
					{ AttendanceHistory? entry = await serverDatabase.GetAttendanceHistoryAsync(attendanceHistory.id);

						if (entry == null || attendanceHistory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(attendanceHistory);
						}
					}
				}
			}

			// Status types are synced after Attendances, so a ReminderSent placeholder inserted
			// above already exists locally when this step runs.
			if (!await IsNewer(reporter, "AttendanceStatusTypes", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/AttendanceStatusTypes");
				ack = await result.Content.ReadAsStringAsync();

				List<AttendanceStatusType>? attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(ack);

				if (attendanceStatusTypes != null)
				{ foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypes)
					{ AttendanceStatusType? entry = await serverDatabase.GetAttendanceStatusTypeAsync(attendanceStatusType.id);

						if (entry == null || attendanceStatusType.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(attendanceStatusType);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "MemberCategories", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/MemberCategories");
				ack = await result.Content.ReadAsStringAsync();

				List<MemberCategories>? memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(ack);

				if (memberCategories != null)
				{ foreach (MemberCategories memberCategory in memberCategories)
					{ MemberCategories? entry = await serverDatabase.GetMemberCategoryAsync(memberCategory.id);

						if (entry == null || memberCategory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(memberCategory);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "Targets", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/Targets");
				ack = await result.Content.ReadAsStringAsync();

				List<Target>? targets = JsonConvert.DeserializeObject<List<Target>>(ack);

				if (targets != null)
				{ foreach (Target target in targets)
					{ Target? entry = await serverDatabase.GetTargetAsync(target.reference);

						// Targets compare lastHit instead of lastchanged, so a target is replaced
						// only when the incoming lastHit is strictly later.
						if (entry == null || target.lastHit > entry.lastHit)
						{ await serverDatabase.AddOrUpdateRecordAsync(target);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "UserRoles", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/UserRoles");
				ack = await result.Content.ReadAsStringAsync();

				List<UserRoles>? userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(ack);

				if (userRoles != null)
				{ foreach (UserRoles userRole in userRoles)
					{ UserRoles? entry = await serverDatabase.GetRecordByIdAsync<UserRoles>(userRole.id);

						if (entry == null || userRole.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(userRole);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "WeaponCategories", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/WeaponCategories");
				ack = await result.Content.ReadAsStringAsync();

				List<WeaponCategory>? weaponCategorys = JsonConvert.DeserializeObject<List<WeaponCategory>>(ack);

				if (weaponCategorys != null)
				{ foreach (WeaponCategory weaponCategory in weaponCategorys)
					{ WeaponCategory? entry = await serverDatabase.GetRecordByIdAsync<WeaponCategory>(weaponCategory.id);

						if (entry == null || weaponCategory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(weaponCategory);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "WeaponTypes", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/WeaponTypes");
				ack = await result.Content.ReadAsStringAsync();

				List<WeaponTypes>? weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(ack);

				if (weaponTypes != null)
				{ foreach (WeaponTypes weaponType in weaponTypes)
					{ WeaponTypes? entry = await serverDatabase.GetRecordByIdAsync<WeaponTypes>(weaponType.id);

						if (entry == null || weaponType.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(weaponType);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "UserTagTypes", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/UserTagTypes");
				ack = await result.Content.ReadAsStringAsync();

				List<UserTagTypes>? userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(ack);

				if (userTagTypes != null)
				{ foreach (UserTagTypes userTagType_ in userTagTypes)
					{ UserTagTypes? existingUserTagTypes = await serverDatabase.GetUserTagTypesAsync(userTagType_.id);

						// Same rule as the other tables: write when the type is absent locally or
						// the incoming lastchanged is later.
						if (existingUserTagTypes == null || userTagType_.lastchanged > existingUserTagTypes.lastchanged)
						{ // Update or add the record
							await serverDatabase.AddOrUpdateRecordAsync(userTagType_);
						}
					}
				}
			}

			// UserTags is an envelope table, like Attendances, Ammunition, Weapons and
			// SytarexResults.
			if (!await IsNewer(reporter, "UserTags", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/UserTags");
				ack = await result.Content.ReadAsStringAsync();

				ResponseMessage? responseMessage = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				if (responseMessage == null)
				{ throw new Exception("Response is empty");
				}

				if (responseMessage?.MessageType == ResponseMessage.ResponseType.error)
				{ throw new Exception(responseMessage.Message);
				}

				if (responseMessage?.Data == null)
				{ throw new Exception("Response .Data is empty");
				}

				List<UserTags>? userTags = JsonConvert.DeserializeObject<List<UserTags>>(responseMessage.Data);

				if (userTags != null)
				{ foreach (UserTags userTag in userTags)
					{ UserTags? entry = await serverDatabase.GetUserTagsAsync(userTag.memberID, userTag.userTagTypeID);

						if (entry == null || userTag.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(userTag);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "Weapons", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/Weapons");
				ack = await result.Content.ReadAsStringAsync();

				ResponseMessage? response = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				if (response == null) throw new Exception("Response is empty");

				if (response?.MessageType == ResponseMessage.ResponseType.error)
				{ throw new Exception(response.Message);
				}

				if (response?.Data == null)
				{ throw new Exception("Response .Data is empty");
				}

				List<Weapons>? weapons = JsonConvert.DeserializeObject<List<Weapons>>(response.Data);

				if (weapons != null)
				{ foreach (Weapons weapon in weapons)
					{ Weapons? entry = await serverDatabase.GetWeaponAsync(weapon.id);

						if (entry == null || weapon.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(weapon);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "CanteenItems", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/CanteenItems");
				ack = await result.Content.ReadAsStringAsync();

				List<CanteenItems>? canteenItems = JsonConvert.DeserializeObject<List<CanteenItems>>(ack);

				if (canteenItems != null)
				{ foreach (CanteenItems item in canteenItems)
					{ CanteenItems? entry = await serverDatabase.GetRecordByIdAsync<CanteenItems>(item.id);

						if (entry == null || item.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(item);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "WeaponsHandoutHistory", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/WeaponsHandoutHistory");
				ack = await result.Content.ReadAsStringAsync();

				List<WeaponsHandoutHistory>? weaponHandoutHistories = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(ack);

				if (weaponHandoutHistories != null)
				{ foreach (WeaponsHandoutHistory weaponHandoutHistory in weaponHandoutHistories)
					{ WeaponsHandoutHistory? entry = await serverDatabase.GetRecordByIdAsync<WeaponsHandoutHistory>(weaponHandoutHistory.id);

						if (entry == null || weaponHandoutHistory.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(weaponHandoutHistory);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "IntroduceeRegister", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/IntroduceeRegister");
				ack = await result.Content.ReadAsStringAsync();

				List<IntroduceeRegister>? introduceeRegisters = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(ack);

				if (introduceeRegisters != null)
				{ foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
					{ IntroduceeRegister? entry = await serverDatabase.GetIntroduceeRegisterAsync(introduceeRegister.memberId??0ul, introduceeRegister.category);

						if (entry == null || introduceeRegister.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(introduceeRegister);
						}
					}
				}
			}
			
			// SytarexTypes and SytarexCards are bare arrays, merged by id.
			if (!await IsNewer(reporter, "SytarexTypes", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/SytarexTypes");
				ack = await result.Content.ReadAsStringAsync();

				List<SytarexTypes>? sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(ack);

				if (sytarexTypes != null)
				{ foreach (SytarexTypes sytarexType in sytarexTypes)
					{ SytarexTypes? entry = await serverDatabase.GetSytarexTypesAsync(sytarexType.id);

						if (entry == null || sytarexType.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(sytarexType);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "SytarexCards", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/SytarexCards");
				ack = await result.Content.ReadAsStringAsync();

				List<SytarexCards>? sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>(ack);

				if (sytarexCards != null)
				{ foreach (SytarexCards sytarexCard in sytarexCards)
					{ SytarexCards? entry = await serverDatabase.GetRecordByIdAsync<SytarexCards>(sytarexCard.id);

						if (entry == null || sytarexCard.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(sytarexCard);
						}
					}
				}
			}

			if (!await IsNewer(reporter, "SytarexResults", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/SytarexResults");
				ack = await result.Content.ReadAsStringAsync();

				ResponseMessage? response = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				if (response == null) throw new Exception("Response is empty");

				if (response?.MessageType == ResponseMessage.ResponseType.error)
				{ throw new Exception(response.Message);
				}

				if (response?.Data == null)
				{ throw new Exception("Response .Data is empty");
				}

				// A null Data payload becomes an empty list, so the loop below simply runs zero
				// times.
				List<SytarexResults>? sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data) ?? new List<SytarexResults>();

				if (sytarexResults != null)
				{ foreach (SytarexResults sytarexResult in sytarexResults)
					{ SytarexResults? entry = await serverDatabase.GetSytarexResultsAsync(sytarexResult.id);

						if (entry == null || sytarexResult.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(sytarexResult);
						}
					}
				}
			}

		// Level 2 server specific tables
			if (await IsNewer(reporter, "*Level 2 table specific*", databaseTimestamp))
			{ await reporter.WriteLineAsync("Level 1 server, attendances members and member categories are synced so server database is up-to-date");
			}

			// The MemberSettings endpoint is read into Setting records, which are keyed by their
			// key field.
			if (!await IsNewer(reporter, "MemberSettings", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/MemberSettings");
				ack = await result.Content.ReadAsStringAsync();

				List<Setting>? members = JsonConvert.DeserializeObject<List<Setting>>(ack);

				if (members != null)
				{ foreach (Setting setting in members)
					{ Setting? entry = await serverDatabase.GetRecordByIdAsync<Setting>(setting.key);

						if (entry == null || setting.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(setting);
						}
					}
				}
			}

			// This block is gated by the same "MemberSettings" name as the block above but fetches
			// the UserSettings endpoint.
			if (!await IsNewer(reporter, "MemberSettings", databaseTimestamp))
			{ result = await http.GetAsync("DeltaSync/UserSettings");
				ack = await result.Content.ReadAsStringAsync();

				List<UserSettings>? memberSettings = JsonConvert.DeserializeObject<List<UserSettings>>(ack);

				if (memberSettings != null)
				{ foreach (UserSettings setting in memberSettings)
					{ UserSettings? entry = await serverDatabase.GetUserSettings(setting.memberId, setting.setting);

						if (entry == null || setting.lastchanged > entry.lastchanged)
						{ await serverDatabase.AddOrUpdateRecordAsync(setting);
						}
					}
				}
			}

			// Reached only when every step above finished without an exception.
			return true;
		}
		catch (Exception ex)
		{ await reporter.WriteLineAsync(ex.Message); // Write the last error
		}

		return false;
	}

	/// <summary>
	/// Generic form of one table step: gate, fetch, parse and return the array. It reports to
	/// Console.Out, not to a caller's writer. It never returns an empty result; an up-to-date table
	/// and a null payload both throw, so callers must catch.
	/// </summary>
	private async Task<T[]> GetIfNewerAsync<T>(string endpoint, DateTime exclusiveIfNewerThan) where T : class
	{ if (!await IsNewer(Console.Out, endpoint, exclusiveIfNewerThan))
		{ var result = await http.GetAsync($"DeltaSync/{endpoint}");
			string ack = await result.Content.ReadAsStringAsync();

			// Reset once the body is read, as in DeltaSyncOnceAsync.
			communicationFailCount = 0;

		// Trying to deserialize it as response message, if this fails it results as null 
			ResponseMessage? msg = null;
			// Newtonsoft raises JsonSerializationException when a JSON array is read into an
			// object type, so a bare-array body ends up here with msg left null. Malformed JSON
			// raises other exceptions that are not caught here.
			try
			{ msg = JsonConvert.DeserializeObject<ResponseMessage>(ack);
			}
			catch (JsonSerializationException)
			{ msg = null;
			}
            // The body counts as an envelope only when the first parse produced an object whose
            // MessageType is not null.
            bool isMessage = msg?.MessageType != null;

			// In the non-envelope path the same body is parsed directly as an array of T.
			if (!isMessage)
			{ T[]? data = JsonConvert.DeserializeObject<T[]>(ack);

				if (data != null)
				{ return data;
				}
			}
			else
			{ ResponseMessage? response = JsonConvert.DeserializeObject<ResponseMessage>(ack);

				if (response == null)
				{ throw new Exception("Response is empty");
				}

				// A non-error envelope must carry Data, which holds the JSON array as a string. An
				// error envelope throws its own Message.
				if (response.MessageType != ResponseMessage.ResponseType.error)
				{ if (response.Data == null)
					{ throw new Exception("Response .Data is empty");
					}

					T[]? data = JsonConvert.DeserializeObject<T[]>(response.Data);

					if (data != null)
					{ return data;
					}
				}
				else
				{ throw new Exception(response.Message);
				}
			}
		}
		else
		{ throw new Exception($"'{endpoint}' is up-to-date");
		}

		// Reached when either path deserializes to null, for example a body or Data of "null".
		throw new Exception("No data"); // Something went wrong getting the data, note that this can be normal
	}
}/// <summary>Mode table class only used for delta sync</summary>
/// <param name="endpoint">Table name</param>
/// <param name="lastChanged">Last changed date</param>
#pragma warning restore CS1591
public class Mode(string endpoint, DateTime lastChanged)
{ public string endpoint { get; set; } = endpoint;
	/// <summary>
	/// Filled from the primary-constructor parameter of the same name, and settable afterwards.
	/// </summary>
	public DateTime lastChanged { get; set; } = lastChanged;
}
