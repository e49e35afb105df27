/*
 * Pulls the server's rows for 25 local tables into the tenant database, one table at a time, and
 * keeps per-table last-modified markers that decide which tables are fetched. SyncAsync runs the
 * same steps for each table: compare the local marker in daylightChanges with
 * daylightChangesFromServer, POST to the matching api/Sync endpoint when a fetch is due, map the
 * reply into entity models, advance the marker in Settings.daylightChanges, and upsert by id.
 * After a delta sync it records the fetched rows as write-transaction entities, then
 * SaveDaylightChanges replaces the markers with the server's current list. GetDaylightChangesAsync
 * matches markers to properties by reflected name and returns the entries whose schema check
 * fails.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Responses;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Migrations;
using PrinoVex.Server.Services.Event;
using System.Diagnostics;
using System.Reflection;
using static PrinoVex.Communication.Models.MemberChangedDateResponse;

namespace PrinoVex.Communication
{
    /// <summary>
    /// A delta sync client for syncing delta information between server and client.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {       
        #region Methods
        /// <summary>
        /// Method to determine the daylight changes and the ones that are not schema compatible.
        /// </summary>
        /// <returns></returns>
        public async Task<List<MemberChangedDateResponse>> GetDaylightChangesAsync()
        {
            // Entries walked by the loop below. Each carries a marker name in Identifier and the
            // server's date for that marker in LastModifiedDate.
            List<MemberChangedDateResponse> dates = new List<MemberChangedDateResponse>();

            // The method's result. An entry lands here only when its local marker was missing or
            // older and its schema check returned false, so entries that are already up to date
            // are never reported.
            List<MemberChangedDateResponse> notCompatible = new List<MemberChangedDateResponse>();

            foreach (MemberChangedDateResponse dateResponse in dates)
            {
                // Ref https://stackoverflow.com/a/5066631.
                PropertyInfo  prop = typeof(MemberChangedDateResponse).GetProperty(dateResponse.Identifier, BindingFlags.Public | BindingFlags.Instance);
                // Reads the local marker whose property name equals Identifier from
                // daylightChanges. The as cast yields null both when the stored value is null and
                // when it isn't a DateTime, and the test below treats either case as having no
                // local date.
                DateTime?     existingDate = prop.GetValue(daylightChanges) as DateTime?;

                // Starts false, so an entry that doesn't pass the date test below is neither
                // reported as incompatible nor written back to daylightChanges.
                bool compatible = false;

                // Work is due when there is no local date or the server's date is later. Example:
                // the local marker holds T1 and the entry holds a later T2, so the schema check
                // runs. With equal dates, or a local date newer than the server's, the entry is
                // skipped and nothing about it changes.
                if (!existingDate.HasValue || existingDate.Value < dateResponse.LastModifiedDate)
                {
                    // The schema check is awaited for one entry at a time, in list order, so a
                    // slow check delays every entry after it.
                    compatible = await SchemaCompatibilityHelpers.IsSchemaCompatible(dateResponse, true);

                    if (!compatible)
                    {
                        // Incompatible entries are collected but their local marker is left as it
                        // was, so the same entry still compares as newer on the next call and is
                        // checked and reported again.
                        notCompatible.Add(dateResponse);
                    }
                }

                // Don't update if there are multiple versions on the server that are incompatible.
                if (compatible)
                {
                    // Stores the server date in the matching property of daylightChanges. A later
                    // call then sees equal dates and skips this entry.
                    prop?.SetValue(daylightChanges, dateResponse.LastModifiedDate);
                }
            }

            // Holds only the incompatible entries. An empty list means that no newer entry failed
            // the schema check.
            return notCompatible;
        }

        /// <summary>
        /// Method to execute sync.
        /// </summary>
        /// <returns></returns>
        public async Task SyncAsync(bool fullSync, DateTime lastFullSyncronization, Action<decimal> functionForReportinProgress)
        {
            // One database context serves the whole run. It is built for the current tenant and
            // disposed when the using block ends, which also happens after the catch below has
            // rethrown.
            using (var context = await new ContextFactory(tenant).CreateDbContextAsync())
            {
                // Called on the context before any upsert below runs. Every table write in this
                // method goes through this same context.
                context.EnableAllChanges();

                // One list per table, all declared up front. Each stays empty unless its table's
                // fetch branch runs. They must outlive the table blocks because the total and the
                // write-transaction entities at the end read all 25 of them.
                List<Attendance> attendances = new List<Attendance>();
                List<Caliber> calibers = new List<Caliber>();
                List<CaliberTypes> caliberTypes = new List<CaliberTypes>();
                List<AmmunitionCategories> ammunitionCategories = new List<AmmunitionCategories>();
                List<Ammunition> ammunitions = new List<Ammunition>();
                List<WalletTransactionHistory> walletTransactionHistories = new List<WalletTransactionHistory>();
                List<SalesDataHistory> salesDataHistories = new List<SalesDataHistory>();
                List<AttendanceHistory> attendanceHistories = new List<AttendanceHistory>();
                List<AttendanceStatusType> attendanceStatusTypes = new List<AttendanceStatusType>();
                List<MemberCategories> memberCategories = new List<MemberCategories>();
                List<Target> targets = new List<Target>();
                List<UserRoles> userRoles = new List<UserRoles>();
                List<WeaponCategory> weaponCategories = new List<WeaponCategory>();
                List<WeaponTypes> weaponTypes = new List<WeaponTypes>();
                List<UserTagTypes> userTagTypes = new List<UserTagTypes>();
                List<UserTags> userTags = new List<UserTags>();
                List<Weapons> weapons = new List<Weapons>();
                List<CanteenItems> canteenItems = new List<CanteenItems>();
                List<WeaponsHandoutHistory> weaponsHandoutHistory = new List<WeaponsHandoutHistory>();
                List<IntroduceeRegister> introduceeRegisters = new List<IntroduceeRegister>();
                List<SytarexTypes> sytarexTypes = new List<SytarexTypes>();
                List<SytarexCards> sytarexCards = new List<SytarexCards>();
                List<SytarexResults> sytarexResults = new List<SytarexResults>();
                List<Setting> settings = new List<Setting>();
                List<UserSettings> userSettings = new List<UserSettings>();

                // Don't wrap in transaction here as this will occupy the database locking all other interactions.
                try
                {
                    // A fetch is due in three cases: no local marker yet, a full sync, or a newer
                    // server marker. The lifted > on nullable dates is false when either side is
                    // null, so a null server marker next to a local value leads to a fetch only on
                    // a full sync. Example: local T1 and server T1 means no request and an empty
                    // list.
                    if (daylightChanges.AttendancesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.AttendancesLastModifiedDate > daylightChanges.AttendancesLastModifiedDate)
                    {
                        // The attendance request sends lastFullSyncronization in its body. Any
                        // exception while sending the request or reading the reply reaches the
                        // catch at the end and stops the run before any later table is touched.
                        List<GetAttendanceResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetAttendances"),
                                new GetAttendancesRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetAttendancesResponse>().result;

                        // Copies every field of each reply row into a new Attendance entity. The
                        // reply list is used as returned, with no filtering or deduplication at
                        // this point.
                        foreach (GetAttendanceResponseObject obj in response)
                        {
                            // is_open and is_closed are copied as two separate flags. The code
                            // here does not check that they agree with each other.
                            attendances.Add(new Attendance
                            {
                                created_at = obj.created_at,
                                id = obj.id,
                                is_closed = obj.is_closed,
                                is_open = obj.is_open,
                                last_modified = obj.last_modified,
                                local_id = obj.local_id,
                                member_id = obj.member_id,
                                remarks = obj.remarks,
                                status_code = obj.status_code,
                            });
                        }

                        // Advances the in-memory attendance marker before the rows below are
                        // written. It writes to Settings.daylightChanges, while the test above
                        // read daylightChanges, and SaveDaylightChanges later replaces the whole
                        // Settings object with the server's list.
                        Settings.daylightChanges.AttendancesLastModifiedDate = daylightChangesFromServer.AttendancesLastModifiedDate;
                    }

                    // Runs whether or not the fetch happened. After a skipped fetch the list is
                    // empty. Rows are matched on id: a new id is inserted, and a known id gets the
                    // columns listed in WhenMatched overwritten with the incoming values. A new
                    // column has to be added both to the mapping above and to this list, or it is
                    // written only on insert.
                    await context.Attendances.UpsertRange(attendances)
                        .On(v => new { v.id }) // GUID
                        .WhenMatched(stg => new Attendance() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            member_id = stg.member_id,
                            remarks = stg.remarks,
                            local_id = stg.local_id,
                            is_open = stg.is_open,
                            is_closed = stg.is_closed,
                            status_code = stg.status_code,
                            last_modified = stg.last_modified
                        }).RunAsync();

                    #region Caliber

                    // Same three-way test as for attendances, read against the caliber markers.
                    // fullSync on its own is enough to refetch this table and every other one.
                    if (daylightChanges.CalibersLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.CalibersLastModifiedDate > daylightChanges.CalibersLastModifiedDate)
                    {
                        // The caliber request also sends lastFullSyncronization. The reply's
                        // result list is mapped one entity per row.
                        List<GetCaliberResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetCalibers"),
                                new GetCalibersRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetCalibersResponse>().result;

                        // Maps the caliber text, caliber_type_id and order together with the id
                        // and timestamps. caliber_type_id is copied as given and is not looked up
                        // in CaliberTypes, which is upserted only after this block.
                        foreach (GetCaliberResponseObject obj in response)
                        {
                            calibers.Add(new Caliber
                            {
                                created_at = obj.created_at,
                                id = obj.id,
                                last_modified = obj.last_modified,
                                caliber = obj.caliber,
                                caliber_type_id = obj.caliber_type_id,
                                order = obj.order
                            });
                        }

                        // The marker moves only inside the branch, so a table that skipped its
                        // fetch keeps its previous marker for the rest of this run.
                        Settings.daylightChanges.CalibersLastModifiedDate = daylightChangesFromServer.CalibersLastModifiedDate;
                    }

                    // Upsert keyed on id. WhenMatched rewrites all six mapped columns, including
                    // created_at, so a creation time changed on the server also replaces the local
                    // one.
                    await context.Calibers.UpsertRange(calibers)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new Caliber() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            caliber = stg.caliber,
                            caliber_type_id = stg.caliber_type_id,
                            order = stg.order
                        }).RunAsync();
                    #endregion

                    #region CaliberType

                    // Caliber types use their own marker. A newer caliber marker alone does not
                    // trigger a fetch here.
                    if (daylightChanges.CaliberTypesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.CaliberTypesLastModifiedDate > daylightChanges.CaliberTypesLastModifiedDate)
                    {
                        // Sends lastFullSyncronization like the caliber request, and reads its
                        // rows from GetCaliberTypesResponse.result.
                        List<GetCaliberTypeResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetCaliberTypes"),
                                new GetCaliberTypesRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetCaliberTypesResponse>().result;

                        // Only four fields are carried over: id, name and the two timestamps.
                        foreach (GetCaliberTypeResponseObject obj in response)
                        {
                            caliberTypes.Add(new CaliberTypes
                            {
                                created_at = obj.created_at,
                                id = obj.id,
                                name = obj.name,
                                last_modified = obj.last_modified
                            });
                        }

                        // Copies the server's caliber type marker into the in-memory settings once
                        // the rows have been mapped, before they are written.
                        Settings.daylightChanges.CaliberTypesLastModifiedDate = daylightChangesFromServer.CaliberTypesLastModifiedDate;
                    }

                    // Keyed on id, with the four mapped columns overwritten on a match. An empty
                    // list leaves the table as it is.
                    await context.CaliberTypes.UpsertRange(caliberTypes)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new CaliberTypes() // Only update when there were actually data changes.
                        {
                            created_at = stg.created_at,
                            id = stg.id,
                            name = stg.name,
                            last_modified = stg.last_modified
                        }).RunAsync();
                    #endregion

                    #region AmmunitionCategories

                    // Ammunition categories are tested separately from ammunition, so either one
                    // can be fetched without the other.
                    if (daylightChanges.AmmunitionCategoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.AmmunitionCategoriesLastModifiedDate > daylightChanges.AmmunitionCategoriesLastModifiedDate)
                    {
                        // This request also carries lastFullSyncronization.
                        List<GetAmmunitionCategoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetAmmunitionCategories"),
                                new GetAmmunitionCategoriesRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetAmmunitionCategoriesResponse>().result;

                        // Maps the id, name and timestamps for each category row.
                        foreach (GetAmmunitionCategoryResponseObject obj in response)
                        {
                            ammunitionCategories.Add(new AmmunitionCategories
                            {
                                created_at = obj.created_at,
                                id = obj.id,
                                last_modified = obj.last_modified,
                                name = obj.name,
                            });
                        }

                        // Advances the category marker to the server's value. The same value is
                        // replaced again if SaveDaylightChanges finds a matching entry.
                        Settings.daylightChanges.AmmunitionCategoriesLastModifiedDate = daylightChangesFromServer.AmmunitionCategoriesLastModifiedDate;
                    }

                    // Upsert keyed on id. On a match, name and both timestamps are replaced by the
                    // server's values.
                    await context.AmmunitionCategories.UpsertRange(ammunitionCategories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new AmmunitionCategories() // Only update when there were actually data changes.
                        {
                            created_at = stg.created_at,
                            id = stg.id,
                            last_modified = stg.last_modified,
                            name = stg.name,
                        }).RunAsync();
                    #endregion

                    #region Ammunition

                    // Uses AmmunitionLastModifiedDate, a marker separate from the categories one
                    // checked above.
                    if (daylightChanges.AmmunitionLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.AmmunitionLastModifiedDate > daylightChanges.AmmunitionLastModifiedDate)
                    {
                        // The ammunition request carries lastFullSyncronization. Its reply type is
                        // GetAmmunitionResponse.
                        List<GetAmmunitionResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetAmmunition"),
                                new GetAmmunitionRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetAmmunitionResponse>().result;

                        // Copies caliber_id, description and unit_code along with the id and
                        // timestamps. caliber_id is taken as given, with no check against the
                        // calibers written earlier in this run.
                        foreach (GetAmmunitionResponseObject obj in response)
                        {
                            ammunitions.Add(new Ammunition
                            {
                                created_at = obj.created_at,
                                id = obj.id,
                                caliber_id = obj.caliber_id,
                                last_modified = obj.last_modified,
                                description = obj.description,
                                unit_code = obj.unit_code,
                            });
                        }

                        // Records the server's ammunition marker locally for this run.
                        Settings.daylightChanges.AmmunitionLastModifiedDate = daylightChangesFromServer.AmmunitionLastModifiedDate;
                    }

                    // Matched on id. All mapped columns, including caliber_id, are overwritten on
                    // a match.
                    await context.Ammunition.UpsertRange(ammunitions)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new Ammunition() // Only update when there were actually data changes.
                        {
                            created_at = stg.created_at,
                            id = stg.id,
                            caliber_id = stg.caliber_id,
                            last_modified = stg.last_modified,
                            description = stg.description,
                            unit_code = stg.unit_code,
                        }).RunAsync();
                    #endregion

                    #region WalletTransactionHistory

                    // Wallet transaction history follows the same three-way test, using the wallet
                    // marker.
                    if (daylightChanges.WalletTransactionHistoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.WalletTransactionHistoriesLastModifiedDate > daylightChanges.WalletTransactionHistoriesLastModifiedDate)
                    {
                        // Unlike the tables above, this request body is empty, so
                        // lastFullSyncronization is not sent for wallet history.
                        List<GetWalletTransactionHistoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetWalletTransactionHistories"),
                                new GetWalletTransactionHistoriesRequest
                                {
                                })))
                                .GetContent<GetWalletTransactionHistoriesResponse>().result;

                        // Copies amount, transaction_type_id, seller_id, for_id and the two
                        // preformatted member names exactly as the server sends them. No
                        // formatting or arithmetic happens on this side.
                        foreach (GetWalletTransactionHistoryResponseObject obj in response)
                        {
                            walletTransactionHistories.Add(new WalletTransactionHistory
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                event_date = obj.event_date,
                                last_modified = obj.last_modified,
                                seller_id = obj.seller_id,
                                for_id = obj.for_id,
                                description = obj.description,
                                amount = obj.amount,
                                transaction_type_id = obj.transaction_type_id,
                                for_member_name_formatted = obj.for_member_name_formatted,
                                created_by_member_name_formatted = obj.created_by_member_name_formatted
                            });
                        }

                        // Advances the wallet history marker after mapping. A failure in the
                        // upsert below would still leave this in-memory value advanced.
                        Settings.daylightChanges.WalletTransactionHistoriesLastModifiedDate = daylightChangesFromServer.WalletTransactionHistoriesLastModifiedDate;
                    }

                    // Keyed on id. All eleven mapped columns are overwritten on a match, so the
                    // local copy mirrors the server row.
                    await context.WalletTransactionHistory.UpsertRange(walletTransactionHistories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new WalletTransactionHistory() // Only update when there were actually data changes.
                        {
                            created_at = stg.created_at,
                            id = stg.id,
                            event_date = stg.event_date,
                            last_modified = stg.last_modified,
                            seller_id = stg.seller_id,
                            for_id = stg.for_id,
                            description = stg.description,
                            amount = stg.amount,
                            transaction_type_id = stg.transaction_type_id,
                            for_member_name_formatted = stg.for_member_name_formatted,
                            created_by_member_name_formatted = stg.created_by_member_name_formatted
                        }).RunAsync();
                    #endregion

                    #region SalesDataHistory

                    // Sales data history uses its own marker and the same test.
                    if (daylightChanges.SalesDataHistoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.SalesDataHistoriesLastModifiedDate > daylightChanges.SalesDataHistoriesLastModifiedDate)
                    {
                        // The request body is empty, as it is for wallet history.
                        List<GetSalesDataHistoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetSalesDataHistories"),
                                new GetSalesDataHistoriesRequest
                                {
                                })))
                                .GetContent<GetSalesDataHistoriesResponse>().result;

                        // sales_data is copied over as a single value together with buyer_id,
                        // seller_id and sales_date. It is not parsed or split here.
                        foreach (GetSalesDataHistoryResponseObject obj in response)
                        {
                            salesDataHistories.Add(new SalesDataHistory
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                sales_date = obj.sales_date,
                                last_modified = obj.last_modified,
                                buyer_id = obj.buyer_id,
                                seller_id = obj.seller_id,
                                sales_data = obj.sales_data
                            });
                        }

                        // Moves the sales history marker to the server's value.
                        Settings.daylightChanges.SalesDataHistoriesLastModifiedDate = daylightChangesFromServer.SalesDataHistoriesLastModifiedDate;
                    }

                    // Upsert on id. On a match, every mapped column including sales_data is
                    // replaced.
                    await context.SalesDataHistory.UpsertRange(salesDataHistories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new SalesDataHistory() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            sales_date = stg.sales_date,
                            last_modified = stg.last_modified,
                            buyer_id = stg.buyer_id,
                            seller_id = stg.seller_id,
                            sales_data = stg.sales_data
                        }).RunAsync();
                    #endregion

                    #region AttendanceHistory

                    // Attendance history is gated by AttendanceHistoriesLastModifiedDate,
                    // independent of the attendance marker used for the first table.
                    if (daylightChanges.AttendanceHistoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.AttendanceHistoriesLastModifiedDate > daylightChanges.AttendanceHistoriesLastModifiedDate)
                    {
                        // Sent with an empty request body.
                        List<GetAttendanceHistoriesResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetAttendanceHistories"),
                                new GetAttendanceHistoriesRequest
                                {
                                })))
                                .GetContent<GetAttendanceHistoriesResponse>().result;

                        // Carries over open_attendance_at, status_type_id, remarks, reason and
                        // created_by_id. status_type_id refers to attendance status types, which
                        // are upserted in the next block.
                        foreach (GetAttendanceHistoriesResponseObject obj in response)
                        {
                            attendanceHistories.Add(new AttendanceHistory
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                event_date = obj.event_date,
                                last_modified = obj.last_modified,
                                member_id = obj.member_id,
                                open_attendance_at = obj.open_attendance_at,
                                status_type_id = obj.status_type_id,
                                remarks = obj.remarks,
                                reason = obj.reason,
                                created_by_id = obj.created_by_id
                            });
                        }

                        // Records the server's attendance history marker.
                        Settings.daylightChanges.AttendanceHistoriesLastModifiedDate = daylightChangesFromServer.AttendanceHistoriesLastModifiedDate;
                    }

                    // Keyed on id. All ten mapped columns are rewritten on a match.
                    await context.AttendanceHistory.UpsertRange(attendanceHistories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new AttendanceHistory() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            event_date = stg.event_date,
                            last_modified = stg.last_modified,
                            member_id = stg.member_id,
                            open_attendance_at = stg.open_attendance_at,
                            status_type_id = stg.status_type_id,
                            remarks = stg.remarks,
                            reason = stg.reason,
                            created_by_id = stg.created_by_id
                        }).RunAsync();
                    #endregion

                    #region AttendanceStatusType

                    // Status types have their own marker. A fetch here is independent of whether
                    // attendance history was fetched.
                    if (daylightChanges.AttendanceStatusTypesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.AttendanceStatusTypesLastModifiedDate > daylightChanges.AttendanceStatusTypesLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetAttendanceStatusTypeResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetAttendanceStatusTypes"),
                                new GetAttendanceStatusTypesRequest
                                {
                                })))
                                .GetContent<GetAttendanceStatusTypesResponse>().result;

                        foreach (GetAttendanceStatusTypeResponseObject obj in response)
                        {
                            // Copies the display fields color and order together with the
                            // has_reason and is_available flags.
                            attendanceStatusTypes.Add(new AttendanceStatusType
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                color = obj.color,
                                order = obj.order,
                                has_reason = obj.has_reason,
                                is_available = obj.is_available
                            });
                        }

                        // Advances the status type marker to the server's value.
                        Settings.daylightChanges.AttendanceStatusTypesLastModifiedDate = daylightChangesFromServer.AttendanceStatusTypesLastModifiedDate;
                    }

                    // Upsert on id, with all eight mapped columns replaced on a match.
                    await context.AttendanceStatusTypes.UpsertRange(attendanceStatusTypes)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new AttendanceStatusType() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            color = stg.color,
                            order = stg.order,
                            has_reason = stg.has_reason,
                            is_available = stg.is_available
                        }).RunAsync();
                    #endregion

                    #region MemberCategories

                    // Member categories are tested against their own marker.
                    if (daylightChanges.MemberCategoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.MemberCategoriesLastModifiedDate > daylightChanges.MemberCategoriesLastModifiedDate)
                    {
                        // This request does send lastFullSyncronization.
                        List<GetMembersCategoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetMemberCategories"),
                                new GetMemberCategoriesRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetMemberCategoriesResponse>().result;

                        foreach (GetMembersCategoryResponseObject obj in response)
                        {
                            // parent_id is copied as given. No hierarchy or cycle check is made on
                            // the client.
                            memberCategories.Add(new MemberCategories
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                parent_id = obj.parent_id,
                            });
                        }

                        // Records the server's member category marker.
                        Settings.daylightChanges.MemberCategoriesLastModifiedDate = daylightChangesFromServer.MemberCategoriesLastModifiedDate;
                    }

                    // Keyed on id. name, parent_id and the timestamps are overwritten on a match.
                    await context.MemberCategories.UpsertRange(memberCategories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new MemberCategories() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            parent_id = stg.parent_id,
                        }).RunAsync();
                    #endregion

                    #region Target

                    // Targets use TargetsLastModifiedDate with the same three-way test.
                    if (daylightChanges.TargetsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.TargetsLastModifiedDate > daylightChanges.TargetsLastModifiedDate)
                    {
                        // Empty request body, so lastFullSyncronization isn't sent for targets.
                        List<GetTargetResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetTargets"),
                                new GetTargetsRequest
                                {
                                })))
                                .GetContent<GetTargetsResponse>().result;

                        foreach (GetTargetResponseObject obj in response)
                        {
                            // Copies the references file_id and sample_file_id, together with
                            // sample_action, type_id, established_at and created_by_id. Only these
                            // identifiers are stored here, no file contents.
                            targets.Add(new Target
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                established_at = obj.established_at,
                                created_by_id = obj.created_by_id,
                                file_id = obj.file_id,
                                sample_file_id = obj.sample_file_id,
                                sample_action = obj.sample_action,
                                type_id = obj.type_id
                            });
                        }

                        // Advances the target marker.
                        Settings.daylightChanges.TargetsLastModifiedDate = daylightChangesFromServer.TargetsLastModifiedDate;
                    }

                    // Upsert on id, with all ten mapped columns replaced on a match.
                    await context.Targets.UpsertRange(targets)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new Target() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            established_at = stg.established_at,
                            created_by_id = stg.created_by_id,
                            file_id = stg.file_id,
                            sample_file_id = stg.sample_file_id,
                            sample_action = stg.sample_action,
                            type_id = stg.type_id
                        }).RunAsync();
                    #endregion

                    #region UserRoles

                    // User roles have their own marker.
                    if (daylightChanges.UserRolesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.UserRolesLastModifiedDate > daylightChanges.UserRolesLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetUserRoleResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetUserRoles"),
                                new GetUserRolesRequest
                                {
                                })))
                                .GetContent<GetUserRolesResponse>().result;

                        foreach (GetUserRoleResponseObject obj in response)
                        {
                            // Maps the name and description along with the id and timestamps.
                            userRoles.Add(new UserRoles
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                description = obj.description,
                            });
                        }

                        // Records the server's user role marker.
                        Settings.daylightChanges.UserRolesLastModifiedDate = daylightChangesFromServer.UserRolesLastModifiedDate;
                    }

                    // Keyed on id. name, description and the timestamps are overwritten on a
                    // match.
                    await context.UserRoles.UpsertRange(userRoles)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new UserRoles() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            description = stg.description,
                        }).RunAsync();
                    #endregion

                    #region WeaponCategory

                    // Weapon categories are tested separately from weapon types and weapons.
                    if (daylightChanges.WeaponCategoriesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.WeaponCategoriesLastModifiedDate > daylightChanges.WeaponCategoriesLastModifiedDate)
                    {
                        // Sends lastFullSyncronization.
                        List<GetWeaponCategoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetWeaponCategories"),
                                new GetWeaponCategoriesRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetWeaponCategoriesResponse>().result;

                        foreach (GetWeaponCategoryResponseObject obj in response)
                        {
                            // diagram_id is copied as a plain reference.
                            weaponCategories.Add(new WeaponCategory
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                diagram_id = obj.diagram_id,
                            });
                        }

                        // Advances the weapon category marker.
                        Settings.daylightChanges.WeaponCategoriesLastModifiedDate = daylightChangesFromServer.WeaponCategoriesLastModifiedDate;
                    }

                    // Upsert on id, with name, diagram_id and the timestamps replaced on a match.
                    await context.WeaponCategories.UpsertRange(weaponCategories)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new WeaponCategory() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            diagram_id = stg.diagram_id,
                        }).RunAsync();
                    #endregion

                    #region WeaponType

                    // Weapon types use WeaponTypesLastModifiedDate.
                    if (daylightChanges.WeaponTypesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.WeaponTypesLastModifiedDate > daylightChanges.WeaponTypesLastModifiedDate)
                    {
                        // Empty request body for weapon types.
                        List<GetWeaponTypeResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetWeaponTypes"),
                                new GetWeaponTypesRequest
                                {
                                })))
                                .GetContent<GetWeaponTypesResponse>().result;

                        foreach (GetWeaponTypeResponseObject obj in response)
                        {
                            // Copies weapon_category_id, caliber_id and caliber_type_id, plus the
                            // minimum and maximum magazine sizes and maximum_volume. No range
                            // check between the minimum and maximum is made here.
                            weaponTypes.Add(new WeaponTypes
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                weapon_category_id = obj.weapon_category_id,
                                caliber_id = obj.caliber_id,
                                caliber_type_id = obj.caliber_type_id,
                                minimum_magazine_size = obj.minimum_magazine_size,
                                maximum_magazine_size = obj.maximum_magazine_size,
                                maximum_volume = obj.maximum_volume,
                            });
                        }

                        // Records the server's weapon type marker.
                        Settings.daylightChanges.WeaponTypesLastModifiedDate = daylightChangesFromServer.WeaponTypesLastModifiedDate;
                    }

                    // Keyed on id. All ten mapped columns are rewritten on a match, including the
                    // three foreign ids.
                    await context.WeaponTypes.UpsertRange(weaponTypes)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new WeaponTypes() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            weapon_category_id = stg.weapon_category_id,
                            caliber_id = stg.caliber_id,
                            caliber_type_id = stg.caliber_type_id,
                            minimum_magazine_size = stg.minimum_magazine_size,
                            maximum_magazine_size = stg.maximum_magazine_size,
                            maximum_volume = stg.maximum_volume,
                        }).RunAsync();
                    #endregion

                    #region UserTagType

                    // User tag types have their own marker, checked before user tags.
                    if (daylightChanges.UserTagTypesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.UserTagTypesLastModifiedDate > daylightChanges.UserTagTypesLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetUserTagTypesResponseObject> response
                        = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetUserTagTypes"),
                            new GetUserTagTypesRequest
                            {
                            })))
                            .GetContent<GetUserTagTypesResponse>().result;

                        foreach (GetUserTagTypesResponseObject obj in response)
                        {
                            // applicable_member_category_ids is copied in whatever form the reply
                            // holds. It is not split into separate rows here.
                            userTagTypes.Add(new UserTagTypes
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                color = obj.color,
                                order = obj.order,
                                is_restriction = obj.is_restriction,
                                applicable_member_category_ids = obj.applicable_member_category_ids
                            });
                        }

                        // Advances the user tag type marker.
                        Settings.daylightChanges.UserTagTypesLastModifiedDate = daylightChangesFromServer.UserTagTypesLastModifiedDate;
                    }

                    // Upsert on id, with all eight mapped columns replaced on a match.
                    await context.UserTagTypes.UpsertRange(userTagTypes)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new UserTagTypes() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            color = stg.color,
                            order = stg.order,
                            is_restriction = stg.is_restriction,
                            applicable_member_category_ids = stg.applicable_member_category_ids,
                        }).RunAsync();
                    #endregion

                    #region UserTags

                    // User tags are gated by a marker separate from the tag types checked just
                    // above.
                    if (daylightChanges.UserTagsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.UserTagsLastModifiedDate > daylightChanges.UserTagsLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetUserTagsResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetUserTags"),
                                new GetUserTagsRequest
                                {
                                })))
                                .GetContent<GetUserTagsResponse>().result;

                        foreach (GetUserTagsResponseObject obj in response)
                        {
                            // Each tag links member_id to user_tag_type_id. The tag types were
                            // upserted in the block before this one.
                            userTags.Add(new UserTags
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                member_id = obj.member_id,
                                user_tag_type_id = obj.user_tag_type_id
                            });
                        }

                        // Records the server's user tag marker.
                        Settings.daylightChanges.UserTagsLastModifiedDate = daylightChangesFromServer.UserTagsLastModifiedDate;
                    }

                    // Keyed on id. Both link ids and the timestamps are overwritten on a match.
                    await context.UserTags.UpsertRange(userTags)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new UserTags() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            member_id = stg.member_id,
                            user_tag_type_id = stg.user_tag_type_id,
                        }).RunAsync();
                    #endregion

                    #region Weapons

                    // Weapons use WeaponsLastModifiedDate.
                    if (daylightChanges.WeaponsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.WeaponsLastModifiedDate > daylightChanges.WeaponsLastModifiedDate)
                    {
                        // Sends lastFullSyncronization.
                        List<GetWeaponResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetWeapons"),
                                new GetWeaponsRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetWeaponsResponse>().result;

                        foreach (GetWeaponResponseObject obj in response)
                        {
                            // Copies weapon_type_id, both serial fields, ipsc_category,
                            // iccm_number, location_id and description exactly as received.
                            weapons.Add(new Weapons
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                weapon_type_id = obj.weapon_type_id,
                                manufacturer_serie = obj.manufacturer_serie,
                                local_serie = obj.local_serie,
                                ipsc_category = obj.ipsc_category,
                                iccm_number = obj.iccm_number,
                                location_id = obj.location_id,
                                description = obj.description,
                            });
                        }

                        // Advances the weapons marker.
                        Settings.daylightChanges.WeaponsLastModifiedDate = daylightChangesFromServer.WeaponsLastModifiedDate;
                    }

                    // Upsert on id, with all ten mapped columns replaced on a match.
                    await context.Weapons.UpsertRange(weapons)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new Weapons() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            weapon_type_id = stg.weapon_type_id,
                            manufacturer_serie = stg.manufacturer_serie,
                            local_serie = stg.local_serie,
                            ipsc_category = stg.ipsc_category,
                            iccm_number = stg.iccm_number,
                            location_id = stg.location_id,
                            description = stg.description,
                        }).RunAsync();
                    #endregion

                    #region CanteenItems

                    // Canteen items have their own marker.
                    if (daylightChanges.CanteenItemsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.CanteenItemsLastModifiedDate > daylightChanges.CanteenItemsLastModifiedDate)
                    {
                        // Sends lastFullSyncronization.
                        List<GetCanteenItemsResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetCanteenItems"),
                                new GetCanteenItemsRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetCanteenItemsResponse>().result;

                        foreach (GetCanteenItemsResponseObject obj in response)
                        {
                            // Maps the name and the available flag together with the id and
                            // timestamps.
                            canteenItems.Add(new CanteenItems
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                name = obj.name,
                                available = obj.available,
                            });
                        }

                        // Records the server's canteen item marker.
                        Settings.daylightChanges.CanteenItemsLastModifiedDate = daylightChangesFromServer.CanteenItemsLastModifiedDate;
                    }

                    // Keyed on id. name, available and the timestamps are overwritten on a match.
                    await context.CanteenItems.UpsertRange(canteenItems)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new CanteenItems() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            name = stg.name,
                            available = stg.available,
                        }).RunAsync();
                    #endregion

                    #region WeaponsHandoutHistory

                    // Weapon handout history uses WeaponsHandoutHistoryLastModifiedDate. Note the
                    // singular History in the name, unlike the other history markers.
                    if (daylightChanges.WeaponsHandoutHistoryLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.WeaponsHandoutHistoryLastModifiedDate > daylightChanges.WeaponsHandoutHistoryLastModifiedDate)
                    {
                        // Sends lastFullSyncronization.
                        List<GetWeaponHandoutHistoryResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetWeaponsHandoutHistory"),
                                new GetWeaponsHandoutHistoryRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetWeaponsHandoutHistoryResponse>().result;

                        foreach (GetWeaponHandoutHistoryResponseObject obj in response)
                        {
                            // Copies both member ids, the handout and return dates, the returned
                            // flag, the return remarks, affects_phase_permit and
                            // weapon_padlock_id. return_member_id and return_date are passed
                            // through even for rows whose returned flag is false.
                            weaponsHandoutHistory.Add(new WeaponsHandoutHistory
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                created_by_id = obj.created_by_id,
                                weapon_id = obj.weapon_id,
                                handout_member_id = obj.handout_member_id,
                                return_member_id = obj.return_member_id,
                                handout_date = obj.handout_date,
                                return_date = obj.return_date,
                                returned = obj.returned,
                                return_member_remarks = obj.return_member_remarks,
                                affects_phase_permit = obj.affects_phase_permit,
                                weapon_padlock_id = obj.weapon_padlock_id
                            });
                        }

                        // Advances the handout history marker.
                        Settings.daylightChanges.WeaponsHandoutHistoryLastModifiedDate = daylightChangesFromServer.WeaponsHandoutHistoryLastModifiedDate;
                    }

                    // Upsert on id. All thirteen mapped columns are rewritten on a match, so a
                    // return recorded on the server replaces the local handout row's return
                    // fields.
                    await context.WeaponsHandoutHistory.UpsertRange(weaponsHandoutHistory)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new WeaponsHandoutHistory() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            created_by_id = stg.created_by_id,
                            weapon_id = stg.weapon_id,
                            handout_member_id = stg.handout_member_id,
                            return_member_id = stg.return_member_id,
                            handout_date = stg.handout_date,
                            return_date = stg.return_date,
                            returned = stg.returned,
                            return_member_remarks = stg.return_member_remarks,
                            affects_phase_permit = stg.affects_phase_permit,
                            weapon_padlock_id = stg.weapon_padlock_id
                        }).RunAsync();
                    #endregion

                    #region IntroduceeRegister

                    // The introducee register has its own marker.
                    if (daylightChanges.IntroduceeRegisterLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.IntroduceeRegisterLastModifiedDate > daylightChanges.IntroduceeRegisterLastModifiedDate)
                    {
                        // Sends lastFullSyncronization.
                        List<GetIntroduceeRegisterResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetIntroduceeRegister"),
                                new GetIntroduceeRegisterRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetIntroduceeRegisterResponse>().result;

                        foreach (GetIntroduceeRegisterResponseObject obj in response)
                        {
                            // The two member id properties use PascalCase names, unlike the other
                            // entities. They are copied as given.
                            introduceeRegisters.Add(new IntroduceeRegister
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                IntroduceeMemberId = obj.IntroduceeMemberId,
                                IntroducerMemberId = obj.IntroducerMemberId,
                            });
                        }

                        // Records the server's introducee register marker.
                        Settings.daylightChanges.IntroduceeRegisterLastModifiedDate = daylightChangesFromServer.IntroduceeRegisterLastModifiedDate;
                    }

                    // Keyed on id. Both member ids and the timestamps are overwritten on a match.
                    await context.IntroduceeRegister.UpsertRange(introduceeRegisters)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new IntroduceeRegister() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            IntroduceeMemberId = stg.IntroduceeMemberId,
                            IntroducerMemberId = stg.IntroducerMemberId,
                        }).RunAsync();
                    #endregion

                    #region SytarexTypes

                    // Same three-way test, using the SYTAREX types marker.
                    if (daylightChanges.SytarexTypesLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.SytarexTypesLastModifiedDate > daylightChanges.SytarexTypesLastModifiedDate)
                    {
                        // SYTAREX types are requested with an empty body.
                        List<GetSytarexTypeResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetSytarexTypes"),
                                new GetSytarexTypeRequest
                                {
                                })))
                                .GetContent<GetSytarexTypeResponse>().result;

                        foreach (GetSytarexTypeResponseObject obj in response)
                        {
                            // Copies both code pairs, code with sytarex_name and code_theory with
                            // sytarex_name_theory, alongside name and the timestamps.
                            sytarexTypes.Add(new SytarexTypes
                            {
                                id = obj.id,
                                name = obj.name,
                                code = obj.code,
                                sytarex_name = obj.sytarex_name,
                                code_theory = obj.code_theory,
                                sytarex_name_theory = obj.sytarex_name_theory,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                            });
                        }

                        // Advances the SYTAREX types marker.
                        Settings.daylightChanges.SytarexTypesLastModifiedDate = daylightChangesFromServer.SytarexTypesLastModifiedDate;
                    }

                    // Upsert on id, with all eight mapped columns replaced on a match.
                    await context.SytarexTypes.UpsertRange(sytarexTypes)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new SytarexTypes() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            name = stg.name,
                            code = stg.code,
                            sytarex_name = stg.sytarex_name,
                            code_theory = stg.code_theory,
                            sytarex_name_theory = stg.sytarex_name_theory,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                        }).RunAsync();
                    #endregion

                    #region SytarexCards

                    // SYTAREX cards are tested against their own marker, separate from types and
                    // results.
                    if (daylightChanges.SytarexCardsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.SytarexCardsLastModifiedDate > daylightChanges.SytarexCardsLastModifiedDate)
                    {
                        // SYTAREX cards send lastFullSyncronization.
                        List<GetSytarexCardResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetSytarexCards"),
                                new GetSytarexCardRequest
                                {
                                    lastFullSyncronization = lastFullSyncronization
                                })))
                                .GetContent<GetSytarexCardResponse>().result;

                        foreach (GetSytarexCardResponseObject obj in response)
                        {
                            // Links member_id, sytarex_type_id and sytarex_result_id, and copies
                            // iccm_id, competition_at, exam_at and sd_course_at. The types were
                            // upserted just before, while results come in the block after.
                            sytarexCards.Add(new SytarexCards
                            {
                                id = obj.id,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                                member_id = obj.member_id,
                                iccm_id = obj.iccm_id,
                                competition_at = obj.competition_at,
                                exam_at = obj.exam_at,
                                sytarex_type_id = obj.sytarex_type_id,
                                sytarex_result_id = obj.sytarex_result_id,
                                sd_course_at = obj.sd_course_at
                            });
                        }

                        // Records the server's SYTAREX cards marker.
                        Settings.daylightChanges.SytarexCardsLastModifiedDate = daylightChangesFromServer.SytarexCardsLastModifiedDate;
                    }

                    // Keyed on id. All ten mapped columns are rewritten on a match.
                    await context.SytarexCards.UpsertRange(sytarexCards)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new SytarexCards() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                            member_id = stg.member_id,
                            iccm_id = stg.iccm_id,
                            competition_at = stg.competition_at,
                            exam_at = stg.exam_at,
                            sytarex_type_id = stg.sytarex_type_id,
                            sytarex_result_id = stg.sytarex_result_id,
                            sd_course_at = stg.sd_course_at
                        }).RunAsync();
                    #endregion

                    #region SytarexResults

                    // SYTAREX results use SytarexResultsLastModifiedDate.
                    if (daylightChanges.SytarexResultsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.SytarexResultsLastModifiedDate > daylightChanges.SytarexResultsLastModifiedDate)
                    {
                        // SYTAREX results are requested with an empty body.
                        List<GetSytarexResultResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetSytarexResults"),
                                new GetSytarexResultRequest
                                {
                                })))
                                .GetContent<GetSytarexResultResponse>().result;

                        foreach (GetSytarexResultResponseObject obj in response)
                        {
                            // Maps code, sytarex_name and sytarex_result along with the id and
                            // timestamps.
                            sytarexResults.Add(new SytarexResults
                            {
                                id = obj.id,
                                code = obj.code,
                                sytarex_name = obj.sytarex_name,
                                sytarex_result = obj.sytarex_result,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                            });
                        }

                        // Advances the SYTAREX results marker.
                        Settings.daylightChanges.SytarexResultsLastModifiedDate = daylightChangesFromServer.SytarexResultsLastModifiedDate;
                    }

                    // Upsert on id, with all six mapped columns replaced on a match.
                    await context.SytarexResults.UpsertRange(sytarexResults)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new SytarexResults() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            code = stg.code,
                            sytarex_name = stg.sytarex_name,
                            sytarex_result = stg.sytarex_result,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                        }).RunAsync();
                    #endregion

                    #region Setting

                    // Setting definitions use SettingsLastModifiedDate. The lowercase settings is
                    // the local list of this block, while Settings is the separate holder of
                    // daylightChanges.
                    if (daylightChanges.SettingsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.SettingsLastModifiedDate > daylightChanges.SettingsLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetSettingResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetSettings"),
                                new GetSettingsRequest
                                {
                                })))
                                .GetContent<GetSettingsResponse>().result;

                        foreach (GetSettingResponseObject obj in response)
                        {
                            // Copies the key and display name, then for each of the boolean,
                            // integer and decimal kinds, its has flag, with the label and default
                            // where they exist. No defaults are filled in on this side.
                            settings.Add(new Setting
                            {
                                id = obj.id,
                                key = obj.key,
                                display_name = obj.display_name,
                                has_boolean = obj.has_boolean,
                                has_boolean_default = obj.has_boolean_default,
                                has_integer = obj.has_integer,
                                integer_label = obj.integer_label,
                                integer_default = obj.integer_default,
                                has_decimal = obj.has_decimal,
                                decimal_label = obj.decimal_label,
                                decimal_default = obj.decimal_default,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                            });
                        }

                        // Records the server's settings marker on the Settings holder. This does
                        // not touch the local settings list.
                        Settings.daylightChanges.SettingsLastModifiedDate = daylightChangesFromServer.SettingsLastModifiedDate;
                    }

                    // Keyed on id. All thirteen mapped columns are overwritten on a match,
                    // including key.
                    await context.Settings.UpsertRange(settings)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new Setting() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            key = stg.key,
                            display_name = stg.display_name,
                            has_boolean = stg.has_boolean,
                            has_boolean_default = stg.has_boolean_default,
                            has_integer = stg.has_integer,
                            integer_label = stg.integer_label,
                            integer_default = stg.integer_default,
                            has_decimal = stg.has_decimal,
                            decimal_label = stg.decimal_label,
                            decimal_default = stg.decimal_default,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                        }).RunAsync();
                    #endregion

                    #region UserSettings

                    // Per-member setting values use their own marker, checked after the setting
                    // definitions.
                    if (daylightChanges.UserSettingsLastModifiedDate == null
                        || fullSync
                        || daylightChangesFromServer.UserSettingsLastModifiedDate > daylightChanges.UserSettingsLastModifiedDate)
                    {
                        // Empty request body.
                        List<GetUserSettingResponseObject> response
                            = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetUserSettings"),
                                new GetUserSettingsRequest
                                {
                                })))
                                .GetContent<GetUserSettingsResponse>().result;

                        foreach (GetUserSettingResponseObject obj in response)
                        {
                            // Each row links setting_id and member_id and carries boolean_value,
                            // integer_value and decimal_value as sent.
                            userSettings.Add(new UserSettings
                            {
                                id = obj.id,
                                setting_id = obj.setting_id,
                                member_id = obj.member_id,
                                boolean_value = obj.boolean_value,
                                integer_value = obj.integer_value,
                                decimal_value = obj.decimal_value,
                                created_at = obj.created_at,
                                last_modified = obj.last_modified,
                            });
                        }

                        // Advances the user settings marker, the last one touched before the
                        // bookkeeping below.
                        Settings.daylightChanges.UserSettingsLastModifiedDate = daylightChangesFromServer.UserSettingsLastModifiedDate;
                    }

                    // Upsert on id. The link ids and all three values are overwritten on a match.
                    await context.UserSettings.UpsertRange(userSettings)
                        .On(v => new { v.id })
                        .WhenMatched(stg => new UserSettings() // Only update when there were actually data changes.
                        {
                            id = stg.id,
                            setting_id = stg.setting_id,
                            member_id = stg.member_id,
                            boolean_value = stg.boolean_value,
                            integer_value = stg.integer_value,
                            decimal_value = stg.decimal_value,
                            created_at = stg.created_at,
                            last_modified = stg.last_modified,
                        }).RunAsync();
                    #endregion

                    // Write-transaction bookkeeping happens only on delta syncs. A full sync goes
                    // straight to SaveDaylightChanges.
                    if (!fullSync)
                    {
                        // Sums all 25 lists. Example: 3 calibers and 2 user tags fetched, with
                        // every other table skipped, gives 5, so the block below runs. A total of
                        // 0 means nothing was fetched and no write-transaction row is made.
                        int total = attendances.Count
                                       + ammunitions.Count + ammunitionCategories.Count
                                       + calibers.Count + caliberTypes.Count
                                       + attendanceHistories.Count
                                       + attendanceStatusTypes.Count
                                       + salesDataHistories.Count
                                       + walletTransactionHistories.Count
                                       + memberCategories.Count
                                       + targets.Count
                                       + userRoles.Count
                                       + weaponCategories.Count + weaponTypes.Count
                                       + userTagTypes.Count + userTags.Count
                                       + weapons.Count
                                       + canteenItems.Count
                                       + weaponsHandoutHistory.Count
                                       + introduceeRegisters.Count
                                       + sytarexResults.Count + sytarexTypes.Count + sytarexCards.Count
                                       + settings.Count + userSettings.Count;

                        if (total > 0)
                        {
                            // Inserts one Sync_WriteTransactions row through an upsert keyed on id
                            // and waits for it to finish. The continuation takes the first
                            // returned row.
                            await context.Sync_WriteTransactions.Upsert(new Sync_WriteTransactions
                            {
                                id = null! // Not tracking first as upsert is cheaper
                            }).On(v => v.id) // empty/no update
                                .RunAndReturnAsync().ContinueWith(t => t!.Result.First());

                            // Builds the entity rows from all 25 lists. The arguments are
                            // positional and in a different order from the list declarations
                            // above, so a new table's list has to go in the slot the Entities
                            // signature expects.
                            IEnumerable<Sync_WriteTransactions_Entities> entitiesEnumerable = Entities(attendances, calibers, caliberTypes,
                                                                                                                       attendanceHistories, attendanceStatusTypes,
                                                                                                                       ammunitions, ammunitionCategories,
                                                                                                                       salesDataHistories, walletTransactionHistories,
                                                                                                                       memberCategories,
                                                                                                                       targets,
                                                                                                                       userRoles,
                                                                                                                       weaponCategories, weaponTypes, weaponsHandoutHistory, weapons,
                                                                                                                       userTags, userTagTypes,
                                                                                                                       canteenItems,
                                                                                                                       introduceeRegisters,
                                                                                                                       sytarexTypes, sytarexResults, sytarexCards,
                                                                                                                       settings, userSettings);

                            // Materialised once, so the count check and the batch insert see the
                            // same items and the sequence is not enumerated twice.
                            List<Sync_WriteTransactions_Entities> entities = entitiesEnumerable.ToList();

                            // Skips the batch insert when Entities produced nothing, even though
                            // the total above was greater than zero.
                            if (entities.Count > 0)
                            {
                                // Inserts all entity rows in one batch call on the same context.
                                await context.Sync_WriteTransactions_Entities.BatchInsertAsync(entities);
                            }
                        }
                    }

                    // Runs only after every table block and the bookkeeping have succeeded. It
                    // asks the server for the current markers and may replace every per-table date
                    // set during this run.
                    await SaveDaylightChanges(context);

                    // Reached only on success. A failure rethrows before this line, so callers
                    // never see completion for a partial run.
                    functionForReportinProgress(1); // We are finally completely done, so report accordingly.
                }
                catch (Exception ex)
                {
                    // Writes the full exception text, including inner exceptions and the stack
                    // trace, to the debug output only.
                    Debug.WriteLine(ex.ToString());

                    // A bare throw keeps the original stack trace. With no transaction, tables
                    // upserted before the failure stay written, and markers already advanced in
                    // memory stay advanced.
                    throw;
                }
            }
        }

        private async Task SaveDaylightChanges(ApplicationDatabaseContext context)
        {
            // Created lazily, so it stays null when the server returns no entry whose name matches
            // a property.
            MemberChangedDateResponse latestObject = null;

            // Asks the server for the markers of the current username. This is a separate request
            // made after all table data has been written.
            List<MemberChangedDateResponse> changes = (await client.SendExpectSuccessAsync(client.PostAsJsonAsync(client.CreateUri($"api/Sync/GetDaylightChanges"),
                                                                            new GetDaylightChangesRequest
                                                                            {
                                                                                identifier = username
                                                                            })))
                .GetContent<GetDaylightChangesResponse>().result;

            // Each entry names a property of MemberChangedDateResponse in Identifier and carries
            // that property's date in LastModifiedDate.
            foreach (MemberChangedDateResponse tmp in changes)
            {
                // Ref https://stackoverflow.com/a/5066631.
                PropertyInfo prop = typeof(MemberChangedDateResponse).GetProperty(
                    tmp.Identifier,
                    BindingFlags.Public | BindingFlags.Instance);

                // Names that don't match a public instance property are skipped without an error,
                // so the server can list markers this client doesn't know.
                if (prop != null)
                {
                    // The first matching entry creates the object with default values, and later
                    // matches fill in further properties on the same object.
                    latestObject ??= new MemberChangedDateResponse();

                    // If an Identifier appears twice, the later entry's date wins. Example:
                    // entries for AttendancesLastModifiedDate and CalibersLastModifiedDate set
                    // those two properties, and every other marker on the new object keeps its
                    // default.
                    prop.SetValue(latestObject, tmp.LastModifiedDate);
                }
            }

            // The markers are replaced only when at least one entry matched. An empty or entirely
            // unknown list leaves the dates set during SyncAsync in place.
            if (latestObject != null)
            {
                // Replaces the whole object, so any marker the server did not list falls back to
                // its default, even one advanced earlier in this run. Where that default is null,
                // the next run's null test fetches that table again.
                Settings.daylightChanges = latestObject;
            }
        }        
        #endregion
    }
}
