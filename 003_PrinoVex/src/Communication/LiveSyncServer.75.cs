using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.Pages.Admin.Users;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics.Text;
using PrinoVex.Communication.Models.ClientServerPackages;
using PrinoVex.Helpers;

namespace PrinoVex.Communication
{
    internal class LiveSyncServer
    {   
        public async Task TcpServer()
        {
            await Task.Delay(4000);

            try
            {
                while (true)
                {
                    try
                    {
                        TcpClient client = await Listener.AcceptTcpClientAsync();
                        Task.Run(() => HandleClient(client));
                    }
                    catch (Exception hEx)
                    {
                        // Don't create annoying error reports
                    }
                }
            }
            catch (Exception ex)
            {
                await App.Engine.CreateErrorReportAsync(ex, "LiveSyncServer", string.Empty, "TcpServer 2");
            }
        }

        public async Task<(string IPAdress, int Port)> GetIPAdress(string hostName)
        {
            string ipAddress = string.Empty;
            int port = 8555;

            var ipAddresses = await Dns.GetHostAddressesAsync(hostName);
            if (ipAddresses.Count() > 0)
            {
                var ipAddressV4 = ipAddresses.Where(i => i.AddressFamily == AddressFamily.InterNetwork || i.AddressFamily == AddressFamily.InterNetworkV6).FirstOrDefault();
                if (ipAddressV4 != null)
                {
                    ipAddress = ipAddressV4.ToString();
                }
            }

            return (ipAddress, port);
        }

        private async Task HandleClient(TcpClient client)
        {
            try
            {
                using (client)
                {
                using NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[2048];
                using MemoryStream received = new MemoryStream();
                int bytesRead;
                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    received.Write(buffer, 0, bytesRead);
                }

                string dataFromClient = Encoding.UTF8.GetString(received.ToArray());

                if (!string.IsNullOrEmpty(dataFromClient))
                {
                    try
                    {
                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(dataFromClient);
                        if (request != null && string.IsNullOrEmpty(request.Error))
                        {
                            switch (request.Request)
                            {
                                case "CreateAccount":
                                    try
                                    {
                                        var checkAccount = await App.Engine.Database.GetByIDAsync("UserGeneralData_" + request.Data);
                                        if (checkAccount == null)
                                        {
                                            UserData generalData = new UserData();
                                            generalData.ID = request.Data;
                                            generalData.Name = string.Empty;
                                            generalData.Active = true;
                                            generalData.LastUpdate = DateTime.Now;
                                            await App.Engine.Database.UpdateUserGeneralDataAsync(generalData.ToDictionary());

                                            UserProfileData profileData = new UserProfileData();
                                            profileData.ID = request.Data;
                                            profileData.Active = false;
                                            profileData.LastUpdate = DateTime.Now;
                                            await App.Engine.Database.UpdateUserProfileDataAsync(profileData.ToDictionary());
                                        }

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - CreateAccount");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserGeneralData":
                                    try
                                    {
                                        // Make sure a profile exists
                                        var cachedUserData = await App.Engine.Database.GetByIDAsync("UserGeneralData_" + request.Data);
                                        if (cachedUserData == null)
                                        {
                                            UserData userData = new UserData();
                                            userData.ID = request.Data;
                                            userData.Name = string.Empty;
                                            userData.Active = true;
                                            userData.LastUpdate = DateTime.Now;
                                            await App.Engine.Database.UpdateUserGeneralDataAsync(userData.ToDictionary());
                                        }

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserGeneralData");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "RefreshClubData":
                                    try
                                    {
                                        // Make sure a profile exists
                                        var cachedClubData = await App.Engine.Database.GetByIDAsync("Club_" + request.Data);
                                        if (cachedClubData == null)
                                        {
                                            ClubData clubData = new ClubData();
                                            clubData.ID = request.Data;
                                            clubData.ShortName = string.Empty;
                                            clubData.Active = true;

                                            await App.Engine.Database.UpdateClubDataAsync(clubData.ToDictionary());
                                        }

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - RefreshClubData");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserSetting":
                                    try
                                    {
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserSetting");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "RemoveAccessRule":
                                    try
                                    {
                                        // Update user roles
                                        await App.Engine.AppData.LoadUserDataAsync(request.Data, true);

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - RemoveAccessRule");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserTagType":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<UserTagTypes>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateUserTagType alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserTagType");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateAmmunitionCategory":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<AmmunitionCategories>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateAmmunitionCategory alert message: {request.Data}";
                                        
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateAmmunitionCategory");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "DeleteAmmunitionCategory":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<AmmunitionCategories>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to DeleteAmmunitionCategory alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - DeleteAmmunitionCategory");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateAmmunition":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<Ammunition>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateAmmunition alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateAmmunition");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateTarget":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<Target>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateTarget alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateTarget");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateWallet":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            // Update the local data to stay in sync with the client
                                            var wallet = JsonConvert.DeserializeObject<Wallet>(request.Data);
                                            if (wallet != null)
                                            {
                                                var cached = App.Engine.AppData.Wallet;
                                                if (cached?.ID == wallet.ID)
                                                {
                                                    // Update local cache
                                                    App.Engine.AppData.Wallet = wallet;

                                                    // Update the database
                                                    await App.Engine.Database.UpdateWalletAsync(wallet.ToDictionary());

                                                    foreach (var ttem in wallet.TransactionHistory)
                                                    {
                                                        await App.Engine.Database.UpdateWalletTransactionHistoryAsync(ttem.ToDictionary());
                                                    }

                                                    // Request a wallet refresh
                                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_RefreshWallet", Data = cached?.ID }), "Response_RefreshWallet");
                                                }
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to UpdateWallet alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateWallet");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSalesData":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            await App.Engine.Database.UpdateSalesDataHistoryAsync(request.Data);
                                        }

                                        var alert = $"Succesfully forwarded to UpdateSalesData alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSalesData");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateAttendanceHistory":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var attendance = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                                            if (attendance != null)
                                            {
                                                await App.Engine.Database.UpdateAttendanceHistoryAsync(request.Data);
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to UpdateAttendance alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateAttendance");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateAttendance":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var attendance = JsonConvert.DeserializeObject<Attendance>(request.Data);
                                            if (attendance != null)
                                            {
                                                await App.Engine.Database.UpdateAttendanceAsync(request.Data);
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to UpdateAttendance alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateAttendance");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "DeleteShooterInfo":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var entry = App.Engine.AppData.Attendance.Where(a => a.ShooterID == request.Data).FirstOrDefault();
                                            if (entry != null)
                                            {
                                                // Remove any operation for this shooter
                                                await App.Engine.DeleteShooterOperationsAsync(request.Data);
                                                
                                                // Finally order the shooter to sign out
                                                entry.AttendanceType = AttendanceType.Finished;
                                                entry.CompetionIdentification = string.Empty;
                                                entry.DivisionIdentification = string.Empty;
                                                entry.ClubIdentification = string.Empty;
                                                
                                                await App.Engine.Database.UpdateAttendanceAsync(entry.ToDictionary());
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to DeleteShooterInfo alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - DeleteShooterInfo");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "InfoShooter":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var shooterModel = await App.Engine.Database.GetByIDAsync("ShooterData_" + request.Data) as ShooterDataModel;
                                            if (shooterModel != null)
                                            {
                                                shooterModel.NFCRequestType = NfcRequestType.ShooterInfo;
                                                shooterModel.IsInfoRequest = true;
                                                shooterModel.LastUpdate = DateTime.Now;

                                                // Update the database
                                                await App.Engine.Database.UpdateShooterRequestInformationAsync(shooterModel.ToDictionary());
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to LocateShooter alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - ShooterInfo");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateShooterRequest":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            // Cache local
                                            await App.Engine.Database.UpdateShooterRequestInformationAsync(request.Data);
                                        }

                                        var alert = $"Succesfully forwarded to UpdateShooterRequest alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateShooterRequest");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateOfflineMessage":
                                    try
                                    {
                                        App.Engine.AppData.OfflineMessage = request.Data;

                                        var alert = $"Succesfully forwarded to UpdateOfflineMessage alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateOfflineMessage");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateMultitargetSetup":
                                    try
                                    {
                                        await App.Engine.AppData.LoadMultitargetSetupsDataAsync(true);

                                        // Update all targets
                                        if (App.Engine.AppData.Targets.FetchAll())
                                        {
                                            await App.Engine.AppData.SaveTargets();
                                        }


                                        var alert = $"Succesfully forwarded to UpdateMultitarget alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateMultitarget");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "InitializeSignaltower":
                                    try
                                    {
                                        if (request.Data == "1")
                                        {
                                            App.Engine.AppData.AppInitialized = true;
                                        }
                                        else
                                        {
                                            App.Engine.AppData.AppInitialized = false;
                                        }

                                        var alert = $"Succesfully forwarded to InitializeSignaltower alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - InitializeSignaltower");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdatePrintJob":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var printData = JsonConvert.DeserializeObject<PrintData>(request.Data);
                                            if (printData != null)
                                            {
                                                // Retrieve local cached version
                                                var localCached = await App.Engine.Database.GetByIDAsync($"PrintData_{printData.Request}");
                                                if (localCached != null)
                                                {
                                                    // Only update connection status
                                                    localCached.Msg = printData.Msg;
                                                    localCached.Succeeded = printData.Succeeded;
                                                    await App.Engine.Database.UpdatePrintDataAsync(localCached.ToDictionary());
                                                }
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to UpdatePrintJob alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdatePrintJob");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateCreditJob":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var creditData = JsonConvert.DeserializeObject<CreditData>(request.Data);
                                            if (creditData != null)
                                            {
                                                // Retrieve local cached version
                                                var localCached = await App.Engine.Database.GetByIDAsync($"CreditData_{creditData.Request}");
                                                if (localCached != null)
                                                {
                                                    // Only update connection status
                                                    localCached.Msg = creditData.Msg;
                                                    localCached.Succeeded = creditData.Succeeded;
                                                    await App.Engine.Database.UpdateCreditDataAsync(localCached.ToDictionary());
                                                }
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to UpdateCreditJob alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateCreditJob");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "RefreshWalletInfo":
                                    try
                                    {
                                        var split = request.Data.Split(";");
                                        var userID = split[0];
                                        var refreshWallet = split[1] == "1";

                                        if (!string.IsNullOrEmpty(userID))
                                        {
                                            // Load wallet
                                            await App.Engine.AppData.LoadWalletDataAsync(userID, refreshWallet);

                                            // Prepare data to return
                                            var updatedWallet = App.Engine.AppData.Wallet;
                                            if (updatedWallet != null)
                                            {
                                                // Send info to the client
                                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = JsonConvert.SerializeObject(updatedWallet) }), $"Response_{request.Request}");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - RefreshWalletInfo");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "SyncCompetition":
                                    try
                                    {
                                        await App.Engine.DownloadResultsAsync(request.Data);
                                        
                                        var alert = $"Succesfully forwarded to SyncCompetition alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - SyncCompetition");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "LocateShooter":
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(request.Data))
                                        {
                                            var shooterModel = await App.Engine.Database.GetByIDAsync("ShooterData_" + request.Data) as ShooterDataModel;
                                            if (shooterModel != null)
                                            {
                                                shooterModel.NFCRequestType = NfcRequestType.ShooterLocate;
                                                shooterModel.IsInfoRequest = false;
                                                shooterModel.LastUpdate = DateTime.Now;

                                                // Update the database
                                                await App.Engine.Database.UpdateShooterRequestInformationAsync(shooterModel.ToDictionary());
                                            }
                                        }

                                        var alert = $"Succesfully forwarded to LocateShooter alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - LocateShooter");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateScoreDisplayRequest":
                                    try
                                    {
                                        App.Engine.AppData.ScoreDisplay.ScoreDisplayRequest = JsonConvert.DeserializeObject<ScoreDisplayRequest>(request.Data);
                                        await App.Engine.AppData.SaveScoreDisplayAsync();

                                        var alert = $"Succesfully forwarded to UpdateScoreDisplayRequest alert message: {request.Data}";

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateScoreDisplayRequest");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateScoreDisplayResponse":
                                    try
                                    {
                                        App.Engine.AppData.ScoreDisplay.ScoreDisplayResponse = JsonConvert.DeserializeObject<ScoreDisplayResponse>(request.Data);
                                        await App.Engine.AppData.SaveScoreDisplayAsync();

                                        var alert = $"Succesfully forwarded to UpdateScoreDisplayResponse alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateScoreDisplayResponse");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserRole":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<UserRoles>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateUserRole alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserRole");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSytarexType":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<SytarexTypes>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateSytarexType alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSytarexType");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSytarexResult":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<SytarexResults>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateSytarexType alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSytarexResult");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSytarexCard":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<SytarexCards>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        var alert = $"Succesfully forwarded to UpdateSytarexType alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSytarexCard");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserTag":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<UserTags>();
                                        await Task.Run(App.Engine.AppData.LoadAppData);
                                        
                                        // Make sure user is up to date
                                        var filtered = App.Engine.AppData.UserTags.Find(t => t.UserID == request.Data);
                                        if (filtered != null && filtered.Any())
                                        {
                                            await App.Engine.AppData.LoadUserDataAsync(request.Data);
                                        }

                                        var alert = $"Succesfully forwarded to UpdateUserTag alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserTag");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSetting":
                                    try
                                    {
                                        // Serialize data from clients
                                        var newItem = JsonConvert.DeserializeObject<Setting>(request.Data);
                                        if (newItem != null)
                                        {
                                            var item = App.Engine.AppData.Settings.Find(m => m.ID == newItem.ID);
                                            if (item != null)
                                            {
                                                var index = App.Engine.AppData.Settings.IndexOf(item);
                                                App.Engine.AppData.Settings.RemoveAt(index);
                                                App.Engine.AppData.Settings.Add(newItem);
                                            }

                                            await App.Engine.Database.UpdateSettingAsync(request.Data);
                                        }

                                        var alert = $"Succesfully forwarded to UpdateSetting reload DomainName and SharedFolder";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSetting");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUser":
                                    try
                                    {
                                        var response = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = request.Data });
                                        {
                                            var sendTask = Task.Run(() => Send(response, $"Response_{request.Request}"));

                                            // Load user data
                                            await App.Engine.AppData.LoadUserDataAsync(request.Data, true);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUser");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateUserSessionTimer":
                                    try
                                    {
                                        App.Engine.AppData.UserSessionTimer.Start();

                                        var alert = $"Succesfully forwarded to UpdateUserSessionTimer alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateFirearm");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                case "UpdateSetupOption":
                                    try
                                    {
                                        var setupOption = JsonConvert.DeserializeObject<int>(request.Data);

                                        switch (setupOption)
                                        {
                                            case (int)SetupOptions.InitilizeGateways:
                                                await Task.Delay(20000);
                                                break;

                                            case (int)SetupOptions.LoadCompetitionTemplates:
                                                // Done in 'App.Engine.ExecuteRemoteExtendedOperationSetting' below
                                                break;

                                            case (int)SetupOptions.RegenerateShooterPincodes:
                                                await App.Engine.AppData.LoadShooterDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadMultitargetSetup:
                                                await App.Engine.AppData.LoadMultitargetSetupsDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadCompetitionRanges:
                                                await App.Engine.AppData.LoadCompetitionRangesDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadAttedanceData:
                                                await App.Engine.AppData.LoadAttendanceDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadAmmunitionData:
                                                await App.Engine.AppData.LoadAmmunitionDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadWeaponData:
                                                await App.Engine.AppData.LoadWeaponsDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadCompetitionPlanning:
                                                await App.Engine.AppData.LoadTodaysCompetitionPlanningAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadSalesItems:
                                                await App.Engine.AppData.LoadSalesDataHistoryAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadTargetMultitargetData:
                                                await App.Engine.AppData.LoadTargetsDataAsync(true);
                                                await App.Engine.AppData.LoadMultitargetSetupsDataAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadRunningCompetition:
                                                await App.Engine.AppData.LoadRunningCompetitionAsync(true);
                                                break;

                                            case (int)SetupOptions.LoadCompetitionPrograms:
                                                // Done below
                                                break;
                                        }

                                        App.Engine.ExecuteRemoteExtendedOperationSetting(setupOption);

                                        var alert = $"Succesfully forwarded to UpdateSetupOption alert message: {request.Data}";
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = alert }), $"Response_{request.Request}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateSetupOption");

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    }
                                    break;

                                default:
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
                                    break;
                            };
                        }
                    }
                    catch (Exception jEx)
                    {
                        await App.Engine.CreateErrorReportAsync(jEx, "LiveSynceServer", string.Empty, "HandleClient - deserialize 1");

                        // If it fails we reply with the old method
                        var data = dataFromClient.Split('|');

                        if (data != null && data.Length >= 1)
                        {
                            switch (data[0])
                            {
                                case "UpdateMultitarget":
                                    try
                                    {
                                        await App.Engine.AppData.LoadMultitargetSetupsDataAsync(true);
                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateMultitarget");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "InitializeSignaltower":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            if (data[1] == "1")
                                            {
                                                App.Engine.AppData.AppInitialized = true;
                                            }
                                            else
                                            {
                                                App.Engine.AppData.AppInitialized = false;
                                            }
                                        }


                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - InitializeSignaltower");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdatePrintJob":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            var printData = JsonConvert.DeserializeObject<PrintData>(data[1]);
                                            if (printData != null)
                                            {
                                                // Retrieve local cached version
                                                var localCached = await App.Engine.Database.GetByIDAsync($"PrintData_{printData.Request}");
                                                if (localCached != null)
                                                {
                                                    // Only update connection status
                                                    localCached.Msg = printData.Msg;
                                                    localCached.Succeeded = printData.Succeeded;
                                                    await App.Engine.Database.UpdatePrintDataAsync(localCached.ToDictionary());
                                                }
                                            }
                                        }

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdatePrintJob");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateCreditJob":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            var creditData = JsonConvert.DeserializeObject<CreditData>(data[1]);
                                            if (creditData != null)
                                            {
                                                // Retrieve local cached version
                                                var localCached = await App.Engine.Database.GetByIDAsync($"CreditData_{creditData.Request}");
                                                if (localCached != null)
                                                {
                                                    // Only update connection status
                                                    localCached.Msg = creditData.Msg;
                                                    localCached.Succeeded = creditData.Succeeded;
                                                    await App.Engine.Database.UpdateCreditDataAsync(localCached.ToDictionary());
                                                }
                                            }
                                        }

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateCreditJob");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "SyncCompetition":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            await App.Engine.DownloadResultsAsync(data[1]);
                                        }

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - InitializeSignaltower");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateOfflineMessage":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            App.Engine.AppData.OfflineMessage = data[1];
                                        }

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateOfflineMessage");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "LocateShooter":
                                    try
                                    {
                                        if (data.Length >= 2)
                                        {
                                            var shooterModel = await App.Engine.Database.GetByIDAsync("ShooterData_" + data[1]) as ShooterDataModel;
                                            if (shooterModel != null)
                                            {
                                                shooterModel.NFCRequestType = NfcRequestType.ShooterLocate;
                                                shooterModel.IsInfoRequest = false;
                                                shooterModel.LastUpdate = DateTime.Now;

                                                // Update the database
                                                await App.Engine.Database.UpdateShooterRequestInformationAsync(shooterModel.ToDictionary());
                                            }

                                            Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - LocateShooter");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateUserRole":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<UserRoles>();
                                        await Task.Delay(1000);
                                        await Task.Run(App.Engine.AppData.LoadAppData);

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateUserRole");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateUser":
                                    try
                                    {
                                        var response = $"Response_{data[0]}|{data[1]}";
                                        {
                                            var sendTask = Task.Run(() => Send(response, $"Response_{data[0]}"));

                                            // Load user data
                                            if (data.Length >= 2)
                                            {
                                                await App.Engine.AppData.LoadUserDataAsync(data[1], true);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "LiveSyncServer.HandleClient.UpdateUser");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateFirearm":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<Firearm>();

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateFirearm");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;

                                case "UpdateTargetSet":
                                    try
                                    {
                                        await App.Engine.AppData.ReloadTDataAsync<Target>();

                                        Send($"Response_{data[0]}|{data[1]}", $"Response_{data[0]}");
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - UpdateTarget");

                                        Send($"Response_{data[0]}|Failed", $"Response_{data[0]}");
                                    }
                                    break;
                            }
                        }
                    }
                }
                }
            }
            catch(Exception ex)
            {
              await App.Engine.CreateErrorReportAsync(ex, "LiveSynceServer", string.Empty, "HandleClient - outer");
            }
        }

        const UInt16 destination_port = 8555;
        static TcpListener Listener = new TcpListener(destination_port);

        public async void Send(string payload, string ipAdress)
        {
            for(int i = 0; i <5; i++)
            {
                using TcpClient client = new TcpClient();

                try
                {
                    // Server-client translation
                    var adress = await GetIPAdress(ipAdress);

                    await client.ConnectAsync(adress.IPAdress, destination_port);

                    NetworkStream stream = client.GetStream();
                    byte[] buffer = Encoding.UTF8.GetBytes(payload);
                    await stream.WriteAsync(buffer, 0, buffer.Length);
                    
                    client.LingerState.Enabled = false;
                    client.Close();
                    
                    break;
                }
                catch (Exception ex)
                {
#if DEBUG
                    await App.Engine.CreateErrorReportAsync(ex, "LiveSyncServer", string.Empty, "Send payload");
#endif
                }
            }
        }
    }
}
