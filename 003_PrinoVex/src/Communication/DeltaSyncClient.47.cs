/*
 * Pulls changed data from the server into the local database and reports progress to the UI as it
 * goes. CheckDeltaSync runs only from the Connected state and marks itself Syncing for the whole
 * run. It first fetches members and attendances in chunks of changed IDs, then starts all catalog
 * downloads at once and saves them one section at a time. Every `DownloadStatusChanged` message is
 * sent through the default `WeakReferenceMessenger`, and any status other than Syncing makes the
 * run stop at the next check. The per-section counts it collects in `results` feed
 * EmailDeltaSyncResults, which mails them only when the user has turned that preference on.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.EventRecorders;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Extensions;
using System.Diagnostics;
using System.Text.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Client used for sending data to the server.
    /// </summary>
    /// <remarks>
    /// The connect event need to be handled by the main thread,
    /// hence the implementation can be called from, but not be
    /// started on the main thread.
    /// </remarks>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Check delta sync.
        /// </summary>
        public async Task CheckDeltaSync()
        {
            // Only start when the connection is established
            if (DeltaSyncStatus != ClientConnectionStates.Connected) { return; }

            // Captured once so the final trace can report how long the whole run took in
            // milliseconds; a run that throws or stops early never reaches that trace.
            DateTime startTime = DateTime.Now;
            // Setting Syncing here does two jobs. It stops a second call from starting while this
            // run is active, because the guard above accepts only Connected. It is also the value
            // that every later check compares against, so anything that changes DeltaSyncStatus
            // during the run makes the run stop.
            Trace.WriteLine("[DELTASYNC] Checking sync files.");
            DeltaSyncStatus = ClientConnectionStates.Syncing;
            // Send message that the synchronisation process as started.
            // Received object is handled by IntegratedSyncStatusChanged;
            float progress = 0.02f;
            // The first progress message goes out before any network call. It always shows 0.02
            // with the "Aanmaken" label, whatever happened in an earlier run.
            WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = progress, TextProperty = "Aanmaken" }));

            // We save files into a list.
            List<StructuredData> receivedFiles = new List<StructuredData>();
            // We track the results here.
            Dictionary<string, int> results = new Dictionary<string, int>();
            // Any exception from a server call, a database save or a result key that is already in
            // the dictionary ends up in the catch below. Records saved before the failure stay in
            // the database, and no completion is reported to the server.
            try
            {

                // WAL mode stays on for every save below. The success path and the catch both turn
                // it off again, but the early returns on a status change leave the try block
                // without doing so.
                EnableDatabaseWALMode();

                #region Member
                // progress is a float and 0.02 is a double, so the sum is a double and needs the
                // cast back to float. With progress at 0.02 the bar shows 0.04.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Leden" }));
                // This is the first of several status checks. Any other value for DeltaSyncStatus
                // returns at once and skips every later step in the try block, including the
                // completion call, the file extraction and the reset to Connected.
                if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }
                // The server returns only the IDs of members that changed, each with a changed
                // date. The full records are fetched per chunk below, and a null list means no
                // members are processed.
                List<MemberChangedDateResponse>? result = await Client.GetMemberSyncAsync();
                // This counts only the members for which ParseMemberAndStoreToDatabase returned
                // true, not every member received from the server.
                int num = 0;
                // With a null or empty list the chunk loop is skipped. The "Leden" entry is still
                // added further down with a count of 0.
                if (result != null)
                {
                    // The chunk loop steps i by SPLIT_INTO_X. With 250 IDs and a chunk size of
                    // 100, i takes the values 0, 100 and 200, and the last chunk holds the
                    // remaining 50 IDs.
                    if (result.Count() > 0)
                    {
                        // Split objects to 100 part blocks, so we don't overload the server.
                        for (int i = 0; i < result.Count(); i += IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X)
                        {
                            // Skip and Take cut out the IDs for this chunk. Take returns fewer
                            // items than SPLIT_INTO_X on the last pass instead of failing.
                            var membersToSelect = result
                                .Skip(i)
                                .Take(IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X)
                                .ToList();

                            // Select the data by id
                            IntegratedGetMembersDeltaSync jsonObject = new IntegratedGetMembersDeltaSync()
                            {
                                MemberIDs = membersToSelect.Select(p => p.ID).ToList()
                            };

                            // foreach member we now need to fetch recursivally the
                            // 1. Member
                            // 2. FamilyMembers
                            // 3. Relations
                            // 4. Main Document
                            // 5. FileDocument
                            // 6. Center
                            // 7. Emails
                            // 8. Addresses
                            // 9. Notes
                            // 10. ...

                            // Then we store them in our database
                            var data = await Client.GetMembersDeltaSyncAsync(jsonObject);
                            // Members in a chunk are handled one after another, and each one is
                            // awaited before the next starts. A slow file download therefore holds
                            // up the whole chunk.
                            foreach (var member in data.Members)
                            {
                                // Each weapon permit costs one GetFileAsync request, and the
                                // requests run one at a time. The file is fetched even when
                                // MainDoc is null, and in that case the result is dropped.
                                foreach (var memberWeaponPermit in member.MemberWeaponPermit)
                                {
                                    // Get file
                                    var fileResult = await Client.GetFileAsync(memberWeaponPermit.MainDocId);

                                    // The downloaded file content is put onto the nested main
                                    // document before the member is saved, so it is stored
                                    // together with the member record.
                                    if (memberWeaponPermit.MainDoc is not null)
                                    {
                                        // Only FileString is copied across from the downloaded
                                        // file; the other properties of the file result are not
                                        // used here.
                                        memberWeaponPermit.MainDoc.FileString = fileResult.FileString;
                                    }
                                }
                                // Save data
                                bool isMemberNewOrError = await ParseMemberAndStoreToDatabase(member);

                                // Update outside
                                if (IntegratedUpdateWindowString != "")
                                {
                                    // The colour message is sent once for every member saved, as
                                    // long as IntegratedUpdateWindowString is not empty.
                                    // InvokeUIAsync is not awaited, so the loop goes on without
                                    // waiting for the UI thread. The "Success" resource is read
                                    // inside the lambda, which runs on the UI thread.
                                    TaskExtensions.InvokeUIAsync(() => { WeakReferenceMessenger.Default.Send(new IntegratedUpdateWindowColor(new IntegratedUpdateWindowColorProperties() { Color = Application.Current.Resources["Success"].ToString() })); });
                                }

                                // Update the count.
                                if (isMemberNewOrError)
                                {
                                    // The count grows only when the store call returns true, so
                                    // members that were already present and unchanged may not be
                                    // counted.
                                    num++;
                                }
                            }

                            // Update status
                            int counter = i > result.Count() ? result.Count() : i;
                            // This uses integer division, so the fraction is rounded down before
                            // it reaches Percentage.Of. With i = 100 and 250 members, 10000 / 250
                            // passes 40 on. Because i is the start of the chunk, the first chunk
                            // always passes 0.
                            progress = Percentage.Of(16, (i * 100) / result.Count());

                            // Send message that the synchronisation process as started.
                            // Received object is handled by IntegratedSyncStatusChanged;
                            if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }
                            // The status check just before this message lets a stop request take
                            // effect between chunks without sending another progress update.
                            WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = progress, TextProperty = $"{counter}/{result.Count()}" }));
                        }
                    }
                }
                // This line sits outside the null check, so "Leden" is always present in the
                // results, with 0 when the server returned nothing.
                results.Add("Leden", num); // Update the count.
                #endregion Member

                #region Attendance
                // This message still builds on whatever value the member loop left in progress.
                // With no members that value is 0.02, so the bar shows 0.04.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Aanwezigheden" }));
                // This is a second stop point, between the member phase and the attendance phase.
                if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }
                // As with members, only the changed IDs come back first, and the full attendance
                // records are fetched chunk by chunk below.
                List<AttendanceChangedDateResponse> attendenceResult = await Client.GetAttendanceDeltaSyncAsync();
                // This counts the attendances that produced a file to keep, not every attendance
                // that was stored.
                int attendenceNum = 0;
                // If the list is null, the attendance count, the reset to 0.30 and the "Berichten"
                // message are all skipped, because they sit inside this block.
                if (attendenceResult != null)
                {
                    // An empty list skips the chunk loop, but "Aanwezigheden" is still added with
                    // 0 and progress still jumps to 0.30.
                    if (attendenceResult.Count() > 0)
                    {
                        // Split objects to 100 part blocks, so we don't overload the server.
                        for (int i = 0; i < attendenceResult.Count(); i += IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X)
                        {
                            // The chunking is the same as for members: the chunk size comes from
                            // IntegratedGetMembersDeltaSyncConstant, and the IDs travel in the
                            // AttendanceIDs property of the same request type.
                            var membersToSelect = attendenceResult
                                .Skip(i)
                                .Take(IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X)
                                .ToList();

                            // Select the data by id
                            IntegratedGetMembersDeltaSync jsonObject = new IntegratedGetMembersDeltaSync()
                            {
                                AttendanceIDs = membersToSelect.Select(p => p.ID).ToList()
                            };

                            // Then we store them in our database
                            var data = await Client.GetAttendancesDeltaSyncAsync(jsonObject);
                            // Although the loop variable is called member, each item here is an
                            // attendance record taken from data.Attendances.
                            foreach (var member in data.Attendances)
                            {
                                // Save data
                                var receivedFile = await ParseMessageAndStoreInDatabase(member);
                                // A null return means there is nothing to queue. Non-null results
                                // are kept in receivedFiles until ExtractFilesFromReceivedFiles
                                // runs near the end.
                                if (receivedFile != null)
                                {
                                    // The collected items are written out only after the server
                                    // has been told the sync is complete. If the run stops or
                                    // fails before that point, they are lost.
                                    receivedFiles.Add(receivedFile);
                                    // The counter grows in step with receivedFiles, so the
                                    // reported attendance count equals the number of items queued.
                                    attendenceNum++; // Update the count.
                                }
                            }

                            // Update status
                            int counter = i + IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X > attendenceResult.Count() ? attendenceResult.Count() : i + IntegratedGetMembersDeltaSyncConstant.SPLIT_INTO_X;
                            // counter is the end of the chunk, capped at the total. With 250 items
                            // and a chunk size of 100 it reads 100, 200 and then 250. That value
                            // goes to Percentage.From together with the total and the two bounds,
                            // 30 and 16.
                            progress = Percentage.From(attendenceResult.Count, counter, 30, 16);

                            // Send message that the synchronisation process as started.
                            // Received object is handled by IntegratedSyncStatusChanged;
                            if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }
                            // The message text shows how far the run has got, such as "200/250",
                            // using the capped end of the chunk computed above.
                            WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = progress, TextProperty = $"{counter}/{attendenceResult.Count()}" }));
                        }
                    }
                    // Unlike "Leden", this key is added only when the server list was not null, so
                    // it can be missing from the email table.
                    results.Add("Aanwezigheden", attendenceNum); // Update the count.

                    // This replaces the value left by the loop. Every later section message
                    // therefore shows 0.32, because each one adds 0.02 to this fixed 0.30 and
                    // never stores the result back into progress.
                    progress = 0.30f;

                    // Send message that the synchronisation process as started.
                    // Received object is handled by IntegratedSyncStatusChanged;
                    WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = progress, TextProperty = $"Berichten" }));
                }
                #endregion Attendance

                #region Misc.
                // This is the last stop point before the catalog phase. Past it, every catalog
                // request below is started before any of them is awaited, so they download at the
                // same time. They are then awaited one at a time in section order. If an earlier
                // await throws, the tasks that were not yet awaited keep running, but nothing
                // reads their results.
                if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }

                // Start the async method
                Task<List<Caliber>?> getCaliberSyncTask = Client.GetCaliberSyncAsync();
                Task<List<CaliberTypes>?> getCaliberTypesSyncTask = Client.GetCaliberTypesSyncAsync(); // JSON object
                Task<List<AmmunitionCategories>?> getAmmunitionCategoriesSyncTask = Client.GetAmmunitionCategoriesSyncAsync();
                Task<List<Ammunition>?> getAmmunitionTypesSyncTask = Client.GetAmmunitionSyncAsync();
                Task<List<WalletTransactionHistory>?> getWalletTransactionHistorySyncTask = Client.GetWalletTransactionHistorySyncAsync(); // JSON object
                Task<List<SalesDataHistory>?> getSalesDataHistorySyncTask = Client.GetSalesDataHistorySyncAsync(); // JSON object
                Task<List<AttendanceHistory>?> getAttendanceHistorySyncTask = Client.GetAttendanceHistorySyncAsync();
                Task<List<AttendanceStatusType>?> getAttendanceStatusTypeSyncTask = Client.GetAttendanceStatusTypeSyncAsync();
                Task<List<MemberCategories>?> getMemberCategoriesSyncTask = Client.GetMemberCategoriesSyncAsync();
                Task<List<Target>?> getTargetSyncTask = Client.GetTargetSyncAsync();
                Task<List<UserRoles>?> getUserRolesSyncTask = Client.GetUserRolesSyncAsync();
                Task<List<WeaponCategory>?> getWeaponCategorySyncTask = Client.GetWeaponCategorySyncAsync();
                Task<List<WeaponTypes>?> getWeaponTypesSyncTask = Client.GetWeaponTypesSyncAsync();
                Task<List<UserTagTypes>?> getUserTagTypesSyncTask = Client.GetUserTagTypesSyncAsync();
                Task<List<UserTags>?> getUserTagsSyncTask = Client.GetUserTagsSyncAsync();
                Task<List<Weapons>?> GetWeaponsSyncAsyncTask = Client.GetWeaponsSyncAsync();
                Task<List<CanteenItems>?> getCanteenItemsSyncTask = Client.GetCanteenItemsSyncAsync();
                Task<List<WeaponsHandoutHistory>?> getWeaponsHandoutHistorySyncTask = Client.GetWeaponsHandoutHistorySyncAsync();
                Task<List<IntroduceeRegister>?> GetIntroduceeRegistersSyncTask = Client.GetIntroduceeRegistersSyncAsync();
                Task<List<SytarexTypes>?> GetSytarexTypesSyncTask = Client.GetSytarexTypesSyncAsync();
                Task<List<SytarexCards>?> GetSytarexCardsSyncTask = Client.GetSytarexCardsSyncAsync();
                Task<List<SytarexResults>?> GetSytarexResultsSyncTask = Client.GetSytarexResultsSyncAsync();
                Task<List<Setting>?> GetSettingSyncTask = Client.GetSettingSyncAsync();
                Task<List<UserSettings>?> GetUserSettingSyncTask = Client.GetUserSettingSyncAsync();
                // From here on each section sends its label before awaiting its own task, so the
                // label shows which download the run is waiting on.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Kalibers" }));

                #region Caliber
                // If the request failed, awaiting the task rethrows its exception here, which
                // sends the whole run to the catch.
                List<Caliber>? caliberResult = await getCaliberSyncTask;
                if (caliberResult != null)
                {
                    // The count added here is the number of records received, and it is added
                    // before any save. It therefore includes records that the newer-record check
                    // skips.
                    results.Add("Kalibers", caliberResult.Count());
                    foreach (var object2 in caliberResult)
                    {
                        // This is a plain rename of the loop variable, without any conversion.
                        Caliber caliberRecord = object2;

                        // Parse type
                        if (caliberRecord.CaliberType != null)
                        {
                            // The nested caliber type is saved without the timestamp check, before
                            // its caliber. The Calibertype section below may save the same type
                            // again through its own check.
                            await Database.Database.SaveItemAsync(caliberRecord.CaliberType);
                        }

                        // The string is the table name that CheckIsNewerRecord compares against.
                        // The record is saved only when the check returns true for this table, ID
                        // and UpdateDateTime.
                        bool isNewerRecord = await CheckIsNewerRecord("Calibers", caliberRecord.ID, caliberRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            // The save happens only after the nested type has been written, so the
                            // type is already in the database when its caliber is stored.
                            await Database.Database.SaveItemAsync(caliberRecord);
                        }
                    }
                }
                #endregion Caliber

                #region Calibertype
                // The progress value is the same 0.32 as in the other sections; only the label
                // changes.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Kaliber typen" }));

                // This task was started earlier, so it may already have finished while calibers
                // were being saved.
                List<CaliberTypes>? caliberTypesResult = await getCaliberTypesSyncTask;
                if (caliberTypesResult != null)
                {
                    // Every dictionary key has to be unique. Reusing an existing label for a new
                    // section would make Add throw and end the run in the catch.
                    results.Add("Kaliber typen", caliberTypesResult.Count());
                    foreach (var object2 in caliberTypesResult)
                    {
                        CaliberTypes caliberTypeRecord = object2;
                        // The table name here is "CaliberTypes", which differs from the "Calibers"
                        // table used in the section above.
                        bool isNewerRecord = await CheckIsNewerRecord("CaliberTypes", caliberTypeRecord.ID, caliberTypeRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(caliberTypeRecord);
                        }
                    }
                }
                #endregion Calibertype

                #region Ammunition categories
                // The label reads "Kogel categorie", while the results key below is "Kogel typen".
                // Only the key appears in the email table.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Kogel categorie" }));

                List<AmmunitionCategories>? ammunitionCategoriesResult = await getAmmunitionCategoriesSyncTask;
                if (ammunitionCategoriesResult != null)
                {
                    // The key text is independent of the progress label above it, and this key is
                    // the one that shows up in the email.
                    results.Add("Kogel typen", ammunitionCategoriesResult.Count());
                    foreach (var object2 in ammunitionCategoriesResult)
                    {
                        AmmunitionCategories ammunitionCategoryRecord = object2;
                        // This section saves only the categories that pass the newer-record check.
                        bool isNewerRecord = await CheckIsNewerRecord("AmmunitionCategories", ammunitionCategoryRecord.ID, ammunitionCategoryRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(ammunitionCategoryRecord);
                        }
                    }
                }
                #endregion Ammunition categories

                #region Ammunition
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Kogels" }));

                // The results come from GetAmmunitionSyncAsync, which was stored in a task
                // variable named for ammunition types.
                List<Ammunition>? ammunitiesResult = await getAmmunitionTypesSyncTask;
                if (ammunitiesResult != null)
                {
                    results.Add("Kogels", ammunitiesResult.Count());
                    foreach (var object2 in ammunitiesResult)
                    {
                        Ammunition ammunitionRecord = object2;

                        // Parse type
                        if (ammunitionRecord.AmmunitionCategory != null)
                        {
                            // As with calibers, the nested category is saved without any timestamp
                            // check, before the ammunition record itself.
                            await Database.Database.SaveItemAsync(ammunitionRecord.AmmunitionCategory);
                        }

                        // The ammunition record is checked against the table named
                        // "AmmunitionTypes".
                        bool isNewerRecord = await CheckIsNewerRecord("AmmunitionTypes", ammunitionRecord.ID, ammunitionRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(ammunitionRecord);
                        }
                    }
                }
                #endregion Ammunition

                #region Wallet transaction
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Wallet transacties" }));

                // Wallet transactions skip the newer-record check entirely; every record received
                // is saved.
                List<WalletTransactionHistory>? walletTransactionHistoryResult = await getWalletTransactionHistorySyncTask;
                if (walletTransactionHistoryResult != null)
                {
                    results.Add("Wallet transacties", walletTransactionHistoryResult.Count());
                    foreach (WalletTransactionHistory object2 in walletTransactionHistoryResult)
                    {
                        // SaveItemAsync is called once for each record, and each call is awaited
                        // before the next one.
                        await Database.Database.SaveItemAsync(object2);
                    }
                }
                #endregion Wallet transaction

                #region Sales data
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Verkopen data" }));

                // Sales history is saved in the same way, with every record stored and no
                // timestamp check.
                List<SalesDataHistory>? salesDataHistoryResult = await getSalesDataHistorySyncTask;
                if (salesDataHistoryResult != null)
                {
                    results.Add("Verkopen data", salesDataHistoryResult.Count());
                    foreach (SalesDataHistory object2 in salesDataHistoryResult)
                    {
                        // Every received sales record is passed to SaveItemAsync, one at a time.
                        await Database.Database.SaveItemAsync(object2);
                    }
                }
                #endregion Sales data

                #region Attendance history
                // This label is in English, unlike most of the other section labels.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Attendance history" }));
                List<AttendanceHistory>? attendanceHistoryResults = await getAttendanceHistorySyncTask;
                if (attendanceHistoryResults != null)
                {
                    results.Add("Attendance history", attendanceHistoryResults.Count());
                    foreach (var object2 in attendanceHistoryResults)
                    {
                        AttendanceHistory attendanceHistoryRecord = object2;
                        // Attendance history is compared on RequestDateTime rather than
                        // UpdateDateTime.
                        bool isNewerRecord = await CheckIsNewerRecord("AttendanceHistory", attendanceHistoryRecord.ID, attendanceHistoryRecord.RequestDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(attendanceHistoryRecord);
                        }
                    }
                }
                #endregion Attendance history

                #region Attendance status type
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Attendance status type" }));
                // Attendance status types are saved without the newer-record check.
                List<AttendanceStatusType>? attendanceStatusTypeResults = await getAttendanceStatusTypeSyncTask;
                if (attendanceStatusTypeResults != null)
                {
                    results.Add("Attendance status type", attendanceStatusTypeResults.Count());
                    foreach (AttendanceStatusType object2 in attendanceStatusTypeResults)
                    {
                        // Every received status type is saved, one awaited call after another.
                        await Database.Database.SaveItemAsync(object2);
                    }
                }
                #endregion Attendance status type

                #region Member categories
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Member categories" }));
                // Member categories go through the newer-record check against the
                // "MemberCategories" table.
                List<MemberCategories>? memberCategoriesResult = await getMemberCategoriesSyncTask;
                if (memberCategoriesResult != null)
                {
                    results.Add("Member categories", memberCategoriesResult.Count());
                    foreach (var object2 in memberCategoriesResult)
                    {
                        MemberCategories memberCatogoryRecord = object2;
                        // The record is saved only when the check returns true for its ID and
                        // UpdateDateTime.
                        bool isNewerRecord = await CheckIsNewerRecord("MemberCategories", memberCatogoryRecord.ID, memberCatogoryRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(memberCatogoryRecord);
                        }
                    }
                }
                #endregion Member categories

                #region Target
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Doelen" }));

                // Targets are checked against the "Targets" table before saving.
                List<Target>? targetResult = await getTargetSyncTask;
                if (targetResult != null)
                {
                    results.Add("Doelen", targetResult.Count());
                    foreach (var object2 in targetResult)
                    {
                        Target targetRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("Targets", targetRecord.ID, targetRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(targetRecord);
                        }
                    }
                }
                #endregion Target

                #region User roles
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "User roles" }));

                // User roles are checked against the "UserRoles" table.
                List<UserRoles>? userRolesResult = await getUserRolesSyncTask;
                if (userRolesResult != null)
                {
                    results.Add("User roles", userRolesResult.Count());
                    foreach (var object2 in userRolesResult)
                    {
                        UserRoles userRoleRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("UserRoles", userRoleRecord.ID, userRoleRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(userRoleRecord);
                        }
                    }
                }
                #endregion User roles

                #region Weapon categories
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Weapon categories" }));
                // Weapon categories are checked against the "WeaponCategories" table.
                List<WeaponCategory>? weaponCategoriesResult = await getWeaponCategorySyncTask;
                if (weaponCategoriesResult != null)
                {
                    results.Add("Weapon categories", weaponCategoriesResult.Count());
                    foreach (var object2 in weaponCategoriesResult)
                    {
                        WeaponCategory weaponCategoryRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("WeaponCategories", weaponCategoryRecord.ID, weaponCategoryRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(weaponCategoryRecord);
                        }
                    }
                }

                #endregion Weapon categories

                #region Weapon types
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Wapens typen" }));

                // Weapon types are checked against the "WeaponTypes" table.
                List<WeaponTypes>? weaponTypesResult = await getWeaponTypesSyncTask;
                if (weaponTypesResult != null)
                {
                    results.Add("Wapens typen", weaponTypesResult.Count());
                    foreach (var object2 in weaponTypesResult)
                    {
                        WeaponTypes weaponTypeRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("WeaponTypes", weaponTypeRecord.ID, weaponTypeRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(weaponTypeRecord);
                        }
                    }
                }
                #endregion Weapon types

                #region Usertag types
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Tag type" }));
                // User tag types are checked against the "UserTagTypes" table.
                List<UserTagTypes>? userTagTypesResult = await getUserTagTypesSyncTask;
                if (userTagTypesResult != null)
                {
                    results.Add("Tag type", userTagTypesResult.Count());
                    foreach (var object2 in userTagTypesResult)
                    {
                        UserTagTypes userTagTypeRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("UserTagTypes", userTagTypeRecord.ID, userTagTypeRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(userTagTypeRecord);
                        }
                    }
                }
                #endregion Usertag types

                #region Usertag
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Tag" }));
                // This section is awaited after the tag types section, so in the save order the
                // tag types come first.
                List<UserTags>? userTagsResult = await getUserTagsSyncTask;
                if (userTagsResult != null)
                {
                    results.Add("Tag", userTagsResult.Count());
                    foreach (var object2 in userTagsResult)
                    {
                        UserTags userTagRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("UserTags", userTagRecord.ID, userTagRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(userTagRecord);
                        }
                    }
                }
                #endregion Usertag

                #region Weapons
                // The progress label reads "Gewaren", while the results key below is "Wapens".
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Gewaren" }));
                List<Weapons>? weaponsResult = await GetWeaponsSyncAsyncTask;
                if (weaponsResult != null)
                {
                    // The count covers every weapon received, including those whose record is not
                    // saved afterwards.
                    results.Add("Wapens", weaponsResult.Count());
                    foreach (var object2 in weaponsResult)
                    {
                        // Parse document
                        if (object2.Document is not null)
                        {
                            // A weapon's document is saved whenever it is present, even when the
                            // weapon record itself fails the newer-record check below.
                            await Database.Database.SaveItemAsync(object2.Document);
                        }

                        Weapons weaponRecord = object2;
                        // The weapon record is checked against the "Weapons" table using its
                        // UpdateDateTime.
                        bool isNewerRecord = await CheckIsNewerRecord("Weapons", weaponRecord.ID, weaponRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(weaponRecord);
                        }

                    }
                }
                #endregion  Weapons

                #region Canteen item object
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Kantine items" }));

                // Canteen items are checked against the "CanteenItems" table.
                List<CanteenItems>? canteenItemsResult = await getCanteenItemsSyncTask;
                if (canteenItemsResult != null)
                {
                    results.Add("Kantine items", canteenItemsResult.Count());
                    foreach (var object2 in canteenItemsResult)
                    {
                        CanteenItems canteenItemRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("CanteenItems", canteenItemRecord.ID, canteenItemRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(canteenItemRecord);
                        }
                    }
                   
                }
                #endregion Canteen item

                #region FireArmsHandover
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Wapen overdracht" }));

                // Weapon handouts are checked against the "WeaponHandouts" table, and like
                // attendance history they use RequestDateTime.
                List<WeaponsHandoutHistory>? weaponsHandoutHistoryResult = await getWeaponsHandoutHistorySyncTask;
                if (weaponsHandoutHistoryResult != null)
                {
                    results.Add("Wapen overdracht", weaponsHandoutHistoryResult.Count());
                    foreach (var object2 in weaponsHandoutHistoryResult)
                    {
                        WeaponsHandoutHistory weaponsHandoutHistoryRecord = object2;
                        // RequestDateTime is the timestamp passed to the newer-record check here.
                        bool isNewerRecord = await CheckIsNewerRecord("WeaponHandouts", weaponsHandoutHistoryRecord.ID, weaponsHandoutHistoryRecord.RequestDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(weaponsHandoutHistoryRecord);
                        }
                    }
                }
                #endregion FireArmsHandover

                #region IntroduceeRegister
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "ICS leerlingen" }));

                // Introducee registers are checked against the "IntroduceeRegisters" table.
                List<IntroduceeRegister>? introduceeRegisterResult = await GetIntroduceeRegistersSyncTask;
                if (introduceeRegisterResult != null)
                {
                    results.Add("ICS leerlingen", introduceeRegisterResult.Count());
                    foreach (var object2 in introduceeRegisterResult)
                    {
                        IntroduceeRegister introduceeRegisterRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("IntroduceeRegisters", introduceeRegisterRecord.ID, introduceeRegisterRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(introduceeRegisterRecord);
                        }
                    }
                }
                #endregion IntroduceeRegister

                #region ICS SytarexTypes
                // The same "ICS beoordelingen" label is used for all three Sytarex sections, so
                // the UI text does not change between them.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "ICS beoordelingen" }));

                List<SytarexTypes>? SytarexTypesResult = await GetSytarexTypesSyncTask;
                if (SytarexTypesResult != null)
                {
                    // The results key "ICS typen" differs from the progress label used for this
                    // section.
                    results.Add("ICS typen", SytarexTypesResult.Count());
                    foreach (var object2 in SytarexTypesResult)
                    {
                        SytarexTypes sytarexTypesRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("SytarexTypes", sytarexTypesRecord.ID, sytarexTypesRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(sytarexTypesRecord);
                        }
                    }
                }
                #endregion SytarexTypes

                #region ICS SytarexCards
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "ICS beoordelingen" }));

                // Sytarex cards are counted under "ICS items" and checked against the
                // "SytarexCards" table.
                List<SytarexCards>? SytarexCardsResult = await GetSytarexCardsSyncTask;
                if (SytarexCardsResult != null)
                {
                    results.Add("ICS items", SytarexCardsResult.Count());
                    foreach (var object2 in SytarexCardsResult)
                    {
                        SytarexCards sytarexCardsRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("SytarexCards", sytarexCardsRecord.ID, sytarexCardsRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(sytarexCardsRecord);
                        }
                    }
                }
                #endregion ICS SytarexCards

                #region ICS SytarexResults
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "ICS beoordelingen" }));

                // Sytarex results are the section that actually uses the "ICS beoordelingen" key
                // in the results dictionary.
                List<SytarexResults>? SytarexResultsResult = await GetSytarexResultsSyncTask;
                if (SytarexResultsResult != null)
                {
                    results.Add("ICS beoordelingen", SytarexResultsResult.Count());
                    foreach (var object2 in SytarexResultsResult)
                    {
                        SytarexResults sytarexResultRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("SytarexResults", sytarexResultRecord.ID, sytarexResultRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(sytarexResultRecord);
                        }
                    }
                }
                #endregion SytarexResults

                #region Settings
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Instellingen" }));

                // Settings are checked against the "Settings" table.
                List<Setting>? settingResult = await GetSettingSyncTask;
                if (settingResult != null)
                {
                    results.Add("Instellingen", settingResult.Count());
                    foreach (var object2 in settingResult)
                    {
                        Setting settingRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("Settings", settingRecord.ID, settingRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(settingRecord);
                        }
                    }
                }
                #endregion Settings

                #region User settings
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(progress + 0.02), TextProperty = "Gebruiker instellingen" }));

                // User settings are the last catalog section to be awaited.
                List<UserSettings>? userSettingResult = await GetUserSettingSyncTask;
                if (userSettingResult != null)
                {
                    results.Add("Gebruiker instellingen", userSettingResult.Count());
                    foreach (var object2 in userSettingResult)
                    {
                        UserSettings userSettingRecord = object2;
                        bool isNewerRecord = await CheckIsNewerRecord("UserSettings", userSettingRecord.ID, userSettingRecord.UpdateDateTime);
                        if (isNewerRecord)
                        {
                            await Database.Database.SaveItemAsync(userSettingRecord);
                        }
                    }
                }
                #endregion User settings

                // The bar jumps to a fixed 0.60 with the "Gereed" label, whatever value progress
                // reached before.
                WeakReferenceMessenger.Default.Send(new DownloadStatusChanged(new DownloadStatusChangedCallback() { PercentageComplete = (float)(0.60), TextProperty = $"Gereed" }));
                // The run pauses 200 ms before the final status check.
                await Task.Delay(200);

                // This is the last stop point. After it the run reports completion to the server
                // and records its success locally, even though the file extraction below has not
                // yet run.
                if (DeltaSyncStatus != ClientConnectionStates.Syncing) { return; }

                // Let the server know that we are done.
                await Client.SetDeltaSyncCompleteAsync(new IntegratedSetDeltaSyncComplete());
                // Store that the delta sync request has been completed.
                checkBool = NumberRandomizer.FetchRandomNumber();
                // successFile holds the string form of the same random value that is stored as the
                // success preference. Both are fields shared with other parts of this partial
                // class.
                successFile = checkBool.ToString();
                // The completion time is stored as Unix seconds, based on local DateTime.Now and
                // converted by the extension method.
                Preferences.Default.Set(SettingsConstant.USER_LAST_DELTASYNC_DATETIME, DateTime.Now.ToUnixTimeStampSeconds());
                Preferences.Default.Set(SettingsConstant.USER_LAST_DELTASYNC_SUCCESS, checkBool);
                #endregion Misc.

                #region Files
                // This writes out the items gathered during the attendance phase. An exception
                // here goes to the catch, even though the completion has already been recorded.
                await ExtractFilesFromReceivedFiles(receivedFiles);
                #endregion Files
                // This is the success-path counterpart of EnableDatabaseWALMode at the start. The
                // catch makes the same call.
                await DisableDatabaseWALMode();

                // Send email to user with failed record count.
                await EmailDeltaSyncResults(results);

                // The status goes back to Connected only after the email step, so another
                // CheckDeltaSync call cannot start before the whole run has finished.
                DeltaSyncStatus = ClientConnectionStates.Connected;

                // The elapsed time covers everything from the first status message to this point,
                // including the email step.
                Trace.WriteLine($"[INFO] Delta sync is completed in: {DateTime.Now.Subtract(startTime).TotalMilliseconds}ms");
            }
            catch (Exception e)
            {
                // Only the message and the stack trace are logged; inner exceptions are not
                // written out.
                Trace.WriteLine($"[ERROR] Could not perform delta sync: {e.Message}: {e.StackTrace}");
                // The exception is also handed to EventTracker through a method named for error
                // handling.
                EventTracker.SendEventWithErrorHandling(e);
                // Resetting to Connected lets the next CheckDeltaSync call run. Without it, the
                // guard at the top would block every later run.
                DeltaSyncStatus = ClientConnectionStates.Connected;
                // If this call throws as well, the exception leaves CheckDeltaSync, but the status
                // has already been set back to Connected.
                await DisableDatabaseWALMode();
            }
        }
        /// <summary>
        /// Takes the section counts built by CheckDeltaSync, keyed by label, and asks the server to
        /// send them as a mail. It is called only on the success path of a full run.
        /// </summary>
        private async Task EmailDeltaSyncResults(Dictionary<string, int> caches)
        {
            // Only send command when the preference is set to true.
            if (Preferences.Default.Get<bool>(SettingsConstant.USER_SETTINGS_ALERT_PROCESS_RESULTS, false) == false) { return; }

            // An email is sent only when the counts add up to more than 0. For example, {"Leden":
            // 0, "Kalibers": 3} sums to 3 and is mailed, while a dictionary with only zeros
            // returns early.
            if (caches.Sum(kvp => kvp.Value) == 0)
            {
                // A run that brought in no records therefore produces no mail, even when the
                // preference is on.
                return;
            }

            // The subject contains the local send time in friendly form. The body is a table with
            // "Resultaat" as its title and the columns "Cache" and "Aantal records".
            EmailViewModel model = new EmailViewModel()
            {
                Subject = $"Integrated sync results: {DateTime.Now.ToFriendlyDateTimeString()}",
                Body = StringExtensions.AddDictionaryAsTable("Resultaat", caches, "Cache", "Aantal records"),
            };

            // The model is sent as the string returned by its ToString, stored under the "model"
            // key.
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "model", model.ToString() } };
            // JsonSerializer turns the one-entry dictionary into a JSON object of the form
            // {"model": "..."}. That JSON becomes the command message passed to
            // TriggerCommandAsync, together with the SendMailNotification message type.
            string item = JsonSerializer.Serialize(parameters);

            // Get the message body
            string message = $"{item}";
            // Get the message type
            CommandMessageType messageType = CommandMessageType.SendMailNotification;

            /// Call the server command.
            await Client.TriggerCommandAsync(TriggerCommandAsync(message, messageType));
        }
    }
}
