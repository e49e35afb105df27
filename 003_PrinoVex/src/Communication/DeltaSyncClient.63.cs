/*
 * Pulls member, event and reference data from the server into the local database, and sends queued
 * weapon handout records the other way. LoadMemberInformation fetches members changed since the
 * last recorded change date, while SynchronizeMasterData fetches every member. Both walk the
 * records in batches of 20 and pass each batch to SaveMembers, updating the progress properties
 * Space, Letter, Count, Percentage and Status along the way. SaveMembers writes a local row for
 * each member it judges changed, then requests full details for those members in one call.
 * LoadEvents and most of the other Load methods fetch a list and save each item; the wallet and
 * sales history loads also store their newest date in the app settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Managers;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
		/// Loads all changed members from the server
		/// </summary>
		public async Task LoadMemberInformation()
        {
            // When no user is logged in or the email is empty, the method returns before
            // IsSavingMemberinformation is set, so no busy flag is left on.
            if (!User.IsLoggedIn || string.IsNullOrEmpty(User.Email))
            {
                return;
            }
            IsSavingMemberinformation = true;

            // A MemberChanged of zero or less means no change date has been recorded, so
            // DateTime.MinValue is sent and the server is asked for every change.
            var date = MemberFilter.MemberChanged > 0 ? DateUtilities.GetDateTime(MemberFilter.MemberChanged) : DateTime.MinValue;
            var result = await WebAccess.GetMemberChangedDates(date, includeOnlyMyMembers);
            if (result == null)
            {
                // The finally block below is not reached on this path, so the flag has to be
                // cleared here.
                IsSavingMemberinformation = false;
                return;
            }

            List<MemberChangedDateResponse> members = new List<MemberChangedDateResponse>();
            try
            {
				// i is the index of the current record and feeds Count and Percentage.
				int i = 0;
				Space = result.TotalRecords;
                // Progress is refreshed only when the first letter of the first name changes, so
                // Percentage is recomputed once per letter group rather than once per record. For
                // example, with 200 records and the first 'B' at index 50, Count becomes 50 and
                // Percentage becomes 25.
                char currentLetter = '0';
				foreach (var item in result.Records)
                {
                    var letter = item.FirstName[0];
					// Created members are recorded in BrivevioMembers before SaveMembers runs.
					// SaveMembers then finds them through Exists and goes on to Get.
					if (!BrivevioMembers.Exists(item.MemberId))
                    {
						Status = $"Member {item.Cin}/{item.MemberId} created";
						BrivevioMembers.AddChange(item.MemberId, RecordState.Created);
					}
                    else
                    {
						Status = $"Member {item.Cin}/{item.MemberId} modified";
					}

					members.Add(item);
					// Records are saved in groups of 20. For example, 45 records give saves of 20
					// and 20 inside the loop, then a save of 5 after it.
					if (members.Count == 20)
					{
						await SaveMembers(members);
						// A fresh list starts the next batch once the previous one has been saved.
						members = [];
					}

					// Letter follows every record, but Count and Percentage move only on a letter
					// change.
					Letter = letter;
					if (letter != currentLetter)
					{
						currentLetter = letter;
						Count = i;
						Percentage = ((double)i / result.TotalRecords) * 100;
					}
					i++;
				}
				// Saves the last partial batch, which holds fewer than 20 members.
				if (members.Count > 0)
				{
					await SaveMembers(members);
				}
			}
			catch (Exception e) 
			{
                // Any exception ends the whole loop. Records after the failure, and up to 19
                // buffered records, are not saved, and the message is only written to the console.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Runs after success, failure or the early exception, so the busy flag always ends
                // false and Letter is set to '.'.
                IsSavingMemberinformation = false;
                Letter = '.';
            }
        }

        public async Task<bool> LoadEvents(DateTime oldFetchDate)
        {
            IsBusy = true;
            // DateTime.MinValue marks a first fetch, and the request is then limited to the last
            // month.
            if(oldFetchDate == DateTime.MinValue)
            {
                oldFetchDate = DateTime.Today.AddMonths(-1);
            }
            try
            {
                
                // This time is stored as LastFetchedEvents only after every event has been saved.
                // A failed run therefore leaves the stored fetch date unchanged.
                DateTime newFetchDate = DateTime.Now;
                var events = await WebAccess.GetEvents(oldFetchDate, UserFilters.WAC);
                if (events is null)
                {
                    IsBusy = false;
                    return false;
                }

				foreach (var evt in events.Events)
                {
                    DatabaseManager.SaveEvent(evt);
                }
                var ids = events.Events.Select(e => e.Id).ToList();
                // Passes the ids of every event in this response, so that local events the server
                // no longer returned for this filter can be removed.
                DatabaseManager.RemoveEventsNotInList(ids);
                AppConstants.Settings.LastFetchedEvents = newFetchDate;
                IsBusy = false;
                return true;
            }
            catch (Exception e)
            {
                // Events saved before the exception stay in the database, but LastFetchedEvents is
                // not advanced and false is returned.
                IsBusy = false;
                System.Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Synchronizes master data on program start. Locks until all master data is synchronized.
        /// </summary>
        private async Task SynchronizeMasterData()
        {
            // The state moves to Connecting here. The early return and the normal end both set
            // Done.
            SynchronizationState = SynchronizationState.Connecting;
            try
            {
                // Unlike LoadMemberInformation, this always asks for every member, starting from
                // DateTime.MinValue.
                var changedDate = DateTime.MinValue;
                List<MemberChangedDateResponse> members = new List<MemberChangedDateResponse>();
                var result = await WebAccess.GetMemberChangedDates(changedDate, includeOnlyMyMembers);

                // No result, or an empty record list, finishes as Done without saving anything.
                if (result is null || result.Records?.Count == 0)
                {
                    IsSaving = false;
                    SynchronizationState = SynchronizationState.Done;
                    return;
                }
                this.Status = $"Reading member {result.Records.Count} records";
                Space = result.TotalRecords;
                char currentLetter = '0';
                int i = 0;


                // IsSaving is set only once there are records to process.
                IsSaving = true;
                foreach (var item in result.Records)
                {
                    this.Status = $"Reading member {item.Cin}/{item.MemberId}";

                    var letter = item.FirstName[0];
                    members.Add(item);
                    // Uses the same 20-member batching as LoadMemberInformation but records no
                    // AddChange. New members are written through the Exists check in SaveMembers.
                    if (members.Count == 20)
                    {
                        this.Status = $"Saving {members.Count} members";
                        await SaveMembers(members);
                        members = [];
                    }

                    Letter = letter;
                    if (letter != currentLetter)
                    {
                        currentLetter = letter;
                        Count = i;
                        Percentage =  ((double)i / result.TotalRecords) * 100;
                    }
                    i++;
                }
                if (members.Count > 0)
                {
                    this.Status = $"Saving {members.Count} members";
                    await SaveMembers(members);
                }
            }
            catch (Exception e)
            {
                // The message goes to Notice, and execution falls through so IsSaving and the
                // state are still reset.
                Notice = e.Message;
            }
            IsSaving = false;
            SynchronizationState = SynchronizationState.Done;
        }

        /// <summary>
        /// Writes each member to the local database, then fetches full details in one call for
        /// those written. A member is written when it is not known to BrivevioMembers, when Get
        /// returns null despite Exists, or when the local LastUpdated is not newer than the
        /// server's Changed. Equal timestamps count as a change, so the same record is written
        /// again. While the database is initializing, each member is fetched on its own and no
        /// local row is built from the batch item.
        /// </summary>
        private async Task SaveMembers(List<MemberChangedDateResponse> members)
        {
            // Holds every member for which a local row was written. Their full details are
            // requested in a single call at the end.
            List<MemberChangedDateResponse> membersToUseWebAccessFor = [];

			foreach (var item in members)
            {
				var memberNo = item.MemberId;

				// This is checked for each member, so if initialization finishes partway through a
				// batch, the remaining members take the normal path.
				if (DatabaseInitializer.IsInitializing)
                {
                    // The return value is not used here, and the member is not added to the final
                    // batch request.
                    await WebAccess.GetMemberComplete(memberNo);
                    continue;
                }

                if (!BrivevioMembers.Exists(memberNo))
                {
					// The local row is built from the batch item, with LastUpdated taken from the
					// server's Changed value.
					await DatabaseManager.SaveMember(new Member()
					{
						Id = item.Id,
						MemberNo = memberNo,
						Cin = item.Cin,
						FirstName = item.FirstName,
						Infix = item.Infix,
						LastName = item.LastName,
						Email = item.Email,
						Category = item.Category,
						Balance = item.Balance,
						BirthDate = item.BirthDate,
						BirthPlace = item.BirthPlace,
						City = item.City,
						Deceased = item.Deceased,
						Gender = item.Gender,
						PhoneNumber = item.PhoneNumber,
						SecondaryPhoneNumber = item.SecondaryPhoneNumber,
						StreetName = item.StreetName,
						ZipCode = item.ZipCode,
						IsActive = item.IsActive,
						LastUpdated = item.Changed,
						WeaponPermitRequested = item.WeaponPermitRequested,
						WeaponPermitApproved = item.WeaponPermitApproved,
					});
                    membersToUseWebAccessFor.Add(item);
					continue;
				}

                // This branch covers a member that Exists reports as known but for which Get
                // returns null.
                var brivevioMember = BrivevioMembers.Get(item.MemberId);
                if (brivevioMember == null)
                {
					await DatabaseManager.SaveMember(new Member()
					{
						Id = item.Id,
						MemberNo = memberNo,
						Cin = item.Cin,
						FirstName = item.FirstName,
						Infix = item.Infix,
						LastName = item.LastName,
						Email = item.Email,
						Category = item.Category,
						Balance = item.Balance,
						BirthDate = item.BirthDate,
						BirthPlace = item.BirthPlace,
						City = item.City,
						Deceased = item.Deceased,
						Gender = item.Gender,
						PhoneNumber = item.PhoneNumber,
						SecondaryPhoneNumber = item.SecondaryPhoneNumber,
						StreetName = item.StreetName,
						ZipCode = item.ZipCode,
						IsActive = item.IsActive,
						LastUpdated = item.Changed,
						WeaponPermitRequested = item.WeaponPermitRequested,
						WeaponPermitApproved = item.WeaponPermitApproved,
					});
                    membersToUseWebAccessFor.Add(item);
					continue;
				}
                // For example, a local LastUpdated of 10:00 and a server Changed of 10:05 cause a
                // write. A local 10:05 against a server 10:00 skips the member, and it is not
                // fetched.
                if (brivevioMember.LastUpdated <= item.Changed)
                {
					await DatabaseManager.SaveMember(new Member()
                    {
                        Id = item.Id,
                        MemberNo = memberNo,
                        Cin = item.Cin,
                        FirstName = item.FirstName,
                        Infix = item.Infix,
                        LastName = item.LastName,
                        Email = item.Email,
                        Category = item.Category,
                        Balance = item.Balance,
                        BirthDate = item.BirthDate,
                        BirthPlace = item.BirthPlace,
                        City = item.City,
                        Deceased = item.Deceased,
                        Gender = item.Gender,
                        PhoneNumber = item.PhoneNumber,
                        SecondaryPhoneNumber = item.SecondaryPhoneNumber,
                        StreetName = item.StreetName,
                        ZipCode = item.ZipCode,
                        IsActive = item.IsActive,
                        LastUpdated = item.Changed,
						WeaponPermitRequested = item.WeaponPermitRequested,
						WeaponPermitApproved = item.WeaponPermitApproved,
					});
					membersToUseWebAccessFor.Add(item);
				}
            }
            // When no member was written, no detail request is sent.
            if(membersToUseWebAccessFor.Count > 0) 
            {
                await WebAccess.GetMembersComplete(membersToUseWebAccessFor);
            }
        }
		public async Task LoadCalibers()
        {
			// Like the other plain Load methods, this has no try/catch, so failures from the fetch
			// or from any save reach the caller. Items are saved one at a time, in the order the
			// server returned them.
			var calibers = await WebAccess.GetCalibers();
			foreach (var caliber in calibers)
			{
				await DatabaseManager.SaveCaliber(caliber);
			}
		}

		public async Task LoadCaliberTypes()
        {
			var types = await WebAccess.GetCaliberTypes();
			foreach (var type in types)
			{
				await DatabaseManager.SaveCaliberType(type);
			}
		}

		public async Task LoadAmmunitionCategories()
        {
			var categories = await WebAccess.GetAmmunitionCategories();
			foreach (var category in categories)
			{
				await DatabaseManager.SaveAmmunitionCategory(category);
			}
		}

		public async Task LoadAmmunition()
        {
			var ammo = await WebAccess.GetAmmunition();
			foreach (var a in ammo)
			{
				await DatabaseManager.SaveAmmunition(a);
			}
		}

		public async Task LoadWalletTransactionHistories()
        {
			var histories = await WebAccess.GetWalletTransactionHistory();
			foreach (var transaction in histories)
			{
				// The manager's Save is called without await, unlike the DatabaseManager saves.
				WalletTransactionHistoryManager.Save(transaction);
			}
			// For an empty list MaxBy yields no item, so the stored date is left as it was.
			var max = histories.MaxBy(t => t.Date);
			if (max != null)
			{
				// The newest transaction date is converted with DateUtilities.GetTime before it is
				// stored.
				var time = DateUtilities.GetTime(max.Date);
				AppConstants.Settings.LastWalletTransactionHistoryDate = time;
			}
		}

		public async Task LoadSalesDataHistories()
        {
			var salesDataHistories = await WebAccess.GetSalesDataHistory();
			foreach (var sale in salesDataHistories)
			{
				await DatabaseManager.SaveSalesDataHistory(sale);
			}
			// Uses the same newest-date logic as the wallet history, storing the result in
			// LastSaleDataHistoryDate.
			var max = salesDataHistories.MaxBy(t => t.Date);
			if (max != null)
			{
				var time = DateUtilities.GetTime(max.Date);
				AppConstants.Settings.LastSaleDataHistoryDate = time;
			}
		}

		public async Task LoadAttendanceHistory()
        {
			// Fetched through AttendanceWebAccess rather than WebAccess, and saved without await.
			var histories = await AttendanceWebAccess.GetAttendanceHistory();
			foreach (var history in histories)
			{
				AttendanceHistoryManager.Save(history);
            }
		}

		public async Task LoadAttendanceStatuses()
        {
			var attendanceStatuses = await WebAccess.GetAttendanceStatuses();
			foreach (var attendanceStatus in attendanceStatuses)
			{
				await DatabaseManager.SaveAttendanceStatusType(attendanceStatus);
			}
		}

        public async Task LoadMemberCategories()
        {
			var categories = await WebAccess.GetMemberCategories();
			foreach (var category in categories)
			{
				await DatabaseManager.SaveMemberCategory(category);
			}
		}

        public async Task LoadTargets()
        {
			var targets = await WebAccess.GetTargets();
			foreach (var target in targets)
			{
				await DatabaseManager.SaveTarget(target);
			}
		}

        public async Task LoadUserRoles()
        {
			var roles = await WebAccess.GetUserRoles();
			foreach (var role in roles)
			{
				await DatabaseManager.SaveUserRole(role);
			}
		}

        public async Task LoadWeaponCategories()
        {
            var categories = await WebAccess.GetWeaponCategories();
            foreach (var category in categories)
            {
				await DatabaseManager.SaveWeaponCategory(category);
			}

		}

        public async Task LoadWeaponTypes()
        {
			var types = await WebAccess.GetWeaponTypes();
			foreach (var type in types)
			{
				await DatabaseManager.SaveWeaponType(type);
			}
		}

        public async Task LoadUserTagTypes()
        {
            var types = await WebAccess.GetUserTagTypes();
            foreach (var type in types)
            {
                await DatabaseManager.SaveUserTagType(type);
            }
		}

        public async Task LoadUserTags()
        {
			var tags = await WebAccess.GetUserTags();
			foreach (var tag in tags)
			{
				await DatabaseManager.SaveUserTag(tag);
			}
		}

        public async Task LoadWeapons()
        {
			var weapons = await WebAccess.GetWeapons();
			foreach (var weapon in weapons)
			{
				await DatabaseManager.SaveWeapon(weapon);
			}
		}

		public async Task LoadCanteenItems()
		{
			var canteenItems = await WebAccess.GetCanteenItems();
			foreach (var canteenItem in canteenItems)
			{
				await DatabaseManager.SaveCanteenItem(canteenItem);
			}
		}

		public async Task LoadWeaponHandoutHistories()
        {
			// Sends each queued request to the server instead of loading data. If any send throws,
			// Clear is never reached, so every request, including those already sent, stays in the
			// queue.
			foreach (var req in weaponsHandoutHistoryRequests)
			{
				await WebAccess.SaveWeaponHistory(req);
			}
			weaponsHandoutHistoryRequests.Clear();
		}

		public async Task LoadIntroduceeRegisters()
        {
			var requests = await WebAccess.GetIntroduceeRegisters();
			foreach (var req in requests)
			{
				await DatabaseManager.SaveIntroduceeRegister(req);
			}
		}



		public async Task LoadSytarexTypes()
        {
			// The three Sytarex loads all fetch through SytarexWebAccess.
			var types = await SytarexWebAccess.GetSytarexTypes();
			foreach (var type in types)
			{
				await DatabaseManager.SaveSytarexType(type);
			}
		}

		public async Task LoadSytarexCards()
        {
			var cards = await SytarexWebAccess.GetSytarexCards();
			foreach (var card in cards)
			{
				await DatabaseManager.SaveSytarexCard(card);
			}
		}

		public async Task LoadSytarexResults()
        {
			var results = await SytarexWebAccess.GetSytarexResults();
			foreach (var result in results)
			{
				await DatabaseManager.SaveSytarexResult(result);
			}
		}

        public async Task LoadSettings()
        {
			// Saves the settings returned by GetSettings. The separate user-level settings are
			// loaded by LoadUserSettings below.
			var settings = await WebAccess.GetSettings();
			foreach (var setting in settings)
			{
				await DatabaseManager.SaveSetting(setting);
			}
		}

        public async Task LoadUserSettings()
        {
			var settings = await WebAccess.GetUserSettings();
			foreach (var setting in settings)
			{
				await DatabaseManager.SaveUserSetting(setting);
			}
		}
    }
}
