/*
 * Turns each incoming JSON message into a ClientServerRequest and dispatches on its Request name
 * to a DbContext call. Each call is scoped by the request's ProgramCode and App.SelectedStorage,
 * and the answer goes out through Send on the channel "Response_" plus that name. Lookups run
 * inline and send their serialized result bare. Saves, removals and outbound sends are queued with
 * Task.Run and answer with a ClientServerRequestResponse built from
 * App.Engine.CommunicationsPassword once their database call finishes. OnDataReceivedDatabased
 * serves the full request set, while OnDataReceivedUserSettingsOnly answers only SaveUserSetting
 * and SetShooterStatus. Any failure raised before work is queued is logged and sent back as a
 * response carrying the exception message and stack trace.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async void HandleDataReceived(string data)
    {
    }

    /// <summary>
    /// Handles one raw message per call. It is async void, so the caller cannot await it and gets
    /// no exception from it. The only await is the slow-response alert at the end, so everything up
    /// to that point runs on the calling thread. Queued cases return almost at once, while lookups
    /// block the caller until the database has answered and Send has been called.
    /// </summary>
    private async void OnDataReceivedDatabased(string data)
    {
        // Declared outside the try so the catch can still put the request name into its error
        // reply. It stays null when deserialization throws, and the reply then carries just
        // "Response_" as its ID and channel.
        ClientServerRequest? request = null;
        try
        {
            // If data is the JSON literal null, Newtonsoft returns null. The switch's read of
            // request.Request then throws NullReferenceException, which the catch turns into an
            // error reply under "Response_".
            request = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            {
                // Times the work done in this method for the warning after the switch. For queued
                // cases this covers only the queuing, because their database calls run after this
                // method has moved past the switch.
                Stopwatch watch = Stopwatch.StartNew();
                // Matching is exact and case-sensitive, and a null Request falls to default. The
                // same name, prefixed with "Response_", is used both as the RequestID and as the
                // channel handed to Send. A client waiting on "Response_GetCalibers" therefore
                // receives the GetCalibers answer and nothing else.
                switch (request.Request)
                {
                    case "SaveShooter":
                    {
                            // Queued so the receive path returns before the save has run. An
                            // exception thrown inside this lambda surfaces on the pool thread
                            // after the try block has been left, so the catch at the end of this
                            // method never sees it and sends no error reply for it.
                            Task.Run(async () =>
                            {
                                // request.Data holds the ShooterDataModel as JSON text nested
                                // inside the outer JSON message, so it is deserialized a second
                                // time. The two true flags are passed to SaveShooter as given.
                                var result = await DbContext.SaveShooter(request.ProgramCode, JsonConvert.DeserializeObject<ShooterDataModel>(request.Data), App.SelectedStorage, true, true);

                                // The save result's ToString becomes the reply's Data, so the
                                // client gets the outcome as text under RequestID
                                // "Response_SaveShooter".
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = result.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result} for {ShooterId}", request.Request, result, request.Request);
                            }).Forget();

                            // Written on the receiving thread right after queuing, so it can
                            // appear in the log before the queued save has produced its own
                            // entries.
                            _Log.LogDebug("Queued work for processing {request}", request.Request);
                        break;
                    }
                    case "AddShooterAttendance":
                    {
                            Task.Run(async () =>
                            {
                                // The Attendance payload supplies only ShooterId and Date to the
                                // database call. Any other fields the client sends are
                                // deserialized but not used here.
                                var data = JsonConvert.DeserializeObject<Attendance>(request.Data);
                                // The result is only logged. The reply below always carries an
                                // empty Data string, so the client learns that the call finished
                                // but not its outcome.
                                var result = await DbContext.AddShooterAttendance(request.ProgramCode, data.ShooterId, data.Date, App.SelectedStorage);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {result}", request.Request, result);
                            }).Forget();
                        break;
                    }
                    case "GetWeaponCategories":
                    {
                            // From here on, each lookup case logs, reads, sends and logs again,
                            // all synchronously on the receiving thread, with no Task.Run.
                            _Log.LogDebug("Processing {request}", request.Request);
                            // The trailing true is passed as given. Because this call is
                            // synchronous, the receive path waits until the categories are loaded.
                            var response = DbContext.GetWeaponCategories(request.ProgramCode, App.SelectedStorage, true);

                            // The list is serialized bare rather than wrapped in
                            // ClientServerRequestResponse. A lookup reply therefore has no
                            // RequestID or password of its own, and the client tells it apart only
                            // by the channel name given to Send.
                            string json = JsonConvert.SerializeObject(response);
                            Send(json, "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "GetCalibers":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Same lookup pattern as GetWeaponCategories. The calibers list goes
                            // out as a bare JSON array on "Response_GetCalibers".
                            var response = DbContext.GetCalibers(request.ProgramCode, App.SelectedStorage, true);

                            string json = JsonConvert.SerializeObject(response);
                            Send(json, "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "GetWeaponHandout":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // GetWeaponHandouts takes an extra flag before the trailing true. Both
                            // are passed as given, and the request name here is singular while the
                            // database call is plural.
                            var response = DbContext.GetWeaponHandouts(request.ProgramCode, App.SelectedStorage, false, true);

                            var json = JsonConvert.SerializeObject(response);
                            Send(json, "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {response}", request.Request, response);
                        break;
                    }
                    case "SaveWeapon":
                    {
                            Task.Run(async () =>
                            {
                                // Logged inside the queued task, so this entry marks when the save
                                // actually starts rather than when it was received.
                                _Log.LogDebug("Processing {request}", request.Request);
                                // SaveWeapon is a wrapper payload. Only its Weapon member reaches
                                // the database, so other wrapper fields are deserialized and
                                // ignored.
                                var data = JsonConvert.DeserializeObject<SaveWeapon>(request.Data);
                                var response = await DbContext.SaveWeapon(request.ProgramCode, data.Weapon, App.SelectedStorage, true, true);

                                // The reply Data is the Id of the weapon returned by SaveWeapon,
                                // as text. This gives the client the Id the stored record carries
                                // after the save.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.Id.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetWeapons":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // GetWeapons takes three flags, false, false and true, passed as
                            // given. The full list is sent bare.
                            var response = DbContext.GetWeapons(request.ProgramCode, App.SelectedStorage, false, false, true);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveWeapon":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // Removal reuses the SaveWeapon wrapper and reads only Weapon.Id,
                                // so a client deletes a weapon by sending the whole wrapped
                                // record. A payload without Weapon throws NullReferenceException
                                // inside the queued task, after this method's try has been left.
                                var response = await DbContext.RemoveWeapon(request.ProgramCode, JsonConvert.DeserializeObject<SaveWeapon>(request.Data).Weapon.Id, App.SelectedStorage, true, true);

                                // Unlike SaveWeapon, the removal reply carries an empty Data
                                // string. The removal result only appears in the debug log.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetAmmunitionCategories":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Same synchronous lookup pattern. The ammunition categories are sent
                            // as a bare JSON array.
                            var response = DbContext.GetAmmunitionCategories(request.ProgramCode, App.SelectedStorage, true);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveAmmunition":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // The whole Ammunition object from the payload is passed on, not a
                                // wrapper as with weapons.
                                var data = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                                var response = await DbContext.SaveAmmunition(request.ProgramCode, data, App.SelectedStorage, true, true);
                    
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = ""}), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetAmmunition":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Same lookup pattern. The result of GetAmmunition is serialized as
                            // is.
                            var response = DbContext.GetAmmunition(request.ProgramCode, App.SelectedStorage, true);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveAmmunition":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // Removal by Ammunition.Id, read from a full Ammunition payload.
                                // Only the Id matters to the database call.
                                var response = await DbContext.RemoveAmmunition(request.ProgramCode, JsonConvert.DeserializeObject<Ammunition>(request.Data).Id, App.SelectedStorage, true, true);

                                // This removal, unlike most others, puts its result into the reply
                                // as text, so the client can see the removal outcome.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "SaveTarget":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // The Target payload is saved whole. The reply below is empty,
                                    // so the client cannot read the saved record back from it.
                                    var data = JsonConvert.DeserializeObject<Target>(request.Data);
                                    var response = await DbContext.SaveTarget(request.ProgramCode, data, App.SelectedStorage, true, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetWalletTransactionHistory":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Loads every wallet transaction row for the program. The loop below
                            // then reduces this to the leading run of distinct sequence counters.
                            var all = DbContext.GetWalletTransactionHistory(request.ProgramCode, App.SelectedStorage, true);

                            List<WalletTransactionHistory> history = new List<WalletTransactionHistory>();
                            // Walks the rows from the highest TransactionSequenceCounter down and
                            // stops at the first counter already taken. For counters 9, 8, 8, 7
                            // the reply holds the rows for 9 and 8, the loop ends on the second 8,
                            // and 7 is never sent. An empty source sends [].
                            foreach (var h in all.OrderByDescending(o => o.TransactionSequenceCounter))
                            {
                                // Any rescans the rows collected so far, so each step costs the
                                // current list length and the whole pass grows with the square of
                                // the rows kept.
                                if (history.Any(o => o.TransactionSequenceCounter == h.TransactionSequenceCounter))
                                    break;
                                history.Add(h);
                            }

                            // The trimmed list is sent bare, newest counter first, in the same
                            // order the loop built it.
                            Send(JsonConvert.SerializeObject(history), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, history);
                        break;
                    }
                    case "SaveSalesDataHistory":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A SalesDataHistory payload is stored through
                                    // SaveSalesDataHistory. The same payload type also feeds the
                                    // SaveSalesItem case further down, which goes through
                                    // SaveSalesH instead.
                                    var data = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                                    var response = await DbContext.SaveSalesDataHistory(request.ProgramCode, data, App.SelectedStorage, true);

                                    // The reply Data is the HistoryId of the stored record, as
                                    // text, so the client can refer to the entry it just created.
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.HistoryId.ToString() }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response.HistoryId.ToString());
                                }).Forget();
                        break;
                    }
                    case "GetAttendanceHistory":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);

                            // The cutoff starts at the current time and is moved back only when
                            // history is not kept indefinitely. The filter further down applies it
                            // only when a specific year was requested.
                            var defaultHistoryPeriod = DateTime.Now;
                            // The setting value is text. The ?. operator yields null if no setting
                            // object comes back, and the next line treats null as false.
                            var keepAttendanceHistoryIndefinite = DbContext.GetSetting(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, "KeepAttendanceHistoryIndefinite", false, true)?.Value;
                            // bool.TryParse ignores case, so "true", "True" and "TRUE" keep
                            // history indefinitely. Null, empty or any other text counts as false.
                            bool useKeepAttendanceHistoryIndefinite = bool.TryParse(keepAttendanceHistoryIndefinite, out bool selectionKeepAttendanceHistoryIndefinite) && selectionKeepAttendanceHistoryIndefinite;
                            if (useKeepAttendanceHistoryIndefinite == false)
                            {
                                // The months setting defaults to "6" and is read only when history
                                // is not kept indefinitely.
                                var keepAttendanceHistoryForMonths = DbContext.GetSetting(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, "KeepAttendanceHistoryForMonths", "6", true)?.Value;
                                // A setting of "3" puts the cutoff three months before now, and a
                                // missing or non-numeric value falls back to 6. The value is
                                // negated before AddMonths, so "-2" would give a cutoff two months
                                // ahead of now.
                                defaultHistoryPeriod = DateTime.Now.AddMonths(-(int.TryParse(keepAttendanceHistoryForMonths, out int selection) ? selection : 6));
                            }

                            // year stays empty when Data is not an integer, is null, or equals the
                            // current year. Otherwise it holds that year as text, and selection2
                            // keeps the same number for the date filter below.
                            var year = int.TryParse(request.Data, out int selection2) != true || selection2 == DateTime.Now.Year ? "" : selection2.ToString();
                            // The year text goes to the database call as well, with an empty
                            // string standing for the current-year request. The false and true
                            // flags are passed as given.
                            var all = DbContext.GetAttendanceHistory(request.ProgramCode, App.SelectedStorage, false, true, year);

                            List<AttendanceHistory> history = new List<AttendanceHistory>();
                            // With year empty nothing is filtered out. With a year set, a row
                            // passes only if it falls in that calendar year and is not older than
                            // the cutoff. For example, with six-month retention and a request for
                            // last year, only last year's rows from within the past six months are
                            // returned.
                            foreach (var h in all
                                         .Where(o => year == "" || (o.ChangeDateTime >= defaultHistoryPeriod &&
                                                                    o.ChangeDateTime.Year ==
                                                                    selection2))
                                         .OrderByDescending(o => o.AttendanceSequenceCounter))
                            {
                                // The stop-on-duplicate rule only takes effect when year is empty,
                                // and then it works like the wallet history loop. When a year is
                                // given, every filtered row is added in descending counter order,
                                // repeated counters included.
                                if (history.Any(o => o.AttendanceSequenceCounter == h.AttendanceSequenceCounter && year == "") && year == "")
                                    break;
                                history.Add(h);
                            }

                            // The list goes out bare, ordered by AttendanceSequenceCounter from
                            // highest to lowest.
                            Send(JsonConvert.SerializeObject(history), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, history);
                        break;
                    }
                    case "SaveCaliberType":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // A CaliberTypes payload is saved whole. The trailing true is
                                // passed as given, and the reply below is empty.
                                var data = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                                var response = await DbContext.SaveCaliberType(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetCaliberTypes":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // GetCaliberTypes is called with false, unlike GetCalibers above,
                            // which passes true. The list is sent bare.
                            var response = DbContext.GetCaliberTypes(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveCaliberType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // The whole CaliberTypes record is deserialized, but only its
                                    // Id is used for the removal.
                                    var data = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                                    var response = await DbContext.RemoveCaliberType(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveWeaponType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A WeaponTypes payload is saved whole, following the same
                                    // pattern as caliber types.
                                    var data = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
                                    var response = await DbContext.SaveWeaponType(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetWeaponTypes":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Same lookup pattern as the type lists above, with the flag false.
                            // The result is serialized directly.
                            var response = DbContext.GetWeaponTypes(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveWeaponType":
                        {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // Only data.Id reaches RemoveWeaponType. The rest of the
                                // deserialized WeaponTypes record is discarded.
                                var data = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
                                var response = await DbContext.RemoveWeaponType(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "SaveAttendanceStatusType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // An AttendanceStatusType is saved whole. The save result only
                                    // appears in the debug log.
                                    var data = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
                                    var response = await DbContext.SaveAttendanceStatusType(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetAttendanceStatusTypes":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // If Data equals bool.TrueString ("True", exact case), the flag passed
                            // is false and only the status whose Reason is "Aanwezig" is sent, or
                            // null when none matches. Any other Data, including lowercase "true",
                            // passes true and sends the whole list.
                            var response = DbContext.GetAttendanceStatusTypes(request.ProgramCode, App.SelectedStorage, request.Data != bool.TrueString);

                            Send(JsonConvert.SerializeObject(request.Data == bool.TrueString ? response.FirstOrDefault(o => o.Reason == "Aanwezig") : response), "Response_" + request.Request);

                            // The log always shows the full list, even when only the single
                            // matching status was sent.
                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveAttendanceStatusType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // Only data.Id is used for the removal. The reply carries no
                                    // data.
                                    var data = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
                                    var response = await DbContext.RemoveAttendanceStatusType(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveMemberCategory":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A MemberCategories payload is saved whole, following the
                                    // common save pattern.
                                    var data = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
                                    var response = await DbContext.SaveMemberCategory(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetMemberCategories":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Member categories are read with the flag false and sent bare.
                            var response = DbContext.GetMemberCategories(request.ProgramCode, App.SelectedStorage, false);


                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveMemberCategory":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // Removal by the Id inside a full MemberCategories payload.
                                    var data = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
                                    var response = await DbContext.RemoveMemberCategory(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveUserRole":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A UserRoles payload is saved whole, and the client receives
                                    // an empty reply.
                                    var data = JsonConvert.DeserializeObject<UserRoles>(request.Data);
                                    var response = await DbContext.SaveUserRole(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetUserRoles":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // User roles are read with the flag false and returned as a bare list.
                            var response = DbContext.GetUserRoles(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveUserRole":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // Only data.Id reaches RemoveUserRole.
                                    var data = JsonConvert.DeserializeObject<UserRoles>(request.Data);
                                    var response = await DbContext.RemoveUserRole(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveCanteenItem":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A CanteenItems payload is saved first. The cache rotation
                                    // below starts only after this await completes, so it always
                                    // follows the stored change.
                                    var data = JsonConvert.DeserializeObject<CanteenItems>(request.Data);
                                    var response = await DbContext.SaveCanteenItem(request.ProgramCode, data, App.SelectedStorage, true);

                                    // The cache rotation is queued separately, so the reply below
                                    // goes out without waiting for the setting write or the cache
                                    // reset.
                                    Task.Run(() =>
                                    {
                                        // Reads the "CantineItemFileCache" setting with an empty
                                        // default, through the current App.SelectedWorkspace.
                                        var setting = DbContext.GetSetting(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, "CantineItemFileCache", "", true);
                                        // Every field of the existing setting is copied except
                                        // Value, which gets a file name built around a new Guid.
                                        // Keeping Id means the same setting record is overwritten,
                                        // and each save points the cache at a name no earlier save
                                        // has used.
                                        DbContext.SaveSetting(request.ProgramCode, new Setting
                                        {
                                            DataSource = App.SelectedStorage,
                                            Description = setting.Description,
                                            Id = setting.Id,
                                            Ignore = setting.Ignore,
                                            MakeEncrypted = setting.MakeEncrypted,
                                            MakePublic = setting.MakePublic,
                                            SyncAllowed = setting.SyncAllowed,
                                            Name = setting.Name,
                                            Value = $"__Application_Settings_directory___{Guid.NewGuid()}.json"
                                        }, App.SelectedStorage, true);
                                        // Cleared only after the new name has been saved, so
                                        // SelectionHelpers no longer holds the canteen list that
                                        // was loaded before this change.
                                        SelectionHelpers.CachedCanteenData = null;
                                    }).Forget();

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetCanteenItems":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // The last flag is true only when Data is exactly "true" or "1". Here
                            // "True" counts as false, unlike GetAttendanceStatusTypes, which
                            // compares against bool.TrueString.
                            var response = DbContext.GetCanteenItems(request.ProgramCode, App.SelectedStorage, false, (request.Data == "true" || request.Data == "1"));

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveCanteenItem":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<CanteenItems>(request.Data);
                                    // The item is removed by Id before the cache rotation below
                                    // runs.
                                    var response = await DbContext.RemoveCanteenItem(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    // Same cache rotation as SaveCanteenItem: a fresh file name
                                    // and a cleared SelectionHelpers.CachedCanteenData, so
                                    // removals invalidate the cache as well.
                                    Task.Run(() =>
                                    {
                                        var setting = DbContext.GetSetting(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, "CantineItemFileCache", "", true);
                                        DbContext.SaveSetting(request.ProgramCode, new Setting
                                        {
                                            DataSource = App.SelectedStorage,
                                            Description = setting.Description,
                                            Id = setting.Id,
                                            Ignore = setting.Ignore,
                                            MakeEncrypted = setting.MakeEncrypted,
                                            MakePublic = setting.MakePublic,
                                            SyncAllowed = setting.SyncAllowed,
                                            Name = setting.Name,
                                            Value = $"__Application_Settings_directory___{Guid.NewGuid()}.json"
                                        }, App.SelectedStorage, true);
                                        SelectionHelpers.CachedCanteenData = null;
                                    }).Forget();

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveWallet":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // A Wallet payload is saved whole, and its ShooterId is reused for
                                // the reply.
                                var data = JsonConvert.DeserializeObject<Wallet>(request.Data);
                                var response = await DbContext.SaveWallet(request.ProgramCode, data, App.SelectedStorage, true);

                                // The reply Data is the ShooterId taken from the incoming payload,
                                // not from the save result. It is echoed even if the stored wallet
                                // differs.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = data.ShooterId.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetWallet":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // The wallet list is read with false and true, passed as given, and
                            // sent bare.
                            var response = DbContext.GetWallet(request.ProgramCode, App.SelectedStorage, false, true);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveSalesItem":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // The sales payload drives everything below. Its Type and
                                    // Items decide whether anything is stored at all.
                                    var data = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);

                                    // A shooting-card sale whose Items are null or empty gets an
                                    // immediate reply and nothing is stored. The ?.Any() != true
                                    // test covers both the null and the empty case.
                                    if (data.Type == SalesType.SellShootingCard && data.Items?.Any() != true)
                                    {
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + request.Request,
                                            Data = new Guid().ToString()
                                        }), "Response_" + request.Request);
                                    }
                                    else
                                    {
                                        // From this point a sale is actually processed, and the
                                        // client id is logged for tracing.
                                        _Log.LogDebug("Processing {request} for client {client}", request.Request, data.ClientId);

                                        // First snapshot of the lookup lists, read with the flag
                                        // false, used to decide whether they are behind the latest
                                        // sales history.
                                        var calibers = DbContext.GetCalibers(request.ProgramCode, App.SelectedStorage, false);
                                        var weaponCategories = DbContext.GetWeaponCategories(request.ProgramCode, App.SelectedStorage, false);
                                        // Picks the first status whose Reason is "Aanwezig", or
                                        // null when none exists.
                                        var attendanceStatus = DbContext.GetAttendanceStatusTypes(request.ProgramCode, App.SelectedStorage, false).FirstOrDefault(o => o.Reason == "Aanwezig");

                                        // Takes the highest HistoryId across calibers, weapon
                                        // categories and the chosen status. With a caliber maximum
                                        // of 40, a category maximum of 55 and a status HistoryId
                                        // of 30, the result is 55.
                                        var biggestOldHistoryId = calibers.Max(o => o.HistoryId);
                                        if (biggestOldHistoryId < weaponCategories.Max(o => o.HistoryId))
                                            biggestOldHistoryId = weaponCategories.Max(o => o.HistoryId);

                                        if (biggestOldHistoryId < attendanceStatus.HistoryId)
                                            biggestOldHistoryId = attendanceStatus.HistoryId;

                                        // The HistoryId of the next sales handout history entry is
                                        // compared with the snapshot's highest value to decide
                                        // whether the lookup lists need refreshing.
                                        var biggestHistoryId = DbContext.GetNextSalesHandoutHistory(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, true).HistoryId;

                                        // Shows the client id and both numbers in an alert.
                                        // Processing continues only after this awaited call
                                        // completes.
                                        await App.DisplayAlert("Sync", $"{data.ClientId}-{biggestOldHistoryId} < {biggestHistoryId}", "ok");

                                        // Continuing the example, a next id of 60 exceeds 55, so a
                                        // shooting-card sale takes the refresh path. An id of 55
                                        // or lower sends every sale to the else branch with the
                                        // first snapshot unchanged.
                                        if (biggestHistoryId > biggestOldHistoryId && data.Type == SalesType.SellShootingCard)
                                        {
                                            // The three reloads are awaited one after another with
                                            // the flag true. Their results are discarded, so only
                                            // whatever the calls do inside DbContext matters here.
                                            await Task.Run(() =>
                                            {
                                                var response = DbContext.GetWeaponCategories(request.ProgramCode, App.SelectedStorage, true);
                                            });

                                            await Task.Run(() =>
                                            {
                                                var response = DbContext.GetCalibers(request.ProgramCode, App.SelectedStorage, true);
                                            });

                                            await Task.Run(() =>
                                            {
                                                var response = DbContext.GetWeaponHandouts(request.ProgramCode, App.SelectedStorage, false, true);
                                            });

                                            // The save itself is queued again, so this outer task
                                            // ends before the sale is stored, and the reply is
                                            // sent from inside the inner task.
                                            Task.Run(async () =>
                                            {
                                                _Log.LogDebug(
                                                    "Processing {request} previously in progress for client {client}",
                                                    request.Request, data.ClientId);

                                                // Re-reads the lists with false after the reloads,
                                                // shadowing the first snapshot, so SaveSalesH gets
                                                // values read after the refresh.
                                                var calibers = DbContext.GetCalibers(request.ProgramCode, App.SelectedStorage, false);
                                                var weaponCategories = DbContext.GetWeaponCategories(request.ProgramCode, App.SelectedStorage, false);
                                                var attendanceStatus = DbContext.GetAttendanceStatusTypes(request.ProgramCode, App.SelectedStorage, false).FirstOrDefault(o => o.Reason == "Aanwezig");

                                                // SaveSalesH receives the sale together with the
                                                // re-read lists and status. Its result's text
                                                // becomes the reply Data.
                                                var response = await DbContext.SaveSalesH(request.ProgramCode, data, App.SelectedStorage, true, calibers, weaponCategories, attendanceStatus);

                                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                                {
                                                    RequestID = "Response_" + request.Request,
                                                    Data = response.ToString()
                                                }), "Response_" + request.Request);

                                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request,
                                                    response);
                                            }).Forget();
                                        }
                                        else
                                        {
                                            // Sales that are not shooting cards but still have a
                                            // newer id reload calibers and weapon categories with
                                            // true, replacing the snapshot. The status is always
                                            // re-read with false.
                                            if (biggestHistoryId > biggestOldHistoryId)
                                            {
                                                calibers = DbContext.GetCalibers(request.ProgramCode, App.SelectedStorage, true);
                                                weaponCategories = DbContext.GetWeaponCategories(request.ProgramCode, App.SelectedStorage, true);
                                                attendanceStatus = DbContext.GetAttendanceStatusTypes(request.ProgramCode, App.SelectedStorage, false).FirstOrDefault(o => o.Reason == "Aanwezig");
                                            }

                                            _Log.LogDebug(
                                                    "Processing {request} with fresh cache for client {client}",
                                                    request.Request, data.ClientId);
                                            // In this branch the save runs directly inside the
                                            // current task, so the reply follows the stored sale
                                            // without another queuing step.
                                            var response = await DbContext.SaveSalesH(request.ProgramCode, data, App.SelectedStorage, true, calibers, weaponCategories, attendanceStatus);

                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.ToString() }), "Response_" + request.Request);

                                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                        }
                                    }
                                }).Forget();
                        break;
                    }
                    case "SendNewRelicAlert":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // Data is a JSON string array. Indexes 0, 1 and 2 are read, so
                                // fewer than three elements throws IndexOutOfRangeException inside
                                // the queued task.
                                var data = JsonConvert.DeserializeObject<string[]>(request.Data);
                                // SaveSalesH gets null sales data and only the alert argument. The
                                // event type is data[0], and one transaction attribute named
                                // data[1] is set to data[2] through With.
                                var response = await DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = data[0] }.With(d => d.SetTransactionAttribute(data[1], data[2])));

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "SendOTelAlert":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                var data = JsonConvert.DeserializeObject<string[]>(request.Data);
                                // The dictionary initializer calls Add, so if data[1] is
                                // "EventType" the duplicate key throws ArgumentException before
                                // SaveSalesH is reached. The alert goes through the alert2
                                // argument rather than alert.
                                var response = await DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object>{ { "EventType", data[0] }, { data[1], data[2] } });

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response.ToString() }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "SetShooterStatus":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                                    // SetShooterStatus stores the full ShooterDataModel through
                                    // SaveShooter, just like the SaveShooter case, but replies
                                    // with empty Data.
                                    var response = await DbContext.SaveShooter(request.ProgramCode, data, App.SelectedStorage, true, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response.ToString());
                                }).Forget();
                        break;
                    }
                    case "StoreWeaponHandoutHistory":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A WeaponHandoutHistory payload is stored as received. The
                                    // store result only reaches the log.
                                    var data = JsonConvert.DeserializeObject<WeaponHandoutHistory>(request.Data);
                                    var response = await DbContext.StoreWeaponHandoutHistory(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "StoreWeaponHandoutHistoryResponse":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // This request carries a SaveWeaponHandoutHistoryResponse
                                    // payload and stores it through its own DbContext method.
                                    var data = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data);
                                    var response = await DbContext.StoreWeaponHandoutHistoryResponse(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveSytarexType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A SytarexTypes payload is saved whole with the trailing
                                    // true.
                                    var data = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);
                                    var response = await DbContext.SaveSytarexType(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetSytarexTypes":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Read with the flag false and sent bare on
                            // "Response_GetSytarexTypes".
                            var response = DbContext.GetSytarexTypes(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveSytarexType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // Only data.Id is passed to RemoveSytarexType.
                                    var data = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);
                                    var response = await DbContext.RemoveSytarexType(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveSytarexResult":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A SytarexResults payload is saved whole, and the reply is
                                    // empty.
                                    var data = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
                                    var response = await DbContext.SaveSytarexResult(request.ProgramCode, data, App.SelectedStorage, true) ;

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetSytarexResults":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Results are read with false and returned as they come from the
                            // database call.
                            var response = DbContext.GetSytarexResults(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveSytarexResult":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // Removal by the Id from a full SytarexResults payload.
                                    var data = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
                                    var response = await DbContext.RemoveSytarexResult(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "SaveSytarexCard":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A SytarexCards payload is saved whole.
                                    var data = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
                                    var response = await DbContext.SaveSytarexCard(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetSytarexCards":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Cards are read with false and sent bare.
                            var response = DbContext.GetSytarexCards(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "RemoveSytarexCard":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
                                    // Only data.Id reaches RemoveSytarexCard.
                                    var response = await DbContext.RemoveSytarexCard(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetNextSytarexCards":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // GetNextSytarexCards follows the same lookup pattern with the flag
                            // false. Data is not read.
                            var response = DbContext.GetNextSytarexCards(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveUserTagType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);
                                    // A UserTagTypes payload is saved whole.
                                    var response = await DbContext.SaveUserTagType(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    // These tag requests use the names Delete and Get in the singular, while the
                    // database methods use Remove and plural names. Clients must send exactly the
                    // names in these cases.
                    case "DeleteUserTagType":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);
                                    // DeleteUserTagType maps to RemoveUserTagType and removes by
                                    // data.Id.
                                    var response = await DbContext.RemoveUserTagType(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetUserTagType":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Returns the whole list from GetUserTagTypes, even though the request
                            // name is singular. Data is ignored.
                            var response = DbContext.GetUserTagTypes(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveUserTag":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<UserTags>(request.Data);
                                    // A UserTags payload goes to SaveUserTags.
                                    var response = await DbContext.SaveUserTags(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "DeleteUserTag":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<UserTags>(request.Data);
                                    // DeleteUserTag removes by data.Id through RemoveUserTags.
                                    var response = await DbContext.RemoveUserTags(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetUserTag":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Sends every user tag from GetUserTags. Nothing in the request
                            // narrows the list.
                            var response = DbContext.GetUserTags(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveUserSetting":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // This full dispatcher only saves the user settings. The alert
                                // throttling in OnDataReceivedUserSettingsOnly does not run here.
                                var data = JsonConvert.DeserializeObject<UserSettings>(request.Data);
                                var response = await DbContext.SaveUserSettings(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "GetUserSetting":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // Returns all user settings bare, read with the flag false.
                            var response = DbContext.GetUserSettings(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SaveSetting":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    // A Setting payload is saved as sent, including its own
                                    // DataSource field. App.SelectedStorage is passed separately.
                                    var data = JsonConvert.DeserializeObject<Setting>(request.Data);
                                    var response = await DbContext.SaveSetting(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "RemoveSetting":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<Setting>(request.Data);
                                    // Removal by the Id from a full Setting payload.
                                    var response = await DbContext.RemoveSetting(request.ProgramCode, data.Id, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                                }).Forget();
                        break;
                    }
                    case "GetSetting":
                    {
                            _Log.LogDebug("Processing {request}", request.Request);
                            // GetSetting returns every setting through GetSettings. Data does not
                            // select a single entry.
                            var response = DbContext.GetSettings(request.ProgramCode, App.SelectedStorage, false);

                            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                            _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                        break;
                    }
                    case "SendAviationMetars":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // The payload type is spelled PrinoVex.Models.PdfResult to pick
                                // that namespace's PdfResult explicitly.
                                var data = JsonConvert.DeserializeObject<PrinoVex.Models.PdfResult>(request.Data);
                                // The send outcome is awaited, but the reply below carries empty
                                // Data regardless, so success only reaches the log and the two
                                // alerts.
                                var success = await DbContext.SendAviationMetars(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, success);
                                // The two alerts are not awaited. The SendEvent form stores text
                                // values ("True"/"False" and "true"/"false"), while the dictionary
                                // form keeps the raw bools. CloseNotifications is true only when
                                // data.Data.BarcodeType is exactly "Connect".
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "MetarsLog", DummyAttributes = { { "Success", success.ToString() }, { "CloseNotifications", data.Data.BarcodeType == "Connect" ? "true" : "false" } } }).Forget();
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object>{ { "EventType", "MetarsLog" }, { "Success", success }, { "CloseNotifications", data.Data.BarcodeType == "Connect" } }).Forget();
                            }).Forget();
                        break;
                    }
                    case "SendMemberships":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // This case takes an array of PdfResult, unlike
                                // SendAviationMetars, which takes a single one.
                                var data = JsonConvert.DeserializeObject<PrinoVex.Models.PdfResult[]>(request.Data);
                                var success = await DbContext.SendMemberships(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, success);
                                // Records the outcome as a "MembershipsLog" event in both alert
                                // forms, without waiting for either.
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "MembershipsLog", DummyAttributes = { { "Success", success.ToString() } } }).Forget();
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object> { { "EventType", "MembershipsLog" }, { "Success", success } }).Forget();
                            }).Forget();
                        break;
                    }
                    case "SendIntroducees":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // The payload is an IntroduceeRegister from the database models
                                // namespace. The three Aal cases below read the same payload type.
                                var data = JsonConvert.DeserializeObject<PrinoVex.Database.Models.IntroduceeRegister>(request.Data);
                                var success = await DbContext.SendIntroducees(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, success);
                                // Same outcome logging as the other send cases, under the event
                                // type "IntroduceesLog".
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "IntroduceesLog", DummyAttributes = { { "Success", success.ToString() } } }).Forget();
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object> { { "EventType", "IntroduceesLog" }, { "Success", success } }).Forget();
                            }).Forget();
                        break;
                    }
                    case "SendAalRegistrations":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                var data = JsonConvert.DeserializeObject<PrinoVex.Database.Models.IntroduceeRegister>(request.Data);
                                // An IntroduceeRegister payload is handed to SendAalRegistrations,
                                // and the outcome is logged in both alert forms below.
                                var success = await DbContext.SendAalRegistrations(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {success}", request.Request, success);
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "AalRegistrationsLog", DummyAttributes = { { "Success", success.ToString() } } }).Forget();
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object> { { "EventType", "AalRegistrationsLog" }, { "Success", success } }).Forget();
                            }).Forget();
                        break;
                    }
                    case "SendAalFeedback":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<PrinoVex.Database.Models.IntroduceeRegister>(request.Data);
                                    // Same shape as SendAalRegistrations. Only the DbContext
                                    // method and the "AalFeedbackLog" event type differ.
                                    var success = await DbContext.SendAalFeedback(request.ProgramCode, data, App.SelectedStorage, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, success);
                                    DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "AalFeedbackLog", DummyAttributes = { { "Success", success.ToString() } } }).Forget();
                                    DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object> { { "EventType", "AalFeedbackLog" }, { "Success", success } }).Forget();
                                }).Forget();
                        break;
                    }
                    case "SendAalSchedules":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                var data = JsonConvert.DeserializeObject<PrinoVex.Database.Models.IntroduceeRegister>(request.Data);
                                // Same shape again, with "AalSchedulesLog" as the event type.
                                var success = await DbContext.SendAalSchedules(request.ProgramCode, data, App.SelectedStorage, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, success);
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "AalSchedulesLog", DummyAttributes = { { "Success", success.ToString() } } }).Forget();
                                DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert2: new Dictionary<string, object> { { "EventType", "AalSchedulesLog" }, { "Success", success } }).Forget();
                            }).Forget();
                        break;
                    }
                    // Unknown names, including a null Request, return right after logging. No
                    // reply is sent and the timing check is skipped, so a client waiting on that
                    // response channel hears nothing back.
                    default:
                        _Log.LogDebug("Unknown request {request}", request.Request);
                        return;
                }
                // Stopped after the switch. For queued cases the elapsed time covers only the
                // deserialization and the queuing.
                watch.Stop();
                // The threshold is 10000 ms (10 seconds), which in practice only the synchronous
                // lookups can reach. The awaited alert names the slow request and its elapsed
                // time.
                if (watch.ElapsedMilliseconds > 10000)
                    await App.DisplayAlert("Performance waarschuwing", $"In het sync bestand een onverwach langzame responstijd ondervonden. Het onderdeel {request.Request} van de server duurde {watch.ElapsedMilliseconds}ms om af te ronden. Om het programma te beoordelen zou uw feedback op prijs worden gesteld. Stel uw feedback op via Info -> Bugrapport (gekozen keuze is {request.Request}).", "Nee dank u");
            }
        }
        catch (Exception e)
        {
            // Logs the raw message text, because request may be null at this point.
            _Log.LogDebug(e, "Parsing error: {Data}", data);
            // The error reply sets Data to null and carries the exception message and stack trace.
            // With request null, both the RequestID and the channel collapse to "Response_".
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request?.Request, Data = null, ErrorMessage = e.Message, ErrorStackTrace = e.StackTrace }), "Response_" + request?.Request);
        }
    }

    /// <summary>
    /// Reduced dispatcher that serves only SaveUserSetting and SetShooterStatus. It is synchronous,
    /// and both cases queue their work and return at once. Any other name matches no case and is
    /// dropped with no log and no reply.
    /// </summary>
    private void OnDataReceivedUserSettingsOnly(string data)
    {
        // Kept outside the try for the same reason as in the full dispatcher: the catch can name
        // the request, or fall back to "Response_" when parsing failed.
        ClientServerRequest? request = null;
        try
        {
            request = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            {
                // There is no default case here. Names not listed are ignored silently, unlike the
                // full dispatcher, which logs them.
                switch (request.Request)
                {
                    case "SaveUserSetting":
                    {
                            Task.Run(async () =>
                            {
                                _Log.LogDebug("Processing {request}", request.Request);
                                // Inside the lambda, data is the deserialized UserSettings and no
                                // longer the raw message string. The throttle below reads its
                                // Overschrijven, Device and AppVersion.
                                var data = JsonConvert.DeserializeObject<UserSettings>(request.Data);
                                // The save is awaited before the throttle is queued, so an alert
                                // is only considered after the settings have been stored.
                                var response = await DbContext.SaveUserSettings(request.ProgramCode, data, App.SelectedStorage, true);

                                // The alert throttle runs in its own queued task, so the reply
                                // below is not held up by the setting read, the alert or the
                                // write-back.
                                Task.Run(async () =>
                                {
                                    var now = DateTime.Now;
                                    // The default value is "5;" followed by a time one year ago,
                                    // so the first save without an existing setting triggers an
                                    // alert straight away.
                                    var setting = DbContext.GetSetting(request.ProgramCode, App.SelectedStorage, App.SelectedWorkspace, "UserSettingsAlertInterval", $"5;{now.AddYears(-1)}", true);
                                    // The stored value has the form minutes;next-allowed-time,
                                    // separated by a semicolon.
                                    var settings = setting.Value.Split(';');
                                    // "10;…" gives 10 minutes, and a non-numeric first part falls
                                    // back to 5.
                                    var minutes = int.TryParse(settings.First(), out var num) ? num : 5;
                                    // A value without a semicolon, or with an unparseable time,
                                    // counts as one year ago. DateTime is written and parsed with
                                    // the current culture, so a culture change between writes
                                    // makes the parse fail and lets the alert through.
                                    var time = settings.Length > 1 && DateTime.TryParse(settings.LastOrDefault(), out var dt) ? dt : now.AddYears(-1);

                                    // The alert is sent only once the stored time has passed. With
                                    // "10;" and a time earlier than now, it fires; with a time
                                    // still ahead, nothing happens and the setting stays
                                    // unchanged.
                                    if (now > time)
                                    {
                                        // When Overschrijven is null or true, the reason lists the
                                        // device, the app version and
                                        // App.Engine.AuthenticationPasswordTimeout. Only an
                                        // explicit false uses the fixed alternative text.
                                        var result = await DbContext.SaveSalesH(request.ProgramCode, null, App.SelectedStorage, true, alert: new SendEvent { EventType = "UserSettingsAlert" }.With(o => o.SetTransactionAttribute("Reason", data.Overschrijven != false ? $"Device: {data.Device}, AppVersion: {data.AppVersion}, AuthenticationPasswordTimeout: {App.Engine.AuthenticationPasswordTimeout}" : "Overwritten the acceptable access")));
                                        // Writes back the same minutes with a next-allowed time of
                                        // now plus that many minutes. For example, 10 minutes
                                        // suppresses further alerts for the following ten minutes.
                                        // Every other field, including DataSource, is copied from
                                        // the setting that was read.
                                        await DbContext.SaveSetting(request.ProgramCode, new Setting
                                        {
                                            DataSource = setting.DataSource,
                                            Description = setting.Description,
                                            Id = setting.Id,
                                            Ignore = setting.Ignore,
                                            MakeEncrypted = setting.MakeEncrypted,
                                            MakePublic = setting.MakePublic,
                                            SyncAllowed = setting.SyncAllowed,
                                            Name = setting.Name,
                                            Value = $"{minutes};{now.AddMinutes(minutes)}"
                                        }, App.SelectedStorage, true);
                                    }
                                }).Forget();

                                // The empty reply follows the settings save but does not wait for
                                // the throttle task.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);

                                _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response);
                            }).Forget();
                        break;
                    }
                    case "SetShooterStatus":
                            {
                                Task.Run(async () =>
                                {
                                    _Log.LogDebug("Processing {request}", request.Request);
                                    var data = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                                    // Identical to SetShooterStatus in the full dispatcher: the
                                    // whole model is saved through SaveShooter with the same two
                                    // flags.
                                    var response = await DbContext.SaveShooter(request.ProgramCode, data, App.SelectedStorage, true, true);

                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = "" }), "Response_" + request.Request);
                                    
                                    _Log.LogDebug("Sent response to {request}: {Result}", request.Request, response.ToString());
                                }).Forget();
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Only failures before queuing get here, such as malformed JSON or a null request. The
            // raw text is logged.
            _Log.LogDebug(e, "Parsing error: {Data}", data);
            // Same error reply shape as the full dispatcher: null Data, the exception message and
            // the stack trace, on "Response_" plus the request name when it is known.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request?.Request, Data = null, ErrorMessage = e.Message, ErrorStackTrace = e.StackTrace }), "Response_" + request?.Request);
        }
    }
}
