/*
 * Handles one TCP client connection of the live-sync server by reading its bytes as ASCII text
 * until an end marker appears, then parsing the text as a ClientServerRequest and acting on its
 * RequestName. Reads are appended into one buffer, so a request can arrive over several reads.
 * Once a request is parsed, the client is closed and the work runs inside an awaited Task.Run.
 * Each branch builds a ClientServerRequestResponse keyed by CommunicationsPassword, sets RequestID
 * to "Response_" plus o.Request, and passes the serialized JSON to Send. Follow-up work on the
 * message queue or API is started fire-and-forget through TaskExtensions.Forget, and failures are
 * written to Message and reported through DebugHandlerService or the logger.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Common.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.DeconzSwitch;
using PrinoVex.Communication.Models.Hediafood;
using PrinoVex.Communication.Models.REST.API.Models.Rest.Deconz;
using PrinoVex.Communication.Models.Snom;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Newtonsoft.Json;
using TaskExtensions = PrinoVex.Helpers.TaskExtensions;
using MapPaymentRequest = Mollie.Api.Models.Payment.Request.MapPaymentRequest;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// The method is async void, so the caller cannot await it or observe its exceptions. Reading
    /// and dispatch are therefore wrapped in try blocks inside the method.
    /// </summary>
    private async void Handle(TcpClient c)
    {
        string? req = null;

        // Holds everything received so far across loop passes, because one request may need
        // several reads before its end marker arrives.
        string data = "";


        // If the socket is not connected, the method returns without reading and without sending
        // any reply.
        if (c.Client.Connected)
        {

            try
            {
                NetworkStream stream = c.GetStream();

                // The buffer is reused on every pass. For example, a 10,000-byte request arrives
                // in at least three reads, such as 4096, 4096 and then 1808 bytes.
                Byte[] bytes = new Byte[4096];
                string rawData = "";


                while (true)
                {


                    // Read blocks until bytes arrive. It returns 0 once the peer has closed its
                    // side, which ends the loop and drops any partial request still in data.
                    int i = stream.Read(bytes, 0, bytes.Length);

                    if (i == 0) break;

                    //Convert byte buffer to string
                    try
                    {
                        // Take(i) converts only the bytes filled by this read. Without it, bytes
                        // left over from an earlier, longer read would be appended again. ASCII
                        // decoding turns any byte above 127 into '?'.
                        rawData = Encoding.ASCII.GetString(bytes.Take(i).ToArray());
                    }
                    catch (Exception e2)
                    {
                        // If conversion fails, Message is set, the crash report includes the text
                        // decoded so far, and reading stops without sending a response.
                        Message = "Unknown Response on server trigger +" + e2.Message;

                        DebugHandlerService.ProcessCrash(new Exception($"Json Data error rawData:{rawData}  Exception:", e2));

                        break;
                    }


                    // Empty chunks add nothing and skip the marker check.
                    if (rawData != "")
                    {




                        data = data + rawData;

                        // The literal is escaped, so this searches for the six characters
                        // backslash, u, 0, 0, 0, 3 as text, not for a control character. The whole
                        // buffer is searched after each append, so a marker split across two reads
                        // is still found once its second half arrives.
                        if (data.Contains("\\u0003"))
                        {
                            // Both marker texts are removed wherever they occur before parsing,
                            // leaving only the JSON body.
                            data = data.Replace("\\u0003", "").Replace("\\u0002", "");

                            // Malformed JSON makes Newtonsoft throw here; that exception is caught
                            // by the outer handler, which logs it.
                            var o = JsonConvert.DeserializeObject<ClientServerRequest>(data);
                            // The client is closed as soon as the request is parsed, so every
                            // reply leaves through Send and not through this stream.
                            c.Close();


                            // A request with null Data is dropped with no reply, even for request
                            // names whose branch never reads Data.
                            if (o.Data == null) break;



                            string err = null;
                            try
                            {
                                
                                // The switch runs on the thread pool. Because the task is awaited,
                                // an exception thrown in any branch reaches the catch below
                                // instead of being lost.
                                await Task.Run(async () =>
                                {
                                    switch (o.RequestName)
                                    {

                                        // Params[0] must exist; an empty Params throws
                                        // ArgumentOutOfRangeException, which is caught below. Both
                                        // outcomes reply with Data "OK", and only Message tells a
                                        // wrong password apart from an accepted one.
                                        case "LogoutRequest":
                                        {

                                            string password = o.Params[0];

                                            if (password != App.Engine.LogoutPassword)
                                            {
                                                var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                {
                                                    RequestID = "Response_" + o.Request,
                                                    Data = "OK",
                                                    Message = "Incorrect password"
                                                };
                                                Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);
                                            }
                                            else
                                            {
                                                var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                {
                                                    RequestID = "Response_" + o.Request,
                                                    Data = "OK",
                                                    Message = "Program will be logged out"
                                                };
                                                Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);

                                                // The reply is sent before logout starts, so the
                                                // caller gets its response before the program begins
                                                // logging out.
                                                TaskExtensions.Forget(Task.Run(() =>
                                                {
                                                    App.Engine.MessageQueue.LogoutRequest();
                                                }));
                                            }

                                            break;
                                        }
                                        case "GetLogRequest":
                                        {

                                            // Only .txt files directly inside the Logs folder
                                            // under AppFolder are considered. If that folder is
                                            // missing, GetFiles throws, and the exception is
                                            // caught below.
                                            var logFiles = new DirectoryInfo(System.IO.Path.Combine(App.AppFolder, "Logs")).GetFiles("*.txt");

                                            int count = o.Params.Count;
                                            string log = "";
                                            if (logFiles.Length > 0)
                                            {
                                                // Without a parameter, log stays empty and nothing
                                                // is zipped. With one, the first file whose name
                                                // contains it is chosen, and otherwise logFiles[0].
                                                // For example, with app.txt and error_1.txt, the
                                                // parameter "error" picks error_1.txt, while "xyz"
                                                // falls back to whichever file GetFiles returned
                                                // first; that order is not guaranteed.
                                                if (count > 0) //optional param
                                                {
                                                    var f = logFiles[0].FullName;
                                                    FileInfo? exists = logFiles.FirstOrDefault(p => p.Name.Contains(o.Params[0]));
                                                    if (exists != null)
                                                    {
                                                        f = exists.FullName;
                                                    }

                                                    if (File.Exists(f))
                                                    {
                                                        // The archive name is the file name with "_.zip"
                                                        // appended in the temp folder, for example
                                                        // app.txt_.zip. Any earlier archive with that name
                                                        // is deleted, so each request writes a fresh one.
                                                        var f2 = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                                                            System.IO.Path.GetFileName(f) + "_.zip");
                                                        if (File.Exists(f2))
                                                            File.Delete(f2);

                                                        using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream OutputStream =
                                                            new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(f2)))
                                                        {
                                                            FileInfo fi = new FileInfo(f);
                                                            using (FileStream InputStream = fi.OpenRead())
                                                            {
                                                                // The whole log file is read into one buffer sized
                                                                // to its length and written as a single zip entry
                                                                // named after the source file. Memory use therefore
                                                                // grows with the size of the log.
                                                                byte[] buffer = new byte[InputStream.Length];
                                                                InputStream.ReadExactly(buffer, 0, buffer.Length);
                                                                ICSharpCode.SharpZipLib.Zip.ZipEntry oZipEntry =
                                                                    new ICSharpCode.SharpZipLib.Zip.ZipEntry(fi.Name);
                                                                OutputStream.PutNextEntry(oZipEntry);
                                                                OutputStream.Write(buffer, 0, buffer.Length);
                                                                buffer = null;
                                                            }
                                                        }

                                                        // The response carries the local temp path of the
                                                        // archive, not its contents.
                                                        log = (f2);
                                                    }
                                                }
                                            }



                                            // If no file matched, or no parameter was given, Data
                                            // is an empty string.
                                            var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + o.Request,
                                                Data = log
                                            };
                                            Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);

                                            break;
                                        }

                                        // The acknowledgement goes out first, then
                                        // SignalMemberAdded runs in the background.
                                        case "NewMember":
                                        {
                                            var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + o.Request,
                                                Data = "OK"
                                            };
                                            Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);

                                            TaskExtensions.Forget(Task.Run(() =>
                                            {
                                                App.Engine.MessageQueue.SignalMemberAdded();
                                            }));
                                            break;
                                        }

                                    // Replies "OK" and then forwards the fixed name
                                    // "WeaponHandedIn" through the message queue without waiting
                                    // for it.
                                    case "WeaponHandedIn":
                                        {
                                            var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + o.Request,
                                                Data = "OK"
                                            };
                                            Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);


                                            TaskExtensions.Forget(Task.Run(() => { App.Engine.MessageQueue.MessageForward("WeaponHandedIn"); }));

                                            break;
                                        }

                                        // o.Data is the key used to load the Attendance record.
                                        // ShooterStatusChanged runs synchronously with the
                                        // ShooterId converted by ToGuid, before any reply is sent.
                                        // The reply echoes o.Data, and AttendanceDataUpdated is
                                        // queued afterwards.
                                        case "AttendanceDataUpdated":
                                        {
                                            Attendance db = App.Engine.Local.GetAttendance(o.Data);

                                            App.Engine.MessageQueue.ShooterStatusChanged(true,
                                                Helpers.ConversionHelpers.ToGuid(db.ShooterId));
                                            var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + o.Request,
                                                Data = o.Data
                                            };
                                            Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);
                                            TaskExtensions.Forget(Task.Run(() =>
                                            {
                                                App.Engine.MessageQueue.AttendanceDataUpdated(db);
                                            }));
                                            break;
                                        }

                                        // SettingUpdate is accepted but does nothing, and no
                                        // response is sent.
                                        case "SettingUpdate":
                                        {

                                            break;
                                        }
                                        
                                        // DebconzSensors is serialized again, so Data holds it as
                                        // a quoted, escaped JSON string. SendAddButton is then
                                        // started with fixed arguments and is not awaited.
                                        case "DebConzRegister":
                                            {

                                                var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                {
                                                    RequestID = "Response_" + o.Request,
                                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(App.Engine.DebconzSensors)
                                                };
                                                Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);

                                                TaskExtensions.Forget(Task.Run(async () => { await App.Engine.Api.SendAddButton("Toggle Gevonden Member","Member" ,"Kelder Inkomst" , "In Garage","00"); }));

                                                break;
                                            }
                                        // Cached sensor JSON is parsed first. A parse failure is
                                        // swallowed and leaves the empty array, which sends the
                                        // request to the live gateway query below, just as a null
                                        // or empty result does.
                                        case "DebConz":
                                            {
                                                DebconzButton[] sensors = new DebconzButton[] { };
                                                try
                                                {
                                                     sensors = Newtonsoft.Json.JsonConvert.DeserializeObject<DebconzButton[]>(App.Engine.DebconzSensors);
                                                        
                                                }
                                                catch (Exception ex)
                                                {
                                                   
                                                }

                                                if (sensors != null && sensors.Length > 0)
                                                {

                                                    // Re-serializing the parsed array sends normalized
                                                    // array JSON rather than the cached text as stored.
                                                    string reqData = Newtonsoft.Json.JsonConvert.SerializeObject(sensors);

                                                    var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                    {
                                                        RequestID = "Response_" + o.Request,
                                                        Data = reqData
                                                    };
                                                    Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);
                                                }
                                                else
                                                {
                                                    // The URL is built from GatewayIp and
                                                    // GatewayAccessToken, with the verb written at the
                                                    // start of the string. Data is read from
                                                    // responseString once Get returns.
                                                    Get("get http://" + App.Engine.GatewayIp + "/api/" + App.Engine.GatewayAccessToken + "/sensors");
                                                    var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                    {
                                                        RequestID = "Response_" + o.Request,
                                                        Data = responseString
                                                    };
                                                    Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);
                                                }


                                  
                                                break;
                                            }
                                        case "DebConzTouchLink":
                                            {

                                                // Like the sensor query, the reply Data is read from
                                                // responseString after Post returns.
                                                Post("post http://" + App.Engine.GatewayIp + "/api/" + App.Engine.GatewayAccessToken + "/touchlink/scan");
                                                var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                {
                                                    RequestID = "Response_" + o.Request,
                                                    Data = responseString
                                                };
                                                Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);
                                                break;
                                            }



                                        // The loads run one after another because each depends on
                                        // earlier results: tagType needs sytarex and tag needs
                                        // sytarexCard. Data, Data2 and Data3 select the card type,
                                        // result and card.
                                        case "UpdateSytarexCard":
                                        {
                                            SytarexTypes sytarex = await App.Engine.Local.GetCardType(o.Data);
                                            SytarexResults sytarexResult = await App.Engine.Local.GetCardResult(o.Data2);
                                            SytarexCards sytarexCard = await App.Engine.Local.GetSytarexCards(o.Data3);
                                            UserTagTypes tagType = await App.Engine.Local.GetTagType(sytarex.Tag);
                                            UserTags tag = await App.Engine.Local.GetTag(sytarexCard.Tag);
                                            Setting ds = await App.Engine.Local.GetSetting();
                                            Database.Models.UserSettings us = await App.Engine.Local.GetUserSettings();
                                            // Convert.ToInt64 turns a null Data4 into 0, and a
                                            // non-numeric string throws FormatException, which is
                                            // caught below.
                                            PdfResult results =
                                                await App.Engine.Reports.SYTAREX76(sytarexCard.PrinterAddress, sytarexCard.ShowGui,
                                                    sytarexCard.SytarexType, Convert.ToInt64(o.Data4));
                                            // The alert is queued without waiting. Its third
                                            // argument is CleanName applied to the card name with
                                            // every space then removed. The settings object copies
                                            // the card's printer, payment, filter and UI fields
                                            // one by one.
                                            TaskExtensions.Forget(Task.Run(() =>
                                            {
                                                App.Engine.MessageQueue.AddAlertMessage(sytarexCard.Name,
                                                    sytarexCard.Description,
                                                    App.Engine.CleanName(sytarexCard.Name).Replace(" ", ""),
                                                    new SYTAREXMessageSettings()
                                                    {
                                                        PrinterAddress = sytarexCard.PrinterAddress,
                                                        AllowClear = sytarexCard.AllowClear,
                                                        Beep = sytarexCard.Beep,
                                                        CountersignatureUi = sytarexCard.CountersignatureUi,
                                                        DefaultAllergieFilter = sytarexCard.DefaultAllergieFilter,
                                                        FamilyCode = sytarexCard.FamilyCode,
                                                        Filter = sytarexCard.Filter,
                                                        PaymentWithoutPin = sytarexCard.PaymentWithoutPin,
                                                        Permission = sytarexCard.Permission,
                                                        PinInputTimeout = sytarexCard.PinInputTimeout,
                                                        ReceiptBeforeInvoice = sytarexCard.ReceiptBeforeInvoice,
                                                        ShowGui = sytarexCard.ShowGui
                                                        
                                                    },
                                                    "Remote Message Update Sytarex Message");
                                            }));

                                            // The text only confirms that the alert was handed
                                            // off. Because the alert is fire-and-forget, this
                                            // reply can go out before the alert exists.
                                            string s = "Succesfully forwarded to UpdateSytarexCard alert message: " + o.Data;

                                            var r = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + o.Request,
                                                Data = s
                                            };
                                            Send(JsonConvert.SerializeObject(r), "Response_" + o.Request);

                                            break;
                                        }
                                        // Unknown request names are ignored and no response is
                                        // sent.
                                        default:
                                            break;
                                    }
                                });






                            }
                            catch (Exception e)
                            {
                                // err joins the exception message and any inner message; Message
                                // holds the shorter form, and the full exception goes to
                                // ProcessCrash.
                                err = $"Error in server listener requestname:{o.RequestName} Exception:{e.Message}" + e.InnerException?.Message;
                                Message = "Error in server listener requestname: " + o.RequestName + " " + e.Message;
                                DebugHandlerService.ProcessCrash(e);
                            }

                            // The loop ends after the first complete request, whether it succeeded
                            // or failed, so each connection serves one request and any bytes after
                            // the marker are ignored.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the stream, JSON parsing, or request handling not caught above end
                // up here. They are logged with a timestamp formatted in the current culture.
                Message = "Error in server listener receive " + ex.Message;
                await App.Engine.Logger.LogStuffAsync(LogType.Error, "LiveSyncServer.Handle()", $"Client Request: {req} ({DateTime.Now.ToString(CultureInfo.CurrentCulture)})!" + ex.Message);
            }
        }
    }
}
