/*
 * Answers one client request with a full snapshot of the stored data. SendInitalData reads each
 * table through App.Engine.Database, serializes the list to JSON, and puts it in a
 * ClientServerRequestResponse built with App.Engine.CommunicationsPassword. It then serializes
 * that envelope again and passes it to Send, one message per table, in a fixed order. Every
 * message carries the same RequestID, so nothing in the envelope names its table; only the order
 * and the JSON shape tell the payloads apart. After the tables, a second phase walks the members
 * and sends one message per changed-date entry.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Makaretu.Dns;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;



namespace PrinoVex.Communication
{
    partial class DeltaSyncServer
    {
        /// <summary>
        /// Runs the table phase and then the member phase, awaiting each database read before its
        /// Send. The returned task completes only after the member phase finishes or throws. Send
        /// is called without await, so this method gives no result of its own for any single
        /// message.
        /// </summary>
        public async Task SendInitalData(ClientServerRequest request)
        {
            // Each message gets its own envelope built with the communications password, and every
            // table block repeats this same construction.
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            // The id is "Response_" followed by the request name, so a request named "Init" is
            // answered with "Response_Init". The same string is passed to Send as its second
            // argument for every message in both phases.
            response.RequestID = "Response_" + request.Request;

            // Settings are the only table transformed before sending: each row goes through
            // UserSettingHelper.GetUserSetting with a null second argument. GetSettings is also
            // the only read here that is not passed this server instance.
            List<UserSettings> list = (await App.Engine.Database.GetSettings()).Select(s => UserSettingHelper.GetUserSetting(s, null)).ToList();
            response.Data = JsonConvert.SerializeObject(list);
            // Data already holds a JSON string, and the whole envelope is serialized again around
            // it. A receiver must therefore deserialize twice: first the envelope, then the list
            // inside Data.
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;



            // From here on, each UnFiltered getter receives this server instance. An empty table
            // still produces a message, with Data set to "[]".
            List<WeaponsHandoutHistory> liststrgewe = await App.Engine.Database.GetWeaponHandoutHistoryUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(liststrgewe);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // Each block awaits its read before its Send, so a slow table delays every table after
            // it.
            List<IntroduceeRegister> listIRes = await App.Engine.Database.GetIntroduceeRegistersUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listIRes);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // If any read in this table phase throws, the method stops there, and the tables
            // already handed to Send are not taken back.
            List<WalletTransactionHistory> listwals = await App.Engine.Database.GetWalletTransactionHistoryUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listwals);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;


            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<Ammunition> listamms = await App.Engine.Database.GetAmmunitionsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listamms);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // The full namespace makes the database model the type used, whatever same-named type
            // may be in scope. The same form is used for weapons, member categories and targets.
            List<PrinoVex.Database.Models.WeaponCategory> listwc = await App.Engine.Database.GetWeaponCategoriesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listwc);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // Weapons are sent after weapon categories, and weapon types come much later in the
            // sequence. A receiver that depends on that order must accept the lists in this order.
            List<PrinoVex.Database.Models.Weapons> listwp = await App.Engine.Database.GetWeaponsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listwp);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<AttendanceHistory> listAHists = await App.Engine.Database.GetAttendanceHistoryUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listAHists);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<PrinoVex.Database.Models.MemberCategories> listmemcats = await App.Engine.Database.GetMemberCategoriesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listmemcats);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // Sales history goes out before the SYTAREX results and cards. The order of these
            // blocks is the order on the wire.
            List<SalesDataHistory> listshds = await App.Engine.Database.GetSalesDataHistoryUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listshds);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<SytarexResults> listiccsres = await App.Engine.Database.GetSytarexResultsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listiccsres);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // SYTAREX cards follow SYTAREX results, and SYTAREX types come much later. Each is its own
            // message, so the receiver sees the gaps as separate payloads.
            List<SytarexCards> listiccs = await App.Engine.Database.GetSytarexCardsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listiccs);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<UserTags> listut = await App.Engine.Database.GetUserTagsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listut);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // Attendance records are sent here, while attendance status types come near the end.
            // Both are separate payloads that look the same apart from their JSON shape.
            List<Attendance> listats = await App.Engine.Database.GetAttendancesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listats);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<CaliberTypes> listcatyps = await App.Engine.Database.GetCaliberTypesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listcatyps);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<AmmunitionCategories> listammprds = await App.Engine.Database.GetAmmunitionCategoriesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listammprds);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<PrinoVex.Database.Models.Target> listprds = await App.Engine.Database.GetTargetsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listprds);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<Caliber> listcals = await App.Engine.Database.GetCalibersUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listcals);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // User roles and user tag types follow the product-related tables. Like the rest, each
            // is a full unfiltered list.
            List<UserRoles> listrls = await App.Engine.Database.GetUserRolesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listrls);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<UserTagTypes> listtwtms = await App.Engine.Database.GetUserTagTypesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listtwtms);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<WeaponTypes> listwtyp = await App.Engine.Database.GetWeaponTypesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listwtyp);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<SytarexTypes> listicctpms = await App.Engine.Database.GetSytarexTypesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listicctpms);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            List<AttendanceStatusType> listattsttyp = await App.Engine.Database.GetAttendanceStatusTypesUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listattsttyp);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;

            response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + request.Request;
            // Canteen items are the last table message. Everything after this point is member
            // records, each sent as a single object rather than a list.
            List<CanteenItems> listcanteenitms = await App.Engine.Database.GetCanteenItemsUnFiltered(this);
            response.Data = JsonConvert.SerializeObject(listcanteenitms);
            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
            response = null;


            // The member phase runs through Task.Run and is awaited, so it runs on a thread-pool
            // thread while this method still waits for it to end. A caller that awaits this method
            // sees completion only after every member record has been handed to Send.
            await Task.Run(async () =>
            {

                try
                {
                    // An exception anywhere in the member phase ends it and is passed on to the
                    // caller. Members not yet reached are not sent, and the tables already sent
                    // stay sent.
                    List<ShooterDataModel> AllMembers = await App.Engine.Database.GetMembers(this);

                    // Members are visited in the order GetMembers returns them. A member whose
                    // changed-date list is empty sends nothing.
                    foreach (ShooterDataModel member in AllMembers)
                    {
                        // The changed-date list decides how many records are sent for this member.
                        // An entry in that list, not the member object itself, names the record to
                        // load.
                        List<MemberChangedDateResponse> listmcd = await App.Engine.Database.GetMemberChangedDates(member, this);
                        foreach (MemberChangedDateResponse mdc in listmcd)
                        {
                            // Each entry reloads a full record by its MemberID and ShooterID. A
                            // member with three entries therefore yields three messages, each a
                            // complete record fetched by that entry's ids.
                            ShooterDataModel record = await App.Engine.Database.GetMember(mdc.MemberID, mdc.ShooterID);
                            // This phase uses a fresh local envelope for each record instead of
                            // the shared response variable. It keeps the same RequestID scheme as
                            // the table messages.
                            ClientServerRequestResponse requestresponse = new(App.Engine.CommunicationsPassword);
                            requestresponse.RequestID = "Response_" + request.Request;
                            // Data here is one serialized record, not a list. If GetMember returns
                            // null, Newtonsoft writes the text "null" and that message is still
                            // sent.
                            requestresponse.Data = JsonConvert.SerializeObject(record);
                            Send(JsonConvert.SerializeObject(requestresponse), $"Response_{request.Request}");
                        }

                        response = null;
                    }
                }
                catch (Exception)
                {
                    // A bare throw keeps the original stack trace. The awaited Task.Run then
                    // surfaces the exception to this method's caller.
                    throw;
                }
            });
        }
    }
}
