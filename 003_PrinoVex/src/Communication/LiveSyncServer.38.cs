/*
 * Applies incoming live sync requests to the local database and app state, choosing what to do
 * from the request command. HandleDataRequest deserializes the request's Data payload. For
 * attendance status types and settings it loads the row by RowGuid, applies an update or add, and,
 * when this instance is the hub, forwards the row to clients through ClientSync. Payment and
 * on-demand sync commands are handed to the engine and RequestLogService. Every path, including
 * failures, ends by clearing the request's Data.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        #region 3.0 Live Sync process request handling
        private async Task HandleDataRequest(ClientServerRequest clientServerRequest)
        {
            try
            {
                var response = string.Empty;
                // A null deserialization result is replaced with an empty object, so the payment
                // and sync cases below can read members of data without it being null.
                var data = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(clientServerRequest.Data) ?? new RequestLiveSyncClientConnect();

                // A command with no matching case does nothing here; only the finally block still
                // runs.
                switch (clientServerRequest.RequestCommand)
                {
                    case "UpdateAttendanceStatusType":
                        #region switch UpdateAttendanceStatusType
                        {
                            // CrudId identifies the row by its RowGuid; this loaded row is what
                            // gets updated, added and relayed.
                            var result = await RunningApp.Database.GetFieldAsync<AttendanceStatusType>(x => x.RowGuid, clientServerRequest.CrudId);

                            // Update passes JsonContent along with the loaded row to UpdateAsync;
                            // Add inserts the loaded row; any other RequestResult produces a
                            // failure message instead of throwing.
                            var res = clientServerRequest.RequestResult switch
                            {
                                RequestResult.Update => await RunningApp.Database.UpdateAsync(result, clientServerRequest.JsonContent),
                                RequestResult.Add => await RunningApp.Database.AddAsync(result),
                                _ => ApiResponseMessage.FailureMessage("Publish Request UpdateItems: RequestResult out of range")
                            };

                            var add = res.Content<AttendanceStatusType>();

                            var arg = $"Succesfully updated / added: {result.RowGuid} ( change date: {result.LastChangeDate:yyyyMMdd})";

                            // Only the hub relays the change to clients. If the relay fails, the
                            // success text is replaced by the error, so the single log line below
                            // records either outcome.
                            if (App.Engine.IsHubProcessor)
                            {
                                var result2 = await ClientSync.SendData(result);

                                if (!result2.IsSuccessStatusCode)
                                {
                                    arg = $"ERROR: clients not synced! {result2.ErrorMessage}.";
                                }
                            }

                            _Log.LogInformation("{message}", arg);
                            // The menu style refresh is queued on the main thread because MAUI UI
                            // work must run there.
                            MainThread.BeginInvokeOnMainThread(AppShell.InitMenuStyle);
                        }
                        #endregion
                        break;

                    case nameof(Setting):
                        #region switch Setting
                        // This inner try catches errors for the Setting case and shows them in a
                        // message box, so they never reach the outer handler.
                        try
                        {
                            var result = await RunningApp.Database.GetFieldAsync<Setting>(x => x.RowGuid, clientServerRequest.CrudId);

                            // Settings accept only Update; Add and every other result fall into
                            // the failure branch.
                            var res = clientServerRequest.RequestResult switch
                            {
                                RequestResult.Update => await RunningApp.Database.UpdateAsync(result, clientServerRequest.JsonContent),
                                _ => ApiResponseMessage.FailureMessage("Publish Request UpdateItems: RequestResult out of range")
                            };

                            var add = res.Content<Setting>();

                            var arg = $"Succesfully updated / added: TableName: {clientServerRequest.RequestTable}, RowGuid: {add.RowGuid} ( change date: {add.LastChangeDate:yyyyMMdd})";

                            if (RunningApp.Engine.IsHubProcessor)
                            {
                                var result2 = await ClientSync.SendData(result);

                                if (!result2.IsSuccessStatusCode)
                                {
                                    arg = $"ERROR: clients not synced! {result2.ErrorMessage}.";
                                }
                            }

                            _Log.LogInformation("{message}", arg);

                            // Once the change is applied, the in-memory user settings for the
                            // logged-in user are reloaded from the database, and then the themes
                            // page is refreshed on the main thread.
                            RunningApp.Settings = await RunningApp.Database.GetItemByUserAsync<UserSettings>(RunningApp.LoginUser);

                            MainThread.BeginInvokeOnMainThread(AppShell.UpdateThemesPage);
                        }
                        catch (Exception err)
                        {
                            await RunningApp.MessageBox("Publish Request UpdateItems: exception err: ", err.Message);
                        }
                        #endregion
                        break;

                    
                    #region 4.2 MOLLIE DATA
                    case nameof(Payment):
                        await RunningApp.Engine.AddPayment(data.Payment);
                        break;
                    #endregion

                    #region 4.3 ON DEMAND DATA SYNC
                    case nameof(WaitCommand.GetAllChanged):
                        await RequestLogService.SyncAllFromHubAsync(RunningApp);
                        break;

                    case nameof(WaitCommand.SendMissingDataToHub):
                        await RequestLogService.SendAllMissingDataToHubAsync(RunningApp, data.UpdateLog);
                        break;
                    #endregion

                }


            }
            catch (Exception err)
            {
                // The outer catch shows the exception in a message box titled with the calling
                // assembly's name and also writes it to debug output.
                await RunningApp.MessageBox(Assembly.GetCallingAssembly().GetName().Name, err);
                Debug.WriteLine(err.ToString());
            }
            finally
            {
                // Data is released here in every case, whether the request succeeded or failed.
                clientServerRequest.Data = null;
            }

        }


        #endregion
    }
}
