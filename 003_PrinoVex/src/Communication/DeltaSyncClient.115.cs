/*
 * Checks which members changed on the server, downloads per-member folders and attendance data,
 * and writes server rows into the local SQLite database through the shared connection.
 * CheckDataChanged returns per-member change records. Those records drive SyncSchreibMappen for
 * each member, and GetAttendance uses them when it merges attendance rows. GetAttendance posts
 * local id lists, then passes each section of the reply to a typed StoreData overload that updates
 * or inserts rows and, for some rows, adjusts stock and balances. storeData reloads lookup tables
 * from JSON files in the data folder and holds storeDataSemaphoreSlim, so overlapping calls run
 * one after another. Most failures are caught, appended to observableLogMessages, and returned as
 * false, empty or message results instead of being thrown.
 */
using PrinoVex.Communication.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Results;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls.Shapes;
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Path = System.IO.Path;

namespace PrinoVex.Communication;

/// <summary>
/// Handles incremental (delta) synchronization checks.
/// </summary>
internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Asks the server which members have changes for verenigingsjaar, sending the year in the POST
    /// body; isSnerldbs only switches the endpoint. Returns the server list when it has items and
    /// an empty list when the reply is null or empty. On any exception it returns a one-element
    /// list built from the exception message, so callers must tell that error entry apart from real
    /// change records.
    /// </summary>
    public async Task<List<MemberChangedDateResponse>> CheckDataChanged(string baseUrl, string authCode, int verenigingsjaar, bool isSnerldbs = false)
    {
        List<MemberChangedDateResponse> syncData = [];

        try
        {
            // No need for follow up kind of updates
            modifiedAfterCache.Clear();

            // The schema check runs before the request, so a schema failure reaches the catch and
            // is returned as an error entry, just like a network failure.
            CheckTableSchema();

            string url = GetAPIUrl(baseUrl, "Sync/CheckDataChanged");
            if (isSnerldbs)
            {
                url = GetAPIUrl(baseUrl, "Sync/CheckDataChangedForSnerldbs");
            }

            SyncVersionRequest syncVersion = new(verenigingsjaar);

            var ret = await new RestHelper<List<MemberChangedDateResponse>>().ExecuteRestRequestAsync(url, BuildPostBodyWithContent(syncVersion), authCode);

            if (ret is not null && ret.Count > 0)
            {
                syncData = ret;
            }
        }
        catch (Exception ex)
        {
            // The message constructor carries the error text, so the list is never empty on this
            // path.
            syncData = [new(ex.Message)];
        }

        return syncData;
    }

    /// <summary>
    /// Downloads one member's folder only when the local folder exists and is older than the
    /// server's LastAttendanceChanged. Result is true for a missing folder, for a local folder that
    /// is at least as new, and for a successful download. Result is false for a blank id, a failed
    /// download or an exception, and Message says which case happened.
    /// </summary>
    public async Task<SchreibMappenResult> SyncSchreibMappen(string databasePath, string baseUrl, string authCode, int verenigingsjaar, MemberChangedDateResponse checkDc)
    {
        SchreibMappenResult result = new(false);

        try
        {
            string id = checkDc.MemberId;

            // Blank or whitespace ids stop here with Result still false from the constructor.
            if (string.IsNullOrWhiteSpace(id))
            {
                result.Message = "No member id found";
                return result;
            }

            // The member folder is the member id joined onto the schreibmappen root, e.g.
            // root/1234 for MemberId 1234.
            string sMapPath = Path.Join(GetSchreibMappenPath(databasePath), id);
            if (!Directory.Exists(sMapPath))
            {
                result.Message = $"Directory {id} does not exist in schreibmappen";
                result.Result = true;
                return result;
            }

            // FileInfo is built on a directory path here, and its LastWriteTimeUtc reports that
            // directory's own last write time.
            var localInfo = new FileInfo(sMapPath);
            // The two times are compared as they are. An equal time counts as up to date and skips
            // the download.
            if (localInfo.LastWriteTimeUtc >= checkDc.LastAttendanceChanged)
            {
                result.Message = $"Local schreibmap directory {id} is newer than the server";
                result.Result = true;
                return result;
            }

            // SyncSchreibmap does the actual download, and only its Result flag is read.
            var resultSyncSMap = await SyncSchreibmap(databasePath, baseUrl, authCode, id);
            if(!resultSyncSMap.Result)
            {
                result.Message = $"error syncing schreib map for member {id}";
                result.Result = false;
                return result;
            }

            result.Result = true;
            result.Message = $"Schreibmap {id} downloaded successfully";

            // The short pause happens only after a successful download, before the method returns.
            await Task.Delay(100);
        }
        catch (Exception ex)
        {
            // Result is still false from the constructor, so an exception reports failure with its
            // message text.
            result.Message = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Returns true as soon as one of ten fields differs between the downloaded row and the change
    /// record. The order is member, activity, caliber, sytarex, weapon, shot count, score, canteen,
    /// canteen count and status type. It returns false only when all ten match. Values are compared
    /// rather than times, so any difference counts as newer. It contains no await, so it completes
    /// synchronously.
    /// </summary>
    public async Task<bool> IsAttendanceNewer(Attendance attendance, MemberChangedDateResponse checkDc)
    {
        if (checkDc.MemberId != attendance.MemberId)
        {
            return true;
        }
        
        if (checkDc.ActivityId != attendance.ActivityId)
        {
            return true;
        }

        if (checkDc.CaliberId != attendance.CaliberId)
        {
            return true;
        }

        if (checkDc.SytarexId != attendance.SytarexId)
        {
            return true;
        }

        if (checkDc.WeaponId != attendance.WeaponId)
        {
            return true;
        }
        
        if (checkDc.ShotCount != attendance.ShotCount)
        {
            return true;
        }

        if (checkDc.Score != attendance.Score)
        {
            return true;
        }
        
        if (checkDc.CanteenId != attendance.CanteenId)
        {
            return true;
        }
        
        if (checkDc.CanteenCount != attendance.CanteenCount)
        {
            return true;
        }
        
        if (checkDc.AttendanceStatusTypeId != attendance.AttendanceStatusTypeId)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the same ten-field comparison as IsAttendanceNewer on an AttendanceHistory row. The
    /// history StoreData overload uses it to decide whether the server row overwrites the local
    /// one.
    /// </summary>
    public async Task<bool> IsAttendanceHistoryNewer(AttendanceHistory attendance, MemberChangedDateResponse checkDc)
    {
        if (checkDc.MemberId != attendance.MemberId)
        {
            return true;
        }
        
        if (checkDc.ActivityId != attendance.ActivityId)
        {
            return true;
        }

        if (checkDc.CaliberId != attendance.CaliberId)
        {
            return true;
        }

        if (checkDc.SytarexId != attendance.SytarexId)
        {
            return true;
        }

        if (checkDc.WeaponId != attendance.WeaponId)
        {
            return true;
        }
        
        if (checkDc.ShotCount != attendance.ShotCount)
        {
            return true;
        }

        if (checkDc.Score != attendance.Score)
        {
            return true;
        }
        
        if (checkDc.CanteenId != attendance.CanteenId)
        {
            return true;
        }
        
        if (checkDc.CanteenCount != attendance.CanteenCount)
        {
            return true;
        }
        
        if (checkDc.AttendanceStatusTypeId != attendance.AttendanceStatusTypeId)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Fetches rows of T from url and appends ?isSnerldbs=true when asked. Non-paged mode sends a
    /// plain authenticated request. Paged mode posts the local id list for T's table, plus ids
    /// modified after the stored marker for most types. It skips the request when both lists are
    /// empty. Errors are logged and yield an empty list.
    /// </summary>
    public async Task<List<T>> GetList<T>(HttpClient client, string url, string authCode, bool queryPaged, string clientSideTableName, string serverSideModifiedAfterTable, bool isSnerldbs)
    {
        var ret = new List<T> { };

        // Only the bare name is kept, e.g. "data/Members.json" becomes "Members", so a file name
        // or a path can be passed in.
        serverSideModifiedAfterTable = Path.GetFileNameWithoutExtension(serverSideModifiedAfterTable);

        try
        {
            if (isSnerldbs)
            {
                // The flag is appended after a "?", so url must not already contain a query
                // string.
                url += "?isSnerldbs=true";
            }
            
            var requestUri = GetAPIUrl(url);

            // Paged mode reads T's TableConstant field by reflection as a static value, using the
            // name of Attendance's field. It falls back to the type name when T has no such field
            // or the field is null, and that name selects the local id list.
            if (queryPaged)
            {
                // Paged
                var tableConstant = (string?)typeof(T).GetField(nameof(Attendance.TableConstant))?.GetValue(null) ?? typeof(T).Name;
                var idList = await GetIdList(tableConstant);

                var idListAfterModified = new List<string>();

                // The six lookup types listed here always send an empty modified-id list. Every
                // other type also sends the ids modified after serverSideModifiedAfterTable's
                // marker, with a null result treated as empty.
                if(!(typeof(T) == typeof(Caliber) ||
                     typeof(T) == typeof(CaliberTypes) ||
                     typeof(T) == typeof(AmmunitionCategories) ||
                     typeof(T) == typeof(WeaponTypes) ||
                     typeof(T) == typeof(WeaponCategory) ||
                     typeof(T) == typeof(AttendanceStatusType)))
                {
                    idListAfterModified = ((await GetIdListAfterModified(serverSideModifiedAfterTable)) ?? []);
                }

                // With no local ids and no modified ids, the request is skipped and an empty list
                // is returned.
                if(idListAfterModified.Count == 0 && idList.Count == 0)
                {
                    return ret;
                }

                var syncData = new PagedDataRequest(idList ?? [], idListAfterModified ?? []);
                
                var pagedData = await new RestHelper<List<T>>().ExecuteRestRequestAsync(requestUri, BuildPostBodyWithContent(syncData), authCode);
                
                // A null reply becomes an empty list, so this path never hands null to the caller.
                return pagedData ?? [];
            }
            else
            {
                // Non-paged
                var data = await new RestHelper<List<T>>().ExecuteRestRequestAsync(requestUri, authCode);

                // A null non-paged reply falls through to the empty list.
                if (data is not null)
                {
                    return data;
                }
            }

            return ret;

        }
        catch (Exception ex)
        {
            // The full exception text goes to the log. The caller only receives an empty list,
            // which looks the same as having no data.
            observableLogMessages.Add($"{nameof(GetList)}: {ex.ToString()}");
        }

        return ret;
    }

    /// <summary>
    /// Reloads sixteen tables from their JSON files while holding storeDataSemaphoreSlim. Every
    /// StoreData task starts when the list is built, before the first one is awaited. The loop then
    /// awaits each task and records false if any failed. Returns false with a log entry on failure
    /// or exception, and the semaphore is released in finally.
    /// </summary>
    public async Task<bool> storeData()
    {
        var isSuccess = true;

        try
        {
            await storeDataSemaphoreSlim.WaitAsync();

            // Each call receives isSuccess while it is still true, so each task reports true
            // unless its own table fails.
            var storeDataTasks = new List<Task<bool>>
            {
                StoreData<Member>(Database.Database.Member, isSuccess),

                StoreData<MemberNotes>(Database.Database.MemberNotes, isSuccess),

                StoreData<Caliber>(Database.Database.Caliber, isSuccess),
                StoreData<CaliberTypes>(Database.Database.CaliberTypes, isSuccess),
                
                StoreData<AmmunitionCategories>(Database.Database.AmmunitionCategories, isSuccess),
                StoreData<Ammunition>(Database.Database.Ammunition, isSuccess),
                
                StoreData<WalletTransactionHistory>(Database.Database.WalletTransactionHistory, isSuccess),
                StoreData<SalesDataHistory>(Database.Database.SalesDataHistory, isSuccess),

                StoreData<AttendanceStatusType>(Database.Database.AttendanceStatusType, isSuccess),
                StoreData<MemberCategories>(Database.Database.MemberCategories, isSuccess),

                StoreData<Target>(Database.Database.Target, isSuccess),

                StoreData<UserRoles>(Database.Database.UserRoles, isSuccess),
                StoreData<WeaponCategory>(Database.Database.WeaponCategory, isSuccess),
                StoreData<WeaponTypes>(Database.Database.WeaponTypes, isSuccess),
                StoreData<UserTagTypes>(Database.Database.UserTagTypes, isSuccess),
                StoreData<UserTags>(Database.Database.UserTags, isSuccess),
            };

            foreach (var store in storeDataTasks)
            {
                // Every task is awaited even after an earlier failure, so no reload is still
                // running when the lock is released.
                var mm = await store;

                if (mm == false)
                {
                    // isSuccess only ever moves from true to false, so a single failing table
                    // makes the whole reload fail.
                    isSuccess = mm;
                }
            }

            if (isSuccess == false)
            {
                observableLogMessages.Add($"storeData: {isSuccess}");
                return isSuccess;
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(storeData)}: {ex.ToString()}");
            isSuccess = false;
        }
        finally
        {
            // The release runs on every path, including the early return after a failed table.
            storeDataSemaphoreSlim.Release();
        }

        return isSuccess;
    }

    /// <summary>
    /// Replaces a whole table with the rows from its JSON file. It counts the rows, deletes them
    /// all if there are any, seeds fixed rows for some types, then inserts the file's rows in
    /// batches. Attendance, AttendanceHistory, Achievement and Weapons are skipped and keep their
    /// rows; the first three are merged by the typed overloads below. Returns isSuccess when done,
    /// or false with a log entry at the first step that fails.
    /// </summary>
    public async Task<bool> StoreData<T>(SQLite.TableMapping tableMapping, bool isSuccess) where T : new()
    {
        try
        {
            if (tableMapping.MappedType == typeof(Attendance) ||
                tableMapping.MappedType == typeof(AttendanceHistory) ||
                tableMapping.MappedType == typeof(Achievement) ||
                tableMapping.MappedType == typeof(Weapons))
            {
                // A skipped table returns the value it was given, so it never reports a failure of
                // its own.
                return isSuccess;
            }
            
            // Delete everything from the table, it's not in sync, we need to replace it
            var PrimaryKey = tableMapping.PK.Name;

            // Counting first lets an empty table skip the DELETE. If the count fails, this table
            // stops and returns false.
            int rowCount = 0;
            try
            {
                rowCount = await connection.Table<T>().CountAsync();
            }
            catch (Exception e)
            {
                observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, on get row count, error: {e.Message}");
                
                return false;
            }

             // The DELETE uses the mapped class name as the table name, so it relies on the table
             // being named after its class.
             if (rowCount > 0)
            {
                try
                {
                    // Remove everything from the native table

                    await connection.ExecuteAsync($"DELETE FROM {tableMapping.MappedType.Name}");

                }
                catch (Exception e)
                {
                    observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, delete error: {e.Message}");
                    
                    return false;
                }
            }

            // Status types are seeded with fixed ids 1 to 7 before the file's rows are inserted.
            // Id 7 gets a DeletedOn stamp of the current UTC time at insert.
            if (tableMapping.MappedType == typeof(AttendanceStatusType))
            {
                // Insert Attendance status types manually first

                List<AttendanceStatusType> attendanceStatusTypes = [
                    new AttendanceStatusType()
                    {
                        Description = "NULL",
                        Id = 1,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "Vrij",
                        Id = 2,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "Afgemeld + Afmelding gemaild",
                        Id = 3,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "Ziek",
                        Id = 4,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "Afgemeld",
                        Id = 5,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "Nee - was buiten ballotage",
                        Id = 6,
                        DeletedOn = null
                    },
                    new AttendanceStatusType()
                    {
                        Description = "--VERWIJDER--",
                        Id = 7,
                        DeletedOn = DateTimeOffset.UtcNow
                    },
                ];

                // All seven rows go in with one call. An exception here reaches the outer catch
                // and returns false.
                await connection.InsertAllAsync(attendanceStatusTypes);
            }

            if (tableMapping.MappedType == typeof(Target))
            {
                // Inserting the target also means that we need to be able to delete the one that's no longer present

                await connection.ExecuteAsync($"DELETE FROM {tableMapping.MappedType.Name} WHERE IsTrainingTarget = 0");
            }

            // Get the list
            var internalList = await GetListFromPath<T>(Path.Join(GetDataFolder(), $"{tableMapping.MappedType.Name}.json"));
            
            // Rows come from the file named after the mapped type in the data folder, e.g.
            // Member.json. They are inserted 50,000 at a time and removed from the front of the
            // list after each batch, so 120,000 rows go in as 50,000, 50,000 and 20,000. An empty
            // file inserts nothing. A failing batch returns false, and rows from earlier batches
            // stay in the table.
            while (internalList.Count > 0)
            {
                var batchSize = 50_000;
                var batch = internalList.Take(batchSize).ToList();

                try
                {
                    _ = await connection.InsertAllAsync(batch);
                }
                catch (Exception e)
                {
                    observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {e.Message}");

                    return false;
                }

                internalList.RemoveRange(0, batch.Count);
            }
            
            return isSuccess;
        }
        catch(Exception e)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {e.Message}");
            
            return false;
        }
    }

    /// <summary>
    /// Download attendance from the server, and only replace if the local user does not have any modifications
    /// Warning: uses field local.AttendanceHistory.Modified
    /// </summary>
    public async Task<(Stream? stream, string message)> GetAttendance(
        HttpClient client,
        string modifiedAfterTable,
        bool queryPaged,
        List<MemberChangedDateResponse> changedMembers,
        string authCode,
        bool isSnerldbs,
        bool downloadAttendanceHistory)
    {
        // Paged mode posts local id lists, merges the reply into SQLite and returns (null, "").
        // Non-paged mode returns the raw response stream for the caller to read. Any failure,
        // including a missing lower bound, is logged and returned as (null, message).
        try
        {
            var modifiedAfterData = await connection.Table<MembersModified>().FirstOrDefaultAsync(e => e.TableName == "AttendanceAfter");
            // The stored AttendanceAfter marker wins. Otherwise the oldest LastAttendanceChanged
            // among changedMembers is used, so members changed at T1 and at a later T2 give T1. An
            // empty changedMembers list with no marker leaves this null.
            var modifiedAfter = modifiedAfterData is not null ? modifiedAfterData.ModifiedAfter : changedMembers.MinBy(e => e.LastAttendanceChanged)?.LastAttendanceChanged;
            
            if (!modifiedAfter.HasValue)
            {
                // The throw lands in this method's own catch, so callers get (null, "No modified
                // after found") rather than an exception.
                throw new Exception("No modified after found");
            }
            
            // The endpoint depends on two flags, paged or list and plain or Snerldbs. For example,
            // paged with isSnerldbs gives Data/GetAttendanceSnerldbs. downloadAttendanceHistory
            // adds the only query parameter.
            var url = (queryPaged) ? "Data/GetAttendance" : "Data/GetAttendanceList";

            if (isSnerldbs)
            {
                url = (queryPaged) ? "Data/GetAttendanceSnerldbs" : "Data/GetAttendanceListSnerldbs";
            }

            if (downloadAttendanceHistory)
            {
                url += "?downloadAttendanceHistory=true";
            }
            
            var requestUri = GetAPIUrl(url);

            if (queryPaged)
            {
                AttendanceSyncRequest data;
                
                // Attendance ids are gathered only when the connection has a mapping for
                // Attendance. Otherwise empty lists are posted.
                if (connection.TableMappings.Any(e => e.MappedType == typeof(Attendance)))
                {
                    var idList = await GetIdList(Attendance.TableConstant);

                    // Modified ids are local attendance rows changed at or after the lower bound
                    // whose member's LastAttendance is also at or after it. Both tables are loaded
                    // in full and joined in memory. For a row that passes the first test, a member
                    // with a null LastAttendance makes .Value throw, which ends the whole call
                    // through the catch.
                    var idListAfterModified = (from a in await connection.Table<Attendance>().ToListAsync()
                                               join m in await connection.Table<Member>().ToListAsync() on a.MemberId equals m.Id
                                               where a.Modified >= modifiedAfter
                                                  && m.LastAttendance.Value >= modifiedAfter.Value
                                               select a.Id).ToList();

                    if (idList is not null && idListAfterModified is not null)
                    {
                        data = new AttendanceSyncRequest()
                        {
                            Ids = idList,
                            ModifiedIds = idListAfterModified,

                            IdsHistory = [],
                            ModifiedIdsHistory = [],
                            DeleteIdsHistory = []
                        };
                    }
                    else
                    {
                        data = new AttendanceSyncRequest()
                        {
                            Ids = [],
                            ModifiedIds = [],

                            IdsHistory = [],
                            ModifiedIdsHistory = [],
                            DeleteIdsHistory = []
                        };
                    }
                }
                else
                {
                    data = new AttendanceSyncRequest()
                    {
                        Ids = [],
                        ModifiedIds = [],

                        IdsHistory = [],
                        ModifiedIdsHistory = [],
                        DeleteIdsHistory = []
                    };
                }

                // Each assignment below replaces the whole request. The attendance ids gathered
                // above are carried over, except when local history rows exist.
                if (connection.TableMappings.Any(e => e.MappedType == typeof(AttendanceHistory)))
                {
                    // History ids are gathered the same way from AttendanceHistory and combined
                    // with the attendance ids already in data.
                    var idListHistory = await GetIdList(AttendanceHistory.TableConstant);

                    var idListAfterModifiedHistory = (from a in await connection.Table<AttendanceHistory>().ToListAsync()
                                                      join m in await connection.Table<Member>().ToListAsync() on a.MemberId equals m.Id
                                                      where a.Modified >= modifiedAfter
                                                         && m.LastAttendance.Value >= modifiedAfter.Value
                                                      select a.Id).ToList();

                    if (idListHistory is not null && idListAfterModifiedHistory is not null)
                    {
                        data = new AttendanceSyncRequest()
                        {
                            Ids = data.Ids,
                            ModifiedIds = data.ModifiedIds,

                            IdsHistory = idListHistory,
                            ModifiedIdsHistory = idListAfterModifiedHistory,
                            DeleteIdsHistory = []
                        };
                    }

                    // When local history rows exist, the request carries only wallet, sales and
                    // history ids modified since the lower bound, each filtered by the same member
                    // LastAttendance test.
                    var countHistory = await connection.Table<AttendanceHistory>().CountAsync();
                    if (countHistory > 0)
                    {
                        var idWalletHistory = (from a in await connection.Table<WalletTransactionHistory>().ToListAsync()
                                               join m in await connection.Table<Member>().ToListAsync() on a.MemberId equals m.Id
                                               where a.Modified >= modifiedAfter
                                                  && m.LastAttendance.Value >= modifiedAfter.Value
                                               select a.Id).ToList();
                        
                        var idSalesHistory = (from a in await connection.Table<SalesDataHistory>().ToListAsync()
                                              join m in await connection.Table<Member>().ToListAsync() on a.MemberId equals m.Id
                                              where a.Modified >= modifiedAfter
                                                 && m.LastAttendance.Value >= modifiedAfter.Value
                                              select a.Id).ToList();

                        var idAttendanceHistory = (from a in await connection.Table<AttendanceHistory>().ToListAsync()
                                                   join m in await connection.Table<Member>().ToListAsync() on a.MemberId equals m.Id
                                                   where a.Modified >= modifiedAfter
                                                      && m.LastAttendance.Value >= modifiedAfter.Value
                                                   select a.Id).ToList();


                        data = new AttendanceSyncRequest()
                        {
                            Ids = [],
                            ModifiedIds = [],

                            IdsHistory = [],
                            ModifiedIdsHistory = [],
                            
                            WalletIds = idWalletHistory,
                            SalesIds = idSalesHistory,
                            AttendanceHistoryIds = idAttendanceHistory,
                        };
                    }
                }
                else
                {
                    // Without a history mapping, only the attendance ids are sent and every
                    // history list stays empty.
                    data = new AttendanceSyncRequest()
                    {
                        Ids = data.Ids,
                        ModifiedIds = data.ModifiedIds,

                        IdsHistory = [],
                        ModifiedIdsHistory = [],
                        DeleteIdsHistory = []
                    };
                }
               
                // The reply is stored in a fixed order: attendance, achievements, history, wallet,
                // sales, then deletions. A failing section throws, so later sections are not
                // stored while earlier ones stay written.
                var pagedData = await new RestHelper<AttendanceSyncResponse>().ExecuteRestRequestAsync(requestUri, BuildPostBodyWithContent(data), authCode);

                // Length is read directly, so each array in the reply must be non-null.
                if (pagedData.Attendance.Length > 0)
                {
                    var list = pagedData.Attendance.ToList();

                    observableLogMessages.Add($"GetAttendance: Store {list.Count} attendances");

                    // Rows are matched against changedMembers, so local modifications are kept.
                    var result = await StoreData(Database.Database.Attendance, list, changedMembers);

                    if (result == false)
                    {
                        throw new Exception($"Error in StoreData<Attendance>({list.Count}, []");
                    }
                    else
                    {

                        observableLogMessages.Add($"result: {result}");

                    }
                }

                if (pagedData.Achievements.Length > 0)
                {
                    var list = pagedData.Achievements.ToList();

                    observableLogMessages.Add($"GetAttendance: Store {list.Count} achievements");

                    var result = await StoreData(Database.Database.Achievement, list, []);

                    if (result == false)
                    {
                        throw new Exception($"Error in StoreData<Achievement>({list.Count}, []");
                    }
                    else
                    {

                        observableLogMessages.Add($"result: {result}");

                    }
                }

                if (pagedData.AttendanceHistory.Length > 0)
                {
                    var list = pagedData.AttendanceHistory.ToList();

                    observableLogMessages.Add($"GetAttendance: Store {list.Count} attendance history");

                    // With an empty change list, the history overload finds no change record for
                    // any row, so every existing local row is overwritten from the server without
                    // replaying side effects.
                    var result = await StoreData(Database.Database.AttendanceHistory, list, []);

                    if (result == false)
                    {
                        throw new Exception($"Error in StoreData<AttendanceHistory>({list.Count}, []");
                    }
                    else
                    {

                        observableLogMessages.Add($"result: {result}");

                    }
                }

                if (pagedData.WalletTransactionHistory.Length > 0)
                {
                    var list = pagedData.WalletTransactionHistory.ToList();

                    observableLogMessages.Add($"GetAttendance: Store {list.Count} wallet transaction history");

                    var result = await StoreData(Database.Database.WalletTransactionHistory, list, []);

                    if (result == false)
                    {
                        throw new Exception($"Error in StoreData<WalletTransactionHistory>({list.Count}, []");
                    }
                    else
                    {

                        observableLogMessages.Add($"result: {result}");

                    }
                }

                if (pagedData.SalesDataHistory.Length > 0)
                {
                    var list = pagedData.SalesDataHistory.ToList();

                    observableLogMessages.Add($"GetAttendance: Store {list.Count} saldo history");

                    var result = await StoreData(Database.Database.SalesDataHistory, list, []);

                    if (result == false)
                    {
                        throw new Exception($"Error in StoreData<SalesDataHistory>({list.Count}, []");
                    }
                    else
                    {

                        observableLogMessages.Add($"result: {result}");

                    }
                }

                if (pagedData.DeleteIdsHistory.Length > 0)
                {
                    var list = pagedData.AttendanceHistory.Where(item =>
                                        pagedData.DeleteIdsHistory.Any(delete =>
                                            delete == item.Id)).ToList();

                    observableLogMessages.Add($"GetAttendance: Delete {list.Count} attendance history");

                    // All deletions run in one transaction, each deleting by primary key one id
                    // from DeleteIdsHistory. An id with no local row deletes nothing.
                    await connection.RunInTransactionAsync(tConn =>
                    {
                        int recordsDeleted = 0;
                        foreach (var deleteId in pagedData.DeleteIdsHistory)
                        {
                            recordsDeleted += tConn.Delete<AttendanceHistory>(deleteId);
                        }
                    });
                }

                // Paged mode has already stored everything, so no stream is returned.
                return (null, "");
            }
            else
            {
                // Non-paged
                var stream = await client.GetStreamAsync(requestUri);

                // The stream is returned unread, and the caller must read and dispose it.
                return (stream, "");
            }
        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(GetAttendance)}: {ex.ToString()}");
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Merges attendance rows one at a time. Unknown ids are inserted. Known ids are overwritten
    /// when the member has no change record or when the server row differs from that record.
    /// Otherwise the row is overwritten only if the local copy has no Modified time, and that path
    /// also adjusts canteen stock and may add an achievement. An exception stops the loop, logs and
    /// returns false, and rows already written stay.
    /// </summary>
    public async Task<bool> StoreData(SQLite.TableMapping tableMapping, List<Attendance> attendanceList, List<MemberChangedDateResponse> changedMembers)
    {
        var result = true;

        try
        {
            foreach (var attendance in attendanceList)
            {
                Attendance attendanceInDb = await connection.Table<Attendance>().FirstOrDefaultAsync(e => e.Id == attendance.Id);

                if (attendanceInDb is not null)
                {
                    // The change record is found by its Id equal to this row's MemberId, and the
                    // first match is used.
                    var attendanceChangedDate = changedMembers.Where(e => e.Id == attendance.MemberId).FirstOrDefault();

                    if (attendanceChangedDate is null || await IsAttendanceNewer(attendance, attendanceChangedDate))
                    {
                        await connection.UpdateAsync(attendance);
                    }
                    else
                    {
                        // Only a local row whose Modified is null is replaced here. A row with a
                        // Modified time is left as it is.
                        if (attendanceInDb.Modified == null)
                        {
                            await connection.UpdateAsync(attendance);

                            var achievement = await connection.Table<Achievement>().Where(e => e.AttendanceId == attendance.Id).FirstOrDefaultAsync();

                            // Only the current row is used, adding its canteen count back to
                            // stock.
                            foreach (var att in new[] { attendance }.Where(e => e.CanteenId != null))
                            {
                                // Stock grows by the row's CanteenCount, so 10 in stock plus 3
                                // gives 13. A null on either side yields null, because int?
                                // arithmetic propagates null.
                                Canteen? canteenItem = await connection.Table<Canteen>().Where(e => e.Id == attendance.CanteenId).FirstOrDefaultAsync();

                                if (canteenItem != null)
                                {
                                    int? AmountOfNewItems = canteenItem.ItemsInStock + att.CanteenCount;

                                    canteenItem.ItemsInStock = AmountOfNewItems;

                                    await connection.UpdateAsync(canteenItem);
                                }
                            }

                            // Achievements are only created when this attendance has none yet. One
                            // is then added if this row has a positive result type.
                            var achievementList = new[] { attendance }.Where(e => e.ActivityResultTypeId > 0).ToList();

                            if (achievement == null && achievementList.Count > 0)
                            {
                                foreach (var att in achievementList)
                                {

                                    // At most one achievement is inserted, copying the attendance
                                    // id, member and result type from this row.
                                    Achievement newAchievement = new Achievement();

                                    newAchievement.AttendanceId = att.Id;
                                    newAchievement.MemberId = att.MemberId;
                                    newAchievement.ActivityResultTypeId = att.ActivityResultTypeId;

                                    _ = await connection.InsertAsync(newAchievement);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // New ids are inserted as they are, with no stock or achievement side effects.
                    _ = await connection.InsertAsync(attendance);
                }
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {ex.ToString()}");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Updates or inserts each achievement by Id: an existing row is overwritten and a new one is
    /// inserted. An exception stops the loop and returns false, and earlier rows stay written.
    /// </summary>
    public async Task<bool> StoreData(SQLite.TableMapping tableMapping, List<Achievement> achievementList, List<MemberChangedDateResponse> changedMembers)
    {
        var result = true;

        try
        {
            foreach (var achievement in achievementList)
            {
                Achievement achievementInDb = await connection.Table<Achievement>().FirstOrDefaultAsync(e => e.Id == achievement.Id);

                if (achievementInDb is not null)
                {
                    _ = await connection.UpdateAsync(achievement);
                }
                else
                {
                    _ = await connection.InsertAsync(achievement);
                }
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {ex.ToString()}");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Merges history rows by the same rules as the attendance overload. When an unedited local row
    /// is replaced, it also replays the row's side effects: the weapon use counter, member balance
    /// and sold amount, canteen and POS stock, a debit entry and possibly an achievement. Company
    /// settings gate each of these side effects.
    /// </summary>
    public async Task<bool> StoreData(SQLite.TableMapping tableMapping, List<AttendanceHistory> attendanceHistoryList, List<MemberChangedDateResponse> changedMembers)
    {
        var result = true;

        try
        {
            foreach (var attendanceHistory in attendanceHistoryList)
            {
                AttendanceHistory attendanceHistoryInDb = await connection.Table<AttendanceHistory>().FirstOrDefaultAsync(e => e.Id == attendanceHistory.Id);

                if (attendanceHistoryInDb is not null)
                {
                    // The change record is matched the same way as in the attendance overload, by
                    // Id against MemberId.
                    var attendanceHistoryChangedDate = changedMembers.Where(e => e.Id == attendanceHistory.MemberId).FirstOrDefault();

                    if (attendanceHistoryChangedDate is null || await IsAttendanceHistoryNewer(attendanceHistory, attendanceHistoryChangedDate))
                    {
                        _ = await connection.UpdateAsync(attendanceHistory);
                    }
                    else
                    {
                        // Only a local row with a null Modified is replaced and replayed. Any
                        // other local row stays as it is.
                        if (attendanceHistoryInDb.Modified == null)
                            {
                            _ = await connection.UpdateAsync(attendanceHistory);

                            // The weapon is found by Id equal to the row's WeaponId, and its
                            // counter grows even when company settings are missing.
                            var weaponHistory = await connection.Table<Weapons>().Where(e => e.Id == attendanceHistory.WeaponId).FirstOrDefaultAsync();

                            if (weaponHistory != null)
                            {
                                // The counter grows by ShotCount with nulls read as zero, so 200
                                // plus 25 gives 225.
                                weaponHistory.UseCounter = weaponHistory.UseCounter.GetValueOrDefault() + attendanceHistory.ShotCount.GetValueOrDefault();

                                _ = await connection.UpdateAsync(weaponHistory);
                            }

                            var member = await connection.Table<Member>().Where(e => e.Id == attendanceHistory.MemberId).FirstOrDefaultAsync();

                            // Without company settings, none of the balance, stock, debit or
                            // achievement steps run.
                            var cSettings = await GetCompanySettings();

                            if (cSettings is not null)
                            {

                                if (cSettings.UsesWallet == true && attendanceHistory.SlotPrice > 0)
                                {
                                    if (member != null)
                                    {
                                        // With the wallet enabled and a positive SlotPrice, the
                                        // slot price is taken off the balance, so 20.00 minus 7.50
                                        // leaves 12.50.
                                        member.Balance = member.Balance - attendanceHistory.SlotPrice;

                                        _ = await connection.UpdateAsync(member);
                                    }
                                }

                                // Flags is split on commas, and the member counts as staff when
                                // one entry equals "SLB" exactly. Entries are not trimmed, so "
                                // SLB" does not match.
                                var staffList = member?.Flags?.Split(",") ?? Array.Empty<string>();
                                var isStaff = staffList.Any(e => e == "SLB");

                                // The handout price is count times price per item with nulls read
                                // as zero, so 4 items at 2.50 gives 10.0.
                                double MemberHandoutPrice = attendanceHistory.CanteenCount.GetValueOrDefault() * attendanceHistory.CanteenPricePerItem.GetValueOrDefault();

                                // Sold amount and balance change only when stock saldo is on,
                                // CanteenSaleTypeId is 2 and the member is not staff. The same
                                // product is taken off the balance, so 30.00 minus 10.00 leaves
                                // 20.00.
                                if (cSettings.UsesStockSaldo == true && attendanceHistory.CanteenSaleTypeId == 2)
                                {
                                    if (member != null && !isStaff)
                                    {
                                        member.AmountSoldItems = (double?)(member.AmountSoldItems) + MemberHandoutPrice;

                                        decimal newMemberBalance = member.Balance - attendanceHistory.CanteenCount.GetValueOrDefault() * attendanceHistory.CanteenPricePerItem.GetValueOrDefault();

                                        member.Balance = newMemberBalance;
                                    }
                                }

                                // The member row is written here whenever settings exist, after
                                // the wallet step may already have written it once.
                                _ = await connection.UpdateAsync(member);

                                if (cSettings.UsesCanteen == true)
                                {
                                    Canteen? canteenItem = await connection.Table<Canteen>().Where(e => e.Id == attendanceHistory.CanteenId).FirstOrDefaultAsync();
                                
                                    if (canteenItem != null)
                                    {

                                        // Canteen stock drops by CanteenCount, so 10 minus 3
                                        // leaves 7. This is the opposite direction from the
                                        // attendance overload, which adds the count back. A null
                                        // count gives null stock.
                                        int? AmountOfItemsLeft = canteenItem.ItemsInStock - attendanceHistory.CanteenCount;

                                        canteenItem.ItemsInStock = AmountOfItemsLeft;

                                        _ = await connection.UpdateAsync(canteenItem);
                                    }
                                }

                                if(cSettings.UsesPos == true)
                                {
                                    // The POS item is found by TransactionGuid equal to the row's
                                    // HandoutGuid. Its SellablePrice becomes remaining stock times
                                    // PricePerItem, so (12 minus 2) times 1.50 gives 15.00.
                                    // ItemsInStock itself is not written.
                                    PosItem? posItem = await connection.Table<PosItem>().Where(e => e.TransactionGuid == attendanceHistory.HandoutGuid).FirstOrDefaultAsync();

                                    if (posItem != null)
                                    {
                                        var AmountOfItemsLeft = posItem.ItemsInStock - attendanceHistory.CanteenCount.GetValueOrDefault();

                                        decimal? SellablePrice = AmountOfItemsLeft * posItem.PricePerItem;

                                        posItem.SellablePrice = SellablePrice;

                                        _ = await connection.UpdateAsync(posItem);
                                    }
                                }

                                // A debit entry copying member, activity, canteen and price fields
                                // is added when canteen, wallet or POS is enabled.
                                bool AddInDb = cSettings.UsesCanteen || cSettings.UsesWallet || cSettings.UsesPos;

                                if (AddInDb == true)
                                {
                                    DebitEntry newDebitEntry = new DebitEntry();

                                    newDebitEntry.MemberId = attendanceHistory.MemberId;
                                    newDebitEntry.ActivityId = attendanceHistory.ActivityId;
                                    newDebitEntry.CanteenId = attendanceHistory.CanteenId;
                                    newDebitEntry.CanteenCount = attendanceHistory.CanteenCount;
                                    newDebitEntry.CanteenPricePerItem = attendanceHistory.CanteenPricePerItem;
                                    newDebitEntry.SlotPrice = attendanceHistory.SlotPrice;

                                    _ = await connection.InsertAsync(newDebitEntry);
                                }

                                // An achievement is added only when the connectivity check passes
                                // and the row has a positive result type.
                                bool AddAchievement = await InternetConnection.IsSnerlVerbondConnected();

                                if (AddAchievement == true)
                                {
                                    if (attendanceHistory.ActivityResultTypeId > 0)
                                    {
                                        Achievement? newAchievement = new Achievement();

                                        newAchievement.AttendanceId = attendanceHistory.Id;
                                        newAchievement.MemberId = attendanceHistory.MemberId;
                                        newAchievement.ActivityResultTypeId = attendanceHistory.ActivityResultTypeId;

                                        _ = await connection.InsertAsync(newAchievement);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Unknown ids are inserted as they are, with no side effects.
                    _ = await connection.InsertAsync(attendanceHistory);
                }
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {ex.ToString()}");

            result = false;
        }

        return result;
    }

    /// <summary>
    /// Updates or inserts each wallet row by Id: a row found locally is overwritten and a missing
    /// one is inserted. One exception stops the loop and returns false, and earlier rows stay
    /// written.
    /// </summary>
    public async Task<bool> StoreData(SQLite.TableMapping tableMapping, List<WalletTransactionHistory> walletHistoryList, List<MemberChangedDateResponse> changedMembers)
    {
        var result = true;

        try
        {
            foreach (var walletHistory in walletHistoryList)
            {
                WalletTransactionHistory walletHistoryInDb = await connection.Table<WalletTransactionHistory>().FirstOrDefaultAsync(e => e.Id == walletHistory.Id);

                if (walletHistoryInDb is not null)
                {
                    _ = await connection.UpdateAsync(walletHistory);
                }
                else
                {
                    _ = await connection.InsertAsync(walletHistory);
                }
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {ex.ToString()}");

            result = false;
        }

        return result;
    }

    /// <summary>
    /// Applies the same update-or-insert by Id as the wallet overload, for SalesDataHistory rows.
    /// </summary>
    public async Task<bool> StoreData(SQLite.TableMapping tableMapping, List<SalesDataHistory> salesDataHistoryList, List<MemberChangedDateResponse> changedMembers)
    {
        var result = true;

        try
        {
            foreach (var salesDataHistory in salesDataHistoryList)
            {
                SalesDataHistory salesDataHistoryInDb = await connection.Table<SalesDataHistory>().FirstOrDefaultAsync(e => e.Id == salesDataHistory.Id);

                if (salesDataHistoryInDb is not null)
                {
                    _ = await connection.UpdateAsync(salesDataHistory);
                }
                else
                {
                    _ = await connection.InsertAsync(salesDataHistory);
                }
            }

        }
        catch (Exception ex)
        {
            observableLogMessages.Add($"{nameof(StoreData)}: {tableMapping.MappedType.FullName}, error: {ex.ToString()}");

            result = false;
        }

        return result;
    }

    /// <summary>
    /// Requests pool data with GET, adding the PoolsAfter marker and isSnerldbs as query parameters
    /// in paged mode. Returns true when the request and JSON reading complete without an exception.
    /// Failures are logged and return false.
    /// </summary>
    public async Task<bool> GetPool(HttpClient client, string url, string baseUrl, string authCode, bool queryPaged, bool isSnerldbs = false)
    {
        try
        {
            var modifiedAfterData = await connection.Table<MembersModified>().FirstOrDefaultAsync(e => e.TableName == "PoolsAfter");
            // With no marker row, DateTime.MinValue in round-trip format is used. A marker row
            // whose ModifiedAfter is null yields null, which is sent as an empty value.
            var modifiedAfter = modifiedAfterData is not null ? modifiedAfterData.ModifiedAfter?.ToString("o") : DateTime.MinValue.ToString("o");

            var localUrl = GetAPIUrl(baseUrl, url);

            if (queryPaged)
            {
                // Paged
                var baseRequestUri = localUrl;
                // The timestamp is URL-escaped because the round-trip format contains ':' and may
                // contain '+'. isSnerldbs is printed as True or False.
                localUrl = $"{baseRequestUri}?modifiedAfter={Uri.EscapeDataString(modifiedAfter ?? string.Empty)}&isSnerldbs={isSnerldbs}";

                var stream = (Stream?) await client.GetFromJsonAsync(localUrl, typeof(Stream));
            }
            else
            {
                // Non-paged
                var stream = (Stream?) await client.GetFromJsonAsync(localUrl, typeof(Stream));
            }
        }
        catch (Exception e)
        {
            var msg = e.ToString();

            observableLogMessages.Add($"{nameof(GetPool)}: {msg}");

            return false;
        }

        return true;
    } 
}
