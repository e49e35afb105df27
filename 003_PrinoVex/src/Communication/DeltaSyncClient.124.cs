/*
 * Pushes locally changed records of many entity types to a remote service, and merges incoming
 * records back into the local database. SyncLocalToRemote first needs CheckSubTreePermission to
 * succeed. It then walks a fixed sequence of types: members are sent and their Time stamps
 * rewritten from the server's reply, most other types go through GetListUpdated and a matching
 * Update call, and three history types go through GetListAfterLocalTime and an Add call. Each
 * step's outcome text is held until a summary is written to debug output at the end. The
 * SytarexTypes, SytarexCards, SytarexResults, Settings and UserSettings methods go the other way,
 * saving each SyncData record that is absent locally or strictly newer.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Diagnostics;

namespace PrinoVex.Communication;

/// <summary>
/// Remote calls here go through App.Engine.SyncClient, not through this instance, while
/// CheckSubTreePermission is called unqualified on this class; all database access goes through
/// App.Engine.Database.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns false only when the permission check returns false or throws. Once past that check
    /// it returns true after all steps, whatever text the individual Update calls return; an
    /// exception from any step outside the member block leaves the method before the summary is
    /// written.
    /// </summary>
    public async Task<bool> SyncLocalToRemote(bool isManualSync)
    {
        bool isSucceeded = false;

        try
        {
            // The check sits in its own try so that a thrown exception is treated like a refusal:
            // isSucceeded keeps its initial false and the method returns false below without
            // touching any data.
            isSucceeded = await CheckSubTreePermission();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[SyncClient.SyncLocalToRemote] error: {ex.Message} StackTrace: {ex.StackTrace}");
        }

        if (isSucceeded == false)
        {
            return false;
        }

        // Declared outside the try so the summary at the end can still read it if the member step
        // throws. It is set right after the fetch, before any remote call, so it counts members
        // found, not members the server accepted.
        int membersModifiedCount = 0;
        try
        {
            // Members are selected with GetListAfterLocalTime, like the three history types
            // further down, while most other types use GetListUpdated.
            var membersModified = await App.Engine.Database.GetListAfterLocalTime<Member>();
            membersModifiedCount = membersModified.Count;
            if (membersModified.Count > 0)
            {
                // The server replies with MemberChangedDateResponse items; only those with status
                // Saved change anything locally, and every other status is passed over without a
                // log line.
                var response = await App.Engine.SyncClient.GetModifiedMembers(membersModified);
                int updatedCount = 0;

                foreach (MemberChangedDateResponse responseItem in response)
                {
                    if (responseItem.status == ResponseStatus.Saved)
                    {
                        // Find and update the Time property with the returned DateChanged
                        Member? memberToUpdate = membersModified.FirstOrDefault(m => m.MemberId == responseItem.MemberId);
                        // A response whose MemberId matches none of the members that were sent
                        // gives null here and is skipped.
                        if (memberToUpdate != null)
                        {
                            // The object changed here is the one fetched into membersModified, so
                            // the save writes back that row with the server's DateChanged as its
                            // Time; the save uses the arguments false, true, the same pair used
                            // for SYTAREX results later.
                            memberToUpdate.Time = responseItem.DateChanged;
                            await App.Engine.Database.SaveMemberAsync(memberToUpdate, false, true);
                            updatedCount++;

                            Debug.WriteLine($"[SyncClient.SyncLocalToRemote] {responseItem.MemberId}'s times have been synced!");
                        }
                    }
                }
                Debug.WriteLine($"[SyncClient.SyncLocalToRemote] {updatedCount} member's times have been synced!");
            }
        }
        catch (Exception ex)
        {
            // Any exception in the member step, whether from the fetch, the remote call or one of
            // the saves, is only logged and the method goes on to attendances. Members saved
            // before the throw keep their new Time.
            Debug.WriteLine($"[SyncClient.SyncLocalToRemoteException] error GetModifiedMembers { ex.Message } StackTrace: { ex.StackTrace }");
        }

        // From here on nothing is wrapped in try/catch. Each type follows one pattern: fetch the
        // changed rows, call the remote Update only when the list is non-empty, otherwise keep a
        // fixed "times are ok" text. Either way the text is stored for the summary, so an empty
        // list costs no remote call.
        var attendances = await App.Engine.Database.GetListUpdated<Attendance>();
        // The empty initial value never reaches the log, because exactly one branch below always
        // assigns the variable.
        string attendanceResult = "";
        if (attendances.Count > 0)
        {
            attendanceResult = await App.Engine.SyncClient.UpdateAttendances(attendances);
        }
        else
        {
            attendanceResult = "[SyncClient.SyncLocalToRemote] Attendance's times are ok!";
        }

        var calibers = await App.Engine.Database.GetListUpdated<Caliber>();
        string caliberResult = "";
        if (calibers.Count > 0)
        {
            caliberResult = await App.Engine.SyncClient.UpdateCalibers(calibers);
        }
        else
        {
            caliberResult = "[SyncClient.SyncLocalToRemote] Caliber's times are ok!";
        }

        var caliberTypes = await App.Engine.Database.GetListUpdated<CaliberTypes>();
        string caliberTypeResult = "";
        if (caliberTypes.Count > 0)
        {
            caliberTypeResult = await App.Engine.SyncClient.UpdateCalibersTypes(caliberTypes);
        }
        else
        {
            caliberTypeResult = "[SyncClient.SyncLocalToRemote] CaliberTypes's times are ok!";
        }

        var ammnCategories = await App.Engine.Database.GetListUpdated<AmmunitionCategories>();
        string ammnCategoryResult = "";
        if (ammnCategories.Count > 0)
        {
            ammnCategoryResult = await App.Engine.SyncClient.UpdateAmmunitionCategories(ammnCategories);
        }
        else
        {
            ammnCategoryResult = "[SyncClient.SyncLocalToRemote] AmmunitionCategories's times are ok!";
        }

        var ammunitions = await App.Engine.Database.GetListUpdated<Ammunition>();
        string ammunitionResult = "";
        if (ammunitions.Count > 0)
        {
            ammunitionResult = await App.Engine.SyncClient.UpdateAmmunitions(ammunitions);
        }
        else
        {
            ammunitionResult = "[SyncClient.SyncLocalToRemote] Ammunitions's times are ok!";
        }

        // Process WalletTransactionHistory logs first
        var walletTransactionHistories = await App.Engine.Database.GetListAfterLocalTime<WalletTransactionHistory>();
        
        // Unlike the Update calls, the Add calls for the three history types return nothing that
        // is kept; the summary reports only how many rows were found.
        if (walletTransactionHistories.Count > 0)
        {
            Debug.WriteLine($"[SyncClient.SyncLocalToRemote] Found {walletTransactionHistories.Count} wallet transaction histories to sync");
            // The list is copied into an array because the Add method takes an array, whereas the
            // Update methods take the list itself.
            await App.Engine.SyncClient.AddWalletTransactionHistories(walletTransactionHistories.ToArray());
        }

        // Sales histories are selected by local time like the wallet histories and sent the same
        // way; their count is logged only here and not in the summary below.
        var salesDataHistories = await App.Engine.Database.GetListAfterLocalTime<SalesDataHistory>();

        if (salesDataHistories.Count > 0)
        {
            Debug.WriteLine($"[SyncClient.SyncLocalToRemote] Found {salesDataHistories.Count} sales histories to sync");
            await App.Engine.SyncClient.AddSalesDataHistories(salesDataHistories.ToArray());
        }

        // Then process AttendanceHistory logs
        var attendanceHistories = await App.Engine.Database.GetListAfterLocalTime<AttendanceHistory>();
        // Attendance histories are sent after wallet and sales histories, following the existing
        // comments' order.
        if (attendanceHistories.Count > 0)
        {
            Debug.WriteLine($"[SyncClient.SyncLocalToRemote] Found {attendanceHistories.Count} attendance histories to sync");
            await App.Engine.SyncClient.AddAttendanceHistories(attendanceHistories.ToArray());
        }

        var attendanceStatusTypes = await App.Engine.Database.GetListUpdated<AttendanceStatusType>();
        string attendanceStatusTypeResult = "";
        if (attendanceStatusTypes.Count > 0)
        {
            attendanceStatusTypeResult = await App.Engine.SyncClient.UpdateAttendanceStatusTypes(attendanceStatusTypes);
        }
        else
        {
            attendanceStatusTypeResult = "[SyncClient.SyncLocalToRemote] AttendanceStatusTypes's times are ok!";
        }

        var memberCategories = await App.Engine.Database.GetListUpdated<MemberCategories>();
            string memberCategoryResult = "";
            if (memberCategories.Count > 0)
            {
                memberCategoryResult = await App.Engine.SyncClient.UpdateMemberCategories(memberCategories);
            }
            else
            {
                memberCategoryResult = "[SyncClient.SyncLocalToRemote] MemberCategories's times are ok!";
            }

            var targets = await App.Engine.Database.GetListUpdated<Target>();
            string targetResult = "";
            if (targets.Count > 0)
            {
                targetResult = await App.Engine.SyncClient.UpdateTargets(targets);
            }
            else
            {
                targetResult = "[SyncClient.SyncLocalToRemote] Targets's times are ok!";
            }

            var userRoles = await App.Engine.Database.GetListUpdated<UserRoles>();
            string userRoleResult = "";
            if (userRoles.Count > 0)
            {
                userRoleResult = await App.Engine.SyncClient.UpdateUserRoles(userRoles);
            }
            else
            {
                userRoleResult = "[SyncClient.SyncLocalToRemote] UserRoles's times are ok!";
            }

            var weaponCategories = await App.Engine.Database.GetListUpdated<WeaponCategory>();
            string weaponCategoryResult = "";
            if (weaponCategories.Count > 0)
            {
                weaponCategoryResult = await App.Engine.SyncClient.UpdateWeaponCategories(weaponCategories);
            }
            else
            {
                weaponCategoryResult = "[SyncClient.SyncLocalToRemote] WeaponCategories's times are ok!";
            }

            var weaponTypes = await App.Engine.Database.GetListUpdated<WeaponTypes>();
            string weaponTypeResult = "";
            if (weaponTypes.Count > 0)
            {
                weaponTypeResult = await App.Engine.SyncClient.UpdateWeaponTypes(weaponTypes);
            }
            else
            {
                weaponTypeResult = "[SyncClient.SyncLocalToRemote] WeaponTypes's times are ok!";
            }
            
            var userTagTypes = await App.Engine.Database.GetListUpdated<UserTagTypes>();
            string userTagTypeResult = "";
            if (userTagTypes.Count > 0)
            {
                userTagTypeResult = await App.Engine.SyncClient.UpdateUserTagTypes(userTagTypes);
            }
            else
            {
                userTagTypeResult = "[SyncClient.SyncLocalToRemote] UserTagTypes's times are ok!";
            }

            var userTags = await App.Engine.Database.GetListUpdated<UserTags>();
            string userTagResult = "";
            if (userTags.Count > 0)
            {
                userTagResult = await App.Engine.SyncClient.UpdateUserTags(userTags);
            }
            else
            {
                userTagResult = "[SyncClient.SyncLocalToRemote] UserTag's times are ok!";
            }

            var weapons = await App.Engine.Database.GetListUpdated<Weapons>();
            string weaponResult = "";
            if (weapons.Count > 0)
            {
                weaponResult = await App.Engine.SyncClient.UpdateWeapons(weapons);
            }
            else
            {
                weaponResult = "[SyncClient.SyncLocalToRemote] Weapon's times are ok!";
            }

            var canteenItems = await App.Engine.Database.GetListUpdated<CanteenItems>();
            string canteenItemResult = "";
            if (canteenItems.Count > 0)
            {
                canteenItemResult = await App.Engine.SyncClient.UpdateCanteenItems(canteenItems);
            }
            else
            {
                canteenItemResult = "[SyncClient.SyncLocalToRemote] CanteenItem's times are ok!";
            }

            var weaponsHandoutHistories = await App.Engine.Database.GetListUpdated<WeaponsHandoutHistory>();
            string weaponsHandoutHistoryResult = "";
            if (weaponsHandoutHistories.Count > 0)
            {
                // This Update call returns an object, not a string, and only its Message text is
                // kept for the summary.
                var result = await App.Engine.SyncClient.UpdateWeaponsHandoutHistory(weaponsHandoutHistories);
                weaponsHandoutHistoryResult = result.Message;
            }
            else
            {
                weaponsHandoutHistoryResult = "[SyncClient.SyncLocalToRemote] WeaponsHandoutHistory's times are ok!";
            }

            var introduceeRegisters = await App.Engine.Database.GetListUpdated<IntroduceeRegister>();
            string introduceeRegisterResult = "";
            if (introduceeRegisters.Count > 0)
            {
                introduceeRegisterResult = await App.Engine.SyncClient.UpdateIntroduceeRegisters(introduceeRegisters);
            }
            else
            {
                introduceeRegisterResult = "[SyncClient.SyncLocalToRemote] IntroduceeRegister's times are ok!";
            }

            var sytarexTypes = await App.Engine.Database.GetListUpdated<SytarexTypes>();
            string sytarexTypeResult = "";
            if (sytarexTypes.Count > 0)
            {
                // Each updated SytarexType is saved locally again, with the true argument, before the
                // list is sent. The server then receives the rows as they stand after that save.
                foreach (SytarexTypes sytarexType in sytarexTypes)
                {
                    await App.Engine.Database.SaveSytarexTypes(sytarexType, true);
                }
                sytarexTypeResult = await App.Engine.SyncClient.UpdateSytarexTypes(sytarexTypes);
            }
            else
            {
                sytarexTypeResult = "[SyncClient.SyncLocalToRemote] SytarexTypes's times are ok!";
            }

            var sytarexCards = await App.Engine.Database.GetListUpdated<SytarexCards>();
            string sytarexCardResult = "";
            if (sytarexCards.Count > 0)
            {
                sytarexCardResult = await App.Engine.SyncClient.UpdateSytarexCards(sytarexCards);
            }
            else
            {
                sytarexCardResult = "[SyncClient.SyncLocalToRemote] SytarexCards's times are ok!";
            }

            var sytarexResults = await App.Engine.Database.GetListUpdated<SytarexResults>();
            string sytarexResultResult = "";
            if (sytarexResults.Count > 0)
            {
                // Before sending, each result whose Points is set gets its PointsCategory
                // recomputed and saved locally. Results with null Points are sent exactly as
                // fetched.
                foreach (SytarexResults sytarexResult in sytarexResults)
                {
                    if (sytarexResult.Points != null)
                    {
                        // Convert.ToInt32 throws when Points can't be turned into an int, and
                        // since nothing here catches it, that ends the whole method before the
                        // summary.
                        var convertedFieldPoints = Convert.ToInt32(sytarexResult.Points);
                        // The default category depends on the SYTAREX type's text form. Only the exact
                        // string "SYTAREX_A" selects DefaultPointsSYTAREX_A; every other type gets
                        // DefaultPointsSYTAREX_B_C_D_DISC.
                        var convertedFieldType = sytarexResult.SytarexType.ToString();
                        // For Points from 0 to 5 the category is Stage(Points + 1): Points 0 gives
                        // Stage1 and Points 3 gives Stage4. Any other value, for example 6 or -1,
                        // falls to the default branch.
                        switch (convertedFieldPoints)
                        {
                            case 0:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage1;
                                break;
                            case 1:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage2;
                                break;
                            case 2:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage3;
                                break;
                            case 3:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage4;
                                break;
                            case 4:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage5;
                                break;
                            case 5:
                                sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.Stage6;
                                break;
                            // Worked case: Points 7 with type text "SYTAREX_A" gives
                            // DefaultPointsSYTAREX_A, while Points 7 with "SYTAREX_B" gives
                            // DefaultPointsSYTAREX_B_C_D_DISC.
                            default:
                                if (convertedFieldType == "SYTAREX_A")
                                {
                                    sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.DefaultPointsSYTAREX_A;
                                }
                                else
                                {
                                    sytarexResult.PointsCategory = Database.Models.SytarexResultPointsCategory.DefaultPointsSYTAREX_B_C_D_DISC;
                                }
                                break;
                        }
                        // Saved with false, true, the same pair of arguments as the member save
                        // above, so the local row holds the recomputed category before the list is
                        // sent.
                        await App.Engine.Database.SaveSytarexResultsAsync(sytarexResult, false, true);
                    }
                }
                // The list sent is the same set of objects changed in the loop, so the server
                // receives the recomputed PointsCategory values, not the ones first read from the
                // database.
                sytarexResultResult = await App.Engine.SyncClient.UpdateSytarexResults(sytarexResults);
            }
            else
            {
                sytarexResultResult = "[SyncClient.SyncLocalToRemote] SytarexResults's times are ok!";
            }

            var settings = await App.Engine.Database.GetListUpdated<Setting>();
            string settingResult = "";
            if (settings.Count > 0)
            {
                settingResult = await App.Engine.SyncClient.UpdateSettingsMobile(settings);
            }
            else
            {
                settingResult = "[SyncClient.SyncLocalToRemote] Settings's times are ok!";
            }

            var userSettings = await App.Engine.Database.GetListUpdated<UserSettings>();
            string userSettingResult = "";
            if (userSettings.Count > 0)
            {
                userSettingResult = await App.Engine.SyncClient.UpdateUserSettings(userSettings);
            }
            else
            {
                userSettingResult = "[SyncClient.SyncLocalToRemote] UserSetting's times are ok!";
            }

            // The summary writes one line per type. When rows were sent, the stored result is
            // shown with a prefix; otherwise the preset "times are ok" text is written as it
            // stands. The member line uses the count taken before the remote call.
            Debug.WriteLine(membersModifiedCount > 0 ? $"[SyncClient.SaveRemoteToLocal] membersModified: success" : "[SyncClient.SyncLocalToRemote] Member's times are ok!");
            Debug.WriteLine(attendances.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateAttendances: {attendanceResult}" : attendanceResult);
            Debug.WriteLine(calibers.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateCalibers: {caliberResult}" : caliberResult);
            Debug.WriteLine(caliberTypes.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateCalibersTypes: {caliberTypeResult}" : caliberTypeResult);
            Debug.WriteLine(ammnCategories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateAmmunitionCategories: {ammnCategoryResult}" : ammnCategoryResult);
            Debug.WriteLine(ammunitions.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateAmmunitions: {ammunitionResult}" : ammunitionResult);
            // The wallet and attendance history lines report the number of rows found, because the
            // Add calls above return nothing that is kept.
            Debug.WriteLine(walletTransactionHistories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] {walletTransactionHistories.Count} wallet transaction histories synced!" : "[SyncClient.SyncLocalToRemote] WalletTransactionHistory's times are ok!");
            Debug.WriteLine(attendanceHistories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] {attendanceHistories.Count} attendance histories synced!" : "[SyncClient.SyncLocalToRemote] AttendanceHistory's times are ok!");
            Debug.WriteLine(attendanceStatusTypes.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateAttendanceStatusTypes: {attendanceStatusTypeResult}" : attendanceStatusTypeResult);
            Debug.WriteLine(memberCategories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateMemberCategories: {memberCategoryResult}" : memberCategoryResult);
            Debug.WriteLine(targets.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateTargets: {targetResult}" : targetResult);
            Debug.WriteLine(userRoles.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateUserRoles: {userRoleResult}" : userRoleResult);
            Debug.WriteLine(weaponCategories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateWeaponCategories: {weaponCategoryResult}" : weaponCategoryResult);
            Debug.WriteLine(weaponTypes.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateWeaponTypes: {weaponTypeResult}" : weaponTypeResult);
            Debug.WriteLine(userTagTypes.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateUserTagTypes: {userTagTypeResult}" : userTagTypeResult);
            Debug.WriteLine(userTags.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateUserTags: {userTagResult}" : userTagResult);
            Debug.WriteLine(weapons.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateWeapons: {weaponResult}" : weaponResult);
            Debug.WriteLine(canteenItems.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateItems: {canteenItemResult}" : canteenItemResult);
            Debug.WriteLine(weaponsHandoutHistories.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateWeaponsHandoutHistory: {weaponsHandoutHistoryResult}" : weaponsHandoutHistoryResult);
            Debug.WriteLine(introduceeRegisters.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateIntroduceeRegisters: {introduceeRegisterResult}" : introduceeRegisterResult);
            Debug.WriteLine(sytarexTypes.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateSytarexTypes: {sytarexTypeResult}" : sytarexTypeResult);
            Debug.WriteLine(sytarexCards.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateSytarexCards: {sytarexCardResult}" : sytarexCardResult);
            Debug.WriteLine(sytarexResults.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] UpdateSytarexResults: {sytarexResultResult}" : sytarexResultResult);
            Debug.WriteLine(settings.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] SaveSettingsAsync: {settingResult}" : settingResult);
            Debug.WriteLine(userSettings.Count > 0 ? $"[SyncClient.SaveRemoteToLocal] SaveUserSettingsAsync: {userSettingResult}" : userSettingResult);
            // Reached only when no unguarded step threw; the returned true carries no information
            // about what the server answered for each type.
            return true;
        }

        /// <summary>
        /// This merges incoming SYTAREX types. A record missing locally is inserted. An existing one is
        /// replaced only when the incoming Time is strictly later, so with equal times the local
        /// copy stays. Both saves pass push: true.
        /// </summary>
        public async ValueTask SytarexTypes(SyncData syncData)
        {
            // Records are handled one at a time, so a duplicate id in the incoming list is
            // compared against the copy just saved: an equal Time is skipped and a later Time
            // overwrites it. A null sytarexTypes list throws when iterated.
            foreach (SytarexTypes sytarexType in syncData.sytarexTypes)
            {
                SytarexTypes? existSytarexType = await App.Engine.Database.GetSytarexTypes(sytarexType.SytarexTypeId);
                if (existSytarexType == null)
                {
                    await App.Engine.Database.SaveSytarexTypes(sytarexType, push: true);
                }
                else if (existSytarexType.Time < sytarexType.Time)
                {
                    await App.Engine.Database.SaveSytarexTypes(sytarexType, push: true);
                }
            }
        }

        /// <summary>
        /// This uses the same merge rule as SytarexTypes: insert when absent, overwrite only when
        /// remote Time is strictly newer, and save with push: true.
        /// </summary>
        public async ValueTask SytarexCards(SyncData syncData)
        {
            foreach (SytarexCards sytarexCard in syncData.sytarexCards)
            {
                // Records are matched by SytarexCardId. A card that exists locally with an equal
                // or later Time is left untouched.
                SytarexCards? existSytarexCard = await App.Engine.Database.GetSytarexCards(sytarexCard.SytarexCardId);
                if (existSytarexCard == null)
                {
                    await App.Engine.Database.SaveSytarexCards(sytarexCard, push: true);
                }
                else if (existSytarexCard.Time < sytarexCard.Time)
                {
                    await App.Engine.Database.SaveSytarexCards(sytarexCard, push: true);
                }
            }
        }
        /// <summary>
        /// Same merge rule as the two methods above, keyed by SytarexResultId: insert when absent,
        /// overwrite only when the incoming Time is strictly later. For example, local T1 and
        /// incoming T2 later than T1 overwrites, while equal times keep the local row. The save
        /// passes only the record, so the other parameters keep their defaults, unlike the false,
        /// true used on the outbound path.
        /// </summary>
        public async ValueTask SytarexResults(SyncData syncData)
        {
            foreach (var sytarexResult in syncData.sytarexResults)
            {
                var existSytarexResult = await App.Engine.Database.GetSytarexResults(sytarexResult.SytarexResultId);
                if (existSytarexResult == null)
                {
                    await App.Engine.Database.SaveSytarexResultsAsync(sytarexResult);
                }
                else if (existSytarexResult.Time < sytarexResult.Time)
                {
                    await App.Engine.Database.SaveSytarexResultsAsync(sytarexResult);
                }
            }
        }

        /// <summary>
        /// Settings are matched by SettingId with the same strictly-newer rule; SaveSettingAsync
        /// gets only the record, with no push flag.
        /// </summary>
        public async ValueTask Settings(SyncData syncData)
        {
            foreach (Setting setting in syncData.settings)
            {
                Setting? existSettingItem = await App.Engine.Database.GetSettingAsync(setting.SettingId);
                if (existSettingItem == null)
                {
                    await App.Engine.Database.SaveSettingAsync(setting);
                }
                else if (existSettingItem.Time < setting.Time)
                {
                    await App.Engine.Database.SaveSettingAsync(setting);
                }
            }
        }

        public async ValueTask UserSettings(SyncData syncData)
        {
            foreach (UserSettings userSetting in syncData.userSettings)
            {
                // The lookup key is the expression MemberId + '_' + SettingId, so a user setting
                // is found by the pair of member and setting rather than by a single id, and the
                // strictly-newer rule is applied per pair.
                UserSettings? existUserSettingItem = await App.Engine.Database.GetUserSettingAsync(userSetting.MemberId + '_' + userSetting.SettingId);
                if (existUserSettingItem == null)
                {
                    await App.Engine.Database.SaveUserSettingAsync(userSetting);
                }
                else if (existUserSettingItem.Time < userSetting.Time)
                {
                    await App.Engine.Database.SaveUserSettingAsync(userSetting);
                }
            }
        }
}
