/*
 * Dispatches each raw JSON message from a live-sync client. It first drops the sender from the
 * pending list, then parses the envelope and matches its request name against a fixed chain of
 * string checks. Every instance answers connect, disconnect and introducee updates; all other
 * record types are applied only when App.Engine reports this instance as the hub processor. Each
 * handled request deserializes its Data string into a model and awaits the matching App.Engine
 * call. It then sends back a ClientServerRequestResponse keyed with the communications password,
 * whose RequestID is the request name prefixed with "Response_". Parse failures, unknown names and
 * exceptions end the call with no reply to the sender.
 */
using PrinoVex.Authorization;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        // Receive handler: remove/accept pending client, parse client request and respond appropriately
        public async Task ReceiveHandler(string client_id, string data)
        {
            string response = string.Empty;

            // Remove pending client entry whether it was accepted or denied
            foreach (ConnectedClientProperties pending in this.PendingClients)
            {
                // Only the first entry whose Name equals the sender id is removed. The break ends
                // the enumeration right after the removal, so the loop never advances over the
                // collection it has just changed. This runs before the payload is parsed, so even
                // a message that is later discarded still clears the sender from the pending list;
                // with no match nothing changes.
                if (pending.Name == client_id)
                {
                    this.PendingClients.Remove(pending);
                    break;
                }
            }

            ClientServerRequest? client_request;
            try
            {
                // The envelope is parsed first. Its Data member is itself a JSON string that each
                // branch below deserializes a second time into its own model type.
                client_request = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            }
            catch (JsonException)
            {
                // Malformed envelope JSON ends the call without sending anything back to the
                // sender.
                return;
            }
            catch (Exception)
            {
                // Any other failure while parsing the envelope is handled the same way: silent
                // return and no reply.
                return;
            }

           // A body consisting of the JSON literal null deserializes to null, and an envelope with
           // no request name cannot be dispatched. Both are dropped without a reply.
           if (client_request == null || string.IsNullOrEmpty(client_request.Request))
            {
                return;
            }

            // Every handler runs inside this try. An exception from deserializing a payload or
            // from an App.Engine call reaches the empty catch at the bottom, so the client gets no
            // response for that request unless Send had already been called.
            try
            {
                // Handle connect request: add client to connected list (limit of 5)
                if (client_request.Request == "Connect_LiveSync")
                {
                    // Device details are optional: with no Data the client is still admitted under
                    // its raw id. Malformed Data, however, throws here before the capacity check
                    // is reached, and the outer catch then drops the request without a reply.
                    RequestLiveSyncClientConnect? connectData = client_request.Data == null ? null : JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(client_request.Data);
                    string userName = client_id;

                    // A new client is admitted only while fewer than five are counted. With four
                    // connected, the newcomer is added as the fifth; with five, it is refused with
                    // a message instead.
                    if (await this.ConnectedClients.Count() < 5)
                    {
                        // A device name replaces the raw id as the display name, so DeviceName
                        // "Tablet" gives "💻 Tablet". An empty or missing name keeps client_id as
                        // the name.
                        if (connectData != null && !string.IsNullOrEmpty(connectData.DeviceName))
                        {
                            userName = $"💻 {connectData.DeviceName}";
                        }

                        // The client is stored under its socket id, the same key a later
                        // Connect_LiveSync_Close request uses to remove it again.
                        await this.ConnectedClients.Add(client_id, userName);

                        // The accepted reply packs three space-separated values into Data:
                        // App.AppMajorMinor, this device's App.IpAddress and the client's own id.
                        // A receiver splitting on spaces therefore gets three fields.
                        response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{client_request.Request}",
                            Data = $"{App.AppMajorMinor} {App.IpAddress} {client_id}"
                        });
                    }
                    else
                    {
                        // A refusal carries the same RequestID as an acceptance, so the client can
                        // tell the two apart only by the Data text.
                        response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{client_request.Request}",
                            Data = "Max live sync devices already connected."
                        });
                    }

                    // Send receives the same RequestID string as its second argument that the
                    // envelope carries; every branch below keeps this pairing.
                    this.Send(response, $"Response_{client_request.Request}");
                    return;
                }

                // Handle disconnect request: remove client from connected list
                if (client_request.Request == "Connect_LiveSync_Close")
                {
                    // Removal is keyed by the sender's socket id, matching the key used on
                    // connect, and the reply carries only App.AppMajorMinor.
                    await this.ConnectedClients.Remove(client_id);

                    response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{client_request.Request}",
                        Data = $"{App.AppMajorMinor}"
                    });

                    this.Send(response, $"Response_{client_request.Request}");
                    return;
                }

                // Handle introducee update notification: deserialize payload and apply update
                if (client_request.Request == "Update_LiveSync_Introducee")
                {
                    // Introducee updates are applied on every instance because this check comes
                    // before the hub-processor gate. A payload of JSON null yields null and an
                    // empty reply, while a missing or malformed payload throws and the outer catch
                    // swallows it.
                    IntroduceeRegister? introducee = JsonConvert.DeserializeObject<PrinoVex.Database.Models.IntroduceeRegister>(client_request.Data);

                    if (introducee != null)
                    {
                        // The save is awaited before the reply is built, so the success text is
                        // sent only after PP_SaveIntroduceeRegister completes without throwing.
                        await App.Engine.PP_SaveIntroduceeRegister(introducee, false, true);
                        // Unlike most branches, the change date here uses the fixed pattern
                        // yyyyMMdd, which gives eight digits with no time part, rather than
                        // Settings.DateTimeNumericFormat.
                        response = "Succesfully updated / added: " + introducee.RowGuid + " ( change date: " + introducee.LastChangeDate.ToString("yyyyMMdd") + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    // The reply is wrapped in a fresh ClientServerRequestResponse keyed with the
                    // communications password. When the payload was null, the client receives an
                    // empty Data string.
                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                // The remaining requests are processed only by the hub processor
                if (!App.Engine.IsHubProcessor)
                {
                    // Instances that are not the hub processor return here without replying. Every
                    // request name below, and any unknown name, therefore gets no response from
                    // them.
                    return;
                }

                // From here each block compares the request name in turn. On the hub, a name
                // matching none of them falls through to the end of the try and is dropped without
                // a reply.
                if (client_request.Request == "Update_LiveSync_ShootingRange")
                {
                    ShootingRange? shootingRange = JsonConvert.DeserializeObject<ShootingRange>(client_request.Data);

                    if (shootingRange != null)
                    {
                        // Each record-sync branch below keeps the same order: deserialize Data,
                        // await the App.Engine update, then build a confirmation from the record's
                        // RowGuid and LastChangeDate. A throw in the update skips the reply.
                        await App.Engine.PP_UpdateShootingRange(shootingRange);
                        response = "Succesfully updated / added: " + shootingRange.RowGuid + " ( change date: " + shootingRange.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    // The Data of the reply is the plain confirmation string, or an empty string
                    // when the payload was JSON null.
                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_ShooterSingleData")
                {
                    // One shooter payload feeds up to three saves, and the second and third depend
                    // on the outcome of the first.
                    ShooterDataModel? shooter = JsonConvert.DeserializeObject<ShooterDataModel>(client_request.Data);
                    string shooterPinCode;
                    string shooterPersonId;
                    Models.SaveShooterType shooterType;
                    // The photo is optional. It stays null when the payload has no PhotoData, and
                    // the photo save is then skipped.
                    byte[]? shooterPhoto = null;

                    if (shooter != null)
                    {
                        shooterPinCode = shooter.ShooterPincode;
                        shooterPersonId = shooter.ShooterPersonalId;
                        shooterType = shooter.ShooterType;
                        shooterPhoto = shooter.PhotoData;

                        // Save personal data
                        PDSSaveRsult? personalResult = await App.Engine.PP_SaveShooterSinglePersonalData(shooter, shooterType);

                        // Photo and approval data are written only when the personal-data save
                        // returned a result that is not AlreadySaved. A null result or an
                        // AlreadySaved result skips both, so a repeated sync of the same shooter
                        // does not write them again.
                        if (personalResult != null && !personalResult.AlreadySaved)
                        {
                            // Save photo as well
                            if (shooterPhoto != null)
                            {
                                // Both follow-up saves are keyed by ShooterPersonalId, not by the
                                // pincode.
                                await App.Engine.PP_SaveShooterPhotoBySocialId(shooterPersonId, shooterPhoto);
                            }

                            // Save approvals data
                            App.Engine.PP_SaveShooterApprovalDataBySocialId(
                                shooterPersonId,
                                shooter.IafSsuCardNumber,
                                shooter.IafSsuApprovalReceived,
                                shooter.PoliceBvvCardNumber,
                                shooter.PoliceBvvApprovalReceived);
                        }

                        // The summary reports the personal-data outcome as one of three words. It
                        // says "No Result" when the save returned null, otherwise "AlreadySaved"
                        // or "Saved"; a first-time shooter ends with "Personal Result: Saved".
                        response = $"Shooter synced: {shooterPinCode} - {shooterPersonId} - Type: {shooterType} - Personal Result: {(personalResult != null ? (personalResult.AlreadySaved ? "AlreadySaved" : "Saved") : "No Result")}";
                    }
                    else
                    {
                        // Unlike the other branches, a null shooter payload produces an
                        // explanatory message instead of an empty string.
                        response = "No shooter data provided.";
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Attendance")
                {
                    Attendance? attendance = JsonConvert.DeserializeObject<Attendance>(client_request.Data);

                    if (attendance != null)
                    {
                        // Most update calls in this method receive true as their second argument;
                        // the two settings branches further down pass false instead.
                        await App.Engine.PP_UpdateAttendance(attendance, true);
                        response = "Succesfully updated / added: " + attendance.RowGuid + " ( change date: " + attendance.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_WeaponCategories")
                {
                    // Weapon categories, calibers, ammunition, targets and the other single-record
                    // branches below differ only in model type and App.Engine call.
                    WeaponCategory? category = JsonConvert.DeserializeObject<WeaponCategory>(client_request.Data);

                    if (category != null)
                    {
                        await App.Engine.PP_UpdateWeaponCategory(category, true);
                        response = "Succesfully updated / added: " + category.RowGuid + " ( change date: " + category.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Calibers")
                {
                    Caliber? caliber = JsonConvert.DeserializeObject<Caliber>(client_request.Data);

                    if (caliber != null)
                    {
                        await App.Engine.PP_UpdateCaliber(caliber, true);
                        response = "Succesfully updated / added: " + caliber.RowGuid + " ( change date: " + caliber.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Weapons")
                {
                    // The weapon payload bundles the weapon with its person property and handout
                    // history, and all three are handed to PP_UpdateWeapon in one call.
                    SaveWeaponResponse? weaponResult = JsonConvert.DeserializeObject<SaveWeaponResponse>(client_request.Data);

                    if (weaponResult != null)
                    {
                        // The returned bool is negated, so a false result is reported as
                        // Unmodified in the reply text and a true result as modified.
                        bool unmodified = !(await App.Engine.PP_UpdateWeapon(weaponResult.Weapon, weaponResult.WeaponPersonProperty, weaponResult.WeaponHandoutHistory, true));
                        response = "Successfully updated / added: " + weaponResult.Weapon.RowGuid + " ( Status: " + (unmodified ? "Unmodified" : "Modifed") + " - change date: " + weaponResult.Weapon.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_AmmunitionCategories")
                {
                    AmmunitionCategories? category = JsonConvert.DeserializeObject<AmmunitionCategories>(client_request.Data);

                    if (category != null)
                    {
                        await App.Engine.PP_UpdateAmmunitionCategory(category, true);
                        response = "Succesfully updated / added: " + category.RowGuid + " ( change date: " + category.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Ammunition")
                {
                    Ammunition? ammoItem = JsonConvert.DeserializeObject<Ammunition>(client_request.Data);

                    if (ammoItem != null)
                    {
                        await App.Engine.PP_UpdateAmmunition(ammoItem, true);
                        response = "Succesfully updated / added: " + ammoItem.RowGuid + " ( change date: " + ammoItem.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Targets")
                {
                    Target? target = JsonConvert.DeserializeObject<Target>(client_request.Data);

                    if (target != null)
                    {
                        await App.Engine.PP_UpdateTarget(target, true);
                        response = "Succesfully updated / added: " + target.RowGuid + " ( change date: " + target.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_WalletTransactionHistory")
                {
                    // This is the only branch whose payload is a JSON array. The transactions are
                    // saved in payload order, one awaited call at a time.
                    List<WalletTransactionHistory>? walletTransactionHistoryResults = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(client_request.Data);

                    if (walletTransactionHistoryResults != null)
                    {
                        foreach (WalletTransactionHistory walletTransactionHistory in walletTransactionHistoryResults)
                        {
                            // If one item throws, the items before it stay saved, the rest are
                            // skipped, and the outer catch suppresses the reply.
                            await App.Engine.PP_UpdateWalletTransactionHistory(walletTransactionHistory, true);
                        }

                        // The reply reports only the item count, so a three-element array gives
                        // "Processed 3 wallets". An empty array saves nothing and reports 0.
                        response = "Succesfully : Processed " + walletTransactionHistoryResults.Count() + " wallets";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    // Formatting.None keeps the serialized envelope on a single line.
                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }, Formatting.None), $"Response_{client_request.Request}");
                    return;
                }
                if (client_request.Request == "Update_LiveSync_SalesDataHistory")
                {
                    SalesDataHistory? sales = JsonConvert.DeserializeObject<SalesDataHistory>(client_request.Data);

                    if (sales != null)
                    {
                        await App.Engine.PP_UpdateSalesDataHistory(sales, true);
                        // Sales history dates use the fixed yyyyMMdd pattern, like the introducee
                        // branch, instead of the shared numeric format.
                        response = "Succesfully updated / added: " + sales.RowGuid + " ( change date: " + sales.LastChangeDate.ToString("yyyyMMdd") + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }


                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_AttendanceHistory")
                {
                    AttendanceHistory? attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(client_request.Data);

                    if (attendanceHistory != null)
                    {
                        // Attendance history is passed true for the second argument, like the
                        // plain attendance branch above.
                        await App.Engine.PP_UpdateAttendanceHistory(attendanceHistory, true);
                        response = "Succesfully updated / added: " + attendanceHistory.RowGuid + " ( change date: " + attendanceHistory.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_CaliberTypes")
                {
                    CaliberTypes? caliberType = JsonConvert.DeserializeObject<CaliberTypes>(client_request.Data);

                    if (caliberType != null)
                    {
                        await App.Engine.PP_UpdateCaliberTypes(caliberType, true);
                        response = "Succesfully updated / added: " + caliberType.RowGuid + " ( change date: " + caliberType.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    // The reply keeps the same RequestID pairing as every other branch, so the
                    // client matches it to the request by name only.
                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_WeaponTypes")
                {
                    WeaponTypes? weaponType = JsonConvert.DeserializeObject<WeaponTypes>(client_request.Data);

                    if (weaponType != null)
                    {
                        await App.Engine.PP_UpdateWeaponType(weaponType, true);
                        response = "Succesfully updated / added: " + weaponType.RowGuid + " ( change date: " + weaponType.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_AttendanceStatusType")
                {
                    AttendanceStatusType? status = JsonConvert.DeserializeObject<AttendanceStatusType>(client_request.Data);

                    if (status != null)
                    {
                        // The confirmation uses Settings.DateTimeNumericFormat, so its date layout
                        // follows that shared setting rather than a fixed pattern.
                        await App.Engine.PP_UpdateAttendanceStatusType(status, true);
                        response = "Succesfully updated / added: " + status.RowGuid + " ( change date: " + status.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_MemberCategory")
                {
                    MemberCategories? cat = JsonConvert.DeserializeObject<MemberCategories>(client_request.Data);

                    if (cat != null)
                    {
                        await App.Engine.PP_UpdateMemberCategories(cat, true);
                        response = "Succesfully updated / added: " + cat.RowGuid + " ( change date: " + cat.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_UsersRoles")
                {
                    UserRoles? role = JsonConvert.DeserializeObject<UserRoles>(client_request.Data);

                    if (role != null)
                    {
                        await App.Engine.PP_UpdateUserRole(role, true);
                        response = "Succesfully updated / added: " + role.RowGuid + " ( change date: " + role.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_CanteenItems")
                {
                    CanteenItems? item = JsonConvert.DeserializeObject<CanteenItems>(client_request.Data);

                    if (item != null)
                    {
                        await App.Engine.PP_UpdateCanteenItem(item, true);
                        response = "Succesfully updated / added: " + item.RowGuid + " ( change date: " + item.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Wallet")
                {
                    Wallet? wallet = JsonConvert.DeserializeObject<Wallet>(client_request.Data);

                    if (wallet != null)
                    {
                        // The wallet branch is the only single-record branch that reports the
                        // update call's return value. It adds the wallet's Status, so the text
                        // reads like "(True, <status>, change date: ...)" because the bool is
                        // concatenated as True or False.
                        bool updated = await App.Engine.PP_UpdateWallet(wallet, true);
                        response = "Succesfully updated / added (update flag,status, change date): " + wallet.RowGuid + " (" + updated + ", " + wallet.Status + ", change date: " + wallet.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_SytarexTypes")
                {
                    SytarexTypes? type = JsonConvert.DeserializeObject<SytarexTypes>(client_request.Data);

                    if (type != null)
                    {
                        // The Sytarex branches below follow the same single-record pattern, each
                        // with its own model and App.Engine update call.
                        await App.Engine.PP_UpdateSytarexTypes(type, true);
                        response = "Succesfully updated / added: " + type.RowGuid + " ( change date: " + type.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_SytarexResults")
                {
                    SytarexResults? result = JsonConvert.DeserializeObject<SytarexResults>(client_request.Data);

                    if (result != null)
                    {
                        await App.Engine.PP_UpdateSytarexResult(result, true);
                        response = "Succesfully updated / added: " + result.RowGuid + " ( change date: " + result.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_SytarexCards")
                {
                    SytarexCards? card = JsonConvert.DeserializeObject<SytarexCards>(client_request.Data);

                    if (card != null)
                    {
                        await App.Engine.PP_UpdateSytarexCard(card, true);
                        response = "Succesfully updated / added: " + card.RowGuid + " ( change date: " + card.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_UserTagTypes")
                {
                    UserTagTypes? tagType = JsonConvert.DeserializeObject<UserTagTypes>(client_request.Data);

                    if (tagType != null)
                    {
                        await App.Engine.PP_UpdateUserTagType(tagType, true);
                        // For tag types, the RowGuid and change date are included only when
                        // Settings.EnableDetailedSyncLogging is on, with a line break before the
                        // date. Otherwise the reply is just the fixed success text followed by a
                        // space.
                        response = $"Succesfully updated / added {(Settings.EnableDetailedSyncLogging ? $": {tagType.RowGuid} {Environment.NewLine}change date : " + tagType.LastChangeDate.ToString(Settings.DateTimeNumericFormat) : "")}";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_UserTags")
                {
                    UserTags? userTag = JsonConvert.DeserializeObject<UserTags>(client_request.Data);

                    if (userTag != null)
                    {
                        await App.Engine.PP_UpdateUserTag(userTag, true);
                        // The same logging switch applies here: the detail appears only when
                        // detailed sync logging is enabled.
                        response = $"Succesfully updated / added {(Settings.EnableDetailedSyncLogging ? $": {userTag.RowGuid} {Environment.NewLine}change date : " + userTag.LastChangeDate.ToString(Settings.DateTimeNumericFormat) : "")}";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_Settings")
                {
                    Setting? setting = JsonConvert.DeserializeObject<Setting>(client_request.Data);

                    if (setting != null)
                    {
                        // Settings and user settings pass false as the second argument, where the
                        // other update calls in this method pass true.
                        await App.Engine.PP_UpdateSetting(setting, false);
                        response = "Succesfully updated / added: " + setting.RowGuid + " ( change date: " + setting.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "Update_LiveSync_UserSettings")
                {
                    UserSettings? userSetting = JsonConvert.DeserializeObject<UserSettings>(client_request.Data);

                    if (userSetting != null)
                    {
                        await App.Engine.PP_UpdateUserSetting(userSetting, false);
                        response = "Succesfully updated / added: " + userSetting.RowGuid + " ( change date: " + userSetting.LastChangeDate.ToString(Settings.DateTimeNumericFormat) + ")";
                    }
                    else
                    {
                        response = string.Empty;
                    }

                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = response }), $"Response_{client_request.Request}");
                    return;
                }

                if (client_request.Request == "HubPerformPdfCreation")
                {
                    // The PDF branch keeps its outcome in these locals so that a reply is sent
                    // even when generation fails. Its own try/catch turns every failure into a
                    // message instead of letting the outer catch drop the request.
                    bool hubSuccessfull = false;
                    string hubMessage = string.Empty;
                    // pincode and hubId stay empty unless the payload parses, and those empty
                    // values are what get stored and returned on that path.
                    string pincode = string.Empty;
                    PdfResult? resuilt = null;
                    string hubId = string.Empty;

                    try
                    {
                        ClientPdfRequestItem? pdfrequest = JsonConvert.DeserializeObject<ClientPdfRequestItem>(client_request.Data);

                        if (pdfrequest != null)
                        {
                            pincode = pdfrequest.Pincode;
                            hubId = pdfrequest.HubInitiatorClientId;

                            // The sender's id is passed along with the request, and the returned
                            // result selects the message through the status checks below.
                            resuilt = await App.Engine.HubCreateBatch(pdfrequest, client_id);

                            // A null result or an Error status takes the result's own message when
                            // it has one, otherwise a generic error text. hubSuccessfull stays
                            // false on every path except Success.
                            if (resuilt == null || resuilt.ExitStatus == PdfExitStatus.Error)
                            {
                                hubMessage = resuilt?.Message ?? "Unknown error during PDF generation on Hub device";
                            }
                            else if (resuilt.ExitStatus == PdfExitStatus.NoPrinterFound)
                            {
                                // NoPrinterFound and BrowserOpened each map to a fixed explanatory
                                // message and leave hubSuccessfull false.
                                hubMessage = "Request found, but no printer found by hub.";
                            }
                            else if (resuilt.ExitStatus == PdfExitStatus.BrowserOpened)
                            {
                                hubMessage = "Request found, browser opened, not able to determine completion.";
                            }
                            else if (resuilt.ExitStatus == PdfExitStatus.Success)
                            {
                                // The generated file is read into memory before any cleanup. A
                                // missing or unreadable file therefore throws here, and the catch
                                // reports failure before any of the offline-data calls below have
                                // run.
                                byte[] batchData = File.ReadAllBytes(resuilt.FilePath);
                                hubMessage = "Request successfull, downloading";
                                // hubSuccessfull is set before the remaining awaits. If any later
                                // step throws, the catch resets it to false, so the reply never
                                // reports success for a run that threw partway.
                                hubSuccessfull = true;

                                // Both cleanup calls run before the new download record and the
                                // file bytes are written for this request.
                                await App.Engine.PP_CleanupPdfDownloadOfflineData();
                                await App.Engine.PP_CleanupHubPdfRequestOfflineData();

                                // The initiator download record is keyed by HubPdfRequestId and
                                // carries the result message, and the file bytes are then stored
                                // under the same id.
                                await App.Engine.PP_CreateInitiatorPdfDownloadOfflineData(pdfrequest.HubPdfRequestId, pdfrequest.CurrentShooterIndex, pdfrequest.PdfType, pdfrequest.HubInitiatorClientId,
                                                                                          pdfrequest.PincodeClientId, pdfrequest.Pincode, false, pdfrequest.Folder, pdfrequest.PrinterName, resuilt.Message);

                                // Store downloaded file
                                await App.Engine.PP_UpdateBase64DataBinary(pdfrequest.HubPdfRequestId, batchData);

                                // Remove work area data shooters
                                foreach (PersonData shooterData in pdfrequest.Shooters)
                                {
                                    // Only shooters with a positive WorkareaShooterId are deleted;
                                    // an id of zero or below is skipped.
                                    if (shooterData.WorkareaShooterId > 0)
                                    {
                                        await App.Engine.PP_DeleteWorkareaShooter(shooterData.WorkareaShooterId);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A payload of JSON null leaves pincode and hubId empty and reports
                            // the generic error.
                            hubMessage = "Unknown error during PDF generation on Hub device";
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception inside the PDF work lands here, including a missing file
                        // or a failed save. The explicit reset undoes an earlier hubSuccessfull =
                        // true.
                        hubSuccessfull = false;
                        hubMessage = "Unknown error during PDF generation on Hub device";
                    }

                    HubPdfRequestResult hubPdfResult = new HubPdfRequestResult(hubSuccessfull, hubMessage, hubId);
                    // The outcome is persisted before replying, with pincode passed in both of the
                    // first two positions. On a failed parse both are empty strings.
                    await App.Engine.PP_StoreHubPdfRequestOfflineData(pincode, pincode, hubPdfResult.Successfull, hubPdfResult.Message, hubPdfResult.HubId);

                    // The result object is serialized to JSON and that string becomes Data. The
                    // client must therefore parse the envelope and then parse Data again to read
                    // the HubPdfRequestResult.
                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{client_request.Request}", Data = JsonConvert.SerializeObject(hubPdfResult) }), $"Response_{client_request.Request}");
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
