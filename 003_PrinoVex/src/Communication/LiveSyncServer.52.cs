/*
 * Serves one client request per call. It blocks on a NetMQ response socket for a text frame and
 * reads it as a JSON ClientServerRequestResponse. Its RequestID picks an App.Engine.Database call,
 * whose result replaces Data. The reply goes back on the same socket as the id, a newline and
 * Data; for long ids that are not exempt, Data is first combined with a decremented
 * LiveSyncChangeCount and encrypted. If a TimeoutException escapes the handling, the request is
 * relayed as a LiveSyncRequest and the answer comes from a matching device's RequestQueue or from
 * LiveSyncPollSupportServer.ClientResponse. Any other exception becomes a JSON reply whose
 * RequestID starts with "Failed - ".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO.Hashing;
using System.Security.Cryptography;
using NetMQ;
using NetMQ.Sockets;
using PrinoVex.Communication.Models;
using System.Net.NetworkInformation;
using PrinoVex.Helpers;
using System.IO.Compression;
using PrinoVex.Communication.HandlingData;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;
using SQLite;
using COMP = PrinoVex.Database.Models.Competition;
using SEASON = PrinoVex.Database.Models.Season;
using Makaretu.Dns;

namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        
        /// <summary>
        /// Returns a status text for the caller's log and a flag. The flag is true only where the
        /// method returns a "Succeeded" text. The unknown-id case and every path that reaches the
        /// end of the method yield ("Failed", false). The client never sees this tuple; it only
        /// sees the frames written to _ResponseSocket.
        /// </summary>
        private async Task<(string result, bool success)> RequestMessageHandling()
        {
            // Declared before the try so the catch blocks can read whatever was parsed. If the
            // frame holds the JSON literal null, req_resp stays null, which is why the general
            // handlers read req_resp?.RequestID.
            ClientServerRequestResponse req_resp = null;
            // Only the IsShooterPresenceAbleToSelfMointor case assigns shooter. The timeout
            // handler reads it to choose a device and, for linked attendance, a LinkedID.
            ShooterDataModel shooter = null;
            DateTime dateTime = new();
            // Starts empty so the failure texts can be built even when parsing fails before the id
            // is copied from the request.
            string reqid = string.Empty;
            try
            {
                // Blocks until the client sends a frame, then reads the whole frame as one string
                // holding the JSON request.
                string request = NetMQ.ReceivingSocketExtensions.ReceiveFrameString(_ResponseSocket);
                // Malformed JSON makes DeserializeObject throw and ends in the general catch. A
                // frame holding only null yields a null object, and the RequestID read on the next
                // line then throws into the same handler.
                req_resp = JsonConvert.DeserializeObject<ClientServerRequestResponse>(request);
                // Copied before the switch because each case overwrites req_resp.Data, while the
                // id must stay available for the exemption test, the status text and the timeout
                // dispatch.
                reqid = req_resp.RequestID;

                // Each case reads its own payload type from Data and then overwrites Data with the
                // reply text, so after the switch Data holds the answer rather than the request.
                // Ids are compared here exactly and case-sensitively; the timeout handler below
                // matches by prefix instead.
                switch (req_resp.RequestID)
                {
                    // Data holds a serialized ShooterDataModel, of which only UserId is used. The
                    // boolean answer is sent as "1" for true and "0" for false.
                    case "IsShooterPresenceAbleToSelfMointor":
                        shooter = JsonConvert.DeserializeObject<ShooterDataModel>(req_resp.Data);
                        // The assignment runs only after the await completes, so if the database
                        // call throws, Data still holds the original request text when a catch
                        // block reads it.
                        req_resp.Data = await App.Engine.Database.IsShooterPresenceAbleToSelfMointor(shooter.UserId) ? "1" : "0";
                        break;
                    // The attendance payload gives a user plus a day, month and year as separate
                    // fields. The linked record for that day is returned as JSON, and Json.NET
                    // writes a null result as the text "null".
                    case "GetLinkedAttendance":
                        Attendance linAtt = JsonConvert.DeserializeObject<Attendance>(req_resp.Data);
                        dateTime = DateTime.Now;
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetLinkedAttendance(linAtt.UserId, linAtt.Day, linAtt.Month, linAtt.Year));
                        break;
                    // Passes the payload's LinkedID and ID to the update, in that order. The
                    // boolean result becomes "1" or "0".
                    case "UpdatedLinkedAttendanceId":
                        Attendance updLinAttendance = JsonConvert.DeserializeObject<Attendance>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.UpdatedLinkedAttendanceId(updLinAttendance.LinkedID, updLinAttendance.ID) ? "1" : "0";
                        break;
                    // Here Data is a bare GUID string, not JSON. Any other text makes Guid.Parse
                    // throw FormatException, which comes back as a "Failed - `GetUserTagType`"
                    // reply followed by the message. The tag type is returned exactly as the
                    // database's string, without further serialization.
                    case "GetUserTagType":
                        Guid guid = Guid.Parse(req_resp.Data);
                        dateTime = DateTime.Now;
                        req_resp.Data = await App.Engine.Database.GetUserTagType(guid);
                        break;
                    // The GUID-keyed lookups from here down to GetTarget all work the same way:
                    // parse Data as a GUID, query by it, and JSON-serialize the result back into
                    // Data.
                    case "GetWeaponCategory":
                        Guid wepCat = Guid.Parse(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponCategory(wepCat));
                        break;
                    case "GetWeaponCaliber":
                        Guid caliber = Guid.Parse(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponCaliber(caliber));
                        break;
                    // The client sends a whole Weapons object; whatever SaveWeapon returns is
                    // serialized as the reply.
                    case "SaveWeapon":
                        Weapons weapon = JsonConvert.DeserializeObject<Weapons>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject( await App.Engine.Database.SaveWeapon(weapon));
                        break;
                    case "GetAmmunitionCategories":
                        Guid ammCat = Guid.Parse(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetAmmunitionCategories(ammCat));
                        break;
                    case "GetAmmunition":
                        Guid ammunition = Guid.Parse(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetAmmunition(ammunition));
                        break;
                    case "GetTarget":
                        Guid target = Guid.Parse(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetTarget(target));
                        break;
                    // A JSON list of weapons goes in, and the database's text result goes out
                    // unchanged. An empty list still reaches the database call.
                    case "GetWeaponHandoutHistoryDeep":
                        List<Weapons> Weaponslist = JsonConvert.DeserializeObject<List<Weapons>>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.GetWeaponHandoutHistoryDeep(Weaponslist);
                        break;
                    // Data is date-time text read with DateTime.Parse, which uses the current
                    // culture, so the client's format must be readable under the server's culture.
                    // A parse failure produces the general failure reply.
                    case "GetSalesDataHistory":
                        dateTime = DateTime.Parse(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.GetSalesDataHistory(dateTime);
                        break;
                    // Same shape as the weapon handout variant: a JSON list goes in and the
                    // database's string comes out.
                    case "GetSalesDataHistoryDeep":
                        List<SalesDataHistory> slist = JsonConvert.DeserializeObject<List<SalesDataHistory>>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.GetSalesDataHistoryDeep(slist);
                        break;
                    // Collects the current month's transactions for one wallet. The range runs
                    // from midnight on day 1 of the current month up to the current instant, so on
                    // day 1 it covers only that day so far. Each summary row is then reloaded by
                    // its Id through the single-row overload.
                    case "GetWalletTransactionHistory":
                        List<WalletTransactionHistory> res = new();
                        Guid walletId = Guid.Parse(req_resp.Data);
                        dateTime = DateTime.Now;
                        var wallets = await App.Engine.Database.GetWalletTransactionHistory(walletId, new DateTime(dateTime.Year, dateTime.Month, 1), dateTime, false);
                        Wallet w = await App.Engine.Database.GetWalletWithId(walletId);
                        // Both null checks guard the loop. The wallet object is not used further;
                        // its lookup only decides whether any rows are collected.
                        if (w != null && wallets != null)
                            foreach (WalletTransactionHistory wals in wallets)
                                res.Add(await App.Engine.Database.GetWalletTransactionHistory(wals.Id));
                        // If the wallet is missing or the range query returned null, res is still
                        // the empty list and the reply is "[]".
                        req_resp.Data = JsonConvert.SerializeObject(res);
                        break;
                    // Only the UUID of the posted AttendanceHistory is used for the lookup.
                    case "GetAttendanceHistory":
                        AttendanceHistory attHist = JsonConvert.DeserializeObject<AttendanceHistory>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.FindAttendanceHistoryByUUIDAsync(attHist.UUID));
                        break;
                    // The caliber, weapon type, attendance status, member category, role and
                    // canteen queries each deserialize a typed object only to read its User field
                    // and pass it to the matching query.
                    case "GetCaliberTypes":
                        CaliberTypes ctypes = JsonConvert.DeserializeObject<CaliberTypes>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetCaliberTypes(ctypes.User));
                        break;
                    case "GetWeaponTypes":
                        WeaponTypes wtypes = JsonConvert.DeserializeObject<WeaponTypes>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponTypes(wtypes.User));
                        break;
                    case "GetAttendanceStatusType":
                        AttendanceStatusType astype = JsonConvert.DeserializeObject<AttendanceStatusType>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetAttendanceStatusType(astype.User));
                        break;
                    case "GetMemberCategories":
                        MemberCategories mcats = JsonConvert.DeserializeObject<MemberCategories>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetMemberCategories(mcats.User));
                        break;
                    case "GetUserRoles":
                        UserRoles roles = JsonConvert.DeserializeObject<UserRoles>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetUserRoles(roles.User));
                        break;
                    case "GetCanteenItems":
                        CanteenItems cantitems = JsonConvert.DeserializeObject<CanteenItems>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetCanteenItems(cantitems.User));
                        break;
                    // LiveSync is prepared first, then EndOfDay runs with the engine's gun-cage
                    // and canteen flags and the current local time. Data is never reassigned here,
                    // so the reply echoes the client's own payload.
                    case "EndOfDay":
                        await checkNotNullAndInflateLiveSync();
                        await App.Engine.Database.EndOfDay(App.Engine.IsGunCage, App.Engine.IsCanteen, DateTime.Now);
                        break;
                    // Returns the attendances for end of day as a JSON array of arrays, grouped
                    // the way the database groups them. LiveSync is prepared first, as in
                    // EndOfDay.
                    case "GetShootersForEndOfDay":
                        await checkNotNullAndInflateLiveSync();
                        List<List<Attendance>> atts = await App.Engine.Database.GetShootersForEndOfDay(DateTime.Now);
                        req_resp.Data = JsonConvert.SerializeObject(atts);
                        break;
                    // Applies the client's LiveSync snapshot with its gun-cage and canteen flags.
                    // Only if that returns true and partial access properties were sent are those
                    // stored as well.
                    case "ClientServerCompare":
                        LiveSyncCompareChange change = JsonConvert.DeserializeObject<LiveSyncCompareChange>(req_resp.Data);
                        bool res1 = await App.Engine.Database.UpdateLiveSync(change.LiveSync, change.IsGunCage, change.IsCanteen);
                        ShooterPresencePartialAccessProperties usp = change.ShooterPresencePartialAccessProperties;
                        // Because of the short-circuit, a failed LiveSync update skips the second
                        // update. A null properties object leaves res1 as the first result.
                        if (res1 && usp is not null)
                            res1 = await App.Engine.Database.UpdateShooterPresencePartialAccessProperties(usp);
                        // The reply is "1" only when every update that was attempted returned
                        // true.
                        req_resp.Data = res1 ? "1" : "0";
                        break;
                    // Uses the same UpdateLiveSync call as ClientServerCompare, but the flag text
                    // is the other way round: true is sent as "0" and false as "1".
                    case "ClientRequestLiveSyncConnect":
                        RequestLiveSyncClientConnect clientsync = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.UpdateLiveSync(clientsync.LiveSync, clientsync.IsGunCage, clientsync.IsCanteen) ? "0" : "1";
                        break;
                    // Passes the register's UserId and LinkedID to the update and answers "1" or
                    // "0".
                    case "UpdatedIntroduceeRegister":
                        IntroduceeRegister updintroduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.UpdatedIntroduceeRegister(updintroduceeRegister.UserId, updintroduceeRegister.LinkedID) ? "1" : "0";
                        break;
                    // Saves one handout record from the payload and serializes whatever the save
                    // returns.
                    case "SaveWeaponHandoutHistory":
                        WeaponHandoutHistory weaponHandout = JsonConvert.DeserializeObject<WeaponHandoutHistory>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.SaveWeaponHandoutHistory(weaponHandout));
                        break;
                    // The three Sytarex ids send differently typed payloads (types, results,
                    // cards). Each goes to a call named GetSytarexCategory, chosen by the
                    // argument's type, and the result is serialized.
                    case "GetSytarexCategory":
                        SytarexTypes sytarexCat = JsonConvert.DeserializeObject<SytarexTypes>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexCategory(sytarexCat));
                        break;
                    case "GetSytarexResults":
                        SytarexResults sytarexRes = JsonConvert.DeserializeObject<SytarexResults>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexCategory(sytarexRes));
                        break;
                    case "GetSytarexCards":
                        SytarexCards sytarexCard = JsonConvert.DeserializeObject<SytarexCards>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexCategory(sytarexCard));
                        break;
                    // Tag types and tags follow the same User-field pattern as the catalogue
                    // queries above.
                    case "GetUserTagTypes":
                        UserTagTypes ttgp = JsonConvert.DeserializeObject<UserTagTypes>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetUserTagTypes(ttgp.User));
                        break;
                    case "GetUserTags":
                        UserTags ttg = JsonConvert.DeserializeObject<UserTags>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetUserTags(ttg.User));
                        break;
                    // Stores a single Setting object and answers "1" or "0".
                    case "SaveSetting":
                        Setting setting = JsonConvert.DeserializeObject<Setting>(req_resp.Data);
                        req_resp.Data = await App.Engine.Database.SaveSetting(setting) ? "1" : "0";
                        break;
                    // Unlike the catalogue queries, the key read from the payload here is the
                    // UserSettings Id, not a User field.
                    case "GetUserSettings":
                        UserSettings us = JsonConvert.DeserializeObject<UserSettings>(req_resp.Data);
                        req_resp.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetUserSettings(us.Id));
                        break;
                    // Describes the file instead of sending it. The reply is JSON metadata: the
                    // file id, a fixed ".zip" extension, the stream length in bytes and an MD5
                    // checksum. A later ExportFileRequest with that metadata starts the actual
                    // transfer.
                    case "ExportFile":
                        PdfResult pr = JsonConvert.DeserializeObject<PdfResult>(req_resp.Data);
                        var stream = await App.Engine.Database.GetFile(pr.FileId);

                        // If the database has no stream for the id, the reply is the plain text
                        // "0" instead of JSON, and the client has to tell the two shapes apart.
                        if (stream is not null)
                        {
                            long streamsize = stream.Length;
                            string hash = Helper.Md5Checksum(stream);
                            // FileExt is always ".zip", whatever file the id refers to. Size and
                            // MD5Hash are taken from the stream GetFile returned.
                            ExportFileResult fileResult = new()
                            {
                                Id = pr.FileId,
                                FileExt = ".zip",
                                MD5Hash = hash,
                                Size = streamsize
                            };
                            req_resp.Data = JsonConvert.SerializeObject(fileResult);
                        }
                        else
                            req_resp.Data = "0";
                        break;
                    // Pushes the file over a separate TCP connection. The host is the first entry
                    // of the RemoteIP setting, and the port is App.Engine.FtpPort cast to int. The
                    // file is named after the id followed by "_Receive.zip".
                    case "ExportFileRequest":
                        ExportFileResult ress = JsonConvert.DeserializeObject<ExportFileResult>(req_resp.Data);
                        // If the RemoteIP setting has no entries, the index access throws, and the
                        // general catch sends a failure reply.
                        string path = await Tools.DownloadConnection.SendFileTCP(ress.Id,
                                                                                 $"{ress.Id.ToString()}_Receive"
                                                                                     + ".zip",
                                                                                 (await App.Engine.SettingsManagement.GetSetting(SettingsKey.RemoteIP))[0],
                                                                                 (int)App.Engine.FtpPort);
                        // Only the file-name part of the returned path goes back. For example, a
                        // result of "dir/abc_Receive.zip" is sent as "abc_Receive.zip".
                        req_resp.Data = Path.GetFileName(path);
                        break;
                    // DeleteFileAsync takes the whole PdfResult and returns a byte array. Json.NET
                    // writes a byte array as a base64 JSON string.
                    case "DeleteFile":
                        PdfResult prr = JsonConvert.DeserializeObject<PdfResult>(req_resp.Data);
                        byte[] bres = await App.Engine.Database.DeleteFileAsync(prr);
                        if (bres is not null)
                            req_resp.Data = JsonConvert.SerializeObject(bres);
                        else
                            req_resp.Data = string.Empty;
                        break;
                    default:
                        // Unknown ids get an immediate JSON failure reply that carries the
                        // received id. The method returns before the wrapping and normal send
                        // below, so LiveSyncChangeCount is unchanged.
                        _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse("") { RequestID = "Failed - unknown request structure: " + reqid, Data = string.Empty }));
                        return ("Failed", false);
                }

                // Lists, between pipe characters, the ids and prefixes whose replies are sent as
                // plain text. Because each test adds pipes around the candidate, Contains matches
                // whole entries only. For example, a six-character prefix matches "|Update|" only
                // when it is exactly "Update".
                const string ignoresDetection = "|Update|Delete|Get|Save|UpdatedIC|UpdatedCL|" +
                                                "UpdatedSE|UpdatedShooterPresenceJsonAdditions|UpdatedMemberCategory|UpdatedLinkedGuardHistory|IsShooterPresenceAbleToSelfMointor|"+
                                                "UpdateWeaponPropertiesFromWeaponDataManagement|UpdatedIntroduceeRegister|UpdateClientLiveSyncProperties|";

                // A reply is wrapped only when the id has at least 19 characters and neither its
                // 6-, 9-, 10- or 15-character prefix nor the full id is a listed entry. The length
                // tests come before the Substring calls they guard. Examples:
                // "GetAmmunitionCategories" is wrapped; "UpdatedIntroduceeRegister" is not,
                // because of its "Update" prefix; "IsShooterPresenceAbleToSelfMointor" is excluded
                // by its full name; "GetWeaponCategory", at 17 characters, is too short.
                if (reqid.Length >= 15
                    && !ignoresDetection.Contains("|" + reqid.Substring(0, 6) + "|")
                    && req_resp.RequestID != null
                    && reqid.Length >= 19
                    && (!ignoresDetection.Contains("|" + reqid.Substring(0, 9) + "|")
                        || reqid.Substring(0, 9) == "IsShooter")
                    && (!ignoresDetection.Contains("|" + reqid.Substring(0, 10) + "|")
                        || reqid.Substring(0, 10) == "SaveWeapon")
                    && (!ignoresDetection.Contains("|" + reqid.Substring(0, 15) + "|")
                        || reqid.Substring(0, 15) == "UpdateWeaponPr")
                    && !ignoresDetection.Contains("|" + reqid + "|"))
                {
                    // Each wrapped reply lowers the shared counter by one before the value is
                    // embedded, so the client receives the value after the decrement. Unwrapped
                    // replies leave the counter as it was.
                    LiveSyncChangeCount -= 1;
                    // string.Join places the counter and Data between braces, separated by a
                    // comma, and the result is encrypted with the app configuration. For example,
                    // a counter of 5 and Data "1" give the counter 4 and the plaintext "{4,1}".
                    // Data is inserted as is, so a JSON reply appears verbatim after the comma.
                    req_resp.Data = Helpers.Tools.CryptoTools.EncryptEmbedded("{" + string.Join(",", LiveSyncChangeCount, req_resp.Data) + "}", AppConfig.Configuration);
                }

                // A normal reply is one frame: the id, a newline, then Data in plain or encrypted
                // form. Failure replies are a serialized ClientServerRequestResponse instead, so
                // the client sees two different shapes.
                _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);


                // The status text includes the handled id for the caller's log.
                return ("Succeeded - " + reqid, true);
            }
            catch (TimeoutException te)
            {

                // Reached when a TimeoutException escapes the try, and the reply is then relayed
                // instead of computed here. Branches test the id with StartsWith, in the order
                // written. Each relay first looks for a device whose ShooterUserId equals
                // shooter's UserId and that passes WhereNotTimeout. With one, it forwards a
                // LiveSyncRequest on _ResponseSocket and reads that device's RequestQueue;
                // otherwise it takes the next entry from the poll server's ClientResponse queue.
                if (reqid.StartsWith("GetLinkedAttendance"))
                {
                    // The forwarded LinkedID is the LinkedId of the parsed shooter, or Guid.Empty
                    // when none was parsed.
                    Guid LinkedID = shooter is null ? Guid.Empty : shooter.LinkedId;

                    // Only the exception message is logged, and the relay goes on regardless.
                    Debug.WriteLine(te.Message);
                    // FirstOrDefault returns null when no device matches and is still active,
                    // which sends control to the shared poll-queue path below.
                    LiveSyncDeviceCommunication comm = App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault();
                    if (comm is not null)
                    {
                        // The forward repeats the same id on behalf of the matched device's user
                        // and is serialized with the Json() helper.
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetLinkedAttendance",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = LinkedID
                        }.Json());
                        // The queued answer from that device becomes the reply Data and replaces
                        // what the request carried.
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        // The relayed reply uses the same id-newline-data frame as the normal
                        // path, but it skips the counter decrement and encryption.
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        // A relay path reports success once a reply frame has been written,
                        // whichever queue supplied the answer.
                        return ("Succeeded - `GetLinkedAttendance`", true);
                    }
                    // No active device matched, so the next response from the poll server's shared
                    // queue supplies Data.
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetLinkedAttendance`", true);
                }
                else if (reqid.StartsWith("GetUserTagType"))
                {
                    // Data still holds the bare GUID text, because the try assigns Data only after
                    // its await completes. It is parsed again here and forwarded as LinkedID.
                    Guid UserTagTypeId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    // Same device selection as the linked-attendance relay; the extra parentheses
                    // change nothing.
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        // Only the tag type id is forwarded, in LinkedID; Data is left unset.
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetUserTagType",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = UserTagTypeId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetUserTagType`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetUserTagType`", true);
                }
                else if (reqid.StartsWith("GetWeaponCategory"))
                {
                    // The weapon category GUID is read again from the untouched request Data and
                    // forwarded as LinkedID.
                    Guid WeaponCategoryId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetWeaponCategory",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = WeaponCategoryId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetWeaponCategory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetWeaponCategory`", true);
                }
                else if (reqid.StartsWith("GetWeaponCaliber"))
                {
                    // The caliber GUID is forwarded in LinkedID, in the same way.
                    Guid WeaponCaliberId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetWeaponCaliber",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = WeaponCaliberId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetWeaponCaliber`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetWeaponCaliber`", true);
                }
                else if (reqid.StartsWith("GetAmmunitionCategories"))
                {
                    // This branch is tested before the GetAmmunition branch, so the longer id is
                    // handled here rather than caught by the shorter prefix. The category GUID
                    // goes out as LinkedID.
                    Guid AmmunitionCategoryId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetAmmunitionCategories",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = AmmunitionCategoryId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetAmmunitionCategories`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetAmmunitionCategories`", true);
                }
                else if (reqid.StartsWith("GetAmmunition"))
                {
                    // Handles ids that start with GetAmmunition but are not ammunition categories;
                    // the ammunition GUID is forwarded as LinkedID.
                    Guid AmmunitionId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetAmmunition",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = AmmunitionId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetAmmunition`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetAmmunition`", true);
                }
                else if (reqid.StartsWith("GetTarget"))
                {
                    // Target lookups forward the target GUID in LinkedID.
                    Guid TargetId = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetTarget",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = TargetId
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetTarget`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetTarget`", true);
                }
                else if (reqid.StartsWith("GetWeaponHandoutHistoryDeep"))
                {
                    // Forwards the raw weapon list JSON in Data, together with the shooter's
                    // LinkedId as LinkedID.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetWeaponHandoutHistoryDeep",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = shooter.LinkedId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetWeaponHandoutHistoryDeep`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetWeaponHandoutHistoryDeep`", true);
                }
                else if (reqid.StartsWith("GetSalesDataHistory"))
                {
                    // The date text is forwarded exactly as received, so the remote side does its
                    // own parsing.
                    string data = req_resp.Data;

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetSalesDataHistory",
                            ClientUserId = comm.ShooterUserId,
                            Data = data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetSalesDataHistory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetSalesDataHistory`", true);
                }
                else if (reqid.StartsWith("GetSalesDataHistoryDeep"))
                {
                    // Forwards the sales history list JSON unchanged in Data.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetSalesDataHistoryDeep",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetSalesDataHistoryDeep`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetSalesDataHistoryDeep`", true);
                }
                else if (reqid.StartsWith("GetWalletTransactionHistory"))
                {
                    // The wallet id goes out as LinkedID and the current local time as text in
                    // Data. DateTime.ToString without arguments uses the current culture's format.
                    Guid walletId = Guid.Parse(req_resp.Data);
                    string dateText = DateTime.Now.ToString();

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetWalletTransactionHistory",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = walletId,
                            Data = dateText
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetWalletTransactionHistory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetWalletTransactionHistory`", true);
                }
                else if (reqid.StartsWith("GetAttendanceHistory"))
                {
                    // The payload is read as a ShooterDataModel and serialized again with Json()
                    // before forwarding, so only the fields that type defines are passed on. This
                    // object is separate from shooter.
                    ShooterDataModel shooterr = JsonConvert.DeserializeObject<ShooterDataModel>(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetAttendanceHistory",
                            ClientUserId = comm.ShooterUserId,
                            Data = shooterr.Json()
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetAttendanceHistory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetAttendanceHistory`", true);
                }
                else if (reqid.StartsWith("GetCaliberTypes"))
                {
                    // The caliber types relay forwards the GUID parsed from Data as LinkedID.
                    Guid CaliberTypesUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetCaliberTypes",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = CaliberTypesUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetCaliberTypes`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetCaliberTypes`", true);
                }
                else if (reqid.StartsWith("GetWeaponTypes"))
                {
                    // Weapon types are relayed the same way, keyed by the GUID parsed from Data.
                    Guid WeaponTypesUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetWeaponTypes",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = WeaponTypesUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetWeaponTypes`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetWeaponTypes`", true);
                }
                else if (reqid.StartsWith("GetAttendanceStatusType"))
                {
                    // Attendance status types take the same GUID-in-LinkedID relay.
                    Guid AttendanceStatusTypeUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetAttendanceStatusType",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = AttendanceStatusTypeUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetAttendanceStatusType`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetAttendanceStatusType`", true);
                }
                else if (reqid.StartsWith("GetMemberCategories"))
                {
                    // Member categories take the same GUID-in-LinkedID relay.
                    Guid MemberCategoriesUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetMemberCategories",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = MemberCategoriesUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetMemberCategories`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetMemberCategories`", true);
                }
                else if (reqid.StartsWith("GetUserRoles"))
                {
                    // User roles take the same GUID-in-LinkedID relay.
                    Guid UserRolesUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetUserRoles",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = UserRolesUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetUserRoles`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetUserRoles`", true);
                }
                else if (reqid.StartsWith("GetCanteenItems"))
                {
                    // Canteen items take the same GUID-in-LinkedID relay.
                    Guid CanteenItemsUser = Guid.Parse(req_resp.Data);

                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetCanteenItems",
                            ClientUserId = comm.ShooterUserId,
                            LinkedID = CanteenItemsUser
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetCanteenItems`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetCanteenItems`", true);
                }
                else if (reqid.StartsWith("EndOfDay"))
                {
                    // Runs EndOfDay again with the same flags and the current time, without the
                    // LiveSync preparation. It then leaves the if-chain and reaches the shared
                    // send block below instead of returning.
                    await App.Engine.Database.EndOfDay(App.Engine.IsGunCage, App.Engine.IsCanteen, DateTime.Now);
                }
                else if (reqid.StartsWith("GetShootersForEndOfDay"))
                {
                }
                else if (reqid.StartsWith("ClientServerCompare"))
                {
                }
                else if (reqid.StartsWith("ClientRequestLiveSyncConnect"))
                {
                }
                else if (reqid.StartsWith("UpdatedIntroduceeRegister"))
                {
                    // Every newline is removed from the payload before it is wrapped in the
                    // forwarded LiveSyncRequest.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "UpdatedIntroduceeRegister",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data.Replace("\n", "")
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `UpdatedIntroduceeRegister`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `UpdatedIntroduceeRegister`", true);
                }
                else if (reqid.StartsWith("SaveWeaponHandoutHistory"))
                {
                    // The handout record JSON is forwarded unchanged in Data.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "SaveWeaponHandoutHistory",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `SaveWeaponHandoutHistory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `SaveWeaponHandoutHistory`", true);
                }
                else if (reqid.StartsWith("GetSytarexCategory"))
                {
                    // The Sytarex relays forward the original payload in Data, with no LinkedID.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetSytarexCategory",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetSytarexCategory`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetSytarexCategory`", true);
                }
                else if (reqid.StartsWith("GetSytarexResults"))
                {
                    // Results use the same Data-only relay as categories.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetSytarexResults",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetSytarexResults`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetSytarexResults`", true);
                }
                else if (reqid.StartsWith("GetSytarexCards"))
                {
                    // Cards use the same Data-only relay.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "GetSytarexCards",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `GetSytarexCards`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `GetSytarexCards`", true);
                }
                else if (reqid.StartsWith("GetUserTagTypes"))
                {
                }
                else if (reqid.StartsWith("GetUserTags"))
                {
                }
                else if (reqid.StartsWith("SaveSetting"))
                {
                }
                else if (reqid.StartsWith("GetUserSettings"))
                {
                }
                else if (reqid.StartsWith("ExportFile"))
                {
                    // Export relays forward the PdfResult JSON in Data.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "ExportFile",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `ExportFile`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `ExportFile`", true);
                }
                else if (reqid.StartsWith("ExportFileRequest"))
                {
                }
                else if (reqid.StartsWith("DeleteFile"))
                {
                    // Deletion is relayed the same way, with the original PdfResult JSON in Data.
                    Debug.WriteLine(te.Message);
                    LiveSyncDeviceCommunication comm = (App.Engine.Communication.LiveSyncDevice.Where(comm => comm.ShooterUserId == shooter?.UserId).WhereNotTimeout().FirstOrDefault());
                    if (comm is not null)
                    {
                        _ResponseSocket.SendFrame(new LiveSyncRequest()
                        {
                            RequestID = "DeleteFile",
                            ClientUserId = comm.ShooterUserId,
                            Data = req_resp.Data
                        }.Json());
                        LiveSyncRequest req = comm.RequestQueue.DequeueResponse();
                        if (req_resp.RequestID != null)
                        {
                            req_resp.Data = req.Data;
                            _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                        }
                        return ("Succeeded - `DeleteFile`", true);
                    }
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    return ("Succeeded - `DeleteFile`", true);
                }
                else
                {
                    // An id that matches none of the branches skips the device lookup and takes
                    // the next shared poll response directly.
                    LiveSyncRequest reqi = LiveSyncPollSupportServer.ClientResponse.DequeueResponse();
                    if (req_resp.RequestID != null)
                    {
                        req_resp.Data = reqi.Data;
                        _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);
                    }
                    // The status text names no id on this path.
                    return ("Succeeded - ``", true);
                }

                // Reached only from the empty branches and the EndOfDay branch, which fall out of
                // the if-chain. It repeats the wrapping rule without the pipe delimiters, so each
                // Contains becomes a plain substring search over the whole list text.
                const string ignoresDetection = "|Update|Delete|Get|Save|UpdatedIC|UpdatedCL|" +
                                                "UpdatedSE|UpdatedShooterPresenceJsonAdditions|UpdatedMemberCategory|UpdatedLinkedGuardHistory|IsShooterPresenceAbleToSelfMointor|"+
                                                "UpdateWeaponPropertiesFromWeaponDataManagement|UpdatedIntroduceeRegister|UpdateClientLiveSyncProperties|";

                // Without delimiters, a prefix is excluded wherever it appears in the list.
                // "ClientServerCompare" starts with "Client", which occurs inside
                // "UpdateClientLiveSyncProperties", so it goes out unwrapped. None of the prefixes
                // of "GetShootersForEndOfDay", nor the full id, appear in the list, so it is
                // wrapped. Short ids such as "EndOfDay" or "SaveSetting" fail the length tests
                // first.
                if (reqid.Length >= 15
                    && !ignoresDetection.Contains(reqid.Substring(0, 6))
                    && req_resp.RequestID != null
                    && reqid.Length >= 19
                    && (!ignoresDetection.Contains(reqid.Substring(0, 9))
                        || reqid.Substring(0, 9) == "IsShooter")
                    && (!ignoresDetection.Contains(reqid.Substring(0, 10))
                        || reqid.Substring(0, 10) == "SaveWeapon")
                    && (!ignoresDetection.Contains(reqid.Substring(0, 15))
                        || reqid.Substring(0, 15) == "UpdateWeaponPr")
                    && !ignoresDetection.Contains(reqid))
                {
                    // Same decrement-and-encrypt step as the normal path, applied to whatever Data
                    // holds now, which is still the request payload when the awaited call never
                    // completed.
                    LiveSyncChangeCount -= 1;
                    req_resp.Data = Helpers.Tools.CryptoTools.EncryptEmbedded("{" + string.Join(",", LiveSyncChangeCount, req_resp.Data) + "}", AppConfig.Configuration);
                }

                // After this send, control leaves the catch block and reaches the final ("Failed",
                // false) return.
                _ResponseSocket.SendFrame(req_resp.RequestID + "\n" + req_resp.Data);

            }
            catch (OperationCanceledException oce)
            {
                // Cancellation gets its own text: the exception type, then the parsed id if any,
                // then the message, all in RequestID with empty Data. TaskCanceledException
                // derives from OperationCanceledException, so cancelled tasks also end up here.
                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse("") { RequestID = "Failed - `OperationCanceledException`/`" + req_resp?.RequestID + "`" + oce.Message, Data = string.Empty }));
                // The message went to the client, so only the stack trace is written to debug
                // output.
                Debug.WriteLine(oce.StackTrace);
            }
            catch (Exception e)
            {
                // Every other exception, such as FormatException from Guid.Parse or a JSON reading
                // error, is reported as "Failed - " followed by the id in backticks and the
                // message. The id part is empty when req_resp was never set.
                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse("") { RequestID = "Failed - `" + req_resp?.RequestID + "`" + e.Message, Data = string.Empty }));
                Debug.WriteLine(e.StackTrace);
            }
            // Shared exit for both error handlers and for the timeout fall-through path.
            return ("Failed", false);

            // Local helper called before end-of-day work. It triggers LiveSync inflation only when
            // a MainSetting value exists and App.Engine.LiveSync is still null; otherwise it does
            // nothing.
            async Task checkNotNullAndInflateLiveSync()
            {
                // If the main setting is missing, inflation is skipped and LiveSync stays as it
                // was for the database call that follows.
                if (await App.Engine.SettingsManagement.GetSetting(SettingsKey.MainSetting) != null)
                {
                    if (App.Engine.LiveSync == null)
                        Helpers.Tools.Initialization.LiveSyncInflating();
                }
            }
        }
    }
}
