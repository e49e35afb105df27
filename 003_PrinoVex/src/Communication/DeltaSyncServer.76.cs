/*
 * Answers one inbound delta-sync request by deserializing its payload, choosing a branch by the
 * request's runtime type, and sending back a ClientServerRequestResponse named "Response_" plus
 * the original request name. The connect branch adds or refreshes an entry in the shared
 * ClientList and saves that list to file. It then replies with the station's client update
 * settings, broadcasts the client record under RequestClientAddNew, and refreshes the table and
 * interface. The member-changed branch returns only records whose edit or add time is later than
 * the client's last sync time. Every other branch reads one dataset from App.Engine.Database and
 * sends it whole. Because the handler is async void, callers get no task to await and cannot
 * observe when it finishes or whether it failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Dto;
using PrinoVex.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// req.Data must hold JSON for a ServerClientRequest. A branch runs only when that
        /// deserializes to one of the derived request types tested below. If nothing matches,
        /// including when the result is null, no reply is sent at all. Each branch sends exactly
        /// one response to the requester, and the connect branch also sends one broadcast.
        /// </summary>
        private async void InBoundRequestReceived(ClientServerRequest req)
        {
            // If req.Data is the JSON literal null, request becomes null. Every `is` test below
            // then fails, so the method ends silently.
            var request = JsonConvert.DeserializeObject<ServerClientRequest>(req.Data);
            // This is the reply template. It echoes the caller's Request name and NeedsReply flag
            // so the requester can match the answer, and each branch fills only Data.
            // IsSuccessfull starts false and no branch here changes it.
            var clientServerRequestResponse = new ClientServerRequestResponse
            {
                Request = req.Request,
                NeedsReply = req.NeedsReply,
                Data = string.Empty,
                IsSuccessfull = false
            };
            // This envelope is used only by the connect branch to tell other clients about a
            // client. NeedsReply is false, so receivers are not asked to answer it.
            var clientServerRequest = new ClientServerRequest
            {
                NeedsReply = false,
                Request = req.Request,
                Data = string.Empty,
            };

            if(request is RequestDeltaSyncClientConnect)
            {
                var reqClientConnect = request as RequestDeltaSyncClientConnect;
                // A client is identified by Guid and port together. For example, if Guid G is
                // already registered on port 5000 and G connects from port 5001, no match is found
                // and a second entry is created.
                DeltaSyncMembershipsServiceClient? client = ClientList.FirstOrDefault(X => X.Guid == reqClientConnect.Guid && X.Port == reqClientConnect.ClientPort);
                if (client == null)
                {
                    // The new entry is filled entirely from the request. The null-forgiving
                    // operators only silence compiler warnings, so null fields from the client are
                    // stored as they arrive.
                    client = new DeltaSyncMembershipsServiceClient
                    {
                        DeviceName = reqClientConnect.DeviceName,
                        StationFormationId = reqClientConnect.StationFormationId,
                        Port = reqClientConnect.ClientPort!,
                        Ipaddress = reqClientConnect.IpAddress!,
                        Stationid = reqClientConnect.StationId,
                        Location = reqClientConnect.StationLocation!,
                        Formationname = reqClientConnect.StationFormationName!,
                        Guid = reqClientConnect.Guid!
                    };
                    // The entry is added to the shared list and the file is saved before any reply
                    // goes out. A later failure in this branch therefore still leaves the client
                    // registered on disk.
                    ClientList.Add(client);
                    Utils.SaveClientListToFile(ClientList);
                    var excludeFiles = StationSettings.ClientUpdateSettings!.ExcludeFiles.Files!.ToList();
                    excludeFiles.Add(StationSettings.ClientUpdateSettings!.ExcludeSettings.File);
                    // The settings sent to the client are a separate object, and ToList gives it a
                    // new file list. Serializing or changing it does not touch the lists held in
                    // StationSettings.
                    var clientUpdateSettings = new ClientUpdateSettings
                    {
                        ExcludeFiles = new ExcludeFiles
                        {
                            Files = StationSettings.ClientUpdateSettings!.ExcludeFiles.Files!.ToList()
                        },
                        ExcludeSettings = new ExcludeSettings
                        {
                            File = StationSettings.ClientUpdateSettings!.ExcludeSettings.File
                        },
                        FullName = StationSettings.ClientUpdateSettings!.FullName,
                        Version = StationSettings.ClientUpdateSettings!.Version
                    };

                    // The requesting client gets its update settings first, and only then are the
                    // other clients told about it.
                    clientServerRequestResponse.Data = JsonConvert.SerializeObject(clientUpdateSettings);
                    Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");

                    clientServerRequest.Data = JsonConvert.SerializeObject(client);
                    // The broadcast carries the serialized client record under
                    // RequestClientAddNew, with the client's Guid passed alongside.
                    BroadCastFromServerAnd(JsonConvert.SerializeObject(clientServerRequest), RequestClientAddNew, client.Guid);
                }
                else
                {
                    // An existing entry is updated in place. Guid and Port are not assigned
                    // because they are the key the entry was just found by. Every other field is
                    // overwritten with the client's current values.
                    client.DeviceName = reqClientConnect.DeviceName;
                    client.StationFormationId = reqClientConnect.StationFormationId;
                    client.Ipaddress = reqClientConnect.IpAddress!;
                    client.Stationid = reqClientConnect.StationId;
                    client.Location = reqClientConnect.StationLocation!;
                    client.Formationname = reqClientConnect.StationFormationName!;

                    // Saving here captures the refreshed fields before the reply and broadcast,
                    // just as the new-client path does.
                    Utils.SaveClientListToFile(ClientList);
                    var excludeFiles = StationSettings.ClientUpdateSettings!.ExcludeFiles.Files!.ToList();
                    excludeFiles.Add(StationSettings.ClientUpdateSettings!.ExcludeSettings.File);
                    var clientUpdateSettings = new ClientUpdateSettings
                    {
                        ExcludeFiles = new ExcludeFiles
                        {
                            Files = StationSettings.ClientUpdateSettings!.ExcludeFiles.Files!.ToList()
                        },
                        ExcludeSettings = new ExcludeSettings
                        {
                            File = StationSettings.ClientUpdateSettings!.ExcludeSettings.File
                        },
                        FullName = StationSettings.ClientUpdateSettings!.FullName,
                        Version = StationSettings.ClientUpdateSettings!.Version
                    };

                    // Data ends up as the serialized update settings, the same content the
                    // new-client path sends.
                    clientServerRequestResponse.Data = JsonConvert.SerializeObject(clientUpdateSettings);
                    clientServerRequestResponse.Data = JsonConvert.SerializeObject(clientUpdateSettings);
                    Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
                    clientServerRequest.Data = JsonConvert.SerializeObject(client);
                    // Refreshed clients are broadcast under RequestClientAddNew too. Receivers
                    // therefore get the same request whether the client is new or only updated.
                    BroadCastFromServerAnd(JsonConvert.SerializeObject(clientServerRequest), RequestClientAddNew, client.Guid);
                }
                // Both connect paths end here. The client table is rebuilt, the list is saved
                // again, and the interface is redrawn, so the file is written twice on every
                // connect.
                AddClientToTable();
                Utils.SaveClientListToFile(ClientList);
                FillInterface();
            }
            else if(request is RequestDeltaSyncClientShooterData)
            {
                // This returns every shooter from GetShooters in one response, with no filtering
                // by station or time.
                clientServerRequestResponse.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetShooters());
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetMemberChangedData)
            {
                var reqClientGetChangedData = request as RequestDeltaSyncClientGetMemberChangedData;
                // Changes are fetched for the station named in the request. The `!` on the loop
                // below assumes the query never returns null.
                var changeShooters = await App.Engine.Database.GetMemberChangedData(reqClientGetChangedData!.StationId);
                List<MemberChangedDateResponse> shootersToAdd = new List<MemberChangedDateResponse>();
                foreach (var shooter in changeShooters!)
                {
                    // Records with State 4 are skipped before any time check, so they never reach
                    // the client whatever their timestamps.
                    if (shooter.State == 4)
                        continue;

                    // The edit time is checked before the add time, and both comparisons are
                    // strictly greater, so a timestamp equal to the client's value is not resent.
                    // For example, with a last sync of 10:00, an edit at 09:00 and an add at
                    // 11:00, the first test fails and the second matches with DateTime 11:00. If
                    // both times are at or before 10:00, the record is left out.
                    if (Utils.ConvertToDateTime(shooter.DateTimeEdit)> reqClientGetChangedData.DateTimeMemberChanged)
                    {
                        // The reported DateTime is the edit time that passed the check, so the
                        // client can advance its own last-change marker from it.
                        var shooterToAdd = new MemberChangedDateResponse
                        {
                            State = shooter!.State!,
                            DateTime = Utils.ConvertToDateTime(shooter.DateTimeEdit)
                        };

                        // Full shooter details are loaded with one database call per matching
                        // record, so the time taken grows with the number of changed records.
                        var shooterDto = await App.Engine.Database.GetShooterById(shooter.ShooterId!);
                        shooterToAdd!.Shooter = shooterDto;

                        shootersToAdd.Add(shooterToAdd);
                    }
                    else if (Utils.ConvertToDateTime(shooter!.DateTimeAdd) > reqClientGetChangedData!.DateTimeMemberChanged)
                    {
                        var shooterToAdd = new MemberChangedDateResponse
                        {
                            State = shooter!.State!,
                            DateTime = Utils.ConvertToDateTime(shooter!.DateTimeAdd)
                        };

                        var shooterDto = await App.Engine.Database.GetShooterById(shooter.ShooterId!);
                        shooterToAdd!.Shooter = shooterDto;

                        shootersToAdd.Add(shooterToAdd);
                    }
                }

                // When nothing qualifies, the empty list serializes to an empty JSON array, so the
                // client still receives a response.
                clientServerRequestResponse.Data = JsonConvert.SerializeObject(shootersToAdd);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetMemberData)
            {
                var reqClientGetMemberData = request as RequestDeltaSyncClientGetMemberData;
                // This looks up a single shooter by the Guid in the request. Whatever
                // GetShooterById returns, including nothing, is serialized as the reply data.
                var shooters = await App.Engine.Database.GetShooterById(reqClientGetMemberData!.Guid);

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(shooters);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAttendance)
            {
                // From here on, each branch follows the same pattern: await one database read,
                // serialize the whole result into Data, and send it under the request's response
                // name. None of these branches takes any filter from the request.
                var attendance = await App.Engine.Database.GetAttendances();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(attendance);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetCaliber)
            {
                var calibers = await App.Engine.Database.GetCalibers();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(calibers);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetCaliberType)
            {
                var caliberTypes = await App.Engine.Database.GetCaliberTypes();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(caliberTypes);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAmmunitionCategory)
            {
                var ammuCat = await App.Engine.Database.GetAmmunitionCategories();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(ammuCat);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAmmunition)
            {
                var ammu = await App.Engine.Database.GetAmmunitions();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(ammu);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetWalletTransactionHistory)
            {
                var wallettrans = await App.Engine.Database.GetWalletTransactionHistory();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(wallettrans);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetSaleDataHistory)
            {
                var saleDataHis = await App.Engine.Database.GetSalesDataHistory();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(saleDataHis);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAttendanceHistory)
            {
                var attendanceHis = await App.Engine.Database.GetAttendanceHistory();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(attendanceHis);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAttendanceState)
            {
                var attendanceReq = request as RequestDeltaSyncClientGetAttendanceState;
                // Attendance state is the only lookup below that takes a parameter, the ShooterId
                // sent by the client.
                var attendanceState = await App.Engine.Database.GetAttendanceState(attendanceReq!.ShooterId);

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(attendanceState);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetAttendanceStatus)
            {
                var attendanceStatus = await App.Engine.Database.GetAttendanceStatusType();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(attendanceStatus);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetMemberCategory)
            {
                var memberCat = await App.Engine.Database.GetMemberCategories();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(memberCat);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetTarget)
            {
                var targets = await App.Engine.Database.GetTargets();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(targets);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetUserRoles)
            {
                var userRoles = await App.Engine.Database.GetUserRoles();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(userRoles);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetWeaponCategory)
            {
                var weaponCategory = await App.Engine.Database.GetWeaponCategories();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weaponCategory);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetSytarexResults)
            {
                var sytarexResults = await App.Engine.Database.GetSytarexResults();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(sytarexResults);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetWeaponType)
            {
                var weaponType = await App.Engine.Database.GetWeaponTypes();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weaponType);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetUserTagType)
            {
                var userTagType = await App.Engine.Database.GetUserTagTypes();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(userTagType);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetUserTag)
            {
                var userTag = await App.Engine.Database.GetUserTags();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(userTag);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetWeapons)
            {
                var weapons = await App.Engine.Database.GetWeapons();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weapons);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetCanteenItems)
            {
                // The local named weapons holds the result of GetCanteenItems here. Only the name
                // is shared with the weapons branch above.
                var weapons = await App.Engine.Database.GetCanteenItems();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weapons);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetIntroduceeRegister)
            {
                // The local named weapons holds the introducee register read from the database.
                var weapons = await App.Engine.Database.GetIntroduceeRegister();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weapons);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetWeaponTypeHandout)
            {
                // The local named weapons holds the weapon handout history read from the database,
                // not the current weapons list.
                var weapons = await App.Engine.Database.GetWeaponsHandoutHistory();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(weapons);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetSytarexType)
            {
                var sytarexType = await App.Engine.Database.GetSytarexTypes();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(sytarexType);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetSytarexCard)
            {
                var sytarexCard = await App.Engine.Database.GetSytarexCards();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(sytarexCard);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetSettings)
            {
                // The station's general settings are sent whole to the client.
                var setting = await App.Engine.Database.GetSettings();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(setting);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
            else if (request is RequestDeltaSyncClientGetUserSettings)
            {
                // User settings are sent whole. This is the last branch, and any other request
                // type gets no response.
                var userSettings = await App.Engine.Database.GetUserSettings();

                clientServerRequestResponse.Data = JsonConvert.SerializeObject(userSettings);
                Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{req.Request}");
            }
        }
    }
}
