/*
 * Handles one live-sync client request on the admin device. It runs the token check first. Then
 * the request's Data string picks a case that converts Content into a typed model, writes it
 * through _UsersRepository, _SalesRepository or _ISSFADataRepository, and replies on
 * _ResponseSocket with the caller's RequestID and AuthenticationToken echoed back. Most record
 * cases look the record up, save it when nothing with an Id is stored, otherwise update it, and
 * report the outcome. A normal finish publishes a summary on _ServerSocket and turns the labels
 * green. Early returns and caught exceptions skip that closing step.
 */
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Each await hands control back between UI label writes and socket sends, so a caller that
        /// awaits this task resumes only after any reply frame has gone out. The method writes the
        /// shared members RequestID, StatusText, HistoryText and LastRequestText. If two calls ran
        /// at the same time, each would overwrite the other's values, and the labels would show
        /// whichever request wrote last. Every reply it builds carries the incoming
        /// AuthenticationToken through the ClientServerRequestResponse constructor. Every reply
        /// except the rejection also carries the incoming RequestID, so the client can pair the
        /// reply with its request.
        /// </summary>
        private async Task HandleRequest(ClientServerRequest clientServerRequest)
        {
            // This text is set before the token check. A rejected request therefore leaves it on
            // screen, because the rejection path returns without touching the status again.
            UpdateStatus("Waiting for instructions...");
            
            // CheckTokenCapabilities gets no argument from clientServerRequest. Whatever decides
            // the result, a false return answers the request with a fixed rejection and stops
            // there. Nothing in the switch runs, no repository is touched, and the RequestID
            // member keeps the value an earlier request left in it.
            if (CheckTokenCapabilities() is false)
            {
                // The rejection reply echoes the sender's AuthenticationToken, but its RequestID
                // is the fixed text "Response_wrong_token" rather than the request's own id. The
                // explanation travels in Data, not Content, so a client has to check both
                // RequestID and Data to recognise it. When _ResponseSocket is null, nothing is
                // sent at all and the client gets no answer.
                if (_ResponseSocket != null)
                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                    {
                        RequestID = "Response_wrong_token",
                        Data = "Request rejected; client is sending the wrong communications token."
                    }));
                // Returning here bypasses the whole try block. That includes the closing frames on
                // _ServerSocket and the reset of the labels to a connected state.
                return;
            }

            // All work after the token check runs inside this try. An exception here ends in the
            // catch below, which sets a red error status and sends no reply to the client. Sources
            // include deserialising Content, a null member in the payload, an invalid cast, a
            // repository call or a socket send.
            try
            {
                // The current request's id is stored on the class before dispatch. It is assigned
                // even when Data matches no case, so it always reflects the last request that
                // passed the token check.
                RequestID = clientServerRequest.RequestID;
                // This default text is kept when Data matches no case, and also by any case that
                // never reassigns it. The closing step after the switch still sends it on
                // _ServerSocket and shows it in LastRequestText. The other cases replace it with a
                // one-line summary of who is changing what.
                string message = "Received empty request?";
                
                // Cases are chosen by an exact, case-sensitive string comparison on Data. A name
                // with different casing or extra whitespace matches nothing, gets no reply on
                // _ResponseSocket, and only publishes the default message. All case sections share
                // the switch block's scope, which is why a later section can reuse a variable name
                // declared in an earlier one.
                switch (clientServerRequest.Data)
                {
                        case "Request_SynchronizeShooter":
                            // Content is serialised back to JSON text and then deserialised as
                            // RequestLiveSyncClientConnect. This round trip turns whatever object
                            // Content holds after the outer message was read into the typed model.
                            // Most cases start the same way. A payload whose EditEvent or
                            // EditEvent.Shooter is missing makes the status line below throw,
                            // before any repository call.
                            Communication.Models.RequestLiveSyncClientConnect data = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize shooter {data.EditEvent.Shooter.ShooterDataModelID}";
                            // Orange marks a request as in progress. The closing step after the
                            // switch turns it light green. Paths that return early or hit the
                            // catch leave it orange or red.
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {data.EditEvent.Shooter.ShooterDataModelID} only syncing shooter (+ hand outs) because has been switched to wrong user or admin.";

                            // map starts empty and is handed to SynchronizeShooter together with
                            // the server socket's Identity bytes encoded as Base64 text. Whatever
                            // entries the call leaves in it are printed one per line and then
                            // returned to the client as Content. A call that adds nothing produces
                            // an empty JSON object in the reply.
                            var map = new Dictionary<Guid, string>();
                            var result = await _UsersRepository.SynchronizeShooter(data.EditEvent.Shooter, Convert.ToBase64String(_ServerSocket.Options.Identity), map);
                            Console.WriteLine(message);
                            foreach (var el in map)
                            {
                                // Each entry prints its Guid key next to its string value. For
                                // example, a key paired with "17" prints as "parent Guid <key> <->
                                // Id: 17".
                                Console.WriteLine($"Responded with: parent Guid {el.Key} <-> Id: {el.Value}");
                            }
                            // Unlike the other record cases, this reply's Content is the
                            // dictionary itself rather than a status word. The serialised reply
                            // therefore holds a JSON object mapping Guid strings to ids, which the
                            // client reads under the same RequestID it sent.
                            _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                            {
                                RequestID = clientServerRequest.RequestID,
                                Content = map,
                            }));
                            break;
                        case "Request_SynchronizeShooterAttendance":
                            // The attendance payload uses the same wrapper as the shooter case.
                            // The status line reads Attendance.Id from inside EditEvent.Shooter,
                            // so a shooter without an Attendance object throws here and ends in
                            // the catch.
                            Communication.Models.RequestLiveSyncClientConnect attendance = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize attendance {attendance.EditEvent.Shooter.Attendance.Id}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"{attendance.EditEvent.Shooter.FullName} (ID {attendance.EditEvent.Shooter.ShooterDataModelID}) only syncing shooter (+ hand outs) because has been switched to wrong user or admin.";

                            // SynchronizeAttendance receives the nested Attendance object as-is,
                            // plus the server identity as Base64 text. Its boolean result alone
                            // chooses between a "Failure" reply and a "Success" reply. No further
                            // detail about the outcome reaches the client.
                            if (!await _UsersRepository.SynchronizeAttendance(attendance.EditEvent.Shooter.Attendance, Convert.ToBase64String(_ServerSocket.Options.Identity)))
                            {
                                // On failure the client gets "Failure" and the method returns. The
                                // summary in message is neither printed nor sent on _ServerSocket,
                                // and the status text stays orange until the next request changes
                                // it.
                                if(_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"Failure"
                                    }));
                                Console.WriteLine($"Failed to synchronize attendance for {attendance.EditEvent.Shooter.FullName} to this admin device.");
                                return;
                            }

                            Console.WriteLine(message);
                            // On success the summary is printed first and the "Success" reply sent
                            // second. break then leads into the closing step, which publishes the
                            // same summary on _ServerSocket.
                            if (_ResponseSocket != null)
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = $"Success"
                                }));
                            break;
                        case "Request_AddOrUpdateAttendanceHistory":
                            Communication.Models.RequestLiveSyncClientConnect atth = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The id on the status line comes from the AttendanceHistory record's
                            // ShooterDataModelId, while the name comes from EditEvent.Shooter. The
                            // two values are read from different objects in the payload, and
                            // nothing here checks that they refer to the same person.
                            StatusText.Text = $"Add/update attendance history for Id {atth.EditEvent.AttendanceHistory.ShooterDataModelId} by {atth.EditEvent.Shooter.FullName}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"{atth.EditEvent.Shooter.FullName} (ID {atth.EditEvent.Shooter.ShooterDataModelID}) is updating his attendance history.";

                            // SynchronizeAttendanceHistoryEvent is always called with true as its
                            // second argument here, with no prior lookup. The sales case below
                            // passes false or true depending on whether the record is already
                            // stored. A false return sends "Failure" and returns before the
                            // closing step, as in the attendance case.
                            if (!await _SalesRepository.SynchronizeAttendanceHistoryEvent(atth.EditEvent.AttendanceHistory, true, Convert.ToBase64String(_ServerSocket.Options.Identity)))
                            {
                                if(_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"Failure"
                                    }));
                                Console.WriteLine($"Failed to add/update attendance history for {atth.EditEvent.Shooter.FullName} to this admin device.");
                                return;
                            }

                            Console.WriteLine(message);
                            if (_ResponseSocket != null)
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = $"Success"
                                }));
                            break;
                        case "Request_SaveWeapon":
                            Communication.Models.RequestLiveSyncClientConnect weapon = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize new weapon {weapon.EditEvent.Weapon.Make}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {weapon.EditEvent.Shooter.ShooterDataModelID} is adding a weapon for {weapon.EditEvent.Shooter.FullName}";

                            // This label goes into both the log line and the reply. It is declared
                            // in this section, but the weapon-handout section further down assigns
                            // and reads it too, because all switch sections share one scope.
                            var newOrUpdatedWeapon = "";
                            // The stored copy is looked up by the incoming weapon's ID. The
                            // returned wrapper's Success carries the found record, including its
                            // Id. Only whether Success and its Id are null matters below; none of
                            // the stored values are copied into the incoming object.
                            var existingWeaponRequest = await _UsersRepository.GetWeaponByID(weapon.EditEvent.Weapon.ID);
                            // A null Success, or a Success whose Id is null, counts as not stored
                            // and goes to WeaponSave. Anything else goes to WeaponUpdate with the
                            // same incoming object. Example: the lookup for ID 42 returns Success
                            // with Id 42, so WeaponUpdate runs, and if its response carries Id 42
                            // the reply reads "Updated existing weapon [42]".
                            SaveWeaponResponse weaponSaveResponse = 
                                (existingWeaponRequest.Success is null || existingWeaponRequest.Success.Id is null) ? 
                                    await _UsersRepository.WeaponSave(weapon.EditEvent.Weapon) 
                                    : await _UsersRepository.WeaponUpdate(weapon.EditEvent.Weapon);

                            // The save response leads to one of three outcomes. With no Success,
                            // the client gets "Save response null", the console shows the Error
                            // text, and the method returns before the closing step. A Success with
                            // a non-blank Error is logged with that text but answered exactly like
                            // a clean save. A Success without Error is logged and answered
                            // plainly.
                            if (weaponSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                // A null Error prints as empty brackets. The console then shows
                                // the summary, a line break and "Save response [] but unknown
                                // fault."
                                Console.WriteLine($"{message}\r\nSave response [{weaponSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(weaponSaveResponse.Error))
                            {
                                // Both remaining branches send the same reply text. A client
                                // cannot tell from Content whether the save came back with an
                                // Error; only the console log on this device records it.
                                newOrUpdatedWeapon = existingWeaponRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeapon} weapon defintion with ID {weaponSaveResponse.Success.Id}. Response claim no errors but there were [{weaponSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeapon} weapon [{weaponSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedWeapon = existingWeaponRequest.Success is null ? "Added" : "Updated existing";
                                // This is the clean path: one console line with the summary and
                                // the resulting Id, and a reply such as "Added weapon [5]" when
                                // the lookup found nothing and the save returned Id 5.
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeapon} weapon defintion with ID {weaponSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeapon} weapon [{weaponSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveWeaponCategory":
                            Communication.Models.RequestLiveSyncClientConnect weaponCategory = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize new weapon category {weaponCategory.EditEvent.WeaponCategory.Category}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {weaponCategory.EditEvent.Shooter.ShooterDataModelID} is adding a weapon category for {weaponCategory.EditEvent.Shooter.FullName}";

                            var newOrUpdatedWeaponCategory = "";
                            // This follows the weapon pattern, keyed by the category's ID. The
                            // same WeaponSave and WeaponUpdate names accept a WeaponCategory here,
                            // and the response is still a SaveWeaponResponse, so the outcome
                            // checks below read the same Success and Error members.
                            var existingWeaponCategoryRequest = await _UsersRepository.GetWeaponCategoryByID(weaponCategory.EditEvent.WeaponCategory.ID);
                            SaveWeaponResponse weaponSaveResponseCategory = 
                                (existingWeaponCategoryRequest.Success is null || existingWeaponCategoryRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(weaponCategory.EditEvent.WeaponCategory)
                                    : await _UsersRepository.WeaponUpdate(weaponCategory.EditEvent.WeaponCategory);

                            // The outcome texts mirror the weapon case, with "weapon category" in
                            // place of "weapon". For example, the reply is "Added weapon category
                            // [7]" when the lookup found nothing and the save returned Id 7, and
                            // "Save response null" when the save returned no Success.
                            if (weaponSaveResponseCategory.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{weaponSaveResponseCategory.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(weaponSaveResponseCategory.Error))
                            {
                                newOrUpdatedWeaponCategory = existingWeaponCategoryRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeaponCategory} weapon category defintion with ID {weaponSaveResponseCategory.Success.Id}. Response claim no errors but there were [{weaponSaveResponseCategory.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeaponCategory} weapon category [{weaponSaveResponseCategory.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedWeaponCategory = existingWeaponCategoryRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeaponCategory} weapon category defintion with ID {weaponSaveResponseCategory.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeaponCategory} weapon category [{weaponSaveResponseCategory.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveWeaponType":
                            Communication.Models.RequestLiveSyncClientConnect weaponType = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The status line joins the type's Description and Abbreviation with a
                            // slash. Both are read without null checks, so a payload missing
                            // WeaponType throws here, before the lookup.
                            StatusText.Text = $"Synchronize new weapon type {weaponType.EditEvent.WeaponType.Description} / {weaponType.EditEvent.WeaponType.Abbreviation}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {weaponType.EditEvent.Shooter.ShooterDataModelID} is adding a weapon type for {weaponType.EditEvent.Shooter.FullName}";

                            var newOrUpdatedWeaponType = "";
                            // The stored weapon type is found by the incoming ID. A record with a
                            // non-null Id switches the write to WeaponUpdate; otherwise WeaponSave
                            // stores the incoming object.
                            var existingWeaponTypeRequest = await _UsersRepository.GetWeaponTypeByID(weaponType.EditEvent.WeaponType.ID);
                            SaveWeaponResponse weaponSaveResponseType = 
                                (existingWeaponTypeRequest.Success is null || existingWeaponTypeRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(weaponType.EditEvent.WeaponType)
                                    : await _UsersRepository.WeaponUpdate(weaponType.EditEvent.WeaponType);

                            // Failure handling matches the other record cases. "Save response
                            // null" goes to the client, the Error text goes to the console, and
                            // the return skips the closing step so the label stays orange.
                            if (weaponSaveResponseType.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{weaponSaveResponseType.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(weaponSaveResponseType.Error))
                            {
                                newOrUpdatedWeaponType = existingWeaponTypeRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeaponType} weapon type defintion with ID {weaponSaveResponseType.Success.Id}. Response claim no errors but there were [{weaponSaveResponseType.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeaponType} weapon type [{weaponSaveResponseType.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedWeaponType = existingWeaponTypeRequest.Success is null ? "Added" : "Updated existing";
                                // The clean-path reply reads, for example, "Updated existing
                                // weapon type [3]" when the lookup found a stored record and the
                                // update returned Id 3.
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeaponType} weapon type defintion with ID {weaponSaveResponseType.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeaponType} weapon type [{weaponSaveResponseType.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveCaliber":
                            Communication.Models.RequestLiveSyncClientConnect caliber = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The caliber's Cartridge value is what the operator sees on the
                            // status line while the lookup and write run.
                            StatusText.Text = $"Synchronize new caliber {caliber.EditEvent.Caliber.Cartridge}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {caliber.EditEvent.Shooter.ShooterDataModelID} is adding a caliber for {caliber.EditEvent.Shooter.FullName}";

                            var newOrUpdatedCaliber = "";
                            // The lookup is keyed by the caliber's ID. As in every record case,
                            // the lookup result alone decides between WeaponSave and WeaponUpdate;
                            // the incoming object is passed unchanged either way.
                            var existingCaliberRequest = await _UsersRepository.GetCaliberByID(caliber.EditEvent.Caliber.ID);
                            SaveWeaponResponse caliberSaveResponse = 
                                (existingCaliberRequest.Success is null || existingCaliberRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(caliber.EditEvent.Caliber)
                                    : await _UsersRepository.WeaponUpdate(caliber.EditEvent.Caliber);

                            // A missing Success ends the request with "Save response null". A
                            // present Success produces "Added caliber [id]" or "Updated existing
                            // caliber [id]", whether or not Error is blank.
                            if (caliberSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{caliberSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(caliberSaveResponse.Error))
                            {
                                newOrUpdatedCaliber = existingCaliberRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedCaliber} caliber defintion with ID {caliberSaveResponse.Success.Id}. Response claim no errors but there were [{caliberSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedCaliber} caliber [{caliberSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedCaliber = existingCaliberRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedCaliber} caliber defintion with ID {caliberSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedCaliber} caliber [{caliberSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveAmmunitionCategory":
                            Communication.Models.RequestLiveSyncClientConnect ammoCategory = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize new ammo category {ammoCategory.EditEvent.AmmunitionCategory.Category}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {ammoCategory.EditEvent.Shooter.ShooterDataModelID} is adding a ammo category for {ammoCategory.EditEvent.Shooter.FullName}";

                            var newOrUpdatedAmmunitionCategory = "";
                            // The payload's AmmunitionCategory is cast to AmmunitionCategories
                            // before ID is read. If the deserialised object is of another runtime
                            // type, the cast throws InvalidCastException and the catch sets the
                            // error status without replying.
                            var existingAmmunitionCategoryRequest = await _UsersRepository.GetAmmunitionCategoryByID(((AmmunitionCategories)ammoCategory.EditEvent.AmmunitionCategory).ID);
                            SaveWeaponResponse ammunitionCategorySaveResponse = 
                                (existingAmmunitionCategoryRequest.Success is null || existingAmmunitionCategoryRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(ammoCategory.EditEvent.AmmunitionCategory)
                                    : await _UsersRepository.WeaponUpdate(ammoCategory.EditEvent.AmmunitionCategory);

                            // The outcome handling matches the weapon case. The reply is "Save
                            // response null" on a missing Success; otherwise it is "Added
                            // ammunition category [id]" or "Updated existing ammunition category
                            // [id]".
                            if (ammunitionCategorySaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{ammunitionCategorySaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(ammunitionCategorySaveResponse.Error))
                            {
                                newOrUpdatedAmmunitionCategory = existingAmmunitionCategoryRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedAmmunitionCategory} ammunition category defintion with ID {ammunitionCategorySaveResponse.Success.Id}. Response claim no errors but there were [{ammunitionCategorySaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedAmmunitionCategory} ammunition category [{ammunitionCategorySaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedAmmunitionCategory = existingAmmunitionCategoryRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedAmmunitionCategory} ammunition category defintion with ID {ammunitionCategorySaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedAmmunitionCategory} ammunition category [{ammunitionCategorySaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveAmmunition":
                            Communication.Models.RequestLiveSyncClientConnect ammo = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize new ammo {ammo.EditEvent.Ammunition.Description}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {ammo.EditEvent.Shooter.ShooterDataModelID} is adding a ammo for {ammo.EditEvent.Shooter.FullName}";

                            var newOrUpdatedAmmunition = "";
                            // As with the category, ID is read through a cast, here to Ammunition.
                            // A payload whose Ammunition has another runtime type throws before
                            // any write and ends in the catch.
                            var existingAmmunitionRequest = await _UsersRepository.GetAmmunitionByID(((Ammunition)ammo.EditEvent.Ammunition).ID);
                            SaveWeaponResponse ammunitionSaveResponse = 
                                (existingAmmunitionRequest.Success is null || existingAmmunitionRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(ammo.EditEvent.Ammunition)
                                    : await _UsersRepository.WeaponUpdate(ammo.EditEvent.Ammunition);

                            // The outcome handling matches the weapon case. For example, a save
                            // returning Id 12 after an empty lookup replies "Added ammunition
                            // [12]".
                            if (ammunitionSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{ammunitionSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(ammunitionSaveResponse.Error))
                            {
                                newOrUpdatedAmmunition = existingAmmunitionRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedAmmunition} ammunition defintion with ID {ammunitionSaveResponse.Success.Id}. Response claim no errors but there were [{ammunitionSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedAmmunition} ammunition [{ammunitionSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedAmmunition = existingAmmunitionRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedAmmunition} ammunition defintion with ID {ammunitionSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedAmmunition} ammunition [{ammunitionSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "Request_SaveTarget":
                            Communication.Models.RequestLiveSyncClientConnect target = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The status line names both the target's RifleDescription and the
                            // shooter. A payload without a Target object throws here, before the
                            // lookup.
                            StatusText.Text = $"Synchronize new target {target.EditEvent.Target.RifleDescription} for {target.EditEvent.Shooter.FullName}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {target.EditEvent.Shooter.ShooterDataModelID} is adding a target for {target.EditEvent.Shooter.FullName}";

                            var newOrUpdatedTarget = "";
                            // The lookup is keyed by the target's Id property. The save-or-update
                            // choice and the three outcome branches match the weapon case, with
                            // "target" in the log and reply texts.
                            var existingTargetRequest = await _UsersRepository.GetTargetByID(target.EditEvent.Target.Id);
                            SaveWeaponResponse targetSaveResponse = 
                                (existingTargetRequest.Success is null || existingTargetRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(target.EditEvent.Target)
                                    : await _UsersRepository.WeaponUpdate(target.EditEvent.Target);

                            if (targetSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{targetSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(targetSaveResponse.Error))
                            {
                                newOrUpdatedTarget = existingTargetRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedTarget} target with ID {targetSaveResponse.Success.Id}. Response claim no errors but there were [{targetSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedTarget} target [{targetSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedTarget = existingTargetRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedTarget} target with ID {targetSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedTarget} target [{targetSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;
                        case "UpdateWalletTransaction":
                            // Content here is a list of WalletTransactionHistory, not the
                            // RequestLiveSyncClientConnect wrapper the other cases use. An empty
                            // list runs no iterations and changes no labels. A JSON null
                            // deserialises to a null list, and the foreach then throws into the
                            // catch.
                            List<WalletTransactionHistory> walletsUpdated = JsonConvert
                                .DeserializeObject<List<WalletTransactionHistory>>(JsonConvert.SerializeObject(clientServerRequest.Content));

                            foreach (WalletTransactionHistory updatedWallet in walletsUpdated)
                            {
                                // The stored balance is fetched before UpdateShooterBalance runs,
                                // so the status line shows the old value beside TransactionAmount.
                                // Example: a stored 20 and a TransactionAmount of 35 show "from 20
                                // to 35". Each iteration overwrites StatusText and HistoryText, so
                                // with several entries only the last one stays visible.
                                StatusText.Text = $"Update wallet balance for {updatedWallet.ShooterName} from {await _UsersRepository.GetShooterBalance(updatedWallet.WalletUserId)} to {updatedWallet.TransactionAmount}";
                                StatusText.SetTextColor(Colors.Orange);

                                // The boolean from UpdateShooterBalance only chooses the
                                // HistoryText wording. A failed entry does not stop the loop and
                                // is not reported to the client. The :F format prints the amount
                                // in fixed-point with the current culture's default number of
                                // decimals, for example 35 as 35.00 when that default is two.
                                if (await _UsersRepository.UpdateShooterBalance(updatedWallet.WalletUserId, updatedWallet.TransactionMemo, updatedWallet.TransactionAmount))
                                    HistoryText.Text = $"{updatedWallet.ShooterName} balance now {updatedWallet.TransactionAmount:F}";
                                else HistoryText.Text = $"Failed to update {updatedWallet.ShooterName} balance!";
                            }
                            // This case sends nothing on _ResponseSocket and does not reassign
                            // message. The closing step therefore publishes the default text on
                            // _ServerSocket and shows it in LastRequestText.
                            break;
                        case "Request_SalesDataHistory":
                            Communication.Models.RequestLiveSyncClientConnect sales = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));

                            // Overwrite the processing admin's user id with the actual transaction user id and proceed with processing the sales.
                            sales.EditEvent.SaleDataHistory.User = sales.EditEvent.UserId;

                            newOrUpdatedAmmunitionCategory = "";
                            // No StatusText is set in this case. The label keeps whatever the
                            // previous request left until the closing step sets it to Connected.
                            message = $"Shooter ID {sales.EditEvent.Shooter.ShooterDataModelID} is updating another shooter's ({sales.EditEvent.SaleDataHistory.UserFullName}) sales history.";
                            // The lookup by the sale record's Id decides the second argument to
                            // SynchronizeSaleDataHistoryEvent: false when nothing with an Id is
                            // stored, true otherwise. Both branches pass the server identity as
                            // Base64 text. Both treat a false return the same way, replying
                            // "Failure" and returning before the closing step.
                            var existingSale = await _SalesRepository.GetSaleDataHistoryByID(sales.EditEvent.SaleDataHistory.Id);
                            // This holds the second log line, which records whether the hand-out
                            // was added or updated. It is filled only after the sync call
                            // succeeds.
                            string saleHistory = "";

                            if (existingSale.Success == null || existingSale.Success.Id == null)
                            {
                                if (!await _SalesRepository.SynchronizeSaleDataHistoryEvent(sales.EditEvent.SaleDataHistory, false, Convert.ToBase64String(_ServerSocket.Options.Identity)))
                                {
                                    if(_ResponseSocket != null)
                                        _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                        {
                                            RequestID = clientServerRequest.RequestID,
                                            Content = $"Failure"
                                        }));
                                    Console.WriteLine($"Failed to synchronize hand out of ammunition for {sales.EditEvent.Shooter.FullName} to this admin device.");
                                    return;
                                }
                                // Reached only after a successful sync with false. The text says
                                // "added", while the other branch says "updated", so the log
                                // records which path ran.
                                saleHistory = $"Ammunition Hand out {sales.EditEvent.SaleDataHistory.Id} was added by {sales.EditEvent.Shooter.FullName} to this admin device.";
                            }
                            else
                            {
                                if (!await _SalesRepository.SynchronizeSaleDataHistoryEvent(sales.EditEvent.SaleDataHistory, true, Convert.ToBase64String(_ServerSocket.Options.Identity)))
                                {
                                    if(_ResponseSocket != null)
                                        _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                        {
                                            RequestID = clientServerRequest.RequestID,
                                            Content = $"Failure"
                                        }));
                                    Console.WriteLine($"Failed to add/update hand out of ammunition for {sales.EditEvent.Shooter.FullName} to this admin device.");
                                    return;
                                }
                                saleHistory = $"Ammunition Hand out {sales.EditEvent.SaleDataHistory.Id} was updated by {sales.EditEvent.Shooter.FullName} to this admin device.";
                            }

                            // The two log lines go out as one console write, separated by the
                            // platform's newline. The reply that follows is the plain "Success"
                            // text, with no Id or other detail.
                            Console.WriteLine($"{message}{Environment.NewLine}{saleHistory}");
                            if (_ResponseSocket != null)
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = $"Success"
                                }));
                            break;

                        case "Request_SaveWeaponHandoutHistory":
                            Communication.Models.RequestLiveSyncClientConnect handout = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));

                            // newOrUpdatedWeapon was declared in the Request_SaveWeapon section.
                            // The shared switch scope lets this section use the name, but C#
                            // requires it to be assigned here before it is read, which this empty
                            // string does.
                            newOrUpdatedWeapon = "";
                            message = $"Shooter ID {handout.EditEvent.Shooter.ShooterDataModelID} is updating another shooter's ({handout.EditEvent.Shooter.FullName}) sales history.";
                            // Handouts are looked up and written through _SalesRepository with
                            // SaveWeaponHandoutHistory or UpdateWeaponHandoutHistory. The write
                            // returns a SaveWeaponHandoutHistoryResponse, but it exposes the same
                            // Success and Error members, so the three outcome branches match the
                            // weapon case.
                            var existingWeaponHandoutRequest = await _SalesRepository.GetWeaponHandoutHistoryByID(handout.EditEvent.WeaponHandoutHistory.Id);
                            SaveWeaponHandoutHistoryResponse weaponHandoutResponse = 
                                (existingWeaponHandoutRequest.Success is null || existingWeaponHandoutRequest.Success.Id is null) ?
                                    await _SalesRepository.SaveWeaponHandoutHistory(handout.EditEvent.WeaponHandoutHistory)
                                    : await _SalesRepository.UpdateWeaponHandoutHistory(handout.EditEvent.WeaponHandoutHistory);

                            if (weaponHandoutResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{weaponHandoutResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(weaponHandoutResponse.Error))
                            {
                                // The reply reads "Added weapon [id]" or "Updated existing weapon
                                // [id]", the same wording the weapon case sends. A client can only
                                // tell a handout reply from a weapon reply by the RequestID it
                                // sent.
                                newOrUpdatedWeapon = existingWeaponHandoutRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeapon} weapon history defintion with ID {weaponHandoutResponse.Success.Id}. Response claim no errors but there were [{weaponHandoutResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeapon} weapon [{weaponHandoutResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedWeapon = existingWeaponHandoutRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedWeapon} weapon defintion with ID {weaponHandoutResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedWeapon} weapon [{weaponHandoutResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "Request_SaveSYTAREXType":
                            Communication.Models.RequestLiveSyncClientConnect sytarex = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The status line reads the nested SytarexSyncEvent.SYTAREXType, so a
                            // payload missing either object throws here, before any lookup.
                            StatusText.Text = $"Synchronize new sytarex type {sytarex.EditEvent.SytarexSyncEvent.SYTAREXType.Description} / {sytarex.EditEvent.SytarexSyncEvent.SYTAREXType.SYTAREXTypeCode}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {sytarex.EditEvent.Shooter.ShooterDataModelID} is adding a SYTAREX type for {sytarex.EditEvent.Shooter.FullName}";

                            var newOrUpdatedSytarexType = "";
                            // The lookup goes through _ISSFADataRepository, while the save or
                            // update goes through _UsersRepository. Only the lookup's result
                            // decides which write runs, and the write gets the incoming
                            // SYTAREXType unchanged.
                            var existingSytarexTypeRequest = await _ISSFADataRepository.GetSytarexTypeByID(sytarex.EditEvent.SytarexSyncEvent.SYTAREXType.Id);
                            SaveWeaponResponse sytarexTypeSaveResponse = 
                                (existingSytarexTypeRequest.Success is null || existingSytarexTypeRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(sytarex.EditEvent.SytarexSyncEvent.SYTAREXType)
                                    : await _UsersRepository.WeaponUpdate(sytarex.EditEvent.SytarexSyncEvent.SYTAREXType);

                            if (sytarexTypeSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{sytarexTypeSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(sytarexTypeSaveResponse.Error))
                            {
                                newOrUpdatedSytarexType = existingSytarexTypeRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexType} sytarex type with ID {sytarexTypeSaveResponse.Success.Id}. Response claim no errors but there were [{sytarexTypeSaveResponse.Error}]");

                                // The two success replies differ in casing: "sytarex type" when
                                // Error is non-blank and "SYTAREX type" when it is blank. A client
                                // that compares reply text has to expect both forms.
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexType} sytarex type [{sytarexTypeSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedSytarexType = existingSytarexTypeRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexType} SYTAREX type defintion with ID {sytarexTypeSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexType} SYTAREX type [{sytarexTypeSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "Request_SaveSYTAREXResult":
                            Communication.Models.RequestLiveSyncClientConnect sytarexResult = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The status line needs both the nested SYTAREXType, for its code, and
                            // SytarexResult, for its Score. A result payload must therefore carry
                            // the type object as well, or this line throws into the catch.
                            StatusText.Text = $"Synchronize new sytarex result {sytarexResult.EditEvent.SytarexSyncEvent.SYTAREXType.SYTAREXTypeCode} @ {sytarexResult.EditEvent.SytarexSyncEvent.SytarexResult.Score}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {sytarexResult.EditEvent.Shooter.ShooterDataModelID} is adding a SYTAREX result for {sytarexResult.EditEvent.Shooter.FullName}";

                            var newOrUpdatedSytarexResult = "";
                            // The result is found by SytarexResult.Id through _ISSFADataRepository
                            // and written through _UsersRepository, the same split as the SYTAREX
                            // type case.
                            var existingSytarexResultRequest = await _ISSFADataRepository.GetSytarexResultByID(sytarexResult.EditEvent.SytarexSyncEvent.SytarexResult.Id);
                            SaveWeaponResponse sytarexResultSaveResponse = 
                                (existingSytarexResultRequest.Success is null || existingSytarexResultRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(sytarexResult.EditEvent.SytarexSyncEvent.SytarexResult)
                                    : await _UsersRepository.WeaponUpdate(sytarexResult.EditEvent.SytarexSyncEvent.SytarexResult);

                            if (sytarexResultSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{sytarexResultSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(sytarexResultSaveResponse.Error))
                            {
                                newOrUpdatedSytarexResult = existingSytarexResultRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexResult} sytarex result with ID {sytarexResultSaveResponse.Success.Id}. Response claim no errors but there were [{sytarexResultSaveResponse.Error}]");

                                // As in the type case, the reply says "sytarex result" when an
                                // Error came back and "SYTAREX result" on a clean save. The Id in
                                // brackets comes from the save response.
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexResult} sytarex result [{sytarexResultSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedSytarexResult = existingSytarexResultRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexResult} SYTAREX result defintion with ID {sytarexResultSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexResult} SYTAREX result [{sytarexResultSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "Request_SaveSYTAREXCards":
                            Communication.Models.RequestLiveSyncClientConnect sytarexCards = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The status line shows the card's CardNumber and Owner from
                            // SytarexCardEvent.
                            StatusText.Text = $"Synchronize new sytarex card validation {sytarexCards.EditEvent.SytarexSyncEvent.SytarexCardEvent.CardNumber} / {sytarexCards.EditEvent.SytarexSyncEvent.SytarexCardEvent.Owner}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {sytarexCards.EditEvent.Shooter.ShooterDataModelID} is adding a SYTAREX card validation for {sytarexCards.EditEvent.Shooter.FullName}";

                            var newOrUpdatedSytarexCard = "";
                            // The lookup is keyed by SytarexCardEvent.Id through
                            // _ISSFADataRepository, with the write going through _UsersRepository.
                            // Both success replies use the same lowercase wording, "sytarex card
                            // [id]".
                            var existingSytarexCardRequest = await _ISSFADataRepository.GetSytarexCardByID(sytarexCards.EditEvent.SytarexSyncEvent.SytarexCardEvent.Id);
                            SaveWeaponResponse sytarexCardSaveResponse = 
                                (existingSytarexCardRequest.Success is null || existingSytarexCardRequest.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(sytarexCards.EditEvent.SytarexSyncEvent.SytarexCardEvent)
                                    : await _UsersRepository.WeaponUpdate(sytarexCards.EditEvent.SytarexSyncEvent.SytarexCardEvent);

                            if (sytarexCardSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{sytarexCardSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(sytarexCardSaveResponse.Error))
                            {
                                newOrUpdatedSytarexCard = existingSytarexCardRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexCard} sytarex card validation with ID {sytarexCardSaveResponse.Success.Id}. Response claim no errors but there were [{sytarexCardSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexCard} sytarex card [{sytarexCardSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedSytarexCard = existingSytarexCardRequest.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedSytarexCard} sytarex card validation with ID {sytarexCardSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedSytarexCard} sytarex card [{sytarexCardSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "Request_SyncUserTagType":
                            Communication.Models.RequestLiveSyncClientConnect userTagType = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // The null-conditional reads only protect this status line. A missing
                            // UserTagType leaves blanks in the text, and the lookup just below
                            // then throws because it reads Id directly, ending in the catch.
                            StatusText.Text = $"Synchronize new user tag type {userTagType.EditEvent.UserTagType?.Description} (code {userTagType.EditEvent.UserTagType?.Code})";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {userTagType.EditEvent.Shooter.ShooterDataModelID} is adding a user tag type for {userTagType.EditEvent.Shooter.FullName}";

                            var newOrUpdatedUserTagType = "";
                            // The stored user tag type is found by its Id. The save-or-update
                            // choice and the reply texts follow the weapon pattern with "user tag
                            // type".
                            var existingUserTagType = await _UsersRepository.GetUserTagTypeByID(userTagType.EditEvent.UserTagType.Id);
                            SaveWeaponResponse userTagTypeSaveResponse = 
                                (existingUserTagType.Success is null || existingUserTagType.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(userTagType.EditEvent.UserTagType)
                                    : await _UsersRepository.WeaponUpdate(userTagType.EditEvent.UserTagType);

                            if (userTagTypeSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{userTagTypeSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(userTagTypeSaveResponse.Error))
                            {
                                newOrUpdatedUserTagType = existingUserTagType.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserTagType} user tag type with ID {userTagTypeSaveResponse.Success.Id}. Response claim no errors but there were [{userTagTypeSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserTagType} user tag type [{userTagTypeSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedUserTagType = existingUserTagType.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserTagType} user tag type with ID {userTagTypeSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserTagType} user tag type [{userTagTypeSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "Request_SyncUserTag":
                            Communication.Models.RequestLiveSyncClientConnect userTag = JsonConvert
                                .DeserializeObject<Communication.Models.RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize user tag for user {userTag.EditEvent.UserTag?.UserId}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {userTag.EditEvent.Shooter.ShooterDataModelID} is updating a user tag for {userTag.EditEvent.Shooter.FullName}";

                            var newOrUpdatedUserTag = "";
                            // The stored tag is found by the tag's UserId rather than by a tag id.
                            // When one is found, WeaponUpdate runs with the incoming tag, so at
                            // most one stored tag per user is matched here.
                            var existingUserTag = await _UsersRepository.GetUserTagByUserID(userTag.EditEvent.UserTag.UserId);
                            SaveWeaponResponse userTagSaveResponse = 
                                (existingUserTag.Success is null || existingUserTag.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(userTag.EditEvent.UserTag)
                                    : await _UsersRepository.WeaponUpdate(userTag.EditEvent.UserTag);

                            if (userTagSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{userTagSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(userTagSaveResponse.Error))
                            {
                                newOrUpdatedUserTag = existingUserTag.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserTag} user tag with ID {userTagSaveResponse.Success.Id}. Response claim no errors but there were [{userTagSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserTag} user tag [{userTagSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedUserTag = existingUserTag.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserTag} user tag with ID {userTagSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserTag} user tag [{userTagSaveResponse.Success?.Id}]"
                                    }));
                            }
                            break;

                        case "SyncSetting":

                            RequestLiveSyncClientConnect setting = JsonConvert
                                .DeserializeObject<RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Synchronize new setting {setting.EditEvent.Setting.Key} ";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {setting.EditEvent.Shooter.ShooterDataModelID} is adding a setting for {setting.EditEvent.Shooter.FullName}";

                            string newOrUpdateSetting = "";
                            // Settings are matched by their Id. The status line shows the
                            // setting's Key, and the replies read "Added setting [id]" or "Updated
                            // existing setting [id]".
                            var existingSetting = await _UsersRepository.GetSettingByID(setting.EditEvent.Setting.Id);
                            SaveWeaponResponse settingSaveResponse =
                                (existingSetting.Success is null || existingSetting.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(setting.EditEvent.Setting)
                                    : await _UsersRepository.WeaponUpdate(setting.EditEvent.Setting);

                            if (settingSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{settingSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(settingSaveResponse.Error))
                            {
                                newOrUpdateSetting = existingSetting.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdateSetting} setting with ID {settingSaveResponse.Success.Id}. Response claim no errors but there were [{settingSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdateSetting} setting [{settingSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdateSetting = existingSetting.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdateSetting} setting with ID {settingSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdateSetting} setting [{settingSaveResponse.Success?.Id}]"
                                    }));
                            }

                            break;
                        case "SyncUserSetting":
                            RequestLiveSyncClientConnect userSetting = JsonConvert
                                .DeserializeObject<RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            // UserSetting is interpolated as a whole object, so the status line
                            // shows whatever its ToString returns rather than a chosen field.
                            StatusText.Text = $"Synchronize user setting {userSetting.EditEvent.UserSetting}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {userSetting.EditEvent.Shooter.ShooterDataModelID} is updating a user setting for {userSetting.EditEvent.Shooter.FullName}";

                            var newOrUpdatedUserSetting = "";
                            // The stored user setting is found by the pair of UserId and Key. For
                            // example, an incoming setting for user 8 with key "Theme" updates the
                            // record already stored for that pair, and is saved as new when none
                            // is found.
                            var existingUserSetting = await _UsersRepository.GetUserSettingByUserIdKey(userSetting.EditEvent.UserSetting.UserId, userSetting.EditEvent.UserSetting.Key);
                            SaveWeaponResponse userUserSettingSaveResponse =
                                (existingUserSetting.Success is null || existingUserSetting.Success.Id is null) ?
                                    await _UsersRepository.WeaponSave(userSetting.EditEvent.UserSetting)
                                    : await _UsersRepository.WeaponUpdate(userSetting.EditEvent.UserSetting);

                            if (userUserSettingSaveResponse.Success == null)
                            {
                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = "Save response null"
                                    }));

                                Console.WriteLine($"{message}\r\nSave response [{userUserSettingSaveResponse.Error}] but unknown fault.");
                                return;
                            }
                            else if (!string.IsNullOrWhiteSpace(userUserSettingSaveResponse.Error))
                            {
                                newOrUpdatedUserSetting = existingUserSetting.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserSetting} user setting with ID {userUserSettingSaveResponse.Success.Id}. Response claim no errors but there were [{userUserSettingSaveResponse.Error}]");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserSetting} user setting [{userUserSettingSaveResponse.Success?.Id}]"
                                    }));
                            }
                            else
                            {
                                newOrUpdatedUserSetting = existingUserSetting.Success is null ? "Added" : "Updated existing";
                                Console.WriteLine($"{message}\r\n{newOrUpdatedUserSetting} user setting with ID {userUserSettingSaveResponse.Success.Id}");

                                if (_ResponseSocket != null)
                                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                    {
                                        RequestID = clientServerRequest.RequestID,
                                        Content = $"{newOrUpdatedUserSetting} user setting [{userUserSettingSaveResponse.Success?.Id}]"
                                    }));
                            }

                            break;
                        case "PrintReceipt":
                            RequestLiveSyncClientConnect printReceiptRequest = JsonConvert
                                .DeserializeObject<RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Generate printable receipt for shooter {printReceiptRequest.EditEvent.Shooter.ShooterDataModelID}; {printReceiptRequest.EditEvent.Shooter.FullName}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {printReceiptRequest.EditEvent.Shooter.ShooterDataModelID} is generating a receipt for {printReceiptRequest.EditEvent.Shooter.FullName}";

                            // DailyRecordBalance receives the shooter's Wallet and the DateOffset
                            // from the payload and returns a PdfResult. The whole PdfResult
                            // object, not just its path, becomes the reply Content when generation
                            // succeeds.
                            PdfResult printResult = await _UsersRepository.DailyRecordBalance(printReceiptRequest.EditEvent.Shooter.Wallet, printReceiptRequest.EditEvent.DateOffset);
                            // The null-conditional sends a null PdfResult and a PdfResult with a
                            // null FilePath down the same branch, which replies with the text
                            // "Generation failed."
                            if (printResult?.FilePath != null)
                            {
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = printResult
                                }));
                            }
                            else
                            {
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = "Generation failed."
                                }));
                            }

                            break;
                        case "PrintDaySales":
                            RequestLiveSyncClientConnect printSalesRequest = JsonConvert
                                .DeserializeObject<RequestLiveSyncClientConnect>(JsonConvert.SerializeObject(clientServerRequest.Content));
                            StatusText.Text = $"Generate printable sales receipt for shooter {printSalesRequest.EditEvent.Shooter.ShooterDataModelID}; {printSalesRequest.EditEvent.Shooter.FullName}";
                            StatusText.SetTextColor(Colors.Orange);
                            message = $"Shooter ID {printSalesRequest.EditEvent.Shooter.ShooterDataModelID} is generating a sales receipt for {printSalesRequest.EditEvent.Shooter.FullName}";

                            // This mirrors the receipt case with DailyRecordSales. The same Wallet
                            // and DateOffset inputs go in, and the same reply rule comes out: the
                            // PdfResult object when FilePath is set, "Generation failed."
                            // otherwise.
                            PdfResult printSalesResult = await _UsersRepository.DailyRecordSales(printSalesRequest.EditEvent.Shooter.Wallet, printSalesRequest.EditEvent.DateOffset);
                            if (printSalesResult?.FilePath != null)
                            {
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = printSalesResult
                                }));
                            }
                            else
                            {
                                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken)
                                {
                                    RequestID = clientServerRequest.RequestID,
                                    Content = "Generation failed."
                                }));
                            }

                            break;
                }

                // These are two separate SendFrame calls: the summary text first, then an empty
                // string. Each call sends a complete single-frame message, so a peer reading
                // _ServerSocket receives two messages in that order. This step runs for every
                // request that reaches the end of the switch, including ones that matched no case.
                _ServerSocket.SendFrame(message);
                _ServerSocket.SendFrame("");
                // LastRequestText keeps the summary of the last request that completed normally,
                // or the default text when no case assigned one.
                LastRequestText.Text = message;
                // This resets the display for the next request. The in-progress text becomes
                // "Connected", UpdateStatus receives the same word, and the colour changes from
                // orange to light green.
                StatusText.Text = "Connected";
                UpdateStatus("Connected");
                StatusText.SetTextColor(Colors.LightGreen);
            }
            catch (Exception ex)
            {
                // Only the exception's Message is shown, with a red status. The client gets no
                // reply from this path, and the closing frames on _ServerSocket are not sent.
                UpdateStatus($"Error; {ex.Message}");
                StatusText.SetTextColor(Colors.Red);
            }
        }
    }
}
