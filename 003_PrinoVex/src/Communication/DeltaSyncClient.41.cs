/*
 * Fetches reference and history data from the server and merges it into the static dictionaries on
 * Database.Database. Each loader builds a WebRequestObject for one RequestResources value, awaits
 * SendRequestAsync with the shared cancel_token, and deserializes the payload as a JSON list with
 * Newtonsoft.Json. It then upserts the items by id while holding a lock on the target dictionary,
 * and four loaders first decode a Base64 payload. Entries missing from a response are never
 * removed, so repeated calls refresh and extend the cache rather than replace it. None of these
 * methods calls another, so the caller sets the order; failures are logged and swallowed, and only
 * getApplicationEvidence reports success as a bool.
 */
using System.Text;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Dependencies;
using MauiAppCustomNotification;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Every request in this class passes the same cancel_token.Token, so one cancellation reaches
/// whichever loaders are awaiting at that moment. Each loader writes to a dictionary of its own,
/// except that getApplicationEvidence and HandleLatestMessageSettings fill member-keyed structures.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Copies per-member change-date records into Database.Database.MemberChangedDates, keyed by
    /// member_id. It returns false when the request yields null or anything throws, and true
    /// otherwise. An empty list from the server still returns true after zero iterations and logs
    /// "0 application evidences loaded."
    /// </summary>
    private async Task<bool> getApplicationEvidence()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.ApplicationEvidence
            };

            // The generic SendRequestAsync hands back the deserialized list directly, so unlike
            // the other loaders there is no ObsalioResponse.Data string to parse here.
            List<MemberChangedDateResponse>? latest_db_check =
                await this.SendRequestAsync<List<MemberChangedDateResponse>>(request, cancel_token.Token);

            // A null list is the failure path. It logs in red, may show a popup, and returns false
            // without touching MemberChangedDates, so the stored entries stay as they were.
            if (latest_db_check == null)
            {
                Logger.Write("Could not load application evidence.", ConsoleColor.Red);
                // The popup is skipped when the default_messages preference string already
                // contains this message key. The same key is passed to
                // LocalizationManager.Localize for the popup text.
                if (!SecurePreferences.Default.GetString("default_messages", "").Contains("createde_losecheck_232"))
                    await PopupManager.PushMessage(CustomStrings.Database_load_error,
                        LocalizationManager.Localize("createde_losecheck_232"));
                return false;
            }

            // Records are applied in server order, so two records with the same member_id leave
            // the later record's values in the stored entry.
            foreach (MemberChangedDateResponse changed_date in latest_db_check)
            {
                Logger.Write("Found changed: " + JsonConvert.SerializeObject(changed_date));
                // A MemberChangedDate is created only when the member_id is not yet stored.
                // Otherwise the existing instance is kept and its fields are overwritten in place,
                // so any code holding a reference to it sees the new values.
                if (!Database.Database.MemberChangedDates.ContainsKey(changed_date.member_id))
                    Database.Database.MemberChangedDates.Add(changed_date.member_id, new MemberChangedDate());
                // member_id is written as well, so a freshly created MemberChangedDate carries its
                // own key alongside the other copied fields.
                Database.Database.MemberChangedDates[changed_date.member_id].member_id = changed_date.member_id;
                Database.Database.MemberChangedDates[changed_date.member_id].member_serverid =
                    changed_date.member_serverid;
                Database.Database.MemberChangedDates[changed_date.member_id].attendance_collection_changedate =
                    changed_date.attendance_collection_changedate;
                Database.Database.MemberChangedDates[changed_date.member_id].member_changedate_at_time_of_attendance =
                    changed_date.member_changedate_at_time_of_attendance;
                Database.Database.MemberChangedDates[changed_date.member_id].member_changedate =
                    changed_date.member_changedate;
                Database.Database.MemberChangedDates[changed_date.member_id].member_identifier =
                    changed_date.member_identifier;
                Database.Database.MemberChangedDates[changed_date.member_id].member_surename =
                    changed_date.member_surename;
                Database.Database.MemberChangedDates[changed_date.member_id].member_lastname =
                    changed_date.member_lastname;
                Database.Database.MemberChangedDates[changed_date.member_id].member_isAnonymous =
                    changed_date.member_isAnonymous;
                Database.Database.MemberChangedDates[changed_date.member_id].sale_collection_changedate =
                    changed_date.sale_collection_changedate;
                Database.Database.MemberChangedDates[changed_date.member_id].sale_collection_changedate_at_time_of_attendance =
                    changed_date.sale_collection_changedate_at_time_of_attendance;
                Database.Database.MemberChangedDates[changed_date.member_id].wallet_collection_changedate =
                    changed_date.wallet_collection_changedate;
                Database.Database.MemberChangedDates[changed_date.member_id].wallet_collection_changedate_at_time_of_attendance =
                    changed_date.wallet_collection_changedate_at_time_of_attendance;
            }

            // The count is records received, not distinct members. For example, three records
            // covering two member_ids logs 3 even though only two dictionary entries exist.
            Logger.Write(latest_db_check.Count.ToString() + " application evidences loaded.");
            return true;
        }
        catch (Exception err)
        {
            // Any exception from the request or the copy loop ends here as false. Members already
            // copied before the throw keep their updated values, because nothing is rolled back.
            Logger.Write("Couldn't load application evidence: " + err.Message, ConsoleColor.Red);
            Logger.Write(err.ToString(), ConsoleColor.Red);
            return false;
        }
    }

    /// <summary>
    /// Merges attendance records into LoadedAttendances, keyed by attendance_id. The outer try
    /// covers the request and logs only the message. The inner try covers deserialization and
    /// merging and also logs the full exception text.
    /// </summary>
    private async Task getLatestLoadedAttendanceCollection()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.AttendanceCollection
            };
            ObsalioResponse response = await SendRequestAsync(request, cancel_token.Token);
            // A null response returns without any log line, so a failed fetch leaves
            // LoadedAttendances untouched and is silent at this level.
            if (response == null) return;

            try
            {
                Logger.Write("Starting processing attendance collections...");
                // The ?? fallback turns a JSON null payload into an empty list, so the loop runs
                // zero times. Malformed JSON throws instead and lands in the inner catch before
                // the lock is taken, so the dictionary is left unchanged.
                List<Attendance> att_list = JsonConvert.DeserializeObject<List<Attendance>>(response.Data) ??
                                            new List<Attendance>();
                // TotalPages is only written to the log; this method sends a single request and
                // does not fetch further pages.
                Logger.Write($"Processing: " + att_list.Count + " attendance collections +" + response.TotalPages + "+");
                // The lock is taken on the dictionary instance itself and held for the whole
                // merge. Other code only excludes this loop if it locks on the same object.
                lock (Database.Database.LoadedAttendances)
                {
                    foreach (Attendance att in att_list)
                    {
                        // Null elements inside the JSON array are skipped with a log line instead
                        // of throwing on att.attendance_id.
                        if (att != null)
                        {
                            // This is an upsert. For example, if ids 5 and 7 are stored and the
                            // response holds 7 and 9, afterwards 5 is kept, 7 is replaced by the
                            // new object and 9 is added.
                            if (Database.Database.LoadedAttendances.ContainsKey(att.attendance_id))
                                Database.Database.LoadedAttendances[att.attendance_id] = att;
                            else Database.Database.LoadedAttendances.Add(att.attendance_id, att);
                        }
                        else Logger.Write("Attendance is null ... skipping");
                    }
                }
            
                Logger.Write(att_list.Count + " attendance collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load attendance collections: " + err.Message, ConsoleColor.Red);
                Logger.Write(err.ToString(), ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest attendance collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Stores one AttendanceHistory per member in LoadedAttendanceHistory. The key is member_id
    /// rather than an id of the history record, and the same two-level try layout as the attendance
    /// loader is used.
    /// </summary>
    private async Task LoadLatestAttendanceHistory()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.AttendanceHistory
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // A JSON null payload becomes an empty list here, so the count logged below is 0
                // and the dictionary is not changed.
                List<AttendanceHistory> att_list = JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data) ??
                                                   new List<AttendanceHistory>();
                Logger.Write($"Processing: " + att_list.Count + " attendance histories +" + response.TotalPages + "+");

                lock (Database.Database.LoadedAttendanceHistory)
                {
                    foreach (AttendanceHistory ath in att_list)
                    {
                        if (ath != null)
                        {
                            // Because the key is member_id, a second history for the same member
                            // in one response replaces the first. The dictionary keeps the object
                            // that appears last in the array.
                            if (Database.Database.LoadedAttendanceHistory.ContainsKey(ath.member_id))
                                Database.Database.LoadedAttendanceHistory[ath.member_id] = ath;
                            else Database.Database.LoadedAttendanceHistory.Add(ath.member_id, ath);
                        }
                        else Logger.Write("Attendance history is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " attendance histories loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load attendance histories: " + err.Message, ConsoleColor.Red);
                Logger.Write(err.ToString(), ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest attendance histories: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Refreshes the message part of SimpleMemberDataCache from the user-settings resource. The
    /// argument only gates the call: when its member_changedate is null, nothing is requested. The
    /// request itself is built without any of the argument's fields.
    /// </summary>
    private async Task HandleLatestMessageSettings(MemberChangedDateResponse serverid_change_date)
    {
        try
        {
            if (serverid_change_date.member_changedate == null)
            {
                Logger.Write("Member changedate collection is null ... skipping.");
                return;
            }

            WebRequestObject request = new()
            {
                Ressource = RequestResources.UserSettings
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            // Both a null response and a null Data string return quietly, so deserialization is
            // never reached with a null payload.
            if (response == null) return;
            if (response.Data == null) return;

            try
            {
                // Every entry in the returned list is applied, regardless of which member the
                // argument describes.
                List<UserSettings>? ust_list =
                    JsonConvert.DeserializeObject<List<UserSettings>>(response.Data) ?? new List<UserSettings>();
                Logger.Write(ust_list.Count + " cached user setting entries loaded.");
                lock (Database.Database.SimpleMemberDataCache)
                {
                    foreach (UserSettings ust in ust_list)
                    {
                        if (ust != null)
                        {
                            // Existing cache entries are updated in place, so fields other than
                            // the three set below keep their earlier values. A member seen for the
                            // first time gets a new SimpleMemberCache with its default field
                            // values.
                            if (!Database.Database.SimpleMemberDataCache.ContainsKey(ust.member_id))
                                Database.Database.SimpleMemberDataCache.Add(ust.member_id, new SimpleMemberCache());
                            // updated_at comes from DateTime.Now, the local clock of this client
                            // at merge time, not a timestamp from the server.
                            Database.Database.SimpleMemberDataCache[ust.member_id].updated_at = DateTime.Now;
                            Database.Database.SimpleMemberDataCache[ust.member_id].latest_message_response =
                                ust.latest_message_response;
                            // is_cached becomes true for every member listed in the response, even
                            // when latest_message_response is null for that member.
                            Database.Database.SimpleMemberDataCache[ust.member_id].is_cached = true;
                        }
                        else Logger.Write("User setting is null ... skipping");
                    }
                }
                
                Logger.Write(ust_list.Count + " cached user setting entries loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load cached messages: " + err.Message, ConsoleColor.Red);
                Logger.Write(err.ToString(), ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest messages: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges SalesDataHistory records into LoadedSalesDataHistory, keyed by member_id. Each member
    /// therefore holds a single history object, and the last one for a member in the array wins.
    /// </summary>
    private async Task getLatestLoadedMemberSaleSalesHistory()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.MemberSaleSalesHistory
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<SalesDataHistory>? img_list =
                    JsonConvert.DeserializeObject<List<SalesDataHistory>>(response.Data) ?? new List<SalesDataHistory>();
                // TotalPages is logged alongside the count; only the one page returned by this
                // request is merged.
                Logger.Write($"Processing: " + img_list.Count + " member sale history's +" + response.TotalPages + "+");

                lock (Database.Database.LoadedSalesDataHistory)
                {
                    foreach (SalesDataHistory sdh in img_list)
                    {
                        if (sdh != null)
                        {
                            // The upsert never removes members. A member whose history is missing
                            // from this response keeps the object stored by an earlier call.
                            if (Database.Database.LoadedSalesDataHistory.ContainsKey(sdh.member_id))
                                Database.Database.LoadedSalesDataHistory[sdh.member_id] = sdh;
                            else Database.Database.LoadedSalesDataHistory.Add(sdh.member_id, sdh);
                        }
                        else Logger.Write("Member Sales history is null ... skipping");
                    }
                }
                
                Logger.Write(img_list.Count + " member sales histories loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load wallet member histories: " + err.Message, ConsoleColor.Red);
                Logger.Write(err.ToString(), ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest wallet member histories: " + err.Message, ConsoleColor.Red);
        }
    }
    
    /// <summary>
    /// Merges WalletTransactionHistory records into LoadedWalletTransactionHistory, keyed by
    /// member_id. This gives one history object per member, with later array entries replacing
    /// earlier ones.
    /// </summary>
    private async Task getLatestLoadedWalletTransactionHistory()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.WalletMemberHistory
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<WalletTransactionHistory>? img_list =
                    JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(response.Data) ?? new List<WalletTransactionHistory>();
                // As in the other history loaders, TotalPages appears in the log only.
                Logger.Write($"Processing:" + img_list.Count + " wallethistory transactions +" + response.TotalPages + "+");

                lock (Database.Database.LoadedWalletTransactionHistory)
                {
                    foreach (WalletTransactionHistory wth in img_list)
                    {
                        if (wth != null)
                        {
                            // For example, if stored members are 4 and 8 and the response brings 8
                            // and 12, then 4 is kept, 8 is replaced and 12 is added.
                            if (Database.Database.LoadedWalletTransactionHistory.ContainsKey(wth.member_id))
                                Database.Database.LoadedWalletTransactionHistory[wth.member_id] = wth;
                            else Database.Database.LoadedWalletTransactionHistory.Add(wth.member_id, wth);
                        }
                        else Logger.Write("WalletTransactionHistory is null ... skipping");
                    }
                }
                
                Logger.Write(img_list.Count + " wallethistory histories loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load wallethistory member transaction histories: " + err.Message, ConsoleColor.Red);
                Logger.Write(err.ToString(), ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest wallethistory member transaction histories: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges AttendanceStatusType records into LoadedAttendanceStatusTypes, keyed by status_id.
    /// From this loader onward the inner catch logs only the exception message, not the full
    /// exception text.
    /// </summary>
    private async Task getLatestLoadedAttendanceStatusTypes()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.AttendanceStatusType
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<AttendanceStatusType>? att_type_list =
                    JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data) ?? new List<AttendanceStatusType>();

                lock (Database.Database.LoadedAttendanceStatusTypes)
                {
                    foreach (AttendanceStatusType att in att_type_list)
                    {
                        if (att != null)
                        {
                            // The status_name of every non-null entry is logged, so the log grows
                            // with the size of the list.
                            Logger.Write("Recovered attendance status type: " + att.status_name);
                            // The test is inverted compared with the history loaders (add when
                            // absent, else overwrite), but the result is the same upsert.
                            if (!Database.Database.LoadedAttendanceStatusTypes.ContainsKey(att.status_id))
                                Database.Database.LoadedAttendanceStatusTypes.Add(att.status_id, att);
                            else Database.Database.LoadedAttendanceStatusTypes[att.status_id] = att;
                        }
                        else Logger.Write("Attendance status type is null ... skipping");
                    }
                }
                
                Logger.Write(att_type_list.Count + " attendance status type collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load attendance status types collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest attendance status type collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges MemberCategories into LoadedMemberCategories, keyed by translation_id. Two categories
    /// that share a translation_id collapse into one entry, holding whichever comes last in the
    /// array.
    /// </summary>
    private async Task getLatestLoadedMemberCategories()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.MemberCategories
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // Deserialization runs before the lock, so a parse failure leaves
                // LoadedMemberCategories exactly as it was.
                List<MemberCategories>? mc_list =
                    JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data) ?? new List<MemberCategories>();

                lock (Database.Database.LoadedMemberCategories)
                {
                    foreach (MemberCategories mc in mc_list)
                    {
                        if (mc != null)
                        {
                            Logger.Write("Recovered category type: " + mc.translation_id);
                            if (!Database.Database.LoadedMemberCategories.ContainsKey(mc.translation_id))
                                Database.Database.LoadedMemberCategories.Add(mc.translation_id, mc);
                            else Database.Database.LoadedMemberCategories[mc.translation_id] = mc;
                        }
                        else Logger.Write("Member category type is null ... skipping");
                    }
                }
                
                Logger.Write(mc_list.Count + " member category collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load member category collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest member category collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges Target records into LoadedTargets, keyed by target_id. The target_name of each one is
    /// logged.
    /// </summary>
    private async Task getLatestLoadedTargets()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.Target
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<Target>? targ_list =
                    JsonConvert.DeserializeObject<List<Target>>(response.Data) ?? new List<Target>();

                lock (Database.Database.LoadedTargets)
                {
                    foreach (Target dir in targ_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered target type: " + dir.target_name);
                            // For example, if targets 1 and 2 are stored and the response holds 2
                            // and 3, the dictionary ends with 1 (unchanged), 2 (new object) and 3
                            // (added).
                            if (!Database.Database.LoadedTargets.ContainsKey(dir.target_id))
                                Database.Database.LoadedTargets.Add(dir.target_id, dir);
                            else Database.Database.LoadedTargets[dir.target_id] = dir;
                        }
                        else Logger.Write("Target is null ... skipping");
                    }
                }
                
                Logger.Write(targ_list.Count + " member target collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load member target collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest member target collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges UserRoles into LoadedUserRoles, keyed by userrole_id, with the same request, parse
    /// and upsert steps as the other reference-data loaders.
    /// </summary>
    private async Task getLatestLoadedUserRoles()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.UserRole
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<UserRoles>? att_list =
                    JsonConvert.DeserializeObject<List<UserRoles>>(response.Data) ?? new List<UserRoles>();

                lock (Database.Database.LoadedUserRoles)
                {
                    foreach (UserRoles dir in att_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered userroles id: " + dir.userrole_id);
                            // Roles that no longer appear in the response stay in the dictionary,
                            // since this loop only adds and overwrites.
                            if (!Database.Database.LoadedUserRoles.ContainsKey(dir.userrole_id))
                                Database.Database.LoadedUserRoles.Add(dir.userrole_id, dir);
                            else Database.Database.LoadedUserRoles[dir.userrole_id] = dir;
                        }
                        else Logger.Write("User role is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " userrole collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load user role collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest user role collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges WeaponCategory records into LoadedWeaponCategories, keyed by category_id.
    /// </summary>
    private async Task getLatestLoadedWeaponCategories()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.WeaponCategory
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<WeaponCategory>? att_list =
                    JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data) ?? new List<WeaponCategory>();

                lock (Database.Database.LoadedWeaponCategories)
                {
                    foreach (WeaponCategory dir in att_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered setting translation id: " + dir.category_id);
                            // This dictionary is separate from LoadedAmmunitionCategories, so a
                            // weapon category and an ammunition category with the same category_id
                            // do not overwrite each other.
                            if (!Database.Database.LoadedWeaponCategories.ContainsKey(dir.category_id))
                                Database.Database.LoadedWeaponCategories.Add(dir.category_id, dir);
                            else Database.Database.LoadedWeaponCategories[dir.category_id] = dir;
                        }
                        else Logger.Write("Weapon category id is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " weapon category collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load weapon category collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest weapon category collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges CaliberTypes into LoadedCaliberTypes, keyed by type_id. The payload arrives as Base64
    /// text and is decoded to UTF-8 JSON before parsing.
    /// </summary>
    private async Task getLatestLoadedWeaponCaliberTypes()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.CaliberType
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // Overwrites response.Data with the decoded text. Invalid Base64 raises a
                // FormatException and a null Data raises an ArgumentNullException; both are caught
                // by the inner catch before the lock, leaving LoadedCaliberTypes unchanged.
                response.Data = Encoding.UTF8.GetString(Convert.FromBase64String(response.Data));
                // The whole decoded JSON is written to the log before parsing, so the log line
                // grows with the payload.
                Logger.Write("Caliber object: " + response.Data);
                List<CaliberTypes>? att_list =
                    JsonConvert.DeserializeObject<List<CaliberTypes>>(response.Data) ?? new List<CaliberTypes>();

                lock (Database.Database.LoadedCaliberTypes)
                {
                    foreach (CaliberTypes ct in att_list)
                    {
                        if (ct != null)
                        {
                            Logger.Write("Recovered setting translation id: " + ct.type_id);
                            // type_id is the key here; LoadedWeaponTypes and LoadedSytarexTypes
                            // use a field of the same name in separate dictionaries, so equal
                            // values do not collide.
                            if (!Database.Database.LoadedCaliberTypes.ContainsKey(ct.type_id))
                                Database.Database.LoadedCaliberTypes.Add(ct.type_id, ct);
                            else Database.Database.LoadedCaliberTypes[ct.type_id] = ct;
                        }
                        else Logger.Write("Caliber type is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " caliber type collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load caliber type collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest caliber type collections: " + err.Message, ConsoleColor.Red);
        }
    }
    
    /// <summary>
    /// Merges AmmunitionCategories into LoadedAmmunitionCategories, keyed by category_id. The
    /// payload is parsed as plain JSON with no Base64 step.
    /// </summary>
    private async Task getLatestLoadedAmmunitionCategories()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.AmmunitionCategory
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<AmmunitionCategories>? att_list =
                    JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response.Data) ?? new List<AmmunitionCategories>();

                lock (Database.Database.LoadedAmmunitionCategories)
                {
                    foreach (AmmunitionCategories ct in att_list)
                    {
                        if (ct != null)
                        {
                            Logger.Write("Recovered ammo category id: " + ct.category_id);
                            // The upsert keeps categories from earlier calls that this response
                            // omits.
                            if (!Database.Database.LoadedAmmunitionCategories.ContainsKey(ct.category_id))
                                Database.Database.LoadedAmmunitionCategories.Add(ct.category_id, ct);
                            else Database.Database.LoadedAmmunitionCategories[ct.category_id] = ct;
                        }
                        else Logger.Write("Ammo cat is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " ammo type collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load ammo type collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest ammo type collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges WeaponTypes into LoadedWeaponTypes, keyed by type_id, using plain JSON and the same
    /// upsert loop.
    /// </summary>
    private async Task getLatestLoadedWeaponTypes()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.WeaponType
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<WeaponTypes>? att_list =
                    JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data) ?? new List<WeaponTypes>();

                lock (Database.Database.LoadedWeaponTypes)
                {
                    foreach (WeaponTypes dir in att_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered wepon type id: " + dir.type_id);
                            // A later entry with an already stored type_id replaces the stored
                            // object; it does not merge field by field.
                            if (!Database.Database.LoadedWeaponTypes.ContainsKey(dir.type_id))
                                Database.Database.LoadedWeaponTypes.Add(dir.type_id, dir);
                            else Database.Database.LoadedWeaponTypes[dir.type_id] = dir;
                        }
                        else Logger.Write("Weapon type is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " weapon type collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load weapon type collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest weapon type collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges UserTagTypes into LoadedUserTagTypes, keyed by tag_type_id.
    /// </summary>
    private async Task getLatestLoadedUserTagTypes()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.UserTagTypes
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // A JSON null payload yields an empty list and the log reports 0 collections
                // loaded.
                List<UserTagTypes>? att_list =
                    JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data) ?? new List<UserTagTypes>();

                lock (Database.Database.LoadedUserTagTypes)
                {
                    foreach (UserTagTypes dir in att_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered usertag type: " + dir.tag_type_id);
                            if (!Database.Database.LoadedUserTagTypes.ContainsKey(dir.tag_type_id))
                                Database.Database.LoadedUserTagTypes.Add(dir.tag_type_id, dir);
                            else Database.Database.LoadedUserTagTypes[dir.tag_type_id] = dir;
                        }
                        else Logger.Write("User tag type is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " user tag collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load usertag collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest usertag collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges UserTags into LoadedUserTags, keyed by tag_id. This is a separate dictionary from the
    /// tag types filled by getLatestLoadedUserTagTypes.
    /// </summary>
    private async Task getLatestLoadedUserTags()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.UserTags
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<UserTags>? att_list =
                    JsonConvert.DeserializeObject<List<UserTags>>(response.Data) ?? new List<UserTags>();

                lock (Database.Database.LoadedUserTags)
                {
                    foreach (UserTags dir in att_list)
                    {
                        if (dir != null)
                        {
                            Logger.Write("Recovered usertag: " + dir.tag_id);
                            // Tags are replaced whole by id, so a tag whose fields changed on the
                            // server is refreshed on the next call.
                            if (!Database.Database.LoadedUserTags.ContainsKey(dir.tag_id))
                                Database.Database.LoadedUserTags.Add(dir.tag_id, dir);
                            else Database.Database.LoadedUserTags[dir.tag_id] = dir;
                        }
                        else Logger.Write("User tag is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " user tags collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load usertag collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest usertag collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges Weapons into LoadedWeapons, keyed by weapon_id, after Base64-decoding the payload.
    /// </summary>
    private async Task getLatestLoadedWeapons()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.Weapons
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;
            // Returning on a null Data here means a missing payload ends quietly instead of an
            // ArgumentNullException from the Base64 decode being logged.
            if (response.Data == null) return;

            try
            {
                // The decoded JSON replaces response.Data. Unlike the caliber and ammunition
                // loaders, it is not written to the log.
                response.Data = Encoding.UTF8.GetString(Convert.FromBase64String(response.Data));
                List<Weapons>? att_list =
                    JsonConvert.DeserializeObject<List<Weapons>>(response.Data) ?? new List<Weapons>();

                lock (Database.Database.LoadedWeapons)
                {
                    foreach (Weapons ret in att_list)
                    {
                        if (ret != null)
                        {
                            // For example, with weapons 10 and 11 stored and a response of 11 and
                            // 12, weapon 10 is kept, 11 is replaced and 12 is added.
                            if (!Database.Database.LoadedWeapons.ContainsKey(ret.weapon_id))
                                Database.Database.LoadedWeapons.Add(ret.weapon_id, ret);
                            else Database.Database.LoadedWeapons[ret.weapon_id] = ret;
                        }
                        else Logger.Write("Weapon is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " weapon collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load weapon collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest weapon member collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges Ammunition into LoadedAmmunition, keyed by ammunition_id, after Base64-decoding the
    /// payload.
    /// </summary>
    private async Task getLatestLoadedAmmunition()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.Ammunition
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            // Only a null response is checked. A null Data reaches the Base64 decode and throws
            // there, which the inner catch logs as a load failure.
            if (response == null) return;

            try
            {
                response.Data = Encoding.UTF8.GetString(Convert.FromBase64String(response.Data));
                // The entire decoded payload is logged before deserialization.
                Logger.Write("Parsing reponse -> " + response.Data);
                List<Ammunition>? att_list =
                    JsonConvert.DeserializeObject<List<Ammunition>>(response.Data) ?? new List<Ammunition>();

                lock (Database.Database.LoadedAmmunition)
                {
                    foreach (Ammunition ret in att_list)
                    {
                        if (ret != null)
                        {
                            if (!Database.Database.LoadedAmmunition.ContainsKey(ret.ammunition_id))
                                Database.Database.LoadedAmmunition.Add(ret.ammunition_id, ret);
                            else Database.Database.LoadedAmmunition[ret.ammunition_id] = ret;
                        }
                        else Logger.Write("Ammo is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " ammo collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load ammo collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest ammo member collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges WeaponsHandoutHistory into LoadedWeaponHandoutHistory after Base64 decoding. Here a
    /// null response and a null Data are each logged in red before returning, unlike the silent
    /// returns in most loaders.
    /// </summary>
    private async Task getLatestLoadedWeaponHandouts()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.WeaponHandout
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            
            if (response == null)
            {
                Logger.Write("Null response ...", ConsoleColor.Red);
                return;
            }

            if (response.Data == null)
            {
                Logger.Write("Response data has no info ...", ConsoleColor.Red);
                return;
            }

            try
            { 
                // Decoding replaces response.Data in place; an invalid Base64 string ends in the
                // inner catch with nothing merged.
                response.Data = Encoding.UTF8.GetString(Convert.FromBase64String(response.Data));
                Logger.Write("Parsing reponse -> " + response.Data);
                List<WeaponsHandoutHistory>? att_list =
                    JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data) ??
                    new List<WeaponsHandoutHistory>();

                lock (Database.Database.LoadedWeaponHandoutHistory)
                {
                    foreach (WeaponsHandoutHistory whh in att_list)
                    {
                        if (whh != null)
                        {
                            // The weapon_id of every handout history is logged, one line per
                            // entry.
                            Logger.Write("Loading weapon handout history " + whh.weapon_id);
                            // The key is weapon_id, so the dictionary holds one handout history
                            // per weapon, and a later entry for the same weapon in the array
                            // replaces an earlier one.
                            if (!Database.Database.LoadedWeaponHandoutHistory.ContainsKey(whh.weapon_id))
                                Database.Database.LoadedWeaponHandoutHistory.Add(whh.weapon_id, whh);
                            else Database.Database.LoadedWeaponHandoutHistory[whh.weapon_id] = whh;
                        }
                        else Logger.Write("Weapon handout is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " weapon handout collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load weapon handout collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest weapon handout collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges CanteenItems into LoadedCanteenItems, keyed by item_id, and logs each item_id
    /// received.
    /// </summary>
    private async Task getLatestLoadedCanteenItems()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.CanteenItem
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<CanteenItems>? att_list =
                    JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data) ?? new List<CanteenItems>();

                lock (Database.Database.LoadedCanteenItems)
                {
                    foreach (CanteenItems img in att_list)
                    {
                        if (img != null)
                        {
                            Logger.Write("Recovered menu id from server: " + img.item_id);
                            // Items missing from this response stay cached from earlier calls;
                            // only ids present are added or overwritten.
                            if (!Database.Database.LoadedCanteenItems.ContainsKey(img.item_id))
                                Database.Database.LoadedCanteenItems.Add(img.item_id, img);
                            else Database.Database.LoadedCanteenItems[img.item_id] = img;
                        }
                        else Logger.Write("CanteenItems is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " canteen items collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load canteenitem collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest canteenitem collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges IntroduceeRegister records into LoadedIntroduceeRegister, keyed by their id field.
    /// </summary>
    private async Task getLatestLoadedIntroduceeRegister()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.IntroduceeRegister
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<IntroduceeRegister>? att_list =
                    JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data) ??
                    new List<IntroduceeRegister>();

                lock (Database.Database.LoadedIntroduceeRegister)
                {
                    foreach (IntroduceeRegister im in att_list)
                    {
                        if (im != null)
                        {
                            Logger.Write("Recovered form id from server: " + im.id);
                            // Records are replaced whole by id, so a record edited on the server
                            // is refreshed on the next call.
                            if (!Database.Database.LoadedIntroduceeRegister.ContainsKey(im.id))
                                Database.Database.LoadedIntroduceeRegister.Add(im.id, im);
                            else Database.Database.LoadedIntroduceeRegister[im.id] = im;
                        }
                        else Logger.Write("Introducee register is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " introduceeregister collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load introduceeregister collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest introduceeregister collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Loads card types into LoadedSytarexTypes.
    /// </summary>
    private async Task getLatestLoadedSytarexTypes()
    {
        // Entries are logged by translation_id but stored by type_id, so the ids seen in the log
        // are not the dictionary keys.
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.SytarexType
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // A JSON null payload becomes an empty list; malformed JSON throws before the lock
                // and leaves LoadedSytarexTypes unchanged.
                List<SytarexTypes>? att_list =
                    JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data) ?? new List<SytarexTypes>();

                lock (Database.Database.LoadedSytarexTypes)
                {
                    foreach (SytarexTypes img in att_list)
                    {
                        if (img != null)
                        {
                            Logger.Write("Recovered sytarex type from server: " + img.translation_id);
                            // Two entries sharing a type_id leave the one that comes last in the
                            // array.
                            if (!Database.Database.LoadedSytarexTypes.ContainsKey(img.type_id))
                                Database.Database.LoadedSytarexTypes.Add(img.type_id, img);
                            else Database.Database.LoadedSytarexTypes[img.type_id] = img;
                        }
                        else Logger.Write("SytarexTypes is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " sytarex type collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load sytarex type collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest sytarex type collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Loads card results into LoadedSytarexResults, keyed by result_id.
    /// </summary>
    private async Task getLatestLoadedSytarexResults()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.SytarexResults
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                // Each result's result_name is logged, while result_id is the key used for the
                // upsert.
                List<SytarexResults>? att_list =
                    JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data) ?? new List<SytarexResults>();

                lock (Database.Database.LoadedSytarexResults)
                {
                    foreach (SytarexResults img in att_list)
                    {
                        if (img != null)
                        {
                            Logger.Write("Recovered sytarex results from server: " + img.result_name);
                            // For example, with results 1 and 2 stored and a response of 2 and 3,
                            // result 1 is kept, 2 is replaced and 3 is added.
                            if (!Database.Database.LoadedSytarexResults.ContainsKey(img.result_id))
                                Database.Database.LoadedSytarexResults.Add(img.result_id, img);
                            else Database.Database.LoadedSytarexResults[img.result_id] = img;
                        }
                        else Logger.Write("SytarexResults is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " sytarex result collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load sytarex result collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest sytarex result collections: " + err.Message, ConsoleColor.Red);
        }
    }

    /// <summary>
    /// Merges Setting records into LoadedSettings, keyed by translation_id, with the same request,
    /// parse and upsert steps as the other plain-JSON loaders.
    /// </summary>
    private async Task getLatestLoadedSettings()
    {
        try
        {
            WebRequestObject request = new()
            {
                Ressource = RequestResources.Settings
            };
            ObsalioResponse response =
                await SendRequestAsync(request, cancel_token.Token);
            if (response == null) return;

            try
            {
                List<Setting>? att_list =
                    JsonConvert.DeserializeObject<List<Setting>>(response.Data) ?? new List<Setting>();

                lock (Database.Database.LoadedSettings)
                {
                    foreach (Setting img in att_list)
                    {
                        if (img != null)
                        {
                            Logger.Write("Recovered settings from server: " + img.translation_id);
                            // Because translation_id is the key, two settings with the same
                            // translation_id keep only the one listed last. Settings absent from
                            // the response are left in place.
                            if (!Database.Database.LoadedSettings.ContainsKey(img.translation_id))
                                Database.Database.LoadedSettings.Add(img.translation_id, img);
                            else Database.Database.LoadedSettings[img.translation_id] = img;
                        }
                        else Logger.Write("Settings is null ... skipping");
                    }
                }
                
                Logger.Write(att_list.Count + " settings collections loaded.");
            }
            catch (Exception err)
            {
                Logger.Write("Couldn't load settings collections: " + err.Message, ConsoleColor.Red);
            }
        }
        catch (Exception err)
        {
            Logger.Write("Couldn't load latest settings collections: " + err.Message, ConsoleColor.Red);
        }
    }
}
