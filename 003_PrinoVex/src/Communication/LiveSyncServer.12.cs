/*
 * Dispatches each incoming live sync request by its Type to a handler. The handler parses
 * request.Data and reads or writes through SQLiteHelper (Local, Cloud or User), App.Engine or
 * BrivevioApiHelper. It then answers through Send with a ClientServerRequestResponse whose
 * RequestID is "Response_" plus the incoming Request value. Only Response, Connect and unknown
 * types are handled inline; every other case starts a Task.Run body that is not awaited, so
 * HandleRequest returns before the work finishes and replies may go out in any order. Every reply
 * is built with App.Engine.CommunicationsPassword, and UI-bound work and error reports are
 * marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Mollie.Api.Models.Error;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    ///     Handles a message
    /// </summary>
    /// <param name="request">The request that came from the client</param>
    private void HandleRequest(ClientServerRequest request)
    {
        // The outer catch only sees failures raised synchronously inside the switch, such as a
        // JSON exception in Connect or a throwing Send in the default case. Exceptions inside the
        // Task.Run bodies surface after this method has returned, so each body carries its own
        // catch that forwards to App.Engine.HandleError on the main thread.
        try
        {
            // request.Type selects the handler. request.Data carries that handler's payload as
            // text: JSON, a GUID, an integer or an id, depending on the case. request.Request is
            // the caller's id, which every reply echoes with a "Response_" prefix, both in
            // RequestID and as the second argument to Send.
            switch (request.Type)
            {
                // Response messages flow the other way and need no action here, so they are
                // dropped without any reply.
                case ClientServerRequest.Action.Response:
                {
                    break;
                }
                // Connect runs on the calling thread rather than in a task, so its reply is sent
                // before this method returns. For an accepted connection, the success reply also
                // goes out before MessageQueue learns of the connection.
                case ClientServerRequest.Action.Connect:
                {
                    // DeserializeObject returns null for a JSON null literal, which the next
                    // branch reports to the client. Malformed JSON throws instead and is handled
                    // by the outer catch.
                    var connect_request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data!);
                    if (connect_request == null)
                    {
                        // Parse failure reply: Success is set to false, and the reason text is
                        // placed in Data so the client can show it.
                        Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Success = false,
                            Data = "Failed to parse connect request"
                        }, "Response_" + request.Request);
                    }
                    else if (connect_request.PasswordHashed != App.Engine.CommunicationsPassword)
                    {
                        // PasswordHashed must equal App.Engine.CommunicationsPassword under the
                        // string != operator, which is an ordinal, case-sensitive comparison. Any
                        // difference gets this refusal, and the connection is never passed to
                        // MessageQueue.
                        Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Success = false,
                            Data = "Connection password incorrect"
                        }, "Response_" + request.Request);
                    }
                    else
                    {
                        // Success is not set on this reply, so it keeps the default that
                        // ClientServerRequestResponse gives it. Throughout this method, only
                        // failure replies set Success explicitly, apart from PairRemoteItem,
                        // PairMemberRemote, the introducee cases and PrintReceipt.
                        var response = "Succesfully opened the live sync connection";
                        Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }, "Response_" + request.Request);

                        // Runs only after the password matched and the success reply was sent. It
                        // registers the connection with MessageQueue and tags it with
                        // DnsResponderAnnounce.eMessageType.live_sync_port.
                        App.Engine.MessageQueue.ConnectionOpened(request, DnsResponderAnnounce.eMessageType.live_sync_port);
                    }

                    break;
                }
                // Looks up a shooter by the id in request.Data through SQLiteHelper.Cloud and
                // hands the result to MessageQueue.UpdateShooterData with false as the first
                // argument. The reply carries only an empty string; the shooter itself travels
                // through the message queue, not back to the client.
                case ClientServerRequest.Action.ShooterDataModel:
                {
                    // Task.Run moves the database work off the calling thread. The returned task
                    // is passed to Forget rather than awaited, so break runs at once and any
                    // exception is handled only by the body's own catch. Every case below follows
                    // this pattern.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // request.Data is used directly as the shooter id. The null-forgiving
                            // operator only silences the compiler; it does not guard against a
                            // missing payload.
                            var local_model = await SQLiteHelper.Cloud.GetShooterAsync(request.Data!);

                            // Dispatcher.Dispatch queues the queue update on the UI thread and
                            // returns without waiting. The empty reply below may therefore be sent
                            // before UpdateShooterData has run.
                            App.Current!.Dispatcher.Dispatch(() => { App.Engine.MessageQueue.UpdateShooterData(false, local_model); });

                            // The empty Data string signals success without a payload; the client
                            // learns of the shooter only through the message queue.
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetShooterData request", ex); }); }
                    }).Forget();

                    break;
                }
                // Writes the shooter parsed from JSON to the cloud store, then reads that shooter
                // back from the local store by ludis_id. The result goes to
                // MessageQueue.UpdateShooterData with true as the first argument, and the client
                // receives an empty reply.
                case ClientServerRequest.Action.UpdateShooterData:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // The payload is a full Database.Models.ShooterData serialised as
                            // JSON. A JSON null literal gives null and takes the failure branch;
                            // malformed JSON throws into this task's catch.
                            var model = JsonConvert.DeserializeObject<PrinoVex.Database.Models.ShooterData>(request.Data!);
                            if (model == null)
                            {
                                // Debugger.Break fires only when a debugger is attached, so a
                                // normal run goes straight on to the failure reply. The same guard
                                // precedes most parse-failure replies below.
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the Shooter"
                                }, "Response_" + request.Request);
                                // Returning here skips the cloud write and the queue update, so an
                                // unparsable payload changes nothing.
                                return;
                            }

                            // The cloud write is awaited first, so the local read and the queue
                            // update below run only if it completed without throwing.
                            await SQLiteHelper.Cloud.UpdateShooterData(model);
                            
                            // The write goes to SQLiteHelper.Cloud while this read comes from
                            // SQLiteHelper.Local. The two are linked only by model.ludis_id.
                            var local_model = await SQLiteHelper.Local.GetShooterAsync(model.ludis_id);

                            // BeginInvokeOnMainThread queues the update and does not wait for it,
                            // so the empty reply that follows does not depend on the update
                            // finishing.
                            MainThread.BeginInvokeOnMainThread(() => { App.Engine.MessageQueue.UpdateShooterData(true, local_model); });

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the UpdateShooterData request", ex); }); }
                    }).Forget();
                    break;
                }
                // request.Data is a single id used twice: first to look up the shooter's e-mail,
                // then together with that e-mail in BrivevioApiHelper.SearchMember. Only a true
                // result produces the empty success reply.
                case ClientServerRequest.Action.SearchWeaponHandoutPage1AgainstLudisID:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A null e-mail stops the handler before BrivevioApiHelper is called,
                            // so no search is made for a shooter without a stored address.
                            var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(request.Data!);
                            if (email == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve the Shooter's e-mail"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // SearchMember returns a bool. Any data it retrieves is not included
                            // in this reply, which carries an empty string on success and a fixed
                            // message on failure.
                            var success = await BrivevioApiHelper.SearchMember(email, request.Data!);
                            if (!success)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve information from BRIVEVIO"
                                }, "Response_" + request.Request);
                                return;
                            }

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SearchWeaponHandoutPage1AgainstLudisID request", ex); }); }
                    }).Forget();
                    break;
                }
                // Stores the Attendance parsed from JSON in the cloud store and replies with its
                // id as text, so the client can refer to the new record.
                case ClientServerRequest.Action.CreateCloudAttendance:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and the failure reply below;
                            // malformed JSON throws into this task's catch.
                            var attendance = JsonConvert.DeserializeObject<Attendance>(request.Data!);
                            if (attendance == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the Attendance"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // The id is read only after CreateAttendance has returned. The reply
                            // therefore carries whatever id the object holds once the insert has
                            // completed, and a throwing insert sends no id.
                            await SQLiteHelper.Cloud.CreateAttendance(attendance);

                            var response = attendance.id.ToString();

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateCloudAttendance request", ex); }); }
                    }).Forget();
                    break;
                }

                // Resolves a weapon reference GUID to the name of its category. An unparsable
                // GUID, a missing category and an empty name each end in a failure reply, so only
                // a non-empty name reaches the client.
                case ClientServerRequest.Action.PairWeapon:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Guid.TryParse accepts the usual GUID text forms, with or without
                            // hyphens or braces. It returns false for null or empty text, so a
                            // missing payload takes this branch instead of throwing.
                            if (!Guid.TryParse(request.Data, out var weapon_reference))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the Weapon reference"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // The category is looked up in the cloud store by the parsed GUID;
                            // null means no matching weapon category was found.
                            var weapon_category = await SQLiteHelper.Cloud.GetWeaponCategoryAsync(weapon_reference);
                            if (weapon_category == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to get the Weapon"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // A category with a null or empty name gets the same failure text as a
                            // missing category, so the client cannot tell the two cases apart.
                            if (string.IsNullOrEmpty(weapon_category.name))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to get the Weapon"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // Only the name is returned as plain text, not serialised as JSON,
                            // unlike GetCaliber below, which returns the whole record.
                            string response = weapon_category.name;

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairWeapon request", ex); }); }
                    }).Forget();

                    break;
                }
                // Follows the same GUID-then-lookup shape as PairWeapon, but returns the whole
                // caliber record as JSON instead of a single name.
                case ClientServerRequest.Action.GetCaliber:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Null, empty or non-GUID text fails here before any database access.
                            if (!Guid.TryParse(request.Data, out var caliber_reference))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the caliber reference"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // A null caliber means the cloud store had no record for this
                            // reference.
                            var caliber = await SQLiteHelper.Cloud.GetCaliberAsync(caliber_reference);
                            if (caliber == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to get the caliber"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // The caliber is serialised with Json.NET defaults, so the client must
                            // deserialise Data into a model with matching property names.
                            var response = JsonConvert.SerializeObject(caliber);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetCaliber request", ex); }); }
                    }).Forget();

                    break;
                }
                // Inserts the weapon from a SaveWeaponResponse payload into the cloud store and
                // replies with the weapon's reference as text.
                case ClientServerRequest.Action.CreateWeaponToCloud:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and the failure reply; malformed JSON
                            // throws into this task's catch.
                            var response_model = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data!);
                            if (response_model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the Weapon"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // The insert is awaited before the reply, so the reference is sent
                            // only after InsertWeapon completed without throwing.
                            await SQLiteHelper.Cloud.InsertWeapon(response_model);

                            // The reference is read from the nested weapon object, which the
                            // payload must contain.
                            var response = response_model.weapon.reference.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateWeaponToCloud request", ex); }); }
                    }).Forget();

                    break;
                }
                // Creates a weapon handout for a member through BrivevioApiHelper, using the
                // e-mail stored for that member in the cloud store.
                case ClientServerRequest.Action.CreateBrivevioWeaponHandout:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // The payload is a MemberWeapons object whose ludis_id identifies the
                            // member; null takes the failure branch below.
                            var model = JsonConvert.DeserializeObject<MemberWeapons>(request.Data!);
                            if(model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the WeaponHandout"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The e-mail is looked up by the model's ludis_id here, not by
                            // request.Data as in the search case.
                            var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(model.ludis_id);
                            if (email == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve the Shooter's e-mail"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // CreateWeaponHandout receives App.Engine along with the model and
                            // e-mail. Its result is not inspected, so only an exception prevents
                            // the empty success reply.
                            await BrivevioApiHelper.CreateWeaponHandout(model, email, App.Engine);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SearchWeaponHandoutPage1AgainstLudisID request", ex); }); }
                    }).Forget();
                    break;
                }
                // request.Data is a page number as text. int.TryParse turns "3" into 3, and
                // rejects "three", an empty string, null and values outside the int range, all of
                // which get the failure reply. A negative number such as "-1" parses and is passed
                // on unchanged.
                case ClientServerRequest.Action.GetBrivevioAmmunitionPage:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            if (!int.TryParse(request.Data, out var page))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the page number"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // The page's result is serialised and returned whatever its content;
                            // no emptiness check is made.
                            var result = await BrivevioApiHelper.GetAmmunitionFromBrivevio(page);

                            // Serialize to JSON
                            var response = JsonConvert.SerializeObject(result);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetBrivevioAmmunitionPage2 request", ex); }); }
                    }).Forget();

                    break;
                }
                // Inserts an AmmunitionV2 parsed from JSON into the cloud store and replies with
                // its reference as text.
                case ClientServerRequest.Action.CreateAmmoToCloud:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and the failure reply; malformed JSON
                            // throws into this task's catch.
                            var ammunition = JsonConvert.DeserializeObject<AmmunitionV2>(request.Data!);
                            if (ammunition == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }
                                
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the ammunition"
                                }, "Response_" + request.Request);

                                return;
                            }
                               
                            // Awaited before the reply, so a throwing insert means the reference
                            // is never sent.
                            await SQLiteHelper.Cloud.InsertAmmunition(ammunition);

                            // The reference is read after the insert, from the same object that
                            // was passed to InsertAmmunition.
                            var response = ammunition.reference.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateAmmoToCloud request", ex); }); }
                    }).Forget();

                    break;
                }
                // Mirrors PairWeapon for ammunition: it parses a GUID, looks up the category with
                // GetAmmoCategory, and returns the category name as plain text.
                case ClientServerRequest.Action.PairAmmo:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Guid.TryParse returns false for null, empty or malformed text, so
                            // all three end in the same failure reply.
                            if (!Guid.TryParse(request.Data, out var reference))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the category"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // A null category means no ammunition category matched the parsed
                            // GUID.
                            var category = await SQLiteHelper.Cloud.GetAmmoCategory(reference);
                            if (category == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to get the ammunition"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // An unnamed category is reported with the same text as a missing one.
                            if (string.IsNullOrEmpty(category.name))
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to get the ammunition"
                                }, "Response_" + request.Request);
                                return;
                            }

                            var response = category.name;
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairAmmo request", ex); }); }
                    }).Forget();

                    break;
                }
                // Stores a Target parsed from JSON in the cloud store and replies with its id as
                // text.
                case ClientServerRequest.Action.CreateCloudTarget:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var target = JsonConvert.DeserializeObject<Target>(request.Data!);
                            if (target == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the target"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The id below is read only after this insert has returned.
                            await SQLiteHelper.Cloud.CreateTarget(target);

                            var response = target.id.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateCloudTarget request", ex); }); }
                    }).Forget();

                    break;
                }
                // Rebuilds the parsed SalesDataHistory field by field before the cloud insert, so
                // that the shooter e-mail field can be filled in. Every other field is copied
                // unchanged.
                case ClientServerRequest.Action.CreateSalesDataHistoryReceipt:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and the failure reply; malformed JSON
                            // throws into this task's catch.
                            var original_object = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data!);
                            if (original_object == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the WalletTransactionHistory"
                                }, "Response_" + request.Request);

                                return;
                            }
                            // The local shooter is loaded so its stored address can be compared
                            // below. It must exist and have emailData set; otherwise the
                            // comparison throws and the task ends in its catch.
                            var local_model = await SQLiteHelper.Local.GetShooterAsync(original_object.member_ludis_id);

                            // The cloud e-mail for the same member_ludis_id is required; a null
                            // result stops the handler before anything is written.
                            var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(original_object.member_ludis_id);
                            if (email == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve the Shooter's e-mail"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // email_shooter stays null when the cloud e-mail equals the local
                            // shooter's address, and holds the cloud e-mail only when they differ.
                            // So if both hold address A, null is stored; if cloud has A and local
                            // has B, A is stored. The string comparison is ordinal and
                            // case-sensitive, so a change of letter case alone counts as a
                            // difference.
                            var upload_item = new SalesDataHistory
                            {
                                id = original_object.id,
                                amount = original_object.amount,
                                total_price = original_object.total_price,
                                sales_itemid = original_object.sales_itemid,
                                email_shooter = email == local_model.emailData.EmailAddress ? null : email,
                                member_ludis_id = original_object.member_ludis_id,
                                user_wallet_pay_ludis_id = original_object.user_wallet_pay_ludis_id,
                                user_cash_id_pay = original_object.user_cash_id_pay,
                                created_at = original_object.created_at,
                                created_by = original_object.created_by,
                                terminal_at = original_object.terminal_at,
                                terminal_by = original_object.terminal_by,
                                updated_at = original_object.updated_at,
                                updated_by = original_object.updated_by,
                                deleted_at = original_object.deleted_at,
                                deleted_by = original_object.deleted_by,
                            };

                            // Only the rebuilt upload_item is stored; the parsed object is used
                            // just as the source of its fields.
                            await SQLiteHelper.Cloud.CreateSalesDataHistory(upload_item);

                            // The reply carries the parsed object's id, which is the same id that
                            // was copied into upload_item.
                            var response = original_object.id.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateSalesDataHistoryReceipt request", ex); }); }
                    }).Forget();

                    break;
                }
                // Unlike the sales receipt, the parsed AttendanceHistory is stored exactly as
                // received, with no e-mail lookup. The reply carries its id.
                case ClientServerRequest.Action.CreateAttendanceHistoryReceipt:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // The variable named key holds the whole parsed AttendanceHistory
                            // record, not only an identifier.
                            var key = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data!);
                            if (key == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the AttendanceHistory"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // Awaited before the reply, so the id is sent only after
                            // CreateAttendanceHistoryReceipt returned without throwing.
                            await SQLiteHelper.Cloud.CreateAttendanceHistoryReceipt(key);

                            var response = key.id.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateAttendanceHistoryReceipt request", ex); }); }
                    }).Forget();

                    break;
                }
                // Same shape as the attendance receipt: the WeaponHandoutHistory is stored as
                // received, and its id is returned.
                case ClientServerRequest.Action.CreateWeaponHandoutHistoryReceipt:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var key = JsonConvert.DeserializeObject<WeaponHandoutHistory>(request.Data!);
                            if (key == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the WeaponHandoutHistory"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The parsed record is passed on unchanged; unlike
                            // CreateWeaponHandoutHistory below, no e-mail field is rebuilt.
                            await SQLiteHelper.Cloud.CreateWeaponHandoutHistoryReceipt(key);

                            var response = key.id.ToString();
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateWeaponHandoutHistoryReceipt request", ex); }); }
                    }).Forget();

                    break;
                }
                // Reads an id from the card reader held by App.Engine.ShootingHelper, polling
                // because an item may not be on the reader yet. The first non-empty id is returned
                // as Data, with Success explicitly set to true.
                case ClientServerRequest.Action.PairRemoteItem:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Two preconditions are checked without touching the reader: it must
                            // have been initialised, and a current status must already be cached.
                            // If either fails, the client gets the initialisation failure text.
                            if(!App.Engine.ShootingHelper.SytarexCardReaderInitialized || App.Engine.ShootingHelper.CurrentSytarexReaderStatus == null)
                            { 
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to initialize the SYTAREX reader"
                                }, "Response_" + request.Request);
                                
                                return;
                            }

                            // A fresh status query must also report Ok. A null result or any other
                            // ResultType gets the same initialisation failure text as the checks
                            // above.
                            var reader_status = await App.Engine.ShootingHelper.SytarexCardReaderGetCurrentStatus();
                            if(reader_status == null || reader_status.ResultType != SytarexResultType.Ok)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to initialize the SYTAREX reader"
                                }, "Response_" + request.Request);
                                
                                return;
                            }

                            // last_error keeps the most recent exception raised by the polling
                            // loop. It is never reset, so an exception from an earlier attempt
                            // still decides the final message even when later attempts just read
                            // nothing.
                            Exception? last_error = null;

                            // Try to get the ID 30 times, waiting 100ms between attempts
                            for (int i = 0; i < 30; i++)
                            {
                                // Each attempt has its own try, so a throwing read counts as one
                                // failed attempt and polling continues instead of ending the whole
                                // request.
                                try
                                {
                                    var sytarex = await App.Engine.ShootingHelper.SytarexCardReaderCurrentSytarexId();
                                    // A read that returns null or a ResultType other than Ok ends
                                    // polling immediately with a read failure. By contrast, a
                                    // thrown exception is retried.
                                    if (sytarex == null || sytarex.ResultType != SytarexResultType.Ok)
                                    {
                                        Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + request.Request,
                                            Success = false,
                                            Data = "Failed to read the SYTAREX reader"
                                        }, "Response_" + request.Request);
                                        return;
                                    }

                                    // An Ok read with an empty SYTAREX_ID means nothing has been
                                    // presented yet, and polling goes on. Only a non-empty id ends
                                    // the loop with a success reply.
                                    if (string.IsNullOrEmpty(sytarex.SYTAREX_ID) == false)
                                    {
                                        Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + request.Request,
                                            Success = true,
                                            Data = sytarex.SYTAREX_ID
                                        }, "Response_" + request.Request);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is recorded rather than rethrown, so it can
                                    // become the final message if no id is ever read.
                                    last_error = ex;
                                }

                                // The pause follows every attempt that did not return, including
                                // the last. With 30 attempts the loop therefore sleeps 30 × 100 ms
                                // = 3 s in total, plus the time each read takes, before giving up.
                                Thread.Sleep(100);
                            }

                            // Reached only after 30 attempts without an id. Data is the last
                            // exception's Message if any attempt threw, or otherwise a prompt to
                            // hold an item against the reader. For example, if attempt 4 throws
                            // with the message "timeout" and attempts 5–30 read empty ids, the
                            // reply text is "timeout".
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Success = false,
                                Data = last_error == null ? "No item read. Are you sure something is being held against the reader?" : last_error.Message
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairRemoteItem request", ex); }); }
                    }).Forget();

                    break;
                }
                // Looks up a user's name by the id in request.Data through
                // SQLiteHelper.User.GetName and returns it as Data. There is no not-found branch,
                // so whatever GetName returns is sent without Success being set.
                case ClientServerRequest.Action.PairUser:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var response = await SQLiteHelper.User.GetName(request.Data!);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairUser request", ex); }); }
                    }).Forget();

                    break;
                }
                // Works like SearchWeaponHandoutPage1AgainstLudisID, but the bool from
                // SearchMember is sent back both as Success and, serialised, as Data. A true
                // result becomes Success true with Data "true"; false becomes Success false with
                // Data "false".
                case ClientServerRequest.Action.PairMemberRemote:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // The member id in request.Data is first used to find the stored
                            // e-mail; a null result ends with a failure reply before SearchMember
                            // is called.
                            var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(request.Data!);
                            if (email == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve the Shooter's e-mail"
                                }, "Response_" + request.Request);
                                return;
                            }

                            var result = await BrivevioApiHelper.SearchMember(email, request.Data!);
                            // success is the same bool as result; it is kept separate only to fill
                            // the Success property below.
                            bool success = result;

                            var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Success = success,
                                Data = JsonConvert.SerializeObject(result)
                            };

                            // The response is built first and then sent, with the same "Response_"
                            // id used in both places.
                            Send(response, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairMemberRemote request", ex); }); }
                    }).Forget();

                    break;
                }
                
                // Passes a parsed TransactionAutoFinish to
                // App.Engine.Database_AutoTransactionFinish on the task's pool thread. The reply
                // is sent only after that call has completed; HandleAutoTransactionData below does
                // the same work on the main thread.
                case ClientServerRequest.Action.TransactionAutoFinish:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<TransactionAutoFinish>(request.Data!);
                            if(model == null) 
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                return;
                            }

                            // Awaited, so the reply below means the finish step ran without
                            // throwing.
                            await App.Engine.Database_AutoTransactionFinish(model);

                            // Data is null here, rather than the empty string most other success
                            // replies use.
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = null
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the TransactionAutoFinish request", ex); }); }
                    }).Forget();

                    break;
                }


                // Parses HandlerParameters and awaits App.Engine.RunHandlerAsync. The null-Data
                // reply is sent only after the handler has finished without throwing.
                case ClientServerRequest.Action.RunHandler:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<HandlerParameters>(request.Data!);
                            if(model == null) 
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                return;
                            }

                            // Whatever RunHandlerAsync produces is not forwarded; the client
                            // learns only that it completed.
                            await App.Engine.RunHandlerAsync(model);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = null
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the RunHandler request", ex); }); }
                    }).Forget();

                    break;
                }

                // Uploads a list of wallet transaction records one at a time, rebuilding each to
                // fill email_member with the same local-versus-cloud comparison used for sales
                // receipts. Only id, member, status, type, amount, references, charger and receipt
                // are copied; none of the created, terminal, updated or deleted fields are.
                case ClientServerRequest.Action.UserWalletTransactionHistory:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // An empty JSON array parses to an empty list, which skips the loop
                            // and still gets the empty success reply. A JSON null literal takes
                            // the failure branch.
                            var records = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data!);
                            if (records == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the UserWalletTransactionHistory"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // Records are handled in order, and each insert is awaited before the
                            // next lookup. If a later record's e-mail is missing, the earlier
                            // records are already stored while the reply reports failure.
                            foreach (var record in records)
                            {
                                // The local shooter must exist with emailData set, or the
                                // comparison in the rebuilt record throws and the task ends in its
                                // catch.
                                var local_model = await SQLiteHelper.Local.GetShooterAsync(record.member_ludis_id);

                                var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(record.member_ludis_id);
                                if (email == null)
                                {
                                    Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + request.Request,
                                        Success = false,
                                        Data = "Failed to retrieve the Shooter's e-mail"
                                    }, "Response_" + request.Request);
                                    return;
                                }

                                // email_member is null when the cloud e-mail matches the local
                                // shooter's address, and the cloud e-mail otherwise.
                                var upload_record = new WalletTransactionHistory
                                {
                                    id = record.id,
                                    member_ludis_id = record.member_ludis_id,
                                    member_status = record.member_status,
                                    email_member = email == local_model.emailData.EmailAddress ? null : email,
                                    type_of_transaction = record.type_of_transaction,
                                    amount = record.amount,
                                    ludis_references = record.ludis_references,
                                    user_who_charged_ludis_id = record.user_who_charged_ludis_id,
                                    receipt = record.receipt,
                                };

                                // Each rebuilt record is inserted on its own; there is no batch
                                // call covering the whole list.
                                await SQLiteHelper.Cloud.CreateUserTransactionHistoryRecord(upload_record);
                            }

                            // Sent only after every record has been stored.
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the UserWalletTransactionHistory request", ex); }); }
                    }).Forget();

                    break;
                }
                // Same flow as UserWalletTransactionHistory, but each rebuilt record also keeps
                // the created, terminal, updated and deleted fields of the received record.
                case ClientServerRequest.Action.CreateUserTransactionHistory:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and the failure reply; an empty array
                            // passes and stores nothing.
                            var transaction_history = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data!);
                            if (transaction_history == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the WalletTransactionHistory"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // As in the case above, records before a failing e-mail lookup have
                            // already been written by the time the failure reply is sent.
                            foreach (var record in transaction_history)
                            {
                                // The local shooter is needed only for its stored address, which
                                // decides whether email_member is filled.
                                var local_model = await SQLiteHelper.Local.GetShooterAsync(record.member_ludis_id);

                                var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(record.member_ludis_id);
                                if (email == null)
                                {
                                    Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + request.Request,
                                        Success = false,
                                        Data = "Failed to retrieve the Shooter's e-mail"
                                    }, "Response_" + request.Request);
                                    return;
                                }

                                // Apart from email_member, every field is copied unchanged,
                                // including the audit fields that UserWalletTransactionHistory
                                // leaves out.
                                var upload_record = new WalletTransactionHistory
                                {
                                    id = record.id,
                                    member_ludis_id = record.member_ludis_id,
                                    member_status = record.member_status,
                                    email_member = email == local_model.emailData.EmailAddress ? null : email,
                                    type_of_transaction = record.type_of_transaction,
                                    amount = record.amount,
                                    ludis_references = record.ludis_references,
                                    user_who_charged_ludis_id = record.user_who_charged_ludis_id,
                                    receipt = record.receipt,
                                    created_at = record.created_at,
                                    created_by = record.created_by,
                                    terminal_at = record.terminal_at,
                                    terminal_by = record.terminal_by,
                                    updated_at = record.updated_at,
                                    updated_by = record.updated_by,
                                    deleted_at = record.deleted_at,
                                    deleted_by = record.deleted_by,
                                };

                                // Awaited per record, so a throwing insert stops the loop and
                                // later records are not attempted.
                                await SQLiteHelper.Cloud.CreateUserTransactionHistoryRecord(upload_record);
                            }

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            { 
                                RequestID = "Response_" + request.Request, 
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateWalletTransactionHistory request", ex); }); }
                    }).Forget();

                    break;
                }
                // The payload wraps the record in weaponhandouthistory, which must be present. The
                // record is rebuilt with the e-mail comparison and stored through
                // CreateWeaponHandoutHistory, and the client receives an empty reply.
                case ClientServerRequest.Action.CreateWeaponHandoutHistory:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the WeaponHandoutHistory"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The member id comes from the wrapped record. The local shooter must
                            // exist with emailData set for the comparison below.
                            var local_model = await SQLiteHelper.Local.GetShooterAsync(model.weaponhandouthistory.member_ludis_id);

                            // A null cloud e-mail ends the handler before the record is rebuilt or
                            // stored.
                            var email = await SQLiteHelper.Cloud.GetShooterEmailAsync(model.weaponhandouthistory.member_ludis_id);
                            if (email == null)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to retrieve the Shooter's e-mail"
                                }, "Response_" + request.Request);
                                return;
                            }

                            // email_address_member is null when the cloud and local addresses
                            // match. type_of_transaction is cast to int, so the record stores its
                            // numeric value; all other fields are copied as they are.
                            var record = new WeaponHandoutHistory
                            {
                                id = model.weaponhandouthistory.id,
                                member_ludis_id = model.weaponhandouthistory.member_ludis_id,
                                member_status = model.weaponhandouthistory.member_status,
                                email_address_member = email == local_model.emailData.EmailAddress ? null : email,
                                weapon_id = model.weaponhandouthistory.weapon_id,
                                type_of_transaction = (int)model.weaponhandouthistory.type_of_transaction,
                                auditdata = model.weaponhandouthistory.auditdata,
                                historyid = model.weaponhandouthistory.historyid,
                                created_at = model.weaponhandouthistory.created_at,
                                created_by = model.weaponhandouthistory.created_by,
                                terminal_at = model.weaponhandouthistory.terminal_at,
                                terminal_by = model.weaponhandouthistory.terminal_by,
                                updated_at = model.weaponhandouthistory.updated_at,
                                updated_by = model.weaponhandouthistory.updated_by,
                                deleted_at = model.weaponhandouthistory.deleted_at,
                                deleted_by = model.weaponhandouthistory.deleted_by,
                            };

                            // Only the rebuilt record is stored; other parts of the wrapper model
                            // are not written here.
                            await SQLiteHelper.Cloud.CreateWeaponHandoutHistory(record);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the CreateWeaponHandoutHistory request", ex); }); }
                    }).Forget();

                    break;
                }

                // Applies a tag request for the logged-in user identified by
                // App.Engine.UserLoginjson.LudisId, which must be set. On success, it starts a
                // full data download and confirms to the client.
                case ClientServerRequest.Action.UpdateUserTag:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // request.Data is passed through unparsed as the tag. A false result
                            // returns before the download and the reply.
                            bool success = await SQLiteHelper.Cloud.UserTagUseRequest(request.Data!, App.Engine.UserLoginjson!.LudisId);
                            if (!success) { return; }

                            // The full data download is started and not awaited, so the
                            // confirmation below goes out before the download has finished.
                            Task.Run(App.Engine.DownloadAllDataFromDatabaseAsync).Forget();

                            // The reply message echoes the raw request.Data, so the client sees
                            // the exact tag text it sent.
                            var response = $"Succesfully forwarded to UpdateUserTag alert message: {request.Data}";

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the UpdateUserTag request", ex); }); }
                    }).Forget();

                    break;
                }

                // Saves one Setting for the logged-in user, then replies with all of that user's
                // settings re-read from the cloud store. The client therefore receives the full
                // state after the write rather than a bare acknowledgement.
                case ClientServerRequest.Action.SetUserSetting:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A JSON null literal gives null and a failure reply; no setting is
                            // written in that case.
                            var setting = JsonConvert.DeserializeObject<Setting>(request.Data!);
                            if (setting == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to update the setting"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The setting is tied to App.Engine.UserLoginjson.LudisId, so a user
                            // must be logged in before this request can succeed.
                            await SQLiteHelper.Cloud.SetUserSetting(setting, App.Engine.UserLoginjson!.LudisId);

                            // The re-read happens after the awaited write, so the returned list
                            // includes the setting just saved.
                            var user_settings = await SQLiteHelper.Cloud.GetUserSettings(App.Engine.UserLoginjson!.LudisId);

                            var response = JsonConvert.SerializeObject(user_settings);
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SetUserSetting request", ex); }); }
                    }).Forget();

                    break; 
                }

                // Combines the cloud client list with this instance's LocalCloudID from
                // CloudMessageQueue and its CloudServerName into one anonymous object. Json.NET
                // serialises that object with the property names Clients, CloudClientID and
                // CloudServerName as its JSON keys.
                case ClientServerRequest.Action.GetCloudClients:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var clients = await SQLiteHelper.Cloud.GetCloudClients();

                            // An anonymous type is used only to shape the JSON; the client must
                            // read the three keys by name.
                            var dataObject = new
                            {
                                Clients = clients,
                                CloudClientID = App.Engine.CloudMessageQueue.LocalCloudID,
                                CloudServerName = App.Engine.CloudServerName
                            };

                            var response = JsonConvert.SerializeObject(dataObject);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetCloudClients request", ex); }); }
                    }).Forget();

                    break;
                }
                // Returns the cloud log list as JSON, with Reverse applied to the returned
                // collection before it is serialised.
                case ClientServerRequest.Action.GetCloudLogs:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var log_subjects = await SQLiteHelper.Cloud.GetCloudLogs();
                            log_subjects.Reverse();

                            // Serialised after Reverse, so the client receives the collection in
                            // the state Reverse left it.
                            var response = JsonConvert.SerializeObject(log_subjects);
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetCloudLogs request", ex); }); }
                    }).Forget();

                    break;
                }
                // Returns the messages of one cloud log, selected by the integer id in
                // request.Data, as JSON.
                case ClientServerRequest.Action.GetCloudLog:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // int.Parse turns "42" into 42. It throws FormatException on
                            // non-numeric text and ArgumentNullException on null, and both end in
                            // this task's catch.
                            int id = int.Parse(request.Data!);

                            var log_messages = await SQLiteHelper.Cloud.GetCloudLog(id);
                            // Reverse is applied to the returned messages before they are
                            // serialised, the same way as for the log list above.
                            log_messages.Reverse();

                            var response = JsonConvert.SerializeObject(log_messages);
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the GetCloudLog request", ex); }); }
                    }).Forget();

                    break;
                }
                // Unlike TransactionAutoFinish, the finish step runs on the main thread.
                // InvokeOnMainThreadAsync is awaited, so the empty reply is sent only after
                // Database_AutoTransactionFinish has completed there.
                case ClientServerRequest.Action.HandleAutoTransactionData:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Awaiting the main-thread call keeps the pool thread waiting, so an
                            // exception thrown on the main thread reaches this task's catch.
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await App.Engine.Database_AutoTransactionFinish(JsonConvert.DeserializeObject<TransactionAutoFinish>(request.Data));
                            });

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the HandleAutoTransactionData request", ex); }); }
                    }).Forget();

                    break;
                }
                // Passes the parsed registration model and App.Engine to
                // BrivevioApiHelper.IntroduceeRegister. The reply's Success mirrors
                // handler.success, and Data carries the whole result as JSON, so failure details
                // reach the client as well.
                case ClientServerRequest.Action.RegisterIntroduceeRequestApi:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<IntroduceeRegisterDataModel>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The result must be non-null, because handler.success is read when
                            // the reply is built.
                            var handler = await BrivevioApiHelper.IntroduceeRegister(model, App.Engine);

                            var response = JsonConvert.SerializeObject(handler);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Success = handler.success,
                                Data = response,
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the RegisterIntroduceeRequestApi request", ex); }); }
                    }).Forget();

                    break;
                }
                // Uses the same reply shape as RegisterIntroduceeRequestApi, but calls
                // IntroduceeRegister2 with the logged-in user's LudisId instead of App.Engine.
                case ClientServerRequest.Action.PairIntroduceeAgainstEmailAddress:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<IntroduceeRegisterDataModelType2>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // UserLoginjson must be set; the null-forgiving operator does not
                            // guard its absence.
                            var handler = await BrivevioApiHelper.IntroduceeRegister2(model, App.Engine.UserLoginjson!.LudisId);

                            var response = JsonConvert.SerializeObject(handler);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Success = handler.success,
                                Data = response,
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PairIntroduceeAgainstEmailAddress request", ex); }); }
                    }).Forget();

                    break;
                }
                // Returns all work stations from the cloud store as JSON. It takes no input, so
                // request.Data is ignored.
                case ClientServerRequest.Action.RequestWorkStationList:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var work_stations = await SQLiteHelper.Cloud.GetWorkStations();

                            var response = JsonConvert.SerializeObject(work_stations);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the RequestWorkStationList request", ex); }); }
                    }).Forget();

                    break;
                }
                // Stores the parsed ClientData in the cloud store. The next two cases record its
                // progress: ClientDataStoredAtGateway marks it in the local store, and
                // ClientDataStoredAtClient marks it in the cloud store.
                case ClientServerRequest.Action.SendClientData:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<ClientData>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // Awaited, so the empty success reply means StoreClientData returned
                            // without throwing.
                            await SQLiteHelper.Cloud.StoreClientData(model);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SendClientData request", ex); }); }
                    }).Forget();

                    break;
                }
                // Marks the given ClientData as stored through SQLiteHelper.Local.
                // MarkClientDataStored returns a bool, and false is reported to the client as a
                // failure.
                case ClientServerRequest.Action.ClientDataStoredAtGateway:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<ClientData>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // A false result means the local store did not record the mark; no
                            // retry is made.
                            var success = await SQLiteHelper.Local.MarkClientDataStored(model);
                            if (!success)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to mark the local data as stored locally"
                                }, "Response_" + request.Request);

                                return;
                            }

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SendClientData request", ex); }); }
                    }).Forget();

                    break;
                }
                // The counterpart to the case above: it marks the ClientData through
                // SQLiteHelper.Cloud instead of the local store.
                case ClientServerRequest.Action.ClientDataStoredAtClient:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<ClientData>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // A false result here means the cloud store did not record the
                            // client-side mark.
                            var success = await SQLiteHelper.Cloud.MarkClientDataStored(model);
                            if (!success)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to mark the data as stored by the client"
                                }, "Response_" + request.Request);

                                return;
                            }

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the SendClientData request", ex); }); }
                    }).Forget();

                    break;
                }
                // Builds a receipt PDF, sends it to the client at once, and queues it for
                // printing. A second reply, tagged "ImmediateResponse_" plus the request id, later
                // reports the print outcome.
                case ClientServerRequest.Action.PrintReceipt:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // The payload is a ReceiptPrinting model; null gives a failure reply
                            // before any PDF is built.
                            var model = JsonConvert.DeserializeObject<ReceiptPrinting>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // Secret settings from the local store are passed to CreateReceiptPdf.
                            // That call returns the PDF bytes together with the printer name and
                            // document name used for queueing.
                            var settings = await SQLiteHelper.Local.GetSecretSettings();

                            var pdf = await App.Engine.CreateReceiptPdf(settings, model);
                            // The stream wraps pdf.Data and is disposed when the try block exits,
                            // that is, after the first reply and the queueing call.
                            using var memory_stream = new MemoryStream(pdf.Data);
                            memory_stream.Position = 0;

                            // A fresh GUID identifies this print job to PrintHandler. It is
                            // separate from request.Request, which identifies the client's
                            // request.
                            var request_id = Guid.NewGuid();
                            // Declared before it is assigned, so the lambda can refer to its own
                            // delegate when unsubscribing.
                            EventHandler<ClientServerRequestResponse>? event_handler = null;
                            // Ensures at most one outcome reply is sent: whichever path answers
                            // first sets it, either the Printed event or a failed queueing call.
                            bool responded = false;
                            event_handler = (sender, e) =>
                            {
                                // A duplicate Printed event raised before the unsubscribe takes
                                // effect is ignored here.
                                if (responded)
                                {
                                    return;
                                }

                                // Printed events for other jobs are ignored. The event's
                                // RequestID, with every "Response_" removed, must equal this job's
                                // GUID text; for example, "Response_" followed by this GUID
                                // matches, while any other GUID does not.
                                if (request_id.ToString() != e.RequestID.Replace("Response_", string.Empty))
                                {
                                    return;
                                }

                                // The flag is set and the handler removed before sending, so later
                                // Printed events for this job do nothing.
                                responded = true;
                                App.Engine.PrintHandler.Printed -= event_handler;

                                // Success copies the print result from the event; no Data is
                                // attached to this outcome reply.
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "ImmediateResponse_" + request.Request,
                                    Success = e.Success,
                                }, "ImmediateResponse_" + request.Request);
                            };

                            // Subscribing before AddBytesToPrintQueue is called means a Printed
                            // event raised during queueing is not missed.
                            App.Engine.PrintHandler.Printed += event_handler;

                            // The first reply delivers the PDF as DataMemoryStream with Success
                            // true, before the print outcome is known.
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Success = true,
                                DataMemoryStream = memory_stream,
                            }, "Response_" + request.Request);

                            // The same GUID passed here is what the Printed handler matches
                            // against, linking the event back to this request.
                            var result = await App.Engine.PrintHandler.AddBytesToPrintQueue(request_id, pdf.Data, pdf.PrinterName, pdf.Name);
                            // When queueing returns false, this path sends the failure outcome
                            // itself, unless the Printed handler has already replied. A true
                            // result leaves the outcome reply to the Printed event.
                            if (!result)
                            {
                                if (!responded)
                                {
                                    responded = true;
                                    Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "ImmediateResponse_" + request.Request,
                                        Success = result,
                                    }, "ImmediateResponse_" + request.Request);
                                }
                            }
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PrintReceipt request", ex); }); }
                    }).Forget();

                    break;
                }
                // Loads the target wallet by LudisId and passes it to App.Engine.ModifyWallet with
                // the charger's LudisId, amount, transaction type, reference and receipt. Only
                // complete_response.Success decides which reply is sent.
                case ClientServerRequest.Action.ModifyUserMoney:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<ClientUserMoneyData>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // The wallet is read from the cloud store and handed to ModifyWallet
                            // as-is; no null check is made here.
                            var wallet_record = await SQLiteHelper.Cloud.GetUserWallet(model.LudisId);

                            // All monetary details come straight from the client model;
                            // ModifyWallet alone decides whether the change succeeds.
                            var complete_response = await App.Engine.ModifyWallet(wallet_record, model.UserWhoChargedLudisId, model.LudisId, model.Amount, model.TypeOfTransaction, model.LudisReference, model.Receipt);
                            if (!complete_response.Success)
                            {
                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to create the new UserTransactionHistory at the gateway"
                                }, "Response_" + request.Request);

                                return;
                            }

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the ModifyUserMoney request", ex); }); }
                    }).Forget();

                    break;
                }
                // request.Data is passed to App.Engine.MollieCompleteRequest with false as the
                // second argument. A false status is logged as a warning through
                // App.Engine.Logger.
                case ClientServerRequest.Action.PayWasConfirmedLocallyByClient:
                {
                    Task.Run(async () =>
                    {
                        try
                        { 
                            var status = await App.Engine.MollieCompleteRequest(request.Data!, false);
                            if (!status)
                            {
                                App.Engine.Logger.Warning("Unable to process online payment");
                                return;
                            }

                            // Reached only when MollieCompleteRequest returned true; the empty
                            // Data confirms completion.
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = string.Empty
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the PayWasConfirmedLocallyByClient request", ex); }); }
                    }).Forget();

                    break;
                }
                // Returns all e-mail template data from the cloud store as JSON. It takes no
                // input.
                case ClientServerRequest.Action.RequestEmailTemplates:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var email_templates = await SQLiteHelper.Cloud.GetEmailTemplateData();

                            var response = JsonConvert.SerializeObject(email_templates);
                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the RequestEmailTemplates request", ex); }); }
                    }).Forget();

                    break;
                }

                // Parses RecipientParameters and returns the result of
                // App.Engine.ReplaceRecipient, serialised with Json.NET. If that result is a
                // string, it arrives JSON-quoted, so abc becomes "abc" with the quotes included.
                case ClientServerRequest.Action.RecipientAddressToString:
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var model = JsonConvert.DeserializeObject<RecipientParameters>(request.Data!);
                            if (model == null)
                            {
                                if(Debugger.IsAttached) { Debugger.Break(); }

                                Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Success = false,
                                    Data = "Failed to parse the received request"
                                }, "Response_" + request.Request);

                                return;
                            }

                            // ReplaceRecipient is called synchronously; it runs on the task's pool
                            // thread only because the whole case sits inside Task.Run.
                            var result = App.Engine.ReplaceRecipient(model);

                            var response = JsonConvert.SerializeObject(result);

                            Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                        }
                        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the RecipientAddressToString request", ex); }); }
                    }).Forget();

                    break;
                }

                // Any Type without a matching case gets a synchronous failure reply that names the
                // unrecognised type.
                default:
                {
                    Send(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Response_" + request.Request,
                        Success = false,
                        Data = $"Unhandled request {request.Type}"
                    }, "Response_" + request.Request);
                    break;
                }
            }
        }
        catch (Exception ex) { MainThread.BeginInvokeOnMainThread(() => { App.Engine.HandleError("An error occurred when handling the JSON response", ex); }); }
    }
}
