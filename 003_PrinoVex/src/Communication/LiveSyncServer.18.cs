/*
 * Handles one JSON request from a remote client and sends the result back, mostly by reading or
 * saving records through App.Engine.Database. OnClientDataReceived decodes the received bytes,
 * picks a branch by the request name, and wraps each result in a ClientServerRequestResponse whose
 * RequestID is "Response_" followed by the request name exactly as the client sent it. Most
 * branches answer only through SendToClient, while some save branches push their reply to every
 * entry in selectedClients, and a few also notify App.Engine.MessageQueue. The UserSave property
 * is the only state this file writes outside the handler, and each "getuserrole" request replaces
 * it. Any failure is caught in one place, which logs it, answers "Failed" when possible and
 * disconnects the sender on socket errors.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Extensions;
using PrinoVex.Interface;
using PrinoVex.Models;
using PrinoVex.Modules;
using EASendMail;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication
{
    #pragma warning disable CA1416, CA1422
    
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Holds the user object built by the most recent "getuserrole" request, so its contents
        /// reflect only that request and are replaced by the next one.
        /// </summary>
        private IUserSave UserSave { get; set; }

        /// <summary>
        /// Event handler for incoming client data; as an async void method it returns to the event
        /// source at its first await, and later exceptions are handled only by its own catch block.
        /// </summary>
        private async void OnClientDataReceived(object? sender, BRIVEVIOEventArgs e)
        {
            // Does nothing, and sends no reply, while the server is disposing or disposed, or when
            // Config or CommunicationManager has not been set.
            if (!IsDisposing && !IsDisposed && Config != null && CommunicationManager != null)
            {
                // Declared outside the try block so the catch block can still see the request name
                // and send a "Failed" reply for it.
                ClientServerRequest? ClientRequest = null;
                try
                {
                    var ClientIPAddress = e.EventData;
                    // The whole byte array is decoded as UTF-8 and parsed as one JSON request;
                    // text that is not valid JSON throws, and the catch block logs it without
                    // replying because ClientRequest is still null.
                    var dataString = Encoding.UTF8.GetString(e.Data, 0, e.Data.Length);
                    ClientRequest = JsonConvert.DeserializeObject<ClientServerRequest>(dataString);

                    // A payload that parses to JSON null ends the handler without any reply.
                    if (ClientRequest == null)
                        return;

                    // Request names are compared in lower case, so "GetCalibers" and "getcalibers"
                    // take the same branch, while the reply id keeps the client's casing, giving
                    // "Response_GetCalibers". A name that matches no case falls through the switch
                    // and gets no reply.
                    switch (ClientRequest.Request.ToLower())
                    {
                        case "getweaponclasses":
                        {
                            // Guid.Empty is passed as the id argument here and in most of the read
                            // branches below.
                            WeaponCategory? wc = await App.Engine.Database.GetWeaponCategory(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = wc
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getcalibers":
                        {
                            List<Caliber>? cals = await App.Engine.Database.GetCaliber(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = cals
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveweapon":
                        {
                            // The reply carries the SaveWeaponResponse from the database save
                            // rather than a reloaded list.
                            SaveWeaponResponse isSave = await App.Engine.Database.Save<Models.Weapon, SaveWeaponResponse>(ClientRequest.Data);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = isSave
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getammunitioncategories":
                        {
                            var result = await App.Engine.Database.Get<AmmunitionCategories>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveammunitioncategories":
                        {
                            // The save result is a bool, and it is sent to every client in
                            // selectedClients instead of through SendToClient.
                            bool isSave = await App.Engine.Database.Save<AmmunitionCategories>(ClientRequest.Data);
                            foreach (var Client in selectedClients)
                                Client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = $"Response_{ClientRequest.Request}", Data = isSave
                                }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveammunition":
                        {
                            // The request data is saved first and then passed to
                            // MessageQueue.AmmunitionUpdated, so listeners are told only after the
                            // save has finished.
                            Ammunition? app = ClientRequest.Data;
                            await App.Engine.Database.Save<Ammunition>(app);
                            App.Engine.MessageQueue.AmmunitionUpdated(app);

                            // After saving, the reply is the freshly read ammunition list, not
                            // just the saved record.
                            var result = await App.Engine.Database.Get<Ammunition>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getammunition":
                        {
                            var result = await App.Engine.Database.Get<Ammunition>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "gettargets":
                        {
                            var result = await App.Engine.Database.Get<Target>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "savetarget":
                        {
                            // Same pattern as the ammunition save: store the target, then reply
                            // with the reloaded target list.
                            Target? crc = ClientRequest.Data;
                            await App.Engine.Database.Save<Target>(crc);

                            var result = await App.Engine.Database.Get<Target>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getdevicesclaims":
                        {
                            // GetDeviceClaims is synchronous, and its list is wrapped in a
                            // ClientDevices object before it is sent.
                            List<CommunicationClaim> getDeviceClaims = App.Engine.Database.GetDeviceClaims();

                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = new ClientDevices(){Devices = getDeviceClaims}
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getdefaultreader":
                        {
                            // The reply text comes from the license type. With no license data it
                            // is "". If the name of the type does not contain "NFC" it is also "".
                            // LicenseType.NFC itself gives "NFC", and any other type whose name
                            // contains "NFC" gives the string form of AmmapToNFCLicenseType().
                            var out2 = App.Engine.LicenceManager.LicenseTableData == null
                                ? ""
                                : App.Engine.LicenceManager.LicenseTableData.Type.ToString().Contains("NFC")
                                    ? App.Engine.LicenceManager.LicenseTableData.Type == LicenseType.NFC
                                        ? "NFC"
                                        : $"{App.Engine.LicenceManager.LicenseTableData.Type.AmmapToNFCLicenseType()}"
                                    : "";

                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = out2
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getwalletaddhistory":
                        {
                            // If Get returns null, the foreach below throws, and the catch block
                            // turns that into a "Failed" reply.
                            List<WalletTransactionHistory>? wth = await App.Engine.Database.Get<WalletTransactionHistory>(Guid.Empty);

                            // Sets a style id on each history entry from its WalletAddType before
                            // sending. Refund entries get an empty id, and WalletAddType values
                            // not listed keep whatever StyleID they already had.
                            foreach (WalletTransactionHistory doc in wth)
                                switch (doc.WalletAddType)
                                {
                                    case WalletAddType.Normal: doc.Style.StyleID = "Valid_Active"; break;
                                    case WalletAddType.RefundCreated: case WalletAddType.RefundProcessed: doc.Style.StyleID = ""; break;
                                    case WalletAddType.WarningSent: doc.Style.StyleID = "Valid_Warning_Send"; break;
                                    case WalletAddType.PaymentReminderSend: doc.Style.StyleID = "Valid_PaymentReminder_Send"; break;
                                }

                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = wth
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getcanteenstockhistory":
                        {
                            // Read-only branches from here on follow one pattern: read a list or
                            // value, wrap it, and reply to the sender.
                            var canteenStockHistory = await App.Engine.Database.Get<CanteenStockHistory>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}",
                                Data = canteenStockHistory
                            }),$"Response_{ClientRequest.Request}");
                            
                            break;
                        }
                        case "getcanteensales":
                        {
                            List<SalesDataHistory> soph = await App.Engine.Database.Get<SalesDataHistory>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = soph
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getattendancehistory":
                        {
                            // Attendance history has its own database method, but it is called
                            // with the same Guid.Empty argument as the generic reads.
                            var atth = await App.Engine.Database.GetAttendanceHistory(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}",
                                Data = atth
                            }),$"Response_{ClientRequest.Request}");
                            
                            break;
                        }
                        case "getcaliberlabel":
                        {
                            // GetCaliberTypes, GetWeaponTypes and GetAttendanceStatusTypes are
                            // synchronous database calls, so these branches do not await.
                            List<CaliberTypes> answer = App.Engine.Database.GetCaliberTypes();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getcaliberoptions":
                        {
                            var res = App.Engine.Database.GetWeaponTypes();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = res
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getstatusoptions":
                        {
                            List<AttendanceStatusType> answer = App.Engine.Database.GetAttendanceStatusTypes();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getshooterdata":
                        {
                            // The request data must be a GUID string; Guid.Parse throws
                            // FormatException otherwise, and the catch block replies "Failed".
                            var id = Guid.Parse(ClientRequest.Data);
                            ShooterDataModel? answer = await App.Engine.Database.GetShooter(id);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getshooteroscdata":
                        {
                            // The request data is JSON for DatabaseTableRequestOptions, whose
                            // Offset, ChunkSize and TotalCount are passed on unchanged to select
                            // one chunk of shooters.
                            var options = JsonConvert.DeserializeObject<DatabaseTableRequestOptions>(ClientRequest.Data);
                            ShooterDataModels? answer = await App.Engine.Database.GetShooterOffsetChunk(options.Offset, options.ChunkSize, options.TotalCount);
                            
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");
                            
                            break;
                        }
                        case "getmembercategories":
                        {
                            List<MemberCategories>? row = await App.Engine.Database.Get<MemberCategories>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = row
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getuserrolelist":
                        {
                            // Enum.GetValues returns every defined UserRoles member as an array,
                            // so the reply lists all roles whatever the current user is.
                            var answer = Enum.GetValues<UserRoles>();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getuserrole":
                        {
                            // The user data arrives as JSON and is copied into a new User so that
                            // RoleManager.UserRole can work on an IUserSave.
                            var userData = JsonConvert.DeserializeObject<UserData>(ClientRequest.Data);
                            UserSave = new User();

                            // Every writable property declared on the runtime type of userData is
                            // copied by reflection onto UserSave; read-only properties are
                            // skipped.
                            foreach (var propertyInfo in userData.GetType().GetProperties())
                                if (propertyInfo.CanWrite)
                                    propertyInfo.SetValue(UserSave, propertyInfo.GetValue(userData, null), null);

                            // The role is worked out from the copied object, and only the
                            // resulting UserRoles value is sent back.
                            UserRoles Role = App.Engine.LicenceManager.RoleManager.UserRole(UserSave);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = Role
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveshooter":
                        {
                            // The shooter's UpdateDate is stamped with the local time before
                            // anything is saved.
                            ShooterDataModel shooter = ClientRequest.Data;
                            shooter.UpdateDate = DateTime.Now;

                            // A wallet is built from the shooter's id and balance. Its name joins
                            // "Wallet_", the first name, preposition, last name and the birthdate
                            // in long date format ("D") with underscores, so the name text depends
                            // on the server's culture.
                            var wallet = new Wallet
                            {
                                ShooterID = shooter.UniqueID,
                                Balance = shooter.Balance,
                                Name = $"Wallet_{shooter.FirstName}_{shooter.Preposition}_{shooter.LastName}_{shooter.Birthdate:D}",
                                UpdateDate = DateTime.Now
                            };

                            // The wallet is saved before the shooter, so a failure while saving
                            // the shooter leaves the wallet already stored.
                            await App.Engine.Database.Save<Wallet>(wallet);
                            await App.Engine.Database.Save(shooter);

                            // The full shooter list is reloaded and sent to every client in
                            // selectedClients, so all of them get the updated list.
                            var result = await App.Engine.Database.Get<ShooterDataModel>(Guid.Empty);
                            foreach (var Client in selectedClients)
                                Client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = $"Response_{ClientRequest.Request}", Data = result
                                }), $"Response_{ClientRequest.Request}");

                            // After the replies are sent, the queue is told about this one
                            // shooter, wrapped in a ShooterDataModels with a single entry.
                            App.Engine.MessageQueue.ShooterDataUpdated(new ShooterDataModels() { ShooterData = [ shooter ] });
                            break;
                        }
                        case "saveattendance":
                        {
                            Attendance? atd = ClientRequest.Data;
                            // ProcessAttendance takes the record by ref and may replace it, so the
                            // UniqueID in the reply is read from atd after the call.
                            App.Engine.ProcessAttendance(ClientRequest.SenderClaimID, ref atd);

                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = atd.UniqueID
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveweaponhandout":
                        {
                            // EngineTime and a time-ordered version 7 UniqueID are set first, and
                            // LoadFrom then applies the request data to the same object.
                            var whh = new WeaponHandoutHistory
                            {
                                EngineTime = DateTime.Now,
                                UniqueID = Guid.CreateVersion7(),
                            };

                            whh.LoadFrom(ClientRequest.Data);

                            // The reply is the SaveWeaponHandoutHistoryResponse returned by the
                            // save, not a reloaded list.
                            var result = await App.Engine.Database.Save<WeaponHandoutHistory, SaveWeaponHandoutHistoryResponse>(whh);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "geticctypes":
                        {
                            // The Sytarex types, results and cards branches each read one table
                            // with Guid.Empty and return the list unchanged.
                            List<SytarexTypes>? result = await App.Engine.Database.Get<SytarexTypes>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "geticcresult":
                        {
                            List<SytarexResults>? result = await App.Engine.Database.Get<SytarexResults>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "geticccard":
                        {
                            List<SytarexCards>? result = await App.Engine.Database.Get<SytarexCards>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getusertagtypes":
                        {
                            // User tag types and user tags are read and returned in the same way
                            // as the tables above.
                            List<UserTagTypes>? result = await App.Engine.Database.Get<UserTagTypes>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getusertags":
                        {
                            List<UserTags>? result = await App.Engine.Database.Get<UserTags>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getsettings":
                        {
                            // Returns the stored settings list; "savesetting" below sends the same
                            // list to other clients as a change notice.
                            List<Setting>? result = await App.Engine.Database.Get<Setting>(Guid.Empty);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "savesetting":
                        {
                            // The request data is JSON for one Setting, which is saved before the
                            // full list is reread so the list already includes it.
                            var answer = JsonConvert.DeserializeObject<Setting>(ClientRequest.Data);
                            await App.Engine.Database.Save<Setting>(answer);
                            var result = await App.Engine.Database.Get<Setting>(Guid.Empty);

                            // Each selected client gets two messages in order: first a
                            // "PropertyChanged" notice, then the normal response with the saved
                            // setting.
                            foreach (var Client in selectedClients)
                            {
                                // Type is the full type name
                                // "System.ComponentModel.PropertyChangedEventArgs", Name is the
                                // string "Settings" from nameof, and Setting holds the whole
                                // reloaded list serialized as JSON text.
                                Client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "PropertyChanged", Data = new ClientPropertyChangedArgs
                                    {
                                        Type = $"{typeof(PropertyChangedEventArgs)}",
                                        Name = nameof(App.Engine.SettingManager.Settings),
                                        Setting = JsonConvert.SerializeObject(result)
                                    }
                                }), "PropertyChanged");

                                Client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = $"Response_{ClientRequest.Request}", Data = answer
                                }), $"Response_{ClientRequest.Request}");
                            }

                            break;
                        }
                        case "getusersettings":
                        {
                            // The reply is a new UserSettings with only its default values;
                            // nothing is read from storage.
                            UserSettings answer = new UserSettings();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "saveusersettings":
                        {
                            // The deserialized settings are sent straight back to the sender, and
                            // this branch makes no database call.
                            UserSettings answer = JsonConvert.DeserializeObject<UserSettings>(ClientRequest.Data);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "changepaymentcanteenitems":
                        {
                            // ChangePaymentCanteenItems takes no request data, and its
                            // CanteenItems result, which may be null, is sent back as is.
                            CanteenItems? result = await App.Engine.Database.ChangePaymentCanteenItems();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "printdocument":
                        {
                            // The raw request data is passed to PrintDocument, and whatever it
                            // returns becomes the reply data.
                            var result = App.Engine.Documents.PrintDocument(ClientRequest.Data);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "getdocument":
                        {
                            // The request data must be a JSON object with "var" and "template"
                            // keys; a missing key throws KeyNotFoundException, which leads to a
                            // "Failed" reply.
                            var str = JsonConvert.DeserializeObject<Dictionary<string, string>>(ClientRequest.Data);
                            PdfResult? result = App.Engine.Documents.GetDocument(str["var"], str["template"]);
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = result
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "sendemail":
                        {
                            // The packet is deserialized and TryMailTo is awaited, so the reply
                            // waits until the mail attempt ends; if deserialization gives null,
                            // the call throws and the sender gets "Failed".
                            var answer = await JsonConvert.DeserializeObject<LiveSyncEmailPacket>(ClientRequest.Data)
                                .TryMailTo();
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                        case "checkconnection":
                        {
                            // The data is a JSON string literal, so a value of "\"host\"" becomes
                            // host before it is checked.
                            var url = JsonConvert.DeserializeObject<string>(ClientRequest.Data);
                            // The reachability check is given a timeout of half a second, 500
                            // milliseconds.
                            var answer = App.Engine.Connection.NetworkStatus(url, TimeSpan.FromSeconds(0.5));

                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = answer
                            }), $"Response_{ClientRequest.Request}");

                            break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors whose inner exception is not a SocketException are logged, and the
                    // sender gets "Failed" if the request had been parsed, so the client is not
                    // left waiting for an answer.
                    if (exception.InnerException is not SocketException)
                    {
                        // Trace.TraceError writes the full exception text, including the stack
                        // trace, to the configured trace listeners.
                        System.Diagnostics.Trace.TraceError(exception.ToString());
                        if (ClientRequest != null)
                            SendToClient(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{ClientRequest.Request}", Data = "Failed"
                            }), $"Response_{ClientRequest.Request}");
                    }

                    // Both branches treat a socket failure the same way: the event sender is cast
                    // to Socket and disconnected through CommunicationManager. A socket error
                    // sends no "Failed" reply, because the link to the client is being closed.
                    switch (Environment.OSVersion.Platform)
                    {
                        case PlatformID.Win32Windows:
                        case PlatformID.Win32NT:
                            if (exception.InnerException is SocketException)
                                await CommunicationManager.DisconnectRemote((Socket)sender);
                            break;
                        default:
                            if (exception.InnerException is System.Net.Sockets.SocketException)
                                await CommunicationManager.DisconnectRemote((System.Net.Sockets.Socket)sender);
                            break;
                    }
                }
            }
        }
    }
}
