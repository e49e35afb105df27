/*
 * Pulls server-side changes into the local database for an authenticated user in a single call to
 * Synchronize. It posts the stored cut-off and the local member id to a change-date endpoint and
 * gets back a list of entries naming changed tables. For each known table key in that list, it
 * fetches that table's records for the same cut-off. Most tables go record by record through
 * Database.Management.IsNewerRecord and then a matching Database.Process method. Weapons and
 * weapon handout history are saved through Database.Weapons instead, and each non-duplicate is
 * acknowledged back to the server. Two try groups run in order, the second only if the first
 * finished without an exception, and phase and progress texts go out through UpdateTask
 * throughout.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Base;
using PrinoVex.Database.Models;
using System.Diagnostics;
using System.Net.Http.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Adds a delta pull on top of SyncClient: Synchronize asks the server which tables changed
    /// since the last sync and imports only the tables it names.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// The task completes without doing anything when Authenticated is false, and no status
        /// text is raised in that case. The token goes to each HTTP call, each JSON read, each
        /// Process call and each save call. A cancellation inside either try group is caught there
        /// like any other exception, so it ends that group and the method still returns normally. A
        /// cancellation during the first POST or its JSON read happens outside both groups and
        /// reaches the caller.
        /// </summary>
        public override async Task Synchronize(CancellationToken ct = default(CancellationToken))
        {
            if (Authenticated)
            {
                // BeginInvokeOnMainThread only queues the callback and returns, so the work below
                // starts without waiting for the UI to show this text. The null-conditional call
                // does nothing when no handler is attached to UpdateTask. Every other phase
                // message in this method works the same way.
                MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Data ophalen"));

                // The cut-off is stored as a plain string user setting. It is sent exactly as
                // stored, both to the change-date endpoint and with every table request, so its
                // layout must be one the server accepts. Nothing here parses or validates it.
                string LastSynchronizedUTC = await Authentication.GetUserSetting("LastSynchronizedUTC");
                // Null, empty and whitespace-only values all count as never synchronized and fall
                // back to the fixed literal below. The first run therefore asks the server for
                // changes since that fixed moment.
                if(string.IsNullOrWhiteSpace(LastSynchronizedUTC))
                {
                    // The default is a string in the same form the server receives for a stored
                    // value, since both are passed on unchanged. Changing its layout changes what
                    // the server is sent on a first sync.
                    LastSynchronizedUTC = "2026-04-01 00:00:00";
                }

                // Every path in this method starts with a slash and is appended directly to
                // ServerAddress, so ServerAddress serves as a base without a trailing slash.
                string url = ServerAddress + "/api/base/changeddate";
                // One HttpConnection, built with this client, is used for the change-date request,
                // every table request and every acknowledgement post. The using block disposes it
                // only after the final status message has been queued.
                using (HttpConnection api = new HttpConnection(this))
                {
                    // Sends the cut-off as lastSynchronized and LocalMemberId as sender. Only the
                    // table names in the reply are used below; each table's rows are then
                    // requested separately.
                    HttpResponseMessage response = await api.PostAsync(url, new MemberChangedDateRequest()
                    {
                        lastSynchronized = LastSynchronizedUTC,
                        sender = LocalMemberId
                    }, ct);

                    // Only a success status goes on. On any other status the method ends without
                    // importing any table and without the closing message at the end.
                    if (response.IsSuccessStatusCode)
                    {
                        // A malformed body throws here, outside both try groups, so that exception
                        // reaches the caller. A JSON null body gives a null list, which the first
                        // Where below rejects inside the first try group, so the run is then
                        // counted as failed.
                        List<MemberChangedDateResponse> memberChangedDates = await response.Content.ReadFromJsonAsync<List<MemberChangedDateResponse>>(ct);

                        // Cleared only by the first catch. It gates the second group, so those
                        // tables are skipped when setting or usersettings failed.
                        bool succeeded = true;

                        // First group: the setting and usersettings tables. An exception anywhere
                        // in it, including a cancellation, stops the rest of this group and then
                        // blocks the whole second group as well.
                        try
                        {
                            // Each block tests only whether any entry names its table, so an empty
                            // list imports nothing and several entries for one table still lead to
                            // one fetch. For example, two entries for setting and one for calibers
                            // trigger one settings request and one calibers request, and no other
                            // table is fetched.
                            if(memberChangedDates.Where(a => a.table == "setting").Count() > 0)
                            {
                                MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                // The change key is setting, but the endpoint path is settings.
                                // The key comes from the server's reply and the path is fixed
                                // here, so both have to stay matched to the server.
                                url = ServerAddress + "/api/base/settings";

                                // Both this request and the change-date request carry the same
                                // cut-off value, so the change list and the rows fetched here are
                                // asked for with one and the same timestamp.
                                HttpResponseMessage responseCategories = await api.RequestGET(url, new Dictionary<string, string>()
                                {
                                    ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                }, ct);
                                // A non-success status here is not treated as a failure of the
                                // run. This table is skipped without a message, and the next block
                                // still runs.
                                if (responseCategories.IsSuccessStatusCode)
                                {
                                    // A null list from a JSON null body would throw at
                                    // settings.Count. The catch below handles that like any other
                                    // failure and marks the run as failed.
                                    List<Setting> settings = await responseCategories.Content.ReadFromJsonAsync<List<Setting>>(ct);

                                    // Records are handled one at a time in the order the server
                                    // sent them. Each await finishes before the next record
                                    // starts, so the writes of this loop never overlap.
                                    for (int i = 0; i < settings.Count; i++)
                                    {
                                        Setting setting = settings[i];

                                        // i + 1 makes the count start at 1: with 3 settings the
                                        // texts read 1 van 3, 2 van 3 and 3 van 3.
                                        UpdateTask?.Invoke(string.Format("Leden categorie {0} van {1} opslaan", i + 1, settings.Count));
                                        // IsNewerRecord decides for each record whether anything
                                        // is written. It takes no token, so a cancellation is only
                                        // noticed at the next call that does take one.
                                        IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(setting);
                                        // Records reported as unchanged are skipped without a
                                        // write. RecordExists from the same response goes with the
                                        // record into the Process call.
                                        if (response1.IsChanged)
                                        {
                                            // A false result only moves on to the next record. It
                                            // neither ends the loop nor clears succeeded.
                                            if (!await Database.ProcessSetting(setting, response1.RecordExists, db, ct))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                            // usersettings uses the same pattern as setting and belongs to the
                            // first group, so a failure here also prevents every table in the
                            // second group from being fetched.
                            if (memberChangedDates.Where(a => a.table == "usersettings").Count() > 0)
                            {
                                MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                url = ServerAddress + "/api/base/usersettings";

                                // The reply variable has its own name, but the request is built
                                // the same way, with the shared cut-off as its only parameter.
                                HttpResponseMessage responseUsers = await api.RequestGET(url, new Dictionary<string, string>()
                                {
                                    ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                }, ct);
                                if (responseUsers.IsSuccessStatusCode)
                                {
                                    // The list reuses the name settings. It is scoped to this
                                    // block, so it is a different variable from the settings list
                                    // in the block above.
                                    List<UserSettings> settings = await responseUsers.Content.ReadFromJsonAsync<List<UserSettings>>(ct);

                                    for (int i = 0; i < settings.Count; i++)
                                    {
                                        UserSettings userSetting = settings[i];

                                        UpdateTask?.Invoke(string.Format("Leden categorie {0} van {1} opslaan", i + 1, settings.Count));
                                        // The same per-record gate as above: only records that
                                        // IsNewerRecord reports as changed reach
                                        // ProcessUserSetting.
                                        IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(userSetting);
                                        if (response1.IsChanged)
                                        {
                                            // ProcessUserSetting receives the record, the
                                            // existence flag and the token. The loop goes on to
                                            // the next record whatever it returns.
                                            if (!await Database.ProcessUserSetting(userSetting, response1.RecordExists, db, ct))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Writes only the exception message to the debug output; the stack
                            // trace is not recorded here.
                            Debug.WriteLine(ex.Message);
                            // Shows the failure text with an error prefix through UpdateTask,
                            // queued on the main thread. The lambda captures ex, so the exception
                            // is still available when the callback runs later.
                            MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("[Fout]: " + ex.Message));
                            // Marks the run as failed so the second group is skipped. The method
                            // does not rethrow, so callers see a normal completion.
                            succeeded = false;
                        }

                        // Bijzondere tabellen
                        if(succeeded)
                        {
                            // Second group, entered only when the first group finished. Its blocks
                            // run in a fixed order and share this single try, so an exception in
                            // one block skips every block after it.
                            try
                            {
                                // attendance is the first table of this group. Its records go
                                // through IsNewerRecord and ProcessAttendance, the same way as in
                                // the first group.
                                if (memberChangedDates.Where(a => a.table == "attendance").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel aanwezigheid ophalen"));
                                    url = ServerAddress + "/api/base/attendance";

                                    // Each block in this group declares its reply and list
                                    // variables inside its own if-body. That is why names such as
                                    // response2 can repeat from block to block without clashing.
                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        // The element type given here must match what the
                                        // attendance endpoint returns. A body that cannot be read
                                        // as a list of Attendance throws, and that ends the group.
                                        List<Attendance> attendances = await response2.Content.ReadFromJsonAsync<List<Attendance>>(ct);

                                        for (int i = 0; i < attendances.Count; i++)
                                        {
                                            Attendance attendance = attendances[i];

                                            // The count starts at 1 against this table's list
                                            // size: the second of 5 attendance rows shows 2 van 5.
                                            UpdateTask?.Invoke(string.Format("Aanwezigheid {0} van {1} opslaan", i + 1, attendances.Count));
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(attendance);
                                            if (response1.IsChanged)
                                            {
                                                // Attendance rows are only written when the check
                                                // above reports them as changed. A false return
                                                // leaves that row as it was, and the loop continues.
                                                if (!await Database.ProcessAttendance(attendance, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key calibers maps to an endpoint of the same name. The next
                                // block's key, caliber_types, maps to the path calibertypes
                                // without an underscore.
                                if (memberChangedDates.Where(a => a.table == "calibers").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel kalibers ophalen"));
                                    url = ServerAddress + "/api/base/calibers";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        // Each Caliber in the list is checked and written on its
                                        // own; the list is not stored as a whole.
                                        List<Caliber> calibers = await response2.Content.ReadFromJsonAsync<List<Caliber>>(ct);

                                        for (int i = 0; i < calibers.Count; i++)
                                        {
                                            Caliber caliber = calibers[i];

                                            UpdateTask?.Invoke(string.Format("Caliber {0} van {1} opslaan", i + 1, calibers.Count));
                                            // Same gate as every IsNewerRecord block: unchanged
                                            // calibers are not passed on to ProcessCaliber.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(caliber);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessCaliber(caliber, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (memberChangedDates.Where(a => a.table == "caliber_types").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel kaliber typen ophalen"));
                                    // The endpoint path calibertypes differs from the change key
                                    // caliber_types checked above, so both have to be changed
                                    // together if the server renames either.
                                    url = ServerAddress + "/api/base/calibertypes";

                                    HttpResponseMessage response3 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response3.IsSuccessStatusCode)
                                    {
                                        List<CaliberTypes> caliberTypes = await response3.Content.ReadFromJsonAsync<List<CaliberTypes>>(ct);

                                        for (int i = 0; i < caliberTypes.Count; i++)
                                        {
                                            CaliberTypes caliberType = caliberTypes[i];

                                            UpdateTask?.Invoke(string.Format("Kaliber types {0} van {1} opslaan", i + 1, caliberTypes.Count));
                                            // Caliber types follow the same check-then-write
                                            // steps, writing through ProcessCaliberTypes.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(caliberType);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessCaliberTypes(caliberType, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key ammunition_categories maps to the path
                                // ammunitioncategories. Its records are written with
                                // ProcessAmmunitionCategories.
                                if (memberChangedDates.Where(a => a.table == "ammunition_categories").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel munitie categorie ophalen"));
                                    url = ServerAddress + "/api/base/ammunitioncategories";

                                    HttpResponseMessage response4 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response4.IsSuccessStatusCode)
                                    {
                                        List<AmmunitionCategories> ammunitionCategories = await response4.Content.ReadFromJsonAsync<List<AmmunitionCategories>>(ct);

                                        for (int i = 0; i < ammunitionCategories.Count; i++)
                                        {
                                            AmmunitionCategories ammunitionCategory = ammunitionCategories[i];

                                            UpdateTask?.Invoke(string.Format("Munitie categorie {0} van {1} opslaan", i + 1, ammunitionCategories.Count));
                                            // Each ammunition category is checked before it is
                                            // written; categories reported as unchanged are left
                                            // untouched.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(ammunitionCategory);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessAmmunitionCategories(ammunitionCategory, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // In this block response1 names the HTTP reply and response2 names
                                // the record check, the reverse of the blocks above; the steps are
                                // the same.
                                if (memberChangedDates.Where(a => a.table == "ammunition").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel munitie ophalen"));
                                    url = ServerAddress + "/api/base/ammunition";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<Ammunition> ammunitions = await response1.Content.ReadFromJsonAsync<List<Ammunition>>(ct);

                                        for (int i = 0; i < ammunitions.Count; i++)
                                        {
                                            Ammunition ammunition = ammunitions[i];

                                            UpdateTask?.Invoke(string.Format("Munitie {0} van {1} opslaan", i + 1, ammunitions.Count));
                                            // The check result is read from response2 here, and
                                            // its RecordExists flag goes to ProcessAmmunition.
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(ammunition);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessAmmunition(ammunition, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The change key is wallet_transaction_histories, while the
                                // endpoint is Wallettransactionhistory. Records are checked with
                                // IsNewerRecord before ProcessWalletTransactionHistory writes
                                // them.
                                if (memberChangedDates.Where(a => a.table == "wallet_transaction_histories").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel wallet transacties ophalen"));
                                    url = ServerAddress + "/api/base/Wallettransactionhistory";

                                    HttpResponseMessage responseCategories = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseCategories.IsSuccessStatusCode)
                                    {
                                        // The list variable here starts with a capital letter,
                                        // unlike the other blocks. It is still local to this
                                        // block.
                                        List<WalletTransactionHistory> WalletTransactions = await responseCategories.Content.ReadFromJsonAsync<List<WalletTransactionHistory>>(ct);

                                        for (int i = 0; i < WalletTransactions.Count; i++)
                                        {
                                            WalletTransactionHistory WalletTransaction = WalletTransactions[i];

                                            UpdateTask?.Invoke(string.Format("Wallet transactie {0} van {1} opslaan", i + 1, WalletTransactions.Count));
                                            // Each wallet transaction is compared on its own, so a
                                            // reply that also holds rows already present locally
                                            // only leads to writes for the changed ones.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(WalletTransaction);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessWalletTransactionHistory(WalletTransaction, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key salesdatahistories maps to the SalesData endpoint, and
                                // each changed SalesDataHistory is written with ProcessSaleData.
                                if (memberChangedDates.Where(a => a.table == "salesdatahistories").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel verkopen ophalen"));
                                    url = ServerAddress + "/api/base/SalesData";

                                    HttpResponseMessage responseCategories = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseCategories.IsSuccessStatusCode)
                                    {
                                        List<SalesDataHistory> SaleDatas = await responseCategories.Content.ReadFromJsonAsync<List<SalesDataHistory>>(ct);

                                        for (int i = 0; i < SaleDatas.Count; i++)
                                        {
                                            SalesDataHistory SaleData = SaleDatas[i];

                                            UpdateTask?.Invoke(string.Format("Verkoop {0} van {1} opslaan", i + 1, SaleDatas.Count));
                                            // Sales rows go through the same newer-record check
                                            // before any write.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(SaleData);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessSaleData(SaleData, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // attendancehistory fetches from the attendancehistory endpoint.
                                // Its progress text uses the same wording as the attendance block
                                // above.
                                if (memberChangedDates.Where(a => a.table == "attendancehistory").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel aanwezigheid historie ophalen"));
                                    url = ServerAddress + "/api/base/attendancehistory";

                                    HttpResponseMessage responseCategories = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseCategories.IsSuccessStatusCode)
                                    {
                                        List<AttendanceHistory> attendanceHistoryList = await responseCategories.Content.ReadFromJsonAsync<List<AttendanceHistory>>(ct);

                                        for (int i = 0; i < attendanceHistoryList.Count; i++)
                                        {
                                            AttendanceHistory attendanceHistory = attendanceHistoryList[i];

                                            UpdateTask?.Invoke(string.Format("Aanwezigheid {0} van {1} opslaan", i + 1, attendanceHistoryList.Count));
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(attendanceHistory);
                                            if (response1.IsChanged)
                                            {
                                                // Only changed history rows reach
                                                // ProcessAttendanceHistory, together with the
                                                // existence flag from the check.
                                                if (!await Database.ProcessAttendanceHistory(attendanceHistory, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key attendance_status_types maps to the path
                                // attendancestatustypes. Each changed AttendanceStatusType is
                                // written with ProcessAttendanceStatusType.
                                if (memberChangedDates.Where(a => a.table == "attendance_status_types").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel aanwezigheid statustypen ophalen"));
                                    url = ServerAddress + "/api/base/attendancestatustypes";

                                    HttpResponseMessage responseCategories = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseCategories.IsSuccessStatusCode)
                                    {
                                        List<AttendanceStatusType> attendanceStatusTypes = await responseCategories.Content.ReadFromJsonAsync<List<AttendanceStatusType>>(ct);

                                        for (int i = 0; i < attendanceStatusTypes.Count; i++)
                                        {
                                            AttendanceStatusType attendanceStatusType = attendanceStatusTypes[i];

                                            UpdateTask?.Invoke(string.Format("Aanwezigheid statustype {0} van {1} opslaan", i + 1, attendanceStatusTypes.Count));
                                            // Status types are compared one by one before any
                                            // write, like every other IsNewerRecord table.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(attendanceStatusType);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessAttendanceStatusType(attendanceStatusType, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The member_categories key fetches from the categories endpoint,
                                // and its records are written with ProcessMemberCategory.
                                if (memberChangedDates.Where(a => a.table == "member_categories").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/categories";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<MemberCategories> memberCategories = await response2.Content.ReadFromJsonAsync<List<MemberCategories>>(ct);

                                        for (int i = 0; i < memberCategories.Count; i++)
                                        {
                                            MemberCategories memberCategory = memberCategories[i];

                                            UpdateTask?.Invoke(string.Format("Leden categorie {0} van {1} opslaan", i + 1, memberCategories.Count));
                                            // Unchanged member categories are skipped; changed
                                            // ones are written with the existence flag from this
                                            // check.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(memberCategory);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessMemberCategory(memberCategory, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // For targets the key and the path share the same name. Each
                                // changed Target is written with ProcessTarget.
                                if (memberChangedDates.Where(a => a.table == "targets").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/targets";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<Target> targets = await response2.Content.ReadFromJsonAsync<List<Target>>(ct);

                                        for (int i = 0; i < targets.Count; i++)
                                        {
                                            Target target = targets[i];

                                            UpdateTask?.Invoke(string.Format("Doelen {0} van {1} opslaan", i + 1, targets.Count));
                                            // Each target is checked against the local data before
                                            // ProcessTarget is called.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(target);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessTarget(target, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // For userroles the key and the path match. Each changed record is
                                // written with ProcessUserRoles.
                                if (memberChangedDates.Where(a => a.table == "userroles").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/userroles";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<UserRoles> userRoles = await response2.Content.ReadFromJsonAsync<List<UserRoles>>(ct);

                                        for (int i = 0; i < userRoles.Count; i++)
                                        {
                                            UserRoles userRole = userRoles[i];

                                            UpdateTask?.Invoke(string.Format("Gebruikers rollend {0} van {1} opslaan", i + 1, userRoles.Count));
                                            // The role record is compared first, and only a
                                            // changed one is passed on to be written.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(userRole);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessUserRoles(userRole, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The weaponcategories key and path match. The reply is read into
                                // a list named descriptions that holds WeaponCategory items.
                                if (memberChangedDates.Where(a => a.table == "weaponcategories").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/weaponcategories";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<WeaponCategory> descriptions = await response1.Content.ReadFromJsonAsync<List<WeaponCategory>>(ct);

                                        for (int i = 0; i < descriptions.Count; i++)
                                        {
                                            WeaponCategory weaponCategory = descriptions[i];

                                            UpdateTask?.Invoke(string.Format("Wapen categorie typen {0} van {1} opslaan", i + 1, descriptions.Count));
                                            // As in the ammunition block, response2 is the record
                                            // check here, because response1 already names the HTTP
                                            // reply.
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(weaponCategory);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessWeaponCategories(weaponCategory, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // weapontypes reuses the name descriptions for its list of
                                // WeaponTypes. Each item is checked and written through
                                // ProcessWeaponTypes.
                                if (memberChangedDates.Where(a => a.table == "weapontypes").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/weapontypes";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<WeaponTypes> descriptions = await response1.Content.ReadFromJsonAsync<List<WeaponTypes>>(ct);

                                        for (int i = 0; i < descriptions.Count; i++)
                                        {
                                            WeaponTypes weaponType = descriptions[i];

                                            UpdateTask?.Invoke(string.Format("Wapen types {0} van {1} opslaan", i + 1, descriptions.Count));
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(weaponType);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessWeaponTypes(weaponType, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key and path are both usertagtypes. Each changed
                                // UserTagTypes record is written with ProcessUserTagTypes.
                                if (memberChangedDates.Where(a => a.table == "usertagtypes").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/usertagtypes";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<UserTagTypes> userTagTypes = await response1.Content.ReadFromJsonAsync<List<UserTagTypes>>(ct);

                                        for (int i = 0; i < userTagTypes.Count; i++)
                                        {
                                            UserTagTypes userTagType = userTagTypes[i];

                                            UpdateTask?.Invoke(string.Format("Tag type {0} van {1} opslaan", i + 1, userTagTypes.Count));
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(userTagType);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessUserTagTypes(userTagType, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The usertags key maps to the singular usertag endpoint, and
                                // changed records are written with ProcessUserTags.
                                if (memberChangedDates.Where(a => a.table == "usertags").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/usertag";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<UserTags> userTags = await response1.Content.ReadFromJsonAsync<List<UserTags>>(ct);

                                        for (int i = 0; i < userTags.Count; i++)
                                        {
                                            UserTags userTag = userTags[i];

                                            UpdateTask?.Invoke(string.Format("Tag {0} van {1} opslaan", i + 1, userTags.Count));
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(userTag);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessUserTags(userTag, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The weapons key fetches from weaponsregister. Unlike the tables
                                // above, these records skip IsNewerRecord: SaveWeapon is called
                                // for each one, and its result decides whether the server gets an
                                // acknowledgement.
                                if (memberChangedDates.Where(a => a.table == "weapons").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/weaponsregister";

                                    HttpResponseMessage response1 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response1.IsSuccessStatusCode)
                                    {
                                        List<Weapons> weaponsRegister = await response1.Content.ReadFromJsonAsync<List<Weapons>>(ct);

                                        for (int i = 0; i < weaponsRegister.Count; i++)
                                        {
                                            Weapons weapon = weaponsRegister[i];

                                            UpdateTask?.Invoke(string.Format("Wapen {0} van {1} opslaan", i + 1, weaponsRegister.Count));
                                            // SaveWeapon receives the record and the token. It
                                            // returns a SaveWeaponResponse whose RecordsDuplicated
                                            // and UpdatedWeapon values drive the next step.
                                            SaveWeaponResponse saveWeaponResponse = await Database.Weapons.SaveWeapon(weapon, db, ct);
                                            // Only a record not reported as duplicated is
                                            // acknowledged. A duplicate gets no post, and the loop
                                            // moves on to the next weapon.
                                            if (!saveWeaponResponse.RecordsDuplicated)
                                            {
                                                // Posts the UpdatedWeapon value from the save
                                                // result, not the record as it was received, to the
                                                // acknowledgement endpoint, with one request per
                                                // weapon.
                                                var response2 = await api.RequestPOST(ServerAddress + "/api/Base/weaponsregisteracknowledge", saveWeaponResponse.UpdatedWeapon, ct);
                                                // A non-success acknowledgement is neither retried
                                                // nor raised; the loop simply goes on to the next
                                                // weapon.
                                                if (response2.IsSuccessStatusCode)
                                                {
                                                    // Awaited before the next weapon is saved, so
                                                    // acknowledgements go out one at a time in list
                                                    // order. Any exception from it ends the group
                                                    // through the catch below.
                                                    await response2.EnsureSuccessStatusCodeAsJson();
                                                }
                                            }

                                        }
                                    }
                                }
                                // The canteen_items key maps to the canteen path. Records go
                                // through IsNewerRecord and then ProcessCanteenItems.
                                if (memberChangedDates.Where(a => a.table == "canteen_items").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/canteen";

                                    HttpResponseMessage responseCanteen = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseCanteen.IsSuccessStatusCode)
                                    {
                                        List<CanteenItems> items = await responseCanteen.Content.ReadFromJsonAsync<List<CanteenItems>>(ct);

                                        for (int i = 0; i < items.Count; i++)
                                        {
                                            CanteenItems item = items[i];

                                            UpdateTask?.Invoke(string.Format("Kantine artikelen {0} van {1} opslaan", i + 1, items.Count));
                                            // Canteen items reported as unchanged are not written;
                                            // the others are passed on with their existence flag.
                                            IsNewerRecordResponse response2 = await Database.Management.IsNewerRecord(item);
                                            if (response2.IsChanged)
                                            {
                                                if (!await Database.ProcessCanteenItems(item, response2.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // weapons_handout_history uses the whhistory endpoint and follows
                                // the weapons pattern: each entry is saved through
                                // Database.Weapons, and each non-duplicate is then acknowledged.
                                if (memberChangedDates.Where(a => a.table == "weapons_handout_history").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/whhistory";

                                    HttpResponseMessage responseWHHistory = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (responseWHHistory.IsSuccessStatusCode)
                                    {
                                        List<WeaponsHandoutHistory> wepenHistories = await responseWHHistory.Content.ReadFromJsonAsync<List<WeaponsHandoutHistory>>(ct);

                                        for (int i = 0; i < wepenHistories.Count; i++)
                                        {
                                            WeaponsHandoutHistory wepenHistory = wepenHistories[i];

                                            UpdateTask?.Invoke(string.Format("Wapen historie {0} van {1} opslaan", i + 1, wepenHistories.Count));
                                            // SaveWeaponsHandoutHistory returns a
                                            // SaveWeaponHandoutHistoryResponse. Its UpdatedWeapon
                                            // property holds the value posted back, and
                                            // RecordsDuplicated decides whether a post is sent at
                                            // all.
                                            SaveWeaponHandoutHistoryResponse response2 = await Database.Weapons.SaveWeaponsHandoutHistory(wepenHistory, db, ct);
                                            if (!response2.RecordsDuplicated)
                                            {
                                                // Acknowledgements go to whhistoryacknowledge one at
                                                // a time. A failed status is ignored here, as in the
                                                // weapons block.
                                                var response3 = await api.RequestPOST(ServerAddress + "/api/Base/whhistoryacknowledge", response2.UpdatedWeapon, ct);
                                                if (response3.IsSuccessStatusCode)
                                                {
                                                    // Awaited before the next history entry is saved. An
                                                    // exception from it ends the group through the catch
                                                    // below, so any later handout entries and tables are
                                                    // left for another run.
                                                    await response3.EnsureSuccessStatusCodeAsJson();
                                                }
                                            }


                                        }
                                    }
                                }
                                // The introducees key maps to the IntroduceeRegister endpoint.
                                // Changed records are written with ProcessIntroduceeRegister.
                                if (memberChangedDates.Where(a => a.table == "introducees").Count() > 0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel introducees ophalen"));
                                    url = ServerAddress + "/api/base/IntroduceeRegister";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<IntroduceeRegister> sytarex_type_register = await response2.Content.ReadFromJsonAsync<List<IntroduceeRegister>>(ct);

                                        for (int i = 0; i < sytarex_type_register.Count; i++)
                                        {
                                            IntroduceeRegister introductieRegister = sytarex_type_register[i];

                                            UpdateTask?.Invoke(string.Format("Introducees {0} van {1} opslaan", i + 1, sytarex_type_register.Count));
                                            // Each introducee record is checked before any write,
                                            // with the same skip rule for unchanged rows.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(introductieRegister);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessIntroduceeRegister(introductieRegister, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key "sytarex_type_register" covers three endpoints in turn. Keep
                                // all three conditions in sync if the server renames the table.
                                if (memberChangedDates.Where(a => a.table == "sytarex_type_register").Count() > 0)
                                {
                                    // The first of the three blocks sharing this key fetches
                                    // sytarexTypes and writes each changed record through
                                    // ProcessSytarexType.
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Tabel SYTAREX types ophalen"));
                                    url = ServerAddress + "/api/base/sytarexTypes";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<SytarexTypes> sytarex_types = await response2.Content.ReadFromJsonAsync<List<SytarexTypes>>(ct);

                                        for (int i = 0; i < sytarex_types.Count; i++)
                                        {
                                            SytarexTypes sytarex_type = sytarex_types[i];

                                            UpdateTask?.Invoke(string.Format("SYTAREX {0} van {1} opslaan", i + 1, sytarex_types.Count));
                                            // Type records are compared one by one, and only
                                            // changed ones reach the write call.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(sytarex_type);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessSytarexType(sytarex_type, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // This block and the next are keyed to the same
                                // "sytarex_type_register" entry as the SYTAREX types block above. One
                                // change to that table therefore triggers three fetches in a row:
                                // types, cards and results.
                                if (memberChangedDates.Where(a => a.table == "sytarex_type_register").Count() > 0)
                                {
                                    // Fetches the sytarex endpoint as a list of SytarexCards and
                                    // writes each changed card with ProcessSytarexTypeRegister.
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/sytarex";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<SytarexCards> sytarex_type_register = await response2.Content.ReadFromJsonAsync<List<SytarexCards>>(ct);

                                        for (int i = 0; i < sytarex_type_register.Count; i++)
                                        {
                                            SytarexCards sytarex_type = sytarex_type_register[i];

                                            UpdateTask?.Invoke(string.Format("SYTAREX {0} van {1} opslaan", i + 1, sytarex_type_register.Count));
                                            // The cards go through IsNewerRecord like the type
                                            // records above, each with its own existence flag.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(sytarex_type);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessSytarexTypeRegister(sytarex_type, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The results are fetched under the same table key as the two SYTAREX
                                // blocks before it.
                                if (memberChangedDates.Where(a => a.table == "sytarex_type_register").Count() > 0)
                                {
                                    // The last block of the group reads results from
                                    // sytarex_result and writes them with
                                    // ProcessSytarexTypeResult.
                                    MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Benodigde tabellen ophalen"));
                                    url = ServerAddress + "/api/base/sytarex_result";

                                    HttpResponseMessage response2 = await api.RequestGET(url, new Dictionary<string, string>()
                                    {
                                        ["LastSynchronizedUTC"] = LastSynchronizedUTC
                                    }, ct);
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        List<SytarexResults> sytarex_type_register = await response2.Content.ReadFromJsonAsync<List<SytarexResults>>(ct);

                                        for (int i = 0; i < sytarex_type_register.Count; i++)
                                        {
                                            SytarexResults sytarex_type = sytarex_type_register[i];

                                            UpdateTask?.Invoke(string.Format("ICCR {0} van {1} opslaan", i + 1, sytarex_type_register.Count));
                                            // Result rows are checked before writing, so a
                                            // repeated fetch of the same results only writes those
                                            // reported as changed.
                                            IsNewerRecordResponse response1 = await Database.Management.IsNewerRecord(sytarex_type);
                                            if (response1.IsChanged)
                                            {
                                                if (!await Database.ProcessSytarexTypeResult(sytarex_type, response1.RecordExists, db, ct))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Failures in the second group are logged and shown but do not
                                // change succeeded. Nothing after this reads that flag, and the
                                // method still finishes normally.
                                Debug.WriteLine(ex.Message);
                                // Blocks that ran before the failing one keep their writes. Blocks
                                // after it are not fetched in this run.
                                MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("[Fout]: " + ex.Message));
                            }
                        }

                        // Queued after both groups whether or not either group caught an
                        // exception, so this text alone does not mean every table was imported.
                        MainThread.BeginInvokeOnMainThread(() => UpdateTask?.Invoke("Alle tabellen zijn van de server opgeslagen"));
                    }
                }
            }
        }
    }
}
