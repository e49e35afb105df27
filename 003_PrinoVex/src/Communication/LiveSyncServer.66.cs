/*
 * Handles requests that arrive from LiveSync clients, picking the work from each request's
 * RequestType. Depending on the type, it saves, deletes or looks up database records, queues a
 * connecting device, unpacks or builds PDF files, or passes results to the home view model. Handle
 * is the single entry point, and each case works on App.Engine.Database,
 * SignalR.Instance.HomeViewModel and the shared Data and Sync state. Some cases first send their
 * own reply tagged "Response_" plus the request value, through Send or SendInternal. Every request
 * then ends with a short status line tagged "Response_HANDLED": a letter, a colon and a code.
 */
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;


namespace PrinoVex.Communication
{
  using Database.Models;
  using PrinoVex;
  using PrinoVex.Models;
  using global::Communication.NetworkFileManager;
  using global::Communication.NetworkTools.LAN;
  using global::Communication.NetworkTools.LAN.Models;
  using Helpers;
  using LearningMobileApp.Services;
  using LearningMobileApp.Views;
  using Models;
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Linq;

  internal partial class LiveSyncServer
  {
    /// <summary>
    /// Handles one incoming request. Every case ends at one of two labels: FinishProtocol, which
    /// reports the letter in C and the code in P, or DoSomething, which only the connection test
    /// uses. Exceptions that a case does not catch itself are handled at the bottom and become code
    /// 1004 instead of being passed on to the caller.
    /// </summary>
    async Task Handle(ClientServerRequest Request, string? FromEndPoint)
    {
      // This is the status code sent at the end. If no case sets a code, P stays 0, and 0 is sent
      // as the text "UNKNOWN ERROR".
      ushort P = 0;
      // This letter goes before the code in the status line and stays 'P' unless a case changes
      // it. The exception handler does not reset it, so a failure keeps the letter of the case
      // that set it.
      var C = 'P';
      string[]? PayloadNames;
      string? IP = null, PIP;
      RequestLiveSyncClientConnect? Info;
      Exception? Ex;
      string? ID;

      try
      {
        switch (Request.RequestType)
        {
          case ClientServerRequestType.DatabaseUpload:
            // When the DatabaseUpload payload parses, the comma-separated DatabaseType is split
            // and control jumps straight to FinishProtocol with P at 0, which sends "P:UNKNOWN
            // ERROR". When it does not parse, the break reaches the same exit with the same
            // values.
            var Payload = Serialization.Deserialize<PayloadLiveSyncUpload>(Request.Data);

            if (Payload != null)
            {
              // The null-forgiving operator assumes DatabaseType is set whenever a payload parses.
              // For example, "A,B" splits into two names.
              PayloadNames = Request.DatabaseType!.Split(',');
              P = 0;

              goto FinishProtocol;
            }
            break;

          case ClientServerRequestType.ConnectionTest:
            // A connection test answers "A:" followed by the numeric value of its request type. It
            // goes through DoSomething rather than FinishProtocol, so the "UNKNOWN ERROR" mapping
            // never applies to it.
            C = 'A';
            P = (ushort)Request.RequestType;
            goto DoSomething;

          // Sync request
          case ClientServerRequestType.ShooterDataModel:
            {
              // While a client update check is running, device registration is skipped entirely.
              // The status then goes out as "P:UNKNOWN ERROR", because P and C are only set inside
              // this block.
              if (Sync.ClientUpdateCheckRunning == false)
              {
                // From here on the status reads "E:300", whether or not a device gets queued
                // below.
                P = 300;
                C = 'E';

                // Connected with client, now things should happen!
                Info = Serialization.Deserialize<RequestLiveSyncClientConnect>(Request.Data);

                // Registration continues only if the connect data parses and
                // Sync.IfDeviceAPIsKnown returns -1 for it.
                if (Info != null)
                {
                  // Save connected client info
                  if (Sync.IfDeviceAPIsKnown(Info) == -1)
                  {
                    {
                      // The connect address is worked out only when the client lists no OtherIPs.
                      // Otherwise IP stays null and nothing is queued.
                      if (Info.OtherIPs == null || Info.OtherIPs.Length == 0)
                      {
                        // The default choice is the first address the client reports, or null when
                        // its IPs list is empty.
                        IP = (from IPs in Info.IPs
                              select IPs.Address.ToString()).FirstOrDefault();

                        // PIP keeps CurrentPingIP up to and including its last dot, so "w.x.y.z"
                        // becomes "w.x.y.". If there is no dot, LastIndexOf gives -1 and Remove(0)
                        // leaves an empty prefix. Every address starts with an empty prefix, so
                        // the first address stays chosen.
                        PIP = Info.CurrentPingIP?.Remove(Info!.CurrentPingIP.LastIndexOf('.') + 1);
                        // If the first address does not share the ping address's prefix, the list
                        // is searched for one that does. When none matches, the ping address
                        // itself is used.
                        if (PIP != null && (IP == null || !IP.StartsWith(PIP)))
                        {
                          IP = (from IPs in Info.IPs
                                where IPs.Address.ToString().StartsWith(PIP!)
                                select IPs.Address.ToString()).FirstOrDefault();

                          // This speed line is logged only on the prefix-mismatch path, not for
                          // every connecting device.
                          Debug.WriteLine($"LIVESYNC (Device): {Info.BranchName}/{Info.DeviceName} TransferSpeed Mbps: {Info.TransferSpeedMbpsString}");

                          // An empty result counts the same as null here, so the ping address is
                          // the fallback in both cases.
                          if (string.IsNullOrEmpty(IP))
                          {
                            if (Info.CurrentPingIP != null)
                            {
                              IP = Info.CurrentPingIP;
                            }
                          }
                        }
                      }

                      // Connecting with the device
                      if (IP != null)
                      {
                        // The device's connect data is queued together with the chosen address,
                        // and only when an address was found.
                        Sync.PendingConnectionIPs.Fix_Add(new(Info, IP));

                        // The flag is set through the current thread's dispatcher. If the handling
                        // thread has none, GetForCurrentThread returns null and the flag is left
                        // unchanged.
                        Dispatcher.GetForCurrentThread()?.Dispatch(
                          () =>
                        {
                          DevicesViewModel.NewDeviceAvailable = true;
                        }
                        );

                      }
                    }
                  }
                }
              }
            }
            break;

          case ClientServerRequestType.WeaponHandoutRegisterAdd:

            // This case inserts the register entry when no stored entry is found for its Lid_NR
            // and updates it otherwise. Each write is tried at most twice, two seconds apart.
            WeaponHandoutRegister? NWH = Serialization.Deserialize<WeaponHandoutRegister>(Request.Data!);

            if (NWH != null)
            {
              // The status is "M:207" when nothing is written. It becomes 208 on the insert path
              // and 209 on the update path, and the same codes stand if an exception escapes.
              P = 207;
              C = 'M';

              Ex = null;
              // A null Lid_NR compares false here, so entries without a number or with a number of
              // zero or below are skipped.
              if (NWH.Lid_NR > 0)
              {
                WeaponHandoutRegister? WH = new WeaponHandoutRegister();
                try
                {
                  // This blocks on the lookup's Result. A lookup that throws is treated like a
                  // missing entry and leads to an insert.
                  WH = App.Engine.Database.SelectWeaponHandoutRegister(NWH.Lid_NR != null ? NWH.Lid_NR.Value : 0).Result;
                }
                catch (Exception E)
                {
                  Ex = E;
                }

                // Ex is cleared before the insert so that from here on it reflects only the insert
                // attempts.
                if (WH == null || Ex != null)
                {
                  Ex = null;
                  try
                  {
                    P = 208;
                    await App.Engine.Database.AddWeaponHandoutRegister(
                      NWH.Date, NWH.Soort, NWH.Stamboeknummer, NWH.VuurwapenID, NWH.Fabrikaat,
                      NWH.Omschrijving, NWH.Caliber, NWH.Serienummer, NWH.Magazijn, NWH.Lengte, false);
                  }
                  catch (Exception E)
                  {
                    Ex = E;
                  }

                  // There is only one retry, and Thread.Sleep blocks the handling thread for the
                  // two seconds.
                  if (Ex != null)
                  {
                    // Try again after 2 seconds
                    Thread.Sleep(2000);

                    Ex = null;
                    try
                    {
                      await App.Engine.Database.AddWeaponHandoutRegister(
                        NWH.Date, NWH.Soort, NWH.Stamboeknummer, NWH.VuurwapenID, NWH.Fabrikaat, NWH.Omschrijving,
                        NWH.Caliber, NWH.Serienummer, NWH.Magazijn, NWH.Lengte, false);
                    }
                    catch (Exception E)
                    {
                      Ex = E;
                    }
                  }

                  // The toast reports whether the last insert attempt still threw.
                  Toast.Make($"WeaponHandoutRegisterAdd: Saved new database model! - Exception: {Ex != null}").Show();
                }
                else
                {
                  // A stored entry exists, so the whole received model is saved over it.
                  P = 209;

                  Ex = null;
                  try
                  {
                    await App.Engine.Database.SaveWeaponHandoutRegister(NWH);
                  }
                  catch (Exception E)
                  {
                    Ex = E;
                  }

                  if (Ex != null)
                  {
                    // Try again after 2 seconds
                    Thread.Sleep(2000);

                    Ex = null;
                    try
                    {
                      await App.Engine.Database.SaveWeaponHandoutRegister(NWH);
                    }
                    catch (Exception E)
                    {
                      Ex = E;
                    }
                  }

                  // True in this toast means both save attempts threw.
                  Toast.Make($"WeaponHandoutRegisterAdd: Updated stock! - Exception: {Ex != null}").Show();
                }
              }
            }
            break;

          case ClientServerRequestType.ShooterDataModelDelete:
            {
              // The member is removed through DeleteArmory. All members are then reloaded and
              // handed as JSON to the home view model, so its list matches the database after the
              // delete.
              var result = Serialization.Deserialize<ShooterDataModel>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.DeleteArmory(result);
                // This is a short fixed pause between the delete and the reload.
                Thread.Sleep(100);
                var result2 = await App.Engine.Database.SelectMembers();

                //passing to homeviewmodel
                string resultsTosend = JsonConvert.SerializeObject(result2);
                SignalR.Instance.HomeViewModel.CallBackLiveSync(resultsTosend);

                Toast.Make($"Successfully deleted! The client can't do that, so it must have been you! Take that! (Lid={result.Lid_NR})", ToastDuration.Long).Show();
                // The object initializer runs before Request is reassigned. RequestID is therefore
                // "Response_" plus the incoming request's Request value.
                Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                  RequestID = "Response_" + Request.Request,
                  Data = "Succesfully deleted: " + result.Lid_NR
                };
                // The reply tells the sender which Lid_NR was deleted.
                Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);
              }
            }
            break;

          case ClientServerRequestType.WeaponHandoutRegisterDelete:
            {
              // The entry is deleted, and the reply describes it by its Timestamp date, Caliber,
              // Fabrikaat and VuurwapenID.
              var result = Serialization.Deserialize<WeaponHandoutRegister>(Request.Data);

              if (result != null)
              {
                await App.Engine.Database.DeleteWeaponHandoutRegister(result);

                Toast.Make("Successfully deleted! The client can't do that, so it must have been you! Take that!", ToastDuration.Long).Show();
                // The reply's Data joins Timestamp.Date, Caliber, the literal " (CALIBER) ",
                // Fabrikaat and VuurwapenID. The last two are joined with no separator.
                Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                  RequestID = "Response_" + Request.Request,
                  Data = "Succesfully deleted: " + result.Timestamp.Date + " " + result.Caliber +
                         " (CALIBER) " + result.Fabrikaat + result.VuurwapenID
                };

                Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);
              }
            }
            break;

          case ClientServerRequestType.WeaponHandoutRegisterSave:
            {
              // The entry is saved as received. The reply, with the same summary text as the
              // delete case, is sent before the toast is shown.
              var result = Serialization.Deserialize<WeaponHandoutRegister>(Request.Data);

              if (result != null)
              {
                await App.Engine.Database.SaveWeaponHandoutRegister(result);

                Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                  RequestID = "Response_" + Request.Request,
                  Data = "Weapon handout saved succesfully " + result.Timestamp.Date + " " + result.Caliber +
                       " (CALIBER) " + result.Fabrikaat + result.VuurwapenID
                };

                Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);

                Toast.Make("Successfully saved! The client can't do that, so it must have been you! Take that!", ToastDuration.Long).Show();
              }
            }
            break;





          #region INTEGRATION TESTING 


          case ClientServerRequestType.WeaponCategory:
            {
              // This and the similar model cases below save the parsed object when it parses. No
              // reply is sent for them, so the status line stays "P:UNKNOWN ERROR".
              WeaponCategory? result = Serialization.Deserialize<WeaponCategory>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveWeaponCategory(result);
              }
              else
              {
                await App.Engine.Database.DeleteWeaponCategory(result);
              }
            }
            break;

          case ClientServerRequestType.Caliber:
            {
              Caliber? result = Serialization.Deserialize<Caliber>(Request.Data);
              if (result != null)
              {
                SaveWeaponResponse res = await App.Engine.Database.SaveCaliber(result);
              }
              else
              {
                await App.Engine.Database.DeleteCaliber(result);
              }

            }
            break;

          case ClientServerRequestType.SaveCaliber:
            {
              var result = Serialization.Deserialize<Caliber>(Request.Data);
              if (result != null)
              {
                // Reading Response.Result blocks until the caliber save finishes, so the reply
                // text can include the outcome.
                var Response = App.Engine.Database.SaveCaliber(result);
                // For example, a failed save of a caliber named "9mm" yields "...and did NOT saved
                // succesfully with 1x serial [9mm]", while a successful one leaves out "did NOT ".
                Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                  RequestID = "Response_" + Request.Request,
                  Data = "Serial saved already exists and " + (Response.Result.Succesful ? "" : "did NOT ") + "saved succesfully with 1x serial [" + result.Name + "]"
                };
              }
              else
              {
                // This branch is reached only when parsing gave null, so result?.Name is null and
                // the brackets stay empty.
                Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                  RequestID = "Response_" + Request.Request,
                  Data = "Serial was not send with request [" + result?.Name + "]"
                };
              }
              // Both branches build a reply, so the sender always gets an answer for this request
              // type.
              Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);
            }
            break;

          case ClientServerRequestType.AmmunitionCategory:
            {
              AmmunitionCategories? result = Serialization.Deserialize<AmmunitionCategories>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveAmmunitionCategory(result);
              }
              else
              {
                await App.Engine.Database.DeleteAmmunitionCategory(result);

              }
            }
            break;

          case ClientServerRequestType.Ammunition:
            {
              Ammunition? result = Serialization.Deserialize<Ammunition>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveAmmunition(result);
              }
              else
              {
                await App.Engine.Database.DeleteAmmunition(result);
              }
            }
            break;

          case ClientServerRequestType.Target:
            {
              Target? result = Serialization.Deserialize<Target>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveTarget(result);
              }
              else
              {
                await App.Engine.Database.DeleteTarget(result);
              }
            }
            break;

          case ClientServerRequestType.WalletTransactionHistory:
            {
              // Each transaction in the list is added in order, with Method, SaleType and Bedrag
              // cast to the types AddWalletTransaction takes. An empty list adds nothing.
              var results = Serialization.Deserialize<List<WalletTransactionHistory>>(Request.Data);
              if (results != null)
              {
                foreach (var result in results)
                {
                  await App.Engine.Database.AddWalletTransaction((appStoredCredit)result.Method, (SalesType)result.SaleType, (double)result.Bedrag, result.PayDescription, result.Stamboeknummer);
                }
              }
            }
            break;

          case ClientServerRequestType.SalesDataHistory:
            {

              var result = Serialization.Deserialize<SalesDataHistory>(Request.Data);
              if (result != null)
              {
                // The entry is recorded through SalesDataHistory.AddToSalesDataHistory, together
                // with the configured DvergunningSystem value.
                SalesDataHistory.AddToSalesDataHistory(result, App.Engine.ConfigurationModel.Database.DvergunningSystem);
              }
            }
            break;

          case ClientServerRequestType.MemberCategories:
            {
              MemberCategories? result = Serialization.Deserialize<MemberCategories>(Request.Data);
              if (result != null)
              {
                // Member categories are only saved here and never deleted.
                await App.Engine.Database.SaveMemberCategory(result);
              }
            }
            break;

          case ClientServerRequestType.AttendanceHistory:
            {
              AttendanceHistory? result = Serialization.Deserialize<AttendanceHistory>(Request.Data);

              if (result != null)
              {
                // The attendance entry saves itself instead of going through App.Engine.Database.
                result.Save();
              }
            }
            break;

          case ClientServerRequestType.CaliberTypes:
            {
              CaliberTypes? result = Serialization.Deserialize<CaliberTypes>(Request.Data);

              if (result != null)
              {
                await App.Engine.Database.SaveCaliberTypes(result);
              }
              else
              {
                await App.Engine.Database.DeleteCaliberTypes(result);
              }
            }
            break;

          case ClientServerRequestType.WeaponTypes:
            {
              WeaponTypes? result = Serialization.Deserialize<WeaponTypes>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveWeaponTypes(result);
              }
              else
              {
                await App.Engine.Database.DeleteWeaponTypes(result);
              }
            }
            break;

          case ClientServerRequestType.AttendanceStatusType:
            {
              AttendanceStatusType? result = Serialization.Deserialize<AttendanceStatusType>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveAttendanceStatusType(result);
              }
              else
              {
                await App.Engine.Database.DeleteAttendanceStatusType(result);
              }
            }
            break;

          case ClientServerRequestType.UserRoles:
            {
              UserRoles? result = Serialization.Deserialize<UserRoles>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveUserRole(result, true);
              }
              else
              {
                await App.Engine.Database.DeleteUserRole(result);
              }
            }
            break;

          case ClientServerRequestType.CanteenItems:
            {
              CanteenItems? result = Serialization.Deserialize<CanteenItems>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveCanteenItem(result);
              }
              else
              {
                await App.Engine.Database.DeleteCanteenItem(result);
              }
            }
            break;

          case ClientServerRequestType.Wallet:
            {
              Wallet? result = Serialization.Deserialize<Wallet>(Request.Data);
              if (result != null)
              {
                await App.Engine.Database.SaveWalletAsync(result);
              }
              else
              {
                await App.Engine.Database.DeleteWalletAsync(result);
              }
            }
            break;

          case ClientServerRequestType.IntroduceeRegister:
           
            // This request carries no data to read. Every introducee is reloaded, and the JSON
            // list is passed to the home view model callback.
            var resultsIntroduceeRegister = await App.Engine.Database.SelectIntroduceesAll();
            string resultsToSendIntroduceeRegister = JsonConvert.SerializeObject(resultsIntroduceeRegister);
            SignalR.Instance.HomeViewModel.IntroduceeRegisterCallback(resultsToSendIntroduceeRegister);
            break;

          case ClientServerRequestType.SaveWeaponHandoutHistoryResponse:
           
            // Because of the null-forgiving operator, a payload that parses to null throws on the
            // next line, and the outer handler turns that into status 1004.
            SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResult = Serialization.Deserialize<SaveWeaponHandoutHistoryResponse>(Request.Data!)!;
            // Only request IDs already present in Data.SavedRequests get the response stored. A
            // response for an unknown ID is dropped.
            if (Data.SavedRequests.ContainsKey(saveWeaponHandoutHistoryResult.RequestID!))
            {
              Data.SavedRequests[saveWeaponHandoutHistoryResult.RequestID!] = saveWeaponHandoutHistoryResult;
            }
            break;

          case ClientServerRequestType.SytarexTypes:
            // These types are parsed, saved and announced with a toast, with no reply to the
            // client.
            SytarexTypes? resultsSytarexTypes = Serialization.Deserialize<SytarexTypes>(Request.Data)!;
            if (resultsSytarexTypes != null)
            {
              await App.Engine.Database.SaveSytarexTypes(resultsSytarexTypes);
              Toast.Make("SYTAREX Types succesfully saved by client!").Show();
            }
            break;

          case ClientServerRequestType.SytarexResults:

            SytarexResults? resultsSytarexResults = Serialization.Deserialize<SytarexResults>(Request.Data)!;

            if (resultsSytarexResults != null)
            {
              // Errors in this case are caught here, so they show a toast instead of changing the
              // status to 1004.
              try
              {
                // Get stamboeknummer via SYTAREXCards/SYTAREXResults
                var sytarexCard = await SignalR.Instance.DatabaseService.GetSytarexCard((ulong)resultsSytarexResults.SytarexID!);
                // A result whose SytarexID matches no stored card is not saved, and the toast
                // shows the ID that was not found.
                if (sytarexCard == null)
                {
                    Toast.Make($"Cannot process SytarexResults.\n" +
                        $"SytarexCards does not contains ICCID [{resultsSytarexResults.SytarexID}]", ToastDuration.Short).Show();
                }
                else
                {

                  Toast.Make($"SytarexResults | Lid NR: [{sytarexCard.Stamboeknummer}]", ToastDuration.Short).Show();
                  // The result takes the card's Stamboeknummer before saving, so it is stored
                  // under the card's number rather than anything the client sent.
                  resultsSytarexResults.Stamboeknummer = sytarexCard.Stamboeknummer;
                  await App.Engine.Database.SaveSytarexResults(resultsSytarexResults);
                  // The home view model refresh runs on the thread pool and is not awaited, so the
                  // reply below can go out before the refresh finishes.
                  _ = Task.Run(SignalR.Instance.HomeViewModel.UpdateSytarexResults);

                  string responseMessage = "Succesfully forwarded to UpdateSytarexResults alert message: " + Request.Data;
                  Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                  {
                    RequestID = "Response_" + Request.Request,
                    Data = responseMessage
                  }), "Response_" + Request.Request);
                }
              }
              catch (Exception ex)
              {
                  Toast.Make($"Cannot process SytarexResults send from LiveSync client.\n{ex}", ToastDuration.Short).Show();
                  Debug.WriteLine(ex.Message);
              }
            }
            break;

          case ClientServerRequestType.SytarexCards:
            // The raw request data is shown before it is parsed.
            Toast.Make("Received SytarexCards alert message from LiveSync client: " + Request.Data).Show();
            SytarexCards? resultsSytarexCards = Serialization.Deserialize<SytarexCards>(Request.Data)!;
            if (resultsSytarexCards != null)
            {
              await App.Engine.Database.SaveSytarexCard(resultsSytarexCards);
              // Loading the imported cards into the home view model is started without waiting for
              // it.
              Task.Run(() => SignalR.Instance.HomeViewModel.LoadImportSytarexCards());
              Toast.Make("SYTAREX Cards succesfully saved by client!").Show();

              // Request.Data in the initializer still refers to the incoming data, so the reply
              // echoes the received card JSON.
              Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
              {
                RequestID = "Response_" + Request.Request,
                Data = "Succesfully saved SytarexCards alert message: " + Request.Data
              };
              Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);
            }
            break;

          case ClientServerRequestType.UserTagTypes:
            UserTagTypes? resultsUserTagTypes = Serialization.Deserialize<UserTagTypes>(Request.Data)!;
            if (resultsUserTagTypes != null)
            {
              await App.Engine.Database.SaveUsersTagTypes(resultsUserTagTypes);
              Toast.Make("UserTagTypes succesfully saved by client!").Show();
            }
            break;

          case ClientServerRequestType.UserTags:
            UserTags? resultsUserTags = Serialization.Deserialize<UserTags>(Request.Data)!;
            if (resultsUserTags != null)
            {
              await App.Engine.Database.SaveUsersTags(resultsUserTags);
              Toast.Make("UserTags succesfully saved by client!").Show();
            }
            break;

          case ClientServerRequestType.SettingsChip:
            // The setting is saved only when its Value differs from the stored value for the same
            // Key. An equal value writes nothing, but the toast is still shown.
            Setting? resultsSetting = Serialization.Deserialize<Setting>(Request.Data);
            if (resultsSetting != null)
            {
              // Prevent unnecessary file write.
              Setting oldSetting = await App.Engine.Database.SettingsByKey(resultsSetting.Key);
              if (oldSetting.Value != resultsSetting.Value)
              {
                // SettingsToProperties runs only after an actual change, so engine state is
                // refreshed from the saved settings only when something differs.
                await App.Engine.Database.SaveSetting(resultsSetting);
                App.Engine.SettingsToProperties();
                Debug.WriteLine("Incoming setting:" + resultsSetting.Key + " - " + resultsSetting.Value + " is not the same... Saved!");
              }
              Toast.Make("UserTags succesfully saved by client!").Show();
            }
            break;

          case ClientServerRequestType.FeaturePermissions:
            // The payload maps string keys to dictionaries of string to bool, and
            // FeaturePermissions.ReplaceAll takes the whole map.
            var featurePermissionsResult = Serialization.Deserialize<Dictionary<string, Dictionary<string, bool>>>(Request.Data!);
            if (featurePermissionsResult != null)
            {
              // Only when ReplaceAll returns true is each home view model permission collection
              // cleared, passed with its key to MainView.GetFeaturePermissions and announced
              // through AllFeaturepermissionsChanged.
              if (FeaturePermissions.ReplaceAll(featurePermissionsResult))
              {
                foreach (KeyValuePair<string, ObservableCollection<FeaturePermission>> kvp in SignalR.Instance.HomeViewModel.AllFeaturepermissions)
                {
                  kvp.Value.Clear();
                  string Key = kvp.Key;

                  await MainView.GetFeaturePermissions(SignalR.Instance.HomeViewModel.AllFeaturepermissions[Key], Key);
                  SignalR.Instance.HomeViewModel.AllFeaturepermissionsChanged(Key);
                }
              }

              // These two MainView flags are recomputed for UserRoles.SuperRuler even when
              // ReplaceAll returned false.
              var F = FeaturePermissions.UserCanAccessFeature("PINCODE", UserRoles.SuperRuler);
              MainView.UserNeedsToChangePincode = F.Item1 == true;

              F = FeaturePermissions.UserCanAccessFeature("OVERZICHTREGISTERVIEW", UserRoles.SuperRuler);
              MainView.CanUseRegisterOverview = (F.Item1 == true);
            }
            break;


          case ClientServerRequestType.UserSettings:
            // Save or replace user settings
            UserSettings? userSettingsModel = Serialization.Deserialize<UserSettings>(Request.Data);
            if (userSettingsModel != null)
            {
              // The stored settings for the current profile role are searched for the entry whose
              // Module matches the incoming one, and only the first match is used.
              UserSettings? userSettings = (from US in await SignalR.Instance.DatabaseService.GetUserSettings(SignalR.Instance.HomeViewModel.ProfileUserRole)
                                            where userSettingsModel.Module == US.Module
                                            select US).FirstOrDefault();

              // Update usersettings
              if (userSettings != null)
              {
                    // Saving happens only for a module already stored with different Json. A new
                    // module or identical Json writes nothing.
                    if (userSettingsModel.Json != userSettings.Json)
                    {
                        await App.Engine.Database.SaveUserSettingsByUserRole(userSettingsModel);
                    }
              }

              // The toast shows the stored Json as it was before any save, or nothing when no
              // module matched.
              Toast.Make($"USER SETTINGS COMPONENT TESTING :-) \n -----------------xxx\n{userSettings?.Json}---------------\n[x]---------------[x]----------------SSSS-------------------[x]").Show();

            }
            break;

          case ClientServerRequestType.RequestClientInfo:

            // Client info is sent through SendInternal only while the home page is active.
            // Otherwise the request just produces a debug line.
            if (Data.HomePageViewActive)
            {
              Debug.WriteLine("[TIMO]: [TODO]: RECEIVED DATA [REQUESTCLIENTINFO]");
              string toSend = SignalR.Instance.HomeViewModel.RetreiveClientInfo();
              this.SendInternal(toSend);
            }
            else
            {
              Debug.WriteLine("[TIMO]: [TODO]: [REQUESTCLIENTINFO]: SOMETHING");
            }
            break;

          case ClientServerRequestType.RecieveClientInfo:


            // Both receive cases hand the parsed pair to the same UpdateUIBasedOnClientReciving
            // method, and only while the home page is active.
            if (Data.HomePageViewActive)
            {
              Debug.WriteLine("[TIMO]: [TODO]: RECIEVECLIENTINFO");
              KeyValuePairViewModel? kv = Serialization.Deserialize<KeyValuePairViewModel>(Request.Data);

              if (kv != null)
              {

                SignalR.Instance.HomeViewModel.UpdateUIBasedOnClientReciving(kv);
              }
              else
              {
                Debug.WriteLine("[TIMO]: [ERROR]: [TODO]: RECIEVECLIENTINFO: Deserialize<KeyValuePairViewModel>(Request.Data) is null");
              }
            }
            else
            {
              Debug.WriteLine("[TIMO]: [TODO]: [RECEIVECLIENTINFO]: SOMETHING");
            }
            break;

          case ClientServerRequestType.RequestServerInfo:
            if (Data.HomePageViewActive)
            {
              Debug.WriteLine("[TIMO]: [TODO]: RECEIVED DATA [REQUESTSERVERINFO]");
              // Each property is serialized and sent as its own message, so a view model that
              // returns five properties produces five sends.
              IEnumerable<KeyValuePairViewModel>? PropsToSend = SignalR.Instance.HomeViewModel.RetrieveProperties();
              foreach (KeyValuePairViewModel KVPVM in PropsToSend)
              {
                string ToSend = Serialization.Serialize<KeyValuePairViewModel>(KVPVM);
                this.SendInternal(ToSend);
              }
            }
            else
            {
              Debug.WriteLine("[TIMO]: [TODO]: [REQUESTSERVERINFO]: SOMETHING");
            }
            break;


          case ClientServerRequestType.RecieveServerInfo:

           
            if (Data.HomePageViewActive)
            {
              Debug.WriteLine("[TIMO]: [TODO]: RECIEVESERVERINFO");
              KeyValuePairViewModel? kv = Serialization.Deserialize<KeyValuePairViewModel>(Request.Data);

              if (kv != null)
              {
                SignalR.Instance.HomeViewModel.UpdateUIBasedOnClientReciving(kv);
              }
              else
              {
                Debug.WriteLine("[TIMO]: [ERROR]: [TODO]: RECIEVESERVERINFO: Deserialize<KeyValuePairViewModel>(Request.Data) is null");
              }
            }
            else
            {
              Debug.WriteLine("[TIMO]: [TODO]: [RECEIVESERVERINFO]: SOMETHING");
            }
            break;


          case ClientServerRequestType.PdfBuild:
            {
              Exception? Ex1 = null;
              Exception? Ex2 = null;

              PdfResult? Result = null;
              try
              {
                // Parsing sits in its own try, so a malformed payload leaves Result null instead
                // of reaching the outer handler. A null Result then leads to no further action.
                Result = Serialization.Deserialize<PdfResult>(Request.Data);
              }
              catch (Exception E)
              {
                Ex1 = E;
              }

              // Files are processed only when the result is complete and carries Zipped data.
              if (Result != null && Result.IsComplete && Result.Zipped != null)
              {
                // Whatzz inside
                long L;
                var FN = App.Engine.LocalApplicationData + @"Received files\";
                // The received archive gets a random six-letter lowercase name in the "Received
                // files" folder, so each archive gets its own file name.
                var NFN = FN + Eleven.Random(6, Eleven.RandomSet.AlphabeticLowerCase) + ".zip";
                string FileName, PdfFileName, PreviewPNG;
                
                try
                {
                  L = NetworkFileManager.WriteByteStreamToFile(Result.Zipped, NFN);

                  // Uitgepakt wachten we even
                  Thread.Sleep(100);

                  // The archive is unpacked into the same folder and then deleted. UnzipFile's
                  // return value decides whether the PDF search below runs at all.
                  FileName = NetworkFileManager.UnzipFile(NFN, FN);

                  File.Delete(NFN);

                  // News files... delete old ones :-)
                  if (FileName != null)
                  {
                    #region IMPORTANT!
                    // PLEASE NOTE THAT FileName CONTAINS THE NAME OF THE DATABASE -pdf file! 

                    // Ophalen van pdf met die naam
                    // FileGetNames -> alle pdf bestanden, dus dit heeft 1 bestand ( controleer of 1 bestand aanwezig is zo niet error/fout)
                    // Alleen preview png wordt gebruikt
                    var PdfFileNames = NetworkFileManager.FileGetNames(FN, FileName, false, true);

                    // At least one matching PDF must be found, and only the first one in the list
                    // is used.
                    if (PdfFileNames != null && PdfFileNames.Count > 0)
                    {
                      // Path is mee geleverd, er kan alleen maar 1 preview png per request binnenkomen
                      PdfFileName = PdfFileNames[0];
                      // Everything from the first ".pdf", in any letter case, is cut off. For
                      // example, "Receipt.PDF" becomes "Receipt", and the preview search below
                      // then looks for "Receipt_Preview_*.*".
                      FileName = PdfFileName.Remove(PdfFileName.IndexOf(".pdf", StringComparison.CurrentCultureIgnoreCase));

                      // Er kan altijd maar 1 preview png aanwezig zijn
                      var PreviewPNGNames = NetworkFileManager.FileGetNames(FN, FileName + "_Preview_*.*");

                      // If no preview matches, the missing-file path is taken and no PDF files are
                      // removed.
                      if (PreviewPNGNames.Count > 0)
                      {
                        // Once a preview is found, older files in the PDF folder are removed
                        // relative to the new PdfFileName.
                        PreviewPNG = PreviewPNGNames[0];

                        #endregion
                        // Delete older files
                        PdfEditor.RemovePdfFilesOlderThanCurrentPrintPDF(App.Engine.LocalApplicationData + @"PDF\", PdfFileName, TimeSpan.Zero);
                      }
                      else
                      {
                        // A missing preview, a missing PDF or a null file name all jump to
                        // ZeroResultFoundError, which only leaves the case.
                        goto ZeroResultFoundError;
                      }
                    }
                    else
                    {
                      goto ZeroResultFoundError;
                    }
                  }
                  else
                  {
                    goto ZeroResultFoundError;
                  }
                }
                catch (Exception E)
                {
                  Ex2 = E;
                }
              }
              else
              {
                // A parsed but incomplete result is shown to the user with its ErrorMessage. The
                // alert runs on the thread pool and is not awaited.
                if(Result != null)
                {
                  // Something did not work...
                  Debug.WriteLine("ERROR RESULT TEXT IS: " + Result?.ErrorMessage);

                  Task.Run(() => App.Current.Windows[0]?.Page?.DisplayAlert("ERROR", "ERROR RESULT TEXT IS: " + Result?.ErrorMessage, "OK"));
                }
              }
            }
          // This is the jump target for the three missing-file paths. It only breaks out of the
          // switch, so FinishProtocol still sends the status.
          ZeroResultFoundError:
            {
            }
            break;




          case ClientServerRequestType.CurrentPrintPDFDelId:
            {
              CurrentPrintPDF? Result = null;
              try
              {
                // Data is cast to string for the lookup. A lookup failure is kept in Ex and not
                // reported further, and nothing is removed.
                Result = await App.Engine.Database.GetCurrentPrintPDFById((string)Request.Data);
              }
              catch (Exception E)
              {
                Ex = E;
              }
              if (Result != null)
              {
                // Files belonging to the found receipt are removed from the PDF folder.
                PdfEditor.RemoveFilesByReceiptID(App.Engine.LocalApplicationData + @"PDF\", Result);
              }
            }
            break;

          case ClientServerRequestType.CurrentPrintPDF:
            {
              Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: YES WE ARRIVED HERE!!!!");
              if (Request != null && Request.Data != null)
              {
                Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: DATA.VIEWACTIVE: " + Data.HomePageViewActive);
                Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: DATA.VIEWPAGINATEDPERM: " + Data.PaginatedPerm);
                Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: DATA.VIEWPAGINATEDTEMP: " + Data.PaginatedTemp);
                // While the home page is inactive, only a debug line is dispatched and no PDF is
                // built or sent.
                if (Data != null && Data.HomePageViewActive == false)
                {
                  Debug.WriteLine("[TIMO] [DEBUG UI] @HOMEVIEWCURRENTPRINTPDFCREATE:: INVOKING!!!!");
                  Dispatcher.GetForCurrentThread()?.Dispatch(
                          () =>
                          {
                            Debug.WriteLine("[TIMO] [DEBUG UI] @HOMEVIEWCURRENTPRINTPDFCREATE:: DEBUG!!!!");
                          }
                      );}
                else
                {
                    Receipt? Receipt_;
                    string Zipped;
                    string ZippedFN;
                    string StatementType;
                    long ReceiptID;
                    string ReceiptIDString;
                    string? CurrentPrintPdfDeleted;

                    // While the home page is active, the receipt is parsed, older PDFs for its
                    // StatementType and ReceiptID are removed, and a fresh PDF is generated into
                    // the PDF folder.
                    Receipt_ = Serialization.Deserialize<Receipt>(Request.Data);

                    if (Receipt_ != null)
                    {
                            StatementType = Receipt_.StatementType;
                            ReceiptID = Receipt_.ReceiptID;
                            ReceiptIDString = ReceiptID.ToString();

                            CurrentPrintPdfDeleted = PdfEditor.RemovePdfFilesOlderThanCurrentPrintPDF(App.Engine.LocalApplicationData + @"PDF\", StatementType, ReceiptID);

                            // A null return here only changes which debug line is written.
                            if(CurrentPrintPdfDeleted != null)
                            {
                                Debug.WriteLine("[TIMO] [DEBUG UI]: DELETED PDF FILE: " + Convert.ToString(CurrentPrintPdfDeleted) + " TYPE: " + StatementType + " ID: " + ReceiptIDString);
                            }
                            else
                            {
                                Debug.WriteLine("[TIMO] [DEBUG UI]: NOTHING WAS DELETED! EMPTY! TYPE: " + StatementType + " ID: " + ReceiptIDString);
                            }

                            // P_F is the path of the generated file and is passed as the single
                            // entry of the zip below.
                            string? P_F = Receipt_.GenerateReceipt(
                              PrintPreview.CURRENTPRINTVIEW1, 1, true, false, true, null!, null!, StatementType, ReceiptID, App.Engine.LocalApplicationData + @"PDF\", true);

                            // The PDF is zipped under a random name, read back as Base64, and the
                            // temporary zip is deleted. When generation gave null, the reply's PDF
                            // field is an empty string.
                            ZippedFN = App.Engine.LocalApplicationData + @"Received files\" + Eleven.Random(6, Eleven.RandomSet.AlphabeticLowerCase) + ".zip";
                            if (P_F != null)
                            {
                              NetworkFileManager.CreateZipFileConcat(ZippedFN, [P_F]);
                              Zipped = Convert.ToBase64String(File.ReadAllBytes(ZippedFN));
                              File.Delete(ZippedFN);

                            }
                            else
                            {
                              Zipped = string.Empty;
                            }
                        // The reply carries the zipped PDF in its PDF field, with Data left empty.
                        Request = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                          {
                              PDF = Zipped,
                              RequestID = "Response_" + Request.Request,
                              Data = string.Empty
                          };

                        Send(JsonConvert.SerializeObject(Request), "Response_" + Request.Request);
                        Request = null!;

                    }
                    
                }
              }
              else
              {
                
                if (Data != null && Data.HomePageViewActive == false)
                {
                  Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: NOTHING!!! BECAUSE IT WAS NULL!!!");
                }
                else
                {
                  Debug.WriteLine("[TIMO] [DEBUG UI] @CURRENTPRINTPDF:: PDF PAGINATION RECEIVED :D");
                  string PaginatedInfo;

                  PaginatedInfo = (string)Request.Data!;

                  Data!.PaginatedPerm = Convert.ToBase64String(File.ReadAllBytes(PaginatedInfo));
                }

              }

              }
            break;

          #endregion
       
        }
      }
      catch (Exception E)
      {
        // Any exception a case does not catch lands here. C keeps whatever the case had set, so a
        // failure after C was set to 'E' is reported as "E:1004".
        P = 1004;
        Toast.Make($"{P}: API issue or P/E").Show();
        goto FinishProtocol;
      }

      // The status text is built here: P 331 gets a fixed credentials message, 0 becomes "UNKNOWN
      // ERROR" and any other code is sent as its number. For example, C 'M' with P 209 gives
      // "M:209".
      FinishProtocol:
      ID = P == 331 ? "Error: [USERNAME/PASSWORD/LAN PASSWORD INVALID]" : (P != 0 ? P.ToString() : "UNKNOWN ERROR");
      // Every path except the connection test ends with this send, after any reply the case sent
      // itself.
      Send(C.ToString() + ':' + ID, "Response_HANDLED");
      
      // This return keeps the FinishProtocol path from running on into DoSomething.
      return;



      // This label is reached only by the goto from the connection test, which sends "A:" and its
      // code instead of the FinishProtocol text.
      DoSomething:
      Send("A:" + P.ToString(), "Response_HANDLED");
    }

    /// <summary>
    /// Returns true only when n equals the text that Eleven.DuodecimalFixed builds, with base 12,
    /// from the sum of n and Data.RandomBase12. Both values are read through Convert.ToInt64 with
    /// base 12.
    /// </summary>
    bool CheckNumber(string? n) =>
      n == Eleven.DuodecimalFixed(
        Convert.ToInt64(n, 12) +
        Convert.ToInt64(Data.RandomBase12, 12), 12);
  }
}
