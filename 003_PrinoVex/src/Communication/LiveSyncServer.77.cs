/*
 * Handles one HTTP POST from another processor that carries a single changed record, and applies
 * that record to the local database when the incoming copy is newer. The body is read first. Junk
 * bodies, requests from this machine, and senders with an old or empty version are answered 200
 * and dropped. What remains is deserialized into RequestLiveSyncClientConnect and dispatched on
 * the first change_data_* field that is set. Each branch reads the local row, compares a
 * LastChangeDate, Tick or RevTimestamp, saves when the incoming copy is newer, and on a hub
 * processor rebroadcasts through CommunicationServer. It then pushes its local row to the hub with
 * CommunicationClient.SendLiveSyncToHub before one reply is sent and the response closed.
 */
using PrinoVex.Base;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Serves one incoming live-sync request end to end: validation, record merge, hub
        /// notification, reply and close. Because it is async void, the caller gets no task to
        /// await, so all handling has to happen in here. Everything from deserialization on runs
        /// inside a try whose catch answers 400 and whose finally closes the response. The log
        /// parameter is used only for the body dump; every other message goes to the _Log field.
        /// </summary>
        private async void ProcessRequestServer(HttpListenerContext context, ILogger log)
        {
            // Millisecond tick taken before any work, so the performance line at the end covers
            // reading, dispatch and reply. Plain int subtraction of two TickCount values still
            // gives the right elapsed time if the counter wraps once in between.
            int start_tick = Environment.TickCount;
            // Anything other than POST gets 400. This return sits before the try block, so the
            // finally that closes the response does not run and no performance line is written.
            // The response is left entirely to SendResult on this path.
            if (context == null || context.Request == null || context.Request.HttpMethod != "POST")
            {
                _Log.LogInformation($"LiveUpdateServer got {context.Request.HttpMethod} {context.Request.Url.AbsolutePath} request and is not supported.");
                await SendResult(context, System.Net.HttpStatusCode.BadRequest);
                return;
            }

            string content;
            try
            {
                // Reads the whole request body into one string before any parsing. StreamReader
                // defaults to UTF-8 with byte-order-mark detection, so senders must post text in
                // that encoding or mark it with a BOM.
                System.IO.StreamReader sr = new System.IO.StreamReader(context.Request.InputStream);
                content = sr.ReadToEnd();
            }
            catch (System.Exception ex)
            {
                _Log.LogInformation(ex, "Reading request body in LiveUpdateServer failed.");
                // A failed read aborts the connection instead of sending a status code, so the
                // sender sees a dropped connection. Like the method check above, this return skips
                // both the closing finally and the performance log.
                context.Response.Abort();
                return;
            }
            // The full body, including the complete record payload, is written at information
            // level through the passed-in logger. Log volume therefore grows with every record
            // that is synced.
            log.LogInformation($"LiveUpdateServer got {context.Request.HttpMethod} request {context.Request.Url.AbsolutePath} with: {content}.");
            // Empty bodies and short bodies containing true or false are treated as noise.
            // Example: the body "false" with its quotes is 7 characters, and IndexOf finds the
            // word at position 1, which is above 0, so it is answered and dropped. A real JSON
            // payload of 50 or more characters goes on even if it contains the word true.
            if (string.IsNullOrEmpty(content) ||
                (content.Length < 50 && (content.IndexOf("true", StringComparison.InvariantCultureIgnoreCase) > 0 || content.IndexOf("false", StringComparison.InvariantCultureIgnoreCase) > 0)))
            {
                // Lot´s of (old) processors (pre 2.19.0 version) mistakingly posts "false" 
                // to this endpoint because of a bug in fetching correct ip adresses.
                // These are not actually live change server, therefore we just ignore them :)
                // And not spam the logs with errors
                _Log.LogInformation($"LiveUpdateServer got {context.Request.HttpMethod} url: {context.Request.Url.AbsolutePath} request with invalid content: {content}. Ignoring request");
                // The noise is answered 200 rather than an error, so the sender gets a success
                // status and this node writes one information line instead of an error.
                await SendResult(context, System.Net.HttpStatusCode.OK);
                return;
            }

            // These are the defaults for the single reply sent after the dispatch chain. Every
            // record branch overwrites them with OK and its own message, so only the final else
            // leaves status 500 with no body.
            string response_content = null;
            System.Net.HttpStatusCode status_code = System.Net.HttpStatusCode.InternalServerError;
            try
            {
                // Malformed JSON throws here and ends in the catch below, which answers 400. From
                // this point on every return still passes through the finally that closes the
                // response.
                RequestLiveSyncClientConnect request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(content);
                // A request whose machine_name equals this host's Environment.MachineName is
                // treated as coming from this machine. It is answered OK with a note and nothing
                // is applied. The test compares machine names, even though the reply text quotes
                // the IP address. The early return runs the finally, but it skips the performance
                // line at the end.
                if (request.machine_name == System.Environment.MachineName)
                {
                    response_content = $"Ignored nearby request because ip is the same as requestee: {request.ip_address}";
                    status_code = HttpStatusCode.OK;
                    await SendResult(context, status_code, response_content);
                    return;
                }
                _Log.LogInformation($"Deserialized request from ({request.machine_name}): {request.ip_address}");
                // Senders must state a version. A parsed version below 2.19.0 is answered OK and
                // skipped. For example, "2.18.4" compares lower and is dropped, while "2.19.0" and
                // later go on. If ParseVersionNumber yields null, the version_number != null test
                // lets the request through without a version check.
                if (request.version != null)
                {
                    _Log.LogInformation("Got live sync request from version: " + request.version);
                    var version_number = Generic.ParseVersionNumber(request.version);
                    // The minimum sender version is parsed from this literal on every request.
                    // Raising or lowering the threshold means changing only this string.
                    var version_number_check = Generic.ParseVersionNumber("2.19.0");
                    if (version_number != null && version_number < version_number_check)
                    {
                        _Log.LogInformation($"Live sync request from {request.version} vs {version_number_check} / {version_number}, skipping");
                        await SendResult(context, System.Net.HttpStatusCode.OK, "skipped because version:" + request.version);
                        return;
                    }
                }
                else
                {
                    // A null version is treated like a too-old sender: the request is acknowledged
                    // with 200 so the sender gets a success status, and nothing is applied.
                    _Log.LogInformation("Got live sync request from empty version, skipping!");
                    await SendResult(context, System.Net.HttpStatusCode.OK, "skipped because msi version is empty");
                    return;
                }
                // Exactly one payload is processed per request. The chain tests the change_data_*
                // fields in a fixed order and takes the first non-null one, so a request carrying
                // two payloads only has the earlier one in this order applied. Every record branch
                // has the same shape: read the local row, apply the incoming copy only if it is
                // strictly newer, rebroadcast on a hub, push to the hub, then set OK.
                if (request.change_data_shooter != null)
                {
                    _Log.LogInformation($"[Shooter] Processing request for {request.guid} with rev_timestamp: {request.rev_timestamp}");
                    // The local copy is looked up by request.guid, not by a key inside
                    // change_data_shooter, so the sender must put the record's own guid in the
                    // request for the comparison to hit the right row.
                    ShooterDataModel local_data = await App.Engine.Database.GetShooterData(request.guid);
                    string msg = null;
                    // Last writer wins on LastChangeDate, using a strict less-than. Local 10:00
                    // against incoming 10:05 updates. Equal stamps keep the local copy, so
                    // resending the same record changes nothing. When no local row exists, the
                    // incoming one is always taken.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_shooter.LastChangeDate)
                    {
                        // Both copies are logged as JSON before the write. A null local_data
                        // serializes as the text null, which marks a first insert in the log.
                        _Log.LogInformation($"[Shooter] Modifying {request.guid} because our version is  lower (or entry does not exists): {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_shooter)}");
                        // The result's Data count is reported in the reply as the number of
                        // datapoints modified, and the reply also names request.owner.
                        var change = await App.Engine.Database.ExecuteUpdateShooter(request.change_data_shooter);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp}), {change.Data.Count} datapoint modified, sending way back to requestee: {request.owner}";
                        // Only a hub processor tells its own clients about the change. For
                        // shooters it announces the attendance, not the shooter record itself.
                        if (App.Engine.IsHubProcessor == true)
                        {
                            // The shooter and its current attendance are both fetched because
                            // SendAttendanceAdded takes the shooter together with the attendance
                            // status.
                            var shooter = App.Engine.Database.GetShooter(request.guid);
                            if (shooter != null)
                            {
                                var attendance = await App.Engine.Database.GetCurrentAttendance(request.guid);
                                // Attendance is announced only when it was last updated on the day
                                // given by Generic.Today. Both sides are reduced to .Date, so the
                                // time of day does not matter. A null UpdatedDate, or one on the
                                // previous day, is logged as a skip instead.
                                if (attendance != null && attendance.UpdatedDate != null && attendance.UpdatedDate.Value.Date == Generic.Today.Date)
                                {
                                    await CommunicationServer.SendAttendanceAdded(shooter, attendance.AttendanceStatus);
                                }
                                else if (attendance != null)
                                {
                                    _Log.LogInformation($"[Shooter] Attendance date is not today, skipping");
                                }
                                else
                                {
                                    _Log.LogInformation($"[Shooter] Attendance is not found at all, skipping...");
                                }
                            }
                            else
                            {
                                _Log.LogInformation($"[Shooter] Shooter (guid: {request.guid}) doesn't seem to exists, weird, skipping attendance update");
                            }
                        }
                    }
                    else
                    {
                        // When the incoming copy is a tie or older, nothing is written and msg
                        // stays null. The reply is then 200 with no message content, and both
                        // copies are logged for comparison.
                        _Log.LogInformation($"[Shooter] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_shooter)}");
                    }
                    // This runs after both outcomes. It sends local_data as it was read before any
                    // update (null when no row existed), together with
                    // App.Engine.CurrentRevisionDate, to CommunicationServer.LocalHubIp. Every
                    // branch below repeats this call with its own record type.
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_attendance != null)
                {
                    _Log.LogInformation($"[Attendance] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Attendance is keyed by request.guid through GetCurrentAttendance, the same
                    // lookup the shooter branch uses for its hub announcement.
                    Attendance local_data = await App.Engine.Database.GetCurrentAttendance(request.guid);
                    string msg = null;
                    // Attendance alone compares RevTimestamp instead of LastChangeDate. The
                    // less-than is still strict, so an equal revision is ignored and a missing
                    // local row always accepts the incoming copy.
                    if (local_data == null || local_data.RevTimestamp < request.change_data_attendance.RevTimestamp)
                    {
                        _Log.LogInformation($"[Attendance] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_attendance)}");
                        var change = await App.Engine.Database.ExecuteUpdateAttendance(request.change_data_attendance);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp}), {change.Data.Count} datapoint modified, sending way back to requestee: {request.owner}";
                        // A broadcast needs change.Data.Count above 0 as well as the hub role, so
                        // an update that modified nothing is not announced. The other branches
                        // broadcast after any save on a hub.
                        if (change.Data.Count > 0 && App.Engine.IsHubProcessor == true)
                        {
                            await CommunicationServer.SendAttendanceAdded(request.change_data_attendance);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Attendance] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        // These two lines log through ToString rather than JSON serialization as
                        // in the other branches, so the output depends on how the model types
                        // format themselves.
                        _Log.LogInformation($"{local_data}");
                        _Log.LogInformation($"{request.change_data_attendance}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;

                }
                else if (request.change_data_weapons != null)
                {
                    // msg starts as the skip text, so a processor-generated weapon still gets a
                    // readable OK reply even though nothing is done with it.
                    string msg = $"[Weapons] Skipped request for {request.guid}";
                    // Only weapons whose ProcessorGenerated is null or 0 are merged, since
                    // GetValueOrDefault(0) turns null into 0. Any other value skips the lookup and
                    // the save, and also the hub push inside this block.
                    if (request.change_data_weapons.ProcessorGenerated.GetValueOrDefault(0) == 0)
                    {
                        _Log.LogInformation($"[Weapons] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                        Weapons local_data = await App.Engine.Database.GetWeapon(request.guid);
                        if (local_data == null || local_data.LastChangeDate < request.change_data_weapons.LastChangeDate)
                        {
                            _Log.LogInformation($"[Weapons] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_weapons)}");
                            // SaveWeapon gets true as its second argument. Weapons and calibers
                            // pass true, the type tables and canteen items pass IsHubProcessor ==
                            // false, and the Sytarex and user tag branches pass false.
                            var response = await App.Engine.Database.SaveWeapon(request.change_data_weapons, true);
                            // This reply names the record by its own RowGuid and its change date
                            // formatted yyyyMMdd. The other branches echo request.guid and
                            // rev_timestamp instead.
                            msg = $"Succesfully updated / added: {request.change_data_weapons.RowGuid} ( change date: {request.change_data_weapons.LastChangeDate:yyyyMMdd})";
                            if (App.Engine.IsHubProcessor == true)
                            {
                                CommunicationServer.SendWeaponsChange(request.change_data_weapons); ;
                            }
                        }
                        else
                        {
                            _Log.LogInformation($"[Weapons] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                            _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                            _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_weapons)}");
                        }
                        // The hub push sits inside the non-processor-generated path, so weapons
                        // that are skipped for that reason are never pushed to the hub.
                        await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);

                    }
                    else
                    {
                        _Log.LogInformation($"[Weapons] Ignoring {request.guid} because change type is processor generated");
                    }
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_ammunitioncategories != null)
                {
                    _Log.LogInformation($"[Ammunitions Category] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Ammunition categories, ammunition, targets and most later branches repeat
                    // the shooter pattern, with LastChangeDate as the version stamp and
                    // request.guid as the lookup key.
                    AmmunitionCategories local_data = await App.Engine.Database.GetAmmunitionCategories(request.guid);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_ammunitioncategories.LastChangeDate)
                    {
                        _Log.LogInformation($"[Ammunitions Category] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_ammunitioncategories)}");
                        var response = await App.Engine.Database.SaveAmmunitionCategories(request.change_data_ammunitioncategories);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            // The rebroadcast runs only on a hub and only after the save path, so
                            // a tie or an older copy never reaches the hub's clients.
                            CommunicationServer.SendAmmunitionCategoriesChange(request.change_data_ammunitioncategories);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Ammunitions Category] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_ammunitioncategories)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_ammunition != null)
                {
                    _Log.LogInformation($"[Ammunitions] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Ammunition uses the same newest-LastChangeDate rule. A record stamped the
                    // same as ours is logged for comparison and not written.
                    Ammunition local_data = await App.Engine.Database.GetAmmunition(request.guid);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_ammunition.LastChangeDate)
                    {
                        _Log.LogInformation($"[Ammunitions] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_ammunition)}");
                        var response = await App.Engine.Database.SaveAmmunition(request.change_data_ammunition);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendAmmunitionChange(request.change_data_ammunition);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Ammunitions] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_ammunition)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_target != null)
                {
                    _Log.LogInformation($"[Target] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Targets follow the same rule. On a hub, SendTargetsChange forwards the
                    // incoming record after it has been saved.
                    Target local_data = await App.Engine.Database.GetTarget(request.guid);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_target.LastChangeDate)
                    {
                        _Log.LogInformation($"[Target] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_target)}");
                        var response = await App.Engine.Database.SaveTarget(request.change_data_target);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendTargetsChange(request.change_data_target);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Target] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_target)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_wallettransactionhistory != null)
                {
                    _Log.LogInformation($"[Wallet Transaction History] Processing request for {request.guid} with rev_timestamp {request.rev_timestamp}");
                    // Wallet transaction history arrives as a list and is merged by Tick. Entries
                    // are appended rather than replacing a row.
                    List<WalletTransactionHistory> local_data = await App.Engine.Database.GetWalletTransactionHistory(request.guid);
                    string msg = "History add skipped (not applicable)";

                    // max_tick is the highest Tick already stored for this guid, or 0 when the
                    // lookup returns null. Example: stored ticks 80 and 100 give a max_tick of
                    // 100.
                    var max_tick = local_data?.Max(e => e.Tick) ?? 0;
                    // The gate requires a non-empty list whose first element is newer than
                    // max_tick. With max_tick 100 and incoming ticks 120, 90, 130, the gate passes
                    // on 120. If the first element were 90, the whole batch would go to the ignore
                    // path, whatever later elements hold.
                    if (request.change_data_wallettransactionhistory.Count > 0 && request.change_data_wallettransactionhistory[0].Tick > max_tick)
                    {
                        _Log.LogInformation($"[Wallet Transaction History] Adding {request.change_data_wallettransactionhistory.Count} history because we should have it ({max_tick} vs our {request.change_data_wallettransactionhistory[0].Tick})");
                        var tick_skipped = 0;
                        foreach (var ch in request.change_data_wallettransactionhistory)
                        {
                            // Each element is checked again against the same max_tick captured
                            // before the loop. For 120, 90, 130 the adds are 120 and 130, and 90
                            // is counted as skipped.
                            if (ch.Tick > max_tick)
                            {
                                // AddWalletTransactionHistory is called once per entry, in list
                                // order, with true as its second argument.
                                var response = await App.Engine.Database.AddWalletTransactionHistory(ch, true);
                            }
                            else
                            {
                                _Log.LogInformation($"[Wallet Transaction History] Skipping (not adding) history ({ch.Tick} VS {max_tick}) because we already have it");
                                tick_skipped++;
                            }
                        }
                        // The reported number is list size minus skipped entries: 3 - 1 = 2 in the
                        // example above.
                        msg = $"Added WalletTransactionHistory (hubprocessor origin) {request.change_data_wallettransactionhistory.Count - tick_skipped} for {request.guid}";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            // On a hub, the full incoming list is forwarded, including entries
                            // that were skipped locally.
                            CommunicationServer.SendWalletTransactionHistoryChange(request.change_data_wallettransactionhistory); ;
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Wallet Transaction History] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_wallettransactionhistory)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_sales != null)
                {
                    _Log.LogInformation($"[Sales] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    SalesDataHistory local_data = await App.Engine.Database.GetSalesHistory(request.guid);
                    string msg = null;
                    // Sales history is insert only. When any row exists for the guid, the incoming
                    // copy is ignored whatever its dates, so an existing sale is never changed by
                    // a sync.
                    if (await App.Engine.Database.GetSalesHistory(request.guid) == null) // Insert only, never update
                    {
                        _Log.LogInformation($"[Sales] Modifying {request.guid} because our version is lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_sales)}");
                        var response = await App.Engine.Database.SaveSalesHistory(request.change_data_sales);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendSalesHistoryChange(request.change_data_sales);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Sales] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_sales)}");
                    }
                    // Sales history pushes local_data as it was read before the insert, so a fresh
                    // insert pushes null.
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_attendancehistory != null)
                {
                    _Log.LogInformation($"[Attendance history] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Attendance history is found by a composite key taken from the incoming
                    // record (Guid, ShooterGuid, AttendanceDate and AttendanceStatus) rather than
                    // request.guid alone. A null AttendanceDate is looked up as default(DateTime).
                    AttendanceHistory key = request.change_data_attendancehistory;
                    AttendanceHistory local_data = await App.Engine.Database.GetAttendanceHistoryEntry(key.Guid, key.ShooterGuid, key.AttendanceDate.GetValueOrDefault(), key.AttendanceStatus);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_attendancehistory.LastChangeDate)
                    {
                        _Log.LogInformation($"[Attendance history] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_attendancehistory)}");
                        // The second argument is true only when this node is not a hub, so hubs
                        // and clients save the same record with different flags.
                        var response = await App.Engine.Database.SaveAttendanceHistory(request.change_data_attendancehistory, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendAttendanceHistoryChange(request.change_data_attendancehistory);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Attendance history] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_attendancehistory)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_calibertypes != null)
                {
                    _Log.LogInformation($"[CaliberType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    CaliberTypes local_data = await App.Engine.Database.GetCaliberTypeEntry(request.guid);
                    string msg = null;
                    // Caliber types, weapon types, attendance status types, member categories,
                    // user roles and calibers compare Tick instead of LastChangeDate. For example,
                    // local Tick 5 against incoming 7 saves, and 7 against 7 is ignored.
                    if (local_data == null || local_data.Tick < request.change_data_calibertypes.Tick)
                    {
                        _Log.LogInformation($"[CaliberType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_calibertypes)}");
                        var response = await App.Engine.Database.SaveCaliberTypes(request.change_data_calibertypes, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendCaliberTypesChange(request.change_data_calibertypes);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[CaliberType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_calibertypes)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_weapontypes != null)
                {
                    _Log.LogInformation($"[WeaponType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    WeaponTypes local_data = await App.Engine.Database.GetWeaponTypeEntry(request.guid);
                    string msg = null;
                    // Weapon types use the same Tick rule and the same non-hub flag on save as
                    // caliber types.
                    if (local_data == null || local_data.Tick < request.change_data_weapontypes.Tick)
                    {
                        _Log.LogInformation($"[WeaponType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_weapontypes)}");
                        var response = await App.Engine.Database.SaveWeaponTypes(request.change_data_weapontypes, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendWeaponTypesChange(request.change_data_weapontypes);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[WeaponType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_weapontypes)}");

                    }

                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_attendancestatustype != null)
                {
                    _Log.LogInformation($"[AttendanceStatusType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    AttendanceStatusType local_data = await App.Engine.Database.GetAttendanceStatusTypeEntry(request.guid);
                    string msg = null;
                    // Attendance status types compare Tick. On a hub they are rebroadcast through
                    // SendAttendanceStatusTypeChange after the save.
                    if (local_data == null || local_data.Tick < request.change_data_attendancestatustype.Tick)
                    {
                        _Log.LogInformation($"[AttendanceStatusType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_attendancestatustype)}");
                        var response = await App.Engine.Database.SaveAttendanceStatusType(request.change_data_attendancestatustype, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendAttendanceStatusTypeChange(request.change_data_attendancestatustype);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[AttendanceStatusType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_attendancestatustype)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_membercategories != null)
                {
                    _Log.LogInformation($"[MemberCategories] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    MemberCategories local_data = await App.Engine.Database.GetMemberCategoriesEntry(request.guid);
                    string msg = null;
                    // Member categories compare Tick and save with the non-hub flag. A missing
                    // local row always accepts the incoming copy.
                    if (local_data == null || local_data.Tick < request.change_data_membercategories.Tick)
                    {
                        _Log.LogInformation($"[MemberCategories] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_membercategories)}");
                        var response = await App.Engine.Database.SaveMemberCategories(request.change_data_membercategories, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendMemberCategoriesChange(request.change_data_membercategories);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[MemberCategories] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_membercategories)}");

                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_userroles != null)
                {
                    _Log.LogInformation($"[UserRoles] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    UserRoles local_data = await App.Engine.Database.GetUserRolesEntry(request.guid);
                    string msg = null;
                    // User roles follow the same Tick rule. On a hub the incoming roles are
                    // forwarded through SendUserRolesChange.
                    if (local_data == null || local_data.Tick < request.change_data_userroles.Tick)
                    {
                        _Log.LogInformation($"[UserRoles] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_userroles)}");
                        var response = await App.Engine.Database.SaveUserRoles(request.change_data_userroles, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendUserRolesChange(request.change_data_userroles);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[UserRoles] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_userroles)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_caniteenitems != null)
                {
                    _Log.LogInformation($"[CanteenItems] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    CanteenItems local_data = await App.Engine.Database.GetCanteenItem(request.guid);
                    string msg = null;
                    // Canteen items go back to LastChangeDate as the stamp, but still pass the
                    // non-hub flag to SaveCanteenItem like the Tick-based tables.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_caniteenitems.LastChangeDate)
                    {
                        _Log.LogInformation($"[CanteenItems] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_caniteenitems)}");
                        var response = await App.Engine.Database.SaveCanteenItem(request.change_data_caniteenitems, App.Engine.IsHubProcessor == false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendCanteenItemsChange(request.change_data_caniteenitems);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[CanteenItems] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_caniteenitems)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_wallet != null)
                {
                    _Log.LogInformation($"[Wallet] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    Wallet local_data = await App.Engine.Database.GetWallet(request.guid);
                    string msg = null;
                    // The wallet record itself uses LastChangeDate, and SaveWallet takes no flag.
                    // Its transaction list is synced separately by the Tick-based history branch
                    // above.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_wallet.LastChangeDate)
                    {
                        _Log.LogInformation($"[Wallet] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_wallet)}");
                        var response = await App.Engine.Database.SaveWallet(request.change_data_wallet);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendWalletChange(request.change_data_wallet);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Wallet] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_wallet)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_caliber != null)
                {
                    _Log.LogInformation($"[CaliberModel] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    Caliber local_data = await App.Engine.Database.GetCaliber(request.guid);
                    string msg = null;
                    // Calibers compare Tick and save with true, which matches the weapon branch
                    // rather than the other Tick-based tables.
                    if (local_data == null || local_data.Tick < request.change_data_caliber.Tick)
                    {
                        _Log.LogInformation($"[CaliberModel] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_caliber)}");
                        var response = await App.Engine.Database.SaveCaliber(request.change_data_caliber, true);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendCaliberChange(request.change_data_caliber);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[CaliberModel] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_caliber)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_weaponhandouthistory != null)
                {
                    _Log.LogInformation($"[SaveWeaponHandoutHistory] Processing request for {request.guid} with rev_timestamp {request.rev_timestamp}");
                    WeaponHandOutHistory local_data = await App.Engine.Database.GetWeaponHandoutHistory(request.guid);
                    string msg = "History add skipped (not applicable)";

                    // Weapon handout history is a single record. max_tick is the stored record's
                    // Tick, or 0 when none exists. The first record for a guid is therefore saved
                    // only if its Tick is above 0.
                    var max_tick = local_data?.Tick ?? 0;
                    if (request.change_data_weaponhandouthistory.Tick > max_tick)
                    {
                        _Log.LogInformation($"[SaveWeaponHandoutHistory] Adding history because we should have it ({max_tick} vs our {request.change_data_weaponhandouthistory.Tick})");
                        // The save passes true. This branch sends no hub rebroadcast; it only does
                        // the hub push below.
                        var response = await App.Engine.Database.SaveWeaponHandoutHistory(request.change_data_weaponhandouthistory, true);

                        msg = $"Added WhOtHisOry (hubprocessor origin) for {request.guid}";
                    }
                    else
                    {
                        _Log.LogInformation($"[SaveWeaponHandoutHistory] Skipping (not adding) history ({request.change_data_weaponhandouthistory.Tick} VS {max_tick}) because we already have it");
                    }


                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;

                }
                else if (request.change_data_icctype != null)
                {
                    _Log.LogInformation($"[SYTAREXType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    SytarexTypes local_data = await App.Engine.Database.GetSytarexTypeItem(request.guid);
                    string msg = null;
                    // Sytarex types, results and cards all compare LastChangeDate and save with
                    // false.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_icctype.LastChangeDate)
                    {
                        _Log.LogInformation($"[SYTAREXType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_icctype)}");
                        var response = await App.Engine.Database.SaveSytarexType(request.change_data_icctype, false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendSytarexTypesChange(request.change_data_icctype);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[SYTAREXType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_icctype)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_iccresult != null)
                {
                    _Log.LogInformation($"[SYTAREXType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Sytarex results are keyed by request.guid and compared on LastChangeDate
                    // like the types above. They reuse the same log tag text as the types branch.
                    SytarexResults local_data = await App.Engine.Database.GetSytarexResultItem(request.guid);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_iccresult.LastChangeDate)
                    {
                        _Log.LogInformation($"[SYTAREXType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_iccresult)}");
                        var response = await App.Engine.Database.SaveSytarexResults(request.change_data_iccresult, false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendSytarexResultsChange(request.change_data_iccresult);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[SYTAREXType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_iccresult)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_icccard != null)
                {
                    _Log.LogInformation($"[SYTAREXCard] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // GetSytarexCardItem receives null as its second argument, so request.guid is
                    // the only value supplied for the lookup.
                    SytarexCards local_data = await App.Engine.Database.GetSytarexCardItem(request.guid, null);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_icccard.LastChangeDate)
                    {
                        _Log.LogInformation($"[SYTAREXCard] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_icccard)}");

                        var response = await App.Engine.Database.SaveSytarexCard(request.change_data_icccard, false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendSytarexCardsChange(request.change_data_icccard);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[SYTAREXCard] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_icccard)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_usertagtype != null)
                {
                    _Log.LogInformation($"[UserTagType] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    UserTagTypes local_data = await App.Engine.Database.GetUserTagTypeItem(request.guid);
                    string msg = null;
                    // User tag types compare LastChangeDate and save with false. On a hub they are
                    // rebroadcast through SendUserTagTypesChange.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_usertagtype.LastChangeDate)
                    {
                        _Log.LogInformation($"[UserTagType] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usertagtype)}");
                        var response = await App.Engine.Database.SaveUserTagType(request.change_data_usertagtype, false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendUserTagTypesChange(request.change_data_usertagtype);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[UserTagType] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usertagtype)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_usertag != null)
                {
                    _Log.LogInformation($"[UserTag] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    UserTags local_data = await App.Engine.Database.GetUserTagItem(request.guid);
                    string msg = null;
                    // User tags follow the same LastChangeDate rule and save flag as user tag
                    // types.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_usertag.LastChangeDate)
                    {
                        _Log.LogInformation($"[UserTag] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usertag)}");
                        var response = await App.Engine.Database.SaveUserTag(request.change_data_usertag, false);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendUserTagsChange(request.change_data_usertag);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[UserTag] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usertag)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_setting != null)
                {
                    _Log.LogInformation($"[Setting] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    // Settings also update the address lists on App.Engine.Receiving, but only
                    // when the incoming setting was newer and got saved.
                    Setting local_data = await App.Engine.Database.GetSetting(request.guid);
                    string msg = null;
                    if (local_data == null || local_data.LastChangeDate < request.change_data_setting.LastChangeDate)
                    {
                        _Log.LogInformation($"[Setting] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_setting)}");
                        var response = await App.Engine.Database.SaveSetting(request.change_data_setting);
                        // The reply first lists the three address strings from the request. Each
                        // null one is replaced by its placeholder text.
                        msg = $"Succesfully updated / added: {request.guid} {request.BigAddress ?? "No BigAddress"};{request.LastAddress ?? "No LastAddress"};{request.TailingAddress ?? "No TailingAddress"} (request)";

                        // The reply is then prefixed with Receiving's current address values,
                        // taken before the additions below. The reply therefore shows the old
                        // state, and the log line after the additions shows the new one.
                        msg = $" [receiving: {App.Engine.Receiving.BigAddress}, {App.Engine.Receiving.LastAddress}, {App.Engine.Receiving.TailingAddress}] {msg}";
                        // Each non-empty address from the request is added to Receiving, and null
                        // or empty ones leave it unchanged. A tie or an older setting adds
                        // nothing.
                        if (!string.IsNullOrEmpty(request.BigAddress))
                        {
                            App.Engine.Receiving.AddBigAddresses(request.BigAddress);
                        }
                        if (!string.IsNullOrEmpty(request.LastAddress))
                        {
                            App.Engine.Receiving.AddLastAddresses(request.LastAddress);
                        }
                        if (!string.IsNullOrEmpty(request.TailingAddress))
                        {
                            App.Engine.Receiving.AddTailingAddresses(request.TailingAddress);
                        }
                        _Log.LogInformation($"[SETTING][SERVER] Receiving: set to {App.Engine.Receiving.BigAddress}, {App.Engine.Receiving.LastAddress}, {App.Engine.Receiving.TailingAddress}");

                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendSettingChange(request.change_data_setting);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[Setting] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_setting)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_usersettings != null)
                {
                    _Log.LogInformation($"[UserSettings] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    UserSettings local_data = await App.Engine.Database.GetUserSettings(request.guid);
                    string msg = null;
                    // User settings compare LastChangeDate, and SaveUserSettings takes no flag. On
                    // a hub they are rebroadcast after the save.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_usersettings.LastChangeDate)
                    {
                        _Log.LogInformation($"[UserSettings] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usersettings)}");
                        var response = await App.Engine.Database.SaveUserSettings(request.change_data_usersettings);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendUserSettingsChange(request.change_data_usersettings);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[UserSettings] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_usersettings)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.change_data_data_member_introducee_register != null)
                {
                    _Log.LogInformation($"[IntroduceeRegister] Processing request for {request.guid} rev_timestamp: {request.rev_timestamp}");
                    IntroduceeRegister local_data = await App.Engine.Database.GetIntroduceeRegister(request.guid);
                    string msg = null;
                    // Introducee register records follow the same LastChangeDate rule, keyed by
                    // request.guid.
                    if (local_data == null || local_data.LastChangeDate < request.change_data_data_member_introducee_register.LastChangeDate)
                    {
                        _Log.LogInformation($"[IntroduceeRegister] Modifying {request.guid} because our version is  lower (or entry does not exists) : {Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}, {Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_data_member_introducee_register)}");
                        var response = await App.Engine.Database.SaveIntroduceeRegister(request.change_data_data_member_introducee_register);
                        msg = $"Succesfully updated / added: {request.guid} ({request.rev_timestamp})";
                        if (App.Engine.IsHubProcessor == true)
                        {
                            CommunicationServer.SendIntroduceeRegisterChange(request.change_data_data_member_introducee_register);
                        }
                    }
                    else
                    {
                        _Log.LogInformation($"[IntroduceeRegister] Ignoring {request.guid} because our version is the same or higher, sending back to requestee: {request.owner} {request.machine_name} {request.ip_address}!");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(local_data)}");
                        _Log.LogInformation($"{Newtonsoft.Json.JsonConvert.SerializeObject(request.change_data_data_member_introducee_register)}");
                    }
                    await CommunicationClient.SendLiveSyncToHub(CommunicationServer.LocalHubIp, local_data, App.Engine.CurrentRevisionDate);
                    response_content = msg;
                    status_code = HttpStatusCode.OK;
                }
                else if (request.count_json != null && request.count_json.Length > 0)
                {
                    response_content = "Updates are up to date";
                    status_code = HttpStatusCode.OK;
                }
                else
                {
                    // With no payload at all, status keeps its default of 500. The body is logged
                    // in full, and the reply below goes out with no message.
                    _Log.LogInformation("Received live data request but no change_data_* changes found! Ignoring!");
                    _Log.LogInformation(content);
                }

                // This is the single reply point for every branch that did not return early. It
                // runs before the finally closes the response.
                await SendResult(context, status_code, response_content);
            }
            catch (System.Exception ex)
            {
                // Any exception from deserialization, the database or the hub calls lands here and
                // is answered 400. The exception is logged at information level.
                _Log.LogInformation(ex, "Process request LiveUpdateServer failed.");
                await SendResult(context, System.Net.HttpStatusCode.BadRequest);
            }
            finally
            {
                // This runs on every path that entered the try, including the early OK returns for
                // self, old-version and unversioned requests, so those responses are closed as
                // well.
                context.Response.Close();
            }
            // This is reached only when the dispatch completed or threw. Early returns skip it, so
            // the performance figures cover processed and failed requests but not skipped ones.
            var duration = Environment.TickCount - start_tick;
            _Log.LogInformation($"[PERFORMANCE] LiveSyncServer: processed request in {duration} ms");
        }
    }
}
