/*
 * Pulls changed records from the server into the local database, one member at a time. Synchronize
 * blocks overlapping runs with m_isSyncing and asks GetMembersToChange for change entries since
 * latestSyncDate. It reduces them through CheckChangedWeapons and CheckChangedAttendances, and
 * CheckMembersByChangedDate then merges them into one entry per MemberId. For each member it
 * checks for a newer record, requests all sync fields and saves each returned list through
 * IApplicationLogic; the member's SyncCheckType decides which lists are saved. A call made during
 * a run only stores its changed date, and when the run ends Synchronize calls itself once more
 * with that date.
 */
using PrinoVex.Communication.DTO;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services.Application;
using PrinoVex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Standard implementation of the sync client interface.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Synchronize database to client.
        /// </summary>
        /// <param name="changedDateTime">DateTime</param>
        /// <param name="latestSyncDate">DateTime</param>
        /// <param name="location">Location</param>
        /// <param name="applicationService">DataReader</param>
        /// <param name="visualOptions">UserVisualOptions</param>
        /// <returns>Boolean</returns>
        public async Task<bool> Synchronize(DateTime changedDateTime, DateTime latestSyncDate, Location location, IApplicationLogic applicationService, UserVisualOptions visualOptions)
        {
            // A call during a run does no work: it sets m_updatedSinceSync and stores its
            // changedDateTime in m_sinceLastSync, which the running call reads at its end to start
            // one more pass. Several overlapping calls overwrite each other, so only the last
            // stored date is kept.
            if (m_isSyncing)
            {
                m_updatedSinceSync = true;
                m_sinceLastSync = changedDateTime;

                return false;
            }
            // The flag is set before the first await, so calls that arrive while this one is
            // suspended take the branch above.
            m_isSyncing = true;

            List<MemberChangedDateResponse> members = [];

            try
            {
                // The result may hold several entries with the same MemberId and different
                // ChangedType values; the two Check methods below reduce them before the loop.
                members = await GetMembersToChange(latestSyncDate);
                // Weapons are merged before attendances. Each member keeps an entry for every
                // changed area, so CheckMembersByChangedDate can combine them.
                members = CheckChangedWeapons(members);
                members = CheckChangedAttendances(members);

                // With nothing to sync the flag is cleared and false is returned at once. This
                // also skips the re-run check at the end, so a date stored by an overlapping call
                // stays in m_sinceLastSync until a later run reaches that check.
                if (!members.Any())
                {
                    m_isSyncing = false;

                    return false;
                }

                List<Ammunition> ammunitionList = [];
                // Reference data is loaded once before the loop, with deleted rows where the call
                // takes a deleted flag. Items saved from each member's response are appended to
                // these lists.
                List<AttendanceStatusType> attendanceStatusTypes = await applicationService.GetAttendanceStatusTypes(member: false, deleted: true);
                List<AttendanceHistory> attendanceHistoryList = [];
                List<Attendance> attendanceList = [];
                List<Caliber> calibers = [];
                List<CaliberTypes> caliberTypes = await applicationService.GetCaliberTypeById(0, deleted: true);
                List<AmmunitionCategories> categories = await applicationService.GetAmmunitionCategories();
                List<MemberCategories> memberCategories = await applicationService.GetMemberCategories();
                List<Target> targets = await applicationService.GetTargetById(0, allTargets: true);
                List<UserRoles> userRoles = applicationService.GetUserRoles();
                List<WeaponCategory> weaponCategories = await applicationService.GetWeaponCategories();
                List<WeaponTypes> weaponTypes = await applicationService.GetWeaponTypeById(0, deleted: true);
                
                // The three requests carry only m_currentUserId and are built once, so the same
                // instances are queued again inside the loop.
                AmmunitionRequest ammunitionRequest = new()
                {
                    UserId = m_currentUserId
                };
                UserTagRequest userTagRequest = new()
                {
                    UserId = m_currentUserId
                };
                WeaponRequest weaponRequest = new()
                {
                    UserId = m_currentUserId
                };
                
                // These three are queued here without a condition. Inside the loop they are queued
                // again only when m_syncQueue has drained to zero.
                AddRequestToQueue(ammunitionRequest);
                AddRequestToQueue(userTagRequest);
                AddRequestToQueue(weaponRequest);

                List<Ammunition> ammunitionDatabaseList = await applicationService.GetAmmunition(deleted: true);
                List<UserTags> tagsDatabaseList = await applicationService.GetAllUserTags(deleted: true);
                List<Weapons> weaponsDatabaseList = await applicationService.GetWeapons(deleted: true);
                List<CanteenItems> canteenItemsDatabaseList = await applicationService.GetCanteenItems(deleted: true);
                List<WeaponsHandoutHistory> weaponsHandoutHistories = [];
                List<SytarexCards> sytarexHistories = [];
                List<SytarexTypes> sytarexTypes = await applicationService.GetSytarexTypes();
                List<SytarexResults> sytarexResults = await applicationService.GetSytarexResults();

                // Each iteration handles one merged entry per MemberId, as produced by
                // CheckMembersByChangedDate from the list already reduced above.
                foreach (MemberChangedDateResponse member in CheckMembersByChangedDate(members))
                {
                    if (m_syncQueue.Count == 0)
                    {
                        AddRequestToQueue(ammunitionRequest);
                        AddRequestToQueue(userTagRequest);
                        AddRequestToQueue(weaponRequest);
                    }

                    //// Sync member.
                    MemberSyncFieldsRequest memberFieldRequest = new()
                    {
                        LatestSyncDate = member.SyncCheckType == SyncCheckType.RecordNotFound
                            ? ParseDbDate("1900-01-01 12:00:00") : latestSyncDate,
                        MemberId = member.MemberId,
                        SyncCheckType = member.SyncCheckType
                    };

                    // Each request built in the loop is queued only when m_syncQueue is empty, but
                    // it is awaited below either way. For a RecordNotFound entry the request uses
                    // the fixed date from ParseDbDate instead of latestSyncDate.
                    if (m_syncQueue.Count == 0)
                        AddRequestToQueue(memberFieldRequest);

                    IsNewerRecordResponse isNewerRecordResponse = await memberFieldRequest.IsNewerRecord();
                    // NoRecordFound skips the member entirely, so no field lists, wallet data or
                    // tags are saved for it.
                    if (isNewerRecordResponse.ResultState == ResultState.NoRecordFound)
                        continue;

                    AllSyncFieldsRequest request = new()
                    {
                        Member = isNewerRecordResponse.IsNewer,
                        Values = isNewerRecordResponse.Values,
                        LatestUpdatedDate = member.UpdatedDateTime
                    };

                    if (m_syncQueue.Count == 0)
                        AddRequestToQueue(request);

                    // Any list in the response may be null or empty. Each block below requires a
                    // non-empty list through the is { Count: > 0 } pattern and then filters on
                    // member.SyncCheckType.
                    AllSyncFieldsResponse response = await request.Synchronize();

                    //// Attendance
                    if (response.Attendances is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags))
                    {
                        // Attendances are saved for every type except OnlyTags, and the object
                        // returned by SaveAttendance is appended, not the received one.
                        foreach (Attendance attendance in response.Attendances)
                            attendanceList.Add(await applicationService.SaveAttendance(attendance, true, true));
                    }

                    //// WalletRelatedFields
                    if (response.CaliberTypes is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        // This block and the later caliber, ammunition, attendance history, status
                        // type, member category, target, sytarex, weapon category and weapon type
                        // blocks all run unless the type is OnlyTags or OnlyWeapons.
                        foreach (CaliberTypes caliberType in response.CaliberTypes)
                            caliberTypes.Add(await applicationService.SaveCaliberType(caliberType, true, true));
                    }

                    if (response.Calibers is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (Caliber caliber in response.Calibers)
                            calibers.Add(await applicationService.SaveCaliber(caliber, true, true));
                    }

                    if (response.AmmunitionCategories is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (AmmunitionCategories category in response.AmmunitionCategories)
                            categories.Add(await applicationService.SaveAmmunitionCategory(category, true, true));
                    }

                    if (response.Ammunition is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (Ammunition ammunition in response.Ammunition)
                            ammunitionList.Add(await applicationService.SaveAmmunition(ammunition, true, true));
                    }

                    // Transactions use a narrower filter than the lists above: only All,
                    // OnlyWallet and RecordNotFound save them, and every other type skips them.
                    if (response.Transactions is { Count: > 0 } && (member.SyncCheckType == SyncCheckType.All || member.SyncCheckType == SyncCheckType.OnlyWallet || member.SyncCheckType == SyncCheckType.RecordNotFound))
                    {
                        foreach (WalletTransactionHistory transaction in response.Transactions)
                        {
                            // The calibers are set from response.Calibers before each transaction
                            // is written, and SetMemberCredit runs after it. With three
                            // transactions, all three calls run three times.
                            await applicationService.SetMemberCalibers(transaction.MemberId, response.Calibers, member.NewMember);
                            await applicationService.CreateWalletTransaction(transaction, member.NewMember, false, false, true, false, false,
                                true, false, false, false, false);
                            await applicationService.SetMemberCredit(transaction.MemberId, member.NewMember);
                        }
                    }

                    if (response.Sales is { Count: > 0 } && (member.SyncCheckType == SyncCheckType.All || member.SyncCheckType == SyncCheckType.OnlyWallet || member.SyncCheckType == SyncCheckType.RecordNotFound))
                    {
                        // Sales use the same type filter as transactions and are written one by
                        // one, with the same flag arguments as CreateWalletTransaction.
                        foreach (SalesDataHistory sales in response.Sales)
                            await applicationService.CreateSalesTransaction(sales, member.NewMember, false, false, true, false, false,
                                true, false, false, false, false);
                    }
                    
                    //// AttendanceHistory
                    if (response.AttendanceHistories is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (AttendanceHistory attendance in response.AttendanceHistories)
                            attendanceHistoryList.Add(await applicationService.CreateAttendanceHistoryFromHistory(attendance, true, true));
                    }

                    //// AttendanceStatusTypes
                    if (response.AttendanceStatusTypes is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (AttendanceStatusType attendanceStatusType in response.AttendanceStatusTypes)
                            attendanceStatusTypes.Add(await applicationService.SaveAttendanceStatusType(attendanceStatusType, true, true));
                    }

                    //// MemberCategory
                    if (response.MemberCategories is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (MemberCategories category in response.MemberCategories)
                            memberCategories.Add(await applicationService.SaveMemberCategory(category, true, true));
                    }

                    //// RanqRelatedFields
                    if (response.Targets is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (Target target in response.Targets)
                            targets.Add(await applicationService.SaveTarget(target, true, true));
                    }

                    //// WeaponRelatedFields
                    if (response.SytarexCards is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (SytarexCards sytarex in response.SytarexCards)
                            sytarexHistories.Add(await applicationService.SaveSytarexHistory(sytarex, true, true));
                    }

                    if (response.WeaponCategories is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (WeaponCategory category in response.WeaponCategories)
                            weaponCategories.Add(await applicationService.SaveWeaponCategory(category, true, true));
                    }

                    if (response.WeaponsHandoutHistories is { Count: > 0 } && (member.SyncCheckType == SyncCheckType.All || member.SyncCheckType == SyncCheckType.OnlyWeapons || member.SyncCheckType == SyncCheckType.RecordNotFound))
                    {
                        // Handout histories have their own filter: All, OnlyWeapons or
                        // RecordNotFound.
                        foreach (WeaponsHandoutHistory history in response.WeaponsHandoutHistories)
                        {
                            weaponsHandoutHistories.Add(await applicationService.UpdateHanoutHistories(history, true, true));
                        }
                    }

                    if (response.WeaponTypes is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                    {
                        foreach (WeaponTypes type in response.WeaponTypes)
                            weaponTypes.Add(await applicationService.SaveWeaponType(type, true, true));
                    }

                    //// Save UserTags and Member Tags to sync.
                    if (member.SyncCheckType == SyncCheckType.OnlyTags || member.SyncCheckType == SyncCheckType.All)
                    {
                        // A fresh UserTagRequest is built and awaited for each member whose type
                        // is OnlyTags or All.
                        UserTagRequest request2 = new()
                        {
                            UserId = m_currentUserId
                        };

                        if (m_syncQueue.Count == 0)
                            AddRequestToQueue(request2);

                        // The user tags returned here are saved before the member's own tags are
                        // assigned below.
                        List<UserTags> tags = await request2.Synchronize();

                        if (tags is { Count: > 0 })
                        {
                            foreach (UserTags tag in tags)
                                tagsDatabaseList.Add(await applicationService.SaveUserTags(tag, true, true));
                        }

                        // Member tags are assigned only when the response holds some. The canteen
                        // block is nested here, and its filter excludes OnlyTags, so canteen items
                        // are saved only for All members with a non-empty response.Tags.
                        if (response.Tags is { Count: > 0 }) 
                        {
                            await applicationService.SetMemberUserTags(member.MemberId, response.Tags, member.NewMember);

                            if (response.CanteenItems is { Count: > 0 } && (member.SyncCheckType != SyncCheckType.OnlyTags && member.SyncCheckType != SyncCheckType.OnlyWeapons))
                            {
                                foreach (CanteenItems canteenItem in response.CanteenItems)
                                    canteenItemsDatabaseList.Add(await applicationService.SaveCanteenItem(canteenItem, true, true));
                            }
                        }
                    }
                }

                // The flag is cleared on success here; the statement after the catch clears it on
                // the failure path as well.
                m_isSyncing = false;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the method goes on to the re-run
                // check. The return value then reflects whatever entries were read before the
                // failure.
                ExceptionHandling.LogException("DeltaSyncClient", "Synchronize", ex);
            }

            m_isSyncing = false;
            // m_retryCount is reset whether the run succeeded or an exception was logged.
            m_retryCount = 0;

            // The stored date is taken and the pending slot cleared before recursing. The nested
            // call therefore starts with m_isSyncing false and nothing pending.
            if (m_updatedSinceSync && m_sinceLastSync is not null)
            {
                m_updatedSinceSync = false;
                DateTime lastSync = (DateTime)m_sinceLastSync;
                m_sinceLastSync = null;

                // The stored date becomes changedDateTime, while latestSyncDate, location and
                // visualOptions are passed on unchanged; location and visualOptions are used
                // nowhere else. The nested result is discarded, and a call arriving during the
                // nested run triggers yet another pass.
                _ = await Synchronize(lastSync, latestSyncDate, location, applicationService, visualOptions);
            }

            // Returns true when the reduced list had entries, even if every member was then
            // skipped as NoRecordFound.
            return members.Count > 0;
        }

        /// <summary>
        /// Same rule as CheckChangedWeapons. An entry of type Attendance is replaced by the
        /// member's WalletRelated entry if one exists. Other entries are kept, and an entry
        /// already added is not added again.
        /// </summary>
        private List<MemberChangedDateResponse> CheckChangedAttendances(List<MemberChangedDateResponse> members)
        {
            List<MemberChangedDateResponse> response = [];

            foreach (MemberChangedDateResponse m in members)
            {
                // Contains keeps each entry once in the output, even when several Attendance
                // entries are swapped for the same WalletRelated entry.
                if (response.Contains(m))
                    continue;

                // Example: entries A (Attendance) and W (WalletRelated) for member 7 give [W]. A
                // is swapped for W, and at its own turn W is skipped by Contains.
                MemberChangedDateResponse? m2 = members.FirstOrDefault(m1 => m.MemberId == m1.MemberId && m1.ChangedType == SyncCheckType.WalletRelated);

                // An Attendance entry with no WalletRelated partner is kept as it is.
                if (m.ChangedType == SyncCheckType.Attendance && m2 is not null)
                {
                    response.Add(m2);
                    continue;
                }

                response.Add(m);
            }

            return response;
        }

        /// <summary>
        /// Keeps the entries of each member. If an entry is of type Weapon and the member also
        /// has a RanqRelated or WeaponRelated entry, the first such entry replaces it. An entry
        /// already added is not added again.
        /// </summary>
        private List<MemberChangedDateResponse> CheckChangedWeapons(List<MemberChangedDateResponse> members)
        {
            List<MemberChangedDateResponse> response = [];

            foreach (MemberChangedDateResponse m in members)
            {
                if (response.Contains(m))
                    continue;

                // FirstOrDefault takes the first RanqRelated or WeaponRelated entry in list order,
                // so when both exist the earlier one is used.
                MemberChangedDateResponse? m2 = members.FirstOrDefault(m1 => m.MemberId == m1.MemberId
                    && (m1.ChangedType == SyncCheckType.RanqRelated || m1.ChangedType == SyncCheckType.WeaponRelated));

                // Example: member 3 with Weapon, RanqRelated and WeaponRelated in that order
                // yields [RanqRelated, WeaponRelated]. The Weapon entry becomes RanqRelated,
                // RanqRelated is then skipped by Contains, and WeaponRelated is kept because only
                // Weapon entries are replaced.
                if (m.ChangedType == SyncCheckType.Weapon && m2 is not null)
                {
                    response.Add(m2);
                    continue;
                }

                response.Add(m);
            }

            return response;
        }

        /// <summary>
        /// Check what members have changed data.
        /// </summary>
        /// <param name="members">List{MemberChangedDateResponse}</param>
        /// <returns>List{MemberChangedDateResponse}</returns>
        private List<MemberChangedDateResponse> CheckMembersByChangedDate(List<MemberChangedDateResponse> members)
        {
            // The first entry seen for a MemberId becomes the key and supplies the IdToSync,
            // UpdatedDateTime and ResultState of the output. Later entries for that member only
            // add their ChangedType to the key's list.
            Dictionary<MemberChangedDateResponse, List<SyncCheckType>> responseList = [];

            foreach (MemberChangedDateResponse members1 in members)
            {
                // The key is the entry object, not the id, so members are matched by a linear scan
                // over MemberId instead of a dictionary lookup.
                if (responseList.Any(x => x.Key.MemberId == members1.MemberId))
                {
                    KeyValuePair<MemberChangedDateResponse, List<SyncCheckType>> kvp =
                        responseList.First(x => x.Key.MemberId == members1.MemberId);
                    // Duplicate types are dropped, so the sum below counts each type once.
                    if (!kvp.Value.Contains(members1.ChangedType))
                        kvp.Value.Add(members1.ChangedType);
                }
                else
                    responseList.Add(members1, [members1.ChangedType]);
            }

            List<MemberChangedDateResponse> response = [];

            foreach (KeyValuePair<MemberChangedDateResponse, List<SyncCheckType>> kvp in responseList)
            {
                // The distinct types are classified by the sum of their int values, and a sum not
                // listed keeps the key entry unchanged. Example: types valued 8 and 16 sum to 24
                // and give a new OnlyWallet entry, while a member whose types sum to 20 keeps its
                // original key entry.
                if (kvp.Value.Select(x => (int)x).Sum() == 31) // 1 + 2 + 4 + 8 + 16
                    response.Add(new MemberChangedDateResponse()
                    {
                        IdToSync = kvp.Key.IdToSync,
                        MemberId = kvp.Key.MemberId,
                        UpdatedDateTime = kvp.Key.UpdatedDateTime,
                        ChangedType = SyncCheckType.All,
                        ResultState = kvp.Key.ResultState
                    });
                else if (kvp.Value.Select(x => (int)x).Sum() == 30) // 2 + 4 + 8 + 16
                    response.Add(new MemberChangedDateResponse()
                    {
                        IdToSync = kvp.Key.IdToSync,
                        MemberId = kvp.Key.MemberId,
                        UpdatedDateTime = kvp.Key.UpdatedDateTime,
                        ChangedType = SyncCheckType.OnlyMember,
                        ResultState = kvp.Key.ResultState
                    });
                else if (kvp.Value.Select(x => (int)x).Sum() == 12) // 4 + 8 
                    response.Add(new MemberChangedDateResponse()
                    {
                        IdToSync = kvp.Key.IdToSync,
                        MemberId = kvp.Key.MemberId,
                        UpdatedDateTime = kvp.Key.UpdatedDateTime,
                        ChangedType = SyncCheckType.OnlyTags,
                        ResultState = kvp.Key.ResultState
                    });
                else if (kvp.Value.Select(x => (int)x).Sum() == 24) // 8 + 16
                    response.Add(new MemberChangedDateResponse()
                    {
                        IdToSync = kvp.Key.IdToSync,
                        MemberId = kvp.Key.MemberId,
                        UpdatedDateTime = kvp.Key.UpdatedDateTime,
                        ChangedType = SyncCheckType.OnlyWallet,
                        ResultState = kvp.Key.ResultState
                    });
                else if (kvp.Value.Select(x => (int)x).Sum() == 6) // 2 + 4 
                    response.Add(new MemberChangedDateResponse()
                    {
                        IdToSync = kvp.Key.IdToSync,
                        MemberId = kvp.Key.MemberId,
                        UpdatedDateTime = kvp.Key.UpdatedDateTime,
                        ChangedType = SyncCheckType.OnlyWeapons,
                        ResultState = kvp.Key.ResultState
                    });
                else
                    response.Add(kvp.Key);
            }

            // A merged entry is a new object in which only the five assigned properties come from
            // the key; its other properties are not copied.
            return response;
        }
    }
}
