/*
 * Dispatches JSON requests arriving at the live sync server to the database managers and returns a
 * JSON reply. RequestLiveSyncProcedures deserializes a ClientServerRequest, picks a handler by its
 * ModelName, deserializes the Data payload into the matching model, awaits the manager's Update
 * and records the outcome in RequestCompleted before serializing the response. Some branches also
 * change shared in-memory state, chiefly CustomSettingsParameters.
 * RequestExternalSyncClientsProcedures serves mobile clients: it registers a device, returns the
 * last connected client, or stores incoming files. Its file branch runs only while
 * ShowShootingCardNumber is false, and the other method sets that flag from setting "84".
 */
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Services;
using PrinoVex.Database.Managers;
using PrinoVex.Database.Models;
using PrinoVex.Database;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Processes a request received by the live sync server. based on the model name
        /// the request is routed to the appropriate handler. Save record request, initial data request,
        /// save all records request. Also Delete Records request.
        /// </summary>
        /// <param name="request">request as a string</param>
        /// <returns>Response to be sent</returns>
        private async Task<string> RequestLiveSyncProcedures(string request)
        {
            // A payload that is not a valid ClientServerRequest makes this call throw. Nothing in
            // this method catches that, so the exception reaches the caller.
            ClientServerRequest? cs = JsonConvert.DeserializeObject<ClientServerRequest>(request);
            Logboek.Info($"Received server request: {cs.ModelName} (id: {cs.Id})");

            // The response is built from the request before any handler runs, so every branch
            // below only fills in RequestCompleted, Data or TransactionId on it.
            ClientServerResponse response = new(cs);
            switch (cs.ModelName)
            {
                // Logon, poll and unknown-shooter messages are acknowledged as completed without
                // touching the data or the database.
                case "PP_SaveClientLogon":
                    response.RequestCompleted = true;
                    break;
                case "PP_PollServerRequest":
                    response.RequestCompleted = true;
                    break;
                case "PP_RequestUnknownShooter":
                    response.RequestCompleted = true;
                    break;
                case "PP_UpdateAttendance":
                    Attendance att = JsonConvert.DeserializeObject<Attendance>(cs.Data);
                    // A payload that deserializes to null is reported as not completed. Otherwise
                    // the result of the manager's Update becomes the completion flag. Most update
                    // branches below follow this same pattern.
                    response.RequestCompleted = att != null? await AttendanceRecords.Update(att) : false;
                    break;
                case "PP_NrtaTransfer":
                    ShooterDataModel shooter = JsonConvert.DeserializeObject<ShooterDataModel>(cs.Data);
                    // Completion is set to true before the insert runs. The caller learns the
                    // outcome of the insert through TransactionId.
                    response.RequestCompleted = true;

                    // Doubling each single quote keeps the shooter id and the request id inside
                    // the quoted literals of the SQL text built below.
                    string shooterId = $"{shooter.ShooterId}".Replace("'", "''");
                    string requestId = $"{cs.Id}".Replace("'", "''");
                    // The row is stamped with the local time in the dd-MM-yy HH:mm:ss text format,
                    // and SharpshooterProcessed starts as the string 'False'.
                    string sql = $"Insert into TrainingsResults(ShooterId,Timestamp,SharpshooterProcessed,RequestId) Values('{shooterId}','{DateTime.Now.ToString("dd-MM-yy HH:mm:ss")}','False','{requestId}')";
                    // InsertRow receives the finished SQL text and the table name, and its return
                    // value becomes the response's TransactionId.
                    response.TransactionId = CommonData.Datastore.InsertRow(sql, "TrainingsResults");

                    break;
                case "UpdateWeaponCategory":
                    WeaponCategory wc = JsonConvert.DeserializeObject<WeaponCategory>(cs.Data);
                    response.RequestCompleted = wc != null ? await MemberWeaponCategories.Update(wc) : false;
                    break;
                case "PP_UpdatePisa":
                    Caliber? pisa = JsonConvert.DeserializeObject<Caliber>(cs.Data);
                    if (pisa != null)
                    {
                        // One Localization object carries the caliber's name as Value and its Id
                        // as Key. It is saved three times, and only Language changes between the
                        // awaited calls.
                        Localization loc = new();
                        loc.Value = pisa.Caliber1;
                        loc.Key = pisa.Id.ToString();
                        loc.Language = "SY";
                        if (loc != null)
                        {
                            await Localization.Update(loc);
                            loc.Language = "F";
                            await Localization.Update(loc);
                            loc.Language = "FB";
                            await Localization.Update(loc);
                        }

                        // The four caliber-related tables are updated one after another, and each
                        // step is awaited even when an earlier one returned false.
                        bool calibersUpdated = await Calibers.Update(pisa);
                        bool calSharpshooterStatusUpdated = await CaliberSharpShooterStatus.UpdateCaliberToOneCompetitionRule(pisa.CompetitionRule, pisa.Id);
                        bool calibersBeltedUpdated = await CalibersBelted.Update(pisa.Id, pisa.Belted);
                        bool calibersRestrictionsUpdated = await CalibersRestrictions.Update(pisa.Id, pisa.Restriction);
                        // The nested conditional yields true only when all four updates returned
                        // true. For example, if only the restrictions update fails, the request is
                        // reported as not completed.
                        response.RequestCompleted = calibersUpdated && calSharpshooterStatusUpdated && calibersBeltedUpdated ? calibersRestrictionsUpdated ? true : false : false;
                    }
                    else
                        response.RequestCompleted = false;
                    break;
                case "savewephmd":
                    SaveWeaponResponse? swr = JsonConvert.DeserializeObject<SaveWeaponResponse>(cs.Data);
                    response.RequestCompleted = swr != null ? await Weapons.Update(swr) : false;
                    break;
                case "PP_UpdateWeaponProp":
                    WeaponProps? wProp = JsonConvert.DeserializeObject<WeaponProps>(cs.Data);
                    response.RequestCompleted = wProp != null ? await WeaponsProps.Update(wProp) : false;
                    break;
                case "PP_SaveMemberWeaponCategories":
                    AmmunitionCategories? ac = JsonConvert.DeserializeObject<AmmunitionCategories>(cs.Data);
                    response.RequestCompleted = ac != null ? await AmmunitionCategories.Update(ac): false;
                    break;
                case "PP_UpdateAmmunition":
                    Ammunition? ma = JsonConvert.DeserializeObject<Ammunition>(cs.Data);
                    response.RequestCompleted = ma != null ? await Ammunitions.Update(ma) : false;
                    break;
                case "PP_SaveTarget":
                    Target? mt = JsonConvert.DeserializeObject<Target>(cs.Data);
                    response.RequestCompleted = mt != null ? await Targets.Update(mt) : false;
                    break;
                case "PP_UpdateWallet":
                    List<WalletTransactionHistory>? walletTransactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(cs.Data);
                    // For wallet history, a null payload counts as completed (true). This differs
                    // from most branches, where null means false.
                    response.RequestCompleted = walletTransactions != null ? await Wallets.Update(walletTransactions) : true;
                    break;
                case "PP_UpdateSalesData":
                    SalesDataHistory? sh = JsonConvert.DeserializeObject<SalesDataHistory>(cs.Data);
                    // A null sales-history payload is likewise reported as completed rather than
                    // failed.
                    response.RequestCompleted = sh != null? await SalesDataHistories.Update(sh) : true;
                    break;
                case "PP_UpdateAttendanceHistory":
                    AttendanceHistory? ah = JsonConvert.DeserializeObject<AttendanceHistory>(cs.Data);
                    response.RequestCompleted = ah != null ? await AttendanceHistories.Update(ah) : false;
                    break;
                case "UpdateCaliberTypes":
                    CaliberTypes? ct = JsonConvert.DeserializeObject<CaliberTypes>(cs.Data);
                    response.RequestCompleted = ct != null ? await CaliberTypess.Update(ct) : false;
                    break;
                case "UpdateWeaponTypes":
                    WeaponTypes? wt = JsonConvert.DeserializeObject<WeaponTypes>(cs.Data);
                    response.RequestCompleted = wt != null ? await WeaponTypess.Update(wt) : false;
                    break;
                case "UpdateAttendanceStatusType":
                    AttendanceStatusType? ast = JsonConvert.DeserializeObject<AttendanceStatusType>(cs.Data);
                    response.RequestCompleted = ast != null ? await AttendanceStatusTypes.Update(ast) : false;
                    break;
                case "UpdateMemberCategories":
                    MemberCategories? mc = JsonConvert.DeserializeObject<MemberCategories>(cs.Data);
                    response.RequestCompleted = mc != null ? await MemberCategoriess.Update(mc) : false;
                    break;
                case "UpdateUserRoles":
                    UserRoles? ur = JsonConvert.DeserializeObject<UserRoles>(cs.Data);
                    response.RequestCompleted = ur != null ? await UserRoless.Update(ur) : false;
                    break;
                case "PP_SaveCanteenItems":
                    CanteenItems? ci = JsonConvert.DeserializeObject<CanteenItems>(cs.Data);
                    response.RequestCompleted = ci != null ? await CanteenItemss.Update(ci) : false;
                    break;
                case "PP_AddWallet":
                    Wallet? Wallet = JsonConvert.DeserializeObject<Wallet>(cs.Data);
                    // Adding a wallet also uses Wallets.Update, here with a single Wallet instead
                    // of a transaction list, and a null payload counts as completed.
                    response.RequestCompleted = Wallet != null ? await Wallets.Update(Wallet) : true;
                    break;
                case "PP_AddIntroducee":
                    IntroduceeRegister? IntroduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>(cs.Data);
                    response.RequestCompleted = IntroduceeRegister != null ? await IntroduceeRegisters.Update(IntroduceeRegister) : true;
                    break;
                case "savewephndhist":
                    SaveWeaponHandoutHistoryResponse? svr = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(cs.Data);
                    // The handout-history record is copied field by field from the received
                    // response. Its Date is the server's current local time, not a value taken
                    // from the payload.
                    SaveWeaponHandoutHistory saveWep = new SaveWeaponHandoutHistory();
                    saveWep.WeaponHandoutId = svr.WeaponHandoutId;
                    saveWep.ShooterId = svr.ShooterId;
                    saveWep.AuthorizationId = svr.AuthorizationId;
                    saveWep.Date = DateTime.Now.ToString("dd-MM-yy HH:mm:ss");
                    saveWep.WeaponId = svr.WeaponId;
                    saveWep.EndDate = svr.EndDate;
                    saveWep.StartDate = svr.StartDate;
                    saveWep.Pincode = svr.PinCode;
                    saveWep.IsInterest = svr.IsInterest;
                    saveWep.CaliberTypeId = svr.CaliberTypeId;
                    saveWep.IsExpired = svr.IsExpired;
                    response.RequestCompleted = svr != null ? await SaveWeaponsHandoutHistories.Update(saveWep) : false;
                    break;
                case "PP_UpdateSytarexTypes":
                    SytarexTypes? SytarexTypes = JsonConvert.DeserializeObject<SytarexTypes>(cs.Data);
                    response.RequestCompleted = SytarexTypes != null ? await SytarexTypess.Update(SytarexTypes) : false;
                    break;
                case "PP_UpdateSytarexResult":
                    SytarexResults? SytarexResults = JsonConvert.DeserializeObject<SytarexResults>(cs.Data);
                    response.RequestCompleted = SytarexResults != null ? await SytarexResultss.Update(SytarexResults) : false;
                    break;
                case "PP_UpdateSytarexCard":
                    SytarexCards? SytarexCards = JsonConvert.DeserializeObject<SytarexCards>(cs.Data);
                    // A null card payload counts as completed, and so do null payloads for the
                    // user tag types and user tags below.
                    response.RequestCompleted = SytarexCards != null ? await SytarexCardss.Update(SytarexCards) : true;
                    break;
                case "PP_UpdateUserTagTypes":
                    UserTagTypes? userTagTypes = JsonConvert.DeserializeObject<UserTagTypes>(cs.Data);
                    response.RequestCompleted = userTagTypes != null ? await UserTagTypess.Update(userTagTypes) : true;
                    break;
                case "PP_UpdateUserTags":
                    UserTags? userTags = JsonConvert.DeserializeObject<UserTags>(cs.Data);
                    response.RequestCompleted = userTags != null ? await UserTagss.Update(userTags) : true;
                    break;
                case "PP_SaveLogging":
                    Logging? Loggings = JsonConvert.DeserializeObject<Logging>(cs.Data);
                    // Completion reflects only whether the payload deserialized. The save call
                    // that follows returns nothing that is checked here.
                    response.RequestCompleted = Loggings != null;
                    Logger.Instance.SaveLoggingToDb(Loggings);
                    break;
                // Last-postcode and sync-data messages are acknowledged without any processing.
                case "PP_SaveLastPostCode":
                    response.RequestCompleted = true;
                    break;
                case "PP_UpdateSettings":
                    Setting? settings = JsonConvert.DeserializeObject<Setting>(cs.Data);
                    // The setting is written through Settingss.Update first. The in-memory
                    // parameters below change only when that write reports success.
                    response.RequestCompleted = await Settingss.Update(settings);

                    if(response.RequestCompleted)
                    {
                        if (settings != null && settings.Value != null)
                        {
                            // Ids "60" and "61" are encrypted only after the awaited Update has
                            // returned, so the encrypted string is what reaches
                            // CustomSettingsParameters.
                            switch (settings.Id)
                            {
                                case "60":
                                    settings.Value = new EncryptionService().EncryptString(settings.Value); break;
                                case "61":
                                    settings.Value = new EncryptionService().EncryptString(settings.Value); break;
                            }
                        }
                        // Each known setting id maps to one CustomSettingsParameters property. Ids
                        // not listed leave the in-memory parameters unchanged.
                        switch(settings.Id)
                        {
                            case "60": CustomSettingsParameters.RedSysPassword = settings.Value; break;
                            case "61": CustomSettingsParameters.RedSysTerminal = settings.Value; break;
                            case "62": CustomSettingsParameters.RedSysMerchant = settings.Value; break;
                            // A null or empty value for id "63" is treated as "false" before
                            // parsing. Any other text must be "true" or "false" in any letter
                            // case, or bool.Parse throws.
                            case "63": CustomSettingsParameters.TestMode = bool.Parse(settings.Value == null || settings.Value == "" ? "false" : settings.Value); break;
                            // A null prefix is stored as an empty string.
                            case "80": CustomSettingsParameters.Prefix = settings.Value ?? ""; break;
                            // The remaining boolean ids are parsed directly, and id "101" is
                            // parsed as an integer. A value that does not parse throws out of this
                            // method, because this branch has no try block.
                            case "84": CustomSettingsParameters.ShowShootingCardNumber= bool.Parse(settings.Value); break;                            
                            case "85": CustomSettingsParameters.ForceShootingCardNumberInputOnPreorder = bool.Parse(settings.Value); break;
                            case "86": CustomSettingsParameters.NationalCategoryIsTriggered = bool.Parse(settings.Value); break;
                            case "90": CustomSettingsParameters.RestrictionOfMembersRule = bool.Parse(settings.Value); break;
                            case "96": CustomSettingsParameters.TwoCompetitionNumbersRule = bool.Parse(settings.Value); break;
                            case "97": CustomSettingsParameters.OneCompetitionNumberRule = bool.Parse(settings.Value); break;
                            case "110": CustomSettingsParameters.ShowAppliedFilters = bool.Parse(settings.Value); break;
                            case "101": CustomSettingsParameters.NumberOfDays = int.Parse(settings.Value); break;
                        }
                    }
                    break;
                case "PP_SaveSyncData":
                    response.RequestCompleted = true;
                    break;
                case "PP_SaveIntSettings":
                    UserSettings? userSettings = JsonConvert.DeserializeObject<UserSettings>(cs.Data);
                    response.RequestCompleted = userSettings != null ? await UserSettingss.Update(userSettings) : false;
                    break;
                case "PP_SavePdfDocument":
                    PdfResult? pdfResult = JsonConvert.DeserializeObject<PdfResult>(cs.Data);
                    // Completion is reported as true whether or not a PDF is produced.
                    response.RequestCompleted = true;
                    if (pdfResult != null)
                    {
                        // Because the first operand alone is MethodType == 2, a PDF is created
                        // whenever MethodType is 2, whatever the email and value list hold.
                        if (pdfResult.MethodType == 2 ||
                            (pdfResult.MethodType == 2 &&
                             pdfResult.EmailAddress != "" &&
                             pdfResult.ArrayDbValues != null && pdfResult.ArrayDbValues.Count > 0))
                        {                            
                            // CreatePdfFile returns a print job id and hands back the file name
                            // through the out parameter.
                            long printJobId = Receipts.CreatePdfFile(pdfResult, out string? filename);

                            // An email is sent only when there is a non-empty address and a
                            // non-empty value list.
                            if (pdfResult.MethodType == 2 &&
                                pdfResult.EmailAddress != "" &&
                                pdfResult.ArrayDbValues != null && pdfResult.ArrayDbValues.Count > 0)
                            {
                                // The subject combines elements 4 and 3 of ArrayDbValues, so the
                                // list needs at least five entries or indexing throws.
                                await MultiPlatformTools.EmailMessage($"Bewijs voor {pdfResult.ArrayDbValues?[4].ToString()} {pdfResult.ArrayDbValues?[3].ToString()}", [pdfResult.EmailAddress], []);
                            }
                        }

                    }
                    break;
                default:
                    // Any ModelName not matched above is treated as a SQL request. The Data text
                    // is converted to UTF-8 bytes and passed through ByteSplit with the arguments
                    // 512 and 1024.
                    string xmlRequest = MultiPlatformTools.ByteSplit(Encoding.UTF8.GetBytes(cs.Data), 512, 1024);

                    try
                    {
                        Logboek.Info($"Received sql request: {xmlRequest}");
                        // The query result becomes the response's Data. This is the only branch
                        // that returns a payload beyond the completion flag.
                        response.Data = CommonData.Datastore.SqlQueryRequest(xmlRequest);

                        response.RequestCompleted = true;
                    }
                    catch (Exception ex)
                    {
                        response.RequestCompleted = false;
                        Logboek.WriteError(ex);
                        Logger.Instance.Log(ex);
                    }
                    break;
            }
            // The response is serialized in every branch that finishes, including those that set
            // RequestCompleted to false.
            return JsonConvert.SerializeObject(response);

        }

        /// <summary>
        /// Processes a request received by the mobile. based on the model name
        /// the request is routed to the appropriate handler.
        /// </summary>
        /// <param name="request">request as a string</param>
        /// <returns>Response to be sent</returns>
        private async Task<string> RequestExternalSyncClientsProcedures(string request)
        {
            // An empty string is the reply for unusable input, an unknown ModelName, or a failed
            // device update.
            string response = string.Empty;
            RequestLiveSyncClientConnect? messageReceived = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request);
            // A request that fails to deserialize, or that has an empty DeviceModel, is dropped
            // before any branch runs.
            if (messageReceived == null || messageReceived.DeviceModel == "")
                return response;

            switch (messageReceived.ModelName)
            {
                case "modalujpin":
                    // The device record is rebuilt from the message fields. IsConnected arrives as
                    // text, so bool.Parse throws unless it reads "true" or "false".
                    LiveSyncClientConnect liveSyncClient = new();
                    liveSyncClient.Ip = messageReceived.Ip;
                    liveSyncClient.HostName = messageReceived.HostName;
                    liveSyncClient.Platform = messageReceived.Platform;
                    liveSyncClient.DeviceName = messageReceived.DeviceName;
                    liveSyncClient.DeviceId = messageReceived.DeviceId;
                    liveSyncClient.IsConnected = bool.Parse(messageReceived.IsConnected);
                    liveSyncClient.DeviceModel = messageReceived.DeviceModel;
                    liveSyncClient.Manufacturer = messageReceived.Manufacturer;
                    liveSyncClient.Version = messageReceived.Version;

                    // "OK" is returned only when LiveSyncClients.Update reports success. Otherwise
                    // the reply stays empty.
                    if (await LiveSyncClients.Update(liveSyncClient))
                        response = "OK";

                    break;
                case "getmodalujpin":
                    // The last connected client is serialized straight into the reply text.
                    response = JsonConvert.SerializeObject(LiveSyncClients.GetLastConnectedClient());
                    break;

                case "shootingcards":
                    // Incoming files are accepted only while ShowShootingCardNumber is false. That
                    // value is set through setting id "84" in RequestLiveSyncProcedures.
                    if(!CustomSettingsParameters.ShowShootingCardNumber)
                    {
                        List<File>? files = JsonConvert.DeserializeObject<List<File>>(messageReceived.Data);
                        if (files != null && files.Count > 0)
                        {
                            // The broadcast names a single file directly, or joins the names with
                            // commas. For example, a.pdf and b.pdf give "...ontvangen: a.pdf,
                            // b.pdf".
                            Models.BroadcastMessage message = new Models.BroadcastMessage(WeakReferenceMessenger.Default, files.Count == 1 ? $"Documenten van mobiele app ontvangen: {files[0].FileName}" : $"Documenten van mobiele app ontvangen: {string.Join(", ", files.Select(f => f.FileName))}");
                            message.Send();

                            // Files go to a SharedFiles folder under the app data directory.
                            // CreateDirectory does nothing if the folder already exists.
                            string? filesFolder = Path.Combine(FileSystem.AppDataDirectory, "SharedFiles");
                            Directory.CreateDirectory(filesFolder);

                            foreach (File f in files)
                            {
                                try
                                {
                                    // A new GUID prefix keeps two uploads with the same name from
                                    // overwriting each other, and Path.GetFileName drops any
                                    // directory part the sender included.
                                    string fileName = $"{Guid.NewGuid()}_{Path.GetFileName(f.FileName)}";
                                    string filePath = Path.Combine(filesFolder,fileName);
                                    // The bytes are written to disk first. The file is then
                                    // reopened as a stream for DbCommitDocument, and that stream
                                    // is disposed at the end of each loop pass.
                                    await System.IO.File.WriteAllBytesAsync(filePath, f.Data);

                                    using FileStream? fs = new FileStream(filePath, FileMode.Open);

                                    DbCommitDocument(fs, fileName);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is logged and the loop continues with
                                    // the next file, so one bad file does not stop the rest.
                                    Logger.Instance.Log(ex);
                                }
                            }
                        }
                    }
                    break;
            }

            return response;
        }

    }
}
