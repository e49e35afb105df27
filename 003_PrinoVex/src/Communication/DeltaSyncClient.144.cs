/*
 * Pulls changes from a server through a fixed chain of delta requests and writes each returned
 * batch into the local database. deltaSyncMemberChangedDate sends each local member's latest
 * update time and returns the server's list of change dates. SynchronizeDatabase runs that first,
 * then works through the tables in order: it reads local rows, wraps them in named
 * GenericSyncRequest entries, awaits a deltaSync call and inserts the result. Later steps rely on
 * rows inserted by earlier steps or on items those steps returned. Any exception stops the chain,
 * is passed to handleExceptionMessage and makes the method return false.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Net.Http.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Relies on _databaseService, _httpClient and _addressBook, which the code here reads but
    /// never assigns, so they must be set before either method runs.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Returns the server's change-date list for members, or an empty list when any step
        /// throws. Passing null makes the method build the request from the local Member table and
        /// its update log.
        /// </summary>
        private async Task<List<MemberChangedDateResponse>> deltaSyncMemberChangedDate(List<MemberChangedDateRequest> request)
        {
            // Starting with an empty list means a caught failure returns an empty list rather than
            // null.
            var memberListResult = new List<MemberChangedDateResponse>();

            try
            {
                // SynchronizeDatabase always passes null, so in that flow the request is always
                // built here.
                if (request == null)
                {
                    var updatedMembers = await _databaseService.GetItemsAsync<Member>();
                    // Update dates for the whole Member table are read once and then filtered per
                    // member in memory, not queried per member.
                    var dates = await _databaseService.GetTableUpdatedDates("Member");

                    // Example: a member with "Update" entries at 10:00 and 12:00 is sent with
                    // 12:00. A member with none, or with only other Function values, is sent with
                    // DateTime.MinValue, which is earlier than any real date.
                    request = updatedMembers.Select(mem => new MemberChangedDateRequest
                    {
                        MemberId = mem.UUID,
                        DateChanged = dates.Where(x => x.MemberUUID == mem.UUID && x.Function == "Update")
                                     .OrderByDescending(x => x.UpdatedAt).FirstOrDefault()?.UpdatedAt ?? DateTime.MinValue
                    }).ToList();
                }

                // The request list is serialized as the JSON body and posted to the endpoint URL
                // read from _addressBook, and new Uri throws if that string is not a valid
                // absolute URI.
                var response = await _httpClient.PostAsJsonAsync(new Uri(_addressBook.READ_MULTIPLE_MEMBER_CHANGED_DATE), request);
                // A non-success status throws HttpRequestException, which the catch below handles,
                // so the method returns the empty list.
                response.EnsureSuccessStatusCode();

                // A JSON null body deserializes to null, which replaces the empty list. This is
                // why the caller checks for null as well as count.
                memberListResult = await response.Content.ReadFromJsonAsync<List<MemberChangedDateResponse>>();
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the caller cannot tell a failed request from a
                // server that reported no changes.
                handleExceptionMessage(e);
            }

            return memberListResult;
        }

        /// <summary>
        /// Runs every delta step in a fixed order and returns true only when none of them threw.
        /// The loadingProgress argument is not read by the code here.
        /// </summary>
        public async Task<bool> SynchronizeDatabase(DataSynchronize? loadingProgress)
        {
            try
            {
                int i = 0, totalWorkers = 49;
                string method;
                char propAscii;

                // A null result or an empty result skips the insert, and the chain continues
                // either way.
                var memSyncResult = await deltaSyncMemberChangedDate(null);
                if (memSyncResult != null && memSyncResult.Count > 0) await _databaseService.InsertItemsAsync(memSyncResult);

                // The attendance rows are read once here and reused by the wallet history steps,
                // so those steps see the table as it was at this point.
                var attendees = await _databaseService.GetItemsAsync<Attendance>();
                var syncAttendees = await deltaSyncAttendances(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Attendance", attendees)
                });
                // Every step below uses this guard: only the first entry's Items count decides
                // whether to insert. The returned list must therefore hold at least one entry, or
                // the indexing throws and the whole run ends in the catch.
                if (syncAttendees[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncAttendees);

                var caliberTypes = await _databaseService.GetItemsAsync<CaliberTypes>();
                // This request's result is inserted with no count check, unlike the other steps.
                var syncCalibers = await deltaSyncCalibers(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Caliber", caliberTypes)
                });
                await _databaseService.InsertItemsAsync(syncCalibers);

                // This read comes after the insert above, so it includes any rows that were just
                // written.
                var calibers = await _databaseService.GetItemsAsync<Caliber>();
                var syncCaliberTypes = await deltaSyncCaliberTypes(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("CaliberType", calibers)
                });
                if (syncCaliberTypes[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCaliberTypes);

                var ammunitionTypes = await _databaseService.GetItemsAsync<AmmunitionCategories>();
                var syncAmmunition = await deltaSyncAmmunition(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Ammunition", ammunitionTypes)
                });
                if (syncAmmunition[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncAmmunition);

                // This read comes after the ammunition insert above. The same list is reused by
                // both sales steps further down.
                var ammunitions = await _databaseService.GetItemsAsync<Ammunition>();
                var syncAmmunitionCategories = await deltaSyncAmmunitionCategories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("AmmunitionType", ammunitions)
                });
                if (syncAmmunitionCategories[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncAmmunitionCategories);

                // The members are read once, after the change-date insert but before the members
                // step at 116. Every later step reuses this list, so members inserted at 116 do
                // not reach the points, sales, weapon or canteen requests.
                var members = await _databaseService.GetItemsAsync<Member>();
                var syncCanteens = await deltaSyncCanteens(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members)
                });
                if (syncCanteens[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCanteens);

                // Entries such as Calendar carry a table name with null items. The request still
                // names that table but sends no local rows for it.
                var syncWalletHistories = await deltaSyncWalletPrivateHistories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("Calendar", null),
                    new GenericSyncRequest("Attendance", attendees)
                });
                if (syncWalletHistories[0].Items.Count > 0) _ = await _databaseService.InsertItemsAsync(syncWalletHistories);

                // Attendance history rows are read here and used only by the calendar request.
                var attendanceHistories = await _databaseService.GetItemsAsync<AttendanceHistory>();
                var syncCalendars = await deltaSyncCalendars(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("AttendanceHistory", attendanceHistories)
                });
                if (syncCalendars[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCalendars);

                var syncTransHistories = await deltaSyncWalletTransactionHistories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("Calendar", null),
                    new GenericSyncRequest("Attendance", attendees)
                });
                if (syncTransHistories[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncTransHistories);

                var memCategories = await _databaseService.GetItemsAsync<MemberCategories>();
                // The member categories go to the server together with the earlier member
                // snapshot, so the server sees members as they were at 84.
                var syncMembers = await deltaSyncMembers(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("MemberCategory", memCategories)
                });
                if (syncMembers[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncMembers);

                var syncPoints = await deltaSyncPoints(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members)
                });
                if (syncPoints[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncPoints);

                // The sales history and sales data requests share the Ammunition, Canteen, Weapon
                // and Member entries, but this one names WeaponHandout where the next names
                // TargetHandout.
                var syncSalesHistories = await deltaSyncSalesDataHistories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("WeaponHandout", null),
                    new GenericSyncRequest("Canteen", null),
                    new GenericSyncRequest("Ammunition", ammunitions),
                    new GenericSyncRequest("Weapon", null),
                    new GenericSyncRequest("Member", members)
                });
                if (syncSalesHistories[0].Items.Count > 0) _ = await _databaseService.InsertItemsAsync(syncSalesHistories);

                // The targets list is sent under the TargetHandout name.
                var targets = await _databaseService.GetItemsAsync<Target>();
                var syncSalesData = await deltaSyncSalesData(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("TargetHandout", targets),
                    new GenericSyncRequest("Canteen", null),
                    new GenericSyncRequest("Ammunition", ammunitions),
                    new GenericSyncRequest("Weapon", null),
                    new GenericSyncRequest("Member", members)
                }, canteenProfitPercent: 100); // Default to 100 since settings aren't checked.
                if (syncSalesData[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncSalesData);

                // The user roles are sent under the name User, and the result is inserted as
                // targets.
                var userRoles = await _databaseService.GetItemsAsync<UserRoles>();
                var syncTargets = await deltaSyncTargets(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("User", userRoles)
                });
                if (syncTargets[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncTargets);

                var weaponCategories = await _databaseService.GetItemsAsync<WeaponCategory>();
                // The items this step returns are reused by four later weapon steps, which send
                // them in place of a fresh read of the local weapons table.
                var syncWeapons = await deltaSyncWeapons(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("WeaponCategory", weaponCategories)
                });
                if (syncWeapons[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeapons);

                var syncWeaponCategories = await deltaSyncWeaponCategories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Weapon", syncWeapons[0].Items.Cast<Weapons>().ToList())
                });
                if (syncWeaponCategories[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeaponCategories);

                var syncWeaponHandoutHistories = await deltaSyncWeaponHandoutHistories(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Weapon", syncWeapons[0].Items.Cast<Weapons>().ToList()),
                    new GenericSyncRequest("Member", members)
                });
                // This step and the handouts step below send identical inputs, the returned
                // weapons and the member snapshot, so either can be reordered without changing its
                // request.
                if (syncWeaponHandoutHistories[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeaponHandoutHistories);

                var syncWeaponHandouts = await deltaSyncWeaponHandouts(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Weapon", syncWeapons[0].Items.Cast<Weapons>().ToList()),
                    new GenericSyncRequest("Member", members)
                });
                if (syncWeaponHandouts[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeaponHandouts);

                // The weapon types are read here because only the category-types step uses them.
                var weaponTypes = await _databaseService.GetItemsAsync<WeaponTypes>();
                var syncWeaponCategoryTypes = await deltaSyncWeaponCategoryTypes(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Weapon", syncWeapons[0].Items.Cast<Weapons>().ToList()),
                    new GenericSyncRequest("WeaponType", weaponTypes)
                });
                if (syncWeaponCategoryTypes[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeaponCategoryTypes);

                var userTagTypes = await _databaseService.GetItemsAsync<UserTagTypes>();
                // The tags this step returns feed the tag-users request below.
                var syncUserTags = await deltaSyncUserTags(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("UserTagType", userTagTypes)
                });
                if (syncUserTags[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncUserTags);


                var syncUserTagUsers = await deltaSyncUserTagUsers(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("UserTag", syncUserTags[0].Items.Cast<UserTags>().ToList()),
                    new GenericSyncRequest("Member", members)
                });
                if (syncUserTagUsers[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncUserTagUsers);


                // WeaponHandoutHistory is sent with null items. Handout history inserted at 163 is
                // not passed along.
                var syncWeaponHandoutHistoryUsers = await deltaSyncWeaponHandoutHistoryUsers(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("WeaponHandoutHistory", null)
                });
                if (syncWeaponHandoutHistoryUsers[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncWeaponHandoutHistoryUsers);


                // The canteen items are read here but are used only by the handout items step at
                // 208.
                var canteenItems = await _databaseService.GetItemsAsync<CanteenItems>();
                // The three canteen steps each send CanteenHandoutHistory with null items, and
                // only this one adds Canteen by name.
                var syncCanteenHandouts = await deltaSyncCanteenHandouts(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("CanteenHandoutHistory", null),
                    new GenericSyncRequest("Canteen", null)
                });
                if (syncCanteenHandouts[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCanteenHandouts);


                var syncCanteenHandoutItems = await deltaSyncCanteenHandoutItems(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Canteen", canteenItems),
                    new GenericSyncRequest("CanteenHandoutHistory", null)
                });
                if (syncCanteenHandoutItems[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCanteenHandoutItems);


                var syncCanteenHandoutHistoryUsers = await deltaSyncCanteenHandoutHistoryUsers(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("Member", members),
                    new GenericSyncRequest("CanteenHandoutHistory", null)
                });
                if (syncCanteenHandoutHistoryUsers[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncCanteenHandoutHistoryUsers);

                var introRegisters = await _databaseService.GetItemsAsync<IntroduceeRegister>();
                // The intro register rows are sent under the IntroRegister name, and the returned
                // items are inserted only when the first entry has any.
                var syncIntros = await deltaSyncIntros(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("IntroRegister", introRegisters)
                });
                if (syncIntros[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncIntros);


                // The cards step needs the Sytarex type rows, plus a SytarexResult entry that
                // carries a name only.
                var sytarexTypes = await _databaseService.GetItemsAsync<SytarexTypes>();
                var syncSytarexCards = await deltaSyncSytarexCards(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("SytarexType", sytarexTypes),
                    new GenericSyncRequest("SytarexResult", null)
                });
                if (syncSytarexCards[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncSytarexCards);

                // This read comes after the card insert, so the results request includes cards
                // that were just written.
                var sytarexCards = await _databaseService.GetItemsAsync<SytarexCards>();
                var syncSytarexResults = await deltaSyncSytarexResults(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("SytarexCard", sytarexCards)
                });
                if (syncSytarexResults[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncSytarexResults);

                // The settings request holds only a name entry with null items, so it does not
                // depend on any local rows.
                var settingsList = new List<GenericSyncRequest>();
                settingsList.Add(new GenericSyncRequest("UserSettings", null));

                var syncSettings = await deltaSyncSettings(settingsList);
                if (syncSettings[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncSettings);

                // The user settings rows are read after the settings insert and are paired with
                // the setting items returned at 244, cast to Setting.
                var userSettings = await _databaseService.GetItemsAsync<UserSettings>();
                var syncUserSettingsSettings = await deltaSyncUserSettingsSettings(new List<GenericSyncRequest>() {
                    new GenericSyncRequest("SettingName", syncSettings[0].Items.Cast<Setting>().ToList()),
                    new GenericSyncRequest("UserSetting", userSettings)
                });
                if (syncUserSettingsSettings[0].Items.Count > 0) await _databaseService.InsertItemsAsync(syncUserSettingsSettings);
            }
            catch (Exception e)
            {
                // Steps that finished before the failure have already issued their inserts. A
                // false result can therefore follow a partly synchronized database.
                handleExceptionMessage(e);
                return false;
            }

            // True means only that no step threw, not that any rows changed.
            return true;
        }
    }
}
