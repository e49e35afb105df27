/*
 * Pulls member, attendance and reference data from a server over a TCP client and writes it into
 * the local database. GetDataOfMembers walks member ids one request at a time, from a static
 * cursor up to the highest id the server reports, and passes each JSON reply to
 * GetDataFromMemberResult, which decides whether to delete, skip or store that member.
 * GetTempWinResults fetches temporary win results and can first make a call that resets them.
 * GetTableData runs a long fixed sequence in order: members, deletions, per-member refresh,
 * attendances, introducees, register dates, then one reference table after another, writing a
 * progress percentage to shared preferences as it goes. GetTempWinResults and GetTableData both
 * set the "FetchingData" preference to true while they run and to false when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using SQLite;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Static, so one cursor is shared by every instance for the life of the process. It starts at
    /// 0, GetDataOfMembers only ever increments it, and no shown code resets it. A second call
    /// therefore continues from where the first stopped. It is written to the
    /// "SyncDeltaIdForMemberData" preference, but no shown code reads that preference back.
    /// </summary>
    private static long previousMemberId = 0;

    /// <summary>
    /// Asks the server for a member id, then requests member data for every id from the cursor up
    /// to that id, inclusive. A null first reply is logged as a missing server address. A
    /// "RequestFailed" reply returns without logging. In both cases the cursor and the preference
    /// are left unchanged. Example: with the cursor at 0 and a server id of 3, the loop requests
    /// ids 0, 1, 2 and 3 and leaves the cursor at 4.
    /// </summary>
    public async Task GetDataOfMembers()
    {
        var memberIdResp = await TcpClient.SendReceive(JsonSerializer.Serialize(new RequestMemberId()));

        if (memberIdResp == null)
        {
            Logger.Write("Members could not be synced");
            Logger.Write("No server address set");
            return;
        }

        if (memberIdResp == "RequestFailed")
        {
            return;
        }

        // The reply is JSON whose Id is the upper bound of the scan.
        var memberIdResponse = JsonSerializer.Deserialize<RequestMemberIdResponse>(memberIdResp);

        int iteration = 0;

        // The comparison is <=, so the id the server reports is itself requested.
        while (previousMemberId <= memberIdResponse.Id)
        {
            var result = await TcpClient.SendReceive(JsonSerializer.Serialize(new RequestMemberData { Id = previousMemberId }));

            // A null reply ends the scan early and leaves the cursor on the id that went
            // unanswered, so the stored value points at that id.
            if (result == null)
            {
                break;
            }
            else if (result == "NoResult")
            {
                // A "NoResult" reply moves the scan on to the next id, so no id in the range is
                // passed over.
                previousMemberId++;
            }
            else
            {
                // The cursor moves on before the reply is applied, so a failure inside the apply
                // step does not cause the same id to be requested again.
                previousMemberId++;

                // When iteration is 0, the apply step is awaited before the next id is requested.
                // In the other branch the task is discarded and the loop moves on without waiting
                // for it.
                if (iteration == 0)
                {
                    // The apply step is handed to StatusHelpers.StatusMessageShowLoading as a
                    // delegate. The closure captures this iteration's own result string.
                    await StatusHelpers.StatusMessageShowLoading(() => GetDataFromMemberResult(result));
                }
                else
                {
                    _ = StatusHelpers.StatusMessageShowLoading(() => GetDataFromMemberResult(result));
                }
            }
        }

        // Stores where the scan stopped. The value is one past the last id handled or missed,
        // and if the loop broke on a null reply it is the id that was never answered.
        await App.Engine.SharedPreferences.Set("SyncDeltaIdForMemberData", previousMemberId);
    }

    /// <summary>
    /// Applies one member reply from the id scan. The same JSON string is deserialized three times,
    /// as a MemberChangedDateResponse, an AllMemberAttendancesResponse and a MemberSalesResponse,
    /// and each shape reads its own fields from that one payload. A null member does nothing. A
    /// deleted member is removed if it exists locally. Any other member is written only when there
    /// is no local row or the server's LastModified is newer.
    /// </summary>
    private async Task GetDataFromMemberResult(string result)
    {
        var member = JsonSerializer.Deserialize<MemberChangedDateResponse>(result);

        if (member == null)
        {
            return;
        }

        if (member.Deleted)
        {
            // member has been deleted in the server
            await App.Engine.Database.DeleteMemberIfExists(member.Id);
        }
        else
        {
            // member doesn't exist or remote is newer
            if (!await App.Engine.Database.MemberExists(member.Id) || await App.Engine.Database.IsNewerMember(member.Id, member.LastModified))
            {
                // Only members with a null or empty BaseAccessionNumber are stored here; members
                // that carry one are left as they are. Every later step uses the key returned by
                // SaveMemberLocal.
                if (string.IsNullOrEmpty(member.BaseAccessionNumber))
                {
                    // resp.Key is the local key returned by the save. Settings and sales registers
                    // below are attached to it.
                    var resp = await App.Engine.Database.SaveMemberLocal(member);

                    // License types are saved under the server id, member.Id, not under resp.Key.
                    if (!string.IsNullOrWhiteSpace(member.LicenseTypes))
                    {
                        await App.Engine.Database.SaveMemberLicenseTypes(member.Id, member.LicenseTypes);
                    }

                    foreach (var item in member.Settings)
                    {
                        // Each setting is stamped with the member's LastModified before it is
                        // saved, so the setting's dates match the member's.
                        item.RecordMetadata.LastModified = member.LastModified;
                        await App.Engine.Database.SaveUserSetting(item, resp.Key);
                    }

                    var allMemberAttendances = JsonSerializer.Deserialize<AllMemberAttendancesResponse>(result);

                    if (allMemberAttendances != null)
                    {
                        // Attendances are saved without a member key. The single-argument overload
                        // relies on the data carried in each attendance.
                        foreach (var attendance in allMemberAttendances.Attendances)
                        {
                            await App.Engine.Database.SaveAttendanceOnlyChanges(attendance);
                        }
                    }

                    // The local sales registers are read once, before the loop. Registers saved
                    // inside the loop are not added to this list.
                    var lines = await App.Engine.Database.GetAllSalesDataRegisterForMemberId(resp.Key);

                    var memberRegisters = JsonSerializer.Deserialize<MemberSalesResponse>(result);

                    if (memberRegisters != null)
                    {
                        foreach (var item in memberRegisters.Resources)
                        {
                            // A register is inserted only if no local register has the same
                            // GlobalId. Because All is true on an empty list, every register is
                            // saved when the member has no local registers.
                            if (lines.All(x => x.RecordMetadata.GlobalId != item.GlobalId))
                            {
                                await App.Engine.Database.SaveSalesRegisterLocal(item, resp.Key);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets "FetchingData" to true, optionally makes the reset call, then applies each returned win
    /// result row by row. The flag is set back to false only after the last step completes.
    /// </summary>
    public async Task GetTempWinResults()
    {
        _ = await App.Engine.SharedPreferences.Set("FetchingData", true);

        Logger.Write("Starting to get temp win results");

        // Since Temp Result Publisher app is also doing this, we need to check if we need to resync data from the server
        if (await App.Engine.SharedPreferences.Get("ClearAllResults", false))
        {
            // The reset is expressed as a result with Id -1 passed with the flag true. The
            // "ClearAllResults" preference is then cleared so the reset runs once per request for
            // it.
            _ = await PerformActionOnTable(new EditWindResponse() { Id = -1 }, true);
            _ = await App.Engine.SharedPreferences.Set("ClearAllResults", false);
        }

        // SendReceiveXml returns a wrapper. A null Response is treated as zero results and nothing
        // is applied.
        var c1 = await SendReceiveXml<List<EditWindResponse>>(new RequestTempWinResult(), SerialisationMode.FastSecureModeSharp);

        var winResults = c1.Response;

        if (winResults != null)
        {
            Logger.Write($"Got {winResults.Count} results");

            foreach (var wr in winResults)
            {
                _ = await PerformActionOnTable(wr);
            }
        }
        else
        {
            Logger.Write($"Got 0 results");
        }

        _ = await App.Engine.SharedPreferences.Set("FetchingData", false);
    }

    /// <summary>
    /// Runs the full table sync in a fixed order. Later steps read data written by earlier ones,
    /// such as the member rows and accession numbers. The try/finally sets "FetchingData" back to
    /// false even if any step throws.
    /// </summary>
    public async Task GetTableData()
    {
        _ = await App.Engine.SharedPreferences.Set("FetchingData", true);

        try
        {
            int globalCounter = 0;

            // totalTables is the denominator of the progress percentage, and it grows by 3 when
            // ammunition data is synced. Progress is stored as globalCounter * 100 / totalTables
            // using integer division. Example: after the first step with 40 tables, 1 * 100 / 40 =
            // 2, because the .5 is truncated.
            int totalTables = 40;

            if (App.GetAmmunition)
                totalTables += 3;

            Logger.Write("Getting member changed date");

            // An empty list of the member type is passed with true before the server is asked. The
            // same empty-list-then-fetch pattern is repeated for most tables below.
            _ = await PerformActionOnTable(new List<MemberChangedDateResponse>(), true);

            // The request carries HiddenPathwaysCounters computed from local data by
            // App.Engine.CalculateLocalCounters.
            var c1 = await SendReceiveXml<List<MemberChangedDateResponse>>(new GetAllMembersByChangedDate
            {
                HiddenPathwaysCounters = await App.Engine.CalculateLocalCounters()
            });

            if (c1.Response != null)
            {
                Logger.Write($"Members changed date {c1.Response.Count} changes");
            }
            else
            {
                Logger.Write($"Members changed date 0 changes");
            }

            var attendances = new List<Attendance>();
            var listOfAllMemberIdsStillFound = new List<long>();
            var memberIdsModified = new List<long>();

            if (c1.Response != null)
            {
                foreach (var memberChangedDate in c1.Response)
                {
                    // Every id in the reply is recorded before the up-to-date check. That way,
                    // members skipped as unchanged still count as found and escape the deletion
                    // pass below.
                    listOfAllMemberIdsStillFound.Add(memberChangedDate.Id);

                    // A member that exists locally and is not older than the server copy is
                    // skipped and not queued for refresh.
                    if (await App.Engine.Database.MemberExists(memberChangedDate.Id) && !await App.Engine.Database.IsNewerMember(memberChangedDate.Id, memberChangedDate.LastModified))
                        continue;

                    // When the check returns no Member, accession-bearing entries are flagged
                    // through UpdateMemberIsAccessionIfExists. Other entries send a GetMemberById
                    // request whose reply is discarded here. The full fetch for the id happens in
                    // the refresh loop below.
                    var responseb = await App.Engine.Database.IsNewerMemberCheck(memberChangedDate.Id, memberChangedDate.LastModified);

                    if (responseb.Member == null)
                    {
                        if (!string.IsNullOrEmpty(memberChangedDate.BaseAccessionNumber))
                        {
                            await App.Engine.Database.UpdateMemberIsAccessionIfExists(memberChangedDate.Id);
                        }
                        else
                        {
                            var localReq = JsonSerializer.Serialize(new GetMemberById { MemberId = memberChangedDate.Id });
                            _ = await TcpClient.SendReceive(localReq);
                        }
                    }

                    // Every id that reaches this point is queued for the per-member refresh,
                    // whichever branch ran above.
                    memberIdsModified.Add(memberChangedDate.Id);
                }
            }

            // Any local member whose id was not in the server list is deleted. If the server reply
            // was null no local member is deleted.
            var missingMembers = await App.Engine.Database.GetMissingMembers(listOfAllMemberIdsStillFound);

            // The missing-member list is always queried and its count logged. The deletions
            // themselves depend on the check that follows.
            Logger.Write($"Got {missingMembers.Count} deleted members");

            if (c1.Response != null)
            {
                foreach (var member in missingMembers)
                {
                    Logger.Write($"Marking member {member.BaseAccessionNumber} for deletion");
                    await App.Engine.Database.DeleteMember(member.Id);
                }
            }

            var members = await App.Engine.Database.GetAllMembersWithIdAndDate();

            Logger.Write($"Members count : {members.Count}");

            globalCounter++;

            // First progress write. With 40 tables the stored value is 2.
            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", globalCounter * 100 / totalTables);

            // For each queued id, the member is fetched again with GetMemberById and the local
            // row, registers, attendances and settings are rewritten from the reply.
            if (memberIdsModified.Count > 0)
            {
                foreach (var memberId in memberIdsModified)
                {
                    var localMember = await App.Engine.Database.GetMemberById(memberId);
                    // Local settings are read before the request. If the local member exists, they
                    // are first stamped with its LastModified.
                    var localSettings = await App.Engine.Database.GetAllUserSettingsForMemberId(memberId);

                    if (localMember != null)
                    {
                        localSettings.ForEach(x => x.RecordMetadata.LastModified = localMember.RecordMetadata.LastModified);
                    }

                    var c2 = JsonSerializer.Serialize(new GetMemberById
                    {
                        MemberId = memberId
                    });

                    var result = await TcpClient.SendReceive(c2);

                    // null, "NoResult" and "RequestFailed" are the sentinel strings the TCP client
                    // can return. Any other reply is parsed as JSON.
                    if (result != null && result != "NoResult" && result != "RequestFailed")
                    {
                        var memberResult = JsonSerializer.Deserialize<MemberNewDataReceivedResponse>(result);

                        Logger.Write($"Got response for member ({memberResult.Id})");

                        // An Id of -2 in the reply marks the member as deleted on the server. The
                        // local row is removed and the rest of the refresh is skipped for that id.
                        if (memberResult.Id == -2)
                        {
                            Logger.Write($"Member deleted {memberId}");
                            await App.Engine.Database.DeleteMember(memberId);
                            continue;
                        }

                        // Copies the reply field by field into a MemberChangedDateResponse,
                        // because SaveMemberLocal takes that type. A field added to the reply and
                        // not listed here is not saved.
                        var resp = await App.Engine.Database.SaveMemberLocal(new MemberChangedDateResponse
                        {
                            BaseAccessionNumber = memberResult.BaseAccessionNumber,
                            City = memberResult.City,
                            CountryOfBirth = memberResult.CountryOfBirth,
                            Country = memberResult.Country,
                            DateOfAccession = memberResult.DateOfAccession,
                            DateOfBirth = memberResult.DateOfBirth,
                            DateOfDeath = memberResult.DateOfDeath,
                            Deleted = memberResult.Deleted,
                            Email = memberResult.Email,
                            FirstName = memberResult.FirstName,
                            LastModified = memberResult.LastModified,
                            FirstNamePrefix = memberResult.FirstNamePrefix,
                            Gender = memberResult.Gender,
                            DownloadedLicences = memberResult.DownloadedLicences,
                            Id = memberResult.Id,
                            IdentityDocumentNumber = memberResult.IdentityDocumentNumber,
                            IdentityDocumentType = memberResult.IdentityDocumentType,
                            IdentityDocumentValidity = memberResult.IdentityDocumentValidity,
                            IndicatedAsVisiting = memberResult.IndicatedAsVisiting,
                            IsExternal = memberResult.IsExternal,
                            IsFavourite = memberResult.IsFavourite,
                            IsTrainer = memberResult.IsTrainer,
                            IsMilitary = memberResult.IsMilitary,
                            IsPolice = memberResult.IsPolice,
                            Mailing = memberResult.Mailing,
                            MailingAddress = memberResult.MailingAddress,
                            MailingCity = memberResult.MailingCity,
                            MailingCountry = memberResult.MailingCountry,
                            MailingMail = memberResult.MailingMail,
                            MailingPhoneNumber = memberResult.MailingPhoneNumber,
                            MailingPostalCode = memberResult.MailingPostalCode,
                            MailingTown = memberResult.MailingTown,
                            MemberCategories = memberResult.MemberCategories,
                            MemberType = memberResult.MemberType,
                            Mobile = memberResult.Mobile,
                            MutationDate = memberResult.MutationDate,
                            PhoneNumber = memberResult.PhoneNumber,
                            Postcode = memberResult.Postcode,
                            SecondName = memberResult.SecondName,
                            SecondNamePrefix = memberResult.SecondNamePrefix,
                            Title = memberResult.Title,
                            TrainerLevel = memberResult.TrainerLevel,
                            TrainerNumber = memberResult.TrainerNumber,
                            TrainerIssueDate = memberResult.TrainerIssueDate,
                            TrainerType = memberResult.TrainerType,
                            HandicapRange = memberResult.HandicapRange,
                            Deceased = memberResult.Deceased,
                            WelcomeCardVisited = memberResult.WelcomeCardVisited,
                            IsRO = memberResult.IsRO,
                            IsReserveOfficer = memberResult.IsReserveOfficer,
                            RONumber = memberResult.RONumber,
                            IndicatedAsROVisiting = memberResult.IndicatedAsROVisiting,
                            BiometricsAllowed = memberResult.BiometricsAllowed,
                            MemberLicenseTypes = memberResult.MemberLicenseTypes,
                        });

                        if (!string.IsNullOrWhiteSpace(memberResult.MemberLicenseTypes))
                        {
                            // Unlike in GetDataFromMemberResult, license types are stored under
                            // the local key resp.Key.
                            await App.Engine.Database.SaveMemberLicenseTypes(resp.Key, memberResult.MemberLicenseTypes);
                        }

                        // Only registers with RecordMetadata.DirCode 16 are applied. A register
                        // whose GlobalId already exists locally is updated; otherwise it is
                        // inserted under resp.Key.
                        foreach (var item in memberResult.Registers.Where(x => x.RecordMetadata.DirCode == 16))
                        {
                            var reg = await App.Engine.Database.GetSalesRegisterById(item.RecordMetadata.GlobalId);
                            if (reg != null)
                            {
                                await App.Engine.Database.UpdateSalesRegister(item);
                            }
                            else
                            {
                                await App.Engine.Database.SaveSalesRegisterLocal(item, resp.Key);
                            }
                        }

                        foreach (var item in memberResult.Attendances)
                        {
                            // Attendances are saved with the local key, using the two-argument
                            // overload.
                            await App.Engine.Database.SaveAttendanceOnlyChanges(item, resp.Key);
                        }
                        // This overwrites the earlier stamp with the server's LastModified taken
                        // from the nested MemberChangedDateResponse.
                        localSettings.ForEach(x => x.RecordMetadata.LastModified = memberResult.MemberChangedDateResponse.LastModified);

                        // If the member has local settings, those are re-saved with the new date
                        // and the server's settings are ignored. The server's settings are used
                        // only when no local ones exist. Both paths save under the server id
                        // memberId, not resp.Key.
                        if (localSettings.Count > 0)
                        {
                            foreach (var localSetting in localSettings)
                            {
                                _ = await App.Engine.Database.SaveUserSetting(localSetting, memberId);
                            }
                        }
                        else
                        {
                            foreach (var setting in memberResult.MemberChangedDateResponse.Settings)
                            {
                                _ = await App.Engine.Database.SaveUserSetting(setting, memberId);
                            }
                        }
                    }
                    else
                    {
                        // A null or sentinel reply is logged, and the local member stays as it
                        // was.
                        Logger.Write($"Problem {result}");
                    }
                }
            }

            Logger.Write("Getting temp wins");

            Logger.Write("Getting attendances");

            // The result is cast to a dictionary. Each key is sent as the Accession of a bulk
            // attendance request. Each value is used as the member id, the location group id and
            // the fallback user id list.
            var attAssociations = (Dictionary<long, long>)await App.Engine.Database.GetDictionaryOfMemberIdsAccessionNumbers();

            var bulkAttendanceRequest = new List<BulkAttendanceRequest>();

            foreach (var attAss in attAssociations)
            {
                // Starts as the current time and is replaced only when a last attendance and its
                // status type both exist.
                DateTime dateLocal = DateTime.Now;

                var attendance = await App.Engine.Database.GetLastAttendanceByAccessionNumber(attAss.Key);
                var localGroup = await App.Engine.Database.GetAttendanceLocationGroupById(attAss.Value);

                string users = string.Empty;

                if (localGroup != null)
                {
                    string byFullName = string.Empty;

                    // byFullName holds either the literal text "ByUserId" as a marker or a
                    // member's first name. The join below emits ByUserId values only when the
                    // marker is present; any other value, including empty, makes it emit
                    // ByUserFullName values.
                    if (!localGroup.ShowUserFullName)
                    {
                        byFullName = nameof(Attendance.ByUserId);
                    }
                    else
                    {
                        var member = await App.Engine.Database.GetMemberById(attAss.Value);

                        if (member != null)
                        {
                            byFullName = member.FirstName;
                        }
                    }

                    // People are counted in the group itself when ShowAmountPeopleLocation is set;
                    // otherwise they are counted in its top-most parent group.
                    var countPerson = await App.Engine.Database.GetActivePeopleOfUserLocationGroup(
                        localGroup.ShowAmountPeopleLocation ? localGroup.Id :
                        (await App.Engine.Database.GetMostParentLocationGroup(localGroup.Id)).Id);

                    users = string.Join(",", countPerson.Select(x => byFullName == nameof(Attendance.ByUserId) ? x.ByUserId.ToString() : x.ByUserFullName));
                }

                if (attendance != null)
                {
                    var statusType = await App.Engine.Database.GetAttendanceStatusTypeByGlobalId(attendance.RecordMetadata.GlobalId);

                    // ArrivalDate is a string. If it starts with today's date formatted by
                    // ToShortDateString in the current culture, compared ordinally, the start is
                    // the date part of ArrivalTime. Otherwise ArrivalDateParsed is used.
                    if (statusType != null)
                        dateLocal = attendance.ArrivalDate.StartsWith(DateTime.Now.Date.ToShortDateString(), StringComparison.Ordinal) ? (attendance.ArrivalTime).Date : attendance.ArrivalDateParsed;
                }

                var req = new BulkAttendanceRequest
                {
                    Accession = attAss.Key,
                    StartDate = dateLocal,
                    UserIds = !string.IsNullOrEmpty(users) ? users : attAss.Value.ToString()
                };

                bulkAttendanceRequest.Add(req);
            }

            // The bulk request, and the follow-up calls after it, are made only when at least one
            // accession produced a request.
            if (bulkAttendanceRequest.Count > 0)
            {
                var loadAttendances = await SendReceiveXml<BulkAttendance>(new BulkAttendanceRequestList
                {
                    Requests = bulkAttendanceRequest
                }, SerialisationMode.FastSecureModeSharp);

                if (loadAttendances.Response != null)
                {
                    Logger.Write($"Attendances {loadAttendances.Response.Attendances.Count}");

                    // Returned attendances are grouped by accession and applied one by one, so all
                    // rows for one accession are applied together.
                    foreach (var groupedItem in loadAttendances.Response.Attendances.GroupBy(x => x.Accession))
                    {
                        foreach (var item in groupedItem)
                        {
                            _ = await PerformActionOnTable(item);
                        }
                    }
                }
                else
                {
                    Logger.Write($"Attendances 0");
                }

                // For every accession that was requested, an AddOrEditAttendanceSyncRequest is
                // applied with true, covering today's midnight minus five days up to today's
                // midnight.
                foreach (var item in bulkAttendanceRequest)
                {
                    _ = await PerformActionOnTable(new AddOrEditAttendanceSyncRequest
                    {
                        StartDate = DateTime.Now.Date.AddDays(-5),
                        EndDate = DateTime.Now.Date,
                        Accession = item.Accession
                    }, true);
                }
            }

            _ = await App.Engine.Database.Query("select * from AttendanceStatusType", args: null);

            _ = await App.Engine.Database.Query("select * from AttendanceStatusType", args: null);

            // Pre-increment: the counter moves before the percentage is computed. With 40 tables
            // this is 2 * 100 / 40 = 5.
            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting introductees");
            // TargetConfirmationNumber carries the TCP client's ApplicationVersion as a string.
            var ic = await SendReceiveXml<List<IntroduceeRegister>>(new GetIntroduceeRegisters() { TargetConfirmationNumber = this.TcpClient.ApplicationVersion.ToString() }, SerialisationMode.FastSecureModeSharp);

            if (ic.Response != null)
            {
                Logger.Write($"Introducees {ic.Response.Count}");

                foreach (var introduceeRegister in ic.Response)
                {
                    await App.Engine.Database.SaveIntroduceeRegister(introduceeRegister, true);
                }
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting register changed dates");

            // Both history tables get the empty-list call before register changed-dates are
            // fetched.
            _ = await PerformActionOnTable(new List<AttendanceHistory>(), true);
            _ = await PerformActionOnTable(new List<SalesDataHistory>(), true);

            var registerResponse = await SendReceiveXml<List<RegisterChangedDateResponse>>(new GetAllRegistersByChangedDate());

            if (registerResponse.Response != null)
            {
                Logger.Write($"Register changed date {registerResponse.Response.Count}");
            }
            else
            {
                Logger.Write($"Register changed date 0 items");
            }

            var localAccessionNumbers = await App.Engine.Database.GetMemberAccessionNumbersAsync();

            if (registerResponse.Response != null)
            {
                // Only registers whose Accession matches a local accession number are synced. Each
                // one triggers a separate analytics sync by id and accession.
                foreach (var memberIdResponse in registerResponse.Response.Where(x => localAccessionNumbers.Any(y => y == x.Accession)))
                {
                    _ = await App.Engine.SyncAnalyticsTableDataFromMemberId(memberIdResponse.Id, memberIdResponse.Accession);
                }
            }

            // Two consecutive increments move progress two steps with no work between them. With
            // 40 tables that goes from 7 to 10 and then to 12.
            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);
            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Syncing winning results");

            var winResults = await SendReceiveXml<List<EditWindResponse>>(new GetAllResults(), SerialisationMode.FastSecureModeSharp);

            if (winResults.Response != null)
            {
                Logger.Write($"Results got {winResults.Response.Count}");

                foreach (var windResult in winResults.Response)
                {
                    // Results already marked FetchedByPresentation are not applied.
                    if (!windResult.FetchedByPresentation)
                        _ = await PerformActionOnTable(windResult);
                }
            }
            else
            {
                Logger.Write($"Results got 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting targets");

            // Targets are applied row by row, and target groups are built from them only when the
            // reply was not null.
            _ = await PerformActionOnTable(new List<Target>(), true);

            var targetsResult = await SendReceiveXml<List<Target>>(new GetTargets(), SerialisationMode.FastSecureModeSharp);

            if (targetsResult.Response != null)
            {
                Logger.Write($"Targets {targetsResult.Response.Count}");

                foreach (var item in targetsResult.Response)
                {
                    _ = await PerformActionOnTable(item);
                }

                await App.Engine.Database.CreateTargetGroups();
            }
            else
            {
                Logger.Write($"Targets 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Gettings user roles");

            // Six tables get the empty-list call here, but only UserRoles is refilled in the step
            // right after. UserTags gets the same call again before it is fetched further down.
            _ = await PerformActionOnTable(new List<UserRoles>(), true);
            _ = await PerformActionOnTable(new List<UserTags>(), true);
            _ = await PerformActionOnTable(new List<SytarexCards>(), true);
            _ =await PerformActionOnTable(new List<SytarexResults>(), true);
            _ = await PerformActionOnTable(new List<Setting>(), true);
            _ = await PerformActionOnTable(new List<UserSettings>(), true);

            var userRoles = await SendReceiveXml<List<UserRoles>>(new GetUserRoles(), SerialisationMode.FastSecureModeSharp);

            if (userRoles.Response != null)
            {
                Logger.Write($"User roles {userRoles.Response.Count}");

                foreach (var item in userRoles.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"User roles 0");
            }

            _ = await App.Engine.Database.Query("select * from Setting", args: null);

            // The ammunition block runs only when App.GetAmmunition is set. It is the same
            // condition that raised totalTables, and it adds four progress steps.
            if (App.GetAmmunition)
            {
                Logger.Write("Getting calibres");

                // Calibres are fetched and applied without a preceding empty-list call.
                var calibres = await SendReceiveXml<List<Caliber>>(new GetCaliberEntities(), SerialisationMode.FastSecureModeSharp);

                if (calibres.Response != null)
                {
                    Logger.Write($"Calibres {calibres.Response.Count}");

                    foreach (var item in calibres.Response)
                    {
                        _ = await PerformActionOnTable(item);
                    }
                }
                else
                {
                    Logger.Write($"Calibres 0");
                }

                _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

                Logger.Write("Getting caliber types");

                _ = await PerformActionOnTable(new List<CaliberTypes>(), true);

                var caliberTypes = await SendReceiveXml<List<CaliberTypes>>(new GetCaliberTypes(), SerialisationMode.FastSecureModeSharp);

                if (caliberTypes.Response != null)
                {
                    Logger.Write($"Caliber types {caliberTypes.Response.Count}");

                    foreach (var item in caliberTypes.Response)
                    {
                        _ = await PerformActionOnTable(item);
                    }
                }
                else
                {
                    Logger.Write($"Caliber types 0");
                }

                _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

                Logger.Write("Getting ammotypes");

                _ = await PerformActionOnTable(new List<AmmunitionCategories>(), true);

                var ammunitionCategories = await SendReceiveXml<List<AmmunitionCategories>>(new GetAmmunitionCategories(), SerialisationMode.FastSecureModeSharp);

                if (ammunitionCategories.Response != null)
                {
                    Logger.Write($"Ammo types {ammunitionCategories.Response.Count}");

                    foreach (var item in ammunitionCategories.Response)
                    {
                        _ = await PerformActionOnTable(item);
                    }
                }
                else
                {
                    Logger.Write($"Ammo types 0");
                }

                _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

                Logger.Write("Getting ammunition");

                _ = await PerformActionOnTable(new List<Ammunition>(), true);

                var ammunition = await SendReceiveXml<List<Ammunition>>(new GetAmmunition(), SerialisationMode.FastSecureModeSharp);

                if (ammunition.Response != null)
                {
                    Logger.Write($"Ammo {ammunition.Response.Count}");

                    foreach (var item in ammunition.Response)
                    {
                        _ = await PerformActionOnTable(item);
                    }
                }
                else
                {
                    Logger.Write($"Ammo 0");
                }

                _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);
            }

            Logger.Write("Getting attendance status types");

            // Each of the next reference tables follows the same pattern: empty-list call, fetch,
            // apply each row, log the count, or log 0 on a null reply, and then advance progress.
            _ = await PerformActionOnTable(new List<AttendanceStatusType>(), true);

            var attendanceStatusTypes = await SendReceiveXml<List<AttendanceStatusType>>(new GetAttendanceStatusType(), SerialisationMode.FastSecureModeSharp);

            if (attendanceStatusTypes.Response != null)
            {
                Logger.Write($"Attendance status types {attendanceStatusTypes.Response.Count}");

                foreach (var item in attendanceStatusTypes.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"Attendance status types 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting member categories");

            _ = await PerformActionOnTable(new List<MemberCategories>(), true);

            var memberCategories = await SendReceiveXml<List<MemberCategories>>(new GetMemberCategories(), SerialisationMode.FastSecureModeSharp);

            if (memberCategories.Response != null)
            {
                Logger.Write($"Member categories {memberCategories.Response.Count}");

                foreach (var item in memberCategories.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"Member categories 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting weapon categories");

            _ = await PerformActionOnTable(new List<WeaponCategory>(), true);

            var weaponCategories = await SendReceiveXml<List<WeaponCategory>>(new GetWeaponCategories(), SerialisationMode.FastSecureModeSharp);

            if (weaponCategories.Response != null)
            {
                Logger.Write($"Weapon categories {weaponCategories.Response.Count}");

                foreach (var item in weaponCategories.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"Weapon categories 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting weapon types");

            _ = await PerformActionOnTable(new List<WeaponTypes>(), true);

            var weaponTypes = await SendReceiveXml<List<WeaponTypes>>(new GetWeaponTypes(), SerialisationMode.FastSecureModeSharp);

            if (weaponTypes.Response != null)
            {
                Logger.Write($"Weapon types {weaponTypes.Response.Count}");

                foreach (var item in weaponTypes.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"Weapon types 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting user tag types");

            _ = await PerformActionOnTable(new List<UserTagTypes>(), true);

            var userTagTypes = await SendReceiveXml<List<UserTagTypes>>(new GetUserTagTypes(), SerialisationMode.FastSecureModeSharp);

            if (userTagTypes.Response != null)
            {
                Logger.Write($"User tag types {userTagTypes.Response.Count}");

                foreach (var item in userTagTypes.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"User tag types 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting user tags");

            _ = await PerformActionOnTable(new List<UserTags>(), true);

            var userTags = await SendReceiveXml<List<UserTags>>(new GetUserTags(), SerialisationMode.FastSecureModeSharp);

            if (userTags.Response != null)
            {
                Logger.Write($"User tags {userTags.Response.Count}");

                foreach (var item in userTags.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"User tags 0");
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            Logger.Write("Getting weapons");

            _ = await PerformActionOnTable(new List<Weapons>(), true);

            var weapons = await SendReceiveXml<List<Weapons>>(new GetWeapons(), SerialisationMode.FastSecureModeSharp);

            if (weapons.Response != null)
            {
                Logger.Write($"Weapons {weapons.Response.Count}");

                foreach (var item in weapons.Response)
                {
                    // Weapons are not stored as received. Each one is applied as a SaveWeaponTcp
                    // built from its caliber and category ids, with IsWeaponCategory true and
                    // every response string empty.
                    await PerformActionOnTable(new SaveWeaponTcp
                    {
                        Request = new SaveWeaponRequest
                        {
                            Caliber = item.CaliberStrId,
                            WeaponCategory = item.WeaponCategoryStrId,
                            Category = item.CategoryStrId,
                            IsWeaponCategory = true
                        },
                        Response = new SaveWeaponResponse
                        {
                            AmmunitionCategory = string.Empty,
                            Category = string.Empty,
                            Caliber = string.Empty,
                            Category2 = string.Empty,
                            Description = string.Empty,
                        }
                    });
                }
            }
            else
            {
                Logger.Write($"Weapons 0");
            }

            // Two more increments with no work between them.
            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            // The local handout weapon history is read and passed straight to BulkRecords.
            var localHis = await App.Engine.Database.GetHandoutWeaponHistory();

            await App.Engine.Database.BulkRecords(localHis);

            Logger.Write("Getting canteen items");

            _ = await PerformActionOnTable(new List<CanteenItems>(), true);

            var ci = await SendReceiveXml<List<CanteenItems>>(new GetCanteenItems(), SerialisationMode.FastSecureModeSharp);

            if (ci.Response != null)
            {
                Logger.Write($"Canteen items {ci.Response.Count}");

                foreach (var item in ci.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }
            else
            {
                Logger.Write($"Canteen items 0");
            }

            // The virtual wallet transaction type ids are passed to BulkRecords before the wallet
            // history sync.
            var allVirtualWalletIds = await App.Engine.Database.GetVirtualWalletTransactionTypesIds();

            await App.Engine.Database.BulkRecords(allVirtualWalletIds);

            // i takes the values 0, 15, 30 and so on up to 885, which is 900 / 15 = 60 calls. Each
            // call is awaited in turn.
            for (int i = 0; i < 900; i += 15)
            {
                _ = await App.Engine.SyncWalletTransactionHistoryFromMemberId(i);
            }

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            _ = await App.Engine.SharedPreferences.Set("SyncProcedureProgress", ++globalCounter * 100 / totalTables);

            // Sytarex types follow the usual pattern, except that a null reply is not logged.
            _ = await PerformActionOnTable(new List<SytarexTypes>(), true);

            var c2 = await SendReceiveXml<List<SytarexTypes>>(new GetSytarexTypes(), SerialisationMode.FastSecureModeSharp);

            if (c2.Response != null)
            {
                Logger.Write($"Sytarex types {c2.Response.Count}");

                foreach (var item in c2.Response)
                {
                    _ = await PerformActionOnTable(item);
                }
            }

            // Passing true asks for a different member list than the earlier call. Images are then
            // saved again for every member it returns.
            var allMembers = await App.Engine.Database.GetAllMembersWithIdAndDate(true);

            Logger.Write("Resaving images");

            _ = await App.Engine.SaveImages(allMembers);

            Logger.Write("Done");
        }
        finally
        {
            // Runs whether the sync finished or threw, so "FetchingData" is always set back to
            // false.
            _ = await App.Engine.SharedPreferences.Set("FetchingData", false);
        }
    }
}
