/*
 * Handles the request messages a sync client sends to this server. Each handler parses a JSON
 * request, does the work against the local database or engine, and answers through Send. The
 * answer is a ClientServerRequestResponse that echoes the request's Request value, has
 * NeedResponse false, and goes out on the channel "Response_" plus that value. Client connect runs
 * authentication, then either first-time setup or version-dependent data resends, then a server
 * name check. Query requests arrive as a list of method calls that is replayed by reflection on a
 * fresh Query object before the result is serialized. Many handlers catch exceptions and only log
 * them, so the client then gets no answer; the SendResponse helpers answer with the error text
 * instead.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Controls.ControlPopUps;
using System;
using Mollie.Api.Models.Address;
using Mollie.Api.Models.Payment.Refund;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using Formatting = Newtonsoft.Json.Formatting;
using IPAddress = System.Net.IPAddress;
using UdpClient = System.Net.Sockets.UdpClient;
using System.Net.Http;
using System.IO;
using PrinoVex.Communication.Models;
using PrinoVex.Functions;
using Microsoft.Maui.Storage;
using PrinoVex.Database.Models;
using PrinoVex.Database.Manager;
using Newtonsoft.Json;
using System.Linq;
using System.Net.WebSockets;
using System.Collections;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;


namespace PrinoVex.Communication
{
    partial class DeltaSyncServer
    {
        /// <summary>
        /// Handles a client connect request. A failed login answers with a corrupt-account message
        /// and stops, so the server name check at the end is skipped. When no stored user name
        /// exists, setup runs and the ready and load messages are sent. Otherwise the version
        /// decides whether base data is rebuilt and resent. Every path that passes authentication
        /// ends with the server name check.
        /// </summary>
        private async void InitialiseClientEvent(string jsonMessageString)
        {
            // The tracking call is started on the main thread and not awaited, so it runs
            // alongside the rest of this handler.
            _ = MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await TrackModel.TrackProcess("DeltaSyncServer - InitialiseClientEvent");
            });

            var deltaSyncMessage = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(jsonMessageString);

            var filename = deltaSyncMessage.Username;
            var password = deltaSyncMessage.Password;
            var oldServerName = deltaSyncMessage.ServerName;
            var newServerName = deltaSyncMessage.NewServerName;
            

            // The request's Username and Password fields are checked here; the local names simply
            // hold them.
            if (!await Authenticate(filename, password))
            {
                Debugger.AddError("Verkeerde inloggegevens tijdens synchronisatie");

                //Corrupt Password
                SendCorruptAccount(oldServerName);
                return;
            }

            // The settings table is filtered in memory for the "User_Name" key; an empty result is
            // treated as a server that was never set up.
            var userSettings = await App.Engine.Database.GetModelsAsync<UserSettings>();
            userSettings = userSettings.Where((e) =>
                e.KeyName == "User_Name"
            ).ToList();
            string versionNumber = AppSettings.SystemInformeren().VersionNumber;
            if(userSettings.Count <= 0)
            {
                // Setup is awaited first so the ready and load messages that follow are sent only
                // after the settings audit has finished.
                await AuditServerLoginUserSettings().HandleErrors();

                SendReturnMessage_InitialiseClientEvent_Ready();
                SendReturnMessage_LoadSeriousObjectsEvent();
            }
            else if(int.TryParse(versionNumber.Split('.')[2], out int versionNumberMinor))
            {
                bool resendData = false;
                // The first reset also needs the fixed date string to parse; its parsed value is
                // not used afterwards.
                if(versionNumberMinor < 230717
                    && DateTime.TryParse("20 jun 2023 00:00", out DateTime laststringDateTime))
                {
                    // Replaces the shared container with a new model carrying the server signature
                    // member number. Its stored JSON is then applied with forceUpdateValues, so
                    // the container's values come from the database.
                    ShooterModel.ShooterModelContainer = new ShooterModel()
                    {
                        Lid_Nr = ShooterModel.LID_NUMMER_SERVER_SIGNATURE
                    };
                    ShooterModel.ShooterModelContainer.SetSerializedData(ShooterModel.ShooterModelContainer.GetDatabaseObjects().JsonData, forceUpdateValues: true);

                    resendData = true;
                }
                // This check is independent of the one above, so a version below both thresholds,
                // such as 230600, runs the same reset twice but still sends the data only once.
                if (versionNumberMinor < 230913)
                {
                    ShooterModel.ShooterModelContainer = new ShooterModel()
                    {
                        Lid_Nr = ShooterModel.LID_NUMMER_SERVER_SIGNATURE
                    };
                    ShooterModel.ShooterModelContainer.SetSerializedData(ShooterModel.ShooterModelContainer.GetDatabaseObjects().JsonData, forceUpdateValues: true);

                    resendData = true;
                }
                // The flag gathers both branches so the updated base data is sent to clients a
                // single time after any reset.
                if(resendData)
                    await App.Engine.SendServerUpdatedBaseData();
            }

            SendReturnToMainTread_CheckNewServerName_OldServerName(oldServerName, newServerName);
        }

        /// <summary>
        /// Opens a file picker limited to .xlsx files on WinUI. The chosen file's bytes go to the
        /// member import popup. Cancelling the picker returns null and ends the call without any
        /// action.
        /// </summary>
        [Obsolete]
        private void GetShooterListImportFileEvent()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await TrackModel.TrackProcess("DeltaSyncServer - GetShooterListImportFileEvent");

                var result = await FilePicker.Default.PickAsync(new PickOptions { FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> { { DevicePlatform.WinUI, new[] { ".xlsx" } } }) });
                if (result == null)
                    return;

                //Read File to bytearray
                MemoryStream ms = new MemoryStream();
                // The file is copied fully into memory before it is handed over, so the popup
                // receives a complete byte array rather than a stream.
                using (var stream = await result.OpenReadAsync())
                {
                    stream.CopyTo(ms);
                    byte[] array = ms.ToArray();
                    MemberImportPopUp.DataPassedEvent(array);
                }
            });
        }
        /// <summary>
        /// Sends only members the client lacks or holds in an older version. AdditionalData maps a
        /// member RowGuid to the client's last change date. A member missing from that map is
        /// always sent in full. A member whose date cannot be parsed is skipped with a logged
        /// error.
        /// </summary>
        private async void GetMemberListEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            //Only load members that needed updating :)
            var memberChangedDateResponses = new List<MemberChangedDateResponse>();

            // Only the three named columns are loaded for the comparison; the full record is
            // fetched per member only when it must be sent.
            var allMembers = await App.Engine.Database.GetAllMembers(this, "Lid_NR, LastChangeDate, RowGuid");
            foreach (var member in allMembers)
            {
                if(clientRequest.AdditionalData.TryGetValue(member.RowGuid, out string lastChangeDate))
                {
                    if (!DateTime.TryParse(lastChangeDate, out DateTime dtLastChangeDate))
                    {
                        Debugger.AddError("Date can't be parsed: " + lastChangeDate);
                        continue;
                    }

                    // Equal dates count as up to date. If the client holds 10:00 and the server
                    // row changed at 11:00 the member is sent; at 10:00 it is skipped.
                    if (member.LastChangeDate <= dtLastChangeDate)
                        continue;
                }

                memberChangedDateResponses.Add(new MemberChangedDateResponse
                {
                    Value = await App.Engine.Database.GetModelByRowGuidAsync<ShooterDataModel>(member.RowGuid),
                });
            }

            ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
            {
                Request = clientRequest.Request,
                NeedResponse = false,
                Data = JsonConvert.SerializeObject(memberChangedDateResponses),
            };
            Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
        }
        /// <summary>
        /// Returns attendances created in the last seven days counted from now. An optional "Limit"
        /// entry keeps only that many, taking those with the latest end timestamp first. The limit
        /// goes through int.Parse, so a non-numeric value throws.
        /// </summary>
        private async void GetAttendenceListEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            var attendances = await App.Engine.Database.GetModelsCreatedAfter<Attendance>(DateTime.Now.AddDays(-7));
            if(clientRequest.AdditionalData.TryGetValue("Limit", out string Limit))
                attendances = attendances.OrderByDescending((e) => e.EndTimestampOrDefault).Take(int.Parse(Limit)).ToList();

            ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
            {
                Request = clientRequest.Request,
                NeedResponse = false,
                Data = JsonConvert.SerializeObject(attendances),
            };
            Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
        }
        /// <summary>
        /// Returns every ammunition row without filtering; the canteen handler below does the same
        /// for canteen items.
        /// </summary>
        private async void GetAmmunitionListEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
            {
                Request = clientRequest.Request,
                NeedResponse = false,
                Data = JsonConvert.SerializeObject(await App.Engine.Database.GetModelsAsync<Ammunition>()),
            };
            Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{clientRequest.Request}");
        }
        private async void GetCanteenItemsListEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
            {
                Request = clientRequest.Request,
                NeedResponse = false,
                Data = JsonConvert.SerializeObject(await App.Engine.Database.GetModelsAsync<CanteenItems>()),
            };
            Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{clientRequest.Request}");
        }

        /// <summary>
        /// Looks up an image for the file name in the "SytarexCardFileName" entry. Only the second
        /// value of the returned pair is sent back. The entry is read before the try block, so a
        /// missing key is not caught by the handler below.
        /// </summary>
        private async void GetSytarexFileWebEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            string sytarexSytarexCardFilename = clientRequest.AdditionalData["SytarexCardFileName"];

            try
            {
                var (url, urlRelatieve) = await SytarexQueryHelper.GetImageFromWeb(sytarexSytarexCardFilename);

                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = urlRelatieve,
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// A request with a non-empty DownloadUrl and isAutomatisch equal to "1" is answered with a
        /// finished response carrying the message as an error. Nothing is fetched in that case.
        /// Both entries must exist in AdditionalData.
        /// </summary>
        private async void GetSharedFileEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);

            string isAutomatisch = clientRequest.AdditionalData["isAutomatisch"];
            string downloadUrl = clientRequest.AdditionalData["DownloadUrl"];
            if (downloadUrl != "" && isAutomatisch == "1")
            {
                await SendResponseFinished(new ClientServerRequestResponse { Request = clientRequest.Request }, new Exception("UpdateFile bestaat al. De nieuwe versie van de SyncServer wordt gebruikt."));
                return;
            }

            try
            {
                ClientFileTransferRequest clientFileTransferRequest = JsonConvert.DeserializeObject<ClientFileTransferRequest>(clientRequest.Data);
                // Null and -1 are the values that mean hash and size are not set; any other value
                // is only logged and the transfer still proceeds.
                if(clientFileTransferRequest.Filehash != null || clientFileTransferRequest.Filesize != -1)
                    Debugger.AddError("Filehash or Filesize is not deprecated anymore!");


                // The engine fills in the transfer request, and that returned object is what is
                // serialized back to the client.
                clientFileTransferRequest = await App.Engine.GetFileFromServer(clientFileTransferRequest);


                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(clientFileTransferRequest),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }

        /// <summary>
        /// Replays the client's query chain for shooter data, then adds a filter keeping rows whose
        /// LastChangeDate falls within the last 14 days before fetching them.
        /// </summary>
        private async void ExcecuteQueryEvent(string jsonMessageString)
        {
            await ExcecuteQueryEvent(jsonMessageString, typeof(Query<ShooterDataModel>), async q => await q.Where("LastChangeDate", ">", DateTime.Now.AddDays(-14)).GetAllAsync<ShooterDataModel>());
        }
        /// <summary>
        /// Same as above for payments, filtering on MollieCreatedAt within the last 14 days.
        /// </summary>
        private async void ExcecuteQueryEvent_Payments(string jsonMessageString)
        {
            await ExcecuteQueryEvent(jsonMessageString, typeof(Query<PaymentDataModel>), async q => await q.Where("MollieCreatedAt", ">", DateTime.Now.AddDays(-14)).GetAllAsync<PaymentDataModel>());
        }
        /// <summary>
        /// Passes the replayed query to the database as a DELETE and sends back whatever that call
        /// yields.
        /// </summary>
        private async void ExcecuteDeleteQueryEvent(string jsonMessageString)
        {
            await ExcecuteQueryEvent(jsonMessageString, typeof(Query<object>), async q => await App.Engine.Database.Query<Task<bool>>(nameof(App.QueryType.DELETE), q));
        }
        private async void ExcecuteQueryEvent(string jsonMessageString, Type queryType)
        {
            await ExcecuteQueryEvent(jsonMessageString, queryType, async q => await q.GetIObjectListAsync(queryType));
        }
        /// <summary>
        /// The cast to Query&lt;t&gt; holds because the query is built from typeof(Query&lt;t&gt;)
        /// in the core overload.
        /// </summary>
        private async void ExcecuteQueryEvent<t>(string jsonMessageString, Func<Query<t>, Task<t>> action)
        {
            await ExcecuteQueryEvent(jsonMessageString, typeof(Query<t>), async q => await action((Query<t>)q));
        }
        private async void ExcecuteQueryCountEvent<t>(string jsonMessageString, Func<Query<t>, Task<int>> action)
        {
            await ExcecuteQueryEvent(jsonMessageString, typeof(Query<t>), async q => await action((Query<t>)q));
        }
        /// <summary>
        /// Core query runner. It creates the query type with this server as the constructor
        /// argument, then replays each MethodCall in order. Every call's result becomes the
        /// receiver of the next call, so the client chain acts like fluent calls such as
        /// Where(...).Where(...). The given action runs on the final query.
        /// </summary>
        private async Task ExcecuteQueryEvent(string jsonMessageString, Type queryType, Func<AbstractQuery, Task<object>> action)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            try
            {
                var query = (AbstractQuery<Int32>)Activator.CreateInstance(queryType, this);
                MethodCall[] methodCalls = JsonConvert.DeserializeObject<MethodCall[]>(clientRequest.Data);
                for (int i = 0; i < methodCalls.Length; i++)
                {
                    var methodCall = methodCalls[i];
                    List<object> parameters = new List<object>();
                    for (int j = 0; j < methodCall.Parameters.Length; j++)
                        parameters.Add(JsonConvert.DeserializeObject(methodCall.Parameters[j], methodCall.Parameters_Type[j]));
                    // The method is found by name and exact parameter types. A name or signature
                    // the query type lacks makes GetMethod return null, and the resulting
                    // exception is only logged.
                    var resultQuery = query.GetType().GetMethod(methodCall.MethodName, methodCall.Parameters_Type, new ParameterModifier[]{ new ParameterModifier(methodCall.Parameters_Type.Length) }).Invoke(query, parameters.ToArray());
                    // Only calls that return another query are allowed in the chain; any other
                    // result stops the request with an exception.
                    if (resultQuery is AbstractQuery abstractQuery)
                        query = (AbstractQuery<Int32>)abstractQuery;
                    else
                        throw new Exception($"Method [{methodCall.MethodName}] is not a abstractQuery!");
                }
                var result = await action(query);
                var objectV = result;
                // When the action's result is itself one of these task types, it is awaited so
                // that the collection, not the task object, gets serialized. Any other result is
                // sent as it is.
                if (result is Task<IEnumerable<IObject>> LinkedListTask)
                    objectV = await LinkedListTask;
                else if(result is Task<IList> iListTask)
                    objectV = await iListTask;
                else if (result is Task<IList<IObject>> IListTask)
                    objectV = await IListTask;
                else if (result is Task<IEnumerable> IEnumerableTask)
                    objectV = await IEnumerableTask;
                else if (result is Task<IEnumerable<IObject>> IEnumerableObjectV)
                    objectV = await IEnumerableObjectV;
                else if (result is Task<List<IObject>> ListObjectV)
                    objectV = await ListObjectV;
                else if (result is Task<List<DropDownMetaData>> ListDropDownMetaDataTask)
                    objectV = await ListDropDownMetaDataTask;

                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(objectV),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }

        /// <summary>
        /// Replays a chain that starts on a Query&lt;Attendance&gt;. The first call must return a
        /// query, which becomes the default receiver. Every later call must return a Task; it is
        /// awaited and its Result is stored on that MethodCall's ObjectInstance. The response sends
        /// the last call's stored value.
        /// </summary>
        private async void ExcecuteQueryTask(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            try
            {
                object query = Activator.CreateInstance(typeof(Query<Attendance>), this);
                MethodCall[] methodCalls = JsonConvert.DeserializeObject<MethodCall[]>(clientRequest.Data);
                for (int i = 0; i < methodCalls.Length; i++)
                {
                    var methodCall = methodCalls[i];
                    List<object> parameters = new List<object>();
                    for (int j = 0; j < methodCall.Parameters.Length; j++)
                        parameters.Add(JsonConvert.DeserializeObject(methodCall.Parameters[j], methodCall.Parameters_Type[j]));
                    // A call that names no instance of its own runs on the current query; by the
                    // second step that is the query returned by the first call.
                    methodCall.ObjectInstance = methodCall.ObjectInstance ?? query;
                    var resultQuery = methodCall.ObjectInstance.GetType().GetMethod(methodCall.MethodName, methodCall.Parameters_Type, new ParameterModifier[]{ new ParameterModifier(methodCall.Parameters_Type.Length) }).Invoke(methodCall.ObjectInstance, parameters.ToArray());
                    if (i == 0 && resultQuery is AbstractQuery)
                        query = resultQuery;
                    else if (i != 0 && resultQuery is Task task)
                    {
                        await task.ConfigureAwait(false);

                        // The task's Result is read by reflection because the generic type of the
                        // returned task is only known at run time.
                        var resultProperty = task.GetType().GetProperty("Result");
                        methodCall.ObjectInstance = resultProperty.GetValue(task);
                    }
                    else
                        throw new Exception($"Method [{methodCall.MethodName}] is not a abstractQuery!");
                }

                // If the last stored value is still a task, this blocks until it completes. An
                // empty call list makes LastOrDefault return null, which throws and is only
                // logged.
                if (methodCalls.LastOrDefault().ObjectInstance is Task lastTask)
                    lastTask.Wait();

                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(methodCalls.LastOrDefault().ObjectInstance),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// Accepts a single request or, with the action "InsertOrUpdateOrDeleteEvents", an array of
        /// requests in Data. Each request's Type must resolve to a type that implements IObject.
        /// Its Data is deserialized to that type and its RowGuid written to the debug output.
        /// </summary>
        private async void InsertOrUpdateOrDeleteEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            ClientServerRequest[] multiClientServerRequests = new ClientServerRequest[] { clientRequest };
            try
            {
                if (clientRequest.Action == "InsertOrUpdateOrDeleteEvents")
                    multiClientServerRequests = JsonConvert.DeserializeObject<ClientServerRequest[]>(clientRequest.Data).Where(cr => cr.Action != "InsertOrUpdateOrDeleteEvents").ToArray();
                else
                    multiClientServerRequests = new ClientServerRequest[] { clientRequest };

                foreach (var multiClientServerRequest in multiClientServerRequests)
                {
                    // Type.GetType resolves the name as given; names it cannot resolve return null
                    // and stop the whole batch at that item.
                    var insertOrUpdateType = Type.GetType(multiClientServerRequest.Type);
                    if (insertOrUpdateType == null || !typeof(IObject).IsAssignableFrom(insertOrUpdateType))
                        throw new Exception($"Type [{multiClientServerRequest.Type}] is not an IObject!");
                    IObject insertOrUpdateObject = (IObject)JsonConvert.DeserializeObject(multiClientServerRequest.Data, insertOrUpdateType);
                    System.Diagnostics.Debug.WriteLine($"{multiClientServerRequest.Type}: {insertOrUpdateObject.RowGuid}");
                }

            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// Answers with the database connection string JSON as held by the engine, unchanged.
        /// </summary>
        private void ConfigurationStringEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            try
            {
                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = App.Engine.Database.ConnectionStringJson,
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// Passes the request Data to the engine's PDF generation and sends back whether it
        /// succeeded as a serialized bool.
        /// </summary>
        private async void ExecutePdfGenerationEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            try
            {
                bool result = await App.Engine.ExecutePdfGeneration(clientRequest.Data);
                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(result),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// Same as above, using the standalone helper with fixed extra arguments and
        /// "DeltaSyncServer" as the caller name.
        /// </summary>
        private async void ExecutePdfGenerationStandaloneEvent(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            try
            {
                bool result = await App.Engine.ExecutePdfStandaloneHelper(clientRequest.Data, 0, null, null, "DeltaSyncServer");
                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(result),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// The webhook payload is parsed before the try block, so only the handler call and the
        /// send are covered by the catch. The handler's bool result is sent back.
        /// </summary>
        private async void PaymentWebhook(string jsonMessageString)
        {
            var clientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(jsonMessageString);
            PaymentWebhook paymentWebhook = JsonConvert.DeserializeObject<PaymentWebhook>(clientRequest.Data);
            try
            {
                bool result = await MolliePaymentImplementation.PaymentWebhook(paymentWebhook);
                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest.Request,
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(result),
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
            }
            catch (Exception ex)
            {
                Debugger.AddException(ex);
            }
        }
        /// <summary>
        /// Sends a completion answer whose Data is always true. Errors holds the exception text
        /// when one is given and is empty otherwise. Without a request the name "FromServerUnknown"
        /// is used.
        /// </summary>
        private async Task SendResponseFinished(ClientServerRequestResponse clientServerRequestResponse = null, Exception ex = null)
        {
            ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
            {
                Request = clientServerRequestResponse?.Request ?? "FromServerUnknown",
                NeedResponse = false,
                Errors = ex == null ? Array.Empty<string>() : new[] { ex?.ToString() },
                Data = JsonConvert.SerializeObject(true)
            };
            Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
        }
        /// <summary>
        /// These overloads all lead to _SendResponse: a new T is made through its parameterless
        /// constructor and passed to Func, and the task Func returns is what gets awaited and sent.
        /// </summary>
        private async Task<bool> SendResponse<T>(Func<T, T> Func, object test, ClientServerRequestResponse? clientRequest = null, bool needResponse = false) where T : Task<object>, new()
        {
            return await SendResponse<T, object>(Func, test, clientRequest, needResponse);
        }
        private async Task<bool> SendResponse<T, TObject>(Func<T, T> Func, ClientServerRequestResponse? clientRequest = null, bool needResponse = false) where T : Task<TObject>, new()
        {
            return await SendResponse<T, TObject>(Func, null, clientRequest, needResponse);
        }
        private async Task<bool> SendResponse<T, TObject>(Func<T, T> Func, object test1, ClientServerRequestResponse? clientRequest, bool needResponse) where T : Task<TObject>, new()
        {
            return await _SendResponse<T, TObject>(() => Func.Invoke(new T()), test1, clientRequest, needResponse);
        }
        /// <summary>
        /// Awaits the task and sends its serialized Result, returning true. On any exception it
        /// sends the exception text in Errors with no Data and returns false. The fallback request
        /// names "FromServer" and "FromServerException" let the client tell the two outcomes apart
        /// when no request was given.
        /// </summary>
        private async Task<bool> _SendResponse<T, TObject>(Func<T> Func, object test1, ClientServerRequestResponse? clientRequest, bool needResponse) where T : Task<TObject>
        {
            try
            {
                var task = Func.Invoke();
                // ConfigureAwait(false) lets the rest of this method continue off the caller's
                // context, so the send below may run on a thread-pool thread.
                await task.ConfigureAwait(false);

                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest?.Request ?? "FromServer",
                    NeedResponse = false,
                    Data = JsonConvert.SerializeObject(task.Result)
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
                return true;
            }
            catch (Exception ex)
            {
                ClientServerRequestResponse messageWrapper = new ClientServerRequestResponse
                {
                    Request = clientRequest?.Request ?? "FromServerException",
                    NeedResponse = false,
                    Errors = new[] { ex.ToString() }
                };
                Send(JsonConvert.SerializeObject(messageWrapper), $"Response_{messageWrapper.Request}");
                return false;
            }
        }
    }
}
