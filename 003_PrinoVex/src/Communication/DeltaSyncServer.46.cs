/*
 * Answers delta-sync requests by reading rows changed since a client-supplied timestamp and
 * pushing them out as server-sent-event frames. RequestSync deserializes a JSON request, picks a
 * query by its Request value, and wraps the serialized rows in a ClientServerRequestResponse. Send
 * then writes that response to the shared _eventStream, using the request name as the event name.
 * DeltaSyncConnect sends a "Connect" frame while _connected is set. RequestDeltaSyncClientConnect
 * builds a request object in code and passes it through RequestSync, the same path a client's JSON
 * text takes.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.Json;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.DataSync;
using PrinoVex.Lib;
using PrinoVex.Lib.Constants;
using LightInject;
using Newtonsoft.Json;
using NewRelic.Api.Agent;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        #region RequestSync
        /// <summary>
        /// Takes the raw JSON text of one request and sends zero, one or many frames in reply. Each
        /// Send call is made once its query finishes, so frames for a request go out in query
        /// order. Exceptions from parsing or from the queries are not caught here and reach the
        /// caller; only failures inside Send are logged.
        /// </summary>
        private async Task RequestSync(string parsedResult)
        {
            // Every case below reads request.UpdatedAt through DateTime.Parse, which uses the
            // current culture; text it cannot read throws FormatException out of this method.
            var request = JsonConvert.DeserializeObject<ClientServerRequest>(parsedResult);

            // A request with no Request name returns here, before either context is resolved from
            // the container.
            if (request.Request == null) return;

            // Both contexts come from the LightInject service locator on each call rather than
            // from fields, so whatever lifetime the container gives them applies to every request.
            var ZenleroContext = ServiceLocator.Current.GetInstance<ZenleroContext>();
            var XmlContext = ServiceLocator.Current.GetInstance<XmlContext>();

            // Each case whose name matches a Constants value sends one frame, except the shooter
            // case, which may send several, and the help-link case, which may send none. A name
            // that matches no case sends nothing.
            switch (request.Request)
            {
                case Constants.ShooterData:


                    // Finds the shooters changed since UpdatedAt; the XML reservation lookup below
                    // runs once per shooter.
                    var shooters = await ZenleroContext.GetShootersLastestSync(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true);

                    // Sends one frame per shooter instead of a single combined frame, so a client
                    // receives as many ShooterData events as there are changed shooters, and none
                    // when the list is empty.
                    foreach (var shooter in shooters)
                    {
                        // Data holds that shooter's reservations for request.ClientId, serialized
                        // to a JSON string, with the shooter ID passed as text and the same
                        // UpdatedAt cutoff applied again.
                        ClientServerRequestResponse response = new()
                        {
                            Request = Constants.ShooterData,
                            Data = JsonConvert.SerializeObject(await XmlContext.GetUpdatedReservationListByDate(request.ClientId, shooter.ID.ToString(), DateTime.Parse(request.UpdatedAt)))
                        };

                        // The response is serialized a second time, so Data travels as an escaped
                        // JSON string inside the outer object, and the client has to parse twice.
                        Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
                    }
                    break;

                // Unlike the table cases that follow, member changes come from a dedicated query,
                // GetMemberChangedDateData, rather than the generic GetUpdatedTable.
                case Constants.MemberChangedData:

                    // ConfigureAwait(true) makes the method resume on the captured context, if
                    // there is one, before it builds and sends the frame.
                    var members = await ZenleroContext.GetMemberChangedDateData(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true);

                    ClientServerRequestResponse responseMember = new()
                    {
                        Request = Constants.MemberChangedData,
                        Data = JsonConvert.SerializeObject(members)
                    };

                    Send(JsonConvert.SerializeObject(responseMember), "Response_" + request.Request);
                    break;

                // From here the cases follow one pattern: GetUpdatedTable<T> with the parsed
                // cutoff, the result serialized into Data, and one frame sent under the request
                // name. Adding a table means adding one more case of this shape.
                case Constants.Attendance:

                    ClientServerRequestResponse responseAttendance = new()
                    {
                        Request = Constants.Attendance,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Attendance>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAttendance), "Response_" + request.Request);
                    break;

                // Each response carries the Constants value it matched as its Request. Because
                // that value equals request.Request, the event name always agrees with the Request
                // field in the payload.
                case Constants.Caliber:
                    ClientServerRequestResponse responseCaliber = new()
                    {
                        Request = Constants.Caliber,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Caliber>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseCaliber), "Response_" + request.Request);
                    break;

                case Constants.CaliberTypes:
                    ClientServerRequestResponse responseCaliberTypes = new()
                    {
                        Request = Constants.CaliberTypes,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<CaliberTypes>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseCaliberTypes), "Response_" + request.Request);
                    break;

                case Constants.AmmunitionCategories:
                    ClientServerRequestResponse responseAmmunitionCategories = new()
                    {
                        Request = Constants.AmmunitionCategories,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<AmmunitionCategories>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAmmunitionCategories), "Response_" + request.Request);
                    break;

                case Constants.Ammunition:
                    ClientServerRequestResponse responseAmmunition = new()
                    {
                        Request = Constants.Ammunition,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Ammunition>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAmmunition), "Response_" + request.Request);
                    break;

                case Constants.WalletTransactionHistory:
                    ClientServerRequestResponse responseWalletTransactionHistory = new()
                    {
                        Request = Constants.WalletTransactionHistory,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<WalletTransactionHistory>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseWalletTransactionHistory), "Response_" + request.Request);
                    break;

                case Constants.SalesDataHistory:
                    ClientServerRequestResponse responseSaleHistory = new()
                    {
                        Request = Constants.SalesDataHistory,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<SalesDataHistory>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseSaleHistory), "Response_" + request.Request);
                    break;

                case Constants.AttendanceHistory:
                    ClientServerRequestResponse responseAttendanceHistory = new()
                    {
                        Request = Constants.AttendanceHistory,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<AttendanceHistory>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAttendanceHistory), "Response_" + request.Request);
                    break;

                // Attendances reads the same Attendance table as the Attendance case above. The
                // two cases differ only in the Request name and the event name they reply with.
                case Constants.Attendances:
                    ClientServerRequestResponse responseAttendances = new()
                    {
                        Request = Constants.Attendances,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Attendance>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAttendances), "Response_" + request.Request);
                    break;

                case Constants.AttendanceStatusType:
                    ClientServerRequestResponse responseAttendanceStatusType = new()
                    {
                        Request = Constants.AttendanceStatusType,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<AttendanceStatusType>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseAttendanceStatusType), "Response_" + request.Request);
                    break;

                case Constants.MemberCategories:
                    ClientServerRequestResponse responseMemberCategories = new()
                    {
                        Request = Constants.MemberCategories,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<MemberCategories>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseMemberCategories), "Response_" + request.Request);
                    break;

                case Constants.Target:
                    ClientServerRequestResponse responseTarget = new()
                    {
                        Request = Constants.Target,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Target>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseTarget), "Response_" + request.Request);
                    break;

                case Constants.UserRoles:
                    ClientServerRequestResponse responseUserRoles = new()
                    {
                        Request = Constants.UserRoles,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<UserRoles>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseUserRoles), "Response_" + request.Request);
                    break;

                case Constants.WeaponCategory:
                    ClientServerRequestResponse responseWeaponCategory = new()
                    {
                        Request = Constants.WeaponCategory,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<WeaponCategory>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseWeaponCategory), "Response_" + request.Request);
                    break;

                case Constants.SytarexResults:
                    ClientServerRequestResponse responseSytarexResults = new()
                    {
                        Request = Constants.SytarexResults,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<SytarexResults>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseSytarexResults), "Response_" + request.Request);
                    break;

                case Constants.WeaponTypes:
                    ClientServerRequestResponse responseWeaponTypes = new()
                    {
                        Request = Constants.WeaponTypes,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<WeaponTypes>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseWeaponTypes), "Response_" + request.Request);
                    break;

                case Constants.UserTagTypes:
                    ClientServerRequestResponse responseUserTagTypes = new()
                    {
                        Request = Constants.UserTagTypes,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<UserTagTypes>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseUserTagTypes), "Response_" + request.Request);
                    break;

                case Constants.UserTags:
                    ClientServerRequestResponse responseUserTags = new()
                    {
                        Request = Constants.UserTags,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<UserTags>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseUserTags), "Response_" + request.Request);
                    break;

                case Constants.Weapons:
                    ClientServerRequestResponse responseWeapons = new()
                    {
                        Request = Constants.Weapons,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Weapons>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseWeapons), "Response_" + request.Request);
                    break;

                case Constants.CanteenItems:
                    ClientServerRequestResponse responseCanteenItems = new()
                    {
                        Request = Constants.CanteenItems,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<CanteenItems>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseCanteenItems), "Response_" + request.Request);
                    break;

                case Constants.IntroduceeRegister:
                    ClientServerRequestResponse responseIntroduceeRegister = new()
                    {
                        Request = Constants.IntroduceeRegister,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<IntroduceeRegister>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseIntroduceeRegister), "Response_" + request.Request);
                    break;

                case Constants.WeaponsHandoutHistory:
                    ClientServerRequestResponse responseWeaponsHandoutHistory = new()
                    {
                        Request = Constants.WeaponsHandoutHistory,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<WeaponsHandoutHistory>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseWeaponsHandoutHistory), "Response_" + request.Request);
                    break;

                case Constants.SytarexTypes:
                    ClientServerRequestResponse responseSytarexTypes = new()
                    {
                        Request = Constants.SytarexTypes,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<SytarexTypes>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseSytarexTypes), "Response_" + request.Request);
                    break;

                case Constants.SytarexCards:
                    ClientServerRequestResponse responseSytarexCards = new()
                    {
                        Request = Constants.SytarexCards,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<SytarexCards>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseSytarexCards), "Response_" + request.Request);
                    break;

                case Constants.Setting:
                    ClientServerRequestResponse responseSetting = new()
                    {
                        Request = Constants.Setting,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<Setting>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseSetting), "Response_" + request.Request);
                    break;

                case Constants.UserSettings:
                    ClientServerRequestResponse responseUserSettings = new()
                    {
                        Request = Constants.UserSettings,
                        Data = JsonConvert.SerializeObject(await ZenleroContext.GetUpdatedTable<UserSettings>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true))
                    };

                    Send(JsonConvert.SerializeObject(responseUserSettings), "Response_" + request.Request);
                    break;

                // Help links are loaded into a local first, unlike the other table cases, so their
                // Content can be changed before they are serialized.
                case Constants.Helplinks:
                    var helplinks = await ZenleroContext.GetUpdatedTable<Helplinks>(DateTime.Parse(request.UpdatedAt)).ConfigureAwait(true);

                    // When the query returns null, no frame is sent for this request.
                    if (helplinks != null && helplinks.Count() >= 0)
                    {
                        // Every help link is sent with an empty Content, so clients get the rows
                        // changed since the cutoff but not their content bodies. This clears the
                        // objects in the query result, not copies of them.
                        foreach (var helplink in helplinks) helplink.Content = string.Empty;

                        ClientServerRequestResponse responseHelplinks = new()
                        {
                            Request = Constants.Helplinks,
                            Data = JsonConvert.SerializeObject(helplinks)
                        };

                        Send(JsonConvert.SerializeObject(responseHelplinks), "Response_" + request.Request);
                    }
                    break;

                // Unrecognized names send nothing and raise no error, so a client waiting on an
                // unknown request receives no reply.
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes one frame in server-sent-event text form: an "event:" line, a "data:" line and a
        /// blank line. For example, eventArgs "Response_X" with data {"a":1} becomes "event:
        /// Response_X\ndata: {"a":1}\n\n". Newtonsoft's default unindented output escapes newlines
        /// inside strings, so the JSON stays on one data line and does not split the frame.
        /// </summary>
        private void Send(string serializeData, string eventArgs)
        {
            try
            {
                // When _eventStream is null the frame is dropped without an error. The text is
                // encoded with Encoding.Default before the bytes are written.
                if (_eventStream != null)
                    _eventStream.Write(Encoding.Default.GetBytes($"event: {eventArgs}\ndata: {serializeData}\n\n"));
            }
            catch (Exception Ex)
            {
                // Write failures are logged and swallowed, so the rest of a request, such as later
                // frames in the shooter loop, still runs after a failed write.
                Ex.Log();
            }
        }
        #endregion

        #region DeltaSyncConnect
        /// <summary>
        /// The New Relic Trace attribute has the agent record calls to this method as part of the
        /// surrounding transaction.
        /// </summary>
        [Trace]
        private async Task DeltaSyncConnect(object state)
        {
            // Nothing is sent until _connected is set. Every call made while it is false is a
            // no-op.
            if (!_connected) return;

            try
            {
                // The Connect frame is sent under the event name "Response_Connect", built the
                // same way RequestSync builds its event names.
                ClientServerRequestResponse response = new() { Request = "Connect", };

                // Data is a freshly constructed ConnectData serialized to a JSON string, so this
                // frame uses the same double-serialized shape as the sync responses.
                response.Data = JsonConvert.SerializeObject(new ConnectData());
                Send(JsonConvert.SerializeObject(response), "Response_" + response.Request);
            }
            catch (Exception Ex)
            {
                // Errors raised while serializing are logged here as well. A failed write has
                // already been logged and swallowed inside Send.
                Ex.Log();
            }
        }

        /// <summary>
        /// The New Relic Transaction attribute has the agent treat each call as its own
        /// transaction, so any traced calls it makes are grouped under it.
        /// </summary>
        [Transaction]
        private async Task RequestDeltaSyncClientConnect(string updatedAt, string? clientId)
        {
            // Builds the request as an object in code with Data set to a one-item "Connect" list
            // and with the given ClientId and UpdatedAt. The UpdatedAt text must be readable by
            // DateTime.Parse in any RequestSync case it reaches.
            var payload = new RequestDeltaSyncClientConnect { Data = ["Connect"], ClientId = clientId, UpdatedAt = updatedAt, };

            // Round-trips the payload through JSON so it can reuse RequestSync. Which case runs
            // depends on the Request value ClientServerRequest reads from this JSON; if that value
            // is null, RequestSync returns without sending anything.
            await RequestSync(JsonConvert.SerializeObject(payload)).ConfigureAwait(true);
        }
        #endregion
    }
}
