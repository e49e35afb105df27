/*
 * Answers requests from LiveSync clients: it matches the request's Data string to one action, runs
 * a database, engine or mail call, and sends back one JSON reply. Each branch reads its argument
 * from Message, or sometimes from Request, and serializes the result into Data. That Data goes
 * into a ClientServerRequestResponse built with the engine's communications password. The reply ID
 * is "Response_" plus the value of item.Request at the moment Send is called. Failures in the
 * awaited path are caught and answered with null Data, but work started with Task.Run is outside
 * that catch.
 */
using PrinoVex.Communication.Helpers;
using PrinoVex.Communication.Helpers.Communication;
using PrinoVex.Communication.Helpers.Generic;
using PrinoVex.Communication.Helpers.Generic.API;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Helpers.CalveviaSytarex;
using PrinoVex.Helpers.Communication.Printing.Models;
using PrinoVex.Helpers.Data;
using PrinoVex.Models;
using EASendMail;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using static PrinoVex.Database.Models.SaveWeaponHandoutHistoryResponse;
using static PrinoVex.Models.MollieModels;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Handles one client request and replies through Send. Because the method is async void, the
    /// caller can neither await it nor see its exceptions, so the catch at the end is the only
    /// failure handling. The if/else chain compares item.Data exactly and case-sensitively. A value
    /// that matches no branch falls through and gets no reply at all.
    /// </summary>
    private async void GetDocuments(ClientServerRequest item)
    {
        // The try covers only the awaited work of each branch. A malformed number, Guid or JSON
        // text in item.Message throws here, and the catch below answers it with a null reply.
        try
        {
            if (item.Data == "GetShooterByMemberID")
            {
                // item.Message carries the member number as plain text, not JSON. Convert.ToInt32
                // turns a null string into 0 and throws FormatException on text such as "12a". The
                // catch answers that exception with a null reply.
                var shooter = await App.Engine.Database.GetShooterByMemberID(Convert.ToInt32(item.Message));

                // Stays null when no shooter is found. JsonConvert then serializes it as the text
                // "null", so the client still receives a well-formed reply that means not found.
                ShooterDataModel result = null;

                if (shooter != null)
                {
                    // Copies only the listed fields into a ShooterDataModel, renaming DoB to
                    // Birthday and Lastname/Firstname to LastName/FirstName. Nothing else on the
                    // shooter record is sent, so a new field for clients must be added here.
                    result = new ShooterDataModel()
                    {
                        ShooterSince = shooter.ShooterSince,
                        MemberID = shooter.MemberID,
                        Email = shooter.Email,
                        Birthday = shooter.DoB,
                        Nationality = shooter.Nationality,
                        ClosedWeapons = shooter.ClosedWeapons,
                        Nickname = shooter.Nickname,
                        LastName = shooter.Lastname,
                        FirstName = shooter.Firstname,
                        Gender = shooter.Gender,
                    };
                }

                // Every reply follows this pattern: the payload is serialized once into Data, then
                // the envelope is serialized again and handed to Send together with the reply ID.
                // For example, a request whose Request is "7f3" is answered under "Response_7f3".
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(result) }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetIniFile")
            {
                // The relative path is resolved against the process working directory, so which
                // file is read depends on where the process was started. A missing file throws and
                // leads to a null reply.
                var iniText = File.ReadAllText("settings.json");

                // The raw file text is serialized again as a JSON string, so Data holds a quoted,
                // escaped string. A file containing {"a":1} arrives as "{\"a\":1}", and the client
                // has to deserialize it one extra time to get the object.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(iniText) }), $"Response_{item.Request}");
            }
            else if (item.Data == "IsMemberLogin")
            {
                // Message must be a JSON object with Username and Password. A null Message makes
                // DeserializeObject throw, and the JSON text "null" yields a null item2 that
                // throws on the next line; both end in a null reply.
                var item2 = JsonConvert.DeserializeObject<MemberLogin>(item.Message);

                var result = await App.Engine.Identity.VerifyLogin(item2.Username, item2.Password);

                // Only whether VerifyLogin returned an object is sent, as true or false. The
                // returned login data itself never leaves the server.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(result != null) }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetCurrentCount")
            {
                // The indicator is deserialized as a JSON string, so Message must be quoted. For
                // example, "\"members\"" works, while a bare members is not valid JSON and throws.
                var indicator = JsonConvert.DeserializeObject<string>(item.Message);

                var result = await App.Engine.Database.GetCurrentCount(indicator);

                // Picks the name of the screen currently shown. When the main page is a
                // PageViewer, the type name of the content it hosts is used instead of the page's
                // own type name. If that page is not a ContentPage, the as-cast gives null and the
                // dereference throws into the catch.
                var feature = Application.Current.MainPage.GetType().Name == "PageViewer" ? (Application.Current.MainPage as ContentPage).Content.GetType().Name : Application.Current.MainPage.GetType().Name;

                Debug.WriteLine($"Counter {indicator}: {result} {feature}");

                // The counter value is returned only while one of these two screens is showing. In
                // every other state the reply carries the JSON text "null", even though the count
                // was already fetched above.
                if (feature == "MyView" || feature == "MainPageUserUpdateMessage")
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(result) }), $"Response_{item.Request}");
                }
                else
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(null) }), $"Response_{item.Request}");
                }
            }
            else if (item.Data == "GetIsFieldDefFeature")
            {
                // FieldToCheck supplies the Table and Field names, which are passed straight to
                // IsFieldDefFeature. Whatever that method returns is serialized unchanged.
                var field = JsonConvert.DeserializeObject<FieldToCheck>(item.Message);

                var result = await App.Engine.Database.IsFieldDefFeature(field.Table, field.Field);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(result) }), $"Response_{item.Request}");
            }
            else if (item.Data == "IsStillCounterGetting")
            {
                // The same quoted-string rule as in GetCurrentCount applies to Message here.
                var indicator = JsonConvert.DeserializeObject<string>(item.Message);

                // Only the new member application indicator leaves a log trace. Every other
                // indicator goes straight to the count lookup below.
                if (indicator == "newmemberapplication")
                {
                    var subject = "LiveSync Server -> Someone asked for new member application count..";

                    // A local function, so that it can capture subject. It writes this request as
                    // an AttendanceHistory record, using that table as a log.
                    async Task AppendLog()
                    {
                        // One timestamp feeds all the date and time fields so they agree. At 14:30
                        // on a given day, Arrival and Leaving get that day at midnight, and
                        // StartTime and EndTime get 14:30:00.
                        var lastFetch = DateTime.Now;

                        var remarks = "A client asked for this counter. Most likely just opened the browse user scherm from the membership page. Let´s append this request." + Environment.NewLine;

                        var attendance = new AttendanceHistory();

                        // The Type and StatusName values set the record apart from real
                        // attendances. StatusName holds a fixed key for this kind of entry, and
                        // Lastname holds the subject text.
                        attendance.Type = "false";
                        attendance.StatusName = "LiveSyncServerGetCurrentCountersIndicator";
                        attendance.Arrival = lastFetch.Date;
                        attendance.Leaving = lastFetch.Date;
                        attendance.Lastname = subject;
                        attendance.Firstname = "Client SN";
                        attendance.StartTime = lastFetch.TimeOfDay;
                        attendance.EndTime = lastFetch.TimeOfDay;
                        attendance.WorkingHours = "";
                        attendance.PictureURL = "";
                        attendance.PictureType = "";
                        attendance.AttendanceID = "";
                        attendance.Remarks = remarks;
                        // A fresh RecID keeps each entry distinct, even when the same counter is
                        // requested twice. The Timestamp in ticks of local time orders the
                        // entries.
                        attendance.RecID = Guid.NewGuid();
                        attendance.Timestamp = DateTime.Now.Ticks;

                        await App.Engine.Database.SaveAttendance(attendance, true);
                    }

                    // Runs the logging on the thread pool without awaiting it, so the count reply
                    // is not held up by the save. An exception inside AppendLog is not seen by
                    // this method's catch.
                    Task.Run(AppendLog).Forget();
                }

                // From here on the branch behaves exactly like GetCurrentCount, including the rule
                // that only the two named screens get a real value.
                var result = await App.Engine.Database.GetCurrentCount(indicator);

                var feature = Application.Current.MainPage.GetType().Name == "PageViewer" ? (Application.Current.MainPage as ContentPage).Content.GetType().Name : Application.Current.MainPage.GetType().Name;

                Debug.WriteLine($"Counter {indicator}: {result} {feature}");

                if (feature == "MyView" || feature == "MainPageUserUpdateMessage")
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(result) }), $"Response_{item.Request}");
                }
                else
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = JsonConvert.SerializeObject(null) }), $"Response_{item.Request}");
                }
            }
            else if (item.Data == "GetLatestCalendarItems")
            {
                // The upcoming activities are serialized as they come from the database; no
                // filtering happens here.
                var result = await App.Engine.Database.GetUpcomingActividades();

                string data = JsonConvert.SerializeObject(result);


                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetOwnerInformation")
            {
                // Owner information comes from the engine, not directly from the database, and is
                // sent unchanged.
                var result = await App.Engine.GetOwnerInformation();

                string data = JsonConvert.SerializeObject(result);


                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "UpdateAttendance")
            {
                // The whole request object is handed to SaveAttendance, not a deserialized record.
                // The reply text echoes item.Data, which at this point is always
                // "UpdateAttendance".
                await App.Engine.Database.SaveAttendance(item, true);

                string result = $"Succesfully forwarded to UpdateAttendance alert message: {item.Data}";

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = result }), $"Response_{item.Request}");
            }
            else if (item.Data == "UpdateWeapon")
            {
                // The JSON payload for this action travels in item.Request, not in item.Message,
                // so it is moved into item.Data before deserializing. The intermediate
                // "AddWeaponCallback" value is replaced a few lines further down.
                item.Data = item.Request;
                item.Request = "AddWeaponCallback";


                var item2 = JsonConvert.DeserializeObject<WeaponResponse>(item.Data);


                // The payload's Action becomes the request name. Because the reply ID is built
                // from item.Request, the reply goes out as "Response_" plus that Action, not under
                // the caller's original Request value.
                item.Request = item2.Action;


                // A new request carrying the action and the raw payload is passed to
                // LiveSyncClientCallbackWeaponResult. Its result does not go into the reply, which
                // is a fixed confirmation text.
                var result = LiveSyncClientCallbackWeaponResult(new ClientServerRequest() { Request = item.Request, Data = item.Data });

                string result2 = $"Succesfully forwarded to UpdateWeapon alert message: {item.Data}";

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = result2 }), $"Response_{item.Request}");
            }
            else if (item.Data == "AddWeapon")
            {
                // Message holds a full Weapon record as JSON, and its fields are unpacked into the
                // positional call below.
                var item2 = JsonConvert.DeserializeObject<Database.Models.Weapon>(item.Message);

                // The arguments are positional, so their order must match the UpdateWeapon
                // parameter list exactly. Swapping two string fields, such as Caliber and Type,
                // would still compile and would store the values in the wrong columns.
                var result = await App.Engine.WeaponHandoutCommands.UpdateWeapon(
                item2.ShooterMemberID,
                item2.UpdatedByUser,
                item2.WeaponCategory,
                item2.Caliber,
                item2.Type,
                item2.ItemNumber,
                item2.Manufacturer,
                item2.SerialNumber,
                item2.SoldTo,
                item2.DateOfSell,
                item2.WeaponCategoryDesc,
                item2.CaliberDesc,
                item2.CaliberTypeDesc,
                item2.TypeDesc,
                item2.ManufacturerDesc,
                item2.TimeUpdated,
                item2.RecordActive,
                item2.Idnumeric,
                item2.Handout,
                item2.ShooterAttachmentID);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "AddWeaponCallback")
            {
                // In this branch the saved weapon arrives in item.Request as a SaveWeaponResponse,
                // while item.Message carries the handout. The weapon is saved first, with false as
                // the second argument.
                var item3 = JsonConvert.DeserializeObject<SaveWeaponResponse>(item.Request);

                var result = await App.Engine.Database.SaveWeapon(item3.Weapon, false);




                // Message is an ItemToSend whose Value holds the handout history as a nested JSON
                // string. That is why Value.ToStringSafe() is deserialized a second time.
                var item2 = JsonConvert.DeserializeObject<ItemToSend>(item.Message);

                var record2 = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(item2.Value.ToStringSafe());

                // A missing handout is skipped, so a weapon without one is still saved. The
                // handout save result is not reported; the reply carries only the weapon save
                // result.
                if (record2 != null)
                {
                    var recordIsSendSuccesfully = await App.Engine.Database.SaveWeaponHandout(record2.Handout);
                }





                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetCaliber")
            {
                // Message is the caliber number as plain text, with the same Convert.ToInt32 rules
                // as the member lookup: null becomes 0 and non-numeric text throws.
                var result = await App.Engine.Database.GetCaliber(Convert.ToInt32(item.Message));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetMemberSoftware")
            {
                // The member number is plain text as well. followWeaponhandout is passed as false
                // for this lookup.
                var result = await App.Engine.Gun.GetSwaRecordForMember(Convert.ToInt32(item.Message), followWeaponhandout: false);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetWeaponCategories")
            {
                // Parameterless list lookups like this one simply serialize the database result.
                // GetAllWeaponTypes further down calls the same GetWeaponTypes method, so both
                // request names return the same data.
                var result = await App.Engine.Database.GetWeaponCategories();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetWeaponTypes")
            {
                var result = await App.Engine.Database.GetWeaponTypes();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAmmunitionCategories")
            {
                // Ammunition categories and manufacturers follow the same parameterless pattern,
                // each from its own database method.
                var result = await App.Engine.Database.GetAmmoCategories();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAmmunitionManufacturers")
            {
                var result = await App.Engine.Database.GetAmmoManufacturers();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "DeleteAmmunition")
            {
                // Message is a JSON integer such as "42", the key of the ammunition record to
                // delete. Non-numeric text throws during deserialization.
                var item2 = JsonConvert.DeserializeObject<int>(item.Message);

                var result = await App.Engine.Database.DeleteAmmunition(item2);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "AddAmmunition")
            {
                // The full ammunition record comes as JSON, and SaveAmmunition's result is sent
                // back as the outcome.
                var item2 = JsonConvert.DeserializeObject<Database.Models.Ammunition>(item.Message);

                var result = await App.Engine.Database.SaveAmmunition(item2);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }

            else if (item.Data == "DeleteTargetType")
            {
                // The same JSON-integer key rule as in DeleteAmmunition applies, here for target
                // records.
                var item2 = JsonConvert.DeserializeObject<int>(item.Message);

                var result = await App.Engine.Database.DeleteTarget(item2);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "AddTargetType")
            {
                // The target record is deserialized from Message and saved, and the save result is
                // echoed back.
                var item2 = JsonConvert.DeserializeObject<Database.Models.Target>(item.Message);

                var result = await App.Engine.Database.SaveTarget(item2);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetWalletTransactionsHistory")
            {
                var item2 = JsonConvert.DeserializeObject<WalletTransactionHistory>(item.Message);

                // Only RecID is read from the deserialized WalletTransactionHistory; any other
                // fields in Message are ignored.
                var result = await App.Engine.Database.GetWalletTransactionsHistory(item2.RecID);

                // Only the first matching entry is sent. An empty result gives null, which is
                // serialized as "null".
                string data = JsonConvert.SerializeObject(result.FirstOrDefault());

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetTransaction")
            {
                var item2 = JsonConvert.DeserializeObject<int>(item.Message);

                var result = await App.Engine.Database.GetTransaction(item2);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetSalesHistory")
            {
                var item2 = JsonConvert.DeserializeObject<SalesDataHistory>(item.Message);

                // The ReceiptID, ShooterID and Timestamp of the sent SalesDataHistory are passed
                // as filters to GetSales.
                var result = await App.Engine.Database.GetSales(item2.ReceiptID, item2.ShooterID, item2.Timestamp);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "AddTargetTransactionHistory")
            {
                var item2 = JsonConvert.DeserializeObject<WalletTransactionHistory>(item.Message);

                // The transaction is saved with the engine's console and wallet backup settings,
                // and result carries the new balance used in the notice below. The save happens
                // before the mail steps, so a later exception still produces a null reply even
                // though the transaction is stored.
                var result = await App.Engine.Database.SaveWalletTransactionHistory(item2, App.Engine.SqlBackupConsole, App.Engine.SqlBackupWallet);



                // Both amounts use the "C" currency format of App.Engine.Culture, so the symbol,
                // separators and decimals follow that culture. The notice states the payment type,
                // the amount and the new total balance.
                var message = $"{item.Data} - {item2.PaymentType} {item2.Amount.ToString("C", App.Engine.Culture)} => new totaal tegoed: {result.Amount.ToString("C", App.Engine.Culture)}";

                Debug.WriteLine($"AddTargetTransactionHistory {message}");





                // The sender comes from the app settings and the receiver from the web server
                // listener. Either one may hold several addresses separated by semicolons.
                var eMailConfiguration = new ApplicationConfigurationEmail()
                {
                    From = App.Engine.Settings.App_EmailFrom,
                    To = App.Engine.WebServerListener.EmailReceiver
                };

                // RemoveEmptyEntries drops the blanks left by doubled or trailing separators, so
                // "A;;B;" splits into A and B.
                var fromAddress = eMailConfiguration.From.Split(';', StringSplitOptions.RemoveEmptyEntries);

                // addressNotes lists the addresses at the top of the body, for example "From: A;
                // B; " on its own line, followed by a To line built the same way. A side with no
                // addresses adds no line.
                string addressNotes = "";

                if (fromAddress.Length > 0)
                {
                    addressNotes += $"From: ";
                    foreach (var item3 in fromAddress) addressNotes += $"{item3}; ";
                    addressNotes += Environment.NewLine;
                }

                var toAddress = eMailConfiguration.To.Split(';', StringSplitOptions.RemoveEmptyEntries);

                if (toAddress.Length > 0)
                {
                    addressNotes += $"To: ";
                    foreach (var item3 in toAddress) addressNotes += $"{item3}; ";
                    addressNotes += Environment.NewLine;
                }

                // The body is the address notes, a blank line, and then the notice text.
                var msg4 = new SmtpMail("TryIt") { From = eMailConfiguration.From, Subject = "Tegoed Transactie Melding", Body = $"{addressNotes}{Environment.NewLine}{message}" };

                if (fromAddress.Length > 0)
                {
                    // Each sender address is also added as a Cc recipient, so the senders receive
                    // a copy.
                    foreach (var item3 in fromAddress) msg4.Cc.Add(item3);
                }

                // All receivers are joined back into one semicolon-separated string and added as a
                // single To entry. When there are no receivers, no To entry is added.
                if (toAddress.Length > 0) msg4.To.Add(string.Join(';', toAddress));




                // Sends through the SMTP server, port, sender ID and password from the settings,
                // and reports success when the error code is NoError.
                async Task<bool> sendMail()
                {
                    SmtpClient client = new();
                    XConnectionResult r = await client.SendMailAsync(App.Engine.Settings.Mail_Server, App.Engine.Settings.Mail_Port, App.Engine.Settings.Mail_SenderID, App.Engine.Settings.Mail_Password, msg4);
                    client.Dispose();
                    return r.errorCode == XErrorCode.NoError;
                }

                // The send is awaited, so the reply waits for the SMTP exchange to finish. Its
                // outcome is not used; the reply carries only the saved transaction result.
                var resultt = await sendMail();




                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllLiveCarts")
            {
                // Revoked activations are dropped. Each remaining one is mapped to a
                // SytarexDataModel with Type and SytarexType fixed at 1, NoExpire false and Status
                // Active. ExpireTimeStamp comes from DateTimeToLong applied to Expires.
                var databaseResult = await App.Engine.Database.GetAllSytarexToMemberActivations();

                var filtered = databaseResult
                    .Where(x => x.Revoked == null)
                    .Select(x =>
                    {
                        var result = new SytarexDataModel()
                        {
                            Type = 1,
                            SytarexType = 1,
                            SytarexUid = x.SytarexUid,
                            MemberIDStored = x.Shooter,
                            MemberContractorIDStored = x.ShooterContractor,
                            SytarexFirstname = x.SytarexFirstname,
                            SytarexLastname = x.SytarexLastname,
                            RecID = x.RecID,
                            ExpireTimeStamp = DateTimeToLong(x.Expires),
                            NoExpire = false,
                            Status = Sytarex_Status.Active
                        };

                        return result;
                    })
                    ?.ToList();

                string data = JsonConvert.SerializeObject(filtered);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllEnabledLiveCarts")
            {
                // Uses the same mapping as GetAllLiveCarts, but over the enabled activations only.
                // The two lambdas must be kept in step whenever the model changes.
                var databaseResult = await App.Engine.Database.GetAllEnabledSytarexToMemberActivations();

                var filtered = databaseResult
                    .Where(x => x.Revoked == null)
                    .Select(x =>
                    {
                        var result = new SytarexDataModel()
                        {
                            Type = 1,
                            SytarexType = 1,
                            SytarexUid = x.SytarexUid,
                            MemberIDStored = x.Shooter,
                            MemberContractorIDStored = x.ShooterContractor,
                            SytarexFirstname = x.SytarexFirstname,
                            SytarexLastname = x.SytarexLastname,
                            RecID = x.RecID,
                            ExpireTimeStamp = DateTimeToLong(x.Expires),
                            NoExpire = false,
                            Status = Sytarex_Status.Active
                        };

                        return result;
                    })?.ToList();

                string data = JsonConvert.SerializeObject(filtered);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetSytarexType")
            {
                // Message is the type number as plain text, passed through Convert.ToInt32.
                var result = await App.Engine.Database.GetSytarexType(Convert.ToInt32(item.Message));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetSytarexResult")
            {
                var result = await App.Engine.Database.GetSytarexResult(Convert.ToInt32(item.Message));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllSytarexToMemberActivations")
            {
                // Unlike GetAllLiveCarts, the activation records are sent as the database returns
                // them, without the Revoked filter or the mapping applied above.
                var result = await App.Engine.Database.GetAllSytarexToMemberActivations();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllSytarexToMemberActivationsWithinExpireDate")
            {
                // These expiry lookups take no argument; any date window is decided inside the
                // database methods.
                var result = await App.Engine.Database.GetAllSytarexToMemberActivationsWithinExpireDate();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllSytarexToContractorActivationsWithinExpireDate")
            {
                var result = await App.Engine.Database.GetAllSytarexToContractorActivationsWithinExpireDate();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "SytarexCardIsExpiringTwoWeeks")
            {
                var result = await App.Engine.Database.SytarexCardIsExpiringTwoWeeks();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetSytarexCard")
            {
                // The card Guid is read from item.Request, not item.Message, so the same value
                // also forms the reply ID. Guid.Parse throws on a malformed value, and the catch
                // replies with null.
                var result = await App.Engine.Database.GetSytarexCard(Guid.Parse(item.Request));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetUserTagType")
            {
                // The tag type number is plain text in Message, with the same Convert.ToInt32
                // rules as above.
                var result = await App.Engine.Database.GetUserTagType(Convert.ToInt32(item.Message));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetUserTag")
            {
                // Here the Guid comes from Message, parsed as plain text rather than as JSON.
                var result = await App.Engine.Database.GetUserTag(Guid.Parse(item.Message));

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetUserTags")
            {
                var result = await App.Engine.Database.GetUserTags();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetSetting1")
            {
                // Settings lookups take no argument and send the stored records as they are.
                var result = await App.Engine.Database.GetSetting1();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetUserSettings")
            {
                var result = await App.Engine.Database.GetUserSettings();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllWeaponManufacturers")
            {
                var result = await App.Engine.Database.GetWeaponManufacturers();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllCalibers")
            {
                var result = await App.Engine.Database.GetCalibers();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllCaliberTypes")
            {
                var result = await App.Engine.Database.GetCaliberTypes();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllWeaponTypes")
            {
                var result = await App.Engine.Database.GetWeaponTypes();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllAttendanceStatusTypes")
            {
                var result = await App.Engine.Database.GetAttendanceStatusTypes();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "GetAllMemberCategories")
            {
                var result = await App.Engine.Database.GetMemberCategories();

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
            else if (item.Data == "UpdateSytarexTag")
            {
                // Message is an ItemToSend, and SaveSytarexTag stores it before the Table check
                // below. The save therefore happens even when the reply later carries null Data.
                var item2 = JsonConvert.DeserializeObject<ItemToSend>(item.Message);



                var result = await App.Engine.Database.SaveSytarexTag(item2);



                // A local helper that loads the card object by UId and initializes its section.
                // Without a BadgeId it passes item.Type; otherwise it passes "badgeid:" plus
                // BadgeId. A missing card returns false, and the using block disposes the loaded
                // object on every path.
                bool SaveSytarex(PrinoVex.Communication.Models.SytarexData item)
                {
                    using (var sytarex = App.Engine.Data.GetSytarex(item.UId))
                    {
                        if (sytarex != null)
                        {
                            if (item.BadgeId == null)
                            {
                                return App.Engine.SytarexCommands.SectionInitialize(sytarex, item.BadgeNumber, item.Type, false);
                            }
                            else
                            {
                                return App.Engine.SytarexCommands.SectionInitialize(sytarex, item.BadgeNumber, $"badgeid:{item.BadgeId}", false);
                            }
                        }
                        else return false;
                    }
                }

                // Only SytarexIssue saves get the follow-up work. typeof(...).ToString() yields
                // the full type name, so Table must carry the namespace-qualified name, for
                // example "PrinoVex.Database.Models.SytarexIssue".
                if (item2.Table == typeof(Database.Models.SytarexIssue).ToString())
                {
                    // NewCard of the issued record. It is null when the result is not a
                    // SytarexIssue.
                    var sytarexCard = (result.Result as Database.Models.SytarexIssue)?.NewCard;

                    if (result.ErrorMessage == null && result.Result != null)
                    {
                        // The tag type decides the app suffix. "Staff" gives ":staffcard", and
                        // anything else, including other casing, gives ":membercard".
                        var tagType = await App.Engine.Database.GetUserTagType((result.Result as Database.Models.SytarexIssue).UserTagId);
                        string type = tagType.Type == "Staff" ? ":staffcard" : ":membercard";

                        var sytarexBasicInfo = await App.Engine.Database.GetSytarexCard(sytarexCard);



                        // Records the write in the XpressCash history with the engine's info
                        // backup setting. Inside this block result.Result is known to be non-null,
                        // so WriteType is always badgeInitialized.
                        await App.Engine.Database.SaveXPressCashWriteHistory(new Database.Models.XpressCashWriteHistory()
                        {

                            CardUID = sytarexBasicInfo.UId,
                            CardIdentityNumeric = sytarexBasicInfo.BadgeNumber.ToString(),
                            CardIdentity = sytarexBasicInfo.BadgeCode,
                            RecID = Guid.NewGuid(),
                            Timestamp = DateTime.Now.Ticks,
                            WriteType = result.Result == null ? Database.ConsoleDatabase.WalletWriteType.badgeUpdated : Database.ConsoleDatabase.WalletWriteType.badgeInitialized,

                        },
                        App.Engine.SqlBackupInfo);



                        // BadgeId is never null here, so SaveSytarex always takes its badgeid
                        // branch and the BadgeApp type is not passed on. A BadgeCode of X1 becomes
                        // "lsicc:X1", and the section is initialized with "badgeid:lsicc:X1".
                        var sytarexSaved = SaveSytarex(new PrinoVex.Communication.Models.SytarexData()
                        {
                            UId = sytarexBasicInfo.UId,
                            BadgeNumber = sytarexBasicInfo.BadgeNumber,
                            BadgeId = "lsicc:" + sytarexBasicInfo.BadgeCode,
                            BadgeApp = type,
                        }); // lsicc:badgecode:badgeapp

                        // The card record gets its SytarexId only once. When it is empty, it is
                        // set to "lsicc:" plus the badge code; an existing id is left as it is.
                        if (sytarexCard.SytarexId == null)
                        {
                            var write = await App.Engine.Database.UpdateSytarexCard(sytarexBasicInfo.RecID, "lsicc:" + sytarexBasicInfo.BadgeCode);
                        }
                    }
                    else if (sytarexCard?.SytarexId != null)
                    {
                        // When the save reported an error or returned nothing, but the card
                        // already carries an id, that id is cleared by passing null.
                        App.Engine.Database.UpdateSytarexCard(sytarexCard.RecID, null);
                    }

                    // The full save result, including ErrorMessage, goes back to the client.
                    string data = JsonConvert.SerializeObject(result);

                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
                }
                else
                {
                    // Any other table gets a reply with null Data, even though the save above has
                    // already run.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = null }), $"Response_{item.Request}");
                }
            }
            else if (item.Data == "UpdateSytarexResults")
            {
                var item2 = JsonConvert.DeserializeObject<ItemToSend>(item.Message);

                // Results are saved first. The sync is then started in the background, so the
                // fixed confirmation reply does not wait for it.
                await App.Engine.Database.SaveSytarexResult(item2);

                Task.Run(() => App.PerformanceSyncSync()).Forget();

                string result2 = $"Succesfully forwarded to UpdateSytarexResults alert message: {item.Data}";

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = result2 }), $"Response_{item.Request}");
            }
            else if (item.Data == "AppendLiveSyncClientLog")
            {
                // subject is declared outside AppendLog and assigned inside it, depending on which
                // message arrived.
                var subject = "";

                // All the work for this action runs inside AppendLog on the thread pool, including
                // the reply. The Send calls sit only in the recognized branches, so a message that
                // matches none of them gets no reply, yet it is still logged and mailed below.
                async Task AppendLog()
                {
                    var remarks = "CLient appends log from server" + Environment.NewLine;

                    var message = "";



                    // Each recognized notification first echoes the message back as Data and only
                    // then starts any device action, so the client's reply does not wait for that
                    // action.
                    if (item.Message == "FailedToDoNastaIrPrinting")
                    {
                        subject = "Print failed on LiveSync Client";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");

                        // Passes an "Error" InCircleCode to WriteBarcodeDirectFromTag2Outcome with
                        // the flags true and false; the returned value is not used.
                        var result3 = await App.Engine.WriteBarcodeDirectFromTag2Outcome(new UserTags() { InCircleCode = "Error" }, true, false);
                    }
                    else if (item.Message == "GetPersonalData")
                    {
                        subject = "GetPersonalData - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");
                    }
                    else if (item.Message == "AttendingMember")
                    {
                        subject = "AttendingMember - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");

                        // Does the same with an "Align" InCircleCode when a member is attending.
                        var result3 = await App.Engine.WriteBarcodeDirectFromTag2Outcome(new UserTags() { InCircleCode = "Align" }, true, false);
                    }
                    else if (item.Message == "OpenGateMemberEntry")
                    {
                        subject = "OpenGateMemberEntry - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");

                        // Opening the gate is awaited after the reply. If it throws, the exception
                        // ends the background task, so the attendance record and mail below are
                        // skipped.
                        await App.Engine.Securities.OpenGate();
                    }
                    else if (item.Message == "ReaderNotOpenInTime")
                    {
                        subject = "ReaderNotOpenInTime - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");
                    }
                    else if (item.Message == "WriteErrorToScreen")
                    {
                        subject = "WriteErrorToScreen - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");

                        // Uses the same "Error" code as the printing failure.
                        var result3 = await App.Engine.WriteBarcodeDirectFromTag2Outcome(new UserTags() { InCircleCode = "Error" }, true, false);
                    }
                    else if (item.Message == "PaymentBankCard")
                    {
                        subject = "PaymentBankCard - LiveSync Client recieved a notification";

                        message = item.Message + Environment.NewLine;

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = message }), $"Response_{item.Request}");

                        // Uses a "DeclineReset" code for the bank card payment notice.
                        var result5 = await App.Engine.WriteBarcodeDirectFromTag2Outcome(new UserTags() { InCircleCode = "DeclineReset" }, true, false);
                    }





                    // Every message, recognized or not, is stored as an attendance record.
                    // StatusName holds the subject, which is empty for unknown messages; Lastname
                    // holds the message, and Firstname holds the request value.
                    var attendance = new AttendanceHistory();

                    attendance.Type = "false";
                    attendance.StatusName = subject;
                    attendance.Arrival = DateTime.Now.Date;
                    attendance.Leaving = DateTime.Now.Date;
                    attendance.Lastname = message;
                    attendance.Firstname = item.Request;
                    attendance.StartTime = DateTime.Now.TimeOfDay;
                    attendance.EndTime = DateTime.Now.TimeOfDay;
                    attendance.WorkingHours = "";
                    attendance.PictureURL = "";
                    attendance.PictureType = "";
                    attendance.AttendanceID = "";
                    attendance.Remarks = remarks;
                    attendance.RecID = Guid.NewGuid();
                    attendance.Timestamp = DateTime.Now.Ticks;

                    await App.Engine.Database.SaveAttendance(attendance, true);








                    // remarks is a non-empty constant here, so the check reduces to the message
                    // test. Every message except "AttendingMemberWriteFailed" triggers a mail,
                    // including messages not recognized above.
                    if (!string.IsNullOrWhiteSpace(remarks) && item.Message != "AttendingMemberWriteFailed") // dan mailen we.
                    {
                        var eMailConfiguration = new ApplicationConfigurationEmail()
                        {
                            From = App.Engine.Settings.App_EmailFrom,
                            To = App.Engine.WebServerListener.EmailReceiver
                        };

                        // Address handling is the same as in the wallet notice: blanks are
                        // removed, sender addresses are listed and copied as Cc, and receivers are
                        // joined into one To entry.
                        var fromAddress = eMailConfiguration.From.Split(';', StringSplitOptions.RemoveEmptyEntries);

                        string addressNotes = "";

                        if (fromAddress.Length > 0)
                        {
                            addressNotes += $"From: ";
                            foreach (var item3 in fromAddress) addressNotes += $"{item3}; ";
                            addressNotes += Environment.NewLine;
                        }

                        var toAddress = eMailConfiguration.To.Split(';', StringSplitOptions.RemoveEmptyEntries);

                        if (toAddress.Length > 0)
                        {
                            addressNotes += $"To: ";
                            foreach (var item3 in toAddress) addressNotes += $"{item3}; ";
                            addressNotes += Environment.NewLine;
                        }

                        // The body adds remarks after the message text, under a fixed subject
                        // line.
                        var msg4 = new SmtpMail("TryIt") { From = eMailConfiguration.From, Subject = "BRIVEVIO Basisadministratie -> LiveSync Client recieved a notification", Body = $"{addressNotes}{Environment.NewLine}{message}{Environment.NewLine}{remarks}" };

                        if (fromAddress.Length > 0)
                        {
                            foreach (var item3 in fromAddress) msg4.Cc.Add(item3);
                        }

                        if (toAddress.Length > 0) msg4.To.Add(string.Join(';', toAddress));




                        async Task<bool> sendMail()
                        {
                            SmtpClient client = new();
                            XConnectionResult r = await client.SendMailAsync(App.Engine.Settings.Mail_Server, App.Engine.Settings.Mail_Port, App.Engine.Settings.Mail_SenderID, App.Engine.Settings.Mail_Password, msg4);
                            client.Dispose();
                            return r.errorCode == XErrorCode.NoError;
                        }

                        // The mail outcome is not used. Because this runs in the background task,
                        // a failure here affects neither the reply already sent nor the attendance
                        // record already saved.
                        var resultt = await sendMail();
                    }
                }

                // Not awaited, so this branch finishes right after scheduling. Exceptions inside
                // AppendLog never reach the catch below, and no null reply is sent for them.
                Task.Run(AppendLog).Forget();
            }
            else if (item.Data == "GetWeapon")
            {
                // The weapon key is read from item.Request as text, and the found weapon is
                // serialized unchanged.
                var result = await App.Engine.Database.GetWeapon(item.Request);

                string data = JsonConvert.SerializeObject(result);

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = data }), $"Response_{item.Request}");
            }
        }
        catch (Exception ex)
        {
            // Logs the current Status together with the full exception text to the debug output.
            Debug.WriteLine($"LiveSyncServer.GetDocuments\r\nStatus = {Status}\r\nException = {ex.ToString()}");


            // Every caught failure is answered with null Data under the usual reply ID, so the
            // client gets an answer rather than none. The ID uses item.Request as it stands at the
            // moment of failure.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{item.Request}", Data = null }), $"Response_{item.Request}");
        }



    }
}
