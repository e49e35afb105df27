/*
 * Handles delta-sync requests that arrive over a socket. It checks the raw payload for known call
 * markers, deserializes it into the matching request type and replies on the same socket with a
 * response whose RequestID is "Response_" plus the client's request id. Clear requests mark tables
 * for clearing and reset requests rewrite members' remaining range minutes; both then call dispose
 * before replying. pullDeltaChanges builds one ClientServerAbsoluteSetResponse from registered
 * introducees, member data, member change dates, attendance and Sytarex results, types and cards,
 * narrowed to the dispatcher work group where a query takes it, then serializes and sends it. Any
 * exception there is logged and answered with error CS-1000017.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Misc;
using Newtonsoft.Json;
using Diag = System.Diagnostics;

namespace PrinoVex.Communication;

/// <summary>
/// DeltaSync Server - Handles Pull and Push requests for delta synchronization
/// </summary>
internal partial class DeltaSyncServer
{
    /// <summary>
    /// Process incoming Delta Sync requests
    /// </summary>
    private async Task HandleDeltaSyncRequest(string data, Socket handler, string clientId)
    {
        // The device id comes from the connection's clientId, not from the payload, and only the
        // push branch uses it to attribute incoming changes.
        var clientDeviceId = this.ident(clientId);

        // Routing tests the raw JSON text for substrings, so the order of these checks decides
        // which handler runs when a payload contains more than one marker.
        if (data.Contains(Constants.Calls.RequestDeltaSyncPull))
        {
            // Client requests data pull
            var pull = JsonConvert.DeserializeObject<RequestDeltaSyncClientPull>(data);
            // Newtonsoft returns null for an empty or literal null payload; with no request id
            // readable, the reply echoes the whole payload in RequestID.
            if (pull == null)
            {
                this.sendcallback(handler, this.serialize(set: new ClientServerAbsoluteSetResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }));
                return;
            }

            this.sendcallback(handler, this.serialize(set: new ClientServerAbsoluteSetResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000019"), RequestID = "Response_" + data }));
            return;
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncPush))
        {
            // Client pushes its changes
            var push = JsonConvert.DeserializeObject<RequestDeltaSyncClientPush>(data);
            if (push == null)
            {
                this.sendcallback(handler, this.serialize(set: new ClientServerAbsoluteSetResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }));
                return;
            }

            // The client's request id is passed along so pushClientChanges can build and send its
            // own response for this request.
            await this.pushClientChanges(push.Changes, clientDeviceId, push.Request, handler);
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncClearDb))
        {
            // Client requests database clear
            var clear = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            if (clear == null)
            {
                this.sendcallback(handler, this.serialize(set: new ClientServerAbsoluteSetResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }));
                return;
            }

            // Prefixing the client's request id lets the client match this reply to the request it
            // sent.
            var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = "Response_" + clear.Request
            };

            var introducees = await App.Engine.Database.GetIntroduceeRegisteredUnFiltered(this);

            response.Data = "Cleared database.";

            this.send(handler, Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + clear.Request);
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncClearAttendances))
        {
            // Client requests attendance clear
            var clear = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            if (clear == null)
            {
                // The clear and reset branches answer through send with the expected response id
                // as its last argument, while the pull and push error paths use sendcallback.
                this.send(handler, this.serialize(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }), "Response_" + data);
                return;
            }

            // The count returned by MARK_TABLE_FOR_CLEAR_COMMAND is reported back to the client.
            // The call is scoped by the dispatcher value.
            var deleted = await App.Engine.Database.MARK_TABLE_FOR_CLEAR_COMMAND("Attendance", this.dispatcher);

            this.dispose();

            this.send(handler, JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + clear.Request, Data = "Marked " + deleted.ToString() + " attendance records for deletion." }), "Response_" + clear.Request);

            return;
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncClearFinances))
        {
            // Client requests finance history clear
            var clear = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            if (clear == null)
            {
                this.send(handler, this.serialize(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }), "Response_" + data);
                return;
            }

            // Both tables are marked in turn and both counts reported. For example, 12 and 40 give
            // "Marked 12 wallet history records and 40 sales history for deletion."
            var deletedWalletHistory = await App.Engine.Database.MARK_TABLE_FOR_CLEAR_COMMAND("WalletTransactionHistory", this.dispatcher);
            var deletedSales = await App.Engine.Database.MARK_TABLE_FOR_CLEAR_COMMAND("SalesDataHistory", this.dispatcher);

            this.dispose();

            this.send(handler, JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + clear.Request, Data = "Marked " + deletedWalletHistory.ToString() + " wallet history records and " + deletedSales.ToString() + " sales history for deletion." }), "Response_" + clear.Request);

            return;
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncClearAttendanceHistory))
        {
            // Client requests attendance history clear
            var clear = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            if (clear == null)
            {
                this.send(handler, this.serialize(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }), "Response_" + data);
                return;
            }

            // Same pattern as the attendance clear, applied to the AttendanceHistory table.
            var deleted = await App.Engine.Database.MARK_TABLE_FOR_CLEAR_COMMAND("AttendanceHistory", this.dispatcher);

            this.dispose();

            this.send(handler, JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + clear.Request, Data = "Marked " + deleted.ToString() + " attendance history records for deletion." }), "Response_" + clear.Request);

            return;
        }

        if (data.Contains(Constants.Calls.RequestDeltaSyncResetAllAttendances))
        {
            // Client requests reset of all attendances
            var clear = JsonConvert.DeserializeObject<ClientServerRequest>(data);
            if (clear == null)
            {
                this.send(handler, this.serialize(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000016"), RequestID = "Response_" + data }), "Response_" + data);
                return;
            }

            // Members are chosen by the work group currently selected in the main view model, not
            // by this connection's dispatcher value.
            var members = await App.Engine.Database.GetShooterMemberDataUnFiltered(App.Engine.MainViewModel.SelectedWorkGroupID);

            foreach (var item in members)
            {
                // Each member gets two awaited updates in fixed order, -5000 first and then 0. The
                // second call therefore runs only after the first has completed.
                await App.Engine.Database.UPDATE_ALL_REMAINING_RANGE_MINUTES(item, -5000);
                await App.Engine.Database.UPDATE_ALL_REMAINING_RANGE_MINUTES(item, 0);
            }

            this.dispose();

            this.send(handler, JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + clear.Request, Data = "Deleted all attendance based on range types" }), "Response_" + clear.Request);

            return;
        }

        // Reached whenever no branch returned. Nothing is sent back here, only logged.
        Diag.Debug.WriteLine("[DeltaSyncServer] ⚠️ Unknown DeltaSync request type");
    }

    /// <summary>
    /// Pull delta changes from server
    /// </summary>
    private async Task pullDeltaChanges(DateTime sinceTimestamp, string syncMode, string clientDeviceId, string clientType, Socket handler, string request)
    {
        try
        {
            // The log shows the timestamp the caller supplied, before the next line replaces it.
            Diag.Debug.WriteLine($"[DeltaSyncServer] Pulling changes since {sinceTimestamp} for device {clientDeviceId}");

            sinceTimestamp = DateTime.MinValue; // Temporarily ignore sinceTimestamp

            var response = new ClientServerAbsoluteSetResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = "Response_" + request
            };

            // Pull Members
            var row = await App.Engine.Database.GetIntroduceeRegisteredUnFiltered(this.dispatcher);
            // The member list is attached only when at least one introducee survives the
            // dispatcher filter. Otherwise ShootersAndMembers keeps its default value.
            response.IntroduceeRegistered = await this.processDeltaPullFilterDispatcherIntroducee(row);
            if (response.IntroduceeRegistered.Count() > 0)
            {
                List<ShooterDataModel> members;

                // Pull all shooters
                members = await App.Engine.Database.GetShooterMemberData(false, dispatcher);

                // GetShooterMemberData is called with false and the dispatcher, and its result is
                // sent as is.
                response.ShootersAndMembers = members;

                Diag.Debug.WriteLine($"[DeltaSyncServer] 📤 Sending {members.Count} members to client");
            }

            // Track changed members
            var changedMembers = await App.Engine.Database.MemberChangedDateGetAll();
            // Collects membership numbers with their last change date, limited to members of this
            // connection's work group.
            var assignedMemberId = new List<MemberChangedDateResponse>();
            foreach (var member in changedMembers)
            {
                // Since sinceTimestamp was set to MinValue above, every changed member takes this
                // branch.
                if (sinceTimestamp == DateTime.MinValue)
                {
                    // No previous sync timestamp - send all changed members (initial sync)

                    var dbItem = await App.Engine.Database.GetShooterMemberDataUnFiltered(member.MembershipNumber);
                    // A dispatcher of 0 admits members of every work group. Any other value admits
                    // only members whose WorkGroupID equals it, so with dispatcher 3 a member in
                    // group 5 is skipped.
                    if (dbItem.WorkGroupID == this.dispatcher || this.dispatcher == 0)
                    {
                        var item = new MemberChangedDateResponse();
                        item.MembershipNumber = member.MembershipNumber;
                        item.LastChangedDate = member.LastChangedDate;

                        Diag.Debug.WriteLine(@$"DeltaSyncServer 6 {member.LastChangedDate} :: " + member.AssignedTo.ToString());

                        assignedMemberId.Add(item);
                    }
                }
                else if (member.LastChangedDate.CompareTo(sinceTimestamp) > 0)
                {
                    // Each changed member costs one extra database lookup to read its work group
                    // before the filter is applied.
                    var dbItem = await App.Engine.Database.GetShooterMemberDataUnFiltered(member.MembershipNumber);
                    if (dbItem.WorkGroupID == this.dispatcher || this.dispatcher == 0)
                    {
                        var item = new MemberChangedDateResponse();
                        item.MembershipNumber = member.MembershipNumber;
                        item.LastChangedDate = member.LastChangedDate;

                        assignedMemberId.Add(item);
                    }
                }
            }
            // Assigned even when empty, so the client always receives a list for change dates.
            response.ShootersAndMembersLastChangedDate = assignedMemberId;

            // Pull all attendance
            var attendance = await App.Engine.Database.GetAttendanceUnFiltered(3000);
            if (attendance.Count() > 0)
            {
                response.Attendances = attendance;
                Diag.Debug.WriteLine($"[DeltaSyncServer] 📤 Sending {attendance.Count} attendance records to client");
            }

            // Pull all SytarexResults
            var sytarexResults = await App.Engine.Database.GetSytarexResultsUnFiltered(this.dispatcher);
            // Sytarex results are filtered by the dispatcher value. Types and cards below are read
            // unfiltered.
            if (sytarexResults.Count() > 0)
            {
                response.SytarexResults = sytarexResults;
            }

            // Pull all SytarexTypes
            var sytarexTypes = await App.Engine.Database.GetSytarexTypesUnFiltered();
            if (sytarexTypes.Count() > 0)
            {
                response.SytarexTypes = sytarexTypes;
            }

            // Pull all SytarexCards
            var sytarexCards = await App.Engine.Database.GetSytarexCardsUnFilteredWithReferenceFound();
            // As with the other collections, an empty result leaves the response property unset
            // rather than assigning an empty list.
            if (sytarexCards.Count() > 0)
            {
                response.SytarexCards = sytarexCards;
            }

            // Send response

            var data = this.serialize(set: response);
            // The whole set goes out in a single send, tagged with the response id the client is
            // waiting for.
            this.send(handler, data, "Response_" + request);

            this.gc();
            // Returning here keeps a successful pull from also sending the error reply below.
            return;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged; the client learns of the failure through the
            // reply that follows.
            Diag.Debug.WriteLine($"[DeltaSyncServer] ❌ Exception in pullDeltaChanges: {ex.Message}");
        }

        // Runs only after an exception, because the success path has already returned. The client
        // still gets an answer under the same response id, carrying error CS-1000017.
        this.send(handler, this.serialize(response: new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Response = "Error", Data = MISC.GET_ERROR_MESSAGE("CS-1000017"), RequestID = "Response_" + request }), "Response_" + request);
    }
}
