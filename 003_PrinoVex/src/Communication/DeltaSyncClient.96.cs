/*
 * Brings the local database and a remote server into line in one pass, run as the async Sync
 * method of a client built on SyncClient. It first resets the current member context and runs a
 * series of rebuild and cleanup calls on App.Engine.Database, plus a larger static-data cleanup at
 * most once per calendar day unless forced. It then creates one SyncWithUpdateTime object per
 * table, all sharing the inherited _client and DeviceId, and queues a callback on each that names
 * a _client Set or Get call. Unless forced, a date check against the server decides whether more
 * Set callbacks or Get callbacks are queued. Push is then awaited, Pull is called, and the result
 * reports whether an exception reached the outer handler.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    /// <summary>
    /// DeltaSync client
    /// Uses to sync database data to the specified server to keep 2 databases up to date
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Make sync
        /// </summary>
        /// <param name="force">True = no datetime / hashing check, just sync</param>
        /// <returns>Sync success</returns>
        public async Task<bool> Sync(bool force = false)
        {
            // These three lists exist for the whole run; the wallet and sales lists are filled by
            // the database rebuild calls further down and then handed to their queues.
            List<MemberChangedDateResponse> recordsChangedList = new List<MemberChangedDateResponse>();
            List<WalletTransactionHistory> walletTransactionHistory = new List<WalletTransactionHistory>();
            List<SalesDataHistory> salesDataHistory = new List<SalesDataHistory>();
            // Cleared before any work starts, so it is already false even on runs that later fail
            // and return false.
            NeedsSync = false;

            try
            {
                // Resets the current member id and friendly name on the shared database object, so
                // the cleanup and rebuild calls that follow start with no member selected.
                App.Engine.Database.CurrentMemberId = 0;
                App.Engine.Database.CurrentMemberFriendlyName = "";

                // Rebuild wallet transaction history
                await App.Engine.Database.RebuildWalletTransactionHistory(force);
                // Clean up wallet records
                await App.Engine.Database.CleanUpWalletRecords(force);
                // Rebuild sales data history
                await App.Engine.Database.RebuildSalesDataHistory(force);
                // Clean up weapon records
                await App.Engine.Database.CleanUpWeaponRecords(force);
                // Clean up users in bct records
                await App.Engine.Database.CleanUpUsersInBct(force);
                // Clean up AccessTokens
                await App.Engine.Database.CleanUpAccessTokens(force);
                // Clean up UuidTokens
                await App.Engine.Database.CleanUpUuidTokens(force);
                // Clean up (default) Tags, AttendanceStatusTypes, MemberCategories, UserRoles

                Setting staticDataSetting = App.Engine.Database.GetSetting("last_static_data_refresh");

                // Static data is cleaned when force is set, when the stored value cannot be parsed
                // as a date, or when its date is not today. For example, a stored value from
                // yesterday at 23:00 checked today at 08:00 differs by date, so cleanup runs,
                // while a second check at 09:00 finds today's date and skips it.
                if (force || DateTime.TryParse(staticDataSetting.SettingValue, out DateTime last_static_data_refresh) == false || last_static_data_refresh.Date != DateTime.Now.Date)
                {
                    // Each cleanup call is awaited before the next one starts, so they run
                    // strictly one after another in this order.
                    await App.Engine.Database.CleanUpAccessRuleset();
                    await App.Engine.Database.CleanUpTags();
                    await App.Engine.Database.CleanUpTagTypes();
                    await App.Engine.Database.CleanUpAttendanceStatusTypes();
                    await App.Engine.Database.CleanUpMemberCategories();
                    await App.Engine.Database.CleanUpUserRoles();
                    await App.Engine.Database.CleanUpWeaponTypes();
                    await App.Engine.Database.CleanMembersInCategories();
                    await App.Engine.Database.CleanWeaponCategories();
                    await App.Engine.Database.CleanUpTargets();
                    await App.Engine.Database.CleanUpCalibers();
                    await App.Engine.Database.CleanUpCaliberTypes();
                    await App.Engine.Database.CleanUpMemberCategoryAmounts();
                    await App.Engine.Database.CleanUpAmmunitionCategories();
                    await App.Engine.Database.CleanUpAmmunition();
                    await App.Engine.Database.CleanUpAttendances();
                    await App.Engine.Database.CleanUpIntroduceeRegister();
                    await App.Engine.Database.CleanUpSytarexTypes();
                    await App.Engine.Database.CleanUpSytarexCards();
                    await App.Engine.Database.CleanUpSytarexResults();
                    await App.Engine.Database.CleanUpCanteenItems();
                    await App.Engine.Database.CleanUpCanteenItemTemplates();
                    // The timestamp is taken after every cleanup has finished, so it is only
                    // written when none of them threw.
                    last_static_data_refresh = DateTime.Now;
                    Console.WriteLine("generating static data");
                    // The value is stored with the default DateTime.ToString and read back with
                    // DateTime.TryParse, so both sides use the current culture's date format; a
                    // value that cannot be parsed makes the next run do the cleanup again.
                    App.Engine.Database.UpdateSetting("last_static_data_refresh", last_static_data_refresh.ToString());
                }
                else
                {
                    // Reached when the static data was already cleaned today and force is false.
                    Console.WriteLine("static data already processed");
                }

                // Every table gets its own SyncWithUpdateTime instance, all built with the same
                // flag, client and DeviceId. Attendances appear twice: this one and a second
                // instance created further down.
                SyncWithUpdateTime<AccessRuleset> accessRuleset = new SyncWithUpdateTime<AccessRuleset>(true, _client, DeviceId);
                SyncWithUpdateTime<UserTags> tagList = new SyncWithUpdateTime<UserTags>(true, _client, DeviceId);
                SyncWithUpdateTime<UserTagTypes> tagTypeList = new SyncWithUpdateTime<UserTagTypes>(true, _client, DeviceId);
                SyncWithUpdateTime<AttendanceStatusType> attendanceStatusTypeList = new SyncWithUpdateTime<AttendanceStatusType>(true, _client, DeviceId);
                SyncWithUpdateTime<MemberCategories> memberCategoryList = new SyncWithUpdateTime<MemberCategories>(true, _client, DeviceId);
                SyncWithUpdateTime<UserRoles> userRolesList = new SyncWithUpdateTime<UserRoles>(true, _client, DeviceId);
                SyncWithUpdateTime<WeaponTypes> weaponTypesList = new SyncWithUpdateTime<WeaponTypes>(true, _client, DeviceId);
                SyncWithUpdateTime<WeaponCategory> weaponCategoriesList = new SyncWithUpdateTime<WeaponCategory>(true, _client, DeviceId);
                SyncWithUpdateTime<Target> targetsList = new SyncWithUpdateTime<Target>(true, _client, DeviceId);
                SyncWithUpdateTime<Caliber> calibersList = new SyncWithUpdateTime<Caliber>(true, _client, DeviceId);
                SyncWithUpdateTime<CaliberTypes> caliberTypesList = new SyncWithUpdateTime<CaliberTypes>(true, _client, DeviceId);
                SyncWithUpdateTime<AmmunitionCategories> ammunitionCategoriesList = new SyncWithUpdateTime<AmmunitionCategories>(true, _client, DeviceId);
                SyncWithUpdateTime<Ammunition> ammunitionList = new SyncWithUpdateTime<Ammunition>(true, _client, DeviceId);
                SyncWithUpdateTime<Attendance> attendancesList = new SyncWithUpdateTime<Attendance>(true, _client, DeviceId);
                SyncWithUpdateTime<AttendanceHistory> attendancesHistoryList = new SyncWithUpdateTime<AttendanceHistory>(true, _client, DeviceId);
                SyncWithUpdateTime<IntroduceeRegister> introduceeRegisterList = new SyncWithUpdateTime<IntroduceeRegister>(true, _client, DeviceId);
                SyncWithUpdateTime<SytarexTypes> sytarexTypesList = new SyncWithUpdateTime<SytarexTypes>(true, _client, DeviceId);
                SyncWithUpdateTime<SytarexCards> sytarexCardsList = new SyncWithUpdateTime<SytarexCards>(true, _client, DeviceId);
                SyncWithUpdateTime<SytarexResults> sytarexResultsList = new SyncWithUpdateTime<SytarexResults>(true, _client, DeviceId);
                SyncWithUpdateTime<Setting> settingsList = new SyncWithUpdateTime<Setting>(true, _client, DeviceId);
                SyncWithUpdateTime<UserSettings> userSettingsList = new SyncWithUpdateTime<UserSettings>(true, _client, DeviceId);
                SyncWithUpdateTime<WeaponsHandoutHistory> weaponsHandoutHistoryList = new SyncWithUpdateTime<WeaponsHandoutHistory>(true, _client, DeviceId);
                SyncWithUpdateTime<CanteenItems> canteenItemsList = new SyncWithUpdateTime<CanteenItems>(true, _client, DeviceId);
                SyncWithUpdateTime<CanteenItemTemplates> canteenItemTemplatesList = new SyncWithUpdateTime<CanteenItemTemplates>(true, _client, DeviceId);
                SyncWithUpdateTime<WalletTransactionHistory> walletTransactionHistoryList = new SyncWithUpdateTime<WalletTransactionHistory>(true, _client, DeviceId);
                SyncWithUpdateTime<SalesDataHistory> salesDataHistoryList = new SyncWithUpdateTime<SalesDataHistory>(true, _client, DeviceId);

                // Each call pairs an empty list with a lambda that forwards the table's data to
                // the matching _client Set method. These same objects receive further
                // AddTableToQueue calls below, in the server-date branches and again just before
                // Push.
                accessRuleset.AddTableToQueue(new List<AccessRuleset>(), x => _client.SetAccessRuleset(x));
                // Unlike the access ruleset and sales data calls, this and most later calls pass
                // false as the third argument.
                tagList.AddTableToQueue(new List<UserTags>(), x => _client.SetUserTags(x), false);
                tagTypeList.AddTableToQueue(new List<UserTagTypes>(), x => _client.SetUserTagTypes(x), false);
                attendanceStatusTypeList.AddTableToQueue(new List<AttendanceStatusType>(), x => _client.SetAttendanceStatusTypes(x), false);
                memberCategoryList.AddTableToQueue(new List<MemberCategories>(), x => _client.SetMemberCategories(x), false);
                userRolesList.AddTableToQueue(new List<UserRoles>(), x => _client.SetUserRoles(x), false);
                weaponTypesList.AddTableToQueue(new List<WeaponTypes>(), x => _client.SetWeaponTypes(x), false);
                weaponCategoriesList.AddTableToQueue(new List<WeaponCategory>(), x => _client.SetWeaponCategories(x), false);
                targetsList.AddTableToQueue(new List<Target>(), x => _client.SetTargets(x), false);
                calibersList.AddTableToQueue(new List<Caliber>(), x => _client.SetCalibers(x), false);
                caliberTypesList.AddTableToQueue(new List<CaliberTypes>(), x => _client.SetCaliberTypes(x), false);
                ammunitionCategoriesList.AddTableToQueue(new List<AmmunitionCategories>(), x => _client.SetAmmunitionCategories(x), false);
                ammunitionList.AddTableToQueue(new List<Ammunition>(), x => _client.SetAmmunition(x), false);
                introduceeRegisterList.AddTableToQueue(new List<IntroduceeRegister>(), x => _client.SetIntroduceeRegister(x), false);
                sytarexTypesList.AddTableToQueue(new List<SytarexTypes>(), x => _client.SetSytarexTypes(x), false);
                sytarexCardsList.AddTableToQueue(new List<SytarexCards>(), x => _client.SetSytarexCards(x), false);
                sytarexResultsList.AddTableToQueue(new List<SytarexResults>(), x => _client.SetSytarexResults(x), false);
                settingsList.AddTableToQueue(new List<Setting>(), x => _client.SetSettings(x), false);
                userSettingsList.AddTableToQueue(new List<UserSettings>(), x => _client.SetUserSettings(x), false);
                // Fills the walletTransactionHistory list declared at the top. That same list
                // instance is passed into the rebuild and the queue again if the server turns out
                // to be older.
                await App.Engine.Database.RebuildWalletTransactionHistory(walletTransactionHistory, true);
                walletTransactionHistoryList.AddTableToQueue(walletTransactionHistory, x => _client.SetWalletTransactionHistory(x), false);
                await App.Engine.Database.RebuildSalesDataHistory(salesDataHistory, true);
                // Like the access ruleset call, this one leaves the third AddTableToQueue argument
                // at its default.
                salesDataHistoryList.AddTableToQueue(salesDataHistory, x => _client.SetSalesData(x));
                attendancesList.AddTableToQueue(new List<Attendance>(), x => _client.SetAttendances(x), false);

                // With force set, no server date check is made, so only the Set callbacks queued
                // above and just before Push are used.
                if (force == false)
                {
                    try
                    {
                        // The request carries the settings table's LastChange formatted with
                        // DbFormat; an unset value is sent as DateTime.MinValue in the same
                        // format. It also names the row whose "key" field equals
                        // "use_decimal_separator_from_client" and the value "true".
                        IsNewerRecordResponse serverOlder = await _client.IsNewerRecord(new CheckChangedDateRequest<Setting>
                        {
                            LastChangedAt = settingsList.LastChange != DateTime.MinValue ? settingsList.LastChange.ToString(App.Engine.Client.DbFormat) : DateTime.MinValue.ToString(App.Engine.Client.DbFormat),
                            FieldName = "key",
                            PrimaryKey = "use_decimal_separator_from_client",
                            Value = "true"
                        });

                        // IsOlder decides which way data goes for the tables queued below: when
                        // true, the server is sent local data through Set calls; when false, Get
                        // calls are queued so the server's data is fetched instead.
                        if (serverOlder.IsOlder)
                        {
                            // Sets MergeTo to "uuid_token" on three objects that get no
                            // AddTableToQueue call anywhere in this method.
                            weaponsHandoutHistoryList.MergeTo = "uuid_token";
                            canteenItemsList.MergeTo = "uuid_token";
                            canteenItemTemplatesList.MergeTo = "uuid_token";
                            // Queues a second round of Set callbacks on the same objects used
                            // before, mirroring the first block.
                            accessRuleset.AddTableToQueue(new List<AccessRuleset>(), x => _client.SetAccessRuleset(x));
                            tagList.AddTableToQueue(new List<UserTags>(), x => _client.SetUserTags(x), false);
                            tagTypeList.AddTableToQueue(new List<UserTagTypes>(), x => _client.SetUserTagTypes(x), false);
                            attendanceStatusTypeList.AddTableToQueue(new List<AttendanceStatusType>(), x => _client.SetAttendanceStatusTypes(x), false);
                            memberCategoryList.AddTableToQueue(new List<MemberCategories>(), x => _client.SetMemberCategories(x), false);
                            userRolesList.AddTableToQueue(new List<UserRoles>(), x => _client.SetUserRoles(x), false);
                            weaponTypesList.AddTableToQueue(new List<WeaponTypes>(), x => _client.SetWeaponTypes(x), false);
                            weaponCategoriesList.AddTableToQueue(new List<WeaponCategory>(), x => _client.SetWeaponCategories(x), false);
                            targetsList.AddTableToQueue(new List<Target>(), x => _client.SetTargets(x), false);
                            calibersList.AddTableToQueue(new List<Caliber>(), x => _client.SetCalibers(x), false);
                            caliberTypesList.AddTableToQueue(new List<CaliberTypes>(), x => _client.SetCaliberTypes(x), false);
                            ammunitionCategoriesList.AddTableToQueue(new List<AmmunitionCategories>(), x => _client.SetAmmunitionCategories(x), false);
                            ammunitionList.AddTableToQueue(new List<Ammunition>(), x => _client.SetAmmunition(x), false);
                            introduceeRegisterList.AddTableToQueue(new List<IntroduceeRegister>(), x => _client.SetIntroduceeRegister(x), false);
                            sytarexTypesList.AddTableToQueue(new List<SytarexTypes>(), x => _client.SetSytarexTypes(x), false);
                            sytarexCardsList.AddTableToQueue(new List<SytarexCards>(), x => _client.SetSytarexCards(x), false);
                            sytarexResultsList.AddTableToQueue(new List<SytarexResults>(), x => _client.SetSytarexResults(x), false);
                            settingsList.AddTableToQueue(new List<Setting>(), x => _client.SetSettings(x), false);
                            userSettingsList.AddTableToQueue(new List<UserSettings>(), x => _client.SetUserSettings(x), false);
                            // Runs the wallet rebuild again into the list that was already filled
                            // and queued earlier, then queues it once more.
                            await App.Engine.Database.RebuildWalletTransactionHistory(walletTransactionHistory, true);
                            walletTransactionHistoryList.AddTableToQueue(walletTransactionHistory, x => _client.SetWalletTransactionHistory(x), false);
                            await App.Engine.Database.RebuildSalesDataHistory(salesDataHistory, true);
                            salesDataHistoryList.AddTableToQueue(salesDataHistory, x => _client.SetSalesData(x));
                        }
                        else
                        {
                            // Here each table instead gets a callback to the matching _client Get
                            // method. Wallet and sales history get nothing in this branch.
                            accessRuleset.AddTableToQueue(new List<AccessRuleset>(), x => _client.GetAccessRuleset(x));
                            tagList.AddTableToQueue(new List<UserTags>(), x => _client.GetUserTags(x), false);
                            tagTypeList.AddTableToQueue(new List<UserTagTypes>(), x => _client.GetUserTagTypes(x), false);
                            attendanceStatusTypeList.AddTableToQueue(new List<AttendanceStatusType>(), x => _client.GetAttendanceStatusTypes(x), false);
                            memberCategoryList.AddTableToQueue(new List<MemberCategories>(), x => _client.GetMemberCategories(x), false);
                            userRolesList.AddTableToQueue(new List<UserRoles>(), x => _client.GetUserRoles(x), false);
                            weaponTypesList.AddTableToQueue(new List<WeaponTypes>(), x => _client.GetWeaponTypes(x), false);
                            weaponCategoriesList.AddTableToQueue(new List<WeaponCategory>(), x => _client.GetWeaponCategories(x), false);
                            targetsList.AddTableToQueue(new List<Target>(), x => _client.GetTargets(x), false);
                            calibersList.AddTableToQueue(new List<Caliber>(), x => _client.GetCalibers(x), false);
                            caliberTypesList.AddTableToQueue(new List<CaliberTypes>(), x => _client.GetCaliberTypes(x), false);
                            ammunitionCategoriesList.AddTableToQueue(new List<AmmunitionCategories>(), x => _client.GetAmmunitionCategories(x), false);
                            ammunitionList.AddTableToQueue(new List<Ammunition>(), x => _client.GetAmmunition(x), false);
                            introduceeRegisterList.AddTableToQueue(new List<IntroduceeRegister>(), x => _client.GetIntroduceeRegister(x), false);
                            sytarexTypesList.AddTableToQueue(new List<SytarexTypes>(), x => _client.GetSytarexTypes(x), false);
                            sytarexCardsList.AddTableToQueue(new List<SytarexCards>(), x => _client.GetSytarexCards(x), false);
                            sytarexResultsList.AddTableToQueue(new List<SytarexResults>(), x => _client.GetSytarexResults(x), false);
                            settingsList.AddTableToQueue(new List<Setting>(), x => _client.GetSettings(x), false);
                            userSettingsList.AddTableToQueue(new List<UserSettings>(), x => _client.GetUserSettings(x), false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure during the date check or the queueing is reported here and
                        // does not stop the sync. Push and Pull still run with whatever was queued
                        // before the exception.
                        App.Engine.Client.HandleException(ex, TAG + "/DeltaSyncClient^1");
                    }
                }

                // A second Attendance instance, separate from attendancesList, so the
                // SetAttendancesLeft callback has its own queue.
                SyncWithUpdateTime<Attendance> attendancesLeftList = new SyncWithUpdateTime<Attendance>(true, _client, DeviceId);
                attendancesLeftList.AddTableToQueue(new List<Attendance>(), x => _client.SetAttendancesLeft(x), false);
                // Copies attendancesList's current PullTableUpTo, which at this point is whatever
                // its constructor and AddTableToQueue calls left it at.
                attendancesLeftList.PullTableUpTo = attendancesList.PullTableUpTo;
                // These Set callbacks are added whatever the earlier branch did, so calibers,
                // access ruleset, tags, tag types, attendance status types, member categories,
                // user roles, weapon types and weapon categories all end with a Set entry queued
                // after any Get entry.
                calibersList.AddTableToQueue(new List<Caliber>(), x => _client.SetCalibers(x), false);
                accessRuleset.AddTableToQueue(new List<AccessRuleset>(), x => _client.SetAccessRuleset(x));
                tagList.AddTableToQueue(new List<UserTags>(), x => _client.SetUserTags(x), false);
                tagTypeList.AddTableToQueue(new List<UserTagTypes>(), x => _client.SetUserTagTypes(x), false);
                attendanceStatusTypeList.AddTableToQueue(new List<AttendanceStatusType>(), x => _client.SetAttendanceStatusTypes(x), false);
                memberCategoryList.AddTableToQueue(new List<MemberCategories>(), x => _client.SetMemberCategories(x), false);
                userRolesList.AddTableToQueue(new List<UserRoles>(), x => _client.SetUserRoles(x), false);
                weaponTypesList.AddTableToQueue(new List<WeaponTypes>(), x => _client.SetWeaponTypes(x), false);
                weaponCategoriesList.AddTableToQueue(new List<WeaponCategory>(), x => _client.SetWeaponCategories(x), false);

                // Push is awaited, so Pull below starts only after the push has finished or
                // thrown; an exception from Push skips Pull and goes to the outer catch.
                await Push();

                // Pull is called without await, and true is returned once the call comes back.
                Pull();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the member reset, the rebuild and cleanup calls, the queueing
                // outside the inner try, or Push ends up here and makes the method return false.
                // NeedsSync stays false in that case.
                App.Engine.Client.HandleException(ex, TAG + "/DeltaSyncClient^15");
                return false;
            }
        }
    }
}
