/*
 * Pulls changed records from a remote service and stores them locally, one data category at a
 * time. The single async method first asks the base class for change dates. If there are any, it
 * builds one request object that carries the access token and the first date. It then reuses that
 * object for 26 category posts, changing only the action name between them. Each successful reply
 * is read as a JSON list and passed record by record to save helpers. Members, attendance and
 * weapons have their own handlers, and a weapon save can trigger an extra handover query. A failed
 * reply skips only its category, while an exception ends the run and is reported and rethrown.
 */
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Responses;
using PrinoVex.Database.Models;
using PrinoVex.Logging;
using Newtonsoft.Json;

using System.Diagnostics;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Sync client that relies on its SyncClient base for the change-date lookup, the synchronous
    /// Post call and the per-record save helpers used below.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs one delta pass. Requests go out strictly one after another, since Post is not
        /// awaited and each category's records are saved before the next request is sent. The
        /// method returns nothing; its effects are the local saves and any reports sent to
        /// ErrorHandler.
        /// </summary>
        private async Task GetMemberChanges()
        {
            try
            {
                // Both settings are read once per pass and used for every request below, so a
                // change to either takes effect only on the next call.
                var serviceBaseUrl = SettingsHelper.GetSetting(nameof(CommonSetting.ServiceBaseUrl));
                var serviceaccesstoken = SettingsHelper.GetSetting(nameof(CommonSetting.ServiceAccessToken));

                // The base class decides whether anything newer exists for the members table. Its
                // list of dates is the only gate for the whole pass. Every later category is
                // fetched only when this list has at least one entry.
                List<DateTime>? dates = await base.IsNewerRecord<MemberChangedDateResponse>(nameof(Members));

                // A null list and an empty list are treated the same way. In both cases no request
                // is sent and only the debug line in the else branch runs.
                if (dates != null && dates.Count > 0)
                {
                    // The same request object is reused for every category, so MemberChangeVersion
                    // and AppAccessToken stay fixed for the whole pass. Only the first date is
                    // sent; for example, with dates [d1, d2], every request carries d1 and d2 is
                    // not used here.
                    SendRequest req = new("members")
                    {
                        Action = "check_member_changes",
                        AppAccessToken = serviceaccesstoken!,
                        MemberChangeVersion = dates.First()
                    };

                    // Post returns a response object rather than throwing on failure. The code
                    // below checks http.Success and skips the category when it is false.
                    HttpResponse http = Post(req, serviceBaseUrl!);

                    List<MemberChangedDateResponse>? recs;

                    if (http.Success)
                    {
                        // The reply body must be a JSON array of member change entries. A body
                        // that is not valid JSON for this shape makes Newtonsoft throw, which ends
                        // the pass through the catch block.
                        recs = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(http.Data);
                        if (recs != null)
                        {
                            // Member changes go to a dedicated handler instead of
                            // SaveRecordIfNewerThan, and it receives the whole list at once rather
                            // than one record at a time.
                            await MemberChanged(recs);
                        }
                    }


                    // Only Action is changed before each new post. Every field set earlier on req
                    // is sent again unchanged.
                    req.Action = "check_attendance_changes";

                    http = Post(req, serviceBaseUrl!);

                    List<Attendance>? attendances;
                    if (http.Success)
                    {
                        attendances = JsonConvert.DeserializeObject<List<Attendance>>(http.Data);
                        if (attendances != null)
                        {
                            // Attendance, like members, is handed over as a whole list to its own
                            // handler.
                            await AttendanceChanged(attendances);
                        }
                    }

                    // Categories from calibers onward follow one pattern: post, check Success,
                    // deserialize a typed list, and skip a null result. Each record then goes to
                    // SaveRecordIfNewerThan, whose name indicates it writes a record only when it
                    // is newer than the stored copy.
                    req.Action = "check_caliber_changes";

                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<Caliber>? caliber = JsonConvert.DeserializeObject<List<Caliber>>(http.Data);
                        if (caliber != null)
                        {
                            foreach (var c in caliber)
                            {
                                // Records are saved one by one and each save is awaited. An
                                // exception here stops the loop, and every category after it is
                                // not fetched in this pass.
                                await SaveRecordIfNewerThan(c);
                            }
                        }
                    }

                    req.Action = "check_caliber_types_changes";

                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<CaliberTypes>? caliber = JsonConvert.DeserializeObject<List<CaliberTypes>>(http.Data);
                        if (caliber != null)
                        {
                            foreach (var c in caliber)
                            {
                                await SaveRecordIfNewerThan(c);
                            }
                        }
                    }

                    // Ammunition categories are requested before the ammunition records
                    // themselves, and calibers and caliber types come before both.
                    req.Action = "check_ammunition_categories_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<AmmunitionCategories>? categories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(http.Data);
                        if (categories != null)
                        {
                            foreach (var ammoCategory in categories)
                            {
                                await SaveRecordIfNewerThan(ammoCategory);
                            }
                        }
                    }

                    req.Action = "check_ammunition_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<Ammunition>? ammo = JsonConvert.DeserializeObject<List<Ammunition>>(http.Data);
                        if (ammo != null)
                        {
                            foreach (var ammoRecord in ammo)
                            {
                                await SaveRecordIfNewerThan(ammoRecord);
                            }
                        }
                    }


                    // Wallet transaction history follows the standard post, deserialize and
                    // per-record save steps used for the other plain categories.
                    req.Action = "check_wallet_transactionhistory_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<WalletTransactionHistory>? walletTransactionHistories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(http.Data);
                        if (walletTransactionHistories != null)
                        {
                            foreach (var transaction in walletTransactionHistories)
                            {
                                await SaveRecordIfNewerThan(transaction);
                            }
                        }
                    }

                    // Sales history is saved record by record in the order the service returns it.
                    req.Action = "check_sales_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<SalesDataHistory>? salesTransactionHistories = JsonConvert.DeserializeObject<List<SalesDataHistory>>(http.Data);
                        if (salesTransactionHistories != null)
                        {
                            foreach (var salesData in salesTransactionHistories)
                            {
                                await SaveRecordIfNewerThan(salesData);
                            }
                        }
                    }

                    // Attendance history is requested only after the attendance list above has
                    // already been handled.
                    req.Action = "check_attendance_history_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<AttendanceHistory>? attendanceHistories = JsonConvert.DeserializeObject<List<AttendanceHistory>>(http.Data);
                        if (attendanceHistories != null)
                        {
                            foreach (var attendanceHistory in attendanceHistories)
                            {
                                await SaveRecordIfNewerThan(attendanceHistory);
                            }
                        }
                    }

                    req.Action = "check_attendance_status_types_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<AttendanceStatusType>? attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(http.Data);
                        if (attendanceStatusTypes != null)
                        {
                            foreach (var attendanceStatusType in attendanceStatusTypes)
                            {
                                await SaveRecordIfNewerThan(attendanceStatusType);
                            }
                        }
                    }

                    req.Action = "check_member_categories_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<MemberCategories>? memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(http.Data);
                        if (memberCategories != null)
                        {
                            foreach (var memberCategory in memberCategories)
                            {
                                await SaveRecordIfNewerThan(memberCategory);
                            }
                        }
                    }

                    // Target records use the same generic save as the other plain categories.
                    req.Action = "check_target_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<Target>? targets = JsonConvert.DeserializeObject<List<Target>>(http.Data);
                        if (targets != null)
                        {
                            foreach (var target in targets)
                            {
                                await SaveRecordIfNewerThan(target);
                            }
                        }
                    }

                    req.Action = "check_userroles_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<UserRoles>? userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(http.Data);
                        if (userRoles != null)
                        {
                            foreach (var userRole in userRoles)
                            {
                                await SaveRecordIfNewerThan(userRole);
                            }
                        }
                    }

                    // Weapon categories and weapon types are fetched before the weapons
                    // themselves.
                    req.Action = "check_weapon_categories_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<WeaponCategory>? weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(http.Data);
                        if (weaponCategories != null)
                        {
                            foreach (var weaponCategory in weaponCategories)
                            {
                                await SaveRecordIfNewerThan(weaponCategory);
                            }
                        }
                    }

                    req.Action = "check_weapon_types_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<WeaponTypes>? weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(http.Data);
                        if (weaponTypes != null)
                        {
                            foreach (var weaponType in weaponTypes)
                            {
                                await SaveRecordIfNewerThan(weaponType);
                            }
                        }
                    }

                    req.Action = "check_user_tag_types_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<UserTagTypes>? userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(http.Data);
                        if (userTagTypes != null)
                        {
                            foreach (var userTagType in userTagTypes)
                            {
                                await SaveRecordIfNewerThan(userTagType);
                            }
                        }
                    }

                    req.Action = "check_user_tags_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<UserTags>? userTags = JsonConvert.DeserializeObject<List<UserTags>>(http.Data);
                        if (userTags != null)
                        {
                            foreach (var userTag in userTags)
                            {
                                await SaveRecordIfNewerThan(userTag);
                            }
                        }
                    }

                    // Weapons are the one category whose save result can lead to further requests
                    // inside the loop.
                    req.Action = "check_weapons_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<Weapons>? weapons = JsonConvert.DeserializeObject<List<Weapons>>(http.Data);
                        if (weapons != null)
                        {
                            foreach (var weapon in weapons)
                            {
                                // This weapon-specific save returns a response object instead of
                                // nothing. Its ItemHandoverRequired flag decides whether the
                                // service is asked again about this weapon.
                                SaveWeaponResponse response = await this.SaveWeaponIfNewerThanAndRequireItemHandover(weapon);
                                if (response.ItemHandoverRequired)
                                {
                                    // Action and RequestObject on the shared request are both
                                    // overwritten here. The next category sets Action again before
                                    // it posts.
                                    req.Action = "check_item_handover_required";
                                    // The weapon's Id becomes the request payload, so the service
                                    // can answer for this one weapon.
                                    req.RequestObject = weapon.Id;

                                    // The reply replaces http, but the weapons list was already
                                    // deserialized. The loop keeps going over the remaining
                                    // weapons whatever this call returns.
                                    http = Post(req, serviceBaseUrl!);
                                    // bool.TryParse accepts only "True" or "False" (any case,
                                    // surrounding whitespace ignored). A failed request or any
                                    // other body counts as no pending handover, so the rest of
                                    // the weapons and every later category are still fetched.
                                    bool required = http.Success && bool.TryParse(http.Data, out bool parsedRequired) && parsedRequired;

                                    if (required)
                                    {
                                        // A pending handover is reported through ErrorHandler with
                                        // the weapon id in the message rather than by throwing
                                        // here.
                                        ErrorHandler.Handle("A Handover is pending for weapon id " + weapon.Id + "!");
                                    }
                                }
                            }
                        }
                    }


                    // Canteen items go back to the generic per-record save.
                    req.Action = "check_canteen_items_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<CanteenItems>? items = JsonConvert.DeserializeObject<List<CanteenItems>>(http.Data);
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                await SaveRecordIfNewerThan(item);
                            }
                        }
                    }


                    List<WeaponsHandoutHistory>? handoutHistories;

                    // Handout history goes through its own save method, which returns a response
                    // object.
                    req.Action = "check_weapons_handout_history_items_changes";
                    http = Post(req, serviceBaseUrl!);
                    if (http.Success)
                    {
                        handoutHistories = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(http.Data);
                        if (handoutHistories != null)
                        {
                            foreach (var history in handoutHistories)
                            {
                                // The returned response is assigned but not read. Each history
                                // record is still awaited before the next one is saved.
                                SaveWeaponHandoutHistoryResponse response = await this.SaveWeaponHandoutHistoryIfNewerThan(history);
                            }
                        }
                    }

                    // Introducee register entries follow the standard post, deserialize and save
                    // steps.
                    req.Action = "check_introducee_register_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<IntroduceeRegister>? introduceesRegister = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(http.Data);
                        if (introduceesRegister != null)
                        {
                            foreach (var introduceeRegister in introduceesRegister)
                            {
                                await SaveRecordIfNewerThan(introduceeRegister);
                            }
                        }
                    }

                    // The three Sytarex categories are requested in a fixed order: types, then
                    // cards, then results.
                    req.Action = "check_sytarex_types_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<SytarexTypes>? icctypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(http.Data);
                        if (icctypes != null)
                        {
                            foreach (var icctype in icctypes)
                            {
                                await SaveRecordIfNewerThan(icctype);
                            }
                        }
                    }

                    req.Action = "check_sytarex_cards_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<SytarexCards>? icccards = JsonConvert.DeserializeObject<List<SytarexCards>>(http.Data);
                        if (icccards != null)
                        {
                            foreach (var icccard in icccards)
                            {
                                await SaveRecordIfNewerThan(icccard);
                            }
                        }
                    }

                    req.Action = "check_sytarex_results_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<SytarexResults>? iccresults = JsonConvert.DeserializeObject<List<SytarexResults>>(http.Data);
                        if (iccresults != null)
                        {
                            foreach (var iccresult in iccresults)
                            {
                                await SaveRecordIfNewerThan(iccresult);
                            }
                        }
                    }

                    // Settings come near the end of the pass. The URL and token read at the start
                    // are not read again in this call, so a change to them in these records takes
                    // effect only on the next call.
                    req.Action = "check_settings_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<Setting>? settings = JsonConvert.DeserializeObject<List<Setting>>(http.Data);
                        if (settings != null)
                        {
                            foreach (var setting in settings)
                            {
                                await SaveRecordIfNewerThan(setting);
                            }
                        }
                    }

                    // User settings are the last category. Once they are handled, the method
                    // returns without a separate completion step.
                    req.Action = "check_user_settings_changes";
                    http = Post(req, serviceBaseUrl!);

                    if (http.Success)
                    {
                        List<UserSettings>? userSettings = JsonConvert.DeserializeObject<List<UserSettings>>(http.Data);
                        if (userSettings != null)
                        {
                            foreach (var userSetting in userSettings)
                            {
                                await SaveRecordIfNewerThan(userSetting);
                            }
                        }
                    }
                }
                else
                {
                    // Writes the configured delay to the debug output only. The delay value is
                    // read here, and nothing in this method waits or schedules on it.
                    Debug.WriteLine("Next Sync in: " + SettingsHelper.GetSetting(nameof(CommonSetting.DefaultSyncDelayClient)) + " minutes.");
                }

            }
            catch (Exception exception)
            {
                // Any exception from a post, a deserialization or a save is reported first, so the
                // failure is recorded even if the caller handles it quietly.
                ErrorHandler.Handle(exception);
                // A bare throw rethrows the same exception with its original stack trace. The
                // caller sees the failure, and the categories after the failing step are not
                // fetched in this pass.
                throw;
            }
        }
    }
}
