/*
 * Dispatches one incoming client-server request by its command, stores or acts on its payload, and
 * sends exactly one reply for it over the live-sync link. Most commands pass the request's Data to
 * an App.Database save or update call, serialize the result into a ClientServerRequestResponse
 * built with App.Engine.CommunicationsPassword, and send it tagged "Response_" plus the request
 * id. A few commands drive the UI or PDF printing instead of the database. Any exception thrown
 * while handling a command is turned into a "Failed" reply under the same tag.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Entities;
using System.IO;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Communication;

partial class LiveSyncServer
{
    /// <summary>
    /// Callers get nothing back and cannot await it, so the reply passed to Send is the only result
    /// the client ever sees. Every branch, including the default and the exception path, ends in a
    /// Send, so each request gets an answer.
    /// </summary>
    private async void ProcessRequest(ClientServerRequest request)
    {
        try
        {
            // Each case has its own braces so that local names such as responseObj and data can
            // repeat across cases without clashing.
            switch (request.Command)
            {
                case ClientServerRequest.CommandType.RecieveClientRequestDataInCache:
                    {
                        // This command's Data is Base64 text wrapping UTF-8 JSON, unlike the other
                        // commands, which carry JSON directly. Invalid Base64 throws here and
                        // leads to the "Failed" reply.
                        byte[] bytes = Convert.FromBase64String(request.Data);
                        string dataString = Encoding.UTF8.GetString(bytes);

                        var data = JsonConvert.DeserializeObject<RequestRecieveDataInCache>(dataString);

                        // The id stays empty when nothing was saved, so the client still gets a
                        // reply, just without a row id.
                        string id = string.Empty;

                        // The command type and the 0 are passed through to the save call
                        // unchanged. A null result only means no saved row is reported back.
                        var attendanceHistory = await App.Database.SaveAttendanceHistory(data, ClientServerRequest.CommandType.RecieveClientRequestDataInCache, 0);
                        if (attendanceHistory != null)
                            id = attendanceHistory.RowGuid.ToString();

                        // This is the only reply that uses the raw request id, with no "Response_"
                        // prefix, and that passes the saved row's id as a separate third argument
                        // instead of wrapping it in a ClientServerRequestResponse.
                        Send(string.Empty, request.Request, id);
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveShooterData:
                    {
                        // The raw Data string goes straight to the database layer, which parses
                        // it. The returned model is sent back bare, not wrapped in a
                        // ClientServerRequestResponse.
                        ShooterDataModel data = await App.Database.SaveShooterData(request.Data);
                        Send(JsonConvert.SerializeObject(data), $"Response_{request.Request}"); 
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveSalesDataHistory_0:
                    {
                        // A null or malformed array throws before or during the loop, which leads
                        // to the "Failed" reply.
                        var salesDataHistories = JsonConvert.DeserializeObject<SalesDataHistory[]>(request.Data);
                        // Items are saved one at a time, in array order, each awaited before the
                        // next. If one save throws, the items before it have already been passed
                        // to the save call, and nothing here undoes them.
                        foreach (var salesDataHistory in salesDataHistories)
                        {
                            await App.Database.SaveSalesDataHistoryWithoutTransaction(salesDataHistory);
                        }

                        // The empty payload is only an acknowledgement that all items were
                        // processed.
                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveWalletHistoryAndWallet_0:
                    {
                        var walletTransactionHistories = JsonConvert.DeserializeObject<WalletTransactionHistory[]>(request.Data);
                        foreach (var walletTransactionHistory in walletTransactionHistories)
                        {
                            // This follows the same ordering and partial-failure rule as the sales
                            // history loop above.
                            await App.Database.SaveWalletTransactionHistoryWithoutTransaction(walletTransactionHistory);
                        }

                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveAttendanceHistory:
                    {
                        // The client sends the attendance entity as plain JSON. The Base64 form is
                        // used only by RecieveClientRequestDataInCache.
                        var attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                        var savedAttendanceHistory = await App.Database.SaveAttendanceHistory(attendanceHistory);
                        string message = $"Succesfully updated / added: {attendanceHistory.RowGuid} ( change date: {attendanceHistory.LastChangeDate:yyyyMMdd})";

                        // Only the RowGuid of the saved entity goes back, as a string, so the
                        // client can match its local record. The message built just above is not
                        // sent.
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = savedAttendanceHistory.RowGuid.ToString(),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveCaliberTypes:
                    {
                        // This is the usual pattern: the database call parses Data itself, and its
                        // result is serialized twice, once as the Data field and once as the whole
                        // response envelope.
                        var responseObj = await App.Database.SaveCaliberType(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveWeaponTypes:
                    {
                        var responseObj = await App.Database.SaveWeaponTypes(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveAttendanceStatusType:
                    {
                        var responseObj = await App.Database.SaveAttendanceStatusType(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveMemberCategories:
                    {
                        var responseObj = await App.Database.SaveMemberCategories(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveUserRole:
                    {
                        var responseObj = await App.Database.SaveUserRole(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveCanteenItems:
                    {
                        var responseObj = await App.Database.SaveCanteenItems(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveIntroduceeRegister:
                    {
                        var responseObj = await App.Database.SaveIntroduceeRegister(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveWeaponHandoutHistory:
                    {
                        var responseObj = await App.Database.SaveWeaponHandoutHistory(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSytarexTypes:
                    {
                        // These Sytarex and user tag commands return no result object, so the
                        // client receives only an empty acknowledgement under its response tag.
                        await App.Database.SaveSytarexTypes(request.Data);
                        Send(string.Empty, $"Response_{request.Request}");
                    }

                    break;

                case ClientServerRequest.CommandType.RecieveSytarexResults:
                    {
                        await App.Database.SaveSytarexResults(request.Data);
                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSytarexCards:
                    {
                        await App.Database.SaveSytarexCards(request.Data);
                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveUserTagTypes:
                    {
                        await App.Database.SaveUserTagTypes(request.Data);
                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveUserTags:
                    {
                        await App.Database.SaveUserTags(request.Data);
                        Send(string.Empty, $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSetting:
                    {
                        // The settings result is echoed back the same way as the type lists above.
                        var responseObj = await App.Database.SaveSettings(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveUserSettings:
                    {
                        // Whatever list SaveUserSettings returns is sent back, so the client sees
                        // the stored state and not only its own input.
                        var userSettingsList = await App.Database.SaveUserSettings(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(userSettingsList),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveWallet_0:
                    {
                        var responseObj = await App.Database.SaveWallet(request.Data);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveShooterDataModel:
                    {
                        // This case deserializes Data here before updating, unlike
                        // RecieveShooterData, which hands the raw string to SaveShooterData.
                        var shooter = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        var responseObj = await App.Database.UpdateShooterData(shooter);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveShooterDataModels:
                    {
                        // This uses the array overload of UpdateShooterData, so one request can
                        // update many shooters.
                        var shooters = JsonConvert.DeserializeObject<ShooterDataModel[]>(request.Data);
                        var responseObj = await App.Database.UpdateShooterData(shooters);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecievePrintPdfFile:
                    {
                        // responseObj stays null for an empty path, an unknown "#" keyword, a
                        // non-.pdf file or a missing file. The client then receives the JSON text
                        // "null" as Data.
                        PdfResult? responseObj = null;
                        var filePath = request.Data;

                        if (!string.IsNullOrWhiteSpace(filePath))
                        {
                            // A leading "#" marks a keyword naming a generated document, not a
                            // file path, so keywords never reach the file system check.
                            if (filePath.StartsWith("#"))
                            {
                                // Only the exact strings "#learning#" and "#target#" match, and
                                // only while App.Engine is set. For example, "#Learning#" matches
                                // neither and leaves responseObj null.
                                if (filePath.Equals("#learning#") && App.Engine != null)
                                {
                                    responseObj = await UIHelper.PrintLearningDocument(App.Engine, App.PdfConfig);
                                }
                                else if (filePath.Equals("#target#") && App.Engine != null)
                                {
                                    responseObj = await UIHelper.PrintTargetDocument(App.Engine, App.PdfConfig);
                                }
                            }
                            else if (string.Equals(Path.GetExtension(filePath), ".pdf", StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                            {
                                // The extension check ignores case, so for a path ending
                                // "Report.PDF" Path.GetExtension returns ".PDF", the test passes,
                                // and fileName becomes "Report.PDF".
                                var fileName = Path.GetFileName(filePath);
                                // The whole file is read into memory and goes to the client inside
                                // the serialized PdfResult.
                                var bytes = await File.ReadAllBytesAsync(filePath);
                                responseObj = new PdfResult(fileName, bytes);
                            }
                        }

                        // The reply is sent whether or not a PDF was produced. A null Data value
                        // means nothing was printed or read.
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveMollieUpdate:
                    {
                        MolliePaymentUpdate? item = null;
                        string stateName = string.Empty;
                        // The MolliePaymentUpdate object is handed on only when deserialization
                        // yields an object. For example, Data of "null" deserializes to null and
                        // skips the transaction, though the reply is still sent.
                        item = JsonConvert.DeserializeObject<MolliePaymentUpdate>(request.Data);
                        if (item != null)
                        {
                            await App.UI?.ExecuteMollieTransaction(item);
                        }
                        // No Data is set, so this reply is an acknowledgement only and does not
                        // report the transaction's outcome.
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                        }), $"Response_{request.Request}");
                    }
                    break;


                case ClientServerRequest.CommandType.RecievePaymentWidowOpen:
                    {
                        // The default of false is what the client receives when no UI is
                        // available.
                        bool openIsOk = false;
                        if (App.UI != null)
                            openIsOk = await App.UI.OpenMolliePaymentWindow(request.Data);

                        // bool.ToString gives "True" or "False", so the client must compare those
                        // exact strings.
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = openIsOk.ToString(),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveWeapon:
                    {
                        // Each of these entity commands deserializes Data into the entity type
                        // named in the call, saves it, and echoes the serialized save result.
                        var weapon = JsonConvert.DeserializeObject<Weapon>(request.Data);
                        var responseObj = await App.Database.SaveWeapon(weapon);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveAmmunitionCategory:
                    {
                        var ammunitionCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
                        var responseObj = await App.Database.SaveAmmunitionCategory(ammunitionCategory);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveAmmunition:
                    {
                        var ammunition = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                        var responseObj = await App.Database.SaveAmmunition(ammunition);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                case ClientServerRequest.CommandType.RecieveSaveTarget:
                    {
                        var target = JsonConvert.DeserializeObject<Target>(request.Data);
                        var responseObj = await App.Database.SaveTarget(target);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = JsonConvert.SerializeObject(responseObj),
                        }), $"Response_{request.Request}");
                    }
                    break;

                default:
                    // Commands that no case handles still get a reply, so the client is not left
                    // waiting. The enum name is included in the text to show which command was
                    // missing.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{request.Request}",
                        Data = $"No event is hooked to request command: '{request.Command}'."
                    }), $"Response_{request.Request}");
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception from decoding, deserializing, saving or the UI ends up here, and the
            // client only ever sees the word "Failed". If a Send inside a case has already run
            // before the exception, the client can receive a second reply under the same tag.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = $"Response_{request.Request}",
                Data = "Failed"
            }), $"Response_{request.Request}");
            // Only the exception type and message go to debug output. No stack trace is kept, so
            // the failing case has to be worked out from the request.
            Debug.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
        }
    }
}
