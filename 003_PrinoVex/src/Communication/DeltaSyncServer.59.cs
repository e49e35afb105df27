/*
 * Answers a client's delta sync connect request with every record that changed inside the windows
 * the client asked for. The request data is read as JSON first. If that fails, a "datablock
 * corrupt" reply is sent and nothing else runs. Otherwise the shooter lists are gathered from the
 * request's overall start and end dates. Each other model is then loaded in full and cut down by
 * its own window from the request's SyncData list. All lists are packed into one BpacDevice,
 * serialized into the response, and sent, with each database call awaited before the next one
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
	partial class DeltaSyncServer
	{

		/// <summary>
		/// Handles a delta sync connect request from a client and sends the changed data back.
		/// </summary>
		/// <returns>Task completes when the response has been sent.</returns>
		private async Task HandleClientComm(ClientServerRequest requestObject)
		{
			// These three locals are declared outside the try so that later code can use
			// connectData after the try block has assigned it.
			RequestDeltaSyncClientConnect connectData;
			string firstDate;
			string lastDate;

			// The try covers only the deserialization, so an exception from any later database
			// call or filter is not caught inside this method.
			try
			{
				// The encrypted request carries its payload as a JSON string in Data, which must
				// match the shape of RequestDeltaSyncClientConnect.
				connectData =
					JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(requestObject.Data);

			}
			catch (Exception)
			{
				//
				// The request data could not be read, so it was corrupted before it was
				// encrypted or while it was transferred to the server.
				//
				Send(JsonConvert.SerializeObject(
					     new ClientServerRequestResponse(
						     App.Engine.CommunicationsPassword)
					     {
						     RequestID = string.Concat("Failed - datablock corrupt: ", requestObject.Data),
						     Data = string.Empty,
					     }), "Failed - datablock corrupt");

				// Returning here is required and not just tidy, because connectData is still
				// unassigned on this path and the compiler would reject any later use of it.
				return;

			}

			// The overall start and end dates are turned into strings using the database's date
			// format, and these strings feed only the two shooter queries below. Every other model
			// uses the separate per-model window in SyncData, so the two kinds of range can
			// differ.
			firstDate =
				connectData.SyncModelsStart.ToString(App.Engine.Database.MySqlDateStamp);
			// Same conversion for the end of the overall range, which pairs with firstDate in both
			// shooter queries.
			lastDate =
				connectData.SyncModelsEnd.ToString(App.Engine.Database.MySqlDateStamp);

			// The shooter results go into a fresh list so that shooters found through changed
			// member records can be appended to the same collection.
			List<ShooterDataModel> updatedShootersList = new List<ShooterDataModel>();
			// The whole query result is awaited before the loop starts, and the formatted date
			// strings are passed on unchanged.
			foreach (ShooterDataModel updatedShooter in await App.Engine.Database.GetUpdatedShooters(firstDate, lastDate))
			{
				updatedShootersList.Add(updatedShooter);
			}

			// The task is awaited on the very next line, so this query does not overlap with any
			// other work.
			Task<List<MemberChangedDateResponse>?> changedMemberData =
				App.Engine.Database.GetChangedMemberDate(firstDate, lastDate);
			// The raw member history list is also sent to the client as MemberHistory, separate
			// from the shooters it resolves to.
			List<MemberChangedDateResponse>? changedMemberList = await changedMemberData;
			// When the query gives null, no shooters are added, and MemberHistory is sent as null.
			if (changedMemberList != null)
				foreach (MemberChangedDateResponse? changedMember in changedMemberList)
				{
					// Each changed member is looked up by its member number as the roster id, one
					// awaited call per entry.
					Task<ShooterDataModel> shooterExists =
						App.Engine.Database.GetFromRosterId(changedMember.MemberNumber);

					// The result is read as a full model, and only its Id decides whether it
					// counts as found.
					ShooterDataModel tmp = await shooterExists;

					// An Id above zero is taken as a match. For example, a lookup giving Id 0 is
					// skipped, while Id 42 is added. Nothing checks for duplicates here, so a
					// shooter returned by both queries appears twice in MemberData.
					if (tmp.Id > 0)
					{
						updatedShootersList.Add(tmp);

					}

				}

			// Every model below uses the same window rule. A record is included only when its
			// UpdatedDate is at or after that model's SyncStart and at or before its SyncEnd, so
			// both ends are inclusive. For example, with a window of 1 to 31 March, a record
			// created in February and updated 31 March is sent, but one updated 1 April is not.
			// Each model reads its own entry from SyncData by exact, case-sensitive
			// name, so the request must carry an entry for every name used here. The
			// null-forgiving operator assumes the entry is found.
			List<AttendanceHistory>? attendanceHistory = (await App.Engine.Database.GetAttendanceHistory())
				.Where(o =>
					       o.UpdatedDate.CompareTo(
						       connectData.SyncData.Find(s => s.Model == "AttendanceHistory")!
							       .SyncStart) >= 0)
				.Where(o => o.UpdatedDate.CompareTo(
					       connectData.SyncData.Find(s => s.Model == "AttendanceHistory")!
						       .SyncEnd) <= 0)
				.Cast<AttendanceHistory>().ToList();
			// Today's attendance is taken whole, with no SyncData window, and goes out as
			// AttendancesToday next to the window-filtered Attendance list.
			List<Attendance>? attendanceToday = await
				App.Engine.Database.GetAttendanceToday();

			// This filter uses the "Attendance" entry, which is separate from the
			// "AttendanceHistory" entry above. The Find call sits inside each lambda, so SyncData
			// is searched twice for every record.
			List<Attendance>? attendance = (await App.Engine.Database.GetAttendance())
				.Where(o =>
					       o.UpdatedDate.CompareTo(
						       connectData.SyncData.Find(s => s.Model == "Attendance")!
							       .SyncStart) >= 0)
				.Where(o => o.UpdatedDate.CompareTo(
					       connectData.SyncData.Find(s => s.Model == "Attendance")!.SyncEnd) <= 0)
				.Cast<Attendance>().ToList();
			// A single number sent as MaximumMemberNumber. It is not filtered by any window.
			int maximumMemberNumber = await App.Engine.Database.MaximumMemberNumber();
			// This is filtered by the "Ammunition" entry, while AmmunitionCategories has its own
			// entry further down.
			List<Ammunition>? ammunition = (await App.Engine.Database.GetAmmunition())
				.Where(o =>
					       o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "Ammunition")!
						                               .SyncStart) >= 0)
				.Where(o => o.UpdatedDate.CompareTo(connectData.SyncData
					                                    .Find(s => s.Model == "Ammunition")!
					                                    .SyncEnd) <= 0)
				.Cast<Ammunition>().ToList();
			// Wallet transaction history is filtered by its own "WalletTransactionHistory" entry.
			List<WalletTransactionHistory>? walletTransactionHistory = (await App.Engine.Database.GetWalletTransactionHistory())
				.Where(o =>
					       o.UpdatedDate.CompareTo(
						       connectData.SyncData.Find(s => s.Model == "WalletTransactionHistory")!
							       .SyncStart) >= 0)
				.Where(o => o.UpdatedDate.CompareTo(
					       connectData.SyncData.Find(s => s.Model == "WalletTransactionHistory")!
						       .SyncEnd) <= 0).Cast<WalletTransactionHistory>().ToList();
			// The filtered target list is sent twice, as TargetHistories and as Targets. This list
			// needs no Cast because the query already gives Target items.
			List<Target>? target = (await App.Engine.Database.GetTargets()).Where(o =>
				                       o.UpdatedDate.CompareTo(connectData.SyncData
					                                               .Find(s => s.Model == "Target")!
					                                               .SyncStart) >= 0)
			                       .Where(o => o.UpdatedDate.CompareTo(connectData.SyncData
				                                                           .Find(s =>
					                                                           s.Model ==
					                                                           "Target")!
				                                                           .SyncEnd) <= 0)
				.ToList();
			// The filtered weapons list is likewise sent twice, as WeaponsSpecifications and as
			// WeaponSpecification.
			List<Weapons>? weapons = (await App.Engine.Database.GetWeapons()).Where(o =>
				                         o.UpdatedDate.CompareTo(connectData.SyncData
					                                                 .Find(s =>
						                                                 s.Model == "Weapons")!
					                                                 .SyncStart) >= 0)
				.Where(o => o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "Weapons")!
					                                    .SyncEnd) <= 0)
				.ToList();
			// Weapon handouts use the "WeaponsHandoutHistory" entry.
			List<WeaponsHandoutHistory>? weaponsHandoutHistory =
				(await App.Engine.Database.GetWeaponsHandoutHistory()).Where(o =>
					o.UpdatedDate.CompareTo(
						connectData.SyncData.Find(s => s.Model == "WeaponsHandoutHistory")!
							.SyncStart) >= 0).Where(o => o.UpdatedDate.CompareTo(
					connectData.SyncData.Find(s => s.Model == "WeaponsHandoutHistory")!.SyncEnd) <= 0).Cast<WeaponsHandoutHistory>().ToList();
			// Sales history uses the "SalesDataHistory" entry.
			List<SalesDataHistory>? salesDataHistory = (await App.Engine.Database.GetSalesDataHistory()).Where(o =>
				                                           o.UpdatedDate.CompareTo(
					                                           connectData.SyncData.Find(s => s.Model == "SalesDataHistory")!
						                                           .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SalesDataHistory")!
					                        .SyncEnd) <= 0).Cast<SalesDataHistory>().ToList();
			// The SyncData key is "Settings", plural, while the element type is Setting, so the
			// request must use the key and not the type name.
			List<Setting>? settings = (await App.Engine.Database.GetSettings()).Where(o =>
				                          o.UpdatedDate.CompareTo(connectData.SyncData
					                                                  .Find(s => s.Model == "Settings")!
					                                                  .SyncStart) >= 0).Where(o =>
				                          o.UpdatedDate.CompareTo(
					                          connectData.SyncData.Find(s => s.Model == "Settings")!
						                          .SyncEnd) <= 0).Cast<Setting>().ToList();
			// User settings use the "UserSettings" entry.
			List<UserSettings>? userSettings = (await App.Engine.Database.GetUserSettings()).Where(o =>
				                                   o.UpdatedDate.CompareTo(
					                                   connectData.SyncData.Find(s => s.Model == "UserSettings")!
						                                   .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "UserSettings")!
					                        .SyncEnd) <= 0).Cast<UserSettings>().ToList();
			// Member categories use the "MemberCategories" entry.
			List<MemberCategories>? memberCategories = (await App.Engine.Database
				                                           .GetMemberCategories()).Where(o =>
				                                           o.UpdatedDate.CompareTo(
					                                           connectData.SyncData.Find(s => s.Model == "MemberCategories")!
						                                           .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(
					connectData.SyncData.Find(s => s.Model == "MemberCategories")!
						.SyncEnd) <= 0).Cast<MemberCategories>().ToList();
			// The key is "Caliber", singular, matching the element type rather than the list name.
			List<Caliber>? calibers = (await App.Engine.Database.GetCalibers()).Where(o =>
				                          o.UpdatedDate.CompareTo(
					                          connectData.SyncData.Find(s => s.Model == "Caliber")!
						                          .SyncStart) >= 0).Where(o =>
				                          o.UpdatedDate.CompareTo(
					                          connectData.SyncData.Find(s => s.Model == "Caliber")!
						                          .SyncEnd) <= 0).Cast<Caliber>().ToList();
			// Caliber types are sent in full, with no window applied, so no SyncData entry is
			// needed for them.
			List<CaliberTypes>? caliberTypes = await App.Engine.Database.GetCaliberTypes();
			// User tags are filtered by the "UserTags" entry.
			List<UserTags>? userTags = (await App.Engine.Database.GetUserTags()).Where(o =>
				                           o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "UserTags")!
					                                                   .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "UserTags")!.SyncEnd) <= 0).Cast<UserTags>().ToList();
			// User tag types are also sent in full, with no window applied.
			List<UserTagTypes>? userTagTypes = await App.Engine.Database.GetUserTagTypes();
			// User roles use the "UserRoles" entry.
			List<UserRoles>? userRoles = (await App.Engine.Database.GetUserRoles()).Where(o =>
				                             o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "UserRoles")!
					                                                     .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "UserRoles")!.SyncEnd) <= 0).Cast<UserRoles>().ToList();
			// Ammunition categories use the "AmmunitionCategories" entry.
			List<AmmunitionCategories>? ammunitionCategories = (await App.Engine.Database.GetAmmunitionCategories()).Where(o =>
				                                                   o.UpdatedDate.CompareTo(
					                                                   connectData.SyncData.Find(s => s.Model == "AmmunitionCategories")!
						                                                   .SyncStart) >= 0).Where(o => o.UpdatedDate.CompareTo(connectData.SyncData
				.Find(s => s.Model == "AmmunitionCategories")!.SyncEnd) <= 0).Cast<AmmunitionCategories>().ToList();
			// The key is "WeaponCategory", singular, even though the query method is named
			// GetWeaponCategories.
			List<WeaponCategory>? weaponCategory = (await App.Engine.Database.GetWeaponCategories()).Where(o =>
				                                       o.UpdatedDate.CompareTo(
					                                       connectData.SyncData.Find(s => s.Model == "WeaponCategory")!.SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "WeaponCategory")!.SyncEnd) <= 0).Cast<WeaponCategory>().ToList();
			// Weapon types use the "WeaponTypes" entry.
			List<WeaponTypes>? weaponTypes = (await App.Engine.Database.GetWeaponTypes()).Where(o =>
				                                 o.UpdatedDate.CompareTo(
					                                 connectData.SyncData.Find(s => s.Model == "WeaponTypes")!
						                                 .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "WeaponTypes")!
					                        .SyncEnd) <= 0).Cast<WeaponTypes>().ToList();
			// Attendance status types use the "AttendanceStatusType" entry.
			List<AttendanceStatusType>? attendanceStatusType = (await App.Engine.Database.GetAttendanceStatusType()).Where(o =>
				                                                   o.UpdatedDate.CompareTo(
					                                                   connectData.SyncData.Find(s => s.Model == "AttendanceStatusType")!
						                                                   .SyncStart) >= 0).Where(o => o.UpdatedDate.CompareTo(
				connectData.SyncData.Find(s => s.Model == "AttendanceStatusType")!.SyncEnd) <= 0).Cast<AttendanceStatusType>().ToList();
			// Canteen items use the "CanteenItems" entry.
			List<CanteenItems>? canteenItems = (await App.Engine.Database.GetCanteenItems()).Where(o =>
				                                   o.UpdatedDate.CompareTo(
					                                   connectData.SyncData.Find(s => s.Model == "CanteenItems")!
						                                   .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "CanteenItems")!
					                        .SyncEnd) <= 0).Cast<CanteenItems>().ToList();
			// No Cast is applied, so the query must already give SytarexTypes items for the
			// assignment to compile.
			List<SytarexTypes>? sytarexTypes = (await App.Engine.Database.GetSytarexTypes()).Where(o =>
				                           o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexTypes")!
					                                                   .SyncStart) >= 0).Where(o =>
				                           o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexTypes")!.SyncEnd) <= 0).ToList();

			// These records are filtered by the "SytarexCards" entry.
			List<SytarexCards>? sytarexCards = (await App.Engine.Database.GetSytarexCards()).Where(o =>
				                           o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexCards")!
					                                                   .SyncStart) >= 0).Where(o =>
				                           o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexCards")!.SyncEnd) <= 0).Cast<SytarexCards>().ToList();
			// These records are filtered by the "SytarexResults" entry.
			List<SytarexResults>? sytarexResults = (await App.Engine.Database.GetSytarexResults()).Where(o =>
				                               o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexResults")!
					                                                       .SyncStart) >= 0).Where(o =>
				o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "SytarexResults")!.SyncEnd) <= 0).Cast<SytarexResults>().ToList();

			// Introducee records use the "IntroduceeRegister" entry. This is the last model loaded
			// before the response is built.
			List<IntroduceeRegister>? introduceeRegister =
				(await App.Engine.Database.GetIntroduceeRegister()).Where(o =>
					o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "IntroduceeRegister")!
						                        .SyncStart) >= 0).Where(o => o.UpdatedDate.CompareTo(connectData.SyncData.Find(s => s.Model == "IntroduceeRegister")!
					                                                                                     .SyncEnd) <= 0).Cast<IntroduceeRegister>().ToList();

			// The response is built with the same communications password as the failure reply.
			// All gathered lists are then serialized into one BpacDevice JSON string with
			// DeltaSyncRuns set to the server's local time at this moment. That whole string is
			// serialized again as part of the response before it is sent.
			ClientServerRequestResponse responseToClient =
				new ClientServerRequestResponse(App.Engine.CommunicationsPassword);

			//
			// Build the device configuration with all collected models for the client
			//
			responseToClient.BpacDeviceConfig = JsonConvert.SerializeObject(new BpacDevice
			{
				DeltaSyncRuns = DateTime.Now,
				MemberData = updatedShootersList,
				MemberHistory = changedMemberList,
				AttendanceHistory = attendanceHistory,
				Attendances = attendance,
				AttendancesToday = attendanceToday,
				Ammunitions = ammunition,
				WalletTransactionHistories = walletTransactionHistory,
				TargetHistories = target,
				WeaponsSpecifications = weapons,
				WeaponsHandoutHistories = weaponsHandoutHistory,
				SalesDataHistories = salesDataHistory,
				AttendanceStatusType = attendanceStatusType,
				Caliber = calibers,
				CaliberTypes = caliberTypes,
				SytarexResults = sytarexResults,
				SytarexTypes = sytarexTypes,
				SytarexCards = sytarexCards,
				AmmunitionCategories = ammunitionCategories,
				CanteenItems = canteenItems,
				IntroduceeRegister = introduceeRegister,
				MaximumMemberNumber = maximumMemberNumber,
				MemberCategories = memberCategories,
				Settings = settings,
				Targets = target,
				UserRoles = userRoles,
				UserSettings = userSettings,
				UserTags = userTags,
				UserTagTypes = userTagTypes,
				WeaponSpecification = weapons,
				WeaponCategory = weaponCategory,
				WeaponTypes = weaponTypes
			});

			//
			// Never log data.
			//
			Send(JsonConvert.SerializeObject(responseToClient), "Sent - Ok");

		}

	}
}
