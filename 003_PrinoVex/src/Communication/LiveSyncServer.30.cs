using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using PrinoVex.Models;
using System.Text;
using System.Threading.Tasks;
using Communication.BonnetMailServer;
using PrinoVex.AztecGenerators;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;

#if ANDROID
using ICSharpCode.SharpZipLib.Zip;
#endif
#if WINDOWS
using System.IO.Compression;
#endif

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task<(string, bool)> StartLoop()
        {
            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation($"Server ready and waiting for requests on {_IPEndPoint.ToString()}");

            _RegisteredClients = new List<Socket>();

            int LoopCheckStart = 0;
            int LoopCheckCliCounter = 0;
            int LoopEndCounter = 0;

            while (true)
            {
                LoopEndCounter++;

                //if state is false, means that the server is shutting down
                if (_state == false)
                {
                    return new(string.Empty, true);
                }

                if (LoopCheckStart != _IPEndPoint.Port)
                {
                    LoopCheckStart = _IPEndPoint.Port;
                    if (this._Log.IsEnabled(LogLevel.Information))
                        this._Log.LogInformation($"Server Listing on Server {_IPEndPoint.ToString()}");
                    LoopCheckCliCounter = 0;
                }

                if (!_socket.IsBound)
                {
                    _socket = new Socket(_IPEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    if (_NagleAlgo) _socket.NoDelay = true;

                    _socket.Bind(_IPEndPoint);
                    _socket.SendBufferSize = _BufferSize;
                    _socket.ReceiveBufferSize = _BufferSize;
                    _socket.LingerState = new LingerOption(true, 10);

                    // start listing
                    _socket.Listen(Math.Max(_Backlog, 2));
                    if (this._Log.IsEnabled(LogLevel.Information))
                        this._Log.LogInformation($"Server Listing on Server {_IPEndPoint.ToString()}");
                }

                if (_RegisteredClients.Count > LoopCheckCliCounter)
                {
                    LoopCheckCliCounter = _RegisteredClients.Count;
                    this._Log.LogInformation($"Server registerd clients: {_RegisteredClients.Count}");
                }

                if (!_socket.Poll(_connectionTimeoutMs * 1000, SelectMode.SelectRead))
                    continue;


                this._Log.LogInformation("--- (LoopEnd: " + (LoopEndCounter) + " " + DateTime.Now.Second + ") ---------------");
                var socket = _socket.Accept();

                this._Log.LogInformation($"Client has connected: {((IPEndPoint)socket.RemoteEndPoint).Address}");
                NetworkStream networkStream = null;
                BinaryReader reader = null;
                BinaryWriter writer = null;

                bool proceed = await SocketStaysAlive(socket);
                while (proceed)
                {
                    proceed = false;
                    // get a reference to the tcp/ip connection
                    networkStream = new NetworkStream(socket);

                    // open up the reader and writer as well
                    reader = new BinaryReader(networkStream);
                    writer = new BinaryWriter(networkStream);

                    this._Log.LogInformation($"Client has connected: {((IPEndPoint)socket.RemoteEndPoint).Address} and ready to receive commands");
                    // enter to an infinite cycle to be able to handle every change in stream

                    while (true)
                    {
                        ClientServerRequest obj;
                        // read the data from the client
                        try
                        {
                            // read the data from the client
                            var data = reader.ReadString();

                            this._Log.LogInformation("Client: \t" + ((IPEndPoint)socket.RemoteEndPoint).Address + "\tdata: \t" + data);

                            // exit when the client sends "exit"

                            if (data == "exit")
                                break;

                            if (IsJsonString(data))
                            {
                                obj = JsonConvert.DeserializeObject<ClientServerRequest>(data);

                                bool authenticated = await ValidateRequest(obj);

                                if (!authenticated)
                                {
                                    socket.SendAsync(
                                        Encoding.UTF8.GetBytes(
                                        JsonConvert.SerializeObject(
                                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "UNAUTHORIZED ACCESS",
                                                Data = string.Empty
                                            })), CancellationToken.None);
                                }
                                else
                                {
                                    switch (obj.Request)
                                    {
                                        case "RequestLiveSyncClientConnect":
                                            {
                                                if (_RegisteredClients.Count > 0)
                                                {
                                                    if (!_RegisteredClients.Contains(socket))
                                                    {
                                                        _RegisteredClients.Add(socket);
                                                        Send(
                                                            JsonConvert.SerializeObject(
                                                                new ClientServerRequestResponse(App.Engine
                                                                    .CommunicationsPassword)
                                                                {
                                                                    RequestID = "RequestLiveSyncClientConnect",
                                                                    Data = "Accepted"
                                                                }),
                                                            "RequestLiveSyncClientConnect");


                                                        string tmp = JsonConvert.SerializeObject(
                                                            new RequestLiveSyncClientConnect()
                                                            {
                                                                ClientID = Guid.Parse(_uniqueClientID.ToString()),
                                                                CloseWindow = false,
                                                                Connected = true
                                                            });

                                                        var clients = _RegisteredClients.ToList();
                                                        new Thread(() =>
                                                        {
                                                            foreach (var socket1 in clients)
                                                            {
                                                                SendTo(tmp, "RequestLiveSyncClientConnect", socket1);

                                                            }
                                                        }).Start();

                                                        if (this._Log.IsEnabled(LogLevel.Information))
                                                            this._Log.LogInformation($"NEW CLIENT {socket.RemoteEndPoint} has connected -> Client hostname: {_RequestLiveSyncClientConnect._uniqueClientID}");
                                                    }
                                                    else
                                                    {
                                                        _RegisteredClients.Add(socket);
                                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "RequestLiveSyncClientConnect", Data = "Accepted different ep" }), "RequestLiveSyncClientConnect");
                                                        if (this._Log.IsEnabled(LogLevel.Information))
                                                            this._Log.LogInformation($"NEW CLIENT {socket.RemoteEndPoint} has connected -> Client hostname: {_RequestLiveSyncClientConnect._uniqueClientID}");
                                                    }
                                                }
                                                else
                                                {
                                                    if (_RegisteredClients.Count == 0)
                                                    {
                                                        _RegisteredClients.Add(socket);
                                                        Send(
                                                            JsonConvert.SerializeObject(
                                                                new ClientServerRequestResponse(App.Engine
                                                                    .CommunicationsPassword)
                                                                {
                                                                    RequestID = "RequestLiveSyncClientConnect",
                                                                    Data = "Accepted"
                                                                }),
                                                            "RequestLiveSyncClientConnect");
                                                        if (this._Log.IsEnabled(LogLevel.Information))
                                                            this._Log.LogInformation($"NEW CLIENT {socket.RemoteEndPoint} has connected -> Client hostname: {_RequestLiveSyncClientConnect._uniqueClientID}");
                                                    }
                                                }

                                                break;
                                            }
                                        case "RequestLiveSyncClientBroadcastMessages":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL RequestLiveSyncClientBroadcastMessages");
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "RequestLiveSyncClientBroadcastLocations":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL RequestLiveSyncClientBroadcastLocations");
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "RequestLiveSyncClientPlayStream":
                                            {
                                                var src = JsonConvert
                                                    .DeserializeObject<RequestLiveSyncClientPlayStream>(obj.Data);

                                                Device.InvokeOnMainThreadAsync(() =>
                                                {
                                                    MessagingCenter.Send(App.Current,
                                                        "OnSocketMessageRequestLiveSyncClientPlayStream", src);
                                                });
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "RequestLiveSyncClientStopStream":
                                            {
                                                var src = JsonConvert
                                                    .DeserializeObject<RequestLiveSyncClientStopStream>(obj.Data);
                                                Device.InvokeOnMainThreadAsync(() =>
                                                {
                                                    MessagingCenter.Send(App.Current,
                                                        "OnSocketMessageRequestLiveSyncClientStopStream", src);
                                                });
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "RequestLiveSyncClientSendAssets":
                                            {
                                                Device.InvokeOnMainThreadAsync(() =>
                                                {
                                                    MessagingCenter.Send(App.Current,
                                                        "OnSocketMessageRequestLiveSyncClientSendAssets",
                                                        Helper.JsonString_To_RequestLiveSyncClientSendAssets(
                                                            obj.Data));
                                                });
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "Echo":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL Echo");
                                                SimpleBroadcast(obj.Data, true);
                                                break;
                                            }
                                        case "RequestLiveSyncClientBroadcast":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL RequestLiveSyncClientBroadcast");
                                                SimpleBroadcast(obj.Data, false);
                                                break;
                                            }
                                        case "RequestLiveSyncClientConnect_Response":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL RequestLiveSyncClientConnect_Response");
                                                SimpleBroadcast(obj.Data, false);
                                                break;
                                            }
                                        case "Heartbeat":
                                            {
                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "Heartbeat",
                                                            Data = DateTime.Now.ToLongTimeString()
                                                        }),
                                                    "Response_Heartbeat");
                                                break;
                                            }
                                        case "GetMemberSpecials":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL GetMemberSpecials");


                                                var member = await App.Engine.Database.GetMemberById(int.Parse(obj.Data));

                                                string response = "";
                                                if (member.UserSpecials != null) response = member.UserSpecials;

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetMemberSpecials",
                                                            Data = JsonConvert.SerializeObject(response)
                                                        }),
                                                    "Response_GetMemberSpecials");
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("L.513  SERVER: RECEIVED API CALL GetMemberSpecials");
                                                break;
                                            }
                                        case "SetMemberSpecials":
                                            {
                                                if (this._Log.IsEnabled(LogLevel.Debug))
                                                    this._Log.LogDebug("SERVER: RECEIVED API CALL SetMemberSpecials");

                                                ShooterDataModel member =
                                                    await App.Engine.Database.GetMemberById(int.Parse(obj.Data.Split(';')[0]));


                                                member.UserSpecials = obj.Data.Split(';')[1];

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SetMemberSpecials",
                                                            Data = JsonConvert.SerializeObject(await App.Engine.Database
                                                                .SaveMember(member, true))
                                                        }),
                                                    "Response_SetMemberSpecials");
                                                break;
                                            }
                                        case "GetAttendances":
                                            {
                                                var atts = JsonConvert.DeserializeObject<string[]>(obj.Data);
                                                var attendances = await App.Engine.Database.GetAttendances(int.Parse(atts[0]), DateTime.Parse(atts[1]), DateTime.Parse(atts[2]), Guid.Parse(atts[3]), Guid.Parse(atts[4]));
                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetAttendances",
                                                            Data = JsonConvert.SerializeObject(attendances.ToList())
                                                        }),
                                                    "Response_GetAttendances");
                                                break;
                                            }
                                        case "SaveAttendance":
                                            {
                                                Attendance attendance = JsonConvert.DeserializeObject<Attendance>(obj.Data.ToString());
                                                Attendance save = await App.Engine.Database.SaveAttendance(attendance, true, App.Engine.AppFlags.User.DeviceId);
                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveAttendance",
                                                            Data = JsonConvert.SerializeObject(save)
                                                        }),
                                                    "Response_SaveAttendance");
                                                break;
                                            }
                                        case "GetWeaponCategories":
                                            {
                                                var categories = await App.Engine.Database.GetWeaponCategories();
                                                string response = "";
                                                if (categories != null) response = JsonConvert.SerializeObject(categories);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetWeaponCategories",
                                                            Data = response
                                                        }),
                                                    "Response_GetWeaponCategories");
                                                break;
                                            }
                                        case "GetCalibers":
                                            {
                                                var caliber = await App.Engine.Database.GetCaliber(int.Parse(obj.Data));
                                                string response = "";
                                                if (caliber != null) response = JsonConvert.SerializeObject(caliber);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetCalibers",
                                                            Data = response
                                                        }),
                                                    "Response_GetCalibers");
                                                break;
                                            }
                                        case "SaveWeapon":
                                            {
                                                var src = JsonConvert.DeserializeObject<SaveWeaponRequest>(obj.Data);
                                                var response = await App.Engine.Database.SaveWeapon(src.Weapon, src.IsEdit);
                                                string json = JsonConvert.SerializeObject(response ?? new SaveWeaponResponse());

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveWeapon",
                                                            Data = json
                                                        }),
                                                    "Response_SaveWeapon");

                                                break;
                                            }

                                        case "GetListOwnerAmmunitionCategories":
                                            {
                                                var response = await App.Engine.Database.GetAmmunitionCategories(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response.ToList());

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetListOwnerAmmunitionCategories",
                                                            Data = json
                                                        }),
                                                    "Response_GetListOwnerAmmunitionCategories");

                                                break;
                                            }
                                        case "SaveAmmunitionCategories":
                                            {
                                                var response = await App.Engine.Database.SaveAmmunitionCategory(JsonConvert.DeserializeObject<AmmunitionCategories>(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveAmmunitionCategories",
                                                            Data = json
                                                        }),
                                                    "Response_SaveAmmunitionCategories");

                                                break;
                                            }
                                        case "GetAmmuntionById":
                                            {
                                                var response = await App.Engine.Database.GetAmmunition(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetAmmuntionById",
                                                            Data = json
                                                        }),
                                                    "Response_GetAmmuntionById");

                                                break;
                                            }
                                        case "SaveAmmunition":
                                            {
                                                var response = await App.Engine.Database.SaveAmmunition(JsonConvert.DeserializeObject<Ammunition>(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveAmmunition",
                                                            Data = json
                                                        }),
                                                    "Response_SaveAmmunition");

                                                break;
                                            }
                                        case "GetTarget":
                                            {
                                                var response = await App.Engine.Database.GetTargetsById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetTarget",
                                                            Data = json
                                                        }),
                                                    "Response_GetTarget");

                                                break;
                                            }
                                        case "SaveTarget":
                                            {
                                                var response = await App.Engine.Database.SaveTarget(JsonConvert.DeserializeObject<Target>(obj.Data), true);
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveTarget",
                                                            Data = json
                                                        }),
                                                    "Response_SaveTarget");

                                                break;
                                            }
                                        case "GetHistoryWallet":
                                            {
                                                var response = await App.Engine.Database.GetWalletHistory(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetHistoryWallet",
                                                            Data = json
                                                        }),
                                                    "Response_GetHistoryWallet");

                                                break;
                                            }
                                        case "GetHistorySales":
                                            {
                                                var response = await App.Engine.Database.GetSalesDataHistory(JsonConvert.DeserializeObject<SalesDataHistory>(obj.Data), true);
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetHistorySales",
                                                            Data = json
                                                        }),
                                                    "Response_GetHistorySales");

                                                break;
                                            }
                                        case "GetAttendanceById":
                                            {
                                                var response = await App.Engine.Database.GetAttendanceHistory(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetAttendanceById",
                                                            Data = json
                                                        }),
                                                    "Response_GetAttendanceById");

                                                break;
                                            }
                                        case "GetCaliberTypes":
                                            {
                                                var response = await App.Engine.Database.GetCaliberTypeById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetCaliberTypes",
                                                            Data = json
                                                        }),
                                                    "Response_GetCaliberTypes");

                                                break;
                                            }
                                        case "GetWeaponTypes":
                                            {
                                                var response = await App.Engine.Database.GetWeaponTypesById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetWeaponTypes",
                                                            Data = json
                                                        }),
                                                    "Response_GetWeaponTypes");

                                                break;
                                            }
                                        case "GetWeaponCategory":
                                            {
                                                var response = await App.Engine.Database.GetWeaponCategoriesById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetWeaponCategory",
                                                            Data = json
                                                        }),
                                                    "Response_GetWeaponCategory");

                                                break;
                                            }
                                        case "GetAttendanceStatusType":
                                            {
                                                var response = await App.Engine.Database.GetAttendanceStatusTypeById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetAttendanceStatusType",
                                                            Data = json
                                                        }),
                                                    "Response_GetAttendanceStatusType");

                                                break;
                                            }
                                        case "MemberCategories":
                                            {
                                                var response = await App.Engine.Database.GetMemberCategoryById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "MemberCategories",
                                                            Data = json
                                                        }),
                                                    "Response_MemberCategories");

                                                break;
                                            }
                                        case "GetUserRoles":
                                            {
                                                var response = await App.Engine.Database.GetUserRolesById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetUserRoles",
                                                            Data = json
                                                        }),
                                                    "Response_GetUserRoles");
                                                break;
                                            }
                                        case "GetCanteenItemsById":
                                            {
                                                var response = await App.Engine.Database.GetCanteenItemById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetCanteenItemsById",
                                                            Data = json
                                                        }),
                                                    "Response_GetCanteenItemsById");
                                                break;
                                            }
                                        case "GetWalletByMember":
                                            {
                                                var response = await App.Engine.Database.GetWalletByMemberId(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetWalletByMember",
                                                            Data = json
                                                        }),
                                                    "Response_GetWalletByMember");
                                                break;
                                            }
                                        case "GetIntroduceeRegister":
                                            {
                                                var response = await App.Engine.Database.GetIntroduceeRegister(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetIntroduceeRegister",
                                                            Data = json
                                                        }),
                                                    "Response_GetIntroduceeRegister");
                                                break;
                                            }
                                        case "SaveWeaponHandout":
                                            {
                                                var response = await App.Engine.Database.SaveWeaponHandoutHistory(JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryRequest>(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveWeaponHandout",
                                                            Data = json
                                                        }),
                                                    "Response_SaveWeaponHandout");
                                                break;
                                            }
                                        case "GetSytarexTypesById":
                                            {
                                                var response = await App.Engine.Database.GetSytarexTypesById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetSytarexTypesById",
                                                            Data = json
                                                        }),
                                                    "Response_GetSytarexTypesById");
                                                break;
                                            }
                                        case "GetSytarexResultsById":
                                            {
                                                var response = await App.Engine.Database.GetSytarexResultsById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetSytarexResultsById",
                                                            Data = json
                                                        }),
                                                    "Response_GetSytarexResultsById");
                                                break;
                                            }
                                        case "GetSytarexCardsById":
                                            {
                                                var response = await App.Engine.Database.GetSytarexCardsById(Guid.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetSytarexCardsById",
                                                            Data = json
                                                        }),
                                                    "Response_GetSytarexCardsById");
                                                break;
                                            }
                                        case "GetUserTagTypesById":
                                            {
                                                var response = await App.Engine.Database.GetUserTagTypesById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = "GetUserTagTypesById",
                                                            Data = json
                                                        }),
                                                    "Response_GetUserTagTypesById");
                                                break;
                                            }
                                        case "GetUserTagById":
                                            {
                                                var response = await App.Engine.Database.GetUserTagById(Guid.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                        {
                                                            RequestID = "GetUserTagById",
                                                            Data = json
                                                        }),
                                                    "Response_GetUserTagById");
                                                break;
                                            }
                                        case "GetSettingById":
                                            {
                                                var tag = await App.Engine.Database.GetSettingById(int.Parse(obj.Data));
                                                string json = JsonConvert.SerializeObject(tag);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                        {
                                                            RequestID = "GetSettingById",
                                                            Data = json
                                                        }),
                                                    "Response_GetSettingById");
                                                break;
                                            }
                                        case "SaveSetting":
                                            {
                                                Setting one = JsonConvert.DeserializeObject<Setting>(obj.Data);

                                                await App.Engine.Database.SaveSetting(one);


                                                var tag = await App.Engine.Database.GetSettingById(one.Key);
                                                string json = JsonConvert.SerializeObject(tag);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                        {
                                                            RequestID = "SaveSetting",
                                                            Data = json
                                                        }),
                                                    "Response_SaveSetting");
                                                break;
                                            }
                                        case "GetUserSettingsById":
                                            {
                                                var response = await App.Engine.Database.GetUserSettingsById(int.Parse(obj.Data));

                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                        {
                                                            RequestID = "GetUserSettingsById",
                                                            Data = json
                                                        }),
                                                    "Response_GetUserSettingsById");
                                                break;
                                            }
                                        case "TransferReceiptTemplate":
                                            {
                                                var response = await App.Engine.Database.GetUserTransferTemplate(int.Parse(obj.Data));

                                                string json = JsonConvert.SerializeObject(response);

                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                        {
                                                            RequestID = "TransferReceiptTemplate",
                                                            Data = json
                                                        }),
                                                    "Response_TransferReceiptTemplate");
                                                break;
                                            }

                                        default:
                                            {
                                                Send(JsonConvert.SerializeObject(
                                                        new ClientServerRequestResponse(App.Engine
                                                            .CommunicationsPassword)
                                                        {
                                                            RequestID = $"Failed - unknown command: {obj.Request}",
                                                            Data = string.Empty
                                                        }),
                                                    $"Response_{obj.Request}");
                                                this._Log.LogInformation($"Server request unknown: {obj.Request}");
                                                break;
                                            }
                                    }

                                    if (LoopEndCounter > 2147483600)
                                        await Task.Run(() => { Thread.Sleep(10); });

                                    await Task.Delay(1);

                                    if (LoopEndCounter > 2147483600)
                                        LoopEndCounter = 0;
                                }
                            }
                            else
                                break;
                        }
                        catch (Exception e)
                        {
                            this._Log.LogError($"Conversion to ClientServerRequest failed: {e.Message}");
                            this._Log.LogInformation(e.Message);
                            break;
                        }
                    }

                    try
                    {
                        socket.Disconnect(false);
                    }
                    catch (SocketException)
                    {
                    }

                    // close all the streams
                    writer.Close();
                    reader.Close();

                    if (this._Log.IsEnabled(LogLevel.Information))
                        this._Log.LogInformation($"Client {((IPEndPoint)(socket.RemoteEndPoint)).Address} has disconnected!");

                    break;
                }

                socket.Dispose();

                networkStream?.Dispose();
                reader?.Dispose();
                writer?.Dispose();
            }
        }
    }
}
