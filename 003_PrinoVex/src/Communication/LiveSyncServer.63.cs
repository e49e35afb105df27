using PrinoVex.Admin;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.NavigationModels;
using EASendMail;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private string _receivePending = "";

        private async void Receive()
        {
            try
            {
                while (_client.Connected)
                {
                    var buf = new byte[1_000_000];
                    var bytes = 0;
                    if (_client.Available <= 0)
                        await Task.Delay(1);
                    else
                    {
                        bool eomReceived = false;
                        while (_client.Available > 0 && !_stop)
                        {
                            bytes = _stream.Read(buf, 0, buf.Length);
                            string d_str = _receivePending + Encoding.UTF8.GetString(buf, 0, bytes);
                            if (d_str.Contains("<EOM>"))
                            {
                                d_str = d_str.TrimStart('\0');
                                d_str = d_str.TrimEnd('\0');
                                var requests = d_str.Split("<EOM>");
                                _receivePending = requests[^1];
                                foreach (var top in requests[..^1])
                                {
                                    if (string.IsNullOrEmpty(top))
                                        continue;

                                    var request = top.TrimStart('\0');
                                    request = request.TrimEnd('\0');

                                    eomReceived = true;
                                    ClientServerRequest? wcr = JsonConvert.DeserializeObject<ClientServerRequest>(request);

                                    if (wcr != null)
                                    {
                                        xb.TroubleshootLogging("Server Request: " + wcr.Request, "Server", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);

                                        if (App.Engine.CommunicationsPassword.CompareTo(wcr.AuthenticationToken) != 0)
                                        {
                                            this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(wcr.AuthenticationToken) { RequestID = "Response_wrong_token", Data = "Request rejected; client is sending the wrong communications token." }), "Response_wrong_token");
                                            continue;
                                        }

                                        switch (wcr.Request)
                                        {
                                            case "DownloadYearlyLedger":
                                                await SendReport(wcr, this);
                                                break;
                                            case "AddShooterFromClientApplication":
                                                switch (wcr.Action)
                                                {
                                                    case "ValidateName":
                                                        await ValidateName(wcr, this);
                                                        break;
                                                    case "ValidateEmail":
                                                        await ValidateEmail(wcr, this);
                                                        break;
                                                    case "AddShooter":
                                                        await AddShooter(wcr, this);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "GetShooterList":
#pragma warning disable CS0618 // Type or member is obsolete
                                                this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = await App.ShooterLogic.AsRange() }), wcr.Request);
#pragma warning restore CS0618 // Type or member is obsolete
                                                break;
                                            case "GetRFID":
                                                var credit = await App.WalletLogic.Get((Guid)wcr.ShooterId!);
                                                string reply = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = credit });
                                                this.Send(reply, wcr.Request);
                                                break;
                                            case "GetRangeData":
#pragma warning disable CS0618 // Type or member is obsolete
                                                var logins = await App.AttendanceHistoryLogic.AsRange();
#pragma warning restore CS0618 // Type or member is obsolete
                                                var members = logins.FindAll(o => o.AttendanceStatusId == 2);
                                                List<ShooterLogin> shooters = new List<ShooterLogin>();
                                                foreach (var member in members)
                                                {
                                                    var shooter = (await App.ShooterLogic.Get(member.ShooterId)) ?? new();
                                                    shooters.Add(new ShooterLogin(shooter, member));
                                                }
                                                var rangeData = new RangeData(Math.Round(App.ReportLogic.TotalReportedRevenue(logins).TotalReported, 2), shooters);
                                                string reply1 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = rangeData });
                                                this.Send(reply1, wcr.Request);
                                                break;
                                            case "VerifyMyNumber":
                                                var person = await App.ShooterLogic.Get((Guid)wcr.ShooterId!);
                                                if (person != null)
                                                {
                                                    bool success = @"ÿØÿàJFIFHH".Contains(wcr.Data!);
                                                    var Data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = success });
                                                    this.Send(Data, wcr.Request);
                                                }
                                                break;
                                            case "ConfirmAttendance":
                                                if(wcr.Data!.Equals("False"))
                                                {
                                                    bool result = await ref1.LoginAllowed($"Confirm that mr {xb.First()} {xb.Suffix()} has logged in?");
                                                    string Data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = result });

                                                    this.Send(Data, wcr.Request);
                                                }
                                                break;
                                            case "NotMe":
                                                bool result1 = await xb.ConfirmAction("Live sync", wcr.Data!, "Not me", "OK");

                                                string message1 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = result1 });
                                                this.Send(message1, wcr.Request);
                                                break;
                                            case "LiveBeep":
                                                LiveCanbus.Beep();
                                                break;
                                            case "GetShooterByName":
                                                var data = await App.ShooterLogic.Get((Guid)wcr.ShooterId!);
                                                string message2 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = data });
                                                this.Send(message2, wcr.Request);
                                                break;
                                            case "GetAttendanceHistory":
                                                DateTime loginTime = DateTime.Now;
                                                try
                                                {
                                                    List<AttendanceHistory> liveSyncLogs = new List<AttendanceHistory>();
                                                    if (Application.Current != null && Application.Current.Windows.Count > 0)
                                                    {
                                                        Console.WriteLine("00 -1 0");
                                                        var page = Application.Current.Windows[0].Page!;
                                                        while (page is AppShell || page is NavigationPage)
                                                        {
                                                            if (page is AppShell shell)
                                                            {
                                                                page = shell.CurrentPage;
                                                                continue;
                                                            }
                                                            if (page is NavigationPage nav)
                                                            {
                                                                page = nav.CurrentPage;
                                                                continue;
                                                            }
                                                            break;
                                                        }

                                                        if (page is AdminMember)
                                                        {
                                                            liveSyncLogs = await App.AttendanceHistoryLogic.AsRangeForYear(App.LedgerPlugin.DateFilter);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        liveSyncLogs = await App.AttendanceHistoryLogic.AsRangeForYear(App.LedgerPlugin.DateFilter);
                                                    }

                                                    string message3 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = liveSyncLogs, DataType = "AttendanceHistory" });
                                                    this.Send(message3, wcr.Request);
                                                }
                                                catch(Exception e)
                                                {
                                                    xb.TroubleshootLogging(e, "GetAttendanceHistory", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);
                                                    Application.Current!.Windows[0].CreateWindow(new ColouredMessage("GetAttendanceHistory operation failed.", Colors.Red, 2)).Close();
                                                }
                                                finally
                                                {
                                                    var elapsed = DateTime.Now - loginTime;

                                                    string response = $"Transference complete in {elapsed.TotalMilliseconds} msec.";
                                                    xb.TroubleshootLogging(response, "Server", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);
                                                }
                                                break;
                                            case "UpdateShooter":
                                                bool updateResult = true;
                                                if (wcr.Data != null)
                                                {
                                                    ShooterDataModel? s = JsonConvert.DeserializeObject<ShooterDataModel>(wcr.Data);
                                                    if (s != null)
                                                    {
                                                        await App.ShooterLogic.Save(s);
                                                        //if shooterlist is empty, load it up
                                                        if (((App.Current ?? new()).MainPage ?? new()).BindingContext is App.MainPageModal modal)
                                                        {
                                                            if (modal.ShooterList!.Count == 0)
                                                                modal.ShooterList.AddRange(await App.ShooterLogic.AsRange());
                                                        }
                                                    }
                                                    else
                                                        updateResult = false;
                                                }

                                                string message4 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = updateResult });
                                                this.Send(message4, wcr.Request);
                                                break;
                                            case "FetchClubInfo":
                                                var clubData = await App.AddressLogic.Get(1);
                                                string message5 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = clubData });
                                                this.Send(message5, wcr.Request);
                                                break;
                                            case "LiveSyncCheckPassword":
                                                string checker = Hasher.Hash(wcr.Data!);
                                                var active = App.LiveSyncCredentials.FirstOrDefault(xX => xX.Email == "Man");
                                                string message6 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = checker == active!.Password });
                                                this.Send(message6, wcr.Request);
                                                break;
                                            case "LiveSyncShooterList":
                                                switch (wcr.Action!)
                                                {
                                                    case "Request":
                                                        Console.WriteLine("Request");
                                                        await LiveSyncMemberComplete(wcr);

                                                        break;
                                                    case "Update":
                                                        Console.WriteLine("Update");
                                                        await LiveSyncMembershipUpdate(wcr);
                                                        break;
                                                    case "NewShooter":
                                                        Console.WriteLine("NewShooter");
                                                        await LiveSyncNewShooter(wcr);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "LivePwSyncRequest":
                                                switch (wcr.Action!)
                                                {
                                                    default:
                                                        this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = App.LiveSyncCredentials, RequestID = "LivePwSyncRequest" }), "LivePwSyncRequest");
                                                        break;
                                                }
                                                break;
                                            case "AddAttendance":
                                            case "AddAttendanceHistory":
                                                await LiveAddAttendanceHistory(wcr);
                                                break;
                                            case "GetAttendance":
                                                switch (wcr.Action)
                                                {
                                                    default:
                                                        await GetAttendance(wcr);
                                                        break;
                                                }
                                                break;
                                            case "AddSales":
                                                await LiveAddSales(wcr);
                                                break;
                                            case "DeleteSales":
                                                await LiveRemoveSales(wcr);
                                                break;
                                            case "GetSales":
                                                await LiveGetSales(wcr);
                                                break;
                                            case "GetStockInformation":
                                                await LiveGetStock(wcr);
                                                break;
                                            case "StockOnly":
                                                await LiveStockUpdate(wcr);
                                                break;
                                            case "UpdateWallet":
                                                await LiveUpdateWallet(wcr);
                                                break;
                                            case "UpdateLane":
                                                break;
                                            case "UpdateMemberIdToNumberLane":
                                                string? _userId = wcr.Data!;
                                                App.Engine.UserId = Guid.Parse(_userId);
                                                OnPage.ConfigureComboUsersSM();
                                                break;
                                            case "AttendanceUpdateReady":
                                                string? id = wcr.Data;
                                                AttendanceHistory? alray = null;

                                                if (id != null)
                                                    alray = await App.AttendanceHistoryLogic.Get(int.Parse(id));

                                                if (alray != null)
                                                {
                                                    (ref1.UpdateAttendanceHistory ?? new()).BindingContext = alray;
                                                    ref1.UpdateAttendanceHistory!.Show();
                                                    App.Engine.TimerAlive = true;
                                                    App.Engine.Break = false;
                                                    App.Engine.HelpOnTheWay = true;
                                                    await Task.Delay(TimeSpan.FromSeconds(60));
                                                    App.Engine.TimerAlive = true;
                                                    App.Engine.Break = false;
                                                    App.Engine.HelpOnTheWay = false;
                                                }

                                                this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = (alray != null).ToString(), RequestID = "AttendanceUpdateReady" }), "AttendanceUpdateReady");
                                                break;
                                            case "AddSitting":
                                                bool operation = await AddSitting(wcr);
                                                if (operation)
                                                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = "Logged in", Action = wcr.Action }), "Response_" + wcr.Request);
                                                else
                                                    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = "Failed", Action = wcr.Action }), "Response_" + wcr.Request);

                                                break;
                                            case "GetTcpClients":
#if WINDOWS
                                                await App.LiveSyncHistoryLogic.WipeLiveSyncHistory();

                                                foreach (TcpClient conn in ref1.clients!)
                                                {
                                                    LiveSyncHistory l = new LiveSyncHistory
                                                    {
                                                        LiveSyncHistoryIpAddress = ((IPEndPoint)conn.Client.RemoteEndPoint!).Address.ToString(),
                                                        LiveSyncHistoryPort = ((IPEndPoint)conn.Client.RemoteEndPoint!).Port,
                                                        DateCreated = DateTime.Now,
                                                        DateDeleted = null
                                                    };
                                                    await App.LiveSyncHistoryLogic.Save(l);
                                                }
#endif
                                                ref1.Close();
                                                break;
                                            case "GetTagById":
                                                switch (wcr.Action)
                                                {
                                                    default:
                                                        var data1 = await App.UserTagsLogic.Get(Guid.Parse(wcr.Data!));
                                                        string message7 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = data1 });
                                                        this.Send(message7, wcr.Request);
                                                        break;
                                                }
                                                break;
                                            case "GetUsers":
                                                switch (wcr.Action)
                                                {
                                                    default:
                                                        var data2 = await App.UserRolesLogic.AsRange();
                                                        if (data2 is null)
                                                            break;
                                                        var users = data2
                                                            .FindAll(x => x.ShooterId!.Equals(Guid.Parse(wcr.Data!)))
                                                            .OrderBy(y => y.InsertTime)
                                                            .GroupBy(y => y.InsertTime);
                                                        var latest = users.FirstOrDefault();
                                                        if (latest == null)
                                                        {
                                                            break;
                                                        }
                                                        string message72 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = latest });
                                                        this.Send(message72, wcr.Request);
                                                        break;
                                                }
                                                break;
                                            case "GetIntroducees":
                                                switch (wcr.Action)
                                                {
                                                    default:
                                                        var intros = await App.IntroduceesLogic.AsRange();
                                                        if (intros == null)
                                                            break;
                                                        var introducee = intros.OrderBy(y => y.DateCreated).FirstOrDefault(x => x.ManagingShooterId!.Equals(Guid.Parse(wcr.Data!)));
                                                        if (introducee == null)
                                                        {
                                                            break;
                                                        }

                                                        string message9 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = introducee.HelpingShooterId });
                                                        this.Send(message9, wcr.Request);
                                                        break;
                                                }
                                                break;
                                            case "GetUserCredentials":
                                                switch (wcr.Action)
                                                {
                                                    default:
                                                        var credentials = wcr.Request.Split('_');
                                                        if (credentials.Length != 3)
                                                            break;

                                                        if (credentials[1].Equals("Man"))
                                                        {
                                                            var data3 = App.LiveSyncCredentials.FirstOrDefault(xX => xX.Email == "Man");

                                                            string message10 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = data3 });
                                                            this.Send(message10, wcr.Request);
                                                        }
                                                        else
                                                        {
                                                            var data3 = await App.ShooterLogic.AsRange();
                                                            if (data3 is null)
                                                                break;
                                                            var member = data3.Find(x => x.Email!.Equals(credentials[1]) && x.IdentityNumber!.Equals(Hasher.Hash(credentials[2])));

                                                            if (member == null)
                                                                break;

                                                            var email = App.LiveSyncCredentials.FirstOrDefault(xX => xX.Email == member.Email);
                                                            var pin = App.LiveSyncCredentials.FirstOrDefault(xX => xX.Email == Hasher.Hash(member.IdentityNumber!));

                                                            string message102 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = email, Action = pin!.Password });
                                                            this.Send(message102, wcr.Request);

                                                        }
                                                        break;
                                                }
                                                break;
                                            case "LiveUpdateSales":
                                                await LiveUpdateSales(wcr);
                                                break;
                                            case "GetTournamentDetails":
                                                try
                                                {
                                                    List<TournamentChildModel> data1 = new();
                                                    var data2 = await App.ArrowcountLogic.AsRange();
                                                    if (data2 != null)
                                                    {
                                                        var data3 = data2.OrderBy(y => y.TypeOfScore).ThenBy(x => x.DateCreated).ToList();
                                                        data1 = (await App.ArrowcountLogic.ConvertToTournamentChild(data3));
                                                    }

                                                    string message12 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "GetTournamentDetails", Data = data1, DataType = "TournamentChild" });
                                                    this.Send(message12, wcr.Request);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(ex.Message);
                                                    xb.TroubleshootLogging(ex.Message, "GetTournamentDetails", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);
                                                }
                                                break;
                                            case "BreakAttendance":
                                                var attendance = await App.AttendanceHistoryLogic.GetAttendanceHistoryByShooterId((Guid)wcr.ShooterId!);
                                                attendance.AttendanceStatusId = int.Parse(wcr.Data!);
                                                await App.AttendanceHistoryLogic.Save(attendance);
                                                break;
                                            case "ServerRestart":
                                                await RestartWindows();
                                                break;
                                            case "GetCategories":
                                                await GetCategories(wcr);
                                                break;
                                            case "GetTargets":
                                                await GetTargets(wcr);
                                                break;
                                            case "GetPdf":
                                                await GetPdf(wcr);
                                                break;
                                            case "GetWalletTransactionHistory":
                                                await GetWalletTransactionHistory();
                                                break;
                                            default:
                                                Console.WriteLine($"Unrecognized server command '{wcr.Request}'");
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        Send($"{request}", "Server");
                                    }
                                }
                            }
                            else
                            {
                                _receivePending = d_str;
                            }
                            break;
                        }

                        if (eomReceived)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                xb.TroubleshootLogging(ex.Message, "Receive error", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);
                Console.WriteLine($"MAIN EXCEPTION: {ex.Message}");
            }
        }

        private async Task SendReport(ClientServerRequestResponse csrr, LiveSyncServer _this)
        {
            try
            {
#if WINDOWS
                if (csrr.DataType == xb.Filter(2))
                {
                    csrr.Data = Path.GetFileName(csrr.Data);
                }
#endif

                string message1 = JsonConvert.SerializeObject(csrr);
                this.Send(message1, csrr.Request);
            }
            catch (Exception ex)
            {
                xb.TroubleshootLogging(ex.Message, "SendReport Error", App.Engine.LastSelectedAttendanceHistoryYear, "Temp", App.Engine.LastSelectedAdminMember);
                Console.WriteLine($"WriteStream Error: {ex.Message}");
            }
        }

        private async Task ValidateName(ClientServerRequestResponse csrr, LiveSyncServer _this)
        {
            var gender = Hasher.Hash(csrr.Data!);
            var email = Hasher.Hash(csrr.AdditionalData!);
            var shooter = (await App.ShooterLogic.AsRange()).ToList().Find(x => Hasher.Hash(x.Email!).Equals(email) && Hasher.Hash(x.Gender!).Equals(gender));

            string message2 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = "Response",
                Action = csrr.Request,
                Data = (shooter == null).ToString()
            });
            this.Send(message2, "Response_" + csrr.Request);
        }

        private async Task ValidateEmail(ClientServerRequestResponse csrr, LiveSyncServer _this)
        {
            var email = Hasher.Hash(csrr.Data!);
            var shooter = (await App.ShooterLogic.AsRange()).ToList().Any(x => Hasher.Hash(x.Email!).Equals(email));

            string message3 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response", Action = csrr.Request, Data = (!shooter).ToString() });
            this.Send(message3, "Response_" + csrr.Request);
        }

        private async Task AddShooter(ClientServerRequestResponse csrr, LiveSyncServer _this)
        {
            if (csrr.Data != null)
            {
                ShooterDataModel? t = JsonConvert.DeserializeObject<ShooterDataModel>(csrr.Data);
                if (t != null)
                {
                    string firstName = t.FirstName!;
                    string email = t.Email!;
                    string gender = t.Gender!;
                    await App.ShooterLogic.Save(t);
                    var shooters = await App.ShooterLogic.AsRange();
                    var success = shooters.Find(x => x.FirstName!.Equals(firstName) && x.Email!.Equals(email) && x.Gender!.Equals(gender));

                    string message4 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csrr.Request, Data = success != null ? "Response" : "Failed", Action = csrr.Request, AdditionalData = success?.Id.ToString() });
                    this.Send(message4, "Response_" + csrr.Request);
                }
            }
        }

        private async Task LiveSyncMemberComplete(ClientServerRequestResponse wcr)
        {
            var shooters = await App.ShooterLogic.AsRange();
#pragma warning disable CS0618 // Type or member is obsolete
            string message5 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_AddMember", Data = shooters });
#pragma warning restore CS0618 // Type or member is obsolete
            this.Send(message5, "Response_AddMember");
        }

        private async Task LiveSyncMembershipUpdate(ClientServerRequestResponse wcr)
        {
            if (wcr.Data != null)
            {
                List<ShooterDataModel>? shooters = JsonConvert.DeserializeObject<List<ShooterDataModel>>(wcr.Data);
                if (shooters != null)
                    await App.ShooterLogic.ReplaceRange(shooters);
            }
        }

        private async Task LiveSyncNewShooter(ClientServerRequestResponse wcr)
        {
            if (wcr.Data != null)
            {
                ShooterDataModel? shooter = JsonConvert.DeserializeObject<ShooterDataModel>(wcr.Data)!;
                if (shooter != null)
                    await App.ShooterLogic.Save(shooter);
            }
        }

        private async Task LiveAddAttendanceHistory(ClientServerRequestResponse wcr)
        {
            if (wcr.Data != null)
            {
                var shooter = await App.ShooterLogic.Get((Guid)wcr.ShooterId!); 
                shooter!.LastLogin = DateTime.Now;
                await App.ShooterLogic.UpdateStats(shooter);
                AttendanceHistory? x = JsonConvert.DeserializeObject<AttendanceHistory>(wcr.Data)!;
                if (x != null)
                {
                    _ = await App.AttendanceHistoryLogic.Save(x);
                    var attendeeHist = await App.AttendanceHistoryLogic.AsRange();
                    var check = attendeeHist.FindAll(b => b.AttendanceStatusId == 2).FirstOrDefault(y => y.ShooterToken!.Equals(x.ShooterToken));
                    string message6 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "AddAttendanceHistory_Response", Data = check == null ? "Failed" : "Complete" });
                    this.Send(message6, "AddAttendanceHistory_Response");
                }
            }
        }

        private async Task GetAttendance(ClientServerRequestResponse wcr)
        {
            var loginTime = (await App.AttendanceHistoryLogic.GetAttendanceHistoryByShooterId((Guid)wcr.ShooterId!)).DateCreated; 
            
            string message7 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = loginTime });
            this.Send(message7, wcr.Request); 
        }

        private async Task LiveAddSales(ClientServerRequestResponse wcr)
        {
            if (wcr.Data != null)
            {
                SalesDataHistory? x = JsonConvert.DeserializeObject<SalesDataHistory>(wcr.Data);
                if (x != null)
                {
                    _ = await App.SalesLogic.Save(x);
                    var salesdata = await App.SalesLogic.AsRange();
                    var check = salesdata.Find(b => b.Id == x.Id);
                    string message8 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "AddSales_Response", Data = check == null ? "Failed" : "Complete", Action = wcr.Action });
                    this.Send(message8, "AddSales_Response");
                }
            }
        }

        private async Task LiveRemoveSales(ClientServerRequestResponse wcr)
        {
            if (wcr.Data != null)
            {
                List<WalletTransactionHistory>? WalletHist = await App.WalletTransactionHistoryLogic.GetSales(wcr.Data);
                if (WalletHist != null)
                {
                    foreach (WalletTransactionHistory item in WalletHist)
                    {
                        var shooter = await App.ShooterLogic.Get(item.ShooterId!);

                        var wallet = await App.WalletLogic.Get(shooter!.Id);
                        wallet!.CurrentBalance -= item.Amount;
                        _ = await App.WalletLogic.Save(wallet);

                        item.DateDeleted = DateTime.Now;
                        _ = await App.WalletTransactionHistoryLogic.Save(item);
                    }
                }

                var sales = await App.SalesLogic.GetSalesHistoryBySaleId(wcr.Data);
                if (sales != null)
                {
                    sales.DateDeleted = DateTime.Now;
                    _ = await App.SalesLogic.Save(sales);
                }

                var salesdata = await App.SalesLogic.AsRange();
                var check = salesdata.FindAll(x => sales != null && x.Id == sales.Id && !x.DateDeleted!.HasValue);
                string message9 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "DeleteSales_Response", Data = check.Count != 0 ? "Failed" : "Complete" });
                this.Send(message9, "DeleteSales_Response");
            }
        }

        private async Task LiveUpdateSales(ClientServerRequestResponse wcr)
        {
            if (wcr.Data is null)
                return;

            SalesDataHistory item = JsonConvert.DeserializeObject<SalesDataHistory>(wcr.Data)!;
            if (item is null)
                return;

            Sales sales = (await App.SalesLogic.Get(item.Id))!;
            sales.AmountBilled = item.AmountBilled;
            sales.BuyerShooterId = item.BuyerShooterId;
            sales.DueDate = item.DueDate;
            sales.InvoiceDate = item.InvoiceDate;
            await App.SalesLogic.Save(sales);

            var check = await App.SalesLogic.Get(item.Id);
            string message10 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "UpdateSales_Response", Data = check is null ? "Failed" : "Complete" });
            this.Send(message10, "UpdateSales_Response");
        }

        private async Task LiveGetSales(ClientServerRequestResponse wcr)
        {
            var sales = await App.SalesLogic.GetSalesHistoryByYear(DateTime.Now.Year);
            sales.ForEach(x =>
            {
                if (x.OtherSalesDataType == null || x.OtherSalesDataType == "")
                    x.OtherSalesDataType = x.SalesDataType.ToString();
            });
            string message11 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = sales, DataType = "SalesDataHistory" });
            this.Send(message11, wcr.Request);
        }

        private async Task LiveGetStock(ClientServerRequestResponse wcr)
        {
            List<ClientStock> stocktor = new();
            var data1 = await App.AmmunitionLogic.AsRange();
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_MicroArrow, data1.Find(x => x.Type == "microarrow")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_Steel4inchNoVanes, data1.Find(x => x.Type == "steelandnovanes")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_NylonArrow, data1.Find(x => x.Type == "nylonarrow")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_FBArrow, data1.Find(x => x.Type == "fbarrow")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_Chronograph, data1.Find(x => x.Type == "chronograph")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_BatteryAA, data1.Find(x => x.Type == "batteryaa")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_BatteryC, data1.Find(x => x.Type == "batteryc")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_DVDRW, data1.Find(x => x.Type == "dvdrw")!.Quantity));
            stocktor.Add(new ClientStock(SalesDataType.MatchAndVac_CD_R, data1.Find(x => x.Type == "cd_r")!.Quantity));

            string message12 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = stocktor, DataType = "StockData" });
            this.Send(message12, wcr.Request);
        }

        private async Task LiveStockUpdate(ClientServerRequestResponse wcr)
        {
            string result = "Failed";
            List<ClientStock>? stock = JsonConvert.DeserializeObject<List<ClientStock>>(wcr.Data!);
            if (stock != null)
            {
                var ammunitions = await App.AmmunitionLogic.AsRange();

                string? microarrow = ammunitions.Find(x => x.Type == "microarrow")!.Id.ToString();
                string? steelandnovanes = ammunitions.Find(x => x.Type == "steelandnovanes")!.Id.ToString();
                string? nylonarrow = ammunitions.Find(x => x.Type == "nylonarrow")!.Id.ToString();
                string? fbarrow = ammunitions.Find(x => x.Type == "fbarrow")!.Id.ToString();
                string? chronograph = ammunitions.Find(x => x.Type == "chronograph")!.Id.ToString();
                string? batteryaa = ammunitions.Find(x => x.Type == "batteryaa")!.Id.ToString();
                string? batteryc = ammunitions.Find(x => x.Type == "batteryc")!.Id.ToString();
                string? dvdrw = ammunitions.Find(x => x.Type == "dvdrw")!.Id.ToString();
                string? cd_r = ammunitions.Find(x => x.Type == "cd_r")!.Id.ToString();

                foreach (ClientStock item in stock)
                {
                    Ammunition? ammu = null;

                    switch (item.SalesDataType)
                    {
                        case SalesDataType.MatchAndVac_MicroArrow:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(microarrow));
                            break;
                        case SalesDataType.MatchAndVac_Steel4inchNoVanes:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(steelandnovanes));
                            break;
                        case SalesDataType.MatchAndVac_NylonArrow:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(nylonarrow));
                            break;
                        case SalesDataType.MatchAndVac_FBArrow:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(fbarrow));
                            break;
                        case SalesDataType.MatchAndVac_Chronograph:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(chronograph));
                            break;
                        case SalesDataType.MatchAndVac_BatteryAA:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(batteryaa));
                            break;
                        case SalesDataType.MatchAndVac_BatteryC:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(batteryc));
                            break;
                        case SalesDataType.MatchAndVac_DVDRW:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(dvdrw));
                            break;
                        case SalesDataType.MatchAndVac_CD_R:
                            ammu = await App.AmmunitionLogic.Get(Guid.Parse(cd_r));
                            break;
                        default:
                            break;
                    }



                    if (ammu is not null)
                    {
                        ammu.Quantity = item.Qty!;
                        await App.AmmunitionLogic.Save(ammu);
                        result = "Success";
                    }
                }
            }
            string message13 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = result, Request = wcr.Request });
            this.Send(message13, wcr.Request);
        }

        private async Task LiveUpdateWallet(ClientServerRequestResponse wcr)
        {
            switch (wcr.Action!)
            {
                case "WalletBalance":
                    Wallet? wallet = JsonConvert.DeserializeObject<Wallet>(wcr.Data!);
                    await App.WalletLogic.Save(wallet!);
                    if(wallet is not null)
                        await App.WalletLogic.Update(wallet);
                    break;
                case "WalletWithdrawal":
                    Withdrawal? withdrawal = JsonConvert.DeserializeObject<Withdrawal>(wcr.Data!);
                    if (withdrawal == null)
                        break;
                    Wallet wl = await App.WalletLogic.Get(withdrawal.ShooterId);
                    wl.CurrentBalance -= withdrawal.Amount;
                    await App.WalletLogic.Update(wl);
                    await App.WithdrawalLogic.Save(withdrawal);
                    break;
                case "WalletLoad":
                    if (wcr.AdditionalData != null)
                    {
                        Wallet? wallet1 = JsonConvert.DeserializeObject<Wallet>(wcr.AdditionalData);
                        var oldWallet = await App.WalletLogic.Get((Guid)wcr.ShooterId!);
                        LoadWalletOtherDetailsScalar(wallet1!, oldWallet);
                        await App.WalletLogic.Save(wallet1!);
                    }
                    break;
                case "WalletRequestCredits":
                    string? data = wcr.Data;
                    if (data != null)
                    {
                        string[]? credits = data.Split(' ');
                        if (credits != null)
                        {
                            Wallet _wallet = await App.WalletLogic.Get((Guid)wcr.ShooterId!);

                            if (_wallet != null && credits[0] == "Cr" && credits.Length == 2)
                            {
                                ShooterDataModel? shooter = await App.ShooterLogic.Get((Guid)wcr.ShooterId!);

                                var credit = int.Parse(credits[1]);

                                if (shooter != null)
                                {
                                    _wallet.CurrentBalance += credit;
                                    _ = await App.WalletLogic.Save(_wallet);

                                    WalletTransactionHistory _history = new()
                                    {
                                        ShooterId = shooter.Id,
                                        Amount = decimal.Parse(credits[1]),
                                        Description = "Live wallet loaded",
                                        DateCreated = DateTime.Now,
                                        WalletBalance = _wallet.CurrentBalance
                                    };
                                    _ = await App.WalletTransactionHistoryLogic.Save(_history);
                                }
                            }
                        }
                    }
                    break;
                default:
                    Console.WriteLine(wcr.AppMsg);
                    break;
            }
            string message14 = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = "Wallet updated" });
            this.Send(message14, wcr.Request);
        }

        private async Task RestartWindows()
        {
            var response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = "TCP/IP Server closed" });
            ref1.Send(response, "Server");
            await Task.Delay(TimeSpan.FromSeconds(1));
#if WINDOWS
            App.Engine.IceTimes!.Stop();
#endif
            ref1.Close();
            this.Restart = true;
        }

        [Obsolete("External receive code required for security around credentials")]
        private async static Task<bool> AddSitting(ClientServerRequestResponse wcr)
        {
            try
            {
                if (wcr.Data is null)
                    throw new Exception("Missing data in Add Sitting for Iti");

                AttendanceHistory? sitting = JsonConvert.DeserializeObject<AttendanceHistory>(wcr.Data);

                if (sitting is null)
                    throw new Exception("Failed to populate the sitting history in Add Sitting for Iti");

                await App.AttendanceHistoryLogic.Save(sitting);

                var member = await App.ShooterLogic.Get((Guid)wcr.ShooterId!);
                member!.LastLogin = sitting.DateCreated;
                await App.ShooterLogic.UpdateStats(member);

                return true;
            }
            catch (Exception ex)
            {
                xb.TroubleshootLogging(ex.Message, "AddSitting", 0, null!, Guid.Empty);
                return false;
            }
        }

        #region Isolated FTP processes

        private async Task GetTargets(ClientServerRequestResponse wcr)
        {
            log.TroubleshootLogging("Receive target", "0", App.Engine.LastSelectedAttendanceHistoryYear);

            List<Target> targets = await App.TargetLogic.AsRange() ?? new();
            var data = JsonConvert.SerializeObject(targets);
            
            var Data = await App.xFtp.DataTrasferRequest(FtpComms.ReceiveTarget, await App.Middleware.EncryptSecured(data));
        }

        private async Task GetCategories(ClientServerRequestResponse wcr)
        {
            log.TroubleshootLogging("Receive categories", "0", App.Engine.LastSelectedAttendanceHistoryYear);

            var newdatas = await App.CategoryLogic.AsRange() ?? new();

            var data = JsonConvert.SerializeObject(newdatas);
            string result = await App.xFtp.DataTrasferRequest(FtpComms.ReceiveDatabases, await App.Middleware.EncryptSecured(data));

            if (result == "")
                return;

            switch (wcr.Data)
            {
                case "CalType.csv":
                    {
                        CaliberTypes? categories = JsonConvert.DeserializeObject<CaliberTypes>(result);
                        await App.CalTypeLogic.Save(categories!);
                        break;
                    }
                case "Caliber.csv":
                    {
                        Caliber? categories = JsonConvert.DeserializeObject<Caliber>(result);
                        await App.CaliberLogic.Save(categories!);
                        break;
                    }
                case "WepCat.csv":
                    {
                        WeaponCategory? categories = JsonConvert.DeserializeObject<WeaponCategory>(result);
                        await App.CategoryLogic.Save(categories!);
                        break;
                    }
                case "WepLndType.csv":
                    {
                        WeaponLandingtypes? categories = JsonConvert.DeserializeObject<WeaponLandingtypes>(result);
                        await App.WeaponLandingTypesLogic.Save(categories!);
                        break;
                    }
                case "WepType.csv":
                    {
                        WeaponTypes? categories = JsonConvert.DeserializeObject<WeaponTypes>(result);
                        await App.TypeLogic.Save(categories!);
                        break;
                    }
                case "AttStat.csv":
                    {
                        AttendanceStatusType? categories = JsonConvert.DeserializeObject<AttendanceStatusType>(result);
                        await App.AttendanceTypeLogic.Save(categories!);
                        break;
                    }
                case "MbrCat.csv":
                    {
                        MemberCategories? categories = JsonConvert.DeserializeObject<MemberCategories>(result);
                        await App.MemberCategoryLogic.Save(categories!);
                        break;
                    }
                case "UsrAuth.csv":
                    {
                        UserRoles? categories = JsonConvert.DeserializeObject<UserRoles>(result);
                        await App.UserRolesLogic.Save(categories!);
                        break;
                    }
                case "TakType.csv":
                    {
                        UserTagTypes? categories = JsonConvert.DeserializeObject<UserTagTypes>(result);
                        await App.TagTypesLogic.Save(categories!);
                        break;
                    }
                case "CanBusCards.csv":
                    {
                        ObservableCollection<CanteenItems>? categories = JsonConvert.DeserializeObject<ObservableCollection<CanteenItems>>(result);
                        foreach (var category in categories!)
                        {
                            {
                                await App.CanteenItemsLogic.Save(category);
                            }
                        }
                        break;
                    }
                case "IntroWall.csv":
                    {
                        IntroduceeRegister? categories = JsonConvert.DeserializeObject<IntroduceeRegister>(result);
                        await App.IntroduceesLogic.Save(categories!);
                        break;
                    }
                default:
                    break;
            }

        }

        private async Task GetPdf(ClientServerRequestResponse wcr)
        {
            var Data = await App.xFtp.DataTrasferRequest(FtpComms.ReceivePdf, await App.Middleware.EncryptSecured(wcr.Data!));
            if (Data[0] == "Return file")
            {
                string id = Data[1];
                PdfResult? pdfResult = JsonConvert.DeserializeObject<PdfResult>(id);

                if (pdfResult != null)
                {
                    pdfResult.Path = ClientName + pdfResult.Path; //Correct path. Not C://Temp//PDFs but C://Clients//{ClientName}/Temp//PDFs.
                    id = JsonConvert.SerializeObject(pdfResult);

                    var response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = wcr.Request, Data = id });
                    this.Send(response, wcr.Request);
                }
            }
        }

        private async Task GetWalletTransactionHistory()
        {
            var allRecords = await App.WalletTransactionHistoryLogic.AsRange() ?? new();
            var relevant = allRecords.FindAll(x => x.DateCreated!.Value.Year == DateTime.Now.Year);
            var data = JsonConvert.SerializeObject(relevant);
            var encrypted = await App.Middleware.EncryptSecured(data);
            var Data = await App.xFtp.DataTrasferRequest(FtpComms.UploadWalletHistory, encrypted);

            var response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "UploadWallRecords", Data = Data[1] });
            this.Send(response, "UploadWallRecords");
        }

        #endregion
    }
}
