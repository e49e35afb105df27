using PrinoVex.Models;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Controls;
using PrinoVex.Communication.Models.HIH;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        private async Task WaitForIncomingDataTask(Socket sender)
        {
            try
            {
                byte[] buffer = new byte[1024 * 1024 * 50]; // 50MB per bericht max.....
                var decoder = Encoding.UTF8.GetDecoder();
                var pending = new Queue<char>();
                var clientConnected = false;
                while (true)
                {
                    var sb = new StringBuilder();
                    var dataStarted = false;
                    var dataEnded = false;
                    var depth = 0;
                    var inString = false;
                    var escaped = false;
                    while (dataEnded == false)
                    {
                        int bytesRec = pending.Count > 0 ? 0 : await sender.ReceiveAsync(buffer, SocketFlags.Partial);
                        if (bytesRec != 0 || pending.Count > 0)
                        {
                            char[] chars = new char[decoder.GetCharCount(buffer, 0, bytesRec)];
                            decoder.GetChars(buffer, 0, bytesRec, chars, 0);
                            foreach (var c in chars)
                                pending.Enqueue(c);
                            while (pending.Count > 0)
                            {
                                char convert = pending.Dequeue();
                                if (convert == '\0')
                                    continue;
                                if (convert == '{' && dataStarted == false)
                                {
                                    // if we get a {, it means our message has been started....
                                    sb.Append(convert);
                                    dataStarted = true;
                                    depth = 1;
                                    inString = false;
                                    escaped = false;
                                }
                                else if (dataStarted == false)
                                    continue;
                                else if (convert == '}' && !inString && --depth == 0)
                                {
                                    // if we get the matching } then we know it has ended
                                    sb.Append(convert);
                                    dataStarted = false;
                                    dataEnded = true;
                                    break;
                                }
                                else
                                {
                                    sb.Append(convert);
                                    if (escaped)
                                        escaped = false;
                                    else if (inString && convert == '\\')
                                        escaped = true;
                                    else if (convert == '"')
                                        inString = !inString;
                                    else if (!inString && convert == '{')
                                        depth++;
                                }
                            }
                        }
                        else
                        {
                            OnClientDisconnected();
                            return;
                        }
                    }

                    var jsonString = sb.ToString();
                    ClientServerRequest requestObject = JsonConvert.DeserializeObject<ClientServerRequest>(jsonString);
                    if (requestObject.Request != "connect" && !clientConnected)
                    {
                        Send("failed", "Response_" + requestObject.Request);
                        continue;
                    }
                    switch (requestObject.Request)
                    {
                        case "connect":
                            var connectData = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(requestObject.Data);
                            clientConnected = OnClientConnection(connectData);
                            if (clientConnected)
                                Send("connected", "Response_connect", Convert.ToBase64String(Cryptography.Encrypt(App.Engine.CommunicationsPassword, connectData.Password)));                            
                            else
                            {
                                Send("failed", "Response_connect");
                                OnClientDisconnected();
                                return;
                            }
                            break;

                        case "log":                            
                            var log = JsonConvert.DeserializeObject<RequestLiveSyncClientLogMessage>(requestObject.Data);
                            break;
                        case "clearbulksyncdata":                                                        
                            PrinoVex.Communication.BulkSyncServer.ClearBulkSyncData(requestObject.Data);                            
                            break;

                        case "clearbulksyncqueue":
                            PrinoVex.Communication.BulkSyncServer.ClearBulkSyncData();
                            break;

                        case "updateshooterdatamodel":
                            try
                            {
                                var shooter = JsonConvert.DeserializeObject<ShooterDataModel>(requestObject.Data);
                                await App.LocalClient.SaveShooter(shooter);
                                Send($"Succesfully saved ClubShooterNr: {shooter.ClubShooterNr} with date: {shooter.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);                                
                            }                            
                            break;

                        case "updaterelation":
                            try
                            {                                
                                var introdReg = JsonConvert.DeserializeObject<IntroduceeRegister>(requestObject.Data);
                                await App.LocalClient.ProcessNewIncommingIntroduceeRegister(introdReg, true);
                                string result = $"Succesfully updated / added: {introdReg.RowGuid} ( change date: {introdReg.LastChangeDate.ToString("yyyyMMdd")})";
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + requestObject.Request, Data = result }), "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            break;

                        case "updateattendance":
                            try
                            {
                                var attendance = JsonConvert.DeserializeObject<Attendance>(requestObject.Data);
                                await App.LocalClient.SaveAttendance(attendance);
                                Send($"Succesfully saved id: {attendance.Id} with date: {attendance.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateweaponcategories":
                            try
                            {
                                var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(requestObject.Data);
                                await App.LocalClient.SaveWeaponCategory(weaponCategory);
                                Send($"Succesfully saved id: {weaponCategory.Id} with date: {weaponCategory.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatecaliber":
                            try
                            {
                                var caliber = JsonConvert.DeserializeObject<Caliber>(requestObject.Data);
                                await App.LocalClient.SaveCaliber(caliber);
                                Send($"Succesfully saved id: {caliber.Id} with date: {caliber.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateweapon":
                            try
                            {
                                var weapon = JsonConvert.DeserializeObject<SaveWeaponResponse>(requestObject.Data);
                                await App.LocalClient.SaveWeapon(weapon);
                                Send($"Succesfully saved id: {weapon.Id} with date: {weapon.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateammunitioncategory":
                            try
                            {
                                var ammoCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(requestObject.Data);
                                await App.LocalClient.SaveAmmunitionCategory(ammoCategory);
                                Send($"Succesfully saved id: {ammoCategory.Id} with date: {ammoCategory.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateammunition":
                            try
                            {
                                var ammo = JsonConvert.DeserializeObject<Ammunition>(requestObject.Data);
                                await App.LocalClient.SaveAmmunition(ammo);
                                Send($"Succesfully saved id: {ammo.Id} with date: {ammo.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatetarget":
                            try
                            {
                                var target = JsonConvert.DeserializeObject<Target>(requestObject.Data);
                                await App.LocalClient.SaveTarget(target);
                                Send($"Succesfully saved id: {target.Id} with date: {target.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatewallet":
                            try
                            {
                                var wallet = JsonConvert.DeserializeObject<Wallet>(requestObject.Data);
                                await App.LocalClient.SaveWalletFromServer(wallet);
                                Send($"Succesfully saved id: {wallet.WalletID} with date: {wallet.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "deletewallettransactionhistories":
                            try
                            {
                                var histories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(requestObject.Data);
                                if (histories.Count < 1)
                                {
                                    Send($"No histories deleted with id: {histories.FirstOrDefault()?.Id}", "Response_" + requestObject.Request);
                                    break;
                                }
                                foreach (var walletTransactionHistory in histories)
                                {
                                    await App.LocalSqlCoonection.DeleteAsync(walletTransactionHistory);
                                    Send($"Succesfully deleted: {walletTransactionHistory.Id} with date: {walletTransactionHistory.AuditCreated.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                                }                                
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatesalesdatahistory":
                            try
                            {
                                var salesHistory = JsonConvert.DeserializeObject<SalesDataHistory>(requestObject.Data);
                                await App.LocalClient.SaveSalesHistory(salesHistory, false);
                                Send($"Succesfully updated/created: {salesHistory.Id} with date: {salesHistory.AuditLastModified.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateattendancehistory":
                            try
                            {
                                var history = JsonConvert.DeserializeObject<AttendanceHistory>(requestObject.Data);
                                await App.LocalClient.SaveAttendanceHistory(history, false);
                                Send($"Succesfully saved/updated: {history.Id} with date: {history.AuditCreated.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatecallibertype":
                            try
                            {
                                var type = JsonConvert.DeserializeObject<CaliberTypes>(requestObject.Data);
                                await App.LocalClient.SaveCaliberType(type);
                                Send($"Succesfully updated/created: {type.Id} with date: {type.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateweapontype":
                            try
                            {
                                var type = JsonConvert.DeserializeObject<WeaponTypes>(requestObject.Data);
                                await App.LocalClient.SaveWeaponType(type);
                                Send($"Succesfully updated/created: {type.Id} with date: {type.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateattendancestatustype":
                            try
                            {
                                var status = JsonConvert.DeserializeObject<AttendanceStatusType>(requestObject.Data);
                                await App.LocalClient.SaveAttendanceStatusType(status);
                                Send($"Succesfully updated/created: {status.Id} with date: {status.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatememberstype":
                            try
                            {
                                var member = JsonConvert.DeserializeObject<MemberCategories>(requestObject.Data);
                                await App.LocalClient.SaveMemberCategorie(member);
                                Send($"Succesfully updated/created: {member.Id} with date: {member.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateusertyperecord":
                            try
                            {
                                var role = JsonConvert.DeserializeObject<UserRoles>(requestObject.Data);
                                await App.LocalClient.SaveUserRoleFromServer(role);
                                Send($"Succesfully updated/created: {role.Id} with date: {role.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatecanteenitem":
                            try
                            {
                                var item = JsonConvert.DeserializeObject<CanteenItems>(requestObject.Data);
                                await App.LocalClient.SaveCanteenItem(item);
                                Send($"Succesfully updated/created: {item.Id} with date: {item.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "savehouseofsale":
                            try
                            {
                                var walletId = JsonConvert.DeserializeObject<Guid>(requestObject.Data);
                                await App.LocalClient.SaveHouseOfSales(walletId);
                                Send($"Succesfully saved houseofsale for the wallet: {walletId}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateicctype":
                            try
                            {
                                var type = JsonConvert.DeserializeObject<SytarexTypes>(requestObject.Data);
                                await App.LocalClient.SaveSYTAREXType(type);
                                Send($"Succesfully updated/created: {type.Id} with date: {type.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateiccresult":
                            try
                            {
                                var result = JsonConvert.DeserializeObject<SytarexResults>(requestObject.Data);
                                await App.LocalClient.SaveSYTAREXResult(result);
                                Send($"Succesfully updated/created: {result.Id} with date: {result.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateicccard":
                            try
                            {
                                var card = JsonConvert.DeserializeObject<SytarexCards>(requestObject.Data);
                                await App.LocalClient.SaveSYTAREXCard(card);
                                Send($"Succesfully updated/created: {card.Id} with date: {card.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateusertagtype":
                            try
                            {
                                var type = JsonConvert.DeserializeObject<UserTagTypes>(requestObject.Data);
                                await App.LocalClient.SaveUserTagType(type);
                                Send($"Succesfully updated/created: {type.Id} with date: {type.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updateusertag":
                            try
                            {
                                var tag = JsonConvert.DeserializeObject<UserTags>(requestObject.Data);
                                await App.LocalClient.SaveUserTag(tag);
                                Send($"Succesfully updated/created: {tag.Id} with date: {tag.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;

                        case "updatesetting":
                            try
                            {
                                var setting = JsonConvert.DeserializeObject<Setting>(requestObject.Data);
                                await App.LocalClient.SaveSetting(setting, false);
                                Send($"Succesfully updated/created: {setting.Id} with date: {setting.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }
                            
                            break;
                        case "updateusersettings":
                            // updates the users his personal settings
                            try
                            {
                                var userlobalsettings = JsonConvert.DeserializeObject<UserSettings>(requestObject.Data);
                                await App.LocalClient.SaveUserSetting(userlobalsettings, false);
                                Send($"Succesfully updated/created: {userlobalsettings.Id} with date: {userlobalsettings.LastChangeDate.ToString("yyyyMMdd")}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }

                            break;
                        case "requestlogfiles":
                            try
                            {
                                ConcurrentBag<LogFiles> files = string.IsNullOrWhiteSpace(requestObject.Data) ? await this.LocalSync.GetAllLogFiles() : await this.LocalSync.GetLogFilesBySource(requestObject.Data);
                                Send(JsonConvert.SerializeObject(files), "Response_requestlogfiles");
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
                            }

                            break;
                        case "RequestToOpenPdfDocument":
                            try
                            {
                                // this is when the client requested a PDF to open, we then download it from the server and notify the client so that it can open the file....
                                PdfResult document = await App.LocalClient.DownloadPDF(requestObject.Data);
                                byte[] data = File.ReadAllBytes(document.FileFullPath);
                                var informationObject = new
                                {
                                    FileSize = data.Length,
                                    OwnerDisplayName = document.OwnerDisplayName,
                                    FileSpecification = document.FileType
                                };

                                Send($"ReceiveFile_{document.FileName}.Data{informationObject}");
                                Task.Run(() => SendToClientTask(document.FileFullPath));
                            }
                            catch(Exception ex)
                            {

                            }
                            break;
                        case "CreateBackup":
                            try
                            {
                                // download the database and the logfiles and send them to the admin so they can safely retrieve the backups........
                                string path = await this.LocalSync.CreateBackup();
                                Task.Run(() => SendToClientTask(path));
                            }
                            catch(Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"CreateBackup - Exception");
#endif
                            }
                            break;
                        case "CreateBackupV2":
                            try
                            {
                                // download the database and the logfiles and send them to the admin so they can safely retrieve the backups........
                                string path = await this.LocalSync.CreateBackup(true);
                                Task.Run(() => SendToClientTask(path));
                            }
                            catch(Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"CreateBackupV2 - Exception");
#endif
                            }
                            break;

                        case "PublishCheckList":
                            try
                            {
                                var data = JsonConvert.DeserializeObject<DailyLateListPublishSettings>(requestObject.Data);
                                await this.LocalSync.PublishCheckList(data);
                                Send($"Succesfully published", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"PublishCheckList - Exception");
#endif
                            }
                            break;

                        case "PublishCheckListLate":
                            try
                            {
                                var data = JsonConvert.DeserializeObject<DailyLateListPublishSettings>(requestObject.Data);
                                await this.LocalSync.PublishCheckList(data);
                                Send($"Succesfully published", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"PublishCheckListLate - Exception");
#endif
                            }
                            break;

                        case "PublishTodayTrainings":
                            try
                            {
                                var data = JsonConvert.DeserializeObject<DailyLateListPublishSettings>(requestObject.Data);
                                await this.LocalSync.PublishTodayTrainings(data);
                                Send($"Succesfully published", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
                                Send("failed", "Response_" + requestObject.Request);
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"PublishTodayTrainings - Exception");
#endif
                            }
                            break;
                        case "backgroundtrainings":

                            try
                            {
                                BackGroundTrainingsObject backGroundTrainingsObject = new BackGroundTrainingsObject();
                                this.BackgroundBasiscursus = await this.LocalSync.GetBackgroundTrainingObject(CalendarEventType.Basiscursus, CalendarEventType.JaarlijkseVaardigheidstest);
                                backGroundTrainingsObject.Basiscursus = JsonConvert.SerializeObject(this.BackgroundBasiscursus);
                                this.BackgroundHIH = await this.LocalSync.GetBackgroundTrainingObject(CalendarEventType.HandgeweldInstructielessen);
                                backGroundTrainingsObject.HIH = JsonConvert.SerializeObject(this.BackgroundHIH);
                                this.BackgroundBaantraining = await this.LocalSync.GetBackgroundTrainingObject(CalendarEventType.BaantrainingMetSupervisor, CalendarEventType.BaantrainingZonderSupervisor);
                                backGroundTrainingsObject.Baantraining = JsonConvert.SerializeObject(this.BackgroundBaantraining);
                                this.BackgroundSytarexTraining = await this.LocalSync.GetBackgroundTrainingObject(CalendarEventType.SYTAREXTraining);
                                backGroundTrainingsObject.SytarexTraining = JsonConvert.SerializeObject(this.BackgroundSytarexTraining);
                                this.BackgroundStartersCursus = await this.LocalSync.GetBackgroundTrainingObject(CalendarEventType.StartersCursus);
                                backGroundTrainingsObject.StartersCursus = JsonConvert.SerializeObject(this.BackgroundStartersCursus);
                                Send(JsonConvert.SerializeObject(backGroundTrainingsObject), "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"backgroundtrainings - Exception");
#endif
                            }                            
                            break;

                        case "requestnewlyapplied":

                            try
                            {
                                int appliedEvents = await DependencyService.Get<PrinoVex.DBInterfaces.IDbRestore>().SetEventsFromRequestAppliedAndAppliedToCalendar(true);
                                Send($"{appliedEvents}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"requestnewlyapplied - Exception");
#endif
                            }
                            break;

                        case "trainingsforfuturemonths":

                            try
                            {
                                DateSelectionData dateSelectionData = JsonConvert.DeserializeObject<DateSelectionData>(requestObject.Data);
                                var calendarEvents = await this.LocalSync.RequestTrainingsFromServerFromDateRange(dateSelectionData.FromDate, dateSelectionData.ToDate);
                                Send($"{calendarEvents}", "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"trainingsforfuturemonths - Exception");
#endif
                            }
                            break;

                        case "allactivemembers":

                            try
                            {
                                var activeMembers = await App.LocalSqlCoonection.Table<Database.Models.ShooterDataModel>().Where(sh => sh.IsActive).ToListAsync();
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse { RequestID = requestObject.Request, Data = JsonConvert.SerializeObject(activeMembers) }), "Response_" + requestObject.Request);
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await DebugHelpers.SendExceptionMessage($"allactivemembers - Exception", ex);
#endif
                            }
                            break;

                        case "nonratedtargetsexport":
                            try
                            {
                                string path = await this.LocalSync.GetNonRatedTargetsExportFilePath(true);
                                Task.Run(() => SendToClientTask(path));
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"nonratedtargetsexport - Exception");
#endif
                            }
                            break;

                        case "savewallethandout":
                            try
                            {
                                var handoutrequest = JsonConvert.DeserializeObject<SaveWeaponHandoutRequest>(requestObject.Data);
                                var cid = new Communication.Models.CalculateWeaponHandoutsRequest() { WalletId = handoutrequest.WalletId };
                                await this.LocalSync.SaveWalletHandoutItems([handoutrequest.Handout], cid);

                                var response = new SaveWeaponHandoutHistoryResponse()
                                {
                                    Id = handoutrequest.Handout.Id,
                                    HandoutDate = handoutrequest.Handout.HandoutDate,
                                    WalletId = handoutrequest.WalletId,
                                    LastChangeDate = handoutrequest.Handout.LastChangeDate
                                };

                                var clientResponse = new ClientServerResponse
                                {
                                    RequestID = requestObject.Request,
                                    Result = ExecuteResult.OK.ToString(),
                                    Data = JsonConvert.SerializeObject(response)
                                };

                                await App.LocalClient.GetOrDownloadNewHandoutOptions();
                                await App.LocalClient.DownloadWallet(handoutrequest.WalletId);

                                Send(clientResponse);
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"savewallethandout - Exception");
#endif
                                var clientResponse = new ClientServerResponse
                                {
                                    RequestID = requestObject.Request,
                                    Result = ExecuteResult.Fail.ToString()
                                };
                                Send(clientResponse);
                            }
                            break;

                        case "updatepaymentmethods":
                            try
                            {
                                var client = new PrinoVex.Communication.Client();
                                await client.DownloadPaymentMethodsFromServer(true);
                                this.RemoteSync.AddIgnoreEvent();
                                await this.LocalSync.PublishPaymentMethods();
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"updatepaymentmethods - Exception");
#endif
                            }
                            break;

                        // Baantraining
                        case "baantrainingsexport":
                            try
                            {
                                var exportRequest = JsonConvert.DeserializeObject<BaantrainingExportRequest>(requestObject.Data);
                                string path = await this.LocalSync.GetBaantrainingsExportFilePath(exportRequest);
                                
                                // Send file back to client    
                                if (File.Exists(path))
                                {
                                    var fileInfo = new FileInfo(path);
                                    var fileName = Path.GetFileName(path);
                                    const int partSize = 1024 * 1024; // 1MB parts
                                    int totalParts = (int)Math.Ceiling(fileInfo.Length / (double)partSize);
                                    var time = DateTime.Now.ToString("ddMMyyyy_hhmmss");
                                    var fileExportID = $"BT_{time}";

                                    using var stream = File.OpenRead(path);
                                    using var reader = new BinaryReader(stream);

                                    for (int part = 1; part <= totalParts; part++)
                                    {
                                        var partBuffer = reader.ReadBytes(partSize);
                                        var chunk = new BasiscursusExportChunk
                                        {
                                            FileExportID = fileExportID,
                                            FileName = fileName,
                                            FileSize = fileInfo.Length,
                                            PartNumber = part,
                                            TotalParts = totalParts,
                                            IsLastPart = part == totalParts,
                                            FileData = partBuffer
                                        };

                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "Response_ExportFile",
                                            Data = JsonConvert.SerializeObject(chunk)
                                        };

                                        Send(JsonConvert.SerializeObject(response));
                                        await Task.Delay(50);
                                    }
                                }
                                else
                                {
                                    Send(new PrinoVex.Communication.Models.ClientServerResponse() 
                                    { 
                                        RequestID = requestObject.Request, 
                                        Result = "No file found" 
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"baantrainingsexport - Exception");
#endif
                                Send(new PrinoVex.Communication.Models.ClientServerResponse() 
                                { 
                                    RequestID = requestObject.Request, 
                                    Result = PrinoVex.Communication.Models.ExecuteResult.Fail.ToString() 
                                });
                            }
                            break;

                        case "importbaantrainingsexportprocess":
                            try
                            {
                                var chunk = JsonConvert.DeserializeObject<BasiscursusExportChunk>(requestObject.Data);
                                
                                if (BaantrainingExportChunks.TryGetValue(chunk.FileExportID, out var data))
                                {
                                    data.AddChunck(chunk);
                                }
                                else
                                {
                                    BaantrainingExportChunks.TryAdd(chunk.FileExportID, new BasiscursusExportChunkedData(chunk));
                                    data = BaantrainingExportChunks[chunk.FileExportID];
                                }

                                data.LastChunkAddedAt = DateTime.Now;

                                if (chunk.TotalParts == chunk.PartNumber)
                                    data.AllChunksReceived = true;

                                if (data.AllChunksReceived)
                                {
                                    string path = data.GetFilePath();

                                    try
                                    {
                                        // Remove non addable baantraining events before processing to ensure correct calculation
                                        await this.LocalSync.RemoveNonAddableBaantrainingEventsForConfirmation();

                                        var stats = await this.LocalSync.ImportBaantrainingsExportFromFilePath(path);

                                        // Recalculate wallets
                                        await this.LocalSync.WalletCalculateValue(stats.CalendarEventIds.ToArray());

                                        // Count qualified shooters
                                        int qualifiedShootersCount = await this.LocalSync.CountQualifiedShootersFromBaantraining(stats.CalendarEventIds.ToArray());

                                        var result = new 
                                        {
                                            TotalUncalculatedShooters = stats.TotalUncalculatedEvents,
                                            QualifiedShootersCount = qualifiedShootersCount
                                        };

                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportBaantrainingEventsFinished",
                                            Data = JsonConvert.SerializeObject(result)
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    catch (Exception ex)
                                    {
#if DEBUG
                                        this.CatchException(requestObject.ToString(), ex);
#else
                                        await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importbaantrainingsexportprocess - Exception");
#endif
                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportBaantrainingEventsFinished", // Still send finished so client stops waiting
                                            Data = "failed"
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    finally
                                    {
                                        if (File.Exists(path)) File.Delete(path);
                                        BaantrainingExportChunks.TryRemove(chunk.FileExportID, out _);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importbaantrainingsexportprocess - Exception");
#endif
                                Send("failed", "ReImportBaantrainingEventsFinished");
                            }
                            break;

                        // Basiscursus
                        case "importbasiscursusexportprocess":
                            try
                            {
                                var chunk = JsonConvert.DeserializeObject<BasiscursusExportChunk>(requestObject.Data);
                                
                                if (BasiscursusExportChunks.TryGetValue(chunk.FileExportID, out var data))
                                {
                                    data.AddChunck(chunk);
                                }
                                else
                                {
                                    BasiscursusExportChunks.TryAdd(chunk.FileExportID, new BasiscursusExportChunkedData(chunk));
                                    data = BasiscursusExportChunks[chunk.FileExportID];
                                }

                                data.LastChunkAddedAt = DateTime.Now;

                                if (chunk.TotalParts == chunk.PartNumber)
                                    data.AllChunksReceived = true;

                                if (data.AllChunksReceived)
                                {
                                    string path = data.GetFilePath();

                                    try
                                    {
                                        // Remove non addable basiscursusen events before processing
                                        await this.LocalSync.RemoveNonAddableBasiscursusEventsForConfirmation();

                                        var stats = await this.LocalSync.ImportBasiscursusExportFromFilePath(path);

                                        // Recalculate wallets
                                        await this.LocalSync.WalletCalculateValue(stats.CalendarEventIds.ToArray());

                                        // Count qualified shooters
                                        int qualifiedShootersCount = await this.LocalSync.CountQualifiedShootersFromBasiscursus(stats.CalendarEventIds.ToArray());

                                        var result = new 
                                        {
                                            TotalUncalculatedShooters = stats.TotalUncalculatedEvents,
                                            QualifiedShootersCount = qualifiedShootersCount
                                        };

                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportBasiscursusEventsFinished",
                                            Data = JsonConvert.SerializeObject(result)
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    catch (Exception ex)
                                    {
#if DEBUG
                                        this.CatchException(requestObject.ToString(), ex);
#else
                                        await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importbasiscursusexportprocess - Exception");
#endif
                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportBasiscursusEventsFinished", // Still send finished so client stops waiting
                                            Data = "failed"
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    finally
                                    {
                                        if (File.Exists(path)) File.Delete(path);
                                        BasiscursusExportChunks.TryRemove(chunk.FileExportID, out _);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importbasiscursusexportprocess - Exception");
#endif
                                Send("failed", "ReImportBasiscursusEventsFinished");
                            }
                            break;

                        // HIH
                        case "importhihexportprocess":
                            try
                            {
                                var chunk = JsonConvert.DeserializeObject<HIHExportChunk>(requestObject.Data);

                                if (HIHExportChunks.TryGetValue(chunk.FileExportID, out var data))
                                {
                                    data.AddChunck(chunk);
                                }
                                else
                                {
                                    HIHExportChunks.TryAdd(chunk.FileExportID, new HIHExportChunkedData(chunk));
                                    data = HIHExportChunks[chunk.FileExportID];
                                }

                                data.LastChunkAddedAt = DateTime.Now;

                                if (chunk.TotalParts == chunk.PartNumber)
                                    data.AllChunksReceived = true;

                                if (data.AllChunksReceived)
                                {
                                    string path = data.GetFilePath();

                                    try
                                    {
                                        var stats = await this.LocalSync.ImportHIHExportFromFile(path);

                                        // Recalculate wallets
                                        await this.LocalSync.WalletCalculateValue(stats.CalendarEventIds.ToArray());

                                        // Count qualified shooters
                                        int qualifiedShootersCount = await this.LocalSync.CountQualifiedShootersFromHIH(stats.CalendarEventIds.ToArray());

                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportHIHEventsFinished",
                                            Data = JsonConvert.SerializeObject(new
                                            {
                                                TotalUncalculatedShooters = stats.TotalUncalculatedEvents,
                                                QualifiedShootersCount = qualifiedShootersCount
                                            })
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    catch (Exception ex)
                                    {
#if DEBUG
                                        this.CatchException(requestObject.ToString(), ex);
#else
                                        await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importhihexportprocess - Exception");
#endif
                                        var response = new ClientServerRequestResponse
                                        {
                                            RequestID = "ReImportHIHEventsFinished",
                                            Data = "failed"
                                        };
                                        Send(JsonConvert.SerializeObject(response));
                                    }
                                    finally
                                    {
                                        if (File.Exists(path)) File.Delete(path);
                                        HIHExportChunks.TryRemove(chunk.FileExportID, out _);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                this.CatchException(requestObject.ToString(), ex);
#else
                                await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"importhihexportprocess - Exception");
#endif
                                Send("failed", "ReImportHIHEventsFinished");
                            }
                            break;
                        default:
                            try
                            {
                                // this will execute a function on the server- provided it has been registered via registerLocalLivesync Method
                                if(LiveSyncServer.LocalServer.LiveSyncExecuters.ContainsKey(requestObject.Request))
                                {                                
                                    var dataObject = await LiveSyncServer.LocalServer.LiveSyncExecuters[requestObject.Request](null, LiveSyncServer.LocalServer.LocalSync);
                                    if (dataObject == null)
                                    { 
                                        Send("Response_" + requestObject.Request, "success");
                                    }
                                    else if (dataObject is string && ((string)dataObject).StartsWith("pause_RegisterLocalLiveSyncExecuterMethodBlocking"))
                                    {
                                        // if localsync ==null, that means it can be a request to verify if the method is available on the local server...
                                        if(LiveSyncServer.LocalServer.LocalSync == null)
                                            Send("Response_" + requestObject.Request, ((string)dataObject).Split(';')[1]);
                                        else
                                            continue;
                                    }
                                    else
                                        Send("Response_" + requestObject.Request, JsonConvert.SerializeObject(dataObject));
                                    break;
                                }

                                // when we get here, there is a request to handle and no method found for handling this request. Let's log it and let the client know....
                                var clientResponse = JsonConvert.SerializeObject(new ClientServerRequestResponse()
                                {
                                    RequestID = requestObject.Request,
                                    RequestRejected = true
                                });

                                Send(clientResponse, "Response_" + requestObject.Request);
                                this.LocalSync?.LogFileInformation(msg: $"Received request to handle {requestObject.Request} without handler- requestObject : {JsonConvert.SerializeObject(requestObject)}");
                            }
                            catch (Exception ex)
                            {
                                if (this.LocalSync != null)
                                {
#if DEBUG
                                    this.CatchException(requestObject.ToString(), ex);
#else
                                    await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"default: Exception");
#endif
                                }

                                Send("failed", "Response_" + requestObject.Request);
                            }
                            break;
                    }
                }
            }
            catch (SocketException)
            {
                // ignored
            }
            catch (Exception ex)
            {
                if (this.LocalSync != null)
                {
#if DEBUG
                    this.CatchException("WaitForIncomingDataTask", ex);
#else
                    await ExceptionDispatchInfo.Capture(ex).SendExceptionMessage($"WaitForIncomingDataTask: Exception");
#endif
                }

                OnClientDisconnected();
            }
        }

        private void OnClientDisconnected()
        {
            var json = JsonConvert.SerializeObject(new ClientServerRequestResponse { RequestID = "Disconnected", Result = ExecuteResult.OK.ToString() });
            this.Send(json, "Response_Disconnected");
            BasiscursusExportChunks.Clear(); // Clear Basiscursus chunks
            HIHExportChunks.Clear();
            BaantrainingExportChunks.Clear();
            OnServerConnectionClosed("Client Disconnected, Stopping Socket");
            Task.Run(Stop); // Stop the server reading loop when client disconnects
            
            // Inform client via DevicePairing as well
            Task.Run(async () =>
            {
                try
                {
                    await DependencyService.Get<DevicePairingListener>().PairingSendResponseNow(
                        DevicePairing.DevicePairingRequest.PairingRequest_ClearCredentials, 
                        DevicePairing.DevicePairingResponse.OK, 
                        "");
                }
                catch { }
            });
        }
    }
}
