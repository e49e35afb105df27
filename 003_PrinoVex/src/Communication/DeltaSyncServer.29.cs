/*
 * Answers one JSON request from a connected TCP client. The text is parsed into a
 * ClientServerRequest, and its Request name selects one case of a single switch. That case fills
 * one ClientServerRequestResponse with a Response status and usually a Result payload, which it
 * reads from or writes to App.Engine.Database or passes to an App.Engine method. After the switch
 * the response is serialized, sent back on the same client, and the connection is closed, so each
 * connection carries exactly one request and one reply. Logging mostly depends on
 * App.Engine.CommnDebugging; a few update failures and the API version check always log.
 */
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using PrinoVex.Communication.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Holds the server-side request dispatcher; ProcesRequest keeps no state between calls and reads
/// everything it needs from App.Engine.
/// </summary>
internal class DeltaSyncServer
{
    /// <param name="client">De geconnecte client</param>
    /// <param name="clientIp">Ip adres zip client</param>
    private async Task ProcesRequest(TcpClient? client, string request, string? clientIp)
    {
        // content is nullable; when it is null, every content?.Request below yields null, no case
        // matches, and the default case still produces a reply. The named cases use content.Result
        // directly because they are only reached with a non-null content.
        ClientServerRequest? content = ClientServerRequest.FromJson(request);
        // Every reply is built with App.Engine.CommunicationsPassword, read anew for each request.
        ClientServerRequestResponse req = new(App.Engine.CommunicationsPassword);

        // The reply ID echoes the request name so the client can pair them: a GetWeapons request
        // gets the ID Response_GetWeapons, and a null content gives just Response_.
        req.RequestID = "Response_" + content?.Request;
        // ret starts as the same object as req, but UploadOrReplaceMembersToServer replaces ret
        // with a different object, so everything after the switch must use ret and not req.
        ClientServerRequestResponse ret = req;
        // Nearly every branch, including most error branches, sets Response to DataReceived, so a
        // client tells success from failure by the Result text. Only DownloadForUpdate,
        // RetrieveNewVersion and the API version check in GetMembersToSync report Failed or ERROR.
        switch (content?.Request)
        {
            // From here down to GetWeapons, each case reads a whole list from the database and
            // returns it unchanged as Result, with no input taken from the request.
            case "GetAmmunition":
                    List<Ammunition>? result33 = await App.Engine.Database.GetAmmunition();
                    ret.Response = "DataReceived";
                    ret.Result = result33;
                break;

            case "GetAmmunitionCategories":
                List<AmmunitionCategories> result34 = await App.Engine.Database.GetAmmunitionCategories();
                ret.Response = "DataReceived";
                ret.Result = result34;
                break;

            case "GetCalibers":
                List<Caliber> result35 = await App.Engine.Database.GetCalibers();
                ret.Response = "DataReceived";
                ret.Result = result35;
                break;

            case "GetCalibersTypes":
                List<CaliberTypes> result36 = await App.Engine.Database.GetCalibersTypes();
                ret.Response = "DataReceived";
                ret.Result = result36;
                break;

            case "GetSytarexResults":
                List<SytarexResults> result32 = await App.Engine.Database.GetSytarexResults();
                ret.Response = "DataReceived";
                ret.Result = result32;
                break;

            case "GetSytarexTypes":
                List<SytarexTypes> result31 = await App.Engine.Database.GetSytarexTypes();
                ret.Response = "DataReceived";
                ret.Result = result31;
                break;

            case "GetSytarexCards":
                List<SytarexCards> result = await App.Engine.Database.GetSytarexCards();
                ret.Response = "DataReceived";
                ret.Result = result;
                break;

            case "GetSetting":
                List<Setting> result1 = await App.Engine.Database.GetSetting();
                ret.Response = "DataReceived";
                ret.Result = result1;
                break;

            case "GetUserRoles":
                List<UserRoles> result2 = await App.Engine.Database.GetUserRoles();
                ret.Response = "DataReceived";
                ret.Result = result2;
                break;

            case "GetUserTagTypes":
                List<UserTagTypes> result4 = await App.Engine.Database.GetUserTagTypes();
                ret.Response = "DataReceived";
                ret.Result = result4;

                break;

            case "GetUserTags":
                List<UserTags> result3 = await App.Engine.Database.GetUserTags();
                ret.Response = "DataReceived";
                ret.Result = result3;

                break;

            case "GetWeaponCategories":
                List<WeaponCategory> result6 = await App.Engine.Database.GetWeaponCategories();
                ret.Response = "DataReceived";
                ret.Result = result6;
                break;

            // The braces give this case its own scope for result30; the break inside them still
            // leaves the switch.
            case "GetWeaponsHandoutHistory":
                {
                    List<WeaponsHandoutHistory> result30 = await App.Engine.Database.GetWeaponsHandoutHistory();
                    ret.Response = "DataReceived";
                    ret.Result = result30;
                    break;
                }

            case "GetWeaponTypes":
                List<WeaponTypes> result5 = await App.Engine.Database.GetWeaponTypes();
                ret.Response = "DataReceived";
                ret.Result = result5;
                break;

            case "GetWeapons":
                List<Weapons> result7 = await App.Engine.Database.GetWeapons();
                ret.Response = "DataReceived";
                ret.Result = result7;
                break;

            // The raw Result string is handed to the engine without being parsed here, and the
            // reply is an immediate acknowledgement that carries no outcome.
            case "UpdateZaldaVexApp":
                App.Engine.SendPrinoVexApp(content.Result);
                ret.Response = "DataReceived";
                break;

            // The payload is JSON for one CanteenItems row. A JSON null deserializes to null and
            // is acknowledged without inserting anything. Malformed JSON throws and is caught
            // below, where it is logged only when debugging is on.
            case "AddCanteenItems":
                try
                {
                    CanteenItems? ci = JsonConvert.DeserializeObject<CanteenItems>(content.Result);
                    if (ci == null)
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "AddCanteenItems", "Data =  NULL", null, false);
                        ret.Response = "DataReceived";
                        break;
                    }
                    // ClientDateAdded keeps the client's timestamp when one was sent and falls
                    // back to the server clock only when it is missing. ServerDateAdded is always
                    // overwritten with server time.
                    ci.ClientDateAdded ??= DateTime.Now;
                    ci.ServerDateAdded = DateTime.Now;
                    // The code treats a result above zero as success. A zero is only logged, and
                    // the reply is DataReceived either way.
                    int resultAddItem = await App.Engine.Database.Database.InsertAsync(ci);
                    ret.Response = "DataReceived";

                    // With debugging off the case ends here, so the success and failure logs below
                    // are skipped.
                    if (App.Engine.CommnDebugging == false)
                        break;

                    if (resultAddItem > 0)
                        App.Engine.AddLog("INFO", "AddCanteenItems", "Item toegevoegd " + ci.Id, null, false);
                    else
                        App.Engine.AddLog("ERROR", "AddCanteenItems", "Item NIET toegevoegd " + ci.Id, null, false);
                }
                catch (Exception ex)
                {
                    ret.Response = "DataReceived";
                    if (App.Engine.CommnDebugging)
                        App.Engine.AddLog("ERROR", "AddCanteenItems", ex);
                }
                break;

            case "UpdateAmmunition":
                try
                {
                    // Same parse rules as AddCanteenItems: a JSON null is acknowledged without
                    // writing, and a parse or update failure is caught.
                    Ammunition? a = JsonConvert.DeserializeObject<Ammunition>(content.Result);
                    if (a == null)
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "Setting", "Data =  NULL", null, false);
                        ret.Response = "DataReceived";
                        break;
                    }
                    // DateChanged is stamped with server time before the update, so any
                    // DateChanged value sent by the client is discarded.
                    a.DateChanged = DateTime.Now;
                    await App.Engine.Database.Database.UpdateAsync(a);
                    ret.Response = "DataReceived";
                }
                catch (Exception ex)
                {
                    // Unlike AddCanteenItems, this failure is logged whether or not debugging is
                    // on.
                    ret.Response = "DataReceived";
                    App.Engine.AddLog("ERROR", "UpdateAmmunition - ammunition", ex);
                }

                break;

            case "UpdateSetting":
                try
                {
                    Setting? s = JsonConvert.DeserializeObject<Setting>(content.Result);
                    if (s == null)
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "Setting", "Data =  NULL", null, false);
                        ret.Response = "DataReceived";
                        break;
                    }
                    // The Setting is written exactly as received; no timestamp is set here, unlike
                    // UpdateAmmunition.
                    await App.Engine.Database.Database.UpdateAsync(s);
                    ret.Response = "DataReceived";
                }
                catch (Exception ex)
                {
                    ret.Response = "DataReceived";
                    App.Engine.AddLog("ERROR", "UpdateSetting - UpdateSetting", ex);
                }

                break;

            case "AddSetting":
                try
                {
                    Setting? s = JsonConvert.DeserializeObject<Setting>(content.Result);
                    if (s == null)
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "AddSetting", "Data =  NULL", null, false);
                        ret.Response = "DataReceived";
                        break;
                    }
                    // Inserts a new Setting row under the same null and exception handling as
                    // UpdateSetting. The reply does not say whether the insert wrote a row.
                    await App.Engine.Database.Database.InsertAsync(s);
                    ret.Response = "DataReceived";
                }
                catch (Exception ex)
                {
                    ret.Response = "DataReceived";
                    App.Engine.AddLog("ERROR", "UpdateSetting - UpdateSetting", ex);
                }

                break;

            case "RetrieveUserSettings":
                {
                    // Returns every UserSettings row, whereas GetUserSettings below filters by one
                    // Guid.
                    List<UserSettings> resultUserSettings = await App.Engine.Database.GetUserSettings();
                    ret.Response = "DataReceived";
                    ret.Result = resultUserSettings;

                    break;
                }
            case "UpdateUserSettings":
                try
                {
                    UserSettings? userSettings = JsonConvert.DeserializeObject<UserSettings>(content.Result);
                    // A null payload is skipped silently, with no log even in debug mode, and is
                    // still acknowledged.
                    if (userSettings is not null)
                    {
                        await App.Engine.Database.Database.UpdateAsync(userSettings);
                    }
                    ret.Response = "DataReceived";
                }
                catch (Exception ex)
                {
                    ret.Response = "DataReceived";
                    App.Engine.AddLog("ERROR", "UpdateUserSettings", ex);
                }
                break;

            case "CheckNewVersion":
                // Starts the engine's updater with three boolean flags whose meaning lives in
                // RunUpdater. The reply carries no Result and does not report the updater's
                // outcome.
                App.Engine.RunUpdater(true, false,true);
                ret.Response = "DataReceived";
                break;

            case "DownloadForUpdate":
                {
                    StringBuilder stringBuilder = new();
                    string? deplpoyPath = App.Engine.Database.GetSetting(SettingEnum.UpdatePath).ConfigSetting;
                    // IsWellFormedUriString returns false for null, so an unset UpdatePath setting
                    // also takes the Failed branch with the explanatory text.
                    if (Uri.IsWellFormedUriString(deplpoyPath, UriKind.RelativeOrAbsolute) == false)
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "DownloadForUpdate", "Incorrect adres: " + deplpoyPath);
                        stringBuilder.Append("Fout, adres bestand niet correct ingevuld, in de instellingen van de server");
                        ret.Response = "Failed";
                        ret.Result = stringBuilder.ToString();
                    }
                    else
                    {
                        // On a valid path the version record goes back in ret.Version, not Result,
                        // so the client must read that property.
                        PrinoVex.Database.Models.Version result80 = await App.Engine.Database.GetVersion();
                        ret.Version = result80;
                        ret.Response = "DataReceived";
                    }

                    break;
                }

            // Reads the file named by App.Engine.AppDeploymentFile from the UpdatePath location
            // and returns its bytes Base64-encoded in Result. If that file is empty, it retries
            // with a path built from the executing assembly's Location.
            case "RetrieveNewVersion":
                {
                    if (App.Engine.CommnDebugging)
                        App.Engine.AddLog("INFO", "RetrieveNewVersion", "RetrieveUpdates.Zip");
                    string? deplpoyPath1 = App.Engine.Database.GetSetting(SettingEnum.UpdatePath).ConfigSetting;
                    StringBuilder stringBuilder1 = new();
                    byte[]? file = null;
                    Exception? exception = null;
                    if (Uri.IsWellFormedUriString(deplpoyPath1, UriKind.RelativeOrAbsolute))
                    {
                        string path;
                        // If Path.Combine throws, the exception is kept, path falls back to the
                        // bare file name, and the read below is skipped in favour of the Failed
                        // reply.
                        try
                        {
                            path = Path.Combine(deplpoyPath1 ?? "", App.Engine.AppDeploymentFile);
                            if (App.Engine.CommnDebugging)
                                App.Engine.AddLog("INFO", "RetrieveNewVersion", "Bestand gevonden: " + path);
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                            path = Path.Combine("", App.Engine.AppDeploymentFile);
                            if (App.Engine.CommnDebugging)
                                App.Engine.AddLog("ERROR", "DownloadForUpdate", "Bestand niet gevonden: " + path);
                        }

                        if (exception == null)
                        {
                            file = await File.ReadAllBytesAsync(path);

                            // A zero-length file is treated like a missing one and triggers the
                            // second attempt next to the server assembly.
                            if (file is null || file.Length == 0)
                            {
                                string? serverExecutableLocation = Assembly.GetExecutingAssembly().Location;
                                path = Path.Combine(serverExecutableLocation ?? "", App.Engine.AppDeploymentFile);
                                file = await File.ReadAllBytesAsync(path);
                                if (file is null)
                                {
                                    ret.Response = "Failed";
                                    ret.Result = "Bestand niet gevonden";
                                    if (App.Engine.CommnDebugging)
                                        App.Engine.AddLog("ERROR", "DownloadForUpdate", "Bestand niet gevonden: " + path);
                                }
                                else
                                {
                                    ret.Response = "DataReceived";
                                    // Base64 keeps binary data inside the JSON reply; every 3
                                    // bytes become 4 characters, so a 300-byte file becomes a
                                    // 400-character string.
                                    ret.Result = Convert.ToBase64String(file);
                                    if (App.Engine.CommnDebugging)
                                        App.Engine.AddLog("INFO", "DownloadForUpdate", "Bestand gevonden: " + path);
                                }
                            }
                            else
                            {
                                ret.Response = "DataReceived";
                                ret.Result = Convert.ToBase64String(file);
                                if (App.Engine.CommnDebugging)
                                    App.Engine.AddLog("INFO", "DownloadForUpdate", "Bestand gevonden: " + path);
                            }
                        }

                        // Reached only when building the path threw; path then holds just the
                        // deployment file name, which is what the log shows.
                        if (exception != null)
                        {
                            ret.Response = "Failed";
                            ret.Result = "LocalUpdater.Zip niet gevonden";
                            if (App.Engine.CommnDebugging)
                                App.Engine.AddLog("ERROR", "DownloadForUpdate", "Adres LocalUpdater.Zip: " + path + " niet gevonden");
                        }
                    }
                    else
                    {
                        if (App.Engine.CommnDebugging)
                            App.Engine.AddLog("ERROR", "DownloadForUpdate", "Incorrect adres: " + deplpoyPath1);
                        stringBuilder1.Append("Fout, adres bestand niet correct ingevuld, in de instellingen van de server");
                        ret.Response = "Failed";
                        ret.Result = stringBuilder1.ToString();
                    }

                    break;
                }

            case "GetSettings":
                break;

            // Delta sync: the client sends its API version, the time of its last sync and the
            // shooters it holds. The reply holds the shooters, Sytarex cards and settings changed
            // since that time.
            case "GetMembersToSync":
                {
                    // Client and server must both speak version 2. A null request object gives a
                    // null ApiVersion, which also fails this check, so requestDelta is known to be
                    // non-null after it.
                    const int desiredVersion = 2;

                    DeltaSyncClientRequest? requestDelta = JsonConvert.DeserializeObject<DeltaSyncClientRequest>(content.Result);


                    if (requestDelta?.ApiVersion != desiredVersion)
                    {
                        string errorMessage = $@"The API version of the server '{desiredVersion}' and the DeltaSyncClientRequest object are not the same '{requestDelta?.ApiVersion}'.";
                        App.Engine.AddLog("ERROR", "DeltaSyncServerApi", "ApiVersion", new Exception(errorMessage));
                        ret.Response = "ERROR";
                        // Unlike most failures, this one sets Response to ERROR, and Result
                        // contains <br> markup ahead of the detailed message.
                        ret.Result = $"To update server and client then do a new setup!<br><br>{errorMessage}";
                        break;
                    }
                    else
                    {
                        ret.Response = "DataReceived";
                    }



                    // ClientLastSyncDateTime may be null. A lifted comparison against null is
                    // false, so a null cutoff selects no members here, and the same null is passed
                    // to the card and setting queries.
                    DateTime? desiredDateTime = requestDelta.ClientLastSyncDateTime;

                    DeltaSyncResponse response = new()
                    {
                        DeleteMemberIds = [],
                        UpdatedMembers = [],
                    };

                    // Change dates for all shooters are loaded once and filtered in memory. With a
                    // cutoff of 10:00, a shooter changed at exactly 10:00 is included because the
                    // test is >=, while one changed at 09:59 is not.
                    List<MemberChangedDateResponse> membersChanged = await App.Engine.Database.GetShootersLastUpdated();

                    List<ShooterDataModel> updatedMembers = [];

                    foreach (ShooterDataModel shooter in membersChanged.Where(w => w.DateChanged >= desiredDateTime).Select(s => s.ShooterDataModel))
                    {
                        updatedMembers.Add(shooter);
                    }

                    List<MemberChangedDateResponse> memberChangedDateResponses = [];


                    // For each shooter the client reports that also appears in the change list,
                    // the current record is reloaded by Id and paired with the current server
                    // time. Ids the database no longer returns are skipped.
                    List<ShooterDataModel> members = requestDelta.ActiveShooterIds;

                    foreach (ShooterDataModel member in members)
                    {
                        if (!membersChanged.Where(m => m.ShooterDataModel is not null).Any(c => c.ShooterDataModel?.Id == member.Id))
                            continue;
                        ShooterDataModel? shooter = await App.Engine.Database.GetShooter(member.Id);
                        if (shooter is null)
                            continue;

                        memberChangedDateResponses.Add(new MemberChangedDateResponse()
                        {
                            ShooterDataModel = shooter,
                            DateChanged = DateTime.Now
                        });
                    }

                    // Only updatedMembers is placed in the reply; DeleteMemberIds stays the empty
                    // list created above.
                    response.UpdatedMembers = updatedMembers;

                    // Cards and settings use the same cutoff as the members, so one sync time
                    // covers all three collections.
                    response.SytarexCards = await App.Engine.Database.GetSytarexCards(desiredDateTime);
                    response.Settings = await App.Engine.Database.GetSetting(desiredDateTime);

                    ret.Result = response;
                    break;
                }
            case "GetCanteenItemsWhere":
                // The Where and WithQuery cases pass the client's Result string straight to the
                // database method, which alone decides how it is interpreted.
                ret.Result = await App.Engine.Database.GetCanteenItemsWhere(content.Result);
                ret.Response = "DataReceived";
                break;
            case "GetWeaponsHandoutHistoryWhere":
                // Failures in this query are caught and logged only when debugging; Result then
                // stays unset.
                try
                {
                    ret.Result = await App.Engine.Database.GetWeaponsHandoutHistoryWhere(content.Result);

                    ret.Response = "DataReceived";
                }
                catch (Exception ex)
                {
                    if (App.Engine.CommnDebugging)
                        App.Engine.AddLog("ERROR", "ProcesRequest", ex);
                }
                break;

            case "GetWeaponsHandoutReason":
                List<WeaponsHandoutHistoryReason> weaponsHandoutHistoryReason = await App.Engine.Database.GetWeaponsHandoutReason();
                ret.Result = weaponsHandoutHistoryReason;

                ret.Response = "DataReceived";
                break;

            case "GetUserSettings":
                // The condition is true when the text is not a valid Guid. That case answers with
                // an error text but still reports DataReceived.
                if (!Guid.TryParse(content.Result, out Guid userSettingsID) == true)
                {
                    ret.Result = "ERROR mismatch Member ID";
                    ret.Response = "DataReceived";

                    break;
                }

                List<UserSettings> usersettings = await App.Engine.Database.GetUserSetting(userSettingsID);
                ret.Result = usersettings;

                ret.Response = "DataReceived";

                break;

            case "GetTargets":
                List<Target> targets = await App.Engine.Database.GetTargets();
                ret.Result = targets;

                ret.Response = "DataReceived";

                break;

            case "GetIntroduceesWhere":
                ret.Result = await App.Engine.Database.GetIntroduceesWhere(content.Result);


                ret.Response = "DataReceived";
                break;

            case "GetAttendancesStatusType":
                List<AttendanceStatusType> attendancesStatus = await App.Engine.Database.GetAttendancesStatusType();
                ret.Result = attendancesStatus;

                ret.Response = "DataReceived";

                break;

            case "GetMemberCategories":
                List<MemberCategories> memberCategories = await App.Engine.Database.GetMembersCategories();
                ret.Result = memberCategories;

                ret.Response = "DataReceived";

                break;

            case "GetShootersFiltered":
                // This is the only case that checks the caller's address through CheckIpAllowed. A
                // refused caller gets the same error text used for a bad member ID, and clientIp
                // may be null here.
                if (!App.Engine.CheckIpAllowed(clientIp))
                {
                    ret.Result = "ERROR mismatch Member ID";
                    ret.Response = "DataReceived";
                }
                else
                {

                    String source = content.Result;

                    List<ShooterDataModel>? allShootersFiltered = await App.Engine.Database.GetShootersFiltered(source);
                    ret.Result = allShootersFiltered;

                    ret.Response = "DataReceived";
                }

                break;

            case "GetShootersCount":

                int allShootersCount = await App.Engine.Database.GetShootersCount();
                ret.Result = allShootersCount;

                ret.Response = "DataReceived";

                break;

            case "GetShootersCountWithQuery":
                // Same counting method as GetShootersCount, but called with the client's query
                // string to count a subset.
                int allShootersCountWithQuery = await App.Engine.Database.GetShootersCount(content.Result);
                ret.Result = allShootersCountWithQuery;

                ret.Response = "DataReceived";

                break;

            case "GetMembersNameAndId":
                List<ShooterDataModel>? membersNameAndID = await App.Engine.Database.GetMembersNameAndId();
                ret.Result = membersNameAndID;

                ret.Response = "DataReceived";


                break;

            case "GetAllMembersWithQuery":
                List<ShooterDataModel>? membersWithQuery = await App.Engine.Database.GetMembers(content.Result);
                ret.Result = membersWithQuery;


                ret.Response = "DataReceived";


                break;

            case "GetOrUpdateMemberById":
                // Only reads the shooter by Id. A malformed Guid and an unknown Id each get their
                // own error text in Result, and both report DataReceived.
                if (!Guid.TryParse(content.Result, out Guid memberID) == true)
                {
                    ret.Result = "ERROR mismatch Member ID";
                    ret.Response = "DataReceived";

                    break;
                }

                {
                    ShooterDataModel? shooterFromId = await App.Engine.Database.GetShooter(memberID);
                    if (shooterFromId is null)
                    {
                        ret.Result = "ERROR";
                        ret.Response = "DataReceived";

                        break;
                    }
                    ret.Result = shooterFromId;

                    ret.Response = "DataReceived";
                }

                break;

            case "GetMemberDateChanged":
                if (!Guid.TryParse(content.Result, out Guid memberIDDate) == true)
                {
                    ret.Result = "ERROR mismatch Member ID";

                    ret.Response = "DataReceived";

                    break;
                }

                // Returns the change record for one shooter, the single-member counterpart of the
                // list used in GetMembersToSync.
                MemberChangedDateResponse? memberChanged = await App.Engine.Database.GetShooterLastUpdated(memberIDDate);
                ret.Result = memberChanged;

                ret.Response = "DataReceived";

                break;

            case "GetIntroductionDocumentsFile":
                IntroductionDocumentsDownloadRequest? documentRequest = JsonConvert.DeserializeObject<IntroductionDocumentsDownloadRequest>(content.Result);

                // The path joins App.Engine.AppDataDir with a name built by
                // IntroductionDocumentsController.GetFileName from the request's GeneratedId and
                // GeneratedFor.
                _ = File.ReadAllBytes(Path.Combine(App.Engine.AppDataDir, IntroductionDocumentsController.GetFileName(documentRequest!.GeneratedId, documentRequest.GeneratedFor)));

                ret.Response = "DataReceived";
                break;

            case "GetRaApiToken":
                string? token = JsonConvert.DeserializeObject<string>(content.Result);


                _ = await App.Engine.Database.LorvanixDatabase.GetRaApiToken(token!);

                ret.Response = "DataReceived";
                break;
            case "SetClosedDayDate":
            {
                App.Engine.SetClosedDayDate();
                ret.Response = "DataReceived";
                break;
            }
            case "GetClosedDayDate":
            {
                // Returns the raw stored string of the DayClosedDate setting, which may be null;
                // the server does not parse it.
                string? date = App.Engine.Database.GetSetting(SettingEnum.DayClosedDate).ConfigSetting;
                ret.Result = date;

                ret.Response = "DataReceived";
                break;
            }

            case "TriggerNewMemberForBarPopup":
            {
                App.Engine.TriggerAttendanceCreated();
                ret.Response = "DataReceived";
                break;
            }

            case "TriggerNewMemberForBarPopUpIds":
            {
                // A payload of JSON null becomes an empty list, so the engine always receives a
                // list.
                List<AttendanceHelper>? query = JsonConvert.DeserializeObject<List<AttendanceHelper>>(content.Result);

                App.Engine.TriggerAttendanceCreatedIdList(query ?? []);
                ret.Response = "DataReceived";
                break;
            }

            case "UploadOrReplaceMembersToServer":

                // ret is replaced by the object UploadMembersToServer returns, so its RequestID
                // and Result come from that method. Only Response is forced to DataReceived
                // afterwards.
                ret = await App.Engine.Database.UploadMembersToServer(content.Result);

                ret.Response = "DataReceived";
                break;

            case "ResetClosedDayDate":
                App.Engine.ResetClosedDayDate();
                ret.Result = "Succes";
                ret.Response = "DataReceived";
                break;

            case "GetVersionDescription":
            {
                string versionList = await App.Engine.GetCurrentAvailableVersions(content.Result);
                ret.Result = versionList;
                ret.Response = "DataReceived";
                break;
            }
            case "UploadVisitors":
            {
                string csvString = content.Result;
                // The CSV text is passed on as received; any parsing happens inside
                // InsertVisitorsFromCsv.
                await App.Engine.Database.InsertVisitorsFromCsv(csvString);
                ret.Response = "DataReceived";
                break;
            }
            case "GetVisitors":
            {
                List<IntroduceeModel> visitors = await App.Engine.Database.GetVisitors();
                ret.Result = visitors;
                ret.Response = "DataReceived";
                break;
            }

            case "DisableFiscalManager":
            {
                App.Engine.SetFiscalCountToDisabled();
                ret.Result = "Succes";
                ret.Response = "DataReceived";
                break;
            }
            default:
            {
                // Unknown names, and a null request, get an explanatory Result instead of an error
                // status, so the client is always answered.
                if (App.Engine.CommnDebugging)
                    App.Engine.AddLog("ERROR", "Unknown message request", "Request --> " + content?.Request);

                ret.Response = "DataReceived";
                ret.Result = "Can't process unknown message request: " + content?.Request;
                break;
            }
        }

        ClientServerRequestResponse response1 = ret;
        // One reply is sent per connection, always before the close below.
        await client.SendMessage(response1.ToJson());

        // ToJson runs a second time for the log, so the debug entry shows the same text that was
        // sent.
        if (App.Engine.CommnDebugging)
            App.Engine.AddLog("INFO", "Stream_ret_" + content?.Request, response1.ToJson());

        client.Close();
    }
}
