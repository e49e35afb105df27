/*
 * Answers requests that clients send as text: a leading marker character decides whether the
 * message is handled, and the rest is JSON naming a request type and an id. Most request types
 * read one list through DataLayer or ShooterDataMethods, store it as JSON in the Data of a
 * response that echoes the request type and id, and pass that response to Send with a tag made
 * from RESID and the type. Shooter requests also send one extra message per changed-date record.
 * The two delta-sync requests push a database file to the caller's address and port through
 * FileTransfer, and then a per-client zip, which IsInsideFolder must accept first.
 */
using PrinoVex.Communication.Contracts;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Methods;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Inside each case, replies are handed to Send or FileTransfer.SendFile one call after
    /// another, so the order of calls in a case is the order in which messages are handed over.
    /// </summary>
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Dispatches one received message. Only the delta-sync cases use ipaddress and port, as
        /// the file-transfer target; table replies go through Send, which takes no address. data
        /// must be non-empty, because data[0] is read before any check. Each await finishes before
        /// the next step, so nothing is sent until its database read completes, and a case's
        /// replies go out in the order written.
        /// </summary>
        private async Task ProcessReceivedCommandFromClient(IPAddress ipaddress, int port, string data)
        {
            // Only the first character is the marker. Everything from index 1 on is payload, which
            // is why every deserialize below uses Substring(1).
            char marker = data[0];
            // A message with any other marker is dropped: it is not parsed and gets no reply.
            if (marker == Constants.CommunicationConstants.MARKER_RECEIVE_AS_EXPECTED)
            {
                // Malformed JSON after the marker throws from DeserializeObject before any
                // response is built.
                ClientServerRequest request = JsonConvert.DeserializeObject<ClientServerRequest>(data.Substring(1));
                // ret echoes Request and RequestId so the client can pair the reply with its
                // request; only Data differs between the table cases. Cases that send one message
                // per record build their own response objects instead.
                ClientServerRequestResponse ret = new ClientServerRequestResponse
                {
                    Request = request.Request,
                    RequestId = request.RequestId
                };
                // Cases match on constant values. A request type with no case falls to default and
                // gets no reply.
                switch (request.Request)
                {
                    // Every table case follows one pattern: await the list, serialize it into
                    // ret.Data as a JSON string, then serialize ret itself. The list therefore
                    // travels as a JSON string nested inside the outer JSON, and the client must
                    // deserialize twice. To add a table, copy these lines with a new constant and
                    // a new DataLayer call.
                    case CommunicationConstants.REQUEST_TYPE_ATTENDANCETYPE:
                        List<AttendanceStatusType> requestattendancetype = await DataLayer.Instance.GetAttendanceStatusTypes();
                        ret.Data = JsonConvert.SerializeObject(requestattendancetype);
                        // The tag is RESID followed directly by the request type, so every table
                        // reply carries a tag unique to its type.
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_AMMO:
                        List<Ammunition> requestammo = await DataLayer.Instance.GetAmmunition();
                        ret.Data = JsonConvert.SerializeObject(requestammo);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_AMMO_CATEGORIES:
                        List<AmmunitionCategories> requestammocategories = await DataLayer.Instance.GetAmmunitionCategories();
                        ret.Data = JsonConvert.SerializeObject(requestammocategories);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_USERTAGS:
                        // Two requests cover user tags. This one takes no id, while the
                        // USERTAGSBLOB case converts RequestId to an id and calls
                        // GetUserTagsAllBlob with it.
                        List<UserTags> requestusertags = await DataLayer.Instance.GetUserTagsAllNoBlob();
                        ret.Data = JsonConvert.SerializeObject(requestusertags);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_USERTAGTYPES:
                        List<UserTagTypes> requestusertagtypes = await DataLayer.Instance.GetUserTagTypes();
                        ret.Data = JsonConvert.SerializeObject(requestusertagtypes);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_USERROLES:
                        List<UserRoles> requestuserroles = await DataLayer.Instance.GetUserRoles();
                        ret.Data = JsonConvert.SerializeObject(requestuserroles);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_SETTINGS:
                        List<Setting> requestsettings = await DataLayer.Instance.GetSettingsTable();
                        ret.Data = JsonConvert.SerializeObject(requestsettings);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_USERSETTINGS:
                        List<UserSettings> requestusersettings = await DataLayer.Instance.GetUserSettings();
                        ret.Data = JsonConvert.SerializeObject(requestusersettings);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONCALIBERS:
                        List<Caliber> requestweaponcalibers = await DataLayer.Instance.GetCalibers();
                        ret.Data = JsonConvert.SerializeObject(requestweaponcalibers);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_CALIBERTYPES:
                        List<CaliberTypes> requestcalibertype = await DataLayer.Instance.GetCaliberTypes();
                        ret.Data = JsonConvert.SerializeObject(requestcalibertype);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ATTENDANCE:
                        List<Attendance> requestattendance = await DataLayer.Instance.GetAttendanceAll();
                        ret.Data = JsonConvert.SerializeObject(requestattendance);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ATTENDANCEHISTORY:
                        List<AttendanceHistory> requestattendancehistory = await DataLayer.Instance.GetAttendanceHistoryAll();
                        ret.Data = JsonConvert.SerializeObject(requestattendancehistory);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_INTRODUCEES:
                        List<IntroduceeRegister> requestintroducees = await DataLayer.Instance.GetIntroducees();
                        ret.Data = JsonConvert.SerializeObject(requestintroducees);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_MEMBERSCATEGORIES:
                        List<MemberCategories> requestmembercategories = await DataLayer.Instance.GetMemberCategories();
                        ret.Data = JsonConvert.SerializeObject(requestmembercategories);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_TARGETTICK:
                        // The three tick requests here and below all return List<Target> from
                        // different DataLayer calls. With the element type the same, only the
                        // echoed Request and the tag tell the client which list it received.
                        List<Target> requesttargettick = await DataLayer.Instance.GetAldiTargetTickResult();
                        ret.Data = JsonConvert.SerializeObject(requesttargettick);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ADVHANGGUNTICK:
                        List<Target> requestadvhangguntick = await DataLayer.Instance.GetAldiAdvancedHandGunTickResult();
                        ret.Data = JsonConvert.SerializeObject(requestadvhangguntick);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONSCATEGORIES:
                        List<WeaponCategory> requestweaponscategories = await DataLayer.Instance.GetWeaponCategories();
                        ret.Data = JsonConvert.SerializeObject(requestweaponscategories);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ICCRESULTS:
                        List<SytarexResults> requesticcresults = await DataLayer.Instance.GetSytarexResults();
                        ret.Data = JsonConvert.SerializeObject(requesticcresults);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONTYPES:
                        List<WeaponTypes> requestweapontypes = await DataLayer.Instance.GetWeaponTypes();
                        ret.Data = JsonConvert.SerializeObject(requestweapontypes);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONTICK:
                        List<Target> requestweapontick = await DataLayer.Instance.GetAldiWeaponTickResult();
                        ret.Data = JsonConvert.SerializeObject(requestweapontick);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ICCTYPES:
                        List<SytarexTypes> requesticctypes = await DataLayer.Instance.GetSytarexTypes();
                        ret.Data = JsonConvert.SerializeObject(requesticctypes);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_ICCCARDS:
                        List<SytarexCards> requesticccards = await DataLayer.Instance.GetSytarexCards();
                        ret.Data = JsonConvert.SerializeObject(requesticccards);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONHISTORY:
                        List<WeaponsHandoutHistory> requestweaponhistory = await DataLayer.Instance.GetWeaponsHandoutHistoryAll();
                        ret.Data = JsonConvert.SerializeObject(requestweaponhistory);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WEAPONS:
                        List<Weapons> requestweapons = await DataLayer.Instance.GetWeaponsAll();
                        ret.Data = JsonConvert.SerializeObject(requestweapons);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_WALLETHISTORY:
                        List<WalletTransactionHistory> requestwallethistory = await DataLayer.Instance.GetWalletTransactionHistoryAll();
                        ret.Data = JsonConvert.SerializeObject(requestwallethistory);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_CANTEENHISTORY:
                        List<SalesDataHistory> requestcanteenhistory = await DataLayer.Instance.GetSalesDataHistoryGreater();
                        ret.Data = JsonConvert.SerializeObject(requestcanteenhistory);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_CANTEENITEMS:
                        List<CanteenItems> requestcanteenitems = await DataLayer.Instance.GetCanteenItems();
                        ret.Data = JsonConvert.SerializeObject(requestcanteenitems);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_TYPE_SHOOTERSDATA:
                        // Shooter data comes from the static ShooterDataMethods call rather than
                        // from DataLayer.Instance, and the list is later reused to drive the
                        // per-member loop.
                        List<ShooterDataModel> shooters = await Database.Methods.ShooterDataMethods.GetAllShooterDataAsync();
                        ret.Data = JsonConvert.SerializeObject(shooters);
                        // The full shooter list is sent before any changed-date message, so it is
                        // handed over ahead of the per-member records.
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        // DateChanged
                        foreach(ShooterDataModel shooter in shooters)
                        {
                            // One awaited query per shooter, run in sequence. Example: 3 shooters
                            // with 2 records each give 3 extra reads, 1 list message and 6 date
                            // messages. A shooter with no records adds no message.
                            List<MemberChangedDateResponse> memberChangedDates = await DataLayer.Instance.GetDataChangedByMemberNr(shooter.MemberNr);
                            foreach (MemberChangedDateResponse memberdate in memberChangedDates)
                            {
                                // Each record goes in its own response. The type is
                                // MEMBERDATECHANGED rather than the incoming request type, but the
                                // incoming RequestId is still carried.
                                ClientServerRequestResponse reqResponse = new ClientServerRequestResponse
                                {
                                    Request = CommunicationConstants.REQUEST_TYPE_MEMBERDATECHANGED,
                                    RequestId = request.RequestId,
                                    Data = JsonConvert.SerializeObject(memberdate)
                                };
                                // The tag uses the MEMBERDATECHANGED constant, not ret.Request, so
                                // these messages are tagged differently from the shooter list sent
                                // just before.
                                Send(JsonConvert.SerializeObject(reqResponse), $"{CommunicationConstants.RESID}{CommunicationConstants.REQUEST_TYPE_MEMBERDATECHANGED}");
                            }

                        }
                        break;
                    case CommunicationConstants.REQUEST_TYPE_MEMBERCHANGEDDATE:
                        // Here RequestId carries a member number rather than a pairing id. It must
                        // convert to an int, or Convert.ToInt32 throws and nothing is sent.
                        int MemberNu = Convert.ToInt32(request.RequestId);
                        ShooterDataModel memberShooter = await Database.Methods.ShooterDataMethods.GetShooterDataAsync(MemberNu);
                        // Only this member's changed-date records go out, one message each, in the
                        // same shape as in the shooter-data case. No ret reply is sent, so a
                        // member with no records gets no message at all.
                        List<MemberChangedDateResponse> memberChangedDates2 = await DataLayer.Instance.GetDataChangedByMemberNr(MemberNu);
                        foreach (MemberChangedDateResponse memberdate in memberChangedDates2)
                        {
                            ClientServerRequestResponse reqResponse2 = new ClientServerRequestResponse
                            {
                                Request = CommunicationConstants.REQUEST_TYPE_MEMBERDATECHANGED,
                                RequestId = request.RequestId,
                                Data = JsonConvert.SerializeObject(memberdate)
                            };
                            Send(JsonConvert.SerializeObject(reqResponse2), $"{CommunicationConstants.RESID}{CommunicationConstants.REQUEST_TYPE_MEMBERDATECHANGED}");
                        }
                        break;
                    case CommunicationConstants.REQUEST_TYPE_USERTAGSBLOB:
                        // RequestId again carries a numeric id, converted the same way as in the
                        // member case, and the call throws if the conversion fails.
                        int usertagid = Convert.ToInt32(request.RequestId);
                        List<UserTags> usertagsblob = await DataLayer.Instance.GetUserTagsAllBlob(usertagid);
                        ret.Data = JsonConvert.SerializeObject(usertagsblob);
                        Send(JsonConvert.SerializeObject(ret), $"{CommunicationConstants.RESID}{ret.Request}");
                        break;
                    case CommunicationConstants.REQUEST_DELTASYNC_CLIENTCONNECT:
                        // The payload after the marker is parsed a second time, now as
                        // RequestDeltaSyncClientConnect. Its RequestId names the zip to look for.
                        RequestDeltaSyncClientConnect requestDeltaSyncClientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(data.Substring(1));
                        // The install directory comes from the ZALDAVEX_INSTALLDIR setting, and
                        // paths are joined with backslashes. Example: install dir C:\P gives
                        // C:\P\Documents\BasisAdmin.db. A null setting interpolates as empty,
                        // giving \Documents\BasisAdmin.db.
                        string localpath = await DataMethods.GetSettingBySettingName(CommunicationConstants.ZALDAVEX_INSTALLDIR);
                        string pathtodoc = $@"{localpath}\Documents\BasisAdmin.db";
                        // Task.Run runs SendFile on the thread pool. Awaiting it keeps the
                        // database file ahead of the zip, and both files carry the
                        // REQUEST_DELTASYNC_SERVER tag.
                        await Task.Run(() => FileTransfer.SendFile(ipaddress, port, pathtodoc, $"{CommunicationConstants.REQUEST_DELTASYNC_SERVER}"));
                        string mobilepath = $@"{localpath}{CommunicationConstants.ZALDAVEX_MOBILELIBRARYPATH}";
                        // RequestId comes from the client and goes straight into the file name, so
                        // the check below decides whether this path is used.
                        string filenfilemobile = $@"{mobilepath}\{requestDeltaSyncClientConnect.RequestId}.zip";
                        // Example: with mobilepath C:\P\M and RequestId ..\..\Documents\x, the
                        // file resolves to C:\Documents\x.zip. That falls outside C:\P\M\, so no
                        // zip is sent. A zip that does not exist is also skipped, with no reply.
                        if (IsInsideFolder(mobilepath, filenfilemobile) && File.Exists(filenfilemobile))
                        {
                            await Task.Run(() => FileTransfer.SendFile(ipaddress, port, filenfilemobile, $"{CommunicationConstants.REQUEST_DELTASYNC_SERVER}"));
                        }
                        break;
                    // Runs the same steps as the client-connect case: the database file first,
                    // then the zip named by RequestId if it lies inside the mobile folder and
                    // exists.
                    case CommunicationConstants.REQUEST_DELTASYNC_PARAMETERS:
                        RequestDeltaSyncClientConnect requestDeltaSyncClientConnect2 = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(data.Substring(1));
                        string v = Database.Methods.DataMethods.GetParameterValueFromDeltaSync(requestDeltaSyncClientConnect2.RequestId).ToString();
                        string localpath2 = await DataMethods.GetSettingBySettingName(CommunicationConstants.ZALDAVEX_INSTALLDIR);
                        string pathtodoc2 = $@"{localpath2}\Documents\BasisAdmin.db";
                        await Task.Run(() => FileTransfer.SendFile(ipaddress, port, pathtodoc2, $"{CommunicationConstants.REQUEST_DELTASYNC_SERVER}"));
                        string mobilepath2 = $@"{localpath2}{CommunicationConstants.ZALDAVEX_MOBILELIBRARYPATH}";
                        string filenfilemobile2 = $@"{mobilepath2}\{requestDeltaSyncClientConnect2.RequestId}.zip";
                        if (IsInsideFolder(mobilepath2, filenfilemobile2) && File.Exists(filenfilemobile2))
                        {
                            await Task.Run(() => FileTransfer.SendFile(ipaddress, port, filenfilemobile2, $"{CommunicationConstants.REQUEST_DELTASYNC_SERVER}"));
                        }
                        break;
                    // Unknown request types end here without a reply.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the path starts with the folder, so
        /// relative segments cannot place a file outside it.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // A null or empty folder means the current directory. Trailing separators are trimmed
            // and exactly one is appended, so C:\P\M and C:\P\M\ both become C:\P\M\, and a
            // sibling such as C:\P\M2\a.zip does not match the prefix.
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses . and .. segments, so the comparison sees where the path
            // really points. Relative paths resolve against the process's current directory.
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, so C:\p\m\A.zip counts as inside C:\P\M\. The folder
            // path itself without a trailing separator fails, because the prefix ends with one.
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
