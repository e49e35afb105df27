/*
 * Decodes one LiveSync frame from a client, checks the sender against the allowed-client list,
 * applies the carried data to local storage and answers the client. A frame is UTF-8 text shaped
 * as type#payload: the part before the first '#' selects a case in a large switch, and the part
 * after it is usually JSON that DbConvert turns into a model object. Most cases follow one
 * pattern: deserialize, hand the object to an Update… method or a DataAccess write, then reply
 * with a response constant followed by the whole current table from GetAllDataToBytes, or with the
 * bare constant when either step yields null. Replies go out through the message dispatcher
 * singleton, and IsRecording is cleared before each normal reply and in the catch block.
 */
using System.Text;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Messages;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using DevicePlatform = Microsoft.Maui.Devices.DevicePlatform;

namespace PrinoVex.Communication;

#pragma warning disable S108

internal partial class LiveSyncServer
{
    /// <summary>
    /// Declared async void, so the caller cannot await it or see its exceptions; every failure,
    /// including index and parse errors from malformed frames, must end in the outer catch. rawData
    /// may be a reused buffer larger than the message, which is why only the first length bytes are
    /// decoded.
    /// </summary>
    private async void ConvertJsonMessageToObject(byte[] rawData, int length)
    {
        try
        {
            // The decoded text is kept on the instance in LastReceivedData, because later steps
            // read it again (the history request and getFileData) and the attendance case rewrites
            // it; a length past the end of rawData makes GetString throw into the catch.
            this.LastReceivedData = Encoding.UTF8.GetString(rawData, 0, length);

            // A zero length gives an empty string, which skips all handling and goes to the
            // invalid-request error reply at the end.
            if (!string.IsNullOrEmpty(this.LastReceivedData))
            {
                // Every non-empty frame is logged in full before any parsing, so even frames that
                // later throw leave a trace in the entry log.
                LogEntries.AddEntry(LogType.RECV, "Ontvangen LiveSync data: \n" + this.LastReceivedData);

                // Split cuts at every '#', not only the first one, so a payload that itself
                // contains '#' is spread over several elements; for "T#{\"n\":\"a#b\"}" the result
                // is ["T", "{\"n\":\"a", "b\"}"], and only the attendance case rejoins the tail.
                var splittedData = this.LastReceivedData.Split("#");
                // messageType is the routing key for the switch further down and for the connect
                // test just below.
                var messageType = splittedData[0];
                // Every frame's payload is read as a connect request, whatever its type, because
                // the allowed-client test further down takes the platform and host name from this
                // object's ticket; Newtonsoft ignores JSON members the type lacks, so other
                // payloads still produce an object, and the ticket is filled only when the payload
                // carries it. A frame with no '#' has one element, so indexing element 1 throws
                // into the catch.
                var connectMessage = JsonConvert.DeserializeObject(splittedData[1], typeof(RequestLiveSyncClientConnect)) as RequestLiveSyncClientConnect;
                // The connect-only steps run when both the type matches and the payload
                // deserialized to a non-null object.
                if (connectMessage != null && messageType == Core.BasicSettings.LiveSyncRequestClientConnect)
                {
                    // Without a ticket nothing is stored and no subscriber is told, but the OS
                    // check below still runs.
                    if (connectMessage.TicketClientIpAddress != null)
                    {
                        // Save coupled client IP-address
                        Core.BasicSettings.ClientPlatform = connectMessage.TicketClientIpAddress.ClientPlatform;
                        // The ticket object is logged through its string form, so what appears
                        // depends on that type's ToString.
                        App.Logger.Log(LogType.INFO, "LiveSyncConnectServer Type: " + connectMessage.TicketClientIpAddress);

                        // UpdateClientIpAddress is a delegate that may have no subscriber; the
                        // null test avoids calling an empty delegate, and the value passed is the
                        // message's own ClientIpAddress rather than the ticket.
                        if (this.UpdateClientIpAddress != null)
                        {
                            this.UpdateClientIpAddress(connectMessage.ClientIpAddress);
                        }

                    }

                    // A client reporting an unknown OS is answered with an error and never reaches
                    // the allowed-client test or the switch; the platform saved above stays
                    // stored.
                    if (connectMessage.ClientOsType == Models.ClientOS.Unknown)
                    {
                        // The reply is the numeric error code followed by ": " and a fixed text;
                        // the return that follows leaves IsRecording unchanged and writes no SEND
                        // log entry.
                        await this.SendLiveSyncClientErrorMessage((int)Error.CODE_002_3_LIVESYNC_CLIENT_OS_NOT_SUPPORTED + ": " + "Het aantal actieve LiveSync BRIVEVIO clients is groter dan 3, verbinding wordt geweigerd.");
                        return;
                    }
                }

                // Starts empty; cases that never assign it (disconnect, wallet transaction
                // history, sales, weapon handout with an empty table) still reach the common send
                // with this empty string.
                var responseMessage = "";

                // The history request is recognised from the whole frame text and handled ahead of
                // the allowed-client test; only a successful file read returns early, every other
                // outcome falls through to that test and the switch.
                if (this.LastReceivedData.StartsWith("getHistoryShooterData#"))
                {
                    // Logs the routing key (the fixed prefix), not the requested id.
                    App.Logger.Log(LogType.INFO, "ConvertJsonMessage: " + messageType);

                    // Element 0 is the prefix itself, so three parts means exactly one id and one
                    // archive flag, as in "getHistoryShooterData#<guid>#true"; any other count
                    // skips this block without a reply.
                    var messageParts = this.LastReceivedData.Split("#");
                    if (messageParts.Length == 3) // id, archive, archiveId
                    {
                        var idPart = messageParts[1];
                        var archivePart = messageParts[2];

                        // Both values must parse, otherwise nothing is read; bool.TryParse accepts
                        // "true" and "false" in any letter case, and Guid.TryParse accepts the
                        // usual hyphenated and braced forms.
                        if (Guid.TryParse(idPart, out var id) &&
                            bool.TryParse(archivePart, out var archive))
                        {
                            // The archive flag chooses between two file name families; with
                            // archive true and id 0f8fad5b-d9cb-469f-a165-70867728950e the name is
                            // "shooter_data_app_0f8fad5b-d9cb-469f-a165-70867728950e.bck", since
                            // the Guid is written in its default hyphenated form.
                            var fileName = archive
                                ? "shooter_data_app_" + id + ".bck"
                                : "shooter_data_" + id + ".bck";

                            // The name has no directory, so File.Exists and the read resolve it
                            // against the process's current working directory.
                            if (File.Exists(fileName))
                            {
                                // A null result from ReadBckFile means nothing to send; execution
                                // then falls through to the allowed-client test.
                                var responseData = await this.ReadBckFile(fileName);

                                if (responseData != null)
                                {
                                    // The reply reuses '#' as separator between the fixed
                                    // "historyShooterData" tag and the file content.
                                    responseMessage = $"historyShooterData#{responseData}";
                                    // Sent directly rather than through the common send below, so
                                    // the return that follows skips the IsRecording reset and the
                                    // SEND log entry.
                                    await BrivevioMessageDispatcher.Instance.SendLiveSyncRawMessage(responseMessage);
                                    return;
                                }
                            }
                            else
                            {
                                // A missing file is only logged; the client gets no reply from
                                // this block.
                                App.Logger.Log(LogType.ERROR, "Bestand bestaat niet: " + fileName);
                            }
                        }
                    }
                }

                /*
                 * Controleer of de aangeboden identificatie van de LiveSync client in de
                 * LiveSync identificatie tabel voorkomt, zodat potentieel ongewenste LiveSync clients geen toegang krijgen.
                 * De LiveSync-client moet live blijven en niet vastlopen,
                 * maar de LiveSync client toegang tot de BRIVEVIO-app moet weigeren.
                 */
                if (ObservableLiveSyncViewModel.Instance.LiveSyncClientsAllowed.Any(e => e.Platform == connectMessage?.TicketClientIpAddress?.ClientPlatform &&
                                                                                                 e.HostName == connectMessage?.TicketClientIpAddress?.ClientHostName))
                {
                    // Case labels on a string must be compile-time constants, so the
                    // Core.BasicSettings members used here are string constants. Guarded pattern
                    // cases are tested in source order, so a type that starts with
                    // LiveSyncRequestClient is taken by the first case before any later constant
                    // case is compared.
                    switch (messageType)
                    {

                        // Matches by prefix, so any type text beginning with this constant gets
                        // the plain client acknowledgement and no data is processed.
                        case { } getFileData when getFileData.StartsWith(Core.BasicSettings.LiveSyncRequestClient):
                        {
                            // A plain acknowledgement; no state changes for this request.
                            responseMessage = Core.BasicSettings.LiveSyncResponseClient;
                            break;
                        }

                        // Reached only for an exact match that the prefix case above did not
                        // already take; the connect bookkeeping happened before the switch, so
                        // this only sends the acknowledgement.
                        case Core.BasicSettings.LiveSyncRequestClientConnect:
                        {
                            // The connect acknowledgement is sent through the common send below,
                            // which also clears IsRecording.
                            responseMessage = Core.BasicSettings.LiveSyncResponseClientConnect;
                            break;
                        }

                        // With no ReceiveMessage subscriber the case ends at once, and the common
                        // send below then sends an empty message.
                        case { } connectDisconnectDataStart when connectDisconnectDataStart.StartsWith("disconnectClient"):
                        {
                            // ReceiveMessage is an optional delegate; calling it while empty would
                            // throw, hence the test.
                            if (this.ReceiveMessage == null)
                            {
                                break;
                            }
                            // The subscriber receives only the payload part after the first '#'.
                            this.ReceiveMessage(splittedData[1]);
                            // After the quit message the break still reaches the common send
                            // below, so the client also receives an empty message.
                            await BrivevioMessageDispatcher.Instance.SendLiveSyncRawMessage("BRIVEVIO-app;quit");
                            break;
                        }

                        // Matches by prefix on the routing key, which for
                        // "getFileData#activationId" is just "getFileData".
                        case { } getFileData when getFileData.StartsWith("getFileData"): // Formaat getFileData#activationId
                        {
                            // The whole original frame, prefix and activation id together, is
                            // passed to SendFile; .Result blocks this thread until SendFile
                            // completes and wraps any failure in an AggregateException that the
                            // outer catch reports.
                            responseMessage = LiveSync.SendFile(Core.BasicSettings.LiveSyncSendfileTypeAllFiles,
                                                                null, String.Empty, this.LastReceivedData, String.Empty).Result;
                            break;
                        }

                        // Another fixed acknowledgement pair; nothing is read from the payload.
                        case Core.BasicSettings.LiveSyncRequestClientCheckSound:
                        {
                            responseMessage = Core.BasicSettings.LiveSyncResponseClientCheckSound;
                            break;
                        }

                        // ShooterData
                        case Core.BasicSettings.LiveSyncTypeShooterData:
                        {
                            // "{}" marks a frame with no shooter data; the update is skipped but
                            // the acknowledgement is still sent.
                            if (splittedData[1] != "{}")
                            {
                                // The lookup key is element 0 of the split frame; a null result
                                // leaves both the shooter data and the cache untouched.
                                var shooterDataModel = await DataAccess.SelectShooterDataFile(Convert.ToString(splittedData[0]));
                                if (shooterDataModel != null)
                                {
                                    // The raw payload is cached under one fixed key, so each newer
                                    // shooter frame replaces the previous one in the cache.
                                    this.UpdateShooterData(shooterDataModel);
                                    await ShooterDataCache.SetDataAsync($"LiveSyncTypeShooterData", splittedData[1]);
                                }
                                else
                                {
                                    // The missing-record case is only logged; the client still
                                    // gets the normal acknowledgement.
                                    LogEntries.AddEntry(LogType.ERROR, "Lid bestaat niet: " + splittedData[0]);
                                }
                            }

                            // Sent on every path through this case, whether the data was applied,
                            // skipped as "{}" or missing locally.
                            responseMessage = Core.BasicSettings.LiveSyncResponseShooterData;
                            break;
                        }

                        // Attendance
                        case Core.BasicSettings.LiveSyncTypeAttendanceData:
                        {
                            // First attempt reads only element 1; when the JSON held a '#', this
                            // element is cut short and the rebuilt payload below replaces the
                            // result.
                            Attendance attendance = await DbConvert.ConvertJsonToObject<Attendance>("LiveSyncTypeAttendanceData", splittedData[1]);

                            // Als splittedData.Length meer dan 2 elementen heeft,
                            // dan betekent dit dat er afhankelijk van het SPLITTEKEN # een "overflow" is opgetreden.
                            // In het verzoek van Attendance-status wijzigen verwacht CheckinOut() een datum succesvol te kunnen lezen van de json van het attendancemodel.
                            // Omdat er een "overflow" op # optreedt, is de datum ontoegankelijk geworden.
                            if (splittedData.Length > 2)
                            {
                                // More than two elements means the payload contained '#'. The join
                                // below rebuilds it: for parts [T, "{\"n\":\"a", "b\"}"] it joins
                                // elements 1 to 2 with '#' into "{\"n\":\"a#b\"}", the original
                                // JSON.
                                var lastReceivedData = LastReceivedData;
                                // Every '#' in the stored frame becomes '%', so
                                // "T#{\"a\":\"x#y\"}" is kept as "T%{\"a\":\"x%y\"}".
                                var newData = lastReceivedData.Replace("#", "%");
                                LastReceivedData = newData;

                                // Omzetten Date-object naar DateTimeLocal.
                                attendance = await DbConvert.ConvertJsonToObject<Attendance>("LiveSyncTypeStopMessage", string.Join("#", splittedData, 1, splittedData.Length - 1));
                                // Only this rebuilt path shifts Date to local time; ToLocalTime
                                // treats values of Kind Unspecified as UTC and leaves Kind Local
                                // unchanged, and a null Date stays null.
                                attendance.Date = attendance.Date?.ToLocalTime();
                            }

                            // One file per calendar day, named with Utils.DateFormatShort;
                            // Date.Value throws InvalidOperationException when Date is null, and a
                            // null attendance throws as well, both ending in the catch.
                            var expectedFileName = $"attendance_{attendance.Date.Value.ToString(Utils.DateFormatShort)}.bck";
                            // The default collection carries only the day's date and is used when
                            // no file exists for that day yet.
                            var attendances = new Attendance { Date = attendance.Date };

                            // When the day file exists it replaces the default, so the incoming
                            // record is merged into the records already stored for that day.
                            if (File.Exists(expectedFileName))
                            {
                                attendances = await DbConvert.ConvertJsonFileToObject<Attendance>("LiveSyncTypeAttendance", expectedFileName);
                            }

                            // Only a record with a ShooterId can replace an earlier one; records
                            // without one are always appended, so they can accumulate.
                            if (attendance.ShooterId.HasValue)
                            {
                                // List.Find returns the first match only; if the loaded list
                                // already held two entries for this shooter, one of them stays.
                                var attendanceItem = attendances.Items.Find(e => e.ShooterId == attendance.ShooterId);
                                if (attendanceItem != null)
                                {
                                    // Removing and re-adding puts the shooter's newest record at
                                    // the end of the list.
                                    attendances.Items.Remove(attendanceItem);
                                }
                            }

                            // The incoming record is appended whether it replaced an entry or is
                            // new.
                            attendances.Items.Add(attendance);

                            // Omzetten naar UTC DateTime.
                            attendances.Date = attendances.Date?.ToUniversalTime();
                            // Converts every item, including those loaded from the file;
                            // ToUniversalTime leaves Kind Utc unchanged and treats Kind
                            // Unspecified as local time.
                            attendances.Items.ForEach((a) => a.Date = a.Date?.ToUniversalTime());

                            // The write is not awaited: the acknowledgement below is sent without
                            // waiting for it, and any failure inside that task is not seen by this
                            // method's catch.
                            _ = Core.DataAccess.InsertOrReplaceAttendances(attendances);

                            // Sent for every attendance frame that got this far, without echoing
                            // data back.
                            responseMessage = Core.BasicSettings.LiveSyncResponseAttendanceData;
                            break;
                        }

                        // WeaponCategories
                        case Core.BasicSettings.LiveSyncTypeWeaponCategories:
                        {
                            // A null result, for instance from an empty payload, skips both the
                            // update and the table export.
                            var weaponCategory = await DbConvert.ConvertJsonToObject<WeaponCategory>("LiveSyncTypeWeaponCategories", splittedData[1]);
                            if (weaponCategory != null)
                            {
                                // The update method applies the category to local storage before
                                // the table is read back, so the reply already contains the
                                // change.
                                this.UpdateWeaponCategories(weaponCategory);

                                // The result is a string despite the method name; it is appended
                                // straight after the response constant with no separator added
                                // here.
                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeWeaponCategories");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseWeaponCategories}{responseData}";
                                    // This break leaves the switch, skipping the bare-constant
                                    // fallback below.
                                    break;
                                }
                            }

                            // Fallback when deserialization or export yields null: the client gets
                            // only the response constant.
                            responseMessage = Core.BasicSettings.LiveSyncResponseWeaponCategories;
                            break;
                        }

                        // Calibers
                        case Core.BasicSettings.LiveSyncTypeCalibers:
                        {
                            // Same pattern as the category case: deserialize, update, reply with
                            // constant plus the full table.
                            var caliber = await DbConvert.ConvertJsonToObject<Caliber>("LiveSyncTypeCalibers", splittedData[1]);
                            if (caliber != null)
                            {
                                // Applied before the export so the returned table includes this
                                // caliber.
                                this.UpdateCalibers(caliber);

                                // The full caliber table is returned, not just the changed entry.
                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeCalibers");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseCalibers}{responseData}";
                                    break;
                                }
                            }

                            // Reached when the payload or the export was null.
                            responseMessage = Core.BasicSettings.LiveSyncResponseCalibers;
                            break;
                        }

                        // Weapon
                        case Core.BasicSettings.LiveSyncTypeWeapons:
                        {
                            // The payload wraps the changed weapon; a null ChangedWeapon makes the
                            // lookup below throw into the catch.
                            var weapon = await DbConvert.ConvertJsonToObject<SaveWeaponResponse>("LiveSyncTypeWeapons", splittedData[1]);
                            if (weapon != null)
                            {
                                // The whole weapon collection is loaded so it can be changed and
                                // written back in one call.
                                var weapons = await Core.DataAccess.SelectWeapons();

                                // Weapons are matched on Id; a weapon with a new Id is appended
                                // below.
                                var existingWeapon = weapons.Items.FirstOrDefault(e => e.Id == weapon.ChangedWeapon.Id);
                                if (existingWeapon != null)
                                {
                                    // Fields are copied onto the existing object rather than
                                    // replacing it, so the list keeps the same instance and its
                                    // position; every field listed here takes the incoming value,
                                    // including nulls.
                                    existingWeapon.Id = weapon.ChangedWeapon.Id;
                                    existingWeapon.CreatedOn = weapon.ChangedWeapon.CreatedOn;
                                    existingWeapon.ShooterId = weapon.ChangedWeapon.ShooterId;
                                    existingWeapon.WeaponId = weapon.ChangedWeapon.WeaponId;
                                    existingWeapon.WeaponCategory = weapon.ChangedWeapon.WeaponCategory;
                                    existingWeapon.WeaponModel = weapon.ChangedWeapon.WeaponModel;
                                    existingWeapon.Caliber = weapon.ChangedWeapon.Caliber;
                                    existingWeapon.BreachSystem = weapon.ChangedWeapon.BreachSystem;
                                    existingWeapon.Holders = weapon.ChangedWeapon.Holders;

                                    existingWeapon.Photo = weapon.ChangedWeapon.Photo;
                                    existingWeapon.PhotoMimeType = weapon.ChangedWeapon.PhotoMimeType;
                                    existingWeapon.PhotoFileName = weapon.ChangedWeapon.PhotoFileName;

                                    existingWeapon.InsuranceValue = weapon.ChangedWeapon.InsuranceValue;
                                    existingWeapon.InsurancePremium = weapon.ChangedWeapon.InsurancePremium;
                                    existingWeapon.CalculatedInsurancePremium = weapon.ChangedWeapon.CalculatedInsurancePremium;

                                    existingWeapon.CanBeChecked = weapon.ChangedWeapon.CanBeChecked;
                                    existingWeapon.CanBeStickerd = weapon.ChangedWeapon.CanBeStickerd;
                                    existingWeapon.AllowContractor = weapon.ChangedWeapon.AllowContractor;

                                    existingWeapon.ExpirationDate = weapon.ChangedWeapon.ExpirationDate;
                                    existingWeapon.Seized = weapon.ChangedWeapon.Seized;
                                    existingWeapon.BarcodeNo = weapon.ChangedWeapon.BarcodeNo;
                                    existingWeapon.LicenseCode = weapon.ChangedWeapon.LicenseCode;
                                    existingWeapon.SerialNumber = weapon.ChangedWeapon.SerialNumber;
                                    existingWeapon.PendingApproval = weapon.ChangedWeapon.PendingApproval;
                                }
                                else
                                {
                                    // A weapon with an unknown Id is appended to the end of the
                                    // list.
                                    weapons.Items.Add(weapon.ChangedWeapon);
                                }                                

                                // Delays every weapon reply by at least half a second before the
                                // write.
                                await Task.Delay(500);

                                // The whole collection is written back, including the changed or
                                // added weapon.
                                await DataAccess.InsertOrReplaceWeapons(weapons);

                                // Roep shooterDataCache aan om de cache te maken,
                                // tijdens LiveSync is het antwoord (weapons message) beslissend en moet er snel geantwoord worden
                                // anders melden we pas mis!
                                var cache = DataAccess.SelectShooterDataFile(weapon.ChangedWeapon.ShooterId.ToString()).Result;

                                // The blocking lookup just above reads the record of the weapon's
                                // owner so the shooter cache is refreshed before the reply.
                                ShooterDataCache.UpdateShooterDataCache(cache);

                                // The reply carries the complete weapon table after the write.
                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeWeapons");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseWeapons}{responseData}";
                                    break;
                                }
                            }

                            // Reached when the payload was null or the export returned null.
                            responseMessage = Core.BasicSettings.LiveSyncResponseWeapons;
                            break;

                        }
                        // AmmunitionCategories
                        case Core.BasicSettings.LiveSyncTypeAmmunitionCategories:
                        {
                            // Same pattern as the other type tables.
                            var ammunitionCategory = await DbConvert.ConvertJsonToObject<AmmunitionCategories>("LiveSyncTypeAmmunitionCategories", splittedData[1]);
                            if (ammunitionCategory != null)
                            {
                                // Applied first so the exported table reflects the new category.
                                this.UpdateAmmunitionCategories(ammunitionCategory);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeAmmunitionCategories");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseAmmunitionCategories}{responseData}";
                                    break;
                                }
                            }
                            // Fallback reply when nothing was applied or exported.
                            responseMessage = Core.BasicSettings.LiveSyncResponseAmmunitionCategories;

                            break;
                        }

                        // Ammunition
                        case Core.BasicSettings.LiveSyncTypeAmmunition:
                        {
                            // A null payload skips straight to the bare-constant reply.
                            var ammunition = await DbConvert.ConvertJsonToObject<Ammunition>("LiveSyncTypeAmmunition", splittedData[1]);
                            if (ammunition != null)
                            {
                                // The whole ammunition collection is loaded so it can be edited
                                // and written back in one call.
                                var ammunitions = await Core.DataAccess.SelectAmmunitions();

                                // Ammunition is matched on CreatedOn, not on Id; with two items
                                // sharing that timestamp, only the first is updated.
                                var existingAmmunition = ammunitions.Items.FirstOrDefault(item => item.CreatedOn == ammunition.CreatedOn);

                                if (existingAmmunition != null)
                                {
                                    // Id is copied from the incoming record too, so a match by
                                    // timestamp can change the stored Id.
                                    existingAmmunition.Id = ammunition.Id;
                                    existingAmmunition.ShooterId = ammunition.ShooterId;

                                    existingAmmunition.AmmunitionCategory = ammunition.AmmunitionCategory;
                                    existingAmmunition.AmmunitionModel = ammunition.AmmunitionModel;

                                    existingAmmunition.Photo = ammunition.Photo;
                                    existingAmmunition.PhotoMimeType = ammunition.PhotoMimeType;
                                    existingAmmunition.PhotoFileName = ammunition.PhotoFileName;

                                    existingAmmunition.Locked = ammunition.Locked;
                                    existingAmmunition.Nature = ammunition.Nature;

                                    existingAmmunition.CreatedOn = ammunition.CreatedOn;
                                    existingAmmunition.ExpireOn = ammunition.ExpireOn;
                                    existingAmmunition.OnHandWeight = ammunition.OnHandWeight;
                                }
                                else
                                {
                                    // No item with that timestamp means a new entry appended at
                                    // the end.
                                    ammunitions.Items.Add(ammunition);
                                }

                                // The full collection is written back, awaited before the export
                                // so the reply includes this change.
                                await DataAccess.InsertOrReplaceAmmunition(ammunitions);

                                // The reply lists every ammunition item after the write.
                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeAmmunition");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseAmmunitions}{responseData}";
                                    break;
                                }
                            }

                            // Bare constant when the payload or the export was null.
                            responseMessage = Core.BasicSettings.LiveSyncResponseAmmunitions;
                            break;
                        }

                        // Targets (ScoreCards)
                        case Core.BasicSettings.LiveSyncTypeTargets:
                        {
                            // Targets have no Update… method here; the object goes straight to
                            // storage.
                            var targets = await DbConvert.ConvertJsonToObject<Target>("LiveSyncTypeTargets",splittedData[1]);
                            if (targets != null)
                            {
                                // Awaited, so the export below sees the new target.
                                await DataAccess.InsertOrReplaceTarget(targets);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeTargets");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseTargets}{responseData}";
                                    break;
                                }
                            }

                            // Bare constant when nothing was stored or exported.
                            responseMessage = Core.BasicSettings.LiveSyncResponseTargets;
                            break;
                        }

                        // Delete Weapon
                        case Core.BasicSettings.LiveSyncTypeWeaponsDelete:
                        {
                            // "{}" means nothing to delete; the acknowledgement is sent either
                            // way.
                            if (splittedData[1] != "{}")
                            {
                                // The payload text itself is the delete argument, not parsed JSON.
                                await DeleteWeapon(splittedData[1]);

                                // The same payload text is used as the shooter key for the cache
                                // refresh; .Result blocks until the record is read.
                                var cache = DataAccess.SelectShooterDataFile(splittedData[1]).Result;
                                ShooterDataCache.UpdateShooterDataCache(cache);
                            }
                            // Constant reply with no table attached.
                            responseMessage = Core.BasicSettings.LiveSyncResponseWeaponsDelete;
                            break;
                        }

                        // Wallet transaction history
                        case { } addedWalletTransactionHistory when addedWalletTransactionHistory.StartsWith(Core.BasicSettings.LiveSyncTypeWalletTransactionHistoryAdded):
                        {
                            // Matched by prefix; the payload is a JSON list of transactions.
                            var newTransactions = await DbConvert.ConvertJsonToObject<List<WalletTransactionHistory>>(Core.BasicSettings.LiveSyncTypeWalletTransactionHistoryAdded, splittedData[1]);
                            // The list is stored before subscribers are told.
                            await DataAccess.InsertOrReplaceWalletTransactionHistory(newTransactions);

                            // Optional event; no response constant is set, so the common send
                            // below transmits an empty message.
                            if (this.WalletTransactionHistoryAdded != null)
                            {
                                this.WalletTransactionHistoryAdded(newTransactions);
                            }
                            break;
                        }

                        // Sales history
                        case Core.BasicSettings.LiveSyncTypeSalesAdded:
                        {
                            // One sales record per frame, stored before the event is raised.
                            var salesHistory = await DbConvert.ConvertJsonToObject<SalesDataHistory>(Core.BasicSettings.LiveSyncTypeSalesAdded, splittedData[1]);
                            await Core.DataAccess.InsertOrReplaceSalesDataHistory(salesHistory);

                            // Optional event; as with the wallet transactions, the client receives
                            // an empty message.
                            if (this.SalesReceiptCreated != null)
                            {
                                this.SalesReceiptCreated(salesHistory);
                            }
                            break;
                        }

                        // AttendanceHistory
                        case Core.BasicSettings.LiveSyncTypeAttendanceHistoryData:
                        {
                            // No null check before storing the deserialized history.
                            var attendanceHistories = await DbConvert.ConvertJsonToObject<AttendanceHistory>("LiveSyncTypeAttendanceHistoryData", splittedData[1]);
                            await Core.DataAccess.InsertOrReplaceAttendanceHistory(attendanceHistories);

                            // Answers with the generic client acknowledgement rather than a
                            // history-specific constant.
                            responseMessage = Core.BasicSettings.LiveSyncResponseClient;
                            break;
                        }

                        // CaliberTypes
                        case Core.BasicSettings.LiveSyncTypeCaliberTypes:
                        {
                            // Same deserialize, update, export pattern.
                            var caliberType = await DbConvert.ConvertJsonToObject<CaliberTypes>("LiveSyncTypeCaliberTypes", splittedData[1]);
                            if (caliberType != null)
                            {
                                // Updated before export so the reply lists this caliber type.
                                this.UpdateCaliberTypes(caliberType);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeCaliberTypes");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseCaliberTypes}{responseData}";
                                    break;
                                }
                            }

                            // Bare constant when the payload or export was null.
                            responseMessage = Core.BasicSettings.LiveSyncResponseCaliberTypes;
                            break;
                        }

                        // WeaponTypes
                        case Core.BasicSettings.LiveSyncTypeWeaponTypes:
                        {
                            // Same pattern for weapon types.
                            var weaponTypes = await DbConvert.ConvertJsonToObject<WeaponTypes>("LiveSyncTypeWeaponTypes", splittedData[1]);
                            if (weaponTypes != null)
                            {
                                // Applied before the export.
                                this.UpdateWeaponTypes(weaponTypes);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeWeaponTypes");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseWeaponTypes}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseWeaponTypes;
                            break;
                        }

                        // AttendanceStatusTypes
                        case Core.BasicSettings.LiveSyncTypeAttendanceStatusTypes:
                        {
                            // Same pattern for attendance status types.
                            var attendanceStatusTypes = await DbConvert.ConvertJsonToObject<AttendanceStatusType>("LiveSyncTypeAttendanceStatusTypes", splittedData[1]);
                            if (attendanceStatusTypes != null)
                            {
                                // Applied before the export.
                                this.UpdateAttendanceStatusTypes(attendanceStatusTypes);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeAttendanceStatusTypes");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseAttendanceStatusTypes}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseAttendanceStatusTypes;
                            break;
                        }

                        // MemberCategories
                        case Core.BasicSettings.LiveSyncTypeMemberCategories:
                        {
                            // Same pattern for member categories.
                            var memberCategories = await DbConvert.ConvertJsonToObject<MemberCategories>("LiveSyncTypeMemberCategories", splittedData[1]);
                            if (memberCategories != null)
                            {
                                // Applied before the export.
                                this.UpdateMemberCategories(memberCategories);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeMemberCategories");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseMemberCategories}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseMemberCategories;
                            break;
                        }

                        // UserRoles
                        case Core.BasicSettings.LiveSyncTypeUserRoles:
                        {
                            // Same pattern for user roles.
                            var userRoles = await DbConvert.ConvertJsonToObject<UserRoles>("LiveSyncTypeUserRoles", splittedData[1]);
                            if (userRoles != null)
                            {
                                // Applied before the export.
                                this.UpdateUserRoles(userRoles);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeUserRoles");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseUserRoles}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseUserRoles;
                            break;
                        }

                        //CanteenItems
                        case Core.BasicSettings.LiveSyncTypeCanteenItems:
                        {
                            // Same pattern for canteen items.
                            var canteenItems = await DbConvert.ConvertJsonToObject<CanteenItems>("LiveSyncTypeCanteenItems", splittedData[1]);
                            if (canteenItems != null)
                            {
                                // Applied before the export.
                                this.UpdateCanteenItems(canteenItems);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeCanteenItems");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseCanteenItems}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseCanteenItems;
                            break;
                        }


                        // Wallet
                        case Core.BasicSettings.LiveSyncTypeWallet:
                        {
                            // Unlike most cases, the export below runs even when this
                            // deserialization yields null.
                            var wallet = await DbConvert.ConvertJsonToObject<Wallet>("LiveSyncTypeWallet", splittedData[1]);
                            if (wallet != null)
                            {
                                // Logs the incoming wallet and member signatures so they can be
                                // compared with the outgoing ones logged below.
                                App.Logger.Log(LogType.INFO, "Ontvangen jWallet-md5: " + wallet.Signature);
                                App.Logger.Log(LogType.INFO, "Ontvangen Lid-md5: " + wallet.ShooterSignature);
                                // Awaited so the exported wallet table includes this update.
                                await Core.UpdateWallet(wallet);
                            }

                            // Exported regardless of whether a wallet arrived, so a null payload
                            // still returns the current table.
                            var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeWallet");
                            if (responseData != null)
                            {
                                responseMessage = $"{Core.BasicSettings.LiveSyncResponseWallet}{responseData}";
                                // The null-conditional access keeps logging from throwing when no
                                // wallet was received.
                                App.Logger.Log(LogType.INFO, "Uitgaand jWallet-md5: " + wallet?.Signature);
                                App.Logger.Log(LogType.INFO, "Uitgaand Lid-md5: " + wallet?.ShooterSignature);
                                break;
                            }

                            // Bare constant when the export returned null.
                            responseMessage = Core.BasicSettings.LiveSyncResponseWallet;
                            break;
                        }
                        // Same pattern for the introducee register.
                        case Core.BasicSettings.LiveSyncTypeIntroduceeRegister:
                        {
                            // A null result skips the update and export.
                            var introduceeRegister = await DbConvert.ConvertJsonToObject<IntroduceeRegister>("LiveSyncTypeIntroduceeRegister", splittedData[1]);
                            if (introduceeRegister != null)
                            {
                                // Applied before the export so the reply includes the new entry.
                                this.UpdateIntroduceeRegister(introduceeRegister);

                                // The full register is returned.
                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeIntroduceeRegister");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseIntroduceeRegister}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseIntroduceeRegister;
                            break;
                        }
                        // Handout history is grouped per shooter; the payload carries one group.
                        case Core.BasicSettings.LiveSyncTypeWeaponHandoutHistory:
                        {
                            // No null check follows, so a null result throws at the lookup below
                            // and ends in the catch.
                            var resultWeaponHandout = await DbConvert.ConvertJsonToObject<SaveWeaponHandoutHistoryResponse>("LiveSyncTypeWeaponHandoutHistory", splittedData[1]);

                            var weaponHandouts = await DataAccess.SelectWeaponHandoutHistoryGroups();
                            // Groups are matched by ShooterId; at most one group per shooter is
                            // updated.
                            var existingWeaponHandouts = weaponHandouts.Items.FirstOrDefault(e => e.ShooterId == resultWeaponHandout.ShooterId);

                            if (existingWeaponHandouts != null)
                            {
                                existingWeaponHandouts.ShooterId = resultWeaponHandout.ShooterId;
                                // The id list is replaced as a whole, not merged with the stored
                                // one.
                                existingWeaponHandouts.WeaponHandoutHistoryIds = resultWeaponHandout.WeaponHandoutHistoryIds;
                            }
                            else
                            {
                                // A shooter without a group gets a new one appended.
                                weaponHandouts.Items.Add(resultWeaponHandout);
                            }

                            // Not awaited: the export and reply below run without waiting for this
                            // write, and its failures do not reach this method's catch.
                            _ = Core.DataAccess.InsertOrReplaceWeaponHandoutHistoryGroups(weaponHandouts);

                            // Exports under a different table key and without update time,
                            // checksum or signature, unlike the other replies.
                            var data = await DbConvert.GetAllDataToBytes($"WeaponHandoutHistoryGroups2",
                                includeLastUpdateTime: false, includeChecksum: false, includeSignature: false);

                            // An empty table "{}" leaves the response empty, so the client
                            // receives an empty message.
                            if (data != "{}")
                            {
                                responseMessage = $"{Core.BasicSettings.LiveSyncResponseWeaponHandoutHistory}{data}";
                            }

                            break;
                        }

                        // Same deserialize, update, export pattern for this type table.
                        case Core.BasicSettings.LiveSyncTypeSytarexTypes:
                        {
                            var sytarexTypes = await DbConvert.ConvertJsonToObject<SytarexTypes>("LiveSyncTypeSytarexTypes", splittedData[1]);
                            if (sytarexTypes != null)
                            {
                                // Applied before the export.
                                this.UpdateSytarexTypes(sytarexTypes);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeSytarexTypes");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseSytarexTypes}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseSytarexTypes;
                            break;
                        }
                        // Results are stored through DataAccess directly rather than an Update…
                        // method.
                        case Core.BasicSettings.LiveSyncTypeSytarexResults:
                        {
                            var sytarexResults = await DbConvert.ConvertJsonToObject<SytarexResults>("LiveSyncTypeSytarexResults", splittedData[1]);
                            if (sytarexResults != null)
                            {
                                // The write is awaited so the export sees it.
                                await DataAccess.InsertOrUpdateSytarexResults(sytarexResults, overwrite: false);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeSytarexResults");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseSytarexResults}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseSytarexResults;
                            break;
                        }
                        // Cards follow the same direct-storage path as the results above.
                        case Core.BasicSettings.LiveSyncTypeSytarexCards:
                        {
                            var sytarexCard = await DbConvert.ConvertJsonToObject<SytarexCards>("LiveSyncTypeSytarexCards", splittedData[1]);
                            if (sytarexCard != null)
                            {
                                // Awaited before the export.
                                await DataAccess.InsertOrUpdateSytarexCards(sytarexCard, overwrite: false);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeSytarexCards");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseSytarexCards}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseSytarexCards;
                            break;
                        }

                        // Same pattern for user tag types.
                        case Core.BasicSettings.LiveSyncTypeUserTagTypes:
                        {
                            var userTagTypes = await DbConvert.ConvertJsonToObject<UserTagTypes>("LiveSyncTypeUserTagTypes", splittedData[1]);
                            if (userTagTypes != null)
                            {
                                // Applied before the export.
                                this.UpdateUserTagTypes(userTagTypes);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeUserTagTypes");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseUserTagTypes}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseUserTagTypes;
                            break;
                        }

                        // Same pattern, but the update here is awaited.
                        case Core.BasicSettings.LiveSyncTypeUserTags:
                        {
                            var userTags = await DbConvert.ConvertJsonToObject<UserTags>("LiveSyncTypeUserTags", splittedData[1]);
                            if (userTags != null)
                            {
                                // Awaited so the export reflects the new tags.
                                await this.UpdateUserTags(userTags);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeUserTags");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseUserTags}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseUserTags;
                            break;
                        }

                        // Same awaited-update pattern for settings.
                        case Core.BasicSettings.LiveSyncTypeSettings:
                        {
                            var setting = await DbConvert.ConvertJsonToObject<Setting>("LiveSyncTypeSettings", splittedData[1]);
                            if (setting != null)
                            {
                                // Awaited so the exported settings include this change.
                                await this.UpdateSettings(setting);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeSettings");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseSettings}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseSettings;
                            break;
                        }

                        // User settings also feed the shared transfer cache below.
                        case Core.BasicSettings.LiveSyncTypeUserSettings:
                        {
                            var userSettings = await DbConvert.ConvertJsonToObject<UserSettings>("LiveSyncTypeUserSettings", splittedData[1]);
                            if (userSettings != null)
                            {
                                // Awaited before the export.
                                await this.UpdateUserSettings(userSettings);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeUserSettings");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseUserSettings}{responseData}";

                                    // The transfer cache is refreshed only on this
                                    // successful-export path; when the export returns null, the
                                    // settings are stored but the cache keeps its old values.
                                    TransferCache.Instance.IsCameraCaptureEnabled = userSettings.IsCameraCaptureEnabled;
                                    TransferCache.Instance.MaxShootersAtRange = userSettings.MaxShootersAtRange;
                                    TransferCache.Instance.ShowBodyTTemperature = userSettings.ShowBodyTTemperature;
                                    TransferCache.Instance.ShowDailyVerificationButton = userSettings.ShowDailyVerificationButton;
                                    TransferCache.Instance.ShowTrainingSection = userSettings.ShowTrainingSection;
                                    break;
                                }
                            }

                            // Fallback reply, reached without touching the transfer cache.
                            responseMessage = Core.BasicSettings.LiveSyncResponseUserSettings;
                            break;
                        }

                        // Clearing needs a login name; without one nothing is cleared and only the
                        // bare constant is sent.
                        case Core.BasicSettings.LiveSyncTypeClearAccessHistory:
                        {
                            var clearAccessHistoryResponse = await DbConvert.ConvertJsonToObject<ClearAccessHistoryResponse>("LiveSyncTypeClearAccessHistory", splittedData[1]);
                            // Both null and empty names are rejected here.
                            if (clearAccessHistoryResponse is not null &&
                                !string.IsNullOrEmpty(clearAccessHistoryResponse.UserLoginName))
                            {
                                // Awaited so the exported history below already reflects the
                                // clearing.
                                await this.ClearAccessHistory(clearAccessHistoryResponse.UserLoginName);

                                var responseData = await DbConvert.GetAllDataToBytes("LiveSyncTypeClearAccessHistory");
                                if (responseData != null)
                                {
                                    responseMessage = $"{Core.BasicSettings.LiveSyncResponseClearAccessHistory}{responseData}";
                                    break;
                                }
                            }

                            // Fallback reply.
                            responseMessage = Core.BasicSettings.LiveSyncResponseClearAccessHistory;
                            break;
                        }

                        // Uses LiveSyncHelper rather than DbConvert to read the report request.
                        case Core.BasicSettings.LiveSyncRequestPrintReport:
                        {
                            var requestGenerateReport =
                                await LiveSyncHelper.ConvertJsonToObject<RequestGenerateReport>(
                                    Core.BasicSettings.LiveSyncRequestPrintReport,
                                    splittedData[1]);

                            // A null request gets a failure text appended to the print-report
                            // constant.
                            if (requestGenerateReport is not null)
                            {
                                // Stays null for report types without a case, and for
                                // InventoryTransferList, which does nothing.
                                PdfResult pdfResult = null;

                                // Each report type calls a different PrintManager method with the
                                // request fields it needs.
                                switch (requestGenerateReport.ReportItemType)
                                {
                                    // Leaves pdfResult null, so the reply below is the
                                    // print-report constant followed by an empty string.
                                    case ReportItemType.InventoryTransferList:
                                        {
                                            break;
                                        }

                                    case ReportItemType.IncomeMemberAllList:
                                    {
                                        // Income list for the date range, optionally also as a
                                        // print receipt.
                                        pdfResult = PrintManager.PrintIncomeMemberAllList(requestGenerateReport.FromDate, requestGenerateReport.UntilDate, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }

                                    case ReportItemType.IncomeMemberAllSaldoList:
                                    {
                                        // The balance list takes only the start date.
                                        pdfResult = PrintManager.PrintIncomeMemberAllSaldoList(requestGenerateReport.FromDate, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }

                                    case ReportItemType.IncomeMemberAll:
                                    {
                                        // Full income report for the date range.
                                        pdfResult = PrintManager.PrintIncomeMemberAll(requestGenerateReport.FromDate, requestGenerateReport.UntilDate, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }

                                    case ReportItemType.IncomeMemberGroup:
                                    {
                                        // Group report filtered by shooter category, with ordering
                                        // and display options from the request.
                                        pdfResult = PrintManager.PrintIncomeMemberGroup(requestGenerateReport.FromDate, requestGenerateReport.UntilDate, requestGenerateReport.ShooterCategoryTypeId,
                                                                                        requestGenerateReport.OrderByAddr, requestGenerateReport.ShowSaldo, requestGenerateReport.ShowCrMutate, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }
                                    case ReportItemType.IncomeMemberGroupSaldoList:
                                    {
                                        // Group balance list by shooter category.
                                        pdfResult = PrintManager.PrintIncomeMemberGroupSaldoList(requestGenerateReport.ShooterCategoryTypeId, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }

                                    case ReportItemType.IncomeMemberExport:
                                    {
                                        // Exports to an xlsx file, returned in the same result
                                        // type as the PDF reports.
                                        pdfResult = PrintManager.ExportIncomeMemberToXlsx(requestGenerateReport.FromDate, requestGenerateReport.UntilDate);
                                        break;
                                    }

                                    case ReportItemType.PaymentCashbook:
                                    {
                                        // Cashbook for the date range.
                                        pdfResult = PrintManager.PrintPaymentCashbook(requestGenerateReport.FromDate, requestGenerateReport.UntilDate, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }

                                    case ReportItemType.ArchiveMemberList:
                                    {
                                        // Archive list, ordered by address when requested.
                                        pdfResult = PrintManager.PrintArchiveShooterList(requestGenerateReport.OrderByAddr, requestGenerateReport.CreatePrintBon);
                                        break;
                                    }
                                }

                                // Success means a result with an empty Exception text; a null
                                // result counts as failure.
                                if (pdfResult != null && string.IsNullOrEmpty(pdfResult.Exception))
                                {
                                    responseMessage = Core.BasicSettings.LiveSyncPrintReport;
                                    // The client is told the report is ready before the file is
                                    // uploaded.
                                    await BrivevioMessageDispatcher.Instance.SendLiveSyncPrintReport(responseMessage);
                                    // Only the file name is sent, with the directory stripped by
                                    // GetFileName, and the target platform is the one saved when
                                    // the client connected.
                                    UploadFile(null, null, System.IO.Path.GetFileName(pdfResult.UploadFile), "",
                                               Core.BasicSettings.ClientPlatform, Core.BasicSettings.LiveSyncSendfileTypeLiveSyncClient);

                                    // Returns without the common send, so IsRecording is not
                                    // cleared here and no SEND log entry is written.
                                    return;
                                }

                                // Concatenating null gives an empty string, so a null result
                                // yields just the constant, and a failed report yields the
                                // constant followed by the exception text.
                                responseMessage = Core.BasicSettings.LiveSyncPrintReport + pdfResult?.Exception;
                                break;
                            }
                            else
                            {
                                // Sent when the request payload could not be read.
                                responseMessage = Core.BasicSettings.LiveSyncPrintReport + "LiveSyncRequestPrintReport-bericht mislukt.";
                            }

                            break;
                        }

                        // Unknown types get no reply at all; IsRecording is cleared and the method
                        // ends without the SEND log.
                        default:
                        {
                            IsRecording = false;
                            return;
                        }
                    }

                    // Cleared on every normal path before the reply is sent.
                    IsRecording = false;
                    // Sends whatever the case set, including an empty string for cases that set
                    // nothing.
                    await BrivevioMessageDispatcher.Instance.SendLiveSyncRawMessage(responseMessage);
                }
                else
                {
                    // A sender not in the allowed list is refused outright once more than three
                    // clients are allowed.
                    if (ObservableLiveSyncViewModel.Instance.LiveSyncClientsAllowed.Count > 3)
                    {
                        await this.SendLiveSyncClientErrorMessage((int)Error.CODE_002_3_LIVESYNC_CLIENT_OS_NOT_SUPPORTED + ": " + "Het aantal geaccepteerde LiveSync clients is groter dan 3, verbinding wordt geweigerd.");
                        return;
                    }

                    // Checks whether the sender is at least among the connected clients, matching
                    // platform and host name the same way as the allowed-list test.
                    bool isLiveSyncConnectClient = ObservableLiveSyncViewModel.Instance.LiveSyncClientsConnected
                        .Any(e =>
                            e.Platform == connectMessage?.TicketClientIpAddress.ClientPlatform &&
                            e.HostName == connectMessage?.TicketClientIpAddress.ClientHostName);

                    // Neither allowed nor connected: refused with a longer message that includes
                    // the allowed-client count.
                    if (!isLiveSyncConnectClient)
                    {
                        // The extra true argument is passed through to
                        // SendLiveSyncClientErrorMessage.
                        await this.SendLiveSyncClientErrorMessage($"Het aantal actieve LiveSync BRIVEVIO clients is groter dan 3 of niet overeenkomstig, verbinding wordt geweigerd." +
                            $"\n\r\n\rNummer: {ObservableLiveSyncViewModel.Instance.LiveSyncClientsAllowed.Count} van de LiveSync clients zijn niet actief. Reset server.", true);
                        return;
                    }

                    // For Android clients the platform is logged, for others the host name,
                    // together with SignedTo.
                    App.Logger.Log(LogType.INFO, Error.CODE_002_2_LIVESYNC_CLIENT_OS_NOT_VERIFIED + ": " + "De LiveSync client wordt niet vertrouwd: " + (connectMessage.TicketClientIpAddress.ClientPlatform == Models.ClientOS.Android ? connectMessage.TicketClientIpAddress.ClientPlatform : connectMessage.TicketClientIpAddress.ClientHostName) + " / " + connectMessage.TicketClientIpAddress.SignedTo + ". Verbinding wordt geweigerd.");

                    // A connected but not allowed client is refused with the not-verified code.
                    await SendLiveSyncClientErrorMessage((int)Error.CODE_002_2_LIVESYNC_CLIENT_OS_NOT_VERIFIED + ": " + "De LiveSync client wordt niet vertrouwd.");
                }

                // Reached after a normal reply and after the not-verified refusal; in the refusal
                // case responseMessage is still empty.
                LogEntries.AddEntry(LogType.SEND, "Bericht naar LiveSync client verzonden: \n" + responseMessage);
            }
            else
            {
                // An empty frame is answered with the invalid-request code.
                await SendLiveSyncClientErrorMessage((int)Error.CODE_002_4_LIVESYNC_CLIENT_INVALID_REQUEST + ": " + "Een continu bericht wordt niet aanvaard.");
            }
        }
        catch (Exception exception)
        {
            // Every failure from parsing, storage or sending ends here and is reported under this
            // method's name.
            App.ProcessException(exception, "LiveSyncServer.ConvertJsonMessageToObject");

            // Cleared here too so a failed frame leaves IsRecording in the same state as a handled
            // one.
            IsRecording = false;
        }
    }
}
