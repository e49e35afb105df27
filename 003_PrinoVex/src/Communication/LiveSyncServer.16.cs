using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Common.Logging.Core;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interface;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.PlatformConfiguration;
using Newtonsoft.Json;
using static Microsoft.Maui.ApplicationModel.Platform;
using static Microsoft.Maui.ApplicationModel.Permissions;


#if WINDOWS
  using PrinoVex.WinUi.Communications;
#endif

namespace PrinoVex.Communication
{
  /// <summary>
  ///   is a websocket server that calls vue code, and send data to.
  ///   also, respond on request from vue code.
  /// </summary>
  internal class LiveSyncServer
  {
    public delegate string PubSubAccept(string peerId, string topic, string password);

    #region Vars

    private HttpListener? _listener;
    private ILogger _Log;
    /// <summary>
    ///   for confirmation from Vue side, of successful message sent
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<ClientServerRequest?>> _ackWaiters =
      new();

    private string[] _prefixes = new string[] { "http://localhost:5016/DSVsync/",  "https://localhost:5016/DSVsync/" };

    private WebSocket? _webSocket;
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    #endregion

    #region Internal functions

    #region Received request

    private async Task<string> HandleReceived(HttpListenerContext listenerContext, string receivedData)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("Processing received API request: " + receivedData);
      ClientServerRequest? tempRequest;
      try
      {
#if WINDOWS
        tempRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedData);
#else
        tempRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedData);
#endif

      }
      catch (Exception ex)
      {
        _Log.LogError("Expected valid request data but got " + receivedData);
        tempRequest = null;
      }

      if (tempRequest is not null)
      {

        #region Ack
        // FOR ALL RETURN PARTS THAT YOUR SERVER NEEDS TO ACK GERECEPTION
        if (tempRequest != null && tempRequest.Request != null && tempRequest.Request.Contains("Response_"))
        {
          // Some initial notifications received from client can come form 'scanner' api
          // That will have Response_ Started at request name, so change to request name by remove Response_
          // ack confirmation
          tempRequest.Request = tempRequest.Request.Replace("Response_", "");
          _Log.LogDebug("ACK for " + tempRequest.Request);
          if (_ackWaiters.TryRemove(tempRequest.Request, out var reqTask))
            reqTask.TrySetResult(null);

        }
        #endregion

        #region Send Data Package to Vue
        else if (tempRequest.Request == "GetData")
        {
          var request = new RequestLiveSyncClientConnect();

          var settingModel = await Database.Statics.GetSettingsAsync();
          var backendSettings = await Database.Statics.GetBackendSettings();

          request.PublicRequiredPINLogin = backendSettings.PublicRequiredPINLogin;
          request.SoftwareKey = backendSettings.SoftwareKey;
          request.BackendToken = backendSettings.BackEndToken;
          request.SettingsModel = settingModel;
          request.SaCurrent = MainPage.SaCurrent;
          request.SoftwareKey = backendSettings.SoftwareKey;
          request.RscgRequired = Statics.RscgRequired;
          request.SaRequired = Statics.SaRequired;
          request.DisableWalletSales = Statics.DisableWalletSales;
          request.LastFibOVerviewGenerationDate = DateTime.Now;
          request.InactiveEnabled = Statics.InactiveEnabled;
          request.RscgEnabled = Statics.RscgEnabled;
          request.WeaponDbDll = Statics.WeaponDbDll;
          request.PinActivated = Statics.PinActivated;
          request.CurrentUser = Statics.CurrentUser;
          request.CountryIDCode = Statics.Settings.CountryIDCode;

          request.PublicCulture = Statics.Settings.Culture;
          request.DAMOfflineAvailable = Statics.Settings.DAMOfflineAvailable;
          request.WhitelistEnabled = settingModel.WhitelistEnabled == '1';
          request.MandatoryOnPremisesEnabled = settingModel.Mandatory_On_Premises == '1';
          request.MandatoryMedicalAssessmentEnabled = settingModel.Mandatory_Medical_Assessment == '1';
          request.MandatoryCipPinOrFingerprintEnabled = settingModel.Mandatory_CIP_PIN_or_Fingerprint == '1';
          request.MandatoryLearningPartsEnabled = settingModel.Mandatory_Learning_Parts == '1';
          request.MandatoryProofOfQualificationEnabled = settingModel.Mandatory_Proof_of_Qualification == '1';
          request.ZkoDefaultPath = Statics.Settings.ZkoDefaultPath;
#if DEBUG
          request.Debug = true; //For testing!
#else
        request.Debug = false;
#endif

          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(Statics.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = request }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "GetShooterData")
        {
          var cn = await Database.Statics.GetConnectionAsync();
          var shooterData = await cn.Table<ShooterDataModel>().FirstOrDefaultAsync(c => c.Id > 0);
        }
        else if (tempRequest.Request == "ListMembers")
        {


          var dt = DateTime.MinValue;

          if (tempRequest.Data is not null) 
            dt = DateTime.Parse(tempRequest.Data);

          var members = await DataAccess.GetMembersAsync(dt);
          
          if (members.Any())
          { 
            var list = members.ToList();
            var str = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list });
            Send(str, "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListMembersLastModified")
        {
          var members = await DataAccess.GetMembersLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = members.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListMemberCategories")
        {
          var members = await DataAccess.GetMemberCategoriesAsync();
          if (members.Any())
          { 
            var list = members.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListMemberCategoriesLastModified")
        {
          var members = await DataAccess.GetMemberCategoryLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = members.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListUsers")
        {
          var data = await DataAccess.GetUsersAsync();
          if (data.Any())
          {
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListUsersLastModified")
        {
          var data = await DataAccess.GetUserLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListUserRoles")
        {
          var data = await DataAccess.GetUserRolesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListUserRolesLastModified")
        {
          var data = await DataAccess.GetUserRoleLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListUserTagTypes")
        {
          var data = await DataAccess.GetUserTagTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListUserTagTypesLastModified")
        {
          var data = await DataAccess.GetUserTagTypeLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListUserTags")
        {
          var members = await DataAccess.GetUserTagsAsync();
          if (members.Any())
          { 
            var list = members.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListUserTagsLastModified")
        {
          var members = await DataAccess.GetUserTagLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = members.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeaponHandoutReasons")
        {
          var data = await DataAccess.GetWeaponHandoutReasonsAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWeaponHandoutReasonsLastModified")
        {
          var data = await DataAccess.GetWeaponHandoutReasonsLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeaponHandoutHistories")
        {
          var data = await Statics.Backend.GetWeaponHandoutHistoriesAsync("", false);
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWalletTransactionHistories")
        {
          var data = await Statics.Backend.GetWalletTransactionHistoriesAsync("", false);
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListSalesHistories")
        {
          var data = await Statics.Backend.GetSalesDataHistoriesAsync("", false);
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListAttendances")
        {
          var workWith = new DateOnlyQuery();
          if (!string.IsNullOrWhiteSpace(tempRequest.Data))
          {
            workWith = JsonConvert.DeserializeObject<DateOnlyQuery>(tempRequest.Data);
          }

          var to = DateOnly.TryParse(workWith!.To, out var parsedTo) ? parsedTo : DateOnly.FromDateTime(DateTime.Now);
          var from = DateOnly.TryParse(workWith!.From, out var parsedFrom) ? parsedFrom : DateOnly.FromDateTime(DateTime.Now.AddYears(-200));
          var onlyOpen = false;

          var data = await Statics.Backend.GetAttendancesAsync(@from, to, onlyOpen);
          var list = data.ToList();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);

        }
        else if (tempRequest.Request == "ListAttendanceHistories")
        {
          var data = await DataAccess.GetAttendanceHistoryDataAsync();
          var list = data.ToList();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeapons")
        {
          var data = await DataAccess.GetWeaponsAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWeaponsLastModified")
        {
          var data = await DataAccess.GetWeaponsLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListAmmunition")
        {
          var data = await DataAccess.GetAmmunitionAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListAmmunitionLastModified")
        {
          var data = await DataAccess.GetAmmunitionLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeaponHistory")
        {
          var data = await DataAccess.GetWeaponHistoryDataAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWalletTypes")
        {
          var data = await DataAccess.GetWalletTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWalletTypesLastModified")
        {
          var data = await DataAccess.GetWalletTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWallets")
        {
          var data = await DataAccess.GetWalletsAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWalletsLastModified")
        {
          var data = await DataAccess.GetWalletsLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWalletCodes")
        {
          var data = await DataAccess.GetWalletCodesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWalletCodesLastModified")
        {
          var data = await DataAccess.GetWalletCodesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeaponTypes")
        {
          var data = await DataAccess.GetWeaponTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWeaponTypesLastModified")
        {
          var data = await DataAccess.GetWeaponTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListWeaponCategories")
        {
          var data = await DataAccess.GetWeaponCategoriesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListWeaponCategoriesLastModified")
        {
          var data = await DataAccess.GetWeaponCategoriesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListCalibers")
        {
          var data = await DataAccess.GetCalibersAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListCalibersLastModified")
        {
          var data = await DataAccess.GetCalibersLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListAmmunitionCategories")
        {
          var data = await DataAccess.GetAmmunitionCategoriesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListAmmunitionCategoriesLastModified")
        {
          var data = await DataAccess.GetAmmunitionCategoriesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListCaliberTypes")
        {
          var data = await DataAccess.GetCaliberTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListCaliberTypesLastModified")
        {
          var data = await DataAccess.GetCaliberTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListMemberCategoryLinks")
        {
          var data = await DataAccess.GetMemberCategoryLinkAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListMemberCategoryLinksLastModified")
        {
          var data = await DataAccess.GetMemberCategoryLinkLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListMemberDisciplines")
        {
          var data = await DataAccess.GetMemberDisciplinesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListMemberDisciplinesLastModified")
        {
          var data = await DataAccess.GetMemberDisciplinesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListMemberDisciplineTypes")
        {
          var data = await DataAccess.GetMemberDisciplineTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListMemberDisciplineTypesLastModified")
        {
          var data = await DataAccess.GetMemberDisciplineTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListAttendanceStatusTypes")
        {
          var data = await DataAccess.GetAttendanceStatusTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListAttendanceStatusTypesLastModified")
        {
          var data = await DataAccess.GetAttendanceStatusTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListShooterProofChecks")
        {
          var data = await DataAccess.GetShooterProofChecksAsync(Guid.Parse(tempRequest.Data));
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListAttendanceHistory")
        {
          var data = await DataAccess.GetAttendanceHistoryAsync(DateTime.Now.AddDays(-2), DateTime.MaxValue, "");
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "LookupBackend")
        {
          var woorkwith = JsonConvert.DeserializeObject<RequestReadWeaponCatalogue>(tempRequest.Data);
          var weapon = await Statics.Backend.LookupBackendAsync(woorkwith.WeaponId, woorkwith.WeaponLicenseNumber);
          var data = await DataAccess.GetWeaponsLicenseAsync(woorkwith.WeaponLicenseNumber, woorkwith.WeaponId);
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "EnableZkoClearance")
        {
          var workwith = JsonConvert.DeserializeObject<DirectCalibrationRequest>(tempRequest.Data);
          var data = await Statics.Backend.EnableZkoClearanceAsync(workwith.SerialNumber, workwith.WeaponId); 
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "VisitorLogin")
        {
          LocalDatabaseLastAccessedHelpers.SetVisitLastDateTime(tempRequest.Data);
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = LocalDatabaseLastAccessedHelpers.GetVisitLastDateTime() }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "GetMemberIdSetting")
        {
          var backendSettings = await Statics.GetBackendSettings();
          var data = backendSettings.MemberIDFormat;
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data }), "Response_" + tempRequest.Request);
        }
        else if (tempRequest.Request == "ListSytarexTypes")
        {
          var data = await DataAccess.GetSytarexTypesAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListSytarexTypesLastModified")
        {
          var data = await DataAccess.GetSytarexTypesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);
        }


        else if (tempRequest.Request == "ListSytarexResults")
        {
          var data = await DataAccess.GetSytarexResultsAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListSytarexResultsLastModified")
        {
          var data = await DataAccess.GetSytarexResultsLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);

        }


        else if (tempRequest.Request == "ListSytarexCards")
        {
          var data = await DataAccess.GetSytarexCardsAsync();
          if (data.Any())
          { 
            var list = data.ToList();
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = list }), "Response_" + tempRequest.Request);
          }
        }
        else if (tempRequest.Request == "ListSytarexCardsLastModified")
        {
          var data = await DataAccess.GetSytarexCardsLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);

        }
        else if (tempRequest.Request == "ListMemberDisciplineLastModified")
        {
          var data = await DataAccess.GetMemberDisciplinesLastModifiedAsync();
          Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + tempRequest.Request, Data = data.ToList() }), "Response_" + tempRequest.Request);

        }
        else if (tempRequest.Request == "UpdateWeaponTypes")
        {
          await WeaponHelpers.SetWeaponTypesData();
        }
        #endregion

        _ = Send(Database.Statics.GetCanteenItemsAsync().GetAwaiter().GetResult().ToList(), $"StockRefreshList");
        MessageConstantHelpers.Save_Call("App.LiveSyncServer", "CanteenItem/StockRefreshList", JsonConvert.SerializeObject(Database.Statics.GetCanteenItemsAsync().GetAwaiter().GetResult().ToList()!), IPAddress.Parse("127.0.0.1"));
      }
      else
      {
        _Log.LogError("Expected valid request data but got " + receivedData);
      }
      return receivedData;
    }
    #endregion

    #region Server listening

    private async Task ListenLoop()
    {
      try
      {
        while (_listener != null && _listener.IsListening)
        {
          var context = await _listener.GetContextAsync();
          _Log.LogInformation("New connection detected, awaiting web socket");
          _ = HandleListenerContextAsync(context);
        }
      }
      catch (Exception ex)
      {
        _Log.LogError("Error in listener loop: " + ex.Message);
      }
    }

    #endregion

    #region Handle Web Socket
    /// <summary>
    /// Listens whether or not to upgrade the HttpListenerContext to a websocket.
    /// If yes, initializes a message listening loop and a handshake.
    /// </summary>
    /// <param name="listenerContext"></param>
    /// <returns></returns>
    private async Task HandleListenerContextAsync(HttpListenerContext listenerContext)
    {
      _Log.LogInformation("websocket connection, upgrading.");

      try
      {
        // Upgrade the connection to WebSocket
        var websocketContext = await listenerContext.AcceptWebSocketAsync(null);
        var webSocket = websocketContext.WebSocket;
        _webSocket = webSocket;
        using var ctr = listenerContext.Response;

        _Log.LogInformation("connection upgraded, starting message loop");

        //perform initial message handshake.
        var initBuffer = new ArraySegment<byte>(new byte[1024]);
        var initResult = await webSocket.ReceiveAsync(initBuffer, CancellationToken.None);
        var objViewerLiveSyncInitMessage = Encoding.Default.GetString(initBuffer.Array!, 0, initResult.Count);
        var requestViewerLiveSyncInitMessage =
          JsonConvert.DeserializeObject<RequestViewerRunningStateMessage>(objViewerLiveSyncInitMessage);

        _Log.LogInformation($"init result {initResult} = {requestViewerLiveSyncInitMessage}");

        List<RequestViewerRunningStateMessageResult> lstLiveSyncData = new()
        {
          new RequestViewerRunningStateMessageResult()
          {
            id = 0,
            success = true
          }
        };

        await SendToSocketAsync(webSocket, JsonConvert.SerializeObject(lstLiveSyncData));

        while (webSocket.State == WebSocketState.Open)
        {
          #region Get Initial Socket Data
          var socketData = new byte[0];
          var wgcBuffer = new ArraySegment<byte>(new byte[300000000]);
          var wsrResult = await webSocket.ReceiveAsync(wgcBuffer, CancellationToken.None);
          socketData = Encoding.Default.GetBytes(Encoding.Default.GetString(wgcBuffer.Array!, 0, wsrResult.Count));
          #endregion
          var result = Encoding.UTF8.GetString(socketData, 0, socketData.Length);

          if (result.Length > 0)
          {
            _Log.LogInformation($"todo, process the raw websocket request: {result}");
            // process the raw websocket request
            await HandleReceived(listenerContext, result);
          }
          else
          {
            _Log.LogInformation("socketData is empty.");
          }
        }
      }
      catch (Exception ex)
      {
        _Log.LogError("Error handling request: " + ex.Message);
        // Close the WebSocket connection in case of an error
        listenerContext.Response.OutputStream.Close();
      }
    }
    #endregion

    #endregion

    private async Task SendToSocketAsync(WebSocket? socket, string payload)
    {
      if (socket is null || socket.State != WebSocketState.Open)
        return;
      await _sendLock.WaitAsync();
      try
      {
        await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(payload)), WebSocketMessageType.Text, true, CancellationToken.None);
      }
      catch (Exception ex)
      {
        _Log.LogError("Error sending to websocket: " + ex.Message);
      }
      finally
      {
        _sendLock.Release();
      }
    }

    #region Public interface

    /// <summary>
    /// Posts the payload to the local sync endpoint.
    /// </summary>
    public async Task NotifyLocalhost(string payload)
    {
      try
      {
        using var client = new HttpClient();
        var jsonContent = new StringContent(JsonConvert.SerializeObject(payload));
        var response = await client.PostAsync("http://localhost:5016/DSVsync", jsonContent);
        var responseString = await response.Content.ReadAsStringAsync();


      }
      catch(Exception ex)
      {
        
      }
    }
    public void NotifyLocalhostSynchronous(string payload)
    {
      try
      {
        using var client = new HttpClient();
        var jsonContent = new StringContent(JsonConvert.SerializeObject(payload));
        var response = client.PostAsync("http://localhost:5016/DSVsync", jsonContent);
        response.Wait();
      }
      catch (Exception ex)
      {
        
      }
    }

    public async Task Start()
    {
      _Log = Statics.LogFactory.CreateLogger<LiveSyncServer>();
      _Log.LogInformation("Starting live sync server for vue communication!");

      _listener = new HttpListener();
      foreach (var prefix in _prefixes)
      {
        _listener.Prefixes.Add(prefix);
      }

      _listener.Start();
      _ = Task.Run(ListenLoop); // <-- Start listening here!


      _Log.LogInformation("live sync server start listening for messages.");
    }

    public async Task Send(IEnumerable<object> table, string? name)
    {
      var result = JsonConvert.SerializeObject(new ClientServerRequestResponse(Statics.Engine.CommunicationsPassword)
      { Data = table, RequestID = name });
      MessageConstantHelpers.Save_Call("LiveSyncServer.Send.List<T>", name, result, IPAddress.Parse("127.0.0.1"));
      await SendToSocketAsync(_webSocket, result);
    }

    public async Task Send(string message, string? name)
    {
      var result =
        JsonConvert.SerializeObject(new LiveSyncServerResponse { Data = message, RequestID = name });
      MessageConstantHelpers.Save_Call("LiveSyncServer.Send.string", name, result, IPAddress.Parse("127.0.0.1"));
      await SendToSocketAsync(_webSocket, result);
    }
    #endregion
  }
}
