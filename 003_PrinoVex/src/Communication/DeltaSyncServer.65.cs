/*
 * Sends per-member change dates and queues whole-table updates for a delta sync.
 * ShooterListChangedDate fills the shared MemberChangedList with member ids and change dates.
 * SendingAllData then walks the shared ShooterDataList: it takes a member's date from that list
 * when the member is there, and otherwise derives it from the member record, attendance and other
 * per-table dates. It sends one MemberChangedDateResponse per member until the SendingDataInQueue
 * count reaches LimitAmountData. UpdateCollections reads a series of tables and enqueues every row
 * on CollectionsUpdateQueue as an update-only change keyed by a colon-joined name. While
 * MemberChangedList is null, every member takes the derived-date path, so ShooterListChangedDate
 * has to run before SendingAllData.
 */
using PrinoVex;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Logging;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Radios;

namespace PrinoVex.Communication
{
	internal partial class DeltaSyncServer
	{
		/// <summary>
		/// Sends change dates member by member, waiting routeControl.ServerTimeoutResponse after
		/// each send. A member is skipped, without a progress tick, when its date resolves to null.
		/// It is also skipped when its record has a real date and a VerenigingVan value but is not
		/// newer than the stored last sync date. Any exception ends the whole pass and is only
		/// logged, so members after the failing one are not sent.
		/// </summary>
		private async Task SendingAllData(string VerificationToken)
		{
			try
			{
				int updated = 0;

				// ShooterDataList is loaded without images and reused by later calls; it is
				// refetched only when null.
				if (ShooterDataList is null)
					ShooterDataList = await ShooterDataModelAccess.Instance.GetAllShooterNoImageFromDBAsync();

				foreach (var s in ShooterDataList)
				{
					MemberChangedDateResponse? d = new();
					// If MemberChangedList holds the same member id twice, the first match wins;
					// if the list is null, tmp stays null for every member.
					DeltaUpdateDetemineChangedQueueItem? tmp = MemberChangedList is not null ?
						MemberChangedList.Where(sl => sl.MemberId == s.PersonalId).FirstOrDefault() : null;

					// A member without a PersonalId is sent with id 0.
					d.MemberId = s.PersonalId ?? 0;

					// The member is not in the changed list, so the date is derived locally.
					if (tmp is null)
					{
						d.DateLastModified = s.LastModifiedDatum ?? DateTime.MinValue;

						// Only records with a real date and a VerenigingVan value are compared
						// with the last sync date. A record modified after the stored LastSyncDate
						// goes on; one modified at or before it is skipped. Records with no date
						// or no VerenigingVan get a fresh shooterdata queue item instead.
						if ((d.DateLastModified > DateTime.MinValue) && s.VerenigingVan is not null)
						{
							if (Preference.Get(PreferencesSync.LastSyncDate, DateTime.MinValue) >= (s.LastModifiedDatum is null ? DateTime.MinValue : s.LastModifiedDatum))
								continue;
						}
						else
							tmp ??= new() { MemberId = d.MemberId, DateLastModified = d.DateLastModified, lastModifiedTable = DSyncUpdateTable.shooterdata };

						// A later attendance date overrides the record date. If the record date is
						// MinValue and no SYTAREX cards changed, the date becomes null and the member
						// is skipped further down. For example, a record date of MinValue plus a
						// later attendance date sends the attendance date. The lookup runs twice
						// when it wins.
						d.DateLastModified = (DateLastModifiedAttendance(d.MemberId) > d.DateLastModified) ?
							DateLastModifiedAttendance(d.MemberId) : (!ChangedSytarexCards(s.Id) && d.DateLastModified == DateTime.MinValue) ? null : d.DateLastModified;
						// The shooterdata date is filled whether or not a queue item was created.
						d.DateLastModifiedShooterData = DateLastModifiedShooterdata(d.MemberId);

						// tmp is non-null here only when the else branch above created it. It then
						// collects the per-table dates and appears in the log line below, but it
						// stays local to this iteration and is not added to MemberChangedList.
						if (tmp is not null)
						{
							// A null resolved date is stored on the item as MinValue.
							tmp.DateLastModified = d.DateLastModified ?? DateTime.MinValue;
							tmp.DateLastModifiedShooterData = d.DateLastModifiedShooterData;
							tmp.DateLastModifiedPassport = DateLastModifiedPassport(d.MemberId);
							tmp.DateLastModifiedIBAN = DateLastModifiedBankAccountIBAN(d.MemberId);
							tmp.DateLastModifiedShootingLicense = DateLastModifiedShootingLicense(d.MemberId);
							tmp.DateLastModifiedSportLicense = DateLastModifiedSportLicense(d.MemberId);
							tmp.DateLastModifiedWeaponLicense = DateLastModifiedWeaponLicense(d.MemberId);
							tmp.ChangedImage = DateLastModifiedImageShooter(d.MemberId);
							// Login info and the password flag are reset on this item rather than
							// looked up.
							tmp.DateLastModifiedLoginInfo = null;
							tmp.ChangedPassword = false;
						}
					}
					else
						d.DateLastModified = tmp.DateLastModified;

					// Null means nothing to report, so there is no progress tick, no send and no
					// delay for this member.
					if ((d.DateLastModified is null))
						continue;

					// Progress advances before the send, so a send that throws has already been
					// counted.
					AlterAmountProgressUI(1);

					// Members whose date is MinValue are still sent, just not logged.
					if (d.DateLastModified > DateTime.MinValue)
					{
						var SI = await ShooterDataModelAccess.Instance.GetShooterByIdFromDBAsync((int)d.MemberId);
						// The log line starts with tmp's string form, the date and the table. Name
						// fields that are missing show as N/C markers.
						string shooterInfo = $"{tmp}-{d.DateLastModified}-{(tmp is null ? string.Empty : tmp.lastModifiedTable)}";

						if (SI is ShooterDataModel sd)
						{
							shooterInfo = $"{shooterInfo}-{(string.IsNullOrEmpty(sd.LastName) ? "Lastname:N/C" : sd.LastName)}"
								+ $"-{(string.IsNullOrEmpty(sd.FirstName) ? "Firstname:N/C" : sd.FirstName)}"
								+ $"-{(string.IsNullOrEmpty(sd.FirstNamePrefixCommon) ? "Prefix-common:N/C" : sd.FirstNamePrefixCommon)}"
								+ $"-{(string.IsNullOrEmpty(sd.FirstNamePrefixJewish) ? "Prefix-jewish:N/C" : sd.FirstNamePrefixJewish)}"
								+ $"-{(sd.PersonalId is null ? "-Personal-Id:N/C" : sd.PersonalId.ToString())}";

							// The image marker is added only when the first person entry has a
							// ChangedImage value.
							if (sd.ListOfPerson is not null && sd.ListOfPerson.FirstOrDefault() is not null && sd.ListOfPerson.FirstOrDefault().ChangedImage is not null)
								shooterInfo = $"{shooterInfo}-{sd.ListOfPerson.FirstOrDefault().ChangedImage}";
						}
						
						Logger.Instance.WriteToLog(LogLoggerLevel.DEBUG, shooterInfo);
					}

					await SendToServer(d, VerificationToken);
					// updated is the queue size after the send, so entries queued earlier also
					// count toward the limit. With a limit of 10 and 9 entries queued, the send
					// that makes 10 still happens, and the loop then stops without the delay.
					updated = SendingDataInQueue.Count();

					if (updated >= LimitAmountData)
						break;

					// This paces the sends; members skipped by continue add no delay.
					await Task.Delay(routeControl.ServerTimeoutResponse);
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed, so the caller sees the task complete
				// normally.
				Logger.Instance.WriteToLog(LogLoggerLevel.ERROR, $"Error transport filename: {ex}");
			}
		}

		/// <summary>
		/// Snapshots a set of tables into CollectionsUpdateQueue, one UpdateOnly entry per row, in
		/// the fixed order shown: attendances first, weapon types last. Each entry's ObjectOnName
		/// joins the row's identifying fields with colons; an attendance with PersonId 5 and Day
		/// value d gives "5:d". There is no catch here, so a failing read stops the queuing midway
		/// and leaves the entries already queued in place.
		/// </summary>
		private async Task UpdateCollections()
		{
			// List of attendances
			List<Attendance>? Attendances = await AttendanceAccess.Instance.GetAllAttendancesOfAllPersonsFromDBAsync();

			foreach (Attendance item in Attendances)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.attendances
													, ObjectOnName = $"{item.PersonId}:{item.Day}", Value = MappingDataToDB.MapAttendances(item) });

			// History rows add the exchange time in ticks, so several exchanges for one person and
			// day get distinct names.
			List<AttendanceHistory>? AttendancesHistory = await AttendanceHistoryAccess.Instance.GetAllAttendancesHistoryOfAllPersonsFromDBAsync();

			foreach (AttendanceHistory item in AttendancesHistory)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.attendanceshistory
													, ObjectOnName = $"{item.PersonId}:{item.Day}:{item.ExchangedDate.Ticks}", Value = MappingDataToDB.MapAttendancesHistory(item) });

			// List of sales
			List<SalesDataHistory>? SalesHistory = await SalesDataHistoryAccess.Instance.GetAllSalesOfAllPersonsFromDBAsync();

			foreach (SalesDataHistory item in SalesHistory)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.salesdatahistory
													, ObjectOnName = $"{item.PersonId}:{item.Ticks}", Value = MappingDataToDB.MapSalesDataHistory(item) });

			// List of wallet content
			List<WalletTransactionHistory>? Wallet = await WalletTransactionHistoryAccess.Instance.GetAllWalletTransactionHistorysOfAllPersonsFromDBAsync();

			foreach (WalletTransactionHistory item in Wallet)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.wallettransactionhistory
													, ObjectOnName = $"{item.PersonId}:{item.Ticks}", Value = MappingDataToDB.MapWalletTransactionHistory(item) });

			// List of all WeaponsHandoutHistory
			List<WeaponsHandoutHistory>? weaponsHandoutHistories = await WeaponsHandoutHistoryAccess.Instance.GetAllWeaponsHandoutHistoryFromDBAsync();

			// Handouts are keyed by weapon, member and ticks, so the same weapon handed to the
			// same member twice still gives two names.
			foreach (WeaponsHandoutHistory item in weaponsHandoutHistories)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.wapenuitgiftehistorie
													, ObjectOnName = $"{item.WeaponId}:{item.MemberId}:{item.Ticks}", Value = MappingDataToDB.MapWeaponsHandoutHistory(item) });

			List<Ammunition>? Ammunition = await AmmunitionAccess.Instance.GetAllAmmunitionFromDBAsync();

			foreach (Ammunition item in Ammunition)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.ammunition
													, ObjectOnName = $"{item.Caliber}:{item.Description}:{item.PartNumber}:{item.Brand}:{item.AmmunitionCategoryId}", Value = MappingDataToDB.MapAmmunition(item) });

			List<AmmunitionCategories>? AmmunitionCategories = await AmmunitionCategoriesAccess.Instance.GetAllAmmunitionCategoriesFromDBsAsync();

			// Lookup tables such as categories and types are keyed by Tag alone.
			foreach (AmmunitionCategories item in AmmunitionCategories)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.ammunitioncategories
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapAmmunitionCategories(item) });

			List<AttendanceStatusType>? AttendanceStatusType = await AttendanceStatusTypeAccess.Instance.GetAllAttendanceStatusTypeFromDBsAsync();

			foreach (AttendanceStatusType item in AttendanceStatusType)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.attendancestatustype
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapAttendanceStatusType(item) });

			List<Caliber>? Caliber = await CaliberAccess.Instance.GetAllCaliberFromDBAsync();

			foreach (Caliber item in Caliber)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.caliber
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapCaliber(item) });

			List<CaliberTypes>? CaliberTypes = await CaliberTypesAccess.Instance.GetCaliberTypesFromDBsAsync();

			foreach (CaliberTypes item in CaliberTypes)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.calibertypes
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapCaliberTypes(item) });

			List<CanteenItems>? CanteenItems = await CanteenItemsAccess.Instance.GetCanteenItemsFromDBAsync();

			foreach (CanteenItems item in CanteenItems)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.canteenitems
													, ObjectOnName = $"{item.Id}:{item.Description}:{item.PartNumber}:{item.Brand}:{item.Item}:{item.GroupTag}", Value = MappingDataToDB.MapCanteenItems(item) });

			List<SytarexCards>? SytarexCards = await SytarexCardsAccess.Instance.GetSytarexCardsFromDBAsync();

			// Cards are keyed by id and ticks.
			foreach (SytarexCards item in SytarexCards)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.sytarexKaartten
													, ObjectOnName = $"{item.Id}:{item.Ticks}", Value = MappingDataToDB.MapSytarexCards(item) });

			List<SytarexResults>? SytarexResults = await SytarexResultsAccess.Instance.GetSytarexResultsFromDBAsync();

			// Results carry their card id as well as their own id and ticks.
			foreach (SytarexResults item in SytarexResults)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.iccresults
													, ObjectOnName = $"{item.Id}:{item.Ticks}:{item.SytarexCardId}", Value = MappingDataToDB.MapSytarexResults(item) });

			List<SytarexTypes>? SytarexTypes = await SytarexTypesAccess.Instance.GetSytarexTypesFromDBsAsync();

			foreach (SytarexTypes item in SytarexTypes)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.sytarexTypes
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapSytarexTypes(item) });

			List<IntroduceeRegister>? IntroduceeRegister = await IntroduceeRegisterAccess.Instance.GetIntroduceeRegisterFromDBAsync();

			foreach (IntroduceeRegister item in IntroduceeRegister)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.introduceeregister
													, ObjectOnName = $"{item.IntroduceId}:{item.IntroduceeId}:{item.Description}{item.Action}", Value = MappingDataToDB.MapIntroduceeRegister(item) });

			List<MemberCategories>? MemberCategories = await MemberCategoriesAccess.Instance.GetMemberCategoriesFromDBAsync();

			foreach (MemberCategories item in MemberCategories)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.membercategory
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapMemberCategories(item) });

			List<Setting>? Setting = await SettingAccess.Instance.GetSettingFromDBAsync();

			// Settings are keyed by Description only, whereas user settings below also include
			// PersonId.
			foreach (Setting item in Setting)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.settings
													, ObjectOnName = $"{item.Description}", Value = MappingDataToDB.MapSetting(item) });

			List<Target>? Target = await TargetAccess.Instance.GetAllTargetFromDBAsync();

			foreach (Target item in Target)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.target
													, ObjectOnName = $"{item.Id}:{item.Tag}:{item.Caliber}:{item.TargetType}", Value = MappingDataToDB.MapTarget(item) });

			List<UserRoles>? UserRoles = await UserRolesAccess.Instance.GetUserRolesFromDBAsync();

			foreach (UserRoles item in UserRoles)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.userroles
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapUserRoles(item) });

			List<UserSettings>? UserSettings = await UserSettingsAccess.Instance.GetUserSettingFromDBAsync();

			foreach (UserSettings item in UserSettings)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.usersettings
													, ObjectOnName = $"{item.PersonId}:{item.Description}", Value = MappingDataToDB.MapUserSettings(item) });

			List<UserTags>? UserTags = await UserTagsAccess.Instance.GetUserTagsFromDBAsync();

			foreach (UserTags item in UserTags)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.usertags
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapUserTags(item) });

			List<UserTagTypes>? UserTagTypes = await UserTagTypesAccess.Instance.GetUserTagTypesFromDBsAsync();

			foreach (UserTagTypes item in UserTagTypes)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.usertagtypes
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapUserTagTypes(item) });

			List<Weapons>? Weapons = await WeaponsAccess.Instance.GetAllWeaponsFromDBAsync();

			// Weapons use the longest key, joining id, serial, description and the classification
			// fields.
			foreach (Weapons item in Weapons)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.weapons
													, ObjectOnName = $"{item.Id}:{item.SerialId}:{item.OwnDescription}:{item.Caliber}:{item.WeaponType}:{item.WeaponCategory}:{item.Magazine}:{item.Action}"
													, Value = MappingDataToDB.MapWeapons(item) });

			List<WeaponCategory>? WeaponCategory = await WeaponCategoryAccess.Instance.GetWeaponCategoryFromDBAsync();

			foreach (WeaponCategory item in WeaponCategory)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.weaponcategory
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapWeaponCategory(item) });

			List<WeaponTypes>? WeaponTypes = await WeaponTypesAccess.Instance.GetAllWeaponTypesFromDBAsync();

			foreach (WeaponTypes item in WeaponTypes)
				CollectionsUpdateQueue.Enqueue(new() { Change = DSyncChange.UpdateOnly, TableName = DSyncUpdateTable.weapontypes
													, ObjectOnName = $"{item.Tag}", Value = MappingDataToDB.MapWeaponTypes(item) });
		}

		/// <summary>
		/// Replaces MemberChangedList with a fresh list built from the fetched member change data.
		/// Only MemberId and DateLastModified are copied, so the other date fields on each item
		/// keep their defaults. A null result keeps the previous list, and an exception is logged
		/// and swallowed.
		/// </summary>
		private async Task ShooterListChangedDate()
		{
			try
			{
				List<MemberChangedDateResponse>? Changeddata = await ShooterDataModelAccess.Instance.GetMemberChangedDataAllAysnc();

				if (Changeddata is not null)
				{
					MemberChangedList = new List<DeltaUpdateDetemineChangedQueueItem>();

					// Each fetched entry becomes one item, duplicates included, and SendingAllData
					// uses the first match for each member.
					foreach (MemberChangedDateResponse mcdr in Changeddata)
						MemberChangedList.Add(new DeltaUpdateDetemineChangedQueueItem
						{
							MemberId = mcdr.MemberId,
							DateLastModified = mcdr.DateLastModified,
						});
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteToLog(LogLoggerLevel.ERROR, $"REQ: Error {ex}.");
			}
		}
	}
}
