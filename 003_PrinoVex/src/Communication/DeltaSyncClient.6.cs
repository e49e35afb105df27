/*
 * Keeps a local SQLite store and a web API in step in both directions. FastSyncDeltaDatabase pulls
 * member changes since the oldest local ChangedDate and inserts or updates them locally, or falls
 * back to the full GetFromApi download when it has no usable date. FastSyncAttendance and
 * FastSyncWeaponsHandout push each local row not yet marked IsSyncedWithOnlineDb in its own POST,
 * and set that flag only after a valid response. Each method opens its own connection through
 * GetAsyncConnection, and each request gets a fresh 60-second cancellation token.
 */
using PrinoVex.Api;
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using System.Globalization;
using System.Net.Http.Headers;
using NewAttendanceRecord = PrinoVex.Communication.Models.NewAttendanceRecord;
using NewWeaponHandoutRecord = PrinoVex.Communication.Models.NewWeaponHandoutRecord;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Adds static sync entry points to SyncClient and overrides GetFromApi with the full ordered
    /// download.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Exceptions and timeouts are caught and logged here, so callers see a normal completion
        /// even when nothing was applied.
        /// </summary>
        public static async Task FastSyncDeltaDatabase()
        {
            try
            {
                var db = GetAsyncConnection<Member>();
                var count = await db.CountAsync();

                // An empty member table has no date to ask changes from, so the full download is
                // used instead.
                if (count == 0)
                {
                    Logger.Log("No members in database. Downloading full sync...");
                    await new DeltaSyncClient().GetFromApi();
                    return;
                }

                // All members are loaded so the smallest ChangedDate can be found in memory.
                var members = await db.Table<Member>().ToListAsync();

                // Min over a nullable date skips nulls and gives null only when every member's
                // ChangedDate is null.
                var oldestDate = members.Min(m => m.ChangedDate);
                // A default DateTime is treated like a missing one, since asking for changes since
                // that date would return everything.
                if (!oldestDate.HasValue || oldestDate.Value == default(DateTime))
                {
                    Logger.Log("No valid ChangedDate found. Downloading full sync...");
                    await new DeltaSyncClient().GetFromApi();
                    return;
                }

                // One token bounds both the send and the body read below to 60 seconds in total.
                var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                HttpClient httpClient = AppConstants.GetHttpClient(AppConstants.GetBaseAddress());
                // The date is sent in round-trip "o" format under the invariant culture and
                // escaped, because an offset such as +02:00 would otherwise have its plus sign
                // read as a space in the query string.
                var request = new HttpRequestMessage(HttpMethod.Get, $"GetMemberChangedDate?date={Uri.EscapeDataString(((DateTime)oldestDate).ToString("o", CultureInfo.InvariantCulture))}");
                var response = await httpClient.SendAsync(request, cancellationTokenSource.Token);

                // A 204 carries no body, so it is handled before the body is read and counts as
                // nothing to apply.
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    Logger.Log("No changes since last sync (204)");
                    return;
                }

                string responseString = await response.Content.ReadAsStringAsync(cancellationTokenSource.Token);
                // The thrown exception is caught by the general handler at the end of the method
                // and only logged.
                if (!CheckIfResponseIsValid(response.IsSuccessStatusCode, responseString))
                    throw new Exception("Invalid response from server");

                var addedChangedRecords = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(responseString);

                if (addedChangedRecords.Count == 0)
                {
                    Logger.Log("No records in response");
                    return;
                }

                // Records are applied oldest first. Each record writes every field, so the order
                // matters only if the same Id appears more than once; then the newest entry is
                // written last.
                addedChangedRecords = addedChangedRecords
                    .OrderBy(m => m.ChangedDate)
                    .ToList();

                // The count is reported through EmailSender, which is handed an Exception that
                // carries the message.
                EmailSender.CreateErrorEmail(new Exception("Delta sync added records: " + addedChangedRecords.Count()));

                foreach (var changedMember in addedChangedRecords)
                {
                    // The server's IsNewRecord flag is followed as given: such records are
                    // inserted without first looking up the Id locally.
                    if (changedMember.IsNewRecord)
                    {
                        var newMember = new Member
                        {
                            Id = changedMember.Id,
                            FirstName = changedMember.FirstName,
                            LastName = changedMember.LastName,
                            ChangedDate = changedMember.ChangedDate,
                            CreateDate = changedMember.CreateDate,
                            EmailAddress1 = changedMember.EmailAddress1,
                            EmailAddress2 = changedMember.EmailAddress2,
                            HashedPassword = changedMember.HashedPassword,
                            Salt = changedMember.Salt,
                            Gender = changedMember.Gender,
                            Id2 = changedMember.Id2,
                            Image = changedMember.Image,
                            IsAdult = changedMember.IsAdult,
                            MemberSignature = changedMember.MemberSignature,
                            MiddleName = changedMember.MiddleName,
                            ParentMemberId = changedMember.ParentMemberId,
                        };

                        await db.InsertAsync(newMember);
                        Logger.Log($"Inserted member {changedMember.Id}");
                    }
                    else
                    {
                        // Because the query starts from the oldest local date, most returned
                        // members usually already exist here and take this lookup-and-update path.
                        var existingMember = await db.Table<Member>()
                            .Where(m => m.Id == changedMember.Id)
                            .FirstOrDefaultAsync();

                        // Every synced field is overwritten, so a null from the server clears the
                        // local value.
                        if (existingMember != null)
                        {
                            existingMember.FirstName = changedMember.FirstName;
                            existingMember.LastName = changedMember.LastName;
                            existingMember.ChangedDate = changedMember.ChangedDate;
                            existingMember.CreateDate = changedMember.CreateDate;
                            existingMember.EmailAddress1 = changedMember.EmailAddress1;
                            existingMember.EmailAddress2 = changedMember.EmailAddress2;
                            existingMember.HashedPassword = changedMember.HashedPassword;
                            existingMember.Salt = changedMember.Salt;
                            existingMember.Gender = changedMember.Gender;
                            existingMember.Id2 = changedMember.Id2;
                            existingMember.Image = changedMember.Image;
                            existingMember.IsAdult = changedMember.IsAdult;
                            existingMember.MemberSignature = changedMember.MemberSignature;
                            existingMember.MiddleName = changedMember.MiddleName;
                            existingMember.ParentMemberId = changedMember.ParentMemberId;

                            await db.UpdateAsync(existingMember);
                            Logger.Log($"Updated member {changedMember.Id}");
                        }
                        else
                        {
                            // An update for a member that is not stored locally is turned into an
                            // insert with the same fields, so the local table still ends up
                            // holding it.
                            var newMember = new Member
                            {
                                Id = changedMember.Id,
                                FirstName = changedMember.FirstName,
                                LastName = changedMember.LastName,
                                ChangedDate = changedMember.ChangedDate,
                                CreateDate = changedMember.CreateDate,
                                EmailAddress1 = changedMember.EmailAddress1,
                                EmailAddress2 = changedMember.EmailAddress2,
                                HashedPassword = changedMember.HashedPassword,
                                Salt = changedMember.Salt,
                                Gender = changedMember.Gender,
                                Id2 = changedMember.Id2,
                                Image = changedMember.Image,
                                IsAdult = changedMember.IsAdult,
                                MemberSignature = changedMember.MemberSignature,
                                MiddleName = changedMember.MiddleName,
                                ParentMemberId = changedMember.ParentMemberId,
                            };

                            await db.InsertAsync(newMember);
                            Logger.Log($"Inserted new member {changedMember.Id} (from update)");
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException is caught before the general handler so a timeout from the
                // 60-second token is logged separately.
                Logger.Log($"Timeout: {ex}");
            }
            catch (Exception ex)
            {
                Logger.Log($"Error: {ex}");
            }
        }

        /// <summary>
        /// Has no try/catch: a timeout or a network or database error stops the loop and reaches
        /// the caller, and rows not yet sent stay unflagged.
        /// </summary>
        internal static async Task FastSyncAttendance()
        {
            var db = GetAsyncConnection<Attendance>();

            // The count lets an empty backlog return before any rows are loaded or any email is
            // sent.
            var offLineRecordsCount = await db.CountAsync(m => !m.IsSyncedWithOnlineDb);

            if (offLineRecordsCount == 0)
            {
                Logger.Log("No new records to sync");
                return;
            }

            var offLineRecords = await db.Table<Attendance>().Where(m => !m.IsSyncedWithOnlineDb).ToListAsync();

            // Reports the size of the pending backlog before sending starts.
            EmailSender.CreateErrorEmail(new Exception("Overige records nog sync naar API: " + offLineRecords.Count()));

            foreach (var record in offLineRecords)
            {
                // A new token per record gives each POST and its body read their own 60 seconds
                // instead of one budget for the whole loop.
                var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                HttpClient httpClient = AppConstants.GetHttpClient(AppConstants.GetBaseAddress());

                // Only the date, member id and status type are sent; other local columns stay
                // local.
                var recordNewVersion = new NewAttendanceRecord()
                {
                    AttendanceDate = record.AttendanceDate,
                    LinkedMemberId = record.LinkedMemberId,
                    AttendanceStatusTypeId = record.AttendanceStatusTypeId,
                };

                var jsonString = JsonConvert.SerializeObject(recordNewVersion);

                StringContent stringContent = new StringContent(jsonString);
                // The content type is set explicitly so the body is sent as application/json.
                stringContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                var request = new HttpRequestMessage(HttpMethod.Post, $"AddStartingRecordToAttendance");
                request.Content = stringContent;
                HttpResponseMessage response = await httpClient.SendAsync(request, cancellationTokenSource.Token);

                string responseString = await response.Content.ReadAsStringAsync(cancellationTokenSource.Token);

                // On an invalid response the row keeps IsSyncedWithOnlineDb false, so it is sent
                // again on the next call, and the loop goes on with the next row.
                if (!CheckIfResponseIsValid(response.IsSuccessStatusCode, responseString))
                {
                    EmailSender.CreateErrorEmail(new Exception("Error toevoegen attendance record: " + responseString));
                }
                else
                {
                    EmailSender.CreateErrorEmail(new Exception("Attendance sync op API gelukt met rows: " + responseString));
                    Logger.Log("Record added to web API. Local flag updated.");
                    // The flag is set and written only after the API accepted the row, so a row
                    // whose local update does not complete is posted again on a later run.
                    record.IsSyncedWithOnlineDb = true;
                    await db.UpdateAsync(record);
                }
            }

            return;
        }

        /// <summary>
        /// Same push pattern as FastSyncAttendance, without the count check; an empty result just
        /// skips the loop, and there is likewise no try/catch.
        /// </summary>
        internal static async Task FastSyncWeaponsHandout()
        {
            var db = GetAsyncConnection<WeaponsHandoutHistory>();
            var weaponHandoutHistory = await db.Table<WeaponsHandoutHistory>().Where(m => m.IsSyncedWithOnlineDb == false).ToListAsync();

            foreach (var record in weaponHandoutHistory)
            {
                var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                HttpClient httpClient = AppConstants.GetHttpClient(AppConstants.GetBaseAddress());

                // The three hour fields and the member and weapon ids are the only values sent.
                var recordNewVersion = new NewWeaponHandoutRecord()
                {
                    HoursMax = record.HoursMax,
                    HoursMin = record.HoursMin,
                    HoursPlus = record.HoursPlus,
                    LinkedMemberId = record.LinkedMemberId,
                    LinkedWeaponId = record.LinkedWeaponId,
                };

                var jsonString = JsonConvert.SerializeObject(recordNewVersion);

                StringContent stringContent = new StringContent(jsonString);
                stringContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                var request = new HttpRequestMessage(HttpMethod.Post, $"SaveWeaponHandoutHistory");
                request.Content = stringContent;
                HttpResponseMessage response = await httpClient.SendAsync(request, cancellationTokenSource.Token);

                string responseString = await response.Content.ReadAsStringAsync(cancellationTokenSource.Token);

                // A rejected record keeps its flag false and is retried on the next call; the loop
                // continues.
                if (!CheckIfResponseIsValid(response.IsSuccessStatusCode, responseString))
                {
                    EmailSender.CreateErrorEmail(new Exception("Error toevoegen weapon handout record: " + responseString));
                }
                else
                {
                    Logger.Log("Weapon handout record added to web API. Local flag updated.");
                    EmailSender.CreateErrorEmail(new Exception("Wapen uitgifte sync op API gelukt met rows: " + responseString));
                    // Marking the row only after success keeps a failed send from being lost,
                    // since it stays in the unsynced query.
                    record.IsSyncedWithOnlineDb = true;
                    await db.UpdateAsync(record);
                }
            }
        }

        /// <summary>
        /// Runs every download one after another; each call is awaited before the next starts, so
        /// the order written here is the order of execution.
        /// </summary>
        protected override async Task GetFromApi()
        {
            await DownloadAttendance();
            await DownloadCalibers();
            await DownloadCaliberTypes();
            await DownloadAmmunitionCategories();
            await DownloadAmmunition();

            // Members are fetched after the ammunition-related downloads and before the sales
            // steps, in the order written here.
            await DownloadMembers();

            // SyncSales sits between the downloads and runs before DownloadSalesDataHistory.
            await SyncSales();
            await DownloadSalesDataHistory();

            await DownloadMemberSettings();

            await DownloadWeapons();

            await DownloadUserRoles();
            await DownloadUserTagTypes();
            await DownloadUserTags();
            await DownloadWalletTransactionHistory();

            await DownloadTargets();
            await DownloadMemberCategories();
            await DownloadWeaponCategories();
            await DownloadWeaponTypes();
            await DownloadAttendanceStatusTypes();
            await DownloadAttendanceHistory();
            await DownloadCanteenItems();
            await DownloadWeaponHandoutHistory();
            // The last two steps run after all table downloads have finished.
            await NewsBtnClicked();
            await GetGalrenorNotifications();

        }
    }
}
