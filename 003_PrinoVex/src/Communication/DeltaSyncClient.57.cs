/*
 * Pulls member data and change timestamps from a remote HTTP API and stores the synced records in
 * the local SQLite database. SyncUsersAsync posts a member sync request, converts each returned
 * record into a local member with licences resolved, and passes the batch to SaveList. SaveList is
 * the shared save step: for a known table name it fills local integer ids, names and other derived
 * fields from Guid references, then upserts the whole list and returns the newest Updated stamp of
 * the batch. The three date helpers only query the API and turn any failure into null, with no
 * local writes.
 */
using PrinoVex.Communication.Models;
using System.Text.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Always returns an empty string, so callers can only tell success from failure through
        /// the log and the local database. Any value the caller put in SyncUntil or DataSet is
        /// overwritten before the request is serialized.
        /// </summary>
        public async Task<string> SyncUsersAsync(GetRequest request)
        {
            // Kept outside the try block so the catch can log the exact JSON that was sent; it is
            // still empty if serialization itself failed.
            string syncDataPayload = "";
            // Starts as an empty list so that a failed request or parse falls through to SaveList
            // with no records, which then takes its empty-list date path instead of upserting.
            var syncResponse = new List<SyncResponse>();
            try
            {
                request.SyncUntil = $"EndOfStream";
                request.DataSet = $"member";
                syncDataPayload = JsonSerializer.Serialize(request);
                var response = await PostAsync("v1/Members/Sync", syncDataPayload);
                var result = await response.Content.ReadAsStringAsync();

                // Each response entry holds its own Records collection, which the nested loops
                // below flatten into one batch.
                syncResponse = JsonSerializer.Deserialize<List<SyncResponse>>(result);
            }
            catch (Exception)
            {
                // The exception is swallowed here; the method goes on with whatever syncResponse
                // holds, normally the empty list from above.
                _Log.LogError(syncDataPayload);
            }
            var list = new List<PrinoVex.Database.Models.Member>();
            // Deserialize can return null for a JSON body of the literal null, which this check
            // covers.
            if (syncResponse != null)
            {
                foreach (var syncLine in syncResponse)
                {
                    foreach (var record in syncLine.Records)
                    {
                        try
                        {
                            // A null result means the record could not be turned into a member and
                            // is skipped without logging, unlike a thrown exception.
                            var newRecord = await CastToMemberModel(record);
                            if (newRecord != null)
                            {
                                // Licence resolution runs on each member one at a time, before the
                                // batch is saved, so saved members already carry their licence
                                // data.
                                var newRecordWithLicences = await LicenceResolver.ResolveMemberLicenceForRecordAsync(newRecord, _Log);
                                list.Add(newRecordWithLicences.member);
                            }
                        }
                        catch (Exception)
                        {
                            // One failing record ends the whole sync: members gathered so far are
                            // discarded and SaveList is never called for this run.
                            _Log.LogError(record.RecordData.ToString());
                            return "";
                        }
                    }
                }
            }

            // The date SaveList returns is not used here; only the side effect of saving the
            // member batch matters.
            await SaveList(list, "Member");
            return "";
        }

        /// <summary>
        /// Returns the newest LastChanged across all entries. An empty list gives null, because Max
        /// over nullable dates returns null for no elements; a null or unparsable body, or a failed
        /// request, is also caught and returned as null.
        /// </summary>
        public async Task<DateTime?> GetUserChangedDateAsync()
        {
            try
            {
                var result = await GetAsync("v1/Members/LastMemberChangedDate");
                var userChangedDatesList = JsonSerializer.Deserialize<List<MemberChangedDateResponse>>(result);
                return userChangedDatesList.Max(x => x.LastChanged);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Maps each member Guid to its LastChanged value as text. TryAdd keeps the first value
        /// when a Guid repeats. An entry with a null MemberGuid makes .Value throw, and the catch
        /// then returns null for the whole dictionary rather than a partial one.
        /// </summary>
        public async Task<Dictionary<Guid, string>> GetUserChangedDateListAsync()
        {
            try
            {
                var dict = new Dictionary<Guid, string>();
                var result = await GetAsync("v1/Members/LastMemberChangedDate");
                var userChangedDates = JsonSerializer.Deserialize<List<MemberChangedDateResponse>>(result);
                foreach (var user in userChangedDates)
                {
                    // ToString without a format uses the current culture, so the stored text
                    // depends on the machine's culture settings; a missing LastChanged is stored
                    // as a null string.
                    dict.TryAdd(user.MemberGuid.Value, user.LastChanged?.ToString());
                }
                return dict;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Has three outcomes: null when any request or parse step fails, an empty response object
        /// when the logo override is not switched on, and the API's last logo change date when it
        /// is.
        /// </summary>
        public async Task<MemberChangedDateResponse> GetLogoChangedDateAsync()
        {
            var response = new MemberChangedDateResponse();

            try
            {
                var result = await GetAsync($@"v1/System/Settings/Get?name=OverrideLogo");
                var parsedJson = JsonDocument.Parse(result);
                var overrideLogo = parsedJson.RootElement.GetProperty("value").GetString();
                // The comparison is exact and case-sensitive, so a value such as "yes" leaves the
                // empty response in place.
                if (overrideLogo == "YES")
                {
                    result = await GetAsync($@"v1/System/Settings/LastLogoChangedDate");
                    response = JsonSerializer.Deserialize<MemberChangedDateResponse>(result);
                }
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Enriches a batch according to the table name, upserts it and returns the newest Updated
        /// value. An exception in any case propagates to the caller before the upsert runs, so
        /// nothing from that batch is written.
        /// </summary>
        private async Task<DateTime> SaveList<T>(List<T> list, string table) where T : Database.Models.Base
        {
            if (list.Count > 0)
            {
                // Taken before the per-table steps, so later changes to Updated (the cashier
                // branch under SalesData) do not affect the returned date.
                var maxUpdated = list.Max(x => x.Updated);

                switch (table)
                {
                    // Parent ids are resolved only against groups in this same batch; a group
                    // whose parent is not in the batch keeps the ParentId it already had.
                    case "AccountingGroups":
                        foreach (var groupToSave in list as List<Database.Models.AccountingGroups>)
                        {
                            if (groupToSave.ParentGuid == null) continue;

                            var parent = list.FirstOrDefault(x => x.Guid == groupToSave.ParentGuid);
                            if (parent == null) continue;

                            groupToSave.ParentId = parent.Id;
                        }
                        break;
                    case "PendingTransactions":
                        // Two entries with the same Guid would upsert over each other, so a
                        // repeated Guid rejects the whole batch with an exception.
                        if (list.DistinctBy(updatedEntry => updatedEntry.Guid).Count() != list.Count)
                        {
                            throw new Exception("Multiple updates to the same object did not work.");
                        }
                        if (list.Count > 0)
                        {
                            var customerIds = new List<int>();
                            var memberIds = new List<int>();

                            // The list is cast to the concrete model type; AddUserIdentity
                            // receives the ids as they are before the Guid lookups below overwrite
                            // them.
                            foreach (var updatedEntry in list as IEnumerable<Database.Models.PendingTransactions>)
                            {
                                SyncService.AddUserIdentity(customerIds, (int?)updatedEntry.CustomerId);
                                SyncService.AddUserIdentity(memberIds, (int?)updatedEntry.EmployeeId);

                                if (updatedEntry.EmployeeGuid != null)
                                {
                                    // Employees and customers are looked up in
                                    // SyncService.collectedMembers, an in-memory collection, not
                                    // in the database; when no match is found the id and name from
                                    // the sync are kept.
                                    var employee = SyncService.collectedMembers.FirstOrDefault(singleMember => singleMember.Guid == updatedEntry.EmployeeGuid);

                                    if (employee != null)
                                    {
                                        updatedEntry.EmployeeId = employee.Id;
                                        updatedEntry.EmployeeName = employee.MediumName;
                                    }
                                }

                                if (updatedEntry.CustomerGuid != null)
                                {
                                    var customer = SyncService.collectedMembers.FirstOrDefault(singleMember => singleMember.Guid == updatedEntry.CustomerGuid);

                                    if (customer != null)
                                    {
                                        updatedEntry.CustomerId = customer.Id;
                                        updatedEntry.CustomerName = customer.MediumName;
                                    }
                                }
                            }
                        }
                        break;
                    case "ClubMemberAccountingGroups":
                        // Same duplicate-Guid guard as for PendingTransactions: a repeated Guid
                        // throws before anything is saved.
                        if (list.DistinctBy(updatedEntry => updatedEntry.Guid).Count() != list.Count)
                        {
                            throw new Exception("Multiple updates to the same object did not work.");
                        }
                        if (list.Count > 0)
                        {
                            var customerIds = new List<int>();
                            var accountingGroupIds = new List<int>();
                            var memberIds = new List<int>();

                            foreach (var updatedEntry in list as IEnumerable<Database.Models.ClubMemberAccountingGroups>)
                            {
                                SyncService.AddUserIdentity(customerIds, (int?)updatedEntry.ClubMemberId);
                                SyncService.AddUserIdentity(accountingGroupIds, (int?)updatedEntry.AccountingGroupId);
                                SyncService.AddUserIdentity(memberIds, (int?)updatedEntry.SalesMemberId);
                            }
                        }
                        break;
                    case "Attendance":
                        // Cancelled attendance lines are skipped and stored as received.
                        foreach (var attendanceLine in list as List<Database.Models.Attendance>)
                        {
                            if (attendanceLine.Status == Database.Models.AttendanceStatusType.AttendanceType.Cancelled) continue;

                            switch (attendanceLine.ActivityType)
                            {
                                case Database.Models.AttendanceActivityTypes.AttendanceType.Tournament:
                                    {
                                        // The tournament is loaded with its children so that
                                        // Targets is filled for the matching loop below.
                                        // ActivityId is set even when no registration is required.
                                        var tournament = await Sqlite.SingleWithChildren<Database.Models.Tournament>(singleTournament => singleTournament.Guid == attendanceLine.ActivityGuid);
                                        if (tournament == null) break;

                                        attendanceLine.ActivityId = tournament.Id;

                                        if (!tournament.RegistrationRequired) break;

                                        foreach (var target in tournament.Targets)
                                        {
                                            // UserData encodes a target as its id between
                                            // underscores: UserData "_12_" matches the target
                                            // whose Id is 12, and the loop stops at the first
                                            // match.
                                            if (!string.IsNullOrEmpty(attendanceLine.UserData) && attendanceLine.UserData == $"_{target.Id}_")
                                            {
                                                attendanceLine.TargetId = target.Id;
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case Database.Models.AttendanceActivityTypes.AttendanceType.Event:
                                    {
                                        // For events, UserData must hold a Guid at this point; a
                                        // value that does not parse throws and aborts the whole
                                        // batch.
                                        var dateEntryGuid = Guid.Parse(attendanceLine.UserData);
                                        // The non-deleted event table is read again for each event
                                        // attendance line.
                                        var talkTable = await Sqlite.table<Database.Models.EventType>();
                                        var talks = await talkTable.Where(x => x.Status != Database.Models.EventType.ObjectStatus.Deleted).ToListAsync();
                                        var dateEntry = talks.FirstOrDefault(x => x.Guid == dateEntryGuid);

                                        if (dateEntry == null) break;

                                        if (attendanceLine.Status == Database.Models.AttendanceStatusType.AttendanceType.Uninvited)
                                        {
                                            dateEntry.NotInvited++;
                                        }

                                        // UserData is replaced with readable text in the form
                                        // "dd/MM/yyyy Name", so after this save it no longer holds
                                        // the Guid that the parse above expects.
                                        attendanceLine.UserData = $"{dateEntry.Date:dd/MM/yyyy} {dateEntry.Name}";
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "ClubMembers":
                        // Same duplicate-Guid guard as the other tables that reject repeated
                        // updates.
                        if (list.DistinctBy(updatedEntry => updatedEntry.Guid).Count() != list.Count)
                        {
                            throw new Exception("Multiple updates to the same object did not work.");
                        }
                        if (list.Count > 0)
                        {
                            var memberIds = new List<int>();
                            foreach (var updatedEntry in list as IEnumerable<Database.Models.ClubMembers>)
                            {
                                if (updatedEntry.UserGuid == null) continue;
                                // The linked user is read from the local Member table, so members
                                // need to be synced first for these fields to be filled; entries
                                // with no match keep their received values.
                                var user = await Sqlite._Database.Table<Database.Models.Member>().FirstOrDefaultAsync(x => x.Guid == updatedEntry.UserGuid);
                                if (user == null) continue;

                                updatedEntry.UserId = user.Id;
                                // A null member number does not overwrite a number the club member
                                // entry already has, while first and last names are always copied.
                                if (user.MemberNumber != null)
                                {
                                    updatedEntry.MemberNumber = user.MemberNumber;
                                }
                                updatedEntry.FirstName = user.FirstName;
                                updatedEntry.LastName = user.LastName;

                                SyncService.AddUserIdentity(memberIds, (int?)updatedEntry.UserId);
                            }
                        }
                        break;
                    case "Member":
                        // Parents are found first within the batch and only then in the database.
                        // A match in the batch sets only ParentId; the parent name and gender
                        // fields are filled only on the database path.
                        foreach (var entry in list as List<Database.Models.Member>)
                        {
                            if (entry == null) continue;

                            if (entry.ParentGuid != null)
                            {
                                // When no batch member has the parent Guid, ParentId becomes 0
                                // (default), which triggers the database lookup below.
                                entry.ParentId = list.FirstOrDefault(x => x.Guid == entry.ParentGuid)?.Id ?? default;
                                if (entry.ParentId == 0)
                                {
                                    var parent = new List<Database.Models.Member>();
                                    // The single-element list is passed through
                                    // CreateDataForMemberIDsDataset before use, and Single then
                                    // takes its one member.
                                    parent.Add(await Sqlite.SingleWithChildren<Database.Models.Member>(searchMember => searchMember.Guid == entry.ParentGuid));

                                    parent = await CreateDataForMemberIDsDataset(parent);

                                    var member = parent.Single();
                                    if (member != null)
                                    {
                                        entry.ParentId = member.Id;
                                        // Any gender other than "M", including null, is stored as
                                        // a mother with gender "F".
                                        if (member.Gender == "M")
                                        {
                                            entry.ParentFirstName = member.MediumName;
                                            entry.ParentGender = "M";
                                        }
                                        else
                                        {
                                            entry.ParentMotherFirstName = member.MediumName;
                                            entry.ParentGender = "F";
                                        }
                                    }
                                }
                            }

                            DateTime? newestDate = null;
                            // Fills a missing MembershipEnd from other batch entries with the same
                            // Guid. For example, if two entries share a Guid and one has no end
                            // date while the other ends on date X, the first gets X; when no entry
                            // has a date, the entry is left as it is.
                            if (maxUpdated != null && entry.MembershipEnd == null) newestDate = (list as List<Database.Models.Member>).Where(x => x.Guid == entry.Guid).Max(x => x.MembershipEnd);
                            if (newestDate == null) continue;
                            entry.MembershipEnd = newestDate;
                        }
                        break;
                    case "SalesData":
                        // Member, product and accounting group are resolved in that order from the
                        // local database. A lookup that finds nothing skips the rest of that
                        // entry, including the cashier step at the end.
                        foreach (var entry in list as List<Database.Models.SalesData>)
                        {
                            if (entry == null) continue;
                            if (entry.MemberGuid != null)
                            {
                                var member = await Sqlite.table<Database.Models.Member>().FirstOrDefaultAsync(
                                    searchEntry => searchEntry.Guid == entry.MemberGuid);

                                if (member == null) continue;

                                entry.MemberId = member.Id;
                                entry.MemberName = member.MediumName;
                                entry.MemberNumber = member.MemberNumber;
                            }
                            if (entry.ProductGuid != null)
                            {
                                var product = await Sqlite.table<Database.Models.SalesItems>().FirstOrDefaultAsync(
                                    searchEntry => searchEntry.Guid == entry.ProductGuid);

                                if (product == null) continue;

                                entry.ProductId = product.Id;
                                entry.ProductName = product.Name;
                                entry.ProductNumber = product.Barcode;

                                // A product tied to a positional compensation supplies the member
                                // only when the sale has no member of its own and the position is
                                // assigned to someone.
                                if (entry.MemberGuid == null && product.RelatedPositionalCompensationGuid != null)
                                {
                                    var position = await Sqlite.SingleWithChildren<Database.Models.Position>(
                                          searchEntry => searchEntry.Guid == product.RelatedPositionalCompensationGuid);

                                    if (position == null) continue;
                                    if (position.Status != Database.Models.Position.ObjectStatus.Assigned) continue;
                                    if (position.Member == null) continue;

                                    entry.MemberGuid = position.MemberGuid;
                                    entry.MemberId = position.Member.Id;
                                    entry.MemberName = position.Member.MediumName;
                                    entry.MemberNumber = position.Member.MemberNumber;
                                }
                            }
                            if (entry.AccountingGroupGuid != null)
                            {
                                var group = await Sqlite.table<Database.Models.AccountingGroups>().FirstOrDefaultAsync(
                                    searchEntry => searchEntry.Guid == entry.AccountingGroupGuid);

                                if (group == null) continue;

                                entry.AccountingGroupId = group.Id;
                                entry.AccountingGroupName = group.Name;
                                entry.AccountingGroupNumber = group.Number;
                            }

                            // Sales made by the current user (_UserGuid) are also written to the
                            // sales history with status "NewData" and a fresh UTC Updated stamp.
                            // The new stamp is also in the upsert below but not in the returned
                            // date.
                            if (_UserGuid == entry.CashierMemberGuid)
                            {
                                entry.Data = new()
                                {
                                    Status = "NewData".ToString(),
                                };
                                entry.Updated = DateTime.UtcNow;
                                await Database.Interfaces.SalesDataHistory.UpsertAsync(entry);
                                System.Diagnostics.Debug.WriteLine($"Imported {entry.Guid}");
                            }
                        }
                        break;
                    case "SytarexCards":
                        // Fills local ids for the card's accounting group and member, and for each
                        // result its attendance, target and sales data, all found by Guid in the
                        // local database.
                        foreach (Database.Models.SytarexCards record in list as List<Database.Models.SytarexCards>)
                        {
                            if (record.AccountingGroupGuid != null)
                            {
                                var group = await Sqlite.table<Database.Models.AccountingGroups>().FirstOrDefaultAsync(s =>
                                    s.Guid == record.AccountingGroupGuid);

                                record.AccountingGroupId = group.Id;
                            }
                            if (record.MemberGuid != null)
                            {
                                var member = await Sqlite.table<Database.Models.Member>().FirstOrDefaultAsync(s =>
                                    s.Guid == record.MemberGuid);

                                record.MemberId = member.Id;
                            }
                            // Lookups for results are done one by one for each reference present;
                            // references that are null are left unresolved.
                            if (record.Results.Count() > 0)
                            {
                                foreach (Database.Models.SytarexResults result in record.Results)
                                {
                                    if (result.AttendanceGuid != null)
                                    {
                                        var attendance = await Sqlite.table<Database.Models.Attendance>().FirstOrDefaultAsync(s =>
                                            s.Guid == result.AttendanceGuid);

                                        result.AttendanceId = attendance.Id;
                                    }
                                    if (result.TargetGuid != null)
                                    {
                                        var target = await Sqlite.table<Database.Models.Target>().FirstOrDefaultAsync(s =>
                                            s.Guid == result.TargetGuid);

                                        result.TargetId = target.Id;
                                    }
                                    if (result.SalesDataGuid != null)
                                    {
                                        var salesData = await Sqlite.table<Database.Models.SalesData>().FirstOrDefaultAsync(s =>
                                            s.Guid == result.SalesDataGuid);

                                        result.SalesDataId = salesData.Id;
                                    }
                                }
                            }
                        }
                        break;
                    // Tables without a case here are upserted exactly as received.
                    default:
                        break;
                }

                // The whole list is upserted in one call after all enrichment, so enriched fields
                // and ids are saved together.
                await Sqlite.upsert(list);
                return maxUpdated;
            }

            // Ok, we've got nothing to save, so we're assuming the previously saved date is safe.
            var globalizedDateStorage = await CollectGlobalSyncDate();

            // We can't find something to inherit from, so let's just inherit the current date, as a final safeguard.
            if (globalizedDateStorage == null) globalizedDateStorage = DateTime.UtcNow;

            // The cast is valid because the null case was replaced with the current UTC time on
            // the previous step.
            return (DateTime)globalizedDateStorage;
        }

    }
}
