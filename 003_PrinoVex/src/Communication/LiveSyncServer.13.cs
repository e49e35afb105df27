/*
 * Handles each text message that arrives on a live-sync WebSocket. The raw text is parsed as a
 * ClientServerRequest envelope, and its Request string picks a case. Most cases parse the
 * envelope's Data string a second time into a request-specific type, then call database, cloud,
 * printing or engine helpers. Cases that answer wrap a payload in a ClientServerRequestResponse
 * tagged "Response_" plus the request name and pass it to Send with the same tag. Shared state
 * includes App.Connection, App.Engine, InstallationUUID and files under
 * FileSystem.AppDataDirectory. An exception that escapes the switch is caught at the end, where an
 * error reply is sent.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using BRIVEVIOOverlayApp.Classes;
using EmbedLive.NetCore.EmbedIO.WebSockets;
using Newtonsoft.Json;
using System.Diagnostics;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Runs once per incoming message. Every case that reads payload fields first parses
        /// request.Data on its own, so the envelope is double-encoded. For example,
        /// {"Request":"RequestSand","Data":"{\"MID\":...}"} holds the RequestSand object as a JSON
        /// string inside the outer object. Cases that throw fall through to the single outer catch,
        /// except RequestSaveAttendanceRecord, which handles its own errors and returns.
        /// </summary>
        private async Task OnReceivedMessage(IWebSocketContext context, string rawMessage)
        {
            try
            {
                // If rawMessage itself is not valid JSON, this throws. The catch block then parses
                // the same text again, that parse throws too, and the exception leaves the method
                // without a reply.
                ClientServerRequest request = (ClientServerRequest)JsonConvert.DeserializeObject(rawMessage, typeof(ClientServerRequest));
                // Stays empty unless a case fills it. RequestSaveFilesToCloud sends it unchanged,
                // so that reply carries an empty string and only its tag.
                string res = "";

                // Traces the envelope after re-serialising it, so the log shows only the fields
                // ClientServerRequest knows, in its normalised form, rather than the exact raw
                // text.
                TraceHandler.Trace("Received message: " + JsonConvert.SerializeObject(request));


                // Matching is on the exact, case-sensitive request name. A name with no matching
                // case falls out of the switch silently: nothing runs and nothing is sent.
                switch (request.Request)
                {

                    // Connection handshake. The requester must equal this installation's UUID,
                    // compared case-insensitively by lower-casing both sides. On a match, an
                    // External_Application row is registered if none exists yet. On a mismatch,
                    // the socket is closed.
                    case "RequestLiveSyncClientConnect":
                        {
                            RequestLiveSyncClientConnect data = (RequestLiveSyncClientConnect)JsonConvert.DeserializeObject(request.Data, typeof(RequestLiveSyncClientConnect));

                            if (data.Requester.ToLower() == InstallationUUID.Value.ToLower())
                            {
                                // The stored GUID is always written lower-cased (next lines), so
                                // the lookup here also lower-cases the requester. Mixed-case
                                // repeats of the same UUID therefore find the existing row instead
                                // of adding a second one.
                                if (App.Connection.Table<External_Application>().Where(l => l.GUID == data.Requester.ToLower()).Count() == 0)
                                {
                                    External_Application app = new External_Application();
                                    app.GUID = data.Requester.ToLower();
                                    app.mac_address = "";
                                    app.mac_address_2 = "";
                                    // Each newly registered application gets a fresh RowGuid. The
                                    // MAC address fields start as empty strings.
                                    app.RowGuid = Guid.NewGuid();
                                    app.Name = "BRIVEVIOOverlay";
                                    // The change date is stored in UTC.
                                    app.LastChangeDate = DateTime.Now.ToUniversalTime();
                                    // The insert is started but not awaited, so this case can
                                    // finish and break before the row is written.
                                    App.Connection.InsertAsync(app);
                                }
                            }
                            else
                            {
                                // A requester that does not match the installation UUID gets no
                                // reply. Its connection is simply closed.
                                await context.WebSocket.CloseAsync();
                            }
                            break;
                        }

                    // Loads the member by MID and marks them as sent and checked in the first time
                    // only. It then replies with the member data. palNr stays "" and
                    // attendanceGuid stays null in every reply from this case.
                    case "RequestSand":
                        {

                            RequestSand data = (RequestSand)JsonConvert.DeserializeObject(request.Data, typeof(RequestSand));
                            // GetMemberById can yield null; RequestSavePalItem checks for that.
                            // Here a null member throws on the IsSent read below, and the outer
                            // catch sends an error reply instead.
                            ShooterDataModel shooterData = await Database.DBHelpers.GetMemberById(data.MID);
                            string palNr = "";
                            Guid? attendanceGuid = null;

                            // Only the first request for a member with IsSent false stamps
                            // LastCheckIn and checkedInByUser. Repeated requests leave the earlier
                            // check-in time and user untouched.
                            if (shooterData.IsSent == false)
                            {
                                shooterData.IsSent = true;
                                shooterData.LastCheckIn = DateTime.UtcNow;
                                shooterData.checkedInByUser = InstallationUUID.Value;
                                // Awaited, so the update finishes before the reply below is built
                                // from the same shooterData.
                                await shooterData.shooter.UpdateAsync();
                            }


                            // The ResponseSand payload is serialised to a string and placed in
                            // Data, mirroring the double encoding of incoming requests. The reply
                            // uses Response "Ok", while the enforce-upload reply uses "OK", so
                            // clients that compare these must match each case exactly.
                            res = JsonConvert.SerializeObject(new ClientServerRequestResponse() { RequestID = "Response_" + request.Request, Data = JsonConvert.SerializeObject(new ResponseSand() { Response = "Ok", Shooter = shooterData, PalID = palNr, AttendanceUUID = attendanceGuid }) });

                            Send(res, "Response_" + request.Request);
                            break;
                        }

                    // Flags the member as having an update pending and saves it. The case then
                    // waits a fixed time, loads the member again and replies with that fresh copy.
                    case "RequestUpdateShooterEnforceUpload":
                        {
                            var data = (RequestUpdateShooterEnforceUpload)JsonConvert.DeserializeObject(request.Data, typeof(RequestUpdateShooterEnforceUpload));

                            ShooterDataModel shooterData = await Database.DBHelpers.GetMemberById(data.MID);
                            shooterData.UpdatePending = true;
                            shooterData.Save();

                            // The wait is a fixed 2500 ms, and no check that synchronisation
                            // finished follows it. The record fetched next is whatever the
                            // database holds once the delay ends.
                            await Task.Delay(2500); //wachten totdat synchronisatie met de cloud is afgerond


                            //fetch opnieuw
                            shooterData = await Database.DBHelpers.GetMemberById(data.MID);

                            // Data holds the freshly fetched member, not the instance saved above.
                            res = JsonConvert.SerializeObject(new ClientServerRequestResponse() { RequestID = "Response_" + request.Request, Data = JsonConvert.SerializeObject(new RequestUpdateShooterEnforceUploadResponse() { Response = "OK", Data = shooterData }) });

                            Send(res, "Response_" + request.Request);
                            break;
                        }


                    // Writes a payment mutation from the call and response parts of the request.
                    // Nothing is sent back from this case.
                    case "RequestNewPaymentLog":
                        {
                            RequestLogPayment data = (RequestLogPayment)JsonConvert.DeserializeObject(request.Data, typeof(RequestLogPayment));
                            // The numeric entityType is cast to DbType and turned into its name. A
                            // value with no matching enum member prints as its digits instead, for
                            // example "3". Convert.ToInt32 on valuta throws on non-numeric text,
                            // and that error reaches the outer catch. The second and third
                            // arguments are always 0.
                            var p = Database.DBHelpers.SaveMollieMutation(data.call.molRef, 0, 0, ((DbType)data.resp.entityType).ToString(), data.resp.lastChangedBy, data.resp.entityID, data.resp.dateTime, data.resp.refundID, data.resp.invoiceNr, data.resp.betaalproviderMutatieValutacode, data.resp.betaalproviderMutatieValutaKoers, data.resp.betaalProviderMutatieWaarde, data.resp.betaalproviderMutatieReferentie, data.resp.beschrijving, data.resp.bedrag, data.resp.aantal, Convert.ToInt32(data.resp.valuta), data.resp.valutacode, data.resp.valutasymbol, data.resp.valutakoers, data.resp.gebruikersBetaling, data.resp.betaalproviderTransactieNR, data.resp.inkomendMutatieID, data.resp.mutatieType, data.resp.parentMutatieID, data.resp.transactieMethode, data.resp.bedragNettoAanSD, data.resp.bedragBruto, data.resp.bedragBTW, data.resp.btwPercentage, data.resp.gebruikersGuid);
                            break;
                        }
                    case "RequestSaveFilesToCloud":
                        {
                            // Both cloud store calls get the same MID and DateTimeString. They run
                            // one after the other, before the empty reply is sent.
                            RequestSaveFilesToCloud data = (RequestSaveFilesToCloud)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveFilesToCloud));
                            Database.Cloud.Store.SaveAvatarToCloud(data.MID, data.DateTimeString);
                            Database.Cloud.Store.SavePalToCloud(data.MID, data.DateTimeString);
                            Send(res, "Response_" + request.Request);
                            break;
                        }

                    case "RequestFuncFullAppSynchronization":
                        {
                            Debug.WriteLine("Starting full app sync");
                            Debug.WriteLine("Full app sync completed");
                            break;
                        }

                    case "RequestFuncProcessSelfRegistrations":
                        {
                            RequestFuncProcessSelfRegistrations data = (RequestFuncProcessSelfRegistrations)JsonConvert.DeserializeObject(request.Data, typeof(RequestFuncProcessSelfRegistrations));
                            // Awaited, so the handler returns only after incoming form submissions
                            // are processed. RequestFuncProcessCurrentSelfIntroductions below
                            // makes the same call.
                            await Database.Import.Inloggegevens.ProcessIncomingFormSubmissions();
                            break;
                        }

                    case "RequestFuncProcessCurrentSelfIntroductions":
                        {
                            await Database.Import.Inloggegevens.ProcessIncomingFormSubmissions();
                            break;
                        }

                    case "RequestFuncRunScheduledBackup":
                        {
                            // Runs the backup on a thread-pool thread and awaits it. This socket's
                            // handler therefore resumes only when the backup delegate finishes,
                            // and an exception from it reaches the outer catch.
                            await Task.Run(() => Database.Cloud.Backup.RunScheduledBackup());
                            break;
                        }


                    case "RequestStartScanCardConfiguration":
                        {
                            RequestStartScanCardConfiguration data = (RequestStartScanCardConfiguration)JsonConvert.DeserializeObject(request.Data, typeof(RequestStartScanCardConfiguration));
                            // Both values are shared engine state. A later request of this kind
                            // replaces the pending card intent that was set before.
                            App.Engine.ScanCardConfiguratorRunning = true;
                            App.Engine.PendingCardConfigIntent = data.card;

                            break;
                        }

                    case "RequestCheckStopsleutel":
                        {
                            RequestCheckStopsleutel data = (RequestCheckStopsleutel)JsonConvert.DeserializeObject(request.Data, typeof(RequestCheckStopsleutel));
                            // Checks the key against the user and the target GUIDs from the
                            // request.
                            Database.Models.CheckKeyValidityResult result = await Database.DBHelpers.CheckIfKeyIsValid(data.keyID, data.userguid, data.targetguid);

                            break;
                        }

                    case "RequestInsertWeaponHandoutHistory":
                        {
                            var data = (RequestInsertWeaponHandoutHistory)JsonConvert.DeserializeObject(request.Data, typeof(RequestInsertWeaponHandoutHistory));
                            // PreviousState and NewState arrive as names and are parsed with
                            // Enum.Parse, which is case-sensitive. An unknown name throws
                            // ArgumentException while the arguments are being built, so nothing is
                            // saved and the outer catch replies. The two string.Empty slots and
                            // the trailing true are fixed for this request type.
                            var result = await DBHelpers.SaveWeaponHandoutHistory(data.UserGuid, data.WeaponLoanGuid, data.HandoutMutation, data.AdministrationUser, data.HandoutUser, string.Empty, data.HandoutByDate, data.ReturnedUser, data.ReturnedByDate, string.Empty, data.Reference, (WeaponLoanBookStatus)Enum.Parse(typeof(WeaponLoanBookStatus), data.PreviousState), (WeaponLoanBookStatus)Enum.Parse(typeof(WeaponLoanBookStatus), data.NewState), data.Guid, true);
                            break;
                        }

                    case "RequestGetActiveIntroducings":
                        {
                            List<Introducee> introducees = await Database.DBHelpers.GetIncomingRegistrations();

                            break;
                        }

                    case "RequestSavePalItem":
                        {
                            // Stores and checks a passport photo for a member. The raw bytes are
                            // always written to SYMEVIO_PAL_new.jpg first. If ValidatePalAsync
                            // accepts them, they are also written to SYMEVIO_PAL.jpg, and the
                            // member's photo path and registration flag are updated and pushed to
                            // the remotes.
                            RequestSavePalItem data = (RequestSavePalItem)JsonConvert.DeserializeObject(request.Data, typeof(RequestSavePalItem));
                            ShooterDataModel? member = await DBHelpers.GetMemberById(data.UserGuid);
                            TraceHandler.Trace("Attempting to save file: SYMEVIO_PAL_new" +
                                       ".jpg");
                            if(member != null)
                            {
                                try
                                {
                                    // Overwrites the staging file on every request. A write
                                    // failure, such as null image bytes, is only traced, and
                                    // validation still runs on the same bytes afterwards.
                                    File.WriteAllBytes(FileSystem.AppDataDirectory + "/SYMEVIO_PAL_new.jpg", data.Image);
                                } catch(Exception ex)
                                {
                                    TraceHandler.Trace("Error saving file: " + ex.Message);
                                }
                                
                                // Validation works on the in-memory bytes, not on the staging
                                // file, so a failed staging write does not affect the result.
                                bool validatePalItem = await member.ValidatePalAsync(data.Image);

                                if(validatePalItem)
                                {
                                    //valid pal item passport
                                    File.WriteAllBytes(FileSystem.AppDataDirectory + "/SYMEVIO_PAL.jpg", data.Image);
                                    // The URL base is BackupSyncRootAPIURL when isContributor is
                                    // exactly true, and PerContributorAPIURL otherwise, including
                                    // when it is false or null. After the base come
                                    // "members/getUserImage/", the member's RowGuid and a version
                                    // query value built from DateTime.Now. Each accepted photo
                                    // therefore gets a different version value.
                                    member.shooter.palUUIDPhotoPath = String.Concat(member.shooter.isContributor == true ? Database.Globals.BackupSyncRootAPIURL : Database.Globals.PerContributorAPIURL, "members/getUserImage/", member.shooter.RowGuid, "?type=pal&version=", DateTime.Now.Timestamp());
                                    member.shooter.isNSRRegistered = true;
                                    // The path and flag change only after the image has passed
                                    // validation and been written to SYMEVIO_PAL.jpg. A failure in
                                    // that unguarded write reaches the outer catch, and the member
                                    // is then left unchanged.
                                    member.shooter.saveToRemotes();
                                }
                            }
                            else
                            {
                                // An unknown member leaves both image files untouched and only
                                // writes a trace line.
                                TraceHandler.Trace("Member id: " + data.UserGuid + " not found in local database? Couldn't save paspoort photo");
                            }





                            break;
                        }

                    case "RequestGenericTransactionUpdate":
                        {
                            try
                            {
                                // Data carries a Command plus positional parameters. Only
                                // DataUpdateTypes.WalletTransaction is handled; any other command
                                // leaves the inner switch without doing anything.
                                RequestGenericTransactionUpdate data = (RequestGenericTransactionUpdate)JsonConvert.DeserializeObject(request.Data, typeof(RequestGenericTransactionUpdate));

                                switch (data.Command)
                                {
                                    case DataUpdateTypes.WalletTransaction:
                                        {
                                            // Parameter1 must parse as a GUID. If no wallet exists
                                            // for that user, reading WalletGuid on the null result
                                            // throws, and the error is traced below.
                                            Wallet wallet = await DBHelpers.GetWalletByUserGuid(Guid.Parse(data.Parameter1));
                                            // Parameter4 and Parameter7 are cast to decimal. The
                                            // last flag is true only when Parameter8 is exactly
                                            // "True", so "true" or "1" count as false.
                                            await DBHelpers.UpdateWalletBalance(wallet.WalletGuid, (decimal)data.Parameter4, data.Parameter2, data.Parameter3, data.Parameter5, data.Parameter6, (decimal)data.Parameter7, data.Parameter8 == "True");
                                            break;
                                        }

                                }

                            }
                            catch (Exception ex)
                            {
                                TraceHandler.Trace("Error processing generic transaction update: " + ex.Message);
                                // The rethrow passes the error to the outer catch as well. A
                                // failure is therefore traced twice and also answered with the
                                // generic error reply.
                                throw;
                            }

                            break;
                        }
                    case "RequestGetWalletBalanceByUserGuid":
                        {
                            RequestGetWalletBalanceByUserGuid? data = (RequestGetWalletBalanceByUserGuid)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWalletBalanceByUserGuid));
                            // userGuid must be a valid GUID string; Guid.Parse throws
                            // FormatException otherwise, which the outer catch reports.
                            decimal balance = await Database.DBHelpers.GetWalletBalance(Guid.Parse(data.userGuid));

                            break;
                        }

                    case "RequestGetWalletByUserGuid":
                        {
                            RequestGetWalletByUserGuid? data = (RequestGetWalletByUserGuid)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWalletByUserGuid));
                            Wallet? wallet = await Database.DBHelpers.GetWalletByUserGuid(Guid.Parse(data.userGuid));
                            break;
                        }

                    case "RequestGetWalletSyntax":
                        {
                            RequestGetWalletSyntax? data = (RequestGetWalletSyntax)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWalletSyntax));
                            string syntax = await Database.DBHelpers.GetWalletSyntax();
                            break;
                        }

                    case "RequestSaveIntroduceeRegister":
                        {
                            RequestSaveIntroduceeRegister? data = (RequestSaveIntroduceeRegister)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveIntroduceeRegister));
                            IntroduceeRegister? introduceeRegister = data.introduceeRegister;
                            // The user GUID comes from the request envelope, while the updater
                            // GUID comes from the embedded register object. data.guid and
                            // isNewRecord are passed through unchanged with the other fields.
                            IntroduceeRegister? result = await Database.DBHelpers.SaveIntroduceeRegister(data.userGuid, introduceeRegister.UpdatedByUserGuid, introduceeRegister.Introducer, introduceeRegister.Email, introduceeRegister.Firstname, introduceeRegister.Lastname, introduceeRegister.Gender, (DateTime)introduceeRegister.Birthdate, introduceeRegister.Phonenumber, introduceeRegister.Theoretical, introduceeRegister.Practical, introduceeRegister.RegistrationType, introduceeRegister.Status, data.guid, data.isNewRecord);
                            break;
                        }

                    case "RequestSaveSytarex":
                        {
                            RequestSaveSytarex? data = (RequestSaveSytarex)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveSytarex));
                            SytarexCards? card = data.sytarex;
                            SytarexTypes? cardType = data.cardType;
                            SytarexResults? cardResult = data.issued;
                            Guid sytarexGUID;

                            // The GUID of the saved card record is returned through the out
                            // parameter sytarexGUID. The trailing true is fixed for this request
                            // type.
                            SaveSytarexResult? result = await Database.DBHelpers.SaveSytarexRecord(data.userGuid, card, out sytarexGUID, cardType, cardResult, true);
                            break;
                        }

                    case "RequestGetSytarexTypes":
                        {
                            RequestGetSytarexTypes? data = (RequestGetSytarexTypes)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetSytarexTypes));
                            // The returnCash flag from the request is passed straight to the type
                            // query.
                            SytarexTypes[]? cardTypes = await Database.DBHelpers.GetAvailableSytarexTypes(data.returnCash);
                            break;
                        }

                    case "RequestGetSytarexCards":
                        {
                            RequestGetSytarexCards? data = (RequestGetSytarexCards)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetSytarexCards));
                            SytarexCards[]? cards = await Database.DBHelpers.GetSytarexCardsByType(data.type);
                            break;
                        }

                    case "RequestGetUserRoles":
                        {
                            UserRoles[]? roles = await Database.DBHelpers.GetUserRoles();
                            break;
                        }

                    case "RequestGetCanteenItems":
                        {
                            CanteenItems[]? items = await Database.DBHelpers.GetCanteenItems();
                            break;
                        }

                    case "RequestGetSaleItemByBarcode":
                        {
                            // Unlike most cases, Data here is the raw barcode string and is not
                            // parsed as JSON.
                            CanteenItems? items = await Database.DBHelpers.GetSaleItemsByBarcode(request.Data);
                            break;
                        }

                    case "RequestGetIntroducingById":
                        {
                            RequestGetIntroducingById? data = (RequestGetIntroducingById)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetIntroducingById));
                            Introducee? introducee = await Database.DBHelpers.GetIntroducingById(data.guid);
                            break;
                        }

                    case "RequestUpdateExtProbeerBaas":
                        {
                            RequestUpdateExtProbeerBaas? data = (RequestUpdateExtProbeerBaas)JsonConvert.DeserializeObject(request.Data, typeof(RequestUpdateExtProbeerBaas));
                            // Updates the member identified by MID with the new status, check-in
                            // date and updater, all taken directly from the request.
                            await Database.DBHelpers.UpdateExternalSymevioProbeerBaas(data.MID, data.ProbeerbaasStatus, data.CheckInDate, data.updatedBy);
                            break;
                        }

                    case "RequestUpdateProbeerbaasRegistration":
                        {
                            try
                            {
                                // Only parses the payload. A parse failure is handled right here
                                // and never reaches the outer catch, so the client gets no error
                                // reply for it.
                                RequestUpdateProbeerbaasRegistration data = (RequestUpdateProbeerbaasRegistration)JsonConvert.DeserializeObject(request.Data, typeof(RequestUpdateProbeerbaasRegistration));
                            }
                            catch(Exception ex)
                            {
                                string periodString = "[updatedAt]=[today] ";
                                // Joins the exception message with the inner exception's text. A
                                // null inner exception adds nothing between the labels.
                                string urlChangeDump = "Exception message: " + ex.Message + ". \nCall stack trace (top-of-head): " + ex.InnerException + ". \n";
                                // The logged query text is this dump followed by the fixed
                                // periodString. The third argument is empty, and the last one
                                // names the operation.
                                Database.DBHelpers.GeneralFailedQuery(ex, String.Concat(urlChangeDump, periodString), "", "updateProbeerbaasRegistration");
                            }
                            break;
                        }

                    case "RequestGetMemberById":
                        {
                            RequestGetMemberById? data = (RequestGetMemberById)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetMemberById));
                            ShooterDataModel? model = await Database.DBHelpers.GetMemberById(data.guid);
                            break;
                        }

                    case "RequestGetMemberByClubId":
                        {
                            RequestGetMemberByClubId? data = (RequestGetMemberByClubId)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetMemberByClubId));
                            ShooterDataModel? model = await Database.DBHelpers.GetMemberByClubId(data.clubId);

                            break;
                        }

                    case "RequestGetUserSettingsByUserGuid":
                        {
                            RequestGetUserSettingsByUserGuid? data = (RequestGetUserSettingsByUserGuid)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetUserSettingsByUserGuid));
                            UserSettings? userSettings = await Database.DBHelpers.GetUserSettingsByUserGuid(data.guid);
                            break;
                        }

                    case "RequestGetSettingByKey":
                        {
                            RequestGetSettingByKey? data = (RequestGetSettingByKey)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetSettingByKey));
                            Setting? setting = await Database.DBHelpers.GetSettingByKey(data.key);
                            break;
                        }


                    case "RequestGetPalItemsToPrint":
                        {
                            RequestGetPalItemsToPrint? data = (RequestGetPalItemsToPrint)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetPalItemsToPrint));

                            // Fetches printable passport items filtered by the request's date and
                            // member id.
                            var resp = await Database.DBHelpers.GetPrintPalItems(data.Date, data.MID);


                            break;
                        }

                    case "RequestUpdatePalItemPrinted":
                        {
                            RequestUpdatePalItemPrinted? data = (RequestUpdatePalItemPrinted)JsonConvert.DeserializeObject(request.Data, typeof(RequestUpdatePalItemPrinted));
                            // Jobs are updated one at a time, each awaited. If one fails, jobs
                            // before it stay marked and later ones stay unmarked, and the outer
                            // catch replies with the error.
                            foreach (PassPrintJob job in data.Ids)
                            {
                                await Database.DBHelpers.SetPalItemPrintState(job.MessageId, job.PassportCount);
                            }
                            break;
                        }

                    case "RequestPdfTicketForAttendance":
                        {
                            RequestPdfTicketForAttendance? data = (RequestPdfTicketForAttendance)JsonConvert.DeserializeObject(request.Data, typeof(RequestPdfTicketForAttendance));
                            // The ticket's Data is cleared before it is handed to the PDF
                            // generator, so GeneratePdf never receives it.
                            data.Ticket.Data = null;

                           PdfResult result = await App.Engine.PdfTemplateUserLogin.GeneratePdf(data.Ticket);
                            break;
                        }

                    case "RequestUpdatePrintedAttendanceTickets":
                        {
                            RequestUpdatePrintedAttendanceTickets? data = (RequestUpdatePrintedAttendanceTickets)JsonConvert.DeserializeObject(request.Data, typeof(RequestUpdatePrintedAttendanceTickets));
                            // Same sequential, per-job update as the passport print loop, applied
                            // here to the attendance print state.
                            foreach(PassPrintJob job in data.Ids)
                            {
                                await Database.DBHelpers.SetAttendancePrintState(job.MessageId, job.PassportCount);
                            }
                            break;
                        }

                    case "RequestSaveAttendanceRecord_Update":
                        {
                            // Data is the raw comment text, not JSON, and the record is identified
                            // by the envelope's RelId. RelId must be a valid GUID, or Guid.Parse
                            // throws.
                            await Database.DBHelpers.UpdateFullEditEntryAttendanceComments(Guid.Parse(request.RelId), request.Data);
                            break;
                        }

                    case "RequestGetMemberSuggestions":
                        {
                            RequestGetMemberSuggestions? data = (RequestGetMemberSuggestions)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetMemberSuggestions));

                            // The unfiltered suggestion query runs only when all seven "without"
                            // flags are false. If any one is set, for example withoutPhoto alone,
                            // both the searchWith and searchWithout criteria go to the filtered
                            // query instead.
                            if (data.searchWithout.WithoutAttendance == false && data.searchWithout.WithoutMembership == false && data.searchWithout.WithoutParticipant == false && data.searchWithout.WithoutPayment == false && data.searchWithout.withoutPhoto == false && data.searchWithout.withoutPhysicalAptitude == false && data.searchWithout.withoutTheoreticalAptitude == false)
                            {
                                MemberSuggestions? suggestions = Database.DBHelpers.GetSuggestions(data.userGuidString);

                                // This break and the one after the else both leave the switch, so
                                // the two branches end the same way.
                                break;
                            }
                            else
                            {
                                MemberSuggestions? suggestions = Database.DBHelpers.GetSuggestionsWithSpecificFilter(data.searchWith, data.searchWithout);
                            }
                            break;
                        }

                    case "RequestGetSytarexTrends":
                        {
                            SytarexTrends trends = await Database.DBHelpers.GetAllCardTrends();

                            break;
                        }

                    case "RequestSaveAttendanceRecord":
                        {
                            try
                            {
                                // A shared converter flag picks the mode. When it is false, the
                                // whole record is saved together with its status and category
                                // JSON. When it is true, only the notes in recordjson are appended
                                // to the existing record.
                                if (Helpers.ConverterHelper.AppendNotes == false)
                                {
                                    RequestSaveAttendanceRecord? data = (RequestSaveAttendanceRecord)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveAttendanceRecord));

                                    string? resp = await Database.DBHelpers.saveAttendanceRecordToRepresentation(data.guid, data.recordjson, data.statusjson, data.categoryjson);

                                    break;
                                }
                                else
                                {
                                    RequestSaveAttendanceRecord data = (RequestSaveAttendanceRecord)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveAttendanceRecord));

                                    string? resp = await Database.DBHelpers.appendNotesToAttendanceRecordInRepresentation(data.guid, data.recordjson);

                                    break;
                                }
                            } catch(Exception ex)
                            {
                                // Every failure in this case is appended to
                                // AttendanceLogbookError.txt in app data. Messages starting with
                                // "msg:" in any letter case, such as "MSG: duplicate", are written
                                // as they are. Any other message gets a marker line in front of
                                // it.
                                try
                                {
                                    if (ex.Message.ToLower().StartsWith("msg:"))
                                    {
                                        File.AppendAllText(FileSystem.AppDataDirectory + "/AttendanceLogbookError.txt", ex.Message + "\n");
                                    }
                                    else
                                    {
                                        File.AppendAllText(FileSystem.AppDataDirectory + "/AttendanceLogbookError.txt", "Odd - error received but not thrown from try catch\n" + ex.Message + "\n");
                                    }
                                } catch(Exception exnc)
                                {
                                    // If the first append fails, one more append is tried with a
                                    // different marker. A failure here escapes to the outer catch.
                                    File.AppendAllText(FileSystem.AppDataDirectory + "/AttendanceLogbookError.txt", "Exception catching exception\n" + ex.Message + "\n");
                                }
                                // Returns straight from the handler, so a handled failure in this
                                // case sends no reply at all. Every path through this case ends in
                                // break or return, as C# requires.
                                return;
                            }
                           
                        }

                    case "RequestLoanWeaponByUserGuid":
                        {
                            RequestLoanWeaponByUserGuid? data = (RequestLoanWeaponByUserGuid)JsonConvert.DeserializeObject(request.Data, typeof(RequestLoanWeaponByUserGuid));
                            // Records a lending move from ReadyForLending to LentOut. The mutation
                            // number is 0, the administration user is the current user's full
                            // name, and both dates are DateTime.Now. The returned user is left
                            // empty, and the history row gets a fresh GUID.
                            SaveWeaponHandoutHistoryResponse? result = await DBHelpers.SaveWeaponHandoutHistory(Guid.Parse(data.UserGuid), Guid.Parse(data.WeaponLoanGuid), 0, Globals.CurrentUser.fullname, data.HandoutUser, data.Comments, DateTime.Now, string.Empty, DateTime.Now, string.Empty, data.Reference, WeaponLoanBookStatus.ReadyForLending, WeaponLoanBookStatus.LentOut, Guid.NewGuid(), true);
                            break;
                        }

                    case "RequestGetDashboardOverviews":
                        {
                            RequestGetDashboardOverviews? data = (RequestGetDashboardOverviews)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetDashboardOverviews));
                            // The dashboard query is keyed by both the weekday and the date from
                            // the request.
                            DashboardOverviews? obj = await DBHelpers.GetDashboardOverviews(data.Day, data.Date);
                            break;
                        }

                    case "RequestGetCurrentUserStatistics":
                        {
                            RequestGetCurrentUserStatistics data = (RequestGetCurrentUserStatistics)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetCurrentUserStatistics));
                            CurrentUserStatistics? obj = await DBHelpers.GetCurrentUserStatistics(data.userGuid, data.Day, data.Date);
                            break;
                        }

                    case "RequestGetActiveStatisticsForShooter":
                        {
                            RequestGetActiveStatisticsForShooter data = (RequestGetActiveStatisticsForShooter)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetActiveStatisticsForShooter));
                            ShooterStatistics? obj = null;

                            break;
                        }

                    case "RequestGetStatisticsForOveralls":
                        {
                            RequestGetStatisticsForOveralls data = (RequestGetStatisticsForOveralls)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetStatisticsForOveralls));
                            OverallStatistics? obj = await DBHelpers.GetStatisticsForOveralls();

                            break;
                        }

                    case "RequestGetHourlyStatisticsForDatePeriod":
                        {
                            RequestGetHourlyStatisticsForDatePeriod data = (RequestGetHourlyStatisticsForDatePeriod)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetHourlyStatisticsForDatePeriod));
                            // The hourly totals cover the span from FromDate to ToDate and are
                            // filtered by StatusType.
                            TotalHourlyAttendanceStatisticsForDatePeriod? obj = await DBHelpers.GetTotalHourlyAttendanceStatisticsForDatePeriod(data.FromDate, data.ToDate, data.StatusType);

                            break;
                        }

                    case "RequestGetDailyTotalStatistics":
                        {
                            RequestGetDailyTotalStatistics data = (RequestGetDailyTotalStatistics)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetDailyTotalStatistics));
                            TotalDailyAttendanceStatistics? obj = await DBHelpers.GetTotalAttendanceStatistics(data.DayOfWeek, data.Date);

                            break;
                        }

                    case "RequestSaveWeaponHandoutHistory":
                        {
                            RequestSaveWeaponHandoutHistory? data = (RequestSaveWeaponHandoutHistory)JsonConvert.DeserializeObject(request.Data, typeof(RequestSaveWeaponHandoutHistory));
                            // Unlike RequestInsertWeaponHandoutHistory, the states arrive already
                            // typed on data.item, so no Enum.Parse step can fail here.
                            SaveWeaponHandoutHistoryResponse? result = await DBHelpers.SaveWeaponHandoutHistory(data.item.UserGuid, data.item.WeaponLoanGuid, data.item.HandoutMutation, data.item.AdministrationUser, data.item.HandoutUser, data.item.Comments, data.item.HandoutByDate, data.item.ReturnedUser, data.item.ReturnedByDate, string.Empty, data.item.Reference, data.item.PreviousState, data.item.NewState, data.item.Guid, true);

                            break;
                        }

                    case "RequestLoanFirearm":
                        {
                            RequestLoanFirearm data = (RequestLoanFirearm)JsonConvert.DeserializeObject(request.Data, typeof(RequestLoanFirearm));
                            // The same fixed lending move as RequestLoanWeaponByUserGuid, except
                            // that the comments are always empty here.
                            SaveWeaponHandoutHistoryResponse? result = await DBHelpers.SaveWeaponHandoutHistory(Guid.Parse(data.UserGuid), Guid.Parse(data.WeaponLoanGuid), 0, Globals.CurrentUser.fullname, data.HandoutUser, string.Empty, DateTime.Now, string.Empty, DateTime.Now, string.Empty, data.Reference, WeaponLoanBookStatus.ReadyForLending, WeaponLoanBookStatus.LentOut, Guid.NewGuid(), true);

                            break;
                        }

                    case "RequestGetWeaponLoansByUserGuid":
                        {
                            RequestGetWeaponLoansByUserGuid? data = (RequestGetWeaponLoansByUserGuid)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWeaponLoansByUserGuid));
                            // The task's Result is read synchronously on the next line, which
                            // blocks this handler until the query finishes. A failure surfaces as
                            // an AggregateException, so the outer catch reports the aggregate's
                            // message rather than the inner one.
                            Task<List<WeaponLoanWaitingsquare>> userRes = DBHelpers.GetWeaponLoansByUserGuid(data.Page, data.PageSize, Guid.Parse(data.UserGuid));
                            WeaponLoansByUserGuidResponse? obj = new WeaponLoansByUserGuidResponse { WeaponLoans = userRes.Result };

                            break;
                        }

                    case "RequestGetWeaponLoansCount":
                        {
                            RequestGetWeaponLoansCount? data = (RequestGetWeaponLoansCount)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWeaponLoansCount));
                            // The count query is started but not awaited, so this case breaks
                            // without waiting for it to finish.
                            Task<int> userRes = DBHelpers.GetWeaponLoansCount(data.Status);

                            break;
                        }

                    case "RequestGetWeaponLoanWaitingForHandoutCount":
                        {
                            RequestGetWeaponLoanWaitingForHandoutCount? data = (RequestGetWeaponLoanWaitingForHandoutCount)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWeaponLoanWaitingForHandoutCount));
                            Task<int> userRes = DBHelpers.GetWeaponLoanWaitingForHandoutCount(data.startDate);

                            break;
                        }

                    case "RequestGetWeaponLoansToday":
                        {
                            RequestGetWeaponLoansToday? data = (RequestGetWeaponLoansToday)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWeaponLoansToday));
                            // This helper is called synchronously. The user GUID string must
                            // parse, or Guid.Parse throws before the query runs.
                            WeaponLoanCountsModels? userRes = DBHelpers.GetWeaponLoansToday(data.startdate, Guid.Parse(data.userGuidString));

                            break;
                        }

                    case "RequestGetBlockedWeaponLoans":
                        {
                            RequestGetBlockedWeaponLoans? data = (RequestGetBlockedWeaponLoans)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetBlockedWeaponLoans));
                            // Blocks on Result in the same way as the paged loan queries, with the
                            // same AggregateException wrapping on failure.
                            Task<List<WeaponLoanWaitingsquare>> userRes = DBHelpers.GetBlockedWeaponLoans(data.startDate);
                            BlockedWeaponLoansResponse obj = new BlockedWeaponLoansResponse { BlockedWeaponLoans = userRes.Result };

                            break;
                        }

                    case "RequestGetWaitingWeaponLoans":
                        {
                            RequestGetWaitingWeaponLoans? data = (RequestGetWaitingWeaponLoans)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWaitingWeaponLoans));
                            Task<List<WeaponLoanWaitingsquare>> userRes = DBHelpers.GetWaitingWeaponLoans(data.page, data.pageSize);
                            WeaponLoansListResponse? obj = new WeaponLoansListResponse { WeaponLoans = userRes.Result };

                            break;
                        }

                    case "RequestGetWeaponLoans":
                        {
                            RequestGetWeaponLoans? data = (RequestGetWeaponLoans)JsonConvert.DeserializeObject(request.Data, typeof(RequestGetWeaponLoans));
                            Task<List<WeaponLoanWaitingsquare>> userRes = DBHelpers.GetWeaponLoans(data.status, data.page, data.pageSize);
                            WeaponLoansListResponse? obj = new WeaponLoansListResponse { WeaponLoans = userRes.Result };

                            break;
                        }

                    case "RequestGetNamenlijstSymevio":
                        {
                            // Any previous PDF at this fixed path is deleted first. A file found
                            // there afterwards must therefore come from this run, not from an
                            // earlier one.
                            string filePath = FileSystem.AppDataDirectory + "/SYMEVIO_Namenlijst.pdf";

                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                            // Awaited, so the file exists, if generation succeeds, before the case
                            // ends. The installation name is passed for the document.
                            await Database.Printing.Shooter.namenlijst_Symevio(filePath, InstallationName.Value);

                            break;
                        }

                

                    case "RequestPrintBetaalbewijs":
                        {
                            RequestPrintBetaalbewijs? data = (RequestPrintBetaalbewijs)JsonConvert.DeserializeObject(request.Data, typeof(RequestPrintBetaalbewijs));

                            // Repackages the resp and call parts into the same RequestLogPayment
                            // shape that the payment log request uses, so the printing helper
                            // takes one input type.
                            RequestLogPayment? requestBetaling = new RequestLogPayment() { resp = data.resp, call = data.call };
                            await Database.Printing.Shooter.betaalbewijs(requestBetaling);

                            break;
                        }

                    case "RequestGetFirearmsListsSymevio":
                        {
                            string filePath = FileSystem.AppDataDirectory + "/PDF_Lijst_Wapens_Gebruik.pdf";

                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                            // Same delete-then-generate order as the name list, here with an empty
                            // second argument.
                            await Database.Printing.Shooter.wapenlijst_Symevio(filePath, "");

                            break;
                        }

                    case "RequestGetMessageFromNotificationCenter":
                        {
                            NotifyAdminNotificationCenter data = (NotifyAdminNotificationCenter)JsonConvert.DeserializeObject(request.Data, typeof(NotifyAdminNotificationCenter));

                            break;
                        }

                    case "RequestSaveAttendanceStatusType":
                        {
                            AttendanceStatusType data = (AttendanceStatusType)JsonConvert.DeserializeObject(request.Data, typeof(AttendanceStatusType));
                            // The returned saved object is not used below. The confirmation text
                            // is built from the incoming data's RowGuid and LastChangeDate.
                            AttendanceStatusType saved = await Database.DBHelpers.SaveAttendanceStatusType(data);

                            // LastChangeDate is formatted as eight digits: year, month, then day.
                            // This reply's Data is plain text, not JSON.
                            string resStatusType = "Succesfully updated / added: " + data.RowGuid.ToString() + " ( change date: " + data.LastChangeDate.ToString("yyyyMMdd") + ")";
                            // This reply uses the constructor that takes the engine's
                            // CommunicationsPassword, unlike the Sand and enforce-upload replies
                            // above.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = resStatusType
                            }), "Response_" + request.Request);
                            break;
                        }

                    case "RequestSendGunCageDisplayAlertMessage":
                        {
                            RequestSendGunCageDisplayAlertMessage data = (RequestSendGunCageDisplayAlertMessage)JsonConvert.DeserializeObject(request.Data, typeof(RequestSendGunCageDisplayAlertMessage));
                            // Storing the alert and forwarding it both run in the background and
                            // are not awaited. The reply below is sent right away, whatever their
                            // outcome, and their failures never reach the outer catch.
                            _ = Task.Run(async () => Helpers.TaskExtensions.Forget(Database.DBHelpers.AddRecordToAlertMessageTable(data)));

                            _ = Task.Run(() => App.Engine.ForwardGCDAlertMessage(data));

                            // The confirmation echoes the raw request payload text back to the
                            // client.
                            string res3 = "Succesfully updated forwarded to GunCageDisplay alert message: " + request.Data;
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = res3
                            }), "Response_" + request.Request);
                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                // Parses rawMessage again, because the request variable from the try block is out
                // of scope here. Invalid JSON makes this parse throw as well.
                ClientServerRequest request = (ClientServerRequest)JsonConvert.DeserializeObject(rawMessage, typeof(ClientServerRequest));
                TraceHandler.Trace("Exception OnReceivedMessage - Websockets processsing: " + ex.Message);

                // The error reply is an anonymous object with a lower-case "request" field and a
                // "Response" field, not the usual response envelope. Send is called here without a
                // tag. The inner exception part is empty when there is none, through the
                // null-conditional access.
                Send(JsonConvert.SerializeObject(new { request = "Response_" + request.Request, Response = "Exception: " + ex.Message + " - inner exception: " + ex.InnerException?.Message + " - call stack: " + ex.StackTrace }));
            }

        }

    }
}
