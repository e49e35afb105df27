/*
 * Pushes this computer's local changes to a remote peer, one table at a time. It reads a
 * last-change timestamp and asks the database for each table's changed rows. Each non-empty result
 * is serialized to JSON and queued as a ClientServerRequest with a request name, the
 * communications password and the remote and local IPs. Weapons and weapon handout history are
 * first saved locally, and only the save responses that succeeded are queued. The finally block
 * then queues each member's last-downloaded timestamp, even when an earlier step threw.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.View.Resources.Localization;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Queues outgoing requests rather than sending them, so the method returns once every
        /// table has been checked and nothing has been transmitted yet. Its result is the set of
        /// calls it makes to AddToQueue.
        /// </summary>
        private async Task ApplyDeltaChangesAsync()
        {
            // This one timestamp is passed to nearly every table query below, so all of those
            // tables are filtered against the same point in time.
            var lastChange = await App.ZalviFen.LastChangeByDataGetPropertyOrDefaultAsync();

            //Send every 't' table changes since <DateTime>.
            try
            {
                // Every block has the same shape: query, test Count, and build one request only
                // when rows exist. With 3 changed user roles, the peer gets one
                // "ChangedUserRolesData" request whose Data is a JSON array of 3 items; with 0
                // rows, nothing is queued.
                var changedUserRoles = await App.Database.SyncUserRolesAsync(lastChange);
                // The Request string is the name the receiver acts on. Renaming it here without
                // changing the receiving side breaks that table's sync.
                if (changedUserRoles.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedUserRolesData", Data = JsonConvert.SerializeObject(changedUserRoles), StatusMessage = $"{Resource.ChangedData}" }, true);

                // Unlike most queries here, this one takes no timestamp, so the database method
                // alone decides which wallet transaction rows count as changed.
                var changedWalletTransactionHistory = await App.Database.SyncWalletTransactionHistoryAsync();
                if (changedWalletTransactionHistory.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedWalletTransactionHistory", Data = JsonConvert.SerializeObject(changedWalletTransactionHistory), StatusMessage = $"{Resource.ChangeData}" }, true);

                // The tables are queued in the order they appear. A thrown exception in any query
                // stops every table that comes after it.
                var changedSalesDataHistory = await App.Database.SyncSalesDataHistoryAsync(lastChange);
                if (changedSalesDataHistory.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedSalesDataHistory", Data = JsonConvert.SerializeObject(changedSalesDataHistory), StatusMessage = $"{Resource.ChangedSalesData}" }, true);

                // Attendance history is queued before its status types. Whether the receiver needs
                // a particular order is not enforced here; only the queue order is.
                var changedAttendanceHistoryData = await App.Database.SyncAttendanceHistoryWithOtherComputersAsync(lastChange);
                if (changedAttendanceHistoryData.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAttendanceHistoryData", Data = JsonConvert.SerializeObject(changedAttendanceHistoryData), StatusMessage = $"{Resource.ChangedAttendanceData}" }, true);

                var changedAttendanceStatusTypesData = await App.Database.SyncAttendanceStatusTypesWithOtherComputersAsync(lastChange);
                if (changedAttendanceStatusTypesData.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAttendanceStatusTypeData", Data = JsonConvert.SerializeObject(changedAttendanceStatusTypesData), StatusMessage = $"{Resource.ChangedStatusData}" }, true);

                var changedMemberCategories = await App.Database.SyncMemberCategoriesWithOtherComputersAsync(lastChange);
                if (changedMemberCategories.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberCategoryData", Data = JsonConvert.SerializeObject(changedMemberCategories), StatusMessage = $"{Resource.ChangedMemberCategoryData}" }, true);

                // Caliber types are queued here, but the calibers themselves come later, after
                // members.
                var changedWeaponCaliberTypes = await App.Database.SyncCaliberTypesWithOtherComputersAsync(lastChange);
                if (changedWeaponCaliberTypes.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberWeaponCaliberTypeData", Data = JsonConvert.SerializeObject(changedWeaponCaliberTypes), StatusMessage = $"{Resource.ChangedMemberCaliberTypeData}" }, true);

                var changedAmmunitionCategories = await App.Database.SyncAmmunitionCategoriesWithOtherComputersAsync(lastChange);
                if (changedAmmunitionCategories.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAmmuntionCategoryTypeData", Data = JsonConvert.SerializeObject(changedAmmunitionCategories), StatusMessage = $"{Resource.ChangedAmmunationData}" }, true);

                var changedTargets = await App.Database.SyncTargetsWithOtherComputersAsync(lastChange);
                if (changedTargets.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedTargetData", Data = JsonConvert.SerializeObject(changedTargets), StatusMessage = $"{Resource.ChangedTargetData}" }, true);

                var changedUserTagTypes = await App.Database.SyncUserTagTypesWithOtherComputersAsync(lastChange);
                if (changedUserTagTypes.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedTagTypeData", Data = JsonConvert.SerializeObject(changedUserTagTypes), StatusMessage = $"{Resource.ChangedTagTypeData}" }, true);

                var changedUserTags = await App.Database.SyncUserTagsWithOtherComputersAsync(lastChange);
                if (changedUserTags.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedTagData", Data = JsonConvert.SerializeObject(changedUserTags), StatusMessage = $"{Resource.ChangedTagData}" }, true);

                // Member data follows the tag types and tags above it in the queue.
                var changedMemberData = await App.Database.SyncMembersWithOtherComputersAsync(lastChange);
                if (changedMemberData.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberData", Data = JsonConvert.SerializeObject(changedMemberData), StatusMessage = $"{Resource.ChangedMemberData}" }, true);

                var changedCalibers = await App.Database.SyncCalibersWithOtherComputersAsync(lastChange);
                if (changedCalibers.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberWeaponCaliberData", Data = JsonConvert.SerializeObject(changedCalibers), StatusMessage = $"{Resource.ChangedMemberCaliberData}" }, true);

                var changedAmmunitionData = await App.Database.SyncAmmunitionWithOtherComputersAsync(lastChange);
                if (changedAmmunitionData.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAmmunitionTypeData", Data = JsonConvert.SerializeObject(changedAmmunitionData), StatusMessage = $"{Resource.ChangedMemberAmmunitionTypeData}" }, true);


                var changedWeaponTypes = await App.Database.SyncWeaponTypesWithOtherComputersAsync(lastChange);
                if (changedWeaponTypes.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberWeaponTypeData", Data = JsonConvert.SerializeObject(changedWeaponTypes), StatusMessage = $"{Resource.ChangedMemberWeaponTypeData}" }, true);


                var changedWeaponCategories = await App.Database.SyncWeaponCategoriesWithOtherComputersAsync(lastChange);
                if (changedWeaponCategories.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberWeaponCategoryData", Data = JsonConvert.SerializeObject(changedWeaponCategories), StatusMessage = $"{Resource.ChangedMemberWeaponCategoryData}" }, true);

                // Weapons are not forwarded as queried. Each one is first written through
                // SaveWeaponAsync, and the peer receives the save responses instead of the raw
                // rows.
                var changedWeaponsData = await App.Database.SyncWeaponsWithOtherComputersAsync(lastChange);
                if (changedWeaponsData.Count > 0)
                {
                    // Only successful save responses collect here. Failed saves are dropped
                    // without being recorded or retried within this method.
                    var result = new List<SaveWeaponResponse>();

                    foreach (var item in changedWeaponsData)
                    {
                        // The application exit token is passed in, so shutting down can cancel the
                        // save midway through the loop. The cancellation exception then reaches
                        // the catch below and skips the remaining tables.
                        var response = await App.Database.SaveWeaponAsync(item, cancellationToken: App.ExitApplicationToken);
                        if (response.Succeeded)
                            result.Add(response);
                    }

                    // The request name here is "ChangedMemberData", the same one used for members,
                    // even though the payload is a list of SaveWeaponResponse. If 5 weapons
                    // changed and 2 saves succeeded, the payload holds 2 items; if none succeeded,
                    // nothing is queued.
                    if (result.Count > 0)
                        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                        { Request = "ChangedMemberData", Data = JsonConvert.SerializeObject(result), StatusMessage = $"{Resource.ChangedMemberData}" }, true);
                }

                var changedCanteenItems = await App.Database.SyncCanteenItemsWithOtherComputersAsync(lastChange);
                if (changedCanteenItems.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedCanteenItemTypeData", Data = JsonConvert.SerializeObject(changedCanteenItems), StatusMessage = $"{Resource.ChangedMemberItemTypeData}" }, true);

                // Like the wallet history query, this one is called without the timestamp, so its
                // selection of rows is decided inside the database method.
                var changedWeaponsHandoutHistoryData = await App.Database.SyncWeaponHandoutHistoryWithOtherComputersAsync();
                if (changedWeaponsHandoutHistoryData.Count > 0)
                {
                    var result = new List<SaveWeaponHandoutHistoryResponse>();

                    foreach (var item in changedWeaponsHandoutHistoryData)
                    {
                        // This mirrors the weapon loop above: save each handout record locally and
                        // keep only the successful responses. Those responses are then queued
                        // under "ChangedMemberData" as well.
                        var response = await App.Database.SaveWeaponHandoutHistoryAsync(item, cancellationToken: App.ExitApplicationToken);
                        if (response.Succeeded)
                            result.Add(response);
                    }

                    if (result.Count > 0)
                        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                        { Request = "ChangedMemberData", Data = JsonConvert.SerializeObject(result), StatusMessage = $"{Resource.ChangedMemberData}" }, true);
                }

                var changedIntroduceeRegisters = await App.Database.SyncIntroduceeRegistersWithOtherComputersAsync(lastChange);
                if (changedIntroduceeRegisters.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedIntroduceeRegisterData", Data = JsonConvert.SerializeObject(changedIntroduceeRegisters), StatusMessage = $"{Resource.ChangedIntroduceeRegisterData}" }, true);

                // The queries from here down, on sytarex types, cards and results, use request
                // names built around "Access" and "Item", not their variable names. The receiver
                // matches on those request strings.
                var changedSytarexTypes = await App.Database.SyncSytarexTypesWithOtherComputersAsync(lastChange);
                if (changedSytarexTypes.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAccessTypeData", Data = JsonConvert.SerializeObject(changedSytarexTypes), StatusMessage = $"{Resource.ChangedItemTypeData}" }, true);

                var changedAccessCards = await App.Database.SyncSytarexCardsWithOtherComputersAsync(lastChange);
                if (changedAccessCards.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedItemData", Data = JsonConvert.SerializeObject(changedAccessCards), StatusMessage = $"{Resource.ChangedTypeData}" }, true);

                var changedSytarexResults = await App.Database.SyncSytarexResultsWithOtherComputersAsync(lastChange);
                if (changedSytarexResults.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedAccessResultData", Data = JsonConvert.SerializeObject(changedSytarexResults), StatusMessage = $"{Resource.ChangedSalesData}" }, true);

                // There are two settings queries. changedSettings goes out as
                // "ChangedUserSettingsData" and changedUserSettings as "ChangedSettingsData", so
                // each payload is tied to the request name shown, not to the variable name.
                var changedSettings = await App.Database.SyncSettingsWithOtherComputersAsync(lastChange);
                if (changedSettings.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedUserSettingsData", Data = JsonConvert.SerializeObject(changedSettings), StatusMessage = $"{Resource.ChangedUserSettingsData}" }, true);

                var changedUserSettings = await App.Database.SyncUserSettingsWithOtherComputersAsync(lastChange);
                if (changedUserSettings.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedSettingsData", Data = JsonConvert.SerializeObject(changedUserSettings), StatusMessage = $"{Resource.ChangedSettingsData}" }, true);


            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs whether the try finished or threw. Member change dates are therefore
                // queued even when some table sync above was skipped.
                var changedData = new List<MemberChangedDateResponse>();

                // Each returned entry maps to one MemberChangedDateResponse, pairing a member id
                // with the time its data was downloaded. An exception thrown here is not caught
                // and leaves the method.
                foreach (var member in await App.Database.LoadMemberNewDataChangeSinceLastUpdateAsync())
                {
                    changedData.Add(new MemberChangedDateResponse()
                    {
                        MemberId = member.memberId,
                        LastChangeData = member.downloadedByDateTime
                    });
                }

                // This is the third payload type queued under "ChangedMemberData". Its status text
                // is a literal string, where the other requests use a localized resource.
                if (changedData.Count > 0)
                    AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    { Request = "ChangedMemberData", Data = JsonConvert.SerializeObject(changedData), StatusMessage = "Gewijzigde gegevens ..." }, true);
            }
        }
    }
}
