/*
 * Handles one decoded websocket request by branching on its request type and answering through
 * ClientHandler or Send. A connect request registers the caller in ClientsConnected. When it
 * carries an IP address, port and device type, it may also open a connection socket before
 * replying SUCCESS. Every other request type is refused unless the TransferClientInstance
 * connected flag is already set. ImportDB and SendDB run a database import or export and reply
 * DONE or FAILED. The remaining types read a whole table, or a filtered member list, through
 * Repository.Instance and send it back as serialized JSON. Any exception is only logged, so a
 * failed request produces no reply.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Database.Repositories;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using PrinoVex.Utilities;

namespace PrinoVex.Communication
{
    partial class DeltaSyncServer
    {
        /// <summary>
        /// Exactly one branch runs for each call, so the shared response object is filled at most
        /// once. Each branch ends by replying, by returning silently, or by logging.
        /// </summary>
        public async Task ProcessRequest (ClientServerRequest request)
        {
            // Deserialization, cast, parse and repository errors all land in the single catch at
            // the bottom, which writes a debug line and sends nothing to the client.
            try
            {
                ClientServerRequestResponse response = new ClientServerRequestResponse ();
                ClientServerRequestResponse findResponse = new ClientServerRequestResponse ();

                // The connect request is the only type handled before the authentication check.
                // Its outcome decides whether later requests are accepted, through the connected
                // flag read further down.
                if (request.Request == RequestType.RequestDeltaSyncClientConnect)
                {
                    // The request payload is a JSON string inside request.Data. A null or
                    // malformed payload throws, or leaves a null object whose property reads
                    // throw, and the outer catch only logs it.
                    RequestDeltaSyncClientConnect requestDeltaSyncClientConnect =
                        JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);
                    ClientsConnected.ClientWebDetails clientThisConnection =
                        new(requestDeltaSyncClientConnect.IPAddress,
                            (int)requestDeltaSyncClientConnect.Port,
                            (Guid)requestDeltaSyncClientConnect.ClientId);

                    // There are three outcomes. An address, port and non-blank device type take
                    // the HTTP path. Otherwise a non-blank device name takes the UDP path.
                    // Anything else is rejected with INVALID.
                    if (clientThisConnection.IPV4 is not null &&
                        clientThisConnection.Port is not null &&
                        !string.IsNullOrWhiteSpace(requestDeltaSyncClientConnect.DeviceType))
                    {
                        var deviceType = requestDeltaSyncClientConnect.DeviceType!;
                        // IPAddress.Parse throws on a string that is not a valid address. The
                        // error reaches the outer catch before the client is registered, and no
                        // reply is sent.
                        var remoteEndPoint = new IPEndPoint(
                            IPAddress.Parse(clientThisConnection.IPV4),
                            (int)clientThisConnection.Port);
                        // A null local endpoint is allowed. The socket step below is then skipped,
                        // yet the client is still registered and still receives SUCCESS.
                        var myIP = MauiProgram.TransferClientInstance.EndpointIPGet();

                        clientThisConnection.ConnectMethod = ConnectMethod.HTTP;
                        clientThisConnection.ConnectionType = ClientsConnected.ConnectionType.Outside;

                        // Registration happens before any socket work. If the add is refused, the
                        // method returns without replying, so the client gets neither SUCCESS nor
                        // INVALID.
                        if (ClientsConnected.ClientWebDetailsAdd (clientThisConnection) is false)
                        {
                            Debug.WriteLine ("DeltaSyncServer HTTP websocket ClientConnect : ClientWebDetailsAdd failed");
                            return;
                        }

                        if (myIP is not null)
                        {
                            // This inner try gives socket start-up failures their own log text and
                            // an early return, so SUCCESS is only sent when the socket started or
                            // was never attempted.
                            try
                            {
                                (bool bResult, clientThisConnection.LocalEndPoint) =
                                    StartClientConnectionSocket(
                                        myIP,
                                        deviceType!,
                                        remoteEndPoint,
                                        clientThisConnection.ClientId);
                                // StartClientConnectionSocket returns its endpoint straight into
                                // LocalEndPoint on the registered object. A false result stops
                                // here, after the client was already added to ClientsConnected.
                                if (bResult is false)
                                {
                                    Debug.WriteLine ("DeltaSyncServer HTTP websocket:StartClientConnectionSocket failed");
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine ("DeltaSyncServer HTTP websocket ClientConnect StartClientConnectionSocket ERROR:" +
                                    ex.Message);
                                return;
                            }
                        }
                        // SUCCESS is sent on the HTTP path only, after registration and the
                        // optional socket start both pass.
                        ClientHandler.SendAuthenticatedResponse ("SUCCESS");

                        // A V3 client stops here. For other versions the code falls through, skips
                        // the authentication check because the request is a connect, and matches
                        // none of the later branches, so the method ends without further work.
                        if (requestDeltaSyncClientConnect.Version == Version.VersionV3) { return; }
                    }
                    else if (!string.IsNullOrWhiteSpace(requestDeltaSyncClientConnect.DeviceName))
                    {
                        // On the UDP path only the ConnectMethod of the local object is set. The
                        // object is not added to ClientsConnected, and this branch sends no reply.
                        clientThisConnection.ConnectMethod = ConnectMethod.UDP;
                    }
                    else
                    {
                        Debug.WriteLine ("DeltaSyncServer HTTP websocket ClientConnect Invalid");
                        ClientHandler.SendUnauthenticatedResponse ("INVALID");
                        return;
                    }
                }

                // Authentication of the connection - will have been done in ClientConnect
                if (request.Request != RequestType.RequestDeltaSyncClientConnect)
                {
                    // The gate reads a single flag on TransferClientInstance rather than any entry
                    // in ClientsConnected. While that flag is set, every request type below is
                    // served regardless of which client sent it.
                    if (MauiProgram.TransferClientInstance.ClientConnected is false)
                    {
                        Debug.WriteLine ("DeltaSyncServer HTTP websocket request not authenticated");
                        ClientHandler.SendUnauthenticatedResponse ("NOT CONNECTED");
                        return;
                    }
                }

                // Handle other requests
                if (request.Request == RequestType.RequestDeltaSyncClientImportDB)
                {
                    Debug.WriteLine ("DeltaSyncServer HTTP websocket RequestDeltaSyncClientImportDB");

                    // A fresh system table object is created for each request; nothing from it is
                    // kept between calls.
                    DeltaSyncSystemTable systemTable = new DeltaSyncSystemTable();

                    RequestClientImportDB requestClientImportDB =
                        JsonConvert.DeserializeObject<RequestClientImportDB>(request.Data);
                    // The lookup key is the ServerIP value the client put in its own details. When
                    // no registered entry matches, the import runs with the client-supplied
                    // details unchanged.
                    ClientsConnected.ClientWebDetails? clientsConnected =
                        ClientsConnected.ClientWebDetailsFind (requestClientImportDB.ClientDetails.ServerIP);

                    if (clientsConnected is not null)
                    {
                        // The matched registration overwrites the address, port, secret and client
                        // id in the request. The import therefore targets what was recorded at
                        // connect time, not what the payload claims.
                        requestClientImportDB.ClientDetails.ServerIP = clientsConnected.IPV4;
                        requestClientImportDB.ClientDetails.PortV2 = clientsConnected.Port;
                        requestClientImportDB.ClientDetails.Secret = clientsConnected.Secret;
                        requestClientImportDB.ClientDetails.ClientId = clientsConnected.ClientId;
                        // The online wake-up and wait run only when the connect step stored a
                        // local endpoint. Without one, the import starts at once.
                        if (clientsConnected.LocalEndPoint is not null)
                        {
                            // SendClient receives the token before CancelAfter is called, so the
                            // 30-second window starts once SendClient has returned.
                            CancellationTokenSource cancelSocket = new ();
                            MauiProgram.BackgroundProcessingInstance.SendClient (
                                clientsConnected.LocalEndPoint, Sockets.ConnectionType.Online, cancelSocket.Token);
                            cancelSocket.CancelAfter(TimeSpan.FromSeconds(30));
                            // The loop polls the entry's websocket flag every 100 ms until it
                            // turns true or the token cancels. At most about 300 polls fit in the
                            // 30 seconds before it gives up.
                            while (clientsConnected.ClientWebsocketConnected is false &&
                                   cancelSocket.IsCancellationRequested is false)
                            {
                                await Task.Delay(100);
                            }
                            // The flag is captured before the token source is disposed. A client
                            // that connects just after the timeout still counts as connected if
                            // the flag is set by this read.
                            bool websocketConnected = clientsConnected.ClientWebsocketConnected;
                            cancelSocket.Dispose();
                            // When the client websocket never came up within the window, FAILED is
                            // sent and the import is not attempted.
                            if (websocketConnected is false)
                            {
                                Debug.WriteLine ("DeltaSyncServer HTTP websocket RequestDeltaSyncClientImportDB client websocket not connected");
                                ClientHandler.SendAuthenticatedResponse ("FAILED");
                                return;
                            }
                        }
                    }

                    // getResponse().Data = true if error
                    ClientServerRequestResponse getResponse = await systemTable.ImportSqliteDatabase("", "", requestClientImportDB.ClientDetails);
                    // Only a boolean true in Data means failure. For example, Data = true sends
                    // FAILED, while Data = false, null or any non-boolean value sends DONE.
                    if (getResponse.Data != null && getResponse.Data is bool dataResult && dataResult == true)
                    {
                        ClientHandler.SendAuthenticatedResponse ("FAILED");
                    }
                    else
                    {
                        ClientHandler.SendAuthenticatedResponse ("DONE");
                    }
                }
                else if (request.Request == RequestType.RequestDeltaSyncClientSendDB)
                {
                    Debug.WriteLine ("DeltaSyncServer WebSocket RequestDeltaSyncClientSendDB");

                    DeltaSyncSystemTable systemTable = new DeltaSyncSystemTable();
                    // The export takes no input from the request. Its result follows the same rule
                    // as the import: only a boolean true in Data is treated as an error.
                    ClientServerRequestResponse getResponse = await systemTable.ExportSqliteDatabase();
                    if (getResponse.Data != null && getResponse.Data is bool dataResult && dataResult == true)
                    {
                        ClientHandler.SendAuthenticatedResponse ("FAILED");
                    }
                    else
                    {
                        ClientHandler.SendAuthenticatedResponse ("DONE");
                    }
                }
                else if (request.Request == RequestType.RequestDeltaSyncClientInfo)
                {
                    // The settings list must have at least one row. On an empty table the index
                    // below throws, the catch logs it, and the client receives no ClientInfo
                    // reply.
                    List<Setting> settingsList = await Repository.Instance.Settings.GetAllAsync ();
                    // The server's V3 version number is stamped onto the first settings row in
                    // memory before serializing, so the client learns it from this reply. Nothing
                    // here writes it back to the database.
                    settingsList[0].VersionV3 = (int)Version.VersionV3;
                    response.Request = request.Request;
                    // Data holds the table already serialized to a JSON string, and the whole
                    // response is then serialized again. The receiver must therefore decode the
                    // outer object and then the inner string.
                    response.Data = JsonConvert.SerializeObject (settingsList);
                    // The second argument to Send is "Response_" joined with the request type's
                    // string form, so each reply is labelled after the request it answers.
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncMemberCategories)
                {
                    List<MemberCategories> memberCategoriesList = await Repository.Instance.MemberCategories.GetAllAsync();
                    // A fixed enum value is used here instead of request.Request, but it equals
                    // the matched type, so the reply label and Request field are the same either
                    // way.
                    response.Request = RequestType.RequestDeltaSyncMemberCategories;
                    response.Data = JsonConvert.SerializeObject (memberCategoriesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncAttendanceStatusType)
                {
                    List<AttendanceStatusType> attendanceStatusTypeList =
                        await Repository.Instance.AttendanceStatusTyp.GetAllAsync();
                    response.Request = RequestType.RequestDeltaSyncAttendanceStatusType;
                    response.Data = JsonConvert.SerializeObject (attendanceStatusTypeList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncAttendanceHistory)
                {
                    List<AttendanceHistory> attendanceHistoryList =
                        await Repository.Instance.AttendanceHistory.GetAllAsync();
                    response.Request = RequestType.RequestDeltaSyncAttendanceHistory;
                    response.Data = JsonConvert.SerializeObject (attendanceHistoryList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDelatSyncSalesDataHistory)
                {
                    List<SalesDataHistory> salesDataHistoryList =
                        await Repository.Instance.SalesDataHistory.GetAllAsync();
                    response.Request = RequestType.RequestDelatSyncSalesDataHistory;
                    response.Data = JsonConvert.SerializeObject (salesDataHistoryList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncWalletTransactionHistory)
                {
                    List<WalletTransactionHistory> walletTransactionHistoryList =
                        await Repository.Instance.WalletTransactionHistory.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (walletTransactionHistoryList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncShooter)
                {
                    // Members are read through GetAllShooterAsync as ShooterDataModel objects, not
                    // raw member rows, so the reply carries whatever shape that query returns.
                    List<ShooterDataModel> memberList = await Repository.Instance.Member.GetAllShooterAsync ();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (memberList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncMemberByIDApp)
                {
                    // A payload that deserializes to null, such as the JSON literal null, skips
                    // the branch silently and the client gets no reply.
                    RequestMemberById? requestMemberById = JsonConvert.DeserializeObject<RequestMemberById>(request.Data);
                    if(requestMemberById is not null)
                    {
                        // A member id with no matching row gives a null model, which serializes to
                        // the JSON text null. The reply is still sent.
                        ShooterDataModel? shooterDataModel =
                            await Repository.Instance.Member.GetShooterByIdAppAsync(requestMemberById.MemberIDApp);
                        response.Request = request.Request;
                        response.Data = JsonConvert.SerializeObject (shooterDataModel);
                        Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                    }

                }
                else if (request.Request == RequestType.RequestDeltaSyncShooterChangedDate)
                {
                    // The null-forgiving operator only silences the compiler. The explicit null
                    // check below still guards a payload that decodes to null.
                    RequestMemberChanged memberChanged = JsonConvert.DeserializeObject<RequestMemberChanged>(request.Data)!;
                    if (memberChanged is not null)
                    {
                        string tmpDate = memberChanged.Date!;
                        // The date must match this pattern exactly: two-digit day, month,
                        // four-digit year, then 24-hour time with seconds, separated as shown.
                        string format = "dd-MM-yyyy HH:mm:ss";

                        // The invariant culture keeps parsing independent of device locale. A null
                        // Date, or text in any other layout, throws, and the outer catch swallows
                        // it with no reply.
                        DateTime dateTime = DateTime.ParseExact(tmpDate, format, System.Globalization.CultureInfo.InvariantCulture);

                        // The parsed value has an unspecified DateTimeKind. The repository
                        // compares it as given when selecting members changed after that moment.
                        List<MemberChangedDateResponse> memberListDeltaSync =
                            await Repository.Instance.Member.GetChangedDateTimeAsync (dateTime);
                        response.Request = request.Request;
                        response.Data = JsonConvert.SerializeObject (memberListDeltaSync);
                        Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                    }

                }
                else if (request.Request == RequestType.RequestDeltaSyncAttendance)
                {
                    // From here each branch dumps one full table with GetAllAsync and sends it
                    // under its own request type. An empty table serializes to an empty JSON array
                    // rather than being skipped.
                    List<Attendance> attendanceList = await Repository.Instance.Attendance.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (attendanceList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncCalibers)
                {
                    List<Caliber> calibersList = await Repository.Instance.Caliber.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (calibersList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncCalibersTypes)
                {
                    List<CaliberTypes> calibersTypesList = await Repository.Instance.CaliberTypes.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (calibersTypesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncAmmunitionCategories)
                {
                    List<AmmunitionCategories> ammunitionCategoriesList =
                        await Repository.Instance.AmmunitionCategories.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (ammunitionCategoriesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncAmmunition)
                {
                    List<Ammunition> ammunitionList = await Repository.Instance.Ammunition.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (ammunitionList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncWeaponCategories)
                {
                    List<WeaponCategory> weaponCategoryList = await Repository.Instance.WeaponCategory.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (weaponCategoryList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncWeaponTypes)
                {
                    List<WeaponTypes> weaponTypesList = await Repository.Instance.WeaponTypes.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (weaponTypesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncWeapons)
                {
                    List<Weapons> weaponsList = await Repository.Instance.Weapons.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (weaponsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncWeaponsHandoutHistory)
                {
                    List<WeaponsHandoutHistory> weaponsHandoutHistoryList =
                        await Repository.Instance.WeaponsHandoutHistory.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (weaponsHandoutHistoryList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncSytarexCards)
                {
                    List<SytarexCards> sytarexCardList = await Repository.Instance.SytarexCards.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (sytarexCardList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncSytarexTypes)
                {
                    List<SytarexTypes> sytarexTypesList = await Repository.Instance.SytarexTypes.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (sytarexTypesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncSytarexResults)
                {
                    List<SytarexResults> sytarexResultsList = await Repository.Instance.SytarexResults.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (sytarexResultsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncIntroduceeRegisters)
                {
                    List<IntroduceeRegister> introduceeListRegisters =
                        await Repository.Instance.IntroduceeRegister.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (introduceeListRegisters);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncTargets)
                {
                    // Targets follow the same whole-table pattern. There is no paging, so the
                    // reply size grows with the table.
                    List<Target> targetsList = await Repository.Instance.Target.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (targetsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncCanteenItems)
                {
                    List<CanteenItems> canteenItemsList = await Repository.Instance.CanteenItems.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (canteenItemsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncUserSettings)
                {
                    List<UserSettings> userSettingsList = await Repository.Instance.UserSettings.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (userSettingsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncUserRoles)
                {
                    List<UserRoles> userRolesList = await Repository.Instance.UserRoles.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (userRolesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncUserTagTypes)
                {
                    List<UserTagTypes> userTagTypesList = await Repository.Instance.UserTagTypes.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (userTagTypesList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
                else if (request.Request == RequestType.RequestDeltaSyncUserTags)
                {
                    // This is the last recognised type. Any request type not listed in these
                    // branches passes the authentication check, matches nothing, and ends without
                    // a reply.
                    List<UserTags> userTagsList = await Repository.Instance.UserTags.GetAllAsync();
                    response.Request = request.Request;
                    response.Data = JsonConvert.SerializeObject (userTagsList);
                    Send (JsonConvert.SerializeObject(response), "Response_" + request.Request);
                }
            }
            catch (Exception ex)
            {
                // When there is no inner exception, the null-conditional yields null, which
                // concatenates as empty text, so the logged line then starts with a colon before
                // the message.
                Debug.WriteLine("DeltaSyncServer.ProcessRequest(ws) : " +
                    ex.InnerException?.ToString() + ":" + ex.Message.ToString());
            }
        }
    }
}
