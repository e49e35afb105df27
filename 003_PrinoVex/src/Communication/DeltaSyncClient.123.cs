/*
 * Reconciles a local database with a remote store one table at a time, through
 * DatabaseQueryHandler on the remote side and the ISqliteDatabase argument on the local side. Most
 * methods run in two phases. First they read locally changed records, either in pages or all at
 * once, send their keys with an IsNewer query and save any returned record that is newer than the
 * local copy. Then they look up the table's entry in changedAtDates, fetch every remote record
 * changed since that time and save it when it is missing locally or strictly older. The wallet
 * sync fills the salesMemberIds field, which the sales data paging reads afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Messages;
using PrinoVex.Database.ViewModels;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Delta synchronisation client built on SyncClient. Its only state is salesMemberIds, the
    /// member id list that SyncWalletTransactionHistory assigns before it starts
    /// SyncSalesDataHistory. Every later page fetch of sales data reads that list, so the field
    /// must be set before the sales paging runs. Each Sync method takes the same two arguments: the
    /// local database and a list of per-table change dates. A table with no entry in that list
    /// skips its remote pull phase entirely.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        // Member ids used to filter the sales data history pages
        private List<uint> salesMemberIds = new();

        /// <summary>
        /// Two-phase sync for attendance records, with the local phase paged. Only the local push
        /// side is keyed by AddId. Records come back through DatabaseQueryHandler.SyncAttendance,
        /// and each one is saved locally only when the local database reports that the remote copy
        /// is newer.
        /// </summary>
        private async Task SyncAttendance(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // Pages hold 5000 rows and are numbered from zero. For example, 12,000 changed rows
            // are read as pages 0, 1 and 2 with 5000, 5000 and 2000 rows. Page 3 comes back empty,
            // and that ends the loop.
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<Attendance> records = await database.FetchUpdatedAttendanceAsyncPaged(page, pageSize);
            // The loop ends only when a page fetch returns an empty list, so the paged fetch must
            // eventually return nothing. A list that is never empty keeps this loop running.
            while (records.Count > 0)
            {
                // Every fetched record must carry an AddId, because the null-forgiving .Value
                // throws InvalidOperationException on a null. The whole page of ids goes out in a
                // single request.
                uint[] pkIds = records.Select(r => r.AddId!.Value).ToArray();
                // One request covers the whole page. The reply is the list of remote attendance
                // records for those ids, and it may hold fewer records than were sent.
                List<Attendance> response = await DatabaseQueryHandler.SyncAttendance(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerAttendance,
                    PrimaryKeyValues = pkIds
                });

                // The local database decides whether each returned record wins. The remote reply
                // alone never overwrites a row.
                foreach (Attendance item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerAttendanceAsync(item);

                    // Only RemoteRecordIsNewer is consulted here. A remote record that is equal or
                    // older leaves the local row as it is.
                    if (data.RemoteRecordIsNewer)
                    {
                        // InitAsync is awaited right before every save in this class, in each
                        // branch that writes.
                        await database.InitAsync();
                        await database.SaveAttendanceAsync(item);
                    }
                }

                // The page number advances after the whole page has been processed. Saves made
                // during the page happen before the next page is read.
                page++;
                records = await database.FetchUpdatedAttendanceAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "attendance");
            // Table names are compared with ordinal, case-sensitive string equality, and only the
            // first matching entry is used. Without an "attendance" entry, no remote changes are
            // pulled.
            if (updatedAt is not null)
            {
                // The ChangedAt string is passed as the single element of PrimaryKeyValues. With
                // the GetLastUpdatedAttendances query, it selects records changed since that
                // moment rather than a key.
                List<Attendance>? newRecords = await DatabaseQueryHandler.SyncAttendance(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedAttendances,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (Attendance? newRecord in newRecords)
                {
                    // The existing local row is looked up by AddId, the same key that was sent in
                    // the push phase.
                    Attendance? attendanceExists = await database.GetAttendanceById(newRecord.AddId);
                    // The comparison is strict. For example, a local ChangedAt of 10:00 and a
                    // remote one of 10:00 keep the local row, while a remote 10:01 replaces it. A
                    // missing local row is always inserted.
                    if (attendanceExists == null || attendanceExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveAttendanceAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Same two-phase pattern as attendance, applied to calibers keyed by Id. The remote pull
        /// uses the "Calibers" change-date entry.
        /// </summary>
        private async Task SyncCalibers(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<Caliber>? records = await database.FetchUpdatedCaliberAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                // Caliber ids are non-nullable, so no null check is needed when the page's ids are
                // collected.
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<Caliber>? response = await DatabaseQueryHandler.SyncCalibers(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Calibers.IsNewerCaliber,
                    PrimaryKeyValues = pkIds
                });

                foreach (Caliber? item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerCaliberAsync(item);

                    // The Response flag is not read here, only RemoteRecordIsNewer, which decides
                    // whether the returned caliber is saved.
                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveCaliberAsync(item);
                    }
                }

                page++;
                records = await database.FetchUpdatedCaliberAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "Calibers");
            // The lookup is case-sensitive, so an entry named "calibers" would not match
            // "Calibers" and the pull would be skipped.
            if (updatedAt is not null)
            {
                List<Caliber>? newRecords = await DatabaseQueryHandler.SyncCalibers(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Calibers.GetLastUpdatedCalibers,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (Caliber? newRecord in newRecords)
                {
                    Caliber? saveExists = await database.GetCaliberById(newRecord.Id);
                    // The row is saved when no local caliber has this Id, or when the local
                    // ChangedAt is strictly earlier than the remote one.
                    if (saveExists == null || saveExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveCaliberAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Caliber types follow the caliber flow, but the push phase gates every save on two flags
        /// from the local comparison instead of one.
        /// </summary>
        private async Task SyncCaliberTypes(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<CaliberTypes>? records = await database.FetchUpdatedCaliberTypesAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<CaliberTypes>? response = await DatabaseQueryHandler.SyncCaliberTypes(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Calibers.IsNewerCaliberType,
                    PrimaryKeyValues = pkIds
                });

                foreach (CaliberTypes? item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerCaliberTypesAsync(item);

                    // A record is saved only when both Response and RemoteRecordIsNewer are true.
                    // If Response is false, RemoteRecordIsNewer is ignored.
                    if (data.Response)
                    {
                        if (data.RemoteRecordIsNewer)
                        {
                            await database.InitAsync();
                            await database.SaveCaliberTypesAsync(item);
                        }
                    }
                }

                page++;
                records = await database.FetchUpdatedCaliberTypesAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "CaliberTypes");
            // The remote pull is driven by the "CaliberTypes" change-date entry and is skipped
            // when that entry is absent.
            if (updatedAt is not null)
            {
                List<CaliberTypes>? newRecords = await DatabaseQueryHandler.SyncCaliberTypes(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Calibers.GetLastUpdatedCaliberTypes,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (CaliberTypes? newRecord in newRecords)
                {
                    CaliberTypes? saveExists = await database.GetCaliberTypeById(newRecord.Id);
                    // The pull saves a type when it is missing locally or strictly older by
                    // ChangedAt, the same rule used for every pulled table.
                    if (saveExists == null || saveExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveCaliberTypesAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Ammunition categories are not paged. All locally updated categories are read at once and
        /// handled one request per record, and the decision to save a category locally comes from
        /// the local comparison flags, not from the remote reply.
        /// </summary>
        private async Task SyncAmmunitionCategories(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // Get updated records from local database
            List<AmmunitionCategories>? records = await database.GetUpdatedAmmunitionCategoriesAsync();
            foreach (AmmunitionCategories? item in records)
            {
                // Each local category is checked against the local database first. Response and
                // Updated from this check decide whether anything is sent and whether the category
                // is saved again.
                IsNewerRecordResponse data = await database.IsNewerAmmunitionCategoryAsync(item);

                // When Response is false, the category is neither sent to the remote side nor
                // saved.
                if (data.Response)
                {
                    // One request carries a single id. The reply is a nullable byte held in
                    // AmmoCategoryId, and the save decision below does not depend on it.
                    byte? AmmoCategoryId = await DatabaseQueryHandler.SyncAmmunitionCategories(new QueryPayload<uint>
                    {
                        Query = DatabaseQueries_AmmunitionCategories.IsNewerAmmunitionCategory,
                        PrimaryKeyValues = new uint[] { item.Id }
                    });

                    // The local category itself, not a remote copy, is saved again when the local
                    // check reported Updated.
                    if (data.Updated)
                    {
                        await database.InitAsync();
                        await database.SaveAmmunitionCategoryAsync(item);
                    }
                }
            }

            // Now fetch all remote changes since last_db_sync_date
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "Ammunitionkinds").FirstOrDefault();
            // The pull for this table is keyed on the "Ammunitionkinds" change-date entry, which
            // is spelled differently from the method and model names.
            if (updatedAt is not null)
            {
                List<AmmunitionCategories>? newRecords = await DatabaseQueryHandler.SyncAmmunitionCategories(new QueryPayload<string>
                {
                    Query = DatabaseQueries_AmmunitionCategories.GetLastUpdatedAmmunitionCategories,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (AmmunitionCategories? newRecord in newRecords)
                {
                    AmmunitionCategories? catExists = await database.GetAmmunitionCategoryById(newRecord.Id);
                    // A pulled category replaces the local one only if the local ChangedAt is
                    // strictly earlier, or if no local category exists for the Id.
                    if (catExists == null || catExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveAmmunitionCategoryAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Paged two-phase sync for ammunition keyed by Id. Like caliber types, it requires both
        /// comparison flags before a returned record is saved.
        /// </summary>
        private async Task SyncAmmunition(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<Ammunition> records = await database.FetchUpdatedAmmunitionAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                // Batch sync: send ammunition IDs
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<Ammunition> response = await DatabaseQueryHandler.SyncAmmunition(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Ammunition.IsNewerAmmunition,
                    PrimaryKeyValues = pkIds
                });

                foreach (Ammunition newRecord in response)
                {
                    IsNewerRecordResponse data = await database.IsNewerAmmunitionAsync(newRecord);
                    // Both Response and RemoteRecordIsNewer must be true. A record is skipped when
                    // either flag is false.
                    if (data.Response && data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveAmmunitionAsync(newRecord);
                    }
                }

                page++;
                records = await database.FetchUpdatedAmmunitionAsyncPaged(page, pageSize);
            }

            // Pull new/updated records from server since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "ammunition");
            // Driven by the lowercase "ammunition" change-date entry. Without that entry, only the
            // push phase has run.
            if (updatedAt is not null)
            {
                List<Ammunition> newRecords = await DatabaseQueryHandler.SyncAmmunition(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Ammunition.GetLastUpdatedAmmunition,
                    PrimaryKeyValues = new[] { updatedAt.ChangedAt }
                });

                foreach (Ammunition newRecord in newRecords)
                {
                    Ammunition? ammoExists = await database.GetAmmunitionById(newRecord.Id);
                    // A missing local row is inserted, and an existing row is replaced only by a
                    // strictly later ChangedAt.
                    if (ammoExists == null || ammoExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveAmmunitionAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs wallet transaction history in pages, then syncs sales data history for the members
        /// seen along the way. Member ids are gathered from both the push replies and the pulled
        /// records, and the sales paging then uses that list.
        /// </summary>
        private async Task SyncWalletTransactionHistory(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // The page counter is reused for the sales data phase, so it is reset to zero before
            // that phase starts.
            int pageSize = 5000, page = 0;

            // Help array to store all member ids that needs to be sync'ed for sales data history
            List<uint> memberIds = new();

            // Fetch paged local changes
            List<WalletTransactionHistory> records = await database.FetchUpdatedWalletTransactionHistoryAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                // Batch sync: send member IDs
                uint[] pkIds = records.Select(r => r.MemberId!.Value).ToArray();
                // The keys sent here are MemberId values, not record ids, so the array can repeat
                // an id when several transactions belong to one member. MemberId must be non-null
                // on every local record, or .Value throws.
                List<WalletTransactionHistory> response = await DatabaseQueryHandler.SyncWalletTransactionHistory(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerWalletTransaction,
                    PrimaryKeyValues = pkIds
                });

                // The list holds distinct ids, because an id is added only when Contains returns
                // false. A null MemberId is recorded as 0, so a 0 entry can appear.
                foreach (WalletTransactionHistory item in response)
                {
                    // Add member id to sale data history sync
                    if (memberIds?.Contains(item.MemberId ?? 0) == false)
                        memberIds?.Add(item.MemberId ?? 0);

                    // The local comparison alone decides the save. Member ids are collected before
                    // this check, so a member is included in the sales sync even when its
                    // transaction is not saved.
                    IsNewerRecordResponse? data = await database.IsNewerWalletTransactionAsync(item);

                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveWalletTransactionHistoryAsync(item);
                    }
                }

                page++;
                records = await database.FetchUpdatedWalletTransactionHistoryAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "wallettransactionshistory");
            // The table key is "wallettransactionshistory". When it is missing, only member ids
            // from the push phase reach the sales sync.
            if (updatedAt is not null)
            {
                List<WalletTransactionHistory>? newRecords = await DatabaseQueryHandler.SyncWalletTransactionHistory(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedWalletTransactions,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (WalletTransactionHistory? newRecord in newRecords)
                {
                    // Pulled transactions add their members too, with the same distinct-id rule
                    // and the same mapping of a null MemberId to 0.
                    if (memberIds?.Contains(newRecord.MemberId ?? 0) == false)
                        memberIds?.Add(newRecord.MemberId ?? 0);

                    // Pulled transactions are matched by SyncId rather than by a numeric id, and
                    // the usual strict ChangedAt rule decides the save.
                    WalletTransactionHistory? attendanceExists = await database.GetWalletTransactionHistoryBySyncId(newRecord.SyncId);
                    if (attendanceExists == null || attendanceExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveWalletTransactionHistoryAsync(newRecord);
                    }
                }
            }

            /** SALES DATA HISTORY **/

            page = 0;

            // The field refers to the same list object as memberIds, not a copy.
            // SyncSalesDataHistory uses it to fetch every page after the first.
            salesMemberIds = memberIds;
            // The first page of sales data is fetched here, filtered to the collected member ids.
            // The later pages are fetched inside SyncSalesDataHistory.
            List<SalesDataHistory> salesRecords = await database.FetchUpdatedSalesDataHistoryAsyncPaged(page, pageSize, memberIds);
            // Paging continues from page 0 with the same page size. When the first page is empty,
            // SyncSalesDataHistory does nothing.
            await SyncSalesDataHistory(database, salesRecords, page, pageSize);

            // memberIds and salesMemberIds are the same list, so this Clear also empties
            // salesMemberIds once the sales sync has finished.
            memberIds?.Clear();
        }

        /// <summary>
        /// Processes the sales data page it is given, then fetches further pages itself through the
        /// salesMemberIds field. Callers must therefore set that field to the member filter that
        /// was used for the first page.
        /// </summary>
        private async Task SyncSalesDataHistory(ISqliteDatabase? database, List<SalesDataHistory> records, int page, int pageSize)
        {
            // Ends when a page comes back empty. For example, 7000 matching rows are handled as a
            // first page of 5000, then a page of 2000, then an empty page that stops the loop.
            while (records.Count > 0)
            {
                // Sales records are keyed by their own Id, unlike the wallet push, which sends
                // member ids.
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<SalesDataHistory> response = await DatabaseQueryHandler.SyncSalesDataHistory(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerSaleData,
                    PrimaryKeyValues = pkIds
                });

                foreach (SalesDataHistory? item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerSaleDataAsync(item);

                    // Only RemoteRecordIsNewer is checked before a returned sales record replaces
                    // the local one.
                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveSalesDataHistoryAsync(item);
                    }
                }

                page++;
                // The page number starts from the value the caller passed in and goes up by one
                // per loop. Each fetch filters by the salesMemberIds field rather than by a
                // parameter.
                records = await database.FetchUpdatedSalesDataHistoryAsyncPaged(page, pageSize, salesMemberIds);
            }
        }

        /// <summary>
        /// Attendance status types use the unpaged pattern. Each locally updated record id is sent
        /// in its own request, and the reply is not saved locally. The remote pull alone brings new
        /// data into the local database.
        /// </summary>
        private async Task SyncAttendanceStatusTypes(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // Update local changes (no history/change-since logic here)
            List<AttendanceStatusType>? records = await database.GetUpdatedAttendanceStatusTypesAsync();
            foreach (AttendanceStatusType? item in records)
            {
                // The awaited call completes before the next id is sent, so 30 changed rows make
                // 30 sequential requests.
                await DatabaseQueryHandler.SyncAttendanceStatusTypes(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_AttendanceCategories.IsNewerAttendanceStatusTypes,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            // Fetch remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "attendancematuritygroup").FirstOrDefault();
            // The pull uses the "attendancematuritygroup" change-date entry, whose name differs
            // from the model name.
            if (updatedAt is not null)
            {
                List<AttendanceStatusType>? newRecords = await DatabaseQueryHandler.SyncAttendanceStatusTypes(new QueryPayload<string>
                {
                    Query = DatabaseQueries_AttendanceCategories.GetLastUpdatedAttendanceStatusTypes,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (AttendanceStatusType? newRecord in newRecords)
                {
                    AttendanceStatusType? typeExists = await database.GetAttendanceStatusTypeById(newRecord.Id);
                    // A status type is saved when it is absent locally or when the remote
                    // ChangedAt is strictly later.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveAttendanceStatusTypesAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Member categories are keyed by RegisterTypeId in both phases, and one request is sent
        /// per locally updated category.
        /// </summary>
        private async Task SyncMemberCategories(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // Update local changes (no history/change-since logic here)
            List<MemberCategories>? records = await database.GetUpdatedMemberCategoriesAsync();
            foreach (MemberCategories? item in records)
            {
                // The reply to each request is discarded, so nothing from the push phase is
                // written locally.
                await DatabaseQueryHandler.SyncMemberCategories(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_MemberCategories.IsNewerMemberCategory,
                    PrimaryKeyValues = new uint[] { item.RegisterTypeId }
                });
            }

            // The pull is driven by the "registertypes" change-date entry.
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "registertypes").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<MemberCategories>? newRecords = await DatabaseQueryHandler.SyncMemberCategories(new QueryPayload<string>
                {
                    Query = DatabaseQueries_MemberCategories.GetLastUpdatedMemberCategories,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (MemberCategories? newRecord in newRecords)
                {
                    MemberCategories? typeExists = await database.GetMemberCategoryById(newRecord.RegisterTypeId);
                    // The local row is looked up by RegisterTypeId and replaced only on a strictly
                    // newer ChangedAt.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveMemberCategoriesAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Targets are keyed by AddId. Local changes are sent one id per request, and remote
        /// changes since the "targets" date are pulled.
        /// </summary>
        private async Task SyncTargets(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<Target>? records = await database.GetUpdatedTargetsAsync();
            foreach (Target? item in records)
            {
                // The call is awaited for its side effect on the remote side. The returned list is
                // not read.
                await DatabaseQueryHandler.SyncUpdatedTargets(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerTarget,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "targets").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<Target>? newRecords = await DatabaseQueryHandler.SyncUpdatedTargets(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedTargets,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (Target? newRecord in newRecords)
                {
                    Target? typeExists = await database.GetTargetById(newRecord.AddId);
                    // A target is inserted when missing, and replaced when the local ChangedAt is
                    // strictly earlier.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveTargetAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// User roles follow the same unpaged pattern as targets, keyed by AddId and pulled from
        /// the "userroles" entry.
        /// </summary>
        private async Task SyncUserRoles(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<UserRoles>? records = await database.GetUpdatedUserRolesAsync();
            foreach (UserRoles? item in records)
            {
                // One request per changed role, with nothing from the reply stored locally.
                await DatabaseQueryHandler.SyncUpdatedUserRoles(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerUserRole,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "userroles").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<UserRoles>? newRecords = await DatabaseQueryHandler.SyncUpdatedUserRoles(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedUserRoles,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (UserRoles? newRecord in newRecords)
                {
                    UserRoles? typeExists = await database.GetUserRoleById(newRecord.AddId);
                    // A pulled role overwrites the local one only on a strictly later ChangedAt,
                    // or when no local role exists.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveUserRoleAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Weapon categories are keyed by Id. Local changes are sent individually, and the remote
        /// pull uses the "weapons" change-date entry.
        /// </summary>
        private async Task SyncWeaponCategory(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<WeaponCategory>? records = await database.GetUpdatedWeaponCategoriesAsync();
            foreach (WeaponCategory? item in records)
            {
                await DatabaseQueryHandler.SyncWeaponCategory(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Weapons.IsNewerWeaponCategory,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            // The "weapons" entry is also read by SyncWeaponTypes and SyncWeapons, so all three
            // pulls start from the same timestamp.
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "weapons").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<WeaponCategory>? newRecords = await DatabaseQueryHandler.SyncWeaponCategory(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Weapons.GetLastUpdatedWeaponCategories,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (WeaponCategory? newRecord in newRecords)
                {
                    WeaponCategory? typeExists = await database.GetWeaponCategoryById(newRecord.Id);
                    // A category is saved when no local row has this Id or when the local row is
                    // strictly older.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveWeaponCategoryAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Weapon types follow the same pattern as weapon categories, keyed by Id.
        /// </summary>
        private async Task SyncWeaponTypes(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<WeaponTypes>? records = await database.GetUpdatedWeaponTypesAsync();
            foreach (WeaponTypes? item in records)
            {
                await DatabaseQueryHandler.SyncWeaponTypes(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Weapons.IsNewerWeaponType,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            // The same "weapons" entry as in SyncWeaponCategory supplies the since-date for this
            // pull.
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "weapons").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<WeaponTypes>? newRecords = await DatabaseQueryHandler.SyncWeaponTypes(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Weapons.GetLastUpdatedWeaponTypes,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (WeaponTypes? newRecord in newRecords)
                {
                    WeaponTypes? typeExists = await database.GetWeaponTypeById(newRecord.Id);
                    // A type is saved when it is missing locally or when its remote ChangedAt is
                    // strictly later.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveWeaponTypeAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// User tag types are keyed by AddId, with the push sent one request per record and the
        /// pull driven by the "usertagtypes" entry.
        /// </summary>
        private async Task SyncUserTagTypes(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<UserTagTypes>? records = await database.GetUpdatedUserTagTypesAsync();
            foreach (UserTagTypes? item in records)
            {
                await DatabaseQueryHandler.SyncUserTagTypes(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerUserTagType,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "usertagtypes").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<UserTagTypes>? newRecords = await DatabaseQueryHandler.SyncUserTagTypes(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedUserTagTypes,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (UserTagTypes? newRecord in newRecords)
                {
                    UserTagTypes? typeExists = await database.GetUserTagTypeById(newRecord.AddId);
                    // Equal timestamps keep the local tag type. Only a strictly later remote
                    // ChangedAt replaces it.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveUserTagTypeAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// User tags are keyed by AddId, with the pull driven by the "usertags" change-date entry.
        /// </summary>
        private async Task SyncUserTags(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<UserTags>? records = await database.GetUpdatedUserTagsAsync();
            foreach (UserTags? item in records)
            {
                // Each locally changed tag id is sent alone, and nothing from the reply is saved.
                await DatabaseQueryHandler.SyncUserTags(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerUserTag,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "usertags").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<UserTags>? newRecords = await DatabaseQueryHandler.SyncUserTags(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedUserTags,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (UserTags? newRecord in newRecords)
                {
                    UserTags? typeExists = await database.GetUserTagById(newRecord.AddId);
                    // A pulled tag is inserted when absent, and replaces the local one only when
                    // strictly newer.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveUserTagAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Paged two-phase sync for weapons that also manages a file per record. After a weapon is
        /// saved, a SyncStatus of 3 triggers a download whose resulting filename is written back
        /// with a second save. Any other status deletes the file at ClientFileId if it exists.
        /// </summary>
        private async Task SyncWeapons(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<Weapons> records = await database.FetchUpdatedWeaponAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<Weapons> response = await DatabaseQueryHandler.SyncWeapons(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Weapons.IsNewerWeapon,
                    PrimaryKeyValues = pkIds
                });

                foreach (Weapons item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerWeaponAsync(item);
                    // Attachment handling below happens only when the remote weapon wins the
                    // comparison.
                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        // The first save stores the weapon as received. In the SyncStatus 3
                        // branch, it is saved again once the downloaded filename is known.
                        SaveWeaponResponse saveWeaponResponse = await database.SaveWeaponAsync(item);

                        // A SyncStatus of exactly 3 downloads the attachment named by
                        // ClientFileId, and every other value takes the delete branch.
                        if (item.SyncStatus == 3)
                        {
                            (bool status, string? filename) = await DownloadAttachment(item.ClientFileId, true);

                            // Both a true status and a non-null filename are required. A failed
                            // download leaves the record as it was first saved.
                            if(status && filename != null)
                            {
                                item.FileName = filename;
                                saveWeaponResponse = await database.SaveWeaponAsync(item);
                            }
                        }
                        else
                        {
                            // ClientFileId is used directly as a file path here. File.Exists
                            // returns false for a null or invalid path, so nothing is deleted in
                            // those cases.
                            if(File.Exists(item.ClientFileId)) File.Delete(item.ClientFileId);
                        }
                    }
                }

                page++;
                records = await database.FetchUpdatedWeaponAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "weapons");
            // The remote weapon pull is keyed on "weapons", the same entry the category and type
            // syncs read.
            if (updatedAt is not null)
            {
                List<Weapons>? newRecords = await DatabaseQueryHandler.SyncWeapons(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Weapons.GetLastUpdatedWeapon,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (Weapons? newRecord in newRecords)
                {
                    // Found by Id. Despite its variable name, this holds the local weapon row.
                    Weapons? attendanceExists = await database.GetWeaponById(newRecord.Id);
                    // The attachment step after the if/else reads Updated from whichever response
                    // was last assigned. This initial value is used when neither branch saves.
                    SaveWeaponResponse saveWeaponResponse = new SaveWeaponResponse(0, true);

                    // A weapon that is missing or strictly older locally is saved first. The
                    // attachment step then depends on the Updated flag this save reports.
                    if (attendanceExists == null || attendanceExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        saveWeaponResponse = await database.SaveWeaponAsync(newRecord);
                    }
                    else if(!String.IsNullOrEmpty(newRecord.FileName) && String.IsNullOrEmpty(attendanceExists.FileName))
                    {
                        // This branch handles a local weapon that is not older but has no FileName
                        // while the remote one has. The attachment is downloaded and the weapon is
                        // saved with the new filename.
                        await database.InitAsync();

                        (bool status, string? filename) = await DownloadAttachment(newRecord.ClientFileId, true);

                        // The remote record is saved only after a successful download that yields
                        // a filename. Otherwise saveWeaponResponse keeps its initial value.
                        if (status && filename != null)
                        {
                            newRecord.FileName = filename;
                            saveWeaponResponse = await database.SaveWeaponAsync(newRecord);
                        }
                    }

                    // Runs after either branch, so a weapon saved by the second branch can pass
                    // through this step again and download its attachment a second time.
                    if (saveWeaponResponse.Updated)
                    {
                        // Same status rule as the push phase: 3 downloads the attachment and saves
                        // the filename, and anything else removes a local file.
                        if (newRecord.SyncStatus == 3)
                        {
                            (bool status, string? filename) = await DownloadAttachment(newRecord.ClientFileId, true);

                            if (status && filename != null)
                            {
                                newRecord.FileName = filename;
                                saveWeaponResponse = await database.SaveWeaponAsync(newRecord);
                            }
                        }
                        else
                        {
                            // The file at ClientFileId is removed only if it exists, so a missing
                            // file does not cause an exception here.
                            if (File.Exists(newRecord.ClientFileId)) File.Delete(newRecord.ClientFileId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paged two-phase sync for weapon handout history keyed by Id. Its remote pull uses the
        /// "weaponshandouthistory" entry.
        /// </summary>
        private async Task SyncWeaponHandoutHistory(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<WeaponsHandoutHistory> records = await database.FetchUpdatedWeaponHandoutHistoryAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                List<WeaponsHandoutHistory> response = await DatabaseQueryHandler.SyncWeaponHandoutHistory(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Weapons.IsNewerWeaponHandoutHistory,
                    PrimaryKeyValues = pkIds
                });

                foreach (WeaponsHandoutHistory item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerWeaponHandoutHistoryAsync(item);

                    // A returned handout record is saved only when the local comparison says the
                    // remote record is newer.
                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveWeaponHandoutHistoryAsync(item);
                    }
                }

                page++;
                records = await database.FetchUpdatedWeaponHandoutHistoryAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "weaponshandouthistory");
            // Without a "weaponshandouthistory" entry, no remote handout changes are fetched.
            if (updatedAt is not null)
            {
                List<WeaponsHandoutHistory>? newRecords = await DatabaseQueryHandler.SyncWeaponHandoutHistory(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Weapons.GetLastUpdatedWeaponHandoutHistory,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (WeaponsHandoutHistory? newRecord in newRecords)
                {
                    WeaponsHandoutHistory? attendanceExists = await database.GetWeaponHandoutHistoryById(newRecord.Id);
                    // A handout record is saved when it is missing locally or when its local
                    // ChangedAt is strictly earlier.
                    if (attendanceExists == null || attendanceExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveWeaponHandoutHistoryAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Canteen items are keyed by Id, with one push request per locally updated item and a pull
        /// driven by the "canteenitems" entry.
        /// </summary>
        private async Task SyncCanteenItems(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<CanteenItems>? records = await database.GetUpdatedCanteenItemsAsync();
            foreach (CanteenItems? item in records)
            {
                // Requests are awaited one by one. The returned list is not stored.
                await DatabaseQueryHandler.SyncCanteenItems(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerCanteenItem,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "canteenitems").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<CanteenItems>? newRecords = await DatabaseQueryHandler.SyncCanteenItems(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedCanteenItems,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (CanteenItems? newRecord in newRecords)
                {
                    CanteenItems? typeExists = await database.GetCanteenItemById(newRecord.Id);
                    // A canteen item is inserted when absent, and overwritten only by a strictly
                    // later ChangedAt.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveCanteenItemAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Paged two-phase sync for introducees keyed by Id. The remote pull uses the
        /// "introducee_register" change-date entry.
        /// </summary>
        private async Task SyncIntroducees(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            int pageSize = 5000, page = 0;

            // Fetch paged local changes
            List<IntroduceeRegister> records = await database.FetchUpdatedIntroduceesAsyncPaged(page, pageSize);
            while (records.Count > 0)
            {
                uint[] pkIds = records.Select(r => r.Id).ToArray();
                // The push phase uses the IsNewIntroducee query, and the returned records are
                // compared locally before any save.
                List<IntroduceeRegister> response = await DatabaseQueryHandler.SyncIntroducees(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Introducee.IsNewIntroducee,
                    PrimaryKeyValues = pkIds
                });

                foreach (IntroduceeRegister item in response)
                {
                    IsNewerRecordResponse? data = await database.IsNewerIntroduceeAsync(item);

                    if (data.RemoteRecordIsNewer)
                    {
                        await database.InitAsync();
                        await database.SaveIntroduceeAsync(item);
                    }
                }

                page++;
                records = await database.FetchUpdatedIntroduceesAsyncPaged(page, pageSize);
            }

            // Fetch all remote changes since last sync
            MemberChangedDateResponse? updatedAt = changedAtDates.FirstOrDefault(r => r.TableName == "introducee_register");
            if (updatedAt is not null)
            {
                List<IntroduceeRegister>? newRecords = await DatabaseQueryHandler.SyncIntroducees(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Introducee.GetLastUpdatedIntroducees,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (IntroduceeRegister? newRecord in newRecords)
                {
                    IntroduceeRegister? attendanceExists = await database.GetIntroduceeById(newRecord.Id);
                    // An introducee is saved when it is missing locally or when the local copy has
                    // a strictly earlier ChangedAt.
                    if (attendanceExists == null || attendanceExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveIntroduceeAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// SytarexTypes records are keyed by Id, with the pull driven by the
        /// "introducee_sytarex_types" entry.
        /// </summary>
        private async Task SyncSytarexTypes(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<SytarexTypes>? records = await database.GetUpdatedSytarexTypesAsync();
            foreach (SytarexTypes? item in records)
            {
                // One request per locally changed record, with the reply not written locally.
                await DatabaseQueryHandler.SyncSytarexTypes(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Introducee.IsNewerSytarexType,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "introducee_sytarex_types").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<SytarexTypes>? newRecords = await DatabaseQueryHandler.SyncSytarexTypes(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Introducee.GetLastUpdatedSytarexTypes,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (SytarexTypes? newRecord in newRecords)
                {
                    SytarexTypes? typeExists = await database.GetSytarexTypeById(newRecord.Id);
                    // Saved when the Id is absent locally or the remote ChangedAt is strictly
                    // later.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveSytarexTypeAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// SytarexCards records are keyed by Id, with the pull driven by the
        /// "introducee_sytarex_cards" entry.
        /// </summary>
        private async Task SyncSytarexCards(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<SytarexCards>? records = await database.GetUpdatedSytarexCardsAsync();
            foreach (SytarexCards? item in records)
            {
                await DatabaseQueryHandler.SyncSytarexCards(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Introducee.IsNewerSytarexCard,
                    PrimaryKeyValues = new uint[] { item.Id }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "introducee_sytarex_cards").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<SytarexCards>? newRecords = await DatabaseQueryHandler.SyncSytarexCards(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Introducee.GetLastUpdatedSytarexCards,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (SytarexCards? newRecord in newRecords)
                {
                    SytarexCards? typeExists = await database.GetSytarexCardById(newRecord.Id);
                    // Only a strictly newer remote card, or one with no local match, is saved.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveSytarexCardAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// SytarexResults records are keyed by AddId, and their pull reads the "member_iccrank"
        /// change-date entry.
        /// </summary>
        private async Task SyncSytarexResults(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            List<SytarexResults>? records = await database.GetUpdatedSytarexResultsAsync();
            foreach (SytarexResults? item in records)
            {
                await DatabaseQueryHandler.SyncSytarexResults(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Introducee.IsNewerSytarexResult,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "member_iccrank").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<SytarexResults>? newRecords = await DatabaseQueryHandler.SyncSytarexResults(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Introducee.GetLastUpdatedSytarexResults,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (SytarexResults? newRecord in newRecords)
                {
                    SytarexResults? typeExists = await database.GetSytarexResultById(newRecord.AddId);
                    // A result is saved when no local row has this AddId or when the local
                    // ChangedAt is strictly earlier.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveSytarexResultAsync(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs two settings tables one after the other: general settings from the "settings"
        /// entry and user settings from the "membersettings" entry. SaveCloudSetting runs first,
        /// and the id it returns is kept in AddId.
        /// </summary>
        private async Task SyncSettings(ISqliteDatabase? database, List<MemberChangedDateResponse> changedAtDates)
        {
            // Update local changes (no history/change-since logic here)
            uint AddId = await SaveCloudSetting(database);

            // Sync user settings
            List<Setting>? records = await database.GetUpdatedSettingsAsync();
            // Each locally updated setting is sent by AddId in its own request, and the reply is
            // not stored.
            foreach (Setting? item in records)
            {
                await DatabaseQueryHandler.SyncSettings(new QueryPayload<uint>
                {
                    Query = DatabaseQueries.IsNewerSetting,
                    PrimaryKeyValues = new uint[] { item.AddId },
                });
            }

            // Settings without a "settings" entry skip the pull, but the user settings phase below
            // still runs.
            MemberChangedDateResponse? updatedAt = changedAtDates.Where(r => r.TableName == "settings").FirstOrDefault();
            if (updatedAt is not null)
            {
                List<Setting>? newRecords = await DatabaseQueryHandler.SyncSettings(new QueryPayload<string>
                {
                    Query = DatabaseQueries.GetLastUpdatedSettings,
                    PrimaryKeyValues = new string[] { updatedAt.ChangedAt }
                });

                foreach (Setting? newRecord in newRecords)
                {
                    Setting? typeExists = await database.GetSettingById(newRecord.AddId);
                    // A setting is saved when it is missing or when the local ChangedAt is
                    // strictly earlier.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveSettingAsync(newRecord);
                    }
                }
            }

            // Sync member settings
            List<UserSettings>? records2 = await database.GetUpdatedUserSettingsAsync();
            // User settings are pushed one AddId at a time through a separate query set,
            // DatabaseQueries_Settings.
            foreach (UserSettings? item in records2)
            {
                await DatabaseQueryHandler.SyncUserSettings(new QueryPayload<uint>
                {
                    Query = DatabaseQueries_Settings.IsNewerUserSetting,
                    PrimaryKeyValues = new uint[] { item.AddId }
                });
            }

            // A second lookup for "membersettings" drives this table's pull independently of the
            // general settings entry.
            MemberChangedDateResponse? updatedAt2 = changedAtDates.Where(r => r.TableName == "membersettings").FirstOrDefault();
            if (updatedAt2 is not null)
            {
                List<UserSettings>? newRecords = await DatabaseQueryHandler.SyncUserSettings(new QueryPayload<string>
                {
                    Query = DatabaseQueries_Settings.GetLastUpdatedUserSettings,
                    PrimaryKeyValues = new string[] { updatedAt2.ChangedAt }
                });

                foreach (UserSettings? newRecord in newRecords)
                {
                    UserSettings? typeExists = await database.GetUserSettingById(newRecord.AddId);
                    // A user setting is inserted when absent, and replaced only by a strictly
                    // later remote ChangedAt.
                    if (typeExists == null || typeExists.ChangedAt < newRecord.ChangedAt)
                    {
                        await database.InitAsync();
                        await database.SaveUserSettingAsync(newRecord);
                    }
                }
            }
        }
    }
}
