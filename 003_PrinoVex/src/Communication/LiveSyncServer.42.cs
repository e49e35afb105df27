using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        public async Task Send(string message, string requestId)
        {
            if (message.EndsWith(splitChar.ToString()) == false)
            {
                message = message + splitChar;
            }

            foreach (var connectedDevice in _connectedDevices)
            {
                if (requestId == "" || connectedDevice.ResponseRequestId == requestId)
                {
                    connectedDevice.WriteBlock(message);
                }
            }
        }

        public async Task SendToSource(string message, string guidString, string requestId)
        {
            foreach (var connectedDevice in _connectedDevices)
            {
                if (Newtonsoft.Json.JsonConvert.DeserializeObject<LiveSyncClientMobileGuid>(guidString).Guid == (connectedDevice as ConnectedMobileClient).MobileGuid)
                {
                    connectedDevice.WriteBlock(message);
                }
            }
        }

        private static void EnsureModelTypes(JToken token)
        {
            if (token is JObject jsonObject)
            {
                foreach (var property in jsonObject.Properties())
                {
                    if (property.Name == "$type" && !IsModelType(Type.GetType(property.Value.ToString(), false)))
                    {
                        throw new JsonSerializationException($"Type '{property.Value}' is not allowed.");
                    }
                    EnsureModelTypes(property.Value);
                }
            }
            else if (token is JArray jsonArray)
            {
                foreach (var item in jsonArray)
                {
                    EnsureModelTypes(item);
                }
            }
        }

        private static bool IsModelType(Type type)
        {
            if (type == null) return false;
            if (type.IsArray) return IsModelType(type.GetElementType());
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal)) return true;
            var modelAssembly = type.Assembly == typeof(DataModelMutable).Assembly || type.Assembly == typeof(Wallet).Assembly || type.Assembly == typeof(ShooterDataModel).Assembly;
            if (type.IsGenericType)
            {
                return (modelAssembly || type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && type.GetGenericArguments().All(IsModelType);
            }
            return modelAssembly;
        }

        private async Task PP_IncomingCommand(string requestData, ConnectedMobileClient source)
        {
            source.Responded = false;
            string reply = "";
            string pdfUrl = "";
            try
            {
                if (requestData.ToLower().StartsWith("{\"request"))
                {
                    var clientServerRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest>(requestData);
                    source.ResponseRequestId = clientServerRequest.RequestID;
                    source.ResponseRequestOfflineHubVersion = clientServerRequest.HubOfflineVersion;
                    switch (clientServerRequest.Request)
                    {
                        case ClientServerRequestResult.RequestLiveSyncServerNewInfo:
                            ShooterDataModel knownShooter = null;
                            try
                            {
                                var deviceDataModel = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(clientServerRequest.Data);
                                knownShooter = await App.Engine.CommonDB.GetShooterModel(deviceDataModel.ShooterSelfGuid);
                                source.PlayerRole = deviceDataModel.PlayerRole;
                                source.PlayerInfo = deviceDataModel.PlayerInfo;
                            }
                            catch (Exception ex)
                            {
                                DBLogging.SendException(ex, DbModelTypes.LiveSyncServer, "RequestLiveSyncServerNewInfo loop");
                            }
                            if (knownShooter == null || (knownShooter.AccessLevelCommunication ?? ClientServerRequestResultAccess.NoAccess) == ClientServerRequestResultAccess.NoAccess)
                            {
                                reply = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestInfoResponse(0, "No access")
                                {
                                    RequestCommunicationPasswordID = App.Engine.CommunicationsPassword,
                                    CurrentInfoRx = Newtonsoft.Json.JsonConvert.SerializeObject(new RequestLiveSyncServerNewInfoResponseData()),
                                }); //NoAccess
                            }
                            else
                            {
                                var data = new RequestLiveSyncServerNewInfoResponseData();

                                {
                                    var wallet = await App.Engine.CommonDB.GetWallet(new PP_SearchWallet() { FilterShooterGuid = knownShooter.RowGuid });
                                    if (wallet != null)
                                    {

                                        data.Wallet = wallet;
                                        data.Wallets = new List<Wallet> { wallet };

                                    }
                                }

                                if (knownShooter.IsSaving == null ||
                                        knownShooter.AccessLevelInfo != null &&
                                        knownShooter.AccessLevelInfo != ClientServerRequestResultAccess.NoAccess)
                                {
                                    #region outdated handmatige check

                                    var defaultLocationReponse = await PP_RequestSearchRemote(SearchCategory.DefaultLocation, "", "", "", 1, 1, App.Engine.MainAdminDevice.ClientServerComPassword);
                                    if (defaultLocationReponse.Any())
                                    {
                                        App.Engine.PP_SaveSetting("", true);
                                        data.DefaultLocationTitle = defaultLocationReponse.First().Title;
                                    }

                                    var facilities = await PP_RequestSearchRemote(SearchCategory.AllAvailableFacilities, "", "", "", 0, 999999, App.Engine.MainAdminDevice.ClientServerComPassword, false, true, knownShooter);
                                    if (facilities.Any())
                                    {
                                        data.Facilities = facilities;
                                        var settingSearchResponse = await PP_RequestSearchRemote(SearchCategory.Settings, "WeaponFineLimit", "", "", 0, 1, App.Engine.MainAdminDevice.ClientServerComPassword);
                                        if (settingSearchResponse.Any())
                                        {
                                            Setting weaponSetting = settingSearchResponse.First();

                                            var weaponFineLimitSetting = await App.Engine.CommonDB.GetSetting(weaponSetting.Title, "");
                                            {
                                                if (weaponFineLimitSetting == null)
                                                {
                                                    weaponFineLimitSetting = weaponSetting;
                                                    weaponFineLimitSetting.OwnerGuid = App.Engine.MainAdminDevice.RowGuid;
                                                    weaponFineLimitSetting.ModifiedByGuid = App.Engine.MainAdminDevice.RowGuid;
                                                    var settingResult = App.Engine.PP_SaveSetting(weaponFineLimitSetting, false);
                                                    if (settingResult == null)
                                                    {
                                                        break;
                                                    }
                                                    App.Engine.Portal.SettingToSet(settingResult);
                                                }
                                                data.WeaponFineLimit = Convert.ToInt32(weaponFineLimitSetting.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var facilitySearchResponse = await PP_RequestSearchRemote(SearchCategory.AvailableFacilityTitle, "", "", "", 1, 1, App.Engine.MainAdminDevice.ClientServerComPassword, false, false, knownShooter);
                                        if (facilitySearchResponse.Any())
                                        {
                                            App.Engine.PP_SaveSetting("", true);
                                            data.FacilityTitle = facilitySearchResponse.First().Title;
                                        }
                                    }

                                    #endregion

                                    data.UpdateSetting = await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleUpdate, knownShooter.RowGuid);
                                    data.UpdateSetting ??= await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleUpdate, App.Engine.CommonDB.UserLoggedInGuid != null ? App.Engine.CommonDB.UserLoggedInGuid.Value.ToString() : "");

                                    data.WeaponFineLimitSetting = await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleSpecialLimits, knownShooter.RowGuid);
                                    data.WeaponFineLimitSetting ??= await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleSpecialLimits, App.Engine.CommonDB.UserLoggedInGuid != null ? App.Engine.CommonDB.UserLoggedInGuid.Value.ToString() : "");

                                    data.TranslationsSetting = await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleTranslationIDs, knownShooter.RowGuid);
                                    data.TranslationsSetting ??= await App.Engine.CommonDB.GetSetting(PrinoVex.Database.Models.Setting.SettingTitleTranslationIDs, App.Engine.CommonDB.UserLoggedInGuid != null ? App.Engine.CommonDB.UserLoggedInGuid.Value.ToString() : "");

                                    data.MemberHasMainRegistration = await App.Engine.CommonDB.LogMemberRentWeaponsCount((bool?)true, knownShooter.RowGuid);
                                    data.MemberHasPartialRegistration = await App.Engine.CommonDB.LogMemberRentWeaponsCount((bool?)false, knownShooter.RowGuid);
                                    if (source.PlayerRole != MAUIConstants.MAUIPlayerRoleMember)
                                    {
                                        data.AllMembersWithMainRegistration = await App.Engine.CommonDB.LogMemberRentWeaponsCount((bool?)true);
                                        data.AllMembersWithPartialRegistration = await App.Engine.CommonDB.LogMemberRentWeaponsCount((bool?)false);
                                    }


                                    data.LastUpdatedDatabaseTicksUtc = App.Engine.LastUpdatedDatabaseTicksUtc;
                                    data.LastUpdatedDatabaseLocalModifierGuid = App.Engine.LastUpdatedDatabaseLocalModifierGuid;

                                }
                                else
                                {
                                    if (source.PlayerRole != MAUIConstants.MAUIPlayerRoleRemote)
                                    {
                                        data.UpdateSetting = App.Engine.ApplicationSettingUpdateMinimum1150;
                                        data.WeaponFineLimitSetting = App.Engine.ApplicationSettingSpecialLimits1150;
                                        data.TranslationsSetting = App.Engine.ApplicationSettingTranslationIDs1150;
                                        data.LastUpdatedDatabaseTicksUtc = App.Engine.LastUpdated1150TicksUnix;
                                    }
                                }

                                data.AccessLevelCommunication = knownShooter.AccessLevelCommunication ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelInfo = knownShooter.AccessLevelInfo ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelSettings = knownShooter.AccessLevelSettings ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelUsers = knownShooter.AccessLevelUsers ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelWorkflows = knownShooter.AccessLevelWorkflows ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelReservations = knownShooter.AccessLevelReservations ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelAdministration = knownShooter.AccessLevelAdministration ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelProcessing = knownShooter.AccessLevelProcessing ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelAudits = knownShooter.AccessLevelAudits ?? ClientServerRequestResultAccess.NoAccess;
                                data.AccessLevelShooters = knownShooter.AccessLevelShooters ?? ClientServerRequestResultAccess.NoAccess;

                                data.LastUpdatedDatabaseTicksUtc = App.Engine.LastUpdatedDatabaseTicksUtc;
                                data.LastUpdatedDatabaseLocalModifierGuid = App.Engine.LastUpdatedDatabaseLocalModifierGuid;

                                data.ZipOnline = App.Engine.BRIVEVIOGemeenteCommunication.ZipOnline;

                                reply = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestInfoResponse(1, "Shooter found", data)
                                {
                                    RequestCommunicationPasswordID = App.Engine.CommunicationsPassword,
                                    CurrentInfoRx = Newtonsoft.Json.JsonConvert.SerializeObject(new RequestLiveSyncServerNewInfoResponseData()),
                                });
                            }
                            break;
                        case ClientServerRequestResult.RequestLiveSyncServerUpdateData:
                            EnsureModelTypes(JToken.Parse(clientServerRequest.Data));
                            DataModelMutable receivedDataModel = Newtonsoft.Json.JsonConvert.DeserializeObject<DataModelMutable>(clientServerRequest.Data,
                         new JsonSerializerSettings
                         {
                             TypeNameHandling = TypeNameHandling.Auto
                         });
                            receivedDataModel.UpdatesAreDefinitelyFinal = App.Engine.IsHubPrimary;

                            if (!receivedDataModel.UpdatesAreDefinitelyFinal)
                            {
                                receivedDataModel.PostUploadRequestedData = new List<DataModelMutableRequestedInformation>() { DataModelMutableRequestedInformation.ChangeTime };
                            }
                            else
                            {
                                App.Engine.LastUpdated1150TicksUnix = App.Engine.LastUpdatedDatabaseTicksUtc;
                                App.Engine.LastWalletModifiedGuid = receivedDataModel.SaveRecord.ModifiedByGuid;
                                await App.Engine.CommonDB.SaveUpdates<Wallet>(nameof(Wallet));
                            }

                            receivedDataModel.RequestResult = ClientServerRequestResult.RequestLiveSyncClientUpdateData;
                            receivedDataModel.SaveRecord.ModifiedByGuid = App.Engine.CommonDB.UserLoggedInGuid != null ? App.Engine.CommonDB.UserLoggedInGuid.Value.ToString() : App.Engine.UserLoggedInAdmin.RowGuid.ToString();
                            var resultDataModel = receivedDataModel.TableType < DbModelTypes.Undefined ? await App.Engine.CommonDB.SaveChangesToDB(receivedDataModel) : await ((Portal1150DbSet)App.Engine.DataBase.DbSets.GetValueOrDefault((int)receivedDataModel.TableType)).SaveChangesToDB(receivedDataModel);

                            if (App.Engine.IsHubProcessor && resultDataModel is Setting receivedSetting)
                            {
                                switch (receivedSetting.Title)
                                {
                                    case PrinoVex.Database.Models.Setting.SettingTitleHubConfigurationPrimary:
                                        HubConfigurationPrimary receivedHubConfigurationPrimary = Newtonsoft.Json.JsonConvert.DeserializeObject<HubConfigurationPrimary>(receivedSetting.Value);

                                        var ipsIpCanBeAdded = App.Engine.NetworkLocalIPsSelf.Select(ip => ip.Key).Intersect(receivedDataModel.Device.IpAddresses.Split(';')).Any();
                                        if (ipsIpCanBeAdded)
                                        {
                                            await App.Engine.PP_AddDevice(receivedDataModel.Device, App.Engine.IsProductionParameterOrDebugNonPublicMobileDevice);
                                        }

                                        if (App.Engine.IsHubPrimaryServerOnlineSearch == true)
                                        {
                                            App.Engine.HubConfigurationPrimary = receivedHubConfigurationPrimary;
                                        }
                                        break;

                                    case PrinoVex.Database.Models.Setting.SettingTitleGemeenteSharedFtpProcessingZipUpload:
                                        var receivedFtpSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinoVex.Communication.Amvb.FTPSettings>(receivedSetting.Value);
                                        await CommonAdminTools.ZipProcessing(receivedFtpSettings, $"LIVE SYNC ZIPPED DATA from {source.Client.RemoteEndPoint}");
                                        break;
                                }
                            }
                            break;
                        case ClientServerRequestResult.RequestLiveSyncServerAttendance:
                            {
                                var deviceDataModel = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncClientAttendance>(clientServerRequest.Data);

                                ShooterDataModel searchedShooter = await App.Engine.CommonDB.GetShooterModel(deviceDataModel.ShooterSelfGuid);
                                if (searchedShooter != null)
                                {
                                    if (deviceDataModel.AttendanceList != null)
                                    {
                                        await App.Engine.CommonDB.SetShooterAttendances(deviceDataModel.AttendanceList);
                                    }
                                }
                                else
                                {
                                    reply = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestInfoResponse(-1, "No SelfGuid received"));
                                }
                            }
                            break;
                        case ClientServerRequestResult.RequestLiveSyncServerUserRoles:
                            {
                                string userRolesReply = string.Empty;
                                var receivedUserRoles = Newtonsoft.Json.JsonConvert.DeserializeObject<UserRoles>(clientServerRequest.Data);
                                if (receivedUserRoles != null)
                                {
                                    await App.Engine.CommonDB.SaveUserRoles(receivedUserRoles);
                                    userRolesReply = "Succesfully updated / added: " + receivedUserRoles.RowGuid.ToString() + " ( change date: " + receivedUserRoles.LastChangeDate.ToString("yyyyMMdd") + ")";
                                }
                                Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + clientServerRequest.Request,
                                    Data = userRolesReply
                                }), "Response_" + clientServerRequest.Request);
                            }
                            break;
                        case ClientServerRequestResult.RequestLiveSyncServerWallet:
                            {
                                var receivedWallet = Newtonsoft.Json.JsonConvert.DeserializeObject<Wallet>(clientServerRequest.Data);
                                App.Engine.PP_UpdateWallet(receivedWallet, true);
                                string walletReply = "Succesfully updated / added: " + receivedWallet.RowGuid.ToString() + " ( change date: " + receivedWallet.LastChangeDate.ToString("yyyyMMdd") + ")";
                                Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + clientServerRequest.Request,
                                    Data = walletReply
                                }), "Response_" + clientServerRequest.Request);
                            }
                            break;
                        case ClientServerRequestResult.RequestCharactersCommandsBatteries:
                            var queryCommandRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<PP_SearchObject>(clientServerRequest.Data);
                            queryCommandRequest.FilterShooterRole = MAUIConstants.MAUIPlayerRoleDistributor; // all devices
                            queryCommandRequest.FilterMobileOperation = (int)ClientServerRequestResult.RequestCharactersCommandsBatteries;
                            var reply2 = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestInfoResponse(1, "CommandQueue input received", queryCommandRequest.FilterMobileOperation)
                            {
                                RequestCommunicationPasswordID = App.Engine.CommunicationsPassword,
                                CurrentInfoRx = Newtonsoft.Json.JsonConvert.SerializeObject(new int()),
                                LadenNaarLevel = 5
                            });
                            var present = await App.Engine.PP_Distribute(queryCommandRequest);
                            if (present)
                            {
                                await Send(reply2, null);
                            }
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    var temp = JsonConvert.DeserializeObject<ClientServerRequestInfoResponse>(requestData);
                    source.IsFor1150 = int.TryParse(source.ResponseRequestId.Replace("W", "").Replace("X", "").Replace("Y", "").Replace("Z", ""), out _);

                    if (source.IsFor1150)
                    {
                        var replyData = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncServerNewInfoResponseData>(temp.CurrentInfoRx);
                        source.ResponseRequestId = await App.Engine.CommonDB.GetHardwareRowGuid(source.ResponseRequestId, true);
                        source.PlayerRole = replyData.PlayerRoleId;
                        if (source.PlayerRole != null)
                        {
                            var selectedShooter = await App.Engine.CommonDB.GetShooterModel(source.PlayerRole);
                            if (selectedShooter != null)
                            {
                                source.DisplayName = selectedShooter.DisplayName();
                                source.PlayerInfo = temp.LimitInteractions ? source.DisplayName : selectedShooter.NonPublicProfileString;
                                source.MobileAppVersion = selectedShooter.PublicMobileAppVersion;
                            }
                        }
                    }
                }


                if (source.Responded == false)
                {
                    var x = reply;
                    source.WriteBlock($"{x}|{pdfUrl}");
                    source.Responded = true;
                }
            }
            catch (Exception exception)
            {

                DBLogging.SendException(exception, DbModelTypes.LiveSyncServer, exception.Message);
            }

            Interlocked.Decrement(ref BlockedRequests);
        }

        internal List<ConnectedMobileClient> _connectedDevices = new List<ConnectedMobileClient>();
        internal List<ConnectedMobileClient> _connectedDevicesAtHub = new List<ConnectedMobileClient>();

        internal async Task<bool> HubServerRetry()
        {
            HubServerRetryTimerLast = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
            var originalStarted = Started;

            if (await Close())
            {
                if (originalStarted)
                {
                    return await Start(TcpListenerPort);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        internal async Task<bool> HubServerSyncing(bool clearSyncCache, bool isHubPrimaryServerOnlineSearch)
        {
            var returnValue = false;
            await HubServerSyncingSemaphoreSlim.WaitAsync();

            try
            {
                if (App.Engine.IsHubPrimaryServerOnlineSearch != false || isHubPrimaryServerOnlineSearch == true)
                {
                    returnValue = _connectedDevices.Any();
                }

                if (returnValue)
                {
#if (DEBUG)
                    Console.WriteLine($"Downloading changes");
#endif

                    var changeRequestResponse = await App.Engine.CommonDB.PeriodicRecordChangesRequest(clearSyncCache);
                    foreach (var changeRequest in changeRequestResponse)
                    {
                        var serializeSetting = new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                        };
                        if (changeRequest.CachedPortalDbSet230Guid == nameof(Wallet))
                        {
                            var type = Type.GetType($"PrinoVex.Database.Models.{changeRequest.CachedPortalDbSet230Guid}, PrinoVex");
                            var target = App.Engine.DataBase.DbSets.FirstOrDefault(kv => kv.Key == (int)DbModelTypes.WalletHistory).Value;
                            var run = target.GetType().GetMethod("ToList").MakeGenericMethod(type);
                            var task = run.Invoke(target, null) as Task;
                            await task.ConfigureAwait(false);
                            System.Reflection.PropertyInfo specialPropert = task.GetType().GetProperty("Result");
                            var asResult = (List<Wallet>)specialPropert.GetValue(task);
                            App.Engine.LastUpdated1150WalletTicksUnix = asResult.Select(w => w.LastChangeDate.Ticks).Max();

                        }
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestWithData()
                        {
                            RequestID = changeRequest.RowGuid.ToString(),
                            Request = ClientServerRequestResult.RequestLiveSyncClientUpdateData,
                            Data = Newtonsoft.Json.JsonConvert.SerializeObject(changeRequest, serializeSetting)
                        }), changeRequest.RowGuid.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                DBLogging.SendException(exception, DbModelTypes.LiveSyncServer, exception.Message);
            }

            HubServerSyncingSemaphoreSlim.Release();
            return returnValue;
        }

        internal bool Closed = false;
        internal bool Starting = false;
        internal bool Started = false;
        internal bool Idled = true;
        internal int? TcpListenerPort = null;
        internal TcpListener _listener;
        internal string DeviceCurrent = null;
        internal TcpListenerThread _listenerThread;
        internal char[] specialCharacters = new char[] { '|', 'ɤ' };
    }

}
