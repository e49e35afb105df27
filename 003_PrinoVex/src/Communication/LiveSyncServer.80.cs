/*
 * Handles one decoded live-sync request from a connected client. The request type string picks a
 * case, the JSON in the request data is deserialized into the matching model, and that model is
 * saved through the shared engine's database or one of its services. The save result is then sent
 * back, encrypted with the communications password, on a channel named after the request. Every
 * reply echoes the request identifier so the client can pair it with its own call. One case mails
 * a PDF to the address from the client's connect data, another overwrites the shared server
 * settings in place and persists them, any exception produces a Failed reply, and an unrecognised
 * type gets no reply.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Resources.Languages;
using PrinoVex.Services;
using EASendMail;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    
        
        /// <summary>
        /// The returned Task completes once the reply has been sent, and it never rethrows because
        /// every exception is caught below. requestData is read only by the PDF case, where it
        /// supplies the recipient address.
        /// </summary>
        public async Task SendRequestResponse(ClientServerRequest request, RequestLiveSyncClientConnect requestData)
        {
            // The try covers deserialization as well as saving. Malformed JSON, a null Data
            // (ToString on null throws) or a failing save all end in the catch and a Failed reply
            // instead of reaching the caller.
            try
            {
                // Matching is ordinal and case-sensitive, as for any C# string switch, so
                // userTag_Update would fall to the default case.
                switch (request.RequestType)
                {
                    case "UserTag_Update":
                        {
                            // Only this case and Setting_Update pass the engine's shared
                            // jsonSetting to the deserializer. Every other case uses Newtonsoft's
                            // defaults, so converters or options held in jsonSetting do not apply
                            // to them.
                            var item = JsonConvert.DeserializeObject<UserTags>(request.Data.ToString(), App.Engine.jsonSetting);
                            var resultAdd = await App.Engine.Database.SaveUserTag(item, true);

                            // The reply is built with the communications password and sent under
                            // the name Response_ plus the request id, so a request id abc answers
                            // on Response_abc. The same pattern closes every case below.
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = resultAdd }, "Response_" + request.Request);
                            break;
                        }
                    case "UserSettings_Update":
                        {
                            // Deserialized with Newtonsoft's default settings, unlike
                            // UserTag_Update just above.
                            var item = JsonConvert.DeserializeObject<UserSettings>(request.Data.ToString());
                            var resultAdd = await App.Engine.Database.SaveUserSettings(item, true);

                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = resultAdd }, "Response_" + request.Request);
                            break;
                        }
                    case "SendPDFFile":
                        {
                            var item = JsonConvert.DeserializeObject<PdfResult>(request.Data.ToString());
                            // Path.GetExtension returns the last extension including its dot, and
                            // the comparison ignores case. report.PDF passes, while report.pdf.txt
                            // and a path with no extension fail. The throw reaches the catch, so
                            // the client receives Failed and no mail is built or sent.
                            if (!string.Equals(Path.GetExtension(item.FilePath), ".pdf", StringComparison.OrdinalIgnoreCase))
                                throw new InvalidOperationException("Only PDF files can be sent.");

                            // The mail, server and client objects are created for this request
                            // alone and are not shared with other requests.
                            var email = new SmtpMail("TryIt");
                            var server = new SmtpServer("smtp.office365.com");
                            var smtp = new SmtpClient();

                            // The sender address and the SMTP login below both come from
                            // WeaponEmail. Changing that setting through ServerSetting_Update
                            // therefore changes both at once for later sends.
                            email.From = App.Engine.Settings.WeaponEmail;
                            // The recipient is the address the client supplied when it connected,
                            // not anything carried in this request's data.
                            email.To.Add(requestData.Email);
                            email.Subject = AppResources.Email_Weapon_Background;
                            // FilePath is handed to the attachment in this process, so it names a
                            // file on this machine rather than on the client.
                            email.Attachments.Add(new EASendMail.Attachment(item.FilePath));

                            // Port 587 with STARTTLS means the connection opens in plain text and
                            // is upgraded to TLS before the login is sent.
                            server.Port = 587;
                            server.ConnectType = SmtpConnectType.ConnectSTARTTLS;
                            server.User = App.Engine.Settings.WeaponEmail;
                            server.Password = App.Engine.Settings.WeaponPassword;

                            // SendMail is not awaited, so this async method holds its thread until
                            // the server accepts or rejects the mail. A rejection or connection
                            // failure throws and produces Failed.
                            smtp.SendMail(server, email);

                            // Success is sent only after SendMail has returned without throwing.
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Success" }, "Response_" + request.Request);
                            break;
                        }
                    case "Setting_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Setting>(request.Data.ToString(), App.Engine.jsonSetting);
                            // SaveSetting takes a single Setting record. The server-wide settings
                            // object is handled separately by ServerSetting_Update.
                            var resultAdd = await App.Engine.Database.SaveSetting(item);

                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = resultAdd }, "Response_" + request.Request);
                            break;
                        }
                    case "ServerSetting_Update":
                        {
                            // The incoming object is not saved directly. Its values are copied
                            // onto the shared App.Engine.Settings instance, so every part of the
                            // engine reading that instance sees the new values immediately, before
                            // anything is persisted.
                            var item = JsonConvert.DeserializeObject<ServerSettings>(request.Data.ToString());

                            // ColorRank is replaced first, so the loop below looks each rank up in
                            // the collection just assigned.
                            App.Engine.Settings.ColorRank = item.ColorRank;
                            // Each incoming rank's Color is written to NewColor on the entry with
                            // the same Id, and First takes the earliest match when Ids repeat.
                            // First throws InvalidOperationException if nothing matches, ending in
                            // Failed after the collection has already been replaced. A null
                            // ColorRank in the request makes the foreach throw in the same way.
                            foreach (var rank in item.ColorRank)
                                App.Engine.Settings.ColorRank.First(x => x.Id == rank.Id).NewColor = rank.Color;

                            // From here each property is copied one by one. A property added to
                            // the settings model is therefore not synchronised until a matching
                            // line is added to this block.
                            App.Engine.Settings.GoldPerMemberID = item.GoldPerMemberID;
                            App.Engine.Settings.CaliberWeaponUsageRequired = item.CaliberWeaponUsageRequired;
                            App.Engine.Settings.WeaponRegistrationLawUploadFee = item.WeaponRegistrationLawUploadFee;
                            App.Engine.Settings.GoldRedemptionOnePassRound = item.GoldRedemptionOnePassRound;
                            App.Engine.Settings.DiscountPermittedAbove = item.DiscountPermittedAbove;
                            App.Engine.Settings.WarnWhenAppValue = item.WarnWhenAppValue;
                            App.Engine.Settings.MaximumStatusQuo = item.MaximumStatusQuo;
                            App.Engine.Settings.BinnenSportBaan = item.BinnenSportBaan;
                            App.Engine.Settings.CafetariaColor = item.CafetariaColor;
                            // WeaponEmail and WeaponPassword are the credentials the SendPDFFile
                            // case uses as sender and SMTP login.
                            App.Engine.Settings.WeaponEmail = item.WeaponEmail;
                            App.Engine.Settings.WeaponPassword = item.WeaponPassword;
                            App.Engine.Settings.WeaponPIN = item.WeaponPIN;
                            App.Engine.Settings.FAIRName = item.FAIRName;
                            App.Engine.Settings.WeaponLocation = item.WeaponLocation;
                            App.Engine.Settings.SignatureFunction = item.SignatureFunction;
                            App.Engine.Settings.TheRecalculation = item.TheRecalculation;
                            App.Engine.Settings.HardwareIp = item.HardwareIp;
                            App.Engine.Settings.C37A = item.C37A;
                            App.Engine.Settings.ClubAmbition = item.ClubAmbition;
                            App.Engine.Settings.County = item.County;

                            App.Engine.Settings.Name = item.Name;
                            App.Engine.Settings.EmailIncome = item.EmailIncome;
                            App.Engine.Settings.EmailIncomePassword = item.EmailIncomePassword;
                            App.Engine.Settings.EmailPostLocation = item.EmailPostLocation;
                            App.Engine.Settings.EmailPostLocationPassword = item.EmailPostLocationPassword;
                            App.Engine.Settings.EmailAdministration = item.EmailAdministration;
                            App.Engine.Settings.EmailAdministrationPassword = item.EmailAdministrationPassword;
                            // LastActivity is taken from the request as well, so the server's
                            // value becomes whatever the sending client had.
                            App.Engine.Settings.LastActivity = item.LastActivity;

                            App.Engine.Settings.Street = item.Street;
                            App.Engine.Settings.StreetNumber = item.StreetNumber;
                            App.Engine.Settings.Addition = item.Addition;
                            App.Engine.Settings.PostalCode = item.PostalCode;
                            App.Engine.Settings.Location = item.Location;
                            App.Engine.Settings.Country = item.Country;

                            App.Engine.Settings.IBAN = item.IBAN;
                            App.Engine.Settings.BIC = item.BIC;
                            App.Engine.Settings.BankAccount = item.BankAccount;

                            App.Engine.Settings.PhoneNumber = item.PhoneNumber;
                            App.Engine.Settings.MobileNumber = item.MobileNumber;
                            App.Engine.Settings.CompanyRegistration = item.CompanyRegistration;
                            App.Engine.Settings.TaxNumber = item.TaxNumber;

                            // The magazine layout sizes and margins are copied exactly as given,
                            // and no range or sign is checked here.
                            App.Engine.Settings.MagazineHeight = item.MagazineHeight;
                            App.Engine.Settings.MagazineWidth = item.MagazineWidth;
                            App.Engine.Settings.MagazineMarginTop = item.MagazineMarginTop;
                            App.Engine.Settings.MagazineMarginBottom = item.MagazineMarginBottom;
                            App.Engine.Settings.MagazineMarginLeft = item.MagazineMarginLeft;
                            App.Engine.Settings.MagazineMarginRight = item.MagazineMarginRight;
                            App.Engine.Settings.PatronHulsMass = item.PatronHulsMass;
                            App.Engine.Settings.PatronHulsSize = item.PatronHulsSize;
                            App.Engine.Settings.MagazineWithoutMark = item.MagazineWithoutMark;

                            App.Engine.Settings.DefaultPrinter = item.DefaultPrinter;
                            App.Engine.Settings.DefaultLandscapePrinter = item.DefaultLandscapePrinter;
                            App.Engine.Settings.BPACCassaWeb = item.BPACCassaWeb;
                            App.Engine.Settings.BPACTarget = item.BPACTarget;
                            App.Engine.Settings.ZilverenBaardje = item.ZilverenBaardje;
                            App.Engine.Settings.DefaultLandscapePrinter = item.DefaultLandscapePrinter;

                            App.Engine.Settings.Password = item.Password;
                            App.Engine.Settings.WebcamId = item.WebcamId;

                            App.Engine.Settings.Reminder = item.Reminder;
                            App.Engine.Settings.FeedbackReminder = item.FeedbackReminder;
                            App.Engine.Settings.RequestReminder = item.RequestReminder;
                            App.Engine.Settings.FeedbackQuery = item.FeedbackQuery;

                        // BitPay has to be copied before the token check below, because that check
                        // reads the newly assigned value.
                        App.Engine.Settings.BitPaySecret = item.BitPaySecret;
                            App.Engine.Settings.BitPay = item.BitPay;

                            App.Engine.Settings.MollieKiosk = item.MollieKiosk;
                            App.Engine.Settings.MollieKioskStatus = item.MollieKioskStatus;

                            // These flags are only stored here. Nothing in this method starts or
                            // stops peer-to-peer or live-sync connections when they change.
                            App.Engine.Settings.EnablePeerToPeer = item.EnablePeerToPeer;
                            App.Engine.Settings.EnableLiveSync = item.EnableLiveSync;
                            App.Engine.Settings.EnableP2PIPV6 = item.EnableP2PIPV6;

                        // Tokens go through the BitPay client only when the incoming token is not
                        // Guid.Empty, so an empty Guid skips the call entirely. This runs before
                        // SaveSettings. If it throws, the in-memory settings are already changed
                        // but not persisted, and the client gets Failed.
                        if (App.Engine.Settings.BitPay.Token != Guid.Empty)
                            await App.Engine.BitPayClient.SaveTokens(App.Engine.Settings.BitPay);

                            // The whole shared Settings object is persisted, including every value
                            // copied above, and the result of that save is what the client
                            // receives.
                            var resultAdd = await App.Engine.Database.SaveSettings(App.Engine.Settings);

                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = resultAdd }, "Response_" + request.Request);
                            break;
                        }
                    case "Shooter_Update":
                        {
                            var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data.ToString());
                            // The remaining Update cases repeat one pattern: deserialize with
                            // default settings, save, and reply with whatever the save returned.
                            // The client therefore sees the save's own result value rather than a
                            // fixed Success string.
                            var result = await App.Engine.Database.SaveShooter(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "ShooterRegistration_Update":
                        {
                            var item = JsonConvert.DeserializeObject<ShooterRegistration>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveShooterRegistration(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Attendance_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Attendance>(request.Data.ToString());
                            // Attendance is saved through AttendanceService rather than the
                            // database directly, so whatever that service does around the save
                            // applies to synced records too.
                            var result = await App.Engine.AttendanceService.Save(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "WeaponCategory_Update":
                        {
                            var item = JsonConvert.DeserializeObject<WeaponCategory>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveWeaponCategory(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Caliber_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Caliber>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveCaliber(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Weapon_Update":
                        {
                            // The payload is deserialized as SaveWeaponResponse, the type
                            // WeaponService.SaveWeapon takes, not as a bare weapon model.
                            var item = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data.ToString());
                            var result = await App.Engine.WeaponService.SaveWeapon(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "AmmunitionCategories_Update":
                        {
                            var item = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveAmmunitionCategory(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Ammunition_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Ammunition>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveAmmunition(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Target_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Target>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveTarget(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }

                    // This is the only delete handler here, and it undoes a sale's effects beyond
                    // the history row itself.
                    case "SalesDataHistory_Delete":
                        {
                            // Deletion runs in a fixed order: the history record first, then the
                            // member's sales summary, then each wallet transaction the record
                            // carries.
                            var item = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data.ToString());
                            var result = await App.Engine.Database.DeleteSalesDataHistory(item);
                            // The summary is removed by MemberId, so it is cleared for that member
                            // even when the history carries no wallet transactions.
                            await App.Engine.Database.RemoveSalesSummary(item.MemberId);

                            // WalletTransactionHistory must be non-null, or the foreach throws
                            // after the record and summary are already gone. The client then gets
                            // Failed while those two deletions stay done.
                            foreach (var transaction in item.WalletTransactionHistory)
                            {
                                // A transaction sent without a wallet id is resolved to its
                                // member's wallet, looked up by MemberId. For example, a
                                // transaction with WalletId Guid.Empty and MemberId m is removed
                                // from GetUser(m).WalletId.
                                if (transaction.WalletId == Guid.Empty){
                                    // GetUser is called without await here, unlike the awaited
                                    // calls around it. The explicit cast needs MemberId to hold a
                                    // value for the lookup to run.
                                    var user = App.Engine.Database.GetUser((Guid)transaction.MemberId);
                                    transaction.WalletId = user.WalletId;
                                }
                                // Transactions are removed one at a time, each awaited before the
                                // next. An exception on one leaves the earlier ones removed and
                                // the later ones untouched.
                                await App.Engine.WalletService.Remove(transaction.WalletId, transaction.MemberId, transaction.Amount, transaction.OrderId);
                            }
                            // The reply carries only the result of DeleteSalesDataHistory. The
                            // summary and wallet steps report back nothing beyond finishing or
                            // throwing.
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }

                    case "AttendanceHistory_Update":
                        {
                            var item = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveAttendanceHistory(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "CaliberTypes_Update":
                        {
                            var item = JsonConvert.DeserializeObject<CaliberTypes>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveCaliberTypes(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "WeaponTypes_Update":
                        {
                            var item = JsonConvert.DeserializeObject<WeaponTypes>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveWeaponTypes(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "AttendanceStatusType_Update":
                        {
                            var item = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveAttendanceStatusType(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "MemberCategories_Update":
                        {
                            var item = JsonConvert.DeserializeObject<MemberCategories>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveMemberCategories(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "UserRoles_Update":
                        {
                            var item = JsonConvert.DeserializeObject<UserRoles>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveUserRoles(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "CanteenItem_Update":
                        {
                            var item = JsonConvert.DeserializeObject<CanteenItems>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveCanteenItem(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "Wallet_Update":
                        {
                            var item = JsonConvert.DeserializeObject<Wallet>(request.Data.ToString());
                            // Wallets are saved through WalletService, the same service the delete
                            // case above uses to remove transactions.
                            var result = await App.Engine.WalletService.Save(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "IntroduceeRegister_Update":
                        {
                            var item = JsonConvert.DeserializeObject<IntroduceeRegister>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveIntroduceeRegister(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    // Both request types share one handler: either name deserializes the same
                    // response type and saves it through WeaponHandoutHistoryService.
                    case "SaveWeaponHandoutHistoryResponse_Item":
                    case "SaveWeaponHandoutHistoryResponse_Update":
                        {
                            var item = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data.ToString());
                            var result = await App.Engine.WeaponHandoutHistoryService.SaveWeaponHandoutHistoryResponse(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "SytarexTypes_Update":
                        {
                            var item = JsonConvert.DeserializeObject<SytarexTypes>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveSytarexTypes(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "SytarexResults_Update":
                        {
                            var item = JsonConvert.DeserializeObject<SytarexResults>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveSytarexResults(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "SytarexCards_Update":
                        {
                            var item = JsonConvert.DeserializeObject<SytarexCards>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveSytarexCards(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    case "UserTagTypes_Update":
                        {
                            var item = JsonConvert.DeserializeObject<UserTagTypes>(request.Data.ToString());
                            var result = await App.Engine.Database.SaveUserTagType(item);
                            SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = result }, "Response_" + request.Request);
                            break;
                        }
                    // An unknown request type sends no reply at all, so a client waiting on
                    // Response_ plus its id for such a request receives nothing.
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                // The failure reply uses the same id and channel as a success, carrying the fixed
                // text Failed instead of a result.
                SendCommunicationsPasswordEncypted(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }, "Response_" + request.Request);
                // Logging happens after the reply, so the exception is recorded here even though
                // the caller of this method never sees it.
                Support.LogException(exc);
            }
        }
}
