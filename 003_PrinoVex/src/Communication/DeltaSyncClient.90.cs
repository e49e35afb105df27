/*
 * Pushes locally recorded changes to the server in a single pass. SyncData first sends the app
 * info and then walks each collection of the SyncDto in a fixed order, handing every item to the
 * matching _DataService save call. A throwing or rejected item usually ends the pass through
 * FailSync followed by a return. Caliber types, weapons and user settings instead deal with
 * failures in place and carry on. The wrapper is changed along the way: merged members and saved
 * caliber types are removed from it, and sales and handout history items receive the server's new
 * Id. When asked, progress is reported on a 0 to 50 scale at every tenth counted item.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Delta sync sender built on SyncClient; it reads _Log, _DataService, _DialogService and
    /// FailSync from the base class and keeps no state of its own between calls.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Sends every collection in syncSendHistoryWrapper to the server one item at a time,
        /// awaiting each save before the next. The outcome is not returned: errors are reported
        /// through FailSync or the log, and success ends with an information log entry. With
        /// updateProgress false no progress calls are made at all. The wrapper's lists are mutated
        /// in place, so a caller that reads them afterwards sees the trimmed and renumbered state.
        /// </summary>
        public async Task SyncData(SyncDto syncSendHistoryWrapper, bool updateProgress = false)
        {
            _Log.LogDebug("Starting Delta Sync send...");

            // Shared by all progress-reporting loops below, so the value keeps rising across
            // collections instead of restarting at zero per collection.
            double progressValue = 0;

            //Verzenden appInfo
            try
            {
                _Log.LogDebug("Sending appInfo to server...");
                SendAppInfoResponse SendAppInfoResult;
                try
                {
                    // App info goes first; nothing else is sent unless the server accepts it.
                    SendAppInfoResult = await _DataService.SendAppInfoHistoryToServerAsync(syncSendHistoryWrapper.AppInfo);
                }
                catch (Exception ex)
                {
                    // The full exception is logged here and then rethrown, so the outer catch at
                    // the end of the method still turns it into a FailSync call.
                    _Log.LogError(ex.ToString());
                    throw;
                }

                if (!SendAppInfoResult.Success)
                {
                    // Either branch returns, so a rejected app info always stops the sync before
                    // any member or attendance item is sent; FailSync runs only when the handler
                    // reports false.
                    if (false == await HandleSendAppInfoFailureAsync(SendAppInfoResult))
                        await FailSync($"Er is een fout opgetreden bij het verzenden van AppInfo: {SendAppInfoResult.ErrorMessage}");
                    return;
                }
                
                // Only these seven collections form the denominator. AttendanceHistory items still
                // advance totalItemsProcessed in their loop, and the users loop and the reference
                // data loops do not advance it at all.
                int totalItems = syncSendHistoryWrapper.Attendance.Count + syncSendHistoryWrapper.Members.Count + syncSendHistoryWrapper.Users.Count + syncSendHistoryWrapper.Guests.Count + syncSendHistoryWrapper.MissingInstructors.Count +
                    syncSendHistoryWrapper.WalletTransactionHistory.Count +
                    syncSendHistoryWrapper.SalesDataHistory.Count;
                int totalItemsProcessed = 0;

                _Log.LogDebug("Sending members to server...");
                //Verzenden leden
                var Changes = new List<MemberChangedDateResponse>();
                foreach (Member lid in syncSendHistoryWrapper.Members)
                {
                    try
                    {
                        bool skipSave = false;

                        // The member is saved under the user recorded on the member itself
                        // (ChangedByUserId and ChangedByUser), not under the current session user.
                        var ret = await _DataService.SaveMember(lid, lid.ChangedByUserId, lid.ChangedByUser);

                        //Mutaties teruggeven
                        MemberChangedDateResponse response;
                        if (!ret.Success)
                        {
                            // On a failed save the server may return its own copy of the member.
                            // That copy is recorded with MergeOverwritten set, and the local
                            // member is dropped from the wrapper after the loop.
                            if (ret.ServerMember != null) //#208
                            {
                                response = new MemberChangedDateResponse(ret.ServerMember.Initials, ret.ServerMember.LastName, ret.ServerMember.Id, ret.ServerMember.ChangedDate, ret.ServerMember.BirthDate)
                                {
                                    MergeOverwritten = true
                                };
                                Changes.Add(response);
                                skipSave = true;
                            }
                            else
                            {
                                // Unlike the catch below, this branch does not return, so the loop
                                // goes on with the next member after FailSync has been called.
                                await FailSync($"Er is een fout opgetreden bij het verzenden van Member: {ret.Message}");
                            }
                        }
                        else if (null == ret.Member && ret.Guid.HasValue)
                        {
                            // A success that carries only a Guid and no member body is recorded
                            // with just the Id and ChangedDate; ChangedDate.Value assumes the
                            // server filled it whenever a Guid is present.
                            response = new MemberChangedDateResponse(null, null, ret.Guid.Value, ret.ChangedDate.Value, null);
                            Changes.Add(response);
                            skipSave = true;
                        }
                        else
                            response = new MemberChangedDateResponse(ret.Member.Initials, ret.Member.LastName, ret.Member.Id, ret.Member.ChangedDate, ret.Member.BirthDate);

                        // Counts this member even when it took the merge or failure branch, so
                        // progress advances for every member handled.
                        totalItemsProcessed++;
                        if (updateProgress && totalItems > 0)
                        {
                            // Progress fills the 0 to 50 range. For example, 10 processed of 40
                            // total gives 10 / 40 * 50 = 12.5.
                            progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                            // Progress is pushed only on multiples of 10 to limit calls; with
                            // fewer than 10 counted items no update is ever sent.
                            if (totalItemsProcessed % 10 == 0)
                                await _DataService.UpdateSynchronizeProgress(progressValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Member: {ex.ToString()}");
                        return;
                    }
                }
                // Removal happens after the member loop because removing from Members while the
                // foreach is still enumerating it would throw. The lookup matches on Id, and only
                // the first match is removed.
                foreach (var item in Changes)
                {
                    var added = syncSendHistoryWrapper.Members.Where(m => m.Id == item.Id).FirstOrDefault();
                    if (added != null)
                        syncSendHistoryWrapper.Members.Remove(added);
                }

                //Verzenden instructies
                foreach (var item in syncSendHistoryWrapper.MissingInstructors)
                {
                    // The save result is discarded and there is no inner try, so an exception here
                    // falls through to the outer catch and ends the sync. The counter advances,
                    // but no progress is pushed from this loop.
                    _ = await _DataService.SaveMissingInstructorAsync(item);
                    totalItemsProcessed++;
                }

                //Atttendance
                _Log.LogDebug("Sending attendance to server...");
                foreach (Attendance attendance in syncSendHistoryWrapper.Attendance)
                {
                    // A rejected attendance ends the whole sync immediately, so later attendance
                    // items and all following collections are not sent.
                    var ret = await _DataService.SaveAttendance(attendance);
                    if (!ret.Success)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Attendance: {ret.Message}");
                        return;
                    }

                    totalItemsProcessed++;
                    if (updateProgress && totalItems > 0)
                    {
                        progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                        if (totalItemsProcessed % 10 == 0)
                            await _DataService.UpdateSynchronizeProgress(progressValue);
                    }
                }

                //Attendance history
                foreach (var attendance in syncSendHistoryWrapper.AttendanceHistory)
                {
                    // Handled the same way as attendance: the first rejected item ends the sync.
                    var ret = await _DataService.SaveAttendanceHistory(attendance);
                    if (!ret.Success)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van AttendanceHistory: {ret.Message}");
                        return;
                    }
                    totalItemsProcessed++;
                    if (updateProgress && totalItems > 0)
                    {
                        progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                        if (totalItemsProcessed % 10 == 0)
                            await _DataService.UpdateSynchronizeProgress(progressValue);
                    }
                }
                //Verzenden gasten
                foreach (Guest guest in syncSendHistoryWrapper.Guests)
                {
                    try
                    {
                        // The result of the merge is not checked; only an exception stops the sync
                        // here.
                        var ret = await _DataService.MergeGuestDeltaSync(guest, onlyOnServerId: true, onlyWasChecked: true);
                        totalItemsProcessed++;
                        if (updateProgress && totalItems > 0)
                        {
                            progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                            if (totalItemsProcessed % 10 == 0)
                                await _DataService.UpdateSynchronizeProgress(progressValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Guest: {ex.ToString()}");
                        return;
                    }
                }

                //Wallettransactions
                _Log.LogDebug("Sending WalletTransactions to server...");
                foreach (var wallettransactiehistory in syncSendHistoryWrapper.WalletTransactionHistory)
                {
                    try
                    {
                        // The returned value is ignored; only an exception counts as a failure for
                        // wallet transaction history.
                        _ = await _DataService.SaveWalletTransactionHistoryAsync(wallettransactiehistory);
                        totalItemsProcessed++;
                        if (updateProgress && totalItems > 0)
                        {
                            progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                            if (totalItemsProcessed % 10 == 0)
                                await _DataService.UpdateSynchronizeProgress(progressValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van WalletTransactiehistory: {ex.ToString()}");
                        return;
                    }
                }

                //SalesDataHistory
                _Log.LogDebug("Sending SalesDataHistory to server...");
                foreach (var salesdataHistory in syncSendHistoryWrapper.SalesDataHistory)
                {
                    try
                    {
                        // A null result while the linked SalesData already has an OnServerId is
                        // treated as merged on the server. That item is skipped without counting
                        // toward progress.
                        var man = await _DataService.SaveSalesDataHistory(salesdataHistory);
                        if (man is null && salesdataHistory.SalesData?.OnServerId is not null)
                            continue; //gemerged
                        // Writes the server's new Id back onto the item in the wrapper list, found
                        // by its current Id. Because a null result without an OnServerId cannot be
                        // dereferenced, that case throws and the catch below ends the sync.
                        syncSendHistoryWrapper.SalesDataHistory.First(s => s.Id == salesdataHistory.Id).Id = man.NewValue.Id;

                        totalItemsProcessed++;
                        if (updateProgress && totalItems > 0)
                        {
                            progressValue = ((double)totalItemsProcessed / totalItems) * 50;
                            if (totalItemsProcessed % 10 == 0)
                                await _DataService.UpdateSynchronizeProgress(progressValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van SalesdataHistory: {ex.ToString()}");
                        return;
                    }
                }

                //Verzenden gebruikers
                _Log.LogDebug("Sending users to server...");
                foreach (User user in syncSendHistoryWrapper.Users)
                {
                    try
                    {
                        // Users are sent after attendance and sales data. The result is ignored,
                        // and this loop does not advance the progress counter.
                        _ = await _DataService.SaveUser(user);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van User: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending caliber to server...");
                //Kaliber
                foreach (Caliber Caliber in syncSendHistoryWrapper.Calibers)
                {
                    try
                    {
                        _ = await _DataService.SaveCaliber(Caliber);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Kaliber: {ex.ToString()}");
                        return;
                    }
                }
                _Log.LogDebug("Sending caliber types to server...");
                //Kaliber types
                foreach (CaliberTypes caliberTypes in syncSendHistoryWrapper.CaliberTypes.ToList())
                {
                    try
                    {
                        var res = await _DataService.SaveCaliberType(caliberTypes);
                        // A rejected caliber type only shows a toast and the loop continues; the
                        // type stays in the wrapper.
                        if (!res.Success)
                            _DialogService.ShowToast("Fout bij opslaan van een kaliber type.");
                        else
                        {
                            // Removing from CaliberTypes inside the loop is possible only because
                            // the foreach walks a ToList copy; enumerating the original list while
                            // removing from it would throw.
                            syncSendHistoryWrapper.CaliberTypes.Remove(caliberTypes);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van CaliberTypes: {ex.ToString()}");
                        return;
                    }
                }

                // From here the reference data loops (ammunition categories, ammunition, status
                // types, member categories, targets, roles, weapon data, tags) all ignore the save
                // result and end the sync on the first exception.
                _Log.LogDebug("Sending ammunition categories to server...");
                //Munitie categorien
                foreach (AmmunitionCategories AmmunitionCategories in syncSendHistoryWrapper.AmmunitionCategories)
                {
                    try
                    {
                        _ = await _DataService.SaveAmmunitionCategory(AmmunitionCategories);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van AmmunitionCategories: {ex.ToString()}");
                        return;
                    }
                }
                _Log.LogDebug("Sending ammunition to server...");
                //Munitie
                foreach (Ammunition Ammunition in syncSendHistoryWrapper.Ammunition)
                {
                    try
                    {
                        _ = await _DataService.SaveAmmunition(Ammunition);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Ammunition: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending AttendanceStatusType to server...");
                //AttendanceStatusType
                foreach (AttendanceStatusType AttendanceStatusType in syncSendHistoryWrapper.AttendanceStatusTypes)
                {
                    try
                    {
                        _ = await _DataService.SaveAttendanceStatusType(AttendanceStatusType);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van AttendanceStatusType: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending MemberCategories to server...");
                //MemberCategories
                foreach (MemberCategories MemberCategories in syncSendHistoryWrapper.MemberCategories)
                {
                    try
                    {
                        _ = await _DataService.SaveMemberCategory(MemberCategories);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van MemberCategories: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending targets to server...");
                //Targets
                foreach (Target Target in syncSendHistoryWrapper.Targets)
                {
                    try
                    {
                        _ = await _DataService.SaveTarget(Target);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Target: {ex.ToString()}");
                        return;
                    }
                }
                _Log.LogDebug("Sending UserRoles to server...");
                //UserRoles
                foreach (UserRoles UserRoles in syncSendHistoryWrapper.UserRoles)
                {
                    try
                    {
                        _ = await _DataService.SaveUserRole(UserRoles);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van UserRoles: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending WeaponCategory to server...");
                //WeaponCategory
                foreach (WeaponCategory WeaponCategory in syncSendHistoryWrapper.WeaponCategory)
                {
                    try
                    {
                        _ = await _DataService.SaveWeaponCategory(WeaponCategory);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van WeaponCategory: {ex.ToString()}");
                        return;
                    }
                }

                _Log.LogDebug("Sending WeaponTypes to server...");
                //WeaponTypes
                foreach (WeaponTypes WeaponTypes in syncSendHistoryWrapper.WeaponTypes)
                {
                    try
                    {
                        _ = await _DataService.SaveWeaponType(WeaponTypes);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van WeaponTypes: {ex.ToString()}");
                        return;
                    }
                }
                _Log.LogDebug("Sending UserTagTypes to server...");
                //UserTagTypes
                foreach (UserTagTypes UserTagTypes in syncSendHistoryWrapper.UserTagTypes)
                {
                    try
                    {
                        _ = await _DataService.SaveUserTagType(UserTagTypes);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van UserTagTypes: {ex.ToString()}");
                        return;
                    }
                }
                // UserTags are sent after UserTagTypes and go through a mutation call rather than
                // a plain save.
                _Log.LogDebug("Sending UserTags to server...");
                //UserTags
                foreach (UserTags UserTags in syncSendHistoryWrapper.UserTags)
                {
                    try
                    {
                        _ = await _DataService.SaveUserTagMutation(UserTags);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van UserTags: {ex.ToString()}");
                        return;
                    }
                }
                _Log.LogDebug("Sending Weapons to server...");
                //Weapons
                foreach (Weapons Weapons in syncSendHistoryWrapper.Weapons)
                {
                    try
                    {
                        // Weapons are the one reference collection whose result is checked.
                        var ret = await _DataService.SaveWeapon(Weapons);
                        if (!ret.Success)
                        {
                            // The message is reported before the delete actually runs. The loop
                            // then goes on to the next weapon because there is no return here.
                            await FailSync($"Er is een fout opgetreden bij het verzenden van Weapons: {ret.ErrorMessage}, het wapen is nu lokaal verwijderd");

                            // The rejected weapon is removed from the local store so it is not
                            // offered again in a later sync.
                            await _DataService.DeleteWeaponAsync(Weapons);
                        }
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van Weapons: {ex.ToString()}");
                        return;
                    }
                }
                #region mutate canteen items
                _Log.LogDebug("Sending canteen items to server");
                foreach (var Item in syncSendHistoryWrapper.CanteenItems)
                {
                    try
                    {
                        // Canteen items follow the same pattern: the result is ignored and an
                        // exception ends the sync.
                        _ = await _DataService.SaveCanteenItem(Item);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van CanteenItems: {ex.ToString()}");
                        return;
                    }
                }
                #endregion
                #region mutate weapon handout hisory
                _Log.LogDebug("Sending weapon handout history items to server");
                foreach (WeaponsHandoutHistory hist in syncSendHistoryWrapper.WeaponsHandoutHistories)
                {
                    try
                    {
                        // A history entry without a Rental is logged, shown as a toast and
                        // skipped; it does not stop the loop or the sync.
                        if (hist.Rental == null)
                        {
                            _Log.LogError("Rental is leeg (21f17e2f-de62-4c3e-aedd-930164267c79)");
                            _DialogService.ShowToast("Rental is null");
                            continue;
                        }

                        { //#418
                            // Same merge rule as sales data. A null result for an entry that
                            // already has an OnServerId is taken as merged and skipped; otherwise
                            // the server's new Id is written back onto the entry in the wrapper
                            // list.
                            var man = await _DataService.SaveWeaponHandoutHistory(hist);
                            if (man is null && hist?.OnServerId is not null)
                                continue; //gemerged
                            syncSendHistoryWrapper.WeaponsHandoutHistories.First(s => s.Id == hist.Id).Id = man.NewValue.Id;
                        }

                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van WeaponHandoutHistory: {ex.ToString()}");
                        return;
                    }
                }
                #endregion
                #region Mutate IntroduceeRegister
                _Log.LogDebug("Sending IntroduceeRegister items to server");
                foreach (IntroduceeRegister IntroduceeRegister in syncSendHistoryWrapper.IntroduceeRegisters)
                {
                    try
                    {
                        // Introducee register entries are saved with the result ignored; an
                        // exception ends the sync.
                        _ = await _DataService.SaveIntroduceeRegister(IntroduceeRegister);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van IntroduceeRegister: {ex.ToString()}");
                        return;
                    }
                }
                #endregion
                #region Mutate SYTAREX's
                // SYTAREX types are sent before cards, and cards before results.
                foreach (var sytarexType in syncSendHistoryWrapper.SytarexTypes)
                {
                    try
                    {
                        _ = await _DataService.SaveSytarexType(sytarexType);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van sytarex types: {ex.ToString()}");
                        return;
                    }
                }

                // Because a failing type returns before this loop starts, cards are never sent in
                // a pass where their types failed. The same holds for results and cards.
                foreach (var sytarex in syncSendHistoryWrapper.SytarexCards)
                {
                    try
                    {
                        _ = await _DataService.SaveSytarexCard(sytarex);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van sytarex cards: {ex.ToString()}");
                        return;
                    }
                }

                foreach (var result in syncSendHistoryWrapper.SytarexResults)
                {
                    try
                    {
                        _ = await _DataService.SaveSytarexResult(result);
                    }
                    catch (Exception ex)
                    {
                        await FailSync($"Er is een fout opgetreden bij het verzenden van sytarex results: {ex.ToString()}");
                        return;
                    }
                }
                #endregion
                
                
                #region Mutate settings
                _Log.LogDebug("Sending settings to server...");
                _Log.LogDebug("Sending non-user settings to server...");
                foreach (var setting in syncSendHistoryWrapper.Settings)
                {
                    // No inner try here, so a throwing setting save reaches the outer catch and
                    // ends the sync before any user setting is sent.
                    _ = await _DataService.SaveSetting(setting); //de return wordt verwerkt in de settings-methoden
                }
                _Log.LogDebug("Sending user settings to server...");
                foreach (var userSetting in syncSendHistoryWrapper.UserSettings)
                {
                    try
                    {
                        // Looks up the local user owning this setting to get its server id; the
                        // full user list is reloaded for every user setting.
                        Guid? guid = (await _DataService.GetAllUsersAsync()).Where(u => u.Id == userSetting?.UserId)?.FirstOrDefault()?.OnServerId;
                        if (guid is null)
                        {
                            _Log.LogWarning($"Cannot send locked to device setting for user without onserver id");
                            // break, not continue: the first user without a server id stops all
                            // remaining user settings. The sync itself still completes.
                            break;
                        }
                        // Only the server's "DeviceLocked" setting for that user is fetched,
                        // whatever the Name of the local setting is; if the server has none,
                        // nothing is sent for this entry.
                        var setting = await _DataService.GetUserSettingAsync("DeviceLocked", guid.Value);
                        if (setting is not null)
                        {
                            // Takes the Id and UserId from the server's setting so the save
                            // targets the server record, and takes every other field from the
                            // local change.
                            UserSettings @new = new UserSettings()
                            {
                                Id = setting?.Id ?? 0,
                                ChangedByUserId = userSetting.ChangedByUserId,
                                ChangedDate = userSetting.ChangedDate,
                                Description = userSetting.Description,
                                Name = userSetting.Name,
                                Type = userSetting.Type,
                                UserId = setting.UserId,
                                Value = userSetting.Value
                            };
                            // Saved remotely as well (localOnly false), and the original settings
                            // are sent along.
                            await _DataService.SaveUserSetting(@new, localOnly: false, sendOriginalSettingsAlso: true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // User setting errors are only logged; they never call FailSync or stop
                        // the remaining settings.
                        _Log.LogError($"Error while saving user setting {userSetting.Name}: {ex.ToString()}");
                    }
                }
                #endregion
                
                
                // Reached only when no loop returned early. A weapon rejection or a member
                // FailSync without a return can still have been reported before this point.
                _Log.LogInformation("Delta Sync voltooid...");
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-item try blocks: app info, missing
                // instructors, attendance, attendance history and settings. Each ends the sync
                // with the full exception text.
                await FailSync($"Er is een fout opgetreden bij het synchroniseren: {ex.ToString()}");
                return;
            }
        }

        /// <summary>
        /// Decides whether a rejected app info needs FailSync: true means handled, false lets the
        /// caller report it. It completes with true, so the caller returns without calling
        /// FailSync.
        /// </summary>
        private async Task<bool> HandleSendAppInfoFailureAsync(SendAppInfoResponse SendAppInfoResult)
        {
            return await Task.Run(() => { return true;  });
        }
    }
}
