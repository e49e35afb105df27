/*
 * Runs one incremental sync round with a server over a web socket and applies the reply to the
 * app's local data. DeltaSync makes sure a client, a login and a last-synced member exist. It then
 * sends that member's change and sync times, the local per-table change markers and the locally
 * changed members, and reads exactly one reply. Depending on the reply's RequestID, it stores a
 * message-box setting, hands off to DownloadUpdateDatabase to fetch a named database file, or
 * hands off to BulkUpdateApp to write each returned table into the local store. The steps share
 * the SyncStatus, ClientStatus and DownloadStatus values and the GlobalVariables progress
 * callbacks, which report how far the round has got.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Text.Json;
namespace PrinoVex.Communication
{
    /// <summary>
    /// Uses _membersRepository, _dbRepository and _webSocketHandler without declaring them. In a
    /// non-partial class these can only come from the SyncClient base, so they are shared with
    /// every other SyncClient path.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Returns true when memberChanged is already known locally for this member, and false
        /// otherwise. The change is known when it equals the stored last-changed value, or when the
        /// repository finds a change record matching both the member id and memberChanged. For
        /// example, a stored value of 1700000000 and a memberChanged of 1700000000 gives true even
        /// without a matching record. Both repository lookups always run before the comparison.
        /// </summary>
        public async Task<bool> SkipMembersUpdate(int memberId, int memberChanged)
        {
            try
            {
                // The result is an int and is compared directly with memberChanged, so both values
                // must be in the same unit for the equality test to mean anything.
                int lastChangedDate = await _membersRepository.GetLastMemberChanged(memberId);
                MemberChangedDateResponse lastMemberChangedResult = await _membersRepository.GetLastMemberChange(memberId, memberChanged);

                // Either condition alone is enough. A null from GetLastMemberChange only means no
                // matching change record exists, and the equality test can still return true.
                if ((memberChanged == lastChangedDate || lastMemberChangedResult != null))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception from either lookup is logged and reported as false, so a failing
                // lookup never makes the caller skip an update.
                CrashTrack.TrackError("Can not load get last member changes.", ex);

                return false;
            }
        }

        /// <summary>
        /// Returns false when the connection, the login or the member download leaves ClientStatus
        /// anywhere other than Data, when no reply arrives, or when anything throws. Otherwise it
        /// returns true once the reply has been routed, even if the routed step itself failed; such
        /// failures show up only in SyncStatus, ClientStatus or DownloadStatus.
        /// </summary>
        private async Task<bool> DeltaSync()
        {
            try
            {
                // Connection and login happen only when no client object exists yet, and always in
                // this order. An existing client is reused as it is, with no reconnect.
                if (GlobalVariables.Client == null)
                {
                    await InitializeConnectionAsync();
                    await LogIn();
                }

                // This status check is the only way a failed connect or login is noticed here. Any
                // status other than Data ends the round before anything is sent.
                if (ClientStatus != ClientStatusType.Data)
                {
                    return false;
                }

                // The request below reads Id, MemberType, MemberChanged and SyncDate from
                // SyncLastMember, so the member must be downloaded first. The status is rechecked
                // because the download can also fail.
                if (GlobalVariables.SyncLastMember == null)
                {
                    await DownloadMemberAsync();

                    if (ClientStatus != ClientStatusType.Data)
                    {
                        return false;
                    }
                }

                // Marks the round as Ok before the request is built. BulkUpdateApp overwrites this
                // with Error on its first failed write, so the value left afterwards reflects the
                // last step that set it.
                SyncStatus = SyncStatusType.Ok;

                // Reads the local per-table change markers that are copied into the request.
                LocalDatabaseResponse localDatabaseResponse = await _membersRepository.GetLocalDatabaseAsync();
                // Loads the members to send in Members, as the repository selects them for delta
                // sync.
                List<MemberChangedDateResponse> memberChangedDates = await _membersRepository.GetMembersForDeltaSync();

                // MemberChanged is sent as Unix seconds. SyncDate is sent as Unix seconds, or as 0
                // when the member has never been synced. The local markers are copied one property
                // at a time into a new LocalDatabaseResponse, so a marker added to that type is
                // sent from local data only if it is also listed here.
                SyncMemberRequest syncMemberRequest = new SyncMemberRequest
                {
                    Version = GlobalVariables.Version,
                    Message = new Message
                    {
                        MemberId = GlobalVariables.SyncLastMember.Id,
                        MemberType = (int)GlobalVariables.SyncLastMember.MemberType,
                        MemberChanged = GlobalVariables.SyncLastMember.MemberChanged.ToUnixTimeSeconds(),
                        SyncDate = GlobalVariables.SyncLastMember.SyncDate.HasValue ? GlobalVariables.SyncLastMember.SyncDate.Value.ToUnixTimeSeconds() : 0,
                        LocalDatabaseResponse = new LocalDatabaseResponse
                        {
                            CaliberChanged = localDatabaseResponse.CaliberChanged,
                            AmmunitionChanged = localDatabaseResponse.AmmunitionChanged,
                            WalletChanged = localDatabaseResponse.WalletChanged,
                            SalesDataChanged = localDatabaseResponse.SalesDataChanged,
                            AttendanceChanged = localDatabaseResponse.AttendanceChanged,
                            UserTagsChanged = localDatabaseResponse.UserTagsChanged,
                            IntroduceeSetupChanged = localDatabaseResponse.IntroduceeSetupChanged,
                            UserSettingsChanged = localDatabaseResponse.UserSettingsChanged,
                            SettingsChanged = localDatabaseResponse.SettingsChanged,
                            SytarexResultChanged = localDatabaseResponse.SytarexResultChanged,
                            SytarexCardChanged = localDatabaseResponse.SytarexCardChanged,
                            SytarexTypeChanged = localDatabaseResponse.SytarexTypeChanged,
                            MemberCategoryChanged = localDatabaseResponse.MemberCategoryChanged,
                            TargetChanged = localDatabaseResponse.TargetChanged,
                            UserRoleChanged = localDatabaseResponse.UserRoleChanged,
                            WeaponCategoriesChanged = localDatabaseResponse.WeaponCategoriesChanged,
                            WeaponTypesChanged = localDatabaseResponse.WeaponTypesChanged,
                            UserTagTypesChanged = localDatabaseResponse.UserTagTypesChanged,
                            WeaponChanged = localDatabaseResponse.WeaponChanged
                        }
                    },
                    Members = memberChangedDates,
                    WebName = await GetWebName()
                };
                // Uses the source-generated System.Text.Json context, so SyncMemberRequest and its
                // nested types must be registered in syncJsonContext for serialization to include
                // them.
                string json = JsonSerializer.Serialize(syncMemberRequest, syncJsonContext.Default.SyncMemberRequest);
                // The send observes the global cancellation token. A cancellation that throws
                // lands in the catch below and makes the round return false.
                await _webSocketHandler.SendMessageAsync(json, GlobalVariables.CancelToken.Token);
                // Exactly one reply is read per round. Any further messages the server sends for
                // this request are not read here.
                ConnectionResponse response = await ReadMessage();

                if (response == null)
                {
                    return false;
                }

                // The RequestID is parsed by enum name through Enum.TryParse. A missing or
                // unrecognised id skips all three branches but the method still returns true. For
                // example, "Delta" routes to BulkUpdateApp, while "Foo" does nothing.
                if (response.RequestID != null && Enum.TryParse(response.RequestID, out SyncReturnType requestType))
                {
                    if (requestType == SyncReturnType.Member)
                    {
                        if (response.Message != null)
                        {
                            // The reply message is expected to be a MemberMessageBoxStartup. Its
                            // MessageBoxMember value replaces the global setting.
                            MemberMessageBoxStartup setting = response.Message as MemberMessageBoxStartup;
                            GlobalVariables.MessageBoxMember = setting.MessageBoxMember;
                        }
                    }
                    else if (requestType == SyncReturnType.Database)
                    {
                        // The database-file path reports its outcome through DownloadStatus and
                        // ClientStatus rather than through a return value.
                        await DownloadUpdateDatabase(response);
                    }
                    else if (requestType == SyncReturnType.Delta)
                    {
                        // The bool result of the bulk update is not checked here, so a failed bulk
                        // write still lets DeltaSync return true, with SyncStatus set to Error.
                        await BulkUpdateApp(response);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                CrashTrack.TrackError("Delta sync error", ex);
                return false;
            }
        }

        /// <summary>
        /// Applies a Delta reply section by section, in a fixed order, while reporting rising
        /// progress through OnSyncFinishedProgress. Most tables follow the same rule: a row is
        /// written only when IsNewerRecordAsync returns true for the table name, the row's change
        /// value and its Id. The first failed write sets SyncStatus to Error and returns false, and
        /// nothing here undoes rows already written from earlier sections. On full success it
        /// stamps the sync date, updates the version and returns true.
        /// </summary>
        private async Task<bool> BulkUpdateApp(ConnectionResponse response)
        {
            try
            {
                // Reports 50%. The Wait on Task.Delay blocks the calling thread for about 50 ms
                // rather than yielding, and the later steps use the same pattern with shorter
                // delays.
                GlobalVariables.OnSyncFinishedProgress?.Invoke(50);
                Task.Delay(50).Wait();

                // Members is the only section whose absence is fatal. A null list sets Error and
                // stops before any table is touched, while a null list in any later section just
                // skips that section.
                List<Member> members = await _membersRepository.DeserializeMember(response.Members.ToString());

                if (members == null)
                {
                    SyncStatus = SyncStatusType.Error;
                    return false;
                }

                // Replaces the global member list with the received one as a whole, so no locally
                // held member is merged in.
                GlobalVariables.Members = members;

                GlobalVariables.OnSyncFinishedProgress?.Invoke(60);
                Task.Delay(40).Wait();

                // Calibers is the first table written with the newer-row rule. Each row is checked
                // against the stored row by its ChangedDate and Id, in list order.
                List<Caliber> calibers = await _dbRepository.DeserializeCaliberDataAsync(response.Caliber.ToString());

                if (calibers != null)
                {
                    foreach (Caliber caliber in calibers)
                    {
                        // When the check returns false, the row is left as stored and the loop
                        // carries on with the next row.
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<Caliber>("Caliber", caliber.ChangedDate, caliber.Id);

                        if (newestRecord)
                        {
                            // Each accepted row is written by its own call. A false result ends
                            // the whole bulk update at this row, with earlier rows already
                            // written.
                            if (await _dbRepository.InsertItemsInTransaction<Caliber>("Caliber", caliber))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            // A skipped row still sets Ok, so SyncStatus after this loop says
                            // nothing about whether anything was written.
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(65);
                Task.Delay(30).Wait();

                // Attendance rows follow the same newer-row rule, after progress reaches 65%.
                List<Attendance> attendances = await _dbRepository.DeserializeAttendanceDataAsync(response.Attendance.ToString());

                if (attendances != null)
                {
                    foreach (Attendance row in attendances)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<Attendance>("Attendance", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            // Unlike the other tables, a successful write here does not set Ok;
                            // only a failure changes SyncStatus, to Error.
                            if (!await _dbRepository.InsertItemsInTransaction<Attendance>("Attendance", row))
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(68);
                Task.Delay(20).Wait();

                // Caliber types are written after progress reaches 68%, using the same
                // check-then-insert pattern keyed on ChangedDate and Id.
                List<CaliberTypes> calberTypes = await _dbRepository.DeserializeCaliberTypeDataAsync(response.CaliberTypes.ToString());

                if (calberTypes != null)
                {
                    foreach (CaliberTypes row in calberTypes)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<CaliberTypes>("CaliberTypes", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<CaliberTypes>("CaliberTypes", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(70);
                Task.Delay(10).Wait();

                // Ammunition categories are written after 70% and before the ammunition rows.
                List<AmmunitionCategories> ammunitionCategories = await _dbRepository.DeserializeAmmunitionCategoriesDataAsync(response.AmmunitionCategories.ToString());

                if (ammunitionCategories != null)
                {
                    foreach (AmmunitionCategories row in ammunitionCategories)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<AmmunitionCategories>("AmmunitionCategories", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<AmmunitionCategories>("AmmunitionCategories", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(75);
                Task.Delay(10).Wait();

                // Ammunition rows are written after 75%, again one row at a time with the
                // newer-row check.
                List<Ammunition> ammunitions = await _dbRepository.DeserializeAmmunitionDataAsync(response.Ammunition.ToString());

                if (ammunitions != null)
                {
                    foreach (Ammunition row in ammunitions)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<Ammunition>("Ammunition", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<Ammunition>("Ammunition", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Reports 78% with no blocking delay before the wallet history section.
                GlobalVariables.OnSyncFinishedProgress?.Invoke(78);

                // Wallet transaction history follows the same per-row rule, and any failed insert
                // stops the whole update.
                List<WalletTransactionHistory> walletTransactionHistories = await _dbRepository.DeserializeWalletHistoryDataAsync(response.WalletTransactionHistory.ToString());

                if (walletTransactionHistories != null)
                {
                    foreach (WalletTransactionHistory row in walletTransactionHistories)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<WalletTransactionHistory>("WalletTransactionHistory", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<WalletTransactionHistory>("WalletTransactionHistory", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(80);
                Task.Delay(5).Wait();

                // Sales history is the first section whose rows also carry child records.
                List<SalesDataHistory> saleshistories = await _dbRepository.DeserializeSalesHistoryDataAsync(response.SalesDataHistory.ToString());

                if (saleshistories != null)
                {
                    foreach (SalesDataHistory row in saleshistories)
                    {
                        // Freshness is judged by the nested WalletTransaction's ChangedDate, not
                        // by a date on the sales row itself. A row without a WalletTransaction
                        // throws here, which ends the whole update in the catch at the bottom.
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<SalesDataHistory>("SalesDataHistory", row.WalletTransaction.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            // Passes false as a third argument, as the attendance history section
                            // does, and then writes the child records with separate calls.
                            if (await _dbRepository.InsertItemsInTransaction<SalesDataHistory>("SalesDataHistory", row, false))
                            {
                                // The child writes for SalesItem and WalletTransaction run only
                                // after the parent insert succeeds. Their results are not checked,
                                // so a failed child write leaves SyncStatus at Ok.
                                await _dbRepository.ClearAndInsertItemInTransaction("SalesItem", row.SalesItem);
                                await _dbRepository.ClearAndInsertItemInTransaction("WalletTransaction", row.WalletTransaction);

                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(85);

                // Attendance history rows carry three child records that are written after the
                // parent row.
                List<AttendanceHistory> attendanceHistories = await _dbRepository.DeserializeAttendanceHistoryDataAsync(response.AttendanceHistory.ToString());

                if (attendanceHistories != null)
                {
                    foreach (AttendanceHistory row in attendanceHistories)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<AttendanceHistory>("AttendanceHistory", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            // The parent row must be written successfully before any child write
                            // is attempted, and a failed parent write stops the update.
                            if (await _dbRepository.InsertItemsInTransaction<AttendanceHistory>("AttendanceHistory", row, false))
                            {
                                // The UnfiledAttendance, status type and signature children are
                                // written in this order, with unchecked results, like the sales
                                // children above.
                                await _dbRepository.ClearAndInsertItemInTransaction("UnfiledAttendance", row.UnfiledAttendance);
                                await _dbRepository.ClearAndInsertItemInTransaction("UnfiledAttendanceStatusType", row.UnfiledAttendanceStatusType);
                                await _dbRepository.ClearAndInsertItemInTransaction("UnfiledAttendanceSignature", row.UnfiledAttendanceSignature);

                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(88);
                Task.Delay(5).Wait();

                // Attendance status types are written after 88% with the plain newer-row rule.
                List<AttendanceStatusType> attendanceStatusTypes = await _dbRepository.DeserializeAttendanceStatusTypesDataAsync(response.AttendanceStatusType.ToString());

                if (attendanceStatusTypes != null)
                {
                    foreach (AttendanceStatusType row in attendanceStatusTypes)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<AttendanceStatusType>("AttendanceStatusType", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<AttendanceStatusType>("AttendanceStatusType", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(90);
                Task.Delay(5).Wait();

                // Member categories are written after 90%, keyed on ChangedDate and Id.
                List<MemberCategories> memberCategories = await _dbRepository.DeserializeMemberCategoriesDataAsync(response.MemberCategories.ToString());

                if (memberCategories != null)
                {
                    foreach (MemberCategories memberCategory in memberCategories)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<MemberCategories>("MemberCategories", memberCategory.ChangedDate, memberCategory.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<MemberCategories>("MemberCategories", memberCategory))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Reports 90% again, so the progress value stays the same between the member
                // category and target sections.
                GlobalVariables.OnSyncFinishedProgress?.Invoke(90);
                Task.Delay(5).Wait();

                // Targets are written with the same check-then-insert pattern.
                List<Target> targets = await _dbRepository.DeserializeTargetsDataAsync(response.Target.ToString());

                if (targets != null)
                {
                    foreach (Target target in targets)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<Target>("Target", target.ChangedDate, target.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<Target>("Target", target))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(91);
                Task.Delay(5).Wait();

                // User roles are written after 91%, one row at a time.
                List<UserRoles> userRoles = await _dbRepository.DeserializeUserRolesDataAsync(response.UserRoles.ToString());

                if (userRoles != null)
                {
                    foreach (UserRoles item in userRoles)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<UserRoles>("UserRoles", item.ChangedDate, item.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<UserRoles>("UserRoles", item))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(92);
                Task.Delay(5).Wait();


                // Weapon categories are written after 92%. Note that the table name passed is
                // WeaponCategory, in the singular.
                List<WeaponCategory> weaponCategories = await _dbRepository.DeserializeWeaponCategoriesDataAsync(response.WeaponCategories.ToString());

                if (weaponCategories != null)
                {
                    foreach (WeaponCategory row in weaponCategories)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<WeaponCategory>("WeaponCategory", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<WeaponCategory>("WeaponCategory", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(95);
                Task.Delay(5).Wait();


                // Weapon types are written after 95% with the same per-row rule.
                List<WeaponTypes> weaponTypes = await _dbRepository.DeserializeWeaponTypesDataAsync(response.WeaponTypes.ToString());

                if (weaponTypes != null)
                {
                    foreach (WeaponTypes row in weaponTypes)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<WeaponTypes>("WeaponTypes", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<WeaponTypes>("WeaponTypes", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(97);
                Task.Delay(5).Wait();


                // User tag types are written after 97%, before the user tags that follow.
                List<UserTagTypes> userTagTypes = await _dbRepository.DeserializeUserTagTypesDataAsync(response.UserTagTypes.ToString());

                if (userTagTypes != null)
                {
                    foreach (UserTagTypes row in userTagTypes)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<UserTagTypes>("UserTagTypes", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<UserTagTypes>("UserTagTypes", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(98);
                Task.Delay(10).Wait();

                // User tags are written after 98% with the newer-row rule.
                List<UserTags> userTags = await _dbRepository.DeserializeUserTagsDataAsync(response.UserTags.ToString());

                if (userTags != null)
                {
                    foreach (UserTags item in userTags)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<UserTags>("UserTags", item.ChangedDate, item.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<UserTags>("UserTags", item))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                GlobalVariables.OnSyncFinishedProgress?.Invoke(99);
                Task.Delay(10).Wait();

                // Weapons skip the per-row freshness check here. The whole list goes to
                // SaveWeaponAsync in one call, and its Success flag alone decides Ok or Error.
                List<Weapons> weapons = await _dbRepository.DeserializeWeaponsDataAsync(response.Weapons.ToString());

                if (weapons != null)
                {
                    SaveWeaponResponse saveWeaponResponse = await _dbRepository.SaveWeaponAsync(weapons);

                    if (saveWeaponResponse.Success)
                    {
                        SyncStatus = SyncStatusType.Ok;
                    }
                    else
                    {
                        SyncStatus = SyncStatusType.Error;
                        return false;
                    }
                }

                // Canteen items are also saved as one list with no per-row check, and no progress
                // value is reported before this section.
                List<CanteenItems> canteenItems = await _dbRepository.DeserializeCanteenItemsDataAsync(response.CanteenItems.ToString());

                if (canteenItems != null)
                {
                    SaveCanteenResponse saveWeaponResponse = await _dbRepository.SaveCanteenAsync(canteenItems);

                    if (saveWeaponResponse.Success)
                    {
                        SyncStatus = SyncStatusType.Ok;
                    }
                    else
                    {
                        SyncStatus = SyncStatusType.Error;
                        return false;
                    }
                }

                // Progress reaches 100% here, although six more sections are still applied after
                // it, so the bar shows complete before the writes end.
                GlobalVariables.OnSyncFinishedProgress?.Invoke(100);

                // Weapon handout history rows are saved one by one without a freshness check. The
                // first row whose save reports no Success stops the update, leaving earlier rows
                // saved.
                List<WeaponsHandoutHistory> weaponsHandoutHistories = await _dbRepository.DeserializeWeaponsHandoutHistoryDataAsync(response.WeaponHandout.ToString());

                if (weaponsHandoutHistories != null)
                {
                    foreach (WeaponsHandoutHistory row in weaponsHandoutHistories)
                    {
                        SaveWeaponHandoutHistoryResponse saveWeaponResponse = await _dbRepository.SaveWeaponsHandoutHistoryAsync(row);

                        if (saveWeaponResponse.Success)
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Error;
                            return false;
                        }
                    }
                }

                // Introducee registers go back to the newer-row rule, keyed on ChangedDate and Id,
                // with no progress update.
                List<IntroduceeRegister> introduceeRegisters = await _dbRepository.DeserializeIntroduceeRegisterDataAsync(response.IntroduceeRegister.ToString());

                if (introduceeRegisters != null)
                {
                    foreach (IntroduceeRegister row in introduceeRegisters)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<IntroduceeRegister>("IntroduceeRegister", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<IntroduceeRegister>("IntroduceeRegister", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Sytarex types are written with the same check-then-insert pattern.
                List<SytarexTypes> sytarexTypes = await _dbRepository.DeserializeSytarexTypeDataAsync(response.SytarexTypes.ToString());

                if (sytarexTypes != null)
                {
                    foreach (SytarexTypes row in sytarexTypes)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<SytarexTypes>("SytarexTypes", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<SytarexTypes>("SytarexTypes", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Sytarex cards are written after the types, keyed on ChangedDate and Id.
                List<SytarexCards> sytarexCards = await _dbRepository.DeserializeSytarexCardDataAsync(response.SytarexCards.ToString());

                if (sytarexCards != null)
                {
                    foreach (SytarexCards row in sytarexCards)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<SytarexCards>("SytarexCards", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<SytarexCards>("SytarexCards", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Sytarex results are written last of the three Sytarex sections, with the same
                // rule.
                List<SytarexResults> sytarexResults = await _dbRepository.DeserializeSytarexResultDataAsync(response.SytarexResults.ToString());

                if (sytarexResults != null)
                {
                    foreach (SytarexResults row in sytarexResults)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<SytarexResults>("SytarexResults", row.ChangedDate, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<SytarexResults>("SytarexResults", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Settings are judged by their Changed property rather than ChangedDate.
                List<Setting> settings = await _dbRepository.DeserializeSettingDataAsync(response.Setting.ToString());

                if (settings != null)
                {
                    foreach (Setting row in settings)
                    {
                        // The freshness check for this table receives row.Changed as the change
                        // value, so it is compared in whatever form that property holds.
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<Setting>("Setting", row.Changed, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<Setting>("Setting", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // User settings also use Changed for the freshness check and are the last table
                // written.
                List<UserSettings> userSettings = await _dbRepository.DeserializeUserSettingDataAsync(response.UserSettings.ToString());

                if (userSettings != null)
                {
                    foreach (UserSettings row in userSettings)
                    {
                        bool newestRecord = await _dbRepository.IsNewerRecordAsync<UserSettings>("UserSettings", row.Changed, row.Id);

                        if (newestRecord)
                        {
                            if (await _dbRepository.InsertItemsInTransaction<UserSettings>("UserSettings", row))
                            {
                                SyncStatus = SyncStatusType.Ok;
                            }
                            else
                            {
                                SyncStatus = SyncStatusType.Error;
                                return false;
                            }
                        }
                        else
                        {
                            SyncStatus = SyncStatusType.Ok;
                        }
                    }
                }

                // Waits 1000 ms, computed from TimeSpan.FromSeconds(1).TotalMilliseconds. This
                // delay is awaited, so unlike the earlier delays it does not block the thread.
                await Task.Delay((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                GlobalVariables.OnSyncFinishedProgress?.Invoke(100);
                // The sync date is stamped only after every section has succeeded. The next
                // DeltaSync then sends this time as its SyncDate in Unix seconds, instead of the
                // earlier value or 0.
                GlobalVariables.SyncLastMember.SyncDate = DateTime.UtcNow;
                // The version update also runs only on full success; any early return skips both
                // this call and the date stamp.
                await _membersRepository.UpdateVersion();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from deserialising, checking or writing a section ends the whole
                // update here with Error and false, and rows written before it stay in place.
                CrashTrack.TrackError("Can not update database.", ex);
                SyncStatus = SyncStatusType.Error;
                return false;
            }
        }

        /// <summary>
        /// Handles a Database reply by reporting progress through OnSyncProgress and making sure
        /// the local database folder exists. When the reply reports success, it downloads the file
        /// named in Message unless that file is already on disk, and then updates the version.
        /// Success sets DownloadStatus to Ok; any exception sets ClientStatus to NonSuccess
        /// instead, and OnSyncFinishedProgress receives 100 on every path.
        /// </summary>
        private async Task DownloadUpdateDatabase(ConnectionResponse connectionResponse)
        {
            try
            {
                GlobalVariables.OnSyncProgress?.Invoke(20);
                // Each Wait on Task.Delay here blocks the calling thread for about 100 ms between
                // progress reports.
                Task.Delay(100).Wait();

                // The folder lives under the app's data directory, and CreateDirectory creates any
                // missing parent folders along the path.
                string zipPath = Path.Combine(FileSystem.AppDataDirectory, @"BRIVEVIO-NL-Data/Database/");
                if (!Directory.Exists(zipPath))
                {
                    Directory.CreateDirectory(zipPath);
                }

                GlobalVariables.OnSyncProgress?.Invoke(30);
                Task.Delay(100).Wait();

                // Only a successful reply triggers a download. Message is cast to string and used
                // as the file name, both for the local path and for the download route.
                if ((bool)connectionResponse.Success)
                {
                    string path = Path.Combine(FileSystem.AppDataDirectory, @"BRIVEVIO-NL-Data/Database/" + (string)connectionResponse.Message);

                    // An existing file with the same name is not fetched again, so a reply naming
                    // a file already on disk changes nothing on disk.
                    if (!File.Exists(path))
                    {
                        // The route is the fixed prefix /update/db/ followed by the file name from
                        // Message.
                        await DownloadFile("/update/db/" + (string)connectionResponse.Message);
                    }
                }

                // Reports 70% and then 85% with no work in between.
                GlobalVariables.OnSyncProgress?.Invoke(70);
                Task.Delay(100).Wait();

                GlobalVariables.OnSyncProgress?.Invoke(85);
                Task.Delay(100).Wait();
                // The version is updated even when Success was false or the file already existed,
                // because this step is outside the success branch.
                await _membersRepository.UpdateVersion();

                GlobalVariables.OnSyncProgress?.Invoke(100);
                Task.Delay(100).Wait();
                // DownloadStatus becomes Ok only after every step above has run without throwing.
                DownloadStatus = DownloadStatusType.Ok;
            }
            catch (Exception ex)
            {
                CrashTrack.TrackError("Can not update database...", ex);
                // Unless ClientStatus is set back to Data, a later DeltaSync that finds an
                // existing client returns false at its status check, before anything is sent.
                ClientStatus = ClientStatusType.NonSuccess;
            }
            finally
            {
                // Always reports finished progress, whether the download succeeded or failed.
                GlobalVariables.OnSyncFinishedProgress?.Invoke(100);
            }
        }
    }
}
