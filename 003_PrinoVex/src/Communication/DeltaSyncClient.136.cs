/*
 * Pulls changed data from the back-end REST API into the local database, running a member-only
 * full sync when getLastTime returns DateTime.MinValue and a delta sync otherwise. The delta path
 * fetches change markers from the server. It refreshes each flagged member with that member's
 * attendance and calibers, then reloads reference tables and per-member histories through a fixed
 * sequence of GET calls. Each response is deserialized with Newtonsoft.Json and saved one record
 * at a time. The base URL and App.Token are read once and passed to every call. A successful run
 * ends by reloading administration, copying contact persons into the scratch store, updating the
 * sync time and change counters, and giving App.Scratch.Version a new GUID.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Inherits CallRestService, the last-sync bookkeeping and doFullSyncMemberOnly from
    /// SyncClient; useOwnSettings is only forwarded to the base constructor.
    /// </summary>
    internal class DeltaSyncClient(bool useOwnSettings) : SyncClient(useOwnSettings), IClient
    {
        /// <summary>
        /// Returns the result of whichever sync path is chosen. Any exception from a REST call,
        /// from deserialization or from a database save is caught here and becomes false, so
        /// callers never see it.
        /// </summary>
        public async Task<bool> doDeltaSync()
        {
            try
            {
                // Both values are captured once, so every request in this run uses the same base
                // URL and token even if the settings change part way through.
                string backApiUrl = App.Settings.BackApiUrl;
                string token = App.Token;
                bool result = false;
                DateTime dt = this.getLastTime();
                // DateTime.MinValue means no earlier sync time is known, so there is nothing to
                // diff against. setChangedCounter runs after the full sync whatever that sync
                // returns.
                if (dt == DateTime.MinValue)
                {
                    result = await doFullSyncMemberOnly();
                    this.setChangedCounter();
                }
                else
                {
                    // The response is expected to be a JSON array of MemberChangedDateResponse,
                    // one entry per change marker.
                    string resulStr = CallRestService(backApiUrl + "ClientMemberSync/GetAllUpdatedMemberChangedDate", HTTP_REQUEST_TYPE.GET, true, token, "");

                    List<MemberChangedDateResponse>? lastChanged = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(resulStr);
                    // Picks the entry that sorts highest by TableName. An empty array makes
                    // FirstOrDefault return null, so the next line throws and the method ends in
                    // the catch with false.
                    MemberChangedDateResponse latest = lastChanged.OrderByDescending(x => x.TableName).FirstOrDefault();
                    dt = latest.TableName;
                    // Only the first decimal digit counts, and its value goes to
                    // setMaxChangeCounter: the character '7' converts to 55, and 55 minus '0' (48)
                    // gives 7. If there is no digit, the max counter is not touched.
                    foreach (char c in latest.TableName)
                        if (c >= '0' && c <= '9')
                        {
                            this.setMaxChangeCounter(Convert.ToInt16(c) - '0');
                            break;
                        }
                    // The marker taken above becomes the since-time that doDeltaSyncPart2 hands to
                    // updateMembers.
                    result = await doDeltaSyncPart2(dt, backApiUrl, token);
                }

                return result;

            }
            catch (Exception ex)
            {
                // The message is read into a local and dropped, and execution falls through to
                // return false.
                string msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Runs the per-member delta first and then the table refresh. Exceptions are not caught
        /// here and propagate to doDeltaSync. If updateMembers yields an empty list, it returns
        /// false before any other request is made. Otherwise it returns true after every step,
        /// because allok is never set to false.
        /// </summary>
        private async Task<bool> doDeltaSyncPart2(DateTime dt, string backApiUrl, string token)
        {
            List<MemberChangedDateResponse>? records;
            // After the loop, key holds the last record's KeyValue, even one that was skipped, and
            // that value is passed to updateChangedCounters at the end.
            string key = "";
            string endpoint = "";

            // Declared outside the loop so its final value, which equals records.Count, can be
            // tested after the loop.
            int counter = 0;
            // Loop door de keys van de latest tabel (meeste recent bijgewerkt)
            records = await updateMembers(dt, backApiUrl, token);

            // Each record that passes both checks costs three requests: the member, that member's
            // attendance and that member's calibers.
            for (counter = 0; counter < records.Count; counter++)
            {
                key = records[counter].KeyValue;
                // Records whose key is the literal "none" are skipped without any request or
                // newer-record check.
                if (key == "none") continue;
                // Members for which checkIsNewerRecord returns false are not fetched again, which
                // saves three requests per unchanged member.
                bool check = await this.checkIsNewerRecord("member", key, records[counter].TableName);
                if (!check) continue;

                endpoint = $"ClientMemberSync/syncByKey?key={key}";
                string res = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
                // The member is saved before its attendance and caliber rows; those rows are saved
                // with the second argument true.
                Member? member = Newtonsoft.Json.JsonConvert.DeserializeObject<Member>(res);
                await App.Engine.Database.SaveMember(member);

                // get attendance
                endpoint = $"ClientMemberSync/syncAttendanceByMemberByKey?key={key}";
                res = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
                List<Attendance>? attendanceList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Attendance>>(res);

                foreach (var attendance in attendanceList)
                    await App.Engine.Database.SaveAttendance(attendance, true);


                // get caliber
                endpoint = $"ClientMemberSync/syncCaliberByMemberByKey?key={key}";
                res = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
                List<Caliber>? calibers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Caliber>>(res);

                foreach (var caliber in calibers)
                    await App.Engine.Database.SaveCaliber(caliber, true);
            }

            // This is true only when the list was empty. A list in which every record was skipped
            // still leaves counter nonzero, so the refresh below still runs. On false, the sync
            // time and change counters keep their previous values.
            if (counter == 0) return false;
            endpoint = $"ClientSync/allCaliberTypes";
            string resultCaliberTypes = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            // Only the response length is written to debug output, not its content.
            Debug.WriteLine(resultCaliberTypes.Length);
            List<CaliberTypes>? caliberTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CaliberTypes>>(resultCaliberTypes);

            // Caliber types are saved before ammunition categories and ammunition, in the order
            // the requests are made.
            foreach (var caliber in caliberTypes)
                await App.Engine.Database.SaveCaliberType(caliber);

            endpoint = $"ClientSync/allAmmunitioncategories";
            string? allAmmunitioncategories = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");

            Debug.WriteLine(allAmmunitioncategories.Length);
            List<AmmunitionCategories>? ammunitioncategories = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AmmunitionCategories>>(allAmmunitioncategories);

            foreach (var ammunitioncategorie in ammunitioncategories)
                await App.Engine.Database.SaveAmmunitionCategories(ammunitioncategorie);

            endpoint = $"ClientSync/syncAmmunition";
            string resulAmmunition = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            Debug.WriteLine(resulAmmunition.Length);
            List<Ammunition>? Ammunitions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ammunition>>(resulAmmunition);

            foreach (var Ammunition in Ammunitions)
                await App.Engine.Database.SaveAmmunition(Ammunition, true);

            // read all wallet transaction table
            endpoint = $"ClientMemberSync/syncWalletTransactionHistoryByMember";
            string resultWalletTransactionHistory = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<WalletTransactionHistory>? walletTransactionHistoryList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(resultWalletTransactionHistory);

            // Every local wallet transaction row is cleared, then each server row is saved with
            // the second argument true.
            await App.Engine.Database.DeleteWalletTransations();
            foreach (var walletTransactionHistory in walletTransactionHistoryList)
                await App.Engine.Database.SaveWalletTransationHistory(walletTransactionHistory, true);

            // read all ammunition usage
            endpoint = $"ClientMemberSync/syncSalesDataHistoryByMember";
            string resultsyncSalesDataHistoryByMember = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<SalesDataHistory> lsistOfAmmoUsage = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SalesDataHistory>>(resultsyncSalesDataHistoryByMember);

            // Ammunition usage is cleared and refilled from SalesDataHistory records through
            // SaveAmmunitionUsageHistory.
            await App.Engine.Database.DeleteAmmoUsage();
            foreach (var ammoUsage in lsistOfAmmoUsage)
                await App.Engine.Database.SaveAmmunitionUsageHistory(ammoUsage, true);

            // read all attendance table
            endpoint = $"ClientMemberSync/syncAttendanceHistoryByMember";
            string resultAttendanceHistory = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<AttendanceHistory>? attendanceHistoryList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceHistory>>(resultAttendanceHistory);

            // Attendance is cleared here, although attendance rows were also saved per member in
            // the loop above.
            await App.Engine.Database.DeleteAttendances();
            foreach (var attendanceHistory in attendanceHistoryList)
                await App.Engine.Database.SaveAttendanceHistory(attendanceHistory, true);

            // The reference lists from here to the settings call are fetched whole and saved
            // record by record, without deleting any local rows first.
            endpoint = $"ClientSync/syncAttendanceStatusType";
            string resultAttendanceStatusTyp = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<AttendanceStatusType>? AttendanceStatusTypeList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceStatusType>>(resultAttendanceStatusTyp);

            foreach (var AttendanceStatusType in AttendanceStatusTypeList)
                await App.Engine.Database.SaveAttendanceStatusType(AttendanceStatusType, true);

            endpoint = $"ClientSync/syncWeaponCategory";
            string resultWeaponCategory = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<WeaponCategory>? WeaponCategoryList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponCategory>>(resultWeaponCategory);

            foreach (var WeaponCategory in WeaponCategoryList)
                await App.Engine.Database.SaveWeaponCategory(WeaponCategory);

            endpoint = $"ClientSync/syncMemberCategory";
            string resultMemberCategory = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<MemberCategories>? MemberCategoriesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberCategories>>(resultMemberCategory);

            foreach (var MemberCategory in MemberCategoriesList)
                await App.Engine.Database.SaveMemberCategories(MemberCategory);

            endpoint = $"ClientSync/syncTarget";
            string resultTarget = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<Target>? TargetList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Target>>(resultTarget);

            foreach (var Target in TargetList)
                await App.Engine.Database.SaveTarget(Target);

            endpoint = $"ClientSync/syncUserRole";
            string resultUserRole = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<UserRoles>? UserRoleslist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserRoles>>(resultUserRole);

            foreach (var UserRole in UserRoleslist)
                await App.Engine.Database.SaveUserRole(UserRole);

            endpoint = $"ClientSync/syncWeaponType";
            string resultWeaponTypes = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<WeaponTypes>? WeaponTypesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponTypes>>(resultWeaponTypes);

            foreach (var WeaponType in WeaponTypesList)
                await App.Engine.Database.SaveWeaponType(WeaponType);

            endpoint = $"ClientSync/syncUserTagType";
            string resultUserTagType = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<UserTagTypes>? UserTagTypesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTagTypes>>(resultUserTagType);

            foreach (var UserTagType in UserTagTypesList)
                await App.Engine.Database.SaveUserTagTypes(UserTagType);

            endpoint = $"ClientMemberSync/syncUserTagByMember";
            string resultUserTag = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<UserTags>? UserTagsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTags>>(resultUserTag);

            foreach (var UserTag in UserTagsList)
                await App.Engine.Database.SaveUserTag(UserTag);

            endpoint = $"ClientMemberSync/syncWeaponsByMemberByKey";
            string resultListOfWeapons = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<Weapons>? listOfWeapons = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Weapons>>(resultListOfWeapons);

            // The weapon and handout-history lists are the only ones tested for null, so a JSON
            // "null" body just skips these loops. Errors reported in a save response are written
            // to debug output and do not stop the sync.
            if (listOfWeapons != null)
                foreach (var Weapon in listOfWeapons)
                {
                    SaveWeaponResponse? ret = await App.Engine.Database.SaveWeaponToScratch(Weapon);
                    // A null list element is logged as "?" instead of a registration number.
                    Debug.WriteLine($"RegistrationNumber:{((Weapon == null) ? "?" : Weapon.RegistrationNumber)}");
                    if ((ret != null) && (ret.Error != null))
                        Debug.WriteLine($"Error:{ret.Error.Message}");
                }

            endpoint = $"ClientMemberSync/syncHandoutHistoryWeaponByMemberByKey";
            string resultWeaponsHandoutHistory = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<WeaponsHandoutHistory>? listOfWeaponHandoutHistory = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(resultWeaponsHandoutHistory);

            if (listOfWeaponHandoutHistory != null)
                foreach (var handoutHistory in listOfWeaponHandoutHistory)
                {
                    // Handout history goes through SaveWeaponUseHistoryToScratch. Its returned
                    // error, if any, is logged in the same way as for weapons.
                    SaveWeaponHandoutHistoryResponse? ret = await App.Engine.Database.SaveWeaponUseHistoryToScratch(handoutHistory);
                    Debug.WriteLine($"SaveWeaponsUse:{((handoutHistory == null) ? "?" : handoutHistory.Id)}");
                    if ((ret != null) && (ret.Error != null))
                        Debug.WriteLine($"Error:{ret.Error.Message}");
                }

            endpoint = $"ClientSync/syncCanteenItems";
            string resultCanteenItems = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<CanteenItems>? CanteenItemsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CanteenItems>>(resultCanteenItems);

            foreach (var CanteenItem in CanteenItemsList)
                await App.Engine.Database.SaveCanteenItems(CanteenItem, true);

            endpoint = $"ClientSync/syncIntroduceeRegister";
            string resultIntroduceeRegisters = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<IntroduceeRegister>? IntroduceeRegisterList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntroduceeRegister>>(resultIntroduceeRegisters);

            foreach (var IntroduceeRegister in IntroduceeRegisterList)
                await App.Engine.Database.SaveIntroduceeRegister(IntroduceeRegister, true);

            endpoint = $"ClientSync/syncCountries";
            string resultSyncCountries = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<Country>? CountryList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Country>>(resultSyncCountries);

            foreach (var Country in CountryList)
                await App.Engine.Database.SaveCountry(Country, true);


            // The types are saved before the cards and results that follow, in request order.
            endpoint = $"ClientSync/syncSytarexTypes";
            string resultSytarexTypes = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<SytarexTypes>? SytarexTypesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexTypes>>(resultSytarexTypes);

            foreach (var SytarexType in SytarexTypesList)
                await App.Engine.Database.SaveSytarexType(SytarexType, true);

            endpoint = $"ClientMemberSync/syncSytarexCardsByMemberByKey";
            string resultSytarexCard = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<SytarexCards>? SytarexCardList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexCards>>(resultSytarexCard);

            foreach (var SytarexCard in SytarexCardList)
                await App.Engine.Database.SaveSytarexCards(SytarexCard);

            endpoint = $"ClientSync/syncSytarexResult";
            string resultSytarexResult = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<SytarexResults>? SytarexResultList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexResults>>(resultSytarexResult);

            foreach (var SytarexResult in SytarexResultList)
                await App.Engine.Database.SaveSytarexResults(SytarexResult);

            endpoint = $"ClientSync/syncSettings";
            string resultSettings = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<Setting>? SettingList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Setting>>(resultSettings);

            foreach (var Setting in SettingList)
                await App.Engine.Database.SaveSetting(Setting, true);

            endpoint = $"ClientMemberSync/synccountByMemberByKey";
            string resultsynccountByMemberByKey = CallRestService(backApiUrl + endpoint, HTTP_REQUEST_TYPE.GET, true, token, "");
            List<UserSettings>? userSettingsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserSettings>>(resultsynccountByMemberByKey);

            // Every user setting except the one keyed ConstSettings.APIENDPOINT is written through
            // SettingSave, so the local value under that key keeps whatever it held before the
            // sync.
            foreach (var userSettings  in userSettingsList.Where(x=> x.Key != ConstSettings.APIENDPOINT))
                   await App.Engine.Database.SettingSave(userSettings.Key, userSettings.Value);

            bool allok = true;
            // A nonzero App.ExemptedPermitType is written to the database. Zero skips the call.
            if (App.ExemptedPermitType != 0)
                await App.Engine.Database.UpdateExemptedPermitType(App.ExemptedPermitType);

            if (allok)
            {
                // These final steps run only after every table above has been saved, and
                // loadAdministration runs before copyContactPersonToMemberInScratch.
                await loadAdministration();
                await copyContactPersonToMemberInScratch();
                // The sync time is set to local time only at this point, so a run that throws
                // earlier keeps the previous value for the next getLastTime.
                this.lastSyncTime = DateTime.Now;
                // Receives the full record list, including skipped records, along with the last
                // key seen in the loop.
                this.updateChangedCounters(records, key);
                // A new GUID is assigned on every run that reaches this point.
                App.Scratch.Version = Guid.NewGuid().ToString();
            }

            return allok;
        }
    }
}
