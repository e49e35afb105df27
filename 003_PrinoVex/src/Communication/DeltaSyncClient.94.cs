/*
 * Pulls members the server reports as changed since this device's last sync, then pushes local
 * changes of many record kinds back to the server. A sync first stores the list from
 * GetMembersLastChangedDate in the changedDateResponses field. GetMissingMembers posts that list
 * and gets back the ids to fetch, and each member is then saved to the local database. The
 * parameterless overload then runs the uploads one after another. Most upload methods set the
 * shared RecordName, UploadURL and progress-bound properties before handing this instance to
 * base.UploadEntities, so they must not run at the same time. Failures are reported to crash and
 * telemetry services instead of being rethrown, and a failed step returns false, null or an empty
 * list.
 */
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using static System.Net.Mime.MediaTypeNames;
using Syncfusion.Maui.Picker;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Each upload method reuses the same instance properties as the settings for the next
    /// base.UploadEntities call. One instance can therefore drive only one upload at a time.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Written at the start of each sync and read by GetMissingMembers, so it must be set
        /// before that call. GetMissingMembers treats null as "nothing to ask for" and returns an
        /// empty list.
        /// </summary>
        List<MemberChangedDateResponse>? changedDateResponses = new();

        /// <summary>
        /// Returns the same progress object it was given, updated in place. If an exception stops
        /// the loop, the members already saved stay saved and SyncMembersReceived and
        /// NumberOfProcessedMembers reflect only those. The ids still come from the server even
        /// when progress.SyncMembers is supplied; that list is only where the member data is read
        /// from.
        /// </summary>
        public async Task<SynchronizationProgress> SynchronizeWithServerAsync(SynchronizationProgress progress)
        {
            try
            {
                changedDateResponses = await GetMembersLastChangedDate();
                // Throwing here skips the rest of the download and jumps to the catch block, which
                // reports the error and returns progress unchanged.
                if (changedDateResponses == null)
                    throw new NullReferenceException("Response body from member retrieval is null!");

                // GetMissingMembers returns null only when the request times out, so this throw
                // turns a timeout into a reported error. Other failures come back as an empty list
                // and end the method quietly.
                var responseMissingMembers = await GetMissingMembers();
                if (responseMissingMembers == null)
                    throw new NullReferenceException("Response body (missing members) from member retrieval is null!");
                
                if (responseMissingMembers.Count > 0)
                {
                    // If no member is saved, for example because the id list is empty or the first
                    // lookup fails, the wallet history is not written by this call.
                    bool walletHistorySaved = false;
                    foreach (int memberId in responseMissingMembers)
                    {
                        // Prefers the member data already held in progress when that list has
                        // entries, and asks the server only when it is null or empty. Example:
                        // SyncMembers holds ids 5 and 7 and the server returns [5, 9]. Member 5 is
                        // found and saved; Find returns null for 9, which throws and stops the
                        // loop.
                        var member = (progress.SyncMembers != null && progress.SyncMembers.Count > 0) ? progress.SyncMembers.Find(m => m.MemberId == memberId) : await RequestMember(memberId);
                        if (member != null)
                        {
                            // The member is added to SyncMembersReceived before the save is
                            // awaited, so a save that throws still leaves it in that list.
                            progress.SyncMembersReceived.Add(member);
                            await App.Engine.Database.SaveMember(member, true);

                            if (progress.WalletTransactionHistory is not null && !walletHistorySaved)
                            {
                                // This runs once, after the first member is saved, with
                                // forceInsert set.
                                await App.Engine.Database.SaveWalletTransactionHistory(progress.WalletTransactionHistory, true, forceInsert: true);
                                walletHistorySaved = true;
                            }
                        }
                        else
                        {
                            throw new NullReferenceException($"Requested member {memberId} is null!");
                        }
                        // Counted only after a member is saved, so the bar shows completed work.
                        // Example: 3 processed of NumberOfMembers 12 gives 3 / 12.0 = 0.25. The
                        // cast to double keeps the division from truncating to 0.
                        progress.NumberOfProcessedMembers += 1;
                        if (progress.ProgressBar != null)
                        {
                            progress.ProgressBar.ProgressColor = Colors.Green;
                            progress.ProgressBar.Progress = progress.NumberOfProcessedMembers / (double)progress.NumberOfMembers;
                        }
                        if (progress.ProgressLabel != null)
                        {
                            progress.ProgressLabel.Text = $"Members processed {progress.NumberOfProcessedMembers}/{progress.NumberOfMembers}...";
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors go to both reporting services; the caller learns how far the sync got
                // only from the counters in progress.
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }
            return progress;
        }

        /// <summary>
        /// Always fetches each missing member from the server. The try block ends before the
        /// uploads, so a failed download still lets every upload below run.
        /// </summary>
        public async Task SynchronizeWithServerAsync()
        {
            try
            {
                changedDateResponses = await GetMembersLastChangedDate();
                if (changedDateResponses == null)
                    throw new NullReferenceException("Response body from member retrieval is null!");

                var responseMissingMembers = await GetMissingMembers();
                if (responseMissingMembers == null)
                    throw new NullReferenceException("Response body (missing members) from member retrieval is null!");

                if (responseMissingMembers.Count > 0)
                {
                    foreach (int memberId in responseMissingMembers)
                    {
                        var member = await RequestMember(memberId);
                        if (member != null)
                        {
                            await App.Engine.Database.SaveMember(member, true);
                        }
                        else
                        {
                            throw new NullReferenceException($"Requested member {memberId} is null!");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }

            // Each upload is awaited before the next starts, which keeps the shared upload
            // properties from being overwritten mid-call. A false result is only left unlogged.
            // ConfigureAwait(false) means the rest of this method may continue off the calling
            // thread.
            if (await UploadAttendance().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Attendaces are send to API succesfully.");
            }

            if (await UploadMembers().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Local members are send to API succesfully.");
            }

            if (await UploadCalibers().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Local calibers are send to API succesfully.");
            }

            if (await UploadCaliberTypes().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Local caliber types are send to API succesfully.");
            }

            if (await UploadAmmunitionCategories().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Local ammunition categories are send to API succesfully.");
            }

            if (await UploadAmmunition().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Local ammunition are send to API succesfully.");
            }

            if (await UploadWalletTransaction().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Wallet transactions are send to API succesfully.");
            }

            if (await UploadSalesData().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Sales datas are send to API succesfully.");
            }

            if (await UploadAttendanceHistory().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Attendance histories are send to API succesfully.");
            }

            if (await UploadAttendanceStatusType().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Attendance status types are send to API succesfully.");
            }

            if (await UploadMemberCategories().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Member categories are send to API succesfully.");
            }

            if (await UploadTargets().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Targets are send to API succesfully.");
            }

            if (await UploadWeaponCategories().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Weapon categories are send to API succesfully.");
            }

            if (await UploadWeaponTypes().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Weapon types are send to API succesfully.");
            }

            if (await UploadUserTagTypes().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] User tag types are send to API succesfully.");
            }

            if (await UploadCanteenItems().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Canteen items are send to API succesfully.");
            }

            if (await UploadWeaponHandoutHistories().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Weapon handout histories are send to API succesfully.");
            }

            if (await UploadSettings().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] Settings are send to API succesfully.");
            }

            if (await UploadUserSettings().ConfigureAwait(false))
            {
                Console.WriteLine("[BRIVEVIO API] User settings are send to API succesfully.");
            }
        }

        /// <summary>
        /// Sends the full local Member rows whose ids appear in the local MemberChangedDate table
        /// as one compressed POST. Returns the server's boolean answer. Returns false if the
        /// database or HTTP client is missing, if there is nothing to send, on a non-OK status, or
        /// on an empty body. Convert.ToBoolean accepts only "true" or "false" (case and surrounding
        /// white space ignored); other text throws a FormatException, which this method does not
        /// catch.
        /// </summary>
        public static async Task<bool> UploadMembers()
        {
            if (App.Engine.Database is not null)
            {
                var changedDateRecords = await App.Engine.Database.GetLocalChangedDateRecords<MemberChangedDate>(nameof(MemberChangedDate)).ConfigureAwait(false);
                if (changedDateRecords is not null && changedDateRecords.Count > 0)
                {
                    var members = new List<Member>();
                    foreach (MemberChangedDate record in changedDateRecords)
                    {
                        // Changed-date records whose member can no longer be loaded are skipped
                        // rather than failing the whole upload.
                        var member = await App.Engine.Database.GetMember(record.MemberId).ConfigureAwait(false);
                        if (member is not null)
                        {
                            members.Add(member);
                        }
                    }

                    // If every record points to a member that no longer exists, nothing is posted
                    // and false is returned.
                    if (members is not null && members.Count > 0)
                    {
                        var compressedStringContent = await CreateCompressedHttpContent<List<Member>>(members).ConfigureAwait(false);
                        if (compressedStringContent is not null)
                        {
                            if (App.Client.Client is not null)
                            {
                                string url = UploadMembersURL;
                                var response = await App.Client.Client.PostAsync(url, compressedStringContent).ConfigureAwait(false);
                                if (response is not null)
                                {
                                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                                    {
                                        Console.WriteLine($"Something went wrong calling Get {url}, the status code is: {response.StatusCode}!");
                                        return false;
                                    }

                                    var stringResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                    if (!string.IsNullOrEmpty(stringResult))
                                    {
                                        return Convert.ToBoolean(stringResult);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the server for the last change date of one record in one table. The request is
        /// bounded by TimeOut. Returns the parsed response only when it has a ChangedDate; a null
        /// input, a timeout, a missing client, an empty date or any exception all give null.
        /// </summary>
        private async Task<MemberChangedDateResponse?> IsRemoteRecordNewer<T>(T tableRecord, string tableName, int recordId)
        {
            if (tableRecord == null)
                return null;

            try
            {
                // The UTF-8 bytes from GetMemberId become the final path segment. Example: table
                // "Member" and record 42 give GetRecordDateChangeURL + "Member/42/" + that string.
                string guidString = Encoding.UTF8.GetString(Security.Security.GetMemberId());
                if (App.Client.Client is not null)
                {
                    Task<HttpResponseMessage> responseMessageTask = App.Client.Client.GetAsync(GetRecordDateChangeURL + tableName + "/" + recordId + "/" + guidString);
                    if (responseMessageTask == null)
                    {
                        return null;
                    }

                    // Task.WhenAny races the request against a delay. When the delay wins, the
                    // HTTP request is not cancelled; it keeps running and its result is ignored.
                    Task responseMessageTaskResult = await Task.WhenAny(responseMessageTask, Task.Delay(TimeOut));
                    if (responseMessageTaskResult != responseMessageTask)
                    {
                        Console.WriteLine("[BRIVEVIO CLIENT API] Task failed because of timeout (5 sec)!");
                        return null;
                    }

                    // The task has already finished here, so this await does not wait. If the
                    // request faulted, its exception is rethrown here and handled by the catch
                    // block.
                    var responseMessage = await responseMessageTask!;
                    // A non-OK status is only logged; the body is still read and parsed below, and
                    // it is returned if it carries a ChangedDate.
                    if (responseMessage != null && responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Console.WriteLine($"Something went wrong calling Get changedDateResponse, the status code is: {responseMessage.StatusCode}!");
                    }

                    if (responseMessageTask == null)
                    {
                        return null;
                    }

                    var stringResult = await responseMessage!.Content.ReadAsStringAsync();
                    if (stringResult != null)
                    {
                        // A body of "null" deserializes to null and ends in the final return null.
                        // Malformed JSON throws, which the catch block reports.
                        MemberChangedDateResponse? responseMessageContent = JsonConvert.DeserializeObject<MemberChangedDateResponse>(stringResult);
                        if (responseMessageContent != null && responseMessageContent.ChangedDate is not null)
                        {
                            return responseMessageContent;
                        }
                    }

                    return null;
                }

                return null;
            }
            catch (Exception ex)
            {
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the MemberId and ChangedDate pairs from the changedDateResponses field and gets
        /// back the ids of members to download. Example: the field holds members 3 and 4, and the
        /// server answers [3, 8]. Returns null only on timeout. Every other failure, including a
        /// non-OK status, a missing client or an exception, returns an empty list, so callers
        /// cannot tell "nothing changed" from a failure.
        /// </summary>
        private async Task<List<int>?> GetMissingMembers()
        {
            if (changedDateResponses == null)
                return new List<int>();

            try
            {
                string guidString = Encoding.UTF8.GetString(Security.Security.GetMemberId());
                // The anonymous projection keeps only these two properties, so the posted JSON
                // carries no other fields from the responses.
                var changedDates = changedDateResponses.Select(m => new { m.MemberId, m.ChangedDate }).ToList();
                HttpContent? changedDateJson = changedDates.ToJsonCompressedHttpContent();
                if (changedDateJson == null)
                {
                    return new List<int>();
                }

                if (App.Client.Client == null)
                {
                    return new List<int>();
                }

                Task<HttpResponseMessage> responseMessageTask = App.Client.Client.PostAsync(GetMissingMembersURL + $"{guidString}", changedDateJson);
                if (responseMessageTask == null)
                {
                    return new List<int>();
                }

                // Same race as in IsRemoteRecordNewer: a timeout abandons the request without
                // cancelling it.
                Task responseMessageTaskResult = await Task.WhenAny(responseMessageTask, Task.Delay(TimeOut));
                if (responseMessageTaskResult != responseMessageTask)
                {
                    Console.WriteLine("Task failed because of timeout (5 sec)!");
                    return null;
                }

                var responseMessage = await responseMessageTask!;
                if (responseMessage != null && responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    var response = await responseMessage.Content.ReadAsStringAsync();
                    // An exact, case-sensitive body match marks the "nothing changed" case. Any
                    // other non-OK body is logged with its status, and both cases return an empty
                    // list.
                    if (response == "No members for this municipality where changed")
                    {
                        Console.WriteLine("No members to retrieve from server.");
                        return new List<int>();
                    }
                    else
                    {
                        Console.WriteLine($"Something went wrong calling Get {GetMissingMembersURL + $"{guidString}"}, the status code is: {responseMessage.StatusCode}!");
                        return new List<int>();
                    }
                }

                if (responseMessageTask == null)
                {
                    return new List<int>();
                }

                // Result does not block here because the task has already completed. An empty or
                // "null" body gives an empty list rather than null.
                var stringResult = await responseMessageTask.Result.Content.ReadAsStringAsync();
                List<int>? responseMessageContent = JsonConvert.DeserializeObject<List<int>>(stringResult);
                if (responseMessageContent != null)
                {
                    return responseMessageContent;
                }

                return new List<int>();
            }
            catch (Exception ex)
            {
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }

            return new List<int>();
        }

        /// <summary>
        /// Posts the photo only when IsLocalRecordNewer returns any element. Returns true only for
        /// an OK status whose body contains "true", ignoring case. The local changedDateResponses
        /// hides the field of the same name, so this method does not touch the sync state.
        /// </summary>
        public async Task<bool> UploadImagesAndValues(MemberPhoto memberPhoto)
        {
            try
            {
                var changedDateResponses = await IsLocalRecordNewer<MemberPhoto>(nameof(MemberPhoto), memberPhoto).ConfigureAwait(false);
                if (changedDateResponses.Any())
                {
                    string guidString = Encoding.UTF8.GetString(Security.Security.GetMemberId());
                    var photoJson = memberPhoto.ToJsonCompressedHttpContent();
                    if (photoJson == null)
                    {
                        return false;
                    }

                    if (App.Client.Client == null)
                    {
                        return false;
                    }

                    var responseMessageTask = App.Client.Client.PostAsync(UploadImagesAndValuesURL + $"{guidString}", photoJson);
                    if (responseMessageTask == null)
                    {
                        return false;
                    }

                    var responseMessage = await responseMessageTask.ConfigureAwait(false);
                    // For a non-OK status the body is read only to log it, and the method falls
                    // through to return false.
                    if (responseMessage != null && responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        var response = await responseMessage.Content.ReadAsStringAsync();
                        Console.WriteLine($"{response}, the status code is: {responseMessage.StatusCode}!");
                    }

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string content = await responseMessage.Content.ReadAsStringAsync();
                        // A substring test, so any body containing "true" counts, for example
                        // {"saved":true}.
                        if (!string.IsNullOrEmpty(content) && content.Contains("true", StringComparison.OrdinalIgnoreCase))
                        {
                            System.Diagnostics.Debug.WriteLine("Photo was uploaded successfully.");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }
            return false;
        }
        
        /// <summary>
        /// Changes the member passed in and returns that same instance, so the later save writes
        /// the services and statuses currently in the local database.
        /// </summary>
        private async Task<Member?> InsertServicesAndGetMember(Member member)
        {
            member.Services = await App.Engine.Database.GetMemberServices(member.MemberId);
            member.Statuses = await App.Engine.Database.GetMemberStatuses(member.MemberId);
            return member;
        }
        
        /// <summary>
        /// Filters progress.SyncMembers to those with CreationType.Sync and checks each against
        /// IsLocalRecordNewer. Members with no ChangedDate are skipped, members with
        /// RecordHasUpdate are saved as updates, and the rest are force-inserted. Returns null when
        /// there are no such members or on an exception; otherwise it returns the list created at
        /// the start.
        /// </summary>
        private async Task<List<Member>?> ProcessSynchronization(SynchronizationProgress progress)
        {
            var newerRecords = new List<Member>();

            try
            {
                // The null-forgiving operator only silences the compiler. A null SyncMembers
                // throws here and the method returns null through the catch block.
                var syncMembers = progress.SyncMembers!.Where(m => m.CreationType == CreationType.Sync).ToList();
                if (syncMembers.Count == 0)
                    return null;

                foreach (var member in syncMembers)
                {
                    var response = await IsLocalRecordNewer<Member>(nameof(Member), member);
                    if (response.ChangedDate == null)
                    {
                        // Nothing to update
                        continue;
                    }
                    else
                    {
                        if (response.RecordHasUpdate == true)
                        {
                            var recordToSave = await InsertServicesAndGetMember(member);

                            await App.Engine.Database.SaveMember(recordToSave, forceInsert: false);
                            continue;
                        }
                        else
                        {
                            var recordToSave = await InsertServicesAndGetMember(member);

                            await App.Engine.Database.SaveMember(recordToSave, forceInsert: true);
                        }
                    }
                }

                // Runs only after the whole loop finishes. If any member throws, the local
                // changed-date records stay and will be read again by later syncs.
                await App.Engine.Database.DeleteLocalMembersChangedDate();

                return newerRecords;
            }
            catch (Exception ex)
            {
                NewRelicAgent.RecordHandledException(ex);
                Crashes.Shared.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Every generic upload follows this pattern: name the record type, pick its endpoint, and
        /// set the progress range as fractions from 0 to 1. Then base.UploadEntities reads these
        /// properties from this instance. Attendance reports within 0.10 to 0.20 of the bar.
        /// </summary>
        public async Task<bool> UploadAttendance()
        {
            this.RecordName = "Attendance";
            this.UploadURL = UploadAttendanceURL;
            this.LowerBoundProgress = 0.10;
            this.UpperBoundProgress = 0.20;
            return await base.UploadEntities<Attendance>(this);
        }

        public async Task<bool> UploadCalibers()
        {
            this.RecordName = "Caliber";
            this.UploadURL = UploadCalibersURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<Caliber>(this);
        }

        public async Task<bool> UploadCaliberTypes()
        {
            this.RecordName = "CaliberType";
            this.UploadURL = UploadCaliberTypesURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<CaliberTypes>(this);
        }

        public async Task<bool> UploadAmmunitionCategories()
        {
            this.RecordName = "AmmunitionCategory";
            this.UploadURL = UploadAmmunitionCategoriesURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<AmmunitionCategories>(this);
        }

        public async Task<bool> UploadAmmunition()
        {
            this.RecordName = "Ammunition";
            this.UploadURL = UploadAmmunitionURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<Ammunition>(this);
        }

        /// <summary>
        /// Uses the narrow 0.02 to 0.05 range; sales data below takes 0.06 to 0.10.
        /// </summary>
        public async Task<bool> UploadWalletTransaction()
        {
            this.RecordName = "WalletTransaction";
            this.UploadURL = UploadWalletTransactionURL;
            this.LowerBoundProgress = 0.02;
            this.UpperBoundProgress = 0.05;
            return await base.UploadEntities<WalletTransactionHistory>(this);
        }

        public async Task<bool> UploadSalesData()
        {
            this.RecordName = "SalesData";
            this.UploadURL = UploadSalesDataURL;
            this.LowerBoundProgress = 0.06;
            this.UpperBoundProgress = 0.10;
            return await base.UploadEntities<SalesDataHistory>(this);
        }

        public async Task<bool> UploadAttendanceHistory()
        {
            this.RecordName = "AttendanceHistory";
            this.UploadURL = UploadAttendanceHistoryURL;
            this.LowerBoundProgress = 0.10;
            this.UpperBoundProgress = 0.20;
            return await base.UploadEntities<AttendanceHistory>(this);
        }

        public async Task<bool> UploadAttendanceStatusType()
        {
            this.RecordName = "AttendanceStatusType";
            this.UploadURL = UploadAttendanceStatusTypeURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<AttendanceStatusType>(this);
        }

        public async Task<bool> UploadMemberCategories()
        {
            this.RecordName = "MemberCategory";
            this.UploadURL = UploadMemberCategoriesURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<MemberCategories>(this);
        }

        public async Task<bool> UploadTargets()
        {
            this.RecordName = "Target";
            this.UploadURL = UploadTargetsURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<Target>(this);
        }

        public async Task<bool> UploadWeaponCategories()
        {
            this.RecordName = "WeaponCategory";
            this.UploadURL = UploadWeaponCategoriesURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<WeaponCategory>(this);
        }

        /// <summary>
        /// Sets the upload properties but does not call base.UploadEntities. It loads every local
        /// weapon type and saves each one back through SaveWeaponType. Returns false only when the
        /// list is null; an empty list returns true.
        /// </summary>
        public async Task<bool> UploadWeaponTypes()
        {
            this.RecordName = "WeaponType";
            this.UploadURL = UploadWeaponTypesURL;
            this.LowerBoundProgress = 0.10;
            this.UpperBoundProgress = 0.20;

            var types = await App.Engine.Database.GetWeaponTypes();
            if (types == null)
                return false;

            foreach (var type in types)
            {
                var log = type;

                await App.Engine.Database.SaveWeaponType(log, true);
            }
            
            return true;
        }

        public async Task<bool> UploadUserTagTypes()
        {
            this.RecordName = "UserTagType";
            this.UploadURL = UploadUserTagTypesURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<UserTagTypes>(this);
        }

        public async Task<bool> UploadCanteenItems()
        {
            this.RecordName = "CanteenItem";
            this.UploadURL = UploadCanteenItemsURL;
            this.LowerBoundProgress = 0.30;
            this.UpperBoundProgress = 0.40;
            return await base.UploadEntities<CanteenItems>(this);
        }

        /// <summary>
        /// Saves each local handout request through SaveWeaponHandoutHistoryRequest. When the
        /// returned Id is not -1, it deletes the matching local handout history row, found by
        /// weapon number, member id and DateTime ticks. An Id of -1 keeps the row, so it is picked
        /// up again on the next run. Returns false only when the request list is null.
        /// </summary>
        public async Task<bool> UploadWeaponHandoutHistories()
        {
            this.RecordName = "SaveWeaponHandoutHistoryRequest";
            this.UploadURL = UploadSaveWeaponHandoutHistoryRequestsURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;

            var requests = await App.Engine.Database.GetWeaponsHandoutRequests();
            if (requests == null)
                return false;

            foreach (var request in requests)
            {
                var log = request;

                var resp = await App.Engine.Database.SaveWeaponHandoutHistoryRequest(log, true);
                if (resp.Id != -1)
                {
                    await App.Engine.Database.DeleteWeaponsHandoutHistory(log.WeaponNumber, log.MemberId, log.DateTime.Ticks);
                }
            }

            return true;
        }

        /// <summary>
        /// Settings and user settings use the same generic path and the same 0.20 to 0.30 range,
        /// and they run last in the parameterless sync.
        /// </summary>
        public async Task<bool> UploadSettings()
        {
            this.RecordName = "Setting";
            this.UploadURL = UploadSettingsURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<Setting>(this);
        }

        public async Task<bool> UploadUserSettings()
        {
            this.RecordName = "UserSettings";
            this.UploadURL = UploadUserSettingsURL;
            this.LowerBoundProgress = 0.20;
            this.UpperBoundProgress = 0.30;
            return await base.UploadEntities<UserSettings>(this);
        }
    }
}
